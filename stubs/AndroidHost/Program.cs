// Stand-in for the Android device: the launcher starts the app's MainLauncher activity with its data folder, the system grants
// the permissions it asks for and carries out the intents it sends (camera, gallery, viewers); the current screen is printed as
// text and commands read line by line play the user (`wait <activity|id|text>` waits up to 60 s for a screen that waits on the
// server). Start: dotnet run --project stubs/AndroidHost -- --data <folder>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using ZXing.Mobile;

namespace AndroidHost
{
    /// <summary>
    /// Drives the app from text commands: Run hooks UI work, permissions and activity starts into
    /// Application, starts the main launcher activity, then queues each input line's Execute on
    /// UiQueue and calls Settle, which runs that queue until the app is idle and prints the screen
    /// when it changed. Views are looked up by walking the shown view tree of the top dialog or of
    /// the activity. An implicit intent started with a request code waits in _pendingIntent until a
    /// camera or cancel command answers it.
    /// </summary>
    public static class Program
    {
        /// <summary>A command that cannot be carried out (no such view, no dialog); the app goes on.</summary>
        class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }

        const string Help = "commands: tap <id|text|class> [n], long <id|text|class> [n], row <listId> <n>, longrow <listId> <n>, type <id> <text>, "
            + "menu <itemId|title|home>, tab <title>, popup <n|title>, dialog <button text|n>, item <n>, touch <id|text|class> <x> <y> [<x2> <y2>], hold <id|text|class> <x> <y>, back, camera <file>, cancel, qr <text>, wait <activity|id|text>, screen, quit";

        static readonly BlockingCollection<Action> UiQueue = new BlockingCollection<Action>();
        static TextWriter _out;
        static string _lastScreen;
        static Activity _lastActivity;
        static int _toastsSeen, _reportsSeen, _hitsSeen;
        static (Activity From, Intent Intent, int Code)? _pendingIntent;

        public static int Main(string[] args)
        {
            var data = Path.Combine(Path.GetTempPath(), "zallaLia-android");
            for (var i = 0; i < args.Length - 1; i++)
                if (args[i] == "--data")
                    data = Path.GetFullPath(args[i + 1]);
            var code = Run(data, Console.In, Console.Out);
            Environment.Exit(code);
            return code;
        }

        /// <summary>Starts the app in the data folder, then runs each input line as a command and prints the screen once the app settles.</summary>
        public static int Run(string dataFolder, TextReader input, TextWriter output)
        {
            _out = output;
            Directory.CreateDirectory(Path.Combine(dataFolder, "files"));
            Application.DataDirectory = dataFolder;
            // The app's Personal folder is its files folder, as on the device (.NET takes Personal from XDG_DOCUMENTS_DIR here).
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(dataFolder, "files"));
            var appAssembly = typeof(zallaLia.Mobile.Android.Setup).Assembly;
            Android.Content.Res.Resources.ResourceClass = appAssembly.GetType("zallaLia.Mobile.Android.Resource");
            Application.UiThreadHook = UiQueue.Add;
            // Every permission request is granted and printed; on Android the user is asked and
            // may refuse.
            Application.PermissionHook = permission =>
            {
                Print("> permission " + permission + " granted");
                return true;
            };
            Application.StartActivityHook = CarryOut;

            var launcher = appAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Print("> start " + launcher.Name + " (data " + dataFolder + ")");
            // The launcher activity is started with a bare explicit intent; Android's launcher
            // sends ACTION_MAIN with CATEGORY_LAUNCHER, which this start leaves out.
            RunOnUi(() => Application.Context.StartActivity(new Intent(Application.Context, launcher)));
            Settle(false);

