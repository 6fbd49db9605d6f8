/*
 * Builds a session from the whole command line, then runs the bridge form on it until that form
 * closes.
 */
using System;
using System.Windows.Forms;

namespace LORLANIX.Bridge3M
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            cSession session = new cSession();
            session.Initialize(Environment.CommandLine);

            Application.Run(new fBridge(session));
        }
    }
}
