/*
 * Defines the controllers' exception types, each of which carries no more than a message and an
 * optional inner exception. Most derive directly from ObvolinException and use four constructors:
 * empty, message, message with inner exception, and a protected one that rebuilds the exception
 * from serialized data. The remaining types derive from ObvolinMenuErrorBaseException, and several
 * of them offer fewer constructors. ObvolinCommandParseException alone adds behaviour: a stack
 * trace that can be replaced after the exception is created.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    #region ObvolinExpertPanelException
    
    /// <summary>
    /// Thrown by expert-panel code. Being an ObvolinException, it becomes a console log entry when
    /// recorded at Warning or Information severity. The protected constructor rebuilds it from
    /// serialized data.
    /// </summary>
    public class ObvolinExpertPanelException : ObvolinException
    {
        public ObvolinExpertPanelException()
        { }

        public ObvolinExpertPanelException(string message) :
            base(message)
        { }

        public ObvolinExpertPanelException(string message, Exception innerException) :
            base(message, innerException)
        { }

        /// <summary>
        /// Used when the exception is deserialized; the type adds no state of its own, so the base
        /// restores everything.
        /// </summary>
        protected ObvolinExpertPanelException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinPanelRestartException

    /// <summary>
    /// Thrown when a panel restart fails. It follows the same logging rule as the other
    /// ObvolinException types.
    /// </summary>
    public class ObvolinPanelRestartException : ObvolinException
    {
        public ObvolinPanelRestartException()
        { }

        public ObvolinPanelRestartException(string message) :
            base(message)
        { }

        public ObvolinPanelRestartException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinPanelRestartException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinLoadShowException
    
    /// <summary>
    /// Built the same way as the two exceptions above, deriving straight from ObvolinException with
    /// all four constructors; handlers can tell it apart from them only by its type.
    /// </summary>
    public class ObvolinLoadShowException : ObvolinException
    {
        public ObvolinLoadShowException()
        { }

        public ObvolinLoadShowException(string message) :
            base(message)
        { }

        public ObvolinLoadShowException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinLoadShowException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinSaveShowException

    /// <summary>
    /// Like ObvolinLoadShowException it adds nothing to ObvolinException, so a catch block
    /// distinguishes the two only by type.
    /// </summary>
    public class ObvolinSaveShowException : ObvolinException
    {
        public ObvolinSaveShowException()
        { }

        public ObvolinSaveShowException(string message) :
            base(message)
        { }

        public ObvolinSaveShowException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinSaveShowException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinAcwTitanComException

    /// <summary>
    /// Internal, so code outside this assembly can catch it only through a base type such as
    /// ObvolinException.
    /// </summary>
    internal class ObvolinAcwTitanComException : ObvolinException
    {
        public ObvolinAcwTitanComException()
        { }

        public ObvolinAcwTitanComException(string message) :
            base(message)
        { }

        public ObvolinAcwTitanComException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinAcwTitanComException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinComandException

    /// <summary>
    /// This is the base of ObvolinCommandParseException, so catching it also catches parse failures.
    /// </summary>
    internal class ObvolinComandException : ObvolinException
    {
        public ObvolinComandException()
        { }

        public ObvolinComandException(string message) :
            base(message)
        { }

        public ObvolinComandException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinComandException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinCommandParseException

    /// <summary>
    /// Adds a replaceable stack trace to the command exception; its four constructors only pass
    /// through to the base.
    /// </summary>
    internal class ObvolinCommandParseException : ObvolinComandException
    {
        public ObvolinCommandParseException()
        { }

        public ObvolinCommandParseException(string message) :
            base(message)
        { }

        public ObvolinCommandParseException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinCommandParseException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }

        /// <summary>
        /// Stays null until SetStackTrace is called, and the serialization constructor does not set
        /// it, so a rebuilt copy reports the base trace.
        /// </summary>
        private string trace;

        public override string StackTrace
        {
            get
            {
                // Null and empty both count as unset, so passing null or an empty string to
                // SetStackTrace brings back the runtime trace.
                if (string.IsNullOrEmpty(this.trace))
                {
                    return base.StackTrace;
                }
                else
                {
                    return this.trace;
                }
            }
        }

        /// <summary>
        /// Can be called before or after the exception is thrown; StackTrace returns the stored
        /// text exactly as given.
        /// </summary>
        public void SetStackTrace(string trace)
        {
            this.trace = trace;
        }


    }

    #endregion

    #region DrareRiaFixtureException

    /// <summary>
    /// Internal, derives straight from ObvolinException and adds no state.
    /// </summary>
    internal class DrareRiaFixtureException : ObvolinException
    {
        public DrareRiaFixtureException()
        { }

        public DrareRiaFixtureException(string message) :
            base(message)
        { }

        public DrareRiaFixtureException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected DrareRiaFixtureException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinTrackWorkspaceInUseException

    /// <summary>
    /// This derives from ObvolinMenuErrorBaseException rather than directly from ObvolinException.
    /// </summary>
    internal class ObvolinTrackWorkspaceInUseException : ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Internal; its four constructors pass straight through to ObvolinMenuErrorBaseException.
        /// </summary>
        public ObvolinTrackWorkspaceInUseException()
        { }

        public ObvolinTrackWorkspaceInUseException(string message) :
            base(message)
        { }

        public ObvolinTrackWorkspaceInUseException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinTrackWorkspaceInUseException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region ObvolinDmxUnassignLineException

    /// <summary>
    /// Has only a message constructor, so every instance is created with a message and none can
    /// wrap an inner exception.
    /// </summary>
    public class ObvolinDmxUnassignLineException : ObvolinMenuErrorBaseException
    {
        public ObvolinDmxUnassignLineException(string message) :
            base(message)
        { }
    }

    #endregion

    #region ObvolinCueHandleInUseException

    /// <summary>
    /// Offers only the empty constructor, so callers cannot attach a message or an inner exception.
    /// </summary>
    public class ObvolinCueHandleInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinCueHandleInUseException()
            : base()
        { }
    }

    #endregion

    #region ObvolinUnfoldCueHandleInUseException

    /// <summary>
    /// Like ObvolinCueHandleInUseException, it has only the empty constructor, so no message or
    /// inner exception can be supplied.
    /// </summary>
    public class ObvolinUnfoldCueHandleInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinUnfoldCueHandleInUseException()
            : base()
        { }
    }

    #endregion

    #region ObvolinMenuShowReportException

    /// <summary>
    /// Public and with all four constructors, so unlike the cue-handle exceptions it can carry a
    /// message and wrap an inner exception.
    /// </summary>
    public class ObvolinMenuShowReportException : ObvolinMenuErrorBaseException
    {
        public ObvolinMenuShowReportException()
            : base()
        { }

        public ObvolinMenuShowReportException(string message) :
            base(message)
        { }

        public ObvolinMenuShowReportException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected ObvolinMenuShowReportException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion

    #region EventLogReportException

    /// <summary>
    /// Has the same constructor set as ObvolinMenuShowReportException and also derives from
    /// ObvolinMenuErrorBaseException.
    /// </summary>
    public class EventLogReportException : ObvolinMenuErrorBaseException
    {
        public EventLogReportException()
            : base()
        { }

        public EventLogReportException(string message) :
            base(message)
        { }

        public EventLogReportException(string message, Exception innerException) :
            base(message, innerException)
        { }

        protected EventLogReportException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }

    #endregion
}
