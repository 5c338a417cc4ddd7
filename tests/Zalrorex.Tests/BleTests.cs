using System.Text;
using Android.StandIn;
using OxyPlot.Axes;
using OxyPlot.Series;
using Zalrorex.BLE.Control;
using Zalrorex.Fragments;

namespace Zalrorex.Tests
{
    /// <summary>Issue 5's Bluetooth LE jobs: the phone with the BLE logger stand-in of stubs/Phone/loggers in range,
    /// or a variant of pexo48.ble.txt written into the test's storage folder.</summary>
    public class BleTests : PhoneTest
    {
        const string P48 = "pexo48.ble.txt";

        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the static radio and USB state
        /// before every test.
        /// </summary>
        public BleTests()
        {
            BleRadio.RemoveAll();
            USBDevice.destroyDevice();
        }

        /// <summary>pexo48.ble.txt under another name and address (last three bytes), with more lines after it (later lines win).</summary>
        string Variant(string name, string mac, params string[] lines)
        {
            // A fresh name for each call, so two variants in one test never overwrite each other;
            // the .ble.txt ending is kept.
            string file = Path.Combine(Storage, Guid.NewGuid().ToString("N") + ".ble.txt");
            File.WriteAllLines(file, File.ReadAllLines(Path.Combine(Loggers, P48))
                .Select(l => l.Replace("PEXO-48 3CtempRH", name).Replace("12:34:56", mac)).Concat(lines));
            return file;
        }

        /// <summary>Puts the logger in range, opens the scan screen and connects to the first row.</summary>
        BleLogger Connect(string file = P48)
        {
            Do("ble " + Path.Combine(Loggers, file));
            Do("tap btnBLE");
            // The 1 picks the first row, since pick counts from 1 when no row's text equals or
            // contains the typed text.
            Do("pick mainListView 1");
            Assert.Contains("== BluetoothActivity", Screen);
            // Single throws unless exactly one logger is in range, which the constructor's
            // RemoveAll makes possible.
            return BleRadio.Loggers.Single();
        }

        void Shows(params string[] lines)
        {
            foreach (var line in lines) Assert.Contains(line, Screen);
        }

        /// <summary>The received frames' first two bytes, then "CMDX@offset=hex" inside them.</summary>
        static void Frames(BleLogger logger, string heads, params string[] bytes)
        {
            // Heads are listed in the order sent, and ToHexString gives upper case, so expected
            // hex must be upper case too.
            Assert.Equal(heads, string.Join(" ", logger.Received.Select(f => Convert.ToHexString(f, 0, 2))));
            foreach (var e in bytes)
            {
                // Single: a head sent twice, or never, fails here rather than picking one of them.
                var frame = logger.Received.Single(f => Convert.ToHexString(f, 0, 2) == e[..4]);
                // "01C8@41=..." gives head 01C8, offset 41, and a byte count of half the hex after
                // '='.
                int at = int.Parse(e[5..e.IndexOf('=')]);
                Assert.Equal(e[(e.IndexOf('=') + 1)..], Convert.ToHexString(frame, at, (e.Length - e.IndexOf('=') - 1) / 2));
            }
        }

