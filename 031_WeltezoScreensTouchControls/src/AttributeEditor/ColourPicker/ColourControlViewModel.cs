/*
 * Base view model for a colour picker that holds one HSI colour and exposes it for binding as hue,
 * saturation and intensity and as RGB and CMY values, while subclasses send it to the fixtures
 * through ApplyColour. User edits go through the Hsi setter, which applies the colour and then
 * announces every derived property. Outside updates use SetHsi, which skips ApplyColour and is
 * ignored while UserDrag is set. It also keeps a shared filter manager of gel libraries and builds
 * the displayed filter list from the selected library, a search string and an optional hue
 * ordering; those settings are stored as module properties and read back in OnPropertiesChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities.Colour;
using Weltezo.General.Utilities.Colour.Filters;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl;
using HSI = Weltezo.General.WpfControlLibrary.HSI;
using RGB = Weltezo.General.WpfControlLibrary.RGB;
using CMY = Weltezo.General.WpfControlLibrary.CMY;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    public abstract class ColourControlViewModel : AttributeControlViewModel
    {
        /// <summary>
        /// The single stored colour; every colour property below is computed from this field.
        /// </summary>
        HSI hsi = new HSI(0, 0, 1);
        /// <summary>
        /// Shared by every instance and reused, unless it is missing or holds no more than one
        /// library.
        /// </summary>
        protected static Weltezo.General.Utilities.Colour.Filters.FilterManager filterManager;
        /// <summary>
        /// Static, so all colour view models share one data template through the Template property.
        /// </summary>
        private static System.Windows.DataTemplate template;
        private System.Windows.Controls.Orientation orientation;
        private System.Collections.ObjectModel.ObservableCollection<Weltezo.General.WpfControlLibrary.HSI> ghosts;
        private System.Collections.Generic.IEnumerable<FixtureColourAsHSI> ghostFixtureModels;
        /// <summary>
        /// The filters currently shown; UpdateDisplayedFilters, ApplyFilterSearch and
        /// SortDisplayedFilters replace the whole sequence rather than editing it.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<Weltezo.General.Utilities.Colour.Filters.Filter> displayedFilters;
        /// <summary>
        /// Local copies of module properties; only OnPropertiesChanged writes them, while the
        /// public setters below send changes to the module.
        /// </summary>
        protected int selectedColourTab;
        protected int selectedFilterLibrary;
        protected bool orderFiltersByHue;
        protected string filterSearchString = "";

        public ColourControlViewModel()
        {
            // Captures the dispatcher of the thread that builds the view model; SetHsi later
            // queues its updates onto it.
            Dispatcher = Dispatcher.CurrentDispatcher;
            displayedFilters = new List<Filter>();

            // A count of one or less means only the placeholder library, or nothing, was loaded,
            // so the whole set is rebuilt.
            if (filterManager == null || filterManager.Libraries.Count() <= 1)
            {
                filterManager = new FilterManager();
                // Loaded first so it sits at index 0, which UpdateDisplayedFilters treats as the
                // full set of filters.
                filterManager.LoadLibrary(new VoidLibrary("(Show All)"));
                String[] availableLibraries = new String[] { "Lee", "Rosco", "Gam" };
                foreach (var libraryName in availableLibraries)
                {
                    // A library that fails to load is logged and skipped, so the remaining ones
                    // still load.
                    try
                    {
                        filterManager.LoadLibrary(libraryName);
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e, TraceEventType.Error);
                    }
                }
            }
        }

        public override void Attach(IAttributeEditorOption option)
        {
            base.Attach(option);
            // Looks up the library whose UserId is 0, which need not be the library at index 0.
            SelectFilterLibrary(0);
        }

        protected virtual void RegisterInterfaces()
        {
            //to get around startup performance problem with Provider executor
            if (Weltezo.Menus.Providers.ProviderBase.Executor == null)
            {
                Provider.TryRegisterEvent("AttributeWindow.FilterSearchStarted");
            }
        }

        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Subclasses send the given colour to their fixture controls here; the Hsi setter calls it
        /// on every change.
        /// </summary>
        public abstract void ApplyColour(HSI hsi);

        public abstract IEnumerable<FixtureControlStateInfo> ColourControls { get; }

        protected override DependencyProperty UserControlBindingProperty
        {
            get { return ColourPickerControl.ColourControlViewModelProperty; }
        }

        protected override Type UserControlType { get { return typeof(ColourPickerControl); } }
        protected override DataTemplate Template { get { return ColourControlViewModel.template; } set { ColourControlViewModel.template = value; } }

        /// <summary>
        /// Entry point for user changes: a different value is stored, sent to the fixtures through
        /// ApplyColour, and then every derived property is announced.
        /// </summary>
        public HSI Hsi 
        { 
            get { return hsi; }
            set 
            {
                if (hsi != value)
                {
                    hsi = value;
                    ApplyColour(hsi);
                    OnHsiPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Raises the change of hsi and of every property computed from it.
        /// </summary>
        void OnHsiPropertiesChanged()
        {
            OnPropertyChanged("Hsi");
            OnPropertyChanged("Hue");
            OnPropertyChanged("Saturation");
            OnPropertyChanged("Intensity");
            OnPropertyChanged("SaturatedColor");
            OnPropertyChanged("Red");
            OnPropertyChanged("Green");
            OnPropertyChanged("Blue");
            OnPropertyChanged("Cyan");
            OnPropertyChanged("Magenta");
            OnPropertyChanged("Yellow");
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set 
            {
                if (orientation != value)
                {
                    orientation = value;
                    OnPropertyChanged("Orientation");
                }
            }
        }

        protected void SetHsi(HSI value)
        {
            // External updates are dropped while the user is dragging, so they do not fight the
            // drag. The field is written directly, so ApplyColour is not called, but change
            // notifications are raised so bound controls show the new colour.
            if (hsi != value && !UserDrag)
            {
                // UserDrag is checked when SetHsi is called, but the assignment runs later on the
                // captured dispatcher at Normal priority, so it can land after a drag has begun.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.SendOrPostCallback(
                    (object a)=>
                    {
                        hsi = value;
                        OnHsiPropertiesChanged();
                    }), value);
            }
        }

        public ObservableCollection<HSI> Ghosts
        {
            get { return ghosts; }
            set 
            {
                if (ghosts != value)
                {
                    ghosts = value;
                    OnPropertyChanged("Ghosts");
                }
            }
        }

        /// <summary>
        /// Replacing the sequence moves the ColourChanged subscription from each old model to each
        /// new one, so only the current models drive the ghosts.
        /// </summary>
        public IEnumerable<FixtureColourAsHSI> GhostFixtureModels
        {
            get { return ghostFixtureModels; }
            set 
            { 
                if (ghostFixtureModels != value)
                {
                    if (ghostFixtureModels != null)
                    {
                        foreach (var fixture in ghostFixtureModels)
                        {
                            fixture.ColourChanged -= new EventHandler(fixture_ColourChanged);
                        }
                    }

                    ghostFixtureModels = value;

                    if (ghostFixtureModels != null)
                    {
                        foreach (var fixture in ghostFixtureModels)
                        {
                            fixture.ColourChanged += new EventHandler(fixture_ColourChanged);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A change on any one fixture rebuilds the whole Ghosts collection from every ghost model;
        /// the new collection always differs from the old one, so the Ghosts notification fires.
        /// </summary>
        void fixture_ColourChanged(object sender, EventArgs e)
        {
            var fixture = (FixtureColourAsHSI)sender;
            this.Ghosts = new ObservableCollection<HSI>(this.GhostFixtureModels.Select(item => new HSI(item.Colour.Hue, item.Colour.Saturation, item.Colour.Intensity)));
        }

        public IEnumerable<SliderViewModel> Channels
        {
            get
            {
                // Each read lazily builds new SliderViewModel objects, one per colour control,
                // each using the first function of the control's fixture attribute.
                return this.ColourControls.Select(
                    i => 
                    new SliderViewModel
                    {
                        ControlSetter = ControlSetter,
                        ControlId = i.ControlId,
                        LegendColour = GetControlLegendColour(i),
                        Function = ControlSetter.GetFixtureAttribute(i).Functions.FirstOrDefault()
                    });
            }
        }

        protected abstract Color GetControlLegendColour(FixtureControlStateInfo control);

        /// <summary>
        /// Exposed on a 0..1 scale while HSI stores degrees: a value of 0.5 becomes 180 degrees,
        /// and 180 degrees reads back as 0.5.
        /// </summary>
        public double Hue
        {
            get { return Hsi.Hue / 360.0; }
            set 
            {
                // Below 0.1 saturation, the first assignment also raises saturation to 1, so the
                // next line sees saturation 1 and keeps it.
                if (Hsi.Saturation < 0.1)
                {
                    // if the saturation is zero the hue wouldn't change until the saturation became non-zero
                    this.Hsi = new HSI(value * 360.0, 1, Hsi.Intensity);
                }
                this.Hsi = new HSI(value * 360.0, Hsi.Saturation, Hsi.Intensity); 
            }
        }

        public double Saturation
        {
            get { return Hsi.Saturation; }
            set { this.Hsi = new HSI(Hsi.Hue, value, Hsi.Intensity); }
        }

        public double Intensity
        {
            get { return Hsi.Intensity; }
            set { this.Hsi = new HSI(Hsi.Hue, Hsi.Saturation, value); }
        }

        public System.Windows.Media.Color SaturatedColor
        {
            // A new HSI with the same hue but full saturation and intensity, converted to a
            // colour.
            get { return new HSI(this.Hsi) { Intensity = 1, Saturation = 1 }.ToColour(); }
            set { }
        }

        /// <summary>
        /// Each RGB setter converts to RGB, replaces one channel, converts back with the current
        /// HSI passed in, and assigns through Hsi so the change is applied and announced.
        /// </summary>
        public double Red
        {
            get { return Hsi.ToRGB().Red; }
            set 
            {
                RGB rgb = Hsi.ToRGB();
                rgb.Red = value;
                Hsi = rgb.ToHSI(Hsi);
            }
        }

        public double Green
        {
            get { return Hsi.ToRGB().Green; }
            set
            {
                RGB rgb = Hsi.ToRGB();
                rgb.Green = value;
                Hsi = rgb.ToHSI(Hsi);
            }
        }

        public double Blue
        {
            get { return Hsi.ToRGB().Blue; }
            set
            {
                RGB rgb = Hsi.ToRGB();
                rgb.Blue = value;
                Hsi = rgb.ToHSI(Hsi);
            }
        }
        /// <summary>
        /// The same pattern in CMY space: convert, replace one component, convert back with the
        /// current HSI, and assign through Hsi.
        /// </summary>
        public double Cyan
        {
            get { return Hsi.ToCMY().Cyan; }
            set
            {
                CMY cmy = Hsi.ToCMY();
                cmy.Cyan = value;
                Hsi = cmy.ToHSI(Hsi);
            }
        }

        public double Magenta
        {
            get { return Hsi.ToCMY().Magenta; }
            set
            {
                CMY cmy = Hsi.ToCMY();
                cmy.Magenta = value;
                Hsi = cmy.ToHSI(Hsi);
            }
        }

        public double Yellow
        {
            get { return Hsi.ToCMY().Yellow; }
            set
            {
                CMY cmy = Hsi.ToCMY();
                cmy.Yellow = value;
                Hsi = cmy.ToHSI(Hsi);
            }
        }

        /// <summary>
        /// Maps a library UserId to its position in Libraries; if no library matches, the selection
        /// stays as it was, but the displayed filters are still rebuilt.
        /// </summary>
        public void SelectFilterLibrary(int libraryUserId)
        {
            int index = 0;
            foreach(IFilterLibrary library in filterManager.Libraries)
            {
                if (library.UserId == libraryUserId)
                {
                    // Goes through the module property, so the field changes only when
                    // OnPropertiesChanged reads the value back.
                    SelectedFilterLibrary = index;
                    break;
                }
                index++;
            }
            UpdateDisplayedFilters();
        }

        public IEnumerable<Filter> FilterTable { get { return displayedFilters; } }
        public IEnumerable<IFilterLibrary> FilterLibraries { get { return filterManager.Libraries; } }

        /// <summary>
        /// The order matters: the base set comes from the selected library, where index 0 means all
        /// filters; a search may then replace it; sorting runs last, just before FilterTable is
        /// announced.
        /// </summary>
        protected void UpdateDisplayedFilters()
        {
            displayedFilters = (SelectedFilterLibrary == 0)
                ? filterManager.AllFilters
                : filterManager.Libraries.ElementAt(SelectedFilterLibrary).Contents;
            ApplyFilterSearch();
            SortDisplayedFilters();
            OnPropertyChanged("FilterTable");
        }

        protected void SortDisplayedFilters()
        {
            if (OrderFiltersByHue)
            {
                // Adding 10 degrees before wrapping moves hues from 350 up to the front: hue 355
                // sorts as 5 and hue 0 as 10, so near-360 reds come before pure red.
                displayedFilters = displayedFilters.OrderBy(filter => (filter.ColourHSI.Hue + 10) % 360);
            }
        }

        protected void ApplyFilterSearch()
        {
            if (!String.IsNullOrEmpty(FilterSearchString))
            {
                // The search covers all filters unless the selected library exists and has a
                // non-zero UserId; its result replaces the base set chosen in
                // UpdateDisplayedFilters.
                var selectedLibrary = filterManager.Libraries.ElementAtOrDefault(SelectedFilterLibrary);
                var preFilterList = filterManager.AllFilters;
                if (selectedLibrary != null && selectedLibrary.UserId != 0)
                {
                    preFilterList = selectedLibrary.Contents;
                }
                displayedFilters = filterManager.SearchFilters(FilterSearchString, preFilterList);
            }
        }

        public void FilterSearchStarted()
        {
            ContextExecutor.BeginFireEvent("AttributeWindow.FilterSearchStarted");
        }

        public void SelectFilter(Weltezo.General.Utilities.Colour.Filters.Filter filter)
        {
            // Copies the filter's hue, saturation and intensity into a new HSI and assigns it
            // through Hsi, so the colour reaches the fixtures.
            var filtercolour = filter.ColourHSI;
            Hsi = new HSI(filtercolour.Hue, filtercolour.Saturation, filtercolour.Intensity);
        }

        public override void OnPropertiesChanged()
        {
            if (this.UpdateFieldFromModuleProperty("TabIndex", ref selectedColourTab))
            {
                OnPropertyChanged("SelectedColourTab");
            }
            // The non-short-circuit | makes all three reads run even after one reports a change,
            // so every field stays in step with the module.
            if
            (
                this.UpdateFieldFromModuleProperty("FilterLibraryIndex", ref selectedFilterLibrary) |
                this.UpdateFieldFromModuleProperty("OrderFiltersByHue", ref orderFiltersByHue) |
                this.UpdateFieldFromModuleProperty("FilterSearchString", ref filterSearchString)
            )
            {
                UpdateDisplayedFilters();
                OnPropertyChanged("SelectedFilterLibrary");
            }
        }

        /// <summary>
        /// These setters write only to the module; the getters return the local field, which
        /// OnPropertiesChanged refreshes.
        /// </summary>
        public int SelectedColourTab
        {
            get { return selectedColourTab; }
            set { this.UpdateModuleProperty("TabIndex", value); }
        }
        public int SelectedFilterLibrary 
        { 
            get { return selectedFilterLibrary; }
            set { this.UpdateModuleProperty("FilterLibraryIndex", value); }
        }
        public bool OrderFiltersByHue
        {
            get { return orderFiltersByHue; }
            set { this.UpdateModuleProperty("OrderFiltersByHue", value); }
        }
        public string FilterSearchString
        {
            get { return filterSearchString; }
            set { this.UpdateModuleProperty("FilterSearchString", value); }
        }
    }
}
