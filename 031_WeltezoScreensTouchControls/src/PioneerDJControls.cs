/*
 * Shows the connected players on a touch screen and mirrors their live state into bindable view
 * models. A controller object is handed in through the "PioneerDJController" property and supplies
 * two events. PlayerUpdated rebuilds the CDJs collection from the controller's player dictionary,
 * then runs the status handler. StatusUpdated copies health, per-player states, the master id and
 * the BPM-trigger flag into SystemStatus. Every handler checks the dispatcher and re-queues itself
 * on the UI thread when called from elsewhere. Touch commands do not change state directly: they
 * fire named events, and the resulting state comes back later through StatusUpdated.
 * ImageStatusIcon and PioneerDJStatus are small companions that render and hold the same status
 * view model.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers.Console.PioneerDJ;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControlAttribute("PioneerDJControl")]
    [MenuProviderAttribute("PioneerDJControl")]
    public class PioneerDJViewControl : SkinableScreenControl
    {
        /// <summary>
        /// Event names fired by the two commands and registered with Provider in the constructor.
        /// </summary>
        private const string SetMasterPlayerEvent = "PioneerDJControl.SetMasterPlayer";
        private const string ToggleBPMTriggersEvent = "PioneerDJControl.ToggleBPMTriggers";
        protected ActionProvider actionProvider = new ActionProvider();
        private PioneerDJController pioneerDJController = null;

        public static readonly DependencyProperty CDJsProperty = DependencyProperty.Register("CDJs", typeof(ObservableCollection<PioneerCDJViewModel>), typeof(PioneerDJViewControl), new UIPropertyMetadata(null));
        /// <summary>
        /// Last master player id seen in a status update; it starts at 1 until the controller
        /// reports one.
        /// </summary>
        private int MasterCDJNumber = 1;

        public static readonly DependencyProperty MasterCDJProperty = DependencyProperty.Register("MasterCDJ", typeof(PioneerCDJViewModel), typeof(PioneerDJViewControl), new UIPropertyMetadata(null));

        static PioneerDJViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PioneerDJViewControl), new FrameworkPropertyMetadata(typeof(PioneerDJViewControl)));
        }

        public PioneerDJViewControl()
        {
            // Each control instance gets its own collection here, because a collection given as
            // the dependency property default would be shared by every instance.
            CDJs = new ObservableCollection<PioneerCDJViewModel>();
            CommandBindings.Add(new CommandBinding(SelectMasterCommand, SelectMasterExecuted));
            CommandBindings.Add(new CommandBinding(ToggleBPMTriggersCommand, ToggleBPMTriggersExecuted));
            Provider.TryRegisterEvent(SetMasterPlayerEvent);
            Provider.TryRegisterEvent(ToggleBPMTriggersEvent);
        }

        /// <summary>
        /// Swaps event subscriptions when the controller changes. The old controller is unhooked
        /// first, so it can no longer update this control. The new one is hooked before
        /// FillPlayersFromTitan is called, so any PlayerUpdated or StatusUpdated it raises during
        /// that call already reaches the handlers.
        /// </summary>
        protected PioneerDJController PioneerDJConroller
        {
            get => pioneerDJController;
            set
            {
                if(value != pioneerDJController)
                {
                    if(pioneerDJController != null)
                    {
                        pioneerDJController.PlayerUpdated -= OnPlayerUpdated;
                        pioneerDJController.StatusUpdated -= OnStatusUpdated;
                    }
                    pioneerDJController = value;
                    if (pioneerDJController != null)
                    {
                        pioneerDJController.PlayerUpdated += OnPlayerUpdated;
                        pioneerDJController.StatusUpdated += OnStatusUpdated;
                        PioneerDJConroller.FillPlayersFromTitan();
                    }
                }
            }
        }

        /// <summary>
        /// Replacing the provider disposes the previous one, so the control must not keep using the
        /// old instance afterwards.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        /// <summary>
        /// Runs on the UI thread because it writes bound properties. BPMTriggers changes only here,
        /// so the toggle command's effect appears once the controller reports back.
        /// </summary>
        private void OnStatusUpdated(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                // Counts the view models built by OnPlayerUpdated, so the result depends on that
                // method having run first.
                SystemStatus.HasCDJs = CDJs.Count > 0;
                SystemStatus.Healthy = PioneerDJConroller.Healthy;
                SystemStatus.CDJ1 = PioneerDJConroller.PlayerStates[1];
                SystemStatus.CDJ2 = PioneerDJConroller.PlayerStates[2];
                SystemStatus.CDJ3 = PioneerDJConroller.PlayerStates[3];
                SystemStatus.CDJ4 = PioneerDJConroller.PlayerStates[4];
                MasterCDJNumber = PioneerDJConroller.MasterPlayerId;
                BPMTriggers = PioneerDJConroller.BPMTriggersEnabled;
            }
            else
            {
                // BeginInvoke is asynchronous: the caller's thread returns at once, and the update
                // runs later on the UI thread with the same arguments.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnStatusUpdated(sender, e);
                    return;
                }));
            }
        }

        private void OnPlayerUpdated(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                // Copies the controller's dictionary first, so the filtering below works on a
                // snapshot instead of the live collection.
                var players = new Dictionary<int, PioneerDJPlayerStateInfo>(PioneerDJConroller.CDJs);
                // Keeps only keys 0 to 4 whose state is non-null and whose DeckState is known. A
                // player reporting Unknown therefore disappears from CDJs. For example, with
                // entries 1 (Playing), 2 (Unknown) and 7 (Playing), only key 1 survives.
                players = players.Where(kvp => { return kvp.Key >= 0 && kvp.Key <= 4 && kvp.Value?.DeckState != null && kvp.Value?.DeckState != LXProtocols.TCNet.DeckState.Unknown; })
                                .OrderBy(kvp => kvp.Key)
                                .ToDictionary(kvp => kvp.Key, i => i.Value);


                // SyncModels matches CDJs against the filtered players and applies this lambda to
                // copy each player's data into its view model.
                ViewModelExtensions.SyncModels(CDJs, players, (stateInfo, viewModel) =>
                {
                    viewModel.Info = stateInfo.Value;
                    viewModel.CDJNumber = stateInfo.Key;
                    // Any fractional part of the BPM is dropped by the cast to int.
                    viewModel.BPM = (int)stateInfo.Value.BPM;
                    string artist = "";
                    // Artist is appended only when it is not empty: a title of "Intro" with artist
                    // "X" becomes "Intro - X", and with an empty artist it stays "Intro".
                    if (stateInfo.Value.Artist != string.Empty)
                    {
                        artist = " - " + stateInfo.Value.Artist;
                    }
                    // TotalTime is assigned before CurrentTime so the remaining-time calculation
                    // inside the CurrentTime setter uses the new total.
                    viewModel.TotalTime = stateInfo.Value.TotalTime;
                    viewModel.CurrentTime = stateInfo.Value.CurrentTime;
                    viewModel.SyncMaster = stateInfo.Value.SyncMaster;
                    viewModel.DeckState = stateInfo.Value.DeckState;
                    viewModel.TrackName = stateInfo.Value.TrackTitle + artist;
                    // The small waveform is replaced only when both lists exist and their bytes
                    // differ. An incoming null therefore leaves the old waveform displayed.
                    if (viewModel.SmallWaveform != null)
                    {
                        if (stateInfo.Value?.SmallWaveform != null)
                        {
                            if (!viewModel.SmallWaveform.SequenceEqual(stateInfo.Value?.SmallWaveform))
                            {
                                viewModel.SmallWaveform = stateInfo.Value.SmallWaveform;
                            }
                        }
                    }
                    // A change in length or content replaces these lists. Identical data leaves
                    // the current list in place.
                    if (viewModel.BigWaveform?.Count != stateInfo.Value?.BigWaveform?.Length
                        || (viewModel.BigWaveform != null && stateInfo.Value?.BigWaveform != null && !viewModel.BigWaveform.SequenceEqual(stateInfo.Value.BigWaveform)))
                    {
                        // Besides content changes, this also runs when only one side is null,
                        // because the two null-propagated counts then differ. An incoming null
                        // thus clears the view model's list, while null on both sides leaves it
                        // alone.
                        viewModel.BigWaveform = stateInfo.Value.BigWaveform;
                    }
                    if (viewModel.BeatData?.Count != stateInfo.Value?.BeatData?.Length
                        || (viewModel.BeatData != null && stateInfo.Value?.BeatData != null && !viewModel.BeatData.SequenceEqual(stateInfo.Value.BeatData)))
                    {
                        viewModel.BeatData = stateInfo.Value.BeatData;
                    }
                });

                // Uses the master id stored by the previous status update; the OnStatusUpdated
                // call below refreshes that id afterwards. MasterCDJ becomes null when no listed
                // player has that number.
                PioneerCDJViewModel master = CDJs.FirstOrDefault(cdj => { return cdj.CDJNumber == MasterCDJNumber; });
                MasterCDJ = master;
                // Runs the status refresh right away, so SystemStatus.HasCDJs reflects the
                // collection just rebuilt.
                OnStatusUpdated(this, new EventArgs());
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnPlayerUpdated(sender, e);
                    return;
                }));

            }
        }

        public ObservableCollection<PioneerCDJViewModel> CDJs
        {
            get => (ObservableCollection<PioneerCDJViewModel>)GetValue(CDJsProperty);
            set => SetValue(CDJsProperty, value);
        }

        public PioneerCDJViewModel MasterCDJ
        {
            get => (PioneerCDJViewModel)GetValue(MasterCDJProperty);
            set => SetValue(MasterCDJProperty, value);
        }

        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(PioneerDJViewMode), typeof(PioneerDJViewControl), new UIPropertyMetadata(null));

        public PioneerDJViewMode ViewMode
        {
            get => (PioneerDJViewMode)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        public static readonly DependencyProperty TrackDetailsProperty = DependencyProperty.Register("TrackDetails", typeof(bool), typeof(PioneerDJViewControl), new UIPropertyMetadata(null));

        public bool TrackDetails
        {
            get => (bool)GetValue(TrackDetailsProperty);
            set => SetValue(TrackDetailsProperty, value);
        }

        public static readonly DependencyProperty WaveformProperty = DependencyProperty.Register("Waveform", typeof(bool), typeof(PioneerDJViewControl), new UIPropertyMetadata(null));

        public bool Waveform
        {
            get => (bool)GetValue(WaveformProperty);
            set => SetValue(WaveformProperty, value);
        }

        public static readonly DependencyProperty FullTrackWaveformProperty = DependencyProperty.Register("FullTrackWaveform", typeof(bool), typeof(PioneerDJViewControl), new UIPropertyMetadata(null));

        public bool FullTrackWaveform
        {
            get => (bool)GetValue(FullTrackWaveformProperty);
            set => SetValue(FullTrackWaveformProperty, value);
        }

        /// <summary>
        /// The view model given here as the default is a single object, shared by every control
        /// that has not been assigned its own SystemStatus. Updates made in OnStatusUpdated
        /// therefore reach all such controls.
        /// </summary>
        public static readonly DependencyProperty SystemStatusProperty = DependencyProperty.Register("SystemStatus", typeof(PioneerDJStatusViewModel), typeof(PioneerDJViewControl), new UIPropertyMetadata(new PioneerDJStatusViewModel()));


        public PioneerDJStatusViewModel SystemStatus
        {
            get => (PioneerDJStatusViewModel)GetValue(SystemStatusProperty);
            set => SetValue(SystemStatusProperty, value);
        }

        public static readonly DependencyProperty BPMTriggersProperty = DependencyProperty.Register("BPMTriggers", typeof(bool), typeof(PioneerDJViewControl), new UIPropertyMetadata(false));

        public bool BPMTriggers
        {
            get => (bool)GetValue(BPMTriggersProperty);
            set => SetValue(BPMTriggersProperty, value);
        }

        public static RoutedUICommand ToggleBPMTriggersCommand = new RoutedUICommand("ToggleBPMTriggers", "ToggleBPMTriggersCommand", typeof(PioneerDJViewControl));


        private void ToggleBPMTriggersExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            // Sends the inverse of the currently shown flag; BPMTriggers itself is left unchanged
            // until the controller's next status update.
            ContextExecutor.BeginFireEvent(ToggleBPMTriggersEvent, new Menus.ActionParameter("enabled", !BPMTriggers));
        }

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(PioneerDJZoomMode), typeof(PioneerDJViewControl), new UIPropertyMetadata(PioneerDJZoomMode.Percent100));

        public PioneerDJZoomMode Zoom
        {
            get => (PioneerDJZoomMode)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        public static readonly DependencyProperty StatusBarProperty = DependencyProperty.Register("StatusBar", typeof(bool), typeof(PioneerDJViewControl), new UIPropertyMetadata(null));

        public bool StatusBar
        {
            get => (bool)GetValue(StatusBarProperty);
            set => SetValue(StatusBarProperty, value);
        }

        /// <summary>
        /// Maps incoming action parameters onto dependency properties. A missing or mistyped value
        /// falls back to a default: CDJ1 for ViewMode, Percent100 for Zoom, and true for the flags.
        /// Calls from other threads are re-queued to the dispatcher. Any exception, including an
        /// invalid cast of the controller value, is logged rather than rethrown.
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    switch (e.PropertyId)
                    {
                        case "ViewMode":
                            ViewMode = (e.NewValue is PioneerDJViewMode ? (PioneerDJViewMode)e.NewValue : PioneerDJViewMode.CDJ1);
                            break;
                        case "Waveform":
                            Waveform = (e.NewValue is bool ? (bool)e.NewValue : true);
                            break;
                        case "FullTrackWaveform":
                            FullTrackWaveform = (e.NewValue is bool ? (bool)e.NewValue : true);
                            break;
                        case "TrackDetails":
                            TrackDetails = (e.NewValue is bool ? (bool)e.NewValue : true);
                            break;
                        case "Zoom":
                            Zoom = (e.NewValue is PioneerDJZoomMode ? (PioneerDJZoomMode)e.NewValue : PioneerDJZoomMode.Percent100);
                            break;
                        case "StatusBar":
                            StatusBar = (e.NewValue is bool ? (bool)e.NewValue : true);
                            break;
                        case "PioneerDJController":
                            // Reads the value from Properties rather than from e.NewValue, and
                            // assigning it rewires the event subscriptions through the
                            // PioneerDJConroller setter.
                            PioneerDJConroller = (PioneerDJController)Properties["PioneerDJController"].Value;
                            break;
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new OnPropertyChangedHandler(OnPropertyChanged), e);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }


        public static RoutedUICommand SelectMasterCommand = new RoutedUICommand("SelectMaster", "SelectMasterCommand", typeof(PioneerDJViewControl));

        private void SelectMasterExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            // Forwards the command parameter unchanged as "playerId". The chosen master appears
            // only after the controller reports it back through StatusUpdated.
            ContextExecutor.BeginFireEvent(SetMasterPlayerEvent, new Menus.ActionParameter("playerId", e.Parameter));
        }
    }

    /// <summary>
    /// <para>Put this in your XAML wherever you want it to appear to show a status image based on a boolean <see cref="Healthy"/>.</para>
    /// <para>Use the <see cref="TrueImage"/> Property to specify how it should look when Healthy is true</para>
    /// <para>Use the <see cref="FalseImage"/> Property to specify how it should look when Healthy is false</para>
    /// </summary>
    public class ImageStatusIcon : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty FalseImageProperty = DependencyProperty.Register("FalseImage", typeof(System.Windows.Media.ImageSource), typeof(ImageStatusIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty TrueImageProperty = DependencyProperty.Register("TrueImage", typeof(System.Windows.Media.ImageSource), typeof(ImageStatusIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty HealthyProperty = DependencyProperty.Register("Healthy", typeof(bool), typeof(ImageStatusIcon), new PropertyMetadata(false, HealthyPropertyChanged));

        static ImageStatusIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageStatusIcon), new FrameworkPropertyMetadata(typeof(ImageStatusIcon)));
        }

        public System.Windows.Media.ImageSource FalseImage
        {
            get => (System.Windows.Media.ImageSource)GetValue(FalseImageProperty);
            set => SetValue(FalseImageProperty, value);
        }

        public System.Windows.Media.ImageSource TrueImage
        {
            get => (System.Windows.Media.ImageSource)GetValue(TrueImageProperty);
            set => SetValue(TrueImageProperty, value);
        }

        public bool Healthy
        {
            get => (bool)GetValue(HealthyProperty);
            set => SetValue(HealthyProperty, value);
        }

        /// <summary>
        /// Static callback registered in HealthyProperty's metadata; it runs each time Healthy
        /// changes on an ImageStatusIcon.
        /// </summary>
        private static void HealthyPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if(dependencyObject is ImageStatusIcon control)
            {
                control.UpdateImage();
            }
        }

        /// <summary>
        /// Source is chosen from Healthy at the time of the call. A later change to TrueImage or
        /// FalseImage alone does not trigger this method.
        /// </summary>
        private void UpdateImage()
        {
            if (Healthy){
                Source = TrueImage;
            }
            else
            {
                Source = FalseImage;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Healthy's default of false raises no change callback, so this call shows the correct
            // image once the XAML has set the image properties.
            UpdateImage();
            base.OnInitialized(e);
        }
    }

    public class PioneerDJStatus : SkinableScreenControl
    {
        /// <summary>
        /// As in PioneerDJViewControl, this default view model is one object shared by every
        /// instance that has not set its own.
        /// </summary>
        public static readonly DependencyProperty SystemStatusProperty = DependencyProperty.Register("SystemStatus", typeof(PioneerDJStatusViewModel), typeof(PioneerDJStatus), new PropertyMetadata(new PioneerDJStatusViewModel()));

        public PioneerDJStatus() { }

        public PioneerDJStatusViewModel SystemStatus
        {
            get => (PioneerDJStatusViewModel)GetValue(SystemStatusProperty);
            set => SetValue(SystemStatusProperty, value);
        }


        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    if (e.PropertyId == "SystemStatus")
                    {
                        // A value that is not a status view model replaces the current one with a
                        // fresh default instance.
                        SystemStatus = (e.NewValue is PioneerDJStatusViewModel ? (PioneerDJStatusViewModel)e.NewValue : new PioneerDJStatusViewModel());
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new OnPropertyChangedHandler(OnPropertyChanged), e);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

    }

}
