/*
 * A running checksum fed through the Update overloads, read from Value and restarted by Reset.
 */
namespace ICSharpCode.SharpZipLib.Checksums {

    internal interface IChecksum {
        long Value {
            get;
        }
        void Reset();
        void Update(int value);
        void Update(byte[] buffer);
        void Update(byte[] buffer, int offset, int count);
    }
}
