using System;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    /// <summary>
    /// This class provides the base-implementation for the attribute to link a property to a 
    /// menu option in the Handle Options editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class HandleOptionLinkAttribute : Attribute
    {
        /// <summary>
        /// The declared id of the property
        /// </summary>
        public string HandleOptionId = string.Empty;

        /// <summary>
        /// AllowMultiple lets one property link to several option ids. The id is stored exactly as
        /// given.
        /// </summary>
        public HandleOptionLinkAttribute(string optionId)
        {
            HandleOptionId = optionId;
        }
    }
}
