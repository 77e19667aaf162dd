using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Names the root namespace under which a class's actions, properties and converters are registered.
    /// A class may carry several, and is then registered once under each name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class MenuProviderAttribute : Attribute
    {
        public MenuProviderAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The namespace that handle searches use when a script gives none.
        /// </summary>
        public string DefaultHandle { get; set; }
    }
}
