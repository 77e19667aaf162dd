namespace Weltezo.Titan.Controllers.SetLists
{
  using System;
  using System.Diagnostics;
  using System.Linq;
  using System.ServiceModel;

  using Weltezo.Acw;
  using Weltezo.Acw.Titan;
  using Weltezo.Acw.Titan.Clients;
  using Weltezo.Acw.Titan.Entities;

  using Weltezo.General.ExceptionHandling;
  using Weltezo.Titan.Controllers.Handles;
  using Weltezo.Titan.Controllers.Handles.Custom;
  using Weltezo.Titan.Controllers.Info;
  using Weltezo.Titan.Controllers.Session;
  using System.Collections.Generic;

  /// <summary>
  /// Controller for SetList info.
  /// </summary>
  public class SetListInfoController : InfoController<int>, ITitanController, IHandleFunctionProvider
  {
    // --- Members ---
    /// <summary>
    /// The handle controller.
    /// </summary>
    private HandleController handleController = null;

    /// <summary>
    /// The handle to SetList id map.
    /// </summary>
    private TitanToHandleMap<SetListHandle> handleMap = null;

    /// <summary>
    /// Client interface for this controller.
    /// </summary>
    private ITitanSession session = null;

    /// <summary>
    /// The titan set list client.
    /// </summary>
    private TitanClientAdaptor<ISetList, ISetListStatusEvents> titanSetListClient = null;


    // --- Constructor/Destructor/Initialisation ---

    /// <summary>
    /// Initializes a new instance of the <see cref="SetListInfoController" /> class.
    /// </summary>
    public SetListInfoController()
      : base(true)
    {
    }


    /// <summary>Resets this set list controller to the default state.</summary>
    public override void Reset()
    {
      // The map is cleared in place rather than reassigned, so the HandleMap setter does not
      // dispose it and the instance that GetHandle locks on stays the same.
      base.Reset();
      this.HandleMap.Clear();
    }


    /// <summary>
    /// Call when a new show has been loaded to synchronise with the currently loaded show.
    /// Override if this is required on initialise.
    /// </summary>
    public override void InitialiseShow()
    {
      base.InitialiseShow();
      // Runs after the base initialisation so that handles are claimed against the newly loaded
      // show.
      this.SyncroniseHandles();
    }

    /// <summary>
    /// Synchronises the handles between Titan and the existing handles.
    /// </summary>
    private void SyncroniseHandles()
    {
      // There is no client while disconnected, so nothing is synchronised until the next
      // InitialiseShow.
      if (this.SetList != null)
      {
        foreach (var id in this.SetList.GetSetListIds())
        {
          // Only ids with no mapping are claimed, so repeated calls do not add duplicate handles.
          // Mapped ids that are no longer on the server are not released here.
          if (!this.HandleMap.ContainsKey(id)) this.ClaimHandle(id);
        }
      }
    }

    // --- Properties ---

    /// <summary>
    /// Gets or sets the handles.
    /// </summary>
    /// <value>The handles.</value>
    public HandleController Handles
    {
      get
      {
        return this.handleController;
      }
      set
      {
        // The equality check stops setting the same controller again from disposing the map and
        // registering twice.
        if (this.handleController != value)
        {
          this.handleController = value;

          // The map is tied to one handle controller, so a new controller gets a fresh map. The
          // old map is disposed by the HandleMap setter.
          this.HandleMap = new TitanToHandleMap<SetListHandle>(this.handleController);
          this.handleController.RegisterHandleActionsController(typeof(SetListHandle), this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the handle to SetList id map.
    /// Takes ownership of the map and will dispose it if the map is replaced.
    /// </summary>
    /// <value>The handle to SetList id map.</value>
    private TitanToHandleMap<SetListHandle> HandleMap
    {
      get
      {
        return this.handleMap;
      }
      set
      {
        // This controller owns the map: the previous one is disposed before it is replaced.
        if (this.handleMap != null) this.handleMap.Dispose();
        this.handleMap = value;
      }
    }

    /// <summary>
    /// Gets a handle corresponding to a specified SetList Id. Requests a handle if one is not already mapped.
    /// </summary>
    /// <param name="setListId">The SetList Id.</param>
    /// <returns>A valid handle if a handle could be assigned or is already mapped, else null.</returns>
    public SetListHandle GetHandle(int setListId)
    {
      // The lookup and any claim happen under a single lock on the map, so other code that locks
      // the map sees both together.
      lock (this.HandleMap)
      {
        SetListHandle result;
        // A handle is claimed only when the id is not mapped and is valid. Otherwise result keeps
        // the default from TryGetValue, which is null when unmapped, e.g. id -1 gives null.
        if (!(HandleMap.TryGetValue(setListId, out result)) && this.IsSetListIdValid(setListId))
        {
          result = this.ClaimHandle(setListId);
        }
        return result;
      }
    }

    /// <summary>
    /// Determines whether the setListId represents a valid setList entity.
    /// </summary>
    /// <param name="setListId">The SetList id.</param>
    /// <returns>True if valid, else false.</returns>
    private bool IsSetListIdValid(int setListId)
    {
      // The sign test comes first and short-circuits, so a negative id never causes a server call.
      var setList = this.SetList;
      return setListId >= 0 && setList != null && setList.SetListExists(setListId);
    }

    /// <summary>
    /// Claims an unassigned handle for a SetList Id.
    /// </summary>
    /// <returns>A valid handle.</returns>
    private SetListHandle ClaimHandle(int setListId)
    {
      var result = new SetListHandle(setListId);
      // The new handle goes to the handle controller as unassigned; it is not added to the map
      // here.
      this.Handles.ClaimUnassignedHandle(result);
      return result;
    }

    /// <summary>
    /// Creates a new info item.
    /// </summary>
    /// <returns>The new info item or null. Return null to prevent any corresponding handles being created and info notifications being sent.</returns>
    protected override StateInfo CreateInfoItem()
    {
      // Never returns null, so every set list id gets handles and info notifications.
      return new SetListStateInfo();
    }

    /// <summary>
    /// Updates the info item marshalled. Will be called on the UI thread.
    /// </summary>
    /// <param name="id">The set list identifier.</param>
    /// <param name="info">The information.</param>
    protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
    {
      // While disconnected the info item is left as it was.
      if (this.SetList != null)
      {
        try
        {
          var slInfo = info as SetListStateInfo;
          // This is a server call. On a communication failure the warning is logged and the info
          // keeps its previous set list data.
          var setListInfo = this.SetList.GetSetList(id);
          slInfo.SetListInfo = setListInfo;
          // Raised only after the new data is assigned, so listeners read the updated set list.
          slInfo.OnUpdated();
        }
        catch (CommunicationException e)
        {
          ExceptionManager.LogException(e, TraceEventType.Warning);
        }
      }
    }

    // ---- Implementation of IHandleFunctionProvider ---

    /// <summary>
    /// Gets the info.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <returns>StateInfo.</returns>
    public StateInfo GetInfo(Handle handle)
    {
      // A direct cast: a handle that is not a SetListHandle throws InvalidCastException rather
      // than returning null.
      var slh = (SetListHandle)handle;
      return this.GetInfoItem(slh.SetListId);
    }

    /// <summary>
    /// Gets the set list information.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <returns>SetListStateInfo.</returns>
    protected SetListStateInfo GetSetListInfo(Handle handle)
    {
      return this.GetInfo(handle) as SetListStateInfo;
    }

    // ---------------------  IHandleFunctionProvider Interface --------------------------
    #region IHandleFunctionProvider

    /// <summary>
    /// Registers an info client for the handle. Nothing is done for set lists.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <param name="client">The client.</param>
    public void RegisterInfoClient(object client, Handle handle)
    {
    }

    /// <summary>
    /// Deregisters an info client for the handle. Nothing is done for set lists.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <param name="client">The client.</param>
    public void DeRegisterInfoClient(object client, Handle handle)
    {
    }

    /// <summary>
    /// Gets the description of the handle, which is the set list name or a default.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <param name="shortDescription">if set to <c>true</c> [short description].</param>
    /// <returns>System.String.</returns>
    public string GetDescription(Handle handle, bool shortDescription)
    {
      var info = this.GetInfo(handle) as SetListStateInfo;
      if (info != null && info.SetListInfo != null)
      {
        // shortDescription is not used; both forms give the set list name, or "Set List" when the
        // name is null or empty.
        return
          string.IsNullOrEmpty(info.SetListInfo.Name)
            ? string.Format("{0}", "Set List")
            : info.SetListInfo.Name;
      }
      else
      {
        return "Set List";
      }
    }

    /// <summary>
    /// Deletes the specified handle.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="handles">The handle.</param>
    public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
    {
      // Only SetListHandle entries are deleted on the server, and only while connected.
      // ReleaseHandle is reached for every entry.
      foreach (Handle handle in handles)
      {
        var slh = handle as SetListHandle;

        if (slh != null && this.SetList != null)
        {
          // The server delete runs under a fresh session token; the caller's token is used only
          // when releasing the handle.
          this.SetList.DeleteSetList(this.Session.CreateToken(), slh.SetListId);
        }
        this.Handles.ReleaseHandle(token, slh);
      }
    }

    /// <summary>
    /// Copying is not supported for set lists.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="srcHandles">The source handles</param>
    /// <param name="destGroup">The destination group.</param>
    /// <param name="destPage">The destination page.</param>
    /// <param name="copyLegend">if set to <c>true</c> [copy legend].</param>
    public void Copy(
      AcwTransactionToken token,
      IEnumerable<HandleAndDestinationIndex> srcHandles,
      string destGroup,
      int destPage,
      bool copyLegend)
    {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Moving is not supported for set lists.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="srcHandle">The handle.</param>
    /// <param name="destGroup">The destination group.</param>
    /// <param name="destPage">The destination page.</param>
    /// <param name="destIndex">The destination index.</param>
    /// <param name="swapIfRequired">True to swap entries at the source and destination if allowed</param>
    public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
    {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Linking is not supported for set lists.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="srcHandle">The handle.</param>
    /// <param name="destGroup">The destination group.</param>
    /// <param name="destPage">The destination page.</param>
    /// <param name="destIndex">The destination index.</param>
    public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
    {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Queries whether the specified group is allowed for the current entity type by this controller.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <param name="group">The group.</param>
    /// <returns><c>true</c> if the group is allowed, <c>false</c> otherwise</returns>
    public bool IsAllowedGroup(Handle handle, string group)
    {
      // Always false: set lists accept no group.
      return false;
    }

    /// <summary>
    /// Sets the notes for the specified handle.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="handle">The handle.</param>
    /// <param name="newNotes">The notes.</param>
    public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
    {
    }

    /// <summary>
    /// Gets the notes for the specified handle.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <returns>The notes.</returns>
    public string GetNotes(Handle handle)
    {
      return string.Empty;
    }

    /// <summary>
    /// Sets the legend for the specified handle.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="handle">The handle.</param>
    /// <param name="newLegend">The new legend.</param>
    public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
    {
      var sh = handle as SetListHandle;

      // Other handle types and a disconnected state are ignored without error. The local info is
      // not changed here; it changes only when the set list is read again.
      if (sh != null && this.SetList != null)
      {
        this.SetList.SetSetListName(token, sh.SetListId, newLegend);
      }
    }

    /// <summary>
    /// Gets the legend for the specified handle.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <returns>The legend.</returns>
    public string GetLegend(Handle handle)
    {
      SetListStateInfo info = this.GetSetListInfo(handle);
      if (info != null && info.SetListInfo != null)
      {
        // Unlike GetDescription, an empty or null name is returned as it is, with no "Set List"
        // fallback.
        return info.SetListInfo.Name;
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Sets the icon id.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="handle">The handle.</param>
    /// <param name="iconId">The icon identifier.</param>
    public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
    {
    }

    /// <summary>
    /// Gets the icon id.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <returns>The icon Id.</returns>
    public int GetIconId(Handle handle)
    {
      TrackStateInfo info = this.GetInfo(handle) as TrackStateInfo;
      if (info != null && info.TrackInfo != null)
      {
        return info.Icon;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Sets the halo of the handle.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="handle">The handle.</param>
    /// <param name="newHalo">The new halo.</param>
    public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
    {
      var sh = handle as SetListHandle;

      if (sh != null && this.SetList != null)
      {
        this.SetList.SetSetListHalo(token, sh.SetListId, newHalo);
      }
    }

    /// <summary>
    /// Gets the halo of the handle.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <param name="haloView">The halo view.</param>
    /// <returns>The halo colour.</returns>
    public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
    {
      var info = this.GetSetListInfo(handle);
      if (info != null && info.SetListInfo != null)
      {
        // The stored halo goes through the view, with AcwColour.Empty as the second argument.
        // Missing info also gives Empty.
        return haloView.GetDisplayHalo(info.SetListInfo.Halo, AcwColour.Empty);
      }
      else
      {
        return AcwColour.Empty;
      }
    }

    /// <summary>
    /// Gets the user number for the handle. Set lists have no user numbers.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <returns>The user number -1.</returns>
    public AcwUserNumber GetUserNumber(Handle handle)
    {
      // Returns -1 as the user number, while GetNextFreeUserNumber returns AcwUserNumber.Empty;
      // the two are different values.
      return (AcwUserNumber)(-1);
    }

    /// <summary>
    /// Determines whether the specified user number is free. Always false for set lists.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <param name="userNumber">The user number.</param>
    /// <returns>False.</returns>
    public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
    {
      return false;
    }

    /// <summary>
    /// Gets the next free user number. Set lists have no user numbers.
    /// </summary>
    /// <param name="handle">The handle.</param>
    /// <param name="start">The start number.</param>
    /// <returns>An empty user number.</returns>
    public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
    {
      return AcwUserNumber.Empty;
    }

    /// <summary>
    /// Gets a flag indicating if this controller supports the setting of user numbers.
    /// </summary>
    /// <value><c>true</c> the controller supports setting of user numbers, <c>false</c> otherwise.</value>
    public bool CanSetUserNumber
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Sets the user number for the handle.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="handle">The handle.</param>
    /// <param name="userNumber">The user number.</param>
    /// <remarks>Cannot set set list numbers.</remarks>
    public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
    {
    }

    /// <summary>
    /// Sets the user numbers for the handles.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="handles">The handles.</param>
    /// <param name="idToUserNumber">id to user number.</param>
    public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
    {
    }

    /// <summary>
    /// Gets the user number mapping.
    /// </summary>
    /// <param name="handles">The handles.</param>
    /// <returns>Dictionary&lt;System.Int32, AcwUserNumber&gt;.</returns>
    public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
    {
      // Returns null rather than an empty dictionary, so callers must check for null.
      return null;
    }

    /// <summary>
    /// Return the user numbers for all handles including those with empty handles
    /// </summary>
    /// <param name="handles">The handles.</param>
    /// <param name="handlesToIgnore">The handles to ignore.</param>
    /// <param name="start">The start number.</param>
    /// <param name="first">True if this is the first call.</param>
    /// <returns>Null, as set lists have no user numbers.</returns>
    public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(
      IEnumerable<Handle> handles,
      IEnumerable<Handle> handlesToIgnore,
      ref AcwUserNumber start,
      bool first)
    {
      // Returns null and leaves start unchanged.
      return null;
    }

    /// <summary>
    /// Returns all the handles associated with the current set of SetLists.
    /// </summary>
    /// <param name="handleType">The handle type.</param>
    /// <param name="includeUnassignedHandles">if set to <c>true</c> [include unassigned handles].</param>
    /// <returns>IEnumerable&lt;Handle&gt;.</returns>
    public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
    {
      // handleType is not checked, because this map holds only SetListHandle. Unassigned handles
      // are recognised only by the group name text "Unassigned".
      return this.HandleMap.AllHandles.Where(h => includeUnassignedHandles || (h.GroupName != "Unassigned")).Cast<Handle>();
    }

    /// <summary>
    /// Getting a handle from a user number is not supported for set lists.
    /// </summary>
    /// <param name="userNumber">The user number.</param>
    /// <returns>The handle corresponding to the user number.</returns>
    public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
    {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Gets a handle object from the corresponding set list id.
    /// </summary>
    /// <param name="setListId">a set list id.</param>
    /// <returns>The handle corresponding to the set list id.</returns>
    public Handle GetHandleFromId(int setListId)
    {
      // This can claim a new handle for a valid id that has none yet, so it is not a pure lookup.
      return this.GetHandle(setListId);
    }

    /// <summary>
    /// Resolves ids to handles for load and save. No handles are assigned for set lists.
    /// </summary>
    /// <param name="titanIds">The set list Ids.</param>
    /// <param name="unassigned">True to put new handles into the unassigned group rather than the current 
    /// group and page as defined by this controller's state. </param>
    /// <returns>An empty collection.</returns>
    public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
    {
      // Returns nothing whatever ids are passed, and claims no handles.
      return Enumerable.Empty<Handle>();
    }

    #endregion


    /// <summary>
    /// Gets or sets the Session which manages the connection to the server.
    /// </summary>
    public ITitanSession Session
    {
      get { return this.session; }
      set
      {
        // Unhooking before hooking means that setting the same session again still leaves exactly
        // one subscription, and a replaced session no longer reaches this controller.
        if (this.session != null)
        {
          this.session.Connected -= this.OnSessionConnected;
          this.session.Disconnected -= this.OnSessionDisconnected;
        }

        this.session = value;

        if (this.session != null)
        {
          this.session.Connected += this.OnSessionConnected;
          this.session.Disconnected += this.OnSessionDisconnected;
        }
        // Children always get the same session as this controller, including null.
        foreach (var child in this.childControllers)
        {
          var tc = (child as ITitanController);
          if(tc != null)
          {
            tc.Session = value;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the set list client.
    /// </summary>
    /// <value>The set list client.</value>
    protected TitanClientAdaptor<ISetList, ISetListStatusEvents> SetListClient
    {
      get
      {
        return this.titanSetListClient;
      }
      set
      {
        // Setting the same client again keeps a single SetListUpdated subscription.
        if (this.titanSetListClient != value)
        {
          if (this.titanSetListClient != null)
          {
            // Unsubscribing from the old client stops its updates once it is replaced or cleared.
            this.titanSetListClient.CallbackEvents.SetListUpdated -= OnSetListUpdated;
          }

          this.titanSetListClient = value;

          if (this.titanSetListClient != null)
          {
            this.titanSetListClient.CallbackEvents.SetListUpdated += OnSetListUpdated;
          }
        }
      }
    }

    /// <summary>
    /// Gets the SetList proxy.
    /// </summary>
    /// <value>The SetList proxy.</value>
    public virtual ISetList SetList
    {
      get
      {
        if (this.SetListClient != null)
        {
          return this.SetListClient.Client;
        }
        return null;
      }
    }

    /// <summary>
    /// Called when the Titan session connects.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected virtual void OnSessionConnected(object sender, EventArgs e)
    {
      // The notification key is the client id text followed by XmlNodeName. For example, an id
      // printing as 7 gives "7setListInfoController". Register and unregister build the same key,
      // so the two must stay identical.
      this.SetListClient = this.Session.GetClient<ISetList, ISetListStatusEvents>(
          client => {
            client.RegisterSetListNotification(this.Session.ClientId.ToString() + this.XmlNodeName);
          },
          client =>
          {
            client.UnRegisterSetListNotification(this.Session.ClientId.ToString() + this.XmlNodeName);
          }
          );
    }

    /// <summary>
    /// Called when the Titan session disconnects.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected virtual void OnSessionDisconnected(object sender, EventArgs e)
    {
      // Going through the setter unsubscribes from updates. SetList then returns null, so the
      // methods that check it do nothing until the next connection.
      this.SetListClient = null;
    }

    /// <summary>
    /// Handler for set list updates.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    public void OnSetListUpdated(object sender, EventArgs e)
    {
      try
      {
        // Event args of any other type are ignored.
        var tue = e as SetListUpdatedEventArgs;
        if (tue != null)
        {
          // Change types not listed here are ignored.
          switch (tue.ChangeType)
          {
            case SetListTrackChangeType.Updated:
              this.UpdateInfoItemAsync(tue.SetListId);
              break;
            case SetListTrackChangeType.Created:
              // The info is refreshed first, then a handle is claimed. GetHandleFromId claims only
              // if the id is unmapped and the server reports it as existing.
              this.UpdateInfoItemAsync(tue.SetListId);
              this.GetHandleFromId(tue.SetListId);
              break;
            case SetListTrackChangeType.Deleted:
              // The handle is released with no transaction token, and before the info item is
              // removed.
              this.handleController.ReleaseHandle(null, this.GetHandle(tue.SetListId));
              this.RemoveInfoItem(tue.SetListId);
              break;
          }
        }
      }
      catch (Exception exception)
      {
        // Every exception is logged at Error and none leaves the handler, so a failed update does
        // not propagate back into the client callback.
        ExceptionManager.LogException(exception,TraceEventType.Error);
      }
    }

    /// <summary>
    /// Registers any interfaces used by this UI Client with the TransientUICollector.
    /// This method will be called before the controller is closed.
    /// This can be used with the class default mechanism for any UIs which use TitleFields
    /// so defaults are automatically set and remembered.
    /// </summary>
    public override void RegisterInterfaces()
    {
      //  Nothing to do....
    }

    /// <summary>
    /// Refreshes property data. Nothing to refresh for set lists.
    /// </summary>
    protected override void RefreshProperties()
    {
    }

    /// <summary>
    /// Provides the name of the element this node will be saved as into XML.
    /// </summary>
    public override string XmlNodeName
    {
      get
      {
        // This text is also part of the set list notification key, so changing it changes what is
        // registered on the server.
        return "setListInfoController";
      }
    }

    /// <summary>
    /// Gets the set list information.
    /// </summary>
    /// <param name="setListId">The set list identifier.</param>
    /// <returns>SetListStateInfo.</returns>
    internal SetListStateInfo GetSetListInfo(int setListId)
    {
      return this.GetInfoItem(setListId) as SetListStateInfo;
    }

    /// <summary>
    /// Gets the set list information.
    /// </summary>
    /// <param name="setListHandle">The set list handle.</param>
    /// <returns>SetListStateInfo.</returns>
    internal SetListStateInfo GetSetListInfo(SetListHandle setListHandle)
    {
      return this.GetSetListInfo(setListHandle.TitanId);
    }

    internal int GetSetListCount()
    {
      // Counts the info items held locally; the server is not queried.
      return this.infoMap.Count;
    }

    public void SynchroniseHandlesWithTitan(Type handleType)
    {
    }

    public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
    {
      throw new NotSupportedException();
    }
  }
}
