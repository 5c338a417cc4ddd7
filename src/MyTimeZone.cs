/*
 * Holds one time zone entry (display name, zone ID and a list of type strings) and a static list
 * of such entries. The lookups scan the list in order and return the first match, or null when
 * nothing matches. ListTimeZone must be assigned before either lookup runs.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Zalrorex
{
	public class MyTimeZone
	{
		public string DispalayName { get; set; }
		public string TimeZoneID { get; set; }
		public override string ToString()
		{
			return DispalayName;
		}

		public static List<MyTimeZone> ListTimeZone { get; set; }
		public static MyTimeZone FindTimezoneById(string TimezoneID)
		{
			foreach (MyTimeZone obj in ListTimeZone)
			{
				if (obj.TimeZoneID == TimezoneID)
					return obj;
			}
			return null;
		}

		public static MyTimeZone FindTimzoneIdByDisplayName(string displayTimezone)
		{
			foreach (MyTimeZone obj in ListTimeZone)
			{
				if (obj.DispalayName == displayTimezone)
					return obj;
			}
			return null;
		}

		public List<string> Type { get; set; } = new List<string>() { };
	}
}
