/*
 * Replaces the two save members of ShowClient with fixed results and inherits everything else.
 * SaveShowSection yields null and SaveCaptureShow yields false, so callers must accept both
 * without treating them as errors.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Ai;

namespace Weltezo.Acw.Titan.Clients
{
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
            // Always null, so code that gathers section data must skip this client instead of
            // dereferencing the result.
            return null;
        } 

        public override bool SaveCaptureShow()
        {
            // Returns false without making any channel call.
            return false;
        }
    }
}
