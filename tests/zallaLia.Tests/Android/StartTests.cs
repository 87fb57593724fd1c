/*
 * Starts AndroidHost as a separate dotnet process on a throw-away data folder and feeds it
 * commands on standard input, followed by quit. The test checks from the printed text that the
 * launcher shows the splash screen, then the database upgrade, then the profile list, that it
 * grants the camera permission and that it prints no crash.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace zallaLia.Tests.Android
{
    /// <summary>Job 1 through the host (stubs/AndroidHost), run as its own process with its own data folder.</summary>
    [Collection("Mvx")]
    public class StartTests
    {
        /// <summary>Runs the host on a new data folder with the commands given, one a line, and returns all it printed.</summary>
        public static string RunHost(params string[] commands)
        {
            // A new GUID folder for each call keeps runs apart, and the finally block deletes it
            // even when the host times out or an assert fails.
            var data = Path.Combine(Path.GetTempPath(), "zallaLia-host-" + Guid.NewGuid().ToString("N"));
            // DOTNET_HOST_PATH, when set, names the dotnet executable to run; otherwise "dotnet"
            // is looked up on the PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetTempPath()
            };
            // ArgumentList passes each argument separately, so paths with spaces need no quoting.
            foreach (var argument in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), "--data", data })
                start.ArgumentList.Add(argument);
            try
            {
                using var host = Process.Start(start);
                // quit is added so the host stops after the last command, and closing standard
                // input tells it no more input is coming.
                host.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
                host.StandardInput.Close();
                // Reading starts before the wait, so a full output pipe cannot stall the host
                // until the timeout.
                var output = host.StandardOutput.ReadToEndAsync();
                // The host gets up to 180000 ms, three minutes, to exit.
                Assert.True(host.WaitForExit(180000), "the host did not finish");
                return output.Result;
            }
            finally
            {
                if (Directory.Exists(data))
                    Directory.Delete(data, true);
            }
        }

        [Fact]
        public void TheLauncherShowsTheSplashThenTheDatabaseUpgradeThenTheProfileList()
        {
            var output = RunHost("screen");

            var splash = output.IndexOf("== SplashScreen", StringComparison.Ordinal);
            var upgrade = output.IndexOf("== DatabaseUpgradeView", StringComparison.Ordinal);
            var profiles = output.IndexOf("== UserProfileList", StringComparison.Ordinal);
            // All three headers must appear in order, and a missing header's -1 breaks the chain.
            Assert.True(0 <= splash && splash < upgrade && upgrade < profiles, output);
            Assert.Contains("> permission android.permission.CAMERA granted", output);
            Assert.DoesNotContain("crash:", output);
        }
    }
}
