/*
 * Serialisable pair of a curve id and name, with ExtensionData keeping unknown members across a
 * data contract round trip.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class CurveInformation : IExtensibleDataObject
    {
        #region Member variables
		/// <summary>
		/// Filled by the serializer with members this class does not declare.
		/// </summary>
		ExtensionDataObject extensionDataField;
        int id;
        string name;
		#endregion

		#region Public Fields
        [DataMember]
        public int Id
        {
            get { return id; }
            set { id = value; }			
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }			
		}

		public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }			
		}
        #endregion
    }
}
