using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Undo
{
    // Undo/redo
    public interface IUndoController
    {
        /// <summary>
        /// Creates an undo snapshot of the current client state so that it can be rolled back on demand.
        /// </summary>
        /// <param name="type">The type of restore point to create, if not the default.</param>
        /// <returns>Undo data object reference.</returns>
        IUndoData CreateRestorePoint(AcwRestoreType type);

        /// <summary>
        /// Rolls back the current client state to the required undo state.
        /// </summary>
        /// <param name="restorePointData">The data used to restore to.</param>
        void Undo(IUndoData restorePointData);

        /// <summary>
        /// Applies new client state again.
        /// </summary>
        /// <param name="restorePointData">The data used to reapply.</param>
        void Redo(IUndoData restorePointData);
    }
}
