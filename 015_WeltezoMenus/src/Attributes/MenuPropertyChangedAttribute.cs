using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Registers a non-public method as a handler called when the property <see cref="PropertyId"/> changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class MenuPropertyChangedAttribute : Attribute
    {
        public MenuPropertyChangedAttribute(string propertyId, string description = null)
        {
            PropertyId = propertyId;
            Description = description;
        }

        public string PropertyId { get; private set; }

        /// <summary>
        /// Pushed as the action script context description while the handler runs.
        /// </summary>
        public string Description { get; private set; }

        public string ConfirmationText { get; set; }
    }
}
