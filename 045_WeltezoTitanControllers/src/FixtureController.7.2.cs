#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

#endregion

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider,IActiveFixtureVideoSink,IDistributedMenuProperties
    {
        /// <summary>
        /// Defines a delegate used for handling control changed events
        /// </summary>
        /// <param name="args">
        /// Control value changed event arguments
        /// </param>
        public delegate void ControlChangedEventArgsHandler(ControlChangedEventArgs args);

        /// <summary>
        /// Defines a delegate used for handling control time changed events
        /// </summary>
        /// <param name="args">
        /// Control time changed event arguments
        /// </param>
        public delegate void ControlTimesChangedEventArgsHandler(ControlTimesChangedEventArgs args);

        /// <summary>
        /// Defines a delegate for handling exchange operations
        /// </summary>
        /// <param name="handleList">
        /// A reference collection of handles, corresponding to the fixtures to be included in the operation
        /// </param>
        /// <param name="fixtureManufacturer">
        /// The fixture's manufacter
        /// </param>
        /// <param name="fixtureName">
        /// The fixture's name
        /// </param>
        /// <param name="fixtureMode">
        /// The fixture's mode
        /// </param>
        /// <param name="useExisistingAddress">
        /// True to preserve the existing DMX address, or false to disregard it and use the defaults
        /// </param>
        /// <param name="orderByAddress">
        /// True to order by DMX address, or false to order by handle
        /// </param>
        private delegate void ExchangeFixturesHandler
            (
            List<HandleReference> handleList,
            string fixtureManufacturer,
            string fixtureName,
            string fixtureMode,
            bool useExisistingAddress,
            bool orderByAddress,
            bool forcePark
            );

        /// <summary>
        /// Defines a delegate for handling handle range patches
        /// </summary>
        /// <param name="handleList">
        /// A reference collection of handles corresponding to the fixture group which is to be patched
        /// </param>
        /// <param name="fixtureManufacturer">
        /// The fixture manufacturer
        /// </param>
        /// <param name="fixtureName">
        /// The fixture name
        /// </param>
        /// <param name="fixtureMode">
        /// The fixture's mode
        /// </param>
        private delegate void HandleRangePatchHandler
            (
            List<HandleReference> handleList,
            string fixtureManufacturer,
            string fixtureName,
            string fixtureMode
            );

        /// <summary>
        /// Defines a delegate for handling operations related to patching an active fixture handle
        /// </summary>
        /// <param name="group">
        /// The group name
        /// </param>
        /// <param name="handleIndex">
        /// The handle's index
        /// </param>
        /// <param name="fixtureId">
        /// The fixture identifier
        /// </param>
        /// <param name="useFixtureAddress">
        /// True to use the fixture's address, or false to use the defaults
        /// </param>
        private delegate void PatchActiveFixtureHandler
            (
            string group,
            int handleIndex,
            string fixtureId,
            bool useFixtureAddress
            );

        /// <summary>
        /// Defines a delegate for handling patch operations
        /// </summary>
        /// <param name="handleIndex">
        /// The handle's index
        /// </param>
        /// <param name="fixtureManufacturer">
        /// The fixture's manufacturer
        /// </param>
        /// <param name="fixtureName">
        /// The fixture's name
        /// </param>
        /// <param name="fixtureMode">
        /// The fixture's mode
        /// </param>
        private delegate int PatchHandler(int handleIndex, string fixtureManufacturer, string fixtureName, string fixtureMode);

        /// <summary>
        /// Defines a delegate for handling patch vacant operations
        /// </summary>
        /// <param name="group">
        /// The fixture group
        /// </param>
        /// <param name="fixtureManufacturer">
        /// The vacant fixture's manufacturer
        /// </param>
        /// <param name="fixtureName">
        /// The vacant fixture's name
        /// </param>
        /// <param name="fixtureMode">
        /// The vacant fixture's mode
        /// </param>
        /// <param name="currentFixtureQuantity">
        /// The current fixture quantity
        /// </param>
        /// <param name="currentDmxSpacing">
        /// The current dmx spacing
        /// </param>
        private delegate void PatchVacantHandler
            (
            string group,
            string fixtureManufacturer,
            string fixtureName,
            string fixtureMode,
            int currentFixtureQuantity,
            int currentDmxSpacing,
            string patchedHandles
            );

        /// <summary>
        /// Defines a delegate for handling range patch operations
        /// </summary>
        /// <param name="group">
        /// The fixture group
        /// </param>
        /// <param name="handleList">
        /// A handle reference collection corresponding to the fixtures to be patched
        /// </param>
        /// <param name="fixtureManufacturer">
        /// The fixture's manufacturer
        /// </param>
        /// <param name="fixtureName">
        /// The fixture's name
        /// </param>
        /// <param name="fixtureMode">
        /// The fixture's mode
        /// </param>
        /// <param name="currentFixtureQuantity">
        /// The current fixture quantity
        /// </param>
        /// <param name="currentDmxSpacing">
        /// The current dmx spacing
        /// </param>
        private delegate void RangePatchHandler
            (
            string group,
            IEnumerable<Handle> handleList,
            string fixtureManufacturer,
            string fixtureName,
            string fixtureMode,
            int currentFixtureQuantity,
            int currentDmxSpacing,
            string patchedHandles
            );

        /// <summary>
        /// Represents a patch operation in the controller
        /// </summary>
        public class PatchOperation
        {
            /// <summary>
            /// A handle reference collection corresponding to fixtures to be patched
            /// </summary>
            private readonly List<HandleReference> handleList;
            /// <summary>
            /// Initializes a new instance of the <see cref="PatchOperation"/> class
            /// </summary>
            /// <param name="handleList">
            /// A handle reference collection corresponding to the fixtures involved in the current operation
            /// </param>
            /// <param name="fixtureManufacturer">
            /// The fixture's manufacturer
            /// </param>
            /// <param name="fixtureName">
            /// The fixture's name
            /// </param>
            /// <param name="fixtureMode">
            /// The fixture's mode
            /// </param>
            public PatchOperation(List<HandleReference> handleList, String fixtureManufacturer, String fixtureName, String fixtureMode)
            {
                // The list is stored by reference and not copied. Later changes made by the caller
                // show through HandleList.
                this.handleList = handleList;
                this.fixtureManufacturer = fixtureManufacturer;
                this.fixtureName = fixtureName;
                this.fixtureMode = fixtureMode;
            }

            /// <summary>
            /// Gets a handle reference collection corresponding to the fixtures involved in the current operation
            /// </summary>
            public List<HandleReference> HandleList
            {
                get { return handleList; }
            }

            /// <summary>
            /// The fixture's manufacturer
            /// </summary>
            private readonly string fixtureManufacturer;

            /// <summary>
            /// Gets the fixture's manufacturer
            /// </summary>
            public string FixtureManufacturer
            {
                get { return fixtureManufacturer; }
            }

            /// <summary>
            /// The fixture's name
            /// </summary>
            private readonly string fixtureName;

            /// <summary>
            /// Gets the fixture's name
            /// </summary>
            public string FixtureName
            {
                get { return fixtureName; }
            }

            /// <summary>
            /// The fixture's mode
            /// </summary>
            private readonly string fixtureMode;

            /// <summary>
            /// Gets the fixture's mode
            /// </summary>
            public string FixtureMode
            {
                get { return fixtureMode; }
            }
        }

        /// <summary>
        /// Implementation of IComparer for comparing pairs of fixture personalities. 
        /// </summary>
        private class PersonalityComparer : IComparer<AcwFixturePersonalityInformation>
        {
            public int Compare(AcwFixturePersonalityInformation x, AcwFixturePersonalityInformation y)
            {
                // Newest LastPatchDate sorts first, because y is compared against x. On a tie, the
                // higher PatchCount comes first. Manufacturer and then Model settle any remaining
                // tie in ascending order. A null Manufacturer or Model on x throws, so both fields
                // must be set.
                int comparing = y.LastPatchDate.CompareTo(x.LastPatchDate);
                if (comparing == 0) comparing = y.PatchCount.CompareTo(x.PatchCount);
                if (comparing == 0) comparing = x.Manufacturer.CompareTo(y.Manufacturer);
                if (comparing == 0) comparing = x.Model.CompareTo(y.Model);
                return comparing;                
            }
        }

        /// <summary>
        /// This holds a control's function information together with its default values, so both
        /// can be kept as one cached entry.
        /// </summary>
        protected class FixtureControlCachedValues
        {
            public List<FixtureControlFunctionInformation> FunctionInformation { get; set; }
            public ControlDefaultValues DefaultValues { get; set; }
        }

        /// <summary>
        /// Subscriptions go to the alk delegate. OnProgrammerFixturesChanged raises that delegate
        /// when fixtures join or leave the context programmer.
        /// </summary>
        public event EventHandler<FixtureSelectionChangedEventArgs> ProgrammerFixturesChanged
        {
            add { alk += value; }
            remove { alk -= value; }
        }

        private void ResubscribeToFilteredFixtureNotifications()
        {
            SubscribeToFilteredFixtureNotifications();
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The unhandled exception is logged as Critical. ExceptionObject is cast to Exception,
            // so a non-Exception object would make this handler throw.
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
        }

        private static void OnFixtureEditorStateChanged(int fixtureId, FixtureStateInfo info, bool inProgrammer, List<AcwProgrammerIdPair> Programmers, ICollection<int> addedFixtures, ICollection<int> removedFixtures)
        {
            // Every change to the fixture's info item happens under a lock on its
            // FixtureStateInfo. This stops concurrent notifications from interleaving the
            // membership check with the flag update, which could report the same fixture twice or
            // miss it.
            lock (info)
            {
                var infoItem = info.FixtureInfo;
                if (infoItem != null)
                {
                    // The fixture is reported only when its programmer membership actually flips.
                    // Repeating a notification with an unchanged state adds nothing to either
                    // collection.
                    if (infoItem.IsInContextProgrammer != inProgrammer)
                    {
                        // If the flag is currently set, the fixture is leaving the programmer;
                        // otherwise it is joining. The flag must be read before it is overwritten
                        // below, or the direction would be lost.
                        if (infoItem.IsInContextProgrammer)
                        {
                            removedFixtures.Add(fixtureId);
                        }
                        else
                        {
                            addedFixtures.Add(fixtureId);
                        }
                        infoItem.IsInContextProgrammer = inProgrammer;
                    }

                    // A null list means no programmer information came with this notification. The
                    // last known Programmers list is then kept rather than cleared.
                    if (Programmers != null)
                    {
                        infoItem.Programmers = Programmers;
                    }
                }
            }
        }

        private void OnProgrammerFixturesChanged(List<int> addedFixtures, List<int> removedFixtures)
        {
            // Nothing is built or raised when neither list has entries. Subscribers are therefore
            // only notified of real changes.
            if (addedFixtures.Count > 0 || removedFixtures.Count > 0)
            {
                // signal the fixture editor controller that this fixture has changed
                if (alk != null)
                {
                    var fullSelection = new FixtureSelectionChangedEventArgs();
                    //Get a list of all the handles for the added fixtures within the programmer.
                    //We need to add all of the internal basic/expanded information elements when in fullselection
                    //so they are part of the same undo transaction.
                    fullSelection.FullSelectionAddedFixtures = 
                        addedFixtures.ConvertAll(FixtureIdToHandleConverter).Where(item => item != null).Select(item => (HandleOrderPair<FixtureHandle>)item).ToList();
                    //Get reciprocal list of all handles for fixtures no longer in the context.
                    fullSelection.FullSelectionRemovedFixtures =
                        removedFixtures.ConvertAll(FixtureIdToHandleConverter).Where(item => item != null).Select(item => (HandleOrderPair<FixtureHandle>)item).
                        ToList();

                    // Every id may fail to convert, for example when no handle exists for it. In
                    // that case the event is suppressed rather than raised with empty lists.
                    if (fullSelection.FullSelectionAddedFixtures.Count != 0 || fullSelection.FullSelectionRemovedFixtures.Count != 0)
                    {
                        alk(this, fullSelection);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the NewFrame event in active video.
        /// </summary>
        /// <param name="frame">The new video.</param>
        public void NewFrame(string deviceId, ActiveFixtureSwatch frame)
        {

        }

        /// <summary>
        /// Clears the all video streams.
        /// </summary>
        private void ClearAllVideoStreams()
        {
            // Only CommunicationException is caught and logged. Any other exception from
            // StopStream propagates to the caller.
            try
            {
                // When no video service is set, nothing is stopped and ActiveVideoStreams is left
                // unchanged.
                if (ActiveFixtureVideo != null)
                {
                    // Each stored stream id is stopped before the map is cleared. If a stop call
                    // fails, the exception skips Clear, so the remaining ids stay recorded.
                    foreach (string streamId in ActiveVideoStreams.Values)
                    {
                        ActiveFixtureVideo.StopStream(streamId);
                    }
                    ActiveVideoStreams.Clear();
                }
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(new ApplicationException("An error ocurred while trying to clear all video streams.", ex), System.Diagnostics.TraceEventType.Error);
            }
        }

        public void SetFixturePanTiltSwapped(AcwTransactionToken token, List<Int32> fixtureIds, bool swapped)
        {
            TitanFixtures.SetFixturePanTiltSwapped(token, fixtureIds, swapped);
        }

        public void SetFixtureControlInverted(AcwTransactionToken token, List<int> fixtureIds, int controlId, bool inverted)
        {
            TitanFixtures.SetFixtureControlInverted(token, fixtureIds, controlId, inverted);
        }

        public void SetFixtureControlCurve(List<int> fixtureIds, int controlId, string curve)
        {
            TitanFixtures.SetFixtureControlCurve(fixtureIds, controlId, curve);
        }

        /// <summary>
        /// upperLimit chooses which end of the control's range is set; false means the lower limit.
        /// The same flag has the same meaning in SetFixtureControlLimit and
        /// RemoveFixtureControlLimit.
        /// </summary>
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

        public void ResetFixtures(List<int> fixtureIds)
        {
            // The reset passes AcwRecordMask.DefaultExceptTimers, so timers are outside the mask
            // for every listed fixture.
            TitanFixtures.ResetFixturesBehaviour(fixtureIds, true, AcwRecordMask.DefaultExceptTimers);
        }

        internal Dictionary<int, FixtureControlFunctionInformation> GetFixtureControlFunctionInfo(int fixtureId, int  controlId)
        {
            FixtureStateInfo fixtureInfo = GetFixtureInfo(fixtureId);

            // A missing entry or invalidated controls trigger a refresh. The fixtureInfo variable
            // is re-read afterwards, so the refreshed entry is used on this call.
            if (fixtureInfo == null || fixtureInfo.ControlsInvalidated)
            {
                UpdateInfoItem(fixtureId);
                fixtureInfo = GetFixtureInfo(fixtureId);
            }

            FixtureControlStateInfo ctrlState;
            // This returns null when the fixture is unknown or the control id is not in its
            // ControlMap.
            if (fixtureInfo != null && fixtureInfo.ControlMap.TryGetValue(controlId, out ctrlState))
            {
                return ctrlState.Functions;
            }
            return null;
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
    }
}
