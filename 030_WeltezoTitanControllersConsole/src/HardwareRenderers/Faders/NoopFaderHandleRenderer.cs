/*
 * Fader renderer that binds a handle of any type to the base fader renderer without overriding
 * anything, so all behaviour comes from FaderHandleRenderer.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class NoopFaderHandleRenderer : FaderHandleRenderer<Handle, StateInfo>
    {
        public NoopFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, Handle handle, HardwareOutputConnection outputRenderer) : base(groupView, location, handle, outputRenderer)
        {
        }
    }
}
