/*
 * Converts between Intel HEX text and addressed byte blocks. Read parses lines lazily and checks
 * each record's length and checksum. It keeps the upper address from type 02 and 04 records and
 * yields type 00 data records until a type 01 record; other types are skipped. Write emits data
 * records of up to 32 bytes, with an 04 record before them whenever the upper 16 address bits
 * change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace EllaRoHost
{
    /// <summary> Intel HEX files: the image a user gives the driver, and what a read writes back. </summary>
    public static class IntelHex
    {
        /// <summary> The data records of a file, by absolute address. </summary>
        public static IEnumerable<KeyValuePair<uint, byte[]>> Read(string path)
        {
            uint upper = 0;
            foreach (string line in File.ReadLines(path).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                if (line[0] != ':')
                    throw new InvalidDataException($"{path}: not an Intel HEX record: {line}");
                byte[] record = Enumerable.Range(0, (line.Length - 1) / 2).Select(i => byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber)).ToArray();
                // A record is count, two offset bytes, type, data and checksum, so it holds count
                // + 5 bytes, and all its bytes sum to 0 modulo 256: 01 0000 00 AB 54 sums to 0x100
                // and passes.
                if (record.Length < 5 || record.Length != record[0] + 5 || record.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
                    throw new InvalidDataException($"{path}: bad record length or checksum: {line}");
                uint offset = (uint)(record[1] << 8 | record[2]);
                byte[] data = record.Skip(4).Take(record[0]).ToArray();
                switch (record[3])
                {
                    case 0x00: yield return new KeyValuePair<uint, byte[]>(upper + offset, data); break;
                    case 0x01: yield break;
                    // Type 02 with data 12 00 gives a base of 0x12000; type 04 with 08 00 gives
                    // 0x08000000.
                    case 0x02: upper = (uint)(data[0] << 8 | data[1]) << 4; break;
                    case 0x04: upper = (uint)(data[0] << 8 | data[1]) << 16; break;
                }
            }
        }

        public static void Write(TextWriter writer, uint address, byte[] data)
        {
            // at >> 16 never reaches uint.MaxValue, so the first chunk always gets an 04 record.
            uint upper = uint.MaxValue;
            for (int index = 0; index < data.Length; index += 32)
            {
                uint at = address + (uint)index;
                if (at >> 16 != upper)
                {
                    upper = at >> 16;
                    writer.WriteLine(Record(0, 0x04, new[] { (byte)(upper >> 8), (byte)upper }));
                }
                writer.WriteLine(Record((ushort)at, 0x00, data.Skip(index).Take(Math.Min(32, data.Length - index)).ToArray()));
            }
        }

        public static void WriteEnd(TextWriter writer)
        {
            writer.WriteLine(Record(0, 0x01, new byte[0]));
        }

        private static string Record(ushort offset, byte type, byte[] data)
        {
            byte[] record = new[] { (byte)data.Length, (byte)(offset >> 8), (byte)offset, type }.Concat(data).ToArray();
            // This is the two's complement of the byte sum, so the record sums to 0 modulo 256, as
            // Read checks.
            byte checksum = (byte)(-record.Aggregate(0, (sum, b) => sum + b));
            return ":" + string.Concat(record.Concat(new[] { checksum }).Select(b => b.ToString("X2")));
        }
    }
}
