/*
 * Exposes a playback's cue list as an XML element named CueList, turning each playback and
 * cue-list setting into a string attribute and the cues into a nested Cues array. The detailed
 * constructor stores the given PlaybackInformation and PlaybackCueListInformation, builds the
 * location text and default legend, and creates one CueInfo per cue number in the cue list.
 * Property getters and setters read and write those stored objects directly, without null checks,
 * so they need Info and PlayCueListInfo to be set; the parameterless constructor leaves both null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Titan.Controllers.Console.Reports
{
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("CueList", IsNullable=false)]
	public class PlaybackCueListInfo
	{
		#region Fields

		/// <summary>
		/// Playback-level settings; most attribute properties read and write this object.
		/// </summary>
		PlaybackInformation Info;
		/// <summary>
		/// Cue-list settings behind LevelControl, MoveInDark, StopOnFinalStep and Timecode.
		/// </summary>
		PlaybackCueListInformation PlayCueListInfo;
		/// <summary>
		/// Starts empty, but the parameterless constructor sets it to null, which the Cues getter
		/// handles.
		/// </summary>
		List<CueInfo> CueInformationList = new List<CueInfo>();
		/// <summary>
		/// Comma-separated cue ids taken from the playback's cue collection in the detailed
		/// constructor.
		/// </summary>
		string CueIds = "";
		string location = "";
		/// <summary>
		/// Used by the Legend getter when the playback name is empty.
		/// </summary>
		private string defaultLegend = "";

        #endregion

        #region XML Element and Attribute Properties

        #region Common Attributes

        [XmlAttribute(AttributeName = "PlaybackId")]
        public string PlaybackId
        {
            get
            {
                return Info.Id.ToString();
            }
            set
            {
                Info.Id = Int32.Parse(value);
            }
        }

		[XmlAttribute(AttributeName = "Legend")]
		public string Legend
		{
			get
			{
				// Only an exact empty name falls back to the default legend; a null name is
				// returned as null.
				if (Info.Name == "")
					return defaultLegend;
				else
					return Info.Name;
			}
			set
			{
				Info.Name = value;
			}
		}


		[XmlAttribute(AttributeName = "IconId")]
		public string IconId
		{
			get
			{
				return Info.IconId.ToString();
			}
			set
			{
				Info.IconId = Int32.Parse(value);
			}
		}

		[XmlAttribute(AttributeName = "Blind")]
		public string Blind
		{
			get
			{
				// The getter reads Info.Blind but the setter writes Info.Stream: "Yes" selects the
				// Blind stream and any other value selects Live.
				if (Info.Blind == false)
					return "No";
				else
					return "Yes";
			}
			set
			{
				Info.Stream = (value == "Yes") ? AcwOutputStream.Blind : AcwOutputStream.Live;
			}
		}

		[XmlAttribute(AttributeName = "ForwardTracking")]
		public string ForwardTracking
		{
			get
			{
				if (Info.ForwardTracking == false)
					return "No";
				else
					return "Yes";
			}
			set
			{
                // The comparison is case-sensitive, so "yes" or "true" gives false.
                Info.ForwardTracking = (value == "Yes") ? true : false;
			}
		}

		[XmlAttribute(AttributeName = "LinkedPlaybacks")]
		public string LinkedPlaybacks
		{
			get
			{
				if (Info.LinkedPlaybacks == null)
					return string.Empty;

				// Each id becomes text and the ids are joined with ", ", so ids 3 and 7 give "3,
				// 7".
				string[] linkedPlaybacks = Info.LinkedPlaybacks.Select(i => i.ToString()).ToArray();

				return (string.Join(", ", linkedPlaybacks));
			}
			set
			{
				// A null or empty value clears the list, and the getter then returns an empty
				// string.
				if (string.IsNullOrEmpty(value))
				{
					Info.LinkedPlaybacks = null;
					return;
				}

				// Splitting "3, 7" gives "3" and " 7"; int.Parse accepts the surrounding
				// whitespace. Items are appended to the existing list rather than replacing it.
				string[] valueArray = value.Split(',');

				foreach (string item in valueArray)
				{
					Info.LinkedPlaybacks.Add(int.Parse(item));
				}
			}
		}

		[XmlAttribute(AttributeName = "Priority")]
		public string Priority
		{
			get
			{
				return Info.Priority.ToString();
			}
			set
			{
				Info.Priority = Int32.Parse(value);
			}
		}

		[XmlAttribute(AttributeName = "ReleaseMode")]
		public string ReleaseMode
		{
			get
			{
				if (Info.ReleaseModeLocal == false)
					return "Global";
				else
					return "Local";
			}
			set
			{
				// Only the exact text "Local" sets local release; anything else means Global.
				Info.ReleaseModeLocal = (value == "Local") ? true : false;
			}
		}

		[XmlAttribute(AttributeName = "ReleaseMask")]
		public string ReleaseMask
		{
			get
			{
				return Info.ReleaseMask.ToString();
			}
			set
			{
				// Enum.Parse is case-sensitive and throws on a name that is not a member; it also
				// accepts a numeric string.
				Info.ReleaseMask = (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), value);
			}
		}

		[XmlAttribute(AttributeName = "ShapeSizeWithLevel")]
		public string ShapeSizeWithLevel
		{
			get
			{
				return Info.ShapeSizeWithLevel.ToString();
			}
			set
			{
				Info.ShapeSizeWithLevel = (AcwShapeSizePlaybackOption)Enum.Parse(typeof(AcwShapeSizePlaybackOption), value);
			}
		}

        [XmlAttribute(AttributeName = "ShapeSpeedWithLevel")]
        public string ShapeSpeedWithLevel
        {
            get
            {
				if (Info.ShapeSpeedWithLevel == false)
					return "No";
				else
					return "Yes";
            }
            set
            {
                Info.ShapeSpeedWithLevel = (value == "Yes") ? true : false;
            }
        }

                [XmlAttribute(AttributeName = "SpeedSource")]
		public string SpeedSource
		{
			get
			{
				return Info.SpeedSource.ToString();
			}
			set
			{
                Info.SpeedSource = AcwMaster.Parse(value);
			}
		}

		[XmlAttribute(AttributeName = "UserNumber")]
		public string UserNumber
		{
			get
			{
				return Info.UserNumber.ToString();
			}
			set
			{
                Info.UserNumber = new AcwUserNumber(int.Parse(value));
			}
		}

        [XmlAttribute(AttributeName = "LevelControl")]
        public string LevelControl
        {
            get
            {
                return PlayCueListInfo.LevelControl.ToString();
            }
            set
            {
                PlayCueListInfo.LevelControl = (AcwCueListFaderControl)Enum.Parse(typeof(AcwCueListFaderControl), value);
            }
        }

				[XmlAttribute(AttributeName = "MoveInDark")]
		public string MoveInDark
		{
			get
			{
				return PlayCueListInfo.MoveInDark.ToString();
			}
			set
			{
				PlayCueListInfo.MoveInDark = (AcwMoveInDarkMode)Enum.Parse(typeof(AcwMoveInDarkMode), value);
			}
		}

		[XmlAttribute(AttributeName = "StopOnFinalStep")]
		public string StopOnFinalStep
		{
			get
			{
				if (PlayCueListInfo.StopOnFinalStep == false)
					return "No";
				else
					return "Yes";
			}
			set
			{
				PlayCueListInfo.StopOnFinalStep = (value == "Yes") ? true : false;
			}
		}

		[XmlAttribute(AttributeName = "Timecode")]
		public string Timecode
		{
			get
			{
				if (PlayCueListInfo.Timecode == false)
					return "No";
				else
					return "Yes";
			}
			set
			{
				PlayCueListInfo.Timecode = (value == "Yes") ? true : false;
			}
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

		[XmlArray(ElementName = "Cues", IsNullable = false)]
		[XmlArrayItem(ElementName = "Cue", IsNullable = false)]
		public CueInfo[] Cues
		{
            get
            {
                // The list is null after the parameterless constructor, and an empty list is also
                // turned into null, so with IsNullable=false the serializer leaves out the Cues
                // element in both cases.
                if (CueInformationList != null)
                {
                    // Copy the list into an array
                    var Cues = new CueInfo[CueInformationList.Count];
                    int counter = 0;

                    foreach (CueInfo cueInfo in CueInformationList)
                    {
                        Cues[counter] = cueInfo;
                        counter++;
                    }

                    if (counter == 0)
                    {
                        Cues = null;
                    }

                    return Cues;
                }
                else
                {
                    return null;
                }

            }
            set
            {
                // Each item is appended to the existing list, so setting the property twice
                // collects both sets of cues.
                foreach (var cueInfoItem in value)
                {
                    CueInformationList.Add(cueInfoItem);
                }
            }
		}

        #endregion

        #endregion

		/// <summary>
		/// XmlSerializer needs this parameterless constructor; every accessor except CueIdsList,
		/// Location and Cues dereferences the null objects set here.
		/// </summary>
		public PlaybackCueListInfo()
		{
            Info = null;
            PlayCueListInfo = null;
            CueInformationList = null;
		}

        public PlaybackCueListInfo(PlaybackInformation playInfo, PlaybackCueListInformation playCueListInfo, TimecodeInformation timecodeInfo, Dictionary<int, PlaybackCueInformation> playbackCuesInfoByCue, Dictionary<int, List<FixtureInfo>> fixturesInThisCueListByCue, Dictionary<int, List<AcwPixelMapEffectInformation>> effectsInThisCueListByCue, Dictionary<int, List<AcwShapeEffectInformation>> shapesInThisCueListByCue, Dictionary<int, string> curvesInThisCueListByCue, AcwHandleLocation location, bool timeCodeDisplayMode)
        {
            this.Info = playInfo;
            this.PlayCueListInfo = playCueListInfo;

            // Page and Index are zero-based and are shown one-based, with the index padded to
            // three digits; Page 0 and Index 4 of group G give "G, 1.005".
            this.location = location.Group + ", " + (location.Page + 1).ToString() + "." + (location.Index + 1).ToString().PadLeft(3, '0');

			defaultLegend = "Cue List " + playInfo.UserNumber;

            // Every cue number in the cue list must be a key in each of the per-cue dictionaries,
            // or the indexer throws KeyNotFoundException.
            if (playbackCuesInfoByCue.Count > 0)
            {
                foreach (int cueNumber in playCueListInfo.Cues)
                {
                    // Cues are added in the order of the cue list, which sets the order of the
                    // serialized Cue elements.
                    this.CueInformationList.Add(new CueInfo(playbackCuesInfoByCue[cueNumber], timecodeInfo.FrameRate, fixturesInThisCueListByCue[cueNumber], effectsInThisCueListByCue[cueNumber], shapesInThisCueListByCue[cueNumber], curvesInThisCueListByCue[cueNumber], cueNumber, timeCodeDisplayMode));
                }
            }

            // When the playback has no cue collection, CueIds keeps its empty initial value; ids
            // 1, 2 and 5 give "1, 2, 5".
            if (playInfo.Cues != null)
            {
                int[] cueIds = playInfo.Cues.ToArray();
                CueIds = string.Join(", ", cueIds);
            }
        }
	}
}
