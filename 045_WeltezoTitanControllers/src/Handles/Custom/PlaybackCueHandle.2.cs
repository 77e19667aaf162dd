using System;

using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A Handle to a Cue in a specific Playback.
    /// </summary>
    public class PlaybackCueHandle : Handle, ITitanPlaybackItemHandle, ITitanItemHandle<int>
    {
        /// <summary>
        /// A private field containing the name of this handle type.
        /// </summary>
        private const string handleName = "PlaybackCue";
        /// <summary>
        /// The virtual handle node name.
        /// </summary>
        public const string XmlNodeName = "playbackCueHandle";


        /// <summary>
        /// The ID of the playback this handle refers to.
        /// </summary>        
        protected int playbackId;

        /// <summary>
        /// The ID of the cue this handle refers to.
        /// </summary>        
        protected int cueId;

        /// <summary>
        /// Protected constructor used by derived handles.
        /// </summary>
        protected PlaybackCueHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackCueHandle"/> class.
        /// </summary>
        /// <param name="playbackId">The ID of the playback this handle refers to.</param>
        /// <param name="cueId">The ID of the cue this handle refers to.</param>
        public PlaybackCueHandle(int playbackId, int cueId)
        {
            this.playbackId = playbackId;
            this.cueId = cueId;

            // Handles made through the public constructor start in the "Unassigned" group.
            Group = "Unassigned";
        }

        /// <summary>
        /// Gets the playback ID
        /// </summary>
        /// <value>The playback ID.</value>
        public int PlaybackId { get { return playbackId; } }
        /// <summary>
        /// Gets the cue ID
        /// </summary>
        /// <value>The cue ID.</value>
        public int CueId { get { return cueId; } }

        /// <summary>
        /// Returns the Playback Cue State Information associated with this handle.
        /// </summary>
        /// <value>The playback cue state information.</value>
        public PlaybackCueStateInfo Info { get { return base.Info as PlaybackCueStateInfo; } }

        /// <summary>
        /// Gets the value of the the handle name as parsed by Titan.
        /// </summary>
        /// <value>The name of the handle.</value>
        public override string HandleName { get { return handleName; } }

        /// <summary>
        /// Builds this Handle's path, appending the handle name to the existing path provided by its base Handle class.
        /// </summary>
        /// <returns>The path to this control.</returns>
        protected override string BuildHandlePath()
        {
            // This appends "PlaybackCue" to the path returned by Handle.
            return string.Format("{0}.{1}", base.BuildHandlePath(), PlaybackCueHandle.handleName);
        }

        /// <summary>
        /// Gets the name of the Virtual Handle Node of the Handle Interface.
        /// </summary>
        /// <value>
        /// A <see cref="String"/> containing the name of the node which represents this handle.
        /// </value>
        public override string VirtualXmlNodeName
        {
            // The virtual node name is the public constant "playbackCueHandle", which differs from
            // the "PlaybackCue" handle name used in the path.
            get { return PlaybackCueHandle.XmlNodeName; }
        }

        #region ITitanItemHandle<int> Members

        /// <summary>
        /// Gets the Cue ID for this Handle
        /// </summary>
        /// <value>The Cue ID.</value>
        public Int32 TitanId { get { return CueId; } }

        #endregion
    }
}
