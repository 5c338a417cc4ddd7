using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Zalrorex.Open;
using OxyPlot.Xamarin.Android;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Zalrorex
{
	[Activity(Label = "Zalrorex", MainLauncher = true, Icon = "@drawable/icon")]
	//it defined the apaplication's layout MainActiviiy1.axml from Resource/layout of this project
	public class MainActivity1 : Android.Support.V7.App.AppCompatActivity
	{
		private Button btnNfc;
		private Button btnBle;
		private Button btnOpenfile;
		private Button btnExit; //Exit button
		private ImageView imageView;

		private View view;

		FilePickerFragment filePickerFragment; // used to open the Pexos log file from the File systems

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.MainActivity1);

			//Binding the Id of the ImageView
			imageView = FindViewById<ImageView>(Resource.Id.imageview);
			imageView.SetImageResource(Resource.Drawable.ZalrorexfulllogoWline);

			//Binding the Id of button NFC
			btnNfc = FindViewById<Button>(Resource.Id.btnNfc);
			btnNfc.Click += BtnNfc_Click; //Btn_Click defined as a method here, in this Class (i.e.MainActivity1 Class)

			//Binding the Id of button BLE
			btnBle = FindViewById<Button>(Resource.Id.btnBLE);
			btnBle.Click += BtnBle_Click;

			//Binding the Id of button open file
			btnOpenfile = FindViewById<Button>(Resource.Id.btnOpenfile);
			btnOpenfile.Click += BtnOpenfile_Click;

			//The asset windowsZones.xml holds the standard Windows TimezoneIDs
			//Reading the .xml file of windowsZones.xml
			MyTimeZone myTimezone = new MyTimeZone();

			// The list is rebuilt on every OnCreate, so reopening this activity does not add
			// duplicates.
			MyTimeZone.ListTimeZone = new List<MyTimeZone>();
			using (XmlReader rd = XmlReader.Create(Assets.Open("windowsZones.xml"), new XmlReaderSettings { CloseInput = true }))
			{
				while (rd.Read())
				{
					// Each XML comment starts a new zone entry. The comment text becomes its
					// display name, and the entry is added before its mapZone elements are read.
					if (rd.NodeType == XmlNodeType.Comment)
					{
						myTimezone.DispalayName = rd.Value;
						// Trims one character from each end of the comment. A comment shorter than
						// two characters would make Remove throw.
						myTimezone.DispalayName = myTimezone.DispalayName.Remove(0, 1); //Remove the empty character" " at the front
						myTimezone.DispalayName = myTimezone.DispalayName.Remove(myTimezone.DispalayName.Length - 1, 1); //Remove the empty character" " at the back
						MyTimeZone.ListTimeZone.Add(myTimezone);
						myTimezone = new MyTimeZone();
					}

					if (rd.HasAttributes && rd.Name == "mapZone")
					{
						// A mapZone attaches to the last entry added. If a mapZone comes before
						// any comment, Count - 1 is -1 and the indexer throws. A later mapZone
						// overwrites TimeZoneID, while every type is kept in Type.
						MyTimeZone.ListTimeZone[MyTimeZone.ListTimeZone.Count - 1].TimeZoneID = rd.GetAttribute("other");
						MyTimeZone.ListTimeZone[MyTimeZone.ListTimeZone.Count - 1].Type.Add(rd.GetAttribute("type"));
					}
				}
			}

			// This view anchors the permission Snackbar, so it has to be found before
			// CheckAppPermissions runs.
			view = FindViewById(Resource.Id.layout_main);

			//Binding the id of the button Exit
			btnExit = FindViewById<Button>(Resource.Id.btnExit);
			// Closes this activity and every activity below it in the task, not only this screen.
			btnExit.Click += (a, b) => { this.FinishAffinity(); };

			// Runs last so that the view used by the Snackbar is already set.
			CheckAppPermissions();
		}

		private void BtnOpenfile_Click(object sender, EventArgs e)
		{
			filePickerFragment = new FilePickerFragment();
			//the Lambda expression equivalent to: FileSelectedEventHandler obj = new FileSelectedEventHandler(FilePickerFragment_FileSelected);
			filePickerFragment.FileSelected += (send, path) =>
			{
				// Dismisses the picker before starting the graph screen so the dialog does not
				// stay over it.
				filePickerFragment.Dismiss();
				Openfile(path);
			};

			//the Lambda expression equivalent to: CancelEventHandler obj2 = new CancelEventHandler(FilePickerFragment_Cancel);
			filePickerFragment.Cancel += (send) =>
			{
				filePickerFragment.Dismiss();
			};

			filePickerFragment.Show(FragmentManager, "FilePicker");
		}

		private void BtnBle_Click(object sender, EventArgs e)
		{
			Intent deviceList = new Intent(this, typeof(DeviceScanActivity));
			StartActivity(deviceList);
		}

		private void BtnNfc_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(NfcActivity));
			StartActivity(intent);
		}

		//Ask the authorization to access the  mobile data before User could use the app
		private void CheckAppPermissions()
		{
			//As Android Operating System version is higher than Version Marshmallow(Android SDK 23)
			//Ask for the user's permission to register recieverfor NFC event
			if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.M)
			{
				return;
			}

			// The request is made only when none of the four permissions is granted; if any one of
			// them is granted, this block is skipped.
			if (PackageManager.CheckPermission(Manifest.Permission.ReadExternalStorage, PackageName) != Android.Content.PM.Permission.Granted &&
				PackageManager.CheckPermission(Manifest.Permission.WriteExternalStorage, PackageName) != Android.Content.PM.Permission.Granted &&
				PackageManager.CheckPermission(Manifest.Permission.WakeLock, PackageName) != Android.Content.PM.Permission.Granted &&
				PackageManager.CheckPermission(Manifest.Permission.Nfc, PackageName) != Android.Content.PM.Permission.Granted)
			{
				//Request permission to use Bluetooth  from user
				string[] permissions =
				{
					"android.permission.READ_EXTERNAL_STORAGE",
					"android.permission.WRITE_EXTERNAL_STORAGE",
					"android.permission.WAKE_LOCK",
					"android.permission.NFC",
					"android.permission.BLUETOOTH",
				};
				RequestPermissions(permissions, 1);
			}

			// The rationale check, the Snackbar and the else branch are all for the storage
			// permissions.
			if (Android.Support.V4.App.ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.WriteExternalStorage))
			{
				string[] requiredPermissions = { Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage };
				Android.Support.Design.Widget.Snackbar.Make(view, Resource.String.permissionrationale, Snackbar.LengthIndefinite).SetAction("OK", obj => { ActivityCompat.RequestPermissions(this, requiredPermissions, 1); }).Show();
			}
			else
			{
				ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage}, 1);
			}
		}

		//open the log file recorded by Pexos device 
		private void Openfile(string filePath)
		{
			//read the data from user's file to device variable
			string ext = System.IO.Path.GetExtension(filePath);

			// The extension comparison is case-sensitive, so ".HIDMPL" or ".mp_elgr" is rejected.
			if (ext == ".hidmpl" || ext == ".Mp_Elgr")
			{
				// GraphActivity reads the file path from mFunction.filePath, so it must be set
				// before StartActivity.
				mFunction.filePath = filePath;
				Intent openFile = new Intent(this, typeof(GraphActivity));
				StartActivity(openFile);
			}
			else
				Toast.MakeText(this, "Unrecognize file's format", ToastLength.Long).Show();
		}
	}
}
