using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Android.StandIn;
using Android.Widget;

namespace Zalrorex.Tests
{
    /// <summary>Issue 4's NFC jobs: the phone held to the example loggers of stubs/Phone/loggers, edited in memory
    /// where a job needs another state ("CMD@offset=hex" patches a reply, "key: value" adds a line to the file).</summary>
    public class NfcTests : PhoneTest
    {
        const string P48 = "pexo48.nfc.txt", P55 = "pexo55a.nfc.txt", P27 = "27rtdrf.nfc.txt";

        public NfcTests()
        {
            // The NFC field and the device are static, so each test starts without a held logger
            // and with the device cleared.
            NfcField.Reset();
            USBDevice.destroyDevice();
        }

        static NfcLogger Logger(string file, string edits = "")
        {
            var items = Dates(edits).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Edits without '@' are extra lines added to the logger file before it is parsed.
            var l = NfcLogger.Parse(File.ReadAllLines(Path.Combine(Loggers, file)).Concat(items.Where(e => !e.Contains('@'))));
            foreach (var e in items.Where(e => e.Contains('@')))
            {
                // The offset runs across the command's reply as if its 64-byte blocks were joined.
                // Offset 68 is block 1, byte 4.
                int at = int.Parse(e[(e.IndexOf('@') + 1)..e.IndexOf('=')]);
                byte[] hex = Convert.FromHexString(e[(e.IndexOf('=') + 1)..]);
                for (int i = 0; i < hex.Length; i++) l.Replies[e[..e.IndexOf('@')]][(at + i) / 64][(at + i) % 64] = hex[i];
            }
            return l;
        }

        NfcLogger Hold(NfcLogger logger)
        {
            NfcField.Hold(logger);
            // "screen" lets the app react to the logger just held.
            Do("screen");
            return logger;
        }

        void Run(string script)
        {
            foreach (var c in script.Split(';', StringSplitOptions.RemoveEmptyEntries)) Do(Dates(c));
        }

        /// <summary>{date} is a week from today, {dmy} its day, month and year in hex; {year} is next year, {yy} in hex.</summary>
        static string Dates(string s)
        {
            var day = DateTime.Today.AddDays(7);
            int year = DateTime.Today.Year + 1;
            // Dates lie ahead of today so that a start time stays later than the clock. On
            // 2026-12-09, {dmy} is "090C1A", and for 2027 {yy} is "1B".
            return s.Replace("{date}", day.ToString("yyyy-MM-dd")).Replace("{dmy}", $"{day.Day:X2}{day.Month:X2}{day.Year - 2000:X2}")
                .Replace("{year}", year.ToString()).Replace("{yy}", $"{year - 2000:X2}");
        }

        /// <summary>Waits for work the app does on its own threads, until the screen shows the text.</summary>
        void Until(string text)
        {
            // This waits at most 75 × 200 ms = 15 s before the final assert reports the missing
            // text.
            for (int i = 0; i < 75 && !Screen.Contains(text); i++) Do("wait 200");
            Assert.Contains(text, Screen);
        }

        /// <summary>Opens an NFC screen from the home screen and reads the logger there.</summary>
        NfcLogger Read(string button, NfcLogger logger)
        {
            Do("tap btnNfc");
            Do("tap " + button);
            Hold(logger);
            // Status monitoring reads on its own thread, so the test waits until the status has
            // been filled in.
            if (button == "btnStatusMonitoring") Until("Logger status: ");
            return logger;
        }

        static string Field(string id)
        {
            var v = Top.FindViewById(Android.StandIn.Phone.ResourceId("Id", id));
            // A spinner gives its selected item, and any other view must be a TextView.
            return v is Spinner s ? s.SelectedItem?.ToString() : ((TextView)v).Text;
        }

        /// <summary>"id=text" fields, "!id" hidden and "+id" shown views, separated by |.</summary>
        static void Expect(string spec)
        {
            foreach (var e in spec.Split('|'))
                if (e[0] == '!' || e[0] == '+') Assert.True(Shown(e[1..]) == (e[0] == '+'), e);
                else Assert.Equal(e[(e.IndexOf('=') + 1)..], Field(e[..e.IndexOf('=')]));
        }

