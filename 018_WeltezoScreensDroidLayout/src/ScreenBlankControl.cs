/*
 * Provides an empty control with no behaviour beyond ScreenControl; the screen manager registers
 * it under ControlId so a layout region can hold nothing.
 */
using Android.Content;
using Android.Util;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Droid.Layout
{
    public class ScreenBlankControl : ScreenControl
    {
        public const string ControlId = "Blank";

        public ScreenBlankControl(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public ScreenBlankControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize ();
		}

		private void Initialize()
		{
		}
    }
}
