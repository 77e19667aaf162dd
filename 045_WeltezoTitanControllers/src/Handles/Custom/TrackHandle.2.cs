/*
 * Handle for a track, identified by a TrackId that doubles as TitanId, with state read from
 * TrackStateInfo. Unlike the set list handle, it reports that it cannot be released.
 */
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class TrackHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
	{
		#region properties

		private const string handleName = "Track";
		public const string XmlNodeName = "trackHandle";

		public int TrackId
		{
			get; set;
		}

		#endregion

		#region creation / initialisation

		protected TrackHandle() : base() 
		{ 
		}

		/// <summary>
		/// Runs the parameterless base constructor, then places the handle in the "Unassigned"
		/// group.
		/// </summary>
		public TrackHandle(int trackId)
		{
			this.TrackId = trackId;
			Group = "Unassigned";
		}

		#endregion

		#region ITitanItemHandle

		public TrackStateInfo Info
		{
			get { return base.Info as TrackStateInfo; }
		}

		#endregion

		#region HandlePath

		public override string HandleName
		{
			get { return handleName; }
		}

		/// <summary>
		/// Always false, whatever the track's state.
		/// </summary>
		public override bool CanBeReleased
		{
			get { return false; }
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
		/// Read-only view of TrackId.
		/// </summary>
		public int TitanId
		{
			get { return this.TrackId; }
		}

		#endregion
	}
}
