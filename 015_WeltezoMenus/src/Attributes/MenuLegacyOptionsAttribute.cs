using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// The legacy menu modes a provider class is loaded with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class MenuLegacyOptionsAttribute : Attribute
    {
        public MenuLegacyOptionsAttribute(LegacyMenuOptions options = LegacyMenuOptions.IgnoreEmptyNamespace)
        {
            Options = options;
        }

        public LegacyMenuOptions Options { get; private set; }
    }
}
