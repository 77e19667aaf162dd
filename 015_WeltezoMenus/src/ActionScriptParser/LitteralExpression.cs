/*
 * Holds a fixed value set when the script is parsed and returns it unchanged, whatever the context
 * or debug flag. It takes no part in virtual checks and counts as a single node.
 */
using System;

namespace Weltezo.Menus.ActionScriptParser
{
    class LitteralExpression : Expression
    {
        public object Value { get; set; }

        public override object Execute( IExecutionContext context, bool debug )
        {
            return this.Value;
        }

        public override bool IsVirtual( IExecutionContext context )
        {
            return false;
        }

        public override Expression Clone()
        {
            return new LitteralExpression { Value = this.Value };
        }

        public override string PrintTree( FormatOptions options )
        {
            // Strings are wrapped in double quotes so the printed text reads as a literal; other
            // values print through their own ToString.
            if ( Value is String )
                return String.Format( "\"{0}\"", this.Value );
            else
                return Value.ToString();
        }

        public override int Count
        {
            get
            {
                // A literal is a leaf, so it counts as one node.
                return 1;
            }
        }
    }
}
