/*
 * Parse tree that creates ActionScriptParseNode nodes and makes itself the parent of each one.
 */
namespace Weltezo.Menus.ActionScriptParser
{
    public class ActionScriptParseTree: ParseTree
    {
        public ActionScriptParseTree()
        { }

        public override ParseNode CreateNode(Token token, string text)
        {
            return new ActionScriptParseNode(token, text) { Parent = this };
        }
    }
}
