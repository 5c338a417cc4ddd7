/*
 * Holds GATT UUID constants for several device families, static slots for characteristics, and
 * helpers that classify and format UUIDs. Classification replaces the four characters at offset 4
 * of a UUID's text with "****" and compares the result with the Bluetooth SIG or TI template.
 * Names come from a static string map that only the instance members fill. A GattInfo must
 * therefore be constructed before uuidToName can find anything.
 */
using Android.App;
using Android.Bluetooth;
using Java.Util;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalrorex.BLE
{
    public class GattInfo
    {
        /// <summary>
        /// Standard Client Characteristic Configuration descriptor. The same value appears again as
        /// UUID_CHARACTERISTIC_UPDATE_NOTIFICATION_DESCRIPTOR, and UUID equality compares values,
        /// so either field works.
        /// </summary>
        public static readonly UUID CLIENT_CHARACTERISTIC_CONFIG = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// Template for 16-bit Bluetooth SIG UUIDs; the asterisks mark the characters that
        /// toShortUuidStr takes out. It is lower case because Java's UUID.toString emits lower
        /// case.
        /// </summary>
        private static readonly string uuidBtSigBase = "0000****-0000-1000-8000-00805f9b34fb";
        /// <summary>
        /// Template for TI-style UUIDs. OAD_SERVICE_UUID below becomes
        /// f000****-0451-4000-b000-000000000000 once ffc0 is replaced, so isTiUuid returns true for
        /// it.
        /// </summary>
        private static readonly string uuidTiBase = "f000****-0451-4000-b000-000000000000";
        public static readonly UUID OAD_SERVICE_UUID =
            UUID.FromString("f000ffc0-0451-4000-b000-000000000000");

        public static readonly UUID CC_SERVICE_UUID =
           UUID.FromString("f000ccc0-0451-4000-b000-000000000000");

        /// <summary>
        /// Shared characteristic slots, null until some code assigns them. Being static, there is
        /// one set per process, not one per connection.
        /// </summary>
        public static BluetoothGattCharacteristic characterReadData71;
        public static BluetoothGattCharacteristic characterWriteToRead72;
        public static BluetoothGattCharacteristic characterNotifi73;

        public static BluetoothGattCharacteristic characterRealtime21;
        public static BluetoothGattCharacteristic characterRealtime22;

        public static BluetoothGattCharacteristic characterReadThb01;
        public static BluetoothGattCharacteristic characterWriteThb01;
        /// <summary>
        /// Static, but filled by the instance constructor and by readUuidData. Dictionary.Add
        /// throws ArgumentException on a repeated key, so constructing a second GattInfo throws.
        /// </summary>
        private static Dictionary<string, string> gattAttributes = new Dictionary<string, string>();

        /// <summary>
        /// These strings are upper case; the constructor lower-cases them so they match the text
        /// UUID.toString produces.
        /// </summary>
        public static string LED_SERVICE = "F0001110-0451-4000-B000-000000000000";

        public static string BUTTON_SERVICE = "F0001120-0451-4000-B000-000000000000";
        public static string DATA_SERVICE = "F0001130-0451-4000-B000-000000000000";
        public static string LED0_STATE  = "F0001111-0451-4000-B000-000000000000";
        public static string LED1_STATE = "F0001112-0451-4000-B000-000000000000";
        public static string BUTTON0_STATE = "F0001121-0451-4000-B000-000000000000";
        public static string BUTTON1_STATE = "F0001122-0451-4000-B000-000000000000";
        public static string STRING_CHAR = "F0001131-0451-4000-B000-000000000000";
        public static string STREAM_CHAR = "F0001132-0451-4000-B000-000000000000";


        public static UUID UUID_CHARACTERISTIC_UPDATE_NOTIFICATION_DESCRIPTOR = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");


        /// <summary>
        /// Relies on BUTTON_SERVICE being set first. Static fields initialise in textual order, so
        /// moving this line above it would pass null to FromString.
        /// </summary>
        public static UUID UUID_BUTTON_SERVICE  = UUID.FromString(BUTTON_SERVICE);
        public static UUID UUID_DEVINFO_SERV    = UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");
        public static UUID UUID_DEVINFO_FWREV   = UUID.FromString("00002A26-0000-1000-8000-00805f9b34fb");
        public static UUID UUID_IRT_SERV        = UUID.FromString("f000aa00-0451-4000-b000-000000000000");
        public static UUID UUID_IRT_DATA        = UUID.FromString("f000aa01-0451-4000-b000-000000000000");
        public static UUID UUID_IRT_CONF        = UUID.FromString("f000aa02-0451-4000-b000-000000000000");
        public static UUID UUID_IRT_PERI        = UUID.FromString("f000aa03-0451-4000-b000-000000000000");
        public static UUID UUID_ACC_SERV        = UUID.FromString("f000aa10-0451-4000-b000-000000000000");
        public static UUID UUID_ACC_DATA        = UUID.FromString("f000aa11-0451-4000-b000-000000000000");
        public static UUID UUID_ACC_CONF        = UUID.FromString("f000aa12-0451-4000-b000-000000000000");
        public static UUID UUID_ACC_PERI        = UUID.FromString("f000aa13-0451-4000-b000-000000000000");
        public static UUID UUID_HUM_SERV        = UUID.FromString("f000aa20-0451-4000-b000-000000000000");
        public static UUID UUID_HUM_DATA        = UUID.FromString("f000aa21-0451-4000-b000-000000000000");
        public static UUID UUID_HUM_CONF        = UUID.FromString("f000aa22-0451-4000-b000-000000000000");
        public static UUID UUID_HUM_PERI        = UUID.FromString("f000aa23-0451-4000-b000-000000000000");
        public static UUID UUID_MAG_SERV        = UUID.FromString("f000aa30-0451-4000-b000-000000000000");
        public static UUID UUID_MAG_DATA        = UUID.FromString("f000aa31-0451-4000-b000-000000000000");
        public static UUID UUID_MAG_CONF        = UUID.FromString("f000aa32-0451-4000-b000-000000000000");
        public static UUID UUID_MAG_PERI        = UUID.FromString("f000aa33-0451-4000-b000-000000000000");
        public static UUID UUID_OPT_SERV        = UUID.FromString("f000aa70-0451-4000-b000-000000000000");
        public static UUID UUID_OPT_DATA        = UUID.FromString("f000aa71-0451-4000-b000-000000000000");
        public static UUID UUID_OPT_CONF        = UUID.FromString("f000aa72-0451-4000-b000-000000000000");
        public static UUID UUID_OPT_PERI        = UUID.FromString("f000aa73-0451-4000-b000-000000000000");
        public static UUID UUID_BAR_SERV        = UUID.FromString("f000aa40-0451-4000-b000-000000000000");
        public static UUID UUID_BAR_DATA        = UUID.FromString("f000aa41-0451-4000-b000-000000000000");
        public static UUID UUID_BAR_CONF        = UUID.FromString("f000aa42-0451-4000-b000-000000000000");
        public static UUID UUID_BAR_CALI        = UUID.FromString("f000aa43-0451-4000-b000-000000000000");
        public static UUID UUID_BAR_PERI        = UUID.FromString("f000aa44-0451-4000-b000-000000000000");
        public static UUID UUID_GYR_SERV        = UUID.FromString("f000aa50-0451-4000-b000-000000000000");
        public static UUID UUID_GYR_DATA        = UUID.FromString("f000aa51-0451-4000-b000-000000000000");
        public static UUID UUID_GYR_CONF        = UUID.FromString("f000aa52-0451-4000-b000-000000000000");
        public static UUID UUID_GYR_PERI        = UUID.FromString("f000aa53-0451-4000-b000-000000000000");
        public static UUID UUID_MOV_SERV        = UUID.FromString("f000aa80-0451-4000-b000-000000000000");
        public static UUID UUID_MOV_DATA        = UUID.FromString("f000aa81-0451-4000-b000-000000000000");
        public static UUID UUID_MOV_CONF        = UUID.FromString("f000aa82-0451-4000-b000-000000000000");
        public static UUID UUID_MOV_PERI        = UUID.FromString("f000aa83-0451-4000-b000-000000000000");
        public static UUID UUID_TST_SERV        = UUID.FromString("f000aa64-0451-4000-b000-000000000000");
        public static UUID UUID_TST_DATA        = UUID.FromString("f000aa65-0451-4000-b000-000000000000");
        public static UUID UUID_KEY_SERV        = UUID.FromString("0000ffe0-0000-1000-8000-00805f9b34fb");
        public static UUID UUID_KEY_DATA        = UUID.FromString("0000ffe1-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Aliases of earlier constants: uuidReadData equals DATA_SERVICE, uuidReadChar equals
        /// BUTTON_SERVICE, and uuidWrite equals LED_SERVICE. Comparisons through either name
        /// therefore match the same service.
        /// </summary>
        public static UUID uuidReadData         = UUID.FromString("f0001130-0451-4000-b000-000000000000");
        public static UUID uuidReadDt1          = UUID.FromString("f0001131-0451-4000-b000-000000000000");
        public static UUID uuidReadDt2          = UUID.FromString("f0001132-0451-4000-b000-000000000000");
        public static UUID uuidReadDt3          = UUID.FromString("f0001133-0451-4000-b000-000000000000");
        public static UUID uuidReadDt4          = UUID.FromString("f0001134-0451-4000-b000-000000000000");
        public static UUID uuidReadDt5          = UUID.FromString("f0001135-0451-4000-b000-000000000000");

        public static UUID uuidReadChar         = UUID.FromString("f0001120-0451-4000-b000-000000000000");
        public static UUID uuidReadChar1        = UUID.FromString("f0001121-0451-4000-b000-000000000000");
        public static UUID uuidReadChar2        = UUID.FromString("f0001122-0451-4000-b000-000000000000");

        public static UUID uuidWrite            = UUID.FromString("f0001110-0451-4000-b000-000000000000");
        public static UUID uuidWrite1           = UUID.FromString("f0001111-0451-4000-b000-000000000000");
        public static UUID uuidWrite2           = UUID.FromString("f0001112-0451-4000-b000-000000000000");

        /// <summary>
        /// uuidRealtime repeats UUID_HUM_SERV, and the 21/22 entries repeat UUID_HUM_DATA and
        /// UUID_HUM_CONF. Likewise, the 70–73 group below repeats the UUID_OPT_* values.
        /// </summary>
        public static UUID uuidRealtime         = UUID.FromString("f000aa20-0451-4000-b000-000000000000");
        public static UUID uuidNotifyRealtime21 = UUID.FromString("f000aa21-0451-4000-b000-000000000000");
        public static UUID uuidNotifyRealtime22 = UUID.FromString("f000aa22-0451-4000-b000-000000000000");

        public static UUID uuidReadEeprom       = UUID.FromString("f000aa70-0451-4000-b000-000000000000");
        public static UUID uuidEepromData71     = UUID.FromString("f000aa71-0451-4000-b000-000000000000");
        public static UUID uuidEepromMode72     = UUID.FromString("f000aa72-0451-4000-b000-000000000000");
        public static UUID uuidNotifyFromEeprom73 = UUID.FromString("f000aa73-0451-4000-b000-000000000000");

        /// <summary>
        /// Fits neither template, so uuidToString returns the full text upper-cased:
        /// 6E400001-B5A3-F393-E0A9-E50E24DCCA9E.
        /// </summary>
        public static UUID uuidNodicUartService = UUID.FromString("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        public static UUID uuidReadThb01        = UUID.FromString("6e400005-b5a3-f393-e0a9-e50e24dcca9e");
        public static UUID uuidWriteThb01       = UUID.FromString("6e400004-b5a3-f393-e0a9-e50e24dcca9e");

        public GattInfo()
        {
            gattAttributes.Add(LED_SERVICE.ToLower(), "Led Service");
            gattAttributes.Add(BUTTON_SERVICE.ToLower(), "Button Service");
            gattAttributes.Add(DATA_SERVICE.ToLower(), "Data Service");
            gattAttributes.Add(LED0_STATE.ToLower(), "Led0 State");
            gattAttributes.Add(LED1_STATE.ToLower(), "Led1 State");
            gattAttributes.Add(BUTTON0_STATE.ToLower(), "Button0 State");
            gattAttributes.Add(BUTTON1_STATE.ToLower(), "Button1 State");
            gattAttributes.Add(STRING_CHAR.ToLower(), "String char");
            gattAttributes.Add(STREAM_CHAR.ToLower(), "Stream char");
        }

        /// <summary>
        /// Looks up the full lower-case text, the form the constructor stores its keys in. A key
        /// absent from the map throws KeyNotFoundException.
        /// </summary>
        public static string uuidToName(UUID uuid)
        {
            // For example, the UUID parsed from DATA_SERVICE prints as
            // f0001130-0451-4000-b000-000000000000 and maps to "Data Service".
            return uuidToName(uuid.ToString());
        }

        public static bool isTiUuid(UUID u)
        {
            string uuidStr = u.ToString();
            string shortUuidStr = toShortUuidStr(u);
            // For example, f000aa01-0451-4000-b000-000000000000 gives the short part aa01 and
            // becomes exactly the template. Replace swaps every match, so a short part repeated
            // elsewhere alters extra spots. For 00000000-0000-1000-8000-00805f9b34fb, the short
            // part 0000 is replaced twice and the result is false.
            return uuidStr.Replace(shortUuidStr, "****").Equals(uuidTiBase);
        }

        public static bool isBtSigUuid(UUID u)
        {
            string uuidStr = u.ToString();
            string shortUuidStr = toShortUuidStr(u);
            // Same test against the SIG template: 0000180a-0000-1000-8000-00805f9b34fb yields 180a
            // and matches.
            return uuidStr.Replace(shortUuidStr, "****").Equals(uuidBtSigBase);
        }

        public static string uuidToString(UUID u)
        {
            string uuidStr;
            // SIG UUIDs shrink to their 16-bit part, so 00002a26-0000-1000-8000-00805f9b34fb
            // prints as 2A26. Every other UUID is the full text in upper case.
            if (isBtSigUuid(u))
                uuidStr = toShortUuidStr(u);
            else
                uuidStr = u.ToString();
            return uuidStr.ToUpper();
        }

        private static string toShortUuidStr(UUID u)
        {
            // Assumes the canonical 36-character form. Characters 4 through 7 are the varying
            // field in both templates, for example 2902 from 00002902-0000-1000-8000-00805f9b34fb.
            return u.ToString().Substring(4, 4);
        }

        private static string uuidToName(string uuidStr)
        {
            // Any lookup made before a GattInfo is constructed also throws, since the map starts
            // empty.
            return gattAttributes[uuidStr];
        }

        private void readUuidData(Stream inAddUri)
        {
            string sTitle = null;
            string sNote = "", sIcon;

            // read additional resources
            for (int i = 0; i < 5; i++)
            {
                sTitle = "Tag name: " + (i + 1);
                sNote = "Description" + (i + 2);
                sIcon = "Icon" + i;

                // Adds five entries keyed "Tag name0" to "Tag name4" with values "Tag name: 1" to
                // "Tag name: 5". These keys are not UUID text, so uuidToName cannot reach them
                // from a UUID. A second call throws on the repeated keys.
                gattAttributes.Add("Tag name" + i, sTitle);
            }
        }
    }
}
