/*
 * Wires a fixture controller's fixture-selection, video and command traffic to the server-side
 * fixture service, and declares the small types used around fixture patching. Programmer selection
 * changes are turned into fixture handles and raised as one event. Video frames are decoded into a
 * bitmap on the matching fixture's state info. Fixture commands pass straight through to
 * TitanFixtures. The nested and top-level classes carry patch requests, personality ordering,
 * cached control values and event data for handle deletion and repatching.
 */
#region Imported Members

using Weltezo.Acw;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;

#endregion Imported Members

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller for handling everything to do with fixtures.
    /// </summary>
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        #region No Classified

        /// <summary>
        /// Raises ProgrammerFixturesChanged with the added and removed ids mapped to fixture
        /// handles; nothing is raised when both input lists are empty or when no handler is
        /// attached.
        /// </summary>
        private void OnProgrammerFixturesChanged(List<int> addedFixtures, List<int> removedFixtures)
        {
            if (addedFixtures.Count > 0 || removedFixtures.Count > 0)
            {
                if (ProgrammerFixturesChanged != null)
                {
                    // Each id goes through FixtureIdToHandleConverter, and ids that give null are
                    // dropped before the cast to HandleOrderPair<FixtureHandle>, so the event
                    // lists can be shorter than the input lists.
                    var evtArgs = new FixtureSelectionChangedEventArgs
                    {
                        FullSelectionAddedFixtures = addedFixtures
                                                        .ConvertAll(FixtureIdToHandleConverter)
                                                        .Where(item => item != null)
                                                        .Select(item => (HandleOrderPair<FixtureHandle>)item)
                                                        .ToList(),
                        FullSelectionRemovedFixtures = removedFixtures
                                                        .ConvertAll(FixtureIdToHandleConverter)
                                                        .Where(item => item != null)
                                                        .Select(item => (HandleOrderPair<FixtureHandle>)item)
                                                        .ToList()
                    };

                    // Filtering can empty both lists: added [5] and removed [] where 5 has no
                    // handle gives two empty lists, and then no event is raised.
                    if (evtArgs.FullSelectionAddedFixtures.Count != 0 ||
                        evtArgs.FullSelectionRemovedFixtures.Count != 0)
                    {
                        ProgrammerFixturesChanged(this, evtArgs);
                    }
                }
            }
        }

        #endregion No Classified

        #region IActiveFixtureVideoSink Members

        /// <summary>
        /// Processes a new frame received from the server.
        /// </summary>
        /// <param name="deviceId">Video device id.</param>
        /// <param name="frame">New video frame.</param>
        public void NewFrame(string deviceId, ActiveFixtureSwatch frame)
        {
            // The device id is mapped to a patched fixture id, and the frame is ignored unless
            // that id has info that is a FixtureStateInfo.
            if (TryGetInfoItem(TitanFixtures.GetActiveFixturePatchedId(deviceId), out var info))
            {
                if (info is FixtureStateInfo fixtureInfo)
                {
                    Bitmap bmp = null;
                    // Only JPEG and raw RGB frames are decoded; any other type leaves bmp null, so
                    // the swatch is set to null.
                    switch (frame.Type)
                    {
                        case GraphicFormats.JpegImage:
                            bmp = new Bitmap(new MemoryStream(frame.Data));
                            break;

                        case GraphicFormats.RGB:
                            // Raw frames are written into a 24-bit bitmap that is locked
                            // write-only for the whole frame area and unlocked once the bytes are
                            // in.
                            bmp = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb);
                            var bmpData = bmp.LockBits(new Rectangle(0, 0, frame.Width, frame.Height),
                                ImageLockMode.WriteOnly,
                                PixelFormat.Format24bppRgb);

                            // Stride is widened to long before multiplying so the locked buffer
                            // size cannot overflow int. Because rows are padded to four bytes, a
                            // 3x2 frame has a stride of 12 and a buffer of 24.
                            var bufferLength = (long)Math.Abs(bmpData.Stride) * frame.Height;
                            // The copy is capped at the smaller of the frame data and the locked
                            // buffer. With 18 bytes of data and a 24-byte buffer, 18 bytes are
                            // copied and the remaining padding bytes are left as they were.
                            var copyLength = (int)Math.Min(frame.Data.Length, bufferLength);
                            // Bytes are copied in a single run starting at Scan0, so the frame
                            // data must already be laid out with the same stride as the bitmap.
                            Marshal.Copy(frame.Data, 0, bmpData.Scan0, copyLength);
                            bmp.UnlockBits(bmpData);
                            break;
                    }
                    fixtureInfo.Swatch = bmp;
                }
            }
        }

        #endregion IActiveFixtureVideoSink Members

        /// <summary>
        /// Stops every stream in ActiveVideoStreams through ActiveFixtureVideo and then empties the
        /// map; nothing is done when ActiveFixtureVideo is null.
        /// </summary>
        private void ClearAllVideoStreams()
        {
            try
            {
                if (ActiveFixtureVideo != null)
                {
                    foreach (var streamId in ActiveVideoStreams.Values)
                    {
                        ActiveFixtureVideo.StopStream(streamId);
                    }
                    // The map is cleared only after all stops succeed. A CommunicationException
                    // partway through skips this line, so the entries stay in the map.
                    ActiveVideoStreams.Clear();
                }
            }
            catch (CommunicationException ex)
            {
                // Only communication failures are caught and logged as errors; any other exception
                // type propagates to the caller.
                ExceptionManager.LogException(
                    new ApplicationException("An error ocurred while trying to clear all video streams.", ex), TraceEventType.Error);
            }
        }

        #region Command Handling

        #region Fixture Commands

        /// <summary>
        /// This and the fixture commands below forward their arguments unchanged to TitanFixtures,
        /// so validation and effects are decided there.
        /// </summary>
        public void SetFixturePanTiltSwapped(AcwTransactionToken token, List<int> fixtureIds, bool swapped)
        {
            TitanFixtures.SetFixturePanTiltSwapped(token, fixtureIds, swapped);
        }

        public void SetFixtureControlInverted(List<int> fixtureIds, int controlId, bool inverted)
        {
            TitanFixtures.SetFixtureControlInverted(fixtureIds, controlId, inverted);
        }

        public void SetFixtureControlCurve(List<int> fixtureIds, int controlId, string curve)
        {
            TitanFixtures.SetFixtureControlCurve(fixtureIds, controlId, curve);
        }

        public void SetFixtureControlLimitToCurrent(List<int> fixtureIds, int controlId, bool upperLimit)
        {
            TitanFixtures.SetLimitToCurrent(fixtureIds, controlId, upperLimit);
        }

        public void SetFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit, float limitValue)
        {
            TitanFixtures.SetLimit(fixtureIds, controlId, upperLimit, limitValue);
        }

        public void RemoveFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit)
        {
            TitanFixtures.RemoveLimit(fixtureIds, controlId, upperLimit);
        }

        public void SetOffsetsToCurrentFromPalette(AcwProgrammerIdPair programmer, List<int> fixtureIds, int paletteId)
        {
            TitanFixtures.SetControlOffsetToDifferenceFromPalette(programmer, fixtureIds, paletteId);
        }

        public void SetOffsetsToCurrentFromLocate(AcwProgrammerIdPair programmer, List<int> fixtureIds)
        {
            TitanFixtures.SetControlOffsetToDifferenceFromLocate(programmer, fixtureIds);
        }

        public void SetOffsetsToCurrentFromRelease(AcwProgrammerIdPair programmer, List<int> fixtureIds)
        {
            TitanFixtures.SetControlOffsetToDifferenceFromRelease(programmer, fixtureIds);
        }

        public void SetFixtureControlOffset(List<int> fixtureIds, int controlId, float offsetValue)
        {
            TitanFixtures.SetControlOffset(fixtureIds, controlId, offsetValue);
        }

        public void RemoveFixtureControlOffset(List<int> fixtureIds, int controlId)
        {
            TitanFixtures.RemoveControlOffset(fixtureIds, controlId);
        }

        /// <summary>
        /// Resets the fixtures return there behaviour to default.
        /// </summary>
        /// <param name="fixtureIds">The fixture ids.</param>
        public void ResetFixtures(List<int> fixtureIds)
        {
            // Resets the given fixtures with AcwRecordMask.All, so the reset is not limited to a
            // subset of record types.
            TitanFixtures.ResetFixturesBehaviour(fixtureIds, true, AcwRecordMask.All);
        }

        #endregion Fixture Commands

        #endregion Command Handling

        #region Info Handling

        /// <summary>
        /// Returns the function map of one control on a fixture, or null when the fixture or
        /// control is unknown.
        /// </summary>
        internal Dictionary<int, FixtureControlFunctionInformation> GetFixtureControlFunctionInfo(int fixtureId, int controlId)
        {
            var info = GetFixtureInfo(fixtureId);

            // Missing or invalidated info triggers UpdateInfoItem, but the check below still uses
            // the reference read before the update. A fixture with no info yet therefore gets null
            // on this call.
            if (info == null || info.ControlsInvalidated)
            {
                UpdateInfoItem(fixtureId);
            }

            if (info != null && info.ControlMap.TryGetValue(controlId, out var controlInfo))
            {
                return controlInfo.Functions;
            }

            return null;
        }

        #endregion Info Handling

        /// <summary>
        /// Gets a record mask for the controls that are assigned to
        /// user one or more control groups, from a list of fixtures
        /// </summary>
        /// <param name="fixtures">The list of fixtures to check</param>
        /// <returns>A Record Mask</returns>
        public AcwRecordMask GetAvailableControlGroups(IEnumerable<int> fixtures)
        {
            return TitanFixtures.GetAvailableControlGroups(fixtures);
        }

        public override string XmlNodeName
        {
            get
            {
                return "fixtureController";
            }
        }

        public ActionProvider GetActionProvider()
        {
            return Provider;
        }

        private void ResubscribeFilteredFixtureNotifications()
        {
            SubscribeToFilteredFixtureNotifications();
        }

        /// <summary>
        /// Immutable request holding the target handles and the manufacturer, name and mode of the
        /// fixture type to patch. The list is kept by reference, so later changes made by the
        /// caller are visible through HandleList.
        /// </summary>
        public class PatchOperation
        {
            private readonly List<HandleReference> handleList;
            private readonly string fixtureManufacturer;
            private readonly string fixtureName;
            private readonly string fixtureMode;

            public PatchOperation(List<HandleReference> handleList, string fixtureManufacturer, string fixtureName, string fixtureMode)
            {
                this.handleList = handleList;
                this.fixtureManufacturer = fixtureManufacturer;
                this.fixtureName = fixtureName;
                this.fixtureMode = fixtureMode;
            }

            public List<HandleReference> HandleList
            {
                get
                {
                    return this.handleList;
                }
            }

            public string FixtureManufacturer
            {
                get
                {
                    return this.fixtureManufacturer;
                }
            }

            public string FixtureName
            {
                get
                {
                    return this.fixtureName;
                }
            }

            public string FixtureMode
            {
                get
                {
                    return this.fixtureMode;
                }
            }
        }

        /// <summary>
        /// Orders personalities with the most recently patched first, then the most patched, then
        /// by manufacturer and model in ascending order.
        /// </summary>
        private class PersonalityComparer : IComparer<AcwFixturePersonalityInformation>
        {
            public int Compare(AcwFixturePersonalityInformation x, AcwFixturePersonalityInformation y)
            {
                var result = 0;

                // First compare on the last used date if available
                if (y.LastPatchDate != null && x.LastPatchDate != null)
                {
                    // Dates decide the order only when both sides have one; y is compared to x so
                    // that later dates sort earlier.
                    result = y.LastPatchDate.CompareTo(x.LastPatchDate);
                }

                // If they did not compare on dates, compare on the personality count
                if (result == 0)
                {
                    // Also compared in reverse: x with PatchCount 3 and y with 7 gives a positive
                    // result, so y comes before x.
                    result = y.PatchCount.CompareTo(x.PatchCount);
                }

                // Still not matched, compare on the manufacturer name
                if (result == 0)
                {
                    // Manufacturer and model use string CompareTo, which is culture-sensitive and
                    // ascending.
                    result = x.Manufacturer.CompareTo(y.Manufacturer);
                }

                // Still not matched, compare on the model
                if (result == 0)
                {
                    result = x.Model.CompareTo(y.Model);
                }

                return result;
            }
        }

        /// <summary>
        /// Cached function information and default values for a fixture control.
        /// </summary>
        protected class FixtureControlCachedValues
        {
            /// <summary>
            /// Plain holder that pairs a control's function list with its default values; both
            /// properties are freely settable.
            /// </summary>
            public List<FixtureControlFunctionInformation> FunctionInformation { get; set; }

            public ControlDefaultValues DefaultValues { get; set; }
        }

        private delegate void HandleRangePatchHandler(List<HandleReference> handleList, string fixtureManufacturer, string fixtureName, string fixtureMode);

        private delegate void PatchActiveFixtureHandler(string group, int handleIndex, string fixtureId, bool useFixtureAddress);

        [Flags]
        protected enum PatchActiveFixtureStatus
        {
            /// <summary>
            /// OK is zero, so a status with no bits set means the patch succeeded.
            /// </summary>
            OK = 0,
            UnableToPatch = 1,
            ConflictingAddress = 2,
            ConflictingUserNumber = 3
        }

        private delegate int PatchHandler(int handleIndex, string fixtureManufacturer, string fixtureName, string fixtureMode);

        private delegate void PatchVacantHandler(string group, string fixtureManufacturer, string fixtureName, string fixtureMode, int currentFixtureQuantity, int currentDmxSpacing, string patchedHandles);

        private delegate void RangePatchHandler(string group, IEnumerable<Handle> handleList, string fixtureManufacturer, string fixtureName, string fixtureMode, int currentFixtureQuantity, int currentDmxSpacing, string patchedHandles);
    }

    /// <summary>
    /// Carries the single fixture handle that an event concerns; the handle can be replaced after
    /// construction.
    /// </summary>
    public class FixtureHandleEventArgs : EventArgs
    {
        private FixtureHandle fixtureHandle;

        public FixtureHandleEventArgs(FixtureHandle fixtureHandle)
        {
            FixtureHandle = fixtureHandle;
        }

        public FixtureHandle FixtureHandle
        {
            get
            {
                return fixtureHandle;
            }
            set
            {
                fixtureHandle = value;
            }
        }
    }

    /// <summary>
    /// Carries the set of fixture handles removed in one deletion. The sequence is stored as given
    /// and is not copied.
    /// </summary>
    public class FixtureHandlesDeletedEventArgs : EventArgs
    {
        public FixtureHandlesDeletedEventArgs(IEnumerable<FixtureHandle> fixtureHandles)
        {
            Handles = fixtureHandles;
        }

        public IEnumerable<FixtureHandle> Handles { get; set; }
    }

    /// <summary>
    /// Carries a repatched fixture handle together with its DMX assignment before and after the
    /// move.
    /// </summary>
    public class FixtureRepatchedEventArgs : EventArgs
    {
        private FixtureHandle fixtureHandle;
        private DmxAssignment oldDmxAddress;
        private DmxAssignment newDmxAddress;

        public FixtureRepatchedEventArgs(FixtureHandle fixtureHandle, DmxAssignment oldDmxAddress, DmxAssignment newDmxAddress)
        {
            FixtureHandle = fixtureHandle;
            OldDmxAddress = oldDmxAddress;
            NewDmxAddress = newDmxAddress;
        }

        public FixtureHandle FixtureHandle
        {
            get
            {
                return fixtureHandle;
            }
            set
            {
                fixtureHandle = value;
            }
        }

        public DmxAssignment OldDmxAddress
        {
            get
            {
                return oldDmxAddress;
            }
            set
            {
                oldDmxAddress = value;
            }
        }

        public DmxAssignment NewDmxAddress
        {
            get
            {
                return newDmxAddress;
            }
            set
            {
                newDmxAddress = value;
            }
        }
    }
}
