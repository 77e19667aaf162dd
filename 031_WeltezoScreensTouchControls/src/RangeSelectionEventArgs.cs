/*
 * Event data for a selection over handles, given either as a start and end handle or as an
 * explicit list plus a start handle. The field the chosen constructor does not set stays null, as
 * all three do with the empty constructor. Preview is a separate flag set by the sender.
 */
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.Controls
{
	public class RangeSelectionEventArgs : System.EventArgs
	{
		private Handle startHandle;
		private Handle endHandle;

		private List<Handle> handleList;

		public RangeSelectionEventArgs(Handle startIndexHandle, Handle endIndexHandle)
		{
			startHandle = startIndexHandle;
			endHandle = endIndexHandle;
		}

		/// <summary>
		/// Sets no end handle, so EndHandle is null unless assigned later.
		/// </summary>
		public RangeSelectionEventArgs(List<Handle> selectionList, Handle startIndexHandle)
		{
			handleList = selectionList;
			startHandle = startIndexHandle;
		}

		public RangeSelectionEventArgs()
		{
		}

		public Handle StartHandle
		{
			get
			{
				return startHandle;
			}
			set
			{
				startHandle = value;
			}
		}

		public Handle EndHandle
		{
			get
			{
				return endHandle;
			}
			set
			{
				endHandle = value;
			}
		}

		public List<Handle> HandleList
		{
			get
			{
				return handleList;
			}
			set
			{
				handleList = value;
			}
		}

		public bool Preview { get; set; }
	}
}
