/*
 * Waits for an NFC tag while in the foreground and starts a ReadData task for it. OnCreate builds
 * the pending intent and prompt dialog. OnStart shows the prompt when NFC is enabled. OnResume and
 * OnPause turn foreground dispatch on and off. OnNewIntent receives the discovered tag, checks
 * that it supports NfcA and runs ReadData with this activity's progress bar and text view.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Widget;
using System;

namespace Zalrorex
{
    [Activity(Label = "Read Data", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ReadNFCActivity : AppCompatActivity
    {
        FragmentManager fm;
        MyDialogFragment dialogfm;
        PendingIntent mPendingIntent;

        Tag tag;
        NfcAdapter mAdapter;

        ReadData rData;
        ProgressBar proBar;
        TextView tvProgess;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_readData);
            proBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            // Created once here, shown in OnStart and dismissed as soon as a tag intent arrives.
            dialogfm = new MyDialogFragment("To read data", true);
            dialogfm.ShowsDialog = true;
            tvProgess = FindViewById<TextView>(Resource.Id.textView3);
            // GetDefaultAdapter returns null on phones without NFC, which is why every later use
            // of mAdapter is guarded.
            mAdapter = NfcAdapter.GetDefaultAdapter(this);
            setNfcForeground();
            fm = FragmentManager;
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // GraphActivity is started from ReadData; when it returns Canceled, this screen closes
            // too.
            if (resultCode == Result.Canceled)
            {

                Finish();
            }
        }
        protected override void OnStart()
        {
            base.OnStart();
            NfcCommands.checkNFC(this, mAdapter, this);
            if (mAdapter != null)
            {
                if(mAdapter.IsEnabled)
                    dialogfm.Show(fm, "Read data");
            }

        }
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (NfcAdapter.ActionTagDiscovered.Equals(intent.Action))
            {
                tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
                // The prompt is dismissed before the tag is checked, so it closes even when the
                // tag is missing.
                dialogfm.Dismiss();
                if (tag != null)
                {
                    if (CheckPhoneNFC())
                    {
                        rData = new ReadData(this, tag, proBar, tvProgess);
                        rData.Execute();
                    }
                    else
                    {
                        ShowDialog("Unsupported type of NFC card on your phone! \r\n");
                    }
                }
                else
                {
                    Toast.MakeText(this, "Tag was lost!", ToastLength.Short).Show();
                }
            }
        }
        public bool CheckPhoneNFC()
        {
            try
            {
                // Tech entries are class names; any entry containing the NfcA class name accepts
                // the tag. An exception, such as a null tag, counts as unsupported.
                string[] techList = tag.GetTechList();
                for (int i = 0; i < techList.Length; i++)
                {
                    if (techList[i].Contains("android.nfc.tech.NfcA"))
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
        }
        protected override void OnPause()
        {
            base.OnPause();
            // Free resource
            if (mAdapter != null)
            {
                // Foreground dispatch must be turned off before the activity leaves the foreground
                // and turned back on in OnResume.
                mAdapter.DisableForegroundDispatch(this);
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Register Receiver for filter NFC intent 
            var newTagIntent = new IntentFilter(NfcAdapter.ActionTagDiscovered);
            var tagFilters = new IntentFilter[] { newTagIntent };
            if (mAdapter != null)
            {
                // mPendingIntent is built in OnCreate, so it exists before the first OnResume. A
                // null tech list leaves only the intent filter to select tags.
                mAdapter.EnableForegroundDispatch(this, mPendingIntent, tagFilters, null);
            }
        }
        public void setNfcForeground()
        {
            // Set to handle Intent if Activity is in foreground
            // Setup PendingIntent
            var intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
            mPendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);
        }
        void ShowDialog(String message)
        {
            new Android.Support.V7.App.AlertDialog.Builder(this).SetTitle("Error").SetMessage(message).SetNegativeButton("OK", (a, b) =>
            {
                // Closing the error dialog with OK also closes the activity.
                Finish();
            }).SetCancelable(true).Show();
        }
    }
}
