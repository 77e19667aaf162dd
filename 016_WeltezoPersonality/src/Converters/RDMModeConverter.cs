/*
 * Adds nothing to ExpandableObjectConverter, letting values using it expand into their own
 * properties.
 */
using System.ComponentModel;

namespace Weltezo.Personality.Converters
{
    public class RDMModeConverter : ExpandableObjectConverter
    {
    }
}
