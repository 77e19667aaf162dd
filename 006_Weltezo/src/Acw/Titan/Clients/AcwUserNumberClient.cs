/*
 * Maps Titan ids to user numbers through a session channel and back. Every method forwards
 * unchanged to this.Channel, and write operations take an AcwTransactionToken that is passed
 * through as given.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw;

    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class AcwUserNumberClient : AcwSessionClientBase<IAcwUserNumber>, IAcwUserNumber
    {
        
        public AcwUserNumberClient(Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public AcwUserNumberClient()
        {
        }

        /// <summary>
        /// Whatever the service returns is passed back unchanged; nothing is checked or translated
        /// on this side.
        /// </summary>
        public virtual int GetTitanIdFromUserNumber(AcwUserNumber userNumber)
        {
            return this.Channel.GetTitanIdFromUserNumber(userNumber);
        }

        public virtual void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber)
        {
            this.Channel.SetUserNumber(token, titanId, userNumber);
        }

        public virtual void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            this.Channel.SetUserNumbers(token, idToUserNumber);
        }

        /// <summary>
        /// start is passed by ref, so any value the channel writes back into it is visible to the
        /// caller after the call.
        /// </summary>
        public virtual Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
        {
            return this.Channel.GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
        }

        public virtual bool DoesUserNumberExist(AcwUserNumber userNumber)
        {
            return this.Channel.DoesUserNumberExist(userNumber);
        }

        /// <summary>
        /// searchup is forwarded as is; this client does not interpret it.
        /// </summary>
        public virtual AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup)
        {
            return this.Channel.GetNextFreeUserNumber(start, searchup);
        }
}
}
