/*
 * Abstract handle for a playback, identified by a cue id that is persisted as the "cueId"
 * attribute. Flashed, TimedFlashed, Swopped, Playing and ABStateChange each recompute Active as
 * their OR whenever one is set. Latched and ABPlaying do not feed Active. Blind and ABLoaded read
 * through to the playback state info and give false when it is missing. Subclasses supply
 * NewMatchingPlaybackHandle to build a fresh handle of their own kind.
 */
using System.Xml;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public abstract class PlaybackHandle : Controllers.Handles.Handle, ILevelMatchHandle, ITitanPlaybackItemHandle, ITitanItemHandle, ITitanItemHandle<int>
    {
        private const string defaultAssignGroup = "Playbacks";
        private const string handleName = "Playback";
        public const string XmlNodeName = "playbackHandle";

        protected int playbackId;
        protected bool isMatched;
        
        private bool flashed;
        private bool timedFlashed;
        private bool swopped;
        private bool latched;
        /// <summary>
        /// Set this through the Playing property so that Active is recomputed. Writing the field
        /// directly skips that.
        /// </summary>
        public bool playing;

        public abstract Controllers.Handles.Custom.PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId);

        public int PlaybackId
        {
            get { return playbackId; }
        }

        public bool IsMatched
        {
            get { return isMatched; }
            set { isMatched = value; }
        }

        public bool Flashed
        {
            get { return flashed;}
            set
            {
                flashed = value;
                // Example: with only Flashed set to true, Active becomes true. Clearing Flashed
                // makes it false again unless Playing, Swopped, TimedFlashed or ABStateChange is
                // still true.
                Active = Playing || Flashed || Swopped || TimedFlashed || ABStateChange;
            }
        }

        public bool TimedFlashed
        {
            get { return timedFlashed;}
            set
            {
                timedFlashed = value;
                Active = Playing || Flashed || Swopped || TimedFlashed || ABStateChange;
            }
        }

        public bool Swopped
        {
            get { return swopped;}
            set
            {
                swopped = value;
                Active = Playing || Flashed || Swopped || TimedFlashed || ABStateChange;
            }
        }

        public bool Latched
        {
            get { return latched; }
            set { latched = value; }
        }

        public bool Playing 
        {
            get { return playing;}
            set
            {
                playing = value;
                Active = Playing || Flashed || Swopped || TimedFlashed || ABStateChange;
            }
        }

        /// <summary>
        /// A plain flag that does not take part in the Active calculation.
        /// </summary>
        public bool ABPlaying { get; set; }

        public override bool ABStateChange
        {
            get
            {
                return base.ABStateChange;
            }
            set
            {
                base.ABStateChange = value;
                Active = Playing || Flashed || Swopped || TimedFlashed || ABStateChange;
            }
        }

        public virtual bool Blind
        {
            get
            {
                var playbackInfo = Info;
                if (playbackInfo != null)
                {
                    if(playbackInfo.PlaybackInfo != null) return playbackInfo.PlaybackInfo.Blind;
                }
                return false;
            }
        }

        public virtual bool ABLoaded
        {
            get
            {
                var playbackInfo = Info;
                if (playbackInfo != null)
                {
                    if (playbackInfo.PlaybackInfo != null) return playbackInfo.PlaybackInfo.ABLoaded;
                }
                return false;
            }
        }

        internal override void LeavingCurrentPage()
        {
            // A handle held in its group keeps its matched state across the page change. Any other
            // handle loses it before the base handling runs.
            if (!Controller.Group(Group).IsHeld(Index)) IsMatched = false;
            base.LeavingCurrentPage();
        }

        protected PlaybackHandle()
        {
        }

        public PlaybackHandle(string group, int page, int index, int cueId)
            : base(group, page, index)
        {
            playbackId = cueId;
        }

        public PlaybackHandle(HandleGroup group, int index, int cueId)
            :base (group, index)
        {
            playbackId = cueId;
        }

        /// <summary>
        /// The cue id is filled from the node through LoadAttributes.
        /// </summary>
        public PlaybackHandle(HandleController handleController, XmlNode node)
            : base(handleController, node)
        {
        }

        public new PlaybackStateInfo Info
        {
            get
            {
                return base.Info as PlaybackStateInfo;
            }
        }

        public override string DefaultAssignGroup
        {
            get { return defaultAssignGroup; }
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        protected override void SaveAttributes(XmlWriter writer)
        {
            base.SaveAttributes(writer);
            writer.WriteAttributeString("cueId", PlaybackId.ToString());
        }

        protected override void LoadAttributes(XmlNode node)
        {
            // Reads cueId before the base attributes so playbackId is set when base loading runs.
            // A missing or non-integer cueId makes the load throw rather than fall back to a
            // default.
            playbackId = int.Parse(node.SelectSingleNode(@"@cueId").Value);
            base.LoadAttributes(node);
        }

        #region ITitanItemHandle Members

        /// <summary>
        /// Read-only view of PlaybackId, so the Titan id can change only through construction or
        /// loading.
        /// </summary>
        public int TitanId
        {
            get { return PlaybackId; }
        }

        #endregion

        public void SetContextStream(AcwOutputStream programmerStream)
        {
            var playbackInfo = Info;
            // Does nothing when there is no playback state info.
            if (playbackInfo != null)
            {
                Info.SetContextStream(programmerStream);
            }
        }
    }
}
