/*
 * Event filter that passes only FixtureEditorStateData payloads whose ProgrammerId equals this
 * filter's Programmer; any other payload type, or null, is rejected, and the filter is itself a
 * serializable data contract.
 */
using System.Runtime.Serialization;
using Weltezo.Acw;
using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureProgrammerEventFilter : IAcwEventFilter, IExtensibleDataObject
    {
        public bool AllowData(AcwEventData eventData)
        {
            FixtureEditorStateData editorStateData = eventData as FixtureEditorStateData;
            return editorStateData != null &&
                editorStateData.ProgrammerId == Programmer;
        }
        [DataMember]
        public AcwProgrammerIdPair Programmer { get; set; }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
