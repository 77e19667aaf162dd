/*
 * Turns one command string into a ParseTree by recursive descent, with one private method per
 * grammar rule named in its summary. Parse initialises the shared scanner and tree, and then
 * ParseStart descends from Start to single tokens. Every rule method has the same shape. It
 * attaches a node tagged with its nonterminal type to its parent and peeks with LookAhead to pick
 * an alternative. It then takes the required tokens with Scan, adds each one as a child, widens
 * its own range, and finally widens the parent's range. Mismatches never throw: they append a
 * ParseError to the shared tree, and the partial tree is still returned.
 */
using Weltezo.Titan.Controllers.CommandParser;

namespace Weltezo.Titan.Controllers.CommandParser
{
	using System;

    /// <summary>
    /// Recursive Descent Parser.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// The token source shared by every rule method. Parse re-initialises it for each input,
        /// and its read position is the only thing that carries progress from one recursive call to
        /// the next within a parse.
        /// </summary>
        private Scanner scanner;
        /// <summary>
        /// The tree being built by the current call. Rule methods report errors through this field
        /// rather than through a parameter. Both fields hold per-call state, so one Parser instance
        /// can only carry out one parse at a time.
        /// </summary>
        private ParseTree tree;

        /// <summary>
        /// Only stores the scanner. No input is set and nothing is validated until Parse calls
        /// Init, so a scanner passed here sits idle until then.
        /// </summary>
        public Parser(Scanner scanner)
        {
            this.scanner = scanner;
        }

        /// <summary>
        /// This entry point always builds a fresh ParseTree. Nodes and errors from an earlier call
        /// on the same Parser therefore never appear in the result.
        /// </summary>
        public ParseTree Parse(string input)
        {
            tree = new ParseTree();
            // Delegates to the two-argument overload, which assigns this same new tree to the
            // field again, so both entry points reach ParseStart in the same state.
            return Parse(input, tree);
        }

