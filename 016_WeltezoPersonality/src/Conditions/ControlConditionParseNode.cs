/*
 * Turns a condition term that is a quoted string or character list into a
 * ControlReferenceExpression naming a control, and leaves every other term to the base
 * ActionScript evaluation. CreateNode builds children of this same class, so nested terms also use
 * this override.
 */
using System;

using Weltezo.Menus.ActionScriptParser;

namespace Weltezo.Personality.Conditions
{
    class ControlConditionParseNode : ActionScriptParseNode
    {
        public ControlConditionParseNode(Token token, string text) : base(token, text)
        { }

        public override ParseNode CreateNode(Token token, string text)
        {
            ControlConditionParseNode pn = new ControlConditionParseNode(token, text);
            // Each child records this node as its parent.
            pn.Parent = this;
            return pn;
        }

        protected override object EvalTerm(ParseTree tree, params object[] paramlist)
        {
            // Only the token type of the first child node chooses the branch.
            ControlConditionParseNode pn = this.Nodes[0] as ControlConditionParseNode;
            switch (pn.Token.Type)
            {
                case TokenType.CHARLIST:
                case TokenType.STRING:
                    ControlReferenceExpression ctrlref = new ControlReferenceExpression();
                    // A quoted string becomes a control name: surrounding spaces, then single
                    // quotes, are stripped, so ' Dimmer ' gives Dimmer. Numbers stay numbers.
                    ctrlref.ControlName = pn.Token.Text.Trim().Trim('\'');
                    return ctrlref;
                default:
                    // Any other token type is evaluated by the base parse node.
                    return base.EvalTerm(tree, paramlist);
            }
        }
    }
}
