/*
 * Turns a script string into a ParseTree by recursive descent. Parse hands the text to the
 * Scanner, then ParseStart calls one private method per grammar rule, and each of those calls the
 * methods for its sub-rules. Each rule method appends a node for itself to the node it is given
 * and adds a child node for every token it consumes. Unless it returns early on an error, it then
 * widens its parent's token range by its own, so ranges grow from the leaves toward the root. The
 * scanner and the tree being filled are fields shared by all these methods, so one Parser handles
 * one input at a time. Mismatches are recorded in the tree's Errors list, and Skipped is copied
 * from the scanner once parsing ends.
 */
using System;
using Weltezo.Menus;


namespace Weltezo.Menus.ActionScriptParser
{
    public class Parser
    {
        /// <summary>
        /// Source of tokens for every rule method. Parse calls Init with each new input before any
        /// rule method runs, and LookAhead and Scan then move through that input in grammar order.
        /// </summary>
        private Scanner scanner;
        /// <summary>
        /// Tree that receives errors from every rule method. It is the same object passed as the
        /// root node to ParseStart, and it is replaced on each Parse call.
        /// </summary>
        private ParseTree tree;

        /// <summary>
        /// The scanner is kept for the parser's lifetime and reused by every Parse call.
        /// </summary>
        public Parser(Scanner scanner)
        {
            this.scanner = scanner;
        }

        public ParseTree Parse (string input)
        {
            // A fresh tree per call, so nodes and errors from an earlier input don't carry over
            // into this result.
            tree = new ParseTree();
            return Parse(input, tree);
        }

        public ParseTree Parse (string input, ParseTree tree)
        {
            // Init must come before ParseStart, since every rule method reads tokens from the
            // scanner's current input.
            scanner.Init(input);
            // Stored in the field because the rule methods receive only their parent node, yet all
            // of them must be able to add to tree.Errors.
            this.tree = tree;
            // The tree itself is the root parent node, and the Start node becomes one of its
            // children. Nothing here clears a passed-in tree's existing nodes or errors, so a
            // reused tree keeps them and gains another Start node.
            this.ParseStart(tree);
            // Copied only after the whole input has been parsed, so it reflects what the scanner
            // skipped during this run.
            tree.Skipped = scanner.Skipped;
            // The same tree object that was passed in is returned, now filled. Callers check its
            // Errors to learn whether the input matched the grammar.
            return tree;
        }

