/*
 * Wraps a HandleSelection and narrows which of its handles count as selected, using a
 * SelectionPattern of booleans indexed by each handle's position in the source. The filter is
 * Enabled exactly when a pattern is set. Setting Pattern or Repeat first records a restore point
 * in History, then asks the source to re-evaluate its selection, and it may move the source's
 * context handle onto a handle that still passes the pattern. As an ISelectionFilter it only turns
 * selected items off and never skips one. Enumeration and GetHandleOrder yield the
 * pattern-filtered view of the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities.Extensions;

namespace Weltezo.Titan.Controllers.Handles
{
    public class PatternFilteredHandleSelection<THandle> : IDisposable, IEnumerable<THandle>, ISelectionFilter<THandle>
        where THandle : Handle
    {
        #region Properties

        /// <summary>
        /// The setter only swaps the reference. It does not refresh the selection or re-check the
        /// context handle.
        /// </summary>
        private HandleSelection<THandle> source;
        public HandleSelection<THandle> Source
        {
            get { return this.source; }
            set 
            {
                //if the source has changed... well then, change it!
                if(this.source != value)
                {
                    this.source = value;
                }
            }
        }


        #region Repeat Property
        /// <summary>
        /// Defaults to true and is copied onto each new pattern by the Pattern setter.
        /// </summary>
        private bool repeatPattern = true;
        public bool Repeat
        {
            get { return this.repeatPattern; }
            set
            {
                if (this.repeatPattern != value)
                {
                    this.repeatPattern = value;
                    // With no pattern, only the flag changes and the event fires. No restore point
                    // is made and no refresh is done.
                    if (this.Pattern != null)
                    {
                        this.CreateRestorePoint();
                        this.Pattern.Repeat = this.repeatPattern;
                        this.RefreshPatternSelect();
                    }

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
        #endregion

        private SelectionPattern pattern;
        public SelectionPattern Pattern
        {
            get { return this.pattern; }
            set
            {
                // The restore point is taken before the change, so restoring returns to the
                // previous pattern. This applies even when the value is null or the same pattern.
                this.CreateRestorePoint();
                if (value != null)
                {
                    // The new pattern takes the current Repeat setting, so Next and Previous set
                    // Repeat to false before they assign their one-element pattern.
                    value.Repeat = this.Repeat;
                }
                this.pattern = value;
                // Enabled can only change here, so it always tracks whether a pattern exists.
                this.Enabled = (this.pattern != null);
                //HandleCollection should refresh now that the pattern has changed
                this.RefreshPatternSelect();
            }
        }


        #region Enabled Property
        private bool enabled;
        public bool Enabled
        {
            get { return this.enabled; }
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
        #endregion

        #region History Property
        private HistoryController history;
        public HistoryController History
        {
            get { return this.history; }
            set
            {
                if (this.history != value)
                {
                    this.history = value;
                }
            }
        }

        /// <summary>
        /// Skipped when no History is set, and also while selection commands go to the preview.
        /// When History is set, Source must not be null, because it is read here.
        /// </summary>
        private void CreateRestorePoint()
        {
            if (this.History == null)
            {
                return;
            }

            if (Source.SendSelectionCommandsToPreview)
            {
                return;
            }

            this.History.CreateRestorePoint(Weltezo.Acw.Titan.AcwRestoreType.ProgOnly, null);
        }

        #endregion



        #endregion



        /// <summary>
        /// With no pattern, every handle passes.
        /// </summary>
        public bool Contains(THandle item)
        {
            if (!this.Enabled)
            {
                return true;
            }
            // A one-element repeating pattern means the same answer for every position, so no
            // index lookup is needed.
            if (this.Pattern.Length == 1 && this.Pattern.Repeat)
            {
                return this.Pattern[0];
            }
            // In preview mode the position comes from the source's PreviewSelection rather than
            // from the main selection.
            var index = (this.Source.SendSelectionCommandsToPreview ? this.Source.PreviewSelection : this.Source).IndexOf(item);//the collection is assumed to already use the correct order for visible handles
            return Contains(index);
        }

        /// <summary>
        /// Determines whether the specified index has been selected by this pattern.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns><c>true</c> if the specified index has been selected; otherwise, <c>false</c>.</returns>
        protected bool Contains(int index)
        {
            // A negative index never passes, even with the filter disabled.
            return index >= 0 && (!this.Enabled || this.Pattern[index]);
        }

        #region IEnumerable<THandle> Members

        public IEnumerator<THandle> GetEnumerator()
        {
            if (!this.Enabled)
            {
                return this.Source.GetEnumerator();
            }
            return this.Pattern.GetFilteredEnumerable(this.Source).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (!this.Enabled)
            {
                return this.Source.GetEnumerator();
            }
            return this.Pattern.GetFilteredEnumerable(this.Source).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Same filtering as GetEnumerator, applied to the source's handle/order pairs instead of
        /// the bare handles.
        /// </summary>
        public IEnumerable<HandleOrderPair<THandle>> GetHandleOrder()
        {
            if (!this.Enabled)
            {
                return this.Source.GetHandleOrder();
            }
            return this.Pattern.GetFilteredEnumerable(this.Source.GetHandleOrder());
        }

        #region IDisposable Members

        /// <summary>
        /// Only drops the source reference. Event handlers on this object are left attached.
        /// </summary>
        public void Dispose()
        {
            this.Source = null;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the Pattern is refreshed.
        /// </summary>
        public event EventHandler PatternRefreshed;

        /// <summary>
        /// Responsible for calling the PatternRefreshed delegate.
        /// </summary>
        protected void RefreshPatternSelect()
        {
            // With no source, only the PatternRefreshed event is raised.
            if (this.Source != null)
            {
                this.Source.RefreshSelected();

                // If the context handle no longer passes the pattern, it moves to the last handle
                // that does. LastOrDefault gives the default value when none pass.
                if (this.Source.ContextHandle != null && !this.Contains(this.Source.ContextHandle))
                {
                    this.Source.SetContextHandle(this.LastOrDefault());
                }
            }

            if (this.PatternRefreshed != null)
            {
                this.PatternRefreshed(this, new EventArgs());
            }
        }

        #endregion

        #region Modify Pattern


        /// <summary>
        /// Inverts the pattern. (i.e. all the selected elements will now be unselected and all the unselected elements will be selected)
        /// </summary>
        public void Invert()
        {
            if (this.Pattern != null)
            {
                this.Pattern.Invert();
                this.RefreshPatternSelect();
            }
        }

        /// <summary>
        /// Moves the pattern forward (this.Pattern.OffsetPattern(1)).
        /// </summary>
        public void Next()
        {
            if (this.Enabled)
            {
                // Steps the pattern by one position, with Source.Count as the extent.
                this.Pattern.OffsetPattern(1, false, this.Source.Count);
                this.RefreshPatternSelect();
            }
            else
            {
                // With no pattern, this only installs a single-true, non-repeating pattern and
                // does not offset it. Previous both installs the pattern and steps it back.
                this.Repeat = false;
                this.Pattern = new SelectionPattern(new bool[] { true });
            }
        }

        /// <summary>
        /// Moves the pattern back (this.Pattern.OffsetPattern(-1)).
        /// </summary>
        public void Previous()
        {
            // Unlike Next, this falls through after creating the pattern, so the new pattern is
            // offset by -1 right away.
            if (!this.Enabled)
            {
                this.Repeat = false;
                this.Pattern = new SelectionPattern(new bool[] { true });
            }
            this.Pattern.OffsetPattern(-1, false, this.Source.Count);
            this.RefreshPatternSelect();
        }

        /// <summary>
        /// Moves the pattern forward by the length (this.Pattern.OffsetPattern(thius.Pattern.Length)).
        /// </summary>
        public void JumpNext()
        {
            if (this.Enabled)
            {
                // Jumps by one whole pattern length. It passes true where Next and Previous pass
                // false.
                this.Pattern.OffsetPattern(Pattern.Length, true, this.Source.Count);
                this.RefreshPatternSelect();
            }
        }

        /// <summary>
        /// Moves the pattern back by the length (this.Pattern.OffsetPattern(-this.Pattern.Length)).
        /// </summary>
        public void JumpPrevious()
        {
            if (this.Enabled)
            {
                this.Pattern.OffsetPattern(-Pattern.Length, true, this.Source.Count);
                this.RefreshPatternSelect();
            }
        }
        /// <summary>
        /// Clears the pattern.
        /// </summary>
        public void ClearPattern()
        {
            // Assigning null goes through the Pattern setter, so it records a restore point,
            // disables the filter and refreshes the source.
            if (this.Enabled)
            {
                this.Pattern = null;
            }
        }
        #endregion


        #region ISelectionFilter implement


        /// <summary>
        /// An item that is already unselected stays unselected. A selected item stays selected only
        /// if its handle passes the pattern.
        /// </summary>
        public void Filter(HandleOrderPair<THandle> item, ref bool selected, out bool skip)
        {
            skip = false;

            if (selected)
            {
                selected = this.Contains(item.Handle);
            }
        }

        /// <summary>
        /// Uses the given index directly instead of looking the handle up in the source.
        /// </summary>
        public void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip)
        {
            skip = false;

            if (selected)
            {
                selected = this.Contains(index);
            }
        }

        #endregion


        /// <summary>
        /// The pattern never blocks clearing, toggling, adding, removing or randomizing. It only
        /// filters through Filter.
        /// </summary>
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

        public bool CanRandomize(HandleOrderPair<THandle> item, Weltezo.Acw.Titan.FixtureLocation itemLocation)
        {
            return true;
        }
    }
}
