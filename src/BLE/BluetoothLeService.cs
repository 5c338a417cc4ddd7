using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace Zalrorex.BLE
{
    /// <summary>
    /// Turns a logger's GATT callbacks (through BGattCallback) into broadcasts. The connection
    /// state and client are static, as BGattCallback reads them.
    /// </summary>
    [Service]
    public class BluetoothLeService : Service
    {
        public static string TAG = "BluetoothLeService";
        public const string ACTION_GATT_CONNECTED = "com.zalrorex.bluetooth.le.ACTION_GATT_CONNECTED";
        public const string ACTION_GATT_DISCONNECTED = "com.zalrorex.bluetooth.le.ACTION_GATT_DISCONNECTED";
        public const string ACTION_GATT_SERVICES_DISCOVERED = "com.zalrorex.bluetooth.le.ACTION_GATT_SERVICES_DISCOVERED";
        public const string ACTION_DATA_AVAILABLE = "com.zalrorex.bluetooth.le.ACTION_DATA_AVAILABLE";
        public const string EXTRA_DATA = "com.zalrorex.bluetooth.le.EXTRA_DATA";

        /// <summary>
        /// Starts as Disconnected and is shared by every instance of this service, since it is
        /// static.
        /// </summary>
        public static State mConnectionState = State.Disconnected;
        public static BluetoothGatt mBluetoothGatt;

        public override IBinder OnBind(Intent intent)
        {
            // Null means no client can bind to this service, so it talks to the app only through
            // broadcasts.
            return null;
        }

        public void BroadcastUpdate(string action)
        {
            SendBroadcast(new Intent(action));
        }

        /// <summary>
        /// The value goes along as hex text, e.g. "01-70-65".
        /// </summary>
        public void BroadcastUpdate(string action, BluetoothGattCharacteristic characteristic)
        {
            Intent intent = new Intent(action);
            byte[] data = characteristic.GetValue();
            // A null or empty value sends the intent without EXTRA_DATA, so receivers must allow
            // that extra to be missing.
            if (data != null && data.Length > 0)
            {
                // Each byte becomes two upper-case hex digits joined by dashes, so n bytes give
                // 3n-1 characters.
                intent.PutExtra(EXTRA_DATA, BitConverter.ToString(data));
            }
            SendBroadcast(intent);
        }
    }
}
