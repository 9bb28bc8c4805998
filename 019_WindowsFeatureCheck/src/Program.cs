/*
 * Dispatches on the first command-line argument: one switch lists Windows features through an
 * in-process PowerShell runspace, the other starts an executable under the Windows directory
 * through the shell. Other arguments are ignored, and an unmatched switch does nothing.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace WindowsFeatureCheck
{
    internal static class Program
    {
        static void EnumerateWindowsFeatures()
        {
            // create Powershell runspace
            Runspace runspace = RunspaceFactory.CreateRunspace();

            // open the runspace
            runspace.Open();

            // create a pipeline and feed it the script text
            Pipeline pipeline = runspace.CreatePipeline();
            // The module import is added ahead of Get-WindowsFeature so that the cmdlet is loaded
            // when the pipeline runs.
            pipeline.Commands.AddScript("Import-Module ServerManager");
            pipeline.Commands.AddScript("Get-WindowsFeature");
            foreach (PSObject o in pipeline.Invoke())
            {
                // Each result becomes one tab-separated line: name, installed flag, display name.
                Console.Out.WriteLine("{0}\t{1}\t{2}", o.Properties["name"].Value, o.Properties["installed"].Value, o.Properties["DisplayName"].Value);
            }
            Console.Out.WriteLine();
        }

        private static void Main(string[] args)
        {
            // With no arguments the program exits without output.
            if (args.Length == 0)   return;
            string parameter = args[0];
            if (parameter == "-EnumWindowsFeatures")
                EnumerateWindowsFeatures();
            else
                if (parameter == "-StartServerManager")
                {
                    // %windir% is expanded first, so the full system path is handed to the shell.
                    Process.Start(new ProcessStartInfo(Environment.ExpandEnvironmentVariables(@"%windir%\system32\inetsrv\InetMgr.exe")) { UseShellExecute = true });
                }
        }
    }
}
