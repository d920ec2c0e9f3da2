// Stand-in for Windows' disk performance counters, compiled off Windows:
// "Avg. Disk Queue Length" of a LogicalDisk or PhysicalDisk instance, read from Linux's /proc/diskstats.
// Instances are the device names there (vda, sda1, ...); _Total sums the whole disks under /sys/block.
using System.IO;
using System.Linq;

namespace System.Diagnostics
{
    /// <summary>
    /// Unlike the .NET PerformanceCounter, this stub is not IDisposable, so it cannot be used in a
    /// using statement.
    /// </summary>
    class PerformanceCounter
    {
        private readonly string CategoryName;
        private readonly string InstanceName;
        private readonly string[] Devices;
        private readonly Stopwatch Elapsed = new Stopwatch();
        private long WeightedMilliseconds;

        public PerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            if (categoryName != "LogicalDisk" && categoryName != "PhysicalDisk")
            {
                throw new InvalidOperationException("Category " + categoryName + " does not exist.");
            }

            if (counterName != "Avg. Disk Queue Length")
            {
                throw new InvalidOperationException("Counter " + counterName + " does not exist in category " + categoryName + ".");
            }

            CategoryName = categoryName;
            InstanceName = instanceName;
            Devices = instanceName == "_Total"
                ? Directory.GetFileSystemEntries("/sys/block").Select(Path.GetFileName).ToArray()
                : new[] { instanceName };
        }

        public float NextValue()
        {
            // Field 11 after the device name: weighted milliseconds spent doing I/O.
            long[] Samples = File.ReadLines("/proc/diskstats")
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => Devices.Contains(fields[2]))
                .Select(fields => long.Parse(fields[13]))
                .ToArray();

            if (Samples.Length == 0)
            {
                throw new InvalidOperationException("Instance " + InstanceName + " does not exist in category " + CategoryName + ".");
            }

            long Total = Samples.Sum();
            float Value = Elapsed.IsRunning
                ? (Total - WeightedMilliseconds) / (float)Elapsed.Elapsed.TotalMilliseconds
                : 0;
            WeightedMilliseconds = Total;
            Elapsed.Restart();
            return Value;
        }
    }
}
