/*
 * Shows modal warnings as a menu view that draws on its own "ModalWarningStack" menu stack.
 * BuildViewModel supplies a ModalMenuViewModel with UnlimitedItems set. RegisterInterfaces
 * registers the overlay as a menu provider when an executor exists. Binding BindableMenuStack does
 * not display that stack itself. Its callback finds or creates the "ModalWarningStack" in the same
 * menu system and hands that stack to SetMenuStack.
 */
using System.Windows;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Stack;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("ModalWarningOverlay")]
	[MenuProvider("ModalWarningOverlay")]
	public class ModalWarningOverlay:
		MenuView
	{
		protected ActionProvider actionProvider = new ActionProvider();
		private const string ModalWarningMenuStack = "ModalWarningStack";

		static ModalWarningOverlay()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalWarningOverlay),
													 new FrameworkPropertyMetadata(typeof(ModalWarningOverlay)));
		}

		public ModalWarningOverlay()
			: base()
		{
		}

		protected override WindowMenuViewModel BuildViewModel()
		{
			return new ModalMenuViewModel() { UnlimitedItems = true };
		}

		protected override void RegisterInterfaces()
		{
			// Provider registration is skipped while ProviderBase.Executor is null, but base
			// registration still runs.
			if (ProviderBase.Executor != null)
			{
				Provider.RegisterProvider(this);
			}
			base.RegisterInterfaces();
		}

		public ActionProvider Provider
		{
			get { return actionProvider; }
			set
			{
				// The previous provider is disposed before the new one is stored.
				actionProvider?.Dispose();

				actionProvider = value;
			}
		}

		#region Dependency Properties

		public static readonly DependencyProperty RegionProperty =
			DependencyProperty.Register("Region",
										typeof(LoadedStackRegion),
										typeof(ModalWarningOverlay),
										new UIPropertyMetadata(null));

	

		public LoadedStackRegion Region
		{
			get { return (LoadedStackRegion)GetValue(RegionProperty); }
			set { SetValue(RegionProperty, value); }
		}
		public static readonly DependencyProperty BindableMenuStackProperty =
			DependencyProperty.Register("BindableMenuStack",
										typeof(MenuStack),
										typeof(ModalWarningOverlay),
										new UIPropertyMetadata(null, BoundMenuStackChanged));

		public MenuStack BindableMenuStack
		{
			get { return (MenuStack)GetValue(BindableMenuStackProperty); }
			set { SetValue(BindableMenuStackProperty,value);}
		}
		#endregion

		public static void BoundMenuStackChanged(object sender,
												 DependencyPropertyChangedEventArgs args)
		{
			// A null or non-MenuStack value is ignored, so the previous stack stays in use.
			if (args.NewValue is MenuStack stack)
			{
				MenuStack newStack;
				// Reuses an existing stack under this name, so overlays bound within the same menu
				// system share one warning stack.
				if (stack.MenuSystem.Stacks.ContainsKey(ModalWarningMenuStack))
				{
					newStack = stack.MenuSystem.Stacks[ModalWarningMenuStack];
				}
				else
				{
					newStack = stack.MenuSystem.CreateStack(ModalWarningMenuStack);
				}

				((ModalWarningOverlay)sender).SetMenuStack(newStack);
			}
		}
	}
}
