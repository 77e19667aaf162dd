/*
 * View model for an edge editor with four edges, where each edge has a position value and a rotate
 * value; it also has an X slider and a Y slider. MapControl turns fixture control ids into
 * ControlPart values, and GetRangeValue turns a part into its RangeValue property. Each of the
 * eight edge RangeValues forwards its own property changes to OnRangeValueChanged, tagged with its
 * part. SelectedHandle chooses which edge's pair of values goes to the wheels. Straighten, or
 * switching HasBladeRotate off, resets rotations to the scaled midpoint 0.5. The two slider parts
 * are wired in AttachControl to fixture attributes from ControlSetter, and OnDispose disposes
 * those attributes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using System.Windows;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    /// <summary>
    /// The generic argument is the nested ControlPart enum, so the base class's part-based members
    /// (MapControl, GetRangeValue, AttachControl) work in terms of these ten parts.
    /// </summary>
    public class EdgeRotateControlViewModel : BladeAndKeystoneBaseViewModel<EdgeRotateControlViewModel.ControlPart>
    {
        /// <summary>
        /// Each edge has a position part and a rotate part, giving eight edge parts, plus XSlider
        /// and YSlider. Only the eight edge parts have RangeValue properties here.
        /// </summary>
        public enum ControlPart
        {
            Top, TopRotate,
            Right, RightRotate,
            Bottom, BottomRotate,
            Left, LeftRotate,
            XSlider, YSlider,
        }
        /// <summary>
        /// Static, so every instance of this view model reads and writes the same DataTemplate
        /// through the Template override.
        /// </summary>
        private static DataTemplate template;

        /// <summary>
        /// Each assignment goes through the private setter, so the change handler is already
        /// subscribed when construction ends. The two sliders are not set here.
        /// </summary>
        public EdgeRotateControlViewModel()
        {
            Top = new RangeValue();
            TopRotate = new RangeValue();
            Bottom = new RangeValue();
            BottomRotate = new RangeValue();
            Left = new RangeValue();
            LeftRotate = new RangeValue();
            Right = new RangeValue();
            RightRotate = new RangeValue();
            
        }

        #region Abstract override

        /// <summary>
        /// The view for this editor is a BladeControl, and its view model is bound through
        /// BladeControl.ViewModelProperty below.
        /// </summary>
        protected override Type UserControlType
        {
            get { return typeof(BladeControl); }
        }

        protected override DependencyProperty UserControlBindingProperty
        {
            get { return BladeControl.ViewModelProperty; }
        }

        protected override DataTemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        /// <summary>
        /// The plain ids and the S-suffixed ids map to the same part, e.g. EdgeRotateTop and
        /// EdgeRotateTopS both give Top. EdgeRotateRotate and EdgeRotateRotateS both give YSlider.
        /// Only EdgeRotateXSliderS gives XSlider. Any other id falls out of the switch and reaches
        /// the throw.
        /// </summary>
        protected override ControlPart MapControl(FixtureControlId controlId)
        {
            switch (controlId)
            {
                case FixtureControlId.EdgeRotateTop:
                    return ControlPart.Top;
                case FixtureControlId.EdgeRotateRight:
                    return ControlPart.Right;
                case FixtureControlId.EdgeRotateBottom:
                    return ControlPart.Bottom;
                case FixtureControlId.EdgeRotateLeft:
                    return ControlPart.Left;
                case FixtureControlId.EdgeRotateTopOverallRotate:
                    return ControlPart.TopRotate;
                case FixtureControlId.EdgeRotateRightOverallRotate:
                    return ControlPart.RightRotate;
                case FixtureControlId.EdgeRotateBottomOverallRotate:
                    return ControlPart.BottomRotate;
                case FixtureControlId.EdgeRotateLeftOverallRotate:
                    return ControlPart.LeftRotate;
                case FixtureControlId.EdgeRotateRotate:
                    return ControlPart.YSlider;
                case FixtureControlId.EdgeRotateTopS:
                    return ControlPart.Top;
                case FixtureControlId.EdgeRotateRightS:
                    return ControlPart.Right;
                case FixtureControlId.EdgeRotateBottomS:
                    return ControlPart.Bottom;
                case FixtureControlId.EdgeRotateLeftS:
                    return ControlPart.Left;
                case FixtureControlId.EdgeRotateTopOverallRotateS:
                    return ControlPart.TopRotate;
                case FixtureControlId.EdgeRotateRightOverallRotateS:
                    return ControlPart.RightRotate;
                case FixtureControlId.EdgeRotateBottomOverallRotateS:
                    return ControlPart.BottomRotate;
                case FixtureControlId.EdgeRotateLeftOverallRotateS:                  
                    return ControlPart.LeftRotate;
                case FixtureControlId.EdgeRotateXSliderS:                    
                    return ControlPart.XSlider;
                case FixtureControlId.EdgeRotateRotateS:
                    return ControlPart.YSlider;
            }
            throw new ObvolinExpertPanelException("Unknown control Id");
        }

        /// <summary>
        /// XSlider and YSlider have no case here, so for those two parts the result stays null.
        /// </summary>
        protected override RangeValue GetRangeValue(ControlPart part)
        {
            RangeValue valueToReturn = null;
            switch (part)
            {
                case ControlPart.Top:
                    valueToReturn = Top;
                    break;
                case ControlPart.TopRotate:
                    valueToReturn = TopRotate;
                    break;
                case ControlPart.Left:
                    valueToReturn = Left;
                    break;
                case ControlPart.LeftRotate:
                    valueToReturn = LeftRotate;
                    break;
                case ControlPart.Right:
                    valueToReturn = Right;
                    break;
                case ControlPart.RightRotate:
                    valueToReturn = RightRotate;
                    break;
                case ControlPart.Bottom:
                    valueToReturn = Bottom;
                    break;
                case ControlPart.BottomRotate:
                    valueToReturn = BottomRotate;
                    break;
            }
            return valueToReturn;
        }

        #endregion        

        /// <summary>
        /// Every edge property below uses this pattern. The private setter unhooks the handler from
        /// the old RangeValue, stores the new one, hooks the handler on it, and raises the property
        /// change. A replaced value therefore stops reporting changes for this part, and assigning
        /// the same instance does nothing.
        /// </summary>
        private RangeValue topValue;
        public RangeValue Top
        {
            get { return topValue; }
            private set
            {
                if (topValue != value)
                {
                    if (topValue != null)
                        topValue.PropertyChanged -= topValue_PropertyChanged;
                    topValue = value;
                    if (topValue != null)
                        topValue.PropertyChanged += topValue_PropertyChanged;
                    OnPropertyChanged("Top");
                }
            }
        }

        private void topValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Passes the inner change on, with the Top part and the current Top value, so a change
            // to any field of the RangeValue is reported per part.
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.Top, Top);
        }

        /// <summary>
        /// Rotation value of the top edge. It is reset to 0.5 by Straighten when a top handle is
        /// selected, and when HasBladeRotate is switched off.
        /// </summary>
        private RangeValue topRotateValue;
        public RangeValue TopRotate
        {
            get { return topRotateValue; }
            private set
            {
                if (topRotateValue != value)
                {
                    if (topRotateValue != null)
                        topRotateValue.PropertyChanged -= topRotateValue_PropertyChanged;
                    topRotateValue = value;
                    if (topRotateValue != null)
                        topRotateValue.PropertyChanged += topRotateValue_PropertyChanged;
                    OnPropertyChanged("TopRotate");
                }
            }
        }

        /// <summary>
        /// Same forwarding as for Top, tagged TopRotate.
        /// </summary>
        private void topRotateValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.TopRotate, TopRotate);
        }

        /// <summary>
        /// Position value of the bottom edge, with the same subscribe and unsubscribe handling as
        /// Top.
        /// </summary>
        private RangeValue bottomValue;
        public RangeValue Bottom
        {
            get { return bottomValue; }
            private set
            {
                if (bottomValue != value)
                {
                    if (bottomValue != null)
                        bottomValue.PropertyChanged -= bottomValue_PropertyChanged;
                    bottomValue = value;
                    if (bottomValue != null)
                        bottomValue.PropertyChanged += bottomValue_PropertyChanged;
                    OnPropertyChanged("Bottom");
                }
            }
        }

        private void bottomValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.Bottom, Bottom);
        }

        /// <summary>
        /// Rotation value of the bottom edge, used together with Bottom when a bottom handle is
        /// selected.
        /// </summary>
        private RangeValue bottomRotateValue;
        public RangeValue BottomRotate
        {
            get { return bottomRotateValue; }
            private set
            {
                if (bottomRotateValue != value)
                {

                    if (bottomRotateValue != null)
                        bottomRotateValue.PropertyChanged -= bottomRotateValue_PropertyChanged;
                    bottomRotateValue = value;
                    if (bottomRotateValue != null)
                        bottomRotateValue.PropertyChanged += bottomRotateValue_PropertyChanged;
                    OnPropertyChanged("BottomRotate");

                }
            }
        }

        /// <summary>
        /// Same forwarding, tagged BottomRotate.
        /// </summary>
        private void bottomRotateValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.BottomRotate, BottomRotate);
        }

        /// <summary>
        /// Position value of the left edge. Note that GetRangeValue lists Left before Right, but
        /// the mapping is one to one either way.
        /// </summary>
        private RangeValue leftValue;
        public RangeValue Left
        {
            get { return leftValue; }
            private set
            {
                if (leftValue != value)
                {
                    if (leftValue != null)
                        leftValue.PropertyChanged -= leftValue_PropertyChanged;
                    leftValue = value;
                    if (leftValue != null)
                        leftValue.PropertyChanged += leftValue_PropertyChanged;
                    OnPropertyChanged("Left");
                }
            }
        }

        private void leftValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.Left, Left);
        }

        /// <summary>
        /// Rotation value of the left edge, used together with Left when a left handle is selected.
        /// </summary>
        private RangeValue leftRotateValue;
        public RangeValue LeftRotate
        {
            get { return leftRotateValue; }
            private set
            {
                if (leftRotateValue != value)
                {

                    if (leftRotateValue != null)
                        leftRotateValue.PropertyChanged -= leftRotateValue_PropertyChanged;
                    leftRotateValue = value;
                    if (leftRotateValue != null)
                        leftRotateValue.PropertyChanged += leftRotateValue_PropertyChanged;
                    OnPropertyChanged("LeftRotate");
                }
            }
        }

        /// <summary>
        /// Same forwarding, tagged LeftRotate.
        /// </summary>
        private void leftRotateValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.LeftRotate, LeftRotate);
        }

        /// <summary>
        /// Position value of the right edge, with the same subscribe handling as the other edges.
        /// </summary>
        private RangeValue rightValue;
        public RangeValue Right
        {
            get { return rightValue; }
            private set
            {
                if (rightValue != value)
                {
                    if (rightValue != null)
                        rightValue.PropertyChanged -= rightValue_PropertyChanged;
                    rightValue = value;
                    if (rightValue != null)
                        rightValue.PropertyChanged += rightValue_PropertyChanged;
                    OnPropertyChanged("Right");
                }
            }
        }

        private void rightValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.Right, Right);
        }

        /// <summary>
        /// Rotation value of the right edge, used together with Right when a right handle is
        /// selected.
        /// </summary>
        private RangeValue rightRotateValue;
        public RangeValue RightRotate
        {
            get { return rightRotateValue; }
            private set
            {
                if (rightRotateValue != value)
                {
                    if (rightRotateValue != null)
                        rightRotateValue.PropertyChanged -= rightRotateValue_PropertyChanged;
                    rightRotateValue = value;
                    if (rightRotateValue != null)
                        rightRotateValue.PropertyChanged += rightRotateValue_PropertyChanged;
                    OnPropertyChanged("RightRotate");
                }
            }
        }

        /// <summary>
        /// Same forwarding, tagged RightRotate. This is the last of the eight edge handlers.
        /// </summary>
        private void rightRotateValue_PropertyChanged(Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, EdgeRotateControlViewModel.ControlPart.RightRotate, RightRotate);
        }

        /// <summary>
        /// Starts as true. Switching it to false resets all four rotations and removes
        /// StraightenButton from Buttons. Switching back to true restores neither.
        /// </summary>
        private Boolean hasRotate = true;
        public Boolean HasBladeRotate
        {
            get { return hasRotate; }
            set
            {
                if (hasRotate != value)
                {
                   hasRotate = value;
                   if (!hasRotate)
                   {
                      // updating is true while the four resets run. The finally block clears it
                      // even if one of the assignments throws.
                      updating = true;
                      try
                      {
                         // 0.5 is the middle of the scaled range, the same value Straighten writes
                         // for a single edge.
                         TopRotate.ScaledValue = 0.5;
                         RightRotate.ScaledValue = 0.5;
                         BottomRotate.ScaledValue = 0.5;
                         LeftRotate.ScaledValue = 0.5;
                         Buttons.Remove(StraightenButton);
                      }
                      finally
                      {
                         updating = false;
                      }
                   }
                   // Raised on every change of the flag, after any resets have finished.
                   OnPropertyChanged("HasBladeRotate");
                }
            }
        }

        /// <summary>
        /// Setting it points XSlider at the attribute's first function. XSlider gets null when the
        /// attribute is null or, through FirstOrDefault, has no functions. The setter does not
        /// dispose the old attribute; AttachControl and OnDispose do that.
        /// </summary>
        private FixtureAttribute xSliderAttribute;
        protected FixtureAttribute XSliderAttribute
        {
            get { return xSliderAttribute; }
            set {
                if (xSliderAttribute != value)
                {
                    xSliderAttribute = value;
                    if (xSliderAttribute != null)
                        XSlider.Function = xSliderAttribute.Functions.FirstOrDefault();
                    else
                        XSlider.Function = null;
                }
            }
        }

        /// <summary>
        /// Same as XSliderAttribute but feeds YSlider, which is what the EdgeRotateRotate ids map
        /// to.
        /// </summary>
        private FixtureAttribute overallRotateAttribute;
        protected FixtureAttribute AllRotateAttribute
        {
            get { return overallRotateAttribute; }
            set
            {
                if (overallRotateAttribute != value)
                {
                    overallRotateAttribute = value;
                    if (overallRotateAttribute != null)
                        YSlider.Function = overallRotateAttribute.Functions.FirstOrDefault();
                    else
                        YSlider.Function = null;
                }
            }
        }

        /// <summary>
        /// The slider parts are wired here instead of in the base class. Each one sets the slider's
        /// control id and setter, disposes any previous attribute, fetches a new one from
        /// ControlSetter, and makes the slider visible. Every other part goes to the base
        /// implementation.
        /// </summary>
        protected override void AttachControl(ControlPart controlPart, FixtureControlStateInfo control)
        {
            switch (controlPart)
            {
                case ControlPart.XSlider:
                    XSlider.ControlId = control.ControlInfo.Id;
                    XSlider.ControlSetter = ControlSetter;
                    // The dispose comes before the replacement because the attribute setter only
                    // swaps the reference. Without this call, re-attaching would leave the old
                    // attribute undisposed.
                    if (XSliderAttribute != null)
                        XSliderAttribute.Dispose();
                    XSliderAttribute = ControlSetter.GetFixtureAttribute(control);
                    XSlider.Visible = true;
                    break;
                case ControlPart.YSlider:
                    YSlider.ControlId = control.ControlInfo.Id;
                    YSlider.ControlSetter = ControlSetter;
                    if (AllRotateAttribute != null)
                        AllRotateAttribute.Dispose();
                    AllRotateAttribute = ControlSetter.GetFixtureAttribute(control);
                    YSlider.Visible = true;
                    break;
                default:
                    base.AttachControl(controlPart, control);
                    break;
            }
        }

        /// <summary>
        /// Disposes both attributes first, then sets them to null through the setters, which also
        /// clears the XSlider and YSlider functions, and only after that runs the base disposal.
        /// </summary>
        protected override void OnDispose()
        {
            if (XSliderAttribute != null) XSliderAttribute.Dispose();
            if (AllRotateAttribute != null) AllRotateAttribute.Dispose();
            XSliderAttribute = null;
            AllRotateAttribute = null;
            base.OnDispose();
        }

        /// <summary>
        /// Selected handle of the BladeControl. A change raises the property change first and then
        /// reassigns the wheels.
        /// </summary>
        private BladeControlElement selectedHandle;
        public BladeControlElement SelectedHandle
        {
            get { return selectedHandle; }
            set
            {
                if (selectedHandle != value)
                {
                    selectedHandle = value;
                    OnPropertyChanged("SelectedHandle");
                    OnSelectedHandleChanged();
                }
            }
        }

        /// <summary>
        /// Each handle on an edge, meaning the edge itself or either rotate corner next to it,
        /// selects that edge's position and rotate parts. For example, TopLeftRotate gives Top and
        /// TopRotate, while RightTopRotate gives Right and RightRotate. Any other value calls
        /// AssignWheelsFromParts with no parts.
        /// </summary>
        private void OnSelectedHandleChanged()
        {
            switch(SelectedHandle){
                case BladeControlElement.Top:
                case BladeControlElement.TopLeftRotate:
                case BladeControlElement.TopRightRotate:
                    AssignWheelsFromParts(ControlPart.Top, ControlPart.TopRotate);
                    break;
                case BladeControlElement.Right:
                case BladeControlElement.RightBottomRotate:
                case BladeControlElement.RightTopRotate:
                    AssignWheelsFromParts(ControlPart.Right, ControlPart.RightRotate);
                    break;
                case BladeControlElement.Bottom:
                case BladeControlElement.BottomRightRotate:
                case BladeControlElement.BottomLeftRotate:
                    AssignWheelsFromParts(ControlPart.Bottom, ControlPart.BottomRotate);
                    break;
                case BladeControlElement.Left:
                case BladeControlElement.LeftBottomRotate:
                case BladeControlElement.LeftTopRotate:
                    AssignWheelsFromParts(ControlPart.Left, ControlPart.LeftRotate);
                    break;
                default:
                    AssignWheelsFromParts();
                    break;                    
            }
        }

        /// <summary>
        /// Uses the same handle grouping as OnSelectedHandleChanged, but resets only that edge's
        /// rotation to 0.5. For example, BottomLeftRotate resets BottomRotate. Any other handle
        /// leaves all values unchanged.
        /// </summary>
        public override void Straighten()
        {
            switch (SelectedHandle)
            {
                case BladeControlElement.Top:
                case BladeControlElement.TopLeftRotate:
                case BladeControlElement.TopRightRotate:
                    TopRotate.ScaledValue = 0.5;
                    break;
                case BladeControlElement.Right:
                case BladeControlElement.RightBottomRotate:
                case BladeControlElement.RightTopRotate:
                    RightRotate.ScaledValue = 0.5;
                    break;
                case BladeControlElement.Bottom:
                case BladeControlElement.BottomRightRotate:
                case BladeControlElement.BottomLeftRotate:
                    BottomRotate.ScaledValue = 0.5;
                    break;
                case BladeControlElement.Left:
                case BladeControlElement.LeftBottomRotate:
                case BladeControlElement.LeftTopRotate:
                    LeftRotate.ScaledValue = 0.5;
                    break;
            }
        }
    }
}
