using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Graphics;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using Weltezo.Titan.Controllers;
using Weltezo.Menus;

namespace AndroidRemote.Controls.TitleBar
{
	/// <summary>
	/// Title bar view.
	/// </summary>
	public class TitleBarView : ButtonView
	{
		/// <summary>
		/// The control identifier used to construct this control from the meta layout
		/// </summary>
		public new const string ControlId = "TitleBar";

		/// <summary>
		/// Whether the device has connected to the console before, hence the backgrounds are different just after connection
		/// </summary>
		bool hasConnected = false;

		/// <summary>
		/// The unique device legend.
		/// </summary>
		string deviceLegend;

		/// <summary>
		/// The state of the engine
		/// </summary>
		TitanEngineController.StartupStates startState = (TitanEngineController.StartupStates) (-1);

		/// <summary>
		/// Both this constructor and the base one call the virtual Initialize, so the override runs
		/// twice and the controls it builds are added again.
		/// </summary>
		public TitleBarView(Context context, IAttributeSet attrs) :
			base (context, attrs)
		{
			Initialize();
		}


		public TitleBarView(Context context, IAttributeSet attrs, int defStyle) :
			base(context, attrs, defStyle)
		{
			Initialize();
		}

		/// <summary>
		/// Gets or sets the inner button.
		/// </summary>
		protected Button InnerButton { get; set;}

		/// <summary>
		/// Gets or sets the layout container.
		/// </summary>
		protected RelativeLayout LayoutContainer { get; set; }

		/// <summary>
		/// Gets or sets the divider.
		/// </summary>
		protected View Divider { get; set; }

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			RegisterInterfaces();

			// need to create a layout for the button + the arrow
			LayoutContainer = new RelativeLayout(this.Context);

			// Replaces the Content created by the base Initialize, and sets no click handlers on
			// it, so only the inner button sends events.
			Content = new Button(this.Context);
			Content.Text = string.Empty;
			Content.SetTextColor (Color.Rgb(250, 250, 250));
			Content.Clickable = false; // content is not clickable, only the inner button

			var rlp = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
			Content.LayoutParameters = rlp;
			LayoutContainer.AddView (Content);


			// Setup the inner button
			var innerparams = new RelativeLayout.LayoutParams((int)TypedValue.ApplyDimension(ComplexUnitType.Dip,30, Resources.DisplayMetrics), LayoutParams.MatchParent);
			
			InnerButton = new Button(this.Context);
			InnerButton.SetPadding(0, 0, 0, 0);
			InnerButton.Gravity = GravityFlags.Center;
			InnerButton.Text = "<";
			InnerButton.TextSize = 22;
			InnerButton.SetTextColor (Color.Rgb(200, 200, 200));

			var sld = new StateListDrawable();
			sld.AddState (new int[] { Android.Resource.Attribute.StatePressed }, new ColorDrawable(new global::Android.Graphics.Color(0, 0, 0, 125)));
			sld.AddState (new int[0], new ColorDrawable(Color.Transparent));
			InnerButton.SetBackgroundDrawable(sld);
			
			InnerButton.LayoutParameters = innerparams;
			LayoutContainer.AddView(InnerButton);

			InnerButton.Click += (o, e) =>
			{
				try
				{
					ContextExecutor.BeginFireEvent("Button.Selected");
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			};
			
			InnerButton.LongClickable = true;
			InnerButton.LongClick += (o, e) => 
			{
				try
				{
					ContextExecutor.BeginFireEvent("Button.LongClick");
					e.Handled = true;
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			};

			// Setup the divider
			Divider = new View(this.Context);
			// Black at alpha 80 of 255, about 31 percent opacity.
			Divider.SetBackgroundColor (new Android.Graphics.Color (0, 0, 0, 80));
			
			var dividerParams = new RelativeLayout.LayoutParams((int)TypedValue.ApplyDimension(ComplexUnitType.Dip,1, Resources.DisplayMetrics), LayoutParams.MatchParent);
			dividerParams.LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 30, Resources.DisplayMetrics);
			Divider.LayoutParameters = dividerParams;
			LayoutContainer.AddView (Divider);

			AddView(LayoutContainer);
			// Called last because SetBackground changes the visibility of InnerButton and Divider,
			// which must already exist.
			SetBackground();
		}

