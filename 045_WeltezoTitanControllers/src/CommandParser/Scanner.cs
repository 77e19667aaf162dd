using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Splits a command line into tokens for the parser. Keywords are their token names in any
    /// case (GROUP, PATTERN, FULL...); "@" alone is AT and "@A".."@E", "@L" the wheel aliases;
    /// the attribute masks also take their AcwRecordMask names (Intensity, Position...), which is
    /// what the command controller appends. Whitespace is skipped between tokens.
    /// </summary>
    public class Scanner
    {
        public string Input;

        public int StartPos;

        public int EndPos;

        /// <summary>
        /// The whitespace skipped since the last token that was not whitespace.
        /// </summary>
        public List<Token> Skipped = new List<Token>();

        private readonly Dictionary<TokenType, Regex> patterns = new Dictionary<TokenType, Regex>();

        private Token lookAheadToken;

        public Scanner()
        {
            Add(TokenType.WHITESPACE, @"\s+");
            Add(TokenType.EOF, @"$");
            Add(TokenType.DIGIT, @"[0-9]");
            Add(TokenType.DOT, @"\.");
            Add(TokenType.PLUS, @"\+");
            Add(TokenType.MINUS, @"-");
            Add(TokenType.SEMICOLON, @";");
            Add(TokenType.SLASH, @"/");
            Add(TokenType.AT, @"@");
            foreach (TokenType type in new[] { TokenType.ATA, TokenType.ATB, TokenType.ATC, TokenType.ATD, TokenType.ATE, TokenType.ATL })
            {
                Add(type, "@" + type.ToString().Substring(2) + @"\b");
            }

            Add(TokenType.I, @"(I|Intensity)\b");
            Add(TokenType.P, @"(P|Position)\b");
            Add(TokenType.C, @"(C|Colour)\b");
            Add(TokenType.G, @"(G|Gobo)\b");
            Add(TokenType.B, @"(B|Beam)\b");
            Add(TokenType.E, @"(E|Effect)\b");
            Add(TokenType.S, @"(S|Special)\b");
            Add(TokenType.THROUGH, @"(THROUGH|THRO|THRU)\b");
            foreach (TokenType type in new[]
            {
                TokenType.FULL, TokenType.OFF, TokenType.ALL, TokenType.REPLACE, TokenType.CHANNEL, TokenType.GROUP,
                TokenType.SELECTIF, TokenType.COPY, TokenType.MOVE, TokenType.PLAYBACK, TokenType.CUE, TokenType.TIME,
                TokenType.FIXTURE, TokenType.RECORD, TokenType.DELETE, TokenType.UPDATE, TokenType.RECORDUPDATE,
                TokenType.FX, TokenType.AND, TokenType.NOT, TokenType.IN, TokenType.PATTERN
            })
            {
                Add(type, type + @"\b");
            }
        }

        private void Add(TokenType type, string pattern)
        {
            patterns.Add(type, new Regex(@"\G(" + pattern + ")", RegexOptions.IgnoreCase | RegexOptions.Compiled));
        }

        /// <summary>
        /// Starts on a new line.
        /// </summary>
        public void Init(string input)
        {
            Input = input;
            StartPos = 0;
            EndPos = 0;
            lookAheadToken = null;
            Skipped = new List<Token>();
        }

        /// <summary>
        /// A token of the given (rule) type spanning the current position, for a parse node.
        /// </summary>
        public Token GetToken(TokenType type)
        {
            return new Token(StartPos, EndPos) { Type = type };
        }

        /// <summary>
        /// Takes the next token (see LookAhead) and moves past it.
        /// </summary>
        public Token Scan(params TokenType[] expectedTokens)
        {
            Token token = LookAhead(expectedTokens);
            lookAheadToken = null;
            StartPos = token.EndPos;
            EndPos = token.EndPos;
            return token;
        }

        /// <summary>
        /// The next token without moving past it: the longest match among the expected types
        /// (all types when none are given), the lower type on equal length. Whitespace before it
        /// is stepped over and kept in Skipped. Where nothing matches, the token has no type and
        /// holds the next character, so the parser can report it. The token found is kept until
        /// the next Scan, for look-aheads that expect its type.
        /// </summary>
        public Token LookAhead(params TokenType[] expectedTokens)
        {
            if (lookAheadToken != null && (expectedTokens.Length == 0 || System.Array.IndexOf(expectedTokens, lookAheadToken.Type) >= 0))
            {
                return lookAheadToken;
            }

            IEnumerable<TokenType> candidates = expectedTokens.Length == 0 ? (IEnumerable<TokenType>)patterns.Keys : expectedTokens;
            int position = StartPos;
            Token token;
            while (true)
            {
                token = new Token(position, position);
                int length = -1;
                foreach (TokenType type in candidates)
                {
                    Match match = patterns[type].Match(Input, position);
                    if (match.Success && (match.Length > length || (match.Length == length && type < token.Type)))
                    {
                        length = match.Length;
                        token.Type = type;
                    }
                }

                Match space = patterns[TokenType.WHITESPACE].Match(Input, position);
                if (space.Success && space.Length > 0 && space.Length >= length)
                {
                    Skipped.Add(new Token(position, position + space.Length) { Type = TokenType.WHITESPACE, Text = space.Value });
                    position += space.Length;
                    continue;
                }

                if (length >= 0)
                {
                    token.EndPos = position + length;
                    token.Text = Input.Substring(position, length);
                }
                else if (position < Input.Length)
                {
                    token.Type = TokenType._UNDETERMINED_;
                    token.Text = Input.Substring(position, 1);
                }

                break;
            }

            Skipped = new List<Token>();
            lookAheadToken = token;
            return token;
        }
    }
}
