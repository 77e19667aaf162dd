/*
 * Turns an input string into tokens by trying a table of regular expressions at the current
 * position. The constructor fills Patterns, the ordered Tokens list and the skip list, which holds
 * whitespace. Init loads the input and resets the positions and the cached token. LookAhead picks
 * the longest pattern match that starts at StartPos, passes over skip-list tokens on the way, and
 * caches its result. Scan takes that same token and consumes it by moving StartPos past it and
 * clearing the cache. Skipped tokens are collected and attached to the next real token.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Weltezo.Menus.ActionScriptParser
{
	/// <summary>
	/// Definition for the ActionScript Scanner (Lexer).
	/// </summary>
	public class Scanner
    {
        public string Input;

        /// <summary>
        /// Where the next match attempt begins; Scan advances it to the end of each consumed token.
        /// </summary>
        public int StartPos = 0;

        public int EndPos = 0;

        public int CurrentLine = 0;

        public int CurrentColumn = 0;

        public int CurrentPosition = 0;

        /// <summary>
        /// A list of tokens that have been skipped since the last regular token
        /// </summary>
        public List<Token> Skipped;

        /// <summary>
        /// LookAhead looks up every candidate type here, so each type in Tokens or in an expected
        /// set needs an entry, or the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        public Dictionary<TokenType, Regex> Patterns;

        /// <summary>
        /// Scan and Init clear this cache. While it is set, LookAhead returns it no matter which
        /// types are now expected.
        /// </summary>
        private Token LookAheadToken;

        private List<TokenType> Tokens;

        /// <summary>
        /// Types listed here are matched and then passed over; LookAhead never returns them as
        /// tokens.
        /// </summary>
        private List<TokenType> SkipList;

        public Scanner()
        {
            this.Patterns = new Dictionary<TokenType, Regex>();
            this.Tokens = new List<TokenType>();
            this.LookAheadToken = null;

            this.Skipped = new List<Token>();

            this.SkipList = new List<TokenType>();
            SkipList.Add(TokenType.WHITESPACE); // On the list of things to skip

            Regex re = null;

            // ^$ matches only when the remaining input is empty, which gives a zero-length EOF
            // token. The match loop accepts a length of zero because len starts at -1.
            re = new Regex(@"^$", RegexOptions.Compiled);
            Patterns.Add(TokenType.EOF, re);
            Tokens.Add(TokenType.EOF);

            re = new Regex(@"\bif\b", RegexOptions.Compiled);
            Patterns.Add(TokenType.IF, re);
            Tokens.Add(TokenType.IF);

            re = new Regex(@"\belse\b", RegexOptions.Compiled);
            Patterns.Add(TokenType.ELSE, re);
            Tokens.Add(TokenType.ELSE);

            re = new Regex(@"\busing\b", RegexOptions.Compiled);
            Patterns.Add(TokenType.USING, re);
            Tokens.Add(TokenType.USING);

            re = new Regex(@"-?[0-9]+", RegexOptions.Compiled);
            Patterns.Add(TokenType.INT, re);
            Tokens.Add(TokenType.INT);

            // For "12.5", INT also matches "12", but FLOAT matches all four characters, and the
            // longer match wins.
            re = new Regex(@"[-+]?[0-9]*\.?[0-9]+", RegexOptions.Compiled);
            Patterns.Add(TokenType.FLOAT, re);
            Tokens.Add(TokenType.FLOAT);

            // A double-quoted string with an optional leading @, where a doubled quote stays
            // inside the string, so "a""b" is one token.
            re = new Regex(@"@?\""(\""\""|[^\""])*\""", RegexOptions.Compiled);
            Patterns.Add(TokenType.STRING, re);
            Tokens.Add(TokenType.STRING);

            re = new Regex(@"'[^']*'", RegexOptions.Compiled);
            Patterns.Add(TokenType.CHARLIST, re);
            Tokens.Add(TokenType.CHARLIST);

            re = new Regex(@"(True)|(true)|(False)|(false)", RegexOptions.Compiled);
            Patterns.Add(TokenType.BOOL, re);
            Tokens.Add(TokenType.BOOL);

            re = new Regex(@"(?!if)[a-zA-Z\.]+", RegexOptions.Compiled);
            Patterns.Add(TokenType.ID, re);
            Tokens.Add(TokenType.ID);

            re = new Regex(@"\(", RegexOptions.Compiled);
            Patterns.Add(TokenType.OPENBRACKET, re);
            Tokens.Add(TokenType.OPENBRACKET);

            re = new Regex(@"\)", RegexOptions.Compiled);
            Patterns.Add(TokenType.CLOSEBRACKET, re);
            Tokens.Add(TokenType.CLOSEBRACKET);

            re = new Regex(@"\{", RegexOptions.Compiled);
            Patterns.Add(TokenType.OPENBRACE, re);
            Tokens.Add(TokenType.OPENBRACE);

            re = new Regex(@"\}", RegexOptions.Compiled);
            Patterns.Add(TokenType.CLOSEBRACE, re);
            Tokens.Add(TokenType.CLOSEBRACE);

            re = new Regex(@",", RegexOptions.Compiled);
            Patterns.Add(TokenType.COMMA, re);
            Tokens.Add(TokenType.COMMA);

            // This pattern has no word boundaries, so "nullx" matches NULL as "null". However, ID
            // matches all five characters and wins by length.
            re = new Regex(@"null", RegexOptions.Compiled);
            Patterns.Add(TokenType.NULL, re);
            Tokens.Add(TokenType.NULL);

            // A link ends at the first closing "/>" or "}" outside its quoted attribute values, so
            // two links on one line stay two tokens and a value may hold a brace.
            re = new Regex(@"(<propertyLink(?:'[^']*'|""[^""]*""|[^'""\n])+?/>)|({propertyLink(?:'[^']*'|""[^""]*""|[^'""\n])+?})", RegexOptions.Compiled);
            // Outside quotes a newline stops a link, so an unclosed link cannot run on into later
            // lines; a quoted value may still contain a newline.
            Patterns.Add(TokenType.PROPERTYLINK, re);
            Tokens.Add(TokenType.PROPERTYLINK);

            re = new Regex(@";", RegexOptions.Compiled);
            Patterns.Add(TokenType.SEMICOLON, re);
            Tokens.Add(TokenType.SEMICOLON);

            re = new Regex(@":", RegexOptions.Compiled);
            Patterns.Add(TokenType.COLON, re);
            Tokens.Add(TokenType.COLON);

            re = new Regex(@"\!", RegexOptions.Compiled);
            Patterns.Add(TokenType.NOT, re);
            Tokens.Add(TokenType.NOT);

            re = new Regex(@"(\+|-)", RegexOptions.Compiled);
            Patterns.Add(TokenType.PLUSMINUS, re);
            Tokens.Add(TokenType.PLUSMINUS);

            re = new Regex(@"\*|/", RegexOptions.Compiled);
            Patterns.Add(TokenType.MULTDIV, re);
            Tokens.Add(TokenType.MULTDIV);

            re = new Regex(@"(&&)|(\|\|\|\|)|(\|\|)", RegexOptions.Compiled);
            Patterns.Add(TokenType.BOOLEAN, re);
            Tokens.Add(TokenType.BOOLEAN);

            re = new Regex(@"(==)|(>=)|(<=)|(\!=)|(>)|(<)", RegexOptions.Compiled);
            Patterns.Add(TokenType.RELATIONAL, re);
            Tokens.Add(TokenType.RELATIONAL);

            re = new Regex(@"\s+", RegexOptions.Compiled);
            Patterns.Add(TokenType.WHITESPACE, re);
            Tokens.Add(TokenType.WHITESPACE);
        }

        /// <summary>
        /// Initialize this scanner by resetting internal pointers.
        /// </summary>
        /// <param name="input">Input string to parse.</param>
        public void Init(string input)
        {
            this.Input = input;
            this.StartPos = 0;
            this.EndPos = 0;
            CurrentLine = 0;
            CurrentColumn = 0;
            CurrentPosition = 0;
            this.LookAheadToken = null;
        }

        /// <summary>
        /// Builds a token that spans the current StartPos to EndPos with the given type; it
        /// consumes no input.
        /// </summary>
        public Token GetToken(TokenType type)
        {
            return new Token(this.StartPos, this.EndPos) { Type = type };
        }

        /// <summary>
        /// Scans the input for the next token type.
        /// </summary>
        /// <param name="expectedtokens">An array of expected token types.</param>
        /// <returns>The next Token.</returns>
        /// <remarks>Consumes tokens.</remarks>
        public Token Scan(params TokenType[] expectedtokens)
        {
            // Reuses the cached look-ahead when there is one, so a Scan right after LookAhead
            // returns that very token without matching again.
            Token token = LookAhead(expectedtokens);
            this.LookAheadToken = null;
            // consume
            this.StartPos = token.EndPos;
            // Both positions are moved to the token's end, so the next LookAhead builds its tokens
            // from there.
            this.EndPos = token.EndPos;

            return token;
        }

        /// <summary>
        /// Scans the input for the next token type, but does not consume the token, thus <i>look-ahead</i>.
        /// </summary>
        /// <param name="expectedtokens">An array of expected token types.</param>
        /// <returns>The next Token.</returns>
        /// <remarks>Does not consume tokens.</remarks>
        public Token LookAhead(params TokenType[] expectedtokens)
        {
            int i;

            int lookaheadpos = this.StartPos;

            Token token = null;

            // A cached token typed _UNDETERMINED_ or _NONE_ does not count as a result, so
            // matching runs again.
            if (this.LookAheadToken != null && this.LookAheadToken.Type != TokenType._UNDETERMINED_ && this.LookAheadToken.Type != TokenType._NONE_)
            {
                return this.LookAheadToken;
            }

            // if no token expected, all tokens are eligible, otherwise, its only the listed ones
            List<TokenType> workingtokens;

            if (expectedtokens.Length == 0)
            {
                workingtokens = this.Tokens;
            }
            else
            {
                // The skip types are added so that whitespace before an expected token can still
                // be matched and passed over.
                workingtokens = new List<TokenType>(expectedtokens);
                workingtokens.AddRange(this.SkipList);
            }

            do
            {
                int len = -1;
                TokenType index = (TokenType)int.MaxValue;
                // The patterns run against the remaining text, and a match counts only if it
                // starts at that text's first character.
                string input = this.Input.Substring(lookaheadpos);

                token = new Token(lookaheadpos, this.EndPos);

                for (i = 0; i < workingtokens.Count; i++)
                {
                    var matched = this.Patterns[workingtokens[i]].Match(input);
                    if (matched.Success && matched.Index == 0)
                    {
                        // The longest match wins. On equal length, the type with the smaller enum
                        // value wins: INT and FLOAT both take "-3", so whichever is declared first
                        // in TokenType is chosen.
                        if (matched.Length > len ||
                            (workingtokens[i] < index && matched.Length == len))
                        {
                            len = matched.Length;
                            index = workingtokens[i];
                        }
                    }
                }

                // If nothing matched, len stays -1 and the token keeps the type and text that
                // Token's constructor gave it.
                if (index >= 0 && len >= 0)
                {
                    token.EndPos = lookaheadpos + len;
                    token.Text = this.Input.Substring(token.StartPos, len);
                    token.Type = index;
                    
                }
                else if (token.StartPos < token.EndPos - 1)
                {
                    //Expected a token, but couldn't match anything with that token's pattern.
                    token.Text = this.Input.Substring(token.StartPos, 1);
                }

                // A skipped token moves the look-ahead position past itself and joins Skipped, and
                // the loop then tries again. The first token that is not skipped takes the
                // collected list, and a fresh list starts, so each run of skipped tokens is
                // attached to exactly one following token.
                if (SkipList.Contains(token.Type))
                {
                    lookaheadpos = token.EndPos;
                    Skipped.Add(token);
                }
                else
                {
                    token.Skipped = Skipped;
                    Skipped = new List<Token>();
                }

            } while (SkipList.Contains(token.Type));

            // Caches the token so that a following Scan or LookAhead returns it without matching
            // again. StartPos is left unchanged, so nothing has been consumed yet.
            LookAheadToken = token;

            return token;
        }
	}
}
