/*
 * Default per-script debug container, used when a callback has no MenuDebug attribute. It reports
 * an error when any callback parameter is declared as object, and it does nothing for individual
 * parameters.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System.Linq;
using System.Reflection;

namespace Weltezo.Menus.Debugger
{
    class BasicScriptDebugger : MethodDebugContainer
    {
        public override void PassMethod(MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {

            // Inspects the parameters declared by the callback delegate, not the arguments used in
            // the script.
            if(targetScript.Callback.Method.GetParameters().Any(item => item.ParameterType == typeof(object)))
            {
                MenuDebugger.ReportError(new MenuDebugError(message, $"The actionscript {targetScript.Id} uses the type 'object' but does not have the attribute [MenuDebug]. You must declare a menu debug container when using the type object in action script."));
            }
        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {
        
        }
    }
}
