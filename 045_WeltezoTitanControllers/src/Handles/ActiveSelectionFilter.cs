/*
 * Gates a handle selection with an on/off switch: while the switch is inactive, Filter marks each
 * item to be skipped. The Active setter sets a clear flag, asks Source to refresh its selection,
 * and resets the flag in a finally block. Only Filter calls made during that refresh deselect
 * items, which happens when the filter is switched off. The Can checks allow everything, and the
 * bulk Filter returns the selection unchanged.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Handles
{
	public class ActiveSelectionFilter<THandle> : ISelectionFilter<THandle> where THandle : Handle
	{
		private bool active;
		private bool clear;
		
		public bool Active
		{
			get { return active; }
			set
			{
				// Setting the same value again does nothing, so no refresh or clearing happens.
				if (active != value)
				{
					active = value;
					clear = !active;
					try
					{
						if (Source != null) Source.RefreshSelected();
					}
					finally
					{
						clear = false;
					}
				}
			}
		}

		public HandleSelection<THandle> Source { get; set; }

		public void Filter(HandleOrderPair<THandle> item, ref bool selected, out bool skip)
		{
			if (clear)
			{
				selected = false;
				skip = false;
				return;
			}
			// Leaves selected as passed in; skip is true whenever the filter is inactive.
			skip = !Active;
		}

		public event EventHandler Invalidated;

		protected void RaiseInvalidated()
		{
			if (Invalidated != null)
				Invalidated(this, EventArgs.Empty);
		}


		public IEnumerable<HandleOrderPair<THandle>> Filter(IEnumerable<HandleOrderPair<THandle>> selection)
		{
			return selection;
		}

		public void FilterIndex(HandleOrderPair<THandle> item, float maxX, float maxY, ref int index)
		{
		}

		/// <summary>
		/// Ignores the index and gives the same result as the three-argument overload.
		/// </summary>
		public void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip)
		{
			Filter(item, ref selected, out skip);
		}

		public bool CanClear()
		{
			return true;
		}

		public bool CanToggle(HandleOrderPair<THandle> item)
		{
			return true;
		}

		public bool CanAdd(HandleOrderPair<THandle> item)
		{
			return true;
		}

		public bool CanRemove(HandleOrderPair<THandle> item)
		{
			return true;
		}

		public bool CanRandomize(HandleOrderPair<THandle> item, AcwFixtureLocation itemLocation)
		{
			return true;
		}
	}
}
