/*
 * Presents a control-handle selection narrowed to the fixtures that a pattern-filtered fixture
 * selection currently holds, matching them by FixtureId. Enumeration walks Source and yields the
 * handles whose FixtureId appears in Fixtures, and the two Filter overloads apply the same test
 * while selection changes are processed, only ever clearing a selected flag. When Fixtures reports
 * PatternRefreshed, Source re-runs its selection. If its context handle then falls outside the
 * filter, the context moves to the last handle still visible. Dispose detaches from both
 * selections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Personality;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Handles.Custom;
using PowerCollections;
using Titan.Objects;
using Weltezo.Titan.Controllers.KeyboardInput;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Dynamically filters a control handle set, based on the state of a Pattern Selection.
    /// </summary>
    public class PatternFilteredControlHandleSelection : IDisposable, IEnumerable<FixtureControlHandle>, ISelectionFilter<FixtureControlHandle>
    {
        /// <summary>
        /// Backing field for Fixtures; assign through the property so the PatternRefreshed handler
        /// follows the instance.
        /// </summary>
        private PatternFilteredHandleSelection<FixtureHandle> fixtures;

        /// <summary>
        /// Gets or sets the source selection.
        /// </summary>
        /// <value>The source.</value>
        public HandleSelection<FixtureControlHandle> Source
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the fixtures.
        /// </summary>
        /// <value>The fixtures.</value>
        public PatternFilteredHandleSelection<FixtureHandle> Fixtures
        {
            get
            {
                return this.fixtures;
            }
            set
            {
                // Unhooks the old selection before hooking the new one; reassigning the same
                // instance does nothing, so the handler is never attached twice.
                if (this.fixtures != value)
                {
                    if (this.fixtures != null)
                    {
                        this.fixtures.PatternRefreshed -= fixtures_PatternRefreshed;
                    }

                    this.fixtures = value;

                    if (value != null)
                    {
                        this.fixtures.PatternRefreshed += fixtures_PatternRefreshed;
                    }
                }
            }
        }

        private void fixtures_PatternRefreshed(object sender, EventArgs e)
        {
            RefreshPatternSelect();
        }

        /// <summary>
        /// Refreshes the set of selected channels by reapplying the filter, to account for a change in the applied patterns.
        /// </summary>
        public void RefreshPatternSelect()
        {
            if (Source != null)
            {
                Source.RefreshSelected();
                // If no handle passes the filter, LastOrDefault yields null and that becomes the
                // context handle.
                if (Source.ContextHandle != null && !Contains(Source.ContextHandle))
                {
                    Source.SetContextHandle(this.LastOrDefault());
                }
            }
        }

        /// <summary>
        /// Determines whether the specified control is contains.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if the specified item contains; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(FixtureControlHandle item)
        {
            // Linear scan of Fixtures on each call; any handle sharing a FixtureId with a listed
            // fixture passes, whichever control of that fixture it is.
            return Fixtures.Any(h => h.FixtureId == item.FixtureId);
        }

        /// <summary>
        /// The index addresses Source in its unfiltered order, not this filtered view.
        /// </summary>
        protected bool Contains(int index)
        {
            var controlHandle = Source.ElementAt(index);
            return Contains(controlHandle);
        }

        #region IEnumerable<FixtureControlHandle> Members

        public IEnumerator<FixtureControlHandle> GetEnumerator()
        {
            // Evaluated lazily while enumerating, so the results reflect Fixtures at that moment.
            return Source.Where(h => Fixtures.Any(f => f.FixtureId == h.FixtureId)).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Source.Where(h => Fixtures.Any(f => f.FixtureId == h.FixtureId)).GetEnumerator();
        }

        #endregion
        
        #region IDisposable Members

        public void Dispose()
        {
            // Setting Fixtures to null goes through its setter, which removes the PatternRefreshed
            // handler.
            this.Source = null;
            this.Fixtures = null;
        }

        #endregion

        #region ISelectionFilter<FixtureControlHandle> Members

        /// <summary>
        /// Every selection operation is allowed; narrowing happens only in Filter.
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

        public bool CanRandomize(HandleOrderPair<FixtureControlHandle> item, FixtureLocation itemLocation)
        {
            return true;
        }

        /// <summary>
        /// Only narrows the selection: a selected handle stays selected if its fixture is in
        /// Fixtures, unselected handles are left alone, and nothing is skipped.
        /// </summary>
        public void Filter(HandleOrderPair<FixtureControlHandle> item, ref bool selected, out bool skip)
        {
            skip = false;
            if (selected)
            {
                selected = Contains(item.Handle);
            }
        }

        public void Filter(HandleOrderPair<FixtureControlHandle> item, int index, ref bool selected, out bool skip)
        {
            skip = false;
            if (selected)
            {
                selected = Contains(index);
            }
        }

        #endregion
    }
}
