/*
 * Immutable key pairing a fixture id with a change type. It has value equality and a hash that is
 * computed once, so it can index dictionaries and round-trip through data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public sealed class FixtureChangedTypeEventKey : IExtensibleDataObject
    {
        /// <summary>
        /// The hash is serialized with the ids because data-contract deserialization bypasses the
        /// constructor and would otherwise leave it zero.
        /// </summary>
        [DataMemberAttribute]
        private readonly int hashcode;

        [DataMemberAttribute]
        private readonly int fixtureId;

        [DataMemberAttribute]
        private readonly AcwFixtureChangeType changeType;

        public FixtureChangedTypeEventKey(int fixtureId, AcwFixtureChangeType changeType)
        {
            this.fixtureId = fixtureId;
            this.changeType = changeType;
            // Puts the fixture id in the low bits and the change type shifted into the high 16;
            // for example, fixture 7 with change type 2 gives 7 ^ 131072 = 131079.
            this.hashcode = fixtureId ^ (((int)changeType) << 16);
        }

        public int FixtureId
        {
            get { return this.fixtureId; }
        }

        public AcwFixtureChangeType ChangeType
        {
            get { return this.changeType; }
        }

        public override bool Equals(object obj)
        {
            if ( obj is FixtureChangedTypeEventKey ) {
                FixtureChangedTypeEventKey t = (FixtureChangedTypeEventKey)obj;
                return t.FixtureId == this.fixtureId && t.ChangeType == this.changeType;
            }
            // For any other type, this falls back to object reference equality, which is false
            // because obj is not this instance.
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return hashcode;
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
