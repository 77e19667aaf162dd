/*
 * Tracks which item handle occupies the current user's connected-handle slot and exposes it
 * through a chain of converted menu parameters. The only stored value is localHandleParameter; the
 * synchronising converter falls back to looking up the slot when nothing is stored, and the
 * handle, type, id and connected-flag parameters are derived from it in turn. Connect and
 * disconnect requests go to the HandleController inside a script transaction, while the stored
 * handle and the connect and disconnect events are updated from the group's claim and release
 * events. Changes of user or world rebuild the slot reference, clear stored state and re-read the
 * slot.
 */
using System;
using System.Diagnostics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Users;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Handles
{
    [MenuProvider("ConnectedHandle", DefaultHandle = "handle")]
    public class ConnectedHandleController : Controller, ITitanController, IDisposable
    {
        public const string SequenceControlSectionGroup = "SequenceControl";

        /// <summary>
        /// Holds the TitanId only when the last connect was automatic; ProcessNewConnectedHandle
        /// compares against it, and every reset, release, world change and user change clears it.
        /// </summary>
        protected int? LastAutoConnectedTitanId;

        private SettingsController settingsController;
        private UserController users;
        private HandleController handles;

        /// <summary>
        /// Middle link of the parameter chain; it is the only parameter whose converter receives
        /// the controller, so it can read and write the stored handle.
        /// </summary>
        private readonly ConvertedActionParameter synchronisedHandleParameter;

        [MenuProperty("Handle", false, default(MenuAPIVisibility))]
        private readonly ConvertedActionParameter connectedHandleParameter;

        [MenuProperty("ConnectedType", false, default(MenuAPIVisibility))]
        private readonly ConvertedActionParameter connectedTypeParameter;

        [MenuProperty("TitanId", false, default(MenuAPIVisibility), TestVisible = true)]
        private readonly ConvertedActionParameter connectedTitanIdParameter;

        [MenuProperty("IsConnected", false, default(MenuAPIVisibility), TestVisible = true)]
        private readonly ConvertedActionParameter isConnectedParameter;

        /// <summary>
        /// Null here means no handle is known, which makes the synchronising converter look the
        /// slot up on the next read.
        /// </summary>
        private readonly MenuProperty<ITitanItemHandle> localHandleParameter = new MenuProperty<ITitanItemHandle>(null);

        public ConnectedHandleController(ITitanSession session, HandleController handles, SettingsController settings, UserController users)
        {
            // Users is assigned first because the slot reference below is built from its current
            // user number.
            Users = users;
            // Must be set before Handles, because the Handles setter subscribes to the group named
            // by this reference.
            ConnectedHandleLocation = ConstructConnectedHandleLocationReference(Users.CurrentUserUserNumber);
            Session = session;
            Handles = handles;
            SettingsController = settings;
            // Runs after Handles is assigned, since the group is looked up through it.
            UpdateConnectedHandleGroupPage();

            // Chain: the connected handle derives from the synchronised one, the type from the
            // connected handle, the id from the synchronised one and the flag from the type, so
            // IsConnected is true whenever any Handle sits in the slot.
            synchronisedHandleParameter = new ConvertedActionParameter(localHandleParameter, synchronisedHandleConverter, this);
            connectedHandleParameter = new ConvertedActionParameter(synchronisedHandleParameter, interfaceHandleConverter, null);
            connectedTypeParameter = new ConvertedActionParameter(connectedHandleParameter, handleTypeConverter, null);
            connectedTitanIdParameter = new ConvertedActionParameter(synchronisedHandleParameter, handleIdConverter, null);
            isConnectedParameter = new ConvertedActionParameter(connectedTypeParameter, isConnectedConverter, null);

            RegisterInterfaces();
        }

        public override string XmlNodeName
        {
            get { return "connectedHandleController"; }
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        public override void Reset()
        {
            base.Reset();
            ConnectedTitanHandle = null;
            LastAutoConnectedTitanId = null;
        }

        [MenuAction("Connect", null, false, default(MenuAPIVisibility))]
        public void ConnectHandle(ITitanItemHandle sourceHandle)
        {
            ConnectHandle(sourceHandle, false);
        }

        public void ConnectHandle(ITitanItemHandle sourceHandle, bool isAutoConnect)
        {
            // Null sources, an already connected handle with the same TitanId, and handles
            // CanConnectToHandle rejects all leave state untouched.
            if (sourceHandle == null)
                return;

            if (ConnectedTitanHandle != null && ConnectedTitanHandle.TitanId == sourceHandle.TitanId)
                return;

            if (!CanConnectToHandle(sourceHandle))
                return;

            // One token covers both the release and the new assignment, so the change runs as a
            // single "Change Connected Handle" transaction.
            AcwTransactionToken token = Session.CreateScriptToken("Change Connected Handle", true);
            DisconnectCurrentHandle(token);
            // A manual connect clears the remembered id, so the later claim reports
            // isAutoConnected false.
            LastAutoConnectedTitanId = isAutoConnect ? sourceHandle.TitanId : (int?)null;
            // The stored handle is not set here; it is picked up when the group raises
            // HandleClaimed for the slot location.
            Handles.CreateNewHandleAssignment(token, sourceHandle, ConnectedHandleLocation.Location, ConnectedHandleLocation.Dimensions);
        }

        protected bool CanConnectToHandle(ITitanItemHandle handle)
        {
            // Master handles of type ABMasterHandle are never accepted, and null gives false.
            return handle != null && !(handle is ABMasterHandle);
        }

        [MenuAction("Disconnect", null, false, default(MenuAPIVisibility))]
        public void DisconnectCurrentHandle()
        {
            DisconnectCurrentHandle(null);
        }

        protected void DisconnectCurrentHandle(AcwTransactionToken token)
        {
            // Creates its own transaction when the caller supplies none.
            token = token ?? Session.CreateScriptToken("Disconnect Handle", true);
            if (ConnectedTitanHandle == null)
            {
                // With no item handle found, the slot is still released by location.
                Handles.ReleaseTitanHandle(token, ConnectedHandleLocation.Location);
                return;
            }
            Handles.ReleaseHandle(token, ConnectedTitanHandle.AsHandle());
        }

        /// <summary>
        /// Raised by the synchronising converter when it finds a handle in the slot while nothing
        /// was stored.
        /// </summary>
        public event EventHandler<ITitanItemHandle> OnFoundHandle;
        /// <summary>
        /// Carries the handle and whether its TitanId matched the last automatic connect.
        /// </summary>
        public event EventHandler<(ITitanItemHandle, bool)> OnConnectedHandle;
        public event EventHandler<ITitanItemHandle> OnDisconnectHandle;

        public HandleReference ConnectedHandleLocation { get; protected set; }

        protected static HandleReference ConstructConnectedHandleLocationReference(AcwUserNumber currentUser)
        {
            // Each user's slot is keyed by the user's primary number, in the SequenceControl
            // group, sized two by one.
            return new HandleReference(SequenceControlSectionGroup, currentUser.Primary, 0, (AcwHandleDimensions)(2, 1));
        }

        public ITitanSession Session { get; set; }

        public SettingsController SettingsController
        {
            get { return settingsController; }
            protected set
            {
                // Re-subscribes to the fader-mode event only when the instance really changes,
                // avoiding a double subscription.
                if (settingsController == value)
                    return;

                if (settingsController != null)
                    settingsController.CueListSecondaryFaderModeChanged -= CueListSecondaryFaderModeChanged;

                settingsController = value;

                if (settingsController != null)
                    settingsController.CueListSecondaryFaderModeChanged += CueListSecondaryFaderModeChanged;
            }
        }

        private void CueListSecondaryFaderModeChanged(object sender, EventArgs<CueListSecondaryFaderMode> e)
        {
            // Only playback handles react: fader info is refreshed and a fader-mode change raised
            // so views re-read the new mode.
            PlaybackHandle playback = ConnectedHandle as PlaybackHandle;
            if (playback != null)
            {
                playback.Info.OnFaderUpdated(AcwClientId.Empty);
                playback.FaderModes.RaiseOnChanged();
            }
        }

        protected UserController Users
        {
            get { return users; }
            set
            {
                // Null is rejected; the same instance again is a no-op.
                if (value == null)
                    throw new ArgumentNullException("Users");

                if (users == value)
                    return;

                DeregisterControllerEvents(users);
                users = value;
                RegisterControllerEvents(users);

                // When a user is already current, the user-changed handler runs at once to move
                // the slot to that user.
                if (Users.CurrentUserId != 0)
                    Users_CurrentUserChanged(this, null);
            }
        }

        protected HandleController Handles
        {
            get { return handles; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Handles");

                if (handles == value)
                    return;

                // An uninitialised controller is refused before any events are moved.
                if (!value.IsInitialised)
                    throw new ArgumentException("HandleController must be initialised");

                DeregisterControllerEvents(handles);
                handles = value;
                RegisterControllerEvents(handles);
            }
        }

        private void DeregisterControllerEvents(HandleController handleController)
        {
            if (handleController == null)
                return;

            handleController.CurrentWorldChanged -= Handles_CurrentWorldChanged;
            // The group is found through the current slot reference, which is why that reference
            // must exist before this runs.
            HandleGroup group = GetConnectedHandleGroup();
            if (group != null)
            {
                group.HandleClaimed -= ConnectedHandleController_HandleClaimed;
                group.HandleReleased -= ConnectedHandleController_HandleReleased;
            }
        }

        private void RegisterControllerEvents(HandleController handleController)
        {
            if (handleController == null)
                return;

            handleController.CurrentWorldChanged += Handles_CurrentWorldChanged;
            HandleGroup group = GetConnectedHandleGroup();
            if (group != null)
            {
                group.HandleClaimed += ConnectedHandleController_HandleClaimed;
                group.HandleReleased += ConnectedHandleController_HandleReleased;
            }
        }

        private void RegisterControllerEvents(UserController userController)
        {
            if (userController == null)
                return;

            userController.CurrentUserChanged += Users_CurrentUserChanged;
        }

        private void DeregisterControllerEvents(UserController userController)
        {
            if (userController == null)
                return;

            userController.CurrentUserChanged -= Users_CurrentUserChanged;
        }

        /// <summary>
        /// Returns null and logs a warning when the group name is not found; callers skip group
        /// work on null.
        /// </summary>
        protected HandleGroup GetConnectedHandleGroup()
        {
            try
            {
                return handles.Group(ConnectedHandleLocation.Group);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                ExceptionManager.LogException(new Exception("ConnectedHandleLocation Handle Group could not be found. Connected handle faders may not claim correctly.", ex), TraceEventType.Warning);
                return null;
            }
        }

        private void ConnectedHandleController_HandleClaimed(object sender, HandleEventArgs e)
        {
            // Exceptions are logged rather than rethrown, so a failure here does not propagate to
            // the group's event raiser.
            try
            {
                if (e.Handle == null)
                    return;

                // Reading ConnectedHandle goes through the converter chain, so with nothing stored
                // it looks up whatever now sits in the slot; an empty slot yields null and nothing
                // is processed.
                AcwHandleLocation? connectedLocation = ConnectedHandle?.Location;
                if (connectedLocation.HasValue && e.Handle.Location == connectedLocation.Value)
                    ProcessNewConnectedHandle(e.Handle as ITitanItemHandle);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void ConnectedHandleController_HandleReleased(object sender, HandleEventArgs e)
        {
            try
            {
                // A release is ignored when no handle is stored.
                if (e.Handle == null || localHandleParameter.Value == null)
                    return;

                if (e.Handle.Location == ConnectedHandleLocation.Location)
                {
                    // The old handle is captured before clearing so the disconnect event can
                    // report it.
                    ITitanItemHandle oldHandle = localHandleParameter.Value;
                    ConnectedTitanHandle = null;
                    LastAutoConnectedTitanId = null;
                    OnDisconnectHandle?.Invoke(this, oldHandle);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void Handles_CurrentWorldChanged(object sender, EventArgs<string> e)
        {
            try
            {
                // Captured before clearing so the refresh can report it as disconnected.
                ITitanItemHandle oldHandle = localHandleParameter.Value;
                ConnectedTitanHandle = null;
                LastAutoConnectedTitanId = null;
                ForceRefreshAndNotifyDisconnect(oldHandle);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void Users_CurrentUserChanged(object sender, EventArgs e)
        {
            try
            {
                // An empty user number maps to user 0, so a slot reference is always built.
                AcwUserNumber userNumber = Users.CurrentUserUserNumber == AcwUserNumber.Empty
                    ? new AcwUserNumber(0)
                    : Users.CurrentUserUserNumber;
                ITitanItemHandle oldHandle = localHandleParameter.Value;
                ConnectedHandleLocation = ConstructConnectedHandleLocationReference(userNumber);
                UpdateConnectedHandleGroupPage();
                ConnectedTitanHandle = null;
                LastAutoConnectedTitanId = null;
                ForceRefreshAndNotifyDisconnect(oldHandle);
                // Re-reading the flag runs the converter chain against the new user's slot; a
                // handle already there is reported as connected.
                if (IsConnected)
                    ProcessNewConnectedHandle(ConnectedTitanHandle);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void UpdateConnectedHandleGroupPage()
        {
            HandleGroup group = GetConnectedHandleGroup();
            if (group == null)
                return;
            // Moves the group to the slot's page and frees any handle held at the slot index.
            group.ChangePage(ConnectedHandleLocation.Page);
            group.ReleaseHeldHandle(ConnectedHandleLocation.Index);
        }

        private void ProcessNewConnectedHandle(ITitanItemHandle handle)
        {
            ConnectedTitanHandle = handle;
            // An int compared with a null int? is false, so after a manual connect this is false;
            // after an automatic connect of id 12, a claim of handle 12 gives true.
            bool isAutoConnected = handle.TitanId == LastAutoConnectedTitanId;
            OnConnectedHandle?.Invoke(this, (handle, isAutoConnected));
        }

        private void ForceRefreshAndNotifyDisconnect(ITitanItemHandle oldConnectedHandle)
        {
            // Called directly with null, the converter looks up the slot, stores any item handle
            // found and raises OnFoundHandle; its return value is not needed.
            synchronisedHandleConverter.Convert(null, synchronisedHandleParameter, this);
            // A disconnect is raised only when the slot turned out empty and something had been
            // connected before.
            if (!IsConnected && oldConnectedHandle != null)
                OnDisconnectHandle?.Invoke(this, oldConnectedHandle);
        }

        public ITitanItemHandle ConnectedTitanHandle
        {
            // Reading may trigger a slot lookup and OnFoundHandle; the setter only writes the
            // stored value.
            get { return (ITitanItemHandle)synchronisedHandleParameter.Value; }
            private set { localHandleParameter.Value = value; }
        }

        public Handle ConnectedHandle
        {
            get { return (Handle)connectedHandleParameter.Value; }
        }

        public ConnectedHandleType ConnectedType
        {
            get { return (ConnectedHandleType)connectedTypeParameter.Value; }
        }

        public int ConnectedTitanId
        {
            // Gives 0 when nothing is connected.
            get { return (int)connectedTitanIdParameter.Value; }
        }

        public bool IsConnected
        {
            get { return (bool)isConnectedParameter.Value; }
        }

        /// <summary>
        /// The converters hold no state; the controller reaches them as the parameter argument.
        /// </summary>
        private static readonly SynchronisedHandleConverter synchronisedHandleConverter = new SynchronisedHandleConverter();
        private static readonly TitanHandleToHandleConverter interfaceHandleConverter = new TitanHandleToHandleConverter();
        private static readonly ConnectedHandleTypeConverter handleTypeConverter = new ConnectedHandleTypeConverter();
        private static readonly ConnectedHandleIdConverter handleIdConverter = new ConnectedHandleIdConverter();
        private static readonly IsConnectedConverter isConnectedConverter = new IsConnectedConverter();

        private class SynchronisedHandleConverter : MenuPropertyConverter<ITitanItemHandle>
        {
            public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                // Non-null values that are not item handles throw, and so does a missing
                // controller parameter.
                if (value != null && !(value is ITitanItemHandle))
                    throw new ArgumentException("Expected ITitanItemHandle", "value");

                ConnectedHandleController controller = parameter as ConnectedHandleController;
                if (controller == null)
                    throw new ArgumentException("Must be passed ConnectedHandleController", "parameter");

                // Only a null input triggers the lookup; a stored handle is returned unchanged.
                if (value == null)
                {
                    Handle handle = controller.Handles.GetHandle(controller.ConnectedHandleLocation.Location);
                    ITitanItemHandle titanHandle = handle as ITitanItemHandle;
                    if (titanHandle != null)
                    {
                        // Caches the found handle so later reads skip the lookup.
                        controller.localHandleParameter.Value = titanHandle;
                        controller.OnFoundHandle?.Invoke(controller, titanHandle);
                        return handle;
                    }
                }
                return value;
            }

            public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                return value;
            }
        }

        private class TitanHandleToHandleConverter : MenuPropertyConverter<Handle>
        {
            public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                // Maps an item handle to its Handle form; null passes through and anything else
                // throws.
                ITitanItemHandle titanHandle = value as ITitanItemHandle;
                if (titanHandle != null)
                    return titanHandle.AsHandle();

                if (value == null)
                    return null;

                throw new ArgumentException("Expected ITitanItemHandle", "value");
            }

            public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                return value as ITitanItemHandle;
            }
        }

        private class ConnectedHandleTypeConverter : MenuPropertyConverter<ConnectedHandleType>
        {
            public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                // Checks run in order and the first match wins; any other Handle is Unknown and a
                // non-handle value throws.
                if (value == null)
                    return ConnectedHandleType.Nothing;
                if (value is ChaseHandle)
                    return ConnectedHandleType.Chase;
                if (value is CueListHandle)
                    return ConnectedHandleType.CueList;
                if (value is MasterHandle)
                    return ConnectedHandleType.SpeedMaster;
                if (value is TimelineHandle)
                    return ConnectedHandleType.Timeline;
                if (value is Handle)
                    return ConnectedHandleType.Unknown;

                throw new ArgumentException("ConnectedHandleTypeConverter expected a Handle", "value");
            }

            public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                throw new NotSupportedException();
            }
        }

        private class IsConnectedConverter : MenuPropertyConverter<bool>
        {
            public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                // Throws on null as well, since null is not a ConnectedHandleType.
                if (!(value is ConnectedHandleType))
                    throw new ArgumentException("Expected ConnectedHandleType", "value");

                // Only Nothing counts as disconnected; Unknown still reports connected.
                return (ConnectedHandleType)value != ConnectedHandleType.Nothing;
            }

            public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                throw new NotSupportedException();
            }
        }

        private class ConnectedHandleIdConverter : MenuPropertyConverter<int>
        {
            public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                ITitanItemHandle titanHandle = value as ITitanItemHandle;
                if (titanHandle != null)
                    return titanHandle.TitanId;

                // Nothing connected gives id 0.
                if (value == null)
                    return 0;

                throw new ArgumentException("Expected ITitanItemHandle", "value");
            }

            public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Nothing is the value IsConnectedConverter treats as disconnected.
        /// </summary>
        public enum ConnectedHandleType
        {
            Nothing = 0,
            Unknown = 1,
            Chase = 2,
            CueList = 3,
            SpeedMaster = 4,
            Timeline = 5,
        }
    }
}
