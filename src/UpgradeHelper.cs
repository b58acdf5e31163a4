using System;
using Microsoft.Win32;
using System.Management;
using System.Diagnostics;

namespace AdvisorUpgrade
{
    class UpgradeHelper
    {
        /// <summary>
        /// Closes an application.
        /// </summary>
        /// <param name="processName">Name of the Process</param>
        /// <returns></returns>
        public static int ForceApplicationShutDown(string processName)
        {
            // When no instance is running, this returns 0. The first Kill or Close that throws
            // ends the loop, so any remaining instances keep running and -1 is returned.
            Process[] processes = null;

            try
            {
                // Get the running process instances for processName
                processes = Process.GetProcessesByName(processName);

                // Kill the existing process instances
                foreach (Process p in processes)
                {
                    // Kill does not wait for the process to exit.
                    p.Kill();
                    p.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "ForceApplicationShutDown");
                return -1;
            }
            finally
            {
                processes = null;
            }
            return 0;
        }

        /// <summary>
        /// Gets the Release Number from Registry.
        /// </summary>
        /// <returns></returns>
        public static int GetReleaseNumber()
        {
            // Returns 0 when the key or the "release" value is missing or not numeric. Returns -1
            // when reading throws, which includes a non-string value failing the cast.
            int releaseNumber = 0;
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(Constants.systemProperties);

                if (regKey != null)
                {
                    using (regKey)
                        int.TryParse((string)regKey.GetValue("release"), out releaseNumber);
                }              
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "GetReleaseNumber");
                return -1;
            }
            return releaseNumber;
        }

        /// <summary>
        /// Gets the OS Architecture- 64 bit or 32 bit OS.
        /// </summary>
        /// <returns>string</returns>
        public static string GetOSArchitecture()
        {
            try
            {
                // calls the Win32 OperatingSystem service and gets the 
                // OSArchitecture string associated with the OS 
                ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // A null OSArchitecture makes ToString throw. The caught error returns the
                    // empty string, which WindowsProperties treats as 32-bit.
                    string osArchitecture = mo["OSArchitecture"].ToString();
                    if (!string.IsNullOrEmpty(osArchitecture))
                    {
                        return osArchitecture;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "GetOSArchitecture");
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reset Quick Launch Bar Shortcuts.
        /// </summary>
        /// <returns></returns>
        public static int ResetQuickLaunch()
        {
            // SendMessage blocks until the taskbar handles each message, so the lParam 0 toggle
            // completes before the lParam 1 toggle is sent.
            try
            {
                // Obtains a window with a specific class and window name
                IntPtr wHWnd = AdvisorInteropServices.FindWindow("Shell_TrayWnd", null);
                
                // Remove the Quick Launch Bar Shortcut
                AdvisorInteropServices.SendMessage(wHWnd, Constants.WMTRAY_TOGGLEQL, 0, 0);
                
                // Add the Quick Launch Bar Shortcut
                AdvisorInteropServices.SendMessage(wHWnd, Constants.WMTRAY_TOGGLEQL, 0, 1);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "ResetQuickLaunch");
                return -1;
            }
            return 0;
        }
    }
}
