/*
 * Reports the process bitness, which CodeFinder.Initialize uses to choose a DLL, and the executing
 * assembly's version.
 */
using System;
using System.Reflection;

namespace LORLANIX.Bridge3M
{
    public static class Helper
    {
        public static bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }

        public static Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
