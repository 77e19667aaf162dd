using System.Linq;
using Weltezo.Menus.ActionScriptParser;

namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Extensions class for getting a nice vertion of debug info
    /// </summary>
    public static class ParseErrorHelper
    {
        /// <summary>
        /// Creates a debug string from a <see cref="ParseError"/>
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static string ToDebugString(this ParseError error)
        {
            // Uses a bare "\n" rather than Environment.NewLine, giving the message on one line and
            // the code and position fields on the next.
            return string.Format("{0}\nCode: {1} Line: {2} Col: {3} Pos: {4} Length: {5}", error.Message, error.Code, error.Line, error.Column, error.Position, error.Length);
        }
    }
}
