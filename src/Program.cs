/*
 * Starts the app with visual styles and GDI+ text rendering, running the message loop with Startup
 * as its main form.
 */
using System;
using System.Windows.Forms;

namespace MBus_Utility
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Startup());
        }
    }
}
