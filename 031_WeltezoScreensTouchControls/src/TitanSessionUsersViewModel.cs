/*
 * A view model that holds only a settable user name and raises no change notification.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    class TitanSessionUsersViewModel : ViewModelBase
    {
        public string UserName { get; set; }
    }
}
