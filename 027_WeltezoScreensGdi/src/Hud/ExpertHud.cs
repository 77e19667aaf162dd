using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using System;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Weltezo.Screens.Gdi.Hud
{
    public partial class ExpertHud : Form, ISaveable
    {
        /// <summary>
        /// Smallest width and height, in pixels, that an Alt-resize may leave the hud at.
        /// </summary>
        private const int minWidth = 30;
        private const int minHeight = 30;

        // For dragging and sizing the hud without the title bar
        bool formDragging;
        bool formResizing;
        bool formResizeFromLeft;
        bool formResizeFromTop;

        /// <summary>
        /// Client-area point of the mouse-down. Moves subtract it so the hud keeps the same grip
        /// point under the cursor.
        /// </summary>
        Point pointClicked;
        Size startSize;
        Point startLocation;

        HandleController handleController;
        System.Windows.Forms.Screen screen;

        public ExpertHud()
        {
            InitializeComponent();
            this.screen = System.Windows.Forms.Screen.FromControl(this);
            this.Shown += new EventHandler(ExpertHud_Shown);
        }

        /// <summary>
        /// The controller is assigned before Load, which loads the group view. The screen is read
        /// only after Load has moved the hud, so Save records the monitor it was restored to.
        /// </summary>
        public ExpertHud(XmlNode node, HandleController controller)
		{
			InitializeComponent();
            HandleController = controller;
			Load(node);
            this.screen = System.Windows.Forms.Screen.FromControl(this);
            this.Shown += new EventHandler(ExpertHud_Shown);
        }

        #region Drag and resize
        private void Hud_MouseDown(object sender, MouseEventArgs e)
        {
            // Record the point where the click happened, for dragging and sizing
            pointClicked = new Point(e.X, e.Y);

            // With Alt held, a click in the middle third drags and anywhere else resizes. Integer
            // division applies: at Width 100 the middle band is 33 to 66.
            if ( (ModifierKeys & Keys.Alt) == Keys.Alt)
            {
                // Dragging or resizing based on the point at which the click happened
                if (e.X >= this.Width / 3 && e.X <= (this.Width / 3 * 2) && e.Y >= this.Height / 3 && e.Y <= (this.Height / 3 * 2))
                {
                    // its the middle third - drag
                    formDragging = true;
                }
                else
                {
                    // Resize
                    formResizing = true;
                    // The half of the hud that was clicked chooses the edge to move. The opposite
                    // edge stays put.
                    formResizeFromLeft = e.X < (this.Width / 2);
                    formResizeFromTop = e.Y < (this.Height / 2);
                    startSize = this.Size;
                    startLocation = this.Location;
                }
            }
            else
            {
                // Alt not pressed, always drag
                formDragging = true;
            }
        }

        private void Hud_MouseMove(object sender, MouseEventArgs e)
        {
            // Width, height and location can all change in one move, so layout runs once at
            // ResumeLayout.
            this.SuspendLayout();
            // Work out where the mouse has moved to from the start point
            Point screenCoordinates = this.PointToScreen(new Point(e.X, e.Y));
            // This is the top-left the hud would have if it were dragged.
            screenCoordinates.Offset(-pointClicked.X, -pointClicked.Y);

            if (formDragging)
            {
                // Just put it there!
                this.Location = screenCoordinates;
            }

            if (formResizing)
            {
                // Subtracting the start location gives the mouse travel since mouse-down.
                Point offset = screenCoordinates;

                // offset is how far the mouse has moved diagonally since mousedown
                offset.Offset(-startLocation.X, -startLocation.Y);

                Point location = startLocation;
                int newWidth;
                if (formResizeFromLeft)
                {
                    newWidth = startSize.Width - offset.X;
                    location.Offset(offset.X, 0);
                    if (newWidth < minWidth)
                    {
                        // newWidth - minWidth is negative here, so the hud is pulled back left and
                        // the right edge stays fixed. With start width 100 and offset.X 90, width
                        // 10 becomes 30 and location moves +70 instead of +90.
                        location.Offset(newWidth - minWidth, 0);
                        newWidth = minWidth;
                    }
                }
                else
                {
                    newWidth = startSize.Width + offset.X;
                    if (newWidth < minWidth) newWidth = minWidth;
                }
                this.Width = newWidth;


                int newHeight;
                if (formResizeFromTop)
                {
                    location.Offset(0, offset.Y);
                    newHeight = startSize.Height - offset.Y;
                    if (newHeight < minHeight)
                    {
                        // Same clamp as the width, keeping the bottom edge fixed.
                        location.Offset(0, newHeight - minHeight);
                        newHeight = minHeight;
                    }
                }
                else
                {
                    newHeight = startSize.Height + offset.Y;
                    if (newHeight < minHeight) newHeight = minHeight;
                }
                this.Height = newHeight;

                // Location is written only when a left or top edge moved. Right or bottom resizes
                // keep the original corner.
                if (formResizeFromLeft || formResizeFromTop)
                {
                    this.Location = location;
                }
            }
             this.ResumeLayout();
            // Recalculate this.screen as the hud can move
            this.screen = System.Windows.Forms.Screen.FromControl(this);
        }

        /// <summary>
        /// The left/top flags are kept, but they are only read while formResizing is true.
        /// </summary>
        private void Hud_MouseUp(object sender, MouseEventArgs e)
        {
            formDragging = false;
            formResizing = false;
        }
        #endregion

        public HandleController HandleController 
        { 
            get { return handleController; }
            set
            {
                handleController = value;
                this.expertHandleGroupView1.Controller = handleController;
            }
        }

        public void AddGroup(HandleGroup group, int startIndex)
        {
            expertHandleGroupView1.AddGroup(group, startIndex);
        }


        #region ISaveable Members

        public string XmlNodeName
        {
            get { return XmlName; }
        }

        /// <summary>
        /// Static so callers can match a show-file node before an ExpertHud exists.
        /// </summary>
        public static string XmlName
        {
            get { return "expertHud"; }
        }

		public void Save(XmlWriter writer)
		{
            // Much of this threading code was done to deal with issues at startup - there was a race condition about 
            // starting to save the show whilst the hud was still opening and positioning controls
            if (InvokeRequired)
            {
                // Invoke blocks until the save has run. The caller keeps writing to the same
                // writer afterwards, so an asynchronous BeginInvoke would put this element out of
                // order.
                Invoke(new VoidHandler(() => Save(writer)));
                return;
            }

            writer.WriteStartElement(XmlNodeName);
            writer.WriteAttributeString("visible", Visible.ToString());
            RectangleF newLoc = new RectangleF();
            // Position and size are stored as fractions of the monitor bounds, so they scale to
            // another resolution. Left 960 on a 1920-wide screen at 0 saves x = 0.5.
            newLoc.X = ((float)(this.Left - screen.Bounds.Left)) / ((float)screen.Bounds.Width);
            newLoc.Y = ((float)(this.Top - screen.Bounds.Top)) / ((float)screen.Bounds.Height);
            newLoc.Width = ((float)this.Width) / ((float)screen.Bounds.Width);
            newLoc.Height = ((float)this.Height) / ((float)screen.Bounds.Height);

            // On some platforms, DeviceName contains random bits of lingering characters
            // very much as if the backing store of the string were being incorrectly cleaned up when destroying
            // the monitor object, as we've only read the string and not invalidated any underlying memory, this
            // can happen. So Strip the string to just the characters A-Z, a-z, 0-9 and punctuation.
            string deviceName = Regex.Replace(screen.DeviceName, "[^\t-~]", string.Empty );

            writer.WriteStartElement("location");
            // Invariant culture keeps "." as the decimal separator, which Load's invariant parse
            // expects.
            writer.WriteAttributeString("x", newLoc.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", newLoc.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("width", newLoc.Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("height", newLoc.Height.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("display", deviceName);
            writer.WriteEndElement();

            expertHandleGroupView1.Save(writer);
			writer.WriteEndElement();
		}

		public void Load(XmlNode node)
		{
			if (node == null || node.Name != XmlNodeName)
			{
				throw new ObvolinLoadShowException("Attempt to load a " + GetType().ToString() + " from a node that isn't a " + XmlNodeName);
			}

            // A missing or unparsable attribute leaves its field at 0. The hud then lands at the
            // monitor's top-left with width and height computed as 0.
            RectangleF newLoc = new RectangleF();

            XmlNode attrib = node.SelectSingleNode("location/@x");
            float  x;
            if (attrib != null && float.TryParse(attrib.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out x))
            {
                newLoc.X = x;
            }

            attrib = node.SelectSingleNode("location/@y");
            float y;
            if (attrib != null && float.TryParse(attrib.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out y))
            {
                newLoc.Y = y;
            }

            attrib = node.SelectSingleNode("location/@width");
            float width;
            if (attrib != null && float.TryParse(attrib.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out width))
            {
                newLoc.Width = width;
            }

            attrib = node.SelectSingleNode("location/@height");
            float height;
            if (attrib != null && float.TryParse(attrib.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out height))
            {
                newLoc.Height = height;
            }
            
            string lookForDevice = "";
            attrib = node.SelectSingleNode("location/@display");
            if (attrib != null)
            {
                lookForDevice = attrib.Value;
            }

            // Figure out which monitor this was on last time
            System.Windows.Forms.Screen usePrimary = null;
            System.Windows.Forms.Screen requestScreen = null;
            foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                if (s.Primary) usePrimary = s;
                
                // On some platforms, DeviceName contains random bits of lingering characters
                // very much as if the backing store of the string were being incorrectly cleaned up when destroying
                // the monitor object, as we've only read the string and not invalidated any underlying memory, this
                // can happen. So Strip the string to just the characters A-Z, a-z, 0-9 and punctuation.
                string cleanName = Regex.Replace(s.DeviceName, "[^\t-~]", string.Empty);

                if (cleanName == lookForDevice)
                {
                    requestScreen = s;
                    break;
                }
            }

            // If it wasn't on the old monitor, default to primary
            if (requestScreen == null)
            {
                // When the saved monitor is not found, the primary monitor is used instead.
                requestScreen = usePrimary;
            }

            // Defensively show screen - if theres a load error later, it won't position on
            // the right monitor, so just show first
            Show();

            // Move onto that monitor and figure out the resolution there to position
            this.Left = (int)(requestScreen.Bounds.Left + (requestScreen.Bounds.Width * newLoc.Left));
            this.Top = (int)(requestScreen.Bounds.Top + (requestScreen.Bounds.Height * newLoc.Top));
            this.Width = (int)(requestScreen.Bounds.Width * newLoc.Width);
            this.Height = (int)(requestScreen.Bounds.Height * newLoc.Height);

            // The title is refreshed only when a group node was loaded. Otherwise it keeps the
            // designer text.
            XmlNode groupNode = node.SelectSingleNode(ExpertHandleGroupView.XmlName);
            if (groupNode != null)
            {
                expertHandleGroupView1.Load(groupNode);
                RefreshTitle();
            }
        }

        #endregion

		/// <summary>
		/// Declared with new, this hides Form.Close. A call through a Form reference bypasses the
		/// thread marshalling.
		/// </summary>
		public new void Close()
		{
            try
            {
                // IsDisposed is checked first so no marshal is attempted onto a disposed form.
                if (!IsDisposed && InvokeRequired)
                {
                    Invoke(new VoidHandler(Close));
                    return;
                }
                base.Close();
            }
            catch(System.NullReferenceException ex)
            {
                // A NullReferenceException while closing is logged at Information level and not
                // rethrown.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }

		}

		public new void Show()
		{
			if (InvokeRequired)
			{
                // Unlike Save, Show and Hide are queued without waiting for the UI thread.
                BeginInvoke(new VoidHandler(Show));
				return;
            }
            base.Show();
            Activate();
        }

        void ExpertHud_Shown(object sender, EventArgs e)
        {
            // This is belt and braces around a couple of things:
            // 1. Keeps us out of the taskbar
            // 2. Gets us on top of the launch screen which is otherwise *loitering* somewhere
            ShowInTaskbar = false;
            
            // Hooking into this event allows us to grab the focus here after loading is done. 
            // Until then the main window grabs it with gusto
            this.Focus();
            this.BringToFront();
        }


		public new void Hide()
		{
			if (InvokeRequired)
			{
                BeginInvoke(new VoidHandler(Hide));
				return;
			}

			base.Hide();
		}

        private void RefreshTitle()
        {
            this.WindowTitle.Text = expertHandleGroupView1.Title;
        }

        private void expertHandleGroupView1_TitleChanged(object sender, EventArgs e)
        {
            // RefreshTitle is queued onto the form's thread rather than run inside the event.
            BeginInvoke(new VoidHandler(RefreshTitle));
        }

    }
}
