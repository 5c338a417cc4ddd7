/*
 * Reads a logger's stored samples over NFC as an Android AsyncTask and then opens a graph screen.
 * OnPreExecute runs first: it connects through NfcCommands and reads the device settings for the
 * shared USBDevice instance. If anything fails or there is no data, it cancels with an error
 * dialog; otherwise it builds the read command block. DoInBackground sends that block, decodes
 * 64-byte blocks into the per-channel lists in dev.myChannelInfo, trims or reorders them, sets
 * dev.startofGraph and returns true or false. OnPostExecute closes the connection, splits the run
 * and alarm durations into day/hour/minute/second fields and starts GraphActivity on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Thread = Java.Lang.Thread;

namespace Zalrorex
{
    class ReadData : AsyncTask
    {
        ProgressBar probar;
        NfcCommands nfcCmd = null;
        Activity activity;
        /// <summary>
        /// Settings, decoded samples and derived times all go into this one instance from
        /// USBDevice.GetInstance, which OnPostExecute later hands to mFunction.WriteObject.
        /// </summary>
        USBDevice dev = USBDevice.GetInstance();

        /// <summary>
        /// DoInBackground writes this before each PublishProgress, and OnProgressUpdate reads it
        /// instead of the values passed to it.
        /// </summary>
        String percent;
        Android.Nfc.Tag tag;

        TextView tvProgess;

        /// <summary>
        /// First holds the read command built at the end of OnPreExecute; each readSRAMBlock call
        /// then replaces it with the block just received.
        /// </summary>
        byte[] buf;

        public ReadData(Activity activity, Android.Nfc.Tag tag, ProgressBar pro, TextView textViewProgess)
        {
            this.probar = pro;
            this.activity = activity;
            this.tag = tag;
            this.tvProgess = textViewProgess;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            probar.Visibility = ViewStates.Visible;
            tvProgess.Visibility = ViewStates.Visible;
            tvProgess.Text = "Reading...\nPlease keep your phone close to the Logger";
            percent = "";

            // NfcCommands gets the tag and the shared device object; every command below goes
            // through this instance, and OnPostExecute closes it.
            nfcCmd = new NfcCommands(tag, dev);


            Thread.Sleep(400);
            try
            {
                // Each failure cancels the task, shows a dialog whose OK button finishes the
                // activity, and returns; a cancelled AsyncTask does not reach OnPostExecute.
                if (!nfcCmd.Connect())
                {
                    Cancel(true);
                    ShowDialog("Cannot connect to device!");
                    return;
                }
                Thread.Sleep(100);
                
                if (!nfcCmd.CheckDevice())
                {
                    Cancel(true);
                    ShowDialog("Cannot check device");
                    return;
                }

                // Which settings call follows depends on the device type group. The first group
                // gets three reads, the second gets ReadSettingPx55 after a one-second pause, and
                // any type containing "27" gets ReadSettingPexo27. Other types read no settings
                // here.
                nfcCmd.CheckNewVersion(dev.deviceType);
                if ((dev.deviceType == "PEXO-48") || (dev.deviceType == "PEXO-53rh") || (dev.deviceType == "PEXO-53A") || (dev.deviceType == "PX48RTD"))
                {
                    Thread.Sleep(100);
                    nfcCmd.ReadSetting1();
                    Thread.Sleep(100);
                    nfcCmd.ReadSetting2();
                    Thread.Sleep(100);
                    nfcCmd.ReadSetting3();
                }
                else if ((dev.deviceType == "PEXO-55A") || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65") || (dev.deviceType == "PEXO65LN"))
                {
                    Thread.Sleep(1000);
                    nfcCmd.ReadSettingPx55();
                }
                else if (dev.deviceType.Contains("27"))
                {
                    Thread.Sleep(100);
                    nfcCmd.ReadSettingPexo27();

                }
            }
            catch
            {
                Cancel(true);
                ShowDialog("Cannot connect to device!");
                return;

            }

            // A run time of exactly zero seconds, or the status string "ClockMod", ends the read
            // here with an error dialog.
            if ((dev.timeRun.TotalSeconds == 0) || (dev.deviceStt == "ClockMod"))
            {
                Cancel(true);
                ShowDialog("Device is empty data!");
                return;
            }
            // Samples are appended with Add in DoInBackground, so old values from an earlier read
            // on the shared device object must be cleared first.
            for (int j = 0; j < dev.myChannelInfo.Count; j++)
            {
                dev.myChannelInfo[j].channelData.Clear();
            }

            // The 64-byte command block has only its first three bytes set; the rest stay zero.
            // writeSRAMBlock sends it once before the blocks are read.
            buf = new byte[64];
            buf[0] = 0x01;
            buf[1] = 0xAB;
            buf[2] = 0x05;
        }
        protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
        {
            double sampleCount;
            // Example: with a run time of 3600 s at a 60 s interval, the auto-start path gives 60
            // samples. Without auto start and with a 5-minute delay, it gives (3600 − 300 − 60) /
            // 60 = 54.
            if (dev.versionHasAutoStart) sampleCount = dev.timeRun.TotalSeconds / dev.interval.TotalSeconds;
            else
                sampleCount = (dev.timeRun.TotalSeconds - dev.startDelay * 60 - dev.interval.TotalSeconds) / dev.interval.TotalSeconds;

            int size = 0;
            // If the expected count fits in the logger's capacity, only that many samples are read
            // in order. Otherwise the whole memory is read and reordered further down.
            if (sampleCount <= dev.maxDataPexo)
            {
                // Single-channel types hold 32 two-byte samples per 64-byte block, and two-channel
                // types hold 16 per channel. Example: 60 samples on a single-channel type gives 60
                // / 32 = 1 with a remainder, so 2 blocks and 64 values are read, and the extras
                // are trimmed later.
                if ((dev.deviceType.Contains("A")) || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65"))
                {
                    //PEXOA

                    size = (int)sampleCount / 32;
                    if (sampleCount % 32 != 0)
                        size += 1;
                }
                else
                {
                    //PEXO
                    size = (int)sampleCount / 16;
                    if (sampleCount % 16 != 0)
                        size += 1;
                }

                //write Start Time for Start Graphs
                if (dev.versionHasAutoStart)
                {
                    dev.startofGraph = dev.startTime;

                }
                else
                    dev.startofGraph = dev.startTime.AddSeconds(dev.interval.TotalSeconds).AddMinutes(dev.startDelay);


                // ------- Get log Data ------
                // =====Send Read Command=======
                try
                {
                    Thread.Sleep(100);
                    nfcCmd.writeSRAMBlock(buf);                //download last block of flash
                    Thread.Sleep(400);

                    // Every block is decoded two bytes at a time, passing the odd byte first and
                    // the even byte second. The value returned is divided by 10.
                    if ((dev.deviceType == "PEXO-55A") || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65"))
                    {
                        for (int i = 0; i < size; i++)
                        {
                            buf = nfcCmd.readSRAMBlock();
                            for (int j = 0; j < 64; j += 2)
                            {
                                double tmp = mFunction.getDatapx55(buf[j + 1], buf[j]);
                                dev.myChannelInfo[0].channelData.Add(tmp / 10.0);

                            }
                            //Update progress---
                            percent = (Math.Round((double)i / (double)size, 2) * 100).ToString() + "%";
                            PublishProgress(new Java.Lang.Object[] { percent });
                            Thread.Sleep(30);
                        }
                    }
                    //===== PEXO-53A =====
                    else if (dev.deviceType == "PEXO-53A")
                    {
                        for (int i = 0; i < size; i++)
                        {
                            buf = nfcCmd.readSRAMBlock();
                            for (int j = 0; j < 64; j += 2)
                            {
                                double tmp = mFunction.getData(buf[j + 1], buf[j]);
                                dev.myChannelInfo[0].channelData.Add(tmp / 10.0);
                            }
                            percent = (Math.Round((double)i / (double)size, 2) * 100).ToString() + "%";
                            PublishProgress(new Java.Lang.Object[] { percent });
                            Thread.Sleep(0);
                        }
                    }
                    // ===== 2 channel =====
                    else if (dev.deviceType == "PEXO65LN")
                    {
                        for (int i = 0; i < size; i++)
                        {
                            buf = nfcCmd.readSRAMBlock();
                            // Two-channel blocks interleave 4-byte groups: bytes 0–1 of each group
                            // go to channel 0 and bytes 2–3 go to channel 1.
                            for (int j = 0; j < 64; j += 4)
                            {
                                dev.myChannelInfo[0].channelData.Add(mFunction.getDatapx65(buf[j + 1], buf[j]) / 10.0);
                                dev.myChannelInfo[1].channelData.Add(mFunction.getDatapx65(buf[j + 3], buf[j + 2]) / 10.0);
                            }
                            //Update progress---
                            percent = (Math.Round((double)i / (double)size, 2) * 100).ToString() + "%";
                            PublishProgress(new Java.Lang.Object[] { percent });
                            Thread.Sleep(30);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < size; i++)
                        {
                            buf = nfcCmd.readSRAMBlock();
                            for (int j = 0; j < 64; j += 4)
                            {
                                // Same 4-byte interleaving as above, split into two passes:
                                // offsets 0, 4, 8… fill channel 0 and offsets 2, 6, 10… fill
                                // channel 1.
                                dev.myChannelInfo[0].channelData.Add(mFunction.getData(buf[j + 1], buf[j]) / 10.0);
                            }
                            for (int j = 2; j < 64; j += 4)
                            {
                                dev.myChannelInfo[1].channelData.Add(mFunction.getData(buf[j + 1], buf[j]) / 10.0);
                            }
                            //Update progress---
                            percent = (Math.Round((double)i / (double)size, 2) * 100).ToString() + "%";
                            PublishProgress(new Java.Lang.Object[] { percent });
                            Thread.Sleep(25);
                        }
                    }

                    // These four types end their data at the first 2455.6 when the status is
                    // "Measurem", otherwise at the first 3276.6. Channel 0 is searched first, then
                    // channel 1. Both channels are cut from that position to the end.
                    if ((dev.deviceType == "27RTDRF") || (dev.deviceType == "27LN2RF") || (dev.deviceType == "27LN28K") || (dev.deviceType == "27RTD8K"))
                    {
                        int indexpexo27 = 0;
                        if (dev.deviceStt == "Measurem")
                        {
                            // IndexOf compares doubles exactly. It matches because a raw value
                            // divided by 10.0 rounds to the same double as the literal.
                            indexpexo27 = dev.myChannelInfo[0].channelData.IndexOf(2455.6);
                            if (indexpexo27 == -1)
                                indexpexo27 = dev.myChannelInfo[1].channelData.IndexOf(2455.6);
                        }
                        else
                        {
                            indexpexo27 = dev.myChannelInfo[0].channelData.IndexOf(3276.6);
                            if (indexpexo27 == -1)
                                indexpexo27 = dev.myChannelInfo[1].channelData.IndexOf(3276.6);
                        }
                        if (indexpexo27 != -1)
                        {
                            dev.myChannelInfo[0].channelData.RemoveRange(indexpexo27, dev.myChannelInfo[0].channelData.Count - indexpexo27);
                            dev.myChannelInfo[1].channelData.RemoveRange(indexpexo27, dev.myChannelInfo[1].channelData.Count - indexpexo27);
                        }


                        // Only channel 0 is divided by 10 a second time, so its values end up at
                        // one hundredth of the decoded raw value while channel 1 stays at one
                        // tenth.
                        for (int j = 0; j < dev.myChannelInfo[0].channelData.Count; j++)
                        {
                            dev.myChannelInfo[0].channelData[j] /= 10;
                        }
                    }
                    else
                    {
                        int index = -1;
                        // The cut marker differs by type: 6143.9 for this group and 3276.7 for the
                        // rest, searched only in channel 0. Single-channel types cut just channel
                        // 0, and the others cut both channels at the same position.
                        if ((dev.deviceType == "PEXO-55A") || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65") || (dev.deviceType == "PEXO65LN"))
                            index = dev.myChannelInfo[0].channelData.IndexOf(6143.9);
                        else
                            index = dev.myChannelInfo[0].channelData.IndexOf(3276.7);

                        if (index != -1)
                        {
                            if ((dev.deviceType.Contains("A")) || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65"))
                            {
                                dev.myChannelInfo[0].channelData.RemoveRange(index, dev.myChannelInfo[0].channelData.Count - index);
                            }
                            else
                            {
                                for (int i = 0; i < 2; i++)
                                {
                                    dev.myChannelInfo[i].channelData.RemoveRange(index, dev.myChannelInfo[i].channelData.Count - index);
                                }

                            }
                        }
                    }



                    //============== DATA RECORD COMPLETE ===============================================
                    TimeSpan runningTime;
                    // Trims any trailing block padding down to the expected sample count. For
                    // example, 3600 s of running time at a 60 s interval keeps 60 samples.
                    // A logger still running has no stop time yet; its run time is used instead.
                    if (dev.stopTime == default(DateTime) || dev.stopTime == new DateTime(1, 1, 1, 1, 1, 1))
                        runningTime = dev.timeRun;
                    else if (dev.versionHasAutoStart)
                        runningTime = dev.stopTime - dev.startTime;
                    else
                        runningTime = dev.stopTime - dev.startTime.AddMinutes(dev.startDelay);

                    var dataSize = 0;

                    // This type sizes the data from timeRun; every other type uses runningTime as
                    // chosen above.
                    if (dev.deviceType == "PEXO65LN")
                        dataSize = (int)(dev.timeRun.TotalSeconds / dev.interval.TotalSeconds);
                    else
                        dataSize = (int)(runningTime.TotalSeconds / dev.interval.TotalSeconds);

                    // Channels shorter than dataSize are left unchanged.
                    for (int j = 0; j < dev.myChannelInfo.Count; j++)
                    {
                        if (dev.myChannelInfo[j].channelData.Count > dataSize)
                            dev.myChannelInfo[j].channelData.RemoveRange(dataSize, dev.myChannelInfo[j].channelData.Count - dataSize);
                    }

                    //=====================Return success ==============
                    return true;
                }
                catch (Exception e)
                {
                    // The message only goes to the console. Returning false makes OnPostExecute
                    // show the "Tag was lost" dialog.
                    Console.WriteLine(e.Message);
                    return false;

                }
            }
            else
            {
                // The whole memory is read here: capacity divided by samples per block, plus one.
                // Example: a capacity of 4000 on a single-channel type gives 4000 / 32 + 1 = 126
                // blocks.
                if ((dev.deviceType.Contains("A")) || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65"))
                {
                    //PEXOA
                    size = (int)dev.maxDataPexo / 32 + 1;

                }
                else
                {
                    //PEXO
                    size = (int)dev.maxDataPexo / 16 + 1;
                }

                try
                {
                    Thread.Sleep(100);
                    nfcCmd.writeSRAMBlock(buf);                //download last block of flash
                    Thread.Sleep(150);

                    // Every single-channel type on this path is decoded with mFunction.getData.
                    if ((dev.deviceType.Contains("A")) || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65"))
                    {
                        for (int i = 0; i < size; i++)
                        {
                            buf = nfcCmd.readSRAMBlock();
                            for (int j = 0; j < 64; j += 2)
                            {
                                dev.myChannelInfo[0].channelData.Add(mFunction.getData(buf[j + 1], buf[j]) / 10.0);
                            }
                            //Update progress---
                            percent = (Math.Round((double)i / (double)size, 2) * 100).ToString() + "%";
                            PublishProgress(new Java.Lang.Object[] { percent });
                            Thread.Sleep(30);
                        }
                    }
                    // ===== 2 channel =====
                    else
                    {
                        for (int i = 0; i < size; i++)
                        {
                            buf = nfcCmd.readSRAMBlock();
                            for (int j = 0; j < 64; j += 4)
                            {
                                dev.myChannelInfo[0].channelData.Add(mFunction.getData(buf[j + 1], buf[j]) / 10.0);
                            }
                            // Channel 1 is filled only when the device has a second channel list;
                            // otherwise the odd 2-byte groups are skipped.
                            if (dev.myChannelInfo.Count > 1)
                            {
                                for (int j = 2; j < 64; j += 4)
                                {
                                    dev.myChannelInfo[1].channelData.Add(mFunction.getData(buf[j + 1], buf[j]) / 10.0);
                                }
                            }
                            //Update progress---
                            percent = (Math.Round((double)i / (double)size, 2) * 100).ToString() + "%";
                            PublishProgress(new Java.Lang.Object[] { percent });
                            Thread.Sleep(15);
                        }
                    }
                    //============== DATA RECORD COMPLETE ===============================================
                    int index = -1;
                    // For this group, index is the first exact 3276.7 in channel 0 and is used for
                    // the rotation below. Separately, if two or more values are at least 3276.7,
                    // data is cut from the second such position. Single-channel types cut only
                    // channel 0, and others cut both channels when a second channel exists.
                    if ((dev.deviceType == "PEXO-48") || (dev.deviceType == "PEXO-53rh") || (dev.deviceType == "PEXO-53A") || (dev.deviceType == "PX48RTD"))
                    {
                        index = dev.myChannelInfo[0].channelData.IndexOf(3276.7);
                        List<int> indexList = Enumerable.Range(0, dev.myChannelInfo[0].channelData.Count).Where(i => dev.myChannelInfo[0].channelData[i] >= 3276.7).ToList();
                        if (indexList.Count >= 2)
                        {
                            if ((dev.deviceType.Contains("A")) || (dev.deviceType == "PEXO-41P") || (dev.deviceType == "PEXO-65"))
                            {
                                dev.myChannelInfo[0].channelData.RemoveRange(indexList[1], dev.myChannelInfo[0].channelData.Count - indexList[1]);
                            }
                            else
                            {
                                if (dev.myChannelInfo.Count > 1)
                                {
                                    for (int i = 0; i < 2; i++)
                                    {
                                        dev.myChannelInfo[i].channelData.RemoveRange(indexList[1], dev.myChannelInfo[i].channelData.Count - indexList[1]);
                                    }
                                }
                            }
                        }
                    }
                    else if (dev.deviceType.Contains("27"))
                    {
                        // index is the first marker, taken from channel 0 or else channel 1. If
                        // the last 2455.6 in channel 0 equals index, the last 2455.6 in channel 1
                        // is used instead. When that position is positive and differs from index,
                        // both channels are cut from it.
                        if (dev.deviceStt == "Measurem")
                        {
                            index = dev.myChannelInfo[0].channelData.IndexOf(2455.6);
                            if (index == -1)
                                index = dev.myChannelInfo[1].channelData.IndexOf(2455.6);
                        }
                        else
                        {
                            index = dev.myChannelInfo[0].channelData.IndexOf(3276.6);
                            if (index == -1)
                                index = dev.myChannelInfo[1].channelData.IndexOf(3276.6);
                        }
                        int indexLogFullMemory = dev.myChannelInfo[0].channelData.LastIndexOf(2455.6);
                        if ((index == indexLogFullMemory))
                            indexLogFullMemory = dev.myChannelInfo[1].channelData.LastIndexOf(2455.6);
                        if ((indexLogFullMemory > 0) && (indexLogFullMemory != index))
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                dev.myChannelInfo[i].channelData.RemoveRange(indexLogFullMemory, dev.myChannelInfo[i].channelData.Count - indexLogFullMemory);
                            }
                        }

                        // As on the other path, channel 0 of these types is divided by 10 again.
                        for (int j = 0; j < dev.myChannelInfo[0].channelData.Count; j++)
                        {
                            dev.myChannelInfo[0].channelData[j] /= 10;
                        }
                    }

                    // When a marker was found, the values before it move to the end and the marker
                    // itself is dropped. Example: [a, b, M, c, d] with index 2 becomes [c, d, a,
                    // b]. Channel 1 is rotated at the same index only if it has data.
                    List<double> listTemp = new List<double>();
                    if (index != -1)
                    {
                        listTemp = dev.myChannelInfo[0].channelData.GetRange(0, index);
                        dev.myChannelInfo[0].channelData.RemoveRange(0, index + 1);
                        dev.myChannelInfo[0].channelData.AddRange(listTemp);
                        if ((dev.myChannelInfo.Count > 1) && (dev.myChannelInfo[1].channelData.Count > 0))
                        {
                            listTemp.Clear();
                            listTemp = dev.myChannelInfo[1].channelData.GetRange(0, index);
                            dev.myChannelInfo[1].channelData.RemoveRange(0, index + 1);
                            dev.myChannelInfo[1].channelData.AddRange(listTemp);

                        }
                    }

                    //===================================================================================
                    //write Start Time for Start Graphs

                    if (dev.versionHasAutoStart)
                        dev.startofGraph = dev.startTime.AddSeconds(dev.timeRun.TotalSeconds).AddSeconds(-(dev.myChannelInfo[0].channelData.Count) * dev.interval.TotalSeconds);
                    else
                        dev.startofGraph = dev.startTime.AddSeconds(dev.timeRun.TotalSeconds + dev.interval.TotalSeconds).AddMinutes(dev.startDelay).AddSeconds(-(dev.myChannelInfo[0].channelData.Count) * dev.interval.TotalSeconds - dev.interval.TotalSeconds);


                    // Before returning true, startofGraph is placed count × interval before the
                    // end of the run. Example: 100 samples at 60 s put it 6000 s before startTime
                    // + timeRun; the non-auto-start formula also adds the delay.
                    return true;
                }
                catch (Exception e) {
                    Console.WriteLine(e.Message);
                    return false;
                }

            }
        }

        protected override void OnPostExecute(Java.Lang.Object result)
        {
            base.OnPostExecute(result);
            // The NFC connection is closed whatever the result.
            nfcCmd.Close();
            probar.Visibility = ViewStates.Invisible;
            tvProgess.Visibility = ViewStates.Invisible;
            // The app's version name is stored on the device object before it is written out.
            dev.Appver = activity.BaseContext.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionName;
            // DoInBackground returns a bool that is wrapped as a Java object; it is cast back
            // here.
            if ((bool)result == true)
            {
                // TimeSpan components split each duration. For example, 1 day 2 h 3 min 4 s
                // becomes 1, 2, 3, 4, with Hours below 24 and Days holding the rest.
                dev.runtimeDay = dev.timeRun.Days;
                dev.runtimeHour = dev.timeRun.Hours;
                dev.runtimeMinute = dev.timeRun.Minutes;
                dev.runtimeSecond = dev.timeRun.Seconds;
                dev.totalAlarmDay = dev.tttAlarmNtc.Days;
                dev.totalAlarmHour = dev.tttAlarmNtc.Hours;
                dev.totalAlarmMinute = dev.tttAlarmNtc.Minutes;
                dev.totalAlarmSecond = dev.tttAlarmNtc.Seconds;
                dev.belowAlarmDay = dev.lowAlarmNtc.Days;
                dev.belowAlarmHour = dev.lowAlarmNtc.Hours;
                dev.belowAlarmMinute = dev.lowAlarmNtc.Minutes;
                dev.belowAlarmSecond = dev.lowAlarmNtc.Seconds;
                mFunction.WriteObject(dev);
                Intent graphIntent = new Intent(activity, typeof(GraphActivity));
                // Request code 0; ReadNFCActivity finishes itself when this activity comes back
                // with Canceled.
                activity.StartActivityForResult(graphIntent, 0);
            }
            else
                ShowDialog("Tag was lost, Plese try again!");

        }

        protected override void OnProgressUpdate(params Java.Lang.Object[] values)
        {
            base.OnProgressUpdate(values);
            // percent comes from the field, not from values.
            tvProgess.Text = "Reading..." + percent + "\nPlease keep your phone close the Tag";
        }

        /// <summary>
        /// Posts to the UI thread, so it can be called from any thread. Pressing OK finishes the
        /// activity.
        /// </summary>
        void ShowDialog(string message)
        {
            activity.RunOnUiThread(() =>
            {
                new Android.Support.V7.App.AlertDialog.Builder(activity).SetTitle("Error").SetMessage(message).SetNegativeButton("OK", (a, b) =>
                {
                    activity.Finish();
                }).SetCancelable(true).Show();

            });

        }

        /// <summary>
        /// Cuts the list at the first 0x7F byte, unless that byte is at position 0 or absent.
        /// Example: [1, 2, 0x7F, 3] becomes [1, 2].
        /// </summary>
        void Remove7F(List<byte> list)
        {
            int n = list.IndexOf(0x7F);
            if (n > 0)
                list.RemoveRange(n, list.Count - n);
        }
    }
}
