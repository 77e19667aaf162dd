namespace Weltezo.Menus
{
    /// <summary>
    /// Fires events of one <see cref="IActionEvents"/> instance (a menu, an item, a screen) through
    /// the parent executor, so that only the event scripts wired on that instance run.
    /// </summary>
    public class ContextExecutor
    {
        private readonly IActionEvents instance;
        private readonly ScriptExecutor parent;

        public ContextExecutor(IActionEvents instance, ScriptExecutor parent)
        {
            this.instance = instance;
            this.parent = parent;
        }

        public void FireEvent(string name, params ActionParameter[] parameters)
        {
            parent.FireEvent(instance, name, parameters);
        }

        public void BeginFireEvent(string name, params ActionParameter[] parameters)
        {
            parent.BeginFireEvent(instance, name, parameters);
        }
    }
}