        /// <summary>
        /// Parses into a tree supplied by the caller. The Start node is appended after any nodes
        /// already in it. Nothing here clears Errors, so earlier entries in a reused tree stay in
        /// place beside the new ones.
        /// </summary>
        public ParseTree Parse(string input, ParseTree tree)
        {
            // Init has to come first because every LookAhead and Scan below reads through this
            // scanner. Without it the rule methods would see whatever input the scanner held
            // before.
            scanner.Init(input);
            // Set before descent because the rule methods add their errors to this.tree, not to
            // the tree parameter. If the two were different objects, the errors would be lost from
            // the returned tree.
            this.tree = tree;
            // The tree itself is the root parent. ParseStart hangs the Start node under it and
            // widens the tree's own token range, but only when the EOF check at the end of
            // ParseStart passes.
            this.ParseStart(tree);
            // Copied after the descent, so Skipped reflects everything the scanner collected while
            // reading this whole input. Copying it earlier would miss what the later rule methods
            // read.
            tree.Skipped = scanner.Skipped;
            return tree;
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Number&gt; ::= digit
        ///                  | &lt;Number&gt; digit
        /// </summary>
        private void ParseNumber(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // The Number node is attached before any token is read. A Number whose first token is
            // wrong still leaves its node, with the offending token as a child, in the tree.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Number), "Number");
            // Attaching each node to its parent before parsing its children keeps the children of
            // every node in the same order as the tokens in the input.
            parent.Nodes.Add(result);

            // Loop until token type received is not in lookahead set
            // lookahead: digit
            do
            {
                // The do-while takes one DIGIT with no lookahead guard, so a Number always needs
                // at least one. If another token stands there, it is scanned anyway and reported.
                token = scanner.Scan(TokenType.DIGIT);
                // The scanned token becomes a child even when its type is wrong. The tree then
                // shows what was actually found at the failing position, next to the error.
                node = result.CreateNode(token, token.ToString());
                // Widens the Number node to cover this token. After DIGIT DIGIT DIGIT, the node's
                // range runs from the start of the first digit token to the end of the third.
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.DIGIT)
                {
                    // Code 0x1001 is used throughout for a Scan that returned a type other than
                    // the one required. The found text has its newlines stripped so the message
                    // stays on one line, and the token's start position is passed twice, followed
                    // by its length.
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DIGIT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    // This early return skips the parent range update at the end of the method.
                    // The parent's range does not grow to cover the failed Number, although the
                    // node remains attached.
                    return;
                }

                // LookAhead Rule: loop
                token = scanner.LookAhead(TokenType.DIGIT);
            }
            while (token.Type == TokenType.DIGIT);

            // Copies the finished Number's range up one level. Every rule method ends this way, so
            // ranges widen from the leaves towards the root as the recursion unwinds.
            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Float&gt; ::= digit {digit}
        ///                 | digit {digit} dot digit {digit}
        ///                 | dot digit {digit}
        /// </summary>
        private void ParseFloat(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Float has three token shapes, chosen by the first token. DIGIT DIGIT DOT DIGIT takes
            // the digit branch: two digits, then DOT, then one digit. DOT DIGIT takes the
            // leading-dot branch. DIGIT alone is also a complete Float.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Float), "Float");
            parent.Nodes.Add(result);

            // Only DIGIT or DOT can start a Float. Any other token goes to the default branch,
            // which records an error and still widens the parent's range after the switch.
            token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
            switch ( token.Type )
            {
                case TokenType.DIGIT:
                    // Loop until token type received is not in lookahead set
                    // lookahead: digit
                    do
                    {
                        // The integer part takes one DIGIT and then keeps going while the
                        // lookahead returns DIGIT. This is the same loop as in ParseNumber,
                        // inlined here.
                        token = scanner.Scan(TokenType.DIGIT);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.DIGIT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DIGIT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        // LookAhead Rule: loop
                        token = scanner.LookAhead(TokenType.DIGIT);
                    }
                    while (token.Type == TokenType.DIGIT);

                    // The fractional part is optional and is taken only when a DOT comes straight
                    // after the integer digits. Without one, the Float ends after its integer
                    // part.
                    token = scanner.LookAhead(TokenType.DOT);
                    if (token.Type == TokenType.DOT)
                    {
                        // Consumes the DOT that the lookahead just found. Once taken, it commits
                        // the Float to having a fractional part.
                        token = scanner.Scan(TokenType.DOT);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.DOT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        // Loop until token type received is not in lookahead set
                        // lookahead: digit
                        do
                        {
                            // After a DOT at least one DIGIT is required. DIGIT DOT followed by
                            // anything else records 0x1001 at that next token and returns, and the
                            // partial Float stays in the tree.
                            token = scanner.Scan(TokenType.DIGIT);
                            node = result.CreateNode(token, token.ToString());
                            result.Token.UpdateRange(token);
                            result.Nodes.Add(node);

                            if (token.Type != TokenType.DIGIT)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DIGIT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                return;
                            }

                            // LookAhead Rule: loop
                            token = scanner.LookAhead(TokenType.DIGIT);
                        }
                        while (token.Type == TokenType.DIGIT);
                    }

                    break; 
                // Leading-dot form such as DOT DIGIT DIGIT. The DOT is scanned first, and the loop
                // below requires at least one digit after it.
                case TokenType.DOT:
                    token = scanner.Scan(TokenType.DOT);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.DOT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    // Loop until token type received is not in lookahead set
                    // lookahead: digit
                    do
                    {
                        // A lone DOT with no digit after it fails on this first Scan with 0x1001
                        // and returns before the parent range update.
                        token = scanner.Scan(TokenType.DIGIT);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.DIGIT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DIGIT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        // LookAhead Rule: loop
                        token = scanner.LookAhead(TokenType.DIGIT);
                    }
                    while (token.Type == TokenType.DIGIT);

                    break;
                default:
                    // Code 0x0002 is used throughout when no alternative's first token matched.
                    // Unlike the 0x1001 paths, this branch does not return, so the range update
                    // after the switch still runs and the caller carries on.
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;DotSeperatedInts&gt; ::= digit {digit}
        ///                            | digit {digit} dot digit {digit}
        /// </summary>
        private void ParseDotSeperatedInts(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Takes the same tokens as the first two Float shapes but has no leading-dot form. It
            // must start with a DIGIT, so input that begins with DOT fails on the first Scan with
            // 0x1001.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.DotSeperatedInts), "DotSeperatedInts");
            parent.Nodes.Add(result);

            // Loop until token type received is not in lookahead set
            // lookahead: digit
            do
            {
                // The first DIGIT is scanned without a lookahead check. A caller has to make sure
                // a digit is there, or accept the 0x1001 error at whatever token is found.
                token = scanner.Scan(TokenType.DIGIT);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.DIGIT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DIGIT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                // LookAhead Rule: loop
                token = scanner.LookAhead(TokenType.DIGIT);
            }
            while (token.Type == TokenType.DIGIT);

            // The dotted part is optional. DIGIT alone completes the rule, while DIGIT DOT DIGIT
            // takes the DOT and then requires at least one more digit.
            token = scanner.LookAhead(TokenType.DOT);
            if (token.Type == TokenType.DOT)
            {
                token = scanner.Scan(TokenType.DOT);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.DOT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                // Loop until token type received is not in lookahead set
                // lookahead: digit
                do
                {
                    // After the DOT a DIGIT is mandatory. DIGIT DOT followed by a non-digit
                    // records 0x1001 here and returns before the parent range update.
                    token = scanner.Scan(TokenType.DIGIT);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.DIGIT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DIGIT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    // LookAhead Rule: loop
                    token = scanner.LookAhead(TokenType.DIGIT);
                }
                while (token.Type == TokenType.DIGIT);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;PlusMinus&gt; ::= plus
        ///                     | minus
        /// </summary>
        private void ParsePlusMinus(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // ParseSetLevel, its only caller here, checks for PLUS or MINUS first, so on that path
            // one of the two cases always applies and the default branch is not reached.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.PlusMinus), "PlusMinus");
            parent.Nodes.Add(result);

            // Both signs are peeked in a single call, and the returned type decides which single
            // token is consumed. The node never has more than one child.
            token = scanner.LookAhead(TokenType.PLUS, TokenType.MINUS);
            switch ( token.Type )
            {
                case TokenType.PLUS:
                    // The plus alternative takes one PLUS token. AT PLUS DIGIT in ParseSetLevel
                    // therefore gives a PlusMinus node whose only child is PLUS.
                    token = scanner.Scan(TokenType.PLUS);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.PLUS)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.PLUS, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.MINUS:
                    // The minus alternative takes one MINUS token the same way, so the tree
                    // records which sign was chosen through the child token's type.
                    token = scanner.Scan(TokenType.MINUS);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.MINUS)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.MINUS, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Ipcgbes&gt; ::= i
        ///                   | p
        ///                   | c
        ///                   | g
        ///                   | b
        ///                   | e
        ///                   | s
        ///                   | fx
        /// </summary>
        private void ParseIpcgbes(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // A single-token rule: one of eight keyword types (I, P, C, G, B, E, S or FX) becomes
            // the node's only child. ParseTimeParams routes here when one of them comes first.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Ipcgbes), "Ipcgbes");
            parent.Nodes.Add(result);

            // One lookahead covers all eight alternatives, and the switch picks the Scan for
            // whichever type comes back. Any other type falls to the default branch.
            token = scanner.LookAhead(TokenType.I, TokenType.P, TokenType.C, TokenType.G, TokenType.B, TokenType.E, TokenType.S, TokenType.FX);
            switch ( token.Type )
            {
                case TokenType.I:
                    token = scanner.Scan(TokenType.I);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    // The check after each Scan records 0x1001 and returns, skipping the parent
                    // range update, if the scanned type differs from the one the lookahead
                    // promised.
                    if (token.Type != TokenType.I)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.I, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.P:
                    token = scanner.Scan(TokenType.P);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.P)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.P, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.C:
                    token = scanner.Scan(TokenType.C);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.C)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.C, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.G:
                    token = scanner.Scan(TokenType.G);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.G)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.G, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.B:
                    token = scanner.Scan(TokenType.B);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.B)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.B, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.E:
                    token = scanner.Scan(TokenType.E);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.E)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.E, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.S:
                    token = scanner.Scan(TokenType.S);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.S)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.S, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.FX:
                    // FX is the only alternative here spelled with two letters; it is handled
                    // exactly like the single-letter ones.
                    token = scanner.Scan(TokenType.FX);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.FX)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.FX, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;WheelAts&gt; ::= AtA
        ///                    | AtB
        ///                    | AtC
        /// </summary>
        private void ParseWheelAts(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Same single-token shape as ParseIpcgbes, but for the three types ATA, ATB and ATC.
            // ParseTimeParams routes here on any of them and then expects TimeValues.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.WheelAts), "WheelAts");
            parent.Nodes.Add(result);

            // The lookahead is limited to the three types this rule accepts. Any other token gets
            // 0x0002 in the default branch.
            token = scanner.LookAhead(TokenType.ATA, TokenType.ATB, TokenType.ATC);
            switch ( token.Type )
            {
                case TokenType.ATA:
                    token = scanner.Scan(TokenType.ATA);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.ATA)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.ATA, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.ATB:
                    token = scanner.Scan(TokenType.ATB);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.ATB)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.ATB, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.ATC:
                    token = scanner.Scan(TokenType.ATC);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.ATC)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.ATC, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Slash&gt; ::= at
        /// </summary>
        private void ParseSlash(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Wraps a single AT token in a node named Slash. ParseTimeValues and
            // ParseCueTimeValues use it as the separator between two ranges, so the same AT type
            // that starts a SetLevel is a separator here.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Slash), "Slash");
            parent.Nodes.Add(result);

            // Scanned unconditionally. Both time-value rules peek for AT, or dispatch on it,
            // before calling, so the 0x1001 path is for callers that skip that check.
            token = scanner.Scan(TokenType.AT);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.AT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Group&gt; ::= group &lt;Number&gt;
        /// </summary>
        private void ParseGroup(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Group is the GROUP keyword followed by a required Number. GROUP DIGIT DIGIT gives a
            // Group node with two children: the keyword, and a Number that holds the two digits.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Group), "Group");
            parent.Nodes.Add(result);

            // Scanned without a guard. ParseGroupSet is the only caller, and it is reached only
            // after ParseChannelOrGroupSet has seen GROUP.
            token = scanner.Scan(TokenType.GROUP);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.GROUP)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.GROUP, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                // Returning here skips the Number entirely, so a Group whose keyword failed has a
                // single child.
                return;
            }

            // There is no lookahead before the Number. GROUP followed by a non-digit records
            // 0x1001 inside ParseNumber, not here.
            ParseNumber(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CurrentSelection&gt; ::= through dot &lt;Number&gt;
        ///                            | dot
        ///                            | dot through dot &lt;Number&gt;
        ///                            | dot &lt;Number&gt;
        ///                            | dot &lt;Number&gt; through
        ///                            | dot &lt;Number&gt; through &lt;Number&gt;
        ///                            | dot &lt;Number&gt; through dot &lt;Number&gt;
        /// </summary>
        private void ParseCurrentSelection(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Handles selections that start with DOT or THROUGH rather than a number. The first
            // token picks between the two top-level branches. Inside the DOT branch a second peek
            // chooses between THROUGH DOT Number, a Number with an optional range tail, or
            // nothing, which is the bare DOT form.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CurrentSelection), "CurrentSelection");
            parent.Nodes.Add(result);

            // Only THROUGH and DOT are peeked, matching the two tokens ParseChannelSet sends here.
            token = scanner.LookAhead(TokenType.THROUGH, TokenType.DOT);
            switch ( token.Type )
            {
                case TokenType.DOT:
                    // The leading DOT is consumed before anything else is decided. A lone DOT
                    // followed by, for example, AT ends the rule with that one child.
                    token = scanner.Scan(TokenType.DOT);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.DOT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    // Both continuations after the DOT are optional. If neither THROUGH nor DIGIT
                    // follows, the DOT branch finishes successfully with just the DOT.
                    token = scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
                    if (token.Type == TokenType.THROUGH || token.Type == TokenType.DIGIT)
                    {
                        token = scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
                        switch ( token.Type )
                        {
                            case TokenType.THROUGH:
                                // DOT THROUGH DOT Number. Once THROUGH is taken, the second DOT
                                // and the Number are both mandatory, and each is scanned without a
                                // lookahead guard.
                                token = scanner.Scan(TokenType.THROUGH);
                                node = result.CreateNode(token, token.ToString());
                                result.Token.UpdateRange(token);
                                result.Nodes.Add(node);

                                if (token.Type != TokenType.THROUGH)
                                {
                                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                    return;
                                }

                                // DOT THROUGH DIGIT fails here with 0x1001, because the range end
                                // in this form has to be written with its own DOT before the
                                // Number.
                                token = scanner.Scan(TokenType.DOT);
                                node = result.CreateNode(token, token.ToString());
                                result.Token.UpdateRange(token);
                                result.Nodes.Add(node);

                                if (token.Type != TokenType.DOT)
                                {
                                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                    return;
                                }

                                ParseNumber(result);

                                break; 
                            case TokenType.DIGIT:
                                // DOT Number form, for example DOT DIGIT DIGIT. The Number comes
                                // first, and then a THROUGH may open a range.
                                ParseNumber(result);

                                // Without THROUGH the rule ends as DOT Number. With it the end of
                                // the range is optional, so DOT DIGIT THROUGH alone is a complete,
                                // open-ended selection.
                                token = scanner.LookAhead(TokenType.THROUGH);
                                if (token.Type == TokenType.THROUGH)
                                {
                                    token = scanner.Scan(TokenType.THROUGH);
                                    node = result.CreateNode(token, token.ToString());
                                    result.Token.UpdateRange(token);
                                    result.Nodes.Add(node);

                                    if (token.Type != TokenType.THROUGH)
                                    {
                                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                        return;
                                    }

                                    // The range end is a plain Number or DOT Number. DOT DIGIT
                                    // THROUGH DIGIT and DOT DIGIT THROUGH DOT DIGIT both finish
                                    // here with five children.
                                    token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
                                    if (token.Type == TokenType.DIGIT || token.Type == TokenType.DOT)
                                    {
                                        token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
                                        switch ( token.Type )
                                        {
                                            case TokenType.DIGIT:
                                                ParseNumber(result);

                                                break; 
                                            case TokenType.DOT:
                                                // A DOT in the end position must be followed by a
                                                // Number. DOT DIGIT THROUGH DOT with no digit after
                                                // it records 0x1001 inside ParseNumber.
                                                token = scanner.Scan(TokenType.DOT);
                                                node = result.CreateNode(token, token.ToString());
                                                result.Token.UpdateRange(token);
                                                result.Nodes.Add(node);

                                                if (token.Type != TokenType.DOT)
                                                {
                                                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                                    return;
                                                }

                                                ParseNumber(result);

                                                break;
                                            default:
                                                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                                                break;
                                        }
                                    }
                                }

                                break;
                            default:
                                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                                break;
                        }
                    }

                    break; 
                case TokenType.THROUGH:
                    // THROUGH-first form: THROUGH DOT Number, with every token mandatory. THROUGH
                    // DIGIT fails on the DOT Scan below with 0x1001 and returns.
                    token = scanner.Scan(TokenType.THROUGH);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.THROUGH)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    token = scanner.Scan(TokenType.DOT);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.DOT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    // The closing Number is also unguarded, so THROUGH DOT followed by a non-digit
                    // reports the error from inside ParseNumber.
                    ParseNumber(result);

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;FixtureSelection&gt; ::= &lt;Number&gt;
        ///                           | &lt;Number&gt; dot
        ///                           | &lt;Number&gt; dot &lt;Number&gt;
        ///                           | &lt;Number&gt; dot &lt;Number&gt; through [&lt;Number&gt; [dot [&lt;Number&gt;]] | dot &lt;Number&gt;]
        ///                           | &lt;Number&gt; dot through [&lt;Number&gt; [dot &lt;Number&gt;]]
        ///                           | &lt;Number&gt; through [&lt;Number&gt; [dot [&lt;Number&gt;]] | dot &lt;Number&gt;]
        /// </summary>
        private void ParseFixtureSelection(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Parses selections that start with a Number. Tracing DIGIT DOT DIGIT THROUGH DIGIT
            // DOT DIGIT gives seven children under one FixtureSelection node: Number, DOT, Number,
            // THROUGH, Number, DOT, Number. The nesting below follows the grammar comment branch
            // by branch, and each optional step is guarded by a lookahead for exactly the token
            // that starts it.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.FixtureSelection), "FixtureSelection");
            parent.Nodes.Add(result);

            // The leading Number is required. ParseChannelSet routes here only on DIGIT, so on
            // that path the first Scan inside ParseNumber finds one.
            ParseNumber(result);

            // Nothing after the Number is required, so a lone Number is a complete selection and
            // control returns after the range update.
            token = scanner.LookAhead(TokenType.THROUGH, TokenType.DOT);
            if (token.Type == TokenType.THROUGH || token.Type == TokenType.DOT)
            {
                token = scanner.LookAhead(TokenType.THROUGH, TokenType.DOT);
                switch ( token.Type )
                {
                    case TokenType.DOT:
                        // Number DOT form. The DOT may stand alone, so Number DOT followed by AT
                        // ends the rule with two children.
                        token = scanner.Scan(TokenType.DOT);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.DOT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        // After Number DOT, either a second Number or a THROUGH may follow. The
                        // two start with different tokens, so one peek decides.
                        token = scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
                        if (token.Type == TokenType.THROUGH || token.Type == TokenType.DIGIT)
                        {
                            token = scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
                            switch ( token.Type )
                            {
                                case TokenType.DIGIT:
                                    // Number DOT Number. The second Number is taken, and then a
                                    // THROUGH may open a range whose end is optional.
                                    ParseNumber(result);

                                    token = scanner.LookAhead(TokenType.THROUGH);
                                    if (token.Type == TokenType.THROUGH)
                                    {
                                        token = scanner.Scan(TokenType.THROUGH);
                                        node = result.CreateNode(token, token.ToString());
                                        result.Token.UpdateRange(token);
                                        result.Nodes.Add(node);

                                        if (token.Type != TokenType.THROUGH)
                                        {
                                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                            return;
                                        }

                                        // After THROUGH the end is optional. If present, it is a
                                        // Number with an optional DOT and an optional Number, or
                                        // it is DOT Number.
                                        token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
                                        if (token.Type == TokenType.DIGIT || token.Type == TokenType.DOT)
                                        {
                                            token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
                                            switch ( token.Type )
                                            {
                                                case TokenType.DIGIT:
                                                    ParseNumber(result);

                                                    // Number DOT Number THROUGH Number DOT with no digit
                                                    // after it is accepted, because the final Number is
                                                    // parsed only when the lookahead sees DIGIT.
                                                    token = scanner.LookAhead(TokenType.DOT);
                                                    if (token.Type == TokenType.DOT)
                                                    {
                                                        token = scanner.Scan(TokenType.DOT);
                                                        node = result.CreateNode(token, token.ToString());
                                                        result.Token.UpdateRange(token);
                                                        result.Nodes.Add(node);

                                                        if (token.Type != TokenType.DOT)
                                                        {
                                                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                                            return;
                                                        }

                                                        token = scanner.LookAhead(TokenType.DIGIT);
                                                        if (token.Type == TokenType.DIGIT)
                                                        {
                                                            ParseNumber(result);
                                                        }
                                                    }

                                                    break; 
                                                case TokenType.DOT:
                                                    // A DOT that opens the range end must be followed by
                                                    // a Number. A DOT after a range-end Number, by
                                                    // contrast, may stand alone (see the DIGIT case
                                                    // above).
                                                    token = scanner.Scan(TokenType.DOT);
                                                    node = result.CreateNode(token, token.ToString());
                                                    result.Token.UpdateRange(token);
                                                    result.Nodes.Add(node);

                                                    if (token.Type != TokenType.DOT)
                                                    {
                                                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                                        return;
                                                    }

                                                    ParseNumber(result);

                                                    break;
                                                default:
                                                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                                                    break;
                                            }
                                        }
                                    }

                                    break;
                                case TokenType.THROUGH:
                                    // Number DOT THROUGH: the range opens straight after the dot.
                                    // Its end is an optional Number, optionally followed by DOT
                                    // Number.
                                    token = scanner.Scan(TokenType.THROUGH);
                                    node = result.CreateNode(token, token.ToString());
                                    result.Token.UpdateRange(token);
                                    result.Nodes.Add(node);

                                    if (token.Type != TokenType.THROUGH)
                                    {
                                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                        return;
                                    }

                                    token = scanner.LookAhead(TokenType.DIGIT);
                                    if (token.Type == TokenType.DIGIT)
                                    {
                                        ParseNumber(result);

                                        // In this branch a DOT after the end Number must be
                                        // followed by a Number, because ParseNumber runs unguarded
                                        // below. Number DOT THROUGH Number DOT alone records
                                        // 0x1001.
                                        token = scanner.LookAhead(TokenType.DOT);
                                        if (token.Type == TokenType.DOT)
                                        {
                                            token = scanner.Scan(TokenType.DOT);
                                            node = result.CreateNode(token, token.ToString());
                                            result.Token.UpdateRange(token);
                                            result.Nodes.Add(node);

                                            if (token.Type != TokenType.DOT)
                                            {
                                                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                                return;
                                            }

                                            ParseNumber(result);
                                        }
                                    }

                                    break;
                                default:
                                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                                    break;
                            }
                        }

                        break;
                    case TokenType.THROUGH:
                        // Number THROUGH form. Its optional end accepts the same shapes as after
                        // Number DOT Number THROUGH: Number, then an optional DOT and optional
                        // Number, or DOT Number.
                        token = scanner.Scan(TokenType.THROUGH);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.THROUGH)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
                        if (token.Type == TokenType.DIGIT || token.Type == TokenType.DOT)
                        {
                            token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
                            switch ( token.Type )
                            {
                                case TokenType.DIGIT:
                                    ParseNumber(result);

                                    // After the end Number a single DOT may close the selection,
                                    // or it may be followed by one more Number.
                                    token = scanner.LookAhead(TokenType.DOT);
                                    if (token.Type == TokenType.DOT)
                                    {
                                        token = scanner.Scan(TokenType.DOT);
                                        node = result.CreateNode(token, token.ToString());
                                        result.Token.UpdateRange(token);
                                        result.Nodes.Add(node);

                                        if (token.Type != TokenType.DOT)
                                        {
                                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                            return;
                                        }

                                        token = scanner.LookAhead(TokenType.DIGIT);
                                        if (token.Type == TokenType.DIGIT)
                                        {
                                            ParseNumber(result);
                                        }
                                    }

                                    break; 
                                case TokenType.DOT:
                                    // A range end written as DOT Number requires the Number.
                                    // Number THROUGH DOT followed by a non-digit records 0x1001 in
                                    // ParseNumber.
                                    token = scanner.Scan(TokenType.DOT);
                                    node = result.CreateNode(token, token.ToString());
                                    result.Token.UpdateRange(token);
                                    result.Nodes.Add(node);

                                    if (token.Type != TokenType.DOT)
                                    {
                                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                        return;
                                    }

                                    ParseNumber(result);

                                    break;
                                default:
                                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                                    break;
                            }
                        }

                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                        break;
                }
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;ChannelSet&gt; ::= &lt;FixtureSelection&gt;
        ///                     | &lt;CurrentSelection&gt;
        /// </summary>
        private void ParseChannelSet(ParseNode parent)
        {
            Token token;

            // Chooses between the two selection styles by the first token alone. DIGIT goes to
            // FixtureSelection, and THROUGH or DOT go to CurrentSelection.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.ChannelSet), "ChannelSet");
            parent.Nodes.Add(result);

            // The three peeked types are exactly the ones ParseChannelOrGroupSet sends here. Every
            // token that starts a channel selection leads to one of the two sub-rules.
            token = scanner.LookAhead(TokenType.THROUGH, TokenType.DOT, TokenType.DIGIT);
            switch ( token.Type )
            {
                case TokenType.DIGIT:
                    ParseFixtureSelection(result);

                    break; 
                case TokenType.THROUGH:
                case TokenType.DOT:
                    ParseCurrentSelection(result);

                    break;
                default:
                    // An unmatched token leaves an empty ChannelSet node in the tree, together
                    // with error 0x0002, and the caller continues with its PATTERN check.
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;GroupSet&gt; ::= &lt;Group&gt; through &lt;Number&gt;
        ///                   | &lt;Group&gt;
        /// </summary>
        private void ParseGroupSet(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // A Group, optionally followed by THROUGH and a plain Number. GROUP DIGIT THROUGH
            // DIGIT gives three children: Group, THROUGH, Number. The end of the range is a bare
            // Number, not a second GROUP keyword.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.GroupSet), "GroupSet");
            parent.Nodes.Add(result);

            // The Group part is mandatory and always parsed first, so its keyword becomes the
            // first token under this node.
            ParseGroup(result);

            // The range is optional. Without THROUGH, the GroupSet is a single group.
            token = scanner.LookAhead(TokenType.THROUGH);
            if (token.Type == TokenType.THROUGH)
            {
                token = scanner.Scan(TokenType.THROUGH);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.THROUGH)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                // Mandatory once THROUGH is taken. GROUP DIGIT THROUGH followed by anything but
                // DIGIT records 0x1001 inside ParseNumber.
                ParseNumber(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;ChannelOrGroupSet&gt; ::= &lt;ChannelSet&gt; pattern &lt;PatternDescription&gt;
        ///                           | &lt;ChannelSet&gt;
        ///                           | &lt;GroupSet&gt; pattern &lt;PatternDescription&gt;
        ///                           | &lt;GroupSet&gt;
        /// </summary>
        private void ParseChannelOrGroupSet(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Picks ChannelSet on DIGIT, THROUGH or DOT and GroupSet on GROUP. Either way, it then
            // accepts an optional PATTERN keyword followed by a PatternDescription that may be
            // empty.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.ChannelOrGroupSet), "ChannelOrGroupSet");
            parent.Nodes.Add(result);

            // The four peeked types cover both sub-rules. ParseSelection calls this once for each
            // set in a selection list.
            token = scanner.LookAhead(TokenType.THROUGH, TokenType.DOT, TokenType.DIGIT, TokenType.GROUP);
            switch ( token.Type )
            {
                case TokenType.DIGIT:
                case TokenType.THROUGH:
                case TokenType.DOT:
                    ParseChannelSet(result);

                    break; 
                case TokenType.GROUP:
                    ParseGroupSet(result);

                    break;
                default:
                    // Even after this error the method goes on to the PATTERN check, so a bad
                    // start does not stop a following pattern suffix from being parsed.
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            // A PATTERN directly after a set is claimed here, so it and its description attach to
            // this set's node rather than to an enclosing rule.
            token = scanner.LookAhead(TokenType.PATTERN);
            if (token.Type == TokenType.PATTERN)
            {
                token = scanner.Scan(TokenType.PATTERN);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.PATTERN)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.PATTERN, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                // The description may be empty. PATTERN followed by anything other than DIGIT ends
                // the set with the keyword and an empty PatternDescription node.
                ParsePatternDescription(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Selection&gt; ::= &lt;ChannelOrGroupSet&gt;
        ///                     | and &lt;ChannelOrGroupSet&gt;
        ///                     | not &lt;ChannelOrGroupSet&gt;
        ///                     | &lt;Selection&gt; and &lt;ChannelOrGroupSet&gt;
        ///                     | &lt;Selection&gt; not &lt;ChannelOrGroupSet&gt;
        /// </summary>
        private void ParseSelection(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Builds a flat list rather than a left-recursive tree. An optional leading AND or NOT
            // comes first, then a set, then any number of AND or NOT pairs, each followed by a
            // set, all as siblings under one Selection node. AND DIGIT NOT DIGIT yields AND,
            // ChannelOrGroupSet, NOT, ChannelOrGroupSet.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Selection), "Selection");
            parent.Nodes.Add(result);

            // At most one leading operator is taken. A second operator before the first set
            // reaches ParseChannelOrGroupSet, which records 0x0002 on it.
            token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
            if (token.Type == TokenType.AND || token.Type == TokenType.NOT)
            {
                token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
                switch ( token.Type )
                {
                    case TokenType.AND:
                        token = scanner.Scan(TokenType.AND);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.AND)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AND, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        break;
                    case TokenType.NOT:
                        token = scanner.Scan(TokenType.NOT);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.NOT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.NOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                        break;
                }
            }

            // The first set is mandatory whether or not an operator was consumed, so a lone AND
            // records an error in ParseChannelOrGroupSet.
            ParseChannelOrGroupSet(result);

            // Loop until token type received is not in lookahead set
            // lookahead: and | not
            token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
            // Each pass consumes one operator and one set. A trailing operator with nothing after
            // it is reported by ParseChannelOrGroupSet, not by this loop.
            while (token.Type == TokenType.AND || token.Type == TokenType.NOT)
            {
                token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
                switch ( token.Type )
                {
                    case TokenType.AND:
                        token = scanner.Scan(TokenType.AND);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.AND)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AND, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            // Returning in the middle of the loop skips the final range update, so
                            // the Selection's range is not copied up to its parent.
                            return;
                        }

                        ParseChannelOrGroupSet(result);

                        break;
                    case TokenType.NOT:
                        token = scanner.Scan(TokenType.NOT);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.NOT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.NOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        ParseChannelOrGroupSet(result);

                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                        break;
                }
                
                // Peeks again after each pair. The loop stops at the first token that is neither
                // AND nor NOT, and that token is left for ParseCommandStream.
                token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Level&gt; ::= &lt;Float&gt;
        ///                | at
        ///                | full
        ///                | off
        /// </summary>
        private void ParseLevel(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // A level is one of the keyword types FULL, AT or OFF, or a Float. Because AT is an
            // alternative, the AT that opens a SetLevel may be followed by a second AT; AT AT
            // gives two AT tokens at different depths of the tree.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Level), "Level");
            parent.Nodes.Add(result);

            // DIGIT and DOT both lead to ParseFloat because a Float can start with either. The
            // other three types are single keyword tokens.
            token = scanner.LookAhead(TokenType.FULL, TokenType.AT, TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
            switch ( token.Type )
            {
                case TokenType.FULL:
                    token = scanner.Scan(TokenType.FULL);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.FULL)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.FULL, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.AT:
                    token = scanner.Scan(TokenType.AT);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.AT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.OFF:
                    token = scanner.Scan(TokenType.OFF);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.OFF)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.OFF, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break;
                case TokenType.DIGIT:
                case TokenType.DOT:
                    // The Float becomes a child of the Level node. A value such as DIGIT DOT DIGIT
                    // therefore sits two levels below SetLevel.
                    ParseFloat(result);

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;SelectIfLevel&gt; ::= &lt;Float&gt;
        ///                       | off
        ///                       | full
        /// </summary>
        private void ParseSelectIfLevel(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Same as Level but without the AT alternative. A select-if range limit can only be
            // FULL, OFF or a Float, so AT there gets 0x0002.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.SelectIfLevel), "SelectIfLevel");
            parent.Nodes.Add(result);

            // Peeks the four types a select-if level can start with. ParseSelectIfEndRange checks
            // the same four before calling.
            token = scanner.LookAhead(TokenType.FULL, TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
            switch ( token.Type )
            {
                case TokenType.FULL:
                    token = scanner.Scan(TokenType.FULL);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.FULL)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.FULL, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.OFF:
                    token = scanner.Scan(TokenType.OFF);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.OFF)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.OFF, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break;
                case TokenType.DIGIT:
                case TokenType.DOT:
                    // Both numeric starts go to ParseFloat, just as in ParseLevel.
                    ParseFloat(result);

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;SetLevel&gt; ::= at &lt;PlusMinus&gt; &lt;Level&gt;
        ///                  | at &lt;Level&gt;
        /// </summary>
        private void ParseSetLevel(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // AT, an optional sign, then a required Level. AT MINUS DIGIT gives AT, PlusMinus,
            // Level; AT DIGIT gives AT, Level.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.SetLevel), "SetLevel");
            parent.Nodes.Add(result);

            // Scanned without a guard, because both calls in ParseCommandStream come only after
            // seeing AT.
            token = scanner.Scan(TokenType.AT);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.AT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The sign is optional. Checking for PLUS or MINUS here keeps ParsePlusMinus from
            // recording 0x0002 when no sign is present.
            token = scanner.LookAhead(TokenType.PLUS, TokenType.MINUS);
            if (token.Type == TokenType.PLUS || token.Type == TokenType.MINUS)
            {
                ParsePlusMinus(result);
            }

            // The Level is mandatory. AT followed by a token no Level can start with records
            // 0x0002 inside ParseLevel.
            ParseLevel(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;PatternGroup&gt; ::= in &lt;Number&gt;
        /// </summary>
        private void ParsePatternGroup(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // The IN keyword followed by a required Number. PatternDescription calls it only after
            // its lookahead has found IN.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.PatternGroup), "PatternGroup");
            parent.Nodes.Add(result);

            // Scanned unconditionally. The IN check lives in the caller, so a direct call without
            // IN present would record 0x1001 here.
            token = scanner.Scan(TokenType.IN);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.IN)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.IN, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // IN DIGIT DIGIT gives this node two children: the keyword, and a Number holding both
            // digits.
            ParseNumber(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;PatternDescription&gt; ::= [&lt;Number&gt; [&lt;PatternGroup&gt;] {dot &lt;Number&gt; [&lt;PatternGroup&gt;]}]
        /// </summary>
        private void ParsePatternDescription(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Everything here is optional. With no leading DIGIT the node is added with no
            // children. DIGIT IN DIGIT DOT DIGIT parses as Number, PatternGroup (IN, Number), DOT,
            // Number.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.PatternDescription), "PatternDescription");
            parent.Nodes.Add(result);

            // Only a DIGIT starts a description. ParseChannelOrGroupSet calls this without
            // checking first, which is why the empty case must be accepted.
            token = scanner.LookAhead(TokenType.DIGIT);
            if (token.Type == TokenType.DIGIT)
            {
                ParseNumber(result);

                // A PatternGroup may follow each Number, not just the first, and at most one is
                // taken per Number.
                token = scanner.LookAhead(TokenType.IN);
                if (token.Type == TokenType.IN)
                {
                    ParsePatternGroup(result);
                }

                token = scanner.LookAhead(TokenType.DOT);
                // Each DOT must be followed by a Number. DIGIT DOT followed by a non-digit records
                // 0x1001 inside ParseNumber, and the loop carries on after that call returns.
                while (token.Type == TokenType.DOT)
                {
                    token = scanner.Scan(TokenType.DOT);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.DOT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    ParseNumber(result);

                    token = scanner.LookAhead(TokenType.IN);
                    if (token.Type == TokenType.IN)
                    {
                        ParsePatternGroup(result);
                    }

                    // Peeks again after each segment, so any number of DOT-separated segments is
                    // accepted until a non-DOT token follows.
                    token = scanner.LookAhead(TokenType.DOT);
                }
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Pattern&gt; ::= pattern all
        ///               | pattern &lt;PatternDescription&gt;
        ///               | pattern
        /// </summary>
        private void ParsePattern(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // The PATTERN keyword, followed by ALL, by a PatternDescription that starts with
            // DIGIT, or by nothing at all.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Pattern), "Pattern");
            parent.Nodes.Add(result);

            // Scanned without a guard. Both paths into this method in ParseCommandStream come from
            // a PATTERN lookahead.
            token = scanner.Scan(TokenType.PATTERN);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.PATTERN)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.PATTERN, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // If neither ALL nor DIGIT follows, the rule ends with the keyword alone, which is the
            // bare pattern form.
            token = scanner.LookAhead(TokenType.DIGIT, TokenType.ALL);
            if (token.Type == TokenType.DIGIT || token.Type == TokenType.ALL)
            {
                token = scanner.LookAhead(TokenType.DIGIT, TokenType.ALL);
                switch ( token.Type )
                {
                    case TokenType.DIGIT:
                        // Only a DIGIT routes here, so this call never reaches the
                        // empty-description path of ParsePatternDescription.
                        ParsePatternDescription(result);

                        break; 
                    case TokenType.ALL:
                        // ALL is consumed as a single token and ends the rule; no description
                        // follows it.
                        token = scanner.Scan(TokenType.ALL);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.ALL)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.ALL, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                        break;
                }
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;SelectIfEndRange&gt; ::= through &lt;SelectIfLevel&gt;
        ///                          | through
        /// </summary>
        private void ParseSelectIfEndRange(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // THROUGH with an optional upper SelectIfLevel. THROUGH FULL closes the range, while
            // THROUGH alone leaves the upper end open.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.SelectIfEndRange), "SelectIfEndRange");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.THROUGH);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.THROUGH)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The upper level is parsed only if one of its four start tokens follows. Otherwise
            // the open range ends after THROUGH.
            token = scanner.LookAhead(TokenType.FULL, TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
            if (token.Type == TokenType.FULL || token.Type == TokenType.OFF || token.Type == TokenType.DIGIT || token.Type == TokenType.DOT)
            {
                ParseSelectIfLevel(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;SelectIfFromZeroRange&gt; ::= through &lt;SelectIfLevel&gt;
        /// </summary>
        private void ParseSelectIfFromZeroRange(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // The same THROUGH as SelectIfEndRange, but here the level after it is required.
            // THROUGH followed by something else gets 0x0002 from ParseSelectIfLevel.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.SelectIfFromZeroRange), "SelectIfFromZeroRange");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.THROUGH);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.THROUGH)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // No lookahead guard, unlike ParseSelectIfEndRange. This is the only difference
            // between the two rules' token sequences.
            ParseSelectIfLevel(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;SelectIfNumber&gt; ::= &lt;SelectIfLevel&gt; &lt;SelectIfEndRange&gt;
        ///                        | &lt;SelectIfLevel&gt;
        /// </summary>
        private void ParseSelectIfNumber(ParseNode parent)
        {
            Token token;

            // A lower SelectIfLevel with an optional SelectIfEndRange. DIGIT THROUGH DIGIT yields
            // a SelectIfLevel, then a SelectIfEndRange holding THROUGH and a second level.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.SelectIfNumber), "SelectIfNumber");
            parent.Nodes.Add(result);

            // The lower level always comes first and is mandatory. ParseSelectIfAt routes here
            // only on one of its start tokens.
            ParseSelectIfLevel(result);

            // Only THROUGH can continue the number, so anything else leaves the level as a single
            // value.
            token = scanner.LookAhead(TokenType.THROUGH);
            if (token.Type == TokenType.THROUGH)
            {
                ParseSelectIfEndRange(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;ShortcutAllDimmersOverZero&gt; ::= at
        /// </summary>
        private void ParseShortcutAllDimmersOverZero(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // A single AT wrapped in its own node. In this file only ParseSelectIfAt calls it,
            // after peeking a second AT.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.ShortcutAllDimmersOverZero), "ShortcutAllDimmersOverZero");
            parent.Nodes.Add(result);

            // The node name distinguishes this AT from the one ParseSelectIfAt has just consumed.
            // The token itself is the same type.
            token = scanner.Scan(TokenType.AT);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.AT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;SelectIfAt&gt; ::= at &lt;SelectIfNumber&gt;
        ///                | at &lt;SelectIfFromZeroRange&gt;
        ///                | at &lt;ShortcutAllDimmersOverZero&gt;
        /// </summary>
        private void ParseSelectIfAt(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // After the required AT, the next token decides: a level start gives SelectIfNumber,
            // THROUGH gives SelectIfFromZeroRange, and a second AT gives
            // ShortcutAllDimmersOverZero. SELECTIF AT AT therefore takes two AT tokens at two
            // depths.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.SelectIfAt), "SelectIfAt");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.AT);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.AT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The six peeked types cover all three sub-rules. FULL, OFF, DIGIT and DOT all begin a
            // SelectIfLevel.
            token = scanner.LookAhead(TokenType.AT, TokenType.FULL, TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.THROUGH);
            switch ( token.Type )
            {
                case TokenType.FULL:
                case TokenType.OFF:
                case TokenType.DIGIT:
                case TokenType.DOT:
                    ParseSelectIfNumber(result);

                    break; 
                case TokenType.THROUGH:
                    ParseSelectIfFromZeroRange(result);

                    break; 
                case TokenType.AT:
                    ParseShortcutAllDimmersOverZero(result);

                    break;
                default:
                    // SELECTIF AT followed by a token none of the three sub-rules accepts leaves
                    // the SelectIfAt node with only its AT child.
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;SelectIf&gt; ::= if &lt;SelectIfAt&gt;
        /// </summary>
        private void ParseSelectIf(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // SELECTIF, then a required SelectIfAt. SELECTIF followed by anything but AT records
            // 0x1001 inside ParseSelectIfAt, which returns.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.SelectIf), "SelectIf");
            parent.Nodes.Add(result);

            // Scanned unconditionally. ParseCommandStream dispatches here only after its lookahead
            // returned SELECTIF.
            token = scanner.Scan(TokenType.SELECTIF);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.SELECTIF)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.SELECTIF, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            ParseSelectIfAt(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Playback&gt; ::= &lt;Number&gt;
        /// </summary>
        private void ParsePlayback(ParseNode parent)
        {
            // Wraps a Number in a Playback node. No keyword is consumed here, so each caller scans
            // PLAYBACK itself before calling.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Playback), "Playback");
            parent.Nodes.Add(result);

            // The Number is required. A PLAYBACK keyword followed by a non-digit records 0x1001
            // inside ParseNumber.
            ParseNumber(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Cue&gt; ::= &lt;Float&gt;
        /// </summary>
        private void ParseCue(ParseNode parent)
        {
            // Wraps a Float, so cue identifiers may have a fractional part or start with DOT,
            // unlike playback numbers.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Cue), "Cue");
            parent.Nodes.Add(result);

            // Whichever Float shape is found becomes the Cue's only child, with its own DIGIT and
            // DOT children below it.
            ParseFloat(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueId&gt; ::= cue &lt;Float&gt;
        /// </summary>
        private void ParseCueId(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // The CUE keyword followed by a required Float. ParseTimeCommand uses it for the form
            // that names a cue before the TIME keyword.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueId), "CueId");
            parent.Nodes.Add(result);

            // Scanned without a guard. ParseTimeCommand calls this only in its CUE case.
            token = scanner.Scan(TokenType.CUE);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.CUE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.CUE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The Float goes directly under CueId rather than inside a Cue node, so this rule's
            // shape differs from ParseCue's by one level.
            ParseFloat(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueSet&gt; ::= &lt;Cue&gt; through &lt;Cue&gt;
        ///                | &lt;Cue&gt;
        /// </summary>
        private void ParseCueSet(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // One Cue, or two joined by THROUGH. DIGIT THROUGH DIGIT DOT DIGIT gives Cue, THROUGH,
            // Cue, with the second Float holding a fractional part.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueSet), "CueSet");
            parent.Nodes.Add(result);

            // The first Cue is required. Its Float reports 0x0002 if neither DIGIT nor DOT stands
            // here.
            ParseCue(result);

            token = scanner.LookAhead(TokenType.THROUGH);
            if (token.Type == TokenType.THROUGH)
            {
                token = scanner.Scan(TokenType.THROUGH);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.THROUGH)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                // The second Cue is mandatory once THROUGH is taken, so an open-ended cue range
                // records an error.
                ParseCue(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueSelection&gt; ::= &lt;CueSet&gt;
        ///                      | &lt;CueSelection&gt; and &lt;CueSet&gt;
        ///                      | &lt;CueSelection&gt; not &lt;CueSet&gt;
        /// </summary>
        private void ParseCueSelection(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Like ParseSelection, but with no leading operator. The first CueSet is required, and
            // then AND or NOT pairs are added as flat siblings.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueSelection), "CueSelection");
            parent.Nodes.Add(result);

            // The first CueSet is parsed without a guard. Callers either peek for DIGIT or DOT
            // first or expect it unconditionally.
            ParseCueSet(result);

            // Loop until token type received is not in lookahead set
            // lookahead: and | not
            token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
            // Each pass takes one operator and one CueSet. DIGIT AND DIGIT NOT DIGIT gives five
            // children: CueSet, AND, CueSet, NOT, CueSet.
            while (token.Type == TokenType.AND || token.Type == TokenType.NOT)
            {
                token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
                switch ( token.Type )
                {
                    case TokenType.AND:
                        token = scanner.Scan(TokenType.AND);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.AND)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AND, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        ParseCueSet(result);

                        break;
                    case TokenType.NOT:
                        token = scanner.Scan(TokenType.NOT);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.NOT)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.NOT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        ParseCueSet(result);

                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                        break;
                }
                
                // The loop ends at the first token that is neither AND nor NOT, such as AT or
                // PLAYBACK, and leaves it for the caller.
                token = scanner.LookAhead(TokenType.AND, TokenType.NOT);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueDestination&gt; ::= at [playback &lt;Playback&gt;] [cue] [&lt;Cue&gt;]
        /// </summary>
        private void ParseCueDestination(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // AT followed by three optional parts in a fixed order: PLAYBACK with a Number, a CUE
            // keyword, and a Cue. AT alone is complete; AT PLAYBACK DIGIT CUE DIGIT fills all
            // three.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueDestination), "CueDestination");
            parent.Nodes.Add(result);

            // The AT is mandatory and unguarded. A source selection with no AT after it records
            // 0x1001 here.
            token = scanner.Scan(TokenType.AT);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.AT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // If PLAYBACK is present it has to come first. Once it is taken, ParsePlayback
            // requires its Number.
            token = scanner.LookAhead(TokenType.PLAYBACK);
            if (token.Type == TokenType.PLAYBACK)
            {
                token = scanner.Scan(TokenType.PLAYBACK);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.PLAYBACK)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.PLAYBACK, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                ParsePlayback(result);
            }

            // The CUE keyword is optional and independent of the Cue after it, so AT DIGIT and AT
            // CUE DIGIT both end with a Cue child.
            token = scanner.LookAhead(TokenType.CUE);
            if (token.Type == TokenType.CUE)
            {
                token = scanner.Scan(TokenType.CUE);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.CUE)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.CUE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }
            }

            // A Cue is parsed on DIGIT or DOT, the two tokens a Float can start with. Otherwise
            // the destination has no cue number.
            token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
            if (token.Type == TokenType.DIGIT || token.Type == TokenType.DOT)
            {
                ParseCue(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueSourceAndDestination&gt; ::= cue &lt;CueSelection&gt; &lt;CueDestination&gt;
        /// </summary>
        private void ParseCueSourceAndDestination(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // CUE, then a required CueSelection as the source, then a required CueDestination that
            // must start with AT.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueSourceAndDestination), "CueSourceAndDestination");
            parent.Nodes.Add(result);

            // Scanned unconditionally. ParsePlaybackCueSourceAndDestination calls this right after
            // its playback Number, so the CUE has to follow that Number directly.
            token = scanner.Scan(TokenType.CUE);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.CUE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.CUE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The source selection has no lookahead guard. CUE followed by AT reports 0x0002 from
            // the Float inside the first Cue.
            ParseCueSelection(result);

            // The destination's AT is scanned unguarded, so a source with no AT after it records
            // 0x1001 inside ParseCueDestination.
            ParseCueDestination(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;PlaybackCueSourceAndDestination&gt; ::= playback &lt;Playback&gt; &lt;CueSourceAndDestination&gt;
        /// </summary>
        private void ParsePlaybackCueSourceAndDestination(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // PLAYBACK, the source Number, then the CUE source and the AT destination. Copy and
            // Move both use this rule and differ only in their keyword.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.PlaybackCueSourceAndDestination), "PlaybackCueSourceAndDestination");
            parent.Nodes.Add(result);

            // The keyword is required. Its absence records 0x1001 and skips the rest of the copy
            // or move arguments.
            token = scanner.Scan(TokenType.PLAYBACK);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.PLAYBACK)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.PLAYBACK, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            ParsePlayback(result);

            // PLAYBACK DIGIT CUE DIGIT AT DIGIT gives children PLAYBACK, Playback and
            // CueSourceAndDestination, with the destination nested inside the last.
            ParseCueSourceAndDestination(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Copy&gt; ::= copy &lt;PlaybackCueSourceAndDestination&gt;
        /// </summary>
        private void ParseCopy(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // The COPY keyword, then the shared playback and cue source-and-destination rule.
            // ParseCommandStream calls this on COPY.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Copy), "Copy");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.COPY);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.COPY)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.COPY, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // Everything after the keyword is required, so COPY alone records 0x1001 when the
            // PLAYBACK Scan finds something else.
            ParsePlaybackCueSourceAndDestination(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Move&gt; ::= move &lt;PlaybackCueSourceAndDestination&gt;
        /// </summary>
        private void ParseMove(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Same structure as ParseCopy, with the MOVE keyword. The two produce trees that
            // differ only in the root node's name and first child.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Move), "Move");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.MOVE);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.MOVE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.MOVE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // MOVE followed by anything but PLAYBACK records 0x1001 inside the shared rule, just
            // as COPY does.
            ParsePlaybackCueSourceAndDestination(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueSelectionPlayback&gt; ::= cue &lt;CueSelection&gt;
        ///                             | cue &lt;CueSelection&gt; playback &lt;Playback&gt;
        ///                             | cue playback &lt;Playback&gt;
        ///                             | cue
        /// </summary>
        private void ParseCueSelectionPlayback(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // CUE, followed by an optional CueSelection and an optional PLAYBACK Number, in that
            // order. CUE alone, CUE DIGIT, CUE PLAYBACK DIGIT and CUE DIGIT PLAYBACK DIGIT are all
            // complete.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueSelectionPlayback), "CueSelectionPlayback");
            parent.Nodes.Add(result);

            // The CUE keyword is mandatory and unguarded. Update, Record, RecordUpdate and Delete
            // all require it right after their own prefix.
            token = scanner.Scan(TokenType.CUE);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.CUE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.CUE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The selection is parsed only when its first Float can start. Otherwise the rule goes
            // straight to the optional PLAYBACK.
            token = scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
            if (token.Type == TokenType.DIGIT || token.Type == TokenType.DOT)
            {
                ParseCueSelection(result);
            }

            // The playback part can follow either a selection or the bare CUE keyword. It has to
            // come after the selection, never before it.
            token = scanner.LookAhead(TokenType.PLAYBACK);
            if (token.Type == TokenType.PLAYBACK)
            {
                token = scanner.Scan(TokenType.PLAYBACK);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.PLAYBACK)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.PLAYBACK, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                ParsePlayback(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Update&gt; ::= update at &lt;CueSelectionPlayback&gt;
        ///               | update &lt;CueSelectionPlayback&gt;
        /// </summary>
        private void ParseUpdate(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // UPDATE, an optional AT, then a required CueSelectionPlayback, which must start with
            // CUE.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Update), "Update");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.UPDATE);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.UPDATE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.UPDATE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The AT here is a lone optional token with nothing attached, unlike the AT that
            // starts a SetLevel. UPDATE AT CUE and UPDATE CUE both parse.
            token = scanner.LookAhead(TokenType.AT);
            if (token.Type == TokenType.AT)
            {
                token = scanner.Scan(TokenType.AT);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.AT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }
            }

            // Mandatory. UPDATE followed by a non-CUE token records 0x1001 inside
            // ParseCueSelectionPlayback.
            ParseCueSelectionPlayback(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Record&gt; ::= record at &lt;CueSelectionPlayback&gt; replace
        ///               | record at &lt;CueSelectionPlayback&gt;
        ///               | record &lt;CueSelectionPlayback&gt; replace
        ///               | record &lt;CueSelectionPlayback&gt;
        /// </summary>
        private void ParseRecord(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Same shape as Update, plus an optional trailing REPLACE. RECORD AT CUE DIGIT REPLACE
            // gives the children RECORD, AT, CueSelectionPlayback, REPLACE.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Record), "Record");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.RECORD);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.RECORD)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.RECORD, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            // The optional AT works as in ParseUpdate: it is consumed as a lone child when
            // present.
            token = scanner.LookAhead(TokenType.AT);
            if (token.Type == TokenType.AT)
            {
                token = scanner.Scan(TokenType.AT);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.AT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }
            }

            ParseCueSelectionPlayback(result);

            // REPLACE is checked only after the cue part, so it can only come last. A REPLACE
            // placed earlier stops the cue part and is left for ParseStart to report.
            token = scanner.LookAhead(TokenType.REPLACE);
            if (token.Type == TokenType.REPLACE)
            {
                token = scanner.Scan(TokenType.REPLACE);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.REPLACE)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.REPLACE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;RecordUpdate&gt; ::= record_update at &lt;CueSelectionPlayback&gt;
        ///                    | record_update &lt;CueSelectionPlayback&gt;
        /// </summary>
        private void ParseRecordUpdate(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Same as Update but with the RECORDUPDATE keyword. There is no REPLACE suffix, so a
            // following REPLACE is left for the caller.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.RecordUpdate), "RecordUpdate");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.RECORDUPDATE);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.RECORDUPDATE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.RECORDUPDATE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            token = scanner.LookAhead(TokenType.AT);
            if (token.Type == TokenType.AT)
            {
                token = scanner.Scan(TokenType.AT);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.AT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AT, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }
            }

            // The cue part is required, just as in ParseRecord and ParseUpdate.
            ParseCueSelectionPlayback(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Delete&gt; ::= delete &lt;CueSelectionPlayback&gt;
        /// </summary>
        private void ParseDelete(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // DELETE, then CueSelectionPlayback. No optional AT is accepted, so DELETE AT records
            // 0x1001 inside ParseCueSelectionPlayback.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Delete), "Delete");
            parent.Nodes.Add(result);

            token = scanner.Scan(TokenType.DELETE);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.DELETE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.DELETE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                return;
            }

            ParseCueSelectionPlayback(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;TimeRange&gt; ::= &lt;Float&gt; through &lt;Float&gt;
        ///                 | &lt;Float&gt;
        ///                 | off
        /// </summary>
        private void ParseTimeRange(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // OFF, a single Float, or two Floats joined by THROUGH. DIGIT THROUGH DOT DIGIT gives
            // Float, THROUGH, Float.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.TimeRange), "TimeRange");
            parent.Nodes.Add(result);

            // The three peeked types are the ones ParseTimeValues routes here on. OFF is a single
            // keyword with no range form.
            token = scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
            switch ( token.Type )
            {
                case TokenType.OFF:
                    token = scanner.Scan(TokenType.OFF);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.OFF)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.OFF, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.DIGIT:
                case TokenType.DOT:
                    ParseFloat(result);

                    // The range is optional. A Float alone is a complete TimeRange.
                    token = scanner.LookAhead(TokenType.THROUGH);
                    if (token.Type == TokenType.THROUGH)
                    {
                        token = scanner.Scan(TokenType.THROUGH);
                        node = result.CreateNode(token, token.ToString());
                        result.Token.UpdateRange(token);
                        result.Nodes.Add(node);

                        if (token.Type != TokenType.THROUGH)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.THROUGH, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                            return;
                        }

                        // The upper Float is mandatory after THROUGH. DIGIT THROUGH followed by AT
                        // records 0x0002 inside ParseFloat.
                        ParseFloat(result);
                    }

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;TimeValues&gt; ::= &lt;TimeRange&gt; &lt;Slash&gt; &lt;TimeRange&gt;
        ///                 | &lt;TimeRange&gt;
        ///                 | &lt;Slash&gt; &lt;TimeRange&gt;
        /// </summary>
        private void ParseTimeValues(ParseNode parent)
        {
            Token token;

            // One TimeRange, or two separated by a Slash, or a Slash and one range. DIGIT AT DIGIT
            // gives TimeRange, Slash, TimeRange, while AT DIGIT gives Slash, TimeRange.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.TimeValues), "TimeValues");
            parent.Nodes.Add(result);

            // AT is peeked next to the range starts because the Slash-first form starts with it.
            token = scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.AT);
            switch ( token.Type )
            {
                case TokenType.DIGIT:
                case TokenType.DOT:
                case TokenType.OFF:
                    ParseTimeRange(result);

                    // An AT right after the first range is always taken as the separator, and a
                    // second range must then follow it.
                    token = scanner.LookAhead(TokenType.AT);
                    if (token.Type == TokenType.AT)
                    {
                        ParseSlash(result);

                        ParseTimeRange(result);
                    }

                    break; 
                case TokenType.AT:
                    // Slash-first form. The range after the slash is required, so AT alone records
                    // 0x0002 inside ParseTimeRange.
                    ParseSlash(result);

                    ParseTimeRange(result);

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;TimeParams&gt; ::= &lt;Ipcgbes&gt; &lt;TimeValues&gt;
        ///                  | &lt;WheelAts&gt; &lt;TimeValues&gt;
        ///                  | &lt;TimeValues&gt;
        /// </summary>
        private void ParseTimeParams(ParseNode parent)
        {
            Token token;

            // An optional parameter selector, either one of the Ipcgbes keywords or a WheelAts
            // keyword, followed by a required TimeValues.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.TimeParams), "TimeParams");
            parent.Nodes.Add(result);

            // The lookahead covers all eleven selector types. Any other token skips straight to
            // TimeValues, which is the form without a selector.
            token = scanner.LookAhead(TokenType.I, TokenType.P, TokenType.C, TokenType.G, TokenType.B, TokenType.E, TokenType.S, TokenType.FX, TokenType.ATA, TokenType.ATB, TokenType.ATC);
            if (token.Type == TokenType.I || token.Type == TokenType.P || token.Type == TokenType.C || token.Type == TokenType.G || token.Type == TokenType.B || token.Type == TokenType.E || token.Type == TokenType.S || token.Type == TokenType.FX || token.Type == TokenType.ATA || token.Type == TokenType.ATB || token.Type == TokenType.ATC)
            {
                token = scanner.LookAhead(TokenType.I, TokenType.P, TokenType.C, TokenType.G, TokenType.B, TokenType.E, TokenType.S, TokenType.FX, TokenType.ATA, TokenType.ATB, TokenType.ATC);
                switch ( token.Type )
                {
                    case TokenType.I:
                    case TokenType.P:
                    case TokenType.C:
                    case TokenType.G:
                    case TokenType.B:
                    case TokenType.E:
                    case TokenType.S:
                    case TokenType.FX:
                        // All eight single-parameter keywords share this call, and ParseIpcgbes
                        // re-peeks to decide which one to scan.
                        ParseIpcgbes(result);

                        break; 
                    case TokenType.ATA:
                    case TokenType.ATB:
                    case TokenType.ATC:
                        // The three wheel types share this call in the same way.
                        ParseWheelAts(result);

                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                        break;
                }
            }

            // TimeValues is required after the optional selector. A selector followed by nothing
            // usable records 0x0002 in ParseTimeValues.
            ParseTimeValues(result);

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueTimeRange&gt; ::= &lt;Float&gt;
        ///                    | off
        /// </summary>
        private void ParseCueTimeRange(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // OFF or a Float. Unlike TimeRange there is no THROUGH form, so a cue time is a single
            // value.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueTimeRange), "CueTimeRange");
            parent.Nodes.Add(result);

            // The same three start types as TimeRange. ParseCueTimeValues dispatches on them
            // before calling.
            token = scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
            switch ( token.Type )
            {
                case TokenType.OFF:
                    token = scanner.Scan(TokenType.OFF);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.OFF)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.OFF, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    break; 
                case TokenType.DIGIT:
                case TokenType.DOT:
                    ParseFloat(result);

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueTimeValues&gt; ::= &lt;CueTimeRange&gt; &lt;Slash&gt; &lt;CueTimeRange&gt;
        ///                    | &lt;CueTimeRange&gt;
        ///                    | &lt;Slash&gt; &lt;CueTimeRange&gt;
        /// </summary>
        private void ParseCueTimeValues(ParseNode parent)
        {
            Token token;

            // Same layout as TimeValues, built from CueTimeRange. DIGIT AT OFF gives CueTimeRange,
            // Slash, CueTimeRange.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueTimeValues), "CueTimeValues");
            parent.Nodes.Add(result);

            token = scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.AT);
            switch ( token.Type )
            {
                case TokenType.DIGIT:
                case TokenType.DOT:
                case TokenType.OFF:
                    ParseCueTimeRange(result);

                    // An AT after the first value is always the separator, and a second value must
                    // follow it.
                    token = scanner.LookAhead(TokenType.AT);
                    if (token.Type == TokenType.AT)
                    {
                        ParseSlash(result);

                        ParseCueTimeRange(result);
                    }

                    break; 
                case TokenType.AT:
                    // Slash-first form. AT DIGIT gives a Slash and one CueTimeRange.
                    ParseSlash(result);

                    ParseCueTimeRange(result);

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CueTimeParams&gt; ::= &lt;CueTimeValues&gt;
        ///                    | &lt;CueTimeValues&gt; and &lt;CueTimeValues&gt;
        /// </summary>
        private void ParseCueTimeParams(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // One CueTimeValues, or two joined by a single AND. Only one AND is accepted, so a
            // third part is left for the caller.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CueTimeParams), "CueTimeParams");
            parent.Nodes.Add(result);

            ParseCueTimeValues(result);

            // The AND is optional. Without it the command carries one set of cue time values.
            token = scanner.LookAhead(TokenType.AND);
            if (token.Type == TokenType.AND)
            {
                token = scanner.Scan(TokenType.AND);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.AND)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.AND, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    return;
                }

                // The second value set is mandatory once AND is taken. It is parsed without a
                // guard, so a bad start records 0x0002 inside it.
                ParseCueTimeValues(result);
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;TimeCommand&gt; ::= time &lt;CueTimeParams&gt;
        ///                   | time fixture &lt;TimeParams&gt;
        ///                   | &lt;CueId&gt; time &lt;CueTimeParams&gt;
        /// </summary>
        private void ParseTimeCommand(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // Three forms, chosen by the first token: TIME then cue time values, TIME FIXTURE then
            // TimeParams, or a CueId then TIME then cue time values. CUE DIGIT TIME DIGIT takes
            // the third path.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.TimeCommand), "TimeCommand");
            parent.Nodes.Add(result);

            // TIME and CUE are the only two starts. ParseCommandStream routes both here, whether
            // or not a selection came before.
            token = scanner.LookAhead(TokenType.TIME, TokenType.CUE);
            switch ( token.Type )
            {
                case TokenType.TIME:
                    token = scanner.Scan(TokenType.TIME);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.TIME)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.TIME, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    // After TIME, the tokens OFF, DIGIT, DOT and AT select the cue-time form,
                    // because CueTimeValues can start with any of them. FIXTURE switches to
                    // TimeParams.
                    token = scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.AT, TokenType.FIXTURE);
                    switch ( token.Type )
                    {
                        case TokenType.OFF:
                        case TokenType.DIGIT:
                        case TokenType.DOT:
                        case TokenType.AT:
                            ParseCueTimeParams(result);

                            break; 
                        case TokenType.FIXTURE:
                            // The FIXTURE keyword is a child of the TimeCommand itself, and
                            // TimeParams is its sibling that follows it.
                            token = scanner.Scan(TokenType.FIXTURE);
                            node = result.CreateNode(token, token.ToString());
                            result.Token.UpdateRange(token);
                            result.Nodes.Add(node);

                            if (token.Type != TokenType.FIXTURE)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.FIXTURE, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                                return;
                            }

                            ParseTimeParams(result);

                            break;
                        default:
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                            break;
                    }

                    break; 
                case TokenType.CUE:
                    // The cue id comes first in this form. TIME is then mandatory and scanned
                    // without a guard, so CUE DIGIT followed by AT records 0x1001.
                    ParseCueId(result);

                    token = scanner.Scan(TokenType.TIME);
                    node = result.CreateNode(token, token.ToString());
                    result.Token.UpdateRange(token);
                    result.Nodes.Add(node);

                    if (token.Type != TokenType.TIME)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.TIME, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                        return;
                    }

                    // The cue-time values here are required, just as in the TIME-first form.
                    ParseCueTimeParams(result);

                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;CommandStream&gt; ::= &lt;SetLevel&gt;
        ///                    | &lt;Pattern&gt;
        ///                    | &lt;SelectIf&gt;
        ///                    | &lt;Selection&gt;
        ///                    | &lt;Selection&gt; &lt;SetLevel&gt;
        ///                    | &lt;Selection&gt; &lt;Pattern&gt; &lt;SetLevel&gt;
        ///                    | &lt;Selection&gt; &lt;Pattern&gt;
        ///                    | &lt;Selection&gt; &lt;TimeCommand&gt;
        ///                    | &lt;TimeCommand&gt;
        ///                    | &lt;Copy&gt;
        ///                    | &lt;Move&gt;
        ///                    | &lt;Update&gt;
        ///                    | &lt;Record&gt;
        ///                    | &lt;RecordUpdate&gt;
        ///                    | &lt;Delete&gt;
        /// </summary>
        private void ParseCommandStream(ParseNode parent)
        {
            Token token;

            // Dispatches a single command. The outer switch splits the first token into command
            // keywords, handled by a nested switch, and selection starts. A selection start parses
            // a Selection and then an optional SetLevel, a Pattern with an optional SetLevel, or a
            // TimeCommand.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.CommandStream), "CommandStream");
            parent.Nodes.Add(result);

            // The lookahead names every token any alternative can start with. A token outside this
            // list falls to the outer default and leaves an empty CommandStream node.
            token = scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.SELECTIF, TokenType.TIME, TokenType.CUE, TokenType.COPY, TokenType.MOVE, TokenType.UPDATE, TokenType.RECORD, TokenType.RECORDUPDATE, TokenType.DELETE, TokenType.AND, TokenType.NOT, TokenType.THROUGH, TokenType.DOT, TokenType.DIGIT, TokenType.GROUP);
            switch ( token.Type )
            {
                case TokenType.AT:
                case TokenType.PATTERN:
                case TokenType.SELECTIF:
                case TokenType.CUE:
                case TokenType.TIME:
                case TokenType.COPY:
                case TokenType.MOVE:
                case TokenType.UPDATE:
                case TokenType.RECORD:
                case TokenType.RECORDUPDATE:
                case TokenType.DELETE:
                    // Narrows the lookahead to the command keywords before dispatching. Each
                    // keyword maps to one rule, except that TIME and CUE share ParseTimeCommand.
                    token = scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.SELECTIF, TokenType.TIME, TokenType.CUE, TokenType.COPY, TokenType.MOVE, TokenType.UPDATE, TokenType.RECORD, TokenType.RECORDUPDATE, TokenType.DELETE);
                    switch ( token.Type )
                    {
                        case TokenType.AT:
                            // A bare AT command sets a level with no selection in front of it.
                            ParseSetLevel(result);

                            break; 
                        case TokenType.PATTERN:
                            ParsePattern(result);

                            break; 
                        case TokenType.SELECTIF:
                            ParseSelectIf(result);

                            break; 
                        case TokenType.TIME:
                        case TokenType.CUE:
                            // CUE reaches ParseTimeCommand here, so a command that starts with CUE
                            // is parsed as CueId TIME and requires TIME after the cue number.
                            ParseTimeCommand(result);

                            break; 
                        case TokenType.COPY:
                            ParseCopy(result);

                            break; 
                        case TokenType.MOVE:
                            ParseMove(result);

                            break; 
                        case TokenType.UPDATE:
                            ParseUpdate(result);

                            break; 
                        case TokenType.RECORD:
                            ParseRecord(result);

                            break; 
                        case TokenType.RECORDUPDATE:
                            ParseRecordUpdate(result);

                            break; 
                        case TokenType.DELETE:
                            ParseDelete(result);

                            break;
                        default:
                            tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                            break;
                    }

                    break; 
                case TokenType.DIGIT:
                case TokenType.DOT:
                case TokenType.GROUP:
                case TokenType.THROUGH:
                case TokenType.AND:
                case TokenType.NOT:
                    // Every selection start goes to ParseSelection, including AND and NOT, which
                    // it accepts as an optional leading operator.
                    ParseSelection(result);

                    // What follows a selection is optional, so the selection alone is a complete
                    // command and the next token is left for ParseStart.
                    token = scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.TIME, TokenType.CUE);
                    if (token.Type == TokenType.AT || token.Type == TokenType.PATTERN || token.Type == TokenType.TIME || token.Type == TokenType.CUE)
                    {
                        token = scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.TIME, TokenType.CUE);
                        switch ( token.Type )
                        {
                            case TokenType.AT:
                                ParseSetLevel(result);

                                break; 
                            case TokenType.PATTERN:
                                // PATTERN path: a Pattern, then an optional SetLevel, so one
                                // command can both pattern a selection and set its level.
                                token = scanner.LookAhead(TokenType.PATTERN);
                                if (token.Type == TokenType.PATTERN)
                                {
                                    ParsePattern(result);

                                    token = scanner.LookAhead(TokenType.AT);
                                    if (token.Type == TokenType.AT)
                                    {
                                        ParseSetLevel(result);
                                    }
                                }

                                break; 
                            case TokenType.CUE:
                            case TokenType.TIME:
                                // A selection followed by TIME or CUE attaches a time command to
                                // that selection. Both go through the same three forms as at
                                // command start.
                                ParseTimeCommand(result);

                                break;
                            default:
                                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                                break;
                        }
                    }

                    break;
                default:
                    // Reached for an empty input or one that starts with a token no command
                    // accepts. Parsing continues, and ParseStart still checks for SEMICOLON and
                    // EOF.
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found.", 0x0002, 0, token.StartPos, token.StartPos, token.Length));
                    break;
            }

            parent.Token.UpdateRange(result.Token);
        }

        /// <summary>
        /// Handles rule:
        ///   &lt;Start&gt; ::= &lt;CommandStream&gt; {semi &lt;CommandStream&gt;} EOF
        /// </summary>
        private void ParseStart(ParseNode parent)
        {
            Token token;
            ParseNode node;

            // The top rule: one CommandStream, then any number of CommandStreams separated by
            // SEMICOLON, then EOF, all as siblings under the Start node. DIGIT AT DIGIT SEMICOLON
            // GROUP DIGIT EOF gives CommandStream, SEMICOLON, CommandStream, EOF.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Start), "Start");
            parent.Nodes.Add(result);

            // The first command is mandatory. An input with no valid command start records 0x0002
            // in ParseCommandStream and still goes on to the EOF check.
            ParseCommandStream(result);

            // Loop until token type received is not in lookahead set
            // lookahead: semi
            token = scanner.LookAhead(TokenType.SEMICOLON);
            // Each SEMICOLON is followed by another ParseCommandStream call. An input that ends in
            // a semicolon records 0x0002 for the EOF token that follows it.
            while (token.Type == TokenType.SEMICOLON)
            {
                token = scanner.Scan(TokenType.SEMICOLON);
                node = result.CreateNode(token, token.ToString());
                result.Token.UpdateRange(token);
                result.Nodes.Add(node);

                if (token.Type != TokenType.SEMICOLON)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.SEMICOLON, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                    // Returning here skips both the EOF check and the range update, so the tree
                    // keeps only the commands parsed so far.
                    return;
                }

                ParseCommandStream(result);

                // LookAhead Rule: loop
                token = scanner.LookAhead(TokenType.SEMICOLON);
            }

            // EOF is scanned unconditionally. Tokens left over after the last command make this
            // Scan record 0x1001, naming the first of them.
            token = scanner.Scan(TokenType.EOF);
            node = result.CreateNode(token, token.ToString());
            result.Token.UpdateRange(token);
            result.Nodes.Add(node);

            if (token.Type != TokenType.EOF)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + token.Text.Replace("\n", "")+ "' found. Expected "+ TokenType.EOF, 0x1001, 0, token.StartPos, token.StartPos, token.Length));
                // This return leaves the tree's own range unwidened, even though the Start node
                // and its children are already attached and returned by Parse.
                return;
            }

            // On a clean finish this widens the root passed in by Parse, so the returned tree
            // spans the whole parsed input.
            parent.Token.UpdateRange(result.Token);
        }

    }
}
