/*
 * Holds a 2D position with an optional angle and sub-location scale, and records which of the four
 * values are set in the Dimensions bit mask. Each value setter also sets its bit, while the Has*
 * setters flip the bit without touching the stored value. The mask drives a compact binary form, a
 * flag byte followed by only the set floats, which Read decodes in the same order. XML save and
 * load and data-contract members are separate persisted forms, and three singleton comparers give
 * sort orders by X, by Y or by X+Y.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Acw
{
    [DataContract]
    public class AcwLocation : IAcwLocation<AcwLocation>
    {
		/// <summary>
		/// Empty returns this one shared instance, and AcwLocation is mutable, so any setter called
		/// on it changes what every later caller of Empty sees.
		/// </summary>
		static AcwLocation empty = new AcwLocation();

        public class XYComparer : IComparer<AcwLocation>
        {
            private XYComparer()
            {
            }

            private static XYComparer instance = new XYComparer();

            public static XYComparer Instance
            {
                get
                {
                    return instance;
                }
            }

            #region IComparer<AcwLocation> Members

            /// <summary>
            /// Orders by X, then by Y. Only the sign of the float difference is used, so any
            /// two distinct positions are ordered: 0.4 against 0.0 gives 1.
            /// </summary>
            public int Compare(AcwLocation a, AcwLocation b)
            {
                if (a == null)
                {
                    if (b == null)
                    {
                        return 0;
                    }
                    return -1;
                }
                else
                {
                    if (b == null)
                    {
                        return 1;
                    }

                    // Only an exact X match falls through to Y: for (2,5) against (2,3) X ties and
                    // the Y comparison gives 1.
                    float xDifference = a.XPosition - b.XPosition;
                    if (xDifference == 0)
                    {
                        return a.YPosition.CompareTo(b.YPosition);
                    }
                    return xDifference < 0 ? -1 : 1;
                }
            }

            #endregion
        }

        public class YXComparer : IComparer<AcwLocation>
        {
            private YXComparer()
            {
            }

            private static YXComparer instance = new YXComparer();

            public static YXComparer Instance
            {
                get
                {
                    return instance;
                }
            }

            #region IComparer<AcwLocation> Members

            /// <summary>
            /// Orders by Y, then by X. Only the sign of each difference is used, so positions
            /// that differ on the primary axis never compare as equal.
            /// </summary>
            public int Compare(AcwLocation a, AcwLocation b)
            {
                if (a == null)
                {
                    if (b == null)
                    {
                        return 0;
                    }

                    return -1;
                }
                else
                {
                    if (b == null)
                    {
                        return 1;
                    }

                    float yDifference = a.YPosition - b.YPosition;
                    if (yDifference == 0)
                    {
                        return a.XPosition.CompareTo(b.XPosition);
                    }
                    return yDifference < 0 ? -1 : 1;
                }
            }

            #endregion
        }

        public class XandYYComparer : IComparer<AcwLocation>
        {
            private XandYYComparer()
            {
            }

            private static XandYYComparer instance = new XandYYComparer();

            public static XandYYComparer Instance
            {
                get
                {
                    return instance;
                }
            }

            #region IComparer<AcwLocation> Members

            /// <summary>
            /// Orders by the sum X+Y, then by Y, which groups positions along the same
            /// anti-diagonal. Only the sign of each difference is used, as in the other comparers.
            /// </summary>
            public int Compare(AcwLocation a, AcwLocation b)
            {
                if (a == null)
                {
                    if (b == null)
                    {
                        return 0;
                    }

                    return -1;
                }
                else
                {
                    if (b == null)
                    {
                        return 1;
                    }

                    // The sums are computed in float. For (1,3) against (2,2) both sums are 4, so
                    // the tie goes to Y, which puts (2,2) first.
                    float xyDifference = (a.XPosition + a.YPosition) - (b.XPosition + b.YPosition);
                    if (xyDifference == 0)
                    {
                        return a.YPosition.CompareTo(b.YPosition);
                    }
                    return xyDifference < 0 ? -1 : 1;
                }
            }

            #endregion
        }

		public static string AcwLocationXmlNodeName = "Location";

		[DataMemberAttribute(Name = "Angle")]
		private float angle;
		private ExtensionDataObject extensionDataField;
		[DataMemberAttribute(Name = "XPosition")]
		private float xPosition = -1;
		[DataMemberAttribute(Name = "YPosition")]
		private float yPosition = -1;
		[DataMemberAttribute(Name = "SubLocationScale")]
		private float subLocationScale = 1;

		public AcwLocation()
		{
		}

		public AcwLocation(AcwLocation source)
		{
			Copy(source);
		}

		/// <summary>
		/// A coordinate of exactly -1 counts as absent: the setter first marks it present, then the
		/// flag is cleared. So new AcwLocation(-1, 5) has only Y set.
		/// </summary>
		public AcwLocation(float x, float y)
		{
			XPosition = x;
			if (x == -1)
			{
				HasXPosition = false;
			}

			YPosition = y;
			if (y == -1)
			{
				HasYPosition = false;
			}
		}


		public static AcwLocation Empty
		{
			get
			{
				return empty;
			}
		}

		public virtual void Copy(AcwLocation source)
		{
			// Dimensions is copied first, then each value setter sets its own bit again, and the
			// Has* assignments after them restore the source's flags. Without those last four
			// lines X, Y, Angle and scale would all end up marked present.
			Dimensions = source.Dimensions;
			XPosition = source.XPosition;
			YPosition = source.YPosition;
			Angle = source.Angle;
			SubLocationScale = source.SubLocationScale;
			HasYPosition = source.HasYPosition;
			HasXPosition = source.HasXPosition;
			HasAngle = source.HasAngle;
			HasSubLocationScale = source.HasSubLocationScale;
		}

        /// <summary>
        /// Maps a cell index to the centre of that cell as a fraction of the size: with width 4, X
        /// 0 becomes 0.125 and X 3 becomes 0.875. It mutates this instance, whereas the extension
        /// method of the same name works on a copy.
        /// </summary>
        protected internal virtual void Normalize(int width, int height)
        {
            XPosition += 0.5f;
            YPosition += 0.5f;

            XPosition /= width;
            YPosition /= height;
        }


		/// <summary>
		/// Bit mask of which values are set. The setter is protected, so outside code changes it
		/// only through the Has* properties or the value setters.
		/// </summary>
		[DataMemberAttribute]
		public LocationDimension Dimensions { get; protected set; }

		public bool HasXPosition
		{
			get
			{
				return ((Dimensions & LocationDimension.X) == LocationDimension.X);
			}
			set
			{
				if (value)
				{
					Dimensions |= LocationDimension.X;
				}
				else
				{
					Dimensions &= (~LocationDimension.X);
				}
			}
		}

		public float XPosition
		{
			get
			{
				return xPosition;
			}
			set
			{
				xPosition = value;
				// Assigning any value, even -1, marks X as present; only HasXPosition = false or
				// the (x, y) constructor clears it.
				HasXPosition = true;
			}
		}

		public bool HasYPosition
		{
			get
			{
				return ((Dimensions & LocationDimension.Y) == LocationDimension.Y);
			}
			set
			{
				if (value)
				{
					Dimensions |= LocationDimension.Y;
				}
				else
				{
					Dimensions &= (~LocationDimension.Y);
				}
			}
		}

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

		public bool HasAngle
		{
			get
			{
				return ((Dimensions & LocationDimension.Angle) == LocationDimension.Angle);
			}
			set
			{
				if (value)
				{
					Dimensions |= LocationDimension.Angle;
				}
				else
				{
					Dimensions &= (~LocationDimension.Angle);
				}
			}
		}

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

		public bool HasSubLocationScale
		{
			get
			{
				return ((Dimensions & LocationDimension.SubLocationScale) == LocationDimension.SubLocationScale);
			}
			set
			{
				if (value)
				{
					Dimensions |= LocationDimension.SubLocationScale;
				}
				else
				{
					Dimensions &= (~LocationDimension.SubLocationScale);
				}
			}
		}

		public float SubLocationScale
		{
			get
			{
				return subLocationScale;
			}
			set
			{
				subLocationScale = value;
				HasSubLocationScale = true;
			}
		}

		public virtual int BinaryWriteSize
		{
			get
			{
				// One byte for the mask plus four bytes per set value, matching Write. All four
				// values set take 17 bytes; only X and Y take 9.
				int size = 1;
				if (HasXPosition)
					size += sizeof(float);

				if (HasYPosition)
					size += sizeof(float);

				if (HasAngle)
					size += sizeof(float);

				if (HasSubLocationScale)
					size += sizeof(float);

				return size;
			}
		}

		public virtual void Write(BinaryWriter writer)
		{

			// Only the low byte of the mask is written, and the floats follow in the fixed order
			// X, Y, Angle, scale, which Read mirrors.
			writer.Write((byte)Dimensions);
			if (HasXPosition)
				writer.Write(XPosition);

			if (HasYPosition)
				writer.Write(YPosition);

			if (HasAngle)
				writer.Write(Angle);

			if (HasSubLocationScale)
				writer.Write(SubLocationScale);
		}

		public static AcwLocation Read(BinaryReader reader)
		{
			AcwLocation location = new AcwLocation();
			// A stream of exactly 16 bytes is read as four bare floats with no flag byte, and all
			// four values end up marked present. Any other length is read as the flagged form,
			// whose sizes from Write are 1, 5, 9, 13 or 17 bytes. The test is on the whole
			// stream's length, not on the bytes remaining.
			if (reader.BaseStream.Length == 16)
			{
				location.XPosition = reader.ReadSingle();
				location.YPosition = reader.ReadSingle();
				location.Angle = reader.ReadSingle();
				location.SubLocationScale = reader.ReadSingle();
			}
			else
			{
				location.Dimensions = (LocationDimension)reader.ReadByte();
				if (location.HasXPosition)
					location.XPosition = reader.ReadSingle();

				if (location.HasYPosition)
					location.YPosition = reader.ReadSingle();

				if (location.HasAngle)
					location.Angle = reader.ReadSingle();

				if (location.HasSubLocationScale)
					location.SubLocationScale = reader.ReadSingle();
			}

			return location;
		}

		public virtual void SaveXml(XmlWriter writer, bool saveChildren = false)
		{
			writer.WriteStartElement(AcwLocationXmlNodeName);
			// X and Y are always written, so an unset coordinate is saved as -1. The invariant
			// culture keeps the decimal separator a dot.
			writer.WriteAttributeString("x", XPosition.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("y", YPosition.ToString(CultureInfo.InvariantCulture));
			// Only a positive angle is written. Zero or negative angles are left out and stay
			// unset when the XML is loaded back.
			if (Angle > 0)
			{
				writer.WriteAttributeString("angle", Angle.ToString(CultureInfo.InvariantCulture));
			}

			if (SubLocationScale != 1)
			{
				writer.WriteAttributeString("scale", SubLocationScale.ToString(CultureInfo.InvariantCulture));
			}
			writer.WriteEndElement();
		}

		public virtual bool LoadXml(XPathNavigator navigator, float defaultXPosition, float defaultYPosition, bool loadSubFixtures = false)
		{
			// Only the x attribute affects the return value: a missing or unparseable x gives
			// false, while problems with y, angle and scale fall back silently.
			bool result = true;
			XPathNavigator child = navigator.SelectSingleNode("@x");
			float dValue = defaultXPosition;
			if (child != null)
			{
				if (float.TryParse(child.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue) == false)
				{
					result = false;
					// TryParse zeroes its out argument on failure, so the default has to be
					// restored here.
					dValue = defaultXPosition;
				}
			}
			else
			{
				result = false;
			}

			// X is assigned in every case, so HasXPosition is true after loading even when the
			// default was used.
			XPosition = dValue;

			child = navigator.SelectSingleNode("@y");
			if (child != null)
			{
				if (float.TryParse(child.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue) == false)
				{
					YPosition = defaultYPosition;
				}
				else
				{
					YPosition = dValue;
				}
			}
			else
			{
				YPosition = defaultYPosition;
			}

			child = navigator.SelectSingleNode("@angle");
			if (child != null)
			{
				float a;
				// The parse result is ignored: an unparseable angle becomes 0 and HasAngle is
				// still set.
				float.TryParse(child.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out a);
				Angle = a;
			}

			child = navigator.SelectSingleNode("@scale");
			if (child != null)
			{
				// An unparseable scale leaves the current scale and its flag as they were.
				if (float.TryParse(child.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue))
				{
					SubLocationScale = dValue;
				}
			}

			return result;
		}

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return this.extensionDataField;
			}
			set
			{
				this.extensionDataField = value;
			}
		}
    }
}
