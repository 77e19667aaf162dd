/*
 * Sorts each layout window into fully visible, partially visible or hidden by sweeping its edges.
 * Each window gets a depth from its position in the input, lowest on top, and becomes leading and
 * trailing splits on both axes, sorted by position. SetVisibilities sweeps the column splits, and
 * for each column sweeps the row splits of the windows spanning it. In each cell that results, the
 * window with the lowest depth is on top. A window on top in every cell it occupies is Visible
 * (Overlapping under an overlay), one on top in only some cells is Partial, and any other is
 * Hidden.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Weltezo.Screens.Layout.Stack
{
    class VisibilityGrid
    {
        List<GridSplit> columnEdges;
        List<GridSplit> rowEdges;
        HashSet<LayoutWindow> onTopInEveryCellTheyAreIn;
        List<LayoutWindow> windows;
        /// <summary>
        /// Only grows as cells are scanned, while onTopInEveryCellTheyAreIn starts full and only
        /// shrinks.
        /// </summary>
        HashSet<LayoutWindow> onTopInAtLeastOneCell = new HashSet<LayoutWindow>();

        const double aTinyBit = 0.0001;
        const double aReallyTinyBit = 0.00001;

        public VisibilityGrid(IEnumerable<LayoutWindow> windows)
        {
            columnEdges = new List<GridSplit>(windows.Count()*2);
            rowEdges = new List<GridSplit>(columnEdges.Count);
            int depth =  0;
            foreach (LayoutWindow window in windows)
            {
                // Leading edges move inward by aTinyBit per depth level plus aReallyTinyBit, and
                // trailing edges by aTinyBit per level, so windows that only touch do not share a
                // cell. For example, with A (depth 0) ending at 100 and B (depth 1) starting at
                // 100, A closes at 100 and B opens at 100.00011.
                columnEdges.Add(new GridSplit
                {
                    LeadingEdge = true, Position = window.Left + aTinyBit * depth + aReallyTinyBit, Window = window, Depth=depth
                });
                columnEdges.Add(new GridSplit
                {
                    LeadingEdge = false, Position = window.Right - aTinyBit * depth, Window = window, Depth=depth
                });

                rowEdges.Add(new GridSplit
                {
                    LeadingEdge = true, Position = window.Top + aTinyBit * depth + aReallyTinyBit, Window = window, Depth=depth
                });
                rowEdges.Add(new GridSplit
                {
                    LeadingEdge = false, Position = window.Bottom - aTinyBit * depth, Window = window, Depth=depth
                });
                depth++;
            }

            //sort the splits so we can scan
            columnEdges.Sort((x, y) => x.Position.CompareTo(y.Position));
            rowEdges.Sort((x, y) => x.Position.CompareTo(y.Position));

            // Every window starts as top in all its cells and is demoted once ScanCell finds it
            // beneath another.
            onTopInEveryCellTheyAreIn = new HashSet<LayoutWindow>(windows);
            this.windows = windows.ToList();
        }

        public void SetVisibilities(OverlayModes overlayModes)
        {
            ScanX();

            foreach(var window in this.windows)
            {
                if (onTopInEveryCellTheyAreIn.Contains(window))
                    window.Visible = (overlayModes == OverlayModes.None)
                                     ? LayoutWindow.Visibility.Visible
                                     : LayoutWindow.Visibility.Overlapping;
                else
                    if (onTopInAtLeastOneCell.Contains(window))
                        window.Visible = LayoutWindow.Visibility.Partial;
                    else
                        window.Visible = LayoutWindow.Visibility.Hidden;
            }
        }

        void ScanX()
        {
            //  we can't use a dictonary because, due to a bugissue in PP, LayoutWindow doesn't override Equals
            //  so we key on the depth, which is unique.
            SortedList<int, LayoutWindow> xTing = new SortedList<int,LayoutWindow>();
            GridSplit prev  = null;
            foreach (var ix in columnEdges)
            {
                // A trailing split followed by a leading split farther away than the margin
                // encloses a real gap. That gap is scanned as its own column, using the windows
                // still open, before the new window is added.
                if (prev != null && !prev.LeadingEdge && ix.LeadingEdge && !AreCloseEnough(prev, ix))
                    ScanY(xTing.Values);

                if (ix.LeadingEdge)
                {
                    // A leading window joins before the scan and a trailing window leaves after
                    // it, so every scanned column includes the window whose edge bounds it.
                    xTing.Add(ix.Depth, ix.Window);
                    ScanY(xTing.Values);
                }
                else
                {
                    ScanY(xTing.Values);
                    // IndexOfValue returns -1 when the window is not in the open set, and then
                    // nothing is removed.
                    int i = xTing.IndexOfValue(ix.Window);
                    if (i != -1)
                        xTing.RemoveAt(i);
                }

                prev = ix;
            }
        }

        private bool AreCloseEnough(GridSplit left, GridSplit right)
        {
            const double tinyBitMargin = 0.00022;

            // The touching A and B edges above differ by 0.00011, which is under this margin, so
            // no separate gap column is scanned between them.
            return (right.Position - left.Position) < tinyBitMargin;
        }

        /// <summary>
        /// Mirrors ScanX on the row splits, limited to the windows spanning the current column;
        /// each call builds a fresh open set.
        /// </summary>
        void ScanY(IEnumerable<LayoutWindow> xTing)
        {
            SortedList<int, LayoutWindow> yTing = new SortedList<int, LayoutWindow>();

            GridSplit prev  = null;
            foreach (var yBit in rowEdges)
            {
                if (prev != null && !prev.LeadingEdge && yBit.LeadingEdge && !AreCloseEnough(prev, yBit))
                    ScanCell(xTing, yTing.Values);


                if (yBit.LeadingEdge)
                {
                    yTing.Add(yBit.Depth, yBit.Window);
                    ScanCell(xTing, yTing.Values);
                }
                else
                {
                    ScanCell(xTing, yTing.Values);
                    int i = yTing.IndexOfValue(yBit.Window);
                    if (i != -1)
                        yTing.RemoveAt(i);
                }

                prev = yBit;
            }
        }

        void ScanCell(IEnumerable<LayoutWindow> xTing, IEnumerable<LayoutWindow> yTing)
        {
            bool first = true;
            // Intersect keeps xTing's order, and its SortedList values run by ascending depth, so
            // the first window yielded is the topmost in the cell.
            foreach (var window in xTing.Intersect(yTing))
            {
                if (first)
                {
                    onTopInAtLeastOneCell.Add(window);
                    first = false;
                }
                else
                    onTopInEveryCellTheyAreIn.Remove(window);
           }
        }

        class GridSplit
        {
            public double Position { get; set; }
            public bool LeadingEdge { get; set; }
            public LayoutWindow Window { get; set; }
            public int Depth { get; set; }

            public override string ToString()
            {
                // Debug text showing the position, "<" for a leading or ">" for a trailing edge,
                // the depth and the window id.
                return string.Format("{0,6:0.000}{1} {2,2} {3}", Position, LeadingEdge ? "<" : ">", Depth, Window.Id);
            }
        }
    }
}
