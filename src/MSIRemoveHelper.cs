using System;
using Microsoft.Win32;
using System.Diagnostics;

namespace AdvisorUpgrade
{
    /// <summary>
    /// Finds Advisor installs whose InstallLocation equals the default folder and runs their
    /// uninstallers.
    /// </summary>
    class MSIRemoveHelper
    {
        /// <summary>
        /// Force uninstall all existing Advisors in the provider registry key.
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="regKeyPath"></param>
        /// <param name="advisorUpgradeonlyversion"></param>
        /// <returns></returns>
        public static int ForceUninstall(RegistryKey regKey, string regKeyPath, int advisorUpgradeonlyversion)
        {
            // Stage one scans the Windows Installer product keys, where the values sit under
            // InstallProperties. ret holds the result of the last uninstaller started. If it is
            // still -1 afterwards, stage two scans the Uninstall key. An exception while opening
            // the root returns -1 and skips stage two.
            string[] subKeyNames;
            string installLocationPath = string.Empty;
            RegistryKey subkey = null;
            object val = null;
            int ret = -1;

            try
            {
                // Get Product GUID from registry
                regKey = regKey.OpenSubKey(regKeyPath);
                // The regKey parameter is reassigned to the opened subkey, so the finally block
                // closes that subkey and not the caller's hive.
                if (regKey != null)
                {
                    subKeyNames = regKey.GetSubKeyNames();
                    foreach (string subKeyName in subKeyNames)
                    {
                        // A failure on one product is logged and the loop moves on to the next
                        // product.
                        try
                        {
                            if (subkey != null)
                                subkey.Close();
                            subkey = regKey.OpenSubKey(subKeyName);
                            if (subkey != null)
                            {
                                RegistryKey productKey = subkey;
                                subkey = subkey.OpenSubKey(Constants.advisorRegInstallProp);
                                productKey.Close();
                                if (subkey != null)
                                {
                                    val = subkey.GetValue(Constants.advisorRegInstallLoc);
                                    if (val != null)
                                    {
                                        // The match ignores case and surrounding spaces in the
                                        // registry value and requires a trailing backslash. With
                                        // ProgramFiles as "C:\Program Files", only "C:\Program
                                        // Files\MellaDor\IXVEVO Advisor\" matches.
                                        installLocationPath = val.ToString();

                                        // Check if the install location matches with the default Advisor folder location
                                        if (!string.IsNullOrEmpty(installLocationPath)
                                            && installLocationPath.Trim().ToLowerInvariant() == (Constants.installDir + "\\").ToLowerInvariant())
                                        {
                                            // we currently skip the existing installation location if
                                            // someone  has installed it natively in a different location
                                            // instead of the default install location(Off course this is based on the above if condition )
                                            // check if the install location matches with the default Advisor folder location.

                                            val = subkey.GetValue(Constants.advisorRegUninstallString).ToString();
                                            if (val != null)
                                            {
                                                // The uninstall command line is split by
                                                // UninstallAdvisor: the first token is the program
                                                // and the second its arguments.
                                                installLocationPath = val.ToString();

                                                // check the version before uninstalling
                                                if (CheckforDowngrade(subkey, Constants.advisorRegDisplayVersion, advisorUpgradeonlyversion))
                                                    ret = UninstallAdvisor(installLocationPath);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log(ex, "ForceUninstall");
                        }
                    }
                }
                else
                {
                    LogHelper.Log("ForceUninstall", "Advisor MSI Not installed in the User system");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "ForceUninstall");
                return -1;
            }
            finally
            {
                if (subkey != null)
                    subkey.Close();
                if (regKey != null)
                    regKey.Close();
            }

            //only if the uninstall is not done in the above routine
            if (ret == -1)
                ret = ForceUninstallStageTWO(Registry.LocalMachine, Constants.uninstallRegistryPath, advisorUpgradeonlyversion);

            // 0 means the last uninstaller started by either stage returned 0.
            return ret;
        }

        /// <summary>
        /// Stage two applies the same match to the Uninstall key, where InstallLocation and
        /// UninstallString sit directly on each product key. A missing root key returns -1 without
        /// logging.
        /// </summary>
        public static int ForceUninstallStageTWO(RegistryKey regKey, string regKeyPath, int advisorUpgradeonlyversion)
        {
            string[] subKeyNames;
            string installLocationPath = string.Empty;
            RegistryKey subkey = null;
            object val = null;
            int ret = -1;
            
            try
            {
                // Get Product GUID from registry
                regKey = regKey.OpenSubKey(regKeyPath);
                if (regKey != null)
                {
                    subKeyNames = regKey.GetSubKeyNames();
                    foreach (string subKeyName in subKeyNames)
                    {
                        try
                        {
                            if (subkey != null)
                                subkey.Close();
                            subkey = regKey.OpenSubKey(subKeyName);
                            if (subkey != null)
                            {
                                val = subkey.GetValue(Constants.advisorRegInstallLoc);
                                if (val != null)
                                {
                                    installLocationPath = val.ToString();

                                    // Check if the install location matches with the default Advisor folder location
                                    if (!string.IsNullOrEmpty(installLocationPath)
                                        && installLocationPath.Trim().ToLowerInvariant() == (Constants.installDir + "\\").ToLowerInvariant())
                                    {
                                        // we currently skip the existing installation location if
                                        // someone  has installed it natively in a different location
                                        // instead of the default install location(Off course this is based on the above if condition )
                                        // check if the install location matches with the default Advisor folder location.

                                        val = subkey.GetValue(Constants.advisorRegUninstallString).ToString();
                                        if (val != null)
                                        {
                                            installLocationPath = val.ToString();

                                            if (CheckforDowngrade(subkey, Constants.advisorRegDisplayVersion, advisorUpgradeonlyversion))
                                                ret = UninstallAdvisor(installLocationPath);//check the version before uninstalling
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log(ex, "ForceUninstallStageTWO");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "ForceUninstallStageTWO");
                return -1;
            }
            finally
            {
                if (subkey != null)
                    subkey.Close();
                if (regKey != null)
                    regKey.Close();
            }

            return ret;
        }

        /// <summary>
        /// Uninstall Advisor.
        /// </summary>
        /// <param name="uninstallString"></param>
        /// <returns></returns>
        private static int UninstallAdvisor(string uninstallString)
        {
            // The command line is split at every space. Token 0 is started as the program, and
            // token 1 plus the quiet switch become its arguments; later tokens are dropped. For
            // example, "MsiExec.exe /X{id}" runs MsiExec.exe with "/X{id} /qn
            // REBOOT=ReallySuppress".
            ProcessStartInfo PInfo = null;
            string arguments;
            string[] tokens;
            Process process = null;

            try
            {
                // parse the uninstall string of the advisor Feed, and create the install arguments
                tokens = uninstallString.Split(new char[] { ' ' });
                if (tokens != null && tokens.Length > 0 && !string.IsNullOrEmpty(tokens[0]) && !string.IsNullOrEmpty(tokens[1]))
                {
                    arguments = tokens[1] + Constants.quietModeUninstall;

                    // start the uninstallation process
                    PInfo = new ProcessStartInfo(tokens[0], arguments);
                    PInfo.CreateNoWindow = true;
                    PInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // The wait is at most 420000 ms, which is 7 minutes. A timeout still returns 0
                    // with the installer left running, and the installer's own exit code is never
                    // read.
                    process = Process.Start(PInfo);

                    // wait for the process to exit
                    process.WaitForExit(420000);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "UninstallAdvisor");
                return -1;
            }
            finally
            {
                PInfo = null;
                if (process != null)
                    process.Close();
            }
            return 0;
        }

        /// <summary>
        /// Veriify the current version of the advisor present in the Registry with the upgrade only version.
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static bool CheckforDowngrade(RegistryKey regKey, string name, int version)
        {
            // A version string becomes major*10+minor: "3.1.5" gives 31 and "2.0" gives 20. The
            // method returns true, meaning uninstall, only when that value is below the given
            // version. Errors are logged and return false.
            try
            {
                object displayVersion = regKey.GetValue(name);
                string value = string.Empty;
                string[] versionParts;
                int majorver = 0;
                int minorver = 0;
                int currentVersion = 0;

                if (displayVersion != null)
                {
                    // read version from registry
                    value = displayVersion.ToString().Trim();

                    if (!string.IsNullOrEmpty(value))
                    {
                        // refine the version value by removing the '.' delimiter
                        versionParts = value.Split(new char[] { '.' });
                        // A value without a '.' stores nothing and returns false. Every dotted
                        // version overwrites AdvisorCurrentVersion, so the last product checked
                        // wins.
                        if (versionParts != null && versionParts.Length > 1)
                        {
                            if (!string.IsNullOrEmpty(versionParts[0]))
                            {
                                if (int.TryParse(versionParts[0], out majorver))
                                {
                                    // An unparsable minor leaves currentVersion at 0, which is
                                    // below any positive upgrade-only version. An unparsable major
                                    // leaves only the minor.
                                    majorver = majorver * 10;
                                }
                            }
                            if (!string.IsNullOrEmpty(versionParts[1]))
                            {
                                if (int.TryParse(versionParts[1], out minorver))
                                {
                                    currentVersion = majorver + minorver;
                                }
                            }

                            // log the advisor current version
                            LogHelper.Log("CheckforDowngrade", "currentVersion : " + currentVersion.ToString());

                            // Write the current advisor version to the registry, which would be later used in Cpeexitcode program.
                            FilesAndFolderHelper.CreateUpdateFlagInRegistry(Constants.advisorCurrentVersion, currentVersion.ToString());

                            // compare the version with the upgrade only version
                            if (currentVersion < version)
                                return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "CheckforDowngrade");
            }
            return false;
        }
    }
}
