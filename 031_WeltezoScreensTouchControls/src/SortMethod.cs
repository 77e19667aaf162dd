/*
 * Compares CueFixtureViewModel rows for a DataGrid sort. It picks a comparison from the column
 * header text and multiplies the result by -1 for descending order.
 */
using Weltezo.Screens.Touch.ViewModels;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using static Weltezo.Screens.Touch.Controls.SortMethod;

namespace Weltezo.Screens.Touch.Controls
{
	public class SortMethod : IComparer
	{
		public delegate int CompareDelegate(CueFixtureViewModel a, CueFixtureViewModel b);
		private CompareDelegate compare;

		public SortMethod(ListSortDirection direction, DataGridColumn column, CueFixtureViewModel cueViewModel)
		{
			var dir = direction == ListSortDirection.Ascending ? 1 : -1;

			// The header is cast to string; other header types throw.
			switch((string)column.Header)
			{
				case "Number":
					// Numeric rather than text order, so "2.5" sorts before "10".
					compare = (a, b) => { return Convert.ToSingle(a.UserNumber).CompareTo(Convert.ToSingle(b.UserNumber)) * dir; };
					break;
				case "Order":
				{
						// When there is no view model (an empty grid) or it has no order set,
						// every pair compares equal and rows keep their order.
						if(cueViewModel != null && cueViewModel.Order != string.Empty)
						{
							// Order values are parsed as integers, so a non-numeric Order throws
							// during the sort.
							compare = (a, b) => { return Convert.ToInt32(a.Order).CompareTo(Convert.ToInt32(b.Order)) * dir; };
						}
						else
						{
							compare = (a, b) => { return 0; };
						}
					}

					break;

				default:
					// Unknown headers compare every pair as equal.
					compare = (a, b) => { return 0; };
					break;
			}  
		}

		int IComparer.Compare(object A, object B)
		{
			// Both arguments must be CueFixtureViewModel instances, otherwise the cast throws
			// InvalidCastException.
			return compare.Invoke((CueFixtureViewModel)A, (CueFixtureViewModel)B);
		}
	}
}
