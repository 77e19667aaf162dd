using System;

namespace Weltezo.Menus.ActionScriptParser
{
    /// <summary>
    /// A syntax error found by the <see cref="Parser"/>: its message, code and place in the script.
    /// </summary>
    [Serializable]
    public class ParseError
    {
        public ParseError(string message, int code, int line, int col, int pos, int length)
        {
            Message = message;
            Code = code;
            Line = line;
            Column = col;
            Position = pos;
            Length = length;
        }

        public string Message { get; private set; }

        public int Code { get; private set; }

        public int Line { get; private set; }

        public int Column { get; private set; }

        public int Position { get; private set; }

        public int Length { get; private set; }
    }
}
