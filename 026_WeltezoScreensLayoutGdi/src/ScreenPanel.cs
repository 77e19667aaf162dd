using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// A TableLayoutPanel based implementation of the IScreenPanel interface.
    /// This provides knowledge of the child placement within the grid
    /// </summary>
    public class ScreenPanel : TableLayoutPanel, IScreenPanel
    {
        /// <summary>
        /// The child area IDs of this panel
        /// </summary>
        private Dictionary<int, Guid> areaIds = new Dictionary<int,Guid>();
        /// <summary>
        /// The cell positions within this panel
        /// </summary>
        private Dictionary<TableLayoutPanelCellPosition, Control> cellPositions = new Dictionary<TableLayoutPanelCellPosition,Control>();

        /// <summary>
        /// Accessor for the Area Id mapping
        /// </summary>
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

        /// <summary>
        /// Adds a control to the specified grid location
        /// </summary>
        /// <param name="control">The child control to add</param>
        /// <param name="column">The column to add the control at</param>
        /// <param name="row">The row to add the control at</param>
        public new void Add(Control control, int column, int row)
        {
            // Hides the base Controls.Add. Controls added through Controls.Add directly are not
            // recorded, so GetControlAtPosition will not find them.
            TableLayoutPanelCellPosition position = new TableLayoutPanelCellPosition(column,row);
            // Overwrites any earlier entry for the cell. An earlier control placed there stays in
            // Controls.
            cellPositions[position] = control;
            base.Controls.Add(control, column,row);
        }

        /// <summary>
        /// Retrieves the control located at the specified grid coordinates
        /// </summary>
        /// <param name="column">Zero based column number</param>
        /// <param name="row">Zero based row number</param>
        /// <returns>The child control at these coordinates</returns>
        public Control GetControlAtPosition(int column, int row)
        {
            TableLayoutPanelCellPosition position = new TableLayoutPanelCellPosition(column, row);
            Control result = null;
            // Returns null for cells never filled and for cells whose control was removed.
            cellPositions.TryGetValue(position, out result);
            return result;
        }

        internal new void Remove(Control control)
        {
            // The position is read before the control is detached, while the table still knows it.
            // The entry is set to null, not removed.
            TableLayoutPanelCellPosition position = GetPositionFromControl(control);
            cellPositions[position] = null;
            base.Controls.Remove(control);
        }
    }
}
