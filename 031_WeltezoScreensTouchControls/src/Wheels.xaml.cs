/*
 * Shows a variable number of wheels as a layout control, each wheel a WheelParameter with a
 * caption and display text. Layout property changes reach OnPropertyChanged on the UI thread. An
 * IWheelViewParameters value there replaces all wheels and binds each one to a MenuProperty whose
 * changes keep the wheel's text current, while properties named like Wheel2.Value or
 * Wheel2.Caption set one wheel's text directly. Header taps and nudge buttons go back out as named
 * events through ContextExecutor, using the wheel's position in WheelsList. Disposing the control
 * disposes each wheel, which unsubscribes it from its property.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// Weltezo Layout proxy for the <b>WpfControls.WheelView</b> component.
	/// </summary>
	[LayoutControl("wheelView")]
	public class Wheels : SkinableScreenControl
	{
		/// <summary>
		/// Matches names such as "wheel0.caption" or "Wheel12.Value" in any letter case; group 1 is
		/// the wheel index and group 2 the field.
		/// </summary>
		static readonly Regex WheelPropertyPattern = new Regex("^Wheel([0-9]+)\\.(Caption|Value)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public static RoutedUICommand HeaderSelect = new RoutedUICommand(
			"Header Select", "HeaderSelect", typeof(Wheels));

		public static RoutedUICommand NudgeUp = new RoutedUICommand("Nudge Up", "NudgeUp", typeof(Wheels));
		public static RoutedUICommand NudgeDown = new RoutedUICommand("Nudge Down", "NudgeDown", typeof(Wheels));

		public static readonly DependencyProperty WheelsListProperty =
			DependencyProperty.Register("WheelsList", typeof(AutoGrowCollection<WheelParameter>), typeof(Wheels), null);

		public static readonly DependencyProperty WideProperty =
			DependencyProperty.Register("Wide", typeof(bool), typeof(Wheels), new UIPropertyMetadata(false));

		public static readonly DependencyProperty ShowNudgeProperty =
			DependencyProperty.Register("ShowNudge", typeof(bool), typeof(Wheels), new PropertyMetadata(false));

		static Wheels()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Wheels), 
				new FrameworkPropertyMetadata(typeof(Wheels)));
		}

		public Wheels()
		{
			this.WheelsList = new AutoGrowCollection<WheelParameter>();
			// Both factories create a blank WheelParameter for the requested index.
			this.WheelsList.GetObjectFactory = new AutoGrowCollection<WheelParameter>.DefaultObjectFactoryMethod(GetDefaultWheelParameter);
			this.WheelsList.SetObjectFactory = new AutoGrowCollection<WheelParameter>.DefaultObjectFactoryMethod(GetDefaultWheelParameter);
			
			this.CommandBindings.Add(
				new CommandBinding(HeaderSelect, new ExecutedRoutedEventHandler(this.HeaderSelectExecuted)));

			this.CommandBindings.Add(
				new CommandBinding(NudgeUp, new ExecutedRoutedEventHandler(this.NudgeUpExecuted)));

			this.CommandBindings.Add(
				new CommandBinding(NudgeDown, new ExecutedRoutedEventHandler(this.NudgeDownExecuted)));
		}

		private void HeaderSelectExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.ContextExecutor.FireEvent("HeaderSelected");
		}

		private void NudgeUpExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			WheelParameter param = e.Parameter as WheelParameter;
			if (param != null)
			{
				int index = this.WheelsList.IndexOf(param);
				// The event name carries the wheel's current index, so a wheel at index 2 fires
				// "Wheel2.NudgeUp". A parameter that is not a WheelParameter fires nothing.
				this.ContextExecutor.FireEvent(string.Format("Wheel{0}.NudgeUp", index));
			}
		}

		private void NudgeDownExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			WheelParameter param = e.Parameter as WheelParameter;
			if (param != null)
			{
				int index = this.WheelsList.IndexOf(param);
				this.ContextExecutor.FireEvent(string.Format("Wheel{0}.NudgeDown", index));
			}
		}

		private AutoGrowCollection<WheelParameter> WheelsList
		{
			get { return (AutoGrowCollection<WheelParameter>)GetValue(WheelsListProperty); }
			set { SetValue(WheelsListProperty, value); }
		}

		private WheelParameter GetDefaultWheelParameter(int index)
		{
			return new WheelParameter();
		}

		public bool Wide
		{
			get { return (bool)GetValue(WideProperty); }
			set { SetValue(WideProperty, value); }
		}

		public bool ShowNudge
		{
			get { return (bool)GetValue(ShowNudgeProperty); }
			set { SetValue(ShowNudgeProperty, value); }
		}
		
		protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
		{
			if (this.Dispatcher.CheckAccess())
			{
				base.OnPropertyChanged(e);
				// Runs for every property change. When the parameter value is not an
				// IWheelViewParameters, the cast gives null and the call does nothing.
				IWheelViewParameters param = e.Parameter.Value as IWheelViewParameters;
				this.SetFromIWheelViewParametersObject(param);

				switch (e.PropertyId)
				{
					case "Wide":
						this.Wide = (bool)e.NewValue;
						break;

					case "ShowNudge":
						this.ShowNudge = (bool)e.NewValue;
						break;

					default:

						Match patternMatch = WheelPropertyPattern.Match(e.PropertyId);
						int index = 0;
						// A digit run too long for an int fails TryParse, so that change is
						// ignored rather than throwing.
						if (patternMatch.Success && int.TryParse(patternMatch.Groups[1].Value, out index))
						{
							// A null value shows as empty text.
							string newValueString = e.NewValue == null ? string.Empty : e.NewValue.ToString();
							// The slot is read and written back through the auto-growing indexer,
							// whose factories both supply a blank WheelParameter, before one field
							// of it is updated.
							WheelParameter wheelParameter = this.WheelsList[index] = this.WheelsList[index];
							if (patternMatch.Groups[2].Value.Equals("Value", StringComparison.OrdinalIgnoreCase))
							{
								wheelParameter.Value = newValueString;
							}
							else // "Caption"
							{
								wheelParameter.Caption = newValueString;
							}
						}

						break;
				}
			}
			else
			{
				this.Dispatcher.BeginInvoke(new OnPropertyChangedHandler(this.OnPropertyChanged), e);
			}
		}

		private void SetFromIWheelViewParametersObject(IWheelViewParameters parameterObject)
		{
			if (parameterObject != null)
			{
				// Title and Wide are taken from the parameter object before the wheels are
				// rebuilt.
				this.Caption = parameterObject.Title;
				this.Wide = parameterObject.Wide;

				// If the number of valid wheel parameters is less than our total wheel count
				// Create new wheel parameters in place of the ones that no longer exist
				foreach (WheelParameter wheel in this.WheelsList)
				{
					// Dispose of the old ActionValue
					wheel.Dispose();
				}

				// Clearing after disposal drops the old wheels, which by then no longer listen to
				// their MenuProperty.
				this.WheelsList.Clear();
				foreach (KeyValuePair<int, MenuProperty> wheelValue in parameterObject.WheelValues)
				{
					this.WheelsList[wheelValue.Key] = this.WheelsList[wheelValue.Key];
					// Setting ActionValue subscribes the wheel to the property and fills Value
					// from the property's ToString.
					this.WheelsList[wheelValue.Key].ActionValue = wheelValue.Value;
					this.WheelsList[wheelValue.Key].Caption = wheelValue.Value.DisplayName;
				}
				// Bring wheel count up to value in the IWheelViewParameters object
				for (int index = this.WheelsList.Count; index < parameterObject.AvailableWheels; index++)
				{
					// Pads the list with blank wheels from the current count up to
					// AvailableWheels; a count already at or above it adds none.
					this.WheelsList[index] = this.WheelsList[index];
				}
			}
		}

		public override void Dispose()
		{
			try
			{
				// Each wheel is disposed first so it stops listening to its MenuProperty. The
				// finally block lets the base disposal run even if one of them throws.
				foreach (WheelParameter wheel in this.WheelsList)
				{
					// Dispose of the old ActionValue
					wheel.Dispose();
				}

				this.WheelsList.Clear();
			}
			finally
			{
				base.Dispose();
			}
		}
	}

	/// <summary>
	/// Mirrors an ActionParameter as text. Caption and Value raise change notifications only on
	/// real changes, and ActionValue keeps Value in step with the parameter.
	/// </summary>
	public class WheelParameter : ViewModelBase
	{
		private ActionParameter actionValue;
		private string caption = "";
		private string value = "";

		public WheelParameter() { }

		public WheelParameter(string caption)
		{
			this.caption = caption;
		}

		public string Caption
		{
			get { return this.caption; }
			set
			{
				if (this.caption != value)
				{
					this.caption = value;
					this.OnPropertyChanged("Caption");
				}
			}
		}

		public string Value
		{
			get { return this.value; }
			set
			{
				if (this.value != value)
				{
					this.value = value;
					this.OnPropertyChanged("Value");
				}
			}
		}

		internal ActionParameter ActionValue
		{
			get { return this.actionValue; }
			set
			{
				if (this.actionValue != value)
				{
					// Unsubscribing the old parameter first stops it updating this wheel after
					// replacement. Setting null leaves Value at its last text.
					if (this.actionValue != null)
					{
						this.actionValue.ValueChanged -= this.OnActionValueValueChanged;
					}
					this.actionValue = value;
					if (this.actionValue != null)
					{
						this.actionValue.ValueChanged += this.OnActionValueValueChanged;

						this.Value = this.FormatProperty(value);
					}
				}
			}
		}

		private string FormatProperty(ActionParameter property)
		{
			// A MenuProperty formats itself through its own ToString; any other parameter shows
			// its Value's ToString.
			return property is MenuProperty ? ((MenuProperty)property).ToString() : property.Value.ToString();
		}

		protected override void OnDispose()
		{
			try
			{
				// Setting null runs the ActionValue setter, which removes the ValueChanged
				// handler; base.OnDispose runs even if that throws.
				this.ActionValue = null;
			}
			finally
			{
				base.OnDispose();
			}
		}

		private void OnActionValueValueChanged(object sender, EventArgs e)
		{
			this.Value = this.FormatProperty(this.ActionValue);
		}
	}
}
