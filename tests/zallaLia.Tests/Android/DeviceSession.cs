// A device for the screen tests: the app run from the launcher through stubs/AndroidHost against HostAndServer's
// server, with its data folder kept until the test ends (to read the files and database the app wrote), the server stopped
// where the commands say, and the camera's files made at test time.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Graphics;
using SQLite;
using Xunit;

namespace zallaLia.Tests.Android
{
    internal sealed class DeviceSession : IDisposable
    {
        /// <summary>A command of the test, not the host: once the host has done the commands before it, the server stops.</summary>
        public const string StopServer = "!stop-server";

        public HostAndServer Device { get; } = new HostAndServer();

        /// <summary>The app's data folder.</summary>
        public string Data { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zallaLia-device-" + Guid.NewGuid().ToString("N"));

        /// <summary>Runs the host with these commands ("{server}" is the server's address) and returns all it printed; the app must not crash.</summary>
        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = System.IO.Path.GetTempPath()
            };
            foreach (var argument in new[] { "exec", System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), "--data", Data })
                start.ArgumentList.Add(argument);
            var output = new StringBuilder();
            int screens = 0, asked = 0;
            using (var host = Process.Start(start))
            {
                host.OutputDataReceived += (sender, args) =>
                {
                    lock (output)
                    {
                        output.AppendLine(args.Data);
                        screens += args.Data == "> screen" ? 1 : 0;
                        Monitor.PulseAll(output);
                    }
                };
                host.BeginOutputReadLine();
                foreach (var command in commands)
                {
                    var line = command == StopServer ? "screen" : command.Replace("{server}", Device.Server);
                    asked += line == "screen" ? 1 : 0;
                    host.StandardInput.WriteLine(line);
                    host.StandardInput.Flush();
                    if (command != StopServer)
                        continue;
                    lock (output)
                        while (screens < asked)
                            Assert.True(Monitor.Wait(output, 180000), "the host did not get to the server's stop:\n" + output);
                    Device.StopServer();
                }
                host.StandardInput.WriteLine("quit");
                host.StandardInput.Close();
                Assert.True(host.WaitForExit(300000), "the host did not finish");
                host.WaitForExit();
            }
            var text = output.ToString();
            Assert.DoesNotContain("crash:", text);
            return text;
        }

        /// <summary>A file for the camera or a picker: a w x h JPEG photo, or any other file with these bytes.</summary>
        public string CameraFile(string name, int width = 64, int height = 48)
        {
            var file = System.IO.Path.Combine(Device.Folder, name);
            using (var stream = File.Create(file))
                if (name.EndsWith(".jpg"))
                    Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888).Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                else
                    stream.Write(Encoding.ASCII.GetBytes("not a real " + name));
            return file;
        }

        /// <summary>The signed-in user's project database, as the app left it.</summary>
        public SQLiteConnection Database() =>
            new SQLiteConnection(Directory.GetFiles(System.IO.Path.Combine(Data, "files"), "*.sqlite").Single(file => !file.EndsWith("zallaLiaConfiguration.sqlite")));

        /// <summary>A file the app keeps in its files folder.</summary>
        public string AppFile(string key) => System.IO.Path.Combine(Data, "files", key);

        public void Dispose()
        {
            Device.Dispose();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
