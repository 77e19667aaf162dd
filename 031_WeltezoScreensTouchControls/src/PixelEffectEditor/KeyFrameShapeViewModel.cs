/*
 * Connects a KeyFrameShapeHandle to the touch editor: setting Handle or EffectHandle sets Info to
 * the handle's ShapeStateInfo, and the ShapeInfo it carries becomes Source through Update. When
 * the source element changes, OnSourceElementChanged rebuilds the child layer view models under
 * lockObject and copies speed, phase, spread, fixture overlap and direction into bindable string
 * and DirectionInfo properties. Editing starts in BeginEdit, which opens wheel editors and sets an
 * Editing flag that CanEdit reads, so each property has at most one open editor. The commands and
 * the direction selector only fire menu events keyed on EffectSource.Id. Callbacks that may arrive
 * off the UI thread are re-posted through Dispatcher before they touch bound properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info.Direction;
using Weltezo.Titan.PixelMapper.Info.Shapes;
namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    /// <summary>
    /// Handles the editing of KeyFrameShape elements
    /// </summary>
    /// <remarks>
    /// This class is a significant departure from the patterns for elements in the pixel mapper in that it also contains
    /// properties and editing state for the KeyFrameShape element, as well as a collection of layers.
    /// </remarks>
    internal class KeyFrameShapeViewModel : PixelMapElementViewModel, IEffectEditorTreeItemViewModel
    {
        /// <summary>
        /// Display name given by the parameterless constructor; OnSourceElementChanged replaces it
        /// with Source.DisplayName once a non-null source is set.
        /// </summary>
        internal const string name = "Key Frame Shape";
        private DirectionInfo direction;
        private KeyFrameShapeHandle effectHandle;
        private ShapeStateInfo effectStateInfo;
        private ICommand addNewKeyFrame;
        private ICommand selectDirection;
        private ICommand addRemoveFixtures;
        private bool editingSpeed;
        private bool editingDirection;
        private bool editingPhase;
        private bool editingSpread;
        private bool editingFixtureOverlap;
        /// <summary>
        /// Serialises SynchroniseChildren so two calls cannot rebuild the child collection at the
        /// same time; it is protected so subclasses can lock on the same object.
        /// </summary>
        protected Object lockObject = new Object();

        /// <summary>
        /// Display strings start empty and stay empty until SetViewProperties runs with a non-null
        /// Element.
        /// </summary>
        private string speed = string.Empty;
        private string phase = string.Empty;
        private string spread = string.Empty;
        private string fixtureOverlap = string.Empty;


        /// <summary>
        /// Root constructor with no source and no parent; only this constructor creates the three
        /// commands, and SelectDirection takes the chosen DirectionInfo as its command parameter.
        /// </summary>
        public KeyFrameShapeViewModel()
            : base(null, null)
        {
            Name = name;
            AddNewKeyFrame = new Microsoft.Practices.Prism.Commands.DelegateCommand(StartAddNewKeyFrame);
            SelectDirection = new Microsoft.Practices.Prism.Commands.DelegateCommand<DirectionInfo>(StartSelectDirection);
            AddRemoveFixtures = new Microsoft.Practices.Prism.Commands.DelegateCommand(StartAddRemoveFixtures);
        } 

        /// <summary>
        /// Creates no commands and sets no Name, so on instances built this way AddNewKeyFrame,
        /// SelectDirection and AddRemoveFixtures stay null unless assigned.
        /// </summary>
        protected KeyFrameShapeViewModel(ShapeInfo layer, KeyFrameShapeViewModel parent)
            : base(layer, parent)
        {
        }

        /// <summary>
        /// Handle of any other type than KeyFrameShapeHandle becomes null through the as-cast,
        /// which clears EffectHandle and therefore Info.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.Handle Handle {
            get
            {
                return EffectHandle;
            }
            set
            {
                EffectHandle = value as KeyFrameShapeHandle;
            }
        }

        /// <summary>
        /// Constant for every instance, so all key frame shape view models share one reuse key.
        /// </summary>
        public String ReuseId
        {
            get
            {
                return @"KeyFrameShapeHandle";
            }
        }


        /// <summary>
        /// Null whenever Info is null or its shape information is not an EffectInfoBase; the
        /// command handlers read EffectSource.Id without a check, so in that state they throw
        /// NullReferenceException.
        /// </summary>
        public virtual Weltezo.Titan.PixelMapper.Info.EffectInfoBase EffectSource
        {
            get { return Info == null ? null : Info.EffectEditorShapeInformation as Weltezo.Titan.PixelMapper.Info.EffectInfoBase; }
        }

        /// <summary>
        /// Returns the same backing field as Info, typed as the base StateInfo.
        /// </summary>
        public Weltezo.Titan.Controllers.Info.StateInfo StateInfo
        {
            get { return effectStateInfo; }
        }

        /// <summary>
        /// Assigning the current handle does nothing; otherwise Info follows the new handle's Info,
        /// and a null handle clears Info.
        /// </summary>
        public KeyFrameShapeHandle EffectHandle
        {
            get
            {
                return effectHandle;
            }
            set
            {
                if (effectHandle == value)
                {
                    return;
                }

                effectHandle = value;

                if (this.effectHandle != null)
                {
                    this.Info = this.effectHandle.Info;
                }
				else
				{
					this.Info = null;
				}
			}
        }

		/// <summary>
		/// Unsubscribes from the previous state info before subscribing to the new one, so only the
		/// current state info raises events here. A null value detaches without clearing Source,
		/// because OnEffectInfoChanged only updates when shape information is present.
		/// </summary>
		public ShapeStateInfo Info
        {
            get
            {
                return effectStateInfo;
            }
            set
            {
                if (value == effectStateInfo)
                {
                    return;
                }

                if (effectStateInfo != null)
                {
                    effectStateInfo.Updated -= OnEffectStateInfoUpdated;
                    effectStateInfo.PropertyBehaviourChanged -= effectStateInfo_PropertyBehaviourChanged;
                }

                effectStateInfo = value;

                if (effectStateInfo != null)
                {
                    effectStateInfo.Updated += OnEffectStateInfoUpdated;
                    effectStateInfo.PropertyBehaviourChanged += effectStateInfo_PropertyBehaviourChanged;
                }

                OnEffectInfoChanged();
            }
        }

        /// <summary>
        /// Only invalidates the displayed properties; Source and the view strings are left as they
        /// are.
        /// </summary>
        void effectStateInfo_PropertyBehaviourChanged(object sender, EventArgs e)
        {
            RaiseDisplayPropertiesInvalidated();
        }

        public ICommand AddNewKeyFrame
        {
            get
            {
                return addNewKeyFrame;
            }
            set
            {
                if (addNewKeyFrame != value)
                {
                    addNewKeyFrame = value;
                    OnPropertyChanged("AddNewKeyFrame");
                }
            }
        }

		/// <summary>
		/// Replaces the source element; OnEffectInfoChanged calls it whenever Info carries a
		/// ShapeInfo.
		/// </summary>
		internal void Update(Weltezo.Titan.PixelMapper.Info.Shapes.ShapeInfo info)
        {
            Source = info;
        }
 
        /// <summary>
        /// Raises PropertyChanged only when the text actually differs, so repeated
        /// SetViewProperties calls with unchanged values stay silent.
        /// </summary>
        public string Speed
        {
            get
            {
                return speed;
            }
            set
            {
                if (speed != value)
                {
                    speed = value;
                    OnPropertyChanged("Speed");
                }
            }
        }

        public DirectionInfo Direction
        {
            get
            {
                return direction;
            }
            set
            {
                if (direction != value)
                {
                    direction = value;
                    OnPropertyChanged("Direction");
                }
            }
        }

        public string Phase
        {
            get
            {
                return phase;
            }

            set
            {
                if (phase != value)
                {
                    phase = value;
                    OnPropertyChanged("Phase");
                }
            }
        }

        public string Spread
        {
            get
            {
                return spread;
            }

            set
            {
                if (spread != value)
                {
                    spread = value;
                    OnPropertyChanged("Spread");
                }
            }
        }

        public string FixtureOverlap
        {
            get
            {
                return fixtureOverlap;
            }

            set
            {
                if (fixtureOverlap != value)
                {
                    fixtureOverlap = value;
                    OnPropertyChanged("FixtureOverlap");
                }
            }
        }

 
        /// <summary>
        /// Each Editing flag is set true by the start callback and false by the end callback given
        /// to StartEditingWheels, and CanEdit refuses a second edit of the same property while it
        /// is true.
        /// </summary>
        public bool EditingSpeed
        {
            get
            {
                return editingSpeed;
            }
            set
            {
                if (editingSpeed != value)
                {
                    editingSpeed = value;
                    OnPropertyChanged("EditingSpeed");
                }
            }
        }


        public bool EditingDirection
        {
            get
            {
                return editingDirection;
            }
            set
            {
                if (editingDirection != value)
                {
                    editingDirection = value;
                    OnPropertyChanged("EditingDirection");
                }
            }
        }

        public ICommand SelectDirection
        {
            get
            {
                return selectDirection;
            }
            set
            {
                if (selectDirection != value)
                {
                    selectDirection = value;
                    OnPropertyChanged("SelectDirection");
                }
            }
        }

        /// <summary>
        /// Closes the direction picker first, then fires two events in order: one sets the
        /// direction type id on the effect, and the other sends the direction's properties keyed by
        /// Id under the effect path extended with that type id. ToDictionary throws
        /// ArgumentException if two properties share an Id, and a null direction throws
        /// NullReferenceException.
        /// </summary>
        private void StartSelectDirection(DirectionInfo direction)
        {
            EditingDirection = false;
            MenuEvents.FireEvent(@"KeyFrameShape.Direction.SetValue",
                new ActionParameter(@"titanId", EffectSource.Id),
                new ActionParameter(@"value", direction.TypeId));
            MenuEvents.FireEvent(@"KeyFramePropertiesChanged",
                    new ActionParameter(@"itemPath", EffectSource.Path.PushHead(direction.TypeId,0)),
                    new ActionParameter(@"properties", direction.GetProperties().ToDictionary(p => p.Id, p => p.Value)));
        }

        public override ICommand AddRemoveFixtures
        {
            get
            {
                return addRemoveFixtures;
            }
            set
            {
                if (addRemoveFixtures != value)
                {
                    addRemoveFixtures = value;
                    OnPropertyChanged("AddRemoveFixtures");
                }
            }
        }

        /// <summary>
        /// Passes the effect id as "effectId"; the event is fired even though this class changes no
        /// state itself.
        /// </summary>
        private void StartAddRemoveFixtures()
        {
            MenuEvents.FireEvent(@"KeyFrameShape.AddRemoveFixtures", new ActionParameter(@"effectId", EffectSource.Id));
        }

        public bool EditingPhase
        {
            get
            {
                return editingPhase;
            }
            set
            {
                if (editingPhase != value)
                {
                    editingPhase = value;
                    OnPropertyChanged("EditingPhase");
                }
            }
        }

        public bool EditingSpread
        {
            get
            {
                return editingSpread;
            }
            set
            {
                if (editingSpread != value)
                {
                    editingSpread = value;
                    OnPropertyChanged("EditingSpread");
                }
            }
        }

        public bool EditingFixtureOverlap
        {
            get
            {
                return editingFixtureOverlap;
            }
            set
            {
                if (editingFixtureOverlap != value)
                {
                    editingFixtureOverlap = value;
                    OnPropertyChanged("EditingFixtureOverlap");
                }
            }
        }

        /// <summary>
        /// Matches the "KeyFrameShape." prefix used by the menu events fired in this class.
        /// </summary>
        protected override String RootNamespace
        {
            get { return "KeyFrameShape"; }
        }

        /// <summary>
        /// Puts the chosen property on wheel 0 and a companion on wheel 1 for any nonzero
        /// WheelCount, and adds a third only when WheelCount is 3. For example, "Phase" with
        /// WheelCount 3 gives wheel 0 Phase, wheel 1 Spread and wheel 2 FixtureOverlap; with
        /// WheelCount 0 the dictionary stays empty. The edited property is always the one written
        /// back.
        /// </summary>
        protected override void BeginEdit(string commandParameter)
        {
            // Capacity 3 is the largest number of wheels any case below fills.
            Dictionary<int, MenuProperty> wheelValues = new Dictionary<int, MenuProperty>(3);

            switch (commandParameter)
            {
                case "Speed":
                    {
                        if (WheelCount != 0)
                        {
                            wheelValues.Add(0, Element.SpeedProperty);
                            wheelValues.Add(1, Element.PhaseProperty);
                        }
                        if (WheelCount == 3)
                        {
                            wheelValues.Add(2, Element.SpreadProperty);
                        }

                        var wheelParams = new Weltezo.Titan.Controllers.TextInput.WheelViewParameters(WheelCount, String.Empty, String.Empty, false, wheelValues);
                        var wheelActionSelectors = CreateWheelHelpers(wheelValues);

                        // The wheels open on Element.Speed and write back to SpeedProperty; the
                        // two lambdas set and clear EditingSpeed around the editing session.
                        StartEditingWheels(WheelEditorType.EditorNoImage, () => EditingSpeed = true, Element.Speed, () => EditingSpeed = false, wheelParams,
                                    MenuPropertyWheelHelper.CreateIncrementValueAction(wheelActionSelectors),
                                    MenuPropertyWheelHelper.CreateStepValueAction(wheelActionSelectors), propertyToWriteBack: Element.SpeedProperty);
                        break;
                    }

                case "Phase":
                    {
                        if (WheelCount != 0)
                        {
                            wheelValues.Add(0, Element.PhaseProperty);
                            wheelValues.Add(1, Element.SpreadProperty);
                        }
                        if (WheelCount == 3)
                        {
                            wheelValues.Add(2, Element.FixtureOverlapProperty);
                        }

                        var wheelParams = new Weltezo.Titan.Controllers.TextInput.WheelViewParameters(WheelCount, String.Empty, String.Empty, false, wheelValues);
                        var wheelActionSelectors = CreateWheelHelpers(wheelValues);

                        // Only phase is rounded before the editor opens; Math.Round's default
                        // rounds halves to even, so 12.5 opens as 12 and 13.5 as 14.
                        StartEditingWheels(WheelEditorType.EditorNoImage, () => EditingPhase = true, Math.Round(Element.Phase), () => EditingPhase = false, wheelParams,
                                    MenuPropertyWheelHelper.CreateIncrementValueAction(wheelActionSelectors),
                                    MenuPropertyWheelHelper.CreateStepValueAction(wheelActionSelectors), propertyToWriteBack: Element.PhaseProperty);
                        break;
                    }

                case "Spread":
                    {
                        if (WheelCount != 0)
                        {
                            wheelValues.Add(0, Element.SpreadProperty);
                            wheelValues.Add(1, Element.PhaseProperty);
                        }
                        if (WheelCount == 3)
                        {
                            wheelValues.Add(2, Element.FixtureOverlapProperty);
                        }

                        var wheelParams = new Weltezo.Titan.Controllers.TextInput.WheelViewParameters(WheelCount, String.Empty, String.Empty, false, wheelValues);
                        var wheelActionSelectors = CreateWheelHelpers(wheelValues);

                        StartEditingWheels(WheelEditorType.EditorNoImage, () => EditingSpread = true, Element.Spread, () => EditingSpread = false, wheelParams,
                                           MenuPropertyWheelHelper.CreateIncrementValueAction(wheelActionSelectors),
                                           MenuPropertyWheelHelper.CreateStepValueAction(wheelActionSelectors), propertyToWriteBack: Element.SpreadProperty);
                        break;
                    }

                case "FixtureOverlap":
                    {
                        if (WheelCount != 0)
                        {
                            wheelValues.Add(0, Element.FixtureOverlapProperty);
                            wheelValues.Add(1, Element.PhaseProperty);
                        }
                        if (WheelCount == 3)
                        {
                            wheelValues.Add(2, Element.SpreadProperty);
                        }

                        var wheelParams = new Weltezo.Titan.Controllers.TextInput.WheelViewParameters(WheelCount, String.Empty, String.Empty, false, wheelValues);
                        var wheelActionSelectors = CreateWheelHelpers(wheelValues);

                        StartEditingWheels(WheelEditorType.EditorNoImage, () => EditingFixtureOverlap = true, Element.FixtureOverlap, () => EditingFixtureOverlap = false, wheelParams,
                                    MenuPropertyWheelHelper.CreateIncrementValueAction(wheelActionSelectors),
                                    MenuPropertyWheelHelper.CreateStepValueAction(wheelActionSelectors), propertyToWriteBack: Element.FixtureOverlapProperty);
                        break;
                    }

                // Any parameter other than the four property names throws here, although CanEdit
                // returns true for such parameters.
                default:
                    {
                        throw new ArgumentException("commandParameter", "An unrecognised command parameter was supplied to the begin edit method of a key frame shape.");
                    }
            }
        }

        /// <summary>
        /// Builds one helper per wheel entry, bound to the current Element and MenuEvents;
        /// BeginEdit turns the result into the increment and step actions.
        /// </summary>
        private Dictionary<int, MenuPropertyWheelHelper> CreateWheelHelpers(Dictionary<int, MenuProperty> wheelValues)
        {
            return MenuPropertyWheelHelper.CreateWheelHelpers(wheelValues, Element, MenuEvents);
        }

        /// <summary>
        /// No element means nothing can be edited; for the four known names the answer is false
        /// while that property's editor is open.
        /// </summary>
        protected override bool CanEdit(string commandParameter)
        {
            if (Element == null)
            {
                return false;
            }

            switch (commandParameter)
            {
                case "Speed":
                    {
                        return !EditingSpeed;
                    }

                case "Phase":
                    {
                        return !EditingPhase;
                    }

                case "Spread":
                    {
                        return !EditingSpread;
                    }

                case "FixtureOverlap":
                    {
                        return !EditingFixtureOverlap;
                    }
                default:
                    {
                        return true;
                    }
            }
        }

        protected Weltezo.Titan.PixelMapper.Info.Shapes.ShapeInfo Element
        {
            get
            {
                // Only the runtime type is checked. A Source of another type throws
                // InvalidCastException, and a null Source gives null.
                return (Weltezo.Titan.PixelMapper.Info.Shapes.ShapeInfo)Source;
            }
        }

        /// <summary>
        /// Each layer is cast to KeyFrameShapeInfo while the sequence is enumerated, so a layer of
        /// another type throws InvalidCastException; a null Element passes null. Children is only
        /// announced when the overload reports a change.
        /// </summary>
        protected virtual void SynchroniseChildren()
        {
            lock (lockObject)
            {
                if (SynchroniseChildren(Element == null ? null : Element.Layers.Cast<KeyFrameShapeInfo>()))
                {
                    OnPropertyChanged("Children");
                }
            }
        }

        /// <summary>
        /// A null Source keeps the previous Name. The base handling runs first, then the children
        /// are rebuilt, and then the view strings are refreshed from the new element.
        /// </summary>
        protected override void OnSourceElementChanged()
        {
            if (Source != null)
            {
                Name = Source.DisplayName;
            }

            base.OnSourceElementChanged();
            SynchroniseChildren();
            SetViewProperties();
        }

        /// <summary>
        /// If SetMenuSystem throws, the new child is disposed before the exception is rethrown, so
        /// no partly set up view model is left behind.
        /// </summary>
        protected override PixelMapElementViewModel CreateViewModel(Weltezo.Titan.PixelMapper.Info.EffectInfoBase element)
        {
            var viewModel = new KeyFrameShapeLayerViewModel((KeyFrameShapeInfo)element, this);
            try
            {
                viewModel.SetMenuSystem(MenuEvents, IconController, WheelCount);
            }
            catch
            {
                viewModel.Dispose();
                throw;
            }

            return viewModel;
        }

        /// <summary>
        /// Refreshes the view strings before the base handling. Only a change made by the user
        /// whose old and new values differ is written back, as a one-entry dictionary keyed by the
        /// property id with an empty completion callback.
        /// </summary>
        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            SetViewProperties();
            base.OnSourcePropertyChanged(e);

            if (e.OldValue != e.NewValue && e.Author == MenuPropertyAuthorCredentials.User)
            {
                WriteBackEventFactory.CreateWriteBackAction(Element, MenuEvents, () => { }).Invoke(new Dictionary<string, object> { { e.PropertyId, e.NewValue } });
            }
        }

        /// <summary>
        /// The finally block detaches from the state info and calls the base even if disposing a
        /// child throws; the effectStateInfo field itself is not cleared.
        /// </summary>
        protected override void OnDispose()
        {
            try
            {
                foreach (var child in Children)
                {
                    DisposeChild(child);
                }
            }
            finally
            {
                if (effectStateInfo != null)
                {
                    effectStateInfo.Updated -= OnEffectStateInfoUpdated;
                    effectStateInfo.PropertyBehaviourChanged -= effectStateInfo_PropertyBehaviourChanged;
                }

                base.OnDispose();
            }
        }

        /// <summary>
        /// Sends the shape's id as "shapeId"; no local state changes.
        /// </summary>
        private void StartAddNewKeyFrame()
        {
            MenuEvents.FireEvent(@"KeyFrameShape.AddFrame", new ActionParameter(@"shapeId", EffectSource.Id));
        }

        /// <summary>
        /// Off the UI thread it re-posts itself and returns at once, so the strings are updated
        /// later on the dispatcher. With a null Element nothing changes and the previous values
        /// stay.
        /// </summary>
        private void SetViewProperties()
        {
            if (Dispatcher.CheckAccess())
            {
                if (Element != null)
                {
					Speed = Element.SpeedProperty.ToString();
					Phase = Element.PhaseProperty.ToString();
					Spread = Element.SpreadProperty.ToString();
					FixtureOverlap = Element.FixtureOverlapProperty.ToString();
					Direction = Element.Direction;
				}
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(SetViewProperties));
            }
        }

        /// <summary>
        /// Updated may be raised on any thread; the refresh is marshalled so Source changes on the
        /// dispatcher thread.
        /// </summary>
        private void OnEffectStateInfoUpdated(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OnEffectInfoChanged();
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnEffectInfoChanged));
            }
        }

        /// <summary>
        /// Leaves Source unchanged when Info is null or carries no ShapeInfo.
        /// </summary>
        private void OnEffectInfoChanged()
        {
            ShapeInfo info = Info == null ? null : Info.EffectEditorShapeInformation as ShapeInfo;
            if (info != null)
            {
                Update(info);
            }
        }

    }
}
