using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines a model object for a Cuelist state.
    /// </summary>
    public class CueListStateInfo : SteppedPlaybackStateInfo
    {
        /// <summary>
        /// Plain field with no change check, so assigning a different cue list raises no update
        /// event.
        /// </summary>
        private PlaybackCueListInformation cueListInfo;


        #region Properties

        /// <summary>
        /// The acw object the info object refers to
        /// </summary>
        public PlaybackCueListInformation CueListInfo
        {
            get { return cueListInfo; }
            set { cueListInfo = value; }
        }

        #endregion		
    }
}
