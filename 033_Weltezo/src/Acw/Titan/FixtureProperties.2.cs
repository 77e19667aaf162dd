/*
 * Defines a fixed set of fixture property keys as a typed key class over
 * PropertyId<FixtureProperties>. Each key appears twice: as a public string constant whose text
 * equals its identifier, usable anywhere a compile-time constant is needed, and as a private
 * static instance built from that constant when the type is initialised. The two implicit
 * operators let a key and its string form stand in for each other. The actual conversion work is
 * done by the base type's operators.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureProperties : PropertyId<FixtureProperties>
    {
        /// <summary>
        /// The text of each constant matches its identifier exactly. The static instances below are
        /// built from these strings, so editing a value changes the key those instances carry.
        /// </summary>
        public const string Id = "Id";
        public const string SuperFixtureId = "SuperFixtureId";
        public const string SuperFixtureDmxOffset = "SuperFixtureDmxOffset";
        public const string CellPersonalityId = "CellPersonalityId";
        public const string ActiveFixtureId = "ActiveFixtureId";
        public const string PanTiltSwapped = "PanTiltSwapped";
        public const string ModelId = "ModelId";
        public const string DummyFixtureId = "DummyFixtureId";
        public const string DmxAddress = "DmxAddress";
        public const string LineKey = "LineKey";
        public const string Cells = "Cells";
        public const string AdditionalDimmerAddresses = "AdditionalDimmerAddresses";
        public const string Legend = "Legend";
        public const string IconId = "IconId";
        public const string Halo = "Halo";
        public const string UserNumber = "UserNumber";
        public const string Notes = "Notes";
        public const string BackupDmxAddress = "BackupDmxAddress";
        public const string IsParked = "IsParked";
        public const string IsActiveFixture = "IsActiveFixture";
        public const string ManufacturerName = "ManufacturerName";
        public const string ModelName = "ModelName";
        public const string ModeName = "ModeName";
        public const string ShortName = "ShortName";
        public const string ChannelCount = "ChannelCount";
        public const string ChannelOffsetList = "ChannelOffsetList";
        public const string DefaultSpacing = "DefaultSpacing";
        public const string PearlDeviceReference = "PearlDeviceReference";
        public const string IsDimmer = "IsDimmer";
        public const string HasDimmer = "HasDimmer";
        public const string HasPendingDimmer = "HasPendingDimmer";
        public const string HasCmy = "HasCmy";
        public const string HasRgb = "HasRgb";
        public const string HasAdvancedColour = "HasAdvancedColour";
        public const string HasPan = "HasPan";
        public const string HasTilt = "HasTilt";
        public const string Macros = "Macros";
        public const string AtlaBaseKey = "AtlaBaseKey";
        public const string IsPendingDimmer = "IsPendingDimmer";

        /// <summary>
        /// None is a null reference, not a key instance. Comparing against None is therefore a
        /// plain null check, and converting None to a string passes null into the base conversion.
        /// </summary>
        public static readonly FixtureProperties None = null;
        /// <summary>
        /// There is one instance per constant. Each is created once during type initialisation and
        /// receives its key through the base constructor. The fields are private, so outside code
        /// reaches keys only through the string conversion operators.
        /// </summary>
        private static readonly FixtureProperties id = new FixtureProperties( Id );
        private static readonly FixtureProperties superFixtureId = new FixtureProperties(SuperFixtureId);
        private static readonly FixtureProperties superFixtureDmxOffset = new FixtureProperties(SuperFixtureDmxOffset);
        private static readonly FixtureProperties cellPersonalityId = new FixtureProperties( CellPersonalityId );
        private static readonly FixtureProperties activeFixtureId = new FixtureProperties( ActiveFixtureId );
        private static readonly FixtureProperties panTiltSwapped = new FixtureProperties( PanTiltSwapped );
        private static readonly FixtureProperties modelId = new FixtureProperties( ModelId );
        private static readonly FixtureProperties dummyFixtureId = new FixtureProperties( DummyFixtureId );
        private static readonly FixtureProperties dmxAddress = new FixtureProperties( DmxAddress );
        private static readonly FixtureProperties lineKey = new FixtureProperties( LineKey );
        private static readonly FixtureProperties cells = new FixtureProperties( Cells );
        private static readonly FixtureProperties additionalDimmerAddresses = new FixtureProperties( AdditionalDimmerAddresses );
        private static readonly FixtureProperties legend = new FixtureProperties( Legend );
        private static readonly FixtureProperties iconId = new FixtureProperties( IconId );
        private static readonly FixtureProperties halo = new FixtureProperties( Halo );
        private static readonly FixtureProperties userNumber = new FixtureProperties( UserNumber );
        private static readonly FixtureProperties notes = new FixtureProperties( Notes );
        private static readonly FixtureProperties backupDmxAddress = new FixtureProperties( BackupDmxAddress );
        private static readonly FixtureProperties isParked = new FixtureProperties( IsParked );
        private static readonly FixtureProperties isActiveFixture = new FixtureProperties( IsActiveFixture );
        private static readonly FixtureProperties manufacturerName = new FixtureProperties( ManufacturerName );
        private static readonly FixtureProperties modelName = new FixtureProperties( ModelName );
        private static readonly FixtureProperties modeName = new FixtureProperties( ModeName );
        private static readonly FixtureProperties shortName = new FixtureProperties( ShortName );
        private static readonly FixtureProperties channelCount = new FixtureProperties( ChannelCount );
        private static readonly FixtureProperties channelOffsetList = new FixtureProperties( ChannelOffsetList );
        private static readonly FixtureProperties defaultSpacing = new FixtureProperties( DefaultSpacing );
        private static readonly FixtureProperties pearlDeviceReference = new FixtureProperties( PearlDeviceReference );
        private static readonly FixtureProperties isDimmer = new FixtureProperties( IsDimmer );
        private static readonly FixtureProperties hasDimmer = new FixtureProperties( HasDimmer );
        private static readonly FixtureProperties hasPendingDimmer = new FixtureProperties( HasPendingDimmer );
        private static readonly FixtureProperties hasCmy = new FixtureProperties( HasCmy );
        private static readonly FixtureProperties hasRgb = new FixtureProperties( HasRgb );
        private static readonly FixtureProperties hasAdvancedColour = new FixtureProperties( HasAdvancedColour );
        private static readonly FixtureProperties hasPan = new FixtureProperties( HasPan );
        private static readonly FixtureProperties hasTilt = new FixtureProperties( HasTilt );
        private static readonly FixtureProperties macros = new FixtureProperties( Macros );
        private static readonly FixtureProperties atlaBaseKey = new FixtureProperties( AtlaBaseKey );
        private static readonly FixtureProperties isPendingDimmer = new FixtureProperties( IsPendingDimmer );

        /// <summary>
        /// The constructor is private, so no code outside this class can create a
        /// FixtureProperties. In this file it is called only by the static initialisers above.
        /// </summary>
        private FixtureProperties(string key) : base(key)
        {
        }

        /// <summary>
        /// Widens the key to its base type and hands it to that type's string conversion. The
        /// string returned is whatever PropertyId&lt;FixtureProperties&gt; produces for this key.
        /// </summary>
        public static implicit operator string( FixtureProperties key )
        {
            return (PropertyId<FixtureProperties>)key;
        }

        /// <summary>
        /// Converts the string through the base type, then performs a plain reference downcast. A
        /// null result passes through unchanged. A non-null result that is not a FixtureProperties
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public static implicit operator FixtureProperties( string key )
        {
            return (FixtureProperties)(PropertyId<FixtureProperties>)key;
        }


    }
}
