/*
 * Wraps a Titan entity id as a playback view filter handle, adding its own name to the handle
 * path, an XML node name and a legend-based description. Every constructor passes straight to
 * GenericEntityHandle, and the id is exposed as FilterId.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom {
	public class PlaybackViewFilterHandle : GenericEntityHandle {

		private const string handleName = "PlaybackViewFilter";

		/// <summary>
		/// Internal use only for serialization
		/// </summary>
		protected PlaybackViewFilterHandle()
		{
		}

		public PlaybackViewFilterHandle(int filterId) : base(filterId) {
		}

		public PlaybackViewFilterHandle(int filterId, string group, int page, int index) : base(filterId, group, page, index) {
		}

		public PlaybackViewFilterHandle(PlaybackViewFilterHandle handle) : base(handle) {
		}

		public PlaybackViewFilterHandle(global::Weltezo.Acw.Titan.Handles.AcwHandle handle, HandleController controller) : base(handle, controller) {
		}

		/// <summary>
		/// Returns the subclassed description of the handle.
		/// </summary>
		/// <returns>returns a description</returns>
		public override string GetDescription(bool shortLegend) {
			string description = string.Empty;
			// The shadowing Info property is used here, so state info of another type also leaves
			// the description empty.
			if(Info != null)
			{
				// If the wrapped info is not a PlaybackViewFilter, the cast gives null and the
				// empty string is returned.
				var filterInfo = Info.Info as global::Weltezo.Titan.Controllers.PlaybackViewFilter;
				if(filterInfo != null)
				{
					description = filterInfo.Legend;
				}
			}

			return description;
		}

		/// <summary>
		/// Gets the available info as a playback view filter state info.
		/// </summary>
		public new PlaybackViewFilterStateInfo Info
		{
			// Gives null when the base info is some other state-info type.
			get { return base.Info as PlaybackViewFilterStateInfo; }
		}

		public override string HandleName {
			get {
				return handleName;
			}
		}

		protected override string BuildHandlePath() {
			// A base path P becomes "P.PlaybackViewFilter".
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		public const string XmlNodeName = "PlaybackViewFilterHandle";

		public override string VirtualXmlNodeName {
			get {
				return XmlNodeName;
			}
		}

		public int FilterId {
			get {
				return TitanId;
			}
		}
	}
}
