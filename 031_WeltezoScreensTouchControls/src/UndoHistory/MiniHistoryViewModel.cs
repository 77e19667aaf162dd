/*
 * Undo window view model that starts limited to three history entries.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;

namespace Weltezo.Screens.Touch.Controls.UndoHistory
{
	class MiniHistoryViewModel : UndoWindowViewModel
	{
		public MiniHistoryViewModel()
		{
			this.MaxNumberOfEntries = 3;
		}
	}
}
