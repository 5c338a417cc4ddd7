/*
 * Runs a step-by-step Bluetooth LE exchange with a logger and collects two channels of readings
 * into the shared USBDevice instance. Each step sets cmdName and writes a command buffer to
 * characterWriteThb01. The write-response handler then reads characterReadThb01 and passes the
 * reply to the callback that matches cmdName, and that callback starts the next step. The chain
 * reads the name, the status and settings 1 to 3, then reads data packet by packet, sending a
 * start command first when the status contains "run". Once every packet has arrived, the data is
 * trimmed, saved with mFunction.WriteObject and shown in GraphActivity; when that activity
 * returns, this one finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V7.App;
using Android.Bluetooth;
using Android.Util;
using System.Threading;

using Zalrorex.BLE.Control;
using Android.Widget;
using Android.Content;


namespace Zalrorex.BLE
{
    [Android.App.Activity(Label = "ReadDataActivity")]
    public class ReadDataBLEActivity : AppCompatActivity
    {
        /// <summary>
        /// Index of the packet currently requested; it also drives the progress percentage, and it
        /// is reset to 0 before each data pass.
        /// </summary>
        int readCount=0;
        /// <summary>
        /// Names the command whose write is outstanding; the write-response handler switches on it,
        /// and each read callback clears it before starting the next step.
        /// </summary>
        String cmdName;

        private BluetoothConnectionHandler connectionHandler;
        private DeviceReadingHandler readingHandler;
        private DeviceWritingHandler writingHandler;
        USBDevice dev;

        TextView tvProges;
        ProgressBar progressBar;

        int repeat=0;

        /// <summary>
        /// Each buffer is written whole as one command; only bufCmdReadDt is changed at run time,
        /// where ReadData overwrites its bytes 2 and 3.
        /// </summary>
        private byte[] bufCmdReadSetting1 = new byte[5] { 0x01, 0xD0, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdReadSetting2 = new byte[5] { 0x01, 0xD1, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdReadSetting3 = new byte[5] { 0x01, 0xD2, 0x65, 0x6E, 0x64 };
        
        private byte[] bufCmdReadStt = new byte[5] { 0x01, 0xA7, 0x65, 0x6E, 0x64 };
        
        private byte[] bufCmdWriteSetting = new byte[2] { 0xC8, 0x00 };
        private byte[] bufCmdStopLogger = new byte[5] { 0x01, 0xA6, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdStartLogger = new byte[2] { 0x04, 0x01 };
        private byte[] bufCmdEraseLogger = new byte[2] { 0xA0, 0x01 };
        private byte[] bufCmdReadSerial = new byte[5] { 0x01, 0xF1, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdResetMaster = new byte[5] { 0x01, 0xA0, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdReadName = new byte[5] { 0x01, 0x02, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdReadFirmware = new byte[5] { 0x01, 0x44, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdEndSetting = new byte[5] { 0x01, 0xFC, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdReadDtRun = new byte[5] { 0x01, 0xC0, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdReadDt = new byte[7] { 0x01, 0x05, 0x00, 0x00, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdStartReadDt = new byte[5] { 0x01, 0xC0, 0x65, 0x6E, 0x64 };
        private byte[] bufCmdStopReadDt = new byte[5] { 0x01, 0xC2, 0x65, 0x6E, 0x64 };

        int percentage;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.loadingtm);

            // Keeps the screen on while this activity is shown.
            this.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);

            Android.Support.V7.Widget.Toolbar toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Visibility = Android.Views.ViewStates.Gone;

            tvProges = this.FindViewById<TextView>(Resource.Id.textPercent);
            ProgressBar bar = this.FindViewById<ProgressBar>(Resource.Id.progressBar1);
            bar.Visibility = Android.Views.ViewStates.Visible;

            progressBar = this.FindViewById<ProgressBar>(Resource.Id.progressBar1);
            progressBar.Visibility = Android.Views.ViewStates.Visible;
            this.tvProges.Visibility = Android.Views.ViewStates.Visible;
            this.tvProges.Text = "Reading...";
            progressBar.Progress = 1;
            progressBar.Max = 100;
        }

        protected override void OnResume()
        {
            base.OnResume();
            InitializeBLE();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // OnResume creates new handlers and starts the flow again, so the old ones stop
            // listening here.
            this.writingHandler.Dispose();
            this.readingHandler.Dispose();
        }


        private void InitializeBLE()
        {
            // New reading and writing handlers are built on each resume over the shared
            // connection's GATT value, so the event subscription below is also renewed each time.
            this.connectionHandler = Zalrorex.BLE.Control.BluetoothClient.Instance.ConnectionHandler;

            this.readingHandler = new DeviceReadingHandler(this.connectionHandler.GattValue, GattClientObserver.Instance);
            this.writingHandler = new Zalrorex.BLE.Control.DeviceWritingHandler(connectionHandler.GattValue, GattClientObserver.Instance);

            this.writingHandler.ReceivedWriteResponce += this.WritingHandler_ReceivedWriteResponce;
            cmdName = "ReadName";

            // Blocks the calling thread for 200 ms before the connection is checked.
            Thread.Sleep(200);

            if (this.connectionHandler.IsConnected)
            {
                // Starts the chain; cmdName was set to "ReadName" just above, so the write
                // response leads to OnReadName.
                writingHandler.Write(bufCmdReadName, GattInfo.characterWriteThb01, true);
            }
            else
            {

                // ClearTop brings back an existing DeviceScanActivity and removes the activities
                // above it, including this one, once OK is pressed.
                Intent intent = new Intent(this, typeof(DeviceScanActivity));
                intent.AddFlags(ActivityFlags.ClearTop);

                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Error");
                builder.SetMessage("Disconnected by logger");
                builder.SetCancelable(false);
                builder.SetPositiveButton("OK", delegate
                {
                    StartActivity(intent);
                });
                builder.Show();
            }

        }

        private void WritingHandler_ReceivedWriteResponce(BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            // At a minimum, check for a successful request
            if (status == GattStatus.Success)
            {
                // A write that does not report success falls through with no read, so the chain
                // stops at that step. Each read waits 200 ms after the write is acknowledged.
                switch (cmdName)
                {
                    case "ReadStatus":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, OnReadStatus);
                        break;

                    case "ReadSetting1":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnReadSetting1);
                        break;

                    case "ReadSetting2":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnReadSetting2);
                        break;

                    case "ReadSetting3":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnReadSetting3);
                        break;

                    case "ReadSerial":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnReadSerial);
                        break;

                    case "ReadName":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnReadName);
                        break;

                    case "ReadData":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnReadData);
                        break;

                    case "StartReadData":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnStartReadDt);
                        break;

                    case "StopReadData":
                        Thread.Sleep(200);
                        this.readingHandler.Read(GattInfo.characterReadThb01, this.OnStopReadDt);
                        break;

                    // Clears cmdName without reading, so no callback follows an erase.
                    case "Erase":
                        cmdName = "";
                        break;
                }
            }


        }
        

        void OnReadData(byte[] data, GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                // Progress through the packets, for example readCount 25 of maxPacketPexo 100
                // gives 25.
                percentage = (int)(readCount * 100 / dev.maxPacketPexo);

                RunOnUiThread(() =>
                {
                    tvProges.Text = "Reading... " + percentage.ToString() + "%";
                    progressBar.Progress = percentage;
                });

                // Only 64-byte replies are parsed. The loop visits i = 1, 5, …, 57, which is 15
                // groups of four bytes covering indices 1 to 60, and adds 15 values to each
                // channel. Each value is mFunction.getData of the higher byte first, divided by
                // 10.0. A reply of another length adds nothing but still advances to the next
                // packet.
                if (data.Length == 64)
                {
                    for (int i = 1; i < 61; i += 4)
                    {
                        dev.myChannelInfo[0].channelData.Add(mFunction.getData(data[i + 1], data[i + 0]) / 10.0);
                        dev.myChannelInfo[1].channelData.Add(mFunction.getData(data[i + 3], data[i + 2]) / 10.0);
                    }
                }

                // Packets 0 through maxPacketPexo are requested, so maxPacketPexo + 1 packets in
                // all; the pass ends after the reply whose readCount equals maxPacketPexo.
                if (readCount < dev.maxPacketPexo)
                {
                    ReadData(++readCount);
                }
                else
                {
                    //*****************Kiem tra OF***************
                    List<int> OFpoint1 = Enumerable.Range(0, dev.myChannelInfo[0].channelData.Count).Where(i => dev.myChannelInfo[0].channelData[i] > 300).ToList();
                    // Both channels gain the same number of values per packet, so an index found
                    // in channel 0 is valid for channel 1.
                    List<int> OFpoint2 = Enumerable.Range(0, dev.myChannelInfo[1].channelData.Count).Where(i => dev.myChannelInfo[1].channelData[i] > 300).ToList();

                    // Cuts both channels at the first channel-0 value above 300. For example,
                    // channel 0 of [20.1, 301.0, 22.0] has its first hit at index 1, so both lists
                    // keep one value, and the check below then reports "Empty data!".
                    if (OFpoint1.Count > 0)
                    {

                        dev.myChannelInfo[0].channelData.RemoveRange(OFpoint1[0], dev.myChannelInfo[0].channelData.Count - OFpoint1[0]);
                        dev.myChannelInfo[1].channelData.RemoveRange(OFpoint1[0], dev.myChannelInfo[1].channelData.Count - OFpoint1[0]);
                    }

                    // At least two samples are needed to save the device and open the graph.
                    if (dev.myChannelInfo[0].channelData.Count > 1)
                    {
                        mFunction.WriteObject(dev);

                        Intent intent = new Intent(this, typeof(GraphActivity));
                        // Started for a result, so that OnActivityResult can finish this activity
                        // when the graph closes.
                        this.StartActivityForResult(intent, 0);
                    }
                    else
                    {
                        ShowErrorOnUiThread("Empty data!");
                    }

                    cmdName = "";
                    
                    // The chain ends here, so the handlers stop listening; cmdName is cleared
                    // above so that no further response is routed.
                    this.writingHandler.Dispose();
                    this.readingHandler.Dispose();

                }
            }
            else
                ReadData(readCount);

        }

        /// <summary>
        /// Stores the packet number big-endian in bytes 2 and 3, for example packet 300 gives 1 and
        /// 44. Numbers above 65535 wrap.
        /// </summary>
        private void ReadData(int packet)
        {
            // Every helper sets cmdName before calling Write, because the response handler reads
            // it to pick the follow-up read; setting it afterwards could let a quick response see
            // the previous value.
            cmdName = "ReadData";
            bufCmdReadDt[2] = (byte)(packet / 256);
            bufCmdReadDt[3] = (byte)(packet % 256);
            this.writingHandler.Write(bufCmdReadDt, GattInfo.characterWriteThb01, true);
            // Each command helper blocks its caller for 10 ms after the write.
            Thread.Sleep(10);
        }

        private void StartReadData()
        {
            cmdName = "StartReadData";
            this.writingHandler.Write(bufCmdStartReadDt, GattInfo.characterWriteThb01, true);
            Thread.Sleep(10);
        }
        private void StopReadData()
        {
            cmdName = "StopReadData";
            this.writingHandler.Write(bufCmdStopReadDt, GattInfo.characterWriteThb01, true);
            Thread.Sleep(10);
        }

        private void ReadName()
        {
            cmdName = "ReadName";
            this.writingHandler.Write(bufCmdReadName, GattInfo.characterWriteThb01, true);
            Thread.Sleep(10);
        }

        public void ReadSetting1()
        {
            cmdName = "ReadSetting1";
            this.writingHandler.Write(bufCmdReadSetting1, GattInfo.characterWriteThb01, true);
            Thread.Sleep(10);
        }
        public void ReadSetting2()
        {
            cmdName = "ReadSetting2";
            this.writingHandler.Write(bufCmdReadSetting2, GattInfo.characterWriteThb01, true);
            Thread.Sleep(10);
        }

        public void ReadSetting3()
        {
            cmdName = "ReadSetting3";
            this.writingHandler.Write(bufCmdReadSetting3, GattInfo.characterWriteThb01, true);
            Thread.Sleep(10);
        }
        /// <summary>
        /// Third step of the chain. It stores the status text that OnReadSetting3 later searches
        /// for "stop" or "run", then moves on to setting 1.
        /// </summary>
        void OnReadStatus(byte[] data, GattStatus status)
        {
            Android.Util.Log.Debug("Status", "Read status: " + status.ToString());
            Android.Util.Log.Debug("Status", "Setting data lenght= " + data.Length.ToString());
            cmdName = "";
            if (status == GattStatus.Success)
            {
                // The reply is converted with ArrayToStr, starting at index 1.
                dev.deviceStt = mFunction.ArrayToStr(ref data, 1, 8);
                Thread.Sleep(10);
                RunOnUiThread(() => {
                    Toast.MakeText(this, "Logger: " + dev.deviceStt, ToastLength.Short).Show();
                });

                ReadSetting1();
            }
            else
                ShowErrorOnUiThread("Read status error!");
        }
        /// <summary>
        /// First callback of the chain. It resets the singleton device to two empty channel lists,
        /// so each pass starts with no old samples. It then records the device type and asks for
        /// the status.
        /// </summary>
        void OnReadName(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                dev = USBDevice.GetInstance();
                dev.myChannelInfo = new List<channelInfo>();
                dev.myChannelInfo.Add(new channelInfo());
                dev.myChannelInfo.Add(new channelInfo());

                dev.myChannelInfo[0].channelData = new List<double>();
                dev.myChannelInfo[1].channelData = new List<double>();

                dev.deviceType = mFunction.ArrayToStr(ref dataSetting, 1, 7);
                Android.Util.Log.Debug("Setting", "Setting data lenght= " + dataSetting.Length.ToString());

                ReadStatus();
            }
            else
                ShowErrorOnUiThread("Read name error!");
        }

        

        /// <summary>
        /// After the start command, a 12-byte reply begins the packet reads from 0. Any other
        /// length re-reads setting 3, which, with the stored status unchanged, sends the start
        /// command again until a 12-byte reply arrives.
        /// </summary>
        void OnStartReadDt(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (dataSetting.Length == 12)
                {
                    readCount = 0;
                    ReadData(0);
                }
                else
                    ReadSetting3();
            }
            else
                ShowErrorOnUiThread("Cannot start read data");

            
        }

        /// <summary>
        /// Only ends the chain; nothing follows a stop command.
        /// </summary>
        void OnStopReadDt(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
        }

        /// <summary>
        /// Second step of the chain. It needs more than 59 bytes and drops the first byte before
        /// parsing, so a 60-byte reply passes 59 bytes to GetSetting1.
        /// </summary>
        void OnReadSetting1(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            Android.Util.Log.Debug("Setting", "Read Setting: " + status.ToString());
            Android.Util.Log.Debug("Setting", "Setting data lenght= " + dataSetting.Length.ToString());

            if (status == GattStatus.Success)
            {
                if (dataSetting.Length > 59)
                {

                    mFunction.GetSetting1(dataSetting.Skip(1).ToArray(), dev);
                    ReadSetting2();
                }
                else
                    ShowErrorOnUiThread("Read Setting 1 error!");

            }
            else
                ShowErrorOnUiThread("Read Setting 1 error!");
        }


        public void ReadStatus()
        {
            cmdName = "ReadStatus";
            this.writingHandler.Write(bufCmdReadStt, GattInfo.characterWriteThb01, true);
            Thread.Sleep(10);
        }

        /// <summary>
        /// Needs more than 48 bytes; the first byte is skipped before GetSetting2 parses the rest
        /// into dev.
        /// </summary>
        void OnReadSetting2(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {

                if (dataSetting.Length > 48)
                {
                    mFunction.GetSetting2(dataSetting.Skip(1).ToArray(), dev);
                    ReadSetting3();
                }
                else
                    ShowErrorOnUiThread("Read Setting 2 error!");
            }
            else
                ShowErrorOnUiThread("Read Setting 2 error!");
        }

        /// <summary>
        /// Last settings step. It needs more than 45 bytes and uses the stored status to choose how
        /// data is read. If the status contains "stop", packets are read directly from 0. If it
        /// contains "run", a start command is sent first. Otherwise an error is shown and the chain
        /// ends.
        /// </summary>
        void OnReadSetting3(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (dataSetting.Length > 45) 
                { 
                    mFunction.GetSetting3(dataSetting.Skip(1).ToArray(), dev);
                    repeat = 0;
                    Thread.Sleep(100);

                    // "stop" is checked first, so a status containing both words takes the direct
                    // read path.
                    if (dev.deviceStt.Contains("stop"))
                    {
                        readCount = 0;

                        Thread.Sleep(300);
                        ReadData(0);

                    }
                    else if (dev.deviceStt.Contains("run"))
                    {
                        StartReadData();
                    }
                    else
                    {
                        ShowErrorOnUiThread("Device is empty data");
                    }
                }
                else
                    ShowErrorOnUiThread("Read Setting 3 error!");
            }
            else
                ShowErrorOnUiThread("Read Setting 3 error!");
        }

        /// <summary>
        /// The dialog is built on the calling thread and only shown on the UI thread; OK triggers
        /// back navigation.
        /// </summary>
        private void ShowAlertError(string message)
        {
            Android.Support.V7.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetCancelable(false);
            builder.SetPositiveButton("OK", delegate
            {
                this.OnBackPressed();
            });

            RunOnUiThread(() =>
            {
                builder.Show();
            });
        }

        /// <summary>
        /// The dialog is built and shown inside RunOnUiThread, so the read callbacks can call this;
        /// OK only closes the dialog and leaves the activity open.
        /// </summary>
        public void ShowErrorOnUiThread(string message)
        {
            RunOnUiThread(() =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Error");
                builder.SetMessage(message);
                builder.SetCancelable(false);
                builder.SetPositiveButton("OK", delegate
                {
                });
                builder.Show();

            });
        }

        /// <summary>
        /// Only refreshes dev from the singleton and logs the reply length; nothing is stored and
        /// no next step is started.
        /// </summary>
        void OnReadSerial(byte[] dataSetting, GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                dev = USBDevice.GetInstance();
                Android.Util.Log.Debug("Setting", "Setting data lenght= " + dataSetting.Length.ToString());
            }
        }

        /// <summary>
        /// Like OnReadSerial, this only refreshes dev and logs the length, without continuing the
        /// chain.
        /// </summary>
        void OnReadFW(byte[] dataSetting, GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                dev = USBDevice.GetInstance();
                Android.Util.Log.Debug("Setting", "Setting data lenght= " + dataSetting.Length.ToString());
            }
        }
        
        /// <summary>
        /// Any result from GraphActivity closes this screen, whatever the request or result code.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            this.Finish();
        }
        
    }
}
