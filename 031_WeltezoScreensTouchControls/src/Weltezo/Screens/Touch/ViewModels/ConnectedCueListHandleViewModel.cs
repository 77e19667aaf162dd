/*
 * Extends a cue list handle with dashboard entries for list snap mode and the assigned timecode
 * clock. The constructor stores the timecode and settings controllers, and subscribes to
 * timecode-enabled and list-snap-mode changes, each of which rebuilds the dashboard. It also
 * enables live timecode subscription and dashboard loading. Both handlers are removed in OnDispose
 * before the base disposes.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus.Language;
    using Weltezo.Titan.Controllers;

    /// <summary>
    /// Connected CueList Handle View Model.
    /// </summary>
    public class ConnectedCueListHandleViewModel : CueListHandleViewModel
    {
        protected SettingsController Settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedCueListHandleViewModel"/> class.
        /// </summary>
        /// <param name="timecode">The controller to use of updating and playing back timecodes.</param>
        /// <param name="settings">Controller for settings used.</param>
        public ConnectedCueListHandleViewModel(TimecodeController timecode, SettingsController settings)
        {
            // TimecodeController is the base class field that GetTimecodeEditor reads, so
            // live-time listening depends on it being set here.
            this.TimecodeController = timecode;
            this.TimecodeController.TimecodeEnabledProperty.ValueChanged += this.ControllerValueChanged;

            this.Settings = settings;
            this.Settings.ListSnapModeProperty.ValueChanged += this.ControllerValueChanged;

            // Without this flag the base GetTimecodeEditor returns null, so no live time is ever
            // tracked.
            this.SubscribeLiveTimecode = true;
            this.LoadDashboard = true;
        }

        /// <inheritdoc/>
        protected override void OnDispose()
        {
            this.Settings.ListSnapModeProperty.ValueChanged -= this.ControllerValueChanged;
            this.TimecodeController.TimecodeEnabledProperty.ValueChanged -= this.ControllerValueChanged;
            base.OnDispose();
        }

        private void ControllerValueChanged(object sender, EventArgs e)
        {
            this.FillDashboard();
        }


        /// <inheritdoc/>
        protected override List<DashboardItem> GetDashboardItems()
        {
            var baseItems = base.GetDashboardItems();

            if (this.Settings.ListSnapMode)
            {
                baseItems.Add(DashboardSnap);
            }

            // A clock is shown only when timecode is enabled and TimecodeId is a nonzero value
            // defined in AcwTimecodeClock.
            if (this.TimecodeEnabled && this.TimecodeId > 0 && System.Enum.IsDefined(typeof(AcwTimecodeClock), this.TimecodeId))
            {
                AcwTimecodeClock clockId = this.TimecodeId;
                // The item's enabled state comes from the controller's Enabled, not from
                // TimecodeEnabled, which only decides whether the item appears at all.
                baseItems.Add(new TimecodeDashboardItem(clockId, this.TimecodeController.Enabled));
            }

            return baseItems;
        }

        [UseTranslatableString("EditorScreen.Dashboard", "TC")]
        protected class TimecodeDashboardItem : DashboardItem
        {
            /// <summary>
            /// The item type follows enabled. The label is "TC" and the value is the clock's
            /// one-based number as text, for example Alternate2 gives "3".
            /// </summary>
            public TimecodeDashboardItem(AcwTimecodeClock timecodeId, bool enabled)
                : base(enabled ? ItemType.TimecodeDescriptorEnabled : ItemType.TimecodeDescriptorDisabled, "TC", GetTimecodeIndex(timecodeId).ToString())
            {
            }

            /// <summary>
            /// Maps the four clocks to 1 through 4 in order, Master first.
            /// </summary>
            protected static int GetTimecodeIndex(AcwTimecodeClock timecodeId)
            {
                switch (timecodeId)
                {
                    case AcwTimecodeClock.Master:
                        return 1;
                    case AcwTimecodeClock.Alternate1:
                        return 2;
                    case AcwTimecodeClock.Alternate2:
                        return 3;
                    case AcwTimecodeClock.Alternate3:
                        return 4;

                    default:
                        // Any other clock value throws, so callers must pass one of the four
                        // listed clocks.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
