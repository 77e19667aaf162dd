/*
 * Playback handle for a cue. It adds a typed Info view, a "Cue" path segment and the "cueHandle"
 * XML node name, and it creates copies of its own type through NewMatchingPlaybackHandle.
 * Everything else, including the cueId it is built with, is handled by PlaybackHandle.
 */
using System.Xml;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class MemoryHandle : PlaybackHandle
	{
		protected MemoryHandle() : base() { }
		public MemoryHandle(string group, int page, int index, int cueId) : base(group, page, index, cueId) { }
		public MemoryHandle(HandleGroup group, int index, int cueId) : base(group, index, cueId) { }
		public MemoryHandle(HandleController handleController, XmlNode node) : base(handleController, node) { }

		public MemoryStateInfo Info { get { return base.Info as MemoryStateInfo; } }

		#region Implementation base PlaybackHandle
		/// <summary>
		/// Returns a MemoryHandle, so copies made through the PlaybackHandle base keep this
		/// subtype.
		/// </summary>
		public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
		{
			return new MemoryHandle(group, page, index, cueId);
		}
		#endregion
		#region Naming/Titan object construction

		private const string handleName = "Cue";
		public override string HandleName { get { return handleName; } }
		protected override string BuildHandlePath()
		{
			// Appends ".Cue" to the base handle path.
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}
		#endregion

		#region XML Saving/Loading
		public const string XmlNodeName = "cueHandle";
		public override string VirtualXmlNodeName { get { return XmlNodeName; } }
		#endregion
	}
}
