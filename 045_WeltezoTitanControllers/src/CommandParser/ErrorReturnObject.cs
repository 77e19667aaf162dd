namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Return object error. Can hold error or value, but not both. 
    /// </summary>
    internal class ErrorReturnObject
    {
        /// <summary>
        /// Obvolin syntax error
        /// </summary>
        private readonly ObvolinCommandParseException error;
        /// <summary>
        /// The returned data, most likely an InterpretCommand.Command
        /// </summary>
        private readonly object data;

        /// <summary>
        /// Error return type. A null exception means no error.
        /// </summary>
        public ErrorReturnObject(ObvolinCommandParseException exception)
        {
            // With null, Error stays null, so IsError is false and Value is null as well. A null
            // literal picks this overload, because it is more specific than object. An exception
            // typed as object goes to the data constructor and is not treated as an error.
            if (exception == null)
            {
                return;
            }
            this.error = exception;
        }

        /// <summary>
        /// Generic return value. Should be appropriate for whatever the calling
        /// parser expects. For instance, a command parser should return InterpretCommand.Command
        /// </summary>
        /// <param name="value"></param>
        public ErrorReturnObject(object value)
        {
            this.data = value;
        }

        /// <summary>
        /// returns the obvolin syntax error as an exception
        /// </summary>
        public ObvolinCommandParseException Error
        {
            get
            {
                return error;
            }
        }

        /// <summary>
        /// Returns true if there is a parse error
        /// </summary>
        public bool IsError
        {
            get
            {
                // IsError depends only on Error. A null Value is not an error.
                return Error != null;
            }
        }

        /// <summary>
        /// Returns the retuned data
        /// </summary>
        public object Value
        {
            get
            {
                return data;
            }
        }
    }
}
