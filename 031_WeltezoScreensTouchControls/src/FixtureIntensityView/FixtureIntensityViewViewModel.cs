/*
 * Holds the display options for a grid of fixture intensity tiles, the fixture and fixture type
 * view model collections, and the tile size derived from those options. Option setters only store
 * and notify. SyncProperties must be called to recompute compact mode, push the options and
 * controllers into every fixture model, and recompute the target size. SyncFixtureViewModels and
 * SyncFixtureTypeViewModels may be called from any thread: off the dispatcher thread captured at
 * construction, they re-enter themselves through Dispatcher.Invoke, so the collections are changed
 * only on that thread.
 */
namespace Weltezo.Screens.Touch.Controls.FixtureIntensityView
{
    using Weltezo.Screens.Touch.Controls.PatchDisplay;
    using Weltezo.Screens.Touch.ViewModels;
    using Weltezo.Acw.Titan;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.General.Utilities;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.PixelMapper.Info.Shapes;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;

    internal class FixtureIntensityViewViewModel : ViewModelBase
    {
        private Dispatcher Dispatcher { get; set; }

        #region Collection Properties
        /// <summary>
        /// Used here only to supply the patch as colour provider for fixture type models.
        /// </summary>
        public FixtureController FixtureController { get; set; }

        /// <summary>
        /// A complete collection of all the playback specified by the asynchronusly sent info
        /// </summary>
        public PlaybackController Playbacks { get; set; }
        /// <summary>
        /// Passed to every fixture model by SyncProperties together with Playbacks.
        /// </summary>
        public ShapeController Shapes { get; set; }

        private ObservableCollection<FixtureIntensityViewModel> fixtures = new ObservableCollection<FixtureIntensityViewModel>();

        /// <summary>
        /// Holds the FixtureIntensityViewModel instances filled through SyncFixtureViewModels; each
        /// receives this object's options and controllers when synced.
        /// </summary>
        public ObservableCollection<FixtureIntensityViewModel> Fixtures => this.fixtures;

        private ObservableCollection<Weltezo.Screens.Touch.Controls.PatchDisplay.FixtureTypeViewModel> fixtureTypes = new ObservableCollection<Weltezo.Screens.Touch.Controls.PatchDisplay.FixtureTypeViewModel>();

        public ObservableCollection<Weltezo.Screens.Touch.Controls.PatchDisplay.FixtureTypeViewModel> FixtureTypes => this.fixtureTypes;

        #endregion

        public FixtureIntensityViewViewModel() : base() 
        {
            // The dispatcher of the creating thread becomes the one that all collection syncs are
            // marshalled to.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
           
        }

        protected override void OnDispose()
        {
            this.Fixtures.DisposeAndClear();
            this.FixtureTypes.DisposeAndClear();

            base.OnDispose();
        }

        #region View Mode

        public virtual void SyncProperties()
        {
            // Compact mode is computed first so the loop pushes the new value to each fixture.
            // Dimensions come last because the width depends on it.
            UpdateCompactMode();

            foreach (var fixture in this.Fixtures)
            {
                SyncProperties(fixture);
            }

            CalculateTargetDimesions();
        }

        #region Compact Mode

        private bool compactMode;
        public bool CompactMode
        {
            get
            {
                return compactMode;
            }
            set
            {
                if (value != compactMode)
                {
                    compactMode = value;
                    OnPropertyChanged("CompactMode");
                }
            }
        }

        private void UpdateCompactMode()
        {
            // Compact only when cue information, attribute mask and status icons are all hidden
            // and the title line is empty, either because no number is shown or because the legend
            // is off.
            this.CompactMode = !ShowCueInformation && !ShowAttributeMask && !ShowStatusIcons && (this.TitleNumberDisplay == TitleNumberDisplay.None || !ShowLegend);
        }

        private void CalculateTargetDimesions()
        {
            // Base height 53, plus 28 for cue information, 13 for the attribute mask and 14 for
            // status icons: all shown gives 108 and all hidden gives 53. Width is 45 in compact
            // mode and 94 otherwise.
            double height = 53;

            if (ShowCueInformation)
            {
                height += 28;
            }

            if (ShowAttributeMask)
            {
                height += 13;
            }

            if (ShowStatusIcons)
            {
                height += 14;
            }

            this.TargetHeight = height;
            this.TargetWidth = this.CompactMode ? 45 : 94;
        }

        #endregion

        #endregion

        #region Fixture View collection

        private void SyncProperties(FixtureIntensityViewModel fixture)
        {
            // Controllers are copied too, since the fixture model skips playback, cue and shape
            // lookups while they are null.
            fixture.Playbacks = this.Playbacks;
            fixture.Shapes = this.Shapes;
            fixture.TitleNumberDisplay = this.TitleNumberDisplay;
            fixture.ShowLegend = ShowLegend;
            // Assigning ShowCueInformation on a fixture reruns its dimmer update when the value
            // changes.
            fixture.ShowCueInformation = ShowCueInformation;
            fixture.ShowAttributeMask = ShowAttributeMask;
            fixture.ShowStatusIcons = ShowStatusIcons;
            fixture.ShowHalo = ShowHalo;
            // Pushes whatever UpdateCompactMode last computed; the sync callbacks call this
            // without recomputing it.
            fixture.CompactMode = CompactMode;
        }