        [Fact]
        public void ScanListsLoggersStartsAndStopsAndTheRowConnectsToTheBleMenu()
        {
            Do("ble " + Path.Combine(Loggers, P48));
            Do("tap btnBLE");
            Shows("== DeviceScanActivity \"Scan & Connect\"", "progressBarScan ProgressBar", "- PEXO-48 3CtempRH | Mac: C4:4F:33:12:34:56 | Rssi: -60dBm", "menu: menu_startscan \"Stop\"");
            Do("menu menu_startscan");
            Shows("menu: menu_scanning \"Scan\"");
            // The screen leaves out hidden views, so a stopped scan drops the progress bar line.
            Assert.DoesNotContain("progressBarScan", Screen);
            Do("ble " + Path.Combine(Loggers, "empty.ble.txt"));
            // A logger that comes into range while the scan is stopped stays unlisted until the
            // scan restarts.
            Assert.DoesNotContain("Mac: C4:4F:33:00:00:02", Screen);
            Do("menu menu_scanning");
            Shows("menu: menu_startscan \"Stop\"", "- PEXO-48 3CtempRH | Mac: C4:4F:33:12:34:56 | Rssi: -60dBm", "- PEXO-48 3CtempRH | Mac: C4:4F:33:00:00:02 | Rssi: -72dBm");
            Do("pick mainListView 1");
            Shows("activity started: BluetoothActivity", "btnSetting Button \"Setting\"", "btnGeneral Button \"General information\"",
                "btnReadLogger Button \"Read logger\"", "btnBack Button \"Back\"");
            Assert.True(BluetoothClient.Instance.ConnectionHandler.IsConnected);
            Assert.Equal("C4:4F:33:12:34:56", BluetoothClient.Instance.SelectedDevice.Address);
        }

        [Fact]
        public void ScanListsOnlyNamesWith3CtempRH()
        {
            Do("ble " + Variant("PEXO-48 3Ctemp", "65:43:21"));
            Do("ble " + Path.Combine(Loggers, P48));
            Do("tap btnBLE");
            // Only one list row: the variant's name lacks "RH", so it doesn't contain "3CtempRH"
            // and is left out.
            Assert.Single(Screen.Split('\n'), l => l.Trim().StartsWith("- "));
            Shows("- PEXO-48 3CtempRH | Mac: C4:4F:33:12:34:56");
        }

        [Fact]
        public void LoggerWithAServiceTheScreenRefusesFailsToDiscover()
        {
            Do("ble " + Path.Combine(Loggers, "foreign.ble.txt"));
            Do("tap btnBLE");
            Do("pick mainListView 1");
            Shows("[dialog] Error | Failed to discover. Return and try again  buttons: OK");
            Do("tap OK");
            Assert.IsType<DeviceScanActivity>(Top);
            Assert.DoesNotContain("[dialog]", Screen);
            Assert.False(BluetoothClient.Instance.ConnectionHandler.IsConnected);
        }

        [Fact]
        public void GeneralInformationShowsWhatTheLoggerAnswers()
        {
            Connect();
            Do("tap btnGeneral");
            Assert.DoesNotContain("[dialog]", Screen);
            Shows("== GeneralInfomationBLE \"General Information\"", "txtLogertype EditText \"PEXO-48\"", "txtDescription EditText \"Vaccine fridge 3\"",
                "txtSerial EditText \"P24501234\"", "txtFirmware EditText \"2.3\"", "txt_unit EditText \"Celsius\"", "txt_status EditText \"pexo_run\"",
                "txtAutoStart EditText \"No\"", $"txtSettingtime EditText \"{new DateTime(2024, 5, 6, 7, 55, 0)}\"", "txtConfigmode EditText \"Multiple use\"",
                "txtDuration EditText \"20day  0hours\"", "txtInterval EditText \"0h 5m 0s\"", "txtDelay EditText \"0 minute\"",
                "txtRunmode EditText \"Record to end\"", "txtQuarantine EditText \"0\"", "txtStopkey EditText \"Yes\"", "tvAmbient TextView \"Ambient alarm\"",
                "txtNTCAlarmHigh EditText \"8°C\"", "txtNTCAlarmLow EditText \"2°C\"", "txtRTDAlarmHigh EditText \"-150°C\"", "txtRTDAlarmLow EditText \"-196°C\"");
            Assert.False(Shown("lnloStartAt"));
        }

