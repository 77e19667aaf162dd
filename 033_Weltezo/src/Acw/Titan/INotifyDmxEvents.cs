using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Params: The lines that have changed
    /// </summary>
    /// <ver>13.0.003</ver>
    public interface INotifyDmxEvents : IAcwEventNotify<DmxEvents>
    {
        /// <summary>
        /// This is a one-way operation: the sender neither waits for completion nor receives any
        /// error back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnLineChanged(AcwEventDataCollection<AcwDmxLineData> lines);
    }
}
