/*
 * Holds a hosted URL string for binding and raises a change notice only when the value really
 * changes; SyncProperties accepts an action parameter dictionary but does nothing with it.
 */
using Weltezo.Menus;
using Weltezo.General.WpfControlLibrary;


namespace Weltezo.Screens.Touch.Controls
{
    public class HtmlViewModel : ViewModelBase
    {
       internal void SyncProperties(ActionParameterDictionary Properties)
        {
        }


        private string hostedUrl = string.Empty;
        public string HostedUrl
        {
            get
            {
                return hostedUrl;
            }
            set
            {
                if (hostedUrl != value)
                {
                    hostedUrl = value;
                    OnPropertyChanged("HostedUrl");
                }
            }
        }
    }
}