        [Fact]
        public void SettingFillsTheFormAndOffersStopForARunningLogger()
        {
            Connect();
            Do("tap btnSetting");
            Assert.DoesNotContain("[dialog]", Screen);
            Shows("== SettingBLECActivity \"Setting\"", "tvStatus TextView \"Logger status: pexo_run\"", "txtLoggerType EditText \"PEXO-48\"",
                "txtDescription EditText \"Vaccine fridge 3\"", "spnTimzone Spinner \"(UTC+07:00) Bangkok, Hanoi, Jakarta\"", "rdbMetric RadioButton \"Celsius\" [x]",
                "rdbNoAuto RadioButton \"Manual start\" [x]", "txtDuraDay EditText \"20\"", "txtDuraHour EditText \"0\"", "txtInterHour EditText \"0\"",
                "txtInterMin EditText \"5\"", "txtInterSec EditText \"0\"", "spnDelay Spinner \"0\"", "txtQuarantine EditText \"0\"",
                "rdbNoContinous RadioButton \"Record to end\" [x]", "rdbStopKeyY RadioButton \"With stop key\" [x]", "ckbHighNtc CheckBox \"No alarm\" [ ]",
                "txtHighNtc EditText \"8\"", "txtLowNtc EditText \"2\"", "ckbHighProbe CheckBox \"No alarm\" [ ]", "txtHighProbe EditText \"-150\"",
                "txtLowProbe EditText \"-196\"", "btnWrite Button", "btnStop Button \"Stop logger\"");
        }

        [Fact]
        public void WriteSendsResetBothSettingsFramesWithTheTypedValuesAndEndSetting()
        {
            var logger = Connect();
            Do("tap btnSetting");
            Do("type txtDescription Freezer 7");
            // The duration follows the interval: 7788 × 10 min = 77,880 min = 1,298 h = 54 days 2
            // hours.
            Do("type txtInterMin 10");
            Shows("txtDuraDay EditText \"54\"", "txtDuraHour EditText \"2\""); // 7788 readings 10 minutes apart
            Do("type txtHighNtc 7.5");
            Do("type txtLowProbe -180");
            Do("tap btnWrite");
            Shows("[dialog] Warning! | Logger is recording!");
            // Nothing is sent until the warning is confirmed.
            Assert.Empty(logger.Received);
            Do("tap Yes");
            Shows("toast: Write setting successfully");
            Frames(logger, "01A0 01C8 01C9 01FC", "01C8@2=AC00" + "4B001400" + "0000" + "360002" + "000A00", "01C8@41=" + Convert.ToHexString(Encoding.ASCII.GetBytes("Freezer 7\0")),
                "01C8@61=656E64", "01C9@2=247A" + "F878", "01C9@6=" + Convert.ToHexString(Encoding.ASCII.GetBytes("SE Asia Standard Time\0")), "01C9@46=AD");
        }

        [Fact]
        public void WriteToA27SeriesLoggerThatIsMeasuringAsksFirstAndSendsTheTypedDelay()
        {
            var logger = Connect(Variant("PEXO-48 3CtempRH", "12:34:56", "model: 27RTDRF", "status: Measurem"));
            Do("tap btnSetting");
            Do("type txtDelayHour 2");
            Do("type txtDelayMin 30");
            Do("type txtHighProbe 100");
            Do("type txtLowProbe 50");
            Do("tap btnWrite");
            Shows("[dialog] Warning! | Logger is recording!");
            Assert.Empty(logger.Received);
            Do("tap Yes");
            // 2 h 30 min = 150 min = 0x96.
            Frames(logger, "01A0 01C8 01C9 01FC", "01C8@8=96"); // 2 h 30 min
        }

        [Fact]
        public void WriteWithoutRepickingSendsTheAutoStartTimeRead()
        {
            // Settings 3 with auto start (AE) at 2049-01-02 03:04:00: seconds, minutes, hours, day, month, year - 2000.
            var p48 = BleLogger.Load(Path.Combine(Loggers, P48));
            byte[] reply = p48.Replies["01D2"].ToArray();
            // Reply offset 40; 0x31 = 49, so the year is 2049. The same seven bytes must come back
            // in 01C9 at offset 46.
            new byte[] { 0xAE, 0x00, 0x04, 0x03, 0x02, 0x01, 0x31 }.CopyTo(reply, 40);
            var logger = Connect(Variant("PEXO-48 3CtempRH", "12:34:56", $"reply 01 D2: {BleLogger.Hex(reply)}"));
            Do("tap btnSetting");
            Shows("rdbAutoStartY RadioButton \"Auto start\" [x]", $"TvDate EditText \"{new DateTime(2049, 1, 2).ToShortDateString()}\"", "TvTime EditText \"03:04\"");
            Do("tap btnWrite");
            Do("tap Yes");
            Frames(logger, "01A0 01C8 01C9 01FC", "01C9@46=AE000403020131");
        }

