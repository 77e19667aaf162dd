/*
 * Base view model for a lookup editor built from a parent and a child fixture attribute. Setting
 * either attribute moves its event subscriptions from the old attribute to the new one. Each event
 * posts a RefreshModels call to the dispatcher captured at construction, so derived classes
 * rebuild their lists on that thread. Disposing clears both attributes, which removes the
 * subscriptions. Derived classes supply the function lists, legend visibility and refresh logic.
 */
using System.Windows;
using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Screens.Touch.Controls.AttributeEditor.LookupControl;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    public abstract class LookupControlViewModel : AttributeControlViewModel
    {
        /// <summary>
        /// Static, so one DataTemplate is shared by every lookup view model.
        /// </summary>
        private static DataTemplate template = null;

        public LookupControlViewModel()
        {
            // Captures the constructing thread's dispatcher. Attribute events are forwarded
            // through it, so construct the view model on the thread that owns the UI.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        private Dispatcher Dispatcher { get; set; }

        protected override DependencyProperty UserControlBindingProperty
        {
            get { return LookupControl.LookupControl.ViewModelProperty; }
        }

        protected override System.Type UserControlType
        {
            get { return typeof(LookupControl.LookupControl); }
        }

        protected override DataTemplate Template
        {
            set { template = value; }
            get { return template; }
        }

        private FixtureAttribute parentAttribute;
        public FixtureAttribute ParentAttribute
        {
            get
            {
                return parentAttribute;
            }
            set
            {
                // Unsubscribes from the old attribute before replacing it, so an attribute that
                // has been swapped out stops triggering refreshes here. SelectedFunctionChanged is
                // wired only when FunctionLegendLookup is null, and unhooking tests the same
                // condition. An attribute with null ControlInfo is stored but not subscribed.
                if (this.parentAttribute != value)
                {
                    if (this.parentAttribute != null && this.parentAttribute.ControlInfo != null)
                    {
                        this.parentAttribute.FilteredFunctionsChanged -= Control_Updated;
                        if (parentAttribute.FunctionLegendLookup == null)
                        {
                            this.parentAttribute.SelectedFunctionChanged -= Control_Updated;
                        }
                    }
                    this.parentAttribute = value;
                    if (this.parentAttribute != null && this.parentAttribute.ControlInfo != null)
                    {
                        this.parentAttribute.FilteredFunctionsChanged += Control_Updated;
                        if (parentAttribute.FunctionLegendLookup == null)
                        {
                            this.parentAttribute.SelectedFunctionChanged += Control_Updated;
                        }
                    }
                }
            }
        }

        private FixtureAttribute childAttribute;
        public FixtureAttribute ChildAttribute
        {
            get
            {
                return this.childAttribute;
            }
            set
            {
                if (this.childAttribute != value)
                {
                    if (this.childAttribute != null && this.childAttribute.ControlInfo != null)
                    {
                        this.childAttribute.FilteredFunctionsChanged -= Control_Updated;
                        if (childAttribute.FunctionLegendLookup == null)
                        {
                            this.childAttribute.SelectedFunctionChanged -= Control_Updated;
                        }
                    }
                    this.childAttribute = value;
                    if (this.childAttribute != null && this.childAttribute.ControlInfo != null)
                    {
                        this.childAttribute.FilteredFunctionsChanged += Control_Updated;
                        if (childAttribute.FunctionLegendLookup == null)
                        {
                            this.childAttribute.SelectedFunctionChanged += Control_Updated;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The refresh is posted rather than run inline, so it happens after the raising code
        /// returns. Several events in a row queue several refreshes.
        /// </summary>
        void Control_Updated(object sender, System.EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.RefreshModels();
            }));
        }

        private string parentControlName = string.Empty;
        public string ParentControlName
        {
            get
            {
                return this.parentControlName;
            }
            set
            {
                // PropertyChanged is raised only on an actual change.
                if (this.parentControlName != value)
                {
                    this.parentControlName = value;
                    this.OnPropertyChanged("ParentControlName");
                }
            }
        }

        private string childControlName = string.Empty;
        public string ChildControlName
        {
            get
            {
                return this.childControlName;
            }
            set
            {
                if (this.childControlName != value)
                {
                    this.childControlName = value;
                    this.OnPropertyChanged("ChildControlName");
                }
            }
        }

        /// <summary>
        /// When set, the derived class pushes the new value to the existing child function models.
        /// </summary>
        public abstract bool ShowChildLegends { get; set; }

        /// <summary>
        /// Public entry point called once the attributes are set. It fills the names and then the
        /// models.
        /// </summary>
        public abstract void RefreshDisplayProperties();
        /// <summary>
        /// Called for each attribute event through the dispatcher, and by RefreshDisplayProperties.
        /// </summary>
        protected abstract void RefreshModels();

        protected override void OnDispose()
        {
            // Nulling both attributes runs the setters' unsubscribe paths before base disposal.
            this.ParentAttribute = null;
            this.ChildAttribute = null;
            base.OnDispose();
        }
    }
}
