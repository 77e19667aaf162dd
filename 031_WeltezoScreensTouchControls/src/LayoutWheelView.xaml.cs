/*
 * Drives a layout editing display whose set of value wheels depends on the selected layout
 * parameter. Layout properties arrive through OnPropertiesChanged, which runs on the UI thread and
 * copies them into the five WheelParameterViewModel instances, the title, Wide, WheelCount,
 * SelectedParameter and IsRotating. A change to SelectedParameter or IsRotating rebuilds
 * LayoutWheels and raises PropertyChanged for it. The template's grid columns are sized from
 * WheelCount when the template is applied, and the nudge commands send a wheel index back as a
 * NudgeUp or NudgeDown event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using static Weltezo.Titan.Controllers.GroupEditor;
using Weltezo.Menus;
using System;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("LayoutWheelView")]
	public class LayoutWheelView : SkinableScreenControl, INotifyPropertyChanged
    {
		/// <summary>
		/// Read only in OnApplyTemplate, where it sets how many grid columns stay visible; it
		/// defaults to three.
		/// </summary>
		private int wheelCount = 3;
		public int WheelCount
		{
			get { return wheelCount; }
			set { wheelCount = value; }
		}

		public static DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title", typeof(string), typeof(LayoutWheelView), new PropertyMetadata("Layout"));
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Picks the third wheel in PositionX mode: Rotation when true, Angle when false. A change
		/// rebuilds LayoutWheels.
		/// </summary>
		private bool isRotating;
		public bool IsRotating
		{
			get { return isRotating; }
			set
			{
				if (isRotating != value)
				{
					isRotating = value;
					this.UpdateWheelDisplay();
				}
			}
		}

		/// <summary>
		/// The five wheel models are created once, each captioned with its property name, and are
		/// reused: UpdateWheelDisplay only chooses which of them go into LayoutWheels.
		/// </summary>
		private WheelParameterViewModel positionX = new WheelParameterViewModel("PositionX");
		public WheelParameterViewModel PositionX
		{
			get { return positionX; }
			set { positionX = value; }
		}

        private WheelParameterViewModel positionY = new WheelParameterViewModel("PositionY");
		public WheelParameterViewModel PositionY
		{
			get { return positionY; }
			set { positionY = value; }
		}

        private WheelParameterViewModel angle = new WheelParameterViewModel("Angle");
		public WheelParameterViewModel Angle
		{
			get { return angle; }
			set { angle = value; }
		}

        private WheelParameterViewModel rotation = new WheelParameterViewModel("Rotation");
		public WheelParameterViewModel Rotation
		{
			get { return rotation; }
			set { rotation = value; }
		}

        private WheelParameterViewModel cellScale = new WheelParameterViewModel("CellScale");
		public WheelParameterViewModel CellScale
		{
			get { return cellScale; }
			set { cellScale = value; }
		}

		private List<WheelParameterViewModel> layoutWheels = new List<WheelParameterViewModel>();
		public List<WheelParameterViewModel> LayoutWheels 
		{
			get { return layoutWheels; }
			set 
			{ 
				// UpdateWheelDisplay always passes a new list, so every rebuild raises the change
				// notification.
				if (layoutWheels != value) 
				{
					layoutWheels = value;
					this.RaisePropertyChanged("LayoutWheels");	
				}
			}
		}

		public static readonly DependencyProperty WideProperty = DependencyProperty.Register(
			"Wide", typeof(bool), typeof(LayoutWheelView), new UIPropertyMetadata(false));
		public bool Wide
		{
			get { return (bool)GetValue(WideProperty); }
			set { SetValue(WideProperty, value); }
		}

		/// <summary>
		/// A change rebuilds LayoutWheels. PositionX gives X, Y and then Angle or Rotation, CellScale
		/// gives CellScale only, and any other value gives an empty list.
		/// </summary>
		private LayoutParameters selectedParameter;
		public LayoutParameters SelectedParameter
		{
			get { return selectedParameter; }
			set
			{
				if (selectedParameter != value)
				{
					selectedParameter = value;
					this.UpdateWheelDisplay();
				}
			}
		}

		public static RoutedUICommand NudgeUp = new RoutedUICommand("Nudge Up", "NudgeUp", typeof(SpeedMasterWheelDisplay));
		public static RoutedUICommand NudgeDown = new RoutedUICommand("Nudge Down", "NudgeDown", typeof(SpeedMasterWheelDisplay));

		static LayoutWheelView()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutWheelView), new FrameworkPropertyMetadata(typeof(LayoutWheelView)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			Grid wheelLayout = GetTemplateChild("wheelLayout") as Grid;
			if (wheelLayout != null)
			{
				foreach (var column in wheelLayout.ColumnDefinitions)
				{
					int index = wheelLayout.ColumnDefinitions.IndexOf(column);
					// Columns at an index of WheelCount or more collapse to zero width and the
					// rest share the width equally. For example, with WheelCount 2 and four
					// columns, columns 0 and 1 take half each.
					column.Width = index >= this.WheelCount ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
				}
			}
		}

		private void CreateWheelDisplay()
		{
			// Builds the initial wheel list from the current SelectedParameter and IsRotating,
			// then binds the nudge commands.
			UpdateWheelDisplay();

			CommandBindings.Add(new CommandBinding(NudgeUp, new ExecutedRoutedEventHandler(NudgeUpExecuted)));
			CommandBindings.Add(new CommandBinding(NudgeDown, new ExecutedRoutedEventHandler(NudgeDownExecuted)));
		}

		private void UpdateWheelDisplay()
		{
			List<WheelParameterViewModel> wheels = new List<WheelParameterViewModel>();

			switch (this.SelectedParameter)
			{
				case LayoutParameters.PositionX:
					wheels.Add(this.PositionX);
					wheels.Add(this.PositionY);
					if (IsRotating) { wheels.Add(this.Rotation); }
					else { wheels.Add(this.Angle); }
					break;
				case LayoutParameters.CellScale:
					wheels.Add(this.CellScale);
					break;
			}

			LayoutWheels = wheels;
		}

		protected override void OnPropertiesChanged()
		{
			// Property updates may arrive on another thread. Off the UI thread, the method reposts
			// itself through the Dispatcher and returns, so all the setters below run on the UI
			// thread.
			if (this.Dispatcher.CheckAccess())
			{
				base.OnPropertiesChanged();

				if (this.Properties != null)
				{
					if (this.Properties.ContainsKey("SelectedParameter"))
					{
						// This is applied before IsRotating further down, so a message that
						// changes both rebuilds the list twice and ends with the final values.
						this.SelectedParameter = (LayoutParameters)this.Properties["SelectedParameter"].Value;
					}
					if (this.Properties.ContainsKey("PositionX"))
					{
						this.PositionX.PropertyValue = Math.Round(Convert.ToDouble(this.Properties["PositionX"].Value) + 1, 2).ToString();
					}
					if (this.Properties.ContainsKey("PositionY"))
					{
						this.PositionY.PropertyValue = Math.Round(Convert.ToDouble(this.Properties["PositionY"].Value) + 1, 2).ToString();
					}
					if (this.Properties.ContainsKey("Angle"))
					{
						this.Angle.PropertyValue = this.Properties["Angle"].ToString();
					}
					if (this.Properties.ContainsKey("Rotation"))
					{
						this.Rotation.PropertyValue = this.Properties["Rotation"].ToString();
					}
					if (this.Properties.ContainsKey("CellScale"))
					{
						this.CellScale.PropertyValue = this.Properties["CellScale"].ToString();
					}
					if (this.Properties.ContainsKey("IsRotating"))
					{
						this.IsRotating = (bool)this.Properties["IsRotating"].Value;
					}
					if (this.Properties.ContainsKey("PositionXCaption"))
					{
						this.PositionX.Caption = this.Properties["PositionXCaption"].Value as string;
					}
					if (this.Properties.ContainsKey("PositionYCaption"))
					{
						this.PositionY.Caption = this.Properties["PositionYCaption"].Value as string;
					}
					if (this.Properties.ContainsKey("AngleCaption"))
					{
						this.Angle.Caption = this.Properties["AngleCaption"].Value as string;
					}
					if (this.Properties.ContainsKey("RotationCaption"))
					{
						this.Rotation.Caption = this.Properties["RotationCaption"].Value as string;
					}
					if (this.Properties.ContainsKey("CellScaleCaption"))
					{
						this.CellScale.Caption = this.Properties["CellScaleCaption"].Value as string;
					}
					if (this.Properties.ContainsKey("DisplayTitle"))
					{
						this.Title = this.Properties["DisplayTitle"].Value as string;
					}
					ActionParameter actionValue;
					// TryGetValue fetches the key's parameter in one lookup. The casts throw if
					// the values are not a bool and an int.
					if (this.Properties.TryGetValue("Wide", out actionValue))
					{
						this.Wide = (bool)actionValue.Value;
					}
					if (this.Properties.TryGetValue("WheelCount", out actionValue))
					{
						// Only OnApplyTemplate reads WheelCount, so a new count shows in the
						// columns the next time the template is applied.
						this.WheelCount = (int)actionValue.Value;
					}
				}
			}
			else
			{
				this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			// Runs before base.OnInitialized, so the wheel list and the command bindings exist
			// when Initialized handlers run.
			CreateWheelDisplay();
			base.OnInitialized(e);
		}

		private void NudgeUpExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null)
			{
				// The command parameter must be a numeric string; for example, "1" sends index 1.
				// A non-string parameter fails the cast and a non-numeric one makes int.Parse
				// throw. The event is queued with BeginFireEvent rather than fired in place.
				ContextExecutor.BeginFireEvent("NudgeUp", new ActionParameter("index", int.Parse((string)e.Parameter)));
			}
		}

		private void NudgeDownExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null)
			{
				ContextExecutor.BeginFireEvent("NudgeDown", new ActionParameter("index", int.Parse((string)e.Parameter)));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>
	/// Holds one wheel's caption and display text plus its Wide, InProgrammer and Off flags. Every
	/// setter raises PropertyChanged only when the value actually changes.
	/// </summary>
	public class WheelParameterViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private string caption = string.Empty;
		private string propertyValue = string.Empty;
		private bool wide;
		private bool inProgrammer;
		private bool off;

		public WheelParameterViewModel(string propertyCaption)
		{
			// The constructor sets the caption field directly, so no PropertyChanged is raised for
			// it.
			this.caption = propertyCaption;
		}

		public string Caption
		{
			get { return caption; }
			set
			{
				if (this.caption != value)
				{
					this.caption = value;
					this.OnPropertyChanged("Caption");
				}
			}
		}

		public string PropertyValue
		{
			get { return propertyValue; }
			set
			{
				if (this.propertyValue != value)
				{
					this.propertyValue = value;
					this.OnPropertyChanged("PropertyValue");
				}
			}
		}

		public bool Wide
		{
			get { return wide; }
			set
			{
				if (this.wide != value)
				{
					this.wide = value;
					this.OnPropertyChanged("Wide");
				}
			}
		}

		public bool InProgrammer
		{
			get { return inProgrammer; }
			set
			{
				if (this.inProgrammer != value)
				{
					this.inProgrammer = value;
					this.OnPropertyChanged("InProgrammer");
				}
			}
		}

		public bool Off
		{
			get { return off; }
			set
			{
				if (this.off != value)
				{
					this.off = value;
					this.OnPropertyChanged("Off");
				}
			}
		}
	}
}
