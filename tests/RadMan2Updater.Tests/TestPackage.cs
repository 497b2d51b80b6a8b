/*
 * Builds update packages for tests. Each Write makes a fresh temp folder and writes UpdateMeta.xml
 * with the checksum, device type, entry names, updater version and minimum version. It then adds
 * five entries and returns the zip path. Optional parameters change one piece at a time, so the
 * stored checksum stops matching or the metadata stops parsing.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace RadMan2Updater.Tests
{
    /// <summary>
    /// Writes update packages as the README describes them into a temp folder.
    /// </summary>
    static class TestPackage
    {
        /// <summary>
        /// The name is part of the hash, so writing under another name invalidates Checksum.
        /// </summary>
        public const string FileName = "RM2_Update.zip";

        public const string Firmware =
            "S00600004844521B\n" +
            "S1131000000102030405060708090A0B0C0D0E0F64\n" +
            "S1131010101112131415161718191A1B1C1D1E1F54\n" +
            "S5030002FA\n" +
            "S9031000EC\n";

        public const string Updater1 =
            "S006000055504410\n" +
            "S10702004142430030\n" +
            "S5030001FB\n" +
            "S9030200FA\n";

        /// <summary>
        /// Raw bytes rather than text; hashed between Updater1 and Firmware.
        /// </summary>
        public static readonly byte[] Updater2 = { 1, 2, 3, 4 };

        public const string Readme = "Release 1.2.3\nFixes.\n";

        // sha256("RM2_Update.zip" + Updater1 + Updater2 + Firmware + Readme), worked out by hand.
        public const string Checksum = "8c994717eb54b14e7c048a2a8d86863090d3a7b51e0748725d1961b1d8f558df";
        // The same without the readme.
        public const string ChecksumNoReadme = "9f01e0887b1e4207fe43e7d997bae460713bc7cff65d38218ffed25eaa42bfc7";

        public static string Write(string fileName = FileName, string checksum = Checksum, string readmeFilename = "Readme.txt", string firmwareFilename = "fw.s19", string firmware = Firmware, string minVersion = "2.3")
        {
            // A GUID folder keeps packages apart, so every test can reuse the same file name.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, fileName);

            // The updater entry names and version 1.2.3 are fixed; only the readme and firmware
            // names can vary.
            string meta = "<Update Checksum=\"" + checksum + "\" DeviceType=\"RM2\">" +
                "<Readme Filename=\"" + readmeFilename + "\"/>" +
                "<Firmware_Updater Filename1=\"upd1.s19\" Filename2=\"upd2.bin\" Version=\"1.2.3\"/>" +
                "<Firmware Filename=\"" + firmwareFilename + "\"/>" +
                "<NBM_TS MinVersion=\"" + minVersion + "\"/></Update>";

            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                Add(zip, "UpdateMeta.xml", Encoding.UTF8.GetBytes(meta));
                Add(zip, "upd1.s19", Encoding.UTF8.GetBytes(Updater1));
                Add(zip, "upd2.bin", Updater2);
                // The entry name stays fw.s19, so a different firmwareFilename points at an entry
                // that does not exist.
                Add(zip, "fw.s19", Encoding.UTF8.GetBytes(firmware));
                // Always written, even when the metadata names no readme.
                Add(zip, "Readme.txt", Encoding.UTF8.GetBytes(Readme));
            }
            return path;
        }

        static void Add(ZipOutputStream zip, string name, byte[] data)
        {
            // Disposing the ZipOutputStream at the end of the using block finishes the archive.
            zip.PutNextEntry(new ZipEntry(name));
            zip.Write(data, 0, data.Length);
            zip.CloseEntry();
        }
    }
}