        /// <summary>The received frames' first two bytes, then "CMDX@offset=hex" (or ="text", NUL-ended) inside them.</summary>
        static void Frames(NfcLogger logger, string heads, string bytes = "")
        {
            // These are the first two bytes of every frame, in the order received. "" means the
            // logger received nothing.
            Assert.Equal(heads, string.Join(" ", logger.Received.Select(f => Convert.ToHexString(f, 0, 2))));
            foreach (var e in Dates(bytes).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                // Each head checked here must occur exactly once.
                var frame = logger.Received.Single(f => Convert.ToHexString(f, 0, 2) == e[..4]);
                // Skips the four hex characters of the head and the '@'.
                int at = int.Parse(e[5..e.IndexOf('=')]);
                string v = e[(e.IndexOf('=') + 1)..];
                // A quoted text is expected with its NUL ending.
                byte[] want = v[0] == '"' ? Encoding.ASCII.GetBytes(v.Trim('"') + "\0") : Convert.FromHexString(v);
                Assert.True(want.SequenceEqual(frame.Skip(at).Take(want.Length)), $"{e}: {NfcLogger.Hex(frame.Skip(at).Take(want.Length))}");
            }
        }

        /// <summary>The record the download saved (mFunction.WriteObject).</summary>
        USBDevice Saved()
        {
            // The download must have saved exactly one .hidmpl file.
            string file = Assert.Single(Directory.GetFiles(Path.Combine(Storage, "Zalrorex", "Data"), "*.hidmpl"));
            using var s = File.OpenRead(file);
            return (USBDevice)new BinaryFormatter().Deserialize(s);
        }

        [Theory]
        [InlineData(P48, "txtLogertype=3C\\Temp LN2|txtDescription=Freezer 3 - lab B|txtSerial=G21701234|txtFirmware=1.5|txtUnit=Celsius|txtLoggerStt=pexo_run|txtAutoStart=Yes|txtStartAt=12/11/2026 08:00:00|txtSettingtime=12/11/2026 07:45:12|txtConfigmode=Multiple use|txtDuration=10day  0hours|txtInterval=0h 10m 0s|txtDelay=0 minute|txtRunmode=Record to end|txtQuarantine=30|+lnloQuarantine|txtStopKey=Yes|ambientAlarm=Ambient alarm|txtNtcAlarmHigh=30°C|txtNtcAlarmLow=10°C|+llProbe2|txtRtdAlarmHigh=-60°C|txtRtdAlarmLow=-90°C")]
        [InlineData(P55, "txtLogertype=PEXO-55A|txtDescription=Vaccine fridge 2|txtSerial=G231100313|txtFirmware=3.2|txtUnit=Celsius|txtLoggerStt=pexo_run|txtAutoStart=Unsupported|!lnloStartAt|txtSettingtime=12/10/2026 16:20:05|txtConfigmode=Multiple use|txtDuration=30day  0hours|txtInterval=0h 10m 0s|txtDelay=5 minute|txtRunmode=Record to end|!lnloQuarantine|txtStopKey=Yes|ambientAlarm=Temperature alarm|txtNtcAlarmHigh=8°C|txtNtcAlarmLow=2°C|!llProbe2")]
        [InlineData(P27, "txtLogertype=EDL-RTD|txtDescription=Sterilizer probe 1|txtSerial=E220300417|txtFirmware=v2.1|txtUnit=Celsius|txtLoggerStt=Measurem|txtAutoStart=Unsupported|!lnloStartAt|txtSettingtime=12/12/2026 09:41:30|txtConfigmode=Multiple use|txtDuration=30day  0hours|txtInterval=0h 4m 58s|txtDelay=15 minute|txtRunmode=Record to end|!lnloQuarantine|txtStopKey=Yes|ambientAlarm=Ambient alarm|txtNtcAlarmHigh=30°C|txtNtcAlarmLow=15°C|+llProbe2|txtRtdAlarmHigh=70°C|txtRtdAlarmLow=60°C")]
        public void GeneralInformationShowsWhatTheLoggerHolds(string file, string fields)
        {
            Read("btnGeneralInformation", Logger(file));
            Assert.Contains("== GeneralInfomation \"General Information\"", Screen);
            Assert.DoesNotContain("[dialog]", Screen);
            Expect(fields);
        }

        [Fact]
        public void CancelOnTheWaitingDialogClosesGeneralInformation()
        {
            Do("tap btnNfc");
            Do("tap btnGeneralInformation");
            Assert.Contains("[dialog] To Read General Information", Screen);
            Do("tap tranferingModal_btnCancel");
            Assert.Contains("== NfcActivity", Screen);
        }

