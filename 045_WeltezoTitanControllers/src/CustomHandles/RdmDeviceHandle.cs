/*
 * Represents an RDM device as a handle keyed by a device UId. Its legend is read from and written
 * to the label in the attached RDM state info. When no RdmStateInfo is attached, the legend falls
 * back to the base legend and writes are dropped. Only the constructors given an id or another
 * RdmDeviceHandle set TitanId. The ones built from an AcwHandle, an XML node or no arguments leave
 * it at its default.
 */
using System.Xml;
using Weltezo.Acw.Titan.RDM;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Rdm;

namespace Weltezo.Titan.Controllers.CustomHandles
{
	public class RdmDeviceHandle : Handle, ITitanItemHandle<AcwUId>
	{
		public const string XmlNodeName = "rdmDeviceHandle";

		private AcwUId titanId;

		/// <summary>
		/// Gets the handle type as a string.
		/// </summary>
		public override string HandleName { get { return handleName; } }
		private const string handleName = "RdmDevice";

		public override string Legend
		{
			get
			{
				// Info is null both when the base info is missing and when it is not an
				// RdmStateInfo, because of the as cast.
				if (Info != null)
				{
					return Info.RdmInfo.Label;
				}
				else
				{
					return base.Legend;
				}
			}
			set
			{
				// Without RDM info the assigned label is discarded, and the base legend is not
				// updated either.
				if (Info != null)
				{
					Info.RdmInfo.Label = value;
				}
			}
		}

		/// <summary>
		/// Gets a unique identifier for the handle.
		/// </summary>
		public AcwUId TitanId { get { return titanId; } protected set { titanId = value; } }


		protected RdmDeviceHandle()
		{
		}

		public RdmDeviceHandle(string group, int page, int index, AcwUId deviceId) : base(group, page, index)
		{
			this.TitanId = deviceId;
		}

		public RdmDeviceHandle(HandleGroup group, int index, AcwUId deviceId)
			: base(group, index)
		{
			this.TitanId = deviceId;
		}

		public RdmDeviceHandle(RdmDeviceHandle handle)
			: base(handle)
		{
			this.TitanId = handle.TitanId;
		}

		public RdmDeviceHandle(Acw.Titan.Handles.AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		public RdmDeviceHandle(HandleController handleController, XmlNode node)
			: base(handleController, node)
		{
		}

		public RdmStateInfo Info
		{
			get { return base.Info as RdmStateInfo; }
		}

		protected override string BuildHandlePath()
		{
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		public override string VirtualXmlNodeName { get { return XmlNodeName; } }

		/// <summary>
		/// Adds no attributes and does not call the base, so TitanId is not written to XML here.
		/// </summary>
		protected override void SaveAttributes(XmlWriter writer)
		{
		}

		/// <summary>
		/// Reads nothing and does not call the base, so a handle loaded from XML gets no TitanId
		/// from this method.
		/// </summary>
		protected override void LoadAttributes(XmlNode node)
		{
		}


	}
}
