/*
 * Lays out a set of TimesAttributeWheel controls, assigns each one the attribute selected for its
 * index, and turns touches on the wheels into menu input. OnPropertiesChanged reads EditDelay and
 * TimeCodeDisplayMode from layout properties, and the display mode is pushed down to every wheel.
 * Button presses are injected as a down and up pair. Wheel turns become scaled OnValueChanged
 * input whose action name says fade or delay according to EditDelay.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("timesAttributeWheel")]
    public class TimesAttributeWheelView : AttributeWheelViewBase
    {
        /// <summary>
        /// Prefix for the template part names, handed together with the TimesWheel type id to
        /// OnApplyTemplateBase.
        /// </summary>
        private static readonly string attributeWheelReferenceNameBase = "PART_TimesAttributeWheel_";

        public static readonly DependencyProperty EditDelayProperty =
            DependencyProperty.Register("EditDelay", typeof(bool), typeof(TimesAttributeWheelView), new PropertyMetadata(false));

        static TimesAttributeWheelView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimesAttributeWheelView), new FrameworkPropertyMetadata(typeof(TimesAttributeWheelView)));
        }

        public TimesAttributeWheelView()
        {
        }

        public bool EditDelay
        {
            get { return (bool)GetValue(EditDelayProperty); }
            set { SetValue(EditDelayProperty, value); }
        }

        private bool timeCodeDisplayMode = false;

        /// <summary>
        /// Passes a change on to every non-null wheel; each entry is cast to TimesAttributeWheel,
        /// so the list must hold only that type.
        /// </summary>
        public bool TimeCodeDisplayMode
        {
            get { return timeCodeDisplayMode; }
            set
            {
                if (timeCodeDisplayMode != value)
                {
                    timeCodeDisplayMode = value;
                    for (int wheelIndex = 0; wheelIndex < attributeWheels.Count; wheelIndex++)
                    {
                        if (attributeWheels[wheelIndex] != null)
                        {
                            ((TimesAttributeWheel)attributeWheels[wheelIndex]).TimeCodeDisplayMode = TimeCodeDisplayMode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range indices and wheels of another type are ignored. A missing AttributeSource,
        /// or an attribute that is not an IFixtureAttribute, assigns null and so resets the wheel.
        /// The display mode is reapplied so the wheel matches the view.
        /// </summary>
        protected override void UpdateWheelAssignment(int wheelIndex)
        {
            if (attributeWheels != null && wheelIndex < attributeWheels.Count)
            {
                TimesAttributeWheel wheel = attributeWheels[wheelIndex] as TimesAttributeWheel;
                if (wheel != null)
                {
                    wheel.FixtureAttribute = AttributeSource?.SelectedWheelAttribute(wheelIndex) as Titan.Controllers.IFixtureAttribute;
                    wheel.TimeCodeDisplayMode = TimeCodeDisplayMode;
                }
            }
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Properties != null)
            {
                // Applying the properties sets dependency properties, so a call from another
                // thread re-posts the whole method to the dispatcher and does nothing for now.
                if (this.Dispatcher.CheckAccess())
                {
                    ActionParameter parameter;
                    // The parameter's string form must name an AttributeElement member, as
                    // Enum.Parse throws otherwise. Only Delay turns delay editing on; every other
                    // member selects fade.
                    if (Properties.TryGetValue("EditDelay", out parameter))
                    {
                        EditDelay = ((AttributeElement)Enum.Parse(typeof(AttributeElement), parameter.Value.ToString())) == AttributeElement.Delay;
                    }

                    if (Properties.ContainsKey("TimeCodeDisplayMode"))
                    {
                        // The stored value must be a boxed bool for this cast.
                        TimeCodeDisplayMode = (bool)Properties["TimeCodeDisplayMode"].Value;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
                }
            }
        }

        public override void OnApplyTemplate()
        {
            OnApplyTemplateBase(attributeWheelReferenceNameBase, TimesAttributeWheel.ItemTypeId);
        }

        protected override void AttributeWheelView_IncreaseClick(AttributeWheelBase sender)
        {
            // IndexOf returns -1 for a sender that is not in the list, which skips the injection.
            int wheelIndex = attributeWheels.IndexOf((TimesAttributeWheel)sender);
            if (wheelIndex > -1)
            {
                // A down then up pair reads as one full press. The increase button drives the
                // Delay menu button, and the decrease button drives Fade.
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, "TimesWheelView", "Delay", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, "TimesWheelView", "Delay", wheelIndex);
            }
        }

        protected override void AttributeWheelView_AtClick(AttributeWheelBase sender)
        {
            int wheelIndex = attributeWheels.IndexOf((TimesAttributeWheel)sender);
            if (wheelIndex > -1)
            {
                // At is sent to the generic WheelView menu rather than to TimesWheelView.
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, "WheelView", "At", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, "WheelView", "At", wheelIndex);
            }
        }

        protected override void AttributeWheelView_DecreaseClick(AttributeWheelBase sender)
        {
            int wheelIndex = attributeWheels.IndexOf((TimesAttributeWheel)sender);
            if (wheelIndex > -1)
            {
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, "TimesWheelView", "Fade", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, "TimesWheelView", "Fade", wheelIndex);
            }
        }

        protected override void AttributeWheelView_WheelIncrement(AttributeWheelBase sender, float value, double timeStamp)
        {
            int wheelIndex = attributeWheels.IndexOf((TimesAttributeWheel)sender);
            if (wheelIndex > -1)
            {
                // Turn amounts are scaled by ten, and the sign plus EditDelay pick the action
                // name. For example, a value of -0.2 with EditDelay false injects DecreaseFade
                // with rawValue -2, and a zero value counts as Decrease.
                float adjustedValue = (value * 10);
                MenuManager.InjectInput(MenuEventTypes.OnValueChanged, "TimesWheelView", (value > 0 ? "Increase" : "Decrease") + (this.EditDelay ? "Delay" : "Fade"), wheelIndex,
                     new ActionParameter("timeStamp", timeStamp),
                     new ActionParameter("timeDelta", timeStamp),
                     new ActionParameter("rawValue", adjustedValue));
            }
        }
    }
}
