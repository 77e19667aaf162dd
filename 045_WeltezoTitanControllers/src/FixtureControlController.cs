/*
 * Keeps one state item per fixture/control pair, keyed by FixtureControlKey, and at most one
 * cached FixtureControlHandle per key. The constructor registers this controller for
 * FixtureControlHandle, so handle info and client registration calls for that type are resolved
 * here by turning the handle's ids into a key. On the first update of an item, the function table
 * is copied from the parent fixture's ControlMap. Every update then fetches fresh control info
 * from the fixtures service, and a not-found fault removes the item. Pushed control data and
 * timing events overwrite the item's fields in place and raise OnUpdated. Many of the
 * handle-provider members return fixed empty, null, false or zero values, or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw;


namespace Weltezo.Titan.Controllers
{
    public class FixtureControlController : InfoController<FixtureControlKey>, IHandleFunctionProvider
    {
        
        /// <summary>
        /// Used to look up parent fixture state for function tables and to reach the TitanFixtures
        /// service.
        /// </summary>
        private FixtureController fixtureController;
        private HandleController handleController;
        /// <summary>
        /// Handle cache keyed by fixture/control pair. No code in this class removes an entry, so a
        /// key keeps the same handle for the controller's lifetime.
        /// </summary>
        private Dictionary<FixtureControlKey, FixtureControlHandle> handles = new Dictionary<FixtureControlKey, FixtureControlHandle>();

        /// <summary>
        /// Instantiates a new <see cref="FixtureControlController"/> instance.
        /// </summary>
        /// <param name="fixtureController">Reference to the main FixtureController</param>
        public FixtureControlController(FixtureController fixtureController, HandleController handleController)
            : base(true)
        {
            this.fixtureController = fixtureController;
            this.handleController = handleController;

            handleController.RegisterHandleActionsController(typeof(Weltezo.Titan.Controllers.Handles.Custom.FixtureControlHandle), this);

            this.Reset();

        }

        /// <summary>
        /// Updates info item for provided fixtureId and controlId
        /// </summary>
        public void UpdateControlInfoAsync(int fixtureId, int controlId)
        {
            // Only queues the work; the refresh itself happens in UpdateInfoItemMarshalled.
            this.UpdateInfoItemAsync(new FixtureControlKey(fixtureId, controlId));
        }

        /// <summary>
        /// Creates a new <see cref="FixtureControlController"/> for use in the designer.
        /// </summary>
        public FixtureControlController() : base(false) { }

        /// <summary>
        /// Registers the operation interfaces.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Nothing required
        }

        /// <summary>
        /// Attempts to locate the properties for this controller from the list of available properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            // Nothing to do
        }

        /// <summary>
        /// Creates a new info item for this controller
        /// </summary>
        protected override Weltezo.Titan.Controllers.Info.StateInfo CreateInfoItem()
        {
            // The base class creates items through this method, so every item this controller
            // passes to InitialiseInfoItem and UpdateInfoItemMarshalled is a
            // FixtureControlStateInfo, which the direct casts there rely on.
            return new Weltezo.Titan.Controllers.Info.FixtureControlStateInfo();
        }

        /// <summary>
        /// Initialises a new Info item for this controller
        /// </summary>
        /// <param name="key">Key to use to initialise a new Info item</param>
        /// <param name="info">New Info item for this controller to be initialised</param>
        protected override void InitialiseInfoItem(FixtureControlKey key, Weltezo.Titan.Controllers.Info.StateInfo info)
        {
            // Stamps the key's ids onto the new item so it can rebuild its own key, as
            // SetControlFunctions does with FixtureId and ControlId.
            Weltezo.Titan.Controllers.Info.FixtureControlStateInfo stateInfo = (Weltezo.Titan.Controllers.Info.FixtureControlStateInfo)info;
            stateInfo.FixtureId = key.FixtureId;
            stateInfo.ControlId = key.ControlId;
        }

        protected override void UpdateInfoItemMarshalled(FixtureControlKey key, Weltezo.Titan.Controllers.Info.StateInfo info)
        {
            Weltezo.Titan.Controllers.Info.FixtureControlStateInfo stateInfo = (Weltezo.Titan.Controllers.Info.FixtureControlStateInfo)info;

            try
            {
                // An empty table means the functions have not been copied yet. A control whose
                // parent supplies no functions stays empty, so the copy is attempted again on
                // every update.
                if (stateInfo.Functions.Count == 0)
                {
                    this.SetControlFunctions(stateInfo);
                }

                // Fetched on every update. The ControlInfo setter raises OnUpdated only when the
                // returned value differs from the current one.
                stateInfo.ControlInfo = TitanFixtures.GetFixtureControl(key.FixtureId, key.ControlId);
            }

            catch (FaultException<TitanNotFoundException> notfoundEx)
            {
                // Not-found is logged at Information level and the item is dropped through
                // InfoItemDeleted. A communication error is logged as a Warning and leaves the
                // item and its old data in place.
                ExceptionManager.LogException(notfoundEx, TraceEventType.Information);
                InfoItemDeleted(key);
            }

            catch (CommunicationException commEx)
            {
                ExceptionManager.LogException(commEx, TraceEventType.Warning);
            }
        }

        public override string XmlNodeName
        {
            get { return "fixtureControlController"; }
        }


        /// <summary>
        /// Creates the handle lazily. ClaimHandleLight is called only when the handle is first
        /// created, before it is cached, so repeated calls for the same ids return the same object
        /// without claiming it again.
        /// </summary>
        public FixtureControlHandle GetHandle(int fixtureId, int controlId)
        {
            FixtureControlKey key = new FixtureControlKey(fixtureId, controlId);
            FixtureControlHandle handle;

            if (!handles.TryGetValue(key, out handle))
            {
                handle = new FixtureControlHandle(fixtureId, controlId);
                handleController.ClaimHandleLight(handle);

                handles.Add(key, handle);
            }

            return handle;
        }

        /// <summary>
        /// Leaves the table untouched when the fixture info is null or has no ControlMap entry for
        /// this control id.
        /// </summary>
        private void SetControlFunctions(Weltezo.Titan.Controllers.Info.FixtureControlStateInfo controlInfo)
        {
            FixtureStateInfo fixtureInfo = fixtureController.GetFixtureInfo(controlInfo.FixtureId);
            Weltezo.Titan.Controllers.Info.FixtureControlStateInfo parent;

            if (fixtureInfo != null && fixtureInfo.ControlMap.TryGetValue(controlInfo.ControlId, out parent))
            { 
                // Add throws on a key that already exists, so clearing first lets a repeat call
                // refill the table without failing. Entries are copied into this item's own
                // dictionary instead of taking the parent's dictionary instance.
                controlInfo.Functions.Clear();

                foreach (KeyValuePair<int, FixtureControlFunctionInformation> kvp in parent.Functions)
                {
                    controlInfo.Functions.Add(kvp.Key, kvp.Value);
                }
            }
        }

        #region IHandleFunctionProvider Members

        /// <summary>
        /// The direct cast means a handle of any other type throws InvalidCastException. The same
        /// holds for RegisterInfoClient and DeRegisterInfoClient below.
        /// </summary>
        public Weltezo.Titan.Controllers.Info.StateInfo GetInfo(Handle handle)
        {
            FixtureControlHandle controlHandle = (FixtureControlHandle)handle;
            return GetInfoItem(new FixtureControlKey(controlHandle.FixtureId, controlHandle.ControlId));
        }

        /// <summary>
        /// Passes options through to the base lookup and casts the result directly to
        /// FixtureControlStateInfo.
        /// </summary>
        public Weltezo.Titan.Controllers.Info.FixtureControlStateInfo GetControlInfo(int fixtureId, int controlId, GetInfoOptions options)
        {
            return (FixtureControlStateInfo)GetInfoItem(new FixtureControlKey(fixtureId, controlId), options);
        }

        /// <summary>
        /// When AddInfoItem returns false, only ControlInfo is copied onto the stored item. The
        /// incoming item's Functions and DefaultValues are not applied in that case.
        /// </summary>
        public void AddOrUpdateInfoItem(int fixtureId, int controlId, Weltezo.Titan.Controllers.Info.FixtureControlStateInfo item)
        {
            FixtureControlKey key = new FixtureControlKey(fixtureId, controlId);

            if (!AddInfoItem(key, item))
            {
                FixtureControlStateInfo info = GetInfoItem(key) as FixtureControlStateInfo;

                if (info != null)
                {
                    info.ControlInfo = item.ControlInfo;
                }
            }
        }

        /// <summary>
        /// Clients register against the same key that GetInfo uses, so a handle and a direct id
        /// pair reach the same item.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
            FixtureControlHandle controlHandle = (FixtureControlHandle)handle;
            RegisterInfoClient(client, new FixtureControlKey(controlHandle.FixtureId, controlHandle.ControlId));
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            FixtureControlHandle controlHandle = (FixtureControlHandle)handle;
            DeRegisterInfoClient(client, new FixtureControlKey(controlHandle.FixtureId, controlHandle.ControlId));
        }

        public string GetDescription(Handle handle, bool shortLegend)
        {
            return string.Empty;
        }

        public void Delete(Weltezo.Acw.AcwTransactionToken token, IEnumerable<Handle> handles)
        {
        }

        public void Copy(Weltezo.Acw.AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        public void Move(Weltezo.Acw.AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
        }

        public void Link(Weltezo.Acw.AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
        }

        /// <summary>
        /// With false, no group accepts a FixtureControlHandle through this provider.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }

        public void SetNotes(Weltezo.Acw.AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(Weltezo.Acw.AcwTransactionToken token, Handle handle, string newLegend)
        {
        }

        public string GetLegend(Handle handle)
        {
            return string.Empty;
        }

        public void SetIconId(Weltezo.Acw.AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        public int GetIconId(Handle handle)
        {
            return 0;
        }

        public void SetHalo(Weltezo.Acw.AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            return AcwUserNumber.Empty;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            // Returns user number 0 through a float conversion, ignoring start, while
            // GetUserNumber returns AcwUserNumber.Empty.
            return (AcwUserNumber)0f;
        }

        public bool CanSetUserNumber
        {
            get { return false; }
        }

        public void SetUserNumber(Weltezo.Acw.AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        /// <summary>
        /// These lookups return null rather than an empty collection, so callers must check for
        /// null.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return null;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return null;
        }

        /// <summary>
        /// Read through fixtureController on each access, so it always reflects the service that
        /// controller currently holds.
        /// </summary>
        public Weltezo.Acw.Titan.IFixtures TitanFixtures
        {
            get { return fixtureController.TitanFixtures; }
        }

        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        #endregion

        /// <summary>
        /// Applies a pushed control-data event in place; a null info is ignored. Only the first
        /// Levels.Length entries of Levels are copied.
        /// </summary>
        internal void UpdateFixtureControlData(Weltezo.Titan.Controllers.Info.FixtureControlStateInfo infoControl, Acw.Titan.Fixtures.Events.FixtureControlData control)
        {
            // Only infoControl is null-checked. The control argument and ControlInfo must both be
            // non-null.
            if (infoControl != null)
            {
                infoControl.FixtureId = control.FixtureId;
                infoControl.ControlId = control.ControlId;

                // The bound comes from the item's own Levels array, so control.Levels needs at
                // least as many entries. For example, with 3 levels, indices 0 to 2 are replaced
                // and the array instance itself is kept.
                for (int i = 0; i < infoControl.ControlInfo.Levels.Length; ++i)
                {
                    infoControl.ControlInfo.Levels[i] = control.Levels[i];
                }

                infoControl.ControlInfo.ActivePlayback = control.Playback.PlaybackId;
                infoControl.ControlInfo.ActiveCue = control.Playback.CueId;
                infoControl.ControlInfo.PlaybackPriority = control.PlaybackPriority;
                infoControl.ControlInfo.Tracking = control.TrackingMode;
                infoControl.ControlInfo.CueFadeDirection = control.CueFadeDirection;
                // The field writes above go straight into ControlInfo and bypass its setter, so
                // OnUpdated is raised once here after all of them.
                infoControl.OnUpdated();
            }
        }

        internal void UpdateFixtureControlTimes(Weltezo.Titan.Controllers.Info.FixtureControlStateInfo infoControl, Weltezo.Acw.Titan.Fixtures.Events.FixtureControlTimes control)
        {
            if (infoControl != null)
            {
                infoControl.FixtureId = control.FixtureId;
                infoControl.ControlId = control.ControlId;

                infoControl.ControlInfo.ActivePlayback = control.PlaybackId;
                infoControl.ControlInfo.ActiveCue = control.CueId;

                infoControl.ControlInfo.Times.FadeSource = control.Times.FadeSource;
                infoControl.ControlInfo.Times.Fade = control.Times.Fade;
                infoControl.ControlInfo.Times.DelaySource = control.Times.DelaySource;
                infoControl.ControlInfo.Times.Delay = control.Times.Delay;

                // Requires ControlInfo.Levels to have at least one entry. The first level's
                // ProgrammerId is set to the event's playback id.
                infoControl.ControlInfo.Levels[0].ProgrammerId = control.PlaybackId;

                infoControl.OnUpdated();
            }
        }

        /// <summary>
        /// Any request to change a FixtureControlHandle into another handle type throws
        /// NotSupportedException.
        /// </summary>
        public Handle MutateHandle(Weltezo.Acw.AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }

    }
}
