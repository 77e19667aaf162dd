/*
 * View model for one trigger group on a timeline track. It copies state from a
 * TimelineTriggerGroupHandle and that handle's info object into bindable properties, turning times
 * into pixels with the shared TimelineViewModel.MinuteToPixelScale. Fill sets the handle, track id
 * and view mode, then syncs. Assigning the handle subscribes to the handle's SelectedChanged event
 * and to the info's Updated event. Both go through one handler, which moves the work onto the
 * dispatcher captured in the constructor and then calls SyncProperties. SyncProperties writes most
 * values straight into their backing fields and raises a single Position notification.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    public class TimelineTriggerGroupViewModel : ViewModelBase
    {
        /// <summary>
        /// This is the dispatcher of the thread that constructed the object. Handle and info events
        /// raised on other threads are queued onto it.
        /// </summary>
        protected readonly Dispatcher Dispatcher;

        protected TimelineTrackViewMode viewMode = TimelineTrackViewMode.Collapsed;

        /// <summary>
        /// This is a plain field, so changing it raises no change notification.
        /// </summary>
        public int TrackId;

        public TimelineTriggerTypes TriggerGroupType
        {
            get => triggerGroupType;
            set
            {
                if (triggerGroupType != value)
                {
                    triggerGroupType = value;
                    OnPropertyChanged(nameof(TriggerGroupType));
                }
            }
        }
        private TimelineTriggerTypes triggerGroupType;

        /// <summary>
        /// Pixel offset applied while the group is being dragged. ApplyDragOffset adds it into
        /// position and resets it to 0.
        /// </summary>
        public double DragOffset
        {
            get => dragOffset;
            set
            {
                if (dragOffset != value)
                {
                    dragOffset = value;
                    OnPropertyChanged(nameof(DragOffset));
                }
            }
        }
        private double dragOffset;

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }
        private bool isActive;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        private bool isSelected;


        public bool IsHighlighted
        {
            get => isHighlighted;
            set
            {
                if (isHighlighted != value)
                {
                    isHighlighted = value;
                    OnPropertyChanged(nameof(IsHighlighted));
                }
            }
        }
        private bool isHighlighted;

        /// <summary>
        /// SyncProperties also writes the repeats field directly, which bypasses this setter's
        /// notification.
        /// </summary>
        public int Repeats
        {
            get => repeats;
            set
            {
                if (repeats != value)
                {
                    repeats = value;
                    OnPropertyChanged(nameof(Repeats));
                }
            }
        }
        protected int repeats;

        public double RepeatOffset
        {
            get => repeatOffset;
            set
            {
                if (repeatOffset != value)
                {
                    repeatOffset = value;
                    OnPropertyChanged(nameof(RepeatOffset));
                }
            }
        }
        protected double repeatOffset;

        public TimelineTrackViewMode ViewMode
        {
            get => viewMode;
            set
            {
                if (viewMode != value)
                {
                    viewMode = value;
                    OnPropertyChanged(nameof(ViewMode));
                }
            }
        }

        public double Position
        {
            get => position;
            set
            {
                if (position != value)
                {
                    position = value;
                    OnPropertyChanged(nameof(Position));
                }
            }
        }
        protected bool collapsed;
        protected double position;

        /// <summary>
        /// The notification is raised only while the group is selected. When the group is not
        /// selected, the new view is stored without notifying, and becoming selected later does not
        /// raise WheelView by itself.
        /// </summary>
        public TimelineWheelViews WheelView
        {
            get => wheelView;
            set
            {
                if (wheelView != value)
                {
                    wheelView = value;
                    if (isSelected)
                    {
                        OnPropertyChanged(nameof(WheelView));
                    }
                }
            }
        }
        private TimelineWheelViews wheelView;
        /// <summary>
        /// This is an auto-property with no change notification.
        /// </summary>
        public TimelineStateInfo TimelineInfo { get; set; }

        /// <summary>
        /// Swapping handles moves the SelectedChanged subscription to the new handle. The info
        /// object is read from the handle once, at assignment time.
        /// </summary>
        public TimelineTriggerGroupHandle TriggerGroupHandle
        {
            get => triggerGroupHandle;
            set
            {
                if (triggerGroupHandle != value)
                {
                    // The old handle is detached first so it no longer triggers syncs on this view
                    // model.
                    if (triggerGroupHandle != null)
                    {
                        triggerGroupHandle.SelectedChanged -= TriggerGroup_Updated;
                    }
                    triggerGroupHandle = value;
                    if (triggerGroupHandle != null)
                    {
                        triggerGroupHandle.SelectedChanged += TriggerGroup_Updated;
                        TriggerGroupInfo = triggerGroupHandle.Info;
                    }
                    else
                    {
                        TriggerGroupInfo = null;
                    }
                }
            }
        }
        private TimelineTriggerGroupHandle triggerGroupHandle;

        /// <summary>
        /// The setter is protected, so the info is normally set through TriggerGroupHandle. Its
        /// Updated event uses the same handler as SelectedChanged.
        /// </summary>
        public virtual TimelineTriggerGroupStateInfo TriggerGroupInfo
        {
            get => triggerGroupInfo;
            protected set
            {
                if (triggerGroupInfo != value)
                {
                    if (triggerGroupInfo != null)
                    {
                        triggerGroupInfo.Updated -= TriggerGroup_Updated;
                    }
                    triggerGroupInfo = value;
                    if (triggerGroupInfo != null)
                    {
                        triggerGroupInfo.Updated += TriggerGroup_Updated;
                    }
                }
            }
        }
        private TimelineTriggerGroupStateInfo triggerGroupInfo;

        /// <summary>
        /// Called for both SelectedChanged and Updated. On the dispatcher thread the sync runs at
        /// once. On any other thread BeginInvoke queues it and returns straight away, so the sync
        /// happens later.
        /// </summary>
        private void TriggerGroup_Updated(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OnTriggerGroupInfoUpdated();
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(OnTriggerGroupInfoUpdated));
            }
        }

        private void OnTriggerGroupInfoUpdated()
        {
            SyncProperties();
        }


        /// <summary>
        /// The view model has to be constructed on the UI thread, because that thread's dispatcher
        /// is where all event-driven syncs run.
        /// </summary>
        public TimelineTriggerGroupViewModel()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }


        protected override void OnDispose()
        {
            // Calling Dispose finishes using the TriggerGroupInfo so we can remove the reference to it
            TriggerGroupInfo = null;
            base.OnDispose();
        }


        /// <summary>
        /// Assigns everything from the track action to update this view model.
        /// </summary>
        public void Fill(TimelineTriggerGroupHandle triggerGroup, int trackId, TimelineTrackViewMode viewMode)
        {
            // The handle is set first so that TriggerGroupInfo is in place before the sync.
            // SyncProperties does nothing while either of them is null.
            TriggerGroupHandle = triggerGroup;
            TrackId = trackId;
            ViewMode = viewMode;
            // An explicit sync is needed because assigning the handle only subscribes to events
            // and copies no values.
            SyncProperties();
        }

        public void SyncProperties()
        {
            SyncProperties(false);
        }

        /// <summary>
        /// Returns whether position, repetitions, repeat offset, selection, highlight or active
        /// state differed from the previous values. Passing true suppresses the notification so an
        /// override can decide when to raise it. TriggerGroupType goes through its setter and
        /// notifies by itself.
        /// </summary>
        protected virtual bool SyncProperties(bool blockPropertyChanges)
        {
            bool hadChange = false;

            if (TriggerGroupHandle != null && TriggerGroupInfo != null)
            {
                TriggerGroupType = TriggerGroupInfo.TriggerGroupType;

                // Example: a time of 1 h 30 min is 90 minutes, and at a scale of 500 that gives
                // 45000 pixels.
                double position = TriggerGroupInfo.Time.TotalMinutes * TimelineViewModel.MinuteToPixelScale;
                // Each comparison reads the old value before the field is overwritten on the next
                // line.
                hadChange |= Position != position;
                this.position = position;

                hadChange |= Repeats != TriggerGroupInfo.Repetitions;
                repeats = TriggerGroupInfo.Repetitions;

                double repeatOffset = TriggerGroupInfo.RepetitionOffset.TotalMinutes * TimelineViewModel.MinuteToPixelScale;
                hadChange |= RepeatOffset != repeatOffset;
                this.repeatOffset = repeatOffset;

                hadChange |= IsSelected != TriggerGroupHandle.Selected;
                isSelected = TriggerGroupHandle.Selected;

                hadChange |= IsHighlighted != TriggerGroupHandle.Highlighted;
                isHighlighted = TriggerGroupHandle.Highlighted;

                hadChange |= IsActive != TriggerGroupInfo.Active;
                isActive = TriggerGroupInfo.Active;

                // Only Position is raised, even when only selection or highlight changed, so
                // bindings to the other properties are not refreshed by this call.
                if (hadChange && !blockPropertyChanges)
                {
                    OnPropertyChanged(nameof(Position));
                }
            }

            // Returns false when the handle or the info is null.
            return hadChange;
        }

        /// <summary>
        /// Folds the drag offset into position without raising Position. Only DragOffset's reset to
        /// 0 notifies. Example: position 750 with a drag of -50 becomes 700.
        /// </summary>
        public virtual void ApplyDragOffset()
        {
            position += DragOffset;
            DragOffset = 0;
        }
    }
}
