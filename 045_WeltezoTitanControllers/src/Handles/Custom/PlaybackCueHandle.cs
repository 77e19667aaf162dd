/*
 * Identifies a cue within a particular playback: the cue id is the TitanId and the playback id is
 * kept alongside it. Handles made from ids go to the "Unassigned" group, and this class reports
 * false for CanBeReleased.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PlaybackCueHandle : TitanItemHandle<PlaybackCueHandle, PlaybackCueStateInfo>, ITitanPlaybackItemHandle
    {
        protected int playbackId;
        private const string handleName = "PlaybackCue";
        public new const string XmlNodeName = "playbackCueHandle";

        protected PlaybackCueHandle()
        {
        }

        public PlaybackCueHandle(int playbackId, int cueId) : base(cueId)
        {
            this.playbackId = playbackId;
            Group = "Unassigned";
        }

        public PlaybackCueHandle(PlaybackCueHandle handle) : base(handle)
        {
            playbackId = handle.PlaybackId;
        }


        /// <summary>
        /// This constructor does not set playbackId, so it stays 0 unless a subclass assigns it.
        /// </summary>
        public PlaybackCueHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }



        public int PlaybackId
        {
            get
            {
                return playbackId;
            }
        }


        /// <summary>
        /// Another name for TitanId, so the cue id is stored only once.
        /// </summary>
        public int CueId
        {
            get { return TitanId; }
        }

        /// <summary>
        /// Returns the base value without the as cast that the other typed Info properties here
        /// use.
        /// </summary>
        public new PlaybackCueStateInfo Info
        {
            get
            {
                return base.Info;
            }
        }

        public override string HandleName => handleName;

        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{handleName}";
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        public override bool CanBeReleased
        {
            get { return false; }
        }
    }
}