        [Fact]
        public void StopAfterConfirmStopsTheLogger()
        {
            var logger = Connect();
            Do("tap btnSetting");
            Do("tap btnStop");
            Shows("[dialog] Confirm | Do you want to stop Logger?  buttons: Yes, No");
            Do("tap Yes");
            Shows("toast: Successfully stopped writing data!", "tvStatus TextView \"Logger status: pexo_stop\"");
            Frames(logger, "01A6");
            // The label set after stopping reads pexo_stop, while the status read back from the
            // logger is pexostop; the test pins both.
            Assert.Equal("pexostop", logger.Status);
            Do("tap btnRead");
            Shows("tvStatus TextView \"Logger status: pexostop\"");
            Assert.False(Shown("btnStop"));
        }

        [Fact]
        public void ReadLoggerSavesTheReadingsAndGraphsBothChannels()
        {
            Connect();
            Do("tap btnReadLogger");
            // Throws unless reading saved exactly one .hidmpl file.
            string file = Assert.Single(Directory.GetFiles(Path.Combine(Storage, "Zalrorex", "Data"), "*.hidmpl"));
            Shows("file written: " + file, "== GraphActivity \"Graph\"", "plotView PlotView chart \"3C\\Temp LN2 P24501234\": Channel 1 (30 points), Channel 2 (30 points)");
            // Packets of 15 (ambient, probe) pairs in tenths, little-endian, 0x8000 added below zero; the FF packets end the data.
            // The readings end at the stop time 10:30, 5 minutes apart.
            var series = FragmentTemp_Graph.plotViewModel.Model.Series.Cast<LineSeries>().ToList();
            // Points 0, 1 and 29 are the first, second and last of 30; 42 tenths give 4.2.
            Assert.Equal(new[] { 4.2, 4.3, 5.2 }, new[] { 0, 1, 29 }.Select(i => series[0].Points[i].Y));
            Assert.Equal(new[] { -190.5, -190.6, -189.6 }, new[] { 0, 1, 29 }.Select(i => series[1].Points[i].Y));
            // 10:30 − 08:05 = 145 min = 29 steps of 5 min, which makes the 30 points.
            Assert.Equal(new[] { new DateTime(2024, 5, 6, 8, 5, 0), new DateTime(2024, 5, 6, 10, 30, 0) }.Select(DateTimeAxis.ToDouble),
                new[] { 0, 29 }.Select(i => series[1].Points[i].X));
        }

        /// <summary>Still running with its stop time unset (seconds byte FF): the 5 h run time gives the packets to read, 60 readings ending 13:00.</summary>
        [Fact]
        public void ReadLoggerWithoutStopTimeReadsThePacketsOfItsRunTime()
        {
            var lines = File.ReadAllLines(Path.Combine(Loggers, P48));
            string D1 = lines.Single(l => l.StartsWith("reply 01 D1: ")), data = string.Join("\n", lines.Where(l => l.StartsWith("reply 01 05 00 0")));
            // Reply text offsets: 13 for "reply 01 D1: ", then 3 per byte, so 31 is payload byte 6
            // and 64–72 are bytes 17–19. The data packets 0 and 1 are repeated as packets 2 and 3.
            Connect(Variant("PEXO-48 3CtempRH", "12:34:56", D1[..31] + "FF" + D1[33..64] + "00 00 05" + D1[72..], data.Replace("00 00:", "00 02:").Replace("00 01:", "00 03:")));
            Do("tap btnReadLogger");
            Shows("Channel 1 (60 points), Channel 2 (60 points)");
            var probe = (LineSeries)FragmentTemp_Graph.plotViewModel.Model.Series[1];
            // 5 h at 5 min gives 60 readings: 08:05 + 59 × 5 min = 13:00.
            Assert.Equal(new[] { new DateTime(2024, 5, 6, 8, 5, 0), new DateTime(2024, 5, 6, 13, 0, 0) }.Select(DateTimeAxis.ToDouble), new[] { 0, 59 }.Select(i => probe.Points[i].X));
        }

