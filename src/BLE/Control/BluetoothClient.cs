using Android.Bluetooth;

namespace Zalrorex.BLE.Control
{
    /// <summary>
    /// The app-wide Bluetooth state: the manager, the logger picked on the scan screen and the one
    /// connection that the BLE screens share.
    /// </summary>
    public class BluetoothClient
    {
        public static BluetoothClient Instance { get; } = new BluetoothClient();

        private BluetoothClient()
        {
            ConnectionHandler = new BluetoothConnectionHandler(GattClientObserver.Instance);
        }

        public BluetoothManager Manager { get; set; }

        public BluetoothDevice SelectedDevice { get; set; }

        public BluetoothConnectionHandler ConnectionHandler { get; }
    }
}
