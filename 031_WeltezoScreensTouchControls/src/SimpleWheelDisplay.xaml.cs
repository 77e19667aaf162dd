/*
 * Builds one display string from a caption and a value for a wheel display, and holds the nudge
 * and centre commands, with their parameters, for the XAML to bind to. Caption, Value, HideText
 * and Wide all share one change callback, which recomputes the read-only ValueDisplayText. The
 * remaining properties have no callbacks; this class only stores them.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

	/// <summary>
	/// Interaction logic for SimpleWheelDisplay.xaml
	/// </summary>
	public partial class SimpleWheelDisplay : UserControl
	{
		/// <summary>
		/// The default is empty, and the change callback keeps ValueDisplayText up to date.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(SimpleWheelDisplay), new UIPropertyMetadata(string.Empty, ValueTextInfluencingPropertyChanged));
        public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set	{ SetValue(CaptionProperty, value); }
		}

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(SimpleWheelDisplay), new UIPropertyMetadata(string.Empty, ValueTextInfluencingPropertyChanged));
        public string Value
		{
			get { return (string)GetValue(ValueProperty); }
			set	{ SetValue(ValueProperty, value); }
		}

        /// <summary>
        /// When true, ValueDisplayText is empty whatever Caption and Value hold.
        /// </summary>
        public static readonly DependencyProperty HideTextProperty = DependencyProperty.Register("HideText", typeof(bool), typeof(SimpleWheelDisplay), new UIPropertyMetadata(false, ValueTextInfluencingPropertyChanged));
		public bool HideText
		{
			get { return (bool)GetValue(HideTextProperty); }
			set { SetValue(HideTextProperty, value); }
		}

		/// <summary>
		/// Chooses the separator between caption and value: a space when true and a newline when
		/// false.
		/// </summary>
		public static readonly DependencyProperty WideProperty = DependencyProperty.Register("Wide", typeof(bool), typeof(SimpleWheelDisplay), new UIPropertyMetadata(false, ValueTextInfluencingPropertyChanged));
		public bool Wide
		{
			get { return (bool)GetValue(WideProperty); }
			set { SetValue(WideProperty, value); }
		}

		/// <summary>
		/// This one callback serves all four text properties, so a change to any of them rebuilds
		/// the whole string.
		/// </summary>
		private static void ValueTextInfluencingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SimpleWheelDisplay control = d as SimpleWheelDisplay;
			if (control != null)
			{
				control.UpdateValueDisplayText();
			}
		}

		/// <summary>
		/// Example: with Caption "Gain" and Value "3dB", Wide false gives "Gain\n3dB" and Wide true
		/// gives "Gain 3dB"; with an empty Caption the result is "3dB"; with HideText set the
		/// result is empty.
		/// </summary>
		private void UpdateValueDisplayText()
		{
			string seperator = string.Empty;

			// A separator is added only when there is a caption, so a value shown on its own has
			// no leading space or line break.
			if (!string.IsNullOrEmpty(Caption))
			{
				seperator = Wide ? " " : "\n";
			}

			this.ValueDisplayText = HideText ? string.Empty              //Coditional - Hide text 
							  : $"{Caption}{seperator}{Value}";
		}

		#region ValueDisplayText DP

		/// <summary>
		/// The default is empty, and it stays empty until one of the four text properties changes,
		/// because default values do not run the change callback.
		/// </summary>
		public static readonly DependencyProperty ValueDisplayTextProperty = DependencyProperty.Register(
			"ValueDisplayText",
			typeof(string),
			typeof(SimpleWheelDisplay),
			new PropertyMetadata(string.Empty));

		public string ValueDisplayText
		{
			get
			{
				return (string)this.GetValue(ValueDisplayTextProperty);
			}
			// The private setter means only UpdateValueDisplayText writes this value.
			private set
			{
				this.SetValue(ValueDisplayTextProperty, value);
			}
		}

		#endregion

		public SimpleWheelDisplay()
		{
			InitializeComponent();
		}

		#region NudgeUp and NudgeDown specific properties

		/// <summary>
		/// This property and the command properties below have no change callbacks, so they do not
		/// affect ValueDisplayText.
		/// </summary>
		public static readonly DependencyProperty ShowNudgeProperty = DependencyProperty.Register("ShowNudge", typeof(bool), typeof(SimpleWheelDisplay), new UIPropertyMetadata(false));
		public bool ShowNudge
		{
			get { return (bool)GetValue(ShowNudgeProperty); }
			set	{ SetValue(ShowNudgeProperty, value); }
		}

		public static readonly DependencyProperty NudgeUpCommandProperty = DependencyProperty.Register("NudgeUpCommand", typeof(ICommand), typeof(SimpleWheelDisplay), new PropertyMetadata(null));
		public ICommand NudgeUpCommand
		{
			get { return (ICommand)GetValue(NudgeUpCommandProperty); }
			set { SetValue(NudgeUpCommandProperty, value); }
		}

		public static readonly DependencyProperty NudgeUpCommandParameterProperty = DependencyProperty.Register("NudgeUpCommandParameter", typeof(object), typeof(SimpleWheelDisplay), new PropertyMetadata(null));
		public object NudgeUpCommandParameter
		{
			get { return GetValue(NudgeUpCommandParameterProperty); }
			set { SetValue(NudgeUpCommandParameterProperty, value); }
		}

		public static readonly DependencyProperty NudgeDownCommandProperty = DependencyProperty.Register("NudgeDownCommand", typeof(ICommand), typeof(SimpleWheelDisplay), new PropertyMetadata(null));
		public ICommand NudgeDownCommand
		{
			get { return (ICommand)GetValue(NudgeDownCommandProperty); }
			set { SetValue(NudgeDownCommandProperty, value); }
		}

		public static readonly DependencyProperty NudgeDownCommandParameterProperty = DependencyProperty.Register("NudgeDownCommandParameter", typeof(object), typeof(SimpleWheelDisplay), new PropertyMetadata(null));
		public object NudgeDownCommandParameter
		{
			get { return GetValue(NudgeDownCommandParameterProperty); }
			set { SetValue(NudgeDownCommandParameterProperty, value); }
		}

		public static readonly DependencyProperty CentreCommandProperty = DependencyProperty.Register("CentreCommand", typeof(ICommand), typeof(SimpleWheelDisplay), new PropertyMetadata(null));
		public ICommand CentreCommand
		{
			get { return (ICommand)GetValue(CentreCommandProperty); }
			set { SetValue(CentreCommandProperty, value); }
		}

		public static readonly DependencyProperty CentreCommandParameterProperty = DependencyProperty.Register("CentreCommandParameter", typeof(object), typeof(SimpleWheelDisplay), new PropertyMetadata(null));
		public object CentreCommandParameter
		{
			get { return GetValue(CentreCommandParameterProperty); }
			set { SetValue(CentreCommandParameterProperty, value); }
		}

		/// <summary>
		/// Defaults to false; this class stores the value but never reads it.
		/// </summary>
		public static readonly DependencyProperty InProgrammerProperty = DependencyProperty.Register("InProgrammer", typeof(bool), typeof(SimpleWheelDisplay), new PropertyMetadata(false));
		public bool InProgrammer
		{
			get { return (bool)GetValue(InProgrammerProperty); }
			set { SetValue(InProgrammerProperty, value); }
		}
		#endregion
	}
}
