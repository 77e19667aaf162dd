namespace Weltezo.Screens.Gdi.Screen
{
    partial class PatchView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            DisposeFixtureReferences();
            Handles.ClearAllHighlights();
            Handles = null;
            Provider = null;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            dataGrid = new Screens.Framework.ExtendedDataGridView();
            FixtureHandle = new Screens.Framework.HungryTextBoxColumn();
            DMX = new Screens.Framework.HungryTextBoxColumn();
            UserNumber = new Screens.Framework.HungryTextBoxColumn();
            Legend = new Screens.Framework.HungryTextBoxColumn();
            FixtureName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Frozen = new Screens.Framework.HungryTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)dataGrid).BeginInit();
            SuspendLayout();
            // 
            // dataGrid
            // 
            dataGrid.AllowUserToAddRows = false;
            dataGrid.AllowUserToDeleteRows = false;
            dataGrid.AllowUserToResizeColumns = false;
            dataGrid.AllowUserToResizeRows = false;
            dataGrid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            dataGrid.BackgroundColor = System.Drawing.Color.White;
            dataGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            dataGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            dataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { FixtureHandle, DMX, UserNumber, Legend, FixtureName, Frozen });
            dataGrid.EnableHeadersVisualStyles = false;
            dataGrid.Location = new System.Drawing.Point(0, 1);
            dataGrid.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            dataGrid.MultiSelect = false;
            dataGrid.Name = "dataGrid";
            dataGrid.RowHeadersVisible = false;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            dataGrid.RowsDefaultCellStyle = dataGridViewCellStyle3;
            dataGrid.RowTemplate.Height = 16;
            dataGrid.ScrollBars = System.Windows.Forms.ScrollBars.None;
            dataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            dataGrid.Size = new System.Drawing.Size(121, 243);
            dataGrid.TabIndex = 0;
            // 
            // FixtureHandle
            // 
            FixtureHandle.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            FixtureHandle.DefaultCellStyle = dataGridViewCellStyle2;
            FixtureHandle.HeaderText = "Hndl";
            FixtureHandle.Name = "FixtureHandle";
            FixtureHandle.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            FixtureHandle.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            FixtureHandle.Width = 25;
            // 
            // DMX
            // 
            DMX.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            DMX.HeaderText = "DMX";
            DMX.Name = "DMX";
            DMX.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            DMX.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            DMX.Width = 30;
            // 
            // UserNumber
            // 
            UserNumber.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            UserNumber.HeaderText = "U#";
            UserNumber.Name = "UserNumber";
            UserNumber.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            UserNumber.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            UserNumber.Width = 18;
            // 
            // Legend
            // 
            Legend.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            Legend.HeaderText = "Legend";
            Legend.Name = "Legend";
            Legend.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            Legend.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // FixtureName
            // 
            FixtureName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            FixtureName.HeaderText = "Name";
            FixtureName.Name = "FixtureName";
            FixtureName.Visible = false;
            // 
            // Frozen
            // 
            Frozen.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            Frozen.HeaderText = "Frozen";
            Frozen.Name = "Frozen";
            Frozen.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            Frozen.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            Frozen.Width = 30;
            // 
            // PatchView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(dataGrid);
            Name = "PatchView";
            Size = new System.Drawing.Size(121, 243);
            ((System.ComponentModel.ISupportInitialize)dataGrid).EndInit();
            ResumeLayout(false);
        }

        #endregion

        public static int startIndex =0;

        private Weltezo.Screens.Framework.ExtendedDataGridView dataGrid;
        private Weltezo.Screens.Framework.HungryTextBoxColumn FixtureHandle;
        private Weltezo.Screens.Framework.HungryTextBoxColumn DMX;
        private Weltezo.Screens.Framework.HungryTextBoxColumn UserNumber;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Legend;
        private System.Windows.Forms.DataGridViewTextBoxColumn FixtureName;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Frozen;
    }
}
