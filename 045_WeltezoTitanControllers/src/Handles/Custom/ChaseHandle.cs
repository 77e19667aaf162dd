/*
 * Represents a chase as a stepped playback handle. Every constructor forwards to
 * SteppedPlaybackHandle, and the class adds only its own name, its XML node name, a typed view of
 * its state info and a factory that builds handles of the same kind at other positions.
 */
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class ChaseHandle : SteppedPlaybackHandle
    {
        private const string handleName = "Chase";
        /// <summary>
        /// Hides the inherited constant, so code reading ChaseHandle.XmlNodeName gets
        /// "chaseHandle"; VirtualXmlNodeName returns the same value when the instance is reached
        /// through a base reference.
        /// </summary>
        public new const string XmlNodeName = "chaseHandle";

        protected ChaseHandle()
        {
        }


        public ChaseHandle(string group, int page, int index, int cueId) : base(group, page, index, cueId)
        {
        }

        public ChaseHandle(HandleGroup group, int index, int cueId) : base(group, index, cueId)
        {
        }

        public ChaseHandle(HandleController handleController, XmlNode node) : base(handleController, node)
        {
        }

        public ChaseHandle(ChaseHandle handle) : base(handle)
        {
        }

        public ChaseHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }


        /// <summary>
        /// The as cast gives null both when no info is attached and when the attached info is not a
        /// ChaseStateInfo.
        /// </summary>
        public new ChaseStateInfo Info
        {
            get
            {
                return base.Info as ChaseStateInfo;
            }
        }


        public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
        {
            return new ChaseHandle(group, page, index, cueId);
        }

        public override string HandleName => handleName;

        /// <summary>
        /// Appends ".Chase" to whatever the base builds, e.g. a base path "P" becomes "P.Chase".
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
