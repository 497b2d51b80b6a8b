using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Jalvanor.BinaryTool
{
    /// <summary>
    /// Memory image held as segments sorted by address. AddSegment rejects overlaps and merges a
    /// block into a segment it touches.
    /// </summary>
    class BinaryData
    {
        public class cSegment
        {
            public uint address;
            public byte[] data;
            public override bool Equals(object obj)
            {
                // If parameter is null return false.
                cSegment p = obj as cSegment;
                // Cast to object so the null test does not call the overloaded == operator, which
                // would recurse.
                if ((object)p == null)
                    return false;
                if (this.address != p.address)
                    return false;
                if (this.data.Length != p.data.Length)
                    return false;
                for (int i = 0, len = this.data.Length; i < len; ++i)
                {
                    if (this.data[i] != p.data[i])
                        return false;
                }

                // Return true if the fields match:
                return true;
            }
            /// <summary>
            /// Two nulls are equal, and a null is not equal to a segment.
            /// </summary>
            public static bool operator ==(cSegment x, cSegment y)
            {
                if ((object)x == null)
                    return (object)y == null;
                return x.Equals(y);
            }
            public string info()
            {
                // The end address is exclusive. For example, address 0x1000 with 16 bytes prints
                // 0x00001000 - 0x00001010.
                return "    0x" + this.address.ToString("X8") + " - 0x" + (this.address + this.data.Length).ToString("X8") + "  ( " + this.data.Length.ToString() + " bytes )";
            }
            public static bool operator !=(cSegment x, cSegment y)
            {
                return !(x == y);
            }
            /// <summary>
            /// A constant keeps equal segments hashing equally. All segments then share one hash
            /// bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return 0;
            }
            /// <summary>
            /// Split a segment of data into smaller chunks of requested size and alignment.
            /// </summary>
            /// <param name="size"></param>
            /// <param name="alignment"></param>
            /// <returns></returns>
            public cSegment[] chunks(uint size = 32, uint alignment = 1)
            {
                // Alignment 0 throws DivideByZeroException here. The default alignment of 1
                // accepts any size and address.
                if ((size % alignment) != 0)
                    throw (new Exception("Size " + size.ToString() + "is not a multiple of alignment " + alignment.ToString()));
                if ((address % alignment) != 0)
                    throw (new Exception("Address " + address.ToString() + "is not a multiple of alignment " + alignment.ToString()));
                // Rounds up. For example, 40 bytes in 16-byte chunks gives 2 + 1 = 3 chunks.
                uint numberOfChunks = (uint)data.Length / size;
                if ((data.Length % size) != 0)
                    numberOfChunks += 1;
                uint initialUnaligned = address % alignment;
                uint initialAlignment = 0;
                cSegment[] chunklist = new cSegment[numberOfChunks];
                long index = 0;
                if (initialUnaligned != 0)
                {
                    initialAlignment = alignment - initialUnaligned;
                    chunklist[0] = new cSegment();
                    chunklist[0].address = address;
                    chunklist[0].data = new byte[initialAlignment];
                    Array.Copy(this.data, 0, chunklist[0].data, 0, initialAlignment);
                    index = initialAlignment;
                }
                else
                {
                    chunklist[0] = new cSegment();
                    chunklist[0].address = address;
                    chunklist[0].data = new byte[size];
                    // The first chunk copies at most size bytes, like the later ones, so a
                    // shorter segment is padded with zeros. Empty data fails on chunklist[0].
                    Array.Copy(this.data, 0, chunklist[0].data, 0, Math.Min(this.data.Length, size));
                    index = size;
                }
                for (int i = 1; i < numberOfChunks; i++)
                {
                    chunklist[i] = new cSegment();
                    chunklist[i].address = (uint)(address + index);
                    chunklist[i].data = new byte[size];
                    // The last chunk copies only the bytes that remain, but its array is still
                    // size long. With 40 bytes, the third chunk holds 8 data bytes followed by 8
                    // zeros.
                    Array.Copy(this.data, index, chunklist[i].data, 0, (this.data.Length - index) < size ? (this.data.Length - index) : size);
                    index += size;
                }
                return chunklist;
            }
        }
        public List<cSegment> lSegments;
        public string header;
        public uint executionStartAddress;
        private bool validExecutionStartAddress;
        /// <summary>
        /// Binary Data constructor
        /// </summary>
        public BinaryData()
        {
            lSegments = new List<cSegment>();
            header = string.Empty;
            executionStartAddress = 0;
            validExecutionStartAddress = false;
        }
        /// <summary>
        /// Binary Data constructor
        /// </summary>
        /// <param name="filename">filename of the file to be read</param>
        public BinaryData(string filename)
        {
            lSegments = new List<cSegment>();
            Add(filename);
        }
        /// <summary>
        /// Binary Data constructor
        /// </summary>
        /// <param name="filestream">filebuffer of the file to be read</param>
        public BinaryData(MemoryStream filestream)
        {
            lSegments = new List<cSegment>();
            Add(filestream);
        }
        /// <summary>
        /// Binary Data constructor
        /// </summary>
        /// <param name="filename">filename of the file to be read</param>
        public BinaryData(string filename, uint offset)
        {
            lSegments = new List<cSegment>();
            AddBinary(filename, offset);
        }
        /// <summary>
        /// overloaded equality checker
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            BinaryData p = obj as BinaryData;
            if ((object)p == null)
                return false;
            // Cheap checks come first. Segments are kept sorted by address, so comparing them
            // pairwise by index is enough.
            if (this.numberOfSegments != p.numberOfSegments)
                return false;
            if (this.minimumAddress != p.minimumAddress)
                return false;
            if (this.maximumAddress != p.maximumAddress)
                return false;
            for (int idx = 0; idx < this.numberOfSegments; idx++)
            {
                if (this.lSegments[idx] != p.lSegments[idx])
                    return false;
            }

            // Return true if the fields match:
            return true;
        }
        /// <summary>
        /// overloaded equality operator
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator ==(BinaryData x, BinaryData y)
        {
            if ((object)x == null)
                return (object)y == null;
            return x.Equals(y);
        }
        /// <summary>
        /// overloaded inequality operator
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator !=(BinaryData x, BinaryData y)
        {
            return !(x == y);
        }
        /// <summary>
        /// overadd hash get 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return 0;
        }
        /// <summary>
        /// reading text lines from file stream
        /// </summary>
        /// <param name="filestream">filestream to be read</param>
        /// <returns></returns>
        private string[] ReadAllLines(MemoryStream filestream)
        {
            char[] seperator = { '\n' };
            // ToArray returns only the Length bytes written, whatever the buffer's capacity.
            // Encoding.Default is the system ANSI code page.
            string filecontent = System.Text.Encoding.Default.GetString(filestream.ToArray());

            // Splits on '\n' only, so lines may keep a trailing '\r'. unpack_srec ignores text
            // after the checksum, so S-record parsing still works.
            return filecontent.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// this methdo adds the contend of the file stream. It is considered a s19 file, if the first
        /// line is starting with an 'S'. Else, it is interpreted as binary file.
        /// </summary>
        /// <param name="filestream"></param>
        public void Add(MemoryStream filestream)
        {
            string[] lines = ReadAllLines(filestream);
            // Only the first line decides the format. If it parses with a correct checksum, every
            // line must be a valid record, or AddSrec throws.
            if (is_srec(lines[0]))
            {
                // ascii file
                AddSrec(lines);
            }
            else
            {
                // The binary path loads at address 0.
                AddBinary(filestream, 0);
            }
        }
        /// <summary>
        /// this method adds the contend of the file specified in parameter filename. It is considered a s19 file, if the first
        /// line is starting with an 'S'. Else, it is interpreted as binary file.
        /// </summary>
        /// <param name="filename"></param>
        public void Add(string filename)
        {
            // Reads the file as text first, even if it turns out to be binary. An empty file has
            // no lines[0].
            string[] lines = File.ReadAllLines(filename);
            if (is_srec(lines[0]))
            {
                // ascii file
                AddSrec(lines);
            }
            else
            {
                AddBinary(filename, 0);
            }
        }

        /// <summary>
        /// True only if the line parses completely, including its checksum. Any exception means
        /// false.
        /// </summary>
        public bool is_srec(string firstLine)
        {
            bool bret = true;
            try
            {
                s37_Record record = new s37_Record();
                record.unpack_srec(firstLine);
            }
            catch
            {
                bret = false;
            }
            return bret;
        }
        /// <summary>
        /// Added another s-record block!
        /// </summary>
        public class s37_Record
        {
            public byte type;
            public byte width;
            public uint address;
            public byte[] data;
            /// <summary>
            /// Sums each pair of hex digits as a byte, wrapping at 256, then takes the ones'
            /// complement. For example, bytes 03 00 00 sum to 0x03, giving checksum 0xFC. hexstr
            /// must have an even length.
            /// </summary>
            public byte crc_srec(string hexstr)
            {
                byte checksum = 0;
                for (int i = 0; i < hexstr.Length; i += 2)
                {
                    checksum += System.Convert.ToByte(hexstr.Substring(i, 2), 16);
                }
                // make it a byte!
                checksum &= 0xff;
                // complement
                checksum ^= 0xff;
                return checksum;
            }
            /// <summary>
            /// The layout is 'S', a type digit, a two-hex-digit byte count, an address of width hex
            /// digits, the data and a checksum. The count covers address, data and checksum bytes.
            /// </summary>
            public void unpack_srec(string record)
            {
                if (record.Length < 6)
                {
                    throw new Exception("Record '" + record + "' too short");
                }
                if (record[0] != 'S')
                {
                    throw new Exception("Record '" + record + "' not starting with an 'S'");
                }
                byte size = System.Convert.ToByte(record.Substring(2, 2), 16);
                // The type is a single decimal digit. A non-digit throws FormatException.
                type = System.Convert.ToByte(record.Substring(1, 1));
                // width is in hex characters: 4, 6 or 8 for 2, 3 or 4 address bytes. Type 4 is
                // rejected.
                switch (type)
                {
                    case 0: width = 4; break;       // S0
                    case 1: width = 4; break;       // S1
                    case 2: width = 6; break;       // S2
                    case 3: width = 8; break;       // S3 
                    case 5: width = 4; break;       // S5
                    case 6: width = 6; break;       // S6
                    case 7: width = 8; break;       // S7
                    case 8: width = 6; break;       // S8 
                    case 9: width = 4; break;       // S9 
                    default:
                        throw new Exception("Expected record type 0..3 or 5..9, but got '" + type + "'");
                }
                int text_data = 4 + width;
                // Example: an S1 record with count 0x13 (19) has its checksum at 4 + 38 - 2 = 40,
                // and 38 - 4 - 2 = 32 data characters, which is 16 bytes.
                int test_checksum = 4 + 2 * size - 2;
                address = System.Convert.ToUInt32(record.Substring(4, width), 16);
                // A line shorter than its count implies makes Substring throw
                // ArgumentOutOfRangeException.
                string text = record.Substring(text_data, 2 * size - width - 2);
                data = new byte[text.Length / 2];
                for (int i = 0; i < text.Length; i += 2)
                {
                    data[i / 2] = System.Convert.ToByte(text.Substring(i, 2), 16);
                }
                byte record_cs = System.Convert.ToByte(record.Substring(test_checksum, 2), 16);
                // The checksum covers the count, address and data characters, from index 2 up to
                // the checksum itself.
                byte calc_cs = crc_srec(record.Substring(2, test_checksum - 2));
                if (record_cs != calc_cs)
                {
                    throw new Exception("Expected crc '" + calc_cs.ToString("X2") + "' in record " + record + ", but got '" + record_cs.ToString("X2") + "'");
                }
            }
        }
        /// <summary>
        /// see add srec
        /// </summary>
        /// <param name="lines"></param>
        public void AddSrec(string[] lines)
        {
            // One record object is reused, and every line overwrites its fields. A bad line throws
            // partway through, and segments added before it remain.
            s37_Record record = new s37_Record();
            uint recCountActual = 0;
            foreach (string line in lines)
            {
                record.unpack_srec(line);
                switch (record.type)
                {
                    case 0:
                        // A later S0 record replaces the header.
                        header = System.Text.Encoding.UTF8.GetString(record.data, 0, record.data.Length);
                        break;
                    case 1:
                    case 2:
                    case 3:
                        AddSegment(record.address, record.data);
                        // Only data records are counted, for the S5/S6 check.
                        recCountActual++;
                        break;
                    case 5:
                    case 6:
                        // An S5/S6 address field holds the number of data records. It is compared
                        // with the count read so far, not with the file total.
                        if (record.address != recCountActual)
                        {
                            throw new Exception("Invalid count of data lines detected");
                        }
                        break;
                    case 7:
                    case 8:
                    case 9:
                        // A later S7/S8/S9 record replaces the start address.
                        executionStartAddress = record.address;
                        validExecutionStartAddress = true;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Add a segment of binary data to the list of data. This method checks for overlapping and will make sure it does not happen. If overlapping occurs, an exeception is thrown.
        /// </summary>
        /// <param name="addr">start address of the data segment</param>
        /// <param name="data">data of the segmehzt</param>
        public void AddSegment(uint addr, byte[] data)
        {
            // If the new block ends exactly where a segment starts, that is not an overlap, so the
            // merge cases below can handle adjacent blocks.
            if (isOverlap(addr, (uint)data.Length))
            {
                throw new Exception("Overlapping memory areas");
            }

            // Front is the segment that starts where the new block ends. Back is the segment that
            // ends where the new block starts.
            int indexExtendSegFront = indexExtendSegmentFront(addr, (uint)data.Length);
            int indexExtendSegBack = indexExtendSegmentBack(addr, (uint)data.Length);

            if (indexExtendSegFront < 0 && indexExtendSegBack >= 0)
            {
                // extend upper area
                int oldlength = lSegments[indexExtendSegBack].data.Length;
                // Example: a segment at 0x1000 with 16 bytes plus a block at 0x1010 with 8 bytes
                // becomes one segment at 0x1000 with 24 bytes.
                Array.Resize(ref lSegments[indexExtendSegBack].data, lSegments[indexExtendSegBack].data.Length + data.Length);
                Array.Copy(data, 0, lSegments[indexExtendSegBack].data, oldlength, data.Length);
            }
            else if (indexExtendSegFront >= 0 && indexExtendSegBack < 0)
            {
                // extend lower area
                byte[] tmpData = lSegments[indexExtendSegFront].data;
                Array.Resize(ref lSegments[indexExtendSegFront].data, lSegments[indexExtendSegFront].data.Length + data.Length);
                Array.Copy(data, 0, lSegments[indexExtendSegFront].data, 0, data.Length);
                Array.Copy(tmpData, 0, lSegments[indexExtendSegFront].data, data.Length, tmpData.Length);
                lSegments[indexExtendSegFront].address = addr;
            }
            else if (indexExtendSegBack >= 0 && indexExtendSegFront >= 0)
            {
                // A block that exactly fills the gap between two segments is rejected instead of
                // joining them.
                throw new Exception("Not supported yet");
            }
            else
            {
                cSegment segment = new cSegment();
                segment.address = addr;
                // The segment keeps the caller's array itself, not a copy.
                segment.data = data;
                lSegments.Add(segment);
            }
            // Re-sorted after every add, so segments stay in address order for Equals and the
            // outputs.
            lSegments.Sort(delegate(cSegment x, cSegment y)
            {
                return x.address.CompareTo(y.address);
            });
        }
        /// <summary>
        /// Adds some binary data to the list of data
        /// </summary>
        /// <param name="filestream">filestream of the file to be read</param>
        /// <param name="offset">load address of the file</param>
        public void AddBinary(MemoryStream filestream, uint offset = 0)
        {
            // The segment holds the stream's Length bytes, not its spare capacity.
            AddSegment(offset, filestream.ToArray());
        }
        /// <summary>
        /// Adds some binary data to the list of data
        /// </summary>
        /// <param name="filename">filename of the file to be read</param>
        /// <param name="offset">load address of the file</param>
        public void AddBinary(string filename, uint offset = 0)
        {
            AddSegment(offset, File.ReadAllBytes(filename));
        }
        /// <summary>
        /// Get the number of segments in the data
        /// </summary>
        public int numberOfSegments { get { return lSegments.Count; } }
        /// <summary>
        /// returns the maximum address of the whole data set.
        /// </summary>
        public uint maximumAddress
        {
            get
            {
                // The end is exclusive. An empty set gives 0.
                uint maximumAddress = 0;
                foreach (cSegment segment in lSegments)
                {
                    if ((segment.address + segment.data.Length) > maximumAddress)
                        maximumAddress = (uint)(segment.address + segment.data.Length);
                }
                return maximumAddress;
            }
        }
        /// <summary>
        /// returns the index of the sergment, that is given by the address and the size in the parameter list
        /// </summary>
        /// <param name="addr">address of the area</param>
        /// <param name="size">size of the area</param>
        /// <returns></returns>
        public int indexSegment(uint addr, uint size)
        {
            for (int idx = 0; idx < lSegments.Count; idx++)
            {
                // Returns the one segment that fully holds [addr, addr + size), since segments
                // never overlap.
                if (addr >= lSegments[idx].address && (addr + size) <= (lSegments[idx].address + lSegments[idx].data.Length))
                    return idx;
            }
            return -1;
        }
        /// <summary>
        /// this method checks, if an area given by the address and the size is possible to extend at the back
        /// of a block.
        /// </summary>
        /// <param name="addr">address of the area</param>
        /// <param name="size">size of the area</param>
        /// <returns></returns>
        public int indexExtendSegmentBack(uint addr, uint size)
        {
            for (int idx = 0; idx < lSegments.Count; idx++)
            {
                if ((addr) == (lSegments[idx].address + lSegments[idx].data.Length))
                    return idx;
            }
            return -1;
        }
        /// <summary>
        /// this method checks, if an area given by the address and the size is possible to extend at the front
        /// of a block.
        /// </summary>
        /// <param name="addr">address of the area</param>
        /// <param name="size">size of the area</param>
        /// <returns></returns>
        public int indexExtendSegmentFront(uint addr, uint size)
        {
            for (int idx = 0; idx < lSegments.Count; idx++)
            {
                if ((addr + size) == (lSegments[idx].address))
                    return idx;
            }
            return -1;
        }
        /// <summary>
        /// Checks the overlapping of a memory area with already existing blocks of memory
        /// </summary>
        /// <param name="addr">address</param>
        /// <param name="size">size</param>
        /// <returns>true = overlap detected, false = no overlap detected</returns>
        public bool isOverlap(uint addr, uint size)
        {
            foreach (cSegment segment in lSegments)
            {
                // check front border
                if (addr >= segment.address && addr < (segment.address + segment.data.Length))
                {
                    return true;
                }
                // check back border: the block ends after the segment's start and starts before its end
                if ((addr + size) > segment.address && addr < (segment.address + segment.data.Length))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// returns the minimum address of the data set
        /// </summary>
        public uint minimumAddress
        {
            get
            {
                // An empty set gives uint.MaxValue.
                uint minimumAddress = uint.MaxValue;
                foreach (cSegment segment in lSegments)
                {
                    if (segment.address < minimumAddress)
                        minimumAddress = segment.address;
                }
                return minimumAddress;
            }
        }
        /// <summary>
        /// gets the content of a certain address of the data set. It is checked, if the address is in the sset and an exception if thrown when it is not.
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public string getAddressAsString(uint addr)
        {
            int addrIndex = indexSegment(addr, 1);
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            string content = string.Empty;
            // If addr is in no segment, the index is -1 and this indexer throws
            // ArgumentOutOfRangeException.
            int startIndex = (int)(addr - lSegments[addrIndex].address);
            // Reads up to the first zero byte. With no zero before the segment ends, the result is
            // an empty string.
            for (int i = startIndex; i < lSegments[addrIndex].data.Length; i++)
            {
                if (lSegments[addrIndex].data[i] == 0)
                {
                    content = asciiEncoding.GetString(lSegments[addrIndex].data, startIndex, i - startIndex);
                    break;
                }
            }
            return content;
        }
        /// <summary>
        /// returns the content of a certain area
        /// </summary>
        /// <param name="addr">address</param>
        /// <param name="size">size</param>
        /// <returns>data</returns>
        public byte[] getAddress(uint addr, uint size)
        {
            byte[] data = new byte[size];
            // Adjacent blocks are merged on add, so a contiguous range is found only if it lies
            // within one segment.
            int segmentIndex = indexSegment(addr, size);
            if (segmentIndex < 0)
            {
                throw new Exception("Adress not found in binary data");
            }
            Array.Copy(lSegments[segmentIndex].data, addr - lSegments[segmentIndex].address, data, 0, size);
            return data;
        }
        /// <summary>
        /// returns a well formatted string with all sorts of information about the content
        /// </summary>
        /// <returns></returns>
        public string info()
        {
            string outString = string.Empty;
            outString += @"Header: " + header + "\n";
            foreach (cSegment segment in lSegments)
            {
                outString += segment.info() + "\n";
            }
            return outString;
        }
        /// <summary>
        /// returns the content of a binary data in TI txt format.
        /// </summary>
        /// <returns></returns>
        public string as_ti_txt()
        {
            string outString = string.Empty;
            foreach (cSegment segment in lSegments)
            {
                // The address has at least four hex digits and more for higher addresses.
                outString += "@" + segment.address.ToString("X4") + "\n";
                // Lines are 16 bytes, and a short last line is padded with zeros by chunks.
                foreach (cSegment actLine in segment.chunks(16))
                {
                    foreach (byte actByte in actLine.data)
                    {
                        outString += actByte.ToString("X2") + " ";
                    }
                    outString += "\n";
                }
            }
            return outString;
        }
    }
}
