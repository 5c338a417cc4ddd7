/*
 * Reads a data logger's name, status and three settings blocks over Bluetooth LE when the screen
 * resumes, then shows them in read-only fields. Each step writes one command and records its name
 * in cmdName. The write-response handler uses that name to read the reply through the matching
 * callback. Each callback parses its reply into the shared device object and starts the next step,
 * in the order name, status, setting 1, setting 2, setting 3. The last step fills the views on the
 * UI thread and closes the progress dialog. A failed or short reply stops the chain and shows an
 * error dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Zalrorex.BLE;
using Zalrorex.BLE.Control;
using Zalrorex.BLE.Model;
using Android.Bluetooth;
using System.Linq;
using Exception = System.Exception;
namespace Zalrorex.BLE
{
    /// <summary>
    /// Portrait-only activity. Its views are bound in OnCreate, but reading starts only in
    /// OnResume, so every view exists before any callback reaches FillData.
    /// </summary>
    [Activity(Label = "General Information", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GeneralInfomationBLE : AppCompatActivity
    {
        /// <summary>
        /// The EditText fields below only display values. FillData writes them all from dev at the
        /// end of a successful read chain.
        /// </summary>
        ScrollView srView;
        EditText txtLogertype;
        EditText txtDescription;
        EditText txtSerial;
        EditText txtFirmware;
        EditText txtSettingtime;
        EditText txtConfigmode;
        EditText txtDuration;
        EditText txtDelay;
        EditText txtRunmode;
        EditText txtQuarantine;
        EditText txtInterval;
        EditText txtNtcAlarmHigh;
        EditText txtNtcAlarmLow;
        EditText txtRtdAlarmHigh;
        EditText txtRtdAlarmLow;
        EditText txtLoggerStt;
        EditText txtUnit;
        EditText txtStopkey;
        EditText txtAutoStart;
        EditText txtStartAt;

        /// <summary>
        /// Set only by setNfcForeground.
        /// </summary>
        PendingIntent mPendingIntent;
        /// <summary>
        /// Created by ShowProDialog in OnResume before the chain starts. Both OnReadSetting3 and
        /// the error dialog's OK button dereference it without a null check.
        /// </summary>
        ProgressDialog currentDialog;
        FragmentManager frmManager;
        LinearLayout lnloQuarantine;
        LinearLayout llProbe1;
        LinearLayout llProbe2;
        LinearLayout llProbe3;
        LinearLayout lnloAutoStart;
        LinearLayout lnloStartAt;
        TextView tvAmbient =null;
        MyDialogFragment dialogFragment;
        /// <summary>
        /// The connection handler is fetched again on each OnResume. The two device handlers are
        /// disposed and recreated there.
        /// </summary>
        private BluetoothConnectionHandler connectionHandler;
        private DeviceReadingHandler readingHandler;
        private DeviceWritingHandler writingHandler;
        /// <summary>
        /// Shared device object that the whole chain writes into. OnReadSetting1 replaces this
        /// reference with the object returned by GetSetting1, and FillData reads whatever it holds
        /// at the end.
        /// </summary>
        private USBDevice dev = USBDevice.GetInstance();
        /// <summary>
        /// Name of the command last written. WritingHandler_ReceivedWriteResponce switches on it to
        /// choose the reply callback, and each callback clears it. An empty or unknown name matches
        /// the default case, so no read follows.
        /// </summary>
        string cmdName = "";

        /// <summary>
        /// Command frames that the Read methods write unchanged to the write characteristic.
        /// </summary>
        byte[] bufCmdReadSetting1 = new byte[] { 0x01, 0xD0, 0x65, 0x6E, 0x64 };
        byte[] bufCmdReadSetting2 = new byte[] { 0x01, 0xD1, 0x65, 0x6E, 0x64 };
        byte[] bufCmdReadSetting3 = new byte[] { 0x01, 0xD2, 0x65, 0x6E, 0x64 };
        byte[] bufCmdReadStt = new byte[] { 0x01, 0xA7, 0x65, 0x6E, 0x64 };
        byte[] bufCmdWriteSetting = new byte[] { 0xC8, 0X00 };
        byte[] bufCmdStopLogger = new byte[] { 0x01, 0xA6, 0x65, 0x6E, 0x64 };
        byte[] bufCmdStartLogger = new byte[] { 0x04, 0x01 };
        byte[] bufCmdEraseLogger = new byte[] { 0xA0, 0x01 };
        byte[] bufCmdReadSerial = new byte[] { 0x01, 0xF1, 0x65, 0x6E, 0x64 };
        byte[] bufCmdResetMaster = new byte[] { 0x01, 0xA0, 0x65, 0x6E, 0x64 };
        byte[] bufCmdReadName = new byte[] { 0x01, 0x02, 0x65, 0x6E, 0x64 };
        byte[] bufCmdReadFirmware = new byte[] { 0x01, 0x44, 0x65, 0x6E, 0x64 };
        byte[] bufCmdEndSetting = new byte[] { 0x01, 0xFC, 0x65, 0x6E, 0x64 };
        /// <summary>
        /// Binds the views and hides the oil-threshold, oil-difference and logging-mode rows, which
        /// this screen does not use. Also relabels the alarm captions to plain High/Low.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.BleSetting);
            srView = FindViewById<ScrollView>(Resource.Id.BleSetting);

            TextView title = FindViewById<TextView>(Resource.Id.txtTitle);
            title.Text = "General Information";
            txtLogertype = FindViewById<EditText>(Resource.Id.txtLogertype);
            txtDescription = FindViewById<EditText>(Resource.Id.txtDescription);
            txtSerial = FindViewById<EditText>(Resource.Id.txtSerial);
            FindViewById<LinearLayout>(Resource.Id.lnloOilThr).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.lnloOilDiff).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.llLoggingmode).Visibility = ViewStates.Gone;
            lnloQuarantine = FindViewById<LinearLayout>(Resource.Id.llQuarantime);
            lnloAutoStart = FindViewById<LinearLayout>(Resource.Id.lnloAutoStart);
            lnloStartAt = FindViewById<LinearLayout>(Resource.Id.lnloStartAt);
            txtAutoStart = FindViewById<EditText>(Resource.Id.txtAutoStart);
            txtStartAt = FindViewById<EditText>(Resource.Id.txtStartAt);
            txtSettingtime = FindViewById<EditText>(Resource.Id.txtSettingtime);
            txtConfigmode = FindViewById<EditText>(Resource.Id.txtConfigmode);
            txtDuration = FindViewById<EditText>(Resource.Id.txtDuration);
            txtInterval = FindViewById<EditText>(Resource.Id.txtInterval);
            txtDelay = FindViewById<EditText>(Resource.Id.txtDelay);
            txtRunmode = FindViewById<EditText>(Resource.Id.txtRunmode);
            txtQuarantine = FindViewById<EditText>(Resource.Id.txtQuarantine);

            tvAmbient = FindViewById<TextView>(Resource.Id.tvAmbient);
            llProbe1 = FindViewById<LinearLayout>(Resource.Id.llProbe1);
            llProbe2 = FindViewById<LinearLayout>(Resource.Id.llProbe2);
            llProbe3 = FindViewById<LinearLayout>(Resource.Id.llProbe3);

            txtStopkey = FindViewById<EditText>(Resource.Id.txtStopkey);
            txtNtcAlarmHigh = FindViewById<EditText>(Resource.Id.txtNTCAlarmHigh);
            FindViewById<TextView>(Resource.Id.tvAmbientHigh).Text = "High alarm";
            txtNtcAlarmLow = FindViewById<EditText>(Resource.Id.txtNTCAlarmLow);
            FindViewById<TextView>(Resource.Id.tvAmbientLow).Text = "Low alarm";
            txtRtdAlarmHigh = FindViewById<EditText>(Resource.Id.txtRTDAlarmHigh);
            FindViewById<TextView>(Resource.Id.tvProbeHigh).Text = "High alarm";
            txtRtdAlarmLow = FindViewById<EditText>(Resource.Id.txtRTDAlarmLow);
            FindViewById<TextView>(Resource.Id.tvProbeLow).Text = "Low alarm";
            txtFirmware = FindViewById<EditText>(Resource.Id.txtFirmware);
            txtUnit = FindViewById<EditText>(Resource.Id.txt_unit);
            txtLoggerStt = FindViewById<EditText>(Resource.Id.txt_status);

            dialogFragment = new MyDialogFragment("To Read General Information", true);
            dialogFragment.ShowsDialog = true;
            frmManager = FragmentManager;

            SupportActionBar.Title = "General Information";
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
        /// <summary>
        /// Disposes both device handlers after the base call, so their callbacks stop once the
        /// screen is left by Back.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            readingHandler.Dispose();
            writingHandler.Dispose();
        }

        /// <summary>
        /// Copies the parsed values from dev into the views. It touches views, so it runs only on
        /// the UI thread; OnReadSetting3 calls it through RunOnUiThread after all three settings
        /// blocks are parsed.
        /// </summary>
        void FillData()
        {
            //Kiểm tra phiên bản có đọc được autostart
            if (dev.versionHasAutoStart)
            {
                // The Start-at row is shown first and hidden again below when auto-start is off,
                // so it is visible only when both flags are true.
                lnloStartAt.Visibility = ViewStates.Visible;
                if (dev.autoStart)
                {
                    txtAutoStart.Text = "Yes";
                    txtStartAt.Text = $"{dev.startAt}";
                }
                else
                {
                    txtAutoStart.Text = "No";
                    lnloStartAt.Visibility = ViewStates.Gone;

                }

            }
            else
            {
                txtAutoStart.Text = "Unsupported";
                lnloStartAt.Visibility = ViewStates.Gone;
            }
            txtLogertype.Text = dev.deviceType;
            txtDescription.Text = dev.description;
            txtSerial.Text = dev.serialNumber;
            txtSettingtime.Text = $"{dev.settingTime}";
            txtStopkey.Text = dev.stopKey;
            // Example: durationDay 3 and durationHour 5 give the text "3day  5hours".
            txtDuration.Text = $"{dev.durationDay}" + "day  " + $"{dev.durationHour}" + "hours";
            txtDelay.Text = $"{dev.startDelay}" + " minute";
            // Example: intervalHour 0, intervalMin 5 and intervalSec 30 give "0h 5m 30s".
            txtInterval.Text = $"{dev.intervalHour}" + "h " + $"{dev.intervalMin}" + "m " + $"{dev.intervalSec}" + "s";
            txtQuarantine.Text = $"{dev.quarantine}" ?? "";
            txtFirmware.Text = dev.firmwareString;
            txtLoggerStt.Text = dev.deviceStt;
            // Uses channel 0's unit. OnReadName has already created two channel entries, so index
            // 0 exists.
            txtUnit.Text = dev.myChannelInfo[0].channelUnit;
            // A usage mode of "The End" is shown as "Single use"; any other mode is shown as
            // received.
            if (dev.UsageMode == "The End")
            {
                txtConfigmode.Text = "Single use";
            }
            else
            {
                txtConfigmode.Text = dev.UsageMode;
            }
            txtRunmode.Text = dev.runMode;            

            // Channel 0 feeds the ambient/NTC alarm fields, and channel 1 feeds the probe/RTD
            // fields below.
            if (dev.myChannelInfo[0].hasAlarm)
            {
                txtNtcAlarmHigh.Text = $"{dev.myChannelInfo[0].channelHA}" + "°" + dev.unit;
                txtNtcAlarmLow.Text = $"{dev.myChannelInfo[0].channelLA}" + "°" + dev.unit;
            }
            else
            {
                txtNtcAlarmHigh.Text = "No alarm limit";
                txtNtcAlarmLow.Text = "No alarm limit";
            }

            // The probe alarm fields are set only when a second channel exists. Otherwise they
            // keep whatever text they already had.
            if (dev.myChannelInfo.Count > 1)
            {
                if (dev.myChannelInfo[1].hasAlarm)
                {
                    txtRtdAlarmHigh.Text = $"{dev.myChannelInfo[1].channelHA}" + "°" + dev.unit;
                    txtRtdAlarmLow.Text = $"{dev.myChannelInfo[1].channelLA}" + "°" + dev.unit;
                }
                else
                {
                    txtRtdAlarmHigh.Text = "No alarm limit";
                    txtRtdAlarmLow.Text = "No alarm limit";
                }
            }
            
            
            

            // This block comes after the normal filling, so when quarantine equals 255 it
            // overwrites the values just set with "Not set". Auto-start, description, serial,
            // firmware, status, stop key and config mode are left as filled.
            if (dev.quarantine == 255)
            {
                txtUnit.Text = txtRunmode.Text = txtRtdAlarmLow.Text = txtRtdAlarmHigh.Text = txtQuarantine.Text
                    = txtNtcAlarmLow.Text = txtNtcAlarmHigh.Text = txtInterval.Text = txtInterval.Text = txtDuration.Text = txtDelay.Text = txtUnit.Text = "Not set";
                txtSettingtime.Text = "Not set";
            } 
            
            // These device types show a single "Temperature alarm" group and hide the three probe
            // rows. Every other type shows the probe rows under an "Ambient alarm" caption.
            if (dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65")
            {
                tvAmbient.Text = "Temperature alarm";
                llProbe1.Visibility = llProbe2.Visibility = llProbe3.Visibility = ViewStates.Gone;
            }
            else
            {
                llProbe1.Visibility = llProbe2.Visibility = llProbe3.Visibility = ViewStates.Visible;
                tvAmbient.Text = "Ambient alarm";
            }
        }
        /// <summary>
        /// Runs when a command write is acknowledged. On success it blocks for 300–500 ms, then
        /// reads the reply from the read characteristic into the callback chosen by cmdName. On a
        /// non-success status nothing happens: no error is shown, the chain stops, and the progress
        /// dialog stays open.
        /// </summary>
        void WritingHandler_ReceivedWriteResponce(BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                switch (cmdName)
                {
                    case "ReadStatus":
                        Thread.Sleep(500);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadStatus);
                        break;
                    case "ReadSetting1":
                        Thread.Sleep(500);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadSetting1);
                        break;
                    case "ReadSetting2":
                        Thread.Sleep(500);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadSetting2);
                        break;
                    case "ReadSetting3":
                        Thread.Sleep(500);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadSetting3);
                        break;
                    case "ReadName":
                        Thread.Sleep(300);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadName);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// First step of the chain. cmdName is set before the write so it is already in place when
        /// the write response arrives.
        /// </summary>
        void ReadName()
        {
            cmdName = "ReadName";
            writingHandler.Write(bufCmdReadName, GattInfo.characterWriteThb01, true);
        }

        /// <summary>
        /// Third step, started by OnReadStatus. Its reply goes to OnReadSetting1.
        /// </summary>
        public void ReadSetting1()
        {
            cmdName = "ReadSetting1";
            writingHandler.Write(bufCmdReadSetting1, GattInfo.characterWriteThb01, true);
        }

        /// <summary>
        /// Started by OnReadSetting1. Its reply goes to OnReadSetting2.
        /// </summary>
        public void ReadSetting2()
        {
            cmdName = "ReadSetting2";
            writingHandler.Write(bufCmdReadSetting2, GattInfo.characterWriteThb01, true);
        }

        /// <summary>
        /// Started by OnReadSetting2. Its reply goes to OnReadSetting3, the last step.
        /// </summary>
        public void ReadSetting3()
        {
            cmdName = "ReadSetting3";
            writingHandler.Write(bufCmdReadSetting3, GattInfo.characterWriteThb01, true);
        }
        /// <summary>
        /// Handles the status reply. The reply must succeed and be longer than 10 bytes; the string
        /// that mFunction.ArrayToStr builds from it is stored as deviceStt. It then starts
        /// ReadSetting1.
        /// </summary>
        void OnReadStatus(byte[] data, GattStatus status)
        {
            Log.Debug("Status", $"Read status: {status}");
            Log.Debug("Status", $"Setting data lenght= {data.Length}");
            cmdName = "";
            if (status != GattStatus.Success) {ShowErrorOnUiThread("Read name faulty!");  return;}
                       
            // A reply of 10 bytes or fewer ends the chain. Its raw bytes are decoded as ASCII and
            // appended to the error text.
            if (data.Length <= 10) {ShowErrorOnUiThread("Read status faulty!" + System.Text.Encoding.ASCII.GetString(data)); return;}
                        
            dev.deviceStt = mFunction.ArrayToStr(ref data, 1, 8);
            Thread.Sleep(200);
            ReadSetting1();
                       

        }
        /// <summary>
        /// Needs at least 60 bytes. The first byte is dropped with Skip(1) before parsing, and dev
        /// is reassigned to the object GetSetting1 returns, so later steps write into that object.
        /// </summary>
        void OnReadSetting1(byte[] dataSetting, GattStatus status)
        {
            Log.Debug("Setting", $"Read Setting: {status}");
            Log.Debug("Setting", $"Setting data lenght= {dataSetting.Length}");
            cmdName = "";
            if (status != GattStatus.Success) { ShowErrorOnUiThread("Read setting 1 faulty!"); return; }
            
            if (dataSetting.Length < 60) { ShowErrorOnUiThread("Read setting 1 faulty!"); return; }

            dev = mFunction.GetSetting1(dataSetting.Skip(1).ToArray(), dev);           
            Thread.Sleep(200);
            ReadSetting2();
        }
        /// <summary>
        /// Needs at least 49 bytes. Like the other settings steps, it drops the first reply byte
        /// before parsing; here the pause comes before parsing rather than after.
        /// </summary>
        void OnReadSetting2(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status != GattStatus.Success) { ShowErrorOnUiThread("Read setting 2 faulty!"); return; }

            if (dataSetting.Length < 49) { ShowErrorOnUiThread("Read setting 2 faulty!"); return; }

            Thread.Sleep(200);
            mFunction.GetSetting2(dataSetting.Skip(1).ToArray(), dev);
            ReadSetting3();
        }

        /// <summary>
        /// Last step; needs at least 46 bytes. View updates and the dialog dismissal are posted
        /// with RunOnUiThread because Android allows view changes only on the UI thread.
        /// </summary>
        void OnReadSetting3(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status != GattStatus.Success) { ShowErrorOnUiThread("Read setting 3 faulty!"); return; }
            if (dataSetting.Length < 46) { ShowErrorOnUiThread("Read setting 3 faulty!"); return; }

            mFunction.GetSetting3(dataSetting.Skip(1).ToArray(), dev);

            RunOnUiThread(() => {
                FillData();
                if (currentDialog.IsShowing) { currentDialog.Dismiss(); }
            });
                        
        }
        /// <summary>
        /// Second step, started by OnReadName. Its reply goes to OnReadStatus.
        /// </summary>
        public void ReadStatus()
        {
            cmdName = "ReadStatus";
            writingHandler.Write(bufCmdReadStt, GattInfo.characterWriteThb01, true);
        }

        /// <summary>
        /// Handles the name reply. It checks only the status, not the reply length, before parsing.
        /// </summary>
        void OnReadName(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status != GattStatus.Success) { ShowErrorOnUiThread("Read name faulty!"); return; }

            // Replaces the channel list with two fresh entries. Later steps and FillData can then
            // index [0] and [1] whatever the list held before.
            dev.myChannelInfo = new List<channelInfo>();
            dev.myChannelInfo.Add(new channelInfo());
            dev.myChannelInfo.Add(new channelInfo());
            dev.deviceType = mFunction.ArrayToStr(ref dataSetting, 1, 7);

            // PEXO48L gets 32400 as its data maximum; every other type gets 7788.
            if (dev.deviceType == "PEXO48L") {dev.maxDataDevice = 32400; } else {  dev.maxDataDevice = 7788;}

            // Integer division: 31536000 / 7788 gives 4049, and 31536000 / 32400 gives 973.
            dev.interMax = 31536000 / dev.maxDataDevice;

            // Set to true on every read, so FillData always takes its auto-start branch after this
            // chain.
            dev.versionHasAutoStart = true;
            
            Thread.Sleep(300);
            ReadStatus();
      
        }

        /// <summary>
        /// Recreates the handlers, shows the progress dialog and, if connected, starts the read
        /// chain with ReadName. Otherwise it shows an alert whose OK button returns to the scan
        /// screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            connectionHandler = BluetoothClient.Instance.ConnectionHandler;
            // The handlers of an earlier resume stop listening before new ones are made. They are
            // kept while the screen is paused, so a read under way ends and closes its dialog.
            readingHandler?.Dispose();
            writingHandler?.Dispose();
            readingHandler = new DeviceReadingHandler(connectionHandler.GattValue, GattClientObserver.Instance);
            writingHandler = new DeviceWritingHandler(connectionHandler.GattValue, GattClientObserver.Instance);
            // The subscription must exist before ReadName, because the chain advances only through
            // this event.
            writingHandler.ReceivedWriteResponce += WritingHandler_ReceivedWriteResponce;

            // The dialog must exist before any callback checks currentDialog.IsShowing.
            ShowProDialog("Read current setting");
            Thread.Sleep(200);
            if (connectionHandler.IsConnected)
            {
                ReadName();
            }
            else
            {


                // ClearTop removes the activities above an existing DeviceScanActivity when it is
                // started. The progress dialog opened above stays behind this alert.
                Intent intent = new Intent(this, typeof(DeviceScanActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                Android.Support.V7.App.AlertDialog.Builder dialog = new Android.Support.V7.App.AlertDialog.Builder(this);
                dialog.SetTitle("Error");
                dialog.SetMessage("Disconnected by logger");
                dialog.SetCancelable(false);
                dialog.SetPositiveButton("OK", delegate {
                    StartActivity(intent);
                });
                dialog.Show();

            }
        }

        /// <summary>
        /// Each call replaces currentDialog with a new dialog that a touch outside it cannot close.
        /// </summary>
        void ShowProDialog(string message)
        {
            currentDialog = new ProgressDialog(this);
            currentDialog.SetMessage(message);
            currentDialog.SetCanceledOnTouchOutside(false);
            currentDialog.Show();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }
        /// <summary>
        /// Builds a PendingIntent that reopens this activity with SingleTop and stores it in
        /// mPendingIntent.
        /// </summary>
        public void setNfcForeground()
        {
            var intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
            mPendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);

        }

        /// <summary>
        /// Modal error alert whose OK button only closes it. It shows a dialog, so it must be
        /// called on the UI thread.
        /// </summary>
        void ShowErrorSeting(string message)
        {
            Android.Support.V7.App.AlertDialog.Builder dialog = new Android.Support.V7.App.AlertDialog.Builder(this);
            dialog.SetTitle("Error");
            dialog.SetMessage(message);
            dialog.SetCancelable(false);
            dialog.SetPositiveButton("OK", delegate
            {

            });
            dialog.Show();
        }
        /// <summary>
        /// Used by the read callbacks, which may run off the UI thread. Pressing OK also closes the
        /// progress dialog, leaving the fields with whatever text they held before.
        /// </summary>
        public void ShowErrorOnUiThread(string message)
        {
            RunOnUiThread(() => {
                Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                dialog.SetTitle("Error");
                dialog.SetMessage(message);
                dialog.SetCancelable(false);
                dialog.SetPositiveButton("OK", delegate {
                    if (currentDialog.IsShowing) { currentDialog.Dismiss(); }
                    });
                dialog.Show();
            });
            
        }

    }
}
