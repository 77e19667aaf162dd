/*
 * View model with a settable point where connections attach, raising property-change
 * notifications.
 */
namespace Weltezo.Screens.Touch.Controls.Session
{
    using System.ComponentModel;
    using System.Windows;

    public interface IConnectableViewModel : INotifyPropertyChanged
    {
        Point ConnectionPoint { get; set; }
    }
}
