/*
 * Declares the FixtureEvents ids and INotifyFixtureEvents, which extends the generic
 * IAcwEventNotify over those ids with typed one-way callbacks. Each callback receives an
 * AcwEventDataCollection of one payload type: macro status, control data, control times, control
 * function changes, editor state, fixture changes, group changes or swatch changes.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// None takes value 0, so it is the default; the remaining members count up from 1 in
    /// declaration order.
    /// </summary>
    public enum FixtureEvents
    {
        None,
        FixtureControlChanged,
        MacroStatusChanged,
        FixtureControlTimesChanged,
        FixtureControlFunctionsChanged,
        EditorStateChanged,
        FixtureChanged,
        GroupChanged,
        SwatchChanged,
        Deleted,
        Edited,
        FixtureNameChanged,
        ProgrammerSelectStateChanged,
        ProgrammerStateChanged,
    }

    //the server runs these notifications
    public interface INotifyFixtureEvents : Weltezo.Acw.Events.IAcwEventNotify<FixtureEvents>
    {
        [OperationContract(IsOneWay = true)]
        void MacroStatusChanged(AcwEventDataCollection<FixtureMacroStatus> status);

        /// <summary>
        /// The ServiceKnownType entries name the concrete types the serializer may meet inside the
        /// collection. A payload type missing from this list cannot be sent through the operation.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(FixtureControlData)), ServiceKnownType(typeof(FixtureControlEventKey))]
        void OnControlChanged(AcwEventDataCollection<FixtureControlData> fixtureControls);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(FixtureControlTimes)), ServiceKnownType(typeof(FixtureControlEventKey))]
        void OnControlTimesChanged(AcwEventDataCollection<FixtureControlTimes> fixtureControls);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(FixtureControlData)), ServiceKnownType(typeof(FixtureControlEventKey)), ServiceKnownType(typeof(FixtureControlFunctionChangedData))]
        void OnControlFunctionsChanged(AcwEventDataCollection<FixtureControlFunctionChangedData> fixtureControls);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(FixtureEditorStateData))]
        void OnEditorStateChanged(AcwEventDataCollection<FixtureEditorStateData> fixtureStates);

        /// <summary>
        /// The known types include Tuple&lt;int, AcwFixtureChangeType, string&gt;, so fixture
        /// change payloads may carry such tuples, and the enum and key types they use must be
        /// declared with it.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(FixtureChangedData)), ServiceKnownType(typeof(AcwFixtureChangeType)), ServiceKnownType(typeof(System.Tuple<int, AcwFixtureChangeType, string>)), ServiceKnownType(typeof(FixtureChangedTypeEventKey))]
        void OnFixtureChanged(AcwEventDataCollection<FixtureChangedData> fixtureStates);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(GroupChangedData))]
        void OnGroupChanged(AcwEventDataCollection<GroupChangedData> groupStates);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(SwatchChangedData))]
        void OnSwatchChanged(AcwEventDataCollection<SwatchChangedData> swatchParameters);
    }
}
