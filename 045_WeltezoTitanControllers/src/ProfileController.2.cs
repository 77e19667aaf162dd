/*
 * Keeps the desk's key profiles in an id-keyed cache of KeyProfile objects, backed by the Store
 * for user profiles. Built-in factory profiles come from an embedded XML resource, get their ids
 * from the FactoryProfiles enum and are never written to the Store. Menu properties mirror the
 * selected profile's key modes so menus can edit them, and UpdateSelectedProfileFromProperties
 * writes the edits back under one script token. The run, program, current and previous-run profile
 * ids are properties whose setters keep them consistent with each other. The DetermineAction
 * handlers pick the profile that governs a handle and turn its key modes, shadowed handles and
 * prefer flags into an action string.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Acw.Titan;
using System.Linq;
using Weltezo.Acw.Titan.Entities;
using System.Xml;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using System.Collections;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Menus.Providers;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Profiles")]
    public partial class ProfileController : HandleEntityStoreController<KeyProfile, KeyProfileHandle>, ITitanController, ILoadOldUserSettings, IDistributedMenuProperties
    {
        /// <summary>
        ///     The entity name for Key Profiles
        /// </summary>
        public const String ProfileEntityType = "Profiles";

        #region events

        /// <summary>
        /// Raised after UpdateSelectedProfileFromProperties writes a profile, when the current, run
        /// or program profile id changes, and after any Store property change to a profile.
        /// </summary>
        public event EventHandler AnyProfileChanged;

        #endregion

        /// <summary>
        /// The list of handle names that we support setting an action for
        /// </summary>
        private static string[] handleNames = new[] { "Fixture", "Cue", "Chase", "CueList", "Master", "ABMaster" };
                
        /// <summary>
        ///    Create the key profile controller.
        /// </summary>
        public ProfileController(DistributedPropertiesController distributedProperties,HandleController handles):base(ProfileEntityType,handles)
        {
            // The cache must exist before AddDefaultProfile and Reset run, since both add to it or
            // lock on it.
            Profiles = new Dictionary<int, KeyProfile>();
            RegisterInterfaces();
                      
            // A Default profile is added first. If Reset finds the embedded factory resource,
            // LoadProfiles clears the cache and replaces it, and its finally block adds Default
            // back only if nothing was loaded. Without the resource, Default is the only profile.
            AddDefaultProfile();
            Reset();
            ((ILoadOldUserSettings) this).RegisterOldUserSettingsClient(distributedProperties);
            
        }

        private void AddDefaultProfile()
        {
            // AddProfile checks the name, so this throws if a profile called Default already
            // exists, for example when the cache was not emptied before a second call.
            AddProfile("Default");
            // The CurrentProfileId property coerces 0 to the Program factory id, so this makes
            // Program current rather than id 0.
            CurrentProfileId = 0;
        }

        #region MenuPropertyProvider Members

        /// <summary>
        /// Registers the controller itself, then one key-mode property for each pairing of a name
        /// in handleNames with a KeyType value. An s is appended to the handle name, so Cue with
        /// Flash becomes Profiles.Cues.FlashMode. SetPropertiesForProfile and
        /// UpdateSelectedProfileFromProperties build the same names, so the format has to match in
        /// all three places.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Profiles.Controller", this);
            Provider.RegisterProvider(this);
            foreach (var handleName in handleNames)
            {
                foreach (KeyType keyType in Enum.GetValues(typeof(KeyType)))
                {
                    Provider.RegisterProperty(string.Format("Profiles.{0}s.{1}Mode", handleName, keyType));
                }
            }
        }

        /// <summary>
        /// Clears the name being edited, points the selection back at the current profile and
        /// copies that profile's settings into the menu properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            EditProfileName = string.Empty;
            SelectedProfileId = CurrentProfileId;
            SetPropertiesForSelectedProfile();
        }

        #endregion

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            if (Store != null)
            {
                // Every stored profile entity is loaded into the cache or refreshes an entry
                // already there, so the cache matches the show being opened.
                List<AcwGenericEntity> info = Store.GetItemsInformation(ProfileEntityType);

                foreach (AcwGenericEntity entity in info)
                {
                    LoadOrUpdateProfile(entity);
                }
            }

            //force all handles to be loaded
            SynchroniseHandlesWithTitan(null);
        }

        /// <summary>
        /// Builds fresh handles for the Run, Program and Theatre factory profiles and stores them
        /// by enum id. These profiles have no Store entity for the base class to find, so their
        /// handles are made here. Each call replaces the earlier handles for those ids.
        /// </summary>
        public override void SynchroniseHandlesWithTitan(Type handleType)
        {
            var id = GetFactoryProfileId("Run");
            var handle = CreateHandle(id);
            handle.Controller = handleController;
            factoryProfileHandles[id] = handle;
            id = GetFactoryProfileId("Program");
            handle = CreateHandle(id);
            handle.Controller = handleController;
            factoryProfileHandles[id] = handle;
            id = GetFactoryProfileId("Theatre");
            handle = CreateHandle(id);
            handle.Controller = handleController;
            factoryProfileHandles[id] = handle;

            // The base call handles the Store-backed user profiles. The argument null is passed
            // through unchanged, and InitialiseShow uses it to force every handle to load.
            base.SynchroniseHandlesWithTitan(handleType);
        }

        #region key mode properties

        /// <summary>
        /// The Group, Palette and Macro properties below mirror the KeyType.Any entries and prefer
        /// flags of the profile shown in the menus. They start Disabled or false until
        /// SetPropertiesForProfile fills them.
        /// </summary>
        [MenuProperty("Group.KeyMode", false)] private readonly MenuProperty<KeyMode> groupKeyMode = new MenuProperty<KeyMode>(KeyMode.Disabled);

        public KeyMode GroupKeyMode
        {
            get { return groupKeyMode.Value; }
            set { groupKeyMode.Value = value; }
        }

        [MenuProperty("Group.Prefer", false)] private readonly MenuProperty<bool> preferGroups = new MenuProperty<bool>(false);

        public bool PreferGroups
        {
            get { return preferGroups.Value; }
            set { preferGroups.Value = value; }
        }

        [MenuProperty("Palette.KeyMode", false)] private readonly MenuProperty<KeyMode> paletteKeyMode = new MenuProperty<KeyMode>(KeyMode.Disabled);

        public KeyMode PaletteKeyMode
        {
            get { return paletteKeyMode.Value; }
            set { paletteKeyMode.Value = value; }
        }

        [MenuProperty("Palette.Prefer", false)] private readonly MenuProperty<bool> preferPalettes = new MenuProperty<bool>(false);

        public bool PreferPalettes
        {
            get { return preferPalettes.Value; }
            set { preferPalettes.Value = value; }
        }

        [MenuProperty("Palette.UsePaletteTimes", false)] private readonly MenuProperty<bool> usePaletteTimes = new MenuProperty<bool>(false);

        public bool UsePaletteTimes
        {
            get { return usePaletteTimes.Value; }
            set { usePaletteTimes.Value = value; }
        }

        [MenuProperty("Macro.KeyMode", false)] private readonly MenuProperty<KeyMode> macroKeyMode = new MenuProperty<KeyMode>(KeyMode.Disabled);

        public KeyMode MacroKeyMode
        {
            get { return macroKeyMode.Value; }
            set { macroKeyMode.Value = value; }
        }

        [MenuProperty("Macro.Prefer", false)] private readonly MenuProperty<bool> preferMacros = new MenuProperty<bool>(false);

        public bool PreferMacros
        {
            get { return preferMacros.Value; }
            set { preferMacros.Value = value; }
        }

        /// <summary>
        /// Mirrors the profile's AllowQuickRecord flag. EmptyKeyAction checks that flag to decide
        /// whether an empty palette-type key records.
        /// </summary>
        [MenuProperty("QuickRecord", false)] private readonly MenuProperty<bool> quickRecord = new MenuProperty<bool>(false);

        public bool QuickRecord
        {
            get { return quickRecord.Value; }
            set { quickRecord.Value = value; }
        }

        [MenuAction("SetPropertiesForSelectedProfile")]
        public void SetPropertiesForSelectedProfile()
        {
            // If the selected id matches neither the cache nor the Store, nothing is copied and
            // the properties keep their previous values.
            KeyProfile profile = GetProfile(SelectedProfileId);
            if (profile != null) SetPropertiesForProfile(profile);
        }

        private void SetPropertiesForCurrentProfile()
        {
            var profile = GetProfile(CurrentProfileId);
            if (profile != null) SetPropertiesForProfile(profile);
        }

        /// <summary>
        /// Pushes every per-handle key mode, then the Group, Palette and Macro modes and the prefer
        /// and quick-record flags, into the menu properties. UpdateSelectedProfileFromProperties
        /// reads the same properties back.
        /// </summary>
        private void SetPropertiesForProfile(KeyProfile profile)
        {
            foreach (var handleName in handleNames)
            {
                foreach (KeyType handleType in Enum.GetValues(typeof(KeyType)))
                {
                    Provider.SetProperty(string.Format("Profiles.{0}s.{1}Mode", handleName, handleType), profile.GetKeyAction(handleName, handleType));
                }
            }
            //for compatibility with titan 9
            GroupKeyMode = profile.GetKeyAction("Group", KeyType.Any);
            PaletteKeyMode = profile.GetKeyAction("Palette", KeyType.Any);
            MacroKeyMode = profile.GetKeyAction("Macro", KeyType.Any);
            PreferGroups = profile.PreferGroups;
            PreferPalettes = profile.PreferPalettes;
            UsePaletteTimes = profile.UsePaletteTimes;
            PreferMacros = profile.PreferMacros;
            QuickRecord = profile.AllowQuickRecord;
        }

        [MenuAction("UpdateSelectedProfileFromProperties", "Modify Key Profile")]
        public void UpdateSelectedProfileFromProperties()
        {
            // The write-back goes to the selected profile, which can differ from the current
            // profile that drives key actions.
            KeyProfile profile = GetProfile(SelectedProfileId);
            if (profile != null)
            {
                // One script token is shared by every SetKeyAction and SetFlag call below, so all
                // the edits go to the Store under the same token.
                AcwTransactionToken token = Session.CreateScriptToken();

                foreach (var handleName in handleNames)
                {
                    foreach (KeyType handleType in Enum.GetValues(typeof(KeyType)))
                    {
                        // Each registered property holds a KeyMode, so the cast fails if something
                        // else has been stored under one of these names.
                        profile.SetKeyAction(handleName, handleType, (KeyMode)Provider.GetPropertyValue(string.Format("Profiles.{0}s.{1}Mode", handleName, handleType)), Store, token);
                    }
                }
                profile.SetKeyAction("Group", KeyType.Any, GroupKeyMode, Store, token);
                profile.SetFlag(PreferGroups, "preferGroups", Store, token);
                profile.SetKeyAction("Palette", KeyType.Any, PaletteKeyMode, Store, token);
                profile.SetFlag(PreferPalettes, "preferPalettes", Store, token);
                profile.SetFlag(UsePaletteTimes, "usePaletteTimes", Store, token);
                profile.SetKeyAction("Macro", KeyType.Any, MacroKeyMode, Store, token);
                profile.SetFlag(PreferMacros, "preferMacros", Store, token);
                profile.SetFlag(QuickRecord, "allowQuickRecord", Store, token);
                // Listeners are notified once after all the settings have been written, not once
                // for each setting.
                OnAnyProfileChanged();
            }
        }

        private void OnAnyProfileChanged()
        {
            if (AnyProfileChanged != null)
            {
                AnyProfileChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region profile management

        /// <summary>
        /// Looks in the cache first, then loads the profile from the Store if the entity exists
        /// there. Returns null when neither has it. The lock covers both the lookup and the load,
        /// so two callers cannot add the same id twice.
        /// </summary>
        private KeyProfile GetProfile(int profileId)
        {
            lock (Profiles)
            {
                KeyProfile profile;

                if (Profiles.TryGetValue(profileId, out profile))
                {
                    return profile;
                }
                else if (Store != null && Store.DoesItemExist(ProfileEntityType, profileId))
                {
                    AcwGenericEntity info = Store.GetItemInformation(ProfileEntityType, profileId);
                    LoadOrUpdateProfile(info);
                    // LoadOrUpdateProfile keys the new entry by the entity's Id, so this lookup
                    // relies on that Id equalling profileId.
                    return Profiles[profileId];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A null entity does nothing. An unknown id gets a new KeyProfile named from the entity's
        /// legend, and in every case the profile is then refreshed from the entity.
        /// </summary>
        private void LoadOrUpdateProfile(AcwGenericEntity info)
        {
            lock (Profiles)
            {
                if (info == null) return;
                KeyProfile profile;
                if (!Profiles.TryGetValue(info.Id, out profile))
                {
                    profile = new KeyProfile(info.Legend) { TitanId = info.Id };
                    Profiles[profile.TitanId] = profile;
                }
                // An entry can sit under one key while holding a different TitanId. It is moved
                // under the entity's id and the mismatch is logged as an error instead of being
                // thrown.
                if (profile.TitanId != info.Id)
                {
                    var oldId = profile.TitanId;
                    var newId = info.Id;
            
                    Profiles.Remove(profile.TitanId);
                    profile.TitanId = info.Id;
                    Profiles[profile.TitanId] = profile;
                    ExceptionManager.LogException(
                        new ApplicationException(string.Format("Had to recover from corrupt key profile id map {0} reassigned to {1}", oldId ,newId)),
                        TraceEventType.Error);
                }
            
                // Load runs for both new and existing profiles, so this method also serves to
                // refresh a profile already in the cache.
                profile.Load(info);
            }
        }

        #region ProfileId

        private string EditProfileName
        {
            get { return editProfileName.Value; }
            set { editProfileName.Value = value; }
        }

        public int SelectedProfileId
        {
            get { return selectedProfileIdProperty.Value; }
            set { selectedProfileIdProperty.Value = value; }
        }

        public string SelectedProfileLegend
        {
            get { return SelectedProfileLegendProperty.Value; }
            set { SelectedProfileLegendProperty.Value = value; }
        }

        [MenuPropertyChanged("SelectedProfileId")]
        protected void SelectedProfileLegendChanged(object sender, EventArgs a)
        {
            // The new value is cast directly to int, so these change handlers expect
            // ActionParameterChangedEventArgs with an int value.
            var changed = a as ActionParameterChangedEventArgs;
            SelectedProfileLegend = GetProfileLegend((int) changed.NewValue);
        }

        #endregion

        #region PreviousRunProfileId

        /// <summary>
        /// Returns the cached or stored profile's legend. An id with no profile gives the enum name
        /// of FactoryProfiles.Global if it equals that value, and an empty string otherwise.
        /// </summary>
        [MenuAction("GetProfileLegend", typeof(Func<int, string>))]
        public string GetProfileLegend(int id)
        {
            KeyProfile p = GetProfile(id);
            if (p != null)
            {
                return p.Legend;
            }
            else if (id == (int) FactoryProfiles.Global)
            {
                return FactoryProfiles.Global.ToString();
            }
            return string.Empty;
        }

        public int PreviousRunProfileId
        {
            get { return previousRunProfileId.Value; }
            // Values that IsRunProfile rejects, the System and Program ids, are dropped without an
            // error, so those two ids are never recorded as the previous run profile.
            set { if (IsRunProfile(value)) previousRunProfileId.Value = value; }
        }

        [MenuPropertyChanged("PreviousRunProfileId")]
        protected void PreviousRunProfileIdChanged(object sender, EventArgs a)
        {
            var changed = a as ActionParameterChangedEventArgs;
            PreviousRunProfileLegend = GetProfileLegend((int) changed.NewValue);
        }

        public string PreviousRunProfileLegend
        {
            get { return preiousRunProfileNameProperty.Value; }
            set { preiousRunProfileNameProperty.Value = value; }
        }

        #endregion

        #region CurrentProfileId

        public Dictionary<int, KeyProfile> Profiles { get; set; }

        private HashSet<int> factoryProfileIds = new HashSet<int>();
        private Dictionary<int,KeyProfileHandle> factoryProfileHandles = new Dictionary<int, KeyProfileHandle>();
        public int CurrentProfileId
        {
            get { return currentProfileIdProperty.Value; }
            set { currentProfileIdProperty.Value = value; }
        }

        [MenuPropertyChangedAttribute("CurrentProfileId")]
        protected void CurrentProfileIdChanged(object sender, EventArgs a)
        {
            // A change of the current profile updates its legend, reloads the menu properties from
            // it and notifies listeners, so the menus follow whichever profile is now active.
            var changed = a as ActionParameterChangedEventArgs;
            CurrentProfileLegend = GetProfileLegend((int) changed.NewValue);
            SetPropertiesForCurrentProfile();
            OnAnyProfileChanged();
        }

        public string CurrentProfileLegend
        {
            get { return currentProfileLegendProperty.Value; }
            set { currentProfileLegendProperty.Value = value; }
        }

        /// <summary>
        /// Null if the current id has no cached or stored profile. Callers such as the
        /// DetermineAction handlers get this value as their fallback.
        /// </summary>
        public KeyProfile CurrentProfile
        {
            get { return GetProfile(CurrentProfileId); }
        }

        #endregion

        #region RunModeProfileId

        /// <summary>
        /// Ignores a value that is unchanged or not in the cache. If the current profile was
        /// following run mode, it follows the new run profile. For example, with run = 5 and
        /// current = 5, setting 7 gives current 7, previous run 5 and run 7.
        /// </summary>
        public int RunModeProfileId
        {
            get { return runModeProfileId.Value; }
            set
            {
                if (runModeProfileId.Value != value)
                {
                    if (Profiles.ContainsKey(value))
                    {
                        if (CurrentProfileId == runModeProfileId.Value)
                        {
                            CurrentProfileId = value;
                        }
                        // The old run id is recorded before it is overwritten. The
                        // PreviousRunProfileId setter drops it if it is the System or Program id.
                        PreviousRunProfileId = runModeProfileId.Value;
                        runModeProfileId.Value = value;
                    }
                }
            }
        }

        [MenuPropertyChangedAttribute("RunModeProfileId")]
        protected void RunModeProfileIdChanged(object sender, EventArgs a)
        {
            OnAnyProfileChanged();
        }

        #endregion

        #region ProgramModeProfileId

        /// <summary>
        /// Same rules as RunModeProfileId, except that no previous program profile is recorded.
        /// </summary>
        public int ProgramModeProfileId
        {
            get { return programModeProfileId.Value; }
            set
            {
                if (programModeProfileId.Value != value)
                {
                    if (Profiles.ContainsKey(value))
                    {
                        if (CurrentProfileId == programModeProfileId.Value)
                        {
                            CurrentProfileId = value;
                        }
                        programModeProfileId.Value = value;
                    }
                }
            }
        }

        [MenuPropertyChangedAttribute("ProgramModeProfileId")]
        protected void ProgramModeProfileIdChanged(object sender, EventArgs a)
        {
            OnAnyProfileChanged();
        }

        #endregion

        /// <summary>
        /// Each flag set to false removes one class of id: System, Program, or any id in
        /// factoryProfileIds. The items come out in the dictionary's enumeration order, and each
        /// carries its id as its Tag.
        /// </summary>
        private List<MenuItem> ProfileList(bool includeFactory, bool includeSystem, bool includeProgram)
        {
            List<MenuItem> results = new List<MenuItem>(Profiles.Count);
            foreach (int id in Profiles.Keys)
            {
                if (includeSystem || !IsSystemProfile(id))
                {
                    if (includeProgram || !IsProgramProfile(id))
                    {
                        if (includeFactory || !IsFactoryProfile(id))
                        {
                            results.Add(new MenuItem(id.ToString(), Profiles[id].Legend, Profiles[id].Legend) { Tag = id });
                        }
                    }
                }
            }
            return results;
        }

        [MenuAction("ProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProfileList()
        {
            return ProfileList(true, true, true);
        }

        [MenuAction("NonFactoryProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> NonFactoryProfileList()
        {
            // Leaves out System, Program and all other factory profiles, leaving only user-created
            // ones, apart from a Default that was not built as factory.
            return ProfileList(false, false, false);
        }

        [MenuAction("NonSystemProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> NonSystemProfileList()
        {
            // Leaves out only the System profile.
            return ProfileList(true, false, true);
        }

        public delegate List<MenuItem> MenuItemsHandleHandler(Handle handle);

        [MenuAction("NonSystemProfileListWithHandleInfo", typeof(MenuItemsHandleHandler))]
        public List<MenuItem> NonSystemProfileListWithHandleInfo(Handle handleType)
        {
            List<MenuItem> results = new List<MenuItem>(Profiles.Count);
            foreach (int id in Profiles.Keys)
            {
                if (!IsSystemProfile(id))
                {
                    KeyProfile p = Profiles[id];
                    string legend = p.Legend;
                    // The description is the legend followed by the Flash, Swop and Touch actions
                    // for the given handle's name, each in brackets on its own line.
                    var description = legend + string.Format("\n[{0}]\n[{1}]\n[{2}]", 
                        p.GetKeyAction(handleType.HandleName, KeyType.Flash).GetDescription(), 
                        p.GetKeyAction(handleType.HandleName, KeyType.Swop).GetDescription(), 
                        p.GetKeyAction(handleType.HandleName, KeyType.Touch).GetDescription());
                    results.Add(new MenuItem(id.ToString(), legend, description) { Tag = id });
                }
            }
            return results;
        }

        [MenuAction("ProfileListFullInfo", typeof(MenuItemsHandleHandler))]
        public List<MenuItem> ProfileListFullInfo(Handle handleType)
        {
            List<MenuItem> results = new List<MenuItem>(Profiles.Count);
            // Items are grouped into rows of five for layout. Items one to five get row2, six to
            // ten get row3, and so on, because the counter wraps once it passes 4.
            int row =2;
            int count = 0;
            foreach (int id in Profiles.Keys)
            {
                if (!IsSystemProfile(id))
                {
                    KeyProfile p = Profiles[id];
                    MenuItem profileHeader = new MenuItem(id.ToString(), p.Legend, p.Legend);
                    profileHeader.Tag = id;
                    // The Grey, Blue and Touch labels show the Flash, Swop and Touch key types in
                    // that order.
                    string description = string.Format("Grey - [{0}]\nBlue - [{1}]\nTouch - [{2}]", 
                                                       p.GetKeyAction(handleType.HandleName, KeyType.Flash).GetDescription(), 
                                                       p.GetKeyAction(handleType.HandleName, KeyType.Swop).GetDescription(), 
                                                       p.GetKeyAction(handleType.HandleName, KeyType.Touch).GetDescription());
                    profileHeader.AddPage("view",new  MenuCaptionPage(new MenuCaption(description){ParentCaption = p.Legend},id.ToString()));
                    profileHeader.Page = "view";
                    profileHeader.DisplayStyle = DisplayStyles.Title;
                    profileHeader.GroupId = string.Format("row{0}", row);
                    results.Add(profileHeader);
                    count++;
                    if (count>4)
                    {
                        count=0;
                        row++;
                    }
                }
            }
            return results;
        }
        

        [MenuAction("RunProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> RunProfileList()
        {
            // Leaves out System and Program but keeps the other factory profiles, matching what
            // PreviousRunProfileId accepts.
            return ProfileList(true, false, false);
        }

        #region ProgramProfileControl

        [MenuAction("ProgramProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProgramProfileList()
        {
            List<MenuItem> results = new List<MenuItem>(Profiles.Count);
            foreach (int id in Profiles.Keys)
            {
                // Leaves out System and Theatre, so this list keeps the Program and Run factory
                // profiles.
                if (!IsSystemProfile(id) && id != (int) FactoryProfiles.Theatre)
                {
                    results.Add(new MenuItem(id.ToString(), Profiles[id].Legend, Profiles[id].Legend) { Tag = id });
                }
            }
            return results;
        }

        #endregion

        #endregion

        #region UI for name/key settings

        [MenuAction("ClearEditProfileName")]
        public void ClearEditProfileName()
        {
            EditProfileName = "";
        }

        [MenuAction("SuggestNewProfileName", typeof(StringHandler))]
        public void SuggestNewProfileName(string propertyId)
        {
            string suggestedName;
            int index = 0;
            // Tries User 1, User 2 and so on until no legend matches exactly. If User 1 and User 2
            // exist, User 3 is suggested and written to the property named by propertyId.
            do
            {
                index++;
                suggestedName = string.Format("User {0}", index);
            } while (Profiles.Any(p => p.Value.Legend == suggestedName));

            Provider.SetProperty(propertyId, suggestedName);
        }

        [MenuAction("CheckNewProfileName", typeof(StringHandler))]
        public void CheckNewProfileName(string name)
        {
            // Throws the menu error type so the message is shown to the user; a blank or
            // whitespace-only name is refused.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ObvolinMenuErrorReportException("You must give the profile a name");
            }
            // The comparison ignores case, so Theatre and theatre count as the same name.
            if (Profiles.Any(p => string.Equals(p.Value.Legend, name, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new ObvolinMenuErrorReportException("The supplied profile name already exists; you must enter a unique name");
            }
        }

        /// <summary>
        /// Turns the exceptions from CheckNewProfileName into a bool; any exception counts as
        /// invalid.
        /// </summary>
        public bool IsNewProfileNameValid(string name)
        {
            try
            {
                CheckNewProfileName(name);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #region profile modifiers

        [MenuAction("AddProfile", "Add Key Profile")]
        public void AddProfile(string name)
        {
            CheckNewProfileName(name);
            KeyProfile profile = null;
            // A name that parses as a FactoryProfiles member becomes a factory profile with the
            // enum's id and no Store entity. Any other name gets a new Store entity.
            if (IsFactoryProfile(name))
            {
                profile = new KeyProfile(name) { IsFactory = true };
            }
            else
            {
                profile = new KeyProfile(name);
            }
            AddProfile(profile);
            // The new profile is selected at once, so the menus show its settings for editing.
            SelectProfile(profile.TitanId);
        }

        private void AddProfile(KeyProfile newProfile)
        {
            lock (Profiles)
            {
                // A factory profile takes the id of its enum member and is recorded in
                // factoryProfileIds, which marks it as not editable, not deletable and without
                // Store-side info.
                if (newProfile.IsFactory)
                {
                    newProfile.TitanId = GetFactoryProfileId(newProfile.Legend);
                    factoryProfileIds.Add(newProfile.TitanId);
                }
                else
                {
                    // A user profile is written to the Store first, and the id the Store returns
                    // becomes both its TitanId and the Id on its data.
                    int newId = AddToStoreEntity(Session.CreateToken(), newProfile);
                    newProfile.TitanId = newId;
                    newProfile.Data.Id = newId;
                }

                // Dictionary.Add throws if the id is already cached, for example when the same
                // factory profile is added twice.
                Profiles.Add(newProfile.TitanId, newProfile);
            }
        }

        [MenuAction("CopyProfile", "Copy Key Profile")]
        public int CopyProfile(int srcProfileId, string newProfileName)
        {
            CheckNewProfileName(newProfileName);
            KeyProfile srcProfile;
            // Only the cache is searched for the source, with no fallback to the Store as in
            // GetProfile.
            if (!Profiles.TryGetValue(srcProfileId, out srcProfile))
            {
                throw new ObvolinMenuErrorReportException("The source profile doesn't exist");
            }

            KeyProfile newProfile = new KeyProfile(newProfileName, srcProfile);

            AddProfile(newProfile);
            SelectProfile(newProfile.TitanId);
            return newProfile.TitanId;
        }

        [MenuAction("SelectRunModeProfile", typeof(IntHandler))]
        public void SelectRunProfile(int id)
        {
            if (Profiles.ContainsKey(id))
            {
                RunModeProfileId = id;
                return;
            }
            // The menu action expects an id that exists, so an unknown id is reported as an expert
            // panel error rather than ignored the way the property setter would.
            throw new ObvolinExpertPanelException("Attempt to select run profile with id " + id + " which does not exist");
        }

        [MenuAction("SelectProgramModeProfile", "Set Key Profile")]
        public void SelectProgramProfile(int id)
        {
            if (Profiles.ContainsKey(id))
            {
                ProgramModeProfileId = id;
                return;
            }
            throw new ObvolinExpertPanelException("Attempt to select program profile with id " + id + " which does not exist");
        }

        [MenuAction("SelectProfile", "Select Key Profile")]
        public void SelectProfile(int id)
        {
            // Selecting also loads the profile's legend into the edit name, ready for a rename.
            if (Profiles.ContainsKey(id))
            {
                SelectedProfileId = id;
                EditProfileName = Profiles[id].Legend;
                return;
            }
            throw new ObvolinExpertPanelException("Attempt to select profile with id " + id + " which does not exist");
        }

        [MenuAction("RenameProfile", "Rename Key Profile")]
        public void RenameProfile(int profileId, string newName)
        {
            if (!Profiles.ContainsKey(profileId))
            {
                throw new ObvolinExpertPanelException("Attempt to rename profile with unknown id " + profileId);
            }

            // Factory profiles cannot be renamed, and unlike AddProfile an empty new name is not
            // checked for here.
            if (IsFactoryProfile(profileId))
            {
                throw new ObvolinMenuErrorReportException("You cannot rename the built-in profile " + Profiles[profileId].Legend);
            }
            // The profile being renamed is part of this check, so renaming it to its own name in
            // different case is refused too.
            if (Profiles.Any(p => string.Equals(p.Value.Legend, newName, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new ObvolinMenuErrorReportException("A profile called " + newName + " already exists. Please enter a unique name");
            }

            lock (Profiles)
            {
                // The cache is updated before the Store, both under the lock.
                Profiles[profileId].Legend = newName;
                Store.SetLegend(Session.CreateToken(), ProfileEntityType, profileId, newName);
            }
        }

        [MenuAction("DeleteProfile", "Delete Key Profile")]
        public void DeleteProfile(int profileId)
        {
            if (!Profiles.ContainsKey(profileId))
            {
                throw new ObvolinExpertPanelException("Attempt to delete a profile with unknown id " + profileId);
            }

            if (IsFactoryProfile(profileId))
            {
                throw new ObvolinMenuErrorReportException("You cannot delete the built-in profile " + Profiles[profileId].Legend);
            }

            //fix up the references to any profile to be deleted
            if (RunModeProfileId == profileId) RunModeProfileId = (int)FactoryProfiles.Run;
            // The run and program setters ignore ids that are not cached, so these fallbacks only
            // apply when the matching factory profile is loaded.
            if (ProgramModeProfileId == profileId) ProgramModeProfileId = (int)FactoryProfiles.Program;
            if (PreviousRunProfileId == profileId) PreviousRunProfileId = (int)FactoryProfiles.Theatre;
            // System is the fallback for the current profile. Under System, GetProfileForHandle
            // gives only handles marked AllowInSystem a profile of their own.
            if (CurrentProfileId == profileId) CurrentProfileId = (int)FactoryProfiles.System;

            Store.DeleteEntity(Session.CreateToken(), ProfileEntityType, profileId);
            // Dictionary.Remove returns false instead of throwing if the entry is already gone.
            Profiles.Remove(profileId);
        }

        /// <summary>
        /// True only for ids added through the factory path of AddProfile(KeyProfile), so a cached
        /// profile loaded from the Store never counts as factory.
        /// </summary>
        private bool IsFactoryProfile(int profileId)
        {
            return factoryProfileIds.Contains(profileId);
        }

        private int GetFactoryProfileId(string name)
        {
            // Enum.Parse matches case-sensitively and throws ArgumentException if the name is not
            // a FactoryProfiles member.
            FactoryProfiles profile = (FactoryProfiles)Enum.Parse(typeof (FactoryProfiles), name);
            return (int) profile;
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings such as "5", so a name made only of digits
        /// is excluded and does not count as factory.
        /// </summary>
        private static bool IsFactoryProfile(string name)
        {
            FactoryProfiles temp;
            // This overload of Enum.TryParse is case-sensitive, so theatre in lower case is an
            // ordinary user name.
            return Enum.TryParse(name, out temp) && !name.All(char.IsDigit);
        }

        [MenuAction("IsProfileEditable", typeof(Func<int, bool>))]
        public bool IsProfileEditable(int profileId)
        {
            return !IsFactoryProfile(profileId);
        }

        private static bool IsSystemProfile(int id)
        {
            return id == 
                (int)FactoryProfiles.System;
        }

        public static bool IsProgramProfile(int id)
        {
            return id == (int)FactoryProfiles.Program;
        }

        /// <summary>
        /// Anything other than System or Program counts, including Theatre, Run, user profiles and
        /// ids with no profile at all.
        /// </summary>
        private static bool IsRunProfile(int id)
        {
            return !IsSystemProfile(id) && !IsProgramProfile(id);
        }

        #endregion

        #region profile selection

        /// <summary>
        /// With no handle, or when the handle names no profile, the current profile is used. In
        /// System mode a handle gets its own profile, or failing that the program-mode profile,
        /// only when AllowInSystem is set; any other handle falls back to the current profile,
        /// which is System itself.
        /// </summary>
        public KeyProfile GetProfileForHandle(Handle handle)
        {
            KeyProfile result = null;
            
            if (handle != null)
            {
                if (CurrentProfileId != (int) FactoryProfiles.System)
                {
                    result = GetProfileForHandle(handle.ProfileId);
                }
                else
                {
                    if (handle.AllowInSystem)
                    {
                        result = GetProfileForHandle(handle.ProfileId) ?? GetProfile(ProgramModeProfileId);
                    }
                }
            }
            return result ?? CurrentProfile;
        }

        private KeyProfile GetProfileForHandle(string profileIdentifier)
        {
            int profileId;
            // A numeric identifier is treated as an id, so a profile whose legend is all digits
            // can never be found by name.
            if (int.TryParse(profileIdentifier, out profileId))
            {
                return GetProfile(profileId);
            }
            // Legends are matched exactly, including case; null comes back when nothing matches.
            return Profiles.Values.FirstOrDefault(p => p.Legend == profileIdentifier);
        }

        public int GetDeskModeProfile(DeskMode mode)
        {
            FactoryProfiles profile;
            // Relies on each DeskMode member having a FactoryProfiles member of the same name, so
            // Run maps to the Run profile id. Any other mode throws.
            if (Enum.TryParse(mode.ToString(), out profile))
            {
                return (int) profile;
            }
            throw new ArgumentOutOfRangeException("mode", mode, "Can't find profile for desk mode");
        }

        #endregion

        private string GetKeyAction(KeyProfile currentProfile, string handleType, string keyTypeName)
        {
            // A null profile gives Disabled, so callers with no profile still get a valid action
            // string.
            if (currentProfile == null)
            {
                return KeyMode.Disabled.ToString();
            }
            return currentProfile.GetKeyAction(handleType, keyTypeName).ToString();
        }

        #region Key control semantics

        public delegate string KeyActionHandler(Handle handle, Handle shadowedHandle, string keyType);

        /// <summary>
        /// For an empty key, a shadowed fixture, memory, chase or cue list takes over, and its
        /// result comes back as the handle name, a dot and the action. The first matching type
        /// wins.
        /// </summary>
        [MenuAction("DetermineAction.Empty", typeof(KeyActionHandler))]
        public string EmptyKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            if (shadowedHandle is FixtureHandle)
            {
                return shadowedHandle.HandleName + "." + FixtureKeyAction(shadowedHandle, null, keyType);
            }
            if (shadowedHandle is MemoryHandle)
            {
                return shadowedHandle.HandleName + "." + CueKeyAction(shadowedHandle, null, keyType);
            }
            if (shadowedHandle is ChaseHandle)
            {
                return shadowedHandle.HandleName + "." + ChaseKeyAction(shadowedHandle, null, keyType);
            }
            if (shadowedHandle is CueListHandle)
            {
                return shadowedHandle.HandleName + "." + CueListKeyAction(shadowedHandle, null, keyType);
            }
            // Without a usable shadow, a key in the Fixtures group always returns its group.
            // Palette-type groups return their group only when the handle's profile allows quick
            // record, and anything else gives Disabled.
            if (handle != null)
            {
                switch (handle.Group)
                {
                    case "Fixtures":
                        return handle.Group;
                    case "Colours":
                    case "Positions":
                    case "Beams":
                    case "Groups":
                    case "Effects":
                    case "Media":
                    case "Workspaces":
                        if(GetProfileForHandle(handle).AllowQuickRecord)
                        {
                            return handle.Group;
                        }
                        break;
                }    
            }
            return "Disabled";
        }

        [MenuAction("DetermineAction.Fixture", typeof(KeyActionHandler))]
        public string FixtureKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "Fixture", keyType);
        }


        [MenuAction("DetermineAction.Group", typeof(KeyActionHandler))]
        public string GroupKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            if (shadowedHandle != null)
            {
                // The shadowed handle's action is used when the profile does not prefer groups, or
                // when the group key is Disabled for this key type. For example, with PreferGroups
                // set and Group set to a non-disabled mode, only a flashed playback or fixture
                // shadow wins.
                bool needKeyMode = !profile.PreferGroups || profile.GetKeyAction("Group", keyType) == KeyMode.Disabled;
                string action;
                if (GetShadowedHandleAction(shadowedHandle, profile, needKeyMode, out action))
                {
                    return action;
                }
            }
            return GetKeyAction(profile, "Group", keyType);
        }

        /// <summary>
        /// A flashed playback or fixture always allows the shadow. The action is then looked up in
        /// the shadowed handle's own profile, not in the profile passed in. It always uses the
        /// Flash key type, and only for the four playable handle kinds.
        /// </summary>
        private bool GetShadowedHandleAction(Handle shadowedHandle, KeyProfile currentProfile, bool allowShadow, out string action)
        {
            // For the playbacks and fixtures we don't need to check the prefer setting since it's implied
            if (shadowedHandle is PlaybackHandle)
            {
                allowShadow |= ((PlaybackHandle)shadowedHandle).Flashed;
            }
            else if (shadowedHandle is FixtureHandle)
            {
                allowShadow |= ((FixtureHandle)shadowedHandle).Flashed;
            }
            if (allowShadow)
            {
                currentProfile = GetProfileForHandle(shadowedHandle);
                if (shadowedHandle is FixtureHandle || shadowedHandle is MemoryHandle || shadowedHandle is ChaseHandle || shadowedHandle is CueListHandle)
                {
                    if (currentProfile.GetKeyAction(shadowedHandle.HandleName, KeyType.Flash) != KeyMode.Disabled)
                    {
                        // The result takes the form handle name, dot, mode, matching what
                        // EmptyKeyAction returns, so callers can split it.
                        action = shadowedHandle.HandleName + "." + currentProfile.GetKeyAction(shadowedHandle.HandleName, KeyType.Flash);
                        return true;
                    }
                }
            }
            // An empty string with false means the caller falls back to the key's own mode.
            action = string.Empty;
            return false;
        }


        [MenuAction("DetermineAction.Palette", typeof(KeyActionHandler))]
        public string PaletteKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            if (shadowedHandle != null)
            {
                // Works the same way as GroupKeyAction, using PreferPalettes and the Palette key
                // mode.
                bool needKeyMode = !profile.PreferPalettes || profile.GetKeyAction("Palette", keyType) == KeyMode.Disabled;
                string action;
                if (GetShadowedHandleAction(shadowedHandle, profile, needKeyMode, out action))
                {
                    return action;
                }
            }
            return GetKeyAction(profile, "Palette", keyType);
        }


        public delegate bool BoolHandleHandler(Handle handle);

        public delegate bool TestProfileHandler(string profileId);

        [MenuAction("DetermineAction.Palette.Timed", typeof(BoolHandleHandler))]
        public bool DetermineFirePalettesWithTime(Handle handle)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            // Whether palettes fire with their own times follows the profile that governs this
            // handle.
            return profile.UsePaletteTimes;
        }

        [MenuAction("DetermineAction.Macro", typeof(KeyActionHandler))]
        public string MacroKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            if (shadowedHandle != null)
            {
                // Works the same way as GroupKeyAction, using PreferMacros and the Macro key mode.
                bool needKeyMode = !profile.PreferMacros || profile.GetKeyAction("Macro", keyType) == KeyMode.Disabled;
                string action;
                if (GetShadowedHandleAction(shadowedHandle, profile, needKeyMode, out action))
                {
                    return action;
                }
            }
            return GetKeyAction(profile, "Macro", keyType);
        }

        [MenuAction("DetermineAction.Workspace", typeof(KeyActionHandler))]
        public string WorkspaceKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            // Workspace has no mode setting since it is a special 'transient' handle
            string action;
            // Workspaces have no key-mode setting, so any shadow is allowed. Without one, the key
            // selects.
            if (shadowedHandle != null && GetShadowedHandleAction(shadowedHandle, profile, true, out action))
            {
                return action;
            }
            return KeyMode.Select.ToString();
        }

        [MenuAction("DetermineAction.Cue", typeof(KeyActionHandler))]
        public string CueKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "Cue", keyType);
        }

        [MenuAction("DetermineAction.Chase", typeof(KeyActionHandler))]
        public string ChaseKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "Chase", keyType);
        }

        [MenuAction("DetermineAction.CueList", typeof(KeyActionHandler))]
        public string CueListKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "CueList", keyType);
        }

        [MenuAction("DetermineAction.Master", typeof(KeyActionHandler))]
        public string MasterKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            KeyProfile profile = GetProfileForHandle(handle);
            // The handle's own name picks the key mode, so an ABMaster handle reads ABMaster. A
            // null handle, or one named Scaleable, reads Master.
            var handleGroupName = handle != null && handle.HandleName != "Scaleable"
                ? handle.HandleName
                : "Master";
            return GetKeyAction(profile, handleGroupName, keyType);
        }
        #endregion
        #region LOADING/SAVING

        public override string XmlNodeName
        {
            get { return "profileController"; }
        }
        /// <summary>
        ///     Load a profile from an node
        /// </summary>
        /// <param name="node">the node to load from</param>
        /// <param name="factory">whether to load as a factory setting or user settings</param>
        private void LoadProfiles(XmlNode node, bool factory)
        {
            try
            {
                // Factory loads replace the whole cache. User loads add to what is already there.
                if (factory) Profiles.Clear();
                // Returning here still runs the finally block, so a null node leaves the cache
                // reset to its defaults.
                if (node == null) return;
                // A mismatched node throws, but the finally block still makes sure at least one
                // profile exists and resets the ids.
                if (node.Name != XmlNodeName)
                {
                    throw new ApplicationException("Attempt to load a ProfileController from a node that isn't a ProfileController");
                }

                foreach (XmlNode child in node.SelectNodes(KeyProfile.XmlName))
                {
                    KeyProfile newProfile = new KeyProfile(child) {IsFactory = factory};
                    // User settings whose legend names a factory profile are skipped, so they
                    // cannot add a second copy of a built-in profile. Each user profile that is
                    // kept gets a new Store entity through AddProfile.
                    if (factory || !IsFactoryProfile(newProfile.Legend))
                    {
                        AddProfile(newProfile);
                    }
                }
            }
            finally
            {
                // Whatever happened above, there is at least one profile. Run and program ids go
                // back to their defaults, and current and selected both point at the first cached
                // profile in enumeration order.
                if (Profiles.Count < 1)
                {
                    AddDefaultProfile();
                }
                var key = Profiles.First().Value;
                programModeProfileId.Reset();
                runModeProfileId.Reset();
                CurrentProfileId = key.TitanId;
                SelectedProfileId = key.TitanId;
            }
        }

        public override void Reset()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            // The factory profiles ship as an embedded resource. If it cannot be found, the cache
            // keeps whatever it had and only the properties are refreshed.
            Stream s = a.GetManifestResourceStream("Weltezo.Titan.Controllers.KeyProfiles.FactoryKeyProfiles.xml");
            if (s != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(s);
                XmlNode n = doc.SelectSingleNode(XmlNodeName);
                LoadProfiles(n, true);
                s.Close();
            }
            // RefreshProperties runs after loading so the menu properties show the profile that
            // LoadProfiles made current.
            RefreshProperties();
            base.Reset();
        }


        protected override KeyProfileHandle CreateHandle(int titanId)
        {
            return new KeyProfileHandle(titanId);
        }

        protected override KeyProfileHandle CreateHandle(int titanId, string group, int page, int index)
        {
            return new KeyProfileHandle(titanId, group, page, index);
        }

        public override StateInfo GetInfo(Handle handle)
        {
            KeyProfileHandle kp = handle as KeyProfileHandle;
            // Factory profiles have no Store entity, so their info is built fresh each time around
            // the cached profile. Other handles go through the base class.
            if (kp != null && factoryProfileIds.Contains(kp.TitanId))
            {
                KeyProfile profile = GetProfile(kp.TitanId);
                return new KeyProfileStateInfo(){Info= profile};
            }
            return base.GetInfo(handle);
        }

        public override void RegisterInfoClient(object client, Handle handle)
        {
            KeyProfileHandle kp = handle as KeyProfileHandle;
            // Info clients are registered only for user profile handles. Factory ids, and handles
            // that are not KeyProfileHandles, are ignored.
            if (kp != null && !factoryProfileIds.Contains(kp.TitanId))
            {
                base.RegisterInfoClient(client, handle);
            }
        }
        public override void DeRegisterInfoClient(object client, Handle handle)
        {
            KeyProfileHandle kp = handle as KeyProfileHandle;
            if (kp != null && !factoryProfileIds.Contains(kp.TitanId))
            {
                base.DeRegisterInfoClient(client, handle);
            }
        }

        public IEnumerable<KeyProfileHandle> GetAllProfileHandles()
        {
            List<KeyProfileHandle> handles = new List<KeyProfileHandle>(factoryProfileHandles.Values);
            // Factory handles come first. Cast throws InvalidCastException if the base class holds
            // a handle of another type.
            handles.AddRange(GetAllHandles().Cast<KeyProfileHandle>());
            return handles;
        }

        #endregion

        /// <summary>
        /// Handles for key profiles cannot be deleted, copied or moved through the generic handle
        /// operations; DeleteProfile and CopyProfile are the routes for that.
        /// </summary>
        public override void Delete(AcwTransactionToken token, Handle handle)
        {
            throw new NotSupportedException();
        }

        public override void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            throw new NotSupportedException();
        }

        public override void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotSupportedException();
        }

        public override void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            KeyProfileHandle kp = handle as KeyProfileHandle;
            // Halos are stored only for ids above zero.
            if (kp != null && kp.TitanId > 0)
            {
                Store.SetHalo(token, ProfileEntityType, kp.TitanId, newHalo);
            }
        }

        public override AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            // GetHaloColour reads the halo from the state info, so factory profiles go through the
            // special case in GetInfo.
            KeyProfileStateInfo info = GetInfo(handle) as KeyProfileStateInfo;
            if (info != null && info.Info!= null && info.Info.TitanId > 0)
            {
                return haloView.GetDisplayHalo(info.Info.Halo, AcwColour.Empty);
            }
            return AcwColour.Empty;
        }

        /// <summary>
        /// Key profiles have no user numbers. The read methods return -1, false, Empty or null, and
        /// the write and mapping methods throw NotSupportedException.
        /// </summary>
        public override AcwUserNumber GetUserNumber(Handle handle)
        {
            return (AcwUserNumber)(-1);
        }

        public override bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public override AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }

        public override void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            throw new NotSupportedException();
        }

        public override void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            throw new NotSupportedException();
        }

        public override Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            throw new NotSupportedException();
        }

        public override Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first )
        {
            throw new NotSupportedException();
        }

        public override Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }
        protected override StateInfo CreateInfoItem()
        {
            return new KeyProfileStateInfo();
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                // Fills the info from the Store. The first fill creates a KeyProfile and later
                // fills replace its data, and listeners are notified after each.
                KeyProfileStateInfo playbackStateInfo = (KeyProfileStateInfo)info;
                AcwGenericEntity acwGenericEntity = GetEntityInformationFromStore(id);
                if (playbackStateInfo.Info == null)
                {
                    playbackStateInfo.Info = new KeyProfile(acwGenericEntity);
                }
                else
                {
                    playbackStateInfo.Info.Data = acwGenericEntity;
                }
                playbackStateInfo.OnUpdated();
            }
            catch(FaultException<TitanNotFoundException> ex)
            {
                // The Store reports that the entity is gone, so the info item is treated as
                // deleted. FaultException derives from CommunicationException, so this catch must
                // come before the general one.
                ExceptionManager.LogException(ex, TraceEventType.Information);
                InfoItemDeleted(id);
            }
            catch(CommunicationException ex)
            {
                // Other communication failures are logged as warnings, and the info keeps its
                // previous contents.
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        public void LoadOldUserSettings(XmlNode node)
        {
            // Old settings are loaded as user profiles, so the factory profiles already in the
            // cache stay.
            LoadProfiles(node, false);
        }

        public void SaveUserSettings(XmlWriter writer)
        {
        }

        public ActionProvider GetActionProvider()
        {
            return Provider;
        }

        #region Handle keymode interface
        public Handle SelectedHandle 
        {
            get { return selectedHandle.Value; }
            set { selectedHandle.Value = value; }
        } 

        /// <summary>
        /// An id that is cached is stored on the handle as text. Any other id clears it, and
        /// GetProfileForHandle then falls back to the current profile.
        /// </summary>
        [MenuAction("AssignHandleProfile", "Set handle Key Profile")]
        public void AssignHandleProfile(Handle handle, int profileId)
        {
            if (handle != null)
            {
                if (Profiles.ContainsKey(profileId))
                {
                    handle.ProfileId = profileId.ToString();
                }
                else
                {
                    handle.ProfileId = null;
                }
            }
        }

        [MenuAction("GetHandleProfileId", typeof(Func<Handle, int>))]
        public int GetHandleProfileId(Handle handle)
        {
            // Accepts either a numeric id or a legend stored on the handle, and returns the Global
            // id when neither finds a profile.
            KeyProfile kp = GetProfileForHandle(handle.ProfileId);
            if (kp != null)
            {
                return kp.TitanId;
            }
            return (int)FactoryProfiles.Global;
        }

        #endregion

        #region Item events
        protected override void OnItemCreated(ItemCreatedEventArgs args)
        {
            base.OnItemCreated(args);
            // Loads the new profile into the cache, then asks for its handle.
            GetProfile(args.ItemId);
            GetHandle(args.ItemId);
        }
        protected override void OnItemDeleted(ItemDeletedEventArgs args)
        {
            base.OnItemDeleted(args);
            // The profile and its handle are dropped under the cache lock. The handle, if one
            // exists, is released through the handle controller.
            lock (Profiles)
            {
                Profiles.Remove(args.ItemId);
                var handle = GetHandle(args.ItemId);
                if (handle != null)
                {
                    handleController.ReleaseHandle(null, handle);
                }
            }
        }

        protected override void OnItemPropertyChanged(ItemPropertyChangedEventArgs args)
        {
            base.OnItemPropertyChanged(args);
            // GetProfile loads the profile from the Store if it is not cached yet.
            KeyProfile profile = GetProfile(args.ItemId);
            switch (args.PropertyId)
            {
                case "Legend":
                    // A new legend is copied into every legend property that is currently showing
                    // this profile.
                    profile.Legend = (string)args.NewValue;
                    if (args.ItemId == SelectedProfileId) SelectedProfileLegend = profile.Legend;
                    if (args.ItemId == CurrentProfileId) CurrentProfileLegend = profile.Legend;
                    if (args.ItemId == PreviousRunProfileId) PreviousRunProfileLegend = profile.Legend;
                    break;
                case "IconId":
                    profile.IconId = (int) args.NewValue;
                    break;
                default:
                    // Any other property is passed to the profile to apply itself.
                    profile.LoadProperty(args.PropertyId, args.NewValue);
                    break;
            }
            OnAnyProfileChanged();
        }
        #endregion
    }
}
