/*
 * Reads a Bluetooth data logger's configuration into a form and writes an edited configuration
 * back to it. Every exchange is a write to one GATT characteristic followed by a read of another.
 * Each command method stores its name in the static cmdName before writing.
 * WritingHandler_ReceivedWriteResponce uses that name to pick the reply callback, and each
 * callback clears the name and starts the next command. Reading runs name, status and then three
 * settings frames, and ends in FillData; writing runs a master reset, two settings frames and an
 * end command. The shared USBDevice instance carries the parsed settings and the per-type record
 * capacity between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Zalrorex.BLE.Control;
using Android.Nfc;
using Android.Text;
using Android.Support.V7.App;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Nfc.Tech;
using Java.Util;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Zalrorex.BLE
{
    /// <summary>
    /// Portrait-only activity that holds the settings form together with the Bluetooth command
    /// chains that fill it from the logger and send it back.
    /// </summary>
    [Activity(Label = "Setting", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingBLECActivity : AppCompatActivity
    {
        /// <summary>
        /// Shared settings object from USBDevice.GetInstance. OnReadName, FillData and
        /// BtnWrite_Click fetch it again, and the read callbacks parse replies into it.
        /// </summary>
        private USBDevice dev = USBDevice.GetInstance();
        private EditText txtLogerType;
        private EditText txtDuraDay, txtDuraHour;
        private EditText txtInterHour, txtInterMin, txtInterSec;
        private EditText txtDescription, txtQuarantine;
        private Spinner spnTimzone, spnDelay;
        private RadioGroup rdgUnit, rdgStopkey, rdgContinous, rdgAutoStart;
        private RadioButton rdbNoAuto, rdbDegC, rdbDegF, rdbNoContinueM, rdbNoStopKey;
        /// <summary>
        /// Static, so it outlives this screen. It names the command whose write is in flight and is
        /// the only link between a write acknowledgement and the callback that reads the reply. An
        /// empty value makes WritingHandler_ReceivedWriteResponce ignore the acknowledgement.
        /// </summary>
        public static string cmdName { get; set; }
        private CheckBox ckbNtc, ckbRtd;
        private EditText txtHighNtc, txtLowNtc, txtHighProbe, txtLowProbe;
        private Button btnWrite, btnStop, btnRead;
        private TextView tvStatus, tvUnitNtc1, tvUnitNtc2, tvUnitRtd1, tvUnitRtd2, tvAbientAlarm;
        /// <summary>
        /// True while code rather than the user rewrites the duration and interval fields. The
        /// AfterTextChanged handlers then skip recomputing; without it each programmatic Text
        /// assignment would start setDuration again.
        /// </summary>
        private bool changedByMe = false;
        private LinearLayout lnlHumid1, lnlHumid2, lnlHumid3, lnloContiniu, lnloDelay27, lnloDelay48, lnloQuarantine, lnlTemp14;
        private TextView tvHighTem;
        private EditText txtDelayDay, txtDelayHour, txtDelayMin;
        private TextView tvHighHum;
        private bool changingDuration = false, changingInterval = false;

        /// <summary>
        /// Binds the views and installs input range filters and event handlers. The Bluetooth
        /// handlers are built later in OnResume, which also starts the first read.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Create your application here
            SetContentView(Resource.Layout.setting_blec);
            SetTheme(0);
            // Keeps the soft keyboard closed when the form opens; BtnRead_Click and BtnWrite_Click
            // set the same mode again.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            // pd is prepared here as a non-cancelable progress dialog, but the command chains show
            // and dismiss currentDialog from ShowDialog instead.
            pd = new ProgressDialog(this);
            pd.SetCancelable(false);
            pd.SetCanceledOnTouchOutside(false);
            // Gets the device's default NFC adapter, then builds the pending intent that points
            // back at this activity.
            mAdapter = NfcAdapter.GetDefaultAdapter(this);
            setNfcForeground();
            
            scrollViewSetting = FindViewById<ScrollView>(Resource.Id.scrolViewSetting);

            txtLogerType = FindViewById<EditText>(Resource.Id.txtLoggerType);
            txtDescription = FindViewById<EditText>(Resource.Id.txtDescription);
            spnTimzone = FindViewById<Spinner>(Resource.Id.spnTimzone);
            rdgUnit = FindViewById<RadioGroup>(Resource.Id.rdgUnit);
            rdbDegC = FindViewById<RadioButton>(Resource.Id.rdbMetric);
            rdbDegF = FindViewById<RadioButton>(Resource.Id.rdbImperial);
            rdbNoContinueM = FindViewById<RadioButton>(Resource.Id.rdbNoContinous);
            rdbNoStopKey = FindViewById<RadioButton>(Resource.Id.rdbNoStopkey);
            rdgStopkey = FindViewById<RadioGroup>(Resource.Id.rdgStopKey);
            rdgContinous = FindViewById<RadioGroup>(Resource.Id.rdgContinuous);
            rdgAutoStart = FindViewById<RadioGroup>(Resource.Id.rdgAutoStart);
            rdbNoAuto = FindViewById<RadioButton>(Resource.Id.rdbNoAuto);
            // Subscribed before FillData runs, so the Check calls in FillData also show or hide
            // the start-time row through this handler.
            rdgAutoStart.CheckedChange += RdgAutoStart_CheckedChange;
            

            spnDelay = FindViewById<Spinner>(Resource.Id.spnDelay);

            txtQuarantine = FindViewById<EditText>(Resource.Id.txtQuarantine);
            // Quarantine accepts 0–99, which fits the single byte that WriteSetting1 puts it in.
            txtQuarantine.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "99") });
            txtDuraDay = FindViewById<EditText>(Resource.Id.txtDuraDay);
            // Duration days are limited to 0–365. WriteSetting1 splits this value in decimal
            // across two bytes.
            txtDuraDay.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "365") });
            txtDuraHour = FindViewById<EditText>(Resource.Id.txtDuraHour);
            txtDuraHour.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });
            txtInterHour = FindViewById<EditText>(Resource.Id.txtInterHour);
            // Each interval field takes 0–59. setDuration combines the three fields into one count
            // of seconds.
            txtInterHour.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });
            txtInterMin = FindViewById<EditText>(Resource.Id.txtInterMin);
            txtInterMin.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });
            txtInterSec = FindViewById<EditText>(Resource.Id.txtInterSec);
            txtInterSec.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });
            ckbNtc = FindViewById<CheckBox>(Resource.Id.ckbHighNtc);
            txtHighNtc = FindViewById<EditText>(Resource.Id.txtHighNtc);
            txtLowNtc = FindViewById<EditText>(Resource.Id.txtLowNtc);
            ckbRtd = FindViewById<CheckBox>(Resource.Id.ckbHighProbe);
            txtHighProbe = FindViewById<EditText>(Resource.Id.txtHighProbe);
            txtLowProbe = FindViewById<EditText>(Resource.Id.txtLowProbe);
            btnWrite = FindViewById<Button>(Resource.Id.btnWrite);
            btnStop = FindViewById<Button>(Resource.Id.btnStop);
            btnRead = FindViewById<Button>(Resource.Id.btnRead);
            tvUnitNtc1 = FindViewById<TextView>(Resource.Id.tvUnitHighNtc);
            tvUnitNtc2 = FindViewById<TextView>(Resource.Id.tvUnitLowNtc);
            tvUnitRtd1 = FindViewById<TextView>(Resource.Id.tvUnitHighHum);
            tvUnitRtd2 = FindViewById<TextView>(Resource.Id.tvUnitLowHum);
            tvStatus = FindViewById<TextView>(Resource.Id.tvStatus);
            tvAbientAlarm = FindViewById<TextView>(Resource.Id.tvAbientAlarm);
            lnlTemp14 = FindViewById<LinearLayout>(Resource.Id.lnlTemp14);
            tvHighTem = FindViewById<TextView>(Resource.Id.tvHighTem);

            lnlHumid1 = FindViewById<LinearLayout>(Resource.Id.lnlHumid1);
            lnlHumid2 = FindViewById<LinearLayout>(Resource.Id.lnlHumid2);
            lnlHumid3 = FindViewById<LinearLayout>(Resource.Id.lnlHumid3);
            tvHighHum = FindViewById<TextView>(Resource.Id.tvHighHum);
            
           
            lnloDelay48 = FindViewById<LinearLayout>(Resource.Id.lnlDelayContain48);
            lnloDelay27 = FindViewById<LinearLayout>(Resource.Id.lnlDelayContain27);
            txtDelayDay = FindViewById<EditText>(Resource.Id.txtDelayDay);
            txtDelayHour = FindViewById<EditText>(Resource.Id.txtDelayHour);
            txtDelayMin = FindViewById<EditText>(Resource.Id.txtDelayMin);

            lnloQuarantine = FindViewById<LinearLayout>(Resource.Id.lnlQuarantineContain);
            lnloContiniu = FindViewById<LinearLayout>(Resource.Id.lnlContinueContain);

            // The start date and time fields open picker dialogs on tap, and the chosen values are
            // kept in datetimePicker.
            tvDate = FindViewById<EditText>(Resource.Id.TvDate);
            tvDate.Click += TvDate_Click;

            tvTime = FindViewById<EditText>(Resource.Id.TvTime);
            tvTime.Click += TvTime_Click;

            layoutStart = FindViewById<LinearLayout>(Resource.Id.layoutStart);


            //Timezone
            var adapter = new ArrayAdapter<MyTimeZone>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, MyTimeZone.ListTimeZone);
            // The spinner lists MyTimeZone.ListTimeZone in order, so a selected position indexes
            // straight back into that list in SpnTimzone_ItemSelected.
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnTimzone.Adapter = adapter;
            spnTimzone.ItemSelected += SpnTimzone_ItemSelected;

            //Delay
            var adapter_spn = ArrayAdapter.CreateFromResource(this, Resource.Array.delay, Android.Resource.Layout.SimpleSpinnerItem);
            // Delay choices come from a string-array resource. FillData selects an item by
            // matching its text, and WriteSetting1 parses the selected text as a byte.
            adapter_spn.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnDelay.Adapter = adapter_spn;


            // A checked box means that alarm is off. The handlers hide the alarm fields, and the
            // write methods send a fixed placeholder instead of the typed limits.
            ckbNtc.CheckedChange += CkbTemp_CheckedChange;
            ckbRtd.CheckedChange += CkbHumid_CheckedChange;

            btnStop.Click += BtnStop_Click;
            btnWrite.Click += BtnWrite_Click;
            btnRead.Click += BtnRead_Click;

            #region Event handle
            // Editing a duration field calls setInterval and editing an interval field calls
            // setDuration. Both are bounded by dev.maxDataDevice.
            txtDuraDay.AfterTextChanged += TxtDuraDay_AfterTextChanged;
            txtDuraHour.AfterTextChanged += TxtDuraHour_AfterTextChanged;
            txtInterHour.AfterTextChanged += TxtInterHour_AfterTextChanged;
            txtInterMin.AfterTextChanged += TxtInterMin_AfterTextChanged;
            txtInterSec.AfterTextChanged += TxtInterSec_AfterTextChanged;

            // Both unit buttons get a handler. Switching units fires both of them, and they set
            // identical labels and filters, so the order doesn't matter.
            rdbDegC.CheckedChange += RdbDegC_CheckedChange;
            rdbDegF.CheckedChange += RdbDegF_CheckedChange;

            #endregion
        }

        /// <summary>
        /// Leaving by Back disposes both Bluetooth handlers and clears the static cmdName, so no
        /// command name is left behind for the next screen.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            readingHandler.Dispose();
            writingHandler.Dispose();
            cmdName = "";
        }


        /// <summary>
        /// Only logs. The handlers are disposed in OnBackPressed or replaced on the next OnResume.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Console.WriteLine("On destroy");
        }

        /// <summary>
        /// Creates a fresh progress dialog on the UI thread and keeps it in currentDialog.
        /// OnReadSetting3, OnStopLogger, OnEndSetting and the OK button of ShowErrorOnUiThread
        /// dismiss it. Each call replaces the reference, so only the latest dialog can be closed
        /// through it.
        /// </summary>
        void ShowDialog(string message)
        {
            RunOnUiThread(() =>
            {
                currentDialog = new Android.App.ProgressDialog(this);
                currentDialog.SetMessage(message);
                currentDialog.SetCanceledOnTouchOutside(false);
                currentDialog.Show();
            });
        }
        Android.App.ProgressDialog pd;
        /// <summary>
        /// Current clock in the selected time zone. It is refreshed before each use by the picker
        /// handlers, WriteSetting1 and BtnWrite_Click.
        /// </summary>
        DateTime dtnow;
        /// <summary>
        /// Chosen auto-start moment. The date picker replaces only its date and the time picker
        /// only its hour and minute; WriteSetting2 sends it in bytes 47–52.
        /// </summary>
        DateTime datetimePicker;
        Android.App.ProgressDialog progressBar;
        /// <summary>
        /// Scratch values for validation in BtnWrite_Click. max is also used only to test that the
        /// quarantine text parses as a byte.
        /// </summary>
        double max;
        double min;
        string oldDevice;
        /// <summary>
        /// Last duration in seconds and its split into whole days and hours. Both setDuration and
        /// BtnWrite_Click rewrite them.
        /// </summary>
        double duration;
        double duraDay;
        double duraHour;
        int interval;
        /// <summary>
        /// Created in OnResume. readingHandler reads the reply characteristic into a callback,
        /// writingHandler sends command frames and raises ReceivedWriteResponce, and
        /// connectionHandler reports whether the link is up.
        /// </summary>
        DeviceReadingHandler readingHandler;
        DeviceWritingHandler writingHandler;
        BluetoothConnectionHandler connectionHandler;
        Android.App.ProgressDialog currentDialog;


        ScrollView scrollViewSetting;
        /// <summary>
        /// Every command method follows the same two steps: store the command name, then write a
        /// fixed frame to the write characteristic. The reply is fetched only after the write is
        /// acknowledged; for this command OnReadSerial just logs its length.
        /// </summary>
        public void ReadSerial()
        {
            cmdName = "ReadSerial";
            writingHandler.Write(bufCmdReadSerial, GattInfo.characterWriteThb01, true);
            // Blocks the calling thread for 10 ms after queuing the write.
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// First step of the write chain. OnMasterReset continues with WriteSetting1 unless the
        /// logger reports single use.
        /// </summary>
        void MasterRest()
        {
            cmdName = "MasterReset";
            writingHandler.Write(bufCmdResetMaster, GattInfo.characterWriteThb01, true);
        }
        /// <summary>
        /// Second step of the read chain, started from OnReadName. OnReadStatus stores the status
        /// text and moves on to ReadSetting1.
        /// </summary>
        public void ReadStatus()
        {
            cmdName = "ReadStatus";
            writingHandler.Write(bufCmdReadStt, GattInfo.characterWriteThb01, true);
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Called only from the confirmation in BtnStop_Click. OnStopLogger checks the reply.
        /// </summary>
        void StopLogger()
        {

            cmdName = "StopLogger";
            writingHandler.Write(bufCmdStopLogger, GattInfo.characterWriteThb01, true);
        }

        void WriteSerial()
        {
            cmdName = "WriteSerial";
            writingHandler.Write(bufCmdReadStt, GattInfo.characterWriteThb01, true);
            System.Threading.Thread.Sleep(10);
        }

        void ConfigSingleMultiple(bool singleUse)
        {
            cmdName = "ConfigMulti";
            byte[] bufCmdMultiSingle = new byte[] { 1, 169, 238, 238, 101, 110, 100 };
            if (singleUse)
            {
                bufCmdMultiSingle[2] = 0x11;
                bufCmdMultiSingle[3] = 0x11;
            }
            writingHandler.Write(bufCmdMultiSingle, GattInfo.characterWriteThb01, true);
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Last command of the write chain. It is sent once the second settings frame is answered
        /// with write_ok, and OnEndSetting reports the result.
        /// </summary>
        void WriteEndSetting()
        {
            cmdName = "EndSetting";
            writingHandler.Write(bufCmdEndSetting, GattInfo.characterWriteThb01, true);
        }

        /// <summary>
        /// First step of the read chain. Its reply sets the device type and the record capacity
        /// that the later steps and the duration math depend on.
        /// </summary>
        void ReadName()
        {
            cmdName = "ReadName";
            writingHandler.Write(bufCmdReadName, GattInfo.characterWriteThb01, true);
            System.Threading.Thread.Sleep(10);
        }



        /// <summary>
        /// Settings arrive in three frames that are requested one after another. Each reply
        /// callback starts the next request only when its status is Success.
        /// </summary>
        public void ReadSetting1()
        {
            cmdName = "ReadSetting1";
            writingHandler.Write(bufCmdReadSetting1, GattInfo.characterWriteThb01, true);
            System.Threading.Thread.Sleep(10);
        }

        public void ReadSetting2()
        {
            cmdName = "ReadSetting2";
            writingHandler.Write(bufCmdReadSetting2, GattInfo.characterWriteThb01, true);
            System.Threading.Thread.Sleep(10);
        }
        public void ReadSetting3()
        {
            cmdName = "ReadSetting3";
            writingHandler.Write(bufCmdReadSetting3, GattInfo.characterWriteThb01, true);
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// A Success reply shorter than 10 bytes counts as a failure and is shown as ASCII text.
        /// Otherwise bytes 1–8 become dev.deviceStt, which FillData and BtnWrite_Click later test
        /// for running and stopped states.
        /// </summary>
        void OnReadStatus(byte[] data, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (data.Length < 10)
                {
                    ShowErrorOnUiThread("Read status fail!  " + Encoding.ASCII.GetString(data));
                    return;
                }
                dev.deviceStt = mFunction.ArrayToStr(ref data, 1, 8);
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Logger: " + dev.deviceStt, ToastLength.Short).Show();
                });
                // Short pause on the callback thread before the next request goes out.
                Thread.Sleep(10);
                ReadSetting1();
            }
            else
            {
                // On a failed status the chain ends here with a toast and no further request.
                RunOnUiThread(() => { Toast.MakeText(this, "Read Setting fail", ToastLength.Short).Show(); });
            }


        }

        /// <summary>
        /// The first byte of each settings reply is dropped before parsing. A reply of 59 bytes or
        /// fewer is not parsed, but the chain still moves on to the second frame. A failed status
        /// ends the chain without a message.
        /// </summary>
        void OnReadSetting1(byte[] dataSetting, GattStatus status)
        {
            Log.Debug("Setting", "Read Setting: " + status.ToString());
            Log.Debug("Setting", "Setting data lenght= " + dataSetting.Length);
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (dataSetting.Length > 59)
                {
                    mFunction.GetSetting1(dataSetting.Skip(1).ToArray(), dev);
                }
                ReadSetting2();
            }
        }

        /// <summary>
        /// Same pattern as the first frame, with a 48-byte threshold; the chain then moves on to
        /// the third frame.
        /// </summary>
        void OnReadSetting2(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (dataSetting.Length > 48)
                {
                    mFunction.GetSetting2(dataSetting.Skip(1).ToArray(), dev);
                }

                ReadSetting3();
            }
        }
        /// <summary>
        /// Last step of the read chain. Parsed values reach the form through FillData on the UI
        /// thread, and only then does the progress dialog close.
        /// </summary>
        void OnReadSetting3(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                // FillData runs only when the third reply is long enough. Otherwise the error
                // dialog's OK button closes the progress dialog.
                if (dataSetting.Length > 45)
                {
                    mFunction.GetSetting3(dataSetting.Skip(1).ToArray(), dev);
                    RunOnUiThread(() =>
                    {
                        FillData();

                        if (currentDialog.IsShowing)
                            currentDialog.Dismiss();
                    });
                }
                else
                    ShowErrorOnUiThread("Read setting 3 fail!  " + Encoding.ASCII.GetString(dataSetting));
            }
        }
        /// <summary>
        /// Routes each write acknowledgement by the current cmdName. For a known command it waits
        /// 200 ms and then reads the reply characteristic with the matching callback. A failed
        /// write status, an empty name or a name with no case stops here, so no reply is read and
        /// the chain halts.
        /// </summary>
        void WritingHandler_ReceivedWriteResponce(BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                Console.WriteLine("CmdName: " + cmdName);
                switch (cmdName)
                {
                    case "ReadStatus":
                        // The same 200 ms wait on the callback thread precedes every reply read
                        // below.
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadStatus);
                        break;
                    case "ReadSetting1":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadSetting1);
                        break;
                    case "ReadSetting2":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadSetting2);
                        break;
                    case "ReadSetting3":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadSetting3);
                        break;
                    case "ReadSerial":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadSerial);
                        break;
                    case "ReadName":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnReadName);
                        break;
                    case "WriteSetting1":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnWriteSetting1);
                        break;
                    case "WriteSetting2":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnWriteSetting2);
                        break;
                    case "EndSetting":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnEndSetting);
                        break;
                    case "StopLogger":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnStopLogger);
                        break;
                    case "MasterReset":
                        Thread.Sleep(200);
                        readingHandler.Read(GattInfo.characterReadThb01, OnMasterReset);
                        break;
                    // Erase only clears the name; no reply is read for it.
                    case "Erase":
                        cmdName = "";
                        break;
                }
            }
        }

        /// <summary>
        /// Needs at least 8 bytes, because bytes 1–7 are taken as the device type. Unlike the other
        /// callbacks it doesn't clear cmdName itself, since ReadStatus overwrites it.
        /// </summary>
        void OnReadName(byte[] dataSetting, GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                if (dataSetting.Length < 8)
                {
                    ShowErrorOnUiThread("Read name fail!  " + Encoding.ASCII.GetString(dataSetting));
                    return;
                }
                // Starts a fresh channel list with two entries, because FillData reads
                // myChannelInfo[0] and myChannelInfo[1].
                dev = USBDevice.GetInstance();
                dev.myChannelInfo = new List<channelInfo>();
                dev.myChannelInfo.Add(new channelInfo());
                dev.myChannelInfo.Add(new channelInfo());
                dev.deviceType = mFunction.ArrayToStr(ref dataSetting, 1, 7);
                // One device type gets 32400 records and every other type gets 7788. interMax is
                // the whole-number quotient of 31536000 by that count: 31536000 / 7788 = 4049 and
                // 31536000 / 32400 = 973. setDuration caps the interval at that value.
                if (dev.deviceType.Equals("PEXO48L"))
                {
                    dev.maxDataDevice = 32400;
                }
                else
                    dev.maxDataDevice = 7788;
                dev.interMax = (31536000 / dev.maxDataDevice);
                // Every logger read here is marked as supporting auto-start. FillData then shows
                // the auto-start choice, and BtnWrite_Click checks the start time whenever
                // auto-start is chosen.
                dev.versionHasAutoStart = true;
                Log.Debug("Setting", "Setting data lenght= " + dataSetting.Length);
                ReadStatus();

            }
        }
        /// <summary>
        /// Logs the reply length on success and starts no further command, so the chain ends here.
        /// </summary>
        void OnReadSerial(byte[] dataSetting, GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                Log.Debug("Setting", "Setting data lenght= " + dataSetting.Length);
            }

        }
        /// <summary>
        /// Reply bytes 1–8 decide the next step: write_ok sends the second frame, writeerr reports
        /// an error, and any other text asks for a master reset. Replies under 10 bytes are shown
        /// as ASCII.
        /// </summary>
        void OnWriteSetting1(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (dataSetting.Length < 10)
                {
                    ShowErrorOnUiThread("Write setting 1 fail!  " + Encoding.ASCII.GetString(dataSetting));
                    return;
                }
                var stt = mFunction.ArrayToStr(ref dataSetting, 1, 8);
                if (stt == "writeerr")
                {
                    ShowErrorOnUiThread("Write setting 1 error!");
                    return;
                }
                if (stt == "write_ok")
                {
                    WriteSetting2();
                }
                else
                {
                    ShowErrorOnUiThread("Master resst first!");
                    return;
                }
            }
            else
            {
                ShowErrorOnUiThread("Write setting 1 Error!");
            }
        }

        /// <summary>
        /// Same checks as for the first frame; here write_ok leads to WriteEndSetting.
        /// </summary>
        void OnWriteSetting2(byte[] dataSetting, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (dataSetting.Length < 10)
                {
                    ShowErrorOnUiThread("Write setting 2 fail!");
                    return;
                }
                string stt = mFunction.ArrayToStr(ref dataSetting, 1, 8);
                if (stt == "writeerr")
                {
                    ShowErrorOnUiThread("Write setting 2 error!");
                    return;
                }
                else if (stt == "write_ok")
                {
                    WriteEndSetting();
                }
                else
                {
                    ShowErrorOnUiThread("Master resst first!");
                    return;
                }

            }
            else
            {
                ShowErrorOnUiThread("Write setting 2 Error!");
            }
        }
        /// <summary>
        /// Closes the progress dialog first, then checks reply bytes 1–8 for stopgood. On success
        /// the status line is set directly rather than by a new status read.
        /// </summary>
        void OnStopLogger(byte[] data, GattStatus status)
        {
            if (currentDialog.IsShowing)
                currentDialog.Dismiss();
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (data.Length < 10)
                {
                    ShowErrorOnUiThread("Stop logger faulty!");
                    return;
                }
                string stt = Encoding.ASCII.GetString(data, 1, 8);

                if (stt == "stopgood")
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Successfully stopped writing data!", ToastLength.Short).Show();
                        tvStatus.Text = "Logger status: pexo_stop";
                    });
                }
                else
                {
                    RunOnUiThread(() => { Toast.MakeText(this, "Stop logger faulty!", ToastLength.Short).Show(); });
                }
            }
            else
            {
                ShowErrorOnUiThread("Stop logger faulty!");
            }
        }
        /// <summary>
        /// Closes the progress dialog and reports the outcome. endsetok in bytes 1–8 means the
        /// whole write chain succeeded; the form is not read back afterwards.
        /// </summary>
        void OnEndSetting(byte[] data, GattStatus status)
        {
            if (currentDialog.IsShowing)
                currentDialog.Dismiss();

            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (data.Length < 10)
                {
                    ShowErrorOnUiThread("End setting fail!");
                    return;
                }
                var stt = Encoding.ASCII.GetString(data, 1, 8);

                if (stt == "endsetok")
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Write setting successfully", ToastLength.Short).Show();
                    });
                }
                else
                {
                    RunOnUiThread(() => { Toast.MakeText(this, "Write setting faulty!", ToastLength.Short).Show(); });
                }
            }
            else
            {
                ShowErrorOnUiThread("Write end setting Error!");
            }
        }

        /// <summary>
        /// Sets the unit labels and the alarm input ranges for the device type: Celsius when this
        /// button becomes unchecked, Fahrenheit when it becomes checked. The Fahrenheit bounds are
        /// the Celsius ones converted and cut to whole numbers. For example, -35..50 °C becomes
        /// -31..122 °F, and 72 °C (161.6 °F) becomes 161.
        /// </summary>
        void RdbDegF_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!e.IsChecked)
            {
                tvUnitNtc1.Text = "deg C";
                tvUnitNtc2.Text = "deg C";
                tvUnitRtd1.Text = "deg C";
                tvUnitRtd2.Text = "deg C";
                // NTC ranges depend only on whether the type is in this four-type group; every
                // other type gets the -29..72 °C range.
                if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-35", "50") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-35", "50") });
                }
                else
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "72") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "72") });
                }

                // Probe ranges are set only for the listed probe types. Any other type keeps
                // whatever probe filters were installed before.
                if (dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "380") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "380") });
                }
                else if (dev.deviceType == "27LN2RF" || dev.deviceType == "27LN28K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "70") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "70") });
                }
                else if (dev.deviceType == "PEXO-48" || dev.deviceType == "PX48RTD")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "80") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "80") });
                }

            }
            else
            {
                tvUnitNtc2.Text = "deg F";
                tvUnitNtc1.Text = "deg F";
                tvUnitRtd1.Text = "deg F";
                tvUnitRtd2.Text = "deg F";
                if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-31", "122") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-31", "122") });
                }
                else
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "161") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "161") });
                }

                if (dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "716") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "716") });
                }
                else if (dev.deviceType == "27LN2RF" || dev.deviceType == "27LN28K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "158") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "158") });
                }
                else if (dev.deviceType == "PEXO-48" || dev.deviceType == "PX48RTD")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "176") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "176") });
                }
            }
        }

        /// <summary>
        /// Opens a 24-hour time picker at the current hour and minute of the selected time zone.
        /// </summary>
        void TvTime_Click(object sender, EventArgs e)
        {
            try
            {
                // The zone's first ID is tried first. ConvertTimeBySystemTimeZoneId throws for an
                // ID the system doesn't know, and the catch then uses the second ID; every zone
                // conversion in this class follows the same pattern.
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);

            }
            catch
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
            }
            TimePickerDialog timePickerDialog = new TimePickerDialog(this, TimePickerDialogSet, dtnow.Hour, dtnow.Minute, true);

            timePickerDialog.Show();
        }
        /// <summary>
        /// Opens a date picker at today's date in the selected zone, with earlier days blocked.
        /// </summary>
        void TvDate_Click(object sender, EventArgs e)
        {
            try
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
            }
            catch
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
            }
            // Android date pickers count months from zero, hence Month - 1.
            DatePickerDialog datepickerDialog = new DatePickerDialog(this, DatepickerDialogSet, dtnow.Year, dtnow.Month - 1, dtnow.Day);
            // MinDate is in Unix milliseconds. The zone-converted clock is marked Local first, so
            // the limit is that wall-clock moment read in device-local time.
            datepickerDialog.DatePicker.MinDate = new DateTimeOffset(DateTime.SpecifyKind(dtnow, DateTimeKind.Local)).ToUnixTimeMilliseconds();
            datepickerDialog.Show();
        }
        /// <summary>
        /// Replaces only the date part and keeps the time of day already held in datetimePicker.
        /// </summary>
        void DatepickerDialogSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            datetimePicker = e.Date.Date + datetimePicker.TimeOfDay;

            tvDate.Text = datetimePicker.ToShortDateString();
        }
        /// <summary>
        /// Replaces hour and minute by adding the difference from the old values, which keeps the
        /// date and seconds. From 14:30, picking 09:15 goes +9 h to 23:30, −14 h to 09:30, +15 min
        /// to 09:45 and −30 min to 09:15. A temporary step past midnight is undone by the
        /// subtraction.
        /// </summary>
        void TimePickerDialogSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            datetimePicker = datetimePicker.AddHours(e.HourOfDay).AddHours(-datetimePicker.Hour);
            datetimePicker = datetimePicker.AddMinutes(e.Minute).AddMinutes(-datetimePicker.Minute);
            timeSelected = TimeSpan.FromMinutes(e.Minute + e.HourOfDay);
            tvTime.Text = datetimePicker.ToString("HH:mm");
        }
        /// <summary>
        /// Start-time row and its two fields, shown only while auto-start is chosen.
        /// </summary>
        LinearLayout layoutStart;
        TextView tvDate;
        TextView tvTime;
        /// <summary>
        /// Choosing auto-start shows the start row and resets the start moment to now in the
        /// selected zone. Any other choice hides the row but leaves datetimePicker as it was, and
        /// WriteSetting2 still sends it.
        /// </summary>
        private void RdgAutoStart_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (e.CheckedId == Resource.Id.rdbAutoStartY)
            {
                layoutStart.Visibility = ViewStates.Visible;
                try
                {
                    datetimePicker = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(System.DateTime.Now, timezone.Type[0]);
                }
                catch
                {
                    datetimePicker = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(System.DateTime.Now, timezone.Type[1]);
                }
                tvTime.Text = datetimePicker.ToString("HH:mm");
                tvDate.Text = datetimePicker.ToShortDateString();
            }
            else
            {
                layoutStart.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Mirror of RdbDegF_CheckedChange: Celsius labels and ranges when checked, Fahrenheit when
        /// unchecked, with the same per-type groups.
        /// </summary>
        void RdbDegC_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                tvUnitNtc1.Text = "deg C";
                tvUnitNtc2.Text = "deg C";
                tvUnitRtd1.Text = "deg C";
                tvUnitRtd2.Text = "deg C";
                if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-35", "50") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-35", "50") });
                }
                else
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "72") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "72") });
                }

                if (dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "380") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "380") });
                }
                else if (dev.deviceType == "27LN2RF" || dev.deviceType == "27LN28K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "70") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "70") });
                }
                else if (dev.deviceType == "PEXO-48" || dev.deviceType == "PX48RTD")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "80") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "80") });
                }


            }
            else
            {
                tvUnitNtc2.Text = "deg F";
                tvUnitNtc1.Text = "deg F";
                tvUnitRtd1.Text = "deg F";
                tvUnitRtd2.Text = "deg F";

                if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-31", "122") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-31", "122") });
                }
                else
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "161") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "161") });
                }

                if (dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "716") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "716") });
                }
                else if (dev.deviceType == "27LN2RF" || dev.deviceType == "27LN28K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "158") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "158") });
                }
                else if (dev.deviceType == "PEXO-48" || dev.deviceType == "PX48RTD")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "176") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "176") });
                }
            }
        }
        /// <summary>
        /// Starts the read chain behind a progress dialog when the link is up; otherwise offers a
        /// way back to the scan screen. OnResume also calls it with null arguments, so each resume
        /// reads the logger again and FillData overwrites the form.
        /// </summary>
        void BtnRead_Click(object sender, EventArgs e)
        {
            if (connectionHandler.IsConnected)
            {
                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
                ShowDialog("Read current setting...");

                ReadName();

            }
            else
            {
                Intent nextScreen = new Intent(this, typeof(DeviceScanActivity));
                // ClearTop brings an existing scan activity to the front and closes the activities
                // above it, this one included.
                nextScreen.AddFlags(ActivityFlags.ClearTop);
                AlertDialog.Builder ab = new AlertDialog.Builder(this);
                ab.SetTitle("Error");
                ab.SetMessage("Disconnected by logger");
                ab.SetCancelable(false);
                ab.SetPositiveButton("OK", (a, b) =>
                {
                    StartActivity(nextScreen);
                });
                ab.Show();
            }
        }

        /// <summary>
        /// Selected entry of MyTimeZone.ListTimeZone. Its Type IDs drive every clock conversion
        /// here, and its TimeZoneID goes into the second settings frame. Until a selection event
        /// arrives it is a default-constructed MyTimeZone.
        /// </summary>
        MyTimeZone timezone = new MyTimeZone();
        private void SpnTimzone_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            timezone = MyTimeZone.ListTimeZone[e.Position];
        }
        /// <summary>
        /// Copies the parsed settings from the shared USBDevice into the form and picks which rows
        /// are visible and which input ranges apply for the device type. It runs on the UI thread
        /// from OnReadSetting3. changedByMe stays true throughout, so the duration and interval
        /// handlers don't recompute while the fields are filled.
        /// </summary>
        public void FillData()
        {
            dev = USBDevice.GetInstance();
            changedByMe = true;
            txtLogerType.Text = dev.deviceType;
            oldDevice = dev.deviceType;
            txtDescription.Text = dev.description;
            if (dev.versionHasAutoStart)
            {
                rdgAutoStart.Visibility = ViewStates.Visible;
                if (dev.autoStart)
                {
                    rdgAutoStart.Check(Resource.Id.rdbAutoStartY);
                    layoutStart.Visibility = ViewStates.Visible;

                    tvTime.Text = dev.startAt.ToString("HH:mm");
                    tvDate.Text = dev.startAt.ToShortDateString();
                    // Keeps the start moment read from the logger, so an unchanged form writes it
                    // back as it was.
                    datetimePicker = dev.startAt;
                }
                else
                {
                    rdgAutoStart.Check(Resource.Id.rdbNoAuto);
                    layoutStart.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                rdgAutoStart.Visibility = ViewStates.Gone;
                layoutStart.Visibility = ViewStates.Gone;
            }
            //Log Unit: 

            if (dev.myChannelInfo[0].channelUnit == "Celsius")
            {
                // Checking a unit button fires the unit handlers, which set labels and ranges. The
                // filter block further down sets the ranges again from dev.unit.
                rdgUnit.Check(Resource.Id.rdbMetric);
            }
            else
                rdgUnit.Check(Resource.Id.rdbImperial);

            if (dev.stopKey == "Yes")
                rdgStopkey.Check(Resource.Id.rdbStopKeyY);
            else
                rdgStopkey.Check(Resource.Id.rdbNoStopkey);

            // runMode must equal Continuous exactly; any other value selects non-continuous.
            if (dev.runMode == "Continuous")
                rdgContinous.Check(Resource.Id.rdbContinous);
            else
                rdgContinous.Check(Resource.Id.rdbNoContinous);

            // The continue row is shown by default and hidden below for some types.
            lnloContiniu.Visibility = ViewStates.Visible;
            // 27-series types edit the delay as day, hour and minute fields and have no quarantine
            // row. startDelay is in minutes: 1565 = 1 day (1440) + 2 h (120) + 5 min.
            // WriteSetting1 folds these fields back into total minutes.
            if (dev.deviceType == "27RTDRF" || dev.deviceType == "27LN2RF" || dev.deviceType == "27LN28K" || dev.deviceType == "27RTD8K")
            {
                lnloDelay27.Visibility = ViewStates.Visible;
                lnloDelay48.Visibility = ViewStates.Gone;
                lnloQuarantine.Visibility = ViewStates.Gone;
                int d, h, m;
                d = (dev.startDelay) / (1440);
                h = (dev.startDelay - d * 1440) / 60;
                m = dev.startDelay - d * 1440 - h * 60;

                txtDelayDay.Text = d.ToString("00");
                txtDelayHour.Text = h.ToString("00");
                txtDelayMin.Text = m.ToString("00");
            }
            else
            {
                // Other types pick the delay from the spinner by exact text match. If no item
                // matches, the selection stays where it was.
                SpnSelectValue(spnDelay, dev.startDelay.ToString());
                lnloDelay48.Visibility = ViewStates.Visible;
                lnloDelay27.Visibility = ViewStates.Gone;
                lnloQuarantine.Visibility = ViewStates.Visible;
                if (dev.deviceType == "PEXO-55A")
                {
                    lnloQuarantine.Visibility = ViewStates.Gone;
                    lnloContiniu.Visibility = ViewStates.Gone;
                }
                if (dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    lnloContiniu.Visibility = ViewStates.Gone;
                    lnloQuarantine.Visibility = ViewStates.Visible;
                }
            }
            // Ranges here follow the unit letter stored with the device and use the same values as
            // the unit radio handlers.
            if (dev.unit == "C")
            {
                if (dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "380") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "380") });
                }
                else if (dev.deviceType == "27LN2RF" || dev.deviceType == "27LN28K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "70") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "70") });
                }
                else if (dev.deviceType == "PEXO-48" || dev.deviceType == "PX48RTD")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "80") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-200", "80") });
                }

                if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-35", "50") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-35", "50") });
                }
                else
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "72") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-29", "72") });
                }
            }
            else
            {
                if (dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "716") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "716") });
                }
                else if (dev.deviceType == "27LN2RF" || dev.deviceType == "27LN28K")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "158") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "158") });
                }
                else if (dev.deviceType == "PEXO-48" || dev.deviceType == "PX48RTD")
                {
                    txtLowProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "176") });
                    txtHighProbe.SetFilters(new IInputFilter[] { new InputFilterMinMax("-328", "176") });
                }

                if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-31", "122") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-31", "122") });
                }
                else
                {
                    txtHighNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "161") });
                    txtLowNtc.SetFilters(new IInputFilter[] { new InputFilterMinMax("-20", "161") });
                }
            }
            txtQuarantine.Text = dev.quarantine.ToString();

            //Duration

            txtDuraDay.Text = dev.durationDay.ToString();
            txtDuraHour.Text = dev.durationHour.ToString();

            txtInterHour.Text = dev.intervalHour.ToString();
            txtInterMin.Text = dev.intervalMin.ToString();
            txtInterSec.Text = dev.intervalSec.ToString();

            // An alarm that is on maps to an unchecked box, because a checked box means off. With
            // no alarm, the limit fields keep their old text and are hidden.
            if (dev.myChannelInfo[0].hasAlarm)
            {
                ckbNtc.Checked = false;
                txtHighNtc.Text = dev.myChannelInfo[0].channelHA.ToString();
                txtLowNtc.Text = dev.myChannelInfo[0].channelLA.ToString();
            }
            else
            {
                ckbNtc.Checked = true;
                VisibleAlarmTemp(ViewStates.Gone);
            }
            // For these types the three second-channel rows are hidden. As a result WriteSetting2
            // leaves the probe limits at zero and BtnWrite_Click skips their checks.
            if (dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65")
            {
                VisibleChannel2Alarm(true);
            }
            else
            {
                VisibleChannel2Alarm(false);
                // For the other types, channel 1 carries the probe alarm state and limits.
                if (dev.myChannelInfo[1].hasAlarm)
                {
                    ckbRtd.Checked = false;
                    txtHighProbe.Text = dev.myChannelInfo[1].channelHA.ToString();
                    txtLowProbe.Text = dev.myChannelInfo[1].channelLA.ToString();
                    EnableAlamrElement(ViewStates.Visible);
                }
                else
                {
                    ckbRtd.Checked = true;
                    EnableAlamrElement(ViewStates.Gone);
                }
            }
          
                // Selects the first list entry whose ID contains the device's stored ID, so a
                // stored ID can match inside a longer entry. With no match the spinner keeps its
                // position.
                for (int i = 0; i < MyTimeZone.ListTimeZone.Count; i++)
                {
                    if (MyTimeZone.ListTimeZone[i].TimeZoneID.Contains(dev.timezoneID))
                    {
                        spnTimzone.SetSelection(i);
                        break;
                    }
                }
          
            

            // Stop is offered only while the status reads as recording; the texts are compared
            // exactly.
            if (dev.deviceStt == "pexo_run" || dev.deviceStt == "Measurem")
            {
                btnStop.Visibility = ViewStates.Visible;
            }
            else
                btnStop.Visibility = ViewStates.Gone;

            // A quarantine of 255 makes ClearSC load the default form values over what was just
            // filled.
            if (dev.quarantine == 255)
                ClearSC();
            btnWrite.Visibility = ViewStates.Visible;
            tvStatus.Text = "Logger status: " + dev.deviceStt;
            // Clears any command name left over from the read chain.
            cmdName = "";
            changedByMe = false;
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Fills the form with defaults under changedByMe. The 0-day 4-hour duration matches what
        /// setDuration derives from a 2 s interval on a 7788-record logger: 2 × 7788 = 15576 s, and
        /// floor(15576 / 3600) = 4 hours. Both alarm boxes end up checked, so the 20 and 10 limits
        /// are hidden and not sent.
        /// </summary>
        void ClearSC()
        {
            changedByMe = true;
            txtDescription.Text = "Northgate Goods";
            spnTimzone.SetSelection(0);
            spnDelay.SetSelection(0);
            txtDuraDay.Text = "0";
            txtDuraHour.Text = "4";
            txtInterMin.Text = "0";
            txtInterSec.Text = "2";
            txtInterHour.Text = "0";

            ckbNtc.Checked = true;
            ckbRtd.Checked = true;
            txtHighProbe.Text = "20";
            txtHighNtc.Text = "20";
            txtLowProbe.Text = "10";
            txtLowNtc.Text = "10";

            txtQuarantine.Text = "0";
            changedByMe = false;
        }

        /// <summary>
        /// Builds the 56-byte second settings frame. Bytes 0–1 are the header and 2–5 the probe
        /// alarm limits. The time zone ID starts at byte 6, the auto-start flag is at 46, the start
        /// moment at 47–52, and the three trailer bytes follow. It is sent from OnWriteSetting1
        /// after write_ok, and OnWriteSetting2 reads the reply.
        /// </summary>
        void WriteSetting2()
        {
            byte[] bufW = new byte[56];



            bufW[0] = 1;
            bufW[1] = 201;

            // Probe limits are written only while the second-channel rows are visible; otherwise
            // bytes 2–5 stay zero.
            if (lnlHumid1.Visibility == ViewStates.Visible)
            {
                if (ckbRtd.Checked == true)
                {
                    // A checked box sends 2000 for both limits, stored as LSB 208 and MSB 7. On
                    // one probe type that supports auto-start it sends 10000, stored as 16 and 39.
                    var highRTD = 2000;
                    var lowRTD = 2000;
                    if (dev.versionHasAutoStart && dev.deviceType=="PX48RTD")
                    {
                        highRTD = 10000;
                        lowRTD = 10000;
                    }

                    //Convert DS Format and Write

                    bufW[3] = (byte)(highRTD / 256);    //MSB
                    bufW[2] = (byte)(highRTD % 256);    //LSB
                    bufW[5] = (byte)(lowRTD / 256);     //MSB
                    bufW[4] = (byte)(lowRTD % 256);     //LSB
                }
                else
                {
                    // Limits go out as tenths in two little-endian bytes, with negatives offset by
                    // 0x8000. -5.5 gives -55 + 32768 = 32713, stored as LSB 201 and MSB 127; 20
                    // gives 200, stored as 200 and 0. A fraction below a tenth is cut off: 25.35
                    // becomes 253.
                    double highRTD = double.Parse(txtHighProbe.Text, enuCulture) * 10;
                    double lowRTD = double.Parse(txtLowProbe.Text, enuCulture) * 10;

                    if (highRTD < 0)
                    {
                        highRTD = highRTD + 0x8000;
                    }
                    if (lowRTD < 0)
                    {
                        lowRTD = lowRTD + 0x8000;
                    }
                    //Convert DS Format and Write

                    bufW[3] = (byte)(highRTD / 256);    //MSB
                    bufW[2] = (byte)(highRTD % 256);    //LSB
                    bufW[5] = (byte)(lowRTD / 256);     //MSB
                    bufW[4] = (byte)(lowRTD % 256);     //LSB
                }


            }

            // The zone ID is written from byte 6, ahead of the auto-start flag at byte 46.
            mFunction.StrToArray(timezone.TimeZoneID, ref bufW, 6);

            // Any auto-start choice other than the No button sends 0xae; No sends 0xad.
            if (!rdbNoAuto.Checked)
            {
                bufW[46] = 0xae;
            }
            else
            {
                bufW[46] = 0xad;
            }
            // datetimePicker keeps its default value until auto-start has been chosen or read, so
            // an unused start time can be sent as year 1 minus 2000, cast to a byte.
            bufW[47] = (byte)datetimePicker.Second;
            bufW[48] = (byte)datetimePicker.Minute;
            bufW[49] = (byte)datetimePicker.Hour;
            bufW[50] = (byte)datetimePicker.Day;
            bufW[51] = (byte)(datetimePicker.Month);
            bufW[52] = (byte)(datetimePicker.Year - 2000);

            //End cmd
            bufW[53] = 0x65;    //e 
            bufW[54] = 0x6e;    //n 
            bufW[55] = 0x64;    //d

            cmdName = "WriteSetting2";
            writingHandler.Write(bufW, GattInfo.characterWriteThb01, true);
        }
        /// <summary>
        /// Builds the 64-byte first settings frame from the form. Bytes 0–1 are the header, 2 the
        /// unit, 3 the stop-key and run-mode flags, 4–7 the NTC alarm limits, 8 the delay and 9
        /// quarantine. Bytes 10–12 hold the duration, 13–15 the interval and 16–21 the current
        /// clock in the selected zone. The description starts at byte 41 and the trailer fills
        /// 61–63. It relies on BtnWrite_Click having validated the fields.
        /// </summary>
        bool WriteSetting1()
        {
            byte[] bufW = new byte[64];
            bufW[0] = 1;
            bufW[1] = 200;

            // Metric sends 0xac; the other unit sends 0xaf.
            if (rdgUnit.CheckedRadioButtonId == Resource.Id.rdbMetric)
            {
                bufW[2] = (byte)0xac;
            }
            else
            {
                bufW[2] = (byte)0xaf;
            }

            //StopKey and continuous mode
            if (rdbNoStopKey.Checked)
            {
                // Bit 0 is set when there is no stop key and bit 1 when recording is continuous.
                // No key + not continuous = 1, no key + continuous = 3, key + not continuous = 0,
                // key + continuous = 2.
                if (rdbNoContinueM.Checked)
                {
                    bufW[3] = (byte)0x01;

                }
                else
                {
                    bufW[3] = (byte)0x03;
                }
            }
            else
            {
                if (rdbNoContinueM.Checked)
                {
                    bufW[3] = (byte)0x00;

                }
                else
                {
                    bufW[3] = (byte)0x02;
                }
            }
            //==== End Stop key and continuous mode

            if (ckbNtc.Checked == true)
            {
                // A checked box sends 2000 for both limits, stored as LSB 208 and MSB 7.
                var highTemp = 2000;
                var lowTemp = 2000;
                bufW[5] = (byte)(highTemp / 256);    //MSB
                bufW[4] = (byte)(highTemp % 256);    //LSB
                bufW[7] = (byte)(lowTemp / 256);     //MSB
                bufW[6] = (byte)(lowTemp % 256);     //LSB
            }
            else
            {
                // Same tenths encoding as the probe limits in WriteSetting2: values times 10,
                // negatives offset by 0x8000, low byte first.
                double highTemp = double.Parse(txtHighNtc.Text, enuCulture) * 10;
                double lowTemp = double.Parse(txtLowNtc.Text, enuCulture) * 10;

                if (highTemp < 0)
                {
                    highTemp = highTemp + 0x8000;
                }
                if (lowTemp < 0)
                {
                    lowTemp = lowTemp + 0x8000;
                }
                bufW[5] = (byte)(highTemp / 256);    //MSB
                bufW[4] = (byte)(highTemp % 256);    //LSB
                bufW[7] = (byte)(lowTemp / 256);     //MSB
                bufW[6] = (byte)(lowTemp % 256);     //LSB
            }

            //delay showTime(minute); quarantine time
            bufW[8] = lnloDelay27.Visibility == ViewStates.Visible ? (byte)(int.Parse(txtDelayDay.Text) * 1440 + int.Parse(txtDelayHour.Text) * 60 + int.Parse(txtDelayMin.Text)) : byte.Parse(spnDelay.SelectedItem.ToString());

            // Byte 9 holds the quarantine value. Byte 8 before it holds the delay: for 27-series
            // types the total in minutes (0 d 2 h 5 m = 125), and otherwise the selected spinner
            // text parsed as a byte.
            bufW[9] = byte.Parse(txtQuarantine.Text, enuCulture);
            // Days are split in decimal rather than binary: 365 gives 3 in byte 11 and 65 in byte
            // 10.
            bufW[11] = (byte)(double.Parse(txtDuraDay.Text, enuCulture) / 100);    //MSB
            bufW[10] = (byte)(double.Parse(txtDuraDay.Text, enuCulture) % 100);    //LSB
            // Duration hours take one byte directly; the field filter keeps them at 0–59.
            bufW[12] = (byte)(double.Parse(txtDuraHour.Text, enuCulture));
            // Interval hours, minutes and seconds take one byte each, in the form setDuration last
            // left them.
            bufW[13] = byte.Parse(txtInterHour.Text);
            bufW[14] = byte.Parse(txtInterMin.Text);
            bufW[15] = byte.Parse(txtInterSec.Text);

            try
            {
                // The logger clock is set to the current time in the selected zone at the moment
                // this frame is built.
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
            }
            catch (Exception)
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
            }
            // Seconds through day go out as they are; the year is sent as an offset from 2000 in
            // one byte.
            bufW[16] = (byte)dtnow.Second;
            bufW[17] = (byte)dtnow.Minute;
            bufW[18] = (byte)dtnow.Hour;
            bufW[19] = (byte)dtnow.Day;
            bufW[20] = (byte)(dtnow.Month);
            bufW[21] = (byte)(dtnow.Year - 2000);

            //Description
            if (txtDescription.Text != "")
            {
                // Skipped for an empty description, which BtnWrite_Click already refuses. Bytes
                // 22–40 stay zero.
                mFunction.StrToArray(txtDescription.Text, ref bufW, 41);
            }


            //End cmd
            bufW[61] = 0x65;    //e 
            bufW[62] = 0x6e;    //n 
            bufW[63] = 0x64;    //d

            // Sent from OnMasterReset; OnWriteSetting1 handles the reply.
            cmdName = "WriteSetting1";
            writingHandler.Write(bufW, GattInfo.characterWriteThb01, true);



            return false;
        }

        bool WriteTimezonePx53A()
        {
            byte[] bufW = new byte[64];
            //First 64bytes
            bufW[1] = 201;

            mFunction.StrToArray(timezone.TimeZoneID, ref bufW, 6);

            if (!rdbNoAuto.Checked)
            {
                bufW[46] = 0xae;
            }
            else
            {
                bufW[46] = 0xad;
            }
            bufW[47] = (byte)datetimePicker.Second;
            bufW[48] = (byte)datetimePicker.Minute;
            bufW[49] = (byte)datetimePicker.Hour;
            bufW[50] = (byte)datetimePicker.Day;
            bufW[51] = (byte)(datetimePicker.Month);
            bufW[52] = (byte)(datetimePicker.Year - 2000);

            return false;
        }
        //The conversion of BCD codes from integer numbers
        static byte[] Number2BcdArr(int number)
        {
            byte[] BCDArr = new byte[2];
            byte bcd1 = (byte)(number / 100);
            int mod_cd = number % 100;
            byte bcd2 = (byte)(((byte)(mod_cd / 10)) << 4 | ((byte)(mod_cd % 10)) & 0x0F);
            BCDArr[0] = bcd1;
            BCDArr[1] = bcd2;
            return BCDArr;
        }
        static byte Number2Bcd(string num)
        {
            int number = int.Parse(num, enuCulture);
            byte bcd = (byte)(((byte)(number / 10)) << 4 | ((byte)(number % 10)) & 0x0F);
            return bcd;
        }
        static byte Number2Bcd(int number)
        {
            byte bcd = (byte)(((byte)(number / 10)) << 4 | ((byte)(number % 10)) & 0x0F);
            return bcd;
        }

        /// <summary>
        /// Fixed culture, so decimal points parse the same on every device locale. BtnWrite_Click
        /// turns commas into points before parsing with it.
        /// </summary>
        private static System.Globalization.CultureInfo enuCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        protected override void OnResume()
        {
            base.OnResume();
            bleCmd = new BleCommand();
            // Takes the connection from the shared Bluetooth client; both handlers are built on
            // its GATT object.
            connectionHandler = Zalrorex.BLE.Control.BluetoothClient.Instance.ConnectionHandler;

            // The handlers of an earlier resume stop listening before new ones are made. They are
            // kept while the screen is paused, so a write chain goes on to its end.
            readingHandler?.Dispose();
            writingHandler?.Dispose();
            readingHandler = new DeviceReadingHandler(connectionHandler.GattValue, Zalrorex.BLE.Control.GattClientObserver.Instance);
            writingHandler = new DeviceWritingHandler(connectionHandler.GattValue, Zalrorex.BLE.Control.GattClientObserver.Instance);
            // Write acknowledgements go to the router that drives both command chains.
            writingHandler.ReceivedWriteResponce += WritingHandler_ReceivedWriteResponce;
            // Every resume starts a fresh read, which refills the form through FillData.
            this.BtnRead_Click(null, null);

        }

        protected override void OnPause()
        {
            base.OnPause();
        }
        /// <summary>
        /// Validates the form, may correct duration and interval, checks the link, and warns when
        /// the logger holds data or is recording. It then starts the write chain with a master
        /// reset. Each failed check shows a dialog, focuses a field and returns before anything is
        /// sent.
        /// </summary>
        void BtnWrite_Click(object sender, EventArgs e)
        {

            dev = USBDevice.GetInstance();
            // A negative position means no time zone is selected.
            if (spnTimzone.SelectedItemPosition < 0)
            {
                ShowErrorSetting("Select Time zone");
                spnTimzone.RequestFocus();
                return;
            }

            // Description is the only text field required to be non-empty for every type.
            if (this.txtDescription.Text == "")
            {
                ShowErrorSetting("Description can't be empty");
                txtDescription.RequestFocus();
                return;
            }
            // Quarantine is checked only while its row is shown, which FillData decides by device
            // type.
            if (lnloQuarantine.Visibility == ViewStates.Visible)
            {
                if (txtQuarantine.Text == "")
                {
                    ShowErrorSetting("Quarantine can't be empty");
                    txtQuarantine.RequestFocus();
                    return;
                }
                try
                {
                    // Parsing as a byte rejects text that is not a whole number from 0 to 255.
                    max = byte.Parse(txtQuarantine.Text, enuCulture);
                }
                catch
                {
                    ShowErrorSetting("Quarantine only number");
                    txtQuarantine.RequestFocus();
                    return;
                }
            }
            // The start time is checked only when auto-start is supported and chosen.
            if (dev.versionHasAutoStart && !rdbNoAuto.Checked)
            {
                if (tvTime.Text == "" || tvDate.Text == "")
                {
                    ShowErrorSetting("Start time can't be empty!");
                    return;
                }
                try
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
                }
                catch
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
                }
                // The start moment may not be earlier than the selected zone's current time; an
                // equal moment passes.
                if (datetimePicker.CompareTo(dtnow) < 0)
                {
                    ShowErrorSetting("Start time must be latter than current Clock!");
                    return;
                }
            }


            // The delay fields are checked only for 27-series types, which show them.
            if (lnloDelay27.Visibility == ViewStates.Visible)
            {
                if (txtDelayDay.Text.Length < 1 || txtDelayHour.Text.Length < 1 || txtDelayMin.Text.Length < 1)
                {
                    ShowErrorSetting("Delay can't be empty");
                    txtDelayHour.RequestFocus();
                    return;
                }
                // Non-numeric delay fields are reset to zero instead of blocking the write. The
                // first settings frame carries them as total minutes in byte 8.
                try
                {
                    var d = int.Parse(txtDelayDay.Text);
                    var h = int.Parse(txtDelayHour.Text);
                    var m = int.Parse(txtDelayMin.Text);
                }
                catch
                {
                    txtDelayDay.Text = "00";
                    txtDelayHour.Text = "00";
                    txtDelayMin.Text = "00";
                }

            }
            // Empty duration or interval fields stop the write before any number is parsed from
            // them.
            if (txtDuraDay.Text.Length < 1 || txtDuraHour.Text.Length < 1)
            {
                ShowErrorSetting("Duration can't be empty");
                txtDuraHour.RequestFocus();
                return;
            }
            if (txtInterHour.Text.Length < 1 || txtInterMin.Text.Length < 1 || txtInterSec.Text.Length < 1)
            {
                ShowErrorSetting("Interval can't be empty");
                txtInterSec.RequestFocus();
                return;
            }
            // A duration of zero in both fields is refused with the same message as an empty one.
            if (txtDuraHour.Text == "0" || txtDuraHour.Text == "")
            {
                if (txtDuraDay.Text == "" || txtDuraDay.Text == "0")
                {
                    ShowErrorSetting("Duration can't be empty");
                    txtDuraHour.RequestFocus();
                    return;
                }
            }
            // Duration in seconds from days and hours: 0 d 4 h = 14400.
            duration = (Int32.Parse(txtDuraDay.Text) * 24 + Int32.Parse(txtDuraHour.Text)) * 3600;
            // A duration shorter than the capacity at a 2 s interval is replaced by exactly that
            // value. With 7788 records the limit is 15576 s, so 0 d 4 h (14400 s) resets the
            // interval to 2 s and the duration again to 0 d 4 h. changedByMe is false here, so
            // these Text assignments also fire the field handlers.
            if (duration < (dev.maxDataDevice * 2))
            {
                txtInterSec.Text = "2";
                txtInterMin.Text = "0";
                txtInterHour.Text = "0";
                duration = ConvertInterval2Duration(2, dev.maxDataDevice);
                duraDay = Math.Floor(duration / 86400);
                duraHour = Math.Floor((duration % 86400) / 3600);
                txtDuraDay.Text = (duraDay).ToString();
                txtDuraHour.Text = (duraHour).ToString();

            }

            // An interval sum below 2 seconds is raised to 2 s, and the duration is set to match.
            if ((Int32.Parse(txtInterSec.Text) + Int32.Parse(txtInterMin.Text) * 60 + Int32.Parse(txtInterHour.Text) * 3600) < 2)
            {
                txtInterSec.Text = "2";
                txtInterMin.Text = "0";
                txtInterHour.Text = "0";
                duration = ConvertInterval2Duration(2, dev.maxDataDevice);
                duraDay = Math.Floor(duration / 86400);
                duraHour = Math.Floor((duration % 86400) / 3600);
                txtDuraDay.Text = (duraDay).ToString();
                txtDuraHour.Text = (duraHour).ToString();

            }
            // Temperature limits are checked only when the alarm is on, meaning the box is
            // unchecked. Commas become points so the en-US parse accepts them, and max may not be
            // below min; equal limits pass.
            if (!ckbNtc.Checked)
            {

                if (txtHighNtc.Text == "")
                {
                    ShowErrorSetting("Max alarm NTC can't be empty");
                    txtHighNtc.RequestFocus();
                    return;
                }
                // The replaced text is written back into the field, so WriteSetting1 later parses
                // the corrected value.
                if (txtHighNtc.Text.Contains(","))
                {
                    txtHighNtc.Text = txtHighNtc.Text.Replace(",", ".");
                }
                if (txtLowNtc.Text == "")
                {
                    ShowErrorSetting("Min alarm NTC can't be empty");
                    txtLowNtc.RequestFocus();
                    return;
                }
                if (txtLowNtc.Text.Contains(","))
                {
                    txtLowNtc.Text = txtLowNtc.Text.Replace(",", ".");
                }
                try
                {
                    max = double.Parse(txtHighNtc.Text, enuCulture);
                }
                catch
                {
                    ShowErrorSetting("Invalid number in Max Alarm Tempture");
                    txtHighNtc.RequestFocus();
                    return;
                }
                try
                {
                    min = double.Parse(txtLowNtc.Text, enuCulture);
                }
                catch
                {
                    ShowErrorSetting("Invalid number in Min  Alarm Tempture");
                    txtHighNtc.RequestFocus();
                    return;
                }
                // max and min hold the NTC values here; the probe block below reuses the same
                // fields.
                if (max < min)
                {
                    ShowErrorSetting("Min alarm NTC can't be higher than Max");
                    txtHighNtc.RequestFocus();
                    return;
                }

            }
            // Probe limits are checked only while their row is shown and the alarm is on.
            // EnableAlamrElement hides that row when the box is checked.
            if (lnlHumid3.Visibility == ViewStates.Visible && !ckbRtd.Checked)
            {
                if (txtHighProbe.Text == "")
                {
                    ShowErrorSetting("Max alarm RTD can't be empty");
                    txtHighProbe.RequestFocus();
                    return;
                }
                if (txtHighProbe.Text.Contains(","))
                {
                    txtHighProbe.Text = txtHighProbe.Text.Replace(",", ".");
                }
                if (txtLowProbe.Text == "")
                {
                    ShowErrorSetting("Min alarm RTD can't be empty");
                    txtLowProbe.RequestFocus();
                    return;
                }
                if (txtLowProbe.Text.Contains(","))
                {
                    txtLowProbe.Text = txtLowProbe.Text.Replace(",", ".");
                }
                try
                {
                    max = double.Parse(txtHighProbe.Text, enuCulture);
                }
                catch
                {
                    ShowErrorSetting("Invalid number in Max Alarm Tempture");
                    txtHighProbe.RequestFocus();
                    return;
                }
                try
                {
                    min = double.Parse(txtLowProbe.Text, enuCulture);
                }
                catch
                {
                    ShowErrorSetting("Invalid number in Min  Alarm Tempture");
                    txtLowProbe.RequestFocus();
                    return;
                }

                if (max < min)
                {
                    ShowErrorSetting("Min alarm RTD can't be higher than Max");
                    txtHighProbe.RequestFocus();
                    return;
                }
            }
            // UsageMode is set outside this screen. The End blocks writing before any command is
            // sent.
            if (dev.UsageMode == "The End")
            {
                ShowErrorSetting("Device has been configured as SINGLE USE \nCannot be configured any more.");
                return;
            }
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            string warning = null;
            dev = USBDevice.GetInstance();
            // deviceStt comes from the last status read. The tests are case-sensitive; a
            // 27-series logger reports "Measurem" while recording.
            if ((dev.deviceStt).Contains("stop"))
                warning = "Logger has data!\nDo you want to continue?";
            else if (dev.deviceStt.Contains("run") || dev.deviceStt.Contains("Measurem"))
                warning = "Logger is recording!\nDo you want to stop?";
            else
                warning = null;


            AlertDialog.Builder ab = new AlertDialog.Builder(this);
            // Losing the link sends the user back to the scan screen instead of writing.
            if (!connectionHandler.IsConnected)
            {
                Intent nextScreen = new Intent(this, typeof(DeviceScanActivity));
                nextScreen.AddFlags(ActivityFlags.ClearTop);
                ab.SetTitle("Error");
                ab.SetMessage("Disconnected by logger");
                ab.SetCancelable(false);
                ab.SetPositiveButton("OK", (a, b) =>
                {
                    StartActivity(nextScreen);
                });
                ab.Show();
                return;
            }

            // Yes starts the write chain at once without opening a progress dialog; No does
            // nothing.
            if (warning != null)
            {
                ab.SetTitle("Warning!");
                ab.SetMessage(warning);
                ab.SetPositiveButton("Yes", (a, b) =>
                {
                    MasterRest();

                });
                ab.SetNegativeButton("No", (a, b) =>
                {

                });
                ab.Show();
                return;
            }

            // With no warning, the progress dialog opens and the chain starts.
            ShowDialog("Writting............");
            MasterRest();
        }

        /// <summary>
        /// Checks bytes 1–8 of the reset reply. singlend stops the chain with the single-use
        /// message; any other text in a long enough reply moves on to WriteSetting1.
        /// </summary>
        void OnMasterReset(byte[] data, GattStatus status)
        {
            cmdName = "";
            if (status == GattStatus.Success)
            {
                if (data.Length < 10)
                {
                    ShowErrorOnUiThread("Master reset fail!");
                    return;
                }
                if (Encoding.ASCII.GetString(data, 1, 8) == "singlend")
                {
                    ShowErrorOnUiThread("Device has been configured as SINGLE USE \nCannot be configured any more.");
                    return;
                }
                WriteSetting1();
            }
            else
            {
                ShowErrorOnUiThread("Master reset fail!");
            }

        }

        /// <summary>
        /// Asks before sending the stop command; No does nothing.
        /// </summary>
        void BtnStop_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder ab = new AlertDialog.Builder(this);
            ab.SetMessage("Do you want to stop Logger?");
            ab.SetPositiveButton("Yes", (a, b) =>
            {
                StopLogger();
            });
            ab.SetNegativeButton("No", (a, b) => { });
            ab.SetTitle("Confirm");
            ab.Show();
        }
        async Task Sleep(int msSleep)
        {
            await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(msSleep);
            });
        }

        #region event handle

        /// <summary>
        /// Each user edit of an interval field recomputes the duration from the interval.
        /// </summary>
        void TxtInterSec_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)
                setDuration(dev.maxDataDevice);
        }

        void TxtInterMin_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)

                setDuration(dev.maxDataDevice);
        }

        void TxtInterHour_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)

                setDuration(dev.maxDataDevice);
        }



        /// <summary>
        /// User edits of the duration fields call setInterval, which acts only while
        /// changingDuration is set.
        /// </summary>
        void TxtDuraHour_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            //mMemory is max data of logger
            if (!changedByMe)
                setInterval(dev.maxDataDevice);
        }

        void TxtDuraDay_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)
                setInterval(dev.maxDataDevice);
        }
        #endregion


        #region function
        /// <summary>
        /// Derives an interval from the duration fields by ceiling division over the record count.
        /// It raises the interval to at least 2 s with a matching duration and writes it back as
        /// hours, minutes and seconds.
        /// </summary>
        void setInterval(double memory)
        {
            if (changingDuration)
            {
                changingInterval = false;
                string dayText = this.txtDuraDay.Text.Trim();
                string hourText = this.txtDuraHour.Text.Trim();

                if (dayText.Length > 0 && hourText.Length > 0)
                {

                    int Duration = ((Int32.Parse(dayText) * 24 + Int32.Parse(hourText)) * 3600);

                    int Interval = ConvertDuration2Interval(Duration, memory);

                    //need to change recording hours
                    if (Interval < 2)
                    {
                        Interval = 2;
                        double d = ConvertInterval2Duration(Interval, memory);
                        double da = Java.Lang.Math.Floor(d / 86400);
                        double dh = Java.Lang.Math.Floor((d % 86400) / 3600);
                        txtDuraDay.Text = da.ToString();
                        txtDuraHour.Text = dh.ToString();
                    }

                    if (changingInterval == false)
                    {

                        txtInterHour.Text = (Interval / 3600).ToString();
                        txtInterMin.Text = ((Interval % 3600) / 60).ToString();
                        txtInterSec.Text = ((Interval % 3600) % 60).ToString();
                    }
                }
            }

        }
        BleCommand bleCmd;

        TimeSpan timeSelected;
        /// <summary>
        /// Sets the duration.
        /// </summary>
        void setDuration(double memory)
        {
            // Normalises the interval fields and derives the duration from them. With 7788
            // records, 1 h 10 min (4200 s) exceeds interMax and becomes 4049 s, shown as 1 h 7 min
            // 29 s. The duration 4049 × 7788 = 31533612 s then shows as 364 days 23 hours.
            if (txtInterHour.Text.Length > 0 && txtInterMin.Text.Length > 0 && txtInterSec.Text.Length > 0)
            {
                int Interval = (Int32.Parse(txtInterHour.Text) * 3600) + (Int32.Parse(txtInterMin.Text) * 60) + Int32.Parse(txtInterSec.Text);
                // Only zero is raised here. An interval of 1 s stays as it is until BtnWrite_Click
                // raises it to 2 s.
                if (Interval < 1)
                {
                    Interval = 2;
                }
                if (Interval > dev.interMax)
                {
                    Interval = dev.interMax;
                }
                // Stops the Text assignments below from re-entering this method through the
                // AfterTextChanged handlers.
                changedByMe = true;

                this.txtInterHour.Text = (Interval / 3600).ToString();
                this.txtInterMin.Text = ((Interval % 3600) / 60).ToString();
                this.txtInterSec.Text = ((Interval % 3600) % 60).ToString();

                // Puts each caret at the end of its rewritten text.
                txtInterSec.SetSelection(this.txtInterSec.Text.Length);
                txtInterMin.SetSelection(this.txtInterMin.Text.Length);
                txtInterHour.SetSelection(this.txtInterHour.Text.Length);
                // The duration shows as whole days and the remaining whole hours; leftover minutes
                // and seconds are dropped from the fields.
                duration = ConvertInterval2Duration(Interval, memory);
                duraDay = Math.Floor(duration / 86400);
                duraHour = Math.Floor((duration % 86400) / 3600);
                this.txtDuraDay.Text = duraDay.ToString();
                this.txtDuraHour.Text = duraHour.ToString();
                changedByMe = false;
            }
        }

        /// <summary>
        /// Converts the duration in seconds to a recording interval in seconds.
        /// </summary>
        /// <param name="duration">Duration.</param>
        /// <param name="memory">Memory.</param>
        int ConvertDuration2Interval(double duration, double memory)
        {

            // Ceiling division of the duration by the record count: 14400 s over 7788 records
            // gives 1 remainder 6612, so 2 s.
            int interval = 0;
            int getCeilInt = 0;
            try
            {

                interval = (int)(duration / memory);
                getCeilInt = (int)(duration % memory);
            }
            catch (Java.Lang.Exception e)
            {
                Console.WriteLine(e);
            }
            if (getCeilInt != 0)
                interval = interval + 1;

            return interval;
        }

        /// <summary>
        /// Converts the interval in seconds to the recording duration in seconds.
        /// </summary>
        /// <param name="interval">Interval.</param>
        /// <param name="memory">Memory.</param>
        double ConvertInterval2Duration(int interval, double memory)
        {
            // Duration in seconds is the interval times the record count; the result is not
            // capped.
            return interval * memory;
        }
        /// <summary>
        /// Linear search by item text. The first exact match wins, and no match leaves the
        /// selection unchanged.
        /// </summary>
        void SpnSelectValue(Spinner spinner, string value)
        {
            for (int i = 0; i < spinner.Count; i++)
            {
                if (spinner.GetItemAtPosition(i).ToString() == value)
                {
                    spinner.SetSelection(i);
                    break;
                }
            }
        }
        void showAlertError(string message)
        {
            AlertDialog.Builder ab = new AlertDialog.Builder(this);
            ab.SetTitle("Error");
            ab.SetMessage(message);
            ab.SetCancelable(false);

            ab.SetPositiveButton("OK", (a, b) =>
            {

                this.Finish();
            });

            ab.Show();
        }
        /// <summary>
        /// Must be called on the UI thread. Callbacks from Bluetooth use ShowErrorOnUiThread instead,
        /// which switches threads itself.
        /// </summary>
        public void ShowErrorSetting(string message)
        {
            AlertDialog.Builder ab = new AlertDialog.Builder(this);
            ab.SetTitle("Error");
            ab.SetMessage(message);
            ab.SetCancelable(false);

            ab.SetPositiveButton("OK", (a, b) =>
            {

            });

            ab.Show();
        }
        /// <summary>
        /// Error dialog for the Bluetooth callbacks. Its OK button closes the progress dialog, so a
        /// halted chain doesn't leave it on screen.
        /// </summary>
        public void ShowErrorOnUiThread(string message)
        {
            RunOnUiThread(() =>
            {
                Android.App.AlertDialog.Builder ab = new Android.App.AlertDialog.Builder(this);
                ab.SetTitle("Error");
                ab.SetMessage(message);
                ab.SetCancelable(false);

                ab.SetPositiveButton("OK", (a, b) =>
                {
                    if (currentDialog.IsShowing)
                        currentDialog.Dismiss();
                });

                ab.Show();
            });
        }

        void ShowNotifi(string message)
        {
            pd = new ProgressDialog(this);
            pd.SetMessage(message);
            pd.SetCanceledOnTouchOutside(false);
            pd.Show();
        }
        void RdgUnit_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (e.CheckedId == Resource.Id.rdbMetric)
            {

                tvUnitNtc1.Text = "deg C";
                tvUnitNtc2.Text = "deg C";
                tvUnitRtd1.Text = "deg C";
                tvUnitRtd2.Text = "deg C";
            }
            else
            {

                tvUnitNtc2.Text = "deg F";
                tvUnitNtc1.Text = "deg F";
                tvUnitRtd1.Text = "deg F";
                tvUnitRtd2.Text = "deg F";

            }

        }
        /// <summary>
        /// A checked box hides the probe alarm fields, including lnlHumid3, which BtnWrite_Click
        /// uses to decide whether to check the probe limits.
        /// </summary>
        void CkbHumid_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                EnableAlamrElement(ViewStates.Gone);
            }
            else
            {
                EnableAlamrElement(ViewStates.Visible);
            }

        }

        /// <summary>
        /// A checked box hides the NTC alarm fields; unchecking shows them again for editing.
        /// </summary>
        void CkbTemp_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                VisibleAlarmTemp(ViewStates.Gone);
            }
            else
            {
                VisibleAlarmTemp(ViewStates.Visible);
            }
        }
        void spinner_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;

            string toast = string.Format("The planet is {0}", spinner.GetItemAtPosition(e.Position));
            Android.Widget.Toast.MakeText(this, toast, ToastLength.Long).Show();
        }

        /// <summary>
        /// Shows or hides the NTC alarm row and its labels together.
        /// </summary>
        void VisibleAlarmTemp(ViewStates viewState)
        {
            lnlTemp14.Visibility = viewState;
            tvHighTem.Visibility = viewState;
            tvUnitNtc1.Visibility = viewState;
            tvUnitNtc2.Visibility = viewState;
            txtHighNtc.Visibility = viewState;
        }

        /// <summary>
        /// Shows or hides the probe alarm row. The visibility of lnlHumid3 gates probe validation
        /// in BtnWrite_Click.
        /// </summary>
        void EnableAlamrElement(ViewStates viewState)
        {
            tvHighHum.Visibility = viewState;
            txtHighProbe.Visibility = viewState;
            lnlHumid3.Visibility = viewState;
            tvUnitRtd1.Visibility = viewState;
        }
        /// <summary>
        /// true hides the three second-channel rows and titles the remaining alarm as a temperature
        /// alarm; false shows them under an ambient title. lnlHumid1 gates the probe bytes in
        /// WriteSetting2.
        /// </summary>
        void VisibleChannel2Alarm(bool singleChannel)
        {
            if (singleChannel)
            {
                tvAbientAlarm.Text = "Temperature Alarm:";
                lnlHumid1.Visibility = ViewStates.Gone;
                lnlHumid2.Visibility = ViewStates.Gone;
                lnlHumid3.Visibility = ViewStates.Gone;
            }
            else
            {
                tvAbientAlarm.Text = "Ambient Alarm:";
                lnlHumid1.Visibility = ViewStates.Visible;
                lnlHumid2.Visibility = ViewStates.Visible;
                lnlHumid3.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Builds a pending intent that targets this activity with SingleTop, so a delivered intent
        /// reaches the running instance rather than a new one.
        /// </summary>
        public void setNfcForeground()
        {
            var intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
            mPendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);
        }
        #endregion


        PendingIntent mPendingIntent;

        Tag tag;
        NfcAdapter mAdapter;

        /// <summary>
        /// Fixed command frames: a leading 1, a command byte and the three trailer bytes that the
        /// write methods mark as e, n, d. Each reply is read from the read characteristic after the
        /// write is acknowledged.
        /// </summary>
        readonly byte[] bufCmdReadSetting1 = new byte[] { 1, 208, 0x65, 0x6e, 0x64 };//allow 128bytes
        readonly byte[] bufCmdReadSetting2 = new byte[] { 1, 209, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdReadSetting3 = new byte[] { 1, 210, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdReadStt = new byte[] { 1, 167, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdWriteSetting = new byte[] { 200, 0x00 };
        readonly byte[] bufCmdStopLogger = new byte[] { 1, 166, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdStartLogger = new byte[] { 4, 1 };
        readonly byte[] bufCmdEraseLogger = new byte[] { 160, 1 };
        readonly byte[] bufCmdReadSerial = new byte[] { 1, 241, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdResetMaster = new byte[] { 1, 160, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdReadName = new byte[] { 1, 2, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdReadFirmware = new byte[] { 1, 68, 0x65, 0x6e, 0x64 };
        readonly byte[] bufCmdEndSetting = new byte[] { 1, 252, 0x65, 0x6e, 0x64 };
    }
}
