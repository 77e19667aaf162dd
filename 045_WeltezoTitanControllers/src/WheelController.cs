using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;
using ActionParameter = Weltezo.Menus.ActionParameter;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Both this controller and WidgetsController expose an "AvailableWindows" action under
    /// different provider names.
    /// </summary>
    [MenuProvider("Wheels")]
    public class WheelController : DistributedController, ILoadOldUserSettings, IDistributedMenuProperties
    {
        /// <summary>
        /// Custom is never returned by MapWheelViewToPagingCategory.
        /// </summary>
        public enum WheelPagingCategories
        {
            Levels,
            FadeDelay,
            Playback,
            FX,
            XYZ,
            Custom,
        }

        /// <summary>
        /// These are the possible views or Console wheels can show, plus None, which is a catch all that shows nothing.
        /// These views can also all show an Error button or equivalent.
        /// </summary>
        public enum WheelViews
        {
            None,
            Attribute,
            AttributeTimes,
            Chase,
            CueList,
            Shape,
            Layout,
            FunctionRange,
            Visualiser,
            SpeedMaster,
            Timeline,
            Error,
        }

        [MenuProperty("CurrentView", true)]
        private readonly MenuProperty<WheelViews> wheelView = new MenuProperty<WheelViews>(WheelViews.None);

        /// <summary>
        /// Set only by SetCurrentView when it accepts a view, restored by ResetCurrentView.
        /// </summary>
        private WheelViews PreviousView;

        public ConnectedHandleController ConnectedHandleController
        {
            get;
            protected set;
        }

        private ConnectedPlaybackController connectedPlaybackController;

        public ConnectedPlaybackController ConnectedPlaybackController
        {
            get
            {
                return connectedPlaybackController;
            }

            set
            {
                // Detaching from the old controller before attaching to the new one keeps a single
                // subscription, so a handle change triggers FindSomethingToShow once; assigning
                // the same instance is a no-op.
                if (connectedPlaybackController != value)
                {
                    if (connectedPlaybackController != null)
                    {
                        connectedPlaybackController.ConnectedHandleChanged -= connectedPlaybackController_ConnectedHandleChanged;
                    }

                    connectedPlaybackController = value;

                    if (connectedPlaybackController != null)
                    {
                        connectedPlaybackController.ConnectedHandleChanged += connectedPlaybackController_ConnectedHandleChanged;
                    }
                }
            }
        }

        public WheelViews CurrentView
        {
            get
            {
                return wheelView.Value;
            }
            set
            {
                wheelView.Value = value;
            }
        }

        /// <summary>
        /// None, Layout and Error have no paging category and return null.
        /// </summary>
        [MenuAction("MapWheelViewToPagingCategory")]
        public WheelPagingCategories? MapWheelViewToPagingCategory(WheelViews wheelView)
        {
            switch (wheelView)
            {
                case WheelViews.Attribute:
                case WheelViews.FunctionRange:
                    return WheelPagingCategories.Levels;
                case WheelViews.AttributeTimes:
                    return WheelPagingCategories.FadeDelay;
                case WheelViews.Chase:
                case WheelViews.CueList:
                case WheelViews.SpeedMaster:
                case WheelViews.Timeline:
                    return WheelPagingCategories.Playback;
                case WheelViews.Visualiser:
                    return WheelPagingCategories.XYZ;
                case WheelViews.Shape:
                    return WheelPagingCategories.FX;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Defaults to true until old user settings or the menu change it.
        /// </summary>
        [MenuProperty("UseExpertTouch")]
        private readonly DistributedProperty<bool> useExpertTouch = new DistributedProperty<bool>(true);

        public bool UseExpertTouch
        {
            get
            {
                return useExpertTouch.Value;
            }
            set
            {
                useExpertTouch.Value = value;
            }
        }

        /// <summary>
        /// Toggling ExpertTouch recomputes WingWheelsEnabled and may change the current view.
        /// </summary>
        [MenuPropertyChanged("UseExpertTouch")]
        private void UseExpertTouch_ValueChanged(object sender, EventArgs e)
        {
            UpdateWingWheelsEnabled();
        }

        [MenuProperty("WingWheelsEnabled")]
        private readonly MenuProperty<bool> wingWheelsEnabled = new MenuProperty<bool>(false);


        /// <summary>
        /// Is ExpertTouch enabled, and is an AW Wing connected?
        /// </summary>
        public bool WingWheelsEnabled
        {
            get
            {
                return wingWheelsEnabled.Value;
            }
            set
            {
                wingWheelsEnabled.Value = value;
            }
        }

        /// <summary>
        /// With ExpertTouch on and a wing attached, an Attribute view is replaced, since the wing
        /// wheels take over attributes. With ExpertTouch on but no wing, a non-empty selection
        /// forces Attribute. With ExpertTouch off the view is left alone.
        /// </summary>
        private void UpdateWingWheelsEnabled()
        {
            // Must be assigned before FindSomethingToShow runs, because that method reads
            // WingWheelsEnabled.
            WingWheelsEnabled = UseExpertTouch && ExpertTouchConnected;

            if (UseExpertTouch)
            {
                if (ExpertTouchConnected)
                {
                    if (CurrentView == WheelViews.Attribute)
                    {
                        FindSomethingToShow();
                    }
                }
                else if (FixturesSelected)
                {
                    CurrentView = WheelViews.Attribute;
                }
            }
        }

        private bool FixturesSelected
        {
            get
            {
                // True whenever the programmer selection is not empty.
                return !Provider.GetPropertyBoolean("Selection.Context.Programmer.Empty");
            }
        }

        /// <summary>
        /// A front end without timelines or masters (the remote) registers none of their
        /// properties: like the expert wing's, one that is not registered reads as false.
        /// </summary>
        private bool IsRegisteredAndTrue(string propertyId)
        {
            return Provider.PropertyExists(propertyId) && Provider.GetPropertyBoolean(propertyId);
        }

        private bool ExpertTouchConnected
        {
            get
            {
                // False when the wing property is not registered with the provider.
                ActionParameter enabledParam;
                return Provider.TryGetProperty("System.ExpertWing.Enabled", out enabledParam)
                    && (bool)enabledParam.Value;
            }
        }


        /// <summary>
        /// Creates a new WheelController type. A link to a ConnectedPlaybackController is passed in so that changes to the
        /// wheel view area can be coordinated with the action of pressing a fader bar button.
        /// </summary>
        /// <param name="connectedPlaybackController"></param>
        public WheelController(ConnectedPlaybackController connectedPlaybackController, ConnectedHandleController connectedHandleController, DistributedPropertiesController distributedProperties)
        {
            // Assigned through the property so the handle-changed subscription is made.
            ConnectedPlaybackController = connectedPlaybackController;
            ConnectedHandleController = connectedHandleController;

            RegisterInterfaces();

            Reset();

            // Tell the distributed properties controller about this controller, so that UserSettings
            // that were previously saved in this controller can gets dealt with correctly if loaded now.
            this.RegisterOldUserSettingsClient(distributedProperties);

            // Fired by SetWheelsToAttribute each time it accepts an element.
            Provider.RegisterEvent("Wheels.OnSetWheelsAttributeElement");
        }

        /// <summary>
        /// Wire up system properties for things we care about.
        /// </summary>
        public void WireSystemProperties()
        {
            // If the property is not registered yet, no handler is attached and later wing changes
            // are not tracked.
            ActionParameter enabledParam;
            if (Provider.TryGetProperty("System.ExpertWing.Enabled", out enabledParam))
            {
                enabledParam.ValueChanged += ExpertTouchConnected_ValueChanged;
            }

            // Syncs the wing state with the property's current value at wiring time.
            UpdateWingWheelsEnabled();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        public override void Reset()
        {
            UpdateWingWheelsEnabled();

            base.Reset();
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();

            FindSomethingToShow();
        }

        #region Event Handlers

        private void connectedPlaybackController_ConnectedHandleChanged(object sender, EventArgs e)
        {
            // Only views that follow the connected playback, or show nothing, are re-picked; any
            // other view stays as it is.
            switch (CurrentView)
            {
                case WheelViews.None:
                case WheelViews.Chase:
                case WheelViews.CueList:
                    FindSomethingToShow();
                    break;
            }
        }

        private void ExpertTouchConnected_ValueChanged(object sender, EventArgs e)
        {
            UpdateWingWheelsEnabled();
        }

        #endregion

        public override string XmlNodeName
        {
            get
            {
                return "wheelController";
            }
        }

        /// <summary>
        /// Load settings that haven't been loaded into system properties yet.
        /// In 7.0, our settings are loaded from UserSystemProperties.xml.
        /// When UserSystemProperties.xml doesn't exit, e.g. when 
        /// SetTitanVersion.Hardware.MA.v147to700_Properties.txt is run,
        /// we need to load 7.0 settings from a super-legacy xml file.
        /// </summary>
        /// <param name="node">The XMLNode that represents this object's settings</param>
        public void LoadOldUserSettings(XmlNode node)
        {
            // A null node is ignored. A node with the wrong name throws. A missing or unparsable
            // value leaves UseExpertTouch unchanged.
            if (node != null)
            {
                if (node.Name != XmlNodeName)
                {
                    throw new ApplicationException("Attempt to load WheelController settings from a node that isn't wheelController");
                }

                XmlNode useExpertTouchNode = node.SelectSingleNode("useExpertTouch/@value");
                if (useExpertTouchNode != null)
                {
                    bool useExpertTouch = true;
                    if (bool.TryParse(useExpertTouchNode.Value, out useExpertTouch))
                    {
                        UseExpertTouch = useExpertTouch;
                    }
                }
            }
        }

        public void SaveUserSettings(XmlWriter writer)
        {

        }


        /// <summary>
        /// Finds the first view that can be shown given the current state of the Console.
        /// </summary>
        [MenuAction("FindSomethingToShow", typeof(VoidHandler))]
        public void FindSomethingToShow()
        {
            // Default is the connected playback's type, used when no branch below applies.
            // Requires ConnectedPlaybackController to be set.
            WheelViews showView = ConnectedPlaybackController.ConnectedPlaybackType;

            if (viewOverrideStack.Count > 0)
            {
                // The stack is kept sorted, so Last is the highest-valued view, not the latest
                // pushed. For example, pushing Timeline and then Shape still shows Timeline.
                showView = viewOverrideStack.Last();
            }
            else
            {
                var attributeMode = (AcwRecordMask)Provider.GetPropertyValue("Programmer.Editor.Fixtures.SelectedAttributeGroup");
                // Shapes win when the Shapes group is selected or the wing is in use, but only if
                // the shape editor holds something.
                if ((attributeMode.HasFlag(AcwRecordMask.Shape)
                    || WingWheelsEnabled)
                    && !(Provider.GetPropertyBoolean("Editor.Shapes.IsEmpty")))
                {
                    showView = WheelViews.Shape;
                }
                else if (FixturesSelected && !WingWheelsEnabled)
                {
                    // On success the view is already set, so return. On failure, the else-if chain
                    // skips timeline and master and falls back to the playback type.
                    if (SetWheelViewFromAttribute())
                    {
                        return;
                    }
                }
                else if (IsRegisteredAndTrue("Editor.Timelines.ShowTimelineOnWheels")
                        || IsRegisteredAndTrue("Timelines.IsTimelineConnected"))
                {
                    showView = WheelViews.Timeline;
                }
                else if (IsRegisteredAndTrue("Masters.IsMasterConnected"))
                {
                    showView = WheelViews.SpeedMaster;
                }
            }

            CurrentView = showView;
        }

        private bool SetWheelViewFromAttribute()
        {
            return SetWheelsToAttribute(
                (AttributeElement)Provider.GetPropertyValue("Programmer.Editor.Fixtures.WheelsControlAttribute"));
        }

        /// <summary>
        /// Sets the correct wheel view for the given attribute element. If the element is not recognised, then the the view
        /// is not changed and returns false.
        /// </summary>
        /// <param name="attributeElementString">The attribute element to set wheels to control.</param>
        /// <returns>True if the attribute element shows on the wheels, false otherwise.</returns>
        [MenuAction("SetWheelsToAttributeStr")]
        public bool SetWheelsToAttribute(string attributeElementString)
        {
            AttributeElement element;
            // Names are matched case-sensitively. Numeric strings also parse, but then reach the
            // default case below unless they equal a handled value.
            if (!Enum.TryParse(
                attributeElementString,
                out element))
            {
                return false;
            }

            return SetWheelsToAttribute(element);
        }

        /// <summary>
        /// Sets the correct wheel view for the given attribute element. If the element is not recognised, or cannot be
        /// shown while the wing wheels are in use, then the view is not changed and returns false.
        /// </summary>
        /// <param name="attributeElement">The attribute element to set wheels to control.</param>
        /// <returns>True if the attribute element shows on the wheels, false otherwise.</returns>
        [MenuAction("SetWheelsToAttribute")]
        public bool SetWheelsToAttribute(AttributeElement attributeElement)
        {
            WheelViews wheelView;
            // Shape is the only element accepted while the wing wheels are enabled.
            bool needsConsoleWheels = true;

            switch (attributeElement)
            {
                case AttributeElement.Level:
                    wheelView = WheelViews.Attribute;
                    break;
                case AttributeElement.Fade:
                case AttributeElement.Delay:
                    wheelView = WheelViews.AttributeTimes;
                    break;
                case AttributeElement.Visualiser:
                    wheelView = WheelViews.Visualiser;
                    break;
                case AttributeElement.Shape:
                    wheelView = WheelViews.Shape;
                    needsConsoleWheels = false;
                    break;
                default:
                    return false;
            }

            if (!needsConsoleWheels || !WingWheelsEnabled)
            {
                ActionParameter[] parameters = new ActionParameter[] { new ActionParameter("attributeElement", attributeElement) };
                // Fired before CurrentView changes, so listeners still see the previous view.
                Provider.FireEvent("Wheels.OnSetWheelsAttributeElement", parameters);

                CurrentView = wheelView;

                return true;
            }

            return false;
        }

        [MenuAction("ForceConnectedPlaybackView")]
        public void ForceConnectedPlaybackView()
        {
            WheelViews? value = MapConnectedHandleTypeToWheelView(
                ConnectedHandleController.ConnectedType);

            // Ignores the override stack. Unmapped handle types fall back to CueList.
            CurrentView = value ?? WheelViews.CueList;
        }

        protected static WheelViews? MapConnectedHandleTypeToWheelView(ConnectedHandleController.ConnectedHandleType handleType)
        {
            switch (handleType)
            {
                case ConnectedHandleController.ConnectedHandleType.Chase:
                    return WheelViews.Chase;
                case ConnectedHandleController.ConnectedHandleType.CueList:
                    return WheelViews.CueList;
                case ConnectedHandleController.ConnectedHandleType.SpeedMaster:
                    return WheelViews.SpeedMaster;
                case ConnectedHandleController.ConnectedHandleType.Timeline:
                    return WheelViews.Timeline;
                default:
                    return null;
            }
        }

        private readonly List<WheelViews> viewOverrideStack = new List<WheelViews>();

        /// <summary>
        /// Ignored while any override is pushed. Views that the wing wheels take over are refused
        /// while they are enabled, and then PreviousView is untouched.
        /// </summary>
        [MenuAction("SetCurrentView", typeof(StringHandler))]
        public void SetCurrentView(string view)
        {
            if (viewOverrideStack.Count == 0)
            {
                // Enum.Parse throws ArgumentException for an unknown name.
                WheelViews newView = (WheelViews)Enum.Parse(typeof(WheelViews), view);

                // The wing wheels can't show these views
                if ((newView != WheelViews.Attribute
                    && newView != WheelViews.AttributeTimes
                    && newView != WheelViews.Visualiser)
                    || !WingWheelsEnabled)
                {
                    PreviousView = CurrentView;
                    CurrentView = newView;
                }
            }
        }

        [MenuAction("ResetCurrentView", typeof(VoidHandler))]
        public void ResetCurrentView()
        {
            CurrentView = PreviousView;
            // A second reset without a new SetCurrentView shows None.
            PreviousView = WheelViews.None;
        }

        [MenuAction("PushCurrentView", typeof(StringHandler))]
        public void PushCurrentView(string view)
        {
            WheelViews newView = (WheelViews)Enum.Parse(typeof(WheelViews), view);

            // Duplicates are skipped so that a single Pop removes a view.
            if (!viewOverrideStack.Contains(newView))
            {
                viewOverrideStack.Add(newView);
            }

            // Ascending enum order lets FindSomethingToShow pick the highest view with Last.
            viewOverrideStack.Sort();

            FindSomethingToShow();
        }

        [MenuAction("PopCurrentView", typeof(StringHandler))]
        public void PopCurrentView(string view)
        {
            // Removing a view that is not on the stack only re-runs view selection.
            viewOverrideStack.Remove((WheelViews)Enum.Parse(typeof(WheelViews), view));

            FindSomethingToShow();
        }


        #region static utilities

        /// <summary>
        /// Gets the correct wheel settings for the current encoder modes
        /// </summary>
        /// <param name="timeDelta">The time measured since the last wheel callback</param>
        /// <param name="shiftEnabled">The current state of the Shift mode</param>
        /// <param name="useAcceleration">Acceleration calculations should be used</param>
        /// <param name="wheelTicks">The number of ticks a wheel has in it</param>
        /// <param name="var_c">PRM Accel var_c</param>
        /// <param name="r_min">PRM Accel r_min</param>
        public static void GetWheelSettings(double timeDelta, bool shiftEnabled, out bool useAcceleration, out double wheelTicks, out double var_c, out double r_min)
        {
            // Acceleration and 64 ticks are always used; only Shift changes the remaining values.
            useAcceleration = true;
            wheelTicks = 64.0;

            double accel = shiftEnabled ? 50 : 1;

            // Shift off gives accel 1 and r = 1.05; Shift on gives accel 50 and r = 3.5.
            var r = 1 + 5 * accel / 100;

            // For example, var_c is 67.2 times timeDelta with Shift off, or 224 times timeDelta
            // with Shift on.
            var_c = wheelTicks * r * timeDelta;

            r_min = 20;
            if (accel != 0)
            {
                // Shift off gives 5 * 99 = 495, clamped to 20; Shift on gives 5 * (2 - 1) = 5. The
                // result always stays within 0.1 to 20.
                r_min = 5 * (100 / accel - 1);
                if (r_min > 20)
                {
                    r_min = 20;
                }
                else if (r_min <= 0.1)
                {
                    r_min = 0.1;
                }
            }
        }

        #endregion
    }
}
