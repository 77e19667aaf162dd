#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for OneDrawControl.
	/// </summary>
	public class OneDrawControl : System.Windows.Forms.UserControl
	{
        private List<Control> controls = new List<Control>();
        private Dictionary<Control, int> dirtyFlags = new Dictionary<Control, int>();

        private Rectangle targetBounds;
		private Bitmap backBitmap;
		private Bitmap LCDBitmap;
		private OneDrawChild child;
		
		private Thread  workerThread = null;
		
		private AutoResetEvent threadSignal = new AutoResetEvent(false);
		
		private ManualResetEvent stopThread = null;

		private bool isShuttingDown = false;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public OneDrawControl()
		{
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);

            child = new OneDrawChild();

            child.Invalidated += new InvalidateEventHandler(child_Invalidated);

            // NOTE This UserControl should have only one child
            Controls.Add(child);
		}

        public void AddControl(Control newItem)
        {
            lock(controls)
            {
                controls.Add(newItem);
            }
            newItem.Invalidated += delegate { newItem_Invalidated(newItem); };
        }

		protected override void OnLoad(System.EventArgs e)
		{
			stopThread = new ManualResetEvent(false);
			workerThread = new Thread(new ThreadStart(ThreadWorker));
			workerThread.IsBackground = true;
			workerThread.Name = "Main Drawing Thread";
			workerThread.Priority = ThreadPriority.Highest;
			workerThread.Start();

			base.OnLoad(e);

            targetBounds = child.DisplayRectangle;
		}
		
		void child_Invalidated(object sender, InvalidateEventArgs m)
		{
            Bitmap newBack = new Bitmap(this.Width, this.Height);
			child.Draw(newBack, targetBounds);
            backBitmap = newBack;

			DrawControl((Control)sender);
		}

        void newItem_Invalidated(Control item)
        {
            DrawControl(item);
        }

        public void DrawAll()
		{
            backBitmap = new Bitmap(this.Width, this.Height);

			child.Draw(backBitmap, targetBounds);

            foreach (Control control in controls)
            {
                DrawControl(control);
            }

        }

        public void DrawControl(Control item) 
        {
            lock(dirtyFlags)
            {
                if (dirtyFlags.ContainsKey(item))
                {
                    dirtyFlags[item] = int.MaxValue;
                }
                else
                {
                    dirtyFlags.Add(item, int.MaxValue);
                }
            }
                
            threadSignal.Set();
        }

		private void ThreadWorker()
		{
			// NOTE The thread is a background thread
			try
			{
				while (!isShuttingDown)
				{
					WaitHandle[] waitHandles = new WaitHandle[] { stopThread, threadSignal };
					int index = WaitHandle.WaitAny(waitHandles);
					switch (index)
					{
						case 0 :
						{
							isShuttingDown = true;
							break;
						}

						case 1 :
						{
                            lock(controls)
                            {
                                // Each control is drawn here, on this thread, so all are drawn
                                // before the back buffer is shown.
                                foreach (Control control in controls)
                                {
                                    DrawControlCallback(control);
                                }
                            }

                            this.BeginInvoke(new MethodInvoker(Invalidate));
                            
							break;
						}

						default :
						{
							// just in case

#if DEBUG
                            Debug.Assert(false);
#endif
                            break;
						}
					}
				}
            }
			catch(Exception)
			{
			}
			finally
			{
			}
        }

        public void DrawControlCallback(object control)
        {
            Control thisControl = (Control)control;

            Bitmap back;
            Bitmap childBack;

            // HACK - Deal with the LCD as a special case
            if (thisControl is LCDControl)
            {
                back = backBitmap;
                if (LCDBitmap == null)
                {
                    LCDBitmap = new Bitmap(this.Width, this.Height);
                }
                childBack = LCDBitmap;
            }
            else
            {
                back = backBitmap;
                childBack = backBitmap;
            }
        
            Graphics backGraphics = Graphics.FromImage(back);

            Graphics childGraphics = Graphics.FromImage(childBack);

            Rectangle itemTargetBounds = new Rectangle(
                thisControl.Location.X,
                thisControl.Location.Y,
                thisControl.Width,
                thisControl.Height);

            PaintEventArgs pinEventArgs; 
            PaintEventArgs poutEventArgs;

            Rectangle tb = child.DisplayRectangle;
            pinEventArgs = new PaintEventArgs(childGraphics, tb);
            poutEventArgs = new PaintEventArgs(backGraphics, itemTargetBounds);

            InvokePaintBackground(thisControl, pinEventArgs);
            InvokePaint(thisControl, poutEventArgs);

            lock(dirtyFlags)
            {
                dirtyFlags[thisControl] = 0;
                Monitor.PulseAll(dirtyFlags);
            }
        }

		protected override void OnInvalidated(System.Windows.Forms.InvalidateEventArgs e)
		{
			base.OnInvalidated(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (backBitmap != null)
			{
				e.Graphics.DrawImageUnscaled(backBitmap, 0, 0);
            }

		}

        protected override void OnPaint(PaintEventArgs e)
        {
            Console.WriteLine("OneDrawControl:OnPaint");

            SuspendLayout();
            if (backBitmap != null)
            {
                Console.WriteLine("OneDrawControl:OnPaint:drawing backbitmap");
                e.Graphics.DrawImageUnscaled(backBitmap, 0, 0);
            }
            ResumeLayout();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (HitTestControl(child, e.X, e.Y))
            {
                child.RaiseMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X - child.DisplayRectangle.X,
                    e.Y - child.DisplayRectangle.Y, e.Delta)); ;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (HitTestControl(child, e.X, e.Y))
            {
                child.RaiseMouseUp(new MouseEventArgs(e.Button, e.Clicks, e.X - child.DisplayRectangle.X,
                    e.Y - child.DisplayRectangle.Y, e.Delta)); ;
            }
            base.OnMouseUp(e);
        }

        private bool HitTestControl(Control control, int x, int y)
        {
            return true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (HitTestControl(child, e.X, e.Y))
            {
                child.RaiseMouseMove(new MouseEventArgs(e.Button, e.Clicks, e.X - child.DisplayRectangle.X,
                    e.Y - child.DisplayRectangle.Y, e.Delta)); ;
            }
            base.OnMouseMove(e);
        }
		
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					// Set the flag so that any active canvas is
					// aborted.
					isShuttingDown = true;
				
					// Wake up the thread 
					threadSignal.Set();
				
					// Wait on the thread to exit
					if ((workerThread != null) && (workerThread.ThreadState != System.Threading.ThreadState.Unstarted))
					{
						if (false == workerThread.Join(5000))
						{
							// The thread did not exit, so call abort
							stopThread.Set();

							if (false == workerThread.Join(5000))
							{
								workerThread.Abort();
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion

    }
}
