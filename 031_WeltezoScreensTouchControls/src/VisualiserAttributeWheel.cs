/*
 * Shows a single attribute's current range level and caption on a touch wheel. Assigning Attribute
 * subscribes to its ValueChanged event and seeds the level and caption. Each change event posts a
 * refresh to the dispatcher. Clearing the attribute, which Dispose also does, unsubscribes and
 * resets the wheel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
    public class VisualiserAttributeWheel : AttributeWheelBase
    {
        public const string ItemTypeId = "VisualiserWheel";

        public override string TypeId { get { return ItemTypeId; } }

        public static readonly DependencyProperty AttributeLevelProperty =
            DependencyProperty.Register("AttributeLevel", typeof(float), typeof(VisualiserAttributeWheel), new PropertyMetadata(0f));

        public static readonly DependencyProperty AttributeLevelDisplayProperty =
            DependencyProperty.Register("AttributeLevelDisplay", typeof(string), typeof(VisualiserAttributeWheel), new PropertyMetadata(string.Empty));

        static VisualiserAttributeWheel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualiserAttributeWheel), new FrameworkPropertyMetadata(typeof(VisualiserAttributeWheel)));
        }

        public VisualiserAttributeWheel()
        {
        }

        /// <summary>
        /// Watched attribute; change it through Attribute so the ValueChanged handler moves with
        /// it.
        /// </summary>
        protected IAttribute attribute;

        public float AttributeLevel
        {
            get { return (float)GetValue(AttributeLevelProperty); }
            set { SetValue(AttributeLevelProperty, value); }
        }

        public string AttributeLevelDisplay
        {
            get { return (string)GetValue(AttributeLevelDisplayProperty); }
            set { SetValue(AttributeLevelDisplayProperty, value); }
        }

        /// <summary>
        /// The old handler is detached before the field is replaced. Assigning the same instance
        /// does nothing, and null resets the wheel. The caption width follows the wheel's Wide
        /// setting.
        /// </summary>
        public IAttribute Attribute
        {
            get { return attribute; }
            set
            {
                if (attribute != value)
                {
                    if (attribute != null)
                    {
                        attribute.ValueChanged -= attribute_RangeValueChanged;
                    }

                    attribute = value;

                    if (attribute != null)
                    {
                        attribute.ValueChanged += attribute_RangeValueChanged;
                        AttributeName = attribute.Name;

                        AttributeLevel = GetAttributeLevel(attribute.SelectedFunction);
                        AttributeLevelDisplay = attribute.SelectedFunction.GetCaption(this.Wide);
                    }
                    else
                    {
                        ResetWheel();
                    }
                }
            }
        }

        /// <summary>
        /// Only range functions carry a level, so their RangeValue is returned; any other function,
        /// or null, gives 0.
        /// </summary>
        private float GetAttributeLevel(AttributeFunction function)
        {
            RangeAttributeFunction rangeFunction = function as RangeAttributeFunction;
            if (rangeFunction != null)
            {
                return rangeFunction.RangeValue;
            }
            return 0f;
        }

        /// <summary>
        /// The lambda reads the field when it runs rather than when the event fired. It therefore
        /// uses whatever attribute is assigned at that moment, and it returns early if the wheel
        /// was cleared in between.
        /// </summary>
        private void attribute_RangeValueChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                               {
                                   IAttribute current = attribute;
                                   if (current == null)
                                   {
                                       return;
                                   }
                                   AttributeLevel = GetAttributeLevel(current.SelectedFunction);
                                   AttributeLevelDisplay = current.SelectedFunction.GetCaption(this.Wide);
                               }));
        }

        /// <summary>
        /// After the base reset, the level returns to 0 and the caption empties.
        /// </summary>
        protected override void OnResetWheel()
        {
            base.OnResetWheel();
            AttributeLevel = 0f;
            AttributeLevelDisplay = string.Empty;
        }

        /// <summary>
        /// Clearing Attribute after the base dispose detaches the ValueChanged handler and resets
        /// the display.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Attribute = null;
        }
    }
}
