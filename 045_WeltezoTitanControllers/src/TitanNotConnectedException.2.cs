/*
 * Exception for when a Titan controller is used before Connect() has been called.
 */
using System;

namespace Weltezo.Titan.Controllers
{
    public class TitanNotConnectedException : ApplicationException
    {
        public TitanNotConnectedException(String controllerName)
            : base("The Titan " + controllerName + " controller is not connected. Please call Connect() to connect this controller.")
        {
        }
    }
}
