/*
 * Declares the timecode event kind and the one-way callback delivering TimecodeTimerChangedData
 * batches to listeners.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timecode.Events
{
    public enum TimecodeEvents
    {
        TimecodeTimerChanged = 1
    }

    public interface INotifyTimecodeEvents : IAcwEventNotify<TimecodeEvents>
    {
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(TimecodeTimerChangedData))]
        void OnTimecodeTimerChanged(AcwEventDataCollection<TimecodeTimerChangedData> timecodeTimerStates);
    }
}
