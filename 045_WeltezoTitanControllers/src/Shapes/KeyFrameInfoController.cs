/*
 * Keeps per-key-frame state info keyed by integer id and hands out cached handles for those key
 * frames. It registers itself as the action provider for KeyFrameHandle once a HandleController is
 * assigned. UpdateInfoItems takes a shape info and, for each of its key frames, either refreshes
 * the existing KeyFrameStateInfo or adds a new one. GetHandle creates and caches a handle only for
 * ids that already have an info item. Descriptions, legends and icons are read from the handle's
 * info. Delete removes the key frame through KeyFrameShapes, drops the cached handle and releases
 * it on the handle controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Shapes
{
	public class KeyFrameInfoController : InfoController<int>, IHandleFunctionProvider
	{
		/// <summary>
		/// Assigned through Handles; each handle built by GetHandle copies the value current at the
		/// moment it is created.
		/// </summary>
		private HandleController handleController;
		/// <summary>
		/// Cache of handles by key frame id, filled lazily by GetHandle and emptied by Delete and
		/// Reset; GetHandle and Delete lock on this dictionary before touching it.
		/// </summary>
		private Dictionary<int, KeyFrameHandle> handleMap = new Dictionary<int, KeyFrameHandle>();

		public KeyFrameInfoController(KeyFrameShapeController keyFrameShapes)
			: base(false)
		{
			KeyFrameShapes = keyFrameShapes;
		}

		public override void Reset()
		{
			// Clears the cached handles along with the base state, so the next GetHandle call
			// builds fresh handles.
			base.Reset();
			HandleMap.Clear();
		}

		public KeyFrameShapeController KeyFrameShapes { get; set; }

		public override void RegisterInterfaces()
		{
		}

		protected override void RefreshProperties()
		{
		}

		public override string XmlNodeName
		{
			get { return "keyFrameInfoController"; }
		}

		public HandleController Handles
		{
			get
			{
				return handleController;
			}
			set
			{
				// The new controller is told to route KeyFrameHandle actions to this object; the
				// inequality check keeps a repeated assignment of the same controller from
				// registering a second time.
				if (handleController != value)
				{
					handleController = value;
					handleController.RegisterHandleActionsController(typeof(KeyFrameHandle), this);

				}
			}
		}

		private Dictionary<int, KeyFrameHandle> HandleMap
		{
			get { return handleMap; }
		}

		/// <summary>
		/// Returns the cached handle, or creates and caches one only when an info item exists for
		/// the id. For an unknown id nothing is cached and null is returned, so the same call
		/// succeeds later once UpdateInfoItems has added that id.
		/// </summary>
		public KeyFrameHandle GetHandle(int keyFrameId)
		{
			lock (HandleMap)
			{
				KeyFrameHandle handle = null;

				if (!HandleMap.TryGetValue(keyFrameId, out handle))
				{
					StateInfo info = null;
					if (TryGetInfoItem(keyFrameId, out info))
					{
						handle = new KeyFrameHandle(keyFrameId);
						handle.Controller = handleController;
						HandleMap.Add(keyFrameId, handle);
					}
				}

				return handle;
			}
		}

		public IEnumerable<KeyFrameHandle> GetHandles(IEnumerable<int> keyFrameIds)
		{
			// The Select is lazy: GetHandle runs for each id only when the result is enumerated,
			// and ids without info yield null elements rather than being skipped.
			return keyFrameIds.Select(id => GetHandle(id));
		}


		public void SynchroniseHandlesWithTitan(Type handleType)
		{
		}

		public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
		{
			return Enumerable.Empty<Handle>();
		}

		protected override StateInfo CreateInfoItem()
		{
			return new KeyFrameStateInfo();
		}

		protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
		{
		}

		/// <summary>
		/// Input that is not a KeyFrameShapeInfo is ignored. Known ids get the shape id and key
		/// frame data and raise OnUpdated; unknown ids are added through AddInfoItem. For example,
		/// with key frames 3 and 7 where only 3 is known, 3 is updated and 7 is added.
		/// </summary>
		public void UpdateInfoItems(ShapeInfoBase titanShapeInfo)
		{
			KeyFrameShapeInfo keyFrameShapeInfo = titanShapeInfo as KeyFrameShapeInfo;
			if (keyFrameShapeInfo != null)
			{
				foreach (var keyFrameInfo in keyFrameShapeInfo.KeyFrames)
				{
					StateInfo info;
					if (TryGetInfoItem(keyFrameInfo.Id, out info))
					{
						// A stored item of some other StateInfo type leaves that key frame
						// untouched rather than being replaced.
						KeyFrameStateInfo keyFrameInfoItem = info as KeyFrameStateInfo;
						if (keyFrameInfoItem != null)
						{
							keyFrameInfoItem.ShapeId = keyFrameShapeInfo.Id;
							keyFrameInfoItem.KeyFrameInfo = keyFrameInfo;
							keyFrameInfoItem.OnUpdated();
						}
					}
					else
					{
						KeyFrameStateInfo keyFrameInfoItem = new KeyFrameStateInfo();
						keyFrameInfoItem.ShapeId = keyFrameShapeInfo.Id;
						keyFrameInfoItem.KeyFrameInfo = keyFrameInfo;
						AddInfoItem(keyFrameInfo.Id, keyFrameInfoItem);
					}
				}
			}
		}

		public StateInfo GetInfo(Handle handle)
		{
			// The direct cast means a handle of any other type throws InvalidCastException here.
			return GetInfoItem(((KeyFrameHandle)handle).TitanId);
		}

		protected KeyFrameStateInfo GetKeyFrameInfo(Handle handle)
		{
			return GetInfo(handle) as KeyFrameStateInfo;
		}

		internal KeyFrameStateInfo GetKeyFrameInfo(int keyFrameId)
		{
			return GetInfoItem(keyFrameId) as KeyFrameStateInfo;
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
		}

		public void DeRegisterInfoClient(object client, Handle handle)
		{
		}

		/// <summary>
		/// With no legend this gives "Key Frame n" with n = index + 1, or plain "Key Frame" for a
		/// non-key-frame handle. With a legend, the short form is the legend alone and the long
		/// form is e.g. "Key Frame 3: Intro" for index 2. GetLegend only returns text for a
		/// KeyFrameHandle, so keyFrameHandle is non-null on the long path.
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
				return "Key Frame";
			}
			if (shortDescription)
			{
				return legend;
			}
			return string.Format("Key Frame {0}: {1}", keyFrameHandle.GetIndex() + 1, legend);
		}

		/// <summary>
		/// For key frame handles, the key frame is deleted by its shape id and Titan id before its
		/// cache entry goes. Every handle, key frame or not, is then released under the same
		/// transaction token.
		/// </summary>
		public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			foreach (Handle handle in handles)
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
				Handles.ReleaseHandle(token, handle);
			}
		}

		public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
		{
			throw new NotImplementedException();
		}
		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			throw new NotImplementedException();
		}
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			throw new NotImplementedException();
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
			return String.Empty;
		}

		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
		}

		public string GetLegend(Handle handle)
		{
			KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;
			// The empty result for other handles, missing info or missing key frame data is what
			// makes GetDescription fall back to its numbered wording.
			if (keyFrameHandle != null && keyFrameHandle.Info != null && keyFrameHandle.Info.KeyFrameInfo != null)
			{
				return keyFrameHandle.Info.KeyFrameInfo.Legend;
			}
			return String.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
		}

		public int GetIconId(Handle handle)
		{
			// Icon 0 stands in for any handle without key frame info.
			KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;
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
			switch (haloView)
			{
				default:
					return AcwColour.Empty;
			}
		}

		public AcwUserNumber GetUserNumber(Handle handle)
		{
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

		public bool CanSetUserNumber { get { return false; } }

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
			// Walks the cache, so only handles already created by GetHandle are returned; with
			// includeUnassignedHandles false, handles whose GroupName is "Unassigned" are left
			// out.
			return HandleMap.Where(h => includeUnassignedHandles || h.Value.GroupName != "Unassigned").Select(h => h.Value).Cast<Handle>();
		}

		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			throw new NotImplementedException();
		}

		public Handle GetHandleFromId(int keyFrameId)
		{
			// Shares GetHandle's lazy creation, so an id without an info item gives null.
			return GetHandle(keyFrameId);
		}

		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			throw new NotImplementedException();
		}
	}
}
