namespace Weltezo.Menus.ActionScriptParser.Expressions
{
	/// <summary>
	/// Represents an boolean operation (&& or ||) of two boolean expressions.
	/// </summary>
	internal class BooleanOperationExpression : BinaryOperationExpression
	{
		/// <summary>
		/// Gets or sets the operation type (&& or ||).
		/// </summary>
		public OperationType Type { get; set; }

		/// <summary>
		/// Executes this boolean operation.
		/// </summary>
		/// <param name="context">The execution context.</param>
		/// <param name="debug">True to build execution tree i.e call trace</param>
		/// <returns>result of this operation</returns>
		public override object Execute(IExecutionContext context, bool debug)
		{
			// Results are unboxed to bool. A non-bool result throws InvalidCastException, and null
			// throws NullReferenceException. The right side runs only when the left does not
			// decide the result: it is skipped after false for And and after true for Or.
			bool l = (bool)this.LeftChild.Execute(context, debug);

			switch (this.Type)
			{
				case OperationType.And:
					return l && (bool)RightChild.Execute(context, debug);
				case OperationType.Or:
					return l || (bool)RightChild.Execute(context, debug);
				default:
					throw new ObvolinActionScriptException("Invalid boolean operation type");
			}
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>deep clone of this instance</returns>
		public override Expression Clone()
		{
			return new BooleanOperationExpression
			{
				Type = Type,
				LeftChild = LeftChild.Clone(),
				RightChild = RightChild.Clone()
			};
		}

		/// <summary>
		/// A left child using the other operator is bracketed to keep its grouping, as in (a || b)
		/// &amp;&amp; c. A left child with the same operator needs no brackets.
		/// </summary>
		public override string PrintTree(FormatOptions options)
		{
			if (Type == OperationType.And)
			{
				var op = options.HasFlag(FormatOptions.NoSpaces) ? "&&" : " && ";
				var right = RightChild.PrintTree(options);
				if (RightChild is BooleanOperationExpression && ((BooleanOperationExpression)RightChild).Type != OperationType.And)
				{
					right = "(" + right + ")";
				}

				if (LeftChild is BooleanOperationExpression && ((BooleanOperationExpression)LeftChild).Type != OperationType.And)
				{
					return string.Format(
						"({0}){1}{2}",
						LeftChild.PrintTree(options),
						op,
						right);
				}

				return string.Format(
					"{0}{1}{2}",
					LeftChild.PrintTree(options),
					op,
					right);
			}

			var op2 = options.HasFlag(FormatOptions.NoSpaces) ? "||" : " || ";
			if (LeftChild is BooleanOperationExpression && ((BooleanOperationExpression)LeftChild).Type != OperationType.Or)
			{
				return string.Format(
					"({0}){1}{2}",
					LeftChild.PrintTree(options),
					op2,
					RightChild.PrintTree(options));
			}

			return string.Format(
				"{0}{1}{2}",
				LeftChild.PrintTree(options),
				op2,
				RightChild.PrintTree(options));
		}

		/// <summary>
		/// Represents the type of Boolean Operation e.g And(&&) or (Or) ||
		/// </summary>
		public enum OperationType
		{
			/// <summary>
			/// Represents 'And' Boolean Operation
			/// </summary>
			And,

			/// <summary>
			/// Represents 'Or' Boolean Operation
			/// </summary>
			Or
		}
	}
}
