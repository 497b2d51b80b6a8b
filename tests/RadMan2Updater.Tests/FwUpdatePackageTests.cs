/*
 * Tests FwUpdatePackage against zips from TestPackage. A whole package parses with its metadata
 * and entry streams. Changed entry bytes or a renamed package break the checksum, and an empty
 * readme name leaves that stream null. Missing, non-zip, incomplete or unparsable packages come
 * out invalid instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace RadMan2Updater.Tests
{
    public class FwUpdatePackageTests
    {
        [Fact]
        public void WholePackageIsValid()
        {
            FwUpdatePackage package = new FwUpdatePackage(TestPackage.Write());

            Assert.True(package.Valid);
            Assert.Equal("RM2", package.DeviceType);
            Assert.Equal(new Version(1, 2, 3), package.FWUpdaterVersion);
            Assert.Equal("upd1.s19", package.FWUpdaterFilename1);
            Assert.Equal("fw.s19", package.FirmwareFilename);
            Assert.Equal(TestPackage.Firmware, Encoding.UTF8.GetString(package.msFirmware.ToArray()));
            Assert.Equal(TestPackage.Updater1, Encoding.UTF8.GetString(package.msFWUpdater1.ToArray()));
            Assert.Equal(TestPackage.Readme, Encoding.UTF8.GetString(package.msReadme.ToArray()));
            // Streams come back rewound, so a reader such as BinaryData starts at the first byte.
            Assert.Equal(0, package.msFirmware.Position);
        }

        [Fact]
        public void ChangedEntryOrRenamedPackageIsNotValid()
        {
            // Only the firmware bytes change, while the stored checksum stays the same.
            string changed = TestPackage.Write(firmware: TestPackage.Firmware.Replace("S9031000EC", "S9031000ED"));
            Assert.False(new FwUpdatePackage(changed).Valid);

            // The package file name is hashed first, so identical content under another name
            // fails.
            Assert.False(new FwUpdatePackage(TestPackage.Write(fileName: "Other.zip")).Valid);
        }

        [Fact]
        public void EmptyReadmeFilenameIsLeftOut()
        {
            // The upper-case checksum still matches because the comparison ignores case, and
            // ChecksumNoReadme leaves the readme bytes out.
            FwUpdatePackage package = new FwUpdatePackage(TestPackage.Write(checksum: TestPackage.ChecksumNoReadme.ToUpperInvariant(), readmeFilename: ""));

            Assert.Null(package.msReadme);
            Assert.True(package.Valid);
        }

        [Fact]
        public void UnreadablePackagesAreNotValid()
        {
            string dir = Path.GetDirectoryName(TestPackage.Write());
            Assert.False(new FwUpdatePackage(Path.Combine(dir, "missing.zip")).Valid);

            string notZip = Path.Combine(dir, "notzip.zip");
            File.WriteAllText(notZip, "not a zip");
            Assert.False(new FwUpdatePackage(notZip).Valid);

            // The metadata names a firmware entry that the zip does not hold.
            Assert.False(new FwUpdatePackage(TestPackage.Write(firmwareFilename: "missing.s19")).Valid);

            // Metadata that fails to parse makes the package invalid, even with a matching checksum.
            Assert.False(new FwUpdatePackage(TestPackage.Write(minVersion: "")).Valid);
        }
    }
}
