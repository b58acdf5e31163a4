using System;

using Microsoft.Win32;

namespace AdvisorUpgrade
{
    /// <summary>
    /// The paths are chosen by the WMI OSArchitecture value, which is read once at type
    /// initialization. Any value other than "64-bit", including the empty string returned on a
    /// failed query, selects the 32-bit paths.
    /// </summary>
    class WindowsProperties
    {
        #region *******************************  Private Fields ***************************************

        // registry path to read Advisor's Uninstall GUID in 32-bit OS.
        private static string uninstallRegistryPath32 = @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        // registry path to read Advisor's Uninstall GUID in 64-bit OS, WOW6432Node key.
        private static string uninstallRegistryPath64 = @"SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        // registry path to read Advisor's Uninstall GUID in 32-bit OS, LocalMachine hive
        private static string installRegistryPath32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

        // registry path to read Advisor's Uninstall GUID in 64-bit OS, LocalMachine hive
        private static string installRegistryPath64 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

        // get the current operating system architecture
        private static string osArchitecture = UpgradeHelper.GetOSArchitecture().ToLower();

        #endregion

        #region ******************** Public Static Properties **********************

        public static string UnInstallRegistryPath
        {
            get
            {
                if (osArchitecture == "64-bit")
                    return uninstallRegistryPath64;
                else
                    return uninstallRegistryPath32;
            }
        }

        public static string InstallRegistryPath
        {
            get
            {
                // S-1-5-18 is the LocalSystem SID, so these keys list per-machine Windows
                // Installer products.
                if (osArchitecture == "64-bit")
                    return installRegistryPath64;
                else
                    return installRegistryPath32;
            }
        }

        #endregion

    }
}
