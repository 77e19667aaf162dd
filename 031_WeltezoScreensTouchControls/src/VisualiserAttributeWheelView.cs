/*
 * Hosts the template's VisualiserAttributeWheel controls and gives each one the attribute selected
 * for its index. Touches are forwarded as menu input addressed by the view's own Name. Button
 * presses become down and up pairs named Increase, At or Decrease. Wheel turns and steps go
 * through SendInput, which names the action by the sign of the unscaled value.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using Weltezo.Menus;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("VisualiserAttributeWheelView")]
    public class VisualiserAttributeWheelView : AttributeWheelViewBase
    {
        /// <summary>
        /// Prefix for the template part names, handed together with the VisualiserWheel type id to
        /// OnApplyTemplateBase.
        /// </summary>
        private static readonly string attributeWheelReferenceNameBase = "PART_VisualiserAttributeWheel_";

        static VisualiserAttributeWheelView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualiserAttributeWheelView), new FrameworkPropertyMetadata(typeof(VisualiserAttributeWheelView)));
        }

        public VisualiserAttributeWheelView()
        {
        }

        public override void OnApplyTemplate()
        {
            OnApplyTemplateBase(attributeWheelReferenceNameBase, VisualiserAttributeWheel.ItemTypeId);
        }

        /// <summary>
        /// Indices past the end of the list and wheels of another type are ignored; a missing
        /// AttributeSource assigns null, which resets the wheel.
        /// </summary>
        protected override void UpdateWheelAssignment(int wheelIndex)
        {
            if (attributeWheels != null && wheelIndex < attributeWheels.Count)
            {
                VisualiserAttributeWheel wheel = attributeWheels[wheelIndex] as VisualiserAttributeWheel;
                if (wheel != null)
                {
                    wheel.Attribute = AttributeSource?.SelectedWheelAttribute(wheelIndex);
                }
            }
        }

        protected override void AttributeWheelView_IncreaseClick(AttributeWheelBase sender)
        {
            // A result of -1 from IndexOf means the sender is not one of this view's wheels, so
            // nothing is injected.
            int wheelIndex = attributeWheels.IndexOf((VisualiserAttributeWheel)sender);
            if (wheelIndex > -1)
            {
                // A down and an up injected back to back make one complete button press.
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, this.Name, "Increase", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, this.Name, "Increase", wheelIndex);
            }
        }

        protected override void AttributeWheelView_AtClick(AttributeWheelBase sender)
        {
            int wheelIndex = attributeWheels.IndexOf((VisualiserAttributeWheel)sender);
            if (wheelIndex > -1)
            {
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, this.Name, "At", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, this.Name, "At", wheelIndex);
            }
        }

        protected override void AttributeWheelView_DecreaseClick(AttributeWheelBase sender)
        {
            int wheelIndex = attributeWheels.IndexOf((VisualiserAttributeWheel)sender);
            if (wheelIndex > -1)
            {
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, this.Name, "Decrease", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, this.Name, "Decrease", wheelIndex);
            }
        }

        /// <summary>
        /// Shared by the turn and step overrides, which differ only in the event type. The action
        /// is Increase for positive values and Decrease otherwise, and the raw value goes out
        /// unscaled: a value of 0.3 is sent as Increase with rawValue 0.3.
        /// </summary>
        private void SendInput(AttributeWheelBase sender, MenuEventTypes eventType, float value, double timeStamp)
        {
            int wheelIndex = attributeWheels.IndexOf(sender);
            if (wheelIndex > -1)
            {
                MenuManager.InjectInput(eventType, this.Name, (value > 0 ? "Increase" : "Decrease"), wheelIndex, 
                     new ActionParameter("timeStamp", timeStamp),
                     new ActionParameter("rawValue", value));
            }
        }

        protected override void AttributeWheelView_WheelIncrement(AttributeWheelBase sender, float value, double timeStamp)
        {
            SendInput(sender, MenuEventTypes.OnValueChanged, value, timeStamp);
        }

        /// <summary>
        /// Steps reuse the same action names as turns and differ only in the event type.
        /// </summary>
        protected override void AttributeWheelView_WheelStepNext(AttributeWheelBase sender, float value, double timeStamp)
        {
            SendInput(sender, MenuEventTypes.OnStepNext, value, timeStamp);
        }

        protected override void AttributeWheelView_WheelStepPrevious(AttributeWheelBase sender, float value, double timeStamp)
        {
            SendInput(sender, MenuEventTypes.OnStepPrevious, value, timeStamp);
        }
    }
}
