/*
 * Runs two built console programs as child processes and checks their printed lines. Run requires
 * exit code zero and returns the non-empty trimmed lines, which each test matches in order against
 * patterns built from its label or degree table.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Starts the built program as its user does, with dotnet and its dll from this test's
        /// output folder, and returns the lines it printed.
        /// </summary>
        private static string[] Run(string dll)
        {
            var startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll))
            {
                RedirectStandardOutput = true
            };
            using var process = Process.Start(startInfo);
            // Output is read before waiting, so the child cannot stall on a full pipe while the
            // test waits.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            // TrimEntries also strips a trailing '\r', so Windows line endings still fit the
            // anchored patterns.
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        [Fact]
        public void SumWithCalculationPrintsTenWaysAndSynchronisedResults()
        {
            // The last label holds the processor count, so it is built at run time.
            string[] labels =
            {
                "One thread foreach", "Unsafe Parallel.Foreach", "Parallel.Foreach with lock",
                "Unsafe Parallel.For", "Parallel.For with lock", "Simple one thread Linq", "Linq as Parallel",
                "Parallel.For and LocalState without lock", "Parallel.For and LocalState with lock",
                $"Simple {Environment.ProcessorCount} tasks"
            };
            int[] synchronised = { 0, 2, 4, 5, 6, 8, 9 };

            string[] lines = Run("SumWithCalculation.dll");

            Assert.Equal(labels.Length, lines.Length);
            for (int i = 0; i < labels.Length; i++)
            {
                // Labels are escaped because they contain dots; group 1 captures the printed
                // result.
                Match match = Regex.Match(lines[i], $@"^{Regex.Escape(labels[i])} in: \t+\d+ \twith result (\S+)$");
                Assert.True(match.Success, lines[i]);
                if (synchronised.Contains(i))
                {
                    Assert.Equal("40000000", match.Groups[1].Value);
                }
            }
        }

        [Fact]
        public void DegreeOfParallelismPrintsFourteenTimingsInOrder()
        {
            int[] degrees = { 1, 2, 4, 8, 16, 32, 64 };

            string[] lines = Run("DegreeOfParallelism.dll");

            Assert.Equal(2 * degrees.Length, lines.Length);
            for (int i = 0; i < degrees.Length; i++)
            {
                // The fraction separator may be a dot or a comma, depending on culture.
                Assert.Matches($@"^DegreeOfParallelism {degrees[i]}\. Sum Calculated in: \d+([.,]\d+)?$", lines[i]);
                Assert.Matches(
                    $@"^Parallelism = +{degrees[i]} rewrite calculated values to results array by parallel with for in: \d+([.,]\d+)?$",
                    lines[degrees.Length + i]);
            }
        }
    }
}
