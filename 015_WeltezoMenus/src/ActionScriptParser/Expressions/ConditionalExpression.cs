namespace Weltezo.Menus.ActionScriptParser.Expressions
{
    /// <summary>
    /// An expression that represents an if statement.
    /// </summary>
    class ConditionalExpression : Expression
    {
        /// <summary>
        /// The condition of the if statement.
        /// </summary>
        public Expression Condition { get; set; }

        /// <summary>
        /// The true part of the if statement.
        /// </summary>
        public Expression TrueExpression { get; set; }

        /// <summary>
        /// The false part of the if statement.
        /// </summary>
        public Expression FalseExpression { get; set; }

        /// <summary>
        /// Evaluate the conditional.
        /// </summary>
        /// <param name="context">The execution context to evaluate within.</param>
        /// <returns>The return value of the conditional.</returns>
        public override object Execute(IExecutionContext context, bool debug)
        {
            // The condition runs first and only once, so any side effects it has happen before
            // either branch is chosen.
            object condition = Condition.Execute(context, debug);

            // The script language has no truthiness. Only a boxed bool is accepted, and null,
            // numbers and strings all fail here.
            if (!(condition is bool))
            {
                // The script text is added to the message only when the context source is a
                // MenuAction. Any other IContextParameterSource gets the generic message.
                MenuAction action = context.ContextSource as MenuAction;
                if (action != null)
                {
                    throw new System.InvalidCastException(string.Format("Invalid cast to bool while evaluating conditional expression '{0}'.", action.Script));
                }
                else
                {
                    throw new System.InvalidCastException(string.Format("Invalid cast to bool while evaluating conditional expression."));
                }
            }

            // Exactly one branch runs. The branch not taken is never executed.
            if ((bool)condition)
            {
                return TrueExpression.Execute(context, debug);
            }
            else if (FalseExpression != null)
            {
                // When the condition is false and there is no else part, nothing runs and the
                // whole if evaluates to null.
                return FalseExpression.Execute(context, debug);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Determine if this operation is virtual given a certain context.
        /// </summary>
        /// <param name="context">The context to evaluate within.</param>
        /// <returns>True if this expression is virtual given a context, otherwise false.</returns>
        public override bool IsVirtual(IExecutionContext context)
        {
            // The result is virtual if any part could be virtual, even a branch that would not run
            // in this context. FalseExpression is optional, so it is null-checked.
            return Condition.IsVirtual(context) || TrueExpression.IsVirtual(context) || (FalseExpression != null && FalseExpression.IsVirtual(context));
        }

        /// <summary>
        /// Clone this expression tree.
        /// </summary>
        /// <returns>A cloned expression tree.</returns>
        public override Expression Clone()
        {
            ConditionalExpression cloned = new ConditionalExpression();
            // Condition is cloned without a null check, so it must be set before Clone is called.
            cloned.Condition = Condition.Clone();

            // TrueExpression is null-checked here, but Execute, IsVirtual, PrintTree and Count all
            // use it unchecked. A clone with no true part cannot be run or printed.
            if (TrueExpression != null)
            {
                cloned.TrueExpression = TrueExpression.Clone();
            }

            if (FalseExpression != null)
            {
                cloned.FalseExpression = FalseExpression.Clone();
            }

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
            // NewLines takes precedence over NoSpaces when both flags are set.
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

            if (FalseExpression != null)
            {
                // The braces are passed in as arguments 3 and 4 because literal braces in a format
                // string would have to be escaped. With a single space this prints "if(c) { t }
                // else { f }".
                return string.Format("if({0}){5}{3}{5}{1}{5}{4}{5}else{5}{3}{5}{2}{5}{4}", Condition.PrintTree(options), TrueExpression.PrintTree(options), FalseExpression.PrintTree(options), "{", "}", spaceIndent);
            }
            else
            {
                // The argument indices shift down here because there is no false part. The braces
                // are {2}/{3} and the separator is {4}.
                return string.Format("if({0}){4}{2}{4}{1}{4}{3}", Condition.PrintTree(options), TrueExpression.PrintTree(options), "{", "}", spaceIndent);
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
                // This node counts as 1, plus every node in each child subtree. Other nodes'
                // PrintTree uses this total to decide whether to add parentheses.
                return 1 + Condition.Count + TrueExpression.Count + (FalseExpression != null ? FalseExpression.Count : 0);
            }
        }
    }
}