        [Fact]
        public void ReadLoggerOfALoggerNotStartedSaysEmpty()
        {
            Connect("empty.ble.txt");
            Do("tap btnReadLogger");
            Shows("[dialog] Error | Device is empty data  buttons: OK");
            Assert.IsType<BLE.ReadDataBLEActivity>(Top);
            // Nothing is saved anywhere in storage.
            Assert.Empty(Directory.GetFiles(Storage, "*.hidmpl", SearchOption.AllDirectories));
        }

        [Theory]
        [InlineData("btnGeneral")]
        [InlineData("btnSetting")]
        [InlineData("btnReadLogger")]
        public void LoggerGoneWhileAScreenOpensReturnsToTheScan(string button)
        {
            Connect();
            // Removes every logger, so the next screen's first request gets no answer.
            Do("ble off");
            Do("tap " + button);
            Shows("[dialog] Error | Disconnected by logger  buttons: OK");
            Do("tap OK");
            Assert.IsType<DeviceScanActivity>(Top);
            Shows("activity finished: BluetoothActivity");
        }

        /// <summary>A reply one byte shorter than the screen accepts: the payload (after the 1-byte header) cut to n bytes.</summary>
        [Theory]
        [InlineData("btnGeneral", "01 A7", 9, "Read status faulty!")]
        [InlineData("btnGeneral", "01 D0", 58, "Read setting 1 faulty!")]
        [InlineData("btnGeneral", "01 D1", 47, "Read setting 2 faulty!")]
        [InlineData("btnGeneral", "01 D2", 44, "Read setting 3 faulty!")]
        [InlineData("btnReadLogger", "01 D0", 58, "Read Setting 1 error!")]
        [InlineData("btnReadLogger", "01 D1", 47, "Read Setting 2 error!")]
        [InlineData("btnReadLogger", "01 D2", 44, "Read Setting 3 error!")]
        [InlineData("btnSetting", "01 A7", 8, "Read status fail!")]
        public void ReplyTooShortGivesTheScreensError(string button, string command, int n, string message)
        {
            var p48 = BleLogger.Load(Path.Combine(Loggers, P48));
            // 01 A7 has no stored reply; its answer is the status text plus two NULs.
            byte[] reply = p48.Replies.GetValueOrDefault(command.Replace(" ", "")) ?? Encoding.ASCII.GetBytes(p48.Status + "\0\0");
            Connect(Variant("PEXO-48 3CtempRH", "12:34:56", $"reply {command}: {BleLogger.Hex(reply.Take(n))}"));
            Do("tap " + button);
            Shows("[dialog] Error | " + message);
        }

        [Fact]
        public void WriteRefusesABadFormWithItsMessageAndSendsNothing()
        {
            var logger = Connect();
            Do("tap btnSetting");
            // Each field is broken in turn and left so; the form checks it before those broken earlier.
            foreach (var (bad, message) in new[] {
                ("type txtHighProbe -197", "Min alarm RTD can't be higher than Max"), ("type txtLowNtc 9", "Min alarm NTC can't be higher than Max"),
                ("type txtDuraDay 0", "Duration can't be empty"), ("type txtInterSec", "Interval can't be empty"),
                ("check rdbAutoStartY", "Start time must be latter than current Clock!"), ("type txtQuarantine", "Quarantine can't be empty"),
                ("type txtDescription", "Description can't be empty") })
            {
                // A type command with no text leaves the field empty.
                Do(bad);
                Do("tap btnWrite");
                Shows("[dialog] Error | " + message + "  buttons: OK");
                Do("tap OK");
            }
            // None of the refused writes sent a frame.
            Assert.Empty(logger.Received);
        }
    }
}
