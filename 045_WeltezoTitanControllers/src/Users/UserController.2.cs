/*
 * Exposes the Titan users of the connected session to menus and handle views. It tracks the
 * current user as a menu property, builds the user list, creates users and implements the handle
 * function provider for UserHandle. Users becomes available only after the session raises
 * Connected; InitialiseShow then claims a handle for each server user not yet mapped and queues
 * info refreshes, which UpdateInfoItemMarshalled fills from the server. User id 0 is a local
 * default user that is never stored on the server and cannot be edited. PropertiesController must
 * be assigned before NewUser runs or the current user changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Xml;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Groups;
using Weltezo.Acw.Titan.HandlesInfo;
using Weltezo.Acw.Titan.Users;
using System.Runtime.Serialization;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Targets;
using Weltezo.Titan.Controllers.UserNumbers;
using Weltezo.Titan.Controllers.Utilities.Mutators;

namespace Weltezo.Titan.Controllers.Users
{
  [MenuProvider("Users")]
  public class UserController : InfoController<int>, ITitanController, IHandleFunctionProvider
  {

    #region Private/Protected/Constants

    /// <summary>
    /// Legend of the local default user (id 0), also returned whenever a user has no usable legend.
    /// </summary>
    public const string DefaultUserLegend = "Operator";
    private TitanToHandleMap<UserHandle> handleMap;
    private UserHandle defaultUserHandle;
    private HandleController handleController;
    /// <summary>
    /// Replacing the map unhooks and disposes the previous one first, so assigning null (as Dispose
    /// does) both detaches the change event and releases the map.
    /// </summary>
    private TitanToHandleMap<UserHandle> HandleMap
    {
      get { return handleMap; }
      set
      {
        if (handleMap != null)
        {
          handleMap.HandleMapChanged -= HandleMap_HandleMapChanged;
          handleMap.Dispose();
        }
        handleMap = value;
        if (handleMap != null)
        {
          handleMap.HandleMapChanged += HandleMap_HandleMapChanged;
        }
      }
    }

    #endregion

    #region Constructor
    public UserController(HandleController handles)
      : base(true)
    {
      handleController = handles;
      // handleController is assigned first because the new map is built from it.
      HandleMap = 
      new TitanToHandleMap<UserHandle>(handleController);
      // Makes this controller the provider that the handle controller consults for UserHandle
      // instances.
      handleController.RegisterHandleActionsController(typeof(UserHandle), this);
      RegisterInterfaces();
      RefreshProperties();
    }

    #endregion

    public override void RegisterInterfaces()
    {
      Provider.RegisterProperty("Users.Controller", this);
      Provider.RegisterProvider(this);

      Provider.TryRegisterEvent("Users.DefaultUserEditError");
    }

    public override void InitialiseShow()
    {
      base.InitialiseShow();
      SynchroniseHandlesWithTitan(typeof(UserHandle));
    }

    #region Properties

    public DistributedPropertiesController PropertiesController { get; set; }


    /// <summary>
    /// Exposed to menus as "CurrentUserId"; 0 selects the default user.
    /// </summary>
    [MenuProperty("CurrentUserId", false)]
    private readonly MenuProperty<Int32> currentUserIdProperty = new MenuProperty<Int32>(0);

    /// <summary>
    /// Gets or sets the current user id.
    /// </summary>
    /// <value>The current user id.</value>
    public Int32 CurrentUserId
    {
      get { return currentUserIdProperty.Value; }
      set { currentUserIdProperty.Value = value; }
    }



    [MenuPropertyChanged("CurrentUserId")]
    protected void CurrentUserIdChanged(object sender, EventArgs a)
    {
      // Changes authored by the owner, such as those made in Reset, skip these side effects, so
      // the session and property section are left untouched.
      ActionParameterChangedEventArgs aa = a as ActionParameterChangedEventArgs;
      if (aa != null && aa.Author != MenuPropertyAuthorCredentials.Owner)
      {
        Session.CurrentUserId = (Int32)aa.NewValue;

        this.CurrentUserName = GetUserLegend((Int32)aa.NewValue);

        UserStateInfo info = GetUserInfo((Int32)aa.NewValue);
        if (info != null && info.Info != null)
        {
          // Switches the distributed properties to the selected user's section; users without
          // fetched info fall back to the reset section.
          PropertiesController.CurrentPropertySectionId = info.Info.PropertySectionId;
        }
        else
        {
          PropertiesController.ResetCurrentPropertySectionId();
        }

        OnCurrentUserChanged();
      }
    }

    public event EventHandler CurrentUserChanged;
    private void OnCurrentUserChanged()
    {
      if (CurrentUserChanged != null)
      {
        CurrentUserChanged(this, EventArgs.Empty);
      }
    }

    [MenuProperty("CurrentUserName", false)]
    private readonly MenuProperty<string> currentUserNameProperty = new MenuProperty<string>(DefaultUserLegend);

    public string CurrentUserName
    {
      get { return currentUserNameProperty.Value; }
      set { currentUserNameProperty.Value = value; }
    }




    #endregion

    #region MenuActions

    [MenuAction("SetUser", typeof(Action<int>))]
    public void SetUser(int userId)
    {
      // Id 0 is always accepted as the default user; any other id that the server does not know is
      // ignored without error.
      if (userId == 0 || Users.DoesUserExist(userId))
      {
        this.CurrentUserId = userId;
      }
    }

    [MenuAction("NewUser", "Create User")]
    public void NewUser(string userLegend)
    {
      // Every server call below shares this one token.
      AcwTransactionToken token = Session.CreateScriptToken();

      int newUserId = Users.CreateUser(token, userLegend);

      // The new user gets a fresh GUID section that starts as a copy of the current section, so it
      // inherits the current user's properties.
      string newPropertySectionId = Guid.NewGuid().ToString();
      PropertiesController.CopyCurrentPropertySectionId(token, newPropertySectionId);
      Users.SetUserPropertySectionId(token, newUserId, newPropertySectionId);

      this.CurrentUserId = newUserId;

      // The handle is claimed in the "Unassigned" group at page 0, index 0.
      handleController.ClaimUnassignedHandle(new UserHandle("Unassigned", 0, 0, newUserId));
    }

    [MenuAction("GetUserListMenuItems", typeof(Func<List<MenuItem>>))]
    public List<MenuItem> GetUserMenuItems()
    {
      // The default user is added locally because the server list does not contain it; Highlight
      // marks whichever entry matches CurrentUserId.
      List<MenuItem> users = new List<MenuItem>
      {
        new MenuItem("0", "0", DefaultUserLegend) { Tag = 0, Highlight = (0 == this.CurrentUserId) }
      };

      users.AddRange(
          Users.GetUsersInformation().Select(info =>
              new MenuItem(info.Id.ToString(), "" + info.Id, info.Legend) { Tag = info.Id, Highlight = (info.Id == this.CurrentUserId) }));

      // Sorting by caption places the default entry among the others, e.g. users "Alice" and "Zed"
      // give Alice, Operator, Zed.
      return users.OrderBy(menuItem => menuItem.CurrentCaptionPage.PageCaption.Caption).ToList();
    }

    #region User Query Methods

    public string GetUserLegend(Int32 id)
    {
      UserStateInfo info = GetUserInfo(id);

      // An unknown id, info not yet fetched or an empty legend all yield DefaultUserLegend.
      if (info == null || info.Info == null || String.IsNullOrEmpty(info.Info.Legend))
      {
        return DefaultUserLegend;
      }
      return info.Info.Legend;
    }

    [MenuAction("UserLegendExists", typeof(Func<string, bool>))]
    public bool UserLegendExists(string legend)
    {
      // Blank input and the exact default legend count as taken; server legends are compared
      // ignoring case, so "ALICE" matches "Alice".
      if (String.IsNullOrWhiteSpace(legend) || legend == DefaultUserLegend)
      {
        return true;
      }
      return Users.GetUsersInformation().Any(info => string.Equals(info.Legend, legend, StringComparison.InvariantCultureIgnoreCase));
    }

    private Int32 GetUserIconId(Int32 id)
    {
      UserStateInfo info = GetUserInfo(id);

      // Negative icon ids map to 0.
      if (info == null || info.Info == null || info.Info.IconId < 0)
      {
        return 0;
      }
      return info.Info.IconId;
    }

    private AcwColour GetUserHalo(Int32 id)
    {
      UserStateInfo info = GetUserInfo(id);

      // A halo with zero alpha is treated as unset and replaced by the default halo colour.
      if (info == null || info.Info == null || info.Info.Halo == null || info.Info.Halo.A == 0)
      {
        return AcwColour.DefaultHaloColour;
      }
      return info.Info.Halo;
    }


    #endregion

    #endregion

    #region InfoController

    protected override StateInfo CreateInfoItem()
    {
      return new UserStateInfo();
    }

    /// <summary>
    /// The default user's info is built once and then kept; every other id is re-read from the
    /// server on each update. On a communication or serialization failure the error is logged,
    /// OnUpdated is not raised and the previous info stays in place.
    /// </summary>
    protected override void UpdateInfoItemMarshalled(Int32 id, StateInfo info)
    {
      try
      {
        UserStateInfo userInfo = (UserStateInfo)info;

        // Create default user here
        if (id == 0)
        {
          if (userInfo.Info == null)
          {
            userInfo.Info = new AcwUserInformation
            {
              Id = 0,
              Legend = DefaultUserLegend,
              PropertySectionId = "Weltezo.Expert.Panel"
            };
          }
        }
        else
        {
          userInfo.Info = Users.GetUserInformation(id);
        }

        userInfo.OnUpdated();
      }
      catch (CommunicationException a)
      {
        // Not a lot we can do
        ExceptionManager.LogException(a, TraceEventType.Error);
      }
      catch (SerializationException a)
      {
        // Not a lot we can do
        ExceptionManager.LogException(a, TraceEventType.Error);
      }
    }

    private UserStateInfo GetUserInfo(Int32 id)
    {
      return GetInfoItem(id) as UserStateInfo;
    }
    #endregion

    #region IHandleFunctionProvider

    /// <summary>
    /// Returns null for handles that are not UserHandle instances.
    /// </summary>
    public StateInfo GetInfo(Handle handle)
    {
      UserHandle userHandle = handle as UserHandle;
      if (userHandle != null)
      {
        return GetUserInfo(userHandle.UserId);
      }
      return null;
    }

    public void RegisterInfoClient(object client, Handle handle)
    {
    }

    public void DeRegisterInfoClient(object client, Handle handle)
    {
    }

    public string GetDescription(Handle handle, bool shortDescription)
    {
      return GetLegend(handle);
    }

    public void Delete(AcwTransactionToken token, Handle handle)
    {
      throw new NotImplementedException();
    }

    public void Copy(AcwTransactionToken token, Handle srcHandle, String destGroup, int destPage, int destIndex, bool copyLegend)
    {
      throw new NotImplementedException();
    }


    public void Move(AcwTransactionToken token, Handle srcHandle, String destGroup, int destPage, int destIndex, bool swapIfRequired)
    {
      throw new NotImplementedException();
    }


    public void Link(AcwTransactionToken token, Handle srcHandle, String destGroup, int destPage, int destIndex)
    {
      throw new NotImplementedException();
    }

    public bool IsAllowedGroup(Handle handle, String group)
    {
      throw new NotImplementedException();
    }

    public void SetNotes(AcwTransactionToken token, Handle handle, System.String newNotes)
    {
      throw new NotImplementedException();
    }
    public System.String GetNotes(Handle handle)
    {
      return String.Empty;
    }

    /// <summary>
    /// Edits to the default user raise Users.DefaultUserEditError instead of writing; other users
    /// are written with the given token, then their cached info is refreshed asynchronously so
    /// readers see the new legend.
    /// </summary>
    public void SetLegend(AcwTransactionToken token, Handle handle, String newLegend)
    {
      UserHandle userHandle = handle as UserHandle;
      if (userHandle != null)
      {
        if (userHandle.UserId == 0)
        {
          Provider.BeginFireEvent("Users.DefaultUserEditError");
          return;
        }

        Users.SetLegend(token, userHandle.UserId, newLegend);
        UpdateInfoItemAsync(userHandle.UserId);
      }
    }

    public String GetLegend(Handle handle)
    {
      // The default user's legend comes from the handle's own info rather than the controller
      // cache.
      UserHandle userHandle = handle as UserHandle;
      if (userHandle != null)
      {
        if (userHandle.UserId == 0)
        {
          return userHandle.Info.Info.Legend;
        }

        return GetUserLegend(userHandle.UserId);
      }
      return String.Empty;
    }

    /// <summary>
    /// Same default-user guard and refresh-after-write order as SetLegend.
    /// </summary>
    public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
    {
      UserHandle userHandle = handle as UserHandle;
      if (userHandle != null)
      {
        if (userHandle.UserId == 0)
        {
          Provider.BeginFireEvent("Users.DefaultUserEditError");
          return;
        }

        Users.SetIconId(token, userHandle.UserId, iconId);
        UpdateInfoItemAsync(userHandle.UserId);
      }
    }

    public int GetIconId(Handle handle)
    {
      UserHandle userHandle = handle as UserHandle;
      if (userHandle != null)
      {
        if (userHandle.UserId == 0)
        {
          return userHandle.Info.Info.IconId;
        }

        return GetUserIconId(userHandle.UserId);
      }
      return 0;
    }

    /// <summary>
    /// Same default-user guard and refresh-after-write order as SetLegend.
    /// </summary>
    public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
    {
      UserHandle userHandle = handle as UserHandle;
      if (userHandle != null)
      {
        if (userHandle.UserId == 0)
        {
          Provider.BeginFireEvent("Users.DefaultUserEditError");
          return;
        }

        Users.SetHalo(token, userHandle.UserId, newHalo);
        UpdateInfoItemAsync(userHandle.UserId);
      }
    }

    public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
    {
      UserStateInfo info = GetInfo(handle) as UserStateInfo;
      if (info != null && info.Info != null)
      {
        AcwColour value = info.Info.Halo;
        // Only a halo whose alpha is exactly 1 is returned; otherwise the result is
        // AcwColour.Empty.
        if (value != null && value.A == 1)
        {
          return value;
        }
        return AcwColour.Empty;
      }
      return AcwColour.Empty;
    }

    public AcwUserNumber GetUserNumber(Handle handle)
    {
      UserStateInfo info = GetInfo(handle) as UserStateInfo;

      // Both the outer info and its fetched Info must be present before reading the number.
      if (info != null && info.Info != null)
      {
        return info.Info.UserNumber;
      }

      return AcwUserNumber.Empty;
    }

    public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
    {
      return false;
    }

    public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
    {
      return (AcwUserNumber)(-1);
    }

    public bool CanSetUserNumber
    {
      get
      {
        return false;
      }
    }

    public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
    {
      throw new NotImplementedException();
    }

    public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
    {
      throw new NotImplementedException();
    }

    public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
    {
      throw new NotImplementedException();
    }

    public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// handleType is not consulted; handles in the "Unassigned" group are dropped unless
    /// includeUnassignedHandles is true.
    /// </summary>
    public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
    {
      return
        from handle in HandleMap.AllHandles
        where includeUnassignedHandles || handle.GroupName != "Unassigned"
        select (Handle)handle;
    }

    public IEnumerable<UserHandle> GetAllUserHandles()
    {
      // defaultUserHandle stays null until SynchroniseHandlesWithTitan has run with a connected
      // session; the null filter below removes it in that case.
      List<UserHandle> users = new List<UserHandle> { defaultUserHandle};
      users.AddRange(GetAllHandles(null, true).Cast<UserHandle>());
      return users.Where(handle => handle != null).OrderBy(handle => handle.Legend);
    }


#pragma warning disable 67
    // ReSharper disable once EventNeverSubscribedTo.Global
    public event EventHandler UsersChanged;
#pragma warning restore 67

    /// <summary>
    /// Relays any handle map change to UsersChanged subscribers.
    /// </summary>
    protected void HandleMap_HandleMapChanged(object sender, EventArgs e)
    {
      if (UsersChanged != null)
      {
        UsersChanged(this, EventArgs.Empty);
      }
    }

    #endregion

    public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
    {
      throw new NotImplementedException();
    }

    public Handle GetHandleFromId(int id)
    {
      // Locking the map serialises lookup and creation among callers of this method.
      lock (HandleMap)
      {
        UserHandle handle = null;
        if (HandleMap.TryGetValue(id, out handle))
        {
          return handle;
        }

        // Ids unknown to the server produce no handle, so the method returns null for them.
        if (Users.DoesUserExist(id))
        {
          // Create a new one
          handle = new UserHandle("Unassigned", 0, 0, id);
          handleController.ClaimUnassignedHandle(handle);
        }

        return handle;
      }
    }

    /// <summary>
    /// Does nothing while no users client exists, i.e. before the session has connected. Every
    /// server user gets an info refresh, but only users missing from the map get a new claimed
    /// handle. The default handle is recreated on each call and given the controller directly
    /// rather than being claimed.
    /// </summary>
    public void SynchroniseHandlesWithTitan(Type handleType)
    {
      if (Users != null)
      {
        foreach (AcwUserInformation info in Users.GetUsersInformation())
        {
          if (!HandleMap.ContainsKey(info.Id))
          {
            // Create a new one
            UserHandle newHandle = new UserHandle("Unassigned", 0, 0, info.Id);
            handleController.ClaimUnassignedHandle(newHandle);
          }
          UpdateInfoItemAsync(info.Id);
        }

        defaultUserHandle = new UserHandle("Unassigned", 0, 0, 0);
        defaultUserHandle.Controller = handleController;
      }

    }


    #region ITitanController

    /// <summary>
    /// Moves the Connected and Disconnected subscriptions from the old session to the new one and
    /// passes the session on to child controllers that are Titan controllers. Assigning a session
    /// does not create the users client; that happens only on Connected.
    /// </summary>
    public Weltezo.Titan.Controllers.Session.ITitanSession Session
    {
      get
      {
        return session;
      }
      set
      {
        if (session != null)
        {
          session.Connected -= OnSessionConnected;
          session.Disconnected -= OnSessionDisconnected;
        }

        session = value;

        if (session != null)
        {
          session.Connected += OnSessionConnected;
          session.Disconnected += OnSessionDisconnected;
        }

        foreach (Controller res in childControllers)
        {
          if (res is ITitanController)
          {
            ((ITitanController)res).Session = value;
          }
        }
      }
    }
    private ITitanSession session;

    /// <summary>
    /// Null while disconnected, so callers must be prepared for no client.
    /// </summary>
    public virtual IUsers Users
    {
      get
      {
        if (usersClient != null)
        {
          return usersClient.Client;
        }
        return null;
      }
    }

    protected virtual void OnSessionConnected(object sender, EventArgs e)
    {
      usersClient = Session.GetClient<IUsers>();
    }

    protected virtual void OnSessionDisconnected(object sender, System.EventArgs e)
    {
      usersClient = null;
    }

    private TitanClientAdaptor<IUsers, INullInterface> usersClient;

    public override string XmlNodeName
    {
      get { return "userController"; }
    }

    /// <summary>
    /// Only currentUserId is read back; the currentUserName that Save writes is ignored here. A
    /// non-numeric value makes Int32.Parse throw, and titanUpdated is always false.
    /// </summary>
    public override void Load(XmlNode node, out bool titanUpdated)
    {
      titanUpdated = false;

      XmlNode currentUserIdNode = node.SelectSingleNode("@currentUserId");
      if (currentUserIdNode != null)
      {
        CurrentUserId = Int32.Parse(currentUserIdNode.Value);
      }

    }

    public override void Save(XmlWriter writer)
    {
      writer.WriteStartElement(XmlNodeName);

      writer.WriteAttributeString("currentUserId", CurrentUserId.ToString());
      writer.WriteAttributeString("currentUserName", this.CurrentUserName.ToString());

      writer.WriteEndElement();

    }

    /// <summary>
    /// The owner credentials keep CurrentUserIdChanged from pushing the reset values to the session
    /// or property section.
    /// </summary>
    public override void Reset()
    {
      base.Reset();

      HandleMap.Clear();

      currentUserIdProperty.SetValue(0, MenuPropertyAuthorCredentials.Owner);
      currentUserNameProperty.SetValue(DefaultUserLegend, MenuPropertyAuthorCredentials.Owner);
    }

    public override void Dispose(bool disposing)
    {
      // Going through the HandleMap setter detaches the change handler and disposes the map before
      // the base disposal.
      HandleMap = null;
      base.Dispose(disposing);
    }

    #endregion

    public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
    {
      throw new NotImplementedException();
    }
  }
}
