/*
 * Combines two hash codes by rotating the first left five bits, adding the original, then XOR-ing
 * the second.
 */
namespace Weltezo.General.Utilities.Numerics.Hashing
{
    internal static class HashHelpers
    {
        public static int Combine(int h1, int h2)
        {
            uint rol5 = ((uint)h1 << 5) | ((uint)h1 >> 27);

            return ((int)rol5 + h1) ^ h2;
        }
    }
}
