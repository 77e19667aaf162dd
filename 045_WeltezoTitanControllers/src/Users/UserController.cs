/*
 * Manages the Titan users and which one is current, exposing them to menus as properties and
 * actions and to the handle system as UserHandle functions. User records come from the IUsers
 * client, which is obtained only when the session raises Connected; each user's details are cached
 * as UserStateInfo items keyed by id and filled by UpdateInfoItemMarshalled. User handles live in
 * a TitanToHandleMap built in the constructor and filled by SynchroniseHandlesWithTitan or on
 * demand by GetHandleFromId. Id 0 is a built-in "Operator" user with no server record: its info is
 * made up locally, SetUser always accepts it, and edits or deletes of it fire
 * Users.DefaultUserEditError instead. The current user id is saved to, and restored from, an XML
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Users;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Users
{
    [MenuProvider("Users")]
    public class UserController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider
    {
        /// <summary>
        /// Name of user 0. It is also the fallback legend for any user without a legend, and
        /// UserLegendExists treats it as already taken.
        /// </summary>
        public const string DefaultUserLegend = "Operator";
        private TitanToHandleMap<UserHandle> handleMap;

        /// <summary>
        /// Replacing the map detaches and disposes the old one first, so setting null, as Dispose
        /// does, is the whole teardown.
        /// </summary>
        private TitanToHandleMap<UserHandle> HandleMap
        {
            get { return handleMap; }
            set
            {
                if (handleMap != null)
                {
                    // Unhooked before disposal so the old map can no longer raise UsersChanged
                    // through this controller.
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

        /// <summary>
        /// Handle for user 0. It is kept outside HandleMap and is null until the first successful
        /// SynchroniseHandlesWithTitan, so GetAllUserHandles filters nulls.
        /// </summary>
        private UserHandle defaultUserHandle;
        private HandleController handleController;

        public SettingsController UserSettings { get; set; }

        public UserController(HandleController handles, SettingsController userSettings)
            : base(true)
        {
            // The menu properties are created before RegisterInterfaces and RefreshProperties run,
            // because those publish this object to Provider.
            currentUserIdProperty = new MenuProperty<int>();
            currentUserNameProperty = new MenuProperty<string>(DefaultUserLegend);
            pendingTitanId = new MenuProperty<int>();
            pendingImage = new MenuProperty<string>(string.Empty);
            lockScreenBackgroundImageSource = new MenuProperty<AcwScribbleIcon>(null) 
            { 
                DisplayName = "Lock Screen Background Image Source", 
                Description = "The background Image Source of the lock Screen." 
            };          
            lockScreenScalingMode = new MenuProperty<IconScalingMode>(IconScalingMode.Fill);

            handleController = handles;
            HandleMap = new TitanToHandleMap<UserHandle>(this.handleController); // used for access locking when modifying map & for event tidy up
            // This controller is registered against the UserHandle type, and the
            // IHandleFunctionProvider members below take UserHandle arguments.
            handleController.RegisterHandleActionsController(typeof(UserHandle), this);

            UserSettings = userSettings;

            RegisterInterfaces();

            RefreshProperties();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Users.Controller", this);
            Provider.RegisterProvider(this);

            // Event fired whenever Delete, SetLegend, SetIconId or SetHalo is asked to change user
            // 0.
            Provider.TryRegisterEvent("Users.DefaultUserEditError");
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Each show starts with no lock-screen source, because the property's default value is
            // null, and then reloads handles and info from the server.
            lockScreenBackgroundImageSource.Reset();
            SynchroniseHandlesWithTitan(typeof(UserHandle));
        }

        public DistributedPropertiesController PropertiesController { get; set; }
    
        #region Current User

        /// <summary>
        /// Returns null for id 0 without a lookup. Otherwise it returns the cached info item, which
        /// can itself be null, so callers check both levels.
        /// </summary>
        protected UserStateInfo CurrentUser
        {
            get
            {
                if(this.CurrentUserId == 0)
                {
                    return null;
                }

                return this.GetUserInfo(this.CurrentUserId);
            }
        }

        [MenuProperty("CurrentUserId", true)]
        private readonly MenuProperty<int> currentUserIdProperty;

        public int CurrentUserId
        {
            get
            {
                return this.currentUserIdProperty.Value;
            }

            set
            {
                this.currentUserIdProperty.Value = value;
            }
        }

        /// <summary>
        /// Menu-driven change handler for CurrentUserId. Values written with Owner credentials, as
        /// Reset writes them, skip the session and name updates, and only a change to 0 among them
        /// resets the property section and raises CurrentUserChanged.
        /// </summary>
        [MenuPropertyChanged("CurrentUserId",null)]
        protected void CurrentUserIdChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null)
            {
                // NewValue is expected to be a boxed int, since the property is MenuProperty<int>.
                var newUserId = (int)args.NewValue;

                if (args.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
                {
                    // For any other author the new id is pushed to the session and the displayed
                    // name is recomputed, falling back to "Operator".
                    Session.CurrentUserId = newUserId;
                    this.CurrentUserName = this.GetUserLegend(newUserId);

                    // User 0 always lands in the else branch, because CurrentUser is null for it,
                    // so its section is reset rather than read.
                    if (this.CurrentUser != null && this.CurrentUser.Info != null)
                    {
                        this.PropertiesController.CurrentPropertySectionId = this.CurrentUser.Info.PropertySectionId;
                    }
                    else
                    {
                        this.PropertiesController.ResetCurrentPropertySectionId();
                    }

                    this.OnCurrentUserChanged();
                }
                else
                {
                    if(newUserId == 0)
                    {
                        this.PropertiesController.ResetCurrentPropertySectionId();
                        this.OnCurrentUserChanged();
                    }
                }
            }
        }

        public event EventHandler CurrentUserChanged;

        private void OnCurrentUserChanged()
        {
            if (this.CurrentUserChanged != null)
            {
                this.CurrentUserChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gives user number 0 when there is no current user (id 0) or its info is not loaded.
        /// </summary>
        public AcwUserNumber CurrentUserUserNumber
        {
            get { return this.CurrentUser?.Info?.UserNumber ?? new AcwUserNumber(0); }
        }

        [MenuProperty("CurrentUserName",false)]
        private readonly MenuProperty<string> currentUserNameProperty;

        public string CurrentUserName
        {
            get
            {
                return this.currentUserNameProperty.Value;
            }

            set
            {
                this.currentUserNameProperty.Value = value;
            }
        }

        #endregion

        #region Lock Screen

        /// <summary>
        /// Staged lock-screen choice. SaveUserLockScreenBackground commits it only when the value
        /// is positive.
        /// </summary>
        [MenuProperty("PendingTitanId", false)]
        private readonly MenuProperty<int> pendingTitanId;

        public int PendingTitanId
        {
            get
            {
                return this.pendingTitanId.Value;
            }

            set
            {
                this.pendingTitanId.Value = value;
            }
        }

        [MenuProperty("PendingImage", false)]
        private readonly MenuProperty<string> pendingImage;

        public string PendingImage
        {
            get
            {
                return this.pendingImage.Value;
            }

            set
            {
                this.pendingImage.Value = value;
            }
        }

        [MenuProperty("LockScreenBackgroundImageSource", false)]
        private readonly MenuProperty<AcwScribbleIcon> lockScreenBackgroundImageSource;
        
        public AcwScribbleIcon LockScreen
        {
            get
            {
                return this.lockScreenBackgroundImageSource.Value;
            }

            set
            {
                // Writes only on an actual change, so assigning the same icon does not rewrite the
                // menu property.
                if(this.lockScreenBackgroundImageSource.Value != value)
                {
                    this.lockScreenBackgroundImageSource.Value = value;
                }
            }
        }

        [MenuProperty("LockScreenScalingMode", false)]
        private readonly MenuProperty<IconScalingMode> lockScreenScalingMode;

        [MenuAction("SaveUserLockScreenBackgroundSource")]
        public void SaveUserLockScreenBackgroundSource(AcwScribbleIcon source)
        {
            if (LockScreen != source)
            {
                LockScreen = source;
            }
        }

        [MenuAction("GetLockscreenIconId")]
        public string GetLockscreenIconId()
        {
            // Null when no lock screen is set or the icon has no id.
            return this.LockScreen?.Id?.GraphicId;
        }

        [MenuAction("SaveUserLockScreenBackground")]
        public void SaveUserLockScreenBackground()
        {
            // Zero or negative means nothing is pending, and the settings stay untouched. For
            // example, 42 is stored as AcwGraphicId("42").
            if (this.PendingTitanId > 0)
            {
                UserSettings.LockScreenImage = new AcwGraphicId(this.PendingTitanId.ToString());
            }
        }
        
        [MenuAction("ClearUserLockScreenBackground")]
        public void ClearUserLockScreenBackground()
        {
            // Clears both the in-memory source and the persisted setting, using a default
            // AcwGraphicId.
            LockScreen = null;
            UserSettings.LockScreenImage = new AcwGraphicId();
        }

        #endregion

        #region Set User

        [MenuAction("SetUser", typeof(Action<int>))]
        public void SetUser(int userId)
        {
            // Id 0 is accepted without asking the server. Any other id is set only if it exists,
            // and unknown ids are silently ignored.
            if (userId == 0 || Users.DoesUserExist(userId))
            {
                CurrentUserId = userId;
            }
        }

        [MenuAction("NewUser", "Create User")]
        public void NewUser(string userLegend)
        {
            // All server changes for the new user share one script token.
            var token = Session.CreateScriptToken();

            int newId = this.Users.CreateUser(token, userLegend);

            string newPropertySectionId = Guid.NewGuid().ToString();

            // The current user's property section is copied before CurrentUserId moves to the new
            // user. The new user therefore starts with a copy of the settings active at the time
            // of creation.
            this.PropertiesController.CopyCurrentPropertySectionId(token, newPropertySectionId);

            this.Users.SetUserPropertySectionId(token, newId, newPropertySectionId);

            // Switching the user here goes through the change handler, which updates the session
            // and the property section.
            CurrentUserId = newId;
             
            // The new user gets a handle straight away, placed in the Unassigned group like the
            // ones made during synchronisation.
            this.handleController.ClaimUnassignedHandle(new UserHandle("Unassigned", 0, 0, newId));
        }


        [MenuAction("GetUserListMenuItems", typeof(Func<List<MenuItem>>))]
        public List<MenuItem> GetUserMenuItems()
        {
            // The Operator entry is added by hand because user 0 has no server record. Tag carries
            // the user id and Highlight marks the current user.
            List<MenuItem> l = new List<MenuItem>
            {
                new MenuItem("0","0",DefaultUserLegend)
                {
                    Tag = 0,
                    Highlight = this.CurrentUserId == 0
                }
            };

            l.AddRange(from info in Users.GetUsersInformation() select new MenuItem(info.Id.ToString(), info.Id.ToString(), info.Legend) { Tag = info.Id, Highlight = info.Id == this.CurrentUserId});

            // The list is sorted by each item's current page caption, so Operator is ordered among
            // the others rather than pinned first.
            return l.OrderBy(menuItem => menuItem.CurrentCaptionPage.PageCaption.Caption).ToList();
        }       

        #endregion

        #region Info update

        public string GetUserLegend(int id)
        {
            var info = GetUserInfo(id);
            // A missing info item, missing details or an empty legend all give "Operator".
            if (info == null || info.Info == null || string.IsNullOrEmpty(info.Info.Legend))
            {
                return DefaultUserLegend;
            }

            return info.Info.Legend;
        }

        [MenuAction("UserLegendExists", typeof(Func<string, bool>))]
        public bool UserLegendExists(string legend)
        {
            // Blank input and exactly "Operator" count as taken. That check is case-sensitive,
            // while server legends are compared ignoring case under the invariant culture, so
            // "alice" matches "Alice".
            if (string.IsNullOrWhiteSpace(legend) || legend == DefaultUserLegend)
            {
                return true;
            }

            return Users.GetUsersInformation().Any(info => string.Equals(info.Legend, legend, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// This deliberately doesn't check whether the handle exists, as the info can still exist for a user that no longer exsits, and in these situations
        /// we still want to return the user icon.
        /// </summary>
        private int GetUserIconId(int id)
        {
            var info = GetUserInfo(id);
            // A negative icon id is reported as 0, the same as no info.
            if (info == null || info.Info == null || info.Info.IconId < 0)
            {
                return 0;
            }

            return info.Info.IconId;
        }

        /// <summary>
        /// This deliberately doesn't check whether the handle exists, as the info can still exist for a user that no longer exsits, and in these situations
        /// we still want to return the user halo.
        /// </summary>
        private AcwColour GetUserHalo(int id)
        {
            var info = GetUserInfo(id);
            // A missing halo or one with alpha 0 falls back to the default halo colour.
            if (info == null || info.Info == null || info.Info.Halo == null || info.Info.Halo.A == 0)
            {
                return AcwColour.DefaultHaloColour;
            }

            return info.Info.Halo;
        }

        protected override StateInfo CreateInfoItem()
        {
            // The base class stores whatever this returns per id, and GetUserInfo casts it back to
            // UserStateInfo.
            return new UserStateInfo();
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                var userInfo = (UserStateInfo)info;

                // User 0 is filled only when its details are empty, from fixed local values, and
                // is never fetched from the server.
                if (id == 0)
                {
                    if (userInfo.Info == null)
                    {
                        //Add default User
                        userInfo.Info = new AcwUserInformation()
                        {
                            Id = 0,
                            Legend = DefaultUserLegend,
                            PropertySectionId = "Weltezo.Expert.Panel"
                        };
                    }
                }
                else
                {
                    // Every other id is re-read from the server on each update.
                    userInfo.Info = Users.GetUserInformation(id);
                }

                // Listeners are told only on success. Communication or serialisation failures are
                // logged, OnUpdated is skipped, and the previous details are kept.
                userInfo.OnUpdated();
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
            catch (SerializationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        private UserStateInfo GetUserInfo(int id)
        {
            return GetInfoItem(id) as UserStateInfo;
        }
        #endregion

        #region IHandleFunctionProvider

        public StateInfo GetInfo(Handle handle)
        {
            // Only UserHandle is understood, and any other handle type yields null.
            var ch = handle as UserHandle;
            if (ch != null)
            {
                return GetUserInfo(ch.UserId);
            }

            return null;
        }

        /// <summary>
        /// Nothing is tracked per client, so registering and deregistering do nothing.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }

        public string GetDescription(Handle handle, bool shortDescription)
        {
            // The short/long flag is ignored, and the description is always the legend.
            return this.GetLegend(handle);
        }

        public string GetNotes(Handle handle)
        {
            //Data does not support notes at the moment
            return string.Empty;
        }

        /// <summary>
        /// Notes are not stored, so new notes are discarded.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        /// <summary>
        /// Deletes the users behind the handles and releases the handles. The default operator
        /// cannot be deleted.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            // Handles of other types are skipped. Each id-0 handle fires the error event and the
            // loop carries on with the rest.
            foreach (UserHandle userHandle in handles.OfType<UserHandle>())
            {
                if (userHandle.UserId == 0)
                {
                    Provider.BeginFireEvent("Users.DefaultUserEditError");
                }
                else
                {
                    // The server record is deleted before the handle is released, both under the
                    // caller's token.
                    Users.DeleteUser(token, userHandle.UserId);
                    handleController.ReleaseHandle(token, userHandle);
                }
            }
        }

        /// <summary>
        /// Users are never placed in a handle group, so they cannot be copied, moved or linked.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }

        /// <summary>
        /// Copy, Move, Link and MutateHandle all throw, consistent with IsAllowedGroup refusing
        /// every group.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            throw new NotSupportedException();
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotSupportedException();
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotSupportedException();
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Set the legend for a users settings descriptor
        /// </summary>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            var userHandle = handle as UserHandle;
            if (userHandle != null)
            {
                if (userHandle.UserId == 0)
                {
                    //Fire event to the menus so that areas of the UI that can edit the default user (such as Group.edit)
                    //can react by switching to another user or clearing it's self
                    Provider.BeginFireEvent("Users.DefaultUserEditError");
                }
                else
                {
                    Users.SetLegend(token, userHandle.UserId, newLegend);
                    // Queues a refresh of the cached info, so GetLegend returns the new legend
                    // once that refresh finishes.
                    UpdateInfoItemAsync(userHandle.UserId);
                }
            }
        }

        public string GetLegend(Handle handle)
        {
            var userHandle = handle as UserHandle;
            if (userHandle != null)
            {
                if (userHandle.UserId == 0)
                {
                    // User 0 has no server record, so its legend is read from the handle's own
                    // state info rather than through GetUserLegend.
                    return userHandle.Info.Info.Legend;
                }
                else
                {
                    return GetUserLegend(userHandle.UserId);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Set the iconid property for a users settings descriptor
        /// </summary>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            UserHandle userHandle = handle as UserHandle;
            if (userHandle != null)
            {
                if (userHandle.UserId == 0)
                {
                    //Fire event to the menus so that areas of the UI that can edit the default user (such as Group.edit)
                    //can react by switching to another user or clearing it's self
                    Provider.BeginFireEvent("Users.DefaultUserEditError");
                }
                else
                {
                    Users.SetIconId(token, userHandle.UserId, iconId);
                    // Refreshes the cache so GetIconId picks up the new icon.
                    UpdateInfoItemAsync(userHandle.UserId);
                }
            }
        }

        /// <summary>
        /// Get the icondid property of a users settings descriptor
        /// </summary>
        public int GetIconId(Handle handle)
        {
            var userHandle = handle as UserHandle;
            if (userHandle != null)
            {
                if (userHandle.UserId == 0)
                {
                    // Same as GetLegend: user 0's icon id comes from the handle's own state info.
                    return userHandle.Info.Info.IconId;
                }
                else
                {
                    return GetUserIconId(userHandle.UserId);
                }
            }

            return 0;
        }

        /// <summary>
        /// Set the halo for a users settings descriptor
        /// </summary>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            UserHandle userHandle = handle as UserHandle;
            if (userHandle != null)
            {
                if (userHandle.UserId == 0)
                {
                    //Fire event to the menus so that areas of the UI that can edit the default user (such as Group.edit)
                    //can react by switching to another user or clearing it's self
                    Provider.BeginFireEvent("Users.DefaultUserEditError");
                }
                else
                {
                    Users.SetHalo(token, userHandle.UserId, newHalo);
                    // Refreshes the cache so later halo reads see the new colour.
                    UpdateInfoItemAsync(userHandle.UserId);
                }
            }
        }

        /// <summary>
        /// Get the halo for a users settings descriptor
        /// </summary>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            //This deliberately doesn't check whether the handle exists, as the info can still exist for a user that no longer exsits, and in these situations
            //we still want to return the user halo.
            var info = GetInfo(handle) as UserStateInfo;
            if (info != null && info.Info != null)
            {
                AcwColour colorToApply = info.Info.Halo;
                // Unlike GetUserHalo, only a halo whose alpha A equals exactly 1 is returned. Any
                // other alpha, a null halo or missing info gives AcwColour.Empty, and haloView is
                // not used.
                if (colorToApply != null && colorToApply.A == 1)
                {
                    return colorToApply;
                }
                else
                {
                    return AcwColour.Empty;
                }
            }

            return AcwColour.Empty;
        }

        /// <summary>
        /// Can we set user numbers?
        /// </summary>
        public bool CanSetUserNumber
        {
            // User numbers are fixed answers here: none is ever free, the next free one is -1, the
            // setters do nothing, the mappings are null and a lookup by number throws.
            get { return false; }
        }
        /// <summary>
        /// Get the user number
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            UserStateInfo info = GetInfo(handle) as UserStateInfo;
            if (info != null && info.Info != null)
            {
                // The stored number of a loaded user, otherwise AcwUserNumber.Empty, for example
                // for a non-user handle.
                return info.Info.UserNumber;
            }

            return AcwUserNumber.Empty;
        }

        /// <summary>
        /// Determine whether the requested userNumber is free
        /// </summary>
        /// <param name="handle">The handle to ignore when doing the check</param>
        /// <param name="userNumber">The requested users number</param>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        /// <summary>
        /// Gets the next available free user number
        /// </summary>
        /// <param name="handle">The handle to ignore when doing the check</param>
        /// <param name="start">The starting user number</param>
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return new AcwUserNumber(-1);
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Handles

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // The handleType argument is ignored. Handles whose GroupName is "Unassigned" are left
            // out unless the caller asks for them.
            return HandleMap.AllHandles.Where(h => includeUnassignedHandles || h.GroupName!="Unassigned").Cast<Handle>();
        }

        public IEnumerable<UserHandle> GetAllUserHandles()
        {
            List<UserHandle> l = new List<UserHandle>();

            // The default handle is added separately because it is not held in HandleMap. It is
            // null before synchronisation and is removed by the filter below.
            l.Add(defaultUserHandle);

            l.AddRange(GetAllHandles(null,true).Cast<UserHandle>());

            return l.Where(handle => handle != null).OrderBy(handle => handle.Legend);
        }

        public event EventHandler UsersChanged;

        /// <summary>
        /// Relays any map change as UsersChanged, with this controller as the sender.
        /// </summary>
        protected void HandleMap_HandleMapChanged(object sender, EventArgs e)
        {
            if (UsersChanged != null)
            {
                UsersChanged(this, EventArgs.Empty);
            }
        }

        public Handle GetHandleFromId(int id)
        {
            // Locks the map object, as the constructor's note says, so the check-then-claim
            // sequence below cannot interleave with another caller.
            lock (HandleMap)
            {
                UserHandle handle = null;

                if (!HandleMap.TryGetValue(id, out handle))
                {
                    // A handle is created and claimed on demand only for ids the server confirms.
                    // Unknown ids return null.
                    if (Users.DoesUserExist(id))
                    {
                        handle = new UserHandle("Unassigned", 0, 0, id);
                        handleController.ClaimUnassignedHandle(handle);
                    }
                }

                return handle;
            }
        }

        #endregion

        #region SynchronisationWithTitan

        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // Does nothing while disconnected, because Users is null then, and leaves
            // defaultUserHandle as it was.
            if (Users != null)
            {
                foreach (AcwUserInformation info in Users.GetUsersInformation())
                {
                    // Only users without a mapped handle get a new one. Every user's info is
                    // refreshed whether its handle is new or not.
                    if (!HandleMap.ContainsKey(info.Id))
                    {
                        var handle = new UserHandle("Unassigned", 0, 0, info.Id);
                        handleController.ClaimUnassignedHandle(handle);
                    }

                    UpdateInfoItemAsync(info.Id);
                }

                // The default handle is rebuilt on each sync for id 0. It is never claimed, so it
                // is given the handle controller directly.
                this.defaultUserHandle = new UserHandle("Unassigned", 0, 0, 0);
                this.defaultUserHandle.Controller = handleController;
            }
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            // Handles are never assigned from Titan ids in bulk, so the result is always empty.
            return Enumerable.Empty<Handle>();
        }

        #endregion

        #region ServiceReference clients (generic)

        public ITitanSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                // Handlers move from the old session to the new one, so only the current session
                // can swap usersClient.
                if (session != null)
                {
                    this.session.Connected -= OnSessionConnected;
                    this.session.Disconnected -= OnSessionDisconnected;
                }

                this.session = value;

                if (session != null)
                {
                    this.session.Connected += OnSessionConnected;
                    this.session.Disconnected += OnSessionDisconnected;
                }

                // The same session is handed to every child controller that is an
                // ITitanController.
                foreach (var item in this.childControllers)
                {
                    if (item is ITitanController)
                    {
                        ((ITitanController)item).Session = value;
                    }
                }
            }
        }

        private ITitanSession session;

        /// <summary>
        /// Null until the session raises Connected. Setting Session alone does not fetch a client,
        /// even if that session is already connected.
        /// </summary>
        public virtual IUsers Users
        {
            get { return this.usersClient != null ? this.usersClient.Client : null; }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // A fresh client is fetched on each connection, and the disconnect handler drops it.
            this.usersClient = this.Session.GetClient<IUsers>();
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.usersClient = null;
        }

        private TitanClientAdaptor<IUsers, INullInterface> usersClient;

        #endregion

        #region Save / Delete

        public override string XmlNodeName
        {
            get
            {
                return "userController";
            }
        }

        public override void Load(System.Xml.XmlNode node, out bool titanUpdated)
        {
            // Loading never reports a Titan update.
            titanUpdated = false;
            System.Xml.XmlNode userIdNode = node.SelectSingleNode("@currentUserId");
            // A missing attribute keeps the current user. A non-numeric value makes int.Parse
            // throw. A value such as "3" is assigned like SetUser but without its existence check.
            if (userIdNode != null)
            {
                this.CurrentUserId = int.Parse(userIdNode.Value);
            }
        }

        public override void Save(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(this.XmlNodeName);
            // The name is written as well, but Load reads back only the id and the name is
            // recomputed from it.
            writer.WriteAttributeString("currentUserId", this.CurrentUserId.ToString());
            writer.WriteAttributeString("currentUserName", this.CurrentUserName.ToString());
            writer.WriteEndElement();
        }

        public override void Reset()
        {
            base.Reset();
            HandleMap.Clear();
            // Owner credentials send the change handler down its owner branch: the session is not
            // touched, and because the id is 0 the property section is reset and
            // CurrentUserChanged is raised.
            currentUserIdProperty.SetValue(0, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
            currentUserNameProperty.SetValue(DefaultUserLegend, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
        }

        public override void Dispose(bool disposing)
        {
            // Going through the HandleMap setter unhooks and disposes the map before the base
            // class disposes.
            this.HandleMap = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
