using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Weltezo.Personality.Validation
{
    /// <summary>
    /// Describes an error which occurred while parsing a Personality file.
    /// </summary>
    public class ParseError
    {
        /// <summary>
        /// Builds a new ParseError
        /// </summary>
        public ParseError()
        {
            // The stack is captured at construction time, not where the error is later added or
            // thrown.
            ParseStackTrace = Environment.StackTrace;
        }

        /// <summary>
        /// A text string describing the error
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// A severity value describing the type of error
        /// </summary>
        public TraceEventType Severity
        {
            get;
            set;
        }

        /// <summary>
        /// The StackTrace of where this error was generated
        /// </summary>
        public string ParseStackTrace
        {
            get;
            set;
        }

        /// <summary>
        /// A snippet of the Xml which caused the error to occur
        /// </summary>
        public string FaultedXml
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the error has been fixed automatically
        /// </summary>
		public bool IsFixed
		{
			get;
			set;
		}

        /// <summary>
        /// Whether the error is able to be fixed automatically
        /// </summary>
		public bool IsFixable
		{
			get;
			set;
		}

        /// <summary>
        /// The filename of the Personality file in which this error occurred
        /// </summary>
        public string Filename
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the Manufacturer whose Personality file this error occurred in
        /// </summary>
        public string CompanyName
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the Fixture whose Personality file this error occurred in
        /// </summary>
        public string FixtureName
        {
            get;
            set;
        }

        /// <summary>
        /// Converts the error to an exception which can be thrown
        /// </summary>
        /// <returns>The PersonalityException</returns>
        public virtual PersonalityException ToException()
        {
            // Every Data value is a string, and the boolean fields are turned into text, so the
            // exception's data can be serialized or logged the same way.
            return new PersonalityException
                (
                    Message
                )
            {
                 FileName = Filename,
                 CompanyName = CompanyName,
                 FixtureName = FixtureName,
                 Data =
                 {
                     [ "Type" ] = GetType().ToString(),
                     [ "ParseStackTrace" ] = ParseStackTrace,
                     [ "FaultedXml" ] = FaultedXml,
                     [ "IsFixed" ] = IsFixed.ToString(),
                     [ "IsFixable" ] = IsFixable.ToString()
                 }
            };
        }
    }
}
