/*
 * Contract for claiming, releasing, moving and editing handles within show sections, plus page
 * indexes, page legends and handle-world legends. It extends IShowSections, requires a session and
 * reports changes back through IHandlesNotifications. Every change except SetPageIndex takes an
 * AcwTransactionToken. The Try methods return a bool instead of void, so the caller learns whether
 * the change took place.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan.Handles
{
  [ServiceContract(CallbackContract = typeof(IHandlesNotifications), SessionMode = SessionMode.Required)]
  public interface IHandles : IShowSections
  {
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    List<AcwHandle> GetShowSectionHandles(string showSectionId);

    /// <summary>
    /// Reads from a named show rather than only by section, and returns IEnumerable where
    /// GetShowSectionHandles returns a List.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    IEnumerable<AcwHandle> GetShowSectionHandlesFromShow(
      string showName, string showSectionId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    bool TryClaimHandle(AcwTransactionToken token, AcwHandle handle,
      string showSectionId, AcwClientId clientId);

    /// <summary>
    /// Releases by location rather than by handle object; the delete flag corresponds by name to
    /// the deleted argument of OnHandleReleased.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    bool TryReleaseHandle(AcwTransactionToken token, AcwHandleLocation location,
      string showSectionId, AcwClientId clientId, bool delete);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    bool TryMoveHandle(AcwTransactionToken token, AcwHandleLocation fromLocation,
      AcwHandleLocation toLocation, string showSectionId, AcwClientId clientId,
      bool swapIfRequired);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void SetPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId,
      AcwHandleLocation handle, string propertyKey, string propertyValue);

    /// <summary>
    /// The only change here without a transaction token; setShared pairs by name with getShared in
    /// GetGroupInformation and the shared flag of OnPageIndexChanged.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void SetPageIndex(string group, int index, string showSectionId, AcwClientId clientId, bool setShared);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void SetPageLegend(AcwTransactionToken token, string group, int index, string legend,
      string showSectionId, AcwClientId clientId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    List<AcwHandleGroupInformation> GetGroupInformation(string showSectionId, AcwClientId clientId, bool getShared);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void SetHandleWorldLegend(AcwTransactionToken token,
      string sectionId, string legend);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    string GetHandleWorldLegend(string sectionId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void CopyHandleWorld(AcwTransactionToken token,
      string sourceSectionId, string destinationSectionId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    bool DeleteHandleWorld(AcwTransactionToken token, string showSectionId);
  }

  /// <summary>
  /// Callback contract for handle changes. Every call is one-way, so the service does not wait for
  /// a receiver. Six of the nine calls carry both the show section and the client id, so a receiver
  /// can tell where a change came from.
  /// </summary>
  public interface IHandlesNotifications
  {
    [OperationContract(IsOneWay = true)]
    void OnHandleClaimed(AcwHandle handle, string showSection,
      AcwClientId clientId);

    [OperationContract(IsOneWay = true)]
    void OnHandleReleased(AcwHandle handle, string showSection,
      AcwClientId clientId, bool deleted);

    [OperationContract(IsOneWay = true)]
    void OnHandlesMoved(AcwHandleLocation source, AcwHandleLocation destination,
      bool isSwap, string showSection, AcwClientId clientId);

    /// <summary>
    /// The only notification with no section or client, so a receiver cannot narrow it to one
    /// section.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void OnHandlesReset();

    [OperationContract(IsOneWay = true)]
    void OnPageIndexChanged(string group, int index, string showSection,
      AcwClientId clientId, bool shared);

    [OperationContract(IsOneWay = true)]
    void OnPageLegendChanged(string group, int index, string legend,
      string showSection, AcwClientId clientId);

    [OperationContract(IsOneWay = true)]
    void OnPropertyChanged(AcwHandleLocation location,
      string propertyId, string newValue, string showSection, AcwClientId clientId);

    [OperationContract(IsOneWay = true)]
    void OnHandleWorldPropertyChanged(string propertyId, string newValue,
      string showSection);

    [OperationContract(IsOneWay = true)]
    void OnHandleWorldDeleted(string showSection);
  }
}
