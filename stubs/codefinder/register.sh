#!/bin/sh
# Points the Bridge programs at the CodeFinder stand-in, as a CodeFinder install does:
# HKLM\SOFTWARE\3M\HIS\Interface, value Cfint32DllPath = the built stubs/bin/cfint32.dll
# (Mono keeps HKLM as files under /etc/mono/registry, or $MONO_REGISTRY_PATH).
dll="$(cd "$(dirname "$0")/.." && pwd)/bin/cfint32.dll"
csharp -e 'Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\3M\HIS\Interface").SetValue("Cfint32DllPath", "'"$dll"'");'
