/*
 * Exposes one timecode clock to the menu system as properties and actions, kept in step with the
 * timer that the TimecodeController reports. Choosing a clock id resolves a TimerHandle, and that
 * handle's TimerStateInfo is then subscribed to. Full updates copy every field into the
 * properties; poll updates refresh only the live time. The editor writes its own properties with
 * Owner credentials, and the change handlers forward only non-Owner edits to the controller, so
 * values read from the controller are not sent back to it. Live-time listeners decide whether the
 * editor is registered as an info client for the selected handle.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Property = Weltezo.Menus.Property;

// ReSharper disable StringLiteralTypo

namespace Weltezo.Titan.Controllers.Timecode
{
    #region Menu Definition
    // One editor class serves the context menu and the four timecode menus; RegisterInterfaces
    // registers each instance under the namespace it was given.
    [MenuProvider("Timecode.Context")]
    [MenuProvider("Timecode.TimecodeOne")]
    [MenuProvider("Timecode.TimecodeTwo")]
    [MenuProvider("Timecode.TimecodeThree")]
    [MenuProvider("Timecode.TimecodeFour")]
    #endregion
    public class TimecodeEditor : Controller
    {
        protected readonly string menuNamespace;
        protected readonly TimecodeController Controller;

        /// <summary>
        /// Backing field for SelectedTimecodeStateInfo, whose setter moves the event subscriptions
        /// from the old info to the new one.
        /// </summary>
        private TimerStateInfo selectedTimecodeStateInfo;

        #region Menu Properties
        [MenuProperty("SelectedTimecode")]
        private readonly MenuProperty<AcwTimecodeClock> selectedTimecode = new MenuProperty<AcwTimecodeClock>(AcwTimecodeClock.Master);

        [MenuProperty("SelectedTimecodeHandle")]
        private readonly MenuProperty<Handles.Handle> selectedTimecodeHandle =
            new MenuProperty<Handles.Handle>(null, h => h as TimerHandle, null);

        [MenuProperty("Source")]
        private readonly MenuProperty<AcwTimecodeSource> source = new MenuProperty<AcwTimecodeSource>(AcwTimecodeSource.Off);

        [MenuProperty("Port")]
        private readonly MenuProperty<int> port = new MenuProperty<int>(1);

        [MenuProperty("StartTime")]
        private readonly MenuProperty<ObservableTimecodeTime> startTime = new MenuProperty<ObservableTimecodeTime>(
            new ObservableTimecodeTime(TimecodeTime.ZeroWithRate(AcwFrameRate.Fps25)));

        [MenuProperty("LiveTime")]
        private readonly MenuProperty<string> liveTime = new MenuProperty<string>(TimecodeTime.ZeroWithRate(AcwFrameRate.Fps25).ToString());

        [MenuProperty("FrameRate")]
        private readonly DistributedProperty<AcwFrameRate> frameRate = new DistributedProperty<AcwFrameRate>(AcwFrameRate.Fps25);

        [MenuProperty("IsControlAllowed")]
        private readonly MenuProperty<bool> isControlAllowed = new MenuProperty<bool>(false);

        [MenuProperty("Paused")]
        private readonly MenuProperty<bool> paused = new MenuProperty<bool>(false);

        #endregion

        /// <summary>
        /// Ids of menu clients that want live time; a set, so a repeated id counts once.
        /// </summary>
        private HashSet<string> LiveTimeListeners = new HashSet<string>();

        public override string XmlNodeName
        {
            get { return "timecodeEditor"; }
        }

        #region Constructor
        public TimecodeEditor(TimecodeController controller, string menuNamespace)
        {
            this.menuNamespace = menuNamespace;
            Controller = controller;
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this, menuNamespace);
        }

        public override void Reset()
        {
            // Restores property defaults with Owner credentials, so no change handler forwards
            // them to the controller, then drops the selected handle.
            base.Reset();
            ResetProperties();
            SelectedTimecodeHandle = null;
        }

        private void ResetProperties()
        {
            // Port and SelectedTimecode are not reset here; only the other timer fields return to
            // their defaults.
            source.Reset(Property.MenuPropertyAuthorCredentials.Owner);
            isControlAllowed.Reset(Property.MenuPropertyAuthorCredentials.Owner);
            paused.Reset(Property.MenuPropertyAuthorCredentials.Owner);
            frameRate.Reset(Property.MenuPropertyAuthorCredentials.Owner);
            liveTime.Reset(Property.MenuPropertyAuthorCredentials.Owner);
            startTime.Reset(Property.MenuPropertyAuthorCredentials.Owner);
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            // Resolves the handle again for the currently selected clock id when a show is
            // initialised.
            UpdateTimecodeHandle();
        }

        /// <summary>   Releases unmanaged and - optionally - managed resources. </summary>
        ///
        /// <param name="disposing">    true to release both managed and unmanaged resources; false to
        ///                             release only unmanaged resources. </param>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the handle goes through the handle-changed path, and the finally
                    // block makes base.Dispose run even if that throws.
                    SelectedTimecodeHandle = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>   Fill timecode properties from those contained in the handle info </summary>
        public void FillTimecodeProperties()
        {
            // Locking the editor keeps a full refresh from interleaving with the state-info setter
            // or a poll update. The lock is re-entrant, so the setter can call this while holding
            // it.
            lock (this)
            {
                // With no timer info, the fields fall back to defaults instead of keeping the
                // previous clock's values.
                if (SelectedTimecodeStateInfo == null || SelectedTimecodeStateInfo.Info == null)
                {
                    ResetProperties();
                    return;
                }

                Source = SelectedTimecodeStateInfo.Info.Type;
                Port = SelectedTimecodeStateInfo.Info.Port;

                IsControlAllowed = SelectedTimecodeStateInfo.Info.IsControlAllowed;
                // Paused is the inverse of the timer's running flag.
                Paused = !SelectedTimecodeStateInfo.Info.IsRunning;
                FrameRate = SelectedTimecodeStateInfo.Info.FrameRate;
                LiveTime = SelectedTimecodeStateInfo.Info.TimecodeTime.ToString();

                // The start time is copied only when control is allowed; otherwise it keeps its
                // previous value.
                if (IsControlAllowed)
                    StartTime = new ObservableTimecodeTime(SelectedTimecodeStateInfo.Info.StartTimecode);
            }
        }

        public AcwTimecodeClock SelectedTimecode
        {
            get => selectedTimecode.Value;
            set => selectedTimecode.Value = value;
        }

        public int SelectedTimecodeId
        {
            // Reads the clock enum as its integer id; id 0 gives no handle.
            get => (int)selectedTimecode.Value;
            set => selectedTimecode.Value = (AcwTimecodeClock)value;
        }

        [MenuPropertyChanged("SelectedTimecode", "Change Timecode Clock")]
        private void SelectedTimecodeChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Only selections made from outside the editor resolve a new handle, because Owner
            // writes are the editor's own.
            if (args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                UpdateTimecodeHandle();
            }
        }

        private void UpdateTimecodeHandle()
        {
            SelectedTimecodeHandle = SelectedTimecodeId != 0 ? Controller.GetHandleFromId(SelectedTimecodeId) : null;
        }

        public TimerHandle SelectedTimecodeHandle
        {
            get => selectedTimecodeHandle.Value as TimerHandle;
            private set => selectedTimecodeHandle.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner);
        }

        [MenuPropertyChanged("SelectedTimecodeHandle")]
        private void SelectedTimecodeHandleChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // When a menu sets the handle directly, the clock id is synced back from its TitanId,
            // or set to 0 for none. The Owner path skips this because there the id was the source.
            if (args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                SelectedTimecodeId = SelectedTimecodeHandle != null ? SelectedTimecodeHandle.TitanId : 0;
            }

            // Replacing the state info subscribes to the new info's events and refreshes all
            // properties through the setter.
            SelectedTimecodeStateInfo = SelectedTimecodeHandle != null ? SelectedTimecodeHandle.Info : null;

            // Register / Deregister client
            if (LiveTimeListeners.Count > 0)
            {
                // While listeners exist, registration follows the handle: the previous handle is
                // deregistered and the new one registered.
                if (args.OldValue is TimerHandle)
                    Controller.DeRegisterInfoClient(this, (TimerHandle) args.OldValue);

                if (SelectedTimecodeHandle != null)
                    Controller.RegisterInfoClient(this, SelectedTimecodeHandle);
            }
        }

        public TimerStateInfo SelectedTimecodeStateInfo
        {
            get => selectedTimecodeStateInfo;
            set
            {
                lock (this)
                {
                    // Setting the same info again does nothing, so handlers are not attached twice
                    // to one object.
                    if (value != selectedTimecodeStateInfo)
                    {
                        if (selectedTimecodeStateInfo != null)
                        {
                            selectedTimecodeStateInfo.Updated -= SelectedTimecodeStateInfo_Updated;
                            selectedTimecodeStateInfo.PollUpdated -= SelectedTimecodeStateInfo_PollUpdated;
                        }

                        // Events come off the old info before the swap and go onto the new one
                        // only after the properties have been filled.
                        selectedTimecodeStateInfo = value;
                        FillTimecodeProperties();

                        if (selectedTimecodeStateInfo != null)
                        {
                            selectedTimecodeStateInfo.Updated += SelectedTimecodeStateInfo_Updated;
                            selectedTimecodeStateInfo.PollUpdated += SelectedTimecodeStateInfo_PollUpdated;
                        }
                    }
                }
            }
        }

        #region Timecode Properties
        private void SelectedTimecodeStateInfo_Updated(object sender, System.EventArgs e)
        {
            FillTimecodeProperties();
        }

        private void SelectedTimecodeStateInfo_PollUpdated(object sender, System.EventArgs e)
        {
            lock (this)
            {
                if (SelectedTimecodeStateInfo != null)
                {
                    // Poll updates refresh only the live time string.
                    LiveTime = SelectedTimecodeStateInfo.Info.TimecodeTime.ToString();
                }
            }
        }

        public AcwTimecodeSource Source
        {
            get => source.Value;
            private set => source.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner);
        }

        [MenuPropertyChanged("Source", "Change Timecode Source")]
        private void OnSourceChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // A Source edit from a menu goes to the controller. If no handle is selected yet, the
            // lookup for the current id is tried again.
            if (args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                Controller.SetTimecodeSource(SelectedTimecodeId, Source);

                if (SelectedTimecodeHandle == null)
                {
                    UpdateTimecodeHandle();
                }
            }
        }

        [MenuAction("SetSource", "Change Timecode Source")]
        public void SetSource(AcwTimecodeSource source) => this.source.SetValue(source, Property.MenuPropertyAuthorCredentials.User);

        public int Port
        {
            get => port.Value;
            private set => port.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner);
        }

        [MenuPropertyChanged("Port", "Change Timecode Port")]
        private void OnPortChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Only non-Owner port edits reach the controller; ports copied from timer info do not.
            if (args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                Controller.SetTimecodePort(SelectedTimecodeId, Port);
            }
        }

        public ObservableTimecodeTime StartTime
        {
            get => startTime.Value;
            private set => startTime.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner);
        }

        /// <summary>
        /// Gives callers the live time property object itself, not just its value.
        /// </summary>
        public MenuProperty<string> LiveTimeProperty => liveTime;

        /// <summary>   Gets or sets the live time. </summary>
        /// <value> The live time. </value>
        public string LiveTime
        {
            get => liveTime.Value;
            set => liveTime.Value = value;
        }

        /// <summary>   Gets or sets the frame rate. </summary>
        /// <value> The frame rate. </value>
        public AcwFrameRate FrameRate
        {
            get => frameRate.Value;
            set => frameRate.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner);
        }

        /// <summary>   Executes a property changed action. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="args">     Event information. </param>
        [MenuPropertyChanged("FrameRate")]
        private void OnFrameRateChanged(object sender, System.EventArgs args)
        {
            // Raised for every frame rate change, whatever its author, including values copied
            // from timer info.
            FrameRateChanged?.Invoke(this, new System.EventArgs());
        }

        public event System.EventHandler FrameRateChanged;

        [MenuAction("SetStartTime", "Set Timecode Start Time")]
        public void SetStartTime(TimecodeTime time)
        {
            try
            {
                // Times of 25 hours or more are ignored without notice; the controller receives a
                // new TimecodeTime built from the given one.
                if (time.Hours < 25)
                {
                    Controller.SetStartTime(SelectedTimecodeId, new TimecodeTime(time), false, false);
                }
            }
            catch (CommunicationException e)
            {
                // Communication failures with the controller are logged at Information level and
                // swallowed; other exceptions propagate.
                ExceptionManager.LogException(e, TraceEventType.Information);
            }
        }

        public bool IsControlAllowed
        {
            get => isControlAllowed.Value;
            set => isControlAllowed.Value = value;
        }

        public bool Paused
        {
            get => paused.Value;
            set => paused.Value = value;
        }

        [MenuAction("Play")]
        public void PlayTimer()
        {
            // Paused takes the inverse of Play's result, while PauseTimer stores Pause's result as
            // it is.
            Paused = !Controller.Play(SelectedTimecodeId);
        }

        [MenuAction("Pause")]
        public void PauseTimer()
        {
            Paused = Controller.Pause((SelectedTimecodeId));
        }

        [MenuAction("Reset")]
        public void ResetTimer()
        {
            Controller.Restart(SelectedTimecodeId);
        }

        [MenuAction("AddLiveTimeListener")]
        public void AddLiveTimeListener(string listenerId)
        {
            // Each newly added id registers with the controller when a handle is selected; adding
            // an id already present does nothing.
            if (LiveTimeListeners.Add(listenerId) && SelectedTimecodeHandle != null)
                Controller.RegisterInfoClient(this, SelectedTimecodeHandle);
        }

        [MenuAction("RemoveLiveTimeListener")]
        public void RemoveLiveTimeListener(string listenerId)
        {
            // Deregistration happens only when the last listener is removed; removing an unknown
            // id does nothing.
            if (LiveTimeListeners.Remove(listenerId) && LiveTimeListeners.Count == 0)
                Controller.DeRegisterInfoClient(this, SelectedTimecodeHandle);
        }
        #endregion
    }
}
