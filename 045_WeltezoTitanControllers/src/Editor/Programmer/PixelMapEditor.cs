/*
 * Exposes pixel-map effect editing to the menu system, turning each menu action into a scripted,
 * undoable call on the Titan pixel-mapper proxy. Every structural edit first opens a script
 * transaction token from the session and records a history restore point with it. Then it passes
 * the same token to the proxy, and usually asks the controller for the matching handle afterwards.
 * Separately, the class follows which effects belong to the programmer's cue by listening to
 * programmer changes, cue updates, effect activation notices and cue-effect deletions. It raises
 * ProgrammerEffectsChanged only when that list of handles actually differs.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Menus;
using Weltezo.Titan;
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Acw.Events;
using Weltezo.General.ExceptionHandling;
using Wintellect.PowerCollections;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Editor.Programmer
{
    /// <summary>
    /// Menu provider for pixel-map editing; the same "Editor.PixelMapper" name is registered again
    /// in RegisterInterfaces, so menus can bind to its actions and properties.
    /// </summary>
    [MenuProvider("Editor.PixelMapper")]
    public class PixelMapEditor : ProgrammerWheelPropertiesEditorItem
    {
        #region Private Fields

        /// <summary>
        /// Debounce state for CreatePropertyEditRestorePoint: the key of the last edited property
        /// set, the tick count of that edit, and the token shared by every edit inside one debounce
        /// window.
        /// </summary>
        private string lastTouchedPropertyId;
        private long lastTouchedPropertyTime;
        /// <summary>
        /// Empty means "use the current programmer"; after a key-frame selection it holds the
        /// programmer that was active before, and GetProgrammerEffectsFromTitan reads from that one
        /// instead.
        /// </summary>
        private AcwProgrammerIdPair previousProgrammer = AcwProgrammerIdPair.Empty;
        private AcwTransactionToken lastTouchedTransactionToken;

        #endregion Private Fields

        #region Protected Properties

        /// <summary>
        /// Groups Controller.
        /// </summary>
        protected GroupController Groups { get; set; }

        /// <summary>
        /// Pixel Mapper Effects Controller.
        /// </summary>
        protected PixelMapController Controller { get; set; }

        /// <summary>
        /// Programmers Controller.
        /// </summary>
        protected ProgrammerController Programmers { get; set; }

        /// <summary>
        /// History Controller.
        /// </summary>
        protected HistoryController History { get; set; }

        /// <summary>
        /// Playbacks Controller.
        /// </summary>
        protected PlaybackController Playbacks { get; set; }

        /// <summary>
        /// The session comes from the playback controller and is the source of every transaction
        /// token created here.
        /// </summary>
        protected Session.ITitanSession Session { get { return Playbacks.Session; } }

        #endregion Protected Properties

        /// <summary>
        /// Creates a new PixelMap Editor.
        /// </summary>
        /// <param name="fixtures">
        /// Fixture Controller.
        /// </param>
        /// <param name="fixtureSelection">
        /// Fixture Selection.
        /// </param>
        /// <param name="programmers">
        /// Programmers Controller.
        /// </param>
        /// <param name="groups">
        /// Groups Controller.
        /// </param>
        /// <param name="pixelMap">
        /// Pixel Mapper Effects Controller.
        /// </param>
        /// <param name="history">
        /// History Controller.
        /// </param>
        /// <param name="playbacks">
        /// Playbacks Controller.
        /// </param>
        public PixelMapEditor(FixtureController fixtures, Editor.Selection.ContextFixtureSelectionEditor fixtureSelection, ProgrammerController programmers, GroupController groups,
                               PixelMapController pixelMap, HistoryController history, PlaybackController playbacks)
            : base(fixtures, fixtureSelection)
        {
            // Programmers must be assigned before the handler is attached, because the handler and
            // everything it calls dereference this property.
            this.Programmers = programmers;
            this.Programmers.ProgrammerChanged += new EventHandler<ProgrammerChangedEventArgs>(Programmers_ProgrammerChanged);
            this.Groups = groups;

            this.Controller = pixelMap;

            // The effect notification hook is attached only when a pixel-map controller was
            // supplied.
            if (this.Controller != null)
            {
                this.Controller.EffectNotification += new EventHandler<Handles.EventArgs<AcwEventDataCollection<PixelMapLifecycleEventData>>>(Controller_EffectNotification);
            }
            // These collections start empty rather than null, so later comparisons and filtering
            // have something to enumerate before any show data arrives.
            this.ProgrammerEffects = new List<PixelMapEffectHandle>();
            this.EffectSelection = new TitanHandleSelection<PixelMapEffectHandle, int>();
            this.ViewPixelEffectHandles = new List<PixelMapEffectHandle>();

            this.History = history;
            this.Playbacks = playbacks;
            // Keeps the show-view list consistent when a cue effect is removed elsewhere.
            this.Playbacks.CueEffectDeleted += Playbacks_CueEffectDeleted;

            // Registration runs last, once every controller and collection it may expose has been
            // set.
            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            // Registers this object as a provider, then its "Editor.PixelMapper" interfaces, then
            // publishes it as the "PixelMapper.Editor" property and declares the selection-changed
            // event that SelectedEffectChanged fires.
            Provider.RegisterProvider(this);

            RegisterInterfaces("Editor.PixelMapper");

            Provider.RegisterProperty("PixelMapper.Editor", this);
            Provider.TryRegisterEvent("Editor.PixelMapper.SelectedEffectChanged");
        }

        /// <summary>
        /// Menu-bound values with no logic of their own here; the public properties below only
        /// forward to them.
        /// </summary>
        [MenuProperty("PendingIcon", false)]
        private readonly MenuProperty<string> pendingIcon = new MenuProperty<string>(null);

        [MenuProperty("PendingTitanId", false)]
        private readonly MenuProperty<int> pendingTitanId = new MenuProperty<int>(0);

        public string PendingIcon
        {
            get { return pendingIcon.Value; }
            set { pendingIcon.Value = value; }
        }

        public int PendingTitanId
        {
            get { return pendingTitanId.Value; }
            set { pendingTitanId.Value = value; }
        }
        /// <summary>
        /// Effect Selection Menu can subscribe to this event to recieve information about which effect has been selected.
        /// </summary>
        [MenuAction("SelectedEffectChanged", typeof(IntHandler))]
        public void SelectedEffectChanged(int effectId)
        {
            // Fires the event declared in RegisterInterfaces, passing the id under the parameter
            // name "EffectId".
            Provider.BeginFireEvent("Editor.PixelMapper.SelectedEffectChanged", new ActionParameter("EffectId", effectId));
        }

        [MenuProperty("ContextSensitiveInfo", false)]
        private readonly MenuProperty<string> contextInfoProperty = new MenuProperty<string>(string.Empty);

        public delegate void ReorderEffectLayerHandler(int effectId, int layerId, bool moveUpOrder);

        public delegate void PixelMapHandleHandler(int effectId, int layerId, int elementId, int animationId);

        /// <summary>
        /// Create a Pixel Map Effect based on the current group selection, with four layers.
        /// </summary>
        [MenuAction("CreateEffect", "Create Pixel Map Effect")]
        public void CreateEffect()
        {
            // Nothing is created when no group is selected, so no transaction or restore point is
            // made either.
            List<int> selectedGroups = Groups.GetSelectedGroupHandles(true).Select(h => h.TitanId).ToList();
            if (selectedGroups.Count > 0)
            {
                // One token covers the effect and all four layers, so the restore point created
                // with it spans the whole creation.
                AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
                History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);
                // The effect is created in the current programmers, using the selected groups'
                // Titan ids.
                int effectId = PixelMapper.CreateEffect(transaction, Programmers.CurrentProgrammerIds, selectedGroups);

                // The returned handles are not kept; each GetHandle call here only asks the
                // controller for the new effect or layer.
                PixelMapEffectHandle effectHandle = Controller.GetHandle(effectId);

                // Four layers are added one at a time; each call returns a new layer id, and
                // layerId is reused for each of them.
                int layerId = PixelMapper.AddEffectLayer(transaction, effectId);
                Controller.GetHandle(effectId, layerId);
                layerId = PixelMapper.AddEffectLayer(transaction, effectId);
                Controller.GetHandle(effectId, layerId);
                layerId = PixelMapper.AddEffectLayer(transaction, effectId);
                Controller.GetHandle(effectId, layerId);
                layerId = PixelMapper.AddEffectLayer(transaction, effectId);
                Controller.GetHandle(effectId, layerId);
            }

        }

        [MenuAction("CreateMaskPixelMapEffect", "Create Mask Pixel Map Effect")]
        public void CreateMaskPixelMapEffect()
        {
            // Unlike CreateEffect, this runs even with no groups selected, and it also passes the
            // ids of every selected fixture.
            List<int> selectedGroups = Groups.GetSelectedGroupHandles(true).Select(handle => handle.TitanId).ToList();

            List<int> fixtureIds = Selection.GetAllSelectedFixtureIds();

            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);
            int effectId = PixelMapper.CreateMaskPixelMapEffect(transaction, Programmers.CurrentProgrammerIds, selectedGroups, fixtureIds);

            PixelMapEffectHandle effectHandle = Controller.GetHandle(effectId);
        }

        [MenuAction("DeleteEffect", "Delete Pixel Map Effect", false)]
        public void DeleteEffect(int effectId)
        {
            // Handles are deleted through the controller before the proxy removes the effect, both
            // under the same transaction.
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);
            Controller.DeleteEffectHandles(transaction, effectId);
            PixelMapper.DeleteEffect(transaction, Programmers.CurrentProgrammerIds, effectId);
        }

        /// <summary>
        /// Returns the token to use for a property edit, creating a new token and restore point
        /// only when the edit starts a new burst.
        /// </summary>
        private AcwTransactionToken CreatePropertyEditRestorePoint(string propertyId)
        {
            //debounce the restore class so that that only one restore
            //point is craete whilst someone is scrubbing the value.
            long now = System.Environment.TickCount;
            // A new burst starts when more than 1000 ms passed since the previous call or the
            // property key changed. Example: key "Speed" at ticks 10000 and 10500 share one token,
            // and at 11600 (1100 ms later) a new one is made. Since the time is updated on every
            // call, edits less than a second apart extend one burst without limit.
            if((now - lastTouchedPropertyTime > 1000 || propertyId != lastTouchedPropertyId))
            {
                lastTouchedTransactionToken = this.Session.CreateScriptToken(null, false);
                History.CreateRestorePoint(AcwRestoreType.PixelMapperEditProperty, lastTouchedTransactionToken);
            }

            // Time and key are updated on every call, including calls that reuse the token.
            lastTouchedPropertyId = propertyId;
            lastTouchedPropertyTime = now;
            return lastTouchedTransactionToken;
        }

        #region Properties Editor Actions

        private delegate void SetEffectPropertyHandler(int effectId, string propertyId, object value);

        [MenuAction("SetEffectProperties", "Set Effect Properties", false)]
        public void SetEffectProperties(EffectPath effectId, IEnumerable<KeyValuePair<string, object>> properties)
        {
            // The key is the property names joined with no separator, e.g. "Speed" and "Size" give
            // "SpeedSize". The same names in the same order count as the same property for
            // debouncing.
            var strb = new StringBuilder();
            foreach(var kvp in properties.Select(v => v.Key))
            {
                strb.Append(kvp);
            }

            var transactionToken = CreatePropertyEditRestorePoint(strb.ToString());

            // All properties in the set are applied in one call under the shared, possibly reused,
            // token.
            PixelMapper.SetEffectProperty(transactionToken, Programmers.CurrentProgrammerIds, effectId, properties);
        }

        private delegate void SetEffectPropertiesHandler(int effectId, IEnumerable<KeyValuePair<string, object>> values);

        private delegate void SetLayerPropertyHandler(int effectId, int layerId, string propertyId, object value);

        private delegate void SetLayerPropertiesHandler(int effectId, int layerId, IEnumerable<KeyValuePair<string, object>> values);

        private delegate void SetElementAnimationPropertyHandler(int effectId, int layerId, int elementId, int animationId, string propertyId, object value);

        #endregion Properties Editor Actions

        #region Effect Graph Editor Actions

        private delegate void AddEffectElementAnimationHandler(int effectId, int layerId, int elementId, string animationTypeId);

        private delegate void AddEffectElementHandler(int effectId, int layerId, string elementTypeId);

        private delegate void DeleteEffectElementAnimationHandler(int effectId, int layerId, int elementId, int animationId);

        private delegate void DeleteEffectElementHandler(int effectId, int layerId, int elementId);

        [MenuAction("AddEffectAnimation", "Add Visual Effect")]
        public void AddEffectAnimation(int effectId, string animationTypeId)
        {
            // The animation is added at effect level; only its type id is filled into the
            // identifier.
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);
            int animationId = PixelMapper.AddEffectAnimation(transaction, Programmers.CurrentProgrammerIds, effectId, new EffectTypeIdentifier() { TypeId = animationTypeId });
            var animationHandle = Controller.GetHandle(effectId, animationId);
        }

        [MenuAction("AddEffectLayer", "Add Effect Layer", false)]
        public void AddEffectLayer(int effectId)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);

            // Unlike the other actions, AddEffectLayer is called without the programmer ids.
            int layerId = PixelMapper.AddEffectLayer(transaction, effectId);
            PixelMapHandleBase layerHandle = Controller.GetHandle(effectId, layerId);
        }

        [MenuAction("ReorderEffectLayer", "Reorder Effect Layers", false)]
        public void ReorderEffectLayer(int effectId, int layerId, bool moveUpOrder)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);

            // Reordering goes through the controller rather than the proxy; moveUpOrder picks the
            // direction.
            Controller.ReorderEffectLayer(Programmers.CurrentProgrammerIds, effectId, layerId, moveUpOrder,
                transaction);
        }

        [MenuAction("AddEffectElement", "Add Effect Element", false)]
        public void AddEffectElement(int effectId, int layerId, string elementTypeId, ElementInfo element)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);
            // The new element id is written back into the caller's ElementInfo, which is how the
            // overload below learns it.
            int elementId = PixelMapper.AddElement(transaction, Programmers.CurrentProgrammerIds, effectId, layerId, new EffectTypeIdentifier() { TypeId = elementTypeId });
            element.Id = elementId;
            var elementHandle = Controller.GetHandle(effectId, layerId, elementId);
        }

        [MenuAction("AddEffectElementTest", "Add Effect Element")]
        public int AddEffectElement(int effectId, int layerId, string elementTypeId)
        {
            // The info object is created from the type id and cast to ElementInfo, so a type id
            // that yields another info type throws InvalidCastException before any transaction is
            // made.
            EffectInfoBase info = EffectInfoFactory.CreateInfoObject(elementTypeId);
            AddEffectElement(effectId, layerId, elementTypeId, (ElementInfo)info);
            // Reads the id that the four-argument overload wrote into the same object.
            return info.Id;
        }

        [MenuAction("DeleteEffectElement", "Delete Effect Element", false)]
        public void DeleteEffectElement(int effectId, int layerId, int elementId)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);

            // Here the proxy deletes first and the handle goes afterwards, the reverse of
            // DeleteEffect.
            PixelMapper.DeleteElement(transaction, Programmers.CurrentProgrammerIds, effectId, layerId, elementId);
            Controller.DeleteElementHandle(transaction, effectId, layerId, elementId);
        }

        [MenuAction("AddEffectElementAnimation", "Add Effect Element Animation")]
        public void AddEffectElementAnimation(int effectId, int layerId, int elementId, string animationTypeId)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);
            int animationId = PixelMapper.AddAnimation(transaction, Programmers.CurrentProgrammerIds, effectId, layerId,
                elementId, new EffectTypeIdentifier() { TypeId = animationTypeId });
            // The handle is requested at full depth: effect, layer, element and new animation.
            var elementHandle = Controller.GetHandle(effectId, layerId, elementId, animationId);
        }

        [MenuAction("DeleteEffectAnimation", "Delete Effect Animation", false)]
        public void DeleteEffectAnimation(int effectId, int animationId)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);

            PixelMapper.DeleteEffectAnimation(transaction, Programmers.CurrentProgrammerIds, effectId, animationId);
            // Only the animation id is needed to drop its handle, both here and for element-level
            // animations below.
            Controller.DeleteAnimationHandle(transaction, animationId);
        }

        [MenuAction("DeleteEffectElementAnimation", "Delete Effect Element Animation", false)]
        public void DeleteEffectElementAnimation(int effectId, int layerId, int elementId, int animationId)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);

            PixelMapper.DeleteAnimation(transaction, Programmers.CurrentProgrammerIds, effectId, layerId, elementId, animationId);
            Controller.DeleteAnimationHandle(transaction, animationId);
        }

        /// <summary>
        /// Populates the ViewPixelEffectHandles Property with thooes needed to construct the Show Effect View
        /// </summary>
        [MenuAction("SetSelectedViewPixelEffectHandles", typeof(ItemHandleHandler))]
        public void SetSelectedViewPixelEffectHandles(Handle handle)
        {
            // A null or unrecognised handle leaves the show view with an empty list rather than
            // the previous one.
            List<PixelMapEffectHandle> handles = new List<PixelMapEffectHandle>();

            if (handle != null)
            {
                PixelMapEffectHandle effectHandle;
                // Cue and palette handles are each checked on their own, and in both cases each
                // effect id in the cue's effect list becomes one handle, in list order.
                if (handle is PlaybackCueHandle)
                {
                    foreach (int effectId in ((PlaybackCueHandle)handle).Info.Cue.CueEffects)
                    {
                        effectHandle = Controller.GetHandle(effectId);
                        handles.Add(effectHandle);
                    }
                }

                if (handle is PaletteHandle)
                {
                    foreach (int effectId in ((PaletteHandle)handle).Info.Cue.CueEffects)
                    {
                        effectHandle = Controller.GetHandle(effectId);
                        handles.Add(effectHandle);
                    }

                }
            }

            // A fresh list is assigned, not the old one changed, so the menu property receives a
            // new value.
            this.ViewPixelEffectHandles = handles;
        }

        [MenuAction("SelectPixelMapHandle", typeof(PixelMapHandleHandler))]
        public void SelectPixelMapHandle(int effectId, int layerId, int elementId, int animationId)
        {
            PixelMapHandleBase handle = null;
            // The deepest level with a positive id wins. Example: (5, 2, 0, 0) selects the layer
            // handle, and (5, 2, 3, 7) selects animation 7. With layer, element and animation all
            // zero or negative, nothing is looked up and the selection stays as it was.
            if (animationId > 0)
            {
                handle = Controller.GetHandle(effectId, layerId, elementId, animationId);
            }
            else if (elementId > 0)
            {
                handle = Controller.GetHandle(effectId, layerId, elementId);
            }
            else if (layerId > 0)
            {
                handle = Controller.GetHandle(effectId, layerId);
            }

            if (handle != null)
            {
                // The selection is replaced, not added to, so it holds exactly one handle.
                SelectedHandles.Clear();
                SelectedHandles.Add(handle);
            }
        }


        [MenuAction("SelectCopyHandle", typeof(ItemHandleHandler))]
        public void SelectCopyHandle(Handle handle)
        {
            // CopyHandle is stored whatever its type, and is the source that the copy and move
            // actions read later.
            CopyHandle = handle;

            // The checks run in this order and stop at the first match. A handle matching none of
            // them leaves ContextSensitiveInfo at its previous text.
            if (CopyHandle is PixelMapAnimationHandle)
            {
                ContextSensitiveInfo = "Animation";
            }
            else if (CopyHandle is PixelMapElementHandle)
            {
                ContextSensitiveInfo = "Element";
            }
            else if (CopyHandle is PixelMapHandleBase)
            {
                ContextSensitiveInfo = "Layer";
            }
        }

        private Handle copyHandle;
        public Handle CopyHandle
        {
            get { return this.copyHandle; }
            set { this.copyHandle = value; }

        }

        [MenuAction("CopyLayerElementAnimation", "Copy Animation", false)]
        public void CopyLayerElementAnimation(Handle destinationHandle)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);

            //Create copy of the animation at the source and destination levels as appropriate
            Controller.CopyMoveLayerElementAnimation(
                    Programmers.CurrentProgrammerIds,
                    CopyHandle,
                    destinationHandle,
                    false,
                    transaction);
        }

        [MenuAction("MoveLayerElementAnimation", "Move Animation", false)]
        public void MoveLayerElementAnimation(Handle destinationHandle)
        {
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null, false);
            History.CreateRestorePoint(AcwRestoreType.PixelMapper, transaction);

            //Create a copy of the animation at the destination level and delete the animation from the source
            Controller.CopyMoveLayerElementAnimation(
                    Programmers.CurrentProgrammerIds,
                    CopyHandle,
                    destinationHandle,
                    true,
                    transaction);

        }

        [MenuProperty("SelectedHandles", false)]
        private readonly MenuProperty<List<Handle>> selectedHandlesProperty = new MenuProperty<List<Handle>>(new List<Handle>());

        public string ContextSensitiveInfo
        {
            get { return contextInfoProperty.Value; }
            set { contextInfoProperty.Value = value; }
        }

        public List<Handle> SelectedHandles
        {
            get { return selectedHandlesProperty.Value; }
            set { selectedHandlesProperty.Value = value; }
        }

        private void Playbacks_CueEffectDeleted(object sender, Handles.EventArgs<int> e)
        {
            // The current list is copied first because the property is about to be replaced with a
            // new, empty list.
            List<Handles.Custom.PixelMapEffectHandle> orginalHandles = new List<PixelMapEffectHandle>();
            orginalHandles.AddRange(this.ViewPixelEffectHandles);

            this.ViewPixelEffectHandles = new List<PixelMapEffectHandle>();
            foreach (Handles.Custom.PixelMapEffectHandle handle in orginalHandles)
            {
                // Keeps every handle whose effect id differs from the deleted id in e.Data, so all
                // matching handles are dropped and the order of the rest is kept.
                if (handle.Info.EffectInfo.Id != e.Data)
                {
                    this.ViewPixelEffectHandles.Add(handle);
                }
            }
        }

        [MenuProperty("EditingEffectHandle", false)]
        private readonly MenuProperty<PixelMapEffectHandle> editingEffect = new MenuProperty<PixelMapEffectHandle>(null);


        /// <summary>
        /// Get the current pixel effect for editing.
        /// </summary>
        public PixelMapEffectHandle EditingEffectHandle
        {
            get { return editingEffect.Value; }
            set { editingEffect.Value = value; }
        }

        [MenuProperty("ViewPixelEffectHandles", false)]
        private readonly MenuProperty<List<PixelMapEffectHandle>> viewPixelEffectHandles = new MenuProperty<List<PixelMapEffectHandle>>(null);



        /// <summary>
        /// Get the current pixel effect handles to be shown in the Show View.
        /// </summary>
        public List<PixelMapEffectHandle> ViewPixelEffectHandles
        {
            get { return viewPixelEffectHandles.Value; }
            set { viewPixelEffectHandles.Value = value; }
        }

        [MenuAction("SetSelectedPlaybackCueHandle", typeof(ItemHandleHandler))]
        public void SetSelectedPlaybackCueHandle(Handle handle)
        {
            // Cue handles take their name from the cue description and palette handles from
            // ToString; any other handle type changes nothing.
            if (handle is PlaybackCueHandle)
            {
                SelectedPlaybackCueHandle = handle as PlaybackCueHandle;
                SelectedPlaybackCueName = ((PlaybackCueHandle)handle).Info.Cue.GetDescription();
            }
            else if (handle is PaletteHandle)
            {
                SelectedPlaybackCueHandle = handle as PaletteHandle;
                SelectedPlaybackCueName = ((PaletteHandle)handle).ToString();
            }

        }

        [MenuProperty("SelectedPlaybackCueHandle", false)]
        private readonly MenuProperty<Handle> selectedPlaybackCueHandle = new MenuProperty<Handle>(null);
        public Handle SelectedPlaybackCueHandle
        {
            get { return selectedPlaybackCueHandle.Value; }
            set { selectedPlaybackCueHandle.Value = value; }
        }

        [MenuProperty("SelectedPlaybackCueName", false)]
        private readonly MenuProperty<String> selectedPlaybackCueName = new MenuProperty<String>(null);
        public String SelectedPlaybackCueName
        {
            get { return selectedPlaybackCueName.Value; }
            set { selectedPlaybackCueName.Value = value; }
        }

        #endregion Effect Graph Editor Actions

        #region Program Effect Status

        private void Programmers_ProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            PlaybackCueHandle programmerCue = null;
            // Key-frame selections alternate between two states. The first stores the previous
            // programmer and leaves programmerCue null, so effects are then read from Titan for
            // that programmer. The next one clears it and goes back to the current programmer's
            // cue.
            if (e.ChangeType == ProgrammerChangeEventTypes.KeyFrameSelect)
            {
                if (previousProgrammer == AcwProgrammerIdPair.Empty)
                {
                    this.previousProgrammer = e.PreviousProgrammer;
                    // The handle returned here is not used; programmerCue stays null on this
                    // branch.
                    Programmers.GetProgrammerCueHandle(this.previousProgrammer.PlaybackId, this.previousProgrammer.CueId);
                }
                else
                {
                    this.previousProgrammer = AcwProgrammerIdPair.Empty;
                    programmerCue = Programmers.GetProgrammerCueHandle();
                }
            }
            else
            {
                programmerCue = Programmers.GetProgrammerCueHandle();
            }
            // Assigning through the property rewires the Updated subscription and refreshes the
            // effect list when the value changes.
            if (programmerCue != null)
            {
                this.ProgrammerCueInfo = programmerCue.Info;
            }
            else
            {
                this.ProgrammerCueInfo = null;
            }
        }

        private Weltezo.Titan.Controllers.Info.PlaybackCueStateInfo cueInfo;
        /// <summary>
        /// Cue information for the show programmer.
        /// </summary>
        protected PlaybackCueStateInfo ProgrammerCueInfo
        {
            get
            {
                return cueInfo;
            }
            set
            {
                // Same-value assignments are ignored. Otherwise the handler moves from the old
                // info to the new one, so at most one cue info is listened to at a time, and the
                // effects are recomputed.
                if (this.cueInfo != value)
                {
                    if (cueInfo != null) cueInfo.Updated -= OnProgrammerCueUpdated;
                    this.cueInfo = value;
                    if (cueInfo != null) cueInfo.Updated += OnProgrammerCueUpdated;

                    UpdateProgrammerEffects();
                }
            }
        }

        private void OnProgrammerCueUpdated(object sender, EventArgs e)
        {
            // Any change reported by the watched cue triggers a full recompute; unchanged results
            // raise no event.
            UpdateProgrammerEffects();
        }

        public override void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
        {
            base.Clear(mask, presets, selected, clearAllProgrammers, fadeTime);

            // Clearing the programmer also empties the effect selection, after the base clear has
            // run.
            ClearEffectSelection();
        }

        public IEnumerable<PixelMapEffectHandle> ProgrammerEffects { get; protected set; }

        public IEnumerable<PixelMapEffectHandle> GetProgrammerEffectsFromTitan()
        {
            try
            {
                // Reads the cue effect ids for the stored previous programmer when one is set,
                // otherwise for the current programmer, and maps each id to a handle. ToList runs
                // the mapping here, inside the try.
                return (previousProgrammer == AcwProgrammerIdPair.Empty ? Playbacks.GetProgrammerInfo() : Playbacks.GetProgrammerInfo(this.previousProgrammer)).CueEffects.Select(id => Controller.GetHandle(id)).ToList();
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                return Enumerable.Empty<PixelMapEffectHandle>();
            }
        }

        public void UpdateProgrammerEffects()
        {
            try
            {
                IEnumerable<PixelMapEffectHandle> effectHandles = null;

                // With no programmer cue info known, Titan is asked directly; otherwise the cached
                // cue's effect ids are used.
                if (ProgrammerCueInfo == null)
                {
                    effectHandles = GetProgrammerEffectsFromTitan();
                }
                else
                {
                    effectHandles = ProgrammerCueInfo.Cue.CueEffects.Select(id => Controller.GetHandle(id)).ToList();
                }

                if (effectHandles != null)
                {
                    // Algorithms.EqualCollections compares element by element in order, so the
                    // same handles in a new order still count as a change and raise the event.
                    if (!Algorithms.EqualCollections<PixelMapEffectHandle>(ProgrammerEffects, effectHandles))
                    {
                        ProgrammerEffects = effectHandles;
                        OnProgrammerEffectsChanged();
                    }
                }
            }
            catch (CommunicationException ex)
            {
                // Only communication errors are caught here; ProgrammerEffects is left unchanged
                // when one occurs.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public event EventHandler ProgrammerEffectsChanged;

        protected void OnProgrammerEffectsChanged()
        {
            if (ProgrammerEffectsChanged != null)
            {
                ProgrammerEffectsChanged(this, EventArgs.Empty);
            }
        }

        private void Controller_EffectNotification(object sender, Handles.EventArgs<AcwEventDataCollection<PixelMapLifecycleEventData>> e)
        {
            // Only batches holding at least one Activated item trigger a refresh; other lifecycle
            // events are ignored.
            if (e.Data.Items.Any(i => i.Type == PixelMapperLifecycleEvents.Activated))
            {
                this.UpdateProgrammerEffects();
            }
        }

        #endregion Program Effect Status

        public TitanHandleSelection<PixelMapEffectHandle, int> EffectSelection { get; protected set; }

        [MenuAction("Selection.Toggle", typeof(ItemHandleHandler))]
        public void ToggleSelection(Handle effectHandle)
        {
            // The handle is cast with as, so a handle that is not a pixel-map effect reaches
            // Toggle as null.
            EffectSelection.Toggle(effectHandle as PixelMapEffectHandle);
        }
        [MenuAction("Selection.StartNew", typeof(VoidHandler))]
        public void StartNew()
        {
            // Only sets the flag on the selection; what it does is decided by
            // TitanHandleSelection.
            this.EffectSelection.StartNew = true;
        }

        [MenuAction("Selection.Clear", typeof(VoidHandler))]
        public void ClearEffectSelection()
        {
            EffectSelection.Clear();
        }

        public override void Reset()
        {
            try
            {
                // Containers are replaced with new empty ones rather than cleared. Listeners are
                // told that the programmer effects are now empty, and base.Reset runs even if any
                // step throws.
                RefreshProperties();

                this.EffectSelection = new TitanHandleSelection<PixelMapEffectHandle, int>();
                this.ViewPixelEffectHandles = new List<PixelMapEffectHandle>();
                this.ProgrammerEffects = Enumerable.Empty<PixelMapEffectHandle>();
                OnProgrammerEffectsChanged();
            }
            finally
            {
                base.Reset();
            }
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // The programmer effects are recomputed only after the base show initialisation has
            // finished.
            UpdateProgrammerEffects();
        }

        private bool disposed;
        public override void Dispose(bool disposing)
        {
            // All work, including base.Dispose, happens only on the first call made with disposing
            // true.
            if (!disposed && disposing)
            {
                try
                {
                    // Only the effect notification handler is detached here; disposed is set after
                    // the unhook succeeds, and the base is disposed in any case.
                    this.Controller.EffectNotification -= Controller_EffectNotification;
                    disposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        #region Titan Proxy accessors

        /// <summary>
        /// Gets the Titan proxy object for Pixel Mapper effects.
        /// </summary>
        public IPixelMapper PixelMapper { get { return this.Controller.TitanPixelMapper; } }
        #endregion Titan Proxy accessors
    }
}
