using System.Reflection;
using iTextSharp.text.pdf;
using OxyPlot.Axes;
using OxyPlot.Series;
using Zalrorex.Fragments;

namespace Zalrorex.Tests
{
    /// <summary>Opening a saved log file and every page of the graph screen.</summary>
    public class GraphScreenTests : PhoneTest
    {
        /// <summary>
        /// A fixed start makes every reading's time predictable. Time(i) is 08:00 plus 10·i
        /// minutes.
        /// </summary>
        static readonly DateTime Start = new DateTime(2026, 3, 2, 8, 0, 0);
        static readonly double[] Ambient = { 21.5, 19, 26, 22 };

        /// <summary>A PEXO-48 read every 10 minutes: Ambient cycles through 21.5, 19, 26, 22 with alarms at 20..25, Probe falls 1° a reading from -80.</summary>
        static USBDevice Device(int n)
        {
            // The device is built on the USBDevice that destroyDevice returns, and every field the
            // screens show is set here.
            var dev = USBDevice.destroyDevice();
            dev.deviceType = "PEXO-48"; dev.serialNumber = "G21701234"; dev.description = "Freezer 3";
            // The stop time is that of the last reading. For n = 4, three intervals after the
            // start gives 08:30.
            dev.UsageMode = "Multiple use"; dev.intervalMin = 10; dev.startTime = Start; dev.stopTime = Start.AddMinutes(10 * (n - 1));
            dev.myChannelInfo = new List<channelInfo> {
                new channelInfo { channelName = "Ambient", channelUnit = "Celsius", hasAlarm = true, channelHA = 25, channelLA = 20,
                    channelData = Enumerable.Range(0, n).Select(i => Ambient[i % 4]).ToList() },
                new channelInfo { channelName = "Probe", channelUnit = "Celsius", channelData = Enumerable.Range(0, n).Select(i => -80.0 - i).ToList() } };
            return dev;
        }

        /// <summary>Saves the device with mFunction's writer ("WriteObject" or "SaveFilePexo41") and returns the file it wrote.</summary>
        static string Save(string writer, USBDevice dev)
        {
            // mFunction is reached by reflection. Its writers are static and take the device, and
            // filePath holds the file that was last written.
            var f = typeof(USBDevice).Assembly.GetType("Zalrorex.mFunction");
            f.GetMethod(writer).Invoke(null, new object[] { dev });
            return (string)f.GetProperty("filePath").GetValue(null);
        }

        string OpenGraph(int n)
        {
            string file = Save("WriteObject", Device(n));
            Open(file);
            return file;
        }

        /// <summary>Taps Open file on the home screen and picks the file by its name.</summary>
        void Open(string file)
        {
            Do("tap btnOpenfile");
            Do("pick listFiles " + Path.GetFileName(file));
        }

        /// <summary>
        /// The screen lists each list row as a line starting with "- ", and that prefix is cut off.
        /// </summary>
        IEnumerable<string> Rows() => Screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("- ")).Select(l => l[2..]);

        static string Time(int i) => Start.AddMinutes(10 * i).ToString();

        [Theory]
        [InlineData("btnOpenfile")]
        [InlineData("btnNfc", "btnOpen")]
        public void OpenOnEitherHomeScreenPicksAFileIntoTheGraphScreen(params string[] taps)
        {
            string file = Save("WriteObject", Device(4));
            foreach (var tap in taps) Do("tap " + tap);
            // Cancelling the first open dialog checks that it closes before the last button is
            // tapped again to reopen it.
            Do("tap btnCancel");
            Assert.DoesNotContain("[dialog]", Screen);
            Do("tap " + taps.Last());
            Assert.Contains("[dialog] Open file", Screen);
            Assert.Contains("txtFolder TextView \"" + Path.Combine(Storage, "Zalrorex/Data") + "\"", Screen);
            // The ".." row to the parent folder comes first. The data folder holds only the file
            // saved above.
            Assert.Equal(new[] { "..", Path.GetFileName(file) }, Rows());
            Do("pick listFiles " + Path.GetFileName(file));
            Assert.Contains("activity started: GraphActivity", Screen);
            Assert.DoesNotContain("[dialog]", Screen);
            Assert.IsType<GraphActivity>(Top);
        }

