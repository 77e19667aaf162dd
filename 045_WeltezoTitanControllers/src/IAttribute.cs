using System;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// An interface which defines the base requirements of an attribute.
    /// </summary>
    public interface IAttribute : IDisposable
    {
        /// <summary>
        /// Gets the attribute id.
        /// </summary>
        /// <value>
        /// The attribute id.
        /// </value>
        string AttributeId { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        AttributeBankNames Group { get; }

        /// <summary>
        /// Gets the selected function.
        /// </summary>
        /// <value>
        /// The selected function.
        /// </value>
        AttributeFunction SelectedFunction { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has negative range.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has negative range; otherwise, <c>false</c>.
        /// </value>
        bool HasNegativeRange { get; }

        /// <summary>
        /// Occurs when the value of the attribute changes.
        /// </summary>
        event EventHandler ValueChanged;
    }
}
