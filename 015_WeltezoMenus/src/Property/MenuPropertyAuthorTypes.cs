using System;

namespace Weltezo.Menus.Property
{
    /// <summary>
    /// Enum of author types
    /// </summary>
    [Serializable]
    public enum MenuPropertyAuthorTypes
    {
        /// <summary>
        /// Anonymous
        /// </summary>
        Anonymous = 0,

        /// <summary>
        /// System
        /// </summary>
        System = 1,

        /// <summary>
        /// User
        /// </summary>
        User = 2,

        /// <summary>
        /// Owner
        /// </summary>
        Owner = 3,

        /// <summary>
        /// DistributedSystem
        /// </summary>
        DistributedSystem = 4,

        /// <summary>
        /// Database
        /// </summary>
        Database = 5,

        /// <summary>
        /// Used when performing undo operations.
        /// </summary>
        Undo = 6
    }
}
