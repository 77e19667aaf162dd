/*
 * Connects the fixture controller to a Titan session and wraps the console's fixture services.
 * When the session raises Connected, the controller gets the fixtures, fixture-events, programmer
 * and pixel-mapper clients and subscribes its handlers with shared filter objects. On Disconnected
 * it clears video streams and sets every client back to null. Each adaptor property's setter
 * detaches its handlers from the old client before it attaches them to the new one. Most wrappers
 * log a CommunicationException and return null, false or an empty string. Personality and model
 * lists are cached on first read and cleared by the refresh methods or Reset.
 */
#region WELTEZO ACW APIs

using Acn;

using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

#endregion WELTEZO ACW APIs

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using Weltezo.General.IconLibrary;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Screens.Layout;
using System.Diagnostics;
using Weltezo.Acw.Events;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
	{
        #region Controller API Menu

        /// <summary>
        /// Wraps the single fixture id in a one-element list and passes controlId and upperLimit
        /// unchanged to the multi-fixture method.
        /// </summary>
        [MenuAction("SetLimitToCurrent", "Set Attribute Limit to Current Value")]
        public void SetLimitToCurrent(int fixtureId, int controlId, bool upperLimit)
        {
            SetFixtureControlLimitToCurrent(new List<int> {fixtureId}, controlId, upperLimit);
        }

        /// <summary>
        /// Same single-fixture wrapping as SetLimitToCurrent, forwarding to the multi-fixture
        /// removal.
        /// </summary>
        [MenuAction("RemoveLimit", "Remove Attribute Limit")]
        public void RemoveLimit(int fixtureId, int controlId, bool upperLimit)
        {
            RemoveFixtureControlLimit(new List<int> { fixtureId }, controlId, upperLimit);
        }

        #endregion

        #region Controller Overrides

        /// <summary>
        /// The setter unhooks Connected and Disconnected from the old session first, so a replaced
        /// session can no longer call in. Assigning the same session again unhooks and then
        /// rehooks, so handlers are not doubled. It then passes the same value to every child
        /// controller that implements ITitanController. It does not call OnSessionConnected itself,
        /// so clients are only fetched when the session raises Connected.
        /// </summary>
        public ITitanSession Session
        {
            get { return session; }
            set
            {
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                session = value;

                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }

                foreach (var controller in childControllers)
                {
                    if (controller is ITitanController)
                        ((ITitanController)controller).Session = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other adaptor properties, this setter wires no callbacks; it only stores the
        /// adaptor when it differs from the current one.
        /// </summary>
        public TitanClientAdaptor<Acw.Titan.IFixtures, INullInterface> TitanFixturesClient
        {
            get { return titanFixturesClient; }
            set
            {
                if (titanFixturesClient != value)
                {
                    titanFixturesClient = value;
                }
            }
        }

        /// <summary>
        /// Returns null while no adaptor is set, which is the case before Connected fires and after
        /// OnSessionDisconnected runs.
        /// </summary>
        public virtual Acw.Titan.IFixtures TitanFixtures
        {
            get
            {
                if (TitanFixturesClient != null)
                {
                    return TitanFixturesClient.Client;
                }

                return null;
            }
        }

        /// <summary>
        /// Assigning the same adaptor does nothing, so the eight callback handlers are never
        /// attached twice. On replacement all eight are removed from the old adaptor before the new
        /// one gets them.
        /// </summary>
        protected TitanClientAdaptor<Acw.Titan.Fixtures.Events.IFixtureEvents, Acw.Titan.Clients.INotifyFixtureEventsEvents> FixturesEventsClient
        {
            get { return titanFixturesEventsClient; }
            set
            {
                if (titanFixturesEventsClient != value)
                {
                    if (titanFixturesEventsClient != null)
                    {
                        titanFixturesEventsClient.CallbackEvents.ControlChanged -= OnControlChanged;
                        titanFixturesEventsClient.CallbackEvents.ControlTimesChanged -= OnControlTimesChanged;
                        titanFixturesEventsClient.CallbackEvents.ControlFunctionsChanged -= OnControlFunctionsChanged;
                        titanFixturesEventsClient.CallbackEvents.EditorStateChanged -= OnEditorStateChanged;
                        titanFixturesEventsClient.CallbackEvents.FixtureChanged -= OnFixtureChanged;
                        titanFixturesEventsClient.CallbackEvents.GroupChanged -= OnGroupChanged;
                        titanFixturesEventsClient.CallbackEvents.SwatchChanged -= OnSwatchChanged;
                        titanFixturesEventsClient.CallbackEvents.MacroStatusChanged -= CallbackEvents_MacroStatusChanged;
                    }

                    titanFixturesEventsClient = value;

                    if (titanFixturesEventsClient != null)
                    {
                        titanFixturesEventsClient.CallbackEvents.ControlChanged += OnControlChanged;
                        titanFixturesEventsClient.CallbackEvents.ControlTimesChanged += OnControlTimesChanged;
                        titanFixturesEventsClient.CallbackEvents.ControlFunctionsChanged += OnControlFunctionsChanged;
                        titanFixturesEventsClient.CallbackEvents.EditorStateChanged += OnEditorStateChanged;
                        titanFixturesEventsClient.CallbackEvents.FixtureChanged += OnFixtureChanged;
                        titanFixturesEventsClient.CallbackEvents.GroupChanged += OnGroupChanged;
                        titanFixturesEventsClient.CallbackEvents.SwatchChanged += OnSwatchChanged;
                        titanFixturesEventsClient.CallbackEvents.MacroStatusChanged += CallbackEvents_MacroStatusChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Null when no events adaptor is held, for example after a disconnect.
        /// </summary>
        public Acw.Titan.Fixtures.Events.IFixtureEvents FixtureNotifications
        {
            get
            {
                if (FixturesEventsClient != null) { return FixturesEventsClient.Client; }
                return null;
            }
        }


        /// <summary>
        /// Only the NewFrame callback is wired; the equality check stops repeated assignment from
        /// adding it twice.
        /// </summary>
        protected Session.TitanClientAdaptor<Acw.Titan.IActiveFixtureVideo, Acw.Titan.Clients.IActiveFixtureVideoSinkEvents> ActiveFixtureVideoClient
        {
            get { return titanActiveFixtureVideoClient; }
            set
            {
                if (titanActiveFixtureVideoClient != value)
                {
                    if (titanActiveFixtureVideoClient != null)
                    {
                        titanActiveFixtureVideoClient.CallbackEvents.NewFrame -= ActiveFixtureVideoEvents_OnNewFrame;
                    }

                    titanActiveFixtureVideoClient = value;

                    if (titanActiveFixtureVideoClient != null)
                    {
                        titanActiveFixtureVideoClient.CallbackEvents.NewFrame += ActiveFixtureVideoEvents_OnNewFrame;
                    }
                }
            }
        }

        private void ActiveFixtureVideoEvents_OnNewFrame(object sender, Acw.Titan.Clients.NewFrameEventArgs e)
        {
        }

        public virtual Acw.Titan.IActiveFixtureVideo ActiveFixtureVideo
        {
            get
            {
                if (ActiveFixtureVideoClient != null)
                {
                    return ActiveFixtureVideoClient.Client;
                }

                return null;
            }
        }

        /// <summary>
        /// Backed by a field that OnSessionConnected and OnSessionDisconnected assign directly,
        /// without going through a setter.
        /// </summary>
        protected virtual Acw.Titan.IProgrammer TitanProgrammers
        {
            get
            {
                if (titanProgrammersClient != null)
                {
                    return titanProgrammersClient.Client;
                }

                return null;
            }
        }

        /// <summary>
        /// An early return on the same adaptor keeps PixelMapperLiveStateChanged from being
        /// attached twice.
        /// </summary>
        protected TitanClientAdaptor<Acw.Titan.PixelMapper.IPixelMapperEvents, Acw.Titan.Clients.INotifyPixelMapperEventsEvents> PixelMapperEventsClient
        {
            get { return titanPixelMapperEventsClient; }
            set
            {
                if (titanPixelMapperEventsClient == value)
                    return;

                if (titanPixelMapperEventsClient != null)
                {
                    titanPixelMapperEventsClient.CallbackEvents.PixelMapperLiveStateChanged -= OnPixelMapLiveStateChanged;
                }

                titanPixelMapperEventsClient = value;

                if (titanPixelMapperEventsClient != null)
                {
                    titanPixelMapperEventsClient.CallbackEvents.PixelMapperLiveStateChanged += OnPixelMapLiveStateChanged;
                }
            }
        }

        /// <summary>
        /// Raised once for each Create item in a live-state change, with that item as the argument.
        /// </summary>
        public event EventHandler<PixelMapLifecycleEventData> OnPixelMapCreated;

        private void OnPixelMapLiveStateChanged(object sender, PixelMapperLiveStateChangedEventArgs e)
        {
            // This runs on the event callback. Any exception is logged rather than rethrown, and
            // only Create items are forwarded. Other lifecycle types are ignored.
            try
            {
                foreach (PixelMapLifecycleEventData pixelMapLifecycle in e.EffectInfo.Items)
                {
                    if (pixelMapLifecycle.Type == PixelMapperLifecycleEvents.Create)
                    {
                        // The null-conditional call means a change with no subscribers is simply
                        // dropped.
                        OnPixelMapCreated?.Invoke(this, pixelMapLifecycle);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// The fixtures client is fetched first, then the events client, the programmer client and
        /// the pixel-mapper events client. For each events client the first lambda sets the
        /// frequency and subscriptions. The second lambda removes every subscription held under
        /// this session's client id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            TitanFixturesClient = Session.GetClient<Acw.Titan.IFixtures>();

            FixturesEventsClient = Session.GetClient<Acw.Titan.Fixtures.Events.IFixtureEvents, Acw.Titan.Clients.INotifyFixtureEventsEvents>(
                c =>
                        {
                            c.EventFrequency = EventFrequency;
                            // The editor-state filter is narrowed to the programmer ids that are
                            // current when this callback runs.
                            editorStateChangedFilter.Programmer = Programmers.CurrentProgrammerIds;
                            c.Subscribe(FixtureEvents.EditorStateChanged, editorStateChangedFilter, Session.ClientId.ClientId, false);
                            c.Subscribe(FixtureEvents.FixtureNameChanged, fixtureChangedFilter, Session.ClientId.ClientId, false);
                            // The three control subscriptions share one filter object. The lock
                            // keeps it from being changed elsewhere while they are registered.
                            lock (controlsChangedFilterLock)
                            {
                                c.Subscribe(FixtureEvents.FixtureControlChanged, controlsChangedFilter, Session.ClientId.ClientId, false);
                                c.Subscribe(FixtureEvents.FixtureControlTimesChanged, controlsChangedFilter, Session.ClientId.ClientId, false);
                                c.Subscribe(FixtureEvents.FixtureControlFunctionsChanged, controlsChangedFilter, Session.ClientId.ClientId, false);
                            }
                            c.Subscribe(FixtureEvents.GroupChanged, groupChangedFilter, Session.ClientId.ClientId, false);
                            c.Subscribe(FixtureEvents.SwatchChanged, swatchChangedFilter, Session.ClientId.ClientId, false);
                            c.Subscribe(FixtureEvents.MacroStatusChanged, macroStatusFilter, Session.ClientId.ClientId, false);
                        },
                c =>
                        {
                            // Pending deferred fixture subscription work is abandoned before the
                            // subscriptions are removed.
                            this.BackgroundSubscribeFixtures.AbandonDefered();
                            c.UnSubscribeAll(Session.ClientId.ClientId);
                        });

            titanProgrammersClient = Session.GetClient<Acw.Titan.IProgrammer>();

            PixelMapperEventsClient = Session.GetClient<IPixelMapperEvents, INotifyPixelMapperEventsEvents>(
                c =>
                    {
                        // The allow-all filter passes every live-state change. The frequency here
                        // is fixed at 8 and does not use EventFrequency.
                        c.Subscribe(PixelMapperEvents.PixelMapperLiveStateChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
                        c.EventFrequency = 8;
                    },
                c => c.UnSubscribeAll(Session.ClientId.ClientId));
        }

        /// <summary>
        /// Video streams are cleared before the clients are dropped. Setting the properties to null
        /// runs their setters, which detach the callback handlers. The programmer client is a plain
        /// field and is cleared directly.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            ClearAllVideoStreams();

            TitanFixturesClient = null;
            FixturesEventsClient = null;
            ActiveFixtureVideoClient = null;
            titanProgrammersClient = null;
            PixelMapperEventsClient = null;
        }

        /// <summary>
        /// Read inside the fixture-events setup lambda and copied onto that client as its
        /// EventFrequency.
        /// </summary>
        public int EventFrequency { get; set; }

        #endregion Controller Overrides

        #region Titan API Wrappers

        #region Fixture Library

        /// <summary>
        /// The personality cache is cleared before the console rescans, so the next read of
        /// AllFixturePersonalities fetches a fresh list. Only CommunicationException is caught.
        /// </summary>
        [MenuAction("RescanFixtureLibrary", "Rescan Personality Library")]
        public void RescanFixtureLibrary()
        {
            try
            {
                RefreshFixturePersonalityList();
                TitanFixtures.RescanFixtureLibrary();
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// False means either that verification failed or that the call hit a
        /// CommunicationException, which is logged.
        /// </summary>
        [MenuAction("VerifyShow")]
        public bool VerifyShow()
        {
            try
            {
                return TitanFixtures.Verify();
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }

            return false;
        }

        #endregion Fixture Library

        /// <summary>
        /// Waits up to 1000 ms for disposeLock but runs the cleanup even when the lock was not
        /// obtained. It releases the lock only when it got it, and calls base.Dispose outside the
        /// lock.
        /// </summary>
        public void Dispose()
        {
            bool disposeLocked = false;

            try
            {
                Monitor.TryEnter(disposeLock, 1000, ref disposeLocked);

                if (controlChangedWorker != null) { controlChangedWorker.Dispose(); }
                Playbacks = null;
                Programmers = null;
                TitanIdToHandleMap = null;
                TitanIdToDummyHandleMap = null;
                GlobalFixtureHandle = null;
                if (patchController != null)
                    patchController.Dispose();
            }
            finally
            {
                if (disposeLocked)
                {
                    Monitor.Exit(disposeLock);
                }
            }

            base.Dispose();
        }

        /// <summary>
        /// Raised by OnFixtureContamination with the fixture id, but only for a fixture that is
        /// still known locally and still reported to exist.
        /// </summary>
        public event EventHandler<EventArgs<int>> FixtureContaminated;

        /// <summary>
        /// Runs after the base reset. It empties the control-info cache and both id-to-handle maps,
        /// and replaces the conflicting-handle list. Model and personality caches are cleared so
        /// they reload on the next read. Pending deferred subscribe and exchange work is abandoned,
        /// not completed.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            ClearControlInfoCache();

            TitanIdToHandleMap.Clear();
            TitanIdToDummyHandleMap.Clear();
            GlobalFixtureHandle = null;
            ConflictingHandles = new Controllers.Handles.HandleReferenceList();
            RefreshProperties();
            ClearFixtureModelsCache();
            patchController.Reset();
            RefreshFixturePersonalityList();
            BackgroundSubscribeFixtures.AbandonDefered();
            RaiseFixtureExchangeDeferred.AbandonDefered();
        }

        /// <summary>
        /// Both deferred operations are completed before the base wait starts, so the timeout
        /// covers only the base controller's work.
        /// </summary>
        public override bool WaitForAsync(TimeSpan timeout)
        {
            BackgroundSubscribeFixtures.CompleteDefered();
            RaiseFixtureExchangeDeferred.CompleteDefered();

            return base.WaitForAsync(timeout);
        }


        /// <summary>
        /// Both handle maps are refreshed and the global handle is dropped before base
        /// initialisation. Handles are then synchronised with Titan, passing null.
        /// </summary>
        public override void InitialiseShow()
        {
            TitanIdToHandleMap.Refresh();
            TitanIdToDummyHandleMap.Refresh();
            GlobalFixtureHandle = null;
            base.InitialiseShow();
            SynchroniseHandlesWithTitan(null);
        }

        /// <summary>
        /// Executing, Finished and Error each go to their handler through the macro status worker.
        /// The key is the status value, not the fixture, and any other status is ignored.
        /// </summary>
        private void CallbackEvents_MacroStatusChanged(object sender, MacroStatusChangedEventArgs e)
        {
            foreach (FixtureMacroStatus fixtureMacroStatus in e.Status)
            {
                switch (fixtureMacroStatus.Status)
                {
                    case AcwFixtureMacroStatus.Executing:
                        macroStatusWorker.UniqueInvoke((int)fixtureMacroStatus.Status, (Action<FixtureMacroStatus>)OnMacroStarted, fixtureMacroStatus);
                        break;
                    case AcwFixtureMacroStatus.Finished:
                        macroStatusWorker.UniqueInvoke((int)fixtureMacroStatus.Status, (Action<FixtureMacroStatus>)OnMacroFinished, fixtureMacroStatus);
                        break;
                    case AcwFixtureMacroStatus.Error:
                        macroStatusWorker.UniqueInvoke((int)fixtureMacroStatus.Status, (Action<FixtureMacroStatus>)OnMacroError, fixtureMacroStatus);
                        break;
                }
            }
        }

        /// <summary>
        /// Fires the named provider event and logs any exception instead of letting it reach the
        /// worker.
        /// </summary>
        public void OnMacroStarted(FixtureMacroStatus state)
        {
            try
            {
                Provider.FireEvent("Fixtures.Macros.MacroStarted");
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Same pattern as OnMacroStarted, using the finished event name.
        /// </summary>
        public void OnMacroFinished(FixtureMacroStatus state)
        {
            try
            {
                Provider.FireEvent("Fixtures.Macros.MacroFinished");
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Records a warning-level menu error report rather than firing a provider event.
        /// </summary>
        public void OnMacroError(FixtureMacroStatus state)
        {
            ExceptionManager.Manager.RecordException(new ObvolinMenuErrorReportException("There was an error executing the macro"), TraceEventType.Warning);
        }

        /// <summary>
        /// First clears the control-info cache. A fixture with FixtureStateInfo that the console
        /// reports as not existing has its handle released and its info removed. If it still
        /// exists, it is flagged contaminated, refreshed asynchronously and announced. A fixture
        /// not known locally gets a handle only if the console reports True and its info has
        /// FixtureInfo. For example, if id 12 is cached and DoesFixtureExist returns False, the
        /// handle is released and entry 12 is removed.
        /// </summary>
        private void OnFixtureContamination(int fixtureId)
        {
            ClearControlInfoCache();

            StateInfo info = null;
            if (TryGetInfoItem(fixtureId, out info) && info is FixtureStateInfo)
            {
                if (TitanFixtures.DoesFixtureExist(fixtureId) == FixtureExists.False)
                {
                    // Handle release and info removal happen together under the map lock.
                    lock (TitanIdToHandleMap)
                    {
                        Handles.Custom.FixtureHandle handle = null;
                        // If the map has no entry, handle stays null and is still passed to
                        // ReleaseFixtureHandle.
                        TitanIdToHandleMap.TryGetValue(fixtureId, out handle);
                        ReleaseFixtureHandle(handle);
                        RemoveInfoItem(fixtureId);
                    }
                }
                else
                {
                    (info as FixtureStateInfo).FlagContaminated();
                    UpdateInfoItemAsync(fixtureId);
                    if (FixtureContaminated != null)
                    {
                        var args = new EventArgs<int>(fixtureId);
                        FixtureContaminated(this, args);
                    }
                }
            }
            else if (TitanFixtures.DoesFixtureExist(fixtureId) == FixtureExists.True)
            {
                // Info is fetched without a forced asynchronous update, so FixtureInfo can be
                // checked right away before a handle is made.
                var stateInfo = GetInfoItem(fixtureId, GetInfoOptions.IgnoreForceAsyncUpdate) as FixtureStateInfo;
                if (stateInfo != null && stateInfo.FixtureInfo != null)
                {
                    GetFixtureHandle(fixtureId);
                }
            }
        }

        /// <summary>
        /// Returns the console's collection as is, with no exception handling.
        /// </summary>
        public ICollection<FixtureInformation> GetAllFixtures()
        {
            return TitanFixtures.Fixtures;
        }

        /// <summary>
        /// Only clears the cache; the list is fetched again on the next read of
        /// AllFixturePersonalities.
        /// </summary>
        public void RefreshFixturePersonalityList()
        {
            allFixturePersonalities = null;
        }

        /// <summary>
        /// Fetches when the cache is null or empty, so an empty result from the console is fetched
        /// again on every read. The list is sorted in place with personalitycomparer.
        /// </summary>
        public List<AcwFixturePersonalityInformation> AllFixturePersonalities
        {
            get
            {
                if (allFixturePersonalities == null || allFixturePersonalities.Count == 0)
                {
                    allFixturePersonalities = TitanFixtures.GetAllPersonalities();
                    allFixturePersonalities.Sort(personalitycomparer);
                }

                return allFixturePersonalities;
            }
        }

        /// <summary>
        /// The next read of FixtureModels rebuilds the dictionary from the console.
        /// </summary>
        public void ClearFixtureModelsCache()
        {
            fixtureModels = null;
        }

        /// <summary>
        /// Built once and keyed by ModelId. After a CommunicationException the cache stays null, so
        /// the getter returns null and the next read tries again.
        /// </summary>
        public Dictionary<Int32, AcwFixtureModelInformation> FixtureModels
        {
            get
            {
                if (fixtureModels == null)
                {
                    try
                    {
                        // Two models of the Weltezo manufacturer are left out of the dictionary.
                        // ToDictionary throws on a duplicate ModelId, and only a
                        // CommunicationException is caught here.
                        fixtureModels = TitanFixtures.FixtureModels
                            .Where(type => !(((type.Manufacturer == WeltezoManufacturer && type.Model == PixelMapperLayerModel)
                            || (type.Manufacturer == WeltezoManufacturer && type.Model == SynergyModel )))) 
                            .ToDictionary(typeInfo => typeInfo.ModelId);
                    }
                    catch (CommunicationException exception)
                    {
                        ExceptionManager.LogException(exception, TraceEventType.Error);
                        fixtureModels = null;
                    }
                }

                return fixtureModels;
            }
        }

        /// <summary>
        /// Not cached; returns null after a logged CommunicationException.
        /// </summary>
        public AcwFixtureModelInformation GetFixtureModel(int fixtureModelId)
        {
            try
            {
                return TitanFixtures.GetFixtureModelInfo(fixtureModelId);
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when no fixtures client is held or the call fails.
        /// </summary>
        public string GetFixtureControlName(int controlId)
        {
            try
            {
                if (TitanFixtures != null)
                {
                    return TitanFixtures.GetFixtureControlName(controlId);
                }
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }

            return string.Empty;
        }

        #endregion Titan API Wrappers

        #region Handle API

        /// <summary>
        /// Handles that are not FixtureHandle are ignored. Every fixture handle must have Internal
        /// output, and an input with no fixture handles returns true.
        /// </summary>
        [MenuAction("AreFixturesValidForRepatch")]
        public bool AreFixturesValidForRepatch(IEnumerable<Controllers.Handles.Handle> handles)
        {
            return handles.OfType<FixtureHandle>().All(f => f.Info.DmxAddress.Output == ControlOutputSink.Internal);
        }

        /// <summary>
        /// The handle must be a FixtureHandle, because the direct cast throws otherwise. "Fixture"
        /// is the fallback when no fixture info is found.
        /// </summary>
        public string GetDescription(Titan.Controllers.Handles.Handle handle, bool shortDescription)
        {
            var fixtureHandle = (Titan.Controllers.Handles.Custom.FixtureHandle)handle;

            var fixtureInfo = GetFixtureInfo(fixtureHandle.FixtureId);
            if (fixtureInfo != null)
            {
                return fixtureInfo.GetDisplayLegend(shortDescription);
            }

            return "Fixture";
        }

        /// <summary>
        /// Collects the console ids and the handles to release, deletes the fixtures in one call,
        /// releases each handle, then raises FixtureDeleted. Handles that are not FixtureHandle are
        /// skipped. A fixture with four cells adds one id but five handles: the four cells, then
        /// the fixture itself.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Titan.Controllers.Handles.Handle> handles)
        {
            // The model cache is cleared first so it is rebuilt on the next read of FixtureModels.
            ClearFixtureModelsCache();

            var handlesToRelease = new List<Handles.Custom.FixtureHandle>();

            var fixtureIds = new List<Int32>();

            foreach (Handles.Custom.FixtureHandle handle in handles.OfType<Titan.Controllers.Handles.Custom.FixtureHandle>())
            {
                // The console is sent TitanId, while the cell lookup below uses the keys of the
                // fixture info's Cells.
                fixtureIds.Add(handle.TitanId);

                FixtureStateInfo fixtureInfo = handle.Info;

                if (fixtureInfo != null && fixtureInfo.FixtureInfo.Cells.Count > 0)
                {
                    try
                    {
                        //Need to also delete all of the cell fixtures or we'll end up with them being artificially numbered
                        
                        foreach (FixtureHandle cell in GetFixtureHandles(fixtureInfo.FixtureInfo.Cells.Keys))
                        {
                            handlesToRelease.Add(cell);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failed cell lookup is logged, and the parent handle is still queued.
                        ExceptionManager.LogException(exception, TraceEventType.Error);
                    }
                }

                //Add the actually fixture handle to be released too
                handlesToRelease.Add(handle);
            }

            //Delete the Fixtures
            try
            {
                // Only FaultException is caught, so any other exception from this call exits
                // before any handle is released.
                TitanFixtures.DeleteFixtures(token, fixtureIds);
            }
            catch (FaultException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }

            // Each release has its own try, so one failure does not stop the remaining handles.
            foreach (var handle in handlesToRelease)
            {
                try
                {
                    handleController.ReleaseHandle(token, handle);
                }
                catch (Exception exception)
                {
                    ExceptionManager.LogException(exception, TraceEventType.Error);
                }
            }

            try
            {
                if (FixtureDeleted != null)
                {
                    // The event gets every handle queued above, including any whose release
                    // failed.
                    FixtureDeleted(this, new FixtureHandlesDeletedEventArgs(handlesToRelease));
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        #endregion Handle API
    }
}
