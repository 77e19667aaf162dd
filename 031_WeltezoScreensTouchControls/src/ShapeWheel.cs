/*
 * Presents shape-effect parameters as a row of touch wheels, one per template column. The host
 * pushes a property dictionary, and OnPropertiesChanged moves onto the UI thread to copy its
 * entries into the title, width flag, wheel count and the seven WheelParameterViewModel instances,
 * and to set their InProgrammer and Off flags from bitmasks. Setting ShapeParameter, and
 * initialisation, rebuild the ShapeWheels list from ShapeEditor.GetWheelParameters, padded with
 * blank view models up to WheelCount. OnApplyTemplate uses the same WheelCount to hide surplus
 * grid columns. The AtClick command turns a percentage string into a button down/up pair sent
 * through the MenuManager.
 */
namespace Weltezo.Screens.Touch.Controls
{
    #region Using Directives

    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using Weltezo.Titan.Controllers;
    using static Weltezo.Titan.Controllers.ShapeEditor;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    #endregion Using Directives

    /// <summary>
    /// This is the touch equivalent to the Titan Go Shape Buttons view.
    /// Using the tagged properties it will detect what value (and possibility)
    /// would change.
    /// </summary>
    [LayoutControl("shapeView")]
    public class ShapeWheel : SkinableScreenControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only from the "MenuManager" entry in OnPropertiesChanged; until then it is null
        /// and AtClickExecuted sends nothing.
        /// </summary>
        private Weltezo.Menus.MenuManager menuManager;
        private FloatMenuPropertyConverter floatConverter;

