using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Implements some generic handle related functions
    /// </summary>
    public interface IHandleFunctionProvider
    {
        /// <summary>
        /// Return the current state information structure for this fixture type.
        /// </summary>
        /// <returns></returns>
        StateInfo GetInfo(Handle handle);

        /// <summary>
        /// Any object that wants to be notified about updates should call this method, because the state information structure will only
        /// be actively interrogated Titan if there is at least one object registered. Because of the overhead of polling the entire Titan
        /// state at regular intervals, it is important that this is only done if there is an object who actually needs the information to
        /// save costly Titan calls
        /// </summary>
        /// <param name="client"></param>
        void RegisterInfoClient(object client, Handle handle);

        /// <summary>
        /// Call once for every earlier RegisterInfoClient with the same client and handle, so
        /// polling can stop when no clients remain.
        /// </summary>
        void DeRegisterInfoClient(object client, Handle handle);

        string GetDescription(Handle handle, bool shortDescription);

        void Delete(AcwTransactionToken token, Handle handle);

        /// <summary>
        /// Every mutating call takes a transaction token, so the change is grouped with others
        /// under that token.
        /// </summary>
        void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend);
        /// <summary>
        /// The swapIfRequired flag says whether an occupied destination may be swapped with the
        /// source.
        /// </summary>
        void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired);
        void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex);

        bool IsAllowedGroup(Handle handle, string group);

        void SetNotes(AcwTransactionToken token, Handle handle, string newNotes);
        string GetNotes(Handle handle);

        void SetLegend(AcwTransactionToken token, Handle handle, string newLegend);
        string GetLegend(Handle handle);

        void SetIconId(AcwTransactionToken token, Handle handle, int iconId);
        int GetIconId(Handle handle);

        void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo);
        AcwColour GetHaloColour(Handle handle, HandleHaloView haloView);

        AcwUserNumber GetUserNumber(Handle handle);

        bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber);

        /// <summary>
        /// Sequentially trys higher user numbers until one if found that is not in use by a handle of the
        /// same type. Throws an exception if none can be found. 
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start);

        /// <summary>
        /// Check this before calling SetUserNumber or SetUserNumbers.
        /// </summary>
        bool CanSetUserNumber { get; }

        void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber);
        /// <summary>
        /// The idToUserNumber dictionary is keyed by handle ID, matching the keys returned by
        /// GetUserNumberMapping.
        /// </summary>
        void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber);


        Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles);
        /// <summary>
        /// The start argument is passed by ref so the caller can continue numbering from where this
        /// mapping left off.
        /// </summary>
        Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first);

        IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles);

        Handle GetHandleFromUserNumber(AcwUserNumber userNumber);

        Handle GetHandleFromId(int id);

        /// <summary>
        /// Refreshes the local handle set of the given type from Titan.
        /// </summary>
        void SynchroniseHandlesWithTitan(Type handleType);

        /// <summary>
        /// Returns a new handle of the target type made from the source handle.
        /// </summary>
        Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType);
    }
}
