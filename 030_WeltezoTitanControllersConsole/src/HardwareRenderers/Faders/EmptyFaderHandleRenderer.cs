/*
 * Fader renderer for a location with no bound handle: it passes null as the handle to the base
 * renderer and adds no behaviour of its own.
 */
using System;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class EmptyFaderHandleRenderer : FaderHandleRenderer<HandleReference, StateInfo>
    {
        protected readonly HandleReference location;

        public EmptyFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, HardwareOutputConnection outputRenderer)
            : base(groupView, location, null, outputRenderer)
        {
        }
    }
}
