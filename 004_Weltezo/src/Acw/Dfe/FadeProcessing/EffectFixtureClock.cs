/*
 * Per-fixture effect clocks that carry a packed ARGB colour and an AcwMaster, unpack them into
 * float channels and a phase, and read or write themselves in a fixed binary field order. The
 * extension class sizes a byte buffer from DataCost, writes the clock count first and then each
 * record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.PixelMapper;

namespace Weltezo.Acw.Dfe.FadeProcessing
{
    [DataContract]
    public class EffectFixtureClock : IPixelMapBlend
    {
        [DataMember]
        public int FixtureId { get; set; }

        /// <summary>
        /// SurfaceId and BlendIndex both come from Master.Index, so they are not serialised and
        /// need Master to be set.
        /// </summary>
        public int SurfaceId => Master.Index;

        [DataMember]
        public AcwMaster Master { get; set; }
        [DataMember]
        public int EffectId { get; set; }

        /// <summary>
        /// The render clock value that will determine the "Phase" to use when rendering this effect
        /// </summary>
        public double Phase => (R + G + B)/3.0;

        [DataMember]
        public int Colour { set; get; }

        public int BlendIndex => SurfaceId;

        /// <summary>
        /// Each channel is one byte of Colour scaled to 0..1; for Colour 0x00FF8000, R is 1, G is
        /// 128/255 ≈ 0.502, B is 0, so Phase is about 0.501.
        /// </summary>
        public float A => ((Colour >> 24) & 0xFF) / 255.0f;
        public float R => ((Colour >> 16) & 0xFF) / 255.0f;
        public float G => ((Colour >> 8) & 0xFF) / 255.0f;
        public float B => (Colour & 0xFF) / 255.0f;

        public static int DataCost => (3 * sizeof(int)) + AcwMaster.DataCost;

        /// <summary>
        /// The field order here must match ReadData exactly: FixtureId, EffectId, Master, Colour.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(FixtureId);
            writer.Write(EffectId);
            writer.Write(Master);
            writer.Write(Colour);
        }

        public bool ReadData(BinaryReader reader)
        {
            try
            {
                FixtureId = reader.ReadInt32();
                EffectId = reader.ReadInt32();
                Master = reader.ReadAcwMaster();
                Colour = reader.ReadInt32();

                return true;
            }
            catch (EndOfStreamException)
            {
            }

            // A stream that ends partway through a record gives false, but fields read before the
            // end keep their new values.
            return false;
        }
    }

    public static class EffectFixtureClockExtensions
    {
        /// <summary>
        /// clocks is enumerated three times (two counts and the loop), so it must yield the same
        /// items each time.
        /// </summary>
        public static void ToStream( this IEnumerable<EffectFixtureClock> clocks, ref byte[] buffer )
        {
            // make sure buffer is right size
            var neededSize = clocks.SizeOf();

            // The buffer is resized only when its length differs, and the extra sizeof(int) holds
            // the leading count, so 3 clocks need 3 * DataCost + 4 bytes.
            if (buffer.Length != neededSize + sizeof(int))
                Array.Resize(ref buffer, neededSize + sizeof (int));
			var stream = new MemoryStream(buffer);
			var writer = new BinaryWriter(stream);
			writer.Write(clocks.Count());
            foreach (var clock in clocks)
                clock.WriteData(writer);
			stream.Dispose();
        }

        public static int SizeOf( this IEnumerable<EffectFixtureClock> clocks )
         {
             return clocks.Count() * EffectFixtureClock.DataCost;
         }
    }
}
