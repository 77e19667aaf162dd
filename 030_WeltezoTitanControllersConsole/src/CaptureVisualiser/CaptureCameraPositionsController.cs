/*
 * Maintains a store-backed set of capture camera positions, with a map from each preset view to
 * its current position, and offers menu actions to add user positions, overwrite a preset from a
 * live camera and list the positions that have no preset. InitialiseShow seeds the preset map with
 * built-in defaults and then synchronises handles under a distributed lock. Each time an info item
 * is updated, its state info is refreshed and, if it carries a preset, replaces that preset's map
 * entry. Preset lookups and updates read this map, so they see the defaults until stored presets
 * have been applied. Handle map changes are relayed to listeners through PositionsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.ExceptionHandling;
using System.ServiceModel;
using System.Management;
using System.Diagnostics;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.Controllers.DistributedProperties;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    [MenuProvider("CaptureCameraPositions")]
    public class CaptureCameraPositionsController : HandleEntityStoreController<CaptureCameraPositionHandle>
    {
        public const string EntityType = "CaptureCameraPositions";

        /// <summary>
        /// Maps each preset to a position: filled with defaults in InitialiseShow and overwritten
        /// by stored entities whose Preset is not None; UpdatePresetCameraPosition treats an entry
        /// with Id 0 as having no stored entity yet.
        /// </summary>
        private Dictionary<CaptureCameraPresetPosition, CaptureCameraPosition> presetPositionsMap = new Dictionary<CaptureCameraPresetPosition, CaptureCameraPosition>();

        private DistributedPropertiesController DistributedProperties { get; set; }
        public IconController Icons { get; set; }

        public CaptureCameraPositionsController(IconController icons, HandleController handleController, DistributedPropertiesController distributedPropertiesController) : base(EntityType, handleController )
        {
            this.DistributedProperties = distributedPropertiesController;
            this.Icons = icons;
            RegisterInterfaces();
            this.RefreshProperties();
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            // Clearing first drops presets kept from an earlier show, so a preset with no stored
            // entity falls back to its default rather than a stale value.
            presetPositionsMap.Clear();
            presetPositionsMap[CaptureCameraPresetPosition.FrontView] = CaptureCameraPosition.Front;
            presetPositionsMap[CaptureCameraPresetPosition.LeftSideView] = CaptureCameraPosition.LeftSide;
            presetPositionsMap[CaptureCameraPresetPosition.RightSideView] = CaptureCameraPosition.RightSide;
            presetPositionsMap[CaptureCameraPresetPosition.TopView] = CaptureCameraPosition.Top;
            // Goes through this class's override, so the base synchronisation only runs if the
            // distributed lock is obtained.
            SynchroniseHandlesWithTitan(null);
        }

        public override void SynchroniseHandlesWithTitan(Type handleType)
        {
            var token = Session.CreateScriptToken("Synchronise Capture Camera Positions", false);
            token.System = true;
            // If the lock cannot be taken, synchronisation is skipped without error; autoLock is
            // disposed at the end of the using block either way.
            using (var autoLock = DistributedProperties.TryGetLock(token, "CaptureCameraPositions.SyncroniseWithTitan", true, AcwLockState.EnterHighConcurrency, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(45)))
            {
                if (autoLock.Succeeded)
                {
                    base.SynchroniseHandlesWithTitan(handleType);
                }
            }
        }

        protected override CaptureCameraPositionHandle CreateHandle(int titanId)
        {
            return new CaptureCameraPositionHandle(titanId);
        }

        protected override CaptureCameraPositionHandle CreateHandle(int titanId, string group, int page, int index)
        {
            return new CaptureCameraPositionHandle(titanId, group, page, index);
        }

        /// <summary>
        /// Camera positions have no user numbers: these overrides report -1, never free, Empty as
        /// the next free number and no handle for any number.
        /// </summary>
        public override AcwUserNumber GetUserNumber(Handle handle)
        {
            return (AcwUserNumber)(-1);
        }

        public override bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public override AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }

        public override Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        protected override Weltezo.Titan.Controllers.Info.StateInfo CreateInfoItem()
        {
            return new CaptureCameraPositionStateInfo();
        }

        /// <summary>
        /// Reuses the existing Info object when there is one, replacing only its Data, so the
        /// instance that presetPositionsMap may already hold is the one that gets updated.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, Weltezo.Titan.Controllers.Info.StateInfo info)
        {
            try
            {
                CaptureCameraPositionStateInfo updateInfoItem = (CaptureCameraPositionStateInfo)info;
                AcwGenericEntity entityInformationFromStore = this.GetEntityInformationFromStore(id);
                if (updateInfoItem.Info == null)
                {
                    updateInfoItem.Info = new CaptureCameraPosition(entityInformationFromStore);
                }
                else
                {
                    updateInfoItem.Info.Data = entityInformationFromStore;
                }
                updateInfoItem.OnUpdated();

                // An entity whose Preset is None leaves the map untouched.
                if (updateInfoItem.Info.Preset != CaptureCameraPresetPosition.None)
                {
                    presetPositionsMap[updateInfoItem.Info.Preset] = updateInfoItem.Info;
                }
            }
            catch (FaultException<TitanNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Information);
                this.InfoItemDeleted(id);
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        public override string XmlNodeName => "CaptureCameraPositionsController";

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("CaptureCameraPositions.Controller", this);
        }

        [MenuAction("AddCameraPosition", "Add Camera Position")]
        public void AddCameraPosition(CaptureCameraPositionHandle handle, CaptureCameraPositionsContainer postionsContainer, AvailableCameras selectedCamera, string legend)
        {
            if (postionsContainer != null)
            {
                CaptureCameraPosition position = postionsContainer.Positions[selectedCamera];
                if (position != null && handle.TitanId == -1)
                {

                    var newPosition = new CaptureCameraPosition();
                    newPosition.UpdatePosition(position);
                    newPosition.Legend = legend;
                    AddItemToTitanEntityStore(this.Session.CreateToken(), newPosition);
                }
            }

        }

        [MenuAction("UpdatePresetCameraPosition", "Update Preset Camera Position")]
        public void UpdatePresetCameraPosition(CaptureCameraPresetPosition preset, CaptureCameraPositionsContainer postionsContainer, AvailableCameras selectedCamera)
        {
            if (postionsContainer != null)
            {
                CaptureCameraPosition position = postionsContainer.Positions[selectedCamera];
                CaptureCameraPosition existingPosition;
                if (position != null && presetPositionsMap.TryGetValue(preset, out existingPosition))
                {
                    // Id 0 is taken to mean the preset has no stored entity yet, so a new entity
                    // carrying this preset is added instead of updating one.
                    if (existingPosition.Id == 0)
                    {
                        var newPosition = new CaptureCameraPosition();
                        newPosition.UpdatePosition(position);
                        newPosition.Preset = preset;
                        Store.AddEntity(this.Session.CreateToken(), EntityType, newPosition.Data, false);
                    }
                    else
                    {
                        var updateInfo = GetCameraPosition(existingPosition.Id);
                        if (updateInfo != null)
                        {
                            var item = updateInfo.Info;
                            if (item != null)
                            {
                                // The local copy is updated first, then each of the ten position,
                                // orientation, focus and zoom fields is written to the store
                                // separately under one script token.
                                item.UpdatePosition(position);

                                var token = Session.CreateScriptToken(null, false);
                                Store.SetProperty(token, EntityType, item.Id, "PositionX", position.PositionX);
                                Store.SetProperty(token, EntityType, item.Id, "PositionY", position.PositionY);
                                Store.SetProperty(token, EntityType, item.Id, "PositionZ", position.PositionZ);
                                Store.SetProperty(token, EntityType, item.Id, "OrientationX", position.OrientationX);
                                Store.SetProperty(token, EntityType, item.Id, "OrientationY", position.OrientationY);
                                Store.SetProperty(token, EntityType, item.Id, "OrientationZ", position.OrientationZ);
                                Store.SetProperty(token, EntityType, item.Id, "FocusX", position.FocusX);
                                Store.SetProperty(token, EntityType, item.Id, "FocusY", position.FocusY);
                                Store.SetProperty(token, EntityType, item.Id, "FocusZ", position.FocusZ);
                                Store.SetProperty(token, EntityType, item.Id, "Zoom", position.Zoom);
                            }
                        }

                    }

                }
            }
        }

        [MenuAction("GetPresetPosition")]
        public CaptureCameraPosition GetPresetPosition(CaptureCameraPresetPosition preset)
        {
            CaptureCameraPosition returnValue;
            // A preset missing from the map, such as None, falls back to the Front default.
            if (!presetPositionsMap.TryGetValue(preset, out returnValue))
            {
                returnValue = Weltezo.Titan.Controllers.Console.CaptureVisualiser.CaptureCameraPosition.Front;
            }
            return returnValue;
        }

        public virtual CaptureCameraPositionStateInfo GetCameraPosition(int cameraPositionId)
        {
            return this.GetInfoItem(cameraPositionId) as CaptureCameraPositionStateInfo;
        }

        public IEnumerable<CaptureCameraPositionHandle> GetAllCameraPositions()
        {
            return this.GetAllHandles(typeof(CaptureCameraPositionHandle), true).Cast<CaptureCameraPositionHandle>();
        }

        [MenuAction("CameraPositionsMenuItemList", typeof(MenuItemsHandler))]
        public List<MenuItem> CamersPositionsMenuItemList()
        {
            List<MenuItem> returnValue = new List<MenuItem>();
            // itemMapLock is held while enumerating infoMap; only positions with Preset None are
            // listed, each keyed by its Id, labelled with its legend and tagged with the position
            // itself.
            lock (itemMapLock)
            {
                foreach (CaptureCameraPositionStateInfo cameraPos in infoMap.Values)
                {
                    if (cameraPos != null)
                    {
                        var camInfo = cameraPos.Info;
                        if (camInfo != null && camInfo.Preset == Weltezo.Titan.Controllers.Console.CaptureVisualiser.CaptureCameraPresetPosition.None)
                        {
                            MenuItem item = new MenuItem(camInfo.Id.ToString(), camInfo.Legend, camInfo.Legend);
                            item.Tag = camInfo;
                            returnValue.Add(item);
                        }
                    }
                }
            }
            return returnValue;
        }

        public event EventHandler PositionsChanged;
        /// <summary>
        /// Every handle map change is raised as PositionsChanged with empty arguments, so listeners
        /// learn that something changed but not what.
        /// </summary>
        protected override void HandleMap_HandleMapChanged(object sender, EventArgs e)
        {
            if (PositionsChanged != null)
            {
                PositionsChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnItemCreated(ItemCreatedEventArgs args)
        {
            base.OnItemCreated(args);
            GetHandle(args.ItemId);
        }

        protected override void OnItemDeleted(ItemDeletedEventArgs args)
        {
            base.OnItemDeleted(args);
            var handle = GetHandle(args.ItemId);
            if (handle != null)
            {
                // Once the base has processed the deletion, the item's handle, if one exists, is
                // released back to the handle controller.
                handleController.ReleaseHandle(null, handle);
            }
        }
    }
}
