/*
 * Hosts a key-frame shape editor whose data context is a KeyFrameShapeViewModel. Layout properties
 * supply the shape handle and icon controller, and the New and Close commands become named events
 * fired through the context executor.
 */
using System.Windows;
using System.Windows.Input;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.Shapes {
	[LayoutControl("KeyFrameBuilderDisplay")]
	public class KeyFrameBuilderDisplay : SkinableScreenControl
	{
		private KeyFrameShapeController keyFrameController;

		private int CurrentStepNumber { get; set; }

		private KeyFrameShapeController KeyFrameController
		{
			get
			{
				return this.keyFrameController;
			}
			set
			{
				if (value != this.keyFrameController)
				{
					this.keyFrameController = value;
				}
			}
		}

		private IconController Icons { get; set; }

		private KeyFrameShapeViewModel KeyFrameShape { get; set; }

		static KeyFrameBuilderDisplay()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof (KeyFrameBuilderDisplay),
													 new FrameworkPropertyMetadata(typeof (KeyFrameBuilderDisplay)));
		}

		/// <summary>
		/// DataContext is set once to the view model created here, so bindings target it for the
		/// control's whole lifetime.
		/// </summary>
		public KeyFrameBuilderDisplay()
		{
			KeyFrameShape = new KeyFrameShapeViewModel();
			DataContext = KeyFrameShape;

			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNewCommand));
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, OnCloseCommand));
		}

		/// <summary>
		/// Layout properties are applied on the dispatcher thread, either directly or by posting
		/// PropertiesChanged.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if (Properties != null)
			{
				if (this.Dispatcher.CheckAccess())
				{
					this.PropertiesChanged();
				}
				else
				{
					Dispatcher.BeginInvoke(
						new System.Action(PropertiesChanged));
				}
			}
		}

		/// <summary>
		/// Without a ContextExecutor the command is silently ignored.
		/// </summary>
		private void OnNewCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (ContextExecutor != null) {
				ContextExecutor.FireEvent( "AddFrame.Click.Append" );
			}
		}

		private void OnCloseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (ContextExecutor != null) {
				ContextExecutor.FireEvent("Finish.Click");
			}
		}

		private void PropertiesChanged()
		{
			if (Properties != null)
			{
				ActionParameter actionParameter;
				if (Properties.TryGetValue("KeyFrameController", out actionParameter))
				{
					// The "as" cast yields null for a value of the wrong type, while the handle
					// cast below throws instead.
					this.KeyFrameController = actionParameter.Value as KeyFrameShapeController;
				}

				// IconController is read before ContextShapeId because setting the handle syncs
				// the key-frame models, and that sync looks up icons through Icons.
				if (Properties.TryGetValue("IconController", out actionParameter))
				{
					Icons = actionParameter.Value as IconController;
					KeyFrameShape.Icons = Icons;
				}

				if (Properties.TryGetValue("ContextShapeId", out actionParameter))
				{
                    if (KeyFrameShape != null)
                    {
                        KeyFrameShape.ContextShapeHandle = (KeyFrameShapeHandle)actionParameter.Value;
                    }
				}

				if (Properties.TryGetValue("CurrentStepNumber", out actionParameter))
				{
					this.CurrentStepNumber = (int) actionParameter.Value;
				}
			}
		}
	}
}
