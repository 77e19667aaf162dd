using System;

namespace Weltezo.Menus.ActionScriptParser.Expressions
{
	/// <summary>
	/// This class represents an arithmetic(+, -, *, /) expression in the tree.
	/// </summary>
	internal class ArithmeticExpression : BinaryOperationExpression
	{
		/// <summary>
		/// Deep copy. Both children must be set, because each one is cloned.
		/// </summary>
		public override Expression Clone()
		{
			return new ArithmeticExpression
			{
				LeftChild = LeftChild.Clone(),
				RightChild = RightChild.Clone(),
				Type = Type
			};
		}

		/// <summary>
		/// Gets or sets the operation type.
		/// </summary>
		public OperationType Type { get; set; }

		/// <summary>
		/// Computes the result of the calculation using the contained left and right expression as operands and returns the result.
		/// </summary>
		/// <param name="context">The execution context.</param>
		/// <param name="debug">True to build execution tree i.e call trace</param>
		/// <returns>Computed result of the calculation.</returns>
		public override object Execute(IExecutionContext context, bool debug)
		{
			// Both operands are evaluated, left first, before the operator is chosen. dynamic
			// picks the operator from the runtime types. Two ints divide as integers (7 / 2 is 3)
			// and throw DivideByZeroException on a zero divisor. Strings concatenate with +. Pairs
			// with no operator raise a runtime binder exception.
			dynamic left = this.LeftChild.Execute(context, debug);
			dynamic right = this.RightChild.Execute(context, debug);

			switch (this.Type)
			{
				case Weltezo.Menus.ActionScriptParser.Expressions.ArithmeticExpression.OperationType.Add:
					return left + right;
				case Weltezo.Menus.ActionScriptParser.Expressions.ArithmeticExpression.OperationType.Subtract:
					return left - right;
				case Weltezo.Menus.ActionScriptParser.Expressions.ArithmeticExpression.OperationType.Multiply:
					return left * right;
				case Weltezo.Menus.ActionScriptParser.Expressions.ArithmeticExpression.OperationType.Divide:
					return left / right;
				default:
					throw new ObvolinActionScriptException("Unknown arithmetic operation");
			}
		}

		/// <summary>
		/// Returns a string that represents this expression.
		/// </summary>
		/// <returns>A string containing the textual presentation of this expression.</returns>
		public override string PrintTree(FormatOptions options)
		{
			string op;
			string leftstring = LeftChild.PrintTree(options);
			string rightstring = RightChild.PrintTree(options);

			// Brackets are added only where printing would otherwise change the grouping when read
			// left to right, e.g. a - (b + c) and a / (b / c). Add never adds brackets.
			switch (Type)
			{
				case OperationType.Add: op = "+"; break;
				case OperationType.Subtract:
					op = "-";
					if (IsChild(RightChild, OperationType.Add) || IsChild(RightChild, OperationType.Subtract))
					{
						rightstring = Expression.SurroundWithBrackets(rightstring);
					}
				    break;
				case OperationType.Multiply:
					op = "*";
					if (IsChild(LeftChild, OperationType.Add) || IsChild(LeftChild, OperationType.Subtract))
					{
						leftstring = Expression.SurroundWithBrackets(leftstring);
					}

					if (IsChild(RightChild, OperationType.Add) || IsChild(RightChild, OperationType.Subtract))
					{
						rightstring = Expression.SurroundWithBrackets(rightstring);
					}
				    break;
				case OperationType.Divide:
					op = "/";
					if (IsChild(LeftChild, OperationType.Add) || IsChild(LeftChild, OperationType.Subtract))
					{
						leftstring = Expression.SurroundWithBrackets(leftstring);
					}

					if (IsChild(RightChild, OperationType.Add) || IsChild(RightChild, OperationType.Subtract) || IsChild(RightChild, OperationType.Multiply) || IsChild(RightChild, OperationType.Divide))
					{
						rightstring = Expression.SurroundWithBrackets(rightstring);
					}
				    break;
				default: throw new ObvolinActionScriptException("Unknown arithmetic operation");
			}

			// With NoSpaces the output is "a-(b+c)"; otherwise it is "a - (b + c)".
			return options.HasFlag(FormatOptions.NoSpaces)
                    ? string.Format("{0}{1}{2}", leftstring, op, rightstring)
                    : string.Format("{0} {1} {2}", leftstring, op, rightstring);
		}

		private bool IsChild(Expression child, OperationType operationType)
		{
			return child is ArithmeticExpression && ((ArithmeticExpression)child).Type == operationType;
		}

		public enum OperationType
		{
			Add,
			Subtract,
			Multiply,
			Divide
		}
	}
}
