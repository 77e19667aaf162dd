using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Holds information about a cue
    /// </summary>
    public class CueInfo : StateInfo
    {
        /// <summary>
        /// Active and TimeToGo are stored in trackers, and the properties below read and write the
        /// trackers' Value.
        /// </summary>
        private ManageableTracker active = new ManageableTracker();
        private ManageableTracker timeToGo = new ManageableTracker();

        /// <summary>
        /// Gets the active indicator tracker
        /// </summary>
        public ManageableTracker ActiveIndicator
        {
            get { return active; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this cue is active
        /// </summary>
        public bool Active
        {
            get { return active.Value; }
            set { active.Value = value;  }
        }

        /// <summary>
        /// Gets the time to go indicator tracker
        /// </summary>
        public ManageableTracker TimeToGoIndicator
        {
            get { return timeToGo; }
        }

        /// <summary>
        /// Gets or sets the amount of time this cue has till it completes playback
        /// </summary>
        public double TimeToGo
        {
            get { return timeToGo.Value; }
            set { timeToGo.Value = value; }
        }

        /// <summary>
        /// Gets or sets the display name for the cue
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name saved in the show for the cue
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This runs only when the state was shared. It resets every field to its empty default and
        /// clears StateShared.
        /// </summary>
        protected override void ReInitialiseStateAccess()
        {
            Active = false;
            TimeToGo = 0;
            DisplayName = "";
            Name = "";
            StateShared = false;
        }
    }
}
