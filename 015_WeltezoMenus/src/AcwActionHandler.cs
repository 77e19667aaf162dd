using System;
using System.Collections;

namespace Weltezo.Menus
{
    /// <summary>
    /// Names the fixed set of parameter values an action is run with (for example {Delay, Fade}),
    /// given as the action's type in <see cref="MenuActionAttribute"/>.
    /// </summary>
    public abstract class AcwActionHandler
    {
        private readonly Func<IEnumerable> parameterValues;

        protected AcwActionHandler(MenuAction action, Func<IEnumerable> parameterValues)
        {
            Action = action;
            this.parameterValues = parameterValues;
        }

        public MenuAction Action { get; private set; }

        public IEnumerable ParameterValues
        {
            get { return parameterValues(); }
        }
    }
}
