/*
 * Drives a touch-screen panel for a timeline editor that shows three rows of three labelled wheel
 * values. Property changes pushed through OnPropertyChanged are formatted into shared
 * TimelineWheelParameterViewModel instances. OnPropertiesChanged picks the editor, menu manager,
 * width and wheel view, and CreateWheelDisplay then places the matching groups of models into the
 * top, middle and bottom rows. Title and Description are rebuilt either from the editor's context
 * timeline and trigger selection, or from a connected timeline whose timer state is followed
 * through its TimerUpdated event. Wheel button presses arrive as routed commands that carry a
 * wheel index and are passed on as fired events or injected menu input.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// The row arrays and the individual models are plain CLR properties that raise this class's
    /// own PropertyChanged, while Title, Description, Wide and the connected-timer values are
    /// dependency properties.
    /// </summary>
    [LayoutControl("TimelineWheelDisplay")]
    public class TimelineWheelDisplay : SkinableScreenControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until a "MenuManager" property arrives; while it is null, all three wheel
        /// commands do nothing.
        /// </summary>
        private MenuManager menuManager = null;
        /// <summary>
        /// Supplies the context timeline and trigger selection for the title; its
        /// TriggerSelectionChanged event is subscribed only while it is held here.
        /// </summary>
        private TimelineEditor editor = null;

        #region Routed UI Commands
        /// <summary>
        /// The skin invokes these with a CommandParameter that holds the wheel index as text, such
        /// as "0"; the instance constructor binds each one to its handler.
        /// </summary>
        public static RoutedUICommand NudgeUp = new RoutedUICommand("Nudge Up", "NudgeUp", typeof(TimelineWheelDisplay));
        public static RoutedUICommand NudgeDown = new RoutedUICommand("Nudge Down", "NudgeDown", typeof(TimelineWheelDisplay));
        public static RoutedUICommand AtClick = new RoutedUICommand("At Click", "AtClick", typeof(TimelineWheelDisplay));
        #endregion

        /// <summary>
        /// The control starts on the None view, whose rows are all blank.
        /// </summary>
        private TimelineWheelViews wheelView = TimelineWheelViews.None;
        /// <summary>
        /// Registered without metadata, so Title and Description start as null and Wide as false
        /// until they are set.
        /// </summary>
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(TimelineWheelDisplay));
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(TimelineWheelDisplay));
        public static DependencyProperty WideProperty = DependencyProperty.Register("Wide", typeof(bool), typeof(TimelineWheelDisplay));
        /// <summary>
        /// When true, time spans are shown as timecode; every formatted span passes the inverse of
        /// this flag as the first ToString argument.
        /// </summary>
        private bool timecodeDisplayMode = false;

        #region Wheel ViewModels
        /// <summary>
        /// Filled once in the constructor, with one entry for every view except Connected. The
        /// arrays stored here are the same instances handed to the row properties, and
        /// UpdateInfoDisplay walks them to set separators.
        /// </summary>
        private Dictionary<TimelineWheelViews, TimelineWheelParameterViewModel[]> wheelModelLookup = new Dictionary<TimelineWheelViews, TimelineWheelParameterViewModel[]>();

        /// <summary>
        /// Row setters compare by reference, so assigning the array already in place raises no
        /// notification; the initial arrays hold nulls until CreateWheelDisplay runs.
        /// </summary>
        private TimelineWheelParameterViewModel[] topWheelRow = new TimelineWheelParameterViewModel[3]; public TimelineWheelParameterViewModel[] TopWheelRow { get => topWheelRow; set { if (topWheelRow != value) { topWheelRow = value; NotifyPropertyChanged(nameof(TopWheelRow)); } } }
        private TimelineWheelParameterViewModel[] middleWheelRow = new TimelineWheelParameterViewModel[3]; public TimelineWheelParameterViewModel[] MiddleWheelRow { get => middleWheelRow; set { if (middleWheelRow != value) { middleWheelRow = value; NotifyPropertyChanged(nameof(MiddleWheelRow)); } } }
        private TimelineWheelParameterViewModel[] bottomWheelRow = new TimelineWheelParameterViewModel[3]; public TimelineWheelParameterViewModel[] BottomWheelRow { get => bottomWheelRow; set { if (bottomWheelRow != value) { bottomWheelRow = value; NotifyPropertyChanged(nameof(BottomWheelRow)); } } }
        /// <summary>
        /// A caption-less filler used for unused slots; one instance is shared by every such slot,
        /// so anything set on it shows in all of them.
        /// </summary>
        private TimelineWheelParameterViewModel emptyModel = new TimelineWheelParameterViewModel(); public TimelineWheelParameterViewModel EmptyModel { get => emptyModel; set => emptyModel = value; }
        private TimelineWheelParameterViewModel durationModel = new TimelineWheelParameterViewModel("Length"); public TimelineWheelParameterViewModel DurationModel { get => durationModel; set => durationModel = value; }
        /// <summary>
        /// Shows EndTime minus Position as the Length value, so a start of 10 s and an end of 25 s
        /// give a 15 s span. It does nothing until both times are set, which leaves Length
        /// unchanged while only one of them has arrived.
        /// </summary>
        private void UpdateDuration()
        {
            if (Position != null && EndTime != null)
            {
                AcwTimeSpan duration = new AcwTimeSpan(EndTime.Time - Position.Time);
                DurationModel.Value = duration.ToString(!TimeCodeDisplayMode, "s");
            }
        }
        /// <summary>
        /// A new end time refreshes both the End Time text and Length; because the comparison is by
        /// reference, re-sending the same object does nothing.
        /// </summary>
        private TimecodeTime endTime = null; private TimecodeTime EndTime { get => endTime; set { if (endTime != value) { endTime = value; EndTimeModel.Value = endTime.ToString(); UpdateDuration(); } } }
        private TimelineWheelParameterViewModel endTimeModel = new TimelineWheelParameterViewModel("End Time"); public TimelineWheelParameterViewModel EndTimeModel { get => endTimeModel; set => endTimeModel = value; }
        /// <summary>
        /// Starts as NotUsed, which the remote-update guard in OnPropertyChanged treats as having
        /// no value yet.
        /// </summary>
        private AcwTimeSpan fadeInTime = AcwTimeSpan.NotUsed; private AcwTimeSpan FadeInTime { get => fadeInTime; set { if (fadeInTime != value) { fadeInTime = value; FadeInModel.Value = fadeInTime.ToString(!TimeCodeDisplayMode, "s"); } } }
        private TimelineWheelParameterViewModel fadeInModel = new TimelineWheelParameterViewModel("Fade In"); public TimelineWheelParameterViewModel FadeInModel { get => fadeInModel; set => fadeInModel = value; }
        private AcwTimeSpan fadeOutTime = AcwTimeSpan.NotUsed; private AcwTimeSpan FadeOutTime { get => fadeOutTime; set { if (fadeOutTime != value) { fadeOutTime = value; FadeOutModel.Value = fadeOutTime.ToString(!TimeCodeDisplayMode, "s"); } } }
        private TimelineWheelParameterViewModel fadeOutModel = new TimelineWheelParameterViewModel("Fade Out"); public TimelineWheelParameterViewModel FadeOutModel { get => fadeOutModel; set => fadeOutModel = value; }
        private TimelineWheelParameterViewModel levelModel = new TimelineWheelParameterViewModel("Level"); public TimelineWheelParameterViewModel LevelModel { get => levelModel; set => levelModel = value; }
        /// <summary>
        /// The caption is chosen at the moment the position is set: "Position" while the Position
        /// view is active, otherwise "Start Time". This is because the same PositionModel sits in
        /// both the Position and StartLengthEnd groups.
        /// </summary>
        private TimecodeTime position = null; private TimecodeTime Position { get => position; set { if (position != value) { position = value; PositionModel.Value = position.ToString(); PositionModel.Caption = (WheelView == TimelineWheelViews.Position ? "Position" : "Start Time"); UpdateDuration(); } } }
        private TimelineWheelParameterViewModel positionModel = new TimelineWheelParameterViewModel("Position"); public TimelineWheelParameterViewModel PositionModel { get => positionModel; set => positionModel = value; }
        private TimelineWheelParameterViewModel repeatsModel = new TimelineWheelParameterViewModel("Repeats"); public TimelineWheelParameterViewModel RepeatsModel { get => repeatsModel; set => repeatsModel = value; }
        private AcwTimeSpan repeatOffset = AcwTimeSpan.NotUsed; private AcwTimeSpan RepeatOffset { get => repeatOffset; set { if (repeatOffset != value) { repeatOffset = value; RepeatOffsetModel.Value = repeatOffset.ToString(!TimeCodeDisplayMode, "s"); } } }
        private TimelineWheelParameterViewModel repeatOffsetModel = new TimelineWheelParameterViewModel("Offset"); public TimelineWheelParameterViewModel RepeatOffsetModel { get => repeatOffsetModel; set => repeatOffsetModel = value; }
        private TimelineWheelParameterViewModel cursorPositionModel = new TimelineWheelParameterViewModel("Cursor Position"); public TimelineWheelParameterViewModel CursorPositionModel { get => cursorPositionModel; set => cursorPositionModel = value; }
        private TimelineWheelParameterViewModel currentTimeModel = new TimelineWheelParameterViewModel("Current Time"); public TimelineWheelParameterViewModel CurrentTimeModel { get => currentTimeModel; set => currentTimeModel = value; }
        private TimelineWheelParameterViewModel scrollHModel = new TimelineWheelParameterViewModel("Horizontal Scroll"); public TimelineWheelParameterViewModel ScrollHModel { get => scrollHModel; set => scrollHModel = value; }
        private TimelineWheelParameterViewModel scrollVModel = new TimelineWheelParameterViewModel("Vertical Scroll"); public TimelineWheelParameterViewModel ScrollVModel { get => scrollVModel; set => scrollVModel = value; }
        private AcwTimeSpan zoom = AcwTimeSpan.NotUsed; private AcwTimeSpan Zoom { get => zoom; set { if (zoom != value) { zoom = value; ZoomModel.Value = zoom.ToString(!TimeCodeDisplayMode, "s"); } } }
        private TimelineWheelParameterViewModel zoomModel = new TimelineWheelParameterViewModel("Zoom"); public TimelineWheelParameterViewModel ZoomModel { get => zoomModel; set => zoomModel = value; }
        #endregion

        #region View Mode Properties

        #region Connected Timeline Mode properties
        public static DependencyProperty ConnectedTimerTimecodeProperty = DependencyProperty.Register("ConnectedTimerTimecode", typeof(string), typeof(TimelineWheelDisplay));
        public static DependencyProperty IsConnectedTimerRunningProperty = DependencyProperty.Register("IsConnectedTimerRunning", typeof(bool), typeof(TimelineWheelDisplay));
        public static DependencyProperty IsConnectedTimerTimecodeValidProperty = DependencyProperty.Register("IsConnectedTimerTimecodeValid", typeof(bool), typeof(TimelineWheelDisplay));
        #endregion

        #endregion
        /// <summary>
        /// Builds the view-to-models table, binds the routed commands and registers event names.
        /// ScrollVModel gets DisplayValue false, and no property change ever feeds it a value.
        /// </summary>
        public TimelineWheelDisplay()
        {
            ScrollVModel.DisplayValue = false;
            // PositionModel appears again in the Position group, so both views show and update the
            // same model.
            wheelModelLookup.Add(TimelineWheelViews.StartLengthEnd, new TimelineWheelParameterViewModel[] { PositionModel, DurationModel, EndTimeModel });
            wheelModelLookup.Add(TimelineWheelViews.FadeInFadeOutLevel, new TimelineWheelParameterViewModel[] { FadeInModel, FadeOutModel, LevelModel });
            wheelModelLookup.Add(TimelineWheelViews.RepeatsOffset, new TimelineWheelParameterViewModel[] { RepeatsModel, RepeatOffsetModel, EmptyModel });
            wheelModelLookup.Add(TimelineWheelViews.Position, new TimelineWheelParameterViewModel[] { PositionModel, EmptyModel, EmptyModel });
            wheelModelLookup.Add(TimelineWheelViews.ScrollZoom, new TimelineWheelParameterViewModel[] { ScrollHModel, ScrollVModel, ZoomModel });
            wheelModelLookup.Add(TimelineWheelViews.CursorPosition, new TimelineWheelParameterViewModel[] { CursorPositionModel, EmptyModel, EmptyModel });
            wheelModelLookup.Add(TimelineWheelViews.CurrentTime, new TimelineWheelParameterViewModel[] { CurrentTimeModel, EmptyModel, EmptyModel });
            // None maps to three EmptyModel slots and is used to blank the rows above and below
            // the single-purpose views.
            wheelModelLookup.Add(TimelineWheelViews.None, new TimelineWheelParameterViewModel[] { EmptyModel, EmptyModel, EmptyModel });

            CommandBindings.Add(new CommandBinding(NudgeUp, NudgeUpExecuted));
            CommandBindings.Add(new CommandBinding(NudgeDown, NudgeDownExecuted));
            CommandBindings.Add(new CommandBinding(AtClick, AtClickExecuted));

            // Registers the event names that the nudge handlers later fire through
            // ContextExecutor.
            RegisterInterfaces();           
        }

        static TimelineWheelDisplay()
        {
            // Makes WPF look up the default style keyed by this type, so the skin's template for
            // TimelineWheelDisplay is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineWheelDisplay), new FrameworkPropertyMetadata(typeof(TimelineWheelDisplay)));
        }

        #region Empty implementations of existing personality commands
        /// <summary>
        /// Set from the "MenuManager" property in OnPropertiesChanged; assignment only stores the
        /// reference, with no subscriptions to manage.
        /// </summary>
        public MenuManager MenuManager
        {
            get { return menuManager; }
            set
            {
                if (value != menuManager)
                {
                    menuManager = value;
                }
            }
        }
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Replacing the provider disposes the previous one first; the null-conditional call covers
        /// the case where no previous provider exists.
        /// </summary>
        protected ActionProvider Provider { get => actionProvider; set { actionProvider?.Dispose(); actionProvider = value; } }
        /// <summary>
        /// Calls TryRegisterEvent for the two nudge names and for "TimelineWheels.At" on the
        /// current Provider.
        /// </summary>
        private void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("TimelineWheels.NudgeUp");
            Provider.TryRegisterEvent("TimelineWheels.NudgeDown");
            Provider.TryRegisterEvent("TimelineWheels.At");
        }
        #endregion

        /// <summary>
        /// Moves the TriggerSelectionChanged handler from the old editor to the new one, so only
        /// the held editor can change the title. It then refreshes the title, separators and
        /// description through UpdateInfoDisplay; setting null only detaches the handler before
        /// that refresh.
        /// </summary>
        public TimelineEditor Editor
        {
            get { return editor; }
            set
            {
                if (value != editor)
                {
                    if (editor != null)
                        editor.TriggerSelectionChanged -= OnTriggerSelectionChanged;
                    editor = value;
                    if (editor != null)
                        editor.TriggerSelectionChanged += OnTriggerSelectionChanged;
                    UpdateInfoDisplay();
                }
            }
        }

        /// <summary>
        /// Trigger selection affects only the title suffix, so only the title is rebuilt.
        /// </summary>
        private void OnTriggerSelectionChanged(object sender, EventArgs e)
        {
            UpdateTitle();
        }

        /// <summary>
        /// Fires "TimelineWheels.NudgeUp" with an "index" parameter parsed from the command
        /// parameter, so "1" becomes index 1. Nothing is fired if the parameter is null, if its
        /// text is not an integer, or if no MenuManager is set. The parameter is cast to string, so
        /// it has to be text rather than a boxed number.
        /// </summary>
        private void NudgeUpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                int index = -1;
                if (int.TryParse((string)e.Parameter, out index) && MenuManager != null)
                {
                    ContextExecutor.BeginFireEvent("TimelineWheels.NudgeUp", new ActionParameter("index", index));
                }
            }
        }
        /// <summary>
        /// Follows the same rules as NudgeUpExecuted but fires "TimelineWheels.NudgeDown".
        /// </summary>
        private void NudgeDownExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                int index = -1;
                if (int.TryParse((string)e.Parameter, out index) && MenuManager != null)
                {
                    ContextExecutor.BeginFireEvent("TimelineWheels.NudgeDown", new ActionParameter("index", index));
                }
            }
        }
        /// <summary>
        /// Does not fire an event. It injects an OnButtonDown followed by an OnButtonUp for the
        /// "At" input of the "WheelView" menu, so the menu sees a complete press on the given wheel
        /// index. The down must come before the up.
        /// </summary>
        private void AtClickExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                int index = -1;
                if (int.TryParse((string)e.Parameter, out index) && MenuManager != null)
                {
                    MenuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, "WheelView", "At", index);
                    MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, "WheelView", "At", index);
                }
            }
        }

        /// <summary>
        /// Routes each property id to its model. For editable values, a change whose author is
        /// RemoteAuthor is applied only while the slot is still empty (a null time, a NotUsed span
        /// or empty text), so remote values can fill a blank wheel but never overwrite one already
        /// shown. Local changes always apply, CursorPosition and CurrentTime take every change, and
        /// unknown ids are ignored.
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            bool isRemote = e.Author.AuthorType == MenuPropertyAuthorTypes.RemoteAuthor;
            switch (e.PropertyId)
            {
                case "Position":
                    if (isRemote && (Position != null))
                        break;
                    // The Position setter formats the text, picks the caption and recomputes
                    // Length.
                    Position = (ObservableTimecodeTime)e.NewValue;
                    break;
                case "EndTime":
                    if (isRemote && (EndTime != null))
                        break;
                    EndTime = (ObservableTimecodeTime)e.NewValue;
                    break;
                case "FadeInTime":
                    if (isRemote && FadeInTime.TimeType != AcwTimeUsage.NotUsed)
                        break;
                    FadeInTime = (AcwTimeSpan)e.NewValue;
                    break;
                case "FadeOutTime":
                    if (isRemote && FadeOutTime.TimeType != AcwTimeUsage.NotUsed)
                        break;
                    FadeOutTime = (AcwTimeSpan)e.NewValue;
                    break;
                case "Level":
                    if (isRemote && !String.IsNullOrEmpty(LevelModel.Value))
                        break;
                    // Level arrives as a fraction and is shown as a percentage with one decimal
                    // place, so 0.755f becomes "75.5%".
                    LevelModel.Value = $"{((float)e.NewValue) * 100.0f:0.0}%";
                    break;
                case "Repeats": 
                    if (isRemote && !String.IsNullOrEmpty(RepeatsModel.Value))
                        break;
                    // Stored as its ToString text, and that text's emptiness is what the remote
                    // guard checks.
                    RepeatsModel.Value = e.NewValue.ToString();
                    break;
                case "RepeatOffset":
                    if (isRemote && RepeatOffset.TimeType != AcwTimeUsage.NotUsed)
                        break;
                    RepeatOffset = (AcwTimeSpan)e.NewValue;
                    break;
                case "CursorPosition":
                    CursorPositionModel.Value = e.NewValue.ToString();
                    break;
                case "CurrentTime":
                    CurrentTimeModel.Value = e.NewValue.ToString();
                    break;
                // The view time offset is shown as plain text on the horizontal scroll wheel.
                case "ViewTimeOffset":
                    if (isRemote && !String.IsNullOrEmpty(ScrollHModel.Value))
                        break;
                    ScrollHModel.Value = e.NewValue.ToString();
                    break;
                // The view width is kept as a span so that it follows the timecode display mode
                // like the other spans.
                case "ViewWidth":
                    if (isRemote && Zoom.TimeType != AcwTimeUsage.NotUsed)
                        break;
                    Zoom = (AcwTimeSpan)e.NewValue;
                    break;
                // Local configuration
                case "TimeCodeDisplayMode":
                    // Changing the mode reformats every stored span and Length at once.
                    TimeCodeDisplayMode = (bool)e.NewValue;
                    break;
                case "ConnectedTimeline":
                    // Swapping the timeline moves the TimerUpdated subscription and the connected
                    // timer along with it.
                    ConnectedTimeline = (TimelineHandle)e.NewValue;
                    break;
            }
        }
        /// <summary>
        /// Applies bulk configuration in a fixed order: Editor, MenuManager, Wide, then WheelView,
        /// and finally UpdateTitle, which runs even when none of these keys are present.
        /// CreateWheelDisplay runs whenever a WheelView entry exists, even if the view is
        /// unchanged; in that case it reassigns the same arrays and no notifications are raised.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (Properties != null)
            {
                ActionParameter parameter;
                if (Properties.TryGetValue("Editor", out parameter))
                {
                    Editor = parameter.Value as TimelineEditor;
                }
                if (Properties.TryGetValue("MenuManager", out parameter))
                {
                    MenuManager = parameter.Value as MenuManager;
                }
                if (Properties.TryGetValue("Wide", out parameter))
                {
                    // Wide's setter defers its store through the dispatcher, so the UpdateTitle
                    // call below may still read the old width; the deferred UpdateInfoDisplay
                    // rebuilds the title afterwards.
                    Wide = (bool)parameter.Value;
                }
                if (Properties.TryGetValue("WheelView", out parameter))
                {
                    WheelView = (TimelineWheelViews)parameter.Value;
                    CreateWheelDisplay(WheelView);
                }
                UpdateTitle();
            }
        }

        /// <summary>
        /// Raises a notification only on a real change. Setting it does not rebuild the rows;
        /// CreateWheelDisplay has to be called separately, as OnPropertiesChanged does.
        /// </summary>
        public TimelineWheelViews WheelView { get => wheelView; set { if (wheelView != value) { wheelView = value; NotifyPropertyChanged(nameof(WheelView)); } } }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
        /// <summary>
        /// The setter queues SetValue and UpdateInfoDisplay with BeginInvoke even when already on
        /// the UI thread, so reading Wide right after setting it returns the previous value.
        /// </summary>
        public bool Wide { get => (bool)GetValue(WideProperty); set => Dispatcher.BeginInvoke((Action)(() => { SetValue(WideProperty, value); UpdateInfoDisplay(); })); }
        /// <summary>
        /// On a change, rewrites Length and the four span texts (fade in, fade out, repeat offset,
        /// zoom) in the new format; Position, End Time, Level and Repeats texts do not depend on
        /// it.
        /// </summary>
        public bool TimeCodeDisplayMode { get => timecodeDisplayMode; set { if (timecodeDisplayMode != value) { timecodeDisplayMode = value; UpdateDuration(); FadeInModel.Value = FadeInTime.ToString(!TimeCodeDisplayMode, "s"); FadeOutModel.Value = FadeOutTime.ToString(!TimeCodeDisplayMode, "s"); RepeatOffsetModel.Value = RepeatOffset.ToString(!TimeCodeDisplayMode, "s"); ZoomModel.Value = Zoom.ToString(!TimeCodeDisplayMode, "s"); } } }

        #region Connected Timeline Mode properties
        /// <summary>
        /// Unsubscribes the old timeline's TimerUpdated before swapping. It then hooks the new
        /// timeline, takes its TimerHandle as the connected timer and rebuilds the title. Clearing
        /// the timeline sets the connected timer to null and does not rebuild the title.
        /// </summary>
        private TimelineHandle connectedTimeline = null; private TimelineHandle ConnectedTimeline { get => connectedTimeline; set { if (connectedTimeline != value) { if (connectedTimeline != null) connectedTimeline.Info.TimerUpdated -= ConnectedTimeline_TimerUpdated; connectedTimeline = value; if (connectedTimeline != null) { connectedTimeline.Info.TimerUpdated += ConnectedTimeline_TimerUpdated; ConnectedTimer = connectedTimeline.TimerHandle; UpdateTitle(); } else ConnectedTimer = null; } } }
        /// <summary>
        /// Deregisters this control as an info client of the old timer, then calls
        /// ConnectedTimelineTimerUpdated(false). That call registers with the new timer only if it
        /// reports running, and does nothing when the new timer is null.
        /// </summary>
        private TimerHandle connectedTimer = null; private TimerHandle ConnectedTimer { get => connectedTimer; set { if (connectedTimer != value) { if (connectedTimer != null) connectedTimer.DeRegisterInfoClient(this); connectedTimer = value; ConnectedTimelineTimerUpdated(false); } } }
        /// <summary>
        /// The event's data flag is passed through as pollUpdate.
        /// </summary>
        private void ConnectedTimeline_TimerUpdated(object sender, EventArgs<bool> e)
        {
            ConnectedTimelineTimerUpdated(e.Data);
        }
        /// <summary>
        /// Re-posts itself to the dispatcher when called from another thread, because it writes
        /// dependency properties. It copies the running state and timecode text from the timer's
        /// information, and skips everything if ConnectedTimer, its Info or Info.Info is null.
        /// </summary>
        private void ConnectedTimelineTimerUpdated(bool pollUpdate)
        {
            if (Dispatcher.CheckAccess())
            {
                if (ConnectedTimer != null && ConnectedTimer.Info != null && ConnectedTimer.Info.Info != null)
                {
                    TimecodeInformation timecodeInformation = ConnectedTimer.Info.Info;
                    IsConnectedTimerRunning = timecodeInformation.IsRunning;
                    ConnectedTimerTimecode = timecodeInformation.TimecodeTime.ToString();
                    // The timecode counts as valid only while the timer is running and its current
                    // time is strictly inside the timeline, so a time equal to StartTime or
                    // EndTime is invalid.
                    IsConnectedTimerTimecodeValid = IsConnectedTimerRunning && timecodeInformation.CurrentTime > ConnectedTimeline.Info.StartTime && timecodeInformation.CurrentTime < ConnectedTimeline.Info.EndTime;

                    // Outside poll updates, keeps info-client registration in step with the
                    // running state: registered while running, deregistered when stopped.
                    if (!pollUpdate)
                    {
                        if (IsConnectedTimerRunning)
                            ConnectedTimer.RegisterInfoClient(this);
                        else
                            ConnectedTimer.DeRegisterInfoClient(this);
                    }
                }
            }
            else
                Dispatcher.BeginInvoke((Action)(() => ConnectedTimelineTimerUpdated(pollUpdate)));
        }
        public string ConnectedTimerTimecode { get => (string)GetValue(ConnectedTimerTimecodeProperty); set => SetValue(ConnectedTimerTimecodeProperty, value); }
        public bool IsConnectedTimerRunning { get => (bool)GetValue(IsConnectedTimerRunningProperty); set => SetValue(IsConnectedTimerRunningProperty, value); }
        public bool IsConnectedTimerTimecodeValid { get => (bool)GetValue(IsConnectedTimerTimecodeValidProperty); set => SetValue(IsConnectedTimerTimecodeValidProperty, value); }
        #endregion

        /// <summary>
        /// Switches to the dispatcher if needed, rebuilds the title, sets the caption-to-value
        /// separator on every model in the table, and refreshes Description from the timeline
        /// description. Wide panels use ": " so caption and value share one line, while narrow
        /// panels put the value on a new line.
        /// </summary>
        protected virtual void UpdateInfoDisplay()
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateTitle();

                string separator = Wide ? ": " : "\n";

                foreach (var parameters in wheelModelLookup.Values)
                {
                    foreach (var p in parameters)
                    {
                        p.Separator = separator;
                    }
                }

                Description = TimelineDesc;
            }
            else
                Dispatcher.BeginInvoke((Action)(() => { UpdateInfoDisplay(); }));
        }

        /// <summary>
        /// In Connected view the title is "Connected Timeline", with " - " and the timeline
        /// description added only when Wide. Other views join the timeline description with the
        /// trigger suffix, for example a timeline description followed by " - Wait for Go*".
        /// </summary>
        private void UpdateTitle()
        {
            if (Dispatcher.CheckAccess())
            {
                if (WheelView == TimelineWheelViews.Connected)
                {
                    string title = $"Connected Timeline";
                    if (Wide)
                        title += $" - {TimelineDesc}";
                    Title = title;
                    return;
                }
                Title = $"{TimelineDesc}{ContextTriggerDesc}";
            }
            else
                Dispatcher.BeginInvoke((Action)(() => { UpdateTitle(); }));
        }
        /// <summary>
        /// In Connected view, returns the connected timeline's description or "No timeline
        /// connected". Otherwise a missing editor gives an empty string, and a missing context
        /// timeline or a null Info gives "No timeline selected".
        /// </summary>
        private string TimelineDesc
        {
            get
            {
                if (WheelView == TimelineWheelViews.Connected)
                {
                    if (ConnectedTimeline == null)
                        return "No timeline connected";
                    return ConnectedTimeline.Description;
                }
                if (Editor == null)
                    return String.Empty;
                TimelineHandle timeline = Editor.ContextTimeline;
                if (timeline == null)
                    return "No timeline selected";
                if (timeline.Info == null)
                    return "No timeline selected";
                return Editor.ContextTimeline.Description;
            }
        }
        /// <summary>
        /// Returns " - " plus the referenced handle's description for a playback trigger group or
        /// "Wait for Go" for a wait-for-go group, with "*" added when more than one trigger group
        /// is selected; other group types give just " - ". Without a context group, a selected
        /// cursor gives " - Cursor Control", and otherwise the result is empty.
        /// </summary>
        private string ContextTriggerDesc
        {
            get
            {
                if (Editor == null)
                    return String.Empty;
                var group = Editor.ContextTriggerGroup;
                if (group != null)
                {
                    string referenced = String.Empty;
                    switch (group.Info.TriggerGroupType)
                    {
                        case TimelineTriggerTypes.Playback:
                            referenced = group.Info.ReferencedHandle.GetDescription(true);
                            break;
                        case TimelineTriggerTypes.WaitForGo:
                            referenced = "Wait for Go";
                            break;
                    }
                    return $" - {referenced}{(Editor.SelectedTriggerGroups.Count > 1 ? "*" : String.Empty)}";
                }
                if (Editor.CursorSelected)
                {
                    return " - Cursor Control";
                }
                return String.Empty;
            }
        }
        /// <summary>
        /// For the three editing views, the chosen group goes in the middle and the other two
        /// rotate around it in the cycle StartLengthEnd, FadeInFadeOutLevel, RepeatsOffset, with
        /// the next group on top and the previous one below. For example, FadeInFadeOutLevel puts
        /// RepeatsOffset above and StartLengthEnd below. The single-purpose views show their group
        /// in the middle with blank rows around it.
        /// </summary>
        private void CreateWheelDisplay(TimelineWheelViews view)
        {
            switch (view)
            {
                case TimelineWheelViews.StartLengthEnd:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.FadeInFadeOutLevel];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.StartLengthEnd];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.RepeatsOffset];
                    break;
                case TimelineWheelViews.FadeInFadeOutLevel:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.RepeatsOffset];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.FadeInFadeOutLevel];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.StartLengthEnd];
                    break;
                case TimelineWheelViews.RepeatsOffset:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.StartLengthEnd];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.RepeatsOffset];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.FadeInFadeOutLevel];
                    break;
                case TimelineWheelViews.Position:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.Position];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    break;
                // Scoll and Zoom View
                case TimelineWheelViews.ScrollZoom:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.ScrollZoom];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    break;
                // Cursor view
                case TimelineWheelViews.CursorPosition:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.CursorPosition];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    break;
                // Timer view
                case TimelineWheelViews.CurrentTime:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.CurrentTime];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    break;
                // None blanks all three rows; Connected has no case here, so choosing it leaves
                // the rows as they were.
                case TimelineWheelViews.None:
                    TopWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    MiddleWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    BottomWheelRow = wheelModelLookup[TimelineWheelViews.None];
                    break;
            }
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the CLR-backed row and view properties; the dependency
        /// properties notify through WPF instead.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string information)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(information));
            }
        }
        #endregion

        /// <summary>
        /// After the base dispose, clearing ConnectedTimeline drops its TimerUpdated handler and
        /// the timer's info-client registration, and clearing Editor drops the selection handler.
        /// This stops either source from calling back into the control, though the Editor setter
        /// still runs UpdateInfoDisplay once on the way out.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ConnectedTimeline = null;
            Editor = null;
        }
    }
}
