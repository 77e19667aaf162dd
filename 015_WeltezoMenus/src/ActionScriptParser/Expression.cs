using System;

namespace Weltezo.Menus.ActionScriptParser
{
    public abstract class Expression
    {
        [Flags]
        public enum FormatOptions
        {
            None = 0x00,
            NewLines = 0x01,
            AllBrackets = 0x02,
            NoSpaces = 0x04,
            /// <summary>
            /// Asked for by 016's conditions, whose text is parsed back: no operation printed as a
            /// call and no dotted name. The printers here print neither in any case.
            /// </summary>
            NoLiftedOperations = 0x08,
            NoPeriods = 0x10
        }

        /// <summary>
        /// When debug is true, implementations may return a type instead of a value.
        /// </summary>
        public abstract object Execute( IExecutionContext context, bool debug );

        public object Execute( IExecutionContext context )
        {
            return this.Execute( context, false );
        }

        public abstract bool IsVirtual( IExecutionContext context );

        public abstract Expression Clone();

        /// <summary>
        /// Adds one pair of parentheses around the given text without checking whether it is
        /// already bracketed.
        /// </summary>
        protected static string SurroundWithBrackets( string right )
        {
            return "(" + right + ")";
        }

        public abstract string PrintTree( FormatOptions options );

        public override string ToString()
        {
            // Prints with no format flags, so separators include spaces and no newlines.
            return this.PrintTree( FormatOptions.None );
        }

        /// <summary>
        /// Retrieves the number of parameters that make up  an expression tree
        /// </summary>
        public abstract int Count { get; }
    }
}
