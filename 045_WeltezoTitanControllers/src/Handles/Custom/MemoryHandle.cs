/*
 * Represents a cue as a plain, non-stepped playback handle named "Cue" with node name "cueHandle".
 * The constructors forward to PlaybackHandle, and the class adds only naming, a typed Info and a
 * factory for same-type handles.
 */
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class MemoryHandle : PlaybackHandle
    {
        private const string handleName = "Cue";
        public new const string XmlNodeName = "cueHandle";

        protected MemoryHandle()
        {
        }


        public MemoryHandle(string group, int page, int index, int cueId)
            : base(@group, page, index, cueId)
        {
        }

        public MemoryHandle(HandleGroup group, int index, int cueId) : base(@group, index, cueId)
        {
        }

        public MemoryHandle(HandleController handleController, XmlNode node) : base(handleController, node)
        {
        }


        public MemoryHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public MemoryHandle(MemoryHandle handle) : base(handle)
        {
        }

        /// <summary>
        /// The as cast returns null when info is missing or is not a MemoryStateInfo.
        /// </summary>
        public new MemoryStateInfo Info
        {
            get
            {
                return base.Info as MemoryStateInfo;
            }
        }


        /// <summary>
        /// Returns a new MemoryHandle, not a copy of this one: only the given group, page, index
        /// and cue id carry over.
        /// </summary>
        public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
        {
            return new MemoryHandle(group, page, index, cueId);
        }

        public override string HandleName => handleName;

        /// <summary>
        /// Appends ".Cue", e.g. a base path "P" becomes "P.Cue".
        /// </summary>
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
