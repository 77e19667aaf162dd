/*
 * Lists show files from one folder in a grid and publishes the selected file's path and name as
 * provider properties for other screens to read. Layout properties arrive through
 * OnPropertiesChanged. A new FolderPath rebuilds the rows from ShowControl.DiscoverShows, a new
 * FileNameMask only changes which rows are visible, and a new SelectFileName re-selects matching
 * rows. Grid selection changes flow back out through dataGrid_SelectionChanged into
 * SelectedFilePath and SelectedFileName. Every refresh and menu action re-posts itself with
 * BeginInvoke when called off the UI thread, which is why the constructor forces a window handle.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Weltezo.Acw.Titan.Show;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Framework;


namespace Weltezo.Screens.Gdi.Screen
{
	[Weltezo.Screens.Layout.LayoutControl("FileListView")]
	public class FileListView : Weltezo.Screens.Layout.Gdi.ScreenControl
	{
        /// <summary>
        /// Replaced only through Provider, which disposes the previous instance; Dispose sets it to
        /// null so the last one is released too.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Compared against AcwPathDeviceKey.Empty to decide whether there is anything to list.
        /// </summary>
        private AcwPathDeviceKey folderPath;
        private string selectFileName;
        /// <summary>
        /// Holds a regular expression rather than a wildcard; see FileNameRegex for the empty case.
        /// </summary>
        private string fileNameMask;

		public FileListView()
		{
			InitializeComponent();
			
			// Ensure control has a handle so BeginInvoke works.
			if ( !IsHandleCreated )
			{
				CreateHandle();
			}

			// The two selection properties are registered first, so RefreshProperties can then
			// reset them to empty strings.
			this.RegisterInterfaces();
			this.RefreshProperties();
            // Forwarding the grid's invalidated rectangle makes the hosting control repaint the
            // same region.
            dataGrid.Invalidated += dataGrid_Invalidated;
            dataGrid.SelectionChanged += dataGrid_SelectionChanged;                                
		}

        private void dataGrid_Invalidated(object sender, System.Windows.Forms.InvalidateEventArgs e)
        {
            Invalidate(e.InvalidRect);
        }

		/// <summary>
		/// Each key is applied only when present, so a missing key keeps the previous value.
		/// ShowController is assigned before FolderPath because a new folder immediately runs
		/// RefreshFileList, which calls into ShowControl.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if ( Properties != null )
			{
				ActionParameter value;
				if ( Properties.TryGetValue("ShowController", out value) )
				{
					ShowControl = value.Value as Titan.Controllers.ShowController;
				}

				string strValue;
				if ( TryGetPropertyString("FileNameMask", out strValue) )
				{
					FileNameMask = strValue;
				}
				if ( TryGetPropertyString("SelectFileName", out strValue) )
				{
					SelectFileName = strValue;
				}
				AcwPathDeviceKey pathDeviceValue;
				if ( TryGetPropertyPathDeviceKey("FolderPath", out pathDeviceValue) )
				{
					FolderPath = pathDeviceValue;
				}
			}
		}

		/// <summary>
		/// Returns true only when the property exists and holds an AcwPathDeviceKey. A missing key
		/// yields AcwPathDeviceKey.Empty; a present key of another type yields null.
		/// </summary>
		protected bool TryGetPropertyPathDeviceKey(string id, out AcwPathDeviceKey value)
		{
			ActionParameter property;
			if (Properties != null && Properties.TryGetValue(id, out property))
			{
                value = property.Value as AcwPathDeviceKey;
                if (value != null)
				{
					return true;
				}
				return false;
			}
			value = AcwPathDeviceKey.Empty;
			return false;
		}

		protected Titan.Controllers.ShowController ShowControl { get; set; }
		
		public AcwPathDeviceKey FolderPath
		{
			get
			{
				return folderPath;
			}
			// Assigning an equal key skips the rebuild, so repeated property notifications do not
			// rediscover files.
			protected set
			{
				if ( folderPath != value )
				{
					folderPath = value;
					RefreshFileList();
				}
			}
		}

		public string SelectFileName
		{
			get
			{
				return selectFileName;
			}
			set
			{
				if ( selectFileName != value )
				{
					// SetProperty SelectFileName will trigger an event back to this property setter;
					SetProperty("SelectFileName", value);
					selectFileName = value;
					// The field is assigned before this call, so RefreshSelection matches rows
					// against the new name.
					RefreshSelection();
				}
			}
		}

		public string FileNameMask
		{
			get
			{
				return fileNameMask;
			}
			// A mask change only re-tests the existing rows; the folder is not scanned again.
			protected set
			{
				if ( fileNameMask != value )
				{
					fileNameMask = value;
					RefreshRowVisibility();
				}
			}
		}

		/// <summary>
		/// A new Regex is built on every read. A non-empty mask is case-insensitive, so "^act"
		/// shows "Act1" and hides "Intro". An empty mask falls back to ".", which matches any name
		/// with at least one character.
		/// </summary>
		Regex FileNameRegex
		{
			get
			{
				Regex maskRegex = null;
				if ( !String.IsNullOrEmpty(this.FileNameMask) )
				{
					maskRegex = new Regex(this.FileNameMask, RegexOptions.IgnoreCase);
				}
				else
				{
					maskRegex = new Regex(".");
				}
				return maskRegex;
			}
		}

		public string FileNamePattern
		{
			get
			{
				string result;
				// Read from the properties on each access; an empty string is returned when the
				// property is absent.
				if (TryGetPropertyString("FileNamePattern", out result))
				{
					return result;
				}
				return string.Empty;
			}
		}

		public bool AutoSelectFirst
		{
			get
			{
				bool value;
				// Off unless the "AutoSelectFirstRow" property is present and true.
				if ( TryGetPropertyBoolean("AutoSelectFirstRow", out value))
				{
					return value;
				}
				return false;
			}
		}

		/// <summary>
		/// Rows are rebuilt from scratch. The first cell holds the dictionary key, the second holds
		/// the latest version's timestamp, and the Tag keeps the whole pair for
		/// dataGrid_SelectionChanged. Selection is then redone even when no folder is set and the
		/// grid is empty.
		/// </summary>
		void RefreshFileList()
		{
			if ( InvokeRequired )
			{
				BeginInvoke(new VoidHandler(RefreshFileList));
				return;
			}

			this.dataGrid.Rows.Clear();

			var mask = this.FileNameRegex;
 			if ( FolderPath != AcwPathDeviceKey.Empty )
			{
				var showFiles = new Dictionary<string, AcwShowInformation>();
                // ShowControl must already be set whenever FolderPath is not Empty.
                ShowControl.DiscoverShows(new Titan.Controllers.ShowController.TitanShowFileDirectory { PathDevice = FolderPath}, showFiles);
				foreach ( var kvp in showFiles )
				{
					string filePath = kvp.Key;
					var rowIndex = this.dataGrid.Rows.Add(filePath, kvp.Value.LatestVersion.TimeStamp);
					this.dataGrid.Rows[rowIndex].Tag = kvp;
					// Hidden rows stay in the grid, so a later mask change can show them again
					// without rediscovery.
					this.dataGrid.Rows[rowIndex].Visible = mask.IsMatch(filePath);
				}

                // Sort list by modified date. Latest modified first.
                dataGrid.Sort(this.ModifiedDate, System.ComponentModel.ListSortDirection.Descending);
			}
			if ( AutoSelectFirst )
			{
				SelectFirstVisibleRow();
			}
			else
			{
				// Without auto-select, any stale grid selection is dropped and SelectFileName is
				// applied to the new rows instead.
				this.dataGrid.ClearSelection();
				RefreshSelection();
			}
		}

		/// <summary>
		/// Selects the first cell of the first visible row. When every row is hidden, nothing is
		/// selected.
		/// </summary>
		void SelectFirstVisibleRow()
		{
			this.dataGrid.ClearSelection();
			int i;
			for ( i = 0 ; i < this.dataGrid.Rows.Count ; i++ )
			{
				System.Windows.Forms.DataGridViewRow row = this.dataGrid.Rows[i];
				if ( row.Visible == true )
				{
					row.Cells[0].Selected = true;
					break; // First visible cell only
				}
			}
		}

		/// <summary>
		/// Re-tests column 0 of every existing row against the current mask. When auto-select is
		/// off, the current selection is kept even if its row is now hidden.
		/// </summary>
		void RefreshRowVisibility()
		{
			if ( InvokeRequired )
			{
				BeginInvoke(new VoidHandler(RefreshRowVisibility));
				return;
			}

			Regex mask = this.FileNameRegex;
			foreach ( System.Windows.Forms.DataGridViewRow row in this.dataGrid.Rows )
			{
				row.Visible = mask.IsMatch(row.Cells[0].Value as string);
			}
			if ( AutoSelectFirst )
			{
				SelectFirstVisibleRow();
			}
		}
		
		/// <summary>
		/// Selects each row whose first cell text equals SelectFileName exactly and
		/// case-sensitively. Because that cell holds the discovered key, SelectFileName must be
		/// given in the same form.
		/// </summary>
		void RefreshSelection()
		{
			if ( InvokeRequired )
			{
				BeginInvoke(new VoidHandler(RefreshSelection));
				return;
			}

			this.dataGrid.ClearSelection();
			
			foreach ( System.Windows.Forms.DataGridViewRow row in this.dataGrid.Rows )
			{
				System.Windows.Forms.DataGridViewCell cell = row.Cells[0];
				if ( cell.Value.ToString() == this.SelectFileName )
				{
					cell.Selected = true;
				}
			}
			this.dataGrid.PutSelectedCellInView();
		}

		protected ActionProvider Provider
		{
			get
			{
				return actionProvider;
			}
			// The old provider is disposed before the new one takes its place, so a provider must
			// not be shared with another owner.
			set
			{
				if ( actionProvider != null )
				{
					actionProvider.Dispose();
				}
				actionProvider = value;
			}
		}

		public void RegisterInterfaces()
		{
			Provider.RegisterActions(this);
			Provider.RegisterProperty("FileList.SelectedFilePath");
			Provider.RegisterProperty("FileList.SelectedFileName");
		}

		public void RefreshProperties()
		{
			this.SelectedFileName = String.Empty;
			this.SelectedFilePath = String.Empty;
		}

		public string SelectedFilePath
		{
			get
			{
				return Provider.GetPropertyString("FileList.SelectedFilePath");
			}
			set
			{
				Provider.SetProperty("FileList.SelectedFilePath", value);
			}
		}

		public string SelectedFileName
		{
			get
			{
				return Provider.GetPropertyString("FileList.SelectedFileName");
			}
			set
			{
				Provider.SetProperty("FileList.SelectedFileName", value);
			}
		}

		/// <summary>
		/// For rows added by RefreshFileList, the Tag's key and the first cell hold the same
		/// string, so path and name come out equal. With no selected cell, both properties are
		/// cleared.
		/// </summary>
		void dataGrid_SelectionChanged(object sender, EventArgs e)
		{
            System.Windows.Forms.DataGridViewCell cell = this.dataGrid.SelectedCell();
            if ( cell != null )
            {
				object tag = dataGrid.Rows[cell.RowIndex].Tag;
				this.SelectedFilePath = tag is KeyValuePair<string, AcwShowInformation> ? ((KeyValuePair<string, AcwShowInformation>)tag).Key : tag as string;
                this.SelectedFileName = cell.Value as string;
			}
			else
			{
				this.SelectedFilePath = String.Empty;
				this.SelectedFileName = String.Empty;
			}
		}

		[MenuAction("FileList.SelectNext")]
		public void SelectNext()
		{
			if ( InvokeRequired )
			{
				BeginInvoke(new VoidHandler(SelectNext));
				return;
			}

			// After the move, SelectFileName is updated, which writes the property back and
			// re-runs RefreshSelection.
			this.dataGrid.MoveSelectionRowDown();

			System.Windows.Forms.DataGridViewCell cell = this.dataGrid.SelectedCell();
			if ( cell != null )
			{
				this.SelectFileName = cell.Value as string;
			}
		}

		[MenuAction("FileList.SelectPrevious")]
		public void SelectPrevious()
		{
			if ( InvokeRequired )
			{
				BeginInvoke(new VoidHandler(SelectPrevious));
				return;
			}

			// Mirrors SelectNext in the other direction.
			this.dataGrid.MoveSelectionRowUp();
			
			System.Windows.Forms.DataGridViewCell cell = this.dataGrid.SelectedCell();
			if ( cell != null )
			{
				this.SelectFileName = cell.Value as string;
			}
		}

		private void dataGrid_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
            // Header cells report RowIndex -1 and are ignored.
            if (e.RowIndex < 0)
            {
                return;
            }
            System.Windows.Forms.DataGridViewRow row = this.dataGrid.Rows[e.RowIndex];
            // The cell is looked up by column name, so renaming the FileName column changes this
            // lookup.
            System.Windows.Forms.DataGridViewCell cell = row.Cells[this.FileName.Name];
            if (cell != null)
            {
                this.SelectFileName = cell.Value as string;
            }
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Runs before the disposing check, so the provider is disposed on both dispose paths.
			this.Provider = null;

			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        this.dataGrid = new Weltezo.Screens.Framework.ExtendedDataGridView();
        this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.FileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ModifiedDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
        ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
        this.SuspendLayout();
        // 
        // dataGrid
        // 
        this.dataGrid.AllowUserToAddRows = false;
        this.dataGrid.AllowUserToDeleteRows = false;
        this.dataGrid.AllowUserToResizeColumns = false;
        this.dataGrid.AllowUserToResizeRows = false;
        this.dataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.dataGrid.BackgroundColor = System.Drawing.Color.White;
        this.dataGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.dataGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
        dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle1.BackColor = System.Drawing.Color.Black;
        dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
        dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.Black;
        dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.White;
        dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dataGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
        this.dataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.FileName,
            this.ModifiedDate});
        this.dataGrid.EnableHeadersVisualStyles = false;
        this.dataGrid.GridColor = System.Drawing.Color.White;
        this.dataGrid.Location = new System.Drawing.Point(0, 1);
        this.dataGrid.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
        this.dataGrid.MultiSelect = false;
        this.dataGrid.Name = "dataGrid";
        this.dataGrid.ReadOnly = true;
        this.dataGrid.RowHeadersVisible = false;
        dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = System.Drawing.Color.White;
        dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
        dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.Black;
        dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.White;
        dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dataGrid.RowsDefaultCellStyle = dataGridViewCellStyle2;
        this.dataGrid.RowTemplate.Height = 16;
        this.dataGrid.ScrollBars = System.Windows.Forms.ScrollBars.None;
        this.dataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
        this.dataGrid.Size = new System.Drawing.Size(114, 149);
        this.dataGrid.TabIndex = 2;
        this.dataGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellContentClick);
        // 
        // dataGridViewTextBoxColumn1
        // 
        this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.dataGridViewTextBoxColumn1.HeaderText = "File Name";
        this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
        // 
        // dataGridViewTextBoxColumn2
        // 
        this.dataGridViewTextBoxColumn2.HeaderText = "Modified";
        this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
        this.dataGridViewTextBoxColumn2.Visible = false;
        // 
        // FileName
        // 
        this.FileName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.FileName.HeaderText = "File Name";
        this.FileName.Name = "FileName";
        this.FileName.ReadOnly = true;
        // 
        // ModifiedDate
        // 
        this.ModifiedDate.HeaderText = "Modified";
        this.ModifiedDate.Name = "ModifiedDate";
        this.ModifiedDate.ReadOnly = true;
        this.ModifiedDate.Visible = false;
        // 
        // FileListView
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.dataGrid);
        this.Name = "FileListView";
        this.Size = new System.Drawing.Size(114, 150);
        ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
        this.ResumeLayout(false);

		}
		#endregion
 
		private System.ComponentModel.IContainer components;
        private Weltezo.Screens.Framework.ExtendedDataGridView dataGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn FileName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ModifiedDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    }
}
