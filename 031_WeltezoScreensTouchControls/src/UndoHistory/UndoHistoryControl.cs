/*
 * Skinnable layout control listing undo transactions from an UndoWindowViewModel and keeping the
 * next entry scrolled into view. OnApplyTemplate finds the "TransactionList" ItemsControl; its
 * inner ScrollViewer is looked up lazily on first scroll and then rescrolls whenever its size
 * changes. Layout properties are pushed into the view model on the UI thread. The GotoTransaction
 * command forwards its Guid parameter as a "GotoTransaction" event.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls.UndoHistory
{
	[LayoutControl("UndoHistoryControl")]
	public class UndoHistoryControl : SkinableScreenControl
	{
		public static RoutedUICommand GotoTransaction = new RoutedUICommand("Goto Transaction", "GotoTransaction", typeof(UndoHistoryControl));
		
		/// <summary>
		/// Settable by derived controls, which swap in their own model.
		/// </summary>
		protected UndoWindowViewModel ViewModel { get; set; }

		protected ScrollViewer scroller;
		protected ItemsControl itemsControl;


		static UndoHistoryControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(UndoHistoryControl), new FrameworkPropertyMetadata(typeof(UndoHistoryControl)));
		}

		public UndoHistoryControl()
		{
			this.ViewModel = new UndoWindowViewModel();
			this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
			this.DataContext = this.ViewModel;
			this.CommandBindings.Add(new CommandBinding(GotoTransaction, GotoTransactionExecuted));
			// Deferred to Loaded because the list is only found once the template is applied.
			this.Loaded += (o, e) => this.ScrollNextIntoView();
		}
		
		protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "UpNextIndex")
			{
				this.ScrollNextIntoView();
			}
		}

		private void ScrollNextIntoView()
		{
			this.FindScrollViewer();

			if (this.scroller != null)
			{
				// The index is used directly as the offset, so it lines up with an item only when
				// the ScrollViewer scrolls by item rather than by pixel.
				this.scroller.ScrollToVerticalOffset(this.ViewModel.UpNextIndex);
			}
		}

		protected void FindScrollViewer()
		{
			// Searched only until found; if the list is missing, each later scroll tries again.
			if (this.scroller == null && this.itemsControl != null)
			{
				this.scroller = this.itemsControl.GetVisualChild<ScrollViewer>();
				if (this.scroller != null)
				{
					// Hooked once, since the found ScrollViewer is cached.
					this.scroller.SizeChanged += (o, e) => this.ScrollNextIntoView();
				}
			}
		}

		protected override void OnPropertiesChanged()
		{
			if (this.Dispatcher.CheckAccess())
			{
				base.OnPropertiesChanged();

				if (this.Properties != null)
				{
					this.ViewModel.SyncProperties(this.Properties);
				}
			}
			else
			{
				// Re-enters this method on the dispatcher thread rather than touching the view
				// model from another thread.
				this.Dispatcher.BeginInvoke(new System.Action(this.OnPropertiesChanged));
			}
		}

		public override void OnApplyTemplate()
		{
			try
			{
				base.OnApplyTemplate();
				// The as-cast leaves null when the part is missing or of another type, and
				// scrolling then does nothing.
				this.itemsControl = this.Template.FindName("TransactionList", this) as ItemsControl;
			}
			catch (Exception ex)
			{
				// Template errors are logged and not rethrown.
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			if (this.ViewModel != null)
			{
				// Nulling after disposal makes a repeated Dispose skip the model.
				this.ViewModel.Dispose();
				this.ViewModel = null;
			}
		}

		private void GotoTransactionExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The command parameter must be a Guid; any other type throws at the cast.
			ContextExecutor.BeginFireEvent("GotoTransaction", new ActionParameter("transactionId", (Guid)e.Parameter));
		}
	}
}
