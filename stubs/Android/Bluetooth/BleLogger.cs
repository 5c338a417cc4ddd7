// Stand-in for a Bluetooth LE temperature logger (a device, not Android): a peripheral with the GAP
// and GATT services and a UART-style service 6e400001 whose characteristic 6e400004 takes a command
// frame and 6e400005 holds the reply to the last one, behind a 1-byte header (01). A text file:
//   # comment
//   name: PEXO-48 3CtempRH      the advertised name
//   mac: C4:4F:33:12:34:56      the address
//   rssi: -60                   the signal strength scans report
//   model: PEXO-48              the name command (01 02) answers the model name
//   status: pexo_run            the status command (01 A7) answers this word until a stop (01 A6)
//   stopped: pexostop           the status word after a stop (default pexostop)
//   single-use: yes             master reset answers "singlend" instead of "mresetok"
//   service: 180a               one more service (16-bit or full UUID), e.g. one the app refuses
//   reply 01 D0: <hex>          the reply to a frame starting with these bytes (the longest wins)
// A reply the file gives wins. Otherwise master reset (01 A0), settings writes (01 C8, 01 C9), end
// setting (01 FC) and stop (01 A6) answer the device's acknowledgement words ("mresetok",
// "write_ok", "endsetok", "stopgood"), and any other frame an empty reply. The frames of those
// commands are stored in Received and printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.Bluetooth;
using Java.Util;

namespace Android.StandIn
{
    public class BleLogger
    {
        public static readonly UUID UartService = UUID.FromString("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly UUID CommandCharacteristic = UUID.FromString("6e400004-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly UUID ReplyCharacteristic = UUID.FromString("6e400005-b5a3-f393-e0a9-e50e24dcca9e");
        const byte Header = 0x01;

        public string Name = "3CtempRH", Address = "C4:4F:33:00:00:01", Model, Status = "", Stopped = "pexostop";
        public int Rssi = -60;
        public bool SingleUse;
        public readonly List<UUID> Services = new List<UUID> { Short("1800"), Short("1801"), UartService };
        /// <summary>Replies (without the header) by frame prefix in hex ("0105000A").</summary>
        public readonly Dictionary<string, byte[]> Replies = new Dictionary<string, byte[]>();
        /// <summary>The frames of the commands that change the logger, as received.</summary>
        public readonly List<byte[]> Received = new List<byte[]>();

        byte[] reply = new byte[0];
        BluetoothDevice device;

        public BluetoothDevice Device => device ??= new BluetoothDevice(Address, Name, BluetoothDeviceType.Le);

        public static BleLogger Load(string file) => Parse(File.ReadAllLines(file));

        public static BleLogger Parse(IEnumerable<string> lines)
        {
            var l = new BleLogger();
            foreach (var (key, value, raw) in LoggerFile.Entries(lines))
            {
                if (key.StartsWith("reply "))
                    l.Replies[Convert.ToHexString(Bytes(key.Substring(6)))] = Bytes(value);
                else if (key == "name") l.Name = value;
                else if (key == "mac") l.Address = value.ToUpperInvariant();
                else if (key == "rssi") l.Rssi = int.Parse(value);
                else if (key == "model") l.Model = value;
                else if (key == "status") l.Status = value;
                else if (key == "stopped") l.Stopped = value;
                else if (key == "single-use") l.SingleUse = value == "yes" || value == "true";
                else if (key == "service") l.Services.Add(value.Length == 4 ? Short(value) : UUID.FromString(value));
                else throw new FormatException("logger file: unknown key in " + raw);
            }
            return l;
        }

        /// <summary>The GATT table a service discovery finds.</summary>
        internal IList<BluetoothGattService> GattServices() => Services.Select(uuid =>
        {
            var s = new BluetoothGattService(uuid, GattServiceType.Primary);
            if (uuid.Equals(UartService))
            {
                s.AddCharacteristic(new BluetoothGattCharacteristic(CommandCharacteristic, GattProperty.Write | GattProperty.WriteNoResponse, GattPermission.Write));
                s.AddCharacteristic(new BluetoothGattCharacteristic(ReplyCharacteristic, GattProperty.Read, GattPermission.Read));
            }
            return s;
        }).ToList();

        /// <summary>The advertising data: flags and the complete local name.</summary>
        internal byte[] Advertisement()
        {
            byte[] name = Encoding.ASCII.GetBytes(Name);
            return new byte[] { 2, 0x01, 0x06, (byte)(name.Length + 1), 0x09 }.Concat(name).ToArray();
        }

        /// <summary>A value the phone wrote to a characteristic.</summary>
        public void Write(UUID characteristic, byte[] frame)
        {
            if (!characteristic.Equals(CommandCharacteristic) || frame.Length < 2)
                return;
            lock (this)
            {
                byte command = frame[0] == 0x01 ? frame[1] : (byte)0;
                string word = command switch
                {
                    0x02 => Model,
                    0xA7 => Status,
                    0xA0 => SingleUse ? "singlend" : "mresetok",
                    0xC8 or 0xC9 => "write_ok",
                    0xFC => "endsetok",
                    0xA6 => "stopgood",
                    _ => null
                };
                if (command is 0xA0 or 0xC8 or 0xC9 or 0xFC or 0xA6)
                {
                    Received.Add(frame);
                    Phone.Print($"{Name} received {Hex(frame)} ({frame.Length} bytes)");
                }
                if (command == 0xA6)
                    Status = Stopped;
                string key = LoggerFile.Match(Replies.Keys, frame);
                reply = key != null ? Replies[key] : word != null ? Pad(Encoding.ASCII.GetBytes(word), 10) : new byte[0];
            }
        }

        /// <summary>A read of a characteristic: the reply to the last command, behind its header.</summary>
        public byte[] Read(UUID characteristic)
        {
            if (!characteristic.Equals(ReplyCharacteristic))
                return new byte[0];
            lock (this) return new[] { Header }.Concat(reply).ToArray();
        }

        static byte[] Pad(byte[] b, int length) => b.Concat(new byte[Math.Max(0, length - b.Length)]).ToArray();

        static UUID Short(string id) => UUID.FromString($"0000{id}-0000-1000-8000-00805f9b34fb");

        static byte[] Bytes(string hex) => LoggerFile.Bytes(hex);

        public static string Hex(IEnumerable<byte> bytes) => LoggerFile.Hex(bytes);
    }
}
