using Weltezo.Acw.Titan.Media;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using System.Collections.Generic;
using System.Drawing;
namespace Weltezo.Titan.Controllers.Editor
{
    /// <summary>
    /// TitanSurfaceEditor class.
    /// </summary>
    [MenuProvider("Editor.TitanSurfaces")]
    public class TitanSurfaceEditor : EditorItem
    {
        /// <summary>
        /// This enum lists all component properties the editor can currently bulk update.
        /// </summary>
        private enum TitanSurfaceEditorProperties
        {
            /// <summary>
            /// None is the default enum value. The other members name the queued bulk update kinds,
            /// and FinishBulkPropertyUpdate acts on those listed in its switch.
            /// </summary>
            None = 0,
            TitanSurfaceLegend,
            TitanSurfaceCanvasResolution,
            TitanSurfaceRenderOrder,
            TitanSurfaceLayerLegend
        }

        /// <summary>
        /// While true, legend, resolution and layer legend edits from the menu are queued in
        /// propertiesToBulkUpdate instead of being sent to the controller.
        /// </summary>
        private bool bulkPropertyUpdateInProgress;
        // Use a HashSet so entries are unique
        private HashSet<TitanSurfaceEditorProperties> propertiesToBulkUpdate;
        private TitanSurfaceController titanSurfaceController;

        [MenuProperty("ContextTitanSurface")]
        private readonly MenuProperty<TitanSurfaceHandle> contextTitanSurfaceProperty;

        private TitanSurfaceStateInfo contextTitanSurfaceStateInfo;

        [MenuProperty("ContextTitanSurface.Id")]
        private readonly MenuProperty<int> contextTitanSurfaceIdProperty;
        [MenuProperty("ContextTitanSurface.Legend")]
        private readonly MenuProperty<string> contextTitanSurfaceLegendProperty;
        [MenuProperty("ContextTitanSurface.CanvasResolutionX")]
        private readonly MenuProperty<int> contextTitanSurfaceCanvasResolutionXProperty;
        [MenuProperty("ContextTitanSurface.CanvasResolutionY")]
        private readonly MenuProperty<int> contextTitanSurfaceCanvasResolutionYProperty;
        [MenuProperty("ContextTitanSurface.RenderOrder")]
        private readonly MenuProperty<bool> contextTitanSurfaceRenderOrderProperty;

        [MenuProperty("ContextTitanSurfaceLayer")]
        private readonly MenuProperty<FixtureHandle> contextTitanSurfaceLayerProperty;

        private FixtureStateInfo contextTitanSurfaceLayerStateInfo;

        [MenuProperty("ContextTitanSurfaceLayer.Id")]
        private readonly MenuProperty<int> contextTitanSurfaceLayerIdProperty;
        [MenuProperty("ContextTitanSurfaceLayer.Legend")]
        private readonly MenuProperty<string> contextTitanSurfaceLayerLegendProperty;

        public TitanSurfaceEditor(FixtureController fixtures, TitanSurfaceController titanSurfaces)
            : base(fixtures)
        {
            propertiesToBulkUpdate = new HashSet<TitanSurfaceEditorProperties>();

            contextTitanSurfaceProperty = new MenuProperty<TitanSurfaceHandle>(null);
            contextTitanSurfaceIdProperty = new MenuProperty<int>(0);
            contextTitanSurfaceLegendProperty = new MenuProperty<string>(string.Empty) { DisplayName = "Legend" };
            // Initial width and height shown before any surface has been put in context.
            contextTitanSurfaceCanvasResolutionXProperty = new MenuProperty<int>(1024) { DisplayName = "Resolution Width" };
            contextTitanSurfaceCanvasResolutionYProperty = new MenuProperty<int>(1024) { DisplayName = "Resolution Height" };
            contextTitanSurfaceRenderOrderProperty = new MenuProperty<bool>(true) { DisplayName = "Render Order" };

            contextTitanSurfaceLayerProperty = new MenuProperty<FixtureHandle>(null);
            contextTitanSurfaceLayerIdProperty = new MenuProperty<int>(0);
            contextTitanSurfaceLayerLegendProperty = new MenuProperty<string>(string.Empty) { DisplayName = "Legend" };

            // Assigned through the property so the TitanSurfaceDeleted subscription is made.
            // Registration follows, after every menu property has been created.
            TitanSurfaces = titanSurfaces;
            RegisterInterfaces();
        }

