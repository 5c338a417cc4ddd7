// Stand-in for the phone's NFC field (not Android): the phone's `nfc <logger file>` command holds
// the phone to a logger. Foreground dispatch then hands the tag to the activity that asked for it.
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Nfc;

namespace Android.StandIn
{
    public static class NfcField
    {
        /// <summary>Loggers by full path: a logger keeps its state (a stop) between holds.</summary>
        static readonly Dictionary<string, NfcLogger> loggers = new Dictionary<string, NfcLogger>();

        /// <summary>The tag in the field, or null.</summary>
        public static Tag Current { get; private set; }

        public static NfcLogger Hold(string loggerFile)
        {
            string path = Path.GetFullPath(loggerFile);
            NfcLogger logger;
            lock (loggers)
                if (!loggers.TryGetValue(path, out logger))
                    loggers[path] = logger = NfcLogger.Load(path);
            Hold(logger);
            return logger;
        }

        /// <summary>Holds the phone to the logger: a new tag, sent to the foreground activity if it enabled foreground dispatch.</summary>
        public static void Hold(NfcLogger logger)
        {
            Remove();
            var tag = Current = new Tag(logger);
            Activity target = null;
            Phone.Run(() => { if (NfcAdapter.Dispatcher != null && NfcAdapter.Dispatcher == Phone.Foreground) target = NfcAdapter.Dispatcher; });
            Phone.Print($"NFC: held to {logger.Name} ({tag})");
            if (target == null)
            {
                Phone.Print("NFC: no app listened for the tag");
                return;
            }
            var intent = new Intent(NfcAdapter.ActionTagDiscovered);
            intent.Extras[NfcAdapter.ExtraTag] = tag;
            ActivityManager.DeliverNewIntent(target, intent);
        }

        /// <summary>Takes the phone away: the tag's later exchanges throw TagLostException.</summary>
        public static void Remove()
        {
            if (Current == null)
                return;
            Current.Lost = true;
            Phone.Print("NFC: taken away from " + Current.Logger.Name);
            Current = null;
        }

        /// <summary>Removes the tag and forgets every logger's state (for tests).</summary>
        public static void Reset()
        {
            Remove();
            lock (loggers)
                loggers.Clear();
        }
    }
}
