using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Property;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    /// <summary>
    /// Abstract model for all UI bindable properties of an effect that can be graphically represented. 
    /// Properties can have a linked description that becomes visible to the user.
    /// If several elements are selected that contain this property, this model stores each value/model.  
    /// 
    /// A property can either be an attribute of the effect or a subprocess of it, i.e. the execute shape or stack ordering of sub effects.
    /// A property can be linked to one or more elements, i.e. phase or width of one or more primitives.
    /// </summary>
    public abstract class ElementPropertyViewModel : ViewModelBase, IComparable
    {
        /// <summary>
        /// Selected containers; the first entry is the context element whose values the view model
        /// shows.
        /// </summary>
        private List<ElementMultiPropertyContainer> selectedProperties;

        public ElementPropertyViewModel()
        {

        }

        /// <summary>Raises PropertyChanged for the property the expression names, as in () => Colour.</summary>
        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            OnPropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
        }

        /// <summary>
        /// Only the first container's properties are subscribed (note the break), so only changes
        /// from the context element refresh this model. The parameterless constructor leaves
        /// SelectedElements and WheelAssignments null.
        /// </summary>
        public ElementPropertyViewModel(IEnumerable<ElementMultiPropertyContainer> properties)
        {
            selectedProperties = new List<ElementMultiPropertyContainer>(properties);
            WheelAssignments = new List<ElementPropertyViewModel>();
            foreach (ElementMultiPropertyContainer element in SelectedElements)
            {
                foreach (MenuProperty property in element.Properties)
                {
                    property.ValueChanged += OnSelectedPropertiesValueChanged;
                }
                break;
            }
            // Virtual call from the base constructor: overrides run before derived constructor
            // bodies and field setup.
            InitialiseProperties();
        }

        /// <summary>
        /// Called when the view model properties needs to be initialised from the assigned properties / SelectedElements
        /// </summary>
        protected virtual void InitialiseProperties()
        {
 
        }

        /// <summary>
        /// Called when the value of any of the source properties of this ViewModel are changed, write back the value to the ViewModel if this change wasn't
        /// invoked by the View via the UserValue property.
        /// </summary>
        /// <param name="sender">The object that invoked this change notification</param>
        /// <param name="e">The event args describing the change</param>
        protected virtual void OnSelectedPropertiesValueChanged(object sender, EventArgs e)
        {
            
        }

        protected override void OnDispose()
        {
            try
            {
                // Unsubscribes from every container. Removing a handler that was never added has
                // no effect, so containers past the first are harmless here.
                foreach (ElementMultiPropertyContainer element in SelectedElements)
                {
                    foreach (MenuProperty property in element.Properties)
                    {
                        property.ValueChanged -= OnSelectedPropertiesValueChanged;
                    }
                }
            }
            finally
            {
                base.OnDispose();
            }
        }

        /// <summary>
        /// Returns the first of the currently selected elements
        /// </summary>
        public ElementMultiPropertyContainer ContextElement
        {
            get
            {
                if (SelectedElements != null && SelectedElements.Count > 0)
                {
                    return SelectedElements[0];
                }
                return null;
            }
        }

        public IReadOnlyList<ElementMultiPropertyContainer> SelectedElements
        {
            get
            {
                return selectedProperties;
            }
        }

        public static ElementPropertyViewModel GetPropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
        {
            ElementPropertyViewModel model = null;
            // The model type is chosen from the first property of the first container only. An
            // empty sequence throws; an unmatched type returns null.
            var firstElementProperty = properties.First().Properties.First();

            var valueType = firstElementProperty.GetValueType();
            if (valueType == typeof(double))
            {
                model = new ElementDoublePropertyViewModel(properties);
            }
            else if (valueType == typeof(int))
            {
                // These two int Ids get a selector model, seeded with the property's default
                // instead of the plain int model.
                if (firstElementProperty.Id == "SourceSurface" || firstElementProperty.Id == "PhaseMaster")
                {
                    model = new ElementSourceSurfacePropertyViewModel(properties)
                    {
                        SelectorPropertyId = firstElementProperty.Id,
                        DefaultValue = (int)firstElementProperty.DefaultValue
                    };
                }
                else
                {
                    model = new ElementPropertyIntViewModel(properties);
                }
            }
            else if (valueType == typeof(string))
            {
                model = new ElementStringPropertyViewModel(properties);
            }
            else if (valueType == typeof(bool))
            {
                model = new ElementOnOffPropertyViewModel(properties);
            }
            else if (valueType == typeof(AcwBeatCount))
            {
                model = new ElementBeatCountPropertyViewModel(properties);
            }
            else if (valueType == typeof(AcwRunShapeOnSubFixtures))
            {
                model = new ElementRunOnSubFixturesPropertyViewModel(properties);
            }
            else if (firstElementProperty.Id == "EffectGroups")
            {
                model = new ElementGroupsPropertyViewModel(properties);
            }
            return model;
        }

        public static ElementPropertyViewModel GetPropertyViewModel(ElementPropertyContainer property)
        {
            return GetPropertyViewModel(new[] { property });
        }

        protected virtual void OnValueChanged()
        {

        }

        public virtual IEnumerable<string> BoundPropertyIds
        {
            get
            {
                // Throws when there is no context element.
                return ContextElement.Properties.Select(p => p.Id);
            }
        }

        string name = null;
        /// <summary>
        /// Gets or sets Name, the display name of the property
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        string displayValue;
        /// <summary>
        /// gets or sets DisplayValue, this value is bound to the controls displayed to the user
        /// </summary>
        public string DisplayValue
        {
            get { return displayValue; }
            set
            {
                if (displayValue != value)
                {
                    displayValue = value;
                    OnPropertyChanged("DisplayValue");
                }
            }
        }

        string description;
        /// <summary>
        /// gets or sets Description, the description shown to the user
        /// </summary>
        public string Description
        {
            get { return description; }
            set 
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        bool descriptionOpen;
        /// <summary>
        /// gets or sets DescriptionOpen, the state of the popup handling the description 
        /// </summary>
        public bool DescriptionOpen
        {
            get { return descriptionOpen; }
            set 
            {
                if (descriptionOpen != value)
                {
                    descriptionOpen = value;
                    OnPropertyChanged("DescriptionOpen");
                }
            }
        }

        protected virtual string DisplayGroup
        {
            get
            {
                var firstPropertyMulti = SelectedElements.FirstOrDefault();
                if (firstPropertyMulti != null)
                {
                    var firstproperty = firstPropertyMulti.Properties.FirstOrDefault();
                    if (firstproperty != null)
                    {
                        return firstproperty.DisplayGroup;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The display index, used to sort the properties of a single element, i.e. for all properties, sort by DisplayGroup and then by DisplayIndex
        /// </summary>
        protected virtual double DisplayIndex
        {
            get
            {
                var firstPropertyMulti = SelectedElements.FirstOrDefault();
                if (firstPropertyMulti != null)
                {
                    var firstproperty = firstPropertyMulti.Properties.FirstOrDefault();
                    if (firstproperty != null)
                    {
                        return firstproperty.DisplayIndex;
                    }
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Orders by display group, then display index, then name. Objects of other types throw.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (!(obj is ElementPropertyViewModel))
                throw new NotImplementedException();
            var otherValue = (ElementPropertyViewModel) obj;
            var compare = String.Compare(DisplayGroup, otherValue.DisplayGroup);
            // String.Compare puts null or empty first. Negating puts ungrouped properties after
            // grouped ones. Example: null against "Colour" is negative, flipped to positive. Two
            // empty groups still compare as 0.
            if (String.IsNullOrEmpty(DisplayGroup) || String.IsNullOrEmpty(otherValue.DisplayGroup))
                compare *= -1;
            if (compare == 0)
                compare = DisplayIndex.CompareTo(otherValue.DisplayIndex);
            // Names break ties only when both are present; otherwise equal group and index compare
            // as 0.
            if (compare == 0 && this.Name != null && otherValue.Name != null)
                compare = this.Name.CompareTo(otherValue.Name);
            return compare;
        }


        internal void ResetValue()
        {
            foreach (ElementMultiPropertyContainer element in SelectedElements)
            {
                element.ResetValue();
            }
        }


        public virtual bool SupportsWheelAssign
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Callers must check SupportsWheelAssign first.
        /// </summary>
        public virtual void IncrementValue(double amount, bool shiftEnabled)
        {
            throw new NotImplementedException("IncrementValue not implemented for this ViewModel type - Shouldn't be called if SupportsWheelAssign is false");
        }

        public virtual void StepValue(double delta, bool shiftEnabled)
        {
            throw new NotImplementedException("StepValue not implemented for this ViewModel type - Shouldn't be called if SupportsWheelAssign is false");
        }

        public IList<ElementPropertyViewModel> WheelAssignments
        {
            get;
            protected set;
        }

        bool activeOnWheels;

        public bool ActiveOnWheels 
        {
            get
            {
                return activeOnWheels;
            }
            set
            {
                if (activeOnWheels != value)
                {
                    activeOnWheels = value;
                    OnPropertyChanged("ActiveOnWheels");
                }
            }
        }


        bool hasTextFocus;

        /// <summary>
        /// Determins if this Element Property has text focus.
        /// This is in the case when the wheels are being used to enter a value for this and other element propeties
        /// so that this can be represented with a text entry control rather than the normal controls.
        /// </summary>
        public bool HasTextFocus 
        {
            get
            {
                return hasTextFocus;
            }
            set
            {
                if (hasTextFocus != value)
                {
                    hasTextFocus = value;
                    OnPropertyChanged("HasTextFocus");
                }
            }
        }

        /// <summary>
        /// Adds the passed property to this ViewModel
        /// </summary>
        /// <param name="elementMultiPropertyContainer">The property to add to this ViewModel</param>
        internal void Add(ElementMultiPropertyContainer elementMultiPropertyContainer)
        {
            // Subscribes only when this becomes the first container, matching the constructor's
            // context-element-only subscription.
            if (selectedProperties.Count == 0)
            {
                foreach (MenuProperty property in elementMultiPropertyContainer.Properties)
                {
                    property.ValueChanged += OnSelectedPropertiesValueChanged;
                }
            }
            this.selectedProperties.Add(elementMultiPropertyContainer);
        }

        /// <summary>
        /// Assigns this type of ElementPropertyViewModel from the list of all passed viewmodels, and across the provided number of wheels
        /// the property of this type were created for.
        /// This enables each ElementPropertyViewModel to identify all the other child ElementPropertyViewModels that will be controlled by
        /// the current wheels.
        /// </summary>
        /// <param name="propertyModels"></param>
        public static void AssignWheels(List<ElementPropertyViewModel> propertyModels, int numberOfWheels)
        {
            // Zero wheels leaves existing assignments unchanged and avoids the division by
            // numberOfWheels below.
            if (numberOfWheels == 0)
                return;

            // Only wheel-capable models take part. Each display group is paged separately.
            // Example: 3 wheels and a group of 5 gives models 0 to 2 the page [0,1,2] and models 3
            // and 4 the page [3,4].
            foreach (var viewModels in propertyModels.Where(m => m.SupportsWheelAssign).GroupBy(m => m.DisplayGroup).ToList())
            {
                var viewModelList = viewModels.ToList();
                int offset = 0;
                foreach (var viewModel in viewModelList)
                {
                    // Build up a list of the view model currently being assigned, and all other view models that belong to the same group
                    //  - wheels are assigned based on ViewModel fixture parameter type (of Source) grouped together.  
                    //       (Effect 1)                     (Effect 2)
                    // Param 1 - Phase      Width   menu item      Phase       Width  
                    //                      Intensity              Direction   Intensity
                    //
                    //   Wheel1 -----------V1     V2   ------------V3 ----------V4

                    List<ElementPropertyViewModel> childViewModels = new List<ElementPropertyViewModel>();
                    for (int iWheelDisplayed = 0, iParam = ((offset / numberOfWheels) * numberOfWheels); // offset is the current vm being assigned, offset/numberOfWheels is integer division giving eg:  0,0,1 for offsets 0,1,2 for 3 wheels 
                                                                                                            //  therefore (offset / numberOfWheels ) * numberOfWheels gives us 0, 0, 3 for offsets  0,1,2
                                                                                                            // which is exacyly which view model offset we need to assign to all current wheels
                                                                                                            // then when going forwards, numberOfWheels are added to this offset
                         iParam < viewModelList.Count && iWheelDisplayed < numberOfWheels; 
                         iParam++, iWheelDisplayed++)
                    {
                        childViewModels.Add(viewModelList[iParam]);
                    }

                    // Each model in a page gets its own copy of the page list.
                    viewModel.AssignWheels(childViewModels);
                    ++offset;
                }
            }
        }

        private void AssignWheels(List<ElementPropertyViewModel> wheelGroup)
        {
            if (wheelGroup != null)
            {
                // Puts this model first and keeps the others in page order. Example: page [A,B,C]
                // for B becomes [B,A,C].
                var list = new List<ElementPropertyViewModel>(wheelGroup.Count) { this };
                foreach (var m in wheelGroup.Where(m => m != this))
                {
                    list.Add(m);
                }
                WheelAssignments = list;
            }
            else
            {
                // A null group clears the assignments.
                WheelAssignments = wheelGroup; 
            }
        }

    }

    public abstract class ElementPropertyViewModel<TValue> : ElementPropertyViewModel
    {
        public ElementPropertyViewModel(IEnumerable<ElementPropertyContainer> properties) : base(properties)
        {
            // SelectedElements is already set by the base constructor. The context element's first
            // property must be a MenuProperty of TValue, or the cast in ContextMenuProperty
            // throws.
            Name = ContextMenuProperty.DisplayName;
            
            // Non-user set, so nothing is written back during construction.
            Value = ContextMenuProperty.Value;
            
            MinValue = ContextMenuProperty.MinValue;
            MaxValue = ContextMenuProperty.MaxValue;
            VisibilityMode = ContextMenuProperty.Visible;
            Description = ContextMenuProperty.Description == null ? String.Empty : ContextMenuProperty.Description;
            // Called explicitly because SetValue skips OnValueChanged when the value equals
            // default. Example: an int property at 0 would otherwise never get its DisplayValue.
            OnValueChanged();
        }


        protected override void OnSelectedPropertiesValueChanged(object sender, EventArgs e)
        {
            base.OnSelectedPropertiesValueChanged(sender, e);
            // Source properties must raise ActionParameterChangedEventArgs, or this cast throws.
            var changedArgs = (ActionParameterChangedEventArgs) e;
            // A user-authored change on a subscribed property is applied as an absolute user edit,
            // so it spreads to every selected element. Other changes only refresh the shown value,
            // and only when they come from the context property.
            if (changedArgs.Author == MenuPropertyAuthorCredentials.User)
            {
                SetValue((TValue)changedArgs.NewValue, true, proportional: false);
            }
            else if (sender == ContextMenuProperty)
            {
                Value = (TValue)changedArgs.NewValue;
            }
        }

        public MenuProperty<TValue> ContextMenuProperty
        {
            get
            {
                // Only the first property of the context element is read.
                return (MenuProperty<TValue>)ContextElement.Properties[0];
            }
        }


        private TValue currentValue;

        public virtual TValue Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                SetValue(value, user: false, proportional: false);
            }
        }

        public void SetValue(TValue value, bool user, bool proportional)
        {
            // Runs only on a real change. Null to null is no change. Non-null values compare with
            // Equals.
            if ((currentValue == null && value != null) || (currentValue != null && !currentValue.Equals(value)))
            {
                if (user)
                {
                    if (proportional)
                    {
                        // Must run before currentValue is replaced, because the difference needs
                        // the old value.
                        WriteBackDifference(currentValue, value);
                    }
                    else
                    {
                        // Absolute path: every selected element gets the same value and must be an
                        // ElementPropertyContainer.
                        foreach (ElementMultiPropertyContainer element in SelectedElements)
                        {
                            ((ElementPropertyContainer)element).WriteBack(value);
                        }
                    }
                }
                currentValue = value;
                OnPropertyChanged("Value");
                // While IsBeingEdited, Value is still announced, but OnValueChanged and the
                // UserValue notification are held back.
                if (!IsBeingEdited)
                {
                    OnValueChanged();
                    OnPropertyChanged("UserValue");
                }
                    
            }
        }

        internal bool IsBeingEdited { get; set; }

        /// <summary>
        /// This is the value used when the user changes the value.  Letting the user handle wrapping / proportional value setting, all other uses will
        /// update the value from Titan, using the actual value.
        /// </summary>
        public virtual TValue UserValue 
        { 
            get
            {
                return currentValue;
            }
            set
            {
                SetValue(value, user: true, proportional: false);
            }
        }

        public TValue MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                // No check that Value lies within the range. The notification fires even when the
                // value is unchanged.
                minValue = value;
                OnPropertyChanged("MinValue");
            }
        }

        public TValue MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                OnPropertyChanged("MaxValue");
            }
        }
        private TValue minValue;
        private TValue maxValue;
        private VisibilityMode visibilityMode;
    
        protected abstract void WriteBackDifference(TValue oldValue, TValue newValue);

        public VisibilityMode VisibilityMode
        {
            get
            {
                return visibilityMode;
            }
            set
            {
                if (visibilityMode != value)
                {
                    visibilityMode = value;
                    OnPropertyChanged("VisibilityMode");
                }
            }
        }

        protected override string DisplayGroup
        {
            get
            {
                return ContextMenuProperty.DisplayGroup;
            }
        }

        protected override double DisplayIndex
        {
            get
            {
                return ContextMenuProperty.DisplayIndex;
            }
        }


        public override void IncrementValue(double amount, bool shiftEnabled)
        {
            // Every entry must be an ElementPropertyContainer, or the foreach cast throws.
            foreach (ElementPropertyContainer ele in SelectedElements)
            {
                ele.IncrementValue(amount, shiftEnabled);
            }
        }


        public override void StepValue(double delta, bool shiftEnabled)
        {
            foreach (ElementPropertyContainer ele in SelectedElements)
            {
                ele.StepValue(delta, shiftEnabled);
            }
        }
    }
}
