/*
 * Event contract that tells listeners swatches were requested, passing RequestSwatchesEventArgs.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface IActiveFixtureUpdateEvents {
        event EventHandler<RequestSwatchesEventArgs> RequestSwatches;
    }
}
