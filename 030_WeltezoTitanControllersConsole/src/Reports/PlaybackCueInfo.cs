/*
 * Wraps one playback holding a single memory cue so XmlSerializer can write it as a "MemoryCue"
 * element and read it back. The full constructor keeps the playback settings by reference and
 * records the cue id and formatted handle location. It also builds a CueInfo carrying the cue's
 * fixtures, effects, shapes and curve. Attribute properties are string views over the settings
 * object: getters format live values, and setters parse text and write into it. The nested Cue
 * element holds the cue details.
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
	// PlayBackCueInfo
	//
	// An XML DoC to store information necessary to reconstruct a Cue
	//
	// -------------------------------
	[Serializable]
	[XmlRoot("MemoryCue", IsNullable= false)]
	public class PlaybackCueInfo
	{
		// -------------------------------
		// Private data members
		// -------------------------------
		private PlaybackInformation Info;
		/// <summary>
		/// Details of the single cue, serialized as the nested Cue element.
		/// </summary>
		private CueInfo CueInformation;

		/// <summary>
		/// Cue id as text, fixed by the constructor unless set through CueId.
		/// </summary>
		private String cueId = "";

		private String location = "";

		private String defaultLegend = "";

		// --------------------------
		// Constructors
		// --------------------------
		public PlaybackCueInfo()
        {
            // Parameterless form for XmlSerializer; Info stays null, so the attribute accessors
            // need an object built by the full constructor.
            Info = null;
			CueInformation = null;
        }

		public PlaybackCueInfo(PlaybackInformation playInfo, PlaybackCueInformation playCueInfo, List<FixtureInfo> listOfFixtures, List<Acw.Titan.PixelMapper.AcwPixelMapEffectInformation> effects,List<Acw.Titan.Shapes.AcwShapeEffectInformation> shapes, String curve, AcwHandleLocation location, bool timeCodeDisplayMode)
		{
            Info = playInfo;
			cueId = playCueInfo.Id.ToString();
			// The zero-based page and index are shown one-based with a three-digit index: Group
			// "A", Page 1, Index 11 gives "A, 2.012".
			this.location = location.Group + ", " + (location.Page + 1).ToString() + "." + (location.Index + 1).ToString().PadLeft(3, '0');
			// Reads UserNumber through Info, so Info must already be assigned; user number 7 gives
			// "Cue 7".
			defaultLegend = String.Format("Cue {0}", this.UserNumber);
			// The cue is built with the fixed FrameRate60DropFrame rate and its own id.
			CueInformation = new CueInfo(playCueInfo, AcwFrameRate.FrameRate60DropFrame, listOfFixtures, effects, shapes, curve, playCueInfo.Id, timeCodeDisplayMode);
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
			// Falls back to the default legend only when the name is exactly empty.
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
			get { return  (Info.Blind == false) ? "No" : "Yes" ; }
			// The getter reads Blind, while the setter maps "Yes" to the Blind stream and anything
			// else to Live.
			set { Info.Stream = (value == "Yes") ? AcwOutputStream.Blind : AcwOutputStream.Live;}
		}

		[XmlAttribute(AttributeName = "ForwardTracking")]
		public string ForwardTracking
		{
			get { return (Info.ForwardTracking == false) ? "No" : "Yes"; }
			set { Info.ForwardTracking = (value == "Yes") ? true : false; }
		}

		[XmlAttribute(AttributeName="LinkedPlaybacks")]
		public string LinkedPlaybacks
        {
            get
            {
                // A null list is written as empty; otherwise the ids are joined as "2, 5", which
                // int.Parse reads back despite the spaces.
                if (Info.LinkedPlaybacks == null)
                {
                    return String.Empty;
                }

                var intArray = (from i in Info.LinkedPlaybacks select i.ToString()).ToArray();
                return String.Join(", ", intArray);
            }
            set
            {
                // Empty or null text clears the list to null.
                if (String.IsNullOrEmpty(value))
                {
                    Info.LinkedPlaybacks = null;
                    return;
                }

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

		[XmlAttribute(AttributeName="ReleaseMode")]
		public string ReleaseMode
		{
			get { return  (Info.ReleaseModeLocal == false) ? "Global" : "Local"; }
			set {  Info.ReleaseModeLocal = (value == "Local") ? true : false; }
		}

		[XmlAttribute(AttributeName = "ReleaseMask")]
		public string ReleaseMask
		{
			get { return  Info.ReleaseMask.ToString(); }
			// Enum.Parse needs the exact, case-sensitive name produced by ToString and throws
			// otherwise.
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
			// Unlike the Yes/No flags, this writes bool text "True" or "False", which
			// Boolean.Parse accepts in any case but rejects "Yes" with an exception.
			get { return  Info.ShapeSpeedWithLevel.ToString(); }
			set {  Info.ShapeSpeedWithLevel = Boolean.Parse(value); }
		}

		[XmlAttribute(AttributeName = "SpeedSource")]
		public string SpeedSource
		{
			// Written as the master's description text and read back through AcwMaster.Parse.
			get { return  Info.SpeedSource.GetDescription(); }
			set {  Info.SpeedSource = AcwMaster.Parse(value); }
		}

		[XmlAttribute(AttributeName = "UserNumber")]
		public string UserNumber
		{
			get { return  Info.UserNumber.ToString(); }
			set {  Info.UserNumber = new AcwUserNumber(int.Parse(value)); }
		}

		[XmlAttribute(AttributeName = "CueId")]
		public string CueId
		{
			get { return cueId; }
			set { cueId = value; }
		}

		[XmlAttribute(AttributeName = "Location")]
		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		[XmlElement(ElementName = "Cue")]
		public CueInfo Cue
		{
			get { return CueInformation; }
			set { CueInformation = value; }
		}
	}
}
