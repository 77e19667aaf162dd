/*
 * Evaluates a property reference inside an action script. The id in Link is looked up first among
 * the context parameters and then in the property store. If Link names a converter, the value
 * found is passed through it. An id unknown to both sources yields null. Clone shares the same
 * link, and the node counts as a single leaf in the expression tree.
 */
using Weltezo.Menus.Converters;
using Weltezo.Menus.Property;
using System;
using System.Text;

namespace Weltezo.Menus.ActionScriptParser
{
    class ActionParameterExpression : Expression
    {

        public MenuPropertyLink Link { get; set; }

        public override object Execute(IExecutionContext context, bool debug)
        {
            object parameter;

            // Context parameters are searched first, so they win over a stored property with the
            // same id.
            if (context.ContextSource.TryGetContextParameter(Link.PropertyId, out parameter))
            {
                if (string.IsNullOrEmpty(Link.ConverterId))
                {
                    return parameter;
                }
                else
                {
                    IMenuPropertyConverter converter = context.PropertySource.GetConverter(Link.ConverterId);

                    object converterParameter;

                    // The converter parameter is first treated as the name of a context parameter.
                    // Only when no such parameter exists is the raw ConverterParameter text passed
                    // on. For example, a ConverterParameter of "Index" passes the context's
                    // "Index" value if one is present.
                    if (!(context.ContextSource.TryGetContextParameter(Link.ConverterParameter, out converterParameter)))
                    {
                        converterParameter = Link.ConverterParameter;
                    }

                    // No target parameter is available here, so the converter receives null for
                    // it.
                    return converter.Convert(parameter, null, converterParameter);

                }
            }
            else if (context.PropertySource.TryGetProperty(Link.PropertyId, out ActionParameter property))
            {
                // In a debug run a virtual property has no real value yet, so null is returned
                // instead of reading it.
                if (debug && property is Property.VirtualProperty)
                {
                    return null;
                }

                // An id that the store knows but whose entry is null is an error, while an id that
                // neither source knows just yields null.
                if (property == null)
                {
                    throw new ObvolinActionScriptException(string.Format("Attempt to use unassigned actionscript property {0}", Link.PropertyId));
                }

                if (string.IsNullOrEmpty(Link.ConverterId))
                {
                    return property.Value;
                }
                else
                {
                    IMenuPropertyConverter converter = context.PropertySource.GetConverter(Link.ConverterId);

                    if (!(context.ContextSource.TryGetContextParameter(Link.ConverterParameter, out object converterParameter)))
                    {
                        converterParameter = Link.ConverterParameter;
                    }

                    return converter.Convert(property.Value, null, converterParameter);

                }
            }
            else
            {
                // An id unknown to both sources evaluates to null rather than throwing.
                return null;
            }
        }

        public override bool IsVirtual(IExecutionContext context)
        {
            return false;
        }

        public override Expression Clone()
        {
            // The clone uses the same link, so the property id, converter id and parameter are kept.
            return new ActionParameterExpression() { Link = this.Link };
        }

        public override string PrintTree(Expression.FormatOptions options)
        {
            return Link.ToString();
        }

        #region Overrides of Expression

        public override int Count => 1;

        #endregion
    }
}
