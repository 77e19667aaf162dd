using System;
using System.ComponentModel;

namespace Weltezo.Personality
{
	public static class BindingListExtensions
	{
		/// <summary>
		/// Move an item in a binding list to a new index
		/// </summary>
		public static void Move<T>(this BindingList<T> list, int oldIndex, int newIndex)
		{
			// Notification is switched off during the remove and insert so that bound views see a
			// single reset instead of two changes.
			bool raise = list.RaiseListChangedEvents;
			try
			{
				// Turn off notification while we move
				list.RaiseListChangedEvents = false;

				// store item
				T item = list[oldIndex];

				// remove it
				list.RemoveAt(oldIndex);

				// We've moved down one
				if (newIndex > oldIndex)
					newIndex--;

				// put it back in list
				list.Insert(newIndex, item);
			}
			finally
			{
				// Restore notification mode
				list.RaiseListChangedEvents = raise;

				// Tell list to reset
				list.ResetBindings();
			}
		}

		/// <summary>
		/// Move an item in a binding list to a new index
		/// </summary>
		public static void Move<T>(this BindingList<T> list, T item, int index)
		{
			// IndexOf returns -1 for an item not in the list, and the indexer then throws.
			list.Move(list.IndexOf(item), index);
		}
	}
}
