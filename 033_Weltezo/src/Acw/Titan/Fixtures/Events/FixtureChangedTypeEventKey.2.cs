/*
 * Serves as a dictionary key for fixture change events. It pairs a fixture id with a change type
 * and compares by value, so two separately built keys with the same pair match.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// This class wraps the key of fixture change events to ensure
    /// that the proper equality semantics are defined when the key
    /// is used in a dictionary.
    /// </summary>
    [DataContract]
    public sealed class FixtureChangedTypeEventKey : IExtensibleDataObject
    {

        public FixtureChangedTypeEventKey(Int32 fixtureId, AcwFixtureChangeType changeType)
        {
            this.fixtureId = fixtureId;
            this.changeType = changeType;
            // Shift binds tighter than XOR, so the change type is moved up 16 bits before mixing:
            // fixture 5 with a change type whose value is 2 gives 5 ^ 131072 = 131077.
            this.hashcode = fixtureId ^ ((int)changeType) << 16;
        }

        public Int32 FixtureId
        {
            get { return fixtureId; }
        }

        public AcwFixtureChangeType ChangeType
        {
            get { return changeType; }
        }

        public override bool Equals(object obj)
        {
            if (obj is FixtureChangedTypeEventKey)
            {
                FixtureChangedTypeEventKey key = (FixtureChangedTypeEventKey)obj;
                return key.FixtureId == this.fixtureId
                    && key.ChangeType == this.changeType;
            }
            // Any argument that is not a key, including null, falls back to reference equality and
            // so never matches.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.hashcode;
        }
        [DataMember]
        private readonly Int32 hashcode;
        [DataMember]
        private readonly Int32 fixtureId;
        [DataMember]
        private readonly AcwFixtureChangeType changeType;

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
