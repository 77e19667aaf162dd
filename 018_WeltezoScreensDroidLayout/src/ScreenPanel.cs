/*
 * A linear layout that places cells by index and keeps maps keyed on that index: the view in each
 * cell and the size rule last set for it, plus area Guids exposed through AreaIds. Size rules
 * become LinearLayout parameters using the panel's orientation at the moment they are applied, and
 * a rule stored for an index is reapplied when a new view is added there. Removing a view empties
 * its slot rather than dropping it, and disposal detaches or disposes every recorded view.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Droid.Layout
{
    public class ScreenPanel : LinearLayout, IScreenPanel
    {
		private struct LayoutOptions
		{
			public SizeType Type { get; set; }
			public float Size { get; set; }
		}
		
		private Dictionary<int, Guid> areaIds = new Dictionary<int, Guid>();
		private Dictionary<int, View> cellPositions = new Dictionary<int, View>();
		private Dictionary<int, LayoutOptions> cellLayouts = new Dictionary<int, LayoutOptions>();

		public ScreenPanel (Context context) : base(context)
		{
		}
		
		public Dictionary<int, Guid> AreaIds
		{
			get
			{
				return areaIds;
			}
			set
			{
				areaIds = value;
			}
		}
		
		public void Add(View control, int index)
		{
			// Default when no rule is stored: fill the parent with weight 1, sharing space equally
			// with other weighted cells.
			var layoutParam = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent, 1.0f);
			LayoutOptions layout;

			if (cellLayouts.TryGetValue(index, out layout))
			{
				SetLayoutParams(layout.Type, layout.Size, layoutParam);
			}
			
			control.LayoutParameters = layoutParam;
			
			// AddView inserts at that child position, so the index must not exceed the current
			// child count.
			AddView(control, index);
			
			cellPositions[index] = control;
		}
		
		/// <summary>
		/// Requires a non-null view at index and changes that view's existing parameters in place
		/// before storing the rule.
		/// </summary>
		public void SetLayout(int index, SizeType sizeType, float size)
		{
			var layoutParam = (LayoutParams)cellPositions[index].LayoutParameters;
			
			SetLayoutParams(sizeType, size, layoutParam);

			cellLayouts[index] = new LayoutOptions { Type = sizeType, Size = size };
		}

		private void SetLayoutParams(SizeType sizeType, float size, LayoutParams layoutParams)
		{
			switch (sizeType)
			{
				// Dips are converted to pixels for the current density, e.g. 100 at density 2.0
				// gives 200 px; weight 0 keeps the cell from growing.
				case SizeType.Absolute:
				
					if (Orientation == Android.Widget.Orientation.Horizontal)
					{
						layoutParams.Width = (int)TypedValue.ApplyDimension (ComplexUnitType.Dip, size, this.Resources.DisplayMetrics);
						layoutParams.Height = LayoutParams.MatchParent;
					}
					else
					{
						layoutParams.Width = LayoutParams.MatchParent;
						layoutParams.Height = (int)TypedValue.ApplyDimension (ComplexUnitType.Dip, size, this.Resources.DisplayMetrics);
					}
				
					layoutParams.Weight = 0;
					
					break;
				
				case SizeType.AutoSize:
				
					// AutoSize and Default both wrap their content. Default (no size given) also
					// takes weight 1 of the leftover space, while AutoSize takes none.
					if (Orientation == Android.Widget.Orientation.Horizontal)
					{
						layoutParams.Width = LayoutParams.WrapContent;
						layoutParams.Height = LayoutParams.MatchParent;
					}
					else
					{
						layoutParams.Width = LayoutParams.MatchParent;
						layoutParams.Height = LayoutParams.WrapContent;
					}
				
					layoutParams.Weight = 0;
					
					break;
				
				case SizeType.Default:
				
					if (Orientation == Android.Widget.Orientation.Horizontal)
					{
						layoutParams.Width = LayoutParams.WrapContent;
						layoutParams.Height = LayoutParams.MatchParent;
					}
					else
					{
						layoutParams.Width = LayoutParams.MatchParent;
						layoutParams.Height = LayoutParams.WrapContent;
					}
				
					layoutParams.Weight = 1;
					
					break;
				
				// The main-axis size is 0 so the weight alone decides it: cells at 25 and 75 get
				// weights 0.25 and 0.75 and split the space 1:3.
				case SizeType.Percent:
				
					if (Orientation == Android.Widget.Orientation.Horizontal)
					{
						layoutParams.Width = 0;
						layoutParams.Height = LayoutParams.MatchParent;
					}
					else
					{
						layoutParams.Width = LayoutParams.MatchParent;
						layoutParams.Height = 0;
					}
				
					layoutParams.Weight = (size / 100);
					
					break;
				}
		}
		
		/// <summary>
		/// Returns null both for an index never used and for a slot emptied by Remove.
		/// </summary>
		public View GetControlAtPosition(int index)
		{
			View control = null;
			
			cellPositions.TryGetValue(index, out control);
			
			return control;
		}

		internal void Remove(View control)
		{
			// The child position is used only when the control is not in cellPositions; otherwise
			// the recorded cell index wins.
			var index = IndexOfChild(control);
			
			foreach (var cell in cellPositions)
			{
				if (cell.Value == control)
				{
					index = cell.Key;
					break;
				}
			}
			
			// Sets the slot to null instead of removing it, so the index stays known. The index
			// is the one the control was added at.
			cellPositions[index] = null;
			
			RemoveView(control);
		}

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// IDetachable views are released through Detach, other views are disposed; the cell maps
		/// are then cleared, while AreaIds is kept.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			IsDisposed = true;
			
			foreach (var control in cellPositions)
			{
				if (control.Value != null && control.Value is IDetachable)
				{
					((IDetachable)control.Value).Detach();
				}
				else if (control.Value != null && control.Value is IDisposable)
				{
					control.Value.Dispose();
				}
			}

			cellPositions.Clear();
			
			cellLayouts.Clear();

			base.Dispose(disposing);
		}
	}
}
