using System.Collections.Generic;

namespace Weltezo.Menus
{
    /// <summary>
    /// Handles the stack of menu items that are available through the touch wing buttons
    /// </summary>
    public class TouchStack : MenuStack
    {
        /// <summary>
        /// The stack is registered under the fixed touch stack id, so only one such stack is
        /// expected per menu manager.
        /// </summary>
        public TouchStack(MenuManager menuManager)
            : base(MenuManager.TouchStackId, menuManager)
        {
            // A minimum level of zero lets the touch stack be emptied completely, unlike stacks
            // that keep a root entry.
            this.MinimumStackLevel = 0;
        }

        /// <summary>
        /// Moves the focus back to the root level (keeping any latched screens at other levels)
        /// </summary>
        public override void ReturnToRootOrLatched()
        {
            int actualLevels;
            lock (this.menuStackLock)
            {
                // Only the count is read under the lock, so the move below works on a snapshot
                // that may already be stale.
                actualLevels = this.Stack.Count;
            }
            if (actualLevels > 0)
                MoveUpLevels(actualLevels);
        }

        /// <summary>
        /// Moves the focus back to the root level (keeping any latched screens at other levels)
        /// </summary>
        public override void ExitRootOrLatched()
        {
            int actualLevels;
            lock (this.menuStackLock)
            {
                actualLevels = this.Stack.Count;
            }

            // With an empty stack there is nothing to leave, so no move is attempted.
            if (actualLevels > 0)
                MoveUpLevels(actualLevels);
        }
    }
}
