using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// A DataGridView that the console's wheels and keys drive: it moves its selection one visible
    /// row or column at a time, skipping rows and columns that are hidden, and keeps it in view.
    /// </summary>
    public class ExtendedDataGridView : DataGridView
    {
        /// <summary>
        /// The current cell if it is selected, else the first selected cell, else null.
        /// </summary>
        public DataGridViewCell SelectedCell()
        {
            DataGridViewCell cell = CurrentCell;
            if (cell != null && cell.Selected)
            {
                return cell;
            }
            return SelectedCells.Count > 0 ? SelectedCells[0] : null;
        }

        /// <summary>
        /// Selects the first cell of <paramref name="row"/> whose column is shown.
        /// </summary>
        public void SelectFirstVisibleCell(DataGridViewRow row)
        {
            DataGridViewColumn column = ShownColumns().FirstOrDefault();
            if (row != null && row.Visible && column != null)
            {
                SelectCell(row.Cells[column.Index]);
            }
        }

        public void MoveSelectionRowDown()
        {
            MoveRow(true);
        }

        public void MoveSelectionRowUp()
        {
            MoveRow(false);
        }

        public void MoveSelectionColumnLeft()
        {
            MoveColumn(false);
        }

        public void MoveSelectionColumnRight()
        {
            MoveColumn(true);
        }

        /// <summary>
        /// Moves to the next shown cell, going on to the first shown cell of the next shown row
        /// after the last column.
        /// </summary>
        public void MoveSelectionNext()
        {
            DataGridViewCell cell = SelectedCell();
            if (cell == null)
            {
                SelectFirstVisibleCell(FirstVisibleRow());
                return;
            }
            if (!MoveColumn(true))
            {
                int next = Rows.GetNextRow(cell.RowIndex, DataGridViewElementStates.Visible);
                if (next >= 0)
                {
                    SelectFirstVisibleCell(Rows[next]);
                }
            }
        }

        /// <summary>
        /// Moves a selection that filtering has hidden to the nearest shown row below it (else
        /// above it), and scrolls it into view.
        /// </summary>
        public void EnsureSelectionIsVisible()
        {
            DataGridViewCell cell = SelectedCell();
            if (cell == null)
            {
                return;
            }
            if (!cell.OwningRow.Visible)
            {
                int row = Rows.GetNextRow(cell.RowIndex, DataGridViewElementStates.Visible);
                if (row < 0)
                {
                    row = Rows.GetPreviousRow(cell.RowIndex, DataGridViewElementStates.Visible);
                }
                ClearSelection();
                if (row < 0)
                {
                    return;
                }
                SelectCell(Rows[row].Cells[cell.ColumnIndex]);
            }
            PutSelectedCellInView();
        }

        /// <summary>
        /// Scrolls the rows so that the selected cell is shown.
        /// </summary>
        public void PutSelectedCellInView()
        {
            DataGridViewCell cell = SelectedCell();
            if (cell == null || !cell.OwningRow.Visible)
            {
                return;
            }
            int first = FirstDisplayedScrollingRowIndex;
            int shown = DisplayedRowCount(false);
            if (first < 0 || cell.RowIndex < first)
            {
                FirstDisplayedScrollingRowIndex = cell.RowIndex;
            }
            else if (cell.RowIndex >= first + shown)
            {
                FirstDisplayedScrollingRowIndex = cell.RowIndex - Math.Max(shown - 1, 0);
            }
        }

        /// <summary>
        /// The shown columns in the order they are shown
        /// </summary>
        private IEnumerable<DataGridViewColumn> ShownColumns()
        {
            return Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex);
        }

        private DataGridViewRow FirstVisibleRow()
        {
            int row = Rows.GetFirstRow(DataGridViewElementStates.Visible);
            return row >= 0 ? Rows[row] : null;
        }

        private void MoveRow(bool down)
        {
            DataGridViewCell cell = SelectedCell();
            if (cell == null)
            {
                SelectFirstVisibleCell(FirstVisibleRow());
                return;
            }
            int row = down
                ? Rows.GetNextRow(cell.RowIndex, DataGridViewElementStates.Visible)
                : Rows.GetPreviousRow(cell.RowIndex, DataGridViewElementStates.Visible);
            if (row >= 0)
            {
                SelectCell(Rows[row].Cells[cell.ColumnIndex]);
            }
        }

        private bool MoveColumn(bool right)
        {
            DataGridViewCell cell = SelectedCell();
            if (cell == null)
            {
                SelectFirstVisibleCell(FirstVisibleRow());
                return false;
            }
            int displayIndex = Columns[cell.ColumnIndex].DisplayIndex;
            DataGridViewColumn column = right
                ? ShownColumns().FirstOrDefault(c => c.DisplayIndex > displayIndex)
                : ShownColumns().LastOrDefault(c => c.DisplayIndex < displayIndex);
            if (column == null)
            {
                return false;
            }
            SelectCell(cell.OwningRow.Cells[column.Index]);
            return true;
        }

        private void SelectCell(DataGridViewCell cell)
        {
            // Making it the current cell selects it (its row in full-row mode) and scrolls to it.
            CurrentCell = cell;
            cell.Selected = true;
            PutSelectedCellInView();
        }
    }
}
