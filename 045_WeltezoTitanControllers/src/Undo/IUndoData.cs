namespace Weltezo.Titan.Controllers.Undo
{
    /// <summary>
    /// The client state an undo controller puts in a restore point; only the controller that
    /// made it reads it back (Undo and Redo).
    /// </summary>
    public interface IUndoData
    {
    }
}
