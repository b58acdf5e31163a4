/*
 * Removes an older product install and records machine properties in the registry; most methods
 * log any exception and return 0 for success or -1 for failure. RemoveExistingProduct runs
 * registry value cleanup, registry subtree removal, shortcut deletion and folder deletion in that
 * order. The update-flag methods and UpdateSystemProperties share the HKLM key named by
 * Constants.systemProperties, creating it when it is absent. Their writes set a value only when it
 * is missing, while DeleteUpdateFlagInRegistry removes one. When a recursive folder delete throws,
 * a per-file sweep follows.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Security.Principal;
using System.Globalization;
using System.Resources;

namespace AdvisorUpgrade
{
    class FilesAndFolderHelper
    {
        /// <summary>
        /// Returns only the DeleteFilesAndFolders result, so a failed registry or shortcut step is
        /// logged inside its helper but still allows 0. regKey and regKeyPath locate the feed
        /// values, while the product subkey is always looked up under HKLM.
        /// </summary>
        public static int RemoveExistingProduct(string installDirPath, RegistryKey regKey, string regKeyPath)
        {
            FilesAndFolderHelper.RemoveECFeedsRegistryEntries(regKey, regKeyPath);
            FilesAndFolderHelper.RemoveRegistryEntries(Registry.LocalMachine, Constants.advisorRegKey, Constants.advisorRegKeyName);
            FilesAndFolderHelper.RemoveProgramShortCuts();
            return FilesAndFolderHelper.DeleteFilesAndFolders(installDirPath);
        }

        /// <summary>
        /// Deletes both gadget folders only when the current UI language's two-letter code matches
        /// Constants.eclangResSupport, ignoring case. Any other language returns -1 without
        /// deleting anything. The deletion results are ignored, so 0 means only that the language
        /// matched and nothing threw.
        /// </summary>
        public static int RemoveSideBarGadgetFiles()
        {
            try
            {
                if (!string.IsNullOrEmpty(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) &&
                    CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant() == Constants.eclangResSupport.ToLowerInvariant())
                {
                    //Enlgish
                    FilesAndFolderHelper.DeleteFilesAndFolders(Constants.ecSidebarGadgetPath32Bit);
                    FilesAndFolderHelper.DeleteFilesAndFolders(Constants.ecSidebarGadgetPath64Bit);
                    return 0;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveSideBarGadgetFiles");
                return -1;
            }
            return -1;
        }
        /// <summary>
        /// Returns 0 only when the key exists and held the named value, which is then removed. A
        /// missing key, a missing value and an exception all return -1.
        /// </summary>
        public static int DeleteUpdateFlagInRegistry(string registryKey)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(Constants.systemProperties, true);
                if (rk != null)
                {
                    if (rk.GetValue(registryKey) != null)
                    {
                        rk.DeleteValue(registryKey);
                        return 0;
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "DeleteUpdateFlagInRegistry");
                return -1;
            }
            finally
            {
                if (rk != null) rk.Close();
            }
        }

        /// <summary>
        /// Writes regValue only when the named value is absent, so an existing flag keeps its old
        /// data and the call still returns 0.
        /// </summary>
        public static int CreateUpdateFlagInRegistry(string registryKey, string regValue)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(Constants.systemProperties, true);
                if (rk == null)
                {
                    // The key that CreateSubKey returns is discarded, and the key is reopened
                    // writable so that rk is set on both paths before GetValue.
                    Registry.LocalMachine.CreateSubKey(Constants.systemProperties);
                    rk = Registry.LocalMachine.OpenSubKey(Constants.systemProperties, true);
                }
                if (rk.GetValue(registryKey) == null)
                {
                    rk.SetValue(registryKey, regValue);
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "CreateUpdateFlagInRegistry");
                return -1;
            }
            finally
            {
                if (rk != null) rk.Close();
            }
        }
        
        /// <summary>
        /// Returns an empty string when the key or value is missing, the value is empty, or reading
        /// throws. A value stored as a non-string type makes the cast throw, which also yields an
        /// empty string.
        /// </summary>
        public static string ReadUpdateFlagInRegistry(string registryKey)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(Constants.systemProperties, true);
                if (rk != null)
                {
                    string updateFlag = (string)rk.GetValue(registryKey);
                    if (!string.IsNullOrEmpty(updateFlag))
                    {
                        return updateFlag;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "DeleteUpdateFlagInRegistry");
                return string.Empty;
            }
            finally
            {
                if (rk != null) rk.Close();
            }
        }

        /// <summary>
        /// Replaces any file at path with contents, creating the parent folder first when needed;
        /// -1 means an exception was logged.
        /// </summary>
        public static int CreateExitFile(string path, string contents)
        {
            FileInfo fi = null;
            try
            {
                if (File.Exists(path))
                    File.Delete(path);

                fi = new FileInfo(path);
                if (!fi.Directory.Exists)
                {
                    Directory.CreateDirectory(fi.DirectoryName);
                }
                File.WriteAllText(path, contents);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "CreateExitFile");
                return -1;
            }
            finally
            {
                if (fi != null)
                    fi = null;
            }
            return 0;
        }

        /// <summary>
        /// Each value is written only when absent, so reruns keep earlier data. A missing INI file
        /// returns -1 before the registry is opened. Values written before an exception stay in
        /// place even though -1 is returned.
        /// </summary>
        public static int UpdateSystemProperties()
        {
            StringBuilder nationBuffer = new StringBuilder(100);
            RegistryKey rk = null;
            INIFileParser parser = null;

            try
            {
                //Update SystemProperties
                if (!File.Exists(Constants.iniFile)) return -1;
                parser = new INIFileParser(Constants.iniFile);

                rk = Registry.LocalMachine.OpenSubKey(Constants.systemProperties, true);
                if (rk == null)
                {
                    Registry.LocalMachine.CreateSubKey(Constants.systemProperties);
                    rk = Registry.LocalMachine.OpenSubKey(Constants.systemProperties, true);
                }

                if (rk.GetValue("country") == null)
                {
                    int nationId = AdvisorInteropServices.GetUserGeoID(AdvisorInteropServices.SYSGEOCLASS.GEOCLASS_NATION);
                    // The buffer is then checked for emptiness to decide whether a country code is
                    // stored.
                    AdvisorInteropServices.GetGeoInfo(nationId, AdvisorInteropServices.SYSGEOTYPE.GEO_ISO2,
                        nationBuffer, nationBuffer.Capacity, CultureInfo.CurrentUICulture.LCID);
                    if (nationBuffer != null && !string.IsNullOrEmpty(nationBuffer.ToString()))
                        rk.SetValue("country", nationBuffer.ToString());
                }

                if (rk.GetValue("language") == null)
                {
                    if (!string.IsNullOrEmpty(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
                        rk.SetValue("language", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                }

                if (rk.GetValue("OSBit") == null)
                {
                    string sysArch = UpgradeHelper.GetOSArchitecture();
                    // Keeps the first two characters, so a string such as "64-bit" becomes "64";
                    // strings of two characters or fewer are skipped.
                    if (!string.IsNullOrEmpty(sysArch) && sysArch.Length > 2)
                        rk.SetValue("OSBit", sysArch.Substring(0, 2));
                }

                if (rk.GetValue("release") == null)
                {
                    rk.SetValue("release", "70");
                }

                if (rk.GetValue("platform") == null)
                {
                    string platform = System.Environment.GetEnvironmentVariable("platform");
                    if (!string.IsNullOrEmpty(platform))
                        rk.SetValue("platform", platform);
                }

                if (rk.GetValue("pcbrand") == null)
                {
                    string pcbrand = parser.GetSetting("BIOS Strings", "BrandName");
                    if (!string.IsNullOrEmpty(pcbrand))
                        rk.SetValue("pcbrand", pcbrand);
                }

                if (rk.GetValue("productnumber") == null)
                {
                    string productnumber = parser.GetSetting("BIOS Strings", "ProdNum");
                    if (!string.IsNullOrEmpty(productnumber))
                        rk.SetValue("productnumber", productnumber);
                }

                if (rk.GetValue("serialnumber") == null)
                {
                    string serialnumber = parser.GetSetting("SMBIOSType1", "SerialNumber");
                    if (!string.IsNullOrEmpty(serialnumber))
                        rk.SetValue("serialnumber", serialnumber);
                }

                if (rk.GetValue("modelnumber") == null)
                {
                    string modelname = parser.GetSetting("BIOS Strings", "ModelName");
                    if (!string.IsNullOrEmpty(modelname))
                        rk.SetValue("modelnumber", modelname);
                }

                // This step must stay after the pcbrand step because it reads the value that step
                // may have just written. For a brand "X" it stores "70;X"; with no brand, no cycle
                // is written.
                if (rk.GetValue("cycle") == null)
                {
                    if (rk.GetValue("pcbrand") != null)
                    {
                        rk.SetValue("cycle", "70;" + rk.GetValue("pcbrand"));
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "UpdateSystemProperties");
                return -1;
            }
            finally
            {
                if (rk != null) rk.Close();
                nationBuffer = null;
                parser = null;
            }
            return 0;
        }

        /// <summary>
        /// File.Delete does not throw for an absent file, so -1 comes from errors such as a missing
        /// folder or denied access. If the first delete throws, the second is not attempted.
        /// </summary>
        private static int RemoveProgramShortCuts()
        {
            try
            {
                File.Delete(Constants.advisorShortcutNew);
                File.Delete(Constants.advisorShortcutOld);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveProgramShortCuts");
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Deletes every value under path whose trimmed name equals Constants.ecRegistryValue,
        /// ignoring case. An empty path or a missing subkey returns 0 with nothing changed. The
        /// parameter is reassigned to the opened subkey, so Close below leaves the caller's key
        /// open.
        /// </summary>
        public static int RemoveECFeedsRegistryEntries(RegistryKey regKey, string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    regKey = regKey.OpenSubKey(path, true);
                    if (regKey != null)
                    {
                        string[] keyNames = regKey.GetValueNames();
                        foreach (string keyName in keyNames)
                        {
                            if (!string.IsNullOrEmpty(keyName) &&
                                Constants.ecRegistryValue.ToLowerInvariant() == keyName.Trim().ToLowerInvariant())
                                regKey.DeleteValue(keyName, false);
                        }
                        regKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveECFeedsRegistryEntries");
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Deletes the subtree of the first subkey whose trimmed name matches compareKeyName,
        /// ignoring case, and then stops. It returns 0 whether or not a match was found.
        /// </summary>
        private static int RemoveRegistryEntries(RegistryKey regKey, string path, string compareKeyName)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    regKey = regKey.OpenSubKey(path, true);
                    if (regKey != null)
                    {
                        string[] keyNames = regKey.GetSubKeyNames();
                        foreach (string keyName in keyNames)
                        {
                            if (!string.IsNullOrEmpty(keyName) &&
                                keyName.Trim().ToLowerInvariant() == compareKeyName.ToLowerInvariant())
                            {
                                // The using block disposes the opened subkey, because the early
                                // return skips the Close call below.
                                using (regKey)
                                    regKey.DeleteSubKeyTree(keyName);
                                return 0;
                            }
                        }
                        regKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "RemoveRegistryEntries");
                return -1;
            }
            return 0;
        }

        private static int UpdateRegistryEntries(string path)
        {
            return 0;
        }
        /// <summary>
        /// A path that does not exist counts as success.
        /// </summary>
        private static int DeleteFilesAndFolders(string path)
        {
            try
            {
                // try removing the root folder itself
                DirectoryInfo di = new DirectoryInfo(path);
                if (di.Exists)
                {
                    di.Delete(true);
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "DeleteFilesAndFolders");
                // The fallback leaves path itself in place, so the removal is reported as failed.
                CleanRemainingFiles(path);
                return -1;
            }
        }

        /// <summary>
        /// Walks subfolders depth first, deleting files one at a time and then each folder, so a
        /// locked file or an unreadable folder only leaves that item behind. Files directly inside
        /// the top-level path are not deleted. Always returns 0.
        /// </summary>
        private static int CleanRemainingFiles(string path)
        {
            string[] folders;
            if (Directory.Exists(path))
            {
                folders = Directory.GetDirectories(path);
                foreach (string folder in folders)
                {
                    // A folder that cannot be listed is logged, and the other folders are still cleaned.
                    try
                    {
                        string[] files = Directory.GetFiles(folder);
                        foreach (string file in files)
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log(ex, "CleanRemainingFiles");
                            }
                        }
                        CleanRemainingFiles(folder);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(ex, "CleanRemainingFiles");
                    }
                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(folder);
                        if (di.Exists)
                        {
                            // Delete(true) retries whatever the per-file pass could not remove; a
                            // failure is logged and the loop continues with the next folder.
                            di.Delete(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(ex, "CleanRemainingFiles");
                    }
                }
            }
            return 0;
        }
    }
}
