/*
 * Client-side proxies and event-argument types for remote services. Two client classes pass each
 * call unchanged to the WCF channel held by their base class. Arguments, results, faults and ref
 * values therefore all come from the service, and this code adds no checks, caching or retries.
 * GenericEntityStoreClient is also the callback target of a duplex session: the service calls its
 * IGenericEntityNotifications methods, and each call becomes a .NET event raised on the client.
 * The other classes are mutable EventArgs carriers whose properties only read and write a backing
 * field.
 */
namespace Weltezo.Acw.Titan.Clients
{
	using System.ServiceModel;
	
	
	/// <summary>
	/// Typed proxy for IGenericEntityStore over a duplex session, where each item is addressed by a
	/// type string plus an integer id. CallbackBehavior sets ConcurrencyMode.Multiple and
	/// UseSynchronizationContext=false, so incoming notifications run on WCF worker threads,
	/// possibly several at once, and never on a UI thread. Event handlers must therefore marshal
	/// any UI work themselves and cope with overlapping calls. DebuggerStepThrough makes the
	/// debugger step over these members.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
	public class GenericEntityStoreClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.Entities.IGenericEntityStore>, Weltezo.Acw.Titan.Entities.IGenericEntityStore, Weltezo.Acw.Titan.Clients.IGenericEntityNotificationsEvents, Weltezo.Acw.Titan.Entities.IGenericEntityNotifications {
		
		/// <summary>
		/// Stores the binding and address on the base-class properties. No channel is opened here.
		/// </summary>
		public GenericEntityStoreClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
			this.ChannelBinding = binding;
			this.Endpoint = endpoint;
		}
		
		/// <summary>
		/// Sets neither ChannelBinding nor Endpoint, so their values come from the base class or
		/// from a later assignment.
		/// </summary>
		public GenericEntityStoreClient() {
		}
		
		/// <summary>
		/// Mutating calls take an AcwTransactionToken and pass it through untouched. The returned
		/// int is the id the service sends back.
		/// </summary>
		public virtual int CreateEntity(Weltezo.Acw.AcwTransactionToken token, string type) {
			return base.Channel.CreateEntity(token, type);
		}
		
		/// <summary>
		/// allocateUserNumber is only forwarded. Whether a user number is actually assigned is
		/// decided by the service.
		/// </summary>
		public virtual int AddEntity(Weltezo.Acw.AcwTransactionToken token, string type, Weltezo.Acw.Titan.Entities.AcwGenericEntity entityInformation, bool allocateUserNumber) {
			return base.Channel.AddEntity(token, type, entityInformation, allocateUserNumber);
		}
		
		public virtual int CopyEntity(Weltezo.Acw.AcwTransactionToken token, string type, int sourceId) {
			return base.Channel.CopyEntity(token, type, sourceId);
		}
		
		/// <summary>
		/// Unlike the mutating calls, this lookup and the other queries that follow take no
		/// transaction token.
		/// </summary>
		public virtual bool DoesItemExist(string type, int id) {
			return base.Channel.DoesItemExist(type, id);
		}
		
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.Entities.AcwGenericEntity> GetItemsInformation(string type) {
			return base.Channel.GetItemsInformation(type);
		}
		
		public virtual Weltezo.Acw.Titan.Entities.AcwGenericEntity GetItemInformation(string type, int titanId) {
			return base.Channel.GetItemInformation(type, titanId);
		}
		
		public virtual int GetTitanIdFromUserNumber(string type, Weltezo.Acw.Titan.AcwUserNumber userNumber) {
			return base.Channel.GetTitanIdFromUserNumber(type, userNumber);
		}
		
		public virtual Weltezo.Acw.Titan.AcwUserNumber GetUserNumber(string type, int titanId) {
			return base.Channel.GetUserNumber(type, titanId);
		}
		
		public virtual void SetUserNumber(Weltezo.Acw.AcwTransactionToken token, string type, int titanId, Weltezo.Acw.Titan.AcwUserNumber userNumber) {
			base.Channel.SetUserNumber(token, type, titanId, userNumber);
		}
		
		/// <summary>
		/// The dictionary maps titan id to the user number to set. All entries go to the service in
		/// one call under one token.
		/// </summary>
		public virtual void SetUserNumbers(Weltezo.Acw.AcwTransactionToken token, string type, System.Collections.Generic.Dictionary<int, Weltezo.Acw.Titan.AcwUserNumber> idToUserNumber) {
			base.Channel.SetUserNumbers(token, type, idToUserNumber);
		}
		