        /// <summary>The rules of each settings decoder that the example loggers leave unused, shown on the general information screen.</summary>
        [Theory]
        [InlineData(P48, "00D0@0=1111;00D0@2=AF;00D0@3=03;00D0@6=CE7F;00D1@55=D007;00D2@40=AD",
            "txtConfigmode=Single use|txtUnit=Fahrenheit|txtNtcAlarmHigh=30°F|txtNtcAlarmLow=-5°F|txtRunmode=Continuous|txtStopKey=No|txtRtdAlarmHigh=No alarm limit|txtAutoStart=No|!lnloStartAt")]
        [InlineData(P48, "00D0@4=D007;0144@0=0103", "txtNtcAlarmHigh=No alarm limit|txtNtcAlarmLow=No alarm limit|txtAutoStart=Unsupported|!lnloStartAt")]
        [InlineData(P48, "00D0@9=FF", "txtQuarantine=Not set|txtDuration=Not set|txtSettingtime=Not set|txtDescription=Freezer 3 - lab B")]
        [InlineData(P55, "00AB02@0=1010;00AB02@2=AF;00AB02@3=01;00AB02@4=DC05;00AB02@8=03", "txtConfigmode=Single use|txtUnit=Fahrenheit|txtStopKey=No|txtNtcAlarmHigh=No alarm limit|txtDelay=60 minute")]
        [InlineData(P55, "00AB02@6=EC0F", "txtNtcAlarmLow=-2°C")]
        [InlineData(P27, "00D5@0=1010;00D5@2=01;00D5@4=803E803E;00D5@36=01020303", "txtConfigmode=Single use|txtUnit=Fahrenheit|txtNtcAlarmHigh=No alarm limit|txtDelay=1563 minute|txtRunmode=Continuous|txtStopKey=No")]
        public void SettingsDecodersFollowTheByteLayouts(string file, string edits, string fields)
        {
            Read("btnGeneralInformation", Logger(file, edits));
            Expect(fields);
        }

        [Theory]
        [InlineData(P48, "txtUnitType=3C\\Temp LN2|txtDes=Freezer 3 - lab B|spnTimezone=(UTC+07:00) Bangkok, Hanoi, Jakarta|+rdgAutoStart|tvDate=12/11/2026|tvTime=08:00|txtDuraDay=10|txtInterMin=10|+lnloDelay48|spnDelay=0|txtQuarantine=30|+lnloQuarantine|+lnloContiniu|txtTemp1=30|txtTemp2=10|+lnlHumid1|txtRh1=-60|txtRh2=-90|+btnStop|txtStatus=Logger status: pexo_run",
            "txtTemp1 99=9;txtRh2 -250=-25;txtQuarantine 120=12;txtDuraDay 400=40;tap rdbDegF;txtTemp1 150=150;txtRh2 -350=-35")]
        [InlineData(P55, "txtUnitType=PEXO-55A|txtDes=Vaccine fridge 2|spnTimezone=(UTC+00:00) Dublin, Edinburgh, Lisbon, London|!rdgAutoStart|txtDuraDay=30|txtInterMin=10|spnDelay=5|!lnloQuarantine|!lnloContiniu|txtTemp1=8|txtTemp2=2|!lnlHumid1|+btnStop|txtStatus=Logger status: pexo_run",
            "txtTemp1 60=6;txtTemp2 -40=-4;tap rdbDegF;txtTemp1 150=15")]
        [InlineData(P27, "txtUnitType=EDL-RTD|txtDes=Sterilizer probe 1|spnTimezone=(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna|!rdgAutoStart|txtDuraDay=30|txtInterMin=4|txtInterSec=58|+lnloDelay27|!lnloDelay48|txtDelayMin=15|!lnloQuarantine|txtTemp1=30|txtTemp2=15|txtRh1=70|txtRh2=60|+btnStop|txtStatus=Logger status: Measurem",
            "txtTemp1 80=8;txtRh1 400=40;tap rdbDegF;txtRh1 700=700")]
        public void ReadSettingsFillsTheFormAndItsRanges(string file, string fields, string typing)
        {
            Read("btnStatusMonitoring", Logger(file));
            Expect(fields);
            foreach (var t in typing.Split(';'))
                if (t.StartsWith("tap")) Do(t);
                else
                {
                    // Each entry is "id typed=expected", and the field's text after typing must be
                    // the expected value.
                    Do("type " + t[..t.IndexOf('=')]);
                    Assert.Equal(t[(t.IndexOf('=') + 1)..], Field(t[..t.IndexOf(' ')]));
                }
        }

