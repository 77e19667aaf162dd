using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// A show catalogued for import: its id, and which fixtures of the imported show map to which
    /// fixtures of the current show.
    /// </summary>
    [DataContract]
    public class AcwShowImportBasicInformation : IExtensibleDataObject
    {
        public AcwShowImportBasicInformation()
        {
        }

        public AcwShowImportBasicInformation(AcwShowImportBasicInformation source)
        {
            ShowId = source.ShowId;
            if (source.FixtureMappings != null) { FixtureMappings = new Dictionary<int, List<int>>(source.FixtureMappings); }
        }

        [DataMember]
        public AcwShowId ShowId { get; set; }

        [DataMember]
        public Dictionary<int, List<int>> FixtureMappings { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
