/*
 * Shows the current menu of a menu stack as an Android alert dialog. Setting AlertStack hooks its
 * MenuChanged event. Each change is moved onto the UI thread, the current menu id gets a stable
 * integer dialog id, and the activity shows that dialog. CreateDialog maps the integer back to the
 * menu id, builds the dialog from the menu's visible items or its prompt, and removes the menu
 * from the stack on Cancel or dismiss.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Weltezo.Menus;
using Weltezo.General.Utilities;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Util;

namespace AndroidRemote.Controls.AlertMenu
{
	public class AlertManager : IDisposable
	{
		public Activity ActivityContext { get; set; }

		MenuStack alertStack;
		public MenuStack AlertStack
		{
			get { return alertStack; }
			set
			{
				// Unhooks the old stack first, so setting null in Dispose releases the
				// subscription.
				if (alertStack != value)
				{
					if (alertStack != null)
					{
						alertStack.MenuChanged -= alertStack_MenuChanged;
					}
					alertStack = value;
					if (alertStack != null)
					{
						alertStack.MenuChanged += alertStack_MenuChanged;
					}
				}
			}
		}

		void alertStack_MenuChanged(object sender, MenuChangedEventArgs e)
		{
			// ShowDialog needs the UI thread, so events raised on other threads go through
			// RunOnUiThread.
			if (Looper.MyLooper() == Looper.MainLooper)
			{
				MenuChanged();
			}
			else
			{
				ActivityContext.RunOnUiThread(
					() =>
					{
						MenuChanged();
					});
			}
		}

		BijectiveDictionary<string, int> alertIds = new BijectiveDictionary<string, int>();
		int lastUsedId = 0xbeef;

		int GetAlertId(string menuId)
		{
			lock (alertIds)
			{
				int result;
				if (alertIds.TryGetValue(menuId, out result))
					return result;

				// A menu id seen before keeps its number. A new one takes the next value above
				// lastUsedId that is not already in use, so the first two menus get its start
				// value plus 1 and plus 2.
				do
				{
					result = ++lastUsedId;
				}
				while (alertIds.ContainsValue(result));

				alertIds[menuId] = lastUsedId;

				return lastUsedId;
			}
		}

		string GetAlertMenuId(int id)
		{
			lock (alertIds)
			{
				return alertIds.GetByValue(id);
			}
		}

		void MenuChanged()
		{
			if (AlertStack.CurrentMenuId != null)
				ActivityContext.ShowDialog(GetAlertId(AlertStack.CurrentMenuId));
		}

		public Android.App.Dialog CreateDialog(int id)
		{
			var menuId = GetAlertMenuId(id);

			var builder = new AlertDialog.Builder(ActivityContext);
			var menu = (Menu)AlertStack.Library[menuId];
			builder.SetTitle(menu.Name);
			var prompt = menu.Prompt("main");
			if (menu.VisibleItems.Count > 0)
			{
				string[] items = menu.VisibleItems.Select(i => i.Caption.CaptionText).ToArray();
				builder.SetItems(items, (sender, args) => { menu.VisibleItems[args.Which].SelectItem(string.Empty); });
			}
			else
			{
				if (prompt != null)
				{
					builder.SetMessage(prompt.Caption.CaptionText);
				}
			}
			builder.SetNegativeButton("Cancel", (sender, args) => { AlertStack.Remove(menuId, MenuStack.RemovalReason.Normal); });
			var dialog = builder.Create();
			dialog.DismissEvent += (sender, args) => { AlertStack.Remove(menuId, MenuStack.RemovalReason.Normal); };
			dialog.Show();
			return dialog;
		}

		public void Dispose()
		{
			AlertStack = null;
		}
	}
}
