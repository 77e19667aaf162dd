/*
 * Holds a fixture's Id, an optional X/Y position and angle, a group number and an optional map of
 * nested locations, and converts them to and from data-contract, 20-byte binary and XML forms. The
 * position and angle setters also raise HasXPosition, HasYPosition and HasAngle, and ToString
 * reads those flags to print "??" for unset coordinates. GetBounds walks the nested map
 * recursively to build a bounding rectangle, and TranslatePosition rotates a position about the
 * origin. Each nested comparer class exposes a static Instance for ordering or equality over a
 * different set of fields. The binary and XML forms carry only the flat fields, never the nested
 * map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;
using Weltezo.General.Utilities.EqualityHelper;
using Math=System.Math;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureLocation : IExtensibleDataObject
    {
	    /// <summary>
	    /// Data-contract members are bound to the private fields here, so deserialization sets them
	    /// without going through the setters; the Has flags travel as their own members.
	    /// </summary>
	    [DataMemberAttribute(Name = "Angle")]
	    private float angle;
	    private ExtensionDataObject extensionDataField;

	    /// <summary>
	    /// -1 marks a position that was never set. Constructors that take no coordinates leave both
	    /// positions at -1 with their Has flags false.
	    /// </summary>
	    [DataMemberAttribute(Name = "XPosition")]
	    private float xPosition = -1.0f;
	    [DataMemberAttribute(Name = "YPosition")]
	    private float yPosition = -1.0f;

	    public FixtureLocation()
	    {
	    }

	    public FixtureLocation(FixtureLocation source)
	    {
		    // Every value goes through the public setters, so the copy has HasXPosition,
		    // HasYPosition and HasAngle all true even when the source's flags were false.
		    Id = source.Id;
		    XPosition = source.XPosition;
		    YPosition = source.YPosition;
		    Angle = source.Angle;
		    GroupId = source.GroupId;
	    
		    // A null or empty source map leaves SubFixtureLocations null. Otherwise the copy gets
		    // its own dictionary, whose values are the same FixtureLocation objects the source
		    // holds rather than copies of them.
		    if (source.SubFixtureLocations != null && source.SubFixtureLocations.Count > 0)
		    {
			    SubFixtureLocations = new Dictionary<int, FixtureLocation>();
			    foreach (KeyValuePair<int, FixtureLocation> keyValuePair in source.SubFixtureLocations)
				    SubFixtureLocations.Add(keyValuePair.Key, keyValuePair.Value);
		    }
	    }

	    /// <summary>
	    /// Only Id is set here; the positions stay at -1, Angle stays at 0, and all Has flags stay
	    /// false.
	    /// </summary>
	    public FixtureLocation(int id)
	    {
		    Id = id;
	    }

	    public FixtureLocation(int id, float x, float y)
	    {
		    Id = id;
		    XPosition = x;
		    YPosition = y;
	    }

	    [DataMemberAttribute]
	    public int Id { get; set; }

	    [DataMemberAttribute]
	    public bool HasXPosition { get; set; }

        public float XPosition
        {
            get
            {
                return xPosition;
            }
            set
            {
                // Any assignment, -1 included, marks the coordinate as present; only a direct
                // assignment to HasXPosition clears the flag.
                xPosition = value;
                HasXPosition = true;
            }
        }

	    [DataMemberAttribute]
	    public bool HasYPosition { get; set; }

        public float YPosition
        {
            get
            {
                return yPosition;
            }
            set
            {
                yPosition = value;
                HasYPosition = true;
            }
        }

	    [DataMemberAttribute]
	    public bool HasAngle { get; set; }
        public float Angle
        {
            get
            {
                return angle;
            }
            set
            {
                angle = value;
                HasAngle = true;
            }
        }

	    [DataMemberAttribute]
	    public int GroupId { get; set; }

	    /// <summary>
	    /// AreEqual looks entries up in this map by the other location's Id, so equality checks
	    /// rely on each key matching its value's Id.
	    /// </summary>
	    [DataMemberAttribute]
	    public Dictionary<int, FixtureLocation> SubFixtureLocations { get; set; }

	    /// <summary>
	    /// Returns the bounds of the nested locations anchored at the origin, ignoring this
	    /// location's own position.
	    /// </summary>
	    public Rectangle GetBounds()
	    {
		    return GetBounds(false);
	    }
	    /// <summary>
	    /// Starts from a 1x1 rectangle at the rounded position, or at (0,0) when usePosition is
	    /// false, then unions in each nested location's bounds with usePosition true, recursing
	    /// through deeper levels. Example: a child at (10.4, 3.6) gives the rectangle (10,4,1,1),
	    /// and its union with (0,0,1,1) is X 0, Y 0, width 11, height 5. Math.Round rounds halves
	    /// to even, so 2.5 becomes 2.
	    /// </summary>
	    public Rectangle GetBounds(bool usePosition)
	    {
		    Rectangle init = new Rectangle(
			    usePosition ? (int) Math.Round(XPosition) : 0,
			    usePosition ? (int) Math.Round(YPosition) : 0, 1, 1 );

		    if(SubFixtureLocations != null && SubFixtureLocations.Count > 0 )
			    init = SubFixtureLocations.Values.Aggregate(init, (r, location) => Rectangle.Union(r, location.GetBounds(true)));

		    return init;
	    }

	    public override string ToString()
	    {
		    if( HasXPosition )
		    {
			    if(HasYPosition)
			    {
				    if(HasAngle)
					    return string.Format("{0} ({1},{2}) @{3}", Id, XPosition, YPosition, Angle );
				    else
					    return string.Format("{0} ({1},{2})", Id, XPosition, YPosition );
			    }
			    else
			    {
				    if (HasAngle)
					    return string.Format("{0} ({1},??) @{3}", Id, XPosition, YPosition, Angle );
				    else
					    return string.Format("{0} ({1},??)", Id, XPosition, YPosition );
			    }
		    }
		    else
		    {
			    if(HasYPosition)
			    {
				    if (HasAngle)
					    return string.Format("{0} (??,{2}) @{3}", Id, XPosition, YPosition, Angle );
				    else
					    return string.Format("{0} (??,{2})", Id, XPosition, YPosition );
			    }
			    else
			    {
				    if (HasAngle)
					    return string.Format("{0} (??,??) @{3}", Id, XPosition, YPosition, Angle );
				    else
					    return string.Format("{0}", Id );
			    }
		    }
	    }

	    /// <summary>
	    /// Five 4-byte values (Id, X, Y, Angle, GroupId), matching what Write emits and Read
	    /// consumes; nested locations are not part of this form.
	    /// </summary>
	    private static readonly int binaryWriteSize = 4 + 4 + 4 + 4 + 4;
	    public static int BinaryWriteSize { get { return binaryWriteSize; } }

	    /// <summary>
	    /// The field order here must match Read exactly, because the stream carries no names or
	    /// markers.
	    /// </summary>
	    public void Write( BinaryWriter writer )
	    {
		    writer.Write( Id );
		    writer.Write( XPosition );
		    writer.Write( YPosition );
		    writer.Write( Angle );
		    writer.Write( GroupId );
	    }

	    public static FixtureLocation Read( BinaryReader reader )
	    {
		    // C# evaluates the constructor arguments and then the initializers left to right, so
		    // the values are read in Id, X, Y, Angle, GroupId order. The setters mark all three
		    // Has flags true.
		    return new FixtureLocation( reader.ReadInt32(), reader.ReadSingle(), reader.ReadSingle() )
			    {
				    Angle = reader.ReadSingle(),
				    GroupId = reader.ReadInt32()
			    };
	    }

	    public static string FixtureLocationXmlNodeName = "FixtureLocation";
	    /// <summary>
	    /// Always writes id, x and y. x and y use the invariant culture so that LoadXml, which
	    /// parses them the same way, reads them back under any culture.
	    /// </summary>
	    public void SaveXml( XmlWriter writer )
	    {
		    writer.WriteStartElement( FixtureLocationXmlNodeName );
		    {
			    writer.WriteAttributeString( "id", Id.ToString() );
			    writer.WriteAttributeString( "x", XPosition.ToString( CultureInfo.InvariantCulture ) );
			    writer.WriteAttributeString( "y", YPosition.ToString( CultureInfo.InvariantCulture ) );

			    // Angle and group are written only when they are greater than zero. A zero or
			    // negative value is therefore absent from the XML, and a later LoadXml leaves the
			    // receiving object's Angle or GroupId as it was.
			    if( Angle > 0 )
				    writer.WriteAttributeString( "angle", Angle.ToString( CultureInfo.InvariantCulture ) );

			    if( GroupId > 0 )
				    writer.WriteAttributeString( "group", GroupId.ToString() );
		    }
		    writer.WriteEndElement();
	    }

	    /// <summary>
	    /// Fills this instance from the attributes of the element under navigator. It returns false
	    /// when id or x is missing or unparsable; y, angle and group never cause a failure. X and Y
	    /// are always assigned, falling back to the given defaults, so both Has flags end up true.
	    /// Id keeps its previous value when it cannot be read.
	    /// </summary>
	    public bool LoadXml(XPathNavigator navigator, float defaultXPosition, float defaultYPosition)
	    {
		    bool success = true;
		    int convertInt;
		    float convertFloat;
		    XPathNavigator node;
		    node = navigator.SelectSingleNode( "@id" );
		    if (node != null)
		    {
			    if (int.TryParse(node.Value, out convertInt))
				    Id = convertInt;
			    else
				    success = false;
		    }
		    else
			    success = false;

		    // Primed with the default so that a missing x attribute still assigns defaultXPosition
		    // below.
		    convertFloat = defaultXPosition;
		    node = navigator.SelectSingleNode( "@x" );
		    if (node != null)
		    {
			    // NumberStyles.Any also accepts thousands separators, currency symbols and
			    // parentheses for negative values.
			    if (!float.TryParse(node.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out convertFloat))
			    {
				    success = false;
                    // float.TryParse sets its output to 0 on failure, so the default has to be
                    // restored here. Example: x="abc" yields XPosition equal to defaultXPosition
                    // and a false result.
                    convertFloat = defaultXPosition;
			    }
		    }
		    else
			    success = false;
		    XPosition = convertFloat;

		    // A missing or unparsable y takes defaultYPosition without changing the result.
		    node = navigator.SelectSingleNode( "@y" );
		    if (node != null)
		    {
			    if (float.TryParse(node.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out convertFloat))
				    YPosition = convertFloat;
                else
                    YPosition = defaultYPosition;
            }
		    else
			    YPosition = defaultYPosition;

		    node = navigator.SelectSingleNode( "@angle" );
		    if (node != null)
		    {
			    // A failed parse leaves convertFloat at 0, so an unreadable angle attribute sets
			    // Angle to 0 and still marks HasAngle true.
			    float.TryParse(node.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out convertFloat);
			    Angle = convertFloat;
		    }

		    node = navigator.SelectSingleNode( "@group" );
		    if (node != null)
		    {
			    // An unreadable group likewise sets GroupId to 0. This integer, like id, is parsed
			    // with the current culture.
			    int.TryParse(node.Value, out convertInt);
			    GroupId = convertInt;
		    }
		    return success;
	    }

        /// <summary>
        /// Rotates the position about the origin by angle radians, using the standard 2D rotation.
        /// Example: (1, 0) rotated by π/2 gives about (0, 1). The result carries only Id and the
        /// new coordinates; Angle, GroupId and nested locations are not copied, so HasAngle is
        /// false on it.
        /// </summary>
        public static FixtureLocation TranslatePosition(FixtureLocation location, float angle)
	    {
		    double x = location.XPosition*Math.Cos(angle) - location.YPosition*Math.Sin(angle);
		    double y = location.XPosition*Math.Sin(angle) + location.YPosition*Math.Cos(angle);

		    return new FixtureLocation(location.Id, (float) x, (float) y);
	    }

	    /// <summary>
	    /// Every caller of Empty gets this same instance: Id 0, positions -1, and no flags set.
	    /// </summary>
	    private static FixtureLocation empty = new FixtureLocation();
	    public static FixtureLocation Empty { get { return empty; } }

	    /// <summary>
	    /// Holds members from a newer data contract that this type does not know, so they survive a
	    /// deserialize-then-serialize round trip.
	    /// </summary>
	    public ExtensionDataObject ExtensionData
	    {
		    get { return extensionDataField; }
		    set { extensionDataField = value; }
	    }

	    public class XYComparer : IComparer<FixtureLocation>
	    {
		    private XYComparer()
		    {
		    }

		    private static XYComparer instance = new XYComparer();
		    public static XYComparer Instance { get { return instance; } }

		    /// <summary>
		    /// Nulls sort before any location. Otherwise locations are ordered by X, then Y, but
		    /// each float difference is truncated to int. Example: X values 1.2 and 1.9 differ by
		    /// -0.7, which returns 0 without looking at Y. Y is compared only when the X values are
		    /// exactly equal.
		    /// </summary>
		    public int Compare(FixtureLocation a, FixtureLocation b)
		    {
			    if( a == null )
			    {
				    if( b == null )
					    return 0;
				    return -1;
			    }

			    if( b == null )
				    return 1;

			    float retVal = a.XPosition - b.XPosition;

			    if( retVal == 0 )
				    return (int) (a.YPosition - b.YPosition);
			    return (int) retVal;
		    }
	    }

	    public class YXComparer : IComparer<FixtureLocation>
	    {
		    private YXComparer()
		    {
		    }

		    private static YXComparer instance = new YXComparer();
		    public static YXComparer Instance { get { return instance; } }

		    /// <summary>
		    /// Same rules as XYComparer with the axes swapped: Y first, X only on an exact Y tie,
		    /// and differences truncated toward zero.
		    /// </summary>
		    public int Compare(FixtureLocation a, FixtureLocation b)
		    {
			    if (a == null)
			    {
				    if (b == null)
					    return 0;
				    return -1;
			    }

			    if (b == null)
				    return 1;
            
			    float retVal = a.YPosition - b.YPosition;

			    if (retVal == 0)
				    return (int)(a.XPosition - b.XPosition);
			    return (int)retVal;
		    }

	    }

	    public class XandYYComparer : IComparer<FixtureLocation>
	    {
		    private XandYYComparer()
		    {
		    }

		    private static XandYYComparer instance = new XandYYComparer();
		    public static XandYYComparer Instance { get { return instance; } }


		    /// <summary>
		    /// Orders by X+Y, then by Y when the sums are exactly equal. Example: (3,1) and (1,3)
		    /// both sum to 4, so the Y difference 1-3 = -2 puts (3,1) first. Differences between
		    /// sums that are smaller than 1 also truncate to 0.
		    /// </summary>
		    public int Compare(FixtureLocation a, FixtureLocation b)
		    {
			    if (a == null)
			    {
				    if (b == null)
					    return 0;
				    return -1;
			    }

			    if (b == null)
				    return 1;

			    float retVal = (a.XPosition+a.YPosition) - (b.XPosition+b.YPosition);

			    if (retVal == 0)
				    return (int)(a.YPosition - b.YPosition);
			    return (int)retVal;
		    }
	    }

	    public class IDComparer : IEqualityComparer<FixtureLocation>
	    {
		    /// <summary>
		    /// Protected, unlike the other comparers, so subclasses can create instances besides
		    /// Instance.
		    /// </summary>
		    protected IDComparer()
		    {
		    }

		    private static IDComparer instance = new IDComparer();
		    public static IDComparer Instance { get { return instance; } }

		    /// <summary>
		    /// Two locations match when their Ids are equal. The Id check is passed as a delegate
		    /// to EqualityHelper.Equals.
		    /// </summary>
		    public static bool Equals(FixtureLocation a, FixtureLocation b)
		    {
			    return EqualityHelper.Equals(a, b, (c,d) => c.Id == d.Id);
		    }

            /// <summary>
            /// A static method cannot implement an interface member, so this explicit
            /// implementation forwards to the static Equals.
            /// </summary>
            bool IEqualityComparer<FixtureLocation>.Equals(FixtureLocation a, FixtureLocation b)
	        {
		        return Equals(a,b);
	        }

	        /// <summary>
	        /// Hashes only Id, in line with Equals comparing only Id.
	        /// </summary>
	        public int GetHashCode(FixtureLocation obj)
		    {
			    return EqualityHelper.GetHashCode(obj, o => o.Id);
		    }
	    }

	    public class IDXYAngleComparer : IEqualityComparer<FixtureLocation>
	    {
		    private IDXYAngleComparer()
		    {
		    }

		    private static IDXYAngleComparer instance = new IDXYAngleComparer();
		    public static IDXYAngleComparer Instance { get { return instance; } }

		    /// <summary>
		    /// Compares Id and uses exact float equality for X, Y and Angle, with no tolerance.
		    /// GroupId, the Has flags and the nested locations are ignored.
		    /// </summary>
		    public static bool Equals(FixtureLocation a, FixtureLocation b)
		    {
			    return EqualityHelper.Equals(a, b, (c, d) => 
				    c.Id == d.Id && c.XPosition == d.XPosition && c.YPosition == d.YPosition && c.Angle == d.Angle);
		    }

            bool IEqualityComparer<FixtureLocation>.Equals(FixtureLocation a, FixtureLocation b)
	        {
		        return Equals(a,b);
	        }

	        public int GetHashCode(FixtureLocation obj)
		    {
			    // XOR of the hashes of the four compared values, so locations that are equal under
			    // Equals always hash alike.
			    return EqualityHelper.GetHashCode(obj, o => o.Id ^ o.XPosition.GetHashCode() ^ o.YPosition.GetHashCode() ^ o.Angle.GetHashCode());
		    }
	    }

	    public class FullComparer : IEqualityComparer<FixtureLocation>
	    {
		    private FullComparer() { }

		    private static FullComparer instance = new FullComparer();
		    public static FullComparer Instance { get { return instance; } }

		    /// <summary>
		    /// Adds GroupId and the nested map to IDXYAngleComparer's fields. Nested entries are
		    /// compared recursively with this same comparer through AreEqual.
		    /// </summary>
		    public static bool Equals(FixtureLocation a, FixtureLocation b)
		    {
			    return EqualityHelper.Equals(a, b, (c, d) =>
				    c.Id == d.Id && c.XPosition == d.XPosition && c.YPosition == d.YPosition && c.Angle == d.Angle &&
				    c.GroupId == d.GroupId &&
				    EqualityHelper.Equals(c.SubFixtureLocations, d.SubFixtureLocations, (e, f) => e.AreEqual(f, Instance)));
		    }

            bool IEqualityComparer<FixtureLocation>.Equals(FixtureLocation a, FixtureLocation b)
	        {
		        return Equals(a,b);
	        }

	        public int GetHashCode(FixtureLocation obj)
		    {
			    // The nested map is not hashed. Equal locations still hash alike because every
			    // hashed field is also compared.
			    return EqualityHelper.GetHashCode(obj, o => o.Id ^ o.XPosition.GetHashCode() ^ o.YPosition.GetHashCode() ^ o.Angle.GetHashCode() ^ o.GroupId.GetHashCode());
		    }
	    }
    }
}