        [Fact]
        public void GraphPagePlotsEveryChannelAgainstTime()
        {
            OpenGraph(4);
            Assert.Contains("== GraphActivity \"Graph\"", Screen);
            // The chart title is the logger name the app shows for this device, followed by the
            // serial number.
            Assert.Contains("plotView PlotView chart \"3C\\Temp LN2 G21701234\": Ambient (4 points), Probe (4 points)", Screen);
            var model = FragmentTemp_Graph.plotViewModel.Model;
            var probe = (LineSeries)model.Series[1];
            // X values are DateTimeAxis doubles of each reading's time, 10 minutes apart.
            Assert.Equal(Enumerable.Range(0, 4).Select(i => DateTimeAxis.ToDouble(Start.AddMinutes(10 * i))), probe.Points.Select(p => p.X));
            Assert.Equal(new[] { -80.0, -81, -82, -83 }, probe.Points.Select(p => p.Y));
        }

        [Fact]
        public void SummaryShowsDeviceSettingsAndEachChannelsFigures()
        {
            OpenGraph(4);
            Do("tap nav_summary");
            Assert.Contains("== GraphActivity \"Summary\"", Screen);
            Assert.Equal(new[] { "3C\\Temp LN2", "Freezer 3", "G21701234", "Multiple use", "Celsius", "0h:10m:0s", "4", Start.ToString(), Time(3) },
                new[] { "txtLoggerName", "txtDescription", "txtSerialNumber", "txtUsageMode", "txtTemperatureUnit", "txtMeasureInterval", "txtNumberOfData", "txtStartTime", "txtStopTime" }.Select(Text));
            // Ambient 21.5, 19, 26, 22: one reading over 25 and one under 20; the median is the mean of the sorted middle two, 21.5 and 22.
            Assert.Equal(new[] { "00:20:00", "00:10:00", "00:10:00" }, new[] { "txtCh1TotalSensorBreakTime", "txtCh1TotalHigh", "txtCh1TotalLow" }.Select(Text));
            // Ambient: the mean of 21.5, 19, 26, 22 is 88.5 / 4 = 22.125, shown as 22.12. The
            // median is (21.5 + 22) / 2 = 21.75.
            Assert.Equal(new[] { 26, 19, 22.12, 21.75, 22.47 }.Select(v => v.ToString()),
                new[] { "txtCh1HighestValue", "txtCh1LowestValue", "txtCh1AvgValue", "txtCh1MedValue", "txtCh1MKTValue" }.Select(Text));
            // The Probe's figures are shown with two decimals and the unit, e.g. -80 becomes
            // "-80.00°C". Its mean and median are both -81.5.
            Assert.Equal(new[] { -80, -83, -81.5, -81.5, -81.34 }.Select(v => v.ToString(".00") + "°C"),
                new[] { "txtCh2HighestValue", "txtCh2LowestValue", "txtCh2AvgValue", "txtCh2MedValue", "txtCh2MKTValue" }.Select(Text));
            // The Probe has no alarm limits, so its break time stays at zero.
            Assert.Equal("0d.0h:0m:0s", Text("txtCh2SensorBreakTime"));
            // dev is a private field of the activity, so it is read by reflection.
            var dev = (USBDevice)typeof(GraphActivity).GetField("dev", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Top);
            // These are sample standard deviations, dividing by n − 1. For Ambient, sqrt(25.1875 /
            // 3) ≈ 2.90. For the Probe, sqrt(5 / 3) ≈ 1.29.
            Assert.Equal(new[] { 2.9, 1.29 }.Select(v => v.ToString()), dev.myChannelInfo.Select(c => c.standartDeviation));
        }

