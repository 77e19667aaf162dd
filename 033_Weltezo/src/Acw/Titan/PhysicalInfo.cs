/*
 * Adds identity and presentation data on top of PhysicalElement for entities that also implement
 * ITitanEntity. Each value is held in a MenuProperty field and surfaced as a typed property that
 * reads and writes its Value. Id overrides a base member so that every assignment is followed by
 * CheckPath. An ExtensionDataObject is carried alongside for data contract serialisation.
 */
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using System;
using System.Runtime.Serialization;


namespace Weltezo.Acw.Titan
{
    public abstract class PhysicalInfo : PhysicalElement, ITitanEntity
    {
        public const string IdPropertyId = "Id";
        [MenuProperty(IdPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<int> idProperty = new MenuProperty<int>(0) { Visible = VisibilityMode.ConnectedOnly };

        public const string LegendPropertyId = "Legend";
        [MenuProperty(LegendPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<string> legendProperty = new MenuProperty<string>(string.Empty) { DisplayName = LegendPropertyId, DisplayGroup = "Basic Info", DisplayIndex = 0 };


        public const string IconPropertyId = "IconId";
        [MenuProperty(IconPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<int> iconProperty = new MenuProperty<int>(0) { Visible = VisibilityMode.ConnectedOnly };


        public const string HaloPropertyId = "Halo";
        /// <summary>
        /// Halo, user number and capture reference start at their types' Empty values:
        /// AcwColour.Empty, AcwUserNumber.Empty and Guid.Empty.
        /// </summary>
        [MenuProperty(HaloPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwColour> haloProperty = new MenuProperty<AcwColour>(AcwColour.Empty) { Visible = VisibilityMode.ConnectedOnly };


        public const string UserNumberPropertyId = "UserNumber";
        [MenuProperty(UserNumberPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwUserNumber> userNumberProperty = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty) { Visible = VisibilityMode.ConnectedOnly };


        public const string CaptureReferencePropertyId = "CaptureReference";
        [MenuProperty(CaptureReferencePropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<Guid> captureReferenceProperty = new MenuProperty<Guid>(Guid.Empty) { Visible = VisibilityMode.ConnectedOnly };


        private ExtensionDataObject extensionDataField;


        public PhysicalInfo() { }

        public PhysicalInfo(PhysicalInfo source) { }

        public MenuProperty<int> IdProperty => idProperty;
        public override int Id
        {
            get => idProperty.Value;
            // Stores the new id first and then calls CheckPath, so CheckPath sees the updated
            // value. Assigning the id it already holds still triggers the call.
            set
            {
                idProperty.Value = value;
                CheckPath();
            }
        }

        public MenuProperty<string> LegendProperty => legendProperty;
        public string Legend
        {
            get => legendProperty.Value;
            set => legendProperty.Value = value;
        }

        public MenuProperty<int> IconProperty => iconProperty;
        public int IconId
        {
            get => iconProperty.Value;
            set => iconProperty.Value = value;
        }

        public MenuProperty<AcwColour> HaloProperty => haloProperty;
        public AcwColour Halo
        {
            get => haloProperty.Value;
            set => haloProperty.Value = value;
        }

        public MenuProperty<AcwUserNumber> UserNumberProperty => userNumberProperty;
        public AcwUserNumber UserNumber
        {
            get => userNumberProperty.Value;
            set => userNumberProperty.Value = value;
        }

        public MenuProperty<Guid> CaptureReferenceProperty => captureReferenceProperty;
        public Guid CaptureReference
        {
            get => captureReferenceProperty.Value;
            set => captureReferenceProperty.Value = value;
        }

        /// <summary>
        /// ExtensionDataObject is the DataContractSerializer type for members it does not
        /// recognise. This property only stores and returns the field, with no handling of its own.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get => extensionDataField;
            set => extensionDataField = value;
        }
    }
}
