using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// This class provides a view model for a page bank based on the handles currently available in a <see cref="HandleGroup"/>.
    /// </summary>
    public class HandlePageBankViewModel : ViewModelBase
    {
        /// <summary>
        /// UpdateBanks sets the start to the bank number times the page count. For example, the
        /// second bank with 10 pages per bank starts at 10 and is named "11 - 20".
        /// </summary>
        private int startIndex;
        private string name;

        /// <summary>
        /// Gets or sets the start page index (zero based) for this bank.
        /// </summary>
        public int StartIndex
        {
            get
            {
                return this.startIndex;
            }
            set
            {
                if (this.startIndex != value)
                {
                    this.startIndex = value;
                    this.OnPropertyChanged("StartIndex");
                }
            }
        }

        /// <summary>
        /// Gets or sets the display name for the bank for example 1 - 10.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the bank is the active page selection.
        /// </summary>
        /// <remarks>
        /// This is a transient value it is never saved to XML.
        /// </remarks>
        public virtual bool Selected
        {
            get
            {
                // This always reports false and ignores assignment. Being virtual, it can be
                // overridden by a derived class to supply a real state.
                return false;
            }
            set
            {
            }
        }
    }
}
