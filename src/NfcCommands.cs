/*
 * Drives a data logger over an Android NFC tag by using the tag's 64-byte SRAM window at pages
 * 0xF0 to 0xFF as a mailbox. A command is written as one block, the thread sleeps so the device
 * can answer, and the reply block is read back and decoded into the shared USBDevice. Two
 * transports exist: raw NfcA frames (Connect/Close) and MifareUltralight page operations
 * (ConnectMU/CloseMU), and each method works only on the handle that was connected. CheckDevice or
 * CheckDeviceA must run first, because they set the device type and build the channel list that
 * the settings readers index into. Some high-level calls open and close their own connection,
 * while the others expect the caller to have connected already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.Runtime;
using Android.Util;
using Android.App;
using Android.OS;
using Android.Preferences;

namespace Zalrorex
{
    /// <summary>
    /// Holds one tag, its two technology handles and shared scratch buffers. Calls must not
    /// overlap, because the methods overwrite the same command and answer fields.
    /// </summary>
    public class NfcCommands
    {
        /// <summary>
        /// Tag from the NFC dispatch. Both technology handles and the tech-list check are derived
        /// from it.
        /// </summary>
        Tag tag;
        /// <summary>
        /// Normal NfcA timeout in milliseconds. fast_write, fast_read and SectorSelect change the
        /// timeout for one exchange and then set it back to this value.
        /// </summary>
        readonly int timeout = 500;
        /// <summary>
        /// Sector last selected by SectorSelect. Close and CloseMU reset it to 0, so after a
        /// reconnect a select to any sector other than 0 is sent again.
        /// </summary>
        byte current_sec = 0;
        int sector_select_timout;
        /// <summary>
        /// Scratch buffers shared by the transceive helpers. Each call overwrites them, and some
        /// readers return answer directly, so a caller that keeps the array sees it replaced only
        /// when a later call assigns a new one.
        /// </summary>
        byte[] answer = null;
        byte[] command = null;
        /// <summary>
        /// Handles to the same tag. Connect fetches both but connects only nfca, and ConnectMU
        /// connects only mfu; Android allows one connected technology per tag at a time.
        /// </summary>
        NfcA nfca = null;
        MifareUltralight mfu = null;
        /// <summary>
        /// Device model that the parsing methods fill in. CheckDevice and CheckDeviceA create its
        /// channel list, which later readers index.
        /// </summary>
        USBDevice dev;


        /// <summary>
        /// Selects the pause between SRAM blocks in writeSRAM and readSRAM: Polling_Mode waits 100
        /// ms and any other value waits 6 ms.
        /// </summary>
        public enum R_W_Methods
        {
            Fast_Mode,
            Polling_Mode,
            Error
        }
        /// <summary>
        /// Page addresses on the tag. SRAM_Begin 0xF0 matches the literal start page used by the
        /// SRAM helpers.
        /// </summary>
        public enum Register : int
        {
            Session = 0xF8,
            Configuration = 0xE8,
            SRAM_Begin = 0xF0,
            User_memory_Begin = 0x04,
            UID = 0x00
        }
        public NfcCommands(Tag tag, USBDevice dev)
        {
            this.tag = tag;
            this.dev = dev;
        }
        /// <summary>
        /// Opens the MifareUltralight handle needed by read, getVersion, readEEPROM and the MU SRAM
        /// helpers. Returns false when the tag does not expose that technology.
        /// </summary>
        public bool ConnectMU()
        {
            mfu = MifareUltralight.Get(tag);
            if (mfu != null)
            {
                mfu.Connect();
                return mfu.IsConnected;
            }
            return false;
        }
        /// <summary>
        /// Opens the NfcA handle used by fast_write, fast_read, write and SectorSelect. mfu is also
        /// fetched but not connected here.
        /// </summary>
        public bool Connect()
        {
            nfca = NfcA.Get(tag);
            mfu = MifareUltralight.Get(tag);
            if (nfca != null)
            {
                nfca.Connect();
                return nfca.IsConnected;
            }
            return false;
        }
        /// <summary>
        /// Closes NfcA and resets the tracked sector. An IOException during close is ignored, so
        /// the caller can always call Close in a finally block.
        /// </summary>
        public void Close()
        {
            try
            {
                if (nfca != null)
                {
                    nfca.Close();
                    current_sec = 0;
                }
            }
            catch (Java.IO.IOException) { }
        }
        public void CloseMU()
        {
            try
            {
                if (mfu != null)
                {
                    mfu.Close();
                    current_sec = 0;
                }
            }
            catch (Java.IO.IOException) { }
        }
        /// <summary>
        /// Reports the state of mfu only, even after Connect. It throws if neither Connect nor
        /// ConnectMU has assigned mfu.
        /// </summary>
        public bool Isconnected()
        {
            return mfu.IsConnected;
        }

        /// <summary>
        /// Sends one frame made of a three-byte header followed by the whole payload, so a 64-byte
        /// block becomes a 67-byte frame. Nothing is returned; IOException propagates and
        /// FormatException is ignored.
        /// </summary>
        public void fast_write(byte[] data)
        {
            try
            {
                answer = new byte[0];
                command = new byte[3 + data.Length];
                // Fixed header bytes placed before the payload. The payload starts at index 3.
                command[0] = 0xa6;
                command[1] = 0xf0;
                command[2] = 0xff;
                Array.Copy(data, 0, command, 3, data.Length);

                // The long frame gets a 5000 ms timeout, and the 500 ms default is restored after
                // a successful transceive.
                nfca.Timeout = 5000;
                nfca.Transceive(command);
                nfca.Timeout = timeout;
            }
            catch (Java.IO.IOException)
            {
                throw;
            }
            catch (Android.Nfc.FormatException) { }
        }
        /// <summary>
        /// Builds a six-byte frame: opcode, page number and the first four bytes of data. Extra
        /// bytes are ignored, and fewer than four bytes throws IndexOutOfRangeException before
        /// anything is sent.
        /// </summary>
        public void write(byte[] data, byte blockNr)
        {
            try
            {
                answer = new byte[0];
                command = new byte[6];
                command[0] = 0xa2;
                command[1] = blockNr;
                command[2] = data[0];
                command[3] = data[1];
                command[4] = data[2];
                command[5] = data[3];
                nfca.Transceive(command);
            }
            catch (Java.IO.IOException ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
            catch (Android.Nfc.FormatException ex1)
            {
                Console.WriteLine(ex1.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads the inclusive page range startAddr to endAddr through NfcA; for example, 0xF0 to
        /// 0xFF is 16 pages, or 64 bytes. If a FormatException is ignored, the method returns
        /// whatever answer already held.
        /// </summary>
        public byte[] fast_read(byte startAddr, byte endAddr)
        {
            try
            {
                command = new byte[3];
                command[0] = 0x3A;          // FAST_READ
                command[1] = startAddr;
                command[2] = endAddr;
                nfca.Timeout = 5000;
                answer = nfca.Transceive(command);
                nfca.Timeout = timeout;
            }
            catch (Java.IO.IOException ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
            catch (Android.Nfc.FormatException) { }
            return answer;
        }

        /// <summary>
        /// Reads through mfu, so ConnectMU must have been called. The reply is stored in the shared
        /// answer field and returned.
        /// </summary>
        public byte[] read(byte blockNr)
        {
            try
            {
                command = new byte[2];
                command[0] = 0x30;
                command[1] = blockNr;
                answer = mfu.Transceive(command);
            }
            catch (Java.IO.IOException)
            {
                throw;
            }
            catch (Android.Nfc.FormatException) { }
            return answer;
        }
        /// <summary>
        /// Sends a one-byte command over mfu and returns the raw reply unchanged. Only IOException
        /// is caught, and it is rethrown.
        /// </summary>
        public byte[] getVersion()
        {
            try
            {
                command = new byte[1];
                command[0] = 0x60;
                answer = mfu.Transceive(command);
            }
            catch (Java.IO.IOException)
            {
                throw;
            }
            return answer;
        }
        public int getMaxTransceiveLength()
        {
            return mfu.MaxTransceiveLength;
        }
        /// <summary>
        /// Same plain sleep as waitforI2Cread. Both exist only to give the device time between
        /// mailbox steps, and an interrupt is printed rather than rethrown.
        /// </summary>
        public void waitforI2Cwrite(int timeoutMS)
        {
            //Add waiting time, I2C EEPROM and write cycle space
            try
            {
                Java.Lang.Thread.Sleep(timeoutMS);
            }
            catch (Java.Lang.InterruptedException e)
            {
                e.PrintStackTrace();
            }
        }

        public void waitforI2Cread(int timeoutMS)
        {
            //Add waiting time, I2C EEPROM and write cycle space
            try
            {
                Java.Lang.Thread.Sleep(timeoutMS);
            }
            catch (Java.Lang.InterruptedException e)
            {
                e.PrintStackTrace();
            }
        }

        /// <summary>
        /// Reads the inclusive page range absStart to absEnd and returns 4 bytes per page. It
        /// connects mfu itself and always closes it in the finally block.
        /// </summary>
        public byte[] readEEPROM(int absStart, int absEnd)
        {
            ConnectMU();
            var eeprom = new byte[0];
            var tmp = new byte[0];
            // Both bounds are clamped to page 0xFF, so a larger request ends at the last page.
            if (absStart > 0xFF)
                absStart = 0xFF;
            if (absEnd > 0xFF)
                absEnd = 0xFF;
            int ptr;
            try
            {
                // Each ReadPages call returns 16 bytes (four pages), and the loop continues while
                // four whole pages still fit before absEnd.
                for (ptr = absStart; ptr <= (absEnd - 3); ptr += 4)
                {
                    tmp = mfu.ReadPages(ptr);
                    eeprom = concat(eeprom, tmp);
                }
                // Handles a leftover of one to three pages by rereading the last four pages ending
                // at absEnd and keeping only the new ones. Example: pages 0 to 10 leave the loop
                // at ptr 8, so the method reads pages 7 to 10, skips (8-7)*4 = 4 bytes and appends
                // 12, for a total of 44 bytes.
                if (ptr <= absEnd)
                {
                    tmp = mfu.ReadPages(absEnd - 3);
                    byte[] tail = new byte[16 - ((ptr - (absEnd - 3)) * 4)];
                    Array.Copy(tmp, (ptr - (absEnd - 3)) * 4, tail, 0, 16 - ((ptr - (absEnd - 3)) * 4));
                    eeprom = concat(eeprom, tail);
                }
            }
            finally
            {
                CloseMU();
            }
            return eeprom;
        }
        /// <summary>
        /// Splits data into 64-byte packets, sends each one with fast_write and pauses between
        /// packets according to method.
        /// </summary>
        public void writeSRAM(byte[] data, NfcCommands.R_W_Methods method)
        {
            // The packet count is the length divided by 64, rounded up. For example, 130 bytes
            // gives 3 packets of 64, 64 and 2 bytes; each pass takes the first 64 remaining bytes
            // and drops them only while more than 64 remain.
            int totalPackets = (int)Math.Ceiling((double)(data.Length) / 64);
            for (int i = 0; i < totalPackets; i++)
            {
                writeSRAMBlock(data.Take(64).ToArray());
                // Polling mode waits 100 ms after each packet; the other modes wait 6 ms.
                if (method == R_W_Methods.Polling_Mode)
                    waitforI2Cread(100);
                else
                {
                    try
                    {
                        Java.Lang.Thread.Sleep(6);
                    }
                    catch (Java.Lang.Exception e)
                    {
                        e.PrintStackTrace();
                    }
                }
                if (data.Length > 64)
                    data = data.Skip(64).ToArray();
            }
        }
        /// <summary>
        /// Wraps fast_write and ignores both IOException and FormatException. A failed send
        /// therefore goes unnoticed, and the caller only sees a stale or failed read afterwards.
        /// </summary>
        public void writeSRAMBlock(byte[] data)
        {
            try
            {
                fast_write(data);
            }
            catch (Java.IO.IOException) { }
            catch (Android.Nfc.FormatException) { }
        }

        /// <summary>
        /// Writes the SRAM window through mfu in 16 single-page writes starting at 0xF0, so 64
        /// bytes are always written whatever the length of data.
        /// </summary>
        public void writeSRAMBlockMU(byte[] data)
        {
            try
            {
                byte[] dataSent = new byte[4];
                int offset = 0;
                for (int i = 0; i < 16; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        // Bytes past the end of data are padded with zeros. A 4-byte command is
                        // sent as its four bytes followed by 60 zeros.
                        if (offset < data.Length)
                            dataSent[j] = data[offset++];
                        else
                            dataSent[j] = 0;
                    }
                    mfu.WritePage(0xF0 + i, dataSent);
                }
            }
            catch (Java.IO.IOException) { }
            catch (Android.Nfc.FormatException) { }
        }
        /// <summary>
        /// Reads the SRAM window through mfu. The offsets 0, 4, 8 and 12 give four 16-byte reads,
        /// 64 bytes in all, which are joined with concat.
        /// </summary>
        public byte[] readSRAMBlockMU()
        {
            answer = new byte[0];
            for (int offset = 0; offset < 15; offset += 4)
                answer = concat(answer, mfu.ReadPages(0xF0 + offset));
            return answer;
        }
        /// <summary>
        /// Reads the whole SRAM window, pages 0xF0 to 0xFF, in one NfcA exchange.
        /// </summary>
        public byte[] readSRAMBlock()
        {
            answer = new byte[0];
            answer = fast_read(0xF0, 0xFF);
            return answer;
        }
        /// <summary>
        /// Reads blocks SRAM windows one after another, waiting before each read according to
        /// method, and returns them joined in order.
        /// </summary>
        public byte[] readSRAM(int blocks, R_W_Methods method)
        {
            var totalBuf = new byte[0];
            for (int i = 0; i < blocks; i++)
            {
                if (method == R_W_Methods.Polling_Mode)
                    waitforI2Cwrite(100);
                else
                {
                    try
                    {
                        Java.Lang.Thread.Sleep(6);
                    }
                    catch (Java.Lang.Exception e)
                    {
                        e.PrintStackTrace();
                    }
                }
                byte[] block = readSRAMBlock();
                totalBuf = concat(totalBuf, block);
            }
            answer = totalBuf;
            return totalBuf;
        }
        /// <summary>
        /// Identifies the device over the MifareUltralight path, so ConnectMU must be called first.
        /// It writes a two-byte command padded to a full window, waits, and decodes the reply into
        /// dev. It returns false only when the 7-byte type field is empty.
        /// </summary>
        public bool CheckDeviceA()
        {
            byte[] respond = new byte[4];
            respond[0] = 0x01;
            respond[1] = 0x02;
            Java.Lang.Thread.Sleep(200);
            writeSRAMBlockMU(respond);
            Java.Lang.Thread.Sleep(200);
            respond = readSRAMBlockMU();
            Java.Lang.Thread.Sleep(50);
            //Check device type:
            dev.deviceType = Encoding.ASCII.GetString(respond, 0, 7);

            // An all-zero reply decodes to a string of NUL characters, which trims to empty, and
            // is treated as "no device".
            if (dev.deviceType.Trim('\0') == "")
                return false;
            // The four listed type strings get 7833 as maxDataDevice; every other type gets 7788.
            if (dev.deviceType == "27LN2RF" || dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K" || dev.deviceType == "27LN28K")
                dev.maxDataDevice = 7833;
            else
                dev.maxDataDevice = 7788;

            // interMax is 31536000 divided by maxDataDevice, rounded up. With 7788 the quotient is
            // 4049 with remainder 2388, so interMax is 4050; with 7833 it is 4026 with remainder
            // 342, so 4027.
            if (31536000 % dev.maxDataDevice == 0)
                dev.interMax = 31536000 / dev.maxDataDevice;
            else
                dev.interMax = 31536000 / dev.maxDataDevice + 1;

            // The type field has a variable width. For one 7-character prefix the field is 9 bytes
            // with the state string after it. If those 9 bytes read as the longer variant, the
            // type is cut to 8 characters and the state is reread from offset 8.
            if (dev.deviceType == "PEXO-53")
            {
                dev.deviceType = Encoding.ASCII.GetString(respond, 0, 9);
                dev.deviceStt = mFunction.ArrayToStr(ref respond, 9, 8);
                if (dev.deviceType == "PEXO-53Ap")
                {
                    dev.deviceType = dev.deviceType.Remove(8);
                    dev.deviceStt = mFunction.ArrayToStr(ref respond, 8, 8);
                }
            }
            else if (dev.deviceType == "PEXO-55" || dev.deviceType == "PEXO-41" || dev.deviceType == "PEXO65L" || dev.deviceType == "PEXO-65")
            {
                // The four types listed above take an 8-byte type field with the state string at
                // offset 8. Every other type keeps 7 bytes, and its state string starts at offset
                // 7.
                dev.deviceType = Encoding.ASCII.GetString(respond, 0, 8).Trim();
                dev.deviceStt = mFunction.ArrayToStr(ref respond, 8, 8);
            }
            else dev.deviceStt = mFunction.ArrayToStr(ref respond, 7, 8);

            // The logger name is derived from the final type string, so it must run after all the
            // trimming above.
            dev.loggerName = mFunction.CheckLoggerName(dev.deviceType);

            // Rebuilds the channel list from scratch. Channel 0 always exists, with unit code 0xAC
            // (the code that ReadSettingPx55 maps to Celsius) and sensor 1.
            dev.myChannelInfo = new List<channelInfo>();
            dev.myChannelInfo.Add(new channelInfo());
            dev.myChannelInfo[0].channelData = new List<double>();
            dev.myChannelInfo[0].tempUnit = 0xAC;
            dev.myChannelInfo[0].Sensor = 1;

            // Types that CheckTwoChannel accepts get a second channel. ReadSettingPexo27 and the
            // 65LN branch of ReadSettingPx55 index this second channel.
            if (CheckTwoChannel(dev.deviceType) == true)
            {
                channelInfo secondChannel = new channelInfo();
                secondChannel.tempUnit = 0xAC;
                secondChannel.Sensor = 1;

                // For these two types the second channel is a humidity sensor: unit code 0, sensor
                // 2, and a unit label of %RH.
                if (dev.deviceType == "PEXO48RHBLE" || dev.deviceType == "PEXO20NEW")
                {
                    secondChannel.tempUnit = 0;
                    secondChannel.Sensor = 2;
                    secondChannel.channelUnit = "%RH";
                }
                secondChannel.channelData = new List<double>();
                dev.myChannelInfo.Add(secondChannel);
            }
            // dev.version is set to 3 on every successful identification.
            dev.version = 3;
            return true;
        }
        /// <summary>
        /// Performs the same identification and decoding as CheckDeviceA, but over NfcA (Connect
        /// must be called first), sending a full 64-byte block by fast_write and reading it back
        /// with fast_read.
        /// </summary>
        public bool CheckDevice()
        {
            byte[] respond = new byte[64];
            respond[0] = 0x01;
            respond[1] = 0x02;
            Java.Lang.Thread.Sleep(200);
            // The 200 ms before and the 100 ms after the write give the device time to place its
            // reply in SRAM before it is read.
            writeSRAMBlock(respond);
            Java.Lang.Thread.Sleep(100);
            respond = readSRAMBlock();
            Java.Lang.Thread.Sleep(50);
            //Check device type:
            dev.deviceType = Encoding.ASCII.GetString(respond, 0, 7);

            if (dev.deviceType.Trim('\0') == "")
                return false;
            if (dev.deviceType == "27LN2RF" || dev.deviceType == "27RTDRF" || dev.deviceType == "27RTD8K" || dev.deviceType == "27LN28K")
                dev.maxDataDevice = 7833;
            else
                dev.maxDataDevice = 7788;

            if (31536000 % dev.maxDataDevice == 0)
                dev.interMax = 31536000 / dev.maxDataDevice;
            else
                dev.interMax = 31536000 / dev.maxDataDevice + 1;

            if (dev.deviceType == "PEXO-53")
            {
                dev.deviceType = Encoding.ASCII.GetString(respond, 0, 9);
                dev.deviceStt = mFunction.ArrayToStr(ref respond, 9, 8);
                if (dev.deviceType == "PEXO-53Ap")
                {
                    dev.deviceType = dev.deviceType.Remove(8);
                    dev.deviceStt = mFunction.ArrayToStr(ref respond, 8, 8);
                }
            }
            else if (dev.deviceType == "PEXO-55" || dev.deviceType == "PEXO-41" || dev.deviceType == "PEXO65L" || dev.deviceType == "PEXO-65")
            {
                dev.deviceType = Encoding.ASCII.GetString(respond, 0, 8).Trim();
                dev.deviceStt = mFunction.ArrayToStr(ref respond, 8, 8);
            }
            else dev.deviceStt = mFunction.ArrayToStr(ref respond, 7, 8);

            dev.loggerName = mFunction.CheckLoggerName(dev.deviceType);

            dev.myChannelInfo = new List<channelInfo>();
            dev.myChannelInfo.Add(new channelInfo());
            dev.myChannelInfo[0].channelData = new List<double>();
            dev.myChannelInfo[0].tempUnit = 0xAC;
            dev.myChannelInfo[0].Sensor = 1;

            if (CheckTwoChannel(dev.deviceType) == true)
            {
                channelInfo secondChannel = new channelInfo();
                secondChannel.tempUnit = 0xAC;
                secondChannel.Sensor = 1;

                if (dev.deviceType == "PEXO48RHBLE" || dev.deviceType == "PEXO20NEW")
                {
                    secondChannel.tempUnit = 0;
                    secondChannel.Sensor = 2;
                    secondChannel.channelUnit = "%RH";
                }
                secondChannel.channelData = new List<double>();
                dev.myChannelInfo.Add(secondChannel);
            }
            dev.version = 3;
            return true;
        }
        /// <summary>
        /// Matches substrings, so any type containing one of these digit pairs anywhere counts as
        /// two-channel; for example, a type ending in "-48" matches and one ending in "-55" does
        /// not. The 65LN type is the only exact match.
        /// </summary>
        public bool CheckTwoChannel(string deviceType)
        {
            if (deviceType.Contains("20") || deviceType.Contains("48") || deviceType.Contains("59") || deviceType.Contains("27") ||
                deviceType.Contains("47") || deviceType.Contains("63") || deviceType == "PEXO65LN")
                return true;
            return false;
        }
        /// <summary>
        /// Connects over NfcA, sends the command block, waits 500 ms and reports success only when
        /// reply bytes 1 and 2 are 0x4F 0x4B (ASCII 'O', 'K'). Any exception returns false, and the
        /// connection is always closed.
        /// </summary>
        public bool removeSetting()
        {
            if (Connect())
            {
                try
                {
                    byte[] respond = new byte[64];
                    respond[0] = 0x01;
                    respond[1] = 0x08;
                    writeSRAMBlock(respond);
                    Java.Lang.Thread.Sleep(500);
                    respond = readSRAMBlock();
                    // Byte 0 of the reply is not checked.
                    if (respond[1] == 0x4F && respond[2] == 0x4B)
                        return true;
                    else return false;
                }
                catch
                {
                    return false;
                }
                finally { Close(); }
            }
            else return false;
        }
        /// <summary>
        /// Connects, requests the state string, stores the first 8 reply bytes in dev.deviceStt and
        /// returns them. It returns null if connecting fails or anything throws, and it closes the
        /// connection in every case.
        /// </summary>
        public string checkStt()
        {
            if (Connect())
            {
                try
                {
                    byte[] respond = new byte[64];
                    respond[0] = 0x01;
                    respond[1] = 0xa7;
                    writeSRAMBlock(respond);

                    Java.Lang.Thread.Sleep(150);//150

                    respond = readSRAMBlock();
                    dev.deviceStt = mFunction.ArrayToStr(ref respond, 0, 8);
                    return dev.deviceStt;
                }
                catch
                {
                    return null;
                }
                finally { Close(); }
            }
            else return null;
        }
        /// <summary>
        /// Expects an open NfcA connection. It asks for the firmware version and sets
        /// dev.versionHasAutoStart from per-type minimums on reply bytes 0 and 1. Any exception, or
        /// a type not listed, clears the flag and returns false.
        /// </summary>
        public bool CheckNewVersion(string deviceType)
        {
            try
            {
                byte[] respond = new byte[64];
                respond[0] = 0x01;
                respond[1] = 0x44;
                Java.Lang.Thread.Sleep(100);
                writeSRAMBlock(respond);
                Java.Lang.Thread.Sleep(100);
                respond = readSRAMBlock();
                // Each byte is compared separately against its threshold. For the first type a
                // reply of 1,5 passes and 1,4 fails.
                if (deviceType == "PX48RTD")
                {
                    if (respond[0] >= 1 && respond[1] >= 5)
                    {
                        dev.versionHasAutoStart = true;
                        return true;
                    }
                }
                else if (deviceType == "PEXO-48")
                {
                    if (respond[0] >= 1 && respond[1] >= 4)
                    {
                        dev.versionHasAutoStart = true;
                        return true;
                    }
                }
                else if (deviceType == "PEXO-47")
                {
                    // A byte is never negative, so for this type and the next two only reply byte
                    // 0 being at least 1 decides the result.
                    if (respond[0] >= 1 && respond[1] >= 0)
                    {
                        dev.versionHasAutoStart = true;
                        return true;
                    }
                }
                else if (deviceType == "PEXO-45")
                {
                    if (respond[0] >= 1 && respond[1] >= 0)
                    {
                        dev.versionHasAutoStart = true;
                        return true;
                    }
                }
                else if (deviceType == "PEXO-53A")
                {
                    if (respond[0] >= 1 && respond[1] >= 0)
                    {
                        dev.versionHasAutoStart = true;
                        return true;
                    }
                }
                // Types not listed, and listed types below their threshold, fall through to here.
                dev.versionHasAutoStart = false;
                return false;
            }
            catch
            {
                dev.versionHasAutoStart = false;
                return false;
            }
        }
        /// <summary>
        /// Opens its own NfcA connection, sends a block whose byte 0 is left at zero, and returns
        /// the first 8 reply bytes as a string. It returns null when connecting fails or anything
        /// throws, and Close runs in every case.
        /// </summary>
        public string masterReset()
        {
            byte[] respond = new byte[64];
            respond[1] = 0xa0;
            string answer = null;
            try
            {
                if (!Connect()) return answer;
                writeSRAMBlock(respond);

                Java.Lang.Thread.Sleep(100);

                respond = readSRAMBlock();
                answer = mFunction.ArrayToStr(ref respond, 0, 8);
                return answer;
            }
            catch (Exception)
            {
                return answer;
            }
            finally
            {
                Close();
            }
        }
        /// <summary>
        /// Follows the same pattern as masterReset with a different command byte and a shorter 50
        /// ms wait.
        /// </summary>
        public string endSetting()
        {
            byte[] respond = new byte[64];
            respond[1] = 0xfc;
            string answer = null;
            try
            {
                if (!Connect()) return answer;
                writeSRAMBlock(respond);

                Java.Lang.Thread.Sleep(50);

                respond = readSRAMBlock();
                answer = mFunction.ArrayToStr(ref respond, 0, 8);
                return answer;
            }
            catch (Exception)
            {
                return answer;
            }
            finally
            {
                Close();
            }
        }
        /// <summary>
        /// Expects an open NfcA connection. It sends the command, waits 500 ms and reads the reply,
        /// which is then discarded, so the read only clears the mailbox.
        /// </summary>
        public void StopLogging()
        {
            byte[] respond = new byte[64];
            respond[0] = 0x01;
            respond[1] = 0xa6;
            writeSRAMBlock(respond);
            Java.Lang.Thread.Sleep(500);
            respond = readSRAMBlock();
        }
        /// <summary>
        /// Same sequence as StopLogging with a different command byte.
        /// </summary>
        public void StopLogger27()
        {
            byte[] respond = new byte[64];
            respond[0] = 0x01;
            respond[1] = 0xc9;
            writeSRAMBlock(respond);
            Java.Lang.Thread.Sleep(500);
            respond = readSRAMBlock();
        }
        /// <summary>
        /// Opens its own connection, requests the serial and decodes 6 reply bytes. One reserved
        /// literal reply and every failure return null, and the connection is closed in every case.
        /// </summary>
        public string ReadSerialNum()
        {
            string KeySerial = null;
            byte[] respond = new byte[64];
            respond[0] = 0x01;
            respond[1] = 0xf1;
            try
            {
                if (!Connect()) return null;
                Java.Lang.Thread.Sleep(2);
                writeSRAMBlock(respond);

                Java.Lang.Thread.Sleep(150);
                respond = readSRAMBlock();
                KeySerial = mFunction.ArrayToStr(ref respond, 0, 6);
                // This exact literal is treated as "no serial available" rather than returned.
                if (KeySerial == "pexobu")
                    return null;
                else
                    return KeySerial;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                Close();
            }
        }


        /// <summary>
        /// Expects an open connection. It reads one settings block and hands it to the parser only
        /// if the reply is longer than 48 bytes; a shorter reply leaves dev unchanged.
        /// </summary>
        public void ReadSetting2()
        {
            byte[] respond = new byte[64];
            respond[1] = 0xd1;
            writeSRAMBlock(respond);

            Java.Lang.Thread.Sleep(150);//150

            respond = readSRAMBlock();
            //Write to setting properties of USBDevice class
            if (respond.Length > 48)
                mFunction.GetSetting2(respond, dev);
        }
        /// <summary>
        /// Same pattern as ReadSetting2, but with command 0xd0 and a minimum reply length of 60
        /// bytes.
        /// </summary>
        public void ReadSetting1()
        {
            byte[] respond = new byte[64];
            respond[1] = 0xd0;
            writeSRAMBlock(respond);

            Java.Lang.Thread.Sleep(150);//150

            respond = readSRAMBlock();
            //Write to setting properties of USBDevice class
            if (respond.Length > 59)
                mFunction.GetSetting1(respond, dev);
        }
        /// <summary>
        /// Same pattern, but with command 0xd2 and a minimum reply length of 46 bytes.
        /// </summary>
        public void ReadSetting3()
        {
            byte[] respond = new byte[64];
            respond[1] = 0xd2;
            writeSRAMBlock(respond);

            Java.Lang.Thread.Sleep(150);//150

            respond = readSRAMBlock();
            //Write to setting properties of USBDevice class
            if (respond.Length > 45)
                mFunction.GetSetting3(respond, dev);
        }

        /// <summary>
        /// Expects an open NfcA connection and a channel list already built by CheckDevice. It
        /// requests a 128-byte settings record that arrives as two SRAM windows, then decodes
        /// flags, BCD fields, packed spans and the serial into dev.
        /// </summary>
        public void ReadSettingPx55()
        {
            byte[] respond = new byte[64];
            byte[] respond128 = new byte[128];

            respond[1] = 0xAB;
            respond[2] = 0x02;
            writeSRAMBlock(respond);


            Java.Lang.Thread.Sleep(100);

            // The two reads fill bytes 0 to 63 and 64 to 127 of respond128, in that order, with
            // 100 ms between them. All later offsets refer to the combined buffer.
            respond = readSRAMBlock();
            respond.CopyTo(respond128, 0);

            Java.Lang.Thread.Sleep(100);
            respond = readSRAMBlock();
            respond.CopyTo(respond128, 64);

            // Two marker byte pairs select the usage mode; any other pair means multiple use.
            if (respond128[0] == 0x11 && respond128[1] == 0x11)
            {
                dev.UsageMode = "Single use";
            }
            else if (respond128[0] == 0x10 && respond128[1] == 0x10)
            {
                dev.UsageMode = "The End";
            }
            else
            {
                dev.UsageMode = "Multiple use";
            }
            //Unit Temp
            if (respond128[2] == 0xAC)
            {
                // The 0xAC/0xAF unit codes set both the channel label and dev.unit. Any other code
                // sets only the label, to "none", and leaves dev.unit as it was.
                dev.myChannelInfo[0].channelUnit = "Celsius";
                dev.unit = "C";
            }
            else if (respond128[2] == 0xAF)
            {
                dev.myChannelInfo[0].channelUnit = "Fahrenheit";
                dev.unit = "F";
            }
            else dev.myChannelInfo[0].channelUnit = "none";

            //STOP KEY
            if (respond128[3] == 0x01)
                dev.stopKey = "No";
            else
                dev.stopKey = "Yes";

            // Alarm limits are built from byte pairs passed high byte first to getDatapx55 and
            // divided by 10. Just above, byte 3 equal to 0x01 means no stop key; any other value
            // means yes.
            dev.myChannelInfo[0].channelHA = mFunction.getDatapx55(respond128[5], respond128[4]) / 10d;
            dev.myChannelInfo[0].channelLA = mFunction.getDatapx55(respond128[7], respond128[6]) / 10d;
            // A high limit of exactly 150.0 is read as "alarm off" for this channel.
            if (dev.myChannelInfo[0].channelHA == 150.0)
            {
                dev.myChannelInfo[0].hasAlarm = false;
            }
            else
            {
                dev.myChannelInfo[0].hasAlarm = true;
            }
            // Codes 0 to 3 map to delays of 5, 15, 30 and 60; code 4 and any unknown code mean no
            // delay.
            switch (respond128[8])
            {
                case 0:
                    dev.startDelay = 5; break;
                case 1:
                    dev.startDelay = 15; break;
                case 2:
                    dev.startDelay = 30; break;
                case 3:
                    dev.startDelay = 60; break;
                case 4:
                    dev.startDelay = 0; break;
                default: dev.startDelay = 0; break;
            }
            // Only these three types carry a quarantine value in byte 9.
            if (dev.deviceType == "PEXO-41P" || dev.deviceType == "PEXO-65" || dev.deviceType == "PEXO65LN")
                dev.quarantine = mFunction.Bcd2Number(respond128[9]);
            // Days span two BCD bytes, with byte 11 as the hundreds. If those bytes decode to 1
            // and 23, durationDay is 123.
            dev.durationDay = mFunction.Bcd2Number(respond128[11]) * 100 + mFunction.Bcd2Number(respond128[10]);
            dev.durationHour = mFunction.Bcd2Number(respond128[12]);
            dev.intervalHour = mFunction.Bcd2Number(respond128[13]);
            dev.intervalMin = mFunction.Bcd2Number(respond128[14]);
            dev.intervalSec = mFunction.Bcd2Number(respond128[15]);
            // The interval is rebuilt in seconds from BCD hours, minutes and seconds.
            dev.interval = TimeSpan.FromSeconds(dev.intervalSec + dev.intervalMin * 60 + dev.intervalHour * 3600);
            // A zero interval becomes 2 seconds, which also keeps the divisions below from
            // dividing by zero.
            if (dev.interval.TotalSeconds == 0)
                dev.interval = new TimeSpan(0, 0, 2);

            // maxDataPexo is the duration divided by the interval, rounded up. For example, 10
            // days 0 hours is 864000 s, and with a 900 s interval it divides exactly to 960.
            int durationSeconds = (dev.durationDay * 24 + dev.durationHour) * 3600;

            if ((durationSeconds % (dev.interval.TotalSeconds)) == 0)
                dev.maxDataPexo = durationSeconds / (dev.interval.TotalSeconds);
            else
                dev.maxDataPexo = durationSeconds / (dev.interval.TotalSeconds) + 1;
            //check start time and stop time
            dev.settingTime = new DateTime();
            // Dates are built by adding fields to DateTime's zero value. Day and month are reduced
            // by one and the year is offset by 2000, so day 15, month 3, year 24 gives 2024-03-15.
            dev.settingTime = dev.settingTime.AddSeconds(mFunction.Bcd2Number(respond128[16]));
            dev.settingTime = dev.settingTime.AddMinutes(mFunction.Bcd2Number(respond128[17]));
            dev.settingTime = dev.settingTime.AddHours(mFunction.Bcd2Number(respond128[18]));
            // A zero day or month is added as zero rather than minus one, so it behaves like 1.
            if (respond128[19] >= 1)
                dev.settingTime = dev.settingTime.AddDays(mFunction.Bcd2Number(respond128[19]) - 1);
            else
                dev.settingTime = dev.settingTime.AddDays(mFunction.Bcd2Number(respond128[19]));
            if (respond128[20] >= 1)
                dev.settingTime = dev.settingTime.AddMonths(mFunction.Bcd2Number(respond128[20]) - 1);
            else
                dev.settingTime = dev.settingTime.AddMonths(mFunction.Bcd2Number(respond128[20]));
            // A year byte of 0 is not reduced by one, so it adds 2000 years and gives the year
            // 2001.
            if (respond128[21] >= 1)
                dev.settingTime = dev.settingTime.AddYears((mFunction.Bcd2Number(respond128[21]) - 1) + 2000);
            else
                dev.settingTime = dev.settingTime.AddYears(mFunction.Bcd2Number(respond128[21]) + 2000);

            // The device stores an 18-byte fragment of the zone ID. The loop swaps in the first
            // zone in the list whose ID contains the fragment, together with its display name.
            dev.timezoneID = mFunction.ArrayToStr(ref respond128, 22, 18);
            // With no match, or with an empty fragment, timezoneID keeps the raw fragment and
            // DisplayTimezone is not touched.
            foreach (MyTimeZone zone in MyTimeZone.ListTimeZone)
            {
                if (dev.timezoneID != "" && zone.TimeZoneID.Contains(dev.timezoneID))
                {
                    dev.timezoneID = zone.TimeZoneID;
                    dev.DisplayTimezone = zone.DispalayName;
                    break;
                }
            }
            // The description occupies bytes 40 to 61, just before the start-time fields at 62.
            dev.description = mFunction.ArrayToStr(ref respond128, 40, 22);

            //start time
            dev.startTime = new DateTime();
            // Start and stop times use the same field layout and adjustments as settingTime, at
            // offsets 62 and 68.
            dev.startTime = dev.startTime.AddSeconds(mFunction.Bcd2Number(respond128[62]));
            dev.startTime = dev.startTime.AddMinutes(mFunction.Bcd2Number(respond128[63]));
            dev.startTime = dev.startTime.AddHours(mFunction.Bcd2Number(respond128[64]));
            if (respond128[65] >= 1)
                dev.startTime = dev.startTime.AddDays(mFunction.Bcd2Number(respond128[65]) - 1);
            else
                dev.startTime = dev.startTime.AddDays(mFunction.Bcd2Number(respond128[65]));
            if (respond128[66] >= 1)
                dev.startTime = dev.startTime.AddMonths(mFunction.Bcd2Number(respond128[66]) - 1);
            else
                dev.startTime = dev.startTime.AddMonths(mFunction.Bcd2Number(respond128[66]));
            if (respond128[67] >= 1)
                dev.startTime = dev.startTime.AddYears((mFunction.Bcd2Number(respond128[67]) - 1) + 2000);
            else
                dev.startTime = dev.startTime.AddYears(mFunction.Bcd2Number(respond128[67]) + 2000);
            // A seconds field of 60 or more marks "not set", which is stored as the sentinel
            // 0001-01-01 01:01:01.
            if (mFunction.Bcd2Number(respond128[62]) >= 60)
                dev.startTime = new DateTime(1, 1, 1, 1, 1, 1);
            //stop time
            dev.stopTime = new DateTime();
            // Stop time mirrors start time, including the same seconds-based "not set" sentinel.
            dev.stopTime = dev.stopTime.AddSeconds(mFunction.Bcd2Number(respond128[68]));
            dev.stopTime = dev.stopTime.AddMinutes(mFunction.Bcd2Number(respond128[69]));
            dev.stopTime = dev.stopTime.AddHours(mFunction.Bcd2Number(respond128[70]));
            if (respond128[71] >= 1)
                dev.stopTime = dev.stopTime.AddDays(mFunction.Bcd2Number(respond128[71]) - 1);
            else
                dev.stopTime = dev.stopTime.AddDays(mFunction.Bcd2Number(respond128[71]));
            if (respond128[72] >= 1)
                dev.stopTime = dev.stopTime.AddMonths(mFunction.Bcd2Number(respond128[72]) - 1);
            else
                dev.stopTime = dev.stopTime.AddMonths(mFunction.Bcd2Number(respond128[72]));
            if (respond128[73] >= 1)
                dev.stopTime = dev.stopTime.AddYears((mFunction.Bcd2Number(respond128[73]) - 1) + 2000);
            else
                dev.stopTime = dev.stopTime.AddYears(mFunction.Bcd2Number(respond128[73]) + 2000);
            if (mFunction.Bcd2Number(respond128[68]) >= 60)
                dev.stopTime = new DateTime(1, 1, 1, 1, 1, 1);

            // Scratch values reused by every packed-span decoder below. Each decoder overwrites
            // them before use.
            string bintime_temp = "", dayHundredsBits = "", dayDigits = "";
            int day_time = 0;
            int time_run_hour = 0;


            //dev.tttAlarmNtc
            if (respond128[74] == 255)
                dev.tttAlarmNtc = new TimeSpan(0, 0, 0);
            else
            {
                // The hours byte is BCD-decoded and then treated as 8 bits: the low six bits are
                // the hours. For example, a decoded 65 is 01000001, which gives 1 hour.
                bintime_temp = Convert.ToString(mFunction.Bcd2Number(respond128[76]), 2).PadLeft(8, '0');
                char[] byteBits = bintime_temp.ToCharArray();
                bintime_temp = "";
                for (int i = 2; i < 8; i++)
                    bintime_temp += byteBits[i];
                time_run_hour = Convert.ToInt32(bintime_temp, 2);

                // The top two bits are joined with bit 6 as the high digit and bit 7 as the low
                // digit, then scaled by 100. In the 01000001 example this gives "10", which is 2,
                // so 200 days.
                dayHundredsBits = byteBits[1] + byteBits[0].ToString();
                // The day byte is written in hexadecimal and read back as decimal, so 0x45 adds 45
                // days and the total becomes 245. A hex digit above 9 makes the parse throw.
                dayDigits = Convert.ToString(respond128[77], 16);
                // Here a failed day parse is caught and gives 0 days.
                try
                {
                    day_time = Convert.ToInt32(dayHundredsBits, 2) * 100 + Convert.ToInt32(dayDigits, 10);
                }
                catch
                {
                    day_time = 0;
                }
                try
                {
                    // A span whose parts TimeSpan rejects is replaced by zero instead of throwing.
                    dev.tttAlarmNtc = new TimeSpan(day_time, time_run_hour, mFunction.Bcd2Number(respond128[75]), mFunction.Bcd2Number(respond128[74]));
                }
                catch
                {
                    dev.tttAlarmNtc = new TimeSpan(0, 0, 0);
                }
            }

            //dev.timeRun
            if (respond128[78] == 255)
                dev.timeRun = new TimeSpan(0, 0, 0);
            else
            {
                // timeRun uses the same decoding as the alarm span, but without the try blocks. A
                // day byte with a hex digit above 9 therefore throws out of the method, after the
                // earlier fields of dev have already been written.
                bintime_temp = Convert.ToString(mFunction.Bcd2Number(respond128[80]), 2).PadLeft(8, '0');
                char[] byteBits = bintime_temp.ToCharArray();
                bintime_temp = "";
                for (int i = 2; i < 8; i++)
                    bintime_temp += byteBits[i];
                time_run_hour = Convert.ToInt32(bintime_temp, 2);

                dayHundredsBits = byteBits[1] + byteBits[0].ToString();
                dayDigits = Convert.ToString(respond128[81], 16);
                day_time = Convert.ToInt32(dayHundredsBits, 2) * 100 + Convert.ToInt32(dayDigits, 10);
                dev.timeRun = new TimeSpan(day_time, time_run_hour, mFunction.Bcd2Number(respond128[79]), mFunction.Bcd2Number(respond128[78]));

                if (respond128[78] == 255)
                    dev.timeRun = new TimeSpan(0, 0, 0);
            }
            //dev.lowAlarmNtc
            if (respond128[82] == 255)
                dev.lowAlarmNtc = new TimeSpan(0, 0, 0);
            else
            {
                // The low-alarm span uses the same unguarded decoding. A seconds byte of 255 means
                // no span.
                bintime_temp = Convert.ToString(mFunction.Bcd2Number(respond128[84]), 2).PadLeft(8, '0');
                char[] byteBits = bintime_temp.ToCharArray();
                bintime_temp = "";
                for (int i = 2; i < 8; i++)
                    bintime_temp += byteBits[i];
                time_run_hour = Convert.ToInt32(bintime_temp, 2);

                dayHundredsBits = byteBits[1] + byteBits[0].ToString();
                dayDigits = Convert.ToString(respond128[85], 16);
                day_time = Convert.ToInt32(dayHundredsBits, 2) * 100 + Convert.ToInt32(dayDigits, 10);
                dev.lowAlarmNtc = new TimeSpan(day_time, time_run_hour, mFunction.Bcd2Number(respond128[83]), mFunction.Bcd2Number(respond128[82]));
            }
            //dev.serialNumber
            string serialPrefix = "";
            // One type gets serial prefix "A"; every other type gets "G".
            if (dev.deviceType == "PEXO-41P")
            {
                serialPrefix = "A";
            }
            else
            {
                serialPrefix = "G";
            }
            // The serial is the prefix, two two-digit bytes (87 then 86), and a five-digit number
            // built from bytes 88 to 90. For example, 21, 5, 57, 48, 0 gives 57 + 48*256 = 12345,
            // so the serial is "G210512345".
            dev.serialNumber = serialPrefix + respond128[87].ToString("00") + respond128[86].ToString("00")
    + (respond128[88] + respond128[89] * 256 + respond128[90] * 512).ToString("00000");

            if (dev.serialNumber.Contains('\0'))
                dev.serialNumber = dev.serialNumber.Remove(dev.serialNumber.IndexOf('\0'));

            //dev.firmwareString
            dev.firmwareString = respond128[92].ToString() + "." + respond128[93].ToString();
            //dev.quarantineCounter
            dev.quarantineCounter = mFunction.Bcd2Number(respond128[94]) + mFunction.Bcd2Number(respond128[95]) * 100;
            //Write to channels' properties
            dev.myChannelInfo[0].channelName = "Ambient";
            // This record format has no run-mode field, so the mode is always set to record to
            // end.
            dev.runMode = "Record to end";
            // Only this type carries a second channel in bytes 96 to 107. It indexes channel 1,
            // which CheckDevice creates because CheckTwoChannel matches this type.
            if (dev.deviceType == "PEXO65LN")
            {
                dev.myChannelInfo[1].channelUnit = dev.myChannelInfo[0].channelUnit;
                dev.myChannelInfo[1].channelName = "Probe";
                // Probe limits use the same scaling and the same 150.0 "alarm off" value as
                // channel 0.
                dev.myChannelInfo[1].channelHA = mFunction.getDatapx55(respond128[97], respond128[96]) / 10d;
                dev.myChannelInfo[1].channelLA = mFunction.getDatapx55(respond128[99], respond128[98]) / 10d;
                if (dev.myChannelInfo[1].channelHA == 150.0)
                {
                    dev.myChannelInfo[1].hasAlarm = false;
                }
                else
                {
                    dev.myChannelInfo[1].hasAlarm = true;
                }
                //dev.tttAlarmRtd
                if (respond128[100] == 255)
                    dev.tttAlarmRtd = new TimeSpan(0, 0, 0);
                else
                {
                    // The probe high-alarm span uses the same packed decoding, and here a failed
                    // day parse falls back to 0 days.
                    bintime_temp = Convert.ToString(mFunction.Bcd2Number(respond128[102]), 2).PadLeft(8, '0');
                    char[] byteBits = bintime_temp.ToCharArray();
                    bintime_temp = "";
                    for (int i = 2; i < 8; i++)
                        bintime_temp += byteBits[i];
                    time_run_hour = Convert.ToInt32(bintime_temp, 2);

                    dayHundredsBits = byteBits[1] + byteBits[0].ToString();
                    dayDigits = Convert.ToString(respond128[103], 16);
                    try
                    {
                        day_time = Convert.ToInt32(dayHundredsBits, 2) * 100 + Convert.ToInt32(dayDigits, 10);
                    }
                    catch
                    {
                        day_time = 0;
                    }
                    dev.tttAlarmRtd = new TimeSpan(day_time, time_run_hour, mFunction.Bcd2Number(respond128[101]), mFunction.Bcd2Number(respond128[100]));
                }
                //dev.lowAlarmRtd
                if (respond128[104] == 255)
                    dev.lowAlarmRtd = new TimeSpan(0, 0, 0);
                else
                {
                    // The probe low-alarm span decodes in the same way, from bytes 104 to 107.
                    bintime_temp = Convert.ToString(mFunction.Bcd2Number(respond128[106]), 2).PadLeft(8, '0');
                    char[] byteBits = bintime_temp.ToCharArray();
                    bintime_temp = "";
                    for (int i = 2; i < 8; i++)
                        bintime_temp += byteBits[i];
                    time_run_hour = Convert.ToInt32(bintime_temp, 2);

                    dayHundredsBits = byteBits[1] + byteBits[0].ToString();
                    dayDigits = Convert.ToString(respond128[107], 16);
                    try
                    {
                        day_time = Convert.ToInt32(dayHundredsBits, 2) * 100 + Convert.ToInt32(dayDigits, 10);
                    }
                    catch
                    {
                        day_time = 0;
                    }
                    dev.lowAlarmRtd = new TimeSpan(day_time, time_run_hour, mFunction.Bcd2Number(respond128[105]), mFunction.Bcd2Number(respond128[104]));
                }
            }
        }
        /// <summary>
        /// Expects an open NfcA connection and a two-channel list. It sends one command, then reads
        /// three SRAM windows in sequence: flags, limits and setting time first; run and alarm
        /// times, serial and interval second; the time zone third. Unlike the Px55 record, every
        /// field is plain binary, not BCD.
        /// </summary>
        public void ReadSettingPexo27()
        {
            byte[] respond = new byte[64];
            respond[1] = 0xd5;
            writeSRAMBlock(respond);

            Java.Lang.Thread.Sleep(100);
            respond = readSRAMBlock();
            // The same usage-mode markers as the Px55 record, at the same offsets.
            if (respond[0] == 0x11 && respond[1] == 0x11)
            {
                dev.UsageMode = "Single use";
            }
            else if (respond[0] == 0x10 && respond[1] == 0x10)
            {
                dev.UsageMode = "The End";
            }
            else 
            {
                dev.UsageMode = "Multiple use";
            }
            //Unit Temp
            if ((respond[2] & 0x01) == 0)
            {
                // Only bit 0 of byte 2 selects the unit, and it applies to both channels. This
                // indexes channel 1, so CheckDevice must have created it.
                dev.myChannelInfo[0].channelUnit = dev.myChannelInfo[1].channelUnit = "Celsius";
                dev.unit = "C";
            }
            else
            {
                dev.myChannelInfo[0].channelUnit = dev.myChannelInfo[1].channelUnit = "Fahrenheit";
                dev.unit = "F";
            }
            // Channel 0 limits are divided by 100 and channel 1 limits by 10, from byte pairs
            // passed high byte first to getData.
            dev.myChannelInfo[0].channelHA = mFunction.getData(respond[5], respond[4]) / 100d;
            dev.myChannelInfo[0].channelLA = mFunction.getData(respond[7], respond[6]) / 100d;
            dev.myChannelInfo[1].channelHA = mFunction.getData(respond[9], respond[8]) / 10d;
            dev.myChannelInfo[1].channelLA = mFunction.getData(respond[11], respond[10]) / 10d;
            // A channel counts as alarm-free only when both of its limits equal the "unset" value:
            // 160 for channel 0 and 1600 for channel 1.
            if (dev.myChannelInfo[0].channelHA == 160 && dev.myChannelInfo[0].channelLA == 160)
            {
                dev.myChannelInfo[0].hasAlarm = false;
            }
            else
            {
                dev.myChannelInfo[0].hasAlarm = true;
            }
            if (dev.myChannelInfo[1].channelHA == 1600 && dev.myChannelInfo[1].channelLA == 1600)
            {
                dev.myChannelInfo[1].hasAlarm = false;
            }
            else
            {
                dev.myChannelInfo[1].hasAlarm = true;
            }
            //check setting time
            dev.settingTime = new DateTime();
            // The date fields are raw binary here but use the same day/month/year adjustments as
            // in ReadSettingPx55.
            dev.settingTime = dev.settingTime.AddSeconds(respond[14]);
            dev.settingTime = dev.settingTime.AddMinutes(respond[15]);
            dev.settingTime = dev.settingTime.AddHours(respond[16]);
            if (respond[17] >= 1)
                dev.settingTime = dev.settingTime.AddDays(respond[17] - 1);
            else
                dev.settingTime = dev.settingTime.AddDays(respond[17]);
            if (respond[18] >= 1)
                dev.settingTime = dev.settingTime.AddMonths(respond[18] - 1);
            else
                dev.settingTime = dev.settingTime.AddMonths(respond[18]);
            if (respond[19] >= 1)
                dev.settingTime = dev.settingTime.AddYears((respond[19] - 1) + 2000);
            else
                dev.settingTime = dev.settingTime.AddYears(respond[19] + 2000);

            //check startDelay
            dev.startDelay = respond[38] + respond[37] * 60 + respond[36] * 24 * 60;
            // Just above, startDelay adds seconds-position units, 60 per unit of byte 37 and 1440
            // per unit of byte 36; bytes 30, 2 and 1 give 1590. Byte 39 holds flags: bit 0 set
            // means no stop key.
            if ((respond[39] & 0x01) == 0x01)
                dev.stopKey = "No";
            else
                dev.stopKey = "Yes";
            // Bit 1 of the same byte selects continuous mode.
            if ((respond[39] >> 1 & 0x01) == 0x01)
                dev.runMode = "Continuous";
            else
                dev.runMode = "Record to end";
            // The description is 20 bytes, ending at offset 59 of the first block.
            dev.description = mFunction.ArrayToStr(ref respond, 40, 20);
            Java.Lang.Thread.Sleep(20);
            // The second window is read after 20 ms. Offsets from here on refer to this new block.
            respond = readSRAMBlock();
            //read time start
            dev.startTime = new DateTime();
            // A seconds byte of 60 or more leaves the time at DateTime's zero value, unlike
            // ReadSettingPx55, which uses a sentinel.
            if (respond[0] < 60)
            {
                dev.startTime = dev.startTime.AddSeconds(respond[0]);
                dev.startTime = dev.startTime.AddMinutes(respond[1]);
                dev.startTime = dev.startTime.AddHours(respond[2]);
                if (respond[3] >= 1)
                    dev.startTime = dev.startTime.AddDays(respond[3] - 1);
                else
                    dev.startTime = dev.startTime.AddDays(respond[3]);
                if (respond[4] >= 1)
                    dev.startTime = dev.startTime.AddMonths(respond[4] - 1);
                else
                    dev.startTime = dev.startTime.AddMonths(respond[4]);
                if (respond[5] >= 1)
                    dev.startTime = dev.startTime.AddYears((respond[5] - 1) + 2000);
                else
                    dev.startTime = dev.startTime.AddYears(respond[5] + 2000);
            }
            //read time stop
            dev.stopTime = new DateTime();
            if (respond[6] < 60)
            {
                dev.stopTime = dev.stopTime.AddSeconds(respond[6]);
                dev.stopTime = dev.stopTime.AddMinutes(respond[7]);
                dev.stopTime = dev.stopTime.AddHours(respond[8]);
                if (respond[9] >= 1)
                    dev.stopTime = dev.stopTime.AddDays(respond[9] - 1);
                else
                    dev.stopTime = dev.stopTime.AddDays(respond[9]);
                if (respond[10] >= 1)
                    dev.stopTime = dev.stopTime.AddMonths(respond[10] - 1);
                else
                    dev.stopTime = dev.stopTime.AddMonths(respond[10]);
                if (respond[11] >= 1)
                    dev.stopTime = dev.stopTime.AddYears((respond[11] - 1) + 2000);
                else
                    dev.stopTime = dev.stopTime.AddYears(respond[11] + 2000);
            }

            //read time run
            if (respond[12] < 60)
                dev.timeRun = new TimeSpan((int)mFunction.getData(respond[16], respond[15]), respond[14], respond[13], respond[12]);
            else
                dev.timeRun = new TimeSpan(0, 0, 0);

            // Spans here are days from a two-byte value, then hours, minutes and seconds in single
            // bytes. A seconds byte of 60 or more gives zero, as for timeRun just above.
            if (respond[17] < 60)
                dev.tttAlarmNtc = new TimeSpan((int)mFunction.getData(respond[21], respond[20]), respond[19], respond[18], respond[17]);
            else dev.tttAlarmNtc = new TimeSpan(0, 0, 0);

            if (respond[22] < 60)
                dev.lowAlarmNtc = new TimeSpan((int)mFunction.getData(respond[26], respond[25]), respond[24], respond[23], respond[22]);
            else dev.lowAlarmNtc = new TimeSpan(0, 0, 0);

            //read series
            char serialPrefix = (char)respond[33];
            // The prefix comes from byte 33, followed by two two-digit bytes and a five-digit
            // number built from bytes 30 to 32, as in ReadSettingPx55.
            dev.serialNumber = serialPrefix.ToString() + respond[29].ToString("00") + respond[28].ToString("00")
                + (respond[30] + respond[31] * 256 + respond[32] * 512).ToString("00000");
            // A zero prefix byte puts a NUL at index 0, so the serial becomes an empty string.
            if (dev.serialNumber.Contains('\0'))
                dev.serialNumber = dev.serialNumber.Remove(dev.serialNumber.IndexOf('\0'));

            //read firmware version
            dev.firmwareString = "v" + respond[34].ToString() + "." + respond[35].ToString();

            // A two-byte value equal to 57324 sets overMemory to "Yes".
            if (mFunction.getData(respond[37], respond[36]) == 57324)
                dev.overMemory = "Yes";
            else
                dev.overMemory = "No";

            // Duration days come from a two-byte value, and hours from a single byte.
            dev.durationDay = (int)mFunction.getData(respond[39], respond[38]);
            dev.durationHour = respond[40];
            dev.intervalHour = respond[41];
            dev.intervalMin = respond[42];
            dev.intervalSec = respond[43];
            // Two seconds are added to the stored interval, so 0:15:00 becomes 902 s. The interval
            // is therefore never zero.
            dev.interval = TimeSpan.FromSeconds(respond[43] + respond[42] * 60 + respond[41] * 3600 + 2);
            int durationSeconds = (dev.durationDay * 24 + dev.durationHour) * 3600;

            if ((durationSeconds % (dev.interval.TotalSeconds)) == 0)
                dev.maxDataPexo = durationSeconds / (dev.interval.TotalSeconds);
            else
                dev.maxDataPexo = durationSeconds / (dev.interval.TotalSeconds) + 1;

            Java.Lang.Thread.Sleep(20);
            // The third window holds only the time zone, up to 40 bytes, matched against the zone
            // list in the same way as in ReadSettingPx55.
            respond = readSRAMBlock();
            dev.timezoneID = mFunction.ArrayToStr(ref respond, 0, 40);
            foreach (MyTimeZone zone in MyTimeZone.ListTimeZone)
            {
                if (dev.timezoneID != "" && zone.TimeZoneID.Contains(dev.timezoneID))
                {
                    dev.timezoneID = zone.TimeZoneID;
                    dev.DisplayTimezone = zone.DispalayName;
                    break;
                }
            }

        }

        /// <summary>
        /// Switches the tag to another sector with two NfcA frames: a command frame, then the
        /// sector number padded with three zeros. The switch is skipped when current_sec already
        /// matches.
        /// </summary>
        public void SectorSelect(byte sector)
        {
            try
            {
                // The cache means that only the first select after a Connect or a sector change
                // costs two exchanges.
                if (current_sec == sector)
                    return;
                answer = new byte[0];
                command = new byte[2];
                command[0] = 0xC2;
                command[1] = 0xFF;
                // An IOException on this first frame goes to the outer catch and is rethrown, so
                // current_sec stays unchanged.
                answer = nfca.Transceive(command);
                answer = new byte[0];
                command = new byte[4];
                command[0] = sector;
                command[1] = 0x00;
                command[2] = 0x00;
                command[3] = 0x00;
                // The second frame runs with sector_select_timout. An IOException on it is printed
                // and ignored, and the sector is still recorded as selected.
                nfca.Timeout = sector_select_timout;
                try
                {
                    answer = nfca.Transceive(command);
                }
                catch (Java.IO.IOException err)
                {
                    err.PrintStackTrace();
                }
                nfca.Timeout = timeout;
                // The sector is recorded only after both frames have been handled.
                current_sec = sector;
            }
            catch (Java.IO.IOException)
            {
                throw;
            }
            catch (Android.Nfc.FormatException) { }
        }

        /// <summary>
        /// Returns a new array holding one followed by two. Either argument may be null and is then
        /// treated as empty, so the result is never null.
        /// </summary>
        public byte[] concat(byte[] one, byte[] two)
        {
            if (one == null) one = new byte[0];
            if (two == null) two = new byte[0];
            byte[] temp = new byte[one.Length + two.Length];
            Array.Copy(one, 0, temp, 0, one.Length);
            Array.Copy(two, 0, temp, one.Length, two.Length);
            return temp;
        }
        /// <summary>
        /// Check NFC Type A on device
        /// </summary>
        /// <returns></returns>
        public bool CheckPhoneNFC()
        {
            try
            {
                // Returns true if any entry in the tag's tech list contains the NfcA class name.
                // Any exception while reading the list is treated as false.
                string[] techList = tag.GetTechList();
                foreach (string item in techList)
                {
                    if (item.Contains("android.nfc.tech.NfcA"))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Check if NFC is enabled
        /// </summary>
        /// <param name="context"></param>
        /// <param name="mAdapter"></param>
        /// <param name="activity"></param>
        public static void checkNFC(Context context, NfcAdapter mAdapter, Activity activity)
        {
            // A null adapter means the phone has no NFC. A disabled adapter shows a dialog that
            // can open the settings screen, and an enabled adapter does nothing.
            if (mAdapter != null)
            {
                if (!mAdapter.IsEnabled)
                {
                    new AlertDialog.Builder(context)
                            .SetTitle("NFC not enabled")
                            .SetMessage("Go to Settings?")
                            .SetPositiveButton("YES", (a, b) =>
                            {
                                // From API level 16 the dialog opens the NFC settings screen; on
                                // earlier versions it opens the wireless settings screen.
                                if (int.Parse(Build.VERSION.Sdk) >= 16)
                                {
                                    context.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionNfcSettings));
                                }
                                else
                                {
                                    context.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionWirelessSettings));
                                }
                            })
                            .SetNegativeButton("No", (a, b) =>
                            {
                                // Declining the prompt behaves like a Back press on the calling
                                // activity.
                                activity.OnBackPressed();
                                return;
                            })
                            .Show().SetCanceledOnTouchOutside(false);
                    //Because NfcSetting go to another page
                    return;
                }
            }
            else
            {
                // Without an adapter the only button ends the process with exit code 0.
                new AlertDialog.Builder(context)
                        .SetTitle("No NFC available. App is going to be closed.")
                        .SetNeutralButton("Ok", (a, b) =>
                        {
                            Java.Lang.JavaSystem.Exit(0);
                        })
                        .Show();
            }
        }
    }
}
