/*
 * Method-specific checks that a menu debugger runs over action script calls. MenuOperationDebugger
 * handles calls whose first argument is the CurrentMenu property. It evaluates the item argument,
 * resolves it as an item or prompt of the parent menu, and when page arguments follow, confirms
 * those pages exist. SetPropertyDebugger compares the runtime type of a property with the type of
 * the value being assigned to it. VoidDebugger checks nothing. None of these classes inspect
 * individual parameters.
 */
using Weltezo.Menus.Debugger.Issues;
using System.Collections.Generic;
using System.Reflection;

namespace Weltezo.Menus.Debugger.CustomDebuggers
{
    public class MenuOperationDebugger: MethodDebugContainer
    {
        public override void PassMethod(MenuDebugMessage message, MenuAction action, ActionScript targetScript, ActionScriptParser.Expression method)
        {
            ActionScriptParser.ActionScriptFunctionExpression function = method as ActionScriptParser.ActionScriptFunctionExpression;
            // The container's Item is the menu whose items and prompts are searched below.
            MenuDebugContainer Parent = ((MenuDebugContainer)this.Parent);

            ActionScriptParser.ActionParameterExpression param;


            // Check first parameter is a property
            param = function.Arguments[0] as ActionScriptParser.ActionParameterExpression;

            // Calls whose first argument is not the CurrentMenu property are skipped without any
            // report.
            if (param == null || param.Link.PropertyId != "CurrentMenu")
            {
                // Bad function, but it's someone elses problem...
                return;
            }

            param = function.Arguments[1] as ActionScriptParser.ActionParameterExpression;

            // Only an item argument that is not a property reference, such as a literal, is
            // evaluated and checked.
            if (param == null)
            {
                try
                {
                
                // Check itemId is valid
                object itemValue = ActionScriptExpressionDebugger.TryEvaluate(function.Arguments[1], action, Manager);
                // An item argument that does not evaluate to a value ends the check silently.
                if (itemValue == null)
                {
                    return;
                }
                string itemId = itemValue.ToString();
                MenuItem item;

                // The id is tried as an item first and then as a prompt. A warning is raised only
                // when both lookups fail.
                if (!Parent.Item.LookupItem(itemId, out item))
                {
                    if (!Parent.Item.LookupPrompt(itemId.ToString(), out item))
                    {
                        MenuDebugger.ReportWarning(new MenuDebugWarning(message, string.Format("No item with id '{0}' could be found in the menu '{1}' whilst checking script '{2}'.", itemId.ToString(), Parent.Item.ToString(), targetScript.Id)));
                        return;
                    }
                }

                if (function.Arguments.Count > 2)
                {

                    // When page arguments are present, arguments 2 and 3 are read as literal page
                    // ids, and both are checked.
                    List<string> pages = new List<string>() { (((ActionScriptParser.LitteralExpression)function.Arguments[2])).Value.ToString(), ((ActionScriptParser.LitteralExpression)function.Arguments[3]).Value.ToString() };

                    // For an item whose page is bound to a property, a page may sit inside one of
                    // its caption pages, so each of those is searched one level deep before
                    // warning.
                    if (item.PageBoundToProperty)
                    {
                        foreach (string page in pages)
                        {
                            // Check for page id
                            if (item.GetPage(page) == null)
                            {
                                bool found = false;

                                foreach (string id in item.Pages)
                                {
                                    MenuCaptionPage captionPage = item.GetPage(id);

                                    if (captionPage != null && captionPage.GetPage(page) != null)
                                    {
                                        found = true;
                                        break;
                                    }

                                }
                                if (!found)
                                {
                                    // The format places the item id at {3} even though it appears
                                    // before the menu name in the text.
                                    MenuDebugger.ReportWarning(new MenuDebugWarning(message, string.Format("Unable to find page '{0}' on item '{3}' in the menu '{1}' whilst checking script '{2}'.", page, Parent.Item.ToString(), targetScript.Id, itemId)));
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (string page in pages)
                        {
                            // Check for page id
                            if (item.GetPage(page) == null)
                            {
                                MenuDebugger.ReportWarning(new MenuDebugWarning(message, string.Format("Unable to find page '{0}' on item '{3}' in the menu '{1}' whilst checking script '{2}'.", page, Parent.Item.ToString(), targetScript.Id, itemId)));
                            }
                        }
                    }
                }
                }
                catch (ObvolinMenuException e)
                {
                    // A menu exception raised while evaluating or looking up is reported as an
                    // error, not a warning.
                    MenuDebugger.ReportError(new MenuDebugError(message, e.Message));
                }

            }
            else
            {
                // We don't check non-static property ids
                return;
            }
        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, ActionScriptParser.Expression argument)
        {
            // We don't care about parameters
        }
    }



    public class SetPropertyDebugger : MethodDebugContainer
    {
        public override void PassMethod(MenuDebugMessage message, MenuAction action, ActionScript targetScript, ActionScriptParser.Expression method)
        {
            ActionScriptParser.ActionScriptFunctionExpression function = method as ActionScriptParser.ActionScriptFunctionExpression;
           
            // The first argument is read as a literal property name.
            ActionScriptParser.LitteralExpression prop = function.Arguments[0] as ActionScriptParser.LitteralExpression;
            

            if (function.Arguments.Count > 1)
            {

                // Only a value given as a property reference is type-checked; literals and calls
                // are not.
                ActionScriptParser.Expression value = function.Arguments[1];

                // We only check variables - anything else we don't know here

                if (value is ActionScriptParser.ActionParameterExpression)
                {
                    // The property's current value is obtained by evaluating a new reference built
                    // from the literal name.
                    object pv = ActionScriptExpressionDebugger.TryEvaluate(new ActionScriptParser.ActionParameterExpression() { Link = new MenuPropertyLink((string)prop.Value) }, action, Manager);

                    object v = ActionScriptExpressionDebugger.TryEvaluate(value, action, Manager);

                    // An error is reported only when both values are non-null and the property's
                    // runtime type cannot accept the value's type. For example, a string property
                    // set from an int property is reported, while a null on either side skips the
                    // check.
                    if (v != null && pv != null && !pv.GetType().IsAssignableFrom(v.GetType()))
                    {
                        MenuDebugger.ReportError(new MenuDebugError(message, string.Format("Unable set the property '{0}' with value of type '{1}' and value '{2}'. Consider using a property converter to convert to the correct type.", prop.Value.ToString(), v.GetType().Name, v)));
                    }
                }
            }

        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, ActionScriptParser.Expression argument)
        {
            // We don't care about passing through parameters (yet)
        }
    }

    /// <summary>
    /// Performs no checks in either pass.
    /// </summary>
    public class VoidDebugger : MethodDebugContainer
    {
        public override void PassMethod(MenuDebugMessage message, MenuAction action, ActionScript targetScript, ActionScriptParser.Expression method)
        {
        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, ActionScriptParser.Expression argument)
        {
        }
    }
}
