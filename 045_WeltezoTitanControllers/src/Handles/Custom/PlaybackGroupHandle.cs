/*
 * Represents a playback group as a titan item handle whose TitanId is the group id. Apart from
 * naming, it only declares a selection name constant and reports that the handle cannot be
 * released.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PlaybackGroupHandle : TitanItemHandle<PlaybackGroupHandle, PlaybackGroupStateInfo>
    {
        public const string PlaybackGroupsSelection = "PlaybackGroupsSelection";
        private const string handleName = "PlaybackGroup";
        public new const string XmlNodeName = "playbackGroupHandle";

        /// <summary>
        /// Public, unlike the protected parameterless constructors of the other handles here.
        /// </summary>
        public PlaybackGroupHandle()
        {
        }

        public PlaybackGroupHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }


        public PlaybackGroupHandle(PlaybackGroupHandle handle) : base(handle)
        {
        }

        /// <summary>
        /// The playback group id comes last and becomes TitanId.
        /// </summary>
        public PlaybackGroupHandle(string group, int page, int index, int playbackGroupId) : base(group, page, index, playbackGroupId)
        {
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

        /// <summary>
        /// Reports false regardless of state, as PlaybackCueHandle does.
        /// </summary>
        public override bool CanBeReleased
        {
            get { return false; }
        }
    }
}
