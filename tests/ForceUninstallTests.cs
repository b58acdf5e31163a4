/*
 * Drives the forceuninstall command against one installed product per test. xUnit builds a new
 * instance for each test, so the constructor seeds a fresh install folder with bin/HPAdvisor.exe,
 * two Start Menu shortcuts, two feed values and an RStonePost.INI, and Dispose removes them all
 * after the ProgramRun is gone. Each test adds the product's registry values, runs the command,
 * and compares the printed uninstall line and what is left in the registry and on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AdvisorUpgrade.Tests
{
    /// <summary>
    /// One product a case, since the order of registry subkeys is not fixed. Mono maps the default
    /// install folder and the shortcuts outside the working folder; each test makes and removes them.
    /// </summary>
    public class ForceUninstallTests : IDisposable
    {
        const string Products = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
        const string Uninstall = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        const string Feeds = @"SOFTWARE\MellaDor\IXVEVO Advisor\ExperienceCenter\Feeds";
        const string DefaultLocation = @"\MellaDor\IXVEVO Advisor\";
        const string ProductId = "{6A1C0E52-4D0B-4F3C-9E0A-3B1D2C4E5F60}";
        /// <summary>
        /// The line the run prints for a removed product; in the full case it is followed by
        /// ProgramRun.QuickLaunchToggles.
        /// </summary>
        const string Uninstalled = "/X" + ProductId + " /qn REBOOT=ReallySuppress\n";

        /// <summary>
        /// Where DefaultLocation ends up on this machine, used both to seed files and to check
        /// removal.
        /// </summary>
        const string InstallFolder = "/MellaDor/IXVEVO Advisor";
        const string ShortcutFolder = "/usr/share/Microsoft/Windows/Start Menu/Programs";
        static readonly string[] Shortcuts =
        {
            Path.Combine(ShortcutFolder, "IXVEVO Advisor.lnk"),
            Path.Combine(ShortcutFolder, "IXVEVO Total Care Advisor.lnk"),
        };
        /// <summary>
        /// Worked out at field initialisation, before the constructor makes ShortcutFolder, so
        /// Dispose deletes /usr/share/Microsoft only when this test created it.
        /// </summary>
        readonly bool madeShortcutRoot = !Directory.Exists("/usr/share/Microsoft");
        readonly ProgramRun run = new ProgramRun();

        public ForceUninstallTests()
        {
            Directory.CreateDirectory(Path.Combine(InstallFolder, "bin"));
            File.WriteAllText(Path.Combine(InstallFolder, "bin", "HPAdvisor.exe"), "");
            Directory.CreateDirectory(ShortcutFolder);
            foreach (string shortcut in Shortcuts)
                File.WriteAllText(shortcut, "");
            // Feed 98 is removed in one case only, while feed 99 has to stay in every case.
            run.SetValue(Feeds, "98", "feed");
            run.SetValue(Feeds, "99", "feed");
            // The ; line is a comment, and "ProdNum = KX123AA" has spaces around = that must be
            // trimmed; these keys become pcbrand, productnumber, modelnumber and serialnumber.
            File.WriteAllText(run.Drive("hp/bin/RStonePost.INI"),
                "; read by UpdateSystemProperties\n[bios strings]\nbrandname=HP Pavilion\nProdNum = KX123AA\nModelName=p6000\n" +
                "[SMBIOSType1]\nSerialNumber=CNX1234567\n");
        }

        /// <summary>
        /// All three values go under the one key given, so a test can place the product under the
        /// installer Products key or the Uninstall key; the expected output repeats the /X part of
        /// UninstallString with the silent flags added.
        /// </summary>
        void AddProduct(string key, string location, string displayVersion)
        {
            run.SetValue(key, "InstallLocation", location);
            run.SetValue(key, "DisplayVersion", displayVersion);
            run.SetValue(key, "UninstallString", "MsiExec.exe /X" + ProductId);
        }

        [Fact]
        public void ForceUninstallRemovesAnOlderAdvisorAndWritesTheSystemProperties()
        {
            AddProduct(Products + @"\" + ProductId + @"\InstallProperties", DefaultLocation, "3.1.5");
            Process advisor = run.StartNamed("HPAdvisor");

            // Version 3.1.5 is expected to be stored as "31", and cycle joins release and brand as
            // "70;HP Pavilion".
            string output = run.Run("forceuninstall", "32").Output;

            Assert.Equal(Uninstalled + ProgramRun.QuickLaunchToggles, output);
            Assert.True(advisor.WaitForExit(5000));
            Assert.Equal("true", run.GetValue(ProgramRun.SystemProperties, "AdvisorNonDashMode"));
            Assert.Equal("31", run.GetValue(ProgramRun.SystemProperties, "AdvisorCurrentVersion"));
            Assert.False(run.KeyExists(@"SOFTWARE\MellaDor\IXVEVO Advisor"));
            Assert.False(File.Exists(Shortcuts[0]) || File.Exists(Shortcuts[1]));
            Assert.False(Directory.Exists(InstallFolder));
            string[,] properties =
            {
                { "country", "US" }, { "language", "en" }, { "OSBit", "64" }, { "release", "70" },
                { "pcbrand", "HP Pavilion" }, { "productnumber", "KX123AA" }, { "serialnumber", "CNX1234567" },
                { "modelnumber", "p6000" }, { "cycle", "70;HP Pavilion" },
            };
            for (int i = 0; i < properties.GetLength(0); i++)
                Assert.Equal(properties[i, 1], run.GetValue(ProgramRun.SystemProperties, properties[i, 0]));
        }

        [Fact]
        public void ForceUninstallGoesOnWhenASubfolderCannotBeListed()
        {
            AddProduct(Products + @"\" + ProductId + @"\InstallProperties", DefaultLocation, "3.1.5");
            string locked = Path.Combine(InstallFolder, "locked");
            Directory.CreateDirectory(locked);
            File.WriteAllText(Path.Combine(locked, "feeds.xml"), "");
            // chmod 000 makes the folder unreadable, and HonourAccessRights stops root from
            // reading it anyway; the run must still finish, remove the exe and write the
            // properties.
            Process.Start("chmod", "000 \"" + locked + "\"").WaitForExit();
            run.HonourAccessRights = true;

            Assert.Equal(Uninstalled + ProgramRun.QuickLaunchToggles, run.Run("forceuninstall", "32").Output);

            Assert.Equal("70;HP Pavilion", run.GetValue(ProgramRun.SystemProperties, "cycle"));
            Assert.False(File.Exists(Path.Combine(InstallFolder, "bin", "HPAdvisor.exe")));
        }

        /// <summary>
        /// Neither case uninstalls: version 3.2 at the default location removes feed 98, while
        /// 3.1.5 elsewhere leaves it.
        /// </summary>
        [Theory]
        [InlineData(DefaultLocation, "3.2", true)]
        [InlineData(@"\Other\IXVEVO Advisor\", "3.1.5", false)]
        public void ForceUninstallKeepsTheUpgradeOnlyVersionAndInstallsElsewhere(string location, string displayVersion, bool feedRemoved)
        {
            AddProduct(Products + @"\" + ProductId + @"\InstallProperties", location, displayVersion);

            Assert.Equal("", run.Run("forceuninstall", "32").Output);

            Assert.True(Directory.Exists(InstallFolder));
            Assert.Null(run.GetValue(ProgramRun.SystemProperties, "AdvisorNonDashMode"));
            Assert.Equal(feedRemoved, run.GetValue(Feeds, "98") == null);
            Assert.Equal("feed", run.GetValue(Feeds, "99"));
        }

        [Fact]
        public void ForceUninstallFindsAProductOnlyUnderTheUninstallKeyAndKeepsStoredProperties()
        {
            AddProduct(Uninstall + @"\" + ProductId, DefaultLocation, "3.1.5");
            run.SetValue(ProgramRun.SystemProperties, "country", "DE");
            run.SetValue(ProgramRun.SystemProperties, "pcbrand", "Compaq");

            // No bitness argument is passed here; StartsWith accepts whatever follows the
            // uninstall line, and the stored country and pcbrand win over LANG and the INI, giving
            // "70;Compaq".
            Assert.StartsWith(Uninstalled, run.Run("forceuninstall").Output);

            Assert.False(Directory.Exists(InstallFolder));
            Assert.Equal("DE", run.GetValue(ProgramRun.SystemProperties, "country"));
            Assert.Equal("70;Compaq", run.GetValue(ProgramRun.SystemProperties, "cycle"));
        }

        public void Dispose()
        {
            // run.Dispose kills the sleep copies and deletes the working folder first; File.Delete
            // below raises no error for a shortcut that is already gone.
            run.Dispose();
            if (Directory.Exists("/MellaDor"))
                Directory.Delete("/MellaDor", true);
            foreach (string shortcut in Shortcuts)
                File.Delete(shortcut);
            if (madeShortcutRoot)
                Directory.Delete("/usr/share/Microsoft", true);
        }
    }
}
