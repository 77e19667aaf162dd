using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Names the <see cref="Debugger.MethodDebugContainer"/> that checks the calls of an action offline.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MenuDebugAttribute : Attribute
    {
        public MenuDebugAttribute(Type customDebuggerType)
        {
            CustomDebuggerType = customDebuggerType;
        }

        public Type CustomDebuggerType { get; private set; }
    }
}
