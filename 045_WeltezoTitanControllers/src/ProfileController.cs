/*
 * Keeps a set of key profiles, each mapping a handle type and key type to a KeyMode plus a few
 * flags, and uses them to decide what a key press on a handle should do. Factory profiles come
 * from an embedded XML resource at construction and on Reset and exist only locally. User profiles
 * are added, renamed and deleted through the entity store and updated from it in
 * OnItemPropertyChanged. Menu properties mirror one profile's settings: SetPropertiesForProfile
 * copies a profile into them and UpdateSelectedProfileFromProperties writes them back. Separate
 * ids track the current, selected, run-mode, program-mode and previous run profiles, and each
 * DetermineAction method first resolves a profile through GetProfileForHandle.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Entities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Menu provider and handle controller for key profiles, registered under the Profiles entity
    /// type.
    /// </summary>
    [MenuProvider(ProfileEntityType)]
    public class ProfileController : EntityStoreBackedController<KeyProfile, KeyProfileHandle, KeyProfileStateInfo>, ITitanController, ILoadOldUserSettings, IDistributedMenuProperties
    {
        /// <summary>
        /// Entity type name used for the menu provider attribute and for store calls such as
        /// SetLegend and DeleteEntity, so both uses must keep the same value.
        /// </summary>
        public const string ProfileEntityType = "Profiles";
        /// <summary>
        /// Handle type names whose per-key-type modes are exposed as menu properties.
        /// RegisterInterfaces, SetPropertiesForProfile and UpdateSelectedProfileFromProperties all
        /// loop over this array with the same name format, so adding a name adds one property per
        /// KeyType value in all three places. Group, Palette and Macro are not listed because they
        /// are handled separately with KeyType.Any.
        /// </summary>
        private static readonly string[] handleNames = new[] { "Fixture", "Cue", "Chase", "CueList", "Master", "ABMaster", "Group", "Timeline" };

        /// <summary>
        /// Read only by DetermineFaderAction. It is assigned after Reset runs in the constructor,
        /// so anything reaching it during construction sees null, which
        /// AdjustFaderModeGivenSettings tolerates.
        /// </summary>
        protected readonly SettingsController SettingsController;

        /// <summary>
        /// Raised by OnAnyProfileChanged after edits to the selected profile, store-side property
        /// changes, and changes to the current, run-mode or program-mode profile id.
        /// </summary>
        public event EventHandler AnyProfileChanged;

        /// <summary>
        /// Order matters. The per-handle property names are registered before any profile exists,
        /// so they already exist when profile values are pushed into them. The default profile is
        /// then added. Reset then clears Entities and reloads the factory profiles when the
        /// embedded resource is found, and re-adds the default only if nothing was loaded.
        /// </summary>
        public ProfileController(DistributedPropertiesController distributedProperties, HandleController handles, SettingsController settings)
            : base(ProfileEntityType, handles)
        {
            RegisterInterfaces();
            AddDefaultProfile();
            Reset();

            this.RegisterOldUserSettingsClient(distributedProperties);
            SettingsController = settings;
        }

        /// <summary>
        /// Adds a profile named Default through the public AddProfile path, so it goes through the
        /// unique-name check and becomes the selected profile. It then sets CurrentProfileId to 0,
        /// which that property's coerce callback turns into -2.
        /// </summary>
        private void AddDefaultProfile()
        {
            AddProfile("Default");
            CurrentProfileId = 0;
        }

        /// <summary>
        /// Registers this controller under Profiles.Controller and as a provider, then creates one
        /// property per handle name and key type. The handle name gets a plural s, so Fixture with
        /// Flash gives Profiles.Fixtures.FlashMode and CueList gives Profiles.CueLists.FlashMode.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Profiles.Controller", this);
            Provider.RegisterProvider(this);

            foreach (var handleName in handleNames)
                foreach (var keyTypeName in Enum.GetValues(typeof(KeyType)).Cast<KeyType>())
                    Provider.RegisterProperty(string.Format("Profiles.{0}s.{1}Mode", handleName, keyTypeName));
        }

        /// <summary>
        /// Resets the menu view: it clears the name being edited, selects the current profile and
        /// copies that profile's settings into the menu properties. Reset calls this as its last
        /// step.
        /// </summary>
        protected override void RefreshProperties()
        {
            EditProfileName = string.Empty;
            SelectedProfileId = CurrentProfileId;
            SetPropertiesForSelectedProfile();
        }

        /// <summary>
        /// Before the base synchronisation, creates handles for the fixed ids -1, -2, -6 and -7 and
        /// wires them to the handle controller. They are stored in factoryProfileHandles, replacing
        /// any earlier handle for the same id, so GetAllProfileHandles can list them ahead of the
        /// store-backed handles.
        /// </summary>
        public override void SynchroniseHandlesWithTitan(Type handleType)
        {
            var defaultHandle = CreateHandle(-1);
            defaultHandle.Controller = handleController;
            factoryProfileHandles[-1] = defaultHandle;
            defaultHandle = CreateHandle(-2);
            defaultHandle.Controller = handleController;
            factoryProfileHandles[-2] = defaultHandle;

            defaultHandle = CreateHandle(-6);
            defaultHandle.Controller = handleController;
            factoryProfileHandles[-6] = defaultHandle;

            defaultHandle = CreateHandle(-7);
            defaultHandle.Controller = handleController;
            factoryProfileHandles[-7] = defaultHandle;

            base.SynchroniseHandlesWithTitan(handleType);
        }

        #region Global keymode properties

        /// <summary>
        /// Global settings that sit outside handleNames. SetPropertiesForProfile fills the key
        /// modes from a profile using KeyType.Any, and UpdateSelectedProfileFromProperties writes
        /// them back under the same handle names.
        /// </summary>
        [MenuProperty("Group.KeyMode")]
        private readonly MenuProperty<KeyMode> groupKeyMode = new MenuProperty<KeyMode>(KeyMode.Disabled);

        public KeyMode GroupKeyMode
        {
            get { return groupKeyMode.Value; }
            set { groupKeyMode.Value = value; }
        }

        /// <summary>
        /// Mirrors the profile flag that GroupKeyAction reads. When it is true, the group's own
        /// action wins over a shadowed handle, unless the group mode for that key is Disabled or
        /// the shadowed handle is flashed.
        /// </summary>
        [MenuProperty("Group.Prefer")]
        private readonly MenuProperty<bool> preferGroups = new MenuProperty<bool>(false);

        public bool PreferGroups
        {
            get { return preferGroups.Value; }
            set { preferGroups.Value = value; }
        }

        [MenuProperty("Palette.KeyMode")]
        private readonly MenuProperty<KeyMode> paletteKeyMode = new MenuProperty<KeyMode>(KeyMode.Disabled);

        public KeyMode PaletteKeyMode
        {
            get { return paletteKeyMode.Value; }
            set { paletteKeyMode.Value = value; }
        }

        /// <summary>
        /// Palette counterpart of PreferGroups, read in the same way by PaletteKeyAction from the
        /// handle's profile.
        /// </summary>
        [MenuProperty("Palette.Prefer")]
        private readonly MenuProperty<bool> preferPalettes = new MenuProperty<bool>(false);

        public bool PreferPalettes
        {
            get { return preferPalettes.Value; }
            set { preferPalettes.Value = value; }
        }

        /// <summary>
        /// DetermineFirePalettesWithTime reads this flag from the handle's resolved profile, not
        /// from this menu property.
        /// </summary>
        [MenuProperty("Palette.UsePaletteTimes")]
        private readonly MenuProperty<bool> usePaletteTimes = new MenuProperty<bool>(false);

        public bool UsePaletteTimes
        {
            get { return usePaletteTimes.Value; }
            set { usePaletteTimes.Value = value; }
        }

        [MenuProperty("Macro.KeyMode")]
        private readonly MenuProperty<KeyMode> macroKeyMode = new MenuProperty<KeyMode>(KeyMode.Disabled);

        public KeyMode MacroKeyMode
        {
            get { return macroKeyMode.Value; }
            set { macroKeyMode.Value = value; }
        }

        /// <summary>
        /// Macro counterpart of PreferGroups, read by MacroKeyAction.
        /// </summary>
        [MenuProperty("Macro.Prefer")]
        private readonly MenuProperty<bool> preferMacros = new MenuProperty<bool>(false);

        public bool PreferMacros
        {
            get { return preferMacros.Value; }
            set { preferMacros.Value = value; }
        }

        /// <summary>
        /// Mirrors the profile's AllowQuickRecord flag, which EmptyKeyAction checks for
        /// palette-like groups.
        /// </summary>
        [MenuProperty("QuickRecord")]
        private readonly MenuProperty<bool> quickRecord = new MenuProperty<bool>(false);

        public bool QuickRecord
        {
            get { return quickRecord.Value; }
            set { quickRecord.Value = value; }
        }

        #endregion

        /// <summary>
        /// Menu action that copies the selected profile's settings into the menu properties. An
        /// unknown SelectedProfileId leaves the properties unchanged.
        /// </summary>
        [MenuAction("SetPropertiesForSelectedProfile")]
        public void SetPropertiesForSelectedProfile()
        {
            var profile = GetProfile(SelectedProfileId);
            if (profile != null)
            {
                SetPropertiesForProfile(profile);
            }
        }

        /// <summary>
        /// Same as the selected-profile version but uses CurrentProfileId, and runs whenever the
        /// current id changes. Both write into the same properties, so whichever runs last decides
        /// what they show.
        /// </summary>
        private void SetPropertiesForCurrentProfile()
        {
            var profile = GetProfile(CurrentProfileId);
            if (profile != null)
            {
                SetPropertiesForProfile(profile);
            }
        }

        /// <summary>
        /// Writes every handleNames by KeyType mode into its Profiles property, then the Group,
        /// Palette and Macro modes (read with KeyType.Any), then the five flags. The property names
        /// must match the format registered in RegisterInterfaces.
        /// </summary>
        private void SetPropertiesForProfile(KeyProfile profile)
        {
            foreach (var handleName in handleNames)
                foreach (var keyType in Enum.GetValues(typeof(KeyType)).Cast<KeyType>())
                    Provider.SetProperty(string.Format("Profiles.{0}s.{1}Mode", handleName, keyType), profile.GetKeyAction(handleName, keyType));

            GroupKeyMode = profile.GetKeyAction("Group", KeyType.Any);
            PaletteKeyMode = profile.GetKeyAction("Palette", KeyType.Any);
            MacroKeyMode = profile.GetKeyAction("Macro", KeyType.Any);
            PreferGroups = profile.PreferGroups;
            PreferPalettes = profile.PreferPalettes;
            UsePaletteTimes = profile.UsePaletteTimes;
            PreferMacros = profile.PreferMacros;
            QuickRecord = profile.AllowQuickRecord;
        }

        /// <summary>
        /// Reverse of SetPropertiesForProfile: each per-handle property is read back, cast to
        /// KeyMode and written into the selected profile through the Store. The global modes and
        /// flags follow. When the selected id has no profile, nothing is written and no event is
        /// raised.
        /// </summary>
        [MenuAction("UpdateSelectedProfileFromProperties", "Modify Key Profile")]
        public void UpdateSelectedProfileFromProperties()
        {
            var profile = GetProfile(SelectedProfileId);
            if (profile != null)
            {
                // One script token is created up front and passed to every SetKeyAction and
                // SetFlag call below.
                var token = Session.CreateScriptToken(null, false);

                foreach (var handleName in handleNames)
                    foreach (var keyType in Enum.GetValues(typeof(KeyType)).Cast<KeyType>())
                        profile.SetKeyAction(handleName, keyType, (KeyMode)Provider.GetPropertyValue(string.Format("Profiles.{0}s.{1}Mode", handleName, keyType)), Store, token);

                profile.SetKeyAction("Group", KeyType.Any, GroupKeyMode, Store, token);
                profile.SetFlag(PreferGroups, "preferGroups", Store, token);
                profile.SetKeyAction("Palette", KeyType.Any, PaletteKeyMode, Store, token);
                profile.SetFlag(PreferPalettes, "preferPalettes", Store, token);
                profile.SetFlag(UsePaletteTimes, "usePaletteTimes", Store, token);
                profile.SetKeyAction("Macro", KeyType.Any, MacroKeyMode, Store, token);
                profile.SetFlag(PreferMacros, "preferMacros", Store, token);
                profile.SetFlag(QuickRecord, "allowQuickRecord", Store, token);

                OnAnyProfileChanged();
            }
        }

        /// <summary>
        /// Thin wrapper over GetItem. Callers here treat a null result as meaning no such profile.
        /// </summary>
        private KeyProfile GetProfile(int profileId)
        {
            return GetItem(profileId);
        }

        /// <summary>
        /// Builds the local profile from store data using only the legend. The remaining fields
        /// come from FillData, which calls KeyProfile.Load.
        /// </summary>
        protected override KeyProfile CreateLocalEntity(AcwGenericEntity info)
        {
            return new KeyProfile(((AcwTitanEntityInformation)info).Legend);
        }

        protected override void FillData(KeyProfile entity, AcwGenericEntity info)
        {
            entity.Load(info);
        }

        #region Selected Profile events and properties

        /// <summary>
        /// Name shown in the edit field. SelectProfile sets it to the chosen profile's legend, and
        /// RefreshProperties and ClearEditProfileName blank it.
        /// </summary>
        [MenuProperty("EditProfileName")]
        private readonly MenuProperty<string> editProfileName = new MenuProperty<string>(string.Empty);

        private string EditProfileName
        {
            get { return editProfileName.Value; }
            set { editProfileName.Value = value; }
        }

        /// <summary>
        /// Profile being viewed and edited in the menus. It is separate from CurrentProfileId,
        /// which is the profile GetProfileForHandle falls back to.
        /// </summary>
        [MenuProperty("SelectedProfileId")]
        private readonly MenuProperty<int> selectedProfileIdProperty = new MenuProperty<int>(0);

        public int SelectedProfileId
        {
            get { return selectedProfileIdProperty.Value; }
            set { selectedProfileIdProperty.Value = value; }
        }

        [MenuProperty("SelectedProfileLegend")]
        private readonly MenuProperty<string> SelectedProfileLegendProperty = new MenuProperty<string>(string.Empty);

        public string SelectedProfileLegend
        {
            get { return SelectedProfileLegendProperty.Value; }
            set { SelectedProfileLegendProperty.Value = value; }
        }

        /// <summary>
        /// Despite its name, this handler runs on SelectedProfileId changes. It reads the new id
        /// from the ActionParameterChangedEventArgs and looks up its legend.
        /// </summary>
        [MenuPropertyChanged("SelectedProfileId")]
        protected void SelectedProfileLegendChanged(object sender, EventArgs a)
        {
            var actionArgs = a as ActionParameterChangedEventArgs;
            SelectedProfileLegend = GetProfileLegend((int)actionArgs.NewValue);
        }

        /// <summary>
        /// Lookup order: a loaded profile's legend comes first. Otherwise id -5 returns the name of
        /// FactoryProfiles.Global, matching the -5 that GetHandleProfileId returns for a handle
        /// with no profile. Any other unknown id gives an empty string.
        /// </summary>
        [MenuAction("GetProfileLegend", typeof(Func<int, string>))]
        public string GetProfileLegend(int id)
        {
            var profile = GetProfile(id);

            if (profile != null)
            {
                return profile.Legend;
            }
            if (id == -5)
            {
                return FactoryProfiles.Global.ToString();
            }
            return string.Empty;
        }

        #endregion

        #region Previous Run Profile Events and Properties

        /// <summary>
        /// Starts at -4 and holds the run-mode id replaced most recently, recorded by the
        /// RunModeProfileId setter.
        /// </summary>
        [MenuProperty("PreviousRunProfileId")]
        private readonly DistributedProperty<int> previousRunProfileId = new DistributedProperty<int>(-4);

        public int PreviousRunProfileId
        {
            get { return previousRunProfileId.Value; }
            // Ignores -3 and -2, which IsRunProfile rejects, so setting -2 keeps the previous
            // value. The -4 written by DeleteProfile is accepted.
            set
            {
                if (IsRunProfile(value))
                {
                    previousRunProfileId.Value = value;
                }
            }
        }

        [MenuProperty("PreviousRunProfileLegend")]
        private readonly MenuProperty<string> preiousRunProfileNameProperty = new MenuProperty<string>(string.Empty);

        public string PreviousRunProfileLegend
        {
            get { return preiousRunProfileNameProperty.Value; }
            set { preiousRunProfileNameProperty.Value = value; }
        }

        /// <summary>
        /// Refreshes the previous-run legend from the new id through GetProfileLegend, so an id
        /// with no profile shows an empty legend, or the Global name for -5.
        /// </summary>
        [MenuPropertyChanged("PreviousRunProfileId")]
        protected void PreviousRunProfileIdChanged(object sender, EventArgs a)
        {
            var actionArgs = a as ActionParameterChangedEventArgs;
            PreviousRunProfileLegend = GetProfileLegend((int)actionArgs.NewValue);
        }
        #endregion

        #region Current Profile Events and Properies

        /// <summary>
        /// Ids of profiles flagged IsFactory, filled by AddProfile(KeyProfile). RenameProfile,
        /// DeleteProfile and IsProfileEditable treat these ids as read-only, and GetInfo and
        /// info-client registration keep them away from the base store paths.
        /// </summary>
        private readonly HashSet<int> factoryProfileIds = new HashSet<int>();
        /// <summary>
        /// Handles for fixed ids, keyed by id, created in SynchroniseHandlesWithTitan rather than
        /// taken from the store.
        /// </summary>
        private readonly Dictionary<int, KeyProfileHandle> factoryProfileHandles =
            new Dictionary<int, KeyProfileHandle>();

        /// <summary>
        /// Starts at 0. The coerce callback maps 0 to -2 and passes every other value through, so
        /// assigning 0 yields -2 while 7 stays 7.
        /// </summary>
        [MenuProperty("CurrentProfileId")]
        private readonly MenuProperty<int> currentProfileIdProperty = new MenuProperty<int>(0) { IsStatic = true, CoerceCallback = value => (value == 0) ? -2 : value };

        public int CurrentProfileId
        {
            get { return currentProfileIdProperty.Value; }
            set { currentProfileIdProperty.Value = value; }
        }

        /// <summary>
        /// On every change it updates the current legend, copies the new current profile's settings
        /// into the menu properties, then raises AnyProfileChanged.
        /// </summary>
        [MenuPropertyChanged("CurrentProfileId")]
        protected void CurrentProfileIdChanged(object sender, EventArgs a)
        {
            var actionArgs = a as ActionParameterChangedEventArgs;
            CurrentProfileLegend = GetProfileLegend((int)actionArgs.NewValue);
            SetPropertiesForCurrentProfile();

            OnAnyProfileChanged();
        }

        [MenuProperty("CurrentProfileLegend")]
        private readonly MenuProperty<string> currentProfileLegendProperty = new MenuProperty<string>(string.Empty);

        public string CurrentProfileLegend
        {
            get { return currentProfileLegendProperty.Value; }
            set { currentProfileLegendProperty.Value = value; }
        }

        /// <summary>
        /// Null when CurrentProfileId has no loaded profile, for example after DeleteProfile sets
        /// it to -3 and no profile has that id.
        /// </summary>
        public KeyProfile CurrentProfile { get { return GetProfile(CurrentProfileId); } }
        #endregion

        #region RunProfile Events and Properties
        /// <summary>
        /// Distributed run-mode profile id, starting at -1.
        /// </summary>
        [MenuProperty("RunModeProfileId")]
        private readonly DistributedProperty<int> runModeProfileId = new DistributedProperty<int>(-1);

        public int RunModeProfileId
        {
            get { return runModeProfileId.Value; }
            // Acts only when the value changes and a profile with that id is loaded. If the
            // current profile was the run profile, it moves with it, and the old run id is
            // recorded as previous. Example: with run -1 and current -1, assigning 5 gives current
            // 5, previous -1 and run 5. Assigning an unknown id is ignored.
            set
            {
                if (runModeProfileId.Value != value && Entities.ContainsKey(value))
                {
                    if (CurrentProfileId == runModeProfileId.Value)
                        CurrentProfileId = value;

                    PreviousRunProfileId = runModeProfileId.Value;
                    runModeProfileId.Value = value;
                }
            }
        }

        /// <summary>
        /// Raises AnyProfileChanged for every change of the run-mode id.
        /// </summary>
        [MenuPropertyChanged("RunModeProfileId")]
        protected void RunModeProfileIdChanged(object sender, EventArgs a)
        {
            OnAnyProfileChanged();
        }
        #endregion

        #region ProgramModeProfile Events and Properties
        /// <summary>
        /// Starts at -2, the id IsProgramProfile recognises, and is shown to users as Selected Key
        /// Profile.
        /// </summary>
        [MenuProperty("ProgramModeProfileId")]
        private readonly DistributedProperty<int> programModeProfileId = new DistributedProperty<int>(-2) { DisplayName = "Selected Key Profile" };

        public int ProgramModeProfileId
        {
            get { return programModeProfileId.Value; }
            // Same follow rule as RunModeProfileId, but no previous id is recorded and existence
            // is checked with EntityExistsLocally.
            set
            {
                if (programModeProfileId.Value != value && EntityExistsLocally(value))
                {
                    if (CurrentProfileId == programModeProfileId.Value)
                        CurrentProfileId = value;
                    programModeProfileId.Value = value;
                }
            }
        }

        [MenuPropertyChanged("ProgramModeProfileId")]
        protected void ProgramModeProfileIdChanged(object sender, EventArgs a)
        {
            OnAnyProfileChanged();
        }
        #endregion

        #region Menu Actions
        /// <summary>
        /// Shared filter behind the public list actions. The system id -3, the program id -2 and
        /// factory ids are skipped unless their flag is set. Each item uses the id text as value,
        /// the legend as both legend and caption, and the numeric id as Tag, in the order Entities
        /// enumerates its keys.
        /// </summary>
        private List<MenuItem> ProfileList(bool includeFactory, bool includeSystem, bool includeProgram)
        {
            var items = new List<MenuItem>(Entities.Count);

            foreach (int id in Entities.Keys)
            {
                if (!includeSystem && IsSystemProfile(id))
                    continue;

                if (!includeProgram && IsProgramProfile(id))
                    continue;

                if (!includeFactory && IsFactoryProfile(id))
                    continue;

                items.Add(new MenuItem(id.ToString(),                           // Value
                                Entities[id].Legend,                            // Legend
                                Entities[id].Legend)                            // Caption
                                {
                                    Tag = id
                                });
            }
            return items;
        }

        /// <summary>
        /// Every loaded profile, with no filtering.
        /// </summary>
        [MenuAction("ProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProfileList()
        {
            return ProfileList(true, true, true);
        }

        /// <summary>
        /// Only user profiles: system, program and factory ids are all excluded.
        /// </summary>
        [MenuAction("NonFactoryProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> NonFactoryProfileList()
        {
            return ProfileList(false, false, false);
        }

        /// <summary>
        /// Every profile except the system id -3.
        /// </summary>
        [MenuAction("NonSystemProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> NonSystemProfileList()
        {
            return ProfileList(true, false, true);
        }

        /// <summary>
        /// Menu item source that needs the handle whose key modes are shown in the captions.
        /// </summary>
        public delegate List<MenuItem> MenuItemsHandleHandler(Handle handle);

        [MenuAction("NonSystemProfileListWithHandleInfo", typeof(MenuItemsHandleHandler))]
        public List<MenuItem> NonSystemProfileListWithHandleInfo(Handle handleType)
        {
            var items = new List<MenuItem>(Entities.Count);

            foreach (int id in Entities.Keys)
            {
                if (IsSystemProfile(id))
                    continue;

                var profile = Entities[id];

                var legend = profile.Legend;
                var caption = legend;
                caption += string.Format("\n[{0}]\n[{1}]\n[{2}]",
                            profile.GetKeyAction(handleType.HandleName, KeyType.Flash).GetDescription(),
                            profile.GetKeyAction(handleType.HandleName, KeyType.Swop).GetDescription(),
                            profile.GetKeyAction(handleType.HandleName, KeyType.Touch).GetDescription());
                items.Add(new MenuItem(id.ToString(),                    // value
                                        legend,                          // legend
                                        caption)                         // caption
                                        {
                                            Tag = id
                                        });
            }
            return items;
        }

        /// <summary>
        /// Builds paged-menu items for every profile except -3. Each item gets a view page whose
        /// caption labels the Flash, Swop and Touch descriptions Grey, Blue and Touch, with the
        /// profile legend as parent caption.
        /// </summary>
        [MenuAction("ProfileListFullInfo")]
        public List<MenuItem> ProfileListFullInfo(Handle handleType)
        {
            var items = new List<MenuItem>(Entities.Count);

            int row = 2;
            int idx = 0;
            foreach (int id in Entities.Keys)
            {
                if (IsSystemProfile(id))
                    continue;

                var profile = Entities[id];
                string legend = profile.Legend;

                var item = new MenuItem(id.ToString(),                    // value
                                        legend,                          // legend
                                        legend);                        // caption
                item.Tag = id;

                var caption = string.Format("Grey - [{0}]\nBlue - [{1}]\nTouch - [{2}]",
                            profile.GetKeyAction(handleType.HandleName, KeyType.Flash).GetDescription(),
                            profile.GetKeyAction(handleType.HandleName, KeyType.Swop).GetDescription(),
                            profile.GetKeyAction(handleType.HandleName, KeyType.Touch).GetDescription());

                item.AddPage("view", new MenuCaptionPage(new MenuCaption(caption) { ParentCaption = profile.Legend }, id.ToString()));
                item.Page = "view";

                item.DisplayStyle = DisplayStyles.PagedActionMenu;
                item.GroupId = string.Format("row{0}", row);

                items.Add(item);

                // idx counts items in the current row. After the fifth item it reaches 5, resets
                // and the row number goes up, so items 1 to 5 get row2, items 6 to 10 get row3,
                // and so on.
                idx++;
                if (idx > 4)
                {
                    idx = 0;
                    row++;
                }
            }
            return items;
        }

        /// <summary>
        /// Factory and user profiles, without the system and program ids.
        /// </summary>
        [MenuAction("RunProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> RunProfileList()
        {
            return ProfileList(true, false, false);
        }

        /// <summary>
        /// Like NonSystemProfileList but also hides id -4, the starting value of
        /// PreviousRunProfileId. The program id -2 stays in the list.
        /// </summary>
        [MenuAction("ProgramProfileList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProgramProfileList()
        {
            var items = new List<MenuItem>(Entities.Count);

            foreach (int id in Entities.Keys)
            {
                if (IsSystemProfile(id))
                    continue;

                if (id == -4)
                    continue;

                items.Add(new MenuItem(id.ToString(),                           // Value
                                Entities[id].Legend,                            // Legend
                                Entities[id].Legend)                            // Caption
                                {
                                    Tag = id
                                });
            }
            return items;
        }

        [MenuAction("ClearEditProfileName")]
        public void ClearEditProfileName()
        {
            EditProfileName = "";
        }

        /// <summary>
        /// Writes the first free name of the form User N into the given property, trying N = 1, 2,
        /// and so on against existing legends. The comparison is exact and case-sensitive, so with
        /// User 1 and User 2 taken it suggests User 3.
        /// </summary>
        [MenuAction("SuggestNewProfileName", typeof(StringHandler))]
        public void SuggestNewProfileName(string propertyId)
        {
            string suggestedName;
            int idx = 0;
            do
            {
                idx++;
                suggestedName = string.Format("User {0}", idx);
            } while (Entities.Any(p => p.Value.Legend == suggestedName));
            Provider.SetProperty(propertyId, suggestedName);
        }

        /// <summary>
        /// Validation used by AddProfile and CopyProfile. It rejects null, empty or whitespace
        /// names, and any name equal to an existing legend ignoring case, so user 1 collides with
        /// User 1. Failures are thrown as menu error report exceptions, not returned.
        /// </summary>
        [MenuAction("CheckNewProfileName", typeof(StringHandler))]
        public void CheckNewProfileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ObvolinMenuErrorReportException("You must give the profile a name");
            }
            if (Entities.Any(p => string.Equals(p.Value.Legend, name, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new ObvolinMenuErrorReportException("The supplied profile name already exists; you must enter a unique name");
            }
        }

        /// <summary>
        /// Boolean form of CheckNewProfileName: any exception it throws, of any type, becomes
        /// false.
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

        /// <summary>
        /// Validates the name, marks the profile factory when the name parses as a FactoryProfiles
        /// member, adds it and then selects it. SelectProfile throws if the new TitanId is not
        /// present locally afterwards.
        /// </summary>
        [MenuAction("AddProfile", "Add Key Profile")]
        public void AddProfile(string name)
        {
            CheckNewProfileName(name);

            KeyProfile newProfile;
            if (IsFactoryProfile(name))
            {
                newProfile = new KeyProfile(name) { IsFactory = true };
            }
            else
            {
                newProfile = new KeyProfile(name);
            }
            AddProfile(newProfile);
            SelectProfile(newProfile.TitanId);
        }

        /// <summary>
        /// Under entitylock, a factory profile takes its enum value as TitanId and goes into
        /// Entities and factoryProfileIds directly, never touching the store. Every other profile
        /// is handed to AddItemToTitanEntityStore with a fresh token. Adding a factory profile
        /// whose id is already in Entities throws from Dictionary.Add.
        /// </summary>
        private void AddProfile(KeyProfile newProfile)
        {
            lock (entitylock)
            {
                if (newProfile.IsFactory)
                {
                    newProfile.TitanId = GetFactoryProfileId(newProfile.Legend);
                    factoryProfileIds.Add(newProfile.TitanId);
                    Entities.Add(newProfile.TitanId, newProfile);
                }
                else
                {
                    AddItemToTitanEntityStore(Session.CreateToken(), newProfile);
                }
            }
        }

        /// <summary>
        /// Validates the new name, copies the source through the copying KeyProfile constructor,
        /// adds and selects the copy, and returns its TitanId. An unknown source id throws a menu
        /// error report exception before anything is added.
        /// </summary>
        [MenuAction("CopyProfile", "Copy Key Profile")]
        public int CopyProfile(int srcProfileId, string newProfileName)
        {
            CheckNewProfileName(newProfileName);

            KeyProfile srcProfile;
            if (!Entities.TryGetValue(srcProfileId, out srcProfile))
            {
                throw new ObvolinMenuErrorReportException("The source profile doesn't exist");
            }
            var newProfile = new KeyProfile(newProfileName, srcProfile);
            AddProfile(newProfile);
            SelectProfile(newProfile.TitanId);
            return newProfile.TitanId;
        }

        /// <summary>
        /// Throws for an id not present locally, unlike the RunModeProfileId setter, which ignores
        /// it silently.
        /// </summary>
        [MenuAction("SelectRunModeProfile", typeof(IntHandler))]
        public void SelectRunProfile(int id)
        {
            if (EntityExistsLocally(id))
            {
                RunModeProfileId = id;
            }
            else
            {
                throw new ObvolinExpertPanelException("Attempt to select run profile with id " + id + " which does not exist");
            }
        }

        /// <summary>
        /// Program-mode counterpart of SelectRunProfile, with the same existence check and
        /// exception.
        /// </summary>
        [MenuAction("SelectProgramModeProfile", "Set Key Profile")]
        public void SelectProgramProfile(int id)
        {
            if (EntityExistsLocally(id))
            {
                ProgramModeProfileId = id;
            }
            else
            {
                throw new ObvolinExpertPanelException("Attempt to select program profile with id " + id + " which does not exist");
            }
        }

        /// <summary>
        /// Sets SelectedProfileId, whose change handler updates SelectedProfileLegend, and fills
        /// the edit name with the profile's legend.
        /// </summary>
        [MenuAction("SelectProfile", "Select Key Profile")]
        public void SelectProfile(int id)
        {
            if (EntityExistsLocally(id))
            {
                SelectedProfileId = id;
                EditProfileName = Entities[id].Legend;
            }
            else
            {
                throw new ObvolinExpertPanelException("Attempt to select profile with id " + id + " which does not exist");
            }
        }

        /// <summary>
        /// Checks run in order: unknown id, factory id, then a case-insensitive clash with any
        /// existing legend. The profile's own legend counts, so a rename that only changes letter
        /// case is rejected. The local legend and the store legend are then updated together under
        /// the lock.
        /// </summary>
        [MenuAction("RenameProfile", "Rename Key Profile")]
        public void RenameProfile(int profileId, string newName)
        {
            if (!EntityExistsLocally(profileId))
            {
                throw new ObvolinExpertPanelException("Attempt to rename profile with unknown id " + profileId);
            }
            if (IsFactoryProfile(profileId))
            {
                throw new ObvolinMenuErrorReportException("You cannot rename the built-in profile " + Entities[profileId].Legend);
            }
            if (Entities.Any(p => string.Equals(p.Value.Legend, newName, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new ObvolinMenuErrorReportException("A profile called " + newName + " already exists. Please enter a unique name");
            }
            lock (Entities)
            {
                Entities[profileId].Legend = newName;
                Store.SetLegend(Session.CreateToken(), ProfileEntityType, profileId, newName);
            }
        }

        /// <summary>
        /// Before the profile is removed, every role still pointing at it is moved: run to -1,
        /// program to -2, previous run to -4 and current to -3. The run and program setters accept
        /// only ids present locally, so those two moves happen only if such profiles exist. If the
        /// current profile already moved with run or program, the last check finds nothing to do.
        /// </summary>
        [MenuAction("DeleteProfile", "Delete Key Profile")]
        public void DeleteProfile(int profileId)
        {
            if (!Entities.ContainsKey(profileId))
            {
                throw new ObvolinExpertPanelException("Attempt to delete a profile with unknown id " + profileId);
            }
            if (IsFactoryProfile(profileId))
            {
                throw new ObvolinMenuErrorReportException("You cannot delete the built-in profile " + Entities[profileId].Legend);
            }
            if (RunModeProfileId == profileId)
            {
                RunModeProfileId = -1;
            }
            if (ProgramModeProfileId == profileId)
            {
                ProgramModeProfileId = -2;
            }
            if (PreviousRunProfileId == profileId)
            {
                PreviousRunProfileId = -4;
            }
            if (CurrentProfileId == profileId)
            {
                CurrentProfileId = -3;
            }
            // The store entry is deleted before the local entry is removed.
            Store.DeleteEntity(Session.CreateToken(), ProfileEntityType, profileId);
            Entities.Remove(profileId);
        }

        private bool IsFactoryProfile(int profileId)
        {
            return factoryProfileIds.Contains(profileId);
        }

        /// <summary>
        /// Enum.Parse throws for a name that is not a FactoryProfiles member, so call this only for
        /// profiles already marked factory. The enum's numeric value becomes the TitanId.
        /// </summary>
        private int GetFactoryProfileId(string name)
        {
            return (int)(Enum.Parse(typeof(FactoryProfiles), name));
        }

        /// <summary>
        /// Enum.TryParse is case-sensitive here and also accepts numeric strings, so a name made
        /// only of digits, such as "3", is excluded and does not count as factory.
        /// </summary>
        private static bool IsFactoryProfile(string name)
        {
            FactoryProfiles p;
            return Enum.TryParse(name, out p) && !name.All(char.IsDigit);
        }

        /// <summary>
        /// False only for factory ids. User ids and unknown ids both count as editable.
        /// </summary>
        [MenuAction("IsProfileEditable", typeof(Func<int, bool>))]
        public bool IsProfileEditable(int profileId)
        {
            return !IsFactoryProfile(profileId);
        }

        /// <summary>
        /// Only id -3 is the system profile, which current-profile logic and the list filters treat
        /// specially.
        /// </summary>
        private static bool IsSystemProfile(int id)
        {
            return id == -3;
        }

        public static bool IsProgramProfile(int id)
        {
            return id == -2;
        }

        /// <summary>
        /// Every id except -3 and -2 counts as a run profile, including ids with no loaded profile.
        /// </summary>
        private static bool IsRunProfile(int id)
        {
            return !IsSystemProfile(id) && !IsProgramProfile(id);
        }
        #endregion

        #region Key mode / handle profile getting - used in execution code
        /// <summary>
        /// A null handle, or a handle whose profile text resolves to nothing, falls back to
        /// CurrentProfile, which can itself be null. When the current id is -3 and the handle lacks
        /// AllowInSystem, the handle's own profile is ignored.
        /// </summary>
        public KeyProfile GetProfileForHandle(Handle handle)
        {
            KeyProfile profile = null;

            // If the handle was captured before we went into system mode, then
            // override it and use the current profile in deference to system mode (to
            // avoid pressing flash keys etc. in system mode).
            if (handle != null)
            {
                if (CurrentProfileId != -3)
                {
                    profile = GetProfileForHandle(handle.ProfileId);
                }
                else if (handle.AllowInSystem)
                {
                    profile = GetProfileForHandle(handle.ProfileId)
                              // If the handle profile is not set, then use the program profile. 
                              // otherwise, fall through to the selected run profile
                              ?? GetProfile(ProgramModeProfileId);
                }
            }

            if (profile == null)
            {
                profile = CurrentProfile;
            }

            return profile;
        }

        /// <summary>
        /// The handle stores its profile as text. Digits are parsed as an id and anything else is
        /// matched exactly against legends, so 12 looks up id 12 and User 1 finds the profile with
        /// that legend. No match gives null.
        /// </summary>
        private KeyProfile GetProfileForHandle(string profileIdentifier)
        {
            int id;
            return int.TryParse(profileIdentifier, out id) ? GetProfile(id) : Entities.Values.FirstOrDefault(p => p.Legend == profileIdentifier);
        }

        /// <summary>
        /// Maps a desk mode to a factory profile id by name: the mode's ToString must parse as a
        /// FactoryProfiles member, otherwise ArgumentOutOfRangeException is thrown.
        /// </summary>
        public int GetDeskModeProfile(DeskMode mode)
        {
            FactoryProfiles profile;
            if (!Enum.TryParse(mode.ToString(), out profile))
            {
                throw new ArgumentOutOfRangeException("mode", mode, "Can't find profile for desk mode");
            }
            return (int)profile;
        }

        /// <summary>
        /// A null profile gives Disabled as text, so the DetermineAction callers always get a
        /// string.
        /// </summary>
        private string GetKeyAction(KeyProfile currentProfile, string handleType, string keyTypeName)
        {
            if (currentProfile == null)
            {
                return KeyMode.Disabled.ToString();
            }

            return currentProfile.GetKeyAction(handleType, keyTypeName).ToString();
        }

        /// <summary>
        /// Signature shared by the DetermineAction menu actions: the pressed handle, the handle it
        /// shadows (may be null) and the key type name. They return a KeyMode name, or
        /// HandleName.KeyMode when a shadowed handle decides.
        /// </summary>
        public delegate string KeyActionHandler(Handle handle, Handle shadowedHandle, string keyType);

        /// <summary>
        /// A fixture, memory, chase or cue-list shadowed handle decides first, checked in that
        /// order. It is passed as the handle, so its own profile is used, and its name prefixes the
        /// result. Otherwise Fixtures returns the group name, the palette-like groups return it
        /// only when the handle's profile allows quick record, and everything else is Disabled.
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
                        if (GetProfileForHandle(handle).AllowQuickRecord)
                        {
                            return handle.Group;
                        }
                        // With quick record off, control leaves the switch and reaches the
                        // Disabled return below.
                        break;
                    default:
                        return KeyMode.Disabled.ToString();
                }
            }

            return KeyMode.Disabled.ToString();
        }

        /// <summary>
        /// The SynergyTouch key type is always Disabled for fixtures, whatever the profile says.
        /// </summary>
        [MenuAction("DetermineAction.Fixture", typeof(KeyActionHandler))]
        public string FixtureKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            if (keyType == "SynergyTouch")
            {
                return KeyMode.Disabled.ToString();
            }
            var profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "Fixture", keyType);
        }

        /// <summary>
        /// allowShadow is true when groups are not preferred or the group mode for this key is
        /// Disabled. With PreferGroups true and a non-Disabled group mode, the group action is kept
        /// unless the shadowed handle is flashed. If the shadowed handle gives no action, the
        /// group's own mode is returned.
        /// </summary>
        [MenuAction("DetermineAction.Group", typeof(KeyActionHandler))]
        public string GroupKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);

            if (shadowedHandle != null)
            {
                bool allowShadow = !profile.PreferGroups || profile.GetKeyAction("Group", keyType) == KeyMode.Disabled;

                string action;
                if (GetShadowedHandleAction(shadowedHandle, profile, allowShadow, out action))
                    return action;
            }
            return GetKeyAction(profile, "Group", keyType);
        }

        /// <summary>
        /// A flashed playback or fixture handle forces shadowing. When shadowing, the shadowed
        /// handle's own profile is looked up, and only fixture, memory, chase or cue-list handles
        /// qualify. Their Flash mode is used whatever key type was pressed, and a Disabled Flash
        /// mode gives no action. Returns true with HandleName.Mode, or false with an empty action.
        /// </summary>
        private bool GetShadowedHandleAction(Handle shadowedHandle, KeyProfile currentProfile, bool allowShadow, out string action)
        {
            var playbackHandle = shadowedHandle as PlaybackHandle;
            if (playbackHandle != null)
            {
                allowShadow |= playbackHandle.Flashed;
            }
            else
            {
                var fixtureHandle = shadowedHandle as FixtureHandle;
                if (fixtureHandle != null)
                {
                    allowShadow |= fixtureHandle.Flashed;
                }
            }

            if (allowShadow)
            {
                currentProfile = GetProfileForHandle(shadowedHandle);

                if (shadowedHandle is FixtureHandle
                    || shadowedHandle is MemoryHandle
                    || shadowedHandle is ChaseHandle
                    || shadowedHandle is CueListHandle)
                {
                    if (currentProfile.GetKeyAction(shadowedHandle.HandleName, KeyType.Flash) != KeyMode.Disabled)
                    {
                        action = shadowedHandle.HandleName + "." + currentProfile.GetKeyAction(shadowedHandle.HandleName, KeyType.Flash);
                        return true;
                    }
                }
            }

            action = string.Empty;
            return false;
        }

        /// <summary>
        /// Same rule as GroupKeyAction, using PreferPalettes and the Palette mode.
        /// </summary>
        [MenuAction("DetermineAction.Palette", typeof(KeyActionHandler))]
        public string PaletteKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);

            if (shadowedHandle != null)
            {
                bool allowShadow = !profile.PreferPalettes || profile.GetKeyAction("Palette", keyType) == KeyMode.Disabled;

                string action;
                if (GetShadowedHandleAction(shadowedHandle, profile, allowShadow, out action))
                    return action;
            }

            return GetKeyAction(profile, "Palette", keyType);
        }

        public delegate bool BoolHandleHandler(Handle handle);

        public delegate bool TestProfileHandler(string profileId);

        /// <summary>
        /// Reads UsePaletteTimes from the handle's resolved profile.
        /// </summary>
        [MenuAction("DetermineAction.Palette.Timed", typeof(BoolHandleHandler))]
        public bool DetermineFirePalettesWithTime(Handle handle)
        {
            return GetProfileForHandle(handle).UsePaletteTimes;
        }

        /// <summary>
        /// Same rule as GroupKeyAction, using PreferMacros and the Macro mode.
        /// </summary>
        [MenuAction("DetermineAction.Macro", typeof(KeyActionHandler))]
        public string MacroKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);
            if (shadowedHandle != null)
            {
                bool allowShadow = !profile.PreferMacros || profile.GetKeyAction("Macro", keyType) == KeyMode.Disabled;

                string action;
                if (GetShadowedHandleAction(shadowedHandle, profile, allowShadow, out action))
                    return action;
            }
            return GetKeyAction(profile, "Macro", keyType);
        }

        /// <summary>
        /// Workspaces always allow shadowing and otherwise answer Select. The key type and the
        /// profile's modes are not consulted.
        /// </summary>
        [MenuAction("DetermineAction.Workspace", typeof(KeyActionHandler))]
        public string WorkspaceKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);

            string action;
            if (shadowedHandle != null && GetShadowedHandleAction(shadowedHandle, profile, true, out action))
                return action;

            return KeyMode.Select.ToString();
        }

        /// <summary>
        /// Plain profile lookup for the Cue row with no shadowing, as are the Chase, CueList and
        /// Timeline actions below.
        /// </summary>
        [MenuAction("DetermineAction.Cue", typeof(KeyActionHandler))]
        public string CueKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "Cue", keyType);
        }

        [MenuAction("DetermineAction.Chase", typeof(KeyActionHandler))]
        public string ChaseKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "Chase", keyType);
        }

        [MenuAction("DetermineAction.CueList", typeof(KeyActionHandler))]
        public string CueListKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "CueList", keyType);
        }
        /// <summary>
        /// The handle's own name selects the profile row, so an ABMaster handle reads the ABMaster
        /// row. A null handle, or one named Scaleable, reads the Master row instead.
        /// </summary>
        [MenuAction("DetermineAction.Master", typeof(KeyActionHandler))]
        public string MasterKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, handle != null && handle.HandleName != "Scaleable" ? handle.HandleName : "Master", keyType);
        }
        
        [MenuAction("DetermineAction.Timeline", typeof(KeyActionHandler))]
        public string TimelineKeyAction(Handle handle, Handle shadowedHandle, string keyType)
        {
            var profile = GetProfileForHandle(handle);
            return GetKeyAction(profile, "Timeline", keyType);
        }

        /// <summary>
        /// Root element name that LoadProfiles checks and that Reset looks up in the embedded
        /// factory XML.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "profileController"; }
        }

        /// <summary>
        /// Factory loads clear Entities first and mark every loaded profile factory. User loads
        /// keep existing entries and skip any profile whose legend names a factory profile, so
        /// built-ins are not replaced. A root with the wrong name throws, but the finally block
        /// still runs.
        /// </summary>
        private void LoadProfiles(XmlNode node, bool factory)
        {
            try
            {
                if (factory)
                {
                    Entities.Clear();
                }
                if (node != null)
                {
                    if (node.Name != XmlNodeName)
                    {
                        throw new ApplicationException("Attempt to load a ProfileController from a node that isn't a ProfileController");
                    }
                    foreach (XmlNode profileNode in node.SelectNodes(KeyProfile.XmlName))
                    {
                        var profile = new KeyProfile(profileNode) { IsFactory = factory }; ;
                        if (factory || !IsFactoryProfile(profile.Legend))
                        {
                            AddProfile(profile);
                        }
                    }
                }
            }
            finally
            {
                // Runs even after an exception or a null node. It adds the default profile if
                // nothing is loaded, then points current and selected at the first entry Entities
                // enumerates.
                if (this.Entities.Count < 1)
                {
                    this.AddDefaultProfile();
                }
                var First = Entities.First().Value;
                this.CurrentProfileId = First.TitanId;
                this.SelectedProfileId = First.TitanId;
            }
        }
        #endregion

        /// <summary>
        /// Returns Nothing unless the handle's footprint includes groupIndex. A
        /// CueListGlobalSetting mode is then resolved from the settings.
        /// </summary>
        [MenuAction("DetermineFaderAction")]
        public HandleFaderMode DetermineFaderAction(Handle handle, int groupIndex)
        {
            var mode = HandleFaderMode.Nothing;
            if (handle != null && handle.HandleFootprintIndices.Any(index => index == groupIndex))
            {
                mode = handle.GetFaderModeFromGroupIndex(groupIndex);
            }
            return AdjustFaderModeGivenSettings(SettingsController, mode);
        }

        /// <summary>
        /// Only CueListGlobalSetting changes. EffectRateMultiplier maps to EffectSpeed and
        /// ManualCrossfade maps to ManualCrossfade. Any other setting, including a null settings
        /// object, maps to Nothing, and every other mode passes through unchanged.
        /// </summary>
        public static HandleFaderMode AdjustFaderModeGivenSettings(SettingsController settings, HandleFaderMode mode)
        {
            if (mode == HandleFaderMode.CueListGlobalSetting)
            {
                switch (settings?.CueListSecondaryFaderMode)
                {
                    case CueListSecondaryFaderMode.EffectRateMultiplier:
                        mode = HandleFaderMode.EffectSpeed;
                        break;
                    case CueListSecondaryFaderMode.ManualCrossfade:
                        mode = HandleFaderMode.ManualCrossfade;
                        break;
                    default:
                        mode = HandleFaderMode.Nothing;
                        break;
                }
            }
            return mode;
        }

        /// <summary>
        /// Null when no profile resolves for the handle. Otherwise returns the profile's fader map
        /// for the handle's name.
        /// </summary>
        public IHandleFaderModeMap GetHandleFaderMap(Handle handle)
        {
            var profile = GetProfileForHandle(handle);
            return profile?.GetFaderModeMap(handle.HandleName) ?? null;
        }

        /// <summary>
        /// After the base reset, reloads the factory profiles from the embedded resource. If the
        /// resource is missing nothing is loaded, but RefreshProperties still runs.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            using (var rootStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.KeyProfiles.FactoryKeyProfiles.xml"))
            {
                if (rootStream != null)
                {
                    var doc = new XmlDocument();
                    doc.Load(rootStream);
                    var root = doc.SelectSingleNode(XmlNodeName);
                    LoadProfiles(root, true);
                    rootStream.Close();
                }
                RefreshProperties();
            }
        }

        protected override KeyProfileHandle CreateHandle(int titanId)
        {
            return new KeyProfileHandle(titanId);
        }

        protected override KeyProfileHandle CreateHandle(int titanId, string group, int page, int index)
        {
            return new KeyProfileHandle(titanId, group, page, index);
        }

        /// <summary>
        /// Factory profiles never go through the store, so their state info is built from the local
        /// profile. Every other handle goes to the base.
        /// </summary>
        public override StateInfo GetInfo(Handle handle)
        {
            var keyhandle = handle as KeyProfileHandle;
            if (keyhandle != null && factoryProfileIds.Contains(keyhandle.TitanId))
            {
                var profile = GetProfile(keyhandle.TitanId);
                return new KeyProfileStateInfo() { Info = profile };
            }
            return base.GetInfo(handle);
        }

        /// <summary>
        /// Only non-factory KeyProfileHandles are registered with the base. Factory ids and any
        /// other handle type are ignored, the same test DeRegisterInfoClient uses.
        /// </summary>
        public override void RegisterInfoClient(object client, Handle handle)
        {
            var keyhandle = handle as KeyProfileHandle;
            if (keyhandle != null && !factoryProfileIds.Contains(keyhandle.TitanId))
            {
                base.RegisterInfoClient(client, handle);
            }
        }

        public override void DeRegisterInfoClient(object client, Handle handle)
        {
            var keyhandle = handle as KeyProfileHandle;
            if (keyhandle != null && !factoryProfileIds.Contains(keyhandle.TitanId))
            {
                base.DeRegisterInfoClient(client, handle);
            }
        }

        /// <summary>
        /// Handles for the fixed ids from SynchroniseHandlesWithTitan come first, followed by every
        /// handle the base returns.
        /// </summary>
        public IEnumerable<KeyProfileHandle> GetAllProfileHandles()
        {
            var factories = new List<KeyProfileHandle>(factoryProfileHandles.Values);
            factories.AddRange(GetAllHandles(null, true).Cast<KeyProfileHandle>());
            return factories;
        }

        /// <summary>
        /// Profiles are removed only through DeleteProfile. The generic handle delete, copy and
        /// move operations all throw NotSupportedException.
        /// </summary>
        public override void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            throw new NotSupportedException();
        }

        public override void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandle, string destGroup, int destPage, bool copyLegend)
        {
            throw new NotSupportedException();
        }

        public override void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Profiles carry no user numbers: -1 is reported, no number is ever free, the next free
        /// number is Empty and no handle is found from a number. Setting or mapping numbers throws.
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

        public override Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            throw new NotSupportedException();
        }

        public override Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        /// <summary>
        /// Points the state info at the local profile so both refer to the same object.
        /// </summary>
        protected override void LinkInfoItemWithEntity(KeyProfileStateInfo profileStateInfo, KeyProfile localEntity)
        {
            profileStateInfo.Info = localEntity;
        }

        /// <summary>
        /// Loads profiles from older settings as user profiles. See LoadProfiles for the
        /// factory-name skip and the reset of current and selected.
        /// </summary>
        public void LoadOldUserSettings(XmlNode node)
        {
            LoadProfiles(node, false);
        }

        public void SaveUserSettings(XmlWriter writer)
        {
        }

        #region Menu Properties
        public ActionProvider GetActionProvider()
        {
            return Provider;
        }

        [MenuProperty("SelectedHandle")]
        private readonly MenuProperty<Handle> selectedHandle = new MenuProperty<Handle>(null);

        public Handle SelectedHandle
        {
            get { return selectedHandle.Value; }
            set { selectedHandle.Value = value; }
        }

        #endregion

        /// <summary>
        /// Stores the id as text, which GetProfileForHandle(string) parses back. An id with no
        /// profile clears the assignment, so the handle falls back to the current profile. A null
        /// handle is ignored.
        /// </summary>
        [MenuAction("AssignHandleProfile", "Set handle Key Profile")]
        public void AssignHandleProfile(Handle handle, int profileId)
        {
            if (handle != null)
            {
                if (Entities.ContainsKey(profileId))
                {
                    handle.ProfileId = profileId.ToString();
                }
                else
                {
                    handle.ProfileId = null;
                }
            }
        }

        /// <summary>
        /// Returns -5 when the handle's profile text resolves to nothing, which GetProfileLegend
        /// shows as the Global factory name.
        /// </summary>
        [MenuAction("GetHandleProfileId", typeof(Func<Handle, int>))]
        public int GetHandleProfileId(Handle handle)
        {
            var profile = GetProfileForHandle(handle.ProfileId);
            if (profile != null)
                return profile.TitanId;

            return -5;
        }

        /// <summary>
        /// Applies a store-side change to the local profile. A Legend change is copied and mirrored
        /// into the selected, current or previous-run legend property when it refers to this id.
        /// IconId is copied, and any other property goes to KeyProfile.LoadProperty.
        /// AnyProfileChanged is raised in every case.
        /// </summary>
        protected override void OnItemPropertyChanged(ItemPropertyChangedEventArgs args)
        {
            base.OnItemPropertyChanged(args);
            var profile = GetProfile(args.ItemId);

            switch (args.PropertyId)
            {
                case "Legend":
                    profile.Legend = (string)args.NewValue;
                    if (args.ItemId == SelectedProfileId)
                    {
                        SelectedProfileLegend = profile.Legend;
                    }
                    if (args.ItemId == CurrentProfileId)
                    {
                        CurrentProfileLegend = profile.Legend;
                    }
                    if (args.ItemId == PreviousRunProfileId)
                    {
                        PreviousRunProfileLegend = profile.Legend;
                    }
                    break;
                case "IconId":
                    profile.IconId = (int)args.NewValue;
                    break;
                default:
                    profile.LoadProperty(args.PropertyId, args.NewValue);
                    break;
            }

            OnAnyProfileChanged();
        }

        /// <summary>
        /// The null check skips raising the event when nothing has subscribed.
        /// </summary>
        private void OnAnyProfileChanged()
        {
            if (AnyProfileChanged != null)
            {
                AnyProfileChanged(this, EventArgs.Empty);
            }
        }
    }
}
