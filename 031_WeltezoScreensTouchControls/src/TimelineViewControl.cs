/*
 * Turns mouse, wheel, two-finger pinch, routed commands and menu actions on a timeline into named
 * events fired through ContextExecutor, and keeps two scroll viewers in step with the selected
 * timeline's stored view state. Property changes arrive through OnPropertyChanged and
 * OnPropertiesChanged; setting TimelineHandle sets SelectedTimelineInfo, and SelectedInfoUpdated
 * turns the stored view width and offset into a pixels-per-minute scale and scroll positions. A
 * pointer gesture runs in a fixed order: PreviewMouseDown records the start state and captures the
 * mouse, PreviewMouseMove pans or drags the selected triggers, and PreviewMouseUp commits with
 * snapping and then resets every gesture field in its finally block. Most scrolling code needs
 * OnApplyTemplate to have found the PART_ scrollers first, and all UI work is marshalled onto the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using static Weltezo.Titan.Controllers.Handles.HandleController;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// The name given to both attributes is also the name passed to RegisterProvider and the prefix
	/// of every event name registered in RegisterInterfaces.
	/// </summary>
	[MenuProvider("TimelineViewControl")]
	[LayoutControl("TimelineViewControl")]
	public class TimelineViewControl : SkinableScreenControl
	{
		#region Menu Properties

		/// <summary>
		/// Read at mouse-up to skip snapping and in the wheel handler to switch the wheel to
		/// zooming, the same as Shift alone and Control alone.
		/// </summary>
		[MenuProperty("IsObvolinKeyDown", false)]
		private readonly MenuProperty<bool> isObvolinKeyDownProperty = new MenuProperty<bool>(false);

		/// <summary>
		/// Set by AddItemCommand. At mouse-up, a value other than None sends a plain click on a
		/// track into the create/copy branch instead of the selection branch. That branch fires an
		/// event only when InTriggerCreationMenu or InCopyMoveMode is also true.
		/// </summary>
		[MenuProperty("ItemToAdd", false)]
		private readonly MenuProperty<TimelineAddableItems> itemToAddProperty = new MenuProperty<TimelineAddableItems>(TimelineAddableItems.None);

		#endregion

		#region Static Commands

		/// <summary>
		/// Created once in the static constructor and bound to their handlers in the instance
		/// constructor.
		/// </summary>
		public static RoutedUICommand PauseOrResumeCommand;
		public static RoutedUICommand StopCommand;
		public static RoutedUICommand ResetCommand;
		public static RoutedUICommand PlayFromCursorCommand;
		public static RoutedUICommand MuteTrackCommand;
		public static RoutedUICommand SoloTrackCommand;
		public static RoutedUICommand LockTrackCommand;
		public static RoutedUICommand TrackReleaseCommand;
		public static RoutedUICommand TrackViewModeCommand;
		public static RoutedUICommand NextPlaybackCommand;
		public static RoutedUICommand PrevPlaybackCommand;
		public static RoutedUICommand CloseAddPaneCommand;
		public static RoutedUICommand AddItemCommand;
		public static RoutedUICommand SelectCommand;

		#endregion

		#region Fields

		/// <summary>
		/// RegisterInterfaces registers this provider and its event names. The Provider setter
		/// disposes it when it is replaced.
		/// </summary>
		protected ActionProvider actionProvider = new ActionProvider();

		private TimelineViewModel viewModel;
		private MenuManager menuManager;
		private TimelineEditor timelineEditor;
		private TimelineHandle timelineHandle;
		/// <summary>
		/// Changed only through OperationMode, whose setter also clears highlights.
		/// </summary>
		private HandleController.HandleOperations operationMode;

		/// <summary>
		/// Latches to true once the pointer has moved more than MaxSnapDistance from the press on
		/// either axis. It stays true until mouse-up, so a press that moves back still counts as a
		/// drag.
		/// </summary>
		private bool IsDragEvent = false;
		/// <summary>
		/// Set when a trigger drag starts auto-scroll, so mouse-up reports the changed view even
		/// though the gesture was not a pan.
		/// </summary>
		private bool ViewChangedDuringDrag = false;
		/// <summary>
		/// Press point in this control's coordinates. The auto-scroll tick shifts its X by each
		/// scroll step, so later differences still measure movement relative to the content.
		/// </summary>
		private Point MouseDownPoint = new Point();
		/// <summary>
		/// Press X that auto-scroll never shifts. The tick compares it with the current point to
		/// pick the scroll direction.
		/// </summary>
		private double MouseDownStartPointX = 0;
		private Point CurrentMouseDownPoint = new Point();
		private ScrollViewer SideBarScroller;
		private ScrollViewer TimelineScroller;
		/// <summary>
		/// Scroller offsets at the press. Panning adds the pointer delta to these, not to the
		/// current offset.
		/// </summary>
		private Point PanScrollStartOffset = new Point();
		/// <summary>
		/// True only when the press hit a trigger that was already selected and not collapsed. Only
		/// then do move and up actually move the selection.
		/// </summary>
		private bool MouseDownOnSelectedTrigger = false;
		private TimelineTriggerGroupViewModel MouseDownTarget;
		/// <summary>
		/// Zero means the press found no track. Mouse-up needs a nonzero id to create or copy a
		/// trigger.
		/// </summary>
		private int MouseDownTrackId = 0;

		/// <summary>
		/// Used twice, as the pixel distance a press must travel before it becomes a drag and as
		/// the pixel radius for snapping to other triggers.
		/// </summary>
		private const double MaxSnapDistance = 10; // Pixels

		/// <summary>
		/// Pixel extent of the selected triggers, filled at mouse-down and reset to these sentinels
		/// in the mouse-up finally block. Every drag offset is clamped so this extent stays within
		/// 0..MaxDuration.
		/// </summary>
		private double EarliestStartPoint = double.MaxValue;
		private double LatestEndPoint = double.MinValue;
		/// <summary>
		/// A System.Threading.Timer, so its callback runs on a pool thread. The single-argument
		/// constructor leaves it stopped until StartAutoScroll calls Change.
		/// </summary>
		private Timer autoScrollTimer;
		/// <summary>
		/// Auto-scroll period: 40 ticks a second while the dragged selection is outside the view.
		/// </summary>
		private TimeSpan autoScrollTimerTickTime = TimeSpan.FromMilliseconds(25);
		/// <summary>
		/// While true, mouse-move stops writing drag offsets and the timer tick sets them instead.
		/// </summary>
		private bool autoScrolling = false;
		/// <summary>
		/// Only cleared here, in the OperationMode setter, which removes its highlight.
		/// </summary>
		private TimelineTriggerGroupViewModel sourceModel;

		#endregion

		#region Constructors

		/// <summary>
		/// Each command is owned by this type. The style key override makes WPF look up the default
		/// style for this type, whose template must supply PART_SideBarScroller and
		/// PART_TimelineScroller.
		/// </summary>
		static TimelineViewControl()
		{
			PauseOrResumeCommand = new RoutedUICommand("Pause or Resume Command", "PauseOrResumeCommand", typeof(TimelineViewControl));
			StopCommand = new RoutedUICommand("Stop Command", "StopCommand", typeof(TimelineViewControl));
			ResetCommand = new RoutedUICommand("Reset Command", "ResetCommand", typeof(TimelineViewControl));
			PlayFromCursorCommand = new RoutedUICommand("Play From Cursor Command", "PlayFromCursorCommand", typeof(TimelineViewControl));
			MuteTrackCommand = new RoutedUICommand("Mute Track Command", "MuteTrackCommand", typeof(TimelineViewControl));
			SoloTrackCommand = new RoutedUICommand("Solo Track Command", "SoloTrackCommand", typeof(TimelineViewControl));
			LockTrackCommand = new RoutedUICommand("Lock Track Command", "LockTrackCommand", typeof(TimelineViewControl));
			TrackReleaseCommand = new RoutedUICommand("Track Release Command", "TrackReleaseCommand", typeof(TimelineViewControl));
			TrackViewModeCommand = new RoutedUICommand("Track ViewMode Command", "TrackViewModeCommand", typeof(TimelineViewControl));
			NextPlaybackCommand = new RoutedUICommand("Next Playback Command", "NextPlaybackCommand", typeof(TimelineViewControl));
			PrevPlaybackCommand = new RoutedUICommand("Prev Playback Command", "PrevPlaybackCommand", typeof(TimelineViewControl));
			CloseAddPaneCommand = new RoutedUICommand("Close Add Pane Command", "CloseAddPaneCommand", typeof(TimelineViewControl));
			AddItemCommand = new RoutedUICommand("Add Item Command", "AddItemCommand", typeof(TimelineViewControl));
			SelectCommand = new RoutedUICommand("Select Command", "SelectCommand", typeof(TimelineViewControl));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineViewControl), new FrameworkPropertyMetadata(typeof(TimelineViewControl)));
		}

		/// <summary>
		/// The view model is created first so it is also the DataContext before any binding runs.
		/// The auto-scroll timer exists from here on but does not tick until a drag starts it.
		/// </summary>
		public TimelineViewControl()
		{
			this.ViewModel = new TimelineViewModel();
			this.autoScrollTimer = new Timer(AutoScrollTimer_Tick);
			this.RegisterInterfaces();

			this.CommandBindings.Add(new CommandBinding(PauseOrResumeCommand, PauseOrResumeCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(StopCommand, StopCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(ResetCommand, ResetCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(PlayFromCursorCommand, PlayFromCursorCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(MuteTrackCommand, MuteTrackCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(SoloTrackCommand, SoloTrackCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(LockTrackCommand, LockTrackCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(TrackReleaseCommand, TrackReleaseCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(TrackViewModeCommand, TrackViewModeCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(NextPlaybackCommand, NextPlaybackCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(PrevPlaybackCommand, PrevPlaybackCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(CloseAddPaneCommand, CloseAddPaneCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(AddItemCommand, AddItemCommandCommandExecuted));
			this.CommandBindings.Add(new CommandBinding(SelectCommand, SelectCommandExecuted));
			// The standard Delete command removes both selected triggers and selected tracks.
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteCommandExecuted));
		}

		/// <summary>
		/// Events fired later in this control use these exact names, so a new event needs to be
		/// registered here as well.
		/// </summary>
		private void RegisterInterfaces()
		{
			Provider.RegisterProvider(this, "TimelineViewControl");

			Provider.TryRegisterEvent("TimelineViewControl.Timeline.Play");
			Provider.TryRegisterEvent("TimelineViewControl.Timeline.Pause");
			Provider.TryRegisterEvent("TimelineViewControl.Timeline.Stop");
			Provider.TryRegisterEvent("TimelineViewControl.Timeline.Reset");
			Provider.TryRegisterEvent("TimelineViewControl.Timeline.PlayFromCursor");
			Provider.TryRegisterEvent("TimelineViewControl.Timeline.ViewChanged");

			Provider.TryRegisterEvent("TimelineViewControl.Track.Create");
			Provider.TryRegisterEvent("TimelineViewControl.Track.Delete");
			Provider.TryRegisterEvent("TimelineViewControl.Track.Mute");
			Provider.TryRegisterEvent("TimelineViewControl.Track.Lock");
			Provider.TryRegisterEvent("TimelineViewControl.Track.Solo");
			Provider.TryRegisterEvent("TimelineViewControl.Track.Release");
			Provider.TryRegisterEvent("TimelineViewControl.Track.ViewMode");
			Provider.TryRegisterEvent("TimelineViewControl.Track.Seek");

			Provider.TryRegisterEvent("TimelineViewControl.Trigger.Add");
			Provider.TryRegisterEvent("TimelineViewControl.Trigger.Create");
			Provider.TryRegisterEvent("TimelineViewControl.Trigger.ApplyDragOffset");
			Provider.TryRegisterEvent("TimelineViewControl.Trigger.Select");
			Provider.TryRegisterEvent("TimelineViewControl.Trigger.ClearSelection");
			Provider.TryRegisterEvent("TimelineViewControl.Trigger.Delete");
			Provider.TryRegisterEvent("TimelineViewControl.Trigger.Copy");
		}

		#endregion

		#region Properties

		/// <summary>
		/// The setter disposes the previous provider before storing the new one, so setting null,
		/// as Dispose does, disposes the current provider.
		/// </summary>
		protected ActionProvider Provider
		{
			get { return this.actionProvider; }
			set
			{
				if (this.actionProvider != null)
				{
					this.actionProvider.Dispose();
				}
				this.actionProvider = value;
			}
		}

		/// <summary>
		/// The setter also sets DataContext, so template bindings always follow the current view
		/// model. Assigning the same instance again does nothing.
		/// </summary>
		public TimelineViewModel ViewModel
		{
			get { return this.viewModel; }
			set
			{
				if (this.viewModel != value)
				{
					this.viewModel = value;
					this.DataContext = value;
				}
			}
		}

		/// <summary>
		/// Off the UI thread, the call re-queues itself with BeginInvoke and returns before the
		/// change is applied. Each case casts NewValue directly, so a value of the wrong type
		/// throws InvalidCastException.
		/// </summary>
		protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
		{
			if (this.Dispatcher.CheckAccess())
			{
				base.OnPropertyChanged(e);
				switch (e.PropertyId)
				{
					case "TimelineWheelView":
						this.ViewModel.SetWheelView((TimelineWheelViews)e.NewValue);
						break;
					case "SelectedTimeline":
						// Setting TimelineHandle also sets SelectedTimelineInfo, which refills the
						// view.
						this.TimelineHandle = (TimelineHandle)e.NewValue;
						break;
					case "InTriggerCreationMenu":
						this.InTriggerCreationMenu = (bool)e.NewValue;
						break;
					case "HandleOperationMode":
						this.OperationMode = (HandleController.HandleOperations)e.NewValue;
						break;
				}
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(() => this.OnPropertyChanged(e)));
			}
		}

		/// <summary>
		/// Editor is read with 'as', so an entry of another type leaves the editor null and
		/// unsubscribes the old one. MenuManager and IconController are cast and throw on a wrong
		/// type.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			if (this.Dispatcher.CheckAccess())
			{
				if (this.Properties != null)
				{
					base.OnPropertiesChanged();

					if (this.Properties.ContainsKey("MenuManager"))
					{
						this.MenuManager = (MenuManager)this.Properties["MenuManager"].Value;
					}

					if (this.Properties.ContainsKey("Editor"))
					{
						this.TimelineEditor = this.Properties["Editor"].Value as TimelineEditor;
					}

					if (this.Properties.ContainsKey("IconController"))
					{
						this.ViewModel.IconController = (IconController)this.Properties["IconController"].Value;
					}
				}
			}
			else
			{
				// The off-thread case is queued asynchronously, like OnPropertyChanged.
				this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
			}
		}

		public MenuManager MenuManager
		{
			get { return this.menuManager; }
			set { this.menuManager = value; }
		}

		/// <summary>
		/// The setter moves the TimelineScrollUpdated subscription from the old editor to the new
		/// one. Those updates refresh the view without forcing a fill when the scale is unchanged.
		/// </summary>
		public TimelineEditor TimelineEditor
		{
			get { return this.timelineEditor; }
			private set
			{
				if (this.timelineEditor != value)
				{
					if (this.timelineEditor != null)
					{
						this.timelineEditor.TimelineScrollUpdated -= this.OnTimelineScrollUpdated;
					}
					this.timelineEditor = value;
					if (this.timelineEditor != null)
					{
						this.timelineEditor.TimelineScrollUpdated += this.OnTimelineScrollUpdated;
					}
				}
			}
		}

		private void OnTimelineScrollUpdated(object sender, EventArgs e)
		{
			this.SelectedInfoUpdated(false);
		}

		/// <summary>
		/// A null handle clears SelectedTimelineInfo, which clears every track and trigger model.
		/// </summary>
		public TimelineHandle TimelineHandle
		{
			get { return this.timelineHandle; }
			set
			{
				if (value != this.timelineHandle)
				{
					this.timelineHandle = value;
					if (this.timelineHandle != null)
					{
						this.SelectedTimelineInfo = this.timelineHandle.Info;
					}
					else
					{
						this.SelectedTimelineInfo = null;
					}

				}

			}
		}

		/// <summary>
		/// The value is stored on the view model, not on this control. Any change moves the Updated
		/// subscription and forces a full refresh, so setting null clears all track and trigger
		/// models.
		/// </summary>
		public TimelineStateInfo SelectedTimelineInfo
		{
			get { return this.ViewModel.TimelineInfo; }
			set
			{
				if (this.ViewModel.TimelineInfo != value)
				{
					if (this.ViewModel.TimelineInfo != null)
					{
						this.ViewModel.TimelineInfo.Updated -= this.OnSelectedInfoUpdated;
					}

					this.ViewModel.TimelineInfo = value;

					if (this.ViewModel.TimelineInfo != null)
					{
						this.ViewModel.TimelineInfo.Updated += this.OnSelectedInfoUpdated;
					}

					this.SelectedInfoUpdated(true);
				}
			}
		}

		private void OnSelectedInfoUpdated(object sender, EventArgs e)
		{
			this.SelectedInfoUpdated(true);
		}

		/// <summary>
		/// Rebuilds the view from the stored state in minutes. For example, a scroller 1200 px wide
		/// showing 30 minutes gives a scale of 40 px/min, and a 5 minute offset then scrolls to 200
		/// px. Before the template is applied nothing happens; the first width change of the
		/// scroller runs this again. The off-thread call uses Invoke and blocks until it finishes.
		/// </summary>
		private void SelectedInfoUpdated(bool forceFill)
		{
			if (this.Dispatcher.CheckAccess())
			{
				if (this.SelectedTimelineInfo != null)
				{
					if (this.TimelineScroller != null)
					{
						var viewWidthMinutes = SelectedTimelineInfo.ViewWidth.TotalMinutes;
						var viewTimeOffsetMinutes = SelectedTimelineInfo.ViewTimeOffset.TotalMinutes;
						var viewVerticalOffset = SelectedTimelineInfo.ViewVerticalOffset;
						bool _viewStateChanged = false;

						//	If timeline view state not initialised, or is out of bounds, then set view to match, and notify controller:
						if (viewWidthMinutes <= 0)
						{
							viewWidthMinutes = SelectedTimelineInfo.Duration.TotalMinutes;
							viewTimeOffsetMinutes = SelectedTimelineInfo.StartTime.TotalMinutes;
							viewVerticalOffset = 0;
							_viewStateChanged = true;
						}
						else if (viewWidthMinutes > TimelineViewModel.MaximumMinutes)
						{
							viewWidthMinutes = TimelineViewModel.MaximumMinutes;
							_viewStateChanged = true;
						}

						// The corrected values go back to the controller, so its stored view state
						// matches what is displayed.
						if (_viewStateChanged)
						{
							this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.ViewChanged",
								new ActionParameter("viewTimeOffset", TimeSpan.FromMinutes(viewTimeOffsetMinutes)),
								new ActionParameter("viewVerticalOffset", viewVerticalOffset),
								new ActionParameter("viewWidth", TimeSpan.FromMinutes(viewWidthMinutes)));
						}

						double newScale = this.TimelineScroller.ActualWidth / viewWidthMinutes;

						// MinuteToPixelScale is read through the type, so it is shared by every
						// instance. A scale change always refills; an unchanged scale refills only
						// when forceFill is set.
						if (TimelineViewModel.MinuteToPixelScale != newScale)
						{

							this.ViewModel.SetScale(newScale, false);
							this.ViewModel.Fill();
						}
						else if (forceFill)
						{
							this.ViewModel.Fill();
						}

						double viewOffset = viewTimeOffsetMinutes * TimelineViewModel.MinuteToPixelScale;
						// Queued on the dispatcher, so the scroll runs after this call returns,
						// using the offset computed at the new scale.
						this.Dispatcher.BeginInvoke(new Action(() =>
						{
							this.ScrollToHorizontalOffset(viewOffset);
							this.ScrollToVerticalOffset(viewVerticalOffset);

						}));
					}

				}
				else
				{
					this.ViewModel.ClearAllTrackAndTriggerModels();
				}
			}
			else
			{
				this.Dispatcher.Invoke(new Action(() => this.SelectedInfoUpdated(forceFill)));
			}
		}


		public bool IsObvolinKeyDown
		{
			get { return isObvolinKeyDownProperty.Value; }
			set { isObvolinKeyDownProperty.Value = value; }
		}

		public HandleController.HandleOperations OperationMode
		{
			get
			{
				return operationMode;
			}

			set
			{
				
				if(this.operationMode != value)
				{
					this.operationMode = value;

					// Returning to none clears the highlights left by the previous mode. Any mode
					// change also removes the highlight from sourceModel.
					if(this.operationMode == HandleOperations.none)
					{
						this.ViewModel.ClearTrackHighlights(false, true);
					}

					if (this.sourceModel != null)
					{
						this.sourceModel.IsHighlighted = false;
						this.sourceModel = null;

					}
				}
			}
		}



		/// <summary>
		/// Copy, move and paste all count. At mouse-up this sends a click on empty track space to
		/// Trigger.Copy.
		/// </summary>
		private bool InCopyMoveMode
		{
			get { return this.OperationMode == HandleOperations.copy || this.OperationMode == HandleOperations.move || this.OperationMode == HandleOperations.paste; }
		}

		/// <summary>
		/// Turns track selection into a two-tap delete in SelectCommandExecuted.
		/// </summary>
		private bool InDeleteMode
		{
			get { return this.OperationMode == HandleOperations.delete; }
		}

		public TimelineAddableItems ItemToAdd
		{
			get { return itemToAddProperty.Value; }
			set { itemToAddProperty.Value = value; }
		}

		/// <summary>
		/// Stored on the view model so the template can bind to it.
		/// </summary>
		private bool InTriggerCreationMenu
		{
			get { return this.ViewModel.InTriggerCreationMenu; }
			set { this.ViewModel.InTriggerCreationMenu = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// If a part is missing or of another type, the exception is logged and
		/// base.OnApplyTemplate is not reached. The SizeChanged subscription is what gives the
		/// first real width to SelectedInfoUpdated.
		/// </summary>
		public override void OnApplyTemplate()
		{
			try
			{
					this.SideBarScroller = (ScrollViewer)Template.FindName("PART_SideBarScroller", this);
					this.TimelineScroller = (ScrollViewer)Template.FindName("PART_TimelineScroller", this);
					TimelineScroller.SizeChanged += OnTimelineScrollerSizeChanged;

					base.OnApplyTemplate();
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		/// <summary>
		/// The scale depends on ActualWidth, which is zero before the first layout. This refreshes
		/// once with the first real width and then unsubscribes, so later resizes do not rescale
		/// the view.
		/// </summary>
		private void OnTimelineScrollerSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged)
			{
				//	Only handle this once, otherwise causes spurious problems
				TimelineScroller.SizeChanged -= OnTimelineScrollerSizeChanged;

				if (this.SelectedTimelineInfo != null)
				{
					this.SelectedInfoUpdated(true);
				}
			}
		}

		private void ScrollToHorizontalOffset(double offset)
		{
			TimelineScroller.ScrollToHorizontalOffset(offset);
		}

		/// <summary>
		/// The side bar gets the same offset so track headers stay level with their rows.
		/// </summary>
		private void ScrollToVerticalOffset(double offset)
		{
			TimelineScroller.ScrollToVerticalOffset(offset);
			SideBarScroller.ScrollToVerticalOffset(offset);
		}

		/// <summary>
		/// Clamps the scale from below so the view never spans more than MaximumMinutes. For
		/// example, a 1200 px scroller with a 600 minute maximum cannot go below 2 px/min.
		/// </summary>
		private void SetScale(double scale, bool syncTracks = true)
		{
			if (scale < TimelineScroller.ActualWidth / TimelineViewModel.MaximumMinutes)
			{
				scale = (TimelineScroller.ActualWidth / TimelineViewModel.MaximumMinutes);
			}

			if (scale != TimelineViewModel.MinuteToPixelScale)
			{
				this.ViewModel.SetScale(scale, syncTracks);
			}
		}

		/// <summary>
		/// Keeps the time at the left edge of the view fixed while zooming. For example, an offset
		/// of 400 px at 40 px/min is 10 minutes; a factor of 1.05 gives 42 px/min and the view
		/// scrolls to 420 px. The same clamp as SetScale applies, and ViewChanged reports the new
		/// visible width.
		/// </summary>
		private void MultiplyScale(double factor)
		{
			double centerTime = TimelineScroller.HorizontalOffset / TimelineViewModel.MinuteToPixelScale;
			double newScale = Math.Max(TimelineViewModel.MinuteToPixelScale * factor, TimelineScroller.ActualWidth / TimelineViewModel.MaximumMinutes);

			if (newScale != TimelineViewModel.MinuteToPixelScale)
			{

				this.ViewModel.SetScale(newScale);
				this.ScrollToHorizontalOffset(centerTime * TimelineViewModel.MinuteToPixelScale);

				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.ViewChanged",
					new ActionParameter("viewTimeOffset", TimeSpan.FromMinutes(centerTime)),
					new ActionParameter("viewVerticalOffset", TimelineScroller.VerticalOffset),
					new ActionParameter("viewWidth", TimeSpan.FromMinutes(TimelineScroller.ActualWidth / TimelineViewModel.MinuteToPixelScale)));
			}
		}

		/// <summary>
		/// Starts a gesture only when none is active and the pointer is over the timeline scroller.
		/// A press on the scroller itself or on a Border starts a pan. A press whose source has a
		/// trigger view model as DataContext starts a trigger gesture. base is always called.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (this.ViewModel.MouseDown == TimelineSelectedItem.None)
			{
				if (this.TimelineScroller.IsMouseOver)
				{
					this.ViewModel.ClearTrackHighlights(true, true);
					this.MouseDownPoint = e.GetPosition(this);
					MouseDownStartPointX = MouseDownPoint.X;
					// Borders count as background, so a press on track row chrome pans and can
					// also record the row's track for later creation.
					if (this.TimelineScroller.IsMouseDirectlyOver || e.OriginalSource is Border)
					{
						this.PanScrollStartOffset.X = this.TimelineScroller.HorizontalOffset;
						this.PanScrollStartOffset.Y = this.TimelineScroller.VerticalOffset;
						this.ViewModel.MouseDown = TimelineSelectedItem.Timeline;
						var sender = e.OriginalSource as FrameworkElement;
						if (sender != null)
						{
							var target = sender.DataContext as TimelineTrackViewModel;
							if(target != null)
							{
								this.MouseDownTrackId = target.TrackInfo.TitanId;
							}
						}

					}
					else
					{
						var sender = e.OriginalSource as FrameworkElement;
						if (sender != null)
						{
							this.MouseDownTarget = sender.DataContext as TimelineTriggerGroupViewModel;
							if (this.MouseDownTarget != null)
							{
								this.ViewModel.MouseDown = TimelineSelectedItem.Trigger;
								this.MouseDownTrackId = this.MouseDownTarget.TrackId;
								if(this.MouseDownTarget.ViewMode != TimelineTrackViewMode.Collapsed && this.MouseDownTarget.IsSelected)
								{

									// Computes the pixel extent of the whole selection. Playback
									// triggers contribute their end, other triggers only their
									// start. For example, a point trigger at 100 and a playback
									// from 150 to 300 give an extent of 100..300.
									List<TimelineTriggerGroupViewModel> selectedTriggers = this.ViewModel.GetSelectedTriggerModels().ToList();
									foreach(TimelineTriggerGroupViewModel model in selectedTriggers)
									{
										double startPos = model.Position;
										if(startPos < EarliestStartPoint)
										{
											EarliestStartPoint = startPos;
										}
										if(model.TriggerGroupInfo.TriggerGroupType == TimelineTriggerTypes.Playback)
										{
											double endPos = ((TimelinePlaybackTriggerGroupViewModel)model).EndPos;
											if(endPos > LatestEndPoint)
											{
												LatestEndPoint = endPos;
											}
										}
										else
										{
											if(startPos > LatestEndPoint)
											{
												LatestEndPoint = startPos;
											}
										}
									}
									this.MouseDownOnSelectedTrigger = true;
								}

							}
						}
					}

					// Capture is taken on any press over the scroller, so move and up arrive here
					// even outside the control. Mouse-up releases it.
					this.CaptureMouse();
				}
			}

			base.OnPreviewMouseDown(e);
		}

		/// <summary>
		/// xDif and yDif both equal press minus current, so they are negative when the pointer
		/// moves right or down. For example, a press at X 100 and a current X of 130 give xDif -30.
		/// Panning adds them to the start offsets, so the content follows the pointer.
		/// </summary>
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			if (this.IsMouseCaptureWithin && this.ViewModel.MouseDown != TimelineSelectedItem.None)
			{
				this.CurrentMouseDownPoint = e.GetPosition(this);
				double xDif = CurrentMouseDownPoint.X > MouseDownPoint.X ? -(CurrentMouseDownPoint.X - MouseDownPoint.X) : (MouseDownPoint.X - CurrentMouseDownPoint.X);
				double yDif = CurrentMouseDownPoint.Y > MouseDownPoint.Y ? -(CurrentMouseDownPoint.Y - MouseDownPoint.Y) : (MouseDownPoint.Y - CurrentMouseDownPoint.Y);

				if (this.IsDragEvent ||
					xDif > TimelineViewControl.MaxSnapDistance ||
					-xDif > TimelineViewControl.MaxSnapDistance ||
					yDif > TimelineViewControl.MaxSnapDistance ||
					-yDif > TimelineViewControl.MaxSnapDistance)
				{
					this.IsDragEvent = true;

					switch (this.ViewModel.MouseDown)
					{
						case TimelineSelectedItem.Timeline:
							{
								this.ScrollToHorizontalOffset(this.PanScrollStartOffset.X + xDif);
								this.ScrollToVerticalOffset(this.PanScrollStartOffset.Y + yDif);
								break;
							}
						case TimelineSelectedItem.Trigger:
							{
								// offset is the rightward pixel movement, clamped to the timeline.
								// For example, with EarliestStartPoint 100, moving 150 px left
								// gives -150, which is clamped to -100.
								if (MouseDownOnSelectedTrigger && !autoScrolling)
								{
									double offset = -xDif;
									if (EarliestStartPoint + offset < 0)
									{
										offset = -EarliestStartPoint;
									}
									if(LatestEndPoint + offset > this.ViewModel.MaxDuration)
									{
										offset = this.ViewModel.MaxDuration - LatestEndPoint;
									}

									// Once the moved selection leaves the visible range, the timer
									// takes over. While autoScrolling is true, this branch no
									// longer writes offsets.
									if (LatestEndPoint + offset > this.TimelineScroller.HorizontalOffset + this.TimelineScroller.ActualWidth ||
										EarliestStartPoint + offset < this.TimelineScroller.HorizontalOffset)
									{
										this.ViewChangedDuringDrag = true;
										this.StartAutoScroll();
									}

									this.SetSelectedTriggerDragOffset(offset);
								}
							}

							break;
						// The cursor time comes from the view model's cursor pixel position
						// divided by the scale, not from the pointer.
						case TimelineSelectedItem.Cursor:
							{
								this.TimelineEditor.CursorSelected = true;
								this.TimelineEditor.SetCursorPosition(TimeSpan.FromMinutes(this.ViewModel.CursorPosition / TimelineViewModel.MinuteToPixelScale), false, true);

								break;
							}

					}
				}
			}
		}

		/// <summary>
		/// Both due time and period are the tick time, so the first tick comes after 25 ms.
		/// </summary>
		private void StartAutoScroll()
		{
			this.autoScrolling = true;
			this.autoScrollTimer.Change(this.autoScrollTimerTickTime, this.autoScrollTimerTickTime);
		}

		/// <summary>
		/// Change(-1, -1) disables the timer. Mouse-up always calls this.
		/// </summary>
		private void StopAutoScroll()
		{
			this.autoScrollTimer.Change(-1, -1);
			this.autoScrolling = false;
		}

		/// <summary>
		/// Runs on a pool thread and does its work through InvokeAsync. Here xDif is current minus
		/// press, so it is positive to the right. Each tick scrolls by one fiftieth of the view
		/// width, for example 24 px for 1200 px. MouseDownPoint.X is shifted by the same amount, so
		/// the selection keeps moving with the view while the pointer stays still.
		/// </summary>
		private void AutoScrollTimer_Tick(object state)
		{
			this.Dispatcher.InvokeAsync(new Action(() =>
			{
				double xDif = CurrentMouseDownPoint.X - MouseDownPoint.X;

				// scrollRight is true when the pointer is left of where the press began, and in
				// that case the view scrolls toward lower offsets.
				bool scrollRight = CurrentMouseDownPoint.X - MouseDownStartPointX < 0;
				if(EarliestStartPoint + xDif < 0)
				{
					xDif = -EarliestStartPoint;
				}
				if(LatestEndPoint + xDif > this.ViewModel.MaxDuration)
				{
					xDif = this.ViewModel.MaxDuration - LatestEndPoint;
				}
				double scrollAmount = this.TimelineScroller.ActualWidth / 50;

				if (scrollRight)
				{
					if (EarliestStartPoint + xDif < this.TimelineScroller.HorizontalOffset)
					{
						this.ScrollToHorizontalOffset(this.TimelineScroller.HorizontalOffset - (scrollAmount));
						this.MouseDownPoint.X += scrollAmount;
						xDif -= scrollAmount;
					}
					else if (LatestEndPoint + xDif <= this.TimelineScroller.HorizontalOffset + this.TimelineScroller.ActualWidth)
					{
						// Scrolling stops once the whole moved selection fits in the view again.
						this.StopAutoScroll();
					}
				}
				else
				{
					if (LatestEndPoint + xDif > this.TimelineScroller.HorizontalOffset + this.TimelineScroller.ActualWidth)
					{
						this.ScrollToHorizontalOffset(this.TimelineScroller.HorizontalOffset + (scrollAmount));
						this.MouseDownPoint.X -= scrollAmount;
						xDif += scrollAmount;
					}
					else if (EarliestStartPoint + xDif >= this.TimelineScroller.HorizontalOffset)
					{
						this.StopAutoScroll();
					}
				}

				this.SetSelectedTriggerDragOffset(xDif);



			}));
		}

		/// <summary>
		/// Sets the same pixel offset on every selected trigger model. The models keep it until
		/// ApplyDragOffset commits it at mouse-up.
		/// </summary>
		private void SetSelectedTriggerDragOffset(double offset)
		{
			List<TimelineTriggerGroupViewModel> selectedModels = this.ViewModel.GetSelectedTriggerModels().ToList();
			foreach (TimelineTriggerGroupViewModel model in selectedModels)
			{
				model.DragOffset = offset;
			}
		}

		/// <summary>
		/// A drag commits a trigger move or reports a pan. A click either creates or copies a
		/// trigger, or selects, or clears the selection. The finally block resets every gesture
		/// field, stops auto-scroll and releases capture even if an event call throws; base runs
		/// afterwards.
		/// </summary>
		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			try
			{
				if (this.IsDragEvent)
				{

					if (MouseDownOnSelectedTrigger)
					{
						Point mouseUpPoint = e.GetPosition(this);
						// Final rightward movement, clamped the same way as during the move.
						double xDif = mouseUpPoint.X - MouseDownPoint.X;
						if (EarliestStartPoint + xDif < 0)
						{
							xDif = -EarliestStartPoint;
						}
						if(LatestEndPoint + xDif > this.ViewModel.MaxDuration)
						{
							xDif = this.ViewModel.MaxDuration - LatestEndPoint;
						}
						// Scrolls just enough to keep the dropped selection in view: its end at
						// the right edge for a rightward move, its start at the left edge
						// otherwise.
						if (xDif > 0)
						{
							if (LatestEndPoint + xDif > this.TimelineScroller.HorizontalOffset + this.TimelineScroller.ActualWidth)
							{
								this.ScrollToHorizontalOffset(LatestEndPoint + xDif - this.TimelineScroller.ActualWidth);
							}
						}
						else
						{
							if (EarliestStartPoint + xDif < this.TimelineScroller.HorizontalOffset)
							{
								this.ScrollToHorizontalOffset(EarliestStartPoint + xDif);
							}
						}

						// Snapping is skipped only when Shift alone is held or the Obvolin key is
						// down. Shift combined with other modifiers still snaps.
						if(System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift && !this.IsObvolinKeyDown)
						{
							//	Adjust to snap:
							double compareDist = EarliestStartPoint + xDif;
							// compareDist and compareDist2 are the new start and end of the
							// selection. Only unselected triggers are candidates, and the nearest
							// point within MaxSnapDistance wins. Because the test is strict, an
							// equally near point found later does not replace it.
							double compareDist2 = LatestEndPoint + xDif;
							double newCompareDist = 0;
							double minDifference = double.MaxValue;
							bool snapStart = true;	//When false, snapping is instead to the end of the trigger
							foreach (TimelineTriggerGroupViewModel triggerModel in this.ViewModel.GetAllTriggerModels().Where(m => !m.IsSelected))
							{
								//	Test against start of model:
								double modelPos = triggerModel.Position;
								double sDif = Math.Abs(compareDist - modelPos);

								if (sDif < MaxSnapDistance && sDif < minDifference)
								{
									newCompareDist = modelPos;
									minDifference = sDif;
									snapStart = true;
								}
								
								//	Test against end of model, (if nearest point closest to end):
								if (compareDist > (compareDist2 - modelPos))
								{
									sDif = Math.Abs(compareDist2 - modelPos);

									if (sDif < MaxSnapDistance && sDif < minDifference)
									{
										newCompareDist = modelPos;
										minDifference = sDif;
										snapStart = false;
									}
								}
								
								//	If trigger is playback, also test against end position:
								if (triggerModel.TriggerGroupInfo.TriggerGroupType == TimelineTriggerTypes.Playback)
								{
									TimelinePlaybackTriggerGroupViewModel playbackModel = (TimelinePlaybackTriggerGroupViewModel)triggerModel;

									//	Test against trigger start to model end:
									modelPos = playbackModel.EndPos;
									sDif = Math.Abs(compareDist - modelPos);

									if (sDif < MaxSnapDistance && sDif < minDifference)
									{
										newCompareDist = modelPos;
										minDifference = sDif;
										snapStart = true;
									}

									//	Test against trigger end to model end:
									if (compareDist + (compareDist2 - playbackModel.EndPos) > 0)
									{
										sDif = Math.Abs(compareDist2 - modelPos);

										if (sDif < MaxSnapDistance && sDif < minDifference)
										{
											newCompareDist = modelPos;
											minDifference = sDif;
											snapStart = false;
										}
									}
								}
							}

							// Moves the chosen edge exactly onto the snap point. For example,
							// EarliestStartPoint 100, a new start of 205 and another trigger at
							// 200 give a distance of 5, so xDif becomes 100.
							if (minDifference < MaxSnapDistance)
							{
								//	just set destination to snap position
								xDif = (newCompareDist - (snapStart ? EarliestStartPoint : LatestEndPoint));
							}
						}
						// Converts pixels to time, for example 100 px at 40 px/min is 2.5 minutes.
						TimeSpan dragOffset = TimeSpan.FromMinutes(xDif / TimelineViewModel.MinuteToPixelScale);
						

						// The local models commit their drag offset, and the controller gets the
						// same offset as time. keepInView is false because this method already
						// scrolled the view.
						foreach (TimelineTriggerGroupViewModel model in this.ViewModel.GetSelectedTriggerModels())
						{
							model.ApplyDragOffset();
						}

						this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.ApplyDragOffset",
							new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
							new ActionParameter("offset", dragOffset),
							new ActionParameter("keepInView", false));
					}

					// A pan, or a drag that auto-scrolled, reports the final view back to the
					// controller.
					if (this.ViewModel.MouseDown == TimelineSelectedItem.Timeline || this.ViewChangedDuringDrag)
					{
						this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.ViewChanged",
							new ActionParameter("viewTimeOffset", TimeSpan.FromMinutes(TimelineScroller.HorizontalOffset / TimelineViewModel.MinuteToPixelScale)),
							new ActionParameter("viewVerticalOffset", TimelineScroller.VerticalOffset),
							new ActionParameter("viewWidth", TimeSpan.FromMinutes(TimelineScroller.ActualWidth / TimelineViewModel.MinuteToPixelScale)));

					}
				}
				else
				{
					// A click that does not end directly on the scroller background goes to
					// creation or copy in these modes. In copy/move mode this applies only when
					// the press did not hit a trigger.
					if (this.TimelineScroller.IsMouseDirectlyOver == false && (this.InTriggerCreationMenu || this.ItemToAdd != TimelineAddableItems.None || (this.InCopyMoveMode && this.MouseDownTarget == null)))
					{
						if (this.MouseDownTrackId != 0)
						{

							// Maps the press point from this control to the scroller via screen
							// coordinates and adds the scroll offset to get a content pixel. For
							// example, 300 px into the scroller at offset 800 gives 1100.
							Point realPosition = this.TimelineScroller.PointFromScreen(PointToScreen(this.MouseDownPoint));
							double valueAtMouseUp = this.TimelineScroller.HorizontalOffset + realPosition.X;
							
							if(System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift && !this.IsObvolinKeyDown)
							{
								//	Adjust to snap:
								double newCompareDist = 0;
								double minDifference = double.MaxValue;
								//	Playback triggers are the only ones to have an end to test against: 
								foreach (TimelinePlaybackTriggerGroupViewModel triggerModel in this.ViewModel.GetAllTriggerModels().Where(m => m.TriggerGroupInfo.TriggerGroupType == TimelineTriggerTypes.Playback).Cast<TimelinePlaybackTriggerGroupViewModel>())
								{
									//	Test against start of model:
									double dist = Math.Abs(valueAtMouseUp - triggerModel.Position);

									if (dist < MaxSnapDistance && dist < minDifference)
									{
										newCompareDist = triggerModel.Position;
										minDifference = dist;
									}
									
									//	Test against end of model:
									dist = Math.Abs(valueAtMouseUp - triggerModel.EndPos);

									if (dist < MaxSnapDistance && dist < minDifference)
									{
										newCompareDist = triggerModel.EndPos;
										minDifference = dist;
									}
								}

								if (minDifference <= MaxSnapDistance)
								{
									valueAtMouseUp = newCompareDist;
								}
							}
							// Same pixel-to-minute conversion as the drag commit.
							TimeSpan timeAtMouseUp = TimeSpan.FromMinutes(valueAtMouseUp / TimelineViewModel.MinuteToPixelScale);

							
							//	Determine kind of trigger to create:
							if (this.InTriggerCreationMenu)
							{
								this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.Create",
									new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
									new ActionParameter("trackId", this.MouseDownTrackId),
									new ActionParameter("time", timeAtMouseUp));
							}
							else if (this.InCopyMoveMode)
							{
								this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.Copy",
									new ActionParameter("targetTimelineId", this.SelectedTimelineInfo.TitanId),
									new ActionParameter("targetTrackId", this.MouseDownTrackId),
									new ActionParameter("targetTime", timeAtMouseUp));
							}
						}
					}
					else
					{
						// The kind of gesture recorded at mouse-down decides what a plain click
						// does.
						switch (this.ViewModel.MouseDown)
						{
							case TimelineSelectedItem.Trigger:
								{
									this.SelectTriggerFromMouseUp(this.MouseDownTarget);
									break;
								}
							case TimelineSelectedItem.Cursor:
								{
									TimelineEditor.CursorSelected = true;
									break;
								}
							case TimelineSelectedItem.Timeline:
								{
									this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.ClearSelection");
									break;
								}
						}

					}
				}
			}
			finally
			{
				this.IsDragEvent = false;
				this.StopAutoScroll();
				this.ViewChangedDuringDrag = false;
				this.ViewModel.MouseDown = TimelineSelectedItem.None;
				this.MouseDownOnSelectedTrigger = false;
				this.MouseDownTarget = null;
				this.MouseDownTrackId = 0;
				this.EarliestStartPoint = double.MaxValue;
				this.LatestEndPoint = double.MinValue;

				this.ReleaseMouseCapture();
			}

			base.OnPreviewMouseUp(e);
		}

		/// <summary>
		/// The wheel is ignored during a mouse gesture but is always marked handled, so the inner
		/// ScrollViewer never scrolls on its own.
		/// </summary>
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			if (!this.IsMouseCaptured)
			{
				var modifiers = System.Windows.Input.Keyboard.Modifiers;
				// Control alone or the Obvolin key zooms, Shift alone scrolls vertically, and anything
				// else scrolls horizontally by the wheel delta in pixels.
				if (modifiers == ModifierKeys.Control || this.IsObvolinKeyDown)
				{
					// The factors undo each other, for example 40 × 1.05 = 42 and 42 × 0.95238… =
					// 40.
					double zoomFactor = e.Delta > 0 ? 1.05 : 0.9523809523809523; //	Performing 1.05 zoom multiplication twice (one zoom out, one zoom in) will return a slightly larger scale than intended, so calculated opposite zoom this way to rectify that issue
					this.MultiplyScale(zoomFactor);
				}
				else if (modifiers == ModifierKeys.Shift)
				{
					// A positive delta, wheel away from the user, moves up by that many pixels,
					// stopping at zero.
					var viewY = this.TimelineScroller.VerticalOffset - e.Delta;
					if (viewY < 0)
					{
						viewY = 0;
					}

					this.ScrollToVerticalOffset(viewY);

					this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.ViewChanged",
									new ActionParameter("viewTimeOffset", TimeSpan.FromMinutes(TimelineScroller.HorizontalOffset / TimelineViewModel.MinuteToPixelScale)),
									new ActionParameter("viewVerticalOffset", viewY),
									new ActionParameter("viewWidth", TimeSpan.FromMinutes(TimelineScroller.ActualWidth / TimelineViewModel.MinuteToPixelScale)));
				}
				else
				{
					var viewX = this.TimelineScroller.HorizontalOffset - e.Delta;
					if (viewX < 0)
					{
						viewX = 0;
					}

					this.ScrollToHorizontalOffset(viewX);
					this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.ViewChanged",
								new ActionParameter("viewTimeOffset", TimeSpan.FromMinutes(viewX / TimelineViewModel.MinuteToPixelScale)),
								new ActionParameter("viewVerticalOffset", TimelineScroller.VerticalOffset),
								new ActionParameter("viewWidth", TimeSpan.FromMinutes(TimelineScroller.ActualWidth / TimelineViewModel.MinuteToPixelScale)));
				}
			}
			e.Handled = true;

			base.OnPreviewMouseWheel(e);
		}

		/// <summary>
		/// Triggers in Collapsed view mode are also skipped, matching the drag check in
		/// OnPreviewMouseDown.
		/// </summary>
		private void SelectTriggerFromMouseUp(TimelineTriggerGroupViewModel model)
		{
			if (model != null && model.ViewMode != TimelineTrackViewMode.Collapsed && !this.ViewModel.TrackModelLookup[model.TrackId].Locked)
			{
				// An OnButtonDown then OnButtonUp input pair acts as one press of TimelineSelect on the trigger's
				// handle. Triggers that are locked, or on a locked track, are ignored.
				this.MenuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, "TimelineSelect", model.TriggerGroupHandle.Group, model.TriggerGroupHandle.Index, new ActionParameter[]{new ActionParameter("timeStamp", DateTime.Now)});
				this.MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, "TimelineSelect", model.TriggerGroupHandle.Group, model.TriggerGroupHandle.Index, new ActionParameter[]{new ActionParameter("timeStamp", DateTime.Now)});
			}
		}

		/// <summary>
		/// Only scaling is enabled, so touch manipulation here is used for pinch zoom alone.
		/// </summary>
		protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
		{
			e.Mode = ManipulationModes.Scale;
		}

		protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
		{
			// Two or more contacts zoom by the horizontal scale delta. A single contact cancels
			// the manipulation so that touch falls back to the mouse handlers.
			if (e.Manipulators.Skip(1).Any())
			{
				this.MultiplyScale(e.DeltaManipulation.Scale.X);
			}
			else
			{
				e.Cancel();
			}
		}

		#endregion

		#region Command Handlers

		/// <summary>
		/// This and the other timeline and track command handlers read
		/// SelectedTimelineInfo.TitanId, so they need a timeline to be selected.
		/// </summary>
		private void PauseOrResumeCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.ViewModel.Playing)
			{
				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.Pause",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId));
			}
			else
			{
				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.Play",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId));
			}

		}

		private void StopCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.Stop",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId));
		}

		private void ResetCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.Reset",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId));
		}

		private void PlayFromCursorCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.PlayFromCursor",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId));
		}

		/// <summary>
		/// The command parameter must be a TimelineTrackViewModel; the cast throws otherwise.
		/// </summary>
		private void MuteTrackCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			TimelineTrackViewModel trackModel = (TimelineTrackViewModel)e.Parameter;
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Mute",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
				new ActionParameter("trackId", trackModel.TrackInfo.TitanId));
		}

		private void SoloTrackCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			TimelineTrackViewModel trackModel = (TimelineTrackViewModel)e.Parameter;
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Solo",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
				new ActionParameter("trackId", trackModel.TrackInfo.TitanId));
		}

		private void LockTrackCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			TimelineTrackViewModel trackModel = (TimelineTrackViewModel)e.Parameter;
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Lock",
				new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
				new ActionParameter("trackId", trackModel.TrackInfo.TitanId));

			// A locked track is also removed from the local selection, since SelectCommandExecuted
			// ignores locked tracks.
			if (trackModel.Selected)
			{
				this.ViewModel.SelectedTracks.Remove(trackModel.TrackInfo.TitanId);
				trackModel.Selected = false;
			}
		}

		private void TrackReleaseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
		}

		private void TrackViewModeCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			TimelineTrackViewModel trackModel = (TimelineTrackViewModel)e.Parameter;
			// Each tap cycles Full → Compact → Collapsed → Full. Both the track info and
			// the view model are set, then the triggers are resynchronised to the new mode.
			switch (trackModel.ViewMode)
			{
				case TimelineTrackViewMode.Collapsed:
					trackModel.TrackInfo.ViewMode = TimelineTrackViewMode.Full;
					trackModel.ViewMode = TimelineTrackViewMode.Full;
					break;
				case TimelineTrackViewMode.Compact:
					trackModel.TrackInfo.ViewMode = TimelineTrackViewMode.Collapsed;
					trackModel.ViewMode = TimelineTrackViewMode.Collapsed;
					break;
				case TimelineTrackViewMode.Full:
					trackModel.TrackInfo.ViewMode = TimelineTrackViewMode.Compact;
					trackModel.ViewMode = TimelineTrackViewMode.Compact;
					break;
			}

			trackModel.SyncTriggers();
		}

		private void NextPlaybackCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Highlights are cleared first. The parameter is a row view model, and its current
			// playback id is the starting point for the seek.
			this.ViewModel.ClearTrackHighlights(true, true);
			var trackModel = (TimelineTrackRowViewModel)e.Parameter;
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Seek",
				new ActionParameter("trackId", trackModel.TrackId),
				new ActionParameter("targetPlaybackId", trackModel.PlaybackId),
				new ActionParameter("forwards", true));
		}

		private void PrevPlaybackCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.ViewModel.ClearTrackHighlights(true, true);
			var trackModel = (TimelineTrackRowViewModel)e.Parameter;
			this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Seek",
				new ActionParameter("trackId", trackModel.TrackId),
				new ActionParameter("targetPlaybackId", trackModel.PlaybackId),
				new ActionParameter("forwards", false));
		}

		private void CloseAddPaneCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.ViewModel.AddPaneVisible = false;
		}

		/// <summary>
		/// Does nothing without a selected timeline. A track is created at once with an empty
		/// legend. The three trigger kinds only record ItemToAdd and fire Trigger.Add, leaving
		/// placement to a later click. The add pane closes for every kind.
		/// </summary>
		private void AddItemCommandCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.SelectedTimelineInfo != null)
			{
				TimelineAddableItems itemType = (TimelineAddableItems)e.Parameter;
				bool triggerAdd = false;
				switch (itemType)
				{
					case TimelineAddableItems.Track:

						this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Create",
							new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
							new ActionParameter("legend", string.Empty));
						break;
					case TimelineAddableItems.NewPlayback:
						this.ItemToAdd = TimelineAddableItems.NewPlayback;
						triggerAdd = true;
						break;
					case TimelineAddableItems.ExistingPlayback:
						this.ItemToAdd = TimelineAddableItems.ExistingPlayback;
						triggerAdd = true;
						break;
					case TimelineAddableItems.WaitForGo:
						this.ItemToAdd = TimelineAddableItems.WaitForGo;
						triggerAdd = true;
						break;
				}

				this.ViewModel.AddPaneVisible = false;

				if (triggerAdd)
				{
					this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.Add");
				}
			}
		}

		/// <summary>
		/// Accepts two parameter types. A TimelineSelectedItem starts a gesture state that the next
		/// mouse-up resets. A TimelineTrackViewModel toggles track selection, except on locked
		/// tracks.
		/// </summary>
		private void SelectCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is TimelineSelectedItem)
			{
				this.ViewModel.MouseDown = (TimelineSelectedItem)e.Parameter;
				switch (this.ViewModel.MouseDown)
				{
					case TimelineSelectedItem.Cursor:
						{
							TimelineEditor.CursorSelected = true;
							TimelineEditor.SetCursorPosition(TimeSpan.FromMinutes(ViewModel.CursorPosition / TimelineViewModel.MinuteToPixelScale), false, true);
							break;
						}
				}
			}
			else if (e.Parameter is TimelineTrackViewModel)
			{
				TimelineTrackViewModel trackModel = (TimelineTrackViewModel)e.Parameter;
				if (!trackModel.Locked)
				{
					this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.ClearSelection");
					// In delete mode the first tap highlights the track and fires Delete with
					// selecting true; a second tap on the highlighted track fires selecting false.
					if (this.InDeleteMode)
					{
						if (!trackModel.Highlighted)
						{
							this.ViewModel.ClearTrackHighlights(true, true);
							this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Delete",
								new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
								new ActionParameter("trackIds", Enumerable.Repeat<int>(trackModel.TrackInfo.TitanId, 1)),
								new ActionParameter("selecting", true));
							trackModel.Highlighted = true;
						}
						else
						{
							this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Delete",
								new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
								new ActionParameter("trackIds", Enumerable.Repeat<int>(trackModel.TrackInfo.TitanId, 1)),
								new ActionParameter("selecting", false));
						}
					}
					else
					{
						if (trackModel.Selected)
						{
							this.ViewModel.SelectedTracks.Remove(trackModel.TrackInfo.TitanId);
							trackModel.Selected = false;
						}
						else
						{
							// Without multi-select, existing highlights are cleared, so only this
							// track stays selected.
							if (!this.ViewModel.MultiSelectMode)
							{
								this.ViewModel.ClearTrackHighlights(true, true);
								this.ViewModel.SelectedTracks.Add(trackModel.TrackInfo.TitanId);
								trackModel.Selected = true;
							}
							else
							{
								this.ViewModel.SelectedTracks.Add(trackModel.TrackInfo.TitanId);
								trackModel.Selected = true;

							}
						}
					}

				}
			}

		}

		/// <summary>
		/// Fires one Trigger.Delete per selected trigger, then one Track.Delete carrying every
		/// selected track id. It then clears highlights and leaves multi-select mode.
		/// </summary>
		public void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs args)
		{
			List<TimelineTriggerGroupViewModel> models = this.ViewModel.GetSelectedTriggerModels().ToList();

			foreach(TimelineTriggerGroupViewModel model in models)
			{
				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.Delete",
					new ActionParameter("trigger", model.TriggerGroupHandle));
			}

			if (this.ViewModel.SelectedTracks.Any())
			{
				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Track.Delete",
					new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
					new ActionParameter("trackIds", this.ViewModel.SelectedTracks.ToList()),
					new ActionParameter("selecting", false));
				this.ViewModel.ClearTrackHighlights(true, true);
				this.ViewModel.MultiSelectMode = false;
			}
		}

		/// <summary>
		/// Moves the view by a tenth of the viewport, for example 120 px for a 1200 px wide
		/// scroller. Unknown keys return before any event is fired. The off-thread call uses Invoke
		/// and blocks.
		/// </summary>
		[MenuAction("NudgeViewPosition", null)]
		public void NudgeViewPosition(string key)
		{
			if (this.Dispatcher.CheckAccess())
			{
				var dx = this.TimelineScroller.ActualWidth * 0.1;
				var dy = this.TimelineScroller.ActualHeight * 0.1;
				var x = 0d;
				var y = 0d;
				switch (key)
				{
					case "Left":
						x = this.TimelineScroller.HorizontalOffset - dx;
						y = this.TimelineScroller.VerticalOffset;
						ScrollToHorizontalOffset(x);
						break;
					case "Up":
						x = this.TimelineScroller.HorizontalOffset;
						y = this.TimelineScroller.VerticalOffset - dy;
						ScrollToVerticalOffset(y);
						break;
					case "Right":
						x = this.TimelineScroller.HorizontalOffset + dx;
						y = this.TimelineScroller.VerticalOffset;
						ScrollToHorizontalOffset(x);
						break;
					case "Down":
						x = this.TimelineScroller.HorizontalOffset;
						y = this.TimelineScroller.VerticalOffset + dy;
						ScrollToVerticalOffset(y);
						break;
					default:
						return;
				}

				// Only the horizontal value is clamped at zero before it is reported.
				if (x < 0)
				{
					x = 0;
				}

				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.ViewChanged",
						new ActionParameter("viewTimeOffset", TimeSpan.FromMinutes(x / TimelineViewModel.MinuteToPixelScale)),
						new ActionParameter("viewVerticalOffset", y),
						new ActionParameter("viewWidth", TimeSpan.FromMinutes(TimelineScroller.ActualWidth / TimelineViewModel.MinuteToPixelScale)));
			}
			else
			{
				this.Dispatcher.Invoke(new Action(() => this.NudgeViewPosition(key)));
			}
		}

		/// <summary>
		/// Moves the selection by a tenth of the stored view width, for example 3 minutes for a 30
		/// minute view. The controller applies the move with keepInView set; local drag offsets are
		/// not touched.
		/// </summary>
		[MenuAction("NudgeSelection", null)]
		public void NudgeSelection(string key)
		{
			if (this.Dispatcher.CheckAccess())
			{
				var offset = TimeSpan.Zero;
				switch (key)
				{
					case "Left":
						offset = TimeSpan.FromTicks(-(this.SelectedTimelineInfo.ViewWidth.Ticks / 10));
						break;
					case "Right":
						offset = TimeSpan.FromTicks((this.SelectedTimelineInfo.ViewWidth.Ticks / 10));
						break;
					default:
						return;
				}

				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Trigger.ApplyDragOffset",
					new ActionParameter("timelineId", this.SelectedTimelineInfo.TitanId),
					new ActionParameter("offset", offset),
					new ActionParameter("keepInView", true));
			}
			else
			{
				this.Dispatcher.Invoke(new Action(() => this.NudgeSelection(key)));
			}
		}

		/// <summary>
		/// The scale is the scroller width divided by the duration, then clamped by SetScale. The
		/// reported view is the timeline's start time and duration themselves. The off-thread call
		/// is queued asynchronously.
		/// </summary>
		[MenuAction("FitToView", null)]
		public void FitToView()
		{
			if (this.Dispatcher.CheckAccess())
			{
				double duration = this.SelectedTimelineInfo.Duration.TotalMinutes;
				this.SetScale(this.TimelineScroller.ActualWidth / duration);
				double position = SelectedTimelineInfo.StartTime.TotalMinutes * TimelineViewModel.MinuteToPixelScale;
				this.ScrollToHorizontalOffset(position);
				this.ContextExecutor.BeginFireEvent("TimelineViewControl.Timeline.ViewChanged",
					new ActionParameter("viewTimeOffset", SelectedTimelineInfo.StartTime),
					new ActionParameter("viewVerticalOffset", TimelineScroller.VerticalOffset),
					new ActionParameter("viewWidth", SelectedTimelineInfo.Duration));
			}
			else
			{
				this.Dispatcher.BeginInvoke(new VoidHandler(this.FitToView));
			}
		}

		#endregion
		#region Disposal

		/// <summary>
		/// The editor and info subscriptions are removed and the provider is disposed before the
		/// view model. Setting SelectedTimelineInfo to null goes through the view model, so the
		/// view model is disposed only after that.
		/// </summary>
		public override void Dispose()
		{
			this.TimelineEditor = null;
			this.Provider = null;
			this.SelectedTimelineInfo = null;

			this.ViewModel.Dispose();
			base.Dispose();
		}

		#endregion
	}
}
