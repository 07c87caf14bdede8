/*
 * Tests IntelHex on in-memory streams: Read must reject malformed lines, and a record that is
 * read, or built with NewRecord, must come back from Write as the same text with a right checksum.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using HexInIt;
using Xunit;

namespace PelrebexDownloader.Tests
{
    public class IntelHexTests
    {
        static StreamReader Reader(string text)
        {
            return new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text)));
        }

        static string Written(IntelHex hex)
        {
            MemoryStream stream = new MemoryStream();
            using (StreamWriter writer = new StreamWriter(stream))
            {
                hex.Write(writer);
            }
            // Disposing the writer flushes it; ToArray still works on the closed stream, and
            // TrimEnd drops the line ending.
            return Encoding.ASCII.GetString(stream.ToArray()).TrimEnd();
        }

        [Theory]
        [InlineData(":04001000AA5500FFEF")]   // wrong checksum
        [InlineData("04001000AA5500FFEE")]    // no colon
        [InlineData(":05001000AA5500FFEE")]   // byte count does not fit the line
        [InlineData(":04001000AA5500FGEE")]   // not a hex digit
        public void ReadThrowsForALineThatIsNotARecord(string line)
        {
            Assert.Throws<FormatException>(() => new IntelHex().Read(Reader(line + "\n")));
        }

        [Fact]
        public void ReadThenWriteGivesTheRecordBack()
        {
            IntelHex hex = new IntelHex();
            StreamReader reader = Reader(":04001000aa5500ffee\n");
            IntelHexStructure record = hex.Read(reader);

            Assert.Equal(0x0010, record.address);
            Assert.Equal(0, record.type);
            Assert.Equal(4, record.dataLen);
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x00, 0xFF }, record.data.Take(4));
            // Lower-case digits are read but written in upper case: 04+00+10+00+AA+55+00+FF =
            // 0x212, whose low byte 0x12 gives 0x100 - 0x12 = 0xEE.
            Assert.Equal(":04001000AA5500FFEE", Written(hex));
            Assert.Null(hex.Read(reader));
        }

        [Fact]
        public void NewRecordThenWriteComputesTheChecksum()
        {
            IntelHex hex = new IntelHex();
            hex.NewRecord(0, 0x0100, new byte[] { 1, 2, 3 }, 3);
            // 03+01+00+00+01+02+03 = 0x0A, so the checksum is 0x100 - 0x0A = 0xF6.
            Assert.Equal(":03010000010203F6", Written(hex));
        }
    }
}
