/*
 * Holds one drawn link between two connectable view models, a source and a destination. Each
 * setter raises its change notification only when the reference actually changes.
 * SessionNetworkViewModel fills these with its master as source and one client as destination, and
 * SessionBrowserBaseViewModel lists them only when both ends are set.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.Session
{
    public class ConnectionViewModel : ViewModelBase
    {
        #region Fields
        private IConnectableViewModel source;
        private IConnectableViewModel destination;
        #endregion

        #region Properties
        public IConnectableViewModel Source
        {
            get { return this.source; }
            set
            {
                if (this.source != value)
                {
                    this.source = value;
                    OnPropertyChanged("Source");
                }
            }
        }

        public IConnectableViewModel Destination
        {
            get { return this.destination; }
            set
            {
                if (this.destination != value)
                {
                    this.destination = value;
                    OnPropertyChanged("Destination");
                }
            }
        }
        #endregion
    }
}
