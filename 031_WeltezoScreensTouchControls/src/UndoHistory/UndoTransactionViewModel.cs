/*
 * Row view model for one restore point in the undo history. Assigning Info copies its description
 * and undone flag into bindable properties, while the column placement and the next and blocked
 * flags are set by UndoWindowViewModel when it syncs the list. Every setter raises change
 * notification only when the value differs.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls.UndoHistory
{
    public class UndoTransactionViewModel : ViewModelBase
    {
        private AcwRestorePoint info;
        public AcwRestorePoint Info
        {
            get { return info; }
            // Fill runs before the Info notification, so listeners of Info already see the copied
            // description and undone state.
            set { if (info != value) { info = value; Fill(); OnPropertyChanged("Info"); } }
        }

        private void Fill()
        {
            // Setting Info to null leaves Description and IsUndone at their previous values.
            if (Info != null)
            {
                Description = Info.Description;
                IsUndone = Info.HasBeenUndone;
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { if (description != value) { description = value; OnPropertyChanged("Description"); } }
        }

        /// <summary>
        /// Defaults to one column, matching the single-user layout.
        /// </summary>
        private int columnCount = 1;
        public int ColumnCount
        {
            get { return columnCount; }
            set { if (columnCount != value) { columnCount = value; OnPropertyChanged("ColumnCount"); } }
        }

        private int columnIndex;
        public int ColumnIndex
        {
            get { return columnIndex; }
            set { if (columnIndex != value) { columnIndex = value; OnPropertyChanged("ColumnIndex"); } }
        }


        private bool isUndone;
        public bool IsUndone
        {
            get { return isUndone; }
            set { if (isUndone != value) { isUndone = value; OnPropertyChanged("IsUndone"); } }
        }

        private bool isNext;
        public bool IsNext
        {
            get { return isNext; }
            set { if (isNext != value) { isNext = value; OnPropertyChanged("IsNext"); } }
        }

        private bool isblockedTransaction;
        public bool IsBlockedTransaction
        {
            get { return isblockedTransaction; }
            set { if (isblockedTransaction != value) { isblockedTransaction = value; OnPropertyChanged("IsBlockedTransaction"); } }
        }

    }
}