        [Fact]
        public void ViewDataListsReadingsWithTimesInPagesOfAHundred()
        {
            // With 150 readings, page 1 holds readings 1–100 and page 2 holds 101–150, so there is
            // no button for a third page.
            OpenGraph(150);
            Do("tap nav_viewData");
            Assert.Contains("== GraphActivity \"View Data\"", Screen);
            Assert.Contains("#1 Button \"2\"", Screen);
            Assert.DoesNotContain("Button \"3\"", Screen);
            // The header row plus 100 reading rows make 101.
            Assert.Equal(101, Rows().Count());
            Assert.Equal(new[] { "Pos | Time | Ambient Temp (°C) | Probe Temp (°C)", $"1 | {Time(0)} | 21.5 | -80" }, Rows().Take(2));
            Do("tap 2");
            // The row for reading i shows position i + 1, its time, Ambient[i % 4] and -80 − i.
            Assert.Equal(Enumerable.Range(100, 50).Select(i => $"{i + 1} | {Time(i)} | {Ambient[i % 4]} | {-80 - i}"), Rows());
        }

        [Fact]
        public void SendDataOpensTheMailChooserWithTheDataFile()
        {
            string file = OpenGraph(4);
            Do("tap nav_sendData");
            // With no recipient configured, the address list holds nothing before its ';'.
            Assert.Contains("phone opens: chooser \"Send data via:\": android.intent.action.SEND type=message/rfc822 [EMAIL=;, SUBJECT=Zalrorex data Logger, "
                + "TEXT=This is auto message created by Zalrorex Android App, STREAM=file://" + file + "]", Screen);
            Assert.IsType<GraphActivity>(Top);
        }

        [Fact]
        public void ReportWritesGraphPngAndSummaryPdfThenMailsThePdf()
        {
            OpenGraph(4);
            Do("tap nav_report");
            string report = Path.Combine(Storage, "Zalrorex", "Report");
            Assert.Contains("file written: " + Path.Combine(report, "graph.png"), Screen);
            // 0x89 'P' 'N' 'G' are the first bytes of every PNG file.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(report, "graph.png")).Take(4));
            string pdf = Path.Combine(report, "myReportSum.pdf");
            Assert.Contains("phone opens: chooser \"Send file via:\": android.intent.action.SEND type=message/rfc822 [EMAIL=;, SUBJECT=Zalrorex Report Data, "
                + "TEXT=This is Report Summary created by Zalrorex Android App, STREAM=file://" + pdf + "]", Screen);
            var reader = new PdfReader(pdf);
            // The three pages hold the title with the graph, the summary and the readings.
            Assert.Equal(3, reader.NumberOfPages);
            Assert.Contains("Maxthermal 2 Data Logger", Strings(reader, 1));
            // "Do" is the PDF operator that paints an XObject, here the graph image.
            Assert.Contains(" Do", System.Text.Encoding.ASCII.GetString(reader.GetPageContent(1))); // the graph image drawn
            Assert.Contains(string.Join("|", "Median temperature", 21.75, -81.5), string.Join("|", Strings(reader, 2)));
            // Readings appear in order: position, time, then one value per channel.
            Assert.Contains(string.Join("|", "1", Time(0), 21.5, -80, "2", Time(1), 19, -81), string.Join("|", Strings(reader, 3)));
        }

        static List<string> Strings(PdfReader reader, int page)
        {
            // The tokeniser walks the raw page content, and TK_STRING tokens are the string
            // operands of the text operators.
            var tokens = new PrTokeniser(reader.GetPageContent(page));
            var texts = new List<string>();
            while (tokens.NextToken()) if (tokens.TokenType == PrTokeniser.TK_STRING) texts.Add(tokens.StringValue);
            return texts;
        }

        [Fact]
        public void ConfigurationLoadsDefaultsSavesAndTheNextMailUsesTheRecipient()
        {
            OpenGraph(4);
            Do("tap nav_receiverEmail");
            Assert.Contains("== GraphActivity \"Configuration\"", Screen);
            string[] fields = { "txtServerIp", "txtServerPort", "txtServerUsername", "txtServerPassword", "txtReceiverMail", "txtRemotePath" };
            // These are the values shown before anything has been saved.
            Assert.Equal(new[] { "203.0.113.10", "21", "anounymous", "anounymous", "sample@email.com", "public_html/Zalrorex" }, fields.Select(Text));
            Do("type txtServerIp 192.0.2.7");
            Do("type txtReceiverMail qa@lab.example");
            Do("tap btnSave");
            // Leaving the page and coming back shows what was stored, not what was typed.
            Do("tap nav_graph");
            Do("tap nav_receiverEmail");
            Assert.Equal(new[] { "192.0.2.7", "21", "anounymous", "anounymous", "qa@lab.example", "public_html/Zalrorex" }, fields.Select(Text));
            Do("tap nav_sendData");
            Assert.Contains("[EMAIL=qa@lab.example;, SUBJECT=Zalrorex data Logger", Screen);
        }

