/*
 * Loads a firmware update package, which is a zip archive, and decides whether it is valid. The
 * constructor opens the archive and reads UpdateMeta.xml into fields that name the other entries.
 * It then copies the readme, the two updater entries and the firmware into memory streams rewound
 * to position 0. These streams, the file's bare name and the metadata checksum go to
 * CUpdatePacketChecksum.VerifySignedChecksum, whose result becomes Valid. A failed step logs a
 * trace code and returns early, so Valid stays false and later streams stay null; callers must
 * check Valid first.
 */
using System;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;



// NBM-TS 2.3 Firmware Update File Layout
// --------------------------------------
//
// (1) Firmware Update structure:
//
//          FU File = Zipfile {
//                                (2) Update Meta-Data ("UpdateMeta.xml")
//                                (3) Firmware Update Data (".ldr")
//                                (4) Release notes ("Readme.txt")
//                            }
//

namespace RadMan2Updater
{
    class FwUpdatePackage
    {
        const int m_FileNameKey = 20;

        public const int FWStreamKey = 21;
        public const int ReadmeStreamKey = 22;
        public const int FWUpdaterStream1Key = 23;
        public const int FWUpdaterStream2Key = 24;
        public const int FWUpdaterVersionKey = 25;


        const string m_strMetaDataFileName = "UpdateMeta.xml";

        ICSharpCode.SharpZipLib.Zip.ZipFile m_ZipFile;

        string m_strDeviceType;

        string m_strFWUpdaterFilename1;
        string m_strFWUpdaterFilename2;
        Version m_FWUpdaterVersion;

        string m_strFirmwareFilename;
        string m_strReadmeFilename;
        /// <summary>
        /// Parsed from the NBM_TS element's MinVersion attribute; a missing or malformed value
        /// makes metadata extraction fail.
        /// </summary>
        Version m_MinVersion;
        /// <summary>
        /// Trimmed value of the root element's Checksum attribute, handed to the verification call
        /// at the end of the constructor.
        /// </summary>
        string m_strChecksum;
        


        public bool Valid { get { return m_bValid; } }
        public string DeviceType { get { return m_strDeviceType; } }
        public Version FWUpdaterVersion { get { return m_FWUpdaterVersion; } }
        public string FWUpdaterFilename1 { get { return m_strFWUpdaterFilename1; } }
        public string FirmwareFilename { get { return m_strFirmwareFilename; } }
        
        /// <summary>
        /// Each stream is null if its file name in the metadata was empty or construction stopped
        /// earlier; otherwise it is positioned at 0.
        /// </summary>
        public MemoryStream msReadme { get { return m_msReadme; } }
        public MemoryStream msFirmware { get { return m_msFirmware; } }
        public MemoryStream msFWUpdater1 { get { return m_msFWUpdater1; } }


        MemoryStream m_msFirmware;
        MemoryStream m_msReadme;
        MemoryStream m_msFWUpdater1;
        /// <summary>
        /// The second updater stream has no public accessor; it is only passed to the checksum
        /// verification.
        /// </summary>
        MemoryStream m_msFWUpdater2;

        /// <summary>
        /// Left at the bool default false by every early return; only the verification call sets
        /// it.
        /// </summary>
        bool m_bValid;

