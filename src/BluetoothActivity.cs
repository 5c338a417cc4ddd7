/*
 * Shows the BLE menu screen that opens after a device connects. Three buttons each open another
 * BLE screen (settings, general information, logger reading), and a fourth acts as back.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Support.V7.App;
using System;
using Zalrorex.BLE;

namespace Zalrorex
{
    [Activity(Label = "Zalrorex BLE")]
    public class BluetoothActivity : AppCompatActivity
    {
        private Button btnSetting;
        private Button btnGeneralInfo;
        private Button btnReadLogger;
        private Button btnBack;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.BluetoothActivity);
            // Each handler is attached right after its FindViewById. A button id missing from the
            // layout would give null here, and the subscription would then throw.
            btnSetting = FindViewById<Button>(Resource.Id.btnSetting);
            btnSetting.Click += BtnSetting_Click;
            btnGeneralInfo = FindViewById<Button>(Resource.Id.btnGeneral);
            btnReadLogger = FindViewById<Button>(Resource.Id.btnReadLogger);
            btnBack = FindViewById<Button>(Resource.Id.btnBack);
            // The back button goes through OnBackPressed, so it behaves exactly like the system
            // back key.
            btnBack.Click += (a, b) =>
            {
                this.OnBackPressed();
            };
            btnGeneralInfo.Click += BtnGeneralInfo_Click;
            btnReadLogger.Click += BtnReadLogger_Click;
        }

        /// <summary>
        /// Each click handler starts its screen on top of this one without finishing it, so
        /// pressing back returns to this menu.
        /// </summary>
        private void BtnReadLogger_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ReadDataBLEActivity));
            this.StartActivity(intent);
        }

        private void BtnGeneralInfo_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(GeneralInfomationBLE));
            this.StartActivity(intent);
        }

        private void BtnSetting_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(SettingBLECActivity));
            this.StartActivity(intent);
        }
    }
}
