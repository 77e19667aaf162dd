/*
 * Debug checks for layout regions: each page of a region whose content is a layout control is
 * checked for an unregistered control type, its events are passed on, and its plain string
 * property values are validated as property ids.
 */
using System.Collections.Generic;
using System.Xml.Schema;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Debugger;
using Weltezo.Menus.Debugger.Issues;

namespace Weltezo.Screens.Layout
{
	class LayoutDebugContainer : MenuClassDebugContainer
	{
		/// <summary>
		/// Plugin whose control-name registry decides whether a control type exists.
		/// </summary>
		LayoutMenuPlugin rootPlugin;
		public LayoutDebugContainer(LayoutMenuPlugin rootPlugin, MenuManager menuManager, string menuId) : base(menuManager, "layout")
		{
			this.rootPlugin = rootPlugin;
		}

		void DebugControl(MenuDebugMessage message, ScreenLayoutControl control)
		{
			// We don't to emit an error on the default Control type because its never really defined. (To prevent unused objects error)
			if(!string.IsNullOrEmpty(control.ControlType) && !rootPlugin.ControlExists(control.ControlType))
			{
   				MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The layout control '{0}' either has not been registered or does not exist.", control.ControlType)));
			}

			foreach(MenuEvent e in control.Events)
			{
				PassEvent(new MenuDebugMessage(message, "event", e.Id), e, new List<GroupMenuItem>());
			}

			foreach(ActionParameter param in control.ControlProperties.Values)
			{
				// Only plain values are checked: mutated parameters, non-string values and values
				// flagged as string literals are skipped, as are names the executor already knows.
				if(!(param is MutatedActionParameter) && param.Value is string && !(param.IsString) && !manager.Executor.PropertyExists((string)param.Value))
				{
					MenuDebugger.ValidatePropertyId(message, (string)param.Value, false);
				}
			}
		}

		public override void Pass()
		{
		}

		public void PassRegion(MenuDebugMessage message, ScreenLayoutArea region)
		{
			foreach (string pageName in region.PageCollection.Pages)
			{
				ScreenLayoutPage page = region.PageCollection.GetPage(pageName) as ScreenLayoutPage;
				if (page != null)
				{
					ScreenLayoutControl control = page.Content as ScreenLayoutControl;
					if (control != null)
					{
						// Controls left without a user id (the "__NoUserIdDefined__" marker) are
						// labelled in messages by their control type instead.
						DebugControl(new MenuDebugMessage(message, control.ControlType, control.Id == "__NoUserIdDefined__" ? control.ControlType : control.Id ), control);
					}
				}			
			}
		}
	}
}
