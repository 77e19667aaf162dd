/*
 * Adds typed access to a contract client and its callback events on top of the disposable base.
 * Subclasses decide how both are produced.
 */
namespace Weltezo.Titan.Controllers.Session
{
    using System.Runtime.Remoting.Messaging;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using Weltezo.Titan.Controllers.Network;

    public abstract class TitanClientAdaptor<TContract, TCallbackEvents> : TitanClientAdaptorBase
        where TCallbackEvents : class
    {
        public abstract TContract Client { get; }
        public abstract TCallbackEvents CallbackEvents { get; }

        #region Constructors
        #endregion Constructors
    }
}
