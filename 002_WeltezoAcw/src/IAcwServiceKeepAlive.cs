using System.ServiceModel;

namespace Weltezo.Acw
{
    /// <summary>
    /// Interface that enforces an inherited service has a ping function
    /// This function should be return true straight away and always provide a response
    /// In this way if the service supports this contract we can tell whether or not the
    /// service is still alive and ok....  You will get a FAULT exception if it is not
    /// responding
    /// </summary>
    [ServiceContract( SessionMode = SessionMode.Required )]
    public interface IAcwServiceKeepAlive
    {
        [OperationContract]
        bool Ping();
    }
}
