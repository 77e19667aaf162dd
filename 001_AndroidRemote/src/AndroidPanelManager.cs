using Weltezo.Remote;
using Weltezo.Titan.Controllers;
using Weltezo.Titan;
using Weltezo.Screens.Droid.Layout;
using AndroidRemote.Controls;
using Weltezo.Menus;
using System.Collections.Generic;
using System.Net;
using AndroidRemote.Controls.HandleGrid;
using AndroidRemote.Controls.TitleBar;
using AndroidRemote.Controls.AttributeEditor;
using AndroidRemote.Controls.ServerBrowser;
using Android.Widget;
using Android.Views;
using Android.Content;
using Weltezo.Screens.Layout;


namespace AndroidRemote
{
	/// <summary>
	/// Android panel manager.
	/// </summary>
	[MenuProvider("PanelManager")]
	public class AndroidPanelManager : RemotePanelManager
	{
		/// <summary>
		/// Preference key under which the last console address is saved.
		/// </summary>
		const string LastConnectedIpKey = "LastConnectedIp";

		DroidScreenManager droidScreenManager;

		public AndroidPanelManager() : base()
		{
			this.SettingsProvider = new DroidSettingsProvider();
		}

		/// <summary>
		/// Gets or sets the main screen.
		/// </summary>
		/// <value>The main screen.</value>
		public ScreenView MainScreen { get; protected set;}

		/// <summary>
		/// Gets or sets the activity context.
		/// Because the panel manager is running as a service, the activity can have multiple instances when it's interacting with the app.
		/// </summary>
		/// <value>The activity context.</value>
		public Android.App.Activity ActivityContext { get; set;}

		/// <summary>
		/// Starts the screen manager, the main screen is created here from the meta layout
		/// </summary>
		protected override void StartScreenManager ()
		{
			// The alert manager must exist before the screen, because OnCreateDialog sends dialog
			// requests to it.
			Alerts = new AndroidRemote.Controls.AlertMenu.AlertManager ()
			{
				ActivityContext = this.ActivityContext,
			};
			Alerts.AlertStack = this.AlertStack;

			droidScreenManager = new DroidScreenManager ();
			droidScreenManager.MenuSystem = this.MenuSystem;

			// add each screen control type
			droidScreenManager.AddControl (ButtonView.ControlId, new DroidScreenControlFactory ((c) => {return new ButtonView (c, null);}));
			droidScreenManager.AddControl ("Prompt", new DroidScreenControlFactory ((c) => {return new PromptView (c, null);}));
			droidScreenManager.AddControl ("AttributeControl", new DroidScreenControlFactory ((c) => {return new AttributeEditorView (c, null);}));
			droidScreenManager.AddControl ("softKeyMenu", new DroidScreenControlFactory ((c) => {return new SoftkeyMenuView (c, null);}));
			droidScreenManager.AddControl ("HandleGrid", new DroidScreenControlFactory ((c) => {return new HandleGridView (c, null);}));
			droidScreenManager.AddControl ("TitanNetBrowser", new DroidScreenControlFactory ((c) => {return new TitanNetSessionBrowser (c, null);}));
			droidScreenManager.AddControl (DividerView.ControlId, new DroidScreenControlFactory ((c) => {return new DividerView (c, null);}));
			droidScreenManager.AddControl ("LoadingShowControl", new DroidScreenControlFactory ((c) => {return new LoadProgressView (c, null);}));
			droidScreenManager.AddControl (TitleBarView.ControlId, new DroidScreenControlFactory ((c) => {return new TitleBarView (c, null);}));


			// Load the meta layout
			StartOrRestartScreen ();
		}

		/// <summary>
		/// Starts or restarts the screen
		/// </summary>
		public void StartOrRestartScreen()
		{
			// remove the old one first
			droidScreenManager.RemoveScreen ("jimmy", 0);
			// create the new one
			MainScreen = droidScreenManager.AddScreen (ActivityContext, 0, "jimmy", 0, "Issac");
		}

		/// <summary>
		/// Stops the screen manager. All screen are disposed here
		/// </summary>
		protected override void StopScreens ()
		{
			droidScreenManager.Dispose ();
		}
		/// <summary>
		/// Initialises the controllers.
		/// </summary>
		protected override void InitialiseControllers ()
		{
			base.InitialiseControllers ();
		}

		/// <summary>
		/// Gets the unique hardware identifier.
		/// </summary>
		/// <returns>The hardware identifier.</returns>
		protected override string GetHardwareIdentifier ()
		{
			// Uses ActivityContext, so this needs an activity to have been set first.
			return Android.Provider.Settings.Secure.GetString(ActivityContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
		}

		/// <summary>
		/// Creates the icon controller.
		/// </summary>
		protected override void CreateIconController ()
		{
			base.Icons = new AndroidIconController ();
			base.Icons.Session = base.Session;

			// The icon size will be about a 3rd smaller than the screen width
			var display = ActivityContext.WindowManager.DefaultDisplay;
			((AndroidIconController)base.Icons).DeviceRenderWidth = display.Width / 3 * 2;
			((AndroidIconController)base.Icons).DeviceRenderHeight = (int)(50 * ActivityContext.Resources.DisplayMetrics.Density) * 2;
		}

		/// <summary>
		/// Store the last IP for later use on launch that the user connected to
		/// </summary>
		/// <param name="address">Address.</param>
		protected override void StoreLastConnection(IPAddress address)
		{
			Android.Content.ISharedPreferences prefs = this.ActivityContext.GetSharedPreferences ("SETTINGS_FILE", FileCreationMode.Private);

			Android.Content.ISharedPreferencesEditor editor = prefs.Edit ();
			// Removes the old key, then writes the new value in the same edit.
			editor.Remove(LastConnectedIpKey);
			editor.PutString(LastConnectedIpKey, address.ToString());
			// only way to make it stick, apply always and 1 in 3 attempts fail
			editor.Commit ();
		}

		/// <summary>
		/// Gets the last known connection ip.
		/// </summary>
		/// <param name="propertyId">Property identifier where to store the IP.</param>
		public override void GetLastConnectionIp(string propertyId)
		{
			Android.Content.ISharedPreferences prefs = this.ActivityContext.GetSharedPreferences ("SETTINGS_FILE", FileCreationMode.Private);
			
			string ip = prefs.GetString (LastConnectedIpKey, "10.0.0.1");

			Provider.SetProperty(propertyId, ip);
		}

		public AndroidRemote.Controls.AlertMenu.AlertManager Alerts { get; protected set;}
		public AndroidIconController AndroidIconController { get { return Icons as AndroidIconController;}}

		/// <summary>
		/// Gets the device legend.
		/// </summary>
		/// <returns>The device legend.</returns>
		protected override string GetDeviceLegend ()
		{
			string deviceLegend = null;

			// The Bluetooth name is preferred; with no adapter or an empty name, the device model
			// is used instead.
			var default_adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;

			if (default_adapter != null)
			{
				deviceLegend = default_adapter.Name;
			}
			if (!string.IsNullOrEmpty (deviceLegend)) {
				return deviceLegend;
			}
			return Android.OS.Build.Model;
		}
	}
}
