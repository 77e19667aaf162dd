/*
 * Pairs a source make/model/mode/version key with a destination key, and holds serializable
 * control records for mapping controls and functions from one to the other. Each key lowercases
 * its three strings on construction and compares by its four items, hashing by its text form. The
 * pair compares by its two keys and prints to a single text form, which Parse and TryParse read
 * back through one anchored regex. The mapped-control classes keep lists of destination controls
 * and function mappings, and answer whether a given control or function id takes part in the
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Equality comes from Tuple's item-by-item comparison of the lowercased strings and the
    /// version.
    /// </summary>
    [Serializable]
    public class AcwExchangeMakeModelModeKey : Tuple<string, string, string, int>
    {
        /// <summary>
        /// Lowercases the three strings, so keys differing only by case are equal; a null string
        /// throws from ToLower.
        /// </summary>
        public AcwExchangeMakeModelModeKey( string manufacturer, string model, string mode, int version) : base( manufacturer.ToLower(), model.ToLower(), mode.ToLower(), version )
        {
        }
        
        public string Manufacturer
        {
            get
            {
                return Item1;
            }
        }

        public string Model
        {
            get
            {
                return Item2;
            }
        }

        public string Mode
        {
            get
            {
                return Item3;
            }
        }

        public int Version
        {
            get
            {
                return Item4;
            }
        }

        /// <summary>
        /// Lowercase items separated by single spaces: a key built from Maker, Spot, Basic and 2
        /// prints as "maker spot basic 2".
        /// </summary>
        public override string ToString()
        {
            return string.Format( "{0} {1} {2} {3}", Manufacturer, Model, Mode, Version );
        }

        /// <summary>
        /// The stored strings come from ToLower and so are never null; blank means three empty
        /// strings and version 0, as a key built from "", "", "" and 0 is.
        /// </summary>
        public bool IsBlank()
        {
            return string.IsNullOrEmpty( Manufacturer ) && string.IsNullOrEmpty( Model ) && string.IsNullOrEmpty( Mode ) && Version == 0;
        }

        #region Comparison Operators
        /// <summary>
        /// Compares the four items through Equals; the left operand is dereferenced, so a null left
        /// operand throws.
        /// </summary>
        public static bool operator ==(AcwExchangeMakeModelModeKey left, AcwExchangeMakeModelModeKey right)
        {
            return left.Equals( right );
        }

        public static bool operator !=(AcwExchangeMakeModelModeKey left, AcwExchangeMakeModelModeKey right)
        {
            return !left.Equals( right );
        }

        /// <summary>
        /// Compares with the lowercase text form: key (Maker, Spot, Basic, 2) equals "maker spot
        /// basic 2" but not "Maker Spot Basic 2".
        /// </summary>
        public static bool operator ==( AcwExchangeMakeModelModeKey left, string right )
        {
            return left.ToString() == right;
        }

        public static bool operator !=( AcwExchangeMakeModelModeKey left, string right )
        {
            return left.ToString() != right;
        }

        public override bool Equals( object obj )
        {
            return base.Equals( obj );
        }

        /// <summary>
        /// Equal keys hold equal lowercased items and so print the same text, which keeps their
        /// hash codes equal.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        #endregion
    }

    [Serializable]
    public class AcwExchangeNameInformation : Tuple<AcwExchangeMakeModelModeKey, AcwExchangeMakeModelModeKey>
    {
        public AcwExchangeNameInformation( AcwExchangeMakeModelModeKey source, AcwExchangeMakeModelModeKey destination ) : base( source, destination )
        {
        }

        /// <summary>
        /// Builds both keys, so all six strings are lowercased and none may be null.
        /// </summary>
        public AcwExchangeNameInformation( string sourceManufacturer, string sourceModel, string sourceMode, int sourceVersion, string destManufacturer, string destModel, string destMode, int destVersion)
            : base( new AcwExchangeMakeModelModeKey( sourceManufacturer, sourceModel, sourceMode, sourceVersion ), new AcwExchangeMakeModelModeKey( destManufacturer, destModel, destMode, destVersion ) )
        {
        }

        public AcwExchangeMakeModelModeKey Source
        {
            get
            {
                return Item1;
            }
        }

        public AcwExchangeMakeModelModeKey Destination
        {
            get
            {
                return Item2;
            }
        }
        
        public string SourceManufacturer
        {
            get
            {
                return Source.Manufacturer;
            }
        }

        public string SourceName
        {
            get
            { 
                return Source.Model;
            }
        }

        public string SourceMode
        {
            get
            {
                return Source.Mode;
            }
        }

        public int SourceVersion
        {
            get
            {
                return Source.Version;
            }
        }

        public string DestinationManufacturer
        {
            get
            {
                return Destination.Manufacturer;
            }
        }

        public string DestinationName
        {
            get
            {
                return Destination.Model;
            }
        }

        public string DestinationMode
        {
            get
            {
                return Destination.Mode;
            }
        }

        public int DestinationVersion
        {
            get
            {
                return Destination.Version;
            }
        }

        #region == != Operators
        /// <summary>
        /// The reference check makes two nulls equal, and a single null gives false; otherwise
        /// Tuple equality compares Source with Source and Destination with Destination.
        /// </summary>
        public static bool operator ==( AcwExchangeNameInformation left, AcwExchangeNameInformation right )
        {
            if (object.ReferenceEquals( left, right ))
            {
                return true;
            }

            if (object.ReferenceEquals( left, null ) || object.ReferenceEquals( right, null ))
            {
                return false;
            }


            return left.Equals( right );
        }

        public static bool operator !=( AcwExchangeNameInformation left, AcwExchangeNameInformation right )
        {
            if (object.ReferenceEquals( left, right ))
            {
                return false;
            }

            if (object.ReferenceEquals( left, null ) || object.ReferenceEquals( right, null ))
            {
                return true;
            }


            return !left.Equals( right );
        }

        public override bool Equals( object obj )
        {
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            // Tuple's hash combines the two keys' hashes, each of which is the hash of that key's
            // text.
            return base.GetHashCode();
        }

        #endregion


        public override string ToString()
        {
           // Writes the form the parser reads, e.g. { 'a', 'b', 'c', 3 } -> { 'd', 'e', 'f', 1 };
           // a field that is empty or holds an apostrophe prints here but will not parse back.
           return string.Format("{{ '{0}', '{1}', '{2}', {3} }} -> {{ '{4}', '{5}', '{6}', {7} }}", SourceManufacturer, SourceName, SourceMode, SourceVersion, DestinationManufacturer, DestinationName, DestinationMode, DestinationVersion );
        }
        
        /// <summary>
        /// Eight groups: three quoted fields and a digit-only version on each side. Quoted fields
        /// need at least one character and no apostrophe, whitespace is allowed around tokens, and
        /// the whole string must match.
        /// </summary>
        private static Regex parser = new Regex( @"^\s*\{\s*'([^']+)'\s*,\s*'([^']+)'\s*,\s*'([^']+)'\s*,\s*(\d+)\s*}\s*->\s*\{\s*'([^']+)'\s*,\s*'([^']+)'\s*,\s*'([^']+)'\s*,\s*(\d+)\s*}\s*$", RegexOptions.Compiled);

        //{ 'ZIVA-UV', 'VL1000', '255Bit', 3 } -> { 'High End Systems', 'Dataflash ACL', '253Bit', 1 }
        public static AcwExchangeNameInformation Parse( string value )
        {
            if (string.IsNullOrEmpty( value ))
            {
                // Empty input also lands here, so it throws ArgumentNullException rather than
                // FormatException.
                throw new ArgumentNullException( "Can't parse null value" );
            }
            
            AcwExchangeNameInformation retVal;
            if (!TryParse( value, out retVal ))
            {
                throw new FormatException( "Failed to parse value");
            }

            return retVal;
        }

        public static bool TryParse( string stringValue, out AcwExchangeNameInformation value )
        {
            if (string.IsNullOrEmpty( stringValue ))
            {
                value = null;
                return false;
            }

            // The pattern is anchored at both ends, so leading or trailing text makes the match
            // fail.
            var results = parser.Match( stringValue );
            if (!results.Success)
            {
                value = null;
                return false;
            }

            int sv;
            // The pattern admits only digits, so this fails only when the version overflows int,
            // e.g. 3000000000.
            if (!int.TryParse( results.Groups[ 4 ].Value, out sv ))
            {
                value = null;
                return false;
            }

            int dv;
            if (!int.TryParse( results.Groups[ 8 ].Value, out dv ))
            {
                value = null;
                return false;
            }
            // Groups 1–3 and 5–7 are the source and destination strings, lowercased again by the
            // constructor; parsing ToString's output of a pair gives an equal pair.
            value = new AcwExchangeNameInformation( results.Groups[ 1 ].Value, results.Groups[ 2 ].Value, results.Groups[ 3 ].Value, sv, results.Groups[ 5 ].Value, results.Groups[ 6 ].Value, results.Groups[ 7 ].Value, dv );
            return true;
        }
    }

    /// <summary>
    /// A control named by id and name, with its DMX offsets; a new instance has Id 0, an empty name
    /// and a null DmxOffset.
    /// </summary>
    [DataContract]
    public class AcwExchangeControlData : IExtensibleDataObject
    {
        public AcwExchangeControlData()
        {
            Id = 0;
            Name = string.Empty;
            DmxOffset = null;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<int> DmxOffset { get; set; }

        private ExtensionDataObject extensionDataField;
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds a control mapping's matching type, function mappings and destination controls; derived
    /// classes decide how source controls are held and matched.
    /// </summary>
    [DataContract]
    public abstract class AcwExchangeMappedControlBase : IExtensibleDataObject
    {
        /// <summary>
        /// Starts with NoMatchingType and empty lists, so the lookups below can enumerate without
        /// further setup.
        /// </summary>
        public AcwExchangeMappedControlBase()
        {
            MatchingType = AcwMatchingType.NoMatchingType;
            MappedFunctions = new List<AcwFunctionMappingBase>();
            Destinations = new List<AcwExchangeControlData>();
        }

        [DataMember]
        public AcwMatchingType MatchingType { get; set; }

        [DataMember]
        public List<AcwFunctionMappingBase> MappedFunctions { get; set; }

        private ExtensionDataObject extensionDataField;
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        #endregion

        public abstract bool HasSourceControl( int controlId );

        public virtual bool HasDestinationControl( int controlId )
        {
            // Destinations is settable and may be null, in which case no id matches and the answer
            // is false.
            return Destinations != null && Destinations.Any( s => s.Id == controlId );
        }

        [DataMember]
        public List<AcwExchangeControlData> Destinations
        {
            get;
            set;
        }

        public IEnumerable<AcwFunctionMappingBase> HasSourceFunction( int sourceFuncId )
        {
            // Returns the mappings whose SourceFunction equals the id; the filter is lazy, runs
            // against the list as it stands at enumeration, and yields an empty sequence rather
            // than null.
            return MappedFunctions.Where( f => f.SourceFunction == sourceFuncId );
        }

        public virtual IEnumerable<AcwFunctionMappingBase> HasDestinationFunction( int destinationControlId, int destinationFunctionId )
        {
            // Both the destination control and the destination function must match; virtual, so
            // derived mappings can match differently.
            return MappedFunctions.Where( f => f.DestControl == destinationControlId && f.DestFunction == destinationFunctionId );
        }
    }

    /// <summary>
    /// A mapping with exactly one source control.
    /// </summary>
    [DataContract]
    public class AcwExchangeSingleControl : AcwExchangeMappedControlBase
    {
        public AcwExchangeSingleControl()
        {
            MatchingType = AcwMatchingType.NoMatchingType;
            // The default Source has Id 0, so HasSourceControl(0) is true until Source is
            // replaced.
            Source = new AcwExchangeControlData();
        }

        [DataMember]
        public AcwExchangeControlData Source
        {
            get;
            set;
        }

        public override bool HasSourceControl( int controlId )
        {
            // A null Source gives false for every id.
            return Source != null && Source.Id == controlId;
        }
    }


}
