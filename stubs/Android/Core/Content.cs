// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res. Not Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, Append = 32768 }

    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string PowerService = "power";
        public const string PrintService = "print";

        public virtual Context BaseContext => this;
        public string PackageName => "com.zalrorex.app";
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public Res.Resources Resources { get; } = new Res.Resources();

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void StartActivity(Intent intent) => Phone.Post(() => ActivityManager.Start(this as Activity, intent, -1));

        public virtual ComponentName StartService(Intent service)
        {
            Phone.Run(() =>
            {
                // Each call builds a new service object and calls OnCreate again, while Android
                // calls only OnStartCommand when the service already runs.
                var s = (Service)Activator.CreateInstance(service.Component);
                Phone.Services.Add(s);
                Phone.Print("service started: " + service.Component.Name);
                s.OnCreate();
                s.OnStartCommand(service, 0, Phone.Services.Count);
            });
            return new ComponentName(service.Component.FullName);
        }

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name, this);

        /// <summary>
        /// The mode is ignored, and each call gives a new object. Android hands every caller the
        /// same instance for a name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);
    }

    /// <summary>Where hardware stand-ins register the system services they provide.</summary>
    public static class SystemServices
    {
        public static readonly Dictionary<string, Func<Context, Java.Lang.Object>> Providers = new Dictionary<string, Func<Context, Java.Lang.Object>>
        {
            [Context.PowerService] = c => new PowerManager(),
        };
        public static Java.Lang.Object Get(string name, Context c) => Providers.TryGetValue(name, out var f) ? f(c) : null;
    }

    public class ContextWrapper : Context { }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string name) { ClassName = name; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }
        public string Action { get; set; }
        public Type Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public string Type { get; set; }

        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras[name] = value; return this; }
        public Java.Lang.Object GetParcelableExtra(string name) => Extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var i = new Intent(ActionChooser);
            i.Extras[ExtraIntent] = target;
            i.Extras[ExtraTitle] = title;
            return i;
        }

        public override string ToString()
        {
            var extras = string.Join(", ", Extras.Select(kv => kv.Key.Replace("android.intent.extra.", "") + "=" + (kv.Value is string[] a ? string.Join(";", a) : kv.Value)));
            return $"{Action ?? Component?.Name} type={Type} [{extras}]";
        }
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTask = 0x8000, NoHistory = 0x40000000 }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Actions.Add(action); }
        public List<string> Actions { get; } = new List<string>();
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>Preferences kept as an XML file per name under the phone's app data folder.</summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        readonly Dictionary<string, string> values;

        public SharedPreferences(string name)
        {
            file = Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml");
            values = File.Exists(file)
                ? XDocument.Load(file).Root.Elements().ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue) => values.TryGetValue(key, out var v) ? v : defValue;
        /// <summary>
        /// Edits show in GetString before Commit, unlike Android, where they are held apart until
        /// commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value; return this; }
        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XDocument(new XElement("map", values.Select(kv => new XElement("string", new XAttribute("name", kv.Key), kv.Value)))).Save(file);
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; } = "1.0";
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureNfc = "android.hardware.nfc";
        /// <summary>Features the phone's hardware stand-ins declare.</summary>
        public static readonly HashSet<string> Features = new HashSet<string> { FeatureBluetoothLe, FeatureNfc };

        public bool HasSystemFeature(string name) => Features.Contains(name);
        public Permission CheckPermission(string permName, string packageName) => Phone.Granted.Contains(permName) ? Permission.Granted : Permission.Denied;
        /// <summary>
        /// The package name is ignored and the version is always "1.0". Android throws
        /// NameNotFoundException for an unknown package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo();
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => Phone.OpenEmbedded("Assets/" + fileName);
    }

    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// A missing name throws InvalidOperationException here rather than Android's
        /// Resources.NotFoundException.
        /// </summary>
        public string GetString(int id) => ValuesXml("strings.xml").Elements("string").First(e => (string)e.Attribute("name") == Phone.ResourceName("String", id)).Value;

        public string[] GetStringArray(int id) => ValuesXml("arrays.xml").Elements("string-array")
            .First(e => (string)e.Attribute("name") == Phone.ResourceName("Array", id)).Elements("item").Select(e => e.Value).ToArray();

        static XElement ValuesXml(string file)
        {
            using (var s = Phone.OpenEmbedded("Resources/values/" + file)) return XDocument.Load(s).Root;
        }
    }
}
