using System;
using Microsoft.Win32;

namespace AdvisorUpgrade
{
    /// <summary>
    /// Maps each command name to its upgrade step. An unrecognised name matches no case and does
    /// nothing.
    /// </summary>
    static class CommandLineParser
    {
        public static void Run(string commandLine, string[] args)
        {
            #region process the command line

            switch (commandLine.ToLower())
            {
                case "cpeexitcode":
                    {
                        // Save the cpe exit code
                        SaveCPEExitCode(args);
                    }
                    break;
                case "removesidebargadget":
                    {
                        // Remove Side Bar Gadget
                        RemoveSideBarGadget();
                    }
                    break;
                // "removeall" only closes the running processes. No uninstall happens here.
                case "removeall":
                    {
                        //Close HPAdvisor.exe and shutdown the Advisor system tray application
                        ForceApplicationShutDown();
                    }
                    break;
                case "resetquicklaunch":
                    {
                        //reset the Advisor shortcut in the Quick launch bar
                        ResetQuickLaunch();
                    }
                    break;
                // The processes are closed before the uninstall, so the Advisor and SSDK04
                // executables are not running while their MSI is removed.
                case "forceuninstall":
                    {
                        //Close HPAdvisor.exe and shutdown the Advisor system tray application
                        ForceApplicationShutDown();

                        // Uninstall the respective product's MSI
                        ForceUninstall(args);
                    }
                    break;
            }

            #endregion
        }

        /// <summary>
        /// args[1] is the installer exit code, and a missing or non-numeric value counts as 0. A
        /// nonzero code is saved and returned unchanged. For 0, the version stored by
        /// CheckforDowngrade decides: a stored 15 is below 20 and gives 3010, while 20 or more
        /// gives 0. Environment.Exit ends the process, so nothing runs after it.
        /// </summary>
        private static void SaveCPEExitCode(string[] args)
        {
            int cpeExitCode = 0;
            int advisorCurrentVersion = 0;

            // Read the exit code passed in the command line
            if (args != null && args.Length > 1 && !string.IsNullOrEmpty(args[1]))
                int.TryParse(args[1], out cpeExitCode);

            // Validate the exit code,
            // If the code is 0, compare with the Advisor current version
            // to determine whether the reboot required.
            if (cpeExitCode == 0)
            {
                // A missing or unparsable flag leaves advisorCurrentVersion at 0, which is treated
                // as no reboot needed.
                int.TryParse(FilesAndFolderHelper.ReadUpdateFlagInRegistry(Constants.advisorCurrentVersion), out advisorCurrentVersion);
                if (advisorCurrentVersion != 0 && advisorCurrentVersion < Constants.rebootRequiredVersion)
                {
                    cpeExitCode = Constants.rebootRequiredFlag;
                }
                else
                    cpeExitCode = Constants.rebootNotRequiredFlag;
            }

            LogHelper.Log("SaveCPEExitCode", "Error Level : " + cpeExitCode.ToString() + ", Advisor Current Version : " + advisorCurrentVersion.ToString() + ",call SaveCPEExitCode");

            // create and save the cpe exit code in a text file.
            FilesAndFolderHelper.CreateExitFile(Constants.cpeExitCodefilepath, cpeExitCode.ToString());

            // Return the cpe exit code to caller
            System.Environment.Exit(cpeExitCode);
        }

        /// <summary>
        /// The gadget files are removed only when the non-dash flag exists. ForceUninstall
        /// recreates that flag only after an uninstall returns 0.
        /// </summary>
        private static void RemoveSideBarGadget()
        {
            // Remove the Sidebar Gadget files, if the sidebar was present in the user machine
            if (FilesAndFolderHelper.ReadUpdateFlagInRegistry(Constants.nonDashMode) != string.Empty)
                FilesAndFolderHelper.RemoveSideBarGadgetFiles();
        }

        /// <summary>
        /// args[1] is the upgrade-only version on the major*10+minor scale. It defaults to
        /// Constants.advisorUpgradeonlyversion, 32. Only installs below it are removed.
        /// </summary>
        private static void ForceUninstall(string[] args)
        {
            int upgradeOnly = 0;
            int currentVersion = 0;

            // Read the parameter passed in the command line.
            if (args == null || args.Length <= 1 || string.IsNullOrEmpty(args[1]) || !int.TryParse(args[1], out upgradeOnly))
                upgradeOnly = Constants.advisorUpgradeonlyversion;  // gets executed when args are not passed or args[1] is not a int.

            // Delete useless Advisor Flag from Registry
            FilesAndFolderHelper.DeleteUpdateFlagInRegistry(Constants.nonDashMode);
            // Both flags are cleared first so values from an earlier run cannot leak into this
            // one. nonDashMode is rewritten only on a successful uninstall, and
            // advisorCurrentVersion only when CheckforDowngrade reads a dotted version.
            FilesAndFolderHelper.DeleteUpdateFlagInRegistry(Constants.advisorCurrentVersion);

            // Uninstall existing IXVEVO Advisor
            if (0 == MSIRemoveHelper.ForceUninstall(Registry.LocalMachine, Constants.installRegistryPath, upgradeOnly))
            {
                //Upgrade
                FilesAndFolderHelper.CreateUpdateFlagInRegistry(Constants.nonDashMode, "true");
                // This branch is reached only when the last uninstaller started returned 0.
                FilesAndFolderHelper.RemoveExistingProduct(Constants.installDir, Registry.LocalMachine, Constants.ecRegistryPath);
                FilesAndFolderHelper.UpdateSystemProperties();

                //reset QL
                UpgradeHelper.ResetQuickLaunch();
            }

            // remove the EC feeds registry entries when the current version is the upgrade only version
            int.TryParse(FilesAndFolderHelper.ReadUpdateFlagInRegistry(Constants.advisorCurrentVersion), out currentVersion);
            // currentVersion is the last version CheckforDowngrade stored, or 0 if none was
            // stored. Because only versions below upgradeOnly are uninstalled, a match means that
            // install was kept. For example, with the default 32, an installed 3.2 stays but loses
            // its feed entries.
            if (upgradeOnly == currentVersion)
            {
                FilesAndFolderHelper.RemoveECFeedsRegistryEntries(Registry.LocalMachine, Constants.ecRegistryPath);
            }
        }

        private static void ResetQuickLaunch()
        {
            int releaseNumber = UpgradeHelper.GetReleaseNumber();

            // A missing key or value gives 0, and a read error gives -1. Both are below 94, so the
            // reset runs in either case.
            if (releaseNumber < 94 || releaseNumber == 0)
                UpgradeHelper.ResetQuickLaunch();
        }

        /// <summary>
        /// Processes are matched by name without the .exe extension.
        /// </summary>
        private static void ForceApplicationShutDown()
        {
            UpgradeHelper.ForceApplicationShutDown(Constants.installProd);
            UpgradeHelper.ForceApplicationShutDown(Constants.ssdk);
        }
    }
}
