/*
 * Hosts a PerformanceGraphViewModel as its own DataContext, forwards layout properties to it on
 * the UI thread, and disposes it together with the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.GraphView;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("PerformanceView")]
	public class PerformanceView : SkinableScreenControl
	{
		public const string ControlId = "PerformanceView";

		static PerformanceView()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof( PerformanceView ), new FrameworkPropertyMetadata( typeof( PerformanceView ) ) );
		}

		public PerformanceGraphViewModel ViewModel 
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PerformanceView"/> class.
		/// </summary>
		public PerformanceView()
		{
			// The view model is created before any property change can arrive, so
			// OnPropertiesChanged always has one to sync into.
			ViewModel = new PerformanceGraphViewModel();
			DataContext = ViewModel;
		}

		protected override void OnPropertiesChanged()
		{
			if ( Dispatcher.CheckAccess() )
			{
				// Here the base method runs only on the UI thread, after any re-post, and before
				// the view model syncs from Properties.
				base.OnPropertiesChanged();

				if ( Properties != null )
				{
					ViewModel.SyncProperties( Properties );
				}
			}
			else
			{
				Dispatcher.BeginInvoke( new VoidHandler( OnPropertiesChanged ) );
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public override void Dispose()
		{
			// The view model is disposed before the base control.
			ViewModel.Dispose();

			base.Dispose();
		}
	}
}
