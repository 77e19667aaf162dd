/*
 * Lists the token kinds the script lexer and parser use. No member sets a value, so each one takes
 * its zero-based position in the list.
 */
namespace Weltezo.Menus.ActionScriptParser
{
    /// <summary>
    /// Enountered tokens used by the script lexer/parser.
    /// </summary>
    public enum TokenType
    {
        /// <summary>
        /// _NONE_ is 0, which is also the default value of a TokenType field that has not been
        /// assigned.
        /// </summary>
        _NONE_,
        _UNDETERMINED_,
        FunctionOrProperty,
        IntList,
        Term,
        BoolExpr,
        RelationExpr,
        AddExpr,
        MultExpr,
        NotExpr,
        Atom,
        Expression,
        ArgumentExpression,
        Block,
        Conditional,
        Using,
        Statement,
        Start,
        EOF,
        IF,
        ELSE,
        USING,
        INT,
        FLOAT,
        STRING,
        CHARLIST,
        BOOL,
        ID,
        OPENBRACKET,
        CLOSEBRACKET,
        OPENBRACE,
        CLOSEBRACE,
        COMMA,
        NULL,
        PROPERTYLINK,
        SEMICOLON,
        COLON,
        NOT,
        PLUSMINUS,
        MULTDIV,
        BOOLEAN,
        RELATIONAL,
        /// <summary>
        /// Adding a member anywhere but the end shifts the number of every member after it.
        /// </summary>
        WHITESPACE,
    }
}
