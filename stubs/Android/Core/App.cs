// Stand-in for Mono.Android's Android.App: activities with a back stack and their lifecycle,
// fragments, dialogs that the phone shows and lets the user press. Not Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum DialogFragmentStyle { Normal = 0, NoTitle = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public static Context Context => Phone.Application;
        public virtual void OnCreate() { }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        /// <summary>
        /// This stub only prints the action, so no receiver gets the intent or its extras, unlike
        /// Android, which delivers it to matching registered receivers.
        /// </summary>
        public void SendBroadcast(Intent intent) => Phone.Print("broadcast: " + intent.Action);
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) { Intent = intent; }
        public Intent Intent { get; }
        /// <summary>
        /// requestCode and flags are ignored in this stub, so every call gives a new PendingIntent;
        /// Android uses them to find, update or replace a matching one.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent(intent);
    }

    public class Activity : ContextWrapper
    {
        internal Activity caller;
        internal int requestCode = -1;
        internal Result result = Result.Canceled;
        internal Intent resultData;
        internal bool resumed;
        internal Menu optionsMenu;
        View content;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public Window Window { get; } = new Window();
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater { get; } = new MenuInflater();
        public FragmentManager FragmentManager { get; }
        public string Title { get; set; }
        public View ContentView => content;

        public Activity()
        {
            FragmentManager = new FragmentManager(this);
            Title = GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().FirstOrDefault()?.Label;
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// This stub ignores the theme; Android applies it to views inflated afterwards.
        /// </summary>
        public void SetTheme(int resid) { }
        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public virtual void SetContentView(View view) => content = view;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewById(int id) => content?.FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Phone.IsUiThread) action(); else Phone.Post(action);
        }

        public override void StartActivity(Intent intent) => Phone.Post(() => ActivityManager.Start(this, intent, -1));
        public void StartActivityForResult(Intent intent, int requestCode) => Phone.Post(() => ActivityManager.Start(this, intent, requestCode));
        public void SetResult(Result resultCode) => result = resultCode;
        public void SetResult(Result resultCode, Intent data) { result = resultCode; resultData = data; }
        public void Finish() => ActivityManager.Finish(this);
        public void FinishAffinity() { foreach (var a in Phone.Stack.ToList()) ActivityManager.Finish(a); }
        public void FinishActivity(int requestCode)
        {
            foreach (var a in Phone.Stack.Where(a => a.caller == this && a.requestCode == requestCode).ToList()) ActivityManager.Finish(a);
        }

        public void InvalidateOptionsMenu() => Phone.Post(() => ActivityManager.BuildMenu(this));

        /// <summary>
        /// Every permission is granted in this stub without asking; on Android the user is prompted
        /// and may deny.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => ActivityManager.Grant(this, permissions, requestCode);

        // Lifecycle entry points for the activity manager.
        internal void DoCreate(Bundle b) => OnCreate(b);
        internal void DoStart() => OnStart();
        internal void DoRestart() => OnRestart();
        internal void DoResume() => OnResume();
        internal void DoPause() => OnPause();
        internal void DoStop() => OnStop();
        internal void DoDestroy() => OnDestroy();
        internal void DoNewIntent(Intent i) => OnNewIntent(i);
        internal void DoActivityResult(int code, Result r, Intent data) => OnActivityResult(code, r, data);
    }

    /// <summary>The stand-in's activity manager: starts, finishes and resumes activities on the UI thread.</summary>
    public static class ActivityManager
    {
        /// <summary>Handlers for implicit intents (an action, no class): the phone's own screens.</summary>
        public static readonly Dictionary<string, Action<Activity, Intent, int>> Implicit = new Dictionary<string, Action<Activity, Intent, int>>();

        public static void Start(Activity from, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                if (Implicit.TryGetValue(intent.Action ?? "", out var handler)) handler(from, intent, requestCode);
                else Phone.Print("phone opens: " + DescribeIntent(intent));
                return;
            }
            var top = Phone.Foreground;
            if ((intent.Flags & ActivityFlags.ClearTop) != 0 && Phone.Stack.FirstOrDefault(a => a.GetType() == intent.Component && !a.IsFinishing) is Activity existing)
            {
                foreach (var above in Phone.Stack.SkipWhile(a => a != existing).Skip(1).ToList()) Finish(above);
                if ((intent.Flags & ActivityFlags.SingleTop) != 0) { existing.DoNewIntent(intent); return; }
                Finish(existing);
            }
            else if ((intent.Flags & ActivityFlags.SingleTop) != 0 && top?.GetType() == intent.Component)
            {
                top.DoNewIntent(intent);
                return;
            }
            top = Phone.Foreground;
            if (top != null && top.resumed) Pause(top);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.caller = requestCode >= 0 ? from : null;
            activity.requestCode = requestCode;
            Phone.Stack.Add(activity);
            Phone.Print("activity started: " + intent.Component.Name);
            activity.DoCreate(null);
            if (activity.IsFinishing) return;
            activity.DoStart();
            activity.DoResume();
            activity.resumed = true;
            BuildMenu(activity);
            top?.DoStop();
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            Phone.Post(() => Destroy(activity));
        }

        static void Destroy(Activity activity)
        {
            if (activity.resumed) Pause(activity);
            foreach (var d in Phone.Dialogs.Where(d => d.Owner == activity).ToList()) d.Dismiss();
            activity.DoStop();
            activity.DoDestroy();
            Phone.Stack.Remove(activity);
            Phone.Print("activity finished: " + activity.GetType().Name);
            var next = Phone.Foreground;
            if (activity.caller != null && !activity.caller.IsFinishing)
                activity.caller.DoActivityResult(activity.requestCode, activity.result, activity.resultData);
            if (next != null && !next.resumed && Phone.Foreground == next)
            {
                next.DoRestart();
                next.DoStart();
                next.DoResume();
                next.resumed = true;
            }
            if (Phone.Stack.Count == 0) Phone.Print("no screen left: the app is closed");
        }

        /// <summary>As Android does for a running activity: pause, OnNewIntent, resume.</summary>
        public static void DeliverNewIntent(Activity activity, Intent intent) => Phone.Post(() =>
        {
            if (activity.IsFinishing) return;
            bool wasResumed = activity.resumed;
            if (wasResumed) Pause(activity);
            activity.DoNewIntent(intent);
            if (wasResumed) { activity.DoResume(); activity.resumed = true; }
        });

        /// <summary>Pauses an activity and the dialog fragments it shows.</summary>
        static void Pause(Activity activity)
        {
            activity.resumed = false;
            activity.DoPause();
            foreach (var d in Phone.Dialogs.Where(d => d.Owner == activity && d.fragment != null).ToList()) d.fragment.OnPause();
        }

        public static void BuildMenu(Activity activity)
        {
            var menu = new Menu();
            if (activity.OnCreateOptionsMenu(menu)) { activity.OnPrepareOptionsMenu(menu); activity.optionsMenu = menu; }
        }

        public static IEnumerable<MenuItem> MenuOf(Activity activity) => activity.optionsMenu?.Items ?? Enumerable.Empty<MenuItem>();

        public static void Grant(Activity activity, string[] permissions, int requestCode)
        {
            foreach (var p in permissions) Phone.Granted.Add(p);
            Phone.Print("permissions granted: " + string.Join(", ", permissions));
            Phone.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()));
        }

        public static string DescribeIntent(Intent intent) =>
            intent.Extras.TryGetValue(Intent.ExtraIntent, out var inner) ? $"chooser \"{intent.Extras[Intent.ExtraTitle]}\": {inner}" : intent.ToString();
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public bool IsVisible => View != null && Activity != null && !Activity.IsFinishing && FragmentHost.IsShown(this);
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public Context Context => Activity;
        public View View { get; internal set; }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity host;
        public FragmentManager(Activity host) { this.host = host; }
        internal Activity Host => host;
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly Activity host;
        readonly List<Action> steps = new List<Action>();
        public FragmentTransaction(Activity host) { this.host = host; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            steps.Add(() => FragmentHost.Attach(host, containerViewId, fragment));
            return this;
        }

        /// <summary>
        /// This stub always returns 0; Android returns the back stack entry's id only after
        /// AddToBackStack, and a negative number otherwise.
        /// </summary>
        public int Commit() { Phone.Post(() => steps.ForEach(s => s())); return 0; }
    }

    public static class FragmentHost
    {
        static readonly Dictionary<(Activity, int), Fragment> shown = new Dictionary<(Activity, int), Fragment>();
        public static bool IsShown(Fragment f) => shown.ContainsValue(f);

        public static void Attach(Activity host, int container, Fragment fragment)
        {
            if (shown.TryGetValue((host, container), out var old)) { old.OnPause(); old.OnStop(); old.OnDestroy(); }
            shown[(host, container)] = fragment;
            fragment.Activity = host;
            fragment.OnCreate(null);
            var group = host.FindViewById<ViewGroup>(container);
            fragment.View = fragment.OnCreateView(host.LayoutInflater, group, null);
            if (group != null) { group.RemoveAllViews(); if (fragment.View != null) group.AddView(fragment.View); }
            fragment.OnActivityCreated(null);
            fragment.OnStart();
            fragment.OnResume();
        }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public string Tag { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }
        /// <summary>
        /// Both arguments are ignored in this stub; Android applies the style and theme, so NoTitle
        /// hides the title there.
        /// </summary>
        public void SetStyle(DialogFragmentStyle style, int theme) { }

        public void Show(FragmentManager manager, string tag)
        {
            Tag = tag;
            Phone.Post(() =>
            {
                Activity = manager.Host;
                OnCreate(null);
                Dialog = OnCreateDialog(null);
                Dialog.fragment = this;
                Dialog.Owner = Activity;
                View = OnCreateView(Activity.LayoutInflater, null, null);
                if (View != null) Dialog.SetContentView(View);
                Dialog.SetCancelable(Cancelable);
                Dialog.Show();
                OnStart();
                OnResume();
            });
        }

        public void Dismiss() => Dialog?.Dismiss();
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal DialogFragment fragment;
        protected readonly Context context;
        public Dialog(Context context) { this.context = context; Owner = context as Activity; }
        public Activity Owner { get; internal set; }
        public string TitleText { get; protected set; }
        public string MessageText { get; protected set; }
        public bool IsCancelable { get; private set; } = true;
        public View Content { get; private set; }
        public bool IsShowing { get; private set; }
        IDialogInterfaceOnDismissListener dismissListener;

        /// <summary>The dialog's buttons: text and what pressing it does.</summary>
        public readonly List<(string Text, Action Press)> Buttons = new List<(string, Action)>();

        public void SetTitle(string title) => TitleText = title;
        public void SetContentView(View view) => Content = view;
        public void SetCancelable(bool flag) => IsCancelable = flag;
        /// <summary>
        /// Ignored in this stub; on Android, true makes a touch outside the dialog cancel it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

        public virtual void Show()
        {
            void show()
            {
                if (IsShowing) return;
                IsShowing = true;
                Phone.Dialogs.Add(this);
                Phone.Print("dialog: " + string.Join(" | ", new[] { TitleText, MessageText }.Where(s => !string.IsNullOrEmpty(s))));
            }
            if (Phone.IsUiThread) show(); else Phone.Post(show);
        }

        public void Dismiss()
        {
            void dismiss()
            {
                if (!IsShowing) return;
                IsShowing = false;
                Phone.Dialogs.Remove(this);
                fragment?.OnPause();
                dismissListener?.OnDismiss(this);
                fragment?.OnDismiss(this);
            }
            if (Phone.IsUiThread) dismiss(); else Phone.Post(dismiss);
        }

        public void Cancel()
        {
            fragment?.OnCancel(this);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        public void SetMessage(string message) => MessageText = message;

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetView(int layoutResId) { dialog.SetContentView(LayoutInflater.From(dialog.context).Inflate(layoutResId, null)); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -1);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -2);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -3);
            Builder Button(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                dialog.Buttons.Add((text, () => { dialog.Dismiss(); handler?.Invoke(dialog, new DialogClickEventArgs(which)); }));
                return this;
            }
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            SetTitle($"pick a date (now {year}-{monthOfYear + 1}-{dayOfMonth})");
            Picked = (y, m, d) => callBack?.Invoke(this, new DateSetEventArgs(y, m, d));
        }
        public DatePicker DatePicker { get; }
        /// <summary>The user picks a date: year, zero-based month, day.</summary>
        public Action<int, int, int> Picked { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; Date = new DateTime(year, monthOfYear + 1, dayOfMonth); }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            SetTitle($"pick a time (now {hourOfDay}:{minute:00})");
            Picked = (h, m) => callBack?.Invoke(this, new TimeSetEventArgs(h, m));
        }
        public Action<int, int> Picked { get; }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}
