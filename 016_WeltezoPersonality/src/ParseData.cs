using System;
using Weltezo.Personality.Validation;

namespace Weltezo.Personality
{
    /// <summary>
    /// Describes the current parsing state for a Personality load operation
    /// </summary>
    internal class ParseData
    {
        private ParseFlags flags = 0;

        public ParseData()
        {
            // The back-reference lets each added error pick up the current file, company and
            // fixture names.
            Errors = new ParseResults() { Data = this };
        }

        /// <summary>
        /// The parsing flags active for the current parsing operation
        /// </summary>
        public ParseFlags Flags
        {
            get
            {
                return flags;
            }

            set
            {
                // Strictness is copied into Errors only when the flags change. Assigning a new
                // ParseResults to Errors does not carry ThrowOnAdd or Data across.
                if (flags != value)
                {
                    flags = value;
                    // In strict mode the first error logged aborts the parse with an exception.
                    Errors.ThrowOnAdd = Strict;
                }
            }
        }

        /// <summary>
        /// The collection of errors which have occurred during the current parsing operation
        /// </summary>
        public ParseResults Errors
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the parsing is set to attempt to fix errors
        /// </summary>
        public bool FixErrors
        {
            get
            {
                return Flags.HasFlag(ParseFlags.FixErrors);
            }
        }

        /// <summary>
        /// Whether the parsing is set to throw exceptions whenever an error occurs
        /// </summary>
        public bool Strict
        {
            get
            {
                return Flags.HasFlag(ParseFlags.Strict);
            }
        }

        /// <summary>
        /// The current Fixture filename. This property is used to pass the value on to Parse Errors or generated exceptions.
        /// </summary>
        public string Filename
        {
            get;
            set;
        }

        /// <summary>
        /// The current Company name. This property is used to pass the value on to Parse Errors or generated exceptions.
        /// </summary>
        public string CompanyName
        {
            get;
            set;
        }

        /// <summary>
        /// The current Fixture name. This property is used to pass the value on to Parse Errors or generated exceptions.
        /// </summary>
        public string FixtureName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the version of the fixture that is currently loading.
        /// </summary>
        /// <value>The version.</value>
        public int Version { get; set; }
    }
}
