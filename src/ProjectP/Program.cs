using System;
using System.Windows.Forms;

namespace ProjectP
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application. main reads the file argument itself.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new main());
        }
    }
}
