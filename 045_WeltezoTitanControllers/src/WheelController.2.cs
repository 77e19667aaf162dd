/*
 * Chooses which view the control wheels show and keeps that choice in the CurrentView menu
 * property. FindSomethingToShow makes the main decision, in this order: pushed views, shape
 * editing, the programmer's wheel attribute, a connected speed master, then the connected
 * playback's type. It runs again at show start, after each push or pop, on wing-state changes, and
 * on a playback change while the view is None, Chase or CueList. WingWheelsEnabled holds when
 * UseExpertTouch is on and the expert wing property is true. While it holds, FindSomethingToShow,
 * SetCurrentView and SetWheelsToAttribute skip the attribute-driven views. WireSystemProperties
 * follows wing connection changes only if that property is already registered.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Wheels")]
    public class WheelController : DistributedController, ILoadOldUserSettings, IDistributedMenuProperties
    {
        #region Enums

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
            Error
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The playback controller is set first because Reset can reach FindSomethingToShow, which
        /// reads it. Legacy user settings are registered last.
        /// </summary>
        public WheelController(ConnectedPlaybackController connectedPlaybackController, DistributedPropertiesController distributedProperties)
        {
            this.ConnectedPlaybackController = connectedPlaybackController;

            RegisterInterfaces();
            Reset();

            this.RegisterOldUserSettingsClient(distributedProperties);
        }

        /// <summary>
        /// If the wing property isn't registered yet, wing connection changes won't be followed,
        /// but the wheel state is still recomputed once.
        /// </summary>
        public void WireSystemProperties()
        {
            ActionParameter parameter;

            if (Provider.TryGetProperty("System.ExpertWing.Enabled", out parameter))
            {
                parameter.ValueChanged += ExpertTouchConnected_ValueChanged;
            }

            UpdateWingWheelsEnabled();
        }

        ConnectedPlaybackController connectedPlaybackController;
        public ConnectedPlaybackController ConnectedPlaybackController
        {
            get
            {
                return connectedPlaybackController;
            }
            set
            {
                // Skipping identical assignments keeps the handler from being subscribed twice.
                // Otherwise the subscription moves from the old controller to the new one.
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

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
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

        [MenuProperty("CurrentView", false)]
        readonly MenuProperty<WheelViews> wheelView = new MenuProperty<WheelViews>(WheelViews.None);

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
        /// Distributed setting that defaults to true. Changing it reruns UpdateWingWheelsEnabled
        /// through the MenuPropertyChanged handler.
        /// </summary>
        [MenuProperty("UseExpertTouch", false)]
        readonly DistributedProperty<bool> useExpertTouch = new DistributedProperty<bool>(true);

        [MenuPropertyChanged("UseExpertTouch")]
        void UseExpertTouch_ValueChanged(object sender, EventArgs e)
        {
            UpdateWingWheelsEnabled();
        }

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

        [MenuProperty("WingWheelsEnabled", false)]
        readonly MenuProperty<bool> wingWheelsEnabled = new MenuProperty<bool>(false);
        /// <summary>
        /// Views added by PushCurrentView, kept without duplicates and sorted by enum order. The
        /// last entry, the highest-valued view, is the one shown.
        /// </summary>
        private List<WheelViews> currentViewStack = new List<WheelViews>();
        /// <summary>
        /// The single view saved for ResetCurrentView. Each SetCurrentView overwrites it, so only
        /// one level can be restored.
        /// </summary>
        WheelViews PreviousView;

        /// <summary>
        /// The view changes only when UseExpertTouch is on. With the wing connected, an Attribute
        /// view is reselected; without the wing but with fixtures selected, the wheels switch to
        /// Attribute. With UseExpertTouch off, only the flag is cleared.
        /// </summary>
        private void UpdateWingWheelsEnabled()
        {
            WingWheelsEnabled = (UseExpertTouch && ExpertTouchConnected);

            if (UseExpertTouch)
            {
                if (ExpertTouchConnected)
                {
                    if (CurrentView == WheelViews.Attribute)
                    {
                        // expert wing connected so let fixture controller control wheels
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
                return !Provider.GetPropertyBoolean("Selection.Context.Programmer.Empty");
            }
        }

        /// <summary>
        /// False both when the system property isn't registered and when it holds false.
        /// </summary>
        private bool ExpertTouchConnected
        {
            get
            {
                ActionParameter parameter;
                return (Provider.TryGetProperty("System.ExpertWing.Enabled", out parameter) && ((bool)parameter.Value));
            }
        }

        /// <summary>
        /// Only the None, Chase and CueList views follow playback changes; attribute, shape and
        /// other views stay as they are.
        /// </summary>
        void connectedPlaybackController_ConnectedHandleChanged(object sender, EventArgs e)
        {
            switch (CurrentView)
            {
                case WheelViews.None:
                case WheelViews.Chase:
                case WheelViews.CueList:
                    FindSomethingToShow();
                    break;
            }
        }

        void ExpertTouchConnected_ValueChanged(object sender, EventArgs e)
        {
            UpdateWingWheelsEnabled();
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

        #endregion

        #region XML

        public override string XmlNodeName
        {
            get { return "wheelController"; }
        }

        /// <summary>
        /// A null node is ignored, and another controller's element throws. useExpertTouch is
        /// applied only when its value parses as a boolean; any other text leaves the setting
        /// unchanged.
        /// </summary>
        public void LoadOldUserSettings(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name != XmlNodeName)
                {
                    throw new ApplicationException("Attempt to load WheelController settings from a node that isn't wheelController");
                }

                XmlNode useExpertTouchAttr = node.SelectSingleNode("useExpertTouch/@value");
                if (useExpertTouchAttr != null)
                {
                    bool expertTouch = true;
                    if (bool.TryParse(useExpertTouchAttr.Value, out expertTouch))
                    {
                        UseExpertTouch = expertTouch;
                    }
                }
            }
        }

        public void SaveUserSettings(XmlWriter writer)
        {
        }

        #endregion

        #region Behaviour

        /// <summary>
        /// Example: the stack is empty, bit 0x80 of the group is clear, fixtures are selected, wing
        /// wheels are off and the wheel attribute is Fade. SetWheelViewFromAttribute then sets
        /// AttributeTimes and this method returns. For an attribute outside Level, Fade, Delay and
        /// Visualiser, it falls back to the playback type, and the speed-master check is not
        /// reached.
        /// </summary>
        [MenuAction("FindSomethingToShow", typeof(VoidHandler))]
        public void FindSomethingToShow()
        {
            WheelViews newView = this.ConnectedPlaybackController.ConnectedPlaybackType;

            if (currentViewStack.Count > 0)
            {
                // Pushed views override every other rule.
                newView = currentViewStack[currentViewStack.Count - 1];
            }
            else
            {
                AcwRecordMask attrGroup = (AcwRecordMask)Provider.GetPropertyValue("Programmer.Editor.Fixtures.SelectedAttributeGroup");
                if (((int)attrGroup & 0x80) == 0x80 && !Provider.GetPropertyBoolean("Editor.Shapes.IsEmpty"))
                {
                    newView = WheelViews.Shape;
                }
                else if (FixturesSelected && !WingWheelsEnabled)
                {
                    bool vFase = SetWheelViewFromAttribute();
                    if (vFase)
                    {
                        return;
                    }
                }
                else if (Provider.GetPropertyBoolean("Masters.IsMasterConnected"))
                {
                    newView = WheelViews.SpeedMaster;
                }
            }

            CurrentView = newView;
        }

        /// <summary>
        /// Returns true only when it set a view, so the caller keeps its fallback otherwise.
        /// </summary>
        private bool SetWheelViewFromAttribute()
        {
            if (FixturesSelected && !WingWheelsEnabled)
            {
                AttributeElement attributeElement = (AttributeElement)Provider.GetPropertyValue("Programmer.Editor.Fixtures.WheelsControlAttribute");

                switch (attributeElement)
                {
                    case AttributeElement.Level:
                        CurrentView = WheelViews.Attribute;
                        return true;

                    case AttributeElement.Fade:
                    case AttributeElement.Delay:
                        CurrentView = WheelViews.AttributeTimes;
                        return true;

                    case AttributeElement.Visualiser:
                        CurrentView = WheelViews.Visualiser;
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same mapping as SetWheelViewFromAttribute but with no result. An unmapped attribute, no
        /// selection, or enabled wing wheels leave the view unchanged.
        /// </summary>
        [MenuAction("SetWheelsToAttribute")]
        public void SetWheelsToAttribute(AttributeElement attributeElement)
        {
            if (FixturesSelected && !WingWheelsEnabled)
            {
                switch (attributeElement)
                {
                    case AttributeElement.Level:
                        CurrentView = WheelViews.Attribute;
                        break;

                    case AttributeElement.Fade:
                    case AttributeElement.Delay:
                        CurrentView = WheelViews.AttributeTimes;
                        break;

                    case AttributeElement.Visualiser:
                        CurrentView = WheelViews.Visualiser;
                        break;

                    default:
                        return;
                }
            }
        }

        [MenuAction("ForceConnectedPlaybackView", typeof(VoidHandler))]
        public void ForceConnectedPlaybackView()
        {
            CurrentView = this.ConnectedPlaybackController.ConnectedPlaybackType;
        }

        [MenuAction("SetCurrentView", typeof(StringHandler))]
        public void SetCurrentView(string view)
        {
            // Ignored while any view is pushed, and attribute views are refused while wing wheels
            // are enabled. Enum.Parse here is case-sensitive and throws on an unknown name.
            if (currentViewStack.Count == 0)
            {
                WheelController.WheelViews newView = (WheelController.WheelViews)Enum.Parse(typeof(WheelViews), view);
                if ((newView != WheelViews.Attribute && newView != WheelViews.AttributeTimes && newView != WheelViews.Visualiser) || (!WingWheelsEnabled))
                {
                    PreviousView = CurrentView;
                    CurrentView = newView;
                }
            }
        }

        /// <summary>
        /// Restores the saved view and clears it, so a second call switches to None.
        /// </summary>
        [MenuAction("ResetCurrentView", typeof(VoidHandler))]
        public void ResetCurrentView()
        {
            CurrentView = PreviousView;
            PreviousView = WheelViews.None;
        }

        /// <summary>
        /// Duplicates are ignored. For example, pushing Visualiser and then Chase gives [Chase,
        /// Visualiser] after sorting, and Visualiser is shown.
        /// </summary>
        [MenuAction("PushCurrentView", typeof(StringHandler))]
        public void PushCurrentView(string view)
        {
            WheelController.WheelViews newView = (WheelController.WheelViews)Enum.Parse(typeof(WheelViews), view);
            if (!currentViewStack.Contains(newView))
            {
                currentViewStack.Add(newView);
            }
            currentViewStack.Sort();

            FindSomethingToShow();
        }

        [MenuAction("PopCurrentView", typeof(StringHandler))]
        public void PopCurrentView(string view)
        {
            // Popping a view that was never pushed changes nothing in the stack but still
            // reselects the view.
            currentViewStack.Remove((WheelController.WheelViews)Enum.Parse(typeof(WheelViews), view));

            FindSomethingToShow();
        }

        /// <summary>
        /// Without shift, accelerateFactor is 1, maxAccel is 1.05, var_c is 67.2 × timeDelta, and
        /// r_min is 5 × 99 = 495, clamped to 20. With shift, accelerateFactor is 50, maxAccel is
        /// 3.5, var_c is 224 × timeDelta, and r_min is 5 × (2 − 1) = 5. wheelTicks is always 64 and
        /// acceleration is always on.
        /// </summary>
        public static void GetWheelSettings(double timeDelta, bool shiftEnabled, out bool useAcceleration, out double wheelTicks, out double var_c, out double r_min)
        {
            useAcceleration = true;
            wheelTicks = 32 * 2;
            double accelerateFactor = shiftEnabled ? 50 : 1;

            double maxAccel = 1 + 5 * accelerateFactor / 100;

            var_c = wheelTicks * maxAccel * timeDelta;



            r_min = 20.0;


            if (accelerateFactor != 0)
            {
                r_min = 5.0 * (100.0 / accelerateFactor - 1);
            }
            // Clamps r_min to the range 0.1 to 20.
            if (r_min > 20.0)
            {
                r_min = 20.0;
            }
            else if (r_min <= 0.1)
            {
                r_min = 0.1;
            }
        }
        #endregion
    }
}
