/*
 * Holds a parse tree: a root ParseTree node that carries the error list, with ParseNode children
 * nested through their Nodes lists and pointing back through Parent. Evaluation starts at the
 * root's first child and recurses through Eval, which dispatches on each node's token type to a
 * virtual Eval hook. The base hooks throw NotImplementedException, except EvalStart, which returns
 * a fixed message. A subclass supplies the semantics by overriding these hooks, and CreateNode is
 * the hook that lets it create its own node type. PrintTree renders the same structure as indented
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Weltezo.Menus.ActionScriptParser
{

    /// <summary>
    /// A serializable list type for the parse errors collected in a tree's Errors field.
    /// </summary>
    [Serializable]
    public class ParseErrors : List<ParseError>
    {
        public ParseErrors()
        {

        }
    }

    [Serializable]
    public class ParseTree: ParseNode
    {
        /// <summary>
        /// The constructor fills Errors with an empty list, but it never sets Skipped, so Skipped
        /// is null until something assigns it.
        /// </summary>
        public ParseErrors Errors;
        public List<Token> Skipped;

        /// <summary>
        /// The root node's Text is "ParseTree", while its token, typed Start, has the text "Root".
        /// PrintTree shows the former, and Eval's default branch would return the latter.
        /// </summary>
        public ParseTree()
            : base(new Token(), "ParseTree")
        {
            Token.Type = TokenType.Start;
            Token.Text = "Root";
            this.Errors = new ParseErrors();
        }

        /// <summary>
        /// Walks the tree depth first from the root and writes each node's Text on its own line,
        /// indented two spaces per level. For example, a root with one child "Expr" yields
        /// "ParseTree" and then "  Expr".
        /// </summary>
        public string PrintTree()
        {
            StringBuilder sb = new StringBuilder();
            int indent = 0;
            this.PrintNode(sb, this, indent);
            return sb.ToString();
        }

        private void PrintNode(StringBuilder sb, ParseNode node, int indent)
        {
            string pad = "".PadLeft(indent, ' ');
            sb.Append(pad);
            sb.AppendLine(node.Text);
            foreach (var node_ in node.Nodes)
            {
                this.PrintNode(sb, node_, indent + 2);
            }

        }

        /// <summary>
        /// Skips the root's own EvalStart and begins at its first child, passing this tree down so
        /// that nodes can evaluate their children. If the tree has no children, the Nodes[0]
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public object Eval(params object[] paramlist)
        {
           return Nodes[0].Eval(this, paramlist);
        }

    }


    [Serializable]
    [XmlInclude(typeof(ParseTree))]
    public class ParseNode
    {
        protected string text;

        protected List<ParseNode> nodes;
        public List<ParseNode> Nodes
        {
            get { return nodes; }
        }

        /// <summary>
        /// Excluded from XML serialization because this back-reference to the parent would make the
        /// object graph cyclic.
        /// </summary>
        [XmlIgnore]
        public ParseNode Parent;

        [XmlIgnore]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public Token Token;

        /// <summary>
        /// Builds a child whose Parent is this node but does not add it to Nodes, so the caller
        /// must append it. Because the method is virtual, a subclass can return its own node type
        /// here and the tree then carries that type's Eval overrides.
        /// </summary>
        public virtual ParseNode CreateNode(Token token, string text)
        {
            ParseNode child = new ParseNode(token, text);
            child.Parent = this;
            return child;
        }

        protected ParseNode(Token token, string text)
        {
            this.Token = token;
            this.text = text;
            nodes = new List<ParseNode>();
        }

        /// <summary>
        /// Because index is passed by value into the ref overload, the caller never sees how far it
        /// was counted down.
        /// </summary>
        protected object GetValue(ParseTree tree, TokenType type, int index)
        {
            return GetValue(tree, type, ref index);
        }

        /// <summary>
        /// Evaluates the child that is the index-th (zero-based) among those with the given token
        /// type, returning null when index is negative or there are too few matches. Each match
        /// decrements index. For example, with index 1 over children typed A, B, A, the first A
        /// leaves 0 and the second leaves -1, so the second A is evaluated. When nothing is found,
        /// index comes back reduced by the number of matches seen.
        /// </summary>
        protected object GetValue(ParseTree tree, TokenType type, ref int index)
        {
            object retval = null;
            if (index < 0)
                return retval;

            foreach (var node in this.nodes)
            {
                if (node.Token.Type == type)
                {
                    index = index - 1;
                    if (index < 0)
                    {
                        retval = node.Eval(tree);
                        break;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Dispatches on this node's token type to the matching virtual hook. Any type without a
        /// case is treated as a terminal and yields its token text.
        /// </summary>
        internal object Eval(ParseTree tree, params object[] paramlist)
        {
            object retval = null;
            switch (this.Token.Type)
            {
                case TokenType.FunctionOrProperty:
                    retval = EvalFunctionOrProperty(tree, paramlist);
                    break;
                case TokenType.IntList:
                    retval = this.EvalIntList(tree, paramlist);
                    break;
                case TokenType.Term:
                    retval = this.EvalTerm(tree, paramlist);
                    break;
                case TokenType.BoolExpr:
                    retval = this.EvalBoolExpr(tree, paramlist);
                    break;
                case TokenType.RelationExpr:
                    retval = this.EvalRelationExpr(tree, paramlist);
                    break;
                case TokenType.AddExpr:
                    retval = this.EvalAddExpr(tree, paramlist);
                    break;
                case TokenType.MultExpr:
                    retval = this.EvalMultExpr(tree, paramlist);
                    break;
                case TokenType.NotExpr:
                    retval = this.EvalNotExpr(tree, paramlist);
                    break;
                case TokenType.Atom:
                    retval = this.EvalAtom(tree, paramlist);
                    break;
                case TokenType.Expression:
                    retval = this.EvalExpression(tree, paramlist);
                    break;
                case TokenType.ArgumentExpression:
                    retval = this.EvalArgumentExpression(tree, paramlist);
                    break;
                case TokenType.Block:
                    retval = this.EvalBlock(tree, paramlist);
                    break;
                case TokenType.Conditional:
                    retval = this.EvalConditional(tree, paramlist);
                    break;
                case TokenType.Using:
                    retval = this.EvalUsing(tree, paramlist);
                    break;
                case TokenType.Statement:
                    retval = this.EvalStatement(tree, paramlist);
                    break;
                case TokenType.Start:
                    retval = this.EvalStart(tree, paramlist);
                    break;
                default:
                    retval = this.Token.Text;
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Every hook from here on throws NotImplementedException until a subclass overrides it, so
        /// evaluating a node whose type reaches a hook that has not been overridden fails.
        /// </summary>
        protected virtual object EvalFunctionOrProperty(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalIntList(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalTerm(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalBoolExpr(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalRelationExpr(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalAddExpr(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalMultExpr(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalNotExpr(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalAtom(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalExpression(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalArgumentExpression(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalBlock(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalConditional(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalUsing(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        protected virtual object EvalStatement(ParseTree tree, params object[] paramlist)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike the other hooks, EvalStart returns a message instead of throwing. ParseTree.Eval
        /// does not call it on the root, because it starts at the first child.
        /// </summary>
        protected virtual object EvalStart(ParseTree tree, params object[] paramlist)
        {
            return "Could not interpret input; no semantics implemented.";
        }


    }



}
