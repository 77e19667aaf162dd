using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.PixelMapper;
namespace Weltezo.Titan.Controllers.Editor.Programmer
{
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Menus;
    using Weltezo.Menus.Debugger.CustomDebuggers;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;
    using Weltezo.Titan.PixelMapper.Info;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using Wintellect.PowerCollections;
    using PixelMapLifecycleEventData = Weltezo.Acw.Titan.PixelMapper.PixelMapLifecycleEventData;
    using PixelMapperLifecycleEvents = Weltezo.Acw.Titan.PixelMapper.PixelMapperLifecycleEvents;

    /// <summary>
    /// Provides the behaviour required by the Programmer.PixelMapEditor menu.
    /// </summary>
    /// <remarks>
    /// This class acts as a mediator between Titan PixelMapper processor type and the class 
    /// <see cref="PixelMapController"/>, which sits in the middle and manages the hookup between 
    /// simple UI .net types and the rich, complex, processor types in Titan.
    /// </remarks>
    [MenuProvider("Editor.PixelMapper")]
    public class PixelMapEditor : ProgrammerWheelPropertiesEditorItem
    {
        protected GroupController Groups { get; set; }

        protected PixelMapController Controller { get; set; }

        protected ProgrammerController Programmers { get; set; }

        protected HistoryController History { get; set; }

        protected PlaybackController Playbacks { get; set; }

        protected ITitanSession Session { get { return Playbacks.Session; } }

        #region Stuffies

        [MenuProperty("PendingIcon")]
        private readonly MenuProperty<string> pendingIcon = new MenuProperty<string>(null);

        [MenuProperty("PendingTitanId")]
        private readonly MenuProperty<int> pendingTitanId = new MenuProperty<int>(0);

        [MenuProperty("SelectedViewEffectId")]
        private readonly MenuProperty<int> selectedViewEffectId = new MenuProperty<int>(0);

        [MenuProperty("SelectedViewEffectName")]
        private readonly MenuProperty<string> selectedViewEffectName = new MenuProperty<string>(null);

        [MenuProperty("ContextSensitiveInfo")]
        private readonly MenuProperty<string> contextInfoProperty = new MenuProperty<string>(String.Empty);

        [MenuProperty("SelectedHandles")]
        private readonly MenuProperty<List<Handle>> selectedHandlesProperty = new MenuProperty<List<Handle>>(new List<Handle>());

        [MenuProperty("EditingEffectHandle")]
        private readonly MenuProperty<PixelMapEffectHandle> editingEffect = new MenuProperty<PixelMapEffectHandle>(null);

        [MenuProperty("ViewPixelEffectHandles")]
        private readonly MenuProperty<List<PixelMapEffectHandle>> viewPixelEffectHandles = new MenuProperty<List<PixelMapEffectHandle>>(null);

        [MenuProperty("SelectedPlaybackCueHandle")]
        private readonly MenuProperty<Handle> selectedPlaybackCueHandle = new MenuProperty<Handle>(null);

        [MenuProperty("SelectedPlaybackCueName")]
        private readonly MenuProperty<string> selectedPlaybackCueName = new MenuProperty<string>(null);

        private AcwProgrammerIdPair previousProgrammer = AcwProgrammerIdPair.Empty;

        private PlaybackCueStateInfo cueInfo;

        #endregion //Stuffies

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Construct a new PixelMapEditor
        /// </summary>
        //--------------------------------------------------------------------------------------------
        public PixelMapEditor(FixtureController fixtures, ContextFixtureSelectionEditor fixtureSelection, ProgrammerController programmers, GroupController groups, PixelMapController pixelMap, HistoryController history, PlaybackController playbacks)
            : base(fixtures, fixtureSelection)
        {
            this.Programmers = programmers;
            // The subscription is made before Controller is assigned, so a change raised during
            // construction reaches a handler that reads a null Controller.
            this.Programmers.ProgrammerChanged += Programmers_ProgrammerChanged;

            this.Groups = groups;

            Controller = pixelMap;

            // Listen for new pixel map effect notifications from Titan
            if (Controller != null)
            {
                Controller.EffectNotification += new EventHandler<EventArgs<AcwEventDataCollection<PixelMapLifecycleEventData>>>(Controller_EffectNotification);
            }

            ProgrammerEffects = new List<PixelMapEffectHandle>();

            EffectSelection = new TitanHandleSelection<PixelMapEffectHandle, int>();

            (ViewPixelEffectHandles) = new List<PixelMapEffectHandle>();

            History = history;

            Playbacks = playbacks;

            playbacks.CueEffectDeleted += new EventHandler<EventArgs<int>>(Playbacks_CueEffectDeleted);

            // Registration comes last, so the menu only sees this editor once all its collections
            // exist.
            RegisterInterfaces();
        }
        //------------------------------------------------------------------------------
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            RegisterInterfaces("Editor.PixelMapper");
            Provider.RegisterProperty("PixelMapper.Editor", this);
            Provider.TryRegisterEvent("Editor.PixelMapper.CueEffectDeleted");
        }

