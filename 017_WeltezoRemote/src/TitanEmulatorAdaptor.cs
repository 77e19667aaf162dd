/*
 * Gives the emulator session a client adaptor that returns the contract and callback objects
 * supplied at construction instead of opening a connection. Disconnect does nothing, since no
 * connection is held.
 */
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Menus.Property;


namespace Weltezo.Remote
{
    public class TitanEmulatorAdaptor<TContract, TCallbackEvents> : TitanClientAdaptor<TContract, TCallbackEvents>
        where TContract : class
        where TCallbackEvents : class
    {
        private TContract client;
        private TCallbackEvents callbackEvents;

        /// <summary>
        /// The two objects are stored as given and returned unchanged by Client and CallbackEvents.
        /// </summary>
        public TitanEmulatorAdaptor(TContract contractProvider, TCallbackEvents eventProvider)
            : base()
        {
            this.client = contractProvider;
            this.callbackEvents = eventProvider;
        }

        public override TContract Client
        {
            get
            {
                return this.client;
            }
        }

        public override void Disconnect()
        {
        }

        public override TCallbackEvents CallbackEvents { get { return callbackEvents; } }
    }
}
