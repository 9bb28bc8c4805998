/*
 * Runs the WindowsFeatureCheck program in-process through its entry point and checks the output of
 * one option and the process started by another.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Security.Tests.WindowsFeatureCheck
{
    public class ProgramTests
    {
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            var previous = Console.Out;
            // Console.Out is restored in finally, so a throwing program does not leave the console
            // redirected for later tests.
            Console.SetOut(output);
            try
            {
                System.Reflection.Assembly.Load("WindowsFeatureCheck").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        [Fact]
        public void EnumWindowsFeaturesPrintsOneTabSeparatedLinePerFeatureThenABlankLine()
        {
            var lines = Run("-EnumWindowsFeatures").Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Contains("Web-Mgmt-Tools\tTrue\tManagement Tools", lines);
            Assert.Contains("Web-Asp-Net45\tFalse\tASP.NET 4.5", lines);
            // The output ends with two newlines, so splitting leaves two empty strings at the end.
            Assert.Equal(new[] { "", "" }, new[] { lines[lines.Length - 2], lines[lines.Length - 1] });
            // Options are matched case-sensitively: the lowercase option and no arguments both
            // print nothing.
            Assert.Equal("", Run("-enumwindowsfeatures") + Run());
        }

        [Fact]
        public void StartServerManagerStartsTheIisManagerUnderWindir()
        {
            var windir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var inetsrv = Directory.CreateDirectory(Path.Combine(windir, "system32", "inetsrv")).FullName;
            var started = Path.Combine(inetsrv, "started");
            // InetMgr.exe is written as an executable shell script that creates the marker file
            // when run; windir then points at the temporary folder.
            File.WriteAllText(Path.Combine(inetsrv, "InetMgr.exe"), "#!/bin/sh\necho started > '" + started + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(inetsrv, "InetMgr.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("windir", windir);

            Run("-StartServerManager");

            // Polls for up to 100 × 100 ms, ten seconds, since the program may return before the
            // started process writes the marker.
            for (var i = 0; i < 100 && !File.Exists(started); i++) Thread.Sleep(100);
            Assert.True(File.Exists(started));
            Directory.Delete(windir, true);
        }
    }
}