        #region Properties

        public string PendingIcon
        {
            get { return this.pendingIcon.Value; }
            set { this.pendingIcon.Value = value; }
        }

        public int PendingTitanId
        {
            get { return this.pendingTitanId.Value; }
            set { this.pendingTitanId.Value = value; }
        }

        [MenuAction("SelectedEffectChanged", typeof(IntHandler))]
        public void SelectedEffectChanged(int effectId)
        {
            PixelMapEffectHandle handle = (Controller.GetHandle(effectId));

            if (handle != null)
            {
                SelectedViewEffectId = effectId;
                SelectedViewEffectName = handle.HandleName;
            }
            else
            {
                SelectedViewEffectId = 0;
                SelectedViewEffectName = String.Empty;
            }
        }

        [MenuAction("ResetSelectedEffect", typeof(VoidHandler))]
        public void ResetSelectedEffect()
        {
            this.SelectedViewEffectId = 0;
            this.SelectedViewEffectName = String.Empty;
        }

        public int SelectedViewEffectId
        {
            get { return this.selectedViewEffectId.Value; }
            set { this.selectedViewEffectId.Value = value; }
        }

        public string SelectedViewEffectName
        {
            get { return this.selectedViewEffectName.Value; }
            set { this.selectedViewEffectName.Value = value; }
        }

        [MenuAction("CreateEffect", "Create Effect", true)]
        public void CreateEffect()
        {
            // Get a list of selected group titan id's
            List<int> groupIds
                = Groups.GetSelectedGroupHandles(true, false).Select(h => h.TitanId).ToList();

            // With no selected groups nothing is created and no restore point is made.
            if (groupIds.Count > 0)
            {
                // Create a restore point
                this.History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

                // Create a new effect handle and PixelMap Effect at the same time
                var handleTitanId = PixelMapper.CreateEffect(Programmers.CurrentProgrammerIds, groupIds, Session.ClientId);

                // Add the default effect layers to the new effect
                PixelMapEffectHandle pixelEffectHandle = this.Controller.GetHandle(handleTitanId);

                // Create 1 pixel map effect layer container
                var layerTitanId = PixelMapper.AddEffectLayer(handleTitanId);

                // Get the layer handle so that it is cached
                this.Controller.GetHandle(handleTitanId, layerTitanId);

                // Create 1 pixel map effect layer container
                layerTitanId = PixelMapper.AddEffectLayer(handleTitanId);
                this.Controller.GetHandle(handleTitanId, layerTitanId);

                // Create 1 pixel map effect layer container
                layerTitanId = PixelMapper.AddEffectLayer(handleTitanId);
                this.Controller.GetHandle(handleTitanId, layerTitanId);

                // Create 1 pixel map effect layer container
                layerTitanId = PixelMapper.AddEffectLayer(handleTitanId);
                this.Controller.GetHandle(handleTitanId, layerTitanId);
            }
        }

        [MenuAction("DeleteEffect", "Delete Effect")]
        public void DeleteEffect(int effectId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Get a script token from the session before deleting the remote effect
            AcwTransactionToken token = Session.CreateScriptToken(null);

            // Local handles are removed before the remote delete here, while element and animation
            // deletes remove them after the remote call; the token is taken from the session
            // before either step.
            this.Controller.DeleteEffectHandles(token, effectId);

            PixelMapper.DeleteEffect(Programmers.CurrentProgrammerIds, effectId, Session.ClientId);
        }

