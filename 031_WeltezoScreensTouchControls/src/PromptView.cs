/*
 * Screen control registered for layouts under "Prompt" that binds to a PromptViewModel and turns
 * clicks on any button inside it into a selection on the current prompt item. Layout property
 * changes are pushed into the view model. Selections run through an InvokeQueue whose unhandled
 * exceptions are logged rather than rethrown. Static converters and an alignment mapper serve the
 * control's template. An automation peer is exposed only when UI automation is enabled.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.Menu;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("Prompt")]
	public class PromptView : SkinableScreenControl
	{
		protected PromptViewModel ViewModel { get; set; }

		/// <summary>
		/// Selection calls go through this queue, and its UnhandledException event is wired in the
		/// constructor.
		/// </summary>
		private InvokeQueue buttonClickQueue = new InvokeQueue();

		static PromptView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PromptView),
				new FrameworkPropertyMetadata(typeof(PromptView)));
		}

		public PromptView()
		{
			ViewModel = new PromptViewModel();
			this.DataContext = ViewModel;

			// Handling the routed Click at this level catches clicks bubbling up from any Button
			// in the template, so individual buttons need no handlers.
			this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.ButtonClick));

			buttonClickQueue.UnhandledException += new UnhandledExceptionEventHandler(buttonClickQueue_UnhandledException);
		}

		void buttonClickQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
		}

		void ButtonClick(object sender, RoutedEventArgs e)
		{
			// The prompt item is captured now, but Stack.Id is read only when the queued call
			// runs; if CurrentPromptItem is null, the click does nothing.
			var prompt = ViewModel.CurrentPromptItem;

			if (prompt != null)
			{
				buttonClickQueue.Invoke((VoidHandler)(() =>
				{
					prompt.SelectItem(ViewModel.Stack.Id);
				}));
			}
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			// Keeps the view model in step with the layout's current Properties after the base
			// class has handled them.
			ViewModel.SyncProperties(Properties);
		}

		/// <summary>
		/// Returns a new converter instance on every access.
		/// </summary>
		public static IValueConverter TextAlignmentConvertor
		{
			get
			{
				return new ContentAlignmentToTextAlignmentConvertor();
			}
		}

		public static IValueConverter VerticalAlignmentConvertor
		{
			get
			{
				return new ContentAlignmentToVerticalAlignmentConvertor();
			}
		}

		/// <summary>
		/// Maps WinForms alignment to WPF; any value other than Center, Left or Right becomes
		/// Stretch.
		/// </summary>
		public static System.Windows.HorizontalAlignment ToControlAlignment(System.Windows.Forms.HorizontalAlignment alignment)
		{
			switch (alignment)
			{
				case System.Windows.Forms.HorizontalAlignment.Center:
					return HorizontalAlignment.Center;

				case System.Windows.Forms.HorizontalAlignment.Left:
					return HorizontalAlignment.Left;

				case System.Windows.Forms.HorizontalAlignment.Right:
					return HorizontalAlignment.Right;

				default:
					return HorizontalAlignment.Stretch;
			}
		}

		public override void Dispose()
		{
			// Disposes the view model before the base control.
			ViewModel.Dispose();
			base.Dispose();
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			if (CodedUITestHelper.Automatable)
			{
				return new PromptViewAutomationPeer(this);
			}
			return null;
		}

		private class PromptViewAutomationPeer : FrameworkElementAutomationPeer
		{
			public PromptViewAutomationPeer(PromptView owner) : base(owner) { }
			protected override bool IsControlElementCore() { return true; }
			protected override string GetAutomationIdCore() { return Owner.GetType().Name.ToString(); }

			/// <summary>
			/// Uses the prompt text as the name, then falls back to MenuCaption.Caption and then to
			/// CaptionText when the previous value is null or empty.
			/// </summary>
			protected override string GetNameCore()
			{
				var v = Owner as PromptView;
				var name = v.ViewModel.PromptText;
				if (string.IsNullOrEmpty(name)) name = v.MenuCaption.Caption;
				if (string.IsNullOrEmpty(name)) name = v.MenuCaption.CaptionText;
				return name;
			}

			protected override string GetItemTypeCore() { return Owner.GetType().ToString(); }

			protected override string GetItemStatusCore()
			{
				var v = Owner as PromptView;
				if (v.ViewModel.ShowMenuSearch) return "Searchable";
				return string.Empty;
			}
		}
	}
}
