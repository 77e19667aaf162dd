/*
 * Defines handles for palettes, and for palettes and playbacks imported from another show.
 * PaletteHandle stores a palette id and saves and restores it as the "paletteId" XML attribute. It
 * exposes the id as TitanId and derives its default assign group from the attribute groups in its
 * PaletteStateInfo. The import handles add a ShowId and their own names. Each extends its base
 * class's handle path, so the path ends in the base's name followed by its own.
 */
using System;
using System.Xml;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Model.Communication.RequestBuilder;
using Weltezo.Screens.Element.Bitmap;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;
using Weltezo.Titan.Controllers.Handles.Resources;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Model.Interface;
using Weltezo.Titan.Model.Modes;
using Weltezo.Titan.Controllers.History;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class PaletteHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
	{
		#region properties

		private const string handleName = "Palette";
		public const string XmlNodeName = "paletteHandle";

		/// <summary>
		/// Set by the constructors or by LoadAttributes, and writable through PaletteId.
		/// </summary>
		protected int paletteId;
		public int PaletteId { get { return paletteId; } set { paletteId = value; } }

		#endregion

		#region creation / initialisation

		protected PaletteHandle() : base() 
		{ 
		}

		public PaletteHandle(string group, int page, int index, int paletteId) : base(group, page, index) 
		{
			this.paletteId = paletteId;
		}

		public PaletteHandle(HandleGroup group, int index, int paletteId) : base(group, index) 
		{
			this.paletteId = paletteId;
		}

		/// <summary>
		/// Takes palette.TitanId; a null palette throws NullReferenceException after the base
		/// constructor has run.
		/// </summary>
		public PaletteHandle(HandleGroup group, int index, Palette palette) : base(group, index) 
		{
			this.paletteId = palette.TitanId;
		}

		public PaletteHandle(HandleController controller, XmlNode node) : base(controller, node) 
		{ 
		}
		
		#endregion

		#region ITitanItemHandle

		/// <summary>
		/// Null when no info is attached or the info is of another type.
		/// </summary>
		public Weltezo.Titan.Controllers.Info.PaletteStateInfo Info {
			get { return base.Info as Weltezo.Titan.Controllers.Info.PaletteStateInfo; }
		}

		public override string DefaultAssignGroup {
			get { return GetDefaultAssignGroup(); }
		}

		/// <summary>
		/// Tests in priority order: Positions, then Colours, then Effects, falling back to Beams.
		/// Each test needs every bit of that flag. For example, groups holding both Colors and
		/// Effect give "Colours", and groups holding none of the three give "Beams". Without Info
		/// the result is an empty string.
		/// </summary>
		private string GetDefaultAssignGroup()
		{
			if (this.Info == null)
				return string.Empty;
			var info = this.Info.PaletteInfo;
			if ( ((info.AttributeGroups) & AttributeGroups.Positions) == AttributeGroups.Positions)
				return "Positions";
			if ( ((info.AttributeGroups) & AttributeGroups.Colors) == AttributeGroups.Colors)
				return "Colours";
			if ( ((info.AttributeGroups) & AttributeGroups.Effect) == AttributeGroups.Effect)
				return "Effects";
			return "Beams";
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

		/// <summary>
		/// Writes paletteId ahead of the base class's attributes.
		/// </summary>
		protected override void SaveAttributes(XmlWriter writer)
		{
			writer.WriteAttributeString("paletteId", this.PaletteId.ToString());
			base.SaveAttributes(writer);
		}

		/// <summary>
		/// Base attributes load first. A missing paletteId keeps the current value, and a
		/// non-integer one makes Int32.Parse throw FormatException.
		/// </summary>
		protected override void LoadAttributes(XmlNode node)
		{
			base.LoadAttributes(node);
			XmlNode attribute;
			if ((attribute = node.SelectSingleNode("@paletteId")) != null)
				this.paletteId = Int32.Parse(attribute.Value);
		}

		#endregion

		#region ITitanItemHandle<int> Members

		/// <summary>
		/// Read-only view of PaletteId, so setting PaletteId changes it too.
		/// </summary>
		public int TitanId
		{
			get { return this.PaletteId; }
		}

		#endregion
	}

	/// <summary>
	/// Palette handle tagged with the show it is imported from.
	/// </summary>
	public class ImportPaletteHandle : PaletteHandle, IImportHandle
	{
		#region properties

		private const string handleName = "ImportPalette";
		public new const string XmlNodeName = "importPaletteHandle";

		#endregion

		#region creation / initialisation

		protected ImportPaletteHandle() : base() 
		{ 
		}

		/// <summary>
		/// Only this constructor assigns ShowId; the protected one leaves it at its default.
		/// </summary>
		public ImportPaletteHandle(string group, int page, int index, int paletteId, AcwShowId showId) : 
			base(group, page, index, paletteId) 
		{
			this.ShowId = showId;
		}

		#endregion

		#region HandlePath

		public override string HandleName
		{
			get { return handleName; }
		}

		/// <summary>
		/// The base path already ends in ".Palette", so the result ends in
		/// ".Palette.ImportPalette".
		/// </summary>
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

		#region IImportHandle implementation

		public AcwShowId ShowId
		{
			get;
			set;
		}

		#endregion
	}

	/// <summary>
	/// Playback handle tagged with the show it is imported from.
	/// </summary>
	public class ImportPlaybackHandle : PlaybackHandle, IImportHandle
	{
		#region properties

		private const string handleName = "ImportPlayback";
		public new const string XmlNodeName = "importPlaybackHandle";

		#endregion

		#region creation / initialisation

		protected ImportPlaybackHandle() : base() 
		{ 
		}

		public ImportPlaybackHandle(string group, int page, int index, int cueId, AcwShowId showId) : 
			base(group, page, index, cueId) 
		{
			this.ShowId = showId;
		}

		/// <summary>
		/// The copy gets the given placement and cue but AcwShowId.Empty, not this handle's ShowId.
		/// </summary>
		public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
		{
			return new ImportPlaybackHandle(group, page, index, cueId, AcwShowId.Empty);
		}

		#endregion

		#region IImportHandle implementation

		public AcwShowId ShowId
		{
			get;
			set;
		}

		#endregion

		#region HandlePath

		public override string HandleName
		{
			get { return handleName; }
		}

		protected override string BuildHandlePath()
		{
			// Appends ".ImportPlayback" to the playback path.
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		#endregion

		#region Save / Load

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

		#endregion
	}
}
