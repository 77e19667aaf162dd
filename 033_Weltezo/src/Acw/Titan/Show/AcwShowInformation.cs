using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// A show file the console knows of, named as it is shown to the user.
    /// </summary>
    [DataContract]
    public class AcwShowInformation : IExtensibleDataObject
    {
        [DataMember]
        public string Name { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
