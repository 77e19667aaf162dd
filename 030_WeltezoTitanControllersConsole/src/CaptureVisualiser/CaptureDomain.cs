/*
 * Runs the Capture component in a separate application domain and forwards each visualiser call to
 * it through one wrapper. Start creates the domain and the component under a lock, then
 * initialises the component's exception manager. Stop clears both fields under the same lock
 * before unloading the domain. Every wrapper reads the component field once, so before Start or
 * after Stop it throws InvalidOperationException. Any exception from the component is first raised
 * on CaptureDomainError and then rethrown. Calls that know a fixture type id stamp it on a
 * CaptureComponentException first.
 */
using System;
using System.Runtime.ExceptionServices;
using Capture;
using Weltezo.Titan.Controllers.Handles;
using static Capture.Component;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    /// <summary>
    /// Hosts the Capture component in an application domain of its own and passes the
    /// visualiser's calls to it. Every failure of a call is raised on CaptureDomainError (as
    /// EventArgs&lt;Exception&gt;) and then thrown on to the caller.
    /// </summary>
    public static class CaptureDomain
    {
        /// <summary>
        /// Guards Start and Stop against each other; the wrappers do not take it and read the
        /// component field without locking.
        /// </summary>
        private static readonly object sync = new object();
        /// <summary>
        /// The domain that hosts the component, null while stopped; Stop keeps a local copy so it
        /// can unload it after clearing both fields.
        /// </summary>
        private static AppDomain domain;
        /// <summary>
        /// The instance created inside the domain; null means not started, which is what IsStarted
        /// and Call test.
        /// </summary>
        private static Component component;

        /// <summary>
        /// Raised with a null sender and EventArgs&lt;Exception&gt; wrapping the failure, before
        /// the exception goes on to the caller.
        /// </summary>
        public static event EventHandler CaptureDomainError;

        public static bool IsStarted
        {
            // Read without the lock, so it tells the state at that moment only.
            get { return component != null; }
        }

        public static void Start()
        {
            lock (sync)
            {
                // A second Start returns here, so the component is created and its exception
                // manager initialised only once per start.
                if (component != null)
                {
                    return;
                }
                // The new domain reuses this domain's setup information, so it resolves assemblies
                // from the same application base.
                domain = AppDomain.CreateDomain("Capture", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    // Loads the component's own assembly into the new domain by full name and
                    // creates the type there; the result is what every wrapper calls.
                    component = (Component)domain.CreateInstanceAndUnwrap(typeof(Component).Assembly.FullName, typeof(Component).FullName);
                }
                catch (Exception e)
                {
                    // On failure the half-made domain is unloaded and the field cleared, so
                    // IsStarted stays false and a later Start begins again from scratch.
                    AppDomain.Unload(domain);
                    domain = null;
                    RaiseError(e);
                    // Rethrown after the event, keeping the original stack trace.
                    throw;
                }
            }
            // Runs after the lock is released and goes through Call. A failure here is raised on
            // the event and thrown, while the component stays set and IsStarted reads true.
            Call(c => c.InitialiseExceptionManager());
        }

        /// <summary>
        /// Takes the same lock as Start, so a Stop cannot interleave with a Start that is still
        /// creating the component.
        /// </summary>
        public static void Stop()
        {
            lock (sync)
            {
                // Stopping twice, or before any Start, does nothing.
                if (domain == null)
                {
                    return;
                }
                // Both fields are cleared before the unload. Calls that begin during the unload
                // find no component and throw InvalidOperationException instead of entering the
                // domain being torn down.
                var d = domain;
                component = null;
                domain = null;
                try
                {
                    AppDomain.Unload(d);
                }
                catch (CannotUnloadAppDomainException e)
                {
                    // A failed unload is reported on the event only and not thrown; the fields
                    // stay cleared, so the class counts as stopped either way.
                    RaiseError(e);
                }
            }
        }

        private static void RaiseError(Exception e)
        {
            // Copied to a local so that an unsubscribe on another thread between the null test and
            // the call cannot leave a null delegate to invoke.
            var handler = CaptureDomainError;
            if (handler != null)
            {
                handler(null, new EventArgs<Exception>(e));
            }
        }

        /// <summary>
        /// Lets the catch below also see corrupted-state exceptions such as access violations, so
        /// those too are raised on the event before being rethrown.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static T Call<T>(Func<Component, T> call, Guid atlaBaseTypeId = default(Guid))
        {
            // Read once into a local: if Stop clears the field mid-call, this call still goes to
            // the instance it started with.
            var c = component;
            if (c == null)
            {
                throw new InvalidOperationException("The Capture domain is not started.");
            }
            try
            {
                return call(c);
            }
            catch (Exception e)
            {
                // Only a CaptureComponentException gets the id, and only when the caller passed
                // one (CreateFixtureByTypeIdentifier, FixtureSetZoom, FixtureSetSharpness); other
                // exceptions pass through unchanged.
                var captureException = e as CaptureComponentException;
                if (captureException != null && atlaBaseTypeId != Guid.Empty)
                {
                    captureException.AtlaBaseTypeId = atlaBaseTypeId;
                }
                RaiseError(e);
                // throw; keeps the stack trace of the component's own exception.
                throw;
            }
        }

        private static void Call(Action<Component> call, Guid atlaBaseTypeId = default(Guid))
        {
            // Void calls run through the generic Call with a dummy true result, so both shapes
            // share one null check, one catch and one error path.
            Call<bool>(c => { call(c); return true; }, atlaBaseTypeId);
        }

        /// <summary>
        /// Each wrapper below is a single Call with its arguments passed straight through; only
        /// wrappers that combine calls, unpack results or pass a type id differ.
        /// </summary>
        public static void InitialiseLibrary(string path) { Call(c => c.InitialiseLibrary(path)); }
        public static void LibraryCleanup() { Call(c => c.LibraryCleanup()); }

        /// <summary>
        /// Handles returned here come from the component in the other domain, and later wrappers
        /// pass them back into it unchanged.
        /// </summary>
        public static CCProjectHandle ProjectCreate() { return Call(c => c.ProjectCreate()); }
        public static CCProjectHandle ProjectCreateFromFile(string filePath) { return Call(c => c.ProjectCreateFromFile(filePath)); }
        public static void ProjectToFile(CCProjectHandle project, string path) { Call(c => c.ProjectToFile(project, path)); }
        public static void ProjectDelete(CCProjectHandle project) { Call(c => c.ProjectDelete(project)); }
        public static void ProjectBeginModify(CCProjectHandle project) { Call(c => c.ProjectBeginModify(project)); }
        public static void ProjectEndModify(CCProjectHandle project) { Call(c => c.ProjectEndModify(project)); }
        public static void ProjectSetRenderingSettings(CCProjectHandle project, CCRenderingQuality quality) { Call(c => c.ProjectSetRenderingSettings(project, quality)); }

        public static Version GetFileSerializationVersion(CCProjectHandle project)
        {
            // The component's update field becomes the build part of System.Version: major 3,
            // minor 2 and update 7 give 3.2.7.
            var version = Call(c => c.GetFileSerializationVersion(project));
            return new Version(version.major, version.minor, version.update);
        }

        /// <summary>
        /// Counts and arrays come from separate Calls. The array getter is handed only the count
        /// the caller passes, and nothing here compares it with the count getter.
        /// </summary>
        public static uint ProjectGetUniverseCount(CCProjectHandle project) { return Call(c => c.ProjectGetUniverseCount(project)); }
        public static CCUniverseHandle[] ProjectGetUniverses(CCProjectHandle project, uint count) { return Call(c => c.ProjectGetUniverses(project, count)); }
        public static CCUniverseHandle UniverseCreate(CCProjectHandle project, string name) { return Call(c => c.UniverseCreate(project, name)); }
        public static void ProjectAddUniverse(CCProjectHandle project, CCUniverseHandle universe) { Call(c => c.ProjectAddUniverse(project, universe)); }
        public static string GetUniverseName(CCUniverseHandle universe) { return Call(c => c.GetUniverseName(universe)); }
        public static void UniverseSetLevels(CCUniverseHandle universe, ushort start, ushort count, byte[] levels) { Call(c => c.UniverseSetLevels(universe, start, count, levels)); }

        public static CCMaterialHandle MaterialCreate(CCProjectHandle project) { return Call(c => c.MaterialCreate(project)); }
        public static void ProjectAddMaterial(CCProjectHandle project, CCMaterialHandle material) { Call(c => c.ProjectAddMaterial(project, material)); }
        public static void ProjecteRemoveAndDeleteMaterial(CCProjectHandle project, CCMaterialHandle material) { Call(c => c.ProjectRemoveAndDeleteMaterial(project, material)); }
        public static CCColour MaterialGetColour(CCMaterialHandle material) { return Call(c => c.MaterialGetColour(material)); }
        public static void MaterialSetColour(CCMaterialHandle material, CCColour colour) { Call(c => c.MaterialSetColour(material, colour)); }
        public static float MaterialGetTransparency(CCMaterialHandle material) { return Call(c => c.MaterialGetTransparency(material)); }
        public static void MaterialSetTransparency(CCMaterialHandle material, float transparency) { Call(c => c.MaterialSetTransparency(material, transparency)); }

        public static uint ProjectGetFormCount(CCProjectHandle project) { return Call(c => c.ProjectGetFormCount(project)); }
        public static CCFormHandle[] ProjectGetForms(CCProjectHandle project, uint count) { return Call(c => c.ProjectGetForms(project, count)); }
        public static CCFormHandle BoxFormCreate(CCProjectHandle project) { return Call(c => c.BoxFormCreate(project)); }
        public static CCBoxFormDimensions BoxFormGetDimensions(CCFormHandle form) { return Call(c => c.BoxFormGetDimensions(form)); }
        public static void BoxFormSetDimensions(CCFormHandle form, CCBoxFormDimensions dimensions) { Call(c => c.BoxFormSetDimensions(form, dimensions)); }
        public static void ProjectAddForm(CCProjectHandle project, CCFormHandle form) { Call(c => c.ProjectAddForm(project, form)); }
        public static void ProjectRemoveAndDeleteForm(CCProjectHandle project, CCFormHandle form) { Call(c => c.ProjectRemoveAndDeleteForm(project, form)); }
        public static CCFormType FormGetType(CCFormHandle form) { return Call(c => c.FormGetType(form)); }
        public static Guid FormGetIdentifier(CCFormHandle form) { return Call(c => c.FormGetIdentifier(form)); }
        public static CCMaterialHandle FormGetMaterial(CCFormHandle form) { return Call(c => c.FormGetMaterial(form)); }
        public static void FormSetMaterial(CCFormHandle form, CCMaterialHandle material) { Call(c => c.FormSetMaterial(form, material)); }
        public static void FormSetHidden(CCFormHandle form, bool hidden) { Call(c => c.FormSetHidden(form, hidden)); }
        public static void FormSetCastsShadows(CCFormHandle form, bool castsShadows) { Call(c => c.FormSetCastsShadows(form, castsShadows)); }
        public static void FormSetSelected(CCFormHandle form, bool selected) { Call(c => c.FormSetSelected(form, selected)); }
        public static void FormSetTransformation(CCFormHandle form, CCTransformation transform) { Call(c => c.FormSetTransformation(form, transform)); }
        public static byte[] FormGetCustomPropertyData(CCFormHandle form, Guid propertyId, uint size) { return Call(c => c.FormGetCustomPropertyData(form, propertyId, size)); }
        public static void FormSetCustomPropertyData(CCFormHandle form, Guid propertyId, uint size, byte[] data) { Call(c => c.FormSetCustomPropertyData(form, propertyId, size, data)); }

        public static void FormGetGetPositionAndAngles(CCFormHandle form, out CCCoordinate position, out CCAngles angles)
        {
            // Three separate Calls: read the form's transformation, then split it into position
            // and angles. A failure in any one is raised and thrown on its own, and the method
            // leaves by exception.
            var transform = Call(c => c.FormGetTransformation(form));
            position = Call(c => c.PositionFromTransformation(transform));
            angles = Call(c => c.AnglesFromTransformation(transform));
        }

        public static CCTransformation TransformationFromPositionAndAngles(CCCoordinate position, CCAngles angles) { return Call(c => c.TransformationFromPositionAndAngles(position, angles)); }

        public static uint ProjectGetSmokeBoxCount(CCProjectHandle project) { return Call(c => c.ProjectGetSmokeBoxCount(project)); }
        public static CCSmokeBoxHandle[] ProjectGetSmokeBoxes(CCProjectHandle project, uint count) { return Call(c => c.ProjectGetSmokeBoxes(project, count)); }
        public static CCSmokeBoxHandle SmokeBoxCreate(CCProjectHandle project) { return Call(c => c.SmokeBoxCreate(project)); }
        public static void ProjectAddSmokeBox(CCProjectHandle project, CCSmokeBoxHandle smokeBox) { Call(c => c.ProjectAddSmokeBox(project, smokeBox)); }
        public static bool SmokeBoxGetAutoSize(CCSmokeBoxHandle smokeBox) { return Call(c => c.SmokeBoxGetAutoSize(smokeBox)); }
        public static void SmokeBoxSetAutoSize(CCSmokeBoxHandle smokeBox, bool autoSize) { Call(c => c.SmokeBoxSetAutoSize(smokeBox, autoSize)); }
        public static void SmokeBoxSetParameters(CCSmokeBoxHandle smokeBox, float density, float variation) { Call(c => c.SmokeBoxSetParameters(smokeBox, density, variation)); }
        public static void SmokeBoxSetGlobalParameters(CCProjectHandle project, float speed) { Call(c => c.SmokeBoxSetGlobalParameters(project, speed)); }
        /// <summary>
        /// The component returns the speed as its result, which is handed out through the out
        /// parameter.
        /// </summary>
        public static void SmokeBoxGetGlobalParameters(CCProjectHandle project, out float speed) { speed = Call(c => c.SmokeBoxGetGlobalParameters(project)); }

        public static void SmokeBoxGetParameters(CCSmokeBoxHandle smokeBox, out float density, out float variation)
        {
            // The component returns both values together: Item1 is the density and Item2 the
            // variation.
            var parameters = Call(c => c.SmokeBoxGetParameters(smokeBox));
            density = parameters.Item1;
            variation = parameters.Item2;
        }

        /// <summary>
        /// The type id is both the argument and the id stamped on a CaptureComponentException, so a
        /// failed create reports which fixture type it was.
        /// </summary>
        public static CCFixtureHandle CreateFixtureByTypeIdentifier(CCProjectHandle project, Guid typeId) { return Call(c => c.CreateFixtureByTypeIdentifier(project, typeId), typeId); }
        public static uint ProjectGetFixtureCount(CCProjectHandle project) { return Call(c => c.ProjectGetFixtureCount(project)); }
        public static CCFixtureHandle[] ProjectGetFixtures(CCProjectHandle project, uint count) { return Call(c => c.ProjectGetFixtures(project, count)); }
        public static void ProjectAddFixture(CCProjectHandle project, CCFixtureHandle fixture) { Call(c => c.ProjectAddFixture(project, fixture)); }
        public static void ProjectRemoveAndDeleteFixture(CCProjectHandle project, CCFixtureHandle fixture) { Call(c => c.ProjectRemoveAndDeleteFixture(project, fixture)); }
        public static Guid FixtureGetIdentifier(CCFixtureHandle fixture) { return Call(c => c.FixtureGetIdentifier(fixture)); }
        public static Guid FixtureGetTypeIdentifier(CCFixtureHandle fixture) { return Call(c => c.FixtureGetTypeIdentifier(fixture)); }
        public static uint FixtureGetConsoleIdentifier(CCFixtureHandle fixture) { return Call(c => c.FixtureGetConsoleIdentifier(fixture)); }
        public static void FixtureSetConsoleIdentifier(CCFixtureHandle fixture, uint id) { Call(c => c.FixtureSetConsoleIdentifier(fixture, id)); }
        public static Guid FixtureGetControllerMode(CCFixtureHandle fixture, byte controller) { return Call(c => c.FixtureGetControllerMode(fixture, controller)); }
        public static void FixtureSetControllerMode(CCFixtureHandle fixture, byte controller, string mode) { Call(c => c.FixtureSetControllerMode(fixture, controller, mode)); }
        public static void FixtureSetControllerPatch(CCFixtureHandle fixture, byte controller, CCUniverseHandle universe, ushort channel) { Call(c => c.FixtureSetControllerPatch(fixture, controller, universe, channel)); }

        public static void FixtureGetControllerPatch(CCFixtureHandle fixture, byte controller, out CCUniverseHandle universe, out ushort channel)
        {
            // Item1 is the universe and Item2 the channel.
            var patch = Call(c => c.FixtureGetControllerPatch(fixture, controller));
            universe = patch.Item1;
            channel = patch.Item2;
        }

        public static void FixtureSetMotionOptions(CCFixtureHandle fixture, bool invertPan, bool invertTilt, bool invertPitch) { Call(c => c.FixtureSetMotionOptions(fixture, invertPan, invertTilt, invertPitch)); }

        public static void FixtureGetMotionOptions(CCFixtureHandle fixture, out bool invertPan, out bool invertTilt, out bool invertPitch)
        {
            // Unpacked in the order pan, tilt, pitch.
            var options = Call(c => c.FixtureGetMotionOptions(fixture));
            invertPan = options.Item1;
            invertTilt = options.Item2;
            invertPitch = options.Item3;
        }

        /// <summary>The transformation is applied after the fixture correction (see CaptureFixture).</summary>
        public static void FixtureSetTransformation(CCFixtureHandle fixture, CCFixtureTransformationSpace space, CCTransformation transform, CCTransformation correction)
        {
            // The component multiplies the correction into the transformation, in the order
            // (transform, correction), before the single set.
            var corrected = Call(c => c.MultiplyTransformations(transform, correction));
            Call(c => c.FixtureSetTransformation(fixture, space, corrected));
        }

        /// <summary>Reads the transformation, takes the correction off and splits it.</summary>
        public static void FixtureGetPositionAndAngles(CCFixtureHandle fixture, CCFixtureTransformationSpace space, CCTransformation correction, out CCCoordinate position, out CCAngles angles)
        {
            // Both component calls run inside one Call, so the read and the multiply fail or
            // succeed together. The operands go in the order (read transformation, correction),
            // the same order the setter uses.
            var transform = Call(c => c.MultiplyTransformations(c.FixtureGetTransformation(fixture, space), correction));
            position = Call(c => c.PositionFromTransformation(transform));
            angles = Call(c => c.AnglesFromTransformation(transform));
        }

        public static void FixtureSetSelected(CCFixtureHandle fixture, bool selected) { Call(c => c.FixtureSetSelected(fixture, selected)); }
        public static float FixtureGetZoom(CCFixtureHandle fixture) { return Call(c => c.FixtureGetZoom(fixture)); }
        /// <summary>
        /// typeId only stamps a failure; it is not passed to the component, which gets the fixture
        /// and angle alone.
        /// </summary>
        public static void FixtureSetZoom(CCFixtureHandle fixture, float angle, Guid typeId) { Call(c => c.FixtureSetZoom(fixture, angle), typeId); }

        /// <summary>The range of the first optics of the first light source.</summary>
        public static void FixtureGetZoomMinAndMax(CCFixtureHandle fixture, out float min, out float max)
        {
            // Item1 becomes min and Item2 becomes max.
            var range = Call(c => c.FixtureGetZoomMinAndMax(fixture, 0, 0));
            min = range.Item1;
            max = range.Item2;
        }

        public static float FixtureGetSharpness(CCFixtureHandle fixture) { return Call(c => c.FixtureGetSharpness(fixture)); }
        /// <summary>
        /// As with FixtureSetZoom, typeId only labels a failure and is not passed on.
        /// </summary>
        public static void FixtureSetSharpness(CCFixtureHandle fixture, float sharpness, Guid typeId) { Call(c => c.FixtureSetSharpness(fixture, sharpness), typeId); }
        public static bool FixtureGetThrowsLight(CCFixtureHandle fixture) { return Call(c => c.FixtureGetThrowsLight(fixture)); }
        public static void FixtureSetThrowsLight(CCFixtureHandle fixture, bool throwsLight) { Call(c => c.FixtureSetThrowsLight(fixture, throwsLight)); }
        public static byte[] FixtureGetCustomPropertyData(CCFixtureHandle fixture, Guid propertyId, uint size) { return Call(c => c.FixtureGetCustomPropertyData(fixture, propertyId, size)); }
        public static void FixtureSetCustomPropertyData(CCFixtureHandle fixture, Guid propertyId, uint size, byte[] data) { Call(c => c.FixtureSetCustomPropertyData(fixture, propertyId, size, data)); }

        /// <summary>
        /// Same count-then-array pattern as projects: the filter array getter takes only the count
        /// the caller passes.
        /// </summary>
        public static uint FixtureGetFilterCount(CCFixtureHandle fixture) { return Call(c => c.FixtureGetFilterCount(fixture)); }
        public static CCFilterHandle[] FixtureGetFilters(CCFixtureHandle fixture, uint count) { return Call(c => c.FixtureGetFilters(fixture, count)); }
        public static CCFilterHandle CreateFilter(CCProjectHandle project) { return Call(c => c.CreateFilter(project)); }
        public static void FixtureAddFilter(CCFixtureHandle fixture, CCFilterHandle filter) { Call(c => c.FixtureAddFilter(fixture, filter)); }
        public static void FixtureRemoveAndDeleteFilter(CCFixtureHandle fixture, CCFilterHandle filter) { Call(c => c.FixtureRemoveAndDeleteFilter(fixture, filter)); }
        public static CCColour FilterGetColour(CCFilterHandle filter) { return Call(c => c.FilterGetColour(filter)); }
        public static void FilterSetColour(CCFilterHandle filter, CCColour colour) { Call(c => c.FilterSetColour(filter, colour)); }
        public static void FilterSetFrost(CCFilterHandle filter, float horizontal, float vertical) { Call(c => c.FilterSetFrost(filter, horizontal, vertical)); }

        public static void FilterGetFrost(CCFilterHandle filter, out float horizontal, out float vertical)
        {
            var frost = Call(c => c.FilterGetFrost(filter));
            horizontal = frost.Item1;
            vertical = frost.Item2;
        }

        /// <summary>
        /// Opening a view goes through the same Call; the handle it returns is what the other View
        /// wrappers take.
        /// </summary>
        public static CCViewHandle ViewOpen(CCProjectHandle project, IntPtr hostWindowHandle) { return Call(c => c.ViewOpen(project, hostWindowHandle)); }
        public static void ViewClose(CCViewHandle view) { Call(c => c.ViewClose(view)); }
        public static IntPtr ViewGetWindowHandle(CCViewHandle view) { return Call(c => c.ViewGetWindowHandle(view)); }
        public static uint ViewGetFrameRate(CCViewHandle view) { return Call(c => c.ViewGetFrameRate(view)); }
        public static bool ViewGetLive(CCViewHandle view) { return Call(c => c.ViewGetLive(view)); }
        public static void ViewSetLive(CCViewHandle view, bool live) { Call(c => c.ViewSetLive(view, live)); }
        public static void ViewSetLiveParameters(CCViewHandle view, float hueClamp, float bloomAmount, bool automaticExposure, float exposureAdjustment, float fillLighting, float ambientLighting) { Call(c => c.ViewSetLiveParameters(view, hueClamp, bloomAmount, automaticExposure, exposureAdjustment, fillLighting, ambientLighting)); }
        public static void ViewSetShowDiagnostics(CCViewHandle view, bool showDiagnostics) { Call(c => c.ViewSetShowDiagnostics(view, showDiagnostics)); }
        public static void ViewSetCameraResizingMode(CCViewHandle view, CCViewCameraResizingMode mode) { Call(c => c.ViewSetCameraResizingMode(view, mode)); }
        public static void ViewSetCameraPositionAndFocus(CCViewHandle view, CCCoordinate position, CCCoordinate focus) { Call(c => c.ViewSetCameraPositionAndFocus(view, position, focus)); }
        public static void ViewPanorateCamera(CCViewHandle view, float dx, float dy) { Call(c => c.ViewPanorateCamera(view, dx, dy)); }
        public static void ViewZoomCameraToFocus(CCViewHandle view, float increment) { Call(c => c.ViewZoomCameraToFocus(view, increment)); }
        public static void ViewRotateCameraAroundFocus(CCViewHandle view, float dx, float dy) { Call(c => c.ViewRotateCameraAroundFocus(view, dx, dy)); }
        public static void ViewRotateFocusAroundCamera(CCViewHandle view, float dx, float dy) { Call(c => c.ViewRotateFocusAroundCamera(view, dx, dy)); }
        public static void SetSelectionColour(CCViewHandle view, CCColour colour) { Call(c => c.SetSelectionColour(view, colour)); }

        public static void ViewGetCameraPositionAndFocus(CCViewHandle view, out CCCoordinate position, out CCCoordinate focus)
        {
            // Item1 is the camera position and Item2 its focus point.
            var camera = Call(c => c.ViewGetCameraPositionAndFocus(view));
            position = camera.Item1;
            focus = camera.Item2;
        }
    }
}
