// Stand-in for Mono.Android's Android.Print (PrintManager, PrintDocumentAdapter and their parts), with the
// Android.OS, Java.IO and Android.Runtime types a print adapter writes through: not Android. PrintManager
// drives an adapter as the print framework does and saves what it writes under <storage>/Print.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics.Pdf;
using Android.OS;
using Android.StandIn;

namespace Android.Print
{
    public enum PrintContentType { Unknown = -1, Document = 0, Photo = 1 }

    public sealed class PrintAttributes : Java.Lang.Object
    {
        /// <summary>
        /// Always A4 here, whatever the attributes were made with; Android's GetMediaSize gives the
        /// size set on them, or null.
        /// </summary>
        public MediaSize GetMediaSize() => MediaSize.IsoA4;

        public sealed class MediaSize : Java.Lang.Object
        {
            public static readonly MediaSize IsoA4 = new MediaSize("ISO_A4", "A4", 8267, 11692);
            public MediaSize(string id, string label, int widthMils, int heightMils) { Id = id; WidthMils = widthMils; HeightMils = heightMils; }
            public string Id { get; }
            public int WidthMils { get; }
            public int HeightMils { get; }
        }
    }

    public sealed class PageRange : Java.Lang.Object
    {
        public static readonly PageRange AllPages = new PageRange(0, int.MaxValue);
        public PageRange(int start, int end) { Start = start; End = end; }
        public int Start { get; }
        public int End { get; }
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        public const int PageCountUnknown = -1;
        PrintDocumentInfo() { }
        public string Name { get; private set; }
        public PrintContentType ContentType { get; private set; }
        public int PageCount { get; private set; } = PageCountUnknown;

        public sealed class Builder : Java.Lang.Object
        {
            readonly PrintDocumentInfo info = new PrintDocumentInfo();
            public Builder(string name) { info.Name = name; }
            public Builder SetContentType(PrintContentType type) { info.ContentType = type; return this; }
            public Builder SetPageCount(int pageCount) { info.PageCount = pageCount; return this; }
            /// <summary>
            /// Build hands back the builder's own instance, so later Set calls change an info
            /// already built; Android's build returns a new copy.
            /// </summary>
            public PrintDocumentInfo Build() => info;
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public virtual void OnStart() { }
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);
        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);
        public virtual void OnFinish() { }

        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { }
        }

        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages) { }
            public virtual void OnWriteFailed(string error) { }
        }
    }

    /// <summary>
    /// Stand-in: a print job run to its end. The adapter's output is at Path; the pages it drew are
    /// Document.Finished (each page's Canvas.Drawn lists its texts, lines and bitmaps).
    /// </summary>
    public sealed class PrintJob : Java.Lang.Object
    {
        internal PrintJob(string name) { Name = name; Path = System.IO.Path.Combine(Phone.Storage, "Print", name + ".txt"); }
        public string Name { get; }
        public string Path { get; }
        public PrintDocumentInfo DocumentInfo { get; internal set; }
        public PageRange[] WrittenPages { get; internal set; }
        public PdfDocument Document { get; internal set; }
        public string Error { get; internal set; }
        public bool IsCompleted => WrittenPages != null;
    }

    public sealed class PrintManager : Java.Lang.Object
    {
#pragma warning disable CA2255 // a stand-in registers its system service when Mono.Android loads
        [ModuleInitializer]
        internal static void Register() => SystemServices.Providers[Context.PrintService] = c => new PrintManager();

        /// <summary>Runs the whole job on the UI thread: OnStart, OnLayout, OnWrite of all pages, OnFinish.</summary>
        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var job = new PrintJob(printJobName);
            attributes = attributes ?? new PrintAttributes();
            Action run = () =>
            {
                var signal = new CancellationSignal();
                documentAdapter.OnStart();
                documentAdapter.OnLayout(null, attributes, signal, new Layout(job, documentAdapter, signal), new Bundle());
                documentAdapter.OnFinish();
            };
            // Unlike Android, whose Print returns at once and lets the print framework call the
            // adapter later, this runs the adapter to its end before returning, and it always asks
            // for all pages.
            if (Phone.Application != null) Phone.Run(run); else run();
            Phone.Print(job.IsCompleted ? $"print job {printJobName}: {job.DocumentInfo.PageCount} pages written to {job.Path}"
                : $"print job {printJobName} failed: {job.Error}");
            return job;
        }

        class Layout : PrintDocumentAdapter.LayoutResultCallback
        {
            readonly PrintJob job; readonly PrintDocumentAdapter adapter; readonly CancellationSignal signal;
            public Layout(PrintJob job, PrintDocumentAdapter adapter, CancellationSignal signal) { this.job = job; this.adapter = adapter; this.signal = signal; }

            public override void OnLayoutFinished(PrintDocumentInfo info, bool changed)
            {
                job.DocumentInfo = info;
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(job.Path));
                File.WriteAllBytes(job.Path, new byte[0]);
                PdfDocument.LastWritten = null;
                adapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(job.Path), signal, new Write(job));
            }
        }

        class Write : PrintDocumentAdapter.WriteResultCallback
        {
            readonly PrintJob job;
            public Write(PrintJob job) { this.job = job; }
            public override void OnWriteFinished(PageRange[] pages) { job.WrittenPages = pages; job.Document = PdfDocument.LastWritten; }
            public override void OnWriteFailed(string error) { job.Error = error; }
        }
    }
}

namespace Android.OS
{
    public class CancellationSignal : Java.Lang.Object { }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor(path); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
    }
}

namespace Android.Systems
{
    /// <summary>Stand-in: src imports this namespace but uses none of its types.</summary>
    public static class Os { }
}

namespace Java.IO
{
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal readonly string Path;
        internal FileDescriptor(string path) { Path = path; }
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);
    }

    /// <summary>Stand-in: each write goes straight to the file, as an unbuffered Java stream does.</summary>
    public class FileOutputStream : OutputStream
    {
        readonly string path;
        public FileOutputStream(FileDescriptor fdObj) { path = fdObj.Path; }
        public override void Write(byte[] buffer, int offset, int count)
        {
            using (var f = new System.IO.FileStream(path, System.IO.FileMode.Append))
                f.Write(buffer, offset, count);
        }
    }
}

namespace Android.Runtime
{
    public class OutputStreamInvoker : Stream
    {
        readonly Java.IO.OutputStream stream;
        public OutputStreamInvoker(Java.IO.OutputStream stream) { this.stream = stream; }
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
    }
}