        string lastTouchedPropertyId;
        long lastTouchedPropertyTime;

        private void CreatePropertyEditRestorePoint(string propertyId)
        {
            long now = Environment.TickCount;
            // TickCount wraps after about 24.8 days, but the difference is taken in long
            // arithmetic, so a wrap yields a large negative span and only a property change can
            // then start a new restore point until the gap clears.
            long timespan = now - this.lastTouchedPropertyTime;

            // Edits to the same property within one second share one restore point, so dragging a
            // wheel undoes as one step; for example edits at 0, 400 and 900 ms give one point, and
            // an edit at 2100 ms starts a second.
            if (timespan > 1000 || propertyId != this.lastTouchedPropertyId)
            {
                this.History.CreateRestorePoint(AcwRestoreType.PixelMapPropertyChange, null);            
            }

            // Both fields are updated on every edit, even when no restore point was made, so a
            // continuous drag keeps extending the same undo step for as long as the gaps stay at
            // or under 1000 ms.
            this.lastTouchedPropertyId = propertyId;
            this.lastTouchedPropertyTime = now;
        }

        private delegate void SetEffectPropertyHandler(int effectId, string propertyId, object value);

        [MenuAction("SetEffectProperty", "Set Effect Property")]
        [MenuDebug(typeof(VoidDebugger))]
        public void SetEffectProperty(int effectId, String propertyId, Object value)
        {
            CreatePropertyEditRestorePoint(propertyId);
            PixelMapper.SetEffectProperty(Programmers.CurrentProgrammerIds, effectId, propertyId, value);
        }

        private delegate void SetEffectPropertiesHandler(int effectId, IEnumerable<KeyValuePair<string, object>> values);

        [MenuAction("SetEffectProperties", "Set Effect Properties")]
        public void SetEffectProperties(EffectPath effectId, IEnumerable<KeyValuePair<String, Object>> properties)
        {
            // The property keys are joined in order to form one id for the batch, so setting "A"
            // and "B" together groups with a later batch of "A" and "B" but not with a single edit
            // of "A".
            StringBuilder builder = new StringBuilder();
            foreach (string propId in (from v in properties select v.Key))
            {
                builder.Append(propId);
            }

            this.CreatePropertyEditRestorePoint(builder.ToString());
            PixelMapper.SetEffectProperty(Programmers.CurrentProgrammerIds, effectId, properties);
        }

        private delegate void SetLayerPropertyHandler(int effectId, int layerId, string propertyId, object value);

        private delegate void SetLayerPropertiesHandler(int effectId, int layerId, IEnumerable<KeyValuePair<string, object>> values);

        private delegate void SetElementAnimationPropertyHandler(int effectId, int layerId, int elementId, int animationId, string propertyId, object value);

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Create a new animation - given an effect id and animation type Id, a new animation is created
        /// </summary>
        /// <param name="effectId">the effect id to set the new animation to(defined in ActiveEffects list)</param>
        /// <param name="animationTypeId">the type of animation to create</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("AddEffectAnimation", "Add Visual Effect", true)]
        public void AddEffectAnimation(int effectId, String animationTypeId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Add the animation to the effect and get the titan id
            int tid = PixelMapper.AddEffectAnimation(Programmers.CurrentProgrammerIds, effectId, new EffectTypeIdentifier() { TypeId = animationTypeId });

            // Find the handle with the returned titan Id
            this.Controller.GetHandle(effectId, tid);
        }


        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Creates a new layer within the effect found that matches this effect id.
        /// </summary>
        /// <param name="effectId">the effect id (see the handle effect id) to search for when adding the new layer</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("AddEffectLayer", "Add Effect Layer")]
        public void AddEffectLayer(int effectId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Add the effect layer to the effect and get the titan id
            Int32 titanId = PixelMapper.AddEffectLayer(effectId);

            // Find the handle with the returned titan Id
            this.Controller.GetHandle(effectId, titanId);
        }

