/*
 * Supplies minimum, mean and maximum series, in milliseconds, from one device's performance log
 * for graphing, for either cycle time or update fade time. Controller must be set before DeviceId,
 * because changing the id de-registers this view model as an observer of the old device, fetches
 * info for the new one and registers for it. The Info setter moves the Updated handler to the new
 * info object. Each Updated event, like each Metric change, rebuilds the three series through
 * Fill. SyncProperties applies all three settings from action parameters in the required order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Console.Info;

namespace Weltezo.Screens.Touch.Controls.GraphView
{
    public class PerformanceGraphViewModel : ViewModelBase
    {
        private string deviceId;
        /// <summary>
        /// Set from outside, but readable only here and in derived classes.
        /// </summary>
        public SystemMonitorController Controller { protected get; set; }

        public string DeviceId
        {
            get { return this.deviceId; }
            set
            {
                if (this.deviceId != value)
                {
                    //  De-register
                    if (this.deviceId != null)
                    {
                        // This instance is the observer key and must match the one used at
                        // registration.
                        Controller.DeRegisterDeviceObserver(this, this.deviceId);
                    }
                    this.deviceId = value;

                    //  Register
                    if (this.deviceId != null)
                    {
                        // Info is fetched before registering. The series are not filled here but
                        // on the next Updated event or Metric change.
                        this.Info = Controller.GetDeviceInfo(this.deviceId);
                        Controller.RegisterDeviceObserver(this, this.deviceId);
                    }
                    else
                    {
                        // A null id drops Info, which also detaches its Updated handler.
                        this.Info = null;
                    }
                }
            }
        }
        private DeviceMonitorStateInfo info;
        public DeviceMonitorStateInfo Info
        {
            get { return this.info; }
            set
            {
                if ((this.info != value))
                {
                    // Detaches from the old info, so its updates no longer reach this view model.
                    if (this.info != null)
                    {
                        this.info.Updated -= info_Updated;
                    }

                    this.info = value;

                    if (this.info != null)
                    {
                        this.info.Updated += info_Updated;
                    }
                }
            }
        }

        void info_Updated(object sender, EventArgs e)
        {
            this.Fill();
        }

        private void Fill()
        {
            if (this.info != null)
            {
                // Any other metric value leaves the series unchanged.
                switch (this.Metric)
                {
                    case PerformanceMetric.CycleTime:
                        // Each series is a deferred query over PerfomanceLog, read when the graph
                        // enumerates it. Every Fill assigns a new query object, so change
                        // notification is raised each time.
                        this.MinTimes = this.info.PerfomanceLog.Select(l => l.MinCycleTime.TotalMilliseconds);
                        this.MeanTimes = this.info.PerfomanceLog.Select(l => l.MeanCycleTime.TotalMilliseconds);
                        this.MaxTimes = this.info.PerfomanceLog.Select(l => l.MaxCycleTime.TotalMilliseconds);
                        break;
                    case PerformanceMetric.UpdateFadeTime:
                        this.MinTimes = this.info.PerfomanceLog.Select(l => l.MinUpdateFadeTime.TotalMilliseconds);
                        this.MeanTimes = this.info.PerfomanceLog.Select(l => l.MeanUpdateFadeTime.TotalMilliseconds);
                        this.MaxTimes = this.info.PerfomanceLog.Select(l => l.MaxUpdateFadeTime.TotalMilliseconds);
                        break;
                }
            }
        }

        private IEnumerable<double> minTimes;
        public IEnumerable<double> MinTimes
        {
            get { return this.minTimes; }
            set
            {
                if (this.minTimes != value)
                {
                    this.minTimes = value;
                    this.OnPropertyChanged("MinTimes");
                }
            }
        }

        private IEnumerable<double> meanTimes;
        public IEnumerable<double> MeanTimes
        {
            get { return this.meanTimes; }
            set
            {
                if (this.meanTimes != value)
                {
                    this.meanTimes = value;
                    this.OnPropertyChanged("MeanTimes");
                }
            }
        }

        private IEnumerable<double> maxTimes;
        public IEnumerable<double> MaxTimes
        {
            get { return this.maxTimes; }
            set
            {
                if (this.maxTimes != value)
                {
                    this.maxTimes = value;
                    this.OnPropertyChanged("MaxTimes");
                }
            }
        }

        /// <summary>
        /// Starts on update fade time; setting a different metric refills the series at once.
        /// </summary>
        private PerformanceMetric metric = PerformanceMetric.UpdateFadeTime;
        public PerformanceMetric Metric
        {
            get { return this.metric; }
            set
            {
                if (this.metric != value)
                {
                    this.metric = value;
                    Fill();
                }
            }
        }


        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing the id de-registers the observer and, through the Info setter, detaches the
            // Updated handler.
            DeviceId = null;
        }

        internal void SyncProperties(ActionParameterDictionary Properties)
        {
            ActionParameter prop;

            // A missing parameter leaves the current value, and a value of the wrong type makes
            // the cast throw. Controller is read first because the DeviceId setter uses it.
            if(Properties.TryGetValue("Controller", out prop))
            {
                Controller = (SystemMonitorController)prop.Value;
            }

            if (Properties.TryGetValue("DeviceId", out prop))
            {
                DeviceId = (string)prop.Value;
            }

            if (Properties.TryGetValue("Metric", out prop))
            {
                Metric = (PerformanceMetric)prop.Value;
            }
            

        }
    }
}
