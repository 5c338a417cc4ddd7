using System;
using Android.Bluetooth;

namespace Zalrorex.BLE.Model
{
    /// <summary>
    /// One GATT callback as GattClientObserver hands it on. Value is copied when the callback
    /// arrives, because the characteristic object is shared and the next read overwrites it.
    /// </summary>
    public class GattEventArgs : EventArgs
    {
        public GattEventArgs(BluetoothGatt gatt, GattStatus status)
        {
            Gatt = gatt;
            Status = status;
        }

        public BluetoothGatt Gatt { get; }
        public GattStatus Status { get; }
        public ProfileState State { get; set; }
        public BluetoothGattCharacteristic Characteristic { get; set; }
        public byte[] Value { get; set; }
    }
}
