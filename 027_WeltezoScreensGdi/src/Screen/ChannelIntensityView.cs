/*
 * Shows a grid of channel intensity cells for one named handle group, with column numbers along
 * the top and row numbers down the left side. OnPropertiesChanged reads the Rows, Columns,
 * HandleController and GroupName properties. When any of them differs from the stored value,
 * InitialiseOrUpdateView replaces the ChannelHandleGroupView, derives Rows from the group's
 * visible width and the column count, and recalculates the cell bounds. CalculateCellSizes runs
 * again on every client size change, giving each handle view its rectangle. Painting first lets
 * the group view draw its cells, then draws the black header strips over them.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Weltezo.Screens.Layout;

using Weltezo.Menus;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Gdi.IntensityView;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Gdi.Screen
{
    /// <summary>
    /// Implements the intensity view screen control
    /// </summary>
    [LayoutControl("ChannelIntensityView")]
    public class ChannelIntensityView : ScreenControl
    {
        /// <summary>
        /// Extra pixels spread across the column cells, so the cells together widen by this amount
        /// and the header column shrinks by it.
        /// </summary>
        const float ExtraWidthToGrab = 5;
        /// <summary>
        /// Extra pixels spread across the row cells, in the same way as ExtraWidthToGrab but
        /// vertically.
        /// </summary>
        const float ExtraHeightToGrab = 6;

        HandleController handleController;
        string groupName;
        
        int rows;
        int columns;
        /// <summary>
        /// Owns the current group view; the GroupView setter disposes the old one whenever it is
        /// replaced.
        /// </summary>
        ChannelHandleGroupView groupView;

        Font textFont = new Font("Tahoma", 6.4f, GraphicsUnit.Point);
        StringFormat textFormat = new StringFormat(StringFormat.GenericTypographic);
        SolidBrush textBrush = new SolidBrush(Color.White);
        SolidBrush backgroundBrush = new SolidBrush(Color.Black);

        /// <summary>
        /// Size of one grid slot; the grid has Columns + 1 slots across and Rows + 1 down, because
        /// the first slot in each direction holds the headers.
        /// </summary>
        SizeF cellSize = new SizeF(0, 0);

        /// <summary>
        /// Create new view control
        /// </summary>
        public ChannelIntensityView()
        {
            InitializeComponent();
            textFormat.Alignment = StringAlignment.Center;
            textFormat.LineAlignment = StringAlignment.Center;
            // Every resize recalculates the cell rectangles, so the handle views follow the
            // control's size.
            ClientSizeChanged += ChannelIntensityView_ClientSizeChanged;
        }

        private void ChannelIntensityView_ClientSizeChanged(object sender, EventArgs e)
        {
            CalculateCellSizes();
        }

        /// <summary>
        /// Gets called to propagate properties into the control
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            // Set when any incoming property differs from the stored value, so the group view is
            // rebuilt only when something changed.
            bool updateRequired = false;

            if (Properties != null)
            {
                ActionParameter rowsParameter;
                // The value must be a boxed int, or the cast throws InvalidCastException; Rows is
                // later overwritten from the group's width when a group view is built.
                if (Properties.TryGetValue("Rows", out rowsParameter))
                {
                    updateRequired |= (Rows != (int)rowsParameter.Value);
                    Rows = (int)rowsParameter.Value;
                }
                if (Properties.TryGetValue("Columns", out rowsParameter))
                {
                    updateRequired |= Columns != (int)rowsParameter.Value;
                    Columns = (int)rowsParameter.Value;
                }
                if (Properties.TryGetValue("HandleController", out rowsParameter))
                {
                    updateRequired |= (Handles != (rowsParameter.Value as HandleController));
                    Handles = (rowsParameter.Value as HandleController);
                }
                if (Properties.TryGetValue("GroupName", out rowsParameter))
                {
                    updateRequired |= (this.GroupName != (rowsParameter.Value as string));
                    GroupName = (rowsParameter.Value as string);
                }
            }

            // An unchanged property set leaves the existing group view and its cell layout in
            // place.
            if (updateRequired)
            {
                InitialiseOrUpdateView();
            }
        }

        protected HandleController Handles
        {
            get
            {
                return handleController;
            }
            set
            {
                // Only stores the controller; the view is rebuilt by InitialiseOrUpdateView, which
                // OnPropertiesChanged calls.
                if (handleController != value)
                {
                    handleController = value;
                }
            }
        }

        protected string GroupName
        {
            get
            {
                return groupName;
            }
            set
            {
                if(groupName != value)
                {
                    groupName = value;
                }
            }
        }

        protected int Rows
        {
            get
            {
                return rows;
            }
            set
            {
                rows = value;
            }
        }

        protected int Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }

        protected ChannelHandleGroupView GroupView
        {
            get
            {
                return groupView ;
            }
            set
            {
                if (groupView != value)
                {
                    // The view being replaced is disposed here, so callers must not keep using a
                    // view after assigning a new one.
                    if (groupView != null)
                    {
                        groupView.Dispose();
                    }
                    groupView = value;
                }
            }
        }

        private void InitialiseOrUpdateView()
        {
            // Setting null disposes the previous view before a new one is built, so it is also
            // disposed when no new view follows.
            if (GroupView != null)
            {
                GroupView = null;
            }

            // Without a controller or with an empty group name, no view is created and the control
            // paints nothing.
            if ((Handles != null) && !String.IsNullOrEmpty(GroupName))
            {
                HandleGroup group = Handles.Group(GroupName);
                GroupView = new ChannelHandleGroupView(Handles, group, 0,  true, 0);

                // Work out how many rows we need
                int count = group.VisibleWidth;
                // Rows comes from the group size and is rounded up so a partial last row still
                // gets a slot, e.g. 10 visible handles over 4 columns gives ceiling(2.5) = 3 rows.
                Rows = (int)Math.Ceiling((double)count / (double)Columns);

                // Creates one handle view per visible handle; CalculateCellSizes then positions
                // them in GroupView.HandleViews order.
                GroupView.CreateAllViews(this, count);
            }
            CalculateCellSizes();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawControl(e.Graphics);
        }

        protected override void OnPrint(PaintEventArgs e)
        {
            DrawControl(e.Graphics);
        }

        private void DrawControl(Graphics graphics)
        {
            // Without a group view, no cells or headers are painted.
            if (GroupView != null )
            {
                SetGraphicsProperties(graphics);

                // The cells are drawn first, and the header strips are filled over them
                // afterwards.
                GroupView.DrawAllViews(graphics);

                DrawGrid(graphics);
            }
        }

        public Font TextFont
        {
            get
            {
                return textFont;
            }
            set
            {
                textFont = value;
            }
        }

        private void DrawGrid(Graphics graphics)
        {
            // Matches the per-row spacing used in CalculateCellSizes, so each header lines up with
            // its row of cells.
            float height_spacing = ExtraHeightToGrab / Rows;

            for (int rowIndex = 0; rowIndex < Rows; rowIndex++)
            {
                // Row header in the left column, narrowed by ExtraWidthToGrab. For example, with a
                // cell height of 20 and 3 rows, the spacing is 2 and row 0 starts at y = 22 - 6 -
                // 2 + 0.5 = 14.5, just below where the first cell row begins at 14.
                RectangleF rectangle = new RectangleF(0, (cellSize.Height + height_spacing) * (rowIndex + 1) - ExtraHeightToGrab - height_spacing + 0.5f, cellSize.Width - ExtraWidthToGrab - 0.5f, cellSize.Height + height_spacing - 1);

                graphics.FillRectangle(backgroundBrush, rectangle );

                graphics.DrawString(rowIndex.ToString(), TextFont, textBrush, rectangle , textFormat);
            }

            float width_spacing = ExtraWidthToGrab / Columns;

            for (int columnIndex = 0; columnIndex < Columns; columnIndex++)
            {
                // Column header on the top row. For example, with a cell width of 20 and 4
                // columns, the spacing is 1.25 and column 0 starts at x = 21.25 - 5 - 1.25 + 0.5 =
                // 15.5 with width 20.25, half a pixel inside the first cell.
                RectangleF rect = new RectangleF((cellSize.Width + width_spacing) * (columnIndex + 1) - ExtraWidthToGrab - width_spacing + 0.5f, 1, cellSize.Width + width_spacing - 1, cellSize.Height - ExtraHeightToGrab - 1);

                graphics.FillRectangle(backgroundBrush, rect);

                // Columns are labelled from 1, while row labels start at 0.
                graphics.DrawString(String.Format("{0}", columnIndex + 1), TextFont, textBrush, rect, textFormat);
            }
        }

        private void CalculateCellSizes()
        {
            // Size changes can arrive from another thread; the call is then queued onto the
            // control's thread and this pass does nothing.
            if (InvokeRequired)
            {
                BeginInvoke(new VoidHandler(CalculateCellSizes));
                return;
            }

            if ((GroupView!=null) && this.Rows > 0 && this.Columns > 0 )
            {
                // Client size is split into Columns + 1 equal slots, the extra one holding the row
                // headers.
                cellSize.Width = (this.ClientSize.Width) / (Columns + 1f);  // row and column code takes 1 or two locations
                cellSize.Height = (this.ClientSize.Height - 1f)/ (Rows + 1f);

                float width_spacing = ExtraWidthToGrab / Columns;
                float height_spacing = ExtraHeightToGrab / Rows;
  
                // Index runs row by row: for 4 columns, index 5 lands at x = 2, y = 2, the second
                // cell of the second data row.
                for(int index=0; index < GroupView.Width ; index ++)
                {
                    int x = ((index % Columns) + 1);
                    int y = ((int)Math.Floor((double)index / (double)Columns)+1);

                    RectangleF bounds = default(RectangleF);

                    bounds.Width = this.cellSize.Width;
                    bounds.Height = this.cellSize.Height;
                    bounds.X = this.ClientRectangle.Left + (x*this.cellSize.Width);
                    bounds.Y = this.ClientRectangle.Top + (y * this.cellSize.Height);

                    if (x == 0)
                        bounds.Width -= ExtraWidthToGrab;
                    else
                    {
                        // Each cell grows by the spacing and moves left by ExtraWidthToGrab less
                        // the accumulated spacing. With width 100 and 4 columns, the slot is 20
                        // and the spacing is 1.25, so x = 1 spans 15 to 36.25 and x = 2 spans
                        // 36.25 to 57.5, leaving no gaps.
                        bounds.Width += width_spacing;
                        bounds.X = bounds.X - ExtraWidthToGrab + (width_spacing) * (x - 1);
                    }

                    if (y == 0)
                        bounds.Height -= ExtraHeightToGrab;
                    else
                    {
                        bounds.Height += height_spacing;
                        bounds.Y = bounds.Y - ExtraHeightToGrab + (height_spacing)* (y - 1);
                    }

                    // Assumes HandleViews holds at least GroupView.Width entries.
                    GroupView.HandleViews[index].ClientRectangle = bounds;
                }
                
            }
        }

        #region Disposal
        protected override void Dispose(bool disposing)
        {
            // Clearing GroupView here disposes the group view; the brushes are disposed whether
            // disposing is true or false.
            Handles = null;
            GroupView = null;
            textBrush.Dispose();
            backgroundBrush.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ChannelIntensityView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "ChannelIntensityView";
            this.Size = new System.Drawing.Size(10, 10);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
