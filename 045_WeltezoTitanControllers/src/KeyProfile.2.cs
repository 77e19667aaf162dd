/*
 * Holds a named profile that maps each pair of handle type and key type to the action a key
 * performs, plus a set of named boolean options. A profile starts from built-in defaults in the
 * name constructor and can then be overlaid from an XML node or from a generic entity whose
 * property names carry an "Action;" or "Flag;" prefix. GetKeyAction resolves a key by first
 * looking up the exact pair, then the handle type's Any entry, then Select. The Data property
 * builds and caches an entity snapshot of the profile, while the overloads taking a store and
 * transaction token push only changed entries to the "Profiles" table under TitanId. The nested
 * enums list the subset of KeyMode values offered for each kind of handle, each with a display
 * description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.KeyProfiles;
using Weltezo.Titan.Controllers.Editor.Keys;
using Weltezo.Titan.Controllers.Exceptions;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Defines a group of key actions for run time handles of various types
    /// NB if you add more please make sure any KeyProfile in the factory data model are updated
    /// </summary>
    public class KeyProfile : IAcwGenericEntityWrapper
    {
        //Factory dictionary keys
        public const string FactoryId = "factory";
        /// <summary>
        /// Keys of the flags dictionary used by the boolean option properties below, and the names
        /// after "Flag;" in entity properties.
        /// </summary>
        public const string PreferGroupsId = "preferGroups";
        public const string PreferPalettesId = "preferPalettes";
        public const string UsePaletteTimesId = "usePaletteTimes";
        public const string PreferMacrosId = "preferMacros";
        public const string AllowQuickRecordId = "allowQuickRecord";

        /// <summary>
        /// Cached entity form of this profile, built lazily by the Data getter or replaced through
        /// the Data setter.
        /// </summary>
        private AcwGenericEntity data = null;
        private string legend;
        #region Description of defaults
        /// <summary>
        /// look up the Action for a natural key press
        /// </summary>
        public KeyMode GetKeyAction(string handleType, string keyTypeName)
        {
            // A null key type name means the key does nothing, so no lookup is made.
            if (keyTypeName == null)
                return KeyMode.Disabled;

            KeyType keyType;
            // Enum.TryParse matches names case-sensitively and also accepts numeric strings, so
            // "3" parses even if no member has that value; anything else is rejected with an
            // exception.
            if (!Enum.TryParse<KeyType>(keyTypeName, out keyType))
                throw new ArgumentException("Unknown key type");

            return GetKeyAction(handleType, keyType);
        }

        /// <summary>
        /// look up the Action for a key type, falling back to the default
        /// </summary>
        public KeyMode GetKeyAction(string handleType, KeyType keyType)
        {
            // Lookup needs an exact match on both handle type and key type.
            var keyProfileKey = new KeyProfileKey(handleType, keyType);
            KeyMode ret;
            // A missing entry is not an error; resolution falls through to GetDefault.
            if (!actions.TryGetValue(keyProfileKey, out ret))
                return GetDefault(handleType, keyType);
            return ret;
        }

        /// <summary>
        /// Resolves a key with no stored action. Any key type other than SelectTouch or Any retries
        /// as the handle type's Any entry, and a missing Any entry ends at Select, so the recursion
        /// stops after at most one step. Example: a Fixture profile with no Touch or Any entry
        /// resolves Touch to GetKeyAction(Fixture, Any), finds nothing, and returns Select.
        /// </summary>
        private KeyMode GetDefault(string handleType, KeyType keyType)
        {
            switch (keyType)
            {
                case KeyType.SelectTouch: return KeyMode.SelectTouch;
                case KeyType.Any: return KeyMode.Select;
                default: return GetKeyAction(handleType, KeyType.Any);
            }
        }

        /// <summary>
        /// Store a description of keyboard behaviour, returns true if it changed
        /// </summary>
        public bool SetKeyAction(string handleType, KeyType keyType, KeyMode keyMode)
        {
            // Reports a change when the pair was absent or held a different mode; the store
            // overload uses this to skip writes that change nothing.
            bool changed = false;
            var keyProfileKey = new KeyProfileKey(handleType, keyType);
            KeyMode current;
            changed = !actions.TryGetValue(keyProfileKey, out current) || current != keyMode;
            actions[keyProfileKey] = keyMode;
            return changed;
        }

        /// <summary>
        /// Stored actions keyed by handle type and key type; any pair not present falls back to the
        /// defaults in GetDefault.
        /// </summary>
        Dictionary<KeyProfileKey, KeyMode> actions = new Dictionary<KeyProfileKey, KeyMode>();
        #endregion

        /// <summary>
        /// Named configuration options stored as Flags
        /// </summary>
        Dictionary<string, bool> flags = new Dictionary<string, bool>();

        /// <summary>
        /// Sets the built-in defaults every profile starts from; the other constructors call this
        /// one first and then overlay or replace these values.
        /// </summary>
        public KeyProfile(string name)
        {
            this.legend = name;
            SetKeyAction("Fixture", KeyType.Flash, KeyMode.Flash);
            SetKeyAction("Fixture", KeyType.Black, KeyMode.Latch);

            SetKeyAction("Cue", KeyType.Swop, KeyMode.Swop);
            SetKeyAction("Cue", KeyType.Flash, KeyMode.Flash);
            SetKeyAction("Cue", KeyType.Touch, KeyMode.Latch);
            SetKeyAction("Cue", KeyType.Black, KeyMode.Latch);

            SetKeyAction("Chase", KeyType.Swop, KeyMode.Swop);
            SetKeyAction("Chase", KeyType.Flash, KeyMode.Flash);
            SetKeyAction("Chase", KeyType.Touch, KeyMode.Latch);
            SetKeyAction("Chase", KeyType.Black, KeyMode.TapTempo);

            SetKeyAction("CueList", KeyType.Swop, KeyMode.Swop);
            SetKeyAction("CueList", KeyType.Flash, KeyMode.Flash);
            SetKeyAction("CueList", KeyType.Touch, KeyMode.Latch);
            SetKeyAction("CueList", KeyType.Black, KeyMode.NextStepForward);

            SetKeyAction("Master", KeyType.Swop, KeyMode.TapTempo);
            SetKeyAction("Master", KeyType.Flash, KeyMode.Flash);
            SetKeyAction("Master", KeyType.Touch, KeyMode.Select);
            SetKeyAction("Master", KeyType.Black, KeyMode.NudgeUp);

            SetKeyAction("Scaleable", KeyType.Swop, KeyMode.TapTempo);
            SetKeyAction("Scaleable", KeyType.Flash, KeyMode.Flash);
            SetKeyAction("Scaleable", KeyType.Touch, KeyMode.Select);
            SetKeyAction("Scaleable", KeyType.Black, KeyMode.NudgeUp);
            
            SetKeyAction("ABMaster", KeyType.Swop, KeyMode.EnterExitDiscard);
            SetKeyAction("ABMaster", KeyType.Flash, KeyMode.Commit);
            SetKeyAction("ABMaster", KeyType.Touch, KeyMode.EnterCommitABMode);
            SetKeyAction("ABMaster", KeyType.Black, KeyMode.ExitDiscardABMode);

            // Group, Palette and Macro keys only get an Any entry, so each of their key types
            // resolves to Select through GetDefault.
            SetKeyAction("Group", KeyType.Any, KeyMode.Select);
            SetKeyAction("Palette", KeyType.Any, KeyMode.Select);
            SetKeyAction("Macro", KeyType.Any, KeyMode.Select);

            // Every named flag must be set here, because the flag properties read the dictionary
            // by indexer and would throw for a missing key.
            PreferGroups = true;
            PreferPalettes = true;
            UsePaletteTimes = false;
            PreferMacros = true;

            AllowQuickRecord = false;

            // IsFactory is a flag stored in the same dictionary, so it is copied and serialised
            // along with the options.
            IsFactory = false;
        }

        /// <summary>
        /// Create a copy of a source key profile
        /// </summary>
        public KeyProfile(string name, KeyProfile source)
            : this(name)
        {
            // Both dictionaries are copied rather than shared, so later edits to either profile do
            // not affect the other; the defaults set by this(name) are discarded.
            this.actions = new Dictionary<KeyProfileKey, KeyMode>(source.actions);
            this.flags = new Dictionary<string, bool>(source.flags);
            // A copy is never a factory profile, even when the source is one.
            IsFactory = false;
            // Builds the entity snapshot now, after the copied values are in place.
            data = GetAcwDescription();
        }

        /// <summary>
        /// Starts from the defaults with an empty name, so Load throws unless the node has a
        /// non-empty name attribute.
        /// </summary>
        public KeyProfile(XmlNode node)
            : this(string.Empty)
        {
            // A null node leaves the defaults in place, and the snapshot below then carries an
            // empty legend.
            Load(node);
            data = GetAcwDescription();
        }

        public KeyProfile(AcwGenericEntity entity)
            : this(string.Empty)
        {
            // Assigning through Data runs Load(entity), overlaying the entity's values onto the
            // defaults; a null entity instead clears the identity fields.
            this.Data = entity;
        }

        // implement IAcwGenericEntityWrapper

        public AcwGenericEntity Data
        {
            get
            {
                // The snapshot is built once and cached; later SetKeyAction or SetFlag calls
                // change only the dictionaries and do not rebuild it.
                if (data == null) data = GetAcwDescription();
                return data;
            }
            set
            {
                // Assigning the entity already held does not reload it.
                if (System.Object.ReferenceEquals(data, value))
                    return;
               
                data = value;
                if (data != null)
                {
                    // Loading overlays the entity onto the current state, so actions and flags not
                    // named in its properties keep their present values.
                    Load(data);
                }
                else
                {
                    // Clearing resets only the identity fields; the actions and flags are left as
                    // they were.
                    legend = string.Empty;
                    Halo = AcwColour.Empty;
                    UserNumber = AcwUserNumber.Empty;
                    IconId = 0;
                    TitanId = 0;
                }

            }
        }

        public string Legend
        {
            get { return legend; }
            set
            {
                legend = value;
            }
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
        /// Each option reads and writes the flags dictionary under its constant key.
        /// </summary>
        public bool PreferGroups
        {
            get { return flags[PreferGroupsId]; }
            set { flags[PreferGroupsId] = value; }
        }
        public bool PreferPalettes
        {
            get { return flags[PreferPalettesId]; }
            set { flags[PreferPalettesId] = value; }
        }
        public bool UsePaletteTimes
        {
            get { return flags[UsePaletteTimesId]; }
            set { flags[UsePaletteTimesId] = value; }
        }
        public bool PreferMacros
        {
            get { return flags[PreferMacrosId]; }
            set { flags[PreferMacrosId] = value; }
        }

        public bool AllowQuickRecord
        {
            get { return flags[AllowQuickRecordId]; }
            set { flags[AllowQuickRecordId] = value; }
        }

        #region Xml 

        public string XmlNodeName
        {
            get { return XmlName; }
        }
        /// <summary>
        /// Element name a node must have for Load to accept it.
        /// </summary>
        public static string XmlName
        {
            get { return "keyProfile"; }
        }

        public void Load(XmlNode node)
        {
            if (node == null)
                return;

            // Rejects any element other than keyProfile before reading anything.
            if (node.Name != XmlNodeName)
                throw new System.ApplicationException("Attempt to load a KeyProfile from a node that isn't a keyProfile");

            XmlNode name = node.SelectSingleNode("@name");
            if (name != null)
                Legend = name.Value;

            // A profile must end up named, whether from the attribute or from its existing legend.
            if (Legend == null || Legend == "")
                throw new ObvolinLoadShowException("Error in Xml, key profile has no name");

            LoadProfiles(node, "fixture", "Fixture");
            LoadProfile(node, "groupKey", "Group", KeyType.Any);
            // Each option element is read from its text; text that does not parse as a boolean
            // leaves the option at its current value.
            XmlNode nnodeValue = node.SelectSingleNode("perferGroup/text()");
            if (nnodeValue != null)
            {
                bool valueBool = true;
                if (bool.TryParse(nnodeValue.Value, out valueBool))
                    PreferGroups = valueBool;
            }

            LoadProfile(node, "paletteKey", "Palette", KeyType.Any);
            nnodeValue = node.SelectSingleNode("perferPalette/text()");
            if (nnodeValue != null)
            {
                bool valueBool = true;
                if (bool.TryParse(nnodeValue.Value, out valueBool))
                    PreferPalettes = valueBool;
            }

            // Unlike the other options, a missing palettesUseTimes element resets UsePaletteTimes
            // to false rather than keeping the current value.
            nnodeValue = node.SelectSingleNode("palettesUseTimes/text()");
            if (nnodeValue != null)
            {
                bool valueBool = true;
                if (bool.TryParse(nnodeValue.Value, out valueBool))
                    UsePaletteTimes = valueBool;
            }
            else
                UsePaletteTimes = false;

            LoadProfile(node, "macroKey", "Macro", KeyType.Any);
            nnodeValue = node.SelectSingleNode("perferMacro/text()");
            if (nnodeValue != null)
            {
                bool valueBool = true;
                if (bool.TryParse(nnodeValue.Value, out valueBool))
                    PreferMacros = valueBool;
            }

            LoadProfiles(node, "cue", "Cue");
            LoadProfiles(node, "chase", "Chase");
            LoadProfiles(node, "cueList", "CueList");
            LoadProfiles(node, "cueList", "CueList");
            LoadProfiles(node, "master", "Master");
            LoadProfiles(node, "abmaster", "ABMaster");

            nnodeValue = node.SelectSingleNode("quickRecord/text()");
            if (nnodeValue != null)
            {
                bool valueBool = true;
                if (bool.TryParse(nnodeValue.Value, out valueBool))
                    AllowQuickRecord = valueBool;
            }
        }

        /// <summary>
        /// Reads one element per KeyType member, named by the prefix followed by the member name;
        /// for example, the prefix "cue" with KeyType.Flash reads the element "cueFlash".
        /// </summary>
        private void LoadProfiles(XmlNode node, string nodeName, string handleType)
        {
            foreach (KeyType keyType in Enum.GetValues(typeof(KeyType)))
                LoadProfile(node, nodeName + keyType, handleType, keyType);
        }

        private void LoadProfile(XmlNode node, string nodeName, string handleType, KeyType keyType)
        {
            // Only text that exactly names a KeyMode member is applied; a missing element or
            // unknown text leaves the current action in place.
            XmlNode nnodeValue = node.SelectSingleNode(nodeName + "/text()");
            if (nnodeValue != null && Enum.IsDefined(typeof(KeyMode), nnodeValue.Value))
                SetKeyAction(handleType, keyType, (KeyMode)Enum.Parse(typeof(KeyMode), nnodeValue.Value));
        }
        #endregion

        #region Acw entity conversion functions

        /// <summary>
        /// Builds a new entity from the current identity fields, with one "Action;" property per
        /// stored pair (mode as a string) and one "Flag;" property per flag (value as a boolean),
        /// the format LoadProperty reads back.
        /// </summary>
        internal AcwGenericEntity GetAcwDescription()
        {
            AcwGenericEntity info = new AcwGenericEntity();
            info.Id = TitanId;
            info.Legend = Legend;
            info.IconId = IconId;
            info.Halo = Halo;
            info.UserNumber = UserNumber;
            foreach (var keyValue in actions)
                info.Properties["Action;" + keyValue.Key.ToString()] = keyValue.Value.ToString();
            foreach (var keyValue in flags)
                info.Properties["Flag;" + keyValue.Key.ToString()] = keyValue.Value;
            
            return info;
        }

        /// <summary>
        /// Updates the action locally and writes only a changed value to the store, under the same
        /// property name GetAcwDescription uses.
        /// </summary>
        public void SetKeyAction(string handleType, KeyType keyType, KeyMode keyMode, IGenericEntityStore Store, AcwTransactionToken token)
        {
            if (SetKeyAction(handleType, keyType, keyMode))
            {
                KeyProfileKey keyProfileKey = new KeyProfileKey(handleType, keyType);
                Store.SetProperty(token, "Profiles", TitanId, "Action;" + keyProfileKey.ToString(), keyMode.ToString());
            }
        }

  
        /// <summary>
        /// Stored as a flag, so it is saved and loaded with the other options under the key
        /// "factory".
        /// </summary>
        public bool IsFactory
        {
            get { return flags[FactoryId]; }
            set { flags[FactoryId] = value; }
        }

        /// <summary>
        /// Copies the identity fields and then applies each property in turn; properties
        /// LoadProperty does not recognise are ignored.
        /// </summary>
        internal void Load(AcwGenericEntity info)
        {
            this.IconId = info.IconId;
            this.Legend = info.Legend;
            this.Halo = info.Halo;
            this.UserNumber = info.UserNumber;
            this.TitanId = info.Id;
            foreach (KeyValuePair<string, object> property in info.Properties)
                LoadProperty(property.Key, property.Value);
        }

        public void LoadProperty(string key, object value)
        {
            // The key must split into exactly two parts on ';'; a key with no separator or with
            // more than one is skipped.
            var keyParts = key.Split(';');
            if (keyParts.Length == 2)
            {
                switch (keyParts[0])
                {
                    case "Action":
                        KeyProfileKey loadedKeyProfileKey; 
                        KeyMode loadedKeyMode;
                        // An action is applied only if the key part parses as a KeyProfileKey and
                        // the value is a string naming a KeyMode; otherwise the existing action
                        // stays.
                        if (KeyProfileKey.TryParse(keyParts[1], out loadedKeyProfileKey) &&
                              value is string &&
                              Enum.TryParse((string)value, out loadedKeyMode))
                            actions[loadedKeyProfileKey] = loadedKeyMode;
                        break;

                    case "Flag":
                        // Flag values must already be booleans; any other type is ignored, and any
                        // flag name is accepted, including ones with no property.
                        if (value is bool)
                            flags[keyParts[1]] = (bool)value;
                        break;
                }
            }
        }
        #endregion

        #region Flag accessors
        
        /// <summary>
        /// Set the Flag
        /// </summary>
        private bool SetFlag(bool Value, string Key)
        {
            // Same change test as SetKeyAction: true when the flag was absent or held a different
            // value.
            bool changed = false;
            bool current;
            changed = !flags.TryGetValue(Key, out current) || current != Value;
            flags[Key] = Value;
            return changed;
        }

        /// <summary>
        /// Updates the flag locally and writes only a changed value to the store, under "Flag;"
        /// plus the key.
        /// </summary>
        public void SetFlag(bool Value, string Key, IGenericEntityStore Store, AcwTransactionToken token)
        {
            if (SetFlag(Value, Key))
            {
                Store.SetProperty(token, "Profiles", TitanId,  "Flag;" + Key, Value);
            }
        }

        #endregion

        /// <summary>
        /// Exposes the live dictionary through a read-only interface, so it reflects later changes
        /// to this profile.
        /// </summary>
        public IReadOnlyDictionary<KeyProfileKey, KeyMode> Actions {
            get { return actions; }
        }

        #region Mode enumerations
        /// <summary>
        /// Each nested enum reuses the KeyMode values, so a member casts directly to and from
        /// KeyMode; the Description attributes hold the display text.
        /// </summary>
        public enum ChaseModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Swop")]
            Swop = KeyMode.Swop,
            [System.ComponentModel.Description("Flash")]
            Flash = KeyMode.Flash,
            [System.ComponentModel.Description("Timed Flash")]
            FlashTimed = KeyMode.FlashTimed,
            [System.ComponentModel.Description("Latch")]
            Latch = KeyMode.Latch,
            [System.ComponentModel.Description("Stop")]
            Stop = KeyMode.Stop,
            [System.ComponentModel.Description("Go")]
            Go = KeyMode.Go,
            [System.ComponentModel.Description("Preload")]
            Preload = KeyMode.Preload,
            [System.ComponentModel.Description("Connect")]
            Connect = KeyMode.Connect,
            [System.ComponentModel.Description("Tap Tempo")]
            TapTempo = KeyMode.TapTempo,
            [System.ComponentModel.Description("Release")]
            Release = KeyMode.Release,
            [System.ComponentModel.Description("Select If")]
            SelectIf = KeyMode.SelectIf
        }

        public enum CueListModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Swop")]
            Swop = KeyMode.Swop,
            [System.ComponentModel.Description("Flash")]
            Flash = KeyMode.Flash,
            [System.ComponentModel.Description("Timed Flash")]
            FlashTimed = KeyMode.FlashTimed,
            [System.ComponentModel.Description("Latch")]
            Latch = KeyMode.Latch,
            [System.ComponentModel.Description("Stop")]
            Stop = KeyMode.Stop,
            [System.ComponentModel.Description("Go")]
            Go = KeyMode.Go,
            [System.ComponentModel.Description("Preload")]
            Preload = KeyMode.Preload,
            [System.ComponentModel.Description("Connect")]
            Connect = KeyMode.Connect,
            [System.ComponentModel.Description("Next Step Backwards")]
            NextStepBack = KeyMode.NextStepBack,
            [System.ComponentModel.Description("Next Step Forwards")]
            NextStepForward = KeyMode.NextStepForward,
            [System.ComponentModel.Description("Review")]
            Review = KeyMode.Review,
            [System.ComponentModel.Description("Cut To Live")]
            CutToLive = KeyMode.CutToLive,
            [System.ComponentModel.Description("Record Step")]
            RecordStep = KeyMode.RecordStep,
            [System.ComponentModel.Description("Snap Back")]
            SnapBack = KeyMode.SnapBack,
            [System.ComponentModel.Description("Go Back")]
            GoBack = KeyMode.GoBack,
            [System.ComponentModel.Description("Release")]
            Release = KeyMode.Release,
            [System.ComponentModel.Description("Select If")]
            SelectIf = KeyMode.SelectIf
        }

        public enum CueModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Swop")]
            Swop = KeyMode.Swop,
            [System.ComponentModel.Description("Flash")]
            Flash = KeyMode.Flash,
            [System.ComponentModel.Description("Timed Flash")]
            FlashTimed = KeyMode.FlashTimed,
            [System.ComponentModel.Description("Latch")]
            Latch = KeyMode.Latch,
            [System.ComponentModel.Description("Go")]
            Go = KeyMode.Go,
            [System.ComponentModel.Description("Preload")]
            Preload = KeyMode.Preload,
            [System.ComponentModel.Description("Release")]
            Release = KeyMode.Release,
            [System.ComponentModel.Description("Select If")]
            SelectIf = KeyMode.SelectIf
        }

        public enum FixtureModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Select")]
            Select = KeyMode.Select,
            [System.ComponentModel.Description("Swop")]
            Swop = KeyMode.Swop,
            [System.ComponentModel.Description("Flash")]
            Flash = KeyMode.Flash,
            [System.ComponentModel.Description("Latch")]
            Latch = KeyMode.Latch
        }

        public enum GroupKeyModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Select")]
            Select = KeyMode.Select
        }

        public enum MacroKeyModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Select")]
            Select = KeyMode.Select
        }

        public enum MasterModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Select")]
            Select = KeyMode.Select,
            [System.ComponentModel.Description("Flash")]
            Flash = KeyMode.Flash,
            [System.ComponentModel.Description("DBO")]
            DBO = KeyMode.DBO,
            [System.ComponentModel.Description("Latch")]
            Latch = KeyMode.Latch,
            [System.ComponentModel.Description("Tap Tempo")]
            TapTempo = KeyMode.TapTempo,
            [System.ComponentModel.Description("Nudge Up")]
            NudgeUp = KeyMode.NudgeUp,
            [System.ComponentModel.Description("Nudge Down")]
            NudgeDown = KeyMode.NudgeDown,
            [System.ComponentModel.Description("Exit")]
            ExitDiscardABMode = KeyMode.ExitDiscardABMode,
            [System.ComponentModel.Description("Enter")]
            EnterABMode = KeyMode.EnterABMode,
            [System.ComponentModel.Description("Commit")]
            Commit = KeyMode.Commit,
            [System.ComponentModel.Description("Commit & Exit")]
            CommitExit = KeyMode.CommitExit,
            [System.ComponentModel.Description("Enter/Commit")]
            EnterCommitABMode = KeyMode.EnterCommitABMode,
            [System.ComponentModel.Description("Enter/Exit")]
            EnterExitDiscard = KeyMode.EnterExitDiscard,
            /// <summary>
            /// Shares its value with KeyMode.Preload but is shown under a different description in
            /// the master list.
            /// </summary>
            [System.ComponentModel.Description("Preload Scene Master")]
            PreloadABState = KeyMode.Preload
        }

        public enum PaletteKeyModes
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = KeyMode.Disabled,
            [System.ComponentModel.Description("Select")]
            Select = KeyMode.Select
        }

        #endregion
    }
}
