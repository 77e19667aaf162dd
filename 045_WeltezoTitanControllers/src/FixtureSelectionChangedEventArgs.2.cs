/*
 * Carries one fixture selection change as event data: the ordered fixture pairs added to and
 * removed from the full selection and from the pattern, plus a flag telling whether the edit order
 * changed.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;

    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;

    public class FixtureSelectionChangedEventArgs : EventArgs
    {
        #region Public Properties

        public ICollection<HandleOrderPair<FixtureHandle>> FullSelectionAddedFixtures { get; set; }

        public ICollection<HandleOrderPair<FixtureHandle>> FullSelectionRemovedFixtures { get; set; }

        public ICollection<HandleOrderPair<FixtureHandle>> PatternAddedFixtures { get; set; }

        public ICollection<HandleOrderPair<FixtureHandle>> PatternRemovedFixtures { get; set; }

        public bool EditOrderChanged { get; set; }

        #endregion
    }
}
