/*
 * Scans for Bluetooth LE devices, lists the matching ones, connects to the one the user taps, and
 * then opens BluetoothActivity. From Lollipop on, the scan runs through BluetoothLeScanner with a
 * ScanCB callback; earlier versions use the adapter's legacy scan with this activity as the
 * callback, and the two paths admit devices by different name filters. Both paths feed one
 * LeDeviceListAdapter, which keeps one row per address and refreshes RSSI. A tap stores the device
 * on the BluetoothClient singleton and connects through its connection handler;
 * OnConnectionChanged then starts service discovery, and OnServicesDiscovered records the needed
 * characteristics in static GattInfo fields before opening BluetoothActivity.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util;
using Zalrorex.BLE;
using Zalrorex.BLE.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlertDialog = Android.App.AlertDialog;

namespace Zalrorex
{
    /// <summary>
    /// Owns the scan lifecycle: every resume restarts the scan, and each scan stops itself after
    /// SCAN_PERIOD.
    /// </summary>
    [Activity(Label = "Scan & Connect", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme")]
    public class DeviceScanActivity : AppCompatActivity, BluetoothAdapter.ILeScanCallback
    {
        /// <summary>
        /// Rebuilt in every OnResume, so the list starts empty each time the screen comes back.
        /// </summary>
        LeDeviceListAdapter mLeDeviceListAdapter;
        BluetoothAdapter mBluetoothAdapter;
        /// <summary>
        /// True while a scan runs. OnCreateOptionsMenu reads it to choose the visible menu item and
        /// the progress bar state.
        /// </summary>
        bool mScanning;
        /// <summary>
        /// Request code for the system prompt that enables Bluetooth. OnActivityResult matches it
        /// to close this screen when the user declines.
        /// </summary>
        static readonly int REQUEST_ENABLE_BT = 1;
        /// <summary>
        /// Scan timeout in milliseconds: 60000 ms stops a scan after one minute.
        /// </summary>
        static readonly long SCAN_PERIOD = 60000;
        /// <summary>
        /// Created in OnCreate on the UI thread, so the delayed scan stop posted to it also runs
        /// there.
        /// </summary>
        Handler mHandler;
        private BluetoothClient _bluetoothClient;
        private BluetoothConnectionHandler _connectionHandler;
        private BleDeviceInfo bleDeviceInfo;

        /// <summary>
        /// Set in OnResume only when Bluetooth is on. Only the Lollipop-and-later scan path uses
        /// it.
        /// </summary>
        protected BluetoothLeScanner mBLeScanner;
        /// <summary>
        /// Recreated together with each new list adapter, so scan results go into the list
        /// currently shown.
        /// </summary>
        private ScanCB mScannCB;

        /// <summary>
        /// The connecting progress dialog. It is shown when a connection starts and closed by
        /// CloseDialog when the connection drops or discovery ends.
        /// </summary>
        Android.App.Dialog pd;
        ListView mainList;
        ProgressBar progressBar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Create your application here
            SetContentView(Resource.Layout.DeviceScanActivity);
            // Bound to the UI thread's looper because OnCreate runs on that thread.
            mHandler = new Handler();

            // Use this check to determine whether BLE is supported on the device.  Then you can
            // selectively disable BLE-related features.
            if (!PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe))
            {
                Toast.MakeText(this, Resource.String.ble_not_supported, ToastLength.Short).Show();
                Finish();
            }

            // Initializes a Bluetooth adapter.  For API level 18 and above, get a reference to
            // BluetoothAdapter through BluetoothManager.
            BluetoothManager bluetoothManager = (BluetoothManager)GetSystemService(Context.BluetoothService);
            // The adapter comes from BluetoothManager, which has been the supported route since
            // API level 18.
            mBluetoothAdapter = bluetoothManager.Adapter;
            _bluetoothClient = BluetoothClient.Instance;
            // The manager is handed to the BluetoothClient singleton here, before any connection
            // is made through it.
            _bluetoothClient.Manager = bluetoothManager;

            // Checks if Bluetooth is supported on the device.
            if (mBluetoothAdapter == null)
            {
                Toast.MakeText(this, Resource.String.error_bluetooth_not_supported, ToastLength.Short).Show();
                Finish();
            }
            // Asked here, before the first scan in OnResume. On Android 6.0 and later, LE scanning
            // needs a location permission.
            CheckAppPermissions();

            mainList = FindViewById<ListView>(Resource.Id.mainListView);
            mainList.ItemClick += MainList_ItemClick;

            //AlertDialog
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetView(Resource.Layout.custom_progress_dialog);

            // The dialog is built once here and reused by ShowProgressConnecting and CloseDialog.
            pd = builder.Create();
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBarScan);
        }

        /// <summary>
        /// Connects to the tapped device. If Bluetooth is off, the tap only raises the enable
        /// prompt. If the shared handler is not connected, the scan stops, the progress dialog
        /// appears and the connection starts. If it is already connected, the tap only records the
        /// device and stops any running scan.
        /// </summary>
        private void MainList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (!mBluetoothAdapter.IsEnabled)
            {
                Intent enableButIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableButIntent, REQUEST_ENABLE_BT);
                return;
            }

            // The click position indexes the adapter's list directly.
            BluetoothDevice device = mLeDeviceListAdapter.GetDevice(e.Position);
            if (device == null)
            {
                return;
            }

            // Stored on the singleton first, because ConnectDevice reads the device back from
            // there.
            _bluetoothClient.SelectedDevice = device;

            _connectionHandler = BluetoothClient.Instance.ConnectionHandler;
            if (!_connectionHandler.IsConnected)
            {
                // ScanLeDevice(false) also clears mScanning and refreshes the menu before the
                // connection starts.
                ScanLeDevice(false);
                ShowProgressConnecting();
                ConnectDevice();
            }

            // A scan can still be running here only when the handler was already connected,
            // because the branch above has already stopped it.
            if (mScanning == true)
            {
                mBLeScanner.StopScan(mScannCB);
                mScanning = false;
            }
        }

        /// <summary>
        /// Builds a new dialog from the same layout on every call, separate from pd, so dismissing
        /// through this method leaves pd as it was.
        /// </summary>
        void setDialog(bool show)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetView(Resource.Layout.custom_progress_dialog);
            Android.App.Dialog dialog = builder.Create();
            if (show) dialog.Show();
            else dialog.Dismiss();
        }

        /// <summary>
        /// Runs again whenever InvalidateOptionsMenu is called after a scan starts or stops. While
        /// idle it shows menu_scanning, which starts a scan, and hides the progress bar. While
        /// scanning it shows menu_startscan, which stops the scan, and shows the bar.
        /// </summary>
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.main, menu);
            if (!mScanning)
            {
                menu.FindItem(Resource.Id.menu_startscan).SetVisible(false);
                menu.FindItem(Resource.Id.menu_scanning).SetVisible(true);
                progressBar.Visibility = ViewStates.Invisible;
            }
            else
            {
                menu.FindItem(Resource.Id.menu_startscan).SetVisible(true);
                menu.FindItem(Resource.Id.menu_scanning).SetVisible(false);
                progressBar.Visibility = ViewStates.Visible;
            }
            return true;
        }

        private void CheckAppPermissions()
        {
            // Below Android 6.0, permissions are granted at install time, so nothing is requested.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }
            else
            {
                // If any one of the four Bluetooth or location permissions is missing, all six
                // listed, including storage, are requested together with request code 1.
                if (PackageManager.CheckPermission(Android.Manifest.Permission.Bluetooth, PackageName) != Permission.Granted || PackageManager.
                    CheckPermission(Android.Manifest.Permission.BluetoothAdmin, PackageName) != Permission.Granted || PackageManager.
                    CheckPermission(Android.Manifest.Permission.AccessFineLocation, PackageName) != Permission.Granted || PackageManager.
                    CheckPermission(Android.Manifest.Permission.AccessCoarseLocation, PackageName) != Permission.Granted)
                {
                    var permissions = new string[]
                    {
                        Android.Manifest.Permission.AccessFineLocation,
                        Android.Manifest.Permission.AccessCoarseLocation,
                        Android.Manifest.Permission.BluetoothAdmin,
                        Android.Manifest.Permission.Bluetooth,
                        Android.Manifest.Permission.ReadExternalStorage,
                        Android.Manifest.Permission.WriteExternalStorage
                    };

                    RequestPermissions(permissions, 1);
                }
            }
        }

        /// <summary>
        /// menu_scanning clears the list and starts a fresh scan; menu_startscan stops the current
        /// scan. Every item returns true, which marks it as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_scanning:
                    mLeDeviceListAdapter.Clear();
                    mLeDeviceListAdapter.NotifyDataSetChanged();
                    ScanLeDevice(true);
                    break;
                case Resource.Id.menu_startscan:
                    ScanLeDevice(false);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Each resume rebuilds the list adapter and the scan callback, then restarts scanning.
        /// With Bluetooth off, it shows the enable prompt and returns before building anything; the
        /// resume that follows when the prompt closes does the setup.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!mBluetoothAdapter.IsEnabled)
            {
                Intent enableButIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableButIntent, REQUEST_ENABLE_BT);
                return;
            }
            mLeDeviceListAdapter = new LeDeviceListAdapter(this);
            mScannCB = new ScanCB(mLeDeviceListAdapter);
            mainList.Adapter = mLeDeviceListAdapter;
            if (mBluetoothAdapter.IsEnabled)
            {
                mBLeScanner = mBluetoothAdapter.BluetoothLeScanner;
                ScanLeDevice(true);
            }
        }

        /// <summary>
        /// Declining the enable-Bluetooth prompt closes this screen. Every other result goes on to
        /// the base handler.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == REQUEST_ENABLE_BT && resultCode == Result.Canceled)
            {
                Finish();
                return;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Passes OnConnectionChanged as the state callback, so the connect flow continues there.
        /// </summary>
        private void ConnectDevice()
        {
            _connectionHandler.Connect(BluetoothClient.Instance.SelectedDevice, OnConnectionChanged);
        }

        /// <summary>
        /// Handles connection state changes. If the state becomes Disconnected while the progress
        /// dialog is still showing, the attempt has ended without success: the dialog closes and an
        /// error alert appears. On Connected, it holds the calling thread for 500 ms and then
        /// starts service discovery, with OnServicesDiscovered as the callback.
        /// </summary>
        private void OnConnectionChanged(ProfileState profileState)
        {
            if (profileState == ProfileState.Disconnecting)
            {
                System.Console.WriteLine("disconecting");
            }
            if (profileState == ProfileState.Disconnected)
            {
                this.FinishActivity(123);
                if (pd.IsShowing == true)
                {
                    CloseDialog();
                    // The alert is built inside RunOnUiThread because this callback can arrive on
                    // a Bluetooth thread.
                    RunOnUiThread(() =>
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetTitle("Error");
                        builder.SetMessage("Cannot connect device. Return and try again");
                        builder.SetCancelable(false);
                        builder.SetPositiveButton("OK", delegate {
                            FinishActivity(0);
                        });
                        builder.Show();
                    });
                }
            }
            if (profileState == ProfileState.Connecting)
            {
                System.Console.WriteLine("Connecting......");
            }
            if (profileState == ProfileState.Connected)
            {
                System.Threading.Thread.Sleep(500);
                _connectionHandler.DiscoverServices(OnServicesDiscovered);
            }
        }
        /// <summary>
        /// When discovery succeeds, the handler drops the three listed services and walks the rest.
        /// Characteristics from the EEPROM, realtime and UART services are stored in static
        /// GattInfo fields, which outlive this activity. Any other remaining service stops the
        /// walk, shows an error, disconnects and returns without navigating. BluetoothActivity
        /// opens only when every remaining service matched; an empty list of services also gets
        /// there. A failed status ends the same way as an unknown service.
        /// </summary>
        private void OnServicesDiscovered(GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                UUID[] filterUuid =
                {
                    UUID.FromString("00001800-0000-1000-8000-00805F9B34FB"), //generic_access
                    UUID.FromString("00001801-0000-1000-8000-00805F9B34FB"), //generic_attribute
                    UUID.FromString("7905F431-B5CE-4E99-A40F-4B1E122D00D0")
                };
                // Keeps a service only if its UUID equals none of the entries in filterUuid, so
                // those three services never reach the matching below.
                var FilteredServices = _connectionHandler.GetServiceList().Where(s =>
                {
                    return filterUuid.All(uuid =>
                    {
                        return !uuid.Equals(s.Uuid);
                    }
                    );
                }
                );

                foreach (var s in FilteredServices)
                {
                    // Inside each known service, unlisted characteristics are ignored. If a
                    // characteristic is absent, its static field keeps whatever value it held
                    // before.
                    if (s.Uuid.Equals(GattInfo.uuidReadEeprom))
                    {
                        foreach (var c in s.Characteristics)
                        {
                            if (c.Uuid.Equals(GattInfo.uuidNotifyFromEeprom73))
                            {
                                GattInfo.characterNotifi73 = c;

                            }
                            if (c.Uuid.Equals(GattInfo.uuidEepromMode72))
                            {
                                GattInfo.characterWriteToRead72 = c;
                            }
                            if (c.Uuid.Equals(GattInfo.uuidEepromData71))
                            {
                                GattInfo.characterReadData71 = c;
                            }
                        }
                    }
                    else if (s.Uuid.Equals(GattInfo.uuidRealtime))
                    {
                        foreach (var c in s.Characteristics)
                        {
                            if (c.Uuid.Equals(GattInfo.uuidNotifyRealtime21))
                            {
                                GattInfo.characterRealtime21 = c;
                            }
                            if (c.Uuid.Equals(GattInfo.uuidNotifyRealtime22))
                            {
                                GattInfo.characterRealtime22 = c;
                            }
                        }
                    }
                    else if (s.Uuid.Equals(GattInfo.uuidNodicUartService))
                    {
                        foreach (var c in s.Characteristics)
                        {
                            if (c.Uuid.Equals(GattInfo.uuidReadThb01))
                            {
                                GattInfo.characterReadThb01 = c;
                            }
                            if (c.Uuid.Equals(GattInfo.uuidWriteThb01))
                            {
                                GattInfo.characterWriteThb01 = c;
                            }
                        }
                    }
                    else
                    {
                        CloseDialog();
                        RunOnUiThread(() =>
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Error");
                            builder.SetMessage("Failed to discover. Return and try again");
                            builder.SetCancelable(false);
                            builder.SetPositiveButton("OK", delegate {

                            });
                            builder.Show();
                        });
                        // The null checks let this branch run even when no GATT object exists.
                        if (_connectionHandler != null && _connectionHandler.GattValue != null)
                        {
                            _connectionHandler.GattValue.Disconnect();
                        }
                        return;
                    }
                }

                // Reached only when the loop finished without meeting an unknown service.
                CloseDialog();

                Intent intent = new Intent(this, typeof(BluetoothActivity));
                this.StartActivity(intent);
            }
            else
            {
                CloseDialog();

                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Error");
                    builder.SetMessage("Failed to discover. Return and try again");
                    builder.SetCancelable(false);
                    builder.SetPositiveButton("OK", delegate {

                    });
                    builder.Show();
                });
                if (_connectionHandler != null && _connectionHandler.GattValue != null)
                {
                    _connectionHandler.GattValue.Disconnect();
                }
                return;
            }

        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Leaving the scan screen also drops any GATT connection held by the shared handler.
            if (_connectionHandler != null && _connectionHandler.GattValue != null)
            {
                _connectionHandler.GattValue.Disconnect();
            }
        }

        /// <summary>
        /// Both dialog helpers post their work to the UI thread, so connection callbacks can call
        /// them from any thread.
        /// </summary>
        void ShowProgressConnecting()
        {
            RunOnUiThread(() =>
            {
                if (pd != null)
                    pd.Show();
            });
        }

        void CloseDialog()
        {
            RunOnUiThread(() =>
            {
                // Dismisses only while the dialog is showing, so a repeated call does nothing
                // further.
                if (pd != null && pd.IsShowing)
                    pd.Dismiss();
            });
        }



        private void Pd_CancelEvent(object sender, EventArgs e)
        {
            // Disconnects asynchronously only while the handler reports no connection; an
            // established connection is left in place.
            if (!_connectionHandler.IsConnected)
            {
                _connectionHandler.DisconnectAsync();
            }
        }

        // Implementations

        private void ScanLeDevice(bool enable)
        {
            // Starts or stops scanning on the path that fits the API level: BluetoothLeScanner
            // with mScannCB from Lollipop on, and the legacy adapter scan with this activity
            // before that. With Bluetooth off, it only shows the enable prompt. Starting also
            // schedules an automatic stop after SCAN_PERIOD, and both branches end by refreshing
            // the menu.
            if (!mBluetoothAdapter.IsEnabled)
            {
                Intent enableButIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableButIntent, REQUEST_ENABLE_BT);
                return;
            }
            if (enable)
            {
                // Stops scanning after a pre-defined scan period; an earlier scan's pending stop is
                // dropped first.
                if (mBluetoothAdapter.IsEnabled)
                {
                    mHandler.RemoveCallbacksAndMessages(null);
                    // The delayed stop clears mScanning and refreshes the menu itself, because it
                    // runs after this method has returned.
                    mHandler.PostDelayed(() =>
                    {
                        mScanning = false;
                        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                        {
                            mBLeScanner.StopScan(mScannCB);
                        }
                        else
                        {
                            mBluetoothAdapter.StopLeScan(this);
                        }
                        this.InvalidateOptionsMenu();
                    }, SCAN_PERIOD);

                    // Set before the scan call, so the menu refresh at the end shows the scanning
                    // state.
                    mScanning = true;
                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        mBLeScanner.StartScan(mScannCB);
                    }
                    else
                    {
                        mBluetoothAdapter.StartLeScan(this);
                    }
                }
            }
            else
            {
                if (mBluetoothAdapter.IsEnabled)
                {
                    mScanning = false;
                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        mBLeScanner.StopScan(mScannCB);
                    }
                    else
                    {
                        mBluetoothAdapter.StopLeScan(this);
                    }
                }
            }
            this.InvalidateOptionsMenu();
        }

        /// <summary>
        /// Legacy scan callback, used only below Lollipop. The work moves to the UI thread because
        /// the list adapter and its views must change there. A new address is added only when its
        /// name is longer than three characters and contains THB or TEB, so a name that is exactly
        /// THB is skipped. A known address only gets its RSSI refreshed.
        /// </summary>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            RunOnUiThread(() =>
            {
                bleDeviceInfo = new BleDeviceInfo(device, rssi);
                if (!mLeDeviceListAdapter.DeviceExistsInDiscoveredList(bleDeviceInfo))
                {
                    if (bleDeviceInfo.mBtDevice.Name != null && bleDeviceInfo.mBtDevice.Name.Length > 3)
                    {
                        if (bleDeviceInfo.mBtDevice.Name.Contains("THB") || bleDeviceInfo.mBtDevice.Name.Contains("TEB"))
                        {
                            mLeDeviceListAdapter.AddDevice(bleDeviceInfo);
                            mLeDeviceListAdapter.NotifyDataSetChanged();
                        }
                    }
                }
                else
                {
                    mLeDeviceListAdapter.UpdateDataRecord(bleDeviceInfo);
                    mLeDeviceListAdapter.NotifyDataSetChanged();
                }
            });
        }
    }

    /// <summary>
    /// Scan callback for Lollipop and later. It writes straight into the list adapter it was built
    /// with.
    /// </summary>
    public class ScanCB : ScanCallback
    {
        LeDeviceListAdapter listDevAdapter;
        private BleDeviceInfo bleDeviceInfo;
        public ScanCB(LeDeviceListAdapter listAdapter) : base()
        {
            this.listDevAdapter = listAdapter;
        }
        /// <summary>
        /// Adds a new address only for an LE-type device whose name contains 3CtempRH. A device
        /// with no name throws inside the try and is logged by its address instead of being added.
        /// A known address only gets its RSSI updated.
        /// </summary>
        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result);

            var Manu_data = result.ScanRecord.ManufacturerSpecificData;
            var aa = result.ScanRecord.GetManufacturerSpecificData(13);
            // Can read for RSSI when message data
            bleDeviceInfo = new BleDeviceInfo(result.Device, result.Rssi);

            if (!listDevAdapter.DeviceExistsInDiscoveredList(bleDeviceInfo))
            {
                if (bleDeviceInfo.mBtDevice.Type != BluetoothDeviceType.Unknown)
                {
                    if (bleDeviceInfo.mBtDevice.Type == BluetoothDeviceType.Le)
                    {
                        try
                        {
                            if (bleDeviceInfo.mBtDevice.Name.Contains("3CtempRH"))
                            {
                                listDevAdapter.AddDevice(bleDeviceInfo);
                                listDevAdapter.NotifyDataSetChanged();
                            }
                        }
                        catch
                        {
                            Console.WriteLine("Error name: " + bleDeviceInfo.mBtDevice.Address);
                        }
                    }
                }
            }
            else
            {
                listDevAdapter.UpdateDataRecord(bleDeviceInfo);
                listDevAdapter.NotifyDataSetChanged();
            }


        }

        public override void OnBatchScanResults(IList<ScanResult> results)
        {
            base.OnBatchScanResults(results);
        }

    }

    /// <summary>
    /// Backs the device ListView with BleDeviceInfo entries in the order they were found. The scan
    /// callbacks use DeviceExistsInDiscoveredList and UpdateDataRecord to keep one row per address,
    /// and GetView draws the name, address and RSSI.
    /// </summary>
    public class LeDeviceListAdapter : BaseAdapter
    {
        List<BleDeviceInfo> mLeDevices;
        LayoutInflater mInflator;
        Context context;

        private string Temp;
        private string Humid;
        public LeDeviceListAdapter(Context c)
        {
            context = c;
            mLeDevices = new List<BleDeviceInfo>();
            mInflator = LayoutInflater.From(context);
        }

        public void AddDevice(BleDeviceInfo device)
        {
            // Contains compares with the default equality of BleDeviceInfo, not by address, so
            // callers check the address first through DeviceExistsInDiscoveredList.
            if (!mLeDevices.Contains(device))
            {
                mLeDevices.Add(device);
            }
        }

        public BluetoothDevice GetDevice(int position)
        {
            // Throws for a position outside the list, as GetItem does.
            return mLeDevices[position].mBtDevice;
        }

        public void Clear()
        {
            mLeDevices.Clear();
        }

        public override int Count
        {
            get { return mLeDevices.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return mLeDevices[position];
        }

        public override long GetItemId(int position)
        {
            // The row position serves as the id, so ids are not stable across Clear.
            return position;
        }

        /// <summary>
        /// A linear search by address string: with n devices listed, each scan result costs up to n
        /// comparisons.
        /// </summary>
        public bool DeviceExistsInDiscoveredList(BleDeviceInfo device)
        {
            foreach (var item in mLeDevices)
            {
                if (device.Address == item.Address)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes only the RSSI of the first entry with a matching address. An unknown address
        /// changes nothing.
        /// </summary>
        public void UpdateDataRecord(BleDeviceInfo device)
        {
            foreach (var item in mLeDevices)
            {
                if (item.Address == device.Address)
                {
                    item.mRssi = device.mRssi;
                    return;
                }
            }
        }

        /// <summary>
        /// View-holder reuse: a row is inflated and its child views are cached in Tag only when no
        /// recycled view is passed in.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder viewHolder;

            if (convertView == null)
            {
                convertView = mInflator.Inflate(Resource.Layout.list_item_device, null);
                viewHolder = new ViewHolder();
                viewHolder.DeviceAddress = convertView.FindViewById<TextView>(Resource.Id.device_address);
                viewHolder.DeviceName = convertView.FindViewById<TextView>(Resource.Id.device_name);
                viewHolder.Rssi = convertView.FindViewById<TextView>(Resource.Id.device_rssi);
                viewHolder.Icon = convertView.FindViewById<ImageView>(Resource.Id.device_image);
                convertView.Tag = viewHolder;
            }
            else
            {
                viewHolder = (ViewHolder)convertView.Tag;
            }

            BleDeviceInfo item = mLeDevices[position];

            var deviceName = item.mBtDevice.Name;

            // A recycled row may still show an earlier device's icon.
            viewHolder.Icon.SetImageResource(0);
            if (deviceName != null && deviceName.Length > 0)
            {
                viewHolder.DeviceName.Text = deviceName;
                // Only these two exact names get the information icon; every other row keeps the
                // cleared image.
                if (deviceName == "CC2650 SensorTag" || deviceName == "BLE LOGGER D.G.S")
                {
                    viewHolder.Icon.SetImageResource(Resource.Drawable.information);
                }
            }
            else
            {
                viewHolder.DeviceName.SetText(Resource.String.unknown_device);
            }

            viewHolder.DeviceAddress.Text = "Mac: " + item.mBtDevice.Address;
            // For example, an RSSI of -67 is shown as "Rssi: -67dBm".
            viewHolder.Rssi.Text = "Rssi: " + item.mRssi.ToString() + "dBm";
            return convertView;
        }

        /// <summary>
        /// Caches a row's child views so recycled rows skip FindViewById. It derives from
        /// Java.Lang.Object so that it can be stored in View.Tag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView DeviceName { get; set; }
            public TextView DeviceAddress { get; set; }
            public TextView Rssi { get; set; }
            public ImageView Icon { get; set; }
            public TextView Temp { get; set; }
            public TextView Humid { get; set; }
            public TextView Battery { get; set; }
            public TextView Status { get; set; }
            public TextView Serial { get; set; }
        }
    }
}
