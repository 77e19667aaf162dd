/*
 * Extension helpers that fetch the generated row and cell containers of a DataGrid. When no
 * container exists yet, they scroll the row or column into view and try again. GetCell builds on
 * GetRow and returns null when the row or its cell presenter cannot be found.
 */
using Weltezo.General.WpfControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Weltezo.Screens.Touch.Controls
{
  public static class WPFGridHelpers
  {
    public static DataGridCell GetCell(this DataGrid gridReference, int row, int column)
    {

      DataGridRow rowContainer = GetRow(gridReference, row);

      if (rowContainer != null)
      {

        DataGridCellsPresenter presenter = rowContainer.GetVisualChild<DataGridCellsPresenter>();
        if (presenter == null)
        {
          // ApplyTemplate builds the row's visual tree so the cells presenter can be found on the
          // second look.
          rowContainer.ApplyTemplate();
          presenter = rowContainer.GetVisualChild<DataGridCellsPresenter>();
        }
        if (presenter == null)
        {
          return null;
        }

        // try to get the cell but it may possibly be virtualized
        DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
        // A null cell means no container exists for that column yet.
        if (cell == null)
        {
          // now try to bring into view and retreive the cell
          gridReference.ScrollIntoView(rowContainer.Item, gridReference.Columns[column]);
          cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
        }
        return cell;
      }
      return null;
    }


    public static DataGridRow GetRow(DataGrid gridReference, int index)
    {
      if (gridReference != null)
      {
        DataGridRow row = (DataGridRow)gridReference.ItemContainerGenerator.ContainerFromIndex(index);
        if (row == null)
        {
          // may be virtualized, bring into view and try again
          gridReference.ScrollIntoView(gridReference.Items[index]);
          row = (DataGridRow)gridReference.ItemContainerGenerator.ContainerFromIndex(index);
        }
        return row;
      }
      return null;
    }
  }
}
