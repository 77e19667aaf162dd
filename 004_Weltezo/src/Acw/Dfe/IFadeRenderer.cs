/*
 * Asynchronous renderer hooks that open and close a frame by timestamp, publish effect clocks and
 * report the time to render; the interface itself enforces no call order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weltezo.Acw.Dfe.FadeProcessing;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Media;

namespace Weltezo.Acw.Dfe
{
    public interface IFadeRenderer
    {
        Task BeginRenderFrame( TimeSpan frameTimeStamp );
        Task EndRenderFrame( TimeSpan frameTimeStamp );
        Task PublishEffectClock( IEnumerable< EffectFixtureClock > clockSource );
        TimeSpan GetTimeToRender();
    }
}