		/// <summary>
		/// start is a ref parameter. WCF sends its value to the service and copies the value the
		/// service returns back into the caller's variable, so after the call it may differ from
		/// what was passed in. idsToIgnore and first are forwarded unchanged.
		/// </summary>
		public virtual System.Collections.Generic.Dictionary<int, Weltezo.Acw.Titan.AcwUserNumber> GetSequentialUserNumberMapping(string type, System.Collections.Generic.IEnumerable<int> entityIds, System.Collections.Generic.HashSet<int> idsToIgnore, ref Weltezo.Acw.Titan.AcwUserNumber start, bool first) {
			return base.Channel.GetSequentialUserNumberMapping(type, entityIds, idsToIgnore, ref start, first);
		}
		
		public virtual bool DoesUserNumberExist(string type, Weltezo.Acw.Titan.AcwUserNumber userNumber) {
			return base.Channel.DoesUserNumberExist(type, userNumber);
		}
		
		/// <summary>
		/// Takes no token and no item id, so it can only report a number. AssignNextFreeUserNumber
		/// below is the variant that carries both.
		/// </summary>
		public virtual Weltezo.Acw.Titan.AcwUserNumber GetNextFreeUserNumber(string type, Weltezo.Acw.Titan.AcwUserNumber start, bool searchup) {
			return base.Channel.GetNextFreeUserNumber(type, start, searchup);
		}
		
		public virtual Weltezo.Acw.Titan.AcwUserNumber AssignNextFreeUserNumber(Weltezo.Acw.AcwTransactionToken token, string type, int titanId, Weltezo.Acw.Titan.AcwUserNumber start, bool searchup) {
			return base.Channel.AssignNextFreeUserNumber(token, type, titanId, start, searchup);
		}
		
		/// <summary>
		/// value is typed object, so whatever is passed must be a type the channel's serializer can
		/// handle, or the call fails.
		/// </summary>
		public virtual void SetProperty(Weltezo.Acw.AcwTransactionToken token, string type, int titanId, string propertyId, object value) {
			base.Channel.SetProperty(token, type, titanId, propertyId, value);
		}
		
		public virtual void SetLegend(Weltezo.Acw.AcwTransactionToken token, string type, int titanId, string value) {
			base.Channel.SetLegend(token, type, titanId, value);
		}
		
		public virtual void SetIconId(Weltezo.Acw.AcwTransactionToken token, string type, int titanId, int iconId) {
			base.Channel.SetIconId(token, type, titanId, iconId);
		}
		
		public virtual void SetHalo(Weltezo.Acw.AcwTransactionToken token, string type, int titanId, Weltezo.Acw.AcwColour halo) {
			base.Channel.SetHalo(token, type, titanId, halo);
		}
		
		public virtual void DeleteEntity(Weltezo.Acw.AcwTransactionToken token, string type, int titanId) {
			base.Channel.DeleteEntity(token, type, titanId);
		}
		
		/// <summary>
		/// Registers a type string and client id with the service. Callbacks from the service enter
		/// through the IGenericEntityNotifications methods below. UnSubscribeFromEvents takes the
		/// same pair.
		/// </summary>
		public virtual void SubscribeToEvents(string type, Weltezo.Acw.Titan.AcwClientId clientId) {
			base.Channel.SubscribeToEvents(type, clientId);
		}
		
		public virtual void UnSubscribeFromEvents(string type, Weltezo.Acw.Titan.AcwClientId clientId) {
			base.Channel.UnSubscribeFromEvents(type, clientId);
		}
		
		/// <summary>
		/// Raised from the callback methods below on WCF threads. An exception thrown by a handler
		/// never travels back to the service, because the callback catches it.
		/// </summary>
		public event System.EventHandler<ItemCreatedEventArgs> ItemCreated;
		public event System.EventHandler<ItemDeletedEventArgs> ItemDeleted;
		public event System.EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;
		
