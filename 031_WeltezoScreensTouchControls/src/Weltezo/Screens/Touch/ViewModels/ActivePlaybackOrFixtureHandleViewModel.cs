using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// This is a <see cref="HandleViewModel"/> extension for <see cref="ActivePlaybackHandle"/> and
    /// <see cref="ActiveFixturesHandle"/>.
    /// </summary>
    public class ActivePlaybackOrFixtureHandleViewModel : HandleViewModel
    {
        #region Fields

        /// <summary>
        /// Tracks the current handle group of the handle.
        /// </summary>
        private HandleGroup currentHandleGroup;

        /// <summary>
        /// Tracks the current page number of the handle.
        /// </summary>
        private string pageNumber;

        /// <summary>
        /// Maintains a boolean value as to whether the Hanlde is currently
        /// assigned as a temporary <see cref="Handle"/> (for example running 
        /// an <see cref="ActivePlaybackHandle"/> or selecting an
        /// <see cref="ActiveFixturesHandle"/>).
        /// </summary>
        private bool assignedToTemporaryHandle;

        /// <summary>
        /// Holds the attribute mask that is triggered by running an instance of
        /// a type of <see cref="ActivePlaybackHandle"/>.
        /// </summary>
        private AcwRecordMask attributeMask;

        /// <summary>
        /// Maintains a record for the Roller or Playback Group the Active Handle
        /// is associated with.
        /// </summary>
        private string handleGroup;

        #endregion
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivePlaybackOrFixtureHandleViewModel"/> class.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="handles"></param>
        /// <param name="icons"></param>
        public ActivePlaybackOrFixtureHandleViewModel(Handle handle, HandleController handles, Titan.Controllers.IconController icons)
        {
            // Controller and Handle must be assigned before the update below, because that update
            // dereferences both of them.
            this.Controller = handles;
            this.IconController = icons;
            this.Handle = handle;

            this.UpdatePageNumberAndGroupName();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the current handle group of the handle.
        /// </summary>
        private HandleGroup CurrentHandleGroup
        {
            get
            {
                return this.currentHandleGroup;
            }
            set
            {
                // The setter raises no change notification. The group is only read to derive the
                // page label.
                if (this.currentHandleGroup != value)
                {
                    this.currentHandleGroup = value;
                }
            }
        }

        /// <summary>
        /// Gets the page and group name for the TextBlock displaying this at the
        /// bottom of the handle display area.
        /// </summary>
        public string PageLabel
        {
            get
            {
                // For example, a page label of "2" in group "RollerA" is shown as "2 : Roller A".
                return $"{this.PageNumber} : {this.HandleGroup}";
            }
        }

        /// <summary>
        /// Gets or sets the current page number of the handle.
        /// </summary>
        private string PageNumber
        {
            get
            {
                return this.pageNumber;
            }
            set
            {
                if (this.pageNumber != value)
                {
                    this.pageNumber = value;
                    // Only PageLabel is raised, because the page number is private and is shown
                    // only through the label.
                    this.OnPropertyChanged("PageLabel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the attribute mask for the intensity.
        /// </summary>
        public AcwRecordMask AttributeMask
        {
            get
            {
                // Reading the mask of any handle other than a PlaybackHandle throws, so only
                // playback handle views may bind to it. The setter has no such check, which lets
                // OnInfoUpdated reset it for every handle type.
                if (this.Handle is PlaybackHandle playbackHandle)
                {
                    return this.attributeMask;
                }
                else
                {
                    throw new NotSupportedException("Cannot access the Attribute Mask for a Handle that is not of type PlaybackHandle (e.g. a fixture handle).");
                }
            }
            set
            {
                if (this.attributeMask != value)
                {
                    this.attributeMask = value;
                    this.OnPropertyChanged("AttributeMask");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the current handle group the handle is associated with.
        /// </summary>
        private string HandleGroup
        {
            get
            {
                return this.handleGroup;
            }
            set
            {
                // The comparison is against the stored display text. A mapped key such as
                // "RollerA" therefore never equals "Roller A", so every assignment of it raises
                // PageLabel again.
                if (this.handleGroup != value)
                {
                    switch (value)
                    {
                        case "RollerA":
                            this.handleGroup = "Roller A";
                            break;
                        case "RollerB":
                            this.handleGroup = "Roller B";
                            break;
                        case "PlaybackWindow":
                            this.handleGroup = "Window";
                            break;
                        case "StaticPlaybacks":
                            this.handleGroup = "Macro Keys";
                            break;
                        case "SapphireWingATop":
                            this.handleGroup = "Wing A Top";
                            break;
                        case "SapphireWingABottom":
                            this.handleGroup = "Wing A Btm";
                            break;
                        case "SapphireWingBTop":
                            this.handleGroup = "Wing B Top";
                            break;
                        case "SapphireWingBBottom":
                            this.handleGroup = "Wing B Btm";
                            break;
                        // Group names not listed above are shown unchanged.
                        default:
                            this.handleGroup = value;
                            break;
                    }
                    
                    this.OnPropertyChanged("PageLabel");
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean value for whether the current ActiveHandle
        /// is currently listed as the main record target.
        /// </summary>
        public bool AssignedToTemporaryHandle
        {
            get
            {
                return this.assignedToTemporaryHandle;
            }
            set
            {
                if (this.assignedToTemporaryHandle != value)
                {
                    this.assignedToTemporaryHandle = value;
                    this.OnPropertyChanged("AssignedToTemporaryHandle");
                }
            }
        }

        #endregion

        /// <summary>
        /// Updates the temporary assignment state and the attribute mask when new info arrives.
        /// </summary>
        protected override void OnInfoUpdated()
        {
            this.AssignedToTemporaryHandle = this.GetHandleTemporaryState();

            // A playback handle takes the attribute groups of its current cue from
            // MemoryStateInfo. Info of another type, or a null cue, resets the mask to its
            // default.
            if (this.Handle is PlaybackHandle handle)
            {
                if (this.Info is MemoryStateInfo info && info.Cue != null)
                {
                    this.AttributeMask = info.Cue.AttributeGroups;
                }
                else
                {
                    this.AttributeMask = default(AcwRecordMask);
                }
            }
            else if (this.Handle is null || !(this.Handle is PlaybackHandle))
            {
                this.AttributeMask = default(AcwRecordMask);
            }

            // The base handling runs last, after the temporary state and mask have been updated.
            base.OnInfoUpdated();
        }

        /// <summary>
        /// Respond to the handle being moved in some way.
        /// </summary>
        protected override void OnHandleMoved()
        {
            base.OnHandleMoved();
            // The base handling runs first, then the page and group are read again from the
            // handle's new position.
            this.UpdatePageNumberAndGroupName();
        }
        
        /// <summary>
        /// Updates the <see cref="HandleGroup"/> and <see cref="PageNumber"/>.
        /// </summary>
        private void UpdatePageNumberAndGroupName()
        {
            // The group found for the handle's GroupName is used without a null check, so that
            // name has to resolve in the controller.
            this.CurrentHandleGroup = this.Controller.Group(this.Handle.GroupName);
            // The handle's page index is found within its group, then turned into that page's
            // display label.
            this.PageNumber = this.CurrentHandleGroup.GetLabelForPageIndex(this.CurrentHandleGroup.GetHandlePageIndex(this.Handle));
            this.HandleGroup = this.Handle.GroupName;
        }

        /// <summary>
        /// Gets the handle state (e.g. Normal and not selected, Selected, etc).
        /// </summary>
        /// <returns>
        /// A <see cref="HandleState"/> enum value which represents the current 
        /// state of the Handle.
        /// </returns>
        protected override HandleState GetHandleState()
        {
            // The order sets precedence: highlight beats preview selection, which beats marquee,
            // which beats plain selection. Everything else is Normal.
            if (this.Highlighted)
            {
                return HandleState.Highlighted;
            }
            else if (this.PreviewSelected == Titan.Controllers.Handles.PreviewState.Selected)
            {
                return HandleState.PreviewSelected;
            }
            else if (this.PreviewSelected == Titan.Controllers.Handles.PreviewState.DeSelected)
            {
                return HandleState.PreviewDeSelected;
            }
            else if (this.PreviewMarqueeTouched)
            {
                return HandleState.PreviewInMarquee;
            }
            else if (this.Selected)
            {
                return HandleState.Selected;
            }
            else if (this.Active)
            {
                return HandleState.Normal;
            }
            else
            {
                return HandleState.Normal;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the <see cref="Handle"/>
        /// is temporarily assigned to a running playback handle.
        /// </summary>
        protected bool GetHandleTemporaryState()
        {
            return false;
        }
    }
}
