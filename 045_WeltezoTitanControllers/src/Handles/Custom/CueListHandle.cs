/*
 * Represents a cue list as a stepped playback handle. The constructors forward unchanged to
 * SteppedPlaybackHandle, and the class supplies its name, its "cueListHandle" node name, a typed
 * Info and a factory for same-type handles at new positions.
 */
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class CueListHandle : SteppedPlaybackHandle
    {
        private const string handleName = "CueList";
        public new const string XmlNodeName = "cueListHandle";

        protected CueListHandle()
        {

        }

        /// <summary>
        /// The cue id is passed through to the base unchanged, as the last argument.
        /// </summary>
        public CueListHandle(string group, int page, int index, int cueId)
            : base(@group, page, index, cueId)
        {
        }

        public CueListHandle(HandleGroup group, int index, int cueId) : base(@group, index, cueId)
        {
        }

        public CueListHandle(HandleController handleController, XmlNode node) : base(handleController, node)
        {
        }

        public CueListHandle(CueListHandle handle) : base(handle)
        {
        }

        public CueListHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        /// <summary>
        /// Returns a new CueListHandle, not a copy: only the given group, page, index and cue id
        /// carry over, and the result keeps the cue list handle type.
        /// </summary>
        public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
        {
            return new CueListHandle(group, page, index, cueId);
        }

        /// <summary>
        /// The as cast gives null when info is missing or is not a CueListStateInfo.
        /// </summary>
        public new CueListStateInfo Info
        {
            get
            {
                return base.Info as CueListStateInfo;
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
    }
}
