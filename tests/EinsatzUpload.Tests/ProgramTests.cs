/*
 * Tests run the built EinsatzUpload program as a child process, point it at the in-memory
 * ConnectServer through CONNECT_SERVICE_URL, and then check both its printed output and the
 * operations the server kept. StartConnect finds a free loopback port for the server, and Run
 * starts dotnet on the DLL copied into the test output directory. Each upload test disposes its
 * server at the end, which closes the listener and ends its serving loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ConnectApi;
using Xunit;

namespace EinsatzUpload.Tests
{
    public class ProgramTests
    {
        // Runs the built program as its users do, as a child process, and returns all that it printed.
        static string Run(string connectServiceUrl, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["CONNECT_SERVICE_URL"] = connectServiceUrl;
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "EinsatzUpload.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            using (var process = Process.Start(start))
            {
                // Standard error is read in the background while standard output is read here, so
                // a full pipe on either stream cannot stall the child while the test waits on the
                // other.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // A child that has not exited within 60 seconds fails the test rather than hanging
                // the run.
                Assert.True(process.WaitForExit(60000));
                return output + error.Result;
            }
        }

        [Fact]
        public void BadCommandLinePrintsHelpAndUploadsNothing()
        {
            // No server is started for this test; the missing -A option must stop the program
            // before it tries to send anything.
            var output = Run(null, "-S", "Brand", "-K", "key");

            Assert.Contains("Required option 'A, Adresse' is missing.", output);
            Assert.Contains("Eine Taste Drücken um zu Beenden.", output);
            Assert.DoesNotContain("Sende Einsatz", output);
        }

        // The Connect stand-in on a free loopback port.
        static ConnectServer StartConnect(string apiKey, out string url)
        {
            // Port 0 lets the operating system pick a free port, which is read back and then
            // released so that ConnectServer can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            return new ConnectServer(url, apiKey);
        }

        [Fact]
        public void UploadSendsEveryOptionAndUpdatesByNumber()
        {
            using (var connect = StartConnect("key", out var url))
            {
                // With -U None, the server finds no entry in MatchFields and appends the
                // operation, so exactly one is kept afterwards.
                var output = Run(url, "-S", "B2 Wohnungsbrand", "-A", "Musterstr. 1", "-K", "key", "-R", "1234567",
                    "-E", "2026-0042", "-F", "Rauch aus Fenster", "-a", "49.5", "-n", "8.25", "-U", "None", "-s", "New");

                Assert.Contains("Anwort vom Server: True", output);
                var operation = Assert.Single(connect.Operations);
                Assert.Equal("B2 Wohnungsbrand", (string)operation["Keyword"]);
                Assert.Equal("Musterstr. 1", (string)operation["Address"]);
                Assert.Equal("1234567", (string)operation["Ric"]);
                Assert.Equal("2026-0042", (string)operation["Number"]);
                Assert.Equal("Rauch aus Fenster", (string)operation["Facts"]);
                // Latitude and longitude arrive as strings, for example "49.5" rather than a JSON
                // number.
                Assert.Equal("49.5", (string)operation["Position"]["Latitude"]);
                Assert.Equal("8.25", (string)operation["Position"]["Longitude"]);
                Assert.Equal(0, (int)operation["Status"]);

                // The same -E number with ByNumber makes the server replace the kept operation;
                // Assert.Single below shows that nothing was appended.
                output = Run(url, "-S", "B3 Wohnungsbrand", "-A", "Musterstr. 1", "-K", "key", "-E", "2026-0042", "-U", "ByNumber", "-s", "Update");

                Assert.Contains("Anwort vom Server: True", output);
                operation = Assert.Single(connect.Operations);
                Assert.Equal("B3 Wohnungsbrand", (string)operation["Keyword"]);
                // This second run gives no -a or -n, so the replaced operation still has a
                // Position, but its coordinates are null.
                Assert.Null((string)operation["Position"]["Latitude"]);
                Assert.Null((string)operation["Position"]["Longitude"]);
                Assert.Equal(1, (int)operation["Status"]);
            }
        }

        [Fact]
        public void UploadWithWrongApiKeyIsRefused()
        {
            using (var connect = StartConnect("key", out var url))
            {
                // The server compares the Authorization header with "bearer key" and answers 401,
                // so nothing is stored.
                var output = Run(url, "-S", "Brand", "-A", "Musterstr. 1", "-K", "wrong");

                Assert.Contains("401 (Unauthorized)", output);
                Assert.Contains("Anwort vom Server: False", output);
                Assert.Empty(connect.Operations);
            }
        }
    }
}
