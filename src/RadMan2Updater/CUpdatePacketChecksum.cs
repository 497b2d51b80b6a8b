using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace RadMan2Updater
{
    /// <summary>
    /// The signed checksum of an update package: SHA-256 over the UTF-8 bytes of the bare package
    /// file name, then the bytes of updater 1, updater 2, firmware and readme, as hex.
    /// </summary>
    static class CUpdatePacketChecksum
    {
        /// <summary>
        /// A stream that is null (its file name in UpdateMeta.xml is empty) is left out. Only the
        /// bytes written to a stream count, and its position stays where it is.
        /// </summary>
        public static bool VerifySignedChecksum(string strFileName, MemoryStream msFWUpdater1, MemoryStream msFWUpdater2, MemoryStream msFirmware, MemoryStream msReadme, string strChecksum)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] fileName = Encoding.UTF8.GetBytes(strFileName);
                sha.TransformBlock(fileName, 0, fileName.Length, null, 0);

                foreach (MemoryStream ms in new MemoryStream[] { msFWUpdater1, msFWUpdater2, msFirmware, msReadme })
                {
                    if (ms != null)
                        sha.TransformBlock(ms.GetBuffer(), 0, (int)ms.Length, null, 0);
                }
                sha.TransformFinalBlock(new byte[0], 0, 0);

                string strHash = BitConverter.ToString(sha.Hash).Replace("-", string.Empty);
                return string.Equals(strHash, strChecksum, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
