/*
 * Callback that passes a sequence of int Titan ids.
 */
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers
{
    public delegate void TitanIdListHandler(IEnumerable<int> titanIds);
}
