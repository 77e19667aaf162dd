/*
 * While an instance is undisposed, the current thread's transaction drops undo operations. Both
 * creating and disposing the instance need a context transaction on the thread.
 */
using System;

namespace Weltezo.Data.Undo
{
    public class UndoBlock : IDisposable
    {
        public UndoBlock()
        {
            TransactionContext.GetContextTransaction().AddUndoBlock(this);
        }

        public void Dispose()
        {
            TransactionContext.GetContextTransaction().RemoveUndoBlock(this);
        }
    }
}
