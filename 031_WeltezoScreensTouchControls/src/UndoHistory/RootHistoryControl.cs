/*
 * Undo history control that also shows a prompt, using a HistoryPromptViewModel as data context. A
 * class-level handler catches every Button click inside the control and takes the prompt's current
 * item and stack id. It queues the item's selection on an InvokeQueue, and exceptions from queued
 * work are logged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.General.WpfControlLibrary;
using Weltezo.General.ExceptionHandling;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Weltezo.General.Utilities;

namespace Weltezo.Screens.Touch.Controls.UndoHistory
{
	[LayoutControl("RootHistoryControl")]
	public class RootHistoryControl : UndoHistoryControl
	{
		static RootHistoryControl()
		{
			// A separate default style key makes the control use a RootHistoryControl style rather
			// than the base control's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RootHistoryControl), new FrameworkPropertyMetadata(typeof(RootHistoryControl)));
		}

		private InvokeQueue buttonClickQueue = new InvokeQueue();

		public RootHistoryControl()
		{
			// Replaces the model the base constructor created; DataContext and the PropertyChanged
			// hookup are repeated for the new instance so UpNextIndex changes still scroll.
			this.ViewModel = new HistoryPromptViewModel();
			this.DataContext = this.ViewModel;
			this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
			// Clicks bubble up from any button in the template, so all of them reach this handler.
			this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.ButtonClick));
			this.buttonClickQueue.UnhandledException += this.buttonClickQueue_UnhandledException;
		}

		private void buttonClickQueue_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
		{
			ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
		}

		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			// Both values are read at click time, so the queued call uses the item and stack
			// current then, not when it runs.
			var prompt = ((HistoryPromptViewModel)this.ViewModel).PromptViewModel.CurrentPromptItem;
			var stackId = ((HistoryPromptViewModel)this.ViewModel).PromptViewModel.Stack.Id;

			// Without a current prompt item the click does nothing.
			if (prompt != null)
			{
				this.buttonClickQueue.Invoke(new VoidHandler(() => {
					 
					prompt.SelectItem(stackId);
				}));
			}
		}
	}
}
