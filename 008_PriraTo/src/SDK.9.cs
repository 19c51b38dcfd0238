/*
 * Builds, checks and exchanges binary frames with a card and fingerprint device over TCP, and
 * holds the enums and data classes the SDK uses. Each frame is assembled in the shared Packet
 * buffer: setters write header fields at fixed offsets, SetData or SetDatawithChkSum fill the data
 * area from byte 15, and Make_Packet runs last to add the start byte, zeroed address, XOR check
 * byte and end byte. After a reply is read into Packet, IsValid, GetError, GetExtraData and
 * GetData decode it in place. EnrollUser_Ten drives this cycle per person: one info frame, then,
 * if the device acknowledges, one frame per finger template.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace PriraTo
{
    public partial class SDK
    {
        #region Objects
        //core Object 
        int ReadTimeout = 5000;
        int WriteTimeout = 5000;
        /// <summary>
        /// Pause in milliseconds between writing a frame and reading the reply, passed to
        /// Thread.Sleep in EnrollUser_Ten.
        /// </summary>
        int TimeOutBetweenSendAndRecive = 300;
        int StartTimeOut = 300;
        /// <summary>
        /// EnrollUser_Ten replaces this with a newly connected TcpClient and closes it in its
        /// finally block.
        /// </summary>
        TcpClient Client = new TcpClient();
        /// <summary>
        /// Shared working buffer for outgoing and incoming frames, so concurrent calls on one
        /// instance would overwrite each other. Layout: 0 start byte, 1 condition bits, 2-3 frame
        /// number or long length, 4-5 address, 6-7 destination ID, 8 command, 9 error flag, 10-13
        /// extra data, 14 data length, data from 15, then check byte and end byte. The reference is
        /// replaced during an exchange, so its size varies.
        /// </summary>
        byte[] Packet = new byte[2 * 600];
        /// <summary>
        /// First byte of each frame; IsValid rejects a reply that doesn't start with it.
        /// </summary>
        byte STX = 0x50;
        /// <summary>
        /// Placed right after the check byte; IsValid looks for it at 16 + data length.
        /// </summary>
        byte ETX = 0x0A;
        //------------------------------------
        //Particular Object
        NetworkStream networkStream;
        //------------------------------------
        #endregion

        #region Enum  

        public enum DeviceName
        {
            GP7 = 0,
            OBVIDOR = 1,
            OBVIDOR2 = 2
        }

        /// <summary>
        /// The attribute is metadata only; an uninitialised GP_Return still has the numeric value
        /// 0, which is GP_SUCCESS.
        /// </summary>
        [DefaultValue(SDK.GP_Return.GP_ERR_Unknown)]
        public enum GP_Return
        {
            /// <summary>
            /// Implicit values run 0 through 15 (GP_CommandExecuteSuccessfully is 3,
            /// GP_PacketAcknowledge is 8); the byte at Packet[9] of a reply is cast to this enum,
            /// so these numbers have to match the device's codes.
            /// </summary>
            GP_SUCCESS = 0x0,
            GP_ERR_DeviceIsBusy,
            GP_ERR_PacketError,
            GP_CommandExecuteSuccessfully,
            GP_ERR_CommandExecuteFail,
            GP_ERR_Timeout,
            GP_PacketFinish,
            GP_ERR_Uncomplete,
            GP_PacketAcknowledge,
            GP_ERR_CardIsRepetitive,
            GP_ERR_FingerIsRepetitive,
            GP_ERR_PersonIsRepetitive,
            GP_ERR_FingerNotFound,
            GP_ERR_InvalidParameter,
            GP_ERR_InvalidPort,
            GP_ERR_InvalidFile,
            /// <summary>
            /// Codes restart at 20 here; 117 and 200 are set explicitly, so a reply byte in 16-19
            /// or 23-116 casts to a value with no name.
            /// </summary>
            CF_FreeScanOn = 20,
            CF_FreeScanOff,
            CF_Template_Must_Delete,
            CF_Unsupported = 117,
            GP_ERR_Unknown = 200,

            /// <summary>
            /// Set locally by EnrollUser_Ten when a person has more than five fingers; no reply
            /// byte is compared against it here.
            /// </summary>
            GP_ERR_FingerPrintCountInvalid = 201,
        }

        public enum KindMessage
        { KM_OK, KM_Error, KM_Question, KM_Information, KM_Alert };

        public enum ShowMessageAction
        {
            SMA_Fixed,
            SMA_Temporarily,
            SMA_Clear
        }

        public enum CardType
        {
            unknown, EM, Mifare,
            //Without used in Device with fingerprint scanner
            Without,
            HID
        }

        public enum DeviceAuthMode
        {
            /// <summary>
            /// Values skip 3 and 6; UserAuthMode uses the same numbers for the matching modes and
            /// adds 6 as DeviceMode.
            /// </summary>
            Card_Or_Finger = 1,
            FingerOnly = 2,
            Card_And_Finger = 4,
            ID_And_Finger = 5,
            //Device Card Mode Only (->7)
            CardOnly = 7
        }

        public enum DeviceModel
        {
            FingerOnly = 1,
            CardEM = 2,
            MifareCard = 3,
            Finger_EM = 4,
            Finger_Mifare = 5,
            HID = 6,
        }

        public enum Baudrate
        {
            /// <summary>
            /// Stored codes are sequence numbers 1-12, not the rates; the name gives the rate.
            /// </summary>
            disable = 1,
            _1200 = 2,
            _2400 = 3,
            _4800 = 4,
            _9600 = 5,
            _19200 = 6,
            _38400 = 7,
            _57600 = 8,
            _115200 = 9,
            _230400 = 10,
            _440800 = 11,
            _921600 = 12
        }

        public enum Volume
        {
            Mute = 0,
            _10 = 1,
            _20 = 2,
            _30 = 3,
            _40 = 4,
            _50 = 5,
            _60 = 6,
            _70 = 7,
            _80 = 8,
            _90 = 9,
            _100 = 10,
        }
        public enum IRSensitivity
        {
            /// <summary>
            /// Each code step adds 5 to the percentage in the name, so code n stands for 5n.
            /// </summary>
            _5 = 1,
            _10 = 2,
            _15 = 3,
            _20 = 4,
            _25 = 5,
            _30 = 6,
            _35 = 7,
            _40 = 8,
            _45 = 9,
            _50 = 10,
            _55 = 11,
            _60 = 12,
            _65 = 13,
            _70 = 14,
            _75 = 15,
            _80 = 16,
            _85 = 17,
            _90 = 18,
            _95 = 19,
            _100 = 20,
        }

        public enum Language
        {
            Persian = 0,
            English = 1
        }

        public enum BackGround
        {
            Solid = 0,
            Background1 = 1,
            Background2 = 2
        }

        public enum KeypadSensitivity
        {
            Low = 0,
            Medium = 1,
            High = 2
        }

        public enum MinDelayBetweenTraffict
        {
            NoLimit = 0,
            OneMinute = 1,
            TwoMinutes = 2
        }

        public enum PersonSecurityLevel
        {
            /// <summary>
            /// Not in rank order: the admin code is 1 and the normal code 3. EnrollUser_Ten ORs
            /// this value into the low bits of Packet[32].
            /// </summary>
            NormalUser = 3,
            AdminUser = 1
        }

        public enum AccessRelay
        {
            None = 1,
            Relay1 = 2,
            Relay2 = 3,
            Relay1and2 = 4
        }

        public enum TemplateType
        {
            /// <summary>
            /// Each value is a distinct single bit.
            /// </summary>
            Finger_Suprema = 0x2,
            Finger_Ansi = 0x4,
            Finger_FP7000 = 0x8,
            Finger_Iso = 0x10,
            Template_Unknown = 0x400,
        };

        public enum UserAuthMode
        {
            /// <summary>
            /// Cast to a byte and written to Packet[31] of the person frame.
            /// </summary>
            None = 0,
            CardOrFinger = 1,
            FingerOnly = 2,
            CardAndFinger = 4,
            IDANDFinger = 5,
            DeviceMode = 6,
            CardOnly = 7
        }

        /// <summary>
        /// Command codes placed at Packet[8] by SetCommand.
        /// </summary>
        enum COMMCommand : byte
        {
            CC_SetTime = 0x1,
            CC_SetDate = 0x2,
            CC_GetTime = 0x3,
            CC_GetDate = 0x4,
            CC_SetDeviceMode = 0x5,
            CC_GetDeviceMode = 0x6,
            CC_EnablePeripheral = 0x7,
            CC_GetFingerFreeScan = 0x8,
            CC_SetPreCard1 = 0x9,
            CC_SetPreCard2 = 0xa,
            CC_DeleteAllRecords = 0xb,
            CC_Collect = 0xc,
            CC_TestConnect = 0xd,
            CC_GetPersonalCnt = 0xe,
            CC_GetPersonalFile = 0xf,
            CC_SetPersonalFile = 0x10,
            CC_DeletePersonalFile = 0x11,
            CC_SetSettingsFile = 0x12,
            CC_GetSettingsFile = 0x13,
            CC_SetMultimediaFile = 0x14,
            CC_EnrollPerson = 0x15,
            CC_IdentitySuccess = 0x16,
            CC_IdentityFail = 0x17,
            CC_ShowMessage = 0x18,
            CC_DeleteCardFile = 0x19,
            CC_EnableFingerTemplateMode = 0x1a,
            CC_SetTimeout = 0x1b,
            CC_DisablePeripheral = 0x1c,
            CC_SetPersonInfo = 0x1d,
            CC_GetPersonInfo = 0x1e,
            CC_DeletePerson = 0x1f,
            CC_DeleteAllPerson = 0x20,
            CC_SetFirmwareFile = 0x21,
            CC_GetLogs = 0x22,
            CC_RstFactory = 0x23,
            CC_FormatSD = 0x24,
            CC_Reset = 0x25,
            CC_GetLiveInfo = 0x26,
            CC_SetTimeZones = 0x27,
            CC_SetGroups = 0x28,
            CC_GetTimeZones = 0x29,
            CC_GetGroups = 0x2A,
            CC_EnablePerson = 0x2B,
            CC_DisablePerson = 0x2C,
            CC_GetLogsCount = 0x2D,
            CC_FingerParam = 0x2E,
            CC_SetUniqueCode = 0xCA,

        };
        #endregion

        #region Updated to V2 structure

        /// <summary>
        /// Sets the data length and copies len bytes from Data into the frame from byte 15. Lengths
        /// above 128 put the 0xFF marker in byte 14 and store the real length in the 16-bit field
        /// at bytes 2-3, where GetDataLength reads it back. Example: len 300 writes 0xFF at 14,
        /// 0x2C at 2 and 0x01 at 3.
        /// </summary>
        private void SetData(byte[] Data, int len)
        {
            if (len > 128)
            {
                Packet[14] = 0xFF;
                SetFrameNumber(len);
            }
            else
                Packet[14] = (byte)len;
            for (int i = 0; i < len; i++)
                Packet[i + 15] = Data[i];
        }

        /// <summary>
        /// Like SetData, but the last 4 of the len bytes carry a checksum: the first len - 4 bytes
        /// of Data are summed as unsigned values and copied from byte 15, and the sum goes
        /// little-endian to bytes 399-402. Those fixed offsets equal 15 + len - 4 only for len 388,
        /// the size EnrollUser_Ten passes; Data bytes past len - 4 are not copied.
        /// </summary>
        private void SetDatawithChkSum(byte[] Data, int len)
        {
            int ChkSum = 0;
            byte[] Result = new byte[4];
            if (len > 128)
            {
                Packet[14] = 0xFF;
                SetFrameNumber(len);
            }
            else
                Packet[14] = (byte)len;

            for (int i = 0; i < (len - 4); i++)
                ChkSum += Data[i];

            for (int i = 0; i < (len - 4); i++)
                Packet[i + 15] = Data[i];

            Int_toStr(Result, (int)ChkSum);
            Packet[399] = Result[0];
            Packet[400] = Result[1];
            Packet[401] = Result[2];
            Packet[402] = Result[3];
        }

        /// <summary>
        /// Sends the ASCII discovery text as a UDP broadcast to port 50222 from a socket bound to
        /// that same port, then opens a second socket on 50222 and blocks until one datagram
        /// arrives. The first client is closed before the second binds because both use the same
        /// local port.
        /// </summary>
        public static void SNCT_SendBroadcast(out List<object> DevicesList)
        {
            DevicesList = new List<object>();
            UdpClient client = new UdpClient(50222, AddressFamily.InterNetwork);
            IPEndPoint ip = new IPEndPoint(IPAddress.Broadcast, (int)50222);
            client.Connect(ip);
            byte[] sendbuf = System.Text.Encoding.ASCII.GetBytes("Discover Target GTC");
            client.Send(sendbuf, sendbuf.Length);
            client.Close();

            IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            UdpClient udpClient = new UdpClient(50222);
            byte[] receivebuf = udpClient.Receive(ref remoteIpEndPoint); // blocks until a message returns on this socket from a remote host.
        }

        /// <summary>
        /// XOR of Packet bytes from first_location up to but not including last_location; an empty
        /// range gives 0. Example: bytes 0x01 and 0x03 give 0x02.
        /// </summary>
        private byte Make_BCC(int first_location, int last_location)
        {
            byte BCC = 0;
            for (int i = first_location; i < last_location; i++)
                BCC = (byte)(BCC ^ Packet[i]);
            return BCC;
        }

        /// <summary>
        /// Finishes a frame once header and data are set: writes the start byte, clears the address
        /// bytes, then puts the XOR of bytes 1 to 14 + data length at 15 + data length and the end
        /// byte after it. The address is cleared before the check byte because the XOR covers bytes
        /// 4 and 5. The frame to send is data length + 17 bytes long.
        /// </summary>
        private void Make_Packet()
        {
            Packet[0] = STX;
            Packet[4] = 0x0;   //AddressH   
            Packet[5] = 0x0;   //AddressL   
            int pointer = GetDataLength() + 15;
            Packet[pointer] = Make_BCC(1, pointer);
            Packet[pointer + 1] = ETX;
        }

        /// <summary>
        /// Byte 14 holds the data length directly, or 0xFF meaning the length sits in the frame
        /// number field at bytes 2-3.
        /// </summary>
        private int GetDataLength()
        {
            if (Packet[14] == 0xFF)
                return GetFrameNumber();
            return Packet[14];
        }


        /// <summary>
        /// Copies the data area of the current frame into str and adds a 0 byte after it, so str
        /// needs at least data length + 1 elements.
        /// </summary>
        private void GetData(byte[] str)
        {
            int index = 0;
            int len = this.GetDataLength();
            for (index = 0; index < len; index++)
            {
                str[index] = Packet[index + 15];
            }
            str[index] = 0x0;
        }

        /// <summary>
        /// Reads byte 2 (low) and byte 3 (high) as an unsigned 16-bit value; Str_toLong ignores the
        /// third element since n is 2.
        /// </summary>
        private int GetFrameNumber()
        {
            byte[] FrameL = new byte[4];
            FrameL[0] = Packet[2];
            FrameL[1] = Packet[3];
            FrameL[2] = 0;
            return Str_toLong(FrameL, 2);
        }

        /// <summary>
        /// Little-endian decode of the first n bytes, byte i weighted by 256^i. Example: {0x84,
        /// 0x01} with n 2 gives 132 + 256 = 388.
        /// </summary>
        private int Str_toLong(byte[] str, int n)
        {
            int e = 0;
            for (int i = 0; i < n; ++i)
            {
                e += (int)(str[i] * Math.Pow(256, i));
            }
            return e;
        }

        /// <summary>
        /// Checks a received frame in Packet: the end byte position taken from the length field
        /// must lie inside the buffer, then the start byte, the end byte and the XOR over bytes 1
        /// to the end of data must all match. A length field pointing past the buffer makes it
        /// return false before any of those bytes is read.
        /// </summary>
        private bool IsValid()
        {
            int pointer = GetDataLength() + 15;
            if (Packet.Length < 15 || pointer + 1 >= Packet.Length)
                return false;
            if (Packet[0] != STX)
                return false;
            if (Packet[pointer + 1] != ETX)
                return false;
            if (Packet[pointer] != Make_BCC(1, pointer))
                return false;
            return true;
        }

        /// <summary>
        /// Byte 9 of a reply holds the device's status code, compared against GP_Return values.
        /// </summary>
        private byte GetError()
        {
            return Packet[9];
        }

        /// <summary>
        /// Reads bytes 10-13 as a little-endian value.
        /// </summary>
        private int GetExtraData()
        {
            byte[] ExtraL = new byte[6];
            ExtraL[0] = Packet[10];
            ExtraL[1] = Packet[11];
            ExtraL[2] = Packet[12];
            ExtraL[3] = Packet[13];
            ExtraL[4] = 0;
            return Str_toLong(ExtraL, 4);
        }

        /// <summary>
        /// Copies the first four bytes of EXData unchanged into bytes 10-13; EXData needs at least
        /// four elements.
        /// </summary>
        private void SetExtraData(byte[] EXData)
        {
            Packet[10] = EXData[0];
            Packet[11] = EXData[1];
            Packet[12] = EXData[2];
            Packet[13] = EXData[3];
        }

        /// <summary>
        /// Only the two low bytes of the ID reach the frame (6 low, 7 high), so the ID is taken
        /// modulo 65536.
        /// </summary>
        private void SetDestinationID(int DestinationID)
        {
            byte[] DDLLHH = new byte[4];
            Int_toStr(DDLLHH, DestinationID);
            Packet[6] = DDLLHH[0];
            Packet[7] = DDLLHH[1];
        }

        /// <summary>
        /// Writes inn into str as little-endian base-256 digits: clears four bytes, then takes the
        /// low byte and divides by 256 until the quotient fits one byte, which is written next
        /// followed by a 0. Example: 300 gives 0x2C, 0x01, 0x00; 70000 gives 0x70, 0x11, 0x01,
        /// 0x00. Callers pass arrays of 4 or 6 bytes.
        /// </summary>
        private void Int_toStr(byte[] str, int inn)
        {
            int value = inn;
            int index = 0;
            for (index = 0; index < 4; index++)
            {
                str[index] = 0;
            }

            for (index = 0; index < 4; ++index)
            {
                str[index] = Convert.ToByte(value % 256);
                value = value / 256;

                if (value < 256)
                {
                    str[index + 1] = Convert.ToByte(value % 256);
                    str[index + 2] = 0;
                    return;
                }
            }
        }

        private void SetCommand(byte Command)
        {
            Packet[8] = Command;
        }

        /// <summary>
        /// Byte 1; EnrollUser_Ten uses 2 for the person frame and 0x2 or 0x42 for template frames.
        /// </summary>
        private void SetConditionBits(byte chr)
        {
            Packet[1] = chr;
        }

        private void SetErrFlag(byte Err)
        {
            Packet[9] = Err;
        }

        /// <summary>
        /// Stores the low 16 bits of PacketNumber little-endian in bytes 2-3. The same field holds
        /// the data length when byte 14 is 0xFF, so SetData and SetDatawithChkSum overwrite a value
        /// set here for long frames.
        /// </summary>
        private void SetFrameNumber(int PacketNumber)
        {
            byte[] LLHH = new byte[4];
            Int_toStr(LLHH, PacketNumber);
            Packet[2] = LLHH[0];
            Packet[3] = LLHH[1];
        }

        /// <summary>
        /// Marks an empty data area; Make_Packet then puts the check byte at 15 and the end byte at
        /// 16.
        /// </summary>
        private void SetNotData()
        {
            Packet[14] = 0;
        }

        /// <summary>
        /// Int overload: encodes EXData with Int_toStr into a 6-byte scratch array and copies its
        /// four low bytes to 10-13.
        /// </summary>
        private void SetExtraData(int EXData)
        {
            byte[] ExtraL = new byte[6];
            Int_toStr(ExtraL, EXData);
            Packet[10] = ExtraL[0];
            Packet[11] = ExtraL[1];
            Packet[12] = ExtraL[2];
            Packet[13] = ExtraL[3];
        }

        /// <summary>
        /// Device time is a count of seconds after 2000-01-01 00:00; example 86400 gives 2000-01-02
        /// 00:00. The result has DateTimeKind.Unspecified and no time-zone shift is applied; the
        /// catch rethrows unchanged.
        /// </summary>
        public static DateTime ConvertOBVIDOR2DateTimeToLocalTime(long OBVIDOR2DateTime)
        {
            try
            {
                DateTime OBVIDOR2Time = new DateTime(2000, 1, 1);
                OBVIDOR2Time = OBVIDOR2Time + TimeSpan.FromSeconds(OBVIDOR2DateTime);
                return OBVIDOR2Time;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the first len bytes of Data to the start of Packet, header included, so the
        /// decoders read them as a frame.
        /// </summary>
        private void SetAllPacket(byte[] Data, int len)
        {
            for (int i = 0; i < len; i++)
                Packet[i] = Data[i];
        }

        /// <summary>
        /// Same as SetData(byte[], int) with len taken from Data.Length.
        /// </summary>
        private void SetData(byte[] Data)
        {
            int len = Data.Length;
            if (len > 128)
            {
                Packet[14] = 0xFF;
                SetFrameNumber(len);
            }
            else
                Packet[14] = (byte)len;
            for (int i = 0; i < len; i++)
                Packet[i + 15] = Data[i];
        }

        /// <summary>
        /// Copies DataLength bytes starting Offset bytes into the data area and ends str with a 0
        /// byte; str needs DataLength + 1 elements.
        /// </summary>
        private void GetData(byte[] str, int DataLength, int Offset)
        {
            int index = 0;
            for (index = 0; index < DataLength; index++)
            {
                str[index] = Packet[index + 15 + Offset];
            }
            str[index] = 0x0;
        }

        /// <summary>
        /// Same as GetData(byte[]); the ref would let the method swap the array, which it doesn't.
        /// </summary>
        private void GetData(ref byte[] str)
        {
            int index = 0;
            int len = this.GetDataLength();
            for (index = 0; index < len; index++)
            {
                str[index] = Packet[index + 15];
            }
            str[index] = 0x0;
        }

        /// <summary>
        /// Inverse of ConvertOBVIDOR2DateTimeToLocalTime: seconds from 2000-01-01 00:00 to
        /// InputDateTime, ignoring DateTimeKind, so dates before 2000 give negative values.
        /// Example: 2000-01-01 01:00 gives 3600.
        /// </summary>
        public static double ConvertTypeDateTimeToOBVIDORTime(DateTime InputDateTime)
        {
            try
            {
                DateTime OBVIDOR2Time = new DateTime(2000, 1, 1, 0, 0, 0, 0);
                TimeSpan ts = InputDateTime - OBVIDOR2Time;
                return ts.TotalSeconds;
            }
            catch (Exception)
            {

                return 0;
            }
        }


        public class FoundedUDPDevice
        {
            public string IP { get; set; }

            public string Port { get; set; }
        }
        #endregion

        #region Structures

        /// <summary>
        /// EnrollUser_Ten writes Result for each person, so after the call it holds that person's
        /// outcome.
        /// </summary>
        public class PersonInfo
        {
            /// <summary>
            /// EnrollUser_Ten sends only the low 32 bits and bits 32-35 of this number.
            /// </summary>
            public long PersonNumber { get; set; }

            public int Password { get; set; }

            public uint CardID { get; set; }

            public UserAuthMode AuthMode { get; set; }

            public PersonSecurityLevel AdminLevel { get; set; }

            /// <summary>
            /// EnrollUser_Ten uses this count, not Fingers.Count, to decide how many template
            /// frames to send.
            /// </summary>
            public byte FingersCount { get; set; }

            public AccessRelay AccessRelay { get; set; }

            public byte Group { get; set; }

            public byte Reserved { get; set; }

            public List<Finger> Fingers { get; set; }

            public GP_Return Result { get; set; }
        }

        public class PersonInfoV1
        {
            public uint PersonNumber { get; set; }

            public int Password { get; set; }

            public uint CardID { get; set; }

            public UserAuthMode AuthMode { get; set; }

            public PersonSecurityLevel AdminLevel { get; set; }

            public byte FingersCount { get; set; }

            public AccessRelay AccessRelay { get; set; }

            public byte Group { get; set; }

            public byte Reserved { get; set; }

            public List<Finger> Fingers { get; set; }
        }

        struct Records
        {
            long UserID;
            byte PEI;
            byte PC;
            byte PAR;
            byte PR;
            /// <summary>
            /// Marshals the date as an inline array of exactly 7 bytes when the struct is copied to
            /// unmanaged memory.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] DateTime;
        }

        struct FingerTemplate
        {
            /// <summary>
            /// In EnrollUser_Ten a 512-byte buffer: 384 template bytes, then the low 2 bytes of the
            /// checksum at 384-385.
            /// </summary>
            public byte[] Template;
        }

        public class Record
        {   //struct is equal to (Records)
            public long UserID { set; get; }
            public byte EventID { get; set; }
            public byte PreCard { get; set; }
            public byte AccessLevel { get; set; }
            public byte RelayActivity { get; set; }
            public DateTime dateTime { get; set; }
        };

        public class Finger
        {

            /// <summary>
            /// Both buffers start as 384 zero bytes, the template size EnrollUser_Ten copies.
            /// </summary>
            public Finger()
            {
                template = new byte[384];
                templateConfirm = new byte[384];
            }

            public byte[] template { get; set; }

            public int checkSum { get; set; }

            public byte[] templateConfirm { get; set; }

            public int checkSumConfirm { get; set; }
        }

        public class Settings
        {
            public bool FingerActivity { get; set; }

            public bool MifareActivity { get; set; }

            public bool KeyActivity { get; set; }

            public bool ENDHCP { get; set; }

            public bool ENIR { get; set; }

            public string ServerIP { get; set; }

            public int ServerPort { get; set; }

            public string Gateway { get; set; }

            public string DeviceIP { get; set; }

            public int DevicePort { get; set; }

            public string Mask { get; set; }

            public int Password { get; set; }

            public Baudrate BaudRate { get; set; }

            public int DelayRelay1 { get; set; }

            public int DelayRelay2 { get; set; }

            public Volume Volume { get; set; }

            public IRSensitivity IRSensitive { get; set; }

            public BackGround Background { get; set; }

            public DeviceAuthMode DeviceMode { get; set; }

            public byte DevicePreCard { get; set; }

            public byte F1PreCard { get; set; }

            public byte F2PreCard { get; set; }

            public byte F3PreCard { get; set; }

            public byte F4PreCard { get; set; }

            public bool DayLightSaving { get; set; }

            public byte MatchingServer { get; set; }

            public Language Language { get; set; }

            public bool DuplicatedFinger { get; set; }
            public int DelayExtGPIO { get; set; }
            public KeypadSensitivity KeypadSensitivity { get; set; }
            public MinDelayBetweenTraffict MinDelayBetweenTraffict { get; set; }

            public byte Version { get; set; }

            public CardType CardType { get; set; }

            public DeviceModel ScanerType { get; set; }
        }


        public class FingerModuleSetting
        {

            public TemplateType AminTemplateType { get; set; }
            public Int32 FingerRotation { get; set; }
            public Int32 SecurityLevel { get; set; }
            public Int32 Sensitivity { get; set; }
            public Int32 FastModeLevel { get; set; }
            public Int32 LightingCondition { get; set; }
            public Int32 FreeScanDelay { get; set; }
            public Int32 ImageQuality { get; set; }
            public Int32 MatchingTimeout { get; set; }
        }

        public class SearchDeviceResult
        {
            public int ID { get; set; }
            public string IP { get; set; }
            public int Port { get; set; }
            public string MacAddress { get; set; }
            public string ModelName { get; set; }
        }

        #endregion

        //---------
        public static int progress = 0;
        public static List<FoundedUDPDevice> UDPresult = new List<FoundedUDPDevice>();
        //---------

        #region Now SDK
        public bool EnrollUser_Ten(int DevID, string IP, ushort port, ref List<PersonInfo> personinfos, bool DuplicateCheckFinger, ref GP_Return ResultCode, out Exception exception)
        {
            // Enrolls each person in personinfos on the device at IP:port over one TCP connection:
            // a 24-byte info frame per person, and on acknowledgement fNum template frames. Once
            // the loop ends it returns true with ResultCode GP_SUCCESS even if persons failed;
            // per-person outcomes are in item.Result. It returns false for more than five fingers
            // or an exception, with exception carrying the error.
            try
            {

                // progress is static, so every SDK instance shares it.
                progress = ProgressUnit(0, personinfos.Count);
                // Connects synchronously; if this throws, ResultCode keeps the caller's value and
                // the catch fills exception.
                Client = new TcpClient(IP, port);
                ResultCode = GP_Return.GP_ERR_Unknown;
                exception = new Exception();


                int n = 0;
                foreach (PersonInfo item in personinfos)
                {
                    progress = ProgressUnit(n, personinfos.Count);
                    // A fresh zeroed buffer per person, so bytes 36-38 of the 24-byte data area
                    // are 0 and nothing of the previous reply remains.
                    Packet = new byte[1024];
                    SetCommand((byte)COMMCommand.CC_SetPersonInfo);

                    SetConditionBits(2);
                    SetErrFlag(0);
                    SetFrameNumber(0);
                    SetDestinationID(DevID);

                    if (item.Fingers == null)
                        item.Fingers = new List<Finger>();
                    // Returns at once, leaving the remaining persons unsent.
                    if (item.Fingers.Count > 5)
                    {
                        ResultCode = GP_Return.GP_ERR_FingerPrintCountInvalid;
                        return false;
                    }
                    // Two slots per finger: index*2 holds the template, index*2+1 the confirmation
                    // template.
                    FingerTemplate[] array = new FingerTemplate[item.Fingers.Count * 2];

                    for (int index = 0; index < item.Fingers.Count; index++)
                    {
                        // A finger without both buffers leaves its slots empty; the Result set
                        // here is replaced by the one assigned after the device replies.
                        if (item.Fingers[index].template == null | item.Fingers[index].templateConfirm == null)
                        {
                            item.Result = GP_Return.GP_ERR_FingerNotFound;
                            continue;
                        }
                        FingerTemplate fingertemplate = new FingerTemplate();
                        fingertemplate.Template = new byte[512];

                        Array.Copy(item.Fingers[index].template, 0, fingertemplate.Template, 0, 384);
                        // Only the low 2 bytes of the int checksum are kept, in host byte order.
                        Array.Copy(BitConverter.GetBytes(item.Fingers[index].checkSum), 0, fingertemplate.Template, 384, 2);
                        array[index * 2] = fingertemplate;

                        FingerTemplate fingertemplateConfirm = new FingerTemplate();
                        fingertemplateConfirm = new FingerTemplate();
                        fingertemplateConfirm.Template = new byte[512];

                        Array.Copy(item.Fingers[index].templateConfirm, 0, fingertemplateConfirm.Template, 0, 384);
                        Array.Copy(BitConverter.GetBytes(item.Fingers[index].checkSumConfirm), 0, fingertemplateConfirm.Template, 384, 2);
                        array[(index * 2) + 1] = fingertemplateConfirm;

                    }
                    // Number of template frames to send. If the confirmation slot of the last
                    // counted finger starts with two nonzero bytes, both templates of each finger
                    // are sent, otherwise FingersCount frames. Example: FingersCount 2 with
                    // confirmations checks array[3] and gives 4. The else pairs with the inner if,
                    // so fNum stays 0 for an empty array.
                    int fNum = 0;
                    if (array.Length != 0)
                        if (array[item.FingersCount * 2 - 1].Template[0] != 0 && array[item.FingersCount * 2 - 1].Template[1] != 0)
                            fNum = item.FingersCount * 2;
                        else
                            fNum = item.FingersCount;

                    // Data layout: 15-18 person number, 19-22 password, 23-26 person number again,
                    // 27-30 card ID, 31 auth mode, 32 level, 33 finger count, 34 relay, 35 group.
                    // BitConverter uses host byte order.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(item.PersonNumber & 0xffffffff)), 0, Packet, 15, 4); //Change Packet(14 to 15) because item.PersonNumber is Int64
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(item.PersonNumber & 0xffffffff)), 0, Packet, 23, 4);
                    Array.Copy(BitConverter.GetBytes(item.Password), 0, Packet, 19, 4);
                    Array.Copy(BitConverter.GetBytes(item.CardID), 0, Packet, 27, 4);

                    Packet[31] = (byte)item.AuthMode;
                    // Operator precedence makes this AdminLevel | ((PersonNumber & 0xF00000000) >>
                    // 28): bits 32-35 of the person number move to the high nibble. Example:
                    // PersonNumber 0x100000005 with AdminLevel 3 gives 0x13.
                    Packet[32] = Convert.ToByte((byte)item.AdminLevel | (item.PersonNumber & 0xFL << 32) >> 28);
                    Packet[33] = (byte)item.Fingers.Count;
                    Packet[34] = (byte)item.AccessRelay;
                    Packet[35] = item.Group;
                    // 0x18 is 24 data bytes (15-38), set directly instead of through SetData; the
                    // frame sent is 41 bytes.
                    Packet[14] = 0x18;
                    // The template frame count travels in the extra data field.
                    SetExtraData(fNum);
                    Make_Packet();



                    NetworkStream stream = Client.GetStream();
                    // Each Write and Read on this stream may wait up to 20 seconds.
                    stream.ReadTimeout = 20000;
                    stream.WriteTimeout = 20000;

                    if (stream.CanWrite && stream.CanRead)
                    {
                        // Send the data to the TCP Server (DestinationServer)   

                        stream.Write(Packet, 0, GetDataLength() + 17);
                        // Only one Read follows, so IsValid sees whatever has arrived by that
                        // call.
                        Thread.Sleep(TimeOutBetweenSendAndRecive);
                        // The reply replaces Packet, so the request frame is gone; IsValid and
                        // GetError now read the reply.
                        Packet = new byte[Client.ReceiveBufferSize];
                        //Reads the NetworkStream into a byte buffer.
                        stream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));

                        // GP_CommandExecuteSuccessfully finishes this person; GP_PacketAcknowledge
                        // leads to the template frames.
                        if (IsValid() && GetError() == (byte)GP_Return.GP_CommandExecuteSuccessfully)
                        {
                            item.Result = GP_Return.GP_SUCCESS;
                            continue;
                        }
                        else if (IsValid() && GetError() == (byte)GP_Return.GP_PacketAcknowledge)
                        {
                            // Each template frame is built in the reply buffer now held by Packet;
                            // bytes 0-404 are all rewritten, so nothing from the reply ends up in
                            // the frame.
                            for (int i = 0; i < fNum; i++)
                            {
                                SetCommand((byte)COMMCommand.CC_SetPersonInfo);
                                // With duplicate checking, confirmation frames (odd i) get 0x42
                                // and first templates 0x2; without it every frame gets 0x42.
                                if (DuplicateCheckFinger == true)
                                {
                                    if (i % 2 != 0)
                                        SetConditionBits(0x42);
                                    else
                                        SetConditionBits(0x2);
                                }
                                else
                                    SetConditionBits(0x42);
                                // SetDatawithChkSum overwrites this with the length 388, since 388
                                // > 128 sets byte 14 to 0xFF.
                                SetFrameNumber(0);
                                SetDestinationID(DevID);
                                SetExtraData(fNum);
                                // Sends the 384 template bytes plus a 4-byte sum of them; the 2
                                // checksum bytes stored at 384-385 are not copied. The frame is
                                // 388 + 17 = 405 bytes.
                                SetDatawithChkSum(array[i].Template, 388);
                                // Template frames carry GP_CommandExecuteSuccessfully in the error
                                // byte.
                                SetErrFlag((byte)GP_Return.GP_CommandExecuteSuccessfully);
                                Make_Packet();
                                stream.Write(Packet, 0, GetDataLength() + 17);
                                Thread.Sleep(TimeOutBetweenSendAndRecive);
                                Packet = new byte[Client.ReceiveBufferSize];
                                stream.Read(Packet, 0, Convert.ToInt32(Client.ReceiveBufferSize));
                                // A rejected frame records its code, but the loop goes on with the
                                // next template.
                                if (!IsValid() || (GetError() != (byte)GP_Return.GP_PacketAcknowledge && !(GetError() == ((byte)GP_Return.GP_CommandExecuteSuccessfully))))
                                {
                                    item.Result = (GP_Return)GetError();
                                }
                                else
                                {
                                    Thread.Sleep(50);
                                }
                            }

                            // The person's result becomes the error byte of the last reply,
                            // replacing any code recorded inside the loop.
                            item.Result = (GP_Return)GetError();
                            continue;
                        }
                        else
                        {
                            // Any other reply, valid or not, stores the raw byte 9 as the result.
                            item.Result = (GP_Return)GetError();
                        }
                    }
                    else
                    {
                        item.Result = GP_Return.GP_ERR_Unknown;
                        continue;
                    }

                    Thread.Sleep(50);
                    n++;
                }

                // Reached after every person is processed; failures show only in item.Result.
                ResultCode = GP_Return.GP_SUCCESS;
                return true;
            }
            catch (Exception ex)
            {
                // This read error is turned into a success with an empty exception, so the call
                // returns true.
                if (ex.Message.Contains("Unable to read data from the transport connection: A connection attempt"))
                {
                    exception = new Exception();
                    ResultCode = GP_Return.GP_SUCCESS;
                    return true;
                }
                exception = ex;
                return false;
            }
            finally
            {
                // You must close the TCP Client Otherwise exception will come!
                Client.Close();
                if (networkStream != null)
                    networkStream.Close();
            }
        }

        /// <summary>
        /// Truncated integer percentage: 3 of 8 gives 37. AllCount 0 raises DivideByZeroException,
        /// which the catch turns into 0.
        /// </summary>
        public static int ProgressUnit(int DoneCount, int AllCount)
        {
            try
            {
                return DoneCount * 100 / AllCount;
            }
            catch (Exception)
            {

                return 0;
            }
        }
        #endregion
    }
}
