/*
 * Reads a BioEntry reader's system information and its network and operating configuration through
 * BSSDK native calls, and copies them into a BEPsettings object passed by reference.
 * GetSettingsFromDevice does the whole job: it pings the device, opens a socket, reads the device
 * ID and writes it back, reads the clock, then calls ReadConfig on the open handle and closes the
 * socket. ReadUdpConfig reads the same two configuration blocks through a UDP handle, addressed by
 * device address and ID, and copies fewer fields. GetSettingsFromDevice and ReadConfig share the
 * global IsSuprema1DevicesBusy flag: each sets it on entry and clears it on every return.
 */
using System;
using System.Text;
using System.Net;
using System.Diagnostics;
using AccessControlCommon;
using DAL;
using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;
namespace Suprema
{
    /// <summary>
    /// Has no fields. Each method works only on the handle and the settings object it is given, so
    /// an instance keeps no state between calls.
    /// </summary>
    public class BioEntry
    {
        /// <summary>
        /// Reads the system-info block (81) and then the config block (80) through the UDP handle.
        /// It returns false as soon as either read fails, and any fields already filled stay in
        /// BEPsettings. It does not touch the busy flag.
        /// </summary>
        public bool ReadUdpConfig(int m_Handle, ref BEPsettings BEPsettings)
        {
            try
            {
                // The SDK reports the data length through iDataLen. The length is not checked
                // afterwards; the buffer is always sized to the managed struct.
                int iDataLen = 0;
                BESysInfoData SysInfoData = new BESysInfoData();
                IntPtr puSerBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(BESysInfoData)));
                int nRet = 0;
                // Any nonzero result counts as failure. The unmanaged buffer must be freed before
                // the early return.
                nRet = BSSDK.BS_ReadConfigUDP(m_Handle, BEPsettings.DevAddress, BEPsettings.BEP_ID, 81/*BCC_SYS_INFO*/, ref iDataLen, puSerBuff);
                if (nRet != 0)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(puSerBuff);
                    return false;
                }
                // PtrToStructure copies the native bytes into a managed struct, so the buffer can
                // be freed right after this line.
                SysInfoData = (BESysInfoData)System.Runtime.InteropServices.Marshal.PtrToStructure(puSerBuff, typeof(BESysInfoData));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(puSerBuff);
                int j;
                // Appends the first five MAC bytes, each followed by a colon. For example, the
                // bytes 00 17 FC 01 02 03 give "00:17:FC:01:02:03". The code appends to BEP_Mac
                // rather than assigning it, so any earlier value stays in front.
                for (j = 0; j <= 4; j++)
                {
                    BEPsettings.BEP_Mac += SysInfoData.macAddr[j].ToString("X2") + ":";
                }
                // After the loop j is 5, so this adds the sixth byte without a trailing colon.
                BEPsettings.BEP_Mac += SysInfoData.macAddr[j].ToString("X2");
                // GetString converts the whole fixed-size array. Any unused zero bytes stay in the
                // string as '\0' characters.
                BEPsettings.BEP_FWVersion = System.Text.Encoding.ASCII.GetString(SysInfoData.firmwareVer);
                BEPsettings.BEP_BoardVersion = System.Text.Encoding.ASCII.GetString(SysInfoData.boardVer);
                // These are fixed values, not read from the device. ReadConfig sets Language to 0
                // instead.
                BEPsettings.BEP_KernelVersion = "0";
                BEPsettings.BEP_Language = 1;
                BEPsettings.BEP_ProductNamee = "";
                // Resets the length before the second read, so the value left by the first read is
                // not passed in.
                iDataLen = 0;
                BEConfigData ConfigData = new BEConfigData();
                IntPtr pConfigBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(ConfigData));
                nRet = BSSDK.BS_ReadConfigUDP(m_Handle, BEPsettings.DevAddress, BEPsettings.BEP_ID, 80/*BCC_CONFIG*/, ref iDataLen, pConfigBuff);
                if (nRet != 0)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pConfigBuff);
                    return false;
                }
                ConfigData = (BEConfigData)System.Runtime.InteropServices.Marshal.PtrToStructure(pConfigBuff, typeof(BEConfigData));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pConfigBuff);
                BEPsettings.BEP_useDHCP = ConfigData.useDHCP;
                BEPsettings.BEP_UseServer = ConfigData.useServer;
                BEPsettings.BEP_synchTime = ConfigData.synchTime;
                IPAddress x = new System.Net.IPAddress(ConfigData.ipAddr)
                {
                    Address = ConfigData.gateway
                };
                BEPsettings.BEP_gateway = x.ToString();
                if (BEPsettings.BEP_gateway == null) BEPsettings.BEP_gateway = "0.0.0.0";
                x.Address = ConfigData.subnetMask;
                BEPsettings.BEP_SubnetMask = x.ToString();
                if (BEPsettings.BEP_SubnetMask == null) BEPsettings.BEP_SubnetMask = "0.0.0.0";
                x.Address = ConfigData.serverIpAddr;
                BEPsettings.BEP_ServerIP = x.ToString();
                if (BEPsettings.BEP_ServerIP == null) BEPsettings.BEP_ServerIP = "0.0.0.0";
                // Overwrites the port passed in with the port stored in the device's
                // configuration.
                BEPsettings.BEP_Port = ConfigData.port;
                BEPsettings.BEP_MaxConn = 1;
                return true;
            }
            catch (Exception ex)
            {
                // Logs the exception and reports failure. Settings filled before the exception are
                // left in place.
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "ReadUdpConfig", ex, "BioEntry", EventLogEntryType.Error);
                return false;
            }

        }
        /// <summary>
        /// Needs BEP_IP and BEP_Port to be set on entry. Each failure path sets ResultCode, closes
        /// the socket if one was opened, and clears the busy flag. The catch path logs the
        /// exception and does not set ResultCode.
        /// </summary>
        public bool GetSettingsFromDevice(ref BEPsettings BEPSettingsList, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int BEPHandle = -1;
                DateTime date = new DateTime();
                int MWRet = -1;
                // A device that does not answer the ping is reported as FailDeviceStatus before
                // any socket is opened.
                if (!SomUseFullFunctions.Ping(BEPSettingsList.BEP_IP, 10))
                {
                    ResultCode = (ushort)AccessControlEnums.Enums.SupremaReturn.FailDeviceStatus;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // A nonzero result means no handle was obtained, so nothing needs to be closed
                // here.
                if (BSSDK.BS_OpenSocket(BEPSettingsList.BEP_IP, BEPSettingsList.BEP_Port, ref BEPHandle) != 0)
                {
                    ResultCode = (ushort)AccessControlEnums.Enums.SupremaReturn.Fail;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                int deviceType = 0;
                uint id = 0;
                // The ID and device type read here are stored in the settings and then written
                // back through BS_SetDeviceID. That call must succeed before the clock and
                // configuration reads.
                BSSDK.BS_GetDeviceID(BEPHandle, ref id, ref deviceType);
                BEPSettingsList.BEP_ID = id;
                if (BSSDK.BS_SetDeviceID(BEPHandle, BEPSettingsList.BEP_ID, deviceType) != 0)
                {
                    ResultCode = (ushort)AccessControlEnums.Enums.SupremaReturn.DeviceIDNotSet;
                    BSSDK.BS_CloseSocket(BEPHandle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                int epocTime = 0;
                // The device clock comes back as an integer epoch value. DateAndTimeFunctions
                // converts it to local time, and the result is stored only when the read succeeds.
                MWRet = BSSDK.BS_GetTime(BEPHandle, ref epocTime);
                if (MWRet == 0)
                {

                    DateAndTimeFunctions df = new DateAndTimeFunctions();
                    df.ConvertSupremaToLocalTime(epocTime, ref date);
                    BEPSettingsList.BEP_DateTime = date;
                }
                else
                {
                    // A clock-read failure is reported with the literal code 110 instead of an
                    // enum member.
                    ResultCode = 110;
                    BSSDK.BS_CloseSocket(BEPHandle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // Reuses the open handle. ReadConfig sets and clears the busy flag itself, and it
                // also replaces BEP_Port with the port stored on the device.
                if (!ReadConfig(BEPHandle, ref BEPSettingsList))
                {
                    ResultCode = (ushort)AccessControlEnums.Enums.SupremaReturn.FailDeviceAction;
                    BSSDK.BS_CloseSocket(BEPHandle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                ResultCode = (ushort)AccessControlEnums.Enums.SupremaReturn.Successfull;
                // Closes the handle before clearing the flag, so the socket is released before the
                // device is reported free.
                BSSDK.BS_CloseSocket(BEPHandle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "GetSettingsFromDevice", ex, "BioEntry", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        /// <summary>
        /// Reads the same two blocks as ReadUdpConfig through a handle that is already open, with
        /// no address or ID. It then copies the full config block, including I/O, operating-mode,
        /// card, serial and reserved fields.
        /// </summary>
        public bool ReadConfig(int m_Handle, ref BEPsettings SettingsList)
        {
            try
            {
                // Each return path clears this flag, including the two early read failures and the
                // catch.
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int iDataLen = 0;
                BESysInfoData SysInfoData = new BESysInfoData();
                IntPtr puSerBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(SysInfoData));
                // Nonzero means failure. The buffer is freed and the flag cleared before returning
                // false.
                int nRet = BSSDK.BS_ReadConfig(m_Handle, 81/*BCC_SYS_INFO*/, ref iDataLen, puSerBuff);
                if (nRet != 0)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(puSerBuff);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                SysInfoData = (BESysInfoData)System.Runtime.InteropServices.Marshal.PtrToStructure(puSerBuff, typeof(BESysInfoData));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(puSerBuff);
                int j;
                // This builds the same colon-separated MAC string as ReadUdpConfig and also
                // appends to the existing BEP_Mac value.
                for (j = 0; j <= 4; j++)
                {
                    SettingsList.BEP_Mac += SysInfoData.macAddr[j].ToString("X2") + ":";
                }
                SettingsList.BEP_Mac += SysInfoData.macAddr[j].ToString("X2");
                SettingsList.BEP_FWVersion = System.Text.Encoding.ASCII.GetString(SysInfoData.firmwareVer);
                SettingsList.BEP_BoardVersion = System.Text.Encoding.ASCII.GetString(SysInfoData.boardVer);
                SettingsList.BEP_KernelVersion = "0";
                // Language is set to 0 here, while ReadUdpConfig sets it to 1. Neither value comes
                // from the device.
                SettingsList.BEP_Language = 0;
                SettingsList.BEP_ProductNamee = "";
                iDataLen = 0;
                BEConfigData ConfigData = new BEConfigData();
                IntPtr pConfigBuff = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(ConfigData));
                nRet = BSSDK.BS_ReadConfig(m_Handle, 80/*BCC_CONFIG*/, ref iDataLen, pConfigBuff);
                if (nRet != 0)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pConfigBuff);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                ConfigData = (BEConfigData)System.Runtime.InteropServices.Marshal.PtrToStructure(pConfigBuff, typeof(BEConfigData));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pConfigBuff);
                SettingsList.BEP_useDHCP = ConfigData.useDHCP;
                SettingsList.BEP_UseServer = ConfigData.useServer;
                SettingsList.BEP_synchTime = ConfigData.synchTime;
                // This uses the same byte order as ReadUdpConfig: the lowest-order byte of each
                // stored address becomes the first octet.
                IPAddress x = new System.Net.IPAddress(ConfigData.ipAddr)
                {
                    Address = ConfigData.gateway
                };
                SettingsList.BEP_gateway = x.ToString();
                if (SettingsList.BEP_gateway == null) SettingsList.BEP_gateway = "0.0.0.0";
                x.Address = ConfigData.subnetMask;
                SettingsList.BEP_SubnetMask = x.ToString();
                if (SettingsList.BEP_SubnetMask == null) SettingsList.BEP_SubnetMask = "0.0.0.0";
                x.Address = ConfigData.serverIpAddr;
                SettingsList.BEP_ServerIP = x.ToString();
                if (SettingsList.BEP_ServerIP == null) SettingsList.BEP_ServerIP = "0.0.0.0";
                SettingsList.BEP_Port = ConfigData.port;
                SettingsList.BEP_MaxConn = 1;
                // The fields from here to the end are copied only on this path, not by
                // ReadUdpConfig.
                SettingsList.BEP_mtuSize = ConfigData.mtuSize;
                SettingsList.BEP_autoInSchedule = ConfigData.autoInSchedule;
                SettingsList.BEP_autoOutSchedule = ConfigData.autoOutSchedule;
                SettingsList.BEP_bypassGroupId = ConfigData.bypassGroupId;
                SettingsList.BEP_cardIdBitOrder = ConfigData.cardIdBitOrder;
                SettingsList.BEP_autoInSchedule = ConfigData.cardIdByteOrder;
                SettingsList.BEP_cardIdFormatType = ConfigData.cardIdFormatType;
                SettingsList.BEP_defaultAG = ConfigData.defaultAG;
                SettingsList.BEP_templateType = ConfigData.templateType;
                SettingsList.BEP_commandCard = ConfigData.commandCard;
                SettingsList.BEP_commandCardReserved = ConfigData.commandCardReserved;
                SettingsList.BEP_doorConfig = ConfigData.doorConfig;
                SettingsList.BEP_entranceLimitReserved = ConfigData.entranceLimitReserved;
                SettingsList.BEP_entryLimitInterval = ConfigData.entryLimitInterval;
                SettingsList.BEP_FakeDetection = ConfigData.fakeDetection;
                SettingsList.BEP_FastMode = ConfigData.fastMode;
                SettingsList.BEP_fingerReserved = ConfigData.fingerReserved;
                SettingsList.BEP_fingerReserved1 = ConfigData.fingerReserved1;
                SettingsList.BEP_headerReserved = ConfigData.headerReserved;
                SettingsList.BEP_hostID = ConfigData.hostID;
                SettingsList.BEP_inputConfig = ConfigData.inputConfig;
                SettingsList.BEP_ioReserved = ConfigData.ioReserved;
                SettingsList.BEP_ipReserved = ConfigData.ipReserved;
                SettingsList.BEP_isLocked = ConfigData.isLocked;
                SettingsList.BEP_ledBuzzerConfig = ConfigData.ledBuzzerConfig;
                SettingsList.BEP_magicNo = ConfigData.magicNo;
                SettingsList.BEP_MatchTimeout = ConfigData.matchTimeout;
                SettingsList.BEP_maxEntry = ConfigData.maxEntry;
                SettingsList.BEP_minEntryInterval = ConfigData.minEntryInterval;
                SettingsList.BEP_numOfCommandCard = ConfigData.numOfCommandCard;
                SettingsList.BEP_numOfEntranceLimit = ConfigData.numOfEntranceLimit;
                SettingsList.BEP_opDualMode = ConfigData.opDoubleMode;
                SettingsList.BEP_opMode = ConfigData.opMode;
                SettingsList.BEP_opModePerUser = ConfigData.opModePerUser;
                SettingsList.BEP_opModeSchedule = ConfigData.opModeSchedule;
                SettingsList.BEP_opReserved = ConfigData.opReserved;
                SettingsList.BEP_outputConfig = ConfigData.outputConfig;
                SettingsList.BEP_padding = ConfigData.padding;
                SettingsList.BEP_reserved1 = ConfigData.reserved1;
                SettingsList.BEP_reserved2 = ConfigData.reserved2;
                SettingsList.BEP_reserved3 = ConfigData.reserved3;
                SettingsList.BEP_autoInSchedule = (int)ConfigData.secureIO;
                SettingsList.BEP_cardIdFormatType = ConfigData.securityLevel;
                SettingsList.BEP_serialBaudrate = ConfigData.serialBaudrate;
                SettingsList.BEP_serialMode = ConfigData.serialMode;
                SettingsList.BEP_serialReserved1 = ConfigData.serialReserved1;
                SettingsList.BEP_serialReserved2 = ConfigData.serialReserved2;
                SettingsList.BEP_slaveID = ConfigData.slaveID;
                SettingsList.BEP_slaveIDEx = ConfigData.slaveIDEx;
                SettingsList.BEP_slaveType = ConfigData.slaveType;
                SettingsList.BEP_support100BaseT = ConfigData.support100BaseT;
                SettingsList.BEP_useServerMatching = ConfigData.useServerMatching;
                // Clears the flag on success. When this method is called from
                // GetSettingsFromDevice, the flag is already cleared before that method closes the
                // socket.
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // Logs the exception, clears the flag and reports failure. Fields copied before
                // the exception stay in SettingsList.
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Suprema, "ReadConfig", ex, "BioEntry", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }

        }

    }

}