        //FunctionOrProperty := (PROPERTYLINK | ID [ '[' {ArgumentExpression {',' ArgumentExpression}} ']' ] [ ':' [ '[' {Term {',' Term}} ']' ] [Term] ] )
        private void ParseFunctionOrProperty (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            // Every rule method begins this way. A node typed after the rule is made from the
            // scanner's token for that rule and attached to the parent at once, so it stays in the
            // tree even if the rule fails part way.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.FunctionOrProperty), "FunctionOrProperty");
            parent.Nodes.Add(result);
            //PROPERTYLINK | ID
            temp = scanner.LookAhead(new TokenType[]{TokenType.PROPERTYLINK, TokenType.ID});
            // The peeked token is not consumed here; each branch takes it with Scan. A
            // PROPERTYLINK stands alone, while an ID may carry an argument list and a COLON
            // suffix.
            switch(temp.Type)
            {
                case TokenType.ID:
                    temp = scanner.Scan(new TokenType[]{TokenType.ID});
                    // The terminal node is added before its type is checked, so a mismatched token
                    // still appears as a child of this node. Every terminal in this class follows
                    // this Scan, add, then check pattern.
                    node = result.CreateNode(temp, temp.ToString());
                    // UpdateRange widens this node's token to cover the consumed token, so the
                    // node's extent tracks everything parsed beneath it.
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.ID)
                    {
                        // Code 0x1001 is used wherever one named terminal was required. Line
                        // breaks are removed from the token text so the message stays on one line.
                        // On this early return, the parent's range is not widened by this node.
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.ID.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    //[ '[' {ArgumentExpression {',' ArgumentExpression}} ']']
                    temp = scanner.LookAhead(new TokenType[]{TokenType.OPENBRACKET});
                    // Optional argument list. It opens with OPENBRACKET, the same token type that
                    // opens a parenthesised Atom.
                    if (temp.Type == TokenType.OPENBRACKET)
                    {
                        temp = scanner.Scan(new TokenType[]{TokenType.OPENBRACKET});
                        node = result.CreateNode(temp, temp.ToString());
                        result.Token.UpdateRange(temp);
                        result.Nodes.Add(node);
                        if (temp.Type != TokenType.OPENBRACKET)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.OPENBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                            return;
                        }
                        // These are the tokens that can begin an ArgumentExpression: any BoolExpr
                        // starter plus OPENBRACE for an IntList. If none follows, the list is
                        // empty and CLOSEBRACKET is expected next.
                        temp = scanner.LookAhead(new TokenType[]{TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET, TokenType.OPENBRACE});
                        if (temp.Type == TokenType.NOT || temp.Type == TokenType.INT || temp.Type == TokenType.FLOAT || temp.Type == TokenType.STRING || temp.Type == TokenType.CHARLIST || temp.Type == TokenType.BOOL || temp.Type == TokenType.NULL || temp.Type == TokenType.PROPERTYLINK || temp.Type == TokenType.ID || temp.Type == TokenType.OPENBRACKET || temp.Type == TokenType.OPENBRACE)
                        {
                            // Arguments are full BoolExprs, so operators and bracketed groups may
                            // appear inside them.
                            ParseArgumentExpression(result);
                            temp = scanner.LookAhead(new TokenType[]{TokenType.COMMA});
                            // Each COMMA must be followed by another argument, so a trailing comma
                            // makes the next ArgumentExpression report 0x0002. Example: ID
                            // OPENBRACKET INT COMMA OPENBRACE INT CLOSEBRACE CLOSEBRACKET gives
                            // children ID, OPENBRACKET, ArgumentExpression, COMMA,
                            // ArgumentExpression, CLOSEBRACKET, and the second argument holds an
                            // IntList.
                            while (temp.Type == TokenType.COMMA)
                            {
                                temp = scanner.Scan(new TokenType[]{TokenType.COMMA});
                                node = result.CreateNode(temp, temp.ToString());
                                result.Token.UpdateRange(temp);
                                result.Nodes.Add(node);
                                if (temp.Type != TokenType.COMMA)
                                {
                                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.COMMA.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                                    return;
                                }
                                ParseArgumentExpression(result);
                                temp = scanner.LookAhead(new TokenType[]{TokenType.COMMA});
                            }
                        }
                        // Required once the opening bracket was taken, whether or not any
                        // arguments were found.
                        temp = scanner.Scan(new TokenType[]{TokenType.CLOSEBRACKET});
                        node = result.CreateNode(temp, temp.ToString());
                        result.Token.UpdateRange(temp);
                        result.Nodes.Add(node);
                        if (temp.Type != TokenType.CLOSEBRACKET)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CLOSEBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                            return;
                        }
                    }
                    //[ ':' [ '[' {Term {',' Term}} ']' ] [Term] ]
                    temp = scanner.LookAhead(new TokenType[]{TokenType.COLON});
                    // Optional suffix after COLON: a bracketed Term list, a single Term, both in
                    // that order, or neither.
                    if (temp.Type == TokenType.COLON)
                    {
                        temp = scanner.Scan(new TokenType[]{TokenType.COLON});
                        node = result.CreateNode(temp, temp.ToString());
                        result.Token.UpdateRange(temp);
                        result.Nodes.Add(node);
                        if (temp.Type != TokenType.COLON)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.COLON.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                            return;
                        }
                        temp = scanner.LookAhead(new TokenType[]{TokenType.OPENBRACKET});
                        // Example: COLON OPENBRACKET INT COMMA ID CLOSEBRACKET STRING adds COLON,
                        // OPENBRACKET, Term, COMMA, Term, CLOSEBRACKET and then a final Term to
                        // this node.
                        if (temp.Type == TokenType.OPENBRACKET)
                        {
                            temp = scanner.Scan(new TokenType[]{TokenType.OPENBRACKET});
                            node = result.CreateNode(temp, temp.ToString());
                            result.Token.UpdateRange(temp);
                            result.Nodes.Add(node);
                            if (temp.Type != TokenType.OPENBRACKET)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.OPENBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                                return;
                            }
                            // Only Term starters are accepted here. NOT, a parenthesised
                            // expression or an IntList cannot appear in this list, unlike in the
                            // argument list above.
                            temp = scanner.LookAhead(new TokenType[]{TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID});
                            if (temp.Type == TokenType.INT || temp.Type == TokenType.FLOAT || temp.Type == TokenType.STRING || temp.Type == TokenType.CHARLIST || temp.Type == TokenType.BOOL || temp.Type == TokenType.NULL || temp.Type == TokenType.PROPERTYLINK || temp.Type == TokenType.ID)
                            {
                                ParseTerm(result);
                                temp = scanner.LookAhead(new TokenType[]{TokenType.COMMA});
                                while (temp.Type == TokenType.COMMA)
                                {
                                    temp = scanner.Scan(new TokenType[]{TokenType.COMMA});
                                    node = result.CreateNode(temp, temp.ToString());
                                    result.Token.UpdateRange(temp);
                                    result.Nodes.Add(node);
                                    if (temp.Type != TokenType.COMMA)
                                    {
                                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.COMMA.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                                        return;
                                    }
                                    ParseTerm(result);
                                    temp = scanner.LookAhead(new TokenType[]{TokenType.COMMA});
                                }
                            }
                            // Closes the Term list; as with the argument list, it is required once
                            // the opening bracket was taken.
                            temp = scanner.Scan(new TokenType[]{TokenType.CLOSEBRACKET});
                            node = result.CreateNode(temp, temp.ToString());
                            result.Token.UpdateRange(temp);
                            result.Nodes.Add(node);
                            if (temp.Type != TokenType.CLOSEBRACKET)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CLOSEBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                                return;
                            }
                        }
                        //[Term]
                        temp = scanner.LookAhead(new TokenType[]{TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID});
                        // A Term that starts with an ID opens a nested FunctionOrProperty, which
                        // may take its own brackets and COLON suffix, so this suffix parses
                        // recursively.
                        if (temp.Type == TokenType.INT || temp.Type == TokenType.FLOAT || temp.Type == TokenType.STRING || temp.Type == TokenType.CHARLIST || temp.Type == TokenType.BOOL || temp.Type == TokenType.NULL || temp.Type == TokenType.PROPERTYLINK || temp.Type == TokenType.ID)
                        {
                            ParseTerm(result);
                        }
                    }
                    break;
                // A PROPERTYLINK takes no arguments or suffix; whatever follows it is left to the
                // caller.
                case TokenType.PROPERTYLINK:
                    temp = scanner.Scan(new TokenType[]{TokenType.PROPERTYLINK});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.PROPERTYLINK)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.PROPERTYLINK.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                default:
                    // Code 0x0002 is used when no alternative of a choice matched. Unlike the
                    // 0x1001 cases, the token is not consumed and control falls through to the
                    // range update below.
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                    break;
            }
            // Each rule hands its extent to its parent, so ranges grow from the innermost rule
            // outward.
            parent.Token.UpdateRange(result.Token);
        }

        //IntList := '{' INT {(',' | ';') INT} '}'
        private void ParseIntList (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            // Braced list of INT tokens; in this class it is reached only through
            // ArgumentExpression.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.IntList), "IntList");
            parent.Nodes.Add(result);
            //'{'
            temp = scanner.Scan(new TokenType[]{TokenType.OPENBRACE});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.OPENBRACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.OPENBRACE.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            //INT
            temp = scanner.Scan(new TokenType[]{TokenType.INT});
            // At least one INT is required. An empty pair of braces therefore reports 0x1001
            // expecting INT and returns without scanning the closing brace.
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.INT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.INT.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            //{(',' | ';') INT}
            temp = scanner.LookAhead(new TokenType[]{TokenType.COMMA, TokenType.SEMICOLON});
            // COMMA and SEMICOLON are interchangeable separators and may be mixed. Example:
            // OPENBRACE INT SEMICOLON INT COMMA INT CLOSEBRACE yields seven child nodes, one per
            // token, in input order.
            while(temp.Type == TokenType.COMMA || temp.Type == TokenType.SEMICOLON)
            {
                temp = scanner.LookAhead(new TokenType[]{TokenType.COMMA, TokenType.SEMICOLON});
                switch(temp.Type)
                {
                    case TokenType.COMMA:
                        temp = scanner.Scan(new TokenType[]{TokenType.COMMA});
                        node = result.CreateNode(temp, temp.ToString());
                        result.Token.UpdateRange(temp);
                        result.Nodes.Add(node);
                        if (temp.Type != TokenType.COMMA)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.COMMA.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                            return;
                        }
                        break;
                    case TokenType.SEMICOLON:
                        temp = scanner.Scan(new TokenType[]{TokenType.SEMICOLON});
                        node = result.CreateNode(temp, temp.ToString());
                        result.Token.UpdateRange(temp);
                        result.Nodes.Add(node);
                        if (temp.Type != TokenType.SEMICOLON)
                        {
                            tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.SEMICOLON.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                            return;
                        }
                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                        break;
                }
                // Each separator must be followed by an INT, so a trailing separator before the
                // closing brace reports 0x1001.
                temp = scanner.Scan(new TokenType[]{TokenType.INT});
                node = result.CreateNode(temp, temp.ToString());
                result.Token.UpdateRange(temp);
                result.Nodes.Add(node);
                if (temp.Type != TokenType.INT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.INT.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                    return;
                }
                temp = scanner.LookAhead(new TokenType[]{TokenType.COMMA, TokenType.SEMICOLON});
            }
            //'}'
            temp = scanner.Scan(new TokenType[]{TokenType.CLOSEBRACE});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            // Once the separators run out, the next token must close the list; anything else is
            // recorded as 0x1001 expecting CLOSEBRACE.
            if (temp.Type != TokenType.CLOSEBRACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CLOSEBRACE.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            parent.Token.UpdateRange(result.Token);
        }

        //Term := (INT | FLOAT | STRING | CHARLIST | BOOL | NULL | FunctionOrProperty)
        private void ParseTerm (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            // A literal token becomes a single child, while PROPERTYLINK and ID are passed to
            // FunctionOrProperty, which appends its own node under this one. Example: an INT gives
            // Term then INT, and an ID gives Term then FunctionOrProperty then ID.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Term), "Term");
            parent.Nodes.Add(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID});
            // Any token outside these eight types falls to the default branch, which records
            // 0x0002.
            switch(temp.Type)
            {
                case TokenType.INT:
                    temp = scanner.Scan(new TokenType[]{TokenType.INT});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.INT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.INT.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                case TokenType.FLOAT:
                    temp = scanner.Scan(new TokenType[]{TokenType.FLOAT});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.FLOAT)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.FLOAT.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                case TokenType.STRING:
                    temp = scanner.Scan(new TokenType[]{TokenType.STRING});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.STRING)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.STRING.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                case TokenType.CHARLIST:
                    temp = scanner.Scan(new TokenType[]{TokenType.CHARLIST});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.CHARLIST)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CHARLIST.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                case TokenType.BOOL:
                    temp = scanner.Scan(new TokenType[]{TokenType.BOOL});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.BOOL)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.BOOL.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                case TokenType.NULL:
                    temp = scanner.Scan(new TokenType[]{TokenType.NULL});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.NULL)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.NULL.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                case TokenType.PROPERTYLINK:
                case TokenType.ID:
                    // Both token types go to FunctionOrProperty, which scans the same token again,
                    // because the LookAhead here did not consume it.
                    ParseFunctionOrProperty(result);
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                    break;
            }
            parent.Token.UpdateRange(result.Token);
        }

        //BoolExpr := RelationExpr {BOOLOP RelationExpr}
        private void ParseBoolExpr (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            // This is the lowest-precedence level of the chain BoolExpr, RelationExpr, AddExpr,
            // MultExpr, NotExpr, Atom. Each level calls the next for its operands, so deeper
            // levels bind more tightly.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.BoolExpr), "BoolExpr");
            parent.Nodes.Add(result);
            ParseRelationExpr(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.BOOLEAN});
            // Operands and BOOLEAN operator tokens are stored flat, left to right, as siblings; no
            // nesting by associativity is built. Example: three RelationExprs joined by two
            // BOOLEAN tokens give five children.
            while (temp.Type == TokenType.BOOLEAN)
            {
                temp = scanner.Scan(new TokenType[]{TokenType.BOOLEAN});
                node = result.CreateNode(temp, temp.ToString());
                result.Token.UpdateRange(temp);
                result.Nodes.Add(node);
                // On a mismatch the method returns before parsing the right operand, and its range
                // is not passed to the parent.
                if (temp.Type != TokenType.BOOLEAN)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.BOOLEAN.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                    return;
                }
                ParseRelationExpr(result);
                temp = scanner.LookAhead(new TokenType[]{TokenType.BOOLEAN});
            }
            parent.Token.UpdateRange(result.Token);
        }

        //RelationExpr := AddExpr {RELOP AddExpr}
        private void ParseRelationExpr (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.RelationExpr), "RelationExpr");
            parent.Nodes.Add(result);
            // Same shape as BoolExpr one level down, with RELATIONAL as the operator token.
            // Chained comparisons, such as three AddExprs joined by two RELATIONAL tokens, are
            // accepted as one flat list.
            ParseAddExpr(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.RELATIONAL});
            while (temp.Type == TokenType.RELATIONAL)
            {
                temp = scanner.Scan(new TokenType[]{TokenType.RELATIONAL});
                node = result.CreateNode(temp, temp.ToString());
                result.Token.UpdateRange(temp);
                result.Nodes.Add(node);
                if (temp.Type != TokenType.RELATIONAL)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.RELATIONAL.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                    return;
                }
                ParseAddExpr(result);
                temp = scanner.LookAhead(new TokenType[]{TokenType.RELATIONAL});
            }
            parent.Token.UpdateRange(result.Token);
        }

        //AddExpr := MultExpr {PLUSMINUS MultExpr}
        private void ParseAddExpr (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.AddExpr), "AddExpr");
            parent.Nodes.Add(result);
            // Operands are MultExprs, so MULTDIV groups before PLUSMINUS. Example: INT PLUSMINUS
            // INT MULTDIV INT gives AddExpr children MultExpr, PLUSMINUS, MultExpr, and the second
            // MultExpr holds the INT MULTDIV INT part.
            ParseMultExpr(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.PLUSMINUS});
            while (temp.Type == TokenType.PLUSMINUS)
            {
                temp = scanner.Scan(new TokenType[]{TokenType.PLUSMINUS});
                node = result.CreateNode(temp, temp.ToString());
                result.Token.UpdateRange(temp);
                result.Nodes.Add(node);
                if (temp.Type != TokenType.PLUSMINUS)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.PLUSMINUS.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                    return;
                }
                ParseMultExpr(result);
                temp = scanner.LookAhead(new TokenType[]{TokenType.PLUSMINUS});
            }
            parent.Token.UpdateRange(result.Token);
        }

        //MultExpr := NotExpr {MULTDIV NotExpr}
        private void ParseMultExpr (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.MultExpr), "MultExpr");
            parent.Nodes.Add(result);
            // This is the tightest binary level. Operands are NotExprs, so a leading NOT applies
            // to a single Atom rather than to the whole product.
            ParseNotExpr(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.MULTDIV});
            while (temp.Type == TokenType.MULTDIV)
            {
                temp = scanner.Scan(new TokenType[]{TokenType.MULTDIV});
                node = result.CreateNode(temp, temp.ToString());
                result.Token.UpdateRange(temp);
                result.Nodes.Add(node);
                if (temp.Type != TokenType.MULTDIV)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.MULTDIV.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                    return;
                }
                ParseNotExpr(result);
                temp = scanner.LookAhead(new TokenType[]{TokenType.MULTDIV});
            }
            parent.Token.UpdateRange(result.Token);
        }

        //NotExpr := ['!'] Atom
        private void ParseNotExpr (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.NotExpr), "NotExpr");
            parent.Nodes.Add(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.NOT});
            // At most one NOT is taken. Atom's lookahead does not include NOT, so two NOT tokens
            // in a row end in a 0x0002 error from Atom. Bracketing the inner one, as in NOT
            // OPENBRACKET NOT ID CLOSEBRACKET, is accepted.
            if (temp.Type == TokenType.NOT)
            {
                temp = scanner.Scan(new TokenType[]{TokenType.NOT});
                node = result.CreateNode(temp, temp.ToString());
                result.Token.UpdateRange(temp);
                result.Nodes.Add(node);
                if (temp.Type != TokenType.NOT)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.NOT.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                    return;
                }
            }
            // Runs after the optional NOT, so a NotExpr holds one Atom, with or without a NOT node
            // before it.
            ParseAtom(result);
            parent.Token.UpdateRange(result.Token);
        }

        //Atom := ( Term | '(' Expression ')' )
        private void ParseAtom (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Atom), "Atom");
            parent.Nodes.Add(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET});
            // An Atom is either a Term or a bracketed Expression. The bracketed form re-enters the
            // chain at its lowest level, and this recursion is how grouping overrides precedence.
            switch(temp.Type)
            {
                case TokenType.INT:
                case TokenType.FLOAT:
                case TokenType.STRING:
                case TokenType.CHARLIST:
                case TokenType.BOOL:
                case TokenType.ID:
                case TokenType.NULL:
                case TokenType.PROPERTYLINK:
                    ParseTerm(result);
                    break;
                case TokenType.OPENBRACKET:
                    temp = scanner.Scan(new TokenType[]{TokenType.OPENBRACKET});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.OPENBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.OPENBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    // The inner expression gets its own Expression node, and then the closing
                    // bracket is required.
                    ParseExpression(result);
                    temp = scanner.Scan(new TokenType[]{TokenType.CLOSEBRACKET});
                    node = result.CreateNode(temp, temp.ToString());
                    result.Token.UpdateRange(temp);
                    result.Nodes.Add(node);
                    if (temp.Type != TokenType.CLOSEBRACKET)
                    {
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CLOSEBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                        return;
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                    break;
            }
            parent.Token.UpdateRange(result.Token);
        }

        //Expression := BoolExpr
        private void ParseExpression (ParseNode parent)
        {
            // Adds an Expression node over a BoolExpr. ArgumentExpression calls ParseBoolExpr
            // directly, so argument subtrees lack this wrapper.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Expression), "Expression");
            parent.Nodes.Add(result);
            // No token is consumed here directly, so this method has no error path of its own.
            ParseBoolExpr(result);
            parent.Token.UpdateRange(result.Token);
        }

        //ArgumentExpression := (BoolExpr | IntList)
        private void ParseArgumentExpression (ParseNode parent)
        {
            Token temp;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.ArgumentExpression), "ArgumentExpression");
            parent.Nodes.Add(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET, TokenType.OPENBRACE});
            // OPENBRACE selects an IntList, and any other expression starter goes to BoolExpr. The
            // two start sets don't overlap, so one peeked token decides the branch.
            switch(temp.Type)
            {
                case TokenType.NOT:
                case TokenType.INT:
                case TokenType.FLOAT:
                case TokenType.STRING:
                case TokenType.CHARLIST:
                case TokenType.BOOL:
                case TokenType.ID:
                case TokenType.OPENBRACKET:
                case TokenType.NULL:
                case TokenType.PROPERTYLINK:
                    ParseBoolExpr(result);
                    break;
                case TokenType.OPENBRACE:
                    ParseIntList(result);
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                    break;
            }
            parent.Token.UpdateRange(result.Token);
        }

        //Block := '{' {(Conditional | Using | Expression ';' {Expression ';' })} '}'
        private void ParseBlock (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Block), "Block");
            parent.Nodes.Add(result);
            //'{'
            temp = scanner.Scan(new TokenType[]{TokenType.OPENBRACE});
            // A Block must begin with OPENBRACE. Otherwise 0x1001 is recorded and the method
            // returns, leaving the unexpected token as this node's only child.
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.OPENBRACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.OPENBRACE.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            //{(Conditional | Using | Expression ';' {Expression ';' })}
            temp = scanner.LookAhead(new TokenType[]{TokenType.IF, TokenType.USING, TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET});
            // Repeats while the next token can begin a Conditional, a Using or an expression. An
            // empty block, OPENBRACE followed by CLOSEBRACE, skips the loop entirely.
            while(temp.Type == TokenType.IF || temp.Type == TokenType.USING || temp.Type == TokenType.NOT || temp.Type == TokenType.INT || temp.Type == TokenType.FLOAT || temp.Type == TokenType.STRING || temp.Type == TokenType.CHARLIST || temp.Type == TokenType.BOOL || temp.Type == TokenType.NULL || temp.Type == TokenType.PROPERTYLINK || temp.Type == TokenType.ID || temp.Type == TokenType.OPENBRACKET)
            {
                temp = scanner.LookAhead(new TokenType[]{TokenType.IF, TokenType.USING, TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET});
                switch(temp.Type)
                {
                    case TokenType.IF:
                        ParseConditional(result);
                        break;
                    case TokenType.USING:
                        ParseUsing(result);
                        break;
                    case TokenType.NOT:
                    case TokenType.INT:
                    case TokenType.FLOAT:
                    case TokenType.STRING:
                    case TokenType.CHARLIST:
                    case TokenType.BOOL:
                    case TokenType.ID:
                    case TokenType.OPENBRACKET:
                    case TokenType.NULL:
                    case TokenType.PROPERTYLINK:
                        // This inner loop handles a run of consecutive expression statements. Each
                        // Expression must be followed by a SEMICOLON, while Conditional and Using
                        // take none.
                        do
                        {
                            ParseExpression(result);
                            temp = scanner.Scan(new TokenType[]{TokenType.SEMICOLON});
                            node = result.CreateNode(temp, temp.ToString());
                            result.Token.UpdateRange(temp);
                            result.Nodes.Add(node);
                            // A missing SEMICOLON abandons the whole Block: the closing brace is
                            // not scanned and control returns to whichever rule called ParseBlock.
                            if (temp.Type != TokenType.SEMICOLON)
                            {
                                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.SEMICOLON.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                                return;
                            }
                            // This re-peek uses only expression starters, so an IF or USING ends
                            // the inner loop and the outer loop dispatches it.
                            temp = scanner.LookAhead(new TokenType[]{TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET});
                        }while(temp.Type == TokenType.NOT || temp.Type == TokenType.INT || temp.Type == TokenType.FLOAT || temp.Type == TokenType.STRING || temp.Type == TokenType.CHARLIST || temp.Type == TokenType.BOOL || temp.Type == TokenType.NULL || temp.Type == TokenType.PROPERTYLINK || temp.Type == TokenType.ID || temp.Type == TokenType.OPENBRACKET);
                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                        break;
                }
                // Refreshes the peek for the outer loop condition after whichever statement form
                // just ran.
                temp = scanner.LookAhead(new TokenType[]{TokenType.IF, TokenType.USING, TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET});
            }
            //'}'
            temp = scanner.Scan(new TokenType[]{TokenType.CLOSEBRACE});
            // Reached once the next token starts no statement; it must be CLOSEBRACE.
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.CLOSEBRACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CLOSEBRACE.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            parent.Token.UpdateRange(result.Token);
        }

        //Conditional := 'if' '(' Expression ')' Block ['else' Block]
        private void ParseConditional (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            // The form is IF OPENBRACKET Expression CLOSEBRACKET Block, then an optional ELSE
            // Block. Both bodies go through ParseBlock, so both need braces.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Conditional), "Conditional");
            parent.Nodes.Add(result);
            //'if'
            temp = scanner.Scan(new TokenType[]{TokenType.IF});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.IF)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.IF.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            //'('
            temp = scanner.Scan(new TokenType[]{TokenType.OPENBRACKET});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.OPENBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.OPENBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            // The condition is a full Expression, so any operator level may appear between the
            // brackets.
            ParseExpression(result);
            //')'
            temp = scanner.Scan(new TokenType[]{TokenType.CLOSEBRACKET});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.CLOSEBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CLOSEBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            // Errors inside the body Block are only recorded; this method goes on to check for
            // ELSE either way.
            ParseBlock(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.ELSE});
            // ELSE must be followed directly by a Block, so an else-if needs the inner IF wrapped
            // in braces. An IF right after ELSE reports 0x1001 expecting OPENBRACE.
            if (temp.Type == TokenType.ELSE)
            {
                temp = scanner.Scan(new TokenType[]{TokenType.ELSE});
                node = result.CreateNode(temp, temp.ToString());
                result.Token.UpdateRange(temp);
                result.Nodes.Add(node);
                if (temp.Type != TokenType.ELSE)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.ELSE.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                    return;
                }
                ParseBlock(result);
            }
            parent.Token.UpdateRange(result.Token);
        }

        //Using := 'using' '(' FunctionOrProperty ')' Block
        private void ParseUsing (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            // The form is USING OPENBRACKET FunctionOrProperty CLOSEBRACKET Block. The bracketed
            // part is a single FunctionOrProperty, not an Expression, so a literal there gets
            // 0x0002 and an operator after the ID gets 0x1001 expecting CLOSEBRACKET.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Using), "Using");
            parent.Nodes.Add(result);
            //'using'
            temp = scanner.Scan(new TokenType[]{TokenType.USING});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.USING)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.USING.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            //'('
            temp = scanner.Scan(new TokenType[]{TokenType.OPENBRACKET});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.OPENBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.OPENBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            // Errors inside FunctionOrProperty don't stop this method; it still expects
            // CLOSEBRACKET next.
            ParseFunctionOrProperty(result);
            //')'
            temp = scanner.Scan(new TokenType[]{TokenType.CLOSEBRACKET});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.CLOSEBRACKET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.CLOSEBRACKET.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            ParseBlock(result);
            parent.Token.UpdateRange(result.Token);
        }

        //Statement := (Conditional | Using | Expression)
        private void ParseStatement (ParseNode parent)
        {
            Token temp;
            // A single top-level statement. Unlike inside a Block, an expression here takes no
            // SEMICOLON, and Start expects EOF right after it.
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Statement), "Statement");
            parent.Nodes.Add(result);
            temp = scanner.LookAhead(new TokenType[]{TokenType.IF, TokenType.USING, TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET});
            switch(temp.Type)
            {
                case TokenType.IF:
                    ParseConditional(result);
                    break;
                case TokenType.USING:
                    ParseUsing(result);
                    break;
                case TokenType.NOT:
                case TokenType.INT:
                case TokenType.FLOAT:
                case TokenType.STRING:
                case TokenType.CHARLIST:
                case TokenType.BOOL:
                case TokenType.ID:
                case TokenType.OPENBRACKET:
                case TokenType.NULL:
                case TokenType.PROPERTYLINK:
                    ParseExpression(result);
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                    break;
            }
            parent.Token.UpdateRange(result.Token);
        }

        //Start := (Statement | Block) EOF
        private void ParseStart (ParseNode parent)
        {
            Token temp;
            ParseNode node;
            ParseNode result = parent.CreateNode(scanner.GetToken(TokenType.Start), "Start");
            parent.Nodes.Add(result);
            // OPENBRACE selects a Block and every other listed starter selects a Statement.
            // Several statements at top level must therefore be enclosed in a Block.
            temp = scanner.LookAhead(new TokenType[]{TokenType.IF, TokenType.USING, TokenType.NOT, TokenType.INT, TokenType.FLOAT, TokenType.STRING, TokenType.CHARLIST, TokenType.BOOL, TokenType.NULL, TokenType.PROPERTYLINK, TokenType.ID, TokenType.OPENBRACKET, TokenType.OPENBRACE});
            switch(temp.Type)
            {
                case TokenType.IF:
                case TokenType.USING:
                case TokenType.NOT:
                case TokenType.INT:
                case TokenType.FLOAT:
                case TokenType.STRING:
                case TokenType.CHARLIST:
                case TokenType.BOOL:
                case TokenType.ID:
                case TokenType.OPENBRACKET:
                case TokenType.NULL:
                case TokenType.PROPERTYLINK:
                    ParseStatement(result);
                    break;
                case TokenType.OPENBRACE:
                    ParseBlock(result);
                    break;
                default:
                    // Any other first token records 0x0002, and the EOF check below still runs.
                    tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found.", 0x0002, 0, temp.StartPos, temp.StartPos, temp.Length));
                    break;
            }
            // Trailing input after the statement or block, such as a SEMICOLON after a top-level
            // expression, is the token checked here and fails with 0x1001 expecting EOF.
            temp = scanner.Scan(new TokenType[]{TokenType.EOF});
            node = result.CreateNode(temp, temp.ToString());
            result.Token.UpdateRange(temp);
            result.Nodes.Add(node);
            if (temp.Type != TokenType.EOF)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + temp.Text.Replace("\n", "") + "' found. Expected " + TokenType.EOF.ToString(), 0x1001, 0, temp.StartPos, temp.StartPos, temp.Length));
                return;
            }
            // The root's range is widened last, and only when EOF matched.
            parent.Token.UpdateRange(result.Token);
        }
    }
}
