using System.Linq;
using Weltezo.Acw.Titan;
using Wintellect.PowerCollections;



namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines a model object for a group state
    /// </summary>
    public class GroupStateInfo : StateInfo
    {
        private GroupInformation groupInfo;
        /// <summary>
        /// Not tied to GroupInfo, so it can hold ids outside the group. Replacing the set does not
        /// refresh the selection state.
        /// </summary>
        private Set<int> selectedFixtureIds = new Set<int>();
        private SelectionStates selectionState;

        /// <summary>
        /// The acw  program object the info object refers to
        /// </summary>
        public GroupInformation GroupInfo
        {
            get { return groupInfo; }
            set { groupInfo = value; }
        }


        /// <summary>
        /// The ids of the fixtures that are currently selected. This would usually just be a subset of grp.FixtureIds.
        /// </summary>
        public Set<int> SelectedFixtureIds
        {
            get { return selectedFixtureIds; }
            set
            {
                if (selectedFixtureIds != value)
                {
                    selectedFixtureIds = value;
                }
            }

        }
        /// <summary>
        /// Gets or sets whether the group is selected by the user.
        /// This determines whether to show a red selection box around the user object button
        /// </summary>
        public bool UserSelected { get; set; }


        /// <summary>
        /// Dropping to None or Part also clears UserSelected. Going to Full leaves it unchanged.
        /// </summary>
        public SelectionStates SelectionState
        {
            get { return selectionState; }
            set
            {
                if (selectionState != value)
                {
                    selectionState = value;

                    if (selectionState == SelectionStates.None || selectionState == SelectionStates.Part)
                    {
                        UserSelected = false;
                    }
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Compares counts only. With 4 fixtures, 4 selected ids give Full and 1 to 3 give Part,
        /// even if some of the ids are not group members.
        /// </summary>
        public void RefreshSelectionState()
        {
            if (GroupInfo != null)
            {
                int fixtureCount = groupInfo.FixtureIds.Count();
                if (fixtureCount > 0)
                {
                    int setCount = SelectedFixtureIds.Count;
                    if (setCount == fixtureCount)
                    {
                        SelectionState = SelectionStates.Full;
                    }
                    else if (setCount > 0)
                    {
                        SelectionState = SelectionStates.Part;
                    }
                    else
                    {
                        SelectionState = SelectionStates.None;
                    }
                }
                else
                {
                    // A group with no fixtures can never be Full or Part.
                    SelectionState = SelectionStates.None;
                }
            }
            else
            {
                SelectionState = SelectionStates.None;
            }
        }

        /// <summary>
        /// Gets the icon associated with the source
        /// </summary>
        public override int Icon
        {
            get { return GroupInfo != null ? GroupInfo.IconId : base.Icon; }
        }

        /// <summary>
        /// Order is None, Part, Full. Any code that compares the numeric values depends on it.
        /// </summary>
        public enum SelectionStates
        {
            None,

            Part, // at least one fixture in the set

            Full// everyone
        }
    }
}
