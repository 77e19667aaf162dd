/*
 * A layout control that only paints the Divider drawable as its background, which both
 * constructors set through Initialize.
 */
using Android.Content;
using Android.Util;

using Weltezo.Screens.Droid.Layout;

namespace AndroidRemote.Controls
{
	public class DividerView : ScreenControl
	{
		public const string ControlId = "Divider";

		public DividerView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialize();
		}

		public DividerView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			SetBackgroundResource(Resource.Drawable.Divider);
		}
	}
}
