using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Library;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Controllers;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class FixtureUnfoldItem : HandleGroupUnfoldItem
    {
        /// <summary>
        /// Starts as an empty list, never null unless set to null.
        /// </summary>
        private List<Int32> unfoldedFixtureIds = new List<Int32>();

        public FixtureUnfoldItem(Int32 id)
            : base(id) { }

        /// <summary>
        /// An index of fixtures in this group selected (all if none selected in the cue)
        /// </summary>
        public List<Int32> UnfoldedFixtureIds
        {
            get { return unfoldedFixtureIds; }
            set { unfoldedFixtureIds = value; }
        }

    }
}
