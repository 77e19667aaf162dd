/*
 * Keeps one state item per device id, each holding a rolling log of fade engine status readings,
 * and lets observers register or deregister interest by device id through the base info-client
 * calls. The constructor registers this controller with Provider and then starts the poll timer,
 * and PollTime hands the base class a two-second interval. Each poll of an id reads the status
 * from Session.TitanHub, appends it, trims the log and raises the item's update notice. Session
 * must be assigned before a poll reaches an item.
 */
using System;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Console.Info;
using Weltezo.Acw.Titan;
using System.Timers;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using System.ServiceModel;
namespace Weltezo.Titan.Controllers.Console
{
    [MenuProvider("SystemMonitor")]
    public class SystemMonitorController : InfoController<string>, ITitanController, IDisposable
    {
        public SystemMonitorController() : base(true)
        {
            RegisterInterfaces();
            StartPollTimer();
        }

        public override string XmlNodeName
        {
            get { return "systemMonitorController"; }
        }
        
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("SystemMonitor.Controller", this);
            Provider.RegisterProvider(this);
        }

        #region Local Properties
        public ITitanSession Session { get; set; }
        #endregion

        #region InfoController implementation

        protected override StateInfo CreateInfoItem()
        {
            return new DeviceMonitorStateInfo();
        }
        
        /// <summary>
        /// The base initialisation runs first, then the device id and an empty queue are set;
        /// PollUpdateInfoItem and InfoItemRemoved rely on the queue being non-null.
        /// </summary>
        protected override void InitialiseInfoItem(string id, StateInfo info)
        {
            base.InitialiseInfoItem(id, info);
            ((DeviceMonitorStateInfo)info).DeviceId = id;
            ((DeviceMonitorStateInfo)info).PerfomanceLog = new Queue<FadeEngineInformation>();
        }
        
        protected override void UpdateInfoItemMarshalled(string id, StateInfo info)
        {
        }

        protected override bool PollRequired
        {
            get
            {
                return true;
            }
        }
        
        static readonly TimeSpan pollTime = TimeSpan.FromSeconds(2);
        protected override TimeSpan PollTime
        {
            get
            {
                return pollTime;
            }
        }
        
        protected override void PollUpdateInfoItem(string id)
        {
            StateInfo info;
            if (TryGetInfoItem(id, out info))
            {
                try
                {
                    DeviceMonitorStateInfo ainfo = (DeviceMonitorStateInfo)info;
                    // A null status appends nothing and raises no update.
                    FadeEngineInformation perf = Session.TitanHub.GetFadeEngineStatus(id);
                    if (perf != null)
                    {
                        ainfo.PerfomanceLog.Enqueue(perf);
                        // Keeps only the 50 newest readings: with 50 already held, the enqueue
                        // makes 51 and one dequeue drops the oldest.
                        while (ainfo.PerfomanceLog.Count > 50)
                        {
                            ainfo.PerfomanceLog.Dequeue();
                        }
                        ainfo.OnUpdated();
                    }
                }
                catch (CommunicationException ex)
                {
                    // A communication failure is logged and swallowed, so the poll returns
                    // normally and the log keeps its earlier entries.
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        #endregion
        
        #region Public Methods
        public void RegisterDeviceObserver(object observer, string deviceId)
        {
            RegisterInfoClient(observer, deviceId);
        }
        
        public void DeRegisterDeviceObserver(object observer, string deviceId)
        {
            DeRegisterInfoClient(observer, deviceId);
        }

        public DeviceMonitorStateInfo GetDeviceInfo(string deviceId)
        {
            // The as cast gives null when the stored item is not a DeviceMonitorStateInfo.
            return GetInfoItem(deviceId) as DeviceMonitorStateInfo;
        }
        #endregion
        
        protected override void InfoItemRemoved(string id)
        {
            StateInfo info;
            if (TryGetInfoItem(id, out info))
            {
                ((DeviceMonitorStateInfo)info).PerfomanceLog.Clear();
            }
        }
        
    }
}
