// Stand-in for Mono.Android's Android.OS, Android.Util, Android.Provider and Android.Manifest. Not Android.
using System;
using System.Threading;
using Android.StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IParcelable { }

    public interface IBinder { }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 8.0 (API 26).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
            public static string Sdk => ((int)SdkInt).ToString();
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.Storage);
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26 }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock(flags, tag);

        public class WakeLock : Java.Lang.Object
        {
            readonly string tag;
            readonly WakeLockFlags flags;
            public WakeLock(WakeLockFlags flags, string tag) { this.flags = flags; this.tag = tag; }
            public bool IsHeld { get; private set; }
            public void Acquire() { IsHeld = true; Phone.Print($"wake lock acquired: {tag} ({flags})"); }
            public void Release() { IsHeld = false; Phone.Print($"wake lock released: {tag}"); }
        }
    }

    public class Handler : Java.Lang.Object
    {
        int generation;
        public bool PostDelayed(Action action, long delayMillis) { int g = generation; Phone.PostDelayed(() => { if (g == generation) action(); }, delayMillis); return true; }
        /// <summary>Only null (every pending action) is used: the pending actions then do nothing when their time comes.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => generation++;
    }

    /// <summary>Runs DoInBackground on a worker thread, then OnPostExecute on the UI thread.</summary>
    public abstract class AsyncTask : Java.Lang.Object
    {
        volatile bool cancelled;

        protected virtual void OnPreExecute() { }
        protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] native_parms);
        protected virtual void OnPostExecute(Java.Lang.Object result) { }
        protected virtual void OnProgressUpdate(params Java.Lang.Object[] native_values) { }
        protected virtual void OnCancelled() { }

        /// <summary>
        /// This always returns true and never interrupts the worker. Android returns false once the
        /// task has finished or was already cancelled.
        /// </summary>
        public bool Cancel(bool mayInterruptIfRunning) { cancelled = true; return true; }

        protected void PublishProgress(params Java.Lang.Object[] values) => Phone.Post(() => OnProgressUpdate(values));

        public AsyncTask Execute(params Java.Lang.Object[] parameters)
        {
            // The same task can run more than once here. Android throws IllegalStateException on a
            // second Execute.
            Phone.Run(OnPreExecute);
            var worker = new Thread(() => Phone.Busy(() =>
            {
                if (cancelled) { Phone.Post(OnCancelled); return; }
                Java.Lang.Object result = null;
                try { result = DoInBackground(parameters); }
                catch (Exception e) { Phone.Print("CRASH in AsyncTask: " + e); return; }
                Phone.Post(() => { if (cancelled) OnCancelled(); else OnPostExecute(result); });
            })) { IsBackground = true };
            worker.Start();
            return this;
        }
    }

    public sealed class StrictMode
    {
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string uri;
        Uri(string uri) { this.uri = uri; }
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public override string ToString() => uri;
    }
}

namespace Android.OS.Storage { public class StorageManager : Java.Lang.Object { } }

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) { Console.Error.WriteLine($"D/{tag}: {msg}"); return 0; }
        public static int Info(string tag, string msg) { Console.Error.WriteLine($"I/{tag}: {msg}"); return 0; }
        public static int Warn(string tag, string msg) { Console.Error.WriteLine($"W/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionNfcSettings = "android.settings.NFC_SETTINGS";
        public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";
    }
}

namespace Android
{
    /// <summary>Android's own resources the app names.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string Nfc = "android.permission.NFC";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}
namespace Android.Icu.Util { public class ULocale : Java.Lang.Object { } }
namespace Android.Preferences { public static class PreferenceManager { } }
