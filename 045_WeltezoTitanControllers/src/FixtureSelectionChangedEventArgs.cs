/// <summary>
/// STRUCTURE ID: FixtureSelectionChangedEventArgs
/// DESCRIPTION:  Custom Event Args for when the Pending Fixture selection in the Controller changes
/// </summary>
using System;
using System.Collections.Generic;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Event Args for the fixture selection changed
    /// </summary>
    public class FixtureSelectionChangedEventArgs : EventArgs
    {

        #region Public Members

        /// <summary>
        /// Gets and Sets the list of Fixtures added to change the full selection
        /// </summary>
        public ICollection<HandleOrderPair<FixtureHandle>> FullSelectionAddedFixtures { get; set; }

        /// <summary>
        /// Gets and Sets the list of Fixtures removed to change the full selection
        /// </summary>
        public ICollection<HandleOrderPair<FixtureHandle>> FullSelectionRemovedFixtures { get; set; }

        /// <summary>
        /// Gets and Sets the list of Fixtures added to change the Pattern selection
        /// </summary>
        public ICollection<HandleOrderPair<FixtureHandle>> PatternAddedFixtures { get; set; }

        /// <summary>
        /// Gets and Sets the list of Fixtures removed  to change the Pattern selection
        /// </summary>
        public ICollection<HandleOrderPair<FixtureHandle>> PatternRemovedFixtures { get; set; }

        /// <summary>
        /// Gets and sets whether the order only has changed
        /// </summary>
        public bool EditOrderChanged { get; set; }

        #endregion

    }
}