        /// <summary>
        /// Default caption "Shape"; replaced whenever the host sends a "DisplayTitle" entry.
        /// </summary>
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ShapeWheel),
            new PropertyMetadata("Shape"));

        /// <summary>
        /// Registered without metadata, so it starts false; while it is false, setting
        /// ShapeParameter and OnInitialized both rebuild the wheel list.
        /// </summary>
        public static DependencyProperty AreNoShapesRunningProperty = DependencyProperty.Register("AreNoShapesRunning", typeof(bool), typeof(ShapeWheel));

        public static readonly DependencyProperty WideProperty = DependencyProperty.Register("Wide", typeof(bool), typeof(ShapeWheel),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Bound to AtClickExecuted in the instance constructor; its command parameter must be a
        /// string holding an integer percentage.
        /// </summary>
        public static RoutedUICommand AtClick = new RoutedUICommand("At Click", "AtClick", typeof(ShapeWheel));

        static ShapeWheel()
        {
            // Makes the control pick up the theme style keyed to ShapeWheel, which is where
            // OnApplyTemplate expects to find the "wheelLayout" grid.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShapeWheel), new FrameworkPropertyMetadata(typeof(ShapeWheel)));
        }

        public ShapeWheel()
            : base()
        {
            // Registers the view model instances that exist at construction under their parameter
            // keys; CreateWheelDisplay and the programmer-flag loop read this dictionary, so an
            // instance later assigned through a property setter is not seen by either.
            parameterEnumDisplayPropertyLookUp.Add(ShapeParameters.Phase, Phase);
            parameterEnumDisplayPropertyLookUp.Add(ShapeParameters.PhaseOffset, Offset);
            parameterEnumDisplayPropertyLookUp.Add(ShapeParameters.Size, Size);
            parameterEnumDisplayPropertyLookUp.Add(ShapeParameters.Speed, Speed);
            parameterEnumDisplayPropertyLookUp.Add(ShapeParameters.Spread, FixtureSpread);
            parameterEnumDisplayPropertyLookUp.Add(ShapeParameters.BeatCount, BeatCount);
            parameterEnumDisplayPropertyLookUp.Add(ShapeParameters.Cycles, Cycles);

            // The command is handled on this instance, so an AtClick raised inside the template
            // routes here.
            this.CommandBindings.Add(new CommandBinding(AtClick, AtClickExecuted));

            floatConverter = new FloatMenuPropertyConverter();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When the template has no grid with that name, the `as` cast yields null and column
            // sizing is skipped.
            Grid wheelLayout = this.GetTemplateChild("wheelLayout") as Grid;
            if (wheelLayout != null)
            {
                foreach (ColumnDefinition col in wheelLayout.ColumnDefinitions)
                {
                    // Columns with an index below WheelCount share the width equally, and the rest
                    // get zero width; for example, WheelCount 3 with five columns shows columns 0
                    // to 2 and hides 3 and 4. This runs only when the template is applied, so a
                    // later WheelCount change does not resize columns.
                    int colIndex = wheelLayout.ColumnDefinitions.IndexOf(col);
                    col.Width = colIndex < this.WheelCount ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0);
                }
            }
        }

        public MenuManager MenuManager
        {
            get { return menuManager; }
            set
            {
                // Only stores the reference; no change notification is raised for bindings.
                if (value != menuManager)
                {
                    menuManager = value;
                }
            }
        }

        /// <summary>
        /// Number of wheels shown; three unless the host sends "WheelCount".
        /// </summary>
        private int wheelCount = 3;

        public int WheelCount
        {
            get { return wheelCount; }
            set
            {
                // Neither notifies nor rebuilds; the new count takes effect at the next
                // CreateWheelDisplay or template application.
                wheelCount = value;
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool AreNoShapesRunning
        {
            get { return (bool)GetValue(AreNoShapesRunningProperty); }
            set { SetValue(AreNoShapesRunningProperty, value); }
        }

        /// <summary>
        /// Each view model's caption set here can be overwritten by the matching "...Caption" entry
        /// in OnPropertiesChanged.
        /// </summary>
        private WheelParameterViewModel speed = new WheelParameterViewModel("Speed");

        public WheelParameterViewModel Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        private WheelParameterViewModel size = new WheelParameterViewModel("Size");

        public WheelParameterViewModel Size
        {
            get { return size; }
            set { size = value; }
        }

        private WheelParameterViewModel phase = new WheelParameterViewModel("Phase");

        public WheelParameterViewModel Phase
        {
            get { return phase; }
            set { phase = value; }
        }

        private WheelParameterViewModel offset = new WheelParameterViewModel("Offset");

        public WheelParameterViewModel Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        private WheelParameterViewModel fixtureSpread = new WheelParameterViewModel("Speed");

        public WheelParameterViewModel FixtureSpread
        {
            get { return fixtureSpread; }
            set { fixtureSpread = value; }
        }

        private WheelParameterViewModel beatCount = new WheelParameterViewModel("Beats");

        public WheelParameterViewModel BeatCount
        {
            get { return beatCount; }
            set { beatCount = value; }
        }

        private WheelParameterViewModel cycles = new WheelParameterViewModel("Cycles");

        public WheelParameterViewModel Cycles
        {
            get { return cycles; }
            set { cycles = value; }
        }

        private List<WheelParameterViewModel> shapeWheels = new List<WheelParameterViewModel>();

        public List<WheelParameterViewModel> ShapeWheels
        {
            get { return shapeWheels; }
            set
            {
                // Reference comparison; CreateWheelDisplay always builds a fresh list, so every
                // rebuild raises the notification and rebinds the wheels.
                if (shapeWheels != value)
                {
                    shapeWheels = value;
                    RaisePropertyChanged("ShapeWheels");
                }
            }
        }

        public bool Wide
        {
            get { return (bool)GetValue(WideProperty); }
            set { SetValue(WideProperty, value); }
        }

        private void AtClickExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                // The explicit string cast throws if the parameter is a non-string object; a
                // string that is not an integer makes TryParse return false and nothing is sent.
                int percentage = -1;
                if (int.TryParse((string)e.Parameter, out percentage) && this.MenuManager != null)
                {
                    // A down followed by an up emulates one full press of the "At" button in the
                    // "WheelView" menu; the parameter "50", for example, sends 50 with both
                    // events.
                    this.MenuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, "WheelView", "At", percentage);
                    this.MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, "WheelView", "At", percentage);
                }
            }
        }

        /// <summary>
        /// This maps the shape parameter tag to an enum that determines what
        /// is displayed in each button
        /// </summary>
        private Dictionary<ShapeParameters, WheelParameterViewModel> parameterEnumDisplayPropertyLookUp = new Dictionary<ShapeParameters, WheelParameterViewModel>();

        /// <summary>
        /// Current wheel page; it starts at the enum's default value until the host sends
        /// "CurrentWheelPage".
        /// </summary>
        private ShapeParameters shapeParameter;

        public ShapeParameters ShapeParameter
        {
            get { return shapeParameter; }
            set
            {
                shapeParameter = value;
                // Skipped while AreNoShapesRunning is true, so the previous ShapeWheels list stays
                // bound.
                if (!this.AreNoShapesRunning)
                {
                    CreateWheelDisplay();
                }
            }
        }

        /// <summary>
        /// This looks up the current wheel mode, and builds the items
        /// to be displayed in the buttons bindings.
        /// </summary>
        private void CreateWheelDisplay()
        {
            List<WheelParameterViewModel> wheelParameters = new List<WheelParameterViewModel>();
            // Asks ShapeEditor which parameters belong on the current page for the current wheel
            // count; each one becomes one slot in order.
            foreach (ShapeParameters p in ShapeEditor.GetWheelParameters(ShapeParameter, this.WheelCount))
            {
                WheelParameterViewModel egdp = null;
                // A parameter with no registered view model leaves egdp null, and that null is
                // still added so the slot positions stay aligned.
                parameterEnumDisplayPropertyLookUp.TryGetValue(p, out egdp);
                wheelParameters.Add(egdp);
            }

            // Pads with caption-less view models until the list length equals WheelCount; with
            // three wheels and two parameters returned, one blank is appended.
            while (wheelParameters.Count != this.WheelCount)
            {
                wheelParameters.Add(new WheelParameterViewModel(string.Empty));
            }

            this.ShapeWheels = wheelParameters;
        }

        /// <summary>
        /// This converts a Shape parameter to an AcwShapeTaggedProperty
        /// which is needed to check if the property is now in the programmer
        /// </summary>
        private AcwShapeTaggedProperty GetAcwPropertyFromParameter(ShapeParameters parameter)
        {
            // Translates a page parameter to its tagged-property flag so it can be tested against
            // the programmer bitmasks; any parameter without a case maps to None.
            switch (parameter)
            {
                case ShapeParameters.Phase:
                    return AcwShapeTaggedProperty.Phase;

                case ShapeParameters.PhaseOffset:
                    return AcwShapeTaggedProperty.PhaseOffset;

                case ShapeParameters.Size:
                    return AcwShapeTaggedProperty.Size;

                case ShapeParameters.Speed:
                    return AcwShapeTaggedProperty.Speed;

                case ShapeParameters.Spread:
                    return AcwShapeTaggedProperty.Phase;

                case ShapeParameters.BeatCount:
                    return AcwShapeTaggedProperty.BeatCount;

                case ShapeParameters.Cycles:
                    return AcwShapeTaggedProperty.Cycles;
            }
            return AcwShapeTaggedProperty.None;
        }

        /// <summary>
        /// This handles the tagged properties that are passed across
        /// and sets a flag based on what properties are in the programmer, so that
        /// we can highlight these items in the same way that the Go Buttons view does.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            // Host updates can arrive off the UI thread; in that case the method re-queues itself
            // asynchronously on the dispatcher and does no work on the calling thread.
            if (this.Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();
                if (this.Properties != null)
                {
                    ActionParameter egenValue;

                    // The direct casts here and below throw if an entry carries a value of another
                    // type.
                    if (this.Properties.TryGetValue("Wide", out egenValue))
                    {
                        Wide = (bool)egenValue.Value;
                    }

                    // Read before "CurrentWheelPage" so that a rebuild caused by the same update
                    // already uses the new wheel count.
                    if (this.Properties.TryGetValue("WheelCount", out egenValue))
                    {
                        this.WheelCount = (int)egenValue.Value;
                    }

                    if (this.Properties.ContainsKey("DisplayTitle"))
                    {
                        this.Title = this.Properties["DisplayTitle"].Value as string;
                    }

                    if (this.Properties.ContainsKey("Cycles"))
                    {
                        this.Cycles.PropertyValue = this.Properties["Cycles"].Value.ToString();
                    }

                    if (this.Properties.ContainsKey("BeatCount"))
                    {
                        this.BeatCount.PropertyValue = this.Properties["BeatCount"].ToString();
                    }

                    // Setting this may rebuild the wheels, and that check reads AreNoShapesRunning
                    // before the same update's "AreNoShapesRunning" entry is applied further down.
                    if (this.Properties.ContainsKey("CurrentWheelPage"))
                    {
                        this.ShapeParameter = (ShapeParameters)this.Properties["CurrentWheelPage"].Value;
                    }

                    if (this.Properties.ContainsKey("ShapeSize"))
                    {
                        this.Size.PropertyValue = this.Properties["ShapeSize"].ToString();
                    }

                    if (this.Properties.ContainsKey("ShapePhase"))
                    {
                        this.Phase.PropertyValue = this.Properties["ShapePhase"].ToString();
                    }

                    if (this.Properties.ContainsKey("ShapePhaseOffset"))
                    {
                        this.Offset.PropertyValue = this.Properties["ShapePhaseOffset"].ToString();
                    }

                    if (this.Properties.ContainsKey("ShapeSpread"))
                    {
                        this.FixtureSpread.PropertyValue = this.Properties["ShapeSpread"].ToString();
                    }

                    if (this.Properties.ContainsKey("SpeedCaption"))
                    {
                        this.Speed.Caption = this.Properties["SpeedCaption"].Value as string;
                    }

                    if (this.Properties.ContainsKey("SizeCaption"))
                    {
                        this.Size.Caption = this.Properties["SizeCaption"].Value as string;
                    }

                    if (this.Properties.ContainsKey("PhaseCaption"))
                    {
                        this.Phase.Caption = this.Properties["PhaseCaption"].Value as string;
                    }

                    if (this.Properties.ContainsKey("OffsetCaption"))
                    {
                        this.Offset.Caption = this.Properties["OffsetCaption"].Value as string;
                    }

                    if (this.Properties.ContainsKey("FixtureSpreadCaption"))
                    {
                        this.FixtureSpread.Caption = this.Properties["FixtureSpreadCaption"].Value as string;
                    }

                    if (this.Properties.ContainsKey("SpeedUnitCaption"))
                    {
                        // Takes the first three characters of the unit caption after a leading
                        // space, so a caption starting "BPM" gives " BPM" and selects
                        // "ShapeBpmSpeed"; any other unit selects "ShapeSpeed". If the chosen
                        // speed key is absent, the unit text remains as the displayed value.
                        this.Speed.PropertyValue = " " + (this.Properties["SpeedUnitCaption"].Value).ToString().Substring(0, 3);
                        if (this.Speed.PropertyValue == " BPM")
                        {
                            if (this.Properties.ContainsKey("ShapeBpmSpeed"))
                            {
                                this.Speed.PropertyValue = this.Properties["ShapeBpmSpeed"].ToString();
                            }
                        }
                        else
                        {
                            if (this.Properties.ContainsKey("ShapeSpeed"))
                            {
                                this.Speed.PropertyValue = this.Properties["ShapeSpeed"].ToString();
                            }
                        }
                    }

                    if (this.Properties.ContainsKey("AreNoShapesRunning"))
                    {
                        this.AreNoShapesRunning = (bool)this.Properties["AreNoShapesRunning"].Value;
                    }

                    if (this.Properties.ContainsKey("PropertiesInProgrammer"))
                    {
                        // Bitmask of the tagged properties that are in the programmer;
                        // "OffProperties" is optional, and when it is absent its mask stays 0, so
                        // every Off flag becomes false.
                        int flaggedProperties = (int)this.Properties["PropertiesInProgrammer"].Value;
                        int offFlaggedProperties = 0;
                        ActionParameter offState = null;
                        if (this.Properties.TryGetValue("OffProperties", out offState))
                        {
                            offFlaggedProperties = (int)offState.Value;
                        }
                        // Every enum value is visited, but only those with a registered view model
                        // are updated; a parameter mapping to None gets both flags set to false.
                        foreach (ShapeParameters item in Enum.GetValues(typeof(ShapeParameters)))
                        {
                            if (this.parameterEnumDisplayPropertyLookUp.ContainsKey(item))
                            {
                                AcwShapeTaggedProperty property = GetAcwPropertyFromParameter(item);
                                // A flag is set when the property's bit overlaps the mask; for
                                // example, a property value of 4 against a mask of 6 gives 4 & 6 =
                                // 4, which is greater than 0, so the result is true.
                                this.parameterEnumDisplayPropertyLookUp[item].InProgrammer = ((((int)property) & flaggedProperties) > 0);
                                this.parameterEnumDisplayPropertyLookUp[item].Off = ((((int)property) & offFlaggedProperties) > 0);
                            }
                        }
                    }

                    if (this.Properties.TryGetValue("MenuManager", out egenValue))
                    {
                        // The `as` cast stores null when the entry holds some other type, which
                        // disables AtClick until a valid manager arrives.
                        this.MenuManager = egenValue.Value as MenuManager;
                    }
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
            }
        }

        #region INotifyPropertyChanged

        protected override void OnInitialized(EventArgs e)
        {
            // Builds the initial wheel list from the default page and wheel count before base
            // initialisation raises Initialized, unless the flag is already true.
            if (!this.AreNoShapesRunning)
            {
                CreateWheelDisplay();
            }
            base.OnInitialized(e);
        }

        /// <summary>
        /// Raised to signal that a bound property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for a property.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property on which the change has occurred.
        /// </param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged
    }
}
