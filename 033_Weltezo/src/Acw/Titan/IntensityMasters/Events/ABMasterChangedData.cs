/*
 * Master change event data that adds an ABMasterChange kind to the id, level, legend and client id
 * handed to the base constructor.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.IntensityMasters.Events
{
    [DataContract]
    public class ABMasterChangedData : MasterChangedData
    {
        [DataMember()]
        public ABMasterChange ChangeType { get; set; }

        public ABMasterChangedData(int id, ABMasterChange changeType, float level, string legend, AcwClientId clientId) : base(id, level, legend, clientId)
        {
            this.ChangeType = changeType;
        }
    }
}
