/*
 * Event contract through which subscribers receive new frames as NewFrameEventArgs.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface IActiveFixtureVideoSinkEvents {
        event EventHandler<NewFrameEventArgs> NewFrame;
    }
}
