/*
 * Represents a parsed command as a tree of CommandNode objects. It can print the command back as
 * text, trim nodes from the end of the tree, search for token types, and evaluate the command.
 * Parsing and evaluation share one CommandEvalData through EvalData, which Eval sets before any
 * node is evaluated. The removal methods edit the tree in place. They use one recursive walk, and
 * a flag passed by ref is shared by every level of that walk.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers.CommandParser
{
    public class CommandTree : ParseTree
    {
        /// <summary>
        /// Used while parsing and in <see cref="Eval"/>
        /// </summary>
        private CommandEvalData evalData;

        /// <summary>
        /// The eval data for this tree. Used while parsing and evaluation
        /// </summary>
        public CommandEvalData EvalData
        {
            get { return evalData; }
            set { evalData = value; }
        }


        /// <summary>
        /// Creates a command node for the given token
        /// </summary>
        /// <param name="token"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public override ParseNode CreateNode(Token token, string text)
        {
            // Every node created here gets this tree as its Parent, so a node added during parsing
            // is linked to this tree.
            return new CommandNode(token, text) { Parent = this };
        }


        /// <summary>
        /// Print the command to a human readable format
        /// </summary>
        /// <returns></returns>
        public string PrintCommand()
        {
            return PrintCommandNode(this);

        }

        /// <summary>
        /// Builds the text in post-order: all child subtrees are printed first, in order, and this
        /// node's own token text is appended after them.
        /// </summary>
        private string PrintCommandNode(ParseNode node)
        {
            string tmp = string.Empty;
            foreach (ParseNode childNode in node.Nodes)
            {
                tmp += PrintCommandNode(childNode);
            }

            // The spacing rule depends on the token type. Digits, dots and similar tokens join
            // with no space, so DIGIT, DOT, DIGIT gives "1.2". Keyword tokens get a space on both
            // sides. GROUP, COPY, MOVE and SEMICOLON get a trailing space, and REPLACE gets a
            // leading space.
            switch (node.Token.Type)
            {
                case TokenType.DIGIT:
                case TokenType.DOT:
                case TokenType.FULL:
                case TokenType.OFF:
                case TokenType.PLUS:
                case TokenType.MINUS:
                case TokenType.ALL:
                case TokenType.RECORD:
                case TokenType.DELETE:
                case TokenType.UPDATE:
                case TokenType.RECORDUPDATE:
                    tmp += node.Token.Text;
                    break;
                case TokenType.REPLACE:
                    tmp += $" {node.Token.Text}";
                    break;
                case TokenType.SELECTIF:
                case TokenType.PLAYBACK:
                case TokenType.CUE:
                case TokenType.TIME:
                case TokenType.FIXTURE:
                case TokenType.ATA:
                case TokenType.ATB:
                case TokenType.ATC:
                case TokenType.ATD:
                case TokenType.ATE:
                case TokenType.ATL:
                case TokenType.I:
                case TokenType.P:
                case TokenType.C:
                case TokenType.G:
                case TokenType.B:
                case TokenType.E:
                case TokenType.S:
                case TokenType.FX:
                case TokenType.THROUGH:
                case TokenType.AND:
                case TokenType.NOT:
                case TokenType.IN:
                case TokenType.AT:
                case TokenType.PATTERN:
                case TokenType.SLASH:
                    tmp += $" {node.Token.Text} ";
                    break;
                case TokenType.GROUP:
                case TokenType.COPY:
                case TokenType.MOVE:
                case TokenType.SEMICOLON:
                    tmp += $"{node.Token.Text} ";
                    break;
                // Any other type, for example the Start root, adds no text of its own and only
                // passes up its children's text.
                default:
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Removes the last node in the acw node tree
        /// </summary>
        internal void RemoveLastNode()
        {
            // Every TokenType value is passed, so the first parent reached that holds a terminal
            // child deletes it. Only the last terminal is removed, plus any empty nodes trailing
            // after it.
            bool removedNode = false;
            // Calls remove
            RemoveLastNode(this, ref removedNode, new List<TokenType>((TokenType[])Enum.GetValues(typeof(TokenType))));
        }

        /// <summary>
        /// Removes nodes from the end of the acw tree until types of 
        /// nodes to remove is encountered.
        /// </summary>
        /// <param name="types"></param>
        internal void RemoveNodesUntilMatchingType(List<TokenType> types)
        {
            // Trailing subtrees under nodes whose type is not in types are removed whole. When a
            // node whose type is in types is reached, one terminal child is removed from it and
            // the walk stops.
            bool removedNode = false;
            // Calls remove
            RemoveLastNode(this, ref removedNode, types);
        }

        /// <summary>
        /// <see cref="RemoveLastNode()"/>
        /// </summary>
        /// <param name="node"></param>
        /// <param name="removedNode"></param>
        /// <returns></returns>
        private bool RemoveLastNode(ParseNode node, ref bool removedNode, List<TokenType> typesToDelete)
        {
            // Terminal token types report true, meaning "drop me", to the caller. A node never
            // removes itself; only its parent removes it.
            switch(node.Token.Type)
            {
                case TokenType.DIGIT:
                case TokenType.DOT:
                case TokenType.FULL:
                case TokenType.OFF:
                case TokenType.PLUS:
                case TokenType.MINUS:
                case TokenType.ALL:
                case TokenType.GROUP:
                case TokenType.TIME:
                case TokenType.FIXTURE:
                case TokenType.ATA:
                case TokenType.ATB:
                case TokenType.ATC:
                case TokenType.ATD:
                case TokenType.ATE:
                case TokenType.ATL:
                case TokenType.I:
                case TokenType.P:
                case TokenType.C:
                case TokenType.G:
                case TokenType.B:
                case TokenType.E:
                case TokenType.S:
                case TokenType.FX:
                case TokenType.THROUGH:
                case TokenType.AND:
                case TokenType.NOT:
                case TokenType.IN:
                case TokenType.AT:
                case TokenType.PATTERN:
                    return true;
            }

            // The loop always works on the current last child. It stops as soon as any level sets
            // the shared removedNode flag.
            while (!removedNode && (node.Nodes.Count > 0))
            {
                ParseNode childnode = node.Nodes[node.Nodes.Count - 1];

                if (RemoveLastNode(childnode, ref removedNode, typesToDelete))
                {
                    removedNode = true;

                    // If this node's type is listed, the terminal child is deleted and the flag
                    // stays true. If the node is neither listed nor Start, the flag is reset, so
                    // the child is deleted below and the loop goes on. A Start node that is not
                    // listed stops the walk and keeps its child.
                    if (typesToDelete.Contains(node.Token.Type))
                    {
                        node.Nodes.Remove(childnode);
                    }
                    else if (node.Token.Type != TokenType.Start)
                    {
                        removedNode = false;
                    }
                    else
                    {
                        return false;
                    }
                }
                // Reached with the flag false when the child subtree removed nothing (for example,
                // it was empty) or the flag was reset. Either way the whole child is dropped and
                // the previous sibling is tried next.
                if (removedNode == false)
                {
                    node.Nodes.Remove(childnode);
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first, pre-order search that stops at the first match. The owner of nodes is not
        /// itself checked, and an empty sequence gives false.
        /// </summary>
        internal bool ContainsNodeOfType(IEnumerable<TokenType> tokenList, IEnumerable<ParseNode> nodes)
        {
            foreach (ParseNode node in nodes)
            {
                if (tokenList.Contains(node.Token.Type) == true)
                {
                    return true;
                }
                if (ContainsNodeOfType(tokenList, node.Nodes) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates what to do with each node in the tree, and what type each node should return.
        /// </summary>
        /// <param name="evalData"></param>
        /// <returns></returns>
        public object Eval(CommandEvalData evalData)
        {
            // Stored before evaluating so that nodes, which receive this tree, can read the shared
            // data.
            EvalData = evalData;
            if (Nodes.Count > 0)
            {
                // Only the first top-level node is evaluated. Its result is returned, and a tree
                // with no nodes returns null.
                return Nodes[0].Eval(this);
            }
            return null;
        }
    }
}
