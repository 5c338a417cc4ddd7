// Stand-in for Mono.Android's Android.Bluetooth, Android.Bluetooth.LE, Java.Util.UUID and
// Android.Util.SparseArray: the phone's Bluetooth LE radio as the app sees it. Not Android. The radio
// behind it is Android.StandIn.BleRadio; the devices are Android.StandIn.BleLogger.
using System;
using System.Collections.Generic;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Java.Util;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;
        UUID(Guid value) { this.value = value; }
        public static UUID FromString(string name) => new UUID(Guid.ParseExact(name, "D"));
        public override string ToString() => value.ToString("D");
        public override bool Equals(object o) => o is UUID u && u.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }
}

namespace Android.Util
{
    public class SparseArray : Java.Lang.Object { }
}

namespace Android.Bluetooth
{
    public enum GattStatus { Success = 0, ReadNotPermitted = 2, WriteNotPermitted = 3, InsufficientAuthentication = 5, RequestNotSupported = 6, InvalidOffset = 7, InvalidAttributeLength = 13, InsufficientEncryption = 15, ConnectionCongested = 143, Failure = 257 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }
    public enum State { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3, Off = 10, TurningOn = 11, On = 12, TurningOff = 13 }
    public enum BluetoothDeviceType { Unknown = 0, Classic = 1, Le = 2, Dual = 3 }
    public enum GattServiceType { Primary = 0, Secondary = 1 }
    public enum GattWriteType { NoResponse = 1, Default = 2, Signed = 4 }
    [Flags] public enum GattProperty { Broadcast = 1, Read = 2, WriteNoResponse = 4, Write = 8, Notify = 16, Indicate = 32, SignedWrite = 64, ExtendedProps = 128 }
    [Flags] public enum GattPermission { Read = 1, ReadEncrypted = 2, ReadEncryptedMitm = 4, Write = 16, WriteEncrypted = 32, WriteEncryptedMitm = 64, WriteSigned = 128, WriteSignedMitm = 256 }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager() { }
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
        readonly BluetoothLeScanner scanner = new BluetoothLeScanner();
        BluetoothAdapter() { }

        public bool IsEnabled => BleRadio.Enabled;
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? scanner : null;
        public bool StartLeScan(ILeScanCallback callback) => BleRadio.StartScan(callback, l => callback.OnLeScan(l.Device, l.Rssi, l.Advertisement()));

