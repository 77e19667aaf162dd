/*
 * Represents one bank of a media server in a selectable list. Assigning a different Info copies
 * the bank's name into Name. MediaServerViewModel.RefreshBanks fills ServerId and IsSelected for
 * each bank.
 */
using Weltezo.Acw.Ai;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    public class MediaServerBankViewModel
        : ViewModelBase
    {
        /// <summary>
        /// An auto-property with no change notification, set by the owning server's RefreshBanks.
        /// </summary>
        public string ServerId { get; set; }

        MediaServerBankInformation info;

        public MediaServerBankInformation Info
        {
            get
            {
                return info;
            }
            set
            {
                if (info != value)
                {
                    info = value;
                    OnInfoUpdated();
                }
            }
        }

        string name = string.Empty;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Not virtual. A null Info leaves an empty Name rather than null.
        /// </summary>
        protected void OnInfoUpdated()
        {
            if (Info != null)
            {
                Name = Info.Name;
            }
            else
            {
                Name = string.Empty;
            }
        }
    }
}
