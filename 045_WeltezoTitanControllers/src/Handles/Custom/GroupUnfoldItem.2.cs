using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Library;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Controllers;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class GroupUnfoldItem : HandleGroupUnfoldItem
    {
        /// <summary>
        /// Unlike FixtureUnfoldItem, this starts as null until set, so readers must check for null.
        /// </summary>
        private List<Int32> unfoldedFixtureIds;

        public GroupUnfoldItem(Int32 groupId)
            : base(groupId) { }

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
