/*
 * Serializable status of one output line: its DMX assignment, assigned node id, rendered flag and
 * utilisation value.
 */
namespace Weltezo.Branolia.Titan
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class BranoliaLineInformation : IExtensibleDataObject
    {
        public int Number
        {
            get
            {
                // Number is derived from the assignment's universe rather than stored, so it
                // throws NullReferenceException when Assignment is null.
                return this.Assignment.Universe;
            }
        }

        #region Serialized DataMembers
        [DataMember]
        public DmxAssignment Assignment { get; set; }

        [DataMember]
        public string AssignedNodeId { get; set; }

        [DataMember]
        public bool OutputRendered { get; set; }

        [DataMember]
        public Single Utilisation { get; set; }

        #endregion Serialized DataMembers

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion IExtensibleDataObject Members
    }
}
