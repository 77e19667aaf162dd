/*
 * Holds a key profile: a table from a handle type and key type to the key mode a key press
 * performs, plus a set of named boolean flags. Each constructor first fills in the default actions
 * and flags. They are then overlaid from a keyProfile XML node, copied from another profile, or
 * overlaid from a generic entity's "Action;" and "Flag;" properties. GetAcwDescription turns the
 * state back into those properties, and the store-aware setters write one property only when a
 * value really changes. Lookups fall back from the exact key type to KeyType.Any and then to
 * Select. Fader mode maps are built on first request for each handle type and cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.KeyProfiles;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// This describes how a Key Profile operates. The user-profile is used to set up a flexible
	///	way to use 25-scene desks, or to map existing keys on other desks into appropriate operation
	///	on automatic gauze desks. You can also use this mechanism to include things like Palettes 
	///	and Macros into selections.
	///	</summary>
	public class KeyProfile : IAcwGenericEntityWrapper, IAcwGenericEntityInfo
	{
		/// <summary>
		/// Keys into the flags dictionary; GetAcwDescription and the store-aware SetFlag also use
		/// them as the part after "Flag;" in entity property names.
		/// </summary>
		public const string FactoryId = "factory";
		public const string PreferGroupsId = "preferGroups";
		public const string PreferPalettesId = "preferPalettes";
		public const string UsePaletteTimesId = "usePaletteTimes";
		public const string PreferMacrosId = "preferMacros";
		public const string AllowQuickRecordId = "allowQuickRecord";

		/// <summary>
		/// Cached entity description; the Data getter builds it from current state when it is null,
		/// and it is not rebuilt when actions or flags change later.
		/// </summary>
		private AcwGenericEntity data;
		string legend = null;
		/// <summary>
		/// Explicit actions keyed by handle type and key type; pairs not present here are resolved
		/// by GetDefault.
		/// </summary>
		Dictionary<KeyProfileKey, KeyMode> actions = new Dictionary<KeyProfileKey, KeyMode>();
		Dictionary<string, bool> flags = new Dictionary<string, bool>();
		/// <summary>
		/// Filled on demand by GetFaderModeMap, one map per handle type string.
		/// </summary>
		protected ConcurrentDictionary<string, IHandleFaderModeMap> faderModes = new ConcurrentDictionary<string, IHandleFaderModeMap>();

		/// <summary>
		/// Each value in these mode enums is cast from the KeyMode member of the same meaning, so
		/// an int cast converts it to KeyMode; the Description text is the display label, which may
		/// differ from the member name, as with PreloadABState using KeyMode.Preload.
		/// </summary>
		public enum ChaseModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Swop")]
			Swop = (int)KeyMode.Swop,
			[Description("Flash")]
			Flash = (int)KeyMode.Flash,
			[Description("Timed Flash")]
			FlashTimed = (int)KeyMode.FlashTimed,
			[Description("Latch")]
			Latch = (int)KeyMode.Latch,
			[Description("Stop")]
			Stop = (int)KeyMode.Stop,
			[Description("Go")]
			Go = (int)KeyMode.Go,
			[Description("Preload")]
			Preload = (int)KeyMode.Preload,
			[Description("Connect")]
			Connect = (int)KeyMode.Connect,
			[Description("Tap Tempo")]
			TapTempo = (int)KeyMode.TapTempo,
			[Description("Release")]
			Release = (int)KeyMode.Release,
			[Description("Select If")]
			SelectIf = (int)KeyMode.SelectIf
		}

		public enum CueListModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Swop")]
			Swop = (int)KeyMode.Swop,
			[Description("Flash")]
			Flash = (int)KeyMode.Flash,
			[Description("Timed Flash")]
			FlashTimed = (int)KeyMode.FlashTimed,
			[Description("Latch")]
			Latch = (int)KeyMode.Latch,
			[Description("Stop")]
			Stop = (int)KeyMode.Stop,
			[Description("Go")]
			Go = (int)KeyMode.Go,
			[Description("Preload")]
			Preload = (int)KeyMode.Preload,
			[Description("Connect")]
			Connect = (int)KeyMode.Connect,
			[Description("Next Step Backwards")]
			NextStepBack = (int)KeyMode.NextStepBack,
			[Description("Next Step Forwards")]
			NextStepForward = (int)KeyMode.NextStepForward,
			[Description("Review")]
			Review = (int)KeyMode.Review,
			[Description("Cut To Live")]
			CutToLive = (int)KeyMode.CutToLive,
			[Description("Record Step")]
			RecordStep = (int)KeyMode.RecordStep,
			[Description("Snap Back")]
			SnapBack = (int)KeyMode.SnapBack,
			[Description("Go Back")]
			GoBack = (int)KeyMode.GoBack,
			[Description("Release")]
			Release = (int)KeyMode.Release,
			[Description("Select If")]
			SelectIf = (int)KeyMode.SelectIf
		}

		public enum CueModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Swop")]
			Swop = (int)KeyMode.Swop,
			[Description("Flash")]
			Flash = (int)KeyMode.Flash,
			[Description("Timed Flash")]
			FlashTimed = (int)KeyMode.FlashTimed,
			[Description("Latch")]
			Latch = (int)KeyMode.Latch,
			[Description("Go")]
			Go = (int)KeyMode.Go,
			[Description("Preload")]
			Preload = (int)KeyMode.Preload,
			[Description("Release")]
			Release = (int)KeyMode.Release,
			[Description("Select If")]
			SelectIf = (int)KeyMode.SelectIf
		}

		public enum FixtureModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Select")]
			Select = (int)KeyMode.Select,
			[Description("Swop")]
			Swop = (int)KeyMode.Swop,
			[Description("Flash")]
			Flash = (int)KeyMode.Flash,
			[Description("Latch")]
			Latch = (int)KeyMode.Latch
		}

		public enum GroupKeyModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Select")]
			Select = (int)KeyMode.Select,
			[Description("Flash Fixtures")]
			FlashFixtures = (int)KeyMode.FlashFixtures,
			[Description("Swop Fixtures")]
			SwopFixtures = (int)KeyMode.SwopFixtures,
			[Description("Timed Flash")]
			FlashTimed = (int)KeyMode.FlashTimed,
			[Description("Flash Master")]
			FlashFader = (int)KeyMode.FlashFader,
			[Description("Timed Flash Master")]
			TimedFlashFader = (int)KeyMode.TimedFlashFader
		}

		public enum PaletteKeyModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Select")]
			Select = (int)KeyMode.Select
		}

		public enum MasterModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Select")]
			Select = (int)KeyMode.Select,
			[Description("Flash")]
			Flash = (int)KeyMode.Flash,
			[Description("DBO")]
			DBO = (int)KeyMode.DBO,
			[Description("Latch")]
			Latch = (int)KeyMode.Latch,
			[Description("Tap Tempo")]
			TapTempo = (int)KeyMode.TapTempo,
			[Description("Nudge Up")]
			NudgeUp = (int)KeyMode.NudgeUp,
			[Description("Nudge Down")]
			NudgeDown = (int)KeyMode.NudgeDown,
			[Description("Exit")]
			ExitDiscardABMode = (int)KeyMode.ExitDiscardABMode,
			[Description("Enter")]
			EnterABMode = (int)KeyMode.EnterABMode,
			[Description("Commit")]
			Commit = (int)KeyMode.Commit,
			[Description("Commit & Exit")]
			CommitExit = (int)KeyMode.CommitExit,
			[Description("Enter/Commit")]
			EnterCommitABMode = (int)KeyMode.EnterCommitABMode,
			[Description("Enter/Exit")]
			EnterExitDiscard = (int)KeyMode.EnterExitDiscard,
			[Description("Preload Scene Master")]
			PreloadABState = (int)KeyMode.Preload,
			[Description("Reset Scene Mode")]
			Discard = (int)KeyMode.Discard,
		}

		public enum MacroKeyModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Select")]
			Select = (int)KeyMode.Select,
		}

		public enum TimelineModes
		{
			[Description("Disabled")]
			Disabled = 0,
			[Description("Select")]
			Select = (int)KeyMode.Select,
			[Description("Play/Restart")]
			PlayRestart = (int)KeyMode.PlayRestart,
			[Description("Pause/Resume")]
			PauseResume = (int)KeyMode.PauseResume,
			[Description("Stop")]
			Stop = (int)KeyMode.Stop,
			[Description("Play From Cursor")]
			PlayFromCursor = (int)KeyMode.PlayFromCursor,
			[Description("Restart")]
			Restart = (int)KeyMode.Restart,
			[Description("Skip Forward")]
			SkipFwd = (int)KeyMode.SkipFwd,
			[Description("Skip Backward")]
			SkipBack = (int)KeyMode.SkipBack
		}

		// Constructor
		public KeyProfile(string name)
		{
			// Name is stored straight into the field; an empty name is allowed here, unlike in XML
			// loading.
			legend = name;
			// Now fill in the defaults

			// Fixtures
			SetKeyAction("Fixture", KeyType.Flash, KeyMode.Flash);
			// Handle types with no entries here, such as Timeline, resolve every key through
			// GetDefault to Select.
			SetKeyAction("Fixture", KeyType.Black, KeyMode.Latch);

			//Cue 
			SetKeyAction("Cue", KeyType.Swop, KeyMode.Swop);
			SetKeyAction("Cue", KeyType.Flash, KeyMode.Flash);
			SetKeyAction("Cue", KeyType.Touch, KeyMode.Latch);
			SetKeyAction("Cue", KeyType.Black, KeyMode.Latch);

			//Chase 
			SetKeyAction("Chase", KeyType.Swop, KeyMode.Swop);
			SetKeyAction("Chase", KeyType.Flash, KeyMode.Flash);
			SetKeyAction("Chase", KeyType.Touch, KeyMode.Latch);
			SetKeyAction("Chase", KeyType.Black, KeyMode.TapTempo);

			//CueList 
			SetKeyAction("CueList", KeyType.Swop, KeyMode.Swop);
			SetKeyAction("CueList", KeyType.Flash, KeyMode.Flash);
			SetKeyAction("CueList", KeyType.Touch, KeyMode.Latch);
			SetKeyAction("CueList", KeyType.Black, KeyMode.NextStepForward);

			//Master
			SetKeyAction("Master", KeyType.Swop, KeyMode.TapTempo);
			SetKeyAction("Master", KeyType.Flash, KeyMode.Flash);
			SetKeyAction("Master", KeyType.Touch, KeyMode.Select);
			SetKeyAction("Master", KeyType.Black, KeyMode.NudgeUp);

			//Scaleable
			SetKeyAction("Scaleable", KeyType.Swop, KeyMode.TapTempo);
			SetKeyAction("Scaleable", KeyType.Flash, KeyMode.Flash);
			SetKeyAction("Scaleable", KeyType.Touch, KeyMode.Select);
			SetKeyAction("Scaleable", KeyType.Black, KeyMode.NudgeUp);

			//AB Master
			SetKeyAction("ABMaster", KeyType.Swop, KeyMode.EnterExitDiscard);
			SetKeyAction("ABMaster", KeyType.Flash, KeyMode.Commit);
			SetKeyAction("ABMaster", KeyType.Touch, KeyMode.EnterCommitABMode);
			SetKeyAction("ABMaster", KeyType.Black, KeyMode.ExitDiscardABMode);

			//Group
			SetKeyAction("Group", KeyType.Swop, KeyMode.SwopFixtures);
			SetKeyAction("Group", KeyType.Flash, KeyMode.FlashFixtures);
			SetKeyAction("Group", KeyType.Touch, KeyMode.Select);
			SetKeyAction("Group", KeyType.Black, KeyMode.Select);

			//Palette
			SetKeyAction("Palette", KeyType.Any, KeyMode.Select);

			//Macro
			SetKeyAction("Macro", KeyType.Any, KeyMode.Select);

			// Now set the other defaults
			PreferGroups = true;
			// Setting these flags creates the dictionary entries that the flag getters index, so
			// they must run before any getter is used.
			PreferPalettes = true;
			UsePaletteTimes = false;
			PreferMacros = true;
			AllowQuickRecord = false;
			// IsFactory last, so the factory entry exists for the copy constructor to override.
			IsFactory = false;
		}

		// Constructor to set to a copy of a given key profile
		/// <summary>
		/// Constructor, sets this key profile to a copy of the given profile
		/// </summary>
		/// <param name="name">Name of the profile</param>
		/// <param name="source">Key profile to copy actions from</param>
		public KeyProfile(string name, KeyProfile source)
			: this(name)
		{
			// Replaces the defaults with copies of the source's dictionaries, so later edits to
			// either profile do not affect the other; only actions and flags are copied, not icon,
			// halo, user number or Titan id.
			actions = new Dictionary<KeyProfileKey, KeyMode>(source.actions);
			flags = new Dictionary<string, bool>(source.flags);
			// Cleared after copying, because the source's flags may carry its own factory setting.
			IsFactory = false;
			// Builds the cached entity after the state is final, so it reflects the copied actions
			// and flags.
			data = this.GetAcwDescription();
		}

		/// <summary>
		/// Load Constructor
		/// </summary>
		/// <param name="node"></param>
		public KeyProfile(XmlNode node)
			: this(string.Empty)
		{
			// Load throws if the node has no usable name, because Legend starts empty here.
			Load(node);
			data = this.GetAcwDescription();
		}

		/// <summary>
		/// Creates a KeyProfile from the given acw entity
		/// </summary>
		/// <param name="entity"></param>
		public KeyProfile(AcwGenericEntity entity)
			: this(string.Empty)
		{
			// data is still null after the defaults, so any non-null entity passes the setter's
			// change test and is loaded over the defaults.
			Data = entity;
		}

		public AcwGenericEntity Data
		{
			get
			{
				// Built lazily from the current fields, so a profile created without an entity
				// still produces one.
				if (data == null)
					data = this.GetAcwDescription();

				return data;
			}
			set
			{
				// Compares by reference, so assigning the same entity again does not reload it.
				if (data != value)
				{
					data = value;
					if (data != null)
					{
						// Loading overlays only the properties the entity contains; actions and
						// flags it lacks keep their current values.
						Load(data);
					}
					else
					{
						// Clearing resets the identity fields only; actions and flags are left as
						// they are.
						legend = string.Empty;
						Halo = AcwColour.Empty;
						UserNumber = AcwUserNumber.Empty;
						IconId = 0;
						TitanId = 0;
					}
				}
			}
		}

		public string Legend
		{
			get { return legend; }
			set { legend = value; }
		}

		public int IconId
		{
			get;
			set;
		}
		
		public AcwColour Halo
		{
			get;
			set;
		}
		
		public AcwUserNumber UserNumber
		{
			get;
			set;
		}

		public int TitanId
		{
			get;
			set;
		}

		/// <summary>
		/// True if to record new groups for any group value select
		/// </summary>
		public bool PreferGroups
		{
			get
			{
				// Indexes directly, so the key must exist; every constructor seeds it.
				return flags[PreferGroupsId];
			}
			set
			{
				flags[PreferGroupsId] = value;
			}
		}

		/// <summary>
		/// True if to record new palettes for any palette value select
		/// </summary>
		public bool PreferPalettes
		{
			get
			{
				return flags[PreferPalettesId];
			}
			set
			{
				flags[PreferPalettesId] = value;
			}
		}


		/// <summary>
		/// True if to use the palette times for palettes instead of tracking fade times
		/// </summary>
		public bool UsePaletteTimes
		{
			get
			{
				return flags[UsePaletteTimesId];
			}
			set
			{
				flags[UsePaletteTimesId] = value;
			}
		}

		/// <summary>
		/// True if to record new macros for any macro value select
		/// </summary>
		public bool PreferMacros
		{
			get
			{
				return flags[PreferMacrosId];
			}
			set
			{
				flags[PreferMacrosId] = value;
			}
		}

		/// <summary>
		/// True if to allow the quick record when nothing selected...(no looby etc)
		/// </summary>
		public bool AllowQuickRecord
		{
			get
			{
				return flags[AllowQuickRecordId];
			}
			set
			{
				flags[AllowQuickRecordId] = value;
			}
		}

		/// <summary>
		/// Used by Load to check the element name before reading anything.
		/// </summary>
		public string XmlNodeName { get { return XmlName; } }
		public static string XmlName { get { return "keyProfile"; } }
		/// <summary>
		/// A null node is ignored. Missing elements and unparsable values leave the current
		/// settings in place, except palettesUseTimes, which falls back to false.
		/// </summary>
		public void Load(XmlNode node)
		{
			if (node != null)
			{
				// A wrong element name is an error rather than a silent skip.
				if (node.Name != XmlNodeName)
					throw new ApplicationException("Attempt to load a KeyProfile from a node that isn't a keyProfile");

				XmlNode LoadNode;
				LoadNode = (node.SelectSingleNode("@name"));
				// Without a name attribute Legend keeps its previous value, and the check below
				// then decides whether that is acceptable.
				if (LoadNode != null)
					Legend = LoadNode.Value;

				if ((Legend == null) || (Legend == ""))
					throw new ObvolinLoadShowException("Error in Xml, key profile has no name");

				// Load the fixture key actions
				LoadProfiles(node, "fixture", "Fixture");

				// Load the Group key actions
				LoadProfiles(node, "group", "Group");

				// Load the prefer group flag
				LoadNode = (node.SelectSingleNode("perferGroup/text()"));
				if (LoadNode != null)
				{
					bool Result = true;
					// A value that bool.TryParse rejects, such as "yes", leaves the flag
					// unchanged; "True" and "false" both parse.
					if (bool.TryParse(LoadNode.Value, out Result) == true)
						PreferGroups = Result;
				}

				// Load the Palette key actions
				LoadProfile(node, "paletteKey", "Palette", KeyType.Any);

				// Load the prefer palette flag
				LoadNode = (node.SelectSingleNode("perferPalette/text()"));
				if (LoadNode != null)
				{
					bool Result = true;
					if (bool.TryParse(LoadNode.Value, out Result) == true)
						PreferPalettes = Result;
				}

				// Load the palette use palette times
				LoadNode = (node.SelectSingleNode("palettesUseTimes/text()"));
				if (LoadNode != null)
				{
					bool Result = true;
					if (bool.TryParse(LoadNode.Value, out Result) == true)
						UsePaletteTimes = Result;
				}
				else
				{
					// Absence of this element forces false, unlike the other flags, which keep
					// their previous value.
					UsePaletteTimes = false;
				}

				// Load the Macro key actions
				LoadProfileKeyTypeAny(node, "macro", "Macro");

				// Load the prefer macro flag
				LoadNode = (node.SelectSingleNode("perferMacro/text()"));
				if (LoadNode != null)
				{
					bool Result = true;
					if (bool.TryParse(LoadNode.Value, out Result) == true)
						PreferMacros = Result;
				}

				// Load the Cue key actions
				LoadProfiles(node, "cue", "Cue");

				// Load the Chase key actions
				LoadProfiles(node, "chase", "Chase");

				// Load the CueList key actions
				LoadProfiles(node, "cueList", "CueList");

				// Load the Masters key actions
				LoadProfiles(node, "master", "Master");

				// Load the Scaleable key actions
				LoadProfiles(node, "scaleable", "Scaleable");

				// Load the ABMasters key actions
				LoadProfiles(node, "abmaster", "ABMaster");

				// Load the Timeline key actions
				LoadProfiles(node, "timeline", "Timeline");

				// Load the quick records
				LoadNode = (node.SelectSingleNode("quickRecord/text()"));
				if (LoadNode != null)
				{
					bool Result = true;
					if (bool.TryParse(LoadNode.Value, out Result) == true)
						AllowQuickRecord = Result;
				}
			}
		}

		private void LoadProfiles(XmlNode node, string nodePrefix, string handleType)
		{
			// Reads one element per KeyType member, named prefix plus member name; for example
			// "cue" with Swop reads the element "cueSwop".
			foreach (KeyType Value in Enum.GetValues(typeof(KeyType)))
			{
				LoadProfile(node, nodePrefix + Value.ToString(), handleType, Value);
			}
		}

		private void LoadProfileKeyTypeAny(XmlNode node, string nodePrefix, string handleType)
		{
			// Builds the element name the same way as LoadProfiles, but for KeyType.Any only.
			LoadProfile(node, nodePrefix+KeyType.Any.ToString(), handleType, KeyType.Any);
		}

		private void LoadProfile(XmlNode node, string nodeName, string handleType, KeyType keyType)
		{
			{
				XmlNode LoadNode = node.SelectSingleNode(nodeName + "/text()");
				if (LoadNode != null)
				{
					// Enum.IsDefined with a string matches only an exact, case-sensitive member
					// name, so numeric or misspelled text is skipped rather than throwing in
					// Enum.Parse.
					if (Enum.IsDefined(typeof(KeyMode), LoadNode.Value))
					{
						SetKeyAction(handleType, keyType, (KeyMode)Enum.Parse(typeof(KeyMode), LoadNode.Value));
					}
				}
			}
		}

		/// <summary>
		/// Build the ACW entity description for this profile.
		/// </summary>
		/// <returns></returns>
		internal AcwGenericEntity GetAcwDescription()
		{
			var retVal = new AcwGenericEntity();

			// Identity fields are copied first; the key-action and flag properties follow.
			retVal.Id = TitanId;
			retVal.Legend = Legend;
			retVal.IconId = IconId;
			retVal.Halo = Halo;
			retVal.UserNumber = UserNumber;

			// Add the keys
			foreach (var pair in actions)
			{
				// Stores the mode by name as a string; LoadProperty accepts an action only when
				// the value is a string, so this format must stay in step with it.
				retVal.Properties["Action;" + pair.Key.ToString()] = pair.Value.ToString();
			}

			// Add the various other settings
			foreach (var pair in flags)
			{
				// Flags are stored as bool objects, which LoadProperty requires for "Flag"
				// entries.
				retVal.Properties["Flag;"+pair.Key] = pair.Value;
			}

			return retVal;
		}

		public KeyMode GetKeyAction(string handleType, string keyTypeName)
		{
			// A null key type name means no key, giving Disabled instead of an error.
			if (keyTypeName == null)
				return KeyMode.Disabled;
			// Names are parsed case-sensitively; a name that is not a KeyType member throws.
			if (!Enum.TryParse(keyTypeName, out KeyType keyType))
				throw new ArgumentException("Unknown key type");
			return GetKeyAction(handleType, keyType);
		}

		// This returns the action performed by a given key touch, for a given group of handles
		public KeyMode GetKeyAction(string handleType, KeyType keyType)
		{
			var key = new KeyProfileKey(handleType, keyType);
			// An explicit entry wins; otherwise GetDefault supplies a fallback.
			if (actions.TryGetValue(key, out var value))
				return value;
			return GetDefault(handleType, keyType);
		}

		private KeyMode GetDefault (string handleType, KeyType keyType)
		{
			// SelectTouch always maps to its own mode when no explicit entry exists.
			if (keyType == KeyType.SelectTouch)
				return KeyMode.SelectTouch;

			// Any other specific key falls back to this handle type's Any entry. For example, a
			// Palette Flash key finds no entry and resolves to Palette Any, which the constructor
			// set to Select. Recursion ends because the Any lookup, if it finds nothing, reaches
			// the final return.
			if (keyType != KeyType.Any)
				return GetKeyAction(handleType, KeyType.Any);

			return KeyMode.Select;
		}

		// This assigns an action to take place for a key touch, for a given group of handles
		public bool SetKeyAction(string handleType, KeyType keyType, KeyMode keyMode)
		{
			var key = new KeyProfileKey(handleType, keyType);
			// Dirty when the pair is new or the mode differs; the value is written either way.
			var isDirty = !actions.TryGetValue(key, out var value) || value != keyMode;
			actions[key] = keyMode;
			return isDirty;
		}

		public IHandleFaderModeMap GetFaderModeMap(string handleType)
		{
			// GetOrAdd may call the factory more than once under contention, but only one map is
			// stored and returned, so the factory must have no side effects.
			return faderModes.GetOrAdd(handleType, GetDefaultFaderModeMap);
		}

		IHandleFaderModeMap GetDefaultFaderModeMap(string handleType)
		{
			switch (handleType)
			{
				case "Chase":
					// Chase and CueList get fixed maps built from a mode list and a fallback mode;
					// every other handle type gets a first-and-rest map with Level and Nothing.
					return new FixedModeMap(new[] { HandleFaderMode.Level, HandleFaderMode.Crossfade }, HandleFaderMode.Nothing);
				case "CueList":
					return new FixedModeMap(new[] { HandleFaderMode.Level, HandleFaderMode.CueListGlobalSetting }, HandleFaderMode.Nothing);
				default:
					return new FirstAndRestModeMap(HandleFaderMode.Level, HandleFaderMode.Nothing);
			}
		}

		internal void Load(AcwGenericEntity info)
		{
			// Identity fields are overwritten unconditionally, including with empty values from
			// the entity.
			IconId = info.IconId;
			Legend = info.Legend;
			Halo = info.Halo;
			UserNumber = info.UserNumber;
			TitanId = info.Id;

			// Each property goes through LoadProperty, which ignores names and values it does not
			// recognise.
			foreach (var pair in info.Properties)
			{
				LoadProperty(pair.Key, pair.Value);
			}
		}

		public void LoadProperty(string key, object value)
		{
			// Only names with exactly one ';' are used; for example "Flag;preferMacros" splits
			// into "Flag" and "preferMacros".
			var parts = key.Split(';');
			if (parts.Length == 2)
			{
				var valueKey = parts[1];
				switch (parts[0])
				{
					case "Action":
						// Three conditions must hold: the key part must parse, the value must be a
						// string, and the string must parse as a KeyMode; Enum.TryParse also
						// accepts numeric strings. Otherwise the entry is skipped.
						if (KeyProfileKey.TryParse(valueKey, out var profileKey) && value is string stringValue && Enum.TryParse<KeyMode>(stringValue, out var mode))
						{
							actions[profileKey] = mode;
						}
						break;
					case "Flag":
						// Any flag name is accepted, so unknown flags are kept and written back
						// out by GetAcwDescription.
						if (value is bool flag)
							flags[valueKey] = flag;
						break;
				}
			}
		}

		/// <summary>
		/// Set a flag value.
		/// </summary>
		/// <param name="Value"></param>
		/// <param name="Key"></param>
		/// <returns>True if the value was changed.</returns>
		private bool SetFlag(bool Value, string Key)
		{
			// Same change test as SetKeyAction: dirty when the key is new or the value differs.
			var isDirty = !flags.TryGetValue(Key, out var flagValue) || flagValue != Value;
			flags[Key] = Value;
			return isDirty;
		}

		public void SetFlag(bool Value, string Key, IGenericEntityStore Store, AcwTransactionToken token)
		{
			// Writes to the store only on a real change, keyed by this profile's TitanId in the
			// "Profiles" collection under the same property name GetAcwDescription uses.
			if (SetFlag(Value, Key))
			{
				Store.SetProperty(token, "Profiles", TitanId, "Flag;" + Key, Value);
			}
		}

		public IReadOnlyDictionary<KeyProfileKey, KeyMode> Actions
		{
			get
			{
				// Returns the live dictionary behind a read-only interface, so later SetKeyAction
				// or LoadProperty changes show through it.
				return actions;
			}
		}

		public bool TryGetProperty(string key, out object value)
		{
			// Reads only the cached entity, not current state; before Data has been built or
			// assigned it reports nothing found.
			if (data != null)
			{
				return data.Properties.TryGetValue(key, out value);
			}
			value = null;
			return false;
		}

		public AcwGenericEntity CreateAcwEntityDescription()
		{
			// Returns the cached entity when there is one, building it only when none exists.
			return Data;
		}

		public bool IsFactory
		{
			get
			{
				// Same direct indexing as the other flags; the constructor seeds this key.
				return flags[FactoryId];
			}
			set
			{
				flags[FactoryId] = value;
			}
		}

		public void SetKeyAction(string handleType, KeyType keyType, KeyMode keyMode, IGenericEntityStore Store, AcwTransactionToken token)
		{
			// The in-memory table is updated first; the store is written only when the mode
			// actually changed.
			var isDirty = SetKeyAction(handleType, keyType, keyMode);
			if (isDirty)
			{
				var key = new KeyProfileKey(handleType, keyType);
				// The property name and value format match GetAcwDescription, so a reload through
				// LoadProperty gives the same action.
				Store.SetProperty(token, "Profiles", TitanId, "Action;"+key.ToString(), keyMode.ToString());
			}
		}
	}
}
