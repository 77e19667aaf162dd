/*
 * Connects a console selection manager to remote hub subscribers in both directions. Ids sent in
 * through UpdateSelection go to the shared static SelectionManager. When that manager raises
 * ConsoleUpdateRequired, its CitpSelection is copied into a list and raised through the static
 * SelectionChanged event, and each hub's handler passes it to Publish so subscribers get
 * NewSelection. The constructor taking a SelectionManager must run before UpdateSelection, because
 * only it sets the static field.
 */
using Weltezo.Acw.Citp;
using Weltezo.Acw.Citp.Clients;
using Weltezo.Citp.Titan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Citp
{
    [System.ServiceModel.ServiceBehaviorAttribute(
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
        InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        UseSynchronizationContext = false // Avoid threading issues with UI thread
        )]
    public class AcwCitpHub : AcwPublisher<ICitpHubEvents>, ICitpHubPublisher
    {
        /// <summary>
        /// Static, so every hub instance shares it; only the constructor that takes a
        /// SelectionManager assigns it.
        /// </summary>
        static SelectionManager selection;

        public AcwCitpHub()
        {
            SelectionChanged += AcwCitpHub_SelectionChanged;

        }

        private void AcwCitpHub_SelectionChanged(List<int> values)
        {
            this.Publish(p => p.NewSelection(values));
        }

        public AcwCitpHub(SelectionManager selection) : this()
        {
            AcwCitpHub.selection = selection;
            selection.ConsoleUpdateRequired += Selection_ConsoleUpdateRequired;
        }

        private void Selection_ConsoleUpdateRequired(object sender, EventArgs e)
        {
            ((ICitpHubEvents)this).NewSelection(selection.CitpSelection.ToList());
        }

        public void UpdateSelection(List<int> titanIds)
        {
            selection.UpdateConsoleSelection(titanIds);
        }

        /// <summary>
        /// Static: every constructed hub adds its own handler, so one raise publishes once from
        /// each hub that exists.
        /// </summary>
        public static event CitpTransportEventHandler<int> SelectionChanged;

        void ICitpHubEvents.NewSelection(System.Collections.Generic.List<int> fixtureIds)
        {
            var handler = SelectionChanged;
            if (handler != null)
                handler(fixtureIds);
        }

        void IAcwSubscription.Subscribe()
        {
            base.Subscribe();
        }

        void IAcwSubscription.UnSubscribe()
        {
            base.UnSubscribe();
        }
    }
}
