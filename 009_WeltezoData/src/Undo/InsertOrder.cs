namespace Weltezo.Data.Undo
{
    /// <summary>
    /// Begining places an undo operation ahead of the others in the same transaction, so it is
    /// undone last.
    /// </summary>
    public enum InsertOrder
    {
        /// <summary>
        /// At the end along with any previous undo operations from earlier.
        /// </summary>
        End = 0,

        /// <summary>
        /// At the begining befor all undoes within a transaction.
        /// </summary>
        Begining= 1
    }
}
