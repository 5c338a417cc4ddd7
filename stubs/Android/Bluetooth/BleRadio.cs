// Stand-in for the phone's Bluetooth LE radio (not Android): which loggers are in range, the scans
// running, the open GATT clients, and the binder thread that delivers GATT callbacks. The phone's
// `ble <logger file>` is Add(file); `ble off` is RemoveAll().
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Bluetooth;
using Android.Content;

namespace Android.StandIn
{
    public static class BleRadio
    {
        /// <summary>Bluetooth is always on: nothing turns it off.</summary>
        public static bool Enabled { get; } = true;
        public static BluetoothManager Manager { get; } = new BluetoothManager();

        static readonly List<BleLogger> loggers = new List<BleLogger>();
        static readonly Dictionary<object, Action<BleLogger>> scans = new Dictionary<object, Action<BleLogger>>();
        static readonly List<BluetoothGatt> gatts = new List<BluetoothGatt>();
        static readonly BlockingCollection<Action> binder = new BlockingCollection<Action>();
        static Thread binderThread;

        /// <summary>Registers Context.BluetoothService; runs by itself when the stand-in loads.</summary>
#pragma warning disable CA2255 // the stand-in's "system boot"
        [ModuleInitializer]
        public static void Install() => SystemServices.Providers[Context.BluetoothService] = c => Manager;
#pragma warning restore CA2255

        public static IReadOnlyList<BleLogger> Loggers { get { lock (loggers) return loggers.ToList(); } }

        public static BleLogger Add(string loggerFile) => Add(BleLogger.Load(loggerFile));

        /// <summary>Puts a logger in range (replacing one with the same address); running scans see it.</summary>
        public static BleLogger Add(BleLogger logger)
        {
            lock (loggers)
            {
                loggers.RemoveAll(l => l.Address == logger.Address);
                loggers.Add(logger);
            }
            Phone.Print($"BLE: {logger.Name} ({logger.Address}, {logger.Rssi} dBm) in range");
            List<object> running;
            lock (scans) running = scans.Keys.ToList();
            foreach (var key in running)
                Report(key, logger);
            return logger;
        }

        /// <summary>Takes every logger out of range; their connections drop.</summary>
        public static void RemoveAll()
        {
            lock (loggers) loggers.Clear();
            Phone.Print("BLE: no logger in range");
            List<BluetoothGatt> open;
            lock (gatts) open = gatts.ToList();
            foreach (var g in open)
                g.Lost();
        }

        internal static BleLogger InRange(string address)
        {
            lock (loggers) return loggers.FirstOrDefault(l => l.Address == address);
        }

        /// <summary>Scan results come on the UI thread, as Android posts them to the main looper. A
        /// callback already scanning is refused (Android's SCAN_FAILED_ALREADY_STARTED).</summary>
        internal static bool StartScan(object callback, Action<BleLogger> report)
        {
            lock (scans)
            {
                if (!Enabled || scans.ContainsKey(callback))
                    return false;
                scans[callback] = report;
            }
            foreach (var l in Loggers)
                Report(callback, l);
            return true;
        }

        internal static void StopScan(object callback)
        {
            lock (scans) scans.Remove(callback);
        }

        static void Report(object callback, BleLogger logger) => Phone.Post(() =>
        {
            Action<BleLogger> report;
            lock (scans)
                if (!scans.TryGetValue(callback, out report))
                    return;
            report(logger);
        });

        internal static void Open(BluetoothGatt gatt)
        {
            lock (gatts)
                if (!gatts.Contains(gatt))
                    gatts.Add(gatt);
        }

        internal static void Closed(BluetoothGatt gatt)
        {
            lock (gatts) gatts.Remove(gatt);
        }

        /// <summary>Runs a GATT callback on the binder thread, in order, counted as phone work.</summary>
        internal static void Binder(Action callback)
        {
            lock (binder)
                if (binderThread == null)
                {
                    binderThread = new Thread(() =>
                    {
                        foreach (var work in binder.GetConsumingEnumerable())
                            Phone.Busy(() =>
                            {
                                try { work(); }
                                catch (Exception e) { Phone.Print("CRASH in a Bluetooth callback: " + e); }
                            });
                    }) { IsBackground = true, Name = "Binder:bluetooth" };
                    binderThread.Start();
                }
            binder.Add(callback);
            Phone.Touch();
        }
    }
}
