// Stand-in for the Android system itself: one UI thread, the activity back stack, the app's
// resources, and what the phone shows (dialogs, toasts, printed lines). Not Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;

namespace Android.StandIn
{
    public static class Phone
    {
        /// <summary>The app's assembly: its Resource class, embedded layouts and assets.</summary>
        public static Assembly App { get; private set; }
        public static Type ResourceType { get; private set; }
        public static string Storage { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "sdcard");
        public static string DataDir { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "appdata");
        public static Application Application { get; private set; }
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<object> Services = new List<object>();
        public static readonly List<string> Output = new List<string>();
        public static bool Exited { get; private set; }
        /// <summary>What RequestPermissions grants; the phone grants everything it is asked.</summary>
        public static readonly HashSet<string> Granted = new HashSet<string>();

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static int busy;
        static long lastWork = Environment.TickCount64;
        static readonly List<Timer> timers = new List<Timer>();

        public static Activity Foreground => Stack.LastOrDefault(a => !a.IsFinishing);

        public static bool IsUiThread => Thread.CurrentThread == uiThread;

        public static void Print(string line)
        {
            lock (Output) Output.Add(line);
            Touch();
        }

        public static List<string> TakeOutput()
        {
            lock (Output) { var l = Output.ToList(); Output.Clear(); return l; }
        }

        public static void Touch() => Interlocked.Exchange(ref lastWork, Environment.TickCount64);

        /// <summary>Counts work in progress on any thread (a sleep, a radio exchange).</summary>
        public static void Busy(Action work)
        {
            Interlocked.Increment(ref busy);
            try { work(); }
            finally { Interlocked.Decrement(ref busy); Touch(); }
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(() => { try { action(); } finally { Interlocked.Decrement(ref busy); } });
            Touch();
        }

        /// <summary>A delay of up to two seconds counts as work in progress; a longer one (a scan's timeout) does not.</summary>
        public static void PostDelayed(Action action, long delayMillis)
        {
            int counts = delayMillis <= 2000 ? 1 : 0;
            Interlocked.Add(ref busy, counts);
            Timer t = null;
            t = new Timer(_ => { lock (timers) timers.Remove(t); Post(action); Interlocked.Add(ref busy, -counts); });
            lock (timers) timers.Add(t);
            t.Change(delayMillis, Timeout.Infinite);
        }

        /// <summary>Runs an action on the UI thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (IsUiThread) { action(); return; }
            var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw new TargetInvocationException(error);
        }

        /// <summary>Waits until the UI queue is empty and no work has run for quietMillis.</summary>
        public static void WaitIdle(int quietMillis = 300, int maxMillis = 60000)
        {
            long start = Environment.TickCount64;
            while (Environment.TickCount64 - start < maxMillis)
            {
                if (queue.Count == 0 && Volatile.Read(ref busy) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMillis)
                    return;
                Thread.Sleep(20);
            }
        }

        /// <summary>Starts the app as Android would: the [Application] class, then the launcher activity.</summary>
        public static void Boot(Assembly app)
        {
            App = app;
            ResourceType = app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
            Directory.CreateDirectory(Storage);
            Directory.CreateDirectory(DataDir);
            if (uiThread == null)
            {
                uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                uiThread.Start();
            }
            Run(() =>
            {
                // A new start of the process: nothing of an earlier run stays on the screen.
                Stack.Clear();
                Dialogs.Clear();
                Services.Clear();
                Exited = false;
                var appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = appType != null ? (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer) : new Application();
                Application.OnCreate();
                var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Application.StartActivity(new Android.Content.Intent(Application, launcher));
            });
        }

        static void Loop()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (ThreadInterruptedException) when (Exited) { }
                catch (Exception e)
                {
                    Print("CRASH: " + e);
                }
            }
        }

        public static void Exit(int status)
        {
            Exited = true;
            Print("app exited (" + status + ")");
            throw new ThreadInterruptedException("JavaSystem.Exit");
        }

        /// <summary>Looks a resource name up in the app's Resource.&lt;kind&gt; class.</summary>
        public static string ResourceName(string kind, int id)
        {
            var t = ResourceType.GetNestedType(kind);
            var f = t?.GetFields().FirstOrDefault(x => x.IsLiteral && (int)x.GetRawConstantValue() == id);
            if (f == null) throw new InvalidOperationException($"no Resource.{kind} with id {id}");
            return f.Name;
        }

        public static int ResourceId(string kind, string name)
        {
            var f = ResourceType.GetNestedType(kind)?.GetField(name);
            if (f == null) throw new InvalidOperationException($"no Resource.{kind}.{name}");
            return (int)f.GetRawConstantValue();
        }

        /// <summary>Opens a file embedded in the app: Resources/&lt;folder&gt;/&lt;file&gt; or Assets/&lt;file&gt;.</summary>
        public static Stream OpenEmbedded(string relative)
        {
            string wanted = App.GetName().Name + "." + relative.Replace('/', '.');
            var name = App.GetManifestResourceNames().FirstOrDefault(n => n == wanted)
                ?? throw new FileNotFoundException("not in the app: " + relative);
            return App.GetManifestResourceStream(name);
        }
    }
}
