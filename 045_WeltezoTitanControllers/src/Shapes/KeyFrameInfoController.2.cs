using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Titan.Controllers.Shapes
{
    /// <summary>
    /// Info controller for shape key frames
    /// </summary>
    public class KeyFrameInfoController : InfoController<int>, IHandleFunctionProvider
    {
        /// <summary>
        /// Creates a new KeyFrameInfoController
        /// </summary>
        public KeyFrameInfoController(KeyFrameShapeController keyFrameShapes)
            : base(false)
        {
            KeyFrameShapes = keyFrameShapes;
        }

        /// <summary>
        /// Reset the KeyFrameInfoController
        /// </summary>
        public override void Reset()
        {
            // The base state is reset before the handle cache is cleared. After this, GetHandle
            // builds new handle instances for the same ids.
            base.Reset();

            HandleMap.Clear();
        }

        /// <summary>
        /// Gets/sets the key frame shape controller used by this controller
        /// </summary>
        public KeyFrameShapeController KeyFrameShapes { get; set; }

        /// <summary>
        /// Register any interfaces which we require
        /// </summary>
        public override void RegisterInterfaces()
        {
        }

        /// <summary>
        /// Refreshes the memory properties for this controller
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        /// <summary>
        /// Gets the name to use when transmitting this object to Titan
        /// </summary>
        public override string XmlNodeName
        {
            // This node name identifies the controller when it is transmitted to Titan.
            get { return "keyFrameInfoController"; }
        }

        /// <summary>
        /// Storage area for the handle controller
        /// </summary>
        private HandleController handleController;

        /// <summary>
        /// Gets/sets the handle controller for this controller
        /// </summary>
        public HandleController Handles
        {
            get { return handleController; }
            set
            {
                // Registration happens only when a different controller is assigned. This makes
                // this controller the actions provider for KeyFrameHandle on that controller.
                if (handleController != value)
                {
                    handleController = value;
                    handleController.RegisterHandleActionsController(typeof(KeyFrameHandle), this);
                }
            }
        }

        /// <summary>
        /// Map of all extant handles created by this controller
        /// </summary>
        private readonly Dictionary<int, KeyFrameHandle> handleMap = new Dictionary<int, KeyFrameHandle>();

        /// <summary>
        /// Gets the handle map
        /// </summary>
        private Dictionary<int, KeyFrameHandle> HandleMap
        {
            get { return handleMap; }
        }

        /// <summary>
        /// Returns the handle with the given id.
        /// </summary>
        /// <param name="keyFrameId">Id of the desired handle.</param>
        /// <returns>The requested handle if it exists, null otherwise.</returns>
        public KeyFrameHandle GetHandle(int keyFrameId)
        {
            // Handles are created lazily and cached, so each id maps to a single handle instance
            // until Reset. The lock keeps two callers from both adding the same id.
            lock (HandleMap)
            {
                KeyFrameHandle keyFrameHandle = null;
                if (!HandleMap.TryGetValue(keyFrameId, out keyFrameHandle))
                {
                    StateInfo keyFrameInfoItem = null;
                    // A handle is only created for an id that already has an info item. Otherwise
                    // null is returned and nothing is cached.
                    if (TryGetInfoItem(keyFrameId, out keyFrameInfoItem))
                    {
                        keyFrameHandle = new KeyFrameHandle(keyFrameId);
                        // The handle keeps the controller assigned at creation time. Reassigning
                        // Handles later does not update handles that are already cached.
                        keyFrameHandle.Controller = handleController;
                        HandleMap.Add(keyFrameId, keyFrameHandle);
                    }
                }

                return keyFrameHandle;
            }
        }

        /// <summary>
        /// Returns the handles with the given ids.
        /// </summary>
        /// <param name="keyFrameIds">Ids of the desired handles.</param>
        /// <returns>The requested handles.</returns>
        public IEnumerable<KeyFrameHandle> GetHandles(IEnumerable<int> keyFrameIds)
        {
            // The lookup is deferred, so each id is resolved when the result is enumerated. Ids
            // with no info item yield null entries.
            return keyFrameIds.Select(id => GetHandle(id));
        }

        /// <summary>
        /// Notifies Titan about new handles that have been created locally.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // nothing to do
        }

        /// <summary>
        /// Factory function to generate a new info item for the given item
        /// </summary>
        /// <returns>A new info item</returns>
        protected override StateInfo CreateInfoItem()
        {
            return new KeyFrameStateInfo();
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
        }

        /// <summary>
        /// Applies incoming shape data to the key frame records. Input that is not a
        /// KeyFrameShapeInfo is ignored. Frames missing from the incoming list are left in place
        /// rather than removed.
        /// </summary>
        public void UpdateInfoItems(ShapeInfoBase titanShapeInfo)
        {
            KeyFrameShapeInfo keyFrameShapeInfo = titanShapeInfo as KeyFrameShapeInfo;
            if (keyFrameShapeInfo != null)
            {
                foreach (KeyFrameInfo keyFrameInfo in keyFrameShapeInfo.KeyFrames)
                {
                    StateInfo info;
                    // A known frame is updated in place and OnUpdated is raised. An existing item
                    // that is not a KeyFrameStateInfo is left untouched.
                    if (TryGetInfoItem(keyFrameInfo.Id, out info))
                    {
                        KeyFrameStateInfo keyFrameStateInfo = info as KeyFrameStateInfo;
                        if (keyFrameStateInfo != null)
                        {
                            keyFrameStateInfo.ShapeId = keyFrameShapeInfo.Id;
                            keyFrameStateInfo.KeyFrameInfo = keyFrameInfo;
                            keyFrameStateInfo.OnUpdated();
                        }
                    }
                    else
                    {
                        // An unknown id gets a new record, so later GetHandle calls for it can
                        // create a handle.
                        KeyFrameStateInfo newInfo = new KeyFrameStateInfo();
                        newInfo.ShapeId = keyFrameShapeInfo.Id;
                        newInfo.KeyFrameInfo = keyFrameInfo;
                        AddInfoItem(keyFrameInfo.Id, newInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the info relating to the specified handle
        /// </summary>
        /// <param name="handle">Handle being queried</param>
        /// <returns>The info item relating to the handle or null if the handle is unknown/unavailable</returns>
        public StateInfo GetInfo(Handle handle)
        {
            // The handle is cast directly, so passing any handle that is not a KeyFrameHandle
            // throws InvalidCastException rather than returning null.
            return GetInfoItem(((KeyFrameHandle)handle).TitanId);
        }

        /// <summary>
        /// Gets the info relating to the specified handle as a KeyFrameStateInfo 
        /// if it exists, otherwise returns null
        /// </summary>
        /// <param name="handle">Handle being queried.</param>
        /// <returns>The info item relating to the handle or null if the handle is 
        /// unknown/unavailable or not a KeyFrameStateInfo.</returns>
        protected KeyFrameStateInfo GetKeyFrameInfo(Handle handle)
        {
            return GetInfo(handle) as KeyFrameStateInfo;
        }

        /// <summary>
        /// Gets the info relating to the specified key frame id as a 
        /// KeyFrameStateInfo if it exists, otherwise returns null.
        /// </summary>
        /// <param name="keyFrameId">The key frame id being queried.</param>
        /// <returns>The info item relating to the handle or null if the handle is 
        /// unknown/unavailable or not a KeyFrameStateInfo.</returns>
        internal KeyFrameStateInfo GetKeyFrameInfo(int keyFrameId)
        {
            return GetInfoItem(keyFrameId) as KeyFrameStateInfo;
        }
        #region IHandleFunctionProvider Implementation

        /// <summary>
        /// Registers a client object against a handle
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
        }
        /// <summary>
        /// Deregisters a client object against a handle
        /// </summary>
        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }

        /// <summary>
        /// A frame without a legend is named by position. GetIndex is zero-based and shown
        /// one-based, so index 0 gives "Key Frame 1". A handle of another type falls back to plain
        /// "Key Frame".
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;

            string legend = GetLegend(handle);
            if (string.IsNullOrEmpty(legend))
            {
                if (keyFrameHandle != null)
                {
                    return string.Format("Key Frame {0}", keyFrameHandle.GetIndex() + 1);
                }
                else
                {
                    return "Key Frame";
                }
            }
            else
            {
                // The short form is the legend alone. The long form adds the position, e.g. index
                // 2 with legend "Fade" gives "Key Frame 3: Fade".
                if (shortDescription)
                {
                    return legend;
                }
                else
                {
                    // A legend is only ever returned for a KeyFrameHandle, so keyFrameHandle is
                    // non-null on this branch.
                    return string.Format("Key Frame {0}: {1}", keyFrameHandle.GetIndex() + 1, legend);
                }
            }
        }

        /// <summary>
        /// The frame is removed from its shape first, then the handle is released, both under the
        /// same transaction token. Handles of other types are still released.
        /// </summary>
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;
            if (keyFrameHandle != null)
            {
                KeyFrameShapes.DeleteKeyFrameById(token, keyFrameHandle.Info.ShapeId, keyFrameHandle.TitanId);
                lock (HandleMap)
                {
                    HandleMap.Remove(keyFrameHandle.TitanId);
                }
            }
            this.Handles.ReleaseHandle(token, handle);
        }
        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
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
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }
        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
        }
        public string GetLegend(Handle handle)
        {
            KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;
            // Each link is checked in turn, so a handle without info or frame data gives an empty
            // legend. This empty legend is what sends GetDescription to the positional name.
            if (keyFrameHandle != null && keyFrameHandle.Info != null && keyFrameHandle.Info.KeyFrameInfo != null)
            {
                return keyFrameHandle.Info.KeyFrameInfo.Legend;
            }
            return string.Empty;
        }
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }
        public int GetIconId(Handle handle)
        {
            KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;
            // A handle without info reports icon 0.
            if (keyFrameHandle != null && keyFrameHandle.Info != null)
            {
                return keyFrameHandle.Info.Icon;
            }
            return 0;
        }
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
        }
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            // Key frames carry no user number, so every handle reports -1.
            return (AcwUserNumber)(-1);
        }
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }
        public bool CanSetUserNumber
        {
            get { return false; }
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

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // The handleType argument is not used; every cached handle is considered. Handles in
            // the "Unassigned" group are included only on request.
            return HandleMap.Where(h => includeUnassignedHandles || h.Value.GroupName != "Unassigned").Select(h => h.Value).Cast<Handle>();
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the same lazy creation as GetHandle, so an unknown id returns null.
        /// </summary>
        public Handle GetHandleFromId(int keyFrameId)
        {
            return GetHandle(keyFrameId);
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
