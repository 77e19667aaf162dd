/*
 * Base for an input event: a time stamp plus the keys that TriggerMapping.Fire tries in order to
 * find a trigger, with class, group and index left to subclasses.
 */
namespace Weltezo.Menus.Triggers
{
    using System;using System.Collections.Generic;

    public abstract class Stimulus
    {
        public DateTime TimeStamp
        {
            get;
            set;
        }

        public abstract IEnumerable<string> Keys
        {
            get;
        }

        public abstract string ClassName
        {
            get;
        }

        public abstract string Group
        {
            get;
        }

        public abstract int Index
        {
            get;
        }
    }
}
