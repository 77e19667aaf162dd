/*
 * Represents a fixture as a handle on a titan item whose id is the fixture id, carrying fixture
 * state info and two per-handle flags. The id travels through XML as a fixtureId attribute, and
 * the handle path gains a Fixture segment on top of the base path. Release is allowed only while
 * state info exists and the fixture is not patched to the offline monitor output.
 */
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class FixtureHandle : TitanItemHandle<FixtureHandle, Info.FixtureStateInfo>
    {
        public const string XmlNodeName = "fixtureHandle";

        private bool zeroedSinceClear;

        private bool flashed;

        /// <summary>
        /// Same value as TitanId; this handle stores no separate fixture number.
        /// </summary>
        public int FixtureId => base.TitanId;

        public bool ZeroedSinceClear
        {
            get
            {
                return zeroedSinceClear;
            }
            set
            {
                zeroedSinceClear = value;
            }
        }

        public override string DefaultAssignGroup => "Fixtures";

        public override string HandleName => "Fixture";

        public override string VirtualXmlNodeName => "fixtureHandle";

        public bool Flashed
        {
            get
            {
                return flashed;
            }
            set
            {
                flashed = value;
            }
        }

        /// <summary>
        /// False while there is no state info yet; otherwise false only when the fixture's DMX
        /// address goes to the offline monitor sink.
        /// </summary>
        public override bool CanBeReleased
        {
            get
            {
                Info.FixtureStateInfo info = Info;
                bool result;
                if (info == null)
                {
                    result = false;
                }
                else
                {
                    result = info.FixtureInfo.DmxAddress.Output != Acw.ControlOutputSink.OutputOffline_Monitor;
                }
                return result;
            }
        }

        protected FixtureHandle()
        {
        }

        public FixtureHandle(string group, int page, int index, int fixtureId)
            : base(group, page, index, fixtureId)
        {
        }

        public FixtureHandle(HandleGroup group, int index, int fixtureId)
            : base(group, index, fixtureId)
        {
        }

        public FixtureHandle(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }

        public FixtureHandle(FixtureHandle handle)
            : base(handle)
        {
        }

        public FixtureHandle(Acw.Titan.Handles.AcwHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }

        protected override string BuildHandlePath()
        {
            // Subclasses append again to this result, so a global fixture handle's path ends in
            // ".Fixture.Global".
            return $"{base.BuildHandlePath()}.{"Fixture"}";
        }

        protected override void SaveAttributes(XmlWriter writer)
        {
            base.SaveAttributes(writer);
            // Written after the base attributes; LoadAttributes reads it back by the same
            // attribute name.
            writer.WriteAttributeString("fixtureId", base.TitanId.ToString());
        }

        protected override void LoadAttributes(XmlNode node)
        {
            // Read before base.LoadAttributes so TitanId is already set while the base loads. The
            // attribute must exist and hold an integer, otherwise loading throws.
            base.TitanId = int.Parse(node.SelectSingleNode("@fixtureId").Value);
            base.LoadAttributes(node);
        }
    }
}
