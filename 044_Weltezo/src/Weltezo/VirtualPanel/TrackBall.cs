#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

using UsbBridge;
using VirtualPanel.Controllers;

#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for TrackBall.
	/// </summary>
	public class TrackBall : System.Windows.Forms.UserControl
	{
		private VirtualPanelController controller;
		private UsbPanelBridge usbBridge;
		private global::Imaging.ImageCache imageCache;

		private int displayPanelId = 0;
		private int displayBid = 0;
		private int displaySpeed = 0;
		private string displayType = "";
		
		private Point clickPoint;
		private Point movePoint;
		private Point centrePoint;
		private Rectangle centreRectangle;

		private Thread  workerThread = null;
		
		private AutoResetEvent threadSignal = null;
		
		private ManualResetEvent stopThread = null;
		private ManualResetEvent movingEvent = null;

		private bool trackOn = false;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
			
		public TrackBall(int pid, int bid, int speed, string type)
		{
			displayPanelId = pid;
			displayBid = bid;
			displaySpeed = speed;
			displayType = type;

			InitializeComponent();

			// Event handlers 
			MouseDown += new MouseEventHandler(TrackBall_MouseDown);
			MouseUp += new MouseEventHandler(TrackBall_MouseUp);
			MouseMove += new MouseEventHandler(TrackBall_MouseMove);
			Paint += new PaintEventHandler(TrackBall_Paint);
		}

		public bool TrackOn
		{
			get { return trackOn; }
			protected set { trackOn = value; }
		}

		void TrackBall_MouseUp(object e, MouseEventArgs m)
		{
			TrackOn = false;
		}
		
		void TrackBall_Paint(object e, System.EventArgs m)
		{			
			WriteTrackBall(this, m);
		}

		private void DoTrackBallThread()
		{
			try
			{
				do
				{
					while (TrackOn)
					{
						Thread.Sleep(displaySpeed);
						Thread.Sleep(displaySpeed);
					}
				
					WaitHandle[] waitHandles = new WaitHandle[] { movingEvent, threadSignal, stopThread };
					int index = WaitHandle.WaitAny(waitHandles);
					switch (index)
					{
						case 0 :
						{
							movingEvent.Reset();

							int temp;
							int diffy = movePoint.Y - clickPoint.Y;
							int diffx = movePoint.X - clickPoint.X;
							if (Math.Abs(diffx) > Math.Abs(diffy))
								temp = diffx;
							else
								temp = diffy;
							
							if (temp < 0)
							{
								while ((TrackOn)&&(temp < (0 - displaySpeed)))
								{
									temp += displaySpeed;
									Thread.Sleep(200);
									Thread.Sleep(200);
								}
							}
							else
							{
								while ((TrackOn)&&(temp > displaySpeed))
								{
									temp -= displaySpeed;
									Thread.Sleep(200);
									Thread.Sleep(200);
								}
							}
							break;
						}

						case 1 :
						{
							break;
						}

						case 2 :
						{
							// stopThread event received
							return;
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
				while (true);
			}
			catch(Exception)
			{
			}
			finally
			{
			}
		}

		private void TrackBall_MouseDown(object e, MouseEventArgs m)
		{
			clickPoint.X = m.X;
			clickPoint.Y = m.Y;
			
			if (centreRectangle.Contains(clickPoint))
				return;
		
			TrackOn = true;
			movingEvent.Set();
		}
		
		private void TrackBall_MouseMove(object e, MouseEventArgs m)
		{
			if (TrackOn)
			{
				movePoint.X = m.X;
				movePoint.Y = m.Y;
			}
		}
		
		private void WriteTrackBall(object sender, EventArgs m)
		{
			TrackBall button = (TrackBall)sender;

			Rectangle rectBounds = new Rectangle(0, 0, button.Width, button.Height);
			button.Region = new System.Drawing.Region(rectBounds);
			centrePoint = new Point(button.Width / 2, button.Height / 2);

			// Draw the button
			Graphics graphics = button.CreateGraphics();
			
			rectBounds.Inflate(-3, -3);

			SolidBrush brush0, brush1, brush2, brush3, brush4;
			brush0 = new SolidBrush(Color.FromArgb(87,87,87));
			brush1 = new SolidBrush(Color.FromArgb(153, 153, 153));
			brush2 = new SolidBrush(Color.FromArgb(197, 197, 197));
			brush3 = new SolidBrush(Color.FromArgb(211, 211, 211));
			brush4 = new SolidBrush(Color.FromArgb(225, 225, 225));
			Pen pen1 = new Pen(brush1);
			Pen pen2 = new Pen(brush2);
			Pen pen3 = new Pen(brush3);
			Pen pen4 = new Pen(brush4);
			Pen pen = pen4;
			for (int i=0; i<6; i+=2)
			{
				graphics.FillEllipse(brush0, rectBounds);
				rectBounds.X++;
				rectBounds.Y++;
				rectBounds.Width -= 2;
				rectBounds.Height -= 2;
				graphics.FillEllipse(brush4, rectBounds);
				rectBounds.X++;
				rectBounds.Y++;
				rectBounds.Width -= 2;
				rectBounds.Height -= 2;
				graphics.FillEllipse(brush2, rectBounds);
				rectBounds.X++;
				rectBounds.Y++;
				rectBounds.Width -= 2;
				rectBounds.Height -= 2;
				graphics.FillEllipse(brush1, rectBounds);
				rectBounds.X += 3;
				rectBounds.Y += 3;
				rectBounds.Width -= 6;
				rectBounds.Height -= 6;
				graphics.FillEllipse(brush3, rectBounds);
				rectBounds.X += 2;
				rectBounds.Y += 2;
				rectBounds.Width -= 4;
				rectBounds.Height -= 4;
				graphics.FillEllipse(brush4, rectBounds);
			
				graphics.DrawLine(pen, centrePoint.X, rectBounds.Y, centrePoint.X, rectBounds.Y+rectBounds.Height);
				graphics.DrawLine(pen, rectBounds.X, centrePoint.Y, rectBounds.X+rectBounds.Width, centrePoint.Y);
				pen = pen3;
			
				rectBounds.X++;
				rectBounds.Y++;
				rectBounds.Width -= 2;
				rectBounds.Height -= 2;
				rectBounds.X++;
				rectBounds.Y++;
				rectBounds.Width -= 2;
				rectBounds.Height -= 2;
				graphics.FillEllipse(brush2, rectBounds);
				rectBounds.X++;
				rectBounds.Y++;
				rectBounds.Width -= 2;
				rectBounds.Height -= 2;
				graphics.FillEllipse(brush0, rectBounds);
				rectBounds.X+=3;
				rectBounds.Y+=3;
				rectBounds.Width -= 6;
				rectBounds.Height -= 6;
				graphics.FillEllipse(brush3, rectBounds);
				rectBounds.X+=2;
				rectBounds.Y+=2;
				rectBounds.Width -= 4;
				rectBounds.Height -= 4;
				graphics.FillEllipse(brush1, rectBounds);
			
				pen = pen2;
				graphics.DrawLine(pen, centrePoint.X, rectBounds.Y, centrePoint.X, rectBounds.Y+rectBounds.Height);
				graphics.DrawLine(pen, rectBounds.X, centrePoint.Y, rectBounds.X+rectBounds.Width, centrePoint.Y);
				pen = pen4;
				
				rectBounds.X++;
				rectBounds.Y++;
				rectBounds.Width -= 2;
				rectBounds.Height -= 2;
			}
			
			graphics.FillEllipse(brush1, rectBounds);

			centreRectangle = new Rectangle(centrePoint.X-3, centrePoint.Y-3, 7, 7);
			graphics.FillEllipse(brush0, centreRectangle);
			centreRectangle.Inflate(1, 1);
			graphics.DrawEllipse(pen2, centreRectangle);

			graphics.Dispose();
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					// Stop any active tracking
					TrackOn = false;
				
					// Wake up the thread and try and shut down gracefully
					threadSignal.Set();
					Thread.Sleep(500);
				
					// Wait on the thread to exit
					if ((workerThread != null) && workerThread.IsAlive)
					{
                        try
                        {
                            if (false == workerThread.Join(5000))
                            {
                                // The thread did not exit, so call abort
                                stopThread.Set();
                                if (false == workerThread.Join(5000))
                                {
                                    workerThread.Abort();
                                    Thread.Sleep(1);
                                }
                            }
                        }
                        catch (Exception)
                        {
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
			threadSignal = new AutoResetEvent(false);
			movingEvent = new ManualResetEvent(false);
			stopThread = new ManualResetEvent(false);
			
			workerThread = new Thread(new ThreadStart(DoTrackBallThread));
			workerThread.IsBackground = true;
			workerThread.Name = "TrackBall Thread";
			workerThread.Start();
		}
		#endregion
	}
}
