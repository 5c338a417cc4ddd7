/*
 * Reads, edits, writes and stops data-logger configuration over NFC. Buttons only record the
 * pending action in btnNameClick and show a tap prompt. OnNewIntent does the work when a tag
 * arrives: it connects through NfcCommands, branches on dev.deviceType, and either fills the form
 * through FillData or packs the form into byte blocks, sends them with writeSRAMBlock and checks
 * the reply text. The shared dev object carries device state between reads, FillData and writes,
 * and oldDevice blocks a stop or write on a different device type. Changed-text handlers keep
 * interval and duration matched to the device's sample capacity.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Nfc;
using Android.Nfc.Tech;
using System.Globalization;
using Android.Text;
using Android.Support.V7.App;

namespace Zalrorex
{
    /// <summary>
    /// Portrait is fixed for this screen. Because setNfcForeground builds a SingleTop pending
    /// intent for this same type, tag taps come back into the running instance through OnNewIntent.
    /// </summary>
    [Activity(Label = "Setting", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SettingNFCActivity : AppCompatActivity
    {
        //enuCulture: use "." for decimal seperator
        static CultureInfo enuCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        // Member variables
        USBDevice dev = USBDevice.GetInstance();
        /// <summary>
        /// Selected time zone. Type[0] and Type[1] are tried in turn as system zone IDs when
        /// converting the phone clock, and TimeZoneID is the text written into the device blocks.
        /// It is replaced whenever the spinner selection changes.
        /// </summary>
        MyTimeZone timezone = new MyTimeZone();

        EditText txtLogerType;
        EditText txtDuraDay, txtDuraHour, txtInterHour, txtInterMin, txtInterSec, txtDescription, txtQuarantine;
        Spinner spnTimzone, spnDelay;
        RadioGroup rdgUnit;
        RadioGroup rdgStopkey;
        RadioGroup rdgContinous;
        RadioGroup rdgAutoStart;
        RadioButton rdbNoAuto;
        RadioButton rdbDegC, rdbDegF;
        RadioButton rdbNoContinueM, rdbNoStopKey;
        CheckBox ckbNtc,ckbRtd;
        EditText txtHighNtc, txtLowNtc,txtHighProbe, txtLowProbe;
        Button btnWrite, btnStop, btnRead;
        TextView tvStatus, tvUnitNtc1, tvUnitNtc2, tvUnitRtd1, tvUnitRtd2, tvAbientAlarm;
        /// <summary>
        /// Set while code fills text boxes itself (FillData, ClearSC, setDuration). The
        /// AfterTextChanged handlers then skip recalculating interval or duration from half-filled
        /// values, and they do not re-enter each other.
        /// </summary>
        bool changedByMe = false;
        LinearLayout lnlHumid1, lnlHumid2, lnlHumid3, lnloContiniu, lnloDelay27, lnloDelay48, lnloQuarantine;
        LinearLayout lnlTemp14;
        TextView tvHighTem ;
        EditText txtDelayDay, txtDelayHour, txtDelayMin;
        TextView tvHighHum ;
        /// <summary>
        /// setInterval only recalculates while changingDuration is true.
        /// </summary>
        bool changingDuration, changingInterval;
        private PendingIntent mPendingIntent;
        private Tag tag;
        private NfcAdapter mAdapter;
        /// <summary>
        /// Rebuilt for each tapped tag in OnNewIntent. Every reader and writer below goes through
        /// it, so they can only run after a tap has set it.
        /// </summary>
        NfcCommands nfcCmd;

        /// <summary>
        /// Pending action chosen by the buttons: "read", "stop", "write", or empty for none.
        /// OnNewIntent checks it when a tag arrives. Being static, it is shared by every instance
        /// of this activity.
        /// </summary>
        public static string btnNameClick { get; set; }

        /// <summary>
        /// Tap prompt. Each button handler replaces it with its own message, and ShowErrorSeting2
        /// shows it again after a failure so the user can retry with another tap.
        /// </summary>
        MyDialogFragment dialogFragment;
        /// <summary>
        /// Progress dialog. ShowNotifi replaces it with a new one before each operation, and the
        /// tag handlers dismiss whichever one is current.
        /// </summary>
        ProgressDialog pd;
        /// <summary>
        /// Scratch value holding the current time converted into the selected zone. The pickers,
        /// validation and each writer reassign it.
        /// </summary>
        DateTime dtnow;
        /// <summary>
        /// Auto-start moment. The date and time pickers edit it and FillData loads it from
        /// dev.startAt. The second setting block writes its fields at bytes 47 to 52.
        /// </summary>
        DateTime datetimePicker;
        ScrollView scrollViewSetting;
        ProgressDialog progressBar;

        /// <summary>
        /// Scratch values for validation in BtnWrite_Click; max also receives the parsed quarantine
        /// value there.
        /// </summary>
        double max;
        double min;

        /// <summary>
        /// Device type seen at the last successful read. The stop and write paths compare it with
        /// the freshly checked type and send the user back to read when the two differ.
        /// </summary>
        string oldDevice;

        LinearLayout layoutStart;
        TextView tvDate, tvTime;

        /// <summary>
        /// Duration in seconds, plus its split into days and hours. setDuration and the auto-fix in
        /// BtnWrite_Click compute these.
        /// </summary>
        double duration;
        double duraDay;
        double duraHour;
        int interval;

        TimeSpan timeSelected;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before any FindViewById below, since every widget lookup
            // depends on it.
            SetContentView(Resource.Layout.SettingNFC);
            SetTheme(0);
            // The keyboard stays hidden on entry, so the form is not covered before a read fills
            // it.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);


            // Starts in read mode, so the first tap after opening loads the logger's current
            // settings. OnStart shows this dialog when NFC is on.
            btnNameClick = "read";
            dialogFragment = new MyDialogFragment("To read current setting", true);
            dialogFragment.ShowsDialog = true;

            pd = new ProgressDialog(this);
            pd.SetCancelable(false);
            pd.SetCanceledOnTouchOutside(false);

            // The adapter is null on phones without NFC; OnStart, OnResume and OnPause all check
            // for that.
            mAdapter = NfcAdapter.GetDefaultAdapter(this);
            // The pending intent has to exist before OnResume passes it to
            // EnableForegroundDispatch.
            setNfcForeground();

            scrollViewSetting = FindViewById<ScrollView>(Resource.Id.sclViewSetting);

            txtLogerType = FindViewById<EditText>(Resource.Id.txtUnitType);
            txtDescription = FindViewById<EditText>(Resource.Id.txtDes);

            spnTimzone = FindViewById<Spinner>(Resource.Id.spnTimezone);

            rdgUnit = FindViewById<RadioGroup>(Resource.Id.rdgUnit);
            rdbDegC = FindViewById<RadioButton>(Resource.Id.rdbDegC);
            rdbDegF = FindViewById<RadioButton>(Resource.Id.rdbDegF);

            rdbNoContinueM = FindViewById<RadioButton>(Resource.Id.rdbNoContinueM);
            rdbNoStopKey = FindViewById<RadioButton>(Resource.Id.rdbNoStopKey);
            rdgStopkey = FindViewById<RadioGroup>(Resource.Id.rdgStopkey);
            rdgContinous = FindViewById<RadioGroup>(Resource.Id.rdgContinous);

            rdgAutoStart = FindViewById<RadioGroup>(Resource.Id.rdgAutoStart);
            rdbNoAuto = FindViewById<RadioButton>(Resource.Id.rdbNoAuto);
            // Registered before FillData runs, so checking a radio button from code also shows or
            // hides the start row through this handler.
            rdgAutoStart.CheckedChange += RdgAutoStart_CheckedChange;

            spnDelay = FindViewById<Spinner>(Resource.Id.spnDelay);
            txtQuarantine = FindViewById<EditText>(Resource.Id.txtQuarantine);
            // Quarantine is limited to 0–99 while typing. The BCD writers encode it as two decimal
            // digits, and 99 still fits.
            txtQuarantine.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "99") });

            txtDuraDay = FindViewById<EditText>(Resource.Id.txtDuraDay);
            // Duration days are limited to 0–365, and the hour and interval fields to 0–59. Day
            // values above 99 need the two-byte encodings used in the writers.
            txtDuraDay.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "365") });
            txtDuraHour = FindViewById<EditText>(Resource.Id.txtDuraHour);
            txtDuraHour.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });
            txtInterHour = FindViewById<EditText>(Resource.Id.txtInterHour);
            txtInterHour.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });
            txtInterMin = FindViewById<EditText>(Resource.Id.txtInterMin);
            txtInterMin.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });
            txtInterSec = FindViewById<EditText>(Resource.Id.txtInterSec);
            txtInterSec.SetFilters(new IInputFilter[] { new InputFilterMinMax("0", "59") });

           //for ntc channel 1
            ckbNtc = FindViewById<CheckBox>(Resource.Id.ckbNoAlarmTemp);
            txtHighNtc = FindViewById<EditText>(Resource.Id.txtTemp1);
            txtLowNtc = FindViewById<EditText>(Resource.Id.txtTemp2);

            //for PX27 and PX48
            ckbRtd = FindViewById<CheckBox>(Resource.Id.ckbNoAlarmRH);
            txtHighProbe = FindViewById<EditText>(Resource.Id.txtRh1);
            txtLowProbe = FindViewById<EditText>(Resource.Id.txtRh2);

            btnWrite = FindViewById<Button>(Resource.Id.btnWrireSetting);
            btnStop = FindViewById<Button>(Resource.Id.btnStop);

            btnRead = FindViewById<Button>(Resource.Id.btnReadSetting);
            tvUnitNtc1 = FindViewById<TextView>(Resource.Id.tvUtCelcius1);
            tvUnitNtc2 = FindViewById<TextView>(Resource.Id.tvUtCelcius2);
            tvUnitRtd1 = FindViewById<TextView>(Resource.Id.tvUtCelcius3);
            tvUnitRtd2 = FindViewById<TextView>(Resource.Id.tvUtCelcius4);
            tvStatus = FindViewById<TextView>(Resource.Id.txtStatus);
            tvAbientAlarm = FindViewById<TextView>(Resource.Id.tvAlarmTHumid);

            //for ntc channel 1
            lnlTemp14 = FindViewById<LinearLayout>(Resource.Id.lnlTemp14);
            tvHighTem = FindViewById<TextView>(Resource.Id.tvHighTemp);

            //for PX27 and PX48
            lnlHumid1 = FindViewById<LinearLayout>(Resource.Id.lnlHumid1);
            lnlHumid2 = FindViewById<LinearLayout>(Resource.Id.lnlHumid2);
            lnlHumid3 = FindViewById<LinearLayout>(Resource.Id.lnlHumid3);
            tvHighHum = FindViewById<TextView>(Resource.Id.tvHighHum);

            lnloDelay48 = FindViewById<LinearLayout>(Resource.Id.lnloDelay48);
            lnloDelay27 = FindViewById<LinearLayout>(Resource.Id.lnloDelay27);
            txtDelayDay = FindViewById<EditText>(Resource.Id.txtDelayDay);
            txtDelayHour = FindViewById<EditText>(Resource.Id.txtDelayHour);
            txtDelayMin = FindViewById<EditText>(Resource.Id.txtDelayMin);

            lnloQuarantine = FindViewById<LinearLayout>(Resource.Id.lnloQuarantine);
            lnloContiniu = FindViewById<LinearLayout>(Resource.Id.lnloContiniu);

            // Date and time are EditText views used as click targets that open pickers.
            tvDate = FindViewById<EditText>(Resource.Id.tvDate);
            tvDate.Click += TvDate_Click;
            tvTime = FindViewById<EditText>(Resource.Id.tvTime);
            tvTime.Click += TvTime_Click;

            layoutStart = FindViewById<LinearLayout>(Resource.Id.lnlStart);

            //fill timezone
            ArrayAdapter<MyTimeZone> tnzAdapter = new ArrayAdapter<MyTimeZone>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, MyTimeZone.ListTimeZone);
            // Spinner entries are MyTimeZone objects. Their position maps straight into
            // MyTimeZone.ListTimeZone in SpnTimzone_ItemSelected.
            tnzAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnTimzone.Adapter = tnzAdapter;
            spnTimzone.ItemSelected += SpnTimzone_ItemSelected;
            // Delay choices come from a string array resource. The writers read the selected text
            // and either parse it as a byte or map it through a switch to a device code.
            ArrayAdapter spnDelayAdapter = ArrayAdapter.CreateFromResource(this, Resource.Array.DelayArray, Android.Resource.Layout.SimpleSpinnerItem);
            spnDelayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnDelay.Adapter = spnDelayAdapter;

            //set event
            ckbNtc.CheckedChange += CkbTemp_CheckedChange;
            ckbRtd.CheckedChange += CkbHumid_CheckedChange;
            btnStop.Click += BtnStop_Click;
            btnWrite.Click += BtnWrite_Click;
            btnRead.Click += BtnRead_Click;

            // Editing a duration field recomputes the interval, and editing an interval field
            // recomputes the duration. Each handler skips while changedByMe is set.
            txtDuraDay.AfterTextChanged += TxtDuraDay_AfterTextChanged;
            txtDuraHour.AfterTextChanged += TxtDuraHour_AfterTextChanged;
            txtInterHour.AfterTextChanged += TxtInterHour_AfterTextChanged;
            txtInterMin.AfterTextChanged += TxtInterMin_AfterTextChanged;
            txtInterSec.AfterTextChanged += TxtInterSec_AfterTextChanged;

            // Both unit buttons have handlers, so one click runs both: one for the button being
            // checked and one for the button being unchecked. Each sets the same labels and
            // filters.
            rdbDegC.CheckedChange += RdbDegC_CheckedChange;
            rdbDegF.CheckedChange += RdbDegF_CheckedChange;
        }

        /// <summary>
        /// Keeps labels and entry ranges in the unit now in force: Celsius when this button loses
        /// its check, Fahrenheit otherwise. Ranges depend on device type. The Fahrenheit limits are
        /// the Celsius ones converted with F = C × 9/5 + 32, so −35 °C gives −31 °F and 50 °C gives
        /// 122 °F. Types outside the listed probe groups keep whatever probe filter they had.
        /// </summary>
        private void RdbDegF_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked == false)
            {
                tvUnitNtc1.Text = "deg C";
                tvUnitNtc2.Text = "deg C";
                tvUnitRtd1.Text = "deg C";
                tvUnitRtd2.Text = "deg C";

                // The four types served by the BCD writers get a narrower NTC range than all other
                // types.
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
                // The probe range is chosen per probe family; three pairs of types are listed,
                // each with its own limits.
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
                    // −29 °C and 72 °C convert to −20.2 °F and 161.6 °F, which are cut to −20 and
                    // 161 here.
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
        /// Opens a 24-hour time picker preset to the current time in the selected zone. If the
        /// runtime does not know the first zone ID, the conversion throws and the second ID is
        /// tried.
        /// </summary>
        private void TvTime_Click(object sender, EventArgs e)
        {
            try
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
            }
            catch
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
            }
            TimePickerDialog timePickerDialog = new TimePickerDialog(this, TimePickerDialogSet, dtnow.Hour , dtnow.Minute, true);

            timePickerDialog.Show();
        }

        private void TvDate_Click(object sender, EventArgs e)
        {
            try
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
            }
            catch
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
            }
            // Android's date picker counts months from 0, hence Month - 1. Setting MinDate to now
            // keeps past days out of reach.
            DatePickerDialog datePickerDialog = new DatePickerDialog(this, DatepickerDialogSet,
                dtnow.Year, dtnow.Month - 1, dtnow.Day);
            datePickerDialog.DatePicker.MinDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            datePickerDialog.Show();
        }

        /// <summary>
        /// Moves datetimePicker onto the picked date, which keeps the time of day already set.
        /// </summary>
        private void DatepickerDialogSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            datetimePicker = e.Date.Date.Add(datetimePicker.TimeOfDay);
            tvDate.Text = datetimePicker.ToShortDateString();
        }
        /// <summary>
        /// Replaces the hour and minute of datetimePicker and keeps its date, by adding the picked
        /// value and subtracting the old one. For 09:15 and a pick of 14:05: 09:15 + 14 h − 9 h
        /// gives 14:15, then + 5 min − 15 min gives 14:05. Hour and Minute on the right-hand side
        /// are read before the assignment, so they are the old values.
        /// </summary>
        private void TimePickerDialogSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            datetimePicker = datetimePicker.AddHours(e.HourOfDay).AddHours(-datetimePicker.Hour);
            datetimePicker = datetimePicker.AddMinutes(e.Minute).AddMinutes(-datetimePicker.Minute);
            timeSelected = TimeSpan.FromMinutes(e.Minute+ e.HourOfDay);
            // The text shows the moment the second-block writers will send at bytes 47–52.
            tvTime.Text = datetimePicker.ToString("HH:mm");
        }

        /// <summary>
        /// Choosing auto start shows the start row and also resets datetimePicker to now in the
        /// selected zone. An earlier pick is therefore discarded each time auto start is chosen
        /// again.
        /// </summary>
        private void RdgAutoStart_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (e.CheckedId == Resource.Id.rdbAuto)
            {
                layoutStart.Visibility = ViewStates.Visible; 
                try
                {
                    datetimePicker = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
                }
                catch
                {
                    datetimePicker = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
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
        /// Mirror of RdbDegF_CheckedChange from the Celsius button's side: checked means Celsius
        /// ranges and unchecked means Fahrenheit, with the same per-type pairs.
        /// </summary>
        private void RdbDegC_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked == true)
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

        //Read Setting
        private void BtnRead_Click(object sender, EventArgs e)
        {
            // Switches the pending action to read and prompts for a tap; the read itself happens
            // in OnNewIntent.
            btnNameClick = "read";
            dialogFragment = new MyDialogFragment("To Read setting");
            dialogFragment.Show(FragmentManager, "read");
        }

        /// <summary>
        /// The position indexes MyTimeZone.ListTimeZone directly, matching the adapter built in
        /// OnCreate.
        /// </summary>
        void SpnTimzone_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            timezone = MyTimeZone.ListTimeZone[e.Position];
        }

        /// <summary>
        /// Copies the settings held in dev into the form after a read, and runs on the UI thread
        /// through RunOnUiThread. changedByMe stays true throughout, so text assignments to
        /// duration and interval do not trigger recalculation. btnNameClick is cleared at the end,
        /// so later taps do nothing until a button is pressed.
        /// </summary>
        private void FillData()
        {
            changedByMe = true;

            ////START fill data
            txtLogerType.Text = dev.loggerName;
            // Remembered for the device-change check in the stop and write paths.
            oldDevice = dev.deviceType;
            txtDescription.Text = dev.description;
            // On firmware without auto start, both the choice and the start row are hidden.
            if (dev.versionHasAutoStart)
            {
                rdgAutoStart.Visibility = ViewStates.Visible;

                if (dev.autoStart)
                {

                    rdgAutoStart.Check(Resource.Id.rdbAuto);
                    layoutStart.Visibility = ViewStates.Visible;

                    tvTime.Text = dev.startAt.ToString("HH:mm");
                    tvDate.Text = dev.startAt.ToShortDateString();
                    // Seeds the picker state, so the writers send the device's existing start time
                    // unless the user changes it.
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


            //Temperature unit
            if (dev.myChannelInfo[0].channelUnit == "Celsius")
            {

                // Checking a unit button fires both unit handlers, which set labels and ranges.
                // The filters are then set again below from dev.unit.
                rdgUnit.Check(Resource.Id.rdbDegC);
            }
            else
            {
                rdgUnit.Check(Resource.Id.rdbDegF);
            }

            // stop key
            if (dev.stopKey == "Yes")
            {

                rdgStopkey.Check(Resource.Id.rdbHasStopKey);
            }
            else
            {
                rdgStopkey.Check(Resource.Id.rdbNoStopKey);
            }

            //Run Mode
            if (dev.runMode == "Continuous")
            {
                rdgContinous.Check(Resource.Id.rdbContinuous);
            }
            else
            {
                rdgContinous.Check(Resource.Id.rdbNoContinueM);
            }

            lnloContiniu.Visibility = ViewStates.Visible; //defauld visible

            //start delay
            if (dev.deviceType == "27RTDRF" || dev.deviceType == "27LN2RF" || dev.deviceType=="27LN28K" || dev.deviceType == "27RTD8K")
            {
                lnloDelay27.Visibility = ViewStates.Visible;
                lnloDelay48.Visibility = ViewStates.Gone;
                lnloQuarantine.Visibility = ViewStates.Gone;
                // startDelay is in minutes here and is split into days, hours and minutes. For
                // example, 1530 gives day 1, hour (1530 − 1440) / 60 = 1 and minute 30, shown as
                // 01, 01, 30.
                int day = dev.startDelay / (24 * 60);
                int hour = (dev.startDelay - day * (24 * 60)) / 60;
                int min = dev.startDelay - day * (24 * 60) - hour * 60;
                txtDelayDay.Text = day.ToString("00");
                txtDelayHour.Text = hour.ToString("00");
                txtDelayMin.Text = min.ToString("00");

            }
            else
            {
                // Other types select the spinner entry whose text equals the delay value. If none
                // matches, the spinner keeps its current choice.
                SpnSelectValue(spnDelay, dev.startDelay.ToString());
                lnloDelay48.Visibility = ViewStates.Visible;
                lnloDelay27.Visibility = ViewStates.Gone;
                lnloQuarantine.Visibility = ViewStates.Visible;
                // One type hides both quarantine and run mode; the next three hide run mode but
                // show quarantine.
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

            // Entry ranges follow the unit stored on the device, using the same device-type tables
            // as the unit handlers.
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

            //Quarantine
            txtQuarantine.Text = dev.quarantine.ToString();

            //Duration
            txtDuraDay.Text = dev.durationDay.ToString();
            txtDuraHour.Text = dev.durationHour.ToString();

            //Interval
            txtInterHour.Text = dev.intervalHour.ToString();
            txtInterMin.Text = dev.intervalMin.ToString();
            txtInterSec.Text = dev.intervalSec.ToString();

            //alarm for ntc channel1
            if (dev.myChannelInfo[0].hasAlarm)
            {
                // The checkbox means "no alarm", so an active alarm unticks it and shows the
                // stored thresholds. ToString uses the phone's culture and may produce a comma;
                // BtnWrite_Click turns commas back into dots before parsing.
                ckbNtc.Checked = false;
                txtHighNtc.Text = dev.myChannelInfo[0].channelHA.ToString();
                txtLowNtc.Text = dev.myChannelInfo[0].channelLA.ToString();
            }
            else
            {
                ckbNtc.Checked = true;
                // Unticking the box later shows these views again through CkbTemp_CheckedChange.
                VisibleAlarmTemp(ViewStates.Gone);
            }
            //alarm for rtd channel2
            if ( dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65")
            {
                // The listed types have a single alarm channel: the channel-2 rows are hidden and
                // the heading reads Temperature. All other types show both channels and read their
                // limits from myChannelInfo[1].
                VisibleChannel2Alarm(true);
            }
            else
            {
                VisibleChannel2Alarm(false);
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


            //select timezone
            for (int i = 0; i < MyTimeZone.ListTimeZone.Count; i++)
            {
                // Selects the first zone whose ID contains the device's zone ID. When the
                // selection changes, SpnTimzone_ItemSelected updates timezone to match.
                if (MyTimeZone.ListTimeZone[i].TimeZoneID.Contains(dev.timezoneID))
                {
                    spnTimzone.SetSelection(i);
                    break; //exit for 
                }
            }

            // Stop is offered only while the logger reports one of the two running states.
            if (dev.deviceStt == "pexo_run" || dev.deviceStt == "Measurem")
            {
                btnStop.Visibility = ViewStates.Visible;
            }
            else
            {
                btnStop.Visibility = ViewStates.Gone;
            }

            if (dev.quarantine == 255) //if single use -> clear stop condition
            {
                ClearSC();
            }
            btnWrite.Visibility = ViewStates.Visible;
            tvStatus.Text = "Logger status: " + dev.deviceStt;
            btnNameClick = "";

            changedByMe = false;

        }



        /// <summary>
        /// The adapter passed to checkNFC may be null. The read prompt created in OnCreate is shown
        /// each time the activity starts with NFC switched on.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            NfcCommands.checkNFC(this, mAdapter, this);
            if (mAdapter != null)
            {
                if (mAdapter.IsEnabled)
                {
                    dialogFragment.Show(FragmentManager, "Setting");
                }
            }
        }

        /// <summary>
        /// Entry point for every tapped tag, delivered here by foreground dispatch. It builds a
        /// fresh NfcCommands for the tag, then acts on btnNameClick. Read runs entirely on a worker
        /// thread. Stop and write first check the device synchronously on the UI thread, close that
        /// connection, then reconnect on a worker thread to do the work. With no pending action,
        /// the tag is ignored after the phone check.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            if (NfcAdapter.ActionTagDiscovered.Equals(intent.Action))
            {
                tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
                nfcCmd = new NfcCommands(tag, dev);
                // Stops early when the phone's NFC hardware cannot handle this tag type, before
                // any mode-specific work.
                if (!nfcCmd.CheckPhoneNFC())
                {
                    ShowErrorSetting("Unsupported type of NFC card on your phone! \r\n");
                    return;
                }

                if (btnNameClick == "read")
                {
                    ShowNotifi("Read current setting...");

                    // The worker thread keeps blocking tag I/O off the UI thread, and short sleeps
                    // space out the exchanges. Widget updates go through RunOnUiThread, and errors
                    // go through ShowErrorSeting2, which marshals itself.
                    new Thread(() =>
                    {
                        Thread.Sleep(200);
                        try
                        {
                            if (!nfcCmd.Connect())
                            {
                                // Clearing the mode stops a stray tap from repeating the read.
                                // ShowErrorSeting2 restores the mode when the user presses OK.
                                btnNameClick = "";
                                ShowErrorSeting2("Cannot connect to device!", "read");
                                return;
                            }
                            Thread.Sleep(200);
                            if (!nfcCmd.CheckDevice())
                            {
                                btnNameClick = "";
                                ShowErrorSeting2("Check device fail", "read");

                                return;
                            }
                            Thread.Sleep(200);
                            nfcCmd.CheckNewVersion(dev.deviceType);

                            // The read sequence depends on type: three blocks for this group, one
                            // call for the four BCD types, and ReadSettingPexo27 for all remaining
                            // types.
                            if (dev.deviceType == "PEXO-48" || dev.deviceType == "PEXO-53rh"
                                || dev.deviceType == "PEXO-53A" || dev.deviceType == "PX48RTD")
                            {
                                nfcCmd.ReadSetting1();
                                Thread.Sleep(100);
                                nfcCmd.ReadSetting2();
                                Thread.Sleep(100);
                                nfcCmd.ReadSetting3();
                            }
                            else if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                            {
                                Thread.Sleep(200);
                                nfcCmd.ReadSettingPx55();
                            }
                            else
                            {
                                Thread.Sleep(100);
                                nfcCmd.ReadSettingPexo27();
                            }

                            RunOnUiThread(() =>
                            {
                                // FillData touches widgets, so it is posted to the UI thread.
                                FillData();
                            });
                        }
                        catch (Exception)
                        {
                            btnNameClick = "";
                            ShowErrorSeting2("Tag was lost!", "read");
                        }
                        finally
                        {
                            // Runs on success and failure alike, so the progress dialog is
                            // dismissed and the tag connection released either way.
                            pd.Dismiss();
                            nfcCmd.Close();
                        }
                    }).Start();
                }
                else if (btnNameClick == "stop")
                {
                    ShowNotifi("Stopping....");
                    // The tap prompt closes at once. The device check below runs on the UI thread
                    // before the worker starts.
                    dialogFragment.Dismiss();
                    #region " Check Device"
                    try
                    {
                        // Read Device
                        if (nfcCmd.Connect())
                        {
                            Thread.Sleep(100);
                            if (nfcCmd.CheckDevice())
                            {
                                // A device type different from the last read means the form does
                                // not describe this logger. The mode goes back to read, so the
                                // next tap reloads the form.
                                if (oldDevice != dev.deviceType)
                                {
                                    ShowErrorSetting("Logger has changed, Please Read setting first");
                                    btnNameClick = "read";                                 
                                    pd.Dismiss();
                                    return;

                                }
                            }
                            else
                            {
                                ShowErrorSeting2("Cannot check device", "stop");
                                pd.Dismiss();
                                return;
                            }
                        }
                        else
                        {
                            ShowErrorSeting2("Cannot connect to logger", "stop");
                            pd.Dismiss();
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        ShowErrorSeting2("Tag was lost", "stop");
                        pd.Dismiss();
                        return;
                    }
                    finally
                    {
                        // The check connection is closed here on every path, including the early
                        // returns, before the worker reconnects.
                        nfcCmd.Close();
                    }

                    #endregion
                    #region "Stopping"
                    // Worker thread for the actual stop. Errors shown here re-arm stop on OK,
                    // except a failed connect, which re-arms read.
                    new Thread(() =>
                        {
                            try
                            {
                                Thread.Sleep(100);
                                if (!nfcCmd.Connect())
                                {
                                    btnNameClick = "";
                                    ShowErrorSeting2("Cannot connect to device!", "read");
                                    return;
                                }

                                // The four listed types use a different stop command from all the
                                // others.
                                if (dev.deviceType == "27LN2RF" || dev.deviceType == "27RTDRF" || dev.deviceType == "27LN28K" || dev.deviceType == "27RTD8K")
                                {
                                    Thread.Sleep(100);
                                    nfcCmd.StopLogger27();
                                }
                                else
                                {
                                    Thread.Sleep(50);
                                    nfcCmd.StopLogging();
                                }
                                Thread.Sleep(300);
                                // CheckDevice refreshes dev.deviceStt, which decides the status
                                // line; either of the two states checked counts as stopped.
                                nfcCmd.CheckDevice();
                                RunOnUiThread(() =>
                                {
                                    if (dev.deviceStt == "pexostop" || dev.deviceStt == "Ready Rd")
                                    {
                                        tvStatus.Text = "Logger has stopped!";
                                    }
                                    else
                                    {
                                        tvStatus.Text = "Stop fail, please tap again!";
                                    }
                                });
                            }
                            catch (Exception)
                            {
                                ShowErrorSeting2("Tag was lost, Please tap again!", "stop");
                                return;
                            }
                            finally
                            {
                                nfcCmd.Close();
                                pd.Dismiss();
                            }
                        }).Start();
                    #endregion
                }


                else if (btnNameClick == "write")
                {

                    // Write pre-check, all on the UI thread: connect, read the type's current
                    // settings, refuse single-use devices, then confirm the type matches the last
                    // read.
                    dialogFragment.Dismiss();
                    ShowNotifi("Writting...");
                    #region " Check Device"
                    try
                    {
                        // Read Device
                        if (nfcCmd.Connect())
                        {
                            if (dev.deviceType == "PEXO-48" || dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-53A" || dev.deviceType == "PX48RTD")
                            {
                                Thread.Sleep(50);
                                nfcCmd.ReadSetting1();
                            }
                            else if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                            {
                                Thread.Sleep(200);
                                nfcCmd.ReadSettingPx55();
                            }
                            else
                            {
                                Thread.Sleep(50);
                                nfcCmd.ReadSettingPexo27();
                            }

                            // A device whose UsageMode is "The End" is single use, so the write is
                            // refused and the mode returns to read.
                            if (dev.UsageMode == "The End")
                            {
                                ShowErrorSetting("Device has been configured as SINGLE USE \nCannot be configured any more.");
                                btnNameClick = "read";
                                pd.Dismiss();
                                return;
                            }

                            Thread.Sleep(200);
                            if (nfcCmd.CheckDevice())
                            {
                                if (oldDevice != dev.deviceType)
                                {
                                    ShowErrorSetting("Logger has changed, Please Read setting first");
                                    btnNameClick = "read";
                                    
                                    pd.Dismiss();
                                    return;

                                }
                            }
                            else
                            {
                                ShowErrorSeting2("Cannot check device", "write");
                                pd.Dismiss();
                                return;
                            }
                        }
                        else
                        {

                            ShowErrorSeting2("Cannot connect to logger", "write");
                            pd.Dismiss();
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        ShowErrorSeting2("Tag was lost",  "write");
                        // The dialog may already be gone at this point, so it is dismissed only if
                        // it is still showing.
                        if (pd.IsShowing)
                        {
                            pd.Dismiss();
                        }
                        return;
                    }
                    finally
                    {
                        nfcCmd.Close();
                    }
                    #endregion
                    #region " Writting setting"
                    // Worker thread for the actual write, started one second after the check
                    // closed its connection. The four types in the first branch write two blocks
                    // and need both replies to be WriteOk. All other types need masterReset to
                    // answer mresetok, then write their blocks and finish with endSetting, whose
                    // endsetok answer alone decides the status text.
                    new Thread(() =>
                    {
                        Thread.Sleep(1000);
                        try
                        {
                            if (dev.deviceType == "27RTDRF" || dev.deviceType == "27LN2RF" ||dev.deviceType == "27RTD8K" || dev.deviceType == "27LN28K")
                            {
                                // "THE END" as status marks a single-use device; the alert closes
                                // the activity on OK.
                                if (dev.deviceStt != "THE END")
                                {
                                    Thread.Sleep(50);
                                    bool st27 = WritesettingPx27();
                                    // &= keeps a failure from the first block; the timezone block
                                    // is sent either way.
                                    st27 &= WriteTimezonePx27();
                                    RunOnUiThread(() =>
                                    {
                                        if (st27 == true)
                                        {
                                            tvStatus.Text = "Write done!";
                                            Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();

                                        }
                                        else
                                        {
                                            tvStatus.Text = "Write setting fail! Please tap again to write!\n";
                                            Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();
                                        }
                                    });
                                }
                                else
                                {
                                    RunOnUiThread(() =>
                                    {
                                        showAlertError("Logger in single mode");
                                        btnWrite.Visibility = ViewStates.Gone;
                                        btnStop.Visibility = ViewStates.Gone;
                                    });
                                }

                            }
                            else
                            {
                                Thread.Sleep(200);
                                // The masterReset answer decides the path: mresetok continues,
                                // singlend leads to an alert that closes the activity, and
                                // anything else reports failure.
                                string masterReset = nfcCmd.masterReset();
                                Thread.Sleep(200);
                                if (masterReset == "mresetok")
                                {
                                    // The outcome shown comes from endSetting below rather than
                                    // from these writers' return values.
                                    if (dev.deviceType == "PEXO-55A")
                                    {
                                        WriteSettingPx55A();
                                    }
                                    else if (dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65")
                                    {
                                        Thread.Sleep(400);
                                        WriteSettingPx41P();
                                    }
                                    else if (dev.deviceType == "PEXO65LN")
                                    {
                                        Thread.Sleep(400);
                                        WriteSettingPx65LN();
                                    }
                                    else
                                    {

                                        Writesetting1();
                                        // One type sends only the timezone and start block as its
                                        // second block; the others send WriteSetting2, which also
                                        // carries the channel-2 alarm.
                                        if (dev.deviceType == "PEXO-53A")
                                        {
                                            WriteTimezonePx53A();
                                        }
                                        else
                                        {
                                            Thread.Sleep(100);
                                            WriteSetting2();
                                        }
                                    }
                                    Thread.Sleep(100);
                                    string endSetting = nfcCmd.endSetting();
                                    RunOnUiThread(() =>
                                    {
                                        if (endSetting == "endsetok")
                                        {
                                            tvStatus.Text = "Write done!";
                                            Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();

                                        }
                                        else
                                        {
                                            tvStatus.Text = "Write setting fail! Please try again!\n";
                                            Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();
                                        }
                                    });
                                }
                                else
                                {
                                    RunOnUiThread(() =>
                                    {
                                        if (masterReset == "singlend")
                                        {
                                            showAlertError("Single end");
                                            btnWrite.Visibility = ViewStates.Gone;
                                            btnStop.Visibility = ViewStates.Gone;
                                            pd.Dismiss();
                                        }
                                        else
                                        {
                                            tvStatus.Text = "Write setting fail! Please try again!\n";
                                            Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();
                                        }

                                    });
                                }
                            }
                        }
                        catch
                        {
                            ShowErrorSeting2("TAG was lost, please tap again to write", "write");
                        }
                        finally
                        {
                            pd.Dismiss();
                            // Clears the pending action after every write attempt, so a further
                            // tap does nothing until a button is pressed. ShowErrorSeting2 re-arms
                            // write when the user confirms its error, which happens after this
                            // point.
                            btnNameClick = "";
                        }
                    }).Start();//end write
                    #endregion
                }

            }
        }

        /// <summary>
        /// Loads fixed defaults into the form; FillData calls it when quarantine is 255.
        /// changedByMe suppresses the duration and interval handlers, so the defaults stay as
        /// written: 0 days 4 hours duration, 2 s interval, both no-alarm boxes ticked, and 20/10 as
        /// placeholder limits.
        /// </summary>
        void ClearSC()
        {
            changedByMe = true;

            txtDescription.Text = "Demo Logger";
            // Selecting the first zone updates timezone through the spinner's handler.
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
        /// Builds and sends the first 64-byte setting block, in plain binary, for types without a
        /// dedicated writer. Layout: 2 unit, 3 run/stop flags, 4–7 NTC high and low alarm, 8 delay,
        /// 9 quarantine, 10–11 duration days, 12 hours, 13–15 interval, 16–21 clock in the selected
        /// zone, description from 40. Returns true only when the reply starts with write_ok. After
        /// a successful connect, the connection is closed on every path.
        /// </summary>
        private bool Writesetting1()
        {
            double low, high;
            byte[] buffers = new byte[64];

            //overide the last setting
            buffers[0] = 0x01;
            // WriteSetting2 and WritesettingPx27 put other values at index 1.
            buffers[1] = 0xC8;

            if (nfcCmd.Connect())
            {
                if (rdgUnit.CheckedRadioButtonId == Resource.Id.rdbDegC)
                {
                    buffers[2] = 0xAC;//uint is C
                }
                else
                {
                    buffers[2] = 0xAF;//uint is F
                }

                //keystart stop
                if (rdbNoStopKey.Checked == true)
                {
                    // Byte 3 packs two flags: bit 0 is set when there is no stop key, bit 1 for
                    // continuous run. So no key and not continuous gives 1, no key and continuous
                    // gives 3, a key and not continuous gives 0, and a key and continuous gives 2.
                    if (rdbNoContinueM.Checked == true)
                    {
                        buffers[3] = 0x01;
                    }
                    else
                    {
                        buffers[3] = 0x03;
                    }
                }
                else
                {
                    if (rdbNoContinueM.Checked == true)
                    {
                        buffers[3] = 0x00;
                    }
                    else
                    {
                        buffers[3] = 0x02;
                    }
                }

                //alarm
                if (ckbNtc.Checked == false)
                {
                    //max Temp
                    high = (double.Parse(txtHighNtc.Text, enuCulture)) * 10;
                    //min temp
                    low = (double.Parse(txtLowNtc.Text, enuCulture)) * 10;

                    // Thresholds are sent as tenths. Negative values are offset by 32768, then
                    // split into a low byte at 4 and a high byte at 5. Example: −5.5 → −55 →
                    // 32713, giving high 127 and low 201. Dividing by 256 leaves a fraction, which
                    // the byte cast truncates.
                    if (high < 0)
                    {
                        high = high + 32768;
                    }
                    if (low < 0)
                    {
                        low = low + 32768;
                    }
                    buffers[5] = (byte)((high) / 256);
                    buffers[4] = (byte)((high) % 256);

                    buffers[7] = (byte)((low) / 256);
                    buffers[6] = (byte)((low) % 256);
                }
                else
                {
                    // With the no-alarm box ticked, both thresholds get the fixed value 2000,
                    // split as 7 (high) and 208 (low).
                    high = 2000;
                    low = 2000;
                    buffers[5] = (byte)((high) / 256);
                    buffers[4] = (byte)((high) % 256);

                    buffers[7] = (byte)((low) / 256);
                    buffers[6] = (byte)((low) % 256);
                }

                //start delay
                buffers[8] = byte.Parse(spnDelay.SelectedItem.ToString());

                //Quarantine
                //max value = 99
                buffers[9] = byte.Parse(txtQuarantine.Text, enuCulture);

                //duration day
                buffers[11] = (byte)((double.Parse(txtDuraDay.Text, enuCulture)) / 100);
                // This line and the line above split days in base 100, not 256: 365 gives 3 at
                // byte 11 and 65 at byte 10.
                buffers[10] = (byte)((double.Parse(txtDuraDay.Text, enuCulture)) % 100);

                //Duration Hour
                buffers[12] = (byte)double.Parse(txtDuraHour.Text, enuCulture);

                //Inteval hour
                buffers[13] = byte.Parse(txtInterHour.Text);
                //Interval min
                buffers[14] = byte.Parse(txtInterMin.Text);
                //Interval sec
                buffers[15] = byte.Parse(txtInterSec.Text);
                //Reset clock
                try
                {
                    // The clock bytes are the phone's current time in the selected zone, in plain
                    // binary, with the year stored as an offset from 2000.
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
                }
                catch(Exception)
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
                }

               
                buffers[16] = (byte)dtnow.Second;
                buffers[17] = (byte)dtnow.Minute;
                buffers[18] = (byte)dtnow.Hour;

                buffers[19] = (byte)dtnow.Day;
                buffers[20] = (byte)dtnow.Month;
                buffers[21] = (byte)(dtnow.Year - 2000);

                //Description
                if (txtDescription.Text != "")
                {
                    // The description is placed from byte 40 onward. When it is empty, those bytes
                    // keep the zeros of the new array.
                    mFunction.StrToArray(txtDescription.Text, ref buffers, 40);
                }

                //Write
                try
                {
                    // The reply is read back after 100 ms, and its first 8 characters must spell
                    // write_ok.
                    nfcCmd.writeSRAMBlock(buffers);
                    Thread.Sleep(100);
                    buffers = nfcCmd.readSRAMBlock();
                    if (mFunction.ArrayToStr(ref buffers, 0, 8) == "write_ok")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                finally { nfcCmd.Close(); }
            }
            // Reached only when the connection fails, in which case no bytes are sent.
            return false;

        }
        /// <summary>
        /// Sends the second setting block. Channel-2 thresholds go at 2–5, but only when the
        /// channel rows are visible; otherwise those bytes stay zero. The zone ID text starts at 6,
        /// the auto-start flag is at 46 and the start moment is at 47–52. Returns true only on a
        /// write_ok reply.
        /// </summary>
        private bool WriteSetting2()
        {
            double low, high;
            byte[] buffers = new byte[64];

            //write setting 2
            buffers[1] = 0xC9;

            //channel 2
            if (lnlHumid1.Visibility == ViewStates.Visible)
            {

                //alarm
                if (ckbRtd.Checked == false)
                {
                    //max probe
                    high = (double.Parse(txtHighProbe.Text, enuCulture)) * 10;
                    //min probe
                    low = (Double.Parse(txtLowProbe.Text, enuCulture)) * 10;


                    if (high < 0)
                    {
                        high = high + 32768;
                    }
                    if (low < 0)
                    {
                        low = low + 32768;
                    }
                    buffers[3] = (byte)((high) / 256);
                    buffers[2] = (byte)((high) % 256);

                    buffers[5] = (byte)((low) / 256);
                    buffers[4] = (byte)((low) % 256);
                }
                else
                {
                    high = 2000;
                    low = 2000;

                    // With the no-alarm box ticked, the fixed value is 2000. For one probe type on
                    // firmware with auto start it is 10000 instead, split as 39 and 16.
                    if (dev.versionHasAutoStart && dev.deviceType == "PX48RTD")
                    {
                        high = 10000;
                        low = 10000;
                    }
                    buffers[3] = (byte)(high / 256);
                    buffers[2] = (byte)(high % 256);

                    buffers[5] = (byte)(low / 256);
                    buffers[4] = (byte)(low % 256);
                }


            }

            //Timezone ID
            mFunction.StrToArray(timezone.TimeZoneID, ref buffers, 6);

            //auto start
            if (rdbNoAuto.Checked == false)
            {
                // 0xAE is sent when auto start is chosen and 0xAD when it is not. The start bytes
                // below are sent in both cases.
                buffers[46] = 0xAE;
            }
            else
            {
                buffers[46] = 0xAD;
            }

            // The start moment goes out in plain binary with the year as an offset from 2000; for
            // example, 14:05:00 sends 0, 5, 14.
            buffers[47] = (byte)datetimePicker.Second;
            buffers[48] = (byte)datetimePicker.Minute;
            buffers[49] = (byte)datetimePicker.Hour;

            buffers[50] = (byte)datetimePicker.Day;
            buffers[51] = (byte)datetimePicker.Month;
            buffers[52] = (byte)(datetimePicker.Year - 2000);



            //Real write
            try
            {
                if (nfcCmd.Connect())
                {
                    nfcCmd.writeSRAMBlock(buffers);
                    Thread.Sleep(100);
                    buffers = nfcCmd.readSRAMBlock();
                    if (mFunction.ArrayToStr(ref buffers, 0, 8) == "write_ok")
                    {
                        return true;
                    }

                }
                return false;

            }
            catch
            {
                return false;
            }
            finally { nfcCmd.Close(); }
        }

        /// <summary>
        /// The same second block as WriteSetting2 but without channel-2 thresholds, so bytes 2–5
        /// are zero. One type uses it in place of WriteSetting2.
        /// </summary>
        private bool WriteTimezonePx53A()
        {
            byte[] buffers = new byte[64];

            //write setting 2
            buffers[1] = 0xC9;
            //Timezone ID
            mFunction.StrToArray(timezone.TimeZoneID, ref buffers, 6);

            //auto start
            if (rdbNoAuto.Checked == false)
            {
                buffers[46] = 0xAE;
            }
            else
            {
                buffers[46] = 0xAD;
            }

            buffers[47] = (byte)datetimePicker.Second;
            buffers[48] = (byte)datetimePicker.Minute;
            buffers[49] = (byte)datetimePicker.Hour;

            buffers[50] = (byte)datetimePicker.Day;
            buffers[51] = (byte)datetimePicker.Month;
            buffers[52] = (byte)(datetimePicker.Year - 2000);



            //Real write
            try
            {
                if (nfcCmd.Connect())
                {
                    nfcCmd.writeSRAMBlock(buffers);
                    Thread.Sleep(100);
                    buffers = nfcCmd.readSRAMBlock();
                    if (mFunction.ArrayToStr(ref buffers, 0, 8) == "write_ok")
                    {
                        return true;
                    }

                }
                return false;

            }
            catch
            {
                return false;
            }
            finally { nfcCmd.Close(); }
        }
        /// <summary>
        /// Splits a number into a plain hundreds byte and a packed-BCD byte for the last two
        /// digits, so 365 gives { 3, 0x65 }. Callers store index 1 at the lower buffer position and
        /// index 0 at the higher one.
        /// </summary>
        private static byte[] Number2BcdArr(int number)
        {
            byte highBytes = (byte)(number / 100);
            int lowBytes = number % 100;
            byte lowBytesTranformed = (byte)(((lowBytes / 10) << 4) + (((lowBytes % 10) & 0xF)));
            return new byte[] { highBytes, lowBytesTranformed };
        }

        /// <summary>
        /// Packs a two-digit number as BCD, with the tens digit in the high nibble, so "47" becomes
        /// 0x47. Inputs above 99 spill into the high nibble; 150 gives 0xF0.
        /// </summary>
        private static byte Number2Bcd(string num)
        {
            int number = int.Parse(num, enuCulture);
            return (byte)(((number / 10) << 4) + (((number % 10) & 0xF)));
        }

        /// <summary>
        /// The same packing for an int, used for the clock fields. For the year it receives the
        /// offset from 2000.
        /// </summary>
        private static byte Number2Bcd(int number)
        {
            return (byte)(((number / 10) << 4) + (((number % 10) & 0xF)));
        }


        /// <summary>
        /// First setting block for one type, with counts and clock packed as BCD. It differs from
        /// Writesetting1 in several ways: byte 3 holds only the stop-key flag, negative thresholds
        /// are offset by 4096, the no-alarm value is 1500, the delay is a mapped code, byte 9 is
        /// zero, and the zone ID starts at byte 22. An invalid duration entry shows an error and
        /// returns false with the connection closed.
        /// </summary>
        private bool WriteSettingPx55A()
        {
            double low, high;
            byte[] buffers = new byte[64];

            //overide the last setting
            buffers[0] = 0x01;
            buffers[1] = 0xC8;

            if (nfcCmd.Connect())
            {
                if (rdgUnit.CheckedRadioButtonId == Resource.Id.rdbDegC)
                {
                    buffers[2] = 0xAC;//uint is C
                }
                else
                {
                    buffers[2] = 0xAF;//uint is F
                }

                //keystart stop
                if (rdbNoStopKey.Checked == true)
                {
                    buffers[3] = 0x01;
                }
                else
                {
                    buffers[3] = 0x00;
                }

                //alarm
                if (ckbNtc.Checked == false)
                {
                    //max Temp
                    high = (double.Parse(txtHighNtc.Text, enuCulture)) * 10;
                    //min temp
                    low = (double.Parse(txtLowNtc.Text, enuCulture)) * 10;
                    // With the 4096 offset, −5.5 → −55 → 4041, split as 15 at byte 5 and 201 at
                    // byte 4.
                    if (high < 0)
                    {
                        high = high + 4096;
                    }
                    if (low < 0)
                    {
                        low = low + 4096;
                    }
                    buffers[5] = (byte)((high) / 256);
                    buffers[4] = (byte)((high) % 256);

                    buffers[7] = (byte)((low) / 256);
                    buffers[6] = (byte)((low) % 256);
                }
                else
                {
                    high = 1500;
                    low = 1500;
                    buffers[5] = (byte)((high) / 256);
                    buffers[4] = (byte)((high) % 256);

                    buffers[7] = (byte)((low) / 256);
                    buffers[6] = (byte)((low) % 256);
                }

                //start delay
                switch (spnDelay.SelectedItem.ToString())
                {
                    // The spinner text maps to a device code: 5, 15, 30 and 60 give 0 to 3, while
                    // 0 and any other text give 4.
                    case "0":
                        buffers[8] = 4;
                        break;
                    case "5":
                        buffers[8] = 0;
                        break;
                    case "15":
                        buffers[8] = 1;
                        break;
                    case "30":
                        buffers[8] = 2;
                        break;
                    case "60":
                        buffers[8] = 3;
                        break;
                    default:
                        buffers[8] = 4;
                        break;
                }

                buffers[9] = 0;

                //Duration day

                try
                {
                    // BCD day split: 365 gives 0x65 at byte 10 and 3 at byte 11.
                    byte[] dayBytes = Number2BcdArr(int.Parse(txtDuraDay.Text, enuCulture));
                    buffers[10] = dayBytes[1];
                    buffers[11] = dayBytes[0];
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in duration Day!");
                    txtDuraDay.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }

                //Duration Hour
                try
                {
                    buffers[12] = Number2Bcd(txtDuraHour.Text);
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in duration Hour!");
                    txtDuraHour.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }
                //Inteval hour
                buffers[13] = Number2Bcd(txtInterHour.Text);
                //Interval min
                buffers[14] = Number2Bcd(txtInterMin.Text);
                //Interval sec
                buffers[15] = Number2Bcd(txtInterSec.Text);
                //Reset clock
                try
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
                }
                catch (Exception)
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
                }


                // Clock fields are sent as BCD, so minute 47 goes out as 0x47.
                buffers[16] = Number2Bcd(dtnow.Second);
                buffers[17] = Number2Bcd(dtnow.Minute);
                buffers[18] = Number2Bcd(dtnow.Hour);

                buffers[19] = Number2Bcd(dtnow.Day);
                buffers[20] = Number2Bcd(dtnow.Month);
                buffers[21] = Number2Bcd(dtnow.Year - 2000);
                // The zone ID text starts at byte 22, ahead of the description at 40.
                mFunction.StrToArray(timezone.TimeZoneID, ref buffers, 22);
                //Description
                if (txtDescription.Text != "")
                {
                    mFunction.StrToArray(txtDescription.Text, ref buffers, 40);
                }

                //Write
                try
                {
                    nfcCmd.writeSRAMBlock(buffers);
                    Thread.Sleep(100);
                    buffers = nfcCmd.readSRAMBlock();
                    if (mFunction.ArrayToStr(ref buffers, 0, 8) == "write_ok")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                finally { nfcCmd.Close(); }
            }
            return false;

        }
        /// <summary>
        /// First block for two types. It is identical to WriteSettingPx55A, except that quarantine
        /// is written at byte 9 as BCD and the reply is awaited for 500 ms instead of 100.
        /// </summary>
        private bool WriteSettingPx41P()
        {
            double low, high;
            byte[] buffers = new byte[64];

            //overide the last setting
            buffers[0] = 0x01;
            buffers[1] = 0xC8;

            if (nfcCmd.Connect())
            {
                if (rdgUnit.CheckedRadioButtonId == Resource.Id.rdbDegC)
                {
                    buffers[2] = 0xAC;//uint is C
                }
                else
                {
                    buffers[2] = 0xAF;//uint is F
                }

                //keystart stop
                if (rdbNoStopKey.Checked == true)
                {
                    buffers[3] = 0x01;
                }
                else
                {
                    buffers[3] = 0x00;
                }

                //alarm
                if (ckbNtc.Checked == false)
                {
                    //max Temp
                    high = (double.Parse(txtHighNtc.Text, enuCulture)) * 10;
                    //min temp
                    low = (double.Parse(txtLowNtc.Text, enuCulture)) * 10;
                    if (high < 0)
                    {
                        high = high + 4096;
                    }
                    if (low < 0)
                    {
                        low = low + 4096;
                    }
                    buffers[5] = (byte)((high) / 256);
                    buffers[4] = (byte)((high) % 256);

                    buffers[7] = (byte)((low) / 256);
                    buffers[6] = (byte)((low) % 256);
                }
                else
                {
                    high = 1500;
                    low = 1500;
                    buffers[5] = (byte)((high) / 256);
                    buffers[4] = (byte)((high) % 256);

                    buffers[7] = (byte)((low) / 256);
                    buffers[6] = (byte)((low) % 256);
                }

                //start delay
                switch (spnDelay.SelectedItem.ToString())
                {
                    case "0":
                        buffers[8] = 4;
                        break;
                    case "5":
                        buffers[8] = 0;
                        break;
                    case "15":
                        buffers[8] = 1;
                        break;
                    case "30":
                        buffers[8] = 2;
                        break;
                    case "60":
                        buffers[8] = 3;
                        break;
                    default:
                        buffers[8] = 4;
                        break;
                }

                //Quarantine
                //max value = 99
                try
                {
                    // A quarantine of up to 99 fits one BCD byte; 12 becomes 0x12.
                    buffers[9] = Number2Bcd(txtQuarantine.Text);
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in quarantine!");
                    txtQuarantine.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }

                //Duration day

                try
                {
                    byte[] dayBytes = Number2BcdArr(int.Parse(txtDuraDay.Text, enuCulture));
                    buffers[10] = dayBytes[1];
                    buffers[11] = dayBytes[0];
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in duration Day!");
                    txtDuraDay.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }

                //Duration Hour
                try
                {
                    buffers[12] = Number2Bcd(txtDuraHour.Text);
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in duration Hour!");
                    txtDuraHour.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }
                //Inteval hour
                buffers[13] = Number2Bcd(txtInterHour.Text);
                //Interval min
                buffers[14] = Number2Bcd(txtInterMin.Text);
                //Interval sec
                buffers[15] = Number2Bcd(txtInterSec.Text);
                //Reset clock
                try
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
                }
                catch (Exception)
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
                }


                buffers[16] = Number2Bcd(dtnow.Second);
                buffers[17] = Number2Bcd(dtnow.Minute);
                buffers[18] = Number2Bcd(dtnow.Hour);

                buffers[19] = Number2Bcd(dtnow.Day);
                buffers[20] = Number2Bcd(dtnow.Month);
                buffers[21] = Number2Bcd(dtnow.Year - 2000);
                mFunction.StrToArray(timezone.TimeZoneID, ref buffers, 22);
                //Description
                if (txtDescription.Text != "")
                {
                    mFunction.StrToArray(txtDescription.Text, ref buffers, 40);
                }

                //Write
                try
                {
                    nfcCmd.writeSRAMBlock(buffers);
                    // This writer waits longer before reading the reply than Writesetting1 and
                    // WriteSettingPx55A do.
                    Thread.Sleep(500);
                    buffers = nfcCmd.readSRAMBlock();
                    if (mFunction.ArrayToStr(ref buffers, 0, 8) == "write_ok")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                finally { nfcCmd.Close(); }
            }
            return false;

        }
        /// <summary>
        /// The single block for one type: the WriteSettingPx41P layout in a 66-byte buffer, with
        /// probe alarm thresholds appended at bytes 60–63 using the same tenths and 4096 offset.
        /// Both alarm pairs are split after their branches, so the ticked and unticked paths share
        /// one encoding.
        /// </summary>
        private bool WriteSettingPx65LN()
        {
            double low, high;
            byte[] buffers = new byte[66];

            //overide the last setting
            buffers[0] = 0x01;
            buffers[1] = 0xC8;

            if (nfcCmd.Connect())
            {
                if (rdgUnit.CheckedRadioButtonId == Resource.Id.rdbDegC)
                {
                    buffers[2] = 0xAC;//uint is C
                }
                else
                {
                    buffers[2] = 0xAF;//uint is F
                }

                //keystart stop
                if (rdbNoStopKey.Checked == true)
                {
                    buffers[3] = 0x01;
                }
                else
                {
                    buffers[3] = 0x00;
                }

                //alarm
                if (ckbNtc.Checked == false)
                {
                    //max Temp
                    high = (double.Parse(txtHighNtc.Text, enuCulture)) * 10;
                    //min temp
                    low = (double.Parse(txtLowNtc.Text, enuCulture)) * 10;
                    if (high < 0)
                    {
                        high = high + 4096;
                    }
                    if (low < 0)
                    {
                        low = low + 4096;
                    }
                }
                else
                {
                    high = 1500;
                    low = 1500;
                }
                buffers[5] = (byte)((high) / 256);
                buffers[4] = (byte)((high) % 256);
                buffers[7] = (byte)((low) / 256);
                buffers[6] = (byte)((low) % 256);

                //start delay
                switch (spnDelay.SelectedItem.ToString())
                {
                    case "0":
                        buffers[8] = 4;
                        break;
                    case "5":
                        buffers[8] = 0;
                        break;
                    case "15":
                        buffers[8] = 1;
                        break;
                    case "30":
                        buffers[8] = 2;
                        break;
                    case "60":
                        buffers[8] = 3;
                        break;
                    default:
                        buffers[8] = 4;
                        break;
                }

                //Quarantine
                //max value = 99
                try
                {
                    buffers[9] = Number2Bcd(txtQuarantine.Text);
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in quarantine!");
                    txtQuarantine.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }

                //Duration day

                try
                {
                    byte[] dayBytes = Number2BcdArr(int.Parse(txtDuraDay.Text, enuCulture));
                    buffers[10] = dayBytes[1];
                    buffers[11] = dayBytes[0];
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in duration Day!");
                    txtDuraDay.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }

                //Duration Hour
                try
                {
                    buffers[12] = Number2Bcd(txtDuraHour.Text);
                }
                catch (Java.Lang.Exception)
                {
                    ShowErrorSetting("Invalid number in duration Hour!");
                    txtDuraHour.RequestFocus();
                    nfcCmd.Close();
                    return false;
                }
                //Inteval hour
                buffers[13] = Number2Bcd(txtInterHour.Text);
                //Interval min
                buffers[14] = Number2Bcd(txtInterMin.Text);
                //Interval sec
                buffers[15] = Number2Bcd(txtInterSec.Text);
                //Reset clock
                try
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
                }
                catch (Exception)
                {
                    dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
                }


                buffers[16] = Number2Bcd(dtnow.Second);
                buffers[17] = Number2Bcd(dtnow.Minute);
                buffers[18] = Number2Bcd(dtnow.Hour);

                buffers[19] = Number2Bcd(dtnow.Day);
                buffers[20] = Number2Bcd(dtnow.Month);
                buffers[21] = Number2Bcd(dtnow.Year - 2000);
                mFunction.StrToArray(timezone.TimeZoneID, ref buffers, 22);

                //Description
                if (txtDescription.Text != "")
                {
                    mFunction.StrToArray(txtDescription.Text, ref buffers, 40);
                }

                //RTD alarm
                if (ckbRtd.Checked == false)
                {
                    //max Temp
                    high = (double.Parse(txtHighProbe.Text, enuCulture)) * 10;
                    //min temp
                    low = (double.Parse(txtLowProbe.Text, enuCulture)) * 10;
                    if (high < 0)
                    {
                        high = high + 4096;
                    }
                    if (low < 0)
                    {
                        low = low + 4096;
                    }
                }
                else
                {
                    high = 1500;
                    low = 1500;
                }
                // Probe high goes at 60–61 and probe low at 62–63, each with the low byte at the
                // even index.
                buffers[61] = (byte)((high) / 256);
                buffers[60] = (byte)((high) % 256);
                buffers[63] = (byte)((low) / 256);
                buffers[62] = (byte)((low) % 256);
                //Write
                try
                {
                    nfcCmd.writeSRAMBlock(buffers);
                    Thread.Sleep(500);
                    buffers = nfcCmd.readSRAMBlock();
                    if (mFunction.ArrayToStr(ref buffers, 0, 8) == "write_ok")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                finally { nfcCmd.Close(); }
            }
            return false;
        }
        /// <summary>
        /// First block for the four types that confirm with WriteOk. Unlike the other writers, it
        /// connects only at send time and codes the unit as 0 or 1. It stores NTC thresholds in
        /// hundredths with a 32768 offset for negatives and probe thresholds in tenths. The delay
        /// goes at 34–36, run flags at 37, the description from 38, and duration and interval at
        /// 58–63. Returns true only when the reply starts with WriteOk.
        /// </summary>
        private bool WritesettingPx27()
        {
            double low, high;
            byte[] buffers = new byte[64];

            //overide the last setting
            buffers[0] = 0x01;
            buffers[1] = 0xE7;

            //Temperature unit
            if (rdgUnit.CheckedRadioButtonId == Resource.Id.rdbDegC)
            {
                buffers[2] = 0x00;
            }
            else
            {
                buffers[2] = 0x01;
            }

            //NTC alarm
            if (ckbNtc.Checked == false)
            {
                //max value
                high = (double.Parse(txtHighNtc.Text, enuCulture)) * 100;
                //min temp
                low = (double.Parse(txtLowNtc.Text, enuCulture)) * 100;
                buffers[5] = (byte)(high / 256);
                buffers[4] = (byte)(high % 256);
                buffers[7] = (byte)(low / 256);
                buffers[6] = (byte)(low % 256);

                // Negative values rewrite both bytes from the offset value. For example, −12.5 →
                // −1250 → 31518 gives 123 at byte 5 and 30 at byte 4.
                if (high < 0)
                {
                    buffers[5] = (byte)((high + 32768) / 256);
                    buffers[4] = (byte)((high + 32768) % 256);
                }
                if (low < 0)
                {
                    buffers[7] = (byte)((low + 32768) / 256);
                    buffers[6] = (byte)((low + 32768) % 256);
                }
            }
            else
            {
                // 16000 is sent when the no-alarm box is ticked, split as 62 (high) and 128 (low).
                high = 16000;
                low = 16000;
                buffers[5] = (byte)(high / 256);
                buffers[4] = (byte)(high % 256);
                buffers[7] = (byte)(low / 256);
                buffers[6] = (byte)(low % 256);
            }

            //Probe alarm
            if (ckbRtd.Checked == false)
            {
                high = (double.Parse(txtHighProbe.Text, enuCulture)) * 10;
                low = (double.Parse(txtLowProbe.Text, enuCulture)) * 10;
                if (high < 0)
                {
                    high = high + 32768;
                }
                if (low < 0)
                {
                    low = low + 32768;
                }
                buffers[9] = (byte)(high / 256);
                buffers[8] = (byte)(high % 256);
                buffers[11] = (byte)(low / 256);
                buffers[10] = (byte)(low % 256);
            }
            else
            {
                high = 16000;
                low = 16000;
                buffers[9] = (byte)(high / 256);
                buffers[8] = (byte)(high % 256);
                buffers[11] = (byte)(low / 256);
                buffers[10] = (byte)(low % 256);
            }
            try
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[0]);
            }
            catch
            {
                dtnow = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, timezone.Type[1]);
            }
            // The clock goes in plain binary at 12–17, with the year as an offset from 2000.
            buffers[12] = (byte)dtnow.Second;
            buffers[13] = (byte)dtnow.Minute;
            buffers[14] = (byte)dtnow.Hour;

            buffers[15] = (byte)dtnow.Day;
            buffers[16] = (byte)dtnow.Month;
            buffers[17] = (byte)(dtnow.Year - 2000);

            //Delay day
            buffers[34] = byte.Parse(txtDelayDay.Text);
            //Delay hour
            buffers[35] = byte.Parse(txtDelayHour.Text);
            //Delay min
            buffers[36] = byte.Parse(txtDelayMin.Text);

            //Run Mode
            string temp = "";
            // Run mode and stop key become a two-digit binary string with continuous first.
            // Continuous with no stop key gives "11", which is 3; not continuous with a stop key
            // gives "00", which is 0. The bits match byte 3 of Writesetting1.
            if (rdbNoContinueM.Checked == true)
            {
                temp = "0";
            }
            else
            {
                temp = "1";
            }
            if (rdbNoStopKey.Checked == true)
            {
                temp += "1";
            }
            else
            {
                temp += "0";
            }
            buffers[37] = Convert.ToByte(temp, 2);

            //Description
            if (txtDescription.Text != "")
            {
                mFunction.StrToArray(txtDescription.Text, ref buffers, 38);
            }

            //Duration day
            buffers[59] = (byte)((double.Parse(txtDuraDay.Text, enuCulture)) / 256);
            // This line and the line above split days in base 256: 365 gives 1 at byte 59 and 109
            // at byte 58.
            buffers[58] = (byte)((double.Parse(txtDuraDay.Text, enuCulture)) % 256);
            //Duration hour
            buffers[60] = (byte)double.Parse(txtDuraHour.Text, enuCulture);

            //Inteval hour
            buffers[61] = byte.Parse(txtInterHour.Text);
            //Interval min
            buffers[62] = byte.Parse(txtInterMin.Text);
            //Interval sec
            buffers[63] = byte.Parse(txtInterSec.Text);

            //Real Write
            try
            {
                nfcCmd.Connect();
                nfcCmd.writeSRAMBlock(buffers);
                Thread.Sleep(100);
                buffers = nfcCmd.readSRAMBlock();
                // Only the first 7 characters are compared, against WriteOk.
                if (mFunction.ArrayToStr(ref buffers, 0, 7) == "WriteOk")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally { nfcCmd.Close(); }
        }

        /// <summary>
        /// Second block for the same four types, sent after WritesettingPx27 in the write path. The
        /// zone ID text goes from byte 2, and the block is confirmed by a WriteOk reply.
        /// </summary>
        private bool WriteTimezonePx27()
        {
            byte[] buffers = new byte[64];

            buffers[0] = 0x01;
            buffers[1] = 0xE8;

            mFunction.StrToArray(timezone.TimeZoneID, ref buffers, 2);

            //Write
            try
            {
                nfcCmd.Connect();
                nfcCmd.writeSRAMBlock(buffers);
                Thread.Sleep(100);
                buffers = nfcCmd.readSRAMBlock();
                if (mFunction.ArrayToStr(ref buffers, 0, 7) == "WriteOk")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally { nfcCmd.Close(); }
        }

        /// <summary>
        /// Foreground dispatch routes tag-discovered intents to this activity through
        /// mPendingIntent while it is in front. It is enabled only when NFC is on, so switching NFC
        /// on while this screen is open takes effect only after the activity resumes again.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (mAdapter != null)
            {
                var tagDetected = new IntentFilter(NfcAdapter.ActionTagDiscovered);
                IntentFilter[] readTagFilters = new[] { tagDetected };
                if (mAdapter.IsEnabled)
                {
                    mAdapter.EnableForegroundDispatch(this, mPendingIntent, readTagFilters, null);
                }
            }


        }

        /// <summary>
        /// Dispatch is released whenever the activity leaves the foreground, paired with the enable
        /// in OnResume.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (mAdapter != null)
            {
                mAdapter.DisableForegroundDispatch(this);
            }
        }

        /// <summary>
        /// Validates the form; if it passes, it arms write mode and shows the tap prompt, and the
        /// write itself happens on the next tag in OnNewIntent. Some checks also repair fields in
        /// place: bad delay numbers become 00, commas in thresholds become dots, and a too-short
        /// duration or interval is reset around a 2-second interval.
        /// </summary>
        private void BtnWrite_Click(object sender, EventArgs e)
        {
            #region "check input"
            
            //time Zone
            if (spnTimzone.SelectedItemPosition < 0)
            {
                ShowErrorSetting("Select Time zone");
                spnTimzone.RequestFocus();
                return;
            }

            //description
            if (txtDescription.Text == "")
            {
                ShowErrorSetting("Description can't be empty");
                txtDescription.RequestFocus();
                return;
            }


            //quarantine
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
                    // byte.Parse rejects anything outside 0–255 as well as non-digit text.
                    max = byte.Parse(txtQuarantine.Text, enuCulture);
                }
                catch
                {
                    ShowErrorSetting("Quarantine only number");
                    txtQuarantine.RequestFocus();
                    return;
                }

            }

            if (dev.versionHasAutoStart && (rdbNoAuto.Checked == false))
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


                // The start moment is compared with now in the selected zone; an equal time
                // passes.
                if (datetimePicker.CompareTo(dtnow) < 0)
                {
                    ShowErrorSetting("Start time must be latter than current Clock!");
                    return;
                }
            }


            //start delay
            if (lnloDelay27.Visibility == ViewStates.Visible)
            {
                if (txtDelayDay.Text.Length < 1 ||
                    txtDelayHour.Text.Length < 1 ||
                    txtDelayMin.Text.Length < 1)
                {
                    ShowErrorSetting("Delay can't be empty");
                    txtDelayHour.RequestFocus();
                    return;
                }
                // A delay field that is not a number resets all three delay fields to 00 instead
                // of stopping the write.
                try
                {
                    int a = int.Parse(txtDelayDay.Text);
                    int b = int.Parse(txtDelayHour.Text);
                    int c = int.Parse(txtDelayMin.Text);
                }
                catch
                {
                    txtDelayDay.Text = "00";
                    txtDelayHour.Text = "00";
                    txtDelayMin.Text = "00";
                }
            }
            //Duration
            if (txtDuraDay.Text.Length < 1 ||
                txtDuraHour.Text.Length < 1
                )
            {
                ShowErrorSetting("Duration can't be empty");
                txtDuraHour.RequestFocus();
                return;
            }

            //Interval
            if (txtInterHour.Text.Length < 1 ||
                txtInterMin.Text.Length < 1 ||
                txtInterSec.Text.Length < 1
                )
            {
                ShowErrorSetting("Interval can't be empty");
                txtInterSec.RequestFocus();
                return;
            }
         
            // Zero or empty hours together with zero or empty days means there is no duration at
            // all.
            if (txtDuraHour.Text == "0" || txtDuraHour.Text == "")
            {
                if (txtDuraDay.Text == "" | txtDuraDay.Text == "0")
                {
                    ShowErrorSetting("Duration can't be empty");
                    txtDuraHour.RequestFocus();
                    return;
                }
            }
            //auto set duration
            duration = ((int.Parse(txtDuraDay.Text) * 24 + int.Parse(txtDuraHour.Text)) * 3600);
            // The duration in seconds must allow at least two seconds per stored sample. Example
            // with maxDataDevice at 16000: 4 hours is 14400 s, below 32000, so the interval
            // becomes 2 s and the duration 32000 s. That is shown as 0 days 8 hours, because 32000
            // / 3600 = 8.9 is floored.
            if (duration < dev.maxDataDevice * 2)
            {
                txtInterSec.Text = "2";
                txtInterMin.Text = "0";
                txtInterHour.Text = "0";
                duration = ConvertInterval2Duration(2, dev.maxDataDevice);
                duraDay = Math.Floor(duration / 86400);
                duraHour = Math.Floor((duration % 86400) / 3600);

                // The shown values are floored, so the duration written can fall short of 2 ×
                // capacity by up to an hour.
                txtDuraDay.Text = duraDay.ToString();
                txtDuraHour.Text = duraHour.ToString();
            }
            //auto set interval
            if ((int.Parse(txtInterSec.Text) + int.Parse(txtInterMin.Text) * 60 + int.Parse(txtInterHour.Text) * 3600) < 2)
            {
                // An interval of 0 or 1 s is raised to 2 s, and the duration is recomputed the
                // same way.
                txtInterSec.Text = "2";
                txtInterMin.Text = "0";
                txtInterHour.Text = "0";
                duration = ConvertInterval2Duration(2, dev.maxDataDevice);
                duraDay = Math.Floor(duration / 86400);
                duraHour = Math.Floor((duration % 86400) / 3600);

                txtDuraDay.Text = duraDay.ToString();
                txtDuraHour.Text = duraHour.ToString();
            }

            //NTC Alarm
            if (ckbNtc.Checked == false)
            {
                //max value
                if (txtHighNtc.Text == "")
                {
                    ShowErrorSetting("Max alarm NTC can't be empty");
                    txtHighNtc.RequestFocus();
                    return;
                }

                // Commas become dots so the en-US parse below accepts a comma-decimal entry; the
                // field text itself is changed.
                if (txtHighNtc.Text.Contains(","))
                {
                    txtHighNtc.Text = txtHighNtc.Text.Replace(",", ".");
                }

                //min value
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

                //write in try catch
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
                // Equal limits pass; only a minimum above the maximum is rejected.
                if (max < min)
                {
                    ShowErrorSetting("Min alarm NTC can't be higher than Max");
                    txtHighNtc.RequestFocus();
                    return;
                }

            }
            //RTD alarm
            if (lnlHumid3.Visibility == ViewStates.Visible)
            {
                // Probe limits are checked only while the probe alarm row is visible, which means
                // two-channel devices with the probe alarm enabled.
                if (ckbRtd.Checked == false)
                {
                    if (txtHighProbe.Text == "")
                    {
                        ShowErrorSetting("Max alarm RTD can't be empty");
                        txtHighProbe.RequestFocus();
                        return;
                    }
                    //Max Alarm probe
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
                    //write in try catch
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
            }

            #endregion

            // This single-use check reads dev as the last read left it; the tap-time check in
            // OnNewIntent repeats it on a fresh read.
            if (dev.UsageMode == "The End")
            {
                ShowErrorSetting("Device has been configured as SINGLE USE \nCannot be configured any more.");
                return;
            }
            dialogFragment = new MyDialogFragment("To write Setting");
            dialogFragment.ShowsDialog = true;
            dialogFragment.Show(FragmentManager, "Write settings");
            // Arms write mode for the next tag.
            btnNameClick = "write";
        }

        private void BtnStop_Click(object sender, EventArgs e)
        {          
            // Arms stop mode; OnNewIntent does the rest when the tag is tapped.
            btnNameClick = "stop";
            dialogFragment = new MyDialogFragment("To stop Logger");
            dialogFragment.ShowsDialog = true;
            dialogFragment.SetStyle(Android.App.DialogFragmentStyle.Normal, 0);
            dialogFragment.Show(FragmentManager, "Stop logger");
        }



        /// <summary>
        /// Sends a second block built from raw values passed in: thresholds split low byte first at
        /// 2–5, and the zone text from 6. Unlike the private overload, it sets byte 0 to 1. It
        /// returns true once the write and the read-back complete, without comparing the reply.
        /// </summary>
        public bool WriteSetting2(double highRTD, double lowRTD, string timezone)
        {
            if (nfcCmd.Connect())
            {
                try
                {
                    byte[] buffers = new byte[64];

                    buffers[0] = 0x01;
                    buffers[1] = 0xC9;
                    buffers[2] = (byte)(highRTD % 256);
                    buffers[3] = (byte)(highRTD / 256);
                    buffers[4] = (byte)(lowRTD % 256);
                    buffers[5] = (byte)(lowRTD / 256);
                    mFunction.StrToArray(timezone, ref buffers, 6);

                    //Write
                    nfcCmd.writeSRAMBlock(buffers);

                    Thread.Sleep(100);
                    buffers = nfcCmd.readSRAMBlock();
                    return true;
                }
                catch
                {
                    return false;
                }
                finally { nfcCmd.Close(); }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Awaitable delay that blocks a thread-pool thread rather than the caller's thread.
        /// </summary>
        private async Task Sleep(int msSleep)
        {
            await Task.Run(() => { Thread.Sleep(msSleep); });
        }

        #region "Interval/Duration calculation "
        /// <summary>
        /// Any change to an interval field recomputes the duration, unless code made the change.
        /// </summary>
        private void TxtInterSec_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)
            {
                setDuration(dev.maxDataDevice);
            }
        }

        private void TxtInterMin_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)
            {
                setDuration(dev.maxDataDevice);
            }
        }

        private void TxtInterHour_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)
            {
                setDuration(dev.maxDataDevice);
            }
        }


        /// <summary>
        /// The duration fields feed setInterval, which acts only while changingDuration is set.
        /// </summary>
        private void TxtDuraHour_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)
            {
                setInterval(dev.maxDataDevice);
            }
        }

        private void TxtDuraDay_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!changedByMe)
            {
                setInterval(dev.maxDataDevice);
            }
        }
        /// <summary>
        /// Derives the interval from the duration by dividing the duration in seconds by the sample
        /// capacity, rounding up, with a floor of 2 s. When 2 s is needed, the duration is
        /// rewritten to 2 × capacity. Example with capacity 16000: 10 days is 864000 s, which gives
        /// 54 s, shown as 0 h 0 min 54 s.
        /// </summary>
        void setInterval(double memory)
        {

            if (changingDuration)
            {
                changingInterval = false;
                string duraDay = txtDuraDay.Text.Trim();
                string duraHour = txtDuraHour.Text.Trim();

                if (duraDay.Length != 0 && duraHour.Length != 0)
                {
                    int d = (int.Parse(duraDay) * 24 + int.Parse(duraHour)) * 3600;
                    int i = ConvertDuration2Interval(d, memory);
                    //interval must be at least 2s
                    if (i < 2)
                    {
                        i = 2;
                        double newDuration = ConvertInterval2Duration(i, memory);
                        double dayValue = Java.Lang.Math.Floor(newDuration / 86400);
                        double hourValue = Java.Lang.Math.Floor((newDuration % 86400) / 3600);
                        txtDuraDay.Text = dayValue.ToString();
                        txtDuraHour.Text = hourValue.ToString();
                    }
                    txtInterHour.Text = (i / 3600).ToString();
                    txtInterMin.Text = ((i % 3600) / 60).ToString();
                    txtInterSec.Text = ((i % 3600) % 60).ToString();
                }
            }
        }
        /// <summary>
        /// Normalises the interval and derives duration = interval × capacity. Zero becomes 2 s,
        /// and anything above dev.interMax is capped. The fields are rewritten as hours, minutes
        /// and seconds (90 s becomes 0, 1, 30) with cursors moved to the end. Capacity 16000 then
        /// gives 1440000 s, shown as 16 days 16 hours. changedByMe blocks the handlers these writes
        /// would fire.
        /// </summary>
        void setDuration(double memory)
        {


            if (txtInterHour.Text.Length > 0 && txtInterMin.Text.Length > 0 && txtInterSec.Text.Length > 0)
            {
                int intervalValue = int.Parse(txtInterHour.Text) * 3600 + int.Parse(txtInterMin.Text) * 60 + int.Parse(txtInterSec.Text);
                // An interval of exactly 1 s is kept here; only 0 is raised to 2.
                if (intervalValue < 1)
                {
                    intervalValue = 2;
                }
                if (intervalValue > dev.interMax) { intervalValue = dev.interMax; }

                changedByMe = true;
                txtInterHour.Text = (intervalValue / 3600).ToString();
                txtInterMin.Text = ((intervalValue % 3600) / 60).ToString();
                txtInterSec.Text = ((intervalValue % 3600) % 60).ToString();
                txtInterSec.SetSelection(txtInterSec.Text.Length);
                txtInterMin.SetSelection(txtInterMin.Text.Length);
                txtInterHour.SetSelection(txtInterHour.Text.Length);

                duration = ConvertInterval2Duration(intervalValue, memory);
                duraDay = Math.Floor(duration / 86400);
                duraHour = Math.Floor((duration % 86400) / 3600);
                txtDuraDay.Text = duraDay.ToString();
                txtDuraHour.Text = duraHour.ToString();
                changedByMe = false;
            }
        }



        /// <summary>
        /// Ceiling division of duration by capacity. Example: 14400 s over 16000 gives quotient 0
        /// with remainder 14400, so the result is 1.
        /// </summary>
        int ConvertDuration2Interval(double duration, double memory)
        {
            int intervalTemp = 0;
            int intervalMod = 0;
            int interval = 0;
            try
            {
                intervalTemp = (int)(duration / memory);
                intervalMod = (int)(duration % memory);
            }
            catch (Java.Lang.Exception e)
            {
                Console.WriteLine(e);
            }
            if (intervalMod == 0)
            {
                interval = intervalTemp;
            }
            else
            {
                interval = intervalTemp + 1;
            }

            return interval;
        }

        /// <summary>
        /// Duration in seconds needed to fill the whole memory at this interval.
        /// </summary>
        double ConvertInterval2Duration(int interval, double memory)
        {
            return interval * memory;
        }

        #endregion

        /// <summary>
        /// Selects the first entry whose text equals value, and leaves the selection unchanged when
        /// none does.
        /// </summary>
        void SpnSelectValue(Spinner spinner, string value)
        {
            for (int i = 0; i < spinner.Count; i++)
            {
                if (spinner.GetItemAtPosition(i).ToString() == value)
                {
                    spinner.SetSelection(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Error box whose OK closes the activity; used once the device turns out to be single use.
        /// </summary>
        void showAlertError(string message)
        {
            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetCancelable(false);
            builder.SetPositiveButton("OK", delegate { this.Finish(); });
            builder.Show();
        }
        /// <summary>
        /// Error box that only dismisses. It builds views directly, so callers must be on the UI
        /// thread.
        /// </summary>
        public void ShowErrorSetting(string message)
        {
            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetCancelable(false);
            builder.SetPositiveButton("OK", delegate { });
            builder.Show();
        }
        /// <summary>
        /// Error box that worker threads can call, because it posts itself to the UI thread. Its OK
        /// shows the tap prompt again under btnClick and restores btnNameClick to that action, so
        /// the user can retry with one more tap.
        /// </summary>
        public void ShowErrorSeting2(string message, string btnClick)
        {
            RunOnUiThread(() =>
            {
                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                builder.SetTitle("Error");
                builder.SetMessage(message);
                builder.SetCancelable(false);
                builder.SetPositiveButton("OK", delegate { dialogFragment.Show(FragmentManager, btnClick);btnNameClick = btnClick; });
                builder.Show();
            });
        }


        /// <summary>
        /// Creates and shows a fresh progress dialog and stores it in pd; the tag handlers dismiss
        /// it when the operation ends.
        /// </summary>
        void ShowNotifi(string message)
        {
            pd = new ProgressDialog(this);
            pd.SetMessage(message);
            pd.SetCanceledOnTouchOutside(false);
            pd.Show();
        }

        #region " Event"
        /// <summary>
        /// Sets the four unit labels from the checked radio id; ranges are not touched.
        /// </summary>
        private void RdgUnit_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (e.CheckedId == Resource.Id.rdbDegC)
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
        /// Ticking the probe no-alarm box hides the probe alarm views, and unticking shows them.
        /// </summary>
        private void CkbHumid_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked == true)
            {
                EnableAlamrElement(ViewStates.Gone);
            }
            else
            {
                EnableAlamrElement(ViewStates.Visible);
            }
        }

        /// <summary>
        /// Ticking the NTC no-alarm box hides the NTC alarm views, and unticking shows them.
        /// </summary>
        private void CkbTemp_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked == true)
            {
                VisibleAlarmTemp(ViewStates.Gone);
            }
            else
            {
                VisibleAlarmTemp(ViewStates.Visible);
            }
        }

        /// <summary>
        /// Shows a toast with the picked item's text for whichever spinner raised the event.
        /// </summary>
        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;
            string toast = string.Format("The planet is {0}", spinner.GetItemAtPosition(e.Position));
            Toast.MakeText(this, toast, ToastLength.Long).Show();
        }


        /// <summary>
        /// Hides or shows the NTC alarm views together.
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
        /// Hides or shows the probe alarm views, including lnlHumid3. BtnWrite_Click uses the
        /// visibility of lnlHumid3 to decide whether probe limits are validated.
        /// </summary>
        void EnableAlamrElement(ViewStates viewState)
        {
            tvHighHum.Visibility = viewState;
            txtHighProbe.Visibility = viewState;
            lnlHumid3.Visibility = viewState;
            tvUnitRtd1.Visibility = viewState;
        }
        /// <summary>
        /// true hides all three channel-2 rows and labels the alarm section as temperature; false
        /// shows them and labels it ambient. WriteSetting2 sends channel-2 thresholds only while
        /// lnlHumid1 is visible.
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
        #endregion


        public void setNfcForeground()
        {
            // SingleTop on an intent for this activity's own type makes tag intents arrive through
            // OnNewIntent on the running instance.
            Intent intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
            mPendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);
        }

        /// <summary>
        /// The same read sequence as the read branch of OnNewIntent: connect, check, version check,
        /// type-specific read, then FillData on the UI thread. Any exception reports a lost tag. It
        /// blocks on tag I/O, so it belongs on a worker thread, and the progress dialog and
        /// connection are released on every path.
        /// </summary>
        private void ReadSettingFromTag()
        {
            Thread.Sleep(200);
            try
            {
                if (!nfcCmd.Connect())
                {
                    btnNameClick = "";
                    ShowErrorSeting2("Cannot connect to device!", "read");
                    return;
                }
                Thread.Sleep(200);
                if (!nfcCmd.CheckDevice())
                {
                    btnNameClick = "";
                    ShowErrorSeting2("Check device fail", "read");

                    return;
                }
                Thread.Sleep(200);
                nfcCmd.CheckNewVersion(dev.deviceType);

                if (dev.deviceType == "PEXO-48" || dev.deviceType == "PEXO-53rh"
                    || dev.deviceType == "PEXO-53A" || dev.deviceType == "PX48RTD")
                {
                    nfcCmd.ReadSetting1();
                    Thread.Sleep(100);
                    nfcCmd.ReadSetting2();
                    Thread.Sleep(100);
                    nfcCmd.ReadSetting3();
                }
                else if (dev.deviceType == "PEXO-55A" || dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                {
                    Thread.Sleep(200);
                    nfcCmd.ReadSettingPx55();
                }
                else
                {
                    Thread.Sleep(100);
                    nfcCmd.ReadSettingPexo27();
                }

                RunOnUiThread(() =>
                {
                    FillData();
                });
            }
            catch (Exception)
            {
                btnNameClick = "";
                ShowErrorSeting2("Tag was lost!", "read");
            }
            finally
            {
                pd.Dismiss();
                nfcCmd.Close();
            }
        }

        /// <summary>
        /// The stop sequence used by the worker in OnNewIntent's stop branch. It assumes the device
        /// check has already passed and runs blocking I/O, so it belongs on a worker thread.
        /// </summary>
        private void StopLoggerOnTag()
        {
            #region "Stopping"
            try
            {
                Thread.Sleep(100);
                if (!nfcCmd.Connect())
                {
                    btnNameClick = "";
                    ShowErrorSeting2("Cannot connect to device!", "read");
                    return;
                }

                if (dev.deviceType == "27LN2RF" || dev.deviceType == "27RTDRF" || dev.deviceType == "27LN28K" || dev.deviceType == "27RTD8K")
                {
                    Thread.Sleep(100);
                    nfcCmd.StopLogger27();
                }
                else
                {
                    Thread.Sleep(50);
                    nfcCmd.StopLogging();
                }
                Thread.Sleep(300);
                nfcCmd.CheckDevice();
                RunOnUiThread(() =>
                {
                    if (dev.deviceStt == "pexostop" || dev.deviceStt == "Ready Rd")
                    {
                        tvStatus.Text = "Logger has stopped!";
                    }
                    else
                    {
                        tvStatus.Text = "Stop fail, please tap again!";
                    }
                });
            }
            catch (Exception)
            {
                ShowErrorSeting2("Tag was lost, Please tap again!", "stop");
                return;
            }
            finally
            {
                nfcCmd.Close();
                pd.Dismiss();
            }
            #endregion
        }

        /// <summary>
        /// The write sequence used by the worker in OnNewIntent's write branch, including the
        /// one-second pause before reconnecting. The pending action is cleared at the end whether
        /// or not the write succeeded.
        /// </summary>
        private void WriteSettingToTag()
        {
            #region " Writting setting"
            Thread.Sleep(1000);
            try
            {
                if (dev.deviceType == "27RTDRF" || dev.deviceType == "27LN2RF" || dev.deviceType == "27RTD8K" || dev.deviceType == "27LN28K")
                {
                    if (dev.deviceStt != "THE END")
                    {
                        Thread.Sleep(50);
                        bool st27 = WritesettingPx27();
                        st27 &= WriteTimezonePx27();
                        RunOnUiThread(() =>
                        {
                            if (st27 == true)
                            {
                                tvStatus.Text = "Write done!";
                                Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();

                            }
                            else
                            {
                                tvStatus.Text = "Write setting fail! Please tap again to write!\n";
                                Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();
                            }
                        });
                    }
                    else
                    {
                        RunOnUiThread(()=>
                        {
                            showAlertError("Logger in single mode");
                            btnWrite.Visibility = ViewStates.Gone;
                            btnStop.Visibility = ViewStates.Gone;
                        });
                    }

                }
                else
                {
                    Thread.Sleep(200);
                    string masterReset = nfcCmd.masterReset();
                    Thread.Sleep(200);
                    if (masterReset == "mresetok")
                    {

                        if (dev.deviceType == "PEXO-55A")
                        {
                            WriteSettingPx55A();
                        }
                        else if (dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65")
                        {
                            Thread.Sleep(400);
                            WriteSettingPx41P();
                        }
                        else if (dev.deviceType == "PEXO65LN")
                        {
                            Thread.Sleep(400);
                            WriteSettingPx65LN();
                        }
                        else
                        {

                            Writesetting1();
                            if (dev.deviceType == "PEXO-53A")
                            {
                                WriteTimezonePx53A();
                            }
                            else
                            {
                                Thread.Sleep(100);
                                WriteSetting2();
                            }
                        }
                        Thread.Sleep(100);
                        string endSetting = nfcCmd.endSetting();
                        RunOnUiThread(() =>
                        {
                            if (endSetting == "endsetok")
                            {
                                tvStatus.Text = "Write done!";
                                Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();

                            }
                            else
                            {
                                tvStatus.Text = "Write setting fail! Please try again!\n";
                                Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();
                            }
                        });
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            if (masterReset == "singlend")
                            {
                                showAlertError("Single end");
                                btnWrite.Visibility = ViewStates.Gone;
                                btnStop.Visibility = ViewStates.Gone;
                                pd.Dismiss();
                            }
                            else
                            {
                                tvStatus.Text = "Write setting fail! Please try again!\n";
                                Toast.MakeText(this, tvStatus.Text, ToastLength.Long).Show();
                            }
                           
                        });
                    }
                }
            }
            catch
            {
                ShowErrorSeting2("TAG was lost, please tap again to write", "write");
            }
            finally
            {
                pd.Dismiss();
                btnNameClick = "";
            }
            #endregion
        }
    }
}
