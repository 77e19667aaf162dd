using Weltezo.Titan.Controllers.Undo;

namespace Weltezo.Titan.Controllers.Editor.Selection
{

    /// <summary>
    /// Represents a client of the selection controller.
    /// </summary>
    public interface ISelectionControllerClient : ISelectionEditor
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ISelectionControllerClient"/> is active.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        bool Active { get; set; }

        /// <summary>
        /// Read-only flag saying whether this client needs history snapshots.
        /// </summary>
        bool RequiresHistorySnapshots { get; }
    }
}
