/*
 * Stores the main window in GlobalSettings.MAINFRAME, the pages' dialog owner, before running its
 * message loop.
 */
using System;
using System.Windows.Forms;

namespace SWCenter_v3
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            GlobalSettings.MAINFRAME = new MainFrame();
            Application.Run(GlobalSettings.MAINFRAME);
        }
    }
}
