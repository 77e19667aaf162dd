/*
 * Keeps a RangeValue in step with a range attribute function and sends the user's slider changes
 * back through ControlSetter. SetValues copies the function's caption, bounds and current value
 * into ScaledValue while the updating flag is raised, so the change handler does not echo them
 * back as a control write. Otherwise a Value change on ScaledValue calls SetControlValueById with
 * ControlId and the function's id. ControlSetter and ControlId must therefore be assigned before
 * the slider moves.
 */
using System.Windows.Media;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Touch.Controls.AttributeEditor.UniversalControl;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    public class SliderViewModel: UniversalAttributeFunctionViewModel
    {
        /// <summary>
        /// Raised only while SetValues runs; it is protected, so derived classes can read and set
        /// it too.
        /// </summary>
        protected bool updating = false;
        private RangeValue rangeValue = new RangeValue();
        private bool visible = false;
        private Color legendColour = Colors.Transparent;

        public SliderViewModel()
        {
            ScaledValue.PropertyChanged += ScaledValue_PropertyChanged;
        }

        public IControlManipulation ControlSetter { get; set; }

        public int ControlId { get; set; }

        protected virtual void ScaledValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!updating)
            {
                // Only a change notification named Value triggers a write; other property changes
                // on the RangeValue are ignored.
                if (e.PropertyName == "Value")
                {
                    if (Function != null)
                    {
                        ControlSetter.SetControlValueById(ControlId, Function.Id, (float)ScaledValue.ScaledValue);
                    }
                }
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }


        public RangeValue ScaledValue
        {
            get
            {
                return rangeValue;
            }
            protected set
            {
                if (rangeValue != value)
                {
                    rangeValue = value;
                    OnPropertyChanged("ScaledValue");
                }
            }
        }



        public Color LegendColour
        {
            get
            {
                return legendColour;
            }
            set
            {
                if (legendColour != value)
                {
                    legendColour = value;
                    OnPropertyChanged("LegendColour");
                }
            }
        }

        protected override void SetValues()
        {
            if (Function != null)
            {
                updating = true;
                // The finally block clears updating even if reading the function throws, so later
                // user changes are still sent.
                try
                {
                    DisplayString = Function.GetCaption(false);
                    // For a function that is not a range function, only the caption updates; the
                    // slider keeps its previous bounds and value.
                    RangeAttributeFunction rf = Function as RangeAttributeFunction;
                    if (rf != null)
                    {
                        ScaledValue.StartValue = rf.MinValue;
                        ScaledValue.EndValue = rf.MaxValue;
                        ScaledValue.ScaledValue = rf.RangeValue;
                    }
                }
                finally
                {
                    updating = false;
                }
            }
        }
    }
}
