// Stand-in for ThumbDBLib, a reader of the Thumbs.db files that Windows leaves in picture folders; it is neither in
// the repository nor served. Written from the caller in 041 ImageImportSelector: open a Thumbs.db and get a file's
// thumbnail (JPEG bytes) by the file's name. A Thumbs.db is a compound file: its "Catalog" stream lists the
// thumbnails by id and file name, and each thumbnail is a stream named by its id's digits reversed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ThumbDBLib
{
    public class ThumbDB
    {
        private const uint LastSector = 0xFFFFFFFA;
        private readonly byte[] file;
        private readonly int sectorSize;
        private readonly int miniSectorSize;
        private readonly uint miniStreamCutoff;
        private readonly uint[] fat;
        private readonly uint[] miniFat;
        private readonly byte[] miniStream;
        private readonly Dictionary<string, (uint Start, long Size)> streams = new Dictionary<string, (uint, long)>();
        private readonly Dictionary<string, int> catalog = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public ThumbDB(string path)
        {
            file = File.ReadAllBytes(path);
            if (file.Length < 512 || BitConverter.ToUInt64(file, 0) != 0xE11AB1A1E011CFD0)
                throw new InvalidDataException("Not a compound file: " + path);
            sectorSize = 1 << BitConverter.ToUInt16(file, 0x1E);
            miniSectorSize = 1 << BitConverter.ToUInt16(file, 0x20);
            miniStreamCutoff = BitConverter.ToUInt32(file, 0x38);

            // The FAT's own sectors: the first 109 are listed in the header, the rest in the DIFAT chain.
            var fatSectors = Enumerable.Range(0, 109).Select(i => BitConverter.ToUInt32(file, 0x4C + 4 * i)).ToList();
            int perDifatSector = sectorSize / 4 - 1;
            for (uint sector = BitConverter.ToUInt32(file, 0x44), left = BitConverter.ToUInt32(file, 0x48); left > 0 && sector < LastSector; left--)
            {
                fatSectors.AddRange(Enumerable.Range(0, perDifatSector).Select(i => BitConverter.ToUInt32(file, SectorOffset(sector) + 4 * i)));
                sector = BitConverter.ToUInt32(file, SectorOffset(sector) + 4 * perDifatSector);
            }
            fat = fatSectors.Take((int)BitConverter.ToUInt32(file, 0x2C))
                .SelectMany(sector => Enumerable.Range(0, sectorSize / 4).Select(i => BitConverter.ToUInt32(file, SectorOffset(sector) + 4 * i)))
                .ToArray();

            // Directory entries are 128 bytes: UTF-16 name, name length, type (2 stream, 5 root), start, size.
            byte[] directory = Read(BitConverter.ToUInt32(file, 0x30), long.MaxValue, false);
            (uint Start, long Size) root = (LastSector, 0);
            for (int entry = 0; entry + 128 <= directory.Length; entry += 128)
            {
                int nameLength = BitConverter.ToUInt16(directory, entry + 0x40);
                var item = (BitConverter.ToUInt32(directory, entry + 0x74), (long)BitConverter.ToUInt32(directory, entry + 0x78));
                if (directory[entry + 0x42] == 5)
                    root = item;
                else if (directory[entry + 0x42] == 2 && nameLength >= 2)
                    streams[Encoding.Unicode.GetString(directory, entry, nameLength - 2)] = item;
            }
            miniFat = ToUInts(Read(BitConverter.ToUInt32(file, 0x3C), long.MaxValue, false));
            miniStream = Read(root.Start, root.Size, false);

            // Catalog: a header (its length, a version, the count), then per thumbnail its entry length, id,
            // a time and the file name (UTF-16, ended by a null).
            byte[] entries = ReadStream("Catalog") ?? throw new InvalidDataException("No catalog in " + path);
            int position = BitConverter.ToUInt16(entries, 0);
            for (uint count = BitConverter.ToUInt32(entries, 4); count > 0 && position + 16 <= entries.Length; count--)
            {
                int length = (int)BitConverter.ToUInt32(entries, position);
                int end = position + 16;
                while (end + 1 < Math.Min(position + length, entries.Length) && (entries[end] | entries[end + 1]) != 0)
                    end += 2;
                catalog[Encoding.Unicode.GetString(entries, position + 16, end - position - 16)] = BitConverter.ToInt32(entries, position + 4);
                if (length <= 0)
                    break;
                position += length;
            }
        }

        /// <summary>
        /// The thumbnail's image bytes, or null when the catalog has no entry for the file.
        /// </summary>
        public byte[] GetThumbData(string fileName)
        {
            if (!catalog.TryGetValue(fileName, out int id))
                return null;
            byte[] data = ReadStream(new string(id.ToString().Reverse().ToArray()));
            if (data == null || data.Length < 4)
                return null;
            // The stream starts with a header whose first four bytes give its length; the image follows it.
            int header = (int)BitConverter.ToUInt32(data, 0);
            return data.Skip(header).ToArray();
        }

        private byte[] ReadStream(string name)
        {
            return streams.TryGetValue(name, out var stream) ? Read(stream.Start, stream.Size, stream.Size < miniStreamCutoff) : null;
        }

        private int SectorOffset(uint sector)
        {
            // Sector 0 follows the header, which takes one sector.
            return (int)(sector + 1) * sectorSize;
        }

        /// <summary>
        /// Follows a chain of sectors (or of mini sectors in the mini stream) for up to size bytes.
        /// </summary>
        private byte[] Read(uint start, long size, bool mini)
        {
            var table = mini ? miniFat : fat;
            int unit = mini ? miniSectorSize : sectorSize;
            var result = new MemoryStream();
            for (uint sector = start, steps = 0; sector < LastSector && result.Length < size && steps <= table.Length; sector = table[sector], steps++)
            {
                int offset = mini ? (int)sector * unit : SectorOffset(sector);
                result.Write(mini ? miniStream : file, offset, (int)Math.Min(unit, size - result.Length));
                if (sector >= table.Length)
                    break;
            }
            return result.ToArray();
        }

        private static uint[] ToUInts(byte[] bytes)
        {
            return Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToUInt32(bytes, 4 * i)).ToArray();
        }
    }
}
