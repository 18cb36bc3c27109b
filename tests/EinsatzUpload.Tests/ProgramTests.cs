using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EinsatzUpload.Tests
{
    public class ProgramTests
    {
        // Runs the built program as its users do, as a child process, and returns all that it printed.
        static string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "EinsatzUpload.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output + error.Result;
            }
        }

        [Fact]
        public void BadCommandLinePrintsHelpAndUploadsNothing()
        {
            var output = Run("-S", "Brand", "-K", "key");

            Assert.Contains("Required option 'A, Adresse' is missing.", output);
            Assert.Contains("Eine Taste Drücken um zu Beenden.", output);
            Assert.DoesNotContain("Sende Einsatz", output);
        }
    }
}
