using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Undo;

using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
	/// <summary>
	/// Determines if hold is automatically set on the selection or this can be modified by the client.
	/// </summary>
	public enum HandleHoldStates
	{
		/// <summary>
		/// Normal is value 0, so a hold state that was never set reads as Normal.
		/// </summary>
		Normal,
		AlwaysHold,
		NeverHold
	}

    /// <summary>
    /// Flags for handle selection state
    /// </summary>
    public enum SelectionState
    {
        /// <summary>
        /// Not marked [Flags]. The values are 0, 1 and 2, so Selected | Highlight gives 3, which
        /// matches no member.
        /// </summary>
        None,
        Selected,
        Highlight
    }

    /// <summary>
    /// When a handle is previewed, it can either get selected or deselected
    /// based on its current state in the selection
    /// </summary>
    public enum PreviewState
    {
        /// <summary>
        /// Selected is value 0, so an uninitialised PreviewState reads as Selected, not Inactive.
        /// </summary>
        Selected,
        DeSelected,
        Inactive
    }

    public enum HandleFaderMode
    {
        /// <summary>
        /// Nothing is value 0 and is the default for an unset fader mode.
        /// </summary>
        Nothing,
        Level,
        EffectSpeed,
        Crossfade,
        ManualCrossfade,
        CueListGlobalSetting
    }

    public enum HandleHaloView
    {
        /// <summary>
        /// None is value 0, so a default HandleHaloView asks for no halo view.
        /// </summary>
        None,
        Custom,
        System,
        Auto
    }

    // Overridable WHERE clause for high/low selection
    public interface ISelectionFilter<THandle>
      where THandle : Handle
    {
        event System.EventHandler Invalidated;

        /// <summary>
        /// CanClear takes no item, so it rules on clearing the whole selection in one step.
        /// </summary>
        bool CanClear();

        /// <summary>
        /// The per-item checks all receive the same HandleOrderPair&lt;THandle&gt; that the Filter
        /// overloads enumerate.
        /// </summary>
        bool CanToggle( HandleOrderPair<THandle> item );

        bool CanAdd( HandleOrderPair<THandle> item );

        bool CanRemove( HandleOrderPair<THandle> item );

        /// <summary>
        /// CanRandomize is the only check that also receives the item's fixture location.
        /// </summary>
        bool CanRandomize( HandleOrderPair<THandle> item, AcwFixtureLocation itemLocation );

        // Returns handles that match the filter parameters
        System.Collections.Generic.IEnumerable<HandleOrderPair<THandle>> Filter( System.Collections.Generic.IEnumerable<HandleOrderPair<THandle>> selection );

        // Called in the enumeration loop to filter out items
        // An item will be skipped if 'skip' = true
        void Filter( HandleOrderPair<THandle> item, ref bool selected, out bool skip );

        // Called in the enumeration loop to filter out items
        // An item will be skipped if 'skip' = true
        void Filter( HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip );

        // Used to ensure sequential order across PresetToIndex calls row first
        void FilterIndex( HandleOrderPair<THandle> item, float maxX, float maxY, ref int index );
    }


    public interface IHandleFunctionProvider
    {
        StateInfo GetInfo(Handle handle);
        /// <summary>
        /// RegisterInfoClient and DeRegisterInfoClient take the same client and handle pair. The
        /// client is typed object, so any instance can register.
        /// </summary>
        void RegisterInfoClient(object client, Handle handle);
        void DeRegisterInfoClient(object client, Handle handle);

        // Name management
        string GetDescription(Handle handle, bool shortDescription);

        /// <summary>
        /// Deletes a handle from its parent group/page.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="handles">Enumeration of handles to be removed.</param>
        void Delete(AcwTransactionToken token, IEnumerable<Handle> handles);

        /// <summary>
        /// Copies a source to another location, optionally incrementing destination indices.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="srcHandles">Enumeration of source handles to be inserted.</param>
        /// <param name="destPage">Destination page of item to be inserted.</param>
        void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend);

        /// <summary>
        /// Moves a source to another location, optionally incrementing destination indices.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="srcHandle">Source handle to be removed from its source group.</param>
        /// <param name="destPage">Destination page of item to be inserted.</param>
        /// <param name="swapIfRequired">Determines if destination overlapping fixtures will result in swapping occurring.</param>
        void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired);

        /// <summary>
        /// Creates a reference to a handle in a destination group.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="srcHandle">Source handle to reference.</param>
        /// <param name="destPage">Destination page of item to be inserted.</param>
        void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex);

        /// <summary>
        /// States if the proposed destination group is allowed for this type of handle.
        /// </summary>
        bool IsAllowedGroup(Handle handle, string group);

        /// <summary>
        /// Gets or sets the notes for a handle.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="handle">Handle whos notes are being updated.</param>
        /// <param name="newNotes">Notes string to be stored in Titan.</param>
        void SetNotes(AcwTransactionToken token, Handle handle, string newNotes);

        /// <summary>
        /// Unlike SetNotes, reading notes takes no transaction token.
        /// </summary>
        string GetNotes( Handle handle );

        /// <summary>
        /// Gets or sets the legend for a playback or cue.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="handle">Handle whos legend is being updated.</param>
        /// <param name="newLegend">Legend string to be stored in Titan.</param>
        void SetLegend( AcwTransactionToken token, Handle handle, string newLegend );

        /// <summary>
        /// Unlike SetLegend, reading a legend takes no transaction token.
        /// </summary>
        string GetLegend( Handle handle );

        /// <summary>
        /// Sets the icon for a handle.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="handle">Handle whos icon is being updated.</param>
        /// <param name="iconId">Icon ID string to be stored in Titan.</param>
        void SetIconId(AcwTransactionToken token, Handle handle, int iconId);

        /// <summary>
        /// Gets the icon for a handle.
        /// </summary>
        /// <param name="handle">Handle whos icon is being requested.</param>
        /// <returns>Icon ID</returns>
        int GetIconId(Handle handle);

        /// <summary>
        /// Gets or sets the halo colour for a handle.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="handle">Handle whos halo is being updated.</param>
        /// <param name="newHalo">Halo to be stored in Titan.</param>
        void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo);

        /// <summary>
        /// The HandleHaloView argument picks one of None, Custom, System or Auto. The result can
        /// therefore be requested per view for the same handle.
        /// </summary>
        AcwColour GetHaloColour(Handle handle, HandleHaloView haloView);

        /// <summary>
        /// Gets the user number of the handle.
        /// </summary>
        AcwUserNumber GetUserNumber( Handle handle );

        /// <summary>
        /// Gets if the specified user number is available for the current handle.
        /// </summary>
        bool IsUserNumberFree( Handle handle, AcwUserNumber userNumber );

        /// <summary>
        /// Gets the next available user number for the current handle type.
        /// </summary>
        AcwUserNumber GetNextFreeUserNumber( Handle handle, AcwUserNumber start );

        /// <summary>
        /// Determines if the current handle and be assigned a user number.
        /// </summary>
        bool CanSetUserNumber { get; }

        /// <summary>
        /// Sets the user number on the handle associated with the current instance.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber);

        /// <summary>
        /// idToUserNumber is keyed by int, the same key type that GetUserNumberMapping and
        /// GetSequentialUserNumberMapping return, so their results fit this parameter directly.
        /// </summary>
        void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber);

        /// <summary>
        /// Get a collection of user number mappings for a given list of handles.
        /// </summary>
        Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles);

        /// <summary>
        /// start is passed by ref, so its value after the call may differ from the one passed in.
        /// Read it again before reusing it in a following call.
        /// </summary>
        Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first);
        /// <summary>
        /// Enumerates all existing handles.
        /// </summary>
        /// <param name="handleType">Type of handle to query, derived from IHandle.</param>
        /// <returns>Enumeration of handles of a specific type.</returns>
        IEnumerable<Handle> GetAllHandles(System.Type handleType, bool includeUnassignedHandles);

        /// <summary>
        /// Get a handle for a supplied handle id.
        /// </summary>
        /// <returns>Handle with a matching user number or null if no such handle could be found.</returns>
        Handle GetHandleFromUserNumber(AcwUserNumber userNumber);

        /// <summary>
        /// Get a handle for a supplied id.
        /// </summary>
        /// <returns>Handle with a matching id or null if no such handle could be found.</returns>
        Handle GetHandleFromId(int id);

        /// <summary>
        /// Synchronize handle data with Titan.
        /// </summary>
        void SynchroniseHandlesWithTitan(System.Type handleType);

        /// <summary>
        /// Promotes a lower-level handle to a tier 1 type.
        /// </summary>
        /// <param name="token">Current transaction token.</param>
        /// <param name="sourceHandle">The source handle to be promoted.</param>
        /// <param name="targetType">The required type of tier 1 handle.</param>
        Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, System.Type targetType);

        /// <summary>
        /// Retrieve handles specified in list of titan Ids or create one if they don't yet exist.
        /// This is used to e.g. directly assign items to fader handles.
        /// </summary>
        /// <param name="titanIds">Titan Ids to use</param>
        /// <param name="unassigned">true if handles should be created as unassigned handles. Does not apply to existing handles.</param>
        IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned);
    }

    /// <summary>
    /// Indicates whether a handle is shared with another or not.
    /// </summary>
    [Flags]
    public enum HandleAssignmentStates
    {
        /// <summary>
        /// None is 0, and HasFlag(None) is always true, so test for None by comparing with ==
        /// instead.
        /// </summary>
        None = 0,
        Assigned = 1 << 0,
        Unassigned = 1 << 1,
        /// <summary>
        /// All is 3, which is Assigned (1) | Unassigned (2). HasFlag(All) is true only when both
        /// bits are set.
        /// </summary>
        All = Assigned | Unassigned
    }


    /// <summary>
    /// IsMatched is settable, so the matched state is stored on the handle rather than computed by
    /// this contract.
    /// </summary>
    public interface ILevelMatchHandle
    {
        /// <summary>
        /// Determines if the handle has been matched to the programmer.
        /// </summary>
        bool IsMatched { get; set; }
    }

    /// <summary>
    /// Determines if the spawned selection handle modifies the current selection or operates in single-selection mode.
    /// </summary>
    [Flags]
    public enum HandleSelectionModifier
    {
        /// <summary>
        /// None is 0, so HasFlag(None) is always true; compare with == to detect no modifier.
        /// </summary>
        None = 0,
        Held = 1,
        Once = 2,
        Pending = 4,
        /// <summary>
        /// IsApplied is 3, which is Held (1) | Once (2), and it leaves out Pending (4). (value
        /// &amp; IsApplied) != 0 is true when either bit is set, but HasFlag(IsApplied) needs both.
        /// </summary>
        IsApplied = Held | Once
    }
}
