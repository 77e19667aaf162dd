/*
 * Event data telling whether a fixture is in a programmer and which programmer it is. It is keyed
 * by the fixture id alone, boxed as an int.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureEditorStateData : AcwEventData
    {
        private int fixtureId;
        private bool inProgrammer;
        private AcwProgrammerIdPair programmerId;

        public FixtureEditorStateData(int fixtureId, bool inProgrammer, AcwProgrammerIdPair programmerId)
        {
            this.FixtureId = fixtureId;
            this.InProgrammer = inProgrammer;
            this.ProgrammerId = programmerId;
            Key = BuildKey();
        }

        public override object BuildKey()
        {
            // An int key lets FixtureEventFilter match it directly against its subscribed fixture
            // ids.
            return FixtureId;
        }

        /// <summary>
        /// The setter is protected, so only the constructor or subclasses change the fixture id
        /// that Key was built from.
        /// </summary>
        [DataMember]
        public int FixtureId { get { return fixtureId; } protected set { fixtureId = value; } }

        [DataMember]
        public bool InProgrammer { get { return inProgrammer; } set { inProgrammer = value; } }

        [DataMember]
        public AcwProgrammerIdPair ProgrammerId
        {
            get { return programmerId; }
            set { programmerId = value; }
        }
    }
}
