/*
 * View model behind one attribute editor tile. It resolves an attribute from the assigned control
 * info, listens to that attribute's events and shows its functions as a list of
 * UniversalAttributeFunctionViewModel items. Attribute events may be raised on any thread, so each
 * handler queues its work on the dispatcher of the thread that built the view model. The
 * programmer flags are read first and the list is rebuilt afterwards. The control's code-behind
 * calls SetValue and SetProgrammer, which forward to ControlSetter and also update the item state
 * at once.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.ObjectModel;

using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.UniversalControl
{
    public class UniversalAttributeControlViewModel : AttributeControlViewModel
    {
        private FixtureControlStateInfo info;
        private IAttribute attribute;

        private ObservableCollection<UniversalAttributeFunctionViewModel> functions = new ObservableCollection<UniversalAttributeFunctionViewModel>();
        private bool programmer;
        private bool abprogrammer;
        private bool off;
        private bool on;
        private bool frozen;

        /// <summary>
        /// Dispatcher of the constructing thread; all list and flag updates that come from
        /// attribute events are queued on it.
        /// </summary>
        Dispatcher Dispatcher { get; set; }

        public UniversalAttributeControlViewModel()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// ControlSetter is used to resolve the attribute, so it must be set before this property.
        /// CreateViewModel does this by assigning ControlSetter first in its object initializer.
        /// </summary>
        public FixtureControlStateInfo ControlInfo
        {
            get { return this.info; }
            set
            {
                if (this.info != value)
                {
                    this.info = value;

                    Attribute = ControlSetter.GetFixtureAttribute(info); 
                    
                    if(info!=null)
                    {
                        this.Name = ControlInfo.ControlInfo.Name;
                    }

                    OnPropertyChanged("ControlInfo");
                }
            }
        }

        /// <summary>
        /// Changing the attribute moves the three event subscriptions from the old object to the
        /// new one. The old attribute is disposed, so this view model owns whatever is assigned
        /// here.
        /// </summary>
        public IAttribute Attribute
        {
            get { return attribute; }
            set
            {
                if (this.attribute != value)
                {
                    if (attribute != null)
                    {
                        if (attribute is IFixtureAttribute)
                        {
                            IFixtureAttribute f = attribute as IFixtureAttribute;
                            f.FilteredFunctionsChanged -= attribute_FilteredFunctionsChanged;
                            f.ProgrammerChanged -= attribute_ProgrammerChanged;

                            f.SelectedFunctionChanged -= attribute_SelectedFunctionChanged;
                        }

                        attribute.Dispose();
                    }

                    attribute = value;

                    if (attribute != null)
                    {
                        if (attribute is IFixtureAttribute)
                        {
                            IFixtureAttribute f = attribute as IFixtureAttribute;
                            f.FilteredFunctionsChanged += attribute_FilteredFunctionsChanged;
                            f.ProgrammerChanged += attribute_ProgrammerChanged;

                            f.SelectedFunctionChanged += attribute_SelectedFunctionChanged;
                        }
                    }

                    // Setup is queued rather than run at once, so it runs on the dispatcher
                    // thread.
                    Dispatcher.BeginInvoke((Menus.VoidHandler)Initialise);
                }
            }
        }

        /// <summary>
        /// Flags come first because BuildFunctionList checks Off and Frozen and copies Programmer
        /// and ABProgrammer into each item.
        /// </summary>
        void Initialise()
        {
            ProgrammerChanged();
            BuildFunctionList();
        }

        void attribute_SelectedFunctionChanged(object sender, EventArgs<bool> e)
        {
            Dispatcher.BeginInvoke((Menus.VoidHandler)SelectedFunctionChanged);
        }

        /// <summary>
        /// Marks the single matching item as selected; the Selected setter of each item then
        /// refreshes its caption.
        /// </summary>
        void SelectedFunctionChanged()
        {
            foreach( UniversalAttributeFunctionViewModel function in Functions)
            {
                function.Selected = function.Function == Attribute.SelectedFunction;
            }
        }


        void attribute_ProgrammerChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Menus.VoidHandler)ProgrammerChanged);
        }

        /// <summary>
        /// Programmer is true if the level, the fade or the delay is held in the context
        /// programmer. Only the level counts for ABProgrammer.
        /// </summary>
        void ProgrammerChanged()
        {
            IFixtureAttribute fixtureAttribute = Attribute as IFixtureAttribute;

            if(fixtureAttribute!=null)
            {
                this.Programmer = fixtureAttribute.LevelInContextProgrammer || fixtureAttribute.FadeInProgrammer || fixtureAttribute.DelayInProgrammer;
                this.ABProgrammer = fixtureAttribute.LevelInABProgrammer;
                this.Off = fixtureAttribute.LevelOff;
                this.On = fixtureAttribute.LevelOn;
                this.Frozen = fixtureAttribute.Frozen;
            }
        }

        void attribute_FilteredFunctionsChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Menus.VoidHandler)BuildFunctionList);
        }

        public ObservableCollection<UniversalAttributeFunctionViewModel> Functions
        {
            get { return functions; }
            protected set { if (this.functions != value) { this.functions = value; OnPropertyChanged("Functions"); } }
        }

        /// <summary>
        /// Brings Functions in line with the attribute. Existing items are updated by index,
        /// missing ones are appended and extra ones are removed from the end. Example: with 5 items
        /// and 3 attribute functions, items 0 to 2 are updated and 2 are removed.
        /// </summary>
        private void BuildFunctionList()
        {
            if(ControlInfo==null)
            {
                ClearFunctions();
                return;
            }

            // Off or Frozen turns the list into one placeholder item with no Function; when both
            // are set, Off wins the caption.
            if (Off || Frozen)
            {
                ClearFunctions();

                var vm = new UniversalAttributeFunctionViewModel();

                vm.DisplayString = Off ? "Off" : "Frozen";
                vm.Selected = true;
                vm.Programmer = Programmer;
                vm.ABProgrammer = ABProgrammer;

                Functions.Add(vm);

                return;
            }



            var i = 0;


            IFixtureAttribute fixtureAttribute = Attribute as IFixtureAttribute;

            if(fixtureAttribute!=null)
            {
                  foreach (FixtureFunction function in fixtureAttribute.Functions)
                {
                    if (i >= Functions.Count)
                    {
                        Functions.Add(new UniversalAttributeFunctionViewModel());
                    }

                    UniversalAttributeFunctionViewModel vm = Functions[i];

                    vm.Function = function;

                    vm.Selected = function == Attribute.SelectedFunction;
                    vm.Programmer = Programmer;
                    vm.ABProgrammer = ABProgrammer;





                    i++;
                }

            }// Not a fixture attribute
            else
            {
                { 
                    if (i >= Functions.Count)
                    {
                        Functions.Add(new UniversalAttributeFunctionViewModel());
                    }

                    UniversalAttributeFunctionViewModel vm = Functions[i];

                    vm.Function = Attribute.SelectedFunction;

                    vm.Selected = true;
                    vm.Programmer = Programmer;
                    vm.ABProgrammer = ABProgrammer;





                    i++;
                }

            }

            

            // Removes leftover items from an earlier, longer list; after the loop the count equals
            // i.
            while (i < Functions.Count)
            {
                Functions.RemoveAt(Functions.Count - 1);
            }
        }

        /// <summary>
        /// Each item is disposed before removal, so its function and swatch subscriptions are
        /// released.
        /// </summary>
        void ClearFunctions()
        {
            foreach (var vm in Functions)
            {
                vm.Dispose();
            }

            Functions.Clear();
        }

        /// <summary>
        /// A change is pushed to every item, so their highlight follows the attribute's programmer
        /// state.
        /// </summary>
        public bool Programmer
        {
            get { return programmer; }
            set { if (this.programmer != value)
                {
                    this.programmer = value;

                    OnPropertyChanged("Programmer");

                    foreach(var function in Functions)
                    {
                        function.Programmer = programmer;
                    }
                }
            }
        }


        public bool ABProgrammer
        {
            get { return abprogrammer; }
            set
            {
                if (this.abprogrammer != value)
                {
                    this.abprogrammer = value;

                    OnPropertyChanged("ABProgrammer");

                    foreach (var function in Functions)
                    {
                        function.ABProgrammer = abprogrammer;
                    }


                }
            }
        }


        /// <summary>
        /// True when the attribute is in either programmer. The control uses it to decide whether a
        /// press on the selected function removes it.
        /// </summary>
        public bool AnyProgrammer
        {
            get { return Programmer || ABProgrammer; }
        }


        /// <summary>
        /// Off, On and Frozen each rebuild the list when they change, since Off and Frozen decide
        /// between the placeholder and the real functions.
        /// </summary>
        public bool Off
        {
            get { return off; }
            set { if(this.off!=value)
                {
                    this.off = value;
                    OnPropertyChanged("Off");

                    BuildFunctionList();
                } }
        }

        public bool On
        {
            get { return on; }
            set
            {
                if (this.on != value)
                {
                    this.on = value;
                    OnPropertyChanged("On");

                    BuildFunctionList();
                }
            }
        }

        public bool Frozen
        {
            get { return frozen; }
            set { if (this.frozen != value)
                {
                    this.frozen = value;
                    OnPropertyChanged("Frozen");

                    BuildFunctionList();
                }
            }
        }

        /// <summary>
        /// Clearing ControlInfo goes back through its setter, so the attribute is resolved again
        /// and a replaced attribute is unsubscribed and disposed. Then the items are disposed.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            this.ControlInfo = null;

            ClearFunctions();
        }

        public override string ToString()
        {
            if(ControlInfo!=null)
            {
                return "Universal " + Name + " Control";
            }

            return "Univeral Unbound";
        }

        protected override Type UserControlType => typeof(UniversalAttributeControl);

        protected override DependencyProperty UserControlBindingProperty => UniversalAttributeControl.ControlViewModelProperty;

        /// <summary>
        /// Static, so all instances share one DataTemplate.
        /// </summary>
        private static DataTemplate template;

        protected override DataTemplate Template { get => template; set { template = value; } }

        /// <summary>
        /// Sends the value for fixture attributes only. It then marks the first item with that
        /// function id as selected and in the programmer at once, without waiting for the
        /// attribute's events.
        /// </summary>
        internal void SetValue(int functionId, float value)
        {
            if (Attribute != null)
            {
                IFixtureAttribute fixtureAttribute = Attribute as IFixtureAttribute;

                if(fixtureAttribute!=null)
                {
                    ControlSetter.SetControlValue(fixtureAttribute, functionId, value);
                }

                foreach (UniversalAttributeFunctionViewModel function in Functions)
                {
                    if (function.Function.Id == functionId)
                    {
                        function.Selected = true;
                        function.Programmer = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for attributes that are not fixture attributes. Otherwise it sends the
        /// programmer state for the attribute's control id and mirrors it in Programmer.
        /// </summary>
        internal void SetProgrammer(bool programmer)
        {
            IFixtureAttribute fixtureAttribute = Attribute as IFixtureAttribute;

            if (fixtureAttribute != null)
            {
                ControlSetter.SetControlProgrammer(fixtureAttribute.ControlId, programmer);
                this.Programmer = programmer;
            }
        }
    }

}
