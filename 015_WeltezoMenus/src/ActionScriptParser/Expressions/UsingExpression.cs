namespace Weltezo.Menus.ActionScriptParser.Expressions
{
    /// <summary>
    /// An expression to bind a disposable token.
    /// </summary>
    class UsingExpression : Expression
    {
        /// <summary>
        /// The token to generate.
        /// </summary>
        public ActionScriptFunctionExpression TokenGenerator { get; set; }

        /// <summary>
        /// The code block to run.
        /// </summary>
        public BlockExpression CodeBlock { get; set; }

        /// <summary>
        /// Evaluate the using block.
        /// </summary>
        /// <param name="context">The execution context to evaluate within.</param>
        public override object Execute(IExecutionContext context, bool debug)
        {
            // The token is created before the block runs. If creating it throws, there is nothing
            // to dispose.
            object token = TokenGenerator.Execute(context, debug);

            // A non-disposable result, including null, is rejected before the block runs, so the
            // block never executes without a token.
            if(!(token is System.IDisposable))
            {
                MenuAction action = context.ContextSource as MenuAction;
                if (action != null)
                {
                    throw new System.InvalidCastException(string.Format("Input expression to using block does not evaluate to IDisposeable '{0}'.", action.Script));
                }
                else
                {
                    throw new System.InvalidCastException(string.Format("Input expression to using block does not evaluate to IDisposeable."));
                }
            }

            // The finally clause guarantees Dispose even when the block throws. The exception
            // still propagates after disposal.
            try
            {
                CodeBlock.Execute(context, debug);
            }
            finally
            {
                ((System.IDisposable)token).Dispose();
            }
            // The value of the block is discarded, so a using statement always evaluates to null.
            return null;
        }

        /// <summary>
        /// Determine if this operation is virtual given a certain context.
        /// </summary>
        /// <param name="context">The context to evaluate within.</param>
        /// <returns>True if this expression is virtual given a context, otherwise false.</returns>
        public override bool IsVirtual(IExecutionContext context)
        {
            return TokenGenerator.IsVirtual(context) || CodeBlock.IsVirtual(context);
        }

        /// <summary>
        /// Clone this expression tree.
        /// </summary>
        /// <returns>A cloned expression tree.</returns>
        public override Expression Clone()
        {
            UsingExpression cloned = new UsingExpression();
            // The casts require Clone on these node types to return the same concrete type.
            // Otherwise Clone throws InvalidCastException.
            cloned.TokenGenerator = (ActionScriptFunctionExpression)this.TokenGenerator.Clone();
            cloned.CodeBlock = (BlockExpression)this.CodeBlock.Clone();
            return cloned;
        }

        /// <summary>
        /// Produces a serialized tree string representation of this expression and any sub expressions.
        /// </summary>
        /// <param name="options">Options to alter the format of the output.</param>
        /// <returns>The serialized tree as a string.</returns>
        public override string PrintTree(FormatOptions options)
        {
            string spaceIndent;
            // The separator is chosen as in ConditionalExpression. NewLines wins over NoSpaces.
            if (options.HasFlag(FormatOptions.NewLines))
            {
                spaceIndent = "\n";
            }
            else if (options.HasFlag(FormatOptions.NoSpaces))
            {
                spaceIndent = string.Empty;
            }
            else
            {
                spaceIndent = " ";
            }

            // This prints "using(t) { body }" with the chosen separator between the header, the
            // braces and the body.
            return string.Format("using({0}){4}{2}{4}{1}{4}{3}", TokenGenerator.PrintTree(options), CodeBlock.PrintTree(options), "{", "}", spaceIndent);
        }

        /// <summary>
        /// Get the number of expressions contained by this expression tree node including children.
        /// </summary>
        /// <returns>The number of child expressions.</returns>
        public override int Count
        {
            get
            {
                // This node counts as 1, plus the generator subtree and the block subtree.
                return 1 + TokenGenerator.Count + CodeBlock.Count;
            }
        }
    }
}
