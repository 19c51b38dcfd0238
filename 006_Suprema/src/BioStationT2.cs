/*
 * Reads, writes and copies settings and users for BioStation T2 terminals through the BSSDK native
 * calls, converting between marshalled Suprema structures and the application's
 * BioStationT2SettingList and CommonUserProperties models. Each device call follows one pattern:
 * allocate unmanaged memory with Marshal.AllocHGlobal, call the SDK, retry once after a one-second
 * sleep if the result is not NoError, convert with PtrToStructure or StructureToPtr, then free the
 * buffer. The Get and Set orchestrators open a handle through ConnectionManager, call the
 * per-section Read or Write methods in a fixed order and close the handle, while the user import
 * and enrolment methods also read and write the database through the DAL classes. The global flag
 * GlobalVariabl.IsSuprema1DevicesBusy is raised while a device is in use and lowered on the way
 * out, LiveResult carries enrolment progress, and numeric ResultCode values report which step
 * failed, with most successful paths ending on 1000.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using PersianUtil = PersianUtils;
 
namespace Suprema
{
     /// <summary>
     /// Opens no connection of its own in its fields: every public method either receives a device
     /// handle or opens and closes one itself. The private structure fields hold the last structure
     /// read or written by the matching method, and several methods also use them as the argument
     /// to Marshal.SizeOf when sizing unmanaged buffers.
     /// </summary>
     public class BioStationT2
    {

        /// <summary>
        /// Last TCP/IP structure handled by ReadIPConfig or WriteIPConfig; WriteIPConfig edits this
        /// copy member by member before marshalling it back to the device, and ReadIPConfig sizes
        /// its buffer from it before overwriting it with the device data.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BSIPConfig m_IPConfigBST2;
        /// <summary>
        /// Display and sound structure shared by ReadDisplayConfig and WriteBS2DisplayConfig; both
        /// size their unmanaged buffer with Marshal.SizeOf on this field, and the write method
        /// overwrites it with the device copy before applying the list's values.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BS2DisplayConfig BS2DisplayConfig;
        /// <summary>
        /// Basic time-and-attendance key structure: enabled flags, 16-byte UTF-16 label slots and
        /// relay flags for sixteen keys, read by ReadBS2TnaEventConfig and rewritten by
        /// WriteBS2TnaEventConfig.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BS2TnaEventConfig  BS2TnaEventConfig;
        /// <summary>
        /// System info structure used only by ReadSysInfoConfig; ReadUDPConfig reads the same
        /// structure type into a local variable instead of this field.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BSSysInfoConfig m_SysInfoBST;
        /// <summary>
        /// Extended TNA structure holding the fixed and manual TNA indexes and one time schedule
        /// per key; both ReadBS2TnaEventExConfig and the second half of WriteBS2TnaEventConfig read
        /// it into this field.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig BS2TnaEventExConfig;
        /// <summary>
        /// Fingerprint structure; WriteBS2FingerprintConfig builds a new value here from the
        /// device's current settings merged with the caller's, rather than reading straight into
        /// it.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BS2FingerprintConfig BS2FingerprintConfig;
        private AccessControlViewModel.SupremaStructures.BS2SerialConfig BS2SerialConfig;
        private AccessControlViewModel.SupremaStructures.BS2USBConfig BS2USBConfig;
        /// <summary>
        /// Operation mode structure shared by ReadOPModeConfig, NormalizeCardSettings and
        /// WriteBS2OPModeConfig; it carries the authentication schedules and the card ID format,
        /// byte order and bit order.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BS2OPModeConfig BS2OPModeConfig;
        /// <summary>
        /// Entrance limit structure with up to four packed limit slots counted by
        /// numOfEntranceLimit; read by ReadEntranceLimitConfig and rewritten by
        /// WriteBS2EntranceLimitConfig.
        /// </summary>
        private AccessControlViewModel.SupremaStructures.BSEntranceLimit BSEntranceLimit;
        private AccessControlViewModel.SupremaStructures.BS2InterphoneConfig BS2InterphoneConfig;
        private AccessControlViewModel.SupremaStructures.BS2UserHdr  BS2UserHdr;
        #region Properties
        /// <summary>
        /// Unmanaged buffer of consecutive user headers filled by BS_GetAllUserInfoBioStation2
        /// inside GetUserHeaderFromDevice; it is allocated and freed within that method, so it
        /// points to live memory only while that call is running.
        /// </summary>
        private	IntPtr userInfo; 
	    #endregion

        #region "Get Settings From BS2 In Detail"

        /// <summary>
        /// Reads the entrance limit structure and unpacks it into the settings list:
        /// numOfEntranceLimit becomes a run of true flags at the front of EntranceLimit_IsActive,
        /// and the interval, maximum entry, group and minimum interval members are copied over. The
        /// list's EntranceLimit_IsActive array must already hold four elements, since it is indexed
        /// and not created here.
        /// </summary>
        public bool ReadEntranceLimitConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList BiostationT2SettingsList)
        {
            try
            {
                IntPtr BSConfig;
                int ResultCode;
                // The buffer size comes from the structure type of the field; the SDK fills the
                // buffer and PtrToStructure reads it back into the same field.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BSEntranceLimit));
                


                // Retry rule used by every SDK call in this class: one try, a one-second pause,
                // one more try, and on a second failure the buffer is freed and false returned.
                // GetSettingsFromDevice wraps each whole Read method in the same retry, so a read
                // that keeps failing there is attempted four times with three seconds of sleeps in
                // total.
                if ((ResultCode = BSSDK.BS_ReadEntranceLimitConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadEntranceLimitConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;
                    }
                }

                // PtrToStructure copies the unmanaged bytes into a managed structure, which is why
                // the buffer can be freed straight after without losing the values.
                BSEntranceLimit = (AccessControlViewModel.SupremaStructures.BSEntranceLimit)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BSEntranceLimit));
                Marshal.FreeHGlobal(BSConfig);

                // Only the count of active limits is kept on the device, so the flags are rebuilt
                // as a prefix: a count of 2 yields true, true, false, false, and a count of 4 sets
                // all four. A count outside 0 to 4 matches no case and leaves the flags exactly as
                // the caller had them.
                switch (BSEntranceLimit.numOfEntranceLimit)
                {
                    case(0):
                        {
                            BiostationT2SettingsList.EntranceLimit_IsActive[0] = false;
                            BiostationT2SettingsList.EntranceLimit_IsActive[1] = false;
                            BiostationT2SettingsList.EntranceLimit_IsActive[2] = false;
                            BiostationT2SettingsList.EntranceLimit_IsActive[3] = false;
                            break;
                        }
                    case(1):
                        {
                            BiostationT2SettingsList.EntranceLimit_IsActive[0] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[1] = false;
                            BiostationT2SettingsList.EntranceLimit_IsActive[2] = false;
                            BiostationT2SettingsList.EntranceLimit_IsActive[3] = false;
                            break;
                        }
                    case(2):
                        {
                            BiostationT2SettingsList.EntranceLimit_IsActive[0] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[1] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[2] = false;
                            BiostationT2SettingsList.EntranceLimit_IsActive[3] = false;
                            break;
                        }
                    case (3):
                        {
                            BiostationT2SettingsList.EntranceLimit_IsActive[0] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[1] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[2] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[3] = false;
                            break;
                        }
                    case (4):
                        {
                            BiostationT2SettingsList.EntranceLimit_IsActive[0] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[1] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[2] = true;
                            BiostationT2SettingsList.EntranceLimit_IsActive[3] = true;
                            break;
                        }
                }

                // The bypass group, default access group and minimum interval are single values;
                // the two per-slot members that follow are assigned as whole arrays, so the list
                // shares them with the structure just read rather than holding copies.
                BiostationT2SettingsList.EntranceLimit_bypassGroupId = BSEntranceLimit.bypassGroupId;
                BiostationT2SettingsList.EntranceLimit_defaultAccessGroup = BSEntranceLimit.defaultAccessGroup;
                BiostationT2SettingsList.EntranceLimit_entryLimitInterval = BSEntranceLimit.entryLimitInterval;
                BiostationT2SettingsList.EntranceLimit_maxEntry = BSEntranceLimit.maxEntry;
                BiostationT2SettingsList.EntranceLimit_minEntryInterval = BSEntranceLimit.minEntryInterval;
                // The raw count is stored as well, so callers can read both the count and the
                // rebuilt flags; WriteBS2EntranceLimitConfig ignores this count and recomputes it
                // from the flags.
                BiostationT2SettingsList.EntranceLimit_numOfEntranceLimit = BSEntranceLimit.numOfEntranceLimit;

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions, including marshalling failures, are logged to the event viewer under
                // the BIOSTATIONT2 layer and the caller only sees false; the exception itself is
                // not passed on.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadEntranceLimitConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads system info and then TCP/IP settings with BS_ReadConfigUDP, addressing the device
        /// by the list's DevAddress and DevID together with the given handle. It fills much the
        /// same fields as ReadSysInfoConfig plus ReadIPConfig, but the system info strings are not
        /// trimmed, the server IP keeps its empty form, and LanType is not read.
        /// </summary>
        public bool ReadUDPConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList BST2SettingsList)
        {
            try
            {
                int ResultCode;
                IntPtr BSConfig;
                // IPAddressLen is passed by reference to each BS_ReadConfigUDP call; it is set
                // back to 0 before the second call so the TCPIP query starts from the same value
                // as the first.
                int IPAddressLen = 0;

                AccessControlViewModel.SupremaStructures.BSSysInfoConfig SysInfoConfig = default(AccessControlViewModel.SupremaStructures.BSSysInfoConfig);
                // The buffer is sized from the local SysInfoConfig value; the TCPIP query below
                // gets its own buffer sized for BSIPConfig.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(SysInfoConfig));

                if ((ResultCode = BSSDK.BS_ReadConfigUDP(m_Handle, BST2SettingsList.DevAddress, BST2SettingsList.DevID, (int)AccessControlEnums.Enums.SupremaConfigurationTypeCode.SYS_INFO, ref IPAddressLen, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadConfigUDP(m_Handle, BST2SettingsList.DevAddress, BST2SettingsList.DevID, (int)AccessControlEnums.Enums.SupremaConfigurationTypeCode.SYS_INFO, ref IPAddressLen, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }
                // Both queries use the same configuration call with a different configuration type
                // code, SYS_INFO here and TCPIP below, and each result is converted with its own
                // structure type.
                SysInfoConfig = (AccessControlViewModel.SupremaStructures.BSSysInfoConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BSSysInfoConfig));
                Marshal.FreeHGlobal(BSConfig);

                // These strings are decoded without TrimEnd, so trailing NUL padding from the
                // fixed-size byte arrays stays in MAC, FWVersion, BoardVer, KernelVer and
                // ProductName, unlike the values from ReadSysInfoConfig.
                BST2SettingsList.MAC = Encoding.ASCII.GetString(SysInfoConfig.macAddr);
                BST2SettingsList.FWVersion = Encoding.ASCII.GetString(SysInfoConfig.firmwareVer);
                BST2SettingsList.BoardVer = Encoding.ASCII.GetString(SysInfoConfig.boardVer);
                BST2SettingsList.KernelVer = Encoding.ASCII.GetString(SysInfoConfig.kernelVer);
                // Language comes from the system info structure in this method, whereas
                // GetSettingsFromDevice fills DisplayConfig_Language from ReadDisplayConfig.
                BST2SettingsList.DisplayConfig_Language = SysInfoConfig.language;
                BST2SettingsList.ProductName = Encoding.ASCII.GetString(SysInfoConfig.productName);


                //TcpIp Config
                IPAddressLen = 0;
                AccessControlViewModel.SupremaStructures.BSIPConfig IPConfig = default(AccessControlViewModel.SupremaStructures.BSIPConfig);
                // A fresh buffer receives the TCPIP configuration; the system info buffer was
                // already freed after its conversion.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(IPConfig));

                if ((ResultCode = BSSDK.BS_ReadConfigUDP(m_Handle, BST2SettingsList.DevAddress, BST2SettingsList.DevID, (int)AccessControlEnums.Enums.SupremaConfigurationTypeCode.TCPIP, ref IPAddressLen, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadConfigUDP(m_Handle, BST2SettingsList.DevAddress, BST2SettingsList.DevID, (int)AccessControlEnums.Enums.SupremaConfigurationTypeCode.TCPIP, ref IPAddressLen, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }
                IPConfig = (AccessControlViewModel.SupremaStructures.BSIPConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BSIPConfig));
                Marshal.FreeHGlobal(BSConfig);

                BST2SettingsList.DHCP = IPConfig.useDHCP;
                // useServer is stored on the device as a byte, and only the value 1 maps to true;
                // any other value, 2 for example, reads as false.
                BST2SettingsList.UseServer = IPConfig.useServer == 1 ? true : false;
                BST2SettingsList.SynchTime = IPConfig.syncTimeWithServer;

                BST2SettingsList.Gateway = Encoding.ASCII.GetString(IPConfig.gateway).TrimEnd((char)0);
                if (Convert.ToString(IPConfig.gateway[0]) == "0")
                {
                    BST2SettingsList.Gateway = "0.0.0.0";
                }

                if (BST2SettingsList.Gateway == null)
                {
                    BST2SettingsList.Gateway = "0.0.0.0";
                }

                BST2SettingsList.SubnetMask = Encoding.ASCII.GetString(IPConfig.subnetMask).TrimEnd((char)0);
                if (Convert.ToString(IPConfig.subnetMask[0]) == "0")
                {
                    BST2SettingsList.SubnetMask = "0.0.0.0";
                }

                if (BST2SettingsList.SubnetMask == null)
                {
                    BST2SettingsList.SubnetMask = "0.0.0.0";
                }

                // Unlike gateway and mask, the server IP has no first-byte test here, so an empty
                // server address stays an empty string in this method.
                BST2SettingsList.ServerIP = Encoding.ASCII.GetString(IPConfig.serverIP).TrimEnd((char)0);
                if (BST2SettingsList.ServerIP == null)
                {
                    BST2SettingsList.ServerIP = "0.0.0.0";
                }

                // Server port, TCP port and maximum connection count are copied unchanged, with no
                // range checks.
                BST2SettingsList.ServerPort = IPConfig.serverPort;
                BST2SettingsList.Port = IPConfig.port; //TCP Port
                BST2SettingsList.MaxConn = IPConfig.maxConnection;


                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadUDPConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }     
        /// <summary>
        /// Reads the system info block into m_SysInfoBST and copies its five text fields as
        /// NUL-trimmed ASCII. GetSettingsFromDevice passes the ProductName set here to
        /// GetDeviceCardTypeFromDeviceModel, so this read has to come before the card type check
        /// there; GetSettingsFromDeviceDuringSearch also calls it.
        /// </summary>
        public bool ReadSysInfoConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {
                int ResultCode;
                IntPtr BSConfig;
                // The buffer is sized from the m_SysInfoBST field, which is overwritten with the
                // device data once the read succeeds.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(m_SysInfoBST));

                if ((ResultCode = BSSDK.BS_ReadSysInfoConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadSysInfoConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                m_SysInfoBST = (AccessControlViewModel.SupremaStructures.BSSysInfoConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BSSysInfoConfig));
                Marshal.FreeHGlobal(BSConfig);

                // TrimEnd strips only trailing NULs; a NUL in the middle of an array would keep
                // the characters after it in the resulting string.
                T2SettingsList.MAC = Encoding.ASCII.GetString(m_SysInfoBST.macAddr).TrimEnd((char)0);
                T2SettingsList.FWVersion = Encoding.ASCII.GetString(m_SysInfoBST.firmwareVer).TrimEnd((char)0);
                T2SettingsList.BoardVer = Encoding.ASCII.GetString(m_SysInfoBST.boardVer).TrimEnd((char)0);
                T2SettingsList.KernelVer = Encoding.ASCII.GetString(m_SysInfoBST.kernelVer).TrimEnd((char)0);
                T2SettingsList.ProductName = Encoding.ASCII.GetString(m_SysInfoBST.productName).TrimEnd((char)0);

                return true;

            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadSysInfoConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the display and sound structure into BS2DisplayConfig and copies each member into
        /// the DisplayConfig_ properties of the list, including 75 reserved bytes and the time
        /// format, which is stored as DisplayConfig_TimeType.
        /// </summary>
        public bool ReadDisplayConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                // The buffer size is taken from the BS2DisplayConfig field, whose structure type
                // fixes the size before the first read.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2DisplayConfig));

                

                // A failed display read is retried once here, and GetSettingsFromDevice retries
                // the whole method once more before reporting 278.
                if ((ResultCode = BSSDK.BS_ReadBS2DisplayConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2DisplayConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BS2DisplayConfig = (AccessControlViewModel.SupremaStructures.BS2DisplayConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2DisplayConfig));
                Marshal.FreeHGlobal(BSConfig);



                T2SettingsList.DisplayConfig_background = BS2DisplayConfig.background;
                T2SettingsList.DisplayConfig_backlightTimeout = BS2DisplayConfig.backlightTimeout;
                T2SettingsList.DisplayConfig_bgTheme = BS2DisplayConfig.bgTheme;
                T2SettingsList.DisplayConfig_dateType = BS2DisplayConfig.dateType;
                T2SettingsList.DisplayConfig_displayDateTime = BS2DisplayConfig.displayDateTime;
                T2SettingsList.DisplayConfig_Language = BS2DisplayConfig.language;
                T2SettingsList.DisplayConfig_msgTimeout = BS2DisplayConfig.msgTimeout;
                // Copies exactly 75 bytes, so both BS2DisplayConfig.reserved and
                // DisplayConfig_reserved must hold at least 75 elements; a shorter or null array
                // throws and the method returns false.
                Array.Copy(BS2DisplayConfig.reserved, T2SettingsList.DisplayConfig_reserved, 75);
                T2SettingsList.DisplayConfig_timeout = BS2DisplayConfig.timeout;
                T2SettingsList.DisplayConfig_useVoice = BS2DisplayConfig.useVoice;
                T2SettingsList.DisplayConfig_volume = BS2DisplayConfig.volume;
                // The device member timeFormat is stored under the list name
                // DisplayConfig_TimeType; WriteBS2DisplayConfig copies it back the same way.
                T2SettingsList.DisplayConfig_TimeType = BS2DisplayConfig.timeFormat;

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadDisplayConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the operation mode structure, which holds the card, fingerprint, ID and dual
        /// authentication schedules, the card ID format and ordering, match timeout, TNA mode and
        /// the face detection, private auth and server matching flags, and copies every member into
        /// the OPModeConfig_ properties.
        /// </summary>
        public bool ReadOPModeConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                // The buffer size is taken from the BS2OPModeConfig field, shared with
                // NormalizeCardSettings and WriteBS2OPModeConfig.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2OPModeConfig));

               
                if ((ResultCode = BSSDK.BS_ReadBS2OPModeConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2OPModeConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                // The converted structure stays in BS2OPModeConfig after the method returns, but
                // the write methods read the device again before changing anything, so they do not
                // rely on this copy.
                BS2OPModeConfig = (AccessControlViewModel.SupremaStructures.BS2OPModeConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2OPModeConfig));
                Marshal.FreeHGlobal(BSConfig);


                //cardAuthSchedule
                T2SettingsList.OPModeConfig_cardAuthSchedule = BS2OPModeConfig.cardAuthSchedule;
                // The card ID bit order, byte order and format type copied here are what
                // GetSettingsFromDevice later compares with the defaults for the device model.
                T2SettingsList.OPModeConfig_cardIdBitOrder = BS2OPModeConfig.cardIdBitOrder;
                T2SettingsList.OPModeConfig_cardIdByteOrder = BS2OPModeConfig.cardIdByteOrder;
                T2SettingsList.OPModeConfig_cardIdFormatType = BS2OPModeConfig.cardIdFormatType;
                T2SettingsList.OPModeConfig_cardMode = BS2OPModeConfig.cardMode;
                T2SettingsList.OPModeConfig_dualSchedule = BS2OPModeConfig.dualSchedule;
                T2SettingsList.OPModeConfig_fingerAuthSchedule = BS2OPModeConfig.fingerAuthSchedule;
                T2SettingsList.OPModeConfig_idAuthSchedule = BS2OPModeConfig.idAuthSchedule;
                T2SettingsList.OPModeConfig_matchTimeout = BS2OPModeConfig.matchTimeout;
                T2SettingsList.OPModeConfig_reserved = BS2OPModeConfig.reserved;
                T2SettingsList.OPModeConfig_tnaMode = BS2OPModeConfig.tnaMode;
                T2SettingsList.OPModeConfig_useDetectFace = BS2OPModeConfig.useDetectFace;
                T2SettingsList.OPModeConfig_usePrivateAuthMode = BS2OPModeConfig.usePrivateAuthMode;
                T2SettingsList.OPModeConfig_useServerMatching = BS2OPModeConfig.useServerMatching;

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadOPModeConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Read-modify-write of the operation mode structure that changes only the card ID format
        /// type, byte order and bit order, keeping every other member as the device reported it.
        /// GetSettingsFromDevice calls it, with the handle it already holds, after the database has
        /// been updated with the same three values.
        /// </summary>
        public bool NormalizeCardSettings(int m_Handle, uint DeviceID, byte byteorder, byte bitorder, byte formattype)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2OPModeConfig));

               
                // The current structure has to be read first because the write sends the whole
                // structure; writing only the three card members is not possible with this call.
                if ((ResultCode = BSSDK.BS_ReadBS2OPModeConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2OPModeConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BS2OPModeConfig = (AccessControlViewModel.SupremaStructures.BS2OPModeConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2OPModeConfig));
                Marshal.FreeHGlobal(BSConfig);


                // Only these three members change; schedules, card mode, match timeout and the
                // flags go back to the device with the values just read.
                BS2OPModeConfig.cardIdFormatType = formattype;
                BS2OPModeConfig.cardIdByteOrder = byteorder;
                BS2OPModeConfig.cardIdBitOrder = bitorder;

                // A second buffer is allocated for the write, sized from the structure type; the
                // read buffer was freed after PtrToStructure.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2OPModeConfig)));
                Marshal.StructureToPtr(BS2OPModeConfig, (IntPtr)BSConfig, true);

                // The write uses the same retry rule as the read: one try, a one-second pause, one
                // more try, then false after freeing the buffer.
                if ( (ResultCode = BSSDK.BS_WriteBS2OPModeConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteBS2OPModeConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                Marshal.FreeHGlobal(BSConfig);
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "NormalizeCardSettings", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
        }
        
        /// <summary>
        /// Reads the TCP/IP structure through the open handle into m_IPConfigBST2 and converts it
        /// for display: DHCP and time sync flags are copied, useServer becomes a bool, and gateway,
        /// subnet mask and server IP are decoded from NUL-padded ASCII with an empty value shown as
        /// 0.0.0.0. GetSettingsFromDevice and GetSettingsFromDeviceDuringSearch both call it.
        /// </summary>
        public bool ReadIPConfig(int m_Handle,ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {
                IntPtr BSConfig;
                int ResultCode;
                // The buffer is sized from the m_IPConfigBST2 field, the same field WriteIPConfig
                // later edits and sends back.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(m_IPConfigBST2));

                
                if ((ResultCode = BSSDK.BS_ReadIPConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadIPConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                // The device data replaces m_IPConfigBST2 completely, including the device's own
                // ipAddr, which this method does not copy into the list.
                m_IPConfigBST2 = (AccessControlViewModel.SupremaStructures.BSIPConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BSIPConfig));
                Marshal.FreeHGlobal(BSConfig);

                T2SettingsList.DHCP = m_IPConfigBST2.useDHCP;
                // Only a useServer byte of 1 gives true, matching the way WriteIPConfig stores the
                // flag as 1 or 0.
                T2SettingsList.UseServer = m_IPConfigBST2.useServer == 1 ? true : false;
                T2SettingsList.SynchTime = m_IPConfigBST2.syncTimeWithServer;

                T2SettingsList.Gateway = Encoding.ASCII.GetString(m_IPConfigBST2.gateway).TrimEnd((char)0);
                if (T2SettingsList.Gateway == null)
                {
                    T2SettingsList.Gateway = "0.0.0.0";
                }
                if (Convert.ToString(m_IPConfigBST2.gateway[0]) == "0")
                {
                    T2SettingsList.Gateway = "0.0.0.0";
                }

                T2SettingsList.SubnetMask = Encoding.ASCII.GetString(m_IPConfigBST2.subnetMask).TrimEnd((char)0);
                
                if(T2SettingsList.SubnetMask == null)
                {
                    T2SettingsList.SubnetMask = "0.0.0.0";
                }
                if(Convert.ToString(m_IPConfigBST2.subnetMask[0]) == "0")
                {
                    T2SettingsList.SubnetMask = "0.0.0.0";
                }
                T2SettingsList.ServerIP = Encoding.ASCII.GetString(m_IPConfigBST2.serverIP).TrimEnd((char)0);
                if(T2SettingsList.ServerIP == null)
                {
                    T2SettingsList.ServerIP = "0.0.0.0";
                }

                if(Convert.ToString(m_IPConfigBST2.serverIP[0])=="0")
                {
                    T2SettingsList.ServerIP = "0.0.0.0";
                }
                // Server port, TCP port and maximum connections are copied as numbers; the port
                // read here is what WriteIPConfig compares with the list to decide whether the
                // database port needs updating.
                T2SettingsList.ServerPort = m_IPConfigBST2.serverPort;
                //LAN PORT
                T2SettingsList.Port = m_IPConfigBST2.port;
                T2SettingsList.MaxConn = m_IPConfigBST2.maxConnection;

                // LanType is read by this method only; WriteIPConfig writes it back from the list.
                T2SettingsList.LanType = m_IPConfigBST2.lanType;

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadIPConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the interphone structure and converts its SIP and video members: gains and type
        /// are copied, text members are NUL-trimmed ASCII, the SIP phone number and server ID are
        /// parsed into 64-bit integers, and an empty SIP server address or video IP is shown as
        /// 0.0.0.0.
        /// </summary>
        public bool ReadInterphoneConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {
                IntPtr BSConfig;
                int ResultCode;
                // The buffer size comes from the BS2InterphoneConfig field; no write method for
                // this structure is called by SetSettingsToDevice.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2InterphoneConfig));


                if ((ResultCode = BSSDK.BS_ReadBS2InterphoneConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2InterphoneConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                // The device copy stays in BS2InterphoneConfig, and all list values below are
                // derived from it.
                BS2InterphoneConfig = (AccessControlViewModel.SupremaStructures.BS2InterphoneConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2InterphoneConfig));
                Marshal.FreeHGlobal(BSConfig);

                T2SettingsList.InterPhoneConfig_micGain = BS2InterphoneConfig.micGain;
                T2SettingsList.InterPhoneConfig_speakerGain = BS2InterphoneConfig.speakerGain;
                T2SettingsList.InterPhoneConfig_reserved= BS2InterphoneConfig.reserved;
                // The display name is ASCII, so characters outside ASCII that the device holds
                // would not decode to their original form.
                T2SettingsList.InterPhoneConfig_sipDisplayName = Encoding.ASCII.GetString(BS2InterphoneConfig.sipDisplayName).TrimEnd((char)0);
                // The phone number is checked with trailing NULs trimmed; if that is empty the
                // value is 0, otherwise every NUL is removed and the rest is parsed. Text such as
                // "1234" followed by NUL padding gives 1234, while any non-digit character makes
                // Convert.ToInt64 throw, which the catch turns into a false return for the whole
                // read.
                T2SettingsList.InterPhoneConfig_sipPhoneNo = Encoding.ASCII.GetString(BS2InterphoneConfig.sipPhoneNo).TrimEnd((char)0) == "" ? 0 : Convert.ToInt64(Encoding.ASCII.GetString(BS2InterphoneConfig.sipPhoneNo).Replace("\0", ""));
                T2SettingsList.InterPhoneConfig_sipServerAddress = Encoding.ASCII.GetString(BS2InterphoneConfig.sipServerAddress).TrimEnd((char)0);
                if (T2SettingsList.InterPhoneConfig_sipServerAddress == "")
                {
                    T2SettingsList.InterPhoneConfig_sipServerAddress = "0.0.0.0"; 
                }
                // The SIP server ID follows the phone number rule: empty means 0, a non-numeric
                // value fails the whole read.
                T2SettingsList.InterPhoneConfig_sipServerId = Encoding.ASCII.GetString(BS2InterphoneConfig.sipServerId).TrimEnd((char)0) == "" ? 0 : Convert.ToInt64(Encoding.ASCII.GetString(BS2InterphoneConfig.sipServerId).Replace("\0", ""));
                // The SIP server password is copied as NUL-trimmed ASCII text into the list.
                T2SettingsList.InterPhoneConfig_sipServerPassword = Encoding.ASCII.GetString(BS2InterphoneConfig.sipServerPassword).TrimEnd((char)0);
                T2SettingsList.InterPhoneConfig_sipServerPort = BS2InterphoneConfig.sipServerPort;
                T2SettingsList.InterPhoneConfig_speakerGain = BS2InterphoneConfig.speakerGain;
                T2SettingsList.InterPhoneConfig_type = BS2InterphoneConfig.type;
                T2SettingsList.InterPhoneConfig_videoIpAddress = Encoding.ASCII.GetString(BS2InterphoneConfig.videoIpAddress).TrimEnd((char)0);
                if(T2SettingsList.InterPhoneConfig_videoIpAddress=="")
                {
                    T2SettingsList.InterPhoneConfig_videoIpAddress = "0.0.0.0";
                }
                T2SettingsList.InterPhoneConfig_videoPort = BS2InterphoneConfig.videoPort;

                return true;

            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadInterphoneConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the sixteen time-and-attendance key definitions and rebuilds TNAKeysSettings from
        /// scratch, one T2TNAsettings per key in key order. ReadBS2TnaEventExConfig and
        /// WriteBS2TnaEventConfig index this list from 0 to 15, so it must be filled by this method
        /// before either runs.
        /// </summary>
        public bool ReadBS2TnaEventConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {
                IntPtr BSConfig;
                int ResultCode;

                // The buffer size comes from the BS2TnaEventConfig field, whose arrays hold the
                // sixteen key entries.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventConfig));

                
                if ((ResultCode = BSSDK.BS_ReadBS2TnaEventConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2TnaEventConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BS2TnaEventConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventConfig));
                Marshal.FreeHGlobal(BSConfig);

                // The list is replaced rather than merged, so any key settings the caller held,
                // including time schedules set earlier, are discarded.
                T2SettingsList.TNAKeysSettings = new List<AccessControlViewModel.T2TNAsettings>();
                for (int i = 0; i < 16; i++)
                {
                    // Key i takes its enum value from the loop index, and a nonzero enabled or
                    // useRelay byte counts as true. The label is the i-th 16-byte slot of eventStr
                    // decoded as UTF-16, so it holds up to 8 characters; key 3, for example, is
                    // read from bytes 48 to 63. Trailing NUL characters are not trimmed from the
                    // label.
                    AccessControlViewModel.T2TNAsettings newTNA = new AccessControlViewModel.T2TNAsettings
                    {
                        Key = (AccessControlViewModel.T2TNAkeysName)i,
                        IsKeyEnabled = BS2TnaEventConfig.enabled[i] == 0 ? false : true,
                        KeyLable = Encoding.Unicode.GetString(BS2TnaEventConfig.eventStr, i * 16, 16),
                        UseRelay = BS2TnaEventConfig.useRelay[i] == 0 ? false : true,
                    };
                    // Entries are added in key order, so list position i always matches key i,
                    // which the write method relies on when it copies labels back into slot i.
                    T2SettingsList.TNAKeysSettings.Add(newTNA);
                }

                return true;
            }
            catch(Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadBS2TnaEventConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }     
        /// <summary>
        /// Reads the extended TNA structure: the fixed and manual TNA indexes go to the list, and
        /// each of the sixteen time schedules is stored on the matching key entry. It writes into
        /// TNAKeysSettings[i], so ReadBS2TnaEventConfig must have built the list first; a null or
        /// shorter list makes the index throw and the method return false.
        /// </summary>
        public bool ReadBS2TnaEventExConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {               
                IntPtr BSConfig;
                int ResultCode;

                // The buffer is sized from the BS2TnaEventExConfig field, the same structure
                // WriteBS2TnaEventConfig later reads and rewrites.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventExConfig));

               
                if ((ResultCode = BSSDK.BS_ReadBS2TnaEventExConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2TnaEventExConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }
                BS2TnaEventExConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig));
                Marshal.FreeHGlobal(BSConfig);

                // The manual index is stored under the list name TNA_ex_manulTnaIndex, next to the
                // fixed index.
                T2SettingsList.TNA_ex_fixedTnaIndex = BS2TnaEventExConfig.fixedTnaIndex;
                T2SettingsList.TNA_ex_manulTnaIndex = BS2TnaEventExConfig.manulTnaIndex;

                for (int i = 0; i < 16; i++)
                {
                    // Schedules are matched by position: the schedule at index 5 goes to the key
                    // entry at list position 5.
                    T2SettingsList.TNAKeysSettings[i].TimeSchadule = BS2TnaEventExConfig.timeSchedule[i];
                }

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadBS2TnaEventExConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the fingerprint structure into the list and then records the device's template
        /// format in the database through SetDeviceTemplateOperationIntoDB. Because of that
        /// database step, the read has a side effect, and a database failure makes it return false
        /// even when the device read succeeded. WriteBS2FingerprintConfig also calls it to fetch
        /// the current values.
        /// </summary>
        public bool ReadBS2FingerprintConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                // The buffer size comes from the BS2FingerprintConfig field, which the write
                // method later replaces with a freshly built value.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2FingerprintConfig));

                
                if ((ResultCode = BSSDK.BS_ReadBS2FingerprintConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2FingerprintConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                // The converted structure is kept in BS2FingerprintConfig until the next read or
                // write of fingerprint settings replaces it.
                BS2FingerprintConfig = (AccessControlViewModel.SupremaStructures.BS2FingerprintConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2FingerprintConfig));
                Marshal.FreeHGlobal(BSConfig);

                // Every member of the device structure is copied, including the reserved members,
                // so WriteBS2FingerprintConfig can send back values the caller never edits.
                T2SettingsList.FingerPrintSettings_fastMode = BS2FingerprintConfig.fastMode;
                T2SettingsList.FingerPrintSettings_matchTimeout = BS2FingerprintConfig.matchTimeout;
                T2SettingsList.FingerPrintSettings_reserved5 = BS2FingerprintConfig.reserved5;
                T2SettingsList.FingerPrintSettings_reserved2 = BS2FingerprintConfig.reserved2;
                T2SettingsList.FingerPrintSettings_reserved3 = BS2FingerprintConfig.reserved3;
                T2SettingsList.FingerPrintSettings_reserved3 = BS2FingerprintConfig.reserved4;
                T2SettingsList.FingerPrintSettings_security = BS2FingerprintConfig.security;
                T2SettingsList.FingerPrintSettings_sensitivity = BS2FingerprintConfig.sensitivity;                
                T2SettingsList.FingerPrintSettings_timeout = BS2FingerprintConfig.timeout;
                T2SettingsList.FingerPrintSettings_useFakeDetect = BS2FingerprintConfig.useFakeDetect;
                T2SettingsList.FingerPrintSettings_useProtection = BS2FingerprintConfig.useProtection;
                T2SettingsList.FingerPrintSettings_userSecurity = BS2FingerprintConfig.userSecurity;
                T2SettingsList.FingerPrintSettings_viewImage = BS2FingerprintConfig.viewImage;
                T2SettingsList.FingerPrintSettings_templateType = BS2FingerprintConfig.templateType;

                
                // Template types 0, 1 and 2 map to the SUPREMA, ISO and ANSI biometric flags as
                // the inline comments mark, and each case stores its flag for the device through
                // SetDeviceTemplateOperationIntoDB.
                switch (T2SettingsList.FingerPrintSettings_templateType)
                {

                    case 0: //SUPREMA
                        DAL.SQLUpdatee sqlUpdatee0 = new DAL.SQLUpdatee();
                        // If the database update fails, the method returns false even though the
                        // device values were already copied into the list.
                        if (!sqlUpdatee0.SetDeviceTemplateOperationIntoDB(T2SettingsList.DevID, Convert.ToInt32(AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA), true))
                        {
                            return false;
                        }
                        break;
                    case 1:// FP7000U AKA ISO
                        DAL.SQLUpdatee sqlUpdatee1 = new DAL.SQLUpdatee();
                        if (!sqlUpdatee1.SetDeviceTemplateOperationIntoDB(T2SettingsList.DevID, Convert.ToInt32(AccessControlEnums.Enums.UserBioMetricFlag.ISO), true))
                        {
                            return false;
                        }
                        break;
                    case 2: //ANSI
                        DAL.SQLUpdatee sqlUpdatee2 = new DAL.SQLUpdatee();
                        if (!sqlUpdatee2.SetDeviceTemplateOperationIntoDB(T2SettingsList.DevID, Convert.ToInt32(AccessControlEnums.Enums.UserBioMetricFlag.ANSI), true))
                        {
                            return false;
                        }
                        break;
                    default:
                        DAL.SQLUpdatee sqlUpdatee3 = new DAL.SQLUpdatee();
                        // Any template type outside 0 to 2 stores the value 1024 as given.
                        if (!sqlUpdatee3.SetDeviceTemplateOperationIntoDB(T2SettingsList.DevID, 1024, true))
                        {
                            return false;
                        }
                        break;
                }
                
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadBS2FingerprintConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the serial port structure and copies its rs232, rs485 and reserved members into
        /// the list unchanged.
        /// </summary>
        public bool ReadBS2SerialConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                // The buffer size comes from the BS2SerialConfig field; the result stays in that
                // field after the call.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2SerialConfig));

                
                if ((ResultCode = BSSDK.BS_ReadBS2SerialConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2SerialConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BS2SerialConfig = (AccessControlViewModel.SupremaStructures.BS2SerialConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2SerialConfig));
                Marshal.FreeHGlobal(BSConfig);

                //Rs232 and Rs485
                T2SettingsList.SerialConfig_reserved = BS2SerialConfig.reserved;
                // The rs232 and rs485 members are assigned as they are, without conversion.
                T2SettingsList.SerialConfig_rs232 = BS2SerialConfig.rs232;
                T2SettingsList.SerialConfig_rs485 = BS2SerialConfig.rs485;


                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadBS2SerialConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the USB structure and copies the memory and PC connection settings plus the
        /// reserved member into the list.
        /// </summary>
        public bool ReadBS2USBConfig(int m_Handle, ref AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                // The buffer size comes from the BS2USBConfig field, also used by
                // WriteBS2USBConfig for its read step.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2USBConfig));

                
                if ((ResultCode = BSSDK.BS_ReadBS2USBConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2USBConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BS2USBConfig = (AccessControlViewModel.SupremaStructures.BS2USBConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2USBConfig));
                Marshal.FreeHGlobal(BSConfig);

                // connectToMemory and connectToPC are the two members that WriteBS2USBConfig later
                // replaces; reserved is copied for display only.
                T2SettingsList.USBSettings_connectToMemory = BS2USBConfig.connectToMemory;
                T2SettingsList.USBSettings_connectToPC = BS2USBConfig.connectToPC;
                T2SettingsList.USBSettings_reserved = BS2USBConfig.reserved;

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ReadBS2USBConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Fetches the complete settings of one registered BioStation T2 into BiostationT2Settings.
        /// Order: look up the device in GlobalVariabl.DeviceList, connect, read the clock, then
        /// display, system info, card type check, IP, interphone, TNA, extended TNA, fingerprint,
        /// serial, entrance limit, USB and operation mode, and finally correct the card ID format
        /// if it differs from the model default. Each section is retried once more on top of the
        /// retry inside its Read method; on a second failure it sets its own ResultCode, closes the
        /// connection, clears the busy flag, logs the failure and writes communication status 2 to
        /// the database.
        /// </summary>
        public bool GetSettingsFromDevice(ref AccessControlViewModel.BioStationT2SettingList BiostationT2Settings, ref ushort ResultCode)
        {
            try
            {
                AccessControlViewModel.Device_DB _device;
                uint DeviceId = BiostationT2Settings.DevID;
                // Only devices already in the in-memory DeviceList can be read; an unknown ID
                // returns 79 before the busy flag is raised or any connection is opened.
                _device = AccessControlCommon.GlobalVariabl.DeviceList.Find((x) => x.Id == DeviceId);
                if (_device == null)
                {
                    ResultCode = 79;
                    return false;
                }
                // Raised before connecting so that code checking the flag sees a device in use;
                // the failure paths and the success path below lower it again.
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                int Handler = -1;

                // On connection failure ResultCode keeps whatever ConnectToDevice wrote, status 2
                // is stored for the device and the failure is logged with the device ID.
                if (!ConnectionManager.ConnectToDevice((uint)BiostationT2Settings.DevID, 30, ref Handler,ref ResultCode))
                {
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot ConnectToDevice"), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                // DevDatetime receives the device clock as the integer the SDK returns;
                // ConvertSupremaToLocalTime turns it into the DateTime stored in DevDateTime.
                int DevDatetime = 0;
                int ScBT_RetCode = 0;
                int DBTime_RetCode = BSSDK.BS_GetTime(Handler, ref DevDatetime);
                if (DBTime_RetCode != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    ScBT_RetCode = BSSDK.BS_GetTime(Handler, ref DevDatetime);
                    if (ScBT_RetCode != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        ResultCode = 276;
                        // The logged error code is the one from the first GetTime attempt; the
                        // retry's code is only used to decide that the read failed.
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device DateTime.Error Code: " + DBTime_RetCode.ToString()), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                DateTime ScDateTime = new DateTime();
                // A failure while converting the device time is handled like a failed clock read:
                // ResultCode 276, connection closed, busy flag cleared and status 2 stored.
                try
                {
                    AccessControlCommon.DateAndTimeFunctions SomTimeConvert = new AccessControlCommon.DateAndTimeFunctions();
                    SomTimeConvert.ConvertSupremaToLocalTime(Convert.ToInt64(DevDatetime), ref ScDateTime);
                    BiostationT2Settings.DevDateTime = ScDateTime;
                }
                catch (Exception ex)
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", ex, "BioStationT2", EventLogEntryType.Error);
                    ResultCode = 276;
                    ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                    return false;
                }

                //Display Config
                if (!ReadDisplayConfig(Handler, ref BiostationT2Settings))
                {
                    // ReadDisplayConfig already retries its SDK call once, so with this outer
                    // retry the display read is attempted four times before ResultCode 278 is
                    // reported.
                    Thread.Sleep(1000);
                    if (!ReadDisplayConfig(Handler, ref BiostationT2Settings))
                    {
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        // Each section has its own failure code: display 278, system info 4, IP
                        // 279, interphone 333, TNA 281, extended TNA 320, fingerprint 280, serial
                        // 282, entrance limit 330, USB 283, operation mode 6, and 541 when writing
                        // the card defaults fails.
                        ResultCode = 278;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device Display settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                //SysInfo
                if (!ReadSysInfoConfig(Handler, ref BiostationT2Settings))
                {
                    // System info has to be read before the card type check, which needs the
                    // ProductName this read fills.
                    Thread.Sleep(1000);
                    if (!ReadSysInfoConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 4;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device SysInfo settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }


                //Check Card Type
                byte DefaultbyteorderAmd = 10;
                // The three defaults start at 10 and are passed by reference, together with the
                // device type and ProductName, to GetDeviceCardTypeFromDeviceModel, which can set
                // the card type and the expected card ID byte order, bit order and format for the
                // model.
                byte DefaultbitOrderAmd = 10;
                byte DefaultformatTypeAmd = 10;
                AccessControlEnums.Enums.CardType DeviceCT = AccessControlEnums.Enums.CardType.NONE;
                AccessControlCommon.SomeUsefullFunctions.GetDeviceCardTypeFromDeviceModel(AccessControlEnums.Enums.DeviceType.BIOSTATIONT2, BiostationT2Settings.ProductName, ref DeviceCT, ref DefaultbyteorderAmd, ref DefaultbitOrderAmd, ref DefaultformatTypeAmd);
                // When the model's card type differs from the one stored for the device, the
                // stored card type is updated through UpdateDeviceSettingsFieldWhereID; a failed
                // update returns false with ResultCode left as it was.
                if (_device.CardType != DeviceCT)
                {
                    AccessControlViewModel.DeviceDBSettingsField _devicesettingsfield = new AccessControlViewModel.DeviceDBSettingsField()
                    {
                        CardType = DeviceCT,
                        CardType_Flag = true
                    };
                    DAL.SQLUpdatee sqlUpdatee = new DAL.SQLUpdatee();
                    if (!sqlUpdatee.UpdateDeviceSettingsFieldWhereID(BiostationT2Settings.DevID, _devicesettingsfield, true))
                    {
                        // Not Need To Prepare For Output . That is does not Important
                        return false;
                    }
                }


                //IP Address
                if (!ReadIPConfig(Handler, ref BiostationT2Settings))
                {
                    // The IP read fills gateway, mask, server IP, ports and LanType; failure
                    // reports 279.
                    Thread.Sleep(1000);
                    if (!ReadIPConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 279;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device IP settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                //Inter Phone
                if (!ReadInterphoneConfig(Handler, ref BiostationT2Settings))
                {
                    // Interphone settings are read after IP settings; a non-numeric SIP number or
                    // server ID makes this read fail and ends the whole fetch with 333.
                    Thread.Sleep(1000);
                    if (!ReadInterphoneConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 333;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device Interphone settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                //TNA
                if (!ReadBS2TnaEventConfig(Handler, ref BiostationT2Settings))
                {
                    // The basic TNA read builds TNAKeysSettings, which the extended TNA read below
                    // fills with schedules.
                    Thread.Sleep(1000);
                    if (!ReadBS2TnaEventConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 281;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device TNA settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                // ReadBS2TnaEventExConfig must follow ReadBS2TnaEventConfig, because it writes
                // time schedules into the TNAKeysSettings list that the first call creates.
                if (!ReadBS2TnaEventExConfig(Handler, ref BiostationT2Settings))
                {
                    Thread.Sleep(1000);
                    if (!ReadBS2TnaEventExConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 320;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device TNA Events EX settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                //FingerPrint
                if (!ReadBS2FingerprintConfig(Handler, ref BiostationT2Settings))
                {
                    // The fingerprint read also writes the template format to the database, so a
                    // database error surfaces here as ResultCode 280.
                    Thread.Sleep(1000);
                    if (!ReadBS2FingerprintConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 280;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device Fingerprint settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                //Serial 
                if (!ReadBS2SerialConfig(Handler, ref BiostationT2Settings))
                {
                    Thread.Sleep(1000);
                    if (!ReadBS2SerialConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 282;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device Serial settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }


                //EntraceLimit
                if (!ReadEntranceLimitConfig(Handler, ref BiostationT2Settings))
                {
                    // The entrance limit read rebuilds EntranceLimit_IsActive from the stored
                    // count, so the list's flag array must already hold four elements.
                    Thread.Sleep(1000);
                    if (!ReadEntranceLimitConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 330;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device Entrance limit settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }


                //USB
                if (!ReadBS2USBConfig(Handler, ref BiostationT2Settings))
                {
                    // USB settings are read after entrance limits; failure reports 283.
                    Thread.Sleep(1000);
                    if (!ReadBS2USBConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 283;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device USB settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }


                //OPMode
                if (!ReadOPModeConfig(Handler, ref BiostationT2Settings))
                {
                    // Operation mode is read last because the card ID comparison that follows uses
                    // the three card values this read fills.
                    Thread.Sleep(1000);
                    if (!ReadOPModeConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 6;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Read Device OP Mode settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                        AccessControlCommon.SomeUsefullFunctions.SetDeviceCommunicationStatusInDB(BiostationT2Settings.DevID, 2);
                        return false;
                    }
                }

                // Compares the device's card ID settings with the model defaults using the
                // non-short-circuit | operator, so all three comparisons are evaluated and any
                // single difference triggers normalisation; a device reporting byte order 1 where
                // the default is 0, for example, is rewritten to 0.
                if ((BiostationT2Settings.OPModeConfig_cardIdBitOrder != DefaultbitOrderAmd) |
                    (BiostationT2Settings.OPModeConfig_cardIdByteOrder != DefaultbyteorderAmd) |
                    (BiostationT2Settings.OPModeConfig_cardIdFormatType != DefaultformatTypeAmd))
                {
                    DAL.SQLUpdatee sqlUpdatee = new DAL.SQLUpdatee();
                    AccessControlViewModel.DeviceDBSettingsField _devicesettingfield = new AccessControlViewModel.DeviceDBSettingsField
                    {
                        CardIDBitOrder = DefaultbitOrderAmd,
                        CardIDBitOrder_Flag = true,
                        CardIDByteOrder = DefaultbyteorderAmd,
                        CardIDByteOrder_Flag = true,
                        CardIDType = DefaultformatTypeAmd,
                        CardIDType_Flag = true
                    };

                    // The database is updated first, and only if that succeeds is
                    // NormalizeCardSettings called to write the defaults to the device through the
                    // same handle. If the database update fails, the device is left unchanged.
                    if (sqlUpdatee.UpdateDeviceSettingsFieldWhereID( BiostationT2Settings.DevID, _devicesettingfield, true))
                    {
                        if (!NormalizeCardSettings(Handler, BiostationT2Settings.DevID, DefaultbyteorderAmd, DefaultbitOrderAmd,
                                                        DefaultformatTypeAmd))
                        {
                            // A failed device write after a successful database update returns
                            // 541, with the database already holding the defaults.
                            ResultCode = 541;
                            ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", new Exception("cannot Normalize device Card settings."), "BioStationT2 - DeviceID: " + BiostationT2Settings.DevID.ToString(), EventLogEntryType.Error);
                            return false;
                        }
                    }
                    // The list is set to the defaults whichever branch ran, so the caller sees the
                    // model's card ID values.
                    BiostationT2Settings.OPModeConfig_cardIdBitOrder = DefaultbitOrderAmd;
                    BiostationT2Settings.OPModeConfig_cardIdByteOrder = DefaultbyteorderAmd;
                    BiostationT2Settings.OPModeConfig_cardIdFormatType = DefaultformatTypeAmd;
                }


                // Success closes the connection and lowers the busy flag; the list now holds every
                // section read above.
                ResultCode = 1000;
                ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // An unexpected exception anywhere in the method reports ResultCode 0 and lowers
                // the busy flag.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", ex, "BioStationT2", EventLogEntryType.Error);
                ResultCode = 0;
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }     
        /// <summary>
        /// Reads a device found by IP address rather than through DeviceList: pings DevIP, opens a
        /// socket directly with BS_OpenSocket on DevIP and Port, stores the device's own ID in
        /// DevID, and then reads only system info and IP settings. The device is disabled with
        /// BS_Disable after the ID step and re-enabled with BS_Enable before the socket is closed
        /// on the failure and success returns that follow.
        /// </summary>
        public bool GetSettingsFromDeviceDuringSearch(ref AccessControlViewModel.BioStationT2SettingList BiostationT2Settings, ref ushort ResultCode)
        {
            try
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                int Handler = -1;
                int RetCode = -1;
                try
                {
                    // Ping is called with the value 10 as given; an unreachable address and an
                    // exception while pinging both give ResultCode 66.
                    if (!DAL.SomUseFullFunctions.Ping(BiostationT2Settings.DevIP,10))
                    {
                        ResultCode = 66;
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                catch(Exception ex)
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", ex, "BioStationT2", EventLogEntryType.Error);
                    ResultCode = 66;
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                // The socket is opened from the list's own DevIP and Port, so this path does not
                // need a DeviceList entry or ConnectionManager; two failed attempts give
                // ResultCode 1.
                if (BSSDK.BS_OpenSocket(BiostationT2Settings.DevIP, (int)BiostationT2Settings.Port, ref Handler) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_OpenSocket(BiostationT2Settings.DevIP, (int)BiostationT2Settings.Port, ref Handler) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        ResultCode = 1;
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }

                int WiegandType = 0;
                UInt32 DeviceID = 0;
                // The ID the device reports replaces the list's DevID, so later steps and the
                // caller see the device's own ID.
                int RetCode1 = BSSDK.BS_GetDeviceID(Handler, ref DeviceID, ref WiegandType);
                BiostationT2Settings.DevID = DeviceID;

                // The ID and Wiegand type just read are written back with BS_SetDeviceID; failure
                // closes the socket and returns 2 without disabling the device.
                if (BSSDK.BS_SetDeviceID(Handler, BiostationT2Settings.DevID, WiegandType) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    ResultCode = 2;
                    BSSDK.BS_CloseSocket(Handler);
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                // BS_Disable is called with 20 as given before the reads, and its return code is
                // kept in RetCode without being tested.
                RetCode = BSSDK.BS_Disable(Handler, 20);



                //SysInfo
                if (!ReadSysInfoConfig(Handler, ref BiostationT2Settings))
                {
                    Thread.Sleep(1000);
                    // From here on each failure path re-enables the device before closing the
                    // socket, so it is not left disabled.
                    if (!ReadSysInfoConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 4;
                        BSSDK.BS_Enable(Handler);
                        BSSDK.BS_CloseSocket(Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;

                    }
                }

                //IPAddress
                if (!ReadIPConfig(Handler, ref BiostationT2Settings))
                {
                    Thread.Sleep(1000);
                    // Only the IP read follows system info on this path; no display, TNA,
                    // fingerprint or other section is read.
                    if (!ReadIPConfig(Handler, ref BiostationT2Settings))
                    {
                        ResultCode = 279;
                        BSSDK.BS_Enable(Handler);
                        BSSDK.BS_CloseSocket(Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }


                // Success re-enables the device, closes the socket and lowers the busy flag.
                ResultCode = 1000;
                RetCode = BSSDK.BS_Enable(Handler);
                BSSDK.BS_CloseSocket(Handler);
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // An exception reports ResultCode 0; neither BS_Enable nor BS_CloseSocket is
                // called on this path.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetSettingsFromDevice", ex, "BioStationT2", EventLogEntryType.Error);
                ResultCode = 0;
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }

        #endregion

        #region "Set Settings To BS2 In Detail"

        /// <summary>
        /// Writes the categories flagged in ChangesList to the device over one connection, in a
        /// fixed order: fingerprint, USB, display and sound, entrance limit, then TNA together with
        /// operation mode, and network last. Each write method reads the device's current structure
        /// and changes only the members it manages. The first failing category closes the
        /// connection and returns its own ResultCode, and categories written before it stay
        /// written.
        /// </summary>
        public bool SetSettingsToDevice(AccessControlViewModel.BioStationT2SettingList BiostationT2Settings, AccessControlViewModel.DeviceCategoriesToApplySettings ChangesList, ref ushort ResultCode)
        {

            try
            {
                int Handler = -1;
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                // On connection failure ResultCode keeps whatever ConnectToDevice wrote, and only
                // the busy flag is reset.
                if (!ConnectionManager.ConnectToDevice(BiostationT2Settings.DevID, 30, ref Handler, ref ResultCode))
                {
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                if (ChangesList.FingerPrintSettings)
                {
                    // The fingerprint write comes first; when the template type changes it deletes
                    // every user on the device before writing, and failure reports 497.
                    if (!WriteBS2FingerprintConfig(Handler, BiostationT2Settings))
                    {
                        ResultCode = 497;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;

                    }
                }
                if (ChangesList.USBSettings)
                {
                    // USB failure reports 338; only the two connection flags are changed on the
                    // device.
                    if (!WriteBS2USBConfig(Handler, BiostationT2Settings))
                    {
                        ResultCode = 338;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;

                    }
                }
                if (ChangesList.SoundScreenSettings)
                {
                    // The SoundScreenSettings flag selects the display write, which also carries
                    // voice and volume; failure reports 337.
                    if (!WriteBS2DisplayConfig(Handler, BiostationT2Settings))
                    {
                        ResultCode = 337;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;

                    }
                }
                if (ChangesList.Entrancelimit)
                {
                    // The entrance limit write packs the active slots to the front; failure
                    // reports 339.
                    if (!WriteBS2EntranceLimitConfig(Handler, BiostationT2Settings))
                    {
                        ResultCode = 339;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;

                    }
                }
                // TNA, authentication and card changes share one branch because authentication
                // schedules and card ID settings live in the operation mode structure; both writes
                // run for any of the three flags, and either one failing reports 342.
                if (ChangesList.TNASettings | ChangesList.AuthSettings | ChangesList.CardSettings)
                {
                    if (!WriteBS2TnaEventConfig(Handler, BiostationT2Settings))
                    {
                        ResultCode = 342;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                    if (!WriteBS2OPModeConfig(Handler, BiostationT2Settings))
                    {
                        ResultCode = 342;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (ChangesList.NetworkSettings)
                {
                    // Network changes go last and are followed by BS_ResetLAN, so every other
                    // write has already been sent over the connection when the LAN is reset with
                    // the new settings; failure of the IP write reports 343.
                    if (!WriteIPConfig(Handler,BiostationT2Settings))
                    {
                        ResultCode = 343;
                        ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                    BSSDK.BS_ResetLAN(Handler);
                }

                // Success sets 1000, closes the connection and lowers the busy flag.
                ResultCode = 1000;
                ConnectionManager.CloseConnection(BiostationT2Settings.DevID, Handler);
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // An exception lowers the busy flag and returns false; ResultCode keeps whatever
                // value it had at that point.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "SetSettingsToDevice", ex, "BioStationT2", EventLogEntryType.Error);
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }

        /// <summary>
        /// Builds the fingerprint structure from the device's current values, taking only template
        /// type, security, sensitivity, fake detection, timeout, view image and fast mode from the
        /// caller. Changing the template type deletes every user on the device with
        /// BS_DeleteAllUser before the new settings are written, and after a successful write the
        /// new format is recorded in the database.
        /// </summary>
        public bool WriteBS2FingerprintConfig(int m_Handle, AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                AccessControlViewModel.BioStationT2SettingList OldSettings = new AccessControlViewModel.BioStationT2SettingList();
                // The current values are fetched through ReadBS2FingerprintConfig into a fresh
                // list; that call also performs its own database update of the template format.
                if (!ReadBS2FingerprintConfig(m_Handle, ref OldSettings))
                {
                    return false;
                }
                bool templateTypeChanged = false;
                if (OldSettings.FingerPrintSettings_templateType != T2SettingsList.FingerPrintSettings_templateType)
                {
                   // A template type change first deletes every user on the device; if
                   // BS_DeleteAllUser fails, nothing is written and false is returned.
                   if (BSSDK.BS_DeleteAllUser(m_Handle) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        return false;
                    }
                    templateTypeChanged = true;
                    OldSettings.FingerPrintSettings_templateType = T2SettingsList.FingerPrintSettings_templateType;
                }
                
                // These six members are the only ones taken from the caller apart from template
                // type; all others keep the values read from the device.
                OldSettings.FingerPrintSettings_security = T2SettingsList.FingerPrintSettings_security;
                OldSettings.FingerPrintSettings_sensitivity = T2SettingsList.FingerPrintSettings_sensitivity;
                OldSettings.FingerPrintSettings_useFakeDetect = T2SettingsList.FingerPrintSettings_useFakeDetect;
                OldSettings.FingerPrintSettings_timeout = T2SettingsList.FingerPrintSettings_timeout;
                OldSettings.FingerPrintSettings_viewImage = T2SettingsList.FingerPrintSettings_viewImage;
                OldSettings.FingerPrintSettings_fastMode = T2SettingsList.FingerPrintSettings_fastMode;

                IntPtr BSConfig;
                int ResultCode;

                // matchTimeout, useProtection, userSecurity and the reserved members are filled
                // from the values just read, so they go back unchanged.
                BS2FingerprintConfig = new AccessControlViewModel.SupremaStructures.BS2FingerprintConfig()
                {
                    fastMode = OldSettings.FingerPrintSettings_fastMode,
                    matchTimeout = OldSettings.FingerPrintSettings_matchTimeout,
                    reserved5 = OldSettings.FingerPrintSettings_reserved5,
                    reserved2 = OldSettings.FingerPrintSettings_reserved2,
                    reserved3 = OldSettings.FingerPrintSettings_reserved3,
                    reserved4 = OldSettings.FingerPrintSettings_reserved4,
                    security = OldSettings.FingerPrintSettings_security,
                    sensitivity = OldSettings.FingerPrintSettings_sensitivity,
                    templateType = OldSettings.FingerPrintSettings_templateType,
                    timeout = OldSettings.FingerPrintSettings_timeout,
                    useFakeDetect = OldSettings.FingerPrintSettings_useFakeDetect,
                    useProtection = OldSettings.FingerPrintSettings_useProtection,
                    userSecurity = OldSettings.FingerPrintSettings_userSecurity,
                    viewImage = OldSettings.FingerPrintSettings_viewImage
                };
                BS2FingerprintConfig.userSecurity = OldSettings.FingerPrintSettings_userSecurity;


                // The structure is marshalled into a buffer sized from its type and written with
                // the usual one-retry rule.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2FingerprintConfig)));
                Marshal.StructureToPtr(BS2FingerprintConfig, (IntPtr)BSConfig, true);

                if ((ResultCode = BSSDK.BS_WriteBS2FingerprintConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteBS2FingerprintConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }

                }

                Marshal.FreeHGlobal(BSConfig);




                // The database flag changes only after a successful write: template type 0 gives
                // SUPREMA, 1 ISO and 2 ANSI; any other type leaves BFlag at 0, and 0 is what is
                // stored.
                if (templateTypeChanged)
                {
                    Int32 BFlag = 0;
                    switch (T2SettingsList.FingerPrintSettings_templateType)
                    {
                        case(0):
                            {
                               BFlag = Convert.ToInt32( AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA);
                               break;
                            }
                        case (1):
                            {
                                BFlag = Convert.ToInt32(AccessControlEnums.Enums.UserBioMetricFlag.ISO);
                                break;
                            }
                        case (2):
                            {
                                BFlag = Convert.ToInt32(AccessControlEnums.Enums.UserBioMetricFlag.ANSI);
                                break;
                            }
                    }
                    DAL.SQLUpdatee sqlUpdatee = new DAL.SQLUpdatee();
                    // A database failure here returns false although the device already has the
                    // new settings and no users.
                    if (!sqlUpdatee.SetDeviceTemplateOperationIntoDB(T2SettingsList.DevID, BFlag, true))
                        return false;
                }               
                
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "WriteBS2FingerprintConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }       
        /// <summary>
        /// Read-modify-write of the display and sound structure: the current structure is read so
        /// the reserved bytes keep the device's values, then eleven members are replaced from the
        /// list and the structure is written back.
        /// </summary>
        public bool WriteBS2DisplayConfig(int m_Handle, AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                //First Get The Current Setting From The Device And Do Some Operation On Them


                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2DisplayConfig));

                

                // The read is part of the write: the full structure must be sent back, so the
                // device copy provides the members the list does not set.
                if ((ResultCode = BSSDK.BS_ReadBS2DisplayConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2DisplayConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                // BS2DisplayConfig now holds the device copy, which the following assignments
                // change in place.
                BS2DisplayConfig = (AccessControlViewModel.SupremaStructures.BS2DisplayConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2DisplayConfig));
                Marshal.FreeHGlobal(BSConfig);


                
                //Now Do Some Changes On This Structure
                //Send Current Values
                BS2DisplayConfig.background = T2SettingsList.DisplayConfig_background;
                BS2DisplayConfig.backlightTimeout = T2SettingsList.DisplayConfig_backlightTimeout ;
                BS2DisplayConfig.bgTheme = T2SettingsList.DisplayConfig_bgTheme;
                BS2DisplayConfig.dateType = T2SettingsList.DisplayConfig_dateType;
                BS2DisplayConfig.displayDateTime = T2SettingsList.DisplayConfig_displayDateTime;
                // Language goes through Convert.ToByte; a value above 255 throws and the method
                // returns false without writing.
                BS2DisplayConfig.language = Convert.ToByte(T2SettingsList.DisplayConfig_Language);
                BS2DisplayConfig.msgTimeout = T2SettingsList.DisplayConfig_msgTimeout;
                BS2DisplayConfig.timeout = T2SettingsList.DisplayConfig_timeout;
                BS2DisplayConfig.useVoice = T2SettingsList.DisplayConfig_useVoice ;
                BS2DisplayConfig.volume = T2SettingsList.DisplayConfig_volume;
                BS2DisplayConfig.timeFormat = T2SettingsList.DisplayConfig_TimeType;
                // A new buffer is sized from the structure type and filled with the edited copy
                // for the write.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2DisplayConfig)));
                Marshal.StructureToPtr(BS2DisplayConfig, (IntPtr)BSConfig, true);

                if ((ResultCode = BSSDK.BS_WriteBS2DisplayConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteBS2DisplayConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }

                }

                Marshal.FreeHGlobal(BSConfig);
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "WriteBS2DisplayConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Read-modify-write of the USB structure that replaces only connectToMemory and
        /// connectToPC; reserved keeps the device value.
        /// </summary>
        public bool WriteBS2USBConfig(int m_Handle, AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2USBConfig));

               
                // The current USB structure is read first so the reserved member goes back exactly
                // as the device holds it.
                if ((ResultCode = BSSDK.BS_ReadBS2USBConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2USBConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BS2USBConfig = (AccessControlViewModel.SupremaStructures.BS2USBConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2USBConfig));
                Marshal.FreeHGlobal(BSConfig);
                
                BS2USBConfig.connectToMemory = T2SettingsList.USBSettings_connectToMemory;
                BS2USBConfig.connectToPC = T2SettingsList.USBSettings_connectToPC;


                // The edited structure is marshalled into a new buffer for the write, which uses
                // the usual one-retry rule.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2USBConfig)));
                Marshal.StructureToPtr(BS2USBConfig, (IntPtr)BSConfig, true);

                if ((ResultCode = BSSDK.BS_WriteBS2USBConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteBS2USBConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                Marshal.FreeHGlobal(BSConfig);


                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "WriteBS2USBConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }       
        /// <summary>
        /// Rewrites the entrance limit structure from the list. minEntryInterval and
        /// defaultAccessGroup are taken directly, bypassGroupId keeps the device's value, and the
        /// four limit slots are cleared and refilled only from entries whose EntranceLimit_IsActive
        /// flag is set, packed to the front.
        /// </summary>
        public bool WriteBS2EntranceLimitConfig(int m_Handle, AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                //First Get The Current Setting From The Device And Do Some Operation On Them
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BSEntranceLimit));

                
                // The device structure is read first so bypassGroupId and any other member not set
                // below are written back unchanged.
                if ((ResultCode = BSSDK.BS_ReadEntranceLimitConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadEntranceLimitConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BSEntranceLimit = (AccessControlViewModel.SupremaStructures.BSEntranceLimit)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BSEntranceLimit));
                Marshal.FreeHGlobal(BSConfig);

                //Now Do Some Changes On This Structure
                BSEntranceLimit.minEntryInterval = T2SettingsList.EntranceLimit_minEntryInterval;
                // The count starts at 0 and grows by one for each active entry in the loop below.
                BSEntranceLimit.numOfEntranceLimit = 0;
                BSEntranceLimit.defaultAccessGroup = T2SettingsList.EntranceLimit_defaultAccessGroup;
                // All four slots are cleared first so a slot that was active before but is not
                // refilled ends up as zero.
                BSEntranceLimit.entryLimitInterval[0] = 0;
                BSEntranceLimit.entryLimitInterval[1] = 0;
                BSEntranceLimit.entryLimitInterval[2] = 0;
                BSEntranceLimit.entryLimitInterval[3] = 0;
                BSEntranceLimit.maxEntry[0] = 0;
                BSEntranceLimit.maxEntry[1] = 0;
                BSEntranceLimit.maxEntry[2] = 0;
                BSEntranceLimit.maxEntry[3] = 0;
                // F is the next free slot. With flags true, false, true, false, entry 0 goes to
                // slot 0 and entry 2 to slot 1, and numOfEntranceLimit becomes 2; read back,
                // ReadEntranceLimitConfig marks slots 0 and 1 active, so the packed order is what
                // the device keeps.
                int F = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (T2SettingsList.EntranceLimit_IsActive[i])
                    {
                        BSEntranceLimit.numOfEntranceLimit += 1;
                        BSEntranceLimit.entryLimitInterval[F] = T2SettingsList.EntranceLimit_entryLimitInterval[i];
                        BSEntranceLimit.maxEntry[F] = T2SettingsList.EntranceLimit_maxEntry[i];
                        F += 1;
                    }
                }

                // The packed structure is marshalled into a buffer sized from its type and written
                // with the usual retry.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BSEntranceLimit)));
                Marshal.StructureToPtr(BSEntranceLimit, (IntPtr)BSConfig, true);

                if ((ResultCode = BSSDK.BS_WriteEntranceLimitConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteEntranceLimitConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                Marshal.FreeHGlobal(BSConfig);


                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "WriteBS2EntranceLimitConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the sixteen TNA keys in two structures. The basic structure gets enabled flags,
        /// labels and relay flags from TNAKeysSettings, and the extended one gets fixedTnaIndex and
        /// each key's time schedule. Both are read from the device first so their other members are
        /// kept, and TNAKeysSettings must have at least sixteen entries or indexing throws and the
        /// method returns false.
        /// </summary>
        public bool WriteBS2TnaEventConfig(int m_Handle, AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {
                IntPtr BSConfig;
                int ResultCode;

                //First Get The Current Setting From The Device And Do Some Operation On Them
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventConfig));

              
                // The basic TNA structure is read first; its buffer stays allocated until the
                // edits are done.
                if ((ResultCode = BSSDK.BS_ReadBS2TnaEventConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2TnaEventConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }
                BS2TnaEventConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventConfig));

                //Now Do Some Changes On This Structure
                for (int i = 0; i < 16; i++)
                {
                    // Each key's flag becomes 1 or 0 from IsKeyEnabled, key i of the list to slot
                    // i of the structure.
                    BS2TnaEventConfig.enabled[i] = T2SettingsList.TNAKeysSettings[i].IsKeyEnabled ? (byte)1 : (byte)0;
                }
                // All labels are cleared first so a label shorter than its 16-byte slot leaves
                // zero bytes after it instead of the old text.
                Array.Clear(BS2TnaEventConfig.eventStr, 0, BS2TnaEventConfig.eventStr.Length);
                for (int i = 0; i < 16; i++)
                {
                    // Each label is reshaped with PersianUtils.Reshape_BioStation and encoded as
                    // UTF-16, then truncated to its 16-byte slot at offset i*16, which is 8 UTF-16
                    // code units; a 10-character label yields 20 bytes and only the first 16 are
                    // kept. If reshaping or encoding throws, encodedBidi stays a single zero byte
                    // and the slot stays empty.
                    PersianUtils.PersianUtils BSReshaper = new PersianUtils.PersianUtils();
                    byte[] encodedBidi = new byte[1];
                    try
                    {
                        encodedBidi = Encoding.Unicode.GetBytes(BSReshaper.Reshape_BioStation(T2SettingsList.TNAKeysSettings[i].KeyLable));
                    }
                    catch(Exception)
                    { }
                   
                    Array.Copy(encodedBidi, 0, BS2TnaEventConfig.eventStr, (i * 16), ((encodedBidi.Length) >= 16) ? 16 : encodedBidi.Length);
                }
                for (int i = 0; i < 16; i++)
                {
                    // Relay flags are written the same way as the enabled flags, 1 for true and 0
                    // for false.
                    BS2TnaEventConfig.useRelay[i] = T2SettingsList.TNAKeysSettings[i].UseRelay ? (byte)1 : (byte)0 ;
                }


                // The read buffer is freed after the edits, and a new buffer sized from the
                // structure type carries the edited copy.
                Marshal.FreeHGlobal(BSConfig);
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventConfig )));
                Marshal.StructureToPtr(BS2TnaEventConfig, (IntPtr)BSConfig, true);

                // A failure writing the basic structure returns false before the extended
                // structure is touched, so schedules and the fixed index are left as they were.
                if ((ResultCode = BSSDK.BS_WriteBS2TnaEventConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteBS2TnaEventConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                Marshal.FreeHGlobal(BSConfig);
                // The extended structure is read next, with a new buffer sized from the
                // BS2TnaEventExConfig field.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2TnaEventExConfig));
                if (BSSDK.BS_ReadBS2TnaEventExConfig(m_Handle, BSConfig) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadBS2TnaEventExConfig(m_Handle, BSConfig) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                // BS2TnaEventExConfig now holds the device copy, so its members not changed below
                // go back with their device values.
                BS2TnaEventExConfig = (AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig));


                //Now Do Some Changes On This Structure
                BS2TnaEventExConfig.fixedTnaIndex = T2SettingsList.TNA_ex_fixedTnaIndex;
                T2SettingsList.TNA_ex_manulTnaIndex = BS2TnaEventExConfig.manulTnaIndex;
                for (int i = 0; i < 16; i++)
                {
                    // Schedules are matched by position: the schedule of list entry i goes to slot
                    // i.
                    BS2TnaEventExConfig.timeSchedule[i] = T2SettingsList.TNAKeysSettings[i].TimeSchadule;
                }


                Marshal.FreeHGlobal(BSConfig);
                // The edited extended structure goes into a fresh buffer and is written with the
                // usual retry.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2TnaEventExConfig)));
                Marshal.StructureToPtr(BS2TnaEventExConfig, (IntPtr)BSConfig, true);

                if ((ResultCode = BSSDK.BS_WriteBS2TnaEventExConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteBS2TnaEventExConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                Marshal.FreeHGlobal(BSConfig);


                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "WriteBS2TnaEventConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Read-modify-write of the TCP/IP structure. Gateway, device IP, server IP and subnet mask
        /// strings are encoded as ASCII into new 32-byte zero-padded arrays; LanType, MaxConn,
        /// Port, ServerPort, SynchTime, DHCP and UseServer are copied from the list. When the port
        /// differs from the device's, the database port for the device is updated before the write.
        /// </summary>
        public bool WriteIPConfig(int m_Handle,AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

                //First Get The Current Setting From The Device And Do Some Operation On Them
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(m_IPConfigBST2));

                
                // The device structure is read first so members the list does not carry keep their
                // device values.
                if ((ResultCode = BSSDK.BS_ReadIPConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadIPConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                m_IPConfigBST2 = (AccessControlViewModel.SupremaStructures.BSIPConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BSIPConfig));
                Marshal.FreeHGlobal(BSConfig);

                //Now Do Some Changes On This Structure
                byte[] gateway = new byte[32];
                // Array.Copy copies the whole ASCII text into the 32-byte array: a 12-character
                // address fills bytes 0 to 11 and leaves 20 zero bytes. A string longer than 32
                // characters, or a null one, throws and the method returns false before anything
                // is written.
                Array.Copy(Encoding.ASCII.GetBytes(T2SettingsList.Gateway), 0, gateway, 0, Encoding.ASCII.GetBytes(T2SettingsList.Gateway).Length);
                m_IPConfigBST2.gateway = gateway;
                byte[] DeviceIP = new byte[32];
                Array.Copy(Encoding.ASCII.GetBytes(T2SettingsList.DevIP), 0, DeviceIP, 0, Encoding.ASCII.GetBytes(T2SettingsList.DevIP).Length);
                if(!Equals(DeviceIP,m_IPConfigBST2.ipAddr))
                {
                    DAL.SQLUpdatee sqlUpdatee = new DAL.SQLUpdatee();
                    sqlUpdatee.UpdateDeviceIPWhereID(T2SettingsList.DevID, T2SettingsList.DevIP);
                }

                // The device IP from the list replaces the device's address in the structure that
                // will be written.
                m_IPConfigBST2.ipAddr = DeviceIP;
                m_IPConfigBST2.lanType = T2SettingsList.LanType;
                // LanType and MaxConn are taken from the list, with LanType being the value
                // ReadIPConfig filled earlier.
                m_IPConfigBST2.maxConnection = T2SettingsList.MaxConn;

                // The comparison uses the device's port just read, so the database port is updated
                // only when the port actually changes.
                if (m_IPConfigBST2.port != T2SettingsList.Port)
                {
                    DAL.SQLUpdatee sqlUpdatee = new DAL.SQLUpdatee();
                    sqlUpdatee.UpdateDevicePortWhereID(T2SettingsList.DevID, Convert.ToInt32(T2SettingsList.Port));
                }
                m_IPConfigBST2.port = T2SettingsList.Port;


                byte[] SIP = new byte[32];
                // The server IP and subnet mask are encoded with the same 32-byte zero padding as
                // the gateway.
                Array.Copy(Encoding.ASCII.GetBytes(T2SettingsList.ServerIP), 0, SIP, 0, Encoding.ASCII.GetBytes(T2SettingsList.ServerIP).Length);
                m_IPConfigBST2.serverIP = SIP;
                m_IPConfigBST2.serverPort = T2SettingsList.ServerPort;
                byte[] subnetMask = new byte[32];
                Array.Copy(Encoding.ASCII.GetBytes(T2SettingsList.SubnetMask), 0, subnetMask, 0, Encoding.ASCII.GetBytes(T2SettingsList.SubnetMask).Length);
                m_IPConfigBST2.subnetMask = subnetMask;
                m_IPConfigBST2.syncTimeWithServer = T2SettingsList.SynchTime;
                m_IPConfigBST2.useDHCP = T2SettingsList.DHCP;
                // UseServer is stored on the device as a byte, 1 for true and 0 for false,
                // matching the == 1 test in ReadIPConfig.
                m_IPConfigBST2.useServer = T2SettingsList.UseServer ? (byte)1 : (byte)0;

                // The edited structure is marshalled into a buffer sized from its type and written
                // with the usual retry; SetSettingsToDevice calls BS_ResetLAN after a successful
                // write.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BSIPConfig)));
                Marshal.StructureToPtr(m_IPConfigBST2, (IntPtr)BSConfig, true);

                if ((ResultCode = BSSDK.BS_WriteIPConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteIPConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;
                    }
                }

                Marshal.FreeHGlobal(BSConfig);

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "WriteIPConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Read-modify-write of the operation mode structure in which every member the list carries
        /// is replaced, including the card ID byte order, bit order and format type;
        /// SetSettingsToDevice calls it for TNA, authentication and card changes.
        /// </summary>
        public bool WriteBS2OPModeConfig(int m_Handle, AccessControlViewModel.BioStationT2SettingList T2SettingsList)
        {
            try
            {                
                IntPtr BSConfig;
                int ResultCode;

            
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(BS2OPModeConfig));

              
                // The device structure is read first even though every listed member is
                // overwritten, so any member of the structure not listed here keeps its device
                // value.
                if ((ResultCode = BSSDK.BS_ReadBS2OPModeConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_ReadBS2OPModeConfig(m_Handle, BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                BS2OPModeConfig = (AccessControlViewModel.SupremaStructures.BS2OPModeConfig)Marshal.PtrToStructure(BSConfig, typeof(AccessControlViewModel.SupremaStructures.BS2OPModeConfig));
                Marshal.FreeHGlobal(BSConfig);

                //Now Do Some Changes On This Structure
                BS2OPModeConfig.cardAuthSchedule = T2SettingsList.OPModeConfig_cardAuthSchedule;
                // The card ID members sent here are the values GetSettingsFromDevice may have
                // replaced with model defaults when the settings were fetched.
                BS2OPModeConfig.cardIdBitOrder = T2SettingsList.OPModeConfig_cardIdBitOrder;
                BS2OPModeConfig.cardIdByteOrder = T2SettingsList.OPModeConfig_cardIdByteOrder;
                BS2OPModeConfig.cardIdFormatType = T2SettingsList.OPModeConfig_cardIdFormatType;
                BS2OPModeConfig.cardMode = T2SettingsList.OPModeConfig_cardMode;
                BS2OPModeConfig.dualSchedule = T2SettingsList.OPModeConfig_dualSchedule;
                BS2OPModeConfig.fingerAuthSchedule = T2SettingsList.OPModeConfig_fingerAuthSchedule;
                BS2OPModeConfig.idAuthSchedule = T2SettingsList.OPModeConfig_idAuthSchedule;
                BS2OPModeConfig.matchTimeout = T2SettingsList.OPModeConfig_matchTimeout;
                BS2OPModeConfig.reserved = T2SettingsList.OPModeConfig_reserved;
                BS2OPModeConfig.tnaMode = T2SettingsList.OPModeConfig_tnaMode;
                BS2OPModeConfig.useDetectFace = T2SettingsList.OPModeConfig_useDetectFace;
                BS2OPModeConfig.usePrivateAuthMode = T2SettingsList.OPModeConfig_usePrivateAuthMode;
                BS2OPModeConfig.useServerMatching = T2SettingsList.OPModeConfig_useServerMatching;

                
                // The edited structure goes into a new buffer sized from its type and is written
                // with the usual one-retry rule.
                BSConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2OPModeConfig)));
                Marshal.StructureToPtr(BS2OPModeConfig, (IntPtr)BSConfig, true);

                if ((ResultCode = BSSDK.BS_WriteBS2OPModeConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if ((ResultCode = BSSDK.BS_WriteBS2OPModeConfig(m_Handle, (IntPtr)BSConfig)) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Marshal.FreeHGlobal(BSConfig);
                        return false;

                    }
                }

                Marshal.FreeHGlobal(BSConfig);
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "WriteBS2OPModeConfig", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }

        #endregion

        #region "Set User Deatails In BS2"

        /// <summary>
        /// Lists the users stored on a device as CommonUserProperties without templates. It
        /// requires the device in DeviceList with a known card type, connects, asks
        /// BS_GetUserDBInfo for the user count, reads all user headers at once with
        /// BS_GetAllUserInfoBioStation2, and converts each with ValidateUserHDRToCommon, which also
        /// compares the user with the database. The finally block lowers the busy flag on every
        /// exit.
        /// </summary>
        public bool GetUserHeaderFromDevice(uint DeviceID, ref List<AccessControlViewModel.CommonUserProperties> Users,ref ushort ResultCode)
        {
            try
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                // 65535 is the starting value, and it is what the caller sees when no later step
                // writes another code.
                ResultCode = 65535;


                AccessControlViewModel.Device_DB _device;
                _device = AccessControlCommon.GlobalVariabl.DeviceList.Find((x) => x.Id == DeviceID);
                if (_device == null)
                {
                    ResultCode = 79;
                    return false;
                }
                //Check Device Card Type First.
                if(_device.CardType == AccessControlEnums.Enums.CardType.NONE)
                {
                    // A device whose card type is NONE is refused with 545 before any connection
                    // is made, since the conversion needs a card type for the card comparison.
                    ResultCode = 545;
                    return false;
                }

                //Now Conenct To Device.
                int Handler = -1;
                List<AccessControlViewModel.CommonUserProperties> _UserList = new List<AccessControlViewModel.CommonUserProperties>();
                _UserList.Clear();
                // On connection failure ResultCode is overwritten with 476 whatever
                // ConnectToDevice reported.
                if (!ConnectionManager.ConnectToDevice(DeviceID, 30, ref Handler, ref ResultCode))
                {
                    ResultCode = 476;
                    return false;
                }


                int numofusers = 0;
                int usedsize = 0;
                // numofusers and usedsize are filled by the device; two failed attempts give 334
                // and close the connection.
                if (BSSDK.BS_GetUserDBInfo(Handler, ref numofusers, ref usedsize) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetUserDBInfo(Handler, ref numofusers, ref usedsize) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        ResultCode = 334;
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        ConnectionManager.CloseConnection(DeviceID, Handler);
                        return false;
                    }
                }

                // With no users the method returns true and leaves Users exactly as the caller
                // passed it.
                if(numofusers == 0)
                {
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return true;
                }
                AccessControlViewModel.SupremaStructures.BS2UserHdr[] _users = new AccessControlViewModel.SupremaStructures.BS2UserHdr[numofusers];
                // The buffer holds numofusers headers back to back: three users need three times
                // SizeOf(BS2UserHdr). numofusers is passed by reference to the SDK, and the loop
                // below uses the value it holds after the call.
                userInfo = Marshal.AllocHGlobal(numofusers * Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                //Call Bio Api Methods
                if (BSSDK.BS_GetAllUserInfoBioStation2(Handler, userInfo, ref numofusers) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    Thread.Sleep(1000);
                    // A second failure frees the header buffer and closes the connection before
                    // returning 334.
                    if (BSSDK.BS_GetAllUserInfoBioStation2(Handler, userInfo, ref numofusers) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        ResultCode = 334;
                        Marshal.FreeHGlobal(userInfo);
                        ConnectionManager.CloseConnection(DeviceID, Handler);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }


                for (int i = 0; i <= (numofusers - 1); i++)
                {
                    AccessControlViewModel.CommonUserProperties _user = new AccessControlViewModel.CommonUserProperties();
                    // Each header is read at offset i times the structure size.
                    _users[i] = (AccessControlViewModel.SupremaStructures.BS2UserHdr)Marshal.PtrToStructure(new IntPtr((userInfo).ToInt64() + (i * Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)))), typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr));
                    // Each header is converted using the device's template type and card type,
                    // which decide how its fingers and card are compared with the database.
                    ValidateUserHDRToCommon(_users[i],_device.TemplateType,_device.CardType, ref _user);
                    _UserList.Add(_user);
                }

                Marshal.FreeHGlobal(userInfo);
                // The caller's list is replaced by the new one only on success, so a failure
                // leaves the original list untouched.
                Users = _UserList;
                ConnectionManager.CloseConnection(DeviceID, Handler);
                ResultCode = 1000;
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetUserHeaderFromDevice", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }

        /// <summary>
        /// Converts one BioStation T2 user header into CommonUserProperties and sets
        /// StatusInDataBase by comparing it with the user's database row: 0 when the user is not in
        /// tblUsers, 1 when found with no difference, 3 when any compared field, the finger count
        /// or the cards differ, with the matching flag set in StatusInDataBaseDetail. Returns false
        /// if the biometric lookup fails or any conversion throws.
        /// </summary>
        public bool ValidateUserHDRToCommon(AccessControlViewModel.SupremaStructures.BS2UserHdr T2UserHDR, AccessControlEnums.Enums.UserBioMetricFlag DeviceTemplateType, AccessControlEnums.Enums.CardType DeviceCardType,ref AccessControlViewModel.CommonUserProperties T2UserCommonStructor)
        {
            try
            {
                T2UserCommonStructor.UserID = T2UserHDR.ID;
                T2UserCommonStructor.statusMask = T2UserHDR.statusMask;
                // Start and expire times are widened from the header's 32-bit values to Int64 for
                // the common structure.
                T2UserCommonStructor.startDateTime = Convert.ToInt64(T2UserHDR.startDateTime);
                // The device's security level is mapped to the application's common scale by
                // GetCommonSecurityLevel; ValidateCommonListToUserHDR applies the reverse mapping
                // with GetDevicePrivateSecurityLevelFromCommon.
                T2UserCommonStructor.securityLevel = (ushort)AccessControlCommon.SecurityLevel.GetCommonSecurityLevel(AccessControlEnums.Enums.DeviceType.BIOSTATIONT2, (int)T2UserHDR.securityLevel);
                T2UserCommonStructor.disabled = (Int16)T2UserHDR.disabled;

                T2UserCommonStructor.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                // A card ID of 0 adds no card, so the list stays empty; otherwise the single
                // header card is added with the device's card type and the SUPREMABS2 brand.
                if (T2UserHDR.cardID != 0)
                {
                    AccessControlViewModel.UserBiometricData.Card _card = new AccessControlViewModel.UserBiometricData.Card
                    {
                        CardID = T2UserHDR.cardID,
                        Brand = AccessControlEnums.Enums.DeviceBrandFlag.SUPREMABS2,
                        ByPass = T2UserHDR.bypassCard == 0 ? false : true,
                        CardType = DeviceCardType,
                        Card_CustomID = T2UserHDR.customID,
                        RegisterDate = DateTime.Now
                    };
                    T2UserCommonStructor.cards.Add(_card);
                }
                // The raw bypass byte is kept as well, beside the ByPass bool on the card.
                T2UserCommonStructor.bypassCard = T2UserHDR.bypassCard;


                //AuthMode

                switch (T2UserHDR.authMode)
                {
                    // Device auth modes 6 to 10 map to the named FakAuthMode values and every
                    // other value becomes NONE. ValidateCommonListToUserHDR maps the same five
                    // back and turns anything else into 65535, so NONE round-trips as NONE.
                    case (6):
                        {
                            T2UserCommonStructor.authMode = (ushort)AccessControlEnums.Enums.FakAuthMode.FPCARDPINID;
                            break;
                        }
                    case (7):
                        {
                            T2UserCommonStructor.authMode = (ushort)AccessControlEnums.Enums.FakAuthMode.CHECKALL;
                            break;
                        }
                    case (8):
                        {
                            T2UserCommonStructor.authMode = (ushort)AccessControlEnums.Enums.FakAuthMode.FACE;
                            break;
                        }
                    case (9):
                        {
                            T2UserCommonStructor.authMode = (ushort)AccessControlEnums.Enums.FakAuthMode.FACEORFACEPINORID;
                            break;
                        }
                    case (10):
                        {
                            T2UserCommonStructor.authMode = (ushort)AccessControlEnums.Enums.FakAuthMode.FPFACE;
                            break;
                        }
                    default:
                        {
                            T2UserCommonStructor.authMode = Convert.ToUInt16(AccessControlEnums.Enums.FakAuthMode.NONE);
                            break;
                        }                
                }

                // Convert.ToByte throws for an adminLevel above 255, which ends the conversion
                // with false.
                T2UserCommonStructor.adminLevel = Convert.ToByte(T2UserHDR.adminLevel);
                T2UserCommonStructor.accessGroupMask = T2UserHDR.accessGroupMask;

                T2UserCommonStructor.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                if (T2UserHDR.cardID != 0)
                {
                    AccessControlViewModel.UserBiometricData.Card _card = new AccessControlViewModel.UserBiometricData.Card
                    {
                        Brand = AccessControlEnums.Enums.DeviceBrandFlag.SUPREMABS2,
                        CardID = T2UserHDR.cardID,
                        Card_CustomID = T2UserHDR.customID,
                        ByPass = T2UserHDR.bypassCard == 0 ? false : true,
                        RegisterDate = DateTime.Now,
                        CardType = DeviceCardType
                    };
                    T2UserCommonStructor.cards.Add(_card);
                }

                T2UserCommonStructor.expireDateTime = Convert.ToInt64(T2UserHDR.expireDateTime);

                T2UserCommonStructor.DuressMask = new byte[10];
                // Exactly ten duress bytes are copied, so the header's duress array must hold at
                // least ten.
                Array.Copy(T2UserHDR.duress, 0, T2UserCommonStructor.DuressMask, 0, 10);

                T2UserCommonStructor.FingerCheckSum = new UInt16[10];
                Array.Clear(T2UserCommonStructor.FingerCheckSum, 0, 10);
                UInt16[] FingerCheckSum = new UInt16[10];

                for (int AmpIndex = 0; AmpIndex < 10; AmpIndex++)
                {
                    // Each device checksum is narrowed to 16 bits with Convert.ToUInt16, which
                    // throws for a value above 65535, so such a user fails conversion.
                    T2UserCommonStructor.FingerCheckSum[AmpIndex] = Convert.ToUInt16(T2UserHDR.fingerChecksum[AmpIndex]);
                }

                T2UserCommonStructor.FingerType = new byte[10];
                // Finger types are copied ten bytes at a time like the duress mask.
                Array.Copy(T2UserHDR.fingerType, 0, T2UserCommonStructor.FingerType, 0, 10);
                T2UserCommonStructor.headerVersion = T2UserHDR.headerVersion;


                //Password Area
                byte[] ByteArr = new byte[32];
                // The 32 bytes of the password field (one ASCII character a slot) are read as ASCII with NULs removed.
                // The plain text is then stored AES-encrypted and also hashed with SHA-256 into a
                // 32-byte value.
                Buffer.BlockCopy(T2UserHDR.password, 0, ByteArr, 0, 32);
                T2UserCommonStructor.password = Encoding.ASCII.GetString(ByteArr).Replace("\0", "");
                // Encrypt The Custom2 Password

                EncryptionLayer.Encryption CstrEncryptor = new EncryptionLayer.Encryption();
                T2UserCommonStructor.password = CstrEncryptor.AES_Encrypt(T2UserCommonStructor.password);


                //Convert This Password Do The Face StructorType
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                byte[] PassType = asciiEncoding.GetBytes(Encoding.ASCII.GetString(ByteArr).Replace("\0", ""));
                T2UserCommonStructor.PasswordFaceST = new byte[32];
                BSSDK.BS_EncryptSHA256(PassType, PassType.Length, T2UserCommonStructor.PasswordFaceST);
                T2UserCommonStructor.NumOfFinger = T2UserHDR.numOfFinger;

                T2UserCommonStructor.NumOfFace = new UInt16[5];
                // Only the first of the five face counts is filled from the header; the other four
                // stay 0.
                T2UserCommonStructor.NumOfFace[0] = T2UserHDR.numOfFace;
                



                //Added New To fp7000 Users
                T2UserCommonStructor.FP7000card = "";
                UInt32[] TempArr = new UInt32[15];
                Array.Clear(TempArr, 0, 15);
                // Builds "0" followed by fourteen ",0", a comma list of fifteen zeros, because
                // TempArr is all zeros after Clear.
                string Str = "0";
                for (int i = 1; i <= 14; i++)
                {
                    Str = Str + "," + TempArr[i];
                }
                T2UserCommonStructor.Reserved2 = Str;

                byte[] M3 = new byte[2];
                Array.Clear(M3, 0, 2);
                // Reserved1 is two zero bytes.
                T2UserCommonStructor.Reserved1 = M3;

                string ReservedStr = "";
                // Nine iterations, from 2 to 10, give ",0,0,0,0,0,0,0,0,0", a string that starts
                // with a comma.
                for (int i = 2; i <= 10; i++)
                {
                    ReservedStr = ReservedStr + "," + 0;
                }

                T2UserCommonStructor.reserved = ReservedStr;



                
                // Names and departments are UTF-16; NULs are removed.
                byte[] name = new byte[T2UserHDR.name.Length * 2];
                // The name array holds UTF-16 code units, so its byte length is twice its element
                // count: a 48-element name is 96 bytes.
                Buffer.BlockCopy(T2UserHDR.name, 0, name, 0, name.Length);   
                T2UserCommonStructor.name = Encoding.Unicode.GetString(name).Replace("\0", "");
                byte[] department = new byte[T2UserHDR.department.Length * 2];
                Buffer.BlockCopy(T2UserHDR.department, 0, department, 0, department.Length);
                // The department is decoded the same way as the name, with every NUL removed,
                // including any inside the text.
                T2UserCommonStructor.department = Encoding.Unicode.GetString(department).Replace("\0", "");

                DAL.SQLSelectt usersSelect = new DAL.SQLSelectt();
                DataTable dbUser = new DataTable();

                // An empty result means the user is not in the database, and no field is compared.
                usersSelect.GetUserPropertiesFromTblUsers(T2UserHDR.ID, ref dbUser);
                if(dbUser.Rows.Count == 0)
                {
                    T2UserCommonStructor.StatusInDataBase = 0;
                }
                else
                {
                    T2UserCommonStructor.StatusInDataBaseDetail = new AccessControlViewModel.UserStatusDetail();
                    // StatusInDataBase is set to 1 for a found user and raised to 3 by each
                    // difference found below.
                    foreach (DataRow drUserFingerSuprema in dbUser.Rows)
                    {
                        T2UserCommonStructor.StatusInDataBase = 1;

                        //Now Check If User Has Changed
                        //Name
                        if (String.Compare(Convert.ToString(drUserFingerSuprema["Name"]), T2UserCommonStructor.name) != 0)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.NameIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //AdminLevel
                        if (Convert.ToByte(drUserFingerSuprema["AdminLevel"]) != T2UserCommonStructor.adminLevel)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //SecLev
                        if (Convert.ToInt32(drUserFingerSuprema["SecurityLevel"]) != T2UserCommonStructor.securityLevel)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.SecyrityLevelIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //AuthMode
                        if (Convert.ToUInt16(drUserFingerSuprema["authMode"]) != T2UserCommonStructor.authMode)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.AuthModeIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //Disabled
                        if (Convert.ToInt16(drUserFingerSuprema["disabled"]) != T2UserCommonStructor.disabled)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.disabledIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //startDateTime
                        if (Convert.ToInt64(drUserFingerSuprema["startDateTime"]) != T2UserCommonStructor.startDateTime)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.startDateTimeIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //expireDateTime
                        if (Convert.ToInt64(drUserFingerSuprema["expireDateTime"]) != T2UserCommonStructor.expireDateTime)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.expireDateTimeIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //PassWord_String
                        if (Convert.ToString(drUserFingerSuprema["PassWord_String"]) != T2UserCommonStructor.password)
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        //DuressMask
                        if (!Equals(Encoding.UTF8.GetString((byte[])drUserFingerSuprema["duressMask"]), Encoding.UTF8.GetString(T2UserCommonStructor.DuressMask)))
                        {
                            T2UserCommonStructor.StatusInDataBaseDetail.duressMaskIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }

                        //Now Check Finger Template and Card
                        DAL.SQLSelectt sqlSelect = new DAL.SQLSelectt();
                        AccessControlViewModel.UserBiometricData usrBiometric = new AccessControlViewModel.UserBiometricData();
                        // This fetch uses the header-only biometric flag and fills the Infos
                        // finger lists used for the count comparison below; a failed fetch returns
                        // false from the whole conversion.
                        if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(T2UserHDR.ID, Convert.ToInt32(AccessControlEnums.Enums.UserBioMetricFlag.BS2__USERINFO__USERHEADER_ONLY), ref usrBiometric))
                        {
                            return false;
                        }

                        // Stored fingers are counted in the list for the device's template type;
                        // any other template type always counts as different.
                        switch (DeviceTemplateType)
                        {
                            case (AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA):
                                {
                                    if (usrBiometric.Infos.SupremaFinger.Count != T2UserHDR.numOfFinger)
                                    {
                                        T2UserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                        T2UserCommonStructor.StatusInDataBase = 3;
                                    }
                                    break;
                                }
                            case (AccessControlEnums.Enums.UserBioMetricFlag.ANSI):
                                {
                                    if (usrBiometric.Infos.AnsiFinger.Count != T2UserHDR.numOfFinger)
                                    {
                                        T2UserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                        T2UserCommonStructor.StatusInDataBase = 3;
                                    }
                                    break;
                                }
                            case (AccessControlEnums.Enums.UserBioMetricFlag.ISO):
                                {
                                    if (usrBiometric.Infos.ISOFinger.Count != T2UserHDR.numOfFinger)
                                    {
                                        T2UserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                        T2UserCommonStructor.StatusInDataBase = 3;
                                    }
                                    break;
                                }
                            default:
                                {
                                    T2UserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                    T2UserCommonStructor.StatusInDataBase = 3;
                                    break;
                                }
                        }

                        // The cards list is never null at this point, since it was created earlier
                        // in the method; the check keeps the Count below from failing.
                        if (T2UserCommonStructor.cards == null)
                        {
                            T2UserCommonStructor.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                        }
                        // Only database cards of the device's card type are counted. The header
                        // carries at most one card, so with one database card of that type and a
                        // header card ID of 0 the counts are 1 and 0 and the user is marked
                        // different.
                        var CardsIDb = usrBiometric.Cards.FindAll((x) => x.CardType == DeviceCardType).Count;
                        if (T2UserCommonStructor.cards.Count != CardsIDb)
                        {

                            T2UserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                            T2UserCommonStructor.StatusInDataBase = 3;
                        }
                        else if (T2UserCommonStructor.cards.Count == CardsIDb)
                        {
                            // With equal counts, for EM125KHZ and MIFARE each header card ID must
                            // also exist among the database cards of that type; NONE and ACS skip
                            // this check.
                            switch (DeviceCardType)
                            {
                                case (AccessControlEnums.Enums.CardType.NONE):
                                    {
                                        break;
                                    }
                                case (AccessControlEnums.Enums.CardType.EM125KHZ):
                                    {
                                        foreach (AccessControlViewModel.UserBiometricData.Card item in T2UserCommonStructor.cards)
                                        {

                                            // T holds the database cards of the same type whose ID
                                            // equals the header card's; an empty result marks the
                                            // card as different.
                                            List<AccessControlViewModel.UserBiometricData.Card> T = usrBiometric.Cards.FindAll((x) => x.CardType == AccessControlEnums.Enums.CardType.EM125KHZ & x.CardID == item.CardID);
                                            if (T != null && T.Count == 0)
                                            {
                                                T2UserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                T2UserCommonStructor.StatusInDataBase = 3;
                                            }
                                        }
                                        break;
                                    }
                                case (AccessControlEnums.Enums.CardType.MIFARE):
                                    {
                                        foreach (AccessControlViewModel.UserBiometricData.Card item in T2UserCommonStructor.cards)
                                        {

                                            List<AccessControlViewModel.UserBiometricData.Card> T = usrBiometric.Cards.FindAll((x) => x.CardType == AccessControlEnums.Enums.CardType.MIFARE & x.CardID == item.CardID);
                                            if (T != null && T.Count == 0)
                                            {
                                                T2UserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                T2UserCommonStructor.StatusInDataBase = 3;
                                            }
                                        }
                                        break;
                                    }
                                case (AccessControlEnums.Enums.CardType.ACS):
                                    {
                                        break;
                                    }
                            }
                        }
                    }
                    
                }

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ValidateUserHDRToCommon", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }


        /// <summary>
        /// Imports one user from the device, through an already open handle, into the database.
        /// Three paths depend on whether the ID exists in tblUsers: if not, the header, fingers and
        /// cards are inserted; with OverWrite, the user is deleted first and then inserted the same
        /// way; with MergeData, only the biometric data of the device's template type is replaced
        /// and cards are merged. Asking for both merge and overwrite is rejected with 548.
        /// </summary>
        public bool GetUsersFingerTemplateAndOtherDetailFromDevice(UInt32 UserID,int m_Handle, string PartName, Boolean MergeData, Boolean OverWrite, UInt32 DeviceID, AccessControlEnums.Enums.UserBioMetricFlag DeviceTemplateType,AccessControlEnums.Enums.CardType CardType, ref ushort ResultCode)
        {
            //Current Info Is As Below.
            // m_Handle = The user Device Connection Handler.

            try
            {
                // The busy flag is raised here but the connection belongs to the caller; this
                // method never closes m_Handle.
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                DAL.SQLSelectt _SQLSelectt = new DAL.SQLSelectt();
                bool idfound = false;
                // A failed existence query returns 499 before anything is read from the device.
                if (!_SQLSelectt.IsUserIDExists(UserID, ref idfound))
                {
                    ResultCode = 499;
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // When the user exists and neither MergeData nor OverWrite is set, none of the
                // branches runs and the method returns success without reading the device.
                if (idfound)
                {
                    //First Check Merge And Overwrite If User Exist On Local DataBase.
                    if (MergeData & OverWrite)
                    {
                        ResultCode = 548;
                        return false;
                    }
                    else if (OverWrite)
                    {
                        //First Delete The User...
                        DAL.SQLDelete _SQLDelete = new DAL.SQLDelete();
                        // The user row is deleted first, with the flag true passed as given;
                        // failure returns 45.
                        if (!_SQLDelete.DeleteUserFromTblUsers(UserID, true))
                        {
                            ResultCode = 45;
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        // The template buffer has room for ten 768-byte templates back to back,
                        // 7680 bytes.
                        byte[] UserTemplate = new byte[7680];

                        IntPtr UserHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                        // The header and templates come from one SDK call; two failures give 509
                        // and free the header buffer.
                        if (BSSDK.BS_GetUserBioStation2(m_Handle, UserID, UserHdr, UserTemplate) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                        {
                            Thread.Sleep(1000);
                            if (BSSDK.BS_GetUserBioStation2(m_Handle, UserID, UserHdr, UserTemplate) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                            {
                                ResultCode = 509;
                                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                                Marshal.FreeHGlobal(UserHdr);
                                return false;
                            }
                        }

                        AccessControlViewModel.SupremaStructures.BS2UserHdr BS2UserSUPHdr = (AccessControlViewModel.SupremaStructures.BS2UserHdr)Marshal.PtrToStructure(UserHdr, typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr));
                        Marshal.FreeHGlobal(UserHdr);

                        //CallValidateUserHdr
                        AccessControlViewModel.CommonUserProperties userCommon = new AccessControlViewModel.CommonUserProperties();
                        // The header goes through ValidateUserHDRToCommon, which also fills name,
                        // department, password and the card list; failure returns 396.
                        if (!ValidateUserHDRToCommon(BS2UserSUPHdr, DeviceTemplateType, CardType, ref userCommon))
                        {
                            ResultCode = 396;
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                        // A non-empty PartName replaces the department read from the device.
                        if (!string.IsNullOrEmpty(PartName))
                        {
                            userCommon.department = PartName;
                        }


                        DAL.SQLInsertt _SQLInsert = new DAL.SQLInsertt();
                      // The common data row is inserted first; fingers and cards are inserted
                      // after it under the same UserID, and an insert failure returns 81.
                      if (!_SQLInsert.InsertIntoTblUsersCommonData(userCommon.UserID, 0, userCommon.FP7000card, userCommon.department, userCommon.name, userCommon.adminLevel, userCommon.securityLevel, userCommon.accessGroupMask, userCommon.authMode, userCommon.bypassCard, userCommon.disabled,
                            (ulong)(uint)userCommon.CardcustomID, userCommon.startDateTime, userCommon.expireDateTime, userCommon.password, userCommon.PasswordFaceST, userCommon.headerVersion, userCommon.reserved, userCommon.authLimitCount,
                            userCommon.DuressMask, userCommon.statusMask, userCommon.timedAntiPassback, userCommon.CardversionOrVersion, userCommon.CommandCardFlag_BLN, userCommon.CardFlag_BLN, userCommon.OPmode_BLN, userCommon.Dualmode_BLN, userCommon.Reserved2,
                            userCommon.Reserved1, userCommon.FingerID_Toosun, userCommon.AccessRelay_Toosun,true))
                        {
                            ResultCode = 81;
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }



                        int TempIndex = 0;
                        // Finger i is the 768-byte block at offset i*768, so the third finger (i =
                        // 2) starts at byte 1536. Each is stored with index i+1, its checksum, its
                        // duress byte and the header's security level.
                        for (int i = 0; i <= BS2UserSUPHdr.numOfFinger - 1; i++)
                        {
                            byte[] bX = new byte[768];
                            Array.Clear(bX, 0, 768);
                            Array.Copy(UserTemplate, TempIndex, bX, 0, 768);


                            //Compute The Length						
                            Int32 len = 0;
                            // len is the plain sum of bytes 384 to 767 of the block, passed to
                            // InsertUserFingersIntoDB as given; if that half is all zeros it is 0.
                            byte[] encCPBtye = new byte[384];
                            Array.Copy(bX, Convert.ToInt16(384), encCPBtye, 0, 384);
                            foreach (byte bytedata in encCPBtye)
                            {
                                len = len + bytedata;
                            }

                            DAL.SQLInsertt sqlInsert = new DAL.SQLInsertt();
                            sqlInsert.InsertUserFingersIntoDB(UserID, i + 1, bX, Convert.ToInt32(BS2UserSUPHdr.fingerChecksum[i]), (int)BS2UserSUPHdr.duress[i], 0, (int)BS2UserSUPHdr.securityLevel, 0, len, DeviceTemplateType, 0, 0);
                            TempIndex = TempIndex + 768;

                        }

                        if(userCommon.cards != null && userCommon.cards.Count > 0)
                        {
                            int periority = 1;
                            foreach (AccessControlViewModel.UserBiometricData.Card item in userCommon.cards)
                            {
                                //So If This Card Is In tblUser_Cards With Another CardId We Have To DElete Them.

                                DAL.SQLDelete sqlDelete = new DAL.SQLDelete();
                                // Before insert, each card ID is passed to DeleteFromTblUser_Cards
                                // with user 0; a delete failure returns 546.
                                if (!sqlDelete.DeleteFromTblUser_Cards(0, item.CardID))
                                {
                                    ResultCode = 546;
                                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }

                                // Cards get priorities 1, 2 and so on in list order, and every
                                // card is marked active.
                                item.Periority = Convert.ToByte(periority);
                                item.IsActive = true;
                                periority++;
                            }
                            DAL.SQLInsertt sqlinsert = new DAL.SQLInsertt();
                            AccessControlViewModel.UserBiometricData commonCardList = new AccessControlViewModel.UserBiometricData
                            {
                                Cards = userCommon.cards,
                                UserID = userCommon.UserID
                            };
                            // All cards are inserted in one call; failure returns 542.
                            if (!sqlinsert.InsertIntoTBlUser_Cards(commonCardList))
                            {
                                ResultCode = 542;
                                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                               return false;
                            }
                        }
                    }
                    else if (MergeData)
                    {
                        DAL.SQLDelete sqlDelete = new DAL.SQLDelete();
                        // Merge keeps the user's common data and removes only the biometric data
                        // of the device's template type before reloading it from the device;
                        // failure returns 501.
                        if ( !sqlDelete.DeleteBioMetricDataOfUser(UserID, Convert.ToInt32(DeviceTemplateType)) )
                        {
                            ResultCode = 501;
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        byte[] UserTemplate = new byte[7680];
                        IntPtr UserHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                        if (BSSDK.BS_GetUserBioStation2(m_Handle, UserID, UserHdr, UserTemplate) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                        {
                            Thread.Sleep(1000);
                            if (BSSDK.BS_GetUserBioStation2(m_Handle, UserID, UserHdr, UserTemplate) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                            {
                                ResultCode = 509;
                                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                                Marshal.FreeHGlobal(UserHdr);
                                return false;
                            }
                        }
                        AccessControlViewModel.SupremaStructures.BS2UserHdr BS2UserSUPHdr = (AccessControlViewModel.SupremaStructures.BS2UserHdr)Marshal.PtrToStructure(UserHdr, typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr));
                        Marshal.FreeHGlobal(UserHdr);

                        int TempIndex = 0;
                        // Fingers are stored exactly as in the overwrite path: 768-byte blocks,
                        // index i+1 and the summed second half as length.
                        for (int i = 0; i <= BS2UserSUPHdr.numOfFinger - 1; i++)
                        {
                            byte[] bX = new byte[768];
                            Array.Clear(bX, 0, 768);
                            Array.Copy(UserTemplate, TempIndex, bX, 0, 768);
                           //Compute The Length						
                            Int32 len = 0;
                            byte[] encCPBtye = new byte[384];
                            Array.Copy(bX, Convert.ToInt16(384), encCPBtye, 0, 384);
                            foreach (byte bytedata in encCPBtye)
                            {
                                len = len + bytedata;
                            }

                            DAL.SQLInsertt sqlInsert = new DAL.SQLInsertt();
                            sqlInsert.InsertUserFingersIntoDB(UserID, i + 1, bX, Convert.ToInt32(BS2UserSUPHdr.fingerChecksum[i]), (int)BS2UserSUPHdr.duress[i], 0, (int)BS2UserSUPHdr.securityLevel, 0, len, DeviceTemplateType, 0, 0);

                            TempIndex = TempIndex + 768;
                        }

                        AccessControlViewModel.CommonUserProperties userCommon = new AccessControlViewModel.CommonUserProperties();
                        userCommon.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                        userCommon.UserID = UserID;
                        // The card list is built straight from the header here, without
                        // ValidateUserHDRToCommon; a card ID of 0 adds none.
                        if (BS2UserSUPHdr.cardID != 0)
                        {
                            AccessControlViewModel.UserBiometricData.Card _card = new AccessControlViewModel.UserBiometricData.Card
                            {
                                CardID = BS2UserSUPHdr.cardID,
                                IsActive = true,
                                Card_CustomID = BS2UserSUPHdr.customID,
                                CardType = CardType,
                                Brand = AccessControlEnums.Enums.DeviceBrandFlag.SUPREMABS2,
                                ByPass = Convert.ToBoolean(BS2UserSUPHdr.bypassCard),
                                RegisterDate = DateTime.Now,
                            };
                            userCommon.cards.Add(_card);
                        }
                        if (userCommon.cards != null && userCommon.cards.Count > 0)
                        {
                            foreach (AccessControlViewModel.UserBiometricData.Card item in userCommon.cards)
                            {

                                UInt64 UId = 0;
                                DAL.SQLSelectt sqlSelect = new DAL.SQLSelectt();
                                // The owner of each card is looked up: a card already owned by
                                // this user is skipped; one owned by another user is passed to
                                // DeleteFromTblUser_Cards with this user's ID; the card is then
                                // merged with MergeIntoTBlUser_Cards, whose server result code
                                // becomes ResultCode on failure.
                                sqlSelect.FindUserIDFromCardNO(item.CardID, ref UId);

                                if (UId > 0 && UId != userCommon.UserID)
                                {
                                    DAL.SQLDelete _Sqldelete = new DAL.SQLDelete();
                                    _Sqldelete.DeleteFromTblUser_Cards(userCommon.UserID, item.CardID);
                                }
                                else if (UId > 0 && UId == userCommon.UserID)
                                {
                                    continue;
                                }


                                item.IsActive = true;
                                AccessControlViewModel.UserBiometricData commonCardList = new AccessControlViewModel.UserBiometricData
                                {
                                    Cards = new List<AccessControlViewModel.UserBiometricData.Card> { item },
                                    UserID = userCommon.UserID
                                };
                                AccessControlEnums.Enums.ServerResultCode serverResultCode = 0;
                                DAL.SQLInsertt sqlinsert = new DAL.SQLInsertt();
                                if (!sqlinsert.MergeIntoTBlUser_Cards(commonCardList, ref serverResultCode))
                                {
                                    ResultCode = (ushort)serverResultCode;
                                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }
                            }
                        }



                    }
                }
                else
                {
                    // New user: the same steps as the overwrite path without the initial delete.
                    byte[] UserTemplate = new byte[7680];
                    IntPtr UserHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));

                    if (BSSDK.BS_GetUserBioStation2(m_Handle, UserID, UserHdr, UserTemplate) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_GetUserBioStation2(m_Handle, UserID, UserHdr, UserTemplate) != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                        {
                            ResultCode = 509;
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            Marshal.FreeHGlobal(UserHdr);
                            return false;
                        }
                    }
                    AccessControlViewModel.SupremaStructures.BS2UserHdr BS2UserSUPHdr = (AccessControlViewModel.SupremaStructures.BS2UserHdr)Marshal.PtrToStructure(UserHdr, typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr));
                    Marshal.FreeHGlobal(UserHdr);

                    AccessControlViewModel.CommonUserProperties userCommon = new AccessControlViewModel.CommonUserProperties();
                    // Conversion also compares with the database, and since the user is not in
                    // tblUsers it sets StatusInDataBase to 0.
                    if (!ValidateUserHDRToCommon(BS2UserSUPHdr, DeviceTemplateType, CardType, ref userCommon))
                    {
                        ResultCode = 396;
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }

                    if (!string.IsNullOrEmpty(PartName))
                    {
                        userCommon.department = PartName;
                    }

                    DAL.SQLInsertt _SQLInsert = new DAL.SQLInsertt();
                    if (!_SQLInsert.InsertIntoTblUsersCommonData(userCommon.UserID, 0, userCommon.FP7000card, userCommon.department, userCommon.name, userCommon.adminLevel, userCommon.securityLevel, userCommon.accessGroupMask, userCommon.authMode, userCommon.bypassCard, userCommon.disabled,
                           (ulong)(uint)userCommon.CardcustomID, userCommon.startDateTime, userCommon.expireDateTime, userCommon.password, userCommon.PasswordFaceST, userCommon.headerVersion, userCommon.reserved, userCommon.authLimitCount,
                           userCommon.DuressMask, userCommon.statusMask, userCommon.timedAntiPassback, userCommon.CardversionOrVersion, userCommon.CommandCardFlag_BLN, userCommon.CardFlag_BLN, userCommon.OPmode_BLN, userCommon.Dualmode_BLN, userCommon.Reserved2,
                           userCommon.Reserved1, userCommon.FingerID_Toosun, userCommon.AccessRelay_Toosun, true))
                    {
                        ResultCode = 81;
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }

                    


                    int TempIndex = 0;
                    // Finger blocks follow the same 768-byte layout; a header numOfFinger above 10
                    // would read past the 7680-byte buffer and throw, which the catch turns into
                    // false.
                    for (int i = 0; i <= BS2UserSUPHdr.numOfFinger - 1; i++)
                    {
                        byte[] bX = new byte[768];
                        Array.Clear(bX, 0, 768);
                        Array.Copy(UserTemplate, TempIndex, bX, 0, 768);

                        Int32 len = 0;
                        byte[] encCPBtye = new byte[384];
                        Array.Copy(bX, Convert.ToInt16(384), encCPBtye, 0, 384);
                        foreach (byte bytedata in encCPBtye)
                        {
                            len = len + bytedata;
                        }

                        DAL.SQLInsertt sqlInsert = new DAL.SQLInsertt();
                        sqlInsert.InsertUserFingersIntoDB(UserID, i + 1, bX, Convert.ToInt32(BS2UserSUPHdr.fingerChecksum[i]), (int)BS2UserSUPHdr.duress[i], 0, (int)BS2UserSUPHdr.securityLevel, 0,len, DeviceTemplateType, 0, 0);

                        TempIndex = TempIndex + 768;
                    }

                    if(userCommon.cards != null && userCommon.cards.Count > 0)
                    {
                        int periority = 1;
                        foreach (AccessControlViewModel.UserBiometricData.Card item in userCommon.cards)
                        {

                            //So If This Card Is In tblUser_Cards With Another CardId We Have To DElete Them.

                            DAL.SQLDelete sqlr = new DAL.SQLDelete();
                            // Each card ID is cleared for user 0 before insert, and a failure
                            // returns 546.
                            if (!sqlr.DeleteFromTblUser_Cards(0, item.CardID))
                            {
                                ResultCode = 546;
                                return false;
                            }
                            item.IsActive = true;
                            item.Periority = Convert.ToByte(periority);
                            periority++;
                        }
                        DAL.SQLInsertt sqlinsert = new DAL.SQLInsertt();
                        AccessControlViewModel.UserBiometricData commonCardList = new AccessControlViewModel.UserBiometricData
                        {
                            Cards = new List<AccessControlViewModel.UserBiometricData.Card>()
                        };
                        commonCardList.Cards = userCommon.cards;
                        commonCardList.UserID = userCommon.UserID;
                        if (!sqlinsert.InsertIntoTBlUser_Cards(commonCardList))
                        {
                            ResultCode = 542;
                            return false;
                        }
                    }
                }

                // Success sets 1000 and lowers the busy flag; the finally block still runs
                // afterwards.
                ResultCode = 1000;
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {

                // An exception is logged and false is returned, leaving ResultCode and the busy
                // flag as they were.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "GetUsersFingerTemplateAndOtherDetailFromDevice", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs on every exit, success or failure: a background thread sets
                // SQLSelectt.IsUIuserGridViewValid to false.
                Thread thread = new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    DAL.SQLSelectt.IsUIuserGridViewValid = false;
                });
                thread.Start();
            }
        }

        /// <summary>
        /// Converts a CommonUserProperties built from a database row into a BS2UserHdr ready for
        /// enrolment. Text members go into fixed UInt16 arrays, the password is decrypted back to
        /// plain text, times are narrowed to 32 bits, and face data is cleared. Finger checksums,
        /// finger count and card members are not set here; the enrolment methods fill them
        /// afterwards.
        /// </summary>
        public bool ValidateCommonListToUserHDR(AccessControlViewModel.CommonUserProperties BST2UserCommonStructor,ref AccessControlViewModel.SupremaStructures.BS2UserHdr  bST2UserHDR)
        {
            try
            {
                // Admin levels 0 and 1 pass through unchanged, and anything higher becomes 0, so a
                // level of 2 is sent as 0.
                bST2UserHDR.adminLevel = BST2UserCommonStructor.adminLevel <= 1 ? Convert.ToUInt16(BST2UserCommonStructor.adminLevel) : Convert.ToUInt16(0);
                bST2UserHDR.accessGroupMask = BST2UserCommonStructor.accessGroupMask;
                // The five named auth modes map to device values 6 to 10, the reverse of
                // ValidateUserHDRToCommon; every other common value becomes 65535.
                switch (BST2UserCommonStructor.authMode)
                {
                    case ((ushort)AccessControlEnums.Enums.FakAuthMode.FPCARDPINID):
                        {
                            bST2UserHDR.authMode = 6;
                            break;
                        }
                    case ((ushort)AccessControlEnums.Enums.FakAuthMode.CHECKALL):
                        {
                            bST2UserHDR.authMode = 7;
                            break;
                        }
                    case ((ushort)AccessControlEnums.Enums.FakAuthMode.FACE):
                        {
                            bST2UserHDR.authMode = 8;
                            break;
                        }
                    case ((ushort)AccessControlEnums.Enums.FakAuthMode.FACEORFACEPINORID):
                        {
                            bST2UserHDR.authMode = 9;
                            break;
                        }
                    case ((ushort)AccessControlEnums.Enums.FakAuthMode.FPFACE):
                        {
                            bST2UserHDR.authMode = 10;
                            break;
                        }
                    default:
                        {
                            bST2UserHDR.authMode = 65535;
                            break;
                        }         
                }
                //**Added 1394/08/05
                byte[] bytarr = Encoding.Unicode.GetBytes(BST2UserCommonStructor.department);
                // The department goes into a 48-element UTF-16 array, 96 bytes; a department
                // longer than 48 code units makes BlockCopy throw and the conversion fails, and a
                // null department throws in GetBytes first.
                UInt16[] Res = new UInt16[48];
                Array.Clear(Res, 0, 48);
                Buffer.BlockCopy(bytarr , 0, Res, 0, bytarr.Length);
                bST2UserHDR.department = Res;
                bST2UserHDR.disabled = Convert.ToByte(BST2UserCommonStructor.disabled);
                // The duress array is assigned by reference, not copied, so the header and the
                // common structure share it.
                bST2UserHDR.duress = BST2UserCommonStructor.DuressMask;

                try
                {
                    // expireDateTime is a 64-bit value; anything outside the UInt32 range, such as
                    // -1, throws and is replaced by 2147483647 (Int32.MaxValue).
                    bST2UserHDR.expireDateTime = Convert.ToUInt32(BST2UserCommonStructor.expireDateTime);
                }
                catch (Exception)
                {
                    bST2UserHDR.expireDateTime = Convert.ToUInt32(2147483647);
                }

                bST2UserHDR.headerVersion = 0;                
                // Convert.ToUInt32 throws for a UserID above UInt32.MaxValue; the enrolment
                // methods screen such IDs out before calling this.
                bST2UserHDR.ID = Convert.ToUInt32(BST2UserCommonStructor.UserID);                
                PersianUtil.PersianUtils PersianUtilReshaper = new PersianUtil.PersianUtils();
                // The name is reshaped with PersianUtils.Reshape_BioStation before UTF-16 encoding
                // and must fit 96 bytes, like the department.
                byte[] bytarrName = Encoding.Unicode.GetBytes(PersianUtilReshaper.Reshape_BioStation(BST2UserCommonStructor.name));
                
                bST2UserHDR.name = new UInt16[48];
                Buffer.BlockCopy(bytarrName, 0, bST2UserHDR.name, 0, bytarrName.Length);

               
               
                EncryptionLayer.Encryption PassEncryptor = new EncryptionLayer.Encryption();
                // The stored password is AES-encrypted and is decrypted here because the header
                // carries it as plain ASCII, one character per UInt16 slot; a null result becomes
                // an empty string.
                string UserPaswd = PassEncryptor.AES_Decrypt(BST2UserCommonStructor.password);
                if (UserPaswd == null)
                {
                    UserPaswd = "";
                }
                byte[] PassArr = new byte[16];
                bST2UserHDR.password = new UInt16[16];
                // Array.Copy widens each ASCII byte into one UInt16 slot. More than 16 characters
                // makes the copy throw before anything is copied, and the inner catch swallows it,
                // so the password field stays all zeros.
                try
                {
                    PassArr = Encoding.ASCII.GetBytes(UserPaswd);
                    Array.Copy(PassArr, 0, bST2UserHDR.password, 0, PassArr.Length);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
              
                // The reserved members are replaced with zero-filled arrays of 2, 2 and 40
                // elements.
                bST2UserHDR.reserved = new byte[2];
                bST2UserHDR.reserved1 = new byte[2];
                bST2UserHDR.reserved2 = new UInt32[40];
                // The common security level is mapped back to the device's scale, the inverse of
                // the mapping used when importing.
                bST2UserHDR.securityLevel = (ushort)AccessControlCommon.SecurityLevel.GetDevicePrivateSecurityLevelFromCommon(AccessControlEnums.Enums.DeviceType.BIOSTATIONT2, BST2UserCommonStructor.securityLevel);
                try
                {
                    // A start time outside the UInt32 range falls back to 0.
                    bST2UserHDR.startDateTime = Convert.ToUInt32(BST2UserCommonStructor.startDateTime);
                }
                catch (Exception)
                {
                    bST2UserHDR.startDateTime = Convert.ToUInt32(0);
                }
                
                bST2UserHDR.statusMask = BST2UserCommonStructor.statusMask;
                // Face data is not transferred: the face count is 0 and the five face checksums
                // are zero.
                bST2UserHDR.numOfFace = 0;
                bST2UserHDR.faceChecksum = new uint[5];
                
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "ValidateCommonListToUserHDR", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Sends users to a device one at a time with BS_EnrollUserBioStation2, reading each user's
        /// row and biometric data from the database. A problem with one user sets that user's
        /// ResultCode and moves on to the next; the method's own ResultCode is 1000 once the loop
        /// ends, so the per-user codes must be checked. LiveResult.Message and Progress report
        /// progress, and the busy flag is lowered in finally.
        /// </summary>
        public bool EnrollUserToDevice_New(UInt32 DeviceID, ref List<AccessControlViewModel.CommonUserProperties> UsersList,ref ushort ResultCode)
        {
            try
            {
                AccessControlCommon.GlobalVariabl.LiveResult.Message = "Sending users to Device: " + DeviceID.ToString();
                AccessControlCommon.GlobalVariabl.LiveResult.Progress = 0;
                // Each user adds 100 / Count to Progress, so with four users the steps are 25
                // each. An empty list gives an infinite step, but the loop does not run and
                // Progress ends at 100.
                double ProgPrecent = 100D / UsersList.Count;

                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                int RetCode = 0;
                int Handler = -1;
                
                AccessControlViewModel.Device_DB _device;
                // An unknown device is refused with 79 and logged before any connection is made.
                _device = AccessControlCommon.GlobalVariabl.DeviceList.Find((x) => x.Id == DeviceID);
                if (_device == null)
                {
                    ResultCode = 79;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("Device Not found in database."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                DAL.SQLSelectt sqlr = new DAL.SQLSelectt();
                if (_device.CardType == AccessControlEnums.Enums.CardType.NONE)
                {
                    ResultCode = 545;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("Device card type is unknown."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                // The value passed to ConnectToDevice grows with the list, ten per user: 25 users
                // give 250.
                if (!ConnectionManager.ConnectToDevice((uint)DeviceID, UsersList.Count*10, ref Handler, ref ResultCode))
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("The method ConnectionManager.ConnectToDevice() returned with error code: " + ResultCode.ToString()), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }
                
                foreach (AccessControlViewModel.CommonUserProperties User in UsersList)
                {
                    AccessControlCommon.GlobalVariabl.LiveResult.Progress = AccessControlCommon.GlobalVariabl.LiveResult.Progress + ProgPrecent;
                    // IDs above 4294967295 (UInt32.MaxValue) cannot fit the header's 32-bit ID and
                    // are skipped with 533 on that user.
                    if (User.UserID > 4294967295UL)
                    {
                        User.ResultCode = 533;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("User ID most be less than 4294967295"), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    DataTable userTable = new DataTable();
                    // A failed query and a missing row both give the user 49, after disposing the
                    // table.
                    if (!sqlr.GetUserPropertiesFromTblUsers(User.UserID, ref userTable))
                    {
                        if(userTable != null)
                        {
                            userTable.Dispose();
                        }
                        User.ResultCode = 49;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("The method sqlSelect.GetUserPropertiesFromTblUsers() returned with error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }
                    if (userTable == null || userTable.Rows.Count == 0)
                    {
                        if (userTable != null)
                        {
                            userTable.Dispose();
                        }
                        User.ResultCode = 49;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("User ID not exists in database."), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    DataRow dr = userTable.Rows[0];
                    userTable.Dispose();

                    AccessControlViewModel.CommonUserProperties usrHDR = new AccessControlViewModel.CommonUserProperties();
                    AccessControlViewModel.SupremaStructures.BS2UserHdr EnrollmentHdr = new AccessControlViewModel.SupremaStructures.BS2UserHdr();
                    usrHDR.accessGroupMask = Convert.ToUInt32(dr["accessGroupMask"]);
                    usrHDR.AccessRelay_Toosun = Convert.ToInt16(dr["AccessRelay_Toosun"]);
                    usrHDR.adminLevel = Convert.ToByte(dr["adminLevel"]);
                    usrHDR.authLimitCount = Convert.ToUInt16(dr["authLimitCount"]);
                    usrHDR.authMode = Convert.ToUInt16(dr["authMode"]);
                    usrHDR.bypassCard = Convert.ToByte(dr["bypassCard"]);
                    usrHDR.CardversionOrVersion = Convert.ToInt32(dr["version"]);
                    usrHDR.CommandCardFlag_BLN = Convert.ToByte(dr["CommandCardFlag_BLN"]);
                    // The department sent is the part name looked up from PartID through
                    // FindPartNameFromPartID_ToTransferToDevice.
                    usrHDR.department = sqlr.FindPartNameFromPartID_ToTransferToDevice((int)dr["PartID"]);
                    usrHDR.disabled = Convert.ToInt16(dr["disabled"]);
                    usrHDR.Dualmode_BLN = Convert.ToInt32(dr["Dualmode_BLN"]);
                    usrHDR.DuressMask = (byte[])dr["DuressMask"];
                    usrHDR.expireDateTime = Convert.ToInt64(dr["expireDateTime"]);
                    usrHDR.FingerID_Toosun = Convert.ToUInt32(dr["User_ID"]);
                    usrHDR.FingerType = new byte[10];
                    usrHDR.FP7000card = Convert.ToString(dr["User_FPcard"]);
                    usrHDR.headerVersion = Convert.ToUInt16(dr["headerVersion"]);
                    usrHDR.name = (string)dr["Name"];
                    usrHDR.NumOfFace = new UInt16[5];
                    usrHDR.OPmode_BLN = (int)dr["OPmode_BLN"];
                    usrHDR.password = (string)dr["password_string"];
                    usrHDR.PasswordFaceST = (byte[])dr["Pasword_FaceSTtype"];
                    usrHDR.reserved = (string)dr["reserved"];
                    usrHDR.Reserved1 = (byte[])dr["Reserved1"];
                    usrHDR.securityLevel = Convert.ToUInt16(dr["securityLevel"]);
                    usrHDR.startDateTime = Convert.ToInt64(dr["startDateTime"]);
                    usrHDR.StatusInDataBase = 4;
                    usrHDR.StatusInDataBaseDetail = new AccessControlViewModel.UserStatusDetail();
                    usrHDR.statusMask = Convert.ToUInt16(dr["statusMask"]);
                    usrHDR.timedAntiPassback = Convert.ToUInt16(dr["timedAntiPassback"]);
                    usrHDR.UserID = Convert.ToUInt64(dr["User_ID"]);
                    usrHDR.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                    // A header conversion failure gives the user 414 and skips it.
                    if (!ValidateCommonListToUserHDR(usrHDR, ref EnrollmentHdr))
                    {
                        User.ResultCode = 414;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("The method ValidateCommonListToUserHDR() returned with error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    // The biometric query flag is the device's template type plus a card flag
                    // chosen from the device's card type: EM125KHZ adds ACCESSONV2_CARD, MIFARE
                    // adds FINGERPRINTCV5, and NONE and ACS add the enum's default value.
                    AccessControlEnums.Enums.UserBioMetricFlag CardTyp = new AccessControlEnums.Enums.UserBioMetricFlag();
                    switch (_device.CardType)
                    {
                        case (AccessControlEnums.Enums.CardType.NONE):
                            {
                                break;
                            }
                        case (AccessControlEnums.Enums.CardType.EM125KHZ):
                            {
                                CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.ACCESSONV2_CARD;
                                break;
                            }
                        case (AccessControlEnums.Enums.CardType.MIFARE):
                            {
                                CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.FINGERPRINTCV5;
                                break;
                            }
                        case (AccessControlEnums.Enums.CardType.ACS):
                            {
                                break;
                            }
                    }

                    AccessControlViewModel.UserBiometricData EnrollmentUser = new AccessControlViewModel.UserBiometricData();

                    // BioType is the sum of the two enum values as integers, passed to
                    // GetBioMetricDataOfOneUserFromDB to fetch templates and cards together.
                    Int32 BioType = Convert.ToInt32(_device.TemplateType) + Convert.ToInt32(CardTyp);

                    // A failed biometric fetch gives the user 488 and skips it.
                    if (!sqlr.GetBioMetricDataOfOneUserFromDB(usrHDR.UserID, BioType, ref EnrollmentUser))
                    {
                        User.ResultCode = 488;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + usrHDR.UserID.ToString() + " - Biometric Flag is: " + BioType.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    byte[] Templates = new byte[7680];
                    // TempIndex is a UInt16; ten templates of 768 bytes end at 7680, within its
                    // range and within the buffer.
                    UInt16 TempIndex = 0;
                    EnrollmentHdr.fingerChecksum = new UInt32[10];
                    switch (_device.TemplateType)
                    {
                        case (AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA):
                            {
                                // Templates are placed back to back, at most ten; a user with
                                // twelve stored fingers sends the first ten and numOfFinger is 10.
                                // A template shorter than 768 bytes makes Array.Copy throw outside
                                // the per-user try, which ends the whole method through the outer
                                // catch.
                                for (int i = 0; i < EnrollmentUser.SupremaFingers.Count; i++)
                                {
                                    Array.Copy(EnrollmentUser.SupremaFingers[i].Template, 0, Templates, TempIndex, 768);
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.SupremaFingers[i].Checksum;
                                    TempIndex = (ushort)(TempIndex + 768);
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16((EnrollmentUser.SupremaFingers.Count > 10) ? 10 : EnrollmentUser.SupremaFingers.Count);
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ANSI):
                            {
                                for (int i = 0; i < EnrollmentUser.AnsiFingers.Count; i++)
                                {
                                    Array.Copy(EnrollmentUser.AnsiFingers[i].Template, 0, Templates, TempIndex, 768);
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.AnsiFingers[i].Checksum;
                                    TempIndex = (ushort)(TempIndex + 768);
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16((EnrollmentUser.AnsiFingers.Count > 10) ? 10 : EnrollmentUser.AnsiFingers.Count);
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ISO):
                            {
                                for (int i = 0; i < EnrollmentUser.IsoFingers.Count; i++)
                                {
                                    Array.Copy(EnrollmentUser.IsoFingers[i].Template, 0, Templates, TempIndex, 768);
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.IsoFingers[i].Checksum;
                                    TempIndex = (ushort)(TempIndex + 768);
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16((EnrollmentUser.IsoFingers.Count > 10) ? 10 : EnrollmentUser.IsoFingers.Count);
                                break;
                            }
                        default:
                            {
                                // Any other template type sends no fingers; the header goes out
                                // with numOfFinger 0 and the zeroed template buffer.
                                EnrollmentHdr.numOfFinger = 0;
                                break;
                            }
                    }

                    if (EnrollmentUser.Cards != null && EnrollmentUser.Cards.Count > 0)
                    {
                        // For an EM125KHZ device, cards of VIRDI brand are dropped; the first
                        // remaining card, if any, becomes the header's only card.
                        if (_device.CardType == AccessControlEnums.Enums.CardType.EM125KHZ)
                        {
                            EnrollmentUser.Cards.RemoveAll((x) => x.Brand == AccessControlEnums.Enums.DeviceBrandFlag.VIRDI);
                        }

                        if (EnrollmentUser.Cards.Count > 0)
                        {
                            // The explicit cast keeps the low 32 bits of CardID in C#'s default
                            // unchecked context.
                            EnrollmentHdr.cardID = (UInt32)EnrollmentUser.Cards[0].CardID;
                            EnrollmentHdr.customID = EnrollmentUser.Cards[0].Card_CustomID;
                            EnrollmentHdr.bypassCard = EnrollmentUser.Cards[0].ByPass ? (byte)1 : (byte)0;
                        }
                        else
                        {
                            // With no usable card both the card ID and custom ID are 0, and
                            // bypassCard keeps the value set by ValidateCommonListToUserHDR.
                            EnrollmentHdr.cardID = Convert.ToUInt32(0);
                            EnrollmentHdr.customID = Convert.ToUInt32(0);
                        }
                    }
                    else
                    {
                        EnrollmentHdr.cardID = Convert.ToUInt32(0);
                        EnrollmentHdr.customID = Convert.ToUInt32(0);
                    }

                    try
                    {
                        // The header is laid out in unmanaged memory for the SDK; the templates
                        // array is passed as a managed array.
                        IntPtr TestHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                        Marshal.StructureToPtr(EnrollmentHdr, TestHdr, true);

                        RetCode = BSSDK.BS_EnrollUserBioStation2(Handler, TestHdr, Templates);
                        if (RetCode != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                        {
                            Thread.Sleep(1000);
                            RetCode = BSSDK.BS_EnrollUserBioStation2(Handler, TestHdr, Templates);
                            if (RetCode != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                            {
                                // After the retry, UserHeaderMismatch is reported as 435 and any
                                // other error as 415; the header buffer is freed and the loop
                                // continues with the next user.
                                if (RetCode == Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.UserHeaderMismatch))
                                {
                                    User.ResultCode = 435;
                                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("The method BSSDK.BS_EnrollUserBioStation2() returned with error Code: " + RetCode.ToString()), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                                    Marshal.FreeHGlobal(TestHdr);
                                    continue;
                                }
                                else
                                {
                                    User.ResultCode = 415;
                                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", new Exception("The method BSSDK.BS_EnrollUserBioStation2() returned with error Code: " + RetCode.ToString()), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                                    Marshal.FreeHGlobal(TestHdr);
                                    continue;
                                }
                            }
                        }

                        Marshal.FreeHGlobal(TestHdr);
                        User.ResultCode = 1000;
                        // SuccessTransferedFingerCount is the capped count actually sent, at most
                        // 10.
                        User.SuccessTransferedFingerCount = Convert.ToByte(EnrollmentHdr.numOfFinger);
                    }
                    catch (Exception ex)
                    {
                        // An exception during enrolment of one user is logged, gives that user 415
                        // and does not stop the loop.
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", ex, "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                        User.ResultCode = 415;
                        continue;
                    }
                }

                // ResultCode is 1000 even if some users failed; the connection is closed and
                // Progress is set to 100.
                ResultCode = 1000;
                ConnectionManager.CloseConnection(DeviceID, Handler);
                AccessControlCommon.GlobalVariabl.LiveResult.Progress = 100;
                AccessControlCommon.GlobalVariabl.LiveResult.Message = "Completed";
                return true;
            }
            catch (Exception ex)
            {
                ResultCode = 0;
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice_New", ex, "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                return false;
            }
            finally
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }

        /// <summary>
        /// One-at-a-time enrolment with the same per-user steps as EnrollUserToDevice_New but less
        /// logging and stricter failures: an oversized ID sets the method's ResultCode to 533
        /// rather than the user's, and a failed biometric lookup ends the whole call with false.
        /// The same per-user enrol results apply: 1000, 435 or 415.
        /// </summary>
        public bool EnrollUserToDevice(UInt32 DeviceID, ref List<AccessControlViewModel.CommonUserProperties> UsersList, ref ushort ResultCode)
        {
            try
            {
                AccessControlCommon.GlobalVariabl.LiveResult.Message = "Sending users to Device: " + DeviceID.ToString();
                AccessControlCommon.GlobalVariabl.LiveResult.Progress = 0;
                // The progress step is 100 / Count, as in EnrollUserToDevice_New.
                double ProgPrecent = 100D / UsersList.Count;

                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;


                int RetCode = 0;
                int Handler = -1;

                AccessControlViewModel.Device_DB _device;
                _device = AccessControlCommon.GlobalVariabl.DeviceList.Find((x) => x.Id == DeviceID);
                if (_device == null)
                {
                    ResultCode = 79;
                    return false;
                }
                //Check Device Card Type First.
                if (_device.CardType == AccessControlEnums.Enums.CardType.NONE)
                {
                    ResultCode = 545;
                    return false;
                }


                // On connection failure ResultCode is overwritten with 476 whatever
                // ConnectToDevice reported.
                if (!ConnectionManager.ConnectToDevice((uint)DeviceID, UsersList.Count*10, ref Handler,ref ResultCode))
                {
                    ResultCode = 476;
                    return false;
                }

                DAL.SQLSelectt sqlr = new DAL.SQLSelectt();
               
                
                foreach (AccessControlViewModel.CommonUserProperties User in UsersList)
                {
                    AccessControlCommon.GlobalVariabl.LiveResult.Progress = AccessControlCommon.GlobalVariabl.LiveResult.Progress + ProgPrecent;
                    // An oversized ID writes 533 to the method's ResultCode and skips the user; a
                    // later step may overwrite that value.
                    if (User.UserID > 4294967295UL)
                    {
                        ResultCode = 533;
                        continue;
                    }

                    DataTable userTable = new DataTable();
                    // The | operator evaluates both sides, so Rows.Count is read even when the
                    // query returned false; a failed query or a missing row gives the user 49.
                    if (!sqlr.GetUserPropertiesFromTblUsers(User.UserID, ref userTable) | userTable.Rows.Count == 0)
                    {
                        User.ResultCode = 49;
                        continue;
                    }

                    DataRow dr = userTable.Rows[0];
                    AccessControlViewModel.CommonUserProperties usrHDR = new AccessControlViewModel.CommonUserProperties();
                    AccessControlViewModel.SupremaStructures.BS2UserHdr EnrollmentHdr = new AccessControlViewModel.SupremaStructures.BS2UserHdr();
                    usrHDR.accessGroupMask = Convert.ToUInt32(dr["accessGroupMask"]);
                    usrHDR.AccessRelay_Toosun = Convert.ToInt16(dr["AccessRelay_Toosun"]);
                    usrHDR.adminLevel = Convert.ToByte(dr["adminLevel"]);
                    usrHDR.authLimitCount = Convert.ToUInt16(dr["authLimitCount"]);
                    usrHDR.authMode = Convert.ToUInt16(dr["authMode"]);
                    usrHDR.bypassCard = Convert.ToByte(dr["bypassCard"]);
                    usrHDR.CardversionOrVersion = Convert.ToInt32(dr["version"]);
                    usrHDR.CommandCardFlag_BLN = Convert.ToByte(dr["CommandCardFlag_BLN"]);
                    usrHDR.department = sqlr.FindPartNameFromPartID_ToTransferToDevice((int)dr["PartID"]);
                    usrHDR.disabled = Convert.ToInt16(dr["disabled"]);
                    usrHDR.Dualmode_BLN = Convert.ToInt32(dr["Dualmode_BLN"]);
                    usrHDR.DuressMask = (byte[])dr["DuressMask"];
                    usrHDR.expireDateTime = Convert.ToInt64(dr["expireDateTime"]);
                    usrHDR.FingerID_Toosun = Convert.ToUInt32(dr["User_ID"]);
                    usrHDR.FingerType = new byte[10];
                    usrHDR.FP7000card = Convert.ToString(dr["User_FPcard"]);
                    usrHDR.headerVersion = Convert.ToUInt16(dr["headerVersion"]);
                    usrHDR.name = (string)dr["Name"];
                    usrHDR.NumOfFace = new UInt16[5];
                    usrHDR.OPmode_BLN = (int)dr["OPmode_BLN"];
                    usrHDR.password = (string)dr["password_string"];
                    usrHDR.PasswordFaceST = (byte[])dr["Pasword_FaceSTtype"];
                    usrHDR.reserved = (string)dr["reserved"];
                    usrHDR.Reserved1 = (byte[])dr["Reserved1"];
                    usrHDR.securityLevel = Convert.ToUInt16(dr["securityLevel"]);
                    usrHDR.startDateTime = Convert.ToInt64(dr["startDateTime"]);
                    usrHDR.StatusInDataBase = 4;
                    usrHDR.StatusInDataBaseDetail = new AccessControlViewModel.UserStatusDetail();
                    usrHDR.statusMask = Convert.ToUInt16(dr["statusMask"]);
                    usrHDR.timedAntiPassback = Convert.ToUInt16(dr["timedAntiPassback"]);
                    usrHDR.UserID = Convert.ToUInt64(dr["User_ID"]);
                    usrHDR.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                    // A header conversion failure gives the user 414 and skips it, with no log
                    // entry on this path.
                    if (!ValidateCommonListToUserHDR(usrHDR, ref EnrollmentHdr))
                    {
                        User.ResultCode = 414;
                        continue;
                    }

                    AccessControlEnums.Enums.UserBioMetricFlag CardTyp = new AccessControlEnums.Enums.UserBioMetricFlag();
                    switch (_device.CardType)
                    {
                        case (AccessControlEnums.Enums.CardType.NONE):
                            {
                                break;
                            }
                        case (AccessControlEnums.Enums.CardType.EM125KHZ):
                            {
                                CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.ACCESSONV2_CARD;
                                break;
                            }
                        case (AccessControlEnums.Enums.CardType.MIFARE):
                            {
                                CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.FINGERPRINTCV5;
                                break;
                            }
                        case (AccessControlEnums.Enums.CardType.ACS):
                            {
                                break;
                            }
                    }

                    AccessControlViewModel.UserBiometricData EnrollmentUser = new AccessControlViewModel.UserBiometricData();

                    // BioType combines the template type and the card flag exactly as in
                    // EnrollUserToDevice_New.
                    Int32 BioType = Convert.ToInt32(_device.TemplateType) + Convert.ToInt32(CardTyp);

                    if (!sqlr.GetBioMetricDataOfOneUserFromDB(usrHDR.UserID, BioType, ref EnrollmentUser))
                    {
                        // Here a biometric lookup failure returns false for the whole call, and
                        // ResultCode keeps its earlier value; users already sent stay on the
                        // device.
                        return false;
                    }

                    byte[] Templates = new byte[7680];
                    UInt16 TempIndex = 0;
                    EnrollmentHdr.fingerChecksum = new UInt32[10];
                    switch (_device.TemplateType)
                    {
                        case (AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA):
                            {
                                for (int i = 0; i < EnrollmentUser.SupremaFingers.Count; i++)
                                {
                                    Array.Copy(EnrollmentUser.SupremaFingers[i].Template, 0, Templates, TempIndex, 768);
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.SupremaFingers[i].Checksum;
                                    TempIndex = (ushort)(TempIndex + 768);
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16((EnrollmentUser.SupremaFingers.Count > 10) ? 10 : EnrollmentUser.SupremaFingers.Count);
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ANSI):
                            {
                                for (int i = 0; i < EnrollmentUser.AnsiFingers.Count; i++)
                                {
                                    Array.Copy(EnrollmentUser.AnsiFingers[i].Template, 0, Templates, TempIndex, 768);
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.AnsiFingers[i].Checksum;
                                    TempIndex = (ushort)(TempIndex + 768);
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16((EnrollmentUser.AnsiFingers.Count > 10) ? 10 : EnrollmentUser.AnsiFingers.Count);
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ISO):
                            {
                                for (int i = 0; i < EnrollmentUser.IsoFingers.Count; i++)
                                {
                                    Array.Copy(EnrollmentUser.IsoFingers[i].Template, 0, Templates, TempIndex, 768);
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.IsoFingers[i].Checksum;
                                    TempIndex = (ushort)(TempIndex + 768);
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16((EnrollmentUser.IsoFingers.Count > 10) ? 10 : EnrollmentUser.IsoFingers.Count);
                                break;
                            }
                        default:
                            {
                                EnrollmentHdr.numOfFinger = 0;
                                break;
                            }
                    }

                    if (EnrollmentUser.Cards != null && EnrollmentUser.Cards.Count > 0)
                    {
                        if (_device.CardType == AccessControlEnums.Enums.CardType.EM125KHZ)
                        {
                            EnrollmentUser.Cards.RemoveAll((x) => x.Brand == AccessControlEnums.Enums.DeviceBrandFlag.VIRDI);
                        }

                        if (EnrollmentUser.Cards.Count > 0)
                        {
                            EnrollmentHdr.cardID = (UInt32)EnrollmentUser.Cards[0].CardID;
                            EnrollmentHdr.customID = EnrollmentUser.Cards[0].Card_CustomID;
                            EnrollmentHdr.bypassCard = EnrollmentUser.Cards[0].ByPass ? (byte)1 : (byte)0;
                        }
                        else
                        {
                            EnrollmentHdr.cardID = Convert.ToUInt32(0);
                            EnrollmentHdr.customID = Convert.ToUInt32(0);
                        }
                    }
                    else
                    {
                        EnrollmentHdr.cardID = Convert.ToUInt32(0);
                        EnrollmentHdr.customID = Convert.ToUInt32(0);
                    }


                    try
                    {
                        // Each user's header gets its own unmanaged buffer, freed on every path
                        // inside this try.
                        IntPtr TestHdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                        Marshal.StructureToPtr(EnrollmentHdr, TestHdr, true);

                        RetCode = BSSDK.BS_EnrollUserBioStation2(Handler, TestHdr, Templates);
                        if (RetCode != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                        {
                            Thread.Sleep(1000);
                            RetCode = BSSDK.BS_EnrollUserBioStation2(Handler, TestHdr, Templates);
                            if (RetCode != (int)AccessControlEnums.Enums.SupremaResultCodes.NoError)
                            {
                                if (RetCode == Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.UserHeaderMismatch))
                                {
                                    User.ResultCode = 435;
                                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice", new Exception("The method BS_EnrollUserBioStation2 returned with error Code: " + RetCode.ToString()), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                                    Marshal.FreeHGlobal(TestHdr);
                                    continue;
                                }
                                else
                                {
                                    User.ResultCode = 415;
                                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice", new Exception("The method BS_EnrollUserBioStation2 returned with error Code: " + RetCode.ToString()), "Device ID: " + DeviceID.ToString() + " - User ID: " + User.UserID.ToString(), EventLogEntryType.Error);
                                    Marshal.FreeHGlobal(TestHdr);
                                    continue;
                                }
                            }
                        }

                        Marshal.FreeHGlobal(TestHdr);
                        // Success for this user records 1000 and the number of fingers sent.
                        User.ResultCode = 1000;
                        User.SuccessTransferedFingerCount = Convert.ToByte(EnrollmentHdr.numOfFinger);
                    }
                    catch (Exception ex)
                    {
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice", ex, "BioStationT2", EventLogEntryType.Error);
                        User.ResultCode = 415;
                        continue;
                    }
                }

                // The method reports 1000 after the loop, whatever the per-user results were.
                ResultCode = 1000;
                ConnectionManager.CloseConnection(DeviceID, Handler);
                AccessControlCommon.GlobalVariabl.LiveResult.Progress = 100;
                AccessControlCommon.GlobalVariabl.LiveResult.Message = "Completed";
                return true;
            }
            catch (Exception ex)
            {
                // An exception outside the per-user try is logged and returns false with
                // ResultCode unchanged.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollUserToDevice", ex, "BioStationT2", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }

        /// <summary>
        /// Sends a batch of users in one BS_EnrollMultipleUserBioStation2 call. It rejects the
        /// batch if any ID exceeds UInt32.MaxValue, loads all user rows once, builds a header per
        /// user, counts fingers to size one shared template buffer, fills the headers with
        /// checksums, finger counts and cards, and then sends headers and templates together. Users
        /// that fail an early step are dropped from the working list RemovedUserList and keep their
        /// own ResultCode, while the batch result goes to ResultCode.
        /// </summary>
        public bool EnrollMultiUserToDevice_New(uint DeviceID, ref List<AccessControlViewModel.CommonUserProperties> UsersList, ref ushort ResultCode)
        {
            try
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;

                // List.FindAll never returns null, so the test is whether any ID is above
                // 4294967295; one such ID rejects the whole batch with 534 before connecting.
                if ((UsersList.FindAll((x) => x.UserID > 4294967295UL)) != null && (UsersList.FindAll((x) => x.UserID > 4294967295UL)).Count > 0)
                {
                    ResultCode = 534;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("Some user IDs are bigger than 4294967295"), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                AccessControlViewModel.Device_DB _device;
                // An unknown device is refused with 79 before the card type check and the
                // connection.
                _device = AccessControlCommon.GlobalVariabl.DeviceList.Find((x) => x.Id == DeviceID);
                if (_device == null)
                {
                    ResultCode = 79;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("Device not found in database."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                DAL.SQLSelectt sqlr = new DAL.SQLSelectt();
                if (_device.CardType == AccessControlEnums.Enums.CardType.NONE)
                {
                    ResultCode = 545;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("Device card type is unknown."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                int Handler = -1; 
                // The value passed to ConnectToDevice is five per user: 20 users give 100.
                if (!ConnectionManager.ConnectToDevice((uint)DeviceID, UsersList.Count*5, ref Handler,ref ResultCode))
                {
                    ResultCode = 476;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("The method ConnectionManager.ConnectToDevice() returned with error code: " + ResultCode.ToString()), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                DataTable userTable = new DataTable();
                // Every user row is loaded once and filtered locally; the | evaluates both sides,
                // so a failed query or an empty table both return 49 after closing the connection.
                if (!sqlr.GetAllUsersFromTblUsers(ref userTable) | userTable.Rows.Count == 0)
                {
                    if(userTable != null)
                    {
                        userTable.Dispose();
                    }

                    ResultCode = 49;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("The method sqlSelect.GetAllUsersFromTblUsers() returned with error."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(DeviceID, Handler);
                    return false;
                }

                // Builds a comma list of IDs for DataTable.Select: users 5, 7 and 9 give "5,7,9"
                // and the filter user_ID in(5,7,9).
                string UsersListStr = "";
                foreach (AccessControlViewModel.CommonUserProperties user in UsersList)
                {
                    if (UsersListStr == "")
                    {
                        UsersListStr += user.UserID.ToString();
                    }
                    else
                    {
                        UsersListStr = UsersListStr + "," + user.UserID.ToString();
                    }
                }
                // Select with the IN list keeps only the requested rows, and the full table is
                // disposed straight after.
                List<DataRow> drs = userTable.Select("user_ID in(" + UsersListStr + ")").ToList();
                userTable.Dispose();
                // If none of the requested users exist the batch fails with 432; users missing one
                // by one are handled in the loop below.
                if (drs.Count == 0)
                {
                    ResultCode = 432;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("Users not found in database."), "Device ID: " + DeviceID.ToString() + " - User IDs: (" + UsersListStr + ")", EventLogEntryType.Error);
                    return false;
                }

                List<AccessControlViewModel.SupremaStructures.BS2UserHdr> BS2Users = new List<AccessControlViewModel.SupremaStructures.BS2UserHdr>();
                List<UInt64> FaildOnUserHeaderUserIDs = new List<ulong>();
                // A copy of the list: failed users are removed from it, not from the caller's list.
                List<AccessControlViewModel.CommonUserProperties> RemovedUserList = new List<AccessControlViewModel.CommonUserProperties>(UsersList);
                foreach (AccessControlViewModel.CommonUserProperties user in UsersList)
                {
                    // Each user's row is found by ID among the filtered rows; a missing row marks
                    // the user 432 and queues its ID for removal from RemovedUserList.
                    DataRow drUser = drs.Find((x) => Convert.ToUInt64(x["user_ID"]) == user.UserID);
                    if (drUser == null)
                    {
                        FaildOnUserHeaderUserIDs.Add(user.UserID);
                        user.ResultCode = 432;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("User not found in database."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    AccessControlViewModel.CommonUserProperties usrHDR = new AccessControlViewModel.CommonUserProperties();
                    AccessControlViewModel.SupremaStructures.BS2UserHdr EnrollmentHdr = new AccessControlViewModel.SupremaStructures.BS2UserHdr();                   
                    usrHDR.accessGroupMask = Convert.ToUInt32(drUser["accessGroupMask"]);
                    usrHDR.AccessRelay_Toosun = Convert.ToInt16(drUser["AccessRelay_Toosun"]);
                    usrHDR.adminLevel = Convert.ToByte(drUser["adminLevel"]);
                    usrHDR.authLimitCount = Convert.ToUInt16(drUser["authLimitCount"]);
                    usrHDR.authMode = Convert.ToUInt16(drUser["authMode"]);
                    usrHDR.bypassCard = Convert.ToByte(drUser["bypassCard"]);
                    usrHDR.CardversionOrVersion = Convert.ToInt32(drUser["version"]);
                    usrHDR.CommandCardFlag_BLN = Convert.ToByte(drUser["CommandCardFlag_BLN"]);
                    usrHDR.department = sqlr.FindPartNameFromPartID_ToTransferToDevice((int)drUser["PartID"]);
                    usrHDR.disabled = Convert.ToInt16(drUser["disabled"]);
                    usrHDR.Dualmode_BLN = Convert.ToInt32(drUser["Dualmode_BLN"]);
                    usrHDR.DuressMask = (byte[])drUser["DuressMask"];
                    usrHDR.expireDateTime = Convert.ToInt64(drUser["expireDateTime"]);
                    usrHDR.FingerID_Toosun = Convert.ToUInt32(drUser["User_ID"]);
                    usrHDR.FingerType = new byte[10];
                    usrHDR.FP7000card = Convert.ToString(drUser["User_FPcard"]);
                    usrHDR.headerVersion = Convert.ToUInt16(drUser["headerVersion"]);
                    usrHDR.name = (string)drUser["Name"];
                    usrHDR.NumOfFace = new UInt16[5];
                    usrHDR.OPmode_BLN = (int)drUser["OPmode_BLN"];
                    usrHDR.password = (string)drUser["password_string"];
                    usrHDR.PasswordFaceST = (byte[])drUser["Pasword_FaceSTtype"];
                    usrHDR.reserved = (string)drUser["reserved"];
                    usrHDR.Reserved1 = (byte[])drUser["Reserved1"];
                    usrHDR.Reserved2 = (string)drUser["Reserved2"];
                    usrHDR.securityLevel = Convert.ToUInt16(drUser["securityLevel"]);
                    usrHDR.startDateTime = Convert.ToInt64(drUser["startDateTime"]);
                    usrHDR.StatusInDataBase = 4;
                    usrHDR.StatusInDataBaseDetail = new AccessControlViewModel.UserStatusDetail();
                    usrHDR.statusMask = Convert.ToUInt16(drUser["statusMask"]);
                    usrHDR.timedAntiPassback = Convert.ToUInt16(drUser["timedAntiPassback"]);
                    usrHDR.UserID = Convert.ToUInt64(drUser["User_ID"]);
                    usrHDR.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                    // A failed header conversion marks the user 414, drops its row and queues its
                    // ID; successful headers are collected in BS2Users in UsersList order.
                    if (!ValidateCommonListToUserHDR(usrHDR, ref EnrollmentHdr))
                    {
                        user.ResultCode = 414;
                        drs.Remove(drUser);
                        FaildOnUserHeaderUserIDs.Add(user.UserID);
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("The method ValidateCommonListToUserHDR() returned with error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }
                    else
                    {
                        BS2Users.Add(EnrollmentHdr);
                    }
                }
                // RemovedUserList holds the same CommonUserProperties objects as UsersList, so
                // each user's ResultCode is already visible to the caller; this step removes the
                // queued IDs from the working list and clears the queue for the next stage.
                if (FaildOnUserHeaderUserIDs.Count > 0)
                {
                    foreach (ulong id in FaildOnUserHeaderUserIDs)
                    {
                        UsersList.Find((x) => x.UserID == id).ResultCode = RemovedUserList.Find((x) => x.UserID == id).ResultCode;
                        RemovedUserList.RemoveAll((x) => x.UserID == id);
                    }
                    FaildOnUserHeaderUserIDs.Clear();
                }


                int TotalSuccessUserFingers = 0;
                foreach (AccessControlViewModel.CommonUserProperties user in RemovedUserList)
                {
                    AccessControlViewModel.UserBiometricData EnrollmentUser = new AccessControlViewModel.UserBiometricData();
                    // This first pass uses biometric flag 1 only to count fingers per user for the
                    // device's template type, so the shared template buffer can be sized before
                    // any template is copied; a failed lookup marks the user 488 and queues it.
                    if (!sqlr.GetBioMetricDataOfOneUserFromDB(user.UserID, 1, ref EnrollmentUser))
                    {
                        user.ResultCode = 488;
                        FaildOnUserHeaderUserIDs.Add(user.UserID);
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString() + " - Biometric Flage: Enums.UserBioMetricFlag." + AccessControlEnums.Enums.UserBioMetricFlag.BS2__USERINFO__USERHEADER_ONLY.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    // Template types other than SUPREMA, ANSI and ISO add nothing to the count.
                    switch (_device.TemplateType)
                    {
                        case (AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA):
                            {
                                TotalSuccessUserFingers = TotalSuccessUserFingers + EnrollmentUser.Infos.SupremaFinger.Count;
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ANSI):
                            {
                                TotalSuccessUserFingers = TotalSuccessUserFingers + EnrollmentUser.Infos.AnsiFinger.Count;
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ISO):
                            {
                                TotalSuccessUserFingers = TotalSuccessUserFingers + EnrollmentUser.Infos.ISOFinger.Count;
                                break;
                            }
                    }
                }

                if (FaildOnUserHeaderUserIDs.Count > 0)
                {
                    foreach (ulong id in FaildOnUserHeaderUserIDs)
                    {
                        UsersList.Find((x) => x.UserID == id).ResultCode = RemovedUserList.Find((x) => x.UserID == id).ResultCode;
                        RemovedUserList.RemoveAll((x) => x.UserID == id);
                    }
                    FaildOnUserHeaderUserIDs.Clear();
                }



                // The card flag is chosen once for the whole batch from the device's card type,
                // the same mapping as in the single-user methods.
                AccessControlEnums.Enums.UserBioMetricFlag CardTyp = new AccessControlEnums.Enums.UserBioMetricFlag();
                switch (_device.CardType)
                {
                    case (AccessControlEnums.Enums.CardType.NONE):
                        {
                            break;
                        }
                    case (AccessControlEnums.Enums.CardType.EM125KHZ):
                        {
                            CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.ACCESSONV2_CARD;
                            break;
                        }
                    case (AccessControlEnums.Enums.CardType.MIFARE):
                        {
                            CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.FINGERPRINTCV5;
                            break;
                        }
                    case (AccessControlEnums.Enums.CardType.ACS):
                        {
                            break;
                        }
                } 
                int indexOfTemplate = 0;
                // The buffer holds 768 bytes (384 * 2) per counted finger: users with 2, 0 and 4
                // fingers need 6 * 768 = 4608 bytes. If the second query returns more templates
                // than were counted, Array.Copy runs past the end and throws, and the catch
                // reports 415.
                byte[] Templates = new byte[TotalSuccessUserFingers * 384 * 2];
                foreach (AccessControlViewModel.CommonUserProperties user in RemovedUserList)
                {
                    AccessControlViewModel.UserBiometricData EnrollmentUser = new AccessControlViewModel.UserBiometricData();
                    // The second query combines template type and card flag, fetching templates
                    // and cards for the header.
                    Int32 BioType = Convert.ToInt32(_device.TemplateType) + Convert.ToInt32(CardTyp);
                    if (!sqlr.GetBioMetricDataOfOneUserFromDB(user.UserID, BioType, ref EnrollmentUser))
                    {
                        user.ResultCode = 488;
                        FaildOnUserHeaderUserIDs.Add(user.UserID);
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString() + " - Biometric Flage: " + BioType.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    // The header built earlier is taken out of BS2Users, completed, and appended
                    // at the end; when every user gets this far, BS2Users ends up in
                    // RemovedUserList order, the same order in which templates are appended to the
                    // buffer.
                    AccessControlViewModel.SupremaStructures.BS2UserHdr EnrollmentHdr = BS2Users.Find((x) => x.ID == Convert.ToUInt32(user.UserID));
                    BS2Users.Remove(EnrollmentHdr);

                    // Checksums start as ten zeros, and only the slots for the fingers sent are
                    // filled.
                    EnrollmentHdr.fingerChecksum = new UInt32[10];
                    switch (_device.TemplateType)
                    {
                        case (AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA):
                            {
                                // numOfFinger is capped at 10, and the copy loop stops after the
                                // tenth template so the header and buffer agree.
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16(((EnrollmentUser.SupremaFingers.Count > 10) ? 10 : EnrollmentUser.SupremaFingers.Count));
                                for (int i = 0; i < EnrollmentUser.SupremaFingers.Count; i++)
                                {
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.SupremaFingers[i].Checksum;
                                    Array.Copy(EnrollmentUser.SupremaFingers[i].Template, 0, Templates, indexOfTemplate, 768);
                                    indexOfTemplate = indexOfTemplate + 768;
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }

                                // SuccessTransferedFingerCount here is the full stored count,
                                // while numOfFinger holds the capped count.
                                user.SuccessTransferedFingerCount = Convert.ToByte(EnrollmentUser.SupremaFingers.Count);
                                user.ResultCode = 1000;
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ANSI):
                            {
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16(((EnrollmentUser.AnsiFingers.Count > 10) ? 10 : EnrollmentUser.AnsiFingers.Count));
                                for (int i = 0; i < EnrollmentUser.AnsiFingers.Count; i++)
                                {
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.AnsiFingers[i].Checksum;
                                    Array.Copy(EnrollmentUser.AnsiFingers[i].Template, 0, Templates, indexOfTemplate, 768);
                                    indexOfTemplate = indexOfTemplate + 768;
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                user.ResultCode = 1000;
                                user.SuccessTransferedFingerCount = Convert.ToByte(EnrollmentUser.AnsiFingers.Count);
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ISO):
                            {
                                EnrollmentHdr.numOfFinger = Convert.ToUInt16(((EnrollmentUser.IsoFingers.Count > 10) ? 10 : EnrollmentUser.IsoFingers.Count));
                                for (int i = 0; i < EnrollmentUser.IsoFingers.Count; i++)
                                {
                                    EnrollmentHdr.fingerChecksum[i] = (UInt32)EnrollmentUser.IsoFingers[i].Checksum;
                                    Array.Copy(EnrollmentUser.IsoFingers[i].Template, 0, Templates, indexOfTemplate, 768);
                                    indexOfTemplate = indexOfTemplate + 768;
                                    if (i == 9)
                                    {
                                        break;
                                    }
                                }
                                user.SuccessTransferedFingerCount = Convert.ToByte(EnrollmentUser.IsoFingers.Count);
                                user.ResultCode = 1000;
                                break;
                            }
                    }

                    // Cards follow the single-user rule: VIRDI cards are dropped for EM125KHZ
                    // devices and the first remaining card goes into the header;
                    // DeselectAbilityToSelectADODataReader is called on the shared SQLSelectt
                    // first.
                    if (EnrollmentUser.Cards != null && EnrollmentUser.Cards.Count > 0)
                    {
                        sqlr.DeselectAbilityToSelectADODataReader();

                        if (_device.CardType == AccessControlEnums.Enums.CardType.EM125KHZ)
                        {
                            EnrollmentUser.Cards.RemoveAll((x) => x.Brand == AccessControlEnums.Enums.DeviceBrandFlag.VIRDI);

                        }

                        if (EnrollmentUser.Cards.Count > 0)
                        {
                            EnrollmentHdr.cardID = (UInt32)EnrollmentUser.Cards[0].CardID;
                            EnrollmentHdr.customID = EnrollmentUser.Cards[0].Card_CustomID;
                            EnrollmentHdr.bypassCard = EnrollmentUser.Cards[0].ByPass ? (byte)1 : (byte)0;
                        }
                        else
                        {
                            EnrollmentHdr.cardID = Convert.ToUInt32(0);
                            EnrollmentHdr.customID = Convert.ToUInt32(0);
                        }
                    }
                    else
                    {
                        EnrollmentHdr.cardID = Convert.ToUInt32(0);
                        EnrollmentHdr.customID = Convert.ToUInt32(0);
                    }

                    // The completed header joins the end of BS2Users, behind any headers not yet
                    // processed.
                    BS2Users.Add(EnrollmentHdr);
                }

                // fAmArr is taken after the template loop, so it holds the completed headers in
                // BS2Users order.
                AccessControlViewModel.SupremaStructures.BS2UserHdr[] fAmArr = BS2Users.ToArray();

                // Users that failed the template query are removed from the working list, so
                // RemovedUserList.Count is the number of headers sent.
                if (FaildOnUserHeaderUserIDs.Count > 0)
                {
                    foreach (ulong id in FaildOnUserHeaderUserIDs)
                    {
                        UsersList.Find((x) => x.UserID == id).ResultCode = RemovedUserList.Find((x) => x.UserID == id).ResultCode;
                        RemovedUserList.RemoveAll((x) => x.UserID == id);
                    }
                    FaildOnUserHeaderUserIDs.Clear();
                }



                // One header slot per remaining user, in the order of fAmArr.
                IntPtr Enrollment = Marshal.AllocHGlobal(RemovedUserList.Count * Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                IntPtr TempEnrolment = Enrollment;
                for (int i = 0; i < RemovedUserList.Count; i++)
                {
                    // Headers are written consecutively, each StructureToPtr followed by a step of
                    // one header size, so header k lands at offset k * SizeOf(BS2UserHdr).
                    Marshal.StructureToPtr(fAmArr[i], TempEnrolment, true);
                    TempEnrolment = new IntPtr((Int64)TempEnrolment + Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                }
                int tmpReturnCode = 0;
                // One SDK call enrols the whole batch with the header block and the template
                // buffer; the header memory is freed and the connection closed before the result
                // is checked.
                tmpReturnCode = BSSDK.BS_EnrollMultipleUserBioStation2(Handler, RemovedUserList.Count, Enrollment, Templates);
                Marshal.FreeHGlobal(Enrollment);
                ConnectionManager.CloseConnection(DeviceID, Handler);
                if (tmpReturnCode != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                {
                    // UserHeaderMismatch from the batch call maps to 435 and any other error to
                    // 415, and the failure is logged with the device ID.
                    if (tmpReturnCode == Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.UserHeaderMismatch))
                    {
                        ResultCode = 435;
                    }
                    else
                    {
                        ResultCode = 415;
                    }
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", new Exception("The method BSSDK.BS_EnrollMultipleUserBioStation2() returned with error code: " + tmpReturnCode.ToString()), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }
                // Success of the batch call sets 1000 for the whole operation; each sent user
                // already holds 1000 from the template loop.
                ResultCode = 1000;
                return true;

            }
            catch (Exception ex)
            {
                // Any exception reports 415 and is logged; the finally block lowers the busy flag.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice_New", ex, "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                ResultCode = 415;
                return false;
            }
            finally
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }

        /// <summary>
        /// Batch enrolment without the per-user pruning of EnrollMultiUserToDevice_New: every user
        /// in UsersList gets a slot in fAmArr by position, and all are sent in one
        /// BS_EnrollMultipleUserBioStation2 call. A user row missing from the database or a failed
        /// finger count query ends the call with false, while a failed header conversion only marks
        /// that user 414.
        /// </summary>
        public bool EnrollMultiUserToDevice(UInt32 DeviceID, ref List<AccessControlViewModel.CommonUserProperties> UsersList, ref ushort ResultCode)
        {
            try
            {
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;

                // One ID above 4294967295 rejects the whole batch with 534 before the device
                // lookup.
                if ((UsersList.FindAll((x) => x.UserID > 4294967295UL)) != null && (UsersList.FindAll((x) => x.UserID > 4294967295UL)).Count > 0)
                {
                    ResultCode = 534;
                    return false;
                }


                AccessControlViewModel.Device_DB _device;
                _device = AccessControlCommon.GlobalVariabl.DeviceList.Find((x) => x.Id == DeviceID);
                if (_device == null)
                {
                    ResultCode = 79;
                    return false;
                }

                DAL.SQLSelectt sqlr = new DAL.SQLSelectt();
                if (_device.CardType == AccessControlEnums.Enums.CardType.NONE)
                {
                    ResultCode = 545;
                    return false;
                }

                int Handler = -1;
                // On connection failure ResultCode is overwritten with 476; the value passed to
                // ConnectToDevice is five per user.
                if (!ConnectionManager.ConnectToDevice((uint)DeviceID, UsersList.Count*5, ref Handler, ref ResultCode))
                {
                    ResultCode = 476;
                    return false;
                }


                DataTable userTable = new DataTable();
                // A failed query or empty table gives 49 and closes the connection before
                // returning.
                if (!sqlr.GetAllUsersFromTblUsers(ref userTable) | userTable.Rows.Count == 0)
                {
                    ResultCode = 49;
                    ConnectionManager.CloseConnection(DeviceID, Handler);
                    return false;
                }

                // One header slot per entry in UsersList, by position, filled in place below.
                AccessControlViewModel.SupremaStructures.BS2UserHdr[] fAmArr = new AccessControlViewModel.SupremaStructures.BS2UserHdr[UsersList.Count];
                int xVn = 0;
                while (xVn < UsersList.Count)
                {
                    // Each user is looked up with a Select filter such as user_ID=42, and only the
                    // first matching row is used; a missing row ends the call with 432.
                    string F2Name = "user_ID="+ UsersList[xVn].UserID.ToString();
                    DataRow[] drs = userTable.Select(F2Name).Take(1).ToArray();
                    if (drs.Length == 0)
                    {
                        ResultCode = 432;
                        return false;
                    }

                    AccessControlViewModel.CommonUserProperties usrHDR = new AccessControlViewModel.CommonUserProperties();
                    usrHDR.accessGroupMask = Convert.ToUInt32(drs[0]["accessGroupMask"]);
                    usrHDR.AccessRelay_Toosun = Convert.ToInt16(drs[0]["AccessRelay_Toosun"]);
                    usrHDR.adminLevel = Convert.ToByte(drs[0]["adminLevel"]);
                    usrHDR.authLimitCount = Convert.ToUInt16(drs[0]["authLimitCount"]);
                    usrHDR.authMode = Convert.ToUInt16(drs[0]["authMode"]);
                    usrHDR.bypassCard = Convert.ToByte(drs[0]["bypassCard"]);
                    usrHDR.CardversionOrVersion = Convert.ToInt32(drs[0]["version"]);
                    usrHDR.CommandCardFlag_BLN = Convert.ToByte(drs[0]["CommandCardFlag_BLN"]);
                    usrHDR.department = sqlr.FindPartNameFromPartID_ToTransferToDevice((int)drs[0]["PartID"]);
                    usrHDR.disabled = Convert.ToInt16(drs[0]["disabled"]);
                    usrHDR.Dualmode_BLN = Convert.ToInt32(drs[0]["Dualmode_BLN"]);
                    usrHDR.DuressMask = (byte[])drs[0]["DuressMask"];
                    usrHDR.expireDateTime = Convert.ToInt64(drs[0]["expireDateTime"]);
                    usrHDR.FingerID_Toosun = Convert.ToUInt32(drs[0]["User_ID"]);
                    usrHDR.FingerType = new byte[10];
                    usrHDR.FP7000card = Convert.ToString(drs[0]["User_FPcard"]);
                    usrHDR.headerVersion = Convert.ToUInt16(drs[0]["headerVersion"]);
                    usrHDR.name = (string)drs[0]["Name"];
                    usrHDR.NumOfFace = new UInt16[5];
                    usrHDR.OPmode_BLN = (int)drs[0]["OPmode_BLN"];
                    usrHDR.password = (string)drs[0]["password_string"];
                    usrHDR.PasswordFaceST = (byte[])drs[0]["Pasword_FaceSTtype"];
                    usrHDR.reserved = (string)drs[0]["reserved"];
                    usrHDR.Reserved1 = (byte[])drs[0]["Reserved1"];
                    usrHDR.Reserved2 = (string)drs[0]["Reserved2"];
                    usrHDR.securityLevel = Convert.ToUInt16(drs[0]["securityLevel"]);
                    usrHDR.startDateTime = Convert.ToInt64(drs[0]["startDateTime"]);
                    usrHDR.StatusInDataBase = 4;
                    usrHDR.StatusInDataBaseDetail = new AccessControlViewModel.UserStatusDetail();
                    usrHDR.statusMask = Convert.ToUInt16(drs[0]["statusMask"]);
                    usrHDR.timedAntiPassback = Convert.ToUInt16(drs[0]["timedAntiPassback"]);
                    usrHDR.UserID = Convert.ToUInt64(drs[0]["User_ID"]);
                    usrHDR.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                    // fAmArr[xVn] is filled in place through ref, so slot i always belongs to
                    // UsersList[i]; a conversion failure marks the user 414 but keeps the slot.
                    if (!ValidateCommonListToUserHDR(usrHDR, ref fAmArr[xVn]))
                    {
                        UsersList[xVn].ResultCode = 414;
                    }
                    xVn += 1;
                }

                int TotalSuccessUserFingers = 0;
                // Counts fingers for every user in UsersList with flag 1; a failed lookup ends the
                // call with false.
                for (int index = 0; index <= UsersList.Count - 1; index++)
                {
                    AccessControlViewModel.UserBiometricData EnrollmentUser = new AccessControlViewModel.UserBiometricData();
                    if (!sqlr.GetBioMetricDataOfOneUserFromDB(UsersList[index].UserID, 1, ref EnrollmentUser))
                    {
                        return false;
                    }


                    switch (_device.TemplateType)
                    {
                        case (AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA):
                            {
                                TotalSuccessUserFingers = TotalSuccessUserFingers + EnrollmentUser.Infos.SupremaFinger.Count;
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ANSI):
                            {
                                TotalSuccessUserFingers = TotalSuccessUserFingers + EnrollmentUser.Infos.AnsiFinger.Count;
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ISO):
                            {
                                TotalSuccessUserFingers = TotalSuccessUserFingers + EnrollmentUser.Infos.ISOFinger.Count;
                                break;
                            }
                        default:
                            {
                                TotalSuccessUserFingers = TotalSuccessUserFingers + 0;
                                break;
                            }
                    }
                }

                AccessControlEnums.Enums.UserBioMetricFlag CardTyp = new AccessControlEnums.Enums.UserBioMetricFlag();
                // The card flag for the template query is chosen once from the device's card type,
                // as in the other enrolment methods.
                switch (_device.CardType)
                {
                    case (AccessControlEnums.Enums.CardType.NONE):
                        {
                            break;
                        }
                    case (AccessControlEnums.Enums.CardType.EM125KHZ):
                        {
                            CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.ACCESSONV2_CARD;
                            break;
                        }
                    case (AccessControlEnums.Enums.CardType.MIFARE):
                        {
                            CardTyp = AccessControlEnums.Enums.UserBioMetricFlag.FINGERPRINTCV5;
                            break;
                        }
                    case (AccessControlEnums.Enums.CardType.ACS):
                        {
                            break;
                        }
                }

                int indexOfTemplate = 0;
                // Same sizing as EnrollMultiUserToDevice_New: 768 bytes per counted finger, with
                // templates appended in UsersList order.
                byte[] Templates = new byte[TotalSuccessUserFingers * 384 * 2];
                for (int i = 0; i <= UsersList.Count - 1; i++)
                {
                    AccessControlViewModel.UserBiometricData EnrollmentUser = new AccessControlViewModel.UserBiometricData();

                    Int32 BioType = Convert.ToInt32(_device.TemplateType) + Convert.ToInt32(CardTyp);

                    if (!sqlr.GetBioMetricDataOfOneUserFromDB(UsersList[i].UserID, BioType, ref EnrollmentUser))
                    {
                        // A failed template query marks the user 488 and leaves its slot in fAmArr
                        // with only the values set by ValidateCommonListToUserHDR.
                        UsersList[i].ResultCode = 488;
                        continue;
                    }

                    fAmArr[i].fingerChecksum = new UInt32[10];

                    switch (_device.TemplateType)
                    {
                        case (AccessControlEnums.Enums.UserBioMetricFlag.SUPREMA):
                            {
                                // numOfFinger is capped at 10 and the copy loop stops after the
                                // tenth template, keeping header and buffer in step.
                                fAmArr[i].numOfFinger = Convert.ToUInt16(((EnrollmentUser.SupremaFingers.Count > 10) ? 10 : EnrollmentUser.SupremaFingers.Count));
                                for (int index = 0; index < EnrollmentUser.SupremaFingers.Count; index++)
                                {
                                    fAmArr[i].fingerChecksum[index] = (UInt32)EnrollmentUser.SupremaFingers[index].Checksum;
                                    Array.Copy(EnrollmentUser.SupremaFingers[index].Template, 0, Templates, indexOfTemplate, 768);
                                    indexOfTemplate = indexOfTemplate + 768;
                                    if (index == 9)
                                    {
                                        break;
                                    }
                                }

                                // SuccessTransferedFingerCount records the full stored count, and
                                // the user is marked 1000 before the batch is sent.
                                UsersList[i].SuccessTransferedFingerCount = Convert.ToByte(EnrollmentUser.SupremaFingers.Count);
                                UsersList[i].ResultCode = 1000;
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ANSI):
                            {
                                fAmArr[i].numOfFinger = Convert.ToUInt16(((EnrollmentUser.AnsiFingers.Count > 10) ? 10 : EnrollmentUser.AnsiFingers.Count));
                                for (int index = 0; index < EnrollmentUser.AnsiFingers.Count; index++)
                                {
                                    fAmArr[i].fingerChecksum[index] = (UInt32)EnrollmentUser.AnsiFingers[index].Checksum;
                                    Array.Copy(EnrollmentUser.AnsiFingers[index].Template, 0, Templates, indexOfTemplate, 768);
                                    indexOfTemplate = indexOfTemplate + 768;
                                    if (index == 9)
                                    {
                                        break;
                                    }
                                }
                                UsersList[i].ResultCode = 1000;
                                UsersList[i].SuccessTransferedFingerCount = Convert.ToByte(EnrollmentUser.AnsiFingers.Count);
                                break;
                            }
                        case (AccessControlEnums.Enums.UserBioMetricFlag.ISO):
                            {
                                fAmArr[i].numOfFinger = Convert.ToUInt16(((EnrollmentUser.IsoFingers.Count > 10) ? 10 : EnrollmentUser.IsoFingers.Count));
                                for (int index = 0; index < EnrollmentUser.IsoFingers.Count; index++)
                                {
                                    fAmArr[i].fingerChecksum[index] = (UInt32)EnrollmentUser.IsoFingers[index].Checksum;
                                    Array.Copy(EnrollmentUser.IsoFingers[index].Template, 0, Templates, indexOfTemplate, 768);
                                    indexOfTemplate = indexOfTemplate + 768;
                                    if (index == 9)
                                    {
                                        break;
                                    }
                                }
                                UsersList[i].SuccessTransferedFingerCount = Convert.ToByte(EnrollmentUser.IsoFingers.Count);
                                UsersList[i].ResultCode = 1000;
                                break;
                            }
                    }

                    // Cards follow the same rule as the single-user path: VIRDI cards are dropped
                    // for EM125KHZ and the first remaining card fills the slot's card members.
                    if (EnrollmentUser.Cards != null && EnrollmentUser.Cards.Count > 0)
                    {
                        if (_device.CardType == AccessControlEnums.Enums.CardType.EM125KHZ)
                        {
                            EnrollmentUser.Cards.RemoveAll((x) => x.Brand == AccessControlEnums.Enums.DeviceBrandFlag.VIRDI);

                        }
                        if (EnrollmentUser.Cards.Count > 0)
                        {
                            fAmArr[i].cardID = (UInt32)EnrollmentUser.Cards[0].CardID;
                            fAmArr[i].customID = EnrollmentUser.Cards[0].Card_CustomID;
                            fAmArr[i].bypassCard = EnrollmentUser.Cards[0].ByPass ? (byte)1 : (byte)0;
                        }
                        else
                        {
                            fAmArr[i].cardID = Convert.ToUInt32(0);
                            fAmArr[i].customID = Convert.ToUInt32(0);
                        }

                    }
                    else
                    {
                        fAmArr[i].cardID = Convert.ToUInt32(0);
                        fAmArr[i].customID = Convert.ToUInt32(0);
                    }
                }

                // A block of UsersList.Count headers is written back to back in list order,
                // matching fAmArr positions.
                IntPtr Enrollment = Marshal.AllocHGlobal(UsersList.Count * Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                IntPtr TempEnrolment = Enrollment;
                for (int i = 0; i < UsersList.Count; i++)
                {
                    Marshal.StructureToPtr(fAmArr[i], TempEnrolment, true);
                    TempEnrolment = new IntPtr((Int64)TempEnrolment + Marshal.SizeOf(typeof(AccessControlViewModel.SupremaStructures.BS2UserHdr)));
                }
                try
                {
                    Int32 ReturnCode = 0;
                    // The whole list goes in one call; header memory is freed and the connection
                    // closed before the result is examined, and UserHeaderMismatch maps to 435,
                    // other errors to 415.
                    ReturnCode = BSSDK.BS_EnrollMultipleUserBioStation2(Handler, UsersList.Count, Enrollment, Templates);
                    Marshal.FreeHGlobal(Enrollment);
                    ConnectionManager.CloseConnection(DeviceID, Handler);
                    if (ReturnCode != Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.NoError))
                    {
                        if (ReturnCode == Convert.ToInt32(AccessControlEnums.Enums.SupremaResultCodes.UserHeaderMismatch))
                        {
                            ResultCode = 435;
                        }
                        else
                        {
                            ResultCode = 415;
                        }

                        return false;
                    }
                    ResultCode = 1000;
                    return true;
                }
                catch (Exception ex)
                {
                    // An exception during the batch call reports 415 after logging; the busy flag
                    // is lowered in the outer finally.
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice", ex, "BioStationT2", EventLogEntryType.Error);
                    ResultCode = 415;
                    return false;
                }

            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.BIOSTATIONT2, "EnrollMultiUserToDevice", ex, "BioStationT2", EventLogEntryType.Error);
                ResultCode = 415;
                return false;
            }
            finally
            {
                // The finally block lowers the busy flag on every exit from the method, including
                // the early returns.
                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }
        #endregion




    }
}
