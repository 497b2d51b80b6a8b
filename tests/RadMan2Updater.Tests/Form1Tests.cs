/*
 * Loads a TestPackage zip into a new form through LoadPackage and checks the text box shows the
 * device type, a firmware segment line and the readme.
 */
using Xunit;

namespace RadMan2Updater.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void LoadPackageShowsContents()
        {
            using (Form1 form = new Form1())
            {
                form.LoadPackage(TestPackage.Write());
                string text = form.Controls["textBoxInfo"].Text;

                Assert.Contains("RM2", text);
                Assert.Contains("    0x00001000 - 0x00001020  ( 32 bytes )", text);
                Assert.Contains("Fixes.", text);
            }
        }
    }
}
