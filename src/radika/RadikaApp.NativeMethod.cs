/*
 * Declares the Win32 functions and types used to shut down or restart Windows. The current
 * process's token is opened, the shutdown privilege is looked up and enabled on it, and then
 * ExitWindowsEx is called with one of the ExitWindows flags. The handle from OpenProcessToken is
 * released with CloseHandle. SetLastError is set on the advapi32 and user32 imports, so
 * Marshal.GetLastWin32Error gives the failure code after a false return.
 */
using System;
using System.Runtime.InteropServices;
using DorteRa.Core;
using System.Web;

namespace radika
{
    partial class RadikaApp
    {
        public class NativeMethod
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr GetCurrentProcess();

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool OpenProcessToken(
                IntPtr ProcessHandle,
                UInt32 DesiredAccess,
                out IntPtr TokenHandle);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool LookupPrivilegeValue(
                string lpSystemName,
                string lpName,
                out Int64 lpLuid);

            /// <summary>
            /// Holds exactly one LUID and attributes pair laid out inline, which matches a
            /// PrivilegeCount of 1. Pack 1 places the 64-bit LUID directly after the count with no
            /// padding.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct TOKEN_PRIVILEGES
            {
                public int PrivilegeCount;
                public Int64 Luid;
                public int Attributes;
            }

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern Boolean AdjustTokenPrivileges(
                IntPtr TokenHandle,
                Boolean DisableAllPrivileges,
                ref TOKEN_PRIVILEGES NewState,
                Int32 BufferLength,
                IntPtr PreviousState,
                IntPtr ReturnLength);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CloseHandle(IntPtr hHandle);

            public enum ExitWindows : uint
            {
                // ONE of the following five:
                EWX_LOGOFF = 0x00000000,
                EWX_SHUTDOWN = 0x00000001,
                EWX_REBOOT = 0x00000002,
                EWX_POWEROFF = 0x00000008,
                EWX_RESTARTAPPS = 0x00000040,
                // plus AT MOST ONE of the following two:
                EWX_FORCE = 0x00000004,
                EWX_FORCEIFHUNG = 0x00000010
            }

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool ExitWindowsEx(
                ExitWindows uFlags,
                Int32 dwReason);
        }
    }
}
