using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Weltezo.Menus.ActionScriptParser.Expressions
{
	/// <summary>
	/// Represents a linear set of subsequent expressions. Result is the result of the last entry.
	/// </summary>
	internal class BlockExpression : Expression
	{
		/// <summary>
		/// Initializes a new instance of the BlockExpression class.
		/// </summary>
		public BlockExpression()
		{
			this.Expressions = new List<Expression>();
		}

		public List<Expression> Expressions { get; protected set; }

		/// <summary>
		/// Executes all contained expression and returns the result of the last one.
		/// </summary>
		/// <param name="context">The execution context.</param>
		/// <param name="debug">True to build execution tree i.e call trace</param>
		/// <returns>The result of the last contained expression.</returns>
		public override object Execute(IExecutionContext context, bool debug)
		{
			// An empty block returns null. Every expression runs in order, and all results except
			// the last are discarded.
			object results = null;
			foreach (Expression expression in this.Expressions)
			{
				results = expression.Execute(context, debug);
			}

			return results;
		}

		/// <summary>
		/// Indicates dependency to virutal targets. If true the result have to be re-computed next time.
		/// </summary>
		/// <returns>True if virtual targets are involved. False if the computation is based on constant values.</returns>
		public override bool IsVirtual(IExecutionContext context)
		{
			// Stops at the first virtual expression.
			return this.Expressions.Any(e => e.IsVirtual(context));
		}

		/// <summary>
		/// Deep clone of the expression.
		/// </summary>
		/// <returns>Cloned instance.</returns>
		public override Expression Clone()
		{
			return new BlockExpression { Expressions = Expressions.Select(e => e.Clone()).ToList() };
		}

		/// <summary>Returns a String that contains the tree representation of all expressions.</summary>
		/// <returns>A string that contains the tree representation of all expressions.</returns>
		public override string PrintTree(FormatOptions options)
		{
			var sb = new StringBuilder();
            // Each expression is followed by ";". With no flags, two entries print as "{a;b;}".
            // With NewLines alone, they print as "{\na;\nb;\n}\n".
            string crlf = options.HasFlag(FormatOptions.NewLines) ? "\n" : string.Empty;
            string pre = options.HasFlag(FormatOptions.NoSpaces) ? "   " : string.Empty;

			sb.Append("{");
			sb.Append(crlf);
			
			foreach (Expression expression in this.Expressions)
			{
				sb.AppendFormat("{0}{1};{2}", pre, expression.PrintTree(options), crlf);
			}

			sb.Append("}");
			sb.Append(crlf);
			
			return sb.ToString();
		}

		public override int Count
		{
			get
			{
				// The block counts itself, so an empty block counts 1.
				return 1 + this.Expressions.Sum(e => e.Count);
			}
		}
	}
}