		/// <summary>
		/// Explicit implementation, so it is reachable only through the interface, which is how the
		/// duplex channel invokes it. It builds a fresh ItemCreatedEventArgs for each call and
		/// raises ItemCreated only when there is a subscriber. Any exception from building the args
		/// or from a handler is caught and handed to RaiseUnhandledException instead of flowing
		/// back over the callback.
		/// </summary>
		void Weltezo.Acw.Titan.Entities.IGenericEntityNotifications.OnItemCreated(string type, int itemId) {
			try {
				if ((this.ItemCreated != null)) {
					ItemCreatedEventArgs evt = new ItemCreatedEventArgs();
					evt.Type = type;
					evt.ItemId = itemId;
					this.ItemCreated(this, evt);
				}
			} catch (System.Exception exception) {
				// The exception is passed on here rather than rethrown. What
				// RaiseUnhandledException then does with it is defined by the base class.
				this.RaiseUnhandledException(exception);
			}
		}
		
		/// <summary>
		/// Follows the same sequence as OnItemCreated: build new args, raise the event only if it
		/// is subscribed, and pass any exception to RaiseUnhandledException.
		/// </summary>
		void Weltezo.Acw.Titan.Entities.IGenericEntityNotifications.OnItemDeleted(string type, int itemId) {
			try {
				if ((this.ItemDeleted != null)) {
					ItemDeletedEventArgs evt = new ItemDeletedEventArgs();
					evt.Type = type;
					evt.ItemId = itemId;
					this.ItemDeleted(this, evt);
				}
			} catch (System.Exception exception) {
				this.RaiseUnhandledException(exception);
			}
		}
		
