using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Extends the data grid control to be specific for display of curvey columns.
    /// </summary>
    public class CurvesDataGridTextColumn : DataGridTextColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurvesDataGridTextColumn"/> class.
        /// </summary>
        public CurvesDataGridTextColumn()
        {
        }

        /// <summary>
        /// Gets or sets the control id, which is needed so the data grid knows what is being dislayed in each cell.
        /// </summary>
        /// <value>The control id.</value>
        public int ControlId { get; set; }

    }
}
