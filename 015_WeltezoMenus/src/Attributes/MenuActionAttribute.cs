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

        public MenuActionAttribute(string id, string description = null, bool global = false, MenuAPIVisibility visibility = default(MenuAPIVisibility),
            bool allowCaptions = false, bool repeat = false, bool canBeLastEvent = false)
            : this(id, description)
        {
            Global = global;
            Visibility = visibility;
            AllowCaptions = allowCaptions;
            Repeat = repeat;
            CanBeLastEvent = canBeLastEvent;
        }

        /// <summary>
        /// <paramref name="converter"/> is the delegate type the action is called through.
        /// </summary>
        public MenuActionAttribute(string id, Type converter, string description = null, bool global = false, MenuAPIVisibility visibility = default(MenuAPIVisibility),
            bool legacyOnAction = false)
            : this(id, description, global, visibility)
        {
            DelegateType = converter;
            LegacyOnAction = legacyOnAction;
        }

        public MenuActionAttribute(string id, bool global, MenuAPIVisibility visibility = default(MenuAPIVisibility))
            : this(id, null, global, visibility)
        { }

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

        /// <summary>
        /// The action may also be run from a caption.
        /// </summary>
        public bool AllowCaptions { get; private set; }

        /// <summary>
        /// The action repeats while its key is held.
        /// </summary>
        public bool Repeat { get; private set; }

        /// <summary>
        /// The action is run by the old on-action event.
        /// </summary>
        public bool LegacyOnAction { get; private set; }

        /// <summary>
        /// The action may end an event's list of actions.
        /// </summary>
        public bool CanBeLastEvent { get; private set; }
    }
}
