using System;
using System.Runtime.InteropServices;

namespace ObdaRel
{
    /// <summary>
    /// Installs a driver package from its INF file through DiInstallDriverW of newdev.dll. The
    /// return codes are the ones that INFInstaller.getInstallerReturnCodes lists.
    /// </summary>
    public static class DCHUDirectDriverInstaller
    {
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_INVALID_FLAGS = 1004;
        private const int ERROR_IN_WOW64 = unchecked((int)0xE0000235);

        [DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DiInstallDriverW(IntPtr hwndParent, string infPath, uint flags, out bool needReboot);

        public static int InstallDCHUDriver(IntPtr hwnd, string infPath, uint flags, ref bool reboot)
        {
            if (string.IsNullOrEmpty(infPath))
                return -5;
            if (DiInstallDriverW(hwnd, infPath, flags, out reboot))
                return 0;
            return MapLastError(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Maps a Win32 error of the driver-install API to the codes of getInstallerReturnCodes.
        /// </summary>
        internal static int MapLastError(int error)
        {
            switch (error)
            {
                case ERROR_ACCESS_DENIED:
                    return -1;
                case ERROR_FILE_NOT_FOUND:
                    return -2;
                case ERROR_INVALID_FLAGS:
                    return -3;
                case ERROR_IN_WOW64:
                    return -4;
                default:
                    return 1;
            }
        }
    }
}
