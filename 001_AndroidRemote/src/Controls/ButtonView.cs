using System;
using Android.Content;
using Android.Views;
using Weltezo.Screens.Droid.Layout;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Graphics.Drawables;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

namespace AndroidRemote.Controls
{
	/// <summary>
	/// Screen control for a single button built from the console layout; a tap fires
	/// "Button.Selected" and a long press fires "Button.LongClick".
	/// </summary>
	public class ButtonView : ScreenControl
	{
		public const string ControlId = "Button";
		bool hasLed = false;
		bool ledOn = false;
		bool isHighlighted = false;

		public ButtonView(Context context, IAttributeSet attrs) :
			base (context, attrs)
		{
			Initialize();
		}
		public ButtonView(Context context, IAttributeSet attrs, int defStyle) :
			base(context, attrs, defStyle)
		{
			Initialize();
		
		}


		protected Button Content { get; set; }
		
		/// <summary>
		/// Creates Content before SetBackground runs, since SetBackground writes to Content and
		/// would fail on a null button.
		/// </summary>
		protected virtual void Initialize()
		{
			RegisterInterfaces();
			
			// Setup the content
			Content = new Button(this.Context);
			Content.Text = string.Empty;
			Content.TextSize = 16;
			Content.SetTextColor (Color.Rgb(250, 250, 250));
			SetBackground();
	
			// Errors from the event are logged instead of rethrown, so a failed send never escapes
			// the click handler.
			Content.Click += (o, e) =>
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

			Content.LongClickable = true;
			Content.LongClick += (o, e) => 
			{
				try
				{
					ContextExecutor.BeginFireEvent("Button.LongClick");
					// Marking the long press handled stops Android from also raising a normal
					// click for the same touch.
					e.Handled = true;
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			};
			
			AddView(Content);
		}

		/// <summary>
		/// The pressed state is added first because a StateListDrawable uses the first matching
		/// entry and the empty state set matches everything.
		/// </summary>
		protected virtual void SetBackground()
		{
			// setup the background
			var sld = new StateListDrawable();
			sld.AddState (new int[]{ Android.Resource.Attribute.StatePressed }, Resources.GetDrawable (Resource.Drawable.bkg_buttonpressed));
			sld.AddState (new int[0], IsHighlighted ? Resources.GetDrawable (Resource.Drawable.bkg_buttonhighlighted) : Resources.GetDrawable (Resource.Drawable.bkg_button));
			Content.SetBackgroundDrawable(sld);
		}


		protected Weltezo.Menus.Providers.ActionProvider Provider
		{
			get { return this.actionProvider;}
			// Disposes the previous provider before replacing it, so assigning null releases it
			// without creating a new one.
			set
			{
				if (actionProvider != null)
				{
					actionProvider.Dispose();
				}
				this.actionProvider = value;
			}
		}
		/// <summary>
		/// Created at field initialisation so it already exists when the constructor calls
		/// Initialize and RegisterInterfaces.
		/// </summary>
		protected Weltezo.Menus.Providers.ActionProvider actionProvider = new Weltezo.Menus.Providers.ActionProvider();



		public void RegisterInterfaces()
		{
			// Only "Button.Selected" is registered here, although the long press also fires
			// "Button.LongClick".
			Provider.TryRegisterEvent("Button.Selected");
		}

		/// <summary>
		/// Each property is applied only when the layout supplied it, so missing keys leave the
		/// current value unchanged.
		/// </summary>
		protected override void PropertiesChanged()
		{
			// handle the text property
			string strVal;
			if (base.TryGetPropertyString ("text", out strVal)) 
			{
				Content.Text = strVal;
			}

			// handle the hasLed property
			bool isBool;
			if (TryGetPropertyBoolean("hasLed", out isBool)) 
			{
				HasLed = isBool;
			}

			// handle the ledOn property
			if (TryGetPropertyBoolean("ledOn", out isBool)) 
			{
				LedOn = isBool;
			}

			// handle the highlight state property
			if (TryGetPropertyBoolean("highlighted", out isBool)) 
			{
				IsHighlighted = isBool;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AndroidRemote.Controls.ButtonView"/> has led.
		/// </summary>
		/// <value>
		/// <c>true</c> if has led; otherwise, <c>false</c>.
		/// </value>
		public bool HasLed
		{
			get { return hasLed;}
			set
			{
				if (hasLed != value)
				{
					hasLed = value;
					OnLedStateChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AndroidRemote.Controls.ButtonView"/> led on.
		/// </summary>
		/// <value>
		/// <c>true</c> if led on; otherwise, <c>false</c>.
		/// </value>
		public bool LedOn
		{
			get { return ledOn;}
			set
			{
				if (ledOn != value)
				{
					ledOn = value;
					OnLedStateChanged();
				}
			}
		}

		/// <summary>
		/// Called when LED state changed.
		/// </summary>
		void OnLedStateChanged()
		{
			// The image height follows the view, so at a height of 40 pixels it is drawn 30 pixels
			// tall; while Height is still 0 the image gets zero height.
			if (HasLed)
			{
				if (LedOn)
				{
					var image = Resources.GetDrawable (Resource.Drawable.chklg_check);
					image.SetBounds(0, 0, image.IntrinsicWidth, (int)(Height*.75));

					Content.SetCompoundDrawables(image, null, null, null);
					Content.SetPadding(image.IntrinsicWidth/2, 0, 0, 0);
				}
				else
				{
					var image = Resources.GetDrawable (Resource.Drawable.chklg_uncheck);
					image.SetBounds(0, 0, image.IntrinsicWidth, (int)(Height*.75));

					Content.SetCompoundDrawables(image, null, null, null);
					Content.SetPadding(image.IntrinsicWidth/2, 0, 0, 0);
				}
			}
			else
			{
				Content.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, null);
				Content.SetPadding(0, 0, 0, 0);
			}
		}

		/// <summary>
		/// Reapplies the LED image after a resize, since its bounds depend on Height.
		/// </summary>
		protected override void OnSizeChanged (int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged (w, h, oldw, oldh);
			OnLedStateChanged();
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AndroidRemote.Controls.ButtonView"/> is highlighted.
		/// </summary>
		/// <value>
		/// <c>true</c> if highlighted; otherwise, <c>false</c>.
		/// </value>
		public bool IsHighlighted
		{
			get { return isHighlighted;}
			set
			{
				// Only rebuilds the background when the value actually changes.
				if (isHighlighted != value)
				{
					isHighlighted = value;
					SetBackground();
				}
			}
		}

		/// <summary>
		/// Raises the caption changed event.
		/// </summary>
		protected override void OnCaptionChanged ()
		{
			base.OnCaptionChanged ();
			Content.Text = this.Caption;
		}

		/// <summary>
		/// Clears Provider first so the action provider is disposed before the base view.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			Provider = null;
			base.Dispose (disposing);
		}
	}
}
