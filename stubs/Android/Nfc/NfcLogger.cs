// Stand-in for an NFC temperature logger (a device, not Android): an NTAG-style tag whose SRAM
// (pages F0-FF, 64 bytes) is a mailbox to the logger. `A6 F0 FF <data>` (FAST_WRITE) puts a command
// in SRAM; `3A F0 FF` (FAST_READ) reads the next 64-byte reply block. The logger is a text file:
//   # comment
//   model: PEXO-48              identify (01 02) answers the model name, then the status word
//   status: pexo_run            the status word until a stop command (01 A6, or 01 C9 with byte 0 = 01)
//   stopped: pexostop           the status word after a stop (default pexostop)
//   single-use: yes             master reset answers "singlend" instead of "mresetok"
//   tech: NfcA MifareUltralight the tag's technologies (the default)
//   lose-after: 40              the tag stops answering after that many exchanges of one hold
//   id: 04 5A 52 58 00 00 01    the tag's UID
//   reply 00 D0: <hex>          the reply to a command starting with these bytes; hex is zero-padded to
//                               whole 64-byte blocks, and several lines for one command are consecutive blocks
// A reply the file gives wins. Otherwise identify answers model + status; master reset, settings writes
// (01 C8, 00 C9: "write_ok"; 01 E7, 01 E8: "WriteOk") and end setting (00 FC: "endsetok") answer the
// device's acknowledgement words, and any other command 64 zero bytes. Stops, master resets, settings
// writes and end setting are stored in Received and printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.StandIn
{
    public class NfcLogger
    {
        public string Name = "logger", Model, Status = "", Stopped = "pexostop";
        public bool SingleUse;
        public string[] Techs = { "NfcA", "MifareUltralight" };
        public int LoseAfter;
        public byte[] Id = { 0x04, 0x5A, 0x52, 0x58, 0x00, 0x00, 0x01 };
        /// <summary>Reply blocks by command prefix in hex ("01AB05").</summary>
        public readonly Dictionary<string, List<byte[]>> Replies = new Dictionary<string, List<byte[]>>();
        /// <summary>The frames of the commands that change the logger, as received.</summary>
        public readonly List<byte[]> Received = new List<byte[]>();

        byte[] sram = new byte[64];
        readonly byte[] written = new byte[64];
        readonly Queue<byte[]> next = new Queue<byte[]>();

        public static NfcLogger Load(string file)
        {
            var logger = Parse(File.ReadAllLines(file));
            logger.Name = logger.Model + " logger " + Path.GetFileName(file);
            return logger;
        }

        public static NfcLogger Parse(IEnumerable<string> lines)
        {
            var l = new NfcLogger();
            foreach (var (key, value, raw) in LoggerFile.Entries(lines))
            {
                if (key.StartsWith("reply "))
                {
                    string command = Convert.ToHexString(Bytes(key.Substring(6)));
                    if (!l.Replies.TryGetValue(command, out var blocks))
                        l.Replies[command] = blocks = new List<byte[]>();
                    blocks.AddRange(Blocks(Bytes(value)));
                }
                else if (key == "model") l.Model = value;
                else if (key == "status") l.Status = value;
                else if (key == "stopped") l.Stopped = value;
                else if (key == "single-use") l.SingleUse = value == "yes" || value == "true";
                else if (key == "tech") l.Techs = value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                else if (key == "lose-after") l.LoseAfter = int.Parse(value);
                else if (key == "id") l.Id = Bytes(value);
                else throw new FormatException("logger file: unknown key in " + raw);
            }
            if (l.Model == null)
                throw new FormatException("logger file: no model");
            l.Name = l.Model + " logger";
            return l;
        }

        /// <summary>One raw frame from the phone (an NTAG command); returns the tag's answer.</summary>
        public byte[] Transceive(byte[] frame)
        {
            lock (this)
            {
                switch (frame[0])
                {
                    case 0xA6:  // FAST_WRITE F0-FF
                        Command(frame.Skip(3).ToArray());
                        return new byte[] { 0x0A };
                    case 0xA2:  // WRITE one page; the last SRAM page completes the command
                        if (frame[1] >= 0xF0)
                            Array.Copy(frame, 2, written, (frame[1] - 0xF0) * 4, 4);
                        if (frame[1] == 0xFF)
                            Command((byte[])written.Clone());
                        return new byte[] { 0x0A };
                    case 0x3A:  // FAST_READ
                        return Read(frame[1], frame[2]);
                    case 0x30:  // READ 4 pages
                        return Read(frame[1], frame[1] + 3);
                    default:
                        throw new Java.IO.IOException("Transceive failed");
                }
            }
        }

        byte[] Read(int first, int last)
        {
            var r = new byte[(last - first + 1) * 4];
            for (int p = Math.Max(first, 0xF0); p <= Math.Min(last, 0xFF); p++)
                Array.Copy(sram, (p - 0xF0) * 4, r, (p - first) * 4, 4);
            // Reading the last SRAM page hands the mailbox back: the logger puts its next block there.
            if (first <= 0xFF && last >= 0xFF && next.Count > 0)
                sram = next.Dequeue();
            return r;
        }

        void Command(byte[] c)
        {
            if (c.Length < 2)
                c = c.Concat(new byte[2]).ToArray();
            bool stop = c[0] == 0x01 && (c[1] == 0xA6 || c[1] == 0xC9);
            string ack = (c[0], c[1]) switch
            {
                (0x00, 0xA0) => SingleUse ? "singlend" : "mresetok",
                (0x01, 0xC8) or (0x00, 0xC9) => "write_ok",
                (0x01, 0xE7) or (0x01, 0xE8) => "WriteOk",
                (0x00, 0xFC) => "endsetok",
                _ => null
            };
            if (stop)
                Status = Stopped;
            if (stop || ack != null)
            {
                Received.Add(c);
                int end = Array.FindLastIndex(c, b => b != 0) + 1;
                Phone.Print($"{Name} received {Hex(c.Take(Math.Max(end, 2)))}{(end < c.Length ? " 00..." : "")} ({c.Length} bytes)");
            }
            string key = LoggerFile.Match(Replies.Keys, c);
            var blocks = key != null ? Replies[key]
                : Blocks(Encoding.ASCII.GetBytes(c[0] == 0x01 && c[1] == 0x02 ? Model + Status : ack ?? "")).ToList();
            next.Clear();
            sram = blocks[0];
            foreach (var b in blocks.Skip(1))
                next.Enqueue(b);
        }

        static byte[] Bytes(string hex) => LoggerFile.Bytes(hex);

        static IEnumerable<byte[]> Blocks(byte[] bytes)
        {
            for (int i = 0; i == 0 || i < bytes.Length; i += 64)
            {
                var b = new byte[64];
                Array.Copy(bytes, i, b, 0, Math.Min(64, bytes.Length - i));
                yield return b;
            }
        }

        public static string Hex(IEnumerable<byte> bytes) => LoggerFile.Hex(bytes);
    }
}
