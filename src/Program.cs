using System;
using System.IO;
using System.Windows.Forms;

namespace Fastboot_Tools_Alpha
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // adb_push copies files whose names have spaces into this folder before pushing them.
            Directory.CreateDirectory("temp");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
