/*
 * Base for browser items. Name raises change notifications and ItemPath does not; each subclass
 * implements OnInfoUpdated to refill both from its own info object.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    public abstract class MediaItemViewModel : ViewModelBase
    {
        private string name = string.Empty;

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string ItemPath { get; set; }

        protected abstract void OnInfoUpdated();
    }
}
