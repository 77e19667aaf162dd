/*
 * Menu provider that reacts to UPS status changes from the panel decoder. It logs every change and
 * maps battery states onto a UpsState. While power is lost, it runs a one-second countdown of the
 * time remaining and a debounce timer that fires the trigger-warning menu event once. A Charging
 * report, or any state not listed in the switch, resets the state to Ok: both timers are disposed,
 * dismiss-warning fires, and the countdown returns to MaxValue. PowerLost marks an ongoing outage,
 * and NotifyPastPowerLoss stays set after one until ClearPastPowerLossNotification runs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Ups;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Titan.Controllers.Console.Ups;

namespace Weltezo.Titan.Controllers.Console
{
    [MenuProvider("Ups")]
    public class UpsController : Controller
    {
        public override string XmlNodeName => "upsController";

        private const string MenuEventTriggerWarning = "Ups.TriggerWarning";
        private const string MenuEventDismissWarning = "Ups.DismissWarning";

        /// <summary>
        /// Caps the starting countdown: a UPS reporting 10 minutes starts the countdown at 4:00.
        /// </summary>
        protected static readonly TimeSpan MaxCountdownValue = new TimeSpan(0, 4, 0);

        private PanelItemDecoder panel;
        private Timer shutdownTimer;
        private System.Timers.Timer debounceTimer;

        /// <summary>
        /// The old decoder is unsubscribed before the new one is attached, so swapping the panel,
        /// or setting it to null as Dispose does, leaves no handler behind.
        /// </summary>
        public PanelItemDecoder Panel
        {
            get
            {
                return panel;
            }
            set
            {
                if (panel != null)
                {
                    panel.UpsStatusChanged -= OnUpsStatusChanged;
                }

                panel = value;

                if (panel != null)
                {
                    panel.UpsStatusChanged += OnUpsStatusChanged;
                }
            }
        }

        protected SettingsController Settings { get; set; }

        protected TitanEngineController EngineController { get; }

        protected EventLogController EventLog { get; }

        [MenuProperty("Status")]
        private readonly MenuProperty<UpsState> upsStatusProperty = new MenuProperty<UpsState>(UpsState.Ok);

        /// <summary>
        /// MaxValue means no countdown is running; ShutdownTimerTick skips that value.
        /// </summary>
        [MenuProperty("TimeRemaining")]
        private readonly MenuProperty<TimeSpan> upsTimeRemaining = new MenuProperty<TimeSpan>(TimeSpan.MaxValue);

        [MenuProperty("NotifyPastPowerLoss")]
        protected readonly MenuProperty<bool> NotifyPastPowerLossProperty = new MenuProperty<bool>(false);

        [MenuProperty("PowerLost")]
        protected readonly MenuProperty<bool> PowerLostProperty = new MenuProperty<bool>(false);

        public UpsController(PanelItemDecoder panel, SettingsController settings, TitanEngineController engineController, EventLogController eventLog)
        {
            EngineController = engineController;
            Panel = panel;
            Settings = settings;
            EventLog = eventLog;

            RegisterInterfaces();

            Reset();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Ups.Controller", this);

            Provider.RegisterEvent(MenuEventTriggerWarning);
            Provider.RegisterEvent(MenuEventDismissWarning);
        }

        public override void Reset()
        {
            base.Reset();
            RefreshProperties();
        }

        public UpsState Status
        {
            get
            {
                return upsStatusProperty.Value;
            }

            set
            {
                upsStatusProperty.Value = value;
            }
        }

        public System.TimeSpan UpsTimeRemaining
        {
            get
            {
                return upsTimeRemaining.Value;
            }
            set
            {
                upsTimeRemaining.Value = value;
            }
        }

        [MenuAction("ClearPastPowerLossNotification")]
        public void ClearPastPowerLossNotification()
        {
            NotifyPastPowerLoss = false;
        }

        public bool NotifyPastPowerLoss
        {
            get
            {
                return NotifyPastPowerLossProperty.Value;
            }
            protected set
            {
                NotifyPastPowerLossProperty.Value = value;
            }
        }

        public bool PowerLost
        {
            get
            {
                return PowerLostProperty.Value;
            }
            protected set
            {
                PowerLostProperty.Value = value;
            }
        }

        /// <summary>
        /// OnBattery, Warning and Low share the "Mains power lost" summary, and Charging is
        /// reported as mains power restored.
        /// </summary>
        public string GetLogSummary(UpsStatusChangedEventArgs status, string consoleName)
        {
            switch (status.Status)
            {
                case UpsBatteryState.OnBattery:
                    return $"{consoleName}: Mains power lost; UPS {status.Status}";
                case UpsBatteryState.Warning:
                    return $"{consoleName}: Mains power lost; UPS {status.Status}";
                case UpsBatteryState.Low:
                    return $"{consoleName}: Mains power lost; UPS {status.Status}";
                case UpsBatteryState.Ok:
                    return $"{consoleName}: UPS Reset";
                case UpsBatteryState.Degraded:
                case UpsBatteryState.Discharging:
                    return $"{consoleName}: UPS Degraded: {status.Status}";
                case UpsBatteryState.Charging:
                    return $"{consoleName}: Mains power restored";
                default:
                    return $"{consoleName}: UPS reports state unknown";
            }
        }

        private void AddLogEntry(UpsStatusChangedEventArgs status)
        {
            // While charging, the reported time is labelled as time until full charge. Only
            // Charging is logged as Information; every other state, Ok included, is logged as a
            // Warning.
            var timeRemainingLabel = status.Status == UpsBatteryState.Charging ? "Time until fully charged" : "Time remaining";
            var logMessage = $"UPS reports status: {status.Status}\n{timeRemainingLabel}: {status.UpsTimeRemaining}";

            EventLog.AddLogEntry(
                AcwEventLogCategory.Power,
                GetLogSummary(status, EngineController.LocalDeviceLegend),
                logMessage,
                status.Status == UpsBatteryState.Charging ? AcwTraceEventType.Information : AcwTraceEventType.Warning);
        }

        private void OnUpsStatusChanged(object sender, UpsStatusChangedEventArgs e)
        {
            // Every event is logged, including the states the switch below ignores.
            AddLogEntry(e);

            switch (e.Status)
            {
                case UpsBatteryState.Unknown:
                case UpsBatteryState.Ok:
                case UpsBatteryState.Degraded:
                case UpsBatteryState.Discharging:
                    // Unknown, Ok, Degraded and Discharging return early, leaving Status,
                    // PowerLost and the timers as they were.
                    return;
                case UpsBatteryState.OnBattery:
                    Status = UpsState.Warning;
                    break;
                case UpsBatteryState.Warning:
                    Status = UpsState.Low;
                    break;
                case UpsBatteryState.Low:
                    Status = UpsState.Critical;
                    break;
                default:
                    Status = UpsState.Ok;
                    break;
            }

            // Any state other than Ok starts or shortens the countdown and marks power as lost.
            if (Status != UpsState.Ok)
            {
                StartUpsTimer(e.UpsTimeRemaining);
                PowerLost = true;
            }
            else
            {
                // Latches the past-loss notice only when a loss was in progress, so a Charging
                // report without a prior outage sets nothing.
                if (PowerLost)
                {
                    NotifyPastPowerLoss = true;
                }

                PowerLost = false;
                ResetUpsCountdown();
            }
        }

        /// <summary>
        /// The first call creates a timer that ticks at once and then every 1000 ms, starts the
        /// debounce timer, and sets the capped time. Later calls only lower the time: a countdown
        /// at 3:00 moves to 2:30 on a 2:30 report but stays at 3:00 on a 5:00 report.
        /// </summary>
        private void StartUpsTimer(TimeSpan upsTimeRemaining)
        {
            if (shutdownTimer == null)
            {
                shutdownTimer = new Timer(ShutdownTimerTick, null, 0, 1000);

                if (debounceTimer == null)
                {
                    debounceTimer = ConstructDebounceTimer();
                    debounceTimer.Start();
                }

                UpsTimeRemaining = upsTimeRemaining > MaxCountdownValue ? MaxCountdownValue : upsTimeRemaining;
            }
            else if (upsTimeRemaining < UpsTimeRemaining)
            {
                UpsTimeRemaining = upsTimeRemaining;
            }
        }

        private System.Timers.Timer ConstructDebounceTimer()
        {
            // AutoReset is false, so the warning event fires once per outage after the configured
            // period in milliseconds, on a thread-pool thread.
            var timer = new System.Timers.Timer(Settings.ConsoleSettings.UpsPowerLossWarningDebouncePeriod)
            {
                AutoReset = false,
            };

            timer.Elapsed += (source, e) =>
                {
                    Provider.BeginFireEvent(MenuEventTriggerWarning);
                };

            return timer;
        }

        /// <summary>
        /// Stops at zero instead of going negative; each tick subtracts one second from a timer
        /// thread.
        /// </summary>
        private void ShutdownTimerTick(object state)
        {
            if (UpsTimeRemaining == TimeSpan.MaxValue)
            {
                return;
            }

            if (UpsTimeRemaining > TimeSpan.Zero)
            {
                UpsTimeRemaining -= TimeSpan.FromSeconds(1);
            }
        }

        private void ResetUpsCountdown()
        {
            if (shutdownTimer != null)
            {
                // Change with Infinite stops further callbacks before Dispose.
                shutdownTimer.Change(Timeout.Infinite, Timeout.Infinite);
                shutdownTimer.Dispose();
                shutdownTimer = null;
            }

            if (debounceTimer != null)
            {
                debounceTimer.Stop();
                debounceTimer.Dispose();
                debounceTimer = null;
            }

            // Fired on every reset, even when no timers were running.
            Provider.FireEvent(MenuEventDismissWarning);

            UpsTimeRemaining = TimeSpan.MaxValue;
        }

        public override void Dispose(bool disposing)
        {
            // Detaches from the decoder through the Panel setter.
            Panel = null;
            base.Dispose(disposing);
        }
    }
}
