using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Droid.Layout;
using Weltezo.Menus;
using System.Collections.Generic;
using AndroidRemote;
using AndroidRemote.Controls;
using AndroidRemote.Controls.HandleGrid;
using AndroidRemote.Controls.TitleBar;
using AndroidRemote.Controls.AttributeEditor;
using AndroidRemote.Controls.ServerBrowser;
using Weltezo.Titan.Controllers;

namespace AndroidRemote
{
	/// <summary>
	/// Main activity.
	/// </summary>
	[Activity (Label = "Titan V10.1", 
	          MainLauncher = true,
	          Icon = "@drawable/ic_launcher",
	          ScreenOrientation=ScreenOrientation.Portrait,
	          ConfigurationChanges= ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
	public class MainActivity : Activity
	{

		/// <summary>
		/// Gets or sets the panel manager.
		/// Note: this is static, because the application is running as a service, so this instance will change all the time
		/// which does not work. The activity contexts change though, so they are handled separately.
		/// </summary>
		protected static AndroidPanelManager panelManager = null;

		RelativeLayout layout;
		ImageView watermarkImage;

		/// <summary>
		/// Raises the create event.
		/// </summary>
		/// <param name="bundle">Bundle.</param>
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			// A static panel manager is created only on the first launch; a recreated activity
			// reuses it and only rebuilds the screen against the new context.
			if (panelManager == null)
			{
				// The app hasn't been launched, so we start the controller framework.
				ExceptionManager.Initialise();
				// Both handlers are attached only once, because this block only runs while
				// panelManager is null.
				AppDomain.CurrentDomain.UnhandledException += AppDomain_Handler;
				AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

				// create panel manager
				panelManager = new AndroidPanelManager ()
				{
					ActivityContext = this,
				};
				
				// Start the panel manager.
				panelManager.Start ();
			}
			else
			{
				// refresh the activity context
				panelManager.ActivityContext = this;
				// the activity was started before, so we have to recreate the main screen
				panelManager.StartOrRestartScreen ();
				// The activity context must be set before the screen is rebuilt, because the
				// screen is created from ActivityContext.
				panelManager.MainScreen.RefreshView();
			}
			
			// Has to come before SetContentView, because Android rejects window feature requests
			// after the content has been set.
			RequestWindowFeature (WindowFeatures.NoTitle);


			// Build the screen from the meta layout
			layout = new RelativeLayout (this);
			watermarkImage = new ImageView (this);
			watermarkImage.SetImageResource (Resource.Drawable.Eos);
			var lp2 = new RelativeLayout.LayoutParams ((int)(TypedValue.ApplyDimension (ComplexUnitType.Dip, 400, this.Resources.DisplayMetrics)), (int)(TypedValue.ApplyDimension (ComplexUnitType.Dip, 130, this.Resources.DisplayMetrics)));
			// The negative margins move the watermark 50 dp past the right edge and 7 dp past the
			// bottom, so part of it is clipped.
			lp2.RightMargin = (int)(TypedValue.ApplyDimension (ComplexUnitType.Dip, -50, this.Resources.DisplayMetrics));
			lp2.BottomMargin = (int)(TypedValue.ApplyDimension (ComplexUnitType.Dip, -7, this.Resources.DisplayMetrics));
			lp2.AddRule (LayoutRules.AlignParentBottom);
			lp2.AddRule (LayoutRules.AlignParentRight);
			watermarkImage.LayoutParameters = lp2;
			watermarkImage.SetScaleType (ImageView.ScaleType.FitEnd);
			layout.AddView (watermarkImage);
			
			panelManager.MainScreen.LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// Added after the watermark so the main screen draws on top of it.
			layout.AddView (panelManager.MainScreen);
			SetContentView (layout);
			layout.SetBackgroundColor (Android.Graphics.Color.Rgb (51, 51, 51));
		}
		
		/// <summary>
		/// Raises the android environment unhandled exception raiser event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void AndroidEnvironment_UnhandledExceptionRaiser (object sender, RaiseThrowableEventArgs e)
		{
			ExceptionManager.LogException (e.Exception, System.Diagnostics.TraceEventType.Error);
		}
		
		/// <summary>
		/// Appdomains the handler.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void AppDomain_Handler (object sender, UnhandledExceptionEventArgs e)
		{
			ExceptionManager.LogException (e.ExceptionObject as Exception, System.Diagnostics.TraceEventType.Error);
		}
		
		/// <summary>
		/// Raises the back pressed event.
		/// </summary>
		public override void OnBackPressed ()
		{
			// handle the back button behaviour
			if (panelManager.MenuSystem.PrimaryStack.Stack.Count > 1)
			{
				// Back first leaves nested menus; only at the root menu does it fall through to
				// the default close behaviour.
				panelManager.MenuSystem.PrimaryStack.ExitRootOrLatched();
			}
			else
			{
				base.OnBackPressed();
			}
		}
		
		/// <summary>
		/// Creates the dialog.
		/// </summary>
		/// <returns>The dialog.</returns>
		/// <param name="id">Identifier.</param>
		protected override Dialog OnCreateDialog (int id)
		{
			// forward the dialog event to the alerts handler
			return panelManager.Alerts.CreateDialog(id);
		}
		
		/// <summary>
		/// Raises the activity result event.
		/// </summary>
		/// <param name="requestCode">Request code.</param>
		/// <param name="resultCode">Result code.</param>
		/// <param name="data">Data.</param>
		protected override void OnActivityResult (int requestCode, Result resultCode, Android.Content.Intent data)
		{
			// Errors are logged here so a bad result does not crash the activity.
			try
			{
				// Some time ago the device has requested from us a custom sketch, let's see if this is it
				base.OnActivityResult(requestCode, resultCode, data);
				if (data != null &&
				    data.HasExtra ("com.weltezo.androidlib.drawingPath"))
				{
					string path = data.GetStringExtra ("com.weltezo.androidlib.drawingPath");
					if (! string.IsNullOrWhiteSpace(path))
					{
						// inform the devices of the new image AND instruct the device to use it
						panelManager.AndroidIconController.SetCurrentIconId (path);
						
						// Inform the device the new sketch is ready
						panelManager.MenuSystem.InjectInput(MenuEventTypes.OnPropertyChanged, "SketchComplete", string.Empty);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
		}
	}
}
