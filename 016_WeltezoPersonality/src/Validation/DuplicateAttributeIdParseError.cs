namespace Weltezo.Personality.Validation
{
    /// <summary>
    /// Describes a parse error where two different attribute ID fields share the same value
    /// </summary>
    public class DuplicateAttributeIdParseError : ParseError
    {
        /// <summary>
        /// The original string value of the ID which was found to have duplicate entries
        /// </summary>
        public string OriginalString
        {
            get;
            set;
        }

        /// <summary>
        /// The unique version of the duplicate ID that was generated
        /// </summary>
        public string Unique
        {
            get;
            set;
        }

        /// <summary>
        /// The IDs which are duplicates of this ID
        /// </summary>
        public string Duplicates
        {
            get;
            set;
        }

        /// <summary>
        /// The base exception is built first, and the duplicate-ID details are added to the same
        /// Data dictionary.
        /// </summary>
        public override PersonalityException ToException()
        {
            PersonalityException exception = base.ToException();
            exception.Data[ "OriginalString" ] = OriginalString;
            exception.Data[ "Unique" ] = Unique;
            exception.Data[ "Duplicates" ] = Duplicates;
            return exception;
        }
    }
}
