/*
 * A serializable data holder for one channel: its sample list, alarm flag and limits, name, unit
 * and description, summary statistics, alarm durations as TimeSpan values, and the times of the
 * maximum and minimum readings.
 */
using Zalrorex.BLE;
using System;
using System.Collections.Generic;

namespace Zalrorex
{
	[Serializable]
	public class channelInfo
	{
		public List<double> channelData { get; set; }

		public bool hasAlarm { get; set; }
		public double channelHA { get; set; }

		public double channelLA { get; set; }

		public string channelName { get; set; }

		public string channelUnit { get; set; }

		public double maxValue { get; set; }

		public double minValue { get; set; }

		public double averageValue { get; set; }

		public double medianValue { get; set; }

		public double mktValue { get; set; }

		public double highestValue { get; set; }
		public double lowestValue { get; set; }

		//kiểu cảm biến
		public byte Sensor { get; set; }

		//đơn vị nhiệt độ
		public byte tempUnit { get; set; }

		public string channelDescription { get; set; }

		public TimeSpan timesAlarm { get; set; }
		public TimeSpan timesLowAlarm { get; set; }
		public TimeSpan timesHighAlarm { get; set; }
		/// <summary>
		/// The standard deviation is stored as a string, while the other statistics are doubles.
		/// </summary>
		public string standartDeviation { get; set; }
		public DateTime timeDataMax { get; set; }
		public DateTime timeDataMin { get; set; }


	}
}
