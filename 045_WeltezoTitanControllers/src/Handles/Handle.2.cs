using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Screens.Layout;
using System.Diagnostics;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles
{
    
    /// <summary>
    /// Base type for every control on a page. Location is group, page and index; selection, preview
    /// and highlight state are kept per instance, while lock state, legend, notes, icon and user
    /// number are delegated to the controller when one is set.
    /// </summary>
    public class Handle : ISaveable, IComparable<Handle>, IComparable
    {
        #region Public Constants
        /// <summary>
        /// The different uses of handles have a selection ID that is used to ensure that properties do
        /// not cross contaminate.  For now just create one for the generic usage
        /// </summary>
        public const string ProgrammerSelection = "ProgrammerSelection";

        #endregion Public Constants
        
        /// <summary>
        /// The name of the handle type
        /// </summary>
        private const string handleName = "Handle";
        
        #region Public Events
        
        /// <summary>
        /// Occurs whenver the Keystone profile has been changed for this handle
        /// </summary>
        public event EventHandler KeyProfileChanged;
        
        #endregion
        
        /// <summary>
        /// Overrides the display name only; when left empty, GroupName falls back to the group
        /// field.
        /// </summary>
        private string groupName = string.Empty;
        /// <summary>
        /// Starts at -1 so a handle built with the parameterless constructor has no valid index
        /// until one is assigned.
        /// </summary>
        private int index = -1;
        private string group;
        private int page;
        /// <summary>
        /// Keyed by selection ID so that separate uses of the handle keep independent selection
        /// flags; an unknown ID reads as false.
        /// </summary>
        private Dictionary<string, bool> selected = new Dictionary<string, bool>();
        private DateTime lastSelectedTime = DateTime.MinValue;
        /// <summary>
        /// Keyed the same way as selected; an unknown ID reads as PreviewState.Inactive.
        /// </summary>
        private Dictionary<string, PreviewState> previewSelected = new Dictionary<string, PreviewState>();
        
        private string handlePath = string.Empty;

        #region Constructors

        public Handle()
        {
            // BuildHandlePath is virtual, so this runs the most derived override before any
            // derived constructor body has run; overrides must not depend on derived fields.
            HandlePath = BuildHandlePath();
        }

        public Handle(string group, int page, int index)
        {
            // Group, Index and Page throw once Claimed is set, so these assignments only succeed
            // on an unclaimed handle, which a new instance always is.
            this.Group = group;
            this.Index = index;
            this.Page = page;
            HandlePath = BuildHandlePath();
        }

        /// <summary>
        /// Default Constructor for a strip handle
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        public Handle(HandleGroup group, int index)
        {
            this.Group = group.Name;
            this.Page = group.Page;
            this.Index = index;
            this.handleController = null;
            HandlePath = BuildHandlePath();
        }

        /// <summary>
        /// Creates a new instance of the handle based on a Xml Node
        /// </summary>
        /// <param name="node"></param>
        public Handle(HandleController controller, XmlNode node)
        {
            this.Controller = controller;
            // Load runs before HandlePath is built and may throw ObvolinLoadShowException on a missing
            // page, index or group, leaving no instance.
            this.Load(node);
            HandlePath = BuildHandlePath();
        }
        
        #endregion
        
        #region Public Properties
        
        // Used by strip controller to create a valid handle without knowing group details
        public virtual string DefaultAssignGroup
        {
            get { return string.Empty; }
        }
        
        /// <summary>
        /// The name of the handle group.
        /// </summary>
        public virtual string GroupName
        {
            set
            {
                groupName = value;
            }
            get
            {
                // A null or empty groupName both fall back to group, so assigning an empty string
                // clears the override.
                if (string.IsNullOrEmpty(groupName))
                {
                    return group;
                }
                return groupName;
            }
        }

        
        /// <summary>
        /// The name of the group containing this handle
        /// This is private because once a handle is contsructed
        /// the location can not be changed.  No construction usage will be made in the
        /// main code, so that handles can only be constructed on demand.
        /// </summary>
        public virtual string Group
        {
            internal set
            {
                // Location is fixed while claimed; release the handle before changing group, page
                // or index.
                if (Claimed)
                {
                    throw new InvalidOperationException("This handle has already been claimed. The handle location can not be modified after it has been claimed. You must release the handle first and then re-claim it.");
                }
                group = value;
            }
            get
            {
                return group;
            }
        }

        /// <summary>
        /// The index of the handle in the current group.
        /// This is private because once it has been created the index can not be modified.
        /// Sub classesa will be used for other uses hence no need to construct outside
        /// of the derived classes.
        /// </summary>
        public virtual int Index
        {
            internal set
            {
                if (Claimed)
                {
                    throw new InvalidOperationException("This handle has already been claimed. The handle location can not be modified after it has been claimed. You must release the handle first and then re-claim it.");
                }
                index = value;
            }
            get
            {
                return index;
            }
        }

        /// <summary>
        ///  The current page of the Group which the handle is on where 0 is the first page.
        /// </summary>
        public virtual int Page
        {
            internal set
            {
                if (Claimed)
                {
                    throw new InvalidOperationException("This handle has already been claimed. The handle location can not be modified after it has been claimed. You must release the handle first and then re-claim it.");
                }
                page = value;
            }
            get
            {
                return page;
            }
        }

        /// <summary>
        /// Indicates wether or not this handle is present on a page of its group
        /// or is claimed for usage in a group other than one of the indexed pages.
        /// If the handle is claimed it is only available for the usage of the clamimer object
        /// and can not be accessed through the group.
        /// </summary>
        public virtual bool Claimed
        {
            get
            {
                return claimed;
            }
            internal set
            {
                claimed = value;
            }
        }


        private bool claimed = false;
        
        private bool active = false;

        /// <summary>
        /// Sets or gets wether or not the handle is in an active state
        /// </summary>
        public bool Active
        {
            set
            {
                if (active != value)
                {
                    active = value;
                    // Raised only on a real change, so setting the same value twice fires no
                    // event.
                    OnSelectionStateChangeAsync();
                }
            }
            get
            {
                return active;
            }
        }
        
        public bool abStateChange = false;
        /// <summary>
        /// Sets or gets wether or not the handle has been put into its AB state
        /// </summary>
        public virtual bool ABStateChange
        {
            get
            {
                return abStateChange;
            }
            set
            {
                if (abStateChange != value)
                {
                    abStateChange = value;
                    // ABStateChanged fires synchronously before the asynchronous SelectedChanged
                    // is queued.
                    OnABStateChanged();
                    OnSelectionStateChangeAsync();
                }
            }
        }
        
        public event EventHandler ABStateChanged;
        public void OnABStateChanged()
        {
            if (ABStateChanged != null)
            {
                ABStateChanged(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Sets or gets wether or not the fader is disabled
        /// </summary>
        public bool Disabled
        {
            set
            {
                if (disabled != value)
                {
                    disabled = value;
                    OnSelectionStateChangeAsync();
                }
            }
            get
            {
                return disabled;
            }
        }

        private bool disabled = false;
        public bool StoreOnTitan {
            // Only controller-backed item handles outside any unassigned group are stored on the
            // console; unfold handles are never stored.
            get { return this is ITitanItemHandle && !UnassignedHandleGroup.IsAnyUnassignedGroup(Group) && !(this is IUnfoldHandle); }
        }

        /// <summary>
        /// Indicates whether or not the handle can be released, some handles may not be allowed to be released (i.e. the
        /// strip controller can not release its buttons and master handles)
        /// </summary>
        public virtual bool CanBeReleased
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The controller for this handle instance
        /// </summary>
        public HandleController Controller
        {
            get
            {
                return this.handleController;
            }
            set
            {
                handleController = value;
            }
        }

        private HandleController handleController;
        
        public virtual string Description
        {
            get
            {
                if (handleController != null)
                {
                    return Controller.GetDescription(this, false); 
                }
                return DefaultDescription; 
            }
        }


        public virtual string GetDescription(bool shortLegend)
        {
            if (Controller != null)
            {
                return Controller.GetDescription(this, shortLegend);
            }
            return DefaultDescription;
        }


        public virtual AcwColour GetHaloColour(HandleHaloView haloView)
        {
            if (Controller != null)
            {
                return Controller.GetHaloColour(this, haloView);
            }
            else
            {
                return AcwColour.Empty;
            }
        }
        
        public virtual string GetNotesDescription()
        {
            if (Controller != null)
            {
                return Controller.GetNotesDescription(this);
            }
            return DefaultDescription;
        }

        protected virtual string DefaultDescription
        {
            get { return string.Empty; }
        }
        
        public virtual string Notes
        {
            get
            {
                if (handleController != null)
                {
                    return Controller.GetNotes(this); 
                }
                return string.Empty;
            }
            set
            {
                if (handleController != null)
                {
                    // Each change opens a new session token; without a controller the value is
                    // silently dropped.
                    Controller.SetNotes(handleController.Session.CreateToken("Add Note"), this, value);
                }
            }
        }

        public virtual string Legend
        {
            get
            {
                if (handleController != null)
                {
                    return Controller.GetLegend(this); 
                }
                return string.Empty;
            }
            set
            {
                if (handleController != null)
                {
                    Controller.SetLegend(handleController.Session.CreateToken(null), this, value);
                }
            }
        }

        public virtual int IconId
        {
            get
            {
                if (handleController != null)
                {
                    return Controller.GetIconId(this); 
                }
                return 0;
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
                if(handleController != null)
                {
                    return Controller.GetInfo(this);
                }
                else
                {
                    return null;
                }
            }
        }
        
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

        #endregion
        
        public override string ToString()
        {
            return this.Description;
        }
        
        public bool Selected
        {
            get
            {
                return GetSelected(ProgrammerSelection);
            }
            set
            {
               SetSelected(ProgrammerSelection, value);
            }
        }

        public DateTime LastSelectedTime
        {
            get { return lastSelectedTime; }
            set { lastSelectedTime = value; }
        }

        /// <summary>
        /// A first call for a selection ID always raises the event, even when state is false,
        /// because adding the key counts as a change.
        /// </summary>
        public void SetSelected(string selectionId, bool state)
        {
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
            bool result = false;
            if (!selected.TryGetValue(selection, out result))
            {
                result = false;
            }
            return result;
        }

        public PreviewState PreviewSelected
        {
            get
            {
                return GetPreviewSelected(ProgrammerSelection);
            }
            set
            {
                SetPreviewSelected(ProgrammerSelection, value);
            }
        }

        /// <summary>
        /// Same rule as SetSelected: a first write for an ID always raises the event.
        /// </summary>
        public void SetPreviewSelected(string selectionId, PreviewState state)
        {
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
            PreviewState result = PreviewState.Inactive;
            if (!previewSelected.TryGetValue(selectionId, out result))
            {
                result = PreviewState.Inactive;
            }
            return result;
        }

        private bool highlighted = false;

        public bool Highlighted
        {
            get
            {
                return highlighted;
            }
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
            // With no controller the handle reports enabled.
            get { return handleController == null || handleController.IsHandleEnabled(this); }
        }
        
        private bool allowInSystem = false;
        public bool AllowInSystem
        {
            get
            {
                // The group setting, when true, overrides the handle's own flag; the indexer on
                // the controller must know this.Group or the lookup may fail.
                if ((handleController != null) && (handleController[this.Group].AllowInSystem))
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
        
        /// <summary>
        /// Occurs whenver the Selection State of the handle has been changed
        /// The Selection state indicates if the handle is Selected or not
        /// </summary>
        public event EventHandler SelectedChanged;

        /// <summary>
        /// Invokes the SelectedChanged event in an Asynchronous manner. 
        /// </summary>
        protected void OnSelectionStateChangeAsync()
        {
            // The event fires on a pool thread, so subscribers run off the caller's thread and in
            // no fixed order relative to later changes.
            try
            {
                if (this.SelectedChanged != null)
                {
                    // Invoke on a seperate thread to get around
                    // any cross thread issues
                    new VoidHandler(this.OnSelectionStateChange).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Invokes the SelectedChanged event
        /// </summary>
        protected void OnSelectionStateChange()
        {
            try
            {
                if (this.SelectedChanged != null)
                {
                    this.SelectedChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Occurs whenver the Content State of the handle has been changed
        /// The Content state indicates if the contents of the handle has been changed
        /// </summary>
        public event EventHandler<EventArgs<bool>> ContentChanged;
        
        /// <summary>
        /// Invokes the ContentChanged event
        /// </summary>
        public void OnContentChange(bool localUpdate)
        {
            if (ContentChanged != null)
            {
                ContentChanged(this, new EventArgs<bool>(localUpdate));
            }
        }
        
        // --- START EVENTS ---

        /// <summary>
        /// Occurs when the handle is moved.
        /// </summary>
        public event EventHandler HandleMoved;

        /// <summary>
        /// Raises the <see cref="E:HandleMoved"/> event.
        /// </summary>
        internal void OnHandleMoved()
        {
            // Copied to a local so a subscriber removed between the null check and the call cannot
            // cause a null invocation.
            EventHandler eventHandler = this.HandleMoved;
            if (eventHandler != null)
            {
                eventHandler(this, System.EventArgs.Empty);
            }
        }
        // --- END EVENTS ---
        
        internal virtual void LeavingCurrentPage()
        {
        }
        
        public int ObjectHashCode
        {
            // Exposes identity hash even if a subclass overrides GetHashCode.
            get { return base.GetHashCode(); }
        }

        /// <summary>
        /// The name of the handle type
        /// </summary>
        public virtual string HandleName
        {
            get { return handleName; }
        }

        /// <summary>
        /// The path used on the handle profile to identify which parts of the profile the handle profile uses
        /// </summary>
        protected virtual string BuildHandlePath()
        {
            // Subclasses append their own segment, e.g. "Handle.Master.ABMaster" for
            // ABMasterHandle.
            return handleName;
        }

        public string HandlePath
        {
            get { return handlePath; }
            protected set { handlePath = value; }
        }

        
        /// <summary>
        /// Static method that uses reflection to return the upper path of a handle (used when 
        /// an key profile is loaded)
        /// </summary>
        /// <param name="handleType"></param>
        /// <returns></returns>
        public static string GetHandlePath(Type handleType)
        {
            if (!typeof(Handle).IsAssignableFrom(handleType))
            {
                // The exception is created but never thrown, so execution continues for any type.
                new ObvolinException("You have tried to register a handle type that is not derived from Handle.");
            }

            Handle newHandle = null;

            if (!handleType.IsAbstract)
            {
                // The true argument lets Activator use a non-public parameterless constructor,
                // such as the protected ones on the master handles.
                newHandle = (Handle)Activator.CreateInstance(handleType, true);
                
                return newHandle.BuildHandlePath();
            }

            return string.Empty;
        }
        
        public static Handle LoadHandle(Type handleType, HandleController controller, XmlNode xmlNode)
        {
            if (!typeof(Handle).IsAssignableFrom(handleType))
            {
                throw new ObvolinException("You have tried to load a type that is not derived from Handle.");
            }

            if (handleType.IsAbstract)
            {
                throw new ObvolinException("You have tried to load a type that is abstract.");
            }

            // The type must have a public (HandleController, XmlNode) constructor or Activator
            // throws MissingMethodException.
            Handle newHandle = (Handle)Activator.CreateInstance(handleType, new object[] { controller, xmlNode });

            return newHandle;
        }
        
        public static Handle LoadHandle(Type handleType, AcwHandle handle, HandleController controller)
        {
            if (!typeof(Handle).IsAssignableFrom(handleType))
            {
                throw new ObvolinException("You have tried to load a type that is not derived from Handle.");
            }

            if (handleType.IsAbstract)
            {
                throw new ObvolinException("You have tried to load a type that is abstract.");
            }

            // The type must have a public constructor taking group, page, index and an int
            // identifier.
            Handle newHandle = (Handle)Activator.CreateInstance(handleType, new object[] { handle.HandleLocation.Group, handle.HandleLocation.Page,
            handle.HandleLocation.Index, handle.TitanId});

            newHandle.Controller = controller;

            foreach (KeyValuePair<string, string> property in handle.Properties)
            {
                try
                {
                    // Each property is applied in turn; an unknown one is logged and skipped so
                    // the rest still load.
                    newHandle.SetProperty(property.Key, property.Value, MenuPropertyAuthorTypes.Titan);
                }
                catch (ArgumentException exception)
                {
                    ExceptionManager.LogException(exception, TraceEventType.Error);
                }
            }

            return newHandle;
        }



        #region ISaveable Members

        public string XmlNodeName
        {
            get { return XmlName; }
        }

        /*
         * Static wierdness needed for C#
         */
        public static string XmlName
        {
            get { return "handle"; }
        }

        public virtual string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        public virtual void Save(XmlWriter writer)
        {
            writer.WriteStartElement(VirtualXmlNodeName);
            // The end element is written even when attribute writing throws, keeping the writer's
            // nesting balanced.
            try
            {
                SaveAttributes(writer);
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Save the attributes of this handle
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void SaveAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("group", Group);
            writer.WriteAttributeString("page", Page.ToString());
            writer.WriteAttributeString("index", Index.ToString());

            // LockState comes from the controller, so saving without one always writes Unlocked.
            writer.WriteAttributeString("lockState", LockState.ToString());

            if (!string.IsNullOrEmpty(ProfileId))
            {
                writer.WriteAttributeString("profile", ProfileId);
            }
        }

        public virtual void Load(XmlNode node)
        {
            // Node name must equal the virtual node name, so a derived handle cannot load from a
            // base "handle" element.
            if (node == null || node.Name != VirtualXmlNodeName)
            {
                throw new ObvolinLoadShowException("Attempt to load a " + GetType().ToString() + " from a node that isn't a " + VirtualXmlNodeName);
            }

            LoadAttributes(node);
        }

        /// <summary>
        /// Loads the attributes for this handle from a xml node
        /// </summary>
        /// <param name="node"></param>
        protected virtual void LoadAttributes(XmlNode node)
        {
            // Page, index and group are required and each failure attaches the node XML to the
            // exception; lockState and profile are optional.
            int out_int;
            XmlNode attribute = node.SelectSingleNode("@page");
            if (attribute != null && int.TryParse(attribute.Value, out out_int))
            {
                this.Page = out_int;
            }
            else
            {
                Exception newException = new ObvolinLoadShowException("Attempt to load a handle without a page value");
                newException.Data["XmlFragment"] = node.OuterXml;
                throw newException;
            }

            attribute = node.SelectSingleNode("@index");
            if (attribute != null && int.TryParse(attribute.Value, out out_int))
            {
                this.Index = out_int;
            }
            else
            {
                Exception newException = new ObvolinLoadShowException("Attempt to load a handle without an index value");
                newException.Data["XmlFragment"] = node.OuterXml;
                throw newException;
            }

            attribute = node.SelectSingleNode("@group");
            if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
            {
                // Don't want this to get set to a null value
                this.Group = attribute.Value;
            }
            else
            {
                Exception newException = new ObvolinLoadShowException("Attempt to load a handle without an group value");
                newException.Data["XmlFragment"] = node.OuterXml;
                throw newException;
            }
            
            XmlNode lockState = node.SelectSingleNode("@lockState");
            if (lockState != null)
            {
                if (Enum.IsDefined(typeof(HandleGroup.LockStates), lockState.Value))
                {
                    // Setting LockState needs a controller, so loading a node with a valid
                    // lockState throws when Controller is null.
                    LockState = (HandleGroup.LockStates)Enum.Parse(typeof(HandleGroup.LockStates), lockState.Value);
                }
            }
            
            // Profile
            attribute = node.SelectSingleNode("@profile");
            if (attribute != null)
            {
                // An empty attribute stores an empty ID, which SaveAttributes then omits.
                ProfileId = attribute.Value;
            }
        }

        #endregion
        
        /// <summary>
        /// Handle's are just sorted based on their location
        /// Compare the group first and then the location within the group
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Handle other)
        {
            return HandleComparer.Compare(this, other);
        }

        /// <summary>
        /// Compare methods so that the object can be sorted
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (obj is Handle)
            {
                return CompareTo((Handle)obj);
            }
            throw new ArgumentException("Object is not a Handle");
        }


        /// <summary>
        /// The lockstate of the handle
        /// </summary>
        public HandleGroup.LockStates LockState
        {
            get
            {
                if (handleController != null)
                {
                    return handleController.GetLockState(this);
                }
                else
                {
                    return HandleGroup.LockStates.Unlocked;
                }
            }
            set
            {
                this.SetLockState(value, MenuPropertyAuthorTypes.Workspace);
            }
        }
        
        public void LockStateChanged(MenuPropertyAuthorTypes author)
        {
            NotifyPropertyChanged("lockState", this.LockState.ToString(), author);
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
        
        private string profileId = null;
        
        /// <summary>
        /// The keystone profile ID associated with the handle
        /// </summary>
        public string ProfileId
        {
            get
            {
                return this.profileId;
            }
            set
            {
                SetProfileId(value, MenuPropertyAuthorTypes.Workspace);
            }
        }


        private void SetProfileId(string value, MenuPropertyAuthorTypes author)
        {
            if (profileId != value)
            {
                profileId = value;

                // KeyProfileChanged is raised before PropertyChanged, with null event args.
                if (KeyProfileChanged != null)
                {
                    KeyProfileChanged(this, null);
                }
                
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
            switch (propertyId)
            {
                case ("profile"):
                    SetProfileId(propertyValue, author);
                    return;
                case ("lockState"):
                    HandleGroup.LockStates lockState;

                    // An unparsable lock state is ignored without error.
                    if (Enum.TryParse(propertyValue, out lockState))
                    {
                        SetLockState(lockState, author);
                    }

                    return;
            }

            // Overrides should fall through to this call for IDs they do not handle so unknown
            // names still throw.
            throw new ArgumentException("Attempt to set unknown property", propertyId);
        }



        public virtual Dictionary<string, string> GetAllProperties()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            result.Add("lockState", LockState.ToString());

            if (!string.IsNullOrEmpty(ProfileId))
            {
                result.Add("profile", ProfileId);
            }

            return result;
        }

        public void CopyProperties(Handle sourceHandle)
        {
            // The source controller replaces this one; if neither has a controller the copy is
            // refused because setting lockState needs one.
            if (sourceHandle.Controller != null)
            {
                Controller = sourceHandle.Controller;
            }
            else if (Controller == null)
            {
                throw new ObvolinExpertPanelException("Can't copy properties without a handle controller reference.");
            }

            foreach (KeyValuePair<string, string> property in sourceHandle.GetAllProperties())
            {
                this.SetProperty(property.Key, property.Value, MenuPropertyAuthorTypes.Workspace);
            }
        }
    }
}
