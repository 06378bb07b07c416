using System;
using System.Runtime.InteropServices;

namespace ObdaRel
{
    /// <summary>
    /// Uninstalls a driver package by its INF file through DiUninstallDriverW of newdev.dll, with
    /// the same return codes as DCHUDirectDriverInstaller.
    /// </summary>
    public static class DCHUDirectDriverUnInstaller
    {
        [DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DiUninstallDriverW(IntPtr hwndParent, string infPath, uint flags, out bool needReboot);

        public static int UninstallDCHUDriver(IntPtr hwnd, string infPath, uint flags, ref bool reboot)
        {
            if (string.IsNullOrEmpty(infPath))
                return -5;
            if (DiUninstallDriverW(hwnd, infPath, flags, out reboot))
                return 0;
            return DCHUDirectDriverInstaller.MapLastError(Marshal.GetLastWin32Error());
        }
    }
}
