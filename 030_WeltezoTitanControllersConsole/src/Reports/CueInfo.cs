/*
 * Wraps one playback cue's settings as XML attributes and child arrays for a report, and parses
 * those same strings back into the cue. The constructor keeps the cue information object and the
 * fixture, pixel-map effect and shape lists, and flattens fixtures, effect ids and shape ids into
 * display strings. Each property getter formats a value from the wrapped cue as text. Many getters
 * return the "-" placeholder when the cue's mode does not use that setting. The setters reverse
 * the formatting and write into the same cue object, so reads and writes share that one instance.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Windows;
using Weltezo;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.Acw.Titan.PixelMapper;
using System.Globalization;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Console.Reports
{
	/// <summary>
	/// The XML root element is named "Cue", and the serializer treats a null root as invalid.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute("Cue", IsNullable = false)]
    [Serializable]
	public class CueInfo
    {
        /// <summary>
        /// Placeholder text for "no value". Getters emit it and several setters read it back as a
        /// sentinel, so the exact string must match on both sides.
        /// </summary>
        const string EmptyProperty = "-";
        /// <summary>
        /// The wrapped cue. Nearly every property reads from and writes into this one object.
        /// </summary>
        private PlaybackCueInformation Info;
        private List<FixtureInfo> FixturesInfo = new List<FixtureInfo>();
        private List<AcwPixelMapEffectInformation> CueEffectsInfo = new List<AcwPixelMapEffectInformation>();
        private List<AcwShapeEffectInformation> ShapesInfo = new List<AcwShapeEffectInformation>();

        private string FixtureIds = "";
        private string EffectIds = "";
        private string ShapeIds = "";
        private string CurveName = "";
        private int CueId;

        /// <summary>
        /// True formats times as timecode with no suffix. False formats them as seconds with an "s"
        /// suffix, which the time setters strip off again.
        /// </summary>
        private bool TimeCodeDisplayMode = true;

        /// <summary>
        /// Cue timecode built from the cue's raw timecode and the frame rate passed to the
        /// constructor. The TimeCode property reads and edits it.
        /// </summary>
        TimecodeTime timecode = TimecodeTime.Zero;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. This one leaves the cue and all
        /// three lists null, and the Fixtures, Effects and Shapes getters return null for a null
        /// list.
        /// </summary>
        public CueInfo()
		{
            Info = null;
            FixturesInfo = null;
            CueEffectsInfo = null;
            ShapesInfo = null;
        }

        /// <summary>
        /// All report strings derived from the lists are computed once here. Later changes to the
        /// passed lists change the array getters but not FixtureIds, EffectIds or ShapeIds.
        /// </summary>
        public CueInfo(PlaybackCueInformation playCueInfo, AcwFrameRate timecodeFrameRate, List<FixtureInfo> listOfFixtures, List<AcwPixelMapEffectInformation> effects, List<AcwShapeEffectInformation> shapes, string curve, int CueId, bool timeCodeDisplayMode)
		{
            this.Info = playCueInfo;
            this.FixturesInfo = listOfFixtures;
            CueEffectsInfo = effects;
            ShapesInfo = shapes;
            CurveName = curve;

            this.CueId = CueId;

            TimeCodeDisplayMode = timeCodeDisplayMode;

            // Disabled is copied separately because the cue keeps the disabled flag apart from the
            // time value.
            timecode = new TimecodeTime(playCueInfo.TimecodeTime, timecodeFrameRate);
            timecode.Disabled = playCueInfo.TimecodeDisabled;

            // A null or empty fixture list gives an empty FixtureIds string and skips the grouping
            // below.
            if(listOfFixtures == null || listOfFixtures.Count == 0)
            {
                FixtureIds = "";
            }
            else
            {
                //  -- Create a list of all Fixture Names in the cue --
                //  Extract all Fixture Names from Cue Fixture List
                var FixNames = listOfFixtures.Select(fix => fix.Name).Distinct().ToList();

                //  Look at each User Number (referenced by Fixture Name) and build a list of each that has a user number
                var FixNamesAndUserNums = new Dictionary<string, List<string>>();
                // Groups fixtures by name. Each name gets the text of its user numbers, sorted as
                // strings, so "10" sorts before "2". Duplicate numbers are kept.
                foreach (var fixName in FixNames)
                {
                    // Only entries whose UserNumber text is non-empty are kept. A name whose
                    // numbers all print empty ends up with an empty list and no parentheses.
                    var AllUserNums = listOfFixtures.Where(fix => fix.Name == fixName && !string.IsNullOrEmpty(fix.UserNumber.ToString())).Select(fix => fix.UserNumber.ToString()).OrderBy(usernum => usernum);
                    var FixentryUserNums = AllUserNums.Select(usernum => usernum).ToList();
                    FixNamesAndUserNums.Add(fixName, FixentryUserNums);
                }

                //  Build a concatenated list of actual fixtures in the cue and their user numbers (if they have one)
                var fullnameBuilder = new System.Text.StringBuilder();
                // Each entry becomes "Name (n1, n2)" or just "Name", followed by "; ". For
                // example, Spot with numbers 3 and 1 plus Wash with none gives "Spot (1, 3); Wash;
                // ".
                foreach (var FixEntry in FixNamesAndUserNums)
                {
                    fullnameBuilder.Append(FixEntry.Key);
                    if (FixEntry.Value.Count > 0)
                    {
                        fullnameBuilder.Append(" (");
                        fullnameBuilder.Append(string.Join(", ", FixEntry.Value.ToArray()));
                        fullnameBuilder.Append(")");
                    }
                    fullnameBuilder.Append("; ");
                }

                // Drops the final two characters, the trailing "; ", so the example above ends as
                // "Spot (1, 3); Wash". The list is non-empty here, so at least one separator
                // always exists to remove.
                FixtureIds = fullnameBuilder.ToString().Remove(fullnameBuilder.ToString().Count() - 2);
            }

            var effectIds = playCueInfo.CueEffects.ToArray();
            this.EffectIds = string.Join(", ", effectIds);

            // Legacy shapes are left out of the shape id list. The remaining ids are joined with
            // ", ".
            var shapeIds = playCueInfo.GetShapeIdsExcept(AcwShapeType.Legacy).ToArray();
            this.ShapeIds = string.Join(", ", shapeIds);
        }
        #region Cue Public Properties
        [XmlAttribute(AttributeName = "CueID")]
        public string CueID
        {
            get
            {
                // Round-trips as plain integer text. The setter's int.Parse throws on anything
                // else.
                return CueId.ToString();
            }
            set
            {
                CueId = int.Parse(value);
            }
        }

        [XmlAttribute(AttributeName = "CueNumber")]
        public string CueNumber
        {
            get
            {
                // The float is written with ToString() and read back with float.Parse, both using
                // the current culture.
                return Info.CueNumber.ToString();
            }
            set
            {
                Info.CueNumber = float.Parse(value);
            }
        }

        [XmlAttribute(AttributeName = "Legend")]
        public string Legend
        {
            get
            {
                // Reading returns the cue's description from GetDescription(), while writing
                // assigns Name. The two directions touch different members.
                return Info.GetDescription();
            }
            set
            {
                Info.Name = value;
            }
        }

        [XmlAttribute(AttributeName = "Note")]
        public string Notes
        {
            get
            {
                return Info.Notes;
            }
            set
            {
                Info.Notes = value;
            }
        }

        [XmlAttribute(AttributeName = "AttributeGroups")]
        public string AttributeGroups
        {
            get
            {
                return Info.AttributeGroups.ToString();
            }
            set
            {
                // Parsed back from the enum name text that the getter produced with ToString().
                Info.AttributeGroups = (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), value);
            }
        }

        [XmlAttribute(AttributeName = "Delay")]
        public string Delay
        {
            get
            {
                // Outside chase mode, a disabled delay shows as "-". In chase mode the value is
                // always formatted, even when it is disabled.
                if (Info.Mode != AcwCueMode.ModeChase && Info.Delay.Value == AcwTimeSpan.Disabled)
                    return EmptyProperty;
                else
                    return Info.Delay.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s");
            }
            set
            {
                string s = value;
				// Strips surrounding spaces and then every trailing 's'. For example, " 2.5s "
				// becomes "2.5" before the placeholder check and parsing.
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('s');

                // "-" maps back to Disabled, matching the getter's placeholder.
                if (s == EmptyProperty)
                    Info.Delay.Value = AcwTimeSpan.Disabled;
                else
                {
                    AcwTimeSpan temp = AcwTimeSpan.Zero;
                    // TryParse is used, so unparsable text does not throw here. The value stored
                    // is whatever TryParse outputs into temp.
                    AcwTimeSpan.TryParse(s, out temp);

                    Info.Delay.Value = temp;
                }
            }
        }

        [XmlAttribute(AttributeName = "DelayOut")]
        public string DelayOut
        {
            get
            {
                // Same rule as Delay: "-" outside chase mode when the value is disabled.
                if (Info.Mode != AcwCueMode.ModeChase && Info.DelayOut.Value == AcwTimeSpan.Disabled)
                    return EmptyProperty;
                else
                    return Info.DelayOut.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s");
            }
            set
            {
                string s = value;
				// Trims spaces and trailing 's' so seconds-formatted text such as "3s" parses.
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('s');

                if (s == EmptyProperty)
                    Info.DelayOut.Value = AcwTimeSpan.Disabled;
                else
                {
                    AcwTimeSpan temp = AcwTimeSpan.Zero;
                    AcwTimeSpan.TryParse(s, out temp);

                    Info.DelayOut.Value = temp;
                }
            }
        }

        [XmlAttribute(AttributeName = "Fade")]
        public string Fade
        {
            get
            {
                // Fade uses the same disabled-to-"-" rule as Delay, except in chase mode.
                if (Info.Mode != AcwCueMode.ModeChase && Info.Fade.Value == AcwTimeSpan.Disabled)
                    return EmptyProperty;
                else
                    return Info.Fade.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s");
            }
            set
            {
                string s = value;
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('s');

                if (s == EmptyProperty)
                    Info.Fade.Value = AcwTimeSpan.Disabled;
                else
                {
                    AcwTimeSpan temp = AcwTimeSpan.Zero;
                    AcwTimeSpan.TryParse(s, out temp);

                    Info.Fade.Value = temp;
                }
            }
        }

        [XmlAttribute(AttributeName = "FadeOut")]
        public string FadeOut
        {
            get
            {
                // FadeOut follows the same pattern as Fade, with its own stored value.
                if (Info.Mode != AcwCueMode.ModeChase && Info.FadeOut.Value == AcwTimeSpan.Disabled)
                    return EmptyProperty;
                else
                    return Info.FadeOut.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s");
            }
            set
            {
                string s = value;
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('s');

                if (s == EmptyProperty)
                    Info.FadeOut.Value = AcwTimeSpan.Disabled;
                else
                {
                    AcwTimeSpan temp = AcwTimeSpan.Zero;
                    AcwTimeSpan.TryParse(s, out temp);

                    Info.FadeOut.Value = temp;
                }
            }
        }

        [XmlAttribute(AttributeName = "FixtureOverlap")]
        public string FixtureOverlap
        {
            get
            {
                // -4 and -2 are sentinel values for "-" and "Global". Any other value is a
                // fraction shown as a percentage, so 0.25 becomes "25%".
                if (Info.FixtureOverlap.Value == -4.0f)
                    return EmptyProperty;

                if (Info.FixtureOverlap.Value == -2.0f)
                    return "Global";

                return (Info.FixtureOverlap.Value * 100.0f).ToString() + "%";
            }
            set
            {
                string s = value;
				// Removes surrounding spaces and a trailing '%'. "25%" then parses as 25 with the
				// invariant culture and is stored as 0.25.
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('%');

                if (s == "Global")
                    Info.FixtureOverlap.Value = -2.0f;
                else if (s == EmptyProperty)
                    Info.FixtureOverlap.Value = -4.0f;
                else
                {
                    float f = float.Parse(s, CultureInfo.InvariantCulture);
                    Info.FixtureOverlap.Value = f / 100.0f;
                }
            }
        }

        [XmlAttribute(AttributeName = "Link")]
        public string Link
        {
            get
            {
                // The link type is shown through its StringEnum description only in Tracking and
                // Relative modes. Other modes show "-".
                if (Info.Mode == AcwCueMode.Tracking || Info.Mode == AcwCueMode.Relative)
                    return StringEnum.GetDescription(Info.Link);
                else
                    return EmptyProperty;
            }
            set
            {
                if (value == EmptyProperty)
                    Info.Link = AcwLinkType.Manual;

                // Parsed from the same description text that the getter writes with
                // StringEnum.GetDescription.
                Info.Link = (AcwLinkType)StringEnum.Parse(typeof(AcwLinkType), value);
            }
        }

        [XmlAttribute(AttributeName = "LinkOffset")]
        public string LinkOffset
        {
            get
            {
                // Link offset is reported only for Tracking cues. The -4 and -2 sentinels are
                // checked before the Disabled flag.
                if (Info.Mode != AcwCueMode.Tracking)
                    return EmptyProperty;

                if (Info.LinkOffset.Offset == -4.0f)
                    return EmptyProperty;

                if (Info.LinkOffset.Offset == -2.0f)
                    return "Global";

                if (Info.LinkOffset.Disabled)
                    return "Disabled";

                // The offset is written without a '%' sign, although the setter accepts and strips
                // one.
                return Info.LinkOffset.Offset.ToString();
            }
            set
            {
                string s = value;
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('%');

                // "Disabled" sets only the flag and leaves Offset as it was. Numbers are parsed
                // with the invariant culture.
                if (s == "Global")
                    Info.LinkOffset.Offset = -2.0f;
                else if (s == "Disabled")
                    Info.LinkOffset.Disabled = true;
                else if (s == EmptyProperty)
                    Info.LinkOffset.Offset = -4.0f;
                else
                    Info.LinkOffset.Offset = float.Parse(s, CultureInfo.InvariantCulture);

            }
        }

        [XmlAttribute(AttributeName = "Mode")]
        public string Mode
        {
            get
            {
                return Info.Mode.ToString();
            }
            set
            {
                Info.Mode = (AcwCueMode)Enum.Parse(typeof(AcwCueMode), value);
            }
        }

        [XmlAttribute(AttributeName = "MoveInDark")]
        public string MoveInDark
        {
            get
            {
                // Move-in-dark settings are reported only for Tracking cues.
                if (Info.Mode != AcwCueMode.Tracking)
                    return EmptyProperty;

                return Info.MoveInDark.ToString();
            }
            set
            {
                if (Info.Mode != AcwCueMode.Tracking)
                    Info.MoveInDark = AcwMoveInDarkMode.None;

                Info.MoveInDark = (AcwMoveInDarkMode)Enum.Parse(typeof(AcwMoveInDarkMode), value);
            }
        }

        [XmlAttribute(AttributeName = "MoveInDarkDelay")]
        public string MoveInDarkDelay
        {
            get
            {
                if (Info.Mode != AcwCueMode.Tracking)
                    return EmptyProperty;

                // Uses the same timecode-or-seconds formatting as the other times, but with no
                // disabled check.
                return Info.MoveInDarkDelay.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s");
            }
            set
            {
                string s = value;
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('s');

                // Unlike Delay, "-" maps back to Zero here, not Disabled.
                if (s == EmptyProperty)
                    Info.MoveInDarkDelay.Value = AcwTimeSpan.Zero;
                else
                {
                    AcwTimeSpan temp = AcwTimeSpan.Zero;
                    AcwTimeSpan.TryParse(s, out temp);

                    Info.MoveInDarkDelay.Value = temp;
                }
            }
        }

        [XmlAttribute(AttributeName = "MoveInDarkFade")]
        public string MoveInDarkFade
        {
            get
            {
                if (Info.Mode != AcwCueMode.Tracking)
                    return EmptyProperty;

                return Info.MoveInDarkFade.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s");
            }
            set
            {
                string s = value;
				s = s.TrimEnd(' ').TrimStart(' ').TrimEnd('s');

                // "-" maps back to Zero, as it does for MoveInDarkDelay.
                if (s == EmptyProperty)
                    Info.MoveInDarkFade.Value = AcwTimeSpan.Zero;
                else
                {
                    AcwTimeSpan temp = AcwTimeSpan.Zero;
                    AcwTimeSpan.TryParse(s, out temp);

                    Info.MoveInDarkFade.Value = temp;
                }
            }
        }

        [XmlAttribute(AttributeName = "MoveInDarkTrigger")]
        public string MoveInDarkTrigger
        {
            get
            {
                // Reported in every mode and formatted with the invariant culture, so it
                // round-trips through float.Parse below.
                return Info.MoveInDarkTrigger.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                Info.MoveInDarkTrigger = float.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlAttribute(AttributeName = "MoveInDarkInhibit")]
        public string MoveInDarkInhibit
        {
            get
            {
                if (Info.Mode != AcwCueMode.Tracking)
                    return EmptyProperty;

                // Stored as a bool and shown as "Yes" or "No".
                return Info.MoveInDarkInhibit ? "Yes" : "No";
            }
            set
            {
                if (Info.Mode == AcwCueMode.ModeChase)
                    Info.MoveInDarkInhibit = false;

                // Only the exact text "Yes" gives true. Any other value, including "-", stores
                // false.
                Info.MoveInDarkInhibit = value == "Yes";
            }
        }

        [XmlAttribute(AttributeName = "Tracking")]
        public string Tracking
        {
            get
            {
                if (Info.Mode != AcwCueMode.Tracking)
                    return EmptyProperty;

                // Tracking type is shown by enum name, and only for Tracking cues.
                return Info.Tracking.ToString();
            }
            set
            {
                if (Info.Mode != AcwCueMode.Tracking)
                    Info.Tracking = AcwTrackingType.Stop;

                Info.Tracking = (AcwTrackingType)Enum.Parse(typeof(AcwTrackingType), value);
            }
        }

        [XmlAttribute(AttributeName = "FixtureIds")]
        public string FixturesIds
        {
            get
            {
                return FixtureIds;
            }
            set
            {
                FixtureIds = value;
            }
        }

        /// <summary>
        /// XmlIgnore keeps the serializer from writing this array. Fixtures appear in the XML only
        /// through the FixtureIds attribute.
        /// </summary>
        [XmlArray(ElementName = "Fixtures", IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "Fixture", IsNullable = false)]
        [XmlIgnore]
        public FixtureInfo[] Fixtures
        {
            get
            {
                if (FixturesInfo != null)
                {
                    return FixturesInfo.ToArray();
                }

                return null;
            }
            set
            {
                // Appends to the existing list without clearing it first.
                foreach (FixtureInfo fixInfo in value)
                {
                    FixturesInfo.Add(fixInfo);
                }
            }
        }

        [XmlAttribute(AttributeName = "EffectIds")]
        public string EffectsIds
        {
            get
            {
                return EffectIds;
            }
            set
            {
                EffectIds = value;
            }
        }

        [XmlArray(ElementName = "Effects", IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "EffectInfo", IsNullable = false)]
        public RepEffectInfo[] Effects
        {
            get
            {
                // Each pixel-map effect is wrapped in a RepEffectInfo. An empty list gives null
                // rather than an empty array, so no empty "Effects" element is written.
                if (CueEffectsInfo != null)
                {
                    RepEffectInfo[] effects = new RepEffectInfo[CueEffectsInfo.Count];
                    int i = 0;

                    foreach (AcwPixelMapEffectInformation temp in CueEffectsInfo)
                    {
                        effects[i] = new RepEffectInfo(temp);
                        i++;
                    }

                    if (i == 0)
                    {
                        effects = null;
                    }

                    return effects;
                }

                return null;
            }
            set
            {
                foreach (RepEffectInfo effects in value)
                {
                    // Stores the wrapped Info of each item, which reverses the wrapping done in
                    // the getter.
                    CueEffectsInfo.Add(effects.Info);
                }
            }
        }

        [XmlAttribute(AttributeName = "ShapeIds")]
        public string ShapesIds
        {
            get
            {
                return ShapeIds;
            }
            set
            {
                ShapeIds = value;
            }
        }

        [XmlArray(ElementName = "Shapes", IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "ShapeInfo", IsNullable = false)]
        public ShapeInfo[] Shapes
        {
            get
            {
                // Wraps each shape in a ShapeInfo. An empty list returns null, the same as
                // Effects.
                if (ShapesInfo != null)
                {
                    ShapeInfo[] shapeInfo = new ShapeInfo[ShapesInfo.Count];
                    int i = 0;

                    foreach (AcwShapeEffectInformation temp in ShapesInfo)
                    {
                        shapeInfo[i] = new ShapeInfo(temp);
                        i++;
                    }

                    if (i == 0)
                    {
                        shapeInfo = null;
                    }

                    return shapeInfo;
                }

                return null;
            }
            // The setter does nothing, so shapes read from XML are dropped on deserialization.
            set
            {
            }
        }

        [XmlArray(ElementName = "AutoLoads", IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "AutoLoadInfo", IsNullable = false)]
        public AutoLoadInfo[] AutoLoads
        {
            get
            {
                // Built from the values of the cue's autoload collection. Zero autoloads give
                // null, which omits the element.
                AutoLoadInfo[] autoLoads = new AutoLoadInfo[Info.Autoloads.Count];
                int i = 0;

                foreach (AutoloadInformation autoInfo in Info.Autoloads.Values)
                {
                    autoLoads[i] = new AutoLoadInfo(autoInfo);
                    i++;
                }

                if (i == 0)
                {
                    autoLoads = null;
                }

                return autoLoads;
            }
            set
            {
                foreach (AutoLoadInfo al in value)
                {
                    // Each autoload is keyed by its target playback id, parsed from text with
                    // int.Parse.
                    Info.Autoloads.Add(int.Parse(al.TargetPlaybackId), al.Info);
                }
            }
        }

        [XmlAttribute(AttributeName = "AutoLoadTimes")]
        public string AutoLoadTimes
        {
            get
            {
                string times = string.Empty;

                // Cases are checked in order. All three times Disabled gives "Target Time". All
                // three Global or NotUsed gives "Cue Time". Any other mix that contains Global,
                // NotUsed or Disabled gives "*".
                if (Info.AutoloadDelay.Value == Info.AutoloadFade.Value && Info.AutoloadDelay.Value == Info.AutoloadFadeOut.Value && Info.AutoloadDelay.Value == AcwTimeSpan.Disabled)
                    times = "Target Time";
                else if ((Info.AutoloadDelay.Value == AcwTimeSpan.Global || Info.AutoloadDelay.Value == AcwTimeSpan.NotUsed) && (Info.AutoloadFade.Value == AcwTimeSpan.Global || Info.AutoloadFade.Value == AcwTimeSpan.NotUsed) && (Info.AutoloadFadeOut.Value == AcwTimeSpan.Global || Info.AutoloadFadeOut.Value == AcwTimeSpan.NotUsed))
                    times = "Cue Time";
                else if (Info.AutoloadDelay.Value == AcwTimeSpan.Global || Info.AutoloadDelay.Value == AcwTimeSpan.NotUsed || Info.AutoloadFade.Value == AcwTimeSpan.Global || Info.AutoloadFade.Value == AcwTimeSpan.NotUsed || Info.AutoloadFadeOut.Value == AcwTimeSpan.Global || Info.AutoloadFadeOut.Value == AcwTimeSpan.NotUsed)
                    times = "*";
                else if (Info.AutoloadDelay.Value == AcwTimeSpan.Disabled || Info.AutoloadFade.Value == AcwTimeSpan.Disabled || Info.AutoloadFadeOut.Value == AcwTimeSpan.Disabled)
                {
                    times = "*";
                }
                else
                {
                    // Otherwise it builds "delay/fade|fadeout", leaving out any part whose total
                    // seconds are not positive. The "/" is added only after a non-empty delay, and
                    // fadeout always carries its own "|" prefix.
                    times += Info.AutoloadDelay.Value.TotalSeconds > 0 ? Info.AutoloadDelay.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s") : string.Empty;

                    // With a zero delay, the string starts directly with the fade text and has no
                    // "/".
                    times += !string.IsNullOrEmpty(times) ? "/" : string.Empty;

                    times += Info.AutoloadFade.Value.TotalSeconds > 0 ? Info.AutoloadFade.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s") : string.Empty;

                    times += Info.AutoloadFadeOut.Value.TotalSeconds > 0 ? "|" + Info.AutoloadFadeOut.Value.ToString(TimeCodeDisplayMode, TimeCodeDisplayMode ? string.Empty : "s") : string.Empty;
                }

                return times;
            }
            // The setter does nothing. The summary is derived output and is not parsed back.
            set
            {
            }
        }

        [XmlAttribute(AttributeName = "Curve")]
        public string Curve
        {
            get
            {
                // The curve name is shown only for the tracking and cue-style modes listed here.
                // Other modes show "-".
                if(Info.Mode == AcwCueMode.Tracking || Info.Mode == AcwCueMode.Cue || Info.Mode == AcwCueMode.CueHTP_Inhibitive || Info.Mode == AcwCueMode.CueLTP_Tracking || Info.Mode == AcwCueMode.CueLTP_TrackingInhibitive)
                    return CurveName;

                return EmptyProperty;
            }
            set
            {
                if (Info.Mode == AcwCueMode.ModeChase)
                    CurveName = "Linear";

                CurveName = value;
            }
        }

        [XmlAttribute(AttributeName = "MacroLinks")]
        public string MacroLinks
        {
            get
            {
                // Joined with "," and no space. The setter splits on the same character and trims
                // each entry.
                var list = Info.MacroLinks.ToArray();
                return string.Join(",", list);
            }
            set
            {
                // An empty string splits into one empty entry, which is then added. Entries are
                // appended to the existing links without clearing them.
                var list = value.Split(',');

                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = list[i].Trim();
                }
                foreach (var entry in list)
                {
                    Info.MacroLinks.Add(entry);
                }
            }
        }

        [XmlAttribute(AttributeName = "TimeCode")]
        public string TimeCode
        {
            get
            {
                // Timecode is shown only for Tracking cues, using TimecodeTime's own formatting.
                if (Info.Mode != AcwCueMode.Tracking)
                    return EmptyProperty;

                return timecode.ToString();
            }
            set
            {
                // Outside Tracking mode, the incoming text is ignored and the hours, minutes,
                // seconds and frames are reset to zero.
                if (Info.Mode != AcwCueMode.Tracking)
                {
                    timecode.Hours = 0;
                    timecode.Minutes = 0;
                    timecode.Seconds = 0;
                    timecode.Frames = 0;
                }
                else if (value == "Disabled")
                {
                    timecode.Disabled = true;
                }
                else
                {
                    // Expects four colon-separated integers, "h:m:s:f". Fewer parts, or a
                    // non-numeric part, makes the indexing or int.Parse throw.
                    var split = value.Split(':');
                    timecode.Hours = int.Parse(split[0]);
                    timecode.Minutes = int.Parse(split[1]);
                    timecode.Seconds = int.Parse(split[2]);
                    timecode.Frames = int.Parse(split[3]);
                }
            }
        }

        #endregion
    }
}
