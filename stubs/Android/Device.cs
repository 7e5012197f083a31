// Stand-in for Android: the device itself. It keeps the activity stack, the dialogs on screen,
// the toasts and the main looper, runs the queue and the layout pass after each command, and
// plays the user: tap, type, pick, press, back, and a printout of the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    /// <summary>A command the device cannot carry out (no such view, no dialog, a bad number).</summary>
    public class DeviceCommandException : Exception
    {
        public DeviceCommandException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The phone the app runs on. <see cref="Start(System.Type)"/> launches an activity; the
    /// commands (<see cref="Tap"/>, <see cref="Type"/>, <see cref="Pick"/>, <see cref="Press"/>,
    /// <see cref="Back"/>) act as the user and then run the main looper's queue and the layout pass
    /// until nothing is left to do. <see cref="Screen"/> prints what the screen shows.
    /// </summary>
    public sealed class Device : IDisposable
    {
        public const int ScreenWidth = 1080;
        public const int ScreenHeight = 1920;
        /// <summary>A dialog's width on the screen.</summary>
        public const int DialogWidth = 960;

        private const int MaxSteps = 10000;

        private readonly List<Activity> activities = new List<Activity>();
        private readonly List<Dialog> dialogs = new List<Dialog>();
        private readonly List<string> toasts = new List<string>();
        private readonly List<string> allToasts = new List<string>();
        private readonly string storage;
        private bool layoutRequested;
        private bool measuring;

        private Device()
        {
            storage = Path.Combine(Path.GetTempPath(), "android-device-" + Guid.NewGuid().ToString("N"));
            CacheDirectory = Path.Combine(storage, "cache");
            FilesDirectory = Path.Combine(storage, "files");
            Directory.CreateDirectory(CacheDirectory);
            Directory.CreateDirectory(FilesDirectory);
            Application = new Android.App.Application();
            PackageManager = new PackageManager();
        }

        /// <summary>The device the app runs on (the one started last).</summary>
        public static Device Current { get; private set; }

        /// <summary>The app's cache folder (Context.CacheDir), a temporary folder of this device.</summary>
        public string CacheDirectory { get; }

        /// <summary>The app's files folder (Context.FilesDir), a temporary folder of this device.</summary>
        public string FilesDirectory { get; }

        internal Looper MainLooper { get; } = new Looper();

        internal Android.App.Application Application { get; }

        internal PackageManager PackageManager { get; }

        /// <summary>The activity on top, or null once the app has closed.</summary>
        public Activity CurrentActivity => activities.LastOrDefault();

        /// <summary>The activity stack, bottom first.</summary>
        public IReadOnlyList<Activity> Activities => activities.ToArray();

        /// <summary>The dialog on top of the current activity, or null.</summary>
        public Dialog CurrentDialog => VisibleDialogs().LastOrDefault();

        /// <summary>The toasts shown since the last command began.</summary>
        public IReadOnlyList<string> Toasts => toasts.ToArray();

        /// <summary>Every toast shown on this device.</summary>
        public IReadOnlyList<string> AllToasts => allToasts.ToArray();

        /// <summary>Starts a device and launches the activity on it.</summary>
        public static Device Start(System.Type activityType)
        {
            var device = new Device();
            Current = device;
            device.StartActivity(null, new Intent(device.Application, activityType), -1);
            device.RunQueue();
            return device;
        }

        public static Device Start<TActivity>() where TActivity : Activity
        {
            return Start(typeof(TActivity));
        }

        /// <summary>The activity class of the assembly whose ActivityAttribute has MainLauncher = true.</summary>
        public static System.Type FindMainLauncher(Assembly appAssembly)
        {
            return appAssembly.GetTypes().First(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        /// <summary>The name of a view id (from @+id/NAME in the layouts), or null.</summary>
        public static string IdName(int id)
        {
            return LayoutFiles.IdName(id);
        }

        /// <summary>Clicks the view whose id name, text or hint is the name (on the dialog on top, if any).</summary>
        public void Tap(string name)
        {
            BeginCommand();
            View view = FindView(name);
            if (view == null && CurrentDialog is AlertDialog alert && FindButton(alert, name) is int which)
            {
                alert.PerformButtonClick(which);
            }
            else
            {
                if (view == null)
                    throw new DeviceCommandException("No view to tap named '" + name + "'" + BlockedBy(name));
                view.PerformClick();
            }
            RunQueue();
        }

        /// <summary>
        /// Sets the text of the edit box whose id name or hint is the name. A date picker takes a
        /// date (yyyy-MM-dd), a time picker a time (HH:mm).
        /// </summary>
        public void Type(string name, string text)
        {
            BeginCommand();
            View view = FindView(name);
            switch (view)
            {
                case EditText edit:
                    edit.Text = text;
                    break;
                case DatePicker datePicker:
                    DateTime date = DateTime.ParseExact(text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    datePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
                    break;
                case TimePicker timePicker:
                    DateTime time = DateTime.ParseExact(text.Trim(), "H:mm", CultureInfo.InvariantCulture);
                    timePicker.Hour = time.Hour;
                    timePicker.Minute = time.Minute;
                    break;
                case null:
                    throw new DeviceCommandException("No edit box named '" + name + "'" + BlockedBy(name));
                default:
                    throw new DeviceCommandException("'" + name + "' is a " + view.GetType().Name + ", not an edit box");
            }
            RunQueue();
        }

        /// <summary>Clicks item N (from 0) of the list view with this name.</summary>
        public void Pick(string name, int position)
        {
            BeginCommand();
            if (!(FindView(name) is ListView list))
                throw new DeviceCommandException("No list view named '" + name + "'" + BlockedBy(name));
            IListAdapter adapter = list.Adapter;
            if (adapter == null || position < 0 || position >= adapter.Count)
                throw new DeviceCommandException("List '" + name + "' has no item " + position + " (it has " + (adapter?.Count ?? 0) + ")");
            View row = list.Rows != null && position < list.Rows.Count ? list.Rows[position] : null;
            list.PerformItemClick(row, position, adapter.GetItemId(position));
            RunQueue();
        }

        /// <summary>Presses the button with this label on the dialog on top.</summary>
        public void Press(string label)
        {
            BeginCommand();
            if (!(CurrentDialog is AlertDialog alert))
                throw new DeviceCommandException("No dialog with buttons is showing");
            int which = FindButton(alert, label)
                ?? throw new DeviceCommandException("The dialog has no button '" + label + "'");
            alert.PerformButtonClick(which);
            RunQueue();
        }

        /// <summary>The back key: cancels the dialog on top, else goes back from the activity.</summary>
        public void Back()
        {
            BeginCommand();
            Dialog dialog = CurrentDialog;
            if (dialog != null)
                dialog.Cancel();
            else
                CurrentActivity?.OnBackPressed();
            RunQueue();
        }

        /// <summary>
        /// Runs one command line (tap NAME, type NAME TEXT, pick NAME N, press LABEL, back,
        /// screen) and gives the screen printout after it. A command the device cannot carry out
        /// and an exception the app throws are reported at the top of the printout.
        /// </summary>
        public string Execute(string commandLine)
        {
            string line = commandLine.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string report = null;
            try
            {
                switch (verb.ToLowerInvariant())
                {
                    case "tap":
                        Tap(rest);
                        break;
                    case "type":
                        (string name, string text) = SplitNameAndText(rest);
                        Type(name, text);
                        break;
                    case "pick":
                        int last = rest.LastIndexOf(' ');
                        if (last < 0 || !int.TryParse(rest.Substring(last + 1), out int position))
                            throw new DeviceCommandException("Usage: pick NAME N");
                        Pick(rest.Substring(0, last).Trim(), position);
                        break;
                    case "press":
                        Press(rest);
                        break;
                    case "back":
                        Back();
                        break;
                    case "screen":
                        break;
                    default:
                        throw new DeviceCommandException("Unknown command '" + verb + "' (tap, type, pick, press, back, screen)");
                }
            }
            catch (DeviceCommandException e)
            {
                report = "?? " + e.Message;
            }
            catch (Exception e)
            {
                report = "!! The app stopped: " + e;
            }
            return report == null ? Screen() : report + Environment.NewLine + Screen();
        }

        /// <summary>
        /// The visible view on the dialog on top (or, with no dialog, on the current activity)
        /// whose id name (or "#id" for an id without a name), text or hint is the name; failing
        /// that, the first whose kind (e.g. DatePicker) is the name. "NAME[N]" takes the Nth such
        /// view from the top (from 1), for names that several views share. Null when there is none.
        /// </summary>
        public View FindView(string name)
        {
            int nth = 1;
            if (name.EndsWith("]"))
            {
                int open = name.LastIndexOf('[');
                if (open > 0 && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out int n) && n >= 1)
                {
                    nth = n;
                    name = name.Substring(0, open);
                }
            }
            List<View> views = ScreenRoots().SelectMany(VisibleViews).ToList();
            Func<View, string>[] keys =
            {
                v => IdName(v.Id) ?? (v.Id != View.NoId ? "#" + v.Id : null),
                v => (v as TextView)?.Text,
                v => (v as TextView)?.Hint,
            };
            foreach (StringComparison comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                foreach (Func<View, string> key in keys)
                {
                    View found = views.Where(v => string.Equals(key(v), name, comparison)).Skip(nth - 1).FirstOrDefault();
                    if (found != null)
                        return found;
                }
            }
            return views.Where(v => v.GetType().Name == name).Skip(nth - 1).FirstOrDefault();
        }

        /// <summary>Runs the main looper's queue and the layout pass until neither has work.</summary>
        public void RunQueue()
        {
            layoutRequested = true;
            for (int steps = 0; ; steps++)
            {
                if (steps > MaxSteps)
                    throw new InvalidOperationException("The main looper is still busy after " + MaxSteps + " steps");
                if (MainLooper.TryDequeue(out Action work))
                {
                    work();
                    continue;
                }
                if (layoutRequested)
                {
                    layoutRequested = false;
                    DoLayoutPass();
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// The printout of the screen: the activity on top and its visible views in order (id name,
        /// kind, text; list items; check state; hints of empty edit boxes), the dialog on top with
        /// its title, message, views and buttons, and the toasts since the last command.
        /// </summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            Activity top = CurrentActivity;
            if (top == null)
                sb.AppendLine("(no activity: the app has closed)");
            else
            {
                sb.AppendLine("Activity: " + top.GetType().Name + " " + Quote(top.Title));
                if (top.ContentView != null)
                    PrintView(top.ContentView, sb, "  ");
            }
            Dialog dialog = CurrentDialog;
            if (dialog != null)
            {
                var alert = dialog as AlertDialog;
                string title = alert?.CustomTitle != null
                    ? string.Join(" ", AllViews(alert.CustomTitle).OfType<TextView>().Select(t => t.DisplayText))
                    : dialog.Title;
                sb.AppendLine("Dialog: " + Quote(title));
                if (alert?.Message != null)
                    sb.AppendLine("  message: " + Quote(alert.Message));
                foreach (View v in dialog.WindowViews().Where(v => v != alert?.CustomTitle))
                    PrintView(v, sb, "  ");
                if (alert != null && alert.Buttons.Any())
                    sb.AppendLine("  buttons: " + string.Join(" ", alert.Buttons.Select(b => "[" + b.Text + "]")));
            }
            if (toasts.Count > 0)
            {
                sb.AppendLine("Toasts:");
                foreach (string toast in toasts)
                    sb.AppendLine("  " + Quote(toast));
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            if (Current == this)
                Current = null;
            try
            {
                Directory.Delete(storage, true);
            }
            catch (IOException)
            {
            }
        }

        // ---- what the platform classes ask of the device ----

        internal void RequestLayoutPass()
        {
            if (!measuring)
                layoutRequested = true;
        }

        internal void AddToast(string text)
        {
            toasts.Add(text);
            allToasts.Add(text);
        }

        internal Java.Lang.Object GetSystemService(Context context, string name)
        {
            switch (name)
            {
                case Context.LayoutInflaterService:
                    return LayoutInflater.From(context);
                case Context.ConnectivityService:
                    return new ConnectivityManager();
                case Context.LocationService:
                    return new LocationManager();
                default:
                    return null;
            }
        }

        internal void ShowDialog(Dialog dialog)
        {
            if (dialog.Context is Activity owner && (!activities.Contains(owner) || owner.Finishing))
                throw new InvalidOperationException("Unable to add window -- token is not valid; is your activity running?");
            if (!dialogs.Contains(dialog))
                dialogs.Add(dialog);
            RequestLayoutPass();
        }

        internal bool RemoveDialog(Dialog dialog)
        {
            bool removed = dialogs.Remove(dialog);
            if (removed)
                RequestLayoutPass();
            return removed;
        }

        /// <summary>Posts the start of the activity the intent names (as Android does, after the caller returns).</summary>
        internal void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            MainLooper.Enqueue(() => LaunchActivity(caller, intent, requestCode));
        }

        internal void FinishActivity(Activity activity)
        {
            if (activity.Finishing)
                return;
            activity.Finishing = true;
            MainLooper.Enqueue(() => CloseActivity(activity));
        }

        private void LaunchActivity(Activity caller, Intent intent, int requestCode)
        {
            System.Type type = intent.Component
                ?? throw new InvalidOperationException("No activity found to handle the intent (action '" + intent.Action + "')");
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Title = type.GetCustomAttribute<ActivityAttribute>()?.Label ?? type.Name;
            if (requestCode >= 0)
            {
                activity.ResultTo = caller;
                activity.RequestCode = requestCode;
            }
            Activity below = CurrentActivity;
            if (below != null && below.State == ActivityState.Resumed)
                below.PerformPause();
            activities.Add(activity);
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            if (below != null && below.State == ActivityState.Paused)
                below.PerformStop();
            RequestLayoutPass();
        }

        private void CloseActivity(Activity activity)
        {
            if (!activities.Contains(activity))
                return;
            bool wasTop = activity == CurrentActivity;
            if (activity.State == ActivityState.Resumed)
                activity.PerformPause();
            activities.Remove(activity);
            bool wantsResult = activity.ResultTo != null && activity.RequestCode >= 0 && activities.Contains(activity.ResultTo);
            Activity next = CurrentActivity;
            if (wasTop && next != null)
            {
                if (next.State == ActivityState.Stopped)
                    next.PerformRestart();
                if (wantsResult && activity.ResultTo == next)
                {
                    next.DispatchActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                    wantsResult = false;
                }
                next.PerformResume();
            }
            if (wantsResult)
                activity.ResultTo.DispatchActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started)
                activity.PerformStop();
            activity.PerformDestroy();
            dialogs.RemoveAll(d => d.Context == activity);
            RequestLayoutPass();
        }

        private IEnumerable<Dialog> VisibleDialogs()
        {
            Activity top = CurrentActivity;
            return dialogs.Where(d => !d.Hidden && (!(d.Context is Activity owner) || owner == top));
        }

        /// <summary>What the user can touch: the dialog on top, else the current activity's views.</summary>
        private IEnumerable<View> ScreenRoots()
        {
            Dialog dialog = CurrentDialog;
            if (dialog != null)
                return dialog.WindowViews();
            View content = CurrentActivity?.ContentView;
            return content == null ? Enumerable.Empty<View>() : new[] { content };
        }

        private void DoLayoutPass()
        {
            var roots = new List<View>();
            measuring = true;
            try
            {
                View content = CurrentActivity?.ContentView;
                if (content != null)
                {
                    LayoutPass.Measure(content, ScreenWidth, ScreenHeight);
                    roots.Add(content);
                }
                foreach (Dialog dialog in VisibleDialogs().ToList())
                {
                    foreach (View v in dialog.WindowViews())
                    {
                        LayoutPass.Measure(v, DialogWidth, LayoutPass.Unbounded);
                        roots.Add(v);
                    }
                }
            }
            finally
            {
                measuring = false;
            }
            List<ViewTreeObserver> observers = roots.SelectMany(AllViews)
                .Where(v => v.ViewTreeObserver.HasGlobalLayoutHandlers)
                .Select(v => v.ViewTreeObserver)
                .ToList();
            foreach (ViewTreeObserver observer in observers)
                observer.DispatchOnGlobalLayout();
        }

        private void BeginCommand()
        {
            toasts.Clear();
        }

        private static int? FindButton(AlertDialog alert, string label)
        {
            foreach (StringComparison comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                foreach ((int which, string text) in alert.Buttons)
                {
                    if (string.Equals(text, label, comparison))
                        return which;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits "NAME TEXT" where NAME may hold spaces: the shortest run of leading words that
        /// names an edit box is the name. A name in double quotes is taken as it stands.
        /// </summary>
        private (string Name, string Text) SplitNameAndText(string rest)
        {
            if (rest.StartsWith("\""))
            {
                int close = rest.IndexOf('"', 1);
                if (close > 0)
                    return (rest.Substring(1, close - 1), rest.Substring(close + 1).TrimStart());
            }
            for (int i = rest.IndexOf(' '); ; i = rest.IndexOf(' ', i + 1))
            {
                string name = i < 0 ? rest : rest.Substring(0, i);
                View view = FindView(name);
                if (view is EditText || view is DatePicker || view is TimePicker)
                    return (name, i < 0 ? "" : rest.Substring(i + 1));
                if (i < 0)
                    break;
            }
            throw new DeviceCommandException("No edit box named at the start of '" + rest + "'" + (CurrentDialog != null ? " (a dialog is on top)" : ""));
        }

        /// <summary>Why a view of the activity cannot be reached: a dialog is on top of it.</summary>
        private string BlockedBy(string name)
        {
            Dialog dialog = CurrentDialog;
            if (dialog == null)
                return "";
            View content = CurrentActivity?.ContentView;
            bool underneath = content != null && VisibleViews(content).Any(v => IdName(v.Id) == name
                || string.Equals((v as TextView)?.Text, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals((v as TextView)?.Hint, name, StringComparison.OrdinalIgnoreCase));
            return underneath ? " on the dialog on top (the activity's '" + name + "' lies under the dialog: press a dialog button or go back first)" : " (a dialog is on top)";
        }

        /// <summary>The view and every view inside it.</summary>
        internal static IEnumerable<View> AllViews(View root)
        {
            yield return root;
            foreach (View child in root.ChildViews)
            {
                foreach (View v in AllViews(child))
                    yield return v;
            }
        }

        private static IEnumerable<View> VisibleViews(View root)
        {
            if (root.Visibility != ViewStates.Visible)
                yield break;
            yield return root;
            foreach (View child in root.ChildViews)
            {
                foreach (View v in VisibleViews(child))
                    yield return v;
            }
        }

        private static void PrintView(View v, StringBuilder sb, string indent)
        {
            if (v.Visibility != ViewStates.Visible)
                return;
            string name = IdName(v.Id) ?? (v.Id != View.NoId ? "#" + v.Id : "-");
            switch (v)
            {
                case ListView list:
                    IReadOnlyList<View> rows = list.Rows ?? list.MakeRows();
                    sb.AppendLine(indent + name + " ListView, " + rows.Count + (rows.Count == 1 ? " item" : " items"));
                    for (int i = 0; i < rows.Count; i++)
                    {
                        string rowText = string.Join(" | ", VisibleViews(rows[i]).OfType<TextView>().Select(t => Quote(t.DisplayText)));
                        sb.AppendLine(indent + "  " + i + ": " + rowText);
                    }
                    break;
                case DatePicker date:
                    sb.AppendLine(indent + name + " DatePicker " + new DateTime(date.Year, date.Month + 1, date.DayOfMonth).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    break;
                case TimePicker time:
                    sb.AppendLine(indent + name + " TimePicker " + time.Hour.ToString("00") + ":" + time.Minute.ToString("00"));
                    break;
                case ViewGroup group:
                    foreach (View child in group.ChildViews)
                        PrintView(child, sb, indent);
                    break;
                case CheckBox check:
                    sb.AppendLine(indent + name + " CheckBox " + (check.Checked ? "[x] " : "[ ] ") + Quote(check.DisplayText));
                    break;
                case RadioButton radio:
                    sb.AppendLine(indent + name + " RadioButton " + (radio.Checked ? "(o) " : "( ) ") + Quote(radio.DisplayText));
                    break;
                case EditText edit:
                    sb.AppendLine(indent + name + " EditText " + Quote(edit.DisplayText)
                        + (edit.Text.Length == 0 && !string.IsNullOrEmpty(edit.Hint) ? " (hint " + Quote(edit.Hint) + ")" : ""));
                    break;
                case TextView text:
                    sb.AppendLine(indent + name + " " + text.GetType().Name + " " + Quote(text.DisplayText));
                    break;
                case ImageView image:
                    sb.AppendLine(indent + name + " ImageView" + (image.Bitmap?.Bytes != null ? " (picture, " + image.Bitmap.Bytes.Length + " bytes)" : ""));
                    break;
                case VideoView video:
                    sb.AppendLine(indent + name + " VideoView" + (video.VideoSource != null ? " " + Quote(video.VideoSource) : ""));
                    break;
                case ProgressBar _:
                    sb.AppendLine(indent + name + " ProgressBar");
                    break;
            }
        }

        /// <summary>The text in double quotes; its further lines are indented under the first.</summary>
        private static string Quote(string s) => "\"" + (s ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine + "      ") + "\"";
    }
}
