/*
 * Adds a template-only check to the menu debug pass: after the base container's checks run, it
 * looks up the item's extension stored under the VariablesMenuPlugin type and reports an error
 * naming the item when that extension holds any local variables.
 */
using Weltezo.Menus.Variables;

namespace Weltezo.Menus.Debugger
{
    class TemplateDebugContainer : MenuDebugContainer
    {
        public TemplateDebugContainer(MenuManager manager, IMenu item)
            : base(manager, item)
        {
        }

        public override void Pass()
        {
            base.Pass();

            IMenuExtension vars;
            if (Item.Extensions.TryGetValue(typeof(VariablesMenuPlugin), out vars))
            {
                // If there is no such extension, or it is not a MenuVariables, the check is
                // skipped and nothing is reported.
                var variables = vars as MenuVariables;
                if (variables != null && variables.LocalVariables.Count > 0)
                {
                    MenuDebugger.ReportError(
                        new Issues.MenuDebugError(
                            new Issues.MenuDebugMessage(Item.Id, 0), 
                            string.Format("You can not use local menu variables in a template.\n{0}", Item.Id)));
                }
            }
        }
    }
}