        public void StopLeScan(ILeScanCallback callback) => BleRadio.StopScan(callback);

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address, string name, BluetoothDeviceType type) { Address = address; Name = name; Type = type; }
        public string Address { get; }
        public string Name { get; }
        public BluetoothDeviceType Type { get; }

        /// <summary>
        /// autoConnect and context are ignored in this stub, which connects at once; Android with
        /// autoConnect true waits for the device to come into range.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Connect();
            return gatt;
        }

        public override string ToString() => Address;
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
    }

    /// <summary>A GATT client. Its callbacks come on the radio's binder thread, one at a time,
    /// and it takes one read or write at a time, as Android's does.</summary>
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        readonly BluetoothGattCallback callback;
        readonly object sync = new object();
        bool connected, closed, busy;
        IList<BluetoothGattService> services = new List<BluetoothGattService>();

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback) { Device = device; this.callback = callback; }
        public BluetoothDevice Device { get; }
        public IList<BluetoothGattService> Services => services;
        BleLogger Logger => BleRadio.InRange(Device.Address);

        /// <summary>The logger at the other end of a live link, or null.</summary>
        BleLogger Linked()
        {
            lock (sync) return connected ? Logger : null;
        }

        public bool Connect()
        {
            BleRadio.Open(this);
            Deliver(() =>
            {
                lock (sync) connected = Logger != null;
                // 133 is the status Android reports when the peripheral never answered.
                callback.OnConnectionStateChange(this, connected ? GattStatus.Success : (GattStatus)133, connected ? ProfileState.Connected : ProfileState.Disconnected);
            });
            return true;
        }

        public void Disconnect()
        {
            lock (sync) { if (!connected) return; connected = false; }
            // The link takes a few connection intervals to come down.
            Deliver(() =>
            {
                System.Threading.Thread.Sleep(50);
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
            });
        }

        public void Close()
        {
            lock (sync) { closed = true; connected = false; }
            BleRadio.Closed(this);
        }

        /// <summary>The logger went out of range: the link drops with a supervision timeout.</summary>
        internal void Lost()
        {
            lock (sync) { if (!connected) return; connected = false; }
            Deliver(() => callback.OnConnectionStateChange(this, (GattStatus)8, ProfileState.Disconnected));
        }

        public bool DiscoverServices()
        {
            lock (sync) if (!connected) return false;
            Deliver(() =>
            {
                var logger = Linked();
                if (logger == null)
                    return;
                services = logger.GattServices();
                callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if ((characteristic.Properties & GattProperty.Read) == 0 || !Start())
                return false;
            Deliver(() =>
            {
                var logger = Linked();
                if (logger == null)
                    return;
                characteristic.SetValue(logger.Read(characteristic.Uuid));
                lock (sync) busy = false;
                callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if ((characteristic.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0 || characteristic.GetValue() == null || !Start())
                return false;
            byte[] value = (byte[])characteristic.GetValue().Clone();
            Deliver(() =>
            {
                var logger = Linked();
                if (logger == null)
                    return;
                logger.Write(characteristic.Uuid, value);
                lock (sync) busy = false;
                callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        bool Start()
        {
            lock (sync)
            {
                if (!connected || busy)
                    return false;
                return busy = true;
            }
        }

        /// <summary>Runs on the binder thread unless the app has closed this client; a link that
        /// dropped meanwhile only hears about the drop.</summary>
        void Deliver(Action work) => BleRadio.Binder(() =>
        {
            lock (sync) if (closed) return;
            work();
        });
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        readonly List<BluetoothGattCharacteristic> characteristics = new List<BluetoothGattCharacteristic>();
        /// <summary>
        /// serviceType is dropped in this stub; Android keeps it as the service's type.
        /// </summary>
        public BluetoothGattService(UUID uuid, [GeneratedEnum] GattServiceType serviceType) { Uuid = uuid; }
        public UUID Uuid { get; }
        public IList<BluetoothGattCharacteristic> Characteristics => characteristics;
        public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            characteristics.Add(characteristic);
            return true;
        }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] value;
        /// <summary>
        /// permissions are dropped in this stub; Android keeps them as the characteristic's
        /// permissions.
        /// </summary>
        public BluetoothGattCharacteristic(UUID uuid, [GeneratedEnum] GattProperty properties, [GeneratedEnum] GattPermission permissions)
        {
            Uuid = uuid; Properties = properties;
        }
        public UUID Uuid { get; }
        public GattProperty Properties { get; }
        public GattWriteType WriteType { get; set; } = GattWriteType.Default;
        public byte[] GetValue() => value;
        public bool SetValue(byte[] value) { this.value = value; return true; }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType { AllMatches = 1, FirstMatch = 2, MatchLost = 4 }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        internal BluetoothLeScanner() { }
        public void StartScan(ScanCallback callback) => BleRadio.StartScan(callback, l => callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(l)));
        public void StopScan(ScanCallback callback) => BleRadio.StopScan(callback);
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BleLogger logger) { Device = logger.Device; Rssi = logger.Rssi; ScanRecord = new ScanRecord(); }
        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
    }

    /// <summary>The loggers advertise no manufacturer data.</summary>
    public sealed class ScanRecord : Java.Lang.Object
    {
        internal ScanRecord() { }
        public Android.Util.SparseArray ManufacturerSpecificData { get; } = new Android.Util.SparseArray();
        public byte[] GetManufacturerSpecificData(int manufacturerId) => null;
    }
}
