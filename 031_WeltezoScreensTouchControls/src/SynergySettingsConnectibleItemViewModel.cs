using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Common;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.Palettes;
using Weltezo.Titan.Controllers.Rules.Presenters;
using Weltezo.Titan.Controllers.Slave;
using DxMediaServices;
using System.Windows.Threading;
using Weltezo.Acw.Titan.Surfaces;
using Weltezo.Screens.Touch.MediaServices;
using Weltezo.Titan.Controllers.ClientServer;
using Weltezo.Titan.Controllers.Results;
using Weltezo.Titan.Controllers.MonitoringAndSynthesis;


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
                if (connectionPoint != value)
                {
                    connectionPoint = value;
                    this.OnPropertyChanged("ConnectionPoint");
                }
            }
        }
    }
}
