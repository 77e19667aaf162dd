/*
 * Evaluates a typed parameter such as a colour or a time. Each child expression is evaluated, and
 * the results go to a converter looked up by the type name, which turns them into the final value.
 * If no converter is registered for that name, the property source's default value for the type is
 * returned instead. Outside strict mode, when a menu action is running, the callback information
 * of that action's script is also handed to the converter. In debug mode nothing is converted, and
 * a CLR type is returned for a few known names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus.Converters;

namespace Weltezo.Menus.ActionScriptParser
{
    /// <summary>
    /// This takes the form of
    ///   :intenseColour = { 244, 218, 178 }
    ///   :time = 0.1
    ///   level = { 122, ch = 23 }
    /// </summary>
    public class CastedParameterExpression : Expression
    {
        /// <summary>
        /// The name written before the colon; it selects the converter and, in debug mode, the
        /// returned type.
        /// </summary>
        public string ParameterTypeName { get; set; }
        public List<Expression> ParameterValues { get; set; }

        public override object Execute(IExecutionContext context, bool debug)
        {
            if ( debug )
            {
                // FOr now just return the type sent through
                switch ( ParameterTypeName )
                {
                    // titanId is treated as an int, so it yields typeof(int) just as "int" does.
                    case "titanId":
                    case "int":
                        return typeof( int );

                    case "bool":
                        return typeof( Boolean );

                    case "float":
                        return typeof( float );

                    case "double":
                        return typeof( double );

                    case "string":
                        return typeof( string );

                    // Any other name gives null in debug mode, even one that has a converter.
                    default:
                        return null;
                }
            }

            IMenuPropertyConverter converter = null;

            if ( !context.PropertySource.TryGetParameterConverter( this.ParameterTypeName, out converter ) )
                return context.PropertySource.GetDefaultParameterValue( this.ParameterTypeName );

            object callbackInfo = null;

            // Callback information stays null in strict mode, when the context source is not a
            // MenuAction, or when no script is found for its FunctionId.
            if ( !context.StrictMode && context.ContextSource is MenuAction )
            {
                string funcId = ( (MenuAction)context.ContextSource ).FunctionId;

                ActionScript foundScript = context.ScriptExecutor.GetScript( funcId );

                if ( foundScript != null )
                    callbackInfo = foundScript.CallbackInformation;
            }

            // Probably just one value
            if ( ParameterValues.Count == 1 )
                return converter.ConvertBack( ParameterValues[0].Execute( context, debug ), null, callbackInfo );

            // With several values, e.g. { 244, 218, 178 }, the converter receives a List<object>
            // of the three evaluated results instead of a single object.
            List<object> vals = new List<object>();

            foreach ( var i in ParameterValues )
                vals.Add( i.Execute( context, debug ) );

            return converter.ConvertBack( vals, null, callbackInfo );
        }

        public override bool IsVirtual( IExecutionContext context )
        {
            return false;
        }

        public override Expression Clone()
        {
            // Each child is cloned in turn, so the copy's tree can change without touching this
            // one.
            return new CastedParameterExpression { ParameterTypeName = this.ParameterTypeName, ParameterValues = this.ParameterValues.Select( a => a.Clone() ).ToList() };
        }

        public override string PrintTree( FormatOptions options )
        {
            // For type time with a single value 0.1, this prints "time : 0.1", or "time:0.1" with
            // NoSpaces.
            var joined = string.Join( options.HasFlag( FormatOptions.NoSpaces ) ? "," : ", ", this.ParameterValues.Select( a => a.PrintTree( options ) ) );

            if ( options.HasFlag( FormatOptions.NoSpaces ) )
                return string.Format( "{0}:{1}", this.ParameterTypeName, joined );
            else
                return string.Format( "{0} : {1}", this.ParameterTypeName, joined );
        }

        public override int Count
        {
            get
            {
                // Counts this node plus every node beneath it; three literal values give 1 + 3 =
                // 4.
                return 1 + ( this.ParameterValues == null ? 0 : ParameterValues.Sum( a => a.Count ) );
            }
        }
    }
}
