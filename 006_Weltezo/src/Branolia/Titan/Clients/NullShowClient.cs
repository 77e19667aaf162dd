using System.ServiceModel;
using System.ServiceModel.Channels;

using Weltezo.Branolia;
using Weltezo.Branolia.Titan;
using Weltezo.Branolia.Titan.Clients;
using Weltezo.Branolia.Ai;
using Weltezo.Branolia.Gui;
using Weltezo.Branolia.Helpers;
using Weltezo.Branolia.Ui;

namespace Weltezo.Branolia.Titan.Clients
{
    /// <summary>
    /// Show client that takes part in saving without contributing any data; use where a show
    /// section must exist but hold nothing.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehaviorAttribute(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class NullShowClient : ShowClient
    {
        public NullShowClient()
        {
        }

        public NullShowClient(Binding binding, EndpointAddress endpoint)
            : base(binding, endpoint)
        { }


        // return data about this section to enable it to be synchronised
        public override SectionClientData SaveShowSection() 
        {
            return null;
        } 

        /// <summary>
        /// Always reports that no capture show was saved.
        /// </summary>
        public override bool SaveCaptureShow()
        {
            return false;
        }
    }
}
