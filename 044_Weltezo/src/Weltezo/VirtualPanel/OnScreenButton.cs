/*
 * Describes a rectangular touch area on an LCD image and the panel item it drives. The LCD control
 * calls HitTest with click coordinates and, on a hit, uses ItemId.
 */
#region Using Directives

using System.Windows.Forms;

#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for OnScreenButton.
	/// </summary>
	public class OnScreenButton
	{
        private int displayPanelId = 0;
        private int displayItemId = 0;

        private int displayX = 0;
        private int displayY = 0;

        private int displayWidth = 0;
        private int displayHeight = 0;

		/// <summary>
		/// Values are stored as given, with no check on size or sign.
		/// </summary>
		public OnScreenButton(int panelId, int itemId, int x, int y, int width, int height)
		{
            this.displayPanelId = panelId;
            this.displayItemId = itemId;

            this.displayX = x;
            this.displayY = y;

            this.displayWidth = width;
            this.displayHeight = height;
		}

        public int PanelId
        {
            get { return displayPanelId; }
            set { displayPanelId = value; }
        }

        public int ItemId
        {
            get { return displayItemId; }
            set { displayItemId = value; }
        }

        public int X
        {
            get { return displayX; }
            set { displayX = value; }
        }

        public int Y
        {
            get { return displayY; }
            set { displayY = value; }
        }

        public int Width
        {
            get { return displayWidth; }
            set { displayWidth = value; }
        }

        public int Height
        {
            get { return displayHeight; }
            set { displayHeight = value; }
        }

        /// <summary>
        /// Both bounds are strict. For X=10 and Width=20, hitX must be 11 to 29; points on an edge
        /// at 10 or 30 miss, and a width of 0 or 1 never hits.
        /// </summary>
        public bool HitTest(int hitX, int hitY)
        {
            if (hitX > displayX && hitX < (displayX + displayWidth))
            {
                if (hitY > displayY && hitY < (displayY + displayHeight))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
