/*
 * Exposes the communication object that AcwChannelHelper opens when connecting.
 */
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    public interface IAcwClientBase
    {
        ICommunicationObject ComunicationChannel { get; }
    }
}
