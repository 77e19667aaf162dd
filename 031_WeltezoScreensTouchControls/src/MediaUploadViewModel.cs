/*
 * Holds the display state of one row in an upload list: a name, whether the row is a server, a
 * skip flag and the upload status. Each of these raises a change notification only when its value
 * actually differs from the current one.
 */
using Weltezo.Acw.Upload;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    public class MediaUploadViewModel
        : ViewModelBase
    {
        /// <summary>
        /// A public field rather than a property, so changing it raises no change notification.
        /// </summary>
        public string Id = string.Empty;

        private string name = string.Empty;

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

        bool isServer;

        public bool IsServer
        {
            get
            {
                return isServer;
            }
            set
            {
                if (isServer != value)
                {
                    isServer = value;
                    OnPropertyChanged("IsServer");
                }
            }
        }

        bool skipItem;

        public bool SkipItem
        {
            get
            {
                return skipItem;
            }
            set
            {
                if (skipItem != value)
                {
                    skipItem = value;
                    OnPropertyChanged("SkipItem");
                }
            }
        }

        AcwUploadStatus itemUploadStatus;

        public AcwUploadStatus ItemUploadStatus
        {
            get
            {
                return itemUploadStatus;
            }
            set
            {
                if (itemUploadStatus != value)
                {
                    itemUploadStatus = value;
                    OnPropertyChanged("ItemUploadStatus");
                }
            }
        }
    }
}
