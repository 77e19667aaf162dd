/*
 * Shows a row of AttributeWheel controls under the layout name attributeWheel and connects them to
 * the menu system. Template parts are found through a name prefix and AttributeWheel's type id.
 * Each wheel gets, by its position, the fixture attribute that the attribute source returns for
 * that index. Every click or wheel turn on a wheel becomes menu input that carries this view's
 * Name, an action name and that wheel's index.
 */
using System;
using System.Windows;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;


namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// This class implements the view for a range of attribute wheels.
    /// </summary>
    [LayoutControl("attributeWheel")]
    public class AttributeWheelView : AttributeWheelViewBase
    {
        #region Constructors
        /// <summary>
        /// Prefix of the template part names that identify the wheels.
        /// </summary>
        private static readonly string attributeWheelReferenceNameBase;

        /// <summary>
        /// Static constructor for extending capabilities.
        /// </summary>
        static AttributeWheelView()
        {
            attributeWheelReferenceNameBase = "PART_AttributeWheel_";
            // Makes the theme's default style keyed to AttributeWheelView apply to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AttributeWheelView), new FrameworkPropertyMetadata(typeof(AttributeWheelView)));
        }
        public AttributeWheelView()
            : base()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Load the templates and initialise the different components.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // base.OnApplyTemplate is not called here; all template setup goes through
            // OnApplyTemplateBase with this prefix and the wheel type id.
            OnApplyTemplateBase(attributeWheelReferenceNameBase, AttributeWheel.ItemTypeId);

        }
        /// <summary>
        /// This method updates the attribute wheel assignments at the specified index.
        /// </summary>
        /// <param name="wheelIndex">The index to use from the PART_Attribute_ collection.</param>
        protected override void UpdateWheelAssignment(int wheelIndex)
        {
            // An index at or past the wheel count is ignored, and an entry that is not an
            // AttributeWheel is skipped. A null AttributeSource, or a result that is not an
            // IFixtureAttribute, assigns null, which resets a wheel that held an attribute.
            if ((attributeWheels != null) && (wheelIndex < attributeWheels.Count))
            {
                AttributeWheel selectedWheelView = attributeWheels[wheelIndex] as AttributeWheel;
                if (selectedWheelView != null)
                {
                    selectedWheelView.FixtureAttribute = AttributeSource?.SelectedWheelAttribute(wheelIndex) as IFixtureAttribute;
                }
            }
        }
        #region Attribute Wheel Actions

        protected override void AttributeWheelView_IncreaseClick(AttributeWheelBase sender)
        {
            // A sender that is not among the wheels gives -1, and the click is dropped.
            int wheelIndex = attributeWheels.IndexOf((AttributeWheel)sender);
            if (wheelIndex > -1)
            {
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, this.Name, "Increase", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, this.Name, "Increase", wheelIndex);     // Touch sends up command immediately
            }
        }

        protected override void AttributeWheelView_AtClick(AttributeWheelBase sender)
        {
            int wheelIndex = attributeWheels.IndexOf((AttributeWheel)sender);
            if (wheelIndex > -1)
            {
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, this.Name, "At", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, this.Name, "At", wheelIndex);     // Touch sends up command immediately
            }
        }

        protected override void AttributeWheelView_DecreaseClick(AttributeWheelBase sender)
        {
            int wheelIndex = attributeWheels.IndexOf((AttributeWheel)sender);
            if (wheelIndex > -1)
            {
                MenuManager.InjectInput(MenuEventTypes.OnButtonDown, this.Name, "Decrease", wheelIndex);
                MenuManager.InjectInput(MenuEventTypes.OnButtonUp, this.Name, "Decrease", wheelIndex);     // Touch sends up command immediately
            }
        }

        protected override void AttributeWheelView_WheelIncrement(AttributeWheelBase sender, float value, double timeStamp)
        {
            int wheelIndex = attributeWheels.IndexOf((AttributeWheel)sender);
            if (wheelIndex > -1)
            {
                // The sign picks Increase or Decrease. The base passes ±1, so rawValue is ±10.
                // timeStamp and timeDelta both carry the same seconds since the previous wheel
                // event, e.g. 0.25.
                MenuManager.InjectInput(MenuEventTypes.OnValueChanged, this.Name, value > 0 ? "Increase" : "Decrease", wheelIndex,
                    new ActionParameter("timeStamp", timeStamp),
                    new ActionParameter("timeDelta", timeStamp),
                    new ActionParameter("rawValue", value * 10));
            }
        }

        protected override void AttributeWheelView_WheelStepNext(AttributeWheelBase sender, float value, double timeStamp)
        {
            int wheelIndex = attributeWheels.IndexOf((AttributeWheel)sender);
            if (wheelIndex > -1)
            {
                // Unlike WheelIncrement, rawValue here is the unscaled wheel delta, e.g. 120 for
                // one notch forward, sent as OnStepNext.
                MenuManager.InjectInput(MenuEventTypes.OnStepNext, this.Name, "Increase", wheelIndex,
                    new ActionParameter("timeStamp", timeStamp),
                    new ActionParameter("timeDelta", timeStamp),
                    new ActionParameter("rawValue", value));

            }
        }

        protected override void AttributeWheelView_WheelStepPrevious(AttributeWheelBase sender, float value, double timeStamp)
        {
            int wheelIndex = attributeWheels.IndexOf((AttributeWheel)sender);
            if (wheelIndex > -1)
            {
                // rawValue keeps its sign here, e.g. -120 for one notch back, while the action
                // name is fixed to Decrease.
                MenuManager.InjectInput(MenuEventTypes.OnStepPrevious, this.Name, "Decrease", wheelIndex,
                    new ActionParameter("timeStamp", timeStamp),
                    new ActionParameter("timeDelta", timeStamp),
                    new ActionParameter("rawValue", value));

            }
        }
        #endregion Attribute Wheel Actions
        #endregion Methods
    }
}
