/*
 * Callback contract for the media engine; its single operation takes and returns nothing, yet
 * still waits for a reply.
 */
using System.ServiceModel;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Media;

namespace Weltezo.Acw.Dfe.MediaProcessing
{
    [ServiceContract]
    public interface IMediaEngineTalkback
    {
        [OperationContract]
        void NoOpp();
    }
}
