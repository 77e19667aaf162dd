/*
 * An on-screen key that mirrors a hardware key's LED and colour state and injects button events
 * into the menu manager. Parameter changes reach OnPropertyChanged, which moves them onto the UI
 * thread and maps them to dependency properties. A left press sends button-down and captures the
 * mouse until the release sends button-up. A right press latches the key down until the next left
 * or right press releases it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("KeyHardware")]
	public class KeyHardware : HardwareItem
	{
		#region Dependancy properties



		public static readonly DependencyProperty  HasLedProperty       = DependencyProperty.Register("HasLed",      typeof(bool),  typeof(KeyHardware), new UIPropertyMetadata(false));
		public static readonly DependencyProperty  LedLevelProperty     = DependencyProperty.Register("LedLevel",    typeof(float), typeof(KeyHardware), new UIPropertyMetadata(0f));
		public static readonly DependencyProperty  IsPressedProperty    = DependencyProperty.Register("IsPressed",   typeof(bool),  typeof(KeyHardware), new UIPropertyMetadata(false));
		public static readonly DependencyProperty  LatchedProperty      = DependencyProperty.Register("Latched",     typeof(bool),  typeof(KeyHardware), new UIPropertyMetadata(false));
		public static readonly DependencyProperty  KeyColourProperty    = DependencyProperty.Register("KeyColour",   typeof(string),  typeof(KeyHardware), new UIPropertyMetadata("White"));
		public static readonly DependencyProperty  OuterColourProperty  = DependencyProperty.Register("OuterColour", typeof(string),  typeof(KeyHardware), new UIPropertyMetadata("White"));
        #endregion
        #region Constructors and destructors

		static KeyHardware()
		{
			// Makes WPF look up a default style keyed by this type rather than the base type's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyHardware), new FrameworkPropertyMetadata(typeof(KeyHardware)));
		}

		public KeyHardware() : base()
		{
		}
		#endregion
		#region private methods
		private void RegisterInterfaces()
		{
		}

		protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
		{
			// Off the UI thread, the same arguments are re-posted asynchronously, so dependency
			// properties are only set on the owning thread, possibly after this call returns.
			if(Dispatcher.CheckAccess())
			{
				base.OnPropertyChanged(e);

				switch(e.PropertyId)
				{
					case "HasLed":
						HasLed = (bool)e.NewValue;
						break;
					case "LedLevel":
						LedLevel = (float)e.NewValue;
						break;
					// LedState only turns the LED fully on or off: int 3 gives 1, int 0 or a
					// negative gives 0, true gives 1, and any other type leaves LedLevel
					// unchanged.
					case "LedState":
						if(e.NewValue is int)
						{
							LedLevel = ((((int)e.NewValue) > 0) ? 1 : 0);
						}
						else if(e.NewValue is bool)
						{
							LedLevel = ((bool)e.NewValue ? 1 : 0);
						}
						break;
					case "Colour":
						KeyColour = (string)e.NewValue;
						break;
					case "OuterColour":
						OuterColour = (string)e.NewValue;
						break;
				}
			}
			else
			{
				Dispatcher.BeginInvoke(new OnPropertyChangedHandler(OnPropertyChanged), e);
			}
		}
		#endregion

		#region Hardware Properties
		public bool HasLed
		{
			get => (bool)GetValue(HasLedProperty);
			set => SetValue(HasLedProperty, value);
		}

		public float LedLevel
		{
			get => (float)GetValue(LedLevelProperty);
			set => SetValue(LedLevelProperty, value);
		}

		public bool IsPressed
		{
			get => (bool)GetValue(IsPressedProperty);
			set => SetValue(IsPressedProperty, value);
		}

		public bool Latched
		{
			get => (bool)GetValue(LatchedProperty);
			set => SetValue(LatchedProperty, value);
		}

		public string KeyColour
		{
			get => (string)GetValue(KeyColourProperty);
			set => SetValue(KeyColourProperty, value);
		}

		public string OuterColour
		{
			get => (string)GetValue(OuterColourProperty);
			set => SetValue(OuterColourProperty, value);
		}

		private void SendKeyDown()
		{
			MenuManager?.BeginInjectInput(MenuEventTypes.OnButtonDown, Key, Group, Index, new ActionParameter("timeStamp", DateTime.Now));
		}

		private void SendKeyUp()
		{
			// Clearing both flags returns the key to released whether a left press or a
			// right-click latch sent the button-down.
			IsPressed = false;
			Latched = false;
			MenuManager?.BeginInjectInput(MenuEventTypes.OnButtonUp, Key, Group, Index, new ActionParameter("timeStamp", DateTime.Now));
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if(Latched)
			{
				SendKeyUp();
			}
			else
			{
				IsPressed = true;
				SendKeyDown();
				// Capture ensures the matching button-up arrives even if the pointer leaves the
				// key before release.
				Mouse.Capture(this);
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// A right press during a left press latches the key, so this later left release leaves
			// it held down.
			if(IsPressed && !Latched)
			{
				SendKeyUp();
			}
			Mouse.Capture(null);
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			if(Latched)
			{
				SendKeyUp();
			}
			else
			{
				// Latching neither sets IsPressed nor captures the mouse, and the key stays down
				// until the next press calls SendKeyUp.
				Latched = true;
				SendKeyDown();
			}
		}
		#endregion
	}

}
