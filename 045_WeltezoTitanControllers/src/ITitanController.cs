/*
 * Disposable controller that accepts an ITitanSession through a write-only Session property.
 */
using System;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    public interface ITitanController : IDisposable
    {
        ITitanSession Session { set; }
    }
}
