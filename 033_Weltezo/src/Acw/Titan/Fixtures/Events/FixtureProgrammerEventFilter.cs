/*
 * Filter that admits only editor-state packets whose programmer equals the configured Programmer,
 * compared with the pair type's == operator; it rejects every other packet type and null.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureProgrammerEventFilter : IAcwEventFilter, IExtensibleDataObject
    {
        [DataMember]
        public AcwProgrammerIdPair Programmer { get; set; }

        public bool AllowData( AcwEventData eventData )
        {
            var data = eventData as FixtureEditorStateData;
            return ( data != null && data.ProgrammerId == this.Programmer );
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
