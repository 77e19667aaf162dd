/*
 * Hosts the capture settings screen, registered with the layout system as CaptureSettings. It owns
 * show, cameras and stage sub-controls and forwards its ContextExecutor and Properties to each of
 * them. ViewMode picks the visible tab: the SelectTab command sets it, or it is restored from the
 * ViewMode property, and switching to Show refreshes the show list. Assigning a MenuManager builds
 * a touch menu stack opened on the appearance menu. Property changes that arrive off the UI thread
 * are queued onto the control's dispatcher before they are applied.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Acw.Titan.Show;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.CaptureSettingsDisplay;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using static Weltezo.Titan.Controllers.ShowController;
using Weltezo.Titan.Controllers.Console;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("CaptureSettings")]
	public class CaptureSettingsControl : SkinableScreenControl
	{
		static CaptureSettingsControl()
		{
			// Points the default style key at this type, so WPF looks up a theme style for
			// CaptureSettingsControl rather than for the base class.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CaptureSettingsControl), new FrameworkPropertyMetadata(typeof(CaptureSettingsControl)));
		}

		public CaptureSettingsControl()
		{
			// The sub-controls are created first because the ContextExecutor and Properties
			// setters dereference them.
			ShowSettingsControl = new CaptureSettingsShowControl();
			CamerasSettingsControl = new CaptureSettingsCamerasControl();

			StageControl = new CaptureSettingsStageControl();

			RegisterInterfaces();
			// The handler casts the command parameter to CaptureSettingsViewMode, so SelectTab
			// needs a parameter of that type.
			this.CommandBindings.Add(new CommandBinding(SelectTab, SelectTabExecuted));
		}

		#region Properties

		protected ActionProvider actionProvider = new ActionProvider();
		protected ActionProvider Provider
		{
			get
			{
				return actionProvider;
			}
			set
			{
				// The previous provider is disposed before it is replaced; setting null, as
				// Dispose does, disposes it and leaves none.
				if (actionProvider != null)
				{
					actionProvider.Dispose();
				}

				actionProvider = value;
			}
		}

		#endregion

		#region Registerder Interfaces

		private void RegisterInterfaces()
		{
			// Without an executor nothing is registered, so the menu edit events stay unhooked.
			if(ProviderBase.Executor != null)
			{
				Provider.TryRegisterEvent("MenuItemModels.BeginEditMenuProperty");
				Provider.TryRegisterEvent("MenuItemModels.BeginEditTextMenuProperty");
				Provider.TryRegisterEvent("MenuItemModels.FinishEditMenuProperty");
			}
		}

		#endregion

		#region Menus

		private MenuManager menus;
		private const string menuStackId = "Windows.CaptureVisualiserSettings";

		public MenuManager Menus
		{
			get
			{
				return menus;
			}
			set
			{
				if (menus != value)
				{
					// A menu model exists to dispose only when a previous manager was set.
					if (menus != null)
					{
						CaptureRenderingSettingsMenuViewModel.Dispose();
						CaptureRenderingSettingsMenuViewModel = null;
					}

					menus = value;

					if (menus != null)
					{
						// A new menu model is built on the stack id for each non-null manager and
						// opened on the appearance page.
						CaptureRenderingSettingsMenuViewModel = new WindowTouchMenuViewModel() { ConcentratedMode = true };
						CaptureRenderingSettingsMenuViewModel.CreateStack(menus, menuStackId);
						CaptureRenderingSettingsMenuViewModel.Stack.PushOrRaise("Expert.CaptureVisualiserSettings.Appearance");
					}
				}
			}
		}

		#endregion

		#region Dependency Properties

		/// <summary>
		/// Defaults to the Cameras tab.
		/// </summary>
		public static readonly DependencyProperty ViewModeProperty =
			DependencyProperty.Register("ViewMode", typeof(CaptureSettingsViewMode), typeof(CaptureSettingsControl), new UIPropertyMetadata(CaptureSettingsViewMode.Cameras));

		public static readonly DependencyProperty CaptureRenderingSettingsMenuViewModelProperty =
			DependencyProperty.Register("CaptureRenderingSettingsMenuViewModel", typeof(WindowTouchMenuViewModel), typeof(CaptureSettingsControl), new UIPropertyMetadata(null));

		public static readonly DependencyProperty ShowSettingsControlProperty =
			DependencyProperty.Register("ShowSettingsControl", typeof(CaptureSettingsShowControl), typeof(CaptureSettingsControl), new UIPropertyMetadata(null));

		public static readonly DependencyProperty CamerasSettingsControlProperty =
					DependencyProperty.Register("CamerasSettingsControl", typeof(CaptureSettingsCamerasControl), typeof(CaptureSettingsControl), new UIPropertyMetadata(null));

		public CaptureSettingsViewMode ViewMode
		{
			get
			{
				return (CaptureSettingsViewMode)GetValue(ViewModeProperty);
			}
			set
			{
				// Written into Properties as well as into the dependency property, so
				// OnPropertiesChanged reads back the same tab.
				Properties["ViewMode"].Value = value;
				SetValue(ViewModeProperty, value);

				// The show list refreshes each time Show is set, even when it is already the
				// current tab.
				if (value == CaptureSettingsViewMode.Show)
				{
					ShowSettingsControl.RefreshShows();
				}
			}
		}

		public WindowTouchMenuViewModel CaptureRenderingSettingsMenuViewModel
		{
			get
			{
				return (WindowTouchMenuViewModel)GetValue(CaptureRenderingSettingsMenuViewModelProperty);
			}
			set
			{
				SetValue(CaptureRenderingSettingsMenuViewModelProperty, value);
			}
		}

		public CaptureSettingsShowControl ShowSettingsControl
		{
			get
			{
				return (CaptureSettingsShowControl)GetValue(ShowSettingsControlProperty);
			}
			set
			{
				SetValue(ShowSettingsControlProperty, value);
			}
		}

		public CaptureSettingsCamerasControl CamerasSettingsControl
		{
			get
			{
				return (CaptureSettingsCamerasControl)GetValue(CamerasSettingsControlProperty);
			}
			set
			{
				SetValue(CamerasSettingsControlProperty, value);
			}
		}

		public static readonly DependencyProperty StageControlProperty =
			DependencyProperty.Register("StageControl", typeof(CaptureSettingsStageControl), typeof(CaptureSettingsControl), new UIPropertyMetadata(null));

		public CaptureSettingsStageControl StageControl
		{
			get
			{
				return (CaptureSettingsStageControl)GetValue(StageControlProperty);
			}
			set
			{
				SetValue(StageControlProperty, value);
			}
		}

		#endregion

		#region Commands

		public static RoutedUICommand SelectTab = new RoutedUICommand("Select View", "SelectTab", typeof(CaptureSettingsControl));

		#endregion

		#region Handlers

		private void SelectTabExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// A parameter that cannot be unboxed to CaptureSettingsViewMode, such as a string,
			// makes this cast throw.
			ViewMode = (CaptureSettingsViewMode)e.Parameter;
		}

		#endregion

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if (Properties != null)
			{
				// Off the UI thread the whole method runs again on the dispatcher, so
				// base.OnPropertiesChanged also runs a second time.
				if (Dispatcher.CheckAccess())
				{
					if (Properties.ContainsKey("ViewMode"))
					{
						// Goes through the setter, which writes the same value back into
						// Properties.
						ViewMode = (CaptureSettingsViewMode)Properties["ViewMode"].Value;
					}

					if (Properties.ContainsKey("MenuManager"))
					{
						Menus = (MenuManager)Properties["MenuManager"].Value;
					}

					// The sub-controls check their own entries only after ViewMode and Menus have
					// been applied.
					ShowSettingsControl.CheckPropertiesChanged();
					CamerasSettingsControl.CheckPropertiesChanged();
					StageControl.CheckPropertiesChanged();
				}
				else
				{
					Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
				}
			}
		}

		public override ContextExecutor ContextExecutor
		{
			get
			{
				return base.ContextExecutor;
			}
			set
			{
				// Each sub-control receives the executor as read back from the base property.
				base.ContextExecutor = value;
				ShowSettingsControl.ContextExecutor = ContextExecutor;
				CamerasSettingsControl.ContextExecutor = ContextExecutor;
				StageControl.ContextExecutor = ContextExecutor;
			}
		}

		public override ActionParameterDictionary Properties
		{
			get
			{
				return base.Properties;
			}
			set
			{
				base.Properties = value;
				ShowSettingsControl.Properties = this.Properties;
				CamerasSettingsControl.Properties = this.Properties;
				StageControl.Properties = this.Properties;
			}
		}

		public override void Dispose()
		{
			try
			{
				// The sub-controls are disposed before the provider, and the base cleanup runs
				// even if one of them throws.
				ShowSettingsControl.Dispose();
				CamerasSettingsControl.Dispose();
				StageControl.Dispose();
				Provider = null;
			}
			finally
			{
				base.Dispose();
			}
		}
	}
}
