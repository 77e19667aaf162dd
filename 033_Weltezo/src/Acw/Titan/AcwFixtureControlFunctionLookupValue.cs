using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The legend shown for one function value of a control (for example a media effect name).
    /// </summary>
    [DataContract]
    public class AcwFixtureControlFunctionLookupValue
    {
        [DataMember]
        public string Legend { get; set; }

        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public int SwatchId { get; set; }

        [DataMember]
        public AcwSwatchState SwatchState { get; set; }
    }
}
