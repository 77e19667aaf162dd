using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A control transform the fade engine applies and returns; no caller in the suite reads its members.
    /// </summary>
    [DataContract]
    public class AcwControlTransform
    {
    }
}
