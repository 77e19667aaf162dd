/*
 * Shows show-file load progress. A ShowController arrives through the layout properties, and its
 * status and progress events drive a list of per-section view models plus an overall percentage
 * and text. A version notification rebuilds the sections valid for that file version and picks
 * ShowType. Other progress messages move the bar and the matching section, and status messages set
 * a section's state. Each handler that touches the collection or a dependency property re-posts
 * itself through the Dispatcher when called off the UI thread. Detaching the controller fires a
 * clear event, and Dispose releases the sections and detaches.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{

    [LayoutControl("LoadingShowControl")]
    public class LoadingShowControl : SkinableScreenControl
    {
        /// <summary>
        /// Provider used to fire layout events. Replacing it through the Provider setter disposes
        /// the old one.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        private ObservableCollection<LoadingShowItemViewModel> sectionViewModels;

        private ShowController show;

        public LoadingShowControl()
        {
            // Registers the clear event on the initial provider only; assigning a new Provider
            // later does not re-register it.
            RegisterInterfaces();

            SectionViewModels = new ObservableCollection<LoadingShowItemViewModel>();
        }

        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                // The outgoing provider is disposed before the new one is stored, so the control
                // owns whichever provider it currently holds.
                actionProvider?.Dispose();
                actionProvider = value;
            }
        }

        private void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("LoadingShowControl.ClearLoadingProgressInfo");
        }

        #region Properies        

        public ObservableCollection<LoadingShowItemViewModel> SectionViewModels
        {
            get { return sectionViewModels; }
            set { sectionViewModels = value; }
        }

        private ShowController Show
        {
            get { return show; }
            set
            {
                // Assigning the same controller again does nothing, so handlers are never attached
                // twice. Unhooking the old controller first stops it from calling into this
                // control after a switch.
                if (!ReferenceEquals(value, show))
                {
                    if (null != show)
                    {
                        show.LoadSaveShowStatusReceived -= Show_LoadSaveShowStatusReceived;
                        show.LoadSaveShowProgressReceived -= Show_LoadSaveShowProgressReceived;
                    }

                    show = value;

                    if (null != show)
                    {
                        show.LoadSaveShowStatusReceived += Show_LoadSaveShowStatusReceived;
                        show.LoadSaveShowProgressReceived += Show_LoadSaveShowProgressReceived;
                    }
                    else
                    {
                        // Only clearing to null fires the clear event; switching directly to
                        // another controller does not.
                        Provider.BeginFireEvent("LoadingShowControl.ClearLoadingProgressInfo");
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Status events may arrive on any thread; UpdateSectionStatus does the marshalling.
        /// </summary>
        private void Show_LoadSaveShowStatusReceived(object sender, Titan.Controllers.Handles.EventArgs<LoadShowStatusInformation> e)
        {
            UpdateSectionStatus(e.Data);
        }

        private void Show_LoadSaveShowProgressReceived(object sender, Titan.Controllers.Handles.EventArgs<LoadShowProgressInformation> e)
        {
            var data = e.Data;
            // A NotifyVersion message carries the show file version in Value, which the cast
            // truncates to int. It rebuilds the sections instead of moving the bar.
            if (data.InfoType == AcwLoadShowProgressType.NotifyVersion)
            {
                var showFileVersion = (int)data.Value;

                RegenerateViewModels(showFileVersion);
            }
            else
            {
                UpdateProgressBar(data);
            }
        }

        /// <summary>
        /// Disposes and drops every section, then asks the controller which sections exist for this
        /// file version. If the static-parameters stage is among them, ShowType becomes
        /// LoadShowFileAndStaticParameters; otherwise it becomes LoadShowFile. With no controller
        /// the list stays empty and ShowType is left unchanged.
        /// </summary>
        private void RegenerateViewModels(int showFileVersion)
        {
            if (Dispatcher.CheckAccess())
            {
                foreach (var vm in SectionViewModels)
                {
                    vm.Dispose();
                }

                SectionViewModels.Clear();

                if (Show != null)
                {
                    var validSections = Show.GetValidLoadSaveShowSections(showFileVersion);
                    ShowType = validSections.Any(sec => sec == AcwLoadShowProgressType.CompleteStartingStaticParameters) ? LoadSaveType.LoadShowFileAndStaticParameters : LoadSaveType.LoadShowFile;

                    foreach (var type in validSections)
                    {
                        // Duplicate section types from the controller are skipped, so each type
                        // has at most one view model.
                        if (!SectionViewModels.Any(c => c.LoadShowType == type))
                        {
                            SectionViewModels.Add(new LoadingShowItemViewModel(type));
                        }
                    }
                }
            }
            else
            {
                // Off the UI thread the same call is queued with the version and this call returns
                // before the sections exist.
                Dispatcher.BeginInvoke(new IntHandler(RegenerateViewModels), showFileVersion);
            }
        }

        /// <summary>
        /// Reads ShowController and LoadState from the layout properties. A missing key leaves the
        /// current value, and a value of the wrong type makes the cast throw.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();

                if (Properties != null)
                {
                    ActionParameter property;

                    if (Properties.TryGetValue("ShowController", out property))
                    {
                        // Assigning through Show, not the field, so event handlers are moved to
                        // the new controller.
                        Show = (ShowController)property.Value;
                    }

                    if (Properties.TryGetValue("LoadState", out property))
                    {
                        LoadState = (LoadStates)property.Value;
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
            }
        }

        #region Private/Protected methods

        /// <summary>
        /// Value is a fraction of the whole. For example, 0.375 gives PercentageValue 37.5, and the
        /// "##" format rounds the text to "38% Complete." after the stage description.
        /// </summary>
        private void UpdateProgressBar(LoadShowProgressInformation info)
        {
            if (Dispatcher.CheckAccess())
            {
                if (info != null)
                {
                    PercentageValue = Convert.ToSingle(info.Value * 100);

                    Text = string.Format("{0}: {1:##}% Complete.", StringEnum.GetDescription(info.InfoType),
                        PercentageValue);

                    var matchingSection = SectionViewModels.FirstOrDefault(vm => vm.LoadShowType == info.InfoType);

                    if (matchingSection != null)
                    {
                        // The section keeps the raw fraction, not the percentage shown in the bar.
                        matchingSection.PercentageComplete = info.Value;
                    }
                }
                else
                {
                    // A null info resets the bar and text and disposes all sections.
                    PercentageValue = 0;
                    Text = string.Empty;
                    SectionViewModels.DisposeAndClear();
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<LoadShowProgressInformation>(UpdateProgressBar), info);
            }
        }

        /// <summary>
        /// Null info is ignored, and so is a status whose type has no section in the list.
        /// </summary>
        private void UpdateSectionStatus(LoadShowStatusInformation info)
        {
            if (Dispatcher.CheckAccess())
            {
                if (info != null)
                {
                    var matchingSection = SectionViewModels.FirstOrDefault(vm => vm.LoadShowType == info.InfoType);

                    if (matchingSection != null)
                    {
                        matchingSection.SectionStatus = info.Status;

                        // Set section to 100%
                        if (info.Status == LoadShowProgressTypeState.Finished)
                        {
                            matchingSection.PercentageComplete = 1;
                        }
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<LoadShowStatusInformation>(UpdateSectionStatus), info);
            }
        }
        #endregion

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(LoadingShowControl), new UIPropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// PercentageValue holds the progress fraction times 100, unlike the section view models,
        /// which hold the fraction itself.
        /// </summary>
        public static readonly DependencyProperty PercentageValueProperty = DependencyProperty.Register("PercentageValue"
            , typeof(float), typeof(LoadingShowControl), new FrameworkPropertyMetadata(0f, FrameworkPropertyMetadataOptions.None));

        public float PercentageValue
        {
            get { return (float)GetValue(PercentageValueProperty); }
            set { SetValue(PercentageValueProperty, value); }
        }

        /// <summary>
        /// LoadState is a plain field without change notification; it is set from the layout
        /// properties.
        /// </summary>
        private LoadStates loadState;

        public LoadStates LoadState
        {
            get { return loadState; }
            set
            {
                if (loadState != value)
                {
                    loadState = value;

                    // Only NewShow changes ShowType; other states leave it as it is.
                    if (LoadStates.NewShow == loadState)
                    {
                        ShowType = LoadSaveType.NewShow;
                    }
                }
            }
        }

        /// <summary>
        /// Default None until RegenerateViewModels or a NewShow LoadState sets it.
        /// </summary>
        public static readonly DependencyProperty ShowTypeProperty = 
            DependencyProperty.Register(nameof(ShowType), typeof(LoadSaveType), typeof(LoadingShowControl), new PropertyMetadata(LoadSaveType.None));

        public LoadSaveType ShowType
        {
            get { return (LoadSaveType)GetValue(ShowTypeProperty); }
            set { SetValue(ShowTypeProperty, value); }
        }

        static LoadingShowControl()
        {
            // Makes the control look up its themed style by its own type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingShowControl), new FrameworkPropertyMetadata(typeof(LoadingShowControl)));
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            try
            {
                // Sections are disposed first, then Show = null unhooks the controller and fires
                // the clear event. base.Dispose runs in the finally even if either step throws.
                SectionViewModels.DisposeAndClear();
                Show = null;
            }
            finally
            {
                base.Dispose();
            }
        }
    }
}
