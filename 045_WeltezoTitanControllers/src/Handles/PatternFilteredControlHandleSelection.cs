/*
 * Narrows a selection of fixture control handles to those whose fixture id appears in a
 * pattern-filtered fixture selection. Enumeration and Contains both match by FixtureId against
 * Fixtures. When Fixtures raises PatternRefreshed, the source selection is refreshed and a context
 * handle that fell outside the filter is replaced. As a selection filter it allows every operation
 * and only narrows items that are being selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Acts as a filter for a FixtureControlHandle selection
    /// </summary>
    public class PatternFilteredControlHandleSelection : IDisposable, IEnumerable<FixtureControlHandle>, ISelectionFilter<FixtureControlHandle>
    {
        private PatternFilteredHandleSelection<FixtureHandle> fixtures;

        public HandleSelection<FixtureControlHandle> Source
        {
            get;
            set;
        }

        public PatternFilteredHandleSelection<FixtureHandle> Fixtures
        {
            get { return this.fixtures; }
            set
            {
                if(this.fixtures != value)
                {
                    // Unhooks the old fixture selection before the swap so it can no longer
                    // trigger refreshes here, and assigning null detaches without hooking anything
                    // new.
                    if (this.fixtures != null)
                    {
                        this.fixtures.PatternRefreshed -= new EventHandler(fixtures_PatternRefreshed);
                    }

                    this.fixtures = value;

                    if (value != null)
                    {
                        this.fixtures.PatternRefreshed += new EventHandler(fixtures_PatternRefreshed);
                    }
                }
            }
        }

        #region Fixture events
        
        void fixtures_PatternRefreshed(object sender, EventArgs e)
        {
            this.RefreshPatternSelect();
        }

        public void RefreshPatternSelect()
        {
            if(this.Source == null)
            {
                return;
            }

            this.Source.RefreshSelected();
            // A null context handle is left null. A context handle outside the filter is replaced
            // by the last source handle that passes, or by null when none pass.
            if(this.Source.ContextHandle != null && this.Contains(this.Source.ContextHandle) == false)
            {
                this.Source.SetContextHandle(this.LastOrDefault());
            }
        }

        #endregion Fixture events

        #region Contains Methods

        public bool Contains(FixtureControlHandle item)
        {
            // Matches by fixture id rather than by handle identity, and enumerates Fixtures again
            // on each call.
            return this.Fixtures.Any(h => h.FixtureId == item.FixtureId);
        }

        protected bool Contains(int index)
        {
            // The index is a position in Source, not in this filtered view, and ElementAt throws
            // when it is out of range.
            var item = this.Source.ElementAt(index);
            return this.Contains(item);
        }
        #endregion Contains Methods

        #region Enumerator Methods

        public IEnumerator<FixtureControlHandle> GetEnumerator()
        {
            // Runs lazily in Source order, and each source handle starts a fresh scan of Fixtures.
            return this.Source.Where(h => this.Fixtures.Any(f => f.FixtureId == h.FixtureId)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Source.Where(h => this.Fixtures.Any(f => f.FixtureId == h.FixtureId)).GetEnumerator();
        }
        #endregion Enumerator Methods

        #region IDisposable Members

        /// <summary>
        /// Performs tasks associated with freeing, releasing, or resetting resources.
        /// </summary>
        /// <remarks>
        /// This method releases the Source and disconnects from the fixture pattern events.
        /// Ensure that when this object is disposed it is not referenced by anything else, NULL
        /// pointers will be thrown.
        /// </remarks>
        public void Dispose()
        {
            this.Source = null;
            // Going through the setter unsubscribes from PatternRefreshed.
            this.Fixtures = null;
        }
        #endregion IDisposable Members

        #region ISelectionFilter<FixtureControlHandle> Members

        public event EventHandler Invalidated;

        protected void RaiseInvalidated()
        {
            if (this.Invalidated != null)
            {
                this.Invalidated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every Can check returns true, so this filter never blocks an operation.
        /// </summary>
        public bool CanClear()
        {
            return true;
        }

        public bool CanToggle(HandleOrderPair<FixtureControlHandle> item)
        {
            return true;
        }

        public bool CanAdd(HandleOrderPair<FixtureControlHandle> item)
        {
            return true;
        }

        public bool CanRemove(HandleOrderPair<FixtureControlHandle> item)
        {
            return true;
        }

        public bool CanRandomize(HandleOrderPair<FixtureControlHandle> item, AcwFixtureLocation itemLocation)
        {
            return true;
        }

        public void Filter(HandleOrderPair<FixtureControlHandle> item, ref bool selected, out bool skip)
        {
            skip = false;
            if(selected)
            {
                // Only a pending selection is narrowed. A true value becomes false when the
                // handle's fixture is outside Fixtures, and a deselection passes through
                // unchanged.
                selected = this.Contains(item.Handle);
            }
        }

        public void Filter(HandleOrderPair<FixtureControlHandle> item, int index, ref bool selected, out bool skip)
        {
            skip = false;
            if(selected)
            {
                // Applies the same rule by position, so index 2 tests the third handle of Source.
                selected = Contains(index);
            }
        }

        public IEnumerable<HandleOrderPair<FixtureControlHandle>> Filter(IEnumerable<HandleOrderPair<FixtureControlHandle>> selection)
        {
            // Returns the selection unchanged, because narrowing happens per item in the Filter
            // overloads.
            return selection;
        }

        /// <summary>
        /// Leaves the index as the caller set it.
        /// </summary>
        public void FilterIndex(HandleOrderPair<FixtureControlHandle> item, float maxX, float maxY, ref int index)
        {
        }

        #endregion ISelectionFilter<FixtureControlHandle> Members
    }
}
