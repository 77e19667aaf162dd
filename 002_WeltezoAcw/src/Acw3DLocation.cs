/*
 * Extends the base location with an optional Z coordinate and carries it through copying, binary
 * and XML persistence, and 2D projection. Whether Z is present is a bit in the inherited
 * Dimensions flags. The binary form appends Z after the base data only when that bit is set, so
 * Write, Read3D and BinaryWriteSize must agree on that rule. Setting ZPosition always sets the
 * bit; the three-coordinate constructor and Copy are the places that clear or copy it.
 */
using System;
using System.Numerics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Acw
{
    public class Acw3DLocation : AcwLocation, IAcwLocation<Acw3DLocation>
    {
        [DataMember( Name = "ZPosition" )]
        private float zPosition                         = -1;

        public Acw3DLocation()
        {
        }

        public Acw3DLocation( Acw3DLocation source )
        {
            Copy( source );
        }

        public Acw3DLocation( AcwLocation source )
            : base( source )
        {
        }

        public Acw3DLocation( float x, float y, float z )
            : base( x, y )
        {
            ZPosition = z;

            // The ZPosition setter above has just set the Z bit, and passing -1 clears it again,
            // so new Acw3DLocation(1, 2, -1) has no Z.
            if( z == -1 )
            {
                HasZPosition = false;
            }
        }

        public override void Copy( AcwLocation source )
        {
            base.Copy( source );

            Acw3DLocation loc = source as Acw3DLocation;

            if( loc != null )
            {
                // The setter forces HasZPosition to true, so the flag is copied afterwards to
                // reproduce a source that has no Z. Only base data is taken from sources that are
                // not Acw3DLocation.
                ZPosition = loc.ZPosition;
                HasZPosition = loc.HasZPosition;
            }
        }

        /// <summary>
        /// Routes through the virtual Copy(AcwLocation), so the Z fields are copied by the override
        /// above.
        /// </summary>
        public void Copy( Acw3DLocation source ) => ( (AcwLocation)this ).Copy( source );

        public bool HasZPosition
        {
            get => ( Dimensions & LocationDimension.Z ) == LocationDimension.Z;
            set
            {
                if( value )
                {
                    Dimensions |= LocationDimension.Z;
                }
                else
                {
                    Dimensions &= ~LocationDimension.Z;
                }
            }
        }

        public float ZPosition
        {
            get => zPosition;
            set
            {
                zPosition = value;
                HasZPosition = true;
            }
        }

        public override void Write( System.IO.BinaryWriter writer )
        {
            base.Write( writer );

            if( HasZPosition )
            {
                writer.Write( ZPosition );
            }
        }

        public static Acw3DLocation Read3D( System.IO.BinaryReader reader )
        {
            // The Z bit comes from whatever dimensions the base read restored. When it is set, the
            // next four bytes are Z, matching the order Write uses.
            Acw3DLocation value = new Acw3DLocation( AcwLocation.Read( reader ) );

            if( value.HasZPosition )
            {
                value.ZPosition = reader.ReadSingle();
            }

            return value;
        }

        public override void SaveXml( XmlWriter writer, bool saveChildren = false )
        {
            // Writes every attribute itself rather than calling the base SaveXml. Numbers use the
            // invariant culture so a file reads back the same on any locale.
            writer.WriteStartElement( AcwLocationXmlNodeName );

            writer.WriteAttributeString( "x", XPosition.ToString( CultureInfo.InvariantCulture ) );
            writer.WriteAttributeString( "y", YPosition.ToString( CultureInfo.InvariantCulture ) );

            if( HasZPosition )
            {
                writer.WriteAttributeString( "z", ZPosition.ToString( CultureInfo.InvariantCulture ) );
            }

            // Angle is omitted only when zero.
            if( Angle != 0 )
            {
                writer.WriteAttributeString( "angle", Angle.ToString( CultureInfo.InvariantCulture ) );
            }

            // Scale is written only when it differs from 1.0.
            if( SubLocationScale != 1.0f )
            {
                writer.WriteAttributeString( "scale", SubLocationScale.ToString( CultureInfo.InvariantCulture ) );
            }

            writer.WriteEndElement();
        }

        public override bool LoadXml( XPathNavigator navigator, float defaultXPosition, float defaultYPosition, bool loadSubFixtures = false )
        {
            bool result = base.LoadXml( navigator, defaultXPosition, defaultYPosition, loadSubFixtures );

            XPathNavigator attr = navigator.SelectSingleNode( "@z" );

            float zPos;

            // A missing or unparseable z attribute leaves ZPosition and its flag as the base load
            // left them; a parsed value also sets the flag.
            if( attr != null )
            {
                if( float.TryParse( attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out zPos ) )
                {
                    ZPosition = zPos;
                }
            }

            return result;
        }

        public override int BinaryWriteSize
        {
            get
            {
                int result = base.BinaryWriteSize;

                if( HasZPosition )
                {
                    // Adds four bytes exactly when Write appends Z, keeping the size in step with
                    // the written data.
                    result += sizeof( float );
                }

                return result;
            }
        }

        public static T Project<T>( T location, Quaternion orientation, ProjectionDirection direction, float scale ) where T : Acw3DLocation, new()
        {
            // Each case maps two of the location's coordinates onto X and Y, scaled, and derives
            // Angle from the unit Z axis rotated by the inverse orientation. With the identity
            // orientation the view vector is (0, 0, 1), giving an angle of 0 for Front and Top and
            // π/2 for Side.
            Vector3 viewVector = Vector3.Zero;

            switch( direction )
            {
                case ProjectionDirection.Front:
                    viewVector = Vector3.Transform( new Vector3( 0, 0, 1 ), Quaternion.Inverse( orientation ) );
                    return new T() { XPosition = location.XPosition * scale, YPosition = location.ZPosition * scale, Angle = (float)Math.Atan2( viewVector.X, viewVector.Y ) };

                case ProjectionDirection.Side:
                    viewVector = Vector3.Transform( new Vector3( 0, 0, 1 ), Quaternion.Inverse( orientation ) );
                    return new T() { XPosition = location.YPosition * scale, YPosition = location.ZPosition * scale, Angle = (float)Math.Atan2( viewVector.Z, viewVector.Y ) };

                case ProjectionDirection.Top:
                default:
                    viewVector = Vector3.Transform( new Vector3( 0, 0, 1 ), Quaternion.Inverse( orientation ) );
                    return new T() { XPosition = location.XPosition * scale, YPosition = location.YPosition * scale, Angle = (float)Math.Atan2( -viewVector.X, viewVector.Z ) };
            }
        }
    }
}
