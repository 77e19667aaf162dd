namespace Weltezo.Screens.Touch.Controls
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Weltezo.Acw.Titan;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Screens.Touch.Controls.Dmx;
    using Weltezo.Titan.Controllers;

    /// <summary>
    /// One DMX line of the DMX and TitanNet settings screens: its information from the console,
    /// the nodes connected to it, and the state of a pending "connect nodes" action.
    /// </summary>
    public class DmxLineViewModel : ViewModelBase
    {
        private AcwLineInformation info;
        private ActionMode connectNodes;
        private bool isExpanded;
        private bool highlighted;
        private bool errorHighlight;

        public DmxLineViewModel(int line)
        {
            Line = line;
        }

        public int Line { get; }

        public DmxController Controller { get; set; }

        public AcwLineInformation Info
        {
            get { return info; }
            set
            {
                if (info != value)
                {
                    info = value;
                    OnPropertyChanged(nameof(Info));
                }
            }
        }

        public ObservableCollection<DmxNodeViewModel> Nodes { get; } = new ObservableCollection<DmxNodeViewModel>();

        public ActionMode ConnectNodes
        {
            get { return connectNodes; }
            set
            {
                if (connectNodes != value)
                {
                    connectNodes = value;
                    OnPropertyChanged(nameof(ConnectNodes));
                }
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        /// <summary>
        /// Set while the line is assigned to the selected TitanNet node.
        /// </summary>
        public bool Highlighted
        {
            get { return highlighted; }
            set
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    OnPropertyChanged(nameof(Highlighted));
                }
            }
        }

        /// <summary>
        /// Set while the node the line is assigned to is unknown, unhealthy or in error.
        /// </summary>
        public bool ErrorHighlight
        {
            get { return errorHighlight; }
            set
            {
                if (errorHighlight != value)
                {
                    errorHighlight = value;
                    OnPropertyChanged(nameof(ErrorHighlight));
                }
            }
        }

        /// <summary>
        /// Brings Nodes in line with the nodes the console reports on this line; with none, the
        /// node models are disposed and cleared.
        /// </summary>
        public void UpdateNodes(IEnumerable<DmxNodeInformation> nodes)
        {
            Nodes.SyncModels(nodes, (nodeInfo, model) =>
            {
                model.Info = nodeInfo;
                model.ConnectedTo = this;
            });
        }
    }
}
