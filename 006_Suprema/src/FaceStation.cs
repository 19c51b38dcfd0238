/*
 * Moves users, face data and device settings between FaceStation terminals and the application
 * database through the BSSDK native calls. Nearly every device step follows one pattern: size an
 * unmanaged buffer with Marshal.SizeOf, call the SDK, wait one second and retry once on a nonzero
 * result, then copy the buffer into a cached configuration field and free it. Reads map those
 * structures onto a FstSettingsList or CommonUserProperties, and settings writes read the current
 * block first, change selected fields and write it back. Handles come from ConnectionManager or
 * BS_OpenSocket, and GlobalVariabl.IsSuprema1DevicesBusy is raised while a device operation runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using SOCK;
using System.Runtime.InteropServices;
using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;
using AccessControlCommon;
using AccessControlEnums;
using static AccessControlEnums.Enums;
using Enums = AccessControlEnums;
using System.Threading;
using SOCKbs;
using System.Net.NetworkInformation;
using System.Diagnostics;
using DAL;


namespace Suprema
{
    /// <summary>
    /// Holds the last configuration blocks read from a device plus fixed-size face buffers, so one
    /// instance carries state between calls. Because the config fields and ListFaceStationUsers are
    /// instance members, two calls running at once on the same instance would overwrite each
    /// other's cached blocks.
    /// </summary>
    public class FaceStation
    {
        /// <summary>
        /// Cached copies of device configuration blocks. Each read method overwrites its field with
        /// what the device returned. Each write block in SetDeviceSettings reads into the same
        /// field, changes only the fields the caller controls and marshals the whole struct back,
        /// so untouched fields keep the device's current values. Marshal.SizeOf on these fields
        /// sizes the unmanaged buffers, which works even before the field has ever been filled
        /// because only its type matters.
        /// </summary>
        AccessControlViewModel.SupremaStructures.BSSysInfoConfig m_SysInfoBST;
        AccessControlViewModel.SupremaStructures.FSDisplayConfig m_FSDisplayConfig;
        AccessControlViewModel.SupremaStructures.BSIPConfig m_ConfigBST;
        AccessControlViewModel.SupremaStructures.FSSerialConfig FSSerialConfig;
        AccessControlViewModel.SupremaStructures.FSOPModeConfig m_FSOPModeConfig;
        AccessControlViewModel.SupremaStructures.BS2485NetworkConfig FS485NetworkConfig;
        AccessControlViewModel.SupremaStructures.FSUSBConfig FSUSBConfig;
        AccessControlViewModel.SupremaStructures.BS2TnaEventConfig BS2TnaEventConfig;
        AccessControlViewModel.SupremaStructures.BSEntranceLimit BSEntranceLimit;
        AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig BS2TnaEventExConfig;
        /// <summary>
        /// Face buffer geometry: 102400 bytes per still-cut image for each of 5 face types, and 25
        /// templates of 2000 bytes per face type. Derived sizes used below: still-cut buffer 102400
        /// * 5 = 512000 bytes, template buffer 2000 * 5 * 25 = 250000 bytes. Header arrays faceLen
        /// and faceChecksum are indexed as faceType * 25 + templateIndex.
        /// </summary>
        public const Int32 BS_MAX_IMAGE_SIZE = 102400;
        public const Int32 BS_FST_MAX_FACE_TYPE = 5;
        public const Int32 BS_FST_MAX_FACE_TEMPLATE = 25;
        public const Int32 BS_FST_FACETEMPLATE_SIZE = 2000;
        /// <summary>
        /// Shared result list for ReadUserHeaderExFromDevice. It is cleared at the start of each
        /// call and handed to the caller by reference, so a list returned by one call is emptied
        /// and refilled by the next call on the same instance.
        /// </summary>
        List<CommonUserProperties> ListFaceStationUsers = new List<CommonUserProperties>();
        /// <summary>
        /// Unmanaged buffer sized for one FSUserHdrEx, allocated once when the instance is created.
        /// GetUsersFaceTemplateAndOtherDetailFromDevice copies the raw bytes of the last fetched
        /// user header into it.
        /// </summary>
        readonly IntPtr m_userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FSUserHdrEx)));
        /// <summary>
        /// Still-cut scratch buffer with one fixed 102400-byte slot per face type; face type i
        /// lands at offset i * 102400 regardless of how long the earlier images were.
        /// </summary>
        readonly byte[] m_StillcutData = new byte[BS_MAX_IMAGE_SIZE * BS_FST_MAX_FACE_TYPE];
        /// <summary>
        /// Template scratch buffer sized for every template of every face type (250000 bytes).
        /// </summary>
        readonly byte[] m_FaceTemplate = new byte[BS_FST_FACETEMPLATE_SIZE * BS_FST_MAX_FACE_TYPE * BS_FST_MAX_FACE_TEMPLATE];
        /// <summary>
        /// Set by the LAN block of SetDeviceSettings when the requested IP differs from the
        /// device's current one; reset at the start of each SetDeviceSettings call and read at its
        /// end to decide whether to reset the device network.
        /// </summary>
        bool IsIPAddressChanged = false;
        public FaceStation()
        {
        }

        #region READ
        /// <summary>
        /// Reads the IP and system-info blocks over UDP using the device address and ID in the
        /// settings object, without an open connection handle, and copies them into that object.
        /// Returns false if either read fails twice or anything throws; on failure after the first
        /// block, the network fields are already filled while the system-info fields are not.
        /// </summary>
        public bool ReadUDPConfig(Int32 m_Handle, ref FstSettingsList FSTSettingsList)
        {
            try
            {
                Int32 pLen = 0;
                // The buffer is sized from the managed BSIPConfig layout so the SDK can write the
                // whole block into it; PtrToStructure below relies on the same layout.
                IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(m_ConfigBST));
                // A nonzero return means failure. The call is repeated once after a one-second
                // pause; only a second failure frees the buffer and gives up, so a transient error
                // costs about one second instead of the whole read.
                if (BSSDK.BS_ReadConfigUDP(m_Handle, FSTSettingsList.DevAddress, FSTSettingsList.FST_ID, (Int32)BSSDK.ConfigType.CONFIG_USE_IPS, ref pLen, pConfig) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadConfigUDP(m_Handle, FSTSettingsList.DevAddress, FSTSettingsList.FST_ID, (Int32)BSSDK.ConfigType.CONFIG_USE_IPS, ref pLen, pConfig) != 0)
                    {
                        Marshal.FreeHGlobal(pConfig);
                        return false;
                    }
                }
                // PtrToStructure copies the block into a managed struct, which is why the
                // unmanaged buffer can be freed on the next line while m_ConfigBST stays usable.
                this.m_ConfigBST = (AccessControlViewModel.SupremaStructures.BSIPConfig)Marshal.PtrToStructure(pConfig, typeof(AccessControlViewModel.SupremaStructures.BSIPConfig));
                Marshal.FreeHGlobal(pConfig);
                FSTSettingsList.FST_DHCP = m_ConfigBST.useDHCP;
                FSTSettingsList.FST_UseServer = (m_ConfigBST.useServer == 0 ? false : true);
                FSTSettingsList.FST_SynvTimeWithServer = m_ConfigBST.syncTimeWithServer;
                FSTSettingsList.FST_gateway = System.Text.Encoding.ASCII.GetString(m_ConfigBST.gateway).TrimEnd('\0');
                if (Convert.ToString(m_ConfigBST.gateway[0]) == "0")
                    FSTSettingsList.FST_gateway = "0.0.0.0";
                if (FSTSettingsList.FST_gateway == null)
                    FSTSettingsList.FST_gateway = "0.0.0.0";
                FSTSettingsList.FST_SubnetMask = System.Text.Encoding.ASCII.GetString(m_ConfigBST.subnetMask).TrimEnd('\0');
                if (Convert.ToString(m_ConfigBST.subnetMask[0]) == "0")
                    FSTSettingsList.FST_SubnetMask = "0.0.0.0";
                if (FSTSettingsList.FST_SubnetMask == null)
                    FSTSettingsList.FST_SubnetMask = "0.0.0.0";
                FSTSettingsList.FST_ServerIP = System.Text.Encoding.ASCII.GetString(m_ConfigBST.serverIP).TrimEnd('\0');
                if (FSTSettingsList.FST_ServerIP == null)
                    FSTSettingsList.FST_ServerIP = "0.0.0.0";
                FSTSettingsList.FST_ServerPort = m_ConfigBST.serverPort;
                FSTSettingsList.FST_Port = m_ConfigBST.port;
                FSTSettingsList.FST_MaxConnection = m_ConfigBST.maxConnection;

                // pLen is reset before the second block because the SDK may have written the
                // previous block's length into it.
                pLen = 0;
                // Second block: system information, read with the same retry-once pattern and a
                // buffer sized from BSSysInfoConfig.
                IntPtr pSysInfo = Marshal.AllocHGlobal(Marshal.SizeOf(m_SysInfoBST));
                if (BSSDK.BS_ReadConfigUDP(m_Handle, FSTSettingsList.DevAddress, FSTSettingsList.FST_ID, (Int32)BSSDK.ConfigType.CONFIG_SYSINFO, ref pLen, pSysInfo) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadConfigUDP(m_Handle, FSTSettingsList.DevAddress, FSTSettingsList.FST_ID, (Int32)BSSDK.ConfigType.CONFIG_SYSINFO, ref pLen, pSysInfo) != 0)
                    {
                        Marshal.FreeHGlobal(pSysInfo);
                        return false;
                    }
                }
                this.m_SysInfoBST = (AccessControlViewModel.SupremaStructures.BSSysInfoConfig)Marshal.PtrToStructure(pSysInfo, typeof(AccessControlViewModel.SupremaStructures.BSSysInfoConfig));
                Marshal.FreeHGlobal(pSysInfo);
                // MAC, firmware, board, kernel and product name arrive as NUL-padded ASCII byte
                // arrays and are decoded the same way as the addresses. The product name is what
                // GetSettingsFromDevice later uses to derive the card type.
                FSTSettingsList.FST_MAC = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.macAddr).TrimEnd('\0');
                FSTSettingsList.FST_FWVersion = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.firmwareVer).TrimEnd('\0');
                FSTSettingsList.FST_BoardVersion = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.boardVer).TrimEnd('\0');
                FSTSettingsList.FST_KernelVersion = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.kernelVer).TrimEnd('\0');
                FSTSettingsList.FST_Language = m_SysInfoBST.language;
                FSTSettingsList.FST_ProductNamee = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.productName).TrimEnd('\0');
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a marshalling error, is logged and reported as a plain
                // false; callers cannot tell it apart from a device read failure.
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ReadUDPConfig", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the operation-mode block over an open handle and copies authentication,
        /// card-format, schedule and time-and-attendance fields into the settings object.
        /// GetSettingsFromDevice calls it before comparing the card bit order, byte order and
        /// format type against the values expected for the model.
        /// </summary>
        public bool ReadFaceAuthModeConfig(Int32 m_Handle, ref FstSettingsList FstSettingList)
        {
            try
            {
                IntPtr pvalue1 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSOPModeConfig));
                if (BSSDK.BS_ReadFSOPModeConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSOPModeConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalue1);
                        return false;
                    }
                }
                m_FSOPModeConfig = (AccessControlViewModel.SupremaStructures.FSOPModeConfig)Marshal.PtrToStructure(pvalue1, typeof(AccessControlViewModel.SupremaStructures.FSOPModeConfig));
                Marshal.FreeHGlobal(pvalue1);
                // Only the exact value 1 counts as private auth mode enabled, while the Wiegand
                // bypass below treats any nonzero value as enabled; a raw value of 2 therefore
                // reads as private mode off but bypass on.
                FstSettingList.FST_PrivateAuthoMode = (m_FSOPModeConfig.usePrivateAuthMode == 1 ? true : false);
                FstSettingList.FST_UseDetectFace = m_FSOPModeConfig.useDetectFace;
                FstSettingList.FST_MatchingTimeOut = m_FSOPModeConfig.matchTimeout;
                FstSettingList.FST_DualSchadule = m_FSOPModeConfig.dualSchedule;
                FstSettingList.FST_Cardmode = m_FSOPModeConfig.cardMode;
                FstSettingList.FST_CardAuthModeSchedule = m_FSOPModeConfig.cardAuthSchedule;
                // These three card-format values are the ones GetSettingsFromDevice compares with
                // the model's expected values before deciding whether to call
                // NormalizeCardSettings.
                FstSettingList.FST_CardBitOrder = m_FSOPModeConfig.cardIdBitOrder;
                FstSettingList.FST_cardByteOrder = m_FSOPModeConfig.cardIdByteOrder;
                FstSettingList.FST_CardFormatType = m_FSOPModeConfig.cardIdFormatType;
                FstSettingList.FST_FaceAuthModeSchedule = m_FSOPModeConfig.faceAuthSchedule;
                FstSettingList.FST_IdAuthSchedule = m_FSOPModeConfig.idAuthSchedule;
                FstSettingList.FST_TNAmode = m_FSOPModeConfig.tnaMode;
                FstSettingList.FST_useWiegandCardBypass = (m_FSOPModeConfig.useWiegandCardBypass == 0 ? false : true);
                FstSettingList.FST_dualModeOption = m_FSOPModeConfig.dualModeOption;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ReadFaceAuthModeConfig", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Read-modify-write of the operation-mode block that changes only the card ID format type,
        /// byte order and bit order. Every other operation-mode field is written back exactly as
        /// the device reported it. Returns false if the read or the write fails twice.
        /// </summary>
        public bool NormalizeCardSettings(int m_Handle, uint DeviceID, byte byteorder, byte bitorder, byte formattype)
        {
            try
            {
                IntPtr pvalue1 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSOPModeConfig));
                if (BSSDK.BS_ReadFSOPModeConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSOPModeConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalue1);
                        return false;
                    }
                }
                m_FSOPModeConfig = (AccessControlViewModel.SupremaStructures.FSOPModeConfig)Marshal.PtrToStructure(pvalue1, typeof(AccessControlViewModel.SupremaStructures.FSOPModeConfig));
                Marshal.FreeHGlobal(pvalue1);
                // Only these three fields are replaced; the rest of m_FSOPModeConfig still holds
                // what was just read from the device.
                m_FSOPModeConfig.cardIdFormatType = formattype;
                m_FSOPModeConfig.cardIdByteOrder = byteorder;
                m_FSOPModeConfig.cardIdBitOrder = bitorder;
                // A fresh unmanaged buffer receives the modified struct because the read buffer
                // was already freed after PtrToStructure.
                pvalue1 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSOPModeConfig));
                Marshal.StructureToPtr(m_FSOPModeConfig, pvalue1, true);
                if (BSSDK.BS_WriteFSOPModeConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_WriteFSOPModeConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalue1);
                        return false;
                    }
                }
                Marshal.FreeHGlobal(pvalue1);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "NormalizeCardSettings", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the IP block over an open handle and maps it onto the settings object with the
        /// same address decoding as ReadUDPConfig, plus the LAN type. Used by both settings
        /// readers, each of which wraps it in its own retry.
        /// </summary>
        public bool ReadLanConfig(Int32 m_Handle, ref FstSettingsList Settings)
        {
            try
            {
                Int32 pLen = 0;
                IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(m_ConfigBST));
                if (BSSDK.BS_ReadConfig(m_Handle, (Int32)BSSDK.ConfigType.CONFIG_USE_IPS, ref pLen, pConfig) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadConfig(m_Handle, (Int32)BSSDK.ConfigType.CONFIG_USE_IPS, ref pLen, pConfig) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pConfig);
                        return false;
                    }
                }
                this.m_ConfigBST = (AccessControlViewModel.SupremaStructures.BSIPConfig)Marshal.PtrToStructure(pConfig, typeof(AccessControlViewModel.SupremaStructures.BSIPConfig));
                Marshal.FreeHGlobal(pConfig);
                Settings.FST_DHCP = m_ConfigBST.useDHCP;
                Settings.FST_UseServer = (m_ConfigBST.useServer == 0 ? false : true);
                Settings.FST_SynvTimeWithServer = m_ConfigBST.syncTimeWithServer;
                Settings.FST_gateway = System.Text.Encoding.ASCII.GetString(m_ConfigBST.gateway).TrimEnd('\0');
                if (Convert.ToString(m_ConfigBST.gateway[0]) == "0")
                    Settings.FST_gateway = "0.0.0.0";
                if (Settings.FST_gateway == null)
                    Settings.FST_gateway = "0.0.0.0";
                Settings.FST_SubnetMask = System.Text.Encoding.ASCII.GetString(m_ConfigBST.subnetMask).TrimEnd('\0');
                if (Convert.ToString(m_ConfigBST.subnetMask[0]) == "0")
                    Settings.FST_SubnetMask = "0.0.0.0";
                if (Settings.FST_SubnetMask == null)
                    Settings.FST_SubnetMask = "0.0.0.0";
                Settings.FST_ServerIP = System.Text.Encoding.ASCII.GetString(m_ConfigBST.serverIP).TrimEnd('\0');
                if (Settings.FST_ServerIP == null)
                    Settings.FST_ServerIP = "0.0.0.0";
                Settings.FST_ServerPort = m_ConfigBST.serverPort;
                Settings.FST_Port = m_ConfigBST.port;
                Settings.FST_MaxConnection = m_ConfigBST.maxConnection;
                // LAN type is the one field this reader copies that ReadUDPConfig does not.
                Settings.LanType = m_ConfigBST.lanType;

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ReadLanConfig", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the system-information block over an open handle. In GetSettingsFromDevice it must
        /// run before the card-type lookup, since that lookup is keyed on FST_ProductNamee filled
        /// here.
        /// </summary>
        public bool ReadSysInfo2(Int32 m_Handle, ref FstSettingsList SettingsList)
        {
            try
            {
                IntPtr pvalue1 = Marshal.AllocHGlobal(Marshal.SizeOf(m_SysInfoBST));

                if (BSSDK.BS_ReadSysInfoConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadSysInfoConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalue1);
                        return false;
                    }
                }
                m_SysInfoBST = (AccessControlViewModel.SupremaStructures.BSSysInfoConfig)Marshal.PtrToStructure(pvalue1, typeof(AccessControlViewModel.SupremaStructures.BSSysInfoConfig));
                Marshal.FreeHGlobal(pvalue1);
                SettingsList.FST_MAC = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.macAddr).TrimEnd('\0');
                SettingsList.FST_FWVersion = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.firmwareVer).TrimEnd('\0');
                SettingsList.FST_BoardVersion = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.boardVer).TrimEnd('\0');
                SettingsList.FST_KernelVersion = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.kernelVer).TrimEnd('\0');
                // This language value comes from system info; when GetSettingsFromDevice later
                // calls ReadDisplayConfig, FST_Language is overwritten with the display block's
                // language.
                SettingsList.FST_Language = m_SysInfoBST.language;
                SettingsList.FST_ProductNamee = System.Text.Encoding.ASCII.GetString(m_SysInfoBST.productName).TrimEnd('\0');
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ReadSysInfo2", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the display block and copies language, background, timeouts, volume, date format,
        /// theme and voice settings into the settings object.
        /// </summary>
        public bool ReadDisplayConfig(Int32 m_Handle, ref FstSettingsList FSTsettings)
        {
            try
            {
                IntPtr pvalue1 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSDisplayConfig));
                if (BSSDK.BS_ReadFSDisplayConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSDisplayConfig(m_Handle, pvalue1) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalue1);
                        return false;
                    }
                }
                m_FSDisplayConfig = (AccessControlViewModel.SupremaStructures.FSDisplayConfig)Marshal.PtrToStructure(pvalue1, typeof(AccessControlViewModel.SupremaStructures.FSDisplayConfig));
                Marshal.FreeHGlobal(pvalue1);
                // Language, message timeout and backlight timeout are widened to int for the
                // settings object; SetDeviceSettings narrows them back with Convert.ToByte and
                // Convert.ToInt16, which throw if the values no longer fit.
                FSTsettings.FST_Language = (int)m_FSDisplayConfig.language;
                FSTsettings.FST_BackGround = m_FSDisplayConfig.background;
                FSTsettings.FST_TimeOut = m_FSDisplayConfig.timeout;
                FSTsettings.FST_volume = m_FSDisplayConfig.volume;
                FSTsettings.FST_msgTimeout = (int)m_FSDisplayConfig.msgTimeout;
                FSTsettings.FST_DateType = m_FSDisplayConfig.dateType;
                FSTsettings.FST_BackLightTimeout = (int)m_FSDisplayConfig.backlightTimeout;
                FSTsettings.FST_Them = m_FSDisplayConfig.bgTheme;
                FSTsettings.FST_DisplayDatetime = m_FSDisplayConfig.displayDateTime;
                FSTsettings.FST_UseVoice = m_FSDisplayConfig.useVoice;
                FSTsettings.FST_Reserved = m_FSDisplayConfig.reserved;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ReadDisplayConfig", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Connects by device ID, reads every user header stored on the device and converts each
        /// into CommonUserProperties, including a database comparison per user. Returns true with
        /// an untouched UserHeader when the device has no users. ResultCode is filled only by
        /// ConnectionManager.ConnectToDevice.
        /// </summary>
        public bool ReadUserHeaderExFromDevice(uint DeviceID, CardType CardType, ref List<CommonUserProperties> UserHeader, ref UInt16 ResultCode)
        {
            try
            {

                // The busy flag is raised for the whole operation; every return path in this
                // method, including the catch, clears it again.
                GlobalVariabl.IsSuprema1DevicesBusy = true;

                Int32 pHandle = -1;
                // The 50 passed here is a parameter of ConnectionManager.ConnectToDevice; on
                // failure that call sets ResultCode.
                if (ConnectionManager.ConnectToDevice(DeviceID, 50, ref pHandle, ref ResultCode) == false)
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                Int32 pEnrolledNum = -1;
                Int32 userCnt = 0;
                Int32 idxCnt = 0;
                // The shared list is cleared before the count is read, so even an early failure
                // below leaves it empty.
                ListFaceStationUsers.Clear();
                // Returns the number of users on the device in userCnt; the second counter is not
                // used afterwards.
                if (BSSDK.BS_GetUserFaceInfo(pHandle, ref userCnt, ref idxCnt) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetUserFaceInfo(pHandle, ref userCnt, ref idxCnt) != 0)//BS_SUCCESS
                    {
                        ConnectionManager.CloseConnection(DeviceID, pHandle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // An empty device is a success: the connection is closed and UserHeader keeps
                // whatever the caller passed in.
                if (userCnt == 0)
                {
                    ConnectionManager.CloseConnection(DeviceID, pHandle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return true;
                }
                AccessControlViewModel.SupremaStructures.FSUserHdrEx[] pUsers = new AccessControlViewModel.SupremaStructures.FSUserHdrEx[userCnt];
                // One contiguous unmanaged block holds all headers back to back: userCnt *
                // sizeof(FSUserHdrEx) bytes. userCnt is passed by reference to the next call,
                // which may update it.
                IntPtr pvalue1 = Marshal.AllocHGlobal(userCnt * Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.FSUserHdrEx)));
                if (BSSDK.BS_GetAllUserInfoFStationEx(pHandle, pvalue1, ref userCnt) != 0 && pEnrolledNum != -306)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetAllUserInfoFStationEx(pHandle, pvalue1, ref userCnt) != 0 && pEnrolledNum != -306)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalue1);
                        ConnectionManager.CloseConnection(DeviceID, pHandle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                for (int i = 0; i <= userCnt - 1; i++)
                {
                    CommonUserProperties TempUserCHeader = new CommonUserProperties();
                    // Header i starts at base + i * sizeof(FSUserHdrEx); with a header size of S,
                    // the fourth user (i = 3) is read from base + 3S. Int64 arithmetic keeps the
                    // address correct on 64-bit processes.
                    pUsers[i] = (AccessControlViewModel.SupremaStructures.FSUserHdrEx)Marshal.PtrToStructure(new IntPtr((pvalue1.ToInt64() + i * Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.FSUserHdrEx)))), typeof(AccessControlViewModel.SupremaStructures.FSUserHdrEx));

                    if (ValidateFSTUserHDRToCommon(pUsers[i], CardType, ref TempUserCHeader) == false)
                    {

                    }

                    ListFaceStationUsers.Add(TempUserCHeader);
                }
                Marshal.FreeHGlobal(pvalue1);
                // UserHeader now refers to the instance's shared list itself, not a copy.
                UserHeader = ListFaceStationUsers;
                ConnectionManager.CloseConnection(DeviceID, pHandle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ReadUserHeaderExFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        /// <summary>
        /// Converts a database-side user into the device header layout: maps auth mode codes, packs
        /// department and name into 48-element UTF-16 arrays, stores a SHA-256 hash of the
        /// decrypted password and converts the security level. Returns false, after logging, if any
        /// step throws.
        /// </summary>
        public bool ValidateFSTUserCommonToUserHDR(CommonUserProperties FSTUserCommonStructor, ref FSUserHdrEx FaceSTuserHDREX)
        {
            try
            {
                FSUserHdrEx TempFSUserHdrEx = new FSUserHdrEx();
                TempFSUserHdrEx.accessGroupMask = FSTUserCommonStructor.accessGroupMask;
                // Admin levels above 1 are written as 0, so a stored level of 2 becomes 0 on the
                // device while 0 and 1 pass through.
                TempFSUserHdrEx.adminLevel = Convert.ToUInt16((FSTUserCommonStructor.adminLevel > 1 ? 0 : FSTUserCommonStructor.adminLevel));
                FSUserHdrEx TempuserSTC = TempFSUserHdrEx;

                // Translates the application's auth mode code into the device's code. Examples: 17
                // becomes 0, 16 becomes 1, 1 becomes 2, and 6 becomes 10. Common code 0 and any
                // unlisted value (for example 5) become 65535. ValidateFSTUserHDRToCommon holds
                // the inverse table, where 65535 maps back to 0.
                switch (FSTUserCommonStructor.authMode)
                {
                    case 0:
                        TempuserSTC.authMode = 65535;
                        break;
                    case 17:
                        TempuserSTC.authMode = 0;
                        break;
                    case 16:
                        TempuserSTC.authMode = 1;
                        break;
                    case 1:
                        TempuserSTC.authMode = 2;
                        break;
                    case 13:
                        TempuserSTC.authMode = 3;
                        break;
                    case 12:
                        TempuserSTC.authMode = 4;
                        break;
                    case 11:
                        TempuserSTC.authMode = 5;
                        break;
                    case 10:
                        TempuserSTC.authMode = 6;
                        break;
                    case 9:
                        TempuserSTC.authMode = 7;
                        break;
                    case 8:
                        TempuserSTC.authMode = 8;
                        break;
                    case 7:
                        TempuserSTC.authMode = 9;
                        break;
                    case 6:
                        TempuserSTC.authMode = 10;
                        break;
                    case 15:
                        TempuserSTC.authMode = 11;
                        break;
                    case 14:
                        TempuserSTC.authMode = 12;
                        break;
                    default:
                        TempuserSTC.authMode = 65535;
                        break;
                }

                // The department is encoded as UTF-16 and copied into 48 ushorts (96 bytes). A
                // department of up to 48 characters fits; a longer one makes BlockCopy throw and
                // the whole conversion return false, as does a null department.
                byte[] department = System.Text.Encoding.Unicode.GetBytes(FSTUserCommonStructor.department);
                ushort[] pdepartment = new ushort[48];
                Array.Clear(pdepartment, 0, 48);
                Buffer.BlockCopy(department, 0, pdepartment, 0, department.Length);
                TempuserSTC.department = pdepartment;

                // Any nonzero disabled value is stored as 1.
                TempuserSTC.disabled = (Convert.ToByte(FSTUserCommonStructor.disabled == 0 ? false : true));

                //User Expire Date
                try
                {
                    TempuserSTC.expireDateTime = (uint)FSTUserCommonStructor.expireDateTime;
                }
                catch (Exception)
                {
                    TempuserSTC.expireDateTime = 2147483647; //Default value; 2038 year                    
                }
                TempuserSTC.headerVersion = FSTUserCommonStructor.headerVersion;
                // Convert.ToUInt32 on the 64-bit user ID throws OverflowException for IDs above
                // UInt32.MaxValue, which ends the conversion with false.
                TempuserSTC.ID = Convert.ToUInt32(FSTUserCommonStructor.UserID);

                //------Name
                ushort[] temparry2 = new ushort[48];
                TempuserSTC.name = new ushort[48];
                // Names containing any character above code 255 are converted by GetUnicodeArray,
                // reversed and truncated to 48 elements; other names take the ASCII branch below.
                if (FSTUserCommonStructor.name.Any(c => c > 255))//Persian or Arabic Character
                {
                    SomeUsefullFunctions MyClass = new SomeUsefullFunctions();
                    MyClass.GetUnicodeArray(FSTUserCommonStructor.name, ref temparry2);
                    Array.Copy(temparry2.Reverse<ushort>().ToArray<ushort>(), 0, TempuserSTC.name, 0, (temparry2.Length >= 48 ? 48 : temparry2.Length));
                }
                else//English or Numeric Character
                {
                    // Each ASCII byte of the name is widened into one ushort slot, at most 48 of
                    // them, so "Ali" becomes slots 65, 108, 105 followed by zeros.
                    Array.Copy(System.Text.Encoding.ASCII.GetBytes(FSTUserCommonStructor.name), 0, TempuserSTC.name, 0, (System.Text.Encoding.ASCII.GetBytes(FSTUserCommonStructor.name).Length >= 48 ? 48 : System.Text.Encoding.ASCII.GetBytes(FSTUserCommonStructor.name).Length));
                }


                // The password array length is half the stored PasswordFaceST byte length; a
                // 32-byte stored value gives 16 ushorts, exactly the room the 32-byte hash needs
                // below.
                TempuserSTC.password = new ushort[(int)(FSTUserCommonStructor.PasswordFaceST.Length * 0.5)];

                EncryptionLayer.Encryption Encrypt = new EncryptionLayer.Encryption();
                // The stored password is AES-encrypted text; it is decrypted to the plain string
                // and then hashed, so the device receives only the 32-byte SHA-256 digest of its
                // ASCII bytes.
                string sharedString = Encrypt.AES_Decrypt(FSTUserCommonStructor.password);
                string stringForSTP = sharedString;
                ASCIIEncoding asciiP = new ASCIIEncoding();
                Byte[] passwordSTP = asciiP.GetBytes(stringForSTP);

                byte[] hashDataSTP = new byte[32];
                // Encrypt password using SHA256

                BSSDK.BS_EncryptSHA256(passwordSTP, passwordSTP.Length, hashDataSTP);

                // The 32 hash bytes are copied into the ushort array, which therefore must be at
                // least 16 elements; a shorter PasswordFaceST makes BlockCopy throw and the
                // conversion return false.
                Buffer.BlockCopy(hashDataSTP, 0, TempuserSTC.password, 0, hashDataSTP.Length);

                TempuserSTC.reserved = new UInt32[10];

                // Security levels are translated through SecurityLevel for the Suprema1 device
                // type; ValidateFSTUserHDRToCommon applies the reverse lookup.
                TempuserSTC.securityLevel = (UInt16)SecurityLevel.GetDevicePrivateSecurityLevelFromCommon(Enums.Enums.DeviceType.Suprema1, (int)FSTUserCommonStructor.securityLevel);

                //User Registration Date
                try
                {
                    TempuserSTC.startDateTime = (uint)FSTUserCommonStructor.startDateTime;
                }
                catch (Exception)
                {
                    TempuserSTC.startDateTime = 0; //Default value
                }
                TempuserSTC.statusMask = FSTUserCommonStructor.statusMask;

                // The ref parameter is only assigned after every field converted, so on failure
                // the caller's header is left as it was.
                FaceSTuserHDREX = TempuserSTC;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ValidateFSTUserCommonToUserHDR", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Converts a device user header into CommonUserProperties and then compares it against the
        /// user's database row and stored face data, setting StatusInDataBase to NotExist, Exist or
        /// ExistWithDiff and flagging each differing field. Returns false if anything throws or if
        /// the stored biometric data cannot be loaded.
        /// </summary>
        public bool ValidateFSTUserHDRToCommon(FSUserHdrEx FaceSTuserHDREX, CardType CardType, ref CommonUserProperties FSTUserCommonStructor)
        {
            try
            {
                FSTUserCommonStructor.UserID = FaceSTuserHDREX.ID;
                FSTUserCommonStructor.timedAntiPassback = 0;
                FSTUserCommonStructor.statusMask = FaceSTuserHDREX.statusMask;
                FSTUserCommonStructor.startDateTime = FaceSTuserHDREX.startDateTime; //miladi
                FSTUserCommonStructor.securityLevel = (ushort)SecurityLevel.GetCommonSecurityLevel(Enums.Enums.DeviceType.Suprema1, (int)FaceSTuserHDREX.securityLevel);
                FSTUserCommonStructor.NumOfFaceType = FaceSTuserHDREX.numOfFaceType;
                // iReserved is all zeros, so Reserved2 always becomes "0" followed by fourteen
                // ",0" entries: fifteen zeros joined by commas.
                uint[] iReserved = new uint[15];
                Array.Clear(iReserved, 0, 15);
                string reservedIST = "0";
                for (int i = 1; i <= 14; i++)
                {
                    reservedIST = reservedIST + "," + iReserved[i].ToString();
                }
                FSTUserCommonStructor.Reserved2 = reservedIST;
                byte[] pReserved1 = new byte[2];
                Array.Clear(pReserved1, 0, 2);
                FSTUserCommonStructor.Reserved1 = pReserved1;

                string reserved = "";
                // The device's reserved values are joined as comma-separated decimals; the
                // header's reserved array must hold at least 10 entries or indexing throws.
                reserved = System.Convert.ToString(FaceSTuserHDREX.reserved[0]);
                for (int i = 1; i <= 9; i++)
                {
                    reserved = reserved + "," + System.Convert.ToString(FaceSTuserHDREX.reserved[i]);
                }
                FSTUserCommonStructor.reserved = reserved;


                // The device password field is copied byte for byte (two bytes per ushort) into
                // PasswordFaceST, which is what the password checksum comparison below reads.
                byte[] bytePasswordSTP = new byte[FaceSTuserHDREX.password.Length * 2];
                Buffer.BlockCopy(FaceSTuserHDREX.password, 0, bytePasswordSTP, 0, bytePasswordSTP.Length);
                FSTUserCommonStructor.PasswordFaceST = new byte[17];
                FSTUserCommonStructor.PasswordFaceST = bytePasswordSTP;

                EncryptionLayer.Encryption Encrypt = new EncryptionLayer.Encryption();
                // The device holds no plaintext password, so the text password is set to the
                // encrypted form of an empty string.
                FSTUserCommonStructor.password = Encrypt.AES_Encrypt("");
                FSTUserCommonStructor.OPmode_BLN = 0;

                // The name array is read as UTF-16 bytes and trailing NULs are trimmed; both
                // branches below then store the trimmed string.
                byte[] buffer = new byte[(int)(FaceSTuserHDREX.name.Length * 2)];
                Buffer.BlockCopy(FaceSTuserHDREX.name, 0, buffer, 0, buffer.Length);
                string temp = "";


                temp = Encoding.Unicode.GetString(buffer).TrimEnd('\0');
                if (temp.Any(c => c > 255))//Persian or Arabic Character
                {
                    try
                    {
                        FSTUserCommonStructor.name = temp.ToString().Trim();
                    }
                    catch (Exception)
                    {
                        FSTUserCommonStructor.name = "";
                    }
                }
                else//English or Numeric Character
                {
                    FSTUserCommonStructor.name = temp.ToString().Trim();
                }


                if (FSTUserCommonStructor.name == null)
                    FSTUserCommonStructor.name = "";
                FSTUserCommonStructor.headerVersion = FaceSTuserHDREX.headerVersion;
                FSTUserCommonStructor.FP7000card = "";
                byte[] fingerType = new byte[10];
                Array.Clear(fingerType, 0, 10);
                FSTUserCommonStructor.FingerType = fingerType;
                FSTUserCommonStructor.FingerID_Toosun = FaceSTuserHDREX.ID;
                //User Expire Date
                FSTUserCommonStructor.expireDateTime = (long)FaceSTuserHDREX.expireDateTime;
                byte[] DuressMask = new byte[10];
                Array.Clear(DuressMask, 0, 10);
                FSTUserCommonStructor.DuressMask = DuressMask;
                FSTUserCommonStructor.Dualmode_BLN = 0;
                FSTUserCommonStructor.disabled = (short)FaceSTuserHDREX.disabled;

                byte[] department = new byte[(int)(FaceSTuserHDREX.department.Length * 2)];
                Buffer.BlockCopy(FaceSTuserHDREX.department, 0, department, 0, department.Length);
                FSTUserCommonStructor.department = System.Text.Encoding.Unicode.GetString(department);

                FSTUserCommonStructor.CommandCardFlag_BLN = 0;
                FSTUserCommonStructor.CardversionOrVersion = 0;
                FSTUserCommonStructor.CommandCardFlag_BLN = 0;
                FSTUserCommonStructor.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                // A nonzero card ID produces exactly one card, typed with the caller's CardType
                // and dated now; a zero card ID leaves the list empty.
                if (FaceSTuserHDREX.cardID != 0)
                {
                    AccessControlViewModel.UserBiometricData.Card TempCard = new AccessControlViewModel.UserBiometricData.Card();
                    TempCard.Brand = DeviceBrandFlag.Suprema; //ورود کارت از طریق دستگاه همیشه با برند سوپرما است
                    TempCard.ByPass = (FaceSTuserHDREX.bypassCard == 0 ? false : true);
                    TempCard.CardID = (UInt64)FaceSTuserHDREX.cardID;
                    TempCard.CardType = CardType;
                    TempCard.Card_CustomID = FaceSTuserHDREX.customID;
                    TempCard.RegisterDate = DateTime.Now;

                    FSTUserCommonStructor.cards.Add(TempCard);
                }


                // Inverse of the table in ValidateFSTUserCommonToUserHDR: device 0 becomes 17, 1
                // becomes 16, 5 becomes 11, 12 becomes 14, and unlisted codes such as 65535 become
                // 0. The common code 5 has no mapping in either direction, so it does not survive
                // a round trip.
                FSTUserCommonStructor.authMode = FaceSTuserHDREX.authMode;
                switch (FaceSTuserHDREX.authMode)
                {
                    case 0:
                        FSTUserCommonStructor.authMode = 17;
                        break;
                    case 1:
                        FSTUserCommonStructor.authMode = 16;
                        break;
                    case 2:
                        FSTUserCommonStructor.authMode = 1;
                        break;
                    case 3:
                        FSTUserCommonStructor.authMode = 13;
                        break;
                    case 4:
                        FSTUserCommonStructor.authMode = 12;
                        break;
                    case 6:
                        FSTUserCommonStructor.authMode = 10;
                        break;
                    case 7:
                        FSTUserCommonStructor.authMode = 9;
                        break;
                    case 8:
                        FSTUserCommonStructor.authMode = 8;
                        break;
                    case 9:
                        FSTUserCommonStructor.authMode = 7;
                        break;
                    case 10:
                        FSTUserCommonStructor.authMode = 6;
                        break;
                    case 5:
                        FSTUserCommonStructor.authMode = 11;
                        break;
                    case 11:
                        FSTUserCommonStructor.authMode = 15;
                        break;
                    case 12:
                        FSTUserCommonStructor.authMode = 14;
                        break;
                    default:
                        FSTUserCommonStructor.authMode = 0;
                        break;
                }

                FSTUserCommonStructor.authLimitCount = 0;
                FSTUserCommonStructor.adminLevel = Convert.ToByte(FaceSTuserHDREX.adminLevel);
                FSTUserCommonStructor.AccessRelay_Toosun = 1;
                FSTUserCommonStructor.accessGroupMask = FaceSTuserHDREX.accessGroupMask;
                FSTUserCommonStructor.NumOfFace = FaceSTuserHDREX.numOfFace;
                FSTUserCommonStructor.NumOfFinger = 0;
                FSTUserCommonStructor.NumOfFaceType = FaceSTuserHDREX.numOfFaceType;
                FSTUserCommonStructor.NumOfUpdatedFace = FaceSTuserHDREX.numOfUpdatedFace;
                // The comparison below runs against the user's row in the users table; a missing
                // row marks the user NotExist and skips all checks.
                SQLSelectt sqlSelect = new SQLSelectt();
                DataTable dt = new DataTable();
                sqlSelect.GetUserPropertiesFromTblUsers(FaceSTuserHDREX.ID, ref dt);
                if (dt.Rows.Count == 0)
                {
                    FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.NotExist;
                }
                else
                {
                    FSTUserCommonStructor.StatusInDataBaseDetail = new UserStatusDetail();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each row starts as Exist; any mismatch below raises it to ExistWithDiff
                        // and sets the matching detail flag, and nothing lowers it again for that
                        // row.
                        FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.Exist;//Exist
                        if (Convert.ToByte(dr["AdminLevel"]) != FSTUserCommonStructor.adminLevel)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (Convert.ToInt32(dr["SecurityLevel"]) != FSTUserCommonStructor.securityLevel)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.SecyrityLevelIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (Convert.ToUInt16(dr["authMode"]) != FSTUserCommonStructor.authMode)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.AuthModeIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (Convert.ToByte(dr["bypassCard"]) != FSTUserCommonStructor.bypassCard)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.BypassCardIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (Convert.ToInt16(dr["disabled"]) != FSTUserCommonStructor.disabled)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.disabledIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (Convert.ToInt64(dr["startDateTime"]) != FSTUserCommonStructor.startDateTime)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.startDateTimeIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (Convert.ToInt64(dr["expireDateTime"]) != FSTUserCommonStructor.expireDateTime)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.expireDateTimeIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }

                        // Three checksums drive the password comparison: CheckSum_1 over the hash
                        // stored in the database, CheckSum_2 over the device's password bytes, and
                        // CheckSum_3 over a fresh SHA-256 of the decrypted database password.
                        EncryptionLayer.Encryption Decrypt = new EncryptionLayer.Encryption();
                        string sharedString = Decrypt.AES_Decrypt(Convert.ToString(dr["PassWord_String"]));
                        string stringForSTP = sharedString;
                        ASCIIEncoding asciiP = new ASCIIEncoding();
                        Byte[] passwordSTP = asciiP.GetBytes(stringForSTP);

                        byte[] hashDataSTP = new byte[32];
                        // Encrypt password using SHA256

                        BSSDK.BS_EncryptSHA256(passwordSTP, passwordSTP.Length, hashDataSTP);

                        int CheckSum_1 = SomeUsefullFunctions.GetFingerCheckSum((byte[])dr["Pasword_FaceSTtype"]);
                        int CheckSum_2 = SomeUsefullFunctions.GetFingerCheckSum(FSTUserCommonStructor.PasswordFaceST);
                        int CheckSum_3 = SomeUsefullFunctions.GetFingerCheckSum(hashDataSTP);
                        // Cases by which checksums are zero. Empty decrypted password with both
                        // stored and device checksums nonzero: differ only if those two differ.
                        // All three zero: no difference. Exactly one of the three nonzero, or only
                        // the device checksum zero: a difference. Only CheckSum_3 zero: compare
                        // stored with device. Combinations not listed, such as only the database
                        // checksum zero, fall through without a flag.
                        if (sharedString == "" && CheckSum_1 != 0 && CheckSum_2 != 0)
                        {
                            if (CheckSum_1 != CheckSum_2)
                            {
                                FSTUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                                FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                            }
                        }
                        else if (CheckSum_3 == 0 && CheckSum_1 == 0 && CheckSum_2 == 0)
                        {
                        }
                        else if (CheckSum_3 == 0 && CheckSum_1 == 0 && CheckSum_2 != 0)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        else if (CheckSum_3 == 0 && CheckSum_1 != 0 && CheckSum_2 == 0)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        else if (CheckSum_3 != 0 && CheckSum_1 == 0 && CheckSum_2 == 0)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        else if (CheckSum_3 != 0 && CheckSum_1 != 0 && CheckSum_2 == 0)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        else if (CheckSum_3 == 0 && CheckSum_1 != 0 && CheckSum_2 != 0)
                        {
                            if (CheckSum_1 != CheckSum_2)
                            {
                                FSTUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                                FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                            }
                        }
                        else if (CheckSum_3 != 0 && CheckSum_1 != 0 && CheckSum_2 != 0)
                        {
                            // With all three nonzero, any unequal pair counts as a difference; the
                            // non-short-circuit | evaluates all three comparisons.
                            if (CheckSum_3 != CheckSum_1 | CheckSum_3 != CheckSum_2 | CheckSum_1 != CheckSum_2)
                            {
                                FSTUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                                FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                            }
                        }
                        // The device side is always the ten zero bytes set above, so any stored
                        // duress mask that does not decode to the same string is reported as a
                        // difference.
                        if (System.Text.Encoding.UTF8.GetString((byte[])dr["duressMask"]) != System.Text.Encoding.UTF8.GetString(FSTUserCommonStructor.DuressMask))
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.duressMaskIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (Convert.ToInt32(dr["Dualmode_BLN"]) != FSTUserCommonStructor.Dualmode_BLN)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.Dualmode_BLNisDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }

                        // Loads the user's stored face data; if that load fails, the whole method
                        // returns false with the status fields only partly filled.
                        SQLSelectt sqlSelect1 = new SQLSelectt();
                        AccessControlViewModel.UserBiometricData UserBioMetric = new UserBiometricData();
                        if (sqlSelect1.GetBioMetricDataOfOneUserFromDB(FaceSTuserHDREX.ID, (int)Enums.Enums.UserBioMetricFlag.Suprema1Face, ref UserBioMetric) == false)
                            return false;
                        SomeUsefullFunctions UsefullFunctions = new SomeUsefullFunctions();
                        // Face counts per face type and update counts are compared element by
                        // element through CompareTowUshortArray, while the number of face types is
                        // compared against FaceCount.
                        if (UsefullFunctions.CompareTowUshortArray(UserBioMetric.Infos.Suprema1Face.NumOfFace, FSTUserCommonStructor.NumOfFace) == false)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.NumOfFaceIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (UserBioMetric.Infos.Suprema1Face.FaceCount != FSTUserCommonStructor.NumOfFaceType)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.NumOfFaceTypeIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        if (UsefullFunctions.CompareTowUshortArray(UserBioMetric.Infos.Suprema1Face.NumOfUpdatedFace, FSTUserCommonStructor.NumOfUpdatedFace) == false)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.NumOfUpdatedFaceIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }

                        if (FSTUserCommonStructor.cards == null)
                            FSTUserCommonStructor.cards = new List<UserBiometricData.Card>();

                        // The device reports at most one card, so this compares that count (0 or
                        // 1) with the number of stored cards of the same CardType; a user with two
                        // stored cards of that type is always reported as different.
                        int countNo = UserBioMetric.Cards.FindAll(x => x.CardType == CardType).Count;
                        if (FSTUserCommonStructor.cards.Count != countNo)
                        {
                            FSTUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                        }
                        else if (FSTUserCommonStructor.cards.Count == countNo)
                        {
                            // When counts match, Normal and WiegandCardNumeric are accepted
                            // without comparing IDs; the two Wiegand branches below also require
                            // the IDs to match.
                            switch (CardType)
                            {
                                case CardType.Normal:

                                    break;
                                case CardType.WiegandCardNormal:
                                    //----Probability of error in wiegand mode
                                    foreach (var item in FSTUserCommonStructor.cards)
                                    {
                                        // For WiegandCardNormal the device card must match a
                                        // stored card of that type with the same ID whose brand is
                                        // not Suprema; a matching Suprema-brand card does not
                                        // count.
                                        List<UserBiometricData.Card> Cards = UserBioMetric.Cards.FindAll(x => x.Brand != DeviceBrandFlag.Suprema && x.CardType == CardType.WiegandCardNormal && x.CardID == item.CardID);
                                        if (Cards != null && Cards.Count == 0)
                                        {
                                            FSTUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                                        }
                                    }

                                    break;
                                case CardType.WiegandCardNumeric:
                                    break;
                                case CardType.WiegandCardFullByte:
                                    foreach (var item in FSTUserCommonStructor.cards)
                                    {
                                        // For WiegandCardFullByte any brand is accepted as long as
                                        // type and ID match.
                                        List<UserBiometricData.Card> Cards = UserBioMetric.Cards.FindAll(x => x.CardType == CardType.WiegandCardFullByte && x.CardID == item.CardID);
                                        if (Cards != null && Cards.Count == 0)
                                        {
                                            FSTUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            FSTUserCommonStructor.StatusInDataBase = (int)Enums.Enums.UserStatusInDatabase.ExistWithDiff;//DataBaseHasDiffrence
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "ValidateFSTUserHDRToCommon", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
        }


        #endregion

        #region Write

        /// <summary>
        /// Loads one user and their face data from the database, converts them to the device header
        /// layout and enrolls them on an already open handle. ResultCode names the failing step,
        /// and successTransferedFace receives the number of face types sent on success.
        /// </summary>
        public bool EnrollUserToDevice(int m_Handle, UInt32 UserID, CardType CardType, ref byte successTransferedFace, ref UInt16 ResultCode)
        {
            SQLSelectt sqlSelect = new SQLSelectt();
            try
            {
                DataTable dt = new DataTable();
                // A database error and a missing user are kept apart: the first sets
                // FailedToLoadUserInfoFromDataBase, the second UserIDNotExists.
                if (sqlSelect.GetUserPropertiesFromTblUsers(UserID, ref dt) == false)
                {
                    if (dt != null)
                        dt.Dispose();
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToLoadUserInfoFromDataBase;
                    ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "FaceStation.EnrollUserToDevice()", new Exception("The method sqlSelect.GetUserPropertiesFromTblUsers() returned with error."), "User ID: " + UserID.ToString(), EventLogEntryType.Error);
                    return false;
                }
                if (dt == null || dt.Rows.Count == 0)
                {
                    if (dt != null)
                        dt.Dispose();
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.UserIDNotExists;
                    ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "FaceStation.EnrollUserToDevice()", new Exception("User ID not exists in database."), "User ID: " + UserID.ToString(), EventLogEntryType.Error);
                    return false;
                }
                FSUserHdrEx userFSTDeviceHeader = new FSUserHdrEx();
                CommonUserProperties userCHeader = new CommonUserProperties();


                // Every path inside the loop returns, so only the first row of the result is used.
                foreach (DataRow dr in dt.Rows)
                {
                    userCHeader.accessGroupMask = Convert.ToUInt32(dr["accessGroupMask"]);
                    // Admin levels above 1 are clamped to 0 here as well as in the conversion.
                    userCHeader.adminLevel = (Convert.ToByte(dr["adminLevel"]) > 1 ? (Byte)0 : Convert.ToByte(dr["adminLevel"]));
                    userCHeader.authLimitCount = Convert.ToUInt16(dr["authLimitCount"]);
                    userCHeader.authMode = Convert.ToUInt16(dr["authMode"]);
                    userCHeader.CardversionOrVersion = Convert.ToInt32(dr["version"]);
                    userCHeader.CommandCardFlag_BLN = Convert.ToByte(dr["CommandCardFlag_BLN"]);

                    SQLSelectt GetdepartmentStrcture = new SQLSelectt();
                    // The stored department is looked up from the row's PartID, so the device
                    // receives the part name rather than the raw ID.
                    userCHeader.department = GetdepartmentStrcture.FindPartNameFromPartID_ToTransferToDevice(Convert.ToInt32(dr["PartID"]));

                    userCHeader.disabled = Convert.ToInt16(dr["disabled"]);
                    userCHeader.Dualmode_BLN = Convert.ToInt32(dr["Dualmode_BLN"]);
                    userCHeader.DuressMask = (byte[])dr["DuressMask"];
                    userCHeader.expireDateTime = Convert.ToInt64(dr["expireDateTime"]);
                    userCHeader.FingerID_Toosun = Convert.ToUInt32(dr["User_ID"]);
                    userCHeader.FingerType = new byte[10];
                    userCHeader.FP7000card = Convert.ToString(dr["User_FPcard"]);
                    userCHeader.headerVersion = Convert.ToUInt16(dr["headerVersion"]);
                    userCHeader.name = Convert.ToString(dr["Name"]);
                    userCHeader.NumOfFace = new UInt16[BS_FST_MAX_FACE_TYPE];
                    userCHeader.OPmode_BLN = Convert.ToInt32(dr["OPmode_BLN"]);
                    userCHeader.password = Convert.ToString(dr["password_string"]);
                    userCHeader.PasswordFaceST = (byte[])dr["Pasword_FaceSTtype"];
                    userCHeader.reserved = Convert.ToString(dr["reserved"]);
                    userCHeader.Reserved1 = (byte[])dr["Reserved1"];
                    userCHeader.Reserved2 = Convert.ToString(dr["Reserved2"]);
                    userCHeader.securityLevel = Convert.ToUInt16(dr["securityLevel"]);
                    userCHeader.startDateTime = Convert.ToInt64(dr["startDateTime"]);
                    userCHeader.StatusInDataBase = (UInt16)Enums.Enums.UserStatusInDatabase.TransferedToDevice;
                    userCHeader.StatusInDataBaseDetail = new UserStatusDetail();
                    userCHeader.statusMask = Convert.ToUInt16(dr["statusMask"]);
                    userCHeader.timedAntiPassback = Convert.ToUInt16(dr["timedAntiPassback"]);
                    userCHeader.UserID = Convert.ToUInt64(dr["User_ID"]);

                    // Converts the assembled properties into the device header; the card and face
                    // fields are filled afterwards from the biometric data.
                    if (ValidateFSTUserCommonToUserHDR(userCHeader, ref userFSTDeviceHeader) == false)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.SomeThingIsWrongInEnrolUserToselectedDevice;
                        ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "FaceStation.EnrollUserToDevice()", new Exception("The method ValidateFSTUserCommonToUserHDR() returned with error."), "User ID: " + UserID.ToString(), EventLogEntryType.Error);
                        return false;
                    }
                    // Picks the extra biometric flag for the card type; for Normal it stays
                    // DefaultNoData and only the plain Suprema1Face flag is requested.
                    Enums.Enums.UserBioMetricFlag UserBioMetricFace = Enums.Enums.UserBioMetricFlag.DefaultNoData;
                    switch (CardType)
                    {
                        case CardType.Normal:

                            break;
                        case CardType.WiegandCardNormal:
                            UserBioMetricFace = Enums.Enums.UserBioMetricFlag.Suprema1FaceProCardNormal;
                            break;
                        case CardType.WiegandCardNumeric:
                            UserBioMetricFace = Enums.Enums.UserBioMetricFlag.Suprema1FaceProCardNumeric;
                            break;
                        case CardType.WiegandCardFullByte:
                            UserBioMetricFace = Enums.Enums.UserBioMetricFlag.Suprema1FaceProCardFullByte;
                            break;
                        default:
                            break;
                    }
                    UserBiometricData UserBioMetric = new UserBiometricData();
                    // The request flag is the sum of Suprema1Face and the card-type flag, so a
                    // WiegandCardNormal user is fetched with Suprema1Face +
                    // Suprema1FaceProCardNormal.
                    if (sqlSelect.GetBioMetricDataOfOneUserFromDB(UserID, (int)Enums.Enums.UserBioMetricFlag.Suprema1Face + (int)UserBioMetricFace, ref UserBioMetric) == false)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToGetUserBioMetricFromDataBase;
                        ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "FaceStation.EnrollUserToDevice()", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "User ID: " + UserID.ToString(), EventLogEntryType.Error);
                        return false;
                    }

                    userCHeader.cards = new List<UserBiometricData.Card>();
                    if (UserBioMetric.Cards != null && UserBioMetric.Cards.Count > 0)
                    {
                        //------Note:Only  one off card number can be in facestation device. because FST checking only facetemplate+cardnumber(not compare facetemplate by desire user)
                        if (CardType == CardType.WiegandCardNormal)
                        {
                            // For WiegandCardNormal, cards of Suprema brand are dropped first so
                            // the card sent is one from another brand when the user has one.
                            UserBioMetric.Cards.RemoveAll(x => x.Brand == DeviceBrandFlag.Suprema);
                        }
                        if (UserBioMetric.Cards.Count > 0)
                        {
                            // Only the first remaining card is sent. The (UInt32) cast of the
                            // 64-bit card ID keeps only the low 32 bits in the default unchecked
                            // context.
                            userFSTDeviceHeader.cardID = (UInt32)UserBioMetric.Cards[0].CardID;
                            userFSTDeviceHeader.customID = UserBioMetric.Cards[0].Card_CustomID;
                            userFSTDeviceHeader.bypassCard = (byte)(UserBioMetric.Cards[0].ByPass ? 1 : 0);
                        }
                    }
                    else
                    {
                        userFSTDeviceHeader.cardID = 0;
                        userFSTDeviceHeader.customID = 0;
                    }
                    // The number of face types sent equals the number of still-cut images stored;
                    // no images means 0.
                    if (UserBioMetric.SupremaFace.ImageDataList != null && UserBioMetric.SupremaFace.ImageDataList.Count > 0)
                    {
                        userFSTDeviceHeader.numOfFaceType = Convert.ToUInt16(UserBioMetric.SupremaFace.ImageDataList.Count);
                    }
                    else
                    {
                        userFSTDeviceHeader.numOfFaceType = 0;
                    }
                    UInt16[] pTempReserved = new UInt16[10];
                    Array.Clear(pTempReserved, 0, 10);
                    // Face lengths, checksums, update indices and per-type template counts are
                    // copied from the stored data as they are, so they must match the image and
                    // template buffers passed to the SDK.
                    userFSTDeviceHeader.numOfUpdatedFace = UserBioMetric.SupremaFace.NumOfUpdatedFace;
                    userFSTDeviceHeader.faceChecksum = UserBioMetric.SupremaFace.CheckSum;
                    userFSTDeviceHeader.faceLen = UserBioMetric.SupremaFace.FaceLen;
                    userFSTDeviceHeader.faceTemp = pTempReserved;
                    userFSTDeviceHeader.faceUpdatedIndex = UserBioMetric.SupremaFace.faceUpdatedIndex;
                    userFSTDeviceHeader.faceStillcutLen = UserBioMetric.SupremaFace.FaceStillCutLen;
                    userFSTDeviceHeader.numOfFace = UserBioMetric.SupremaFace.numOfFace;
                    byte[] FaceSTImageData = new byte[BS_MAX_IMAGE_SIZE * BS_FST_MAX_FACE_TYPE];
                    Array.Clear(FaceSTImageData, 0, BS_MAX_IMAGE_SIZE * BS_FST_MAX_FACE_TYPE - 1);
                    // The arrays handed to the SDK are the ones held by UserBioMetric.SupremaFace;
                    // the freshly allocated buffers above are replaced by those references.
                    FaceSTImageData = UserBioMetric.SupremaFace.ImageData;
                    byte[] TempFaceSTTemplateData = new byte[BS_FST_FACETEMPLATE_SIZE * BS_FST_MAX_FACE_TYPE * BS_FST_MAX_FACE_TEMPLATE];
                    TempFaceSTTemplateData = UserBioMetric.SupremaFace.FaceTemplates;
                    IntPtr ptrUserHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FSUserHdrEx)));
                    Marshal.StructureToPtr(userFSTDeviceHeader, ptrUserHdr, true);
                    try
                    {
                        // Enrollment is retried once after a second; only the code from the second
                        // attempt is logged.
                        if (BSSDK.BS_EnrollUserFStationEx(m_Handle, ptrUserHdr, FaceSTImageData, TempFaceSTTemplateData) != 0)
                        {
                            Thread.Sleep(1000);
                            Int32 resultCodeOfSDK = BSSDK.BS_EnrollUserFStationEx(m_Handle, ptrUserHdr, FaceSTImageData, TempFaceSTTemplateData);
                            if (resultCodeOfSDK != 0)
                            {
                                Marshal.FreeHGlobal(ptrUserHdr);
                                ResultCode = (UInt16)Enums.Enums.ServerResultCode.TransferUsersFromServerToSelectedDeviceFail;
                                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "FaceStation.EnrollUserToDevice()", new Exception("The method BSSDK.BS_EnrollUserFStationEx() returned with error code: " + resultCodeOfSDK.ToString()), "User ID: " + UserID.ToString(), EventLogEntryType.Error);
                                return false;
                            }
                        }
                        Marshal.FreeHGlobal(ptrUserHdr);
                        // The count of image entries is cast to byte for the caller.
                        successTransferedFace = (byte)UserBioMetric.SupremaFace.ImageDataList.Count();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "FaceStation.EnrollUserToDevice()", ex, "User ID: " + UserID.ToString(), EventLogEntryType.Error);
                        return false;
                    }
                }
                dt.Dispose();
                return false;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "FaceStation.EnrollUserToDevice()", ex, "User ID: " + UserID.ToString(), EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Copies one user from the device into the database over an open handle. For an existing
        /// user, OverWrite replaces the user entirely, MergeData (checked only when OverWrite is
        /// false) replaces only face data and merges the card, and with neither set nothing is
        /// written. A user not yet in the database is inserted with header, face images, templates
        /// and card. A finally block always marks the user grid as stale.
        /// </summary>
        public bool GetUsersFaceTemplateAndOtherDetailFromDevice(UInt32 UserID, Int32 m_Handle, string PartName, bool MergeData, bool OverWrite, CardType CardType, ref UInt16 ResultCode)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                SQLSelectt UserSqlSelect = new SQLSelectt();
                Boolean UserIDIsExist = false;
                // First checks whether the ID is already in the database; the answer selects one
                // of the three branches below.
                if (UserSqlSelect.IsUserIDExists(UserID, ref UserIDIsExist) == false)
                {
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToAccessDataBaseToCheckUserIDExists;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (UserIDIsExist == true)
                {
                    if (OverWrite == true)
                    {
                        // Overwrite deletes the existing user before the device read, so a device
                        // read failure here leaves the user removed from the database.
                        SQLDelete delete = new SQLDelete();
                        if (delete.DeleteUserFromTblUsers(UserID, true) == false)
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToDeleteUserFromDataBase;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        // Receives buffers sized for the maximum of 5 face types: 512000 bytes of
                        // images and 250000 bytes of templates.
                        byte[] pvalueFaceData = new byte[BS_MAX_IMAGE_SIZE * BS_FST_MAX_FACE_TYPE];
                        byte[] pvalueTemplateData = new byte[BS_FST_FACETEMPLATE_SIZE * BS_FST_MAX_FACE_TYPE * BS_FST_MAX_FACE_TEMPLATE];
                        IntPtr pvalueFST = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FSUserHdrEx)));
                        // Fetches the header, images and templates for this user in one call; no
                        // retry is made here.
                        Int32 UserRequestResult = BSSDK.BS_GetUserFStationEx(m_Handle, UserID, pvalueFST, pvalueFaceData, pvalueTemplateData);
                        if (UserRequestResult != 0)//BS_SUCCESS
                        {
                            Marshal.FreeHGlobal(pvalueFST);
                            return false;
                        }

                        // The raw header bytes are also copied into m_userInfo through a managed
                        // array before the header is marshalled to a struct.
                        Int32 Size = Marshal.SizeOf(typeof(FSUserHdrEx));
                        byte[] TempData = new byte[Size];
                        Marshal.Copy(pvalueFST, TempData, 0, Size);
                        Marshal.Copy(TempData, 0, this.m_userInfo, Size);
                        FSUserHdrEx userSTC = (FSUserHdrEx)Marshal.PtrToStructure(pvalueFST, typeof(FSUserHdrEx));
                        CommonUserProperties userCHeader = new CommonUserProperties();

                        // The conversion also compares against the database; since the user was
                        // just deleted, it returns NotExist status, which is not used here.
                        if (ValidateFSTUserHDRToCommon(userSTC, CardType, ref userCHeader) == false)
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToConvertUserInfoFromDeviceToServerFormat;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        //--------------If part name is used.
                        if (string.IsNullOrEmpty(PartName) == false)
                        {
                            userCHeader.department = PartName;
                        }
                        SQLInsertt SqlInsert = new SQLInsertt();
                        // Inserts the converted header fields as a new users row; the second
                        // argument is passed as 0 and the last as true.
                        if (SqlInsert.InsertIntoTblUsersCommonData(userCHeader.UserID, 0, userCHeader.FP7000card, userCHeader.department, userCHeader.name, userCHeader.adminLevel, (int)userCHeader.securityLevel, userCHeader.accessGroupMask, userCHeader.authMode, userCHeader.bypassCard, userCHeader.disabled, userCHeader.CardcustomID, userCHeader.startDateTime, userCHeader.expireDateTime, userCHeader.password, userCHeader.PasswordFaceST, userCHeader.headerVersion, userCHeader.reserved, userCHeader.authLimitCount, userCHeader.DuressMask, userCHeader.statusMask, userCHeader.timedAntiPassback, userCHeader.CardversionOrVersion, userCHeader.CommandCardFlag_BLN, userCHeader.CardFlag_BLN, userCHeader.OPmode_BLN, userCHeader.Dualmode_BLN, userCHeader.Reserved2, userCHeader.Reserved1, userCHeader.FingerID_Toosun, userCHeader.AccessRelay_Toosun, true) == false)
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveDeviceUserInfoToDataBase;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        // Images are packed back to back in the device buffer, so offsetSrc
                        // advances by each image's real length; templates take fixed 2000-byte
                        // slots, so offsetTemplate advances by 2000 per template.
                        Int32 offsetSrc = 0;
                        Int32 offsetTemplate = 0;
                        for (Int32 i = 0; i <= userSTC.numOfFaceType - 1; i++)
                        {
                            // The image for face type i is also copied into its fixed slot i *
                            // 102400 of m_StillcutData and stored as still-cut number i + 1.
                            Buffer.BlockCopy(pvalueFaceData, offsetSrc, this.m_StillcutData, i * BS_MAX_IMAGE_SIZE, (Int32)userSTC.faceStillcutLen[i]);
                            byte[] StillCutData = new byte[userSTC.faceStillcutLen[i]];
                            StillCutData = new byte[userSTC.faceStillcutLen[i]];
                            Array.Copy(pvalueFaceData, offsetSrc, StillCutData, 0, (Int32)userSTC.faceStillcutLen[i]);
                            SQLInsertt sqlInsertUserFaceStillCut = new SQLInsertt();
                            sqlInsertUserFaceStillCut.InsertIntoTblUserFace_StillCut(UserID, i + 1, StillCutData, (Int32)userSTC.faceStillcutLen[i]);
                            offsetSrc = offsetSrc + userSTC.faceStillcutLen[i];

                            Int32 TemplateSize = 0;
                            // Stores numOfFace[i] templates for face type i, each as a full
                            // 2000-byte slot with its real length and checksum. After face type 0
                            // with 20 templates, face type 1's first template starts at offset
                            // 40000.
                            for (Int32 j = 0; j <= userSTC.numOfFace[i] - 1; j++)
                            {
                                byte[] TemplateData = new byte[BS_FST_FACETEMPLATE_SIZE];
                                // Per-template arrays use stride 25: face type 1, template 3 (j =
                                // 2) reads faceLen[27].
                                TemplateSize = userSTC.faceLen[i * BS_FST_MAX_FACE_TEMPLATE + j];
                                Array.Copy(pvalueTemplateData, offsetTemplate, TemplateData, 0, BS_FST_FACETEMPLATE_SIZE);
                                byte CompressTemplate = 0;
                                Int32 FaceIndex = 0;
                                CompressTemplate = 0;
                                FaceIndex = 0;
                                FaceIndex = userSTC.faceUpdatedIndex[i];
                                // Templates numbered 21 to 25 within a face type are stored with
                                // the compress flag set to 1; the first 20 get 0.
                                if (j + 1 > 20)
                                    CompressTemplate = 1;
                                SQLInsertt sqlInserttUserFaceTemplate = new SQLInsertt();
                                sqlInserttUserFaceTemplate.InsertIntoTblUserFace_Template(UserID, i + 1, j + 1, TemplateData, TemplateSize, (Int32)userSTC.faceChecksum[i * BS_FST_MAX_FACE_TEMPLATE + j], 0, CompressTemplate, FaceIndex);
                                offsetTemplate = offsetTemplate + BS_FST_FACETEMPLATE_SIZE;
                            }
                        }
                        Marshal.FreeHGlobal(pvalueFST);
                        //---Insert User Card to User_Cards Table 

                        if (userCHeader.cards != null && userCHeader.cards.Count > 0)
                        {
                            //---Delete old cards that exists in server
                            int Per = 1;
                            // Each device card is first deleted from the cards table by card ID
                            // with user 0, then given a priority counting up from 1 and marked
                            // active before the batch insert.
                            foreach (var card in userCHeader.cards)
                            {
                                SQLDelete sqlDelete = new SQLDelete();
                                if (sqlDelete.DeleteFromTblUser_Cards(0, card.CardID) == false)
                                {
                                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToDeleteUserCardFromDataBase;
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }
                                card.Periority = (byte)Per;
                                card.IsActive = true;
                                Per++;
                            }

                            //----Insert cards in device
                            SQLInsertt sqlInsert_card = new SQLInsertt();
                            UserBiometricData TBLusercards = new UserBiometricData()
                            {
                                Cards = userCHeader.cards,
                                UserID = userCHeader.UserID,
                            };
                            if (sqlInsert_card.InsertIntoTBlUser_Cards(TBLusercards) == false)
                            {
                                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveUserCardInfoToDataBase;
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }

                        }
                    }
                    else if (MergeData == true)
                    {
                        // Merge keeps the user row and only replaces stored face data with the
                        // device's images and templates; the card is merged afterwards.
                        SQLDelete delete = new SQLDelete();
                        if (delete.DeleteBioMetricDataOfUser(UserID, (int)Enums.Enums.UserBioMetricFlag.Suprema1Face) == false)
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToDeleteUserBioMetricDataFromDataBase;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        byte[] pvalueFaceData = new byte[BS_MAX_IMAGE_SIZE * BS_FST_MAX_FACE_TYPE];
                        byte[] pvalueTemplateData = new byte[BS_FST_FACETEMPLATE_SIZE * BS_FST_MAX_FACE_TYPE * BS_FST_MAX_FACE_TEMPLATE];
                        IntPtr pvalueFST = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FSUserHdrEx)));

                        Int32 UserRequestResult = BSSDK.BS_GetUserFStationEx(m_Handle, UserID, pvalueFST, pvalueFaceData, pvalueTemplateData);
                        if (UserRequestResult != 0)//BS_SUCCESS
                        {
                            Marshal.FreeHGlobal(pvalueFST);
                            return false;
                        }

                        Int32 Size = Marshal.SizeOf(typeof(FSUserHdrEx));
                        byte[] TempData = new byte[Size];
                        Marshal.Copy(pvalueFST, TempData, 0, Size);
                        Marshal.Copy(TempData, 0, this.m_userInfo, Size);
                        FSUserHdrEx userSTC = (FSUserHdrEx)Marshal.PtrToStructure(pvalueFST, typeof(FSUserHdrEx));

                        Int32 offsetSrc = 0;
                        Int32 offsetTemplate = 0;
                        for (Int32 i = 0; i <= userSTC.numOfFaceType - 1; i++)
                        {
                            Buffer.BlockCopy(pvalueFaceData, offsetSrc, this.m_StillcutData, i * BS_MAX_IMAGE_SIZE, (Int32)userSTC.faceStillcutLen[i]);
                            byte[] StillCutData = new byte[userSTC.faceStillcutLen[i]];
                            StillCutData = new byte[userSTC.faceStillcutLen[i]];
                            Array.Copy(pvalueFaceData, offsetSrc, StillCutData, 0, (Int32)userSTC.faceStillcutLen[i]);
                            SQLInsertt sqlInsertUserFaceStillCut = new SQLInsertt();
                            sqlInsertUserFaceStillCut.InsertIntoTblUserFace_StillCut(UserID, i + 1, StillCutData, (Int32)userSTC.faceStillcutLen[i]);
                            offsetSrc = offsetSrc + userSTC.faceStillcutLen[i];

                            Int32 TemplateSize = 0;
                            for (Int32 j = 0; j <= userSTC.numOfFace[i] - 1; j++)
                            {
                                byte[] TemplateData = new byte[BS_FST_FACETEMPLATE_SIZE];
                                TemplateSize = userSTC.faceLen[i * BS_FST_MAX_FACE_TEMPLATE + j];
                                Array.Copy(pvalueTemplateData, offsetTemplate, TemplateData, 0, BS_FST_FACETEMPLATE_SIZE);
                                byte CompressTemplate = 0;
                                Int32 FaceIndex = 0;
                                CompressTemplate = 0;
                                FaceIndex = 0;
                                FaceIndex = userSTC.faceUpdatedIndex[i];
                                if (j + 1 > 20)
                                    CompressTemplate = 1;
                                SQLInsertt sqlInserttUserFaceTemplate = new SQLInsertt();
                                sqlInserttUserFaceTemplate.InsertIntoTblUserFace_Template(UserID, i + 1, j + 1, TemplateData, TemplateSize, (Int32)userSTC.faceChecksum[i * BS_FST_MAX_FACE_TEMPLATE + j], 0, CompressTemplate, FaceIndex);
                                offsetTemplate = offsetTemplate + BS_FST_FACETEMPLATE_SIZE;
                            }
                        }
                        Marshal.FreeHGlobal(pvalueFST);
                        // A fresh card list is built from the raw device header; the header's card
                        // ID is used without the conversion step.
                        CommonUserProperties userCHeader = new CommonUserProperties()
                        {
                            cards = new List<UserBiometricData.Card>(),
                            UserID = UserID
                        };
                        //----------Add device card to common cards
                        if (userSTC.cardID != 0)
                        {
                            UserBiometricData.Card deviceCard = new UserBiometricData.Card()
                            {
                                CardID = userSTC.cardID,
                                IsActive = true,
                                Card_CustomID = userSTC.customID,
                                CardType = CardType,
                                Brand = DeviceBrandFlag.Suprema,
                                ByPass = Convert.ToBoolean(userSTC.bypassCard),
                                RegisterDate = DateTime.Now,
                            };
                            userCHeader.cards.Add(deviceCard);
                        }
                        //---Insert User Card to User_Cards Table 
                        if (userCHeader.cards != null && userCHeader.cards.Count > 0)
                        {
                            // For each device card: if the card is recorded under another user, a
                            // delete is issued with this user's ID and the card ID and the card is
                            // then merged; if it is already under this user, it is skipped;
                            // otherwise it is merged in directly.
                            foreach (var card in userCHeader.cards)
                            {
                                ulong GetUserIDByCardID = 0;
                                SQLSelectt sqlSelect_Select = new SQLSelectt();
                                sqlSelect_Select.FindUserIDFromCardNO(card.CardID, ref GetUserIDByCardID);
                                if (GetUserIDByCardID > 0 && GetUserIDByCardID != userCHeader.UserID)
                                {
                                    SQLDelete sqlDelete = new SQLDelete();
                                    sqlDelete.DeleteFromTblUser_Cards(userCHeader.UserID, card.CardID);
                                }
                                else if (GetUserIDByCardID > 0 && GetUserIDByCardID == userCHeader.UserID)
                                {
                                    continue;
                                }
                                card.IsActive = true;
                                UserBiometricData TBLusercards = new UserBiometricData()
                                {
                                    Cards = new List<UserBiometricData.Card>()
                                };
                                TBLusercards.Cards.Add(card);
                                TBLusercards.UserID = userCHeader.UserID;
                                // MergeIntoTBlUser_Cards reports its own result code, which is
                                // passed straight back to the caller on failure.
                                ServerResultCode result = ServerResultCode.DefaultNoData;
                                SQLInsertt sqlInsert_card = new SQLInsertt();
                                if (sqlInsert_card.MergeIntoTBlUser_Cards(TBLusercards, ref result) == false)
                                {
                                    ResultCode = (UInt16)result;
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }
                            }
                        }
                    }
                }
                else
                {

                    // A user not yet in the database takes the same path as overwrite, without the
                    // initial delete.
                    byte[] pvalueFaceData = new byte[BS_MAX_IMAGE_SIZE * BS_FST_MAX_FACE_TYPE];
                    byte[] pvalueTemplateData = new byte[BS_FST_FACETEMPLATE_SIZE * BS_FST_MAX_FACE_TYPE * BS_FST_MAX_FACE_TEMPLATE];
                    IntPtr pvalueFST = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FSUserHdrEx)));
                    Int32 UserRequestResult = BSSDK.BS_GetUserFStationEx(m_Handle, UserID, pvalueFST, pvalueFaceData, pvalueTemplateData);
                    if (UserRequestResult != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalueFST);

                        return false;
                    }

                    Int32 Size = Marshal.SizeOf(typeof(FSUserHdrEx));
                    byte[] TempData = new byte[Size];
                    Marshal.Copy(pvalueFST, TempData, 0, Size);
                    Marshal.Copy(TempData, 0, this.m_userInfo, Size);
                    FSUserHdrEx userSTC = (FSUserHdrEx)Marshal.PtrToStructure(pvalueFST, typeof(FSUserHdrEx));
                    CommonUserProperties userCHeader = new CommonUserProperties();

                    if (ValidateFSTUserHDRToCommon(userSTC, CardType, ref userCHeader) == false)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToConvertUserInfoFromDeviceToServerFormat;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                    //--------------If part name is used.
                    if (string.IsNullOrEmpty(PartName) == false)
                    {
                        userCHeader.department = PartName;
                    }
                    SQLInsertt SqlInsert = new SQLInsertt();
                    if (SqlInsert.InsertIntoTblUsersCommonData(userCHeader.UserID, 0, userCHeader.FP7000card, userCHeader.department, userCHeader.name, userCHeader.adminLevel, (int)userCHeader.securityLevel, userCHeader.accessGroupMask, userCHeader.authMode, userCHeader.bypassCard, userCHeader.disabled, userCHeader.CardcustomID, userCHeader.startDateTime, userCHeader.expireDateTime, userCHeader.password, userCHeader.PasswordFaceST, userCHeader.headerVersion, userCHeader.reserved, userCHeader.authLimitCount, userCHeader.DuressMask, userCHeader.statusMask, userCHeader.timedAntiPassback, userCHeader.CardversionOrVersion, userCHeader.CommandCardFlag_BLN, userCHeader.CardFlag_BLN, userCHeader.OPmode_BLN, userCHeader.Dualmode_BLN, userCHeader.Reserved2, userCHeader.Reserved1, userCHeader.FingerID_Toosun, userCHeader.AccessRelay_Toosun, true) == false)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveDeviceUserInfoToDataBase;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }

                    Int32 offsetSrc = 0;
                    Int32 offsetTemplate = 0;
                    for (Int32 i = 0; i <= userSTC.numOfFaceType - 1; i++)
                    {
                        Buffer.BlockCopy(pvalueFaceData, offsetSrc, this.m_StillcutData, i * BS_MAX_IMAGE_SIZE, (Int32)userSTC.faceStillcutLen[i]);
                        byte[] StillCutData = new byte[userSTC.faceStillcutLen[i]];
                        StillCutData = new byte[userSTC.faceStillcutLen[i]];
                        Array.Copy(pvalueFaceData, offsetSrc, StillCutData, 0, (Int32)userSTC.faceStillcutLen[i]);
                        SQLInsertt sqlInsertUserFaceStillCut = new SQLInsertt();
                        sqlInsertUserFaceStillCut.InsertIntoTblUserFace_StillCut(UserID, i + 1, StillCutData, (Int32)userSTC.faceStillcutLen[i]);
                        offsetSrc = offsetSrc + userSTC.faceStillcutLen[i];

                        Int32 TemplateSize = 0;
                        for (Int32 j = 0; j <= userSTC.numOfFace[i] - 1; j++)
                        {
                            byte[] TemplateData = new byte[BS_FST_FACETEMPLATE_SIZE];
                            TemplateSize = userSTC.faceLen[i * BS_FST_MAX_FACE_TEMPLATE + j];
                            Array.Copy(pvalueTemplateData, offsetTemplate, TemplateData, 0, BS_FST_FACETEMPLATE_SIZE);
                            byte CompressTemplate = 0;
                            Int32 FaceIndex = 0;
                            CompressTemplate = 0;
                            FaceIndex = 0;
                            FaceIndex = userSTC.faceUpdatedIndex[i];
                            if (j + 1 > 20)
                                CompressTemplate = 1;
                            SQLInsertt sqlInserttUserFaceTemplate = new SQLInsertt();
                            sqlInserttUserFaceTemplate.InsertIntoTblUserFace_Template(UserID, i + 1, j + 1, TemplateData, TemplateSize, (Int32)userSTC.faceChecksum[i * BS_FST_MAX_FACE_TEMPLATE + j], 0, CompressTemplate, FaceIndex);
                            offsetTemplate = offsetTemplate + BS_FST_FACETEMPLATE_SIZE;
                        }
                    }
                    Marshal.FreeHGlobal(pvalueFST);
                    //---Insert User Card to User_Cards Table 
                    if (userCHeader.cards != null && userCHeader.cards.Count > 0)
                    {
                        // Cards are cleared from the table by card ID, numbered from priority 1
                        // and inserted together, as in the overwrite branch.
                        int Per = 1;
                        foreach (var card in userCHeader.cards)
                        {
                            SQLDelete sqlDelete = new SQLDelete();
                            if (sqlDelete.DeleteFromTblUser_Cards(0, card.CardID) == false)
                            {
                                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToDeleteUserCardFromDataBase;
                                return false;
                            }
                            card.IsActive = true;
                            card.Periority = (byte)Per;
                            Per++;
                        }
                        SQLInsertt sqlInsert_card = new SQLInsertt();
                        UserBiometricData TBLusercards = new UserBiometricData()
                        {
                            Cards = new List<UserBiometricData.Card>()
                        };
                        TBLusercards.Cards = userCHeader.cards;
                        TBLusercards.UserID = userCHeader.UserID;
                        if (sqlInsert_card.InsertIntoTBlUser_Cards(TBLusercards) == false)
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveUserCardInfoToDataBase;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                    }
                }

                // Success is also reported when the user exists and neither OverWrite nor
                // MergeData is set, even though nothing was copied.
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.Successful;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetUsersFaceTemplateAndOtherDetailFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                try
                {
                    // Runs on every exit, including failures: a background thread marks the cached
                    // user grid data invalid so the user list is reloaded.
                    Thread OverWriteAndGetAllUserDoneDisplayPropertyChanged = new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        SQLSelectt.IsUIuserGridViewValid = false;
                    });
                    OverWriteAndGetAllUserDoneDisplayPropertyChanged.Start();
                }
                catch (Exception)
                {


                }
            }
        }


        #endregion

        #region GetSetSetting
        /// <summary>
        /// Reads LAN and system settings from a device found during a search, using its IP and port
        /// directly instead of ConnectionManager. The device is disabled during the reads and
        /// enabled again before the socket closes. Failure codes are bare numbers set in
        /// ResultCode.
        /// </summary>
        public bool GetSettingsFromDeviceDuringSearch(ref FstSettingsList FStSettings, ref UInt16 ResultCode)
        {
            GlobalVariabl.IsSuprema1DevicesBusy = true;

            DateTime dNow = new DateTime();
            Int32 m_Handle = -1;
            try
            {
                // A device that does not answer the ping, or a ping that throws, ends the call
                // before any socket is opened.
                if (!DAL.SomUseFullFunctions.Ping(FStSettings.FST_DeviceIP, 10))
                {
                    ResultCode = 66;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ResultCode = 66;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }



            // Opens a socket to the IP and port from the settings object, retrying once after a
            // second.
            if (BSSDK.BS_OpenSocket(FStSettings.FST_DeviceIP, (Int32)FStSettings.FST_Port, ref m_Handle) != 0)
            {
                Thread.Sleep(1000);
                if (BSSDK.BS_OpenSocket(FStSettings.FST_DeviceIP, (Int32)FStSettings.FST_Port, ref m_Handle) != 0)
                {
                    ResultCode = 1;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
            }
            // Binds the handle to the device ID as a FaceStation; a failure closes the socket that
            // was just opened.
            if (BSSDK.BS_SetDeviceID(m_Handle, FStSettings.FST_ID, (Int32)BSSDK.ProductID.PID_FACESTATION) != 0)//Check Device ID!=============BS_SUCCESS
            {
                Thread.Sleep(1000);
                if (BSSDK.BS_SetDeviceID(m_Handle, FStSettings.FST_ID, (Int32)BSSDK.ProductID.PID_FACESTATION) != 0)//Check Device ID!=============BS_SUCCESS
                {
                    ResultCode = 2;
                    BSSDK.BS_CloseSocket(m_Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
            }
            // The device is disabled while settings are read; each later exit path enables it
            // before closing the socket.
            BSSDK.BS_Disable(m_Handle, (Int32)BSSDK.DisableFlag.DF_DISABLE_EXIT);




            // ReadLanConfig already retries internally, so this outer retry allows up to four SDK
            // reads with three one-second waits before giving up.
            if (ReadLanConfig(m_Handle, ref FStSettings) == false)
            {
                Thread.Sleep(1000);
                if (ReadLanConfig(m_Handle, ref FStSettings) == false)
                {
                    BSSDK.BS_Enable(m_Handle);
                    BSSDK.BS_CloseSocket(m_Handle);
                    ResultCode = 115;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
            }
            if (ReadSysInfo2(m_Handle, ref FStSettings) == false)
            {
                Thread.Sleep(1000);
                if (ReadSysInfo2(m_Handle, ref FStSettings) == false)
                {
                    BSSDK.BS_Enable(m_Handle);
                    BSSDK.BS_CloseSocket(m_Handle);
                    ResultCode = 116;
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
            }

            // Re-enables the device, closes the socket and lowers the busy flag on success.
            BSSDK.BS_Enable(m_Handle);
            BSSDK.BS_CloseSocket(m_Handle);
            GlobalVariabl.IsSuprema1DevicesBusy = false;
            return true;
        }
        /// <summary>
        /// Reads every settings block from a registered device in a fixed order (LAN, serial,
        /// RS-485, USB, time-and-attendance keys, their extended schedule, entrance limits, system
        /// info, operation mode, display, clock), then aligns the card format with the model and
        /// records the face template operation in the database. Each failed step closes the
        /// connection and sets a specific ResultCode.
        /// </summary>
        public bool GetSettingsFromDevice(ref FstSettingsList FStSettings, ref UInt16 ResultCode)
        {
            GlobalVariabl.IsSuprema1DevicesBusy = true;
            Int32 m_Handle = -1;
            UInt32 DeviceID = FStSettings.FST_ID;
            // The device must be in GlobalVariabl.DeviceList; its stored CardType is compared with
            // the model's later.
            var MyDevice = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
            if (MyDevice == null)
            {
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.DeviceIDNotExistsInServer;
                return false;
            }
            // Connects through ConnectionManager, which sets ResultCode itself on failure.
            if (ConnectionManager.ConnectToDevice(FStSettings.FST_ID, 30, ref m_Handle, ref ResultCode) == false)
            {
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }

            if (ReadLanConfig(m_Handle, ref FStSettings) == false)
            {
                Thread.Sleep(1000);
                if (ReadLanConfig(m_Handle, ref FStSettings) == false)
                {
                    ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadIpConfig;
                    return false;
                }
            }
            //Read serial config
            try
            {
                // Serial block: only the RS-232 and RS-485 values are copied to the settings
                // object.
                IntPtr pvalueFSRM = Marshal.AllocHGlobal(Marshal.SizeOf(FSSerialConfig));
                if (BSSDK.BS_ReadFSSerialConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSSerialConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalueFSRM);
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSSerialConfig;
                        ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                FSSerialConfig = (AccessControlViewModel.SupremaStructures.FSSerialConfig)Marshal.PtrToStructure(pvalueFSRM, typeof(AccessControlViewModel.SupremaStructures.FSSerialConfig));
                Marshal.FreeHGlobal(pvalueFSRM);
                FStSettings.rs232 = FSSerialConfig.rs232;
                FStSettings.rs485 = FSSerialConfig.rs485;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSSerialConfig;
                return false;
            }
            //Read rs485NetworkMode---
            try
            {
                // RS-485 network block: only the device type is kept, as rs485_NetworkMode.
                IntPtr pvalueFSRM = Marshal.AllocHGlobal(Marshal.SizeOf(FS485NetworkConfig));
                if (BSSDK.BS_ReadFS485NetworkConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFS485NetworkConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalueFSRM);
                        ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSSerialConfig;
                        return false;
                    }
                }
                FS485NetworkConfig = (AccessControlViewModel.SupremaStructures.BS2485NetworkConfig)Marshal.PtrToStructure(pvalueFSRM, typeof(AccessControlViewModel.SupremaStructures.BS2485NetworkConfig));
                Marshal.FreeHGlobal(pvalueFSRM);
                FStSettings.rs485_NetworkMode = (Int32)FS485NetworkConfig.deviceType;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSSerialConfig;
                return false;
            }
            //Read USB config
            try
            {
                // USB block: nonzero bytes become true for PC and memory connection.
                IntPtr pvalueUSBConfig = Marshal.AllocHGlobal(Marshal.SizeOf(FSUSBConfig));
                if (BSSDK.BS_ReadFSUSBConfig(m_Handle, pvalueUSBConfig) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSUSBConfig(m_Handle, pvalueUSBConfig) != 0)//BS_SUCCESS
                    {
                        Marshal.FreeHGlobal(pvalueUSBConfig);
                        ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSUSBConfig;
                        return false;
                    }
                }
                FSUSBConfig = (AccessControlViewModel.SupremaStructures.FSUSBConfig)Marshal.PtrToStructure(pvalueUSBConfig, typeof(AccessControlViewModel.SupremaStructures.FSUSBConfig));
                Marshal.FreeHGlobal(pvalueUSBConfig);
                FStSettings.USB_PCconnect = (FSUSBConfig.connectToPC == 0 ? false : true);
                FStSettings.USB_MemConnect = (FSUSBConfig.connectToMemory == 0 ? false : true);

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSUSBConfig;
                return false;
            }

            try
            {
                // Time-and-attendance key block: builds a fresh 16-entry TNAKeysSettings list, one
                // entry per key index.
                IntPtr pvalue3 = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventConfig));
                if (BSSDK.BS_ReadFSTnaEventConfig(m_Handle, pvalue3) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSTnaEventConfig(m_Handle, pvalue3) != 0)
                    {
                        Marshal.FreeHGlobal(pvalue3);
                        ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadTnaEventConfig;
                        return false;
                    }
                }
                BS2TnaEventConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventConfig)Marshal.PtrToStructure(pvalue3, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventConfig));
                Marshal.FreeHGlobal(pvalue3);
                FStSettings.TNAKeysSettings = new List<T2TNAsettings>();
                // Key i reads enabled[i], useRelay[i] and the 16 bytes of eventStr starting at i *
                // 16.
                for (Int32 i = 0; i < 16; i++)
                {
                    T2TNAsettings keyName = new T2TNAsettings();
                    keyName.Key = (T2TNAkeysName)i;
                    keyName.IsKeyEnabled = (BS2TnaEventConfig.enabled[i] == 0 ? false : true);

                    // Each label slot is 16 bytes of UTF-16, so at most 8 characters; a slot
                    // holding "IN" followed by zero bytes decodes to "IN".
                    char[] CharArray = System.Text.Encoding.Unicode.GetString(BS2TnaEventConfig.eventStr, i * 16, 16).TrimEnd('\0').ToCharArray();
                    // Labels containing characters above code 255 are stored reversed on the
                    // device; reversing here restores reading order, undoing the reverse applied
                    // in SetDeviceSettings.
                    if (System.Text.Encoding.Unicode.GetString(BS2TnaEventConfig.eventStr, i * 16, 16).TrimEnd('\0').Any(c => c > 255))
                        Array.Reverse(CharArray);//Persian or Arabic Character
                    keyName.KeyLable = new string(CharArray);
                    keyName.UseRelay = (BS2TnaEventConfig.useRelay[i] == 0 ? false : true);

                    FStSettings.TNAKeysSettings.Add(keyName);
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadTnaEventConfig;
                return false;
            }
            try
            {
                // Extended key block: fixed and manual key indices plus one time schedule per key.
                IntPtr pvalue5 = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventExConfig));
                if (BSSDK.BS_ReadFSTnaEventExConfig(m_Handle, pvalue5) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSTnaEventExConfig(m_Handle, pvalue5) != 0)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadTnaEventExConfig;
                        Marshal.FreeHGlobal(pvalue5);
                        ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                BS2TnaEventExConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig)Marshal.PtrToStructure(pvalue5, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig));
                Marshal.FreeHGlobal(pvalue5);
                FStSettings.TNA_ex_fixedTnaIndex = BS2TnaEventExConfig.fixedTnaIndex;
                FStSettings.TNA_ex_manulTnaIndex = BS2TnaEventExConfig.manulTnaIndex;
                // Writes into the 16 entries created by the previous block, so this step depends
                // on that block having run first.
                for (Int32 i = 0; i < 16; i++)
                {
                    FStSettings.TNAKeysSettings[i].TimeSchadule = BS2TnaEventExConfig.timeSchedule[i];
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadTnaEventExConfig;
                ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
            try
            {
                // Entrance limit block: the number of active limits is expanded into four on/off
                // flags.
                IntPtr pvalue4 = Marshal.AllocHGlobal(Marshal.SizeOf(BSEntranceLimit));
                if (BSSDK.BS_ReadEntranceLimitConfig(m_Handle, pvalue4) != 0)//BS_SUCCESS
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadEntranceLimitConfig(m_Handle, pvalue4) != 0)//BS_SUCCESS
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadEntranceLimitConfig;
                        Marshal.FreeHGlobal(pvalue4);
                        ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                BSEntranceLimit = (AccessControlViewModel.SupremaStructures.BSEntranceLimit)Marshal.PtrToStructure(pvalue4, typeof(AccessControlViewModel.SupremaStructures.BSEntranceLimit));
                Marshal.FreeHGlobal(pvalue4);

                // A count of N switches on the first N flags: 2 gives true, true, false, false.
                // Counts above 4 leave the flags as they were.
                switch (BSEntranceLimit.numOfEntranceLimit)
                {
                    case 0:
                        FStSettings.EntranceLimit_IsActive[0] = false;
                        FStSettings.EntranceLimit_IsActive[1] = false;
                        FStSettings.EntranceLimit_IsActive[2] = false;
                        FStSettings.EntranceLimit_IsActive[3] = false;
                        break;
                    case 1:
                        FStSettings.EntranceLimit_IsActive[0] = true;
                        FStSettings.EntranceLimit_IsActive[1] = false;
                        FStSettings.EntranceLimit_IsActive[2] = false;
                        FStSettings.EntranceLimit_IsActive[3] = false;
                        break;
                    case 2:
                        FStSettings.EntranceLimit_IsActive[0] = true;
                        FStSettings.EntranceLimit_IsActive[1] = true;
                        FStSettings.EntranceLimit_IsActive[2] = false;
                        FStSettings.EntranceLimit_IsActive[3] = false;
                        break;
                    case 3:
                        FStSettings.EntranceLimit_IsActive[0] = true;
                        FStSettings.EntranceLimit_IsActive[1] = true;
                        FStSettings.EntranceLimit_IsActive[2] = true;
                        FStSettings.EntranceLimit_IsActive[3] = false;
                        break;
                    case 4:
                        FStSettings.EntranceLimit_IsActive[0] = true;
                        FStSettings.EntranceLimit_IsActive[1] = true;
                        FStSettings.EntranceLimit_IsActive[2] = true;
                        FStSettings.EntranceLimit_IsActive[3] = true;
                        break;
                    default:
                        break;
                }
                // The interval and maximum arrays are copied as they are; SetDeviceSettings packs
                // active limits into the first slots, so slot k belongs to the k-th active flag.
                FStSettings.EntranceLimit_bypassGroupId = BSEntranceLimit.bypassGroupId;
                FStSettings.EntranceLimit_defaultAccessGroup = BSEntranceLimit.defaultAccessGroup;
                FStSettings.EntranceLimit_entryLimitInterval = BSEntranceLimit.entryLimitInterval;
                FStSettings.EntranceLimit_maxEntry = BSEntranceLimit.maxEntry;
                FStSettings.EntranceLimit_minEntryInterval = BSEntranceLimit.minEntryInterval;
                FStSettings.EntranceLimit_numOfEntranceLimit = BSEntranceLimit.numOfEntranceLimit;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadEntranceLimitConfig;
                ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }

            // Must run before the card-type lookup below, which uses the product name it fills.
            if (ReadSysInfo2(m_Handle, ref FStSettings) == false)
            {
                Thread.Sleep(1000);
                if (ReadSysInfo2(m_Handle, ref FStSettings) == false)
                {
                    ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadSysInfo;
                    return false;
                }
            }


            // Expected card settings for this model; the helper fills them from the product name
            // through the ref parameters.
            Byte FST_CardBitOrder;
            Byte FST_cardByteOrder;
            Byte FST_CardFormatType;
            CardType FST_CardType;
            FST_CardBitOrder = 10;
            FST_cardByteOrder = 10;
            FST_CardFormatType = 10;
            FST_CardType = CardType.Normal;

            SomeUsefullFunctions.GetDeviceCardTypeFromDeviceModel(Enums.Enums.DeviceType.Suprema1, FStSettings.FST_ProductNamee, ref FST_CardType, ref FST_CardBitOrder, ref FST_cardByteOrder, ref FST_CardFormatType);


            // When the model's card type differs from the stored one, the device's card type is
            // updated in the database; a failure there returns false.
            if (MyDevice.CardType != FST_CardType)
            {
                DeviceDBSettingsField ReadedValues = new DeviceDBSettingsField
                {
                    CardType = FST_CardType,
                    CardType_Flag = true
                };
                SQLUpdatee sqlUpdate = new SQLUpdatee();
                if (sqlUpdate.UpdateDeviceSettingsFieldWhereID(FStSettings.FST_ID, ReadedValues, true) == false)
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
            }

            // Fills FST_CardBitOrder, FST_cardByteOrder and FST_CardFormatType, which the
            // comparison further down checks against the model's expected values.
            if (ReadFaceAuthModeConfig(m_Handle, ref FStSettings) == false)
            {
                Thread.Sleep(1000);
                if (ReadFaceAuthModeConfig(m_Handle, ref FStSettings) == false)
                {
                    ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadAuthMode;
                    return false;
                }
            }
            // Runs after ReadSysInfo2, so FST_Language ends up holding the display block's
            // language.
            if (ReadDisplayConfig(m_Handle, ref FStSettings) == false)
            {
                Thread.Sleep(1000);
                if (ReadDisplayConfig(m_Handle, ref FStSettings) == false)
                {
                    ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadLanguage;
                    return false;
                }
            }
            // The device clock is read as a 32-bit value and converted by
            // ConvertSupremaToLocalTime into FST_MiladiDatetime.
            Int32 DeviceDateTime = 0;
            if (BSSDK.BS_GetTime(m_Handle, ref DeviceDateTime) != 0)//BS_SUCCESS
            {
                Thread.Sleep(1000);
                if (BSSDK.BS_GetTime(m_Handle, ref DeviceDateTime) != 0)//BS_SUCCESS
                {
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToGetTimeFromDevice;
                    ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
            }
            DateTime DeviceDT = new DateTime();
            try
            {
                DateAndTimeFunctions dateTime = new DateAndTimeFunctions();
                dateTime.ConvertSupremaToLocalTime(DeviceDateTime, ref DeviceDT);
                FStSettings.FST_MiladiDatetime = DeviceDT;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "GetSettingsFromDevice", ex, "FaceStation", EventLogEntryType.Error);
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToGetTimeFromDevice;
                ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
            // If any of the three card-format values differs from the model's, the device is
            // rewritten with the expected values and the settings object is updated to match, so
            // the caller sees the corrected values.
            if (FStSettings.FST_CardBitOrder != FST_CardBitOrder | FStSettings.FST_cardByteOrder != FST_cardByteOrder | FStSettings.FST_CardFormatType != FST_CardFormatType)
            {
                // NormalizeCardSettings takes byte order before bit order, the reverse of the
                // order used in the comparison.
                if (NormalizeCardSettings(m_Handle, FStSettings.FST_ID, FST_cardByteOrder, FST_CardBitOrder, FST_CardFormatType) == false)
                {
                    ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToNormalizeCardType;
                    ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                FStSettings.FST_CardBitOrder = FST_CardBitOrder;
                FStSettings.FST_cardByteOrder = FST_cardByteOrder;
                FStSettings.FST_CardFormatType = FST_CardFormatType;
            }

            // The connection is closed and the busy flag cleared before the database update, so a
            // database failure here leaves the device already released.
            ConnectionManager.CloseConnection(FStSettings.FST_ID, m_Handle);
            GlobalVariabl.IsSuprema1DevicesBusy = false;
            SQLUpdatee sqlupdatee = new SQLUpdatee();
            if (sqlupdatee.SetDeviceTemplateOperationIntoDB(FStSettings.FST_ID, (int)Enums.Enums.UserBioMetricFlag.Suprema1Face, true) == false)
            {
                ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveFaceOperationIntoDB;
                return false;
            }

            return true;


        }
        /// <summary>
        /// Writes the settings object to a device. Display, operation-mode, LAN, serial and RS-485,
        /// USB and entrance-limit blocks are each written only when their bit is set in
        /// ApplyDeviceSettingsFlag, each as read-modify-write. The time-and-attendance key blocks
        /// are always written. If the IP address changed, the device LAN is reset after all writes.
        /// </summary>
        public bool SetDeviceSettings(FstSettingsList FstSettingList, ref UInt16 ResultCode)
        {
            try
            {
                // Cleared first so a value left from an earlier call cannot trigger the LAN reset.
                IsIPAddressChanged = false;
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                Int32 m_Handle = -1;
                if (ConnectionManager.ConnectToDevice(FstSettingList.FST_ID, 60, ref m_Handle, ref ResultCode) == false)
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }


                #region DisplayConfig
                // Display block, gated by bit value 128 of ApplyDeviceSettingsFlag.
                if (SomeUsefullFunctions.IsflagFavorable(FstSettingList.ApplyDeviceSettingsFlag, 128))
                {
                    IntPtr pvalue8 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSDisplayConfig));
                    if (BSSDK.BS_ReadFSDisplayConfig(m_Handle, pvalue8) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_ReadFSDisplayConfig(m_Handle, pvalue8) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadDisplayConfig;
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    m_FSDisplayConfig = (AccessControlViewModel.SupremaStructures.FSDisplayConfig)Marshal.PtrToStructure(pvalue8, typeof(AccessControlViewModel.SupremaStructures.FSDisplayConfig));
                    Marshal.FreeHGlobal(pvalue8);

                    // Only the fields the settings object controls are replaced; the reserved
                    // field keeps the device's current value.
                    m_FSDisplayConfig.background = FstSettingList.FST_BackGround;
                    m_FSDisplayConfig.backlightTimeout = Convert.ToInt16(FstSettingList.FST_BackLightTimeout);
                    m_FSDisplayConfig.bgTheme = FstSettingList.FST_Them;
                    m_FSDisplayConfig.dateType = FstSettingList.FST_DateType;
                    m_FSDisplayConfig.displayDateTime = FstSettingList.FST_DisplayDatetime;

                    m_FSDisplayConfig.language = Convert.ToByte(FstSettingList.FST_Language);
                    m_FSDisplayConfig.msgTimeout = Convert.ToInt16(FstSettingList.FST_msgTimeout);
                    m_FSDisplayConfig.timeout = FstSettingList.FST_TimeOut;
                    m_FSDisplayConfig.useVoice = FstSettingList.FST_UseVoice;
                    m_FSDisplayConfig.volume = FstSettingList.FST_volume;

                    pvalue8 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSDisplayConfig));
                    Marshal.StructureToPtr(m_FSDisplayConfig, pvalue8, true);
                    if (BSSDK.BS_WriteFSDisplayConfig(m_Handle, pvalue8) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_WriteFSDisplayConfig(m_Handle, pvalue8) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveDisplayConfig;
                            Marshal.FreeHGlobal(pvalue8);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(pvalue8);
                }
                #endregion

                #region FSAuthMode
                // Operation-mode block, written when either bit value 16 or 512 is set; both bits
                // lead to the same full update of card, schedule, timeout and mode fields.
                if (SomeUsefullFunctions.IsflagFavorable(FstSettingList.ApplyDeviceSettingsFlag, 16) | SomeUsefullFunctions.IsflagFavorable(FstSettingList.ApplyDeviceSettingsFlag, 512))
                {
                    IntPtr pvalue6 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSOPModeConfig));
                    if (BSSDK.BS_ReadFSOPModeConfig(m_Handle, pvalue6) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_ReadFSOPModeConfig(m_Handle, pvalue6) != 0)//BS_SUCCESS
                        {
                            Marshal.FreeHGlobal(pvalue6);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    m_FSOPModeConfig = (AccessControlViewModel.SupremaStructures.FSOPModeConfig)Marshal.PtrToStructure(pvalue6, typeof(AccessControlViewModel.SupremaStructures.FSOPModeConfig));
                    Marshal.FreeHGlobal(pvalue6);
                    m_FSOPModeConfig.cardAuthSchedule = FstSettingList.FST_CardAuthModeSchedule;
                    m_FSOPModeConfig.cardIdBitOrder = FstSettingList.FST_CardBitOrder;
                    m_FSOPModeConfig.cardIdByteOrder = FstSettingList.FST_cardByteOrder;
                    m_FSOPModeConfig.cardIdFormatType = FstSettingList.FST_CardFormatType;
                    m_FSOPModeConfig.cardMode = FstSettingList.FST_Cardmode;
                    m_FSOPModeConfig.dualSchedule = FstSettingList.FST_DualSchadule;
                    m_FSOPModeConfig.faceAuthSchedule = FstSettingList.FST_FaceAuthModeSchedule;
                    m_FSOPModeConfig.idAuthSchedule = FstSettingList.FST_IdAuthSchedule;
                    m_FSOPModeConfig.matchTimeout = FstSettingList.FST_MatchingTimeOut;
                    m_FSOPModeConfig.tnaMode = FstSettingList.FST_TNAmode;
                    m_FSOPModeConfig.useDetectFace = FstSettingList.FST_UseDetectFace;
                    // The booleans are written back as exactly 1 or 0, matching how
                    // ReadFaceAuthModeConfig treats only 1 as private mode on.
                    m_FSOPModeConfig.usePrivateAuthMode = (byte)(FstSettingList.FST_PrivateAuthoMode ? 1 : 0);
                    m_FSOPModeConfig.useWiegandCardBypass = (byte)(FstSettingList.FST_useWiegandCardBypass ? 1 : 0);
                    m_FSOPModeConfig.dualModeOption = FstSettingList.FST_dualModeOption;
                    pvalue6 = Marshal.AllocHGlobal(Marshal.SizeOf(m_FSOPModeConfig));
                    Marshal.StructureToPtr(m_FSOPModeConfig, pvalue6, true);
                    if (BSSDK.BS_WriteFSOPModeConfig(m_Handle, pvalue6) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_WriteFSOPModeConfig(m_Handle, pvalue6) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveFSOPModeConfig;
                            Marshal.FreeHGlobal(pvalue6);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(pvalue6);
                }
                #endregion

                #region LanConfig
                // LAN block, gated by bit value 2.
                if (SomeUsefullFunctions.IsflagFavorable(FstSettingList.ApplyDeviceSettingsFlag, 2))
                {
                    Int32 pLen = 0;
                    IntPtr pvalue2 = Marshal.AllocHGlobal(Marshal.SizeOf(m_ConfigBST));
                    if (BSSDK.BS_ReadConfig(m_Handle, (Int32)BSSDK.ConfigType.CONFIG_USE_IPS, ref pLen, pvalue2) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_ReadConfig(m_Handle, (Int32)BSSDK.ConfigType.CONFIG_USE_IPS, ref pLen, pvalue2) != 0)//BS_SUCCESS
                        {
                            ResultCode = 279;
                            Marshal.FreeHGlobal(pvalue2);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    m_ConfigBST = (AccessControlViewModel.SupremaStructures.BSIPConfig)Marshal.PtrToStructure(pvalue2, typeof(AccessControlViewModel.SupremaStructures.BSIPConfig));
                    Marshal.FreeHGlobal(pvalue2);
                    byte[] data10 = new byte[32];
                    Array.Copy(Encoding.ASCII.GetBytes(FstSettingList.FST_gateway), 0, data10, 0, Encoding.ASCII.GetBytes(FstSettingList.FST_gateway).Length);
                    m_ConfigBST.gateway = data10;
                    byte[] data4 = new byte[32];
                    Array.Copy(Encoding.ASCII.GetBytes(FstSettingList.FST_DeviceIP), 0, data4, 0, Encoding.ASCII.GetBytes(FstSettingList.FST_DeviceIP).Length);
                    // The device's current IP is compared with the requested one before it is
                    // replaced; a difference schedules BS_ResetLAN at the end.
                    if (Encoding.ASCII.GetString(m_ConfigBST.ipAddr).TrimEnd('\0') != FstSettingList.FST_DeviceIP)
                        IsIPAddressChanged = true;
                    m_ConfigBST.ipAddr = data4;

                    m_ConfigBST.lanType = FstSettingList.LanType;
                    m_ConfigBST.maxConnection = FstSettingList.FST_MaxConnection;

                    // A changed port is saved to the database before the device is written, so
                    // later connections use the new port.
                    if (m_ConfigBST.port != FstSettingList.FST_Port)
                    {
                        SQLUpdatee sqlUpdataDevicePortinDB = new SQLUpdatee();
                        sqlUpdataDevicePortinDB.UpdateDevicePortWhereID(FstSettingList.FST_ID, Convert.ToInt32(FstSettingList.FST_Port));
                    }
                    m_ConfigBST.port = FstSettingList.FST_Port;

                    byte[] data5 = new byte[32];
                    Array.Copy(Encoding.ASCII.GetBytes(FstSettingList.FST_ServerIP), 0, data5, 0, Encoding.ASCII.GetBytes(FstSettingList.FST_ServerIP).Length);
                    m_ConfigBST.serverIP = data5;
                    m_ConfigBST.serverPort = FstSettingList.FST_ServerPort;
                    byte[] data7 = new byte[32];
                    Array.Copy(Encoding.ASCII.GetBytes(FstSettingList.FST_SubnetMask), 0, data7, 0, Encoding.ASCII.GetBytes(FstSettingList.FST_SubnetMask).Length);
                    m_ConfigBST.subnetMask = data7;
                    m_ConfigBST.syncTimeWithServer = FstSettingList.FST_SynvTimeWithServer;
                    m_ConfigBST.useDHCP = FstSettingList.FST_DHCP;
                    m_ConfigBST.useServer = (byte)(FstSettingList.FST_UseServer ? 1 : 0);
                    pvalue2 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BSIPConfig)));
                    Marshal.StructureToPtr(m_ConfigBST, pvalue2, true);
                    if (BSSDK.BS_WriteIPConfig(m_Handle, pvalue2) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_WriteIPConfig(m_Handle, pvalue2) != 0)//BS_SUCCESS
                        {
                            Marshal.FreeHGlobal(pvalue2);
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveIpConfig;
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(pvalue2);
                }
                #endregion

                #region Rs232 And 485
                // Serial block, gated by bit value 4; it writes RS-232 and RS-485 first, then the
                // RS-485 network mode in a second read-modify-write.
                if (SomeUsefullFunctions.IsflagFavorable(FstSettingList.ApplyDeviceSettingsFlag, 4))
                {
                    IntPtr pvalueFSRM = Marshal.AllocHGlobal(Marshal.SizeOf(FSSerialConfig));
                    if (BSSDK.BS_ReadFSSerialConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_ReadFSSerialConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                        {
                            Marshal.FreeHGlobal(pvalueFSRM);
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSSerialConfig;
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    FSSerialConfig = (AccessControlViewModel.SupremaStructures.FSSerialConfig)Marshal.PtrToStructure(pvalueFSRM, typeof(AccessControlViewModel.SupremaStructures.FSSerialConfig));
                    Marshal.FreeHGlobal(pvalueFSRM);
                    FSSerialConfig.rs232 = FstSettingList.rs232;
                    FSSerialConfig.rs485 = FstSettingList.rs485;
                    pvalueFSRM = Marshal.AllocHGlobal(Marshal.SizeOf(FSSerialConfig));
                    Marshal.StructureToPtr(FSSerialConfig, pvalueFSRM, true);
                    if (BSSDK.BS_WriteFSSerialConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_WriteFSSerialConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSSerialConfig;
                            Marshal.FreeHGlobal(pvalueFSRM);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(pvalueFSRM);


                    //------rs485NetworkMode-----Have problem for write in some device---------------------------
                    pvalueFSRM = Marshal.AllocHGlobal(Marshal.SizeOf(FS485NetworkConfig));
                    // RS-485 network block: only the device type is replaced with
                    // rs485_NetworkMode.
                    if (BSSDK.BS_ReadFS485NetworkConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_ReadFS485NetworkConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                        {
                            Marshal.FreeHGlobal(pvalueFSRM);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSSerialConfig;
                            return false;
                        }
                    }
                    FS485NetworkConfig = (AccessControlViewModel.SupremaStructures.BS2485NetworkConfig)Marshal.PtrToStructure(pvalueFSRM, typeof(AccessControlViewModel.SupremaStructures.BS2485NetworkConfig));
                    Marshal.FreeHGlobal(pvalueFSRM);
                    FS485NetworkConfig.deviceType = (ushort)FstSettingList.rs485_NetworkMode;

                    pvalueFSRM = Marshal.AllocHGlobal(Marshal.SizeOf(FS485NetworkConfig));
                    Marshal.StructureToPtr(FS485NetworkConfig, pvalueFSRM, true);
                    if (BSSDK.BS_WriteFS485NetworkConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_WriteFS485NetworkConfig(m_Handle, pvalueFSRM) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveFSSerialConfig;
                            Marshal.FreeHGlobal(pvalueFSRM);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(pvalueFSRM);
                }
                #endregion

                #region USB Settings
                // USB block, gated by bit value 8; true is written as 1 and false as 0.
                if (SomeUsefullFunctions.IsflagFavorable(FstSettingList.ApplyDeviceSettingsFlag, 8))
                {
                    IntPtr pvalueUSBConfig = Marshal.AllocHGlobal(Marshal.SizeOf(FSUSBConfig));
                    if (BSSDK.BS_ReadFSUSBConfig(m_Handle, pvalueUSBConfig) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_ReadFSUSBConfig(m_Handle, pvalueUSBConfig) != 0)//BS_SUCCESS
                        {
                            Marshal.FreeHGlobal(pvalueUSBConfig);
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadFSUSBConfig;
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    FSUSBConfig = (AccessControlViewModel.SupremaStructures.FSUSBConfig)Marshal.PtrToStructure(pvalueUSBConfig, typeof(AccessControlViewModel.SupremaStructures.FSUSBConfig));
                    Marshal.FreeHGlobal(pvalueUSBConfig);
                    FSUSBConfig.connectToPC = (byte)(FstSettingList.USB_PCconnect ? 1 : 0);
                    FSUSBConfig.connectToMemory = (byte)(FstSettingList.USB_MemConnect ? 1 : 0);
                    pvalueUSBConfig = Marshal.AllocHGlobal(Marshal.SizeOf(FSUSBConfig));
                    Marshal.StructureToPtr(FSUSBConfig, pvalueUSBConfig, true);
                    if (BSSDK.BS_WriteFSUSBConfig(m_Handle, pvalueUSBConfig) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_WriteFSUSBConfig(m_Handle, pvalueUSBConfig) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveFSUSBConfig;
                            Marshal.FreeHGlobal(pvalueUSBConfig);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(pvalueUSBConfig);
                }
                #endregion

                #region DoorControl
                // Entrance-limit block, gated by bit value 64. The count and all four interval and
                // maximum slots are reset before the active limits are packed in.
                if (SomeUsefullFunctions.IsflagFavorable(FstSettingList.ApplyDeviceSettingsFlag, 64))
                {
                    IntPtr pvalue4 = Marshal.AllocHGlobal(Marshal.SizeOf(BSEntranceLimit));
                    if (BSSDK.BS_ReadEntranceLimitConfig(m_Handle, pvalue4) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_ReadEntranceLimitConfig(m_Handle, pvalue4) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadEntranceLimitConfig;
                            Marshal.FreeHGlobal(pvalue4);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    BSEntranceLimit = (AccessControlViewModel.SupremaStructures.BSEntranceLimit)Marshal.PtrToStructure(pvalue4, typeof(AccessControlViewModel.SupremaStructures.BSEntranceLimit));
                    Marshal.FreeHGlobal(pvalue4);
                    BSEntranceLimit.minEntryInterval = FstSettingList.EntranceLimit_minEntryInterval;
                    BSEntranceLimit.numOfEntranceLimit = 0;
                    BSEntranceLimit.defaultAccessGroup = FstSettingList.EntranceLimit_defaultAccessGroup;
                    BSEntranceLimit.entryLimitInterval[0] = 0;
                    BSEntranceLimit.entryLimitInterval[1] = 0;
                    BSEntranceLimit.entryLimitInterval[2] = 0;
                    BSEntranceLimit.entryLimitInterval[3] = 0;
                    BSEntranceLimit.maxEntry[0] = 0;
                    BSEntranceLimit.maxEntry[1] = 0;
                    BSEntranceLimit.maxEntry[2] = 0;
                    BSEntranceLimit.maxEntry[3] = 0;

                    // Active limits are packed into the first slots. With flags true, false, true,
                    // false and intervals a, b, c, d, the device gets count 2 and intervals a, c,
                    // 0, 0, which GetSettingsFromDevice reads back as flags true, true, false,
                    // false.
                    int entryNo = 0;
                    for (int i = 0; i <= 3; i++)
                    {
                        if (FstSettingList.EntranceLimit_IsActive[i] == true)
                        {
                            BSEntranceLimit.numOfEntranceLimit++;
                            BSEntranceLimit.entryLimitInterval[entryNo] = FstSettingList.EntranceLimit_entryLimitInterval[i];
                            BSEntranceLimit.maxEntry[entryNo] = FstSettingList.EntranceLimit_maxEntry[i];
                            entryNo++;
                        }
                    }
                    pvalue4 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BSEntranceLimit)));
                    Marshal.StructureToPtr(BSEntranceLimit, pvalue4, true);
                    if (BSSDK.BS_WriteEntranceLimitConfig(m_Handle, pvalue4) != 0)//BS_SUCCESS
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_WriteEntranceLimitConfig(m_Handle, pvalue4) != 0)//BS_SUCCESS
                        {
                            ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveEntranceLimitConfig;
                            Marshal.FreeHGlobal(pvalue4);
                            ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(pvalue4);
                }
                #endregion

                #region TNAsettings
                // Key settings are written on every call, without a flag check, and require
                // TNAKeysSettings to hold at least 16 entries.
                IntPtr pvalue3 = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventConfig));
                if (BSSDK.BS_ReadFSTnaEventConfig(m_Handle, pvalue3) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSTnaEventConfig(m_Handle, pvalue3) != 0)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadTnaEventConfig;
                        Marshal.FreeHGlobal(pvalue3);
                        ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                BS2TnaEventConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventConfig)Marshal.PtrToStructure(pvalue3, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventConfig));
                for (Int32 i = 0; i < 16; i++)
                {
                    BS2TnaEventConfig.enabled[i] = (byte)(FstSettingList.TNAKeysSettings[i].IsKeyEnabled ? 1 : 0);
                }
                // Clears all 16 label slots of 16 bytes each, so every label not fully overwritten
                // below is zero-padded.
                Array.Clear(BS2TnaEventConfig.eventStr, 0, 16 * 16);
                for (Int32 i = 0; i < 16; i++)//Key Name
                {
                    PersianUtils.PersianUtils PS = new PersianUtils.PersianUtils();
                    Byte[] TempBytArray = new byte[1];
                    // If building a label throws, for example for a null label, TempBytArray stays
                    // a single zero byte and only that byte is copied into the slot.
                    try
                    {
                        //--For Persian Index   
                        if (FstSettingList.TNAKeysSettings[i].KeyLable.TrimEnd('\0').Any(c => c > 255))
                        {
                            SomeUsefullFunctions MyClass = new SomeUsefullFunctions();
                            // Labels with characters above code 255 are reshaped with
                            // Reshape_BioStation and reversed before UTF-16 encoding;
                            // GetSettingsFromDevice reverses them again when reading.
                            char[] chhhh = PS.Reshape_BioStation(FstSettingList.TNAKeysSettings[i].KeyLable.TrimEnd('\0')).ToCharArray();
                            char[] TempcharArray = chhhh.Reverse<char>().ToArray<char>();
                            TempBytArray = System.Text.Encoding.Unicode.GetBytes(new string(TempcharArray));
                        }
                        else
                        {
                            TempBytArray = System.Text.Encoding.Unicode.GetBytes(FstSettingList.TNAKeysSettings[i].KeyLable);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Each label is cut to 16 bytes, which is 8 UTF-16 characters: "ENTRANCE1" (18
                    // bytes) is stored as "ENTRANCE".
                    Array.Copy(TempBytArray, 0, BS2TnaEventConfig.eventStr, i * 16, (TempBytArray.Length >= 16 ? 16 : TempBytArray.Length));
                }
                for (Int32 i = 0; i < 16; i++)
                {
                    BS2TnaEventConfig.useRelay[i] = (byte)(FstSettingList.TNAKeysSettings[i].UseRelay ? 1 : 0);
                }
                Marshal.FreeHGlobal(pvalue3);

                pvalue3 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventConfig)));
                Marshal.StructureToPtr(BS2TnaEventConfig, pvalue3, true);
                System.Threading.Thread.Sleep(500);
                if (BSSDK.BS_WriteFSTnaEventConfig(m_Handle, pvalue3) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_WriteFSTnaEventConfig(m_Handle, pvalue3) != 0)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveTnaEventConfig;
                        Marshal.FreeHGlobal(pvalue3);
                        ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                Marshal.FreeHGlobal(pvalue3);
                pvalue3 = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventExConfig));
                if (BSSDK.BS_ReadFSTnaEventExConfig(m_Handle, pvalue3) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadFSTnaEventExConfig(m_Handle, pvalue3) != 0)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToReadTnaEventExConfig;
                        Marshal.FreeHGlobal(pvalue3);
                        ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                BS2TnaEventExConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig)Marshal.PtrToStructure(pvalue3, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig));
                // Only the fixed key index and the per-key schedules are taken from the settings
                // object.
                BS2TnaEventExConfig.fixedTnaIndex = FstSettingList.TNA_ex_fixedTnaIndex;
                // The manual index goes the other way: the device's value is copied into the
                // settings object and written back unchanged.
                FstSettingList.TNA_ex_manulTnaIndex = BS2TnaEventExConfig.manulTnaIndex;
                for (Int32 i = 0; i < 16; i++)
                {
                    BS2TnaEventExConfig.timeSchedule[i] = FstSettingList.TNAKeysSettings[i].TimeSchadule;
                }
                Marshal.FreeHGlobal(pvalue3);
                pvalue3 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig)));
                Marshal.StructureToPtr(BS2TnaEventExConfig, pvalue3, true);
                if (BSSDK.BS_WriteFSTnaEventExConfig(m_Handle, pvalue3) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_WriteFSTnaEventExConfig(m_Handle, pvalue3) != 0)
                    {
                        ResultCode = (UInt16)Enums.Enums.ServerResultCode.FailedToSaveTnaEventExConfig;
                        Marshal.FreeHGlobal(pvalue3);
                        ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                Marshal.FreeHGlobal(pvalue3);
                #endregion

                // The network reset runs only after every block has been written, and only when
                // the requested IP differs from the one the device had.
                if (IsIPAddressChanged == true)
                {
                    BSSDK.BS_ResetLAN(m_Handle);
                }


                ResultCode = (UInt16)Enums.Enums.ServerResultCode.Successful;
                ConnectionManager.CloseConnection(FstSettingList.FST_ID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and return false without setting ResultCode; the
                // connection is not closed on this path.
                ApplicationLog.CreateLogInEventViwer(Enums.Enums.ApplicationLayer.Device, "SetDeviceSettings", ex, "", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        #endregion


    }
}
