using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Identity rests only on the client name string. EntityId and extension data are ignored by
    /// Equals, ==, != and GetHashCode. Two ids named "Timeline" with different entity GUIDs are
    /// equal, and they hash alike in dictionaries.
    /// </summary>
    [DebuggerDisplay("{ClientId}/{EntityId}")]
    [DataContract]
    public struct AcwClientId :  IEquatable<AcwClientId>, IExtensibleDataObject
    {
        [DataMember]
        private string clientId;
        [DataMember]
        private Guid entityId ;
        private ExtensionDataObject extensionData;
        #region Public Fields
        /// <summary>
        /// Represents a client Id that has not been set.
        /// </summary>
        /// <remarks>The client ID is not set and the EntityId is <see cref="Guid.Empty"/> .</remarks>
        private static AcwClientId empty = new AcwClientId();
        /// <summary>
        /// Returns the 'Autoload' client identifier.
        /// </summary>
        private static AcwClientId autoloadId = new AcwClientId("Autoload");
        
        public static AcwClientId Empty
        {
            get { return empty; }
        }
        
        public static AcwClientId AutoloadId
        {
            get { return autoloadId; }
        }   
        
        public static AcwClientId TimelineId
        {
            get { return timelineId; }
        }
        
        #endregion
        
        #region Public Constructors
        /// <summary>
        /// Constructs a client Id with the given properties.
        /// </summary>
        /// <param name="clientId">The client name as a human readable string.</param>
        public AcwClientId(string clientId)
        {
            extensionData = null;
            this.clientId = clientId;
            // An id built from a name alone always has EntityId Guid.Empty.
            this.entityId = Guid.Empty;
        }
        
        /// <summary>
        /// Constructs a client Id with the given properties.
        /// </summary>
        /// <param name="clientId">The AcwClientId of the client.</param>
        /// <param name="entityId">The GUID of the entity associated with the client.</param>
        public AcwClientId( AcwClientId clientId, Guid entityId)
        {
            // Keeps the name and extension data of the given id and replaces only the entity GUID.
            extensionData = clientId.ExtensionData;
            this.clientId = clientId.clientId;
            this.entityId = entityId;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The client name as a human readable string.
        /// </summary>
        public string ClientId
        {
            get { return clientId; }
        }
        
        /// <summary>
        /// Unique value that identifies the client Id.
        /// </summary>
        /// <remarks>This value is only unique if <see cref="ClientId"/> is unique.</remarks>
        public Guid EntityId
        {
            get { return entityId; }
        }
        #endregion
        
        #region Equality
        /// <summary>
        /// Returns true if the client Id is empty.
        /// </summary>
        /// <remarks>
        /// An empty client Id has the same <see cref="ClientId"/> as <see cref="Empty"/>.
        /// </remarks>
        public bool IsEmpty
        {
            get
            {
                // True only when the name is null, whatever EntityId holds. new AcwClientId("") is
                // not empty, because "" does not equal null.
                if( this == AcwClientId.Empty )
                {
                	return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Determines whether this AcwClientId and another AcwClientId object are equal.
        /// </summary>
        /// <param name="testClient">The other AcwClientId</param>
        /// <returns>True if the objects are determined to be equal, false otherwise.</returns>
        public bool Equals(AcwClientId testClient)
        {
            // String equality is ordinal and case-sensitive, so "Autoload" and "autoload" are
            // different clients.
            return testClient.ClientId == ClientId;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Determines whether this AcwClientId and another AcwClientId object are equal.
        /// </summary>
        /// <param name="obj">The other AcwClientId.</param>
        /// <returns>True if the objects are determined to be equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Check if objects are null or if they are of wrong type
            if( obj == null || !( obj is AcwClientId ) )
            {
                return false;
            }
            return Equals((AcwClientId)obj);
        }

        /// <summary>
        /// Compares AcwClientId A to AcwClientId B.
        /// </summary>
        /// <param name="a">The first AcwClientId.</param>
        /// <param name="b">The second AcwClientId.</param>
        /// <returns>True if the objects are determined to be equal, false otherwise.</returns>
        public static bool operator ==(AcwClientId a, AcwClientId b)
        {
            if (a as object == b as object)
            {
                return true;
            }
            return a.Equals(b);
        }

        /// <summary>
        /// Compares AcwClientId A to AcwClientId B.
        /// </summary>
        /// <param name="a">The first AcwClientId.</param>
        /// <param name="b">The second AcwClientId.</param>
        /// <returns>True if the objects are determined not to be equal, false otherwise.</returns>
        public static bool operator !=(AcwClientId a, AcwClientId b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Gets the hash code of the ClientId object.
        /// </summary>
        /// <returns>The hash code of the value object.</returns>
        public override int GetHashCode()
        {
            if( clientId != null )
            {
                // A null name hashes to 0, which is consistent with Equals, where null matches
                // only null.
                return clientId.GetHashCode();
            }
            return 0;
        }

        public override string ToString()
        {
            // Returns null for Empty. SectionClientData.Save writes this value as the clientId
            // attribute.
            return ClientId;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Accepts any string without checking. Parse(null) gives an id equal to Empty.
        /// </summary>
        public static AcwClientId Parse( string value )
        {
            return new AcwClientId( value );
        }

        public static bool TryParse( string value, out AcwClientId clientId )
        {
            // Null and "" are rejected and yield Empty. Whitespace-only names are accepted.
            if ( string.IsNullOrEmpty( value ) )
            {
                clientId = AcwClientId.Empty;
                return false;
            }
            clientId = new AcwClientId( value );
            return true;
        }

        /// <summary>
        /// Returns the 'Timeline' client identifier.
        /// </summary>
        private static AcwClientId timelineId = new AcwClientId("Timeline");
        #endregion

        #region IExtensibleDataObject Members

        /// <summary>
        /// .NET Serialization support.
        /// </summary>
        ///
        ///<returns>
        ///The <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> that contains data that is not recognized as belonging to the data contract.
        ///</returns>
        ///
        public ExtensionDataObject ExtensionData
        {
            get { return extensionData; }
            set { extensionData = value; }
        }

        #endregion
    }
}
