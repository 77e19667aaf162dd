using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Droid.Layout
{
	/// <summary>
	/// Droid screen manager.
	/// </summary>
	public class DroidScreenManager : ScreenManager<ScreenView, ScreenControl>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Weltezo.Screens.Droid.Layout.DroidScreenManager"/> class.
		/// </summary>
		public DroidScreenManager()
		{
			// Registers the blank control under its id so a layout can always name an empty region
			// without a factory of its own. The blank control is built with null attributes.
			AddControl(ScreenBlankControl.ControlId, new DroidScreenControlFactory(c => new ScreenBlankControl(c, null)));
		}
		
		/// <summary>
		/// Adds the screen.
		/// </summary>
		/// <returns>The screen.</returns>
		/// <param name="context">Context.</param>
		/// <param name="hardwareId">Hardware identifier.</param>
		/// <param name="group">Group.</param>
		/// <param name="index">Index.</param>
		/// <param name="name">Name</param>
		public ScreenView AddScreen(Context context, int hardwareId, string group, int index, string name)
		{
			// The hardware id is passed as the monitor index, which ScreenView does not keep. Only
			// group and index identify the screen.
			var view = new ScreenView(context, null, hardwareId, group, index);

            AddScreen(group, index, view);
			return view;
		}
	}
}
