/*
 * Shows a data logger's settings, which are read over NFC when the phone touches the logger.
 * OnCreate binds the views, creates the prompt dialog and builds the PendingIntent. OnStart shows
 * the prompt if NFC is on, and OnResume routes tag discoveries back to this activity. OnNewIntent
 * connects, checks the device, reads settings by device type and always closes the connection. It
 * then copies the values held in the shared dev object into the fields. OnPause stops the routing.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Provider;
using System.Threading;
using Android.Nfc.Tech;
using Android.Util;
using Android.Text;
using Android.Support.V7.Widget;
using Android.Icu.Util;

namespace Zalrorex
{
    [Activity(Label = "General Information", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GeneralInfomation : AppCompatActivity
    {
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
        PendingIntent mPendingIntent;
        Tag tag;
        NfcAdapter mAdapter;
        NfcCommands nfcCmd;
        FragmentManager frmManager;
        LinearLayout lnloQuarantine, llProbe1, llProbe2, llProbe3, lnloAutoStart, lnloStartAt;
        TextView tvAmbient;
        MyDialogFragment dialogFragment;
        public GeneralInfomation()
        {

        }
        /// <summary>
        /// The same object is passed to each NfcCommands instance, and the display code reads it
        /// afterwards. The fields therefore show whatever the last read stored in it.
        /// </summary>
        USBDevice dev = USBDevice.GetInstance();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.setting_nfc);
            srView = FindViewById<ScrollView>(Resource.Id.scrollView);
            FindViewById<TextView>(Resource.Id.txtViewDevice).Text = "General Information";


            //Obtains value of type text from XML layout.
            txtLogertype = FindViewById<EditText>(Resource.Id.txtLogertype);
            txtDescription = FindViewById<EditText>(Resource.Id.txtDescription);
            txtSerial = FindViewById<EditText>(Resource.Id.txtSerial);

            FindViewById<LinearLayout>(Resource.Id.llDevice).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.llDevice2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.llDevice3).Visibility = ViewStates.Gone;
            lnloQuarantine = FindViewById<LinearLayout>(Resource.Id.lnloQuarantine);


            //Obtains value of start information and sets condition.
            lnloAutoStart = FindViewById<LinearLayout>(Resource.Id.lnloAutoStart);
            lnloStartAt = FindViewById<LinearLayout>(Resource.Id.lnloStartAt);
            txtAutoStart = FindViewById<EditText>(Resource.Id.txtAutoStart);
            txtStartAt = FindViewById<EditText>(Resource.Id.txtStartAt);

            //Obtains value of recording information from XML layout.
            txtSettingtime = FindViewById<EditText>(Resource.Id.txtSettingtime);
            txtConfigmode = FindViewById<EditText>(Resource.Id.txtConfigmode);
            txtDuration = FindViewById<EditText>(Resource.Id.txtDuration);
            txtInterval = FindViewById<EditText>(Resource.Id.txtInterval);
            txtDelay = FindViewById<EditText>(Resource.Id.txtDelay);
            txtRunmode = FindViewById<EditText>(Resource.Id.txtRunmode);
            txtQuarantine = FindViewById<EditText>(Resource.Id.txtQuarantine);
            tvAmbient = FindViewById<TextView>(Resource.Id.ambientAlarm);
            llProbe1 = FindViewById<LinearLayout>(Resource.Id.llProbe1);
            llProbe2 = FindViewById<LinearLayout>(Resource.Id.llProbe2);
            llProbe3 = FindViewById<LinearLayout>(Resource.Id.llProbe3);
            txtStopkey = FindViewById<EditText>(Resource.Id.txtStopKey);

            //Obtains value of alarm information from XML layout.
            FindViewById<TextView>(Resource.Id.tvHighAlarm).Text = "High alarm";

            FindViewById<TextView>(Resource.Id.tvLowAlarm).Text = "Low alarm";

            FindViewById<TextView>(Resource.Id.tvHighAlarm_2).Text = "High alarm";
            FindViewById<TextView>(Resource.Id.tvLowAlarm_2).Text = "Low alarm";
            txtNtcAlarmHigh = FindViewById<EditText>(Resource.Id.txtNtcAlarmHigh);
            txtNtcAlarmLow = FindViewById<EditText>(Resource.Id.txtNtcAlarmLow);
            txtRtdAlarmHigh = FindViewById<EditText>(Resource.Id.txtRtdAlarmHigh);
            txtRtdAlarmLow = FindViewById<EditText>(Resource.Id.txtRtdAlarmLow);

            
            //Obtains value of device information.
            txtFirmware = FindViewById<EditText>(Resource.Id.txtFirmware);
            txtUnit = FindViewById<EditText>(Resource.Id.txtUnit);
            txtLoggerStt = FindViewById<EditText>(Resource.Id.txtLoggerStt);
            // The flag passed as true makes the prompt's Cancel button finish this activity as
            // well as closing the prompt.
            dialogFragment = new MyDialogFragment("To Read General Information", true);
            dialogFragment.ShowsDialog = true;
            frmManager = FragmentManager;

            // GetDefaultAdapter returns null on phones without NFC hardware, which is why every
            // later use checks mAdapter for null.
            mAdapter = NfcAdapter.GetDefaultAdapter(this); //this object represents the device's NFC hardware. 
            // This must run before OnResume, because OnResume passes mPendingIntent to
            // EnableForegroundDispatch. OnCreate always runs first, which keeps that order.
            setNfcForeground(); //setting a NFC foreground.

            SupportActionBar.Title = "General Information";
        }


        protected override void OnStart()
        {
            base.OnStart();

            //Check NFC function
            NfcCommands.checkNFC(this, mAdapter, this);
            // The prompt appears only when an adapter exists and is switched on. Otherwise
            // checkNFC is left to handle the situation, and no prompt is shown.
            if (mAdapter != null)
            {
                if (mAdapter.IsEnabled)
                {
                    dialogFragment.Show(frmManager, "GeneralInformation");
                }
            }
        }

        //if a tag being detected.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            //Communication process between the app and logger
            if (NfcAdapter.ActionTagDiscovered.Equals(intent.Action))
            {
                // The discovered tag travels in the intent extras. A new NfcCommands is built for
                // each tag, so no connection is kept between touches.
                tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
                //Instance of class NfcCommands.
                nfcCmd = new NfcCommands(tag, dev);
                try
                {
                    if (tag != null
                        && !nfcCmd.CheckPhoneNFC())
                        {
                            ShowErrorSeting("Unsupported type of NFC card on your phone! \r\n");
                            return;
                        }

                    // The steps run in a fixed order: connect, check the device, check the
                    // version, then read settings. Each failure shows its own message and returns
                    // before any field is updated.
                    if (!nfcCmd.Connect())
                            {
                                ShowErrorSeting("Cannot connect to device!");
                                return;
                            }

                // The fixed pauses space the commands sent to the logger. They run on the UI
                // thread, so the screen stays blocked for their total, about 700 ms on the
                // three-block path.
                Thread.Sleep(200);
                if (!nfcCmd.CheckDevice())
                            {
                                ShowErrorSeting("Check device fail");
                                return;
                            }

                Thread.Sleep(200);
                // deviceType is read from dev after CheckDevice, so the branch below depends on
                // what the check stored there.
                nfcCmd.CheckNewVersion(dev.deviceType);
                // The first group of types reads three setting blocks in the order 1, 2, 3 and
                // always shows the quarantine row.
                if (dev.deviceType == "PEXO-48" || dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PX48RTD")
                            {
                                lnloQuarantine.Visibility = ViewStates.Visible;

                                Thread.Sleep(200);
                                nfcCmd.ReadSetting1();

                                Thread.Sleep(100);
                                nfcCmd.ReadSetting2();

                                Thread.Sleep(100);
                                nfcCmd.ReadSetting3();
                            }
                            else if(dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                            {
                                Thread.Sleep(200);
                                nfcCmd.ReadSettingPx55();
                                if (dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                                {
                                    lnloQuarantine.Visibility = ViewStates.Visible;
                                }
                                else
                                {
                                    lnloQuarantine.Visibility = ViewStates.Gone;
                                }
                            }
                            else
                            {
                                // Every other type hides quarantine and uses the ReadSettingPexo27
                                // reader.
                                lnloQuarantine.Visibility = ViewStates.Gone;
                                Thread.Sleep(200);
                                nfcCmd.ReadSettingPexo27();
                            }
                    
                }
                catch (System.Exception)
                        {
                            ShowErrorSeting("Tag was lost!");
                            return;
                        }
                finally
                        {
                            // The finally block runs on every path, including the early returns
                            // inside the try, so the tag connection is released each time.
                            nfcCmd.Close();
                        }
                
                }

            //Auto StartKey. There is some model with this function but others not => Visible or Gone
                if (dev.versionHasAutoStart)
                {
                    lnloStartAt.Visibility = ViewStates.Visible;

                    if (dev.autoStart)
                    {
                        txtAutoStart.Text = "Yes";
                        txtStartAt.Text = dev.startAt.ToString();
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

                //There are device description and serial number input.
                txtLogertype.Text = dev.loggerName;
                txtDescription.Text = dev.description;
                txtSerial.Text = dev.serialNumber;
                txtSettingtime.Text = dev.settingTime.ToString();

                txtStopkey.Text = dev.stopKey;

                // For example, durationDay 3 and durationHour 12 give "3day  12hours".
                txtDuration.Text = (dev.durationDay.ToString() + "day  " + dev.durationHour.ToString() + "hours");
                txtDelay.Text = dev.startDelay.ToString() + " minute";

                // For example, 0 hours, 5 minutes and 0 seconds give "0h 5m 0s".
                txtInterval.Text = (dev.intervalHour.ToString() + "h " + dev.intervalMin.ToString() + "m " + dev.intervalSec.ToString() + "s");

                txtQuarantine.Text = dev.quarantine.ToString() + "";
                txtFirmware.Text = dev.firmwareString;
                txtLoggerStt.Text = dev.deviceStt;
                // Channel 0 is indexed directly, so dev must hold at least one channel entry at
                // this point.
                txtUnit.Text = dev.myChannelInfo[0].channelUnit;

                // The stored mode "The End" is shown as "Single use"; any other mode string is
                // shown unchanged.
                if (dev.UsageMode == "The End")
                {
                    txtConfigmode.Text = "Single use";
                }
                else
                {
                    txtConfigmode.Text = dev.UsageMode;
                }

                txtRunmode.Text = dev.runMode;

                // Channel 0 fills the NTC limits. Each limit gets a degree sign and dev.unit, so a
                // high limit of 8 with unit "C" reads "8°C".
                if (dev.myChannelInfo[0].hasAlarm)
                {
                    txtNtcAlarmHigh.Text = dev.myChannelInfo[0].channelHA.ToString() + "°" + dev.unit;
                    txtNtcAlarmLow.Text = dev.myChannelInfo[0].channelLA.ToString() + "°" + dev.unit;
                }
                else
                {
                    txtNtcAlarmHigh.Text = "No alarm limit";
                    txtNtcAlarmLow.Text = "No alarm limit";
                }
                // Channel 1 fills the RTD limits only when a second channel exists. Otherwise the
                // RTD fields keep the text they already had.
                if (dev.myChannelInfo.Count > 1)
                {
                    if (dev.myChannelInfo[1].hasAlarm)
                    {
                        txtRtdAlarmHigh.Text = dev.myChannelInfo[1].channelHA.ToString() + "°" + dev.unit;
                        txtRtdAlarmLow.Text = dev.myChannelInfo[1].channelLA.ToString() + "°" + dev.unit;
                    }
                    else
                    {

                        txtRtdAlarmHigh.Text = "No alarm limit";
                        txtRtdAlarmLow.Text = "No alarm limit";
                    }
                }

                // This runs after all the assignments above, so a quarantine value of 255
                // overwrites the recording and alarm fields with "Not set". Name, serial,
                // firmware, status and stop key keep their read values.
                if (dev.quarantine == 255)
                {
                    txtDelay.Text = txtUnit.Text = txtRunmode.Text = txtRtdAlarmLow.Text = txtRtdAlarmHigh.Text = txtQuarantine.Text =
                         txtNtcAlarmLow.Text = txtNtcAlarmHigh.Text = txtInterval.Text = txtInterval.Text = txtDuration.Text = "Not set";
                    txtSettingtime.Text = "Not set";
                }
            // Types in this list get a plain temperature alarm label with the three probe rows
            // hidden. Every other type shows the probe rows and the ambient label.
            if (dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65")
                {
                    tvAmbient.Text = "Temperature alarm";
                    llProbe1.Visibility = llProbe2.Visibility = llProbe3.Visibility= ViewStates.Gone;
                }
                else
                {
                    llProbe1.Visibility = llProbe2.Visibility = llProbe3.Visibility = ViewStates.Visible;
                    tvAmbient.Text = "Ambient alarm";
                }
            }

        protected override void OnResume()
        {
            base.OnResume();
            //if NFC tag detection occurrs, following Intent will call: 
            IntentFilter tagDetected = new IntentFilter(NfcAdapter.ActionTagDiscovered);
            // Only tag-discovered intents are filtered. Passing null as the tech list means no
            // technology restriction is applied.
            IntentFilter[] intFiltArray = { tagDetected };
            if (mAdapter != null)
            {
                // Foreground dispatch sends matching tags to mPendingIntent while this activity is
                // in front. Because the intent uses SingleTop, the running instance receives them
                // in OnNewIntent instead of a new copy starting.
                mAdapter.EnableForegroundDispatch(this, mPendingIntent, intFiltArray, null);
            }
        }
        protected override void OnPause()
        {
            base.OnPause();
            if (mAdapter != null)
            {
                // Dispatch is paired with OnResume and must be disabled before the activity leaves
                // the foreground.
                mAdapter.DisableForegroundDispatch(this);
            }
        }
        //This method setting a NFC foreground.
        //Ở đây phần này sẽ thiết lập ưu tiên bắt các tag từ phía NFC
        public void setNfcForeground()
        {
            //Create an Intent object for the Foreground Reader Mode
            var intent = new Intent(this, GetType()).AddFlags
                (ActivityFlags.SingleTop);
            // Request code 0 and no flags are used. The PendingIntent re-opens this same activity
            // class.
            mPendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);
        }

        private void ShowErrorSeting(string message)
        {
            // The alert can only be closed through OK, and the empty handler just lets it dismiss.
            // The activity stays open so the user can touch the tag again.
            Android.Support.V7.App.AlertDialog.Builder dlgAlert = new Android.Support.V7.App.AlertDialog.Builder(this);
            dlgAlert.SetTitle("Error");
            dlgAlert.SetMessage(message);
            dlgAlert.SetCancelable(false);
            dlgAlert.SetPositiveButton("OK", delegate { });
            dlgAlert.Show();
        }
    }
}
