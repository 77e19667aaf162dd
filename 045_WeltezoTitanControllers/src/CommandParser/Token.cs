using System;

namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// A piece of the command line: its type, its text and where it stands in the line. A parse
    /// node's token spans everything parsed beneath the node (UpdateRange).
    /// </summary>
    [Serializable]
    public class Token
    {
        public Token()
            : this(0, 0)
        {
        }

        public Token(int start, int end)
        {
            Type = TokenType._UNDETERMINED_;
            StartPos = start;
            EndPos = end;
            Text = string.Empty;
        }

        public TokenType Type { get; set; }

        public int StartPos { get; set; }

        public int EndPos { get; set; }

        public string Text { get; set; }

        public int Length
        {
            get { return EndPos - StartPos; }
        }

        /// <summary>
        /// Widens this token to cover the given one too.
        /// </summary>
        public void UpdateRange(Token token)
        {
            StartPos = Math.Min(StartPos, token.StartPos);
            EndPos = Math.Max(EndPos, token.EndPos);
        }

        public override string ToString()
        {
            return Text ?? Type.ToString();
        }
    }
}
