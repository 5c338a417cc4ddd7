using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;

namespace Zalrorex.Fragments
{
    /// <summary>
    /// Plots every channel's readings against their times, one reading per dev.interval from
    /// dev.startofGraph.
    /// </summary>
    public class FragmentTemp_Graph : Fragment
    {
        /// <summary>
        /// The chart last shown; the report export draws it to graph.png.
        /// </summary>
        public static PlotView plotViewModel;
        private USBDevice dev;

        /// <summary>
        /// Android recreates fragments through this constructor; dev is then null and OnCreateView
        /// shows nothing.
        /// </summary>
        public FragmentTemp_Graph()
        {
        }

        public FragmentTemp_Graph(USBDevice dev)
        {
            this.dev = dev;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // With no device there is no view, and plotViewModel keeps whatever chart it held
            // before.
            if (dev == null)
                return null;
            View fragment = inflater.Inflate(Resource.Layout.fragment_graph, container, false);
            plotViewModel = fragment.FindViewById<PlotView>(Resource.Id.plotView);
            plotViewModel.Model = CreatePlotModel();
            plotViewModel.DrawingCacheEnabled = true;
            mFunction.bitmapGraph = plotViewModel.GetDrawingCache(true);
            return fragment;
        }

        private PlotModel CreatePlotModel()
        {
            PlotModel model = new PlotModel { Title = dev.loggerName + " " + dev.serialNumber, Subtitle = dev.description };
            model.Legends.Add(new Legend { LegendPlacement = LegendPlacement.Outside, LegendPosition = LegendPosition.RightTop });
            model.Axes.Add(new DateTimeAxis { Position = AxisPosition.Bottom, Title = "Time", StringFormat = "dd/MM HH:mm" });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = "°" + dev.unit });

            for (int i = 0; i < dev.myChannelInfo.Count; i++)
            {
                channelInfo channel = dev.myChannelInfo[i];
                // Only a null name falls back, so an empty name stays empty; numbering is
                // one-based, so index 0 gives "Channel 1".
                LineSeries series = new LineSeries { Title = channel.channelName ?? "Channel " + (i + 1) };
                for (int j = 0; j < channel.channelData.Count; j++)
                {
                    // Reading j is placed j intervals after startofGraph; with a 5-minute
                    // interval, j = 3 lands 15 minutes after the start. Every channel starts at
                    // startofGraph.
                    series.Points.Add(new DataPoint(DateTimeAxis.ToDouble(dev.startofGraph.AddSeconds(j * dev.interval.TotalSeconds)), channel.channelData[j]));
                }
                model.Series.Add(series);
            }
            return model;
        }
    }
}
