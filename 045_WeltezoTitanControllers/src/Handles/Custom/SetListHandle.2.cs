/*
 * Handle for a set list, identified by an integer SetListId that also serves as TitanId, with
 * state read from SetListStateInfo.
 */
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class SetListHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
	{
		#region properties

		private const string handleName = "SetList";
		public const string XmlNodeName = "setListHandle";

		public int SetListId
		{
			get; set;
		}

		#endregion

		#region creation / initialisation

		protected SetListHandle() : base() 
		{ 
		}

		/// <summary>
		/// Runs the parameterless base constructor, then places the handle in the "Unassigned"
		/// group.
		/// </summary>
		public SetListHandle(int setListId)
		{
			this.SetListId = setListId;
			Group = "Unassigned";
		}

		#endregion

		#region ITitanItemHandle

		/// <summary>
		/// Null when no info is attached or the info is of another type.
		/// </summary>
		public SetListStateInfo Info
		{
			get { return base.Info as SetListStateInfo; }
		}

		#endregion

		#region HandlePath

		public override string HandleName
		{
			get { return handleName; }
		}

		protected override string BuildHandlePath()
		{
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		#endregion

		#region Save / Load

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

		#endregion

		#region ITitanItemHandle<int> Members

		/// <summary>
		/// Read-only view of SetListId.
		/// </summary>
		public int TitanId
		{
			get { return this.SetListId; }
		}

		#endregion
	}
}
