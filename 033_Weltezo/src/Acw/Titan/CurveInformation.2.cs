/*
 * Data-contract record pairing a curve's numeric id with its name, keeping unknown contract
 * members through ExtensionData.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class CurveInformation : IExtensibleDataObject
    {
        private int id;

        private string name;

        [DataMember]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        #region IExtensibleDataObject Members
        /// <summary>
        /// Filled by the data-contract serializer with members this class doesn't declare, so they
        /// are written back unchanged.
        /// </summary>
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        #endregion
    }
}
