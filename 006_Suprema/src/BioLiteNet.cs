/*
 * Connects a fingerprint access-control terminal's native SDK (BSSDK) with the application's
 * settings objects and SQL database. Device configuration and system-info blocks are marshalled
 * from unmanaged memory into BEConfigDataBLN and BESysInfoDataBLN, copied field by field into a
 * BLNsettingsList, and written back the same way after edits. User headers (BEUserHdr) and a
 * shared 1536-byte template buffer carry users between device and database.
 * ValidateBLNUserHDRToCommon and ValidateBLNCommonListToUserHDR convert those headers to and from
 * CommonUserProperties. Device-facing operations connect, act, retry failed SDK calls after a
 * one-second pause, then close the connection and clear GlobalVariabl.IsSuprema1DevicesBusy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AccessControlViewModel.SupremaStructures;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices;
using AccessControlCommon;
using AccessControlViewModel;
using static AccessControlEnums.Enums;
using DAL;
using System.Data;
namespace Suprema
{
    /// <summary>
    /// An instance keeps mutable state between calls: the last config block read, two system-info
    /// blocks, a template buffer and an unmanaged pointer. The methods reuse this state, so one
    /// call can overwrite what an earlier call left there.
    /// </summary>
    public class BioLiteNet
    {
        /// <summary>
        /// Each finger takes two of these in the template buffers, so 2 × 384 = 768 bytes per
        /// finger. The download code sums the second 384-byte half of each finger block to build a
        /// byte checksum.
        /// </summary>
        public const Int32 TEMPLATE_SIZE = 384;  /* one template size = 384 (48 * 8 bytes = 384) */
        /// <summary>
        /// Holds the config block most recently unpacked by ReadUdpConfig,
        /// ReadConfig_BEConfigDataBLN, NormalizeCardSettings or SetSettingsToDevice. Each of them
        /// reads a fresh copy from the device before using it, and the last two edit it and write
        /// it back. The field shares its type's name, so in an expression BEConfigDataBLN means
        /// this instance while typeof(BEConfigDataBLN) means the type.
        /// </summary>
        BEConfigDataBLN BEConfigDataBLN = new BEConfigDataBLN();
        /// <summary>
        /// Only ReadUdpConfig fills this block. The handle-based read path uses m_SysInfoBLN
        /// instead.
        /// </summary>
        BESysInfoDataBLN BESysInfoDataBLN = new BESysInfoDataBLN();
        /// <summary>
        /// System-info block filled by ReadConfig_BESysInfoDataBLN when reading over an open
        /// handle.
        /// </summary>
        BESysInfoDataBLN m_SysInfoBLN = new BESysInfoDataBLN();			/* device system informations */
        /// <summary>
        /// Scratch buffer for up to two fingers' templates (768 bytes each), passed to
        /// BS_EnrollUserBEPlus and BS_GetUserBEPlus. Each user operation clears or replaces it
        /// before use, so its contents only hold for the current call.
        /// </summary>
        byte[] m_TemplateData = null;
        /// <summary>
        /// Unmanaged buffer pointer reused by GetAllUserBasicInfo, EnrolUserFromDeviceToDevice and
        /// GetUsersBasicInfo for user headers. GetBioLitenetUsersFromDevice declares a local of the
        /// same name instead.
        /// </summary>
        IntPtr userInfo = IntPtr.Zero;
        public BioLiteNet()
        {
            // Sized for two fingers at 768 bytes each, which is the same as 384 × 4. Every
            // 768-byte copy in this class depends on exactly this length.
            m_TemplateData = new byte[1536]; /* 384 * 4 = 1536 */
        }

        /// <summary>
        /// Reads the device's system-info block and then its config block over UDP, addressed by
        /// BLNsettings.DevAddress and BLNsettings.ID rather than an open TCP handle. Returns false
        /// on either SDK error or any exception; by then BLNsettings may already hold the
        /// system-info part. m_Handle is passed by ref but not changed here.
        /// </summary>
        public bool ReadUdpConfig(ref int m_Handle, ref BLNsettingsList BLNsettings)
        {
            try
            {
                int nReadSize = 0;
                // Unmanaged buffer sized to the marshalled layout of BESysInfoDataBLN. The SDK
                // fills it, PtrToStructure copies it into the managed field, and the buffer is
                // freed on both the success and the failure path.
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(BESysInfoDataBLN));
                // Code 113 selects the block that is then unpacked as BESysInfoDataBLN. nReadSize
                // receives the size reported by the SDK and is reset to 0 before the second read.
                int result = BSSDK.BS_ReadConfigUDP(m_Handle, BLNsettings.DevAddress, BLNsettings.ID, 113, ref nReadSize, ptr);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Marshal.FreeHGlobal(ptr);
                    return false;
                }
                // The unpacked copy goes into the BESysInfoDataBLN field, so m_SysInfoBLN is not
                // touched by this method.
                BESysInfoDataBLN = (BESysInfoDataBLN)Marshal.PtrToStructure(ptr, typeof(BESysInfoDataBLN));
                Marshal.FreeHGlobal(ptr);

                //set device system info
                for (int i = 0; i <= 4; i++)
                {
                    // Formats bytes 0 to 4 as two-digit uppercase hex, each followed by a colon,
                    // then adds byte 5 without one. Bytes {0x0A,0x1B,0x2C,0x3D,0x4E,0x5F} become
                    // "0A:1B:2C:3D:4E:5F". The text is appended with +=, so it extends whatever
                    // MacAddress held on entry.
                    BLNsettings.MacAddress += BESysInfoDataBLN.macAddr[i].ToString("X2") + ":";
                }
                BLNsettings.MacAddress += BESysInfoDataBLN.macAddr[5].ToString("X2");
                // The version and name byte arrays are decoded as ASCII without trimming, so any
                // trailing NUL padding from the fixed-size fields stays in these strings.
                // ReadConfig_BESysInfoDataBLN trims it.
                BLNsettings.FWVersion = Encoding.ASCII.GetString(BESysInfoDataBLN.firmwareVer);
                BLNsettings.BoardVersion = Encoding.ASCII.GetString(BESysInfoDataBLN.boardVer);
                // The device block supplies no kernel version, so the constant "0" is stored here,
                // as in ReadConfig_BESysInfoDataBLN.
                BLNsettings.KernelVersion = "0";
                BLNsettings.Language = BESysInfoDataBLN.language;
                BLNsettings.ProductNamee = Encoding.ASCII.GetString(BESysInfoDataBLN.productName);
                /* Read configuration from device*/
                nReadSize = 0;
                // Second unmanaged buffer, for the config block read with code 112. It is sized
                // from the type rather than the field, which gives the same marshalled size.
                IntPtr ptr1 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BEConfigDataBLN)));
                result = BSSDK.BS_ReadConfigUDP(m_Handle, BLNsettings.DevAddress, BLNsettings.ID, 112, ref nReadSize, ptr1);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Marshal.FreeHGlobal(ptr1);
                    return false;
                }
                // Overwrites the shared config field with this device's block. Later reads by
                // ReadConfig_BEConfigDataBLN or SetSettingsToDevice replace it again.
                BEConfigDataBLN = (BEConfigDataBLN)Marshal.PtrToStructure(ptr1, typeof(BEConfigDataBLN));
                Marshal.FreeHGlobal(ptr1);


                // On this path only the network flags, addresses and port are copied from the
                // config. ReadConfig_BEConfigDataBLN does the full field-by-field copy.
                BLNsettings.useDHCP = BEConfigDataBLN.useDHCP;
                BLNsettings.UseServer = BEConfigDataBLN.useServer;
                BLNsettings.synchTime = BEConfigDataBLN.synchTime;
                // IPAddress(long) takes the octets from the 32-bit value's bytes in memory order,
                // so on a little-endian host ipAddr 0x0101A8C0 prints as 192.168.1.1. The object
                // is then reused as a converter: its Address property is reassigned for gateway,
                // subnet mask and server IP. The device's own IP text is not stored on this path.
                IPAddress ip = new IPAddress(BEConfigDataBLN.ipAddr);


                ip.Address = BEConfigDataBLN.gateway;
                BLNsettings.gateway = ip.ToString();
                if (BLNsettings.gateway == null) BLNsettings.gateway = "0.0.0.0";
                ip.Address = BEConfigDataBLN.subnetMask;
                BLNsettings.SubnetMask = ip.ToString();
                if (BLNsettings.SubnetMask == null) BLNsettings.SubnetMask = "0.0.0.0";
                ip.Address = BEConfigDataBLN.serverIpAddr;
                BLNsettings.ServerIP = ip.ToString();
                if (BLNsettings.ServerIP == null) BLNsettings.ServerIP = "0.0.0.0";
                BLNsettings.Port = BEConfigDataBLN.port;
                // The connection limit is not read from the device. It is fixed at 1 here and in
                // the other read methods.
                BLNsettings.MaxConn = 1;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ReadUdpConfig", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Reads the config block (code 112) over an open handle and copies every field into
        /// BioLiteSettingsList. The LED/buzzer table, entrance limits and TNA keys are expanded
        /// into lists and flags, which SetSettingsToDevice folds back. Returns false on SDK failure
        /// or exception; a failure after the read can leave the settings object partly filled.
        /// Callers retry it once after a one-second pause.
        /// </summary>
        public bool ReadConfig_BEConfigDataBLN(int Handle, ref BLNsettingsList BioLiteSettingsList)
        {
            try
            {
                int nReadSize = 0;
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(BEConfigDataBLN));
                int result = BSSDK.BS_ReadConfig(Handle, 112, ref nReadSize, ptr);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Marshal.FreeHGlobal(ptr);
                    return false;
                }
                // Overwrites the shared field, so after this call BEConfigDataBLN mirrors the
                // device as it was at this read.
                BEConfigDataBLN = (BEConfigDataBLN)Marshal.PtrToStructure(ptr, typeof(BEConfigDataBLN));
                Marshal.FreeHGlobal(ptr);

                #region (Backend structure)
                // Fields are copied one to one from the device structure, with no validation or
                // range check at this step.
                BioLiteSettingsList.autoInSchedule = BEConfigDataBLN.autoInSchedule;
                BioLiteSettingsList.autoOutSchedule = BEConfigDataBLN.autoOutSchedule;
                BioLiteSettingsList.backlightMode = BEConfigDataBLN.backlightMode;
                BioLiteSettingsList.bypassGroupId = BEConfigDataBLN.bypassGroupId;
                BioLiteSettingsList.cardIdBitOrder = BEConfigDataBLN.cardIdBitOrder;
                BioLiteSettingsList.cardIdByteOrder = BEConfigDataBLN.cardIdByteOrder;
                BioLiteSettingsList.cardIdFormatType = BEConfigDataBLN.cardIdFormatType;
                BioLiteSettingsList.checksum = BEConfigDataBLN.checksum;
                BioLiteSettingsList.commandCard = BEConfigDataBLN.commandCard;
                BioLiteSettingsList.commandCardReserved = BEConfigDataBLN.commandCardReserved;
                BioLiteSettingsList.defaultAG = BEConfigDataBLN.defaultAG;
                // DevAddress receives the raw 32-bit IP value, while IP further down gets the
                // dotted text form of the same field.
                BioLiteSettingsList.DevAddress = BEConfigDataBLN.ipAddr;
                BioLiteSettingsList.doorConfig = BEConfigDataBLN.doorConfig;
                BioLiteSettingsList.dualModeOption = BEConfigDataBLN.dualModeOption;
                BioLiteSettingsList.entranceLimitReserved = BEConfigDataBLN.entranceLimitReserved;
                BioLiteSettingsList.entryLimitInterval = BEConfigDataBLN.entryLimitInterval;
                BioLiteSettingsList.FakeDetection = BEConfigDataBLN.fakeDetection;
                BioLiteSettingsList.FastMode = BEConfigDataBLN.fastMode;

                BioLiteSettingsList.Fingerprint_Timeout = BEConfigDataBLN.timeout;
                // templateType is narrowed to a byte. GetSettingsFromDevice then branches on 0, 1,
                // 2 or any other value to record the template operation in the database.
                BioLiteSettingsList.TemplateType = (byte)BEConfigDataBLN.templateType;


                // Each address is converted through a new IPAddress built from the stored 32-bit
                // value, using the same memory-order octets. Gateway bytes C0 A8 01 FE in memory
                // give 192.168.1.254.
                IPAddress ip = new IPAddress(BEConfigDataBLN.gateway);
                BioLiteSettingsList.gateway = ip.ToString();
                if (BioLiteSettingsList.gateway == null) BioLiteSettingsList.gateway = "0.0.0.0";
                ip = new IPAddress(BEConfigDataBLN.ipAddr);
                BioLiteSettingsList.IP = ip.ToString();
                if (BioLiteSettingsList.IP == null) BioLiteSettingsList.IP = "0.0.0.0";
                BioLiteSettingsList.headerReserved = BEConfigDataBLN.headerReserved;
                BioLiteSettingsList.identificationMode = BEConfigDataBLN.identificationMode;
                BioLiteSettingsList.hostID = BEConfigDataBLN.hostID;
                BioLiteSettingsList.identificationModeSchedule = BEConfigDataBLN.identificationModeSchedule;

                BioLiteSettingsList.ImageQuality = BEConfigDataBLN.imageQuality;

                BioLiteSettingsList.inputConfig = BEConfigDataBLN.inputConfig;
                BioLiteSettingsList.ipReserved = BEConfigDataBLN.ipReserved;
                BioLiteSettingsList.isFireAlarm = BEConfigDataBLN.isFireAlarm;
                BioLiteSettingsList.isLocked = BEConfigDataBLN.isLocked;
                BioLiteSettingsList.LED_Reserved3 = BEConfigDataBLN.reserved3;
                BioLiteSettingsList.LED_reserved4 = BEConfigDataBLN.reserved4;
                // The list is rebuilt from scratch, so entries from an earlier read are discarded.
                // It ends with exactly 50 entries in event order.
                BioLiteSettingsList.SoundScreenSettings = new List<BLN_SoundScreen>();
                for (int i = 0; i < 50; i++)
                {
                    // Entry i gets event id (BLN_LED_Events)i plus the i-th LED pattern and the
                    // i-th buzzer pattern. Each pattern has three steps, and arg, high and low are
                    // read per step index j from 0 to 2.
                    BLN_SoundScreen tmp = new BLN_SoundScreen()
                    {
                        eventID = (BLN_LED_Events)i,
                        LEDcolor = new List<BLN_Led_Colors>(),

                    };
                    for (int j = 0; j < 3; j++)
                    {
                        // LED step colours are the ledPattern arg values cast to the colour enum.
                        // A value with no matching enum member is kept as a raw number of that
                        // enum type.
                        tmp.LEDcolor.Add((BLN_Led_Colors)BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].arg[j]);
                    }
                    tmp.Buzzer = new List<BLN_Sound_Frequency>();
                    for (int j = 0; j < 3; j++)
                    {
                        tmp.Buzzer.Add((BLN_Sound_Frequency)BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].arg[j]);
                    }
                    tmp.Buzzer_OnTimeout = new List<ushort>();
                    for (int j = 0; j < 3; j++)
                    {

                        // Timings are signed shorts in the device structure and are converted here
                        // with ConvertShortToUshort. SetSettingsToDevice applies
                        // ConvertUShortToshort on the way back, so a timing only comes back
                        // unchanged after a read and a write if the two helpers are inverses.
                        tmp.Buzzer_OnTimeout.Add(SomeUsefullFunctions.ConvertShortToUshort(BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].high[j]));
                    }

                    tmp.Buzzer_OffTimeout = new List<ushort>();
                    for (int j = 0; j < 3; j++)
                    {
                        tmp.Buzzer_OffTimeout.Add(SomeUsefullFunctions.ConvertShortToUshort(BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].low[j]));
                    }
                    tmp.LED_OnTimeout = new List<ushort>();
                    for (int j = 0; j < 3; j++)
                    {
                        tmp.LED_OnTimeout.Add(SomeUsefullFunctions.ConvertShortToUshort(BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].high[j]));
                    }
                    tmp.LED_OffTimeout = new List<ushort>();
                    for (int j = 0; j < 3; j++)
                    {
                        tmp.LED_OffTimeout.Add(SomeUsefullFunctions.ConvertShortToUshort(BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].low[j]));
                    }
                    // Repeat counts are copied unchanged for both the LED pattern and the buzzer
                    // pattern.
                    tmp.Led_Repeat = BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].repeat;
                    tmp.Buzzer_Repeat = BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].repeat;
                    BioLiteSettingsList.SoundScreenSettings.Add(tmp);
                }

                BioLiteSettingsList.magicNo = BEConfigDataBLN.magicNo;
                BioLiteSettingsList.MatchTimeout = BEConfigDataBLN.matchTimeout;
                BioLiteSettingsList.MaxConn = 1;
                // The four limit slots are copied as stored. SetSettingsToDevice packs active
                // limits into the leading slots, so slot k here pairs with the k-th flag that the
                // switch below turns on.
                BioLiteSettingsList.maxEntry = BEConfigDataBLN.maxEntry;
                BioLiteSettingsList.minEntryInterval = BEConfigDataBLN.minEntryInterval;
                BioLiteSettingsList.mtuSize = BEConfigDataBLN.mtuSize;
                BioLiteSettingsList.numOfCommandCard = BEConfigDataBLN.numOfCommandCard;
                BioLiteSettingsList.numOfEntranceLimit = BEConfigDataBLN.numOfEntranceLimit;
                // Turns the count into the first n flags of EntranceLimit_IsActive:
                // numOfEntranceLimit 2 gives {true, true, false, false}. A count outside 0..4
                // matches no case and leaves the four flags as they were. The array must already
                // exist with at least four elements.
                switch (BEConfigDataBLN.numOfEntranceLimit)
                {
                    case 0:
                        BioLiteSettingsList.EntranceLimit_IsActive[0] = false;
                        BioLiteSettingsList.EntranceLimit_IsActive[1] = false;
                        BioLiteSettingsList.EntranceLimit_IsActive[2] = false;
                        BioLiteSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 1:
                        BioLiteSettingsList.EntranceLimit_IsActive[0] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[1] = false;
                        BioLiteSettingsList.EntranceLimit_IsActive[2] = false;
                        BioLiteSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 2:
                        BioLiteSettingsList.EntranceLimit_IsActive[0] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[1] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[2] = false;
                        BioLiteSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 3:
                        BioLiteSettingsList.EntranceLimit_IsActive[0] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[1] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[2] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 4:
                        BioLiteSettingsList.EntranceLimit_IsActive[0] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[1] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[2] = true;
                        BioLiteSettingsList.EntranceLimit_IsActive[3] = true;
                        break;
                }
                BioLiteSettingsList.opDualMode = BEConfigDataBLN.opDualMode;
                BioLiteSettingsList.opMode = BEConfigDataBLN.opMode;
                BioLiteSettingsList.opModePerUser = BEConfigDataBLN.opModePerUser;
                BioLiteSettingsList.opModeSchedule = BEConfigDataBLN.opModeSchedule;
                BioLiteSettingsList.opReserved1 = BEConfigDataBLN.opReserved1;
                BioLiteSettingsList.opReserved2 = BEConfigDataBLN.opReserved2;
                BioLiteSettingsList.outputConfig = BEConfigDataBLN.outputConfig;
                BioLiteSettingsList.padding = BEConfigDataBLN.padding;
                BioLiteSettingsList.Port = BEConfigDataBLN.port;

                BioLiteSettingsList.reserved2 = BEConfigDataBLN.reserved2;
                BioLiteSettingsList.secureIO = BEConfigDataBLN.secureIO;
                BioLiteSettingsList.SecurityLevel = BEConfigDataBLN.securityLevel;
                BioLiteSettingsList.serialBaudrate = BEConfigDataBLN.serialBaudrate;

                BioLiteSettingsList.serialMode = BEConfigDataBLN.serialMode;
                BioLiteSettingsList.serialReserved1 = BEConfigDataBLN.serialReserved1;
                BioLiteSettingsList.serialReserved2 = BEConfigDataBLN.serialReserved2;
                ip = new IPAddress(BEConfigDataBLN.serverIpAddr);
                BioLiteSettingsList.ServerIP = ip.ToString();
                if (BioLiteSettingsList.ServerIP == null) BioLiteSettingsList.ServerIP = "0.0.0.0";
                // Port is assigned a second time and also copied to ServerPort, so both properties
                // carry the same config port value.
                BioLiteSettingsList.Port = BEConfigDataBLN.port;
                BioLiteSettingsList.ServerPort = BEConfigDataBLN.port;
                BioLiteSettingsList.slaveID = BEConfigDataBLN.slaveID;
                BioLiteSettingsList.slaveIDEx = BEConfigDataBLN.slaveIDEx;
                BioLiteSettingsList.slaveType = BEConfigDataBLN.slaveType;
                BioLiteSettingsList.soundMode = BEConfigDataBLN.soundMode;
                ip = new IPAddress(BEConfigDataBLN.subnetMask);
                BioLiteSettingsList.SubnetMask = ip.ToString();
                if (BioLiteSettingsList.SubnetMask == null) BioLiteSettingsList.SubnetMask = "0.0.0.0";
                BioLiteSettingsList.support100BaseT = BEConfigDataBLN.support100BaseT;
                BioLiteSettingsList.synchTime = BEConfigDataBLN.synchTime;
                BioLiteSettingsList.tnaChange = BEConfigDataBLN.tnaChange;
                BioLiteSettingsList.timestamp = BEConfigDataBLN.timestamp;
                BioLiteSettingsList.tnaMode = BEConfigDataBLN.tnaMode;
                BioLiteSettingsList.tnaReserved = BEConfigDataBLN.tnaReserved;
                BioLiteSettingsList.useCheckDuplicate = BEConfigDataBLN.useCheckDuplicate;
                BioLiteSettingsList.useDHCP = BEConfigDataBLN.useDHCP;
                BioLiteSettingsList.userReserved = BEConfigDataBLN.userReserved;
                BioLiteSettingsList.UseServer = BEConfigDataBLN.useServer;
                BioLiteSettingsList.useServerMatching = BEConfigDataBLN.useServerMatching;
                BioLiteSettingsList.useWiegandCardBypass = BEConfigDataBLN.useWiegandCardBypass;
                BioLiteSettingsList.useWiegandInput = BEConfigDataBLN.useWiegandInput;
                BioLiteSettingsList.useWiegandOutput = BEConfigDataBLN.useWiegandOutput;
                BioLiteSettingsList.version = BEConfigDataBLN.version;
                BioLiteSettingsList.wiegandConfig = BEConfigDataBLN.wiegandConfig;
                BioLiteSettingsList.wiegandIdType = BEConfigDataBLN.wiegandIdType;
                BioLiteSettingsList.wiegandMode = BEConfigDataBLN.wiegandMode;
                BioLiteSettingsList.wiegandReaderID = BEConfigDataBLN.wiegandReaderID;
                BioLiteSettingsList.wiegandReserved = BEConfigDataBLN.wiegandReserved;
                // Sixteen TNA key entries are rebuilt. Key i takes enum value i, its enabled and
                // relay bytes map non-zero to true, and its label is the i-th 16-byte slice of
                // eventStr.
                BioLiteSettingsList.TNAKeysSettings = new List<BLNTNAsettings>();
                for (int i = 0; i < 16; i++)
                {
                    BLNTNAsettings tmp = new BLNTNAsettings();
                    tmp.Key = (BLNTNAkeysName)i;
                    tmp.IsKeyEnabled = BEConfigDataBLN.tnaEventConfig.enabled[i] == 0 ? false : true;
                    // Each label slot is 16 bytes of UTF-16, so it holds at most 8 characters. A
                    // slot holding "In" followed by zero bytes decodes to "In" plus six NULs, and
                    // TrimEnd strips those.
                    tmp.KeyLable = Encoding.Unicode.GetString(BEConfigDataBLN.tnaEventConfig.eventStr, i * 16, 16).TrimEnd('\0');
                    tmp.UseRelay = BEConfigDataBLN.tnaEventConfig.useRelay[i] == 0 ? false : true;
                    BioLiteSettingsList.TNAKeysSettings.Add(tmp);
                }

                // Time schedules are in a separate extended structure and are attached in a second
                // pass. This pass relies on the list above having 16 entries in index order.
                for (int i = 0; i < 16; i++)
                {
                    BioLiteSettingsList.TNAKeysSettings[i].TimeSchadule = BEConfigDataBLN.tnaEventExConfig.timeSchedule[i];
                }
                // fixedTnaIndex comes from the same extended TNA structure as the schedules.
                BioLiteSettingsList.fixedTnaIndex = BEConfigDataBLN.tnaEventExConfig.fixedTnaIndex;



                #endregion


                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ReadConfig_BEConfigDataBLN", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Reads the system-info block (code 113) over an open handle into m_SysInfoBLN. It fills
        /// the board, product and firmware strings with trailing NULs trimmed, plus the MAC text,
        /// the language, a fixed kernel version "0" and MaxConn 1. Returns false on SDK failure or
        /// exception.
        /// </summary>
        public bool ReadConfig_BESysInfoDataBLN(int Handle, ref BLNsettingsList BioLiteSettingsList)
        {
            try
            {
                int nReadSize = 0;
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(m_SysInfoBLN));
                int result = BSSDK.BS_ReadConfig(Handle, 113, ref nReadSize, ptr);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Marshal.FreeHGlobal(ptr);
                    return false;
                }
                m_SysInfoBLN = (BESysInfoDataBLN)Marshal.PtrToStructure(ptr, typeof(BESysInfoDataBLN));
                Marshal.FreeHGlobal(ptr);
                BioLiteSettingsList.BoardVersion = Encoding.ASCII.GetString(m_SysInfoBLN.boardVer).TrimEnd('\0');
                BioLiteSettingsList.ProductNamee = Encoding.ASCII.GetString(m_SysInfoBLN.productName).TrimEnd('\0');
                BioLiteSettingsList.FWVersion = Encoding.ASCII.GetString(m_SysInfoBLN.firmwareVer).TrimEnd('\0');
                // Same colon-separated uppercase hex format as ReadUdpConfig, appended to the
                // existing MacAddress value.
                for (int i = 0; i <= 4; i++)
                {
                    BioLiteSettingsList.MacAddress += m_SysInfoBLN.macAddr[i].ToString("X2") + ":";
                }
                BioLiteSettingsList.MacAddress += m_SysInfoBLN.macAddr[5].ToString("X2");
                BioLiteSettingsList.KernelVersion = "0";
                BioLiteSettingsList.Language = m_SysInfoBLN.language;
                BioLiteSettingsList.MaxConn = 1;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ReadConfig_BESysInfoDataBLN", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }



        /// <summary>
        /// Reads configuration and system info from a device found on the network by opening a raw
        /// socket to BioLiteSettingsList.IP and Port, without going through ConnectionManager.
        /// ResultCode tells the caller which step failed. Every return path clears
        /// IsSuprema1DevicesBusy, and the explicit failure and success returns after a successful
        /// open also close the socket.
        /// </summary>
        public bool GetSettingsFromDeviceDuringSearch(ref BLNsettingsList BioLiteSettingsList, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int Handle = -1;

                try
                {
                    // Ping with 10 is a quick reachability check before any socket is opened. Both
                    // a false result and an exception from the ping report DeviceNotAccessible.
                    if (!DAL.SomUseFullFunctions.Ping(BioLiteSettingsList.IP, 10))
                    {
                        ResultCode = (ushort)ServerResultCode.DeviceNotAccessible;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetSettingsFromDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)ServerResultCode.DeviceNotAccessible;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // Up to three connection attempts, with a one-second pause before each retry. Only
                // after the third failure does the method report CanNotConnectToDevice.
                if (BSSDK.BS_OpenSocket(BioLiteSettingsList.IP, BioLiteSettingsList.Port, ref Handle) != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_OpenSocket(BioLiteSettingsList.IP, BioLiteSettingsList.Port, ref Handle) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_OpenSocket(BioLiteSettingsList.IP, BioLiteSettingsList.Port, ref Handle) != (int)BSErr.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)ServerResultCode.CanNotConnectToDevice;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                }
                UInt32 DevID = 0;
                Int32 DevIDLen = 0;
                // The ID the device reports is stored in the settings object and then set back on
                // the handle, so the session uses the device's own ID. The return code of
                // BS_GetDeviceID is not examined.
                BSSDK.BS_GetDeviceID(Handle, ref DevID, ref DevIDLen);
                BioLiteSettingsList.ID = DevID;
                int result = BSSDK.BS_SetDeviceID(Handle, BioLiteSettingsList.ID, DevIDLen);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)ServerResultCode.CanNotSetDeviceID;
                    BSSDK.BS_CloseSocket(Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                //approving operation
                BSSDK.BS_Disable(Handle, 30);

                // The device is disabled with the argument 30 before reading, and each explicit
                // failure return below re-enables it before closing the socket. Config is read
                // before system info. Each read gets one retry after a one-second pause, and
                // failure of both attempts of either read reports CanNotReadDeviceInfo.
                if (!ReadConfig_BEConfigDataBLN(Handle, ref BioLiteSettingsList))
                {
                    Thread.Sleep(1000);
                    if (!ReadConfig_BEConfigDataBLN(Handle, ref BioLiteSettingsList))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotReadDeviceInfo;
                        BSSDK.BS_Enable(Handle);
                        BSSDK.BS_CloseSocket(Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!ReadConfig_BESysInfoDataBLN(Handle, ref BioLiteSettingsList))
                {
                    Thread.Sleep(1000);
                    if (!ReadConfig_BESysInfoDataBLN(Handle, ref BioLiteSettingsList))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotReadDeviceInfo;
                        BSSDK.BS_Enable(Handle);
                        BSSDK.BS_CloseSocket(Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // The success path sets the result, re-enables the device, closes the socket and
                // clears the busy flag, in that order.
                ResultCode = (ushort)ServerResultCode.Successfull;
                BSSDK.BS_Enable(Handle);
                BSSDK.BS_CloseSocket(Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetSettingsFromDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                ResultCode = (ushort)ServerResultCode.UnwnownError;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        /// <summary>
        /// Full settings read for a registered device. It looks the device up by ID, connects
        /// through ConnectionManager, and reads the clock, config and system info. It then records
        /// the template type in the database and aligns the card-ID format on the device with what
        /// the product name implies. ResultCode names the failing step, and each explicit failure
        /// after connecting closes the connection and clears the busy flag.
        /// </summary>
        public bool GetSettingsFromDevice(ref BLNsettingsList BioLiteSettingsList, ref ushort ResultCode)
        {
            try
            {

                uint DeviceID = BioLiteSettingsList.ID;
                // Only devices already in GlobalVariabl.DeviceList are accepted. An unknown ID
                // returns WrongDataFormat before the busy flag is raised or any connection is
                // made.
                Device_DB dev = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (dev == null)
                {
                    ResultCode = (ushort)ServerResultCode.WrongDataFormat;
                    return false;
                }
                // The busy flag is raised before connecting. ConnectToDevice (timeout argument 30)
                // fills Handle and, on failure, sets its own ResultCode, which this method passes
                // on unchanged.
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int Handle = -1;
                //connect to device
                if (!ConnectionManager.ConnectToDevice(BioLiteSettingsList.ID, 30, ref Handle, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                //get time from device
                int nTime = 0;
                // The device time is read with one retry. The raw integer is converted to a local
                // DateTime by ConvertSupremaToLocalTime, and an exception from that conversion is
                // reported as CanNotGetTimeFromDevice.
                if (BSSDK.BS_GetTime(Handle, ref nTime) != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetTime(Handle, ref nTime) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotGetTimeFromDevice;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                DateTime NewDate = new DateTime();
                try
                {
                    DateAndTimeFunctions functions = new DateAndTimeFunctions();
                    functions.ConvertSupremaToLocalTime(nTime, ref NewDate);
                    BioLiteSettingsList.DateTime = NewDate;
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetSettingsFromDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)ServerResultCode.CanNotGetTimeFromDevice;
                    ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                //reading device settings
                if (!ReadConfig_BEConfigDataBLN(Handle, ref BioLiteSettingsList))
                {
                    Thread.Sleep(1000);
                    if (!ReadConfig_BEConfigDataBLN(Handle, ref BioLiteSettingsList))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotReadDeviceInfo;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!ReadConfig_BESysInfoDataBLN(Handle, ref BioLiteSettingsList))
                {
                    Thread.Sleep(1000);
                    if (!ReadConfig_BESysInfoDataBLN(Handle, ref BioLiteSettingsList))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotReadDeviceInfo;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // Records in the database which template operation matches the device's template
                // type. 0, 1 and 2 (commented Normal, Pro, Ansi) map to their own operations, and
                // every other value maps to SetNpiteWierganTemplate. A failed write reports
                // CanNotInsertInDB.
                switch (BioLiteSettingsList.TemplateType)
                {
                    case 0://Normal
                        {
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            if (!sqlUpdate.SetDeviceTemplateOperationIntoDB(BioLiteSettingsList.ID, (int)DeviceOperationType.SetNpitePNormalTemplate, true))
                            {
                                ResultCode = (ushort)ServerResultCode.CanNotInsertInDB;
                                ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }
                        break;
                    case 1://Pro
                        {
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            if (!sqlUpdate.SetDeviceTemplateOperationIntoDB(BioLiteSettingsList.ID, (int)DeviceOperationType.SetNpitePROTemplate, true))
                            {
                                ResultCode = (ushort)ServerResultCode.CanNotInsertInDB;
                                ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }
                        break;
                    case 2://Ansi
                        {
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            if (!sqlUpdate.SetDeviceTemplateOperationIntoDB(BioLiteSettingsList.ID, (int)DeviceOperationType.SetNpiteAnsiTemplate, true))
                            {
                                ResultCode = (ushort)ServerResultCode.CanNotInsertInDB;
                                ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }
                        break;
                    default:
                        {
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            if (!sqlUpdate.SetDeviceTemplateOperationIntoDB(BioLiteSettingsList.ID, (int)DeviceOperationType.SetNpiteWierganTemplate, true))
                            {
                                ResultCode = (ushort)ServerResultCode.CanNotInsertInDB;
                                ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }
                        break;
                }


                // All three bytes start at 10. GetDeviceCardTypeFromDeviceModel receives them by
                // ref, together with the product name, and sets the card type and ID formatting
                // expected for this model.
                byte cardIdBitOrder = 10;
                byte cardIdByteOrder = 10;
                byte cardIdFormatType = 10;
                AccessControlEnums.Enums.CardType DevCardType = CardType.NotExits;
                SomeUsefullFunctions.GetDeviceCardTypeFromDeviceModel(AccessControlEnums.Enums.DeviceType.BioLiteNet, BioLiteSettingsList.ProductNamee, ref DevCardType, ref cardIdBitOrder, ref cardIdByteOrder, ref cardIdFormatType);
                // When the card type derived from the model differs from the stored device record,
                // the database record is updated through a field object that sets CardType and
                // CardType_Flag.
                if (dev.CardType != DevCardType)
                {
                    DeviceDBSettingsField Field = new DeviceDBSettingsField() { CardType = DevCardType, CardType_Flag = true };
                    SQLUpdatee sqlUpdate = new SQLUpdatee();
                    if (!sqlUpdate.UpdateDeviceSettingsFieldWhereID(BioLiteSettingsList.ID, Field, true))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotInsertInDB;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // If the device's bit order, byte order or format type differs from the
                // model-derived value, NormalizeCardSettings rewrites those three fields on the
                // device. The settings object is then updated to match, so the caller sees what
                // the device now holds. A byte order of 0 against a derived 1 triggers the write
                // even when the other two match.
                if (BioLiteSettingsList.cardIdBitOrder != cardIdBitOrder ||
                    BioLiteSettingsList.cardIdByteOrder != cardIdByteOrder ||
                    BioLiteSettingsList.cardIdFormatType != cardIdFormatType)
                {
                    if (!NormalizeCardSettings(Handle, BioLiteSettingsList.ID, cardIdByteOrder, cardIdBitOrder, cardIdFormatType))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotWriteOnDevice;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                    BioLiteSettingsList.cardIdBitOrder = (int)cardIdBitOrder;
                    BioLiteSettingsList.cardIdByteOrder = (int)cardIdByteOrder;
                    BioLiteSettingsList.cardIdFormatType = (int)cardIdFormatType;
                }
                ResultCode = (ushort)ServerResultCode.Successfull;
                ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetSettingsFromDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                ResultCode = (ushort)ServerResultCode.UnwnownError;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }

        /// <summary>
        /// Rewrites only the card-ID format type, byte order and bit order in the device config. It
        /// reads the current block (code 112), changes those three fields, and writes the whole
        /// block back with one retry after a second, so every other setting stays as read. DeviceID
        /// is not used in the body.
        /// </summary>
        public bool NormalizeCardSettings(int m_Handle, uint DeviceID, byte ByteOrder, byte Bitorder, byte formatType)
        {
            try
            {
                int nReadSize = 0;
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(BEConfigDataBLN));
                int result = BSSDK.BS_ReadConfig(m_Handle, 112, ref nReadSize, ptr);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Marshal.FreeHGlobal(ptr);
                    return false;
                }
                BEConfigDataBLN = (BEConfigDataBLN)Marshal.PtrToStructure(ptr, typeof(BEConfigDataBLN));
                Marshal.FreeHGlobal(ptr);
                DeviceDBSettingsField field = new DeviceDBSettingsField();
                BEConfigDataBLN.cardIdFormatType = formatType;
                BEConfigDataBLN.cardIdByteOrder = ByteOrder;
                BEConfigDataBLN.cardIdBitOrder = Bitorder;
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(BEConfigDataBLN));
                Marshal.StructureToPtr(BEConfigDataBLN, ptr, true);
                // The write length is the marshalled size of the structure, the same size used to
                // allocate the buffer.
                nReadSize = Marshal.SizeOf(typeof(BEConfigDataBLN));
                if (BSSDK.BS_WriteConfig(m_Handle, 112, nReadSize, ptr) != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_WriteConfig(m_Handle, 112, nReadSize, ptr) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(ptr);
                        return false;
                    }
                }
                Marshal.FreeHGlobal(ptr);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ReadConfig_BEConfigDataBLN", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Converts one device user header into CommonUserProperties. When the user already exists
        /// in the database, it compares the header with the stored row and records differences in
        /// StatusInDataBase and StatusInDataBaseDetail. Fields the header lacks get fixed defaults
        /// such as an empty name, an empty department and zeroed arrays. Returns false when reading
        /// the user's biometric data fails or an exception occurs; a user missing from the database
        /// gets NotExists and true.
        /// </summary>
        public bool ValidateBLNUserHDRToCommon(BEUserHdr BLNUserHDR, UserBioMetricFlag DeviceTemplateType, CardType DeviceCardType, ref CommonUserProperties BLNUserCommonStructor)
        {
            try
            {
                // userID and the bypass flag come straight from the header. Timed anti-passback
                // and the status mask have no header source and are set to 0.
                BLNUserCommonStructor.UserID = (UInt64)(BLNUserHDR.userID);
                BLNUserCommonStructor.bypassCard = BLNUserHDR.cardFlag;
                BLNUserCommonStructor.timedAntiPassback = 0;
                BLNUserCommonStructor.statusMask = 0;
                BLNUserCommonStructor.startDateTime = Convert.ToInt64(BLNUserHDR.startTime);
                // The device security level is mapped to the common scale by
                // GetCommonSecurityLevel. ValidateBLNCommonListToUserHDR calls the reverse
                // mapping.
                BLNUserCommonStructor.securityLevel = (UInt16)SecurityLevel.GetCommonSecurityLevel(AccessControlEnums.Enums.DeviceType.BioLiteNet, BLNUserHDR.securityLevel);

                // Builds a comma list of 15 values whose first entry is always the literal 0; the
                // rest are reserved2[1..14]. Header values {5, 3, 0, …} give "0,3,0,…". Array.Copy
                // needs reserved2 to hold at least 15 elements.
                int[] result = new int[15];
                Array.Clear(result, 0, 15);
                Array.Copy(BLNUserHDR.reserved2, 0, result, 0, 15);
                string Reserved2 = "0";
                for (int i = 1; i <= 14; i++)
                {
                    Reserved2 += "," + result[i].ToString();
                }
                BLNUserCommonStructor.Reserved2 = Reserved2;
                byte[] Reserved1 = new byte[2];
                Array.Clear(Reserved1, 0, 2);
                BLNUserCommonStructor.Reserved1 = Reserved1;
                // reserved becomes ten zeros: "0" followed by nine ",0" for i = 2..10.
                string Reserved;
                Reserved = "";
                Reserved = Convert.ToString(0);
                for (int i = 2; i <= 10; i++)
                {
                    Reserved += ",0";
                }
                BLNUserCommonStructor.reserved = Reserved;
                // The password bytes are decoded as ASCII with trailing NULs removed, then stored
                // AES-encrypted through EncryptionLayer. The database comparison further down is
                // made against this encrypted text.
                string Password = Encoding.ASCII.GetString(BLNUserHDR.password).TrimEnd('\0');
                var crEn = new EncryptionLayer.Encryption();
                BLNUserCommonStructor.password = crEn.AES_Encrypt(Password);


                // PasswordFaceST receives the 32-byte SHA-256 of the plain password's ASCII bytes,
                // written by BS_EncryptSHA256 into the preallocated array. An empty password
                // hashes zero bytes.
                var ascii = new ASCIIEncoding();
                byte[] bytedata = ascii.GetBytes(Password);
                BLNUserCommonStructor.PasswordFaceST = new byte[32];
                BSSDK.BS_EncryptSHA256(bytedata, bytedata.Length, BLNUserCommonStructor.PasswordFaceST);

                // Maps the device opMode to the common authMode. ValidateBLNCommonListToUserHDR
                // uses the inverse table, so 1021 → 21 → 1021 round-trips. An unknown opMode falls
                // to 0, which maps back to 135, the same as an explicit 135.
                switch (BLNUserHDR.opMode)
                {
                    case 135:
                        BLNUserCommonStructor.authMode = 0;
                        break;
                    case 1020:
                        BLNUserCommonStructor.authMode = 19;
                        break;
                    case 1021:
                        BLNUserCommonStructor.authMode = 21;
                        break;
                    case 1022:
                        BLNUserCommonStructor.authMode = 20;
                        break;
                    case 1023:
                        BLNUserCommonStructor.authMode = 18;
                        break;
                    case 1024:
                        BLNUserCommonStructor.authMode = 1;
                        break;
                    default:
                        BLNUserCommonStructor.authMode = 0;
                        break;
                }
                BLNUserCommonStructor.name = "";
                // adminLevel is narrowed with Convert.ToByte. A header value above 255 throws, and
                // the method returns false through the outer catch.
                BLNUserCommonStructor.adminLevel = Convert.ToByte(BLNUserHDR.adminLevel);
                BLNUserCommonStructor.AccessRelay_Toosun = 1;
                BLNUserCommonStructor.accessGroupMask = BLNUserHDR.accessGroupMask;
                // Face-related fields have no counterpart in this header, so they get empty arrays
                // of five and a type of 0.
                BLNUserCommonStructor.NumOfFace = new UInt16[5];
                BLNUserCommonStructor.NumOfFaceType = 0;
                BLNUserCommonStructor.NumOfUpdatedFace = new UInt16[5];
                BLNUserCommonStructor.NumOfFinger = BLNUserHDR.numOfFinger;
                // Only the two duress bytes from the header are copied into a ten-byte mask,
                // leaving bytes 2..9 zero. The duress comparison further down decodes this whole
                // array.
                byte[] DuressMask = new byte[10];
                Array.Clear(DuressMask, 0, 10);
                Array.Copy(BLNUserHDR.isDuress, 0, DuressMask, 0, 2);
                BLNUserCommonStructor.DuressMask = DuressMask;
                BLNUserCommonStructor.headerVersion = 0;
                BLNUserCommonStructor.FP7000card = "";
                byte[] FingerType = new byte[10];
                Array.Clear(FingerType, 0, 10);
                BLNUserCommonStructor.FingerType = FingerType;

                // FingerID_Toosun reuses the user ID.
                BLNUserCommonStructor.FingerID_Toosun = (UInt64)BLNUserHDR.userID;
                BLNUserCommonStructor.expireDateTime = Convert.ToInt64(BLNUserHDR.expiryTime);
                BLNUserCommonStructor.Dualmode_BLN = BLNUserHDR.dualMode;
                BLNUserCommonStructor.disabled = (Int16)Convert.ToByte(BLNUserHDR.disabled);
                BLNUserCommonStructor.department = "";
                BLNUserCommonStructor.CommandCardFlag_BLN = BLNUserHDR.commandCardFlag;
                BLNUserCommonStructor.CardversionOrVersion = (int)BLNUserHDR.cardVersion;
                BLNUserCommonStructor.cards = new List<UserBiometricData.Card>();
                // A card is listed only when cardID is non-zero. Card_CustomID is first set from
                // cardFlag in the initializer and then replaced by cardCustomID, so the final
                // value is cardCustomID.
                if (BLNUserHDR.cardID != 0)
                {
                    UserBiometricData.Card cr = new UserBiometricData.Card()
                    {
                        Brand = AccessControlEnums.Enums.DeviceBrandFlag.BioLiteNet,
                        CardID = (UInt64)BLNUserHDR.cardID,
                        Card_CustomID = (UInt32)BLNUserHDR.cardFlag,
                        RegisterDate = DateTime.Now
                    };
                    cr.Card_CustomID = (UInt32)BLNUserHDR.cardCustomID;
                    cr.CardType = DeviceCardType;
                    BLNUserCommonStructor.cards.Add(cr);
                }
                BLNUserCommonStructor.authLimitCount = 0;
                // Copies numOfFinger checksums into a ten-element array. A numOfFinger larger than
                // either array makes Array.Copy throw, and the outer catch returns false.
                UInt16[] FingerCheckSum = new UInt16[10];
                Array.Clear(FingerCheckSum, 0, 10);
                Array.Copy(BLNUserHDR.fingerChecksum, 0, FingerCheckSum, 0, BLNUserHDR.numOfFinger);
                BLNUserCommonStructor.FingerCheckSum = FingerCheckSum;
                SQLSelectt sqlSelect = new SQLSelectt();
                DataTable dt = new DataTable();
                // The database row for this user decides the status. No rows means NotExists.
                // Otherwise each row starts as Exist, and each mismatching field sets its detail
                // flag and lowers the status to ExistButWithDiffValues. A later row resets the
                // status to Exist before its own checks.
                sqlSelect.GetUserPropertiesFromTblUsers((UInt64)BLNUserHDR.userID, ref dt);
                if (dt.Rows.Count == 0)
                {
                    BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.NotExists;
                }
                else
                {
                    BLNUserCommonStructor.StatusInDataBaseDetail = new UserStatusDetail();
                    foreach (DataRow dr in dt.Rows)
                    {
                        BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.Exist;
                        if (Convert.ToByte(dr["AdminLevel"]) != BLNUserCommonStructor.adminLevel)
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        if (Convert.ToUInt16(dr["authMode"]) != BLNUserCommonStructor.authMode)
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.AuthModeIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        if (Convert.ToInt16(dr["disabled"]) != BLNUserCommonStructor.disabled)
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.disabledIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        if (Convert.ToInt64(dr["startDateTime"]) != BLNUserCommonStructor.startDateTime)
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.startDateTimeIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        if (Convert.ToInt64(dr["expireDateTime"]) != BLNUserCommonStructor.expireDateTime)
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.expireDateTimeIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        // The password is compared as encrypted text, so it only matches when
                        // AES_Encrypt gives the same text for the same input as when the row was
                        // written.
                        if ((Convert.ToString(dr["PassWord_String"]) != null) &&
                            (Convert.ToString(dr["PassWord_String"]) != BLNUserCommonStructor.password))
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.Pasword_FaceSTtypeIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        if (Convert.ToUInt16(dr["authLimitCount"]) != BLNUserCommonStructor.authLimitCount)
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.authLimitCountIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        // Duress masks are compared by decoding both byte arrays as UTF-8 strings.
                        // A stored value of a different length, such as 2 bytes against these 10,
                        // counts as different.
                        if (!Object.Equals(Encoding.UTF8.GetString((byte[])(dr["duressMask"])), Encoding.UTF8.GetString(BLNUserCommonStructor.DuressMask)))
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.duressMaskIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }



                        SQLSelectt sqlSelectt = new SQLSelectt();
                        UserBiometricData dataBiometricData = new UserBiometricData();
                        // Loads the user's stored biometric data with the selector 65. A failure
                        // here returns false from the whole conversion even though the header
                        // fields are already filled.
                        if (!sqlSelectt.GetBioMetricDataOfOneUserFromDB((UInt64)BLNUserHDR.userID, 65, ref dataBiometricData))
                        {
                            return false;
                        }

                        // The finger count is checked against the stored list for the device's
                        // template type. A mismatch under UserBioMetricFlag.Suprema sets
                        // FingerID_ToosunIsDiff, and under Ansi or Iso sets NumOfFingersIsDiff.
                        // Any other template type is treated as a mismatch.
                        switch (DeviceTemplateType)
                        {
                            case UserBioMetricFlag.Suprema:
                                if (dataBiometricData.Infos.SupremaFinger.Count != BLNUserHDR.numOfFinger)
                                {
                                    BLNUserCommonStructor.StatusInDataBaseDetail.FingerID_ToosunIsDiff = true;
                                    BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                                }
                                break;
                            case UserBioMetricFlag.Ansi:
                                if (dataBiometricData.Infos.AnsiFinger.Count != BLNUserHDR.numOfFinger)
                                {
                                    BLNUserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                    BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                                }
                                break;
                            case UserBioMetricFlag.Iso:
                                if (dataBiometricData.Infos.ISOFinger.Count != BLNUserHDR.numOfFinger)
                                {
                                    BLNUserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                    BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                                }
                                break;
                            default:
                                BLNUserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                                break;
                        }
                        if (BLNUserCommonStructor.cards == null)
                            BLNUserCommonStructor.cards = new List<UserBiometricData.Card>();
                        // First, the number of stored cards of this device's card type must equal
                        // the header's card count (0 or 1). If it does, each header card must have
                        // a stored match by type and ID. Normal_26 ignores stored cards whose
                        // Brand is IRev8Plus, Normal_34 does not, and NotExits and
                        // Smart_MifareASCII skip the per-card check.
                        int CountOfCurrentCard = dataBiometricData.Cards.FindAll(x => x.CardType == DeviceCardType).Count;
                        if (BLNUserCommonStructor.cards.Count != CountOfCurrentCard)
                        {
                            BLNUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                        }
                        else if (BLNUserCommonStructor.cards.Count == CountOfCurrentCard)
                        {
                            switch (DeviceCardType)
                            {
                                case CardType.NotExits:
                                    break;
                                case CardType.Normal_26:
                                    foreach (var item in BLNUserCommonStructor.cards)
                                    {
                                        var res = dataBiometricData.Cards.FindAll(x => x.Brand != DeviceBrandFlag.IRev8Plus && x.CardType == CardType.Normal_26 && x.CardID == item.CardID);
                                        if (res != null && res.Count == 0)
                                        {
                                            BLNUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                                        }
                                    }
                                    break;
                                case CardType.Normal_34:
                                    foreach (var item in BLNUserCommonStructor.cards)
                                    {
                                        var res = dataBiometricData.Cards.FindAll(x => x.CardType == CardType.Normal_34 && x.CardID == item.CardID);
                                        if (res != null && res.Count == 0)
                                        {
                                            BLNUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            BLNUserCommonStructor.StatusInDataBase = (int)UserStatusInDatabase.ExistButWithDiffValues;
                                        }
                                    }
                                    break;
                                case CardType.Smart_MifareASCII:
                                    break;
                            }

                        }
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ValidateBLNUserHDRToCommon", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Builds a device user header from CommonUserProperties, the reverse of
        /// ValidateBLNUserHDRToCommon. Fields not assigned here keep the defaults of a new
        /// BEUserHdr. Overflowing times fall back to fixed values instead of failing, while other
        /// conversion errors return false.
        /// </summary>
        public bool ValidateBLNCommonListToUserHDR(CommonUserProperties BLNUserCommonStructor, ref BEUserHdr UserHDR)
        {
            try
            {
                BEUserHdr BLNUserHDR = new BEUserHdr();
                //accessGroupMask
                BLNUserHDR.accessGroupMask = BLNUserCommonStructor.accessGroupMask;

                //adminLevel                                                        
                switch (BLNUserCommonStructor.adminLevel)
                {
                    // Only 1 is kept as an admin level; 0 and every other value become 0.
                    case 1:
                        BLNUserHDR.adminLevel = 1;
                        break;
                    case 0:
                        BLNUserHDR.adminLevel = 0;
                        break;
                    default:
                        BLNUserHDR.adminLevel = 0;
                        break;
                }
                //opMode
                switch (BLNUserCommonStructor.authMode)
                {
                    // Inverse of the opMode table in ValidateBLNUserHDRToCommon: 19→1020, 21→1021,
                    // 20→1022, 18→1023, 1→1024, and 0 or any other authMode→135.
                    case 19:
                        BLNUserHDR.opMode = 1020;
                        break;
                    case 21:
                        BLNUserHDR.opMode = 1021;
                        break;
                    case 20:
                        BLNUserHDR.opMode = 1022;
                        break;
                    case 18:
                        BLNUserHDR.opMode = 1023;
                        break;
                    case 1:
                        BLNUserHDR.opMode = 1024;
                        break;
                    case 0:
                        BLNUserHDR.opMode = 135;
                        break;
                    default:
                        BLNUserHDR.opMode = 135;
                        break;
                }
                //disabled
                BLNUserHDR.disabled = Convert.ToInt32(BLNUserCommonStructor.disabled);
                //duressMask
                byte[] temp = new byte[2];
                Array.Clear(temp, 0, 2);
                // Only the first two bytes of the ten-byte common DuressMask go into the header's
                // two duress flags. A mask shorter than 2 bytes makes Array.Copy throw, and the
                // method returns false.
                Array.Copy(BLNUserCommonStructor.DuressMask, 0, temp, 0, 2);
                BLNUserHDR.isDuress = temp;
                //expiryTime
                try
                {
                    // expireDateTime is 64-bit. A value outside the Int32 range throws
                    // OverflowException, which is logged and replaced by int.MaxValue, so
                    // 3000000000 becomes 2147483647.
                    BLNUserHDR.expiryTime = Convert.ToInt32(BLNUserCommonStructor.expireDateTime);
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ValidateBLNCommonListToUserHDR", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                    BLNUserHDR.expiryTime = int.MaxValue;
                }
                // A version of 0 is replaced by 19 for both version and cardVersion. cardVersion
                // also goes through Convert.ToByte, so a value over 255 throws and the outer catch
                // returns false.
                BLNUserHDR.version = ((BLNUserCommonStructor.CardversionOrVersion == 0) ? 19 : BLNUserCommonStructor.CardversionOrVersion);//19
                // UserID is narrowed to 32 bits. An ID above UInt32.MaxValue throws, and the
                // method returns false.
                BLNUserHDR.userID = Convert.ToUInt32(BLNUserCommonStructor.UserID);
                BLNUserHDR.numOfFinger = BLNUserCommonStructor.NumOfFinger;
                EncryptionLayer.Encryption crEn = new EncryptionLayer.Encryption();
                // The stored password is AES-decrypted. A null result becomes an empty string, so
                // the byte copy below copies nothing.
                var t6 = crEn.AES_Decrypt(BLNUserCommonStructor.password);
                if (t6 == null) t6 = "";
                byte[] password = new byte[16];
                BLNUserHDR.password = new byte[16];
                Array.Clear(password, 0, 16);
                try
                {
                    password = Encoding.UTF8.GetBytes(t6);
                    // Copies t6.Length bytes of the UTF-8 encoding into the 16-byte field. For
                    // non-ASCII text only a prefix is copied: "é" is 2 bytes but copies 1. A
                    // password longer than 16 characters makes Array.Copy throw before copying;
                    // the inner catch logs it, and the header keeps its zeroed 16-byte field.
                    Array.Copy(password, 0, BLNUserHDR.password, 0, t6.Length);
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ValidateBLNCommonListToUserHDR", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                }
                //reserved2

                string Reserved2 = BLNUserCommonStructor.Reserved2;
                // Reserved2 is parsed back from the comma list made by ValidateBLNUserHDRToCommon,
                // so "0,3,0" fills reserved2[0..2] and leaves the rest 0. A non-numeric entry
                // makes int.Parse throw, more than 15 entries make Array.Copy throw, and a null
                // string throws on Split. All three end in the outer catch with a false return.
                string[] Reserved2Array = Reserved2.Split(',');
                int[] reserved2 = new int[15];
                int[] intArr = Array.ConvertAll<string, int>(Reserved2Array, str => int.Parse(str));
                Array.Copy(intArr, 0, reserved2, 0, intArr.Length);
                BLNUserHDR.reserved2 = reserved2;

                //securityLevel
                BLNUserCommonStructor.securityLevel = (UInt16)SecurityLevel.GetDevicePrivateSecurityLevelFromCommon(AccessControlEnums.Enums.DeviceType.BioLiteNet, BLNUserCommonStructor.securityLevel);

                BLNUserHDR.cardVersion = Convert.ToByte((BLNUserCommonStructor.CardversionOrVersion == 0) ? 19 : BLNUserCommonStructor.CardversionOrVersion);  //19

                try
                {
                    // A startDateTime outside the Int32 range is logged and becomes 0.
                    BLNUserHDR.startTime = Convert.ToInt32(BLNUserCommonStructor.startDateTime);
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ValidateBLNCommonListToUserHDR", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                    BLNUserHDR.startTime = 0;
                }
                BLNUserHDR.commandCardFlag = BLNUserCommonStructor.CommandCardFlag_BLN;
                BLNUserHDR.dualMode = BLNUserCommonStructor.Dualmode_BLN;

                // UserHDR is replaced only here, after every field has been set, so on a false
                // return the caller's header is left unchanged.
                UserHDR = BLNUserHDR;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "ValidateBLNCommonListToUserHDR", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Enrolls one database user on the device behind m_Handle. It loads the user's row and
        /// biometric data, picks up to two fingers of the device's template type, and converts the
        /// row to a BEUserHdr. It then fills the card fields and sends header and template buffer
        /// with BS_EnrollUserBEPlus. SuccessEnroledFinger is reset to 0 at the start, and the
        /// finally block clears the busy flag and forces a garbage collection on every exit.
        /// </summary>
        public bool EnrollUserToDevice(int m_Handle, UserBioMetricFlag DeviceTemplateType, CardType DeviceCardType, uint UserID, ref byte SuccessEnroledFinger, ref ushort ResultCode)
        {
            try
            {
                SuccessEnroledFinger = 0;
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                SQLSelectt sqlSelect = new SQLSelectt();
                DataTable dt = new DataTable();
                // A failed query and a query with no rows both report CanNotGetUserInfoFromDB,
                // each with its own log message. The table is disposed before returning.
                if (!sqlSelect.GetUserPropertiesFromTblUsers((UInt64)UserID, ref dt))
                {
                    if (dt != null)
                    {
                        dt.Dispose();
                    }
                    ResultCode = (ushort)ServerResultCode.CanNotGetUserInfoFromDB;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", new Exception("The method sqlSelect.GetUserPropertiesFromTblUsers() returned with error."), "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                if (dt == null || dt.Rows.Count == 0)
                {
                    if (dt != null)
                    {
                        dt.Dispose();
                    }
                    ResultCode = (ushort)ServerResultCode.CanNotGetUserInfoFromDB;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", new Exception("User ID not exists in database."), "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                BEUserHdr UserHDR = new BEUserHdr();
                CommonUserProperties dr = new CommonUserProperties();
                // Every path through the loop body returns, so only the first row of the result is
                // used.
                foreach (DataRow drr in dt.Rows)
                {
                    dr.accessGroupMask = Convert.ToUInt32(drr["accessGroupMask"]);
                    dr.AccessRelay_Toosun = (short)Convert.ToInt16(drr["AccessRelay_Toosun"]);
                    // An admin level above 1 is stored as 0, which matches the header conversion
                    // that only keeps 1.
                    dr.adminLevel = (Convert.ToByte(drr["adminLevel"]) > 1) ? (byte)0 : Convert.ToByte(drr["adminLevel"]);
                    dr.authLimitCount = Convert.ToUInt16(drr["authLimitCount"]);
                    dr.authMode = Convert.ToUInt16(drr["authMode"]);
                    dr.CardFlag_BLN = Convert.ToByte(drr["CardFlag_BLN"]);
                    dr.CardversionOrVersion = Convert.ToInt32(drr["version"]);
                    dr.CommandCardFlag_BLN = Convert.ToByte(drr["CommandCardFlag_BLN"]);
                    SQLSelectt sqlSelectt = new SQLSelectt();
                    // The department name is looked up from the PartID column. The header built
                    // below has no department field.
                    dr.department = sqlSelectt.FindPartNameFromPartID_ToTransferToDevice(Convert.ToInt32(drr["PartID"]));
                    dr.disabled = Convert.ToInt16(drr["disabled"]);
                    dr.Dualmode_BLN = Convert.ToInt32(drr["Dualmode_BLN"]);
                    // Byte-array columns are cast directly. A DBNull value in one of them throws
                    // InvalidCastException, and the outer catch returns false.
                    dr.DuressMask = (byte[])drr["DuressMask"];
                    dr.expireDateTime = Convert.ToInt64(drr["expireDateTime"]);
                    dr.FingerID_Toosun = (UInt64)Convert.ToUInt32(drr["User_ID"]);
                    dr.FingerType = new byte[10];
                    dr.FP7000card = Convert.ToString(drr["User_FPcard"]);
                    dr.headerVersion = Convert.ToUInt16(drr["headerVersion"]);
                    dr.name = Convert.ToString(drr["Name"]);
                    dr.NumOfFace = new UInt16[5];
                    dr.password = Convert.ToString(drr["password_string"]);
                    dr.PasswordFaceST = (byte[])drr["Pasword_FaceSTtype"];
                    dr.reserved = Convert.ToString(drr["reserved"]);
                    dr.Reserved1 = (byte[])drr["Reserved1"];
                    dr.Reserved2 = Convert.ToString(drr["Reserved2"]);
                    dr.securityLevel = Convert.ToUInt16(drr["securityLevel"]);
                    dr.startDateTime = Convert.ToInt64(drr["startDateTime"]);
                    // The status fields get ExistButWithDiffValues and an empty detail object. The
                    // header conversion below does not read them.
                    dr.StatusInDataBase = Convert.ToInt32(UserStatusInDatabase.ExistButWithDiffValues);
                    dr.StatusInDataBaseDetail = new UserStatusDetail();
                    dr.statusMask = Convert.ToUInt16(drr["statusMask"]);
                    dr.timedAntiPassback = Convert.ToUInt16(drr["timedAntiPassback"]);
                    dr.UserID = Convert.ToUInt64(drr["User_ID"]);
                    // get user biometric data from database
                    UserBioMetricFlag biometricFlag = UserBioMetricFlag.NotExists;
                    // The device's card type selects an extra biometric flag: card26bit,
                    // card34bit, or none for the other types. That flag's numeric value is added
                    // to the template type's value, and the sum is the selector passed to
                    // GetBioMetricDataOfOneUserFromDB.
                    switch (DeviceCardType)
                    {
                        case CardType.NotExits:
                            break;
                        case CardType.Normal_26:
                            biometricFlag = UserBioMetricFlag.card26bit;
                            break;
                        case CardType.Normal_34:
                            biometricFlag = UserBioMetricFlag.card34bit;
                            break;
                        case CardType.Smart_MifareASCII:
                            break;
                    }
                    UserBiometricData dataBiometricData = new UserBiometricData();
                    if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(dr.UserID, (int)((int)DeviceTemplateType + (int)biometricFlag), ref dataBiometricData))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotReadUserbiometricInfoFromDB;
                        ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                        return false;

                    }
                    dr.cards = new List<UserBiometricData.Card>();
                    switch (DeviceTemplateType)
                    {
                        case UserBioMetricFlag.Suprema:
                            // At most two fingers are sent. NumOfFinger is min(count, 2), the
                            // first two checksums fill the two-slot array (the loop stops after
                            // index 1), and each template is copied as 768 bytes at offsets 0 and
                            // 768. With three stored fingers, the third is dropped. Each stored
                            // template must hold at least 768 bytes or Array.Copy throws.
                            dr.NumOfFinger = (ushort)((dataBiometricData.SupremaFingers.Count > 2) ? 2 : dataBiometricData.SupremaFingers.Count);
                            UserHDR.fingerChecksum = new ushort[2];
                            Array.Clear(UserHDR.fingerChecksum, 0, 2);
                            for (int i = 0; i < dataBiometricData.SupremaFingers.Count; i++)
                            {
                                UserHDR.fingerChecksum[i] = Convert.ToUInt16(dataBiometricData.SupremaFingers[i].Checksum);
                                if (i == 1) break;
                            }
                            // Cleared first so unused space after the copied fingers is zero; with
                            // one finger, bytes 768–1535 stay zero.
                            Array.Clear(m_TemplateData, 0, 1536);
                            int index = 0;
                            int counter = 0;
                            for (int i = 0; i < dataBiometricData.SupremaFingers.Count; i++)
                            {
                                Array.Copy(dataBiometricData.SupremaFingers[i].Template, 0, m_TemplateData, index, 768);
                                index += 768;
                                counter++;
                                if (counter == 2)
                                    break;
                            }
                            break;
                        // The Ansi and Iso cases repeat the same two-finger packing, each from its
                        // own list.
                        case UserBioMetricFlag.Ansi:
                            dr.NumOfFinger = (ushort)((dataBiometricData.AnsiFingers.Count > 2) ? 2 : dataBiometricData.AnsiFingers.Count);
                            UserHDR.fingerChecksum = new ushort[2];
                            Array.Clear(UserHDR.fingerChecksum, 0, 2);
                            for (int i = 0; i < dataBiometricData.AnsiFingers.Count; i++)
                            {
                                UserHDR.fingerChecksum[i] = Convert.ToUInt16(dataBiometricData.AnsiFingers[i].Checksum);
                                if (i == 1) break;
                            }
                            Array.Clear(m_TemplateData, 0, 1536);
                            int index1 = 0;
                            int counter1 = 0;

                            for (int i = 0; i < dataBiometricData.AnsiFingers.Count; i++)
                            {
                                Array.Copy(dataBiometricData.AnsiFingers[i].Template, 0, m_TemplateData, index1, 768);
                                index1 += 768;
                                counter1++;
                                if (counter1 == 2)
                                    break;
                            }
                            break;
                        case UserBioMetricFlag.Iso:
                            dr.NumOfFinger = (ushort)((dataBiometricData.IsoFingers.Count > 2) ? 2 : dataBiometricData.IsoFingers.Count);
                            UserHDR.fingerChecksum = new ushort[2];
                            Array.Clear(UserHDR.fingerChecksum, 0, 2);
                            for (int i = 0; i < dataBiometricData.IsoFingers.Count; i++)
                            {
                                UserHDR.fingerChecksum[i] = Convert.ToUInt16(dataBiometricData.IsoFingers[i].Checksum);
                                if (i == 1) break;
                            }
                            Array.Clear(m_TemplateData, 0, 1536);
                            int index2 = 0;
                            int counter2 = 0;

                            for (int i = 0; i < dataBiometricData.IsoFingers.Count; i++)
                            {
                                Array.Copy(dataBiometricData.IsoFingers[i].Template, 0, m_TemplateData, index2, 768);
                                index2 += 768;
                                counter2++;
                                if (counter2 == 2)
                                    break;
                            }
                            break;
                        default:
                            // For any other template type, a new zeroed buffer replaces
                            // m_TemplateData and no fingers are declared.
                            m_TemplateData = new byte[1536];
                            dr.NumOfFinger = 0;
                            UserHDR.fingerChecksum = new ushort[2];
                            break;
                    }

                    // The header is rebuilt from the common properties, and the card fields below
                    // are set afterwards on the returned header.
                    if (!ValidateBLNCommonListToUserHDR(dr, ref UserHDR))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotValidateDataInProGramLayer;
                        ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", new Exception("The method ValidateBLNCommonListToUserHDR() returned with error."), "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                        return false;
                    }
                    //fill card number in device structure
                    if (dataBiometricData.Cards != null && dataBiometricData.Cards.Count > 0)
                    {
                        if (DeviceCardType == CardType.Normal_26)
                        {
                            // For 26-bit devices, cards whose Brand is IRev8Plus are dropped
                            // first. Only the first remaining card is written, because the header
                            // holds one card ID, one custom ID and one bypass flag. If every card
                            // was dropped, the card fields keep the defaults of the rebuilt
                            // header.
                            dataBiometricData.Cards.RemoveAll(x => x.Brand == AccessControlEnums.Enums.DeviceBrandFlag.IRev8Plus);
                        }
                        if (dataBiometricData.Cards.Count > 0)
                        {
                            // The casts cut CardID to 32 bits and Card_CustomID to one byte.
                            UserHDR.cardID = (uint)dataBiometricData.Cards[0].CardID;
                            UserHDR.cardCustomID = (byte)dataBiometricData.Cards[0].Card_CustomID;
                            UserHDR.cardFlag = (byte)((dataBiometricData.Cards[0].ByPass == true) ? 1 : 0);
                        }

                    }
                    else
                    {
                        UserHDR.cardID = 0;
                        UserHDR.cardFlag = 0;
                    }

                    // The header is marshalled into unmanaged memory sized to BEUserHdr. A
                    // marshalling failure frees the buffer and reports
                    // CanNotConvertStructureToPointer.
                    IntPtr ptrUser = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BEUserHdr)));
                    try
                    {
                        Marshal.StructureToPtr(UserHDR, ptrUser, true);
                    }
                    catch (Exception ex)
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotConvertStructureToPointer;
                        ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", ex, "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                        Marshal.FreeHGlobal(ptrUser);
                        return false;
                    }

                    try
                    {
                        int nRet = 0;
                        // The pointer is freed right after the SDK call and before the result is
                        // checked, so both outcomes release it. The template buffer is passed as a
                        // managed array.
                        nRet = BSSDK.BS_EnrollUserBEPlus(m_Handle, ptrUser, m_TemplateData);
                        Marshal.FreeHGlobal(ptrUser);
                        if (nRet != (int)BSErr.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)ServerResultCode.CanNotEroleInDevice;
                            ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", new Exception("The method BSSDK.BS_EnrollUserBEPlus() returned with error code: " + nRet.ToString()), "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                            return false;
                        }
                        // SuccessEnroledFinger is the finger count in the header that was sent,
                        // not a count returned by the device.
                        SuccessEnroledFinger = (byte)UserHDR.numOfFinger;
                        ResultCode = (ushort)ServerResultCode.Successfull;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", ex, "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                        return false;
                    }

                }
                dt.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrollUserToDevice", ex, "User ID: " + UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                // GC.Collect and WaitForPendingFinalizers run after every enrolment, successful or
                // not.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Lists every user header on the device and converts each one to CommonUserProperties,
        /// including the database comparison done by ValidateBLNUserHDRToCommon. UserHeader is
        /// cleared first, so on a false return it may be empty or partly filled. With zero users
        /// the method returns true and an empty list.
        /// </summary>
        public bool GetBioLitenetUsersFromDevice(int m_Handle, UserBioMetricFlag DevicetemplateType, CardType CardType, ref List<CommonUserProperties> UserHeader)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int result = -1;
                int NumOfUser = 0;
                int MaxNumOfUser = 0;
                UserHeader.Clear();
                //1-get number of registered user
                result = BSSDK.BS_GetUserDBInfo(m_Handle, ref NumOfUser, ref MaxNumOfUser);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (NumOfUser == 0)
                {
                    //not user on device
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return true;
                }
                //allocate memory buffer
                BEUserHdr[] users = new BEUserHdr[NumOfUser];
                // One contiguous unmanaged buffer holds NumOfUser headers. BS_GetAllUserInfoBEPlus
                // receives NumOfUser by ref, and the loop below uses the value it leaves there.
                IntPtr userInfo = Marshal.AllocHGlobal(NumOfUser * (Marshal.SizeOf(typeof(BEUserHdr))));
                result = BSSDK.BS_GetAllUserInfoBEPlus(m_Handle, userInfo, ref NumOfUser);
                // Besides success, a result of -306 is also accepted, and the returned headers are
                // processed.
                if (result != (int)BSErr.BS_SDK_SUCCESS && result != -306)
                {
                    Marshal.FreeHGlobal(userInfo);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                else
                {
                    for (int i = 0; i <= (NumOfUser - 1); i++)
                    {

                        CommonUserProperties zz = new CommonUserProperties();
                        // Header i is read at offset i × Marshal.SizeOf(BEUserHdr) from the start
                        // of the buffer; with a 100-byte layout, header 3 would start at byte 300.
                        users[i] = (BEUserHdr)Marshal.PtrToStructure(new IntPtr(userInfo.ToInt64() + i * Marshal.SizeOf(typeof(BEUserHdr))), typeof(BEUserHdr));
                        // The conversion result is not acted on. zz is added whether or not
                        // ValidateBLNUserHDRToCommon returned true, so a failed conversion adds a
                        // partly filled entry.
                        if (!ValidateBLNUserHDRToCommon(users[i], DevicetemplateType, CardType, ref zz))
                        {
                        }
                        UserHeader.Add(zz);
                    }
                    Marshal.FreeHGlobal(userInfo);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetBioLitenetUsersFromDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;

            }
        }

        /// <summary>
        /// Downloads one user from the device into the database. A user not yet stored gets the
        /// common row, fingers and cards inserted. For an existing user, OverWrite deletes the row
        /// and reinserts everything, MergeData replaces only this template type's fingers and
        /// merges the card, and both flags together return WrongGetBioMetricTemplateMode. An
        /// existing user with neither flag is left alone and success is reported. On every exit,
        /// the finally block starts a background thread that marks the UI user grid as stale.
        /// </summary>
        public bool GetUsersFingerTemplateAndOtherDetailFromDevice(UInt32 UserID, int m_Handle, string PartName, bool MergeData, bool OverWrite,
            uint DeviceID, UserBioMetricFlag DeviceTemplateType, CardType DeviceCardType, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                SQLSelectt sqlselect = new SQLSelectt();
                bool Exists = false;
                // IsUserIDExists reports existence through its ref argument. Its false return
                // means the lookup itself failed.
                if (!sqlselect.IsUserIDExists(UserID, ref Exists))
                {
                    ResultCode = (ushort)ServerResultCode.CanNotCheckTheUserIDExistsInDB;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (Exists == true)
                {
                    if (MergeData && OverWrite)
                    {
                        ResultCode = (ushort)ServerResultCode.WrongGetBioMetricTemplateMode;
                        return false;
                    }
                    else if (OverWrite)
                    {



                        SQLDelete sqlDelete = new SQLDelete();
                        // In overwrite mode the user row is deleted before the device is read, so
                        // a later device or insert failure leaves the user removed from the
                        // database.
                        if (!sqlDelete.DeleteUserFromTblUsers(UserID, true))
                        {
                            ResultCode = (ushort)ServerResultCode.CanNotDeleteUserEntryFromDb;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        Array.Clear(m_TemplateData, 0, 1536);
                        IntPtr UserBSFace_BLN = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BEUserHdr)));
                        int result = 0;
                        // BS_GetUserBEPlus fills the unmanaged header and writes up to two finger
                        // templates into the cleared m_TemplateData.
                        result = BSSDK.BS_GetUserBEPlus(m_Handle, UserID, UserBSFace_BLN, m_TemplateData);
                        if (result != (int)BSErr.BS_SDK_SUCCESS)
                        {
                            Marshal.FreeHGlobal(UserBSFace_BLN);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            ResultCode = (ushort)ServerResultCode.CanNotReadDataFromDevice;
                            return false;
                        }
                        // The header is copied out of unmanaged memory and the buffer is freed
                        // before conversion.
                        BEUserHdr m_UserBSFace_BLN = (BEUserHdr)Marshal.PtrToStructure(UserBSFace_BLN, typeof(BEUserHdr));
                        Marshal.FreeHGlobal(UserBSFace_BLN);
                        CommonUserProperties dr = new CommonUserProperties();
                        if (!ValidateBLNUserHDRToCommon(m_UserBSFace_BLN, DeviceTemplateType, DeviceCardType, ref dr))
                        {
                            ResultCode = (ushort)ServerResultCode.CanNotValidateDataInProGramLayer;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        // A non-empty PartName replaces the department, which
                        // ValidateBLNUserHDRToCommon leaves empty.
                        if (!string.IsNullOrEmpty(PartName))
                        {
                            dr.department = PartName;
                        }

                        SQLInsertt sqlInsert = new SQLInsertt();
                        // Inserts the common user row. The second argument is a fixed 0, and the
                        // final true is passed through to the insert helper.
                        if (!sqlInsert.InsertIntoTblUsersCommonData(dr.UserID, (UInt64)0, dr.FP7000card, dr.department, dr.name, dr.adminLevel, (int)dr.securityLevel, dr.accessGroupMask,
                        (int)dr.authMode, (int)dr.bypassCard, (int)dr.disabled, (UInt64)dr.CardcustomID, dr.startDateTime, dr.expireDateTime, dr.password, dr.PasswordFaceST, (int)dr.headerVersion, dr.reserved, (int)dr.authLimitCount, dr.DuressMask,
                            (int)dr.statusMask, (int)dr.timedAntiPassback, dr.CardversionOrVersion, (int)dr.CommandCardFlag_BLN, (int)dr.CardFlag_BLN, dr.OPmode_BLN, dr.Dualmode_BLN, dr.Reserved2, dr.Reserved1, dr.FingerID_Toosun, (int)dr.AccessRelay_Toosun, true))
                        {
                            ResultCode = (ushort)ServerResultCode.CanNotInsertInDB;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        int index = 0;

                        // For each finger in the header, the 768-byte block at offset i × 768 is
                        // stored as finger i + 1, with the header's checksum and duress byte.
                        // CheckSum is the byte sum of the block's second half (bytes 384–767); if
                        // those 384 bytes were all 2 it would be 768. A numOfFinger above 2 reads
                        // past the 1536-byte buffer and throws.
                        for (int i = 0; i <= (m_UserBSFace_BLN.numOfFinger - 1); i++)
                        {
                            byte[] fingerTemplateArr = new byte[768];
                            Array.Clear(fingerTemplateArr, 0, 768);
                            Array.Copy(m_TemplateData, index, fingerTemplateArr, 0, 768);

                            SQLInsertt sqlInsert1 = new SQLInsertt();
                            int Duress = 0;
                            Duress = m_UserBSFace_BLN.isDuress[i];
                            int CheckSum = 0;
                            byte[] Duplicate = new byte[TEMPLATE_SIZE];
                            Array.Copy(fingerTemplateArr, TEMPLATE_SIZE, Duplicate, 0, TEMPLATE_SIZE);
                            foreach (byte val in Duplicate)
                            {
                                CheckSum = CheckSum + val;
                            }


                            sqlInsert1.InsertUserFingersIntoDB(UserID, (i + 1), fingerTemplateArr, m_UserBSFace_BLN.fingerChecksum[i], Duress, 0, dr.securityLevel, 2, CheckSum, DeviceTemplateType);
                            // user id finger id
                            index += 768;
                        }

                        // Each header card is first removed from the card table by card ID (0 is
                        // passed as the user argument). The cards then get priorities 1, 2, … and
                        // are inserted as active for this user. A delete failure stops with
                        // CanNotDeleteCardFromUserIDAndCardID.
                        if (dr.cards != null && dr.cards.Count > 0)
                        {
                            int index1 = 1;
                            foreach (var item in dr.cards)
                            {
                                SQLDelete sqlDelete1 = new SQLDelete();
                                if (!sqlDelete1.DeleteFromTblUser_Cards(0, item.CardID))
                                {
                                    ResultCode = (ushort)ServerResultCode.CanNotDeleteCardFromUserIDAndCardID;
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }
                                item.Periority = (Byte)index1;
                                item.IsActive = true;
                                index1++;
                            }
                            SQLInsertt sqlInsert1 = new SQLInsertt();
                            UserBiometricData dd = new UserBiometricData() { Cards = dr.cards, UserID = dr.UserID };
                            if (!sqlInsert1.InsertIntoTBlUser_Cards(dd))
                            {
                                ResultCode = (ushort)ServerResultCode.CanNotInserCardNumberInDatabase;
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }
                    }
                    else if (MergeData)
                    {
                        SQLDelete sqlDelete = new SQLDelete();
                        // Merge mode deletes only the biometric data of this template type. The
                        // user row stays and is not refreshed from the device.
                        if (!sqlDelete.DeleteBioMetricDataOfUser(UserID, (int)DeviceTemplateType))
                        {
                            ResultCode = (ushort)ServerResultCode.CanNotDeleteBioMetricInfoFromDb;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        Array.Clear(m_TemplateData, 0, 1536);
                        IntPtr UserBSFace_BLN = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BEUserHdr)));
                        int result = 0;
                        result = BSSDK.BS_GetUserBEPlus(m_Handle, UserID, UserBSFace_BLN, m_TemplateData);
                        if (result != (int)BSErr.BS_SDK_SUCCESS)
                        {
                            Marshal.FreeHGlobal(UserBSFace_BLN);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            ResultCode = (ushort)ServerResultCode.CanNotReadDataFromDevice;
                            return false;
                        }
                        BEUserHdr m_UserBSFace_BLN = (BEUserHdr)Marshal.PtrToStructure(UserBSFace_BLN, typeof(BEUserHdr));
                        Marshal.FreeHGlobal(UserBSFace_BLN);

                        int index = 0;

                        for (int i = 0; i <= (m_UserBSFace_BLN.numOfFinger - 1); i++)
                        {
                            byte[] fingerTemplateArr = new byte[768];
                            Array.Clear(fingerTemplateArr, 0, 768);
                            Array.Copy(m_TemplateData, index, fingerTemplateArr, 0, 768);
                            SQLInsertt sqlInsert1 = new SQLInsertt();
                            int Duress = 0;
                            Duress = m_UserBSFace_BLN.isDuress[i];
                            int CheckSum = 0;
                            byte[] Duplicate = new byte[TEMPLATE_SIZE];
                            Array.Copy(fingerTemplateArr, TEMPLATE_SIZE, Duplicate, 0, TEMPLATE_SIZE);
                            foreach (byte val in Duplicate)
                            {
                                CheckSum = CheckSum + val;
                            }

                            // Unlike the other two branches, these finger rows use the header's
                            // own securityLevel, because merge mode does no common conversion.
                            sqlInsert1.InsertUserFingersIntoDB(UserID, (i + 1), fingerTemplateArr, m_UserBSFace_BLN.fingerChecksum[i], Duress, 0, m_UserBSFace_BLN.securityLevel, 2, CheckSum, DeviceTemplateType);
                            index += 768;
                        }
                        CommonUserProperties dr = new CommonUserProperties() { cards = new List<UserBiometricData.Card>(), UserID = UserID };
                        // A card is built from the header only when cardID is non-zero, with this
                        // device's card type and IsActive set.
                        if (m_UserBSFace_BLN.cardID != 0)
                        {

                            UserBiometricData.Card cr = new UserBiometricData.Card()
                            {
                                CardID = (UInt64)m_UserBSFace_BLN.cardID,
                                IsActive = true,
                                Card_CustomID = (UInt32)m_UserBSFace_BLN.cardCustomID,
                                CardType = DeviceCardType,
                                Brand = AccessControlEnums.Enums.DeviceBrandFlag.BioLiteNet,
                                RegisterDate = DateTime.Now
                            };
                            dr.cards.Add(cr);
                        }

                        if (dr.cards != null && dr.cards.Count > 0)
                        {


                            foreach (var item in dr.cards)
                            {

                                UInt64 tmpUID = 0;
                                SQLSelectt sqlSelectt1 = new SQLSelectt();
                                // If the card belongs to another user, DeleteFromTblUser_Cards is
                                // called with this user's ID and the card. If it already belongs
                                // to this user, it is skipped. Otherwise, and also after the
                                // delete, it is merged. A merge failure returns the code the
                                // helper produced.
                                sqlSelectt1.FindUserIDFromCardNO(item.CardID, ref tmpUID);
                                if (tmpUID > 0 && tmpUID != dr.UserID)
                                {
                                    SQLDelete sqlDelete1 = new SQLDelete();
                                    sqlDelete1.DeleteFromTblUser_Cards(dr.UserID, item.CardID);
                                }
                                else if (tmpUID > 0 && tmpUID == dr.UserID)
                                {
                                    continue;//duplicate user card
                                }
                                item.IsActive = true;

                                // Each card is merged on its own, as a one-card UserBiometricData
                                // for this user.
                                UserBiometricData dd = new UserBiometricData() { Cards = new List<UserBiometricData.Card>() }; dd.Cards.Add(item);
                                dd.UserID = dr.UserID;
                                ServerResultCode serverResultCode=0;
                                SQLInsertt sqlInsert1 = new SQLInsertt();
                                if (!sqlInsert1.MergeIntoTBlUser_Cards(dd, ref serverResultCode))
                                {
                                    ResultCode = (ushort)serverResultCode;
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }
                            }
                        }

                    }
                }
                else
                {
                    // User not in the database: the same steps as overwrite mode, without the
                    // initial delete.
                    Array.Clear(m_TemplateData, 0, 1536);
                    IntPtr UserBSFace_BLN = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BEUserHdr)));
                    int result = 0;
                    result = BSSDK.BS_GetUserBEPlus(m_Handle, UserID, UserBSFace_BLN, m_TemplateData);
                    if (result != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(UserBSFace_BLN);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = (ushort)ServerResultCode.CanNotReadDataFromDevice;
                        return false;
                    }
                    BEUserHdr m_UserBSFace_BLN = (BEUserHdr)Marshal.PtrToStructure(UserBSFace_BLN, typeof(BEUserHdr));
                    Marshal.FreeHGlobal(UserBSFace_BLN);
                    CommonUserProperties dr = new CommonUserProperties();
                    if (!ValidateBLNUserHDRToCommon(m_UserBSFace_BLN, DeviceTemplateType, DeviceCardType, ref dr))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotValidateDataInProGramLayer;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }

                    if (!string.IsNullOrEmpty(PartName))
                    {
                        dr.department = PartName;
                    }
                    SQLInsertt sqlInsert = new SQLInsertt();
                    if (!sqlInsert.InsertIntoTblUsersCommonData(dr.UserID, (UInt64)0, dr.FP7000card, dr.department, dr.name, dr.adminLevel, (int)dr.securityLevel, dr.accessGroupMask,
                    (int)dr.authMode, (int)dr.bypassCard, (int)dr.disabled, (UInt64)dr.CardcustomID, dr.startDateTime, dr.expireDateTime, dr.password, dr.PasswordFaceST, (int)dr.headerVersion, dr.reserved, (int)dr.authLimitCount, dr.DuressMask,
                        (int)dr.statusMask, (int)dr.timedAntiPassback, dr.CardversionOrVersion, (int)dr.CommandCardFlag_BLN, (int)dr.CardFlag_BLN, dr.OPmode_BLN, dr.Dualmode_BLN, dr.Reserved2, dr.Reserved1, dr.FingerID_Toosun, (int)dr.AccessRelay_Toosun, true))
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotInsertInDB;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }


                    int index = 0;

                    for (int i = 0; i <= (m_UserBSFace_BLN.numOfFinger - 1); i++)
                    {
                        byte[] fingerTemplateArr = new byte[768];
                        Array.Clear(fingerTemplateArr, 0, 768);
                        Array.Copy(m_TemplateData, index, fingerTemplateArr, 0, 768);

                        SQLInsertt sqlInsert1 = new SQLInsertt();
                        int Duress = 0;
                        Duress = m_UserBSFace_BLN.isDuress[i];
                        int CheckSum = 0;
                        byte[] Duplicate = new byte[TEMPLATE_SIZE];
                        Array.Copy(fingerTemplateArr, TEMPLATE_SIZE, Duplicate, 0, TEMPLATE_SIZE);
                        foreach (byte val in Duplicate)
                        {
                            CheckSum = CheckSum + val;
                        }


                        sqlInsert1.InsertUserFingersIntoDB(UserID, (i + 1), fingerTemplateArr, m_UserBSFace_BLN.fingerChecksum[i], Duress, 0, dr.securityLevel, 2, CheckSum, DeviceTemplateType);
                        // user id finger id
                        index += 768;
                    }
                    // Card handling matches overwrite mode: delete by card ID, assign priorities
                    // from 1, then insert all cards for this user.
                    if (dr.cards != null && dr.cards.Count > 0)
                    {
                        int index1 = 1;
                        foreach (var item in dr.cards)
                        {
                            SQLDelete sqlDelete1 = new SQLDelete();
                            if (!sqlDelete1.DeleteFromTblUser_Cards(0, item.CardID))
                            {
                                ResultCode = (ushort)ServerResultCode.CanNotDeleteCardFromUserIDAndCardID;
                                return false;
                            }
                            item.IsActive = true;
                            item.Periority = (Byte)index1;
                            index1++;
                        }
                        SQLInsertt sqlInsert1 = new SQLInsertt();
                        UserBiometricData dd = new UserBiometricData() { Cards = new List<UserBiometricData.Card>() }; dd.Cards = dr.cards;
                        dd.UserID = dr.UserID;
                        if (!sqlInsert1.InsertIntoTBlUser_Cards(dd))
                        {
                            ResultCode = (ushort)ServerResultCode.CanNotInserCardNumberInDatabase;
                            return false;
                        }
                    }
                }
                ResultCode = (ushort)ServerResultCode.Successfull;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetUsersFingerTemplateAndOtherDetailFromDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
            finally
            {
                try
                {
                    // A separate background thread sets SQLSelectt.IsUIuserGridViewValid to false.
                    // Any exception while starting it is swallowed, so the method's return value
                    // is unaffected.
                    new Thread(
                         () =>
                         {
                             Thread.CurrentThread.IsBackground = true;
                             SQLSelectt.IsUIuserGridViewValid = false;
                         }
                         ).Start(); 
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Writes edited settings back to the device by read-modify-write. The current config block
        /// (code 112) is read, the fields BLNsettingsList exposes are overwritten, and the whole
        /// block is written back with one retry. Changing the template type deletes every user on
        /// the device first and records the new template operation in the database. If IP, gateway,
        /// subnet, port or MTU changed, the device's LAN is reset after the write.
        /// </summary>
        public bool SetSettingsToDevice(BLNsettingsList BioLiteSettingsList, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int Handle = -1;
                //connect to device
                if (!ConnectionManager.ConnectToDevice(BioLiteSettingsList.ID, 30, ref Handle, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                int nReadSize = 0;
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(BEConfigDataBLN));
                int result = BSSDK.BS_ReadConfig(Handle, 112, ref nReadSize, ptr);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Marshal.FreeHGlobal(ptr);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                    return false;
                }
                // A fresh copy of the config is read, so any field this method does not set is
                // written back exactly as the device had it.
                BEConfigDataBLN = (BEConfigDataBLN)Marshal.PtrToStructure(ptr, typeof(BEConfigDataBLN));
                Marshal.FreeHGlobal(ptr);
                #region
                BEConfigDataBLN.autoInSchedule = BioLiteSettingsList.autoInSchedule;
                BEConfigDataBLN.autoOutSchedule = BioLiteSettingsList.autoOutSchedule;
                BEConfigDataBLN.backlightMode = BioLiteSettingsList.backlightMode;
                BEConfigDataBLN.bypassGroupId = BioLiteSettingsList.bypassGroupId;
                BEConfigDataBLN.cardIdBitOrder = BioLiteSettingsList.cardIdBitOrder;
                BEConfigDataBLN.cardIdByteOrder = BioLiteSettingsList.cardIdByteOrder;
                BEConfigDataBLN.cardIdFormatType = BioLiteSettingsList.cardIdFormatType;
                BEConfigDataBLN.checksum = BioLiteSettingsList.checksum;
                BEConfigDataBLN.defaultAG = BioLiteSettingsList.defaultAG;
                // DevAddress is written to ipAddr here, but ipAddr is overwritten further down
                // from the parsed IP string, so the IP text is what reaches the device.
                BEConfigDataBLN.ipAddr = BioLiteSettingsList.DevAddress;
                BEConfigDataBLN.dualModeOption = BioLiteSettingsList.dualModeOption;
                BEConfigDataBLN.fakeDetection = BioLiteSettingsList.FakeDetection;
                BEConfigDataBLN.fastMode = BioLiteSettingsList.FastMode;

                BEConfigDataBLN.timeout = BioLiteSettingsList.Fingerprint_Timeout;

                BEConfigDataBLN.identificationMode = BioLiteSettingsList.identificationMode;
                BEConfigDataBLN.identificationModeSchedule = BioLiteSettingsList.identificationModeSchedule;

                BEConfigDataBLN.imageQuality = BioLiteSettingsList.ImageQuality;

                // The 50 × 3 LED/buzzer table is written inside its own try. If
                // SoundScreenSettings has fewer than 50 entries, or a list has fewer than 3 items,
                // the exception is logged and the remaining settings are still applied, leaving
                // the table partly updated.
                try
                {
                    for (int i = 0; i < 50; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].arg[j] = (int)BioLiteSettingsList.SoundScreenSettings[i].LEDcolor[j];
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].arg[j] = (int)BioLiteSettingsList.SoundScreenSettings[i].Buzzer[j];
                        }
                        for (UInt16 j = 0; j < 3; j++)
                        {
                            // ConvertUShortToshort reverses the ConvertShortToUshort used when
                            // reading, turning the list's unsigned timings into the signed device
                            // fields.
                            BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].high[j] = SomeUsefullFunctions.ConvertUShortToshort(BioLiteSettingsList.SoundScreenSettings[i].Buzzer_OnTimeout[j]);
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].low[j] = SomeUsefullFunctions.ConvertUShortToshort(BioLiteSettingsList.SoundScreenSettings[i].Buzzer_OffTimeout[j]);
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].high[j] = SomeUsefullFunctions.ConvertUShortToshort(BioLiteSettingsList.SoundScreenSettings[i].LED_OnTimeout[j]);
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].low[j] = SomeUsefullFunctions.ConvertUShortToshort(BioLiteSettingsList.SoundScreenSettings[i].LED_OffTimeout[j]);
                        }
                        BEConfigDataBLN.ledBuzzerConfig.ledPattern[i].repeat = BioLiteSettingsList.SoundScreenSettings[i].Led_Repeat;
                        BEConfigDataBLN.ledBuzzerConfig.buzzerPattern[i].repeat = BioLiteSettingsList.SoundScreenSettings[i].Buzzer_Repeat;
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "SetSettingsToDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                }

                BEConfigDataBLN.matchTimeout = BioLiteSettingsList.MatchTimeout;

                // Entrance limits are rebuilt compactly: all four slots are zeroed, then each
                // active flag in order fills the next free slot. Flags {false, true, false, true}
                // give numOfEntranceLimit 2, with slot 0 from index 1 and slot 1 from index 3.
                // Reading back then marks the first two flags active.
                BEConfigDataBLN.numOfEntranceLimit = 0;
                BEConfigDataBLN.minEntryInterval = BioLiteSettingsList.minEntryInterval;
                BEConfigDataBLN.entryLimitInterval[0] = 0;
                BEConfigDataBLN.entryLimitInterval[1] = 0;
                BEConfigDataBLN.entryLimitInterval[2] = 0;
                BEConfigDataBLN.entryLimitInterval[3] = 0;
                BEConfigDataBLN.maxEntry[0] = 0;
                BEConfigDataBLN.maxEntry[1] = 0;
                BEConfigDataBLN.maxEntry[2] = 0;
                BEConfigDataBLN.maxEntry[3] = 0;
                int counter = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (BioLiteSettingsList.EntranceLimit_IsActive[i])
                    {
                        BEConfigDataBLN.numOfEntranceLimit++;
                        BEConfigDataBLN.entryLimitInterval[counter] = BioLiteSettingsList.entryLimitInterval[i];
                        BEConfigDataBLN.maxEntry[counter] = (int)BioLiteSettingsList.maxEntry[i];
                        counter++;
                    }
                }
                // An MTU change is applied and remembered, so the LAN can be reset after the
                // write.
                bool reset = false;
                if (BEConfigDataBLN.mtuSize != BioLiteSettingsList.mtuSize)
                {
                    BEConfigDataBLN.mtuSize = BioLiteSettingsList.mtuSize;
                    reset = true;
                }
                BEConfigDataBLN.opDualMode = BioLiteSettingsList.opDualMode;
                BEConfigDataBLN.opMode = (uint)BioLiteSettingsList.opMode;
                BEConfigDataBLN.opModePerUser = BioLiteSettingsList.opModePerUser;
                BEConfigDataBLN.opModeSchedule = BioLiteSettingsList.opModeSchedule;

                // The old port is saved before it is overwritten, so the reset check at the end
                // can compare it with the new one.
                int OldPort = BEConfigDataBLN.port;
                int val = BioLiteSettingsList.Port;
                BEConfigDataBLN.port = BioLiteSettingsList.Port;

                BEConfigDataBLN.securityLevel = BioLiteSettingsList.SecurityLevel;
                BEConfigDataBLN.serialBaudrate = BioLiteSettingsList.serialBaudrate;

                BEConfigDataBLN.serialMode = BioLiteSettingsList.serialMode;
                BEConfigDataBLN.soundMode = BioLiteSettingsList.soundMode;

                BEConfigDataBLN.support100BaseT = BioLiteSettingsList.support100BaseT;

                BEConfigDataBLN.tnaChange = BioLiteSettingsList.tnaChange;
                BEConfigDataBLN.tnaMode = BioLiteSettingsList.tnaMode;
                BEConfigDataBLN.useCheckDuplicate = BioLiteSettingsList.useCheckDuplicate;
                BEConfigDataBLN.useDHCP = BioLiteSettingsList.useDHCP;
                BEConfigDataBLN.useServer = BioLiteSettingsList.UseServer;

                // All 256 label bytes are cleared, then each key's UTF-16 label is copied into its
                // 16-byte slot and cut off at 16 bytes. "Overtime" (8 characters, 16 bytes) fits
                // exactly, while "Overtime1" keeps only its first 8 characters. A null label is
                // replaced by "" in the settings object itself.
                Array.Clear(BEConfigDataBLN.tnaEventConfig.eventStr, 0, 256);
                for (int i = 0; i < 16; i++)
                {
                    BEConfigDataBLN.tnaEventConfig.enabled[i] = (byte)(BioLiteSettingsList.TNAKeysSettings[i].IsKeyEnabled ? (int)1 : 0);
                    if (BioLiteSettingsList.TNAKeysSettings[i].KeyLable == null) BioLiteSettingsList.TNAKeysSettings[i].KeyLable = "";
                    Array.Copy(Encoding.Unicode.GetBytes(BioLiteSettingsList.TNAKeysSettings[i].KeyLable), 0, BEConfigDataBLN.tnaEventConfig.eventStr, i * 16, ((Encoding.Unicode.GetBytes(BioLiteSettingsList.TNAKeysSettings[i].KeyLable).Length >= 16)) ? 16 : Encoding.Unicode.GetBytes(BioLiteSettingsList.TNAKeysSettings[i].KeyLable).Length);
                    BEConfigDataBLN.tnaEventConfig.useRelay[i] = (byte)(BioLiteSettingsList.TNAKeysSettings[i].UseRelay ? (int)1 : 0);
                }


                for (int i = 0; i < 16; i++)
                {
                    BEConfigDataBLN.tnaEventExConfig.timeSchedule[i] = BioLiteSettingsList.TNAKeysSettings[i].TimeSchadule;
                }
                BEConfigDataBLN.tnaEventExConfig.fixedTnaIndex = BioLiteSettingsList.fixedTnaIndex;


                int t_ip = (int)BitConverter.ToInt32(IPAddress.Parse(BioLiteSettingsList.IP).GetAddressBytes(), 0);
                // The previous IP, gateway and subnet are kept so the end of the method can decide
                // whether to reset the LAN.
                uint OldIp = BEConfigDataBLN.ipAddr;
                BEConfigDataBLN.ipAddr = (uint)t_ip;

                int t_getway = (int)BitConverter.ToInt32(IPAddress.Parse(BioLiteSettingsList.gateway).GetAddressBytes(), 0);
                uint OldGetway = BEConfigDataBLN.gateway;
                BEConfigDataBLN.gateway = (uint)t_getway;

                int t_subnet = (int)BitConverter.ToInt32(IPAddress.Parse(BioLiteSettingsList.SubnetMask).GetAddressBytes(), 0);
                uint OldSub = BEConfigDataBLN.subnetMask;
                BEConfigDataBLN.subnetMask = (uint)t_subnet;

                int t_Sip = (int)BitConverter.ToInt32(IPAddress.Parse(BioLiteSettingsList.ServerIP).GetAddressBytes(), 0);
                BEConfigDataBLN.serverIpAddr = (uint)t_Sip;
                BEConfigDataBLN.useServer = BioLiteSettingsList.UseServer;


                bool SetNewTemplateType = false;
                // A template type change deletes all users on the device before the config is
                // written. Because the delete comes first, a later write failure leaves the device
                // without users and still on the old template type.
                if (BEConfigDataBLN.templateType != BioLiteSettingsList.TemplateType)
                {

                    if (BSSDK.BS_DeleteAllUser(Handle) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        return false;
                    }
                    BEConfigDataBLN.templateType = BioLiteSettingsList.TemplateType;

                    SetNewTemplateType = true;
                }
                //Write back config
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(BEConfigDataBLN));
                Marshal.StructureToPtr(BEConfigDataBLN, ptr, true);
                nReadSize = Marshal.SizeOf(typeof(BEConfigDataBLN));
                // The full block is written with one retry after a one-second pause. A second
                // failure reports CanNotWriteOnDevice.
                if (BSSDK.BS_WriteConfig(Handle, 112, nReadSize, ptr) != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_WriteConfig(Handle, 112, nReadSize, ptr) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        ResultCode = (ushort)ServerResultCode.CanNotWriteOnDevice;
                        Marshal.FreeHGlobal(ptr);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        return false;
                    }

                }
                // The new template type is recorded as its matching operation: 0, 1 and 2 each
                // have their own operation, and any other type leaves val1 at 0, which is the
                // value stored.
                if (SetNewTemplateType)
                {
                    int val1 = 0;
                    if (BioLiteSettingsList.TemplateType == 0)
                    {
                        val1 = (int)DeviceOperationType.SetNpitePNormalTemplate;
                    }
                    if (BioLiteSettingsList.TemplateType == 1)
                    {
                        val1 = (int)DeviceOperationType.SetNpitePROTemplate;
                    }
                    if (BioLiteSettingsList.TemplateType == 2)
                    {
                        val1 = (int)DeviceOperationType.SetNpiteAnsiTemplate;
                    }
                    SQLUpdatee sqlUpdate = new SQLUpdatee();
                    if (!sqlUpdate.SetDeviceTemplateOperationIntoDB(BioLiteSettingsList.ID, val1, true))
                    {
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                        ResultCode = (ushort)ServerResultCode.CanNotWriteOnDevice;
                        return false;
                    }
                }
                // Compares against the values captured before overwriting. Changing only the port
                // from 5000 to 5001 triggers BS_ResetLAN, while LED or TNA edits alone do not.
                if ((int)OldIp != t_ip || (int)OldGetway != t_getway || (int)OldSub != t_subnet || OldPort != val || reset == true)
                {
                    BSSDK.BS_ResetLAN(Handle);
                }
                #endregion
                ResultCode = (ushort)ServerResultCode.Successfull;
                // The write buffer is freed only at the end of the success path, after the LAN
                // reset.
                Marshal.FreeHGlobal(ptr);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ConnectionManager.CloseConnection(BioLiteSettingsList.ID, Handle);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "SetSettingsToDevice", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }

        /// <summary>
        /// Builds a short summary for each enrolled user of a registered device: ID, finger count
        /// and a card count of 0 or 1. It first checks that the ID the device reports equals
        /// DeviceID. Users is replaced with a new list at the start, and the connection is closed
        /// in finally on every exit.
        /// </summary>
        public bool GetAllUserBasicInfo(uint DeviceID, ref List<EnrolledUser> Users, ref ServerResultCode ResultCode)
        {
            int Handle = -1;
            try
            {

                Users = new List<EnrolledUser>();
                ushort error = 0;
                // The device must be in GlobalVariabl.DeviceList. ConnectToDevice (timeout
                // argument 60) puts its own code in error, while ResultCode only reports
                // CommunicationFailed.
                Device_DB dev = GlobalVariabl.DeviceList.Find(x=>x.Id== DeviceID);
                if (dev == null)
                {
                    ResultCode = ServerResultCode.DeviceNotFoundInList;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetAllUserBasicInfo", new Exception("Device not found in database."), "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                
                //connect to device
                if (!ConnectionManager.ConnectToDevice(DeviceID, (int)60, ref Handle, ref error))
                {
                    ResultCode = ServerResultCode.CommunicationFailed;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetAllUserBasicInfo", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                uint Did = 0;
                // Len starts at 15 and is passed by ref. A reported ID of 0, or one different from
                // DeviceID, stops the method, so users are only listed when the connected device
                // reports the expected ID.
                Int32 Len = 15;
                BSSDK.BS_GetDeviceID(Handle, ref Did, ref Len);
                if (Did == 0)
                {
                    ResultCode = ServerResultCode.CanNotReadDeviceIDFromDevice;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetAllUserBasicInfo", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + Did.ToString()), ResultCode.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;

                }

                if (DeviceID != Did)
                {
                    ResultCode = ServerResultCode.DeviceIDAndNewDeviceIDAreDifferent;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetAllUserBasicInfo", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + Did.ToString()), ResultCode.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;

                }
                int result = -1;
                int NumOfUser = 0;
                int MaxNumOfUser = 0;
                // The user count and the user list are each read with one retry after a second.
                // Zero users returns true with an empty list.
                result = BSSDK.BS_GetUserDBInfo(Handle, ref NumOfUser, ref MaxNumOfUser);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetUserDBInfo(Handle, ref NumOfUser, ref MaxNumOfUser) != (int)BSErr.BS_SDK_SUCCESS)                    
                        return false;

                }
                if (NumOfUser == 0)
                {
                    return true;
                }

                BEUserHdr[] users = new BEUserHdr[NumOfUser];
                // Reuses the userInfo field for the header buffer. As in
                // GetBioLitenetUsersFromDevice, -306 is accepted alongside success, and NumOfUser
                // is taken from the call.
                userInfo = Marshal.AllocHGlobal(NumOfUser * (Marshal.SizeOf(typeof(BEUserHdr))));
                result = BSSDK.BS_GetAllUserInfoBEPlus(Handle, userInfo, ref NumOfUser);
                if (result != (int)BSErr.BS_SDK_SUCCESS && result != -306)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_GetAllUserInfoBEPlus(Handle, userInfo, ref NumOfUser);
                    if (result != (int)BSErr.BS_SDK_SUCCESS && result != -306)
                    {
                        Marshal.FreeHGlobal(userInfo);
                        return false;
                    }
                }
                for (int i = 0; i <= (NumOfUser - 1); i++)
                {
                    EnrolledUser us = new EnrolledUser();
                    users[i] = (BEUserHdr)Marshal.PtrToStructure(new IntPtr(userInfo.ToInt64() + i * Marshal.SizeOf(typeof(BEUserHdr))), typeof(BEUserHdr));
                    us.ID = (UInt64)users[i].userID;
                    us.Name = "";
                    us.FingerCount = Convert.ToByte(users[i].numOfFinger);
                    // A header holds one card ID, so CardCount is 1 when cardID is non-zero and 0
                    // otherwise. FingerCount is numOfFinger narrowed to a byte.
                    us.CardCount = Convert.ToByte((users[i].cardID > 0) ? 1 : 0);
                    Users.Add(us);
                }
                Marshal.FreeHGlobal(userInfo);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetAllUserBasicInfo", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // The connection is closed with the handle as it stands, which is still -1 if
                // connecting never succeeded.
                ConnectionManager.CloseConnection(DeviceID, Handle);
                if(userInfo!=IntPtr.Zero)
                {}
            }
        }

        /// <summary>
        /// Copies the listed users from one device to another of the same type. Each user's header
        /// and templates are fetched from the source with BS_GetUserBEPlus and enrolled on the
        /// target with BS_EnrollUserBEPlus. Both devices must connect and report their expected
        /// IDs. Each EnrolledUser gets its own ResultCode, and the method returns true once the
        /// loop completes even if some users failed.
        /// </summary>
        public bool EnrolUserFromDeviceToDevice(Device_DB SourceDevice, Device_DB TargetDevice, ref List<EnrolledUser> Users, ref ServerResultCode ResultCode)
        {
            int SourceHandle = -1;
            int TargetHandle = -1;
            try
            {
                ushort error = 0;
                // Devices of different types are rejected at the start with DeviceNotFoundInList.
                if (!SourceDevice.Type.Equals(TargetDevice.Type))
                {
                    ResultCode = ServerResultCode.DeviceNotFoundInList;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", new Exception("Device not found in database."), "Device ID: " + SourceDevice.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }

                //connect to device
                if (!ConnectionManager.ConnectToDevice(SourceDevice.Id, (int)60, ref SourceHandle, ref error))
                {
                    ResultCode = ServerResultCode.CommunicationFailed;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + SourceDevice.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                uint Did = 0;
                Int32 Len = 15;
                BSSDK.BS_GetDeviceID(SourceHandle, ref Did, ref Len);
                if (Did == 0)
                {
                    ResultCode = ServerResultCode.CanNotReadDeviceIDFromDevice;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + Did.ToString()), ResultCode.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;

                }

                if (SourceDevice.Id != Did)
                {
                    ResultCode = ServerResultCode.DeviceIDAndNewDeviceIDAreDifferent;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + Did.ToString()), ResultCode.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;

                }

                //----target
                if (!ConnectionManager.ConnectToDevice(TargetDevice.Id, (int)60, ref TargetHandle, ref error))
                {
                    ResultCode = ServerResultCode.CommunicationFailed;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + TargetDevice.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                Did = 0;
                Len = 15;
                BSSDK.BS_GetDeviceID(TargetHandle, ref Did, ref Len);
                if (Did == 0)
                {
                    ResultCode = ServerResultCode.CanNotReadDeviceIDFromDevice;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + Did.ToString()), ResultCode.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;

                }

                if (TargetDevice.Id != Did)
                {
                    ResultCode = ServerResultCode.DeviceIDAndNewDeviceIDAreDifferent;
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + Did.ToString()), ResultCode.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }

                // One header buffer and one template buffer are reused for all users; the header
                // buffer is sized to BSUserHdrEx. A fresh 1536-byte array replaces m_TemplateData.
                m_TemplateData = new byte[1536];
                userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                foreach (EnrolledUser tmp in Users)
                {
                    // Per-user outcome: a fetch failure gives UserNotEnrolled, an enrol failure
                    // gives CannotReadUserData, and success on both gives Successful. These
                    // members come from other enums and are cast through ushort into
                    // ServerResultCode, so the stored numbers are those enums' values.
                    if (BSSDK.BS_GetUserBEPlus(SourceHandle, (UInt32)tmp.ID, userInfo, m_TemplateData) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        tmp.ResultCode = (ServerResultCode)(ushort)GetUserResult.UserNotEnrolled;
                    }
                    else if (BSSDK.BS_EnrollUserBEPlus(TargetHandle, userInfo, m_TemplateData) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        tmp.ResultCode = (ServerResultCode)(ushort)EnrollUserResult.CannotReadUserData;
                    }
                    else
                        tmp.ResultCode = (ServerResultCode)(ushort)VerifyResult.Successful;
                }
                // The header buffer is freed once all users are processed.
                Marshal.FreeHGlobal(userInfo);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "EnrolUserFromDeviceToDevice", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Both connections are closed with their handles as they stand, including -1 for a
                // side that never connected.
                ConnectionManager.CloseConnection(SourceDevice.Id, SourceHandle);
                ConnectionManager.CloseConnection(TargetDevice.Id, TargetHandle);
                if (userInfo != IntPtr.Zero)
                { }
            }
        }


        /// <summary>
        /// Appends one report row per user on a registered device to report, which is not cleared
        /// first; each row holds user ID, device ID, finger and card counts and the current time.
        /// It opens a raw socket to the device's stored IP and port rather than using
        /// ConnectionManager, sets the handle's device ID to dev.Id, and disables the device with
        /// 30 while reading. The finally block re-enables the device, closes the socket and clears
        /// the busy flag.
        /// </summary>
        public bool GetUsersBasicInfo(uint DeviceID, ref List<EnroledUser2> report, ref ServerResultCode ResultCode)
        {

            int Handle = -1;
            try
            {
                // ResultCode starts as UnwnownError and becomes Successfull only at the end, so an
                // early false return that sets nothing else reports an unknown error.
                ResultCode = ServerResultCode.UnwnownError;
                Device_DB dev = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (dev == null)
                {
                    ResultCode = ServerResultCode.DeviceNotAccessible;
                    return false;
                }
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                #region
                try
                {
                    // A ping that returns false stops the method with DeviceNotAccessible, but an
                    // exception from the ping is ignored and the connection is attempted anyway.
                    if (!DAL.SomUseFullFunctions.Ping(dev.Ip, 10))
                    {
                        ResultCode = ServerResultCode.DeviceNotAccessible;
                        return false;
                    }
                }
                catch (Exception)
                {
                }
                #endregion
                //connect to device
                if (BSSDK.BS_OpenSocket(dev.Ip, dev.Port, ref Handle) != (int)BSErr.BS_SDK_SUCCESS)
                {
                    // Three attempts in all, with a one-second pause before each retry.
                    Thread.Sleep(1000);
                    if (BSSDK.BS_OpenSocket(dev.Ip, dev.Port, ref Handle) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_OpenSocket(dev.Ip, dev.Port, ref Handle) != (int)BSErr.BS_SDK_SUCCESS)
                        {
                            ResultCode = ServerResultCode.CanNotConnectToDevice;
                            return false;
                        }
                    }
                }
                //get device id
                Int32 DevIDLen = 0;
                UInt32 DevID = 0;
                // The ID the device reports is discarded. The handle is given the registered
                // dev.Id, with the length BS_GetDeviceID returned.
                BSSDK.BS_GetDeviceID(Handle, ref DevID, ref DevIDLen);
                if (BSSDK.BS_SetDeviceID(Handle, dev.Id, DevIDLen) != (int)BSErr.BS_SDK_SUCCESS)
                {
                    ResultCode = ServerResultCode.CanNotSetDeviceID;
                    return false;
                }



                //approving operation
                BSSDK.BS_Disable(Handle, 30);

                int result = -1;
                int NumOfUser = 0;
                int MaxNumOfUser = 0;
                result = BSSDK.BS_GetUserDBInfo(Handle, ref NumOfUser, ref MaxNumOfUser);
                if (result != (int)BSErr.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetUserDBInfo(Handle, ref NumOfUser, ref MaxNumOfUser) != (int)BSErr.BS_SDK_SUCCESS)
                    {
                        return false;
                    }
                }
                if (NumOfUser == 0)
                {
                    return true;
                }
                BEUserHdr[] users = new BEUserHdr[NumOfUser];
                userInfo = Marshal.AllocHGlobal(NumOfUser * (Marshal.SizeOf(typeof(BEUserHdr))));
                result = BSSDK.BS_GetAllUserInfoBEPlus(Handle, userInfo, ref NumOfUser);
                if (result != (int)BSErr.BS_SDK_SUCCESS && result != -306)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_GetAllUserInfoBEPlus(Handle, userInfo, ref NumOfUser);
                    if (result != (int)BSErr.BS_SDK_SUCCESS && result != -306)
                    {
                        Marshal.FreeHGlobal(userInfo);
                        return false;
                    }
                }
                for (int i = 0; i <= (NumOfUser - 1); i++)
                {
                    EnroledUser2 us = new EnroledUser2();
                    // Headers are read from the buffer at a stride of Marshal.SizeOf(BEUserHdr).
                    // ReportTime is taken from DateTime.Now separately for each row.
                    users[i] = (BEUserHdr)Marshal.PtrToStructure(new IntPtr(userInfo.ToInt64() + i * Marshal.SizeOf(typeof(BEUserHdr))), typeof(BEUserHdr));
                    us.UserID = (UInt64)users[i].userID;
                    us.DeviceID = DeviceID;
                    us.Name = "";
                    us.FingerCount = Convert.ToByte(users[i].numOfFinger);
                    us.CardCount = Convert.ToByte((users[i].cardID > 0) ? 1 : 0);
                    us.ReportTime = DateTime.Now;
                    report.Add(us);
                }
                Marshal.FreeHGlobal(userInfo);
                ResultCode = ServerResultCode.Successfull;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.ServerCommunicationCenter, "GetUsersBasicInfo", ex, "BioLiteNet", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // BS_Enable and BS_CloseSocket each sit in their own empty catch, so a failure in
                // one does not skip the other or the busy-flag reset.
                try
                {
                    BSSDK.BS_Enable(Handle);
                }
                catch
                {
                }
                {
                    try
                    {
                        BSSDK.BS_CloseSocket(Handle);
                    }
                    catch
                    {
                    }
                }
                // The busy flag is cleared only in finally, after the device is re-enabled and the
                // socket closed.
                GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }
    }
}
