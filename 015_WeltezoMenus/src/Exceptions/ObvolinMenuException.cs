using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Menus
{
    /// <summary>
    /// An error raised by the menu system.
    /// </summary>
    public class ObvolinMenuException : ObvolinException
    {
        public ObvolinMenuException()
        { }

        public ObvolinMenuException(string message)
            : base(message)
        { }

        public ObvolinMenuException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected ObvolinMenuException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// A menu error that the menu stack hands to the menu error handler registered for its type.
    /// </summary>
    public class ObvolinMenuErrorBaseException : ObvolinMenuException
    {
        public ObvolinMenuErrorBaseException()
        { }

        public ObvolinMenuErrorBaseException(string message)
            : base(message)
        { }

        public ObvolinMenuErrorBaseException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected ObvolinMenuErrorBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// A menu error that the menu stack hands on with no message, for the handler to update its menu.
    /// </summary>
    public class ObvolinMenuErrorUpdateException : ObvolinMenuErrorBaseException
    {
    }

    /// <summary>
    /// A menu error that is reported to the user, whose handler takes the stack back up to its root menu.
    /// </summary>
    public class ObvolinMenuUpRootReportException : ObvolinMenuErrorReportException
    {
        public ObvolinMenuUpRootReportException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// A menu error that is reported to the user.
    /// </summary>
    public class ObvolinMenuErrorReportException : ObvolinMenuErrorBaseException
    {
        public ObvolinMenuErrorReportException(string message)
            : base(message)
        { }

        public ObvolinMenuErrorReportException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    /// <summary>
    /// A menu file that is not well formed or does not match the menu schema.
    /// </summary>
    public class ObvolinMenuSchemaException : ObvolinMenuException
    {
        public ObvolinMenuSchemaException(string menuFile, Exception innerException)
            : base(string.Format("{0}: {1}", menuFile, innerException.Message), innerException)
        {
            MenuFile = menuFile;
            // Both XML exception types carry the line of the fault.
            LineNumber = (innerException as XmlException)?.LineNumber ?? (innerException as XmlSchemaException)?.LineNumber ?? 0;
        }

        public string MenuFile { get; private set; }

        public int LineNumber { get; private set; }
    }

    /// <summary>
    /// An error raised while registering, compiling or running action scripts.
    /// </summary>
    public class ObvolinActionScriptException : ObvolinMenuException
    {
        public ObvolinActionScriptException(string message)
            : base(message)
        { }

        public ObvolinActionScriptException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    /// <summary>
    /// A script calls an action id that is not registered.
    /// </summary>
    public class ObvolinActionScriptNotFoundException : ObvolinActionScriptException
    {
        public ObvolinActionScriptNotFoundException(string actionId)
            : base(string.Format("A script with this id ({0}) does not exist! Did you forget to register the script or is the id incorrect?", actionId))
        {
        }

    }

    /// <summary>
    /// An error raised while registering, reading or setting menu properties.
    /// </summary>
    public class ObvolinPropertyException : ObvolinMenuException
    {
        public ObvolinPropertyException(string message)
            : base(message)
        { }

        public ObvolinPropertyException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public ObvolinPropertyException(string message, ActionParameter property)
            : base(message)
        {
            Property = property;
        }

        public ActionParameter Property { get; private set; }
    }
}
