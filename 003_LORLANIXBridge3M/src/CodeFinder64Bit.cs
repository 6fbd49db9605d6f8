/*
 * Binds the CodeFinder operations to cfint64.dll for 64-bit processes, mirroring the 32-bit
 * wrapper. LoadLibrary first loads the DLL from the folder that was found. The bare DllImport
 * names then bind to that loaded module. Handle, set by InitInstance, identifies the instance in
 * every later call.
 */
using System;
using System.Runtime.InteropServices;

namespace LORLANIX.Bridge3M
{
    class CodeFinder64Bit : CodeFinder
    {
        public CodeFinder64Bit(string dllPath) : base(dllPath)
        {}

        #region DllImports

        [DllImport("KERNEL32.DLL", SetLastError = false)]
        static extern IntPtr LoadLibrary(String lpLibFileName);

        [DllImport("KERNEL32.DLL", SetLastError = false)]
        static extern int FreeLibrary(IntPtr hLibModule);

        [DllImport("cfint64.dll")]
        static extern int nInitInstance(int WindowHandle, int EventMessage);

        [DllImport("cfint64.dll", CharSet = CharSet.Ansi)]
        static extern int nWritePacket(string InPacket, int Instance);

        [DllImport("cfint64.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr sReadPacket(int Instance);

        [DllImport("cfint64.dll")]
        static extern int nReleaseInstance(int Instance);

        #endregion

        public override IntPtr LoadLibrary()
        {
            return DllInstance = LoadLibrary(DllPath);
        }

        public override int FreeLibrary()
        {
            return FreeLibrary(DllInstance);
        }

        public override int InitInstance(int windowHandle)
        {
            // The returned instance number is kept in Handle and used by WritePacket, ReadPacket
            // and ReleaseInstance.
            return Handle = nInitInstance(windowHandle, CustomWindowMessage);
        }

        public override int WritePacket(string message)
        {
            return nWritePacket(message, Handle);
        }

        public override string ReadPacket()
        {
            // Marshal.PtrToStringAnsi copies the native string, or returns null for a zero
            // pointer.
            return Marshal.PtrToStringAnsi(sReadPacket(Handle));
        }

        public override int ReleaseInstance()
        {
            return nReleaseInstance(Handle);
        }
    }
}
