/*
 * Home screen that sends the user to the other screens and opens saved files. OnCreate sets the
 * layout, takes a screen-bright wake lock that OnDestroy releases, wires each button to an
 * activity launch or to the file picker, asks for permissions, and then fills the static
 * MyTimeZone.ListTimeZone from the windowsZones.xml asset. A file chosen in the picker goes to
 * Openfile, which checks its extension and hands the path to GraphActivity through
 * mFunction.filePath.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using System.IO;
using Android.Support.V4.App;
using Android.Support.Design.Widget;
using Zalrorex.Open;
using Android;
using Android.Runtime;
using Android.OS.Storage;
using Environment = Android.OS.Environment;
using Android.Views;
using Android.Widget;
using TimeZoneConverter;

namespace Zalrorex
{
    [Activity(Label = "Zalrorex", Icon = "@drawable/icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class NfcActivity : AppCompatActivity
    {
        /// <summary>
        /// Acquired in OnCreate and held until OnDestroy, so the screen stays bright for as long as
        /// this activity exists.
        /// </summary>
        PowerManager.WakeLock mWakelook;
        const string SelectedDirectory = "/";
        /// <summary>
        /// Keeps the picker now shown so that its selection and cancel handlers can dismiss it;
        /// each Open click replaces it with a new one.
        /// </summary>
        private FilePickerFragment filePickerFragment;
        private View view;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_home); 
            SupportActionBar.Title = "Zalrorex";

            // Screen 'ON'
            PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
            mWakelook = pm.NewWakeLock(Android.OS.WakeLockFlags.ScreenBright, "My tag");
            mWakelook.Acquire();

            Button btnWriteData = FindViewById<Button>(Resource.Id.btnStatusMonitoring);
            Button btnReadData = FindViewById<Button>(Resource.Id.btnReadData);
            Button btnExit = FindViewById<Button>(Resource.Id.btnExit);
            Button btnOpen = FindViewById<Button>(Resource.Id.btnOpen);
            btnWriteData.Click += BtnSetting_Click;
            btnReadData.Click += BtnReadData_Click;
            btnOpen.Click += BtnOpen_Click;
            btnExit.Click += delegate { OnBackPressed(); };

            Button btnGeneral = FindViewById<Button>(Resource.Id.btnGeneralInformation);
            btnGeneral.Click += BtnGenerralInfo_Click;

            CheckAppPermissions();

            // Load list of timezones ID
            MyTimeZone timeZone = new MyTimeZone();
            // The static list is replaced on every OnCreate, so re-creating the activity rebuilds
            // it rather than appending duplicate entries.
            MyTimeZone.ListTimeZone = new List<MyTimeZone>();
            using (XmlReader reader = XmlReader.Create(Assets.Open("windowsZones.xml"), new XmlReaderSettings { CloseInput = true }))
            {
                while (reader.Read())
                {
                    // Each XML comment starts a new entry named by the comment text, and the
                    // mapZone elements after it fill that entry; the asset therefore needs a
                    // comment before its first mapZone, or indexing at Count - 1 fails on an empty
                    // list.
                    if(reader.NodeType == XmlNodeType.Comment)
                    {
                        timeZone.DispalayName = reader.Value;
                        // Together with the next line, drops one character from each end of the
                        // comment text, so " Dateline " becomes "Dateline".
                        timeZone.DispalayName = timeZone.DispalayName.Remove(0, 1);
                        timeZone.DispalayName = timeZone.DispalayName.Remove(timeZone.DispalayName.Length - 1, 1);                       
                        MyTimeZone.ListTimeZone.Add(timeZone);
                        timeZone = new MyTimeZone();
                    }
                    if (reader.HasAttributes)
                    {
                        if (reader.Name == "mapZone")
                        {
                            // Every mapZone under the same comment overwrites TimeZoneID, so the
                            // last one's "other" attribute wins, while each "type" attribute is
                            // appended.
                            MyTimeZone.ListTimeZone[MyTimeZone.ListTimeZone.Count - 1].TimeZoneID = reader.GetAttribute("other");
                            MyTimeZone.ListTimeZone[MyTimeZone.ListTimeZone.Count - 1].Type.Add(reader.GetAttribute("type"));
                        }
                    }    
                }
            }
        }       

        // Request All permission requiered
        private void CheckAppPermissions()
        {
            string[] requiredPermissions; 

            if ((int)Android.OS.Build.VERSION.SdkInt < 23)
            {
                // No need to ckeck, because app does not have to ask explicitly    
                return;
            }

            // The joined conditions mean the request runs only when none of the four permissions
            // is granted; a single granted one skips it.
            if (PackageManager.CheckPermission(Android.Manifest.Permission.ReadExternalStorage, this.PackageName) != Permission.Granted
                && PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, this.PackageName) != Permission.Granted
                && PackageManager.CheckPermission(Android.Manifest.Permission.WakeLock, this.PackageName) != Permission.Granted
                && PackageManager.CheckPermission(Android.Manifest.Permission.Nfc, this.PackageName) != Permission.Granted)
            {
               string[] arrayPermission = new string[] {
                    Android.Manifest.Permission.ReadExternalStorage,
                    Android.Manifest.Permission.WriteExternalStorage,
                    Android.Manifest.Permission.WakeLock,
                    Android.Manifest.Permission.Nfc,
                    Android.Manifest.Permission.Bluetooth
                };
                RequestPermissions(arrayPermission,  1);
            }

            // Whatever happened above, read and write storage are requested again with code 1,
            // behind a Snackbar with the rationale when the system says one should be shown.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.WriteExternalStorage))
            {
                requiredPermissions = new string[]{ Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage};
                Snackbar.Make(FindViewById(Resource.Id.btnExit), Resource.String.permission_read_storage_rationale, Snackbar.LengthIndefinite)
                         .SetAction("OK", new Action<View>(delegate (View obj) {
                                ActivityCompat.RequestPermissions(this, requiredPermissions, 1);
                          })).Show();
            }
            else
            {           
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage}, 1);
            }
        }

        void BtnGenerralInfo_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(GeneralInfomation));
            StartActivity(intent);
        }

        void BtnOpen_Click(object sender, EventArgs e)
        {
            filePickerFragment = new FilePickerFragment();
            // The picker is dismissed before Openfile runs, so the graph screen or the toast
            // appears without the dialog still open.
            filePickerFragment.FileSelected += delegate (object send, string path)
            {
                filePickerFragment.Dismiss();
                Openfile(path);
            };
            filePickerFragment.Cancel += delegate (object send)
             {
                 filePickerFragment.Dismiss();
             };

            filePickerFragment.Show(FragmentManager, "FilePicker");
        }

        void BtnReadData_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ReadNFCActivity));
            StartActivity(intent);
        }

        void BtnSetting_Click(object sender, EventArgs e)
        {          
            Intent intent = new Intent(this, typeof(SettingNFCActivity));
            // If SettingNFCActivity is already in the task, the activities above it are closed and
            // it is brought forward instead of stacking another copy.
            intent.SetFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        // Screen 'OFF'
        protected override void OnDestroy()
        {
            // Releases the lock taken in OnCreate, before the base class finishes tearing down the
            // activity.
            mWakelook.Release();
            base.OnDestroy();
        }

        /// <summary>
        /// OpenFile check fomat and open graph
        /// </summary>
        private void Openfile(string filePath)
        {
            string extension = System.IO.Path.GetExtension(filePath);
            // GetExtension keeps the leading dot and the comparison is case sensitive, so
            // "log.hidmpl" opens while "log.HIDMPL" only shows the toast.
            if (extension == ".hidmpl" || extension == ".Mp_Elgr")
            {
                // The path reaches GraphActivity through mFunction.filePath rather than through
                // the intent, and it is set before StartActivity is called.
                mFunction.filePath = filePath;
                var intent = new Intent(this, typeof(GraphActivity));
                StartActivity(intent);
            }
            else
                Toast.MakeText(this, "Unrecognize file's format", ToastLength.Long).Show();
        }
    }
}
