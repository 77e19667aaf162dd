/*
 * Generic entity handle for a key profile id, typed to KeyProfileStateInfo. The path gains
 * ".KeyProfile" and the handle saves as "keyprofileHandle". The single-id constructor leaves it in
 * "Unassigned", and the other passes group, page and index through. ImportKeyProfileHandle derives
 * from it.
 */
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class KeyProfileHandle : GenericEntityHandle
    {
        private const string handleName = "KeyProfile";
        public const string XmlNodeName = "keyprofileHandle";

        protected KeyProfileHandle()
        {
        }

        public KeyProfileHandle(int titanId)
            : base(titanId)
        {
        }

        public KeyProfileHandle(int titanId, string group, int page, int index)
            : base(titanId, group, page, index)
        {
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

        public new KeyProfileStateInfo Info
        {
            get
            {
                return base.Info as KeyProfileStateInfo;
            }
        }
    }
}
