/*
 * Wraps fixture, group, palette and cell data from the console's model objects in classes whose
 * public string properties the XmlSerializer writes as attributes of Fixture, Group, Palette and
 * Cell elements. Each wrapper keeps references to the model objects in XmlIgnore members, and its
 * properties read and write through those references, turning values into text: flags become
 * "Yes"/"No", the DMX address and universe become one-based, and enums are written by name. The
 * export constructors take the model objects, usage lists and a handle location, and build the
 * joined text into private fields ahead of time. GroupInfo and PaletteInfo take lists of
 * FixtureInfo built beforehand. The parameterless constructors exist for XmlSerializer, and all of
 * them except CellInfo's leave the model references null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Acw.Titan.Shapes;

namespace Weltezo.Titan.Controllers.Console.Reports
{
	//*****************************************************XmlSerializer****************************************************
	#region XmlSerializer wrapping for fixture info
	[Serializable]
	[XmlRoot("Fixture", IsNullable = false)]
	public class FixtureInfo
	{
		/// <summary>
		/// Source for the number, legend, icon, notes, DMX address, pan/tilt swap and cells;
		/// XmlIgnore keeps the object itself out of the XML so only the properties below appear.
		/// </summary>
		[XmlIgnore]
		public FixtureInformation Info;

		/// <summary>
		/// Source for the model, manufacturer, mode and short name attributes, and for the fallback
		/// legend.
		/// </summary>
		[XmlIgnore]
		public AcwFixtureModelModeInformation ModelInfo;

		/// <summary>
		/// Built by the export constructor from the behaviour's pan, tilt and iris controls, or all
		/// false when there is no behaviour.
		/// </summary>
		[XmlIgnore]
		public InvertedValues InvertValues;

		[XmlIgnore]
		public OffsetedValues OffsetValues;

		[XmlAttribute(AttributeName = "FixtureNumber")]
		public string UserNumber
		{
			get { return Info.UserNumber.ToString(); }
			set { Info.UserNumber = new AcwUserNumber(int.Parse(value)); }
		}

		[XmlAttribute(AttributeName = "Name")]
		public string Name
		{
			get { return ModelInfo.Model; }
			set { ModelInfo.Model = value; }
		}

		[XmlAttribute(AttributeName = "Manufacturer")]
		public string Manufacturer
		{
			get { return ModelInfo.Manufacturer; }
			set { ModelInfo.Manufacturer = value; }
		}

		[XmlAttribute(AttributeName = "Mode")]
		public string Mode
		{
			get { return ModelInfo.Mode; }
			set { ModelInfo.Mode = value; }
		}

		[XmlAttribute(AttributeName = "ShortName")]
		public string ShortName
		{
			get { return ModelInfo.ShortName; }
			set { ModelInfo.ShortName = value; }
		}

		[XmlAttribute(AttributeName = "Legend")]
		public string Legend
		{
			get
			{
				// An empty legend falls back to the model's short name, so a fixture with no
				// legend still gets a readable label.
				if (Info.Legend == "")
				{
					return ModelInfo.ShortName;
				}
				else
				{
					return Info.Legend;
				}
			}
			set { Info.Legend = value; }
		}

		[XmlAttribute(AttributeName = "IconId")]
		public string IconId
		{
			get { return Info.IconId.ToString(); }
			set { Info.IconId = int.Parse(value); }
		}

		[XmlAttribute(AttributeName = "Note")]
		public string Notes
		{
			get { return Info.Notes; }
			set { Info.Notes = value; }
		}

		[XmlAttribute(AttributeName = "Address")]
		public string Address
		{
			// The address is stored zero-based and written one-based: a stored 0 becomes "1", and
			// the setter subtracts 1 again, so "1" reads back as 0.
			get { return (Info.DmxAddress.Address + 1).ToString(); }
			set { Info.DmxAddress.Address = int.Parse(value) - 1; }
		}

		[XmlAttribute(AttributeName = "Universe")]
		public string Universe
		{
			get { return (Info.DmxAddress.Universe + 1).ToString(); }
			set { Info.DmxAddress.Universe = int.Parse(value) - 1; }
		}

		/// <summary>
		/// Set only by the export constructor or the Frozen setter; it is written as "Yes" only
		/// when every control of the behaviour was frozen.
		/// </summary>
		private bool allControlsFrozen = false;

		[XmlAttribute(AttributeName = "Frozen")]
		public string Frozen
		{
			get { return allControlsFrozen ? "Yes" : "No"; }
			// Only the exact text "Yes" gives true; "yes", "Y" or any other text gives false.
			set { allControlsFrozen = value == "Yes" ? true : false; }
		}

		[XmlAttribute(AttributeName = "PanInverted")]
		public string PanInverted
		{
			get { return InvertValues.PanInvertedDisplay(); }
			set { InvertValues.PanInvertedAssign(value); }
		}

		[XmlAttribute(AttributeName = "TiltInverted")]
		public string TiltInverted
		{
			get { return InvertValues.TiltInvertedDisplay(); }
			set { InvertValues.TiltInvertedAssign(value); }
		}

		[XmlAttribute(AttributeName = "IrisInverted")]
		public string IrisInverted
		{
			get { return InvertValues.IrisInvertedDisplay(); }
			set { InvertValues.IrisInvertedAssign(value); }
		}

		[XmlAttribute(AttributeName = "PanOffset")]
		public string PanOffset
		{
			get { return OffsetValues.PanOffsetDisplay(); }
			set { OffsetValues.PanOffsetAssign(value); }
		}

		[XmlAttribute(AttributeName = "TiltOffset")]
		public string TiltOffset
		{
			get { return OffsetValues.TiltOffsetDisplay(); }
			set { OffsetValues.TiltOffsetAssign(value); }
		}

		[XmlAttribute(AttributeName = "SwapPanTilt")]
		public string PanTiltSwapped
		{
			get { return Info.PanTiltSwapped ? "Yes" : "No"; }
			set { Info.PanTiltSwapped = value == "Yes" ? true : false; }
		}

		/// <summary>
		/// Comma-separated id lists, joined once in the export constructor and then only passed
		/// through by their properties.
		/// </summary>
		private string CueIds = "";

		private string PlayIds = "";

		private string PaletteIds = "";

		/// <summary>
		/// The sum of the cue count and the palette count; the playback list is not added in.
		/// </summary>
		private int itemsUsed = 0;

		[XmlAttribute(AttributeName = "PlaybacksUsed")]
		public string PlaybacksUsed
		{
			get { return PlayIds; }
			set { PlayIds = value; }
		}

		[XmlAttribute(AttributeName = "CuesUsed")]
		public string CuesUsed
		{
			get { return CueIds; }
			set { CueIds = value; }
		}

		[XmlAttribute(AttributeName = "PalettesUsed")]
		public string PalettesUsed
		{
			get { return PaletteIds; }
			set { PaletteIds = value; }
		}

		[XmlAttribute(AttributeName = "ItemsUsed")]
		public int ItemsUsed
		{
			get { return itemsUsed; }
			set { itemsUsed = value; }
		}

		private string location = "";
		[XmlAttribute(AttributeName = "Location")]
		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		[XmlArray(ElementName = "Cells", IsNullable = false), XmlArrayItem(ElementName = "Cell", IsNullable = false)]
		public CellInfo[] Cells
		{
			get
			{
				// Copies each FixtureLocation of the cell dictionary into a CellInfo, in the
				// dictionary's enumeration order.
				CellInfo[] newArray = new CellInfo[Info.Cells.Count];
				int i = 0;
				foreach (KeyValuePair<int, FixtureLocation> entry in Info.Cells)
				{
					newArray[i] = new CellInfo(entry.Value);
					i++;
				}
				// With no cells the getter returns null instead of an empty array, so with
				// IsNullable false the Cells element is left out of the XML.
				if (i == 0)
				{
					newArray = null;
				}
				return newArray;
			}
			set
			{
				// Each cell is added under its CellId, and Dictionary.Add throws ArgumentException
				// when two cells share an id or an id is already present.
				foreach (CellInfo newCell in value)
				{
					Info.Cells.Add(newCell.CellId, newCell.Info);
				}
			}
		}

		/// <summary>
		/// Used by XmlSerializer; Info and ModelInfo stay null, so the forwarding properties can
		/// only be used once they are assigned.
		/// </summary>
		public FixtureInfo()
		{
			Info = null;
			ModelInfo = null;
		}

		/// <summary>
		/// Builds the export view from a fixture and its model mode, reading invert, offset and
		/// freeze state from the optional behaviour and joining the cue, playback and palette
		/// numbers where the fixture is used.
		/// </summary>
		public FixtureInfo(FixtureInformation fixInfo,
		                   AcwFixtureModelModeInformation fixModelInfo,
		                   FixtureBehaviour behaviour,
		                   List<int> cuesWhereFixtureUsed,
		                   List<int> playsWhereFixtureUsed,
		                   List<int> palettesWhereFixtureUsed,
		                   AcwHandleLocation location)
		{
			Info = fixInfo;
			ModelInfo = fixModelInfo;

			// No behaviour means nothing is inverted, both offsets are 0, and Frozen stays "No".
			if (behaviour == null)
			{
				InvertValues = new InvertedValues(false, false, false);
				OffsetValues = new OffsetedValues(0, 0);
			}
			else
			{
				// Id 32 feeds the pan values, 48 the tilt values and 208 the iris value; a control
				// that is missing counts as not inverted with offset 0.
				var panControl = behaviour.ControlsBehaviours.FirstOrDefault(info => info.Id == 32);
				bool panInverted = panControl != null ? panControl.Inverted : false;
				panControl = behaviour.ControlsBehaviours.FirstOrDefault(info => info.Id == 48);
				bool tiltInverted = panControl != null ? panControl.Inverted : false;
				panControl = behaviour.ControlsBehaviours.FirstOrDefault(info => info.Id == 208);
				bool irisInverted = panControl != null ? panControl.Inverted : false;
				InvertValues = new InvertedValues(panInverted, tiltInverted, irisInverted);

				panControl = behaviour.ControlsBehaviours.FirstOrDefault(info => info.Id == 32);
				float panOffset = panControl != null ? panControl.Offset : 0;
				panControl = behaviour.ControlsBehaviours.FirstOrDefault(info => info.Id == 48);
				float tiltOffset = panControl != null ? panControl.Offset : 0;
				OffsetValues = new OffsetedValues(panOffset, tiltOffset);

				// All returns true for an empty sequence, so a behaviour with no controls is
				// exported as frozen.
				allControlsFrozen = behaviour.ControlsBehaviours.All(c => c.Frozen);
			}
			// Without a handle group the location stays empty; otherwise it reads "group,
			// page.index" with both numbers one-based and the index padded to three digits, so
			// page 0 and index 4 give "Main, 1.005".
			if (location.Group != null)
			{
				this.location = location.Group + ", " + (location.Page + 1).ToString() + "." + (location.Index + 1).ToString().PadLeft(3, '0');
			}
			// Numbers are joined with ", ", for example cues 2, 5 and 9 become "2, 5, 9"; an empty
			// list gives an empty string.
			var cuesIndexes = cuesWhereFixtureUsed.Select(i => i.ToString()).ToArray();
			CueIds = string.Join(", ", cuesIndexes);
			var playIndexes = playsWhereFixtureUsed.Select(i => i.ToString()).ToArray();
			PlayIds = string.Join(", ", playIndexes);
			var paletteIndexed = palettesWhereFixtureUsed.Select(i => i.ToString()).ToArray();
			PaletteIds = string.Join(", ", paletteIndexed);
			itemsUsed = cuesWhereFixtureUsed.Count + palettesWhereFixtureUsed.Count;
		}
	}
	#endregion
	//**********************************************************************************************************************

	//*****************************************************XmlSerializer****************************************************
	#region XmlSerializer wrapping for group info
	[Serializable]
	[XmlRoot("Group", IsNullable = false)]
	public class GroupInfo
	{
		/// <summary>
		/// Source for the number, name, icon and master attributes; like FixtureInfo.Info it is
		/// null after the parameterless constructor.
		/// </summary>
		[XmlIgnore]
		public GroupInformation Info;

		[XmlAttribute(AttributeName = "GroupNumber")]
		public string UserNumber
		{
			get { return Info.UserNumber.ToString(); }
			set { Info.UserNumber = new AcwUserNumber(int.Parse(value)); }
		}

		[XmlAttribute(AttributeName = "Legend")]
		public string Legend
		{
			get
			{
				// An empty name falls back to "Group " plus the number text, for example "Group
				// 3".
				if (Info.Name == "")
				{
					return "Group " + UserNumber;
				}
				else
				{
					return Info.Name;
				}
			}
			set { Info.Name = value; }
		}

		private string location = "";
		[XmlAttribute(AttributeName = "Location")]
		public string Location
		{
			get { return location; }
			set { location = value; }
		}

		[XmlAttribute(AttributeName = "IconId")]
		public string IconId
		{
			get { return Info.IconId.ToString(); }
			set { Info.IconId = int.Parse(value); }
		}

		[XmlAttribute(AttributeName = "MasterType")]
		public string MasterType
		{
			get { return Info.MasterInfo.Type.ToString(); }
			// Enum.Parse takes a member name, matching what ToString writes, and throws
			// ArgumentException for text that names no member.
			set { Info.MasterInfo.Type = (AcwGroupMasterType)Enum.Parse(typeof(AcwGroupMasterType), value); }
		}

		[XmlAttribute(AttributeName = "MasterLevel")]
		public string MasterLevel
		{
			// The level is kept as a fraction and written as a percentage: 0.75 becomes "75%".
			get { return (Info.MasterInfo.LiveLevel.Level * 100).ToString() + "%"; }
			set
			{
				// Everything from the last "%" on is cut off before parsing, so "75%" gives 75 /
				// 100 = 0.75; text with no "%" makes Remove throw because LastIndexOf returns -1.
				string level = value.Remove(value.LastIndexOf("%"));
				Info.MasterInfo.LiveLevel.Level = float.Parse(level, CultureInfo.InvariantCulture) / 100f;
			}
		}

		[XmlAttribute(AttributeName = "MasterScale")]
		public string MasterScale
		{
			// Both directions use the invariant culture, so the scale always uses "." as its
			// decimal separator whatever the machine's culture.
			get { return Info.MasterInfo.Scale.ToString(CultureInfo.InvariantCulture); }
			set { Info.MasterInfo.Scale = float.Parse(value, CultureInfo.InvariantCulture); }
		}

		private string FixtureIds = "";
		[XmlAttribute(AttributeName = "Fixtures")]
		public string FixtureIdsList
		{
			get { return FixtureIds; }
			set { FixtureIds = value; }
		}
	
		public GroupInfo()
		{
			Info = null;
		}

		/// <summary>
		/// Builds the group's location text and a summary that lists its fixtures by model name
		/// with their numbers.
		/// </summary>
		public GroupInfo(GroupInformation groupInfo, List<FixtureInfo> listOfFixtures, AcwHandleLocation location)
		{
			Info = groupInfo;
			// Unlike FixtureInfo, the group text is added without a null check, so a null group
			// gives a location that starts with ", ".
			this.location = location.Group + ", " + (location.Page + 1).ToString() + "." + (location.Index + 1).ToString().PadLeft(3, '0');

			// The early return also keeps the final Remove from getting a negative index on an
			// empty builder.
			if (listOfFixtures.Count == 0)
			{
				FixtureIds = "";
				return;
			}
			// Model names in the order they are first seen; each name becomes one "Name (numbers)"
			// entry.
			var namesOfFixtures = listOfFixtures.Select(fix => fix.Name).Distinct().ToList();
			var fixturesNamesAndUsers = new Dictionary<string, IEnumerable<string>>();
			foreach (var fixName in namesOfFixtures)
			{
				// Fixtures whose number text is empty are dropped, and the numbers are sorted as
				// text, so "10" comes before "9".
				var result = listOfFixtures
					.Where(fix => fix.Name == fixName && !string.IsNullOrEmpty(fix.UserNumber.ToString()))
					.Select(fix => fix.UserNumber.ToString()).OrderBy(usernum => usernum)
					.ToList();
				fixturesNamesAndUsers.Add(fixName, result);
			}

			// For fixtures A #1, B #3 and A #2 the builder holds "A (1, 2); B (3); " after this
			// loop.
			StringBuilder fixturesText = new StringBuilder();
			foreach (KeyValuePair<string, IEnumerable<string>> element in fixturesNamesAndUsers)
			{
				fixturesText.Append(element.Key + " (");
				var values = element.Value.ToArray();
				fixturesText.Append(string.Join(", ", values));
				fixturesText.Append("); ");
			}

			// Cuts the last two characters, the trailing "; ", leaving "A (1, 2); B (3)"; Count()
			// over the string equals its length.
			FixtureIds = fixturesText.ToString().Remove(fixturesText.ToString().Count() - 2);
		}
	}
	#endregion
	//**********************************************************************************************************************

	//****************************************************Inverts***********************************************************
	#region Inverted Value wrapper opbject - to make the inverted values show up better in Xml generated by the Export function
	public class InvertedValues
	{
		/// <summary>
		/// The three flags are set once by the constructor or by the Assign methods, and are read
		/// back as "Yes"/"No" by the Display methods.
		/// </summary>
		bool panInverted = false;

		bool tiltInverted = false;

		bool irisInverted = false;

		public string PanInvertedDisplay()
		{
			return panInverted ? "Yes" : "No";
		}

		public void PanInvertedAssign(string value)
		{
			// Only the exact text "Yes" sets the flag; anything else clears it.
			panInverted = value == "Yes" ? true : false;
		}

		public string TiltInvertedDisplay()
		{
			return tiltInverted ? "Yes" : "No";
		}

		public void TiltInvertedAssign(string value)
		{
			tiltInverted = value == "Yes" ? true : false;
		}

		public string IrisInvertedDisplay()
		{
			return irisInverted ? "Yes" : "No";
		}

		public void IrisInvertedAssign(string value)
		{
			irisInverted = value == "Yes" ? true : false;
		}

		public InvertedValues(bool pan, bool tilt, bool iris)
		{
			panInverted = pan;
			tiltInverted = tilt;
			irisInverted = iris;
		}
	}
	/// <summary>
	/// The pan and tilt offsets are kept as floats and shown with the current culture. The
	/// Assign methods leave the value as it is when the text is not a number.
	/// </summary>
	public class OffsetedValues
	{
		float panOffset = 0;

		float tiltOffset = 0;

		public string PanOffsetDisplay()
		{
			return panOffset.ToString(CultureInfo.CurrentCulture);
		}

		public void PanOffsetAssign(string value)
		{
			// TryParse writes its out argument even when it fails, so text that is not a number
			// sets the offset to 0; the current culture decides the decimal separator, as it does
			// in PanOffsetDisplay.
			float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out panOffset);
		}

		public string TiltOffsetDisplay()
		{
			return tiltOffset.ToString(CultureInfo.CurrentCulture);
		}

		public void TiltOffsetAssign(string value)
		{
			// Same parsing as the pan offset: culture-dependent, and 0 when the text does not
			// parse.
			float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out tiltOffset);
		}

		public OffsetedValues(float pan, float tilt)
		{
			panOffset = pan;
			tiltOffset = tilt;
		}
	}

	/// <summary>
	/// One cell of a fixture: its id and position.
	/// </summary>
	[Serializable]
	public class CellInfo
	{
		[XmlIgnore]
		public FixtureLocation Info;

		/// <summary>
		/// Starts with a new FixtureLocation so XmlSerializer can set Id, X and Y on a fresh
		/// instance without a null reference.
		/// </summary>
		public CellInfo()
		{
			Info = new FixtureLocation();
		}

		public CellInfo(FixtureLocation location)
		{
			Info = location;
		}

		[XmlAttribute(AttributeName = "Id")]
		public int CellId
		{
			get { return Info.Id; }
			set { Info.Id = value; }
		}

		[XmlAttribute(AttributeName = "X")]
		public float X
		{
			get { return Info.XPosition; }
			set { Info.XPosition = value; }
		}

		[XmlAttribute(AttributeName = "Y")]
		public float Y
		{
			get { return Info.YPosition; }
			set { Info.YPosition = value; }
		}
	}
	#endregion
	//**********************************************************************************************************************

	//*****************************************************XmlSerializer****************************************************
	#region XmlSerializer wrapping for Palette info
	[Serializable]
	[XmlRoot("Palette", IsNullable = false)]
	public class PaletteInfo
	{
		/// <summary>
		/// Filled once by the export constructor: the cue id and the "group, page.index" location
		/// text.
		/// </summary>
		private string cueId = "";

		private string location = "";

		/// <summary>
		/// The playback behind the palette; most of the attributes read from and write to it, and
		/// AttributeGroups and PaletteMode go to PaletteInformation.
		/// </summary>
		private PlaybackInformation Info;

		private CueInfo CueInformation;

		private PaletteInformation PaletteInformation;

		[XmlAttribute(AttributeName = "PaletteId")]
		public string PlaletteId
		{
			get { return Info.Id.ToString(); }
			set { Info.Id = int.Parse(value); }
		}

		[XmlAttribute(AttributeName = "Legend")]
		public string Legend
		{
			get { return Info.Name; }
			set { Info.Name = value; }
		}

		[XmlAttribute(AttributeName = "IconId")]
		public string IconId
		{
			get { return Info.IconId.ToString(); }
			set { Info.IconId = int.Parse(value); }
		}

		/// <summary>
		/// XmlIgnore wins over XmlAttribute, so XmlSerializer leaves this property out of the XML;
		/// the same holds for each property below that carries both.
		/// </summary>
		[XmlIgnore, XmlAttribute(AttributeName = "Blind")]
		public string Blind
		{
			get { return Info.Blind ? "Yes" : "No"; }
			set { Info.Stream = value == "Yes" ? AcwOutputStream.Blind : AcwOutputStream.Live; }
		}

		[XmlIgnore, XmlAttribute(AttributeName = "ForwardTracking")]
		public string ForwardTracking
		{
			get { return Info.ForwardTracking ? "Yes" : "No"; }
			set { Info.ForwardTracking = value == "Yes" ? true : false; }
		}

		[XmlIgnore, XmlAttribute(AttributeName = "LinkedPlaybacks")]
		public string LinkedPlaybacks
		{
			get
			{
				// Linked playback numbers are joined with ", ", for example "4, 7".
				var indexes = Info.LinkedPlaybacks.Select(i => i.ToString()).ToArray();
				return string.Join(", ", indexes);
			}
			set
			{
				// The text is split on commas and each piece goes to Int32.Parse, which accepts
				// leading and trailing spaces, so "4, 7" adds 4 and 7.
				string[] items = value.Split(',');
				foreach (string item in items)
				{
					item.Trim();
				}
				foreach (string item in items)
				{
					Info.LinkedPlaybacks.Add(Int32.Parse(item));
				}
			}
		}

		[XmlIgnore, XmlAttribute(AttributeName = "Priority")]
		public string Priority
		{
			get { return Info.Priority.ToString(); }
			set { Info.Priority = int.Parse(value); }
		}

		[XmlAttribute(AttributeName = "ReleaseMode")]
		public string ReleaseMode
		{
			get { return Info.ReleaseModeLocal ? "Local" : "Global"; }
			// Only the exact text "Local" selects local release; any other text selects global.
			set { Info.ReleaseModeLocal = value == "Local" ? true : false; }
		}

		[XmlAttribute(AttributeName = "ReleaseMask")]
		public string ReleaseMask
		{
			get { return Info.ReleaseMask.ToString(); }
			// ReleaseMask and AttributeGroups share the AcwRecordMask enum and are parsed by name
			// with Enum.Parse.
			set { Info.ReleaseMask = (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), value); }
		}

		[XmlIgnore, XmlAttribute(AttributeName = "ShapeSizeWithLevel")]
		public string ShapeSizeWithLevel
		{
			get { return Info.ShapeSizeWithLevel.ToString(); }
			set { Info.ShapeSizeWithLevel = (AcwShapeSizePlaybackOption)Enum.Parse(typeof(AcwShapeSizePlaybackOption), value); }
		}

		[XmlIgnore, XmlAttribute(AttributeName = "ShapeSpeedWithLevel")]
		public string ShapeSpeedWithLevel
		{
			get { return Info.ShapeSpeedWithLevel ? "Yes" : "No"; }
			set { Info.ShapeSpeedWithLevel = value == "Yes" ? true : false; }
		}

		[XmlIgnore, XmlAttribute(AttributeName = "SpeedSource")]
		public string SpeedSource
		{
			get { return Info.SpeedSource.ToString(); }
			set { Info.SpeedSource = AcwMaster.Parse(value); }
		}

		[XmlAttribute(AttributeName = "UserNumber")]
		public string UserNumber
		{
			get { return Info.UserNumber.ToString(); }
			set { Info.UserNumber = new AcwUserNumber(int.Parse(value)); }
		}

		[XmlAttribute(AttributeName = "AttributeGroups")]
		public string AttributeGroups
		{
			get { return PaletteInformation.AttributeGroups.ToString(); }
			set { PaletteInformation.AttributeGroups = (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), value); }
		}

		[XmlAttribute(AttributeName = "PaletteMode")]
		public string PaletteMode
		{
			get { return PaletteInformation.PaletteMode.ToString(); }
			set { PaletteInformation.PaletteMode = (AcwPaletteMode)Enum.Parse(typeof(AcwPaletteMode), value); }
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

		/// <summary>
		/// The only child element; it holds the CueInfo built by the export constructor.
		/// </summary>
		[XmlElement(ElementName = "Cue")]
		public CueInfo Cue
		{
			get { return CueInformation; }
			set { CueInformation = value; }
		}

		/// <summary>
		/// Used by XmlSerializer; Info and PaletteInformation stay null, so their forwarding
		/// properties can only be used once they are assigned.
		/// </summary>
		public PaletteInfo()
		{
			Info = null;
			CueInformation = null;
			PaletteInformation = null;
		}

		/// <summary>
		/// Builds the export view of a palette from its playback, its cue and its palette data,
		/// using the same location format as the other wrappers.
		/// </summary>
		public PaletteInfo(PlaybackInformation playInfo, PlaybackCueInformation playCueInfo, PaletteInformation paletteInfo, List<FixtureInfo> listOfFixtures, List<AcwPixelMapEffectInformation> effects, List<AcwShapeEffectInformation> shapes, string curve, AcwHandleLocation location, bool timeCodeDisplayMode)
		{
			Info = playInfo;
			PaletteInformation = paletteInfo;
			cueId = playCueInfo.Id.ToString();
			this.location = location.Group + ", " + (location.Page + 1).ToString() + "." + (location.Index + 1).ToString().PadLeft(3, '0');
			// The cue is always described at 30 frames per second, together with the fixtures,
			// pixel-map effects, shapes and curve passed in.
			CueInformation = new CueInfo(playCueInfo, AcwFrameRate.Fps30, listOfFixtures, effects, shapes, curve, playCueInfo.Id, timeCodeDisplayMode);
		}
	}
	#endregion
	//**********************************************************************************************************************
}
