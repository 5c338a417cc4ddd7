/*
 * Holds everything known about one logger and its recorded data in a single shared instance.
 * GetInstance creates that instance on first use, and destroyDevice replaces it with a blank one.
 * Code that kept a reference from before destroyDevice still sees the old object; only later
 * GetInstance calls return the new one. The class is marked for binary serialization, which skips
 * the two fields marked NonSerialized.
 */
using System;
using System.Collections.Generic;
using Java.Interop;

namespace Zalrorex
{
	[Serializable]
	public class USBDevice
	{
		/// <summary>
		/// Static field, so it is not written when an instance is serialized; it holds the current
		/// instance that GetInstance returns.
		/// </summary>
		private static USBDevice dev;

		/// <summary>
		/// Private constructor: code outside this class cannot call new on it and gets instances
		/// through GetInstance or destroyDevice.
		/// </summary>
		private USBDevice()
		{ }

		public static USBDevice GetInstance()
		{
			if (dev == null)
				dev = new USBDevice();
			return dev;
		}

		public static USBDevice destroyDevice()
		{
			return dev = new USBDevice();
		}
		public string deviceType { get; set; }
		public int startDelay { get; set; }
		public string overMemory { get; set; }
		public string timezoneID { get; set; }

		private string disTimezone;

		public string DisplayTimezone
		{
			get { return disTimezone; }
			set { disTimezone = value; }
		}

		public int durationDay { get; set; }
		public int durationHour { get; set; }
		public int intervalHour { get; set; }
		public int intervalMin { get; set; }
		public int intervalSec { get; set; }
		public string description { get; set; }
		public DateTime startTime { get; set; }
		public DateTime stopTime { get; set; }
		public DateTime settingTime { get; set; }
		public string firmwareString { get; set; }
		public string serialNumber { get; set; }
		public string stopKey { get; set; }
		public string runMode { get; set; }

		/// <summary>
		/// One entry per channel; the print adapter reads entry 0 for the sample count and adds a
		/// column when a second entry exists.
		/// </summary>
		public List<channelInfo> myChannelInfo { get; set; }

		public int maxDataDevice { get; set; }
		public double maxDataPexo { get; set; }
		public double maxPacketPexo { get; set; }

		public string comment { get; set; }
		public string graphTitle { get; set; }

		public string UsageMode { get; set; }
		public int quarantine { get; set; }
		public double quarantineCounter { get; set; }
		public int runtimeDay { get; set; }
		public int runtimeHour { get; set; }
		public int runtimeMinute { get; set; }
		public int runtimeSecond { get; set; }
		public int totalAlarmDay { get; set; }
		public int totalAlarmHour { get; set; }
		public int totalAlarmMinute { get; set; }
		public int totalAlarmSecond { get; set; }
		public int belowAlarmDay { get; set; }
		public int belowAlarmHour { get; set; }
		public int belowAlarmMinute { get; set; }
		public int belowAlarmSecond { get; set; }
		public string graphComment { get; set; }
		public int version { get; set; }

		/// <summary>
		/// These fields are not written by binary serialization, so after deserialization Appver
		/// and dataSize read as null and 0.
		/// </summary>
		[NonSerialized]
		private string appVer;
		[NonSerialized]
		private int Datasize;

		public string loggerName { get; set; }
		public TimeSpan tttAlarmNtc { get; set; }
		public TimeSpan tttAlarmRtd { get; set; }
		public TimeSpan timeRun { get; set; }
		public TimeSpan lowAlarmNtc { get; set; }
		public TimeSpan lowAlarmRtd { get; set; }
		public DateTime startofGraph { get; set; }
		public string deviceStt { get; set; }
		public int intervalTime { get; set; }
		public string unit { get; set; }
		public string Appver { get => appVer; set => appVer = value; }
		public int dataSize { get => Datasize; set => Datasize = value; }
		/// <summary>
		/// Internal setters: only code in this assembly can set this value, interMax, autoStart or
		/// startAt.
		/// </summary>
		public bool versionHasAutoStart { get; internal set; }
		public byte hardWare { get; set; }
		public int interMax { get; internal set; }
		public bool autoStart { get; internal set; }
		public DateTime startAt { get; internal set; }
		public int delayMinutes { get; set; }
		public TimeSpan delaytime { get; set; }
		public TimeSpan duration { get; set; }
		public TimeSpan interval { get; set; }
		public string firmwareVersion { get; set; }
		public byte firmWare { get; set; }
		public int fullScale { get; set; }
		public int samplingRate { get; set; }
		public bool PEXO33Nor { get; set; }
		public bool pexo65Rtd { get; set; }

		/// <summary>
		/// These initial values apply to each new instance, including the blank one made by
		/// destroyDevice.
		/// </summary>
		public bool removeIntervalInFirstData { get; set; } = false;
		public DateTime startOfGraph { get; set; }
		public byte pexo63Type { get; set; } = 0;
		public string location { get; set; }
		public bool autoCal { get; set; } = false;
		public byte duraMin { get; set; } = 0;
	}
}
