/*
 * Shows a list of playback cues, keeps the live cue selected and scrolls it to the vertical centre
 * of the view. Setting CueList stores the full list, picks what to display and refills two buffer
 * list boxes from the template: the head buffer gets the last items in reverse order, and the tail
 * buffer gets the first items. When NextCue changes to a different cue number, BuildPlayList may
 * replace the displayed list with one that goes from the live cue straight to the next cue, and
 * then reselects LiveCue. Every selection change recentres the scroll viewer, using an item height
 * measured on first layout.
 */
using Weltezo.Acw.Titan;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Weltezo.Screens.Touch.Controls
{
    internal class ConveyorBelt : ListBox
    {
        #region fields
        private ScrollViewer scrollViewer;
        private ListBox headListBox;
        private ListBox tailListBox;
        private int offsetFromTop = 3;
        private int itemCountToTop = 0;
        private int itemCountToBottom = 0;


        private int visibleDistanceTopItemsCount = -1;
        /// <summary>
        /// Both start at the same height. cueContainerHeight is replaced by the first item
        /// container's measured height on first layout. defaultDisplayItemHeight only stands in for
        /// the head list height when that template part is missing.
        /// </summary>
        private double defaultDisplayItemHeight = 13.2766666666667;
        private double cueContainerHeight = 13.2766666666667;
        /// <summary>
        /// Full cue list last set through CueList. The displayed ItemsSource may be this list or a
        /// shortened copy built by BuildPlayList.
        /// </summary>
        private List<PlaybackCueInformation> cues;
        /// <summary>
        /// Item selected before the current one. It is used to compute scrollStartPosition on the
        /// next selection change.
        /// </summary>
        private object previousSelectedItem;

        /// <summary>
        /// Stays -1 until the first centring, then holds the last offset computed for centring.
        /// </summary>
        private double scrollStartPosition = -1;

        /// <summary>
        /// Template part names looked up in OnApplyTemplate. A template without them leaves the
        /// matching field null, and each method that uses a part checks it for null first.
        /// </summary>
        private static readonly string scrollviewerId = "PART_ScrollViewer";
        private static readonly string tailListBoxId = "PART_TailList";
        private static readonly string headListBoxId = "PART_HeadList";

        public static DependencyProperty DistanceToTopProperty = DependencyProperty.Register("DistanceToTop", typeof(double), typeof(ConveyorBelt), new PropertyMetadata(-1.0));
       

        #endregion

        #region properties
        public int OffsetFromTop
        {
            get
            {
                return offsetFromTop;
            }
            set
            {
                offsetFromTop = value;
            }
        }

        /// <summary>
        /// Number of items copied from the end of the list into the head buffer. At 0 the head
        /// buffer stays empty.
        /// </summary>
        public int ItemCountToTop
        {
            get
            {
                return itemCountToTop;
            }
            set
            {
                itemCountToTop = value;
            }
        }

        /// <summary>
        /// Number of items copied from the start of the list into the tail buffer. At 0 the tail
        /// buffer stays empty.
        /// </summary>
        public int ItemCountToBottom
        {
            get
            {
                return itemCountToBottom;
            }
            set
            {
                itemCountToBottom = value;
            }
        }


        public int VisibleDistanceTopItemsCount
        {
            get
            {
                return visibleDistanceTopItemsCount;
            }
            set
            {
                visibleDistanceTopItemsCount = value;
            }
        }

        public double DefaultDisplayItemHeight
        {
            get
            {
                return defaultDisplayItemHeight;
            }
            set
            {
                defaultDisplayItemHeight = value;
            }
        }
        public double DistanceToTop
        {
            get
            {
                return (double)GetValue(DistanceToTopProperty);
            }
            set
            {
                SetValue(DistanceToTopProperty, value);
            }
        }

        public static DependencyProperty DistanceToBottomProperty = DependencyProperty.Register("DistanceToBottom", typeof(double), typeof(ConveyorBelt), new PropertyMetadata(-1.0000));
        public double DistanceToBottom
        {
            get
            {
                return (double)GetValue(DistanceToBottomProperty);
            }
            set
            {
                SetValue(DistanceToBottomProperty, value);
            }
        }

        public List<PlaybackCueInformation> CueList
        {
            get { return (List<PlaybackCueInformation>)GetValue(CueListProperty); }
            set { SetValue(CueListProperty, value); }
        }


        // Using a DependencyProperty as the backing store for CueList.  This enables animation, styling, binding, etc.
        public static DependencyProperty CueListProperty =
            DependencyProperty.Register("CueList", typeof(List<PlaybackCueInformation>), typeof(ConveyorBelt), new PropertyMetadata(null, OnCueListChanged));

        /// <summary>
        /// Only a non-null list is taken, so setting CueList to null leaves the previous cues and
        /// display as they are. The full list is shown only when no jump is pending; otherwise
        /// ItemsSource keeps its current list. The buffers are refilled from Items in either case.
        /// </summary>
        private static void OnCueListChanged(DependencyObject conveyorBelt, DependencyPropertyChangedEventArgs e)
        {
            ConveyorBelt belt = conveyorBelt as ConveyorBelt;
            if (belt != null && e.NewValue is List<PlaybackCueInformation>)
            {
                belt.cues = (List<PlaybackCueInformation>)e.NewValue;

                if (!belt.IsVisibleDisplayListUpdatedNeeded())
                {
                    belt.ItemsSource = belt.cues;
                }
                belt.FillBufferListBoxes();
            }
        }

        public PlaybackCueInformation LiveCue
        {
            get { return (PlaybackCueInformation)GetValue(LiveCueProperty); }
            set { SetValue(LiveCueProperty, value); }
        }

        public static DependencyProperty LiveCueProperty =
            DependencyProperty.Register("LiveCue", typeof(PlaybackCueInformation), typeof(ConveyorBelt), new PropertyMetadata(null, OnLiveCueChanged));

        /// <summary>
        /// Selecting the new live cue runs OnSelectionChanged, which centres it. A null value
        /// clears the selection without scrolling.
        /// </summary>
        private static void OnLiveCueChanged(DependencyObject conveyorBelt, DependencyPropertyChangedEventArgs e)
        {
            ConveyorBelt belt = conveyorBelt as ConveyorBelt;
            if (belt != null)
            {
                belt.SelectedItem = e.NewValue;
            }
        }


        public PlaybackCueInformation NextCue
        {
            get { return (PlaybackCueInformation)GetValue(NextCueProperty); }
            set { SetValue(NextCueProperty, value); }
        }


        public static DependencyProperty NextCueProperty =
            DependencyProperty.Register("NextCue", typeof(PlaybackCueInformation), typeof(ConveyorBelt), new PropertyMetadata(OnNextCueChanged));

        /// <summary>
        /// Reports whether the live and next cues, located in cues by cue number, are not
        /// neighbours in forward order. For example, live at 4 and next at 5 gives false, while
        /// next at 8 (distance 4) or at 3 (next before live) gives true. A distance equal to
        /// Items.Count - 1 also gives true, e.g. two items with live at 1 and next at 0. Returns
        /// false when either cue is null or not found.
        /// </summary>
        private bool IsVisibleDisplayListUpdatedNeeded()
        {
            if (NextCue != null && LiveCue != null)
            {
                int currentCueIndex = GetIndexByCueNumber(cues, LiveCue.CueNumber);
                int nextCueIndex = GetIndexByCueNumber(cues, NextCue.CueNumber);
                if (currentCueIndex > -1 && nextCueIndex > -1)
                {
                    if (Math.Abs(currentCueIndex - nextCueIndex) > 1 || Math.Abs(currentCueIndex - nextCueIndex) == Items.Count - 1)
                    {
                        return true;
                    }
                    else if (Math.Abs(currentCueIndex - nextCueIndex) == 1 && currentCueIndex > nextCueIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds only when both the old and the new value are cues with different cue numbers.
        /// The first assignment from null, or a replacement with the same number, does nothing.
        /// </summary>
        private static void OnNextCueChanged(DependencyObject conveyorBelt, DependencyPropertyChangedEventArgs e)
        {
            ConveyorBelt belt = conveyorBelt as ConveyorBelt;

            if (belt != null && e.NewValue != e.OldValue && e.OldValue is PlaybackCueInformation && 
                e.NewValue is PlaybackCueInformation && 
                ((PlaybackCueInformation)e.NewValue).CueNumber != ((PlaybackCueInformation)e.OldValue).CueNumber)
            {
                belt.BuildPlayList();                
            }
        }

        public int CueProgress
        {
            get { return (int)GetValue(CueProgressProperty); }
            set { SetValue(CueProgressProperty, value); }
        }


        public static DependencyProperty CueProgressProperty =
            DependencyProperty.Register("CueProgress", typeof(int), typeof(ConveyorBelt), new PropertyMetadata(OnCueProgressChanged));

        private static void OnCueProgressChanged(DependencyObject conveyorBelt, DependencyPropertyChangedEventArgs e)
        {
        }


        #endregion

        #region methods
        /// <summary>
        /// Acts only when a cue is selected, so clearing the selection leaves the scroll position
        /// as it is. The previous item's centred offset is recorded before previousSelectedItem
        /// moves on. Centring the new index then overwrites scrollStartPosition with the new
        /// offset.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {            
            if(SelectedItem is PlaybackCueInformation)
            {
                var item = (PlaybackCueInformation)SelectedItem;
                
                scrollStartPosition = GetVerticallyCenteredOffset(Items.IndexOf(previousSelectedItem));
                previousSelectedItem = SelectedItem;
                ScrollToIndexAndCenterIt(SelectedIndex);
            }
            
        }
        /// <summary>
        /// Moves the view down by one measured cue height. Nothing happens before the template
        /// supplies a scroll viewer.
        /// </summary>
        private void ScrollOneCueDown()
        {
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + cueContainerHeight);
            }
        }

        /// <summary>
        /// Moves the view up by one measured cue height, with the same null check as above.
        /// </summary>
        private void ScrollOneCueUp()
        {
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - cueContainerHeight);
            }
        }

        /// <summary>
        /// Puts the item's top at the top of the viewport, without adding the head list height or
        /// centring.
        /// </summary>
        private void ScrollToIndex(int index)
        {
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(index * cueContainerHeight);
            }
        }

        /// <summary>
        /// Centres the item at index in the viewport. The item's centre lies at head height + index
        /// × cue height + half a cue height, and half the control's height is subtracted from that.
        /// Example: head 60, cue height 20, control height 200 and index 5 give 100 − 100 + 10 + 60
        /// = 70. Without a head list, the default item height stands in for the head height.
        /// </summary>
        private double GetVerticallyCenteredOffset(int index)
        {
            double headListBoxHeight = defaultDisplayItemHeight;
            if (headListBox != null)
            {
                headListBoxHeight = headListBox.ActualHeight;
            }
            return (index * cueContainerHeight - this.ActualHeight / 2) + (cueContainerHeight / 2) + headListBoxHeight;
        }

        /// <summary>
        /// Remembers the offset it scrolled to as scrollStartPosition.
        /// </summary>
        private void ScrollToIndexAndCenterIt(int index)
        {
            if (scrollViewer != null)
            {                
                double offset = GetVerticallyCenteredOffset(index);
                
                scrollViewer.ScrollToVerticalOffset(offset);

                scrollStartPosition = offset;
            }
        }

        /// <summary>
        /// The head buffer gets up to ItemCountToTop items from the end in reverse order; the tail
        /// buffer gets up to ItemCountToBottom items from the start. Example: 10 items with
        /// ItemCountToTop 3 and ItemCountToBottom 2 give a head of 9, 8, 7 and a tail of 0, 1. Both
        /// loops stop early on short lists, so an empty list gives empty buffers. New lists are
        /// built on each call, so the buffers show Items only as it was at call time.
        /// </summary>
        private void FillBufferListBoxes()
        {
            if (headListBox != null)
            {
                List<object> newContent = new List<object>();
                for (int index = Items.Count - 1, itemLoaded = 0; itemLoaded < this.ItemCountToTop && index >= 0; itemLoaded++, index--)
                {
                    newContent.Add(Items[index]);
                }
                headListBox.ItemsSource = newContent;
            }
            if (tailListBox != null)
            {
                List<object> newContent = new List<object>();
                for (int itemLoaded = 0; itemLoaded < this.ItemCountToBottom && itemLoaded < Items.Count; itemLoaded++)
                {
                    newContent.Add(Items[itemLoaded]);
                }
                tailListBox.ItemsSource = newContent;
            }
        }    

        /// <summary>
        /// Failures while applying the template are logged and swallowed. Any part not yet found
        /// stays null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                
                scrollViewer = GetTemplateChild(scrollviewerId) as ScrollViewer;                
                headListBox = GetTemplateChild(headListBoxId) as ListBox;
                tailListBox = GetTemplateChild(tailListBoxId) as ListBox;
            }
            catch (Exception ex)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Runs only on the first layout, when the previous size was 0 by 0, and only if items
            // exist. Buffers are refilled here because a CueList set before the template was
            // applied found no buffer list boxes. If the first container is not generated yet, the
            // previous cue height is kept.
            if (sizeInfo.PreviousSize.Width == 0)
            {
                if (sizeInfo.PreviousSize.Height == 0)
                {
                    if (Items.Count > 0)
                    {
                        FillBufferListBoxes();

                        //update scroller to first item height 
                        var listBoxItem = ItemContainerGenerator.ContainerFromItem(Items[0]) as ListBoxItem;
                        if (listBoxItem != null)
                            cueContainerHeight = listBoxItem.ActualHeight;

                        ScrollToIndexAndCenterIt(SelectedIndex);
                    }
                }
            }
        }
        #endregion

        #region auxiliaryMethods

        /// <summary>
        /// Returns the index of the first cue whose number equals cueNumber exactly, or -1 if there
        /// is none.
        /// </summary>
        private int GetIndexByCueNumber(List<PlaybackCueInformation> cueList, float cueNumber)
        {
            for (int i = 0; i < cueList.Count; i++)
            {
                if (cueList[i].CueNumber == cueNumber)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// When a jump is pending, shows the cues from the start up to the live cue, then from the
        /// next cue to the end. Example: 10 cues with live at 3 and next at 7 give 0, 1, 2, 3, 7,
        /// 8, 9; live at 5 and next at 2 give 0 to 5 followed by 2 to 9. The live cue is found by
        /// IndexOf, not by number, so if it is missing the first part is empty. Otherwise the full
        /// list is restored. Reselecting LiveCue at the end recentres it.
        /// </summary>
        private void BuildPlayList()
        {
            if (IsVisibleDisplayListUpdatedNeeded())
            {
                List<PlaybackCueInformation> resolvedDisplayList = new List<PlaybackCueInformation>();
                int currentCueIndex = this.SelectedIndex;
                int indexOfCurrentCue = cues.IndexOf(LiveCue);
                int indexOfNextCue = GetIndexByCueNumber(cues, NextCue.CueNumber);

                for (int i = 0; i <= indexOfCurrentCue && i < cues.Count; i++)
                {
                    resolvedDisplayList.Add(cues[i]);
                }
                for (int i = indexOfNextCue; i < cues.Count; i++)
                {
                    resolvedDisplayList.Add(cues[i]);
                }
                this.ItemsSource = resolvedDisplayList;
            }
            else if (this.ItemsSource != cues)
            {
                this.ItemsSource = cues;
            }
            this.SelectedItem = LiveCue;
            
        }


        #endregion
    }
}
