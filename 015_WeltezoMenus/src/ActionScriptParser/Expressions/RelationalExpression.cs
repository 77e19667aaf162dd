namespace Weltezo.Menus.ActionScriptParser.Expressions
{
    /// <summary>
    /// An expression that represents a comparison operation.
    /// </summary>
    class RelationalExpression : BinaryOperationExpression
    {
        /// <summary>
        /// Types of supported comparison operations.
        /// </summary>
        public enum OperationType
        {
            /// <summary>
            /// Equality operation (==)
            /// </summary>
            Equal,

            /// <summary>
            /// Inequality operation (!=)
            /// </summary>
            NotEqual,

            /// <summary>
            /// Greater Than operation (&gt;)
            /// </summary>
            Greater,

            /// <summary>
            /// Less Than operation (&lt;)
            /// </summary>
            Less,

            /// <summary>
            /// Greater Than or Equal operation (&gt;=)
            /// </summary>
            GreaterEqual,

            /// <summary>
            /// Less Than or Equal operation (&lt;=)
            /// </summary>
            LessEqual,
        }

        /// <summary>
        /// The comparison operation to conduct.
        /// </summary>
        public OperationType Type { get; set; }

        /// <summary>
        /// Evaluate the comparison.
        /// </summary>
        /// <param name="context">The execution context to evaluate within.</param>
        /// <returns>The return value of the comparison if defined, null otherwise.</returns>
        public override object Execute(IExecutionContext context, bool debug)
        {
            // Both operands are always evaluated, left first, so there is no short-circuit.
            // Binding is dynamic, so the operators resolve at run time against the actual operand
            // types.
            dynamic left = LeftChild.Execute(context, debug);
            dynamic right = RightChild.Execute(context, debug);

            switch (Type)
            {
            case OperationType.Equal:
                // With dynamic operands, == uses the runtime operator. Mismatched types such as
                // int versus string can throw a RuntimeBinderException instead of returning false.
                return left == right;
            case OperationType.NotEqual:
                return left != right;
            case OperationType.Greater:
                // Ordering operators need both runtime types to support them. null or string
                // operands raise a binder exception at run time.
                return left > right;
            case OperationType.GreaterEqual:
                return left >= right;
            case OperationType.Less:
                return left < right;
            case OperationType.LessEqual:
                return left <= right;
            // This is reached only if Type holds a value outside the declared enumeration, for
            // example after a cast from an integer.
            default:
                throw new ObvolinActionScriptException("Unknown comparison operation");
            }
        }

        /// <summary>
        /// Clone this expression tree.
        /// </summary>
        /// <returns>A cloned expression tree.</returns>
        public override Expression Clone()
        {
            RelationalExpression cloned = new RelationalExpression();
            cloned.LeftChild = LeftChild.Clone();
            cloned.RightChild = RightChild.Clone();
            // Type is a plain enum and is copied by value. The child subtrees are cloned in full.
            cloned.Type = Type;
            return cloned;
        }

        /// <summary>
        /// Produces a serialized tree string representation of this expression and any sub expressions.
        /// </summary>
        /// <param name="options">Options to alter the format of the output.</param>
        /// <returns>The serialized tree as a string.</returns>
        public override string PrintTree(FormatOptions options)
        {
            string mathOp;
            // This mapping must stay in step with the operators used in Execute, so that printed
            // trees re-parse to the same operation.
            switch (Type)
            {
            case OperationType.Equal:
                mathOp = "==";
                break;

            case OperationType.NotEqual:
                mathOp = "!=";
                break;

            case OperationType.Greater:
                mathOp = ">";
                break;

            case OperationType.GreaterEqual:
                mathOp = ">=";
                break;

            case OperationType.Less:
                mathOp = "<";
                break;

            case OperationType.LessEqual:
                mathOp = "<=";
                break;

            default:
                throw new ObvolinActionScriptException("Unknown comparison operation");
            }

            string leftString = LeftChild.PrintTree(options);
            // Compound operands are wrapped so that precedence survives printing. "a == b"
            // compared with c prints as "(a == b) > c".
            if (LeftChild.Count > 1)
            {
                leftString = "(" + leftString + ")";
            }

            string rightString = RightChild.PrintTree(options);
            if (RightChild.Count > 1)
            {
                rightString = "(" + rightString + ")";
            }

            // Only NoSpaces matters here. NewLines does not affect a relational expression, which
            // always stays on one line.
            if (options.HasFlag(FormatOptions.NoSpaces))
            {
                return string.Format("{0}{1}{2}", leftString, mathOp, rightString);
            }
            else
            {
                return string.Format("{0} {1} {2}", leftString, mathOp, rightString);
            }
        }
    }
}
