/*
 * Finds the folder that holds the native cfint DLL and builds the wrapper that matches the process
 * bitness. The CodeFindPath app setting is checked first, then registry values under HKLM.
 * Initialize logs an error and returns null when no folder or no DLL is found. The returned
 * wrapper is used in order: LoadLibrary, InitInstance with a window handle, WritePacket and
 * ReadPacket, then Dispose. Dispose releases the instance and frees the library, also when the
 * finalizer triggers it.
 */
using System;
using System.Configuration;
using System.IO;
using Microsoft.Win32;

namespace LORLANIX.Bridge3M
{
    /// <summary>
    /// Subclasses set Handle and DllInstance in InitInstance and LoadLibrary, and every later call
    /// reads them, so both stay zero until those calls run.
    /// </summary>
    internal abstract class CodeFinder : IDisposable
    {
        const string CFINT64_DLL = "cfint64.dll";
        const string CFINT32_DLL = "cfint32.dll";

        /// <summary>
        /// Equals WM_USER + 1, the first message number above the range Windows reserves for
        /// itself; InitInstance passes it to nInitInstance as the event message.
        /// </summary>
        public const int CustomWindowMessage = 0x0401;

        public abstract IntPtr LoadLibrary();
        public abstract int FreeLibrary();
        public abstract int InitInstance(int windowHandle);
        public abstract int WritePacket(string message);
        public abstract string ReadPacket();
        public abstract int ReleaseInstance();

        public static CodeFinder Initialize()
        {
            string CodeFindFolder = FindCodeFindFolder();

            if (CodeFindFolder == null)
            {
                Log.Error("Cannot find CodeFind folder.");
                return null;
            }

            // The process bitness, not the OS bitness, picks the DLL, because a process can only
            // load a DLL of its own bitness.
            bool is64Bit = Helper.Is64BitProcess();

            Log.Normal($"3M Bridge is running as a {(is64Bit ? "64 bit process" : "32 bit process")}");

            string dllPath = FindCodeFindDllPath(CodeFindFolder, is64Bit);

            if (dllPath == null)
            {
                return null;
            }

            return is64Bit ? new CodeFinder64Bit(dllPath) : new CodeFinder32Bit(dllPath);
        }

        private static string FindCodeFindDllPath(string CodeFindFolder, bool is64Bit)
        {
            string CodeFindDllFile = is64Bit ? CFINT64_DLL : CFINT32_DLL;
            string CfintDllPath = Path.Combine(CodeFindFolder, CodeFindDllFile);

            Log.Normal("DllPath: " + CfintDllPath);

            if (File.Exists(CfintDllPath) == false)
            {
                Log.Error("CodeFind DllPath not found.");
                return null;
            }

            return CfintDllPath;
        }

        /// <summary>
        /// A non-empty config setting always wins, and the registry is read only when it is
        /// missing. The config path is not checked for existence here, only indirectly through the
        /// DLL file check.
        /// </summary>
        private static string FindCodeFindFolder() => FindCodeFindFolderViaConfigFile() ?? FindCodeFindFolderViaRegistry();

        private static string FindCodeFindFolderViaConfigFile()
        {
            Log.Normal("Checking config file for CodeFind location.");

            string CodeFindPath = ConfigurationManager.AppSettings["CodeFindPath"];

            if (string.IsNullOrEmpty(CodeFindPath))
            {
                Log.Warning("Config file setting for 'CodeFindPath' not set.");
                return null;
            }

            Log.Normal($"Config file setting for 'CodeFindPath' found: {CodeFindPath}");
            return CodeFindPath;
        }

        private static string FindCodeFindFolderViaRegistry()
        {
            Log.Normal("Checking registry for CodeFind location.");

            RegistryKey registryKey = GetCodeFinderRegistryKey();
            // The value names are tried in this order, and the first one naming an existing file
            // wins. Each value holds a file path, and its containing folder is what is returned.
            string codeFindFolder = CheckForFolder(registryKey, "CodeFindExe") ?? CheckForFolder(registryKey, "Cfint32DllPath") ?? CheckForFolder(registryKey, "CfintDllPath");
            // The key is closed only after all three lookups because each one reads from it. A
            // null key makes every lookup return null.
            registryKey?.Close();

            return codeFindFolder;
        }

        private static string CheckForFolder(RegistryKey registryKey, string valueName)
        {
            string filePath = GetRegistryValue(registryKey, valueName);
            if (filePath == null) return null;

            filePath = Environment.ExpandEnvironmentVariables(filePath);

            if (!File.Exists(filePath))
            {
                Log.Error($"Cannot find path for {valueName}: {filePath}");
                return null;
            }

            string folderPath = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(folderPath))
            {
                Log.Error($"Cannot find folder: {folderPath}");
                return null;
            }

            return folderPath;
        }

        private static string GetRegistryValue(RegistryKey registryKey, string valueName)
        {
            // A missing key and a missing value both give null here, which CheckForFolder treats
            // as a signal to try the next name.
            string value = registryKey?.GetValue(valueName)?.ToString();

            if (value == null)
            {
                Log.Error($"Cannot find {valueName} registry value.");
            }
            else
            {
                Log.Normal($"Path found for {valueName}: {value}");
            }

            return value;
        }

        private static RegistryKey GetCodeFinderRegistryKey()
        {
            Log.Normal("Checking for registry key: SOFTWARE\\3M\\HIS\\Interface");

            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\3M\HIS\Interface", writable: false);

            if (registryKey == null)
            {
                Log.Normal("Registry key not found.");

                Log.Normal("Checking for registry key: SOFTWARE\\WOW6432Node\\3M\\HIS\\Interface");

                // The WOW6432Node path is the 32-bit registry view on 64-bit Windows. It is tried
                // only when the plain path is absent.
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\3M\HIS\Interface", writable: false);
            }

            if (registryKey == null)
            {
                Log.Error("Registry key not found.");
                return null;
            }

            Log.Normal("Registry key found.");

            return registryKey;
        }

        public CodeFinder(string dllPath)
        {
            this.DllPath = dllPath;
        }

        /// <summary>
        /// Runs the same cleanup as Dispose when the object is collected without being disposed.
        /// </summary>
        ~CodeFinder()
        {
            Dispose(false);
        }

        public string DllPath { get; }
        public int Handle { get; protected set; }
        public IntPtr DllInstance { get; protected set; }

        /// <summary>
        /// Each native call is attempted even if the other throws. The flag is set afterwards, so
        /// repeat calls do nothing. The disposing argument does not change what gets cleaned up.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue) return;

            try
            {
                // attempt a graceful cleanup
                ReleaseInstance();
            }
            catch { }

            try
            {
                FreeLibrary();
            }
            catch { }

            disposedValue = true;
        }

        #region IDisposable Support
        private bool disposedValue;

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
