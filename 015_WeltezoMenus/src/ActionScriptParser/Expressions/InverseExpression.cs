namespace Weltezo.Menus.ActionScriptParser.Expressions
{
    /// <summary>
    /// An expression that represents the runtime inverse of an expression.
    /// </summary>
    class InverseExpression : Expression
    {
        /// <summary>
        /// The expression that is to be inversed.
        /// </summary>
        public Expression Child { get; set; }

        /// <summary>
        /// Evaluate the expression.
        /// </summary>
        /// <param name="context">The execution context to evaluate within.</param>
        /// <returns>The inversed value of the expression.</returns>
        public override object Execute(IExecutionContext context, bool debug)
        {
            // Negation is strictly boolean. A non-bool child result is an error, not a falsy
            // value.
            object value = Child.Execute(context, debug);

            if (!(value is bool))
            {
                // The script text is attached only when the context source is a MenuAction.
                MenuAction action = context.ContextSource as MenuAction;
                if (action != null)
                {
                    throw new System.InvalidCastException(string.Format("Invalid cast to bool while executing menu script expression '{0}'.", action.Script));
                }
                else
                {
                    throw new System.InvalidCastException(string.Format("Invalid cast to bool while executing menu script expression."));
                }
            }

            // The cast cannot fail, because the type check above has already passed.
            return !((bool)value);
        }

        /// <summary>
        /// Determine if this operation is virtual given a certain context.
        /// </summary>
        /// <param name="context">The context to evaluate within.</param>
        /// <returns>True if this expression is virtual given a context, otherwise false.</returns>
        public override bool IsVirtual(IExecutionContext context)
        {
            // Negation adds no virtualness of its own. The result depends only on the child.
            return Child.IsVirtual(context);
        }

        /// <summary>
        /// Clone this expression tree.
        /// </summary>
        /// <returns>A cloned expression tree.</returns>
        public override Expression Clone()
        {
            InverseExpression cloned = new InverseExpression();
            cloned.Child = Child.Clone();
            return cloned;
        }

        /// <summary>
        /// Produces a serialized tree string representation of this expression and any sub expressions.
        /// </summary>
        /// <param name="options">Options to alter the format of the output.</param>
        /// <returns>The serialized tree as a string.</returns>
        public override string PrintTree(FormatOptions options)
        {
            // A single-node child, such as a literal or an identifier, is printed bare, as in
            // "!x". Anything larger is wrapped, as in "!(a == b)", so that the negation covers the
            // whole subtree.
            if (Child.Count == 1)
            {
                return string.Format("!{0}", Child.PrintTree(options));
            }
            else
            {
                return string.Format("!({0})", Child.PrintTree(options));
            }
        }

        /// <summary>
        /// Get the number of expressions contained by this expression tree node including children.
        /// </summary>
        /// <returns>The number of child expressions.</returns>
        public override int Count
        {
            get
            {
                // This node counts as 1 plus the child subtree. For "!(a == b)" that is 1 + 3 = 4.
                return Child.Count + 1;
            }
        }
    }
}
