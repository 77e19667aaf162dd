/*
 * Represents one control of one fixture as a Titan item handle. The control id is kept as the base
 * TitanId, and the fixture id is kept in its own field. The handle path is the base path extended
 * with "FixtureControl".
 */
using System;
using Weltezo.Branolia.Titan.Handles;
using Weltezo.Titan.Controllers.Info;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// Custom handle class used for some temporary process to show the selection of a fixture 
    /// using the style of the bottom display and wheelbuttons.
    /// </summary>
    public class FixtureControlHandle:TitanItemHandle<FixtureControlHandle,Weltezo.Titan.Controllers.Info.IControlStateInfo>
    {
        #region Fields
        protected int fixtureId, controlId;
        private const string handleName = "FixtureControl";
        #endregion // Fields

        #region Constructors
        protected FixtureControlHandle() { }
        /// <summary>
        /// The control id is passed to the base as the Titan id, which is what ControlId later
        /// reads, and the group is fixed to "Unassigned".
        /// </summary>
        public FixtureControlHandle(int fixtureId, int controlId) : base(controlId)
        {
            this.fixtureId=fixtureId;
            this.Group = "Unassigned";
        }

        public FixtureControlHandle(FixtureControlHandle handle) : base(handle)
        {
            // Only this copy constructor copies the fixture id; the constructors taking a
            // BranoliaHandle or an XML node set no fixture id themselves, so it stays 0 there.
            this.fixtureId = handle.FixtureId;
        }

        public FixtureControlHandle(BranoliaHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public FixtureControlHandle(HandleController controller, XmlNode node):base(controller,node)
        {
        }

        #endregion

        #region Properties

        public int FixtureId
        {
            get { return fixtureId; }
        }
        public int ControlId
        {
            get { return TitanId; }
        }


        public override string HandleName
        {
            get { return handleName;}
        }
        #endregion // Properties

        #region Methods

        protected override string BuildHandlePath()
        {
            return String.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }
        public override string ToString()
        {
            // Example: fixture 3 with control 12 gives "FixtureControl Fixture:3 Control:12".
            return String.Format("{0} Fixture:{1} Control:{2}",handleName,FixtureId,ControlId);
        }
        #endregion // Methods
    }
}
