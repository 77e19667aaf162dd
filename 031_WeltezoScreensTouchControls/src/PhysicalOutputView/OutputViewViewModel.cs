/*
 * Drives the physical output view: the list of devices that have outputs, the commands and state
 * flags for patch and delete modes, the DMX enable switch and the selection of ports. Setting
 * OutputController starts it and listens for new endpoints; each notification is queued onto the
 * creating thread and resyncs Devices from DeviceController, handing every device the controller
 * before its info. Commands and the enable switch report back by firing named events through
 * Menus, and a committed selection fires the chosen output keys. Disposal clears both controllers,
 * which stops the output controller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console.Dmx;
using DelegateCommand = Microsoft.Practices.Prism.Commands.DelegateCommand;

namespace Weltezo.Screens.Touch.Controls.PhysicalOutputView
{
    internal class OutputViewViewModel : ViewModelBase
    {
        public OutputViewViewModel()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;
            // The commands only fire menu events, so they do nothing until Menus is assigned.
            this.BeginPatchAcnCommand = new DelegateCommand(this.BeginPatchAcn);
            this.BeginPatchTitanLineCommand = new DelegateCommand(this.BeginPatchTitanLines);
            this.BeginDeleteAcnCommand = new DelegateCommand(this.BeginDeleteAcn);
        }

        private Dispatcher Dispatcher { get; set; }

        private ObservableCollection<DmxOutputDeviceViewModel> devices = new ObservableCollection<DmxOutputDeviceViewModel>();

        /// <summary>
        /// Receives the view's context executor; every menu event here except OutputsSelected goes
        /// through it.
        /// </summary>
        public ContextExecutor Menus { get; set; }

        private void BeginPatchAcn()
        {
            if (this.Menus != null)
            {
                this.Menus.BeginFireEvent("BeginAcnPatch");
            }
        }

        private void BeginPatchTitanLines()
        {
            if (this.Menus != null)
            {
                this.Menus.BeginFireEvent("BeginTitanPatch");
            }
        }

        private void BeginDeleteAcn()
        {
            if (this.Menus != null)
            {
                this.Menus.BeginFireEvent("BeginDeleteAcn");
            }
        }

        public ObservableCollection<DmxOutputDeviceViewModel> Devices
        {
            get => this.devices;
            set
            {
                if (!ReferenceEquals(this.devices, value))
                {
                    this.devices = value;
                    this.OnPropertyChanged("Devices");
                }
            }
        }

        public DmxController DmxController { get; set; }

        public DeviceInformationController DeviceController { get; set; }

        private PhysicalOutputController outputController;

        public PhysicalOutputController OutputController
        {
            get => this.outputController;
            set
            {
                // Swapping unhooks and stops the old controller before starting the new one;
                // setting null just stops the old one.
                if (!ReferenceEquals(this.outputController, value))
                {
                    if (this.outputController != null)
                    {
                        this.outputController.NewEndpointFound -= this.outputController_NewEndpointFound;
                        this.outputController.Stop();
                    }

                    this.outputController = value;

                    if (this.outputController != null)
                    {
                        this.outputController.Start();
                        this.outputController.NewEndpointFound += this.outputController_NewEndpointFound;
                    }
                }
            }
        }

        private void outputController_NewEndpointFound(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                // OnDispose clears DeviceController first, so a refresh queued before disposal
                // finds it null and does nothing.
                if (this.DeviceController == null)
                {
                    return;
                }

                this.RefreshView();
            }));
        }

        /// <summary>
        /// Only devices with at least one endpoint appear, and this runs only in response to
        /// NewEndpointFound. The output controller is handed to each device before its info,
        /// because the device builds its ports only when a controller is present.
        /// </summary>
        private void RefreshView()
        {
            this.Devices.SyncModels(this.DeviceController.GetAllDevices().Where(d => d.EndpointIds.Count > 0), (info, model) =>
            {
                model.OutputController = this.OutputController;
                model.Info = info;
            });
        }

        protected override void OnDispose()
        {
            this.DeviceController = null;
            this.OutputController = null;
            base.OnDispose();
        }

        /// <summary>
        /// Ports highlighted by the latest preview selection, kept so the next preview can clear
        /// just the ones that dropped out.
        /// </summary>
        private HashSet<DmxPortViewModel> selected = new HashSet<DmxPortViewModel>();

        /// <summary>
        /// A committed selection (preview false) fires OutputsSelected with a sorted list of device
        /// and endpoint keys built from the port models among the objects; anything that is not a
        /// port model is ignored. It then clears the preview highlight on the ports from the last
        /// preview.
        /// </summary>
        internal void OnSelection(IEnumerable<object> objects, bool preview)
        {
            if (!preview)
            {
                ProviderBase.Executor.BeginFireEvent(
                    "OutputsSelected",
                    new ActionParameter("items", objects
                        .Select(i => i as DmxPortViewModel)
                        .Where(i => i != null)
                        .Select(i => new PhysicalOutputKey(i.Info.Info.DeviceId, i.Info.Info.EndpointId))
                        .OrderBy(i => i)
                        .ToList()));
                
                foreach (var item in this.selected)
                {
                    item.IsPreviewSelected = false;
                }
            }
            else
            {
                // optimisation - only deselect items which have blurred
                var nSelection = new HashSet<DmxPortViewModel>(objects.Select(i => i as DmxPortViewModel).Where(i => i != null));

                // Example: last preview {A, B}, new {B, C}: B and C are flagged and removed from
                // the old set, leaving {A}, which is then unflagged, and {B, C} becomes the
                // tracked set.
                foreach (var item in nSelection)
                {
                    item.IsPreviewSelected = true;
                    this.selected.Remove(item);
                }

                foreach (var item in this.selected)
                {
                    item.IsPreviewSelected = false;
                }

                this.selected = nSelection;
            }
        }

        public ICommand BeginPatchAcnCommand
        {
            get
            {
                return this.beginPatchAcn;
            }

            set
            {
                if (this.beginPatchAcn != value)
                {
                    this.beginPatchAcn = value;
                    this.OnPropertyChanged("BeginPatchAcnCommand");
                }
            }
        }

        public ICommand BeginPatchTitanLineCommand
        {
            get
            {
                return this.beginPatchTitanLine;
            }

            set
            {
                if (this.beginPatchTitanLine != value)
                {
                    this.beginPatchTitanLine = value;
                    this.OnPropertyChanged("BeginPatchTitanLineCommand");
                }
            }
        }

        public ICommand BeginDeleteAcnCommand
        {
            get
            {
                return this.beginDeleteAcnCommand;
            }

            set
            {
                if (this.beginDeleteAcnCommand != value)
                {
                    this.beginDeleteAcnCommand = value;
                    this.OnPropertyChanged("BeginDeleteAcnCommand");
                }
            }
        }

        private bool dmxOutputEnabled = true;

        /// <summary>
        /// Setting from the UI counts as a user change and so reports EnableDmx; the backing field
        /// starts as true.
        /// </summary>
        public bool DmxUserEnabled
        {
            get
            {
                return this.dmxOutputEnabled;
            }

            set
            {
                this.SetDmxUserEnabled(value, true);
            }
        }

        /// <summary>
        /// Acts only on a different value. When user is false, as for values pushed in from the
        /// view's properties, the flag and its notification update without firing EnableDmx back
        /// through Menus.
        /// </summary>
        public void SetDmxUserEnabled(bool value, bool user)
        {
            if (this.dmxOutputEnabled != value)
            {
                this.dmxOutputEnabled = value;
                this.OnPropertyChanged("DmxUserEnabled");

                if (user && this.Menus != null)
                {
                    this.Menus.BeginFireEvent("EnableDmx", new ActionParameter("enabled", value));
                }
            }
        }

        bool patchActive;
        bool acnPatchActive;
        bool acnDeleteActive;
        private ICommand beginPatchAcn;
        private ICommand beginPatchTitanLine;
        private ICommand beginDeleteAcnCommand;

        /// <summary>
        /// TitanPatchActive, AcnPatchActive and AcnDeleteActive are set from the view's properties
        /// and only raise change notifications here.
        /// </summary>
        public bool TitanPatchActive
        {
            get
            {
                return this.patchActive;
            }

            set
            {
                if (this.patchActive != value)
                {
                    this.patchActive = value;
                    this.OnPropertyChanged("TitanPatchActive");
                }
            }
        }

        public bool AcnPatchActive
        {
            get
            {
                return this.acnPatchActive;
            }

            set
            {
                if (this.acnPatchActive != value)
                {
                    this.acnPatchActive = value;
                    this.OnPropertyChanged("AcnPatchActive");
                }
            }
        }

        public bool AcnDeleteActive
        {
            get
            {
                return this.acnDeleteActive;
            }

            set
            {
                if (this.acnDeleteActive != value)
                {
                    this.acnDeleteActive = value;
                    this.OnPropertyChanged("AcnDeleteActive");
                }
            }
        }
    }
}
