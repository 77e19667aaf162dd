/*
 * Fixture handle that always starts in the "Unassigned" group at page 0, index 0, or is loaded
 * from XML by the base. Its path gets ".Global" appended, for example "<fixture path>.Global". It
 * is saved under the "globalFixtureHandle" node name.
 */
using System.Xml;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    class GlobalFixtureHandle : Controllers.Handles.FixtureHandle
    {
        private const string handleName = "Global";
        public const string XmlNodeName = "globalFixtureHandle";

        protected GlobalFixtureHandle()
        {
        }

        public GlobalFixtureHandle(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }

        public GlobalFixtureHandle(int fixtureId)
            : base("Unassigned", 0, 0, fixtureId)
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
    }
}