        public FwUpdatePackage(string file)
        {
            try
            {
                // A missing file is traced and returns without an archive; opening errors, such as
                // a file that is not a zip, are caught below.
                if (File.Exists(file))
                    m_ZipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(file);
                else
                {
                    System.Diagnostics.Trace.WriteLine("0109");
                    System.Diagnostics.Trace.Flush();
                    return;
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine("0096" + "\t" + exp.GetType().ToString());
                System.Diagnostics.Trace.Flush();
                return;
            }

            // Must run before the extract steps, because it sets the entry names they look up and
            // the checksum used at the end. Metadata that cannot be read stops construction.
            if (ExtractMetaData() == false)
                return;
            // An empty file name skips that extraction and leaves its stream null, yet
            // verification still runs with that null stream; a name that is set but cannot be
            // extracted ends construction.
            if ((m_strReadmeFilename != string.Empty) && (ExtractReadme() == false))
                return;

            if ((m_strFWUpdaterFilename1 != string.Empty) && (ExtractFWUpdater() == false))
                return;
            
            if ((m_strFirmwareFilename != string.Empty) && (ExtractFirmware() == false))
                return;

            // Only the name part of the path, without directories, is passed to the verification.
            string strFileName = Path.GetFileName(file);
            m_bValid = CUpdatePacketChecksum.VerifySignedChecksum(strFileName, m_msFWUpdater1, m_msFWUpdater2, m_msFirmware, m_msReadme, m_strChecksum);

            if (m_bValid != true)
            {
                System.Diagnostics.Trace.WriteLine("verify error" + "\t");
                System.Diagnostics.Trace.Flush();
                return;
            }
            
        }

        /// <summary>
        /// Reads UpdateMeta.xml and fills the file-name, device, version and checksum fields used
        /// later; returns false on a missing entry, an oversize entry or any parse error.
        /// </summary>
        bool ExtractMetaData()
        {
            ZipEntry zipEntry = m_ZipFile.GetEntry(m_strMetaDataFileName);
            if (zipEntry == null)
                return false;

            // Size is the uncompressed size recorded in the archive, checked before anything is
            // read.
            if (zipEntry.Size > 5242880) // 5MB
                return false;

            // extract MetaData.....
            Stream inputStream;
            try
            {
                inputStream = m_ZipFile.GetInputStream(zipEntry);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("0098");
                System.Diagnostics.Trace.Flush();
                return false;
            }

            XmlDataDocument xmldoc = new XmlDataDocument();
            // A null resolver keeps the loader from fetching external resources, such as DTDs,
            // that the document references.
            xmldoc.XmlResolver = null;

            try
            {
                // Every lookup below must find its node: a missing attribute or element gives
                // null, the .Value access throws, and the catch turns that into false. Checksum,
                // DeviceType, Readme Filename, Firmware_Updater Filename1, Filename2 and Version,
                // Firmware Filename and NBM_TS MinVersion are all required, though file names may
                // be empty.
                xmldoc.Load(inputStream);
                
                XmlNode xUpdate = xmldoc.DocumentElement.Attributes.GetNamedItem("Checksum");
                m_strChecksum = xUpdate.Value.Trim();

                xUpdate = xmldoc.DocumentElement.Attributes.GetNamedItem("DeviceType");
                m_strDeviceType = xUpdate.Value.Trim();

                xUpdate = xmldoc.DocumentElement.SelectSingleNode("./Readme");
                XmlNode xnKey = xUpdate.Attributes.GetNamedItem("Filename");
                m_strReadmeFilename = xnKey.Value.Trim();
            
                // Firmware Updater attributes
                xUpdate = xmldoc.DocumentElement.SelectSingleNode("./Firmware_Updater");
              
                xnKey = xUpdate.Attributes.GetNamedItem("Filename1");
                m_strFWUpdaterFilename1 = xnKey.Value.Trim();

                xnKey = xUpdate.Attributes.GetNamedItem("Filename2");
                m_strFWUpdaterFilename2 = xnKey.Value.Trim();

                xnKey = xUpdate.Attributes.GetNamedItem("Version");
                string strVersion = xnKey.Value.Trim();
                // A value such as "1.2.3" parses to Version 1.2.3; a malformed value throws and
                // fails the whole metadata step.
                if (strVersion != string.Empty)
                {
                    m_FWUpdaterVersion = new Version(strVersion);
                }
                else
                {
                    m_FWUpdaterVersion = new Version(0, 0, 0, 0);                   
                }


                // Firmware attributes
                xUpdate = xmldoc.DocumentElement.SelectSingleNode("./Firmware");

                xnKey = xUpdate.Attributes.GetNamedItem("Filename");
                m_strFirmwareFilename = xnKey.Value.Trim();

                xUpdate = xmldoc.DocumentElement.SelectSingleNode("./NBM_TS");

                xnKey = xUpdate.Attributes.GetNamedItem("MinVersion");
                m_MinVersion = new Version(xnKey.Value.Trim());
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine("0097" + "\t" + exp.GetType().ToString());
                System.Diagnostics.Trace.Flush();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the readme entry into m_msReadme; returns false if the entry is missing, larger
        /// than 5 MB or unreadable.
        /// </summary>
        bool ExtractReadme()
        {
            ZipEntry zipEntry = m_ZipFile.GetEntry(m_strReadmeFilename);
            if (zipEntry == null)
                return false;

            // A negative Size passes the limit check but makes new MemoryStream(Size) throw, which
            // the catch below turns into false.
            int Size = (int)zipEntry.Size;
            if (Size > 5242880) // 5MB
                return false;

            // extract Readme.....
            try
            {
                Stream inputStream = m_ZipFile.GetInputStream(zipEntry);
                // Capacity is preset to the declared size; the stream still grows if the entry
                // yields more bytes.
                m_msReadme = new MemoryStream(Size);

                byte[] buffer = new byte[4096];
                int len;
                // The last Read returns 0 and writes nothing, which ends the loop.
                do
                {
                    len = inputStream.Read(buffer, 0, buffer.Length);
                    m_msReadme.Write(buffer, 0, len);
                }
                while (len > 0);

                // Rewound so that readers of msReadme start at the first byte.
                m_msReadme.Seek(0, SeekOrigin.Begin);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("0100");
                System.Diagnostics.Trace.Flush();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies both updater entries; this runs when Filename1 is non-empty, yet the Filename2
        /// entry must exist too or the package fails.
        /// </summary>
        bool ExtractFWUpdater()
        {
            ZipEntry zipEntry1 = m_ZipFile.GetEntry(m_strFWUpdaterFilename1);
            ZipEntry zipEntry2 = m_ZipFile.GetEntry(m_strFWUpdaterFilename2);
            if ((zipEntry1 == null) || (zipEntry2 == null))
                return false;

            int Size1 = (int)zipEntry1.Size;
            int Size2 = (int)zipEntry2.Size;
            // Each updater entry is capped at 1 MB, tighter than the 5 MB limit on the other
            // entries.
            if ((Size1 > (1024 * 1024)) || // 1 MByte
                (Size2 > (1024 * 1024)))   // 1 MByte 
                return false;

            // extract Firmware Updater.....
            try
            {
                Stream inputStream = m_ZipFile.GetInputStream(zipEntry1);
                m_msFWUpdater1 = new MemoryStream(Size1);

                byte[] buffer = new byte[4096];
                int len;
                do
                {
                    len = inputStream.Read(buffer, 0, buffer.Length);
                    m_msFWUpdater1.Write(buffer, 0, len);
                }
                while (len > 0);

                m_msFWUpdater1.Seek(0, SeekOrigin.Begin);

                inputStream = m_ZipFile.GetInputStream(zipEntry2);
                m_msFWUpdater2 = new MemoryStream(Size2);

                do
                {
                    len = inputStream.Read(buffer, 0, buffer.Length);
                    m_msFWUpdater2.Write(buffer, 0, len);
                }
                while (len > 0);

                m_msFWUpdater2.Seek(0, SeekOrigin.Begin);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("0101");
                System.Diagnostics.Trace.Flush();
                return false;
            }

            return true;
        }

        bool ExtractFirmware()
        {
            ZipEntry zipEntry = m_ZipFile.GetEntry(m_strFirmwareFilename);
            if (zipEntry == null)
                return false;

            int Size = (int)zipEntry.Size;
            if (Size > 5242880) // 5MB
                return false;

            // extract Firmware.....
            try
            {
                Stream inputStream = m_ZipFile.GetInputStream(zipEntry);
                m_msFirmware = new MemoryStream(Size);

                byte[] buffer = new byte[4096];
                int len;
                do
                {
                    len = inputStream.Read(buffer, 0, buffer.Length);
                    m_msFirmware.Write(buffer, 0, len);
                }
                while (len > 0);

                m_msFirmware.Seek(0, SeekOrigin.Begin);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("0099");
                System.Diagnostics.Trace.Flush();
                return false;
            }

            return true;
        }
    }
}
