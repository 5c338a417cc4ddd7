// Stand-in for OxyPlot.Xamarin.Android's PlotView: a View holding the real OxyPlot PlotModel, not Android.
// Its drawing cache is the chart, rendered by OxyPlot.SkiaSharp to a PNG.
using System.IO;
using System.Linq;
using Android.Content;
using Android.Util;
using OxyPlot;
using OxyPlot.SkiaSharp;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : global::Android.Views.View
    {
        public PlotView(Context context) : base(context) { }
        public PlotView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Stand-in: the size in pixels the chart is drawn at.</summary>
        public const int DrawWidth = 800, DrawHeight = 600;

        public PlotModel Model { get; set; }

        public override string Describe() => Model == null ? "no chart" : $"chart \"{Model.Title}\": "
            + string.Join(", ", Model.Series.Select(s => $"{s.Title} ({(s as OxyPlot.Series.DataPointSeries)?.Points.Count} points)"));

        public override global::Android.Graphics.Bitmap GetDrawingCache(bool autoScale)
        {
            var png = new MemoryStream();
            new PngExporter { Width = DrawWidth, Height = DrawHeight, UseTextShaping = false }.Export(Model ?? new PlotModel(), png);
            return new global::Android.Graphics.Bitmap(png.ToArray());
        }
    }
}
