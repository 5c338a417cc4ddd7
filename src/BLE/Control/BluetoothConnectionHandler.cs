using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Zalrorex.BLE.Model;

namespace Zalrorex.BLE.Control
{
    /// <summary>
    /// The GATT connection to the selected logger. Connect and DiscoverServices report through the
    /// callbacks they are given, on the Bluetooth binder thread. After a disconnect the client is
    /// closed and GattValue is null until the next Connect.
    /// </summary>
    public class BluetoothConnectionHandler
    {
        private readonly GattClientObserver observer;
        private readonly object sync = new object();
        private BluetoothGatt gatt;
        private ProfileState state = ProfileState.Disconnected;
        private Action<ProfileState> connectionChanged;
        private Action<GattStatus> servicesDiscovered;
        private TaskCompletionSource<bool> disconnected;

        public BluetoothConnectionHandler(GattClientObserver observer)
        {
            this.observer = observer;
            observer.ConnectionStateChanged += Observer_ConnectionStateChanged;
            observer.ServicesDiscovered += Observer_ServicesDiscovered;
        }

        public BluetoothGatt GattValue
        {
            get { return gatt; }
        }

        public bool IsConnected
        {
            get { return gatt != null && state == ProfileState.Connected; }
        }

        public void Connect(BluetoothDevice device, Action<ProfileState> onConnectionChanged)
        {
            connectionChanged = onConnectionChanged;
            state = ProfileState.Connecting;
            connectionChanged?.Invoke(state);
            // Held until gatt is set, so a quick first callback is not taken for a stale client's.
            lock (sync)
            {
                gatt?.Close();
                gatt = device.ConnectGatt(Android.App.Application.Context, false, observer);
            }
        }

        public void DiscoverServices(Action<GattStatus> onServicesDiscovered)
        {
            servicesDiscovered = onServicesDiscovered;
            if (gatt == null || !gatt.DiscoverServices())
            {
                servicesDiscovered?.Invoke(GattStatus.Failure);
            }
        }

        public IEnumerable<BluetoothGattService> GetServiceList()
        {
            if (gatt == null)
            {
                return new List<BluetoothGattService>();
            }
            return gatt.Services;
        }

        /// <summary>
        /// Completes when the logger has confirmed the disconnect, or after 5 s without an answer.
        /// </summary>
        public Task DisconnectAsync()
        {
            if (gatt == null)
            {
                return Task.CompletedTask;
            }
            disconnected = new TaskCompletionSource<bool>();
            state = ProfileState.Disconnecting;
            connectionChanged?.Invoke(state);
            gatt.Disconnect();
            return Task.WhenAny(disconnected.Task, Task.Delay(5000)).ContinueWith(t => Close());
        }

        private void Close()
        {
            gatt?.Close();
            gatt = null;
            state = ProfileState.Disconnected;
        }

        private void Observer_ConnectionStateChanged(object sender, GattEventArgs e)
        {
            lock (sync)
            {
                if (e.Gatt != gatt)
                {
                    return;
                }
            }
            state = e.State;
            if (e.State == ProfileState.Disconnected)
            {
                Close();
                disconnected?.TrySetResult(true);
            }
            connectionChanged?.Invoke(e.State);
        }

        private void Observer_ServicesDiscovered(object sender, GattEventArgs e)
        {
            if (e.Gatt == gatt)
            {
                servicesDiscovered?.Invoke(e.Status);
            }
        }
    }
}
