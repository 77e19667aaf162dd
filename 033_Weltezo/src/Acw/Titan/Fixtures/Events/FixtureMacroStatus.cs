/*
 * Event data reporting the status of one macro on one fixture. The key is a tuple of fixture id,
 * macro id and status, so each distinct status of the same macro produces its own key.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureMacroStatus : AcwEventData
    {
        private int fixtureId;
        private AcwFixtureMacroStatus status;
        private string macroId = String.Empty;

        public FixtureMacroStatus(int fixtureId, string macroId, AcwFixtureMacroStatus status)
        {
            this.FixtureId = fixtureId;
            this.MacroId = macroId;
            this.Status = status;
            // Built after all three fields are set; changing the properties afterwards leaves Key
            // unchanged.
            Key = BuildKey();
        }

        public override object BuildKey()
        {
            return new Tuple<int, string, AcwFixtureMacroStatus>(this.FixtureId, this.MacroId, this.Status);
        }

        [DataMember]
        public int FixtureId { get { return fixtureId; } set { fixtureId = value; } }

        [DataMember]
        public string MacroId { get { return macroId; } set { macroId = value; } }

        [DataMember]
        public AcwFixtureMacroStatus Status { get { return status; } set { status = value; } }
        
    }
}