		/// <summary>
		/// Copies all four callback arguments onto the args unchanged. NewValue stays typed object,
		/// so handlers must cast it to the type they expect.
		/// </summary>
		void Weltezo.Acw.Titan.Entities.IGenericEntityNotifications.OnItemPropertyChanged(string type, int itemId, string propertyId, object newValue) {
			try {
				if ((this.ItemPropertyChanged != null)) {
					ItemPropertyChangedEventArgs evt = new ItemPropertyChangedEventArgs();
					evt.Type = type;
					evt.ItemId = itemId;
					evt.PropertyId = propertyId;
					evt.NewValue = newValue;
					this.ItemPropertyChanged(this, evt);
				}
			} catch (System.Exception exception) {
				this.RaiseUnhandledException(exception);
			}
		}
	}
	
	/// <summary>
	/// Proxy for IGroups over a non-duplex session base, where each group is addressed by integer
	/// id. It also implements IAcwServiceKeepAlive through Ping. It carries the same
	/// CallbackBehavior and DebuggerStepThrough settings as GenericEntityStoreClient.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
	public class GroupsClient : Weltezo.Acw.AcwSessionClientBase<IGroups>, IGroups, Weltezo.Acw.IAcwServiceKeepAlive {
		
		/// <summary>
		/// Stores the binding and address on the base-class properties. The parameterless
		/// constructor below sets neither.
		/// </summary>
		public GroupsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
			this.ChannelBinding = binding;
			this.Endpoint = endpoint;
		}
		
		public GroupsClient() {
		}
		
		/// <summary>
		/// Each read of this property is a separate service call that returns a newly deserialized
		/// list. Read it once into a local rather than inside a loop.
		/// </summary>
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.GroupInformation> Groups {
			get {
				return base.Channel.Groups;
			}
		}
		
		public virtual Weltezo.Acw.Titan.GroupInformation GetGroup(int groupId) {
			return base.Channel.GetGroup(groupId);
		}
		
		/// <summary>
		/// StoreGroup takes fixture locations, whereas StoreAutoGroup below takes fixture ids. Both
		/// return the int the service sends back.
		/// </summary>
		public virtual int StoreGroup(Weltezo.Acw.AcwTransactionToken token, string name, System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> fixtures) {
			return base.Channel.StoreGroup(token, name, fixtures);
		}
		
		public virtual int StoreAutoGroup(Weltezo.Acw.AcwTransactionToken token, string name, System.Collections.Generic.List<int> fixtureIds) {
			return base.Channel.StoreAutoGroup(token, name, fixtureIds);
		}
		
		public virtual int CopyGroup(Weltezo.Acw.AcwTransactionToken token, int sourceGroupId) {
			return base.Channel.CopyGroup(token, sourceGroupId);
		}
		
		/// <summary>
		/// The bool result comes straight from the service; this proxy does not interpret it.
		/// </summary>
		public virtual bool DeleteGroup(Weltezo.Acw.AcwTransactionToken token, int groupId) {
			return base.Channel.DeleteGroup(token, groupId);
		}
		
		public virtual void RenameGroup(Weltezo.Acw.AcwTransactionToken token, int groupId, string newName) {
			base.Channel.RenameGroup(token, groupId, newName);
		}
		
		/// <summary>
		/// Takes a client id and programmer pair instead of a token, and returns the SetLevelReturn
		/// list produced by the service. zeroedSinceClear is passed by value, so any change the
		/// service makes to it is not copied back, unlike the ref start of
		/// GetSequentialUserNumberMapping.
		/// </summary>
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.SetLevelReturn> UpdateGroupMaster(Weltezo.Acw.Titan.AcwClientId clientId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, int groupId, Weltezo.Menus.Maths.LevelAdjust level, bool presetOnly, System.Collections.Generic.List<bool> zeroedSinceClear, bool bBlind, Weltezo.Acw.Titan.AcwOutputStream stream) {
			return base.Channel.UpdateGroupMaster(clientId, programmerIds, groupId, level, presetOnly, zeroedSinceClear, bBlind, stream);
		}
		
		/// <summary>
		/// accuracy is forwarded as given; the comparison itself happens in the service.
		/// </summary>
		public virtual bool IsGroupLevelMatched(int groupId, Weltezo.Menus.Maths.LevelAdjust level, float accuracy, Weltezo.Acw.Titan.AcwOutputStream stream) {
			return base.Channel.IsGroupLevelMatched(groupId, level, accuracy, stream);
		}
		
		public virtual void SetGroupMasterType(Weltezo.Acw.AcwTransactionToken token, int groupId, Weltezo.Acw.Titan.AcwGroupMasterType groupMasterType) {
			base.Channel.SetGroupMasterType(token, groupId, groupMasterType);
		}
		
		public virtual void SetGroupMasterScale(Weltezo.Acw.AcwTransactionToken token, int groupid, float scale) {
			base.Channel.SetGroupMasterScale(token, groupid, scale);
		}
		
		public virtual void RemoveGroupMaster(Weltezo.Acw.AcwTransactionToken token, int groupId) {
			base.Channel.RemoveGroupMaster(token, groupId);
		}
		
		public virtual Weltezo.Acw.Titan.GroupMasterInfo GetGroupMasterInfo(int groupId) {
			return base.Channel.GetGroupMasterInfo(groupId);
		}
		
		/// <summary>
		/// ResetGroupMasters takes no group id, while ResetGroupMaster below takes one. The last
		/// flag is named blindActive here and blindOnly there, and both are passed straight
		/// through.
		/// </summary>
		public virtual void ResetGroupMasters(Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.Titan.AcwOutputStream stream, bool presetOnly, bool blindActive) {
			base.Channel.ResetGroupMasters(token, programmerIds, stream, presetOnly, blindActive);
		}
		
		public virtual void ResetGroupMaster(Weltezo.Acw.AcwTransactionToken token, int groupId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.Titan.AcwOutputStream stream, bool presetOnly, bool blindOnly) {
			base.Channel.ResetGroupMaster(token, groupId, programmerIds, stream, presetOnly, blindOnly);
		}
		
		public virtual void SetGroupIcon(Weltezo.Acw.AcwTransactionToken token, int groupId, int iconId) {
			base.Channel.SetGroupIcon(token, groupId, iconId);
		}
		
		public virtual void SetGroupHalo(Weltezo.Acw.AcwTransactionToken token, int groupId, Weltezo.Acw.AcwColour halo) {
			base.Channel.SetGroupHalo(token, groupId, halo);
		}
		
		public virtual void AddFixturesToGroup(Weltezo.Acw.AcwTransactionToken token, int groupId, System.Collections.Generic.List<int> fixtureIds) {
			base.Channel.AddFixturesToGroup(token, groupId, fixtureIds);
		}
		
		public virtual void RemoveFixturesFromGroup(Weltezo.Acw.AcwTransactionToken token, int groupId, System.Collections.Generic.List<int> fixtureIds) {
			base.Channel.RemoveFixturesFromGroup(token, groupId, fixtureIds);
		}
		
		/// <summary>
		/// Unlike the members around it, this method is not virtual, so a subclass cannot override
		/// it. Both sequences travel in one call. If either is a lazy query, it is enumerated when
		/// WCF serializes the request.
		/// </summary>
		public void UpdateFixturesInGroup(Weltezo.Acw.AcwTransactionToken token, int groupId, System.Collections.Generic.IEnumerable<int> fixturesToAdd, System.Collections.Generic.IEnumerable<int> fixturesToRemove) {
			base.Channel.UpdateFixturesInGroup(token, groupId, fixturesToAdd, fixturesToRemove);
		}
		
		public virtual void RemoveFixturesFromAllGroups(Weltezo.Acw.AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> fixtureIds) {
			base.Channel.RemoveFixturesFromAllGroups(token, fixtureIds);
		}
		
		public virtual void SetGroupUserNumber(Weltezo.Acw.AcwTransactionToken token, int groupId, Weltezo.Acw.Titan.AcwUserNumber userNumber) {
			base.Channel.SetGroupUserNumber(token, groupId, userNumber);
		}
		
		public virtual void SetGroupUserNumbers(Weltezo.Acw.AcwTransactionToken token, System.Collections.Generic.Dictionary<int, Weltezo.Acw.Titan.AcwUserNumber> idToUserNumber) {
			base.Channel.SetGroupUserNumbers(token, idToUserNumber);
		}
		
		/// <summary>
		/// Same ref behaviour as the entity-store version: start is overwritten with the value the
		/// service sends back.
		/// </summary>
		public virtual System.Collections.Generic.Dictionary<int, Weltezo.Acw.Titan.AcwUserNumber> GetSequentialUserNumberMapping(System.Collections.Generic.IEnumerable<int> ids, System.Collections.Generic.HashSet<int> idsToIgnore, ref Weltezo.Acw.Titan.AcwUserNumber start, bool first) {
			return base.Channel.GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
		}
		
		public virtual Weltezo.Acw.Titan.AcwUserNumber GetNextFreeGroupUserNumber(Weltezo.Acw.Titan.AcwUserNumber start, bool searchup) {
			return base.Channel.GetNextFreeGroupUserNumber(start, searchup);
		}
		
		public virtual Weltezo.Acw.Titan.GroupInformation GetGroupFromUserNumber(Weltezo.Acw.Titan.AcwUserNumber userNumber) {
			return base.Channel.GetGroupFromUserNumber(userNumber);
		}
		
		public virtual bool DoesUserNumberExist(Weltezo.Acw.Titan.AcwUserNumber userNumber) {
			return base.Channel.DoesUserNumberExist(userNumber);
		}
		
		public virtual bool DoesGroupExist(int groupId) {
			return base.Channel.DoesGroupExist(groupId);
		}
		
		public virtual void SetGroupFixtureOrder(Weltezo.Acw.AcwTransactionToken token, int groupId, System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> locations) {
			base.Channel.SetGroupFixtureOrder(token, groupId, locations);
		}
		
		public virtual void SetWidth(Weltezo.Acw.AcwTransactionToken token, int groupId, int width) {
			base.Channel.SetWidth(token, groupId, width);
		}
		
		public virtual void SetHeight(Weltezo.Acw.AcwTransactionToken token, int groupId, int height) {
			base.Channel.SetHeight(token, groupId, height);
		}
		
		public virtual void ResizeGroupToFixtures(Weltezo.Acw.AcwTransactionToken token, int groupId, bool shrinkToFixtures, bool alignFixturesToOrigin) {
			base.Channel.ResizeGroupToFixtures(token, groupId, shrinkToFixtures, alignFixturesToOrigin);
		}
		
		public virtual void GenerateMissingTypeGroups(Weltezo.Acw.AcwTransactionToken token) {
			base.Channel.GenerateMissingTypeGroups(token);
		}
		
		public virtual void MigrateGroupToTypeGroup(Weltezo.Acw.AcwTransactionToken token, int groupId) {
			base.Channel.MigrateGroupToTypeGroup(token, groupId);
		}
		
		public virtual int GetTypeGroup(Weltezo.Acw.AcwTransactionToken token, int fixtureTypeId, bool isCell, bool createIfRequired) {
			return base.Channel.GetTypeGroup(token, fixtureTypeId, isCell, createIfRequired);
		}
		
		/// <summary>
		/// Declared as IEnumerable, but the value is what the deserializer produced. Enumerating it
		/// makes no further service calls.
		/// </summary>
		public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.GroupInformation> FindGroupsContainingFixture(int fixtureId) {
			return base.Channel.FindGroupsContainingFixture(fixtureId);
		}
		
		/// <summary>
		/// Flash, FlashTimed and Swop carry a client id but no token. FlashFader and
		/// FlashFaderTimed below add a token, a programmer pair and an output stream.
		/// </summary>
		public virtual void Flash(int groupId, bool enable, Weltezo.Acw.Titan.AcwClientId clientId) {
			base.Channel.Flash(groupId, enable, clientId);
		}
		
		public virtual void FlashTimed(int groupId, bool enable, Weltezo.Acw.Titan.AcwClientId clientId) {
			base.Channel.FlashTimed(groupId, enable, clientId);
		}
		
		public virtual void Swop(int groupId, bool enable, Weltezo.Acw.Titan.AcwClientId clientId) {
			base.Channel.Swop(groupId, enable, clientId);
		}
		
		public virtual void FlashFader(Weltezo.Acw.AcwTransactionToken token, int groupId, bool enable, Weltezo.Acw.Titan.AcwClientId clientId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.Titan.AcwOutputStream stream) {
			base.Channel.FlashFader(token, groupId, enable, clientId, programmerIds, stream);
		}
		
		public virtual void FlashFaderTimed(Weltezo.Acw.AcwTransactionToken token, int groupId, bool enable, Weltezo.Acw.Titan.AcwClientId clientId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.Titan.AcwOutputStream stream) {
			base.Channel.FlashFaderTimed(token, groupId, enable, clientId, programmerIds, stream);
		}
		
		public virtual void SetFadeIn(Weltezo.Acw.AcwTransactionToken token, int groupId, Weltezo.Acw.Titan.AcwTimeSpan time) {
			base.Channel.SetFadeIn(token, groupId, time);
		}
		
		public virtual void SetFadeOut(Weltezo.Acw.AcwTransactionToken token, int groupId, Weltezo.Acw.Titan.AcwTimeSpan time) {
			base.Channel.SetFadeOut(token, groupId, time);
		}
		
		public virtual bool IsGroupInUseByShapes(int groupId) {
			return base.Channel.IsGroupInUseByShapes(groupId);
		}
		
		/// <summary>
		/// Casts the channel to IAcwServiceKeepAlive. The channel object must implement that
		/// interface as well as IGroups, otherwise the cast throws InvalidCastException.
		/// </summary>
		public virtual bool Ping() {
			return ((Weltezo.Acw.IAcwServiceKeepAlive)(base.Channel)).Ping();
		}
	}
	
	/// <summary>
	/// Carries one claimed handle plus its show section and client id. Each property only reads or
	/// writes its backing field with no validation, so any value, including null, is accepted.
	/// </summary>
	public class HandleClaimedEventArgs : System.EventArgs {
		
		private Weltezo.Acw.Titan.Handles.AcwHandle handle;

		private string showSection;

		private Weltezo.Acw.Titan.AcwClientId clientId;
		
		public virtual Weltezo.Acw.Titan.Handles.AcwHandle Handle {
			get {
				return this.handle;
			}
			set {
				this.handle = value;
			}
		}

		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}

		public virtual Weltezo.Acw.Titan.AcwClientId ClientId {
			get {
				return this.clientId;
			}
			set {
				this.clientId = value;
			}
		}
	}
	
	/// <summary>
	/// Handles keeps the IEnumerable it was given rather than a copy. A lazy sequence is therefore
	/// enumerated again each time a reader walks it.
	/// </summary>
	public class HandlesReleasedEventArgs : System.EventArgs {
		
		private System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Handles.AcwHandle> handles;

		private string showSection;

		private Weltezo.Acw.Titan.AcwClientId clientId;

		/// <summary>
		/// Flag carried alongside the released handles. It is false unless a sender sets it.
		/// </summary>
		private bool deleted;
		
		public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Handles.AcwHandle> Handles {
			get {
				return this.handles;
			}
			set {
				this.handles = value;
			}
		}

		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}

		public virtual Weltezo.Acw.Titan.AcwClientId ClientId {
			get {
				return this.clientId;
			}
			set {
				this.clientId = value;
			}
		}

		public virtual bool Deleted {
			get {
				return this.deleted;
			}
			set {
				this.deleted = value;
			}
		}
	}
	
	/// <summary>
	/// Source and Destination are both handle locations. IsSwap is false unless a sender sets it.
	/// </summary>
	public class HandlesMovedEventArgs : System.EventArgs {
		
		private Weltezo.Acw.Titan.Handles.AcwHandleLocation source;

		private Weltezo.Acw.Titan.Handles.AcwHandleLocation destination;

		private bool isSwap;

		private string showSection;

		private Weltezo.Acw.Titan.AcwClientId clientId;
		
		public virtual Weltezo.Acw.Titan.Handles.AcwHandleLocation Source {
			get {
				return this.source;
			}
			set {
				this.source = value;
			}
		}

		public virtual Weltezo.Acw.Titan.Handles.AcwHandleLocation Destination {
			get {
				return this.destination;
			}
			set {
				this.destination = value;
			}
		}

		public virtual bool IsSwap {
			get {
				return this.isSwap;
			}
			set {
				this.isSwap = value;
			}
		}

		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}

		public virtual Weltezo.Acw.Titan.AcwClientId ClientId {
			get {
				return this.clientId;
			}
			set {
				this.clientId = value;
			}
		}
	}
	
	/// <summary>
	/// Until set, Group is null, Index is 0 and Shared is false.
	/// </summary>
	public class PageIndexChangedEventArgs : System.EventArgs {
		
		private string group;

		private int index;

		private string showSection;

		private Weltezo.Acw.Titan.AcwClientId clientId;

		private bool shared;
		
		public virtual string Group {
			get {
				return this.group;
			}
			set {
				this.group = value;
			}
		}

		public virtual int Index {
			get {
				return this.index;
			}
			set {
				this.index = value;
			}
		}

		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}

		public virtual Weltezo.Acw.Titan.AcwClientId ClientId {
			get {
				return this.clientId;
			}
			set {
				this.clientId = value;
			}
		}

		public virtual bool Shared {
			get {
				return this.shared;
			}
			set {
				this.shared = value;
			}
		}
	}
	
	/// <summary>
	/// Has the same Group, Index, ShowSection and ClientId as PageIndexChangedEventArgs, plus
	/// Legend, and no Shared flag.
	/// </summary>
	public class PageLegendChangedEventArgs : System.EventArgs {
		
		private string group;

		private int index;

		private string legend;

		private string showSection;

		private Weltezo.Acw.Titan.AcwClientId clientId;
		
		public virtual string Group {
			get {
				return this.group;
			}
			set {
				this.group = value;
			}
		}

		public virtual int Index {
			get {
				return this.index;
			}
			set {
				this.index = value;
			}
		}

		public virtual string Legend {
			get {
				return this.legend;
			}
			set {
				this.legend = value;
			}
		}

		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}

		public virtual Weltezo.Acw.Titan.AcwClientId ClientId {
			get {
				return this.clientId;
			}
			set {
				this.clientId = value;
			}
		}
	}
	
	/// <summary>
	/// Unlike ItemPropertyChangedEventArgs, NewValue here is a string, so a non-text value must be
	/// converted to text before it is stored.
	/// </summary>
	public class PropertyChangedEventArgs : System.EventArgs {
		
		private Weltezo.Acw.Titan.Handles.AcwHandleLocation location;

		private string propertyId;

		private string newValue;

		private string showSection;

		private Weltezo.Acw.Titan.AcwClientId clientId;
		
		public virtual Weltezo.Acw.Titan.Handles.AcwHandleLocation Location {
			get {
				return this.location;
			}
			set {
				this.location = value;
			}
		}

		public virtual string PropertyId {
			get {
				return this.propertyId;
			}
			set {
				this.propertyId = value;
			}
		}

		public virtual string NewValue {
			get {
				return this.newValue;
			}
			set {
				this.newValue = value;
			}
		}

		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}

		public virtual Weltezo.Acw.Titan.AcwClientId ClientId {
			get {
				return this.clientId;
			}
			set {
				this.clientId = value;
			}
		}
	}
	
	/// <summary>
	/// Holds only a property id, a value and a show section, with no location or client id.
	/// </summary>
	public class HandleWorldPropertyChangedEventArgs : System.EventArgs {
		
		private string propertyId;

		private string newValue;

		private string showSection;
		
		public virtual string PropertyId {
			get {
				return this.propertyId;
			}
			set {
				this.propertyId = value;
			}
		}

		public virtual string NewValue {
			get {
				return this.newValue;
			}
			set {
				this.newValue = value;
			}
		}

		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}
	}
	
	/// <summary>
	/// Carries only the show section.
	/// </summary>
	public class HandleWorldDeletedEventArgs : System.EventArgs {
		
		private string showSection;
		
		public virtual string ShowSection {
			get {
				return this.showSection;
			}
			set {
				this.showSection = value;
			}
		}
	}
}
