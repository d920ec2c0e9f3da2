/*
 * Reads the Windows "Avg. Disk Queue Length" performance counter for one disk instance, averages
 * ten samples taken one second apart, and reports a status line with a matching exit code for a
 * monitoring system. Main parses the flags and requires -u, -w and -c. It then picks the
 * LogicalDisk or PhysicalDisk category, samples the counter, and compares the average against the
 * critical threshold first and the warning threshold second. Nearly every path ends through
 * Environment.Exit with a Check value. A run with no arguments is the exception: it prints the
 * help from Manual and returns normally.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Globalization;


namespace check_DiskQueueLength
{
    /// <summary>
    /// Exit codes the process returns. The caller reads these numbers, so changing them changes how
    /// each result is classified.
    /// </summary>
    enum Check
    {
        OK = 0,
        WARNING = 1,
        CRITICAL = 2,
        UNKNOWN = 3
    }

    class Program
    {
        static void Main(string[] args)
        {
            string DiskUnit = "";
            bool PhysicalDisk = false;
            float Warning = 0;
            float Critical = 0;
            float AVGDiskQueueLength = 0;
            float AVGDiskQueueLengthTotal = 0;
            int Samples = 0;
            // These flags record that each mandatory option was seen, because the numeric defaults
            // of zero alone could not tell a missing -w from an explicit -w 0.
            bool isAtLeastOne_ArgumentU = false;
            bool isAtLeastOne_ArgumentW = false;
            bool isAtLeastOne_ArgumentC = false;

            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Options that take a value advance i past it with ++i, so the loop never
                    // treats a value as an option. A repeated option simply overwrites the earlier
                    // value.
                    switch (args[i])
                    {
                        case "-u":
                            // A value option given as the last argument has nothing after it, so
                            // the run ends with UNKNOWN instead of reading past the end of the
                            // array.
                            if (args.Length > i + 1)
                            {
                                DiskUnit = args[++i];
                                isAtLeastOne_ArgumentU = true;
                            }
                            else
                            {
                                Console.WriteLine("ERROR in parsing argument -u: missing value");
                                Environment.Exit((int)Check.UNKNOWN);
                            }
                            break;
                        case "-w":
                            if (args.Length > i + 1)
                            {
                                // Invariant culture means the decimal separator is always a dot,
                                // so -w 2.5 reads as two and a half whatever the system locale.
                                Warning = Convert.ToSingle(args[++i], CultureInfo.InvariantCulture);
                                isAtLeastOne_ArgumentW = true;
                            }
                            else
                            {
                                Console.WriteLine("ERROR in parsing argument -w: missing value");
                                Environment.Exit((int)Check.UNKNOWN);
                            }
                            break;
                        case "-c":
                            if (args.Length > i + 1)
                            {
                                Critical = Convert.ToSingle(args[++i], CultureInfo.InvariantCulture);
                                isAtLeastOne_ArgumentC = true;
                            }
                            else
                            {
                                Console.WriteLine("ERROR in parsing argument -c: missing value");
                                Environment.Exit((int)Check.UNKNOWN);
                            }
                            break;
                        case "--PhysicalDisk":
                            PhysicalDisk = true;
                            break;
                        case "-h":
                            // Asking for help explicitly exits with UNKNOWN. A run with no
                            // arguments prints the same text but exits with code 0.
                            Manual();
                            Environment.Exit((int)Check.UNKNOWN);
                            break;
                        default:
                            Console.WriteLine(
                                "ERROR: argument " +
                                args[i] +
                                " isn't valid, type check_DiskQueueLength.exe -h for the help");
                            Environment.Exit((int)Check.UNKNOWN);
                            break;
                    }
                }

                // The mandatory checks run only after the whole loop, so options may appear in any
                // order.
                if (!isAtLeastOne_ArgumentU)
                {
                    Console.WriteLine("ERROR: -u <disk unit> is a mandatory argument, type check_DiskQueueLength.exe -h for the help");
                    Environment.Exit((int)Check.UNKNOWN);
                }

                if (!isAtLeastOne_ArgumentW)
                {
                    Console.WriteLine("ERROR: -w <warning value> is a mandatory argument, type check_DiskQueueLength.exe -h for the help");
                    Environment.Exit((int)Check.UNKNOWN);
                }

                if (!isAtLeastOne_ArgumentC)
                {
                    Console.WriteLine("ERROR: -c <critical value> is a mandatory argument, type check_DiskQueueLength.exe -h for the help");
                    Environment.Exit((int)Check.UNKNOWN);
                }

                // Counter creation and sampling sit inside the try, so an unknown category or
                // instance name given with -u comes out as an UNKNOWN line carrying the exception
                // message.
                try
                {
                    PerformanceCounter counter;

                    if (PhysicalDisk)
                    {
                        counter = new PerformanceCounter("PhysicalDisk", "Avg. Disk Queue Length", DiskUnit);
                    }
                    else
                    {
                        counter = new PerformanceCounter("LogicalDisk", "Avg. Disk Queue Length", DiskUnit);
                    }

                    // The loop takes ten reads one second apart, so a check lasts about ten
                    // seconds. When the loop ends, Samples equals 10 and becomes the divisor:
                    // readings that sum to 18.5 give an average of 1.85.
                    for (Samples = 0; Samples < 10; Samples++)
                    {
                        AVGDiskQueueLengthTotal += counter.NextValue();
                        Thread.Sleep(1000);
                    }

                    AVGDiskQueueLength = AVGDiskQueueLengthTotal / Samples;

                    // Critical is tested before warning, so a value above both thresholds reports
                    // CRITICAL. With -w 2 -c 4, an average of 3.2 gives WARNING and exit 1.
                    // Exactly 4.0 gives CRITICAL, because the comparison is inclusive.
                    if (AVGDiskQueueLength >= Critical)
                    {
                        // The text before the pipe is the human-readable message. After the pipe
                        // comes label=value;warning;critical, followed by two empty fields. The
                        // measured value is formatted to four decimal places in both places.
                        Console.WriteLine(
                                        "CRITICAL: Avg. Disk Queue Length is " +
                                            string.Format("{0:0.0000}", AVGDiskQueueLength) +
                                             "|AvgDiskQueueLength=" +
                                             string.Format("{0:0.0000}", AVGDiskQueueLength) +
                                             ";" +
                                             Warning +
                                             ";" +
                                             Critical +
                                             ";;"
                                             );
                        Environment.Exit((int)Check.CRITICAL);
                    }
                    else if (AVGDiskQueueLength >= Warning)
                    {
                        Console.WriteLine(
                            "WARNING: Avg. Disk Queue Length is " +
                                string.Format("{0:0.0000}", AVGDiskQueueLength) +
                            "|AvgDiskQueueLength=" +
                             string.Format("{0:0.0000}", AVGDiskQueueLength) +
                             ";" +
                             Warning +
                             ";" +
                             Critical +
                             ";;"
                            );
                        Environment.Exit((int)Check.WARNING);
                    }
                    else
                    {
                        Console.WriteLine(
                            "OK: Avg. Disk Queue Length is " +
                                string.Format("{0:0.0000}", AVGDiskQueueLength) +
                            "|AvgDiskQueueLength=" +
                             string.Format("{0:0.0000}", AVGDiskQueueLength) +
                             ";" +
                             Warning +
                             ";" +
                             Critical +
                             ";;"
                            );
                        Environment.Exit((int)Check.OK);
                    }  
                }
                catch (Exception ex)
                {
                    // No measurement exists on this path, so the value is reported as 0. The
                    // thresholds are still echoed, which keeps the data after the pipe in the same
                    // shape as on a successful run.
                    Console.WriteLine(
                        "UNKNOWN: " +
                        ex.Message +
                        "|AvgDiskQueueLength=0;" +
                         Warning +
                         ";" +
                         Critical +
                         ";;"
                        );
                    Environment.Exit((int)Check.UNKNOWN);
                }
            }
            else
            {
                // With no arguments at all, only the help is printed. Main then returns and the
                // process exits with 0, which a caller would read as OK.
                Manual();
            }
        }

        /// <summary>
        /// Prints usage text listing the accepted options and sample invocations. It does not exit
        /// itself, so each caller decides the exit code.
        /// </summary>
        private static void Manual()
        {
            // The -u value must match an instance name the chosen category exposes, and instance
            // names differ between LogicalDisk and PhysicalDisk, as the paired examples show.
            Console.WriteLine("AUTHOR: Jane Sample\n\n" +
                "WEBSITE: http://www.author-site.example/\n\n" +
                "Arguments of check_DiskQueueLength:\n\n" +
                "    -u \"<Disk Unit>\"\n" +
                "    -w <warning value>\n" +
                "    -c <critical value>\n" +
                "    --PhysicalDisk to get Avg. of Physical Disc(s)\n" +
                "\n" +
                "If you don't add --PhysicalDisk then you will get Avg. Disk Queue Length of Logical Disk.\n" +
                "\n" +
                "Examples:\n" +
                "\n" +
                "check_DiskQueueLength.exe -u \"0 C:\" -w 2 -c 4 --PhysicalDisk\n\n" +
                "check_DiskQueueLength.exe -u _Total -w 2 -c 4 --PhysicalDisk\n\n" +
                "check_DiskQueueLength.exe -u C: -w 2 -c 4\n\n" +
                "check_DiskQueueLength.exe -u _Total -w 2 -c 4\n\n" +
                "NB: If you don't know what to put as <disk unit> after -u (especially if you use the switch --PhysicalDisk), please use the Performance Monitor of your Windows server to see the correct name of disk unit.");
        }
    }
}
