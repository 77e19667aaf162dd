/*
 * A content control that offers UI automation only when CodedUITestHelper.Automatable is set,
 * through a nested peer that identifies the control by its type name and names it from the
 * HandleViewModel it holds as content.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
	public class HandlePaneItem : ContentControl
	{
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			if (CodedUITestHelper.Automatable)
				return new HandlePaneItemAutomationPeer(this);
			// Returning null gives automation clients no peer for this control.
			return null;
		}

		private class HandlePaneItemAutomationPeer : FrameworkElementAutomationPeer
		{
			public HandlePaneItemAutomationPeer(HandlePaneItem owner)
				: base(owner)
			{ }

			protected override bool IsControlElementCore()
			{
				return true;
			}

			protected override string GetAutomationIdCore()
			{
				return this.Owner.GetType().Name.ToString();
			}

			protected override string GetNameCore()
			{
				// Requires Content to be a HandleViewModel.
				var hvm = (Owner as HandlePaneItem).Content as HandleViewModel;
				// The name is the user number and legend joined by a colon; a vacant handle or an
				// empty number yields an empty name.
				if (!hvm.IsVacant && !hvm.UserNumber.IsEmpty)
					return String.Format("{0}:{1}", hvm.UserNumber.ToString(), hvm.Legend);
				else
					return string.Empty;
			}

			protected override string GetItemTypeCore()
			{
				return this.Owner.GetType().ToString();
			}
		}
	}
}
