/*
 * Wraps a console playback's general settings and its chase settings so XmlSerializer can write
 * them as a "Chase" element and read them back. The full constructor keeps both settings objects
 * by reference. It builds one CueInfo per chase cue from per-cue lookup tables, and precomputes
 * the location text, fallback legend and cue id list. Every attribute property is a string view
 * over those objects: getters format the live values, and setters parse text and write straight
 * back into them, so a read reflects all earlier writes. The Cues array carries the nested cue
 * details.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

using Weltezo.General.Utilities;
using Weltezo.Keyboard;

using Weltezo.Acw;


using Weltezo.Menus.Keyboard;



using Weltezo.Menus;

using Weltezo.Acw.Titan.Clients;

using Weltezo.Acw.Titan;

using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Titan.Controllers.Console.Reports
{
	// -------------------------------
	// PlayBackChaseInfo
	//
	// An XML DoC to store information necessary to reconstruct a Chase
	//
	// -------------------------------
	[Serializable]
	[XmlRoot("Chase", IsNullable= false)]
	public class PlaybackChaseInfo
	{
		// -------------------------------
		// Private data members
		// -------------------------------
		private PlaybackInformation Info;
        /// <summary>
        /// Chase-only settings such as speed, crossfade, link offset and play order, read and
        /// written by the chase attribute properties.
        /// </summary>
        private PlaybackChaseInformation PlayChaseInfo;
        /// <summary>
        /// Cue details in the order of the chase's cue ids, serialized through the Cues property.
        /// </summary>
        private List<CueInfo> CueInformationList = new List<CueInfo>();

        /// <summary>
        /// Comma-separated cue ids, set by the constructor and otherwise changed only through
        /// CueIdsList.
        /// </summary>
        private String CueIds = "";

		/// <summary>
		/// Human-readable handle position formatted by the constructor, for example "A, 1.005".
		/// </summary>
		private String location = "";

		/// <summary>
		/// Fallback legend used when the playback has an empty name.
		/// </summary>
		private String defaultLegend = "";

		// --------------------------
		// Constructors
		// --------------------------
		public PlaybackChaseInfo()
        {
            // Parameterless form for XmlSerializer; the attribute accessors dereference Info and
            // PlayChaseInfo, so reading or writing them needs objects built by the full
            // constructor.
            Info = null;
            PlayChaseInfo = null;
            CueInformationList = null;
        }



		/// <summary>
		/// Each dictionary is keyed by cue id, and every id in playChaseInfo.Cues must be present
		/// in all five, or the lookups below throw KeyNotFoundException.
		/// </summary>
		public PlaybackChaseInfo(PlaybackInformation playInfo, PlaybackChaseInformation playChaseInfo,Dictionary<int, PlaybackCueInformation> playbackCuesInfoByCue, Dictionary<int, List<FixtureInfo>> fixturesInThisChaseByCue, 
			Dictionary<int,List<Acw.Titan.PixelMapper.AcwPixelMapEffectInformation>> effectsInThisChaseByCue, Dictionary<int,List<Acw.Titan.Shapes.AcwShapeEffectInformation>> shapesInThisChaseByCue, Dictionary<int,string> curvesInThisChaseByCue, AcwHandleLocation location, bool timeCodeDisplayMode)
		{
            Info = playInfo;
            PlayChaseInfo = playChaseInfo;
            
			// Page and Index are zero-based and shown one-based, with the index padded to three
			// digits: Group "A", Page 0, Index 4 gives "A, 1.005".
			this.location = location.Group + ", " + (location.Page + 1).ToString() + "." + (location.Index + 1).ToString().PadLeft(3, '0');
			defaultLegend = String.Format("Chase {0}", playChaseInfo.UserNumber.ToString());

			// With no cue information the list stays empty, and the Cues getter then returns null.
			if (playbackCuesInfoByCue.Count > 0)
			{
				foreach ( int Id in playChaseInfo.Cues)
				{
					// Every cue is built with the fixed FrameRate60DropFrame rate and the caller's
					// time code display mode.
					CueInformationList.Add(
						new CueInfo(playbackCuesInfoByCue[Id], AcwFrameRate.FrameRate60DropFrame, fixturesInThisChaseByCue[Id], effectsInThisChaseByCue[Id], shapesInThisChaseByCue[Id], curvesInThisChaseByCue[Id], Id, timeCodeDisplayMode)
						);
				}
			}

			// The ids come from the general playback info rather than from playChaseInfo.Cues;
			// cues 3 and 7 give "3, 7", and a null list leaves the empty string.
			if (playInfo.Cues != null)
			{
                int[] CueArray = playInfo.Cues.ToArray(); 
                CueIds = String.Join(", ", CueArray);
			}
		}

		// --------------------------
		// Attributes
		// --------------------------

		[XmlAttribute(AttributeName="PlaybackId")]
		public string PlaybackId
		{
			get { return Info.Id.ToString(); }
			set { Info.Id = int.Parse(value); }
		}

		[XmlAttribute(AttributeName="Legend")]
		public string Legend
		{
			// An empty name falls back to the constructor's default, e.g. "Chase 12"; any other
			// name, including null, is returned as is.
			get { return  Info.Name == "" ? defaultLegend :  Info.Name; }
			set {  Info.Name = value; }
		}

		[XmlAttribute(AttributeName="IconId")]
		public string IconId
		{
			get { return  Info.IconId.ToString(); }
			set {  Info.IconId = int.Parse(value); }
		}

		[XmlAttribute(AttributeName="Blind")]
		public string Blind
		{
			// The getter reads the Blind flag while the setter picks the output stream: "Yes"
			// selects Blind, and any other text selects Live.
			get { return  (Info.Blind == false) ? "No" : "Yes" ; }
			set { Info.Stream = (value == "Yes") ? AcwOutputStream.Blind : AcwOutputStream.Live;}
		}

		[XmlAttribute(AttributeName = "ForwardTracking")]
		public string ForwardTracking
		{
			// Only the exact text "Yes" sets true; anything else, including "yes", sets false.
			get { return (Info.ForwardTracking == false) ? "No" : "Yes"; }
			set { Info.ForwardTracking = (value == "Yes") ? true : false; }
		}

        [XmlAttribute(AttributeName = "LinkedPlaybacks")]
        public string LinkedPlaybacks
		{
			get
            {
                // A null list is written as an empty attribute; otherwise the ids are joined as
                // "2, 5".
                if (Info.LinkedPlaybacks == null)
                {
                    return String.Empty;
                }

                var intArray = (from i in Info.LinkedPlaybacks select i.ToString()).ToArray();
                return String.Join(", ", intArray);
		    }
			set
			{
			    // Empty or null text clears the list to null, mirroring the getter's empty output.
			    if (String.IsNullOrEmpty(value))
			    {
			        Info.LinkedPlaybacks = null;
			        return;
			    }

                // int.Parse accepts the leading space left after splitting "2, 5", so the getter's
                // output parses back to 2 and 5.
                var intStrings = value.Split(',');
                foreach (var intString in intStrings)
			    {
			        intString.Trim();
			    }


                foreach (var intString in intStrings)
                {
			        Info.LinkedPlaybacks.Add(int.Parse(intString));
                }

			}
		}

		[XmlAttribute(AttributeName="Priority")]
		public string Priority
		{
			get { return  Info.Priority.ToString(); }
			set {  Info.Priority = int.Parse(value); }
		}

        [XmlAttribute(AttributeName = "ReleaseMode")]
		public string ReleaseMode
		{
			get { return  (Info.ReleaseModeLocal == false) ? "Global" : "Local"; }
			set {  Info.ReleaseModeLocal = (value == "Local") ? true : false; }
		}

		[XmlAttribute(AttributeName = "ReleaseMask")]
		public string ReleaseMask
		{
			get { return  Info.ReleaseMask.ToString(); }
			// Enum.Parse is case-sensitive and throws on an unknown name, so the text must match
			// what ToString wrote.
			set {  Info.ReleaseMask = (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), value); }
		}

		[XmlAttribute(AttributeName = "ShapeSizeWithLevel")]
		public string ShapeSizeWithLevel
		{
			get { return  Info.ShapeSizeWithLevel.ToString(); }
			set {  Info.ShapeSizeWithLevel = (AcwShapeSizePlaybackOption)Enum.Parse(typeof(AcwShapeSizePlaybackOption), value); }
		}

		[XmlAttribute(AttributeName = "ShapeSpeedWithLevel")]
		public string ShapeSpeedWithLevel
		{
			get { return  (Info.ShapeSpeedWithLevel == false) ? "No" : "Yes"; }
			set {  Info.ShapeSpeedWithLevel = (value == "Yes") ? true : false; }
		}

		[XmlAttribute(AttributeName = "SpeedSource")]
		public string SpeedSource
		{
			get { return  Info.SpeedSource.ToString(); }
			set {  Info.SpeedSource = AcwMaster.Parse(value); }
		}

		[XmlAttribute(AttributeName = "SizeSource")]
		public string SizeSource
		{
			get { return  Info.SizeSource.ToString(); }
			set {  Info.SizeSource = AcwMaster.Parse(value); }
		}

		[XmlAttribute(AttributeName = "UserNumber")]
		public string UserNumber
		{
			get { return  Info.UserNumber.ToString(); }
			set {  Info.UserNumber = new AcwUserNumber(int.Parse(value)); }
		}

		[XmlAttribute(AttributeName = "Bpm")]
		public string Bpm
		{
			// Invariant culture fixes the decimal point, so 120.5 is written as "120.5" under any
			// system locale and reads back the same.
			get { return PlayChaseInfo.Bpm.ToString(CultureInfo.InvariantCulture); }
			set { PlayChaseInfo.Bpm = float.Parse(value, CultureInfo.InvariantCulture); }
		}

		[XmlAttribute(AttributeName = "FixtureOverlap")]
		public string FixtureOverlap
		{
			get { return PlayChaseInfo.FixtureOverlap.ToString(CultureInfo.InvariantCulture); }
			set { PlayChaseInfo.FixtureOverlap = float.Parse(value, CultureInfo.InvariantCulture); }
		}

		[XmlAttribute(AttributeName = "GlobalLink")]
		public string GlobalLink
		{
			get { return PlayChaseInfo.GlobalLink.ToString(); }
			set { PlayChaseInfo.GlobalLink = (AcwChaseGlobalLink)Enum.Parse(typeof(AcwChaseGlobalLink), value); }
		}

		[XmlAttribute(AttributeName = "LinkOffsetType")]
		public string LinkOffsetType
		{
			// The type and the offset are separate attributes that both write into the same
			// LinkOffset object.
			get { return PlayChaseInfo.LinkOffset.ValueType.ToString(); }
			set { PlayChaseInfo.LinkOffset.ValueType = (AcwLinkOffsetType)Enum.Parse(typeof(AcwLinkOffsetType), value); }
		}

		[XmlAttribute(AttributeName = "LinkOffset")]
		public string LinkOffset
		{
			get { return PlayChaseInfo.LinkOffset.Offset.ToString(CultureInfo.InvariantCulture); }
			set { PlayChaseInfo.LinkOffset.Offset = float.Parse(value, CultureInfo.InvariantCulture); }
		}

		[XmlAttribute(AttributeName = "PlayOrder")]
		public string PlayOrder
		{
			get { return PlayChaseInfo.PlayOrder.ToString(); }
			set { PlayChaseInfo.PlayOrder = (AcwChasePlayOrder)Enum.Parse(typeof(AcwChasePlayOrder), value); }
		}

		[XmlAttribute(AttributeName = "StopOnFinalStep")]
		public string StopOnFinalStep
		{
			get { return PlayChaseInfo.StopOnFinalStep == false ? "No" : "Yes"; }
			set { PlayChaseInfo.StopOnFinalStep = (value == "Yes") ? true : false; }
		}

		[XmlAttribute(AttributeName = "XFade")]
		public string XFade
		{
			get { return PlayChaseInfo.XFade.ToString(CultureInfo.InvariantCulture); }
			set { PlayChaseInfo.XFade = float.Parse(value, CultureInfo.InvariantCulture); }
		}

		[XmlAttribute(AttributeName = "CueIds")]
		public string CueIdsList
		{
			get { return CueIds; }
			set { CueIds = value; }
		}

		[XmlAttribute(AttributeName = "Location")]
		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		[XmlArray(ElementName = "Cues", IsNullable= false)]
		[XmlArrayItem(ElementName = "Cue", IsNullable= false)]
		public CueInfo[] Cues
		{
			get
			{
                // Copies the list into an array; an empty list also returns null, and
                // XmlSerializer then leaves out the Cues element because IsNullable is false.
                if (CueInformationList != null)
				{
                    CueInfo[] cueslist = new CueInfo[CueInformationList.Count];
					int i = 0;
                    foreach (CueInfo info in CueInformationList)
					{
						cueslist[i] = info;
						i++;
					}
					if (i == 0) cueslist = null;
					return cueslist;
				}
				return null;
			}
			set
			{
				// Deserialization appends each cue to the existing list rather than replacing it.
				foreach ( CueInfo info in value)
				{
                    CueInformationList.Add(info);
				}
			}
		}


	}

}
