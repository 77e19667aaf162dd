/*
 * Declares three exception types based on the menu error class, none with state of its own. Only
 * the first takes a message; the other two use the base's parameterless constructor.
 */
using System;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Exceptions
{
    public class ObvolinPatchHandleInUseForFixtureException : ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// The message goes to the base constructor unchanged.
        /// </summary>
        public ObvolinPatchHandleInUseForFixtureException(String message) 
            : base(message) { }
    }

    public class ObvolinPatchAddressRangeInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinPatchAddressRangeInUseException()
            : base() { }
    }

    public class ObvolinRePatchAddressInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinRePatchAddressInUseException()
            : base() { }
    }


}