        /// <summary>
        /// <see cref="IEditorItem.RegisterInterfaces"/>
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registered under the same name as the MenuProvider attribute on this class.
            Provider.RegisterProperty("Editor.TitanSurfaces", this);
            Provider.RegisterProvider(this);
        }

        private TitanSurfaceController TitanSurfaces
        {
            get
            {
                return titanSurfaceController;
            }
            set
            {
                // The equality check prevents a second subscription, which would run the deletion
                // handler twice per event.
                if (titanSurfaceController != value)
                {
                    if (titanSurfaceController != null)
                    {
                        // Unattach from event in old TitanSurface Controller
                        titanSurfaceController.TitanSurfaceDeleted -= TitanSurfaces_TitanSurfaceDeleted;
                    }

                    titanSurfaceController = value;

                    if (titanSurfaceController != null)
                    {
                        // Attach to event in new TitanSurface Controller
                        titanSurfaceController.TitanSurfaceDeleted += TitanSurfaces_TitanSurfaceDeleted;
                    }
                }
            }
        }

        /// <summary>
        /// When the surface in context is deleted, the context is cleared. Ids are compared with
        /// TitanId, the same value exposed as ContextTitanSurface.Id.
        /// </summary>
        private void TitanSurfaces_TitanSurfaceDeleted(object sender, int titanSurfaceId)
        {
            if (ContextTitanSurface != null && titanSurfaceId == ContextTitanSurface.TitanId)
            {
                ContextTitanSurface = null;
            }
        }

        /// <summary>
        /// The ContextTitanSurface property contains a TitanSurfaceHandle representing the Titan Surface currently in context.
        /// </summary>
        public TitanSurfaceHandle ContextTitanSurface
        {
            get { return contextTitanSurfaceProperty.Value; }
            set { contextTitanSurfaceProperty.Value = value; }
        }

        /// <summary>
        /// Set a Titan Surface to be in the current Titan Surface context.
        /// </summary>
        /// <param name="handle">Handle identifying the Titan Surface.</param>
        [MenuAction("SetContextTitanSurface")]
        public void SetContextTitanSurface(Handle handle)
        {
            // The as cast turns any handle that is not a TitanSurfaceHandle into null, which
            // clears the context.
            ContextTitanSurface = handle as TitanSurfaceHandle;
        }

        /// <summary>
        /// Set a Titan Surface to be in the currently Titan Surface context, with the specified Titan Surface Id.
        /// </summary>
        /// <param name="titanSurfaceId">Id of the Titan Surface to select as the context.</param>
        [MenuAction("SetContextTitanSurfaceById")]
        public void SetContextTitanSurfaceById(int titanSurfaceId)
        {
            // Ids of zero or below clear the context instead of looking up a handle.
            if (titanSurfaceId > 0)
            {
                SetContextTitanSurface(TitanSurfaces.GetSurfaceHandle(titanSurfaceId));
            }
            else
            {
                ContextTitanSurface = null;
            }
        }

        /// <summary>
        /// Method is invoked when a key property is changed in the GUI.
        /// As a consequence, we need to update the state info object used for the TitanSurface properties exposed in the Menu.
        /// Property changes originating from elsewhere than the GUI will be ignored.
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="args">Arguments passed together with the event</param>
        [MenuPropertyChanged("ContextTitanSurface")]
        protected void ContextTitanSurface_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Only changes not authored by Owner rebind the state info. The handle's Info becomes
            // the source for the surface properties shown in the menu, and a null or non-surface
            // handle leaves nothing bound.
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                var handle = args.NewValue as TitanSurfaceHandle;

