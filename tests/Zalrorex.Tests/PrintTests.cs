using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Android.Content;
using Android.Print;

namespace Zalrorex.Tests
{
    public class PrintTests : PhoneTest
    {
        [Fact]
        public void ReportPrintsGraphSummaryAndEveryReadingOnceInOrder()
        {
            const int n = 120; // data pages of 38, 40, 40 and 2 readings: 6 pages with the graph and summary
            var start = new DateTime(2026, 12, 11, 8, 0, 0);
            // Rounding keeps each value exact for text comparison, e.g. i = 119 gives ambient
            // 21.19 and probe -91.9.
            var ambient = Enumerable.Range(0, n).Select(i => Math.Round(20 + i / 100.0, 2)).ToList();
            var probe = Enumerable.Range(0, n).Select(i => Math.Round(-80 - i / 10.0, 1)).ToList();
            // Passing true allows the non-public constructor.
            var saved = (USBDevice)Activator.CreateInstance(typeof(USBDevice), true);
            saved.deviceType = "PEXO-48"; saved.serialNumber = "G21701234"; saved.description = "Freezer 3 - lab B";
            saved.UsageMode = "Multiple use"; saved.intervalMin = 10; saved.startTime = start; saved.stopTime = start.AddMinutes(10 * (n - 1));
            saved.myChannelInfo = new List<channelInfo> {
                new channelInfo { channelName = "Ambient", channelUnit = "Celsius", channelData = ambient },
                new channelInfo { channelName = "Probe", channelUnit = "Celsius", channelData = probe } };
            Directory.CreateDirectory(Path.Combine(Storage, "Zalrorex", "Data"));
            // Written under Storage/Zalrorex/Data, where the open-file list finds it.
            using (var file = File.Create(Path.Combine(Storage, "Zalrorex", "Data", "freezer.hidmpl")))
                new BinaryFormatter().Serialize(file, saved);
            Do("tap btnOpenfile");
            Do("pick listFiles freezer.hidmpl");
            Assert.Contains("== GraphActivity", Screen);
            // Prints the device GraphActivity loaded from the file rather than the test's own
            // object.
            var dev = (USBDevice)typeof(GraphActivity).GetField("dev", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Top);

            var job = ((PrintManager)Top.GetSystemService(Context.PrintService)).Print("report", new MyPrintAdapter(Top, dev), null);

            Assert.True(job.IsCompleted, job.Error);
            Assert.Equal(6, job.DocumentInfo.PageCount);
            var pages = job.Document.Finished;
            Assert.Equal(Enumerable.Range(0, 6), pages.Select(p => p.Info.PageNumber));
            var texts = pages.Select(p => p.Canvas.Drawn.Where(d => d.Kind == "text").ToList()).ToList();
            Assert.Single(pages[0].Canvas.Drawn, d => d.Kind == "bitmap");
            // Page 0 holds the graph and prints no label; the five labels are one-based, Page 2/6
            // to Page 6/6.
            Assert.Equal(Enumerable.Range(2, 5).Select(p => $"Page {p}/6"), texts.SelectMany(t => t).Where(d => d.Text.StartsWith("Page ")).Select(d => d.Text));
            var summary = texts[1].Select(d => d.Text).ToList();
            foreach (var line in new[] { "Logger name: PEXO-48", "Description: Freezer 3 - lab B", "Serial: G21701234", "Configured mode: Multiple use",
                "Unit: Celsius", "Sample Interval: 0h 10m 0s", "Start time: " + start, "Number of Data: 120", "Ambient Temp", "Probe Temp",
                ambient.Max().ToString(), ambient.Min().ToString(), probe.Max().ToString(), probe.Min().ToString() })
                Assert.Contains(line, summary);
            // Data pages start at index 2; cells are told apart by text size 12, minus page
            // labels.
            var rows = texts.Skip(2).SelectMany(t => t).Where(d => d.TextSize == 12 && !d.Text.StartsWith("Page ")).Select(d => d.Text);
            // Four cells per reading, in order: one-based index, start plus 10 minutes per step,
            // ambient, probe.
            Assert.Equal(Enumerable.Range(0, n).SelectMany(i => new[] { (i + 1).ToString(), start.AddMinutes(10 * i).ToString(), ambient[i].ToString(), probe[i].ToString() }), rows);
        }
    }
}
