/*
 * Mirrors a node information record into bindable server properties and a list of output view
 * models. Assigning Info, or flipping SkipVersionCheck, runs OnInfoChanged, which copies the id,
 * address, name, claim state and surface count, computes health and resizes Outputs to the node's
 * output count; a null Info resets every field and disposes the outputs. Health comes from the
 * record's own flag unless the version check is skipped, in which case network visibility and
 * contactability alone decide it.
 */
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;

namespace Weltezo.Screens.Touch.Controls
{
    public class SynergySettingsServerViewModel : SynergySettingsConnectibleItemViewModel
    {
        /// <summary>
        /// Replacing this collection through Outputs does not dispose the old items; only OnDispose
        /// and a null Info dispose outputs.
        /// </summary>
        private ObservableCollection<SynergySettingsServerOutputViewModel> outputs = new ObservableCollection<SynergySettingsServerOutputViewModel>();

        private bool skipVersionCheck = false;
        public bool SkipVersionCheck { 
            get => skipVersionCheck;
            set
            {
                if(skipVersionCheck != value)
                {
                    skipVersionCheck = value;
                    // OnInfoChanged runs before the notice so that IsHealthy is already recomputed
                    // under the new setting when listeners react.
                    OnInfoChanged();
                    this.OnPropertyChanged("SkipVersionCheck");
                }
            } 
        }

        private AcwDfeNodeInformation info;
        public AcwDfeNodeInformation Info
        {
            get
            {
                return info;
            }
            set
            {
                if (info != value)
                {
                    info = value;
                    // The setter raises no notice for Info itself; views see the change only
                    // through the derived properties that OnInfoChanged sets.
                    OnInfoChanged();
                }
            }
        }

        private string deviceId;
        public string DeviceId
        {
            get
            {
                return deviceId;
            }
            set
            {
                if (deviceId != value)
                {
                    // DeviceId raises no change notice, so a binding on it will not refresh.
                    deviceId = value;
                }
            }
        }

        private string address;
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                if (address != value)
                {
                    address = value;
                    this.OnPropertyChanged("Address");
                }
            }
        }

        private string name;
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
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public ObservableCollection<SynergySettingsServerOutputViewModel> Outputs
        {
            get
            {
                return outputs;
            }
            set
            {
                if (outputs != value)
                {
                    outputs = value;
                    this.OnPropertyChanged("Outputs");
                }
            }
        }

        private bool isHealthy = false;
        public bool IsHealthy
        {
            get => isHealthy;
            set
            {
                if (isHealthy != value)
                {
                    isHealthy = value;
                    this.OnPropertyChanged("IsHealthy");
                }
            }
        }

        private bool isClaimed = false;
        public bool IsClaimed
        {
            get => isClaimed;
            set
            {
                if (isClaimed != value)
                {
                    isClaimed = value;
                    this.OnPropertyChanged("IsClaimed");
                }
            }
        }

        private int surfaceCount = 0;
        public int SurfaceCount
        {
            get => surfaceCount;
            set
            {
                if (surfaceCount != value)
                {
                    surfaceCount = value;
                    this.OnPropertyChanged("SurfaceCount");
                }
            }
        }

        private bool isSelected = false;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        protected override void OnDispose()
        {
            // Each output holds a back-reference to this model; they are disposed and cleared
            // before the base dispose runs.
            Outputs.DisposeAndClear();
            base.OnDispose();
        }

        private void OnInfoChanged()
        {
            if (Info != null)
            {
                DeviceId = Info.Id;
                Address = Info.EndPointAddress;
                Name = Info.Legend;
                // With the check skipped, health means the node is both visible on the network and
                // contactable; visible but not contactable gives false whatever Info.IsHealthy
                // says.
                if (!SkipVersionCheck)
                {
                    IsHealthy = Info.IsHealthy;
                }
                else
                {
                    IsHealthy = Info.IsNetworkVisible && Info.IsContactable;
                }
                IsClaimed = Info.IsClaimed;
                SurfaceCount = Info.SurfaceCount;
                // Indexes run from 0 to MediaOutputCount - 1; a count of 3 gives outputs 0, 1 and
                // 2, each told its index and pointed back at this server, so they show as Output 1
                // to Output 3.
                Outputs.SyncModels(Enumerable.Range(0, Info.MediaOutputCount), (index, model) =>
                {
                    model.Index = index;
                    model.MediaServerModel = this;
                });
            }
            else
            {
                // Without a record every field falls back to empty, false or zero and the outputs
                // are disposed, so no values from the previous node are left in the view.
                DeviceId = String.Empty;
                Address = String.Empty;
                Name = String.Empty;
                IsHealthy = false;
                IsClaimed = false;
                SurfaceCount = 0;
                Outputs.DisposeAndClear();
            }
        }
    }
}
