using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Tracking of one cue control, as the fade engine reports it; no caller in the suite reads its members.
    /// </summary>
    [DataContract]
    public class ControlTrackingInformation
    {
    }
}
