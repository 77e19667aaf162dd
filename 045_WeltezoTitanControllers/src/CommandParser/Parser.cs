/*
 * Turns a command string into a ParseTree using LL(1) recursive descent, with one private method
 * per grammar rule. Each rule method creates a node for its rule under the caller's node. It peeks
 * at the next token with scanner.LookAhead to choose an alternative, consumes terminals with
 * scanner.Scan, and folds each child's token into the node's range with UpdateRange. The public
 * Parse overloads load the scanner, point the shared tree field at the tree to fill, and start at
 * ParseStart, with the tree itself as the root parent. Errors are appended to tree.Errors instead
 * of thrown, so one call may report several problems.
 */
using System;
using Weltezo.Menus.ActionScriptParser;

namespace Weltezo.Titan.Controllers.CommandParser
{
	/// <summary>
	/// Parser based on a lot of LL1 recursive decent functions.
	/// </summary>
	public class Parser
	{
		// Scanner used to find the tokens.
		private Scanner scanner;
		
		// Parsetree to build.
		private ParseTree tree;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="scanner">Scanner to use for tokenizing.</param>
		public Parser(Scanner scanner)
		{
			// The scanner is kept for the parser's lifetime and loaded again by each Parse call,
			// so one Parser can parse many inputs in turn; every rule method reads tokens from
			// this same instance.
			this.scanner = scanner;
		}

		#region Parse Functions

		/// <summary>
		/// Parse the given input with a new tree.
		/// </summary>
		/// <param name="input">The string to parse.</param>
		/// <returns>Parsetree representing the given input.</returns>
		public ParseTree Parse(string input)
		{
			// A new tree per call keeps nodes and errors from an earlier parse out of the result;
			// the overload below does the actual work and overwrites the tree field again with
			// this same tree.
			tree = new ParseTree();
			// Because the tree field is shared state written by every rule method, calls on one
			// Parser instance run one after another against whichever tree was set last.
			return Parse(input, tree);
		}

		/// <summary>
		/// Parse the given input with the given tree.
		/// </summary>
		/// <param name="input">Input to parse.</param>
		/// <param name="tree">Tree to use.</param>
		/// <returns>Parsetree representing the given input.</returns>
		public ParseTree Parse(string input, ParseTree tree)
		{
			// Loading the input has to come before ParseStart, because every rule method peeks and
			// scans through this scanner and none of them reloads it.
			scanner.Init(input);

			// Initialize the parsetree.
			this.tree = tree;

			// Enter recursive decent by starting at Start symbol.
			ParseStart(tree);

			// Copied only after the whole descent, once the scanner has passed over the input, so
			// the tree holds whatever the scanner gathered in Skipped during this parse.
			tree.Skipped = scanner.Skipped;

			// The tree is returned even when tree.Errors is not empty; callers must inspect
			// Errors, because no rule method throws on bad input.
			return tree;
		}

		// Parse recursive decent methods as defined in the grammar rules.


		private void ParseNumber(ParseNode parent)
		{
			// Number is DIGIT+. The node is created from a Number-typed token from GetToken, then
			// the loop scans one DIGIT, adds it as a leaf and repeats while LookAhead still shows
			// DIGIT. The first scan is unconditional, so a caller that reaches here without a
			// DIGIT next gets error 0x1001 from this method.
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Number), "Number");
			parent.Nodes.Add(node);

			Token t;
			ParseNode snode;

