/*
 * Base renderer for one handle slot: it keeps the bound handle and its state info and turns them
 * into strings. It lays out text rows inside the slot rectangle and draws the legend, a one-pixel
 * outline and, for an active handle, a solid bar along the top. Subclasses override
 * UpdateStateInfo to build their strings, SetLegendRectangle and SetClientRectangle to claim rows,
 * and DoDrawing to draw extra text before calling the base. GetHandleRenderer picks the subclass
 * from the handle's type. DrawControl and Dispose share a lock, so nothing is drawn after
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
	/// <summary>
	/// Renders the legend and outline of a handle slot.
	/// </summary>
	class HandleRenderer : IDisposable, IGdiHandleRenderer, IHandleRenderer
	{
		protected RectangleF legendRectangle;

		protected Rectangle outlineRectangle;
		protected Rectangle topBorderRectangle;
		/// <summary>
		/// The top bar's height in pixels; text rows start below it.
		/// </summary>
		private const int topBarHeight = 3;
		private const int outlineWidth = 1;

		/// <summary>
		/// The slot rectangle rounded to whole pixels; every text row is derived from it.
		/// </summary>
		protected Rectangle FullRectangle;
		Handle handle;
		protected StateInfo info;
		private Control parentControl;

		protected Font textFont = new Font("Arial", 6.75f, GraphicsUnit.Point);
		protected StringFormat textFormat = new StringFormat(StringFormat.GenericTypographic);
		protected SolidBrush textBrush = new SolidBrush(Color.Black);
		protected bool disposed = false;
		protected object disposeLock = new object();

		/// <summary>
		/// BoundHandle is set first, so its setter loads the state info before UpdateStateInfo,
		/// which subclasses override, reads it.
		/// </summary>
		public HandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl)
		{
			BoundHandle = handle;
			BoundLocation = location;
			ParentControl = parentControl;

			UpdateStateInfo();
		}

		public void DrawControl(Graphics graphics)
		{
			lock (disposeLock)
			{
				if (!disposed)
				{
					graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
					DoDrawing(graphics);
				}
			}
		}

		protected virtual void DoDrawing(Graphics graphics)
		{
			DrawLegend(graphics);
			DrawOutline(graphics);
		}

		void DrawOutline(Graphics graphics)
		{
			graphics.DrawRectangle(Pens.Black, outlineRectangle);

			if (DrawTopBorder)
				graphics.FillRectangle(Brushes.Black, topBorderRectangle);
		}

		protected virtual void DrawLegend(Graphics graphics)
		{
			if (legendRectangle.Height > 0)
			{
				graphics.DrawString(Legend, textFont, textBrush, legendRectangle,
					textFormat);
			}
		}

		public virtual void SetClientRectangle(RectangleF ClientRectangle)
		{
			FullRectangle = Rectangle.Round(ClientRectangle);

			// Until this runs, every text rectangle has zero height, so no text is drawn.
			SetLegendRectangle(FullRectangle);
			SetOutlineRectange(FullRectangle);
			SetTopBorderRectangle(FullRectangle);
		}

		void SetTopBorderRectangle(Rectangle rectangle)
		{
			topBorderRectangle = new Rectangle(rectangle.X, rectangle.Y,
				rectangle.Width, topBarHeight);
		}

		void SetOutlineRectange(Rectangle bounds)
		{
			outlineRectangle = new Rectangle(bounds.X, bounds.Y, bounds.Width,
				bounds.Height + 1);
		}

		protected virtual void SetLegendRectangle(Rectangle bounds)
		{
			// The default legend fills all four rows.
			legendRectangle = GetTextBounds(bounds, 0, 4);
		}

		/// <summary>
		/// The slot is split into four equal rows below the top bar, and a request covers height
		/// rows starting at row. Example: a 43 px slot gives (43 - 3) / 4 = 10 px rows, so row 2
		/// with height 1 starts 23 px down and is 10 px tall. Horizontally, text is inset by the
		/// outline width plus WingHandleSlotView.textXSpacing on each side.
		/// </summary>
		protected Rectangle GetTextBounds(Rectangle bounds, int row, int height)
		{
			// Below 35 px there is room for only one line. Row 0 gets the whole area under the top
			// bar whatever height is asked for, and every other row gets an empty rectangle, which
			// the draw methods skip.
			if (bounds.Height < 35)
			{
				if (row > 0)
					return new Rectangle();
				else
				{
					return new Rectangle(
						bounds.X + outlineWidth + WingHandleSlotView.textXSpacing,
						bounds.Y + topBarHeight,
						bounds.Width - outlineWidth * 2 - WingHandleSlotView.textXSpacing * 2,
						bounds.Height - topBarHeight);
				}
			}
			int unitHeight = (bounds.Height - topBarHeight) / 4;

			return new Rectangle(
				bounds.X + outlineWidth + WingHandleSlotView.textXSpacing,
				bounds.Y + topBarHeight + row * unitHeight,
				bounds.Width - outlineWidth * 2 - WingHandleSlotView.textXSpacing * 2,
				unitHeight * height);
		}

		public bool DrawTopBorder { get; set; }

		public virtual void SelectedStateChanged()
		{
			// The top bar marks an active handle; with no handle bound, it is off.
			DrawTopBorder = BoundHandle != null && BoundHandle.Active;
		}

		public virtual Handle BoundHandle
		{
			get
			{
				return handle;
			}
			set
			{
				// State info is reloaded only when a different handle is bound, and binding null
				// clears it.
				if (handle != value)
				{
					handle = value;
					SetInfo(handle == null ? null : handle.Info);
				}
			}
		}

		public AcwHandleLocation BoundLocation { get; }

		public IEnumerable<Handle> AllHandles
		{
			get { return BoundHandle.ToEnumerable(); }
		}
		
		protected virtual void SetInfo(StateInfo stateInfo)
		{
			info = stateInfo;
		}

		protected virtual StateInfo Info {
			get {
				return info;
			}
		}

		protected Control ParentControl {
			get {
				return parentControl;
			}
			private set {
				parentControl = value;
			}
		}

		public virtual void UpdateStateInfo()
		{
			if (BoundHandle != null)
			{
				// The legend is the handle's description with "Cue List" shortened to "List".
				Legend = BoundHandle.GetDescription(true).Replace("Cue List", "List");
			}
			else
			{
				Legend = string.Empty;
			}
			// Subclasses that override SelectedStateChanged get it refreshed after every state
			// update through this call.
			SelectedStateChanged();
		}

		public void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter=null)
		{
		}

		protected string Legend { get; set; }

		public void Dispose()
		{
			lock (disposeLock)
			{
				// The flag is set under the same lock as DrawControl, so a draw in progress
				// finishes before the brush is released and every later draw is skipped.
				disposed = true;
				textBrush.Dispose();
			}
		}

		/// <summary>
		/// The tests run in order and the first match wins, so ABMasterHandle is checked ahead of
		/// MasterHandle. A null handle gets a renderer that draws nothing, and any other handle
		/// type gets this base renderer.
		/// </summary>
		internal static IGdiHandleRenderer GetHandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl)
		{
			if (handle == null)
				return new EmptyHandleRenderer(handle, location, parentControl);

			if (handle is MemoryHandle)
				return new MemoryHandleRenderer(handle, location, parentControl);

			if (handle is ChaseHandle)
				return new ChaseHandleRenderer(handle, location, parentControl);

			if (handle is CueListHandle)
				return new CueListHandleRenderer(handle, location, parentControl);

			if (handle is ABMasterHandle)
				return new ABMasterHandleRenderer(handle, location, parentControl);

			if (handle is MasterHandle)
				return new MasterHandleRenderer(handle, location, parentControl);

			return new HandleRenderer(handle, location, parentControl);
		}
	}
}
