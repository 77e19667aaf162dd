/*
 * Keeps a fixture in an external Capture visualiser project in step with its menu property set
 * (PhysicalFixtureInformation), in both directions. Create builds a new Capture fixture from a
 * model mode and pushes the current property values out, while CreateFromHandle adopts a fixture
 * already in Capture and reads its values back in with System author credentials. Later user edits
 * arrive through Info_PropertyChanged and are sent to Capture, and System-authored changes are
 * skipped so that reading values back never echoes them out again. A static counter caps how many
 * fixtures these factories make until ResetFixtureCounter is called, and two shared
 * transformations, built once by CreateFixturesTransformations, are used by Move and
 * UpdateBackPosition.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles.Custom;
using System;
using System.Text;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    /// <summary>
    /// Each instance pairs one Capture fixture handle, plus one filter handle for dimmer fixtures,
    /// with its property set. Both handles start as Null, and most Capture calls are skipped while
    /// the fixture handle is Null.
    /// </summary>
    public class CaptureFixture: CaptureStageObject
    {

        #region Public Constants
        public const string ItemTypeId = "PhysicalFixture";

        #endregion

        #region Public static fields

        /// <summary>
        /// Lets CreateFixturesTransformations build the two shared transformations only once;
        /// nothing in this class sets it back to false.
        /// </summary>
        public static bool FixturesTransformationsCreated = false;
        /// <summary>
        /// Passed to Capture by Move when a new transformation is written; it is built from zero
        /// position and zero angles.
        /// </summary>
        protected static Capture.Component.CCTransformation DirectFixturesTransformation;
        /// <summary>
        /// Passed to Capture by UpdateBackPosition when position and angles are read; it is also
        /// built from zero position and zero angles.
        /// </summary>
        protected static Capture.Component.CCTransformation ReverseFixturesTransformation;

        #endregion

        #region Constants
        /// <summary>
        /// Limit on fixtures made through Create and CreateFromHandle together; since the counter
        /// is static, the limit covers every project in the process.
        /// </summary>
        private const int CaptureFixtureLimit = 1000;
        #endregion

        #region Private static fields
        /// <summary>
        /// Incremented before each fixture is built and only cleared by ResetFixtureCounter;
        /// Dispose does not decrement it.
        /// </summary>
        private static int fixtureCounter = 0;
        #endregion

        #region Implementation of CaptureFixture
        public override string TypeId { get { return ItemTypeId; } }

        private Capture.Component.CCFixtureHandle cCHandle = Capture.Component.CCFixtureHandle.Null;
        private Capture.Component.CCFilterHandle filterCCHandle = Capture.Component.CCFilterHandle.Null;
        private Weltezo.Acw.DmxAssignment dmxAddress = Weltezo.Acw.DmxAssignment.Parked;
        private Guid personalityReference = Guid.Empty;
        private Guid mode = Guid.Empty;
        /// <summary>
        /// Null means not decided yet, so the first assignment through IsDimmer, even false, counts
        /// as a change and runs the visibility and filter logic.
        /// </summary>
        private bool? isDimmer = null;
        #endregion

        #region Construction
        /// <summary>
        /// Info is replaced with a PhysicalFixtureInformation so that the Info property's cast
        /// succeeds; the handles stay Null, so setters used during setup do not reach Capture until
        /// a handle is assigned.
        /// </summary>
        public CaptureFixture(CaptureProject project): base(project) 
        {
            this.Info = new PhysicalFixtureInformation();
        }
        #endregion

        public static void ResetFixtureCounter()
        {
           fixtureCounter = 0;
        }

        /// <summary>
        /// Returns null once the counter reaches the limit; for example, the 1001st call since the
        /// last reset gets null. Mode and DmxAddress are not set here and keep Guid.Empty and
        /// Parked.
        /// </summary>
        public static CaptureFixture Create(CaptureProject project, int titanId, AcwFixtureModelModeInformation modelModeInfo)
        {
            if (fixtureCounter >= CaptureFixtureLimit)
                return null;
            else
                fixtureCounter++;
            CaptureFixture fixture = new CaptureFixture(project);
            // The handle is assigned first so that the setters and Set calls below reach Capture
            // instead of skipping it.
            fixture.CCHandle = CaptureDomain.CreateFixtureByTypeIdentifier(project.CCHandle, modelModeInfo.AtlaBase.TypeId);
            fixture.TitanFixtureId = titanId;
            fixture.PersonalityReference = modelModeInfo.AtlaBase.TypeId;
            // Because CCHandle is already set, a dimmer model makes the IsDimmer setter create a
            // filter and attach it to the fixture here.
            fixture.SetFixtureCharacteristics(modelModeInfo);
            // The zoom limits are read only for dimmers, so this must follow
            // SetFixtureCharacteristics; it then comes before SetValuesInCapture pushes the values
            // out.
            fixture.UpdatePropertySettingsFromCapture();
            fixture.SetValuesInCapture();
            // The fixture is added to the Capture project as well as to the local fixture and
            // stage object lists.
            CaptureDomain.ProjectAddFixture(project.CCHandle, fixture.CCHandle);
            project.AddFixture(fixture);
            project.AddStageObject(fixture);
            return fixture;
        }

        /// <summary>
        /// Adopts a fixture that already exists in a Capture project. The counter limit applies as
        /// in Create, and ProjectAddFixture is not called because Capture already holds the
        /// fixture.
        /// </summary>
        public static CaptureFixture CreateFromHandle(CaptureProject project, Version version, Capture.Component.CCFixtureHandle handle)
        {
            if (fixtureCounter >= CaptureFixtureLimit)
                return null;
            else
                fixtureCounter++;
            CaptureFixture fixture = new CaptureFixture(project);
            // The console identifier comes back as uint and is cast to int.
            fixture.TitanFixtureId = (int)CaptureDomain.FixtureGetConsoleIdentifier(handle);
            fixture.PersonalityReference = CaptureDomain.FixtureGetTypeIdentifier(handle);
            // Controller index 0 is used here and in every patch and mode call of this class.
            fixture.Mode = CaptureDomain.FixtureGetControllerMode(handle, 0);
            Capture.Component.CCUniverseHandle dmxUniverseHandle;
            ushort dmxAddress;
            CaptureDomain.FixtureGetControllerPatch(handle, 0, out dmxUniverseHandle, out dmxAddress);
            int universe = -1;
            // The return value is ignored; universe is an out argument, so its final value comes
            // from TryGetUniverseFromHande and not from the -1 set above.
            project.TryGetUniverseFromHande(dmxUniverseHandle, out universe);
            fixture.DmxAddress = new Weltezo.Acw.DmxAssignment(universe, (int)dmxAddress);
            // Before major version 22, the Capture fixture identifier is kept in
            // CaptureReferenceProperty and Id is set to 0. From 22 on, the Id is read from the
            // four bytes that SetPhysicalIdInCapture writes with BitConverter, so an Id of 5
            // written there reads back as 5.
            if (version.Major < 22)
            {
                Guid customPropertyData = CaptureDomain.FixtureGetIdentifier(handle);
                fixture.Info.CaptureReferenceProperty.SetValue(customPropertyData, MenuPropertyAuthorCredentials.System);
                fixture.Info.IdProperty.SetValue(0, MenuPropertyAuthorCredentials.System);
            }
            else
            {
                int physicalId = BitConverter.ToInt32(CaptureDomain.FixtureGetCustomPropertyData(handle, PhysicalIdCapturePropertyId, PhysicalIdCapturePropertyIdSize), 0);
                fixture.Info.IdProperty.SetValue(physicalId, MenuPropertyAuthorCredentials.System);
            }
            // Any filter marks the fixture as a dimmer, and only the first one is adopted. With no
            // filters, isDimmer stays null, IsDimmer reads false, and the setter never runs, so
            // the colour, zoom, focus and frost properties keep their default visibility.
            uint filterCount = CaptureDomain.FixtureGetFilterCount(handle);
            if (filterCount > 0)
            {
                Capture.Component.CCFilterHandle filterHandle = CaptureDomain.FixtureGetFilters(handle, filterCount)[0];
                fixture.FilterCCHandle = filterHandle;
                fixture.IsDimmer = true;
            }
            // The handle is assigned only after the setters above, so ApplyTitanId, ApplyMode and
            // ApplyDmxAddress find a Null handle and do not write the values just read back into
            // Capture. IsDimmer also does not create a second filter.
            fixture.CCHandle = handle;
            // The zoom limits are taken from Capture before the zoom value itself is read back
            // below.
            fixture.UpdatePropertySettingsFromCapture();
            fixture.UpdateBackPosition();
            fixture.UpdateBackThrowsLight();
            fixture.UpdateBackMotionOptions();
            // Colour, frost, zoom and focus are read back only for dimmers, matching the filter
            // that the block above adopted.
            if (fixture.IsDimmer)
            {
                fixture.UpdateBackColour();
                fixture.UpdateBackFrost();
                fixture.UpdateBackZoom();
                fixture.UpdateBackFocus();
            }
            project.AddFixture(fixture);
            project.AddStageObject(fixture);
            return fixture;
        }

        /// <summary>
        /// Safe to call repeatedly: the flag makes later calls do nothing.
        /// </summary>
        public static void CreateFixturesTransformations()
        {
            if (!FixturesTransformationsCreated)
            {
                Capture.Component.CCCoordinate position = new Capture.Component.CCCoordinate() { x = 0, y = 0, z = 0 };
                Capture.Component.CCAngles angle = new Capture.Component.CCAngles() { x = 0, y = 0, z = 0 };
                DirectFixturesTransformation = CaptureDomain.TransformationFromPositionAndAngles(position, angle);
                ReverseFixturesTransformation = CaptureDomain.TransformationFromPositionAndAngles(position, angle);
                FixturesTransformationsCreated = true;
            }
        }

        #region Protected fields and properties

        protected Capture.Component.CCFixtureHandle CCHandle
        {
            get { return this.cCHandle; }
            set { this.cCHandle = value; }
        }

        protected Capture.Component.CCFilterHandle FilterCCHandle
        {
            get { return this.filterCCHandle; }
            set { this.filterCCHandle = value; }
        }
        #endregion

        #region Public Properties       
        /// <summary>
        /// Returns null if base.Info holds a different information type.
        /// </summary>
        public PhysicalFixtureInformation Info
        {
            get { return base.Info as PhysicalFixtureInformation; }
            set { base.Info = value; }
        }       
        #endregion

        #region Event Handling
        /// <summary>
        /// The base handler runs first. Changes made with System credentials, which the UpdateBack
        /// methods use, are ignored, so reading from Capture does not trigger writes. Any one
        /// colour channel resends the whole colour, and property ids not listed here do nothing in
        /// this method.
        /// </summary>
        public override void Info_PropertyChanged(Object sender, ActionParameterChangedEventArgs args)
        {
            base.Info_PropertyChanged(sender, args);
            if (args.Author != MenuPropertyAuthorCredentials.System)
            {
                switch (args.PropertyId)
                {
                    case "Red":
                    case "Green":
                    case "Blue":
                        this.SetColourInCapture();
                        break;
                    case "Focus":
                        this.SetFocusInCapture();
                        break;
                    case "Zoom":
                        this.SetZoomInCapture();
                        break;
                    case "HorizontalFrost":
                    case "VerticalFrost":
                        this.SetFrostInCapture();
                        break;
                    case "ThrowsLight":
                        this.SetThrowsLightInCapture();
                        break;
                    case "InvertPan":
                    case "InvertTilt":
                        this.SetMotionOptionsInCapture();
                        break;

                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Stored in Info.LinkedTitanId, and sent to Capture only when the value actually changes.
        /// </summary>
        public int TitanFixtureId
        {
            get { return this.Info.LinkedTitanId; }
            set
            {
                if (this.Info.LinkedTitanId != value)
                {
                    this.Info.LinkedTitanId = value;
                    this.ApplyTitanId();
                }
            }
        }

        /// <summary>
        /// Sent to Capture through ApplyDmxAddress only when the new assignment compares unequal to
        /// the stored one.
        /// </summary>
        public Weltezo.Acw.DmxAssignment DmxAddress
        {
            get { return this.dmxAddress; }
            set
            {
                if (this.dmxAddress != value)
                {
                    this.dmxAddress = value;
                    this.ApplyDmxAddress();
                }
            }
        }

        /// <summary>
        /// The private setter writes nothing to Capture. The value is used as a guard and an
        /// argument for the zoom and focus calls, so while it is Guid.Empty those calls are
        /// skipped.
        /// </summary>
        public Guid PersonalityReference
        {
            get { return this.personalityReference; }
            private set
            {
                this.personalityReference = value;
            }
        }

        /// <summary>
        /// Sent to Capture as its Guid string through ApplyMode, only when changed.
        /// </summary>
        public Guid Mode
        {
            get { return this.mode; }
            set
            {
                if (this.mode != value)
                {
                    this.mode = value;
                    this.ApplyMode();
                }
            }
        }

        /// <summary>
        /// Reads false while unset. Setting it shows or hides the seven colour, zoom, focus and
        /// frost properties and, when a fixture handle exists, creates or deletes the Capture
        /// filter.
        /// </summary>
        private bool IsDimmer
        {
            get { return this.isDimmer.HasValue && this.isDimmer.Value; }

            set
            {
                if (this.isDimmer != value)
                {
                    this.isDimmer = value;
                    this.Info.RedProperty.Visible = value ? VisibilityMode.Local : VisibilityMode.Hidden;
                    this.Info.GreenProperty.Visible = value ? VisibilityMode.Local : VisibilityMode.Hidden;
                    this.Info.BlueProperty.Visible = value ? VisibilityMode.Local : VisibilityMode.Hidden;
                    this.Info.ZoomProperty.Visible = value ? VisibilityMode.Local : VisibilityMode.Hidden;
                    this.Info.FocusProperty.Visible = value ? VisibilityMode.Local : VisibilityMode.Hidden;
                    this.Info.HorizontalFrostProperty.Visible = value ? VisibilityMode.Local : VisibilityMode.Hidden;
                    this.Info.VerticalFrostProperty.Visible = value ? VisibilityMode.Local : VisibilityMode.Hidden;
                    if (value)
                    {
                        // A filter is created only if none is held yet, so a filter already
                        // adopted by CreateFromHandle is not duplicated.
                        if (this.FilterCCHandle == Capture.Component.CCFilterHandle.Null && this.CCHandle != Capture.Component.CCFixtureHandle.Null)
                        {
                            this.FilterCCHandle = CaptureDomain.CreateFilter(this.project.CCHandle);
                            CaptureDomain.FixtureAddFilter(this.CCHandle, this.FilterCCHandle);
                        }
                    }
                    else
                    {
                        // After the filter is deleted, its handle is cleared, so the
                        // filter-guarded Set and UpdateBack methods then do nothing.
                        if (this.FilterCCHandle != Capture.Component.CCFilterHandle.Null && this.CCHandle != Capture.Component.CCFixtureHandle.Null)
                        {
                            CaptureDomain.FixtureRemoveAndDeleteFilter(this.CCHandle, this.FilterCCHandle);
                            this.FilterCCHandle = Capture.Component.CCFilterHandle.Null;
                        }
                    }
                }
            }
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Setting IsDimmer here can create or remove the filter. The pan and tilt invert options
        /// are shown only when the model has those axes.
        /// </summary>
        public void SetFixtureCharacteristics(AcwFixtureModelModeInformation modelModeInfo)
        {
            this.IsDimmer = modelModeInfo.IsDimmer;
            this.Info.InvertPanProperty.Visible = modelModeInfo.HasPan ? VisibilityMode.Local : VisibilityMode.Hidden;
            this.Info.InvertTiltProperty.Visible = modelModeInfo.HasTilt ? VisibilityMode.Local : VisibilityMode.Hidden;
        }

        /// <summary>
        /// Lays fixtures out in rows of 50, 0.5 apart, starting at (-12, 8, 0); position combines
        /// page and index. For example, page 1 and index 23 give 123, so z = (123 / 50) * 0.5 = 1.0
        /// with integer division, and x = -12 + 23 * 0.5 = -0.5. A position of 0, or of 900 and
        /// above, keeps the start point.
        /// </summary>
        public void SetPositionByHandleLocation(FixtureHandle handle)
        {
            int position = handle.Index + (handle.Page * 100);
            double posX, posY, posZ;
            posX = -12.0; posY = 8; posZ = 0.0;
            if (position > 0 && position < 900)
            {
                posZ += (position / 50) * 0.5f;
                posX += (position % 50) * 0.5f;
            }
            this.Info.PositionXProperty.SetValue(posX, MenuPropertyAuthorCredentials.System);
            this.Info.PositionYProperty.SetValue(posY, MenuPropertyAuthorCredentials.System);
            this.Info.PositionZProperty.SetValue(posZ, MenuPropertyAuthorCredentials.System);
        }

        /// <summary>
        /// The transformation is applied in the PanHome space, paired with the shared direct
        /// transformation, and nothing happens without a handle.
        /// </summary>
        public override void Move(Capture.Component.CCTransformation transform)
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                CaptureDomain.FixtureSetTransformation(this.CCHandle, Capture.Component.CCFixtureTransformationSpace.PanHome, transform, DirectFixturesTransformation);
            }
        }

        /// <summary>
        /// Reads position and angles in the PanHome space through the shared reverse
        /// transformation. The angles come back in radians and are stored in degrees.
        /// </summary>
        private void UpdateBackPosition()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                Capture.Component.CCCoordinate position;
                Capture.Component.CCAngles angle;
                CaptureDomain.FixtureGetPositionAndAngles(this.CCHandle, Capture.Component.CCFixtureTransformationSpace.PanHome, ReverseFixturesTransformation, out position, out angle);
                this.Info.PositionXProperty.SetValue(position.x, MenuPropertyAuthorCredentials.System);
                this.Info.PositionYProperty.SetValue(position.y, MenuPropertyAuthorCredentials.System);
                this.Info.PositionZProperty.SetValue(position.z, MenuPropertyAuthorCredentials.System);
                this.Info.OrientationXProperty.SetValue(angle.x.RadiansToDegrees(), MenuPropertyAuthorCredentials.System);
                this.Info.OrientationYProperty.SetValue(angle.y.RadiansToDegrees(), MenuPropertyAuthorCredentials.System);
                this.Info.OrientationZProperty.SetValue(angle.z.RadiansToDegrees(), MenuPropertyAuthorCredentials.System);
            }
        }

        /// <summary>
        /// Writes the Id as BitConverter's four bytes, the format that CreateFromHandle reads back
        /// for files from version 22 on.
        /// </summary>
        protected override void SetPhysicalIdInCapture()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                byte[] data = BitConverter.GetBytes(this.Id);
                CaptureDomain.FixtureSetCustomPropertyData(this.CCHandle, PhysicalIdCapturePropertyId, PhysicalIdCapturePropertyIdSize, data);
            }
        }
        
        /// <summary>
        /// Pushes every current value to Capture. The colour, frost, zoom and focus values go only
        /// for dimmers, while throw-light and motion options always go.
        /// </summary>
        public void SetValuesInCapture()
        {
            if (this.IsDimmer)
            {
                this.SetColourInCapture();
                this.SetFrostInCapture();
                this.SetZoomInCapture();
                this.SetFocusInCapture();
            }
            this.SetThrowsLightInCapture();
            this.SetMotionOptionsInCapture();
        }

        /// <summary>
        /// The min and max are first set from the property, but FixtureGetZoomMinAndMax assigns
        /// both out arguments, so the stored limits always come from Capture.
        /// </summary>
        private void UpdatePropertySettingsFromCapture()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                if (this.IsDimmer)
                {
                    float minValue = (float)this.Info.ZoomProperty.MinValue;
                    float maxValue = (float)this.Info.ZoomProperty.MaxValue;
                    // Non-dimmers keep their property's own zoom limits, because this read happens
                    // only for dimmers.
                    CaptureDomain.FixtureGetZoomMinAndMax(this.CCHandle, out minValue, out maxValue);
                    this.Info.ZoomProperty.MinValue = minValue;
                    this.Info.ZoomProperty.MaxValue = maxValue;
                }
            }
        }

        /// <summary>
        /// Copies this fixture's zoom limits into another information object, only for dimmers.
        /// </summary>
        public void TransferPropertySettings(PhysicalFixtureInformation fixtureInfo)
        {
            if (this.IsDimmer)
            {
                fixtureInfo.ZoomProperty.MinValue = this.Info.ZoomProperty.MinValue;
                fixtureInfo.ZoomProperty.MaxValue = this.Info.ZoomProperty.MaxValue;
            }
        }

        /// <summary>
        /// Helper method for when the Titan console id changes.
        /// </summary>
        private void ApplyTitanId()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                CaptureDomain.FixtureSetConsoleIdentifier(this.CCHandle, (uint)this.TitanFixtureId);
            }
        }       
        
        /// <summary>
        /// Helper method for when the dmx address changes.
        /// </summary>
        private void ApplyDmxAddress()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                // A parked assignment is sent as a Null universe handle with address 0; otherwise
                // the universe number is looked up in the project.
                Capture.Component.CCUniverseHandle universeHandle = this.DmxAddress.IsParked() ? Capture.Component.CCUniverseHandle.Null : this.project.GetUniverse(this.DmxAddress.Universe);
                ushort address = (ushort)(this.DmxAddress.IsParked() ? 0 : this.DmxAddress.Address);
                CaptureDomain.FixtureSetControllerPatch(this.CCHandle, 0, universeHandle, address);
            }
        }

        /// <summary>
        /// Helper method for when the mode changes.
        /// </summary>
        private void ApplyMode()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                CaptureDomain.FixtureSetControllerMode(this.CCHandle, 0, this.Mode.ToString());
            }
        }

        /// <summary>
        /// Mirrors the Selected state to Capture only while a fixture handle exists.
        /// </summary>
        protected override void Select()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                CaptureDomain.FixtureSetSelected(this.CCHandle, this.Selected);
            }
        }

        private void SetColourInCapture()
        {
            if (this.FilterCCHandle != Capture.Component.CCFilterHandle.Null)
            {
                // The 0 to 1 channel values are scaled to 0 to 255. Convert.ToByte rounds to the
                // nearest value with ties to even, so 0.5 gives 127.5 and then 128; a result
                // outside 0 to 255 throws OverflowException.
                Capture.Component.CCColour colour = new Capture.Component.CCColour() { r = Convert.ToByte(255 * Convert.ToSingle(this.Info.Red)), g = Convert.ToByte(255 * Convert.ToSingle(this.Info.Green)), b = Convert.ToByte(255 * Convert.ToSingle(this.Info.Blue)) };
                CaptureDomain.FilterSetColour(this.FilterCCHandle, colour);
            }
        }

        private void UpdateBackColour()
        {
            if (this.FilterCCHandle != Capture.Component.CCFilterHandle.Null)
            {
                Capture.Component.CCColour colour = CaptureDomain.FilterGetColour(this.FilterCCHandle);
                // This is the inverse of SetColourInCapture, so a channel of 128 reads back as
                // about 0.502.
                this.Info.RedProperty.SetValue(colour.r / 255.0, MenuPropertyAuthorCredentials.System);
                this.Info.GreenProperty.SetValue(colour.g / 255.0, MenuPropertyAuthorCredentials.System);
                this.Info.BlueProperty.SetValue(colour.b / 255.0, MenuPropertyAuthorCredentials.System);
            }
        }

        private void SetFrostInCapture()
        {
            if (this.FilterCCHandle != Capture.Component.CCFilterHandle.Null)
            {
                float horizontal = Convert.ToSingle(this.Info.HorizontalFrost);
                float vertical = Convert.ToSingle(this.Info.VerticalFrost);
                CaptureDomain.FilterSetFrost(this.FilterCCHandle, horizontal, vertical);
            }
        }

        private void UpdateBackFrost()
        {
            if (this.FilterCCHandle != Capture.Component.CCFilterHandle.Null)
            {
                float horizontal, vertical;
                CaptureDomain.FilterGetFrost(this.FilterCCHandle, out horizontal, out vertical);
                this.Info.HorizontalFrostProperty.SetValue(horizontal, MenuPropertyAuthorCredentials.System);
                this.Info.VerticalFrostProperty.SetValue(vertical, MenuPropertyAuthorCredentials.System);
            }
        }

        private void SetZoomInCapture()
        {
            // All three checks must pass, so fixtures without a filter, and fixtures with an empty
            // personality reference, send no zoom.
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null && this.PersonalityReference != Guid.Empty && this.FilterCCHandle != Capture.Component.CCFilterHandle.Null)
            {
                float angle = Convert.ToSingle(this.Info.Zoom);
                CaptureDomain.FixtureSetZoom(this.CCHandle, angle, this.PersonalityReference);
            }
        }

        private void UpdateBackZoom()
        {
            // Only the fixture handle is checked here, but CreateFromHandle calls this only for
            // dimmers.
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                float zoom = CaptureDomain.FixtureGetZoom(this.CCHandle);
                this.Info.ZoomProperty.SetValue(zoom, MenuPropertyAuthorCredentials.System);
            }
        }

        private void SetFocusInCapture()
        {
            // Same guards as zoom: a fixture handle, a personality reference and a filter are all
            // needed.
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null && this.PersonalityReference != Guid.Empty && this.FilterCCHandle != Capture.Component.CCFilterHandle.Null)
            {
                float sharpness = Convert.ToSingle(this.Info.Focus);
                CaptureDomain.FixtureSetSharpness(this.CCHandle, sharpness, this.PersonalityReference);
            }
        }

        /// <summary>
        /// As with zoom, only the fixture handle is checked; CreateFromHandle calls this for
        /// dimmers only.
        /// </summary>
        private void UpdateBackFocus()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                float focus = CaptureDomain.FixtureGetSharpness(this.CCHandle);
                this.Info.FocusProperty.SetValue(focus, MenuPropertyAuthorCredentials.System);
            }
        }

        private void SetThrowsLightInCapture()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                // ThrowsLight is always sent, whether or not the fixture is a dimmer.
                CaptureDomain.FixtureSetThrowsLight(this.CCHandle, this.Info.ThrowsLight);
            }
        }

        private void UpdateBackThrowsLight()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                bool throwsLight = CaptureDomain.FixtureGetThrowsLight(this.CCHandle);
                this.Info.ThrowsLightProperty.SetValue(throwsLight, MenuPropertyAuthorCredentials.System);
            }
        }

        private void SetMotionOptionsInCapture()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                // Horizontal flip is always sent as false.
                CaptureDomain.FixtureSetMotionOptions(this.CCHandle, this.Info.InvertPan, this.Info.InvertTilt, false);
            }
        }

        private void UpdateBackMotionOptions()
        {
            if (this.CCHandle != Capture.Component.CCFixtureHandle.Null)
            {
                bool invertPan, invertTilt, horizontalFlip;
                // Horizontal flip is read back but not stored, because the property set has no
                // field for it.
                CaptureDomain.FixtureGetMotionOptions(this.CCHandle, out invertPan, out invertTilt, out horizontalFlip);
                this.Info.InvertPanProperty.SetValue(invertPan, MenuPropertyAuthorCredentials.System);
                this.Info.InvertTiltProperty.SetValue(invertTilt, MenuPropertyAuthorCredentials.System);
            }
        }

        /// <summary>
        /// The base is disposed first. If the fixture handle is already Null, for example on a
        /// second call or for a fixture that never got a handle, this throws
        /// ObjectDisposedException.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this.CCHandle == Capture.Component.CCFixtureHandle.Null) { throw new ObjectDisposedException("Capture Fixture"); }
            // The filter is removed before the fixture is deleted from the Capture project, and
            // both handles end up Null.
            if (this.FilterCCHandle != Capture.Component.CCFilterHandle.Null)
            {
                CaptureDomain.FixtureRemoveAndDeleteFilter(this.CCHandle, this.FilterCCHandle);
                this.FilterCCHandle = Capture.Component.CCFilterHandle.Null;
            }
            CaptureDomain.ProjectRemoveAndDeleteFixture(this.project.CCHandle, this.CCHandle);
            this.CCHandle = Capture.Component.CCFixtureHandle.Null;
        }
        #endregion

    }
}
