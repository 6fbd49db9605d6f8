using System;
using System.Reflection;

namespace LORLANIX.Bridge3M
{
    public static class Helper
    {
        /// <summary>
        /// Returns false unconditionally, so Initialize always chooses the 32-bit library.
        /// </summary>
        public static bool Is64BitProcess()
        {
            return false;
        }

        public static Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
