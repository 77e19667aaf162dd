/*
 * Holds the console's per-user preferences as distributed properties and exposes them to the menu
 * system, wheel editing and old-format settings files. The constructor creates every property with
 * its default value and display name, plus shared time and number converters, then registers the
 * instance with Provider, which finds the attributed fields and change handlers. Wheel sensitivity
 * and threshold values feed a cached acceleration-options object that the change handlers discard
 * whenever one of them changes. RaiseEditPropertyEvent hands a single property to the text-edit
 * wheel view together with a callback that steps its value. Settings arrive either through
 * DistributedProperties.Load or through LoadOldUserSettings, which maps old XML elements onto the
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.TextInput;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Publishes its menu properties, actions and converters to the menu system, and also acts as a
    /// Titan controller that follows the session and an old-settings loader.
    /// </summary>
    [MenuProvider("UserSettings")]
    public class SettingsController : DistributedController, ITitanController, ILoadOldUserSettings
    {
        #region Construction

        /// <summary>
        /// Every readonly property and converter field is assigned before RegisterInterfaces hands
        /// this instance to Provider, so none of the attributed fields is null when it is
        /// registered. The old-settings client is registered last, once the properties and their
        /// defaults already exist.
        /// </summary>
        public SettingsController(IConsoleSettingsProvider settingsProvider, DistributedPropertiesController distributedProperties)
        {
            // Both time converters use the same track-time usage key and a zero default time. This
            // one produces the hours-minutes-seconds display form; the next one produces the input
            // form used while typing.
            this.timeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.TrackTime, "*"))
            {
                DisplayMode = AcwTimeSpanConverter.DisplayFormat.HoursMinutesSeconds,
                DefaultTime = AcwTimeSpan.Zero
            };

            this.timeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.TrackTime, "*"))
            {
                DisplayMode = AcwTimeSpanConverter.DisplayFormat.HoursMinutesSecondsInput,
                DefaultTime = AcwTimeSpan.Zero
            };

            // The float and int converters are created with no settings, so any format they apply
            // comes from the property they are used on.
            this.floatConverter = new FormatedMenuPropertyConverter();
            this.intConverter = new FormatedMenuPropertyConverter();
            // These three unwrap converters are exposed under names beginning with "Wrap"; only
            // the time-span one is switched between time-code modes in
            // TimeCodeDisplayMode_ValueChanged.
            this.wrapAcwTimeSpanMenuPropertyConverter = new UnwrapAcwTimeSpanMenuPropertyConverter();
            this.wrapAcwBeatCountMenuPropertyConverter = new UnwrapAcwBeatCountMenuPropertyConverter();
            this.wrapMenuPropertyConverter = new UnwrapFormatedMenuPropertyConverter();

            // Each DistributedProperty is built from its default value, and DisplayName gives the
            // label shown for it. Most defaults here are booleans, enums or seconds.
            promptForReplace = new DistributedProperty<MergeReplaceSettings>(MergeReplaceSettings.AlwaysPrompt) { DisplayName = "Prompt For Merge" };
            tempoUnits = new DistributedProperty<TempoUnitsSettings>(TempoUnitsSettings.BPM) { DisplayName = "Tempo Units" };
            lockScreenImage = new DistributedProperty<AcwGraphicId>(new AcwGraphicId()) { DisplayName = "Lock Screen" };
            useTemporaryChaseSpeed = new DistributedProperty<bool>(false) { DisplayName = "Use Temporary Speed" };
            displayHalo = new DistributedProperty<bool>(true) { DisplayName = "Display Halos" };
            handleButtonSize = new DistributedProperty<HandleButtonSize>(HandleButtonSize.Normal) { DisplayName = "Handle Button Size" };
            textSize = new DistributedProperty<DiscreteSize>(DiscreteSize.Normal) { DisplayName = "Text Size" };
            autoLegend = new DistributedProperty<bool>(true) { DisplayName = "Auto Legend" };
            showMimics = new DistributedProperty<bool>(false) { DisplayName = "Show Mimics" };
            pressAndHoldForFanEnabled = new DistributedProperty<bool>(false) { DisplayName = "Fan Press and Hold" };
            autoUpdatePalettePlaybacks = new DistributedProperty<bool>(true) { DisplayName = "Auto Update Playbacks To Palettes" };
            autoConnect = new DistributedProperty<AutoConnectPlaybacks>(AutoConnectPlaybacks.Both) { DisplayName = "Auto Connect" };
            autoViewOnConnect = new DistributedProperty<AutoConnectPlaybacks>(AutoConnectPlaybacks.None) { DisplayName = "Auto View On Connect" };
            deleteDefault = new DistributedProperty<bool>(true) { DisplayName = "Double Tap Delete Default" };
            preloadTime = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(2)) { DisplayName = "Preload Time", DefaultValue = AcwTimeSpan.FromSeconds(2), CoerseOldCallback = delegate(object val, Version version) { return version >= new Version("1.0.0.0") || !(val is float) ? val : AcwTimeSpan.FromSeconds((float) val); } };
            singleDigitLevels = new DistributedProperty<bool>(false) { DisplayName = "Single Digit Level Entry" };
            promptForPark = new DistributedProperty<bool>(true) { DisplayName = "Prompt To Park" };

            // This group of flags sets what a clear of the programmer resets. Four of them are
            // also read from the "clear" element in LoadOldUserSettings.
            clearResetMask = new DistributedProperty<bool>(true) { DisplayName = "Reset Clear Mask" };
            clearPresets = new DistributedProperty<bool>(false) { DisplayName = "Zero Preset Levels" };
            clearRelease = new DistributedProperty<bool>(false) { DisplayName = "Release on Clear" };
            clearRateSettings = new DistributedProperty<bool>(true) { DisplayName = "Clear Rate Settings" };
            clearCueTimes = new DistributedProperty<bool>(true) { DisplayName = "Clear Cue Times" };
            clearDirection = new DistributedProperty<bool>(true) { DisplayName = "Clear Direction" };

            locateResetMask = new DistributedProperty<bool>(true) { DisplayName = "Locate Auto Reset Mask" };
            locateClearAttributes = new DistributedProperty<bool>(false) { DisplayName = "Clear Locate Attributes" };

            includeCueTimes = new DistributedProperty<bool>(true) { DisplayName = "Include Cue Times" };

            quickPalettesEnabled = new DistributedProperty<bool>(true) { DisplayName = "Quick Palettes Enabled"};

            // The LED levels are fractions from 0 to 1, shown as percentages through the "0%"
            // format. CoerceCallback clamps any input into that range, so 1.3 becomes 1 and -0.2
            // becomes 0.
            emptyLedLevel = new DistributedProperty<float>(0) { DisplayName = "LED Empty Level", FormatString = "0%", DefaultValue = 0, MinValue = 0, MaxValue = 1, CoerceCallback = v => Math.Max(0, Math.Min(1, v)) };
            occupiedLedLevel = new DistributedProperty<float>(0.06f) { DisplayName = "LED Occupied Level", FormatString = "0%", MinValue = 0, MaxValue = 1, CoerceCallback = v => Math.Max(0, Math.Min(1, v)) };
            occupiedLedColour = new DistributedProperty<AcwColour>(new AcwColour(255, 255, 0, 0)) { DisplayName = "LED Occupied Colour" };
            programmerLedLevel = new DistributedProperty<float>(0.06f) { DisplayName = "LED Programmer Level", FormatString = "0%", MinValue = 0, MaxValue = 1, CoerceCallback = v => Math.Max(0, Math.Min(1, v)) };
            selectedLedLevel = new DistributedProperty<float>(1.0f) { DisplayName = "LED Selected Level", FormatString = "0%", MinValue = 0, MaxValue = 1, CoerceCallback = v => Math.Max(0, Math.Min(1, v)) };

            enablePanTiltThreshold = new DistributedProperty<bool>(true) { DisplayName = "Enable Pan Tilt Wheel Threshold"};
            panThreshold = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(5)) { DisplayName = "Pan Threshold", CoerseOldCallback = delegate(object val, Version version) { return version >= new Version("1.0.0.0") || !(val is float) ? val : AcwTimeSpan.FromSeconds((float) val); } };
            tiltThreshold = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(4)) { DisplayName = "Tilt Threshold", CoerseOldCallback = delegate(object val, Version version) { return version >= new Version("1.0.0.0") || !(val is float) ? val : AcwTimeSpan.FromSeconds((float) val); } };
            // Wheel sensitivity is a 0..1 fraction clamped the same way as the LED levels. It is
            // copied into WheelAccelerationOptions.Sensitivity.
            wheelSensitivity = new DistributedProperty<float>(0.5f) { DisplayName = "Wheel Sensitivity", FormatString = "0%", MinValue = 0, MaxValue = 1, CoerceCallback = v => Math.Max(0, Math.Min(1, v)) }; 
            // These four attribute numbers and autoGroups are created without a display name or a
            // range.
            trackballXAttribute = new DistributedProperty<int>(32);
            trackballYAttribute = new DistributedProperty<int>(48);
            trackballZAttribute = new DistributedProperty<int>(16);
            levelWheelXAttribute = new DistributedProperty<int>(16);
            autoGroups = new DistributedProperty<bool>(true);
            listSnapMode = new DistributedProperty<bool>(false) { DisplayName = "Cue List Snap Mode" };
            numberStyle = new DistributedProperty<NumberStyleOptions>(NumberStyleOptions.Dynamic) { DisplayName = "Number Style" };
            timeCodeDisplayMode = new DistributedProperty<bool>(true) { DisplayName = "Time Display Mode" };

            // Both timeline lengths set DefaultValue to the same span as their initial value, so a
            // reset to default gives 2 and 5 seconds.
            this.defaultTriggerLengthProperty = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(2)) { DisplayName = "Default Trigger Length", DefaultValue = AcwTimeSpan.FromSeconds(2) };
            this.skipLengthProperty = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(5)) { DisplayName = "Skip Length", DefaultValue = AcwTimeSpan.FromSeconds(5) };
            cueListSecondaryFaderModeProperty = new DistributedProperty<CueListSecondaryFaderMode>(CueListSecondaryFaderMode.EffectRateMultiplier) { DisplayName = "Cue List Secondary Fader Mode", DefaultValue = CueListSecondaryFaderMode.EffectRateMultiplier };
            externalScreenWorkspaces = new DistributedProperty<bool>(true) { DisplayName = "External Screen Workspace Shortcuts"};

            // These three collapsed flags are protected rather than private, so derived
            // controllers can reach the backing properties directly.
            this.TopRightCollapsedProp = new DistributedProperty<bool>(false);
            this.TopLeftCollapsedProp = new DistributedProperty<bool>(false);
            this.BottomLeftCollapsedProp = new DistributedProperty<bool>(false);

            this.ConsoleSettings = settingsProvider;
            this.DistributedProperties = distributedProperties;

            // RegisterInterfaces runs before Reset, so Provider already knows this controller when
            // the properties are refreshed.
            this.RegisterInterfaces();
            this.Reset();
            this.RegisterOldUserSettingsClient(distributedProperties);
        }

        #endregion Construction

        public override void InitialiseShow()
        {
            base.InitialiseShow();
        }

        /// <summary>
        /// Registers this instance under "UserSettings.Controller" and as a provider of menu
        /// members. It also makes sure the text-edit event exists before RaiseEditPropertyEvent
        /// fires it.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("UserSettings.Controller", this);
            Provider.RegisterProvider(this);

            // TryRegisterEvent is used because another controller may register the same event name
            // first.
            Provider.TryRegisterEvent("TextEdit.EditMenuProperty");
        }

        /// <summary>
        /// Has an empty body here, so Reset (which calls it) changes nothing unless a derived class
        /// overrides it.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        /// <summary>
        /// Each setting pairs a private DistributedProperty carrying the menu id with a public
        /// wrapper property that reads and writes its Value. Visibility None keeps the ids out of
        /// the public menu API listing.
        /// </summary>
        [MenuProperty("PromptForReplace", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<MergeReplaceSettings> promptForReplace;
        public MergeReplaceSettings PromptForReplace
        {
            get { return this.promptForReplace.Value; }
            set { this.promptForReplace.Value = value; }
        }

        [MenuProperty("TempoUnits", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<TempoUnitsSettings> tempoUnits;
        public TempoUnitsSettings TempoUnits
        {
            get { return this.tempoUnits.Value; }
            set { this.tempoUnits.Value = value; }
        }

        /// <summary>
        /// The lock-screen graphic setter only writes when the new id differs from the current one,
        /// so setting the same id again does not assign to the distributed property.
        /// </summary>
        [MenuProperty("LockScreenImage", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<AcwGraphicId> lockScreenImage;
        public AcwGraphicId LockScreenImage
        {
            get { return this.lockScreenImage.Value; }
            set
            {
                if (this.lockScreenImage.Value != value)
                {
                    this.lockScreenImage.Value = value;
                }
            }
        }

        [MenuProperty("UseTemporaryChaseSpeed", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> useTemporaryChaseSpeed;
        public bool UseTemporaryChaseSpeed
        {
            get { return this.useTemporaryChaseSpeed.Value; }
            set { this.useTemporaryChaseSpeed.Value = value; }
        }

        [MenuProperty("Setting.DisplayHalo", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> displayHalo;
        public bool DisplayHalo
        {
            get { return this.displayHalo.Value; }
            set { this.displayHalo.Value = value; }
        }

        [MenuProperty("Setting.HandleButtonSize", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<HandleButtonSize> handleButtonSize;
        public HandleButtonSize HandleButtonSize
        {
            get { return this.handleButtonSize.Value; }
            set { this.handleButtonSize.Value = value; }
        }

        [MenuProperty("Setting.TextSize", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<DiscreteSize> textSize;
        public DiscreteSize TextSize
        {
            get { return this.textSize.Value; }
            set { this.textSize.Value = value; }
        }

        [MenuProperty("Setting.AutoLegend", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> autoLegend;
        public bool AutoLegend
        {
            get { return this.autoLegend.Value; }
            set { this.autoLegend.Value = value; }
        }

        [MenuProperty("ShowMimics", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> showMimics;
        public bool ShowMimics
        {
            get { return this.showMimics.Value; }
            set { this.showMimics.Value = value; }
        }

        [MenuProperty("Setting.PressAndHoldForFanEnabled", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> pressAndHoldForFanEnabled;
        public bool PressAndHoldForFanEnabled
        {
            get { return this.pressAndHoldForFanEnabled.Value; }
            set { this.pressAndHoldForFanEnabled.Value = value; }
        }

        [MenuProperty("Setting.AutoUpdatePalettePlaybacks", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> autoUpdatePalettePlaybacks;
        public bool AutoUpdatePalettePlaybacks
        {
            get { return this.autoUpdatePalettePlaybacks.Value; }
            set { this.autoUpdatePalettePlaybacks.Value = value; }
        }

        [MenuProperty("AutoConnect", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<AutoConnectPlaybacks> autoConnect;
        public AutoConnectPlaybacks AutoConnect
        {
            get { return this.autoConnect.Value; }
            set { this.autoConnect.Value = value; }
        }

        [MenuProperty("AutoViewOnConnect", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<AutoConnectPlaybacks> autoViewOnConnect;
        public AutoConnectPlaybacks AutoViewOnConnect
        {
            get { return this.autoViewOnConnect.Value; }
            set { this.autoViewOnConnect.Value = value; }
        }

        [MenuProperty("DeleteDefault", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> deleteDefault;
        public bool DeleteDefault
        {
            get { return this.deleteDefault.Value; }
            set { this.deleteDefault.Value = value; }
        }

        [MenuProperty("PreloadTime", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<AcwTimeSpan> preloadTime;
        public AcwTimeSpan PreloadTime
        {
            get { return this.preloadTime.Value; }
            set { this.preloadTime.Value = value; }
        }

        [MenuProperty("SingleDigitLevels", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> singleDigitLevels;
        public bool SingleDigitLevels
        {
            get { return this.singleDigitLevels.Value; }
            set { this.singleDigitLevels.Value = value; }
        }

        [MenuProperty("PromptForPark", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> promptForPark;
        public bool PromptForPark
        {
            // Prompt-to-park defaults to true and can also be loaded from an old "promptForPark"
            // element.
            get { return this.promptForPark.Value; }
            set { this.promptForPark.Value = value; }
        }

        /// <summary>
        /// The clear and locate options use "Programmer.Editor.Fixtures..." ids rather than
        /// "Setting...", so the reflection pass in LoadOldUserSettings skips them.
        /// </summary>
        [MenuProperty("Programmer.Editor.Fixtures.Clear.ResetMask", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> clearResetMask;
        public bool ClearResetMask
        {
            get { return this.clearResetMask.Value; }
            set { this.clearResetMask.Value = value; }
        }

        [MenuProperty("Programmer.Editor.Fixtures.Clear.Presets", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> clearPresets;
        public bool ClearPresets
        {
            get { return this.clearPresets.Value; }
            set { this.clearPresets.Value = value; }
        }

        [MenuProperty("Programmer.Editor.Fixtures.Clear.Release", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> clearRelease;
        public bool ClearRelease
        {
            get { return this.clearRelease.Value; }
            set { this.clearRelease.Value = value; }
        }

        [MenuProperty("Programmer.Editor.Fixtures.Clear.RateSettings", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> clearRateSettings;
        public bool ClearRateSettings
        {
            get { return this.clearRateSettings.Value; }
            set { this.clearRateSettings.Value = value; }
        }

        [MenuProperty("Programmer.Editor.Fixtures.Clear.CueTimes", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> clearCueTimes;
        public bool ClearCueTimes
        {
            get { return this.clearCueTimes.Value; }
            set { this.clearCueTimes.Value = value; }
        }

        [MenuProperty("Programmer.Editor.Fixtures.Clear.Direction", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> clearDirection;
        public bool ClearDirection
        {
            get { return this.clearDirection.Value; }
            set { this.clearDirection.Value = value; }
        }

        [MenuProperty("Programmer.Editor.Fixtures.Locate.ResetMask", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> locateResetMask;
        public bool LocateResetMask
        {
            get { return this.locateResetMask.Value; }
            set { this.locateResetMask.Value = value; }
        }

        [MenuProperty("Programmer.Editor.Fixtures.Locate.ClearAttributes", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> locateClearAttributes;
        public bool LocateClearAttributes
        {
            get { return this.locateClearAttributes.Value; }
            set { this.locateClearAttributes.Value = value; }
        }

        /// <summary>
        /// This "Setting.Include.CueTimes" id makes LoadOldUserSettings look for a top-level
        /// "CueTimes" element. That is separate from the "cueTimes" element inside "clear", because
        /// XML names are case-sensitive.
        /// </summary>
        [MenuProperty("Setting.Include.CueTimes", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> includeCueTimes;
        public bool IncludeCueTimes
        {
            get { return this.includeCueTimes.Value; }
            set { this.includeCueTimes.Value = value; }
        }
        
        [MenuProperty("Setting.QuickPalettes.Enabled", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> quickPalettesEnabled;
        public bool QuickPalettesEnabled
        {
            get { return this.quickPalettesEnabled.Value; }
            set { this.quickPalettesEnabled.Value = value; }
        }

        [MenuProperty("Setting.Led.EmptyLevel", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<float> emptyLedLevel;
        /// <summary>
        /// The public name drops the "Led" prefix that the backing field and its menu id carry; the
        /// same holds for the other LED level wrappers.
        /// </summary>
        public float EmptyLevel
        {
            get { return this.emptyLedLevel.Value; }
            set { this.emptyLedLevel.Value = value; }
        }
        
        [MenuProperty("Setting.Led.OccupiedLevel", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<float> occupiedLedLevel;
        public float OccupiedLevel
        {
            get { return this.occupiedLedLevel.Value; }
            set { this.occupiedLedLevel.Value = value; }
        }

        [MenuProperty("Setting.Led.OccupiedColour", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<AcwColour> occupiedLedColour;
        public AcwColour OccupiedLedColour
        {
            get { return this.occupiedLedColour.Value; }
            set { this.occupiedLedColour.Value = value; }
        }
        
        [MenuProperty("Setting.Led.ProgrammerLevel", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<float> programmerLedLevel;
        public float ProgrammerLevel
        {
            get { return this.programmerLedLevel.Value; }
            set { this.programmerLedLevel.Value = value; }
        }
        
        [MenuProperty("Setting.Led.SelectedLevel", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<float> selectedLedLevel;
        public float SelectedLevel
        {
            get { return this.selectedLedLevel.Value; }
            set { this.selectedLedLevel.Value = value; }
        }

        /// <summary>
        /// Nudges any float property, found by its menu id, by value/500 and clamps the result to
        /// 0..1. For example, a level of 0.5 with value 25 becomes 0.55, and 0.99 with value 10
        /// becomes 1.
        /// </summary>
        [MenuAction("AdjustLevelValue", Visibility=MenuAPIVisibility.None)]
        public void AdjustLevelValue(string propertyId, float value)
        {
            // The property is read and written through Provider by id, so this works for any
            // registered float property, not only the fields in this class.
            float level = Provider.GetPropertyFloat(propertyId);
            level += value / 500f;
            if (level < 0)
                level = 0;
            if (level > 1)
                level = 1;
            Provider.SetProperty(propertyId, level);
        }

        /// <summary>
        /// Lazily built wheel acceleration settings. It is set back to null by the four wheel
        /// change handlers below, so the next read rebuilds it from the current values.
        /// </summary>
        private AcwAccelerationOptions accelerationOptionsCache = null;
        public AcwAccelerationOptions WheelAccelerationOptions
        {
            get 
            {
                // The thresholds are converted from AcwTimeSpan to plain seconds, because the
                // options object stores floats.
                if (this.accelerationOptionsCache == null)
                {
                    accelerationOptionsCache = new AcwAccelerationOptions()
                    {
                        Enabled = true,
                        Sensitivity = WheelsSensitivity,
                        UseThresholds = WheelsEnablePanTiltThreshold,
                        PanThreshold = WheelsPanThreshold.TotalSeconds,
                        TiltThreshold = WheelsTiltThreshold.TotalSeconds
                    };
                    // When thresholds are turned off, the defaults of the threshold properties are
                    // stored instead of the user's values, so the options still carry meaningful
                    // numbers if thresholds are switched on elsewhere.
                    if (!accelerationOptionsCache.UseThresholds)
                    {
                        accelerationOptionsCache.PanThreshold = panThreshold.DefaultValue.TotalSeconds;
                        accelerationOptionsCache.TiltThreshold = tiltThreshold.DefaultValue.TotalSeconds;
                    }
                }
                return this.accelerationOptionsCache; 
            }
        }

        /// <summary>
        /// The wheel wrappers write with Owner credentials, unlike the plain Value setters used
        /// elsewhere. Change handlers that check the author, such as the time-code one, can
        /// therefore tell owner writes apart from other writes.
        /// </summary>
        public bool WheelsEnablePanTiltThreshold
        {
            get { return this.enablePanTiltThreshold.Value; }
            set { this.enablePanTiltThreshold.SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner); }
        }
        /// <summary>
        /// Bound by menu id to the threshold switch; dropping the cache means the next
        /// WheelAccelerationOptions read picks up the change.
        /// </summary>
        [MenuPropertyChanged("Wheels.EnablePanTiltThreshold")]
        private void WheelsEnablePanTiltThreshold_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }

        [MenuProperty("Wheels.EnablePanTiltThreshold", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> enablePanTiltThreshold;

        public AcwTimeSpan WheelsPanThreshold
        {
            get { return this.panThreshold.Value; }
            set { this.panThreshold.SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner); }
        }
        [MenuPropertyChanged("Wheels.PanThreshold")]
        private void WheelsPanThreshold_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }

        /// <summary>
        /// Pan and tilt thresholds are protected so that derived classes can read their
        /// DefaultValue and Value, as the acceleration cache does here.
        /// </summary>
        [MenuProperty("Wheels.PanThreshold", Visibility = MenuAPIVisibility.None)]
        protected readonly DistributedProperty<AcwTimeSpan> panThreshold;

        public AcwTimeSpan WheelsTiltThreshold
        {
            get { return this.tiltThreshold.Value; }
            set { this.tiltThreshold.SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner); }
        }
        [MenuPropertyChanged("Wheels.TiltThreshold")]
        private void WheelsTiltThreshold_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }

        [MenuProperty("Wheels.TiltThreshold", Visibility = MenuAPIVisibility.None)]
        protected readonly DistributedProperty<AcwTimeSpan> tiltThreshold;

        /// <summary>
        /// Sensitivity changes go through the same owner-authored write and cache reset as the
        /// thresholds.
        /// </summary>
        public float WheelsSensitivity
        {
            get { return this.wheelSensitivity.Value; }
            set { this.wheelSensitivity.SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner); }
        }
        [MenuPropertyChanged("Wheels.Sensitivity")]
        private void WheelsSensitivity_ValueChanged(object sender, EventArgs eventArgs)
        {
            accelerationOptionsCache = null;
        }

        [MenuProperty("Wheels.Sensitivity", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<float> wheelSensitivity;

        [MenuProperty("Wheels.TrackballXAttribute", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<int> trackballXAttribute;
        public int TrackballXAttribute
        {
            get { return this.trackballXAttribute.Value; }
            set { this.trackballXAttribute.Value = value; }
        }

        [MenuProperty("Wheels.TrackballYAttribute", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<int> trackballYAttribute;
        public int TrackballYAttribute
        {
            get { return this.trackballYAttribute.Value; }
            set { this.trackballYAttribute.Value = value; }
        }

        [MenuProperty("Wheels.TrackballZAttribute", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<int> trackballZAttribute;

        public int TrackballZAttribute
        {
            get { return this.trackballZAttribute.Value; }
            set { this.trackballZAttribute.Value = value; }
        }

        [MenuProperty("Wheels.LevelWheelXAttribute", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<int> levelWheelXAttribute;
        public int LevelWheelXAttribute
        {
            get { return this.levelWheelXAttribute.Value; }
            set { this.levelWheelXAttribute.Value = value; }
        }

        [MenuProperty("Patch.AutoGroups", Visibility = MenuAPIVisibility.None)]
		private readonly DistributedProperty<bool> autoGroups;
        public bool AutoGroups
        {
            get { return this.autoGroups.Value; }
            set { this.autoGroups.Value = value; }
        }

        [MenuProperty("Setting.List.SnapMode", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> listSnapMode;
        /// <summary>
        /// Exposes the distributed property itself rather than only its value, so callers can work
        /// with the property object.
        /// </summary>
        public DistributedProperty<bool> ListSnapModeProperty { get { return listSnapMode; } }
        
        public bool ListSnapMode
        {
            get { return this.listSnapMode.Value; }
            set { this.listSnapMode.Value = value; }
        }

        [MenuProperty("CueView.NumberStyle", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<NumberStyleOptions> numberStyle;
        public NumberStyleOptions NumberStyle
        {
            get { return this.numberStyle.Value; }
            set { this.numberStyle.Value = value; }
        }

        [MenuProperty("TimeCodeDisplayMode", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> timeCodeDisplayMode;
        public bool TimeCodeDisplayMode
        {
            get { return this.timeCodeDisplayMode.Value; }
            set { this.timeCodeDisplayMode.Value = value; }
        }

        /// <summary>
        /// Raised only for changes that are not owner-authored and that carry a new value; the
        /// argument holds the current display mode.
        /// </summary>
        public event EventHandler<EventArgs<bool>> TimeCodeDisplayModeChanged;
        /// <summary>
        /// Every change to the time-code mode is pushed into the display, input and unwrap time
        /// converters, whoever made it. Only the event below depends on the author.
        /// </summary>
        [MenuPropertyChanged("TimeCodeDisplayMode")]
        protected void TimeCodeDisplayMode_ValueChanged(object sender, EventArgs args)
        {
            timeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            timeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            wrapAcwTimeSpanMenuPropertyConverter.SetTimeCodeMode(TimeCodeDisplayMode);

            // The change arguments are read as ActionParameterChangedEventArgs; any other argument
            // type skips the event but keeps the converter updates above.
            var actionArgs = args as ActionParameterChangedEventArgs;
            if (actionArgs != null &&
                actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner &&
                actionArgs.NewValue != null &&
                TimeCodeDisplayModeChanged != null)
            {
                TimeCodeDisplayModeChanged(this, new EventArgs<bool>(TimeCodeDisplayMode));
            }

        }

        /// <summary>
        /// The converters are exposed by name through MenuPropertyConverter, so menu definitions
        /// can refer to them as "MasterTimeConverter" and so on.
        /// </summary>
        [MenuPropertyConverter("MasterTimeConverter")]
        private readonly AcwTimeSpanConverter timeConverter;

        [MenuPropertyConverter("MasterTimeInputConverter")]
        private readonly AcwTimeSpanConverter timeInputConverter;

        [MenuPropertyConverter("FloatConverter")]
        private readonly FormatedMenuPropertyConverter floatConverter;

        [MenuPropertyConverter("IntConverter")]
        private readonly FormatedMenuPropertyConverter intConverter;

        [MenuPropertyConverter("WrapAcwTimeSpanMenuPropertyConverter")]
        private readonly UnwrapAcwTimeSpanMenuPropertyConverter wrapAcwTimeSpanMenuPropertyConverter;

        [MenuPropertyConverter("WrapAcwBeatCountMenuPropertyConverter")]
        private readonly UnwrapAcwBeatCountMenuPropertyConverter wrapAcwBeatCountMenuPropertyConverter;

        [MenuPropertyConverter("WrapMenuPropertyConverter")]
        private readonly UnwrapFormatedMenuPropertyConverter wrapMenuPropertyConverter;

        [MenuProperty("Timelines.DefaultTriggerLength", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<AcwTimeSpan> defaultTriggerLengthProperty;
        public AcwTimeSpan DefaultTriggerLength
        {
            get { return this.defaultTriggerLengthProperty.Value; }
            set { this.defaultTriggerLengthProperty.Value = value; }
        }

        [MenuProperty("Timelines.SkipLength", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<AcwTimeSpan> skipLengthProperty;
        public AcwTimeSpan SkipLength
        {
            get { return this.skipLengthProperty.Value; }
            set { this.skipLengthProperty.Value = value; }
        }

        /// <summary>
        /// Raised when the secondary fader mode changes through a write not authored by Owner; it
        /// carries the mode read back from the property.
        /// </summary>
        public event EventHandler<EventArgs<CueListSecondaryFaderMode>> CueListSecondaryFaderModeChanged;
        [MenuPropertyChanged("CueListSecondaryFaderMode")]
        protected void CueListSecondaryFaderMode_Changed(object sender, EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;
            // Owner-authored changes and argument types other than ActionParameterChangedEventArgs
            // do not raise the event.
            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                if (this.CueListSecondaryFaderModeChanged != null)
                {
                    EventArgs<CueListSecondaryFaderMode> arg = new EventArgs<CueListSecondaryFaderMode>(CueListSecondaryFaderMode);
                    this.CueListSecondaryFaderModeChanged(this, arg);
                }
            }
        }

        [MenuProperty("CueListSecondaryFaderMode", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<CueListSecondaryFaderMode> cueListSecondaryFaderModeProperty;
        public CueListSecondaryFaderMode CueListSecondaryFaderMode
        {
            get { return this.cueListSecondaryFaderModeProperty.Value; }
            set { this.cueListSecondaryFaderModeProperty.Value = value; }
        }

        [MenuProperty("Setting.ExternalScreenWorkspaces", Visibility = MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> externalScreenWorkspaces;
        public bool ExternalScreenWorkspaces
        {
            get { return this.externalScreenWorkspaces.Value; }
            set { this.externalScreenWorkspaces.Value = value; }
        }

        /// <summary>
        /// The three collapsed-state flags have no display name. They are only reachable through
        /// the menu ids and the public wrappers.
        /// </summary>
        [MenuProperty("Setting.DisplayTopRightCollapsed", Visibility = MenuAPIVisibility.None)]
        protected readonly DistributedProperty<bool> TopRightCollapsedProp;
        public bool DisplayTopRightCollapsed
        {
            get { return this.TopRightCollapsedProp.Value; }
            set { this.TopRightCollapsedProp.Value = value; }
        }

        [MenuProperty("Setting.DisplayTopLeftCollapsed", Visibility = MenuAPIVisibility.None)]
        protected readonly DistributedProperty<bool> TopLeftCollapsedProp;
        public bool DisplayTopLeftCollapsed
        {
            get { return this.TopLeftCollapsedProp.Value; }
            set { this.TopLeftCollapsedProp.Value = value; }
        }

        [MenuProperty("Setting.DisplayBottomLeftCollapsed", Visibility = MenuAPIVisibility.None)]
        protected readonly DistributedProperty<bool> BottomLeftCollapsedProp;
        public bool DisplayBottomLeftCollapsed
        {
            get { return this.BottomLeftCollapsedProp.Value; }
            set { this.BottomLeftCollapsedProp.Value = value; }
        }

        /// <summary>
        /// Opens the wheel editor for one property by firing "TextEdit.EditMenuProperty" with a
        /// step callback, the wheel layout, the finish action, the menu stack id and the source
        /// property. Each wheel turn runs the callback, which moves the value by a fixed step
        /// chosen from the value's type.
        /// </summary>
        [MenuAction("RaiseEditPropertyEvent", Visibility = MenuAPIVisibility.None)]
        public void RaiseEditPropertyEvent(int numberOfWheels, bool wideView, ActionParameter property, ConvertedActionParameter convertedActionParameter, Action finishAction, string menuStackId)
        {
            // Only wheel 0 is ever filled in, so the callback ignores any index of 1 or more.
            Dictionary<int, MenuProperty> wheelValues = new Dictionary<int, MenuProperty>(1);
            // A speed-converted parameter is wrapped so that the wheel edits the converted view.
            // Other parameters are cast straight to MenuProperty.
            if (convertedActionParameter != null && convertedActionParameter.Converter is SpeedConverter)
            {
                ConvertedMenuProperty convertedProperty = new ConvertedMenuProperty((MenuProperty)property, convertedActionParameter);
                wheelValues.Add(0, convertedProperty);
                // Reassigning property means the callback and the SourceProperty parameter both
                // see the wrapper, not the raw parameter.
                property = convertedProperty;
            }
            else
            {
                wheelValues.Add(0, (MenuProperty)property);
            }
            
            // Both label strings are empty; the layout carries only the wheel count, wide view
            // flag and the single property.
            var wheelAreaViewParameters = new WheelViewParameters(numberOfWheels, string.Empty, string.Empty, wideView, wheelValues);
            Provider.FireEvent("TextEdit.EditMenuProperty",
                               new ActionParameter("WheelChangedAction", new Action<double, int, bool, double>((delta, index, shiftEnabled, timeDelta) =>
                               {
                                   // The declared value type is read on every turn and only
                                   // matters for the last branch, where the runtime value is not
                                   // one of the handled types.
                                   Type propertyType = property.GetValueType();
                                   if (index < wheelValues.Count)
                                   {
                                       // The branches test the runtime type of property.Value in
                                       // order: time span, float, int, double. Only then is the
                                       // declared type checked.
                                       if (property.Value is AcwTimeSpan)
                                       {
                                           MenuProperty<AcwTimeSpan> timespanProperty = (MenuProperty<AcwTimeSpan>)wheelValues[index];
                                           if (timespanProperty != null)
                                           {
                                               float seconds = timespanProperty.Value.TotalSeconds;
                                               // For time spans, the size of delta is ignored and
                                               // only its sign counts. A negative time turned
                                               // upward snaps to zero; exactly zero turned downward
                                               // jumps to the property's default; anything else
                                               // moves by 0.1 s, so 1.0 s with delta -3 becomes 0.9
                                               // s.
                                               if (delta > 0 && seconds < 0)
                                               {
                                                   timespanProperty.Value = AcwTimeSpan.Zero;
                                               }
                                               else if (delta < 0 && seconds == 0)
                                               {
                                                   timespanProperty.Value = timespanProperty.DefaultValue;
                                               }
                                               else
                                               {
                                                   seconds += delta > 0 ? .1f : -.1f;
                                                   timespanProperty.Value = AcwTimeSpan.FromSeconds(seconds);
                                               }
                                           }
                                       }
                                       else if (property.Value is float)
                                       {
                                           // Plain floats step through IncrementFloatMenuProperty,
                                           // which scales by delta and clamps to the property's
                                           // own range.
                                           MenuProperty<float> floatProperty = (MenuProperty<float>)wheelValues[index];
                                           if (floatProperty != null)
                                           {
                                               IncrementFloatMenuProperty((float)delta, (float)timeDelta, shiftEnabled, floatProperty);
                                           }
                                       }
                                       else if (property.Value is int)
                                       {
                                           // Ints move by exactly 1 per turn in the direction of
                                           // delta and are then clamped to MinValue..MaxValue; for
                                           // example, 10 with a maximum of 10 stays at 10 when
                                           // turned up.
                                           MenuProperty<int> intProperty = (MenuProperty<int>)wheelValues[index];
                                           if (intProperty != null)
                                           {
                                               int propVal = intProperty.Value;
                                               propVal += delta > 0 ? 1 : -1;
                                               propVal = Math.Max(Math.Min(propVal, intProperty.MaxValue), intProperty.MinValue);
                                               intProperty.Value = propVal;
                                           }
                                       }
                                       else if (property.Value is double)
                                       {
                                           // Doubles use the same stepping as floats but stay in
                                           // double precision.
                                           MenuProperty<double> doubleProperty = (MenuProperty<double>)wheelValues[index];
                                           if (doubleProperty != null)
                                           {
                                               IncrementDoubleMenuProperty(delta, timeDelta, shiftEnabled, doubleProperty);
                                           }
                                       }
                                       else if (propertyType == typeof(float))
                                       {
                                           // This branch covers a declared float whose runtime
                                           // value is not a float, and it only acts for the
                                           // speed-converted wrapper. The range comes from the
                                           // inner float property.
                                           if (convertedActionParameter != null && convertedActionParameter.Converter is SpeedConverter)
                                           {
                                               MenuProperty<float> floatProperty = (MenuProperty<float>)((ConvertedMenuProperty)wheelValues[index]).Property;
                                               if (floatProperty != null)
                                               {
                                                   if (property != null && property.Value != null)
                                                   {
                                                       // The current value is taken from its string form
                                                       // and moved by 1 per turn, so 12 turned down becomes
                                                       // 11 before clamping. The result is written back
                                                       // through the wrapper with User credentials.
                                                       float propVal = float.Parse(property.Value.ToString());
                                                       propVal += delta > 0 ? 1 : -1;
                                                       propVal = Math.Max(Math.Min(propVal, floatProperty.MaxValue), floatProperty.MinValue);
                                                       property.SetValue(propVal, MenuPropertyAuthorCredentials.User, false);
                                                   }
                                               }
                                           }
                                       }
                                   }
                               })),
                               new ActionParameter("WheelParameters", wheelAreaViewParameters),
                               new ActionParameter("FinishAction", finishAction),
                               new ActionParameter("MenuStackId", menuStackId),
                               new ActionParameter("SourceProperty", property));
        }

        /// <summary>
        /// Runs the float through the shared double routine and stores the result as a
        /// user-authored write.
        /// </summary>
        private static void IncrementFloatMenuProperty(float increment, float timeDelta, bool shiftEnabled, MenuProperty<float> property)
        {
            float value = (float)IncrementDoubleProperty(increment, timeDelta, shiftEnabled, property.MaxValue, property.MinValue, property.Value, property.FormatString);
            property.SetValue(value, MenuPropertyAuthorCredentials.User); 
        }

        private static void IncrementDoubleMenuProperty(double increment, double timeDelta, bool shiftEnabled, MenuProperty<double> property)
        {
            double value = IncrementDoubleProperty(increment, timeDelta, shiftEnabled, property.MaxValue, property.MinValue, property.Value, property.FormatString);
            property.SetValue(value, MenuPropertyAuthorCredentials.User); 
        }

        /// <summary>
        /// Turns a wheel delta into a new value. Ranges of 1 or less use a linear step of delta×5
        /// and a clamp, so a 0..1 property at 0.4 with delta 0.02 goes to 0.5. Wider ranges scale
        /// delta by 375 and pass it to the fixture editor's stepping, along with sensitivity
        /// settings taken from the wheel controller for this time delta and shift state.
        /// </summary>
        private static double IncrementDoubleProperty(double increment, double timeDelta, bool shiftEnabled, double maxValue, double minValue, double currentValue, string formatString)
        {
            double propertyRange = maxValue - minValue;

            double value = currentValue;
            if (propertyRange <= 1)
            {
                // The clamp keeps small-range values inside minValue..maxValue even for large
                // deltas: 0.9 with delta 0.1 would be 1.4 and is clamped to 1.
                value += (increment * 5);
                value = Math.Max(Math.Min(value, maxValue), minValue);
            }
            else
            {
                increment *= 375;
                bool sensitivityEnabled;
                double threshold, fineThreshold, sensitivity;
                // timeDelta and shiftEnabled only affect wider ranges, through these sensitivity,
                // threshold and fine-threshold outputs.
                WheelController.GetWheelSettings(timeDelta, shiftEnabled, out sensitivityEnabled, out threshold, out fineThreshold, out sensitivity);
                value = FixtureEditor.IncrementDoubleProperty(increment, null, 0, sensitivityEnabled, threshold, fineThreshold, sensitivity, null, null, maxValue, minValue, currentValue, formatString);
            }
            return value;
        }

        #region Distributed Properties
        #region ILoadOldUserSettings Members

        /// <summary>
        /// The XML element name that both Load and LoadOldUserSettings insist on before reading.
        /// </summary>
        public override String XmlNodeName
        {
            get { return "settingsController"; }
        }

        /// <summary>
        /// Rejects a null node or one with another element name by throwing ApplicationException.
        /// Otherwise it passes the node to DistributedProperties, which also reports through
        /// titanUpdated.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            if (node == null || node.Name != XmlNodeName)
                throw new ApplicationException("Attempt to load a SettingsController from a node that isn't a " + XmlNodeName);

            this.DistributedProperties.Load(node, out titanUpdated);
        }

        /// <summary>
        /// Reset only calls RefreshProperties; it does not put the distributed properties back to
        /// their defaults.
        /// </summary>
        public override void Reset()
        {
            RefreshProperties();
        }

        #endregion ILoadOldUserSettings Members

        #endregion Distributed Properties

        #region ITitanController Members

        /// <summary>
        /// Changing the session moves the Connected and Disconnected handlers from the old session
        /// to the new one. It then passes the session on to every child controller that is itself a
        /// Titan controller.
        /// </summary>
        public Titan.Controllers.Session.ITitanSession Session
        {
            get { return this.session; }
            set
            {
                // Unsubscribing first means that setting the same session twice leaves one
                // subscription each, not two.
                if (this.session != null)
                {
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }

                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }

                // Children are updated even when value is null, so clearing the session here
                // clears it for them too.
                foreach (Controller controller in this.childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        #endregion ITitanController Members

        #region Titan Communication

        private ITitanSession session;

        /// <summary>
        /// Holds the fixtures client only while connected; it is null before the first connection
        /// and after a disconnect.
        /// </summary>
        private TitanClientAdaptor<IFixtures, INullInterface> titanFixturesClient;
        /// <summary>
        /// Returns null whenever no client adaptor is held, so callers must check before using it.
        /// </summary>
        protected virtual IFixtures TitanFixtures
        {
            get { return this.titanFixturesClient != null ? this.titanFixturesClient.Client : null; }
        }

        /// <summary>
        /// Fetches the fixtures client from the current Session each time a connection is made.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            this.titanFixturesClient = this.Session.GetClient<IFixtures>();
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.titanFixturesClient = null;
        }

        #endregion Titan Communication

        /// <summary>
        /// Reads an old-format settings element and applies each recognised value through the
        /// public wrappers or Provider. Missing or unparsable entries are skipped and leave the
        /// current value as it is. A node with the wrong name throws ApplicationException before
        /// anything is changed.
        /// </summary>
        public void LoadOldUserSettings(XmlNode node)
        {
            if (node == null || node.Name != XmlNodeName)
                throw new ApplicationException("Attempt to load a SettingsController from a node that isn't a " + XmlNodeName);

            // promptForReplace is only applied when its value attribute names a defined
            // MergeReplaceSettings member.
            XmlNode attNode = node.SelectSingleNode("promptForReplace/@value");
            if (attNode != null && Enum.IsDefined(typeof(MergeReplaceSettings), attNode.Value))
            {
                PromptForReplace = (MergeReplaceSettings)Enum.Parse(typeof(MergeReplaceSettings), attNode.Value);
            }

            // tempoUnits is read from element text rather than an attribute and goes straight to
            // Enum.Parse. A name that is not defined makes Enum.Parse throw, which stops the rest
            // of this method.
            XmlNode valueNode = node.SelectSingleNode("tempoUnits/text()");
            if (valueNode != null)
                TempoUnits = (TempoUnitsSettings)Enum.Parse(typeof(TempoUnitsSettings), valueNode.Value);

            attNode = node.SelectSingleNode("useTemporaryChaseSpeed/@value");
            bool valBool;
            if (attNode != null && bool.TryParse(attNode.Value, out valBool))
            {
                UseTemporaryChaseSpeed = valBool;
            }

            attNode = node.SelectSingleNode("showMimics/@value");
            if (attNode != null && bool.TryParse(attNode.Value, out valBool))
            {
                ShowMimics = valBool;
            }

            // The auto-connect value may be an enum name or a boolean; true maps to Both and false
            // to None.
            attNode = node.SelectSingleNode("autoconnect/@value");
            if (attNode != null)
            {
                if (Enum.IsDefined(typeof(AutoConnectPlaybacks), attNode.Value))
                {
                    AutoConnect = (AutoConnectPlaybacks)Enum.Parse(typeof(AutoConnectPlaybacks), attNode.Value);
                }
                else if (bool.TryParse(attNode.Value, out valBool))
                {
                    AutoConnect = valBool ? AutoConnectPlaybacks.Both : AutoConnectPlaybacks.None;
                }
            }

            attNode = node.SelectSingleNode("singleDigitLevels/@value");
            if (attNode != null && bool.TryParse(attNode.Value, out valBool))
            {
                SingleDigitLevels = valBool;
            }

            attNode = node.SelectSingleNode("promptForPark/@value");
            if (attNode != null && bool.TryParse(attNode.Value, out valBool))
            {
                PromptForPark = valBool;
            }

            XmlNode nativeNode;
            // The preload time is parsed with the invariant culture and NumberStyles.Any, so "2.5"
            // means 2.5 seconds whatever the machine's locale.
            attNode = node.SelectSingleNode("preloadTime/@value");
            float valFloat;
            if (attNode != null && float.TryParse(attNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out valFloat))
            {
                PreloadTime = AcwTimeSpan.FromSeconds(valFloat);
            }
            // The clear options sit inside a nested "clear" element, and there cueTimes drives
            // ClearCueTimes. Each value is applied only when bool.TryParse succeeds.
            nativeNode = node.SelectSingleNode("clear");
            if (nativeNode != null)
            {
                attNode = nativeNode.SelectSingleNode("clearResetMask/@value");
                if (attNode != null)
                {
                    bool newVal = false;
                    if (bool.TryParse(attNode.Value, out newVal))
                    {
                        ClearResetMask = newVal;
                    }
                }
                attNode = nativeNode.SelectSingleNode("clearPresets/@value");
                if (attNode != null)
                {
                    bool newVal = false;
                    if (bool.TryParse(attNode.Value, out newVal))
                    {
                        ClearPresets = newVal;
                    }
                }
                attNode = nativeNode.SelectSingleNode("clearRelease/@value");
                if (attNode != null)
                {
                    bool newVal = false;
                    if (bool.TryParse(attNode.Value, out newVal))
                    {
                        ClearRelease = newVal;
                    }
                }
                attNode = nativeNode.SelectSingleNode("cueTimes/@value");
                if (attNode != null)
                {
                    bool newVal = false;
                    if (bool.TryParse(attNode.Value, out newVal))
                    {
                        ClearCueTimes = newVal;
                    }
                }
            }

            // The reflection pass looks at the instance fields of this object's runtime type that
            // are not public. Each field carrying a MenuPropertyAttribute is matched to an XML
            // element by the last segment of its id.
            foreach (FieldInfo propertyInfo in this.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                foreach (MenuPropertyAttribute attribute in propertyInfo.GetCustomAttributes(typeof(MenuPropertyAttribute), true))
                {
                    // The full id, built from this type and the attribute's id, is what Provider
                    // uses for the writes below.
                    string propertyId = ScriptExecutor.CombinePropertyId(this.GetType(), attribute.PropertyId);
                    string[] idParts = attribute.PropertyId.Split('.');
                    // Only ids with at least two segments that start with "Setting" are
                    // considered. "Setting.Led.EmptyLevel" passes, while "ShowMimics" and
                    // "Wheels.Sensitivity" are skipped.
                    if (idParts.Length <= 1 || idParts[0] != "Setting")
                    {
                        continue;
                    }
                    // The last id segment names the element: "Setting.Led.EmptyLevel" reads
                    // "EmptyLevel/@value", and "Setting.DisplayHalo" reads "DisplayHalo/@value".
                    attNode = node.SelectSingleNode(string.Format("{0}/@value", idParts[idParts.Length - 1]));
                    // Only single-argument generic field types are handled, so the value type can
                    // be taken from DistributedProperty<T>.
                    if (attNode != null && propertyInfo.FieldType.IsGenericType)
                    {
                        Type[] genericArguments = propertyInfo.FieldType.GetGenericArguments();
                        if(genericArguments.Length == 1)
                        {
                            Type valueType = genericArguments[0];
                            // Float, int, bool and defined enum names are applied. Values of any
                            // other type, such as the colour or graphic id, are left alone.
                            if (valueType.IsAssignableFrom(typeof(float)))
                            {
                                if (float.TryParse(attNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out valFloat))
                                {
                                    Provider.SetProperty(propertyId, valFloat);
                                }
                            }
                            else if (valueType.IsAssignableFrom(typeof(int)))
                            {
                                int val;
                                if (int.TryParse(attNode.Value, out val))
                                {
                                    Provider.SetProperty(propertyId, val);
                                }
                            }
                            else if (valueType.IsAssignableFrom(typeof(bool)))
                            {
                                bool val;
                                if (bool.TryParse(attNode.Value, out val))
                                {
                                    Provider.SetProperty(propertyId, val);
                                }
                            }
                            else if (typeof(Enum).IsAssignableFrom(valueType) && Enum.IsDefined(valueType, attNode.Value))
                            {
                                // The enum branch only runs when the text names a defined member,
                                // so Enum.Parse here does not see an unknown name.
                                Provider.SetProperty(propertyId, Enum.Parse(valueType, attNode.Value));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has an empty body, so nothing is written to writer.
        /// </summary>
        public void SaveUserSettings(XmlWriter writer)
        {
        }

        /// <summary>
        /// Both are set in the constructor from its arguments; DistributedProperties is the object
        /// Load delegates to.
        /// </summary>
        public IConsoleSettingsProvider ConsoleSettings { get; set; }

        public DistributedPropertiesController DistributedProperties { get; set; }
    }
}
