using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.TrackingData
{
    /// <summary>
    /// Tracking columns of cues and fixtures, streamed by the fade engine; no caller in the suite
    /// reads its members.
    /// </summary>
    [DataContract]
    public class TrackingDataColumns
    {
    }
}
