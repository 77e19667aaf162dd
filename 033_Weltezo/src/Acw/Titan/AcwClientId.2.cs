using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Represents an identifier for a client.
    /// </summary>
    [DataContract(Name = "ClientId", Namespace = NamespaceVariables.Namespace)]
    public struct AcwClientId : IEquatable<AcwClientId>, IExtensibleDataObject
    {
        #region Fields

        /// <summary>
        /// Represents an id that is empty (that is, it has its default value)
        /// </summary>
        private static AcwClientId empty = new AcwClientId();

        /// <summary>
        /// Autoload id. The server is running a show that is not relayed to client
        /// until any client is connected.
        /// </summary>
        private static AcwClientId autoloadId = new AcwClientId("Autoload");

        /// <summary>
        /// Holds the unique (hopefully) identifier for the client.
        /// </summary>
        [DataMember(Name = "ClientId", Order = 0, EmitDefaultValue = false)]
        private string clientId;

        /// <summary>
        /// Holds members from a newer contract version that this type does not know, so they
        /// survive a deserialize-then-serialize round trip.
        /// </summary>
        private ExtensionDataObject extensionData;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwClientId"/> struct.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        public AcwClientId(string clientId)
        {
          // Before C# 11 a struct constructor must assign every field, extensionData included, or
          // it will not compile.
          this.extensionData = null;
          this.clientId = clientId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the actual string that represents this instance of <see cref="AcwClientId"/>.
        /// </summary>
        public string ClientId
        {
            get
            {
                return this.clientId;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance of <see cref="AcwClientId"/> is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Empty has a null clientId, so only an id whose string is null counts as empty.
                // Because clientId is not emitted when null, a received id without a ClientId
                // element also deserializes as Empty.
                if (this == Empty)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets an empty instance of a <see cref="AcwClientId"/>.
        /// </summary>
        public static AcwClientId Empty
        {
            get
            {
                return empty;
            }
        }

        /// <summary>
        /// Gets the autoload identifier.
        /// </summary>
        public static AcwClientId AutoloadId
        {
            // Equality compares only the string, so any id built from the same string equals
            // AutoloadId.
            get
            {
                return autoloadId;
            }
        }

        #endregion

        #region Methods

        #region IEquatable<AcwClientId> Members

        /// <summary>
        /// Check whether current <see cref="AcwClientId"/> is equal to another <see cref="AcwClientId"/>.
        /// </summary>
        /// <param name="testClient">Instance of <see cref="AcwClientId"/> to compare against.</param>
        /// <returns><b>true</b> if <see cref="AcwClientId"/> are equal; <b>false</b> otherwise.</returns>
        public bool Equals(AcwClientId testClient)
        {
            // Ordinal, case-sensitive string comparison. Two null ids are equal, and extensionData
            // is ignored.
            return testClient.ClientId == ClientId;
        }

        #endregion

        /// <summary>
        /// Determines whether this instance equals the specified object.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns><c>true</c> if the obj is equal to this instance.</returns>
        public override bool Equals(object obj)
        {
            // Returns false for boxed values of any other type, which avoids an invalid cast
            // below.
            if (obj == null || !(obj is AcwClientId))
            {
                return false;
            }
            return this.Equals((AcwClientId)obj);
        }

        /// <summary>
        /// Acw the client id compare operator.
        /// </summary>
        /// <param name="a">The acw client id a.</param>
        /// <param name="b">The acw client id b.</param>
        /// <returns><c>true</c> if the two client ids are the same.</returns>
        public static bool operator ==(AcwClientId a, AcwClientId b)
        {
          if (object.ReferenceEquals(a, b))
          {
            return true;
          }
          // The string comparison in Equals decides the result.
          return a.Equals(b);
        }

        /// <summary>
        /// Acw the client id not compare operator.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <returns><c>false</c> if the two client ids are the same.</returns>
        public static bool operator !=(AcwClientId a, AcwClientId b)
        {
          return !(a == b);
        }

        /// <summary>
        /// Gets the hash code for the client id
        /// </summary>
        /// <returns>The hashcode.</returns>
        public override int GetHashCode()
        {
          // This matches Equals: equal strings give equal hashes, and a null id hashes to 0, so
          // the struct works as a dictionary key.
          return this.clientId == null ? 0 : this.clientId.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance, i.e. returns ClientId.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance, i.e. ClientId.
        /// </returns>
        public override string ToString()
        {
          // Returns null for Empty.
          return ClientId;
        }

        /// <summary>
        /// Parses the ClientId with the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>a new Client Id with the specified value.</returns>
        public static AcwClientId Parse(string value)
        {
          // Never fails: a null value gives Empty, and any other string, including "", is wrapped
          // as-is.
          return new AcwClientId(value);
        }

        /// <summary>
        /// Tries the parse.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="clientId">The client id.</param>
        /// <returns>True if it is possible to parse the value.</returns>
        public static bool TryParse(string value, out AcwClientId clientId)
        {
          // Rejects both null and "". On failure the out value is Empty.
          if (String.IsNullOrEmpty(value))
          {
            clientId = AcwClientId.Empty;
            return false;
          }
          clientId = new AcwClientId(value);
          return true;
        }
        #endregion

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
          get
          {
            return this.extensionData;
          }
          set
          {
            this.extensionData = value;
          }
        }

        #endregion
    }
}
