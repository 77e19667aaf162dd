/*
 * Wraps an RDM device, identified by an AcwUId, as a handle whose legend is the device label held
 * in its RdmStateInfo. Constructors place it by group name and page, or by HandleGroup, or rebuild
 * it from an XML node. Only the first two set TitanId.
 */
using System.Xml;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Resources;
using Weltezo.Screens.Element.Bitmap;
using Weltezo.Titan.Controllers.Rdm;

using Weltezo.Acw.Titan.RDM;

namespace Weltezo.Titan.Controllers.CustomHandles
{
	public class RdmDeviceHandle : Handle, ITitanItemHandle<AcwUId>
	{
		#region properties

		const string handleName = "RdmDevice";
		public const string XmlNodeName = "rdmDeviceHandle";

		AcwUId titanId;
		public AcwUId TitanId
		{
			get { return titanId; }
			protected set {titanId = value;}
		}

		#endregion

		#region RDM information

		/// <summary>
		/// Null when the base Info is absent or is not an RdmStateInfo.
		/// </summary>
		public RdmStateInfo Info
		{
			get { return base.Info as RdmStateInfo; }
		}

		#endregion

		#region initialisation

		protected RdmDeviceHandle() : base() { }

		public RdmDeviceHandle(
			string group, 
			int page, 
			int index,
			AcwUId deviceId
			) : 
			base(group, page, index) 
		{
			this.TitanId = deviceId;
		}

		public RdmDeviceHandle(
			HandleGroup group, 
			int index,
			AcwUId deviceId
			) : 
			base(group, index) 
		{ 
			this.TitanId = deviceId;
		}

		public RdmDeviceHandle(
			HandleController handleController, 
			XmlNode node
			) : base(handleController, node) { }

		#endregion

		#region Handle interface implementation

		public override string HandleName
		{
			get { return handleName; }
		}

		/// <summary>
		/// Falls back to the base legend until RDM state is attached; a value set while Info is
		/// null is discarded.
		/// </summary>
		public override string Legend
		{
			get
			{
				if (this.Info != null)
					return this.Info.RdmInfo.Label;
				return base.Legend;
			}
			set
			{
				if (this.Info != null)
					this.Info.RdmInfo.Label = value;
			}
		}

		protected override string BuildHandlePath()
		{
			// Yields the base path followed by ".RdmDevice".
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		#endregion

		#region Save / Load

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

		/// <summary>
		/// Writes nothing and does not call the base version.
		/// </summary>
		protected override void SaveAttributes(XmlWriter writer)
		{
		}

		/// <summary>
		/// Reads nothing and does not call the base version.
		/// </summary>
		protected override void LoadAttributes(XmlNode node)
		{
		}

		#endregion
	}
}