                if (handle == null)
                {
                    ContextTitanSurfaceStateInfo = null;
                }
                else
                {
                    ContextTitanSurfaceStateInfo = handle.Info;
                }
            }
        }

        private TitanSurfaceStateInfo ContextTitanSurfaceStateInfo
        {
            get
            {
                return contextTitanSurfaceStateInfo;
            }
            set
            {
                // The old object is detached before the new one is attached, so Updated events
                // from a surface no longer in context do not overwrite the menu. The equality
                // check prevents subscribing the same handler twice.
                if (contextTitanSurfaceStateInfo != value)
                {
                    if (contextTitanSurfaceStateInfo != null)
                    {
                        // Unattach from event in old state info
                        contextTitanSurfaceStateInfo.Updated -= ContextTitanSurfaceStateInfo_Updated;
                    }

                    contextTitanSurfaceStateInfo = value;

                    if (contextTitanSurfaceStateInfo != null)
                    {
                        // Attach to event in new state info
                        contextTitanSurfaceStateInfo.Updated += ContextTitanSurfaceStateInfo_Updated;
                    }
                    // The refresh runs only when a different state info object is assigned.
                    // Assigning the same one again neither resubscribes nor refreshes.
                    UpdateContextTitanSurfaceProperties();
                }
            }
        }

        private void ContextTitanSurfaceStateInfo_Updated(object sender, System.EventArgs e)
        {
            UpdateContextTitanSurfaceProperties();
        }

        private void UpdateContextTitanSurfaceProperties()
        {
            // The menu values are filled only while both the handle and its state info are
            // present. Otherwise every surface property is reset with Owner credentials, so the
            // changed handlers ignore the reset and nothing is sent to the controller.
            if (ContextTitanSurface != null && ContextTitanSurfaceStateInfo != null)
            {
                ContextTitanSurfaceId = ContextTitanSurface.TitanId;
                ContextTitanSurfaceLegend = ContextTitanSurface.Legend;
                // Width and height come from the state info, while Id and Legend come from the
                // handle itself.
                ContextTitanSurfaceCanvasResolutionX = contextTitanSurfaceStateInfo.CanvasResolution.Width;
                ContextTitanSurfaceCanvasResolutionY = contextTitanSurfaceStateInfo.CanvasResolution.Height;
                ContextTitanSurfaceRenderOrder = contextTitanSurfaceStateInfo.LayerRenderOrder;
            }
            else
            {
                contextTitanSurfaceIdProperty.Reset(MenuPropertyAuthorCredentials.Owner);
                contextTitanSurfaceLegendProperty.Reset(MenuPropertyAuthorCredentials.Owner);
                contextTitanSurfaceCanvasResolutionXProperty.Reset(MenuPropertyAuthorCredentials.Owner);
                contextTitanSurfaceCanvasResolutionYProperty.Reset(MenuPropertyAuthorCredentials.Owner);
                contextTitanSurfaceRenderOrderProperty.Reset(MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// ContextTitanSurface.Id property.
        /// </summary>
        /// <remarks>
        /// The value of this property can only be obtained, not modified.
        /// </remarks>
        public int ContextTitanSurfaceId
        {
            get
            {
                return contextTitanSurfaceIdProperty.Value;
            }
            set
            {
                // Written with Owner credentials so the menu treats the value as coming from this
                // editor.
                contextTitanSurfaceIdProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// ContextTitanSurface.Legend property.
        /// </summary>
        public string ContextTitanSurfaceLegend
        {
            get { return contextTitanSurfaceLegendProperty.Value; }
            set { contextTitanSurfaceLegendProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// ContextTitanSurface.Legend value changed event-handling method.
        /// </summary>
        [MenuPropertyChanged("ContextTitanSurface.Legend")]
        protected void ContextTitanSurfaceLegend_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Changes authored by Owner come from this editor refreshing the menu from the
            // surface's state info. Forwarding them would write values just read from the surface
            // back to it.
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner && ContextTitanSurface != null)
            {
                if (!bulkPropertyUpdateInProgress)
                {
                    TitanSurfaces.SetTitanSurfaceProperty(ContextTitanSurfaceId, TitanSurfaceProperties.Legend, args.NewValue);
                }
                else
                {
                    // During a bulk update only the kind of change is recorded, not the value.
                    // FinishBulkPropertyUpdate reads the menu property at that point, so the last
                    // value entered wins, and repeated edits of one property produce a single
                    // write.
                    propertiesToBulkUpdate.Add(TitanSurfaceEditorProperties.TitanSurfaceLegend);
                }
            }
        }

        /// <summary>
        /// ContextTitanSurface.CanvasResolutionX property.
        /// </summary>
        public int ContextTitanSurfaceCanvasResolutionX
        {
            get { return contextTitanSurfaceCanvasResolutionXProperty.Value; }
            set { contextTitanSurfaceCanvasResolutionXProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// ContextTitanSurface.CanvasResolutionX value changed event-handling method.
        /// </summary>
        [MenuPropertyChanged("ContextTitanSurface.CanvasResolutionX")]
        protected void ContextTitanSurfaceCanvasResolutionX_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner && ContextTitanSurface != null)
            {
                if (!bulkPropertyUpdateInProgress)
                {
                    // Resolution is always sent as a whole Size, pairing the new width with the
                    // height currently shown. For example, with height 1024 and width changed to
                    // 1920, the controller receives Size(1920, 1024).
                    TitanSurfaces.SetTitanSurfaceProperty(ContextTitanSurfaceId, TitanSurfaceProperties.CanvasResolution, new Size((int)args.NewValue, ContextTitanSurfaceCanvasResolutionY));
                }
                else
                {
                    // Width and height share one queue entry, so editing both inside a bulk update
                    // produces one CanvasResolution write carrying both values instead of two
                    // writes with an intermediate size.
                    propertiesToBulkUpdate.Add(TitanSurfaceEditorProperties.TitanSurfaceCanvasResolution);
                }
            }
        }

        /// <summary>
        /// ContextTitanSurface.CanvasResolutionY property.
        /// </summary>
        public int ContextTitanSurfaceCanvasResolutionY
        {
            get { return contextTitanSurfaceCanvasResolutionYProperty.Value; }
            set { contextTitanSurfaceCanvasResolutionYProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// ContextTitanSurface.CanvasResolutionY value changed event-handling method.
        /// </summary>
        [MenuPropertyChanged("ContextTitanSurface.CanvasResolutionY")]
        protected void ContextTitanSurfaceCanvasResolutionY_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner && ContextTitanSurface != null)
            {
                if (!bulkPropertyUpdateInProgress)
                {
                    // The mirror of the width handler: with width 1920 and height changed to 1080,
                    // the controller receives Size(1920, 1080).
                    TitanSurfaces.SetTitanSurfaceProperty(ContextTitanSurfaceId, TitanSurfaceProperties.CanvasResolution, new Size(ContextTitanSurfaceCanvasResolutionX, (int)args.NewValue));
                }
                else
                {
                    propertiesToBulkUpdate.Add(TitanSurfaceEditorProperties.TitanSurfaceCanvasResolution);
                }
            }
        }

        /// <summary>
        /// ContextTitanSurface.RenderOrder property.
        /// </summary>
        public bool ContextTitanSurfaceRenderOrder
        {
            get { return contextTitanSurfaceRenderOrderProperty.Value; }
            set { contextTitanSurfaceRenderOrderProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// ContextTitanSurface.RenderOrder value changed event-handling method.
        /// </summary>
        [MenuPropertyChanged("ContextTitanSurface.RenderOrder")]
        protected void ContextTitanSurfaceRenderOrder_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner && ContextTitanSurface != null)
            {
                // Render order is never queued by a bulk update; each change is applied
                // immediately, even between Begin and Finish.
                TitanSurfaces.SetTitanSurfaceProperty(ContextTitanSurfaceId, TitanSurfaceProperties.LayerRenderOrder, args.NewValue);
            }
        }

        /// <summary>
        /// The ContextTitanSurfaceLayer property contains a FixtureHandle representing the Titan Surface Layer currently in context.
        /// </summary>
        public FixtureHandle ContextTitanSurfaceLayer
        {
            get { return contextTitanSurfaceLayerProperty.Value; }
            set { contextTitanSurfaceLayerProperty.Value = value; }
        }

        /// <summary>
        /// Set a TitanSurfaceLayer to be in the current Titan Surface Layer context.
        /// </summary>
        /// <param name="handle">Handle identifying the TitanSurfaceLayer.</param>
        [MenuAction("SetContextTitanSurfaceLayer")]
        public void SetContextTitanSurfaceLayer(Handle handle)
        {
            // The as cast turns any handle that is not a FixtureHandle into null, which clears the
            // layer context.
            ContextTitanSurfaceLayer = handle as FixtureHandle;
        }

        /// <summary>
        /// Set a Titan Surface Layer to be in the currently Titan Surface Layer context, with the specified layer Id.
        /// </summary>
        /// <param name="titanSurfaceLayerId">Id of the Titan Surface Layer to select as the context.</param>
        [MenuAction("SetContextTitanSurfaceLayerById")]
        public void SetContextTitanSurfaceLayerById(int titanSurfaceLayerId)
        {
            // Ids of zero or below clear the layer context instead of looking up a fixture handle.
            if (titanSurfaceLayerId > 0)
            {
                ContextTitanSurfaceLayer = Fixtures.GetFixtureHandle(titanSurfaceLayerId);
            }
            else
            {
                ContextTitanSurfaceLayer = null;
            }
        }

        /// <summary>
        /// Method is invoked when a key property is changed in the GUI.
        /// As a consequence, we need to update the state info object used for the TitanSurfaceLayer properties exposed in the Menu.
        /// Property changes originating from elsewhere than the GUI will be ignored.
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="args">Arguments passed together with the event</param>
        [MenuPropertyChanged("ContextTitanSurfaceLayer")]
        protected void ContextTitanSurfaceLayer_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Only changes not authored by Owner rebind the layer state info. Setting
            // ContextTitanSurfaceLayer through this class assigns the property value directly.
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                var handle = args.NewValue as FixtureHandle;

                if (handle == null)
                {
                    ContextTitanSurfaceLayerStateInfo = null;
                }
                else
                {
                    ContextTitanSurfaceLayerStateInfo = handle.Info;
                }
            }
        }

        private FixtureStateInfo ContextTitanSurfaceLayerStateInfo
        {
            get
            {
                return contextTitanSurfaceLayerStateInfo;
            }
            set
            {
                // The same detach-then-attach order as the surface state info, so only the layer
                // in context can refresh the layer values.
                if (contextTitanSurfaceLayerStateInfo != value)
                {
                    if (contextTitanSurfaceLayerStateInfo != null)
                    {
                        // Unattach from event in old state info
                        contextTitanSurfaceLayerStateInfo.Updated -= ContextTitanSurfaceLayerStateInfo_Updated;
                    }

                    contextTitanSurfaceLayerStateInfo = value;

                    if (contextTitanSurfaceLayerStateInfo != null)
                    {
                        // Attach to event in new state info
                        contextTitanSurfaceLayerStateInfo.Updated += ContextTitanSurfaceLayerStateInfo_Updated;
                    }
                    UpdateContextTitanSurfaceLayerProperties();
                }
            }
        }

        private void ContextTitanSurfaceLayerStateInfo_Updated(object sender, System.EventArgs e)
        {
            UpdateContextTitanSurfaceLayerProperties();
        }

        private void UpdateContextTitanSurfaceLayerProperties()
        {
            // Both the layer handle and its state info are needed to fill the layer values.
            // Otherwise they are reset with Owner credentials so the legend handler does not
            // forward the reset.
            if (ContextTitanSurfaceLayer != null && ContextTitanSurfaceLayerStateInfo != null)
            {
                ContextTitanSurfaceLayerId = ContextTitanSurfaceLayer.TitanId;
                // The layer legend is taken from the fixture handle's Description.
                ContextTitanSurfaceLayerLegend = ContextTitanSurfaceLayer.Description;
            }
            else
            {
                contextTitanSurfaceLayerIdProperty.Reset(MenuPropertyAuthorCredentials.Owner);
                contextTitanSurfaceLayerLegendProperty.Reset(MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// ContextTitanSurfaceLayer.Id property.
        /// </summary>
        /// <remarks>
        /// The value of this property can only be obtained, not modified.
        /// </remarks>
        public int ContextTitanSurfaceLayerId
        {
            get
            {
                return contextTitanSurfaceLayerIdProperty.Value;
            }
            set
            {
                contextTitanSurfaceLayerIdProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// ContextTitanSurfaceLayer.Legend property.
        /// </summary>
        public string ContextTitanSurfaceLayerLegend
        {
            get { return contextTitanSurfaceLayerLegendProperty.Value; }
            set { contextTitanSurfaceLayerLegendProperty.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// ContextTitanSurfaceLayer.Legend value changed event-handling method.
        /// </summary>
        [MenuPropertyChanged("ContextTitanSurfaceLayer.Legend")]
        protected void ContextTitanSurfaceLayerLegend_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                if (!bulkPropertyUpdateInProgress)
                {
                    // A new value that is not a string reaches the controller as null.
                    TitanSurfaces.SetSurfaceLayerName(ContextTitanSurfaceLayer, args.NewValue as string);
                }
                else
                {
                    propertiesToBulkUpdate.Add(TitanSurfaceEditorProperties.TitanSurfaceLayerLegend);
                }
            }
        }

        /// <summary>
        /// Start a bulk update of Titan Surface properties in order to minimize effects from individually adjusting the properties.
        /// </summary>
        [MenuAction("BeginBulkPropertyUpdate")]
        public void BeginBulkPropertyUpdate()
        {
            // Leftover entries from an earlier, unfinished bulk update are discarded so they are
            // not applied with this one.
            propertiesToBulkUpdate.Clear();
            bulkPropertyUpdateInProgress = true;
        }

        /// <summary>
        /// Finish a bulk update of Titan Surface properties, posting all changes.
        /// </summary>
        [MenuAction("FinishBulkPropertyUpdate")]
        public void FinishBulkPropertyUpdate()
        {
            // The flag is cleared before the loop so that any menu change raised while the queued
            // edits are applied goes straight to the controller. Otherwise it would be added to
            // the set being enumerated, and changing a HashSet during a foreach throws
            // InvalidOperationException.
            bulkPropertyUpdateInProgress = false;

            // HashSet enumeration order is not defined, so each queued property is applied
            // independently of the others.
            foreach (TitanSurfaceEditorProperties property in propertiesToBulkUpdate)
            {
                switch (property)
                {
                    case TitanSurfaceEditorProperties.TitanSurfaceLegend:
                        // The context surface may have been cleared or deleted since the edit was
                        // queued. In that case the queued legend is dropped.
                        if (ContextTitanSurface != null)
                        {
                            TitanSurfaces.SetTitanSurfaceProperty(ContextTitanSurfaceId, TitanSurfaceProperties.Legend, ContextTitanSurfaceLegend);
                        }
                        break;
                    case TitanSurfaceEditorProperties.TitanSurfaceCanvasResolution:
                        if (ContextTitanSurface != null)
                        {
                            TitanSurfaces.SetTitanSurfaceProperty(ContextTitanSurfaceId, TitanSurfaceProperties.CanvasResolution, new Size(ContextTitanSurfaceCanvasResolutionX, ContextTitanSurfaceCanvasResolutionY));
                        }
                        break;
                    case TitanSurfaceEditorProperties.TitanSurfaceLayerLegend:
                        TitanSurfaces.SetSurfaceLayerName(ContextTitanSurfaceLayer, ContextTitanSurfaceLayerLegend);
                        break;
                }
            }
            // Emptying the set means a later Finish without a new Begin applies nothing again.
            propertiesToBulkUpdate.Clear();
        }

        /// <summary>
        /// Abort the currently active bulk update of Titan Surface properties, reverting to the current properties of the represented component.
        /// </summary>
        [MenuAction("CancelBulkPropertyUpdate")]
        public void CancelBulkPropertyUpdate()
        {
            // The flag is cleared first, so edits made after cancelling are applied immediately.
            bulkPropertyUpdateInProgress = false;
            propertiesToBulkUpdate.Clear();
            // Menu values edited during the bulk update are overwritten with the surface's and
            // layer's current state. With no context, they return to their reset values.
            UpdateContextTitanSurfaceProperties();
            UpdateContextTitanSurfaceLayerProperties();
        }

        [MenuAction("ClearContextTitanSurfaceAndLayer")]
        public void ClearContextTitanSurfaceAndLayer()
        {
            // Clears both contexts; each setter passes null to its menu property.
            ContextTitanSurface = null;
            ContextTitanSurfaceLayer = null;
        }
    }
}
