/*
 * Exception that carries a Capture.Component.CCResult error code and a stack trace string in the
 * base Exception.Data dictionary rather than in fields, with properties that read them back by
 * key. The serialization constructor restores the exception through the base class.
 */
using System;
using System.Runtime.Serialization;
namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    [Serializable]
    public class CaptureComponentException : Exception
    {
        public CaptureComponentException()
        {
        }

        public CaptureComponentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public CaptureComponentException(Capture.Component.CCResult result, string stackTrace, string message)
            : base(message)
        {
            // ErrorCode reads this entry back by the same key, so the key strings here and in the
            // getters must stay in step.
            Data["ErrorCode"] = result;
            Data["StackTrace"] = stackTrace;
        }

        public Capture.Component.CCResult ErrorCode
        {
            // Falls back to the enum's default value when the key is absent or holds a value of
            // another type.
            get { return Data["ErrorCode"] is Capture.Component.CCResult code ? code : default(Capture.Component.CCResult); }
        }

        public Guid AtlaBaseTypeId
        {
            get
            {
                if (Data.Contains("AtlaBaseTypeId"))
                {
                    return (Guid)Data["AtlaBaseTypeId"];
                }

                // Guid.Empty stands for "no base type id set".
                return Guid.Empty;
            }

            set
            {
                Data["AtlaBaseTypeId"] = value;
            }
        }
    }
}
