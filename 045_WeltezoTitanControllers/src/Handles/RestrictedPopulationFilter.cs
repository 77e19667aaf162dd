using System.Collections.Generic;
using System.Linq;
using System;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Represents a filter for a <see cref="HandleSelection"/> class that will filter the selection to be only within
    /// a passed in collection of handles.
    /// </summary>
    /// <typeparam name="THandle">A handle class</typeparam>
    public class RestrictedPopulationFilter<THandle> : ISelectionFilter<THandle> where THandle : Handle
    {
        private ICollection<THandle> population;
        public HandleSelection<THandle> Source { get; set; }

        /// <summary>
        /// Holds the collection of handles that represent the base population.
        /// </summary>
        public ICollection<THandle> Population
        {
            get 
            {
                return this.population; 
            }
            set 
            {
                this.population = value;
                // Assigning a population at once removes selected handles outside it, so Source
                // must be set first. Assigning null lifts the restriction without reselecting
                // anything.
                this.RestrictSelection();
            }
        }

        /// <summary>
        /// Restricts the items in the selection to be only those in the population
        /// </summary>
        private void RestrictSelection()
        {
            if (this.Population != null)
            {
                // The handles are copied into a list before removal so Source is not changed while
                // it is being enumerated.
                List<THandle> removeItems = new List<THandle>(this.Source.Where(item => this.Population.Contains(item) == false));

                this.Source.Remove(removeItems);
            }
        }

        /// <summary>
        /// Adds all the items from within the population into the source <see cref="HandleSelection"/> class.
        /// </summary>
        public void SelectAll()
        {
            if (this.Population != null)
            {
                this.Source.Add(this.Population, false);
            }
        }

        #region ISelectionFilter<THandle> Members
        public event EventHandler Invalidated;

        protected void RaiseInvalidated()
        {
            if (this.Invalidated != null)
            {
                this.Invalidated(this, EventArgs.Empty);
            }
        }

        public IEnumerable<HandleOrderPair<THandle>> Filter(IEnumerable<HandleOrderPair<THandle>> selection)
        {
            return selection;
        }

        public void FilterIndex(HandleOrderPair<THandle> item, float maxX, float maxY, ref int index)
        {
        }

        /// <summary>
        /// Leaves selected unchanged. The restriction is enforced only through CanAdd and when the
        /// population is assigned.
        /// </summary>
        public void Filter(HandleOrderPair<THandle> item, ref bool selected, out bool skip)
        {
            skip = false;
        }

        public void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip)
        {
            skip = false;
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
            // A null population allows every addition. Otherwise each check is a Contains on the
            // population collection.
            return this.Population == null || this.Population.Contains(item.Handle);
        }

        public bool CanRemove(HandleOrderPair<THandle> item)
        {
            return true;
        }

        public bool CanRandomize(HandleOrderPair<THandle> item, Acw.AcwFixtureLocation itemLocation)
        {
            return true;
        }
        #endregion
    }
}
