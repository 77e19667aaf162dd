using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Wintellect.PowerCollections;
using System.Collections;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Provides a handle selection class with a selection pattern override
    /// </summary>
    /// <remarks>
    /// This class stores a reference to another handle selection, and acts as a filter for it, filtering the selected items against
    /// its own selection pattern
    /// </remarks>
    public class PatternFilteredHandleSelection<THandle> : IDisposable, IEnumerable<THandle>, ISelectionFilter<THandle> where THandle : Handle
    {
        #region Members
        /// <summary>
        /// Defaults to repeating, and every pattern assigned later takes this value.
        /// </summary>
        private bool repeatPattern = true;
        private HandleSelection<THandle> source;
        private SelectionPattern pattern;
        private bool enabled;
        private HistoryController history = null;
        #endregion Members

        #region Properties

        public HandleSelection<THandle> Source
        {
            get 
            {
                return source;
            }

            set
            {
                if (source != value)
                {
                    source = value;
                }
            }
        }

        public SelectionPattern Pattern
        {
            get
            {
                return this.pattern;
            }
            set
            {
                // The restore point is taken before the change so undo returns the previous
                // pattern. When History is set, Source must already be set.
                CreateRestorePoint();

                if (value != null)
                {
                    // The pattern's own Repeat value is overwritten by this selection's setting.
                    value.Repeat = this.Repeat;
                }

                this.pattern = value;

                // A null pattern turns the filter off, so every item passes.
                this.Enabled = this.pattern != null;

                this.RefreshPatternSelect();
            }
        }

        public bool Repeat
        {
            get
            {
                return this.repeatPattern;
            }
            set
            {
                if (this.repeatPattern != value)
                {
                    // Stored even with no pattern, so the next pattern assigned picks it up. A
                    // restore point and refresh happen only when a pattern exists.
                    this.repeatPattern = value;

                    if (this.Pattern != null)
                    {
                        CreateRestorePoint();

                        this.Pattern.Repeat = this.repeatPattern;

                        this.RefreshPatternSelect();
                    }

                    // Raised whether or not a pattern is set.
                    this.OnRepeatChanged();
                }
            }
        }

        public event EventHandler RepeatChanged;

        private void OnRepeatChanged()
        {
            if (this.RepeatChanged != null)
            {
                this.RepeatChanged(this, EventArgs.Empty);
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            private set
            {
                if (this.enabled != value)
                {
                    this.enabled = value;
                    this.OnEnabledChanged();
                }
            }
        }

        public event EventHandler EnabledChanged;

        private void OnEnabledChanged()
        {
            if (this.EnabledChanged != null)
            {
                this.EnabledChanged(this, EventArgs.Empty);
            }
        }

        public HistoryController History
        {
            get
            {
                return this.history;
            }
            set
            {
                if (this.history != value)
                {
                    this.history = value;
                }
            }
        }
        #endregion Properties

        #region History
        /// <summary>
        /// Creates a restore point for the selection pattern
        /// </summary>
        private void CreateRestorePoint()
        {
            // No restore point is made while commands go to the preview, so preview changes leave
            // no undo entries.
            if (this.History == null || this.Source.SendSelectionCommandsToPreview)
            {
                return;
            }

            this.History.CreateRestorePoint(AcwRestoreType.SelectionPattern, null);
        }
        #endregion History

        #region Methods

        #region Contains

        public bool Contains(THandle item)
        {
            // If the pattern filter is not enabled, all items should be included
            if (this.Enabled == false)
            {
                return true;
            }

            // A one-step repeating pattern gives every item the same answer, so the index lookup
            // is skipped. This includes items not in the selection.
            if (this.Pattern.Length == 1 && this.Pattern.Repeat)
            {
                return this.Pattern[0];
            }

            // Find which handle selection to use
            HandleSelection<THandle> selection = this.Source.SendSelectionCommandsToPreview
                ? this.Source.PreviewSelection
                : this.Source;

            // Find the index of the value, the item is included if the index is valid and the pattern allows it
            return this.Contains(selection.IndexOf(item));
        }

        /// <summary>
        /// Determines if a certain index is included in the pattern
        /// </summary>
        /// <param name="index">The index to check for</param>
        /// <returns>If the item is included or not</returns>
        /// <remarks>
        /// This method returns FALSE if index is less than 0.
        /// </remarks>
        protected bool Contains(int index)
        {
            // Positions are taken from the selection that commands currently go to, so a preview
            // and the real selection can differ. Disabled lets every index of zero or more pass.
            return index >= 0 && (this.Enabled == false || this.Pattern[index]);
        }
        #endregion Contains

        #region Enumerator

        public IEnumerator<THandle> GetEnumerator()
        {
            if(this.Enabled)
            {
                // The pattern steps over the source's handle order, using the positions the source
                // gives for that order, not raw selection indexes.
                var ordering = this.Source.GetHandleOrder(true);

                var positionOrder = this.Source.GetPatternPosition(ordering);

                return this.Pattern.GetFilteredEnumerable(ordering.Select(i => i.Handle), positionOrder).GetEnumerator();
            }

            return this.Source.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerable<HandleOrderPair<THandle>> GetHandleOrder()
        {
            if(this.Enabled)
            {
                var ordering = this.Source.GetHandleOrder(true);

                var positionOrder = this.Source.GetPatternPosition(ordering);

                return this.Pattern.GetFilteredEnumerable(ordering, positionOrder);
            }

            return this.Source.GetHandleOrder(true);
        }
        #endregion Enumerator

        #region IDisposable Members

        /// <summary>
        /// Performs tasks associated with freeing, releasing, or resetting resources.
        /// </summary>
        /// <remarks>
        /// This method releases the reference to the Source.
        /// Ensure that when this object is disposed it is not referenced by anything else, NULL
        /// pointers will be thrown.
        /// </remarks>
        public void Dispose()
        {
            // Only the Source is released; Pattern and event handlers are kept.
            this.Source = null;
        }
        #endregion IDisposable Members

        #region Pattern Commands

        public event EventHandler PatternRefreshed;

        /// <summary>
        /// If the pattern is invalidated, then the selection needs recalculating.
        /// </summary>
        protected void RefreshPatternSelect()
        {
            if (this.Source != null)
            {
                this.Source.RefreshSelected();
                // The context handle is replaced when it is null or now filtered out.
                // LastOrDefault gives null when the pattern passes nothing.
                if (this.Source.ContextHandle == null || this.Contains(this.Source.ContextHandle) == false)
                {
                    this.Source.SetContextHandle(this.LastOrDefault());
                }
            }

            // Raised even without a Source; PatternFilteredControlHandleSelection listens to
            // refresh its own source.
            if (this.PatternRefreshed != null)
            {
                this.PatternRefreshed(this, new EventArgs());
            }
        }
        #endregion Pattern Commands

        #endregion Methods

        #region Pattern operations

        /// <summary>
        /// Performs a inversion of the selection
        /// </summary>
        /// <remarks>
        /// Inverting the pattern means that the selected items are no longer visible, and the unselected ones
        /// are.
        /// </remarks>
        public void Invert()
        {
            // Inverting keeps the same pattern object, so it makes no restore point and leaves
            // Enabled unchanged.
            if (this.Pattern != null)
            {
                this.Pattern.Invert();
                this.RefreshPatternSelect();
            }
        }

        /// <summary>
        /// Moves the pattern forward by one increment.
        /// </summary>
        public void Next()
        {
            if (this.Enabled)
            {
                // The pattern class will take care of the filtering and the repeating
                this.Pattern.OffsetPattern(1, false, Source.MaxIndex + 1);
                this.RefreshPatternSelect();
            }
            else
            {
                // Repeat is cleared before the pattern is assigned, so the new one-step pattern
                // does not repeat. The first Next from off selects by that pattern instead of
                // shifting.
                this.Repeat = false;
                this.Pattern = new SelectionPattern(new bool[] { true });
            }
        }

        /// <summary>
        /// Moves the pattern backwards by one step.
        /// </summary>
        public void Previous()
        {
            if (this.Enabled == false)
            {
                // Same start as Next, but here the new pattern is then also shifted back one step
                // straight away.
                this.Repeat = false;
                this.Pattern = new SelectionPattern(new bool[] { true });
            }

            // The pattern class will take care of the filtering and the repeating
            this.Pattern.OffsetPattern(-1, false, Source.MaxIndex + 1);
            this.RefreshPatternSelect();
        }

        /// <summary>
        /// Jumps the pattern forward by its length.
        /// </summary>
        public void JumpNext()
        {
            if (this.Enabled)
            {
                // The pattern shifts by its own length over Source.Count positions; for example, a
                // 3-step pattern moves 3 places. Nothing happens while disabled.
                this.Pattern.OffsetPattern(this.Pattern.Length, true, Source.Count);
                this.RefreshPatternSelect();
            }
        }

        /// <summary>
        /// Jumps the pattern backwards by its length.
        /// </summary>
        public void JumpPrevious()
        {
            if (this.Enabled)
            {
                this.Pattern.OffsetPattern(0 - this.Pattern.Length, true, Source.Count);
                this.RefreshPatternSelect();
            }
        }

        /// <summary>
        /// Clears all the pattern info
        /// </summary>
        public void ClearPattern()
        {
            if (this.Enabled)
            {
                // Going through the Pattern setter makes a restore point, disables the filter and
                // refreshes.
                this.Pattern = null;
            }
        }
        #endregion Pattern operations

        #region ISelectionFilter<THandle> Members

        public void Filter(HandleOrderPair<THandle> item, ref bool selected, out bool skip)
        {
            skip = false;
            if (selected)
            {
                // Only narrows: an unselected item is never turned on, and skip is always false.
                selected = Contains(item.Handle);
            }
        }

        public void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip)
        {
            skip = false;
            if (selected)
            {
                selected = Contains(index);
            }
        }

        public IEnumerable<HandleOrderPair<THandle>> Filter(IEnumerable<HandleOrderPair<THandle>> selection)
        {
            return selection;
        }

        public void FilterIndex(HandleOrderPair<THandle> item, float maxX, float maxY, ref int index)
        {
        }

        public bool CanClear()
        {
            return true;
        }

        public bool CanToggle(HandleOrderPair<THandle> item)
        {
            return true;  
        }

        public bool CanAdd(HandleOrderPair<THandle> item)
        {
            return true;
        }

        public bool CanRemove(HandleOrderPair<THandle> item)
        {
            return true;
        }

        public bool CanRandomize(HandleOrderPair<THandle> item, AcwFixtureLocation itemLocation)
        {
            return true;
        }

        public event EventHandler Invalidated;

        protected void RaiseInvalidated()
        {
            if (this.Invalidated != null)
            {
                this.Invalidated(this, EventArgs.Empty);
            }
        }
        #endregion ISelectionFilter<THandle> Members
    }
}
