/*
 * Defines the string keys that name shape properties. Each key is a public constant paired with a
 * private static instance built from the same string through the private constructor. Implicit
 * operators convert between instances and strings through the PropertyId<ShapeProperties> base,
 * and TaggedPropertyToShapeProperty maps the shape tagged-property enum onto seven of these keys.
 * Several constants are aliases that share another constant's value rather than having instances
 * of their own.
 */
using System;
using Weltezo.Acw.Titan.Shapes.Events;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class ShapeProperties : PropertyId<ShapeProperties>
    {
        /// <summary>
        /// The static instances are created during type initialization in textual order, and the
        /// shown code never reads them. Whatever the base constructor does with a key happens at
        /// that point.
        /// </summary>
        public const string Id = "Id";
        private static ShapeProperties id = new ShapeProperties( Id );
        public const string Legend = "Legend";
        private static ShapeProperties legend = new ShapeProperties( Legend );
        /// <summary>
        /// The constant's name and its string differ here: Icon is the key "IconId". Code matching
        /// raw strings must use the constant's value, not its name.
        /// </summary>
        public const string Icon = "IconId";
        private static ShapeProperties icon = new ShapeProperties( Icon );
        public const string Halo = "Halo";
        private static ShapeProperties halo = new ShapeProperties( Halo );
        public const string UserNumber = "UserNumber";
        private static ShapeProperties userNumber = new ShapeProperties( UserNumber );
        public const string None = "None";
        private static ShapeProperties none = new ShapeProperties( None );
        public const string SuperId = "SuperId";
        private static ShapeProperties superId = new ShapeProperties( SuperId );
        public const string Layers = "Layers";
        private static ShapeProperties layers = new ShapeProperties( Layers );
        public const string LayerIds = "LayerIds";
        private static ShapeProperties layerIds = new ShapeProperties( LayerIds );
        public const string PlaybackId = "PlaybackId";
        private static ShapeProperties playbackId = new ShapeProperties( PlaybackId );
        public const string AttributeGroup = "AttributeGroup";
        private static ShapeProperties attributeGroup = new ShapeProperties( AttributeGroup );
        /// <summary>
        /// Reversed and its alias IsReversed are the same string "IsReversed", so either name gives
        /// one key with one static instance.
        /// </summary>
        public const string Reversed = "IsReversed";
        private static ShapeProperties reversed = new ShapeProperties( Reversed );
        public const string IsReversed = Reversed;
        public const string SizeOnFader = "SizeOnFader";
        private static ShapeProperties sizeOnFader = new ShapeProperties( SizeOnFader );
        public const string SpeedOnFader = "SpeedOnFader";
        private static ShapeProperties speedOnFader = new ShapeProperties( SpeedOnFader );
        public const string PlaybackEffectSpeedMultiplier = "PlaybackEffectSpeedMultiplier";
        private static ShapeProperties playbackEffectSpeedMultiplier = new ShapeProperties( PlaybackEffectSpeedMultiplier );
        public const string OutputOnFader = "OutputOnFader";
        private static ShapeProperties outputOnFader = new ShapeProperties( OutputOnFader );        
        public const string Source = "Source";
        private static ShapeProperties source = new ShapeProperties( Source );
        public const string ShapeType = "ShapeType";
        private static ShapeProperties shapeType = new ShapeProperties( ShapeType );
        public const string SpeedSource = "SpeedSource";
        private static ShapeProperties speedSource = new ShapeProperties( SpeedSource );
        /// <summary>
        /// Absolute and IsAbsolute likewise share the string "IsAbsolute".
        /// </summary>
        public const string Absolute = "IsAbsolute";
        private static ShapeProperties absolute = new ShapeProperties( Absolute );
        public const string IsAbsolute = Absolute;
        public const string TaggedProperties = "TaggedProperties";
        private static ShapeProperties taggedProperties = new ShapeProperties( TaggedProperties );
        public const string SceneId = "SceneId";
        private static ShapeProperties sceneId = new ShapeProperties( SceneId );
        public const string Direction = "Direction";
        private static ShapeProperties direction = new ShapeProperties( Direction );
        /// <summary>
        /// BeatCount and BeatsPerCycle share "BeatsPerCycle". The tagged BeatCount property maps to
        /// this key.
        /// </summary>
        public const string BeatCount = "BeatsPerCycle";
        private static ShapeProperties beatCount = new ShapeProperties( BeatCount );
        public const string BeatsPerCycle = BeatCount;
        public const string PhaseMaster = "PhaseMaster";
        private static ShapeProperties phaseMaster = new ShapeProperties( PhaseMaster );
        /// <summary>
        /// Off and IsOff share the string "IsOff".
        /// </summary>
        public const string Off = "IsOff";
        private static ShapeProperties off = new ShapeProperties( Off );
        public const string IsOff = Off;
        /// <summary>
        /// Speed and MasterSpeed share "MasterSpeed", which is the key returned for the tagged
        /// Speed property.
        /// </summary>
        public const string Speed = "MasterSpeed";
        private static ShapeProperties speed = new ShapeProperties( Speed );
        public const string MasterSpeed = Speed;
        public const string Size = "Size";
        private static ShapeProperties size = new ShapeProperties( Size );
        public const string PhaseOffset = "PhaseOffset";
        private static ShapeProperties phaseOffset = new ShapeProperties( PhaseOffset );
        public const string Phase = "Phase";
        private static ShapeProperties phase = new ShapeProperties( Phase );
        public const string Spread = "Spread";
        private static ShapeProperties spread = new ShapeProperties( Spread );
        public const string Cycles = "Cycles";
        private static ShapeProperties cycles = new ShapeProperties( Cycles );
        public const string FixtureOverlap = "FixtureOverlap";
        private static ShapeProperties fixtureOverlap = new ShapeProperties( FixtureOverlap );
        public const string PlaybackType = "PlaybackType";
        private static ShapeProperties playbackType = new ShapeProperties( PlaybackType );
        public const string SpeedPalette = "SpeedPalette";
        private static ShapeProperties speedPalette = new ShapeProperties( SpeedPalette );
        public const string SizePalette = "SizePalette";
        private static ShapeProperties sizePalette = new ShapeProperties( SizePalette );
        public const string PhasePalette = "PhasePalette";
        private static ShapeProperties phasePalette = new ShapeProperties( PhasePalette );
        public const string PhaseOffsetPalette = "PhaseOffsetPalette";
        private static ShapeProperties phaseOffsetPalette = new ShapeProperties( PhaseOffsetPalette );
        public const string PatternPalette = "PatternPalette";
        private static ShapeProperties patternPalette = new ShapeProperties( PatternPalette );
        public const string PatternId = "PatternId";
        private static ShapeProperties patternId = new ShapeProperties( PatternId );
        public const string ShapeFileId = "ShapeFileId";
        private static ShapeProperties shapeFileId = new ShapeProperties( ShapeFileId );
        /// <summary>
        /// The key string is "StartTime", not "KeyFrameStartTime". TimecodeProperties also uses
        /// "StartTime", so the two are equal once converted to plain strings.
        /// </summary>
        public const string KeyFrameStartTime = "StartTime";
        private static ShapeProperties keyFrameStartTime = new ShapeProperties( KeyFrameStartTime );
        public const string Paused = "Paused";
        private static ShapeProperties paused = new ShapeProperties( Paused );
        public const string NoOutput = "NoOutput";
        private static ShapeProperties noOutput = new ShapeProperties( NoOutput );
        public const string FixturePosition = "FixturePosition";
        private static ShapeProperties fixturePosition = new ShapeProperties( FixturePosition );
        public const string MaxFixturePosition = "MaxFixturePosition";
        private static ShapeProperties maxFixturePosition = new ShapeProperties( MaxFixturePosition );
        public const string TransitionType = "TransitionType";
        private static ShapeProperties transitionType = new ShapeProperties( TransitionType );
        public const string Groups = "Groups";
        private static ShapeProperties groups = new ShapeProperties( Groups );
        public const string SelectionPattern = "SelectionPattern";
        /// <summary>
        /// Refers to the constant through the class name, which resolves to the same string as the
        /// unqualified form used elsewhere.
        /// </summary>
        private static ShapeProperties selectionPattern = new ShapeProperties( ShapeProperties.SelectionPattern );
        public const string RunOnSubFixtures = "RunOnSubFixtures";
        private static ShapeProperties runOnSubFixtures = new ShapeProperties( RunOnSubFixtures );
        public const string FollowProgressCue = "FollowProgressCue";
        private static ShapeProperties followProgressCue = new ShapeProperties( FollowProgressCue );

        /// <summary>
        /// Private, so no other class can call it. The static fields above are the instances this
        /// class creates.
        /// </summary>
        private ShapeProperties( String key ) : base(key)
        {
        }

        /// <summary>
        /// Has no conversion of its own: it upcasts to the base type and relies on the base's
        /// conversion to string for the returned value.
        /// </summary>
        public static implicit operator String(ShapeProperties a)
        {
            return (PropertyId<ShapeProperties>)a;
        }

        /// <summary>
        /// Converts through the base's string conversion and then downcasts. The cast throws
        /// InvalidCastException if that result is not a ShapeProperties, and a null result passes
        /// through as null.
        /// </summary>
        public static implicit operator ShapeProperties(String a )
        {
            return (ShapeProperties)(PropertyId<ShapeProperties>)a;
        }

        /// <summary>
        /// Each case returns a string constant that the implicit operator above turns into a
        /// ShapeProperties. For example, Speed gives the "MasterSpeed" key and Pattern gives
        /// "PatternId".
        /// </summary>
        public static ShapeProperties TaggedPropertyToShapeProperty(AcwShapeTaggedProperty taggedProperty )
        {
            switch( taggedProperty )
            {
                case AcwShapeTaggedProperty.Speed:
                    return Speed;

                case AcwShapeTaggedProperty.Size:
                    return Size;

                case AcwShapeTaggedProperty.Phase:
                    return Phase;

                case AcwShapeTaggedProperty.PhaseOffset:
                    return PhaseOffset;

                case AcwShapeTaggedProperty.Pattern:
                    return PatternId;

                case AcwShapeTaggedProperty.BeatCount:
                    return BeatCount;

                case AcwShapeTaggedProperty.Cycles:
                    return Cycles;

                // Any tagged property not listed above throws NotImplementedException, with the
                // value named in the message.
                default:
                    throw new NotImplementedException( String.Format( "Error: Can't convert shape tagged property {0}. Unknown property", taggedProperty ) );
            }
        }
    }
}
