/*
 * Presents one DMX node from its DmxNodeInformation for binding. Assigning a different Info
 * object, or calling RefreshProperties for the current one, runs UpdateNode. UpdateNode copies the
 * name, type and fault state, derives the universe label, and brings the bindable property list in
 * line with the node's properties. Before copying, it compares the old type and name with the new
 * ones and resets AssignMode to None when the node's identity has changed. An exception while
 * updating is logged and not rethrown, and fields set before it keep their new values.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Weltezo.Screens.Touch.Controls.Dmx
{
    using Weltezo.Acw.Titan;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.General.WpfControlLibrary;
    using System;
    using System.Linq;

    public class DmxNodeViewModel : ViewModelBase
    {
        public DmxNodeViewModel()
        {

        }

        /// <summary>
        /// Compares names with string.Compare under the current culture, with a null name sorting
        /// first. The signature fits Comparison&lt;DmxNodeViewModel&gt;, for example for List.Sort.
        /// </summary>
        public static int Compare(DmxNodeViewModel node1, DmxNodeViewModel node2)
        {
            return string.Compare(node1.Name, node2.Name);
        }

        private Acw.Titan.DmxNodeInformation info;

        /// <summary>
        /// The Info setter ignores the same object assigned again, so this is how to re-read an
        /// info object whose contents changed in place.
        /// </summary>
        public void RefreshProperties()
        {
            UpdateNode(this.Info);
        }

        protected void UpdateNode(Acw.Titan.DmxNodeInformation info)
        {

            try
            {
                // Stores the object first, so Info matches what is being applied even when this
                // method is called directly.
                this.info = info;
                //  Name change - leave the node if user has an action dependent on it.
                if (this.Type != info.Type || (!string.IsNullOrEmpty(this.Name) && this.Name != info.Name && !this.CanBeAddedToMultipleDmxLines))
                {
                    this.AssignMode = ActionMode.None;
                }

                this.Name = info.Name;
                this.Type = info.Type;
                this.IsFaulted = info.Faulted;
                // Description is set to the node name as well.
                this.Description = info.Name;

                // Uses the first property with the universe number id; when there is none,
                // UniverseName keeps its previous text.
                var universeProperty = info.Properties.Where(item => item.PropertyId == Acw.Titan.DmxNodeProperties.UniverseNumber)
                    .FirstOrDefault();
                if (universeProperty != null)
                {
                    // We have to convert the universe for Streamliner which is value based.
                    if (this.Type == DmxNodeTypes.MaStream)
                    {
                        // For MaStream nodes the number becomes a letter by offset from 'A': 0
                        // gives "A" and 2 gives "C". Other types show the number itself.
                        this.UniverseName = ((char)((int)universeProperty.Value + (int)'A')).ToString();
                    }
                    else
                    {
                        this.UniverseName = universeProperty.Value.ToString();
                    }
                }

                // The lambda copies each node property's name and value into its view model as
                // text, with null becoming an empty string.
                Weltezo.General.WpfControlLibrary.ViewModelExtensions.SyncModels(
                    this.DmxNodeProperties,
                    info.Properties,
                    (property, model) =>
                    {
                        model.Label = property.Name != null ? property.Name : string.Empty;
                        model.Value = property.Value != null ? property.Value.ToString() : string.Empty;
                    }
                    );

            }
            catch (System.Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Only a different object triggers UpdateNode.
        /// </summary>
        public Acw.Titan.DmxNodeInformation Info
        {
            get { return this.info; }
            internal set
            {
                if (this.info != value)
                {
                    this.info = value;
                    this.UpdateNode(this.info);
                }
            }
        }
        private DmxLineViewModel connectedTo;
        /// <summary>
        /// Plain property with no change notification.
        /// </summary>
        public DmxLineViewModel ConnectedTo
        {
            get { return connectedTo; }
            set
            {
                connectedTo = value;
            }
        }

        private string name = string.Empty;
        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        private string description = string.Empty;
        public string Description
        {
            get { return this.description; }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }

        private string universeName = string.Empty;
        public string UniverseName
        {
            get { return this.universeName; }
            set
            {
                if (this.universeName != value)
                {
                    this.universeName = value;
                    this.OnPropertyChanged("UniverseName");
                }
            }
        }

        /// <summary>
        /// New nodes start available and expanded.
        /// </summary>
        private bool isAvailable = true;
        public bool IsAvailable
        {
            get { return this.isAvailable; }
            set
            {
                if (this.isAvailable != value)
                {
                    this.isAvailable = value;
                    this.OnPropertyChanged("IsAvailable");
                }
            }
        }

        private bool isExpanded = true;
        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool isFaulted;
        public bool IsFaulted
        {
            get { return isFaulted; }
            set
            {
                if (isFaulted != value)
                {
                    isFaulted = value;
                    OnPropertyChanged("IsFaulted");
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true for a TitanNet node whose name starts
        /// with "Broadcast", or for any TitanWing node.
        /// </summary>
        public bool CanBeAddedToMultipleDmxLines
        {
            get
            {
                return (this.Type == DmxNodeTypes.TitanNet) &&
                    this.Name.StartsWith("Broadcast") ||
                    this.Type == DmxNodeTypes.TitanWing;
            }
        }

        private ObservableCollection<DmxPropertyViewModel> properties = new ObservableCollection<DmxPropertyViewModel>();
        public ObservableCollection<DmxPropertyViewModel> DmxNodeProperties
        {
            get { return properties; }
            set
            {
                if (properties != value)
                {
                    properties = value;
                    OnPropertyChanged("DmxNodeProperties");
                }
            }
        }

        private Acw.Titan.DmxNodeTypes type;
        /// <summary>
        /// Also notifies Protocol, which is derived from Type's description.
        /// </summary>
        public Acw.Titan.DmxNodeTypes Type
        {
            get { return this.type; }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.OnPropertyChanged("Type");
                    this.OnPropertyChanged("Protocol");
                }
            }
        }

        public string Protocol
        {
            get
            {
                return this.Type.GetDescription();
            }
        }

        /// <summary>
        /// UpdateNode sets this to None when the node's identity changes.
        /// </summary>
        private ActionMode assignMode;
        public ActionMode AssignMode
        {
            get { return assignMode; }
            set
            {
                if (assignMode != value)
                {
                    assignMode = value;
                    this.OnPropertyChanged("AssignMode");
                }
            }
        }

        /// <summary>
        /// Backing field for NodePropertiesOnView.
        /// </summary>
        private bool propertiesOpen;
        public bool NodePropertiesOnView
        {
            get { return propertiesOpen; }
            set
            {
                if (propertiesOpen != value)
                {
                    propertiesOpen = value;
                    this.OnPropertyChanged("NodePropertiesOnView");
                }
            }
        }

        private string dfeNodeName = string.Empty;

        public string DfeNodeName
        {
            get { return dfeNodeName; }
            set
            {
                if (dfeNodeName != value)
                {
                    dfeNodeName = value;
                    this.OnPropertyChanged("DfeNodeName");
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
