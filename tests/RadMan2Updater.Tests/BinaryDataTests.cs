/*
 * Tests BinaryData from Jalvanor.BinaryTool, as the viewer uses it. S-record streams parse into
 * merged segments with a header and a start address, and records with a bad checksum or record
 * count are rejected. Other bytes become one segment at address zero. Segments added directly
 * merge when they touch and are refused when they overlap, and TI-TXT output pads its lines to
 * sixteen bytes. The helpers build streams the way the package code builds them.
 */
using System;
using System.IO;
using System.Text;
using Jalvanor.BinaryTool;
using Xunit;

namespace RadMan2Updater.Tests
{
    public class BinaryDataTests
    {
        // Made with a capacity, then written, as FwUpdatePackage makes its streams.
        static MemoryStream Stream(byte[] bytes)
        {
            // Capacity equals length, so the stream's buffer holds exactly these bytes. The stream
            // is rewound after writing so a reader starts at the first byte.
            MemoryStream ms = new MemoryStream(bytes.Length);
            ms.Write(bytes, 0, bytes.Length);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        static MemoryStream Stream(string text)
        {
            // ASCII is enough because S-record text is only letters and hex digits.
            return Stream(Encoding.ASCII.GetBytes(text));
        }

        static byte[] Fill(int length, byte value)
        {
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
                data[i] = value;
            return data;
        }

        [Fact]
        public void SrecordsMergeIntoOneSegment()
        {
            BinaryData firmware = new BinaryData(Stream(TestPackage.Firmware));

            // The two 16-byte data records join into one 32-byte segment, and the printed end
            // 0x1020 is one past the last byte.
            Assert.Equal("Header: HDR\n    0x00001000 - 0x00001020  ( 32 bytes )\n", firmware.info());
            Assert.Equal((uint)0x1000, firmware.executionStartAddress);
            // This read spans the join between the two records and still returns one run of bytes.
            Assert.Equal(new byte[] { 14, 15, 16, 17 }, firmware.getAddress(0x100E, 4));
            // 0x101E + 4 runs two bytes past the end at 0x1020, so the read throws instead of
            // returning a short array.
            Assert.Throws<Exception>(() => firmware.getAddress(0x101E, 4));

            Assert.Equal("ABC", new BinaryData(Stream(TestPackage.Updater1)).getAddressAsString(0x200));

            // A stream over a byte array reads the same.
            Assert.Equal(firmware.info(), new BinaryData(new MemoryStream(Encoding.ASCII.GetBytes(TestPackage.Firmware))).info());

            // Comparing with null must work for both BinaryData and its nested cSegment type.
            BinaryData none = null;
            BinaryData.cSegment noSegment = null;
            Assert.True(none == null && none != firmware && noSegment == null);
        }

        [Fact]
        public void BadRecordsThrow()
        {
            // Changing only the last byte of a data record leaves its checksum wrong.
            string wrongChecksum = TestPackage.Firmware.Replace("1E1F54", "1E1F55");
            Assert.Throws<Exception>(() => new BinaryData(Stream(wrongChecksum)));

            // The S5 record counts the data records, and the firmware has two. The new record
            // claims three but carries a matching checksum, so only the count is wrong.
            string wrongCount = TestPackage.Firmware.Replace("S5030002FA", "S5030003F9");
            Assert.Throws<Exception>(() => new BinaryData(Stream(wrongCount)));
        }

        [Fact]
        public void OtherDataIsOneBinarySegmentAtZero()
        {
            // These bytes are not S-record text and are expected back as a single segment starting
            // at address 0.
            BinaryData data = new BinaryData(Stream(new byte[] { 0xFF, 1, 2, 3 }));

            Assert.Equal(1, data.numberOfSegments);
            Assert.Equal(new byte[] { 0xFF, 1, 2, 3 }, data.getAddress(0, 4));

            // A stream with spare capacity gives only the bytes written.
            MemoryStream grown = new MemoryStream();
            // A default MemoryStream grows past 4 bytes when written, and it is not rewound here.
            // A maximumAddress of 4 shows that only the written length is read.
            grown.Write(new byte[] { 0xFF, 1, 2, 3 }, 0, 4);
            Assert.Equal((uint)4, new BinaryData(grown).maximumAddress);
        }

        [Fact]
        public void AdjacentBlocksMerge()
        {
            BinaryData data = new BinaryData();
            // Blocks are added out of order: 0x1000 + 32 meets 0x1020 and 0x1020 + 16 meets
            // 0x1030, so all three join from 0x1000 to 0x1038.
            data.AddSegment(0x1020, Fill(16, 0xBB));
            data.AddSegment(0x1030, Fill(8, 0xCC));
            data.AddSegment(0x1000, Fill(32, 0xAA));

            Assert.Equal(1, data.numberOfSegments);
            Assert.Equal((uint)0x1000, data.minimumAddress);
            Assert.Equal((uint)0x1038, data.maximumAddress);
            Assert.Equal(Fill(32, 0xAA), data.getAddress(0x1000, 32));
            Assert.Equal(Fill(16, 0xBB), data.getAddress(0x1020, 16));
            Assert.Equal(Fill(8, 0xCC), data.getAddress(0x1030, 8));
        }

        [Fact]
        public void OverlapsThrow()
        {
            BinaryData data = new BinaryData();
            // Occupies 0x1010 up to 0x1020.
            data.AddSegment(0x1010, Fill(16, 0xBB));

            // These cover 0x1008–0x1020 (tail), 0x1000–0x1030 (whole) and 0x1018–0x101C (inside);
            // each throws, and the count below shows nothing was kept.
            Assert.Throws<Exception>(() => data.AddSegment(0x1008, new byte[24]));
            Assert.Throws<Exception>(() => data.AddSegment(0x1000, new byte[48]));
            Assert.Throws<Exception>(() => data.AddSegment(0x1018, new byte[4]));
            Assert.Equal(1, data.numberOfSegments);
        }

        [Fact]
        public void TiTxtPadsShortLines()
        {
            BinaryData data = new BinaryData();
            // Five bytes fill one line padded with zeros to 16; twenty bytes give a full line and
            // then 4 bytes plus twelve zeros.
            data.AddSegment(0x2000, new byte[] { 1, 2, 3, 4, 5 });
            byte[] twenty = new byte[20];
            for (int i = 0; i < twenty.Length; i++)
                twenty[i] = (byte)(0x10 + i);
            data.AddSegment(0x3000, twenty);

            Assert.Equal(
                "@2000\n01 02 03 04 05 00 00 00 00 00 00 00 00 00 00 00 \n" +
                "@3000\n10 11 12 13 14 15 16 17 18 19 1A 1B 1C 1D 1E 1F \n20 21 22 23 00 00 00 00 00 00 00 00 00 00 00 00 \n",
                data.as_ti_txt());
        }
    }
}
