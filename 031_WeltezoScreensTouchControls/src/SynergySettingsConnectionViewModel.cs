/*
 * Pairs a connectible item on the server side with a surface view model and carries an error flag,
 * each raising its own change notice only when the value really changes; it holds no logic to keep
 * the two ends in step.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using Weltezo.General.ExceptionHandling;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw;

namespace Weltezo.Screens.Touch.Controls
{
    public class SynergySettingsConnectionViewModel : ViewModelBase
    {
        private SynergySettingsConnectibleItemViewModel serverConnectible;
        public SynergySettingsConnectibleItemViewModel ServerConnectible
        {
            get
            {
                return this.serverConnectible;
            }
            set
            {
                // Only the reference is stored; this model neither subscribes to the item nor
                // disposes it, so its lifetime is managed elsewhere.
                if (serverConnectible != value)
                {
                    serverConnectible = value;
                    this.OnPropertyChanged("ServerConnectible");
                }
            }

        }



        private SynergySettingsSurfaceViewModelBase surface;
        public SynergySettingsSurfaceViewModelBase Surface
        {
            get
            {
                return this.surface;
            }
            set
            {
                if (surface != value)
                {
                    surface = value;
                    this.OnPropertyChanged("Surface");
                }
            }
        }

        /// <summary>
        /// Starts false and nothing here sets it, so whatever detects a failed link must assign it
        /// for the view to show the error.
        /// </summary>
        private bool connectionError = false;
        public bool ConnectionError
        {
            get
            {
                return connectionError;
            }
            set
            {
                if (connectionError != value)
                {
                    connectionError = value;
                    OnPropertyChanged("ConnectionError");
                }
            }
        }

    }
}
