/*
 * Turns raw settings buffers read from data loggers into fields of a USBDevice, converts raw byte
 * pairs into readings, computes summary statistics, and saves or restores logger records as files.
 * GetSetting1 must run before GetSetting2, because GetSetting2 reads the start delay, duration and
 * interval fields that GetSetting1 stores. FillDatasettingToObj decodes a different single-buffer
 * layout and builds its own channel list on the shared USBDevice instance. SaveFilePexo41 writes
 * Base64 key=value text whose keys Convert_String_2_My_rData reads back one at a time through
 * FindString. The static filePath and the USBDevice singleton are state shared across these
 * methods.
 */
using Zalrorex.BLE;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Zalrorex
{
    static class mFunction
    {
        public static bool checkPass { get; set; }
        /// <summary>
        /// Path of the most recent file created by WriteObject or SaveFilePexo41; each call
        /// overwrites it.
        /// </summary>
        public static string filePath { get; set; }

        #region Bitmap Graph
        //Hinh anh graph sau khi __draw
        public static Android.Graphics.Bitmap bitmapGraph { get; set; }
        #endregion


        /// <summary>
        /// Copies s one byte per character into a starting at offset and ends it with a zero byte,
        /// so a needs s.Length + 1 free bytes from offset.
        /// </summary>
        public static void StrToArray(string s, ref byte[] a, short offset)
        {
            long i;
            i = 1;
            while (i <= s.Length)
            {
                // Each character is encoded alone. ASCII encoding turns a non-ASCII character into
                // '?', so every character still yields exactly one byte.
                a[offset + i - 1] = System.Text.Encoding.ASCII.GetBytes(s.Substring(System.Convert.ToInt32(i - 1), 1))[0];
                i++;
            }
            // For "AB" at offset 4, bytes 4 and 5 become 65 and 66 and byte 6 becomes the
            // terminating 0.
            a[offset + s.Length] = 0;
        }

        //Check Logger Name
        public static string CheckLoggerName(string deviceType)
        {
            // Several hardware codes share one display name, for example both RTD codes map to
            // "EDL-RTD". Any code not listed is returned unchanged.
            switch (deviceType)
            {
                case "PX27RTD":
                    return "EDL-RTD";
                case "27RTDRF":
                    return "EDL-RTD";
                case "PX27LN2":
                    return "EDL-LN2";
                case "27LN2RF":
                    return "EDL-LN2";
                case "27RTD8K":
                    return "EDL-RTD 8k";
                case "27LN28K":
                    return "EDL-LN2 8k";
                case "PEXO33N":
                    return "Maxilog";
                case "PEXO-41P":
                    return "2C\\Temp LCD";
                case "PEXO-45":
                    return "3C\\TempUSB";
                case "PEXO-47":
                    return "3C\\TempRH";
                case "PEXO-20":
                    return "EDL-RH";
                case "Wifi Reader":
                    return "Wifi Reader";
                case "PEXO-48":
                    return "3C\\Temp LN2";
                case "PEXO-48N_RTD2":
                    return "3C\\Temp RTD2";
                case "PX48RTD":
                    return "3C\\Temp RTD2";
                case "PEXO-53A":
                    return "3C\\TempUSB NFC";
                case "PEXO-53RH":
                    return "3C\\TempRH NFC";
                default:
                    return deviceType;

            }
        }
        /// <summary>
        /// Reads a zero-terminated string of at most len bytes starting at offset. Each byte
        /// becomes the char with the same code, so an immediate zero byte gives "".
        /// </summary>
        public static string ArrayToStr(ref byte[] a, int offset, int len)
        {
            try
            {
                string s;
                int i;
                s = "";
                i = 0;
                while (a[i + offset] != 0 & i < len)
                {
                    s = s + ((char)(a[i + offset])).ToString();
                    i++;
                }
                return s;
            }
            catch (Exception x)
            {
                // If reading runs past the end of the array, the failing frame's type, line and
                // column are printed and null is returned instead of a string.
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(x, true);
                System.Console.WriteLine(st.GetFrame(0).GetMethod().ReflectedType.FullName);
                System.Console.WriteLine("Line: " + st.GetFrame(0).GetFileLineNumber());
                System.Console.WriteLine("Column: " + st.GetFrame(0).GetFileColumnNumber());
                return null;
            }
        }
        /// <summary>
        /// Joins two bytes as high * 256 + low and treats sums above 20000 as negative by
        /// subtracting 32768. Bytes 0x00,0xFA give 250, and bytes 0x7F,0xF6 give 32758 - 32768 =
        /// -10.
        /// </summary>
        public static double getData(byte high_byte, byte low_byte)
        {
            int sum;
            sum = (256 * high_byte) + low_byte;
            if (sum > 20000) sum -= 32768;
            return sum;
        }


        /// <summary>
        /// Decodes the first settings block into dev and returns the same object. dev.myChannelInfo
        /// must already hold at least one channel, because channel 0 is written here.
        /// </summary>
        public static USBDevice GetSetting1(byte[] buf, USBDevice dev)
        {
            //-------------GetSetting1--------------
            if ((buf[0] == 17) && (buf[1] == 17))
            {
                // Bytes 0 and 1 both 17 mean single use and both 16 mean "The End". Any other pair
                // means multiple use. SaveFilePexo41 writes both single use and "The End" as
                // Single.
                dev.UsageMode = "Single use";
            }
            else if (buf[0] == 16 && buf[1] == 16)
            {
                dev.UsageMode = "The End";
            }
            else
            {
                dev.UsageMode = "Multiple use";
            }

            // 0xAC selects Celsius and 0xAF Fahrenheit. Any other code sets the channel unit to
            // "none" and leaves dev.unit as it was.
            if (buf[2] == 0xAC)
            {
                dev.myChannelInfo[0].channelUnit = "Celsius";
                dev.unit = "C";

            }
            else if (buf[2] == 0xAF)
            {
                dev.myChannelInfo[0].channelUnit = "Fahrenheit";
                dev.unit = "F";
            }
            else
            {
                dev.myChannelInfo[0].channelUnit = "none";
            }
            // buf[3] carries two flags. 3 gives Continuous with stop key "No", 2 gives Continuous
            // with "Yes", 1 gives Record to end with "No", and any other value gives Record to end
            // with "Yes".
            if ((buf[3] == 3) || (buf[3] == 2))
                dev.runMode = "Continuous";
            else
                dev.runMode = "Record to end";
            if ((buf[3] == 3) || (buf[3] == 1))
                dev.stopKey = "No";
            else
                dev.stopKey = "Yes";
            // Limits are stored low byte first in tenths. Bytes 4 and 5 of 0xFA,0x00 give 250,
            // stored as 25.0.
            dev.myChannelInfo[0].channelHA = getData(buf[5], buf[4]) / 10.0f;
            dev.myChannelInfo[0].channelLA = getData(buf[7], buf[6]) / 10.0f;

            //LCD and Snap will be HA is 200 :newcode not error if channelHA is 200
            if (dev.myChannelInfo[0].channelHA == 200)
            {
                // A high limit of exactly 200.0 (raw 2000) marks the channel as having no alarm.
                // Any other value turns the alarm on.
                dev.myChannelInfo[0].hasAlarm = false;
            }
            else
            {
                dev.myChannelInfo[0].hasAlarm = true;
            }

            // The start delay is kept in minutes. GetSetting2 adds it to the start time's minute
            // field.
            dev.startDelay = buf[8];                //byte
            dev.quarantine = buf[9];                //byte

            //Durations
            dev.durationDay = buf[11] * 256 + buf[10];
            dev.durationHour = buf[12];                 //byte
            dev.intervalHour = buf[13];
            dev.intervalMin = buf[14];
            dev.intervalSec = buf[15];

            // Bytes 13 to 15 are hours, minutes and seconds. For example, 0, 5, 0 gives 300
            // seconds.
            dev.interval = System.TimeSpan.FromSeconds(buf[15] + buf[14] * 60 + buf[13] * 3600);
            int durationSeconds = (dev.durationDay * 24 + dev.durationHour) * 3600;
            // maxDataPexo is how many samples fit the duration. Two days and zero hours at 300
            // seconds gives 172800 / 300 = 576 exactly. When the division leaves a remainder, 1 is
            // added to the quotient.
            if (durationSeconds % dev.interval.TotalSeconds == 0)
            {
                dev.maxDataPexo = durationSeconds / dev.interval.TotalSeconds;
            }
            else
            {
                dev.maxDataPexo = durationSeconds / dev.interval.TotalSeconds + 1;
            }
            // Setting time is built by adding each byte to the default DateTime (year 1, January
            // 1). Bytes 30, 15, 10, 5, 3, 24 decode to 2024-03-05 10:15:30.
            dev.settingTime = new DateTime();
            dev.settingTime = dev.settingTime.AddSeconds(buf[16]);              //byte
            dev.settingTime = dev.settingTime.AddMinutes(buf[17]);              //byte
            dev.settingTime = dev.settingTime.AddHours(buf[18]);                //byte

            // Day and month bytes are 1-based, so 1 adds nothing. A byte of 0 also adds nothing
            // and lands on the same day or month as 1.
            if (buf[19] >= 1)
            {   //settingTime
                dev.settingTime = dev.settingTime.AddDays(buf[19] - 1);         //byte
            }
            else
            {
                dev.settingTime = dev.settingTime.AddDays(buf[19]);
            }

            // Days are added while the date is still in January, so AddMonths then clamps the day.
            // Day 31 with month 4 becomes January 31, then April 30.
            if (buf[20] >= 1)
            {   //settingTime
                dev.settingTime = dev.settingTime.AddMonths(buf[20] - 1);       //byte
            }
            else
            {
                dev.settingTime = dev.settingTime.AddMonths(buf[20]);
            }

            // The year byte counts from 2000. Byte 24 adds 2023 years to year 1, giving 2024. Byte
            // 0 adds 2000 and gives 2001, the same as byte 1.
            if (buf[21] >= 1)
            {
                dev.settingTime = dev.settingTime.AddYears(buf[21] - 1 + 2000);       //byte
            }
            else
            {
                dev.settingTime = dev.settingTime.AddYears(buf[21] + 2000);
            }
            // The description is up to 20 bytes starting at offset 40, ending early at a zero
            // byte.
            dev.description = ArrayToStr(ref buf, 40, 20);
            return dev;

        }


        /// <summary>
        /// Decodes the second settings block: start and stop times, alarm and run durations, serial
        /// number, firmware, quarantine counter and the second channel's limits. It then estimates
        /// how much data and how many packets to download. It depends on startDelay, durationDay,
        /// durationHour and the interval fields left by GetSetting1.
        /// </summary>
        public static void GetSetting2(byte[] buf, USBDevice dev)
        {

            //----------------GetSetting2--------------

            dev.startTime = new DateTime();

            dev.startTime = dev.startTime.AddSeconds(buf[0]);
            // The start delay from GetSetting1 is added here, so a minute byte of 10 with a
            // 5-minute delay gives minute 15. AddMinutes carries overflow into the hour.
            dev.startTime = dev.startTime.AddMinutes(buf[1] + dev.startDelay);
            dev.startTime = dev.startTime.AddHours(buf[2]);

            if (buf[3] >= 1)
            {
                dev.startTime = dev.startTime.AddDays(buf[3] - 1);
            }
            else
            {
                dev.startTime = dev.startTime.AddDays(buf[3]);
            }

            if (buf[4] >= 1)
            {
                dev.startTime = dev.startTime.AddMonths(buf[4] - 1);
            }
            else
                dev.startTime = dev.startTime.AddMonths(buf[4]);


            if (buf[5] >= 1)
            {
                dev.startTime = dev.startTime.AddYears((buf[5]) - 1 + 2000);
            }
            else
            {
                dev.startTime = dev.startTime.AddYears(buf[5] + 2000);
            }

            // Check invalid start
            if (buf[0] >= 60)
            {
                // A seconds byte of 60 or more marks an unset start. The start time is replaced by
                // the marker 0001-01-01 01:01:01, which the stop time also uses when unset.
                dev.startTime = new DateTime(1, 1, 1, 1, 1, 1);
            }

            dev.stopTime = new DateTime();
            dev.stopTime = dev.stopTime.AddSeconds(buf[6]);
            dev.stopTime = dev.stopTime.AddMinutes(buf[7]);
            dev.stopTime = dev.stopTime.AddHours(buf[8]);

            if (buf[9] >= 1)
            {
                dev.stopTime = dev.stopTime.AddDays(buf[9] - 1);
            }
            else
            {
                dev.stopTime = dev.stopTime.AddDays(buf[9]);
            }

            if (buf[10] >= 1)
            {
                dev.stopTime = dev.stopTime.AddMonths(buf[10] - 1);
            }
            else
            {
                dev.stopTime = dev.stopTime.AddMonths(buf[10]);
            }

            if (buf[11] >= 1)
            {
                dev.stopTime = dev.stopTime.AddYears((buf[11] - 1) + 2000);
            }
            else
            {
                dev.stopTime = dev.stopTime.AddYears(buf[11] + 2000);
            }

            // Check invalid stop
            if (buf[6] >= 60)
            {
                dev.stopTime = new DateTime(1, 1, 1, 1, 1, 1);
            }


            // Each duration is days, hours, minutes, seconds. Days are two bytes, low byte first,
            // through getData. Here the seconds are at byte 12, minutes at 13, hours at 14 and
            // days at 15 and 16.
            dev.tttAlarmNtc = new TimeSpan((int)getData(buf[16], buf[15]), buf[14], buf[13], buf[12]);
            dev.timeRun = new TimeSpan((int)getData(buf[21], buf[20]), buf[19], buf[18], buf[17]);

            // A seconds byte of 255 in the run time means no run time, so it is reset to zero.
            if (buf[17] == 255)
            {
                dev.timeRun = new TimeSpan();
            }

            dev.lowAlarmNtc = new TimeSpan((int)getData(buf[26], buf[25]), buf[24], buf[23], buf[22]);

            string serialLetter = System.Text.Encoding.UTF8.GetString(buf, 34, 1);
            // The serial is one letter byte, byte 29 as two digits, byte 30, then a five-digit
            // number. 'A', 7, 3 and 0x10, 0x01, 0x00 give "A" + "07" + "3" + "00272".
            dev.serialNumber = serialLetter + buf[29].ToString("00") + buf[30].ToString() + (buf[31] + buf[32] * 256 + buf[33] * 512).ToString("00000");
            // The serial is cut at its first NUL. A zero letter byte therefore leaves an empty
            // serial.
            if (dev.serialNumber.Contains("\0"))
            {
                dev.serialNumber = dev.serialNumber.Remove(dev.serialNumber.IndexOf('\0'));
            }
            // Two bytes become "major.minor", for example 1 and 7 give "1.7".
            dev.firmwareString = buf[39].ToString() + "." + buf[40].ToString();

            // All four bytes 0xFF mean no counter and give 0. Otherwise the value is
            // little-endian: 0x10, 0x27, 0, 0 gives 10000.
            if (buf[41] == 255 && buf[42] == 255 && buf[43] == 255 && buf[44] == 255)
            {
                dev.quarantineCounter = 0;
            }
            else
            {
                dev.quarantineCounter = buf[41] + (buf[42] << 8) + (buf[43] << 16) + (buf[44] << 24);
            }
            dev.tttAlarmRtd = new TimeSpan((int)getData(buf[49], buf[48]), buf[47], buf[46], buf[45]);
            dev.lowAlarmRtd = new TimeSpan((int)getData(buf[54], buf[53]), buf[52], buf[51], buf[50]);

            // The second channel is filled only when the list already holds one. It copies channel
            // 0's unit, and a high limit of 200.0 or 1000.0 means no alarm.
            if (dev.myChannelInfo.Count > 1)
            {
                dev.myChannelInfo[1].channelUnit = dev.myChannelInfo[0].channelUnit;
                dev.myChannelInfo[1].channelHA = getData(buf[56], buf[55]) / 10.0f;
                dev.myChannelInfo[1].channelLA = getData(buf[58], buf[57]) / 10.0f;

                //newcode not error if channelHA is 200
                if (dev.myChannelInfo[1].channelHA == 200 || dev.myChannelInfo[1].channelHA == 1000)
                {
                    dev.myChannelInfo[1].hasAlarm = false;
                }
                else
                {
                    dev.myChannelInfo[1].hasAlarm = true;
                }
            }

            // Determine if the device is over memory or not
            double totalTimeOfTestTemp = dev.timeRun.TotalSeconds;
            // The logger is over memory when the run time exceeds the configured duration. A
            // one-day duration is 86400 seconds, so a run of 90000 seconds gives "Yes".
            double totalTimeInMemory = (dev.durationDay * 24 * 3600) + (dev.durationHour * 3600);
            if (totalTimeOfTestTemp > totalTimeInMemory)
            {
                dev.overMemory = "Yes";
            }
            else
            {
                dev.overMemory = "No";
            }

            double totalTimeOfTest;
            // With a stop time, the test length is stop − start minus the delay. Without one
            // (default DateTime, or the year-1 mark of an unset stop), the elapsed run time is used.
            if (dev.stopTime != new DateTime() && dev.stopTime != new DateTime(1, 1, 1, 1, 1, 1))
            {
                totalTimeOfTest = (dev.stopTime - dev.startTime).TotalSeconds - dev.delayMinutes * 60;
            }
            else
            {
                totalTimeOfTest = totalTimeOfTestTemp;
            }
            // The interval is rebuilt from the hour, minute and second fields that GetSetting1
            // stored, giving the same value it set there.
            double intervalTemp = (dev.intervalHour * 3600) + (dev.intervalMin * 60) + (dev.intervalSec);
            dev.interval = System.TimeSpan.FromSeconds(intervalTemp);

            if (dev.overMemory == "Yes")
            {
                // When memory is exceeded, the packet count depends only on device type.
                // GetMaxPacket also sets maxDataPexo on the singleton, not on dev.
                dev.maxPacketPexo = GetMaxPacket();
            }
            else
            {
                // The packet count uses 15 readings per packet plus 2 closing packets. A 10-hour
                // test at 60 seconds gives 600 readings and ceil(40) + 2 = 42 packets.
                dev.maxDataPexo = Math.Floor(totalTimeOfTest / intervalTemp);
                dev.maxPacketPexo = Math.Ceiling(dev.maxDataPexo / 15.0) + 2; //End of transmission is 2
            }
        }


        /// <summary>
        /// Looks up the singleton's device type and returns a fixed packet count for a full memory.
        /// It also stores the matching reading capacity in maxDataPexo.
        /// </summary>
        public static double GetMaxPacket()
        {
            USBDevice dev = USBDevice.GetInstance();
            string DEVTYPE = dev.deviceType;
            // These types hold 7833 readings. 7833 / 15 = 522.2 rounds up to 523 packets, with no
            // closing packets added.
            if (DEVTYPE == "27RTD8K" || DEVTYPE == "27LN28K" || DEVTYPE == "PEXO-47" || DEVTYPE == "PEXO-48" || DEVTYPE == "PEXO48RHBLE" || DEVTYPE== "PEXO-48N_RTD2" || DEVTYPE=="PEXO-59" )    //We use PEXO-47 when Winspec so we keep here
            {
                dev.maxDataPexo = 7833;
                return Math.Ceiling(522.2);
            }
            else
            { 
                // These types hold 32400 readings. 32400 / 15 = 2160, plus 2 closing packets gives
                // 2162.
                if(DEVTYPE=="PEXO48B" || DEVTYPE== "PEXO-63" || DEVTYPE== "PEXO48LN2BLE")
                {
                    dev.maxDataPexo = 32400;
                    return Math.Ceiling(2160.0) + 2; //End of transmission is 2
                }
                else
                { 
                    // Any other type returns 0 and leaves maxDataPexo unchanged.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Decodes the third block: a timezone identifier, the auto-start flag and the scheduled
        /// start time.
        /// </summary>
        public static void GetSetting3(byte[] buf, USBDevice dev)
        {
            //----------------GetSetting3--------------

            dev.timezoneID = ArrayToStr(ref buf, 0, 40);

            //Find this inside list<string>
            foreach (MyTimeZone t in MyTimeZone.ListTimeZone)
            {
                // The stored text only needs to be contained in a known ID, and the first match
                // wins. An empty ID skips the whole search and leaves DisplayTimezone unchanged.
                if (dev.timezoneID != "" && t.TimeZoneID.Contains(dev.timezoneID))
                {
                    dev.timezoneID = t.TimeZoneID;
                    //displayTimeZone            
                    dev.DisplayTimezone = t.DispalayName;
                    break;
                }
            }

            // Only the byte 174 (0xAE) enables auto start.
            if (buf[40] == 174)
            {                   // 0xAE
                dev.autoStart = true;
            }
            else
            {
                dev.autoStart = false;
            }
            try
            {
                // Bytes 41 to 46 are second, minute, hour, day, month, two-digit year. 0, 30, 9,
                // 5, 3, 24 becomes "24-3-5 9:30:0", which parses as 2024-03-05 09:30:00.
                string startAtText = buf[46] + "-" + buf[45] + "-" + buf[44] + " " + buf[43] + ":" + buf[42] + ":" + buf[41];
                dev.startAt = DateTime.ParseExact(startAtText, "yy-M-d H:m:s",
                                   CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any value that doesn't form a valid date leaves startAt at the default DateTime.
                dev.startAt = new System.DateTime();
            }

        }
        /// <summary>
        /// Decodes one full settings buffer into the singleton. It replaces its channel list with
        /// two empty channels. A byte of 255 at a field's first position means the field is absent,
        /// and the previous value is kept.
        /// </summary>
        public static void FillDatasettingToObj(byte[] buf) //for pexo48
        {
            USBDevice dev = USBDevice.GetInstance();
            dev.myChannelInfo = new List<channelInfo>();
            channelInfo ch1 = new channelInfo();
            ch1.channelData = new List<double>();
            channelInfo ch2 = new channelInfo();
            ch2.channelData = new List<double>();
            dev.myChannelInfo.Add(ch1);
            dev.myChannelInfo.Add(ch2);

            dev.maxDataDevice = 8000;
            // The capacity is fixed at 8000 readings, so interMax is 31536000 / 8000 = 3942.
            dev.interMax = 31536000 / dev.maxDataDevice;
            // The default timezone is the local IANA ID converted to a Windows ID. A zone named in
            // the buffer replaces it later.
            dev.timezoneID = TimeZoneConverter.TZConvert.IanaToWindows(TimeZoneInfo.Local.Id);
            //Command byte[2] is mode
            if (buf[2] == 238)
            {
                // Mode byte 238 means single use. Every other value means multiple use.
                dev.UsageMode = "Single use";
            }
            else
            {
                dev.UsageMode = "Multiple use";
            }
            //Command byte[3] is Run
            if (buf[3] == 1)
            {
                // Run byte 1 sets stop key "No"; any other value sets "Yes".
                dev.stopKey = "No";

            }
            else
            {
                dev.stopKey = "Yes";
            }
            //Command byte[4,5] is HiAlarm
            dev.myChannelInfo[0].channelHA = ToNumber(buf[5], buf[4]) / 10.0;
            //Command byte[6,7] is LoAlarm
            dev.myChannelInfo[0].channelLA = ToNumber(buf[7], buf[6]) / 10.0;
            if (dev.myChannelInfo[0].channelHA == 1000 || dev.myChannelInfo[0].channelLA == 1000)
            {     // = 999 set aside for internal alarms: newcode not error if channelHA is 200
                // A limit of 1000.0 (raw 10000) in either the high or the low field marks channel
                // 1 as having no alarm.
                dev.myChannelInfo[0].hasAlarm = false;
            }
            else
            {
                dev.myChannelInfo[0].hasAlarm = true;
            }
            //Command byte[8] is Automatic Start
            if (buf[8] == 2)
            {
                // Only the value 2 enables automatic start.
                dev.autoStart = true;
            }
            else
            {
                dev.autoStart = false;
            }
            //Command byte[9,10,11,12,13,14] is To start
            if (buf[9] != 255) // Log start time added at the start, test will not start until this time, hence can be less than the time of running software
            {
                try
                {
                    // Bytes 9 to 14 are second, minute, hour, day, month and year since 2000. 0,
                    // 30, 9, 5, 3, 24 gives 2024-03-05 09:30:00. An impossible date such as month
                    // 13 falls back to the default DateTime.
                    dev.startTime = new DateTime(
                        buf[14] + 2000,    // year 
                        buf[13],               // month 
                        buf[12],
                        buf[11],
                        buf[10],
                        buf[9]);
                }
                catch
                {
                    dev.startTime = new System.DateTime();
                }
            }
            //Command byte[15,16,17,18]  is DelayStart
            if (buf[15] != 255)
            {
                // Minutes, hours and days from bytes 15 to 17. 30, 2, 1 gives 1440 + 120 + 30 =
                // 1590 minutes.
                dev.delayMinutes = (buf[17] * 1440) + (buf[16] * 60) + buf[15];
            }
            // delaytime is refreshed even when byte 15 is 255, so it follows whatever delayMinutes
            // already held.
            dev.delaytime = System.TimeSpan.FromMinutes(dev.delayMinutes);
            //Command byte[19,20,21,22,23,24] is Log duration and interval
            if (buf[24] != 255)
            {
                dev.durationDay = ToNumber(buf[20], buf[19]);
                dev.durationHour = buf[21];
                dev.intervalHour = buf[22];
                dev.intervalMin = buf[23];
                dev.intervalSec = buf[24];
                // intervalTime is in seconds. Bytes 22 to 24 of 0, 5, 0 give 300.
                dev.intervalTime = buf[24] + (buf[23] * 60) + (buf[22] * 3600);
            }
            //Command byte[25,26,27,28,29,30] is setting time
            if (buf[25] != 255)
            {
                try
                {
                    dev.settingTime = new DateTime(
                         buf[30] + 2000,    // year 
                         buf[29],           // month 
                         buf[28],
                         buf[27],
                         buf[26],
                         buf[25]);
                }
                catch
                {
                    dev.settingTime = new System.DateTime();
                }

            }
            //Command byte[31:70] is TimeZoneID (40bytes)
            string timezoneText = ArrayToStr(ref buf, 31, 40);
            // The 40-byte zone text matches the first known zone ID containing it. On a match,
            // both the ID and the display name are replaced.
            foreach (MyTimeZone t in MyTimeZone.ListTimeZone)
            {
                if (timezoneText != "" && t.TimeZoneID.Contains(timezoneText))
                {
                    dev.DisplayTimezone = t.DispalayName;
                    dev.timezoneID = t.TimeZoneID;
                    break;
                }
            }
            if (dev.timezoneID == null)
            {
                // Only a null ID falls back to the local zone's own identifier.
                dev.timezoneID = TimeZoneInfo.Local.Id;
            }

            //Command byte[71:90] is description
            dev.description = ArrayToStr(ref buf, 71, 20);
            ////Command byte[91:92] is Channel2 Alarms
            dev.myChannelInfo[1].channelHA = ToNumber(buf[93], buf[92]) / 10.0;
            // Channel 2 limits are read from bytes 92 to 95. A value above 999 in either limit
            // means no alarm, unlike channel 1, which tests for exactly 1000.
            dev.myChannelInfo[1].channelLA = ToNumber(buf[95], buf[94]) / 10.0;
            if (dev.myChannelInfo[1].channelHA > 999 || dev.myChannelInfo[1].channelLA > 999) //newcode not error if channelHA is 200
            {
                // = 999 set aside for internal alarms
                dev.myChannelInfo[1].hasAlarm = false;
            }
            else
            {
                dev.myChannelInfo[1].hasAlarm = true;
            }
            //Command byte[100:103] is serialnumber
            long serialValue = (long)((ulong)buf[100] + ((ulong)buf[101] << 8) + ((ulong)buf[102] << 16) + ((ulong)buf[103] << 24));
            // A little-endian 32-bit number padded to nine digits. 0x39, 0x30, 0, 0 gives
            // "000012345".
            dev.serialNumber = serialValue.ToString("000000000");
            // The device type is up to six bytes from offset 104.
            dev.deviceType = ArrayToStr(ref buf, 104, 6);
            if (buf[91] == 1)
            {
                // Unit byte 91 equal to 1 means Celsius. Anything else is stored as Fahrenheit.
                dev.myChannelInfo[0].channelUnit = "C";
            }
            else
            {
                dev.myChannelInfo[0].channelUnit = "F";
            }

            // Firmware is exactly two ASCII characters at bytes 110 and 111.
            dev.firmwareString = Encoding.ASCII.GetString(buf, 110, 2);
            if (buf[113] != 255)
            {
                try
                {
                    // A second start time at bytes 112 to 117, checked on its minute byte,
                    // replaces the one from bytes 9 to 14 when present.
                    dev.startTime = new DateTime(
                        buf[117] + 2000,    // year 
                            buf[116],               // month 
                            buf[115],
                            buf[114],
                            buf[113],
                            buf[112]);
                }
                catch
                {
                    dev.startTime = new System.DateTime();
                }
            }
            // Run time is seconds, minutes and hours at bytes 128 to 130, and days at 131 and 132,
            // low byte first.
            dev.timeRun = new System.TimeSpan(ToNumber(buf[132], buf[131]), buf[130], buf[129], buf[128]);
        }
        //ToNumber byte[buf[1],buf[0]]
        public static int ToNumber(byte high_byte, byte low_byte)
        {
            // Unsigned join with no sign handling, so 0xFF, 0xFF gives 65535.
            return 256 * high_byte + low_byte;
        }

        //Bcd2Number buf[n]
        public static int Bcd2Number(byte bcdnumber)
        {
            // Packed decimal: the high nibble is the tens and the low nibble the units. 0x47 gives
            // 4 * 10 + 7 = 47.
            int integer = bcdnumber & 15;    // basically parse bits 0 to 3 into unsigned integer
            return ((bcdnumber >> 4) & 15) * 10 + integer;
        }
        /// <summary>
        /// Values above 2000 are taken as negative in a 4096 range. 0x0F, 0xFF is 4095, which gives
        /// -1.
        /// </summary>
        public static double getDatapx55(byte high_byte, byte low_byte)
        {
            int sum;
            sum = (256 * high_byte) + low_byte;
            if (sum > 2000)
                sum -= 4096;
            return sum;
        }
        /// <summary>
        /// Values above 2000 have 65535 subtracted. 0xFF, 0xFE gives -1, and 0xFF, 0xFF gives 0.
        /// </summary>
        public static double getDatapx65(byte high_byte, byte low_byte)
        {
            int sum;
            sum = (256 * high_byte) + low_byte;
            if (sum > 2000)
                sum -= 65535;
            return sum;
        }
        /// <summary>
        /// The joined value is halved before the sign test. 0x00, 0xFA gives 125, and 0xFF, 0xFE
        /// gives 32767 - 32768 = -1.
        /// </summary>
        public static double getData2(byte high_byte, byte low_byte)
        {
            int sum;
            sum = (256 * high_byte) + low_byte;
            sum >>= 1;
            if (sum > 16384)
                sum -= 32768;
            return sum;
        }
        /// <summary>
        /// Reads 30 readings from bytes 1 to 60 as high/low pairs; byte 0 is skipped. Each is
        /// scaled to tenths and appended to the given list, which is also returned.
        /// </summary>
        public static List<double> get30Data(byte[] buf, List<double> data)
        {
            //index 
            for (int i = 1; i < 61; i += 2)
            {
                //buff=1:60 
                data.Add(getData2(buf[i], buf[i+1]) / 10.0f);
            }
            return data;
        }
        /// <summary>
        /// Same 30-pair layout as get30Data, but scaled to thousandths.
        /// </summary>
        public static List<double> get30Data2(byte[] buf, List<double> data)
        {
            //index 
            for (int i = 1; i < 61; i += 2)
            {
                //buff=1:60 
                data.Add(getData2(buf[i], buf[i+1]) / 1000.0f);
            }
            return data;
        }
        /// <summary>
        /// Builds a column label from a unit letter. Any unmatched value, null included, gives the
        /// Z vibration label.
        /// </summary>
        internal static string ToFullUnit(string s)
        {
            if (s == "C") return "Temp. (C)";
            if (s == "F") return "Temp. (F)";
            if (s == "H") return "RH (%)";
            if (s == "X") return "Vib_X (G)";
            if (s == "Y") return "Vib_Y (G)";
            else return "Vib_Z (G)";
        }
        /// <summary>
        /// Maps codes 0 to 4 to the letters that ToFullUnit and UnitToName accept. Every other code
        /// gives "Z".
        /// </summary>
        internal static string IntToUnit(int s)
        {
            if (s == 0) return "C";
            if (s == 1) return "F";
            if (s == 2) return "H";
            if (s == 3) return "X";
            if (s == 4) return "Y";
            else return "Z";
        }
        public static double ExchangeF2C(double _F)
        {
            // The result is rounded through a float via current-culture text, then to two
            // decimals. 98.6 F gives 37.
            _F = Convert.ToSingle(((_F - 32) / 1.8).ToString());
            return Math.Round(_F, 2);
        }
        public static double ExchangeC2F(double _C)
        {
            // For example, 37 C gives 98.6 F after the same float pass and rounding.
            _C = Convert.ToSingle((_C * 1.8 + 32).ToString());
            return Math.Round(_C, 2);
        }

        /// <summary>
        /// Mean kinetic temperature of Celsius samples, with the activation energy 83.144 divided
        /// by R giving 10000 K. An empty sequence yields NaN.
        /// </summary>
        public static double GetMKTinC(IEnumerable<double> source)
        {
            double MKT = 0;
            double exp_dH_div_R = 0;
            double kelvin = 273.15;
            double R = 8.3144 * Math.Pow(10, -3);
            double[] sample = source.ToArray();
            for (int i = 0; i < sample.Length; i++)
            {
                // Each sample in kelvin adds exp(-10000 / T). At 25 C, T is 298.15.
                exp_dH_div_R += Math.Exp(-83.144 / (R * (sample[i] + kelvin)));
            }
            MKT = -Math.Log(exp_dH_div_R / source.Count());

            // If every sample is 25 C, the mean of the exponentials gives back 10000 / 298.15, and
            // 10000 divided by that minus 273.15 is 25.
            return Math.Round(((83.144 / R) / MKT) - kelvin, 2);
        }

        /// <summary>
        /// Converts each Fahrenheit sample to Celsius, applies the same formula as GetMKTinC, and
        /// converts the result back. Samples all at 77 F give 25 C inside and 77 as the result.
        /// </summary>
        public static double GetMKTinF(IEnumerable<double> source)
        {
            double MKT = 0;
            double exp_dH_div_R = 0;
            double kelvin = 273.15;
            double R = 8.3144 * Math.Pow(10, -3);
            double[] sample = source.ToArray();
            for (int i = 0; i < sample.Length; i++)
            {
                double sampleCelsius = ((sample[i] - 32) * 5) / 9;
                exp_dH_div_R += Math.Exp(-83.144 / (R * (sampleCelsius + kelvin)));
            }
            MKT = -Math.Log(exp_dH_div_R / source.Count());
            double mkt = ((83.144 / R) / MKT) - kelvin;
            return Math.Round((mkt * 9 / 5) + 32, 2);
        }

        /// <summary>
        /// Sample standard deviation, dividing by count minus one. {2, 4} gives sqrt(2 / 1), about
        /// 1.414. Fewer than two values give 0.
        /// </summary>
        public static double StandardDeviation(List<double> valueList)
        {
            if (valueList.Count < 2)
            {
                return 0;
            }
            double ret = 0;
            double avg = valueList.Average();
            foreach (double value in valueList)
            {
                ret += Math.Pow((value - avg), 2);
            }
            return Math.Sqrt(ret / (valueList.Count() - 1));
        }



        /// <summary>
        /// Label variant used with a dot before the unit. Any letter outside C, H, F, X, Y and Z
        /// gives "".
        /// </summary>
        public static string UnitToName(string unit)
        {
            string _returnValue = "";
            switch (unit)
            {
                case "C":
                    _returnValue = "Temp.(C)";
                    break;
                case "H":
                    _returnValue = "Humid.(%)";
                    break;
                case "F":
                    _returnValue = "Temp.(F)";
                    break;
                case "X":
                    _returnValue = "Vib_X.(G)";
                    break;
                case "Y":
                    _returnValue = "Vib_Y.(G)";
                    break;
                case "Z":
                    _returnValue = "Vib_Z.(G)";
                    break;
            }

            return _returnValue;

        }
        public static string Sec2Day(long sec)
        {
            /// <summary>
            /// Time in second to: day hour : minus seconds
            /// </summary>



            int day = Convert.ToInt32(sec) / 86400;
            // Splits seconds into days and a two-digit clock. 90061 gives "1 Day 01:01:01".
            // Convert.ToInt32 throws for a value beyond the int range.
            int hour = int.Parse(Math.Truncate((decimal)(sec % 86400) / 3600).ToString());
            int minute = int.Parse(Math.Truncate(((sec % 86400) % 3600) / new decimal(60)).ToString());
            int second = int.Parse((sec % 60).ToString());
            return day.ToString() + " Day " + hour.ToString("00") + ":" + minute.ToString("00") + ":" + second.ToString("00");
        }
        /// <summary>
        /// Serializes dev with BinaryFormatter into a timestamp-named file under the app's data
        /// folder, creating the folder if needed, and records the path in filePath.
        /// </summary>
        public static void WriteObject(USBDevice dev)
        {
            string fileName = "";
            DateTime e = DateTime.Now;
            // Date parts are not zero-padded, so 2024-03-05 09:07:02 gives
            // "2024_3_5_9_7_2.hidmpl".
            fileName = e.Year + "_" + e.Month + "_" + e.Day + "_" + e.Hour + "_" + e.Minute + "_" + e.Second + ".hidmpl";
            var dataDir = Android.OS.Environment.ExternalStorageDirectory.Path + "/Zalrorex/Data";
            if (!System.IO.Directory.Exists(dataDir))
            {
                System.IO.Directory.CreateDirectory(dataDir);
            }
            filePath = Path.Combine(dataDir, fileName);
            FileStream fileStream;
            fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read | FileAccess.Write);
            BinaryFormatter b = new BinaryFormatter();
            fileStream.Position = 0;
            try
            {
                b.Serialize(fileStream, dev);
                fileStream.Close();
            }
            finally
            {
                fileStream.Close();
            }
        }
        /// <summary>
        /// Writes the record of the first channel as CRLF-separated key=value lines, Base64-encodes
        /// the whole text, and writes it to a timestamp-named file. Convert_String_2_My_rData reads
        /// these same keys.
        /// </summary>
        public static void SaveFilePexo41(USBDevice dev)
        {
            //Saved to .Mp_Elgr
            string fileName = "";
            DateTime e = DateTime.Now;
            fileName = e.Year + "_" + e.Month + "_" + e.Day + "_" + e.Hour + "_" + e.Minute + "_" + e.Second + ".Mp_Elgr";
            var dataDir = Android.OS.Environment.ExternalStorageDirectory.Path + "/Zalrorex/Data";
            if (!System.IO.Directory.Exists(dataDir))
            {
                System.IO.Directory.CreateDirectory(dataDir);
            }
            filePath = Path.Combine(dataDir, fileName);



            String headerText = null;
            int i = 0;
            System.Text.StringBuilder content = new System.Text.StringBuilder();

            // Data_size tells the reader how many values to take from the LoggerData line.
            headerText = "File was created by Zalrorex Android App Ver: " + dev.Appver + "\r\n" + "Windows Version " + " - Release: " + DateTime.Now.ToString("MMM dd, yyyy") + "\r\n" + "Data_size=" + dev.myChannelInfo[0].channelData.Count + "\r\n";
            content.Append(headerText);
            // Write log data:  channelData
            content.Append("LoggerData=");

            for (i = 0; i < dev.myChannelInfo[0].channelData.Count; i++)
            {
                // Readings are multiplied by 100 and rounded, and every value, the last included,
                // is followed by a space. 25.123 is written as "2512 ".
                content.Append(Math.Round((dev.myChannelInfo[0].channelData[i]) * 100).ToString() + " ");
            }
            content.Append("\r\n");

            content.Append("Setting_MeasDuration=0" + "\r\n");
            // Limits are multiplied by 100 without rounding. The reader divides them by 100 again.
            content.Append("Setting_MaximumAlarm=" + ((dev.myChannelInfo[0].channelHA) * 100).ToString() + "\r\n");
            content.Append("Setting_MinimumAlarm=" + ((dev.myChannelInfo[0].channelLA) * 100).ToString() + "\r\n");
            content.Append("Setting_DelayStart=" + dev.startDelay + "\r\n");
            content.Append("Setting_TrackingNumber=" + "\r\n");
            content.Append("Setting_TimeZone=" + dev.DisplayTimezone + "\r\n");

            //   Setting_UsageMode=Multi or
            //_UsageMode=Single
            if (dev.UsageMode == "Multiple use")
            {
                // "Single use" and "The End" both become Single. Any other mode is written as-is.
                content.Append("Setting_UsageMode=Multi" + "\r\n");
            }
            else if (dev.UsageMode == "Single use" || dev.UsageMode == "The End")
            {
                content.Append("Setting_UsageMode=Single" + "\r\n");
            }
            else
            {
                content.Append(("Setting_UsageMode=" + (dev.UsageMode)) + "\r\n");
            }


            //FirmwareVersion=xxx 
            content.Append("FirmwareVersion=" + dev.firmwareString + "\r\n");
            content.Append("Description=" + dev.description + "\r\n");

            if (dev.stopKey == "No")
            {
                // The stop key flag is inverted: stop key "No" is written as StopKeyDisable=True.
                content.Append("StopKeyDisable=True" + "\r\n");
            }
            else
            {
                content.Append("StopKeyDisable=False" + "\r\n");
            }

            // Min, Max and Average throw on an empty sequence, so channel 0 must hold at least one
            // reading here.
            content.Append("LoggerMin=" + (Math.Round(dev.myChannelInfo[0].channelData.Min() * 100)).ToString() + "\r\n");
            content.Append("LoggerMax=" + (Math.Round(dev.myChannelInfo[0].channelData.Max() * 100)).ToString() + "\r\n");
            content.Append("LoggerAverage=" + (Math.Round(dev.myChannelInfo[0].channelData.Average() * 100)).ToString() + "\r\n");
            int Count = dev.myChannelInfo[0].channelData.Count;
            double[] sorted = dev.myChannelInfo[0].channelData.OrderBy(v => v).ToArray();
            // Takes the middle element, or the mean of the two middle elements, of the sorted
            // readings. 4 readings use indices 1 and 2.
            if (Count % 2 != 0)
            {
                content.Append("LoggerMedian=" + Math.Round(sorted[Count / 2] * 100).ToString() + "\r\n");
            }
            else
            {
                content.Append("LoggerMedian=" + (Math.Round((sorted[(Count - 1) / 2] + sorted[((Count - 1) / 2) + 1]) / 2 * 100).ToString()) + "\r\n");
            }
            // InternalMKT is written only when the unit is the word Celsius or Fahrenheit. Without
            // that line, the reader sets the MKT to 0.
            if (dev.myChannelInfo[0].channelUnit == "Fahrenheit")
            {
                content.Append("InternalMKT=" + (GetMKTinF(dev.myChannelInfo[0].channelData).ToString()) + "\r\n");

            }
            else if (dev.myChannelInfo[0].channelUnit == "Celsius")
            {
                content.Append("InternalMKT=" + (GetMKTinC(dev.myChannelInfo[0].channelData).ToString()) + "\r\n");

            }


            // The reader splits this text at "Day" and "Hour", so the spacing must stay as
            // written.
            content.Append("Duration_Text=" + dev.durationDay + " Day " + dev.durationHour + " Hour" + "\r\n");
            content.Append("DelayStart_Value=" + dev.startDelay + "\r\n");
            content.Append("DelayStart_text=" + dev.startDelay + " Min" + "\r\n");
            content.Append("LoggerInterval=" + dev.intervalTime + "\r\n");
            content.Append("LoggerInterval_text=" + dev.intervalHour + " hr " + dev.intervalMin + " min " + dev.intervalSec + " sec" + "\r\n");
            content.Append("SerialNumber=" + dev.serialNumber + "\r\n");
            content.Append("BelowLimitTime=" + (dev.lowAlarmNtc.TotalSeconds).ToString() + "\r\n");
            // The time above the limit is the total alarm time minus the time below it. 600 minus
            // 200 gives 400 seconds.
            content.Append("AboveLimitTime=" + ((dev.tttAlarmNtc - dev.lowAlarmNtc).TotalSeconds).ToString() + "\r\n");
            content.Append("AlarmTime=" + (dev.tttAlarmNtc.TotalSeconds).ToString() + "\r\n");
            content.Append("RunTime=" + (dev.timeRun.TotalSeconds).ToString() + "\r\n");
            // The device name is always pexo11n, which the reader maps back to PEXO-41P.
            content.Append("Device name=pexo11n" + "\r\n");
            content.Append("Quarantine set=" + dev.quarantine + "\r\n");
            content.Append("Quarantine counter=" + dev.quarantineCounter + "\r\n");
            // SettingTime=2019/11/13 10:44:01
            //  StartTime=2019/11/13 10:44:20
            //  StopTime=2019/11/13 16:20:20
            //  Unit=Celsius
            //  DownLoadDate=2019/11/14 11:41:26
            //  DownLoadTZone=(GMT+07:00) Bangkok, Hanoi, Jakarta
            //  PCSoftVersion=

            content.Append("SettingTime=" + dev.settingTime.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n");

            // An unset start or stop time is written as its year-1 marker date.
            content.Append("StartTime=" + dev.startTime.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n");
            content.Append("StopTime=" + dev.stopTime.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n");
            content.Append("Unit=" + dev.myChannelInfo[0].channelUnit + "\r\n");
            content.Append("DownLoadDate=" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n");
            content.Append("DownLoadTZone=" + dev.DisplayTimezone + "\r\n");
            content.Append("PCSoftVersion=" + "\r\n");
            content.Append("FinalComment=" + dev.comment + "\r\n");
            content.Append("DownLoadWhileRunning=False" + "\r\n");
            content.Append("VGrid=True" + "\r\n");
            content.Append("HGrid=True" + "\r\n");
            content.Append("ElapsedTime=False" + "\r\n");
            content.Append("GraphTittle=" + "\r\n");
            content.Append("LineColorR=0" + "\r\n"); //color
            content.Append("LineColorG=0" + "\r\n"); //color
            content.Append("LineColorB=139" + "\r\n"); //color

            //OverMemory=True 
            //ContinuousMemory=False
            if (dev.overMemory == "Yes")
            {
                content.Append("OverMemory=True" + "\r\n");
            }
            else
            {
                content.Append("OverMemory=False" + "\r\n");
            }

            if (dev.runMode == "Continuous")
            {
                content.Append("ContinuousMemory=True" + "\r\n");
            }
            else
            {
                content.Append("ContinuousMemory=False" + "\r\n");
            }


            try
            {
                // The whole text is ASCII-encoded, so non-ASCII characters become '?', then
                // converted to Base64. AppendAllText creates the file if it is missing and appends
                // if it exists.
                File.AppendAllText(filePath, EncodeTo64(content.ToString()));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the singleton from decoded key=value text. Each value that cannot be parsed
        /// sets _err and parsing continues, so one bad field does not stop the rest from loading.
        /// </summary>
        public static USBDevice Convert_String_2_My_rData(ref string str, ref bool _err)
        {
            USBDevice dev = USBDevice.GetInstance();
            string strTemp = null;
            _err = false;
            int i = 0;

            strTemp = FindString(ref str, "Data_size=");
            try
            {
                // Data_size decides how many tokens are read from LoggerData. If it is missing,
                // dataSize keeps its earlier value.
                dev.dataSize = Convert.ToInt32(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }
            dev.myChannelInfo = new List<channelInfo>();
            channelInfo ch1 = new channelInfo();
            dev.myChannelInfo.Add(ch1);
            //-----myChannelInfo(0)--------
            dev.myChannelInfo[0].channelData = new List<double>();
            strTemp = FindString(ref str, "LoggerData=");
            // Takes exactly dataSize space-terminated tokens.
            for (i = 0; i < dev.dataSize; i++)
            {
                //Get Data Logger   
                try
                {
                    int xidx = strTemp.IndexOf(" ");
                    // Each token is hundredths: "2512 2498 " gives 25.12, then 24.98.
                    dev.myChannelInfo[0].channelData.Add(Convert.ToInt32(strTemp.Substring(0, xidx)) / 100.0);
                    strTemp = strTemp.Remove(0, xidx + 1);
                }
                catch (Exception)
                {
                    _err = true;
                    // A bad token is dropped up to its space, so the next one can still be read.
                    strTemp = strTemp.Remove(0, strTemp.IndexOf(" ") + 1);
                }
            }
            if (!string.IsNullOrEmpty(strTemp))
            {
                // The writer ends every value with a space, so a correct count leaves nothing
                // over. Leftover text means Data_size and the data disagree.
                _err = true;
            }

            strTemp = FindString(ref str, "Setting_MaximumAlarm=");
            try
            {
                dev.myChannelInfo[0].channelHA = Convert.ToSingle(strTemp) / 100.0f;
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "Setting_MinimumAlarm=");
            try
            {
                dev.myChannelInfo[0].channelLA = Convert.ToSingle(strTemp) / 100.0f;
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "Setting_DelayStart=");
            if (string.IsNullOrEmpty(strTemp))
            {

                // If Setting_DelayStart= is absent, the key Setting_Dela8Start= is tried instead.
                strTemp = FindString(ref str, "Setting_Dela8Start=");
            }
            try
            {
                dev.startDelay = Convert.ToByte(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }
            strTemp = FindString(ref str, "Setting_TimeZone=");
            dev.DisplayTimezone = strTemp;
           
            try
            {
                // Any exception from the display-name lookup marks an error and leaves timezoneID
                // as it was.
                dev.timezoneID = MyTimeZone.FindTimzoneIdByDisplayName(strTemp).TimeZoneID;
            }
            catch (Exception)
            {
                _err = true;
            }



            //Setting_UsageMode=Multi or
            //_UsageMode=Single
            strTemp = FindString(ref str, "Setting_UsageMode=");
            if (string.IsNullOrEmpty(strTemp))
            {
                dev.UsageMode = "";
            }
            else
            {
                dev.UsageMode = strTemp;
            }
            //FirmwareVersion=xxx 
            strTemp = FindString(ref str, "FirmwareVersion=");
            dev.firmwareString = strTemp;

            strTemp = FindString(ref str, "Description=");
            dev.description = strTemp;

            strTemp = FindString(ref str, "LoggerMin=");
            // These four values have no try block. A missing or non-numeric value throws to the
            // caller instead of setting _err.
            dev.myChannelInfo[0].minValue = Convert.ToSingle(strTemp) / 100.0f;

            strTemp = FindString(ref str, "LoggerMax=");
            dev.myChannelInfo[0].maxValue = Convert.ToSingle(strTemp) / 100.0f;

            strTemp = FindString(ref str, "LoggerAverage=");
            dev.myChannelInfo[0].averageValue = Convert.ToSingle(strTemp) / 100.0f;

            strTemp = FindString(ref str, "LoggerMedian=");
            dev.myChannelInfo[0].medianValue = Convert.ToSingle(strTemp) / 100.0f;

            //InternalMKT=
            strTemp = FindString(ref str, "InternalMKT=");
            if (string.IsNullOrEmpty(strTemp))
            {
                // A missing InternalMKT line gives 0.
                dev.myChannelInfo[0].mktValue = 0;
            }
            else
            {
                dev.myChannelInfo[0].mktValue = Convert.ToDouble(strTemp);
            }

            strTemp = FindString(ref str, "Duration_Text=");
            try
            {
                //Duration_Text=2 Day 0 Hour
                int idx = strTemp.IndexOf("Day");
                int idx1 = strTemp.IndexOf("Hour");
                // In "2 Day 0 Hour", "Day" is at index 2 and "Hour" at index 8. That gives
                // Substring(0, 1) = "2" for days and Substring(6, 1) = "0" for hours.
                dev.durationDay = Convert.ToInt32(strTemp.Substring(0, idx - 1));
                dev.durationHour = Convert.ToInt32(strTemp.Substring(idx + 4, idx1 - idx - 5));
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "DelayStart_Value=");
            try
            {
                // This value overwrites the start delay already read from Setting_DelayStart.
                dev.startDelay = Convert.ToInt32(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "LoggerInterval=");
            try
            {
                dev.interval = System.TimeSpan.FromSeconds(Convert.ToInt32(strTemp));
                // intervalTime mirrors the interval in whole seconds, matching what SaveFilePexo41
                // writes.
                dev.intervalTime = (int)dev.interval.TotalSeconds;
            }
            catch (Exception)
            {
                _err = true;
            }


            strTemp = FindString(ref str, "LoggerInterval_text=");
            try
            {
                //LoggerInterval_text=0 hr 1 min 0 sec 
                int idx = strTemp.IndexOf("hr");
                int idx1 = strTemp.IndexOf("min");
                int idx2 = strTemp.IndexOf("sec");
                // In "0 hr 1 min 0 sec", "hr" is at 2, "min" at 7 and "sec" at 13, giving the
                // pieces at (0, 1), (5, 1) and (11, 1): 0, 1 and 0.
                dev.intervalHour = Convert.ToInt32(strTemp.Substring(0, idx - 1));
                dev.intervalMin = Convert.ToInt32(strTemp.Substring(idx + 3, idx1 - 4 - idx));
                dev.intervalSec = Convert.ToInt32(strTemp.Substring(idx1 + 4, idx2 - 5 - idx1));
            }
            catch (Exception)
            {
                _err = true;
            }


            strTemp = FindString(ref str, "SerialNumber=");
            try
            {
                dev.serialNumber = strTemp;
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "BelowLimitTime=");
            try
            {
                // Below-limit and total alarm times are whole seconds. The above-limit line is not
                // read back.
                dev.lowAlarmNtc = System.TimeSpan.FromSeconds(Convert.ToInt64(strTemp));
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "AlarmTime=");
            try
            {
                dev.tttAlarmNtc = System.TimeSpan.FromSeconds(Convert.ToInt64(strTemp));
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "RunTime=");
            try
            {
                dev.timeRun = System.TimeSpan.FromSeconds(Convert.ToInt64(strTemp));
            }
            catch (Exception)
            {
                _err = true;
            }


            strTemp = FindString(ref str, "StopKeyDisable=");
            if (strTemp == "True")
            {
                // The inverse of the writer: StopKeyDisable=True gives stop key "No".
                dev.stopKey = "No";
            }
            else
            {
                dev.stopKey = "Yes";
            }

            //Device name=pexo11n
            strTemp = FindString(ref str, "Device name=");
            //fill deviceTypefrom PEXO11n
            if (strTemp == "pexo11n")
                dev.deviceType = "PEXO-41P";
            else
                dev.deviceType = strTemp;

            //Quarantine set
            strTemp = FindString(ref str, "Quarantine set=");
            try
            {
                dev.quarantine = Convert.ToByte(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }

            //Quarantine counter
            strTemp = FindString(ref str, "Quarantine counter=");
            try
            {
                dev.quarantineCounter = Convert.ToInt32(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }

            //settingTime
            strTemp = FindString(ref str, "SettingTime=");
            try
            {
                // Parsed with the current culture from the "yyyy/MM/dd HH:mm:ss" text that
                // SaveFilePexo41 writes.
                dev.settingTime = DateTime.Parse(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }

            //startTime
            strTemp = FindString(ref str, "StartTime=");
            try
            {
                dev.startTime = DateTime.Parse(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }

            //stopTime
            strTemp = FindString(ref str, "StopTime=");
            try
            {
                dev.stopTime = DateTime.Parse(strTemp);
            }
            catch (Exception)
            {
                _err = true;
            }

            strTemp = FindString(ref str, "Unit=");
            // The unit keeps the full word the writer stored, such as Celsius.
            dev.myChannelInfo[0].channelUnit = strTemp;

            strTemp = FindString(ref str, "ContinuousMemory=");
            // Any value other than True gives Record to end.
            if (strTemp == "True")
                dev.runMode = "Continuous";
            else
                dev.runMode = "Record to end";
            return dev;
        }
        /// <summary>
        /// Returns the text after the first occurrence of FindStr, up to the next CRLF. A key that
        /// also appears earlier inside another key or value would be read from there instead.
        /// </summary>
        public static string FindString(ref string MainStr, string FindStr)
        {
            string TempFind = null;
            int start = 0;
            start = MainStr.IndexOf(FindStr);
            if (start < 0)
            {
                // An absent key gives "", which the parsers above treat as a failed value.
                return "";
            }
            else
            {
                start = start + FindStr.Length;
                try
                {
                    TempFind = MainStr.Substring(start);
                }
                catch (Exception)
                {
                    return "";
                }
                int Dests = TempFind.IndexOf("\r\n");
                try
                {
                    // With no CRLF after the key, Dests is -1 and Substring throws, so "" is
                    // returned. Every line, the last included, must therefore end with CRLF.
                    TempFind = MainStr.Substring(start, Dests);
                }
                catch (Exception)
                {
                    return "";
                }


                return TempFind;
            }
        }
        //Convert String ->64 for sending data into file .mp_elgr
        public static string EncodeTo64(string toEncode)
        {
            // ASCII encoding turns non-ASCII characters into '?' before the Base64 step.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(toEncode));
        }

        public static string DecodeFrom64(string encodedData)
        {
            // Invalid Base64 input makes FromBase64String throw a FormatException.
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
            return System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
        }

        public static void WriteText(string strToSave)
        {
            try
            {
                // Only when the file is absent is it created and the singleton's device type
                // written to it. An existing file is left untouched.
                string path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Xanhla.hidmpl");
                if (!File.Exists(path))
                {
                    using (StreamWriter sw = new StreamWriter(path, true))
                    {
                        USBDevice dev = USBDevice.GetInstance();
                        sw.Write(dev.deviceType);
                        Console.WriteLine(dev);
                        Console.WriteLine("ghi thanh cong");
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
    }
