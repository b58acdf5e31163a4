using System;

namespace AdvisorUpgrade
{
    /// <summary>
    /// The static path fields are computed when the type initializes. installRegistryPath reads
    /// WindowsProperties, which runs a WMI query during its own initialization.
    /// </summary>
    class Constants
    {
        // Default Install directory for Advisor
        public static string installDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\MellaDor\IXVEVO Advisor";
        
        // Registry value to determine the OS Architecture and Bit ness, 32-bit or 64-bit
        public const string is64bit = "64-bit";

        //registry path to read Advisor's Uninstall GUID in WOW64 and 32-bit and 64-bit OS, LocalMachine hive
        public static string uninstallRegistryPath = WindowsProperties.UnInstallRegistryPath;
        public static string installRegistryPath = WindowsProperties.InstallRegistryPath;

        // Name of custom registry key in which the UpdteAdvisor related flags would be stored
        public const string advisorRegKey = "SOFTWARE\\MellaDor";

        // Custom Advisor registry key name
        public const string advisorRegKeyName = "IXVEVO Advisor";

        // Log file path
        public const string logFilePath = "C:\\hp\\bin\\logs\\UpdateAdvisor.log";

        // name of non-dash mode flag in registry
        public const string nonDashMode = "AdvisorNonDashMode";

        // name of Advisor Current Version flag in registry
        public const string advisorCurrentVersion = "AdvisorCurrentVersion";

        // name of cpe exit code txt file path
        public const string cpeExitCodefilepath = "c:\\hp\\bin\\logs\\cpeExitCode.txt";

        // cpe exit code
        /// <summary>
        /// 3010 is the Windows Installer code for success with a reboot required.
        /// </summary>
        public const int rebootRequiredFlag = 3010;
        public const int rebootNotRequiredFlag = 0;

        // advisor version number
        /// <summary>
        /// rebootRequiredVersion uses the major*10+minor scale, so 20 stands for 2.0.
        /// </summary>
        public const int rebootRequiredVersion = 20;

        // quick launch identifier Code
        private const uint WM_USER = 0x0400;
        /// <summary>
        /// WM_USER + 0xED gives 0x04ED. It is sent to Shell_TrayWnd with lParam 0 and then with
        /// lParam 1.
        /// </summary>
        public const uint WMTRAY_TOGGLEQL = WM_USER + 0xED;

        // Advisor installation folder uninstall registry key
        public const string advisorRegInstallProp = "InstallProperties";

        // Advisor uninstall registry key names
        public const string advisorRegInstallLoc = "InstallLocation";
        public const string advisorRegDisplayName = "DisplayName";
        /// <summary>
        /// On the same major*10+minor scale, 32 stands for 3.2.
        /// </summary>
        public const int advisorUpgradeonlyversion = 32;
        public const string advisorRegDisplayVersion = "DisplayVersion";
        public const string advisorRegUninstallString = "UninstallString";


        // Advisor uninstall switch
        /// <summary>
        /// UninstallAdvisor appends the quiet switch to the second space-separated token of
        /// UninstallString, so the switch must start with a space. /qn runs msiexec with no UI, and
        /// REBOOT=ReallySuppress prevents an automatic restart.
        /// </summary>
        public const string quietModeUninstall = " /qn REBOOT=ReallySuppress";

        // SSDK application name
        public const string ssdk = "SSDK04";

        // SSDK registry key to read release number
        public const string systemProperties = "SOFTWARE\\MellaDor\\System Properties";

        // Advisor Installation path
        public const string iniFile = @"c:\hp\bin\RStonePost.INI";

        // Advisor application path
        public const string installProd = "HPAdvisor";

        // Advisor Shortcuts
        public static string advisorShortcutNew = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs\\IXVEVO Advisor.lnk";
        public static string advisorShortcutOld = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs\\IXVEVO Total Care Advisor.lnk";
      
        // Advisor ec feeds registry path
        public const string ecRegistryPath = "SOFTWARE\\MellaDor\\IXVEVO Advisor\\ExperienceCenter\\Feeds";

        // Advisor ec feeds registry value
        public const string ecRegistryValue = "98";
        public const string eclangResSupport = "en";

        // Advisor Side Bar Gadget files
        public const string ecSidebarGadgetPath32Bit = @"C:\Program Files\Windows Sidebar\Gadgets\ExperienceCenter.gadget";
        public const string ecSidebarGadgetPath64Bit = @"C:\Program Files (x86)\Windows Sidebar\Gadgets\ExperienceCenter.gadget";
    } 
}
