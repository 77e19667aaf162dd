using Weltezo.Titan.Controllers.Undo;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    // The complete interface as required by Titan NET clients.
	public interface ISelectionControllerClient : ISelectionEditor, IUndoController
	{
		bool Active { get; set; }
		/// <summary>
		/// Get-only, so callers can only read whether undo snapshots are needed and cannot change
		/// it.
		/// </summary>
		bool RequiresHistorySnapshots { get; }
	}
}
