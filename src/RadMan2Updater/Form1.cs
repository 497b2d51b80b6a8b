using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Jalvanor.BinaryTool;

namespace RadMan2Updater
{
    /// <summary>
    /// Main window: opens an update package and shows what it holds.
    /// </summary>
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            // Cancel changes nothing.
            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
                return;

            LoadPackage(openFileDialog.FileName);
        }

        /// <summary>
        /// Opens the package and fills the text box. A null stream (empty file name in
        /// UpdateMeta.xml) is skipped. An image that BinaryData rejects shows its message.
        /// </summary>
        internal void LoadPackage(string file)
        {
            try
            {
                FwUpdatePackage package = new FwUpdatePackage(file);
                if (package.Valid != true)
                {
                    textBoxInfo.Clear();
                    MessageBox.Show(this, "'" + file + "' is not a valid update package.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append("Device type: " + package.DeviceType + "\n");
                if (package.msFWUpdater1 != null)
                {
                    sb.Append("Firmware updater: " + package.FWUpdaterFilename1 + " (Version " + package.FWUpdaterVersion + ")\n");
                    sb.Append(new BinaryData(package.msFWUpdater1).info());
                }
                if (package.msFirmware != null)
                {
                    sb.Append("Firmware: " + package.FirmwareFilename + "\n");
                    sb.Append(new BinaryData(package.msFirmware).info());
                }
                if (package.msReadme != null)
                {
                    sb.Append("Release notes:\n");
                    sb.Append(new StreamReader(package.msReadme).ReadToEnd());
                }

                // BinaryData ends its lines with "\n" only.
                textBoxInfo.Text = sb.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            }
            catch (Exception exp)
            {
                MessageBox.Show(this, exp.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
