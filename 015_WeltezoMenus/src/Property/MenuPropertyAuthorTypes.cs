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
        Undo = 6,

        // The other authors the controllers and screens name.
        Animation, Controller, Default, Device, DistributedSyncFromLoad, External, File, General, LocalProgrammer,
        MenuPropertyChanged, MenuSystem, NewHandle, Normal, Persistence, Processing, Programmer, RemoteAuthor, Script,
        StringUpdate, Synchronisation, TextInput, Titan, ViewModel, Workspace
    }
}
