/*
 * Represents one numbered output of a server view model, keeping a back-reference to that server
 * and a one-based display name.
 */
using System;
using System.ComponentModel;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Screens.Layout;
using Weltezo.General.WpfControlLibrary;
using System.Windows.Threading;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Ai;

namespace Weltezo.Screens.Touch.Controls
{
    public class SynergySettingsServerOutputViewModel : SynergySettingsConnectibleItemViewModel
    {
        /// <summary>
        /// Starts at -1 so the first assignment, even of 0, counts as a change; Index 0 yields
        /// "Output 1" and Index 2 yields "Output 3". Only the DisplayName notice is raised, not one
        /// for Index.
        /// </summary>
        private int index = -1;
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                if (this.index != value)
                {
                    this.index = value;
                    this.DisplayName = String.Format("Output {0}", this.index + 1);
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        public SynergySettingsServerViewModel MediaServerModel;
    }
}
