/*
 * Starts the Windows Forms bridge application. It sets up visual styles, opens a log file named by
 * start time and logs the run environment, then builds a Session from the raw command line and
 * runs the main form with it. Logging is set up before the session exists, and an exception that
 * escapes the message loop is logged rather than rethrown.
 */
namespace LORLANIX.Bridge3M
{
    using System;
    using System.Windows.Forms;
    using System.IO;
 
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both rendering settings must be applied before the first window is created, so they
            // come first.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
 
            // initialize log file
            InitializeLogFile();
            // create session
            Session session = new Session();
            // initialize session
            session.Initialize(Environment.CommandLine);
 
            try
            {
                // start working
                Application.Run(new fBridge(session));
            }
            catch (System.Exception exception)
            {
                // The exception is swallowed after logging, so Main returns normally.
                Log.Exception(nameof(Program) + "." + nameof(Main) + "()", exception);
            }
        }
 
        private static void InitializeLogFile()
        {
            
            // Each run writes its own file, stamped with the local start time as yyyyMMdd-HHmmss.
            Log.Initialize(
                Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"LORLANIX\Bridge3M\logs"), string.Format("bridge3m-{0:yyyyMMdd-HHmmss}.log", DateTime.Now))
                );
            Log.DeleteOldLogs(@"bridge3m*.log", 10); // keep the last 10 log files
            Log.Normal("Initial directory: " + Environment.CurrentDirectory);
            // This is the same raw string later passed to Session.Initialize.
            Log.Normal("Command line args: " + Environment.CommandLine);
            Log.LogProperties("Environment",
                ("PELDERIO Bridge is 64 bit", Helper.Is64BitProcess()),
                ("MachineName", Environment.MachineName),
                ("OSVersion", Environment.OSVersion),
                ("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem),
                ("UserDomainName", Environment.UserDomainName),
                ("UserName", Environment.UserName)
                );
        }        
    }
}
