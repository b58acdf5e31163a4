using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// Every test starts processes that share the machine's process names and the folders that Mono
// maps outside the working folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvisorUpgrade.Tests
{
    /// <summary>
    /// Runs the built AdvisorUpgrade.exe as a user does: under Mono with MONO_IOMAP=all, in a
    /// working folder of its own that holds the C: drive (a folder C: and a link c: to it), with a
    /// registry folder of its own and the stubs/ stand-ins on the paths.
    /// </summary>
    sealed class ProgramRun : IDisposable
    {
        public const string SystemProperties = @"SOFTWARE\MellaDor\System Properties";

        /// <summary>What the taskbar stand-in prints when the quick launch bar is reset.</summary>
        public const string QuickLaunchToggles =
            "SendMessage hWnd=0x10010 Msg=0x4ED wParam=0 lParam=0\n" +
            "SendMessage hWnd=0x10010 Msg=0x4ED wParam=0 lParam=1\n";

        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdvisorUpgrade.exe");

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "advisor-" + Guid.NewGuid().ToString("N"));
        public string Lang = "en_US.UTF-8";
        /// <summary>Runs the program as an account that access rights hold for, even when the tests run as root.</summary>
        public bool HonourAccessRights;
        readonly List<Process> started = new List<Process>();

        public ProgramRun()
        {
            Directory.CreateDirectory(Drive("hp/bin/logs"));
            Process.Start("ln", "-s C: \"" + Path.Combine(Folder, "c:") + "\"").WaitForExit();
        }

        /// <summary>A path on the C: drive stand-in, given with slashes.</summary>
        public string Drive(string path) => Path.Combine(Folder, "C:", path);

        string KeyFolder(string key) =>
            Path.Combine(new[] { Folder, "registry", "LocalMachine" }.Concat(key.ToLowerInvariant().Split('\\')).ToArray());

        public bool KeyExists(string key) => Directory.Exists(KeyFolder(key));

        /// <summary>Writes a string value into Mono's registry file of the key.</summary>
        public void SetValue(string key, string name, string value)
        {
            string file = Path.Combine(KeyFolder(key), "values.xml");
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value));
            Directory.CreateDirectory(KeyFolder(key));
            values.Save(file);
        }

        public string GetValue(string key, string name)
        {
            string file = Path.Combine(KeyFolder(key), "values.xml");
            if (!File.Exists(file))
                return null;
            return XElement.Load(file).Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
        }

        /// <summary>Starts a copy of /bin/sleep under the given process name.</summary>
        public Process StartNamed(string name)
        {
            string copy = Path.Combine(Folder, name);
            File.Copy("/bin/sleep", copy);
            Process process = Process.Start(new ProcessStartInfo(copy, "60") { UseShellExecute = false });
            started.Add(process);
            return process;
        }

        /// <summary>Runs the program with the given arguments; returns its exit status and output.</summary>
        public (int ExitCode, string Output) Run(params string[] args)
        {
            string stubs = Path.Combine(Root, "stubs");
            string command = "\"" + Exe + "\" " + string.Join(" ", args);
            bool dropRights = HonourAccessRights && Environment.UserName == "root";
            var info = new ProcessStartInfo(dropRights ? "setpriv" : "mono", dropRights ? "--bounding-set=-dac_override,-dac_read_search mono " + command : command)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Folder,
            };
            info.EnvironmentVariables.Remove("LC_ALL");
            info.EnvironmentVariables["LANG"] = Lang;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            info.EnvironmentVariables["PATH"] = stubs + ":" + info.EnvironmentVariables["PATH"];
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = stubs;
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(stubs, "libwinpaths.so") + ":" + Path.Combine(stubs, "libkernel32.so");
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        public string Log => File.ReadAllText(Drive("hp/bin/logs/UpdateAdvisor.log"));

        static string FindRoot(string folder)
        {
            while (!File.Exists(Path.Combine(folder, "src", "AdvisorUpgrade.csproj")))
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            return folder;
        }

        public void Dispose()
        {
            foreach (Process process in started.Where(p => !p.HasExited))
                process.Kill();
            Directory.Delete(Folder, true);
        }
    }
}
