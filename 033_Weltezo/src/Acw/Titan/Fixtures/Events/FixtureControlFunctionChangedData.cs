/*
 * Event data listing which function ids are visible for one control on one fixture. It is keyed by
 * fixture and control, using the same key type as the other control events.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureControlFunctionChangedData : AcwEventData
    {
        private int fixtureId;
        private int controlId;
        /// <summary>
        /// Starts as an empty list so a default-constructed packet has no null list; that
        /// constructor leaves Key unset.
        /// </summary>
        private List<int> visibleFunctions = new List<int>();

        public FixtureControlFunctionChangedData()
        {
            
        }

        public FixtureControlFunctionChangedData( int fixtureId, int controlId, List<int> visibleFunctions )
        {
            this.FixtureId = fixtureId;
            this.ControlId = controlId;
            // Stores the caller's list reference, not a copy, so later changes to that list show
            // up in this packet.
            this.VisibleFunctions = visibleFunctions;
            Key = BuildKey();
        }

        public override object BuildKey()
        {
            return new FixtureControlEventKey(this.fixtureId,this.controlId);
        }

        [DataMember]
        public int FixtureId { get { return fixtureId; } set { fixtureId = value; } }

        [DataMember]
        public int ControlId { get { return controlId; } set { controlId = value; } }

        [DataMember]
        public List<int> VisibleFunctions { get { return visibleFunctions; } set { visibleFunctions = value; } } 
    }
}
