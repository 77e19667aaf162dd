/*
 * Produces repeatable pseudo-random numbers by MD5-hashing a fixed seed together with an offset,
 * so equal seed and offset always give equal values.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Weltezo.Titan.PixelMapper.Engine
{
    public class EffectRandom
    {
        protected const int TimeSpanMask = 0x12;
        protected const int TimeSpanMaskBits = unchecked((int) 0xfffc0000);
        protected readonly byte[] Seed;
        public EffectRandom(int seed)
        {
            Seed = BitConverter.GetBytes(seed);
        }

        /// <summary>
        /// Ticks are truncated to an int and masked, then XORed with the use in bits 8 to 15 and
        /// the low byte of userId.
        /// </summary>
        public double GetDeterministicRandom(TimeSpan atTime, RandomnessUse randomnessUse, int userId)
        {
            return GetDeterministicRandom(((int)atTime.Ticks & TimeSpanMaskBits) ^ (((byte)randomnessUse << 8) | (byte)userId));
        }

        public double GetDeterministicRandom(int randomOffset)
        {
            byte[] randomSeedBytes = Seed.Concat(BitConverter.GetBytes(randomOffset)).ToArray();
            byte[] hashed;
            using (MD5 md5Hash = MD5.Create())
            {
                hashed = md5Hash.ComputeHash(randomSeedBytes);
            }

            if (hashed == null || hashed.Length != (128 / 8))
            {
                return 0;
            }

            // Reads the first four hash bytes as an int, giving a value from just below -1 up to
            // 1.
            return BitConverter.ToInt32(hashed,0) / (double)int.MaxValue;
        }

    }
}
