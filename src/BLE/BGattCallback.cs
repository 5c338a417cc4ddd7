/*
 * Receives Android GATT client events and hands them to BroadcastUpdate on the service given to
 * the constructor. Connection changes first update the static connection state on
 * BluetoothLeService and then broadcast. A connect also starts service discovery, whose result
 * comes back through OnServicesDiscovered. Successful reads and characteristic change
 * notifications share one data action that carries the characteristic.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Util;
using State = Android.Bluetooth.State;

namespace Zalrorex.BLE
{
    /// <summary>
    /// Turns GATT callbacks into broadcasts through the owning service. Connection state lives in
    /// static fields of BluetoothLeService.
    /// </summary>
    internal class BGattCallback : BluetoothGattCallback
    {
        BluetoothLeService service;
        public BGattCallback(BluetoothLeService s)
        {
            this.service = s;
        }
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            string intentAction;
            // Only Connected and Disconnected are handled; other states such as Connecting fall
            // through with no broadcast, and status is not checked.
            if (newState == ProfileState.Connected)
            {
                intentAction = BluetoothLeService.ACTION_GATT_CONNECTED;
                // Set before broadcasting, so a receiver that checks mConnectionState already sees
                // Connected.
                BluetoothLeService.mConnectionState = State.Connected;

                service.BroadcastUpdate(intentAction);
                // The next log line also calls DiscoverServices on the static mBluetoothGatt, not
                // on the gatt argument; its bool result is only logged.
                Log.Info(BluetoothLeService.TAG, "Connected to GATT server.");
                // Attempts to discover services after successful connection.
                Log.Info(BluetoothLeService.TAG, "Attempting to start service discovery:" + BluetoothLeService.mBluetoothGatt.DiscoverServices());

            }
            else if (newState == ProfileState.Disconnected)
            {
                intentAction = BluetoothLeService.ACTION_GATT_DISCONNECTED;
                BluetoothLeService.mConnectionState = State.Disconnected;
                Log.Info(BluetoothLeService.TAG, "Disconnected from GATT server.");
                service.BroadcastUpdate(intentAction);
            }
        }

        // New services discovered
        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            // On failure nothing is broadcast, so listeners waiting for discovery hear nothing.
            if (status == GattStatus.Success)
            {
                service.BroadcastUpdate(BluetoothLeService.ACTION_GATT_SERVICES_DISCOVERED);
            }
            else
            {
                Log.Warn(BluetoothLeService.TAG, "onServicesDiscovered received: " + status);
            }
        }

        // Result of a characteristic read operation
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic,
                GattStatus status)
        {
            // A failed read is dropped without a log.
            if (status == GattStatus.Success)
            {
                service.BroadcastUpdate(BluetoothLeService.ACTION_DATA_AVAILABLE, characteristic);
            }
        }
        /// <summary>
        /// Notifications use the same action as reads, so receivers cannot tell the two apart.
        /// </summary>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            service.BroadcastUpdate(BluetoothLeService.ACTION_DATA_AVAILABLE, characteristic);
        }
    }
}
