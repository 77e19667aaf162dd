/*
 * Serializable map from fixture id to role. Entries are added one at a time or merged in from
 * another instance. Lookups of unknown fixtures fall back to NoRole.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureRoleInformation : IExtensibleDataObject
    {
        private Dictionary<Int32, AcwFixtureRole> roleInfo = new Dictionary<Int32, AcwFixtureRole>();

        [DataMember]
        public Dictionary<Int32, AcwFixtureRole> RoleInfo
        {
            get { return this.roleInfo; }
            set { this.roleInfo = value; }
        }

        public void AddFromSource(FixtureRoleInformation source)
        {
            // Concat plus ToDictionary builds a new dictionary. If both maps hold the same fixture
            // id, ToDictionary throws ArgumentException and RoleInfo stays unchanged.
            this.RoleInfo = RoleInfo.Concat(source.RoleInfo).ToDictionary(x=>x.Key, x=>x.Value);
        }

        public void Add(int fixtureId, AcwFixtureRole role)
        {
            // Dictionary.Add throws ArgumentException when the fixture already has a role, so
            // replacing a role needs a different path.
            this.RoleInfo.Add(fixtureId, role);
        }

        public void GetFixtureRole(
            Int32 fixtureId,
            out AcwFixtureRole roleInfo)
        {
            // A missing fixture yields NoRole instead of the default that TryGetValue leaves in
            // the out value.
            if (!RoleInfo.TryGetValue(fixtureId,out roleInfo))
            {
                roleInfo=AcwFixtureRole.NoRole;
            }
        }

        #region IExtensibleDataObject Members

        /// <summary>
        /// Holds members the contract does not know, so they survive a round trip.
        /// </summary>
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        #endregion
    }
}