        [Fact]
        public void ConfigurationRefusesEachBadFieldWithItsToast()
        {
            OpenGraph(4);
            // Each row puts one bad value into one field on a freshly opened page.
            foreach (var (field, bad, toast) in new[] {
                ("txtServerIp", "1.2.3", "Invalid Ip Address"), ("txtServerPort", "", "Invalid port"),
                ("txtServerUsername", "", "Username incorrect"), ("txtServerPassword", "", "Password incorrect"),
                ("txtReceiverMail", "qa.lab.example", "Email incorrect"), ("txtRemotePath", "", "Optinal remote path incorrect") })
            {
                Do("tap nav_receiverEmail");
                Do($"type {field} {bad}");
                Do("tap btnSave");
                Assert.Contains("toast: " + toast, Screen);
                // Nothing reaches the shared_prefs file when a save is refused.
                Assert.DoesNotContain("shared_prefs", Screen);
            }
        }

        [Fact]
        public void BackLeavesTheGraphScreen()
        {
            OpenGraph(4);
            Do("tap nav_back");
            Assert.Contains("activity finished: GraphActivity", Screen);
            Assert.Contains("== MainActivity1", Screen);
        }

        [Fact]
        public void OtherExtensionIsRefusedWithAToast()
        {
            Directory.CreateDirectory(Path.Combine(Storage, "Zalrorex", "Data"));
            // A file whose extension is neither .hidmpl nor .Mp_Elgr.
            File.WriteAllText(Path.Combine(Storage, "Zalrorex", "Data", "readings.csv"), "1,21.5");
            Open("readings.csv");
            Assert.Contains("toast: Unrecognize file's format", Screen);
            Assert.Contains("== MainActivity1", Screen);
            Assert.DoesNotContain("[dialog]", Screen);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FileWithoutReadingsShowsEmptyData(bool noChannels)
        {
            var dev = Device(0);
            // A null channel list and channels with no readings must both end in the same "Empty
            // data" dialog.
            if (noChannels) dev.myChannelInfo = null;
            Open(Save("WriteObject", dev));
            Assert.DoesNotContain("CRASH", Screen);
            Assert.Contains("[dialog] Error | Empty data  buttons: OK", Screen);
            Do("tap OK");
            Assert.Contains("activity finished: GraphActivity", Screen);
            Assert.Contains("== MainActivity1", Screen);
        }

        /// <summary>An older file keeps its run time in runtimeDay..runtimeSecond and has neither a graph start nor a stop time.</summary>
        [Fact]
        public void OlderFileWithoutStopTimeGraphsFromStartPlusRunTime()
        {
            var dev = Device(4);
            // With no stop time, the stop is the start plus the run time. 30 minutes at 10-minute
            // intervals puts it at Time(3).
            dev.stopTime = default;
            dev.runtimeMinute = 30;
            Open(Save("WriteObject", dev));
            Assert.Contains("== GraphActivity \"Graph\"", Screen);
            // The first point is plotted at the start itself.
            Assert.Equal(DateTimeAxis.ToDouble(Start), ((LineSeries)FragmentTemp_Graph.plotViewModel.Model.Series[0]).Points[0].X);
            Do("tap nav_summary");
            Assert.Equal(new[] { Start.ToString(), Time(3) }, new[] { "txtStartTime", "txtStopTime" }.Select(Text));
        }

        /// <summary>A .hidmpl file that does not hold a saved device (cut short, or another record) stops the screen before any of it is read back.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HidmplFileHoldingNoDeviceIsRefused(bool otherRecord)
        {
            string file = Save("WriteObject", Device(4));
            var bytes = File.ReadAllBytes(file);
            // File.Create empties the file. It is then refilled with either its first half or a
            // serialized List<Version>.
            using (var s = File.Create(file))
                if (otherRecord) new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, new List<Version> { new Version(1, 2) });
                else s.Write(bytes, 0, bytes.Length / 2);
            Open(file);
            // The deserialization error ends the screen as a crash before anything is shown.
            Assert.Contains("CRASH: System.Runtime.Serialization.SerializationException", Screen);
        }

