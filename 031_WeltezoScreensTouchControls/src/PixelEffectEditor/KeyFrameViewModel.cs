/*
 * Presents one key frame of a key-frame shape in the touch editor by wrapping a KeyFrameInfo
 * source with a single child view model for its transition. When the source or one of its
 * properties changes, it rebuilds that child, copies start time, transition, name and icon into
 * bindable properties on the dispatcher thread, and sends changes made by the user back through a
 * write-back action. Its commands fire menu events to choose a transition or to open the frame for
 * editing. The start position is edited with wheels driven through MenuPropertyWheelHelper. The
 * icon lookup needs an IconController and runs again whenever the menu system is assigned to
 * children.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.TextInput;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

using Weltezo.Menus;
using Weltezo.Menus.Property;

using Microsoft.Practices.Prism.Commands;

using System.Windows.Media;

using Weltezo.Titan.PixelMapper;
using Weltezo.Screens.Layout;

#endregion

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal class KeyFrameViewModel : PixelMapElementViewModel
    {
        public KeyFrameViewModel(EffectInfoBase source, PixelMapElementViewModel parent)
            : base(source, parent)
        {
            // SelectTransition takes the chosen KeyFrameTransitionInfo as its command parameter;
            // EditKeyFrame takes none.
            this.SelectTransition = new DelegateCommand<KeyFrameTransitionInfo>(this.SelectFrameTransition);
            this.EditKeyFrame = new DelegateCommand(this.OnEditKeyFrameCommand);
        }

        public ICommand SelectTransition {
            get { return this.selectTransition; }
            set
            {
                if(this.selectTransition != value)
                {
                    this.selectTransition = value;
                    this.OnPropertyChanged("SelectTransition");
                }
            }
        }

        public bool TransitionPopupOpen
        {
            get { return this.transitionPopupOpen; }
            set
            {
                if(this.transitionPopupOpen != value)
                {
                    this.transitionPopupOpen = value;
                    this.OnPropertyChanged("TransitionPopupOpen");
                }
            }
        }

        public ICommand EditKeyFrame
        {
            get { return this.editKeyFrame; }
            set
            {
                if(this.editKeyFrame != value)
                {
                    this.editKeyFrame = value;
                    this.OnPropertyChanged("EditKeyFrame");
                }
            }
        }

        public int FrameIndex
        {
            // The getter reports one more than the stored field, so a stored 0 reads back as 1;
            // the setter stores and compares its value without that offset.
            get { return this.frameIndex + 1; }
            set
            {
                if(this.frameIndex != value)
                {
                    this.frameIndex = value;
                    this.OnPropertyChanged("FrameIndex");
                }
            }
        }

        public string StartPosition
        {
            get { return this.startPosition; }
            set
            {
                if(this.startPosition != value)
                {
                    this.startPosition = value;
                    this.OnPropertyChanged("StartPosition");
                }
            }
        }

        public KeyFrameTransitionInfo TransitionInfo
        {
            get { return this.transitionInfo; }
            set
            {
                if(this.transitionInfo != value)
                {
                    this.transitionInfo = value;
                    this.OnPropertyChanged("TransitionInfo");
                }
            }
        }

        public bool EditingStartPosition
        {
            get { return this.editingStartPosition; }
            set
            {
                if(this.editingStartPosition != value)
                {
                    this.editingStartPosition = value;
                    this.OnPropertyChanged("EditingStartPosition");
                }
            }
        }

        internal void Update(KeyFrameInfo frameInfo)
        {
            // Element reads this same Source, so every later lookup in this class uses the new
            // frame.
            this.Source = frameInfo;
        }

        internal override IEnumerable<KeyValuePair<EffectInfoBase, MenuProperty>> GetSourceProperties()
        {
            // Appends the transition's own properties to the frame's, pairing each with the
            // transition as its owner so edits are routed to it rather than to the frame;
            // TransitionInfo must already be non-null, which SetViewProperties ensures by copying
            // it from the frame.
            return base.GetSourceProperties().Concat(this.TransitionInfo.GetProperties().Select(p => new KeyValuePair<EffectInfoBase,MenuProperty>(this.TransitionInfo,(MenuProperty)p)));
        }

        internal event EventHandler StartTimeChanged;

        /// <summary>
        /// Casts Source on every read, so it is null whenever Source is null.
        /// </summary>
        protected KeyFrameInfo Element { get { return (KeyFrameInfo)this.Source; } }

        protected override void OnSourceElementChanged()
        {
            base.OnSourceElementChanged();
            // Children are rebuilt before the view properties are copied, and displays are told to
            // refresh only after both steps are done.
            this.SynchroniseChildren();
            this.SetViewProperties();
            this.RaiseDisplayPropertiesInvalidated();
        }

        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnSourcePropertyChanged(e);

            // Only real changes authored by the user are written back; an Owner-authored change,
            // such as the wheel helper makes, does not pass this test.
            if (e.OldValue != e.NewValue && e.Author == MenuPropertyAuthorCredentials.User)
            {
                // The write-back action takes a map of property id to new value; here the map
                // holds just the one changed property.
                var dictionary = new Dictionary<string, object> { { e.PropertyId, e.NewValue } };
                WriteBackEventFactory.CreateWriteBackAction(Element, this.MenuEvents, () => { }).Invoke(dictionary);
            }

            if (e.PropertyId == "StartTime")
            {
                // Listeners of StartTimeChanged receive the same change arguments that arrived
                // here.
                this.OnStartTimeChanged(e);
            }

            // View properties and children are refreshed after every property change, not only
            // StartTime, because the transition and the legend come from the same frame.
            this.SetViewProperties();
            this.SynchroniseChildren();
        }

        protected virtual void SynchroniseChildren()
        {
            // A frame has one transition child, so the sequence holds a single item; when there is
            // no frame, null is passed instead.
            this.SynchroniseChildren((Element == null) ? null : Enumerable.Repeat(Element.Transition, 1));
        }

        protected override PixelMapElementViewModel CreateViewModel(Weltezo.Titan.PixelMapper.Info.EffectInfoBase element)
        {
            // Every child of a key frame is wrapped as a transition view model whose parent is
            // this frame.
            return new KeyFrameTransitionViewModel(element,this);
        }

        protected override void SetChildrenMenuSystem(ContextExecutor menuEvents, WpfIconController icons, int wheelCount)
        {
            base.SetChildrenMenuSystem(menuEvents, icons, wheelCount);
            // Runs the icon lookup again once the menu system, and with it possibly an icon
            // controller, has been assigned.
            this.UpdateIconInfo();
        }

        protected override string RootNamespace
        {
            get { return "KeyFrame"; }
        }

        protected override void BeginEdit(string commandParameter)
        {
            var elementInfo = new Tuple<int,int>(Parent.Source.Id,Element.Id);

            // StartPosition is the only edit this view model accepts; any other parameter throws.
            if(commandParameter == "StartPosition")
            {
                Dictionary<int, MenuProperty> wheelValues = new Dictionary<int, MenuProperty>(1);
                // The start time is bound to wheel 0 only when the parent reports wheels; with
                // zero wheels the map stays empty and no helper is built.
                if(Parent.WheelCount != 0)
                {
                    wheelValues.Add(0, Element.StartTimeProperty);
                }
                var wheelViews = new Titan.Controllers.WheelViewParameters(Parent.WheelCount, String.Empty, String.Empty, false, wheelValues);

                var wheelHelpers = wheelValues;
                var helpers = MenuPropertyWheelHelper.CreateWheelHelpers(wheelHelpers, Element, this.MenuEvents);
                // The two callbacks raise and then drop EditingStartPosition around the wheel
                // session, and the increment and step actions reach the helpers just built through
                // the wheel index.
                StartEditingWheels(
                    WheelEditorType.Cue,
                    () => { this.EditingStartPosition = true; },
                    Element.StartTime,
                    () => { this.EditingStartPosition = false; },
                    wheelViews,
                    MenuPropertyWheelHelper.CreateIncrementValueAction(helpers),
                    MenuPropertyWheelHelper.CreateStepValueAction(helpers),
                    null,
                    null,
                    null,
                    Element.StartTimeProperty);
            }
            else
            {
                throw new ArgumentException("Unknown command parameter type passed into a Key Frame begin edit command", "commandParameter");
            }
        }

        protected override bool CanEdit(string commandParameter)
        {
            // Editing is allowed whenever a frame is present; the command parameter is not checked
            // here, so BeginEdit is where unknown parameters are rejected.
            if(this.Element == null)
                return false;

            return true;
        }

        private void SelectFrameTransition(KeyFrameTransitionInfo transitionDesctiption)
        {
            // Closes the picker first, then tells the controller which transition type the frame
            // now uses, naming the frame id and the parent shape's id.
            this.TransitionPopupOpen = false;

            this.MenuEvents.FireEvent(
                    "KeyFrame.Transition.SetTransition",
                    new ActionParameter("keyFrameId", this.Element.Id),
                    new ActionParameter("shapeId", this.Parent.Source.Id),
                    new ActionParameter("transitionType", new EffectTransitionTypeIdentifier { TypeId = transitionDesctiption.TypeId })
                );

            // Next sends the chosen transition's property values, keyed by property id, to the
            // frame path with the transition type pushed on as its head at index 0; the type is
            // set before its properties are sent.
            this.MenuEvents.FireEvent("KeyFramePropertiesChanged", new ActionParameter[]
            {
                new ActionParameter("itemPath", this.Element.Path.PushHead(transitionDesctiption.TypeId,0)),
                new ActionParameter("properties", transitionDesctiption.GetProperties().ToDictionary(p=>p.Id,p=>p.Value))
            });
        }

        private void SetViewProperties()
        {
            // Bound properties are written only on the dispatcher thread; a call from any other
            // thread is queued there and returns without changes.
            if(this.Dispatcher.CheckAccess())
            {
                var frameInfo = this.Element;
                if(frameInfo != null)
                {
                    this.StartPosition = frameInfo.StartTimeProperty.ToString();
                    this.TransitionInfo = frameInfo.Transition;

                    string legend = frameInfo.Legend;
                    // An empty or null legend makes the frame show its type id as Name.
                    this.Name = string.IsNullOrEmpty(legend) ? frameInfo.TypeId : legend;
                    this.IconId = frameInfo.IconId;

                    // The text legend is shown only while no icon image is available;
                    // OnIconUpdated keeps the image and the legend exclusive.
                    if(this.IconSource == null)
                    {
                        this.Legend = this.Name;
                    }
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(this.SetViewProperties));
            }
        }

        private void OnStartTimeChanged(EventArgs e)
        {
            if(this.StartTimeChanged != null)
                this.StartTimeChanged(this,e);
        }

        private void OnEditKeyFrameCommand()
        {
            // Asks the controller to open this frame for editing, passing the frame, its shape,
            // and the playback and cue ids stored on the frame.
            this.MenuEvents.FireEvent("KeyFrameShape.EditFrame",
                    new ActionParameter("keyFrameId", this.Element.Id),
                    new ActionParameter("shapeId", this.Parent.Source.Id),
                    new ActionParameter("keyFramePlaybackId",this.Element.PlaybackId),
                    new ActionParameter("keyFrameCueId",this.Element.CueId)
                );
        }

        protected int IconId
        {
            get { return this.iconId; }
            set
            {
                // Only a real change to the id triggers a new icon lookup.
                if(value != this.iconId)
                {
                    this.iconId = value;
                    this.UpdateIconInfo();
                }
            }
        }


        private void UpdateIconInfo()
        {
            if(this.IconController != null)
            {
                // Icon ids of zero or below mean no icon, so no lookup is made.
                if(this.iconId > 0)
                {
                    // An icon info of a type other than WpfIconStateInfo becomes null and is
                    // treated as no icon.
                    this.IconInfo = this.IconController.GetIconInfo(this.iconId) as WpfIconStateInfo;
                }
                else
                {
                    this.IconInfo = null;
                }
            }
            else
            {
                this.IconInfo = null;
            }
        }

        private WpfIconStateInfo IconInfo
        {
            get { return iconInfo; }
            set
            {
                if(this.iconInfo != value)
                {
                    //Unsubscribe from old state info
                    if(this.iconInfo != null)
                    {
                        this.iconInfo.Updated -= this.IconInfo_Updated;
                    }

                    this.iconInfo = value;

                    //Subscribe to new state info
                    if(this.iconInfo != null)
                    {
                        this.iconInfo.Updated += this.IconInfo_Updated;
                    }
                    else
                    {
                        // Without an icon the image is cleared at once, before the queued refresh
                        // runs.
                        this.IconSource = null;
                    }

                    // The legend and image refresh is queued on the dispatcher rather than run
                    // inline.
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.OnIconUpdated));
                }
            }
        }

        private void IconInfo_Updated(object sender, EventArgs e)
        {
            // The refresh is always posted to the dispatcher, whatever thread raises Updated.
            this.Dispatcher.BeginInvoke(new VoidHandler(this.OnIconUpdated));
        }

        private void OnIconUpdated()
        {
            // A loaded image empties the legend, and a missing icon or missing icon data clears
            // the image and sets the legend back to Name.
            if(this.IconInfo != null && this.IconInfo.IconData != null)
            {
                this.IconSource = iconInfo.IconData.ImageSource;
                this.Legend = string.Empty;
            }
            else
            {
                this.IconSource = null;
                this.Legend = this.Name;
            }
        }

        public string Legend
        {
            get { return legend; }
            set
            {
                if(value != this.legend)
                {
                    this.legend = value;
                    this.OnPropertyChanged("Legend");
                }
            }
        }

        public ImageSource IconSource
        {
            get { return iconSource; }
            set
            {
                if(this.iconSource != value)
                {
                    this.iconSource = value;
                    this.OnPropertyChanged("IconSource");
                }
            }
        }

        private int frameIndex;
        private string startPosition;
        private string legend = string.Empty;
        private bool editingStartPosition;
        private ICommand selectTransition;
        private bool transitionPopupOpen;
        private KeyFrameTransitionInfo transitionInfo;
        private ICommand editKeyFrame;
        private int iconId;
        private WpfIconStateInfo iconInfo;
        private ImageSource iconSource;
    }
}
