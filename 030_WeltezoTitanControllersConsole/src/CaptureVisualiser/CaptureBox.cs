/*
 * Mirrors one box shape in the Capture scene. A CaptureBox pairs a Capture form handle and a
 * material handle with a PhysicalBoxInformation whose properties hold size, colour, opacity,
 * position and orientation. The two Create overloads build a new form and material, push the info
 * values into Capture, add both to the project and register the box as a stage object.
 * CreateFromHandle goes the other way, reading an existing form's values into the info. After
 * that, Info_PropertyChanged forwards non-system edits back through the private Set...InCapture
 * helpers, each of which does nothing while its handle is Null; Dispose deletes the material, then
 * the form, and resets both handles.
 */
using System;
using System.Text;

using Weltezo.General.Utilities;

using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using static Capture.Component;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    /// <summary>
    /// This class holds the partner information for an physical Capture Form instance an ICaptureFormWrapper
    /// </summary>
    public class CaptureBox : CaptureStageObject
    {
        /// <summary>
        /// TypeId returns this same string, and so does CaptureBoxObjectHandle.StageObjectTypeId,
        /// which ties those handles to this kind of stage object.
        /// </summary>
        public const string ItemTypeId = "PhysicalBox";
        public override string TypeId { get { return ItemTypeId; } }

        /// <summary>
        /// Capture Form Handle
        /// </summary>
        private CCFormHandle cCHandle = CCFormHandle.Null;

        /// <summary>
        /// Capture Material Handle
        /// </summary>
        private CCMaterialHandle materialCCHandle = CCMaterialHandle.Null;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CaptureBox(CaptureProject project)
            : base(project)
        {
            // Info is set here so the Create methods can write into it straight after
            // construction. The Info property casts base.Info with 'as', so it would read null if
            // another info type were assigned.
            Info = new PhysicalBoxInformation();
        }

        /// <summary>
        /// Create a new Capture form
        /// </summary>
        /// <param name="project">Capture Project</param>
        /// <param name="initialiseValues">Initial values</param>
        /// <returns>CaptureBox</returns>
        public static CaptureBox Create(CaptureProject project, PhysicalBoxInformation initialiseValues)
        {
            CaptureBox captureForm = new CaptureBox(project);
            // The handle must be assigned before Initialise, because Initialise skips its work
            // while CCHandle is Null.
            CCFormHandle formHandle = CaptureDomain.BoxFormCreate(project.CCHandle);
            captureForm.CCHandle = formHandle;
            captureForm.Initialise();

            // These plain values are copied directly. The size, colour and placement values below
            // go through properties with System as author, which Info_PropertyChanged ignores, so
            // explicit Set...InCapture calls push them instead.
            captureForm.Info.Id = initialiseValues.Id;
            captureForm.Info.Legend = initialiseValues.Legend;
            captureForm.Info.IconId = initialiseValues.IconId;
            captureForm.Info.Halo = initialiseValues.Halo;
            captureForm.Info.UserNumber = initialiseValues.UserNumber;

            CCMaterialHandle materialHandle = CaptureDomain.MaterialCreate(project.CCHandle);
            // MaterialCCHandle is set before the colour and opacity pushes, because both helpers
            // do nothing while it is Null.
            captureForm.MaterialCCHandle = materialHandle;
            captureForm.Info.RedProperty.SetValue(initialiseValues.Red, MenuPropertyAuthorCredentials.System);
            captureForm.Info.GreenProperty.SetValue(initialiseValues.Green, MenuPropertyAuthorCredentials.System);
            captureForm.Info.BlueProperty.SetValue(initialiseValues.Blue, MenuPropertyAuthorCredentials.System);
            captureForm.Info.OpacityProperty.SetValue(initialiseValues.Opacity, MenuPropertyAuthorCredentials.System);            
            captureForm.SetColourInCapture();
            captureForm.SetOpacityInCapture();
            CaptureDomain.ProjectAddMaterial(project.CCHandle, materialHandle);
            CaptureDomain.FormSetMaterial(captureForm.CCHandle, materialHandle);

            // The material is attached before the dimensions are set; the form is added to the
            // project only once material, size and placement are in place.
            captureForm.Info.WidthProperty.SetValue(initialiseValues.Width, MenuPropertyAuthorCredentials.System);
            captureForm.Info.HeightProperty.SetValue(initialiseValues.Height, MenuPropertyAuthorCredentials.System);
            captureForm.Info.DepthProperty.SetValue(initialiseValues.Depth, MenuPropertyAuthorCredentials.System);
            captureForm.SetDimensionsInCapture();

            captureForm.Info.PositionXProperty.SetValue(initialiseValues.PositionX, MenuPropertyAuthorCredentials.System);
            captureForm.Info.PositionYProperty.SetValue(initialiseValues.PositionY, MenuPropertyAuthorCredentials.System);
            captureForm.Info.PositionZProperty.SetValue(initialiseValues.PositionZ, MenuPropertyAuthorCredentials.System);
            // The initial orientation is taken in radians and stored in degrees, as
            // CreateFromHandle also does, e.g. an OrientationX of π/2 is stored as 90.
            captureForm.Info.OrientationXProperty.SetValue(NumericExtensions.RadiansToDegrees(initialiseValues.OrientationX), MenuPropertyAuthorCredentials.System);
            captureForm.Info.OrientationYProperty.SetValue(NumericExtensions.RadiansToDegrees(initialiseValues.OrientationY), MenuPropertyAuthorCredentials.System);
            captureForm.Info.OrientationZProperty.SetValue(NumericExtensions.RadiansToDegrees(initialiseValues.OrientationZ), MenuPropertyAuthorCredentials.System);

            CaptureDomain.ProjectAddForm(project.CCHandle, formHandle);

            project.AddStageObject(captureForm);

            // This runs only after the form is in the Capture project and the box is registered
            // with the project's stage objects.
            captureForm.RaiseMoveInCapture();

            return captureForm;
        }

        /// <summary>
        /// Sets hidden properties
        /// </summary>
        private void Initialise()
        {
            // In CreateFromHandle this runs before the handle is assigned, so there the form keeps
            // whatever hidden and shadow settings it already had.
            if (CCHandle != CCFormHandle.Null)
            {
                CaptureDomain.FormSetHidden(CCHandle, false);
                CaptureDomain.FormSetCastsShadows(CCHandle, true);
            }
        }


        /// <summary>
        /// Create a new Capture form
        /// </summary>
        /// <param name="project">Capture Project</param>
        /// <param name="legend">Legend</param>
        /// <returns>CaptureBox</returns>
        public static CaptureBox Create(CaptureProject project, string legend)
        {
            // With only a legend, every other value is the PhysicalBoxInformation default, and the
            // Set...InCapture calls below push those defaults into Capture.
            CaptureBox captureForm = new CaptureBox(project);
            captureForm.Info.Legend = legend;
            CCFormHandle model0Handle = CaptureDomain.BoxFormCreate(project.CCHandle);
            captureForm.CCHandle = model0Handle;
            captureForm.Initialise();

            CCMaterialHandle materialHandle = CaptureDomain.MaterialCreate(project.CCHandle);
            captureForm.MaterialCCHandle = materialHandle;
            captureForm.SetColourInCapture();
            captureForm.SetOpacityInCapture();
            CaptureDomain.ProjectAddMaterial(project.CCHandle, materialHandle);
            CaptureDomain.FormSetMaterial(captureForm.CCHandle, materialHandle);

            captureForm.SetDimensionsInCapture();

            // For now we need to offset the Y position, to account for the grid which is 0
            captureForm.Info.PositionYProperty.SetValue(captureForm.Info.PositionY + 0.3f, MenuPropertyAuthorCredentials.System);

            CaptureDomain.ProjectAddForm(project.CCHandle, model0Handle);

            project.AddStageObject(captureForm);

            captureForm.RaiseMoveInCapture();

            return captureForm;
        }

        /// <summary>
        /// Create a CaptureBox object from an existing capture handle
        /// </summary>
        /// <param name="project">Capture Project</param>
        /// <param name="handle">Capture form handle, i.e. the model to attach to the new partner object</param>
        /// <returns></returns>
        public static CaptureBox CreateFromHandle(CaptureProject project, Version version, CCFormHandle handle)
        {
            // Builds the box from a form already in Capture: values are read from the form into
            // Info, and the handle is stored only after all reads are done.
            CaptureBox captureForm = new CaptureBox(project);
            captureForm.Initialise();

            // Projects with a major version below 22 keep the form's Guid as the reference and set
            // Id to 0. Newer ones read the Id from the form's custom property data, written there
            // by SetPhysicalIdInCapture.
            if (version.Major < 22)
            {
                Guid guid = CaptureDomain.FormGetIdentifier(handle);
                captureForm.Info.CaptureReferenceProperty.SetValue(guid, MenuPropertyAuthorCredentials.System);
                captureForm.Info.IdProperty.SetValue(0, MenuPropertyAuthorCredentials.System);
            }
            else
            {
                // BitConverter.ToInt32 reads four bytes from offset 0 and throws ArgumentException
                // if fewer than four come back; an Id of 7 stored by SetPhysicalIdInCapture reads
                // back as 7.
                int physicalId = BitConverter.ToInt32(CaptureDomain.FormGetCustomPropertyData(handle, PhysicalIdCapturePropertyId, PhysicalIdCapturePropertyIdSize), 0);
                // A stored Id of 0 leaves IdProperty at its default.
                if (physicalId != 0) { captureForm.Info.IdProperty.SetValue(physicalId, MenuPropertyAuthorCredentials.System); }
            }

            CCBoxFormDimensions dimensions;
            dimensions = CaptureDomain.BoxFormGetDimensions(handle);
            captureForm.Info.WidthProperty.SetValue(dimensions.width, MenuPropertyAuthorCredentials.System);
            captureForm.Info.HeightProperty.SetValue(dimensions.height, MenuPropertyAuthorCredentials.System);
            captureForm.Info.DepthProperty.SetValue(dimensions.depth, MenuPropertyAuthorCredentials.System);

            CCCoordinate coordinate;
            CCAngles angles;
            CaptureDomain.FormGetGetPositionAndAngles(handle, out coordinate, out angles);
            captureForm.Info.PositionXProperty.SetValue(coordinate.x, MenuPropertyAuthorCredentials.System);
            captureForm.Info.PositionYProperty.SetValue(coordinate.y, MenuPropertyAuthorCredentials.System);
            captureForm.Info.PositionZProperty.SetValue(coordinate.z, MenuPropertyAuthorCredentials.System);
            // Capture returns angles in radians; they are stored in degrees, e.g. 3.14159 becomes
            // about 180.
            captureForm.Info.OrientationXProperty.SetValue(NumericExtensions.RadiansToDegrees(angles.x), MenuPropertyAuthorCredentials.System);
            captureForm.Info.OrientationYProperty.SetValue(NumericExtensions.RadiansToDegrees(angles.y), MenuPropertyAuthorCredentials.System);
            captureForm.Info.OrientationZProperty.SetValue(NumericExtensions.RadiansToDegrees(angles.z), MenuPropertyAuthorCredentials.System);

            // Get Material
            CCMaterialHandle materialHandle = CaptureDomain.FormGetMaterial(handle);
            if (materialHandle == CCMaterialHandle.Null)
            {
                // Not all objects in capture have materials e.g. Audience not one and that crashes Titan
                materialHandle = CaptureDomain.MaterialCreate(project.CCHandle);
                // The new material is added to the project and attached to the form, so later
                // colour and opacity pushes have a target and Dispose deletes it with the box.
                CaptureDomain.ProjectAddMaterial(project.CCHandle, materialHandle);
                CaptureDomain.FormSetMaterial(handle, materialHandle);
            }
            captureForm.MaterialCCHandle = materialHandle;

            CCColour colour = CaptureDomain.MaterialGetColour(captureForm.MaterialCCHandle);
            // Capture colour channels are bytes from 0 to 255; Info holds 0 to 1, so 128 reads as
            // about 0.502.
            captureForm.Info.RedProperty.SetValue(colour.r / 255.0, MenuPropertyAuthorCredentials.System);
            captureForm.Info.GreenProperty.SetValue(colour.g / 255.0, MenuPropertyAuthorCredentials.System);
            captureForm.Info.BlueProperty.SetValue(colour.b / 255.0, MenuPropertyAuthorCredentials.System);

            float transparency = CaptureDomain.MaterialGetTransparency(captureForm.MaterialCCHandle);
            // Capture stores transparency while Info stores opacity, so a transparency of 0.25
            // becomes an opacity of 0.75.
            captureForm.Info.OpacityProperty.SetValue(1.0 - transparency, MenuPropertyAuthorCredentials.System);

            // Set handle
            captureForm.CCHandle = handle;

            // Unlike the Create overloads, this path neither adds the form to the project nor
            // calls RaiseMoveInCapture.
            project.AddStageObject(captureForm);

            return captureForm;
        }

        /// <summary>
        /// Gets the CCFormHandle
        /// </summary>
        protected CCFormHandle CCHandle { get { return this.cCHandle; } set { this.cCHandle = value; } }

        /// <summary>
        /// Gets the CCMaterialHandle
        /// </summary>
        protected CCMaterialHandle MaterialCCHandle { get { return this.materialCCHandle; } set { this.materialCCHandle = value; } }

        /// <summary>
        /// Gets the attached Info object.
        /// </summary>
        public PhysicalBoxInformation Info { get { return base.Info as PhysicalBoxInformation; } set { base.Info = value; } }

        #region Event Handlers

        /// <summary>
        /// Responds to changes of a value on the info object
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public override void Info_PropertyChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // The base handler runs first, before any push into Capture.
            base.Info_PropertyChanged(sender, args);

            // System-authored changes are skipped, so the SetValue calls in the Create methods
            // don't trigger pushes on top of their explicit ones.
            if (args.Author != MenuPropertyAuthorCredentials.System)
            {
                switch (args.PropertyId)
                {
                    case "Width":
                    case "Depth":
                        SetDimensionsInCapture();
                        break;
                    // NewValue and OldValue are cast to Double, so they must be boxed doubles, or
                    // an InvalidCastException is thrown.
                    case "Height":
                        SetDimensionsInCapture();
                        // Height in Titan refers to the box being positioned at floor level, in Capture it refers to the middle of the box
                        if (args.Author != MenuPropertyAuthorCredentials.Undo) Info.PositionY = Info.PositionY + (((Double)args.NewValue - (Double)args.OldValue) / 2d);
                        break;
                    // A change to any one channel resends all three, since Capture takes the
                    // colour as one CCColour value.
                    case "Red":
                    case "Green":
                    case "Blue":
                        SetColourInCapture();
                        break;
                    case "Opacity":
                        SetOpacityInCapture();
                        break;
                }
            }
        }

        #endregion // Event Handlers


        /// <summary>
        /// Move this object
        /// </summary>
        /// <param name="transform">Transformation to move the object by</param>
        public override void Move(CCTransformation transform)
        {
            if (CCHandle != CCFormHandle.Null)
            {
                // The transformation is applied only while a form handle exists; before that, or
                // after Dispose, the call does nothing.
                CaptureDomain.FormSetTransformation(CCHandle, transform);
            }
        }

        #region Manipulation methods

        protected override void SetPhysicalIdInCapture()
        {
            if (CCHandle != CCFormHandle.Null)
            {
                // The Id is stored as the four bytes from BitConverter.GetBytes, in the machine's
                // byte order, which is the layout CreateFromHandle reads back with
                // BitConverter.ToInt32.
                byte[] storeId = BitConverter.GetBytes(this.Id);
                CaptureDomain.FormSetCustomPropertyData(CCHandle, PhysicalIdCapturePropertyId, PhysicalIdCapturePropertyIdSize, storeId);
            }
        }    

        /// <summary>
        /// Pushes size, colour and opacity together; position and orientation are not included.
        /// </summary>
        public void SetValuesInCapture()
        {
            SetDimensionsInCapture();
            SetColourInCapture();
            SetOpacityInCapture();
        }

        /// <summary>
        /// Sets the selected state
        /// </summary>
        protected override void Select()
        {
            if (CCHandle != CCFormHandle.Null)
            {
                CaptureDomain.FormSetSelected(CCHandle, Selected); 
            }
        }

        /// <summary>
        /// Sets the dimensions object in Capture
        /// </summary>
        private void SetDimensionsInCapture()
        {
            if (CCHandle != CCFormHandle.Null)
            {
                // Info keeps doubles, but Capture dimensions are floats, so some precision is lost
                // on each push.
                CCBoxFormDimensions dimensions = new CCBoxFormDimensions { width = Convert.ToSingle(Info.Width), height = Convert.ToSingle(Info.Height), depth = Convert.ToSingle(Info.Depth) };
                CaptureDomain.BoxFormSetDimensions(CCHandle, dimensions);
            }
        }

        /// <summary>
        /// Sets the RGB colour in Capture
        /// </summary>
        private void SetColourInCapture()
        {
            if (MaterialCCHandle != CCMaterialHandle.Null)
            {
                // Each 0–1 channel is scaled to a byte; Convert.ToByte rounds to the nearest even
                // number on a tie, so 0.5 gives 127.5 and then 128. A value outside 0–1, e.g. 1.1
                // giving 280.5, throws OverflowException.
                CCColour colour = new CCColour { r = Convert.ToByte(255 * Convert.ToSingle(Info.Red)), g = Convert.ToByte(255 * Convert.ToSingle(Info.Green)), b = Convert.ToByte(255 * Convert.ToSingle(Info.Blue))};
                CaptureDomain.MaterialSetColour(MaterialCCHandle, colour);
            }
        }

        /// <summary>
        /// Sets the opacity value in Capture
        /// </summary>
        private void SetOpacityInCapture()
        {
            if (MaterialCCHandle != CCMaterialHandle.Null)
            {
                // The reverse of the read in CreateFromHandle: an opacity of 0.75 is sent as a
                // transparency of 0.25.
                float transparency = Convert.ToSingle(1.0 - Info.Opacity);
                CaptureDomain.MaterialSetTransparency(MaterialCCHandle, transparency);
            }
        }

        #endregion // Manipulaion methods

        /// <summary>
        /// Deletes this form from the scene
        /// </summary>
        public override void Dispose()
        {
            // The base disposal runs first. A box whose form handle is Null, including one already
            // disposed, then throws ObjectDisposedException.
            base.Dispose();
            if (CCHandle == CCFormHandle.Null)
            {
                throw new ObjectDisposedException("Capture Box");
            }

            // Delete the material too
            if (MaterialCCHandle != CCMaterialHandle.Null)
            {
                // The material is removed before the form; both handles are reset to Null
                // afterwards, so the guarded helpers turn into no-ops.
                CaptureDomain.ProjecteRemoveAndDeleteMaterial(project.CCHandle, MaterialCCHandle);
                MaterialCCHandle = CCMaterialHandle.Null;
            }

            CaptureDomain.ProjectRemoveAndDeleteForm(project.CCHandle, CCHandle);

            CCHandle = CCFormHandle.Null;
        }
    }
}
