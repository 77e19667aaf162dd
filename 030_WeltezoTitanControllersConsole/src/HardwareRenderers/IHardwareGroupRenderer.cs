/*
 * Contract for a disposable hardware group renderer that exposes its property dictionary and a
 * settable description of itself.
 */
using System;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console.LedView;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers
{
    public interface IHardwareGroupRenderer : IDisposable
    {
        ActionParameterDictionary Properties { get; }

        HardwareRendererDescription RendererDescription { get; set; }
    }
}
