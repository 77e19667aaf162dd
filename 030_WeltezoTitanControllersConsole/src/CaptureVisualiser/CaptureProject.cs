/*
 * Wraps one Capture project handle and keeps its views, fixtures, universes, stage objects,
 * rendering values and smoke box in step with it through CaptureDomain calls. Create builds an
 * empty project, and CreateFromFile rebuilds the wrappers from a saved file. Stage-object moves go
 * through two queues. A MoveInCapture event queues QueueStageObjectMove on workQueue, which adds a
 * position/angle tuple to a shared list. The action on moveInCaptureQueue then applies the whole
 * list inside one begin/end modify block. Most settings properties push their value to the native
 * side only when it changes, and Dispose releases everything and resets static fixture state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.Utilities;
using Weltezo.General.IconLibrary;
using Weltezo.Titan.PixelMapper.Info;
using System.Threading;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public class CaptureProject : IDisposable
    {
        /// <summary>
        /// Native project handle. It is Null after Dispose, and several methods do nothing while it
        /// is Null.
        /// </summary>
        public Capture.Component.CCProjectHandle CCHandle { get; private set; }

        /// <summary>
        /// Runs QueueStageObjectMove for stage objects that raised MoveInCapture, keyed by each
        /// object's Id.
        /// </summary>
        private InvokeQueue workQueue = new InvokeQueue();
        /// <summary>
        /// Runs performQueuedMovementsAction, always under the fixed key 0, to drain
        /// moveInCaptureActions in batches.
        /// </summary>
        private InvokeQueue moveInCaptureQueue = new InvokeQueue(processOnlyLastSentAction: true);
        private System.Action performQueuedMovementsAction;
        /// <summary>
        /// Pending moves, each holding the object with its position and its angles in radians.
        /// Every read and write happens under moveInCaptureActionsLock.
        /// </summary>
        private List<Tuple<CaptureStageObject, Capture.Component.CCCoordinate, Capture.Component.CCAngles>> moveInCaptureActions = new List<Tuple<CaptureStageObject, Capture.Component.CCCoordinate, Capture.Component.CCAngles>>();
        private object moveInCaptureActionsLock = new object();

        private Capture.Component.CCSmokeBoxHandle smokeBoxCCHandle = Capture.Component.CCSmokeBoxHandle.Null;
        /// <summary>
        /// Every assignment also turns auto-size on for the assigned box, so every box this class
        /// adopts or creates ends up auto-sized.
        /// </summary>
        private Capture.Component.CCSmokeBoxHandle SmokeBoxCCHandle
        {
            get
            {
                return smokeBoxCCHandle;
            }
            set
            {
                smokeBoxCCHandle = value;
                CaptureDomain.SmokeBoxSetAutoSize(value, true);
            }
        }

        /// <summary>
        /// Shared by both queues, so an exception thrown by queued work is logged at Error level
        /// and not rethrown.
        /// </summary>
        private void workQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)(e.ExceptionObject), System.Diagnostics.TraceEventType.Error);
        }

        private List<CaptureCamera> views = new List<CaptureCamera>();
        private List<CaptureFixture> fixtures = new List<CaptureFixture>();

        /// <summary>
        /// Maps 0-based universe ids to native universe handles. It is filled from file names or
        /// created on demand by GetUniverse.
        /// </summary>
        private Dictionary<int, Capture.Component.CCUniverseHandle> universeHandles = new Dictionary<int, Capture.Component.CCUniverseHandle>();

        private object stageObjectsLock = new object();
        private List<CaptureStageObject> stageObjects = new List<CaptureStageObject>();

        /// <summary>
        /// Private so that projects are built only by Create or CreateFromFile, which assign
        /// CCHandle right after construction.
        /// </summary>
        private CaptureProject()
        {
            workQueue.UnhandledException += workQueue_UnhandledException;
            moveInCaptureQueue.UnhandledException += workQueue_UnhandledException;

            // The sleep keeps the thread running this action busy for 100 after each batch, so
            // moves queued meanwhile gather in the list and are applied together.
            performQueuedMovementsAction = () =>
            {
                PerformMoveInCaptureActions();
                Thread.Sleep(100);
            };

            // Sets up shared fixture transformations for the fixture wrappers; Dispose clears
            // FixturesTransformationsCreated again.
            CaptureFixture.CreateFixturesTransformations();
        }

        /// <summary>
        /// Applies every pending move in one pass. Locks are taken in the order accessLock then
        /// moveInCaptureActionsLock. Any other code that needs both must use the same order.
        /// </summary>
        private void PerformMoveInCaptureActions()
        {
            if (CCHandle != Capture.Component.CCProjectHandle.Null)
            {
                lock (CaptureVisualiserController.accessLock)
                {
                    lock (moveInCaptureActionsLock)
                    {
                        // Begin/end modify is issued only when there is something to move, so an
                        // empty drain costs no native calls.
                        if (moveInCaptureActions.Count > 0)
                        {
                            CaptureDomain.ProjectBeginModify(CCHandle);

                            foreach (var newMove in moveInCaptureActions)
                            {
                                // Angles were converted to radians when queued, so they are passed
                                // straight into the transformation here.
                                var transformation = CaptureDomain.TransformationFromPositionAndAngles(newMove.Item2, newMove.Item3);
                                newMove.Item1.Move(transformation);
                            }

                            CaptureDomain.ProjectEndModify(CCHandle);
                        }
                        // The list is cleared even when it was already empty, and always inside
                        // the lock, so a move added during the batch is never lost half-applied.
                        moveInCaptureActions.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Flushes both queues, each with a timeout of 1000, then throws away any moves still
        /// pending. After this the native project gets no further queued moves from this instance.
        /// </summary>
        public void StopWorkQueue()
        {
            workQueue.Flush(timeout: 1000);
            lock (moveInCaptureActionsLock)
            {
                moveInCaptureQueue.Flush(timeout: 1000);
                moveInCaptureActions.Clear();
            }
        }

        /// <summary>
        /// Returns null when no native project could be made, or when the new project does not have
        /// exactly one smoke box. Otherwise it adopts that box and reads its current values.
        /// </summary>
        public static CaptureProject Create(bool createStage)
        {
            Capture.Component.CCProjectHandle projectHandle = CaptureDomain.ProjectCreate();

            if (projectHandle == Capture.Component.CCProjectHandle.Null)
            {
                return null;
            }

            CaptureProject project = new CaptureProject();
            project.CCHandle = projectHandle;

            var smokeBoxCount = CaptureDomain.ProjectGetSmokeBoxCount(projectHandle);
            if (smokeBoxCount != 1)
            {
                return null;
            }

            var smokeBoxHandle = CaptureDomain.ProjectGetSmokeBoxes(projectHandle, smokeBoxCount)[0];
            project.SmokeBoxCCHandle = smokeBoxHandle;

            // The backing fields are set directly, not through the properties, so reading the
            // values does not trigger UpdateSmokeBoxSettings and write them back.
            float density, variation;
            CaptureDomain.SmokeBoxGetParameters(smokeBoxHandle, out density, out variation);
            project.smokeDensity = density;
            project.smokeVariation = variation;

            float speed;
            CaptureDomain.SmokeBoxGetGlobalParameters(projectHandle, out speed);
            project.smokeSpeed = speed;

            if (createStage)
            {
                project.CreateDefaultStage();
            }

            return project;
        }

        /// <summary>
        /// Throws FileNotFoundException when the path does not exist. Otherwise it loads the native
        /// project and recreates wrappers for universes, fixtures and box forms. It then chooses a
        /// smoke box, or adds one.
        /// </summary>
        public static CaptureProject CreateFromFile(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("Unable to Find the Capture file.");
            }

            CaptureProject project = new CaptureProject();
            project.CCHandle = CaptureDomain.ProjectCreateFromFile(filePath);

            // The file's serialization version is passed to every fixture and box wrapper, so each
            // can read the handle data in the form that file was written in.
            System.Version serializationVersion = CaptureDomain.GetFileSerializationVersion(project.CCHandle);

            var universeCount = CaptureDomain.ProjectGetUniverseCount(project.CCHandle);
            var universes = CaptureDomain.ProjectGetUniverses(project.CCHandle, universeCount);
            // Universe names from the file are turned into 0-based ids here; see
            // GetUniversesFromNames for the mapping.
            project.SetUniverseHandles(universes);

            var fixtureCount = CaptureDomain.ProjectGetFixtureCount(project.CCHandle);
            var fixtures = CaptureDomain.ProjectGetFixtures(project.CCHandle, fixtureCount);

            for (int i = 0; i < fixtureCount; i++)
            {
                CaptureFixture.CreateFromHandle(project, serializationVersion, fixtures[i]);
            }

            var formCount = CaptureDomain.ProjectGetFormCount(project.CCHandle);

            var forms = CaptureDomain.ProjectGetForms(project.CCHandle, formCount);

            for (int i = 0; i < formCount; i++)
            {
                Capture.Component.CCFormHandle form = forms[i];
                Capture.Component.CCFormType type = CaptureDomain.FormGetType(form);

                // Only Box forms get a wrapper. Mesh, Unsupported, Count and any other type are
                // skipped and stay untouched in the native project.
                switch (type)
                {
                    case Capture.Component.CCFormType.Unsupported:
                    case Capture.Component.CCFormType.Mesh:
                        break;
                    case Capture.Component.CCFormType.Box:
                        CaptureBox.CreateFromHandle(project, serializationVersion, form);
                        break;
                    case Capture.Component.CCFormType.Count:
                    default:
                        break;
                }
            }

            // --- Smoke Boxes ---

            var smokeBoxCount = CaptureDomain.ProjectGetSmokeBoxCount(project.CCHandle);

            // With one box, that box is used. With zero or several boxes, the first one already
            // marked auto-size is taken. With zero boxes the loop finds nothing and the handle
            // stays Null.
            if (smokeBoxCount == 1)
            {
                var smokeBoxHandle = CaptureDomain.ProjectGetSmokeBoxes(project.CCHandle, smokeBoxCount)[0];
                project.SmokeBoxCCHandle = smokeBoxHandle;
            }
            else
            {
                var smokeBoxes = CaptureDomain.ProjectGetSmokeBoxes(project.CCHandle, smokeBoxCount);
                foreach (var smokeBoxHandle in smokeBoxes)
                {
                    var autoSize = CaptureDomain.SmokeBoxGetAutoSize(smokeBoxHandle);
                    if (autoSize)
                    {
                        project.SmokeBoxCCHandle = smokeBoxHandle;
                        break;
                    }
                }
            }

            // When no box was chosen, a new one is created and added to the project, so the smoke
            // properties always have a box to write to afterwards.
            if (project.SmokeBoxCCHandle == Capture.Component.CCSmokeBoxHandle.Null)
            {
                var smokeBoxHandle = CaptureDomain.SmokeBoxCreate(project.CCHandle);
                CaptureDomain.ProjectAddSmokeBox(project.CCHandle, smokeBoxHandle);
                project.SmokeBoxCCHandle = smokeBoxHandle;
            }

            float density, variation;
            CaptureDomain.SmokeBoxGetParameters(project.SmokeBoxCCHandle, out density, out variation);
            project.smokeDensity = density;
            project.smokeVariation = variation;

            float speed;
            CaptureDomain.SmokeBoxGetGlobalParameters(project.CCHandle, out speed);
            project.smokeSpeed = speed;

            return project;
        }

        /// <summary>
        /// Stops the queues first, so pending moves are dropped, not applied halfway through the
        /// save. The written file reflects only moves already applied.
        /// </summary>
        public void Export(string tempPath)
        {
            StopWorkQueue();
            CaptureDomain.ProjectToFile(CCHandle, tempPath);
        }

        /// <summary>
        /// Sets the resizing mode for all views when the count reaches exactly 1 (Width) or exactly
        /// 4 (Average). For example, adding a second or third view keeps whatever mode the views
        /// already have.
        /// </summary>
        public void AddView(CaptureCamera camera, IntPtr hostWindowHandle)
        {
            camera.CreateView(this, hostWindowHandle);
            views.Add(camera);

            if(views.Count == 1)
            {
                SetResizingMode(Capture.Component.CCViewCameraResizingMode.Width);
            }
            else if (views.Count == 4)
            {
                SetResizingMode(Capture.Component.CCViewCameraResizingMode.Average);
            }
        }

        /// <summary>
        /// The camera is disposed only if it was in the list. The mode is then checked again, so
        /// dropping from 2 views to 1 gives Width and dropping from 5 to 4 gives Average.
        /// </summary>
        public void DeleteView(CaptureCamera camera)
        {
            if (views.Remove(camera))
            {
                camera.Dispose();
            }

            if (views.Count == 1)
            {
                SetResizingMode(Capture.Component.CCViewCameraResizingMode.Width);
            }
            else if (views.Count == 4)
            {
                SetResizingMode(Capture.Component.CCViewCameraResizingMode.Average);
            }
        }

        public void AddFixture(CaptureFixture fixture)
        {
            fixtures.Add(fixture);
        }

        /// <summary>
        /// Builds a lookup key with only Id set. Once a fixture matches, it is removed through
        /// DeleteStageObject using that fixture's Id.
        /// </summary>
        public void DeleteFixture(int titanId)
        {
            Weltezo.Acw.Titan.FixtureInformation fixtureInfo = new Weltezo.Acw.Titan.FixtureInformation() { Id = titanId };

            CaptureFixture f;
            if (TryFindFixture(fixtureInfo, out f))
            {
                DeleteStageObject(f.Id);
            }
        }

        /// <summary>
        /// A match on the Titan id wins. Only if none is found is the DMX address tried, and that
        /// step is skipped when the address is null or Parked. When several fixtures match, the
        /// first in list order is returned.
        /// </summary>
        public bool TryFindFixture(FixtureInformation fixtureInfo, out CaptureFixture fixture)
        {
            //First look for a match based on the unique Titan ID
            var matches = fixtures.Where(item => item.TitanFixtureId == fixtureInfo.Id);
            if (matches.Count() > 0)
            {
                fixture = matches.First();
                return true;
            }

            //Then look for a match based on the DMX Address
            if (fixtureInfo.DmxAddress != null && fixtureInfo.DmxAddress != DmxAssignment.Parked)
            {
                matches = fixtures.Where(item => item.DmxAddress == fixtureInfo.DmxAddress);
                if (matches.Count() > 0)
                {
                    fixture = matches.First();
                    return true;
                }
            }

            fixture = null;
            return false;
        }

        /// <summary>
        /// Handles whose Info is null, and handles with no matching fixture, are skipped. Nothing
        /// else about the selection changes.
        /// </summary>
        public void SynchroniseFixtureSelection(ICollection<Titan.Controllers.Handles.HandleOrderPair<Titan.Controllers.Handles.Custom.FixtureHandle>> addedFixtures, ICollection<Titan.Controllers.Handles.HandleOrderPair<Titan.Controllers.Handles.Custom.FixtureHandle>> removedFixtures)
        {
            foreach (var newlySelected in (from item in addedFixtures select item.Handle))
            {
                CaptureFixture f;
                if (newlySelected.Info != null && TryFindFixture(newlySelected.Info.FixtureInfo, out f))
                {
                    f.Selected = true;
                }
            }

            foreach (var newlyUnselected in (from item in removedFixtures select item.Handle))
            {
                CaptureFixture f;
                if (newlyUnselected.Info != null && TryFindFixture(newlyUnselected.Info.FixtureInfo, out f))
                {
                    f.Selected = false;
                }
            }
        }

        public void UnselectAllFixtures()
        {
            foreach (CaptureFixture fixture in fixtures)
            {
                fixture.Selected = false;
            }
        }

        private void AddUniverseFromHandle(int universe, Capture.Component.CCUniverseHandle universeHandle)
        {
            universeHandles[universe] = universeHandle;

            RaiseUniverseAdded(universe);
        }

        /// <summary>
        /// Reads each handle's name, maps the names to ids, and registers them. If two names map to
        /// the same id, the later one overwrites the earlier dictionary entry but still raises
        /// UniverseAdded.
        /// </summary>
        private void SetUniverseHandles(params Capture.Component.CCUniverseHandle[] captureUniverses)
        {
            // ToDictionary is keyed by handle, so the same handle appearing twice in the array
            // would throw ArgumentException.
            var names = captureUniverses.ToDictionary((u) => u, (u) => CaptureDomain.GetUniverseName(u));

            var universes = GetUniversesFromNames(names);

            foreach (var pair in universes)
            {
                AddUniverseFromHandle(pair.Value, pair.Key);
            }
        }

        public static IEnumerable<KeyValuePair<T, int>> GetUniversesFromNames<T>(IEnumerable<KeyValuePair<T, string>> universeNames)
        {
            // -1 means no name has matched yet, so the first unmatched name becomes universe 0
            // when no names match at all.
            int maxUniverse = -1;

            List<KeyValuePair<T, string>> remaining = new List<KeyValuePair<T, string>>();

            foreach (var un in universeNames)
            {
                int u;
                //Look for universe names in the format "Line 1" (fixture ArtNet/Titan Pixel map/Monitor line import)
                if (int.TryParse(un.Value.TrimStart("Line ", StringComparison.InvariantCultureIgnoreCase), out u) && u > 0)
                {
                    int i = u - 1; // Universe Ids are 0 based, the names are 1 based ("Line 1" is universe 0).
                    yield return new KeyValuePair<T, int>(un.Key, i);

                    if (i > maxUniverse)
                    {
                        maxUniverse = i;
                    }
                }
                //Look for universes names in the format "A".."Z" (fixture Universe Tab)
                else if (un.Value.Length == 1 && char.IsLetter(un.Value[0]))
                {
                    // 65 is the code of 'A', and the letter is upper-cased first, so "a" and "A"
                    // both map to 0 and "C" maps to 2.
                    int i = char.ToUpper(un.Value[0]) - 65; // Universe names are A as 0
                    yield return new KeyValuePair<T, int>(un.Key, i);

                    if (i > maxUniverse)
                    {
                        maxUniverse = i;
                    }
                }
                else
                {
                    remaining.Add(un);
                }
            }

            // Runs only after every input pair has been read, so maxUniverse already holds the
            // highest id over all matched names. Unmatched names can never collide with them.
            if (remaining.Count > 0)
            {
                var remainingSorted = remaining.OrderBy(kvp => kvp.Value, new NaturalStringComparer());

                foreach (var rem in remainingSorted)
                {
                    yield return new KeyValuePair<T, int>(rem.Key, ++maxUniverse);
                }
            }
        }

        /// <summary>
        /// Produces "Line n+1", the same format GetUniversesFromNames parses back to n, so a saved
        /// and reloaded project keeps its universe ids.
        /// </summary>
        private string CreateUniverseName(int universe)
        {
            return string.Format("Line {0}", universe + 1);
        }

        /// <summary>
        /// Creates, adds and registers a universe the first time an id is asked for, then raises
        /// UniverseAdded. Later calls return the cached handle.
        /// </summary>
        public Capture.Component.CCUniverseHandle GetUniverse(int universe)
        {
            Capture.Component.CCUniverseHandle universeHandle;
            if (!universeHandles.TryGetValue(universe, out universeHandle))
            {
                string name = this.CreateUniverseName(universe);
                universeHandle = CaptureDomain.UniverseCreate(CCHandle, name);
                CaptureDomain.ProjectAddUniverse(CCHandle, universeHandle);

                universeHandles[universe] = universeHandle;

                RaiseUniverseAdded(universe);
            }

            return universeHandle;
        }

        /// <summary>
        /// Linear search over the map. It returns the first id found for the handle, or -1 with
        /// false when the handle is not registered.
        /// </summary>
        public bool TryGetUniverseFromHande(Capture.Component.CCUniverseHandle universeHandle, out int universeId)
        {
            var matches = universeHandles.Where(item => item.Value == universeHandle);
            if (matches.Count() > 0)
            {
                universeId = matches.First().Key;
                return true;
            }

            universeId = -1;
            return false;
        }

        /// <summary>
        /// Writes the whole array starting at channel 0. Universes not already registered are
        /// ignored, not created; call GetUniverse first to make one exist.
        /// </summary>
        public void SendDmx(int universe, byte[] dmxData)
        {
            Capture.Component.CCUniverseHandle universeHandle;
            if (universeHandles.TryGetValue(universe, out universeHandle))
            {
                CaptureDomain.UniverseSetLevels(universeHandle, 0, (ushort)dmxData.Length, dmxData);
            }
        }

        public event EventHandler<int> UniverseAdded;
        protected void RaiseUniverseAdded(int universe)
        {
            if (UniverseAdded != null)
            {
                UniverseAdded(this, universe);
            }
        }

        public IEnumerable<int> GetUniverses()
        {
            return universeHandles.Keys.AsEnumerable();
        }

        public event EventHandler StageObjectsUpdated;
        public void RaiseStageObjectsUpdated()
        {
            if (StageObjectsUpdated != null)
            {
                StageObjectsUpdated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns an array copy, so callers can enumerate while objects are added or removed. With
        /// includeFixtures false, fixtures are filtered out.
        /// </summary>
        public IEnumerable<CaptureStageObject> GetStageObjects(bool includeFixtures)
        {
            if (includeFixtures)
            {
                return stageObjects.ToArray();
            }
            else
            {
                return stageObjects.Where(obj => !(obj is CaptureFixture)).ToArray();
            }
        }

        /// <summary>
        /// Null is ignored. Subscribing here is what routes the object's later MoveInCapture events
        /// into the move queues.
        /// </summary>
        public void AddStageObject(CaptureStageObject stageObject)
        {
            if (stageObject != null)
            {
                lock (stageObjectsLock)
                {
                    stageObject.MoveInCapture += stageObject_MoveInCapture;
                    stageObjects.Add(stageObject);
                }
            }
        }

        /// <summary>
        /// Senders that are not stage objects are ignored. The queued work reads the object's Info
        /// when it runs, not when the event fired, so it uses the latest location.
        /// </summary>
        private void stageObject_MoveInCapture(object sender, EventArgs e)
        {
            CaptureStageObject stageObject = sender as CaptureStageObject;

            if (stageObject != null)
            {
                workQueue.UniqueInvoke(stageObject.Id, new Action<CaptureStageObject>((obj) => this.QueueStageObjectMove(obj)), stageObject);
            }
        }

        /// <summary>
        /// Only objects whose Info is a PhysicalLocationInformation are queued. The drain is
        /// requested in every case, so a non-physical object only triggers an empty pass.
        /// </summary>
        private void QueueStageObjectMove(CaptureStageObject stageObject)
        {
            lock (moveInCaptureActionsLock)
            {
                var plc = stageObject.Info as PhysicalLocationInformation;
                if (plc != null)
                {
                    var position = new Capture.Component.CCCoordinate()
                    {
                        x = Convert.ToSingle(plc.PositionX),
                        y = Convert.ToSingle(plc.PositionY),
                        z = Convert.ToSingle(plc.PositionZ)
                    };

                    // Orientation values go through DegreesToRadians before narrowing to float,
                    // which is the form TransformationFromPositionAndAngles receives.
                    var orientation = new Capture.Component.CCAngles()
                    {
                        x = Convert.ToSingle(plc.OrientationX.DegreesToRadians()),
                        y = Convert.ToSingle(plc.OrientationY.DegreesToRadians()),
                        z = Convert.ToSingle(plc.OrientationZ.DegreesToRadians())
                    };

                    moveInCaptureActions.Add(new Tuple<CaptureStageObject, Capture.Component.CCCoordinate, Capture.Component.CCAngles>(stageObject, position, orientation));
                }
            }

            moveInCaptureQueue.UniqueInvoke(0, performQueuedMovementsAction);
        }

        /// <summary>
        /// Removes the object from the stage list and, if it is a fixture, from the fixture list,
        /// and unsubscribes its move handler. With disposing true the object is neither disposed
        /// nor announced; the caller owns its cleanup.
        /// </summary>
        public void DeleteStageObject(int titanId, bool disposing = false)
        {
            lock (stageObjectsLock)
            {
                CaptureStageObject stageObj;
                if (TryFindStageObject(titanId, out stageObj))
                {
                    CaptureFixture fixture = stageObj as CaptureFixture;
                    if (fixture != null)
                    {
                        fixtures.Remove(fixture);
                    }

                    stageObj.MoveInCapture -= stageObject_MoveInCapture;
                    stageObjects.Remove(stageObj);

                    if (!disposing)
                    {
                        // Exceptions from the object's Dispose are swallowed, so removal always
                        // completes and StageObjectsUpdated is still raised.
                        try
                        {
                            stageObj.Dispose();
                        }
                        catch (Exception)
                        {
                        }

                        RaiseStageObjectsUpdated();
                    }

                }
            }
        }

        /// <summary>
        /// Matches on Info.Id and returns the first match. The lock can be re-entered, so
        /// DeleteStageObject can call this while already holding stageObjectsLock.
        /// </summary>
        public bool TryFindStageObject(int physicalId, out CaptureStageObject stageObject)
        {
            lock (stageObjectsLock)
            {
                var matches = stageObjects.Where(item => item.Info.Id == physicalId);
                if (matches.Count() > 0)
                {
                    stageObject = matches.First();
                    return true;
                }

                stageObject = null;
                return false;
            }
        }

        /// <summary>
        /// Adds two thin boxes, a floor and a back wall. The 0.001 sizes give each box a near-zero
        /// thickness along the axis it faces.
        /// </summary>
        private void CreateDefaultStage()
        {
            PhysicalBoxInformation floorInfo = new PhysicalBoxInformation();
            floorInfo.Legend = "Floor";
            floorInfo.PositionX = 0.0f;
            floorInfo.PositionY = 0.0f;
            floorInfo.PositionZ = 10.4f;
            floorInfo.Width = 29;
            floorInfo.Depth = 25;
            floorInfo.Height = 0.001f;
            CaptureBox.Create(this, floorInfo);

            PhysicalBoxInformation backwallInfo = new PhysicalBoxInformation();
            backwallInfo.Legend = "Back Wall";
            backwallInfo.PositionX = 0.0f;
            backwallInfo.PositionY = 6.0f;
            backwallInfo.PositionZ = -2.0f;
            backwallInfo.Width = 29;
            backwallInfo.Depth = 0.001f;
            backwallInfo.Height = 12;
            CaptureBox.Create(this, backwallInfo);
        }

        private Capture.Component.CCRenderingQuality quality = Capture.Component.CCRenderingQuality.Performance;
        /// <summary>
        /// Pushes the value to the native project only on change, and only while the handle is not
        /// Null.
        /// </summary>
        public Capture.Component.CCRenderingQuality Quality
        {
            get
            {
                return quality;
            }
            set
            {
                if (quality != value)
                {
                    quality = value;
                    UpdateRenderingSettings();
                }
            }
        }

        /// <summary>
        /// Calls UpdateRenderingSettings again after the assignment, because the setter skips the
        /// push when the quality is unchanged. This way the native side is always resent the
        /// current value.
        /// </summary>
        public void SetRenderingPerformanceSettings(CaptureRenderingSettings settings)
        {
            if (CCHandle != Capture.Component.CCProjectHandle.Null)
            {
                Quality = settings.Quality; // this calls UpdateRenderingSettings();
                UpdateRenderingSettings();
            }
        }

        /// <summary>
        /// Writes the three fields directly, then pushes once, instead of sending the full
        /// parameter set to every view three times through the setters.
        /// </summary>
        public void SetRenderingSettings(float bloomAmount, float exposureAdjustment, float ambientLighting)
        {
            if (CCHandle != Capture.Component.CCProjectHandle.Null)
            {
                this.bloomAmount = bloomAmount;
                this.exposureAdjustment = exposureAdjustment;
                this.ambientLighting = ambientLighting;
                UpdateViewsRenderingSettings();
            }
        }

        private void UpdateRenderingSettings()
        {
            if (CCHandle != Capture.Component.CCProjectHandle.Null)
            {
                CaptureDomain.ProjectSetRenderingSettings(CCHandle, Quality);
            }
        }

        /// <summary>
        /// Each live-parameter setter below ignores an equal value. Otherwise it sends all seven
        /// values together to every current view.
        /// </summary>
        private float bloomAmount = 0.0f;
        public float BloomAmount
        {
            get
            {
                return bloomAmount;
            }
            set
            {
                if (bloomAmount != value)
                {
                    bloomAmount = value;
                    UpdateViewsRenderingSettings();
                }
            }
        }

        private bool automaticExposure;
        public bool AutomaticExposure
        {
            get
            {
                return automaticExposure;
            }
            set
            {
                if (automaticExposure != value)
                {
                    automaticExposure = value;
                    UpdateViewsRenderingSettings();
                }
            }
        }

        private float hueClamp = 1.0f;
        public float HueClamp
        {
            get
            {
                return hueClamp;
            }
            set
            {
                if (hueClamp != value)
                {
                    hueClamp = value;
                    UpdateViewsRenderingSettings();
                }
            }
        }

        private float exposureAdjustment = 0.0f;
        public float ExposureAdjustment
        {
            get
            {
                return exposureAdjustment;
            }
            set
            {
                if (exposureAdjustment != value)
                {
                    exposureAdjustment = value;
                    UpdateViewsRenderingSettings();
                }
            }
        }

        private float fillLighting;
        public float FillLighting
        {
            get
            {
                return fillLighting;
            }
            set
            {
                if (fillLighting != value)
                {
                    fillLighting = value;
                    UpdateViewsRenderingSettings();
                }
            }
        }

        private float ambientLighting;
        public float AmbientLighting
        {
            get
            {
                return ambientLighting;
            }
            set
            {
                if (ambientLighting != value)
                {
                    ambientLighting = value;
                    UpdateViewsRenderingSettings();
                }
            }
        }

        private bool showDiagnostics;
        public bool ShowDiagnostics
        {
            get
            {
                return showDiagnostics;
            }
            set
            {
                if (showDiagnostics != value)
                {
                    showDiagnostics = value;
                    UpdateViewsRenderingSettings();
                }
            }
        }

        /// <summary>
        /// Goes only over views already added, so the values reach a view only when a setting
        /// changes after that view was added.
        /// </summary>
        private void UpdateViewsRenderingSettings()
        {
            foreach (CaptureCamera view in views)
            {
                view.SetLiveParameters(HueClamp, BloomAmount, AutomaticExposure, ExposureAdjustment, FillLighting, AmbientLighting, ShowDiagnostics);
            }
        }

        /// <summary>
        /// Applies to the current views only; AddView and DeleteView call this when the view count
        /// reaches 1 or 4.
        /// </summary>
        public void SetResizingMode(Capture.Component.CCViewCameraResizingMode resizingMode)
        {
            foreach (CaptureCamera view in views)
            {
                view.ResizingMode = resizingMode;
            }
        }

        private float smokeDensity = 0.0f;
        public float SmokeDensity
        {
            get
            {
                return smokeDensity;
            }
            set
            {
                if (smokeDensity != value)
                {
                    smokeDensity = value;
                    UpdateSmokeBoxSettings();
                }
            }
        }
        private float smokeVariation = 0.0f;
        public float SmokeVariation
        {
            get
            {
                return smokeVariation;
            }
            set
            {
                if (smokeVariation != value)
                {
                    smokeVariation = value;
                    UpdateSmokeBoxSettings();
                }
            }
        }
        private float smokeSpeed;
        public float SmokeSpeed
        {
            get
            {
                return smokeSpeed;
            }
            set
            {
                if (smokeSpeed != value)
                {
                    smokeSpeed = value;
                    UpdateSmokeBoxSettings();
                }
            }
        }

        /// <summary>
        /// Both the per-box density/variation and the project-wide speed are sent on every call,
        /// whichever one changed. Each send is skipped when its handle is Null.
        /// </summary>
        private void UpdateSmokeBoxSettings()
        {
            if (SmokeBoxCCHandle != Capture.Component.CCSmokeBoxHandle.Null)
            {
                CaptureDomain.SmokeBoxSetParameters(SmokeBoxCCHandle, SmokeDensity, SmokeVariation);
            }

            if (CCHandle != Capture.Component.CCProjectHandle.Null)
            {
                CaptureDomain.SmokeBoxSetGlobalParameters(CCHandle, SmokeSpeed);
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException when the handle is already Null, so a second Dispose
        /// throws. Queues are stopped before the native project is deleted, so no batch can run
        /// against a deleted project.
        /// </summary>
        public void Dispose()
        {
            if (CCHandle == Capture.Component.CCProjectHandle.Null)
            {
                throw new ObjectDisposedException("Capture Project");
            }

            StopWorkQueue();

            foreach (var view in views)
            {
                view.Dispose();
            }
            views.Clear();

            foreach (var fixture in fixtures)
            {
                fixture.Dispose();
            }
            fixtures.Clear();

            // Resets static fixture state, the counter and the transformations flag, so the next
            // project starts fresh and its constructor sets the transformations up again.
            CaptureFixture.ResetFixtureCounter();

            universeHandles.Clear();

            CaptureFixture.FixturesTransformationsCreated = false;
            CaptureDomain.ProjectDelete(CCHandle);
            CCHandle = Capture.Component.CCProjectHandle.Null;
        }
    }
}