            string line;
            while ((line = input.ReadLine()) != null && !Android.OS.Process.Killed)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Print("> " + line);
                if (line == "quit")
                    break;
                if (line.StartsWith("wait "))
                {
                    // Work that waits on the server leaves no thread busy, so a slow screen is waited for by name.
                    var what = line.Substring(5).Trim();
                    for (var until = DateTime.UtcNow.AddSeconds(60); !Showing(what) && DateTime.UtcNow < until && !Android.OS.Process.Killed;)
                        Settle(false);
                    if (!Showing(what))
                        Print("error: " + what + " did not show in 60 s");
                    continue;
                }
                RunOnUi(() =>
                {
                    try
                    {
                        Execute(line);
                    }
                    catch (CommandException e)
                    {
                        Print("error: " + e.Message);
                    }
                });
                Settle(line == "screen");
            }
            if (Android.OS.Process.Killed)
                Print("process killed");
            return 0;
        }

        static void Execute(string line)
        {
            var parts = line.Split(' ', 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int Number(int index) => words.Length > index && int.TryParse(words[index], out var n) ? n : 0;
            string Word(int index) => words.Length > index ? words[index] : throw new CommandException(Help);
            // tap/long: an id or a text that may hold spaces, then the optional n ("tap Open defects", "tap Level 1", "tap Save 1").
            View Named()
            {
                var numbered = words.Length > 1 && int.TryParse(words[words.Length - 1], out var last);
                try
                {
                    return FindView(rest.Length > 0 ? rest : throw new CommandException(Help), 0);
                }
                catch (CommandException) when (numbered)
                {
                    return FindView(rest.Substring(0, rest.LastIndexOf(' ')).TrimEnd(), int.Parse(words[words.Length - 1]));
                }
            }
            var activity = Activity.Current ?? throw new CommandException("no activity is running");
            var dialog = Dialog.Showing.LastOrDefault();
            switch (parts[0])
            {
                case "tap":
                    Tap(Named());
                    break;
                case "long":
                    Named().PerformLongClick();
                    break;
                case "row":
                case "longrow":
                    var list = FindView(Word(0), 0) as AdapterView ?? throw new CommandException(Word(0) + " is not a list");
                    var position = Number(1);
                    if (position < 0 || position >= list.ChildCount)
                        throw new CommandException($"{Word(0)} has {list.ChildCount} rows");
                    if (parts[0] == "row")
                        list.PerformItemClick(list.GetChildAt(position), position, position);
                    else
                        list.PerformItemLongClick(list.GetChildAt(position), position, position);
                    break;
                case "type":
                    var typed = rest.Length > Word(0).Length ? rest.Substring(Word(0).Length + 1) : "";
                    var picker = FindView(Word(0), 0);
                    if (picker is DatePicker datePicker && DateTime.TryParse(typed, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date))
                    {
                        datePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
                        break;
                    }
                    if (picker is TimePicker timePicker && TimeSpan.TryParse(typed, System.Globalization.CultureInfo.InvariantCulture, out var time))
                    {
                        (timePicker.Hour, timePicker.Minute) = (time.Hours, time.Minutes);
                        break;
                    }
                    var field = picker as TextView ?? throw new CommandException(Word(0) + " is not a text field or a date or time picker");
                    field.Text = typed;
                    // Typing opens a text box's suggestions (closing others'), as the keyboard does on the device.
                    Suggesting()?.DismissDropDown();
                    (field as AutoCompleteTextView)?.ShowDropDown();
                    break;
                case "menu":
                    var menu = (StandInMenu)activity.OptionsMenu;
                    var item = rest == "home" ? new StandInMenuItem(0, global::Android.Resource.Id.Home, "home")
                        : Items(menu).FirstOrDefault(i => IdName(i.ItemId) == rest || i.TitleFormatted?.ToString() == rest)
                        ?? throw new CommandException("no menu item " + rest);
                    if (menu == null || !menu.Perform(item))
                        Print("(menu item not handled)");
                    break;
                case "tab":
                    var bar = activity.ActionBar;
                    (Enumerable.Range(0, bar.TabCount).Select(bar.GetTabAt).FirstOrDefault(t => t.Text == rest) ?? throw new CommandException("no tab " + rest)).Select();
                    break;
                case "popup":
                    var popup = PopupMenu.Showing ?? throw new CommandException("no popup menu is showing");
                    var index = int.TryParse(rest, out var p) ? p : Items(popup.Menu).TakeWhile(i => i.TitleFormatted?.ToString() != rest).Count();
                    popup.Perform(index);
                    break;
                case "dialog":
                    var buttons = Tree(dialog?.Window.DecorView ?? throw new CommandException("no dialog is showing"))
                        .OfType<Button>().Where(b => b.Visibility == ViewStates.Visible).ToList();
                    var button = int.TryParse(rest, out var b) && b < buttons.Count ? buttons[b]
                        : buttons.FirstOrDefault(x => string.Equals(x.Text, rest, StringComparison.OrdinalIgnoreCase))
                        ?? throw new CommandException("no dialog button " + rest);
                    button.PerformClick();
                    break;
                case "item":
                    if (dialog == null && Suggesting() is AutoCompleteTextView suggesting)
                    {
                        suggesting.SetListSelection(Number(0));
                        suggesting.PerformCompletion();
                        break;
                    }
                    var items = Tree(dialog?.Window.DecorView ?? throw new CommandException("no dialog is showing")).OfType<AdapterView>().First();
                    items.PerformItemClick(items.GetChildAt(Number(0)), Number(0), Number(0));
                    break;
                case "back":
                    if (PopupMenu.Showing != null)
                        PopupMenu.Showing.Dismiss();
                    else if (dialog != null && dialog.Cancelable)
                        dialog.Cancel();
                    else if (dialog == null)
                        activity.OnBackPressed();
                    break;
                case "camera":
                case "cancel":
                    Answer(parts[0] == "camera" ? Path.GetFullPath(rest) : null);
                    break;
                case "touch":
                case "hold":
                    var at = words.Reverse().TakeWhile(w => float.TryParse(w, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
                        .Reverse().Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    if (at.Length != 2 && at.Length != 4)
                        throw new CommandException(parts[0] + " <id|text|class> <x> <y> [<x2> <y2>]");
                    Touch(FindView(string.Join(" ", words.Take(words.Length - at.Length)), 0), parts[0] == "hold", at);
                    break;
                case "qr":
                    MobileBarcodeScanner.CodeInView = rest.Length == 0 ? null : rest;
                    break;
                case "screen":
                    break;
                default:
                    throw new CommandException(Help);
            }
        }

        /// <summary>
        /// A finger on the view at (x, y) in pixels: put down and lifted (a tap), moved on to the second point first (a drag), or
        /// held for a second before it lifts (the lift comes on the UI queue, so the app's own long-press timing runs meanwhile).
        /// </summary>
        static void Touch(View view, bool hold, float[] at)
        {
            var down = Environment.TickCount64;
            // Each event has meta state 0 and the down time of the first contact, so every Move
            // and the Up belong to the same gesture.
            MotionEvent Event(MotionEventActions action, float x, float y) => MotionEvent.Obtain(down, Environment.TickCount64, action, x, y, 0);
            view.DispatchTouchEvent(Event(MotionEventActions.Down, at[0], at[1]));
            var (x, y) = (at[0], at[1]);
            for (var step = 1; at.Length == 4 && step <= 10; step++)
            {
                (x, y) = (at[0] + (at[2] - at[0]) * step / 10, at[1] + (at[3] - at[1]) * step / 10);
                Thread.Sleep(20);
                view.DispatchTouchEvent(Event(MotionEventActions.Move, x, y));
            }
            if (!hold)
                view.DispatchTouchEvent(Event(MotionEventActions.Up, x, y));
            else
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Thread.Sleep(1000);
                    RunOnUi(() => view.DispatchTouchEvent(Event(MotionEventActions.Up, x, y)));
                });
        }

        static IEnumerable<IMenuItem> Items(IMenu menu) => menu == null ? Enumerable.Empty<IMenuItem>() : Enumerable.Range(0, menu.Size()).Select(menu.GetItem);

        /// <summary>A tap on a view; one without a click handler goes to the nearest parent that has one, or on a list row to the row's item click.</summary>
        static void Tap(View view)
        {
            if (view.PerformClick())
                return;
            for (View child = view, parent = view.Parent as View; parent != null; child = parent, parent = parent.Parent as View)
                if (parent.PerformClick())
                    return;
                else if (parent is AdapterView list)
                {
                    var position = list.IndexOfChild(child);
                    list.PerformItemClick(child, position, position);
                    return;
                }
        }

        /// <summary>Sees every intent; those naming no activity class (camera, gallery, documents, viewers) the host carries out.</summary>
        static bool CarryOut(Context from, Intent intent, int requestCode)
        {
            if (intent.Component != null)
                return false;
            // A start without a result (negative request code) only prints the intent; on a device
            // another app would open.
            if (requestCode < 0)
            {
                Print($"> intent {intent.Action} {intent.Data} {intent.Type} (shown outside the app)");
                return true;
            }
            _pendingIntent = ((from as Activity) ?? Activity.Current, intent, requestCode);
            Print($"> intent {intent.Action} {intent.Type} waits: camera <file> | cancel");
            return true;
        }

        /// <summary>Answers the waiting intent: a capture writes the file to the output the app gave, a pick hands back its uri.</summary>
        static void Answer(string file)
        {
            var (from, intent, code) = _pendingIntent ?? throw new CommandException("no intent is waiting for an answer");
            _pendingIntent = null;
            if (file == null)
            {
                from.DispatchActivityResult(code, Result.Canceled, null);
                return;
            }
            if (intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
            {
                using (var source = File.OpenRead(file))
                using (var target = from.ContentResolver.OpenOutputStream(output))
                    source.CopyTo(target);
                from.DispatchActivityResult(code, Result.Ok, null);
                return;
            }
            // Pickers hand back a content URI, as a device's gallery and document providers do.
            from.DispatchActivityResult(code, Result.Ok, new Intent().SetData(Android.Net.Uri.Parse("content://com.android.providers.media.documents/root" + file)));
        }

        static void RunOnUi(Action action) => UiQueue.Add(action);

        /// <summary>
        /// Runs the UI thread's queue until the app is idle: nothing queued and no pool thread busy for a moment. Each new top
        /// activity is printed as it comes; the screen at the end when it changed (or always when asked for).
        /// </summary>
        static void Settle(bool always)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            DateTime? idleSince = null;
            while (DateTime.UtcNow < deadline && !Android.OS.Process.Killed)
            {
                if (UiQueue.TryTake(out var action, 10))
                {
                    idleSince = null;
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Print("crash: " + e);
                    }
                    if (Activity.Current != _lastActivity && Activity.Current != null)
                        PrintScreen(false);
                    continue;
                }
                ThreadPool.GetMaxThreads(out var max, out _);
                ThreadPool.GetAvailableThreads(out var available, out _);
                // Idle means no pool thread busy and no queued pool work for 150 ms; work that
                // waits on the server without holding a thread counts as idle, which is why the
                // wait command exists.
                if (max - available > 0 || ThreadPool.PendingWorkItemCount > 0)
                    idleSince = null;
                else if ((idleSince ??= DateTime.UtcNow) < DateTime.UtcNow.AddMilliseconds(-150))
                {
                    PrintScreen(always);
                    return;
                }
            }
            Print("(still busy after 60 s)");
            PrintScreen(always);
        }

        static void Print(string text)
        {
            _out.WriteLine(text);
            _out.Flush();
        }

        static void PrintScreen(bool always)
        {
            var activity = Activity.Current;
            _lastActivity = activity;
            var text = new StringBuilder();
            if (activity == null)
                text.AppendLine("== no activity");
            else
            {
                var flags = activity.Window.Flags.HasFlag(WindowManagerFlags.KeepScreenOn) ? " [screen kept on]" : "";
                text.AppendLine($"== {activity.GetType().Name} \"{activity.Title}\"{flags}");
                if (activity.ActionBar.TabCount > 0)
                    text.AppendLine("tabs: " + string.Join(" | ", Enumerable.Range(0, activity.ActionBar.TabCount)
                        .Select(i => activity.ActionBar.GetTabAt(i)).Select(t => t == activity.ActionBar.SelectedTab ? "*" + t.Text + "*" : t.Text)));
                var menuItems = Items(activity.OptionsMenu).Where(i => i.IsVisible).Select(i => $"{IdName(i.ItemId)} \"{i.TitleFormatted}\"" + (i.IsEnabled ? "" : " disabled"));
                if (menuItems.Any())
                    text.AppendLine("menu: " + string.Join(", ", menuItems));
                if (activity.ActionBar.CustomView != null)
                    Describe(activity.ActionBar.CustomView, 1, text);
                Describe(activity.Window.DecorView, 0, text);
            }
            foreach (var dialog in Dialog.Showing)
            {
                text.AppendLine("-- dialog" + (dialog.Title != null && !(dialog is AlertDialog) ? " \"" + dialog.Title + "\"" : ""));
                Describe(dialog.Window.DecorView, 1, text);
            }
            if (PopupMenu.Showing != null)
                text.AppendLine("-- popup: " + string.Join(" | ", Items(PopupMenu.Showing.Menu).Select((i, n) => $"{n} \"{i.TitleFormatted}\"")));
            var toasts = Toast.Shown;
            for (; _toastsSeen < toasts.Count; _toastsSeen++)
                text.AppendLine("toast: \"" + toasts[_toastsSeen] + "\"");
            // What the error reporter and the analytics would send leaves the device: shown as it goes.
            var reports = Mindscape.Raygun4Net.RaygunClient.Current.Sent;
            for (; _reportsSeen < reports.Count; _reportsSeen++)
                if (reports[_reportsSeen].Details?.Error is { } error)
                    text.AppendLine($"error report: [{string.Join(", ", reports[_reportsSeen].Details.Tags ?? new List<string>())}] {error.ClassName} {error.Message}".Replace("  ", " "));
            var hits = Android.Gms.Analytics.GoogleAnalytics.Hits;
            for (; _hitsSeen < hits.Count; _hitsSeen++)
                text.AppendLine("analytics: " + string.Join(" ", hits[_hitsSeen].Where(p => p.Key != "&tid" && p.Key != "&cid").Select(p => p.Key.TrimStart('&') + "=" + p.Value)));
            var screen = text.ToString();
            if (screen == _lastScreen && !always)
                return;
            _lastScreen = screen;
            _out.Write(screen);
            _out.Flush();
        }

        /// <summary>One line per view with an id, a text or state; containers without an id only pass their children on.</summary>
        static void Describe(View view, int depth, StringBuilder text)
        {
            if (view == null)
                return;
            var line = new StringBuilder();
            // An id that names no resource was bound from the view model (a form field's ID): shown as "#<number>".
            if (view.Id > 0 && IdName(view.Id) is string id)
                line.Append(id.StartsWith("#") ? "" : "#").Append(id).Append(' ');
            line.Append(view.GetType().Name);
            if (view is TextView textView)
            {
                line.Append(" \"").Append(textView.Text.Replace("\n", "\\n")).Append('"');
                if (!string.IsNullOrEmpty(textView.Hint) && textView.Text.Length == 0)
                    line.Append(" hint=\"").Append(textView.Hint).Append('"');
            }
            if (view is AutoCompleteTextView box && box.IsPopupShowing && box.Adapter?.Count > 0)
                line.Append(" suggestions: ").Append(string.Join(" | ", Enumerable.Range(0, box.Adapter.Count).Select(i => $"{i} \"{box.Adapter.GetItem(i)}\"")));
            if (view is DatePicker shownDate)
                line.Append($" {shownDate.Year:D4}-{shownDate.Month + 1:D2}-{shownDate.DayOfMonth:D2}");
            if (view is TimePicker shownTime)
                line.Append($" {shownTime.Hour:D2}:{shownTime.Minute:D2}");
            if (view is CompoundButton compound)
                line.Append(compound.Checked ? " checked" : " unchecked");
            if (view is ImageView image && image.ImageResource != 0)
                line.Append(" @").Append(IdName(image.ImageResource));
            else if (view is ImageView picture && picture.Drawable != null)
                line.Append(" image=").Append(Picture(picture.Drawable));
            if (view is ProgressBar progress)
                line.Append(" progress=").Append(progress.Progress);
            if (!view.Enabled)
                line.Append(" disabled");
            if (view.Visibility != ViewStates.Visible)
                line.Append(' ').Append(view.Visibility.ToString().ToLowerInvariant());
            var group = view as ViewGroup;
            var passOn = group != null && view.Visibility == ViewStates.Visible && !(view is AdapterView || view is DatePicker || view is TimePicker)
                && (view.Id <= 0 || view.Id == global::Android.Resource.Id.Content)
                && (view.GetType().Namespace.StartsWith("Android.") || view is MvxListItemView);
            if (!passOn)
                text.Append(' ', depth * 2).AppendLine(line.ToString());
            if (group == null || view.Visibility != ViewStates.Visible)
                return;
            var childDepth = passOn ? depth : depth + 1;
            for (var i = 0; i < group.ChildCount; i++)
            {
                if (view is AdapterView)
                    text.Append(' ', childDepth * 2).AppendLine("- row " + i + (view is AbsListView choice && choice.ChoiceMode != ChoiceMode.None
                        ? (choice.IsItemChecked(i) ? " checked" : " unchecked") : ""));
                Describe(group.GetChildAt(i), view is AdapterView ? childDepth + 1 : childDepth, text);
            }
        }

        /// <summary>What an image view shows: the bitmap's size, each layer's for a layered picture (a photo and its markup).</summary>
        static string Picture(Android.Graphics.Drawables.Drawable drawable) => drawable switch
        {
            Android.Graphics.Drawables.LayerDrawable layers => string.Join("+", Enumerable.Range(0, layers.NumberOfLayers).Select(i => Picture(layers.GetDrawable(i)))),
            Android.Graphics.Drawables.BitmapDrawable bitmap when bitmap.Bitmap != null => $"{bitmap.Bitmap.Width}x{bitmap.Bitmap.Height}",
            _ => drawable.GetType().Name
        };

        static string IdName(int id)
        {
            try
            {
                // On Android, Resources.System holds only the framework's resources, so app ids
                // would throw there; here it is also expected to name the app's ids, with "#" plus
                // the number as the fallback.
                return Android.Content.Res.Resources.System.GetResourceEntryName(id);
            }
            catch (Android.Content.Res.Resources.NotFoundException)
            {
                return "#" + id;
            }
        }

        /// <summary>Whether the top activity has that class name, or a view with that id name or text shows.</summary>
        static bool Showing(string what)
        {
            if (Activity.Current?.GetType().Name == what)
                return true;
            try
            {
                return Activity.Current != null && FindView(what, 0) != null;
            }
            catch (CommandException)
            {
                return false;
            }
        }

        /// <summary>The n-th shown view (from 0) with that id name, text or class name (a dialog's EditText): in the top dialog when one shows, else on the screen.</summary>
        static View FindView(string name, int n)
        {
            var activity = Activity.Current;
            var dialog = Dialog.Showing.LastOrDefault();
            var roots = dialog != null ? new[] { dialog.Window.DecorView } : new[] { activity.ActionBar.CustomView, activity.Window.DecorView };
            return roots.Where(r => r != null).SelectMany(Tree)
                .Where(v => (v.Id > 0 && IdName(v.Id) == name) || (v as TextView)?.Text == name || v.GetType().Name == name)
                .Skip(n).FirstOrDefault() ?? throw new CommandException("no view " + name + (n > 0 ? " #" + n : "") + " on the screen");
        }

        /// <summary>The text box whose suggestions are showing, if any.</summary>
        static AutoCompleteTextView Suggesting() => Tree(Activity.Current.Window.DecorView).OfType<AutoCompleteTextView>().FirstOrDefault(v => v.IsPopupShowing && v.Adapter?.Count > 0);

        /// <summary>The view and its shown descendants, in order.</summary>
        static IEnumerable<View> Tree(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in Tree(group.GetChildAt(i)))
                        yield return child;
        }
    }
}
