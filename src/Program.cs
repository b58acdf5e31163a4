/*
 * Main compares the first argument, ignoring case, against five command names, logs the one it
 * finds and passes it with the full argument array to CommandLineParser.Run. Any other first
 * argument, or none, leaves the command empty, so nothing runs. Exceptions escaping Run are logged
 * and swallowed, so Main still returns normally.
 */
using System;
using Microsoft.Win32;
using System.Management;

namespace AdvisorUpgrade
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {

                #region local variables

                // Stays empty unless args[0] matches one of the five names below, which skips Run.
                string commandLine = string.Empty;

                #endregion

                #region command line parsing

                // ToLower makes the match ignore case, so "RemoveAll" selects removeall; each
                // branch checks args for null and length before reading args[0].
                if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]) && args[0].ToLower() == "removeall")
                {
                    commandLine = "removeall";
                    LogHelper.Log("Main", "call removeall");
                }
                else if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]) && args[0].ToLower() == "resetquicklaunch")
                {
                    commandLine = "resetquicklaunch";
                    LogHelper.Log("Main", "call resetquicklaunch");
                }
                else if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]) && args[0].ToLower() == "forceuninstall")
                {
                    commandLine = "forceuninstall";
                    LogHelper.Log("Main", "call forceuninstall");
                }
                else if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]) && args[0].ToLower() == "removesidebargadget")
                {
                    commandLine = "removesidebargadget";
                    LogHelper.Log("Main", "call removesidebargadget");
                }
                else if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]) && args[0].ToLower() == "cpeexitcode")
                {
                    commandLine = "cpeexitcode";
                    LogHelper.Log("Main", "call cpeexitcode");
                }

                #endregion

                #region process the command line

                // The whole array goes on because Run reads args[1], such as the exit code for
                // cpeexitcode.
                if (!string.IsNullOrEmpty(commandLine))
                    CommandLineParser.Run(commandLine, args);

                #endregion

            }
            catch (Exception ex)
            {
                #region log Exception

                // The exception is not rethrown; LogHelper.Log catches its own write failure and
                // returns -1.
                LogHelper.Log(ex, "Main");

                #endregion
            }
        }
    }
}
