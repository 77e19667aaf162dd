/*
 * View models for single effect properties shown in the editor, plus a preview model for key-frame
 * shapes. The integer model writes user edits as deltas while its value is strictly inside its
 * range and as absolute values at a limit; the rotate model snaps angles to step multiples; the
 * string model mirrors its text into DisplayValue. The preview model exposes scale, offset and
 * view mode, recomputing Offset from the shape's phase whenever it is filled or its info changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Property;

using System.Collections;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.Acw.Titan;


namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    /// <summary>
    /// Placeholder with no bound properties, shown as a blank name and a dash.
    /// </summary>
    public class ElementPropertyEmptyViewModel : ElementPropertyViewModel
    {
        public ElementPropertyEmptyViewModel()
        {
            Name = String.Empty;
            DisplayValue = "-";
        }
    }

    class ElementRotatePropertyViewModel : ElementDoublePropertyViewModel
    {
        public ElementRotatePropertyViewModel(IEnumerable<ElementPropertyContainer> properties) : base(properties) 
        {
        }

        public const string RotatePropertyId = "Angle";

        /// <summary>
        /// Step the angle in a clockwise direction to the requested stepsize
        /// </summary>
        /// <param name="stepSize"></param>
        public void StepClockwise(double stepSize)
        {
            // Moves to the next multiple of stepSize above Value and wraps at 360, writing through
            // UserValue as a user edit; e.g. Value 37, step 15 gives floor(52/15)*15 = 45, and
            // Value 350 gives 360 % 360 = 0.
            UserValue = ((Math.Floor((Value + stepSize) / stepSize) * stepSize) % 360);
        }

        public override bool SupportsWheelAssign
        {
            get
            {
                return true;
            }
        }
    }

    class ElementPropertyIntViewModel : ElementPropertyViewModel<int>
    {
        public ElementPropertyIntViewModel(IEnumerable<ElementPropertyContainer> properties) : base(properties)
        {

        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            DisplayValue = Value.ToString();
        }

        public override bool SupportsWheelAssign
        {
            get
            {
                return true;
            }
        }

        protected override void WriteBackDifference(int oldValue, int newValue)
        {
            // Each selected element receives the same change as a PropertyDelta, so elements
            // holding different values keep their offsets; e.g. 5 to 8 sends a delta of 3.
            var delta = newValue - oldValue;

            foreach (var element in SelectedElements)
            {
                ((ElementPropertyContainer)element).WriteBack(new PropertyDelta(delta));
            }
        }

        public override int UserValue
        {
            get
            {
                return base.UserValue;
            }
            set
            {
                // At or beyond MinValue or MaxValue the edit is written as an absolute value to
                // every element instead of as a delta.
                bool proportional = Value > MinValue && Value < MaxValue;
                SetValue(value, true, proportional);
            }
        }
    }


    class ElementStringPropertyViewModel : ElementPropertyViewModel<string>
    {
        public ElementStringPropertyViewModel(IEnumerable<ElementPropertyContainer> properties) : base(properties)
        {
            // Set after the base constructor, so it is still null when that constructor calls
            // OnValueChanged.
            Property = properties.First().Id;
        }

        public const string StringPropertyId = "DisplayText";

        public string Property { get; set; }

        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
            }
        }

        protected override void OnValueChanged()
        {
            DisplayValue = Value;
            base.OnValueChanged();
        }

        protected override void WriteBackDifference(string oldValue, string newValue)
        {
            // Only reached when SetValue is called with proportional true; the inherited UserValue
            // passes false.
            throw new NotSupportedException();
        }
    }

    class KeyFrameShapePreviewViewModel : PreviewViewModel, IDisposable
    {
        public override string TypeId
        {
            get
            {
                return "KeyShape";
            }
        }

        internal EffectEditor Parent { get; set; }

        double scale = 1;
        double offset;
        ViewMode viewingMode = ViewMode.Timeline;

        public KeyFrameShapePreviewViewModel(EffectEditor parent)
        {
            Parent = parent;
        }

        public ViewMode ViewingMode
        {
            get
            {
                return viewingMode;
            }
            set
            {
                if (viewingMode != value)
                {
                    viewingMode = value;
                    OnPropertyChanged("ViewingMode");
                }
            }
        }


        public double Scale
        {
            get
            {
                return scale;
            }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    OnPropertyChanged("Scale");
                }
            }
        }

        public double Offset
        {
            get
            {
                return offset;
            }
            set
            {
                if (offset != value)
                {
                    offset = value;
                    OnPropertyChanged("Offset");
                }
            }
        }

        private KeyFrameShapeInfo KeyFrameInfo
        {
            get
            {
                return Info as KeyFrameShapeInfo;
            }
        }

        protected override void Fill()
        {
            base.Fill();
            if (KeyFrameInfo != null)
            {
                // Phase offset in degrees becomes a fraction of a full turn, e.g. 90 gives 0.25;
                // an Info of another type leaves Offset unchanged.
                Offset = KeyFrameInfo.PhaseOffset / 360d;
            }
        }

        internal override void OnInfoPropertyChanged(ActionParameterChangedEventArgs e)
        {
            if (KeyFrameInfo != null)
            {
                // Keeps Offset in step with phase changes made after Fill.
                Offset = KeyFrameInfo.PhaseOffset / 360d;
            }
        }
    }
}
