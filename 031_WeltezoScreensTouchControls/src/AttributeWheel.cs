using System;
using System.Collections.Generic;
using Weltezo.Menus;
using System.Windows;
using System.Windows.Threading;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.ExceptionHandling;
using ObjectHandler = Weltezo.Titan.Controllers.ObjectHandler;


namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Wheel that shows one fixture attribute: its name, the selected function's value and caption,
    /// a strip of neighbouring functions and the programmer state flags. Changes from the attribute
    /// and its selected function are applied on the dispatcher thread.
    /// </summary>
    public class AttributeWheel : AttributeWheelBase, IDisposable
    {
        /// <summary>
        /// Returned by TypeId and passed by AttributeWheelView to OnApplyTemplateBase, so both
        /// sides must keep this same string.
        /// </summary>
        public const string ItemTypeId = "ValueWheel";

        public override string TypeId
        {
            get
            {
                return ItemTypeId;
            }
        }

        #region Callbacks
        private EventHandler levelChangedCallback;
        private EventHandler selectedFunctionChangedCallback;
        private EventHandler filteredFunctionsChangedCallback;
        private EventHandler programmerLevelChangedCallback;
        #endregion Callbacks

        #region Dependency Properties
        /// <summary>
        /// The panel of function icons.
        /// </summary> 
        public static readonly DependencyProperty VisibleFunctionListProperty = DependencyProperty.Register("VisibleFunctionList",
                                                                 typeof(List<FixtureFunction>),
                                                                 typeof(AttributeWheel));

        /// <summary>
        /// The state of the attribute level.
        /// </summary>
        public static readonly DependencyProperty IsAttributeLevelOffProperty = DependencyProperty.Register("IsAttributeLevelOff",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The state of the attribute level.
        /// </summary>
        public static readonly DependencyProperty IsAttributeLevelOnProperty = DependencyProperty.Register("IsAttributeLevelOn",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));
        /// <summary>
        /// The state of the attribute frozen state.
        /// </summary>
        public static readonly DependencyProperty IsAttributeFrozenProperty = DependencyProperty.Register("IsAttributeFrozen",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The state of the crossfade mode.
        /// </summary>
        public static readonly DependencyProperty IsAttributeXFadeProperty = DependencyProperty.Register("IsAttributeXFade",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The state of the playback priority.
        /// </summary>
        public static readonly DependencyProperty IsPlaybackPriorityProperty = DependencyProperty.Register("IsPlaybackPriority",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The state of the attribute limit.
        /// </summary>
        public static readonly DependencyProperty IsAttributeLimitedProperty = DependencyProperty.Register("IsAttributeLimited",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The state of the level being in the programmer.
        /// </summary>
        public static readonly DependencyProperty IsLevelInThisProgrammerProperty = DependencyProperty.Register("IsLevelInThisProgrammer",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The state of the level being in any programmer.
        /// </summary>
        public static readonly DependencyProperty IsLevelInAnyProgrammerProperty = DependencyProperty.Register("IsLevelInAnyProgrammer",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));
        /// <summary>
        /// The state of the level being A&B.
        /// </summary>
        public static readonly DependencyProperty IsLevelInABProgrammerProperty = DependencyProperty.Register("IsLevelInABProgrammer",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The state of the level being B.
        /// </summary>
        public static readonly DependencyProperty IsLevelInBlindProgrammerProperty = DependencyProperty.Register("IsLevelInBlindProgrammer",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));
        /// <summary>
        /// The state of the attribute effects being blocked.
        /// </summary>
        public static readonly DependencyProperty IsAttributeEffectBlockedProperty = DependencyProperty.Register("IsAttributeEffectBlocked",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));
        /// <summary>
        /// The state of the attribute effects being unblocked.
        /// </summary>
        public static readonly DependencyProperty IsAttributeEffectUnblockedProperty = DependencyProperty.Register("IsAttributeEffectUnblocked",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(false));

        /// <summary>
        /// The value of the currently controlled attribute.
        /// </summary>
        public static readonly DependencyProperty AttributeLevelProperty = DependencyProperty.Register("AttributeLevel",
                                                                 typeof(float),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(0f));

        /// <summary>
        /// The displayed value of the currently controlled attribute.
        /// </summary>
        public static readonly DependencyProperty AttributeLevelDisplayProperty = DependencyProperty.Register("AttributeLevelDisplay",
                                                                 typeof(string),
                                                                 typeof(AttributeWheel),
                                                                 new PropertyMetadata(string.Empty));
        #endregion Dependency Properties

        #region Constructors
        static AttributeWheel()
        {
            // Makes the control take the default style keyed to AttributeWheel instead of the base
            // Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AttributeWheel), new FrameworkPropertyMetadata(typeof(AttributeWheel)));
        }
        #endregion Constructors

        #region Fields
        /// <summary>
        ///   The currently selected function.
        /// </summary>
        private FixtureFunction selectedFunction = null;
        #endregion Fields

        #region Properties
        /// <summary>
        /// The List of functions visible in the UI.
        /// </summary>
        public List<FixtureFunction> VisibleFunctionList
        {
            get { return (List<FixtureFunction>)GetValue(VisibleFunctionListProperty); }
            set { SetValue(VisibleFunctionListProperty, value); }
        }
        /// <summary>
        /// The attribute is at level off.
        /// </summary>
        public bool IsAttributeLevelOff
        {
            get { return (bool)GetValue(IsAttributeLevelOffProperty); }
            set { SetValue(IsAttributeLevelOffProperty, value); }
        }
        /// <summary>
        /// The attribute is at level on.
        /// </summary>
        public bool IsAttributeLevelOn
        {
            get { return (bool)GetValue(IsAttributeLevelOnProperty); }
            set { SetValue(IsAttributeLevelOnProperty, value); }
        }
        /// <summary>
        /// The attribute is frozen.
        /// </summary>
        public bool IsAttributeFrozen
        {
            get { return (bool)GetValue(IsAttributeFrozenProperty); }
            set { SetValue(IsAttributeFrozenProperty, value); }
        }
        /// <summary>
        /// The attribute is in crossfade mode.
        /// </summary>
        public bool IsAttributeXFade
        {
            get { return (bool)GetValue(IsAttributeXFadeProperty); }
            set { SetValue(IsAttributeXFadeProperty, value); }
        }
        /// <summary>
		/// The attribute has playback priority.
        /// </summary>
        public bool IsPlaybackPriority
        {
            get { return (bool)GetValue(IsPlaybackPriorityProperty); }
            set { SetValue(IsPlaybackPriorityProperty, value); }
        }
        /// <summary>
        /// The attribute is limited.
        /// </summary>
        public bool IsAttributeLimited
        {
            get { return (bool)GetValue(IsAttributeLimitedProperty); }
            set { SetValue(IsAttributeLimitedProperty, value); }
        }
        /// <summary>
        /// Is this attribute in the current programmer?
        /// </summary>
        public bool IsLevelInThisProgrammer
        {
            get { return (bool)GetValue(IsLevelInThisProgrammerProperty); }
            set { SetValue(IsLevelInThisProgrammerProperty, value); }
        }
        /// <summary>
        /// Is this attribute in any programmer?
        /// </summary>
        public bool IsLevelInAnyProgrammer
        {
            get { return (bool)GetValue(IsLevelInAnyProgrammerProperty); }
            set { SetValue(IsLevelInAnyProgrammerProperty, value); }
        }
        /// <summary>
        /// Is this attribute in the A programmer?
        /// </summary>
        public bool IsLevelInABProgrammer
        {
            get { return (bool)GetValue(IsLevelInABProgrammerProperty); }
            set { SetValue(IsLevelInABProgrammerProperty, value); }
        }
        /// <summary>
        /// Is this attribute in the B programmer?
        /// </summary>
        public bool IsLevelInBlindProgrammer
        {
            get { return (bool)GetValue(IsLevelInBlindProgrammerProperty); }
            set { SetValue(IsLevelInBlindProgrammerProperty, value); }
        }
        /// <summary>
        /// Is this attributes effects are Programmer Blocked
        /// </summary>
        public bool IsAttributeEffectBlocked
        {
            get { return (bool)GetValue(IsAttributeEffectBlockedProperty); }
            set { SetValue(IsAttributeEffectBlockedProperty, value); }
        }
        /// <summary>
        /// Is this attributes effects are Programmer Unblocked
        /// </summary>
        public bool IsAttributeEffectUnblocked
        {
            get { return (bool)GetValue(IsAttributeEffectUnblockedProperty); }
            set { SetValue(IsAttributeEffectUnblockedProperty, value); }
        }
        /// <summary>
        /// The level of the currently controlled attribute.
        /// </summary>
        public float AttributeLevel
        {
            get { return (float)GetValue(AttributeLevelProperty); }
            set { SetValue(AttributeLevelProperty, value); }
        }
        /// <summary>
        /// The displayed level of the currently controlled attribute.
        /// </summary>
        public string AttributeLevelDisplay
        {
            get { return (string)GetValue(AttributeLevelDisplayProperty); }
            set { SetValue(AttributeLevelDisplayProperty, value); }
        }
        /// <summary>
        /// The selected attribute function.
        /// </summary>
        public FixtureFunction SelectedFunction
        {
            get
            {
                return selectedFunction;
            }

            set
            {
                // Comparing references stops reassigning the same function from adding a second
                // ValueChanged handler.
                if (!ReferenceEquals(selectedFunction, value))
                {
                    // Detach from the old function first so it no longer pushes values into this
                    // wheel.
                    if (selectedFunction != null)
                        selectedFunction.ValueChanged -= SelectedFunction_LevelValueChanged;
                    selectedFunction = value;
                    // Setting null leaves AttributeLevel and AttributeLevelDisplay as they were;
                    // OnResetWheel clears them itself.
                    if (selectedFunction != null)
                    {
                        selectedFunction.ValueChanged += SelectedFunction_LevelValueChanged;
                        AttributeLevel = selectedFunction.RangeValue;
                        AttributeLevelDisplay = selectedFunction.GetCaption(Wide);
                    }
                }
            }
        }
        protected IFixtureAttribute fixtureAttribute;

        /// <summary>
		/// The fixture attribute handled by this wheel.
        /// </summary>
        public IFixtureAttribute FixtureAttribute
        {
            get
            {
                return fixtureAttribute;
            }

            set
            {
                // Reassigning the same attribute does nothing, so the three subscriptions never
                // double up.
                if (!ReferenceEquals(fixtureAttribute, value))
                {
                    if (fixtureAttribute != null)
                    {
                        // Unsubscribe from the old attribute before the field is replaced, while
                        // it can still be reached.
                        fixtureAttribute.FilteredFunctionsChanged -= fixtureAttribute_FilteredFunctionsChanged;
                        fixtureAttribute.SelectedFunctionChanged -= fixtureAttribute_SelectedFunctionChanged;
                        fixtureAttribute.ProgrammerChanged -= fixtureAttribute_ProgrammerLevelChanged;
                    }
                    fixtureAttribute = value;
                    if (fixtureAttribute != null)
                    {
                        fixtureAttribute.FilteredFunctionsChanged += fixtureAttribute_FilteredFunctionsChanged;
                        fixtureAttribute.SelectedFunctionChanged += fixtureAttribute_SelectedFunctionChanged;
                        fixtureAttribute.ProgrammerChanged += fixtureAttribute_ProgrammerLevelChanged;
                        AttributeName = fixtureAttribute.Name;
                        // Guards the SelectedFunction reads below, which assume the attribute has
                        // at least one function.
                        if (fixtureAttribute.Functions != null && fixtureAttribute.Functions.Count > 0)
                        {
                            SelectedFunction = fixtureAttribute.SelectedFunction;
                            // Repeated here because the SelectedFunction setter does nothing when
                            // the function is the same reference, and the display still has to be
                            // refreshed.
                            AttributeLevel = fixtureAttribute.SelectedFunction.RangeValue;
                            AttributeLevelDisplay = fixtureAttribute.SelectedFunction.GetCaption(Wide);
                        }
                        // Called directly rather than through the event so the flags are right at
                        // once, on the caller's thread.
                        OnFixtureAttributeProgrammerLevelChanged(fixtureAttribute);
                        VisibleFunctionList = CreateVisibleFunctionList(fixtureAttribute.SelectedFunctionIndex, fixtureAttribute.Functions);
                    }
                    else
                        ResetWheel();
                }
            }
        }

        void fixtureAttribute_SelectedFunctionChanged(object sender, EventArgs e)
        {
            // Attribute events can be raised off the UI thread, and the dependency properties may
            // only be set on the dispatcher thread. The queued call works on this sender, and only
            // while the wheel still holds it.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ObjectHandler(OnFixtureAttributeSelectedFunctionChanged), sender);
        }
        /// <summary>
        /// The event handles the selected function change request on a fixture attribute.
        /// </summary>
        private void OnFixtureAttributeSelectedFunctionChanged(object sender)
        {
            // Anything that is not the current IFixtureAttribute is ignored.
            if (sender is IFixtureAttribute fixtureAttrib && ReferenceEquals(fixtureAttrib, fixtureAttribute))
            {
                SelectedFunction = fixtureAttrib.SelectedFunction;
                VisibleFunctionList = CreateVisibleFunctionList(fixtureAttrib.SelectedFunctionIndex, fixtureAttrib.Functions);
            }
        }
        /// <summary>
        /// The number of function levels/buttons displayed
        /// </summary>
        private int displayFieldCount = 5;

        /// <summary>
        /// The number of function levels/buttons displayed.
        /// </summary>
        public int DisplayFieldCount
        {

            get
            {
                return displayFieldCount;
            }

            set
            {
                displayFieldCount = value;
            }
        }

        /// <summary>
        /// This method creates an array of functions (fixed size) to match the icon control array.
        /// </summary>
        /// <param name="selectedFunctionIndex">The index of the currently selected function.</param>
        /// <param name="availableFunctionList">The full list of functions.</param>
        /// <returns>The array of functions of fixed size.</returns>
        private List<FixtureFunction> CreateVisibleFunctionList(int selectedFunctionIndex, List<FixtureFunction> availableFunctionList)
        {
            List<FixtureFunction> returnFunctionList = null;

            int halfFieldCount = displayFieldCount / 2;
            int initialInsertOffset = 0;
            int sourceArrayStartIndex;
            int insertCount;
            if (availableFunctionList != null)
            {
                returnFunctionList = new List<FixtureFunction>();
                // Too few functions before the selection to fill the left half, so leading nulls
                // take their place.
                if (selectedFunctionIndex < halfFieldCount)
                {
                    initialInsertOffset = halfFieldCount - selectedFunctionIndex;
                    for (int loopTil = 0; loopTil < initialInsertOffset; loopTil++)
                    {
                        returnFunctionList.Add(null);
                    }
                }
                // Once leading nulls are added, copying starts at the first function; e.g. index 1
                // with 5 slots gives 1 null and a start of 0.
                sourceArrayStartIndex = selectedFunctionIndex - halfFieldCount + initialInsertOffset;
                int sourceArrayLengthAvailable = availableFunctionList.Count - sourceArrayStartIndex;
                insertCount = displayFieldCount - initialInsertOffset;
                // Stops the copy at the end of the source list.
                if (insertCount > sourceArrayLengthAvailable)
                    insertCount = sourceArrayLengthAvailable;
                for (int selfFuncIndex = sourceArrayStartIndex; selfFuncIndex < (sourceArrayStartIndex + insertCount); selfFuncIndex++)
                {
                    returnFunctionList.Add(availableFunctionList[selfFuncIndex]);
                }
                int remainingPanelPositions = displayFieldCount - initialInsertOffset - insertCount;
                // Trailing padding is added only when something was available from the start
                // index. With no functions and index 0 the result is just two nulls, shorter than
                // displayFieldCount.
                if (sourceArrayLengthAvailable > 0)
                {
                    for (int loopTil = 0; loopTil < remainingPanelPositions; loopTil++)
                    {
                        returnFunctionList.Add(null);
                    }
                }
            }
            return returnFunctionList;
        }

        void SelectedFunction_LevelValueChanged(object sender, EventArgs e)
        {
            // Value changes may come from another thread, so the update is queued to the
            // dispatcher at Background priority.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (VoidHandler)OnSelectedFunctionLevelValueChanged);
        }

        private void OnSelectedFunctionLevelValueChanged()
        {
            // The selection may have been cleared between queuing and running.
            if (SelectedFunction != null)
            {
                AttributeLevel = SelectedFunction.RangeValue;
                AttributeLevelDisplay = SelectedFunction.GetCaption(Wide);
            }
        }


        void fixtureAttribute_ProgrammerLevelChanged(object sender, EventArgs e)
        {
            // Marshalled to the UI thread like the other attribute events; the flags are read from
            // the sender when the queued call runs.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ObjectHandler(OnFixtureAttributeProgrammerLevelChanged), sender);
        }

        /// <summary>
        /// This method updates the programmer levels of the fixture attribute display
        /// </summary>
        /// <param name="sender"></param>
        private void OnFixtureAttributeProgrammerLevelChanged(object sender)
        {
            // A queued event of an attribute the wheel no longer holds is ignored.
            if (sender != null && !ReferenceEquals(sender, fixtureAttribute))
                return;
            if (sender is IFixtureAttribute fixtureAttrib)
            {
                IsLevelInThisProgrammer = fixtureAttrib.LevelInContextProgrammer;
                IsLevelInAnyProgrammer = fixtureAttrib.LevelInAnyProgrammer;
                IsAttributeLevelOff = fixtureAttrib.LevelOff;
                IsAttributeLevelOn = fixtureAttrib.LevelOn;
                IsAttributeFrozen = fixtureAttrib.Frozen;
                IsAttributeXFade = fixtureAttrib.XFade;
                IsPlaybackPriority = fixtureAttrib.PlaybackHasPriority;
                IsAttributeLimited = fixtureAttrib.HasLimit;
                IsLevelInABProgrammer = fixtureAttrib.LevelInABProgrammer;
                IsLevelInBlindProgrammer = fixtureAttrib.LevelInBlindProgrammer;
                IsAttributeEffectBlocked = fixtureAttrib.IsEffectBlocked;
                IsAttributeEffectUnblocked = fixtureAttrib.IsEffectUnblocked;
            }
            else    // no attribute assigned, idle state
            {
                // Also reached with null from OnResetWheel, so every flag has to be listed here; a
                // new flag missed here would keep its last state after a reset.
                IsLevelInThisProgrammer =
                IsLevelInAnyProgrammer =
                IsAttributeLevelOff =
                IsAttributeLevelOn =
                IsAttributeFrozen =
                IsAttributeXFade =
                IsPlaybackPriority =
                IsAttributeLimited =
                IsLevelInABProgrammer =
                IsLevelInBlindProgrammer =
                IsAttributeEffectBlocked =
                IsAttributeEffectUnblocked = false;
            }
        }
        void fixtureAttribute_FilteredFunctionsChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher for the same thread reason as the other attribute handlers.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ObjectHandler(OnFixtureAttributeFiltredFunctionChanged), sender);
        }

        /// <summary>
        /// This method handles the visible function changes when attributes are switched.
        /// </summary>
        /// <param name="sender"></param>
        private void OnFixtureAttributeFiltredFunctionChanged(object sender)
        {
            if (sender is IFixtureAttribute fixtureAttrib && ReferenceEquals(fixtureAttrib, fixtureAttribute))
            {
                // The strip is rebuilt before the selection is read, and both use the same
                // SelectedFunctionIndex.
                VisibleFunctionList = CreateVisibleFunctionList(fixtureAttrib.SelectedFunctionIndex, fixtureAttrib.Functions);
                // The index is used only when it falls inside Functions; otherwise the previous
                // selection stays.
                if (fixtureAttrib.Functions != null && fixtureAttrib.Functions.Count > fixtureAttrib.SelectedFunctionIndex)
                    SelectedFunction = fixtureAttrib.Functions[fixtureAttrib.SelectedFunctionIndex];
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Method for creating event handler instances.
        /// </summary>
        protected void CreateEventHandlers()
        {
            // These delegates are only stored in fields here; the subscriptions in the property
            // setters use the handler methods directly.
            levelChangedCallback = SelectedFunction_LevelValueChanged;
            selectedFunctionChangedCallback = fixtureAttribute_SelectedFunctionChanged;
            filteredFunctionsChangedCallback = fixtureAttribute_FilteredFunctionsChanged;
            programmerLevelChangedCallback = fixtureAttribute_ProgrammerLevelChanged;
        }

        /// <summary>
        /// This method is executed when the control is initialised.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // Runs before the base call, so the delegates exist before Initialized handlers run.
            CreateEventHandlers();
            base.OnInitialized(e);
        }

        protected override void OnResetWheel()
        {
            base.OnResetWheel();

            // The SelectedFunction setter does not touch the level or caption when given null, so
            // they are cleared explicitly.
            VisibleFunctionList = null;
            AttributeLevel = 0;
            AttributeLevelDisplay = string.Empty;
            // Detaches ValueChanged from the old function.
            SelectedFunction = null;

            // Null sends the handler to its idle branch, which clears every flag.
            OnFixtureAttributeProgrammerLevelChanged(null);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribes the attribute's three events and starts a reset.
            FixtureAttribute = null;
            // ResetWheel may be queued when Dispose runs off the UI thread, and the attribute
            // setter does nothing when it is already null. This keeps ValueChanged detached in
            // both cases.
            SelectedFunction = null;
        }
        #endregion Methods
    }
}
