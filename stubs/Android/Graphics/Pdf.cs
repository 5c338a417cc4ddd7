// Stand-in for Mono.Android's Android.Graphics.Pdf.PdfDocument and Android.Print.Pdf.PrintedPdfDocument:
// not Android, no renderer. Each page's canvas records what is drawn; WriteTo writes that as plain text.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Print;

namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
        internal static PdfDocument LastWritten;
        Page current;

        /// <summary>Stand-in: the pages finished so far, in the order they were finished.</summary>
        public List<Page> Finished { get; } = new List<Page>();

        public Page StartPage(PageInfo pageInfo)
        {
            if (current != null)
                throw new InvalidOperationException("current page not finished!");
            return current = new Page(pageInfo);
        }

        public void FinishPage(Page page)
        {
            if (page != current)
                throw new InvalidOperationException("invalid page");
            Finished.Add(page);
            current = null;
        }

        public void WriteTo(Stream @out)
        {
            LastWritten = this;
            using (var w = new StreamWriter(@out, leaveOpen: true))
            {
                w.WriteLine($"PdfDocument: {Finished.Count} pages");
                foreach (var page in Finished)
                {
                    w.WriteLine($"page {page.Info.PageNumber + 1} ({page.Info.PageWidth} x {page.Info.PageHeight})");
                    foreach (var item in page.Canvas.Drawn)
                        w.WriteLine("  " + item);
                }
            }
        }

        /// <summary>
        /// This only drops the unfinished page, so the document stays usable. On Android, calls
        /// after Close throw.
        /// </summary>
        public void Close() { current = null; }

        public sealed class Page : Java.Lang.Object
        {
            internal Page(PageInfo info) { Info = info; Canvas = new Canvas(info.PageWidth, info.PageHeight); }
            public Canvas Canvas { get; }
            public PageInfo Info { get; }
        }

        public sealed class PageInfo : Java.Lang.Object
        {
            PageInfo() { }
            public int PageWidth { get; private set; }
            public int PageHeight { get; private set; }
            public int PageNumber { get; private set; }

            public sealed class Builder : Java.Lang.Object
            {
                readonly PageInfo info;
                public Builder(int pageWidth, int pageHeight, int pageNumber)
                {
                    info = new PageInfo { PageWidth = pageWidth, PageHeight = pageHeight, PageNumber = pageNumber };
                }
                public PageInfo Create() => info;
            }
        }
    }
}

namespace Android.Print.Pdf
{
    using Android.Graphics.Pdf;

    public class PrintedPdfDocument : PdfDocument
    {
        public PrintedPdfDocument(Context context, PrintAttributes attributes)
        {
            // 72 points to the inch, as Android sizes the pages.
            PageWidth = (int)(attributes.GetMediaSize().WidthMils / 1000f * 72);
            PageHeight = (int)(attributes.GetMediaSize().HeightMils / 1000f * 72);
        }

        public int PageWidth { get; }
        public int PageHeight { get; }

        public Page StartPage(int pageNumber) => StartPage(new PageInfo.Builder(PageWidth, PageHeight, pageNumber).Create());
    }
}
