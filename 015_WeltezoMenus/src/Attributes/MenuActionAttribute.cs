using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Registers a public method as an action script callable by <see cref="ActionId"/>.
    /// With no <see cref="DelegateType"/> the delegate is built from the method's own signature.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class MenuActionAttribute : Attribute
    {
        public MenuActionAttribute()
        { }

        public MenuActionAttribute(string id)
        {
            ActionId = id;
        }

        public MenuActionAttribute(string id, string description)
            : this(id)
        {
            Description = description;
        }

        public MenuActionAttribute(string id, string description, bool global = false, MenuAPIVisibility visibility = default(MenuAPIVisibility))
            : this(id, description)
        {
            Global = global;
            Visibility = visibility;
        }

        public MenuActionAttribute(string id, Type delegateType, string description = null, bool global = false, MenuAPIVisibility visibility = default(MenuAPIVisibility))
            : this(id, description, global, visibility)
        {
            DelegateType = delegateType;
        }

        /// <summary>
        /// The form (id, true, description, global): the delegate type comes from the method signature.
        /// </summary>
        public MenuActionAttribute(string id, bool fromMethodSignature, string description, bool global)
            : this(id, description, global)
        { }

        public string ActionId { get; private set; }

        public Type DelegateType { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// A global action is registered on the root executor.
        /// </summary>
        public bool Global { get; private set; }

        public MenuAPIVisibility Visibility { get; set; }

        public MenuAPIVisibility APIVisible { get; set; }

        public MenuAPIVisibility Operations { get; set; }

        public MenuAPIVisibility ScreenUsage { get; set; }

        public bool TestVisible { get; set; }

        public Type MenuItemsHandler { get; set; }

        public Type AcceptedParameterType { get; set; }

        public string Caption { get; set; }

        public string MenuItemTitle { get; set; }

        public string ConfirmationText { get; set; }

        public bool AddOperationAuthorIdAsParam { get; set; }
    }
}
