/*
 * Runs the built check_DiskQueueLength program as a child process and checks its exit code and
 * trimmed standard output. Together the tests cover the manual, argument errors and the OK,
 * WARNING, CRITICAL and UNKNOWN results, expecting a status line, then a pipe and performance data
 * ending in the warning and critical thresholds.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace check_DiskQueueLength.Tests
{
    public class ProgramTests
    {
        private static (int ExitCode, string Output) Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // The program is loaded from the test's own output directory, so it must be built and
            // copied there beforehand.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "check_DiskQueueLength.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            using Process process = Process.Start(start);
            // Reading all output before WaitForExit keeps the child from blocking on a full pipe;
            // Trim drops the trailing newline so exact comparisons work.
            string output = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void ManualIsPrintedForHelpAndForNoArgument()
        {
            (int exitCode, string output) = Run("-h");
            Assert.Equal(3, exitCode);
            Assert.Contains("Arguments of check_DiskQueueLength:", output);

            (exitCode, output) = Run();
            // With no argument the manual is still printed, but the exit code is 0 rather than the
            // 3 seen for -h.
            Assert.Equal(0, exitCode);
            Assert.Contains("Arguments of check_DiskQueueLength:", output);
        }

        [Fact]
        public void BadArgumentsPrintAnErrorAndExitUnknown()
        {
            Assert.Equal((3, "ERROR in parsing argument -u: missing value"), Run("-u"));
            Assert.Equal((3, "ERROR: argument -x isn't valid, type check_DiskQueueLength.exe -h for the help"), Run("-x"));
            Assert.Equal((3, "ERROR: -c <critical value> is a mandatory argument, type check_DiskQueueLength.exe -h for the help"),
                Run("-u", "_Total", "-w", "2"));
        }

        [Fact]
        public void LogicalDiskBelowWarningIsOk()
        {
            (int exitCode, string output) = Run("-u", "_Total", "-w", "1000", "-c", "2000");
            Assert.Equal(0, exitCode);
            // The backreference requires the performance value to equal the displayed value, both
            // with four decimals.
            Assert.Matches(@"^OK: Avg\. Disk Queue Length is (\d+\.\d{4})\|AvgDiskQueueLength=\1;1000;2000;;$", output);
        }

        [Fact]
        public void PhysicalDiskAtWarningOrCriticalIsReported()
        {
            (int exitCode, string output) = Run("--PhysicalDisk", "-u", "_Total", "-w", "0", "-c", "1000");
            Assert.Equal(1, exitCode);
            Assert.Matches(@"^WARNING: Avg\. Disk Queue Length is \d+\.\d{4}\|AvgDiskQueueLength=\d+\.\d{4};0;1000;;$", output);

            (exitCode, output) = Run("-u", "_Total", "-w", "0", "-c", "0");
            Assert.Equal(2, exitCode);
            Assert.Matches(@"^CRITICAL: Avg\. Disk Queue Length is \d+\.\d{4}\|AvgDiskQueueLength=\d+\.\d{4};0;0;;$", output);
        }

        [Fact]
        public void UnreadableCounterIsUnknown()
        {
            (int exitCode, string output) = Run("-u", "nosuchdisk", "-w", "2", "-c", "4");
            Assert.Equal(3, exitCode);
            // An unreadable instance still emits performance data, with the value 0.
            Assert.Matches(@"^UNKNOWN: .*nosuchdisk.*\|AvgDiskQueueLength=0;2;4;;$", output);
        }
    }
}
