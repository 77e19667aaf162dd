/*
 * Abstract base that gives derived view models a bindable ConnectionPoint;
 * SynergySettingsConnectionViewModel refers to such an item as its server end.
 */
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using System.Windows.Threading;


namespace Weltezo.Screens.Touch.Controls
{
    public abstract class SynergySettingsConnectibleItemViewModel : ViewModelBase
    {
        private System.Windows.Point connectionPoint;
        public System.Windows.Point ConnectionPoint
        {
            get
            {
                return this.connectionPoint;
            }
            set
            {
                // Point compares by value, so setting the same X and Y again raises no change
                // notice.
                if (connectionPoint != value)
                {
                    connectionPoint = value;
                    this.OnPropertyChanged("ConnectionPoint");
                }
            }
        }
    }
}
