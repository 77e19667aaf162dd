/*
 * Lays out and paints a grid of HUD handle cells, one line of cells per HudHandleGroupView with
 * HandlesAcrossWidth cells per line, and saves or loads that layout as XML. Adding, clearing or
 * loading groups calls IndexesChanged, which raises the rebuilding counter and queues
 * CreateAllViews. CreateAllViews rebuilds every group's handle views, positions them through
 * CalculateCellSizes, then lowers the counter. While the counter is above zero, painting and
 * resize recalculation are skipped. groupViewsLock guards the group list across rebuild, paint,
 * load and dispose, and the grid turns on its side when the control is taller than wide.
 */
using System.Xml;

namespace Weltezo.Screens.Gdi.Hud
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.HandleObserver;
    using Weltezo.Menus;
    using Weltezo.Menus.Keyboard;
    using System.Drawing.Drawing2D;
    using System.Xml.XPath;

    public class ExpertHandleGroupView : UserControl, ISaveable
    {
        /// <summary>
        /// CreateAllViews is run through this queue rather than inline when the indexes change.
        /// </summary>
        private InvokeQueue workQueue = new InvokeQueue();

        private HandleController controller;
		
        #region UI Variables
        /// <summary>
        /// Cells per group; Title, cell sizing and the grid lines all use it, and Load can replace
        /// it from the width attribute.
        /// </summary>
        private int handlesAcrossWidth = 10;
        
        private List<HudHandleGroupView> groupViews = new List<HudHandleGroupView>();
        object groupViewsLock = new object();

        /// <summary>
        /// Stays zero until CalculateCellSizes runs with at least one group, which keeps DrawGrid
        /// from drawing anything.
        /// </summary>
        SizeF cellSize = new SizeF(0.0f,0.0f);


        Color cellBorderColor;
        Color fatBorderColor;
        Color selectedCellBorderColor;
        /// <summary>
        /// A pen of width 0 draws one pixel wide in GDI+; the 3-wide fat pen marks every tenth grid
        /// line.
        /// </summary>
        Pen cellBorderPen;
        Pen fatCellBorderPen;
        Pen selectedCellBorderPen;

        /// <summary>
        /// True when the control is taller than wide; groups then become columns and handles become
        /// rows.
        /// </summary>
        bool stackedView;
        /// <summary>
        /// Rebuild counter, changed only through Interlocked; a value above zero means views are
        /// being rebuilt or loaded.
        /// </summary>
        int rebuilding = 0;
		#endregion
		
		/// <summary>
		/// Load throws without a controller, and AddGroup passes it to each new group view, so set
		/// it first.
		/// </summary>
		public HandleController Controller { get { return controller; } set { controller = value; } }
		
		public int HandlesAcrossWidth { get { return handlesAcrossWidth; } set { handlesAcrossWidth = value; } }
		
		#region Properties
		private int NumberOfGroups { get { return groupViews.Count; } }
		
        public event EventHandler TitleChanged;

        /// <summary>
        /// Joins one entry per group with ", ": group "Playbacks" on page 2, start index 0, width
        /// 10 and page name "Main" gives "Playbacks: 2:1-10 Main"; with no page name the trailing
        /// part is dropped.
        /// </summary>
        public string Title
        {
            get
            {
                string title = string.Empty;
                foreach (HandleGroupView group in groupViews)
                {
                    if (!string.IsNullOrEmpty(title)) title += ", ";
                    title += string.Format("{0}: {1}:{2}-{3}{4}",
                        group.Group.Name,
                        group.Page,
                        group.StartIndex+1,
                        group.StartIndex + HandlesAcrossWidth, 
                        String.IsNullOrEmpty(group.PageName) ? "":" "+group.PageName);
                }
                return title;
            }
        }

        /// <summary>
        /// True if any group showing a fixed page, rather than following the current page, is
        /// selected; DrawGrid then uses the selected border colour.
        /// </summary>
        public bool IsGroupSelected
        {
            get
            {
                foreach (HudHandleGroupView group in groupViews)
                {
                    if(!group.FollowCurrentPage && group.Selected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
		#endregion
        

        public ExpertHandleGroupView()
        {
            InitializeComponent();
            // Forces the window handle to exist now, because Control.Invoke in CreateAllViews
            // needs a created handle, even before the control is shown.
            CreateHandle();
            // These style flags give flicker-free custom painting; Opaque skips the background
            // erase, so DrawControl must cover the whole area itself.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Opaque, true);
            ClientSizeChanged += new EventHandler(ExpertHandleGroupView_ClientSizeChanged);

            cellBorderColor = Color.FromArgb(70,70,70);
            cellBorderPen = new Pen(cellBorderColor, 0);
            fatBorderColor = Color.FromArgb(150, 150, 150);
            fatCellBorderPen = new Pen(fatBorderColor, 3);
            selectedCellBorderColor = Color.FromArgb(120, 155, 181);
            selectedCellBorderPen = new Pen(selectedCellBorderColor, 0);

            // Does nothing while there are no groups; the real layout happens after groups are
            // added.
            CalculateCellSizes();
        }

        void ExpertHandleGroupView_ClientSizeChanged(object sender, EventArgs e)
        {
            // Skipped during a rebuild because the handle views may be missing; CreateAllViews
            // recalculates once it is done.
            if (rebuilding < 1)
            {
                CalculateCellSizes();
            }
        }

        #region Handle Organisation

        /// <summary>
        /// Somethin about how the handle indexes have 
        /// changed.
        /// </summary>
        void IndexesChanged()
        {
            // The counter rises before the work is queued, so painting and resizing stop at once;
            // CreateAllViews lowers it when it finishes, even on error.
            System.Threading.Interlocked.Increment(ref rebuilding);
            workQueue.Invoke(new VoidHandler(CreateAllViews));
        }
        #endregion

        #region Drawing
        void CreateAllViews()
        {
            try
            {
                lock (groupViewsLock)
                {
                    // Each group drops its old handle views and builds HandlesAcrossWidth new
                    // ones, all under the lock so a paint cannot see a half-built list.
                    foreach (HudHandleGroupView groupView in groupViews)
                    {
                        groupView.DisposeOfHandleViews();
                        groupView.CreateNewViews(HandlesAcrossWidth, this);
                    }
                }
                // Cell positions are set on the control's thread through Invoke, after every group
                // has its new views.
                Invoke(new VoidHandler(CalculateCellSizes));
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the finally block still lowers the counter
                // so painting can resume.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref rebuilding);
            }

            Invalidate();
        }

        void CalculateCellSizes()
        {
            // With no groups or a zero width there is no layout, which also avoids dividing by
            // zero.
            if (NumberOfGroups > 0 && HandlesAcrossWidth > 0)
            {
                // which way are we going?
                stackedView = ClientSize.Height > ClientSize.Width;

                // how big are our cells
                if (stackedView)
                {
                    // Stacked example: a 200 by 1000 control with 2 groups and width 10 gives 100
                    // by 100 cells, with groups as columns.
                    cellSize.Width = (float)ClientSize.Width / (float)NumberOfGroups;
                    cellSize.Height = (float)ClientSize.Height / (float)HandlesAcrossWidth ;


                }
                else
                {
                    // Across example: a 1000 by 200 control with 2 groups and width 10 gives 100
                    // by 100 cells, with groups as rows.
                    cellSize.Width = (float)ClientSize.Width / (float)HandlesAcrossWidth ;
                    cellSize.Height = (float)ClientSize.Height / (float)NumberOfGroups;
                }

                // position the cells
                RectangleF clientRectangle = new RectangleF();
                // RectangleF is a struct, so each SetClientRectangle call gets its own copy, and
                // reusing this variable does not move cells placed earlier.
                clientRectangle.Width = cellSize.Width;
                clientRectangle.Height = cellSize.Height;

                for (int row = NumberOfGroups - 1; (row >= 0); row--)
                {
                    if (stackedView)
                    {
                        // In the across example, group 1 sits at Y 100 and handle 3 at X 300; the
                        // stacked view swaps the axes.
                        clientRectangle.X = ClientRectangle.X + (row * cellSize.Width);
                    }
                    else
                    {
                        clientRectangle.Y = ClientRectangle.Y + (row * cellSize.Height);
                    }
                    for (int col = HandlesAcrossWidth - 1; (col >= 0); col--)
                    {
                        if (stackedView)
                        {
                            clientRectangle.Y = ClientRectangle.Y + (col * cellSize.Height);
                        }
                        else
                        {
                            clientRectangle.X = ClientRectangle.X + (col * cellSize.Width);
                        }

                        // set the position of the cell
                        groupViews[row].HandleViews[col].SetClientRectangle(clientRectangle);
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawControl(e.Graphics);
        }

        protected override void OnPrint(PaintEventArgs e)
        {
            DrawControl(e.Graphics);
        }

        void DrawControl(Graphics graphics)
        {
            // Nothing is drawn during a rebuild, since the control is opaque and its views may be
            // half built.
            if (rebuilding <= 0)
            {
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                lock (groupViewsLock)
                {
                    foreach (HudHandleGroupView groupView in groupViews)
                    {
                        // Groups are drawn first and the grid lines go over them.
                        groupView.DrawAllViews(graphics);
                    }
                }
                DrawGrid(graphics);
            }
        }

        void DrawGrid (Graphics graphics)
        {
            if (cellSize.Width > 0 && cellSize.Height > 0)
            {
                Pen borderPen;
                // The selected colour applies to the whole grid, not just the selected group's
                // cells.
                if (IsGroupSelected)
                {
                    borderPen = selectedCellBorderPen;
                }
                else
                {
                    borderPen = cellBorderPen;
                }
                // Inner lines only: counting down from count minus 1 and stopping before 0 leaves
                // the outer edges undrawn; every tenth line, such as i = 10 with width 20, uses
                // the fat pen to mark blocks of ten.
                for (int i = stackedView ? NumberOfGroups - 1 : HandlesAcrossWidth - 1; i > 0; i--)
                {
                    float x = i * cellSize.Width;
                    graphics.DrawLine(i % 10 == 0 ? fatCellBorderPen : borderPen, x, ClientRectangle.Top, x, ClientRectangle.Bottom);
                }
                // Horizontal lines follow the same rule on the other axis.
                for (int i = stackedView ? HandlesAcrossWidth - 1 : NumberOfGroups - 1; i > 0; i--)
                {
                    float y = i * cellSize.Height;
                    graphics.DrawLine(i % 10 == 0 ? fatCellBorderPen : borderPen, ClientRectangle.Left, y, ClientRectangle.Right, y);
                }
            }
        }
        #endregion

		#region Setup
		
        public void AddGroup(HandleGroup group, int startIndex)
		{
			// Uses page 0 and follows the current page.
			AddGroup(group, 0, true, startIndex);
		}
		
		public void AddGroup(HandleGroup group, int page, int startIndex)
		{
			// Shows a fixed page instead of following the current page.
			AddGroup(group, page, false, startIndex);
		}
		
		private void AddGroup(HandleGroup group, int page, bool followCurrentPage, int startIndex)
		{
			AddGroup(new HudHandleGroupView(Controller, group, page, followCurrentPage, startIndex));
		}

        private void AddGroup(HudHandleGroupView group, bool raiseEvents = true)
        {
            lock (groupViewsLock)
            {
                groupViews.Add(group);
                // Adds only the handlers subscribed to TitleChanged at this moment; handlers added
                // to TitleChanged later are not forwarded from this group.
                group.PageChanged += TitleChanged;
                // A page change also repaints the control.
                group.PageChanged += new EventHandler(group_PageChanged);
                group.PageNameChanged += TitleChanged;
            }
            if (raiseEvents)
            {
                // Passing raiseEvents as false lets Load add many groups and then rebuild only
                // once.
                IndexesChanged();
            }
        }

        private void ClearGroups(bool raiseEvents = true)
        {
            lock (groupViewsLock)
            {
                foreach (HudHandleGroupView group in groupViews)
                {
                    group.PageChanged -= TitleChanged;
                    // A new delegate for the same target and method equals the one added earlier,
                    // so this removes it.
                    group.PageChanged -= new EventHandler(group_PageChanged);
                    group.PageNameChanged -= TitleChanged;
                }
                groupViews.Clear();
            }
            if (raiseEvents)
            {
                IndexesChanged();
            }
        }
		#endregion
		
		#region ISaveable
		public static string XmlName { get { return "handleView"; } }
		
		public string XmlNodeName { get { return XmlName; } }
		
		public void Save(XmlWriter writer)
		{
			// Writes a handleView element with a width attribute and one child per group in list
			// order; Load reads back the same shape.
			writer.WriteStartElement(XmlNodeName);
			writer.WriteAttributeString("width", HandlesAcrossWidth.ToString());
			foreach (HudHandleGroupView group in groupViews)
			{
				group.Save(writer);
			}
			writer.WriteEndElement();
		}
		
		public void Load(XmlNode node)
		{
			// The counter stays raised for the whole load so painting and resizing pause while the
			// list is replaced; the finally lowers it even when a check throws.
			System.Threading.Interlocked.Increment(ref rebuilding);
			try
			{
			    if (node == null || node.Name != XmlNodeName)
			        throw new ObvolinLoadShowException("Attempt to load a " + GetType().ToString() + " from a node that isn't a " + XmlNodeName);
			        
			    XmlNode attribute = node.SelectSingleNode("@width");
			    int width;
			    
			    // A missing or non-integer width keeps the current HandlesAcrossWidth.
			    if(attribute != null && int.TryParse(attribute.Value, out width))
			        HandlesAcrossWidth = width;
			        
			    // This check comes after the width is applied, so a throw here leaves the new
			    // width in place.
			    if(Controller == null)
			        throw new ObvolinExpertPanelException("Can't load ExpertHandleGroupView without a HandleController");
			    
                lock (groupViewsLock)
                {
                    // ClearGroups and AddGroup take the same lock again, and Monitor locks are
                    // re-entrant, so this does not block; events are suppressed so the rebuild
                    // happens only once, below.
                    ClearGroups(false);
                    
                    foreach (XmlNode groupNode in node.SelectNodes(HandleGroupView.XmlName))
                    {
                        HudHandleGroupView group = new HudHandleGroupView(Controller, groupNode);
                        AddGroup(group, false);
                    }
                }
                // The queued rebuild raises the counter again, so painting stays off until
                // CreateAllViews finishes, not just until this finally.
                IndexesChanged();
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref rebuilding);
            }
        }
		#endregion

        void group_PageChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

		protected override void Dispose(bool disposing)
        {
            try
            {
                Controller = null;

                lock (groupViewsLock)
                {
                    foreach(HudHandleGroupView group in groupViews)
                    {
                        // Each group view is disposed under the lock so a paint cannot draw it
                        // while it is being disposed.
                        group.Dispose();
                    }
                }
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
            }
            finally
            {
                // The base dispose runs even if a group's Dispose throws.
                base.Dispose(disposing);
            }
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExpertHandleGroupView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ExpertHandleGroupView";
            this.Size = new System.Drawing.Size(381, 163);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
