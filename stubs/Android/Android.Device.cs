// Stand-in for an Android device: starts the app as Android does, takes the user's actions as text commands and
// shows the screen as text. Used by the console device (stubs/Device) and by tests.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Android.Device
{
    /// <summary>A command the screen can't carry out (no such view, no dialog open, ...).</summary>
    public sealed class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }

    /// <summary>
    /// The device: one app, one UI thread, the activity stack, the dialogs and what the app showed (toasts, intents
    /// that leave it, notifications). Start it, Run commands (each waits until the app is idle), read Screen.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public const string Commands = @"tap NAME [N]              tap a view (id name, a preference's key, its text or, for an unnamed view with
                          none, its picture; N: the Nth shown by that name, from 0)
longpress NAME [N]        long-press a view
type NAME TEXT            type TEXT into a field (replacing its text); NAME - is the first field shown
done NAME                 press the keyboard's Done key in a field
row [LIST] N              tap row N of a list (the open dialog's list, or the first list shown)
longrow [LIST] N          long-press row N of a list
menu ITEM                 choose a menu item (popup, open drawer, bottom navigation, toolbar) by id name, title or position
nav [TOOLBAR]             tap a toolbar's navigation icon (drawer menu or up arrow)
drawer open|close [start|end]   swipe a drawer open or closed
button positive|negative  press a button of the open dialog (or give its text)
pick N                    pick row N of the open dialog's list
date YYYY-MM-DD           set the open date picker and press OK
time HH:MM                set the open time picker and press OK
refresh [NAME]            pull a list down to refresh it
search TEXT               type TEXT in the search view shown (the dialog's, a toolbar's)
back                      press Back
screen                    show the screen";

        private readonly List<string> _toasts = new List<string>();
        private readonly List<string> _intents = new List<string>();
        private int _seenToasts, _seenIntents, _seenNotifications, _seenErrors;

        internal static Phone Current { get; private set; }

        internal Looper Looper { get; private set; }
        internal List<Activity> Activities { get; } = new List<Activity>();
        internal List<Dialog> Dialogs { get; } = new List<Dialog>();
        internal List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter, Context)>();
        internal List<string> Notifications { get; } = new List<string>();
        internal PopupMenu Popup { get; set; }
        internal string AndroidId { get; private set; }

        /// <summary>The device's storage: preferences, the app's documents folder (HOME/Documents), downloads.</summary>
        public string DataFolder { get; }
        /// <summary>How long a command waits for the app to become idle.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        private Phone(string dataFolder) { DataFolder = Path.GetFullPath(dataFolder); }

        /// <summary>
        /// Starts the app on a data folder: creates its [Application] class through the (IntPtr, JniHandleOwnership)
        /// constructor, calls OnCreate and launches the MainLauncher activity. The app is the given assembly, or the
        /// one with an application ResourceDesigner attribute beside the running program.
        /// </summary>
        public static Phone Start(string dataFolder, Assembly app = null)
        {
            Current?.Dispose();
            var phone = new Phone(dataFolder);
            Directory.CreateDirectory(Path.Combine(phone.DataFolder, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", phone.DataFolder);
            var idFile = Path.Combine(phone.DataFolder, "android_id");
            if (!File.Exists(idFile))
                File.WriteAllText(idFile, Guid.NewGuid().ToString("N").Substring(0, 16));
            phone.AndroidId = File.ReadAllText(idFile).Trim();
            app = app ?? FindApp() ?? throw new DeviceException("No app found: no assembly with [assembly: ResourceDesigner(..., IsApplication = true)] beside the program");
            LoadReferences(app, new HashSet<string>());
            Res.Load(app);
            Inflater.Forget();
            SharedPreferences.Forget();
            Android.Preferences.PreferenceManager.DefaultName = app.GetName().Name + "_preferences";
            var types = app.GetTypes();
            var applicationType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null)
                ?? throw new DeviceException("The app has no [Application] class");
            var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new DeviceException("The app has no [Activity(MainLauncher = true)]");
            Current = phone;
            phone.Looper = Looper.StartMain();
            phone.Looper.Send(() =>
            {
                var application = (Application)applicationType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null).Invoke(new object[] { IntPtr.Zero, default(Android.Runtime.JniHandleOwnership) });
                Application.Context = application;
                application.OnCreate();
                application.StartActivity(launcher);
            });
            phone.WaitIdle();
            return phone;
        }

        private static Assembly FindApp()
        {
            bool IsApp(Assembly a) => a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>()?.IsApplication == true;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(IsApp);
            if (loaded != null)
                return loaded;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    var assembly = Assembly.LoadFrom(file);
                    if (IsApp(assembly))
                        return assembly;
                }
                catch (BadImageFormatException) { }
                catch (FileLoadException) { }
            }
            return null;
        }

        private static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies().Where(n => seen.Add(n.Name) && !n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft")))
            {
                try { LoadReferences(Assembly.Load(name), seen); }
                catch (FileNotFoundException) { }
            }
        }

        public void Dispose()
        {
            Looper?.Quit();
            if (Current == this)
                Current = null;
            Application.Context = null;
        }

        /// <summary>Waits until the UI thread has nothing to do and no async work of the app is open.</summary>
        public bool WaitIdle() => Looper.WaitIdle(Timeout);

        /// <summary>Carries out one command (see Commands), waits until idle and returns the screen.</summary>
        public string Run(string command)
        {
            var words = command.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return Screen();
            Looper.Send(() =>
            {
                try
                {
                    Do(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
                }
                catch (Exception e) when (!(e is DeviceException))
                {
                    Looper.Report(e);
                }
            });
            var idle = WaitIdle();
            return Screen() + (idle ? "" : $"(still busy after {Timeout.TotalSeconds:0} s)\n");
        }

        /// <summary>The activity on top, or null once the app has closed.</summary>
        public Activity Activity => Activities.LastOrDefault();
        /// <summary>The dialog on top, or null.</summary>
        public Dialog Dialog => Dialogs.LastOrDefault();
        /// <summary>Every toast shown, in order.</summary>
        public IReadOnlyList<string> Toasts => _toasts;
        /// <summary>Every intent that left the app (settings, downloads, ...), as text.</summary>
        public IReadOnlyList<string> Intents => _intents;
        /// <summary>Exceptions the app did not catch on the UI thread (a crash on Android).</summary>
        public IReadOnlyList<Exception> Errors => Looper.Errors;

        /// <summary>The first view shown with the id name (or preference key): in the open dialog, else on the screen.</summary>
        public View Find(string name)
        {
            View found = null;
            Looper.Send(() => found = Shown().FirstOrDefault(v => NameOf(v) == name));
            return found;
        }

        /// <summary>The view named; "-" is the first text field shown (a dialog's unnamed input).</summary>
        private View Need(string name, int index = 0) => Shown().Where(v => name == "-" ? v is EditText : NameOf(v) == name).ElementAtOrDefault(index)
            ?? (index > 0 ? null : Shown().FirstOrDefault(v => v is TextView t && (t.Text == name || t.Text == "" && NameOf(v) == null && t.Background?.ToString() == name)))
            ?? throw new DeviceException($"No view '{name}' is shown" + (Dialog != null ? " in the open dialog" : ""));

        private static string NameOf(View view) => (view.Id > 0 ? Res.NameOrNull("Id", view.Id) : null) ?? view.Label;

        /// <summary>The views the user sees and can touch: the open dialog's, else the top activity's.</summary>
        private IEnumerable<View> Shown() =>
            Dialog != null ? (Dialog.Content == null ? Enumerable.Empty<View>() : Shown(Dialog.Content))
            : Activity == null ? Enumerable.Empty<View>() : Shown(Activity.ContentRoot);

        private static IEnumerable<View> Shown(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            if (!(view is ViewGroup group))
                yield break;
            foreach (var child in group.Children.ToList())
            {
                if (group is DrawerLayout drawer && DrawerLayout.SideOf(child) is int side && !drawer.IsDrawerOpen(side))
                    continue;
                foreach (var shown in Shown(child))
                    yield return shown;
            }
        }

        internal void StartActivity(Intent intent)
        {
            // An intent with no activity class is only recorded as text, where Android would hand
            // it to another app or throw ActivityNotFoundException.
            if (intent.Component == null)
                _intents.Add(intent.ToString());
            else
                Looper.Post(() => Launch(intent));
        }

        private void Launch(Intent intent)
        {
            // ClearTask alone destroys every activity, newest first, before the new one is
            // created; Android honours it only together with NewTask.
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                foreach (var activity in Enumerable.Reverse(Activities).ToList())
                    Destroy(activity);
            else if (Activity?.Resumed == true)
                Activity.PerformPause();
            var started = (Activity)Activator.CreateInstance(intent.Component, true);
            started.Intent = intent;
            Activities.Add(started);
            started.PerformCreate();
            started.PerformResume();
        }

        internal void Finish(Activity activity) => Looper.Post(() =>
        {
            // The finished activity is paused and destroyed before the one below is resumed;
            // Android resumes the one below first and destroys the finished one after it.
            var wasTop = activity == Activity;
            Destroy(activity);
            if (wasTop && Activity?.Resumed == false)
                Activity.PerformResume();
        });

        private void Destroy(Activity activity)
        {
            if (!Activities.Remove(activity))
                return;
            if (activity.Resumed)
                activity.PerformPause();
            activity.PerformDestroy();
        }

        internal void Broadcast(Intent intent)
        {
            // Receivers run at once on the caller's thread, in registration order, where Android
            // delivers sendBroadcast asynchronously on the main thread.
            foreach (var (receiver, filter, context) in Receivers.Where(r => r.Filter.Action == intent.Action).ToList())
                receiver.OnReceive(context, intent);
        }

        internal void ShowToast(string text)
        {
            lock (_toasts) _toasts.Add(text);
        }

        private void Do(string verb, string[] args)
        {
            string Arg(int i) => i < args.Length ? args[i] : throw new DeviceException($"'{verb}' needs more: see 'help'");
            int Number(string text) => int.TryParse(text, out var n) ? n : throw new DeviceException($"'{text}' is not a number");
            switch (verb)
            {
                case "tap":
                    Tap(args.Length == 2 && int.TryParse(args[1], out var nth) && Shown().Any(v => NameOf(v) == args[0]) ? Need(args[0], nth) : Need(string.Join(" ", args)));
                    break;
                case "longpress":
                    LongPress(Need(Arg(0), args.Length > 1 ? Number(args[1]) : 0));
                    break;
                case "type":
                    var field = Need(Arg(0)) as EditText ?? throw new DeviceException($"'{args[0]}' is not a text field");
                    field.RequestFocus();
                    field.Text = string.Join(" ", args.Skip(1));
                    break;
                case "done":
                    (Need(Arg(0)) as TextView ?? throw new DeviceException($"'{args[0]}' is not a text field")).PerformEditorAction(Android.Views.InputMethods.ImeAction.Done);
                    break;
                case "row":
                case "longrow":
                    var list = args.Length > 1 ? Need(args[0]) as AbsListView : Shown().OfType<ListView>().FirstOrDefault() ?? Shown().OfType<AbsListView>().FirstOrDefault();
                    var position = Number(Arg(args.Length > 1 ? 1 : 0));
                    if (list?.Adapter == null || position < 0 || position >= list.Adapter.Count)
                        throw new DeviceException($"No row {position} in a list shown");
                    list.ScrollTo(position);
                    if (verb == "longrow")
                        LongPress(list.RowAt(position));
                    else
                        list.PerformItemClick(list.RowAt(position), position);
                    break;
                case "menu":
                    ChooseMenuItem(string.Join(" ", args));
                    break;
                case "nav":
                    var toolbars = args.Length > 0 ? new[] { Need(args[0]) as Toolbar } : Shown().OfType<Toolbar>();
                    if (!toolbars.Any(t => t != null && t.Navigate()))
                        throw new DeviceException("No toolbar with a navigation icon is shown");
                    break;
                case "drawer":
                    var gravity = args.Length > 1 && args[1] == "end" ? Android.Support.V4.View.GravityCompat.End : (int)GravityFlags.Start;
                    var side = args.Length > 1 && args[1] == "end" ? 5 : 3;
                    var drawerLayout = Shown().OfType<DrawerLayout>().FirstOrDefault(d => d.Children.Any(c => DrawerLayout.SideOf(c) == side))
                        ?? throw new DeviceException("No drawer layout is shown");
                    if (Arg(0) == "open")
                        drawerLayout.OpenDrawer(gravity);
                    else
                        drawerLayout.CloseDrawer(gravity);
                    break;
                case "button":
                    var dialog = Dialog ?? throw new DeviceException("No dialog is open");
                    var button = dialog.Buttons.FirstOrDefault(b => b.Which == Arg(0) || string.Equals(b.Text, string.Join(" ", args), StringComparison.OrdinalIgnoreCase));
                    (button.Press ?? throw new DeviceException($"The dialog has no button '{string.Join(" ", args)}'"))();
                    break;
                case "pick":
                    var row = Number(Arg(0));
                    if (Dialog is Android.Support.V7.App.AlertDialog alert && alert.Adapter != null)
                        alert.PickRow(row < alert.Adapter.Count ? row : throw new DeviceException($"No row {row} in the dialog"));
                    else
                        Do("row", args);
                    break;
                case "date":
                    (Dialog as DatePickerDialog ?? throw new DeviceException("No date picker is open")).Pick(DateTime.ParseExact(Arg(0), "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    break;
                case "time":
                    var time = TimeSpan.ParseExact(Arg(0), "h\\:mm", CultureInfo.InvariantCulture);
                    (Dialog as TimePickerDialog ?? throw new DeviceException("No time picker is open")).Pick(time.Hours, time.Minutes);
                    break;
                case "refresh":
                    ((args.Length > 0 ? Need(args[0]) : Shown().OfType<SwipeRefreshLayout>().FirstOrDefault()) as SwipeRefreshLayout
                        ?? throw new DeviceException("No list to pull down is shown")).Pull();
                    break;
                case "search":
                    Search(string.Join(" ", args));
                    break;
                case "back":
                    Back();
                    break;
                case "screen":
                    break;
                default:
                    throw new DeviceException($"Unknown command '{verb}'. Commands:\n{Commands}");
            }
        }

        /// <summary>A tap reaches the view and, if it doesn't handle it, its parents: a list row gives the list's item click.</summary>
        private static void Tap(View view)
        {
            // Walks up from the view until one handles the click, much as a touch that a
            // non-clickable child ignores reaches its parent on Android. A disabled view on the
            // way stops the tap. A row of a list gives the list's item click instead of a plain
            // click.
            for (View child = null, v = view; v != null; child = v, v = v.ParentView)
            {
                if (!v.Enabled)
                    return;
                if (v is AbsListView list && child != null && list.PositionOf(child) is int position && position >= 0)
                {
                    if (list.PerformItemClick(child, position))
                        return;
                }
                else if (v.PerformClick())
                    return;
            }
        }

        private static void LongPress(View view)
        {
            for (var v = view; v != null; v = v.ParentView)
                if (!v.Enabled || v.PerformLongClick())
                    return;
        }

        private void ChooseMenuItem(string name)
        {
            if (Popup != null && ((Menu)Popup.Menu).Find(name) is Android.Views.MenuItem popupItem)
            {
                Popup.Choose(popupItem);
                return;
            }
            foreach (var view in Shown())
            {
                if (view is NavigationView navigation && ((Menu)navigation.Menu).Find(name) is Android.Views.MenuItem navigationItem)
                    navigation.Select(navigationItem);
                else if (view is BottomNavigationView bottom && ((Menu)bottom.Menu).Find(name) is Android.Views.MenuItem bottomItem)
                    bottom.Select(bottomItem);
                else if (view is Toolbar toolbar && ((Menu)toolbar.Menu).Find(name) is Android.Views.MenuItem toolbarItem)
                    toolbar.Choose(toolbarItem);
                else if (view is Toolbar upToolbar && name == "home" && upToolbar.Navigate())
                    return;
                else
                    continue;
                return;
            }
            throw new DeviceException($"No menu item '{name}' is shown");
        }

        private void Search(string text)
        {
            var shown = Shown().ToList();
            var platform = shown.OfType<SearchView>().FirstOrDefault();
            if (platform != null)
            {
                platform.SetQuery(text);
                return;
            }
            var support = shown.OfType<Android.Support.V7.Widget.SearchView>().FirstOrDefault()
                ?? shown.OfType<Toolbar>().SelectMany(t => ((Menu)t.Menu).Items).Select(i => i.ActionView).OfType<Android.Support.V7.Widget.SearchView>().FirstOrDefault()
                ?? throw new DeviceException("No search view is shown");
            support.SetQuery(text);
        }

        private void Back()
        {
            if (Popup != null)
                Popup = null;
            else if (Dialog != null)
                Dialog.PressBack();
            else if (Activity == null)
                return;
            else if (Shown().OfType<DrawerLayout>().FirstOrDefault(d => d.AnyOpen) is DrawerLayout drawer)
            {
                drawer.CloseDrawer((int)GravityFlags.Start);
                drawer.CloseDrawer(Android.Support.V4.View.GravityCompat.End);
            }
            else
                Activity.OnBackPressed();
        }

        /// <summary>
        /// The screen as text: the top activity's shown views (class, id name, state), the popup menu, the open
        /// dialogs, then the toasts, intents, notifications and errors since the last screen.
        /// </summary>
        public string Screen()
        {
            var text = new StringBuilder();
            Looper.Send(() =>
            {
                if (Activity == null)
                    text.AppendLine("(no activity: the app is closed)");
                else
                {
                    text.AppendLine($"== {Activity.GetType().Name} ==");
                    Print(text, Activity.ContentRoot, 0);
                }
                if (Popup != null)
                    text.AppendLine("popup menu " + ((Menu)Popup.Menu).Describe());
                foreach (var dialog in Dialogs)
                {
                    text.AppendLine($"-- dialog {(dialog.Title == null ? "" : $"\"{dialog.Title}\" ")}--");
                    foreach (var line in dialog.Describe())
                        text.AppendLine("  " + line);
                    if (dialog.Content != null)
                        Print(text, dialog.Content, 1);
                    if (dialog.Buttons.Count > 0)
                        text.AppendLine("  " + string.Join(" ", dialog.Buttons.Select(b => $"[{b.Which} \"{b.Text}\"]")));
                }
                lock (_toasts)
                    foreach (var toast in _toasts.Skip(_seenToasts))
                        text.AppendLine($"toast \"{toast}\"");
                foreach (var intent in _intents.Skip(_seenIntents))
                    text.AppendLine("intent " + intent);
                foreach (var notification in Notifications.Skip(_seenNotifications))
                    text.AppendLine("notification " + notification);
                foreach (var error in Errors.Skip(_seenErrors))
                    text.AppendLine($"error {error.GetType().Name}: {error.Message}");
                (_seenToasts, _seenIntents, _seenNotifications, _seenErrors) = (_toasts.Count, _intents.Count, Notifications.Count, Errors.Count);
            });
            return text.ToString();
        }

        private static void Print(StringBuilder text, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            var name = NameOf(view);
            var state = view.Describe();
            if (name != null || state.Length > 0)
            {
                text.Append(' ', depth * 2).Append(view.ClassName ?? view.GetType().Name);
                if (name != null)
                    text.Append(' ').Append(name);
                if (state.Length > 0)
                    text.Append(' ').Append(state);
                text.AppendLine(view.Enabled ? "" : " (disabled)");
                depth++;
            }
            if (!(view is ViewGroup group))
                return;
            foreach (var child in group.Children.ToList())
            {
                if (group is DrawerLayout drawer && DrawerLayout.SideOf(child) is int side && !drawer.IsDrawerOpen(side))
                    continue;
                if (group is AbsListView list)
                    text.Append(' ', depth * 2).AppendLine($"- row {list.PositionOf(child)}");
                Print(text, child, group is AbsListView ? depth + 1 : depth);
            }
        }
    }
}