		/// <summary>
		/// Sets the background
		/// </summary>
		protected override void SetBackground()
		{
			// setup the background
			var sld = new StateListDrawable();

			// The starting (-1) value is outside the listed cases and falls through to the
			// connecting branch until the console reports a state.
			switch (State)
			{
				case TitanEngineController.StartupStates.OfflineMode:
				case TitanEngineController.StartupStates.DongleActive:
				case TitanEngineController.StartupStates.DongleTitanOneActive:
				case TitanEngineController.StartupStates.DongleTitanTwoActive:
				case TitanEngineController.StartupStates.DebugMode:

					sld.AddState (new int[] { Android.Resource.Attribute.StatePressed }, Resources.GetDrawable (Resource.Drawable.bkg_titanmain_running_pressed));
					sld.AddState (new int[0], Resources.GetDrawable (Resource.Drawable.bkg_titanmain_running));

					InnerButton.Visibility = ViewStates.Visible;
					Divider.Visibility = ViewStates.Visible;
					break;

				case TitanEngineController.StartupStates.Startup:
				case TitanEngineController.StartupStates.ChangingSession:
				case TitanEngineController.StartupStates.Loading:

					sld.AddState (new int[] { Android.Resource.Attribute.StatePressed }, Resources.GetDrawable (Resource.Drawable.bkg_titanmain_starting_pressed));
					sld.AddState (new int[0], Resources.GetDrawable (Resource.Drawable.bkg_titanmain_starting));

					// Remembers that startup has been seen, so a later unlisted state shows the
					// running look instead of connecting.
					hasConnected = true;

					InnerButton.Visibility = ViewStates.Visible;
					Divider.Visibility = ViewStates.Visible;
					break;

				default:
					// before and just after a connection
					if (hasConnected)
					{
						sld.AddState (new int[] { Android.Resource.Attribute.StatePressed }, Resources.GetDrawable (Resource.Drawable.bkg_titanmain_running_pressed));
						sld.AddState (new int[0], Resources.GetDrawable (Resource.Drawable.bkg_titanmain_running));
						
						InnerButton.Visibility = ViewStates.Visible;
						Divider.Visibility = ViewStates.Visible;
					}
					else
					{
						// currently connecting
						sld.AddState (new int[] { Android.Resource.Attribute.StatePressed }, Resources.GetDrawable (Resource.Drawable.bkg_titanmain_connecting_pressed));
						sld.AddState (new int[0], Resources.GetDrawable (Resource.Drawable.bkg_titanmain_connecting));
						
						// Gone rather than Invisible, so while connecting the inner button and
						// divider take up no space.
						InnerButton.Visibility = ViewStates.Gone;
						Divider.Visibility = ViewStates.Gone;
					}
					break;
			}

			Content.SetBackgroundDrawable(sld);
		}

		/// <summary>
		/// Raises the properties changed event.
		/// </summary>
		protected override void PropertiesChanged()
		{
			// handle the text property
			base.PropertiesChanged ();

			// handle the deviceLegend property
			string v;
			if (TryGetPropertyString ("deviceLegend", out v)) 
			{
				DeviceLegend = v;
			}

			// handle the state property
			ActionParameter ap;
			// The raw value is cast directly to a StartupStates, so a number with no named member
			// also ends up in the default branch.
			if (Properties.TryGetValue ("state", out ap)) 
			{
				State = (TitanEngineController.StartupStates)ap.Value;
			}
		}

		/// <summary>
		/// Gets or sets the device legend.
		/// </summary>
		/// <value>The device legend.</value>
		public string DeviceLegend
		{
			get { return deviceLegend;}
			set
			{
				if (deviceLegend != value)
				{
					deviceLegend = value;
					OnCaptionChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the state of the startup.
		/// </summary>
		/// <value>The state of the startup.</value>
		public TitanEngineController.StartupStates State
		{
			get { return startState;}
			set
			{
				// Caption and background are refreshed only on a real change, which avoids
				// rebuilding drawables on repeated updates.
				if (startState != value)
				{
					startState = value;
					OnCaptionChanged();
					SetBackground();
				}
			}
		}

		/// <summary>
		/// Raises the caption changed event.
		/// </summary>
		protected override void OnCaptionChanged ()
		{
			// The "Connected to" text needs both a legend and a reported state; otherwise the
			// plain caption from the base class is shown.
			if (! string.IsNullOrEmpty(DeviceLegend) && State != (TitanEngineController.StartupStates)(-1))
			{
				Content.Text = string.Format("Connected to {0}", DeviceLegend);
			}
			else
			{
				base.OnCaptionChanged();
			}
		}
	}
}
