using System.Runtime.Serialization;
using Weltezo.Acw.Events;
using Weltezo.Acw.Agents;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// Data for the FixtureEvents.EditorStateChanged event.
    /// </summary>
    [DataContract]
    public class FixtureEditorStateData : AcwEventData
    {
        private bool inProgrammer;
        private AcwProgrammerIdPair programmerId;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public FixtureEditorStateData() { }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="fixtureId"></param>
        /// <param name="inProgrammer"></param>
        /// <param name="programmerId"></param>
        public FixtureEditorStateData(int fixtureId, bool inProgrammer, AcwProgrammerIdPair programmerId)
        {
            // Key holds the plain fixture id as an int, which the event filter treats as a fixture
            // id.
            Key = fixtureId;
            InProgrammer = inProgrammer;
            ProgrammerId = programmerId;
        }

        /// <summary>
        /// Gets or sets the fixture id.
        /// </summary>
        public int FixtureId
        {
            // Cast throws if Key has been set to something other than an int.
            get { return (int)this.Key; }
            set { Key = value; }
        }

        /// <summary>
        /// Gets or sets if the Fixture is in the programmer.
        /// </summary>
        [DataMember]
        public bool InProgrammer
        {
            get { return this.inProgrammer; }
            set { this.inProgrammer = value; }
        }

        /// <summary>
        /// Gets or sets the id of the programmer.
        /// </summary>
        [DataMember]
        public AcwProgrammerIdPair ProgrammerId
        {
            get { return this.programmerId; }
            set { this.programmerId = value; }
        }
    } // public class FixtureEditorStateData : AcwEventData
} // namespace Weltezo.Acw.Titan.Fixtures.Events
