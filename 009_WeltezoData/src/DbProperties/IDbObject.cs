using System.Collections.Generic;

namespace Weltezo.Data.DbProperties
{
    public interface IDbObject
    {
        /// <summary>
        /// Gets the name of the XML node.
        /// </summary>
        string XmlNodeName { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is bound.?
        /// </summary>
        /// <value><c>true</c> if this instance is bound; otherwise, <c>false</c>.</value>
        bool IsBound { get; set; }

        /// <summary>
        /// Gets or sets the table ID.
        /// </summary>
        string TableId { get; }

        /// <summary>
        /// return the object key - should implement this in inheritors that have specific keys.
        /// </summary>
        object GetKey();

        /// <summary>
        /// Return the keys for the object
        /// </summary>
        IEnumerable<IDbFieldSchema> GetKeyProperties();
    }
}
