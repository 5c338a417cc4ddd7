using Android.Bluetooth;

namespace Zalrorex.BLE.Control
{
    /// <summary>
    /// A logger found by a scan, with the signal strength of its latest advertisement. It is a
    /// Java object so the scan list adapter can return it from GetItem.
    /// </summary>
    public class BleDeviceInfo : Java.Lang.Object
    {
        public BluetoothDevice mBtDevice;

        public BleDeviceInfo(BluetoothDevice device, int rssi)
        {
            mBtDevice = device;
            mRssi = rssi;
        }

        public int mRssi { get; set; }

        public string Address
        {
            get { return mBtDevice.Address; }
        }
    }
}
