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
            ShowName = source.ShowName;
            ShowPath = source.ShowPath;
            if (source.FixtureMappings != null) { FixtureMappings = new Dictionary<int, List<int>>(source.FixtureMappings); }
        }

        [DataMember]
        public AcwShowId ShowId { get; set; }

        [DataMember]
        public string ShowName { get; set; }

        /// <summary>The path of the show file the information was read from.</summary>
        [DataMember]
        public string ShowPath { get; set; }

        [DataMember]
        public Dictionary<int, List<int>> FixtureMappings { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
