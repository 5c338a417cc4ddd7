using System;
using Android.Bluetooth;
using Zalrorex.BLE.Model;

namespace Zalrorex.BLE.Control
{
    /// <summary>
    /// Writes command frames and raises ReceivedWriteResponce when the logger has taken one, on the
    /// Bluetooth binder thread. Writes with response may be longer than one packet; the Bluetooth
    /// stack sends them as a long write. A write the client refuses is reported at once as a
    /// failure.
    /// </summary>
    public class DeviceWritingHandler : IDisposable
    {
        private readonly BluetoothGatt gatt;
        private readonly GattClientObserver observer;
        private BluetoothGattCharacteristic pending;

        public event Action<BluetoothGattCharacteristic, GattStatus> ReceivedWriteResponce;

        public DeviceWritingHandler(BluetoothGatt gatt, GattClientObserver observer)
        {
            this.gatt = gatt;
            this.observer = observer;
            observer.CharacteristicWrite += Observer_CharacteristicWrite;
        }

        public void Write(byte[] data, BluetoothGattCharacteristic characteristic, bool withResponse)
        {
            pending = characteristic;
            if (gatt == null || characteristic == null)
            {
                Finish(characteristic, GattStatus.Failure);
                return;
            }
            characteristic.WriteType = withResponse ? GattWriteType.Default : GattWriteType.NoResponse;
            characteristic.SetValue(data);
            if (!gatt.WriteCharacteristic(characteristic))
            {
                Finish(characteristic, GattStatus.Failure);
            }
        }

        private void Observer_CharacteristicWrite(object sender, GattEventArgs e)
        {
            if (e.Gatt == gatt && pending != null && e.Characteristic.Uuid.Equals(pending.Uuid))
            {
                Finish(e.Characteristic, e.Status);
            }
        }

        private void Finish(BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            pending = null;
            ReceivedWriteResponce?.Invoke(characteristic, status);
        }

        public void Dispose()
        {
            observer.CharacteristicWrite -= Observer_CharacteristicWrite;
            pending = null;
        }
    }
}
