// Stand-in for Xamarin.Android's Android.App: the application and its host hooks, activities with their life cycle on one stack, the action bar, dialogs and alert dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// Imitates Android activities, dialogs and the action bar inside one process. Every start or
    /// finish goes through a single queue under one lock and runs the life-cycle callbacks right
    /// away, instead of through Android's main looper. Hooks on Application stand in for the
    /// system's handling of intents, permission prompts and the UI thread.
    /// </summary>
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public enum ActionBarNavigationMode
    {
        Standard = 0,
        List = 1,
        Tabs = 2
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool HardwareAccelerated { get; set; }
    }

    /// <summary>The application context and the hooks through which a host plays the rest of the device.</summary>
    public class Application : Context
    {
        static Context _context;

        public Application() { }

        public static Context Context { get => _context ??= new Application(); set => _context = value; }

        /// <summary>Stand-in: the app's data folder; FilesDir, the cache and external storage live under it.</summary>
        public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "zallaLia-android");

        /// <summary>Stand-in: the package name the contexts report.</summary>
        public static string AppPackageName { get; set; } = "zallaLia.Mobile.Android";

        /// <summary>
        /// Stand-in: sees every intent started (caller, intent, request code or -1) and returns true when the host carries it out itself
        /// (camera, gallery, viewers); it answers later through <see cref="Activity.DispatchActivityResult"/>. Intents naming an
        /// activity class that the hook leaves are started on the activity stack; others throw ActivityNotFoundException.
        /// </summary>
        public static Func<Context, Intent, int, bool> StartActivityHook { get; set; }

        /// <summary>Stand-in: answers runtime permission requests (true grants); when not set every permission is granted.</summary>
        public static Func<string, bool> PermissionHook { get; set; }

        /// <summary>Stand-in: runs an action on the UI thread (RunOnUiThread); when not set the action runs on the calling thread.</summary>
        public static Action<Action> UiThreadHook { get; set; }

        internal static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
    }

    public class Activity : Context
    {
        enum State { Initial, Created, Started, Resumed, Destroyed }

        static readonly List<Activity> RunningActivities = new List<Activity>();
        static readonly Queue<Action> Pending = new Queue<Action>();
        static int _depth;
        /// <summary>Activities asked for but not yet started (the host runs a UI queue).</summary>
        static int _launching;

        State _state;
        bool _stopped;
        Activity _caller;
        int _requestCode = -1;
        Result _resultCode = Result.Canceled;
        Intent _resultData;
        readonly List<(int Code, Result Result, Intent Data)> _results = new List<(int, Result, Intent)>();
        readonly FrameLayout _content;
        StandInMenu _optionsMenu;

        public Activity()
        {
            _content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
            Window = new Window(this) { DecorView = _content };
            ActionBar = new ActionBar(this);
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

        /// <summary>Stand-in: the activities on the back stack, oldest first.</summary>
        public static IReadOnlyList<Activity> Stack { get { lock (RunningActivities) return RunningActivities.ToArray(); } }

        /// <summary>Stand-in: the activity on top of the stack.</summary>
        public static Activity Current { get { lock (RunningActivities) return RunningActivities.LastOrDefault(); } }

        /// <summary>Stand-in: the options menu, made through OnCreateOptionsMenu when the activity first resumes.</summary>
        public IMenu OptionsMenu => _optionsMenu;

        public Intent Intent { get; set; }
        public ActionBar ActionBar { get; }
        public Window Window { get; }
        public IWindowManager WindowManager => WindowManagerImpl.Instance;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        public string Title { get => ActionBar.Title; set => ActionBar.Title = value; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => _state == State.Destroyed;
        internal bool IsResumed => _state == State.Resumed;

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, _content, false));

        public virtual void SetContentView(View view)
        {
            _content.RemoveAllViews();
            _content.AddView(view);
        }

        public View FindViewById(int id) => _content.FindViewById(id) ?? ActionBar.CustomView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Application.UiThreadHook != null) Application.UiThreadHook(action);
            else action();
        }

        public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Start(this, intent, requestCode);

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Run(() => Remove(this));
        }

        /// <summary>
        /// Only this activity finishes in this stub; Android's FinishAndRemoveTask also removes the
        /// whole task with every activity in it.
        /// </summary>
        public void FinishAndRemoveTask() => Finish();

        public void InvalidateOptionsMenu()
        {
            if (_optionsMenu == null) return;
            _optionsMenu.Clear();
            OnCreateOptionsMenu(_optionsMenu);
            OnPrepareOptionsMenu(_optionsMenu);
        }

        /// <summary>Stand-in: delivers the answer of an activity the host carried out (camera, gallery) to this activity.</summary>
        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => Run(() =>
        {
            _results.Add((requestCode, resultCode, data));
            if (_state != State.Resumed) return;
            PerformPause();
            PerformResume();
        });

        internal void RequestPermissions(string[] permissions, int requestCode) => Run(() =>
        {
            var results = permissions.Select(p =>
            {
                // Permissions are answered without any prompt, granted by default, and one granted
                // once stays in GrantedPermissions even if the hook refuses it later; on Android
                // the user answers a system prompt and the result arrives afterwards.
                if (Application.PermissionHook?.Invoke(p) ?? true) Application.GrantedPermissions.Add(p);
                return Application.GrantedPermissions.Contains(p) ? Permission.Granted : Permission.Denied;
            }).ToArray();
            OnRequestPermissionsResult(requestCode, permissions, results);
        });

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => featureId == 0 && OnOptionsItemSelected(item);
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnLowMemory() { }

        /// <summary>Starts the activity an intent names, or hands the intent to the host.</summary>
        internal static void Start(Context from, Intent intent, int requestCode)
        {
            if (Application.StartActivityHook?.Invoke(from, intent, requestCode) == true) return;
            var type = intent.Component?.Type ?? throw new ActivityNotFoundException("No Activity found to handle " + intent);
            if (Application.UiThreadHook == null)
            {
                Run(() => Launch(type, intent, from as Activity, requestCode));
                return;
            }
            // As on Android, the new activity starts after the UI thread's current message: the caller may still finish itself
            // first (a form that opened the next step and then closes), and the activity below it is then not resumed.
            System.Threading.Interlocked.Increment(ref _launching);
            Application.UiThreadHook(() => Run(() =>
            {
                System.Threading.Interlocked.Decrement(ref _launching);
                Launch(type, intent, from as Activity, requestCode);
            }));
        }

        /// <summary>Runs stack changes one after another, as Android's main loop would: one asked for inside another runs after it.</summary>
        static void Run(Action operation)
        {
            lock (RunningActivities)
            {
                Pending.Enqueue(operation);
                if (_depth > 0) return;
                _depth++;
                try
                {
                    while (Pending.Count > 0) Pending.Dequeue()();
                }
                catch
                {
                    Pending.Clear();
                    throw;
                }
                finally
                {
                    _depth--;
                }
            }
        }

        static void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                foreach (var old in RunningActivities.AsEnumerable().Reverse().ToList()) Remove(old, false);
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && RunningActivities.Any(a => a.GetType() == type))
                foreach (var old in RunningActivities.Skip(RunningActivities.FindLastIndex(a => a.GetType() == type)).Reverse().ToList()) Remove(old, false);

            var previous = RunningActivities.LastOrDefault();
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity._caller = caller;
            activity._requestCode = requestCode;
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            if (attribute?.Label != null) activity.Title = attribute.Label;

            previous?.PerformPause();
            RunningActivities.Add(activity);
            activity._state = State.Created;
            // OnCreate always gets null here, and the bundle that OnSaveInstanceState fills is
            // never handed back, whereas Android passes the saved state when it re-creates an
            // activity.
            activity.OnCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (previous == null) return;
            previous.PerformStop();
            if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true || previous.Intent?.Flags.HasFlag(ActivityFlags.NoHistory) == true)
                previous.Finish();
        }

        static void Remove(Activity activity, bool resumeNext = true)
        {
            var index = RunningActivities.IndexOf(activity);
            if (index < 0) return;
            activity.IsFinishing = true;
            activity.PerformPause();
            RunningActivities.RemoveAt(index);
            if (activity._caller != null && activity._requestCode >= 0)
                activity._caller._results.Add((activity._requestCode, activity._resultCode, activity._resultData));
            if (resumeNext && _launching == 0 && index == RunningActivities.Count && index > 0)
            {
                var next = RunningActivities[index - 1];
                next.PerformStart();
                next.PerformResume();
            }
            activity.PerformStop();
            if (activity._state != State.Destroyed)
            {
                activity._state = State.Destroyed;
                activity.OnDestroy();
            }
            foreach (var dialog in Dialog.Showing.Where(d => d.Context == activity)) dialog.Dismiss();
        }

        void PerformStart()
        {
            if (_state != State.Created) return;
            if (_stopped)
            {
                OnRestart();
                Window.DecorView?.DispatchWindowVisibilityChanged(ViewStates.Visible);
            }
            _state = State.Started;
            OnStart();
        }

        void PerformResume()
        {
            if (_state != State.Started) return;
            foreach (var result in _results.ToList())
            {
                _results.Remove(result);
                OnActivityResult(result.Code, result.Result, result.Data);
            }
            _state = State.Resumed;
            OnResume();
            OnPostResume();
            if (_optionsMenu == null)
            {
                _optionsMenu = new StandInMenu(this) { Callback = item => OnMenuItemSelected(0, item) };
                OnCreateOptionsMenu(_optionsMenu);
                OnPrepareOptionsMenu(_optionsMenu);
            }
            Window.Active = true;
            Window.Layout();
            OnWindowFocusChanged(true);
        }

        void PerformPause()
        {
            if (_state != State.Resumed) return;
            _state = State.Started;
            OnWindowFocusChanged(false);
            OnPause();
        }

        void PerformStop()
        {
            if (_state != State.Started) return;
            if (!IsFinishing) OnSaveInstanceState(new Bundle());
            _state = State.Created;
            _stopped = true;
            OnStop();
            Window.DecorView?.DispatchWindowVisibilityChanged(ViewStates.Gone);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        public interface ITabListener
        {
            void OnTabReselected(Tab tab, FragmentTransaction ft);
            void OnTabSelected(Tab tab, FragmentTransaction ft);
            void OnTabUnselected(Tab tab, FragmentTransaction ft);
        }

        public class Tab : Java.Lang.Object
        {
            readonly ActionBar _bar;
            internal Tab(ActionBar bar) { _bar = bar; }
            internal ITabListener Listener;
            public string Text { get; private set; }
            public int Position => _bar._tabs.IndexOf(this);
            public Tab SetText(string text) { Text = text; return this; }
            public Tab SetTabListener(ITabListener listener) { Listener = listener; return this; }
            public void Select() => _bar.SelectTab(this);
        }

        readonly Activity _activity;
        readonly List<Tab> _tabs = new List<Tab>();

        internal ActionBar(Activity activity) { _activity = activity; }

        public string Title { get; set; }
        public View CustomView { get; private set; }
        public ActionBarNavigationMode NavigationMode { get; set; }
        public Tab SelectedTab { get; private set; }
        public int TabCount => _tabs.Count;
        /// <summary>Stand-in: whether the up arrow (home, Android.Resource.Id.Home) is shown.</summary>
        public bool HomeAsUpEnabled { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUpEnabled = showHomeAsUp;
        /// <summary>
        /// Both calls are ignored in this stub, while on Android they enable the home button and
        /// decide whether the custom view is shown.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayShowCustomEnabled(bool showCustom) { }
        public void SetCustomView(int resId) => CustomView = LayoutInflater.From(_activity).Inflate(resId, null);

        public Tab NewTab() => new Tab(this);
        public Tab GetTabAt(int index) => _tabs[index];

        public void AddTab(Tab tab)
        {
            _tabs.Add(tab);
            if (_tabs.Count == 1) SelectTab(tab);
        }

        public void RemoveAllTabs()
        {
            _tabs.Clear();
            SelectedTab = null;
        }

        public void SetSelectedNavigationItem(int position) => SelectTab(_tabs[position]);

        public void SelectTab(Tab tab)
        {
            var transaction = new FragmentTransaction();
            if (tab == SelectedTab)
            {
                tab.Listener?.OnTabReselected(tab, transaction);
                return;
            }
            var old = SelectedTab;
            SelectedTab = tab;
            old?.Listener?.OnTabUnselected(old, transaction);
            tab.Listener?.OnTabSelected(tab, transaction);
        }
    }

    /// <summary>The platform fragment classes, which 003 only names; its fragments are AndroidX ones.</summary>
    public class Fragment : Java.Lang.Object { }

    public class DialogFragment : Fragment { }

    public class FragmentTransaction : Java.Lang.Object { }

    public class FragmentManager : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub; Android's PopBackStack pops the top entry of the fragment
        /// back stack.
        /// </summary>
        public void PopBackStack() { }
    }

    public class Dialog : Java.Lang.Object
    {
        static readonly List<Dialog> ShownDialogs = new List<Dialog>();

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context) { Height = ViewGroup.LayoutParams.WrapContent };
        }

        /// <summary>Stand-in: the dialogs on screen, oldest first.</summary>
        public static IReadOnlyList<Dialog> Showing { get { lock (ShownDialogs) return ShownDialogs.ToArray(); } }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public string Title { get; private set; }
        public bool Cancelable { get; private set; } = true;

        public event EventHandler CancelEvent;
        public event EventHandler DismissEvent;
        public event EventHandler ShowEvent;

        public void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetContentView(View view) => Window.DecorView = view;
        public View FindViewById(int id) => Window.DecorView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>Builds the dialog's content; an alert dialog lays out its title, message, list, view and buttons here.</summary>
        internal virtual void BuildContent() { }

        public virtual void Show()
        {
            if (IsShowing) return;
            BuildContent();
            IsShowing = true;
            lock (ShownDialogs) ShownDialogs.Add(this);
            Window.Active = true;
            Window.Layout();
            if (Context is Activity owner && owner.IsResumed) owner.OnWindowFocusChanged(false);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (ShownDialogs) ShownDialogs.Remove(this);
            Window.Active = false;
            DismissEvent?.Invoke(this, EventArgs.Empty);
            if (Context is Activity owner && owner.IsResumed && !Showing.Any(d => d.Context == owner)) owner.OnWindowFocusChanged(true);
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    /// <summary>Title, message, list of items, custom view and up to three buttons (GetButton), all as views under Window.DecorView.</summary>
    public class AlertDialog : Dialog
    {
        readonly Button[] _buttons = new Button[3];
        readonly EventHandler<DialogClickEventArgs>[] _handlers = new EventHandler<DialogClickEventArgs>[3];
        EventHandler<DialogClickEventArgs> _itemHandler;
        EventHandler<DialogMultiChoiceClickEventArgs> _multiHandler;
        bool[] _checked;

        protected internal AlertDialog(Context context) : base(context)
        {
            for (var i = 0; i < 3; i++)
            {
                var which = -1 - i;
                _buttons[i] = new Button(context) { Id = Android.Resource.Id.Button1 + i, Visibility = ViewStates.Gone };
                _buttons[i].Click += (sender, args) =>
                {
                    _handlers[-1 - which]?.Invoke(this, new DialogClickEventArgs(which));
                    Dismiss();
                };
            }
        }

        public string Message { get; private set; }
        public View View { get; private set; }
        public ListView ListView { get; private set; }

        public void SetMessage(string message) => Message = message;
        public void SetView(View view) => View = view;
        public Button GetButton(int whichButton) => whichButton is >= -3 and <= -1 ? _buttons[-1 - whichButton] : null;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var index = -1 - whichButton;
            _buttons[index].Text = text;
            _buttons[index].Visibility = ViewStates.Visible;
            _handlers[index] = handler;
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, text, handler);

        internal void SetItems(string[] items, bool[] checkedItems, EventHandler<DialogClickEventArgs> itemHandler, EventHandler<DialogMultiChoiceClickEventArgs> multiHandler)
        {
            _itemHandler = itemHandler;
            _multiHandler = multiHandler;
            _checked = checkedItems;
            ListView = new ListView(Context) { ChoiceMode = multiHandler != null ? ChoiceMode.Multiple : ChoiceMode.None };
            ListView.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1, items);
            for (var i = 0; checkedItems != null && i < checkedItems.Length; i++) ListView.SetItemChecked(i, checkedItems[i]);
            ListView.ItemClick += (sender, args) =>
            {
                if (_multiHandler == null)
                {
                    _itemHandler?.Invoke(this, new DialogClickEventArgs(args.Position));
                    Dismiss();
                    return;
                }
                var isChecked = !ListView.IsItemChecked(args.Position);
                ListView.SetItemChecked(args.Position, isChecked);
                if (_checked != null && args.Position < _checked.Length) _checked[args.Position] = isChecked;
                _multiHandler(this, new DialogMultiChoiceClickEventArgs(args.Position, isChecked));
            };
        }

        internal override void BuildContent()
        {
            var panel = new LinearLayout(Context);
            if (Title != null) panel.AddView(new TextView(Context) { Text = Title });
            if (Message != null) panel.AddView(new TextView(Context) { Text = Message });
            foreach (var part in new View[] { ListView, View }.Concat(_buttons).Where(v => v != null))
            {
                (part.Parent as ViewGroup)?.RemoveView(part);
                panel.AddView(part);
            }
            Window.DecorView = panel;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            string _title, _message;
            View _view;
            string[] _items;
            bool[] _checkedItems;
            bool _cancelable = true;
            EventHandler<DialogClickEventArgs> _itemHandler;
            EventHandler<DialogMultiChoiceClickEventArgs> _multiHandler;
            readonly List<(DialogButtonType Which, string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons =
                new List<(DialogButtonType, string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { _context = context; }
            /// <summary>
            /// The theme resource id is ignored in this stub; Android builds the dialog with that
            /// theme.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
            protected Builder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

            public Context Context => _context;

            public Builder SetTitle(string title) => SetTitle(new Java.Lang.String(title));
            public virtual Builder SetTitle(Java.Lang.ICharSequence title) { _title = title?.ToString(); return this; }
            public Builder SetMessage(string message) { _message = message; return this; }
            public Builder SetView(View view) { _view = view; return this; }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _items = items;
                _itemHandler = handler;
                return this;
            }

            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            {
                _items = items;
                _checkedItems = checkedItems;
                _multiHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Negative, text, handler);

            Builder AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.Add((which, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                dialog.SetTitle(_title);
                dialog.SetMessage(_message);
                dialog.SetView(_view);
                dialog.SetCancelable(_cancelable);
                if (_items != null) dialog.SetItems(_items, _checkedItems, _itemHandler, _multiHandler);
                foreach (var button in _buttons) dialog.SetButton((int)button.Which, button.Text, button.Handler);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>A date dialog: the host sets the date (UpdateDate, months from 0) and presses the positive button.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(DatePicker);
            SetButton((int)DialogButtonType.Positive, "OK", (sender, args) => listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public DatePicker DatePicker { get; }
    }

    /// <summary>A time dialog: the host sets the time (UpdateTime) and presses the positive button.</summary>
    public class TimePickerDialog : AlertDialog
    {
        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }

        readonly TimePicker _picker;

        /// <summary>
        /// is24HourView is ignored in this stub; Android uses it to choose between a 24-hour and an
        /// AM/PM display.
        /// </summary>
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _picker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
            SetView(_picker);
            SetButton((int)DialogButtonType.Positive, "OK", (sender, args) => listener?.OnTimeSet(_picker, _picker.Hour, _picker.Minute));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }
    }
}
