// Runs the app from App's start as the Android Setup does: own data folder, plugins, the Setup's platform classes, App.Initialize,
// a view dispatcher that loads each shown view model through the app's locator and records it, prompts answered as a user would,
// and stubs/SyncServer on a free 127.0.0.1 port (started on first use of Server). Use it in [Collection("Mvx")] tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Network.Reachability;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using zallaLia.Mobile.Android;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core
{
    public sealed class AppHarness : IDisposable
    {
        /// <summary>A user of the server's data.json, member of its project 7.</summary>
        public const string Email = "sam.field@example.com", Password = "fieldwork1";

        private readonly List<object> _shown = new List<object>();
        private readonly List<IMvxViewModel> _closed = new List<IMvxViewModel>();
        private readonly Queue<PromptResult> _answers = new Queue<PromptResult>();
        private readonly List<Prompt> _prompts = new List<Prompt>();
        private Process _server;
        private string _serverAddress;

        /// <param name="beforeStart">Extra platform registrations, made just before App.Initialize.</param>
        public AppHarness(Action beforeStart = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "zallaLia-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            MvxFileStore.BasePath = Path.Combine(Folder, "files");
            Application.DataDirectory = Folder;
            // As the host does: the app's Personal folder is its files folder, as on the device.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", MvxFileStore.BasePath);
            Mvx.ClearAll();
            foreach (var plugin in new Cirrious.CrossCore.Plugins.IMvxPluginLoader[] { Cirrious.MvvmCross.Plugins.File.PluginLoader.Instance,
                Cirrious.MvvmCross.Plugins.Network.PluginLoader.Instance, Cirrious.MvvmCross.Plugins.Json.PluginLoader.Instance,
                Cirrious.MvvmCross.Plugins.Messenger.PluginLoader.Instance, Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader.Instance })
                plugin.EnsureLoaded();
            var reachability = Mvx.Resolve<IMvxReachability>();
            Mvx.RegisterSingleton<IMvxReachability>(new Reachability(host => NetworkUp && reachability.IsHostReachable(host)));
            // The platform classes, as the Android Setup registers them before and after the App.
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            var setup = new Setup(Application.Context);
            void RunSetup(string step) => typeof(Setup).GetMethod(step, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(setup, null);
            RunSetup("InitializeFirstChance");
            beforeStart?.Invoke();

            var app = new App();
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            Mvx.RegisterSingleton<IMvxApplication>(app);
            Mvx.RegisterSingleton<IMvxViewModelLocatorCollection>(app);
            app.Initialize();
            RunSetup("InitializeLastChance");
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new Dispatcher(this));
            Mvx.Resolve<IAlertDispatcher>().PromptDisplayed += OnPrompt;
        }

        public string Folder { get; }

        /// <summary>The device's connection; off, the app sees no network (the server still runs).</summary>
        public bool NetworkUp { get; set; } = true;

        /// <summary>The server's address as a user types it ("127.0.0.1:port"); starts the server.</summary>
        public string Server => _serverAddress ?? StartServer();

        /// <summary>Every prompt and alert shown, in order.</summary>
        public List<Prompt> Prompts { get { lock (_prompts) return _prompts.ToList(); } }

        public List<string> Alerts => Prompts.Where(p => p.Type == PromptType.Alert).Select(p => p.Message).ToList();

        /// <summary>The view models shown, in order.</summary>
        public List<object> Shown { get { lock (_shown) return _shown.ToList(); } }

        /// <summary>The view models closed, in order.</summary>
        public List<IMvxViewModel> Closed { get { lock (_shown) return _closed.ToList(); } }

        /// <summary>Starts the app (the splash screen's part) and returns its first screen.</summary>
        public IMvxViewModel Start()
        {
            Mvx.Resolve<IMvxAppStart>().Start();
            return (IMvxViewModel)Shown.Last();
        }

        /// <summary>The next prompt that asks for input or a choice is answered with this text (alerts are acknowledged at once).</summary>
        public void Answer(string text = null, bool cancel = false)
        {
            lock (_prompts)
                _answers.Enqueue(new PromptResult(null, text, cancel));
        }

        /// <summary>Waits (navigation may come from a worker thread) until a T has been shown, and returns the last one.</summary>
        public T WaitFor<T>(int seconds = 60) where T : class
        {
            lock (_shown)
            {
                var until = DateTime.UtcNow.AddSeconds(seconds);
                while (!_shown.OfType<T>().Any() && DateTime.UtcNow < until)
                    Monitor.Wait(_shown, TimeSpan.FromMilliseconds(200));
                return _shown.OfType<T>().LastOrDefault() ?? throw new TimeoutException($"{typeof(T).Name} was not shown. Shown: "
                    + string.Join(", ", _shown.Select(s => s is Exception e ? e.ToString() : s.GetType().Name)) + ". Alerts: " + string.Join(" | ", Alerts));
            }
        }

        /// <summary>Waits for work a view model left to a worker thread or a server call.</summary>
        public void WaitUntil(Func<bool> condition, int seconds = 60)
        {
            for (var until = DateTime.UtcNow.AddSeconds(seconds); !condition(); Thread.Sleep(20))
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("The condition did not come true. Alerts: " + string.Join(" | ", Alerts));
        }

        /// <summary>Starts the app and goes through the system database set-up to the profile list.</summary>
        public UserProfileListViewModel StartToProfileList()
        {
            ((DatabaseUpgradeViewModel)Start()).OnViewLoaded();
            return WaitFor<UserProfileListViewModel>();
        }

        /// <summary>Signs in with the first profile's PIN, upgrades its database and returns the project list once refreshed.</summary>
        public ProjectListViewModel SignIn()
        {
            Answer("1234");
            WaitFor<UserProfileListViewModel>().Profiles[0].LoadProfileCommand.Execute(null);
            WaitFor<UserDatabaseUpgradeViewModel>().MigrateUserDatabaseIfRequired();
            var projects = WaitFor<ProjectListViewModel>();
            WaitUntil(() => !projects.IsRefreshing);
            return projects;
        }

        /// <summary>From the start: a profile, sign-in, the server's project chosen and synced, its caches built; returns the project home.</summary>
        public ProjectViewModel OpenProject()
        {
            StartToProfileList();
            AddProfile();
            var projects = SignIn();
            projects.SelectProjectCommand.Execute(projects.Projects.Single());
            WaitFor<InitialSyncViewModel>().OnViewLoaded();
            WaitFor<CacheConstructionViewModel>().OnViewLoaded();
            return WaitFor<ProjectViewModel>();
        }

        /// <summary>Adds a profile for the server's user with PIN 1234, as the profile list's Add does, and returns the list refreshed.</summary>
        public UserProfileListViewModel AddProfile()
        {
            var list = WaitFor<UserProfileListViewModel>();
            list.AddCommand.Execute(null);
            var add = WaitFor<AddUserProfileViewModel>();
            add.EmailAddress = Email;
            add.Password = Password;
            add.Server = Server;
            add.Pin = add.ConfirmPin = "1234";
            add.AddCommand.Execute(null);
            WaitUntil(() => !add.BusyWithAsync);
            list.RefreshData();
            return list;
        }

        private void OnPrompt(Prompt prompt)
        {
            PromptResult answer = null;
            lock (_prompts)
            {
                _prompts.Add(prompt);
                if (prompt.Type == PromptType.Alert)
                    answer = new PromptResult(prompt, null, false);
                else if (_answers.Count > 0)
                    answer = _answers.Dequeue();
            }
            if (answer != null)
                (answer.Cancelled ? prompt.CancelledAction : prompt.SubmittedAction)?.Invoke(new PromptResult(prompt, answer.StringState, answer.Cancelled));
        }

        private string StartServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "SyncServer.dll"), "--port", port.ToString(), "--data", Path.Combine(Folder, "server") })
                info.ArgumentList.Add(argument);
            _server = Process.Start(info);
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return _serverAddress = "127.0.0.1:" + port;
                }
                catch (SocketException) when (DateTime.UtcNow < until && !_server.HasExited)
                {
                }
            }
        }

        /// <summary>Stops the server (it stays down): calls to it fail as with an unreachable server.</summary>
        public void StopServer()
        {
            _server.Kill(true);
            _server.WaitForExit();
        }

        public void Dispose()
        {
            Mvx.TryResolve<IUserDatabaseManager>(out var users);
            users?.CloseUserDatabaseConnection();
            Mvx.TryResolve<IConfigurationDatabaseManager>(out var configuration);
            configuration?.CloseConnection();
            Mvx.ClearAll();
            if (_server != null)
            {
                StopServer();
                _server.Dispose();
            }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private class Reachability : IMvxReachability
        {
            private readonly Func<string, bool> _reachable;

            public Reachability(Func<string, bool> reachable)
            {
                _reachable = reachable;
            }

            public bool IsHostReachable(string host) => _reachable(host);
        }

        /// <summary>Plays the Android presenter: loads the view model through the app's locator; a failure is recorded in its place.</summary>
        private class Dispatcher : IMvxViewDispatcher
        {
            private readonly AppHarness _harness;

            public Dispatcher(AppHarness harness)
            {
                _harness = harness;
            }

            public bool RequestMainThreadAction(Action action)
            {
                action();
                return true;
            }

            public bool ShowViewModel(MvxViewModelRequest request)
            {
                object shown;
                try
                {
                    shown = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
                }
                catch (Exception exception)
                {
                    shown = exception;
                }
                lock (_harness._shown)
                {
                    _harness._shown.Add(shown);
                    Monitor.PulseAll(_harness._shown);
                }
                return !(shown is Exception);
            }

            public bool ChangePresentation(MvxPresentationHint hint)
            {
                if (hint is MvxClosePresentationHint close)
                    lock (_harness._shown)
                        _harness._closed.Add(close.ViewModelToClose);
                return true;
            }
        }
    }
}
