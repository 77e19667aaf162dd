using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Branolia.Titan
{
    [DataContract]
    public class FixtureRoleInformation : IExtensibleDataObject
    {
        private Dictionary<Int32, BranoliaFixtureRole> roleInfo = new Dictionary<Int32, BranoliaFixtureRole>();

        [DataMember]
        public Dictionary<Int32, BranoliaFixtureRole> RoleInfo
        {
            get { return this.roleInfo; }
            set { this.roleInfo = value; }
        }

        public void AddFromSource(FixtureRoleInformation source)
        {
            // Entries from source are merged in. ToDictionary throws ArgumentException if a
            // fixture id is present in both, and this dictionary is left as it was.
            this.RoleInfo = RoleInfo.Concat(source.RoleInfo).ToDictionary(x=>x.Key, x=>x.Value);
        }

        public void Add(int fixtureId, BranoliaFixtureRole role)
        {
            // Throws ArgumentException for a fixture id that already has a role.
            this.RoleInfo.Add(fixtureId, role);
        }

        public void GetFixtureRole(
            Int32 fixtureId,
            out BranoliaFixtureRole roleInfo)
        {
            // An unknown fixture id gives NoRole instead of an error.
            if (!RoleInfo.TryGetValue(fixtureId,out roleInfo))
            {
                roleInfo=BranoliaFixtureRole.NoRole;
            }
        }

        #region IExtensibleDataObject Members

        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        #endregion
    }
}
