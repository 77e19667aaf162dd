/*
 * Process-wide static registry holding one SharedStack reference and a dictionary of window stacks
 * keyed by stack id. Regions and stack actions use it to find stacks by id and to apply settings
 * to all of them.
 */
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Debugger;
using Weltezo.Screens.Layout.Stack;
using Weltezo.General.ExceptionHandling;

using Weltezo.Menus.Debugger.CustomDebuggers;

namespace Weltezo.Screens.Layout.Stack
{
    public class SharedWindowStack
    {
        static WindowStack sharedStack;
        public static WindowStack SharedStack
        {
            get
            {
                return sharedStack;
            }
            set
            {
                sharedStack = value;
            }
        }

        public static Dictionary<string, WindowStack> SharedStacks 
        {
            get { return sharedStacks; }
            set { sharedStacks = value; }
        }

        /// <summary>
        /// Created when the type is initialised, so SharedStacks is an empty dictionary rather than
        /// null until a caller replaces it.
        /// </summary>
        static Dictionary<string, WindowStack> sharedStacks = new Dictionary<string, WindowStack>();
    }
}
