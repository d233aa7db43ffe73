/*
 * Enables visual styles, then runs main_screen's message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace CameraUpdater
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new main_screen());
        }
    }
}
