/*
 * Exposes the cue-list playback options (forward tracking, shape tracking, move in dark, timecode
 * source, fader mode and fire first cue) as menu properties for the selected cue-list handles, and
 * sends each user change to the playbacks through the base class's SetPlaybackProperty. Each
 * option pairs a public id constant, a backing MenuProperty registered under an attribute name, a
 * wrapper property, and a change handler tagged with that same name. The handlers act only when
 * the change has a non-owner author, so values written with Owner credentials never reach the
 * playbacks. After filtering, SingleSelected records whether exactly one handle is selected and it
 * is a cue list; that property is shown only when true and is kept out of the option list.
 */
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    /// <summary>
    /// This class contains the game-logic for the Option Editor for Cuelists. It provides the collection of all Options that
    /// are visible in the Option Editor
    /// </summary>
    [MenuProvider(ProviderName)]
    public class CueListOptionsEditor : BasePlaybackOptionsEditor<CueListHandle, CueListStateInfo>
    {
        /// <summary>
        /// Prefix of every public id below, so TrackingPropertyId is
        /// "HandleOptions.CueLists.Tracking".
        /// </summary>
        private const string ProviderName = "HandleOptions.CueLists";
        protected override string Name { get { return ProviderName; } }

        public const string TrackingPropertyId = ProviderName + ".Tracking";

        /// <summary>
        /// The attribute name "Tracking" must match the name in the MenuPropertyChanged attribute
        /// on Tracking_ValueChanged, or the handler is not linked to this property.
        /// </summary>
        [MenuProperty("Tracking", MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> trackingProperty = new MenuProperty<bool>(false)
                                                  {
                                                      DisplayName = "Tracking"
                                                  };

        public const string EffectTrackingPropertyId = ProviderName + ".EffectTracking";

        [MenuProperty("EffectTracking", MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwPlaybackEffectTracking> effectTrackingProperty = new MenuProperty<AcwPlaybackEffectTracking>(AcwPlaybackEffectTracking.None)
        {
            DisplayName = "Shape Tracking"
        };

        public const string MoveInDarkPropertyId = ProviderName + ".MoveInDark";

        [MenuProperty("MoveInDark", MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwMoveInDarkMode> moveInDarkProperty = new MenuProperty<AcwMoveInDarkMode>(AcwMoveInDarkMode.Disabled)
        {
            DisplayName = "Move In Dark",
        };

        public const string TimecodeSourcePropertyId = ProviderName + ".TimecodeSource";

        [MenuProperty("TimecodeSource", MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimecodeClock> timecodeSourceProperty = new MenuProperty<AcwTimecodeClock>(AcwTimecodeClock.None)
        {
            DisplayName = "Timecode Source"
        };

        public const string ModePropertyId = ProviderName + ".Mode";

        [MenuProperty("Mode", MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwCueListFaderControl> modeProperty = new MenuProperty<AcwCueListFaderControl>(AcwCueListFaderControl.TrackPosition)
        {
            DisplayName = "Cue List Fader Mode",
        };

        public const string FireFirstCuePropertyId = ProviderName + ".FireFirstCue";

        /// <summary>
        /// Unlike Tracking, this boolean defaults to true.
        /// </summary>
        [MenuProperty("FireFirstCue", MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> fireFirstCueProperty = new MenuProperty<bool>(true)
        {
            DisplayName = "Fire First Cue",
        };

        /// <summary>
        /// Has no public id constant and no display name, because RemoveNonOptionProperties strips
        /// it from Options by the id Name + ".SingleSelected"; renaming the attribute means
        /// changing that string too.
        /// </summary>
        [MenuProperty("SingleSelected", MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> singleSelectedProperty = new MenuProperty<bool>(false);

        #region Constructors

        public CueListOptionsEditor(PlaybackController playbackController, HandleController handleController)
            : base(playbackController, handleController)
        {
            RegisterInterfaces();
        }

        protected override void RemoveNonOptionProperties()
        {
            // The base removals run first, then this one; RemoveAll removes every matching entry
            // and does nothing if none is found.
            base.RemoveNonOptionProperties();
            //Remove the id filter
            Options.RemoveAll(o => o.Id == Name + ".SingleSelected");
        }

        protected override void FillFilteredHandles()
        {
            // Only CueListHandle instances from the selection are kept, so other handle types in
            // the selection get none of these options.
            FilteredHandles = GetHandlesOfType<CueListHandle>(AllSelectedHandles);
        }

        public override void PostFilterOptions()
        {
            // One cue list alone gives 1 == 1 and 1 == 1, so true; one cue list plus one group
            // gives FilteredItems 1 against AllSelectedHandles 2, so false; two cue lists fail the
            // == 1 test, so false.
            SingleSelected = FilteredItems.Count == AllSelectedHandles.Count && FilteredItems.Count == 1;
        }
        #endregion

        public bool Tracking
        {
            get { return trackingProperty.Value; }
            set { trackingProperty.Value = value; }
        }
        [MenuPropertyChanged("Tracking", "Set Forward Tracking {0}")]
        protected void Tracking_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // A null args or an Owner-authored change is ignored, so the editor's own writes are
            // not sent back to the playbacks.
            if(args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // Supplies the On or Off text for the {0} in the "Set Forward Tracking {0}"
                // description.
                ActionScript.AnnotateContextDescription(Tracking ? "On" : "Off");
                // The playback property is named "ForwardTrack", not "Tracking"; the menu name and
                // the playback key differ.
                SetPlaybackProperty("ForwardTrack", trackingProperty, Tracking);
            }
        }

        public AcwPlaybackEffectTracking EffectTracking
        {
            get { return effectTrackingProperty.Value; }
            set { effectTrackingProperty.Value = value; }
        }

        [MenuPropertyChanged("EffectTracking", "Set Effect Tracking")]
        protected void EffectTracking_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // The menu shows this option as "Shape Tracking", but the playback key is
                // "EffectTracking".
                SetPlaybackProperty("EffectTracking", effectTrackingProperty, EffectTracking);
            }
        }

        public AcwMoveInDarkMode MoveInDark
        {
            get { return moveInDarkProperty.Value; }
            set { moveInDarkProperty.Value = value; }
        }

        [MenuPropertyChanged("MoveInDark", "Set Playback Move In Dark")]
        protected void MoveInDark_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                SetPlaybackProperty("MoveInDark", moveInDarkProperty, MoveInDark);
            }
        }

        public AcwTimecodeClock TimecodeSource
        {
            get { return timecodeSourceProperty.Value; }
            set { timecodeSourceProperty.Value = value; }
        }

        [MenuPropertyChanged("TimecodeSource", "Set Playback Timecode Source")]
        protected void TimecodeSource_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // The timecode enum is sent as its int value under the key "TimecodeId", not as
                // the enum itself.
                SetPlaybackProperty("TimecodeId", timecodeSourceProperty, (int)TimecodeSource);
            }
        }

        public AcwCueListFaderControl Mode
        {
            get { return modeProperty.Value; }
            set { modeProperty.Value = value; }
        }

        [MenuPropertyChanged("Mode", "Set Cuelist Fader Mode")]
        protected void Mode_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // The fader mode is sent under the playback key "FaderControl".
                SetPlaybackProperty("FaderControl", modeProperty, Mode);
            }
        }
        public bool FireFirstCue
        {
            get { return fireFirstCueProperty.Value; }
            set { fireFirstCueProperty.Value = value; }
        }

        [MenuPropertyChanged("FireFirstCue", "Set Cuelist Fire First Cue")]
        protected void FireFirstCue_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // The playback key is "GoOnFire".
                SetPlaybackProperty("GoOnFire", fireFirstCueProperty, FireFirstCue);
            }
        }

        public bool SingleSelected
        {
            get { return singleSelectedProperty.Value; }
            set
            {
                // The value is written with Owner credentials, which the change handlers in this
                // class treat as not a user edit.
                singleSelectedProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner);
                // The flag shows only when it is true.
                singleSelectedProperty.Visible = value ? VisibilityMode.Visible : VisibilityMode.Hidden;
            }
        }
    }
}
