using System;
using System.Linq;

using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Editor.HandleOptions;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State for groups.
    /// </summary>
    public class GroupStateInfo : StateInfo, IContextStreamStateInfo
    {
        #region Group information

        /// <summary>
        /// Name, color, and other vital info.
        /// </summary>
        private GroupInformation groupInfo;

        /// <summary>
        /// The set of selected fixture ids.
        /// </summary>
        private Set<int> selectedFixtureIds = new Set<int>();

        /// <summary>
        /// The selection state for this group.
        /// </summary>
        private SelectionStates selectionState;

        /// <summary>
        /// Gets/sets the group information.
        /// </summary>
        /// <value>The group information.</value>
        public GroupInformation GroupInfo
        {
            get { return this.groupInfo; }
            set { this.groupInfo = value; }
        }

        /// <summary>
        /// Gets/sets the set of selected fixture ids.
        /// </summary>
        /// <value>The set of selected fixture ids.</value>
        public Set<int> SelectedFixtureIds
        {
              get { return this.selectedFixtureIds; }

              set
              {
                // Replacing the set raises no Updated. Call RefreshSelectionState afterwards to
                // update SelectionState.
                if( this.selectedFixtureIds != value )
                {
                    this.selectedFixtureIds = value;
                }
              }
        }

        /// <summary>
        /// Whether the user has selected the group via a key press
        /// </summary>
        public bool UserSelected { get; set; }

        /// <summary>
        /// Gets/sets the selection state.
        /// </summary>
        /// <value>The selection state.</value>
        public SelectionStates SelectionState
        {
            get { return this.selectionState; }
            set 
            {
                if ( this.selectionState != value )
                {
                    this.selectionState = value;
                    // A user key-press selection holds only while the group stays fully selected.
                    // Dropping to Part or None clears it, but moving to Full never sets it.
                    if (this.selectionState == SelectionStates.None ||
                        this.selectionState == SelectionStates.Part)
                    {
                        // This assignment happens before Updated is raised, so listeners see
                        // UserSelected already cleared.
                        this.UserSelected = false;
                    }
                    this.OnUpdated();
                }
            }
        }

        /// <summary>
        /// Refresh the state of these fixtures
        /// </summary>
        public void RefreshSelectionState()
        {
            if (this.GroupInfo == null)
            {
                SelectionState = SelectionStates.None;
                return;
            }

            // FixtureIds is enumerated once for the count. A null FixtureIds throws here.
            int groupFixtureCount = GroupInfo.FixtureIds.Count();
            if (groupFixtureCount > 0)
            {
                int selectedFixtureCount = SelectedFixtureIds.Count;
                // Only counts are compared, not membership. For example, in a 4-fixture group, 4
                // selected ids give Full, 2 give Part, 0 give None, and 5 give Part.
                if (selectedFixtureCount == groupFixtureCount)
                {
                    SelectionState = SelectionStates.Full;
                    return;
                }
                else if (selectedFixtureCount > 0)
                {
                    SelectionState = SelectionStates.Part;
                    return;
                }
                else
                {
                    SelectionState = SelectionStates.None;
                    return;
                }
            }
            else
            {
                // An empty group is always None, even if ids are selected.
                SelectionState = SelectionStates.None;
            }
        }

        /// <summary>
        /// Overridden in derived classes to provide the relevant icon.
        /// </summary>
        public override int Icon
        {
            get
            {
                if( this.GroupInfo != null )
                {
                    return this.GroupInfo.IconId;
                }

                return base.Icon;
            }
        }

        /// <summary>
        /// Gets/sets the stream for which to display the group level and mode.
        /// </summary>
        /// <value>The stream for which to display the group level and mode.</value>
        public AcwOutputStream ContextStream { get; private set; }

        /// <summary>
        /// Called by the in-memory object to set the master stream in question
        /// </summary>
        /// <param name="programmerStream"></param>
        public void SetContextStream(AcwOutputStream programmerStream)
        {
            // Changing the stream raises no Updated, so Level is read against the new stream only
            // on the next refresh.
            this.ContextStream = programmerStream;
        }

        /// <summary>
        /// Gets/sets the group scale.
        /// </summary>
        /// <value>The group scale.</value>
        public float Level
        {
            get 
            {
                if (this.GroupInfo != null)
                {
                    if (this.GroupInfo.MasterInfo != null)
                    {
                        // The level is looked up per context stream. With no entry, Absolute and
                        // Monte masters read as full (1) and every other type reads as 0.
                        if (this.GroupInfo.MasterInfo.Levels[this.ContextStream] != null)
                        {
                            return this.GroupInfo.MasterInfo.Levels[this.ContextStream].Level;
                        }
                        else if (this.GroupInfo.MasterInfo.Type == AcwGroupMasterType.Absolute || this.GroupInfo.MasterInfo.Type == AcwGroupMasterType.Monte)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Gets/sets the group master type.
        /// </summary>
        /// <value>The group master type.</value>
        [HandleOptionLink("HandleOptions.Groups.MasterType")]
        public AcwGroupMasterType Type
        {
            // Without group or master information this gives default(AcwGroupMasterType).
            get { return this.GroupInfo != null ? this.GroupInfo.MasterInfo != null ? this.GroupInfo.MasterInfo.Type : default(AcwGroupMasterType) : default(AcwGroupMasterType); }
        }

        /// <summary>
        /// Gets/sets the group master scale.
        /// </summary>
        /// <value>The group master scale.</value>
        [HandleOptionLink("HandleOptions.Groups.Scale")]
        public float Scale
        {
            get 
            { 
                // Without group or master information the scale reads as 1.0.
                return this.GroupInfo != null ? this.GroupInfo.MasterInfo != null ? this.GroupInfo.MasterInfo.Scale : 1.0f : 1.0f; 
            }
        }

        public enum SelectionStates
        {
            /// <summary>
            /// Names and values follow RefreshSelectionState: None when nothing is selected, Part
            /// when some are, Full when the counts match.
            /// </summary>
            None,
            Part,
            Full
        }
        #endregion
    }
}
