namespace Weltezo.Menus.ActionScriptParser.Expressions
{
	/// <summary>
	/// Base class for binary operations.
	/// </summary>
	internal abstract class BinaryOperationExpression : Expression
	{
		/// <summary>
		/// Gets or sets the left child expression.
		/// </summary>
		public Expression LeftChild { get; set; }

		/// <summary>
		/// Gets or sets the right child expression.
		/// </summary>
		public Expression RightChild { get; set; }

		/// <summary>
		/// Indicates dependency to virutal targets. If true the result have to be re-computed next time.
		/// </summary>
		/// <returns>True if virtual targets are involved. False if the computation is based on constant values.</returns>
		public override bool IsVirtual(IExecutionContext context)
		{
			// Short-circuits, so the right child is not asked once the left child reports virtual.
			return LeftChild.IsVirtual(context) || RightChild.IsVirtual(context);
		}

		/// <summary>
		/// Gets the count of nodes in the expression tree.
		/// </summary>
		public override int Count
		{
			get
			{
				// A missing child counts as zero. Two children of count 1 give 3.
				return (LeftChild == null ? 0 : LeftChild.Count) + 
					(RightChild == null ? 0 : RightChild.Count) + 1;
			}
		}
	}
}
