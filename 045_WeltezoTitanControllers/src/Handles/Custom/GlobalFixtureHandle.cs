/*
 * Marks a fixture handle as global: it keeps the fixture's XML handling but reports a Global
 * handle name and node name, and its path ends ".Fixture.Global". When built from a fixture id
 * alone, it is placed in the "Unassigned" group at page 0, index 0.
 */
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    internal class GlobalFixtureHandle : FixtureHandle
    {
        public new const string XmlNodeName = "globalFixtureHandle";

        public override string HandleName => "Global";

        public override string VirtualXmlNodeName => "globalFixtureHandle";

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

        public GlobalFixtureHandle(GlobalFixtureHandle handle)
            : base(handle)
        {
        }

        public GlobalFixtureHandle(Acw.Titan.Handles.AcwHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }

        protected override string BuildHandlePath()
        {
            return $"{base.BuildHandlePath()}.{"Global"}";
        }
    }
}
