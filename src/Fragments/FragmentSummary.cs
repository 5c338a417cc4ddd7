using System;
using System.Globalization;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Fragments
{
    /// <summary>
    /// Shows a logger's settings and per-channel summary figures, read from the USBDevice given to
    /// the constructor.
    /// </summary>
    public class FragmentSummary : Fragment
    {
        USBDevice dev;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Every view filled in OnCreateView reads from this device. A fragment the system recreates
        /// through the parameterless constructor has none and shows no view until
        /// GraphActivity.OnStart replaces it.
        /// </summary>
        public FragmentSummary(USBDevice dev)
        {
            this.dev = dev;
        }
        public FragmentSummary()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (dev == null)
                return null;
            View fragment = inflater.Inflate(Resource.Layout.fragment_summary, container, false);
            //general info

            fragment.FindViewById<EditText>(Resource.Id.txtLoggerName).Text = dev.loggerName;
            fragment.FindViewById<EditText>(Resource.Id.txtDescription).Text = dev.description;
            fragment.FindViewById<EditText>(Resource.Id.txtSerialNumber).Text = dev.serialNumber;
            // A non-null firmwareString takes precedence over firmwareVersion.
            fragment.FindViewById<EditText>(Resource.Id.txtFirmWare_Version).Text = dev.firmwareString == null ? dev.firmwareVersion : dev.firmwareString;

            fragment.FindViewById<EditText>(Resource.Id.txtStartTime).Text = dev.startTime.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtStopTime).Text = dev.stopTime.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtLastSettingTime).Text = dev.settingTime.ToString();

            EditText usageMode = fragment.FindViewById<EditText>(Resource.Id.txtUsageMode);
            EditText tempUnit = fragment.FindViewById<EditText>(Resource.Id.txtTemperatureUnit);

            LinearLayout layoutDelay = fragment.FindViewById<LinearLayout>(Resource.Id.layoutAutostart);
            EditText autoStart = fragment.FindViewById<EditText>(Resource.Id.txtAutoStart);
            EditText startAt = fragment.FindViewById<EditText>(Resource.Id.txtstartAt);


            // Loggers whose version lacks auto-start show "Unsupported" and hide the start-at row.
            if (dev.versionHasAutoStart == true)
            {
                layoutDelay.Visibility = ViewStates.Visible;
                if (dev.autoStart == true)
                {
                    autoStart.Text = "Yes";
                    startAt.Text = dev.startAt.ToString();
                }
                else
                {
                    // The start-at row stays visible only when auto-start is both supported and
                    // enabled.
                    layoutDelay.Visibility = ViewStates.Gone;
                    autoStart.Text = "No";
                }
            }
            else
            {
                autoStart.Text = "Unsupported";
                layoutDelay.Visibility = ViewStates.Gone;
            }

            // The temperature unit always comes from channel 0, so myChannelInfo must hold at
            // least one channel.
            tempUnit.Text = dev.myChannelInfo[0].channelUnit;
            // The logger reports single-use mode as "The End", so that value is shown as "Single
            // use"; other modes are shown unchanged.
            if (dev.UsageMode == "The End")
            {
                usageMode.Text = "Single use";
            }
            else
            {
                usageMode.Text = dev.UsageMode;
            }


            fragment.FindViewById<EditText>(Resource.Id.txtInterval).Text = dev.durationDay.ToString() + " Day " + dev.durationHour.ToString() + " Hour";
            fragment.FindViewById<EditText>(Resource.Id.txtMeasureInterval).Text = dev.intervalHour.ToString() + "h:" + dev.intervalMin.ToString() + "m:" + dev.intervalSec.ToString() + "s";
            fragment.FindViewById<EditText>(Resource.Id.txtStartDelay).Text = dev.startDelay.ToString() + " minute";

            EditText runMode = fragment.FindViewById<EditText>(Resource.Id.txtRunMode);
            // Formats with invariant culture, giving for example "1d.2h:3m:4s" for 1 day, 2 hours,
            // 3 minutes and 4 seconds.
            fragment.FindViewById<EditText>(Resource.Id.txtTotalRunTime).Text = dev.timeRun.ToString(@"d\d\.h\h\:m\m\:s\s", CultureInfo.InvariantCulture);
            runMode.Text = dev.runMode;
            // The reading count is taken from channel 0 only.
            fragment.FindViewById<EditText>(Resource.Id.txtNumberOfData).Text = dev.myChannelInfo[0].channelData.Count.ToString();
            //general info



            if (dev.deviceType == "PEXO-48" || dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PX48RTD")
            {
                // Only these models have quarantine figures; for all others both quarantine rows
                // are hidden.
                fragment.FindViewById<EditText>(Resource.Id.txtQuarantine).Text = dev.quarantine.ToString();
                fragment.FindViewById<EditText>(Resource.Id.txtQuarantineCounter).Text = dev.quarantineCounter.ToString();

            }
            else
            {
                // One assignment hides both quarantine rows.
                fragment.FindViewById<LinearLayout>(Resource.Id.layoutQuarantine).Visibility = fragment.FindViewById<LinearLayout>(Resource.Id.layoutTotalQuarantine).Visibility = ViewStates.Gone;
            }

            //ch1 summary
            channelInfo channelInfo1 = dev.myChannelInfo[0];
            // Channel 1 values are shown with their default ToString, without the unit suffix or
            // time format used for channel 2.
            fragment.FindViewById<EditText>(Resource.Id.txtCh1TotalSensorBreakTime).Text = channelInfo1.timesAlarm.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtCh1TotalHigh).Text = channelInfo1.timesHighAlarm.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtCh1TotalLow).Text = channelInfo1.timesLowAlarm.ToString();

            fragment.FindViewById<EditText>(Resource.Id.txtCh1HighestValue).Text = channelInfo1.highestValue.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtCh1LowestValue).Text = channelInfo1.lowestValue.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtCh1AvgValue).Text = channelInfo1.averageValue.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtCh1MedValue).Text = channelInfo1.medianValue.ToString();
            fragment.FindViewById<EditText>(Resource.Id.txtCh1MKTValue).Text = channelInfo1.mktValue.ToString();


            // These models are treated as single-channel: the second-channel block is hidden and
            // myChannelInfo[1] is never read for them.
            if (dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-41" || dev.deviceType == "PEXO33N" || dev.deviceType == "PEXO-45" || dev.deviceType == "PEXO-65")
            {
                fragment.FindViewById<LinearLayout>(Resource.Id.layout2Channel).Visibility = ViewStates.Gone;
                fragment.FindViewById<TextView>(Resource.Id.txt_summaryDeviceType).Text = "Data Information";



            }
            else
            {
                //ch2 summary
                channelInfo channelInfo2 = dev.myChannelInfo[1];
                // Channel 2 alarm figures use the same day/hour/minute/second layout as the total
                // run time.
                fragment.FindViewById<EditText>(Resource.Id.txtCh2SensorBreakTime).Text = channelInfo2.timesAlarm.ToString(@"d\d\.h\h\:m\m\:s\s", CultureInfo.InvariantCulture);
                fragment.FindViewById<EditText>(Resource.Id.txtCh2TotalUnder).Text = channelInfo2.timesLowAlarm.ToString(@"d\d\.h\h\:m\m\:s\s", CultureInfo.InvariantCulture);
                fragment.FindViewById<EditText>(Resource.Id.txtCh2TotalOver).Text = channelInfo2.timesHighAlarm.ToString(@"d\d\.h\h\:m\m\:s\s", CultureInfo.InvariantCulture);

                // The ".00" format gives two decimals with no forced leading zero, so 0.5 becomes
                // ".50" and 23.456 becomes "23.46".
                fragment.FindViewById<EditText>(Resource.Id.txtCh2HighestValue).Text = (channelInfo2.highestValue).ToString(".00") + "°" + dev.unit;
                fragment.FindViewById<EditText>(Resource.Id.txtCh2LowestValue).Text = (channelInfo2.lowestValue).ToString(".00") + "°" + dev.unit;

                fragment.FindViewById<EditText>(Resource.Id.txtCh2AvgValue).Text = (channelInfo2.averageValue).ToString(".00") + "°" + dev.unit;
                fragment.FindViewById<EditText>(Resource.Id.txtCh2MKTValue).Text = (channelInfo2.mktValue).ToString(".00") + "°" + dev.unit;
                fragment.FindViewById<EditText>(Resource.Id.txtCh2MedValue).Text = (channelInfo2.medianValue).ToString(".00") + "°" + dev.unit;
            }
            //end ch2 sum

            string devType = "";

            // Maps the model to its data capacity text; models not listed get a single space.
            if (dev.deviceType == "PX27RTD" || dev.deviceType == "PX27LN2"
            || dev.deviceType == "PX27RTD" || dev.deviceType == "PX27LN2" || dev.deviceType == "27RTDRF" || dev.deviceType == "27LN2RF")
            {
                devType = "64k data Thermistor, 64k data RTD";
            }
            else if (dev.deviceType == "PEXO33N" || dev.deviceType == "PEXO-41"
              || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO-45" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PEXO-41P")
            {
                //device use loop 8k
                devType = "8k data Thermistor";
            }
            else if (dev.deviceType == "PEXO-47" || dev.deviceType == "PEXO-48"
              || dev.deviceType == "PEXO-48N_RTD2" || dev.deviceType == "PEXO65LN")
            {
                //device use loop 8k
                devType = "8k data per channel";
            }
            else if (dev.deviceType == "PEXO-20")
            {
                devType = "32k data per channel";
            }
            else if (dev.deviceType == "27RTD8K" || dev.deviceType == "27LN28K")
            {
                //device use loop 8k
                devType = "8k data Thermistor, 8k data RTD";
            }
            else
            {
                devType = " ";
            }

            fragment.FindViewById<EditText>(Resource.Id.txtDeviceType).Text = devType;

            //Erase Logger End with Start
            bool isEndwithStart = false;
            // "Erase end with start" is Yes when the run time is longer than the set duration,
            // e.g. 2 days 5 hours gives (2*24+5)*3600 = 190800 seconds.
            if (dev.versionHasAutoStart)
            {
                if (dev.timeRun.TotalSeconds > ((dev.durationDay * 24 + dev.durationHour) * 3600))
                {
                    isEndwithStart = true;
                }
                else
                {
                    isEndwithStart = false;
                }
            }
            else
            {
                // Without auto-start, startDelay (minutes) is subtracted from that duration before
                // comparing.
                if (dev.timeRun.TotalSeconds > ((dev.durationDay * 24 + dev.durationHour) * 3600) - dev.startDelay * 60)
                {
                    isEndwithStart = true;
                }
                else
                {
                    isEndwithStart = false;
                }
            }
            if (isEndwithStart == true)
            {
                fragment.FindViewById<EditText>(Resource.Id.txtEraseEnd).Text = "Yes";
            }
            else
            {
                fragment.FindViewById<EditText>(Resource.Id.txtEraseEnd).Text = "No";
            }
            //Erase Logger End with Start


            return fragment;
        }
    }
}