        public delegate void ReorderEffectLayerHandler(int effectId, int layerId, bool moveUpOrder);

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Method to expose the ability to reorder the layers
        /// </summary>
        //--------------------------------------------------------------------------------------------
        [MenuAction("ReorderEffectLayer", "Reorder Effect Layers")]
        public void ReorderEffectLayer(int effectId, int layerId, bool moveUpOrder)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Pass the info to the mediator to accomplish the process of moving the layer around
            this.Controller.ReorderEffectLayer(Programmers.CurrentProgrammerIds, effectId, layerId, moveUpOrder);
        }

        private delegate void AddEffectElementHandler(int effectId, int layerId, string elementTypeId);

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Creates a new element given an effect id, layer id and element type id, calls remote processor
        /// pixel map to add a new element within the titan engine itself.
        /// </summary>
        /// <param name="effectId">the effect id to search for when first finding the pixel map effect</param>
        /// <param name="layerId">the layer id to search for when finding the proper layer</param>
        /// <param name="elementTypeId">the type of element to create (can be custom text if needed for editting)</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("AddEffectElement", "Add Effect Element", true)]
        public void AddEffectElement(int effectId, int layerId, String elementTypeId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Use the process controller to accomplish this task
            int tid = PixelMapper.AddElement(Programmers.CurrentProgrammerIds, effectId, layerId, new EffectTypeIdentifier() { TypeId = elementTypeId });

            // Find the handle with our titan id in the mediator, so it can cache the new element when it arrives, we need to cache
            // the element to associate that select-able object with a handle we can understand and control.
            this.Controller.GetHandle(effectId, layerId, tid);
        }

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Deletes the effect element.
        /// </summary>
        /// <param name="effectId">the effect id to search for when first finding the pixel map effect</param>
        /// <param name="layerId">the layer id to search for finding the proper layerin the effect</param>
        /// <param name="elementId">the element id to search for when removing the proper element from the pixel map</param>
        //--------------------------------------------------------------------------------------------
        private delegate void DeleteEffectElementHandler(int effectId, int layerId, int elementId);

        /// <summary>
        /// Deletes the effect element.
        /// </summary>
        /// <param name="effectId">the effect id to search for when first finding the pixel map effect</param>
        /// <param name="layerId">the layer id to search for finding the proper layerin the effect</param>
        /// <param name="elementId">the element id to search for when removing the proper element from the pixel map</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("DeleteEffectElement", "Delete Effect Element")]
        public void DeleteEffectElement(int effectId, int layerId, int elementId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Get a script token from the session before deleting the remote effect
            AcwTransactionToken token = Session.CreateScriptToken(null);

            // Delete the element using the effect identifiers
            PixelMapper.DeleteElement(Programmers.CurrentProgrammerIds, effectId, layerId, elementId);

            // Clean up the local handles last
            this.Controller.DeleteElementHandle(token, effectId, layerId, elementId);
        }

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Create a new animation - given an effect layer, element, and  animation type Id, a new animation 
        /// is created.
        /// </summary>
        /// <param name="effectId">the effect id to set the new animation to(defined in ActiveEffects list)</param>
        /// <param name="animationTypeId">the type of animation to create</param>
        //--------------------------------------------------------------------------------------------
        private delegate void AddEffectElementAnimationHandler(int effectId, int layerId, int elementId, String animationTypeId);


        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Create a new animation - given an effect layer, element, and  animation type Id, a new animation 
        /// is created.
        /// </summary>
        /// <param name="effectId">the effect id to set the new animation to(defined in ActiveEffects list)</param>
        /// <param name="animationTypeId">the type of animation to create</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("AddEffectElementAnimation", "Add Effect Element Animation", true)]
        public void AddEffectElementAnimation(int effectId, int layerId, int elementId, String animationTypeId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Add the animation to the element and get the titan id
            int tid = PixelMapper.AddAnimation(Programmers.CurrentProgrammerIds, effectId, layerId, elementId, new EffectTypeIdentifier() { TypeId = animationTypeId });

            // Find the handle with the returned titan Id
            this.Controller.GetHandle(effectId, layerId, elementId, tid);
        }

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Deletes an animation from a Effect element, this function provides a delegate to call
        /// </summary>
        /// <param name="effectId">the effect id to remove from</param>
        /// <param name="layerId">the layer id to remove from</param>
        /// <param name="elementId">the element id to remove from</param>
        /// <param name="animationId">the animation id to remove from</param>
        //--------------------------------------------------------------------------------------------
        private delegate void DeleteEffectElementAnimationHandler(int effectId, int layerId, int elementId, int animationId);

        /// <summary>
        /// Deletes an animation from a Effect element, this function deletes from the root of the effect.
        /// </summary>
        /// <param name="effectId">the effect id to remove from</param>
        /// <param name="animationId">the animation id to remove from</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("DeleteEffectAnimation", "Delete Effect Animation")]
        public void DeleteEffectAnimation(int effectId, int animationId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Get a script token from the session before deleting the remote effect
            AcwTransactionToken token = Session.CreateScriptToken(null);

            // Delete the animation from the pixelmap processor
            PixelMapper.DeleteEffectAnimation(Programmers.CurrentProgrammerIds, effectId, animationId);

            // Delete the local handle in the animation handles
            this.Controller.DeleteAnimationHandle(token, animationId);
        }

        /// <summary>
        /// Deletes an animation from a Effect element.
        /// </summary>
        /// <param name="effectId">the effect id to remove from</param>
        /// <param name="layerId">the layer id to remove from</param>
        /// <param name="elementId">the element id to remove from</param>
        /// <param name="animationId">the animation id to remove from</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("DeleteEffectElementAnimation", "Delete Effect Element Animation")]
        public void DeleteEffectElementAnimation(int effectId, int layerId, int elementId, int animationId)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Get a script token from the session before deleting the remote effect
            AcwTransactionToken token = Session.CreateScriptToken(null);

            // Delete the animation on that animation element, in the pixelmap effect processor
            PixelMapper.DeleteAnimation(Programmers.CurrentProgrammerIds, effectId, layerId, elementId, animationId);

            // Delete the local handle in the animation handles
            this.Controller.DeleteAnimationHandle(token, animationId);
        }

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Setting the view pixel effects handles
        /// </summary>
        /// <param name="handle">the normal handle to look up</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("SetSelectedViewPixelEffectHandles", typeof(ItemHandleHandler))]
        public void SetSelectedViewPixelEffectHandles(Handle handle)
        {
            // Clear the collection
            ViewPixelEffectHandles.Clear();

            // A null handle leaves the view list empty, as it has already been cleared above.
            if (handle != null)
            {
                // Process based on the handle type to make sure the information is up to date
                if (handle is Weltezo.Titan.Controllers.Handles.Custom.PlaybackCueHandle)
                {
                    // List the pixel map effects
                    foreach (int id in ((Weltezo.Titan.Controllers.Handles.Custom.PlaybackCueHandle)handle).Info.Cue.CueEffects)
                    {
                        PixelMapEffectHandle effectHandle = (this.Controller.GetHandle(id));
                        (ViewPixelEffectHandles).Add(effectHandle);
                    }
                }
                // Palette handles are read through their cue in the same way as playback cue
                // handles; a handle of any other type leaves the list empty.
                if (handle is Weltezo.Titan.Controllers.Handles.Custom.PaletteHandle)
                {
                    // List the pixel map effects
                    foreach (int id in ((Weltezo.Titan.Controllers.Handles.Custom.PaletteHandle)handle).Info.Cue.CueEffects)
                    {
                        PixelMapEffectHandle effectHandle = (this.Controller.GetHandle(id));
                        (ViewPixelEffectHandles).Add(effectHandle);
                    }
                }
            }
        }


        public delegate void PixelMapHandleHandler(int effectId, int layerId, int elementId, int animationId);

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// This method allows to find a handle in its tree based on titan ids.
        /// </summary>
        /// <param name="effectId">the effect id</param>
        /// <param name="layerId">the layer id or any int &lt;= 0 for no layer</param>
        /// <param name="elementId">the element id or any int &lt;= 0 for no element</param>
        /// <param name="animationId">the animation id or any int &lt;= 0 for no animation</param>
        //--------------------------------------------------------------------------------------------
        [MenuAction("SelectPixelMapHandle", typeof(PixelMapHandleHandler))]
        public void SelectPixelMapHandle(int effectId, int layerId, int elementId, int animationId)
        {
            PixelMapHandleBase result = null;

            // The deepest id above zero picks the handle level: animation, then element, then
            // layer. An effect alone, with all three at zero or below, selects nothing and leaves
            // the selection as it was.
            if (animationId > 0)
            {
                // Find the animation handle
                result = (this.Controller.GetHandle(effectId, layerId, elementId, animationId));
            }
            else if (elementId > 0)
            {
                // Find the element handle
                result = (this.Controller.GetHandle(effectId, layerId, elementId));
            }
            else if (layerId > 0)
            {
                // Find the layer
                result = (this.Controller.GetHandle(effectId, layerId));
            }
            // Do not send anything back because they want the effect

            if (result != null)
            {
                // Set the selected handle with the information
                this.SelectedHandles.Clear();
                this.SelectedHandles.Add(result);
            }
        }

        private Handle copyHandle;
        public Handle CopyHandle
        {
            get { return copyHandle; }
            set { copyHandle = value; }
        }

        [MenuAction("SelectCopyHandle", typeof(ItemHandleHandler))]
        public void SelectCopyHandle(Handle handle)
        {
            this.CopyHandle = handle;
            // The checks run from the most specific type to the base type, so an animation handle
            // is not reported as a layer; any other handle leaves the previous text in place.
            if (this.CopyHandle is PixelMapAnimationHandle)
                this.ContextSensitiveInfo = "Animation";
            else if (this.CopyHandle is PixelMapElementHandle)
                this.ContextSensitiveInfo = "Element";
            else if (this.CopyHandle is PixelMapHandleBase)
                this.ContextSensitiveInfo = "Layer";
        }

        // CopyAnimation
        [MenuAction("CopyLayerElementAnimation", "Copy Animation")]
        public void CopyLayerElementAnimation(Handle destinationHandle)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            // Copy and move both use the handle last chosen by SelectCopyHandle as the source; the
            // final argument tells the controller whether to move.
            this.Controller.CopyMoveLayerElementAnimation(Programmers.CurrentProgrammerIds, CopyHandle, destinationHandle, false);
        }

        // MoveAnimation
        [MenuAction("MoveLayerElementAnimation", "Move Animation")]
        public void MoveLayerElementAnimation(Handle destinationHandle)
        {
            // Create a restore point
            History.CreateRestorePoint(AcwRestoreType.PixelMapperRestore, ((AcwTransactionToken)null));

            this.Controller.CopyMoveLayerElementAnimation(Programmers.CurrentProgrammerIds, CopyHandle, destinationHandle, true);
        }

        public string ContextSensitiveInfo
        {
            get { return this.contextInfoProperty.Value; }
            set { this.contextInfoProperty.Value = value; }
        }

        /// <summary>
        /// gets/sets the selected handles list
        /// </summary>
        public List<Handle> SelectedHandles
        {
            get
            {
                return this.selectedHandlesProperty.Value;
            }
            set
            {
                this.selectedHandlesProperty.Value = value;
            }
        }

        #endregion

        //------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// An effect has been deleted from the playback? We'll need to remove that item from the playback views
        /// </summary>
        //------------------------------------------------------------------------------------------------------------
        void Playbacks_CueEffectDeleted(object sender, EventArgs<Int32> e)
        {
            // We only have one ID to work with on our Playback view effects. Generate a new Collection from the original
            //
            // Make a copy of the items (so we're not iterate and editing on the same list - throw exception)
            List<PixelMapEffectHandle> handleItems = new List<PixelMapEffectHandle>();
            foreach (PixelMapEffectHandle handle in ViewPixelEffectHandles)
            {
                handleItems.Add(handle);
            }

            // A new list is assigned rather than the old one cleared, so the menu property sees a
            // new value.
            ViewPixelEffectHandles = new List<PixelMapEffectHandle>();

            foreach (PixelMapEffectHandle handle in handleItems)
            {
                if (handle.Info.EffectInfo.Id != e.Data)
                {
                    ViewPixelEffectHandles.Add(handle);
                }
            }
        }

        public PixelMapEffectHandle EditingEffectHandle
        {
            get { return editingEffect.Value; }
            set { editingEffect.Value = value; }
        }

        /// <summary>
        /// gets ot sets the objects to bind to the view
        /// </summary>
        public List<PixelMapEffectHandle> ViewPixelEffectHandles
        {
            get
            {
                return viewPixelEffectHandles.Value;
            }
            set
            {
                viewPixelEffectHandles.Value = value;
            }
        }

        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Set the selected playback cue.
        /// </summary>      
        //--------------------------------------------------------------------------------------------
        [MenuAction("SetSelectedPlaybackCueHandle", typeof(ItemHandleHandler))]
        public void SetSelectedPlaybackCueHandle(Handle handle)
        {
            // Can we resolve it to a playback cue?
            if (handle is Weltezo.Titan.Controllers.Handles.Custom.PlaybackCueHandle)
            {
                // Store the playback cue handle and its description
                SelectedPlaybackCueHandle = (handle as PlaybackCueHandle);
                SelectedPlaybackCueName = ((Weltezo.Titan.Controllers.Handles.Custom.PlaybackCueHandle)handle).Info.Cue.GetDescription();
            }
            else if (handle is Weltezo.Titan.Controllers.Handles.Custom.PaletteHandle)
            {
                SelectedPlaybackCueHandle = (handle as PaletteHandle);
                SelectedPlaybackCueName = handle.ToString();
            }
        }

        public Handle SelectedPlaybackCueHandle
        {
            get { return selectedPlaybackCueHandle.Value; }
            set { selectedPlaybackCueHandle.Value = value; }
        }

        public string SelectedPlaybackCueName
        {
            get { return selectedPlaybackCueName.Value; }
            set { selectedPlaybackCueName.Value = value; }
        }

        private void Programmers_ProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            PlaybackCueHandle handle = null;

            if (e.ChangeType == ProgrammerChangeEventTypes.KeyFrameSelect)
            {
                // A key frame selection toggles between two states: the first one records the
                // programmer that was active before it and leaves the cue info null, and the next
                // one clears the record and goes back to the current programmer cue.
                if (previousProgrammer == AcwProgrammerIdPair.Empty)
                {
                    previousProgrammer = e.PreviousProgrammer;
                    // The handle returned here is not kept, so the cue info becomes null and
                    // UpdateProgrammerEffects reads the effects for the recorded programmer from
                    // Titan instead.
                    this.Programmers.GetProgrammerCueHandle(previousProgrammer.PlaybackId, previousProgrammer.CueId);
                }
                else
                {
                    previousProgrammer = AcwProgrammerIdPair.Empty;
                    handle = Programmers.GetProgrammerCueHandle();
                }
            }
            else
            {
                handle = Programmers.GetProgrammerCueHandle();
            }

            if (handle != null)
            {
                this.ProgrammerCueInfo = handle.Info;
            }
            else
            {
                this.ProgrammerCueInfo = null;
            }
        }

        /// <summary>
        /// Gets an instance of the info block that describes the state of the programmer cue.
        /// </summary>
        protected PlaybackCueStateInfo ProgrammerCueInfo
        {
            get { return this.cueInfo; }
            set
            {
                // Assigning the same info again does nothing; a new info swaps the Updated
                // subscription from the old block to the new one, so only one cue info ever raises
                // updates here, and then the effects are refreshed.
                if (this.cueInfo != value)
                {
                    if (this.cueInfo != null)
                        this.cueInfo.Updated -= new EventHandler(OnProgrammerCueUpdated);
                    this.cueInfo = value;
                    if (this.cueInfo != null)
                        this.cueInfo.Updated += new EventHandler(OnProgrammerCueUpdated);

                    UpdateProgrammerEffects();
                }
            }
        }

        private void OnProgrammerCueUpdated(object sender, EventArgs e)
        {
            this.UpdateProgrammerEffects();
        }

        public override void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
        {
            base.Clear(mask, presets, selected, clearAllProgrammers, fadeTime);

            // Clearing the programmer also clears the pixel map effect selection.
            this.ClearEffectSelection();
        }

        //--------------------------------------------------------
        public IEnumerable<PixelMapEffectHandle> ProgrammerEffects { get; protected set; }

        public IEnumerable<PixelMapEffectHandle> GetProgrammerEffectsFromTitan()
        {
            try
            {
                // While a previous programmer is recorded, its cue is read instead of the current
                // one, matching the toggle in Programmers_ProgrammerChanged.
                PlaybackCueInformation cueInfo = (previousProgrammer == AcwProgrammerIdPair.Empty)
                    ? this.Playbacks.GetProgrammerInfo()
                    : this.Playbacks.GetProgrammerInfo(previousProgrammer);

                // Get the ids to process
                IEnumerable<Int32> ids = cueInfo.CueEffects;

                // Transform into the handles to return
                return (from id in ids select (this.Controller.GetHandle(id))).ToList();
            }
            catch (global::System.ServiceModel.CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                return Enumerable.Empty<PixelMapEffectHandle>();
            }
        }

        public void UpdateProgrammerEffects()
        {
            try
            {
                IEnumerable<PixelMapEffectHandle> newProgrammerFixtures;

                // Do not make programmer calls when we have working data
                if (this.ProgrammerCueInfo == null)
                {
                    newProgrammerFixtures = GetProgrammerEffectsFromTitan();
                }
                else
                {
                    IEnumerable<Int32> ids = ProgrammerCueInfo.Cue.CueEffects;
                    newProgrammerFixtures = (from id in ids select (this.Controller.GetHandle(id))).ToList();
                }

                // The change event is raised only when the effect list actually differs, so
                // repeated post render notifications with the same effects do not make the view
                // rebind.
                if (newProgrammerFixtures != null
                    &&
                   (!Algorithms.EqualCollections(this.ProgrammerEffects, newProgrammerFixtures)))                  
                {
                    this.ProgrammerEffects = newProgrammerFixtures;
                    this.OnProgrammerEffectsChanged();
                }
            }
            catch (global::System.ServiceModel.CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        //--------------------------------------------------------

        public event EventHandler ProgrammerEffectsChanged;

        protected void OnProgrammerEffectsChanged()
        {
            if (this.ProgrammerEffectsChanged != null)
                this.ProgrammerEffectsChanged(this, EventArgs.Empty);
        }

        void Controller_EffectNotification(object sender, EventArgs<AcwEventDataCollection<PixelMapLifecycleEventData>> e)
        {
            // Are any of the items in the collection a post render event?
            if (e.Data.Items.Any(i => (i.Value.Type == PixelMapperLifecycleEvents.PostRender)))
            {
                this.UpdateProgrammerEffects();
            }
        }

        //--------------------------------------------------------
        // Support for pixel map effect selection and editing

        public TitanHandleSelection<PixelMapEffectHandle, int> EffectSelection { get; protected set; }

        [MenuAction("Selection.Toggle", typeof(ItemHandleHandler))]
        public void ToggleSelection(Handle effectHandle)
        {
            this.EffectSelection.Toggle(effectHandle as PixelMapEffectHandle);
        }

        [MenuAction("Selection.StartNew", typeof(VoidHandler))]
        public void StartNew()
        {
            this.EffectSelection.StartNew = true;
        }

        [MenuAction("Selection.Clear", typeof(VoidHandler))]
        public void ClearEffectSelection()
        {
            this.EffectSelection.Clear();
        }

        //--------------------------------------------------------
        public override void Reset()
        {
            // The base reset always runs, even when refreshing or rebuilding the lists throws.
            try
            {
                this.RefreshProperties();

                this.EffectSelection = new TitanHandleSelection<PixelMapEffectHandle, int>();

                this.ViewPixelEffectHandles = new List<PixelMapEffectHandle>();

                // Programmer effects are emptied and listeners told, so views drop effects from
                // the previous show.
                this.ProgrammerEffects = Enumerable.Empty<PixelMapEffectHandle>();
                this.OnProgrammerEffectsChanged();
            }
            finally
            {
                base.Reset();
            }
        }

        //--------------------------------------------------------
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Effects are loaded once the show has been initialised, so the first list does not
            // wait for a post render event.
            this.UpdateProgrammerEffects();
        }

        //--------------------------------------------------------
        #region IDisposable Members

        bool disposed = false;
        public override void Dispose(bool disposing)
        {
            // Only the first dispose with disposing set unsubscribes; disposed is set only after
            // the unsubscribe succeeds, while the base dispose runs either way.
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        this.Controller.EffectNotification -= new EventHandler<EventArgs<AcwEventDataCollection<PixelMapLifecycleEventData>>>(Controller_EffectNotification);
                        disposed = true;
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }
            }
        }

        #endregion IDisposable Members

        //--------------------------------------------------------
        public IPixelMapper PixelMapper
        {
            // Every remote pixel map call goes through the controller's processor, so this needs a
            // non-null Controller.
            get { return this.Controller.TitanPixelMapper; }
        }
    }
}
