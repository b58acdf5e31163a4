using System.Diagnostics;
using System.IO;
using Xunit;

namespace AdvisorUpgrade.Tests
{
    public class CommandTests
    {
        [Fact]
        public void CpeExitCodeZeroAfterAnOldAdvisorAsksForAReboot()
        {
            using (var run = new ProgramRun())
            {
                run.SetValue(ProgramRun.SystemProperties, "AdvisorCurrentVersion", "15");

                // Unix keeps 8 bits of the exit status: 3010 is seen as 194.
                Assert.Equal(3010 % 256, run.Run("cpeexitcode", "0").ExitCode);
                // The file keeps the full 3010 even though the exit status is cut to 194, which is
                // why both are asserted.
                Assert.Equal("3010", File.ReadAllText(run.Drive("hp/bin/logs/cpeExitCode.txt")));
                // Version 15 with a code of 0 is the only case here that turns into 3010; the log
                // line names both values.
                Assert.Contains("Error Level : 3010, Advisor Current Version : 15", run.Log);
            }
        }

        /// <summary>
        /// Cases: a nonzero code of 7 passes through unchanged, a stored version of 20 asks no
        /// reboot, and with no stored version a 0 stays 0.
        /// </summary>
        [Theory]
        [InlineData("7", null, 7)]
        [InlineData("0", "20", 0)]
        [InlineData("0", null, 0)]
        public void CpeExitCodeKeepsANonzeroCodeAndAsksNoRebootFromANewOrMissingVersion(string code, string storedVersion, int expected)
        {
            using (var run = new ProgramRun())
            {
                if (storedVersion != null)
                    run.SetValue(ProgramRun.SystemProperties, "AdvisorCurrentVersion", storedVersion);

                Assert.Equal(expected, run.Run("cpeexitcode", code).ExitCode);
                // The expected codes are below 256, so the exit status and the file's text agree
                // here.
                Assert.Equal(expected.ToString(), File.ReadAllText(run.Drive("hp/bin/logs/cpeExitCode.txt")));
            }
        }

        [Fact]
        public void AnUnknownCommandWordDoesNothing()
        {
            using (var run = new ProgramRun())
            {
                Assert.Equal(0, run.Run("removeeverything").ExitCode);
                // The logs folder already exists from the ProgramRun constructor, so a missing log
                // file shows the program wrote nothing.
                Assert.False(File.Exists(run.Drive("hp/bin/logs/UpdateAdvisor.log")));
            }
        }

        [Fact]
        public void RemoveSideBarGadgetRemovesBothGadgetFoldersInNonDashMode()
        {
            using (var run = new ProgramRun())
            {
                string[] gadgets = MakeGadgets(run);
                run.SetValue(ProgramRun.SystemProperties, "AdvisorNonDashMode", "true");

                run.Run("removesidebargadget");

                Assert.False(Directory.Exists(gadgets[0]));
                Assert.False(Directory.Exists(gadgets[1]));
            }
        }

        /// <summary>
        /// Each case blocks removal one way: the first leaves AdvisorNonDashMode unset under
        /// English, the second sets it but runs with a German LANG.
        /// </summary>
        [Theory]
        [InlineData(null, "en_US.UTF-8")]
        [InlineData("true", "de_DE.UTF-8")]
        public void RemoveSideBarGadgetKeepsTheGadgetsWithoutTheFlagOrOutsideEnglish(string nonDashMode, string lang)
        {
            using (var run = new ProgramRun())
            {
                string[] gadgets = MakeGadgets(run);
                if (nonDashMode != null)
                    run.SetValue(ProgramRun.SystemProperties, "AdvisorNonDashMode", nonDashMode);
                run.Lang = lang;

                run.Run("removesidebargadget");

                // Checking gadget.xml, not just the folder, also fails if the gadget's contents
                // were deleted but its folder was left.
                Assert.True(File.Exists(Path.Combine(gadgets[0], "gadget.xml")));
                Assert.True(File.Exists(Path.Combine(gadgets[1], "gadget.xml")));
            }
        }

        /// <summary>
        /// Builds both the 64-bit and the x86 Program Files copies of the gadget, each with an
        /// en-US subfolder and a gadget.xml, so removal must delete folders that are not empty.
        /// </summary>
        static string[] MakeGadgets(ProgramRun run)
        {
            string[] gadgets =
            {
                run.Drive("Program Files/Windows Sidebar/Gadgets/ExperienceCenter.gadget"),
                run.Drive("Program Files (x86)/Windows Sidebar/Gadgets/ExperienceCenter.gadget"),
            };
            foreach (string gadget in gadgets)
            {
                Directory.CreateDirectory(Path.Combine(gadget, "en-US"));
                File.WriteAllText(Path.Combine(gadget, "gadget.xml"), "<gadget/>");
            }
            return gadgets;
        }

        [Fact]
        public void RemoveAllEndsAdvisorAndSsdkAndNothingElse()
        {
            using (var run = new ProgramRun())
            {
                Process advisor = run.StartNamed("HPAdvisor");
                Process ssdk = run.StartNamed("SSDK04");
                Process other = run.StartNamed("OtherApp");

                run.Run("removeall");

                // WaitForExit(5000) is true only if the sleep copy ended within five seconds;
                // OtherApp must still be running.
                Assert.True(advisor.WaitForExit(5000));
                Assert.True(ssdk.WaitForExit(5000));
                Assert.False(other.HasExited);
            }
        }

        /// <summary>
        /// Release 93 and a missing release both print the two taskbar messages, lParam 0 then 1;
        /// release 94 prints nothing.
        /// </summary>
        [Theory]
        [InlineData("93", true)]
        [InlineData("94", false)]
        [InlineData(null, true)]
        public void ResetQuickLaunchTogglesTheBarOffAndOnBelowRelease94(string release, bool toggled)
        {
            using (var run = new ProgramRun())
            {
                if (release != null)
                    run.SetValue(ProgramRun.SystemProperties, "release", release);

                string output = run.Run("resetquicklaunch").Output;

                Assert.Equal(toggled ? ProgramRun.QuickLaunchToggles : "", output);
            }
        }
    }
}
