using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Undo
{
    /// <summary>
    /// Implemented by the object that is able to create and restore from undo points
    /// </summary>
    public interface IUndoController
    {
        /// <summary>
        /// Create a new restore point of the specified type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        IUndoData CreateRestorePoint(AcwRestoreType type);

        /// <summary>
        /// Undo to a particular restore point
        /// </summary>
        /// <param name="restorePointData"></param>
        void Undo(IUndoData restorePointData);
        /// <summary>
        /// Redo to a particular restore point
        /// </summary>
        /// <param name="restorePointData"></param>
        void Redo(IUndoData restorePointData);
    }
}
