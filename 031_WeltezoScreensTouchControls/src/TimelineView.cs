/*
 * Base for timeline elements that draw a list of start-time items through visuals from a
 * VisualSelector. ContextItem supplies the items: whenever it changes or raises
 * TimelineItemsChanged, its TimelineItems are copied into Items, which subscribes to each item's
 * StartTimeChanged. Changes to the selector, the selection collection, visibility, arranged size,
 * the items or any item's start time all lead to Render. Render calls the subclass's RenderItems
 * only when the element is visible and both Items and VisualSelector are set. Subclasses draw into
 * the single VisualContainer child, can query IsSelected per item, and Dispose detaches the
 * subscriptions once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Screens.Touch.Controls
{
    internal abstract class TimelineView : FrameworkElement, IDisposable
    {
        #region VisualSelector
        /// <summary>
        /// Assigning a new selector redraws at once through the change callback.
        /// </summary>
        public static readonly DependencyProperty VisualSelectorProperty = DependencyProperty.Register("VisualSelector", typeof(ITimelineVisualSelector), typeof(TimelineView), new PropertyMetadata(null, OnVisualSelectorChanged));
        
        [Bindable(true)]
        public ITimelineVisualSelector VisualSelector
        {
            get { return (ITimelineVisualSelector)GetValue(VisualSelectorProperty); }
            set { SetValue(VisualSelectorProperty, value); }
        }

        private static void OnVisualSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineView sender = (TimelineView)d;
            sender.Render();
        }
        #endregion

        #region ContextItem
        public static readonly DependencyProperty ContextItemProperty = DependencyProperty.Register("ContextItem", typeof(ITimeLineCollection), typeof(TimelineView), new FrameworkPropertyMetadata(null, OnContextItemChanged));

        [Bindable(true)]
        public ITimeLineCollection ContextItem
        {
            get { return (ITimeLineCollection)GetValue(ContextItemProperty); }
            set { SetValue(ContextItemProperty, value); }
        }

        private static void OnContextItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineView sender = (TimelineView)d;

            ITimeLineCollection oldContextItem = (ITimeLineCollection)e.OldValue;
            // ContextItem already holds the new value when this callback runs.
            ITimeLineCollection newContextItem = sender.ContextItem;

            sender.OnContextItemChanged(oldContextItem, newContextItem);
        }

        /// <summary>
        /// Moves the TimelineItemsChanged handler to the new collection and then reloads Items from
        /// it. When the new ContextItem is null, Items keeps its previous contents.
        /// </summary>
        protected virtual void OnContextItemChanged(ITimeLineCollection oldContextItem, ITimeLineCollection newContextItem)
        {
            if (oldContextItem != null)
            {
                oldContextItem.TimelineItemsChanged -= OnContextItemTimelineItemsChanged;
            }

            if (newContextItem != null)
            {
                newContextItem.TimelineItemsChanged += OnContextItemTimelineItemsChanged;
            }

            OnContextItemTimelineItemsChanged(this, EventArgs.Empty);
        }
        #endregion

        #region SelectedItems
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<object>), typeof(TimelineView), new FrameworkPropertyMetadata(null, OnSelectedItemsChanged));

        public ObservableCollection<object> SelectedItems
        {
            get { return (ObservableCollection<object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineView sender = (TimelineView)d;

            ObservableCollection<object> oldSelectedItems = (ObservableCollection<object>)e.OldValue;
            ObservableCollection<object> newSelectedItems = sender.SelectedItems;

            sender.OnSelectedItemsChanged(oldSelectedItems, newSelectedItems);
        }

        /// <summary>
        /// Moves the CollectionChanged handler to the new collection and redraws with the new
        /// selection; any later add or remove also redraws.
        /// </summary>
        protected virtual void OnSelectedItemsChanged(ObservableCollection<object> oldSelectedItems, ObservableCollection<object> newSelectedItems)
        {
            if (oldSelectedItems != null)
            {
                oldSelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
            }

            if (newSelectedItems != null)
            {
                newSelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            }

            Render();
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// False when there is no selection collection; Contains relies on the items' equality.
        /// </summary>
        protected bool IsSelected(object item)
        {
            return SelectedItems != null && SelectedItems.Contains(item);
        }
        #endregion

        #region Dispose
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: after the disposed flag is set, later calls do nothing. Setting Items and
        /// SelectedItems to null goes through their setters, so the items' StartTimeChanged
        /// handlers and the CollectionChanged handler are removed as well.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;

                if (ContextItem != null)
                {
                    ContextItem.TimelineItemsChanged -= OnContextItemTimelineItemsChanged;
                }

                IsVisibleChanged -= OnIsVisibleChanged;

                Items = null;
                SelectedItems = null;
            }
        }
        #endregion

        #region Visual Base (overrides)
        /// <summary>
        /// The container is added as a visual child and returned by GetVisualChild with a count of
        /// 1; without all three, WPF would not render it.
        /// </summary>
        protected TimelineView()
        {
            VisualContainer = new ContainerVisual();
            AddVisualChild(VisualContainer);

            IsVisibleChanged += OnIsVisibleChanged;
        }

        protected ContainerVisual VisualContainer { get; private set; }

        /// <summary>
        /// Sealed so subclasses cannot add children here, and anything they draw goes inside
        /// VisualContainer; any index other than 0 throws.
        /// </summary>
        protected sealed override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index", index, "Only one visual child in TimelineView.");
            }

            return VisualContainer;
        }

        protected sealed override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Records the arranged size; ViewSize redraws only when the size differs from the last
        /// one.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            ViewSize = finalSize;

            return base.ArrangeOverride(finalSize);
        }

        protected abstract void RenderItems();

        private Size viewSize;

        protected Size ViewSize
        {
            get
            {
                return viewSize;
            }
            private set
            {
                if (viewSize != value)
                {
                    viewSize = value;
                    Render();
                }
            }
        }

        /// <summary>
        /// Gate for every redraw: nothing is drawn while hidden or before Items and VisualSelector
        /// are both set, and becoming visible comes back here through OnIsVisibleChanged.
        /// </summary>
        protected void Render()
        {
            if (IsVisible && Items != null && VisualSelector != null)
            {
                RenderItems();
            }
        }
        #endregion

        /// <summary>
        /// The event may come from any thread, so off the UI thread the call is re-posted with the
        /// same arguments. The items are copied into a new List so that the set unsubscribed later
        /// is exactly the set that was subscribed, even if TimelineItems changes in between.
        /// </summary>
        protected virtual void OnContextItemTimelineItemsChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                if (ContextItem != null)
                {
                    Items = new List<IStartTimeProvider>(ContextItem.TimelineItems);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<object, EventArgs>(OnContextItemTimelineItemsChanged), new object[] { sender, e });
            }
        }

        /// <summary>
        /// Start-time changes may arrive off the UI thread, so in that case the redraw is posted to
        /// the dispatcher.
        /// </summary>
        protected virtual void OnItemStartTimeChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                Render();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(Render));
            }
        }

        private IEnumerable<IStartTimeProvider> items;

        /// <summary>
        /// Replacing Items unsubscribes the old items' StartTimeChanged, subscribes the new ones
        /// and redraws, even when the same collection is assigned again.
        /// </summary>
        protected virtual IEnumerable<IStartTimeProvider> Items
        {
            get
            {
                return items;
            }
            set
            {
                if (items != null)
                {
                    UnsubscribeToItemStartTimeChanges(items);
                }

                items = value;

                if (items != null)
                {
                    SubscribeToItemStartTimeChanges(items);
                }

                Render();
            }
        }

        private void SubscribeToItemStartTimeChanges(IEnumerable<IStartTimeProvider> itemCollection)
        {
            if (itemCollection != null)
            {
                foreach (IStartTimeProvider item in itemCollection)
                {
                    item.StartTimeChanged += OnItemStartTimeChanged;
                }
            }
        }

        private void UnsubscribeToItemStartTimeChanges(IEnumerable<IStartTimeProvider> itemCollection)
        {
            if (itemCollection != null)
            {
                foreach (IStartTimeProvider item in itemCollection)
                {
                    item.StartTimeChanged -= OnItemStartTimeChanged;
                }
            }
        }
    }
}
