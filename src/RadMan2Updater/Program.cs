/*
 * Starts the Windows Forms application: enables visual styles and the default text rendering, then
 * runs Form1's message loop on this STA thread.
 */
using System;
using System.Windows.Forms;

namespace RadMan2Updater
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }   
}
