using Android.Content;
using Android.Util;
using Android.Graphics;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Weltezo.Menus;
using Weltezo.Screens.Droid.Layout;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Providers;
using Weltezo.General.Utilities;
using Weltezo.Screens.Layout.Controls;

namespace AndroidRemote.Controls
{
	/// <summary>
	/// Divider view.
	/// </summary>
	public class DividerView : ScreenControl
	{

		
		/// <summary>
		/// The control identifier used to construct this control from the meta layout
		/// </summary>
		public new const string ControlId = "Divider";

		/// <summary>
		/// The color of the divider
		/// </summary>
		Color dividerColor = new Color (155, 155, 155);
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AndroidRemote.Controls.DividerView"/> class.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="attrs">Attrs.</param>
		public DividerView (Context context, IAttributeSet attrs) :
			base (context, attrs)
		{
			Initialize();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AndroidRemote.Controls.DividerView"/> class.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="attrs">Attrs.</param>
		/// <param name="defStyle">Def style.</param>
		public DividerView(Context context, IAttributeSet attrs, int defStyle) :
			base(context, attrs, defStyle)
		{
			Initialize();
			
		}
		
		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected virtual void Initialize()
		{
			RegisterInterfaces();
			
			// Setup the content
			SetBackgroundColor (dividerColor);
		}

		/// <summary>
		/// Raises the properties changed event.
		/// </summary>
		protected override void PropertiesChanged()
		{
			base.PropertiesChanged ();
		}
		
		public void RegisterInterfaces()
		{
		}
		
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
	}
}
