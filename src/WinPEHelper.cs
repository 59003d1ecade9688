using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ReUnlocker
{
    /// <summary>
    /// Tells whether the program runs from WinPE against an installed Windows on another drive
    /// (offline mode), and the root of that drive.
    /// </summary>
    public static class WinPEHelper
    {
        /// <summary>
        /// Root of the offline system's drive, such as "D:\", found once when the class is first
        /// used; null outside WinPE or when no such drive is ready.
        /// </summary>
        public static string? OfflineSystemDrive { get; set; } = FindOfflineSystemDrive();

        public static bool IsOfflineMode => OfflineSystemDrive != null;

        private static string? FindOfflineSystemDrive()
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            // WinPE is known by the MiniNT key, which an installed Windows does not have.
            using (var miniNt = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\MiniNT"))
            {
                if (miniNt == null)
                {
                    return null;
                }
            }

            var ownRoot = Path.GetPathRoot(Environment.SystemDirectory);
            return DriveInfo.GetDrives()
                .Where(drive => drive.IsReady)
                .Select(drive => drive.RootDirectory.FullName)
                .Where(root => !string.Equals(root, ownRoot, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault(root => File.Exists(Path.Combine(root, "Windows", "System32", "config", "SYSTEM")));
        }
    }
}
