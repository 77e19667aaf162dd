/*
 * Limits a HandleSelection to a given collection of handles. Assigning Population removes from
 * Source any selected handle outside the new collection, and CanAdd refuses handles outside it
 * afterwards. A null population removes the limit. Filter never changes the selected flag or
 * skips, so the restriction acts only through CanAdd and the removal done when Population is set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Handles
{
    public class RestrictedPopulationFilter<THandle> : ISelectionFilter<THandle>
        where THandle : Handle
    {
        public HandleSelection<THandle> Source { get; set; }

        private ICollection<THandle> population;
        public ICollection<THandle> Population
        {
            get { return this.population; }
            set
            {
                this.population = value;
                // Source must be set before a non-null population is assigned, because the
                // restriction reads it right away.
                this.RestrictSelection();
            }
        }

        private void RestrictSelection()
        {
            if (this.Population != null)
            {
                // The matches are copied into a list first, so Source is not changed while it is
                // being enumerated.
                var removed = new List<THandle>(this.Source.Where(item => !this.Population.Contains(item)));
                this.Source.Remove(removed);
            }
        }

        /// <summary>
        /// Adds the whole population to the source. With no population set, it does nothing.
        /// </summary>
        public void SelectAll()
        {
            if (this.Population != null)
            {
                this.Source.Add(this.Population);
            }
        }

        #region ISelectionFilter<THandle> Members

        /// <summary>
        /// Both overloads leave the selected flag as they found it and never skip.
        /// </summary>
        public void Filter(HandleOrderPair<THandle> item, ref bool selected, out bool skip)
        {
            skip = false;
        }

        public void Filter(HandleOrderPair<THandle> item, int p, ref bool selected, out bool skip)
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

        /// <summary>
        /// With no population, any item can be added. Otherwise only handles in the population
        /// pass.
        /// </summary>
        public bool CanAdd(HandleOrderPair<THandle> item)
        {
            return (this.Population == null || this.Population.Contains(item.Handle));
        }

        public bool CanRemove(HandleOrderPair<THandle> item)
        {
            return true;
        }

        public bool CanRandomize(HandleOrderPair<THandle> item, Weltezo.Acw.Titan.FixtureLocation itemLocation)
        {
            return true;
        }

        #endregion
    }
}
