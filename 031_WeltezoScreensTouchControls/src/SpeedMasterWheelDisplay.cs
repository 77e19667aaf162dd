/*
 * A WPF touch control that shows the connected master's speed or level and its edge sync as wheel
 * parameters. It subscribes to the MastersController's ConnectedMasterUpdated event, and that
 * event, a new controller or a change of Wide each re-run UpdateAll, which sets the title and
 * refreshes the view models on the UI thread. Commands from the template carry a wheel index as a
 * string: the nudges go to the controller, and AtClick becomes a button press sent through the
 * MenuManager. Settings arrive through the layout Properties dictionary in OnPropertiesChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Weltezo.Titan.Controllers;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("SpeedMasterWheelDisplay")]
	public class SpeedMasterWheelDisplay : SkinableScreenControl, System.ComponentModel.INotifyPropertyChanged
	{
		MastersController controller;
		MenuManager menuManager;

		/// <summary>
		/// Each command expects its parameter to be a wheel index written as a string, such as "0".
		/// </summary>
		public static RoutedUICommand NudgeUp = new RoutedUICommand("Nudge Up", "NudgeUp", typeof(SpeedMasterWheelDisplay));
		public static RoutedUICommand NudgeDown = new RoutedUICommand("Nudge Down", "NudgeDown", typeof(SpeedMasterWheelDisplay));
		public static RoutedUICommand AtClick = new RoutedUICommand("At Click", "AtClick", typeof(SpeedMasterWheelDisplay));

		public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SpeedMasterWheelDisplay));
		public static readonly DependencyProperty WideProperty = DependencyProperty.Register("Wide", typeof(bool), typeof(SpeedMasterWheelDisplay), new PropertyMetadata(false, WideChanged));

		int wheelCount = 3;

		bool isBpmMaster;
		/// <summary>
		/// These view models are created once and normally edited in place, so bindings to their
		/// members update without replacing the objects.
		/// </summary>
		WheelParameterViewModel speedLevel = new WheelParameterViewModel("Speed");
		WheelParameterViewModel edgeSync = new WheelParameterViewModel("Edge Sync");

		static SpeedMasterWheelDisplay()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SpeedMasterWheelDisplay), new FrameworkPropertyMetadata(typeof(SpeedMasterWheelDisplay)));
		}

		public SpeedMasterWheelDisplay()
			: base()
		{
			CommandBindings.Add(new CommandBinding(NudgeUp, NudgeUpExecuted));
			CommandBindings.Add(new CommandBinding(NudgeDown, NudgeDownExecuted));
			CommandBindings.Add(new CommandBinding(AtClick, AtClickExecuted));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// WheelCount is only read here, so it shapes the columns only when the template is
			// applied. With 3, columns 0 to 2 are star-sized and the rest collapse. Otherwise
			// column 1 always collapses: with WheelCount 2 and four columns, columns 0 and 2 show
			// and columns 1 and 3 are zero width.
			if (GetTemplateChild("wheelLayout") is System.Windows.Controls.Grid layout)
			{
				foreach (var column in layout.ColumnDefinitions)
				{
					var index = layout.ColumnDefinitions.IndexOf(column);

					if (WheelCount == 3)
					{
						column.Width = (index >= WheelCount) ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
					}
					else
					{
						column.Width = (index > WheelCount || index == 1) ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
					}
				}
			}
		}

		#region Properties

		public MastersController Controller
		{
			get { return controller; }
			set
			{
				// The old controller is unhooked before the swap so it stops calling into this
				// control. UpdateAll runs even for null, which sets the title to "Connected " but
				// leaves the view models unchanged.
				if (value != controller)
				{
					if ( controller != null )
					{
						controller.ConnectedMasterUpdated -= masters_ConnectedMasterUpdated;
					}

					controller = value;

					if (controller != null)
					{
						controller.ConnectedMasterUpdated += masters_ConnectedMasterUpdated;
					}

					UpdateAll();
				}
			}
		}

		public MenuManager MenuManager
		{
			get { return menuManager; }
			set
			{
				if (value != menuManager)
				{
					menuManager = value;
				}
			}
		}

		void NudgeUpExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if ( e.Parameter != null)
			{
				var attr = -1;
				// The parameter is cast to string, so a parameter of another type throws. Text
				// that is not a number is ignored.
				if ( int.TryParse((string)e.Parameter, out attr) && Controller != null)
				{
					Controller.NudgeConnectedMasterWheelParameter(attr, true);
				}
			}
		}

		void NudgeDownExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null)
			{
				var attr = -1;
				if (int.TryParse((string)e.Parameter, out attr) && Controller != null)
				{
					Controller.NudgeConnectedMasterWheelParameter(attr, false);
				}
			}
		}

		void AtClickExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null)
			{
				var attr = -1;
				if (int.TryParse((string)e.Parameter, out attr) && MenuManager != null)
				{
					// A down event followed by an up event acts as one click on "At" in
					// "WheelView" for the given wheel.
					MenuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, "WheelView", "At", attr);
					MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, "WheelView", "At", attr);
				}
			}
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if (Properties != null)
			{
				if (Properties.TryGetValue("Controller", out var prop))
				{
					Controller = prop.Value as MastersController;
				}

				if (Properties.TryGetValue("MenuManager", out prop))
				{
					MenuManager = prop.Value as MenuManager;
				}

				// Controller is applied before Wide, so the UpdateAll started by WideChanged
				// already sees the new controller. The casts throw if the values have other types.
				if (Properties.TryGetValue("Wide", out prop))
				{
					Wide = (bool)prop.Value;
				}

				if (Properties.TryGetValue("WheelCount", out prop))
				{
					WheelCount = (int)prop.Value;
				}
			}
		}

		/// <summary>
		/// The setter queues SetValue on the dispatcher, so it can be called from event threads,
		/// and a read right after a set may still return the earlier title.
		/// </summary>
		public string Title { get => (string)GetValue(TitleProperty); set => Dispatcher.BeginInvoke(new Action(() => { SetValue(TitleProperty, value); }), null); }

		public bool Wide { get => (bool)GetValue(WideProperty); set => SetValue(WideProperty, value); }

		static void WideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { if (d is SpeedMasterWheelDisplay control) { control.UpdateAll(); } }

		/// <summary>
		/// Changing this raises no notification and does not re-layout the columns.
		/// </summary>
		public int WheelCount
		{
			get => wheelCount;
			set
			{
				if (wheelCount != value)
				{
					wheelCount = value;
				}
			}
		}

		public WheelParameterViewModel SpeedLevel
		{
			get => speedLevel;
			set
			{
				if (speedLevel != value)
				{
					speedLevel = value;

					NotifyPropertyChanged(nameof(SpeedLevel));
				}
			}
		}

		public WheelParameterViewModel EdgeSync
		{
			get => edgeSync;
			set
			{
				if (edgeSync != value)
				{
					edgeSync = value;

					NotifyPropertyChanged(nameof(EdgeSync));
				}
			}
		}

		public bool IsBpmMaster
		{
			get => isBpmMaster;
			set
			{
				if (isBpmMaster != value)
				{
					isBpmMaster = value;

					NotifyPropertyChanged(nameof(IsBpmMaster));
				}
			}
		}

		#endregion

		#region Updates

		protected virtual void UpdateAll()
		{
			Title = "Connected " + InfoText;

			UpdateConnectedProperties();
		}

		void masters_ConnectedMasterUpdated(object sender, EventArgs e)
		{
			UpdateAll();
		}

		string InfoText
		{
			get
			{
				// A missing handle or missing handle Info both read as "No master connected".
				if (Controller == null) return "";

				var handle = Controller.ConnectedHandle;
				if ( handle == null) { return "No master connected"; }
				if (handle.Info == null) { return "No master connected"; }

				return Controller.ConnectedHandle.Description;
			}
		}

		void UpdateConnectedProperties()
		{
			// A call from another thread queues itself on the dispatcher and returns at once.
			if (Dispatcher.CheckAccess())
			{
				if (Controller != null)
				{
					IsBpmMaster = Controller.IsConnectedMasterBPM();


					var isWide = this.Wide;

					if (IsBpmMaster)
					{
						SpeedLevel.Caption = "Speed";
						// The "0.#" format keeps at most one decimal, so 120 shows "120 BPM" and
						// 120.5 shows "120.5 BPM".
						SpeedLevel.PropertyValue = $"{Controller.ConnectedMasterLevel:0.#} BPM";
						
						var pv = Controller.ConnectedMasterEdgeSync;
						var es = string.Empty;

						// Negative values get their minus sign from formatting, so 1.5 gives
						// "+1.5ms", 0 gives "±0.0ms" and -2 gives "-2.0ms". EdgeSync is only
						// refreshed for BPM masters and otherwise keeps its last text.
						if (pv > 0) es = "+";
						else if (pv == 0) es = "±";

						EdgeSync.PropertyValue = $"{es}{pv:0.0}ms";
					}
					else
					{
						SpeedLevel.Caption = "Level";
						// A level is shown as a whole percentage, so 0.756 shows "76%".
						SpeedLevel.PropertyValue = $"{Controller.ConnectedMasterLevel * 100:0}%";
					}
				}
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(() => UpdateConnectedProperties()), null);
			}
		}


		#endregion

		#region IDisposeable

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void NotifyPropertyChanged(String information) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(information));

		public override void Dispose()
		{
			base.Dispose();

			// Setting Controller to null unhooks the event handler, so the controller no longer
			// refers to this control.
			Controller = null;
		}

		#endregion
	}
}
