/*
 * Represents a programmer as a playback handle built from a pair of ids. It carries a blind flag
 * and exposes the cue id taken from that pair. The copy constructor copies the pair and the flag.
 * A request for a matching playback handle reuses them, whatever group, page, index or cue is
 * passed in.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Custom
{
	internal class ProgrammerHandle : PlaybackHandle
	{
		public const string XmlNodeName = "programmerHandle";

		/// <summary>
		/// Gets the handle type as a string.
		/// </summary>
		public override string HandleName { get { return handleName; } }
		private const string handleName = "Programmer";


		protected AcwProgrammerIdPair titanIds;


		private bool isBlind;


		/// <summary>
		/// Passes a fixed "Unassigned" group, zeros and the pair's playback id to the base.
		/// </summary>
		public ProgrammerHandle(AcwProgrammerIdPair programmerIds, bool isBlind)
			: base("Unassigned", 0, 0, programmerIds.PlaybackId)
		{
			titanIds = programmerIds;
			this.isBlind = isBlind;
		}

		public ProgrammerHandle(ProgrammerHandle handle)
			: base(handle)
		{
			titanIds = handle.titanIds;
			isBlind = handle.isBlind;
		}

		/// <summary>
		/// This and the parameterless constructor leave titanIds and isBlind at their defaults, so
		/// CueId reads an unset pair.
		/// </summary>
		public ProgrammerHandle(AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		public ProgrammerHandle()
		{
		}

		public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
		{
			return new ProgrammerHandle(titanIds, IsBlind);
		}

		public override string Description { get { return handleName; } }

		public bool IsBlind { get { return isBlind; } }

		public int CueId
		{
			get { return titanIds.CueId; }
		}

		public override string VirtualXmlNodeName { get { return XmlNodeName; } }

		protected override string BuildHandlePath()
		{
			// Appends "Programmer" to the base path, so a base path X becomes "X.Programmer".
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}
	}
}
