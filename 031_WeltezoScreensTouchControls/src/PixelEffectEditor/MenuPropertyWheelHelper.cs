/*
 * Turns wheel movements into value changes on one menu property and writes each change back, with
 * one helper per wheel. Init chooses two multipliers from the property's format string and value
 * type, one for smooth turning and one for shifted steps, and it builds a write-back action from
 * the element and menu system when none was supplied. IncrementValue acts only on float or double
 * properties, while StepValue acts on discrete ones or when shift is held. The static factories
 * build helpers keyed by wheel index, plus the callbacks that route each wheel event to its
 * helper.
 */
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.PixelMapper.Info;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal class MenuPropertyWheelHelper
    {
        public MenuPropertyWheelHelper()
        {

        }

        public MenuPropertyWheelHelper(
            MenuProperty targetProperty,
            EffectInfoBase element,
            ContextExecutor eventExecutor)
        {
            this.TargetProperty = targetProperty;
            this.Target = element;
            this.MenuSystem = eventExecutor;
            this.Init();
        }

        public MenuPropertyWheelHelper(
            MenuProperty targetProperty,
            Action<Dictionary<string, object>> writeBackAction)
        {

            this.TargetProperty = targetProperty;

            this.WriteBackAction = writeBackAction;
            this.Init();
        }
        /// <summary>
        /// Needs TargetProperty, and either WriteBackAction or Target and MenuSystem, to be set
        /// first; the two argument-taking constructors set them before calling this.
        /// </summary>
        public void Init()
        {
            if (this.WriteBackAction == null)
            {
                this.WriteBackAction = WriteBackEventFactory.CreateWriteBackAction(this.Target, this.MenuSystem, () => { });
            }

            var type = this.TargetProperty.GetValueType();
            // Only float and double count as continuous; every other type, integers included, is
            // stepped rather than turned.
            Continuous = type == typeof(Single) || type == typeof(Double);

            //Percentages
            if (!String.IsNullOrEmpty(this.TargetProperty.FormatString) && this.TargetProperty.FormatString.Contains("%"))
            {
                // The format tests run in order, so a format string holding both % and ° gets the
                // percentage setting.
                NumberWang = 1.35;
                StepMultiplier = 5;
            }
            //Angle
            else if (!String.IsNullOrEmpty(this.TargetProperty.FormatString) && this.TargetProperty.FormatString.Contains("°"))
            {
                //.00 is used in residual rotation
                if (this.TargetProperty.FormatString.Contains(".00"))
                {
                    // A degree format containing .00, such as 0.00°, gets the fine setting of 1.35
                    // per unit; plain degrees turn at 540 per unit and step 45 at a time.
                    NumberWang = 1.35;
                    StepMultiplier = 5;
                }
                else
                {
                    NumberWang = 45 * 12;
                    StepMultiplier = 45;
                }
            }
            else if (!String.IsNullOrEmpty(this.TargetProperty.FormatString) && this.TargetProperty.FormatString.Contains("m"))
            {
                // Any format containing the letter m, in any position, lands here before the
                // continuous checks.
                NumberWang = 54;
                StepMultiplier = 1;
            }
            //All other values
            else if (Continuous)
            {
                // Range stays 1 when the property is neither MenuProperty<double> nor
                // MenuProperty<float>, which selects the fine setting.
                double range = 1;
                if (TargetProperty is MenuProperty<double>)
                {
                    var mp = (MenuProperty<double>)(TargetProperty);
                    range = Math.Abs(mp.MaxValue - mp.MinValue);
                }
                else if (TargetProperty is MenuProperty<float>)
                {
                    var mp = (MenuProperty<float>)(TargetProperty);
                    range = Math.Abs(mp.MaxValue - mp.MinValue);
                }

                // For example, a minimum of 0 and a maximum of 255 give a range of 255, so the
                // value turns at 270 per unit and steps by 5; a range of 0 to 1 gives 1.35 and 1.
                if (range > 100)
                {
                    NumberWang = 45 * 6;
                    StepMultiplier = 5;
                }
                else
                {
                    NumberWang = 1.35;
                    StepMultiplier = 1;
                }

            }
            else
            {
                // Non-continuous values keep the coarse multipliers, but without shift they step
                // by exactly 1.
                NumberWang = 45 * 6;
                StepMultiplier = 5;
            }
        }

        protected MenuProperty TargetProperty { get; set; }
        protected EffectInfoBase Target { get; set; }
        protected ContextExecutor MenuSystem { get; set; }
        public double NumberWang { get; set; }
        public double StepMultiplier { get; set; }
        public Action<Dictionary<string, object>> WriteBackAction { get; set; }
        protected bool Continuous { get; set; }

        public void IncrementValue(double amount, bool shiftEnabled)
        {
            // Shifted turns are ignored here; StepValue handles shift.
            if (shiftEnabled)
            {
                return;
            }

            if (Continuous)
            {
                WriteBackDelta(amount, NumberWang);
            }
        }

        private void WriteBackDelta(double amount, double numberWang)
        {
            // The delta is scaled and converted to the property's own type; for example, an amount
            // of 2 with multiplier 1.35 on a double property gives a delta of 2.7.
            var o = new PropertyDelta(System.Convert.ChangeType(amount * numberWang, this.TargetProperty.GetValueType()));
            //Update the local value depending on the menu type
            this.TargetProperty.SetValue(o, MenuPropertyAuthorCredentials.Owner, false);

            // The local value is set with Owner credentials before the write-back, so the
            // displayed value changes even when there is no write-back action.
            if (this.WriteBackAction != null)
            {
                //Build a dictionary up to send to write back
                var edit = new Dictionary<string, object>
                    {
                        {this.TargetProperty.Id, o}
                    };

                //Write back the single value 
                this.WriteBackAction(edit);
            }
        }

        public void StepValue(double amount, bool shiftEnabled)
        {
            if (shiftEnabled)
            {
                // Shift steps any property, continuous or not, by StepMultiplier in the direction
                // of amount; an amount of zero or less counts as -1, so -0.3 with multiplier 45
                // gives -45.
                this.WriteBackDelta(amount > 0 ? 1 : -1, StepMultiplier);
                return;
            }

            // Without shift, steps change only discrete values, by one; continuous values move
            // through IncrementValue instead.
            if (!Continuous)
            {
                this.WriteBackDelta(amount > 0 ? 1 : -1, 1);
            }
        }

        public static Dictionary<int, MenuPropertyWheelHelper> CreateWheelHelpers(
            Dictionary<int, MenuProperty> wheelValues,
            EffectInfoBase element,
            ContextExecutor menuEvents)
        {
            // Each helper keeps the key of its wheel, so the wheel index passed to the callbacks
            // selects it.
            var result = new Dictionary<int, MenuPropertyWheelHelper>(wheelValues.Count);

            foreach (var wheel in wheelValues)
            {
                result.Add(
                    wheel.Key,
                    new MenuPropertyWheelHelper(wheel.Value, element, menuEvents)
                );
            }

            return result;
        }

        public static Action<double, int, bool, double> CreateIncrementValueAction(Dictionary<int, MenuPropertyWheelHelper> wheelHelpers)
        {
            // The time delta is accepted to fit the wheel callback shape and is otherwise ignored;
            // an index with no helper throws from the dictionary lookup.
            return (delta, index, shiftEnabled, timeDelta) =>
                        {
                            wheelHelpers[index].IncrementValue(delta, shiftEnabled);
                        };
        }

        public static Action<double, int, bool, double> CreateStepValueAction(Dictionary<int, MenuPropertyWheelHelper> wheelHelpers)
        {
            return (delta, index, shiftEnabled, timeDelta) =>
                        {
                            wheelHelpers[index].StepValue(delta, shiftEnabled);
                        };
        }

    }
}
