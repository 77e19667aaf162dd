/*
 * Decides for each LayoutWindow whether it is fully visible, partly visible or hidden by sweeping
 * across window edges. The constructor turns every window into column and row edges sorted by
 * position. ScanX walks the column edges, keeping the windows spanning the current column, and for
 * each column ScanY walks the row edges the same way. ScanCell then looks at the windows covering
 * both and treats the one with the smallest Depth, the earliest in the input, as on top.
 * SetVisibilities maps the two resulting sets to each window's Visible value.
 */
namespace Weltezo.Screens.Layout.Stack
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Weltezo.General.ExceptionHandling;

	internal class VisibilityGrid
	{
		/// <summary>
		/// Leading edges move right by aTinyBit*Depth+aReallyTinyBit and trailing edges move left
		/// by aTinyBit*Depth, so coincident edges sort in a fixed order. Windows at depths 0 and 1
		/// both starting at 0.5 get leading edges at 0.50001 and 0.50011. A window ending at 0.5
		/// next to one starting there gets its trailing edge first, so touching windows share no
		/// cell.
		/// </summary>
		const double aTinyBit = 0.0001;
		const double aReallyTinyBit = 0.00001;

		public VisibilityGrid(IEnumerable<LayoutWindow> windows)
		{
			columnEdges = new List<GridSplit>(windows.Count() * 2);
			rowEdges = new List<GridSplit>(columnEdges.Count);

			int i = 0;
			foreach(var w in windows) {
				columnEdges.Add(new GridSplit {
					LeadingEdge = true,
					Position = w.Left + aTinyBit * i + aReallyTinyBit,
					Window = w,
					Depth = i
				});
				columnEdges.Add(new GridSplit {
					LeadingEdge = false,
					Position = w.Right - aTinyBit * i,
					Window = w,
					Depth = i
				});
				rowEdges.Add(new GridSplit {
					LeadingEdge = true,
					Position = w.Top + aTinyBit * i + aReallyTinyBit,
					Window = w,
					Depth = i
				});
				rowEdges.Add(new GridSplit {
					LeadingEdge = false,
					Position = w.Bottom - aTinyBit * i,
					Window = w,
					Depth = i
				});

				i++;
			}

			columnEdges.Sort((x, y) => x.Position.CompareTo(y.Position));
			rowEdges.Sort((x, y) => x.Position.CompareTo(y.Position));

			// Every window starts in the all-cells-on-top set and is removed the first time
			// another window lies above it in some cell.
			onTopInEveryCellTheyAreIn = new HashSet<LayoutWindow>(windows);
			this.windows = windows.ToList();
		}

		private HashSet<LayoutWindow> onTopInAtLeastOneCell = new HashSet<LayoutWindow>();
		private HashSet<LayoutWindow> onTopInEveryCellTheyAreIn;

		public void SetVisibilities(bool layoutMode)
		{
			ScanX();

			foreach (var w in windows) {
				// A window on top everywhere it appears is Visible, or Partial in layout mode; on
				// top somewhere gives Partial; never on top gives Hidden.
				if (onTopInEveryCellTheyAreIn.Contains(w)) {
					w.Visible = layoutMode ? LayoutWindow.Visibility.Partial : LayoutWindow.Visibility.Visible;
				} else if (onTopInAtLeastOneCell.Contains(w)) {
                    w.Visible = LayoutWindow.Visibility.Partial;
				} else {
                    w.Visible = LayoutWindow.Visibility.Hidden;
				}
			}
		}

		private void ScanX()
		{
			var xTing = new SortedList<int, LayoutWindow>();
			var closedBeforeOpened = new HashSet<LayoutWindow>();
			GridSplit prev = null;
			foreach (var edge in columnEdges) {
				// A gap wider than AreCloseEnough allows between a trailing edge and the next
				// leading edge is scanned too, using the windows still open.
				if (prev != null && !prev.LeadingEdge && edge.LeadingEdge &&
					!AreCloseEnough(prev, edge)) {
					ScanY(xTing.Values);
				}

				// A leading edge adds the window before scanning and a trailing edge scans before
				// removing it, so each window's span is scanned with the window present. The
				// SortedList keys by Depth, so its values run from the smallest Depth upward.
				if (edge.LeadingEdge) {
					// A window whose trailing edge sorted before its leading edge, as when its
					// width is smaller than its nudges, is never added.
					if (!closedBeforeOpened.Contains(edge.Window)) {
						xTing.Add(edge.Depth, edge.Window);
					}
					ScanY(xTing.Values);
				} else {
					ScanY(xTing.Values);
					var index = xTing.IndexOfValue(edge.Window);
					if (index >= 0) {
						xTing.RemoveAt(index);
					} else {
						closedBeforeOpened.Add(edge.Window);
					}
				}

				prev = edge;
			}
		}

		private bool AreCloseEnough(GridSplit left, GridSplit right)
		{
			// Edges less than 2*(0.0001+0.00001) = 0.00022 apart count as one position, so no
			// empty gap between them is scanned.
			return right.Position - left.Position < 2 * (aTinyBit + aReallyTinyBit);
		}

		private void ScanY(IEnumerable<LayoutWindow> xTing)
		{
			var yTing = new SortedList<int, LayoutWindow>();
			GridSplit prev = null;

			foreach (var edge in rowEdges) {
				if (prev != null && !prev.LeadingEdge && edge.LeadingEdge &&
					!AreCloseEnough(prev, edge)) {
					ScanCell(xTing, yTing.Values);
				}

				// Same add-then-scan and scan-then-remove order as ScanX, applied to row edges.
				if (edge.LeadingEdge) {
					yTing.Add(edge.Depth, edge.Window);
					ScanCell(xTing, yTing.Values);
				} else {
					ScanCell(xTing, yTing.Values);
					yTing.RemoveAt(yTing.IndexOfValue(edge.Window));
				}

				prev = edge;
			}

		}

		// This cell has a list of windows sorted by "back zorder" from back-to-front.
		private void ScanCell(IEnumerable<LayoutWindow> xTing, IEnumerable<LayoutWindow> yTing) {
			var first = true;

			// You have to pick out the highest-in-zorder of the windows that intersect this cell.
			foreach (var top in xTing.Intersect(yTing)) {
				// Intersect keeps the order of xTing, which is ascending Depth, so the first
				// window has the smallest Depth and every later one is covered in this cell.
				if (first) {
					onTopInAtLeastOneCell.Add(top);
					first = false;
				} else {
					onTopInEveryCellTheyAreIn.Remove(top);
				}
			}
		}

		private List<LayoutWindow> windows;
		private List<GridSplit> columnEdges;
		private List<GridSplit> rowEdges;

		private class GridSplit
		{
			public double Position { get; set; }

			public bool LeadingEdge { get; set; }

			public LayoutWindow Window { get; set; }

			public int Depth { get; set; }

			public override string ToString()
			{
				// Shows the position to three decimals, < for a leading edge or > for a trailing
				// edge, then the depth and the window id.
				return string.Format("{0,6:0.000}{1} {2,2} {3}", Position, LeadingEdge ? "<" : ">", Depth, Window.Id);
			}
		}
	}
}
