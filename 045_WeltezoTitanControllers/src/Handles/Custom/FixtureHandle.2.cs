using System;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A Fixture Handle holds a number to represent the Fixture Id that it is responsible for handling
    /// </summary>
    public class FixtureHandle : Handle, ITitanItemHandle, ITitanItemHandle<Int32>
    {
        private const string defaultAssignGroup = "Fixtures";
        private const string handleName = "Fixture";

        /// <summary>
        /// Xml Tag name that shows this is a Fixture Handle type
        /// </summary>
        public const string XmlNodeName = "fixtureHandle";

        /// <summary>
        /// Protected so derived handles can set the id directly. The XML constructors leave it at 0
        /// until LoadAttributes runs.
        /// </summary>
        protected Int32 fixtureId;
        private Boolean zeroedSinceClear = false;
        private Boolean flashed;

        /// <summary>
        /// Fixture Id that this handle is responsible for updating
        /// </summary>
        public Int32 FixtureId
        {
            get { return fixtureId; }
        }

        /// <summary>
        /// Indicates whether this fixture handle has been "zeroed" since the last programmer clear (which allows us to make
        /// the fixture behave like a 16 channel dimmer instead of a set of RGB
        /// </summary>
        public Boolean ZeroedSinceClear
        {
            get { return zeroedSinceClear; }
            set
            { 
                // A plain flag. Nothing in this class resets it on a programmer clear.
                zeroedSinceClear = value; 
            }
        }

        /// <summary>
        /// Used for xml loading
        /// </summary>
        protected FixtureHandle()
            : base()
        {
        }

        /// <summary>
        /// Used for loading ini files
        /// </summary>
        /// <param name="group"></param>
        /// <param name="page"></param>
        /// <param name="index"></param>
        /// <param name="fixtureId"></param>
        public FixtureHandle(String group, Int32 page, Int32 index, Int32 fixtureId)
            : base(group, page, index)
        {
            // Ini loading supplies the id directly, so no XML attribute is involved.
            this.fixtureId = fixtureId;
        }

        /// <summary>
        /// Used for loading ini files
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"/>
        /// <param name="fixtureId"></param>
        public FixtureHandle(HandleGroup group, Int32 index, Int32 fixtureId)
            : base(group, index)
        {
            this.fixtureId = fixtureId;
        }

        /// <summary>
        /// Used for loading xml
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="node"></param>
        public FixtureHandle(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }

        /// <summary>
        /// Gets the Info for this fixture handle
        /// </summary>
        public FixtureStateInfo Info
        {
            // Null whenever the base info is not a FixtureStateInfo. CanBeReleased relies on that.
            get { return base.Info as FixtureStateInfo; }
        }

        public override string DefaultAssignGroup
        {
            get { return defaultAssignGroup; }
        }

        public override String HandleName
        {
            get { return handleName; }
        }

        protected override String BuildHandlePath()
        {
            // Appends ".Fixture" to the base path.
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override String VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is flashed.
        /// </summary>
        /// <value>
        /// <c>true</c> if flashed; otherwise, <c>false</c>.
        /// </value>
        public Boolean Flashed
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
        /// Gets a value indicating whether this instance can be released.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be released; otherwise, <c>false</c>.
        /// </value>
        public override bool CanBeReleased
        {
            get
            {
                var state = Info;
                if (state == null)
                {
                    return false;
                }

                // Handles whose fixture outputs to the virtual sink can never be released. Missing
                // state also counts as not releasable.
                return state.FixtureInfo.DmxAddress.Output != ControlOutputSink.Virtual;
            }
        }

        protected override void SaveAttributes(XmlWriter writer)
        {
            base.SaveAttributes(writer);
            // Writes the attribute that LoadAttributes reads back. Int32.ToString and Int32.Parse
            // both use the current culture.
            writer.WriteAttributeString("fixtureId", FixtureId.ToString());
        }

        protected override void LoadAttributes(XmlNode node)
        { 
            // Throws if the fixtureId attribute is missing (null node) or is not an integer. The
            // id is set before the base attributes load, so it is already in place while they
            // load.
            fixtureId = Int32.Parse(node.SelectSingleNode("@fixtureId").Value);
            base.LoadAttributes(node);
        }

        /// <summary>
        /// Gets the id of the item this handle represents
        /// </summary>
        public Int32 TitanId
        {
            // Exposes the fixture id as the item id required by ITitanItemHandle<Int32>.
            get { return FixtureId; }
        }
    }
}
