/*
 * Builds the undo-history list and its column headers from the restore points a HistoryController
 * reports. Fill is the single rebuild path: it runs when the controller, current user, entry limit
 * or all-users switch changes, and again on the captured dispatcher whenever the controller raises
 * TransactionsChanged. It filters the points for the current user and console, picks the next
 * point to undo, and syncs the row and column view models. In all-users mode every restore point
 * is shown, and each (user, client) pair gets its own column, ordered with the current user first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using System.Collections.ObjectModel;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Users;
using Weltezo.Acw.Titan;
using System.Windows;

namespace Weltezo.Screens.Touch.Controls.UndoHistory
{
    public class UndoWindowViewModel : ViewModelBase
    {

        public UndoWindowViewModel()
            : base()
        {
            // The constructing thread's dispatcher is kept so that controller events can rebuild
            // the collections on it.
            Dispatcher = Dispatcher.CurrentDispatcher;

            // This equals the field's initial value, so the setter does not call Fill here.
            MaxNumberOfEntries = 100;
        }

        public Dispatcher Dispatcher { get; set; }

        private int entries = 100;
        public int MaxNumberOfEntries
        {
            get { return entries; }
            set { if (entries != value) { entries = value; Fill(); } }
        }
        

        public IEnumerable<AcwRestorePoint> Info { get; set; }

        private ColumnComparer columnComparer = new ColumnComparer();

        /// <summary>
        /// Orders column keys by user id but always puts the current user's columns first; keys
        /// with the same user are compared by client id. With current user 5, the keys (3,a), (5,b)
        /// and (7,c) sort as (5,b), (3,a), (7,c).
        /// </summary>
        private class ColumnComparer : Comparer<Tuple<int, AcwClientId>>
        {
            public int CurrentUserId { get; set; }


            public override int Compare(Tuple<int, AcwClientId> x, Tuple<int, AcwClientId> y)
            {
                int comparison = x.Item1.CompareTo(y.Item1);
                if (comparison != 0)
                {
                    // If the item doesn't match on user id, but one of them equals this user id, put this one first
                    // Item1 is the user id, item2 is the console id. 
                    if (x.Item1 == CurrentUserId) return -1;
                    if (y.Item1 == CurrentUserId) return 1;
                }
                else
                {
                    comparison = x.Item2.ClientId.CompareTo(y.Item2.ClientId);
                }

                return comparison;
            }
        }

        private ObservableCollection<UndoTransactionViewModel> history = new ObservableCollection<UndoTransactionViewModel>();
        public ObservableCollection<UndoTransactionViewModel> History
        {
            get { return history; }
            set { if (history != value) { history = value; OnPropertyChanged("History"); } }
        }

        private ObservableCollection<UndoHistoryColumnHeaderViewModel> columns = new ObservableCollection<UndoHistoryColumnHeaderViewModel>();
        public ObservableCollection<UndoHistoryColumnHeaderViewModel> Columns
        {
            get { return columns; }
            set { if (columns != value) { columns = value; OnPropertyChanged("Columns"); } }
        }

        public UserController Users { get; set; }
        public DeviceInformationController Devices { get; set; }

        private bool showAllUsers;
        public bool ShowAllUsers
        {
            get { return showAllUsers; }
            set
            {
                if (showAllUsers != value)
                {
                    showAllUsers = value;
                    OnPropertyChanged("ShowAllUsers");
                    Fill();
                }
            }
        }

        private int columnCount = 1;
        public int ColumnCount
        {
            get { return columnCount; }
            // Values below 1 are ignored, so an empty all-users history keeps the previous column
            // count.
            set { if (columnCount != value && value >= 1) { columnCount = value; OnPropertyChanged("ColumnCount"); } }
        }

        private int currentUserId;
        public int CurrentUserId
        {
            get { return currentUserId; }
            set
            {
                if (currentUserId != value)
                {
                    currentUserId = value;
                    // The comparer's copy of the user id is updated before Fill, so the new user's
                    // columns sort first.
                    columnComparer.CurrentUserId = value;
                    Fill();
                }
            }
        }

        private int upNextIndex;
        public int UpNextIndex
        {
            get { return upNextIndex; }
            set { if (upNextIndex != value) { upNextIndex = value; OnPropertyChanged("UpNextIndex"); } }
        }

        public void Fill()
        {
            // With no controller there is nothing to read, so the existing rows and columns stay
            // as they are.
            if (Controller == null) { return; }

            Info = Controller.GetAvailableRestorePoints() ?? Enumerable.Empty<AcwRestorePoint>();

            HashSet<Tuple<int, AcwClientId>> columnKeys = null;
            List<Tuple<int, AcwClientId>> orderedColumns = null;

            // Users is read here without a null check, which is why SyncProperties assigns it
            // before the controller.
            AcwClientId currentClientId = Users.Session.ClientId;
            // The filter keeps points from this user on this console plus every block transaction.
            // It then stops at the first point that would push the count of not-undone points past
            // MaxNumberOfEntries; undone points are not counted. With a limit of 2 and the
            // sequence not-undone, undone, not-undone, not-undone, the first three are kept.
            int count = 0;
            // get the list of items which we want to display
            // Stop taking once we have a given number of entries
            var e = Info
                .Where(i => (i.UserId == CurrentUserId && i.ClientId == currentClientId) || i.BlockTransaction) //only display items for this user
                .TakeWhile(i =>
                {
                    if (!i.HasBeenUndone) { count++; }
                    return count <= MaxNumberOfEntries;
                })
                .ToList();

            // This will only be run if `ShowAllUsers` is true, as
            // it is in very expensive operation
            IEnumerable<AcwRestorePoint> history;
            // All-users mode ignores both the filter and the limit and shows every restore point;
            // the column keys are the distinct (user id, client id) pairs.
            if (ShowAllUsers)
            {
                history = Info;

                columnKeys = new HashSet<Tuple<int, AcwClientId>>();

                foreach (var item in history)
                {
                    columnKeys.Add(new Tuple<int, AcwClientId>(item.UserId, item.ClientId));
                }

                // The column comparer puts the current user's columns first.
                orderedColumns = columnKeys.OrderBy(k => k, columnComparer).ToList();

                ColumnCount = orderedColumns.Count;
            }
            else
            {
                history = e;

                ColumnCount = 1;
            }


            AcwRestorePoint upNext = null;

            // The up-next point is the first not-undone point of the filtered list in controller
            // order. If all are undone it is the last one, and if the list is empty it is null.
            foreach (var item in e)
            {
                upNext = item;
                if (!item.HasBeenUndone) { break; }
            }




            // index counts the callbacks, so UpNextIndex is the position of the up-next point in
            // the reversed list; it keeps its old value when no row matches.
            int index = 0;
            History.SyncModels(
                history.Reverse(), // We want to display the newest transaction at the top of the control
                (info, model) =>
                    {
                        model.Info = info;
                        model.ColumnCount = ColumnCount;

                        if (ShowAllUsers)
                        {
                            // Tuple equality is by value, so a freshly built key finds the
                            // position of its column in the sorted list.
                            model.ColumnIndex = orderedColumns.IndexOf(new Tuple<int, AcwClientId>(info.UserId, info.ClientId));
                        }
                        else
                        {
                            model.ColumnIndex = 0;
                        }

                        if (info == upNext)
                        {
                            UpNextIndex = index;
                            model.IsNext = true;
                        }
                        else
                        {
                            model.IsNext = false;
                        }

                        // Undo History should highlight the block transaction
                        model.IsBlockedTransaction = info.BlockTransaction;

                        index++;
                    });

            if (ShowAllUsers)
            {
                // User names appear in headers only when more than one user id is present, and
                // device details only when more than one client is present and the device is
                // known.
                var columnData = columnKeys.Select(k => k.Item1);

                // We want to start the header off with the username
                bool multiUser = columnData.Distinct().Count() > 1;

                var columnData2 = columnKeys.Select(k => k.Item2);

                bool multiConsole = columnData2.Distinct().Count() > 1;

                Columns.SyncModels(
                    orderedColumns,
                    (info, model) =>
                        {
                            model.UserName = multiUser ? Users.GetUserLegend(info.Item1) : null;

                            DeviceStateInfo device = Devices.GetDeviceInfoFromClientId(info.Item2);
                            if (multiConsole && device != null)
                            {
                                model.HardwareIdentifier = device.DeviceInfo.HardwareIdentifier;
                                model.DeviceLegend = device.DeviceInfo.Legend;
                            }
                            else
                            {
                                model.HardwareIdentifier = null;
                                model.DeviceLegend = string.Empty;
                            }
                        });
            }
            else
            {
                // Single-user mode has no headers, so any previous column models are disposed.
                Columns.DisposeAndClear();
            }
        }

        private HistoryController controller;
        public HistoryController Controller
        {
            get { return controller; }
            set
            {
                if (controller != value)
                {
                    //Unsubscribe just in case
                    if (controller != null)
                    {
                        // The old controller is fully detached before switching, so it no longer
                        // triggers rebuilds of this view model.
                        controller.DeRegisterForTransactionNotifications(this);
                        controller.TransactionsChanged -= controller_TransactionAdded;
                    }

                    controller = value;

                    //subscribe
                    if (controller != null)
                    {
                        controller.TransactionsChanged += controller_TransactionAdded;
                        controller.RegisterForTransactionNotifications(this);
                    }

                    Fill();
                }
            }
        }

        void controller_TransactionAdded(object sender, EventArgs e)
        {
            // BeginInvoke queues Fill asynchronously on the captured dispatcher instead of running
            // it on the thread that raised the event.
            Dispatcher.BeginInvoke((Action)Fill);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing the controller also unsubscribes, and the Fill it triggers returns at once
            // because the controller is now null.
            Controller = null; //will get deregistered
            History.DisposeAndClear();
            Columns.DisposeAndClear();
        }

        public virtual void SyncProperties(ActionParameterDictionary Properties)
        {
            // Order matters here: Users and CurrentUserId are set before the controller, whose
            // setter runs Fill and reads Users. The int and bool casts throw if a value has
            // another type.
            ActionParameter parameter;
            if (Properties.TryGetValue("DeviceController", out parameter))
            {
                Devices = parameter.Value as DeviceInformationController;
            }

            if (Properties.TryGetValue("UserController", out parameter))
            {
                Users = parameter.Value as UserController;
            }

            if (Properties.TryGetValue("CurrentUserId", out parameter))
            {
                CurrentUserId = (int)parameter.Value;
            }

            if (Properties.TryGetValue("HistoryController", out parameter))
            {
                Controller = parameter.Value as HistoryController;
            }

            if (Properties.TryGetValue("ShowAllUsers", out parameter))
            {
                ShowAllUsers = (bool)parameter.Value;
            }
        }
    }
}
