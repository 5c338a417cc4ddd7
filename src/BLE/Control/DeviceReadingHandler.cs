using System;
using Android.Bluetooth;
using Zalrorex.BLE.Model;

namespace Zalrorex.BLE.Control
{
    /// <summary>
    /// Reads one characteristic at a time and hands its value to the caller's callback, on the
    /// Bluetooth binder thread. A read the client refuses is reported at once as a failure with an
    /// empty value.
    /// </summary>
    public class DeviceReadingHandler : IDisposable
    {
        private readonly BluetoothGatt gatt;
        private readonly GattClientObserver observer;
        private BluetoothGattCharacteristic pending;
        private Action<byte[], GattStatus> callback;

        public DeviceReadingHandler(BluetoothGatt gatt, GattClientObserver observer)
        {
            this.gatt = gatt;
            this.observer = observer;
            observer.CharacteristicRead += Observer_CharacteristicRead;
        }

        public void Read(BluetoothGattCharacteristic characteristic, Action<byte[], GattStatus> onRead)
        {
            pending = characteristic;
            callback = onRead;
            if (gatt == null || characteristic == null || !gatt.ReadCharacteristic(characteristic))
            {
                Finish(new byte[0], GattStatus.Failure);
            }
        }

        private void Observer_CharacteristicRead(object sender, GattEventArgs e)
        {
            if (e.Gatt == gatt && pending != null && e.Characteristic.Uuid.Equals(pending.Uuid))
            {
                Finish(e.Value ?? new byte[0], e.Status);
            }
        }

        private void Finish(byte[] value, GattStatus status)
        {
            var onRead = callback;
            pending = null;
            callback = null;
            onRead?.Invoke(value, status);
        }

        public void Dispose()
        {
            observer.CharacteristicRead -= Observer_CharacteristicRead;
            pending = null;
            callback = null;
        }
    }
}
