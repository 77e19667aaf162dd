using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Registers a readonly <see cref="ActionParameter"/> field as the menu property <see cref="PropertyId"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MenuPropertyAttribute : Attribute
    {
        public MenuPropertyAttribute(string id, bool broadcast = false, MenuAPIVisibility visibility = default(MenuAPIVisibility))
        {
            PropertyId = id;
            Broadcast = broadcast;
            Visibility = visibility;
        }

        public MenuPropertyAttribute(string id, MenuAPIVisibility visibility)
            : this(id, false, visibility)
        { }

        public string PropertyId { get; private set; }

        /// <summary>
        /// Changes are sent to the other consoles of a session.
        /// </summary>
        public bool Broadcast { get; private set; }

        public MenuAPIVisibility Visibility { get; set; }

        public MenuAPIVisibility MenuAPIVisibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        public bool UseContext { get; set; }

        public bool LinkedUI { get; set; }

        public bool TestVisible { get; set; }
    }

    /// <summary>
    /// Registers a non-public method as a property computed from the parent property's value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ConvertedMenuPropertyAttribute : MenuPropertyAttribute
    {
        public ConvertedMenuPropertyAttribute(string id, string parentId)
            : base(id)
        {
            ParentPropertyId = parentId;
        }

        public string ParentPropertyId { get; private set; }
    }
}
