/*
 * Models one handle: a slot identified by group, page and index with a width-by-height footprint,
 * plus per-client selection flags and a few properties that round-trip through XML and through
 * SetProperty and GetAllProperties. Most content, such as legend, notes, icon, user number, lock
 * state and fader modes, is not stored here but read from and written to the attached
 * HandleController, and reads fall back to empty or default values when there is none. Location
 * and dimensions can only change while the handle is unclaimed, so loading, copying and relocating
 * must happen before a claim. Selection-related changes fire SelectedChanged on a thread-pool
 * thread, while the content, stream, move and property events fire synchronously. Static helpers
 * build the dotted handle path for a type and create handles of a given type by reflection, and
 * HandlePropertyChangedEventArgs carries a changed property's new string value and its author.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

using System.Diagnostics;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles
{
	public class Handle
	{
		/// <summary>
		/// Raised with null event args whenever SetProfileId changes the profile ID, after the
		/// cached fader mode map has been cleared.
		/// </summary>
		public event EventHandler KeyProfileChanged;

		/// <summary>
		/// BuildHandlePath is virtual, so the most derived override supplies the path even though
		/// the derived constructor body has not run yet; every other constructor chains here, so
		/// each handle starts with a path and the default dimensions.
		/// </summary>
		public Handle()
        {
            HandlePath = BuildHandlePath();
            Dimensions = defaultDimension;
        }

        /// <summary>
        /// The location setters check Claimed, which starts false on a fresh instance, so these
        /// assignments succeed.
        /// </summary>
        public Handle(string group, int page, int index)
            : this()
		{
			Group = group;
			Index = index;
			Page = page;
            Dimensions = defaultDimension;
		}

        public Handle(string group, int page, int index, AcwHandleDimensions dimension)
            : this(group, page, index)
        {
            Dimensions = dimension;
        }


        public Handle(AcwHandleLocation location, AcwHandleDimensions dimension)
            : this(location.Group, location.Page, location.Index)
        {
            Dimensions = dimension;
        }

        public Handle(HandleGroup group, int index)
            : this(group.Name, group.Page, index)
		{
		}

		/// <summary>
		/// The controller is stored before Load because LoadAttributes may set the lock state, and
		/// SetLockState throws without a controller; any missing required attribute makes Load
		/// throw out of this constructor.
		/// </summary>
		public Handle(HandleController controller, XmlNode node)
            : this()
		{
			handleController = controller;
			Load(node);
		}


        public Handle(AcwHandle sourceHandle, HandleController controller)
            : this(sourceHandle.HandleLocation, sourceHandle.Dimensions)
        {
            handleController = controller;

            //Copy extra properties
            foreach (var property in sourceHandle.Properties)
            {
                // Each property goes through SetProperty; an ArgumentException, which SetProperty
                // throws for an unknown id, is logged and only that property is skipped, so the
                // rest are still copied.
                try
                {
                    SetProperty(property.Key, property.Value, MenuPropertyAuthorTypes.General);
                }
                catch (ArgumentException ex)
                {
                    //We encountered an unknown property - just log it as we always want titans to be compatible
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        public Handle(AcwHandle sourceHandle)
            : this(sourceHandle, null)
        { }

        /// <summary>
        /// Copy constructor. Try to create an almost identical handle, minus any handle
        /// controller references.
        /// </summary>
        public Handle(Handle src)
            : this(src, null)
        { }

        /// <summary>
        /// Copy constructor. Try to create an almost identical handle, with the handle 
        /// control properly enabled.
        /// </summary>
        public Handle(Handle src, HandleController controller)
            : this()
        {
            // Controller is set first and then set again from src.Controller ?? controller, so the
            // source's controller wins when it has one; CopyProperties at the end throws if both
            // are null.
            this.Controller = controller;

            // Dimension props
            GroupName = src.GroupName;
            Group = src.Group;
            Index = src.Index;
            Page = src.Page;
            Dimensions = src.Dimensions;

            // Core props
            Controller = src.Controller ?? controller;
            // Fields are written directly rather than through the setters, so no
            // StreamStateChanged or SelectedChanged events fire while copying. Claimed, the
            // per-client selection dictionaries and EntityId are not carried over: the copy is
            // unclaimed, which lets LoadHandle relocate it, and it gets its own Guid.
            streamStateChange = src.StreamStateChange;
            active = src.Active;
            disabled = src.Disabled;
            highlighted = src.Highlighted;
            allowInSystem = src.AllowInSystem;
            profileId = src.ProfileId;
            // Replays the source's lockState and profile through SetProperty, so PropertyChanged
            // and KeyProfileChanged may fire on the new handle.
            CopyProperties(src);
        }


        public virtual string DefaultAssignGroup { get { return String.Empty; } }

        public virtual Guid EntityId { get { return entityId; } }

        //Used to remap group names after the client connection
        public virtual string GroupName
        {
            get
            {
                // A null or empty remapped name falls back to the stored group, so GroupName
                // returns the group until a remap is set.
                return string.IsNullOrEmpty(groupName) ? group : groupName;
            }
            set
            {
                groupName = value;
            }
        }

		//This is valid throughout the handle's lifetime
		public virtual string Group
		{
			get { return group; }
			// Changing the location after a claim throws; the handle must be released and
			// re-claimed first. Index and Page follow the same rule.
			internal set { if (Claimed) throw new InvalidOperationException(LocationImmutableAfterClaimDescription); else group = value; }
		}

		//This is valid throughout the handle's lifetime
		public virtual int Index
		{
			get { return index; }
			internal set { if (Claimed) throw new InvalidOperationException(LocationImmutableAfterClaimDescription); else index = value; }
		}

		//This is valid throughout the handle's lifetime
		public virtual int Page
		{
			get { return page; }
			internal set { if (Claimed) throw new InvalidOperationException(LocationImmutableAfterClaimDescription); else page = value; }
		}

        /// <summary>
        /// Gets/sets the dimensions of the handle. Throws an exception if set when <see cref="Claimed"/> is <c>true</c>.
        /// </summary>
        public virtual AcwHandleDimensions Dimensions
        {
            get { return dimensions; }
            internal set 
            {
                // Checks run in order: claimed first, then validity, then height. For example
                // width 3 and height 1 is stored, while a height above 1 throws
                // NotImplementedException even when the dimensions are Valid.
                if (Claimed) throw new InvalidOperationException(LocationImmutableAfterClaimDescription);

                if (!value.Valid) throw new ArgumentOutOfRangeException("Dimensions", "All dimension components must be > 0");
                if (value.Height > 1) throw new NotImplementedException("Multi-row handles are not yet supported.");

                dimensions = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="AcwHandleLocation"/> of the (leftmost/upmost) handle of this handle's footprint.
        /// </summary>
        public AcwHandleLocation Location
        {
            // Built fresh on each read from Group, Page and Index. The setter assigns Group, Page,
            // then Index, each guarded by Claimed, so on a claimed handle the first assignment
            // throws and nothing changes.
            get { return new AcwHandleLocation(Group, Page, Index); }
            internal set { Group = value.Group; Page = value.Page; Index = value.Index; }
        }

        // Maps handle footprints to our internal 'states' for fader mode
        // This allows for different button styles, faders etc to be implemented within a single CIA, with custom drawing etc
        // This can be queried to determine the current fader mode for a given handle under the current key profile
        // Changing the key profile or fader profile will cause this to be re-mapped automatically
        public IHandleFaderModeMap FaderModes
        {
            get
            {
                // Fetched lazily from the controller and cached; stays null while there is no
                // controller. SetProfileId clears the cache so the next read asks the controller
                // again under the new profile.
                if (faderModes == null && Controller != null)
                {
                    faderModes = Controller.GetHandleFaderModes(this);
                }

                return faderModes;
            }
        }

        public virtual IEnumerable<int> HandleFootprintIndices
        {
            // Only the Index of each footprint location is kept; group and page are dropped.
            get { return Location.GetFootprint(Dimensions).Select(location => location.Index); }
        }

        public int GetOffsetIntoFootprint(AcwHandleLocation location)
        {
            // Membership is tested by index only; the group and page of the argument are not
            // compared before the offset is taken from the footprint helper.
            if(!Location.GetFootprint(Dimensions).Any(item => item.Index == location.Index))
            {
                throw new ArgumentException(string.Format("The location is not within the current handle footprint. The requested location {0} must fall within the dimensions {1} for handle at location {2}", location, Dimensions, Location));
            }
            return Location.GetFootprintOffsetFromIndex(location.Index, Dimensions);
        }

        public HandleFaderMode GetFaderMode(int footprintOffset)
        {
            // Valid offsets run from 0 to Area - 1; with an Area of 3, offset 2 is accepted and 3
            // throws. The mode then comes from FaderModes, which is null unless a controller is
            // attached.
            if (footprintOffset >= Dimensions.Area || footprintOffset < 0)
                throw new ArgumentOutOfRangeException("footprintOffset");

            return FaderModes.GetFaderMode(Dimensions, Dimensions.GetFootprintCoordinateFromOffset(footprintOffset));
        }     

        public HandleFaderMode GetFaderModeFromGroupIndex(int groupIndex)
        {
            // No footprint check is made here; an index outside the footprint is caught only if
            // its offset falls outside the range GetFaderMode accepts.
            return GetFaderMode(Location.GetFootprintOffsetFromIndex(groupIndex, Dimensions));
        }

        //This is valid throughout the handle's lifetime
        public virtual bool Claimed
		{
			get { return claimed; }
			// While true, the Group, Index, Page, Dimensions and Location setters refuse changes.
			internal set { claimed = value; }
		}

		public bool Active
		{
			get { return active; }
			set
			{
				// The event fires only on an actual change; Disabled and Highlighted follow the
				// same rule.
				if (active != value)
				{
					active = value;
					OnSelectionStateChangeAsync();
				}
			}
		}

        public virtual AcwOutputStream StreamStateChange
        {
            get { return streamStateChange; }
            set 
            {
                // The stream event fires synchronously, before the selection event is queued on a
                // background thread.
                if (streamStateChange != value)
                {
                    streamStateChange = value;
                    OnStreamStateChanged();
                    OnSelectionStateChangeAsync();
                }
            }
        }


        /// <summary>
        /// Public field that the copy constructor reads and writes directly; assigning it directly
        /// skips both change events raised by StreamStateChange.
        /// </summary>
        public AcwOutputStream streamStateChange = AcwOutputStream.Indicator;

        public bool Disabled
        {
            get { return disabled; }
            set
            {
                if (disabled != value)
                {
                    disabled = value;
                    OnSelectionStateChangeAsync();
                }
            }
        }

        public Boolean StoreOnTitan
        {
            get
            {
                // True only for handles implementing ITitanItemHandle that sit outside every
                // unassigned group and do not implement IUnfoldHandle.
                return this is ITitanItemHandle && !UnassignedHandleGroup.IsAnyUnassignedGroup(Group) && !(this is IUnfoldHandle);
            }
        }

        public virtual bool CanBeReleased
        {
            get
            {
                return true;
            }
        }

        public HandleController Controller
        {
            get { return handleController; }
            set { handleController = value; }
        }

        public virtual string Description
        {
            get
            {
                // Without a controller the description falls back to DefaultDescription, which is
                // empty in this base class; GetDescription and GetNotesDescription use the same
                // fallback.
                if (handleController != null)
                    return Controller.GetDescription(this, false);
                else
                    return DefaultDescription;
            }
        }

        public virtual string GetDescription(bool shortLegend)
        {
            if (Controller != null)
                return Controller.GetDescription(this, shortLegend);
            else
                return DefaultDescription;
        }

        public virtual AcwColour GetHaloColour(HandleHaloView haloView)
        {
            if (Controller != null)
                return Controller.GetHaloColour(this, haloView);
            else
                return AcwColour.Empty;
        }

        public virtual string GetNotesDescription()
        {
            if (Controller != null)
                return Controller.GetNotesDescription(this);
            else
                return DefaultDescription;
        }

        protected virtual string DefaultDescription
        {
            get { return String.Empty; }
        }

        public virtual string Notes { 
            // Notes, Legend, IconId and UserNumber all live in the controller: reads return an
            // empty value without one, and writes are dropped.
            get 
            {
                if (handleController != null)
                {
                    return Controller.GetNotes(this);
                }
                else
                {
                    return String.Empty;
                }
            }
            set 
            {
                if (handleController != null)
                {
                    // Each write goes through a session token from the controller's session; this
                    // one is named for the note, while Legend and IconId pass a null name.
                    Controller.SetNotes(handleController.Session.CreateToken("Add Note"), this, value);
                }
            }
        }

        /// <summary>
        /// Lets a user provide text to be displayed on a handle.
        /// </summary>
        public virtual String Legend {
            get 
            {
                if (handleController != null)
                {
                    return handleController.GetLegend(this);
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                if (handleController != null)
                {
                    Controller.SetLegend(handleController.Session.CreateToken(null), this, value);
                }
            }
        }

        public virtual Int32 IconId { 
            get {
                if (handleController != null)
                {
                    return Controller.GetIconId(this);
                }
                else
                {
                    return 0;
                }
            }
            set 
            {
                if (handleController != null)
                {
                    Controller.SetIconId(handleController.Session.CreateToken(null), this, value);
                }
            }
        }

        public virtual bool CanHaveIconAndLegend
        {
            get
            {
                return false;
            }
        }

        public virtual AcwUserNumber UserNumber
        {
            get
            {
                if (handleController != null)
                {
                    return Controller.GetUserNumber(this);
                }
                else
                {
                    return AcwUserNumber.Empty;
                }
            }
            set
            {
                if (handleController != null)
                {
                    Controller.SetUserNumber(handleController.Session.CreateToken("Set UserNumber"), this, value);
                }
            }
        }

        public virtual StateInfo Info
        {
            get
            {
                if (handleController != null)
                {
                    return Controller.GetInfo(this);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Registration is forwarded to the controller; without one the call does nothing, and so
        /// does a later DeRegisterInfoClient.
        /// </summary>
        public virtual void RegisterInfoClient(object client)
        {
            if (handleController != null)
            {
                Controller.RegisterInfoClient(client, this);
            }
        }

        public virtual void DeRegisterInfoClient(object client)
        {
            if (handleController != null)
            {
                Controller.DeRegisterInfoClient(client, this);
            }
        }

        /// <summary>
        /// Selection key used by Selected and PreviewSelected; other clients keep their own keys in
        /// the same dictionaries.
        /// </summary>
        public const string ProgrammerSelection = "ProgrammerSelection";

        public override string ToString()
        {
            return Description;
        }

        public bool Selected
        {
            get { return GetSelected(ProgrammerSelection); }
            set { SetSelected(ProgrammerSelection, value); }
        }

        private DateTime lastSelectedTime = DateTime.MinValue;

        public DateTime LastSelectedTime
        {
            get
            {
                return lastSelectedTime;
            }
            set
            {
                lastSelectedTime = value;
            }
        }

        /// <summary>
        /// Sets a custom selection state for this handle, keyed by the given selection ID.
        /// </summary>
        /// <param name="selectionId">An opaque ID represeting the client that set this state. Our recommended convention is to somehow prefix your selection ID with your attribution.</param>
        /// <param name="state"></param>
        public void SetSelected(string selectionId, bool state)
        {
            // A key seen for the first time always raises the event, even when state is false,
            // while later writes raise it only on change. For example SetSelected("A", false) on a
            // new key adds the entry and notifies; repeating the call does nothing.
            if (selected.ContainsKey(selectionId))
            {
                if (selected[selectionId] != state)
                {
                    selected[selectionId] = state;
                    OnSelectionStateChangeAsync();
                }
            }
            else
            {
                selected.Add(selectionId, state);
                OnSelectionStateChangeAsync();
            }
        }

        public bool GetSelected(string selection)
        {
            // Keys that were never set read as false.
            bool result = false;

            if (!selected.TryGetValue(selection, out result))
            {
                result = false;
            }

            return result;
        }

        public PreviewState PreviewSelected
        {
            get { return GetPreviewSelected(ProgrammerSelection); }
            set { SetPreviewSelected(ProgrammerSelection, value); }
        }

        /// <summary>
        /// Sets a custom preview selection state for this handle, keyed by the given selection ID.
        /// </summary>
        /// <param name="selectionId">An opaque ID represeting the client that set this state. Our recommended convention is to somehow prefix your selection ID with your attribution.</param>
        /// <param name="state"></param>
        public void SetPreviewSelected(string selectionId, PreviewState state)
        {
            // Follows the same first-write and change-only rules as SetSelected.
            if (previewSelected.ContainsKey(selectionId))
            {
                if (previewSelected[selectionId] != state)
                {
                    previewSelected[selectionId] = state;
                    OnSelectionStateChangeAsync();
                }
            }
            else
            {
                previewSelected.Add(selectionId, state);
                OnSelectionStateChangeAsync();
            }
        }

        public PreviewState GetPreviewSelected(string selectionId)
        {
            // Keys that were never set read as PreviewState.Inactive.
            PreviewState result = PreviewState.Inactive;

            if (!previewSelected.TryGetValue(selectionId, out result))
            {
                result = PreviewState.Inactive;
            }

            return result;
        }

        public bool Highlighted
        {
            get { return highlighted; }
            set
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    OnSelectionStateChangeAsync();
                }
            }
        }

        public bool Enabled
        {
            get
            {
                // With no controller every handle counts as enabled.
                return Controller != null ? Controller.IsHandleEnabled(this) : true;
            }
        }

        public bool AllowInSystem
        {
            get
            {
                // When a controller is attached and the group it returns for Group allows system
                // use, that wins; otherwise the handle's own flag decides. The controller must
                // resolve this handle's group whenever it is attached.
                if (Controller != null && Controller[Group].AllowInSystem)
                {
                    return true;
                }
                else
                {
                    return allowInSystem;
                }
            }
            set
            {
                if (value != allowInSystem)
                {
                    allowInSystem = value;
                }
            }
        }

		public event EventHandler SelectedChanged;

		/// <summary>
		/// Handlers run on a thread-pool thread through the delegate's BeginInvoke, so callers
		/// never wait and handlers cannot assume the caller's thread; errors from queueing the call
		/// are logged here.
		/// </summary>
		protected void OnSelectionStateChangeAsync()
		{
			if (SelectedChanged != null)
			{
				try
				{
					new VoidHandler(OnSelectionStateChange).BeginInvoke(null, null);
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		protected void OnSelectionStateChange()
		{
			// Checked again because handlers may have been removed before the queued call runs; a
			// handler exception is logged rather than escaping the background call.
			if (SelectedChanged != null)
			{
				try
				{
					SelectedChanged(this, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

        public event EventHandler<EventArgs<AcwClientId>> ContentChanged;

        /// <summary>
        /// Synchronous, unlike the selection event; the origin client id lets handlers tell which
        /// client caused the change.
        /// </summary>
        public void OnContentChange(AcwClientId clientIdOfOrigin)
        {
            if (ContentChanged != null)
                ContentChanged(this, new EventArgs<AcwClientId>(clientIdOfOrigin));
        }

        public event EventHandler StreamStateChanged;

        public void OnStreamStateChanged()
        {
            if (StreamStateChanged != null)
                StreamStateChanged(this, EventArgs.Empty);
        }

        public event EventHandler HandleMoved;

        internal void OnHandleMoved()
        {
            if (HandleMoved != null)
                HandleMoved(this, EventArgs.Empty);
        }

        /// <summary>
        /// Allows a handle to do some cleanup before moving to a new page.
        /// </summary>
        internal virtual void LeavingCurrentPage()
        {
        }

		/// <summary>
		/// The base call is non-virtual, so this is object's identity hash even if a derived class
		/// overrides GetHashCode; it does not change when the location changes, and
		/// HandleObjectComparer relies on it.
		/// </summary>
		public int ObjectHashCode
		{
			get { return base.GetHashCode(); }
		}

        /// <summary>
        /// Selection flags keyed by selection id, with one entry per client that has set a state.
        /// </summary>
        private Dictionary<string, bool> selected = new Dictionary<string, bool>();
        private Dictionary<string, PreviewState> previewSelected = new Dictionary<string, PreviewState>();

		private const string LocationImmutableAfterClaimDescription = "This handle has already been claimed. The handle location can not be modified after it has been claimed. You must release the handle first and then re-claim it.";

        /// <summary>
        /// Also read by reflection in GetHandlePath for abstract types, which look up a static
        /// non-public field with this name.
        /// </summary>
        private const string handleName = "Handle";

        public static readonly string EmptyHandlePath = "Handle.Empty";

        /// <summary>
        /// Handle path is a . delimited path created from the handle class heirarchy.
        /// It is a unique value, used when selecting, saving and loading handles of various types.
        /// For example pool item handles have the path Handle.Pool, which will by defauly create a
        /// Cue.Pool, Sequence.Pool or Group.Pool handle. When looking up the behaviour they will need 
        /// to override they do so with the path Cue.Pool, for example, which means the most derived
        /// class present in the heirarchy is used - i.e. the Cue class.
        /// </summary>
        private string handlePath = string.Empty;

        public string XmlNodeName
        {
            get { return XmlName; }
        }

        public const string XmlName = "handle";

        public virtual string HandleName
        {
            get { return handleName; }
        }

        protected virtual string BuildHandlePath()
        {
            return handleName;
        }

        public string HandlePath
        {
            get
            {
                // Rebuilt lazily if a derived class has cleared the path through the protected
                // setter.
                if (string.IsNullOrEmpty(handlePath))
                {
                    handlePath = BuildHandlePath();
                }

                return handlePath;
            }
            protected set { handlePath = value; }
        }

        public static string GetHandlePath(Type handleType)
        {
            if (typeof(Handle).IsAssignableFrom(handleType) == false)
            {
                new ObvolinException("You have tried to register a handle type that is not derived from Handle.");
            }

            // Activator.CreateInstance with true accepts a non-public parameterless constructor;
            // the throwaway instance exists only to call BuildHandlePath.
            if (!handleType.IsAbstract)
            {
                // Just use the HandlePath property
                return ((Handle)Activator.CreateInstance(handleType, true)).BuildHandlePath();
            }
            else
            {
                // We have to get the HandlePath at the specified level manually, because we don't have instance access [to protected BuildHandlePath()]
                var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
                // An abstract type may supply a static non-public GetTypeHandlePath; otherwise its
                // own handleName field is appended to the base type's path. For example an
                // abstract class declaring handleName "Pool" directly under Handle yields
                // "Handle.Pool", since Handle is concrete and returns "Handle".
                var method = handleType.GetMethod("GetTypeHandlePath", flags);
                if (method != null)
                {
                    return (string)method.Invoke(null, new object[0]);
                }

                var typeHandlePath = handleType.GetField("handleName", flags)?.GetValue(null) as string;
                if (null != typeHandlePath)
                {
                    return GetHandlePath(handleType.BaseType) + "." + typeHandlePath;
                }
            }
            // Reached when an abstract type offers neither member.
            return string.Empty;
        }

        /// <summary>
        /// This loads a handle using the handle type - a Cue, a Preset, a Cue.Pool etc. There must be subclasses of Handle that match an AcwHandlePath
        /// in your implementation.
        /// </summary>
        /// <param name="handleType"></param>
        /// <param name="controller"></param>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public static Handle LoadHandle(Type handleType, HandleController controller, XmlNode xmlNode)
        {
            // Throws ObvolinException for non-Handle or abstract types; the type also needs a
            // public constructor taking (HandleController, XmlNode).
            CheckHandleTypeLoadable(handleType);

            return (Handle)Activator.CreateInstance(handleType, controller, xmlNode);
        }

        public static Handle LoadHandle(Type handleType, AcwHandle handle, HandleController controller)
        {
            CheckHandleTypeLoadable(handleType);

            // Needs a public constructor taking (AcwHandle, HandleController).
            return (Handle)Activator.CreateInstance(handleType, new object[] { handle, controller });
        }

        public static TReturn LoadHandle<TReturn>(Type handleType, Handle handle)
        {
            Handle.CheckHandleTypeLoadable(handleType);

            // The source goes through Convert.ChangeType, so it must be convertible to handleType
            // before Activator picks the matching constructor.
            return (TReturn)Activator.CreateInstance(handleType, Convert.ChangeType(handle, handleType));
        }

        public static THandle LoadHandle<THandle>(THandle handle) where THandle : Handle
        {
            CheckHandleTypeLoadable(typeof(THandle));

            return (THandle)Activator.CreateInstance(typeof(THandle), handle);
        }

        public static TReturn LoadHandle<TReturn>(Type handleType, Handle sourceHandle, HandleController controller, AcwHandleLocation newLocation, AcwHandleDimensions newDimension)
            where TReturn : Handle
        {
            // The copy starts unclaimed, so setting Location and Dimensions below does not throw;
            // a controller already on the copy is kept.
            TReturn handle = Handle.LoadHandle<TReturn>(handleType, sourceHandle);
            
            if (handle.Controller == null)
            {
                handle.Controller = controller;
            }
            
            handle.Location = newLocation;
            handle.Dimensions = newDimension;
            return handle;
        }

        protected static void CheckHandleTypeLoadable(Type handleType)
        {
            if (typeof(Handle).IsAssignableFrom(handleType) == false)
            {
                throw new ObvolinException("You have tried to load a type that is not derived from Handle.");
            }

            if (handleType.IsAbstract == true)
            {
                throw new ObvolinException("You have tried to load a type that is abstract.");
            }
        }

        public virtual string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        public virtual void Save(XmlWriter writer)
        {
            // The end element is written in finally, so the element is closed even when
            // SaveAttributes throws.
            writer.WriteStartElement(VirtualXmlNodeName);

            try
            {
                SaveAttributes(writer);
            }

            finally
            {
                writer.WriteEndElement();
            }
        }

        protected virtual void SaveAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("group", Group);
            writer.WriteAttributeString("page", Page.ToString());
            writer.WriteAttributeString("index", Index.ToString());
            // LockState comes from the controller, or is Unlocked when there is none.
            writer.WriteAttributeString("lockState", LockState.ToString());
            writer.WriteAttributeString("width", Dimensions.Width.ToString());
            writer.WriteAttributeString("height", Dimensions.Height.ToString());

            // Profile ID
            if (!string.IsNullOrEmpty(ProfileId))
            {
                writer.WriteAttributeString("profile", ProfileId);
            }
        }

        public virtual void Load(XmlNode node)
		{
            // Only an element named VirtualXmlNodeName, "handle" by default, is accepted; a null
            // node throws the same load exception.
            if (node == null || node.Name != VirtualXmlNodeName)
            {
                throw new ObvolinLoadShowException("Attempt to load a " + this.GetType().ToString() + " from a node that isn't a " + VirtualXmlNodeName);
            }

			LoadAttributes(node);
		}

        protected virtual void LoadAttributes(XmlNode node)
        {
            int result;

            // Page, index and group are required, and each failure throws with the offending XML
            // in Data["XmlFragment"]; width, height, lockState and profile are optional. The
            // required setters also throw if the handle is already claimed.
            var lineNode = node.SelectSingleNode("@page");

            if (lineNode != null && int.TryParse(lineNode.Value, out result))
            {
                this.Page = result;
            }
            else
            {
                var ex = new ObvolinLoadShowException("Attempt to load a handle without a page value");
                ex.Data["XmlFragment"] = node.OuterXml;

                throw ex;
            }

            lineNode = node.SelectSingleNode("@index");

            if (lineNode != null && int.TryParse(lineNode.Value, out result))
            {
                this.Index = result;
            }
            else
            {
                var ex = new ObvolinLoadShowException("Attempt to load a handle without an index value");
                ex.Data["XmlFragment"] = node.OuterXml;

                throw ex;
            }

            // A missing or non-numeric width or height falls back to the default dimension's
            // component. For example width="3" with no height gives width 3 and the default
            // height; the Dimensions setter still rejects values that are not Valid and heights
            // above 1.
            int width = int.TryParse(node.SelectSingleNode("@width")?.Value, out width) ? width : defaultDimension.Width;
            int height = int.TryParse(node.SelectSingleNode("@height")?.Value, out height) ? height : defaultDimension.Height;
            Dimensions = (AcwHandleDimensions)(width, height);

            lineNode = node.SelectSingleNode("@group");
            
            if (lineNode != null && !string.IsNullOrEmpty(lineNode.Value))
            {
                this.Group = lineNode.Value;
            }
            else
            {
                var ex = new ObvolinLoadShowException("Attempt to load a handle without an group value");
                ex.Data["XmlFragment"] = node.OuterXml;

                throw ex;
            }

            // Lock state. Unlocked is default so ignore read failure due to missing attribute
            var lockStateNode = node.SelectSingleNode("@lockState");
            // Only defined LockStates names are applied and unknown names are ignored; applying
            // one needs a controller, because SetLockState throws without it.
            if (lockStateNode != null && Enum.IsDefined(typeof(HandleGroup.LockStates), lockStateNode.Value))
            {
                LockState = (HandleGroup.LockStates)Enum.Parse(typeof(HandleGroup.LockStates), lockStateNode.Value);
            }

            // Profile ID. Optional backwards compatible attribute.
            lineNode = node.SelectSingleNode("@profile");
            // An empty profile attribute still assigns the empty string, which raises the profile
            // events if it differs from the current value.
            if (lineNode != null)
            {
                ProfileId = lineNode.Value;
            }
		}
        
        /// <summary>
        /// Orders by group, then page, then index.
        /// </summary>
        public int CompareTo(Handle other)
        {
            return HandleComparer.Compare(this, other);
        }

        public int CompareTo(object obj)
        {
            if (obj is Handle)
            {
                return this.CompareTo((Handle)obj);
            }
            else
            {
                throw new ArgumentException("Object is not a Handle");
            }
        }

        public HandleGroup.LockStates LockState
        {
            get
            {
                if (handleController != null)
                {
                    return handleController.GetLockState(this);
                }

                return HandleGroup.LockStates.Unlocked;
            }

            set
            {
                // Uses the Default author; SetProperty passes the caller's author instead.
                SetLockState(value, MenuPropertyAuthorTypes.Default);
            }
        }

        public void LockStateChanged(MenuPropertyAuthorTypes author)
        {
            // Re-reads LockState so the event carries the current value, under the "lockState"
            // name that SetProperty and GetAllProperties also use.
            this.NotifyPropertyChanged("lockState", this.LockState.ToString(), author);
        }

        private void SetLockState(HandleGroup.LockStates value, MenuPropertyAuthorTypes author)
        {
            if (handleController != null)
            {
                handleController.SetLockState(this, value, author);
            }
            else
            {
                throw new ObvolinExpertPanelException("Can't set lock state on a handle that doesn't have a handle controller reference");
            }
        }

        /// <summary>
        /// Optional profile ID assigned only to handles that don't map to default profile
        /// </summary>
        public string ProfileId
        {
            get { return profileId; }
            set { SetProfileId(value, MenuPropertyAuthorTypes.Default); }
        }

        private void SetProfileId(string value, MenuPropertyAuthorTypes author)
        {
            if (profileId != value)
            {
                // faderModes is cleared before the events are raised, so handlers that read
                // FaderModes get a map for the new profile.
                profileId = value;

                // Invalidate cached mapping
                faderModes = null;
                if (KeyProfileChanged != null)
                    KeyProfileChanged(this, null);

                NotifyPropertyChanged("profile", profileId, author);
            }
        }

        public event EventHandler<HandlePropertyChangedEventArgs> PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName, string newValue, MenuPropertyAuthorTypes author)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new HandlePropertyChangedEventArgs(propertyName, newValue, author));
            }
        }

        public virtual void SetProperty(string propertyId, string propertyValue, MenuPropertyAuthorTypes author)
        {
            // The ids match those produced by GetAllProperties, so the two round-trip. An
            // unparseable lockState value is ignored; any other id throws ArgumentException, which
            // the AcwHandle constructor logs and skips. Derived classes extend this switch by
            // overriding.
            switch (propertyId)
            {
                case "profile":
                    SetProfileId(propertyValue, author);
                    break;
                case "lockState":
                    HandleGroup.LockStates lockState;
                    if (Enum.TryParse(propertyValue, out lockState))
                    {
                        this.SetLockState(lockState, author);
                    }
                    break;
                default:
                    throw new ArgumentException("Attempt to set unknown property", propertyId);
            }
        }

        /// <summary>
        /// Builds a dictionary of all the handles extra properties so they can be copied easier by the handles if copied
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetAllProperties()
        {
            // lockState is always present; profile is added only when set.
            Dictionary<string, string> result = new Dictionary<string, string>();

            result.Add("lockState", this.LockState.ToString());

            if (!string.IsNullOrEmpty(ProfileId))
            {
                result.Add("profile", ProfileId);
            }

            return result;
        }

        /// <summary>
        /// Copies the modifyable properties from a source handle to this one, including our HandleController.
        /// </summary>
        /// <param name="sourceHandle">The source handle to copy from.</param>
        public void CopyProperties(Handle sourceHandle)
        {
            // The source's controller replaces ours when it has one; if neither has one this
            // throws, since applying lockState needs a controller.
            if (sourceHandle.Controller != null)
            {
                this.Controller = sourceHandle.Controller;
            }
            else if (this.Controller == null)
            {
                throw new ObvolinExpertPanelException("Can't copy properties without a handle controller reference.");
            }

            var properties = sourceHandle.GetAllProperties();
            foreach (var property in properties)
            {
                this.SetProperty(property.Key, property.Value, MenuPropertyAuthorTypes.Default);
            }
        }

        private string group;
        private string groupName = String.Empty;
        private int page;
        /// <summary>
        /// Stays -1 until a location is assigned.
        /// </summary>
        private int index = -1;

		/// <summary>
		/// Filled by FaderModes and cleared by SetProfileId.
		/// </summary>
		protected IHandleFaderModeMap faderModes;
        private AcwHandleDimensions dimensions = AcwHandleDimensions.Unity;
        /// <summary>
        /// Used by the constructors and as the fallback for a missing width or height in
        /// LoadAttributes.
        /// </summary>
        private readonly AcwHandleDimensions defaultDimension = AcwHandleDimensions.Unity;

		private bool claimed;
		private bool active;
        private bool disabled;

        private HandleController handleController;
        /// <summary>
        /// A new Guid for every instance, copies included.
        /// </summary>
        private Guid entityId = System.Guid.NewGuid();

        public void Highlight(bool value)
        {
            Highlighted = value;
        }

        private bool highlighted;

        private bool allowInSystem;

        private string profileId;
	}

    /// <summary>
    /// Extends the standard PropertyChangedEventArgs with the new value as a string and the author
    /// of the change; the two-argument constructor uses the Default author.
    /// </summary>
    public class HandlePropertyChangedEventArgs :  System.ComponentModel.PropertyChangedEventArgs
    {
        public HandlePropertyChangedEventArgs(string propertyName, string value) : base(propertyName)
        {
            this.Value = value;
            this.Author = MenuPropertyAuthorTypes.Default;
        }

        public HandlePropertyChangedEventArgs(string propertyName, string value, MenuPropertyAuthorTypes author) : base(propertyName)
        {
            this.Author = author;
            this.Value = value;
        }

        public string Value { get; set; }
        public MenuPropertyAuthorTypes Author { get; private set; }
    }
}