        /// <summary>
        /// Syncs fixture view models with the specified list of fixture handles. To optimize performance a
        /// cache is used internally.
        /// </summary>
        /// <param name="handles">The handles to sync.</param>
        public void SyncFixtureViewModels(IEnumerable<FixtureHandle> handles)
        {
            if (Dispatcher.CheckAccess())
            {
                this.Fixtures.SyncModels(
                    handles,
                    (handle, model) =>
                    {
                        // copy info
                        SyncProperties(model);
                        // Options and controllers are copied before the handle, so the model
                        // already has Playbacks, Shapes and the display flags when it receives its
                        // fixture.
                        model.Handle = handle;
                    });
            }
            else
            {
                // Dispatcher.Invoke blocks until the dispatcher thread has run this same method
                // with the same handles, where CheckAccess then succeeds.
                Dispatcher.Invoke((Action<IEnumerable<FixtureHandle>>) this.SyncFixtureViewModels, handles);

                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Syncs fixture type view models with the specified list of fixture types. To optimize performance a
        /// cache is used internally.
        /// </summary>
        /// <param name="fixtureModels">The fixtureModels to sync.</param>
        public void SyncFixtureTypeViewModels(IEnumerable<AcwFixtureModelInformation> fixtureModels)
        {
            if (Dispatcher.CheckAccess())
            {
                this.FixtureTypes.SyncModels(
                    fixtureModels,
                    (type, model) =>
                    {
                        if (FixtureController != null)
                        {
                            // The colour provider is set only when a fixture controller exists,
                            // and before Info, so the type model has it when its information
                            // arrives.
                            model.ColourProvider = FixtureController.Patch;
                        }
                        model.Info = type;
                    });
            }
            else
            {
                Dispatcher.Invoke((Action<IEnumerable<AcwFixtureModelInformation>>)this.SyncFixtureTypeViewModels, fixtureModels);

                System.Threading.Thread.Sleep(200);
            }
        }

        #endregion

        #region Display Options

        private TitleNumberDisplay titleNumberDisplay = TitleNumberDisplay.UserNumber;
        public TitleNumberDisplay TitleNumberDisplay
        {
            get
            {
                return this.titleNumberDisplay;
            }
            set
            {
                if (value != titleNumberDisplay)
                {
                    titleNumberDisplay = value;
                    OnPropertyChanged("TitleNumberDisplay");
                }
            }
        }

        private bool showLegend = true;
        public bool ShowLegend
        {
            get
            {
                return this.showLegend;
            }
            set
            {
                if (value != showLegend)
                {
                    showLegend = value;
                    OnPropertyChanged("ShowLegend");
                }
            }
        }

        private bool showCueInformation = true;
        public bool ShowCueInformation
        {
            get
            {
                return this.showCueInformation;
            }
            set
            {
                if (value != showCueInformation)
                {
                    showCueInformation = value;
                    OnPropertyChanged("ShowCueInformation");
                }
            }
        }

        private bool showAttributeMask = true;
        public bool ShowAttributeMask
        {
            get
            {
                return this.showAttributeMask;
            }
            set
            {
                if (value != showAttributeMask)
                {
                    showAttributeMask = value;
                    OnPropertyChanged("ShowAttributeMask");
                }
            }
        }

        private bool showStatusIcons = true;
        public bool ShowStatusIcons
        {
            get
            {
                return showStatusIcons;
            }
            set
            {
                if (value != showStatusIcons)
                {
                    showStatusIcons = value;
                    OnPropertyChanged("ShowStatusIcons");
                }
            }
        }

        /// <summary>
        /// Starts at 94 and stays there until CalculateTargetDimesions first runs, even though all
        /// options on would give 108.
        /// </summary>
        private double targetHeight = 94;
        public double TargetHeight
        {
            get
            {
                return targetHeight;
            }
            set
            {
                if (targetHeight != value)
                {
                    targetHeight = value;
                    this.OnPropertyChanged("TargetHeight");
                }
            }
        }

        /// <summary>
        /// Starts at the non-compact width of 94.
        /// </summary>
        private double targetWidth = 94;
        public double TargetWidth
        {
            get
            {
                return targetWidth;
            }
            set
            {
                if (targetWidth != value)
                {
                    targetWidth = value;
                    this.OnPropertyChanged("TargetWidth");
                }
            }
        }

        /// <summary>
        /// Neither this nor ShowSearchBar is copied into the fixture models or used in the size
        /// calculation.
        /// </summary>
        private bool showSelectedFixtureTypeFilter = true;
        public bool ShowSelectedFixtureTypeFilter
        {
            get
            {
                return this.showSelectedFixtureTypeFilter;
            }
            set
            {
                if (value != showSelectedFixtureTypeFilter)
                {
                    showSelectedFixtureTypeFilter = value;
                    OnPropertyChanged("ShowSelectedFixtureTypeFilter");
                }
            }
        }

        private bool showSearchBar = false;
        public bool ShowSearchBar
        {
            get
            {
                return this.showSearchBar;
            }
            set
            {
                if (value != showSearchBar)
                {
                    showSearchBar = value;
                    OnPropertyChanged("ShowSearchBar");
                }
            }
        }

        private HandleHaloView showHalo = HandleHaloView.Custom;
        /// <summary>
        /// Copied into each fixture's ShowHalo by SyncProperties; starts as Custom.
        /// </summary>
        public HandleHaloView ShowHalo
        {
            get
            {
                return this.showHalo;
            }
            set
            {
                if (value != showHalo)
                {
                    showHalo = value;
                    OnPropertyChanged("ShowHalo");
                }
            }
        }

        #endregion

    }
}
