/*
 * Exposes user settings for Titan as menu properties and handles the menu actions that edit them.
 * Each setting lives in a readonly DistributedProperty field tagged with a menu id. Most public
 * properties just read and write that field's Value; the wheel properties write with owner
 * credentials, and their change handlers drop a cached acceleration-options object so it is
 * rebuilt on the next read. AdjustLevelValue nudges a 0–1 level through the provider, while
 * RaiseEditPropertyEvent fires a text-edit event whose wheel callback steps the edited property
 * according to its value type. Loading goes through the distributed properties controller,
 * LoadOldUserSettings maps an older XML layout onto the same settings, and the Session setter
 * keeps connection handlers and child controllers attached to the current session.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.Logging;
using System.Globalization;
using System.Linq;
using Weltezo.General.Reflection;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Session.Clients;
using Weltezo.Titan.Controllers.TextInput;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provides client access to a 'SettingsController' controller running on Titan
    /// </summary>
    [MenuProvider("UserSettings")]
    public class SettingsController : DistributedController, ITitanController, ILoadOldUserSettings, IDistributedMenuProperties
    {
        #region Fields

        /// <summary>
        /// Converter published under the key "TimeConverter". It uses the short concatenated
        /// display and is switched in and out of timecode mode by TimeCodeDisplayMode_ValueChanged.
        /// </summary>
        [MenuPropertyConverter("TimeConverter")]
        private readonly AcwTimeSpanConverter timeConverter;

        /// <summary>
        /// Second time converter, built like timeConverter but with the full-length concatenated
        /// display. It also follows TimeCodeDisplayMode.
        /// </summary>
        [MenuPropertyConverter("TimeInputConverter")]
        private readonly AcwTimeSpanConverter timeInputConverter;

        /// <summary>
        /// Float and int converters are constructed identically, with no arguments; they differ
        /// only in the key they are published under.
        /// </summary>
        [MenuPropertyConverter("FloatConverter")]
        private readonly FormatedMenuPropertyConverter floatConverter;

        [MenuPropertyConverter("IntConverter")]
        private readonly FormatedMenuPropertyConverter intConverter;

        /// <summary>
        /// Of the three wrap converters, only this one is told about timecode mode when
        /// TimeCodeDisplayMode changes. The beat-count and formatted wrappers keep whatever state
        /// they were constructed with.
        /// </summary>
        [MenuPropertyConverter("WrapAcwTimeSpanMenuPropertyConverter")]
        private readonly UnwrapAcwTimeSpanMenuPropertyConverter wrapAcwTimeSpanMenuPropertyConverter;

        [MenuPropertyConverter("WrapAcwBeatCountMenuPropertyConverter")]
        private readonly UnwrapAcwBeatCountMenuPropertyConverter wrapAcwBeatCountMenuPropertyConverter;

        [MenuPropertyConverter("WrapMenuPropertyConverter")]
        private readonly UnwrapFormatedMenuPropertyConverter wrapMenuPropertyConverter;

        /// <summary>
        /// Menu id for the merge/replace prompt. LoadOldUserSettings also fills it from the older
        /// "promptForReplace" element, but only when the stored text names a defined
        /// MergeReplaceSettings member.
        /// </summary>
        [MenuProperty("PromptForReplace", false)]
        private readonly DistributedProperty<MergeReplaceSettings> promptForReplace;

        [MenuProperty("TempoUnits", false)]
        private readonly DistributedProperty<TempoUnitsSettings> tempoUnits;

        [MenuProperty("UseTemporaryChaseSpeed", false)]
        private readonly DistributedProperty<bool> useTemporaryChaseSpeed;

        [MenuProperty("Setting.DisplayHalo", false)]
        private readonly DistributedProperty<bool> displayHalo;

        [MenuProperty("Setting.HandleButtonSize", false)]
        private readonly DistributedProperty<HandleButtonSize> handleButtonSize;

        [MenuProperty("Setting.TextSize", false)]
        private readonly DistributedProperty<DiscreteSize> textSize;

        [MenuProperty("Setting.AutoLegend", false)]
        private readonly DistributedProperty<bool> autoLegend;

        [MenuProperty("ShowMimics", false)]
        private readonly DistributedProperty<bool> showMimics;

        [MenuProperty("Setting.PressAndHoldForFanEnabled", false)]
        private readonly DistributedProperty<bool> pressAndHoldForFanEnabled;

        [MenuProperty("Setting.AutoUpdatePalettePlaybacks", false)]
        private readonly DistributedProperty<bool> autoUpdatePalettePlaybacks;

        [MenuProperty("AutoConnect", false)]
        private readonly DistributedProperty<AutoConnectPlaybacks> autoConnect;

        [MenuProperty("AutoViewOnConnect", false)]
        private readonly DistributedProperty<AutoConnectPlaybacks> autoViewOnConnect;

        [MenuProperty("DeleteDefault", false)]
        private readonly DistributedProperty<bool> deleteDefault;

        [MenuProperty("PreloadTime", false)]
        private readonly DistributedProperty<AcwTimeSpan> preloadTime;

        [MenuProperty("SingleDigitLevels", false)]
        private readonly DistributedProperty<bool> singleDigitLevels;

        [MenuProperty("PromptForPark", false)]
        private readonly DistributedProperty<bool> promptForPark;

        /// <summary>
        /// The ids under "Programmer.Editor.Fixtures." do not start with "Setting", so the
        /// reflection pass in LoadOldUserSettings skips them. The clear flags are read explicitly
        /// from the old "clear" element instead.
        /// </summary>
        [MenuProperty("Programmer.Editor.Fixtures.Clear.ResetMask", false)]
        private readonly DistributedProperty<bool> clearResetMask;

        [MenuProperty("Programmer.Editor.Fixtures.Clear.Presets", false)]
        private readonly DistributedProperty<bool> clearPresets;

        [MenuProperty("Programmer.Editor.Fixtures.Clear.Release", false)]
        private readonly DistributedProperty<bool> clearRelease;

        [MenuProperty("Programmer.Editor.Fixtures.Clear.RateSettings", false)]
        private readonly DistributedProperty<bool> clearRateSettings;

        [MenuProperty("Programmer.Editor.Fixtures.Clear.CueTimes", false)]
        private readonly DistributedProperty<bool> clearCueTimes;

        [MenuProperty("Programmer.Editor.Fixtures.Locate.ResetMask", false)]
        private readonly DistributedProperty<bool> locateResetMask;

        [MenuProperty("Programmer.Editor.Fixtures.Locate.ClearAttributes", false)]
        private readonly DistributedProperty<bool> locateClearAttributes;

        [MenuProperty("Setting.Include.CueTimes", false)]
        private readonly DistributedProperty<bool> includeCueTimes;

        [MenuProperty("Setting.QuickPalettes.Enabled", false)]
        private readonly DistributedProperty<bool> quickPalettesEnabled;

        /// <summary>
        /// The four LED level fields are floats kept in 0..1 by their coerce callbacks.
        /// AdjustLevelValue applies the same bounds when it nudges one of them by id.
        /// </summary>
        [MenuProperty("Setting.Led.EmptyLevel", false)]
        private readonly DistributedProperty<float> emptyLedLevel;

        [MenuProperty("Setting.Led.OccupiedLevel", false)]
        private readonly DistributedProperty<float> occupiedLedLevel;

        [MenuProperty("Setting.Led.ProgrammerLevel", false)]
        private readonly DistributedProperty<float> programmerLedLevel;

        [MenuProperty("Setting.Led.SelectedLevel", false)]
        private readonly DistributedProperty<float> selectedLedLevel;

        /// <summary>
        /// Lazily built acceleration options. Null means stale: each wheel change handler sets it
        /// to null, and the next read of WheelAccelerationOptions rebuilds it from the current
        /// property values.
        /// </summary>
        private AcwAccelerationOptions accelerationOptionsCache;

        [MenuProperty("Wheels.EnablePanTiltThreshold", false)]
        private readonly DistributedProperty<bool> enablePanTiltThreshold;

        /// <summary>
        /// Protected rather than private, like tiltThreshold, so derived controllers can reach the
        /// threshold properties directly. Both hold time spans and are converted to seconds when
        /// the acceleration options are built.
        /// </summary>
        [MenuProperty("Wheels.PanThreshold", false)]
        protected readonly DistributedProperty<AcwTimeSpan> panThreshold;

        [MenuProperty("Wheels.TiltThreshold", false)]
        protected readonly DistributedProperty<AcwTimeSpan> tiltThreshold;

        [MenuProperty("Wheels.Sensitivity", false)]
        private readonly DistributedProperty<float> wheelSensitivity;

        /// <summary>
        /// Default trackball mappings are 32, 48 and 16 for X, Y and Z. They have no display names
        /// or bounds, and their "Wheels." ids keep them out of the old-settings reflection pass.
        /// </summary>
        [MenuProperty("Wheels.TrackballXAttribute", false)]
        private readonly DistributedProperty<int> trackballXAttribute;

        [MenuProperty("Wheels.TrackballYAttribute", false)]
        private readonly DistributedProperty<int> trackballYAttribute;

        [MenuProperty("Wheels.TrackballZAttribute", false)]
        private readonly DistributedProperty<int> trackballZAttribute;

        [MenuProperty("Patch.AutoGroups", false)]
        private readonly DistributedProperty<bool> autoGroups;

        [MenuProperty("Setting.List.SnapMode", false)]
        private readonly DistributedProperty<bool> listSnapMode;

        [MenuProperty("CueView.NumberStyle", false)]
        private readonly DistributedProperty<NumberStyleOptions> numberStyle;

        [MenuProperty("TimeCodeDisplayMode", false)]
        private readonly DistributedProperty<bool> timeCodeDisplayMode;

        /// <summary>
        /// Current session. It is changed only through the Session setter, which moves the connect
        /// and disconnect handlers from the old session to the new one.
        /// </summary>
        private ITitanSession session;

        /// <summary>
        /// Fixtures client adaptor. It is set when the session reports Connected and cleared on
        /// Disconnected, so it is null whenever no session is connected.
        /// </summary>
        private TitanClientAdaptor<IFixtures, INullInterface> titanFixturesClient;

        #endregion

        #region Constructor and Setup

        /// <summary>
        /// Instantiates a new SettingsController
        /// </summary>
        /// <param name="settingsProvider">The console settings provider</param>
        /// <param name="distributedProperties">The object to set up properties with</param>
        public SettingsController(IConsoleSettingsProvider settingsProvider, DistributedPropertiesController distributedProperties) : base()
        {
            // Both time converters map AcwTimeUsage.Unused to "*" and differ only in DisplayMode.
            // They are created before any properties because the fields are readonly and
            // registered with the menu system by attribute.
            timeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*"))
            {
                DisplayMode = AcwTimeSpanConverter.DisplayFormat.ShortConcatenatedResult
            };
            timeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*"))
            {
                DisplayMode = AcwTimeSpanConverter.DisplayFormat.FullLengthConcatenationResult
            };
            // Formatted converters for float and int values. They are created with defaults; any
            // formatting comes from each property's FormatString, such as "0%" on the LED levels.
            floatConverter = new FormatedMenuPropertyConverter();
            intConverter = new FormatedMenuPropertyConverter();
            
            // The three unwrap converters are created here with no arguments. Only the time-span
            // one is later reconfigured, from TimeCodeDisplayMode_ValueChanged.
            wrapAcwTimeSpanMenuPropertyConverter = new UnwrapAcwTimeSpanMenuPropertyConverter();
            wrapAcwBeatCountMenuPropertyConverter = new UnwrapAcwBeatCountMenuPropertyConverter();
            wrapMenuPropertyConverter = new UnwrapFormatedMenuPropertyConverter();
            
            // Each DistributedProperty is built with its default value and a display name shown in
            // menus. The display name can differ from the C# name, for example "Prompt For Merge"
            // for PromptForReplace.
            promptForReplace = new DistributedProperty<MergeReplaceSettings>(MergeReplaceSettings.AlwaysPrompt)
            {
                DisplayName = "Prompt For Merge"
            };
            tempoUnits = new DistributedProperty<TempoUnitsSettings>(TempoUnitsSettings.BPM)
            {
                DisplayName = "Tempo Units"
            };
            useTemporaryChaseSpeed = new DistributedProperty<Boolean>(false)
            {
                DisplayName = "Use Temporary Speed"
            };
            displayHalo = new DistributedProperty<Boolean>(true)
            {
                DisplayName = "Display Halos"
            };
            handleButtonSize = new DistributedProperty<HandleButtonSize>(HandleButtonSize.Normal)
            {
                DisplayName = "Handle Button Size"
            };
            textSize = new DistributedProperty<DiscreteSize>(DiscreteSize.Medium)
            {
                DisplayName = "Text Size"
            };
            autoLegend = new DistributedProperty<bool>(true)
            {
                DisplayName = "Auto Legend"
            };
            showMimics = new DistributedProperty<bool>(false)
            {
                DisplayName = "Show Mimics"
            };
            pressAndHoldForFanEnabled = new DistributedProperty<bool>(false)
            {
                DisplayName = "Fan Press and Hold"
            };
            autoUpdatePalettePlaybacks = new DistributedProperty<Boolean>(true)
            {
                DisplayName = "Auto Update Playbacks To Palettes"
            };
            autoConnect = new DistributedProperty<AutoConnectPlaybacks>(AutoConnectPlaybacks.Both)
            {
                DisplayName = "Auto Connect"
            };
            autoViewOnConnect = new DistributedProperty<AutoConnectPlaybacks>(AutoConnectPlaybacks.None)
            {
                DisplayName = "Auto View On Connect"
            };
            deleteDefault = new DistributedProperty<bool>(true)
            {
                DisplayName = "Double Tap Delete Default"
            };
            preloadTime = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(2))
            {
                DisplayName = "Preload Time",
                DefaultValue = AcwTimeSpan.FromSeconds(2),
                CoerseOldCallback = (val, version) =>
                      (version < new Version("1.0.0.0") && val is float)
                          ? AcwTimeSpan.FromSeconds((float) val)
                          : val
            };
            // Defaults to false, so single-digit level entry stays off until enabled.
            // LoadOldUserSettings can set it from the old "singleDigitLevels" attribute.
            singleDigitLevels = new DistributedProperty<Boolean>(false)
            {
                DisplayName = "Single Digit Level Entry"
            };
            promptForPark = new DistributedProperty<bool>(true)
            {
                DisplayName = "Prompt To Park"
            };
            //Fixture Editor ->Clear Mask Settings

            clearResetMask = new DistributedProperty<bool>(true)
            {
                DisplayName = "Reset Clear Mask"
            };
            // Fixture-editor clear defaults: the reset mask, rate settings and cue times are
            // cleared, while preset levels are not zeroed and nothing is released.
            clearPresets = new DistributedProperty<bool>(false)
            {
                DisplayName = "Zero Preset Levels"
            };
            clearRelease = new DistributedProperty<bool>(false)
            {
                DisplayName = "Release on Clear"
            };
            clearRateSettings = new DistributedProperty<bool>(true)
            {
                DisplayName = "Clear Rate Settings"
            };
            clearCueTimes = new DistributedProperty<bool>(true)
            {
                DisplayName = "Clear Cue Times"
            };

            //Fixture Editor ->Locate Mask Settings
            locateResetMask = new DistributedProperty<bool>(true)
            {
                DisplayName = "Locate Auto Reset Mask"
            };
            // Locate defaults to keeping attributes. includeCueTimes sits under "Setting.", so the
            // old-settings reflection pass reads it from a "CueTimes" element.
            locateClearAttributes = new DistributedProperty<bool>(false)
            {
                DisplayName = "Clear Locate Attributes"
            };
            includeCueTimes = new DistributedProperty<bool>(true)
            {
                DisplayName = "Include Cue Times"
            };

            //Palette Settings
            quickPalettesEnabled = new DistributedProperty<bool>(true)
            {
                DisplayName = "Quick Palettes Enabled"
            };

            // In .NET custom formats "%" multiplies by 100, so "0%" shows 0.06 as "6%". The coerce
            // callback clamps any write into 0..1, so 1.3 becomes 1.0 and -0.2 becomes 0.0.
            emptyLedLevel = new DistributedProperty<float>(0.0f)
            {
                DisplayName = "LED Empty Level",
                FormatString = "0%",
                DefaultValue = 0.0f,
                MinValue = 0.0f,
                MaxValue = 1.0f,
                CoerceCallback = (v) => Math.Max(0.0f, Math.Min(1.0f, v))
            };
            // Occupied and programmer LEDs both default to 0.06, shown as "6%" with this format.
            // Unlike emptyLedLevel, no DefaultValue is set here.
            occupiedLedLevel = new DistributedProperty<float>(0.06f)
            {
                DisplayName = "LED Occupied Level",
                FormatString = "0%",
                MinValue = 0.0f,
                MaxValue = 1.0f,
                CoerceCallback = (v) => Math.Max(0.0f, Math.Min(1.0f, v))
            };
            programmerLedLevel = new DistributedProperty<float>(0.06f)
            {
                DisplayName = "LED Programmer Level",
                FormatString = "0%",
                MinValue = 0.0f,
                MaxValue = 1.0f,
                CoerceCallback = (v) => Math.Max(0.0f, Math.Min(1.0f, v))
            };
            // Selected LEDs default to full level, 1.0, shown as "100%".
            selectedLedLevel = new DistributedProperty<float>(1.0f)
            {
                DisplayName = "LED Selected Level",
                FormatString = "0%",
                MinValue = 0.0f,
                MaxValue = 1.0f,
                CoerceCallback = (v) => Math.Max(0.0f, Math.Min(1.0f, v))
            };
            
            //Wheel settings
            enablePanTiltThreshold = new DistributedProperty<Boolean>(true)
            {
              DisplayName = "Enable Pan Tilt Wheel Threshold"                
            };
            panThreshold = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(5.0f))
            {
                DisplayName = "Pan Threshold",
                CoerseOldCallback = (val, version) =>
                        (version < new Version("1.0.0.0") && val is float)
                            ? AcwTimeSpan.FromSeconds((float)val)
                            : val
            };
            // The tilt threshold feeds WheelAccelerationOptions.TiltThreshold as total seconds
            // once the cache is rebuilt.
            tiltThreshold = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(4.0f))
            {
                DisplayName = "Tilt Threshold",
                CoerseOldCallback = (val, version) =>
                        (version < new Version("1.0.0.0") && val is float)
                            ? AcwTimeSpan.FromSeconds((float)val)
                            : val
            };
            // Sensitivity is clamped to 0..1 and shown as a percentage; the default 0.5 displays
            // as "50%". Writes through WheelsSensitivity clear the acceleration cache via its
            // change handler.
            wheelSensitivity = new DistributedProperty<float>(0.5f)
            {
                DisplayName = "Wheel Sensitivity",
                FormatString = "0%",
                MinValue = 0.0f,
                MaxValue = 1.0f,
                CoerceCallback = (v) => Math.Max(0.0f, Math.Min(1.0f, v))
            };

            // Trackball mappings get only a default value, with no display name, format or bounds.
            trackballXAttribute = new DistributedProperty<Int32>(32);
            trackballYAttribute = new DistributedProperty<Int32>(48);
            trackballZAttribute = new DistributedProperty<Int32>(16);

            //Patch settings.
            autoGroups = new DistributedProperty<bool>(true);

            //Cuelist settings
            listSnapMode = new DistributedProperty<bool>(false)
            {
                DisplayName = "Cue List Snap Mode"
            };
            // Dynamic is the default number style; the NumberStyle summary names Decimal and
            // Fractional as the other options.
            numberStyle = new DistributedProperty<NumberStyleOptions>(NumberStyleOptions.Dynamic)
            {
                DisplayName = "Number Style"
            };
            // Defaults to true. The converters are switched only from
            // TimeCodeDisplayMode_ValueChanged, so they stay in their constructed mode until the
            // property is first changed.
            timeCodeDisplayMode = new DistributedProperty<bool>(true)
            {
                DisplayName = "Time Display Mode"
            };
           
            
            // Both stores are assigned before RegisterInterfaces and Reset run. This keeps them
            // available to anything those calls or the old-settings registration touch.
            ConsoleSettings = settingsProvider;
            this.DistributedProperties = distributedProperties;

            // Registration comes before Reset so the provider knows this object and the edit event
            // before any refresh. With RefreshProperties empty, Reset changes no state here.
            RegisterInterfaces();
            Reset();

            // Registers this controller as a client for loading old user settings, handing it the
            // same distributed properties controller that Load delegates to.
            ILoadOldUserSettingsExtensions.RegisterOldUserSettingsClient(this, distributedProperties);
        }

        /// <summary>
        /// Initialise any show dependant settings when a new show is loaded
        /// </summary>
        public override void InitialiseShow()
        {
            // Nothing to do at present
            base.InitialiseShow();
        }


        /// <summary>
        /// Inform the provider as to which interfaces are handled by this object
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registers this object with the provider, then registers the
            // "TextEdit.EditMenuProperty" event name that RaiseEditPropertyEvent fires.
            Provider.RegisterProvider(this);
            Provider.TryRegisterEvent("TextEdit.EditMenuProperty");
        }

        /// <summary>
        /// Synchronise cached values with those in the executing controller
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        #endregion

        #region "General" properties

        /// <summary>
        /// Whether the system should prompt for a merge/replace decision when a user inputs a record destination
        /// </summary>
        public MergeReplaceSettings PromptForReplace
        {
            // The general-section properties are thin pass-throughs to their distributed fields.
            // Their setters assign Value directly, unlike the wheel setters, which pass owner
            // credentials.
            get { return promptForReplace.Value; }
            set { promptForReplace.Value = value; }
        }

        /// <summary>
        /// The setting of the tempo units
        /// </summary>
        public TempoUnitsSettings TempoUnits
        {
            // Tempo units default to BPM. LoadOldUserSettings reads this one from element text
            // rather than from a value attribute.
            get { return tempoUnits.Value; }
            set { tempoUnits.Value = value; }
        }

        /// <summary>
        /// Settings for whether a temporary speed is active
        /// </summary>
        public bool UseTemporaryChaseSpeed
        {
            // Plain pass-through. The old-settings loader sets it only when the stored attribute
            // parses as a boolean.
            get { return useTemporaryChaseSpeed.Value; }
            set { useTemporaryChaseSpeed.Value = value; }
        }

        /// <summary>
        /// Whether to display halos or not
        /// </summary>
        public bool DisplayHalo
        {
            // Backed by "Setting.DisplayHalo", so the old-settings reflection pass can restore it
            // from a "DisplayHalo" element.
            get { return displayHalo.Value; }
            set { displayHalo.Value = value;}
        }

        /// <summary>
        /// The size of the handle buttons
        /// </summary>
        public HandleButtonSize HandleButtonSize
        {
            // Backed by a "Setting." id. The reflection pass restores it only if its value type is
            // an enum and the stored text names a defined member.
            get { return handleButtonSize.Value; }
            set { handleButtonSize.Value = value; }
        }

        /// <summary>
        /// The text size on Titan.
        /// </summary>
        public DiscreteSize TextSize
        {
            // Text size also sits under "Setting.", so an old "TextSize/@value" entry is applied
            // through the provider by id.
            get { return textSize.Value; }
            set { textSize.Value = value; }
        }

        /// <summary>
        /// The legend drawing setting on Titan.
        /// </summary>
        public bool AutoLegend
        {
            // Defaults to true; restored from an old "AutoLegend" element by the reflection pass.
            get { return autoLegend.Value; }
            set { autoLegend.Value = value; }
        }

        /// <summary>
        /// Whether to mimic Full/Off to Control window and DFADE with Command Entry 
        /// </summary>
        public bool ShowMimics
        {
            // Defaults to false. The old loader reads it from "showMimics/@value".
            get { return showMimics.Value; }
            set { showMimics.Value = value; }
        }

        /// <summary>
        /// Determines whether or not it is 
        /// required to press and hold the Fan page buttons to scroll through the pages of the fan currently.
        /// </summary>
        public bool PressAndHoldForFanEnabled
        {
            // Restored from an old "PressAndHoldForFanEnabled" element because its id begins with
            // "Setting.".
            get { return pressAndHoldForFanEnabled.Value; }
            set { pressAndHoldForFanEnabled.Value = value; }
        }

        /// <summary>
        /// Determines whether the system will automatically update playbacks to any associated palette when creating new cues
        /// If true system will always update, if false system will not update.
        /// </summary>
        public bool AutoUpdatePalettePlaybacks
        {
            // Defaults to true; restored by the reflection pass from
            // "AutoUpdatePalettePlaybacks/@value".
            get { return autoUpdatePalettePlaybacks.Value; }
            set { autoUpdatePalettePlaybacks.Value = value; }
        }
        /// <summary>
        /// Determines whether the system will automatically connect to a specific playback when going to the cue control window
        /// Auto = Both, Manual=Playback1;Nothing=Just stay on same playback 
        /// </summary>
        public AutoConnectPlaybacks AutoConnect
        {
            // Defaults to Both. Older saves stored a boolean here, which LoadOldUserSettings maps
            // to Both or None.
            get { return autoConnect.Value; }
            set { autoConnect.Value = value; }
        }

        /// <summary>
        /// Determines whether the system will automatically connect from cue control
        /// to edit the selected cue when the selected playback is cued up with a cue
        /// </summary>
        public AutoConnectPlaybacks AutoViewOnConnect
        {
            // Defaults to None and is not read by LoadOldUserSettings.
            get { return autoViewOnConnect.Value; }
            set { autoViewOnConnect.Value = value; }
        }

        /// <summary>
        /// Determines whether the system requires double tap of cue buttons to delete a cue instead on single tap deleting the default.
        /// If true single tap will default delete.
        /// </summary>
        public bool DeleteDefault
        {
            // Defaults to true and is not read by the old-settings loader.
            get { return deleteDefault.Value; }
            set { deleteDefault.Value = value; }
        }
        
        /// <summary>
        /// Determines how long a stream is kept in memory before it is disposed
        /// </summary>
        public AcwTimeSpan PreloadTime
        {
            // Reads and writes a time span. The old loader builds it from a float number of
            // seconds parsed with the invariant culture.
            get { return preloadTime.Value; }
            set { preloadTime.Value = value; }
        }
        /// <summary>
        /// Sets whether or not single levels entry should be enabled
        /// </summary>
        public bool SingleDigitLevels
        {
            // Set by the old loader from "singleDigitLevels/@value" when that attribute parses as
            // a boolean.
            get { return singleDigitLevels.Value; }
            set { singleDigitLevels.Value = value; }
        }

        /// <summary>
        /// Whether to prompt to park or not
        /// </summary>
        public bool PromptForPark
        {
            // Defaults to true. The old loader reads it from "promptForPark/@value".
            get { return promptForPark.Value; }
            set { promptForPark.Value = value; }
        }
        #endregion

        #region Clear Settings Menu

        //Clear Settings
        /// <summary>
        /// Quick access to Clear settings.
        /// </summary>
        public bool ClearResetMask
        {
            // The clear flags are filled by the old loader from child elements of a "clear" node,
            // not by the reflection pass.
            get { return clearResetMask.Value; }
            set { clearResetMask.Value = value; }
        }

        /// <summary>
        /// Defaults to false, so preset levels are kept unless this is switched on.
        /// </summary>
        public bool ClearPresets
        {
            get { return clearPresets.Value; }
            set { clearPresets.Value = value; }
        }

        /// <summary>
        /// Defaults to false, so clearing does not also release unless this is switched on.
        /// </summary>
        public bool ClearRelease
        {
            get { return clearRelease.Value; }
            set { clearRelease.Value = value; }
        }

        /// <summary>
        /// Defaults to true; the old loader reads it from "clear/clearRateSettings", handled the
        /// same way as the other clear flags.
        /// </summary>
        public bool ClearRateSettings
        {
            get { return clearRateSettings.Value; }
            set { clearRateSettings.Value = value; }
        }

        /// <summary>
        /// The old loader reads this from an element named "cueTimes" under "clear", not
        /// "clearCueTimes".
        /// </summary>
        public bool ClearCueTimes
        {
            get { return clearCueTimes.Value; }
            set { clearCueTimes.Value = value; }
        }

        //Locate Settings
        public bool LocateResetMask
        {
            // Locate flags are not read by LoadOldUserSettings; they come only from the
            // distributed properties load.
            get { return locateResetMask.Value; }
            set { locateResetMask.Value = value; }
        }

        public Boolean LocateClearAttributes
        {
            // Defaults to false, so locate keeps attributes unless this is enabled.
            get { return locateClearAttributes.Value; }
            set { locateClearAttributes.Value = value; }
        }

        public Boolean IncludeCueTimes
        {
            // Its "Setting.Include.CueTimes" id lets the reflection pass restore it from a
            // "CueTimes" element.
            get { return includeCueTimes.Value; }
            set { includeCueTimes.Value = value; }
        }
        #endregion

        #region Palette Settings
        //Palette settings

        public bool QuickPalettesEnabled
        {
            // Defaults to true; restored by the reflection pass from "Enabled/@value", because
            // only the last segment of its id is used.
            get { return quickPalettesEnabled.Value; }
            set { quickPalettesEnabled.Value = value; }
        }
        #endregion

        #region LaminIntensityDisplay setup

        /// <summary>
        /// The level properties pass through to fields whose coerce callbacks clamp writes into
        /// 0..1.
        /// </summary>
        public float EmptyLevel
        {
            get { return emptyLedLevel.Value; }
            set { emptyLedLevel.Value = value; }
        }

        /// <summary>
        /// Occupied level defaults to 0.06.
        /// </summary>
        public float OccupiedLevel
        {
            get { return occupiedLedLevel.Value; }
            set { occupiedLedLevel.Value = value; }
        }

        /// <summary>
        /// Programmer level defaults to 0.06, the same as the occupied level.
        /// </summary>
        public float ProgrammerLevel
        {
            get { return programmerLedLevel.Value; }
            set { programmerLedLevel.Value = value; }
        }

        /// <summary>
        /// Selected level defaults to 1.0.
        /// </summary>
        public float SelectedLevel
        {
            get { return selectedLedLevel.Value; }
            set { selectedLedLevel.Value = value; }
        }


        #endregion

        #region LED Adjuster functionality

        /// <summary>
        /// Add value to the titan property and set it.
        /// </summary>
        /// <param name="propertyId"></param>
        /// <param name="value"></param>
        [MenuAction("AdjustLevelValue")]
        public void AdjustLevelValue(string propertyId, float value)
        {
            // Reads the current level through the provider by id rather than through a field, so
            // any float property the provider knows can be adjusted, not only the four LED levels.
            float titanProperty = Provider.GetPropertyFloat(propertyId);
            // The incoming value is scaled down by 500. For example, 25 adds 0.05, so 0.40 becomes
            // 0.45; -50 subtracts 0.1.
            titanProperty += (value/500);

            // Clamp to 0..1 before writing. For example, 0.98 plus 0.05 gives 1.03, which is
            // stored as 1.
            if (titanProperty < 0)
            {
                titanProperty = 0;
            }

            if (titanProperty > 1)
            {
                titanProperty = 1;
            }

            // The result is written back through the provider under the same id, not assigned to a
            // field.
            Provider.SetProperty(propertyId, titanProperty);
        }

        #endregion

        #region Wheels

        /// <summary>
        /// Object containing the current acceleration options settings.
        /// Generated fresh each time a threshold setting changes.
        /// Not directly configured by the end user.
        /// </summary>
        public AcwAccelerationOptions WheelAccelerationOptions
        {
            // The first read after any threshold or sensitivity change builds a new options
            // object; later reads return the same instance until the next change nulls the cache.
            get
            {
                if (accelerationOptionsCache == null)
                {
                    // Enabled is always true here; whether thresholds apply depends on
                    // WheelsEnablePanTiltThreshold. The time spans are converted to seconds, so
                    // the 5 s default pan threshold becomes 5.0.
                    accelerationOptionsCache = new AcwAccelerationOptions
                    {
                        Enabled = true,
                        Sensitivity = WheelsSensitivity,
                        UseThresholds = WheelsEnablePanTiltThreshold,
                        PanThreshold = WheelsPanThreshold.TotalSeconds,
                        TiltThreshold = WheelsTiltThreshold.TotalSeconds,
                    };
                }

                // Callers get the shared cached instance, not a copy, until a change handler drops
                // it.
                return accelerationOptionsCache;
            }
        }

        /// <summary>
        /// Controls setting wheels to enable pan tilt threshold
        /// </summary>
        public Boolean WheelsEnablePanTiltThreshold
        {
            // Wheel setters use SetValue with owner credentials rather than assigning Value. The
            // change handler below then clears the acceleration cache.
            get { return enablePanTiltThreshold.Value; }
            set { enablePanTiltThreshold.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// Bound by property id. Clearing the cache makes the next read of WheelAccelerationOptions
        /// pick up the new threshold flag.
        /// </summary>
        [MenuPropertyChanged("Wheels.EnablePanTiltThreshold")]
        void WheelsEnablePanTiltThreshold_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }

        /// <summary>
        /// Controls setting the pan wheel threshold.
        /// </summary>
        public AcwTimeSpan WheelsPanThreshold
        {
            // Pan threshold as a time span; WheelAccelerationOptions converts it to total seconds.
            get { return panThreshold.Value; }
            set { panThreshold.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// Drops the cached options so the new pan threshold is used on the next read.
        /// </summary>
        [MenuPropertyChanged("Wheels.PanThreshold")]
        void WheelsPanThreshold_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }
        
        /// <summary>
        /// Controls setting the tilt wheel threshold.
        /// </summary>
        public AcwTimeSpan WheelsTiltThreshold
        {
            // Tilt threshold as a time span, converted to seconds in the options object.
            get { return tiltThreshold.Value; }
            set { tiltThreshold.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// Same invalidation as the pan handler, for the tilt threshold.
        /// </summary>
        [MenuPropertyChanged("Wheels.TiltThreshold")]
        void WheelsTiltThreshold_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }
        /// <summary>
        /// Controls setting the intensity of the wheels from 0 - 1.
        /// </summary>
        public float WheelsSensitivity
        {
            // Sensitivity in 0..1, clamped by the field's coerce callback.
            get { return wheelSensitivity.Value; }
            set { wheelSensitivity.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// Sensitivity is copied into the cached options, so a change must drop the cache as well.
        /// </summary>
        [MenuPropertyChanged("Wheels.Sensitivity")]
        void WheelsSensitivity_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }

        /// <summary>
        /// Trackball Mapping to Combined ACW [0x301a] property
        /// </summary>
        public Int32 TrackballXAttribute
        {
            // Plain pass-throughs for the trackball mappings; no change handler or cache is
            // involved.
            get { return trackballXAttribute.Value; }
            set { trackballXAttribute.Value = value; }
        }

        /// <summary>
        /// Trackball Mapping to Combined TILT [0x301b] property
        /// </summary>
        public Int32 TrackballYAttribute
        {
            // Defaults to 48.
            get { return trackballYAttribute.Value; }
            set { trackballYAttribute.Value = value; }
        }

        /// <summary>
        /// Trackball Mapping to Combined ZOOM [0x301c] property
        /// </summary>
        public Int32 TrackballZAttribute
        {
            // Defaults to 16.
            get { return trackballZAttribute.Value; }
            set { trackballZAttribute.Value = value; }
        }

        #endregion

        #region Patch

        /// <summary>
        /// Whether to use auto groups or not
        /// </summary>
        public Boolean AutoGroups
        {
            // Patch auto-groups setting; its field sets only a default of true, with no display
            // name.
            get { return autoGroups.Value; }
            set { autoGroups.Value = value; }
        }
        #endregion

        #region CueList Settings

        // Whether we're snapping or storing cues
        public bool ListSnapMode
        {
            // Pass-through for cue list snap mode, which defaults to false.
            get { return listSnapMode.Value; }
            set { listSnapMode.Value = value; }
        }

        /// <summary>
        /// Numerical formatting on CueLists and DisplayBoxes.
        /// the options are Dynamic (default), Decimal or Fractional.
        /// </summary>
        public NumberStyleOptions NumberStyle
        {
            // Pass-through for the number style, which defaults to Dynamic.
            get { return numberStyle.Value; }
            set { numberStyle.Value = value; }
        }

        #endregion

        #region TimeConverter

        /// <summary>
        /// Event to allow front ends to get a display mode setting for each controller.
        /// </summary>
        public event EventHandler<Handles.EventArgs<bool>> TimeCodeDisplayModeChanged;

        /// <summary>
        /// Whether to use timecode format, of seconds and beats.
        /// </summary>
        public bool TimeCodeDisplayMode
        {
            // Changes reach TimeCodeDisplayMode_ValueChanged through the "TimeCodeDisplayMode"
            // menu id.
            get { return this.timeCodeDisplayMode.Value; }
            set { this.timeCodeDisplayMode.Value = value; }
        }
        
        
        /// <summary>
        /// Runs for every change of the timecode property, whoever made it. The three time
        /// converters are always updated; the event below fires only under its extra conditions.
        /// </summary>
        [MenuPropertyChanged("TimeCodeDisplayMode")]
        protected void TimeCodeDisplayMode_ValueChanged(object sender, EventArgs args)
        {
            // All three converters must switch together, or display and input of the same time
            // span would use different formats.
            this.timeConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);
            timeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            wrapAcwTimeSpanMenuPropertyConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            // Only fire the event when the change did not come from the owner, so that the back end connection is updated.
            if (args is ActionParameterChangedEventArgs paramArgs && 
                !ReferenceEquals(paramArgs.Author, MenuPropertyAuthorCredentials.Owner) &&
                (paramArgs.NewValue != null) && TimeCodeDisplayModeChanged != null)
            {
                // Subscribers receive the new mode, read back from the property rather than from
                // the event arguments.
                TimeCodeDisplayModeChanged(this, new Handles.EventArgs<bool>(this.TimeCodeDisplayMode));
            }
        }

        #endregion

        /// <summary>
        /// Sends the edit property event to the TextInput controller, this will open a wheel editing window with the specified property on the first wheel
        /// This version is used for non-playback flavoured properties - playback mode is not switched and property values are not looked up from the currently selected playback controller.
        /// </summary>
        /// <param name="numberOfWheels">Number of wheels to edit</param>
        /// <param name="wideView">Whether the window is wide or not</param>
        /// <param name="property">Property to edit</param>
        /// <param name="finishAction">What to perform to exit the window</param>
        /// <param name="menuStackId">An ID for where the menu stack should open up.</param>
        [MenuAction("RaiseEditPropertyEvent")]
        public void RaiseEditPropertyEvent(int numberOfWheels, bool wideView, MenuProperty property, Action finishAction, string menuStackId)
        {
            // Only one entry, at key 0, so the wheel callback acts only when the reported index is
            // below 1 and always edits the single property passed in.
            Dictionary<int, MenuProperty> wheelValues = new Dictionary<int, MenuProperty>(1);
            wheelValues.Add(0, property);
            // The two strings are passed empty; the window layout comes from the wheel count, the
            // wide flag and the one-entry map.
            WheelViewParameters wheelParams = new WheelViewParameters(numberOfWheels, String.Empty, String.Empty, wideView, wheelValues);

            // The callback is checked by the type of property.Value, so a property whose value is
            // none of AcwTimeSpan, float, int or double ignores wheel movement.
            Provider.FireEvent("TextEdit.EditMenuProperty",
                               new ActionParameter("WheelChangedAction", new Action<double, int, bool, double>(
                                   (delta, index, shiftEnabled, timeDelta) =>
                                        {
                                            if (index < wheelValues.Count)
                                            {
                                                // Time spans move in fixed 0.1 s steps whatever the
                                                // size of delta. For example, 2.0 s turned down
                                                // becomes 1.9 s.
                                                if (property.Value is AcwTimeSpan)
                                                {
                                                    var convertedValue = (MenuProperty<AcwTimeSpan>)wheelValues[index];
                                                    if (convertedValue != null)
                                                    {
                                                        float valInFloat = convertedValue.Value.TotalSeconds;
                                                        // Turning up from a negative time snaps straight to
                                                        // zero instead of climbing in steps.
                                                        if (delta > 0 && valInFloat < 0)
                                                        {
                                                            convertedValue.Value = AcwTimeSpan.Zero;
                                                        }
                                                        else if (delta < 0 && valInFloat == 0)
                                                        {
                                                            // Turning down from exactly zero jumps to the
                                                            // property's DefaultValue, such as 2 s for the
                                                            // preload time, instead of going negative.
                                                            convertedValue.Value = convertedValue.DefaultValue;
                                                        }
                                                        else
                                                        {
                                                            // Step direction comes only from the sign of delta;
                                                            // a delta of exactly 0 counts as downward and
                                                            // subtracts 0.1.
                                                            valInFloat += (delta > 0) ? .1f : -.1f;
                                                            convertedValue.Value = AcwTimeSpan.FromSeconds(valInFloat);
                                                        }
                                                    }
                                                    // Each type branch returns, so only the first
                                                    // matching type is applied.
                                                    return;
                                                }
                                                if (property.Value is float)
                                                {
                                                    var convertedValue = (MenuProperty<float>)wheelValues[index];
                                                    if (convertedValue != null)
                                                    {
                                                        // Floats reuse the double stepping logic and are
                                                        // written with user credentials.
                                                        IncrementFloatMenuProperty((float)delta, (float)timeDelta, shiftEnabled, convertedValue);
                                                    }
                                                    return;
                                                }
                                                if (property.Value is int)
                                                {
                                                    var convertedValue = (MenuProperty<int>)wheelValues[index];
                                                    if (convertedValue != null)
                                                    {
                                                        // Integers step by one per event and are clamped to
                                                        // the property's bounds. For example, at 10 with
                                                        // MaxValue 10, turning up gives 11, which is clamped
                                                        // back to 10.
                                                        int valInFloat = convertedValue.Value;
                                                        valInFloat += (delta > 0) ? 1 : -1;
                                                        valInFloat = Math.Max(Math.Min(valInFloat, convertedValue.MaxValue), convertedValue.MinValue);
                                                        convertedValue.Value = valInFloat;
                                                    }
                                                    return;
                                                }
                                                if (property.Value is double)
                                                {
                                                    var convertedValue = (MenuProperty<double>)wheelValues[index];
                                                    if (convertedValue != null)
                                                    {
                                                        // Doubles go through the shared stepping logic
                                                        // without casting.
                                                        IncrementDoubleMenuProperty(delta, timeDelta, shiftEnabled, convertedValue);
                                                    }
                                                }
                                            }
                                        })),
                               new ActionParameter("WheelParameters", wheelParams),
                               new ActionParameter("FinishAction", finishAction),
                               new ActionParameter("MenuStackId", menuStackId),
                               new ActionParameter("SourceProperty", property));
        }

        /// <summary>
        /// Narrows the double result of IncrementDoubleProperty back to float. The write uses user
        /// credentials, so change handlers see it as coming from outside the owner.
        /// </summary>
        private static void IncrementFloatMenuProperty(float increment, float timeDelta, Boolean shiftEnabled,
                                                        MenuProperty<float> property)
        {
            float value = (float)IncrementDoubleProperty(increment, timeDelta, shiftEnabled, property.MaxValue, property.MinValue, property.Value, property.FormatString);
            property.SetValue(value, MenuPropertyAuthorCredentials.User);
        }

        /// <summary>
        /// Double counterpart of IncrementFloatMenuProperty, writing with the same user
        /// credentials.
        /// </summary>
        private static void IncrementDoubleMenuProperty(double increment, double timeDelta, bool shiftEnabled,
                                                        MenuProperty<double> property)
        {
            double value = IncrementDoubleProperty(increment, timeDelta, shiftEnabled, property.MaxValue, property.MinValue, property.Value, property.FormatString);
            property.SetValue(value, MenuPropertyAuthorCredentials.User);
        }

        /// <summary>
        /// Chooses the step size by the span of the property's bounds: spans of 1 or less are
        /// treated as fractions, and wider spans use the wheel acceleration path.
        /// </summary>
        private static double IncrementDoubleProperty(double increment, double timeDelta, bool shiftEnabled, double maxValue, double minValue, double currentValue, string formatString)
        {
            // The span decides the branch. A 0..1 level gives 1 and takes the fractional path; a
            // range such as 0..255 takes the wheel path.
            double valueRange = maxValue - minValue;

            // Some double properties don't represent percentages. Allow absolute increments to be used in these cases.
            double newValue = currentValue;

            // Spans of zero or less also take this branch; with both bounds 0 every result clamps
            // to 0.
            if (valueRange <= 1)
            {
                // This is a percentage or a progressive-disclosed percentage - don't do billions of odd percentages, use 25% (5 * 5%) for gross movements as per other wheels
                newValue += increment * 5;
                // Fractional step: the increment is multiplied by 5 and clamped. For example, 0.50
                // with an increment of 0.02 becomes 0.60.
                newValue = Math.Max(Math.Min(newValue, maxValue), minValue);
            }
            else
            {
                // This is not a range property. Use the default wheel movement settings.
                increment = increment * 375;

                // These locals receive the wheel settings for this movement, worked out from the
                // elapsed time and the shift state.
                bool enableAcceleration;
                double panThreshold;
                double tiltThreshold;
                double sensitivityLevel;
                // The wheel settings are fetched for each movement, so they depend on timeDelta
                // and shiftEnabled at the moment of the call.
                WheelController.GetWheelSettings(timeDelta, shiftEnabled, out enableAcceleration, out panThreshold, out tiltThreshold, out sensitivityLevel);

                // The increment was already scaled by 375, so 0.02 arrives as 7.5. The fixture
                // editor helper applies the acceleration settings, the bounds and the format
                // string.
                newValue = FixtureEditor.IncrementDoubleProperty(increment, null, 0, enableAcceleration, panThreshold, tiltThreshold,
                                                                    sensitivityLevel, null, null, maxValue, minValue,
                                                                    currentValue, formatString);
            }
            // Returns the unwritten value; the callers above perform the write.
            return newValue;
        }

        #region Overrides

        /// <summary>
        /// Name of the XML node that correspond's to a controller's state
        /// </summary>
        public override string XmlNodeName
        {
            // The same node name is checked by both Load and LoadOldUserSettings.
            get
            {
                // Element name that marks this controller's state in saved XML.
                return "settingsController";
            }
        }

        /// <summary>
        /// Load the state of the controller from XML
        /// </summary>
        /// <param name="node">Xml node containing the state of the controller</param>
        /// <param name="titanUpdated">True if the Titan copy of this controller was changed as it was loaded, if the controller is not in Titan, set this to true.</param>
        public override void Load(System.Xml.XmlNode node, out bool titanUpdated)
        {
            // Verify that we are dealing with the correct type
            if (node == null || node.Name != XmlNodeName)
            {
                // A null node and a node with any other name both throw before anything is loaded.
                throw new ApplicationException("Attempt to load a SettingsController from a node that isn't a " +
                                               XmlNodeName);
            }
            // For now - all loading is done by the properties controller

            this.DistributedProperties.Load(node, out titanUpdated);
        }

        /// <summary>
        /// Resets the whole of titan to its initial state.
        /// </summary>
        public override void Reset()
        {
            // RefreshProperties has an empty body, so Reset changes no state in this class.
            RefreshProperties();
        }
        #endregion

        #region ITitanController interface

        /// <summary>
        /// Assigning the session re-targets event handlers and pushes the same session down to
        /// every child that is itself a Titan controller.
        /// </summary>
        public ITitanSession Session
        {
            // Returns the last assigned session, which may be null.
            get { return session; }
            set
            {
                // Unsubscribing first means assigning the same session twice leaves exactly one
                // subscription of each handler.
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                // The field is replaced before subscribing, so a Connected event raised later
                // reads the new session in OnSessionConnected.
                session = value;

                if (session != null)
                {
                    // The handlers are attached only to a non-null session; assigning null just
                    // detaches from the old one.
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }

                // childControllers come from the base controller. Children that are not Titan
                // controllers are skipped.
                foreach (var child in childControllers)
                {
                    var titanChild = child as ITitanController;
                    if (titanChild != null)
                    {
                        // Children receive the raw value, including null, so they detach too.
                        titanChild.Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Wrapper around the titan client.
        /// </summary>
        protected virtual IFixtures TitanFixtures
        {
            // Gives callers the fixtures client without exposing the adaptor.
            get
            {
                // While disconnected the adaptor is null, so this returns null and callers must
                // check for it.
                if (titanFixturesClient != null)
                {
                    return titanFixturesClient.Client;
                }
                return null;
            }
        }

        /// <summary>
        /// Fetches a fresh fixtures client from the current session each time the connection is
        /// made.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            titanFixturesClient = Session.GetClient<IFixtures>();
        }

        /// <summary>
        /// Drops the client on disconnect so TitanFixtures returns null until the next connect.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            titanFixturesClient = null;
        }
        #endregion

        #region ILoadOldUserSettings interface

        /// <summary>
        /// Maps the older XML layout onto the current properties. Each setting is applied only when
        /// its node exists and its text parses, so anything missing or malformed keeps its current
        /// value.
        /// </summary>
        public void LoadOldUserSettings(System.Xml.XmlNode node)
        {
            // Same guard as Load: a null node or a node with another name throws
            // ApplicationException.
            if (node == null || node.Name != XmlNodeName)
            {
                throw new ApplicationException("Attempt to load a SettingsController from a node that isn't a " +
                                               XmlNodeName);
            }

            // Most old settings are stored in a "value" attribute on a child element named after
            // the setting.
            XmlNode subNode = node.SelectSingleNode("promptForReplace/@value");
            if (subNode != null && Enum.IsDefined(typeof(MergeReplaceSettings), subNode.Value))
            {
                // Enum.Parse runs only after IsDefined accepts the exact text, so a stored name
                // that is not a member leaves the setting unchanged.
                PromptForReplace = (MergeReplaceSettings) Enum.Parse(typeof (MergeReplaceSettings), subNode.Value);
            }
            // Tempo units are read from the element's text content, not from a value attribute.
            subNode = node.SelectSingleNode("tempoUnits/text()");
            if (subNode != null)
            {
                TempoUnits = (TempoUnitsSettings) Enum.Parse(typeof (TempoUnitsSettings), subNode.Value);
            }
            subNode = node.SelectSingleNode("useTemporaryChaseSpeed/@value");
            // valueBool is shared by every boolean parse below and is reset on each TryParse.
            bool valueBool;
            if (subNode != null && Boolean.TryParse(subNode.Value, out valueBool))
            {
                UseTemporaryChaseSpeed = valueBool;
            }
            // Show mimics uses the same attribute pattern as the other booleans.
            subNode = node.SelectSingleNode("showMimics/@value");
            if (subNode != null && Boolean.TryParse(subNode.Value, out valueBool))
            {
                ShowMimics = valueBool;
            }
            // The element name here is lower-case "autoconnect", and XPath names are
            // case-sensitive.
            subNode = node.SelectSingleNode("autoconnect/@value");
            if (subNode != null)
            {
                // A current-style entry holding an enum name is tried first.
                if (Enum.IsDefined(typeof(AutoConnectPlaybacks), subNode.Value))
                {
                    // For example, the text "None" becomes AutoConnectPlaybacks.None directly.
                    AutoConnect = (AutoConnectPlaybacks)Enum.Parse(typeof(AutoConnectPlaybacks), subNode.Value);
                }
                else if (Boolean.TryParse(subNode.Value, out valueBool))
                {
                    // This case is for prior settings where the value was either true or false.
                    AutoConnect = valueBool ? AutoConnectPlaybacks.Both : AutoConnectPlaybacks.None;
                }
            }
            // Single-digit levels are read the same way as the other old booleans.
            subNode = node.SelectSingleNode("singleDigitLevels/@value");
            if (subNode != null && Boolean.TryParse(subNode.Value, out valueBool))
            {
                SingleDigitLevels = valueBool;
            }
            // Prompt-to-park uses the same attribute pattern.
            subNode = node.SelectSingleNode("promptForPark/@value");
            if (subNode != null && Boolean.TryParse(subNode.Value, out valueBool))
            {
                PromptForPark = valueBool;
            }
            // The preload time is stored as a float number of seconds.
            subNode = node.SelectSingleNode("preloadTime/@value");
            float valueFloat;
            // Parsing uses the invariant culture, so "2.5" means 2.5 seconds under any system
            // locale.
            if (subNode != null &&
                float.TryParse(subNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out valueFloat))
            {
                // Sets the time span through the public property, like the other explicit reads.
                PreloadTime = AcwTimeSpan.FromSeconds(valueFloat);
            }


            // The fixture clear flags sit in a nested "clear" element; if it is absent, all four
            // keep their values.
            var clearSettings = node.SelectSingleNode("clear");
            if (clearSettings != null)
            {
                // Each clear flag is read only when its element and value attribute exist.
                subNode = clearSettings.SelectSingleNode("clearResetMask/@value");
                if (subNode != null)
                {
                    valueBool = false;
                    if (Boolean.TryParse(subNode.Value, out valueBool))
                    {
                        ClearResetMask = valueBool;
                    }
                }
                // Zero-preset flag from the old clear section.
                subNode = clearSettings.SelectSingleNode("clearPresets/@value");
                if (subNode != null)
                {
                    valueBool = false;
                    if (Boolean.TryParse(subNode.Value, out valueBool))
                    {
                        ClearPresets = valueBool;
                    }
                }
                // Release flag from the old clear section.
                subNode = clearSettings.SelectSingleNode("clearRelease/@value");
                if (subNode != null)
                {
                    valueBool = false;
                    if (Boolean.TryParse(subNode.Value, out valueBool))
                    {
                        ClearRelease = valueBool;
                    }
                }
                // The old element for the clear cue-times flag is named "cueTimes".
                subNode = clearSettings.SelectSingleNode("cueTimes/@value");
                if (subNode != null)
                {
                    valueBool = false;
                    if (Boolean.TryParse(subNode.Value, out valueBool))
                    {
                        ClearCueTimes = valueBool;
                    }
                }
            }

            //Load all the old "Setting." properties.
            var fieldInfo = this.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            // Scans every private and protected instance field for menu property attributes and
            // applies any whose id starts with "Setting".
            foreach (var field in fieldInfo)
            {
                // Attributes are requested including inherited ones; each matching attribute is
                // handled on its own.
                foreach (MenuPropertyAttribute attribute in field.GetCustomAttributes(typeof(MenuPropertyAttribute), true))
                {
                    // The full provider id combines this type with the attribute id, so the value
                    // is written through the provider rather than through the field.
                    string propertyId = ScriptExecutor.CombinePropertyId(GetType(), attribute.PropertyId);

                    // Only the first and last segments are used. For example,
                    // "Setting.Led.EmptyLevel" qualifies and is looked up as "EmptyLevel/@value".
                    var splitId = attribute.PropertyId.Split('.');

                    // Ids without a dot, and ids whose first segment differs, such as
                    // "Wheels.Sensitivity", are skipped.
                    if (splitId.Length > 1 && splitId[0] == "Setting")
                    {
                        // Lookup uses only the last segment, so "Setting.QuickPalettes.Enabled"
                        // reads "Enabled/@value" from the old node.
                        subNode = node.SelectSingleNode(string.Format("{0}/@value", splitId[splitId.Length - 1]));
                        if (subNode != null)
                        {
                            // Only fields of a generic type with one type argument, such as
                            // DistributedProperty<T>, are handled; T picks the parser.
                            if (field.FieldType.IsGenericType)
                            {
                                var genericTypes = field.FieldType.GetGenericArguments();
                                if (genericTypes.Length == 1)
                                {
                                    var innerType = genericTypes[0];
                                    // float is tested first, so a float field is never handled by
                                    // the later branches.
                                    if (innerType.IsAssignableFrom(typeof(float)))
                                    {
                                        if (
                                            float.TryParse(subNode.Value,
                                                           NumberStyles.Any, CultureInfo.InvariantCulture,
                                                           out valueFloat))
                                        {
                                            // Floats are parsed with the invariant culture; for
                                            // example "0.06" sets the level to 0.06, which the
                                            // coerce callback keeps in range.
                                            Provider.SetProperty(propertyId, valueFloat);
                                        }
                                    } 
                                    else if (innerType.IsAssignableFrom(typeof(int)))
                                    {
                                        // Integers are parsed with int.TryParse and no explicit
                                        // culture.
                                        int valueInt;
                                        if(int.TryParse(subNode.Value, out valueInt))
                                        {
                                            Provider.SetProperty(propertyId, valueInt);
                                        }                                       
                                    } 
                                    else if (innerType.IsAssignableFrom(typeof(bool)))
                                    {
                                        // Booleans go through bool.TryParse, as in the explicit
                                        // reads above.
                                        if (bool.TryParse(subNode.Value, out valueBool))
                                        {
                                            Provider.SetProperty(propertyId, valueBool);
                                        }
                                    } 
                                    else if (typeof(Enum).IsAssignableFrom(innerType))
                                    {
                                        // For enum types the stored text must name a defined
                                        // member; anything else is ignored.
                                        if(Enum.IsDefined(innerType, subNode.Value))
                                        {
                                            // The parsed enum value is passed boxed to the
                                            // provider under the combined id.
                                            Provider.SetProperty(propertyId, Enum.Parse(innerType, subNode.Value));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region IConsoleSettings interface

        /// <summary>
        /// Provides access to the Settings Data Store
        /// </summary>
        public IConsoleSettingsProvider ConsoleSettings { get; set; }

        /// <summary>
        /// Property for accessing the distributed settings
        /// </summary>
        public DistributedPropertiesController DistributedProperties { get; set; }


        /// <summary>
        /// Save any user settings that need to be loaded to the stream
        /// </summary>
        /// <param name="writer">The stream to save the settings to</param>
        public void SaveUserSettings(System.Xml.XmlWriter writer)
        {

        }
        #endregion
    }
}
