/*
 * Holds the state behind KeystoneControl: eight RangeValue corner coordinates plus two ratio
 * sliders, each tied to fixture controls. MapControl turns each FixtureControlId into a
 * ControlPart, and AttachControl wires the two slider parts here while handing corner parts to the
 * base class, which reads corners back through GetRangeValue. Each corner RangeValue is subscribed
 * when it is assigned, so its PropertyChanged events are forwarded to OnRangeValueChanged together
 * with the matching part. Choosing a SelectedHandle sends that corner's X and Y parts to
 * AssignWheelsFromParts, and Straighten adjusts corners relative to the selected handle.
 */
using System;
using System.Linq;
using System.Windows;
using Weltezo.Titan.Controllers;
using Weltezo.General.WpfControlLibrary;
using System.ComponentModel;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    public class QuadControlViewModel : BladeAndKeystoneBaseViewModel<QuadControlViewModel.ControlPart>
    {
        /// <summary>
        /// The first eight values are corner coordinates, each backed by a RangeValue. The last two
        /// are the ratio sliders, which have no RangeValue, so GetRangeValue returns null for them.
        /// </summary>
        public enum ControlPart
        {
            TopLeftX,
            TopLeftY,
            TopRightX,
            TopRightY,
            BottomLeftX,
            BottomLeftY,
            BottomRightX,
            BottomRightY,
            XSlider,
            YSlider
        }

        /// <summary>
        /// Static, so one DataTemplate is shared by every QuadControlViewModel instance; setting
        /// Template on any one instance changes it for all of them.
        /// </summary>
        private static DataTemplate template;

        private RangeValue topLeftX;
        private RangeValue topLeftY;
        private RangeValue topRightX;
        private RangeValue topRightY;
        private RangeValue bottomLeftX;
        private RangeValue bottomLeftY;
        private RangeValue bottomRightX;
        private RangeValue bottomRightY;
        /// <summary>
        /// Both ratio attributes are owned here: each is disposed before it is replaced in
        /// AttachControl, and again in OnDispose.
        /// </summary>
        private FixtureAttribute keystoneXRatioAttribute;
        private FixtureAttribute keystoneYRatioAttribute;
        private QuadControlElement selectedHandle;

        /// <summary>
        /// Assigning through the private setters rather than the fields attaches each new
        /// RangeValue's PropertyChanged handler. Writing the fields directly would leave corner
        /// edits unforwarded.
        /// </summary>
        public QuadControlViewModel()
        {
            TopLeftX = new RangeValue();
            TopLeftY = new RangeValue();

            TopRightX = new RangeValue();
            TopRightY = new RangeValue();

            BottomLeftX = new RangeValue();
            BottomLeftY = new RangeValue();

            BottomRightX = new RangeValue();
            BottomRightY = new RangeValue();
        }

        /// <summary>
        /// Pairs this view model with KeystoneControl and its ViewModel property, which is the
        /// property KeystoneControl's mouse handlers read.
        /// </summary>
        protected override Type UserControlType
        {
            get { return typeof(KeystoneControl); }
        }

        protected override DependencyProperty UserControlBindingProperty
        {
            get { return KeystoneControl.ViewModelProperty; }
        }

        protected override DataTemplate Template
        {
            get
            {
                return template;
            }
            set
            {
                template = value;
            }
        }

        /// <summary>
        /// All eight corner properties follow this pattern. On a real change, the handler is moved
        /// from the old RangeValue to the new one so the replaced instance stops feeding events,
        /// and then change notification is raised. Assigning the same instance again does nothing.
        /// </summary>
        public RangeValue TopLeftX
        {
            get
            {
                return topLeftX;
            }
            private set
            {
                if(topLeftX != value)
                {
                    if(topLeftX != null)
                    {
                        topLeftX.PropertyChanged -= topLeftX_PropertyChanged;
                    }
                    topLeftX = value;
                    if(topLeftX != null)
                    {
                        topLeftX.PropertyChanged += topLeftX_PropertyChanged;
                    }
                    OnPropertyChanged("TopLeftX");
                }
            }
        }

        /// <summary>
        /// Forwards every property change of the current TopLeftX to OnRangeValueChanged, tagged as
        /// ControlPart.TopLeftX. The other seven corner handlers do the same for their own part.
        /// </summary>
        private void topLeftX_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.TopLeftX, TopLeftX);
        }

        public RangeValue TopLeftY
        {
            get
            {
                return topLeftY;
            }
            private set
            {
                if (topLeftY != value)
                {
                    if (topLeftY != null)
                    {
                        topLeftY.PropertyChanged -= topLeftY_PropertyChanged;
                    }
                    topLeftY = value;
                    if (topLeftY != null)
                    {
                        topLeftY.PropertyChanged += topLeftY_PropertyChanged;
                    }
                    OnPropertyChanged("TopLeftY");
                }
            }
        }

        private void topLeftY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.TopLeftY, TopLeftY);
        }

        public RangeValue TopRightX
        {
            get
            {
                return topRightX;
            }
            private set
            {
                if (topRightX != value)
                {
                    if (topRightX != null)
                    {
                        topRightX.PropertyChanged -= topRightX_PropertyChanged;
                    }
                    topRightX = value;
                    if (topRightX != null)
                    {
                        topRightX.PropertyChanged += topRightX_PropertyChanged;
                    }
                    OnPropertyChanged("TopRightX");
                }
            }
        }

        private void topRightX_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.TopRightX, TopRightX);
        }

        public RangeValue TopRightY
        {
            get
            {
                return topRightY;
            }
            private set
            {
                if (topRightY != value)
                {
                    if (topRightY != null)
                    {
                        topRightY.PropertyChanged -= topRightY_PropertyChanged;
                    }
                    topRightY = value;
                    if (topRightY != null)
                    {
                        topRightY.PropertyChanged += topRightY_PropertyChanged;
                    }
                    OnPropertyChanged("TopRightY");
                }
            }
        }

        private void topRightY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.TopRightY, TopRightY);
        }

        public RangeValue BottomLeftX
        {
            get
            {
                return bottomLeftX;
            }
            private set
            {
                if (bottomLeftX != value)
                {
                    if (bottomLeftX != null)
                    {
                        bottomLeftX.PropertyChanged -= bottomLeftX_PropertyChanged;
                    }
                    bottomLeftX = value;
                    if (bottomLeftX != null)
                    {
                        bottomLeftX.PropertyChanged += bottomLeftX_PropertyChanged;
                    }
                    OnPropertyChanged("BottomLeftX");
                }
            }
        }

        private void bottomLeftX_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.BottomLeftX, BottomLeftX);
        }

        public RangeValue BottomLeftY
        {
            get
            {
                return bottomLeftY;
            }
            private set
            {
                if (bottomLeftY != value)
                {
                    if (bottomLeftY != null)
                    {
                        bottomLeftY.PropertyChanged -= bottomLeftY_PropertyChanged;
                    }
                    bottomLeftY = value;
                    if (bottomLeftY != null)
                    {
                        bottomLeftY.PropertyChanged += bottomLeftY_PropertyChanged;
                    }
                    OnPropertyChanged("BottomLeftY");
                }
            }
        }

        private void bottomLeftY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.BottomLeftY, BottomLeftY);
        }

        public RangeValue BottomRightX
        {
            get
            {
                return bottomRightX;
            }
            private set
            {
                if (bottomRightX != value)
                {
                    if (bottomRightX != null)
                    {
                        bottomRightX.PropertyChanged -= bottomRightX_PropertyChanged;
                    }
                    bottomRightX = value;
                    if (bottomRightX != null)
                    {
                        bottomRightX.PropertyChanged += bottomRightX_PropertyChanged;
                    }
                    OnPropertyChanged("BottomRightX");
                }
            }
        }

        private void bottomRightX_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.BottomRightX, BottomRightX);
        }

        public RangeValue BottomRightY
        {
            get
            {
                return bottomRightY;
            }
            private set
            {
                if (bottomRightY != value)
                {
                    if (bottomRightY != null)
                    {
                        bottomRightY.PropertyChanged -= bottomRightY_PropertyChanged;
                    }
                    bottomRightY = value;
                    if (bottomRightY != null)
                    {
                        bottomRightY.PropertyChanged += bottomRightY_PropertyChanged;
                    }
                    OnPropertyChanged("BottomRightY");
                }
            }
        }

        private void bottomRightY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnRangeValueChanged(e, ControlPart.BottomRightY, BottomRightY);
        }

        /// <summary>
        /// Assigning a different attribute also points XSlider.Function at that attribute's first
        /// function, or at the default when it has none. A null attribute sets the function to
        /// null. Assigning the same attribute again leaves XSlider untouched.
        /// </summary>
        protected FixtureAttribute XRatioAttribute
        {
            get { return keystoneXRatioAttribute; }
            set
            {
                if (keystoneXRatioAttribute != value)
                {
                    keystoneXRatioAttribute = value;

                    if (keystoneXRatioAttribute != null)
                    {
                        XSlider.Function = keystoneXRatioAttribute.Functions.FirstOrDefault();
                    }
                    else
                    {
                        XSlider.Function = null;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors XRatioAttribute, but drives YSlider.
        /// </summary>
        protected FixtureAttribute YRatioAttribute
        {
            get { return keystoneYRatioAttribute; }
            set
            {
                if(keystoneYRatioAttribute != value)
                {
                    keystoneYRatioAttribute = value;

                    if (keystoneYRatioAttribute != null)
                    {
                        YSlider.Function = keystoneYRatioAttribute.Functions.FirstOrDefault();
                    }
                    else
                    {
                        YSlider.Function = null;
                    }
                }
            }
        }

        /// <summary>
        /// For a slider part, the control's id and the setter are copied onto the slider, the
        /// previous attribute is disposed before a new one is fetched, and the slider is made
        /// visible. Every corner part is handed to the base implementation.
        /// </summary>
        protected override void AttachControl(ControlPart controlPart, FixtureControlStateInfo control)
        {
            switch (controlPart)
            {
                case ControlPart.XSlider:
                    XSlider.ControlId = control.ControlInfo.Id;
                    XSlider.ControlSetter = ControlSetter;
                    if(XRatioAttribute != null)
                    {
                        // Disposal comes before the reassignment because once the property holds
                        // the new attribute, the old one can no longer be reached.
                        XRatioAttribute.Dispose();
                    }
                    // This goes through the XRatioAttribute setter, which also updates
                    // XSlider.Function.
                    XRatioAttribute = ControlSetter.GetFixtureAttribute(control);
                    XSlider.Visible = true;
                    break;
                case ControlPart.YSlider:
                    YSlider.ControlId = control.ControlInfo.Id;
                    YSlider.ControlSetter = ControlSetter;
                    if (YRatioAttribute != null)
                    {
                        YRatioAttribute.Dispose();
                    }
                    YRatioAttribute = ControlSetter.GetFixtureAttribute(control);
                    YSlider.Visible = true;
                    break;
                default:
                    base.AttachControl(controlPart, control);
                    break;
            }
        }

        /// <summary>
        /// Only the eight corner parts have a RangeValue; XSlider, YSlider and any other value fall
        /// through the switch and yield null.
        /// </summary>
        protected override RangeValue GetRangeValue(ControlPart part)
        {
            RangeValue rangeValue = null;
            switch(part)
            {
                case ControlPart.TopLeftX:
                    rangeValue = TopLeftX;
                    break;
                case ControlPart.TopLeftY:
                    rangeValue = TopLeftY;
                    break;
                case ControlPart.TopRightX:
                    rangeValue = TopRightX;
                    break;
                case ControlPart.TopRightY:
                    rangeValue = TopRightY;
                    break;
                case ControlPart.BottomLeftX:
                    rangeValue = BottomLeftX;
                    break;
                case ControlPart.BottomLeftY:
                    rangeValue = BottomLeftY;
                    break;
                case ControlPart.BottomRightX:
                    rangeValue = BottomRightX;
                    break;
                case ControlPart.BottomRightY:
                    rangeValue = BottomRightY;
                    break;
            }
            return rangeValue;
        }

        /// <summary>
        /// The Ai1 and Ai2 ids for each corner coordinate map to the same part. Ai1KeystoneControl
        /// drives XSlider. Ai2KeystoneControl and Ai2BladeControl both drive YSlider. Any other id
        /// throws ObvolinExpertPanelException.
        /// </summary>
        protected override ControlPart MapControl(FixtureControlId controlId)
        {
            switch(controlId)
            {
                case FixtureControlId.Ai1KeystoneTopLeftX:
                case FixtureControlId.Ai2KeystoneTopLeftX:
                    return ControlPart.TopLeftX;
                case FixtureControlId.Ai1KeystoneTopLeftY:
                case FixtureControlId.Ai2KeystoneTopLeftY:
                    return ControlPart.TopLeftY;
                case FixtureControlId.Ai1KeystoneTopRightX:
                case FixtureControlId.Ai2KeystoneTopRightX:
                    return ControlPart.TopRightX;
                case FixtureControlId.Ai1KeystoneTopRightY:
                case FixtureControlId.Ai2KeystoneTopRightY:
                    return ControlPart.TopRightY;
                case FixtureControlId.Ai1KeystoneBottomRightX:
                case FixtureControlId.Ai2KeystoneBottomRightX:
                    return ControlPart.BottomRightX;
                case FixtureControlId.Ai1KeystoneBottomRightY:
                case FixtureControlId.Ai2KeystoneBottomRightY:
                    return ControlPart.BottomRightY;
                case FixtureControlId.Ai1KeystoneBottomLeftX:
                case FixtureControlId.Ai2KeystoneBottomLeftX:
                    return ControlPart.BottomLeftX;
                case FixtureControlId.Ai1KeystoneBottomLeftY:
                case FixtureControlId.Ai2KeystoneBottomLeftY:
                    return ControlPart.BottomLeftY;
                case FixtureControlId.Ai1KeystoneControl:
                    return ControlPart.XSlider;
                case FixtureControlId.Ai2KeystoneControl:
                    return ControlPart.YSlider;
                case FixtureControlId.Ai2BladeControl:
                    return ControlPart.YSlider;
                default:
                    throw new ObvolinExpertPanelException("Unrecognised control id " + controlId.ToString());
            }
        }

        /// <summary>
        /// Each attribute is disposed first and then set to null through its setter, whose null
        /// branch also clears the matching slider's Function.
        /// </summary>
        protected override void OnDispose()
        {
            if (XRatioAttribute != null) XRatioAttribute.Dispose();
            if (YRatioAttribute != null) YRatioAttribute.Dispose();
            XRatioAttribute = null;
            YRatioAttribute = null;
            base.OnDispose();
        }

        /// <summary>
        /// A real change raises notification for SelectedHandle and then rebuilds the wheel
        /// assignment; reassigning the same handle does neither.
        /// </summary>
        public QuadControlElement SelectedHandle
        {
            get
            {
                return selectedHandle;
            }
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
        /// A corner handle passes its own X and Y parts to AssignWheelsFromParts. Edge handles such
        /// as Top, and any other value, fall to the default branch, which calls it with no parts.
        /// </summary>
        private void OnSelectedHandleChanged()
        {
            switch (SelectedHandle)
            {
                case QuadControlElement.TopLeft:
                    AssignWheelsFromParts(ControlPart.TopLeftX, ControlPart.TopLeftY);
                    break;
                case QuadControlElement.TopRight:
                    AssignWheelsFromParts(ControlPart.TopRightX, ControlPart.TopRightY);
                    break;
                case QuadControlElement.BottomLeft:
                    AssignWheelsFromParts(ControlPart.BottomLeftX, ControlPart.BottomLeftY);
                    break;
                case QuadControlElement.BottomRight:
                    AssignWheelsFromParts(ControlPart.BottomRightX, ControlPart.BottomRightY);
                    break;
                default:
                    AssignWheelsFromParts();
                    break;
            }
        }

        /// <summary>
        /// Aligns corners around SelectedHandle. A corner handle copies its own values onto its
        /// neighbours: for TopLeft at X=10, Y=20, TopRightY becomes 20 and BottomLeftX becomes 10,
        /// which levels the top edge and squares up the left edge. An edge handle averages that
        /// edge's two coordinates: Top with TopLeftY 10 and TopRightY 30 sets both to 20. Any other
        /// handle value changes nothing.
        /// </summary>
        public override void Straighten()
        {
            switch (SelectedHandle)
            {
                case QuadControlElement.TopLeft:
                    TopRightY.ScaledValue = TopLeftY.ScaledValue;
                    BottomLeftX.ScaledValue = TopLeftX.ScaledValue;
                    break;
                case QuadControlElement.Top:
                    {
                        var y = (TopLeftY.ScaledValue + TopRightY.ScaledValue) / 2;
                        TopLeftY.ScaledValue = y;
                        TopRightY.ScaledValue = y;
                    }
                    break;
                // Mirrors TopLeft: the top edge takes TopRightY and the right edge takes
                // TopRightX.
                case QuadControlElement.TopRight:
                    TopLeftY.ScaledValue = TopRightY.ScaledValue;
                    BottomRightX.ScaledValue = TopRightX.ScaledValue;
                    break;
                case QuadControlElement.Right:
                    {
                        var x = (TopRightX.ScaledValue + BottomRightX.ScaledValue) / 2;
                        TopRightX.ScaledValue = x;
                        BottomRightX.ScaledValue = x;
                    }
                    break;
                // Levels the bottom edge to BottomRightY and squares up the right edge to
                // BottomRightX.
                case QuadControlElement.BottomRight:
                    TopRightX.ScaledValue = BottomRightX.ScaledValue;
                    BottomLeftY.ScaledValue = BottomRightY.ScaledValue;
                    break;
                case QuadControlElement.Bottom:
                    {
                        var y = (BottomLeftY.ScaledValue + BottomRightY.ScaledValue) / 2;
                        BottomLeftY.ScaledValue = y;
                        BottomRightY.ScaledValue = y;
                    }
                    break;
                // Squares up the left edge to BottomLeftX and levels the bottom edge to
                // BottomLeftY.
                case QuadControlElement.BottomLeft:
                    TopLeftX.ScaledValue = BottomLeftX.ScaledValue;
                    BottomRightY.ScaledValue = BottomLeftY.ScaledValue;
                    break;
                case QuadControlElement.Left:
                    {
                        var x = (TopLeftX.ScaledValue + BottomLeftX.ScaledValue) / 2;
                        TopLeftX.ScaledValue = x;
                        BottomLeftX.ScaledValue = x;
                    }
                    break;
            }
        }
    }
}
