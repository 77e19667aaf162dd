/*
 * Defines named fixture property keys as a typed wrapper over PropertyId<FixtureProperties>. Each
 * key appears twice: as a public string constant, usable where a compile-time value is needed such
 * as switch cases and attribute arguments, and as a private static instance built from that same
 * string through the private constructor. The two implicit operators let a FixtureProperties and a
 * string stand in for each other by going through the base type's conversions. Every constant's
 * text equals its own name.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureProperties : PropertyId<FixtureProperties>
    {
        /// <summary>
        /// None is a plain null reference, so testing a key against None is a null test.
        /// </summary>
        public static readonly FixtureProperties None = null;

        /// <summary>
        /// Private, so instances can be made only inside this class; the key string goes to the
        /// base constructor.
        /// </summary>
        private FixtureProperties(string key)
            : base(key)
        {
        }

        /// <summary>
        /// Upcasting first means the string conversion is looked up on
        /// PropertyId&lt;FixtureProperties&gt;, so this operator does not call itself.
        /// </summary>
        public static implicit operator string(FixtureProperties a)
        {
            return (string)(PropertyId<FixtureProperties>)a;
        }

        /// <summary>
        /// The base conversion's result is downcast, so it must be null or an actual
        /// FixtureProperties, or the cast throws InvalidCastException.
        /// </summary>
        public static implicit operator FixtureProperties(string a)
        {
            return (FixtureProperties)(PropertyId<FixtureProperties>)a;
        }


        /// <summary>
        /// Reading a const does not run the type's static initialization, since the compiler copies
        /// the text into the code that uses it; the private instances are created, in the order
        /// written here, when the static fields are initialized.
        /// </summary>
        public const string Id = "Id";
        /// <summary>
        /// Changing a constant's text changes the key carried by both the constant and its
        /// instance.
        /// </summary>
        private static readonly FixtureProperties id = new FixtureProperties(FixtureProperties.Id);

        public const string SurfaceLayerKey = "SurfaceLayerKey";
        private static readonly FixtureProperties surfaceLayerKey = new FixtureProperties(FixtureProperties.SurfaceLayerKey);

        public const string SpeedSource = "SpeedSource";
        private static readonly FixtureProperties speedSource = new FixtureProperties(FixtureProperties.SpeedSource);

        public const string SuperFixtureId = "SuperFixtureId";
        private static readonly FixtureProperties superFixtureId = new FixtureProperties(FixtureProperties.SuperFixtureId);

        public const string SuperFixtureDmxOffset = "SuperFixtureDmxOffset";
        private static readonly FixtureProperties superFixtureDmxOffset = new FixtureProperties(FixtureProperties.SuperFixtureDmxOffset);

        public const string CellPersonalityId = "CellPersonalityId";
        private static readonly FixtureProperties cellPersonalityId = new FixtureProperties(FixtureProperties.CellPersonalityId);

        public const string ActiveFixtureId = "ActiveFixtureId";
        private static readonly FixtureProperties activeFixtureId = new FixtureProperties(FixtureProperties.ActiveFixtureId);

        public const string PanTiltSwapped = "PanTiltSwapped";
        private static readonly FixtureProperties panTiltSwapped = new FixtureProperties(FixtureProperties.PanTiltSwapped);

        public const string ModelId = "ModelId";
        private static readonly FixtureProperties modelId = new FixtureProperties(FixtureProperties.ModelId);

        public const string DummyFixtureId = "DummyFixtureId";
        private static readonly FixtureProperties dummyFixtureId = new FixtureProperties(FixtureProperties.DummyFixtureId);

        public const string DmxAddress = "DmxAddress";
        private static readonly FixtureProperties dmxAddress = new FixtureProperties(FixtureProperties.DmxAddress);

        public const string LineKey = "LineKey";
        private static readonly FixtureProperties lineKey = new FixtureProperties(FixtureProperties.LineKey);

        public const string Cells = "Cells";
        private static readonly FixtureProperties cells = new FixtureProperties(FixtureProperties.Cells);

        public const string AdditionalDimmerAddresses = "AdditionalDimmerAddresses";
        private static readonly FixtureProperties additionalDimmerAddresses = new FixtureProperties(FixtureProperties.AdditionalDimmerAddresses);

        public const string Legend = "Legend";
        private static readonly FixtureProperties legend = new FixtureProperties(FixtureProperties.Legend);

        public const string IconId = "IconId";
        private static readonly FixtureProperties iconId = new FixtureProperties(FixtureProperties.IconId);

        public const string Halo = "Halo";
        private static readonly FixtureProperties halo = new FixtureProperties(FixtureProperties.Halo);

        public const string UserNumber = "UserNumber";
        private static readonly FixtureProperties userNumber = new FixtureProperties(FixtureProperties.UserNumber);

        public const string Notes = "Notes";
        private static readonly FixtureProperties notes = new FixtureProperties(FixtureProperties.Notes);

        public const string BackupDmxAddress = "BackupDmxAddress";
        private static readonly FixtureProperties backupDmxAddress = new FixtureProperties(FixtureProperties.BackupDmxAddress);

        public const string IsParked = "IsParked";
        private static readonly FixtureProperties isParked = new FixtureProperties(FixtureProperties.IsParked);

        public const string IsActiveFixture = "IsActiveFixture";
        private static readonly FixtureProperties isActiveFixture = new FixtureProperties(FixtureProperties.IsActiveFixture);

        public const string ManufacturerName = "ManufacturerName";
        private static readonly FixtureProperties manufacturerName = new FixtureProperties(FixtureProperties.ManufacturerName);

        public const string ModelName = "ModelName";
        private static readonly FixtureProperties modelName = new FixtureProperties(FixtureProperties.ModelName);

        public const string ModeName = "ModeName";
        private static readonly FixtureProperties modeName = new FixtureProperties(FixtureProperties.ModeName);

        public const string ShortName = "ShortName";
        private static readonly FixtureProperties shortName = new FixtureProperties(FixtureProperties.ShortName);

        public const string ChannelCount = "ChannelCount";
        private static readonly FixtureProperties channelCount = new FixtureProperties(FixtureProperties.ChannelCount);

        public const string ChannelOffsetList = "ChannelOffsetList";
        private static readonly FixtureProperties channelOffsetList = new FixtureProperties(FixtureProperties.ChannelOffsetList);

        public const string DefaultSpacing = "DefaultSpacing";
        private static readonly FixtureProperties defaultSpacing = new FixtureProperties(FixtureProperties.DefaultSpacing);

        public const string PearlDeviceReference = "PearlDeviceReference";
        private static readonly FixtureProperties pearlDeviceReference = new FixtureProperties(FixtureProperties.PearlDeviceReference);

        /// <summary>
        /// IsDimmer, HasDimmer, HasPendingDimmer and IsPendingDimmer are four separate keys with
        /// different text; one does not stand in for another.
        /// </summary>
        public const string IsDimmer = "IsDimmer";
        private static readonly FixtureProperties isDimmer = new FixtureProperties(FixtureProperties.IsDimmer);

        public const string HasDimmer = "HasDimmer";
        private static readonly FixtureProperties hasDimmer = new FixtureProperties(FixtureProperties.HasDimmer);

        public const string HasPendingDimmer = "HasPendingDimmer";
        private static readonly FixtureProperties hasPendingDimmer = new FixtureProperties(FixtureProperties.HasPendingDimmer);

        public const string HasCmy = "HasCmy";
        private static readonly FixtureProperties hasCmy = new FixtureProperties(FixtureProperties.HasCmy);

        public const string HasRgb = "HasRgb";
        private static readonly FixtureProperties hasRgb = new FixtureProperties(FixtureProperties.HasRgb);

        public const string HasAdvancedColour = "HasAdvancedColour";
        private static readonly FixtureProperties hasAdvancedColour = new FixtureProperties(FixtureProperties.HasAdvancedColour);

        public const string HasPan = "HasPan";
        private static readonly FixtureProperties hasPan = new FixtureProperties(FixtureProperties.HasPan);

        public const string HasTilt = "HasTilt";
        private static readonly FixtureProperties hasTilt = new FixtureProperties(FixtureProperties.HasTilt);

        public const string Macros = "Macros";
        private static readonly FixtureProperties macros = new FixtureProperties(FixtureProperties.Macros);

        /// <summary>
        /// Inside this class the simple name AtlaBaseKey means this constant, which hides the
        /// AtlaBaseKey type of the same namespace, so code here that needs the type must qualify
        /// it.
        /// </summary>
        public const string AtlaBaseKey = "AtlaBaseKey";
        private static readonly FixtureProperties atlaBaseKey = new FixtureProperties(FixtureProperties.AtlaBaseKey);

        public const string IsPendingDimmer = "IsPendingDimmer";
        private static readonly FixtureProperties isPendingDimmer = new FixtureProperties(FixtureProperties.IsPendingDimmer);
    }
}
