/*
 * Declares fixture change kinds, fixture event kinds and a one-way callback contract that delivers
 * fixture changes to subscribers in batches. Each callback takes an AcwEventDataCollection of one
 * payload type. Its ServiceKnownType attributes name the concrete types the serializer must
 * recognise inside that collection, such as the event key types and, for OnFixtureChanged, a tuple
 * of int, change type and string.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
  /// <summary>
  /// Sent by member name through EnumMember. Members start at 1, so the default value 0 of an unset
  /// field is not one of the members that can be sent.
  /// </summary>
  [DataContract]
  public enum AcwFixtureChangeType
  {
    [EnumMember]
    NoChange = 1,
    [EnumMember]
    Patched = 2,
    [EnumMember]
    Deleted = 3,
    [EnumMember]
    Property = 4,
    [EnumMember]
    ControlBehaviour = 5
  }


  /// <summary>
  /// None takes value 0, and the seven members after it pair by name with the seven callbacks
  /// below.
  /// </summary>
  public enum FixtureEvents
  {
    None,
    FixtureControlChanged,
    FixtureControlTimesChanged,
    FixtureControlFunctionsChanged,
    EditorStateChanged,
    FixtureChanged,
    GroupChanged,
    SwatchChanged
  }

  public interface INotifyFixtureEvents : IAcwEventNotify<FixtureEvents>
  {
    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(FixtureControlData))]
    [ServiceKnownType(typeof(FixtureControlEventKey))]
    void OnControlChanged(AcwEventDataCollection<FixtureControlData> fixtureControls);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(FixtureControlEventKey))]
    [ServiceKnownType(typeof(FixtureControlTimes))]
    void OnControlTimesChanged(AcwEventDataCollection<FixtureControlTimes> fixtureControls);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(FixtureControlData))]
    [ServiceKnownType(typeof(FixtureControlEventKey))]
    [ServiceKnownType(typeof(FixtureControlFunctionChangedData))]
    void OnControlFunctionsChanged(AcwEventDataCollection<FixtureControlFunctionChangedData> fixtureControls);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(FixtureEditorStateData))]
    void OnEditorStateChanged(AcwEventDataCollection<FixtureEditorStateData> fixtureStates);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(Tuple<int, AcwFixtureChangeType, string>))]
    [ServiceKnownType(typeof(AcwFixtureChangeType))]
    [ServiceKnownType(typeof(FixtureChangedTypeEventKey))]
    [ServiceKnownType(typeof(FixtureChangedData))]
    void OnFixtureChanged(AcwEventDataCollection<FixtureChangedData> fixtureStates);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(GroupChangedData))]
    void OnGroupChanged(AcwEventDataCollection<GroupChangedData> groupStates);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(SwatchChangedData))]
    void OnSwatchChanged(AcwEventDataCollection<SwatchChangedData> swatchParameters);
  }
}
