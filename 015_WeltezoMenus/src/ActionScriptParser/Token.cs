using System;
using System.Collections.Generic;

namespace Weltezo.Menus.ActionScriptParser
{
    /// <summary>
    /// A piece of script text matched by the <see cref="Scanner"/>, or the source range of a parse node.
    /// </summary>
    [Serializable]
    public class Token
    {
        public Token()
            : this(0, 0)
        { }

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
        /// Whitespace skipped before this token.
        /// </summary>
        public List<Token> Skipped { get; set; }

        /// <summary>
        /// Widens this token's range to cover <paramref name="token"/>.
        /// </summary>
        public void UpdateRange(Token token)
        {
            if (token.StartPos < StartPos)
            {
                StartPos = token.StartPos;
            }
            if (token.EndPos > EndPos)
            {
                EndPos = token.EndPos;
            }
        }

        public override string ToString()
        {
            return Text == null ? Type.ToString() : Type + " '" + Text + "'";
        }
    }
}
