namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Error handling helper - for easier error handling when dealing with parsing errors.
    /// </summary>
    public static class ParseErrorHelper
    {
        public static string ToDebugString(this ParseError error)
        {
            // Produces two lines: the message, then the code and the position details. A null
            // error throws when Message is read.
            return string.Format(
                "{0}\nCode: {1} Line: {2} Col: {3} Pos: {4} Length: {5}",
                error.Message, error.Code, error.Line, error.Column, error.Position, error.Length);
        }
    }
}
