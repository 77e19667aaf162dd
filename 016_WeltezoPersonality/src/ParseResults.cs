using System.Collections.Generic;
using Weltezo.Personality.Validation;

namespace Weltezo.Personality
{
    /// <summary>
    /// Describes the errors which occurred during a personality load
    /// </summary>
    public class ParseResults : IEnumerable<ParseError>
    {
        private List<ParseError> errors = new List<ParseError>();

        /// <summary>
        /// Gets an enumerator for the operation errors
        /// </summary>
        /// <returns>An enumerator</returns>
        public IEnumerator<ParseError> GetEnumerator()
        {
            return errors.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator for the operation errors
        /// </summary>
        /// <returns>An enumerator</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return errors.GetEnumerator();
        }

        /// <summary>
        /// Logs a parsing error
        /// </summary>
        /// <param name="error">The error which occurred</param>
        public void Add(ParseError error)
        {
            // add stuff as we go along
            if (Data != null)
            {
                // The error's context fields are overwritten with the values current when it is
                // added, so Filename and the other names must be set before errors are logged.
                error.Filename = Data.Filename;
                error.FixtureName = Data.FixtureName;
                error.CompanyName = Data.CompanyName;
            }

            // The error is stored before any throw, so it is still in the list even when the add
            // aborts the parse.
            errors.Add(error);

            // abort the operation if set
            if (ThrowOnAdd)
            {
                // The thrown exception comes from the error's own ToException, so subclasses can
                // add extra data.
                throw error.ToException();
            }
        }

        /// <summary>
        /// The number of errors which occurred during a parse operation
        /// </summary>
        public int Count
        {
            get { return errors.Count; }
        }

        /// <summary>
        /// Causes parse operations to throw an exception as soon as an error
        /// is hit
        /// </summary>
        public bool ThrowOnAdd
        {
            get;
            set;
        }

        /// <summary>
        /// A reference to the backing ParseData information for reporting
        /// </summary>
        internal ParseData Data
        {
            get;
            set;
        }
    }
}
