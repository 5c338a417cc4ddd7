// Stand-in for Mono.Android's Android.Nfc and Android.Nfc.Tech: the phone's NFC radio, not Android.
// A tag comes from Android.StandIn.NfcField (the phone held to a logger file); what NfcA and
// MifareUltralight send goes to that logger (Android.StandIn.NfcLogger).
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.Nfc
{
    /// <summary>The phone's NFC adapter: present and enabled.</summary>
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        static readonly NfcAdapter adapter = new NfcAdapter();
        /// <summary>The activity that enabled foreground dispatch and has not disabled it.</summary>
        internal static Activity Dispatcher;

        NfcAdapter() { }
        public static NfcAdapter GetDefaultAdapter(Context context) => adapter;
        /// <summary>
        /// Always true in this stub, unlike Android, which reports whether the user has NFC
        /// switched on.
        /// </summary>
        public bool IsEnabled => true;
        /// <summary>
        /// The pending intent, filters and tech lists are ignored here, so any tag that is held
        /// goes to this activity, while Android dispatches only the tags those filters match.
        /// </summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists) => Dispatcher = activity;
        public void DisableForegroundDispatch(Activity activity)
        {
            if (Dispatcher == activity)
                Dispatcher = null;
        }
    }

    /// <summary>A tag in the field: one hold of the phone to a logger.</summary>
    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        internal readonly NfcLogger Logger;
        internal volatile bool Lost;
        readonly string[] techs;
        int exchanges;

        internal Tag(NfcLogger logger)
        {
            Logger = logger;
            techs = logger.Techs.Select(t => "android.nfc.tech." + t).ToArray();
        }

        public string[] GetTechList() => (string[])techs.Clone();

        internal byte[] Exchange(byte[] frame)
        {
            if (Logger.LoseAfter > 0 && Interlocked.Increment(ref exchanges) > Logger.LoseAfter)
                Lost = true;
            if (Lost)
                throw new TagLostException();
            return Logger.Transceive(frame);
        }

        public override string ToString() => "TAG: Tech [" + string.Join(", ", techs) + "]";
    }

    public class TagLostException : Java.IO.IOException
    {
        public TagLostException() : base("Tag was lost.") { }
    }

    public class FormatException : Java.Lang.Exception
    {
        public FormatException() { }
    }
}

namespace Android.Nfc.Tech
{
    /// <summary>What NfcA and MifareUltralight share (Android's package-private BasicTagTechnology).</summary>
    public abstract class BasicTagTechnology : Java.Lang.Object
    {
        private protected BasicTagTechnology(Tag tag) { Tag = tag; }
        public Tag Tag { get; }
        public bool IsConnected { get; private set; }
        public int Timeout { get; set; } = 618;
        /// <summary>
        /// A fixed 253 here, while on Android this limit depends on the device.
        /// </summary>
        public int MaxTransceiveLength => 253;

        public void Connect() => Phone.Busy(() =>
        {
            if (Tag.Lost)
                throw new TagLostException();
            IsConnected = true;
        });

        public void Close() => Phone.Busy(() => IsConnected = false);

        public byte[] Transceive(byte[] data)
        {
            if (!IsConnected)
                throw new InvalidOperationException("Call connect() first!");
            byte[] reply = null;
            Phone.Busy(() => reply = Tag.Exchange(data));
            return reply;
        }

        private protected static bool Has(Tag tag, string tech) => tag != null && tag.GetTechList().Contains("android.nfc.tech." + tech);
    }

    public sealed class NfcA : BasicTagTechnology
    {
        NfcA(Tag tag) : base(tag) { }
        public static NfcA Get(Tag tag) => Has(tag, "NfcA") ? new NfcA(tag) : null;
    }

    public sealed class MifareUltralight : BasicTagTechnology
    {
        MifareUltralight(Tag tag) : base(tag) { }
        public static MifareUltralight Get(Tag tag) => Has(tag, "MifareUltralight") ? new MifareUltralight(tag) : null;
        /// <summary>READ (30): 4 pages, 16 bytes.</summary>
        public byte[] ReadPages(int pageOffset) => Transceive(new byte[] { 0x30, (byte)pageOffset });
        /// <summary>WRITE (A2): one 4-byte page.</summary>
        public void WritePage(int pageOffset, byte[] data) => Transceive(new byte[] { 0xA2, (byte)pageOffset }.Concat(data.Take(4)).ToArray());
    }
}
