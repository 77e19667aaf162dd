/*
 * Master handle that adds a nullable tap time to the MasterHandle it extends, along with its own
 * handle name, path segment and XML node name. Every constructor passes its arguments straight to
 * the base.
 */
using System;
using System.Xml;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Resources;
using Weltezo.Screens.Element.Bitmap;
using Weltezo.Titan.Controllers.Color;
using Weltezo.Titan.Controllers.Beams;
using Weltezo.Screens.Element;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ScaleableMasterHandle : MasterHandle
	{
		#region Properties

		const string handleName = "Scaleable";
		public const string XmlNodeName = "rateMasterHandle";
		/// <summary>
		/// Null until a caller assigns TapTime; nothing in this class sets it.
		/// </summary>
		DateTime? tapTime = null;

		#endregion

		#region Initialisation

		public ScaleableMasterHandle() : base() { }

		public ScaleableMasterHandle(string group, int page, int index, AcwMaster type, int masterId) :
			base(group, page, index, type, masterId)
		{ }

		public ScaleableMasterHandle(string group, int page, int index, int titanId) :
			base(group, page, index, titanId)
		{ }

		public ScaleableMasterHandle(HandleController controller, XmlNode node) :
			base(controller, node) 
		{ }

		#endregion

		#region HandlePath

		public override string HandleName
		{
			get { return handleName; }
		}

		protected override string BuildHandlePath()
		{
			// Gives the master path followed by ".Scaleable".
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}
		
		#endregion

		#region Tap time

		/// <summary>
		/// Accepts any DateTime, and null clears it.
		/// </summary>
		public DateTime? TapTime
		{
			get { return tapTime; }
			set { tapTime = value; }
		}

		#endregion

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}
	}
}