        [Fact]
        public void MpElgrFileWithReadingsOpensTheGraphScreen()
        {
            // SaveFilePexo41 writes the .Mp_Elgr format.
            string file = Save("SaveFilePexo41", Device(6));
            Open(file);
            Assert.Contains("== GraphActivity \"Graph\"", Screen);
            Assert.Contains("plotView PlotView chart \"2C\\Temp LCD G21701234\": Channel 1 (6 points)", Screen);
            Do("tap nav_summary");
            // The sorted readings are 19, 19, 21.5, 21.5, 22, 26, so the median is the mean of
            // 21.5 and 21.5.
            Assert.Equal(new[] { "Data Information", "6", "21.5" }, new[] { "txt_summaryDeviceType", "txtNumberOfData", "txtCh1MedValue" }.Select(Text));
        }

        /// <summary>Readings are saved in hundredths: 19.1 is 1910.0000000000002 hundredths in floating point. An older file that
        /// holds such a fractional token loses that reading alone. The saved median is that of the sorted readings.</summary>
        [Theory]
        [InlineData(false, "21.5|19.1|26|22|21.5|19")]
        [InlineData(true, "21.5|26|22|21.5|19")]
        public void MpElgrFileKeepsEveryReadingAndTheMedianOfTheSortedReadings(bool olderFile, string readings)
        {
            var dev = Device(6);
            dev.myChannelInfo[0].channelData[1] = 19.1;
            string file = Save("SaveFilePexo41", dev);
            // An .Mp_Elgr file is Base64 of ASCII text.
            string text = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(File.ReadAllText(file)));
            // Readings are stored as whole hundredths: 21.5 is 2150 and 19.1 is 1910.
            Assert.Contains("LoggerData=2150 1910 2600 ", text);
            // The sorted readings are 19, 19.1, 21.5, 21.5, 22, 26. The middle two are both 21.5,
            // so the median is 2150.
            Assert.Contains("LoggerMedian=2150\r\n", text);
            // The older-file case writes back the reading as its raw floating-point product.
            if (olderFile) File.WriteAllText(file, Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(text.Replace(" 1910 ", " 1910.0000000000002 "))));
            Open(file);
            Do("tap nav_viewData");
            // The third column is the Ambient reading.
            Assert.Equal(readings, string.Join("|", Rows().Skip(1).Select(r => r.Split(" | ")[2])));
        }

        [Fact]
        public void SecondMpElgrFileOpenedShowsItsOwnNameTimesAndUnit()
        {
            string first = Save("SaveFilePexo41", Device(6));
            string text = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(File.ReadAllText(first)));
            // The second file differs only in its unit, device name and first hour. This shows
            // that nothing from the first file carries over.
            text = text.Replace("Unit=Celsius", "Unit=Fahrenheit").Replace("Device name=pexo11n", "Device name=PEXO33N").Replace("2026/03/02 08:", "2026/02/03 18:");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(first), "second.Mp_Elgr"), Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(text)));
            Open(first);
            Do("tap nav_back");
            Open("second.Mp_Elgr");
            Assert.Contains("plotView PlotView chart \"Maxilog G21701234\"", Screen);
            Do("tap nav_viewData");
            // The new time and the °F header come from the second file alone.
            Assert.Equal(new[] { "Pos | Time | Ambient Temp (°F)", $"1 | {new DateTime(2026, 2, 3, 18, 0, 0)} | 21.5" }, Rows().Take(2));
        }
    }
}
