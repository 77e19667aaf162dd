/*
 * Value-type key pairing a fixture id with a control id, shared by the control-level event data so
 * filters and dictionaries can match on both.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public struct FixtureControlEventKey
    {
        /// <summary>
        /// Serialized alongside the ids because deserialization does not run the constructor to
        /// recompute the hash.
        /// </summary>
        [DataMemberAttribute]
        private readonly int hashcode;

        [DataMemberAttribute]
        private readonly int controlId;

        [DataMemberAttribute]
        private readonly int fixtureId;

        public FixtureControlEventKey(int fixtureId, int controlId)
        {
            this.fixtureId = fixtureId;
            this.controlId = controlId;
            // The control id goes into the high 16 bits; for example, fixture 3 with control 2
            // gives 3 ^ 131072 = 131075.
            this.hashcode = fixtureId ^ (controlId << 16);
        }

        public int FixtureId
        {
            get { return this.fixtureId; }
        }

        public int ControlId
        {
            get { return this.controlId; }
        }

        public override bool Equals( object obj )
        {
            if ( obj is FixtureControlEventKey ) {
                FixtureControlEventKey t = (FixtureControlEventKey)obj;
                return ( t.FixtureId == this.fixtureId && t.ControlId == this.controlId );
            }
            // For other types, this uses ValueType equality against a different type, which gives
            // false.
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return this.hashcode;
        }
    }
}
