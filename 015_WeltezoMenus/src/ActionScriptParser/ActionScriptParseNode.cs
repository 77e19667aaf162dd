/*
 * Turns the parse tree of an action script into an expression tree. Each Eval override builds its
 * node's Expression by evaluating child nodes through Build, so the tree is walked recursively
 * from the start rule down to terms. Children whose token type sorts before EOF are rule nodes;
 * the rest are punctuation, operators or literal tokens. Chain folds operator chains from left to
 * right, and EvalFunctionOrProperty tells calls, casts and property references apart by where the
 * brackets and colon fall among its children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Weltezo.Menus.ActionScriptParser.Expressions;

namespace Weltezo.Menus.ActionScriptParser
{
    /// <summary>
    /// A node of an action script parse tree. Evaluating a node builds its <see cref="Expression"/>:
    /// literals, property references (<c>Id</c> or <c>{propertyLink id="..."}</c>), calls
    /// (<c>Id(args)</c>), casts (<c>type:value</c> or <c>type:(a, b)</c>), operators
    /// (left to right within a level), <c>if/else</c>, <c>using</c> and blocks.
    /// </summary>
    [Serializable]
    public class ActionScriptParseNode : ParseNode
    {
        public ActionScriptParseNode(Token token, string text)
            : base(token, text)
        { }

        public override ParseNode CreateNode(Token token, string text)
        {
            // Nodes made by the parser from here are of this type with this node as Parent, so
            // their evaluation dispatches to the overrides below.
            return new ActionScriptParseNode(token, text) { Parent = this };
        }

        /// <summary>
        /// The child nodes that are rules (not punctuation or operators).
        /// </summary>
        private IEnumerable<ParseNode> Rules
        {
            // Relies on TokenType declaring every rule type before EOF; reordering that enum would
            // change which children every method here treats as operands.
            get { return Nodes.Where(n => n.Token.Type < TokenType.EOF); }
        }

        private static Expression Build(ParseTree tree, ParseNode node)
        {
            // The result is cast, so an Eval override returning anything but an Expression throws
            // InvalidCastException here.
            return (Expression)node.Eval(tree);
        }

        /// <summary>
        /// Start, Statement, Expression and ArgumentExpression each wrap a single rule and pass its
        /// expression through unchanged.
        /// </summary>
        protected override object EvalStart(ParseTree tree, params object[] paramlist)
        {
            return Build(tree, Rules.First());
        }

        protected override object EvalStatement(ParseTree tree, params object[] paramlist)
        {
            return Build(tree, Rules.First());
        }

        protected override object EvalExpression(ParseTree tree, params object[] paramlist)
        {
            return Build(tree, Rules.First());
        }

        protected override object EvalArgumentExpression(ParseTree tree, params object[] paramlist)
        {
            return Build(tree, Rules.First());
        }

        protected override object EvalBlock(ParseTree tree, params object[] paramlist)
        {
            var block = new BlockExpression();
            // Each rule child becomes one expression in source order; braces and separators are
            // skipped by Rules.
            block.Expressions.AddRange(Rules.Select(n => Build(tree, n)));
            return block;
        }

        protected override object EvalConditional(ParseTree tree, params object[] paramlist)
        {
            // parts[0] is the condition and parts[1] the true branch; with no else branch
            // FalseExpression stays null.
            var parts = Rules.ToList();
            return new ConditionalExpression
            {
                Condition = Build(tree, parts[0]),
                TrueExpression = Build(tree, parts[1]),
                FalseExpression = parts.Count > 2 ? Build(tree, parts[2]) : null
            };
        }

        protected override object EvalUsing(ParseTree tree, params object[] paramlist)
        {
            var parts = Rules.ToList();
            // The first rule must build a function call expression; anything else is rejected with
            // that node's token text.
            var generator = Build(tree, parts[0]) as ActionScriptFunctionExpression;
            if (generator == null)
            {
                throw new ObvolinActionScriptException("A using statement needs a function call that gives the token: " + parts[0].Token.Text);
            }
            // The second rule is cast to BlockExpression, so a body that does not build a block
            // throws InvalidCastException.
            return new UsingExpression { TokenGenerator = generator, CodeBlock = (BlockExpression)Build(tree, parts[1]) };
        }

        /// <summary>
        /// Joins the operands of a chain such as a + b - c from left to right: ((a + b) - c).
        /// </summary>
        private Expression Chain(ParseTree tree, Func<string, BinaryOperationExpression> create)
        {
            // Trace for a + b - c: a becomes result, + is kept in op, b gives Add(a, b), - is
            // kept, c gives Subtract(Add(a, b), c). A single operand is returned unwrapped, and a
            // node without rule children gives null.
            Expression result = null;
            string op = null;
            foreach (var node in Nodes)
            {
                if (node.Token.Type < TokenType.EOF)
                {
                    var operand = Build(tree, node);
                    if (result == null)
                    {
                        result = operand;
                    }
                    else
                    {
                        // op is the operator token most recently seen, which sits between the
                        // previous operand and this one.
                        var binary = create(op);
                        binary.LeftChild = result;
                        binary.RightChild = operand;
                        result = binary;
                    }
                }
                else
                {
                    op = node.Token.Text;
                }
            }
            return result;
        }

        protected override object EvalBoolExpr(ParseTree tree, params object[] paramlist)
        {
            // Any operator other than && is taken as Or.
            return Chain(tree, op => new BooleanOperationExpression
            {
                Type = op == "&&" ? BooleanOperationExpression.OperationType.And : BooleanOperationExpression.OperationType.Or
            });
        }

        protected override object EvalRelationExpr(ParseTree tree, params object[] paramlist)
        {
            return Chain(tree, op => new RelationalExpression { Type = RelationalOperation(op) });
        }

        /// <summary>
        /// Unlisted operator text falls through to LessEqual, so only the six listed comparison
        /// forms map exactly.
        /// </summary>
        private static RelationalExpression.OperationType RelationalOperation(string op)
        {
            switch (op)
            {
                case "==": return RelationalExpression.OperationType.Equal;
                case "!=": return RelationalExpression.OperationType.NotEqual;
                case ">": return RelationalExpression.OperationType.Greater;
                case ">=": return RelationalExpression.OperationType.GreaterEqual;
                case "<": return RelationalExpression.OperationType.Less;
                default: return RelationalExpression.OperationType.LessEqual;
            }
        }

        protected override object EvalAddExpr(ParseTree tree, params object[] paramlist)
        {
            // Anything other than + is taken as Subtract.
            return Chain(tree, op => new ArithmeticExpression
            {
                Type = op == "+" ? ArithmeticExpression.OperationType.Add : ArithmeticExpression.OperationType.Subtract
            });
        }

        protected override object EvalMultExpr(ParseTree tree, params object[] paramlist)
        {
            // Anything other than * is taken as Divide.
            return Chain(tree, op => new ArithmeticExpression
            {
                Type = op == "*" ? ArithmeticExpression.OperationType.Multiply : ArithmeticExpression.OperationType.Divide
            });
        }

        protected override object EvalNotExpr(ParseTree tree, params object[] paramlist)
        {
            var atom = Build(tree, Rules.First());
            // Only the first child is checked for NOT, so one leading negation wraps the atom
            // once.
            return Nodes[0].Token.Type == TokenType.NOT ? new InverseExpression { Child = atom } : atom;
        }

        protected override object EvalAtom(ParseTree tree, params object[] paramlist)
        {
            // Either a Term or a bracketed Expression.
            return Build(tree, Rules.First());
        }

        protected override object EvalTerm(ParseTree tree, params object[] paramlist)
        {
            var node = Nodes[0];
            var text = node.Token.Text;
            switch (node.Token.Type)
            {
                case TokenType.INT:
                    // Parsed with the invariant culture; a value outside the int range makes
                    // int.Parse throw OverflowException.
                    return new LitteralExpression { Value = int.Parse(text, CultureInfo.InvariantCulture) };
                case TokenType.FLOAT:
                    // A float token gives a float (not a double) literal, read with a dot as
                    // decimal separator.
                    return new LitteralExpression { Value = float.Parse(text, CultureInfo.InvariantCulture) };
                case TokenType.STRING:
                    // "a""b" and @"a""b" both give a"b.
                    return new LitteralExpression { Value = text.TrimStart('@').Substring(1, text.TrimStart('@').Length - 2).Replace("\"\"", "\"") };
                case TokenType.CHARLIST:
                    // The first and last characters are dropped and the content is kept as
                    // written, without unescaping.
                    return new LitteralExpression { Value = text.Substring(1, text.Length - 2) };
                case TokenType.BOOL:
                    return new LitteralExpression { Value = bool.Parse(text) };
                case TokenType.NULL:
                    return new LitteralExpression { Value = null };
                default:
                    // Any other token type is a rule child and is evaluated as such.
                    return Build(tree, node);
            }
        }

        protected override object EvalIntList(ParseTree tree, params object[] paramlist)
        {
            // Only INT tokens are kept, separators are dropped; the literal's value is a
            // List<int>.
            return new LitteralExpression
            {
                Value = Nodes.Where(n => n.Token.Type == TokenType.INT).Select(n => int.Parse(n.Token.Text, CultureInfo.InvariantCulture)).ToList()
            };
        }

        protected override object EvalFunctionOrProperty(ParseTree tree, params object[] paramlist)
        {
            var first = Nodes[0];
            if (first.Token.Type == TokenType.PROPERTYLINK)
            {
                // The whole token text of the link is handed to MenuPropertyLink to resolve.
                return new ActionParameterExpression { Link = new MenuPropertyLink(first.Token.Text) };
            }

            var id = first.Token.Text;
            var hasCall = Nodes.Count > 1 && Nodes[1].Token.Type == TokenType.OPENBRACKET;
            var colon = Nodes.FindIndex(n => n.Token.Type == TokenType.COLON);

            // Example: Level(5) has an open bracket second and no colon, so it is a call; int:5
            // has no bracket after the id, so it falls to the cast branch.
            if (hasCall && (colon < 0 || Nodes.Take(colon).Count(n => n.Token.Type == TokenType.CLOSEBRACKET) > 0))
            {
                // Id(args): the arguments are the rules before the closing bracket.
                var close = Nodes.FindIndex(n => n.Token.Type == TokenType.CLOSEBRACKET);
                // Arguments are the rule children before the first CLOSEBRACKET among this node's
                // children, in order.
                return new ActionScriptFunctionExpression
                {
                    FunctionId = id,
                    Arguments = Nodes.Take(close).Where(n => n.Token.Type < TokenType.EOF).Select(n => Build(tree, n)).ToList()
                };
            }

            if (colon >= 0)
            {
                // type:value or type:(a, b)
                return new CastedParameterExpression
                {
                    ParameterTypeName = id,
                    ParameterValues = Nodes.Skip(colon + 1).Where(n => n.Token.Type < TokenType.EOF).Select(n => Build(tree, n)).ToList()
                };
            }

            // A bare id with neither call brackets nor colon is a reference to the property of
            // that id.
            return new ActionParameterExpression { Link = new MenuPropertyLink(id) };
        }
    }
}