        [Theory]
        [InlineData(P48, "type txtDes Cold room 2;type txtQuarantine 20;type txtTemp1 8;type txtTemp2 -2;pick spnDelay 15;tap tvDate;pick date {date};tap tvTime;pick time 14:30",
            "00A0 01C8 00C9 00FC", "01C8@2=AC00;01C8@4=5000EC7F0F140A0000000A00;01C8@40=\"Cold room 2\";00C9@2=A87D7C7C;00C9@6=\"SE Asia Standard Time\";00C9@46=AE;00C9@48=1E0E{dmy}")]
        [InlineData(P55, "type txtDes Vaccine fridge 3;type txtTemp2 -2;pick spnDelay 15;type txtDuraDay 120;tap rdbNoStopKey",
            "00A0 01C8 00FC", "01C8@2=AC015000EC0F0100200100001000;01C8@22=\"GMT Standard Time\";01C8@40=\"Vaccine fridge 3\"")]
        [InlineData(P27, "type txtDes Autoclave 4;type txtDelayMin 30;type txtRh1 121;tap rdbContinuous;tap rdbNoStopKey",
            "01E7 01E8", "01E7@2=0000B80BDC05BA045802;01E7@34=00001E03;01E7@38=\"Autoclave 4\";01E7@58=1E000000043A;01E8@2=\"W. Europe Standard Time\"")]
        [InlineData(P48, "", "00A0 01C8 00C9 00FC", "00C9@46=AE001E0E{dmy}", "00D2@41=001E0E{dmy}")]
        [InlineData(P48, "tap tvDate;pick date {year}-03-31", "00A0 01C8 00C9 00FC", "00C9@46=AE001E0E1F03{yy}", "00D2@41=001E0E0202{yy}")]
        [InlineData(P27, "tap rdbNoStopKey", "01E7 01E8", "", "reply 01 E7: 00", "Write setting fail!")]
        public void WriteSendsTheTypedSettings(string file, string script, string heads, string bytes, string edits = "", string status = "Write done!\"")
        {
            // The read has used the logger once, and the write needs it held again after its
            // dialog. The last two parameters are logger edits and the status the write ends with.
            var logger = Read("btnStatusMonitoring", Logger(file, edits));
            Run(script);
            Do("tap btnWrireSetting");
            Assert.Contains("[dialog] To write Setting", Screen);
            Hold(logger);
            // The default status includes the closing quote, so "Write done!" must be the whole
            // text.
            Until("txtStatus TextView \"" + status);
            Frames(logger, heads, bytes);
        }

