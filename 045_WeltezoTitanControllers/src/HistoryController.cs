/*
 * Keeps a local stack of restore points alongside the transactions of a remote undo service, and
 * drives undo, redo and jumps to a chosen transaction through that service. A restore point is
 * taken for each programmer change while a session is connected and no undo is in progress. Each
 * point carries the service restore point id, state captured by registered undo controllers and
 * optional custom panel actions. Undo and Redo first ask the service which transaction comes next
 * and replay it under a new script token, then apply the matching local restore point if it
 * belongs to the current playback programmer. Connecting a session fetches the undo client, whose
 * callbacks keep a cached list of restore points, bounded by RestorePointLimit, up to date and
 * raise TransactionsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Menus.Providers;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("History")]
    public class HistoryController : Controller, ITitanController, IDistributedMenuProperties
    {
        /// <summary>
        /// Local history of restore points; the code treats the first enumerated item as the most
        /// recently added one, and removing items triggers undoStack_ItemRemoved.
        /// </summary>
        readonly Undo.HistoryStack undoStack;

        /// <summary>
        /// Set while a restore point is being applied, so that CreateRestorePoint ignores the
        /// programmer changes the undo or redo itself causes.
        /// </summary>
        bool PerformingUndo;

        private ITitanSession session;

        private TitanClientAdaptor<ICueLibrary, INullInterface> cueLibraryClient;

        private TitanClientAdaptor<IUndo, IUndoNotificationsEvents> undoClient;

        /// <summary>
        /// Delegates are created once so the callback handlers can pass the same instance to
        /// BeginInvoke on every notification.
        /// </summary>
        private readonly Action<AcwRestorePoint> AddTransactionAction;
        private readonly Action InvalidateTransactionCacheAction;

        public HistoryController(DistributedPropertiesController distributedProperties)
        {
            undoStack = new HistoryStack();
            // Subscribed before any item can be added, so every removal reaches the service-side
            // cleanup.
            undoStack.ItemRemoved += this.undoStack_ItemRemoved;
            AddTransactionAction = AddTransaction;
            InvalidateTransactionCacheAction = InvalidateTransactionCache;
            RegisterInterfaces();
            // Registering with the distributed properties controller is what lets
            // DisableUndoProgrammer act as a distributed property.
            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        public ProgrammerController Programmers { get; set; }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("History.Controller", this);
            Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties() { }

        [MenuAction("CreateRestorePoint", typeof(StringHandler))]
        public void CreateRestorePoint(string type)
        {
            AcwRestoreType parsed = AcwRestoreType.RestoreTypeProgrammerChange;
            if(!string.IsNullOrEmpty(type))
            {
                // An unknown name makes Enum.Parse throw, and nothing here catches it. A null or
                // empty string falls back to RestoreTypeProgrammerChange.
                parsed = (AcwRestoreType)Enum.Parse(typeof(AcwRestoreType), type);
            }
            CreateRestorePoint(parsed);
        }

        [MenuProperty("DisableUndoProgrammer", false, MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> disableUndoProgrammerProperty = new DistributedProperty<bool>(false);
        public bool DisableUndoProgrammer
        {
            get { return disableUndoProgrammerProperty.Value; }
            set { disableUndoProgrammerProperty.Value = value; }
        }

        /// <summary>
        /// Returns without error when any precondition fails; any exception thrown while building
        /// or storing the restore point is logged and swallowed rather than passed to the caller.
        /// </summary>
        public void CreateRestorePoint(AcwRestoreType type, AcwTransactionToken token = null)
        {
            if (DisableUndoProgrammer)
            {
                /*
                Sometimes we need to not create restore points. For example, we press a cue to make the 
                Cue Info Panel visible for settings. This causes a restore point to be made, so when it's hidden
                and the panel is reverted to default state. This causes a history change (remove panel) to be
                undone.
                */
                return;
            }

            try
            {
                lock (undoLock)
                {
                    // An undo client, a programmer controller and a non-empty programmer id pair
                    // are all required, and nothing is recorded while PerformingUndo is set.
                    if (TitanUndo != null && Programmers != null && !PerformingUndo && Programmers.CurrentProgrammerIds != AcwProgrammerIdPair.Empty)
                    {
                        var data = GetRestorePointData(type, Programmers.CurrentProgrammerIds.PlaybackId, token);
                        if (data == null)
                            return;

                        // When the service returned restore point id 0 for a programmer-change
                        // type and the stack is not empty, the new point is only kept if the next
                        // undo item on the stack has type Programmer; an empty stack always
                        // accepts it.
                        if (data.RestorePointId == 0 && undoStack.Count > 0 && IsProgrammerChange(type))
                        {
                            RestorePointData lastProgAction;
                            if (!undoStack.TryGetNextUndo(out lastProgAction) ||
                                lastProgAction.Type != AcwRestoreType.Programmer)
                            {
                                return;
                            }
                        }

                        undoStack.AddToTop(data);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Attaches an action to the newest transaction the service reports. If the top of the
        /// stack belongs to another transaction, a placeholder with RestorePointId 0 and the
        /// default restore type is pushed first. Because its id is 0, undoing it skips the service
        /// call and removing it deletes nothing on the service. It returns silently when the
        /// restore point list is null or empty, for example while disconnected.
        /// </summary>
        public void AddCustomUndoAction(Action undoAction)
        {
            var availableRestorePoints = GetAvailableRestorePoints();
            var currentTransaction = availableRestorePoints != null ? availableRestorePoints.FirstOrDefault() : null;

            if (currentTransaction == null)
                return;

            lock (undoLock)
            {
                var data = undoStack.FirstOrDefault();

                if (data == null || data.TransactionId != currentTransaction.TransactionId)
                {
                    var newData = new RestorePointData(currentTransaction.TransactionId, 0, default(AcwRestoreType), Programmers.CurrentProgrammerIds.PlaybackId, Programmers.CurrentProgrammerIds.CueId);
                    undoStack.AddToTop(newData);
                    data = newData;
                }

                if (data != null)
                    data.CustomPanelActions.Add(undoAction);
            }
        }

        /// <summary>
        /// True for the listed types only; any other value, including Programmer, returns false, so
        /// it is never subject to the filter in CreateRestorePoint.
        /// </summary>
        private bool IsProgrammerChange(AcwRestoreType type)
        {
            switch (type)
            {
                case AcwRestoreType.EditFaderValue:
                case AcwRestoreType.DefaultProgrammer:
                case AcwRestoreType.DefaultPlayback:
                case AcwRestoreType.NextPlaybackContent:
                case AcwRestoreType.RestoreProgrammer:
                case AcwRestoreType.PreviewProgrammer:
                case AcwRestoreType.NewXFade:
                case AcwRestoreType.ReloadPlayback:
                case AcwRestoreType.ClearProgrammerAndReload:
                case AcwRestoreType.UpdateCue:
                case AcwRestoreType.UpdatePreviewChannels:
                case AcwRestoreType.UpdateProgrammerChannels:
                case AcwRestoreType.ClearSelectiveChannels:
                case AcwRestoreType.RestoreSpecificProgrammer:
                case AcwRestoreType.SubmasterSelect:
                case AcwRestoreType.SubmasterDelete:
                case AcwRestoreType.UpdateCueFromBlindCopy:
                case AcwRestoreType.RestoreTypeProgrammerChange://Encompasses all from here although usually set to below.
                    {

                        return true;

                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Builds a restore point without putting it on the stack. It returns null when the token's
        /// transaction is the same as the top of the stack, so callers must check for null.
        /// Otherwise it asks the service for a restore point and then lets each registered undo
        /// controller capture its own state, keyed by that controller.
        /// </summary>
        public RestorePointData GetRestorePointData(AcwRestoreType type, int programmerId, AcwTransactionToken token = null)
        {
            if (token == null)
            {
                // Outside a script context the token gets a name from the type: for example
                // RestoreTypeProgrammerChange has "RestoreType" stripped to give ProgrammerChange,
                // which goes through PascalCaseToNatural and is prefixed with "Programmer ".
                if(!ActionScript.HasContext)
                    token = Session.CreateScriptToken("Programmer " + StringExtensions.PascalCaseToNatural(type.ToString().Replace("RestoreType", string.Empty)));
                else
                    token = Session.CreateScriptToken();
            }

            var existing = undoStack.FirstOrDefault();
            // Don't take the same restore point twice
            if (existing != null && token.TransactionId == existing.TransactionId)
                return null;

            
            var restorePointId = TitanUndo.CreateRestorePoint(token, Programmers.CurrentProgrammerIds);

            var newItem = new RestorePointData(token.TransactionId, restorePointId, type, programmerId, Programmers.CurrentProgrammerIds.CueId);

            // The captured values are handed back to the same controllers by Undo and Redo, so
            // controllers registered later get no entry in older restore points.
            foreach (var customData in undoControllers)
            {
                newItem.Data[customData] = customData.CreateRestorePoint(type);
            }

            return newItem;
        }

        /// <summary>
        /// Deletes the service restore points of removed items, skipping id 0 and any id that
        /// another item still on the stack refers to. Example: if two items share id 7 and one is
        /// removed, id 7 stays on the service. Reset sets resetting so that clearing the stack
        /// deletes nothing remotely.
        /// </summary>
        private void undoStack_ItemRemoved(IEnumerable<RestorePointData> items)
        {
            if (!resetting)
            {
                TitanUndo.DeleteRestorePoints(
                    items
                        .Where(item =>
                                        item.RestorePointId != 0 &&
                                        !undoStack.Any(i =>
                                                            i.RestorePointId == item.RestorePointId &&
                                                            !Object.Equals(i, item)))
                        .Select(item => item.Acw),
                                Session.ClientId);
            }
        }

        /// <summary>
        /// Undoes the service's next transaction, then makes sure the stack has an item whose
        /// RedoTransactionId points at this undo, so Redo can find it later.
        /// </summary>
        [MenuAction("Undo", "ERROR Panel Undo Trigger - This should not appear in any view", true)]
        public void  Undo()
        {
            lock (undoLock)
            {
                
                var idOfTransactionToUndo = TitanUndo.GetNextUndo(Session.ClientId, Session.CurrentUserId);
                if (idOfTransactionToUndo == null)
                    return;
                
                // Read before the undo runs, so it describes the redo state from before this call.
                var precedingTransactionId = TitanUndo.GetNextRedo(Session.ClientId, Session.CurrentUserId);
                // The undo is recorded under a fresh token, and its transaction id is what later
                // redo lookups match against.
                var scriptToken = Session.CreateScriptToken();

                TitanUndo.Undo(scriptToken, idOfTransactionToUndo.TransactionId);

                RestorePointData restoreTransaction = null;
                // When the previous redo target is on the stack, that item is repointed at the new
                // undo transaction, so a chain of undos keeps a single redo holder.
                if (precedingTransactionId.TargetTransactionId != Guid.Empty)
                {
                    // work out if previous undo was part of a chain - update transaction id
                    restoreTransaction = undoStack.FirstOrDefault(u => u.TransactionId == precedingTransactionId.TargetTransactionId);
                    if(restoreTransaction != null)
                        restoreTransaction.RedoTransactionId = scriptToken.TransactionId;
                }

                if (restoreTransaction == null)
                {
                    // Have to be careful here, in case the undo change was partial restore.
                    var current = undoStack.FirstOrDefault();
                    if (current != null)
                    {
                        // The top being the transaction just undone means a plain undo: a
                        // RestoreSpecificProgrammer point is captured under the same token and
                        // pushed as the redo holder.
                        if (current.TransactionId == idOfTransactionToUndo.TransactionId)
                        {
                            // This is normal undo step where user pressed the undo button.
                            // Insert new undo point to allow for redo
                            restoreTransaction = GetRestorePointData(AcwRestoreType.RestoreSpecificProgrammer, Programmers.CurrentProgrammerIds.PlaybackId, scriptToken);
                            restoreTransaction.RedoTransactionId = scriptToken.TransactionId;
                            undoStack.AddToTop(restoreTransaction);
                        }
                        else if (current.RedoTransactionId != Guid.Empty)
                        {
                            current.RedoTransactionId = scriptToken.TransactionId;
                        }
                    }                    
                }


                // Local state is only restored when the stack has an entry for the undone
                // transaction that belongs to the current playback programmer; otherwise only the
                // service-side undo takes effect.
                var undoRestorePoint = undoStack.FirstOrDefault(u => u.TransactionId == idOfTransactionToUndo.TransactionId);
                if (TitanUndo != null && undoRestorePoint != null)
                {
                    if (undoRestorePoint.ProgrammerId == Programmers.CurrentProgrammerIds.PlaybackId)
                    {
                        Undo(undoRestorePoint, scriptToken);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one restore point. The service restore runs only for ids above 0, and a
        /// CommunicationException there is logged without stopping the controller data and custom
        /// actions. Custom actions are dispatched in reverse order of adding. PerformingUndo is
        /// cleared in finally even if a handler throws.
        /// </summary>
        private void Undo(RestorePointData restorePoint, AcwTransactionToken token)
        {
            PerformingUndo = true;

            try
            {
                if (restorePoint.RestorePointId > 0)
                {
                    try
                    {
                        TitanUndo.Undo(restorePoint.Acw, Session.ClientId);
                    }
                    catch (CommunicationException e)
                    {
                        // The log entry includes a dump of every stack item's id, type and
                        // programmer, to help diagnose why the service rejected the restore.
                        ExceptionManager.LogException(new ObvolinExpertPanelException("Error performing Undo", e){ Data ={{ "RestorePointId", restorePoint.RestorePointId }, { "StackState", string.Join("\n",undoStack.Select(i => string.Format("Item RestorePointId {0} Type {1} ProgrammerId {2}", i.RestorePointId, i.Type, i.ProgrammerId)).ToArray())}}}, System.Diagnostics.TraceEventType.Error);
                    }
                }

                foreach (var hdlr in restorePoint.Data)
                {
                    hdlr.Key.Undo(hdlr.Value);
                }

                foreach (var action in restorePoint.CustomPanelActions.AsEnumerable().Reverse())
                {
                    BeginInvoke(action);
                }

                if (UndoFired != null)
                    UndoFired(this, EventArgs.Empty);
            }
            finally
            {
                PerformingUndo = false;
            }
        }

        public event EventHandler UndoFired;

        /// <summary>
        /// Redo is carried out by undoing the transaction that the earlier undo recorded under its
        /// script token. The local item whose RedoTransactionId matches is then replayed through
        /// the Redo handlers, with the same programmer check and PerformingUndo guard as Undo.
        /// </summary>
        [MenuAction("Redo", "ERROR Panel Redo Trigger - This should not appear in any view", true)]
        public void Redo()
        {
            lock (undoLock)
            {
                // Get the orever transaction under an undo chain, then get the transaction for that
                var id = TitanUndo.GetNextRedo(Session.ClientId, Session.CurrentUserId);
                // An empty RedoTransactionId means the service has nothing to redo, and the call
                // does nothing.
                if (id.RedoTransactionId != Guid.Empty)
                {
                    var scriptToken = Session.CreateScriptToken();
                    TitanUndo.Undo(scriptToken, id.RedoTransactionId);

                    var redoItem = undoStack.FirstOrDefault(u => u.RedoTransactionId == id.RedoTransactionId);
                    if (TitanUndo != null && redoItem != null)
                    {
                        if (redoItem.ProgrammerId == Programmers.CurrentProgrammerIds.PlaybackId)
                        {
                            PerformingUndo = true;

                            try
                            {
                                if (redoItem.RestorePointId > 0)
                                {
                                    try
                                    {
                                        TitanUndo.Redo(redoItem.Acw, Session.ClientId);
                                    }
                                    catch (CommunicationException e)
                                    {
                                        ExceptionManager.LogException(new ObvolinExpertPanelException("Error performing Redo", e) { Data = { { "RestorePointId", redoItem.RestorePointId }, { "StackState", string.Join("\n", undoStack.Select(i => string.Format("Item RestorePointId {0} Type {1} ProgrammerId {2}", i.RestorePointId, i.Type, i.ProgrammerId)).ToArray()) } } }, System.Diagnostics.TraceEventType.Error);
                                    }
                                }

                                foreach (var hdlr in redoItem.Data)
                                {
                                    hdlr.Key.Redo(hdlr.Value);
                                }

                                foreach (var action in redoItem.CustomPanelActions.AsEnumerable().Reverse())
                                {
                                    BeginInvoke(action);
                                }

                                if (RedoFired != null)
                                    RedoFired(this, EventArgs.Empty);

                            }
                            finally
                            {
                                PerformingUndo = false;
                            }
                        }
                    }
                }
            }
        }

        public event EventHandler RedoFired;

        /// <summary>
        /// Moves the connect and disconnect handlers from the old session to the new one, so
        /// setting the same session twice does not subscribe twice. The value is then passed to
        /// every child controller that implements ITitanController.
        /// </summary>
        public ITitanSession Session
        {
            get { return session; }
            set 
            {
                if(session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                session = value;

                if(session != null)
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
        /// Reassigning the same adaptor is ignored; otherwise the callback handlers move from the
        /// old adaptor to the new one.
        /// </summary>
        public TitanClientAdaptor<IUndo, IUndoNotificationsEvents> UndoClient
        {
            get { return undoClient; }
            set
            {
                if (!ReferenceEquals(undoClient, value))
                {
                    if (undoClient != null)
                    {
                        undoClient.CallbackEvents.TransactionAdded -= CallbackEvents_TransactionAdded;
                        undoClient.CallbackEvents.TransactionsChanged -= CallbackEvents_TransactionsChanged;
                    }

                    undoClient = value;

                    if (undoClient != null)
                    {
                        undoClient.CallbackEvents.TransactionAdded += CallbackEvents_TransactionAdded;
                        undoClient.CallbackEvents.TransactionsChanged += CallbackEvents_TransactionsChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Null until a session connects and again after it disconnects. Undo, Redo,
        /// GotoTransaction and GetRestorePointData use it directly, so they need a connected
        /// session.
        /// </summary>
        public virtual IUndo TitanUndo
        {
            get
            {
                return undoClient != null ? undoClient.Client : null;
            }
        }

        public virtual ICueLibrary TitanCueLibrary
        {
            get
            {
                return cueLibraryClient != null ? cueLibraryClient.Client : null;
            }
        }

        /// <summary>
        /// Fetches both clients on connect. Assigning through UndoClient hooks the transaction
        /// callbacks, and the registration callback applies the current subscriber count to the new
        /// client.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            UndoClient = Session.GetClient<IUndo, IUndoNotificationsEvents>(
                (IUndo client) => {
                    UpdateNotificationRegistration(client);
                },
                (IUndo client) => client.UnRegisterForNotifications(Session.ClientId));

            cueLibraryClient = Session.GetClient<ICueLibrary>();
        }

        /// <summary>
        /// Subscribers are kept in a set, so registering the same object twice counts once and a
        /// single deregistration removes it.
        /// </summary>
        public void RegisterForTransactionNotifications(object client)
        {
            lock (notificationSubscribers)
            {
                notificationSubscribers.Add(client);
            }

            UpdateNotificationRegistration(TitanUndo);
        }

        public void DeRegisterForTransactionNotifications(object client)
        {
            lock (notificationSubscribers)
            {
                notificationSubscribers.Remove(client);
            }

            UpdateNotificationRegistration(TitanUndo);
        }

        /// <summary>
        /// The service is registered for notifications while at least one subscriber exists and
        /// unregistered otherwise. The client is only touched while connected, so a null TitanUndo
        /// is tolerated when disconnected. The cache is always dropped, so the next read fetches a
        /// fresh list.
        /// </summary>
        private void UpdateNotificationRegistration(IUndo client)
        {
            if(Session.IsConnected)
            {
                if (notificationSubscribers.Count > 0)
                {
                    client.RegisterForNotifications(Session.ClientId);
                }
                else
                {
                    client.UnRegisterForNotifications(Session.ClientId);
                }
            }
            InvalidateTransactionCache();
        }

        /// <summary>
        /// Service callbacks are passed on through BeginInvoke instead of touching the cache
        /// directly.
        /// </summary>
        private void CallbackEvents_TransactionAdded(object sender, TransactionAddedEventArgs e)
        {
            BeginInvoke(AddTransactionAction, e.Info);
        }

        private void CallbackEvents_TransactionsChanged(object sender, EventArgs e)
        {
            BeginInvoke(InvalidateTransactionCacheAction);
        }

        /// <summary>
        /// Only prepends to an existing cache; a null cache is refetched on the next read anyway.
        /// The trim runs while Count is at least the limit, so a full cache of 100 grows to 101 and
        /// is cut back to 99. The event is raised after the lock is released.
        /// </summary>
        private void AddTransaction(AcwRestorePoint info)
        {
            lock (restorePointListLock)
            {
                if (restorePoints != null)
                {
                    restorePoints.AddFirst(info);
                    while (restorePoints.Count >= RestorePointLimit)
                        restorePoints.RemoveLast();
                }
            }
            OnTransactionsChanged();
        }

        private void InvalidateTransactionCache()
        {
            lock (restorePointListLock)
            {
                restorePoints = null;
            }
            OnTransactionsChanged();
        }

        private void OnTransactionsChanged()
        {
            if (TransactionsChanged != null)
                TransactionsChanged(this, EventArgs.Empty);
        }

        public event EventHandler TransactionsChanged;

        /// <summary>
        /// Clears the client fields directly rather than through UndoClient, so TitanUndo and
        /// TitanCueLibrary return null until the next connect.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            undoClient = null;
            cueLibraryClient = null;
        }

        public override string XmlNodeName { get { return "undo"; } }

        /// <summary>
        /// Guards the stack changes made by CreateRestorePoint, AddCustomUndoAction, Undo and Redo;
        /// GetRestorePointData reads the stack without taking it itself.
        /// </summary>
        private object undoLock = new object();

        bool resetting;

        /// <summary>
        /// The flag is set around the clear so undoStack_ItemRemoved leaves service restore points
        /// alone, and finally resets it even if clearing throws.
        /// </summary>
        public override void Reset()
        {
            resetting = true;
            try
            {
                undoStack.Clear();
                base.Reset();
            }
            finally
            {
                resetting = false;
            }
        }

        /// <summary>
        /// Registering the same controller again is ignored, so it captures state only once per
        /// restore point.
        /// </summary>
        public void RegisterUndoController(Undo.IUndoController controller)
        {
            if (!undoControllers.Contains(controller))
            {
                undoControllers.Add(controller);
            }
        }

        private readonly HashSet<object> notificationSubscribers = new HashSet<object>();
        private readonly List<Undo.IUndoController> undoControllers = new List<Undo.IUndoController>();

        /// <summary>
        /// Cached newest-first list of service restore points; null means it must be fetched again,
        /// and it is only guarded by restorePointListLock.
        /// </summary>
        private LinkedList<AcwRestorePoint> restorePoints;
        private readonly object restorePointListLock = new object();
        private const int RestorePointLimit = 100;

        /// <summary>
        /// Returns null while disconnected or after a CommunicationException. The fetched list is
        /// only cached while notification subscribers exist, since that is when the service
        /// registration keeps it current, and only if no point in it has been undone. Otherwise the
        /// raw result is returned and the next call fetches again. Cached results are copied with
        /// ToList so callers can enumerate them outside the lock.
        /// </summary>
        public virtual IEnumerable<AcwRestorePoint> GetAvailableRestorePoints()
        {
            lock (restorePointListLock)
            {
                if (Session.IsConnected)
                {
                    if (restorePoints == null)
                    {
                        try
                        {
                            var result = TitanUndo.GetAvailableRestorePoints(RestorePointLimit);

                            if (notificationSubscribers.Count > 0)
                            {
                                if (!result.Any(r => r.HasBeenUndone))
                                {
                                    restorePoints = new LinkedList<AcwRestorePoint>(result);
                                    return restorePoints.ToList();
                                }
                            }

                            return result;
                        }
                        catch (CommunicationException ex)
                        {
                            ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                            return null;
                        }
                    }
                    else
                    {
                        return restorePoints.ToList();
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Moves to the given transaction by comparing sequence ids. If the target is newer than
        /// the next undo, or there is nothing to undo, it redoes while the next redo's target
        /// sequence is at or below the target's. Otherwise it undoes while the next undo is newer
        /// than the target. Example: next undo at 10 and target at 7 undoes until the next undo's
        /// sequence is 7 or less. With redo targets 11, 12 and 13 and target 12, it performs two
        /// redos and then stops.
        /// </summary>
        [MenuAction("GotoTransaction", "Goto Transaction", false)]
        public void GotoTransaction(Guid id)
        {
            var goToTransaction = TitanUndo.GetAvailableRestorePoints(RestorePointLimit).FirstOrDefault(t => t.TransactionId == id);
            if (goToTransaction != null)
            {
                var lastUndo = TitanUndo.GetNextUndo(Session.ClientId, Session.CurrentUserId);
                if (lastUndo == null || goToTransaction.SequenceId > lastUndo.SequenceId)
                {
                    var nextRedo = TitanUndo.GetNextRedo(Session.ClientId, Session.CurrentUserId);
                    while (nextRedo != null)
                    {
                        // A redo with no target transaction, or with one past the goal, ends the
                        // walk.
                        if(nextRedo.TargetTransaction != null && goToTransaction.SequenceId >= nextRedo.TargetTransaction.SequenceId)
                        {
                            Redo();
                            nextRedo = TitanUndo.GetNextRedo(Session.ClientId, Session.CurrentUserId);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    while (lastUndo != null && goToTransaction.SequenceId < lastUndo.SequenceId)
                    {
                        Undo();
                        lastUndo = TitanUndo.GetNextUndo(Session.ClientId, Session.CurrentUserId);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the session; the token's lifetime belongs to the caller.
        /// </summary>
        [MenuAction("CreateThreadToken", "FIXME Group Operation", false)]
        public AutoThreadTraceToken CreateThreadToken(string description)
        {
            return Session.CreateThreadToken(description);
        }

        /// <summary>
        /// Returns the same provider that RegisterInterfaces registered this controller with.
        /// </summary>
        public ActionProvider GetActionProvider()
        {
            return Provider;
        }
    }
}