			do
			{
				// The leaf is added before the type check, so on a mismatch the unexpected token
				// still ends up as a child of this Number node.
				t = this.scanner.Scan(TokenType.DIGIT);
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.DIGIT))
				{
					// Error 0x1001 is used wherever a scanned token is not the terminal the rule
					// requires; the message strips newlines from the token text and carries its
					// start position and length. Returning here skips the parent range update at
					// the end.
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DIGIT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				// DIGIT+
				t = this.scanner.LookAhead(TokenType.DIGIT);
			}
			while ((t.Type == TokenType.DIGIT));

			// Reached only after a clean run of digits. Example: DIGIT DIGIT SEMICOLON gives two
			// DIGIT leaves, and the loop stops at SEMICOLON without consuming it, leaving it for
			// ParseStart.
			parent.Token.UpdateRange(node.Token);
		}

		/// <summary>
		/// Float accepts DIGIT+ [DOT DIGIT+] or DOT DIGIT+, chosen by one token of lookahead. Trace
		/// for DIGIT DOT DIGIT: the DIGIT case scans the integer digits, sees DOT, scans it, then
		/// scans the fraction digits, leaving three leaves under one Float node.
		/// </summary>
		private void ParseFloat(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Float), "Float");
			parent.Nodes.Add(node);

			// This is only a peek; nothing is consumed until one of the cases scans, so the
			// default case leaves the offending token in place for the caller.
			Token t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
			switch (t.Type)
			{
				case TokenType.DIGIT:
				{
					Token t1;
					ParseNode snode;

					// The integer loop is entered without a further check because the switch has
					// already seen DIGIT as the next token.
					do
					{
						t1 = this.scanner.Scan(TokenType.DIGIT);
						snode = node.CreateNode(t1, t1.ToString());
						node.Token.UpdateRange(t1);
						node.Nodes.Add(snode);
						if ((t1.Type != TokenType.DIGIT))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t1.Text.Replace("\n", "") + "' found. Expected " + TokenType.DIGIT.ToString(), 0x1001, 0, t1.StartPos, t1.StartPos, t1.Length));
							return;
						}

						// DIGIT+
						t1 = this.scanner.LookAhead(TokenType.DIGIT);
					}
					while ((t1.Type == TokenType.DIGIT));


					// [ DOT DIGIT+ ]
					t1 = this.scanner.LookAhead(TokenType.DOT);
					// The fraction is optional in this case: if no DOT follows the integer digits,
					// the Float ends there with only DIGIT leaves.
					if ((t1.Type == TokenType.DOT))
					{

						t1 = this.scanner.Scan(TokenType.DOT);
						snode = node.CreateNode(t1, t1.ToString());
						node.Token.UpdateRange(t1);
						node.Nodes.Add(snode);
						if ((t1.Type != TokenType.DOT))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t1.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t1.StartPos, t1.StartPos, t1.Length));
							return;
						}

						// DIGIT+
						do
						{
							// Once a DOT has been taken at least one DIGIT must follow; a DOT
							// followed by anything else records 0x1001 and ends the Float at the
							// DOT.
							t1 = this.scanner.Scan(TokenType.DIGIT);
							snode = node.CreateNode(t1, t1.ToString());
							node.Token.UpdateRange(t1);
							node.Nodes.Add(snode);
							if ((t1.Type != TokenType.DIGIT))
							{
								this.tree.Errors.Add(new ParseError("Unexpected token '" + t1.Text.Replace("\n", "") + "' found. Expected " + TokenType.DIGIT.ToString(), 0x1001, 0, t1.StartPos, t1.StartPos, t1.Length));
								return;
							}

							// DIGIT+
							t1 = this.scanner.LookAhead(TokenType.DIGIT);
						}
						while ((t1.Type == TokenType.DIGIT));
					}
				}
					break;
				// A Float may begin with DOT, in which case the integer part is absent but the
				// fraction digits are required.
				case TokenType.DOT:
				{
					Token t1;
					ParseNode snode;


					t1 = this.scanner.Scan(TokenType.DOT);
					snode = node.CreateNode(t1, t1.ToString());
					node.Token.UpdateRange(t1);
					node.Nodes.Add(snode);
					if ((t1.Type != TokenType.DOT))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t1.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t1.StartPos, t1.StartPos, t1.Length));
						return;
					}

					// DIGIT+
					do
					{
						t1 = this.scanner.Scan(TokenType.DIGIT);
						snode = node.CreateNode(t1, t1.ToString());
						node.Token.UpdateRange(t1);
						node.Nodes.Add(snode);
						if ((t1.Type != TokenType.DIGIT))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t1.Text.Replace("\n", "") + "' found. Expected " + TokenType.DIGIT.ToString(), 0x1001, 0, t1.StartPos, t1.StartPos, t1.Length));
							return;
						}

						// DIGIT+
						t1 = this.scanner.LookAhead(TokenType.DIGIT);
					}
					while ((t1.Type == TokenType.DIGIT));
				}
					break;
				default:
				{
					// Error 0x0002 is used where no alternative matches the lookahead. Unlike the
					// 0x1001 cases it does not return, so the empty Float node stays in the tree
					// and the parent range is still updated below.
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Same shape as the DIGIT case of ParseFloat, DIGIT+ [DOT DIGIT+], under a
		/// DotSeperatedInts node; there is no DOT-first alternative, so the first token must be
		/// DIGIT.
		/// </summary>
		private void ParseDotSeperatedInts(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.DotSeperatedInts), "DotSeperatedInts");
			parent.Nodes.Add(node);

			Token t;
			ParseNode snode;

			do
			{
				t = this.scanner.Scan(TokenType.DIGIT);
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.DIGIT))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DIGIT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				// DIGIT+
				t = this.scanner.LookAhead(TokenType.DIGIT);
			}
			while ((t.Type == TokenType.DIGIT));


			// [ DOT DIGIT+ ]
			t = this.scanner.LookAhead(TokenType.DOT);
			// At most one DOT group is read: DIGIT DOT DIGIT DOT DIGIT stops before the second DOT
			// and leaves it for whatever runs next.
			if ((t.Type == TokenType.DOT))
			{

				t = this.scanner.Scan(TokenType.DOT);
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.DOT))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				// DIGIT+
				do
				{
					t = this.scanner.Scan(TokenType.DIGIT);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.DIGIT))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DIGIT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}

					// DIGIT+
					t = this.scanner.LookAhead(TokenType.DIGIT);
				}
				while ((t.Type == TokenType.DIGIT));

			}

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// A single PLUS or MINUS leaf. Its one caller, ParseSetLevel, peeks for PLUS or MINUS
		/// before calling, so on that path the switch finds a match.
		/// </summary>
		private void ParsePlusMinus(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.PlusMinus), "PlusMinus");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.PLUS, TokenType.MINUS);
			switch (t.Type)
			{
				case TokenType.PLUS:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.PLUS);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.PLUS))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.PLUS.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.MINUS:
				{
					ParseNode snode1;

					t = this.scanner.Scan(TokenType.MINUS);
					snode1 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode1);
					if ((t.Type != TokenType.MINUS))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.MINUS.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Takes exactly one of the eight terminals I, P, C, G, B, E, S and FX as the node's only
		/// leaf. Every case follows the same scan, attach and check steps, so adding a terminal
		/// means extending both the LookAhead list and the switch, and also the selector lists in
		/// ParseTimeParams.
		/// </summary>
		private void ParseIpcgbes(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Ipcgbes), "Ipcgbes");
			parent.Nodes.Add(node);

			// The LookAhead arguments list the tokens this rule may start with; any other next
			// token falls to the default case and is reported with 0x0002.
			Token t = this.scanner.LookAhead(TokenType.I, TokenType.P, TokenType.C, TokenType.G, TokenType.B, TokenType.E, TokenType.S, TokenType.FX);
			switch (t.Type)
			{
				case TokenType.I:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.I);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.I))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.I.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.P:
				{
					ParseNode snode1;

					t = this.scanner.Scan(TokenType.P);
					snode1 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode1);
					if ((t.Type != TokenType.P))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.P.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.C:
				{
					ParseNode snode2;

					t = this.scanner.Scan(TokenType.C);
					snode2 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode2);
					if ((t.Type != TokenType.C))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.C.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.G:
				{
					ParseNode snode3;

					t = this.scanner.Scan(TokenType.G);
					snode3 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode3);
					if ((t.Type != TokenType.G))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.G.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.B:
				{
					ParseNode snode4;

					t = this.scanner.Scan(TokenType.B);
					snode4 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode4);
					if ((t.Type != TokenType.B))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.B.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.E:
				{
					ParseNode snode5;

					t = this.scanner.Scan(TokenType.E);
					snode5 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode5);
					if ((t.Type != TokenType.E))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.E.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.S:
				{
					ParseNode snode6;

					t = this.scanner.Scan(TokenType.S);
					snode6 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode6);
					if ((t.Type != TokenType.S))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.S.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.FX:
				{
					ParseNode snode7;

					t = this.scanner.Scan(TokenType.FX);
					snode7 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode7);
					if ((t.Type != TokenType.FX))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.FX.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Takes one of the six terminals ATA, ATB, ATC, ATD, ATE and ATL as a single leaf.
		/// ParseTimeParams chooses between this rule and ParseIpcgbes by which of the two token
		/// sets the next token is in, so that choice works only while the sets share no token.
		/// </summary>
		private void ParseWheelAts(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.WheelAts), "WheelAts");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.ATA, TokenType.ATB, TokenType.ATC, TokenType.ATD, TokenType.ATE, TokenType.ATL);
			switch (t.Type)
			{
				case TokenType.ATA:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.ATA);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.ATA))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ATA.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.ATB:
				{
					ParseNode snode1;

					t = this.scanner.Scan(TokenType.ATB);
					snode1 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode1);
					if ((t.Type != TokenType.ATB))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ATB.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.ATC:
				{
					ParseNode snode2;

					t = this.scanner.Scan(TokenType.ATC);
					snode2 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode2);
					if ((t.Type != TokenType.ATC))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ATC.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.ATD:
				{
					ParseNode snode3;

					t = this.scanner.Scan(TokenType.ATD);
					snode3 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode3);
					if ((t.Type != TokenType.ATD))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ATD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.ATE:
				{
					ParseNode snode4;

					t = this.scanner.Scan(TokenType.ATE);
					snode4 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode4);
					if ((t.Type != TokenType.ATE))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ATE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.ATL:
				{
					ParseNode snode5;

					t = this.scanner.Scan(TokenType.ATL);
					snode5 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode5);
					if ((t.Type != TokenType.ATL))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ATL.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Separator between two time ranges in ParseTimeValues and ParseCueTimeValues. Either AT
		/// or SLASH is accepted and the leaf records which one appeared. Example: DIGIT AT DIGIT in
		/// a time value parses as TimeRange, Slash with an AT leaf, TimeRange.
		/// </summary>
		private void ParseSlash(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Slash), "Slash");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.AT, TokenType.SLASH);
			switch (t.Type)
			{
				case TokenType.AT:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.AT);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.AT))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.SLASH:
				{
					ParseNode snode1;

					t = this.scanner.Scan(TokenType.SLASH);
					snode1 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode1);
					if ((t.Type != TokenType.SLASH))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.SLASH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// GROUP followed by a required Number. If GROUP is missing the method returns at once
		/// without reading the Number. Errors inside the Number are recorded by ParseNumber, and
		/// this method still widens the parent range afterwards.
		/// </summary>
		private void ParseGroup(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Group), "Group");
			parent.Nodes.Add(node);

			// GROUP is scanned without a prior peek; ParseGroupSet is the only caller, and it is
			// reached only from the GROUP case of ParseChannelOrGroupSet.
			Token t = this.scanner.Scan(TokenType.GROUP);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.GROUP))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.GROUP.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParseNumber(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Handles a channel selection that starts with DOT or THROUGH instead of a number. Forms:
		/// DOT on its own, DOT Number with an optional THROUGH end, DOT THROUGH DOT Number, or
		/// THROUGH DOT Number. A lone DOT is a complete selection and gives a node with one leaf.
		/// </summary>
		private void ParseCurrentSelection(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CurrentSelection), "CurrentSelection");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DOT);
			switch (t.Type)
			{
				case TokenType.DOT:
				{
					// DOT
					ParseNode snode;

					t = this.scanner.Scan(TokenType.DOT);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.DOT))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}

					// [ Number [ THROUGH [ Number | DOT Number ] ] | THROUGH DOT Number ]
					t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
					// Everything after the first DOT is optional, so DOT followed by a token
					// outside THROUGH and DIGIT ends here.
					if (((t.Type == TokenType.THROUGH) || (t.Type == TokenType.DIGIT)))
					{

						t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
						switch (t.Type)
						{
							case TokenType.DIGIT:
							{
								this.ParseNumber(node);

								// [ THROUGH [ Number | DOT Number ] ]
								t = this.scanner.LookAhead(TokenType.THROUGH);
								// Example: DOT DIGIT THROUGH DOT DIGIT takes this DIGIT case, then
								// THROUGH, then the DOT case below, giving children DOT, Number,
								// THROUGH, DOT, Number in that order.
								if ((t.Type == TokenType.THROUGH))
								{

									t = this.scanner.Scan(TokenType.THROUGH);
									ParseNode snode1;
									snode1 = node.CreateNode(t, t.ToString());
									node.Token.UpdateRange(t);
									node.Nodes.Add(snode1);
									if ((t.Type != TokenType.THROUGH))
									{
										this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
										return;
									}

									t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
									// The range end after THROUGH is optional in this path, so DOT
									// Number THROUGH with nothing suitable after it is accepted
									// without an error.
									if (((t.Type == TokenType.DIGIT) || (t.Type == TokenType.DOT)))
									{

										t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
										switch (t.Type)
										{
											case TokenType.DIGIT:
											{
												this.ParseNumber(node);
											}
												break;
											case TokenType.DOT:
											{
												ParseNode snode2;

												t = this.scanner.Scan(TokenType.DOT);
												snode2 = node.CreateNode(t, t.ToString());
												node.Token.UpdateRange(t);
												node.Nodes.Add(snode2);
												if ((t.Type != TokenType.DOT))
												{
													this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
													return;
												}

												this.ParseNumber(node);
											}
												break;
											default:
											{
												this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
											}
												break;
										}
									}
								}
							}
								break;
							// DOT THROUGH: here the DOT and Number after THROUGH are both required
							// and are scanned without lookahead, so a missing DOT reports 0x1001.
							case TokenType.THROUGH:
							{
								// THROUGH DOT Number
								ParseNode snode3;

								t = this.scanner.Scan(TokenType.THROUGH);
								snode3 = node.CreateNode(t, t.ToString());
								node.Token.UpdateRange(t);
								node.Nodes.Add(snode3);
								if ((t.Type != TokenType.THROUGH))
								{
									this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
									return;
								}

								ParseNode snode4;

								t = this.scanner.Scan(TokenType.DOT);
								snode4 = node.CreateNode(t, t.ToString());
								node.Token.UpdateRange(t);
								node.Nodes.Add(snode4);
								if ((t.Type != TokenType.DOT))
								{
									this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
									return;
								}

								this.ParseNumber(node);
							}
								break;
							default:
							{
								this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
							}
								break;
						}
					}
				}
					break;
				// THROUGH as the very first token: the selection has no start value and must end
				// with DOT Number, otherwise the missing DOT reports 0x1001 and the method
				// returns.
				case TokenType.THROUGH:
				{
					// THROUGH
					ParseNode snode5;

					t = this.scanner.Scan(TokenType.THROUGH);
					snode5 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode5);
					if ((t.Type != TokenType.THROUGH))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}

					// THROUGH DOT INT
					ParseNode snode6;

					t = this.scanner.Scan(TokenType.DOT);
					snode6 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode6);
					if ((t.Type != TokenType.DOT))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}

					this.ParseNumber(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Channel selection that starts with a Number; ChannelSet sends DIGIT here and DOT or
		/// THROUGH to ParseCurrentSelection. After the first Number it optionally takes a DOT part
		/// and a THROUGH part, each with nested optional Number and DOT pieces. Number, Number DOT
		/// Number, Number THROUGH Number and Number DOT Number THROUGH Number DOT Number all parse
		/// into this one node.
		/// </summary>
		private void ParseFixtureSelection(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.FixtureSelection), "FixtureSelection");
			parent.Nodes.Add(node);

			this.ParseNumber(node);

			// [ DOT ... | THROUGH ... ]
			Token t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DOT);
			// Without DOT or THROUGH next, the bare Number is a complete selection and the method
			// goes straight to the range update.
			if (((t.Type == TokenType.THROUGH) || (t.Type == TokenType.DOT)))
			{

				t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DOT);
				switch (t.Type)
				{
					case TokenType.DOT:
					{
						// DOT
						ParseNode snode;

						t = this.scanner.Scan(TokenType.DOT);
						snode = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode);
						if ((t.Type != TokenType.DOT))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}

						// After Number DOT the rest is optional, so Number DOT on its own ends the
						// selection.
						t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
						if (((t.Type == TokenType.THROUGH) || (t.Type == TokenType.DIGIT)))
						{

							t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DIGIT);
							switch (t.Type)
							{
								case TokenType.DIGIT:
								{
									// DIGIT
									this.ParseNumber(node);

									// [ THROUGH [ Number [ DOT [ Number ] ] | DOT Number ] ]
									t = this.scanner.LookAhead(TokenType.THROUGH);
									// Example: DIGIT DOT DIGIT THROUGH DIGIT DOT DIGIT reads
									// Number, DOT, Number here, then THROUGH, Number, DOT, Number
									// below, all as direct children of this node.
									if ((t.Type == TokenType.THROUGH))
									{

										t = this.scanner.Scan(TokenType.THROUGH);
										ParseNode snode1;
										snode1 = node.CreateNode(t, t.ToString());
										node.Token.UpdateRange(t);
										node.Nodes.Add(snode1);
										if ((t.Type != TokenType.THROUGH))
										{
											this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
											return;
										}

										t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
										if (((t.Type == TokenType.DIGIT) || (t.Type == TokenType.DOT)))
										{

											t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
											switch (t.Type)
											{
												case TokenType.DIGIT:
												{
													this.ParseNumber(node);

													// [ DOT [ Number ] ]
													t = this.scanner.LookAhead(TokenType.DOT);
													// A DOT after the end Number is accepted with or
													// without a Number after it, so Number DOT Number
													// THROUGH Number DOT is valid.
													if ((t.Type == TokenType.DOT))
													{

														t = this.scanner.Scan(TokenType.DOT);
														ParseNode snode2;
														snode2 = node.CreateNode(t, t.ToString());
														node.Token.UpdateRange(t);
														node.Nodes.Add(snode2);
														if ((t.Type != TokenType.DOT))
														{
															this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
															return;
														}

														t = this.scanner.LookAhead(TokenType.DIGIT);
														if ((t.Type == TokenType.DIGIT))
														{
															this.ParseNumber(node);
														}
													}
												}
													break;
												// After THROUGH, a DOT start for the end value
												// requires a Number next, which ParseNumber scans
												// without checking.
												case TokenType.DOT:
												{
													ParseNode snode3;

													t = this.scanner.Scan(TokenType.DOT);
													snode3 = node.CreateNode(t, t.ToString());
													node.Token.UpdateRange(t);
													node.Nodes.Add(snode3);
													if ((t.Type != TokenType.DOT))
													{
														this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
														return;
													}

													this.ParseNumber(node);
												}
													break;
												default:
												{
													this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
												}
													break;
											}
										}
									}
								}
									break;
								// Number DOT THROUGH: the end Number is optional here, and if
								// present a DOT after it must be followed by a Number.
								case TokenType.THROUGH:
								{
									// THROUGH [ Number [ DOT Number ] ]
									ParseNode snode4;

									t = this.scanner.Scan(TokenType.THROUGH);
									snode4 = node.CreateNode(t, t.ToString());
									node.Token.UpdateRange(t);
									node.Nodes.Add(snode4);
									if ((t.Type != TokenType.THROUGH))
									{
										this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
										return;
									}

									t = this.scanner.LookAhead(TokenType.DIGIT);
									if ((t.Type == TokenType.DIGIT))
									{
										this.ParseNumber(node);

										t = this.scanner.LookAhead(TokenType.DOT);
										if ((t.Type == TokenType.DOT))
										{

											t = this.scanner.Scan(TokenType.DOT);
											ParseNode snode5;
											snode5 = node.CreateNode(t, t.ToString());
											node.Token.UpdateRange(t);
											node.Nodes.Add(snode5);
											if ((t.Type != TokenType.DOT))
											{
												this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
												return;
											}

											this.ParseNumber(node);
										}
									}
								}
									break;
								default:
								{
									this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
								}
									break;
							}
						}
					}
						break;
					// Number THROUGH with no DOT part: the end may be Number, Number DOT, Number
					// DOT Number or DOT Number, or it may be absent.
					case TokenType.THROUGH:
					{
						// THROUGH
						ParseNode snode6;

						t = this.scanner.Scan(TokenType.THROUGH);
						snode6 = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode6);
						if ((t.Type != TokenType.THROUGH))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}

						// [ Number [ DOT [ Number ] ] | DOT Number ]
						t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
						if (((t.Type == TokenType.DIGIT) || (t.Type == TokenType.DOT)))
						{

							t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
							switch (t.Type)
							{
								case TokenType.DIGIT:
								{
									// DIGIT
									this.ParseNumber(node);

									// [ DOT DIGIT ]
									t = this.scanner.LookAhead(TokenType.DOT);
									// As in the DOT-first path, a DOT after the end Number may
									// stand without a following Number.
									if ((t.Type == TokenType.DOT))
									{

										t = this.scanner.Scan(TokenType.DOT);
										ParseNode snode7;
										snode7 = node.CreateNode(t, t.ToString());
										node.Token.UpdateRange(t);
										node.Nodes.Add(snode7);
										if ((t.Type != TokenType.DOT))
										{
											this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
											return;
										}

										t = this.scanner.LookAhead(TokenType.DIGIT);
										if ((t.Type == TokenType.DIGIT))
										{
											this.ParseNumber(node);
										}
									}
								}
									break;
								case TokenType.DOT:
								{
									// DOT INT
									ParseNode snode8;

									t = this.scanner.Scan(TokenType.DOT);
									snode8 = node.CreateNode(t, t.ToString());
									node.Token.UpdateRange(t);
									node.Nodes.Add(snode8);
									if ((t.Type != TokenType.DOT))
									{
										this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
										return;
									}

									this.ParseNumber(node);
								}
									break;
								default:
								{
									this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
								}
									break;
							}
						}
					}
						break;
					default:
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
					}
						break;
				}
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Dispatches on the first token only. ParseChannelOrGroupSet sends exactly THROUGH, DOT
		/// and DIGIT here, so the LookAhead set must keep covering the start tokens of both
		/// ParseCurrentSelection and ParseFixtureSelection for that path to reach a case.
		/// </summary>
		private void ParseChannelSet(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.ChannelSet), "ChannelSet");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DOT, TokenType.DIGIT);
			switch (t.Type)
			{
				case TokenType.DOT:
				case TokenType.THROUGH:
				{
					this.ParseCurrentSelection(node);
				}
					break;
				case TokenType.DIGIT:
				{
					this.ParseFixtureSelection(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Group optionally followed by THROUGH and a plain Number, without a second GROUP token.
		/// Example: GROUP DIGIT THROUGH DIGIT gives a Group child, a THROUGH leaf and a Number
		/// child.
		/// </summary>
		private void ParseGroupSet(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.GroupSet), "GroupSet");
			parent.Nodes.Add(node);

			this.ParseGroup(node);

			Token t = this.scanner.LookAhead(TokenType.THROUGH);
			if ((t.Type == TokenType.THROUGH))
			{
				t = this.scanner.Scan(TokenType.THROUGH);
				ParseNode snode;
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.THROUGH))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				this.ParseNumber(node);
			}

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Picks ChannelSet for THROUGH, DOT or DIGIT and GroupSet for GROUP, then accepts an
		/// optional PATTERN suffix on the same node.
		/// </summary>
		private void ParseChannelOrGroupSet(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.ChannelOrGroupSet), "ChannelOrGroupSet");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.THROUGH, TokenType.DOT, TokenType.DIGIT, TokenType.GROUP);
			switch (t.Type)
			{
				case TokenType.THROUGH:
				case TokenType.DOT:
				case TokenType.DIGIT:
				{
					this.ParseChannelSet(node);
				}
					break;
				case TokenType.GROUP:
				{
					this.ParseGroupSet(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}

			// [ PATTERN PatternDescription ]
			t = this.scanner.LookAhead(TokenType.PATTERN);
			// Because this check runs inside each set, a PATTERN right after a set is attached to
			// that set's node before ParseSelection's operator loop or ParseCommandStream look at
			// the next token.
			if ((t.Type == TokenType.PATTERN))
			{

				t = this.scanner.Scan(TokenType.PATTERN);
				ParseNode snode;
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.PATTERN))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.PATTERN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				// PatternDescription may be empty, so PATTERN followed by a token other than DIGIT
				// is accepted with an empty description node.
				this.ParsePatternDescription(node);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Set expression: an optional leading AND or NOT, one ChannelOrGroupSet, then any number
		/// of AND or NOT operators, each followed by another set. Operators and sets become
		/// siblings under one Selection node in input order, so the tree encodes no precedence and
		/// a consumer reads them left to right. Example: DIGIT AND DIGIT NOT GROUP DIGIT yields
		/// set, AND, set, NOT, set.
		/// </summary>
		private void ParseSelection(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Selection), "Selection");
			parent.Nodes.Add(node);

			// [ AND | NOT ]
			Token t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
			// The leading operator lets a command begin with AND or NOT, which is why
			// ParseCommandStream sends those two tokens to this method.
			if (((t.Type == TokenType.AND) || (t.Type == TokenType.NOT)))
			{

				t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
				switch (t.Type)
				{
					case TokenType.AND:
					{
						ParseNode snode;

						t = this.scanner.Scan(TokenType.AND);
						snode = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode);
						if ((t.Type != TokenType.AND))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AND.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}
					}
						break;
					case TokenType.NOT:
					{
						ParseNode snode1;

						t = this.scanner.Scan(TokenType.NOT);
						snode1 = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode1);
						if ((t.Type != TokenType.NOT))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.NOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}
					}
						break;
					default:
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
					}
						break;
				}
			}

			// ChannelOrGroupSet
			this.ParseChannelOrGroupSet(node);

			// [ AND | NOT ChannelOrGroup ]*
			t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
			// The loop runs while an operator follows. An error inside a nested set does not stop
			// it, but a failed operator scan returns from the whole method.
			while (((t.Type == TokenType.AND) || (t.Type == TokenType.NOT)))
			{

				t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
				switch (t.Type)
				{
					case TokenType.AND:
					{
						ParseNode snode2;

						t = this.scanner.Scan(TokenType.AND);
						snode2 = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode2);
						if ((t.Type != TokenType.AND))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AND.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}

						// ChannelOrGroup
						this.ParseChannelOrGroupSet(node);
					}
						break;
					case TokenType.NOT:
					{
						ParseNode snode3;

						t = this.scanner.Scan(TokenType.NOT);
						snode3 = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode3);
						if ((t.Type != TokenType.NOT))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.NOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}
						// ChannelOrGroup
						this.ParseChannelOrGroupSet(node);
					}
						break;
					default:
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
					}
						break;
				}

				// The lookahead is repeated at the end of each pass so the loop condition tests
				// the token after the set just parsed.
				t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Value after AT in SetLevel: FULL, AT, OFF, or a Float starting with DIGIT or DOT.
		/// Because AT is itself an alternative, SetLevel accepts AT AT as well as AT followed by a
		/// number.
		/// </summary>
		private void ParseLevel(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Level), "Level");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.FULL, TokenType.AT, TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
			switch (t.Type)
			{
				case TokenType.FULL:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.FULL);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.FULL))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.FULL.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.AT:
				{
					ParseNode snode1;

					t = this.scanner.Scan(TokenType.AT);
					snode1 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode1);
					if ((t.Type != TokenType.AT))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.OFF:
				{
					ParseNode snode2;

					t = this.scanner.Scan(TokenType.OFF);
					snode2 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode2);
					if ((t.Type != TokenType.OFF))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.OFF.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.DIGIT:
				case TokenType.DOT:
				{
					this.ParseFloat(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Same alternatives as ParseLevel without AT. ParseSelectIfAt sends a second AT to
		/// ParseShortcutAllDimmersOverZero, so that switch works only while this rule does not also
		/// start with AT.
		/// </summary>
		private void ParseSelectIfLevel(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.SelectIfLevel), "SelectIfLevel");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.FULL, TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
			switch (t.Type)
			{
				case TokenType.FULL:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.FULL);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.FULL))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.FULL.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.OFF:
				{
					ParseNode snode1;

					t = this.scanner.Scan(TokenType.OFF);
					snode1 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode1);
					if ((t.Type != TokenType.OFF))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.OFF.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.DIGIT:
				case TokenType.DOT:
				{
					this.ParseFloat(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// AT is required, then an optional PLUS or MINUS, then a Level. Example: AT MINUS DIGIT
		/// DIGIT parses as an AT leaf, PlusMinus with MINUS, and Level holding a Float with two
		/// DIGIT leaves. If AT is missing the method returns before reading a sign or a level.
		/// </summary>
		private void ParseSetLevel(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.SetLevel), "SetLevel");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.AT);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.AT))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			// The sign is peeked first, so a level without a sign goes straight to ParseLevel
			// instead of reaching ParsePlusMinus's error case.
			t = this.scanner.LookAhead(TokenType.PLUS, TokenType.MINUS);
			if (((t.Type == TokenType.PLUS) || (t.Type == TokenType.MINUS)))
			{
				this.ParsePlusMinus(node);
			}

			this.ParseLevel(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// IN followed by a required Number; both callers in ParsePatternDescription call this only
		/// after peeking IN.
		/// </summary>
		private void ParsePatternGroup(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.PatternGroup), "PatternGroup");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.IN);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.IN))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.IN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParseNumber(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Optional list: Number [PatternGroup] (DOT Number [PatternGroup])*. If the next token is
		/// not DIGIT the node stays empty and no error is recorded. Example: DIGIT IN DIGIT DOT
		/// DIGIT gives Number, PatternGroup, DOT, Number.
		/// </summary>
		private void ParsePatternDescription(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.PatternDescription), "PatternDescription");
			parent.Nodes.Add(node);

			// [ DIGIT [ IN DIGIT ] [ DOT DIGIT [ IN DIGIT ] ]* ]
			Token t = this.scanner.LookAhead(TokenType.DIGIT);
			if ((t.Type == TokenType.DIGIT))
			{

				this.ParseNumber(node);

				t = this.scanner.LookAhead(TokenType.IN);
				if ((t.Type == TokenType.IN))
				{
					this.ParsePatternGroup(node);
				}

				t = this.scanner.LookAhead(TokenType.DOT);
				// Each DOT must be followed by a Number, which ParseNumber scans without checking.
				// A trailing DOT therefore records 0x1001 inside ParseNumber, and this loop
				// carries on with the next lookahead.
				while ((t.Type == TokenType.DOT))
				{

					t = this.scanner.Scan(TokenType.DOT);
					ParseNode snode;
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.DOT))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}

					this.ParseNumber(node);

					t = this.scanner.LookAhead(TokenType.IN);
					if ((t.Type == TokenType.IN))
					{
						this.ParsePatternGroup(node);
					}
					t = this.scanner.LookAhead(TokenType.DOT);
				}
			}

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// PATTERN followed by an optional PatternDescription or ALL. PatternDescription proceeds
		/// only on DIGIT, so the DIGIT case routes there; PATTERN alone is also valid and gives a
		/// node with one leaf.
		/// </summary>
		private void ParsePattern(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Pattern), "Pattern");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.PATTERN);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.PATTERN))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.PATTERN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			// [ PatternDescription | ALL ]
			t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.ALL);
			if (((t.Type == TokenType.DIGIT) || (t.Type == TokenType.ALL)))
			{

				t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.ALL);
				switch (t.Type)
				{
					case TokenType.DIGIT:
					{
						this.ParsePatternDescription(node);
					}
						break;
					case TokenType.ALL:
					{

						t = this.scanner.Scan(TokenType.ALL);
						ParseNode snode1;
						snode1 = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode1);
						if ((t.Type != TokenType.ALL))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ALL.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}
					}
						break;
					default:
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
					}
						break;
				}
			}

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// THROUGH followed by an optional SelectIfLevel, so a range with a start but no end value,
		/// such as FULL THROUGH, is accepted.
		/// </summary>
		private void ParseSelectIfEndRange(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.SelectIfEndRange), "SelectIfEndRange");
			parent.Nodes.Add(node);


			Token t = this.scanner.Scan(TokenType.THROUGH);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.THROUGH))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			// [ SelectIfLevel ]
			t = this.scanner.LookAhead(TokenType.FULL, TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
			if (((((t.Type == TokenType.FULL) || (t.Type == TokenType.OFF)) || (t.Type == TokenType.DIGIT)) || (t.Type == TokenType.DOT)))
			{
				this.ParseSelectIfLevel(node);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// THROUGH followed by a required SelectIfLevel. ParseSelectIfAt chooses this when THROUGH
		/// comes right after AT, so the range has no explicit start value.
		/// </summary>
		private void ParseSelectIfFromZeroRange(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.SelectIfFromZeroRange), "SelectIfFromZeroRange");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.THROUGH);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.THROUGH))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParseSelectIfLevel(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// A start SelectIfLevel with an optional range end. Example: OFF THROUGH DIGIT gives
		/// SelectIfLevel with OFF, and SelectIfEndRange holding THROUGH and a second SelectIfLevel.
		/// </summary>
		private void ParseSelectIfNumber(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.SelectIfNumber), "SelectIfNumber");
			parent.Nodes.Add(node);

			this.ParseSelectIfLevel(node);

			// [ SelectIfEndRange ]
			Token t = this.scanner.LookAhead(TokenType.THROUGH);
			if ((t.Type == TokenType.THROUGH))
			{
				this.ParseSelectIfEndRange(node);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Consumes just one AT. ParseSelectIfAt calls it when a second AT follows its own, so the
		/// full form is SELECTIF AT AT.
		/// </summary>
		private void ParseShortcutAllDimmersOverZero(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.ShortcutAllDimmersOverZero), "ShortcutAllDimmersOverZero");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.AT);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.AT))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Requires AT, then picks one of three forms by the next token: a level start (FULL, OFF,
		/// DIGIT, DOT), THROUGH, or a second AT.
		/// </summary>
		private void ParseSelectIfAt(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.SelectIfAt), "SelectIfAt");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.AT);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.AT))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			t = this.scanner.LookAhead(TokenType.AT, TokenType.FULL, TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.THROUGH);
			switch (t.Type)
			{
				case TokenType.FULL:
				case TokenType.OFF:
				case TokenType.DIGIT:
				case TokenType.DOT:
				{
					this.ParseSelectIfNumber(node);
				}
					break;
				case TokenType.THROUGH:
				{
					this.ParseSelectIfFromZeroRange(node);
				}
					break;
				case TokenType.AT:
				{
					this.ParseShortcutAllDimmersOverZero(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// SELECTIF followed by SelectIfAt. It is reached from the keyword case of
		/// ParseCommandStream, so no Selection precedes it in the same command.
		/// </summary>
		private void ParseSelectIf(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.SelectIf), "SelectIf");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.SELECTIF);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.SELECTIF))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.SELECTIF.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParseSelectIfAt(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// A Number wrapped in its own Playback node, so the value can be found by node type rather
		/// than by position among its siblings.
		/// </summary>
		private void ParsePlayback(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Playback), "Playback");
			parent.Nodes.Add(node);

			this.ParseNumber(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// A Float wrapped in a Cue node, so cue values may have a fractional part or start with
		/// DOT, unlike Playback values.
		/// </summary>
		private void ParseCue(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Cue), "Cue");
			parent.Nodes.Add(node);

			this.ParseFloat(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// CUE followed by a required Float. Its only caller is the CUE case of ParseTimeCommand.
		/// </summary>
		private void ParseCueId(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueId), "CueId");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.CUE);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.CUE))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.CUE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParseFloat(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// One cue or a THROUGH range of two cues. Example: DIGIT THROUGH DIGIT DOT DIGIT gives
		/// Cue, THROUGH, Cue, and the second Cue's Float holds a fraction.
		/// </summary>
		private void ParseCueSet(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueSet), "CueSet");
			parent.Nodes.Add(node);


			this.ParseCue(node);

			// [ THROUGH Cue ]
			Token t = this.scanner.LookAhead(TokenType.THROUGH);
			if ((t.Type == TokenType.THROUGH))
			{

				t = this.scanner.Scan(TokenType.THROUGH);
				ParseNode snode;
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.THROUGH))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				this.ParseCue(node);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// The same operator loop as ParseSelection, but over CueSets and with no leading operator,
		/// so the first token must start a Float. Operators and sets are siblings in input order.
		/// </summary>
		private void ParseCueSelection(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueSelection), "CueSelection");
			parent.Nodes.Add(node);


			this.ParseCueSet(node);

			// [ AND | NOT CueSet ]*
			Token t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
			while (((t.Type == TokenType.AND) || (t.Type == TokenType.NOT)))
			{

				t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
				switch (t.Type)
				{
					case TokenType.AND:
					{
						ParseNode snode;

						t = this.scanner.Scan(TokenType.AND);
						snode = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode);
						if ((t.Type != TokenType.AND))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AND.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}

						this.ParseCueSet(node);
					}
						break;
					case TokenType.NOT:
					{
						ParseNode snode1;

						t = this.scanner.Scan(TokenType.NOT);
						snode1 = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode1);
						if ((t.Type != TokenType.NOT))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.NOT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}

						this.ParseCueSet(node);
					}
						break;
					default:
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
					}
						break;
				}

				t = this.scanner.LookAhead(TokenType.AND, TokenType.NOT);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// AT followed by three optional parts in a fixed order: PLAYBACK Playback, a CUE keyword,
		/// and a Cue value. Each part is checked on its own, so AT alone and AT CUE DIGIT are both
		/// accepted. In AT PLAYBACK DIGIT DIGIT the Playback Number takes every consecutive DIGIT,
		/// so the Cue check afterwards sees no DIGIT.
		/// </summary>
		private void ParseCueDestination(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueDestination), "CueDestination");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.AT);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.AT))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			t = this.scanner.LookAhead(TokenType.PLAYBACK);
			if ((t.Type == TokenType.PLAYBACK))
			{

				t = this.scanner.Scan(TokenType.PLAYBACK);
				ParseNode snode1;
				snode1 = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode1);
				if ((t.Type != TokenType.PLAYBACK))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.PLAYBACK.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				this.ParsePlayback(node);
			}

			t = this.scanner.LookAhead(TokenType.CUE);
			if ((t.Type == TokenType.CUE))
			{

				t = this.scanner.Scan(TokenType.CUE);
				ParseNode snode2;
				snode2 = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode2);
				if ((t.Type != TokenType.CUE))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.CUE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}
			}

			t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
			if (((t.Type == TokenType.DIGIT) || (t.Type == TokenType.DOT)))
			{
				this.ParseCue(node);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// CUE, a CueSelection and a CueDestination, in that order. Here CueSelection is required,
		/// unlike in ParseCueSelectionPlayback where it is optional.
		/// </summary>
		private void ParseCueSourceAndDestination(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueSourceAndDestination), "CueSourceAndDestination");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.CUE);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.CUE))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.CUE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParseCueSelection(node);
			this.ParseCueDestination(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// PLAYBACK and a source playback number, then the cue source and destination. Copy and
		/// Move share this exact shape, so changing it changes both commands.
		/// </summary>
		private void ParsePlaybackCueSourceAndDestination(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.PlaybackCueSourceAndDestination), "PlaybackCueSourceAndDestination");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.PLAYBACK);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.PLAYBACK))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.PLAYBACK.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParsePlayback(node);
			this.ParseCueSourceAndDestination(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// COPY followed by the shared playback and cue source-and-destination form; only the
		/// keyword leaf tells it apart from a Move node's contents.
		/// </summary>
		private void ParseCopy(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Copy), "Copy");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.COPY);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.COPY))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.COPY.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParsePlaybackCueSourceAndDestination(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// MOVE followed by the same form as Copy; a missing MOVE returns before any of it is read.
		/// </summary>
		private void ParseMove(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Move), "Move");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.MOVE);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.MOVE))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.MOVE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParsePlaybackCueSourceAndDestination(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// CUE with an optional cue list and an optional PLAYBACK Playback, used by Update, Record,
		/// RecordUpdate and Delete. The cue list is entered on DIGIT or DOT because each Cue is a
		/// Float.
		/// </summary>
		private void ParseCueSelectionPlayback(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueSelectionPlayback), "CueSelectionPlayback");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.CUE);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.CUE))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.CUE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			// [ CueSelection ]
			t = this.scanner.LookAhead(TokenType.DIGIT, TokenType.DOT);
			if (((t.Type == TokenType.DIGIT) || (t.Type == TokenType.DOT)))
			{
				this.ParseCueSelection(node);
			}

			// [ PLAYBACK Playback ]
			t = this.scanner.LookAhead(TokenType.PLAYBACK);
			if ((t.Type == TokenType.PLAYBACK))
			{

				t = this.scanner.Scan(TokenType.PLAYBACK);
				ParseNode snode1;
				snode1 = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode1);
				if ((t.Type != TokenType.PLAYBACK))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.PLAYBACK.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				this.ParsePlayback(node);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// UPDATE, an optional AT, then CueSelectionPlayback, which requires CUE. So UPDATE CUE and
		/// UPDATE AT CUE both parse, but UPDATE DIGIT does not.
		/// </summary>
		private void ParseUpdate(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Update), "Update");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.UPDATE);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.UPDATE))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.UPDATE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			t = this.scanner.LookAhead(TokenType.AT);
			if ((t.Type == TokenType.AT))
			{

				t = this.scanner.Scan(TokenType.AT);
				ParseNode snode1;
				snode1 = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode1);
				if ((t.Type != TokenType.AT))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}
			}
			this.ParseCueSelectionPlayback(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Like ParseUpdate with an extra optional REPLACE after the cue and playback part. REPLACE
		/// is checked only at the end, so it cannot appear before CUE.
		/// </summary>
		private void ParseRecord(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Record), "Record");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.RECORD);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.RECORD))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.RECORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			// [ &AT ]
			t = this.scanner.LookAhead(TokenType.AT);
			if ((t.Type == TokenType.AT))
			{

				t = this.scanner.Scan(TokenType.AT);
				ParseNode snode1;
				snode1 = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode1);
				if ((t.Type != TokenType.AT))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}
			}
			this.ParseCueSelectionPlayback(node);

			// [ &REPLACE ]
			t = this.scanner.LookAhead(TokenType.REPLACE);
			if ((t.Type == TokenType.REPLACE))
			{

				t = this.scanner.Scan(TokenType.REPLACE);
				ParseNode snode2;
				snode2 = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode2);
				if ((t.Type != TokenType.REPLACE))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.REPLACE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Same shape as ParseUpdate under the RECORDUPDATE keyword, without the REPLACE option of
		/// ParseRecord.
		/// </summary>
		private void ParseRecordUpdate(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.RecordUpdate), "RecordUpdate");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.RECORDUPDATE);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.RECORDUPDATE))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.RECORDUPDATE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			// [ &AT ]
			t = this.scanner.LookAhead(TokenType.AT);
			if ((t.Type == TokenType.AT))
			{

				t = this.scanner.Scan(TokenType.AT);
				ParseNode snode1;
				snode1 = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode1);
				if ((t.Type != TokenType.AT))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}
			}
			this.ParseCueSelectionPlayback(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// DELETE followed directly by CueSelectionPlayback, with no AT option.
		/// </summary>
		private void ParseDelete(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Delete), "Delete");
			parent.Nodes.Add(node);

			Token t = this.scanner.Scan(TokenType.DELETE);
			ParseNode snode = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode);
			if ((t.Type != TokenType.DELETE))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.DELETE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			this.ParseCueSelectionPlayback(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// OFF, or a Float with an optional THROUGH Float end. Example: DIGIT THROUGH DOT DIGIT
		/// yields Float, THROUGH, Float, and the second Float takes the DOT-first case.
		/// </summary>
		private void ParseTimeRange(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.TimeRange), "TimeRange");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
			switch (t.Type)
			{
				case TokenType.OFF:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.OFF);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.OFF))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.OFF.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.DIGIT:
				case TokenType.DOT:
				{
					this.ParseFloat(node);

					t = this.scanner.LookAhead(TokenType.THROUGH);
					if ((t.Type == TokenType.THROUGH))
					{

						t = this.scanner.Scan(TokenType.THROUGH);
						ParseNode snode1;
						snode1 = node.CreateNode(t, t.ToString());
						node.Token.UpdateRange(t);
						node.Nodes.Add(snode1);
						if ((t.Type != TokenType.THROUGH))
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.THROUGH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
							return;
						}
						this.ParseFloat(node);
					}
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// One or two TimeRanges separated by Slash, or a Slash and a TimeRange with no first
		/// range. Example: AT DIGIT takes the Slash-first case; DIGIT SLASH OFF takes the
		/// range-first case including its optional second half.
		/// </summary>
		private void ParseTimeValues(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.TimeValues), "TimeValues");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.AT, TokenType.SLASH);
			switch (t.Type)
			{
				case TokenType.DIGIT:
				case TokenType.DOT:
				case TokenType.OFF:
				{
					this.ParseTimeRange(node);

					t = this.scanner.LookAhead(TokenType.AT, TokenType.SLASH);
					if (((t.Type == TokenType.AT) || (t.Type == TokenType.SLASH)))
					{
						this.ParseSlash(node);
						this.ParseTimeRange(node);
					}
				}
					break;
				case TokenType.AT:
				case TokenType.SLASH:
				{
					this.ParseSlash(node);
					this.ParseTimeRange(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// An optional attribute selector from ParseIpcgbes or ParseWheelAts, then required
		/// TimeValues. Its only caller is the FIXTURE form of ParseTimeCommand.
		/// </summary>
		private void ParseTimeParams(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.TimeParams), "TimeParams");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.I, TokenType.P, TokenType.C, TokenType.G, TokenType.B, TokenType.E, TokenType.S, TokenType.FX, TokenType.ATA, TokenType.ATB, TokenType.ATC, TokenType.ATD, TokenType.ATE, TokenType.ATL);
			// The condition and the switch below list the same fourteen tokens; a new selector
			// token must be added to both LookAhead calls, this condition and the matching switch
			// cases.
			if (((((((((((((((t.Type == TokenType.I) || (t.Type == TokenType.P)) || (t.Type == TokenType.C)) || (t.Type == TokenType.G)) || (t.Type == TokenType.B)) || (t.Type == TokenType.E)) || (t.Type == TokenType.S)) || (t.Type == TokenType.FX)) || (t.Type == TokenType.ATA)) || (t.Type == TokenType.ATB)) || (t.Type == TokenType.ATC)) || (t.Type == TokenType.ATD)) || (t.Type == TokenType.ATE)) || (t.Type == TokenType.ATL)))
			{

				t = this.scanner.LookAhead(TokenType.I, TokenType.P, TokenType.C, TokenType.G, TokenType.B, TokenType.E, TokenType.S, TokenType.FX, TokenType.ATA, TokenType.ATB, TokenType.ATC, TokenType.ATD, TokenType.ATE, TokenType.ATL);
				switch (t.Type)
				{
					case TokenType.I:
					case TokenType.P:
					case TokenType.C:
					case TokenType.G:
					case TokenType.B:
					case TokenType.E:
					case TokenType.S:
					case TokenType.FX:
					{
						this.ParseIpcgbes(node);
					}
						break;
					case TokenType.ATA:
					case TokenType.ATB:
					case TokenType.ATC:
					case TokenType.ATD:
					case TokenType.ATE:
					case TokenType.ATL:
					{
						this.ParseWheelAts(node);
					}
						break;
					default:
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
					}
						break;
				}
			}

			// TimeValues is read whether or not a selector came first, so FIXTURE DIGIT is valid
			// without any selector.
			this.ParseTimeValues(node);

			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Like ParseTimeRange without the THROUGH end: OFF or a single Float.
		/// </summary>
		private void ParseCueTimeRange(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueTimeRange), "CueTimeRange");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT);
			switch (t.Type)
			{
				case TokenType.OFF:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.OFF);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.OFF))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.OFF.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}
				}
					break;
				case TokenType.DIGIT:
				case TokenType.DOT:
				{
					this.ParseFloat(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Mirrors ParseTimeValues over CueTimeRange, so cue time values are single values on each
		/// side of the Slash, never ranges.
		/// </summary>
		private void ParseCueTimeValues(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueTimeValues), "CueTimeValues");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.AT, TokenType.SLASH);
			switch (t.Type)
			{
				case TokenType.DIGIT:
				case TokenType.DOT:
				case TokenType.OFF:
				{
					this.ParseCueTimeRange(node);

					t = this.scanner.LookAhead(TokenType.AT, TokenType.SLASH);
					if (((t.Type == TokenType.AT) || (t.Type == TokenType.SLASH)))
					{
						this.ParseSlash(node);
						this.ParseCueTimeRange(node);
					}
				}
					break;
				case TokenType.AT:
				case TokenType.SLASH:
				{
					this.ParseSlash(node);
					this.ParseCueTimeRange(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// One CueTimeValues, optionally followed by AND and a second CueTimeValues. At most one
		/// AND is taken, so any later AND is left for ParseStart's EOF check.
		/// </summary>
		private void ParseCueTimeParams(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CueTimeParams), "CueTimeParams");
			parent.Nodes.Add(node);

			this.ParseCueTimeValues(node);

			Token t = this.scanner.LookAhead(TokenType.AND);
			if ((t.Type == TokenType.AND))
			{

				t = this.scanner.Scan(TokenType.AND);
				ParseNode snode;
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.AND))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.AND.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				this.ParseCueTimeValues(node);
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// Two forms: TIME followed by either cue time values or FIXTURE and per-attribute time
		/// parameters, or CueId followed by TIME and cue time values. Example: CUE DIGIT TIME DIGIT
		/// SLASH DIGIT gives CueId, a TIME leaf, and CueTimeParams whose CueTimeValues holds two
		/// ranges.
		/// </summary>
		private void ParseTimeCommand(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.TimeCommand), "TimeCommand");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.TIME, TokenType.CUE);
			switch (t.Type)
			{
				case TokenType.TIME:
				{
					ParseNode snode;

					t = this.scanner.Scan(TokenType.TIME);
					snode = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode);
					if ((t.Type != TokenType.TIME))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.TIME.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}

					// The set covers the start tokens of CueTimeValues (DIGIT, DOT, OFF, AT,
					// SLASH) plus FIXTURE, which selects the per-attribute form.
					t = this.scanner.LookAhead(TokenType.OFF, TokenType.DIGIT, TokenType.DOT, TokenType.AT, TokenType.SLASH, TokenType.FIXTURE);
					switch (t.Type)
					{
						case TokenType.DIGIT:
						case TokenType.DOT:
						case TokenType.OFF:
						case TokenType.AT:
						case TokenType.SLASH:
						{
							this.ParseCueTimeParams(node);
						}
							break;
						case TokenType.FIXTURE:
						{
							ParseNode snode1;

							t = this.scanner.Scan(TokenType.FIXTURE);
							snode1 = node.CreateNode(t, t.ToString());
							node.Token.UpdateRange(t);
							node.Nodes.Add(snode1);
							if ((t.Type != TokenType.FIXTURE))
							{
								this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.FIXTURE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
								return;
							}

							this.ParseTimeParams(node);
						}
							break;
						default:
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
						}
							break;
					}
				}
					break;
				case TokenType.CUE:
				{
					this.ParseCueId(node);

					// TIME is required after the cue id and is scanned without lookahead, so a cue
					// id with no TIME after it reports 0x1001.
					t = this.scanner.Scan(TokenType.TIME);
					ParseNode snode2;
					snode2 = node.CreateNode(t, t.ToString());
					node.Token.UpdateRange(t);
					node.Nodes.Add(snode2);
					if ((t.Type != TokenType.TIME))
					{
						this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.TIME.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
						return;
					}

					this.ParseCueTimeParams(node);
				}
					break;
				default:
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}


		/// <summary>
		/// One command. If the first token can start a Selection (THROUGH, DOT, DIGIT, AND, NOT,
		/// GROUP), the selection is parsed and may be followed by SetLevel, Pattern with an
		/// optional SetLevel, or a TimeCommand; a bare selection is a complete command. Otherwise
		/// the first token is a command keyword and its rule is called directly.
		/// </summary>
		private void ParseCommandStream(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.CommandStream), "CommandStream");
			parent.Nodes.Add(node);

			Token t = this.scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.SELECTIF, TokenType.TIME, TokenType.CUE, TokenType.COPY, TokenType.MOVE, TokenType.UPDATE, TokenType.RECORD, TokenType.RECORDUPDATE, TokenType.DELETE, TokenType.AND, TokenType.NOT, TokenType.THROUGH, TokenType.DOT, TokenType.DIGIT, TokenType.GROUP);
			switch (t.Type)
			{
				case TokenType.THROUGH:
				case TokenType.DOT:
				case TokenType.DIGIT:
				case TokenType.AND:
				case TokenType.NOT:
				case TokenType.GROUP:
				{
					this.ParseSelection(node);

					// ParseChannelOrGroupSet already takes a PATTERN that directly follows a set
					// as that set's suffix; this PATTERN case runs only when the lookahead still
					// shows PATTERN after the selection has returned.
					t = this.scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.TIME, TokenType.CUE);
					if ((((t.Type == TokenType.AT) || (t.Type == TokenType.PATTERN)) || (t.Type == TokenType.TIME)) || (t.Type == TokenType.CUE))
					{

						t = this.scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.TIME, TokenType.CUE);
						switch (t.Type)
						{
							case TokenType.AT:
							{
								this.ParseSetLevel(node);
							}
								break;
							case TokenType.PATTERN:
							{

								t = this.scanner.LookAhead(TokenType.PATTERN);
								if ((t.Type == TokenType.PATTERN))
								{
									this.ParsePattern(node);

									t = this.scanner.LookAhead(TokenType.AT);
									if ((t.Type == TokenType.AT))
									{
										this.ParseSetLevel(node);
									}
								}
							}
								break;
							case TokenType.TIME:
							case TokenType.CUE:
							{
								this.ParseTimeCommand(node);
							}
								break;
							default:
							{
								this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
							}
								break;
						}
					}
				}
					break;
				case TokenType.AT:
				case TokenType.PATTERN:
				case TokenType.SELECTIF:
				case TokenType.TIME:
				case TokenType.CUE:
				case TokenType.COPY:
				case TokenType.MOVE:
				case TokenType.UPDATE:
				case TokenType.RECORD:
				case TokenType.RECORDUPDATE:
				case TokenType.DELETE:
				{
					// Each keyword maps to exactly one rule. AT alone starts a level with no
					// selection before it, and CUE as the first token always starts a TimeCommand,
					// so cue copy and record forms need their own keywords first.
					t = this.scanner.LookAhead(TokenType.AT, TokenType.PATTERN, TokenType.SELECTIF, TokenType.TIME, TokenType.CUE, TokenType.COPY, TokenType.MOVE, TokenType.UPDATE, TokenType.RECORD, TokenType.RECORDUPDATE, TokenType.DELETE);
					switch (t.Type)
					{
						case TokenType.AT:
						{
							this.ParseSetLevel(node);
						}
							break;
						case TokenType.PATTERN:
						{
							this.ParsePattern(node);
						}
							break;
						case TokenType.SELECTIF:
						{
							this.ParseSelectIf(node);
						}
							break;
						case TokenType.TIME:
						case TokenType.CUE:
						{
							this.ParseTimeCommand(node);
						}
							break;
						case TokenType.COPY:
						{
							this.ParseCopy(node);
						}
							break;
						case TokenType.MOVE:
						{
							this.ParseMove(node);
						}
							break;
						case TokenType.UPDATE:
						{
							this.ParseUpdate(node);
						}
							break;
						case TokenType.RECORD:
						{
							this.ParseRecord(node);
						}
							break;
						case TokenType.RECORDUPDATE:
						{
							this.ParseRecordUpdate(node);
						}
							break;
						case TokenType.DELETE:
						{
							this.ParseDelete(node);
						}
							break;
						default:
						{
							this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
						}
							break;
					}
				}
					break;
				default:
				{
					// Reported without returning, so an empty CommandStream node remains and
					// ParseStart goes on to look for SEMICOLON or EOF.
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
				}
					break;
			}
			parent.Token.UpdateRange(node.Token);
		}
		/// <summary>
		/// Root rule: CommandStream (SEMICOLON CommandStream)* EOF under a Start node. Example:
		/// DIGIT AT FULL SEMICOLON CUE DIGIT TIME DIGIT EOF gives Start with children
		/// CommandStream, SEMICOLON, CommandStream, EOF; the first is a selection with a SetLevel,
		/// the second a TimeCommand.
		/// </summary>
		private void ParseStart(ParseNode parent)
		{
			ParseNode node = parent.CreateNode(this.scanner.GetToken(TokenType.Start), "Start");
			parent.Nodes.Add(node);


			this.ParseCommandStream(node);

			Token t = this.scanner.LookAhead(TokenType.SEMICOLON);
			// A SEMICOLON just before EOF makes the loop call ParseCommandStream on EOF, which
			// records 0x0002 but leaves EOF unconsumed for the scan below.
			while ((t.Type == TokenType.SEMICOLON))
			{

				t = this.scanner.Scan(TokenType.SEMICOLON);
				ParseNode snode;
				snode = node.CreateNode(t, t.ToString());
				node.Token.UpdateRange(t);
				node.Nodes.Add(snode);
				if ((t.Type != TokenType.SEMICOLON))
				{
					this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.SEMICOLON.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
					return;
				}

				this.ParseCommandStream(node);

				t = this.scanner.LookAhead(TokenType.SEMICOLON);
			}

			// EOF must be the next token; any token that no rule consumed fails here with 0x1001
			// naming EOF, which also covers extra input after a complete command.
			t = this.scanner.Scan(TokenType.EOF);
			ParseNode snode1;
			snode1 = node.CreateNode(t, t.ToString());
			node.Token.UpdateRange(t);
			node.Nodes.Add(snode1);
			if ((t.Type != TokenType.EOF))
			{
				this.tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.EOF.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
				return;
			}

			// Not reached when EOF is missing, so in that case the root tree's range does not take
			// in the Start node.
			parent.Token.UpdateRange(node.Token);
		}
		#endregion

	}
}
