using System;
using System.ComponentModel;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer.ImageControl
{
    /// <summary>
    /// A <see cref="SliderViewModel"/> meant to control the zoom of an image.
    /// </summary>
    public class ImageZoomSliderViewModel : SliderViewModel
    {
        /// <summary>
        /// Function ids in Control.Functions. ScaledValue_PropertyChanged picks one from the zoom
        /// value, and SetValues treats 2 as the unzoomed state.
        /// </summary>
        private const int BackgroundImageZoomFunctionId = 1;
        private const int BackgroundAndForegroundImageZoomFunctionId = 2;
        private const int ForegroundImageZoomFunctionId = 3;

        private FixtureControlStateInfo control;
        private Dispatcher Dispatcher { get; set; }
        public MenuProperty<float> valueProperty;

        public ImageZoomSliderViewModel()
            : base()
        {
            // Zoom is a percentage from 0 to 1000, and 100 is the unzoomed default. These limits
            // match the split points used when a function is chosen.
            valueProperty = new MenuProperty<float>(100f)
            {
                DisplayName = "Image Zoom",
                Id = "ImageZoom",
                MinValue = 0,
                MaxValue = 1000,
                DefaultValue = 100,
                FormatString = "0.##"
            };

            // The dispatcher of the constructing thread is captured here, so that menu property
            // changes raised on other threads can be marshalled back to it.
            Dispatcher = Dispatcher.CurrentDispatcher;
            // start listening to any changes made to the action paramater
            valueProperty.ValueChanged += OnMenuPropertyChanged;
        }

        /// <summary>
        /// Gets or sets the target control state.
        /// </summary>
        public FixtureControlStateInfo Control
        {
            get { return control; }
            set
            {
                if (control != value)
                {
                    // stop listening to previous control
                    if (control != null)
                    {
                        control.Updated -= ControlUpdated;
                    }

                    control = value;

                    // start listening to new control
                    if (control != null)
                    {
                        // SetValues runs before the subscription, so the slider is filled from the
                        // new control before any Updated event can arrive. SetValues dereferences
                        // Control, so it is only called for a non-null control.
                        SetValues();
                        control.Updated += ControlUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the event of the control being updated.
        /// Need to update the slider's <see cref="DisplayString"/> and <see cref="DisplayValue"/> to reflect the control.
        /// </summary>
        private void ControlUpdated(object sender, EventArgs e)
        {
            SetValues();
        }

        /// <summary>
        /// Handles the propoerty changed event for the <see cref="ScaledValue"/> to apply to the Control
        /// </summary>
        protected override void ScaledValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The updating guard stops values loaded by SetValues from being sent back to the
            // console.
            if (!updating && e.PropertyName == "Value" && Control != null)
            {
                int functionId = -1;
                // Values below 0 or above 1000 also fall through to the combined function, as 100
                // does.
                if (ScaledValue.Value >= 0 && ScaledValue.Value < 100)
                {
                    functionId = BackgroundImageZoomFunctionId;
                }
                else if (ScaledValue.Value > 100 && ScaledValue.Value <= 1000)
                {
                    functionId = ForegroundImageZoomFunctionId;
                }
                else
                {
                    // Zoom is at exactly 100, so set both functions to max
                    functionId = BackgroundAndForegroundImageZoomFunctionId;
                }

                // Zoom in 0-100 range means decreasing the size, applying to the background image
                if (functionId != BackgroundAndForegroundImageZoomFunctionId)
                {
                    // Need to convert the value to a 0-1 range for the correct min and max of the specific function
                    double minVal = Control.Functions[functionId].MinValue;
                    double maxVal = Control.Functions[functionId].MaxValue;
                    // The zoom is normalised into the chosen function's own range. For example,
                    // with a range of 100 to 1000, a zoom of 550 gives 0.5.
                    float value = (float)((ScaledValue.Value - minVal) / (maxVal - minVal));

                    ControlSetter.SetControlValueById(ControlId, functionId, value);
                }
                else
                {
                    // At the split point both images are sent the top of their range, which shows
                    // the image unzoomed.
                    ControlSetter.SetControlValueById(ControlId, functionId, 1);
                }
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// Handles the event of the <see cref="valueProperty"/> changing.
        /// </summary>
        private void OnMenuPropertyChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                // Changes authored by Owner are skipped because SetValues writes them itself.
                // Without this, SetValues would feed its own value back into ScaledValue.
                var arg = e as ActionParameterChangedEventArgs;
                if (arg != null && arg.Author != MenuPropertyAuthorCredentials.Owner)
                {
                    if (arg.PropertyId == valueProperty.Id)
                    {
                        // NewValue is unboxed straight to float, so it must hold a boxed float or
                        // the cast throws.
                        ScaledValue.Value = (float)arg.NewValue;
                    }
                }
            }
            else
            {
                // This re-enters the handler on the dispatcher thread. The 0 argument only fills
                // the Action<object> parameter.
                Dispatcher.BeginInvoke(new Action<object>(a =>
                {
                    this.OnMenuPropertyChanged(sender, e);
                }), DispatcherPriority.Normal, 0);
            }
        }

        public string DisplayValue
        {
            // For example, 12.5 shows as "12.5%" and 100 shows as "100%".
            get { return string.Format("{0:0.##}%", ScaledValue.Value); }
        }

        /// <summary>
        /// Populates the local control id, displaystring and value from the attached control.
        /// </summary>
        protected override void SetValues()
        {
            // The finally block restores updating even if reading the control's info throws
            // partway through.
            updating = true;

            try
            {
                DisplayString = valueProperty.DisplayName;
                ControlId = Control.ControlInfo.Id;

                int functionId = Control.ControlInfo.ProgrammerLevel.FunctionId;
                // The slider range spans the lowest minimum and the highest maximum across all
                // functions. With no functions, the start stays float.MaxValue and the end stays
                // float.MinValue.
                float minVal = float.MaxValue;
                float maxVal = float.MinValue;
                foreach (FixtureControlFunctionInformation func in Control.Functions.Values)
                {
                    if (func.MinValue < minVal)
                    {
                        minVal = func.MinValue;
                    }
                    if (func.MaxValue > maxVal)
                    {
                        maxVal = func.MaxValue;
                    }
                }
                ScaledValue.StartValue = minVal;
                ScaledValue.EndValue = maxVal;

                /* Before clicking/setting zoom, it defaults to having the Background and Foreground
                 * both at maxVal, for some reason. This is so that it appears fully Unzoomed (filling the screen).
                 * 
                 * Therefore, if we detect this. we set it fully zoomed out
                 */
                if (functionId == BackgroundAndForegroundImageZoomFunctionId)
                {
                    ScaledValue.Value = 100;
                }
                else
                {
                    ScaledValue.Value = Control.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue;
                }
                OnPropertyChanged("DisplayValue");

                // This is to ensure the class-wide updater kicks off
                valueProperty.SetValue((float)ScaledValue.Value, MenuPropertyAuthorCredentials.Owner);
            }
            finally
            {
                updating = false;
            }
        }

        protected override void OnDispose()
        {
            valueProperty.ValueChanged -= OnMenuPropertyChanged;
            base.OnDispose();
        }
    }
}
