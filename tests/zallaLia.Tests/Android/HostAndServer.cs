// The screen tests' device and server: stubs/SyncServer on a free 127.0.0.1 port with its own data folder, and the app run
// from the launcher through stubs/AndroidHost (StartTests.RunHost) with the user's commands; "{server}" in a command is the
// server's address. Steps shared by the tests are the commands a user types for them.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace zallaLia.Tests.Android
{
    public sealed class HostAndServer : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "zallaLia-server-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;

        /// <summary>Adds the server user's profile with PIN 1234.</summary>
        public static readonly string[] AddProfile =
        {
            "tap addProfile", "type email sam.field@example.com", "type password fieldwork1", "type server {server}",
            "type pin 1234", "type confirmPin 1234", "tap add", "wait fullNameTextView"
        };

        /// <summary>Signs in with the first profile's PIN 1234 and waits for the refreshed project list.</summary>
        public static readonly string[] SignIn = { "row profileList 0", "type EditText 1234", "dialog OK", "wait Harbour View Apartments" };

        /// <summary>From the start: the profile, the sign-in, the project's initial sync and cache, its home.</summary>
        public static readonly string[] OpenProject = AddProfile.Concat(SignIn).Concat(new[] { "row projectList 0", "wait DashboardPages" }).ToArray();

        /// <summary>From the project home: Switch User, then Pat (no service menu) adds a profile, signs in and opens the project.</summary>
        public static readonly string[] SwitchToPat = new[] { "row projectMenu 7" }.Concat(AddProfile.Select(command => command.Replace("sam.field", "pat.planner").Replace("fieldwork1", "planning2")))
            .Concat(new[] { "row profileList 1", "type EditText 1234", "dialog OK", "wait Harbour View Apartments", "row projectList 0", "wait DashboardPages" }).ToArray();

        public HostAndServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "SyncServer.dll"), "--port", port.ToString(), "--data", _folder })
                start.ArgumentList.Add(argument);
            _server = Process.Start(start);
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            Server = "127.0.0.1:" + port;
            for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        break;
                }
                catch (SocketException) when (DateTime.UtcNow < until && !_server.HasExited)
                {
                }
        }

        /// <summary>A photo for the host's camera (a file of the server's folder).</summary>
        public string Photo
        {
            get
            {
                var file = Path.Combine(_folder, "camera.jpg");
                using (var stream = File.Create(file))
                    global::Android.Graphics.Bitmap.CreateBitmap(64, 48, global::Android.Graphics.Bitmap.Config.Argb8888).Compress(global::Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, stream);
                return file;
            }
        }

        /// <summary>The server's address as a user types it.</summary>
        public string Server { get; }

        /// <summary>The server's data folder (uploads, debug uploads, patches).</summary>
        public string Folder => _folder;

        /// <summary>Stops the server (it stays down): the app's calls to it then fail.</summary>
        public void StopServer()
        {
            _server.Kill(true);
            _server.WaitForExit();
        }

        /// <summary>Runs the app from the launcher with these commands and returns all the host printed; the app must not crash.</summary>
        public string Run(params string[] commands)
        {
            var output = StartTests.RunHost(commands.Select(command => command.Replace("{server}", Server)).ToArray());
            Assert.DoesNotContain("crash:", output);
            return output;
        }

        public void Dispose()
        {
            _server.Kill(true);
            _server.WaitForExit();
            _server.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }

    internal static class HostOutput
    {
        /// <summary>What the host printed after the last (or the n-th, from 0) run of this command, up to the next command.</summary>
        public static string After(this string output, string command, int n = -1) => output.Since(command, n, true);

        /// <summary>What the host printed after the last (or the n-th, from 0) run of this command, up to the end (or the next command).</summary>
        public static string Since(this string output, string command, int n = -1, bool toNextCommand = false)
        {
            var lines = output.Split('\n');
            var runs = Enumerable.Range(0, lines.Length).Where(i => lines[i] == "> " + command).ToList();
            Assert.True(runs.Count > 0, "the host did not run " + command + ":\n" + output);
            var start = runs[n < 0 ? runs.Count + n : n] + 1;
            var end = toNextCommand ? Array.FindIndex(lines, start, line => line.StartsWith("> ")) : -1;
            return string.Join("\n", lines.Skip(start).Take((end < 0 ? lines.Length : end) - start));
        }

        /// <summary>The first text of each dialog shown (its message), in order and once each.</summary>
        public static string[] DialogMessages(this string output)
        {
            var lines = output.Split('\n');
            return lines.Zip(lines.Skip(1)).Where(pair => pair.First == "-- dialog").Select(pair => pair.Second)
                .Select(line => line.Substring(line.IndexOf('"') + 1).TrimEnd('"')).Distinct().ToArray();
        }

        /// <summary>The last screen printed in this part of the output.</summary>
        public static string LastScreen(this string output) => output.Substring(Math.Max(0, output.LastIndexOf("== ", StringComparison.Ordinal)));
    }
}
