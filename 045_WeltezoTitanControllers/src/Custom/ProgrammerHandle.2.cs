/*
 * Represents the programmer as a playback handle. The constructor places it in the "Unassigned"
 * group at page 0, index 0, and uses the programmer's playback id as the cue id. It keeps the full
 * id pair and a blind flag for later queries. Copies made through NewMatchingPlaybackHandle reuse
 * that id pair and flag.
 */
using Weltezo.Titan.Controllers.Handles.Custom;
using XmlNode = System.Xml.XmlNode;
using Weltezo.Titan.Model.Modes;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Resources;
using Weltezo.Screens.Element.Bitmap;
using Weltezo.Titan.Controllers;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Custom
{
	class ProgrammerHandle : PlaybackHandle, ITitanPlaybackItemHandle
	{
		#region properties

		public new const string XmlNodeName = "programmerHandle";
		private const string handleName = "Programmer";
		protected AcwProgrammerIdPair titanIds;
		private bool isBlind;
		#endregion

		#region creation / initialisation
		
		/// <summary>
		/// The base class receives programmerIds.PlaybackId as its cue id, while CueId below reads
		/// programmerIds.CueId instead.
		/// </summary>
		public ProgrammerHandle(
			AcwProgrammerIdPair	programmerIds, 
			bool isBlind
			) : 
			base("Unassigned", 0, 0, programmerIds.PlaybackId)
		{
			this.titanIds = programmerIds;
			this.isBlind = isBlind;
		}

		/// <summary>
		/// Leaves isBlind false and titanIds unassigned.
		/// </summary>
		public ProgrammerHandle() : base() 
		{ 
		}
		
		/// <summary>
		/// All four arguments are ignored; the copy takes its ids and blind flag from this handle.
		/// </summary>
		public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
		{
			return new ProgrammerHandle(this.titanIds, this.IsBlind);
		}
		#endregion

		#region ITitanResourceHandle

		public override string Description
		{
			get { return handleName; }
		}

		#endregion

		#region ITitanProgrammerHandle

		public bool IsBlind
		{
			get { return this.isBlind; }
		}

		public int CueId
		{
			get 
			{ 
				return this.titanIds.CueId;
			}
		}

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}
		#endregion

		#region HandlePath

		public override string HandleName
		{
			get { return handleName; }
		}

		protected override string BuildHandlePath()
		{
			// The playback path followed by ".Programmer".
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		#endregion
	}
}
