using System;
using Android.Bluetooth;
using Zalrorex.BLE.Model;

namespace Zalrorex.BLE.Control
{
    /// <summary>
    /// The one BluetoothGattCallback of the app's connection. It passes every callback on as an
    /// event, so the connection and the reading and writing handlers can each listen for their own.
    /// Events are raised on the Bluetooth binder thread.
    /// </summary>
    public class GattClientObserver : BluetoothGattCallback
    {
        public static GattClientObserver Instance { get; } = new GattClientObserver();

        public event EventHandler<GattEventArgs> ConnectionStateChanged;
        public event EventHandler<GattEventArgs> ServicesDiscovered;
        public event EventHandler<GattEventArgs> CharacteristicRead;
        public event EventHandler<GattEventArgs> CharacteristicWrite;

        private GattClientObserver()
        {
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            ConnectionStateChanged?.Invoke(this, new GattEventArgs(gatt, status) { State = newState });
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            ServicesDiscovered?.Invoke(this, new GattEventArgs(gatt, status));
        }

        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            CharacteristicRead?.Invoke(this, new GattEventArgs(gatt, status) { Characteristic = characteristic, Value = (byte[])characteristic.GetValue()?.Clone() });
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            CharacteristicWrite?.Invoke(this, new GattEventArgs(gatt, status) { Characteristic = characteristic });
        }
    }
}
