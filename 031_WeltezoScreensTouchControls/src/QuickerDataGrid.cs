/*
 * A DataGrid that swallows the bring-into-view requests WPF raises on its own, such as when a cell
 * is selected, so the grid does not jump, and offers explicit scroll methods that briefly let them
 * through. After the template is applied, the Loaded handler of the ScrollViewer found in the
 * visual tree subscribes to the ScrollContentPresenter's RequestBringIntoView, and that handler
 * marks each request handled unless the allowScroll flag is set. ScrollToItem and ScrollToCell set
 * the flag around their own BringIntoView calls, while scrolling by row index or offset goes
 * through the cached rows presenter instead.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Weltezo.Screens.Touch.Controls
{
    public class QuickerDataGrid : DataGrid
    {
        private static RoutedUICommand topLeftCornerCommand = new RoutedUICommand("TopLeftCorner", "TopLeftCornerCommand", typeof(DataGrid));
        public static RoutedUICommand TopLeftCorner => topLeftCornerCommand;

        /// <summary>
        /// An automation peer is created only when CodedUITestHelper.Automatable is true; otherwise
        /// the grid exposes no automation peer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (CodedUITestHelper.Automatable)
            {
                return base.OnCreateAutomationPeer();
            }
            return null;
        }


        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                ScrollViewer scrollViewerPart = this.GetVisualChildDepthFirst<ScrollViewer>();
                if (scrollViewerPart != null)
                {
                    scrollViewerPart.Loaded += ScrollViewer_Loaded;
                }
            }
            catch (Exception e)
            {
                // Template errors are logged and swallowed, leaving the grid usable but without
                // the scroll suppression.
                ExceptionManager.LogException(e, TraceEventType.Error);
            }

        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The presenter is looked up only once the ScrollViewer has loaded, since before that
            // its content may not yet be in the visual tree.
            ScrollContentPresenter sc = this.GetVisualChildBreadthFirst<ScrollContentPresenter>();
            if (sc != null)
            {
                sc.RequestBringIntoView += ScrollContentPresenter_RequestBringIntoView;
            }
        }

        // Prevent moving to the cell when the cell is selected
        bool allowScroll;
        private void ScrollContentPresenter_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Handling the event stops the request from scrolling the grid; a request passes only
            // while allowScroll is true.
            e.Handled = !allowScroll;
        }

        private DataGridRowsPresenter rowsPresenter;
        /// <summary>
        /// Found on first use and then cached; it stays null, and the offset-based scroll methods
        /// do nothing, until the visual tree contains a DataGridRowsPresenter.
        /// </summary>
        private DataGridRowsPresenter RowsPresenter
        {
            get
            {
                if (rowsPresenter == null)
                {
                    rowsPresenter = this.GetVisualChildDepthFirst<DataGridRowsPresenter>();
                }
                return rowsPresenter;
            }
        }

        /// <summary>
        /// The row index is passed straight to SetVerticalOffset, and ScrollToColumn reads the
        /// vertical offset back as the top row's index, so both rely on offsets counted in rows.
        /// </summary>
        public void ScrollToRow(double index)
        {
            if (RowsPresenter != null)
            {
                RowsPresenter.SetVerticalOffset(index);
            }
        }

        public void ScrollToItem(object item, bool forceToTop, bool scrollWhenNotFound)
        {
            ScrollToItem(item, -1, forceToTop, scrollWhenNotFound);
        }

        public void ScrollToItem(object item, int columnIndex, bool forceToTop, bool scrollWhenNotFound)
        {
            // if force to top, we want the selected item to appear at the top, which meays don't use BringIntoView()
            DataGridRow row = null;
            // With forceToTop the container is never looked up, so the else branch scrolls the
            // item to the top; ContainerFromItem also returns null for rows that have not been
            // generated, which sends them down the same path.
            if (!forceToTop) row = this.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;

            if (row != null)
            {
                // When no column is asked for, or the cell cannot be brought into view, the whole
                // row is brought into view instead; the finally block resets allowScroll even if
                // BringIntoView throws.
                if (columnIndex == -1 || !ScrollToCell(row, columnIndex))
                {
                    try
                    {
                        allowScroll = true;
                        row.BringIntoView();
                    }
                    finally
                    {
                        allowScroll = false;
                    }
                }
            }
            else
            {
                int index = -1;
                if (this.Items != null) index = this.Items.IndexOf(item);

                // Scrolls when the item was found, or in every case when scrollWhenNotFound is
                // set, and then -1 is passed as the index.
                if (index > -1 | scrollWhenNotFound)
                {
                    ScrollToRow(index);

                    if (columnIndex > -1)
                    {
                        ScrollToColumn(columnIndex);
                    }
                }
            }
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            if (RowsPresenter != null)
            {
                RowsPresenter.SetHorizontalOffset(offset);
            }
        }

        public void ScrollToColumn(int index)
        {
            if (RowsPresenter != null)
            {
                // The row at the current top offset supplies the cell, so the vertical position
                // stays put while the column scrolls into view.
                DataGridRow row = this.ItemContainerGenerator.ContainerFromIndex((int)RowsPresenter.VerticalOffset) 
                    as DataGridRow;
                if (row != null)
                {
                    ScrollToCell(row, index);
                }
            }
        }

        bool ScrollToCell(DataGridRow row, int columnIndex)
        {
            // ElementAtOrDefault gives null for an index out of range, including -1, so a bad
            // column index makes this return false.
            var column = Columns.ElementAtOrDefault(columnIndex);

            if (column != null)
            {
                var cellContent = column.GetCellContent(row);

                if (cellContent != null)
                {
                    // The cell content's parent is the DataGridCell; false is returned whenever
                    // the column has no realised content or cell for this row.
                    var cell = cellContent.Parent as DataGridCell;

                    if (cell != null)
                    {
                        try
                        {
                            allowScroll = true;
                            cell.BringIntoView();
                        }
                        finally
                        {
                            allowScroll = false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
