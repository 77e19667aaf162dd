using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Droid.Layout
{
	/// <summary>
	/// Root frame for one screen. Layout work is delegated to a helper that builds the content.
	/// </summary>
	public class ScreenView : FrameLayout, IScreenLayoutView, IScreenView
	{
		public ScreenView(Context context, IAttributeSet attrs, int monitorIndex, string group, int index) : base(context, attrs)
		{
			Initialize();
			
			ScreenGroup = group;
			ScreenIndex = index;
		}

		/// <summary>
		/// This constructor leaves the group and index unset.
		/// </summary>
		public ScreenView (Context context, IAttributeSet attrs, int defStyle)	: base (context, attrs, defStyle)
		{
			Initialize ();
		}

		private void Initialize()
		{
			helper = new DroidScreenViewHelper(this);
		}
		
		public void CurrentLayoutChanged(object sender, EventArgs e)
		{
			helper.CurrentLayoutChanged(sender, e);
		}

        public void RefreshView()
        {
            // Rebuilding is posted to the UI thread by the helper, so this may be called from any
            // thread.
            helper.SetScreenLayout();
        }

		/// <summary>
		/// Gets the current layout info.
		/// </summary>
		public ScreenLayoutInfoNode CurrentLayoutInfo
		{
			get { return helper.CurrentLayoutInfo; }
		}

		protected override void Dispose(bool disposing)
		{
			// The helper is disposed before the base view so its controls are released first.
			helper.Dispose();
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets or sets the screen group.
		/// Can be null if not a group screen
		/// </summary>
		/// <value>
		/// The screen group.
		/// </value>
		public string ScreenGroup
		{
			get
			{
				return helper.ScreenGroup;
			}
			set
			{
				helper.ScreenGroup = value;
			}
		}

		/// <summary>
		/// Gets or sets the index of the screen.
		/// </summary>
		/// <value>
		/// The index of the screen.
		/// </value>
		public int ScreenIndex
		{
			get
			{
				return helper.ScreenIndex;
			}
			set
			{
				helper.ScreenIndex = value;
			}
		}

		public Dictionary<string, ScreenControlFactory> ControlFactory
		{
			get
			{
				return helper.ControlFactory;
			}
			set
			{
				helper.ControlFactory = value;
			}
		}

		public MenuStack MenuStack
		{
			get
			{
				return helper.MenuStack;
			}
			set
			{
				helper.MenuStack = value;
			}
		}

		public void Show()
		{
		}
		
		private DroidScreenViewHelper helper;
	}
}
