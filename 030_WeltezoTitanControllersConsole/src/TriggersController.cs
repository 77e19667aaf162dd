using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using Weltezo.Acw.Citp;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.Properties;
using Weltezo.Titan.Controllers.Console.Triggers;
using Weltezo.Titan.Controllers.DistributedProperties;
using Weltezo.Titan.Controllers.Entities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using Weltezo.Acw.UsbExpert;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// Controller for tigger mappings
    /// </summary>
    [MenuProvider("Triggers", DefaultHandle = "TriggerMappingHandle")]
    public class TriggersController : EntityStoreBackedController<DistributedTriggerMapping, TriggerMappingHandle, TriggerMappingStateInfo>
    {
        /// <summary>
        /// Trigger mapping entity type constant
        /// </summary>
        public const string EntityType = "TriggerMapping";

        #region Fields

        /// <summary>
        /// Gets the trigger factory
        /// </summary>
        protected TriggerFactory Factory { get; set; }

        /// <summary>
        /// Gets the internal handle controller
        /// </summary>
        protected HandleController Handles
        {
            get
            {
                return this.handleController;
            }
        }
        /// <summary>
        /// Gets the panel item decoder.
        /// </summary>
        protected PanelItemDecoder Panel { get; set; }

        /// <summary>
        /// Gets or sets the distributed properties controller.
        /// </summary>
        protected DistributedPropertiesController DistributedProperties { get; set; }

        #region ConverterObjects

        /// <summary>
        /// Converter used for channel values
        /// </summary>
        [MenuPropertyConverter("ChannelConverter")]
        private readonly IntConverter channelConverter = new IntConverter();

        #endregion

        #endregion


        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="handles">The handle controller</param>
        /// <param name="panel">Instance of the panel item decoder.</param>
        /// <param name="distributedProperties">The distributed properties.</param>
        public TriggersController(HandleController handles, PanelItemDecoder panel, DistributedPropertiesController distributedProperties)
            : base(EntityType, handles)
        {
            // The factory must exist before LoadTriggerTemplates, which loads the action templates
            // into it.
            this.Factory = new TriggerFactory();
            this.LoadTriggerTemplates();
            this.Panel = panel;
            this.DistributedProperties = distributedProperties;

            // This is a static property, so it is shared by every TriggerFactory. The handle
            // controller of the most recently constructed TriggersController is the one used.
            TriggerFactory.HandleActionFactory.Handles = handles;

            // The handle type is registered before Reset and before any mapping handles are
            // created for this controller.
            handles.RegisterHandleType("TriggerMappingHandle", typeof(TriggerMappingHandle));
            this.RegisterInterfaces();
            // Reset runs last so that RefreshProperties clears the pending trigger only after the
            // menu provider registration above.
            this.Reset();
        }

        #region IController Implementation

        /// <summary>
        /// Registers this controller instance with the binding providers,
        /// this controller object instance will be available to all bindings
        /// under the name "Triggers.Controller"
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Exposes this controller to bindings as "Triggers.Controller". The event name must
            // match the one fired by the toggle actions.
            this.Provider.RegisterProvider(this);
            this.Provider.RegisterProperty("Triggers.Controller", this);

            this.Provider.RegisterEvent("Triggers.OnEnabledChanged");
        }

        #endregion // IController Implementation

        #region IEntityController Implementation

        /// <summary>
        /// Called to refresh all the standard menu properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            // Refreshing properties drops any half-built trigger target.
            this.ClearPendingTrigger();
        }

        /// <summary>
        /// Reset to defaults
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.RefreshProperties();
        }
        #endregion

        #region IShowAware Implementation

        /// <summary>
        /// Called when the show is opened
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Factory mappings are loaded after the base show initialisation, so the entity store
            // is ready to receive them and the loop below also sees them.
            this.LoadMappingsFromAssembly(Assembly.GetExecutingAssembly(), this.Session.CreateScriptToken());

            lock (this.entitylock)
            {
                // ToList takes a snapshot because DeleteItem below removes from Entities while the
                // loop is still running. Enumerating the live collection would throw once an item
                // is removed.
                foreach (var mapping in this.GetMappings().ToList())
                {
                    mapping.ArmOrDisarmTriggers();
                    // This runs after LoadMappingsFromAssembly above. Any mapping with this
                    // factory id is removed on every show open, even one the factory load has just
                    // added or upgraded. It is still armed or disarmed first.
                    if (mapping.FactoryId == "6d89284d-59b1-4965-83ac-ede557e9b10b")
                    {
                        this.DeleteItem(this.Session.CreateScriptToken(), mapping.TitanId);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads the trigger templates that define elements available in 
        /// creating custom triggers
        /// </summary>
        public void LoadTriggerTemplates()
        {
            using (Stream factoryMappingsXmlStream = Assembly.GetAssembly(typeof(TriggersController))
                                      .GetManifestResourceStream(Settings.Default.triggerTemplates))
            {
                // A missing template resource throws from the constructor, so the controller
                // cannot be created without it.
                if (factoryMappingsXmlStream == null)
                {
                    throw new System.InvalidOperationException("Unable to load trigger actions! The resource template does not exist.");
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(factoryMappingsXmlStream);

                // Only a root element named triggerTemplates is selected. With any other root,
                // null is passed on.
                this.Factory.LoadActionTemplates(doc.SelectSingleNode("triggerTemplates"));
            }
        }

        /// <summary>
        /// Get an list of Titan IDs of trigger mappings
        /// </summary>
        /// <returns>The trigger mapping IDs</returns>
        public IEnumerable<int> GetMappingIds()
        {
            // Returns the live key collection, not a copy. Code that deletes while enumerating
            // must snapshot it first, as InitialiseShow does.
            return this.Entities.Keys;
        }

        /// <summary>
        /// Get an list of trigger mappings
        /// </summary>
        /// <returns>The list of trigger mappings</returns>
        public IEnumerable<DistributedTriggerMapping> GetMappings()
        {
            return this.Entities.Values;
        }

        /// <summary>
        /// Gets a trigger mapping by ID
        /// </summary>        
        /// <param name="id">The ID of the trigger mapping</param>
        /// <returns>The trigger mapping</returns>
        public DistributedTriggerMapping GetMapping(int id)
        {
            lock (this.entitylock)
            {
                DistributedTriggerMapping entity;
                // An unknown id returns null.
                this.Entities.TryGetValue(id, out entity);
                return entity;
            }
        }

        /// <summary>
        /// Event when the mappings list is changed
        /// </summary>
        public event EventHandler MappingsChanged;

        /// <summary>
        /// Fires the MappingsChanged event
        /// </summary>
        protected void OnMappingsChanged()
        {
            // Raised after items are created or deleted and on ConfirmNameChange. Without
            // subscribers it is a no-op.
            if (this.MappingsChanged != null)
            {
                this.MappingsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the mapping is a factory mapping (true) or a user mapping (false)
        /// </summary>
        /// <param name="mappingId">The mapping ID</param>
        /// <param name="propertyId">The return property</param>
        [MenuAction("GetIsUserMapping", typeof(IntStringHandler))]
        public void GetIsUserMapping(int mappingId, string propertyId)
        {
            bool result = false;
            DistributedTriggerMapping mapping;
            if (this.Entities.TryGetValue(mappingId, out mapping))
            {
                // An unknown id reports false, the same as a factory mapping.
                result = !mapping.Factory;
            }
            this.Provider.SetProperty(propertyId, result);
        }

        /// <summary>
        /// Gets the mapping name.
        /// </summary>
        /// <param name="mappingId">The mapping ID.</param>
        /// <param name="propertyId">The property identifier.</param>
        [MenuAction("GetMappingName", typeof(IntStringHandler))]
        public void GetMappingName(int mappingId, string propertyId)
        {
            // An unknown id reports an empty name.
            string result = string.Empty;
            DistributedTriggerMapping mapping;
            if (this.Entities.TryGetValue(mappingId, out mapping))
            {
                result = mapping.Legend;
            }
            this.Provider.SetProperty(propertyId, result);
        }

        /// <summary>
        /// Sets the mapping name.
        /// </summary>
        /// <param name="mappingId">The mapping ID.</param>
        /// <param name="name">The name.</param>
        [MenuAction("SetMappingName", "Set Trigger Mapping Legend")]
        public void SetMappingName(int mappingId, string name)
        {
            DistributedTriggerMapping mapping;
            if (this.Entities.TryGetValue(mappingId, out mapping))
            {
                // Factory mappings keep their legend, and unknown ids are ignored. The edit token
                // is scoped to this mapping's Legend property. MappingsChanged is not raised here;
                // ConfirmNameChange raises it.
                if (!mapping.Factory)
                {
                    this.SetLegend(this.Session.CreatePropertyEditToken(mappingId, "Legend"), mappingId, name);
                }
            }
        }

        /// <summary>
        /// Confirms the name change.
        /// </summary>
        [MenuAction("ConfirmNameChange", typeof(VoidHandler))]
        public void ConfirmNameChange()
        {
            // Listeners learn about a rename only when this is called, not on each SetMappingName.
            OnMappingsChanged();
        }

        /// <summary>
        /// Determines whether the name has been used
        /// </summary>
        /// <param name="name">Name in question</param>
        /// <param name="property">The return property</param>
        [MenuAction("GetIsNameUsed", typeof(StringStringHandler))]
        public void IsNameUsed(string name, string property)
        {
            this.Provider.SetProperty(property, this.IsNameUsed(name));
        }

        /// <summary>
        /// Determines whether the name has been used
        /// </summary>
        /// <param name="name">Name in question</param>
        [MenuAction("IsNameUsed", typeof(TestStringHandler))]
        public bool IsNameUsed(string name)
        {
            // The comparison is exact and case sensitive, and factory mapping legends count as
            // used.
            return this.Entities.Values.Any((DistributedTriggerMapping p) => p.Legend == name);
        }

        /// <summary>
        /// Determines whether this is a valid name.
        /// </summary>
        /// <param name="name">Name in question</param>
        /// <param name="property">The return property</param>
        [MenuAction("GetIsNameValid", typeof(StringStringHandler))]
        public void IsNameValid(string name, string property)
        {
            this.Provider.SetProperty(property, this.IsNameValid(name));
        }

        /// <summary>
        /// Determines whether this is a valid name.
        /// </summary>
        /// <param name="name">Name in question</param>
        [MenuAction("IsNameValid", typeof(TestStringHandler))]
        public bool IsNameValid(string name)
        {
            // Null and empty names are invalid, and so are names already used. Whitespace-only
            // names pass.
            return !string.IsNullOrEmpty(name) && !this.IsNameUsed(name);
        }

        /// <summary>
        /// Adds a new trigger mapping
        /// </summary>
        /// <param name="name">User defined mapping name</param>
        /// <param name="sourceId">Optional source mapping Id to copy</param>
        [MenuAction("AddMapping", "Add Trigger Mapping")]
        public void AddMapping(string name, int sourceId)
        {
            // One script token covers creating or copying the entity and setting its legend.
            AcwTransactionToken token = this.Session.CreateScriptToken();

            // A source that exists is copied, and its enabled state is not set here. Any other id,
            // such as -1, creates a blank mapping that is enabled for this client only. The name
            // is not validated here, so callers check IsNameValid first.
            if (this.Store.DoesItemExist(EntityType, sourceId))
            {
                var newId = this.Store.CopyEntity(token, EntityType, sourceId);
                this.SetLegend(token, newId, name);
            }
            else
            {
                var newId = this.Store.CreateEntity(token, EntityType);
                this.SetLegend(token, newId, name);

                lock (this.entitylock)
                {
                    this.GetItem(newId).SetEnabled(this.Session.ClientId, true, this.Store, token);
                }
            }
        }

        /// <summary>
        /// Deletes a trigger mapping
        /// </summary>
        /// <param name="mappingId">The mapping ID</param>
        [MenuAction("DeleteMapping", "Delete Trigger Mapping")]
        public void DeleteMapping(int mappingId)
        {
            var mapping = this.GetMapping(mappingId);
            if (mapping != null)
            {
                // Factory mappings cannot be deleted. Unknown ids are ignored.
                if (!mapping.Factory)
                {
                    this.DeleteItem(this.Session.CreateToken(), mappingId);

                    // Clears the selection when the selected mapping is the one deleted, so
                    // SelectedMappingId never names a removed entity through this path.
                    if (this.SelectedMappingId == mappingId)
                    {
                        this.SelectedMappingId = -1;
                    }
                }
            }
        }

        #region SelectedMapping

        /// <summary>
        /// The "SelectedMappingId" menu property
        /// This is the currently selected mapping's ID or -1 if no mapping is 
        /// selected
        /// </summary>
        [MenuProperty("SelectedMappingId", false)]
        private readonly MenuProperty<int> selectedMappingId = new MenuProperty<int>(-1);
        /// <summary>
        /// Gets or sets the "SelectedMappingId" menu property
        /// This is the currently selected mapping's ID or -1 if no mapping is 
        /// selected
        /// </summary>
        public int SelectedMappingId
        {
            get { return this.selectedMappingId.Value; }
            set { this.selectedMappingId.Value = value; }
        }
        /// <summary>
        /// Responds to changes of the "SelectedMappingId" menu property
        /// This method is called when the menu property is changed by any
        /// user including this controller instance
        /// </summary>
        /// <param name="sender">Menu property object triggering the call</param>
        /// <param name="args">Event arguments</param>
        [MenuPropertyChanged("SelectedMappingId")]
        private void SelectedMappingIdChanged(object sender, EventArgs args)
        {
            // When the new id resolves to no mapping, including -1, the selected trigger is kept
            // as it is. A trigger that is not in the newly selected mapping is cleared.
            if (this.SelectedMapping != null)
            {
                if (!this.SelectedMapping.Contains(this.SelectedTrigger))
                {
                    this.SelectedTrigger = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected trigger mapping.
        /// </summary>
        public DistributedTriggerMapping SelectedMapping
        {
            get
            {
                lock (this.entitylock)
                {
                    DistributedTriggerMapping mapping = null;
                    // An id that is no longer in the store gives null even though
                    // SelectedMappingId is not -1.
                    this.Entities.TryGetValue(this.SelectedMappingId, out mapping);
                    return mapping;
                }
            }
            set
            {
                // A null mapping is stored as -1, the "no selection" value.
                this.SelectedMappingId = (value == null) ? -1 : value.TitanId;
            }
        }

        /// <summary>
        /// Selects a mapping by name
        /// </summary>
        /// <param name="name">The mapping name</param>
        [MenuAction("SelectMappingByName", typeof(StringHandler))]
        public void SelectMappingByName(string name)
        {
            // FirstOrDefault over KeyValuePair returns a default pair when no legend matches, and
            // its Value is null. The setter then turns null into -1, so an unknown name clears the
            // selection instead of throwing. If several mappings share the name, the first in
            // dictionary enumeration order wins.
            this.SelectedMapping = this.Entities.Where((KeyValuePair<int, DistributedTriggerMapping> p) => p.Value.Legend == name).FirstOrDefault().Value;
        }

        /// <summary>
        /// Selects a mapping by ID
        /// </summary>
        /// <param name="id">The mapping ID</param>
        [MenuAction("SelectMappingById", typeof(IntHandler))]
        public void SelectMappingById(int id)
        {
            // An unknown id clears the selection rather than keeping the previous one.
            if (this.Entities.ContainsKey(id))
            {
                this.SelectedMappingId = id;
            }
            else
            {
                this.SelectedMappingId = -1;
            }
        }

        /// <summary>
        /// Selects the next mapping in order
        /// Reverse order if step is negative
        /// </summary>
        /// <param name="step">Number of steps forward</param>
        [MenuAction("SelectNextMapping", typeof(FloatHandler))]
        public void SelectNextMapping(float step)
        {
            // The float step is truncated toward zero. 1.9 moves one item, and -0.5 becomes 0,
            // which reselects the current mapping.
            var newItem = GetNextItem<DistributedTriggerMapping>(this.Entities.Values, this.SelectedMapping, (int)step, DistributedTriggerMapping.DefaultComparer);

            if (newItem != null)
            {
                this.SelectedMappingId = newItem.TitanId;
            }
        }

        /// <summary>
        /// Gets the next item.
        /// </summary>
        /// <typeparam name="T">Type of object being handled</typeparam>
        /// <param name="items">The collection of items to enumerate</param>
        /// <param name="selected">The currently selected item</param>
        /// <param name="step">The step.</param>
        /// <param name="comparison">Comparison used for ordering</param>
        /// <returns>The next item in the collection</returns>
        public static T GetNextItem<T>(IEnumerable<T> items, T selected, int step, IComparer<T> comparison)
        {
            // The items are ordered with the given comparer, so the step walks that order and not
            // the dictionary order.
            IEnumerable<T> orderedItems = items.OrderBy(m => m, comparison);

            // A negative step walks the reversed order with the step made positive. For example,
            // -2 on A,B,C,D from D gives B.
            if (step < 0)
            {
                orderedItems = orderedItems.Reverse();
                step *= -1;
            }

            // Skips up to the selected item and then step further, so step 0 returns the selected
            // item itself. On A,B,C from B, step 1 gives C.
            var newItem = orderedItems
                .SkipWhile(m => !object.Equals(m, selected))
                .Skip(step)
                .FirstOrDefault();

            // Running past the end clamps to the last item in the walking direction rather than
            // wrapping. Step 5 from B on A,B,C gives C, and step -5 gives A. When nothing is
            // selected, SkipWhile consumes everything, so a forward step lands on the last item
            // and a backward step on the first. An empty collection returns default.
            if (newItem == null)
            {
                newItem = orderedItems.LastOrDefault();
            }

            return newItem;
        }

        /// <summary>
        /// Clear the selected mapping
        /// </summary>
        [MenuAction("ClearSelectedMapping", typeof(VoidHandler))]
        public void ClearSelectedMapping()
        {
            this.SelectedMappingId = -1;
        }

        #endregion

        #region Add New Trigger

        /// <summary>
        /// The "PendingTriggerTarget" Menu property.
        /// This is a description of a target parameter
        /// </summary>
        [MenuProperty("PendingTriggerTarget", false)]
        private readonly MenuProperty<TriggerTargetData> pendingTriggerTarget = new MenuProperty<TriggerTargetData>(null);
        /// <summary>
        /// Gets and Sets the "PendingTriggerTarget" menu property
        /// This is a description of a target parameter                
        /// </summary>
        public TriggerTargetData PendingTriggerTarget
        {
            get { return this.pendingTriggerTarget.Value; }
            set { this.pendingTriggerTarget.Value = value; }
        }

        /// <summary>
        /// Clears the member variable PendingTriggerTarget.
        /// </summary>
        [MenuAction("ClearPendingTrigger", typeof(VoidHandler))]
        public void ClearPendingTrigger()
        {
            this.PendingTriggerTarget = null;
        }

        /// <summary>
        /// Gets the target description.
        /// </summary>
        /// <param name="data">The data obtained from the target TriggerTargetData.</param>
        /// <param name="propertyId">The property identifier.</param>
        [MenuAction("GetTargetDescription", typeof(TriggerTargetDataStringHandler))]
        public void GetTargetDescription(TriggerTargetData data, string propertyId)
        {
            // A null target is described as an empty string.
            this.Provider.SetProperty(propertyId, data == null ? string.Empty : data.GetDescription());
        }

        /// <summary>
        /// Gets the target action type.
        /// </summary>
        /// <param name="data">The data obtained from the target TriggerTargetData.</param>
        /// <param name="propertyId">The property identifier.</param>
        [MenuAction("GetTargetActionType", typeof(TriggerTargetDataStringHandler))]
        public void GetTargetActionType(TriggerTargetData data, string propertyId)
        {
            // A null target reports the Action type.
            this.Provider.SetProperty(propertyId, data == null ? TriggerTypes.Action : data.Type);
        }

        /// <summary>
        /// Sets the pending Target Hardware like Panel Buttons / X keys.
        /// </summary>
        /// <param name="keyClass">The change key class.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="keyGroup">The change key group.</param>
        /// <param name="keyIndex">The change key index.</param>
        /// <param name="keyName">The change key name</param>
        [MenuAction("SetPendingTargetHardware", (string)null)]
        public void SetPendingTargetHardware(string keyClass, MenuEventTypes eventType, string keyGroup, int keyIndex, string keyName)
        {
            TriggerTypes type = TriggerTypes.Binary;
            // A Level event becomes a Level trigger. Every other event type, including unknown
            // ones, becomes Binary.
            if (eventType == MenuEventTypes.OnFaderChange)
            {
                type = TriggerTypes.Level;
            }
            else
            {
                type = TriggerTypes.Binary;
            }

            var targetData = new HardwareTriggerTargetData()
            {
                Type = type,
                KeyClass = keyClass,
                KeyGroup = keyGroup,
                KeyIndex = keyIndex,
                DescriptionText = keyName
            };

            this.PendingTriggerTarget = targetData;

            // Hardware targets always offer the stimuli registered under "Hardware". The pending
            // handle action list is not changed here.
            this.PendingActionStimuli = this.Factory.GetStimulusTypes("Hardware").Select(p => p.ToString()).ToList();
        }

        /// <summary>
        /// List property of Target action Id's that are valid for the pending 
        /// trigger target
        /// </summary>
        [MenuProperty("PendingTargetHandleActions", false)]
        private readonly MenuProperty<ICollection<string>> actionList = new MenuProperty<ICollection<string>>(new List<string>());
        /// <summary>
        /// Gets or sets action list
        /// </summary>
        public ICollection<string> PendingTargetHandleActions
        {
            get { return this.actionList.Value; }
            set { this.actionList.Value = value; }
        }

        /// <summary>
        /// List property of action stimuli Id's that are valid for the pending 
        /// trigger target action
        /// </summary>
        [MenuProperty("PendingActionStimuli", false)]
        private readonly MenuProperty<ICollection<string>> stimuliList = new MenuProperty<ICollection<string>>(new List<string>());
        /// <summary>
        /// Gets or sets stimuli list
        /// </summary>
        public ICollection<string> PendingActionStimuli
        {
            get { return this.stimuliList.Value; }
            set { this.stimuliList.Value = value; }
        }

        /// <summary>
        /// Refreshes the stimulus page when the list changes.
        /// </summary>
        [MenuAction("RefreshStimulusPage", (string)null)]
        public void RefreshStimulusPage()
        {
            string defaultValue = this.Provider.GetPropertyValue("Triggers.Add.SetStimulus.Common.StimulusType") as string;

            // A stored stimulus type not offered for the current target is replaced by the first
            // offered one. An empty list stores null.
            if (!this.PendingActionStimuli.Contains(defaultValue))
            {
                this.Provider.SetProperty("Triggers.Add.SetStimulus.Common.StimulusType", this.PendingActionStimuli.FirstOrDefault());
            }
        }

        /// <summary>
        /// Sets the pending target handle.
        /// </summary>
        /// <param name="handle">The target handle.</param>
        [MenuAction("SetPendingTargetHandle", typeof(ItemHandleHandler))]
        public void SetPendingTargetHandle(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            // Only Titan item handles can be trigger targets. Any other handle is ignored without
            // changing the pending state.
            if (handle is ITitanItemHandle)
            {
                var targetData = new HandleTriggerTargetData()
                {
                    TargetHandle = handle,
                };

                var actions = this.Factory.GetActions(handle).Select(p => p.Id).ToList();

                if (handle is ScaleableMasterHandle)
                {
                    if (((ScaleableMasterHandle)handle).Master.Type != Acw.Titan.AcwMasterType.BPMMaster)
                    {
                        // The PioneerDJBPM action is only offered when the handle is a scaleable
                        // master of the BPMMaster type. Every other master has it removed.
                        actions = actions.Where(a => a != "PioneerDJBPM").ToList();
                    }
                }

                // A handle with no usable actions does not become the pending target. The previous
                // target and action list stay in place.
                if (actions.Count > 0)
                {
                    this.PendingTargetHandleActions = actions;
                    this.PendingTriggerTarget = targetData;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified handle is the pending trigger target.
        /// </summary>
        /// <param name="handle">The handle to test.</param>
        [MenuAction("IsTargetHandle", typeof(PlaybackController.HandleTestHandler))]
        public bool IsTargetHandle(Handle handle)
        {
            // Hardware targets never match a handle.
            return this.PendingTriggerTarget != null && this.PendingTriggerTarget is HandleTriggerTargetData &&
                ((HandleTriggerTargetData)this.PendingTriggerTarget).TargetHandle == handle;
        }

        /// <summary>
        /// Sets the pending target action.
        /// </summary>
        /// <param name="actionId">The action Id.</param>
        [MenuAction("SetPendingTargetAction", typeof(StringHandler))]
        public void SetPendingTargetAction(string actionId)
        {
            // The pending target must be a handle target set by SetPendingTargetHandle. A hardware
            // target here fails the cast below. The action id is stored even when it is null or
            // unknown, but the trigger type and stimulus list only change when a template is
            // found.
            if (this.PendingTriggerTarget != null)
            {
                ((HandleTriggerTargetData)this.PendingTriggerTarget).ActionId = actionId;
                if (actionId != null)
                {
                    TriggerActionTemplate actionDetails = this.Factory.GetAction(
                        ((HandleTriggerTargetData)this.PendingTriggerTarget).TargetHandle, actionId);
                    if (actionDetails != null)
                    {
                        this.PendingTriggerTarget.Type = actionDetails.Type;
                        this.PendingActionStimuli = this.Factory.GetStimulusTypes(actionDetails.Id).Select(p => p.ToString()).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Gets default action identifier.
        /// </summary>
        /// <param name="propertyName">Name of the property to set.</param>
        [MenuAction("GetDefaultActionId", typeof(StringHandler))]
        public void GetDefaultActionId(string propertyName)
        {
            var defaultValue = this.Provider.GetPropertyValue(propertyName) as string;

            // The same rule applies to actions. A stored action id not valid for the pending
            // handle is replaced by the first valid one, or null when there is none.
            if (!this.PendingTargetHandleActions.Contains(defaultValue))
            {
                this.Provider.SetProperty(propertyName, this.PendingTargetHandleActions.FirstOrDefault());
            }
        }

        /// <summary>
        /// Determines if there is a valid target selected
        /// </summary>
        [MenuAction("ValidTargetSelected", typeof(TestHandler))]
        public bool ValidTargetSelected()
        {
            return this.PendingTriggerTarget != null;
        }

        /// <summary>
        /// A function to create a GPIO Stimulus Event for testing adding
        /// a GPIO trigger without having to connect the GPIO hardware
        /// </summary>
        /// <param name="group">The String for the group which should be
        ///                     one of GPIOStimulusAdaptor.GPIO_PORT_GROUPS</param>
        /// <param name="pin">The pin number</param>
        /// <param name="value">The state or level of the pin</param>
        /// <returns>A GPIOChangeEvent class that can be passed to Fire()</returns>        
        [MenuAction("EncodeGPIOStimulus", typeof(EncodeGPIOEventHandler))]
        public GPIOChangeEvent EncodeGPIOStimulus(String group, int pin, float value)
        {
            return new GPIOChangeEvent()
            {
                PortGroup = group,
                Pin = pin,
                IOState = (value > 0.0F)
            };
        }

        /// <summary>
        /// Decodes the gpio stimulus into properties that can be used
        /// to setup a trigger of the type GPIO Indicator
        /// </summary>
        /// <param name="stimulus">The stimulus.</param>
        /// <param name="groupProperty">The property representing the GPIO Port Group</param>
        /// <param name="pinProperty">The property representing the GPIO Port Pin</param>
        /// <param name="minValueProperty">The property representing the proposed min value (based on group)</param>
        /// <param name="maxValueProperty">The property representing the proposed max value (based on group)</param>
        /// <param name="thresholdProperty">The property representing the threshold value (based on group)</param>
        /// <param name="levelProperty">The property representing the state of the pin</param>
        [MenuAction("DecodeGPIOStimulus", typeof(DecodeGPIOStimulusHandler))]
        public void DecodeGPIOStimulus(Stimulus stimulus,
                                        string groupProperty, string pinProperty, string levelProperty,
                                        string minValueProperty, string maxValueProperty, string thresholdProperty)
        {
            var resolvedStimulus = stimulus as GPIOChangeEvent;

            if (resolvedStimulus != null)
            {
                Provider.SetProperty(groupProperty, resolvedStimulus.PortGroup);
                Provider.SetProperty(pinProperty, resolvedStimulus.Pin);
                // The pin state is written as 1 or 0, not as a boolean.
                Provider.SetProperty(levelProperty, resolvedStimulus.IOState ? 1 : 0);

                int min, max;
                GPIOStimulusAdaptor.GetDefaultRanges(resolvedStimulus.PortGroup, false, out min, out max);
                // A negative bound means no default for this port group, and the property keeps
                // its current value.
                if (min >= 0)
                {
                    Provider.SetProperty(minValueProperty, min);
                }
                if (max >= 0)
                {
                    Provider.SetProperty(maxValueProperty, max);
                }
            }
        }

        /// <summary>
        /// Checks if midi command has a value.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="propertyId">The property identifier.</param>
        [MenuAction("GetMidiCommandHasValue", typeof(PanelMidiCommandsStringHandler))]
        public void GetMidiCommandHasValue(PanelMidiCommands command, string propertyId)
        {
            bool result = true;
            switch (command)
            {
                case PanelMidiCommands.Start:
                case PanelMidiCommands.Continue:
                case PanelMidiCommands.Stop:
                case PanelMidiCommands.TimeCodeQuarterFrame:
                    // These four commands report no value, and every other command reports true.
                    result = false;
                    break;
                default:
                    result = true;
                    break;
            }

            this.Provider.SetProperty(propertyId, result);
        }

        /// <summary>
        /// Decodes the MIDI stimulus.
        /// </summary>
        /// <param name="stimulus">The stimulus.</param>
        /// <param name="channelProperty">The channel property.</param>
        /// <param name="commandProperty">The command property.</param>
        /// <param name="valueProperty">The value property.</param>
        /// <param name="levelProperty">The level property.</param>
        /// <param name="minValueProperty">The minimum value property.</param>
        /// <param name="maxValueProperty">The maximum value property.</param>
        /// <param name="thresholdProperty">The threshold property.</param>
        [MenuAction("DecodeMidiStimulus", typeof(DecodeMidiStimulusHandler))]
        public void DecodeMidiStimulus(Stimulus stimulus,
                                            string channelProperty, string commandProperty, string valueProperty,
                                            string levelProperty,
                                            string minValueProperty, string maxValueProperty, string thresholdProperty)
        {
            var resolvedStimulus = stimulus as MidiEvent;

            if (resolvedStimulus != null)
            {
                this.Provider.SetProperty(channelProperty, (int)resolvedStimulus.Command.Channel);
                var command = (PanelMidiCommands)resolvedStimulus.Command.Command;
                // Note on, note off and aftertouch are all shown to the user as the single Note
                // command, so one trigger form covers them.
                if (command == PanelMidiCommands.NoteOff || command == PanelMidiCommands.NoteOn || command == PanelMidiCommands.Aftertouch)
                {
                    command = PanelMidiCommands.Note;
                }
                this.Provider.SetProperty(commandProperty, command);
                this.Provider.SetProperty(valueProperty, MidiStimulusAdaptor.GetValue(resolvedStimulus.Command));

                int min, max;
                // The default range is looked up from the original command, not the collapsed Note
                // value set above. Note on and aftertouch can therefore still propose different
                // ranges.
                MidiStimulusAdaptor.GetDefaultRanges(resolvedStimulus.Command.Command, out min, out max);
                // A negative min or max means the adaptor offers no default, and the existing
                // property value is left untouched.
                if (min >= 0)
                {
                    Provider.SetProperty(minValueProperty, min);
                }
                if (max >= 0)
                {
                    Provider.SetProperty(maxValueProperty, max);
                }

                this.Provider.SetProperty(levelProperty, MidiStimulusAdaptor.GetRawLevel(resolvedStimulus.Command));
            }
        }

        /// <summary>
        /// Gets a list of the available DMX ports
        /// </summary>
        [MenuAction("GetAvailableDmxPorts", typeof(MenuItemsHandler))]
        public List<MenuItem> GetAvailableDmxPorts()
        {
            // The menu item id is "panel index, space, port index", for example "2 1". The label
            // replaces every case-sensitive "Panel" in the panel name with "Port" and appends the
            // port letter. Tag carries the port info that SelectDmxPort reads back.
            return this.Panel.GetDmxPorts().Select((PanelItemDecoder.DmxPortInfo i) =>
                new MenuItem(string.Format("{0} {1}", i.PanelInfo.Index, i.PanelPortIndex), string.Empty, string.Format("{0} {1}", i.PanelInfo.Name.Replace("Panel", "Port"), i.Letter))
                {
                    Tag = i
                }).ToList();
        }

        /// <summary>
        /// A handler to update the local properties from DMX Port Selection
        /// </summary>      
        /// <param name="selectedItem">The selected DMX Port</param>
        /// <param name="panelIdProperty">The property to update the Panel Id</param>
        /// <param name="portIndexProperty">The property to update the Port index within the panel</param>
        /// <param name="globalPortIndexProperty">OUT: The global port index calculated as Panel Index * Max Num Ports + Index within panel</param>
        [MenuAction("SelectDmxPort", typeof(SelectDmxPortHandler))]
        public void SelectDmxPort(MenuItem selectedItem, string panelIdProperty, string portIndexProperty, string globalPortIndexProperty)
        {
            // selectedItem must come from GetAvailableDmxPorts, because Tag is cast to
            // DmxPortInfo. Any other item makes the cast throw. The global port index is taken
            // from the decoder as it is, not computed here.
            this.Provider.SetProperty(panelIdProperty, ((PanelItemDecoder.DmxPortInfo)selectedItem.Tag).PanelInfo.PanelId);
            this.Provider.SetProperty(portIndexProperty, ((PanelItemDecoder.DmxPortInfo)selectedItem.Tag).PanelPortIndex);
            this.Provider.SetProperty(globalPortIndexProperty, ((PanelItemDecoder.DmxPortInfo)selectedItem.Tag).GlobalPortIndex);
        }

        /// <summary>
        /// Decodes the DMX stimulus.
        /// </summary>
        /// <param name="stimulus">The stimulus.</param>
        /// <param name="addressProperty">The address property.</param>
        /// <param name="panelIndexProperty">The panel index property.</param>
        /// <param name="portIndexProperty">The port index property.</param>
        /// <param name="levelProperty">The level property.</param>
        /// <param name="thresholdProperty">The threshold property.</param>
        [MenuAction("DecodeDmxStimulus", typeof(DecodeDmxStimulusHandler))]
        public void DecodeMidiStimulus(Stimulus stimulus,
                                            string addressProperty, 
                                            string panelIndexProperty, string portIndexProperty,
                                            string levelProperty,
                                            string thresholdProperty)
        {
            var resolvedStimulus = stimulus as DmxChangeEvent;

            if (resolvedStimulus != null)
            {
                this.Provider.SetProperty(panelIndexProperty, resolvedStimulus.PanelId);
                this.Provider.SetProperty(portIndexProperty, resolvedStimulus.PortIndex);
                // The stimulus address is zero based but shown one based, so raw address 0 appears
                // to the user as 1.
                this.Provider.SetProperty(addressProperty, resolvedStimulus.Address.Address + 1);

                this.Provider.SetProperty(levelProperty, resolvedStimulus.RawLevel);
            }
        }

        /// <summary>
        /// Decodes the S aCN stimulus.
        /// </summary>
        /// <param name="stimulus">The stimulus.</param>
        /// <param name="addressProperty">The address property.</param>
        /// <param name="universeProperty">The universe property.</param>
        /// <param name="levelProperty">The level property.</param>
        /// <param name="thresholdProperty">The threshold property.</param>
        [MenuAction("DecodeSAcnStimulus", typeof(DecodeSAcnStimulusHandler))]
        public void DecodeSAcnStimulus(Stimulus stimulus,
                                            string universeProperty, string addressProperty,
                                            string levelProperty,
                                            string thresholdProperty)
        {
            var resolvedStimulus = stimulus as SAcnChangeEvent;

            if (resolvedStimulus != null)
            {
                this.Provider.SetProperty(universeProperty, resolvedStimulus.Address.Universe);
                // Unlike the DMX decoder, the sACN address is written unchanged, with no +1.
                this.Provider.SetProperty(addressProperty, resolvedStimulus.Address.Address);

                this.Provider.SetProperty(levelProperty, resolvedStimulus.RawLevel);
            }
        }

        /// <summary>
        /// Decodes the audio stimulus.
        /// </summary>
        /// <param name="stimulus">The stimulus.</param>
        /// <param name="panelIndexProperty">The panel index property.</param>
        /// <param name="frequencyBandProperty">The frequency band property.</param>
        /// <param name="levelProperty">The level property.</param>
        /// <param name="thresholdProperty">The threshold property.</param>
        [MenuAction("DecodeAudioStimulus", typeof(DecodeAudioStimulusHandler))]
        public void DecodeAudioStimulus(Stimulus stimulus,
                                            string panelIndexProperty,
                                            string frequencyBandProperty,
                                            string levelProperty,
                                            string thresholdProperty)
        {
            var resolvedStimulus = stimulus as AudioBandEvent;

            if (resolvedStimulus != null)
            {
                this.Provider.SetProperty(panelIndexProperty, resolvedStimulus.PanelId);
                this.Provider.SetProperty(frequencyBandProperty, resolvedStimulus.FrequencyBand);
            }
        }

        /// <summary>
        /// Adds the GPIO trigger.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="targetData">The target data.</param>
        /// <param name="group">The group.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="invert">if set to <c>true</c> [invert].</param>
        /// <param name="useLevelMatching">if set to <c>true</c> [use level matching].</param>
        [MenuAction("AddGPIOTrigger", "Add GPIO Trigger")]
        public void AddGPIOTrigger(int mappingId, TriggerTargetData targetData,
            string group, int pin, bool invert, bool useLevelMatching)
        {
            // Unknown mappings and factory mappings are left unchanged. Target data that is
            // neither hardware nor handle data adds nothing.
            DistributedTriggerMapping patch = null;
            this.Entities.TryGetValue(mappingId, out patch);

            if (patch != null)
            {
                if (!patch.Factory)
                {
                    int min = 0;
                    int max = 255;
                    var adaptor = new GPIOStimulusAdaptor();
                    // The GPIO key depends only on group and pin. The threshold is always 0 for
                    // GPIO triggers.
                    var key = GPIOStimulusAdaptor.GetKey(group, pin);
                    // The out parameters are always assigned, so the 0 and 255 above are
                    // overwritten. invert goes into the ranges rather than into the trigger,
                    // because AddHardwareTrigger derives button inversion from min > max.
                    GPIOStimulusAdaptor.GetDefaultRanges(group, invert, out min, out max);

                    if (targetData is HardwareTriggerTargetData)
                    {
                        this.AddHardwareTrigger(patch, (HardwareTriggerTargetData)targetData, key, adaptor, min, max, 0, useLevelMatching);
                    }
                    else if (targetData is HandleTriggerTargetData)
                    {
                        this.AddHandleTrigger(patch, (HandleTriggerTargetData)targetData, key, adaptor, min, max, 0, useLevelMatching);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the MIDI trigger.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="targetData">The target data.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="panelCommand">The panel command.</param>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="useLevelMatching">if set to <c>true</c> [use level matching].</param>
        [MenuAction("AddMidiTrigger", "Add MIDI Trigger")]
        public void AddMidiTrigger(int mappingId, TriggerTargetData targetData,
            int channel, PanelMidiCommands panelCommand, int value,
            int min, int max, int threshold, bool useLevelMatching)
        {
            DistributedTriggerMapping patch = null;
            this.Entities.TryGetValue(mappingId, out patch);

            if (patch != null)
            {
                if (!patch.Factory)
                {
                    var adaptor = new MidiStimulusAdaptor();
                    // The MIDI key combines command, channel and value. Range and threshold come
                    // from the caller, not from adaptor defaults.
                    var key = adaptor.GetKey(panelCommand, channel, value);

                    if (targetData is HardwareTriggerTargetData)
                    {
                        this.AddHardwareTrigger(patch, (HardwareTriggerTargetData)targetData, key, adaptor, min, max, threshold, useLevelMatching);
                    }
                    else if (targetData is HandleTriggerTargetData)
                    {
                        this.AddHandleTrigger(patch, (HandleTriggerTargetData)targetData, key, adaptor, min, max, threshold, useLevelMatching);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the DMX trigger.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="targetData">The target data.</param>
        /// <param name="panelIndex">Index of the panel.</param>
        /// <param name="portIndex">Index of the port.</param>
        /// <param name="address">The address.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="useLevelMatching">if set to <c>true</c> [use level matching].</param>
        [MenuAction("AddDmxTrigger", "Add DMX Trigger")]
        public void AddDmxTrigger(int mappingId, TriggerTargetData targetData,
            int panelIndex, int portIndex, int address,
             int threshold, bool useLevelMatching)
        {
            DistributedTriggerMapping patch = null;
            this.Entities.TryGetValue(mappingId, out patch);

            if (patch != null)
            {
                if (!patch.Factory)
                {
                    var adaptor = new DmxStimulusAdaptor();
                    var key = DmxStimulusAdaptor.GetKey(panelIndex, portIndex, address);

                    if (targetData is HardwareTriggerTargetData)
                    {
                        // DMX triggers always use the full 0 to 255 range, and only the threshold
                        // comes from the caller.
                        this.AddHardwareTrigger(patch, (HardwareTriggerTargetData)targetData, key, adaptor, 0, 255, threshold, useLevelMatching);
                    }
                    else if (targetData is HandleTriggerTargetData)
                    {
                        this.AddHandleTrigger(patch, (HandleTriggerTargetData)targetData, key, adaptor, 0, 255, threshold, useLevelMatching);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the s aCN trigger.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="targetData">The target data.</param>
        /// <param name="universe">The universe.</param>
        /// <param name="address">The address.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="useLevelMatching">if set to <c>true</c> [use level matching].</param>
        [MenuAction("AddSAcnTrigger", "Add sACN Trigger")]
        public void AddSAcnTrigger(int mappingId, TriggerTargetData targetData,
            int universe, int address,
             int threshold, bool useLevelMatching)
        {
            DistributedTriggerMapping patch = null;
            this.Entities.TryGetValue(mappingId, out patch);

            if (patch != null)
            {
                if (!patch.Factory)
                {
                    var adaptor = new SAcnStimulusAdaptor();
                    var key = SAcnStimulusAdaptor.GetKey(universe, address);

                    if (targetData is HardwareTriggerTargetData)
                    {
                        // sACN triggers use the same fixed 0 to 255 range as DMX.
                        this.AddHardwareTrigger(patch, (HardwareTriggerTargetData)targetData, key, adaptor, 0, 255, threshold, useLevelMatching);
                    }
                    else if (targetData is HandleTriggerTargetData)
                    {
                        this.AddHandleTrigger(patch, (HandleTriggerTargetData)targetData, key, adaptor, 0, 255, threshold, useLevelMatching);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the BPM trigger.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="targetData">The target data.</param>
        /// <param name="deck">The deck.</param>
        [MenuAction("AddBPMTrigger", "Add BPM Trigger")]
        public void AddBPMTrigger(int mappingId, TriggerTargetData targetData,
            global::Weltezo.Titan.Controllers.Console.Triggers.DjTapDeckNames deck)
        {
            DistributedTriggerMapping patch = null;
            this.Entities.TryGetValue(mappingId, out patch);

            if (patch != null)
            {
                if (!patch.Factory)
                {
                    var adaptor = new DJTapStimulusAdaptor();

                    // BPM triggers only attach to handle targets, and hardware targets are
                    // ignored. The key is the deck enum name. Range, threshold and level matching
                    // are fixed.
                    if (targetData is HandleTriggerTargetData)
                    {
                        this.AddHandleTrigger(patch, (HandleTriggerTargetData)targetData, deck.ToString(), adaptor, 0, 255, 0, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the audio trigger.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="targetData">The target data.</param>
        /// <param name="panelIndex">Index of the panel.</param>
        /// <param name="frequencyBand">The frequency band.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="useLevelMatching">if set to <c>true</c> [use level matching].</param>
        [MenuAction("AddAudioTrigger", "Add Audio Trigger")]
        public void AddAudioTrigger(int mappingId, TriggerTargetData targetData,
            int panelIndex, int frequencyBand,
             int threshold, bool useLevelMatching)
        {
            DistributedTriggerMapping patch = null;
            this.Entities.TryGetValue(mappingId, out patch);

            if (patch != null)
            {
                if (!patch.Factory)
                {
                    var adaptor = new AudioStimulusAdaptor();
                    var key = AudioStimulusAdaptor.GetKey(panelIndex, frequencyBand);

                    if (targetData is HardwareTriggerTargetData)
                    {
                        // Audio triggers use the fixed 0 to 255 range, keyed by panel and
                        // frequency band.
                        this.AddHardwareTrigger(patch, (HardwareTriggerTargetData)targetData, key, adaptor, 0, 255, threshold, useLevelMatching);
                    }
                    else if (targetData is HandleTriggerTargetData)
                    {
                        this.AddHandleTrigger(patch, (HandleTriggerTargetData)targetData, key, adaptor, 0, 255, threshold, useLevelMatching);
                    }
                }
            }
        }

        private void AddHardwareTrigger(DistributedTriggerMapping patch, HardwareTriggerTargetData hardwareTriggerTargetData,
            string key, ITriggerStimulusAdaptor adaptor, int min, int max, int threshold, bool useLevelMatching)
        {
            Trigger trigger = null;
            switch (hardwareTriggerTargetData.Type)
            {
                case TriggerTypes.Binary:
                    // A binary button trigger has no separate invert argument. Inversion is passed
                    // as min > max, so callers express invert through the order of the range. For
                    // example, min 255 and max 0 give an inverted button. The threshold only
                    // applies here, never to faders.
                    trigger = TriggerFactory.CreatePanelButtonTrigger(adaptor, hardwareTriggerTargetData.KeyClass, hardwareTriggerTargetData.KeyGroup, hardwareTriggerTargetData.KeyIndex, min > max, threshold);
                    break;
                case TriggerTypes.Level:
                    // Level triggers take the range and level-matching flag but not the threshold.
                    trigger = TriggerFactory.CreatePanelFaderTrigger(adaptor, hardwareTriggerTargetData.KeyClass, hardwareTriggerTargetData.KeyGroup, hardwareTriggerTargetData.KeyIndex, min, max, useLevelMatching);
                    break;
                // Any other target type builds no trigger, so nothing is added and no error is
                // reported.
                default:
                    break;
            }
            if (trigger != null)
            {
                // Each added trigger is stored under its own fresh token.
                patch.AddTrigger(key, trigger, this.Store, this.Session.CreateToken());
            }
        }

        private void AddHandleTrigger(DistributedTriggerMapping patch, HandleTriggerTargetData data, string key, ITriggerStimulusAdaptor adaptor, int min, int max, int threshold, bool useLevelMatching)
        {
            Trigger trigger = null;
            TriggerActionTemplate actionDetails = this.Factory.GetAction(data.TargetHandle, data.ActionId);
            // An action id without a template for this handle adds nothing and reports no error.
            if (actionDetails != null)
            {
                trigger = TriggerFactory.CreateHandleActionTrigger(adaptor, data.TargetHandle, actionDetails, min, max, threshold, useLevelMatching);
            }

            if (trigger != null)
            {
                patch.AddTrigger(key, trigger, this.Store, this.Session.CreateToken());
            }
        }

        #endregion

        #region TriggersList

        /// <summary>
        /// Gets or sets the selected trigger
        /// </summary>
        public Trigger SelectedTrigger
        {
            get { return this.selectedTrigger.Value; }
            set { this.selectedTrigger.Value = value; }
        }

        /// <summary>
        /// Gets the selected trigger
        /// </summary>
        [MenuProperty("SelectedTrigger", false)]
        private readonly MenuProperty<Trigger> selectedTrigger = new MenuProperty<Trigger>(null);

        /// <summary>
        /// Selects the next trigger
        /// </summary>
        /// <param name="step">The forward movement in triggers</param>
        [MenuAction("SelectNextTrigger", typeof(FloatHandler))]
        public void SelectNextTrigger(float step)
        {
            if (this.SelectedMapping != null)
            {
                if (!this.SelectedMapping.Factory)
                {
                    // Triggers follow the same clamping rules as mappings in GetNextItem. Triggers
                    // of factory mappings cannot be stepped through.
                    var newItem = GetNextItem<Trigger>(this.SelectedMapping.GetTriggers(), this.SelectedTrigger, (int)step, Trigger.DefaultComparer);

                    if (newItem != null)
                    {
                        this.SelectedTrigger = newItem;
                    }
                }
            }
        }

        /// <summary>
        /// Selects a trigger
        /// </summary>
        /// <param name="mappingId">The mapping ID</param>
        /// <param name="trigger">The trigger real time object</param>
        [MenuAction("SelectTrigger", typeof(MappingTriggerHandler))]
        public void SelectTrigger(int mappingId, Trigger trigger)
        {
            // A trigger is only selected within the currently selected user mapping and only if
            // that mapping holds it. Every other request is ignored.
            if (mappingId == this.SelectedMappingId)
            {
                if (this.SelectedMapping != null)
                {
                    if (!this.SelectedMapping.Factory)
                    {
                        if (this.SelectedMapping.Contains(trigger))
                        {
                            this.SelectedTrigger = trigger;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the member variable SelectedTrigger.
        /// </summary>
        [MenuAction("ClearSelectedTrigger", typeof(VoidHandler))]
        public void ClearSelectedTrigger()
        {
            this.SelectedTrigger = null;
        }

        /// <summary>
        /// Determines whether the mapping contains the specified trigger.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="trigger">The trigger.</param>
        /// <param name="propertyId">The property identifier.</param>
        [MenuAction("GetMappingContainsTrigger", typeof(GetMappingContainsTriggerHandler))]
        public void GetMappingContainsTrigger(int mappingId, Trigger trigger, string propertyId)
        {
            DistributedTriggerMapping patch;
            // An unknown mapping id short-circuits to false without touching Contains.
            this.Provider.SetProperty(propertyId, this.Entities.TryGetValue(mappingId, out patch) && patch.Contains(trigger));
        }

        /// <summary>
        /// Deletes a trigger in a mapping by ID
        /// </summary>
        /// <param name="mappingId">The mapping ID of the trigger</param>
        /// <param name="trigger">The trigger</param>
        [MenuAction("DeleteTrigger", "Delete Trigger")]
        public void DeleteTrigger(int mappingId, Trigger trigger)
        {
            DistributedTriggerMapping mapping;
            if (this.Entities.TryGetValue(mappingId, out mapping))
            {
                // Triggers of factory mappings cannot be deleted.
                if (!mapping.Factory)
                {
                    mapping.DeleteTrigger(trigger, this.Store, this.Session.CreateToken());
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this mapping is enabled for the current client
        /// </summary>
        /// <param name="handle">Handle of the mapping being enabled/disabled</param>
        /// <param name="enabled">True if the mapping is enabled</param>
        [MenuAction("EnableMapping", "Turn On/Off Trigger Mapping")]
        public void EnableMapping(Handle handle, bool enabled)
        {
            TriggerMappingHandle mappingHandle = handle as TriggerMappingHandle;
            DistributedTriggerMapping mapping;
            if (mappingHandle != null)
            {
                if (this.Entities.TryGetValue(mappingHandle.TitanId, out mapping))
                {
                    // The enabled state is kept per client id, so each console turns a mapping on
                    // or off for itself. Factory mappings may be enabled and disabled too. Unlike
                    // the toggle actions, this does not fire Triggers.OnEnabledChanged.
                    mapping.SetEnabled(this.Session.ClientId, enabled, Store, this.Session.CreateToken());
                }
            }
        }

        /// <summary>
        /// Sets Whether a mapping is enabled for the current client
        /// </summary>
        /// <param name="mappingId">The mapping ID</param>
        [MenuAction("ToggleMappingEnable", "Toggle Trigger Mapping Enabled")]
        public void ToggleMappingEnable(int mappingId)
        {
            DistributedTriggerMapping mapping;
            if (this.Entities.TryGetValue(mappingId, out mapping))
            {
                // Reads and inverts this client's own enabled state, then announces the change
                // through the event registered in RegisterInterfaces.
                mapping.SetEnabled(this.Session.ClientId, !mapping.IsEnabled(this.Session.ClientId), Store, this.Session.CreateToken());
                this.Provider.FireEvent("Triggers.OnEnabledChanged", new ActionParameter[] { });
            }
        }

        /// <summary>
        /// Toggles if a mapping is enabled for the current client
        /// </summary>
        /// <param name="handle">The mapping handle</param>
        [MenuAction("ToggleMappingEnabledByHandle", "Toggle Trigger Mapping Enabled")]
        public void ToggleMappingEnabledByHandle(Handle handle)
        {
            TriggerMappingHandle mappingHandle = handle as TriggerMappingHandle;
            DistributedTriggerMapping mapping;
            if (mappingHandle != null)
            {
                if (this.Entities.TryGetValue(mappingHandle.TitanId, out mapping))
                {
                    // Same toggle as ToggleMappingEnable, addressed by handle. Handles that are
                    // not mapping handles do nothing and fire no event.
                    mapping.SetEnabled(this.Session.ClientId, !mapping.IsEnabled(this.Session.ClientId), Store, this.Session.CreateToken());
                    this.Provider.FireEvent("Triggers.OnEnabledChanged", new ActionParameter[] { });
                }
            }
        }

        /// <summary>
        /// Determines whether the specified mapping is enabled, indicates to the
        /// current client.
        /// </summary>
        /// <param name="mappingId">The mapping identifier.</param>
        /// <param name="propertyId">The property identifier.</param>
        [MenuAction("GetIsMappingEnabled", typeof(IntStringHandler))]
        public void GetIsMappingEnabled(int mappingId, string propertyId)
        {
            // An unknown mapping id reports false.
            bool value = false;
            DistributedTriggerMapping mapping;
            if (this.Entities.TryGetValue(mappingId, out mapping))
            {
                value = mapping.IsEnabled(this.Session.ClientId);
            }

            this.Provider.SetProperty(propertyId, value);
        }

        /// <summary>
        /// Determines whether the specified mapping is enabled, indicates to the
        /// current client.
        /// </summary>
        /// <param name="handle">The mapping handle.</param>
        /// <param name="propertyId">The property identifier.</param>
        [MenuAction("GetIsMappingEnabledByHandle", (string)null)]
        public void GetIsMappingEnabledByHandle(Handle handle, string propertyId)
        {
            TriggerMappingHandle mappingHandle = handle as TriggerMappingHandle;
            // A handle that is not a mapping handle leaves the property unwritten. The id-based
            // version writes false for an unknown id instead.
            if (mappingHandle != null)
            {
                bool value = false;
                DistributedTriggerMapping mapping;
                if (this.Entities.TryGetValue(mappingHandle.TitanId, out mapping))
                {
                    value = mapping.IsEnabled(this.Session.ClientId);
                }

                this.Provider.SetProperty(propertyId, value);
            }
        }

        #endregion

        /// <summary>
        /// Fires the specified stimulus.
        /// </summary>
        /// <param name="stimulus">The stimulus.</param>
        [MenuAction("Fire", typeof(StimulusHandler))]
        public void Fire(Stimulus stimulus)
        {
            // Only mappings enabled for this client see the stimulus. Every enabled mapping gets
            // it, so one input can fire triggers in several mappings.
            foreach (var mapping in this.Entities.Values.Where(m => m.IsEnabled(this.Session.ClientId)))
            {
                mapping.Fire(stimulus);
            }
        }

        #region Factory Mappings

        /// <summary>
        /// Loads the mappings from the specified targetAssembly
        /// </summary>
        /// <param name="targetAssembly">The target assembly.</param>
        /// <param name="token">The token.</param>
        private void LoadMappingsFromAssembly(Assembly targetAssembly, AcwTransactionToken token)
        {
            List<Stream> mappingsStreams = new List<Stream>();
            string libraryName = Settings.Default.triggerLibrary;

            foreach (string resourceName in targetAssembly.GetManifestResourceNames())
            {
                // This is a case-sensitive substring match, so every resource whose name contains
                // the library setting anywhere is loaded.
                if (resourceName.Contains(libraryName))
                {
                    // GetManifestResourceStream can return null. The single-stream overload logs
                    // those and skips them.
                    mappingsStreams.Add(targetAssembly.GetManifestResourceStream(resourceName));
                }
            }

            this.LoadFactoryMappings(mappingsStreams, token);
        }

        /// <summary>
        /// Loads the factory mappings.
        /// </summary>
        /// <param name="xmlMappingFiles">The XML mapping files.</param>
        /// <param name="token">The token.</param>
        protected void LoadFactoryMappings(List<Stream> xmlMappingFiles, AcwTransactionToken token)
        {
            // Factory mappings are only loaded while the distributed session is connected. A
            // disconnected console adds none.
            if (this.DistributedProperties.Session.IsConnected)
            {
                // Taken across the distributed session before any factory mapping is added or
                // upgraded, so two consoles loading the same resources do not both add the
                // mapping. If the lock is not obtained, no stream in the list is loaded this time.
                using (var lockd = this.DistributedProperties.TryGetLock(
                     token,
                     "Triggers.AssignFactoryLock",
                     true,
                     AcwLockState.WriteShare,
                     TimeSpan.FromSeconds(10),
                     TimeSpan.FromSeconds(15)))
                {
                    if (lockd.Succeeded)
                    {
                        foreach (var stream in xmlMappingFiles)
                        {
                            // Each stream is loaded and then closed in list order. A stream that
                            // fails to parse throws out of the loop, and the streams after it are
                            // not loaded.
                            this.LoadFactoryMappings(stream, token);
                            stream.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the factory mappings.
        /// </summary>
        /// <param name="mappingsXmlStream">The stream of factory mappings.</param>
        /// <param name="token">The token.</param>
        private void LoadFactoryMappings(Stream mappingsXmlStream, AcwTransactionToken token)
        {
            if (mappingsXmlStream != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(mappingsXmlStream);

                // The root element must be weltezo.mappings. Any other document is logged at
                // Information level and skipped rather than failing the load.
                XmlNode root = doc.SelectSingleNode("/weltezo.mappings");

                if (root == null)
                {
                    ExceptionManager.LogException(new Exception("Mappings root node not found in one of the streams."), TraceEventType.Information);
                    return;
                }

                // The entity lock is held across the whole document, so the existence check and
                // the add for each factory id are not interleaved with other entity changes.
                lock (this.entitylock)
                {
                    foreach (XmlNode node in root.SelectNodes("triggerMapping"))
                    {
                        XmlNode idNode = node.SelectSingleNode("@factoryId");
                        if (idNode != null)
                        {
                            string id = idNode.Value;
                            // A triggerMapping without a non-empty factoryId attribute is skipped
                            // without logging.
                            if (!string.IsNullOrEmpty(id))
                            {
                                XmlNode valueNode = node.SelectSingleNode("@version");

                                var version = new Version(0, 0);
                                if (valueNode != null)
                                {
                                    // Version.TryParse always overwrites its out argument. A
                                    // present but unparsable attribute therefore leaves version
                                    // null, not 0.0. Only a missing attribute keeps the 0.0
                                    // default.
                                    Version.TryParse(valueNode.Value, out version);
                                }

                                var exists = false;
                                foreach (var patch in this.Entities.Values)
                                {
                                    // The loop does not stop at the first match. Every entity
                                    // carrying this factory id is checked, and each older one is
                                    // upgraded.
                                    if (patch.FactoryId == id)
                                    {
                                        exists = true;

                                        // Versions compare field by field as numbers, not as text.
                                        // A stored 1.2 against a file value of 1.10 is an upgrade
                                        // because 10 > 2. An equal or lower file version leaves
                                        // the stored mapping as it is, so factory mappings are
                                        // never downgraded. A null file version never compares
                                        // greater, so it updates nothing.
                                        if (patch.FactoryVersion < version)
                                        {
                                            patch.UpdateFactory(id, version, node, this.Store, token);
                                        }
                                    }
                                }

                                // A new factory mapping is added only when no entity at all has
                                // this factory id. Reloading the same resources on each show open
                                // therefore never duplicates them.
                                if (!exists)
                                {
                                    var mapping = new DistributedTriggerMapping(this.Session.ClientId);
                                    mapping.LoadFactory(id, version, node);

                                    this.AddItemToTitanEntityStore(token, mapping);
                                }
                            }
                        }
                    }
                }
                return;
            }

            // Only reached for a null stream, because the non-null path always returns above.
            ExceptionManager.LogException(new Exception("For some reason one of the streams is null."), TraceEventType.Information);
        }
        #endregion

        #region Serialisation

        /// <summary>
        /// Gets the name of the XML node.
        /// </summary>
        public override string XmlNodeName
        {
            get
            {
                return "triggersController";
            }
        }

        /// <summary>
        /// Loads this controller from xml.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <param name="titanUpdated">Set to true when a mapping was added to the store.</param>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;
            // Rejects a null node or one not named by XmlNodeName. Keep the two in step.
            if (node == null || node.Name != this.XmlNodeName)
            {
                throw new ApplicationException("Attempt to load a TriggerController from a node that isn't a TriggerController");
            }

            AcwTransactionToken token = this.Session.CreateScriptToken();
            foreach (XmlNode mappingNode in node.SelectNodes("triggerMapping"))
            {
                // Each legacy mapping is loaded on its own. A failing one is logged and skipped,
                // and the rest still load under the same script token.
                try
                {
                    var patch = new DistributedTriggerMapping(this.Session.ClientId);
                    patch.LoadOldXml(mappingNode);

                    this.AddItemToTitanEntityStore(token, patch);
                    // Set once any mapping has been added, even if later ones fail.
                    titanUpdated = true;
                }
                catch (Exception error)
                {
                    ExceptionManager.LogException(error, TraceEventType.Error);
                }
            }
        }

        #endregion

        #region EntityStoreBackedController Implementation

        /// <summary>
        /// Creates a new local entity
        /// </summary>
        /// <param name="info">The trigger mapping information record</param>
        /// <returns>The trigger mapping entity added to the index</returns>
        protected override DistributedTriggerMapping CreateLocalEntity(AcwGenericEntity info)
        {
            // The info record is not read here. FillData populates the new entity.
            return new DistributedTriggerMapping(this.Session.ClientId);
        }

        /// <summary>
        /// Fills the data into the local entity object from the information object
        /// </summary>
        /// <param name="entity">The entity to be filled</param>
        /// <param name="info">The information object to fill from</param>
        protected override void FillData(DistributedTriggerMapping entity, AcwGenericEntity info)
        {
            entity.Fill(info);
        }

        /// <summary>
        /// Carries out any extra linking required between the info container
        /// object and the local entity object
        /// </summary>
        /// <param name="profileStateInfo">The info container</param>
        /// <param name="localEntity">The local entity</param>
        protected override void LinkInfoItemWithEntity(TriggerMappingStateInfo profileStateInfo, DistributedTriggerMapping localEntity)
        {
            // The state info holds the live entity, so later changes to it are seen through the
            // info object.
            profileStateInfo.Info = localEntity;
        }

        /// <summary>
        /// Creates a new handle object
        /// </summary>
        /// <param name="titanId">The entity Titan ID</param>
        /// <returns>The newly created handle</returns>
        protected override TriggerMappingHandle CreateHandle(int titanId)
        {
            return new TriggerMappingHandle(titanId);
        }

        /// <summary>
        /// Creates a new handle object
        /// </summary>
        /// <param name="titanId">The entity Titan ID</param>
        /// <param name="group">The handle group</param>
        /// <param name="page">The handle page</param>
        /// <param name="index">The handle index</param>
        /// <returns>The newly created handle</returns>
        protected override TriggerMappingHandle CreateHandle(int titanId, string group, int page, int index)
        {
            return new TriggerMappingHandle(titanId, group, page, index);
        }

        /// <summary>
        /// Called when an item has been created
        /// </summary>
        /// <param name="args">The item created args</param>
        protected override void OnItemCreated(ItemCreatedEventArgs args)
        {
            base.OnItemCreated(args);
            // Raised after the base class has handled the creation.
            this.OnMappingsChanged();
        }

        /// <summary>
        /// Called when an item has been deleted
        /// </summary>
        /// <param name="args">The item deleted args</param>
        protected override void OnItemDeleted(ItemDeletedEventArgs args)
        {
            base.OnItemDeleted(args);
            // Raised after the base class has handled the deletion.
            this.OnMappingsChanged();
        }

        #endregion

        #region Menu Action Handlers

        private delegate void AddAudioTriggerHandler(int mappingId, TriggerTargetData targetData, int panelIndex, int frequencyBand, int threshold, bool useLevelMatching);

        private delegate void AddDmxTriggerHandler(int mappingId, TriggerTargetData targetData, int panelIndex, int portIndex, int address, int threshold, bool useLevelMatching);

        private delegate void AddGPIOTriggerHandler(int mappingId, TriggerTargetData targetData, string group, int pin, bool invert, bool useLevelMatching);

        private delegate void AddMidiTriggerHandler(int mappingId, TriggerTargetData targetData, int channel, PanelMidiCommands command, int value, int min, int max, int threshold, bool useLevelMatching);

        private delegate void AddSAcnTriggerHandler(int mappingId, TriggerTargetData targetData, int universe, int address, int threshold, bool useLevelMatching);

        private delegate void DecodeAudioStimulusHandler(Stimulus stimulus, string panelIndexProperty, string frequencyBandProperty, string levelProperty, string thresholdProperty);

        /// <summary>
        /// Parameter order must match the DMX overload of DecodeMidiStimulus that the
        /// "DecodeDmxStimulus" action binds to.
        /// </summary>
        private delegate void DecodeDmxStimulusHandler(Stimulus stimulus, string addressProperty, string panelIndexProperty, string portIndexProperty, string levelProperty, string thresholdProperty);

        private delegate void DecodeGPIOStimulusHandler(Stimulus stimulus, string groupProperty, string pinProperty, string levelProperty, string minValueProperty, string maxValueProperty, string thresholdProperty);

        private delegate void DecodeMidiStimulusHandler(Stimulus stimulus, string channelProperty, string commandProperty, string valueProperty, string levelProperty, string minValueProperty, string maxValueProperty, string thresholdProperty);

        private delegate void DecodeSAcnStimulusHandler(Stimulus stimulus, string universeProperty, string addressProperty, string levelProperty, string thresholdProperty);

        private delegate GPIOChangeEvent EncodeGPIOEventHandler(string group, int pin, float value);

        private delegate void GetMappingContainsTriggerHandler(int mappingId, Trigger trigger, string propertyId);

        private delegate void MappingTriggerHandler(int mappingId, Trigger trigger);

        private delegate void PanelMidiCommandsStringHandler(PanelMidiCommands command, string propertyId);

        private delegate void SelectDmxPortHandler(MenuItem selectedItem, string panelIndexProperty, string portIndexProperty, string globalPortIndexProperty);

        /// <summary>
        /// Matches Fire, the entry point for all incoming stimuli.
        /// </summary>
        private delegate void StimulusHandler(Stimulus stimulus);

        private delegate void TriggerTargetDataStringHandler(TriggerTargetData data, string propertyId);

        #endregion
    }
}
