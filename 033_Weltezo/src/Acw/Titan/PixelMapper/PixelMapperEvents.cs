/*
 * Declares pixel-mapper event kinds and the one-way callback contract that delivers them. Each
 * callback carries a batch of event data in one collection.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PixelMapper
{
  public enum PixelMapperEvents
  {
    Lifecycle,
    StructureChanged
  }

  /// <summary>
  /// Lifecycle kinds numbered 0 to 7 by position, so inserting a member renumbers every member
  /// after it.
  /// </summary>
  public enum PixelMapperLifecycleEvents
  {
    Create,
    PropertyEdit,
    Delete,
    Copy,
    Fire,
    Stop,
    StructureChange,
    ProgrammerChange
  }
  
  public interface INotifyPixelMapperEvents : IAcwEventNotify<PixelMapperEvents>
  {
    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(PixelMapEventData))]
    [ServiceKnownType(typeof(PixelMapLifecycleEventData))]
    void OnPixelMapperLiveStateChanged(AcwEventDataCollection<PixelMapLifecycleEventData> effectInfo);

    [OperationContract(IsOneWay = true)]
    [ServiceKnownType(typeof(PixelMapEventData))]
    void OnPixelMapperStructureChanged(AcwEventDataCollection<PixelMapEventData> effectInfo);
  }
}
