// Shared by the two logger stand-ins (devices, not Android): the "key: value" lines of a logger
// file the user writes, and the hex of its replies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.StandIn
{
    public static class LoggerFile
    {
        /// <summary>Each line's key (lower case) and value; '#' starts a comment.</summary>
        public static IEnumerable<(string Key, string Value, string Raw)> Entries(IEnumerable<string> lines)
        {
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].Trim();
                if (line == "")
                    continue;
                int colon = line.IndexOf(':');
                if (colon < 0)
                    throw new FormatException("logger file: no ':' in " + raw);
                yield return (line.Substring(0, colon).Trim().ToLowerInvariant(), line.Substring(colon + 1).Trim(), raw);
            }
        }

        public static byte[] Bytes(string hex) => Convert.FromHexString(string.Concat(hex.Where(ch => !char.IsWhiteSpace(ch))));

        public static string Hex(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));

        /// <summary>The longest reply key that the frame starts with, or null.</summary>
        public static string Match(IEnumerable<string> keys, byte[] frame)
        {
            string hex = Convert.ToHexString(frame);
            return keys.Where(k => hex.StartsWith(k)).OrderByDescending(k => k.Length).FirstOrDefault();
        }
    }
}
