/*
 * Wraps a key profile as a generic entity handle identified by a titan id, adding its own name,
 * its XML node name and a typed view of its state info.
 */
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class KeyProfileHandle : GenericEntityHandle
    {
        private const string handleName = "KeyProfile";
        public new const string XmlNodeName = "keyprofileHandle";

        protected KeyProfileHandle()
        {
        }

        public KeyProfileHandle(int titanId) : base(titanId)
        {
        }

        /// <summary>
        /// The id comes first here, whereas the playback handles in this namespace take their id as
        /// the last argument.
        /// </summary>
        public KeyProfileHandle(int titanId, string group, int page, int index) 
            : base(titanId, group, page, index)
        {
        }

        public KeyProfileHandle(KeyProfileHandle handle) : base(handle)
        {
        }

        public KeyProfileHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public KeyProfileHandle(HandleController controller, XmlNode node) : base(controller, node)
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
        /// The as cast gives null when no info is attached or the info is not a
        /// KeyProfileStateInfo.
        /// </summary>
        public new KeyProfileStateInfo Info
        {
            get
            {
                return base.Info as KeyProfileStateInfo;
            }
        }
    }
}
