/*
 * Base class for containers that walk menu definitions and report problems through MenuDebugger.
 * Subclasses implement Pass and use the protected helpers, which recurse into each other: a paged
 * item passes its links, pages and events, a page is passed as a paged item, and an event also
 * runs ActionScriptExpressionDebugger over its compiled script. The static unreferencedMenus
 * dictionary is shared by all instances. DoesMenuExist removes entries once they are found as a
 * link target, Reset clears the dictionary, and PassUnreferencedMenus reports whatever remains, so
 * it belongs after all containers have passed.
 */
using System;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Menus.Debugger
{
    public abstract class MenuClassDebugContainer : IDebugContainer
    {
        /// <summary>
        /// Supplies the stacks, library and registered scripts used for every existence check.
        /// </summary>
        protected MenuManager manager;
        protected string id = String.Empty;

        public MenuClassDebugContainer(MenuManager manager, string id)
        {
            this.manager = manager;
            this.id = id;
        }

        /// <summary>
        /// The static dictionary outlives single containers, so it has to be cleared between
        /// debugging runs or removals from an earlier run carry over.
        /// </summary>
        public static void Reset()
        {
            unreferencedMenus.Clear();
        }

        internal bool DoesStackExist(string stackId)
        {
            return manager.Stacks.ContainsKey(stackId);
        }

        internal bool DoesMenuExist(string menuId)
        {
            // A menu exists if the library returns items for its id or has a template with that
            // id. A successful lookup also marks it as referenced by removing it from
            // unreferencedMenus.
            if (manager.Library.Items(menuId) != null || manager.Library.Templates.ContainsKey(menuId))
            {
                unreferencedMenus.Remove(menuId);
                return true;
            }
            return false;
        }

        public static void PassUnreferencedMenus(bool treatAsError)
        {
            // Each menu still listed is reported once, as an error or as information depending on
            // treatAsError.
            foreach(var menuId in unreferencedMenus.Keys)
            {
                var message = new MenuDebugMessage(menuId, 0);
                var problemDescription = $"Unreferenced menu \"{menuId}\". This could mean you have spelt the menu name incorrectly or you have forgotten to call the menu.";

                if (treatAsError)
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, problemDescription));
                }
                else
                {
                    MenuDebugger.ReportInformation(new MenuDebugInformation(message, problemDescription));
                }
            }
        }

        /// <summary>
        /// The order is child links, pages, events, then the item's own checks. Pages and events
        /// call back into this method, so nested structures are fully walked.
        /// </summary>
        protected void PassPagedItem(MenuDebugMessage message, PagedActionMenuBase item, IEnumerable<GroupMenuItem> menuGroups)
        {
            foreach (var link in item.ChildMenuLinks)
            {
                PassMenuLink(message, link);
            }

            foreach(var pageId in item.Pages)
            {
                var page = item.GetPage(pageId);
                PassMenuPage(new MenuDebugMessage(message, "page", item.Id), page, menuGroups);
            }

            foreach(var evt in item.Events)
            {
                PassEvent(new MenuDebugMessage(message, "event", item.Id), evt, menuGroups);
            }

            if (item is MenuItem)
            {
                PassMenuItem(message, item as MenuItem);
            }

            // A group id matching none of the supplied groups is an error. A null or empty group
            // id is not checked.
            if (!String.IsNullOrEmpty(item.GroupId) && menuGroups.Any(group => group.Id == item.GroupId) == false)
            {
                MenuDebugger.ReportError(new MenuDebugGroupNotFound(message, item.GroupId));
            }

            if (item.OptionBoundPropertyName != null)
            {
                var propertyValue = item.GetPropertyValue(item.OptionBoundPropertyName);
                // For an enum-bound option property, each enum value is checked for repeats. For
                // example, enum { A = 1, B = 1 } yields 1 twice from GetEnumValues and is reported
                // once per repeat.
                if (propertyValue != null && propertyValue is Enum)
                {
                    var encountered = new HashSet<Enum>();
                    foreach(var value in ((Enum)propertyValue).GetType().GetEnumValues())
                    {
                        if (encountered.Contains(value as Enum))
                        {
                            MenuDebugger.ReportError(new MenuDebugError(message, $"Enumeration '{propertyValue.GetType().Name}' used for optionProperty contains duplicate values."));
                        }
                        else
                        {
                            encountered.Add((Enum)value);
                        }
                    }
                }
            }
        }

        protected void PassMenuItem(MenuDebugMessage message, MenuItem item)
        {
            // A missing id is only information, and items with the Vacant display style are
            // exempt. The caption text, when present, is appended to help locate the item.
            if (String.IsNullOrEmpty(item.Id) && item.DisplayStyle != DisplayStyles.Vacant)
            {
                var description = "Menu Item with no Id.";
                if(item.Caption != null && !String.IsNullOrEmpty(item.Caption.CaptionText))
                {
                    description += $" Caption: \"{item.Caption.CaptionText}\"";
                }
                MenuDebugger.ReportInformation(new MenuDebugInformation(message, description)
                {
                    LineNumber = item.LineNumber
                });
            }
        }

       
        protected void PassMenuLink(MenuDebugMessage message, MenuLink item)
        {
            // A missing stack is an error but a missing menu is only a warning, and empty ids are
            // skipped. Checking a menu also marks it as referenced.
            if (!String.IsNullOrEmpty(item.StackId) && !DoesStackExist(item.StackId))
            {
                MenuDebugger.ReportError(new MenuDebugStackNotFound(message, item.StackId));
            }

            if(!String.IsNullOrEmpty(item.MenuId) && !DoesMenuExist(item.MenuId))
            {
                MenuDebugger.ReportWarning(new MenuDebugMenuNotFound(message, item.MenuId));
            }
        }


        protected void PassMenuPage(MenuDebugMessage message, ActionMenuItemPage page, IEnumerable<GroupMenuItem> menuGroups)
        {
            PassPagedItem(message, page, menuGroups);
        }

        public abstract void Pass();

        protected static Dictionary<string, MenuClassDebugContainer> unreferencedMenus = new Dictionary<string, MenuClassDebugContainer>();


        protected void PassEvent(MenuDebugMessage message, MenuEvent eventItem, IEnumerable<GroupMenuItem> menuGroups)
        {
            // The event is first passed as a paged item, covering its links, pages and nested
            // events, before its script is checked.
            PassPagedItem(message, eventItem, menuGroups);

            // Without a FunctionId the compiled script takes priority. Otherwise an event with no
            // links and no Id is reported as empty, and an event that has links gets them passed.
            if (String.IsNullOrEmpty(eventItem.FunctionId))
            {
                //No function defined. There must be child links or internal function defined
                if (eventItem.CompiledScript != null)
                {
                    // The factory lambda creates a container per called script with this instance
                    // as its parent.
                    ActionScriptExpressionDebugger.PassExpressionTree(eventItem.CompiledScript, message, eventItem, manager, (script) => CreateMethodDebugger(script, manager, this));
                }
                else if (eventItem.ChildMenuLinks.Count == 0 && String.IsNullOrEmpty(eventItem.Id))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, $"Empty event found which does not contain any recognised action scripts or menu links.\n{eventItem.Script}"));
                }
                else if (eventItem.ChildMenuLinks.Any())
                {
                    //OK but pass the child menu links as before
                    foreach (var link in eventItem.ChildMenuLinks)
                    {
                        PassMenuLink(message, link);
                    }

                }
            }
            else
            {
                // With a FunctionId, the script's registration is checked first, and then the
                // compiled script must be a function expression.
                if (!manager.ScriptExists(eventItem.FunctionId))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, String.Format("The action script function \"{0}\" does not exist. Did you forget to register the action?", eventItem.FunctionId)));
                }
                else
                {
                    var function = eventItem.CompiledScript as ActionScriptFunctionExpression;
                    // A missing function expression is reported and not passed on to
                    // PassExpressionTree.
                    if (function == null)
                    {
                        MenuDebugger.ReportError(new MenuDebugError(message, String.Format("The action expects an event but no event was found.")));
                    }
                    else
                    {
                        ActionScriptExpressionDebugger.PassExpressionTree(function, message, eventItem, manager, (script) => CreateMethodDebugger(script, manager, this));
                    }
                }
            }

            // A conditional event also passes its ConditionAction recursively, using the same
            // message and groups.
            if (eventItem.Conditional)
            {
                PassEvent(message, eventItem.ConditionAction, menuGroups);
            }
        }

        /// <summary>
        /// Returns null when the script has no callback, so the expression debugger skips its
        /// container hooks. Otherwise the last MenuDebugAttribute found decides the type, which is
        /// created through its public parameterless constructor. A type that is not a
        /// MethodDebugContainer becomes null through the as cast and falls back to
        /// BasicScriptDebugger, and Manager and Parent are set on every container returned.
        /// </summary>
        private static MethodDebugContainer CreateMethodDebugger(ActionScript script, MenuManager manager, MenuClassDebugContainer parent)
        {
            MethodDebugContainer container = null;
            if (script.Callback != null)
            {
                foreach(var attr in script.Callback.Method.GetCustomAttributes(false))
                {
                    var debugAttribute = attr as MenuDebugAttribute;
                    if(debugAttribute != null)
                    {
                        container = Activator.CreateInstance(debugAttribute.CustomDebuggerType) as MethodDebugContainer;
                    }
                }

                if (container == null)
                {
                    container = new BasicScriptDebugger();
                }

                container.Manager = manager;
                container.Parent = parent;
            }
            return container;
        }
    }
}
