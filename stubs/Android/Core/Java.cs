// Stand-in for Mono.Android's Java.* types: plain .NET classes, no Java VM behind them.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(string s) => s == null ? null : new String(s);
        public static implicit operator Object(bool b) => new Boxed(b);
        /// <summary>
        /// A value that did not come from a bool throws InvalidCastException.
        /// </summary>
        public static explicit operator bool(Object o) => (bool)((Boxed)o).Value;

        class Boxed : Object
        {
            public readonly object Value;
            public Boxed(object value) { Value = value; }
            public override string ToString() => Value.ToString();
        }
    }

    public interface ICharSequence { }

    public class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public void PrintStackTrace() => System.Console.Error.WriteLine(this);
    }

    public class InterruptedException : Exception { }

    public static class Math
    {
        public static double Floor(double d) => System.Math.Floor(d);
    }

    public class Thread
    {
        /// <summary>Sleeps the calling thread; the phone counts it as work in progress.</summary>
        public static void Sleep(long millis)
        {
            // This never throws InterruptedException, unlike Java, where interrupting the sleeping
            // thread does.
            Android.StandIn.Phone.Busy(() => System.Threading.Thread.Sleep((int)millis));
        }
    }

    public static class JavaSystem
    {
        public static void Exit(int status) { Android.StandIn.Phone.Exit(status); }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public File(File dir, string name) { AbsolutePath = System.IO.Path.Combine(dir.AbsolutePath, name); }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public override string ToString() => AbsolutePath;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.All)]
    public class GeneratedEnumAttribute : Attribute { }
}
