/*
 * Declares the delegate signatures that controllers use for events and callbacks, each shaped
 * around the values it passes: handles, group and index pairs, levels, masks, colours and user
 * numbers. Most return void. A few return a value that the caller consumes: a bool, a float, an
 * int, or an EventPropergation result.
 */
using System.Collections.Generic;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    public delegate void AcwColourHandler(AcwColour colour);
    public delegate void AutoConnectHandler(Handle handle, bool inhibit);
    /// <summary>
    /// Returns a bool to the invoker, unlike most handlers here.
    /// </summary>
    public delegate bool CaptureSaveHandler();
    public delegate void DmxAssignmentHandler(DmxAssignment dmxAddress);
    /// <summary>
    /// Passes an acceleration alongside the level value.
    /// </summary>
    public delegate void FastLevelHandler(float value, float acceleration);
    public delegate void FixtureHandleRangeHandler(IEnumerable<FixtureHandle> handles);
    public delegate void FloatBooleanHandler(float value, bool flag);
    public delegate void FloatValueCheckHandler(float value, string propertyId);
    public delegate void GroupIndexUserNumberSelectHandler(string group, int index, AcwUserNumber id);
    public delegate void GroupItemLevelAdjustHandler(string group, int index, LevelAdjust value, float accuracy);
    /// <summary>
    /// Same as GroupItemLevelAdjustHandler with an extra initialise flag.
    /// </summary>
    public delegate void GroupItemLevelAdjustInitialiseHandler(string group, int index, LevelAdjust value, float accuracy, bool initialise);
    public delegate void GroupItemLevelHandler(string group, int index, float value);
    /// <summary>
    /// Carries the new value, the previous value and an accuracy for one item in a group.
    /// </summary>
    public delegate void GroupItemNewOldAccuracyLevelHandler(string group, int index, float value, float oldValue, float accuracy);
    public delegate void GroupItemNewOldLevelHandler(string group, int index, float value, float oldValue);
    public delegate void GroupItemNewTimeStampLevelHandler(string group, int index, int timeStamp);
    public delegate void GroupItemSelectHandler(string group, int index);
    public delegate void GroupMaskHandler(AcwRecordMask group);
    public delegate void GroupSelectHandler(string group);
    public delegate void HandleLevelAccuracyHandler(Handle handle, LevelAdjust value, float accuracy);
    public delegate void HandleLevelHandler(Handle handle, float value, float oldValue);
    public delegate void HandleRangeFloatHandler(IEnumerable<Handle> handles, float value);
    public delegate void HandleRangeHandler(IEnumerable<Handle> handles);
    public delegate void HandleRangeStringHandler(IEnumerable<Handle> handles, string value);
    public delegate void IdUserNumberHandler(int titanId, AcwUserNumber userNumber);
    public delegate void IndexHandler(int index);
    public delegate void IndexLevelHandler(int index, float value);
    public delegate void IndexSelectExtendedHandler(int index, int value, int allocation);
    public delegate void IndexSelectHandler(int index, int value);
    public delegate void IntStringHandler(int id, string stringValue);
    public delegate void IntStringStringHandler(int id, string stringValue1, string stringValue2);
    public delegate void ItemHandleBooleanHandler(Handle handle, bool value);
    public delegate void ItemHandleFloatBooleanHandler(Handle handle, float value, bool flag);
    public delegate void ItemHandleFloatHandler(Handle handle, float value);
    public delegate void ItemHandleHandler(Handle handle);
    public delegate void ItemHandleIntegerHandler(Handle handle, int value);
    /// <summary>
    /// Returns a float computed from the handle and the LevelAdjust.
    /// </summary>
    public delegate float ItemHandleLevelAdjustHandler(Handle handle, LevelAdjust value);
    public delegate void ItemHandleStringBooleanHandler(Handle handle, string value, bool flag);
    public delegate void ItemHandleStringHandler(Handle handle, string value);
    /// <summary>
    /// Returns an int for the given handle.
    /// </summary>
    public delegate int ItemHandleToIntegerHandler(Handle handle);
    /// <summary>
    /// oldValue is nullable, so the first change can be reported without a previous level.
    /// </summary>
    public delegate void LevelChangedHandler(float? oldValue, float newValue);
    public delegate void LevelChangedInitialiseHandler(float? oldValue, float newValue, bool initialise);
    public delegate void LevelHandler(float value);
    public delegate void MaskIdIStringHandler(string maskId, string mask);
    public delegate void MaskIdIndexHandler(string maskId, int index);
    public delegate void NewAndOldGroupMaskHandler(AcwRecordMask group, AcwRecordMask oldGroup);
    public delegate void ObjectHandler(object obj);
    public delegate void PlaybackCueSetHandler(PlaybackCueStateInfo cueInfo);
    /// <summary>
    /// This and the two wheel delegates return an EventPropergation value that the invoker receives
    /// back.
    /// </summary>
    public delegate EventPropergation ProgergationControlItemHandleHandler(Handle handle);
    public delegate EventPropergation PropergationWheelStep(int index);
    public delegate EventPropergation PropergationWheelValue(int index, float value);
    public delegate void RollerIndexHandler(int rollerIndex, int index);
    public delegate void RollerIndexLevelHandler(int rollerIndex, int index, float value);
}