        /// <summary>Each check of the form, on a fresh read: its message, and the logger held afterwards receives nothing.</summary>
        [Fact]
        public void FormRefusesWhatItChecks()
        {
            const string singleUse = "Device has been configured as SINGLE USE \nCannot be configured any more.";
            // Each row gives the logger, its edits, what is typed, the error expected, and the
            // heads the logger may receive.
            var table = new (string file, string edits, string script, string message, string received)[]
            {
                (P48, "", "type txtDes", "Description can't be empty", ""),
                (P48, "", "type txtQuarantine", "Quarantine can't be empty", ""),
                (P48, "", "type txtQuarantine -", "Quarantine only number", ""),
                (P48, "", "type tvTime", "Start time can't be empty!", ""),
                (P48, "", "", "Start time must be latter than current Clock!", ""),
                (P27, "", "type txtDelayMin", "Delay can't be empty", ""),
                (P48, "", "tap rdbNoAuto;type txtDuraDay", "Duration can't be empty", ""),
                (P48, "", "tap rdbNoAuto;type txtDuraDay 0", "Duration can't be empty", ""),
                (P48, "", "tap rdbNoAuto;type txtInterSec", "Interval can't be empty", ""),
                (P48, "", "tap rdbNoAuto;type txtTemp1", "Max alarm NTC can't be empty", ""),
                (P48, "", "tap rdbNoAuto;type txtTemp2 -", "Invalid number in Min  Alarm Tempture", ""),
                (P48, "", "tap rdbNoAuto;type txtTemp1 2", "Min alarm NTC can't be higher than Max", ""),
                (P48, "", "tap rdbNoAuto;type txtRh2", "Min alarm RTD can't be empty", ""),
                (P48, "", "tap rdbNoAuto;type txtRh1 -95", "Min alarm RTD can't be higher than Max", ""),
                (P55, "00AB02@0=1010", "", singleUse, ""),
                (P27, "00D5@0=1010", "", singleUse, ""),
                (P48, "single-use: yes", "tap rdbNoAuto", "Single end", "00A0"),
            };
            Do("tap btnNfc");
            foreach (var (file, edits, script, message, received) in table)
            {
                Do("tap btnStatusMonitoring");
                var logger = Hold(Logger(file, edits));
                Until("Logger status: ");
                Run(script);
                Do("tap btnWrireSetting");
                // Some checks refuse before asking for the logger. It is held only when the write
                // dialog asks for it.
                if (Screen.Contains("[dialog] To write Setting")) Hold(logger);
                Until("[dialog] Error | " + message);
                Do("tap OK");
                // After the error, the logger is held once more, and it must still have received
                // only the listed frames.
                Hold(logger);
                Frames(logger, received);
                // Returning from the settings screen lets the next row tap its button again.
                if (Top is SettingNFCActivity) Do("back");
            }
        }

        /// <summary>A write or stop held to another logger asks for a read; held to one that doesn't answer, it sends nothing.</summary>
        [Fact]
        public void WriteOrStopOnAnotherLoggerAsksForARead()
        {
            Read("btnStatusMonitoring", Logger(P48));
            Do("tap rdbNoAuto");
            Do("tap btnWrireSetting");
            // Held to a different logger, the write must be refused before anything is sent.
            var other = Hold(Logger(P27));
            Until("[dialog] Error | Logger has changed, Please Read setting first");
            Do("tap OK");
            Do("tap btnStop");
            Assert.Contains("[dialog] To stop Logger", Screen);
            var third = Hold(Logger(P55));
            Until("[dialog] Error | Logger has changed, Please Read setting first");
            Frames(other, "");
            Frames(third, "");
            Do("tap OK");
            Do("tap btnWrireSetting");
            // This logger answers the command with nothing.
            var silent = Hold(Logger(P48, "reply 01 02: 00"));
            Until("[dialog] Error | Cannot check device");
            Do("tap OK");
            Do("tap tranferingModal_btnCancel");
            Do("tap btnStop");
            Hold(silent);
            Until("[dialog] Error | Cannot check device");
            // The wait makes sure no frame is sent late to the logger that did not answer.
            Do("wait 2000");
            Frames(silent, "");
        }

        [Theory]
        [InlineData(P48, "01A6", "pexostop")]
        [InlineData(P27, "01C9", "Ready Rd")]
        public void StopStopsTheLogger(string file, string command, string stopped)
        {
            var logger = Read("btnStatusMonitoring", Logger(file));
            Do("tap btnStop");
            Hold(logger);
            Until("txtStatus TextView \"Logger has stopped!\"");
            Frames(logger, command);
            Do("tap btnReadSetting");
            Hold(logger);
            Until("Logger status: " + stopped);
            // Once stopped, the logger offers no Stop button.
            Assert.False(Shown("btnStop"));
        }

