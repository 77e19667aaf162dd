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
	internal class DummyFixtureHandle : FixtureHandle
	{
		#region Fields
		private const string handleName = "Dummy";
		public const string XmlNodeName = "dummyFixtureHandle";
		#endregion // Fields
		
		#region Constructors
		protected DummyFixtureHandle() { }
		public DummyFixtureHandle(HandleController controller, XmlNode node) : base(controller, node)
		{
		}

		/// <summary>
		/// Always placed in the "Unassigned" group at page 0, index 0.
		/// </summary>
		public DummyFixtureHandle(int fixtureId) : base("Unassigned", 0, 0, fixtureId)
		{
		}

		public DummyFixtureHandle(DummyFixtureHandle handle) : base(handle)
		{
		}

		public DummyFixtureHandle(BranoliaHandle handle, HandleController controller) : base(handle, controller)
		{
		}

		#endregion
		
		#region Properties
		public override string HandleName
		{
			get { return handleName; }
		}
		#endregion // Properties
		
		#region Methods

		protected override string BuildHandlePath()
		{
			// Appends ".Dummy" to the path inherited from FixtureHandle.
			return String.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}
		
		/// <summary>
		/// Every instance reports the constant node name "dummyFixtureHandle".
		/// </summary>
		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}
		#endregion // Methods
	}
}
