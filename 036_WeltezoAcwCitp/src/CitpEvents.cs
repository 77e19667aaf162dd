/*
 * Delegate for events that pass a list of values.
 */
using System.Collections.Generic;

namespace Weltezo.Acw.Citp
{
    public delegate void CitpTransportEventHandler<TValue>(List<TValue> values);
}
