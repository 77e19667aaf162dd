/*
 * Defines master event kinds and the one-way callback contract that delivers them in batches.
 * Every callback takes a collection of MasterChangedData. The ServiceKnownType lists tell the
 * serializer which concrete types may appear in those collections. The first four callbacks list
 * the same three types in different orders, which has no effect.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.IntensityMasters.Events
{
  /// <summary>
  /// Six kinds numbered 0 to 5 by position, pairing by name with the six callbacks below.
  /// </summary>
  public enum MasterEvents
  {
    MasterLevelChanged, MasterLegendChanged, SpeedMasterPropertyChanged, MasterReleased, MasterPropertyChanged, MasterABModeChange
  }

  public interface INotifyMasterEvents : IAcwEventNotify<MasterEvents>
  {
    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(MasterChangedData))]
    [ServiceKnownType(typeof(AcwMasterType))]
    [ServiceKnownType(typeof(AcwMaster))]
    void OnMasterLevelChanged(AcwEventDataCollection<MasterChangedData> masters);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(AcwMasterType))]
    [ServiceKnownType(typeof(MasterChangedData))]
    [ServiceKnownType(typeof(AcwMaster))]
    void OnMasterLegendChanged(AcwEventDataCollection<MasterChangedData> masters);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(AcwMasterType))]
    [ServiceKnownType(typeof(AcwMaster))]
    [ServiceKnownType(typeof(MasterChangedData))]
    void OnSpeedMasterPropertyChanged(AcwEventDataCollection<MasterChangedData> masters);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(AcwMaster))]
    [ServiceKnownType(typeof(MasterChangedData))]
    [ServiceKnownType(typeof(AcwMasterType))]
    void OnMasterReleased(AcwEventDataCollection<MasterChangedData> masters);

    /// <summary>
    /// These last two callbacks list only AcwEventData as a known type, not the three types listed
    /// on the others.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(AcwEventData))]
    void OnMasterPropertyChanged(AcwEventDataCollection<MasterChangedData> masters);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(AcwEventData))]
    void OnMasterABModeChange(AcwEventDataCollection<MasterChangedData> masters);
  }
}
