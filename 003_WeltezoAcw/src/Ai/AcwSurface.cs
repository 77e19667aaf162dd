using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;

namespace Weltezo.Acw.Ai
{
    /// <summary>
    /// Type converter allowing AcwVideoSourceList to be persisted as a string.
    /// </summary>
    public class AcwVideoSourceConverter : TypeConverter
    {
        /// <summary>
        /// Can convert from string.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Read AcwVideoSourceList from string.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // The string is decoded back as UTF-8 bytes before deserialising.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes((string)value)))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(AcwVideoSourceList));
                    return serializer.ReadObject(stream);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Write string from AcwVideoSourceList.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(AcwVideoSourceList));
                    XmlWriter writer = XmlWriter.Create(stream);
                    serializer.WriteObject(writer, value);
                    // Flush before rewinding, or buffered output would be missing from the string.
                    writer.Flush();
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    // The reader's encoding detection consumes any byte order mark the writer
                    // emitted.
                    using (System.IO.StreamReader streamreader = new System.IO.StreamReader(stream))
                    {
                        return streamreader.ReadToEnd();
                    }
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Represents a video source location for a specified surface and optional layer.
    /// </summary>
    [Serializable, DataContract]
    public struct SurfaceLayerKey
    {
        [DataMember] private ulong value;

        /// <summary>
        /// Create SurfaceLayerKey using surface ID, layer index and whether the surface is explicitly assigned to a layer.
        /// </summary>
        public SurfaceLayerKey(int surfaceId, int layerIndex, bool assigned)
        {
            // The cast sign-extends a negative surface ID, but the shift by 32 drops those upper
            // bits, so SurfaceId reads it back unchanged.
            ulong a = (ulong)surfaceId;
            uint b = (uint)layerIndex;
            ulong c = (ulong)(assigned ? 1 : 0);

            // Bit 0 is Assigned, bits 1 to 31 the layer index, bits 32 to 63 the surface ID.
            // Surface 3, layer 2, assigned gives 3 << 32 | 4 | 1 = 0x300000005. The uint shift
            // drops bit 31 of the layer index, so -1 reads back as Int32.MaxValue.
            value = a << 32 | b << 1 | c;
        }

        /// <summary>
        /// Create SurfaceLayerKey using surface ID and whether the surface is explicitly assigned to a layer.
        /// </summary>
        public SurfaceLayerKey(int surfaceId, bool assigned) : this(surfaceId, 0, assigned) { }

        /// <summary>
        /// Create SurfaceLayerKey from a ulong value.
        /// </summary>
        public SurfaceLayerKey(ulong key)
        {
            value = key;
        }

        /// <summary>
        /// Effective key.
        /// </summary>
        public override int GetHashCode()
        {
            // The cast keeps the low 32 bits. Of the surface ID, only its lowest 8 bits, shifted
            // down to bits 24 to 31, affect the hash.
            return (int)(value ^ (value >> 8));
        }

        /// <summary>
        /// Test for equality.
        /// </summary>
        public static bool operator ==(SurfaceLayerKey a, SurfaceLayerKey b)
        {
            if (a == null || b == null)
                return object.ReferenceEquals(a, b);

            return a.value == b.value;
        }

        /// <summary>
        /// Test for inequality.
        /// </summary>
        public static bool operator !=(SurfaceLayerKey a, SurfaceLayerKey b)
        {
            if (a == null || b == null)
                return !object.ReferenceEquals(a, b);

            return a.value != b.value;
        }

        /// <summary>
        /// Test for surface layer key equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SurfaceLayerKey ? this.value == ((SurfaceLayerKey)obj).value : base.Equals(obj);
        }

        /// <summary>
        /// Human readable representation of surface layer key.
        /// </summary>
        public override string ToString()
        {
            // The format is "surface:layer:flag", for example "3:2:True", which TryParse reads
            // back.
            return SurfaceId.ToString() + ':' + LayerIndex.ToString() + ':' + Assigned.ToString();
        }

        /// <summary>
        /// Parse surface layer key from a string representation.
        /// </summary>
        public static bool TryParse(string value, out SurfaceLayerKey key)
        {
            // On failure the key stays Empty. The value must not be null.
            key = Empty;

            string[] parts = value.Split(':');
            int surfaceId, layerIndex;
            bool assigned;

            // Parts after the third are ignored.
            if (parts.Length < 3)
                return false;

            if (!int.TryParse(parts[0], out surfaceId) || !int.TryParse(parts[1], out layerIndex) || !bool.TryParse(parts[2], out assigned))
                return false;

            key = new SurfaceLayerKey(surfaceId, layerIndex, assigned);
            return true;
        }

        /// <summary>
        /// Convert to a long value.
        /// </summary>
        public static implicit operator long(SurfaceLayerKey key)
        {
            // This reinterprets the bits, so a surface ID with bit 31 set gives a negative long.
            // Converting back restores the same key.
            return (long)key.value;
        }

        /// <summary>
        /// Create from a long value.
        /// </summary>
        public static implicit operator SurfaceLayerKey(long value)
        {
            return new SurfaceLayerKey((ulong)value);
        }

        /// <summary>
        /// Add value to layer index.
        /// </summary>
        public static SurfaceLayerKey operator +(SurfaceLayerKey a, int b)
        {
            // The key is rebuilt through the packing constructor, so the layer index wraps within
            // 31 bits. Surface and flag are kept.
            return new SurfaceLayerKey(a.SurfaceId, a.LayerIndex + b, a.Assigned);
        }

        /// <summary>
        /// Increment layer index.
        /// </summary>
        public static SurfaceLayerKey operator ++(SurfaceLayerKey a)
        {
            a += 1;
            return a;
        }

        /// <summary>
        /// Shared empty surface layer key value.
        /// </summary>
        public static readonly SurfaceLayerKey Empty = new SurfaceLayerKey(0UL);

        /// <summary>
        /// Surface ID for surface layer key.
        /// </summary>
        public int SurfaceId
        {
            get
            {
                return (int)(value >> 32);
            }
        }

        /// <summary>
        /// Layer index for surface layer key.
        /// </summary>
        public int LayerIndex
        {
            get
            {
                return (int)((value >> 1) & Int32.MaxValue);
            }
        }

        /// <summary>
        /// Flag that indicates explicitly assigned video source for surface.
        /// </summary>
        public bool Assigned
        {
            get
            {
                return (value & 1) != 0;
            }
        }

        /// <summary>
        /// Flag that indicates when source list key is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return value == 0;
            }
        }
    }
}
