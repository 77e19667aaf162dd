using System;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A Key to use for an Role Assignment, combining the Fixture Model Id and whether the assignment is for
    /// the whole fixture or for cell Lists
    /// </summary>
    [Serializable]
    public class AcwTypeGroupKey : Tuple<int, bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcwTypeGroupKey"/> class.
        /// </summary>
        /// <param name="fixtureModelId">The fixture model id.</param>
        /// <param name="cells">The cells.</param>
        public AcwTypeGroupKey(int fixtureModelId, bool cells)
            : base(fixtureModelId, cells) { }

        /// <summary>
        /// Gets the fixture model id.
        /// </summary>
        /// <value>The fixture model id.</value>
        public int FixtureModelId
        {
            // Backed by Tuple's Item1, so equality and hashing come from Tuple and two keys match
            // only when both the model id and the cells flag match.
            get { return Item1; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is for cells.
        /// </summary>
        /// <value><c>true</c> if this instance is for cells; otherwise, <c>false</c>.</value>
        public bool ForCells
        {
            // Kept with the model id in the Tuple, so whole-fixture and cell-list assignments for
            // one model land under separate keys.
            get { return Item2; }
        }
    }
}
