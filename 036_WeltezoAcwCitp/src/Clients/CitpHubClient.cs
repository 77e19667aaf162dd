/*
 * Hub client on a fixed local pipe address. UpdateSelection reaches the hub only while the channel
 * is open and is dropped otherwise. Hub callbacks to NewSelection are raised as OnNewSelection.
 */
using Weltezo.Acw.Citp.Clients;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Citp.Clients
{
    /// <summary>
    /// Callbacks may run on several threads at once and never on a captured synchronization
    /// context.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [System.Diagnostics.DebuggerStepThrough()]
    public class CitpHubClient : AcwSubscriberBase<ICitpHubPublisher>, ICitpHub, ICitpHubEvents
    {
        public CitpHubClient() : base(new EndpointAddress("net.pipe://localhost/Citp/Hub")) { }

        public void UpdateSelection(List<int> titanIds)
        {
            if (this.ConnectedChannel != null)
                this.ConnectedChannel.UpdateSelection(titanIds);
        }

        public event CitpTransportEventHandler<int> OnNewSelection;
        public void NewSelection(List<int> fixtureIds)
        {
            if (this.OnNewSelection != null)
                this.OnNewSelection(fixtureIds);
        }
    }
}
