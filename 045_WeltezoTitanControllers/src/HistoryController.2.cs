/*
 * Keeps a local stack of restore-point records alongside the server undo service reached through
 * the session, so that each server undo or redo is paired with restoring local programmer state,
 * registered undo controllers and custom panel actions. CreateRestorePoint and AddCustomUndoAction
 * push records. Undo and Redo ask the server for the next transaction, replay it under a fresh
 * script token, then look up the matching local record and restore its parts. One lock serialises
 * stack work, and a flag stops new restore points from being recorded while a replay runs.
 * Connecting the session attaches the undo client and its callbacks, which keep a capped cache of
 * server restore points current while subscribers exist.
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

namespace Weltezo.Titan.Controllers
{
	[MenuProvider("History")]
	public class HistoryController : Controller, ITitanController, IDistributedMenuProperties
	{
		/// <summary>
		/// Local records; FirstOrDefault is read as the newest record throughout. Removing records
		/// triggers undoStack_ItemRemoved, which may delete the matching server restore point.
		/// </summary>
		private readonly HistoryStack undoStack;
		private readonly object undoLock = new object();
		/// <summary>
		/// Set only while a local undo or redo is replaying, so CreateRestorePoint does not record
		/// the replay's own changes as new history.
		/// </summary>
		private bool PerformingUndo = false;

		public event EventHandler UndoFired;
		public event EventHandler RedoFired;

		[MenuProperty("DisableUndoProgrammer", false)]
		private readonly DistributedProperty<bool> disableUndoProgrammerProperty = new DistributedProperty<bool>(false);

		private ITitanSession session;
		private TitanClientAdaptor<ICueLibrary, INullInterface> cueLibraryClient;
		private HashSet<object> notificationSubscribers = new HashSet<object>();
		private TitanClientAdaptor<IUndo, IUndoNotificationsEvents> undoClient;
		private List<IUndoController> undoControllers = new List<IUndoController>();
		/// <summary>
		/// True only inside Reset, so clearing the stack does not delete server restore points.
		/// </summary>
		bool resetting = false;

		/// <summary>
		/// Cache of server restore points, newest first; null means it is invalid and must be
		/// refetched.
		/// </summary>
		LinkedList<Weltezo.Acw.Titan.AcwRestorePoint> restorePoints = null;
		object restorePointListLock = new object();
		/// <summary>
		/// Built once in the constructor so server callbacks can be marshalled through BeginInvoke
		/// without allocating a delegate per event.
		/// </summary>
		private readonly Action<AcwRestorePoint> AddTransactionAction;
		private readonly Action InvalidateTransactionCacheAction;

		public HistoryController (DistributedPropertiesController distributedProperties)
		{
			undoStack = new HistoryStack();
			undoStack.ItemRemoved += undoStack_ItemRemoved;
			AddTransactionAction = AddTransaction;
			InvalidateTransactionCacheAction = InvalidateTransactionCache;
			RegisterInterfaces();
			distributedProperties.RegisterDistributedPropertiesClient(this);
		}

		public ProgrammerController Programmers { get; set; }

		public override void RegisterInterfaces ()
		{
			Provider.RegisterProperty ("History.Controller", this);
			Provider.RegisterProvider (this);
		}

		protected override void RefreshProperties ()
		{
		}

		[MenuAction ("CreateRestorePoint", typeof (StringHandler))]
		public void CreateRestorePoint (string type)
		{
			// A null or empty type falls back to MainProgrammer; a name that is not an
			// AcwRestoreType member makes Enum.Parse throw.
			AcwRestoreType parsedType = AcwRestoreType.MainProgrammer;
			if (!string.IsNullOrEmpty (type))
			{
				parsedType = (AcwRestoreType)Enum.Parse (typeof(AcwRestoreType), type);
			}

			CreateRestorePoint (parsedType);
		}

		public bool DisableUndoProgrammer
		{
			get
			{
				return disableUndoProgrammerProperty.Value;
			}
			set
			{
				disableUndoProgrammerProperty.Value = value;
			}
		}

		public void CreateRestorePoint(AcwRestoreType type, AcwTransactionToken token = null)
		{
			// When undo is disabled no record is made at all, so later undos skip this change
			// locally.
			if (DisableUndoProgrammer)
			{
				return;
			}

			try
			{
				lock(undoLock)
				{
					if (TitanUndo != null && !PerformingUndo)
					{
						var restorePoint = GetRestorePointData (type, Programmers.CurrentProgrammerIds.PlaybackId, token);
						if (restorePoint == null) {
							//No changes
							return;
						}

						// A record is pushed when it has a server restore point, when the stack is
						// empty, or when the type is not a programmer change. A programmer change
						// with RestorePointId 0 is kept only if the next undo is a
						// PlaybackProgrammer record; for example a ProgrammerClearAll with id 0
						// above a MainProgrammer record is dropped.
						if (restorePoint.RestorePointId != 0 || undoStack.Count == 0 || !IsProgrammerChange(type))
						{
							undoStack.AddToTop (restorePoint);
						} else {
							RestorePointData next;
							if (undoStack.TryGetNextUndo(out next) && next.Type == AcwRestoreType.PlaybackProgrammer) {
								undoStack.AddToTop (restorePoint);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Failures are logged and swallowed, so a failed snapshot never interrupts the
				// action that asked for it.
				Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
		}

		public void AddCustomUndoAction(Action undoAction)
		{
			// Attaches to the newest server transaction; a null list (disconnected or a
			// communication failure) or an empty one means the action is not stored.
			var transaction = (GetAvailableRestorePoints() ?? Enumerable.Empty<AcwRestorePoint>()).FirstOrDefault();
			if (transaction == null) {
				return;
			}

			RestorePointData top;
			lock (undoLock)
			{
				top = undoStack.FirstOrDefault();
				// If the top record is for another transaction, a placeholder with RestorePointId
				// 0 and the default type is pushed so the action has a record to live on.
				if (top == null || top.TransactionId != transaction.TransactionId) {
					var bottom = new Weltezo.Titan.Controllers.Undo.RestorePointData(transaction.TransactionId, 0,
						default(AcwRestoreType), Programmers.CurrentProgrammerIds.PlaybackId,
						Programmers.CurrentProgrammerIds.CueId);
					undoStack.AddToTop (bottom);
					top = bottom;
				}
				if (top != null) {
					// Actions are later queued in reverse order of adding on both Undo and Redo.
					top.CustomPanelActions.Add (undoAction);
				}
			}
		}

		private bool IsProgrammerChange (AcwRestoreType type)
		{
			// SetPlayback counts as a programmer change here, alongside the clear, reset and
			// filter types.
			switch(type)
			{
			case AcwRestoreType.ProgrammerClearAll:
			case AcwRestoreType.ProgrammerClearContent:
			case AcwRestoreType.ProgrammerClearFX:
			case AcwRestoreType.ProgrammerClearParameter:
			case AcwRestoreType.ProgrammerClearColor:
			case AcwRestoreType.ProgrammerClearMaster:
			case AcwRestoreType.ProgrammerClearSelective:
			case AcwRestoreType.ProgrammerReset:
			case AcwRestoreType.ProgrammerResetFixture:
			case AcwRestoreType.ProgrammerResetMasters:
			case AcwRestoreType.MainProgrammer:
			case AcwRestoreType.ProgrammerDump:
			case AcwRestoreType.ProgrammerNoColor:
			case AcwRestoreType.ProgrammerNoFX:
			case AcwRestoreType.ProgrammerNoPosition:
			case AcwRestoreType.ProgrammerPosOnly:
			case AcwRestoreType.ProgrammerNoUserAttrib:
			case AcwRestoreType.SetPlayback:
				return true;
			}
			return false;
		}

		public RestorePointData GetRestorePointData(AcwRestoreType type, int programmerId, AcwTransactionToken token = null)
		{
			if (token == null) {
				if (!ActionScript.HasContext) {
					// Outside a script context the token gets a description made from the enum
					// name converted from Pascal case; inside one the description is null.
					token = Session.CreateScriptToken ("Programmer " + type.ToString ().Replace ("RestoreType", string.Empty).PascalCaseToNatural ());
				} else {
					token = Session.CreateScriptToken (null);
				}
			}

			var top = undoStack.FirstOrDefault();
			// Returning null when the token's transaction already heads the stack keeps one record
			// per transaction; callers treat null as no change.
			if (top != null && token.TransactionId == top.TransactionId) {
				return null;
			}

			var restorePoint = TitanUndo.CreateRestorePoint (token, Programmers.CurrentProgrammerIds);
			var data = new RestorePointData (token.TransactionId, restorePoint, type, programmerId, Programmers.CurrentProgrammerIds.CueId);
			// Each registered controller stores its own snapshot keyed by itself, and Undo and
			// Redo later hand the snapshot back to the same controller.
			foreach(IUndoController controller in undoControllers) 
			{
				data.Data[controller] = controller.CreateRestorePoint (type);
			}

			return data;
		}

		private void undoStack_ItemRemoved(IEnumerable<RestorePointData> items)
		{
			if (!resetting) {
				foreach (var item in items) {
					// Only records with a server restore point matter, and the server copy is
					// deleted only when no other remaining record has the same RestorePointId.
					if (item.RestorePointId != 0) {
						if (!undoStack.Any (i =>
							i.RestorePointId == item.RestorePointId && !object.Equals (i, item))) {
							TitanUndo.DeleteRestorePoint (item.RestorePointId, item.TransactionId,
								Session.ClientId);
						}
					}
				}
			}
		}

		[MenuAction ("Undo", "ERROR Panel Undo Trigger - This should not appear in any view", true)]
		public void Undo ()
		{
			lock(undoLock)
			{
				// The server picks the next transaction per client and user; null means nothing to
				// undo.
				AcwRestorePoint idOfTransactionToUndo = TitanUndo.GetNextUndo (Session.ClientId, Session.CurrentUserId);
				if (idOfTransactionToUndo == null) {
					return;
				}

				// Read before the undo runs, so its target still names the transaction this undo
				// will supersede.
				var nextRedo = TitanUndo.GetNextRedo (Session.ClientId, Session.CurrentUserId);

				AcwTransactionToken undoToken = Session.CreateScriptToken (null);
				TitanUndo.Undo (undoToken, idOfTransactionToUndo.TransactionId);
				RestorePointData supersededTransaction = null;
				// If the pending redo's target is on the local stack, it is relinked to this
				// undo's token so Redo can find it by RedoTransactionId.
				if (nextRedo.TargetTransactionId != Guid.Empty)
				{
					supersededTransaction = undoStack.FirstOrDefault(u => u.TransactionId == nextRedo.TargetTransactionId);
					if (supersededTransaction != null)
					{
						supersededTransaction.RedoTransactionId = undoToken.TransactionId;
					}
				}
				if(supersededTransaction == null)
				{
					RestorePointData restorePointData = undoStack.FirstOrDefault();
					if (restorePointData != null)
					{
						// When the transaction being undone heads the stack, a SetPlayback record
						// tied to the undo token is pushed so the undo itself can be redone.
						if (restorePointData.TransactionId == idOfTransactionToUndo.TransactionId)
						{
							supersededTransaction = GetRestorePointData(AcwRestoreType.SetPlayback,
								Programmers.CurrentProgrammerIds.PlaybackId, undoToken);
							supersededTransaction.RedoTransactionId = undoToken.TransactionId;
							undoStack.AddToTop(supersededTransaction);
						}
						else if (restorePointData.RedoTransactionId != Guid.Empty)
						{
							// Otherwise an existing redo link on the top record is moved onto this
							// newer undo.
							restorePointData.RedoTransactionId = undoToken.TransactionId;
						}
					}
				}

				RestorePointData restorePoint = undoStack.FirstOrDefault(u => u.TransactionId == idOfTransactionToUndo.TransactionId);
				// Local state is restored only if a record exists and it belongs to the current
				// playback programmer; the server undo above has already run either way.
				if (TitanUndo != null && restorePoint != null &&
				    restorePoint.ProgrammerId == Programmers.CurrentProgrammerIds.PlaybackId) {
					Undo(restorePoint, undoToken);
				}
			}
		}

		private void Undo(RestorePointData restorePoint, AcwTransactionToken token)
		{
			PerformingUndo = true;
			try {

				// RestorePointId 0 marks a record with no server restore point, so only controller
				// data and custom actions are replayed.
				if (restorePoint.RestorePointId > 0) {
					try {
						TitanUndo.Undo (restorePoint.Acw, Session.ClientId);
					} catch (CommunicationException ex) {
						// Communication failures are logged with a dump of the stack and do not
						// stop the local restore that follows.
						var expertPanelEx = new ObvolinExpertPanelException ("Error performing Undo", ex);
						expertPanelEx.Data ["RestorePointId"] = restorePoint.Acw.RestorePointId;
						expertPanelEx.Data ["StackState"] = string.Join ("\n", undoStack.Select (i =>
							string.Format ("Item RestorePointId {0} Type {1} ProgrammerId {2}", i.RestorePointId,
								i.Type, i.ProgrammerId)).ToArray ());
						ExceptionManager.LogException (expertPanelEx, System.Diagnostics.TraceEventType.Error);
					}
				}

				foreach (KeyValuePair<IUndoController, IUndoData> kvp in restorePoint.Data) {
					kvp.Key.Undo (kvp.Value);
				}
				foreach (Action action in restorePoint.CustomPanelActions.Reverse()) {
					// Custom actions are queued through BeginInvoke, so they run after this method
					// returns rather than inside the lock.
					BeginInvoke (action);
				}

				if (UndoFired != null) {
					UndoFired(this, EventArgs.Empty);
				}

			} finally {
				// Cleared in finally so a throwing controller cannot leave CreateRestorePoint
				// disabled.
				PerformingUndo = false;
			}
		}

		[MenuAction ("Redo", "ERROR Panel Redo Trigger - This should not appear in any view", true)]
		public void Redo ()
		{
			lock(undoLock)
			{
				AcwRedoIdPair id = TitanUndo.GetNextRedo (Session.ClientId, Session.CurrentUserId);
				// Guid.Empty means the server has nothing to redo.
				if (id.RedoTransactionId == Guid.Empty) {
					return;
				}

				AcwTransactionToken redoToken = Session.CreateScriptToken (null);
				TitanUndo.Undo (redoToken, id.RedoTransactionId);

				// Found through the RedoTransactionId link set by Undo; with no link, only the
				// server side is redone.
				RestorePointData restorePoint = undoStack.FirstOrDefault(u => u.RedoTransactionId == id.RedoTransactionId);
				if (TitanUndo != null && restorePoint != null &&
				    restorePoint.ProgrammerId == Programmers.CurrentProgrammerIds.PlaybackId) {

					PerformingUndo = true;
					try {
						if (restorePoint.RestorePointId > 0) {
							try
							{
								TitanUndo.Redo (restorePoint.Acw, Session.ClientId);
							}
							catch (CommunicationException ex) {
								var expertPanelEx = new ObvolinExpertPanelException ("Error performing Redo", ex);
								expertPanelEx.Data ["RestorePointId"] = restorePoint.Acw.RestorePointId;
								expertPanelEx.Data ["StackState"] = string.Join ("\n", undoStack.Select (i =>
									string.Format ("Item RestorePointId {0} Type {1} ProgrammerId {2}", i.RestorePointId,
										i.Type, i.ProgrammerId)).ToArray ());
								ExceptionManager.LogException (expertPanelEx, System.Diagnostics.TraceEventType.Error);
							}
						}

						foreach (KeyValuePair<IUndoController, IUndoData> kvp in restorePoint.Data) {
							kvp.Key.Redo (kvp.Value);
						}
						foreach (Action action in restorePoint.CustomPanelActions.Reverse()) {
							BeginInvoke (action);
						}

						if (RedoFired != null) {
							RedoFired (this, EventArgs.Empty);
						}
					} finally {
						PerformingUndo = false;
					}
				}
			}
		}

		#region ITitanController implementation

		public ITitanSession Session
		{
			get
			{
				return session;
			}
			set
			{
				// Handlers move from the old session to the new one, and child controllers that
				// are Titan controllers receive the same session.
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
				foreach (var child in childControllers)
				{
					var titanController = child as ITitanController;
					if (titanController != null)
					{
						titanController.Session = value;
					}
				}
			}
		}

		public TitanClientAdaptor<IUndo, IUndoNotificationsEvents> UndoClient
		{
			get
			{
				return undoClient;
			}
			set
			{
				// Subscriptions change only when the adaptor differs, so assigning the same
				// adaptor twice does not double-subscribe.
				if (undoClient != value)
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

		public virtual IUndo TitanUndo
		{
			get
			{
				if (undoClient != null)
				{
					return undoClient.Client;
				}
				return null;
			}
		}

		public virtual ICueLibrary TitanCueLibrary
		{
			get
			{
				if (cueLibraryClient != null)
				{
					return cueLibraryClient.Client;
				}
				return null;
			}
		}

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			// The first callback reapplies notification registration to a client; the second
			// unregisters this client id.
			UndoClient = Session.GetClient<IUndo, IUndoNotificationsEvents>(client => UpdateNotificationRegistration(client), client => client.UnRegisterForNotifications(Session.ClientId));
			cueLibraryClient = Session.GetClient<ICueLibrary>();
		}

		public void RegisterForTransactionNotifications(object client)
		{
			lock(notificationSubscribers)
			{
				notificationSubscribers.Add(client);
			}
			// Registration is recomputed after every change, which also invalidates the cache.
			UpdateNotificationRegistration (TitanUndo);
		}

		public void DeRegisterForTransactionNotifications(object client)
		{
			lock (notificationSubscribers)
			{
				notificationSubscribers.Remove(client);
			}
			UpdateNotificationRegistration(TitanUndo);
		}

		private void UpdateNotificationRegistration(IUndo client)
		{
			if (Session.IsConnected)
			{
				// The server sends notifications only while at least one subscriber exists; with
				// none, the controller unregisters.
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

		private void CallbackEvents_TransactionAdded(object sender, TransactionAddedEventArgs e)
		{
			// Server callbacks are marshalled through BeginInvoke onto the controller before
			// touching the cache.
			BeginInvoke(AddTransactionAction, e.Info);
		}

		private void CallbackEvents_TransactionsChanged(object sender, EventArgs e)
		{
			BeginInvoke(InvalidateTransactionCacheAction);
		}

		private void AddTransaction(Weltezo.Acw.Titan.AcwRestorePoint info)
		{
			lock (restorePointListLock)
			{
				if (restorePoints != null)
				{
					restorePoints.AddFirst(info);
					// Trimming while the count is at least 100 keeps at most 99 items: adding a
					// 100th drops the oldest.
					while (restorePoints.Count >= 100)
					{
						restorePoints.RemoveLast();
					}
				}
			}
			// Raised even when no cache exists, so listeners refetch on demand.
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
			{
				TransactionsChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler TransactionsChanged;

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			// Fields are cleared directly, so TitanUndo and TitanCueLibrary return null until the
			// next connect.
			undoClient = null;
			cueLibraryClient = null;
		}

		#endregion

		public override string XmlNodeName
		{
			get
			{
				return "undo";
			}
		}

		public override void  Reset()
		{
			// Set before Clear so the resulting ItemRemoved does not delete server restore points;
			// finally clears it even if base.Reset throws.
			resetting = true;
			try {
				undoStack.Clear ();
				base.Reset ();
			}
			finally {
				resetting = false;
			}
		}

		public void RegisterUndoController(IUndoController controller)
		{
			// Duplicate registrations are ignored, so each controller snapshots once per restore
			// point.
			if (!undoControllers.Contains(controller))
			{
				undoControllers.Add(controller);
			}
		}

		/// <summary>
		/// Returns null when disconnected or after a logged communication failure. Fetches up to
		/// 100 server restore points; the list is cached only while subscribers exist, since
		/// notifications keep it current, and only if none has been undone. Callers receive a copy
		/// rather than the cache itself.
		/// </summary>
		public IEnumerable<AcwRestorePoint> GetAvailableRestorePoints()
		{
			lock(restorePointListLock)
			{
				if (Session.IsConnected)
				{
					if (restorePoints == null)
					{
						try
						{
							var transactions = TitanUndo.GetAvailableRestorePoints(100);
							//As long as we have some registered subscribers, we can keep this
							//list up to date. If we have no registered subscribers, we must
							//always get the transaction list on demand.
							if(notificationSubscribers.Count > 0)
							{
								//Don't enable cache if there are items already undone.
								if(!transactions.Any(r => r.HasBeenUndone))
								{
									restorePoints = new LinkedList<AcwRestorePoint>(transactions);
									return restorePoints.ToList();
								}
							}
							return transactions;
						}
						catch (CommunicationException ex)
						{
							Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
						}
					}
					else
					{
						return restorePoints.ToList();
					}
				}
			}
			return null;
		}

		[MenuAction ("GotoTransaction", "Goto Transaction", false)]
		public void GotoTransaction(Guid id)
		{
			// Returns without change if the id is not among the 100 most recent server restore
			// points.
			var transactions = TitanUndo.GetAvailableRestorePoints(100);
			var tran = transactions.FirstOrDefault(t => t.TransactionId == id);
			if (tran != null)
			{
				var nextUndo = TitanUndo.GetNextUndo(Session.ClientId, Session.CurrentUserId);
				// Sequence ids decide direction: a target newer than the next undo, or nothing
				// left to undo, means redoing forward.
				if (nextUndo == null || tran.SequenceId > nextUndo.SequenceId)
				{
					//Move forward in time
					var redo = TitanUndo.GetNextRedo(Session.ClientId, Session.CurrentUserId);
					// Each Redo advances one step, so the loop stops once the next redo's target
					// is newer than the target transaction.
					while (redo != null && redo.TargetTransaction != null && tran.SequenceId >= redo.TargetTransaction.SequenceId)
					{
						//Redo operation will cause redo stack to go forward in time one step
						Redo();
						redo = TitanUndo.GetNextRedo(Session.ClientId, Session.CurrentUserId);
					}
				}
				else
				{
					//Move backwards in time
					while (nextUndo != null && tran.SequenceId < nextUndo.SequenceId)
					{
						Undo();
						nextUndo = TitanUndo.GetNextUndo(Session.ClientId, Session.CurrentUserId);
					}
				}
			}
		}

		[MenuAction ("CreateThreadToken", "FIXME Group Operation", false)]
		public AutoThreadTraceToken CreateThreadToken (string description)
		{
			return Session.CreateThreadToken (description);
		}

		public Weltezo.Menus.Providers.ActionProvider GetActionProvider ()
		{
			return Provider;
		}
	}
}
