using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace HexInIt
{
    /// <summary>
    /// One Intel HEX record: byte count, 16-bit address, record type and data.
    /// </summary>
    public class IntelHexStructure
    {
        public ushort address;
        public byte type;
        public byte dataLen;
        public byte[] data = new byte[255];
    }

    /// <summary>
    /// Reads and writes Intel HEX records one line at a time, through a current record.
    /// </summary>
    public class IntelHex
    {
        private IntelHexStructure _record = new IntelHexStructure();

        // Reads the next line as one record and makes it the current record. Returns null at the
        // end of the stream, and throws for a line that is not a well-formed record with a right
        // checksum, so that a damaged file is not taken for a shorter one.
        public IntelHexStructure Read(StreamReader reader)
        {
            string line = reader.ReadLine();
            if (line == null)
            {
                return null;
            }
            if (line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
            {
                throw new FormatException("Not an Intel HEX record: " + line);
            }

            byte[] bytes = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new FormatException("Not an Intel HEX record: " + line);
                }
                sum += bytes[i];
            }
            if (bytes.Length != bytes[0] + 5 || sum != 0)
            {
                throw new FormatException("Not an Intel HEX record: " + line);
            }

            byte[] data = new byte[bytes[0]];
            Array.Copy(bytes, 4, data, 0, bytes[0]);
            NewRecord(bytes[3], (ushort)(bytes[1] << 8 | bytes[2]), data, bytes[0]);
            return _record;
        }

        // Makes a new current record from these values.
        public void NewRecord(byte type, ushort address, byte[] data, byte dataLen)
        {
            IntelHexStructure record = new IntelHexStructure();
            record.type = type;
            record.address = address;
            record.dataLen = dataLen;
            Array.Copy(data, record.data, dataLen);
            _record = record;
        }

        // Writes the current record as one line, with its checksum.
        public void Write(StreamWriter writer)
        {
            StringBuilder line = new StringBuilder(":");
            byte sum = 0;
            byte[] head = { _record.dataLen, (byte)(_record.address >> 8), (byte)_record.address, _record.type };
            foreach (byte b in head)
            {
                line.Append(b.ToString("X2"));
                sum += b;
            }
            for (int i = 0; i < _record.dataLen; i++)
            {
                line.Append(_record.data[i].ToString("X2"));
                sum += _record.data[i];
            }
            line.Append(((byte)(0x100 - sum)).ToString("X2"));
            writer.WriteLine(line.ToString());
        }
    }
}
