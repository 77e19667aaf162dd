/*
 * Keeps the display state of one DMX output device and its ports in step with a DeviceStateInfo.
 * Setting Info subscribes to its Updated event and runs Fill, which rebuilds a map of expert DMX
 * nodes per port number, syncs Ports against the device's endpoint ids in ascending order and
 * copies the device legend and hardware identifier. Updates are queued onto the dispatcher of the
 * thread that created the view model. OutputController has to be set before Info, since Fill only
 * builds ports when a controller is present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Acn.Rdm;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Console.Dmx;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.PhysicalOutputView
{
    internal class DmxOutputDeviceViewModel : ViewModelBase
    {
        public DmxOutputDeviceViewModel()
        {
            // Captured here so that Updated events raised on other threads can be replayed on the
            // creating thread in info_Updated.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        private Dispatcher Dispatcher { get; set; }

        private string label;
        private string hardwareType;
        private ObservableCollection<DmxPortViewModel> ports = new ObservableCollection<DmxPortViewModel>();
        private DeviceStateInfo info;
        /// <summary>
        /// Maps a one-based port number to the expert DMX nodes on that port; Fill looks it up with
        /// each endpoint id.
        /// </summary>
        private Dictionary<int, IEnumerable<DmxNodeInformation>> assignedExpertNodes = new Dictionary<int, IEnumerable<DmxNodeInformation>>();

        public string Label
        {
            get
            {
                return this.label;
            }

            set
            {
                if (this.label != value)
                {
                    this.label = value;
                    this.OnPropertyChanged("Label");
                }
            }
        }

        public string HardwareType
        {
            get
            {
                return this.hardwareType;
            }

            set
            {
                if (this.hardwareType != value)
                {
                    this.hardwareType = value;
                    this.OnPropertyChanged("HardwareType");
                }
            }
        }

        public ObservableCollection<DmxPortViewModel> Ports
        {
            get => this.ports;
            set
            {
                if (!ReferenceEquals(this.ports, value))
                {
                    this.ports = value;
                    this.OnPropertyChanged("Ports");
                }
            }
        }

        public DeviceStateInfo Info
        {
            get
            {
                return this.info;
            }

            set
            {
                if (!ReferenceEquals(this.info, value))
                {
                    // The old info is unhooked before the swap so it no longer drives Fill;
                    // setting null only unhooks and leaves the displayed values as they are.
                    if (this.info != null)
                    {
                        this.info.Updated -= this.info_Updated;
                    }

                    this.info = value;

                    if (this.info != null)
                    {
                        this.info.Updated += this.info_Updated;

                        this.Fill();
                    }
                }
            }
        }

        private void Fill()
        {
            this.UpdatePhysicalOutputs(this.Info.DmxNodes);

            if (this.OutputController != null)
            {
                // Each endpoint id gets one port model; the controller is assigned before Info
                // because the port's Info setter registers with that controller.
                this.Ports.SyncModels(this.Info.EndpointIds.OrderBy(i => i), (info, model) =>
                {
                    model.OutputController = this.OutputController;
                    model.Info = this.OutputController.GetOutputInfo(new PhysicalOutputKey(UId.Parse(this.Info.DeviceInfo.Id), info));
                    // When no expert node sits on this endpoint, values stays null and the port
                    // then shows no Titan line.
                    this.assignedExpertNodes.TryGetValue(info, out IEnumerable<DmxNodeInformation> values);
                    model.ExpertDmxNode = values;
                });
            }

            this.Label = this.Info.DeviceInfo.Legend;
            this.HardwareType = this.Info.DeviceInfo.HardwareIdentifier;
        }

        private void info_Updated(object sender, EventArgs e)
        {
            // Queued rather than run inline; Info is checked again because it may have been
            // cleared, for example by OnDispose, before the queued call runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.Info != null)
                {
                    this.Fill();
                }
            }));
        }

        protected override void OnDispose()
        {
            this.Info = null;
            base.OnDispose();
        }

        public PhysicalOutputController OutputController { get; set; }

        /// <summary>
        /// Only ExpertDmx nodes count, grouped by their PhysicalPortNumber property plus one, so a
        /// node on physical port 0 lands under key 1. Every expert node must carry that property,
        /// or First throws. A non-null list, even an empty one, sets SessionDmxRenderer; null
        /// clears both the map and the flag.
        /// </summary>
        internal void UpdatePhysicalOutputs(IEnumerable<DmxNodeInformation> connectedNodes)
        {
            if (connectedNodes != null)
            {
                this.assignedExpertNodes = connectedNodes
                                          .Where(n => n.Type == DmxNodeTypes.ExpertDmx)
                                          .GroupBy(n => (int)n.Properties.First(p => p.PropertyId == DmxNodeProperties.PhysicalPortNumber).Value + 1)
                                          .ToDictionary(n => n.Key, m => m.AsEnumerable());

                this.SessionDmxRenderer = true;
            }
            else
            {
                this.assignedExpertNodes.Clear();
                this.SessionDmxRenderer = false;
            }
        }
        
        private bool sessionDmxRenderer;

        /// <summary>
        /// Marker to differentiate this as a single SessionDmxRenderer
        /// </summary>
        public bool SessionDmxRenderer
        {
            get
            {
                return this.sessionDmxRenderer;
            }

            set
            {
                if (this.sessionDmxRenderer != value)
                {
                    this.sessionDmxRenderer = value;
                    this.OnPropertyChanged("SessionDmxRenderer");
                }
            }
        }
    }
}