        [Theory]
        [InlineData(P48, "", 30, "1 | 12/11/2026 08:00:00 | 22 | -80;13 | 12/11/2026 10:00:00 | 31.2 | -79.8;21 | 12/11/2026 11:20:00 | 20.8 | -58.5;30 | 12/11/2026 12:50:00 | 23 | -78.8")]
        [InlineData(P55, "01AB05@2=EC0F", 30, "1 | 12/10/2026 17:15:00 | 4.8;2 | 12/10/2026 17:25:00 | -2;18 | 12/10/2026 20:05:00 | 8.4;30 | 12/10/2026 22:05:00 | 5.6")]
        [InlineData(P27, "", 36, "1 | 12/12/2026 10:20:00 | 24.5 | 65;13 | 12/12/2026 11:20:00 | 24.91 | 65.4;36 | 12/12/2026 13:15:00 | 24.89 | 66.9")]
        [InlineData(P48, "00D1@6=FF", 30, "1 | 12/11/2026 08:00:00 | 22 | -80;30 | 12/11/2026 12:50:00 | 23 | -78.8")]
        [InlineData(P55, "01AB05@2=EC0F;00AB02@68=FF", 30, "1 | 12/10/2026 17:15:00 | 4.8;30 | 12/10/2026 22:05:00 | 5.6")]
        public void DownloadSavesTheReadingsAndGraphsThem(string file, string edits, int count, string rows)
        {
            Read("btnReadData", Logger(file, edits));
            Assert.Contains("== GraphActivity \"Graph\"", Screen);
            Assert.Contains($"({count} points)", Screen);
            var saved = Saved();
            // Every channel is saved with exactly the number of readings downloaded.
            Assert.All(saved.myChannelInfo, c => Assert.Equal(count, c.channelData.Count));
            Do("tap nav_viewData");
            foreach (var row in rows.Split(';')) Assert.Contains("- " + row + "\n", Screen);
            // No row follows the last reading.
            Assert.DoesNotContain($"- {count + 1} |", Screen);
        }

        /// <summary>A stop on the first of a month keeps its day (GetSetting2, ReadSettingPx55); alarm times come from
        /// their own bytes, days in BCD (ReadSettingPexo27, ReadSettingPx55).</summary>
        [Theory]
        [InlineData(P48, "00D1@0=00000801011B00000D01011B", "stopTime", "01/01/2027 13:00:00")]
        [InlineData(P55, "00AB02@62=000017010127000522010127", "stopTime", "01/01/2027 22:05:00")]
        [InlineData(P27, "00D5@81=141E020100", "tttAlarmNtc", "1.02:30:20")]
        [InlineData(P55, "00AB02@74=00000025", "tttAlarmNtc", "25.00:00:00")]
        [InlineData(P55, "00AB02@82=00000010", "lowAlarmNtc", "10.00:00:00")]
        public void TimesFromTheSettingsBytes(string file, string edits, string field, string value)
        {
            Read("btnReadData", Logger(file, edits));
            // The property is read by name and compared as text.
            Assert.Equal(value, typeof(USBDevice).GetProperty(field).GetValue(Saved()).ToString());
        }

        /// <summary>An empty time zone field takes no zone from the list (GetSetting3, ReadSettingPx55, ReadSettingPexo27).</summary>
        [Theory]
        [InlineData(P48, "00D2@0=00")]
        [InlineData(P55, "00AB02@22=00")]
        [InlineData(P27, "00D5@128=00")]
        public void EmptyTimeZoneIsSavedEmpty(string file, string edits)
        {
            Read("btnReadData", Logger(file, edits));
            var saved = Saved();
            Assert.Equal(("", null), (saved.timezoneID, saved.DisplayTimezone));
        }

        [Theory]
        [InlineData("00D1@17=FF")]
        public void DownloadOfAnEmptyLoggerIsRefused(string edits)
        {
            Read("btnReadData", Logger(P48, edits));
            Assert.Contains("textView3 TextView \"Reading...", Screen);
            Assert.Contains("[dialog] Error | Device is empty data!", Screen);
            // A refused download creates no data folder.
            Assert.False(Directory.Exists(Path.Combine(Storage, "Zalrorex", "Data")));
            Do("tap OK");
            Assert.Contains("== NfcActivity", Screen);
        }

        [Theory]
        [InlineData("btnReadData", "card.nfc.txt", "", "Unsupported type of NFC card on your phone!")]
        [InlineData("btnGeneralInformation", "card.nfc.txt", "", "Unsupported type of NFC card on your phone!")]
        [InlineData("btnStatusMonitoring", "card.nfc.txt", "", "Unsupported type of NFC card on your phone!")]
        [InlineData("btnReadData", "pexo48-lost.nfc.txt", "", "Tag was lost, Plese try again!")]
        [InlineData("btnGeneralInformation", P48, "lose-after: 3", "Tag was lost!")]
        [InlineData("btnStatusMonitoring", P48, "lose-after: 3", "Tag was lost!")]
        public void ForeignCardsAndLostTagsAreReported(string button, string file, string edits, string message)
        {
            Do("tap btnNfc");
            Do("tap " + button);
            Hold(Logger(file, edits));
            Until("[dialog] Error | " + message);
        }
    }
}
