/*
 * Reads configuration blocks from a Suprema BioStation device through the BSSDK native calls and
 * copies their fields into a BioStationSettingList that the caller passes by reference. Each read
 * follows the same shape: allocate unmanaged memory sized to a config structure, call the SDK,
 * retry once on failure, marshal the bytes into the managed structure, free the memory, and then
 * map the fields into the list. NormalizeCardSettings reads the operation-mode block, changes the
 * card fields and writes the block back. ReadFingerPrintConfig also records the template type in
 * the database. The unmanaged buffer is kept in the shared config field (or sysInfo), so calls on
 * one instance are expected to run one at a time. SDK failures return false, and exceptions are
 * logged to the event log and also return false.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using DAL;
using AccessControlViewModel;
using EncryptionLayer;
using PersianUtils;
using AccessControlCommon;
using Suprema.UFMatcher;
using System.Drawing.Imaging;
using System.Threading;
using AccessControlViewModel.SupremaStructures;


namespace Suprema
{
    public partial class BioStation
    {
        #region BioStationFunction
        // Template size
        public const int TEMPLATE_SIZE = 384;

        /// <summary>
        /// These structure fields have two jobs. They supply the size for Marshal.SizeOf when a
        /// buffer is allocated, and they hold the most recently decoded device structure. A later
        /// read of the same block replaces that value.
        /// </summary>
        private BSSysInfoConfig BSSysInfoConfig;
        private BSIPConfig BSIPConfig;
        private BSOPModeConfig BSOPModeConfig;
        private BSFingerprintConfig BSFingerprintConfig;
        private BSDisplayConfig BSDisplayConfig;
        private BSUSBConfig BSUSBConfig;
        private BSTnaEventConfig BSTnaEventConfig;
        private BSSerialConfig BSSerialConfig;
        private BSTnaEventExConfig BSTnaEventExConfig;
        
        private BSIOConfig BSIOConfig;
        private BSRelayConfig BSRelayConfig;
        private BSEntranceLimit BSEntranceLimit;

        /// <summary>
        /// Filled in by the constructor. It is never left null after construction.
        /// </summary>
        private byte[] m_TemplateData = null;
        private IntPtr buf = default(IntPtr);
        IntPtr logRecord = default(IntPtr);
        BSLogRecord record = new BSLogRecord();
        private IntPtr userInfo = IntPtr.Zero;
        /// <summary>
        /// Single unmanaged buffer shared by the read and write methods below. Each method
        /// allocates it, hands it to the SDK and frees it before it maps any fields. A second call
        /// on the same instance that starts before the first one finishes would overwrite the
        /// pointer.
        /// </summary>
        private IntPtr config = IntPtr.Zero;
        private IntPtr sysInfo = IntPtr.Zero;
        private IntPtr ptrRunner = IntPtr.Zero;
        private IntPtr PrivateInfo = IntPtr.Zero;
        public BioStation()
        {
            // Room for ten templates of TEMPLATE_SIZE bytes each: 384 * 10 = 3840 bytes.
            m_TemplateData = new byte[(TEMPLATE_SIZE * 10)];
        }
         

        /// <summary>
        /// Reads system information and IP settings over UDP. The device is addressed by the
        /// DevAddress and BstID already stored in the list, so both must be set before the call. On
        /// success the list gets MAC, firmware, board, kernel, language, product name and the
        /// network fields.
        /// </summary>
        public bool ReadUDPConfig(int m_Handle, ref BioStationSettingList BSTSettingsList)
        {
            try
            {
                int returnDataSize = 0;
                // sysInfo is sized from the BSSysInfoConfig type. The local d created next is only
                // a placeholder, because it is replaced when the buffer is marshalled.
                this.sysInfo = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSSysInfoConfig));
                BSSysInfoConfig d = new BSSysInfoConfig();
                // Config code 65 is read first and decoded as BSSysInfoConfig. If the call fails
                // it is repeated at once, with no pause. Only after the second failure does the
                // method sleep one second, free the buffer and return false. The other methods use
                // a different order.
                int broadcastResult = BSSDK.BS_ReadConfigUDP(m_Handle, (BSTSettingsList.DevAddress), BSTSettingsList.BstID, 65, ref returnDataSize, this.sysInfo);
                if (broadcastResult != BSSDK.BS_SDK_SUCCESS)
                {
                    broadcastResult = BSSDK.BS_ReadConfigUDP(m_Handle, (BSTSettingsList.DevAddress), BSTSettingsList.BstID, 65, ref returnDataSize, this.sysInfo);
                    if (broadcastResult != BSSDK.BS_SDK_SUCCESS)
                    {
                        Thread.Sleep(1000);
                        Marshal.FreeHGlobal(this.sysInfo);
                        return false;

                    }
                }
                // PtrToStructure copies the native bytes into a managed struct. That is why the
                // buffer can be freed on the next line, before any field is used.
                d = (BSSysInfoConfig)Marshal.PtrToStructure(this.sysInfo, typeof(BSSysInfoConfig));
                Marshal.FreeHGlobal(this.sysInfo);
                // The device strings are NUL-padded byte arrays. They are decoded as ASCII, and
                // TrimEnd removes the trailing zero characters. Firmware and kernel versions
                // decode only their first 11 bytes.
                BSTSettingsList.BstMAC = Encoding.ASCII.GetString(d.macAddr).TrimEnd('\0');
                BSTSettingsList.BstFWVersion = Encoding.ASCII.GetString(d.firmwareVer, 0, 11).TrimEnd('\0');
                BSTSettingsList.BstBoardVer = Encoding.ASCII.GetString(d.boardVer).TrimEnd('\0');
                BSTSettingsList.BstKernelVer = Encoding.ASCII.GetString(d.kernelVer, 0, 11).TrimEnd('\0');
                BSTSettingsList.BstLanguage = d.language;
                BSTSettingsList.BstProductName = Encoding.ASCII.GetString(d.productName).TrimEnd('\0');
                returnDataSize = 0;
                BSIPConfig i = new BSIPConfig();
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(i));
                // Code 16 is the same code ReadConfig uses, and here too the result is decoded as
                // BSIPConfig. It goes into a new allocation held in config, separate from the
                // sysInfo buffer freed above.
                broadcastResult = BSSDK.BS_ReadConfigUDP(m_Handle, (BSTSettingsList.DevAddress), BSTSettingsList.BstID, 16, ref returnDataSize, this.config);
                if (broadcastResult != BSSDK.BS_SDK_SUCCESS)
                {
                    broadcastResult = BSSDK.BS_ReadConfigUDP(m_Handle, (BSTSettingsList.DevAddress), BSTSettingsList.BstID, 16, ref returnDataSize, this.config);
                    if (broadcastResult != BSSDK.BS_SDK_SUCCESS)
                    {
                        Thread.Sleep(1000);
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                i = (BSIPConfig)Marshal.PtrToStructure(this.config, typeof(BSIPConfig));
                Marshal.FreeHGlobal(this.config);
                // DHCP and time-sync values are copied as they are. useServer is turned into a
                // bool below, where any nonzero value means true.
                BSTSettingsList.BstDHCP = i.useDHCP;
                BSTSettingsList.BstUseServer = i.useServer == 0 ? false : true;
                BSTSettingsList.BstSynchTime = i.syncTimeWithServer;
                BSTSettingsList.BstGateway = Encoding.ASCII.GetString(i.gateway).TrimEnd('\0');
                
                // Convert.ToString on a byte gives its decimal text. This test is therefore true
                // only when the first byte is 0, which means a NUL-led and so empty field. A
                // gateway starting with the character '0' is byte 48, which gives "48" and does
                // not match. An empty gateway is reported as 0.0.0.0.
                if (Convert.ToString(i.gateway[0]) == "0")
                {
                    BSTSettingsList.BstGateway = "0.0.0.0";
                }
                if (BSTSettingsList.BstGateway == null)
                {
                    BSTSettingsList.BstGateway = "0.0.0.0";
                }
                // A value that decodes to exactly the three octets 255.255.255 is completed with a
                // trailing .0. Any other text is kept exactly as decoded.
                if ((BSTSettingsList.BstGateway) == "255.255.255")
                {
                    BSTSettingsList.BstGateway = "255.255.255.0";
                }
                BSTSettingsList.BstSubnetMask = Encoding.ASCII.GetString(i.subnetMask).TrimEnd('\0');
                if (Convert.ToString(i.subnetMask[0]) == "0")
                {
                    BSTSettingsList.BstSubnetMask = "0.0.0.0";
                }
                if (BSTSettingsList.BstSubnetMask == null)
                {
                    BSTSettingsList.BstSubnetMask = "0.0.0.0";
                }
                if ((BSTSettingsList.BstSubnetMask) == "255.255.255")
                {
                    BSTSettingsList.BstSubnetMask = "255.255.255.0";
                }
                // The server IP here gets only the null check and the three-octet completion. An
                // all-zero field therefore stays as the empty string it decodes to, not 0.0.0.0.
                BSTSettingsList.BstServerIP = Encoding.ASCII.GetString(i.serverIP).TrimEnd('\0');
                
                if (BSTSettingsList.BstServerIP == null)
                {
                    BSTSettingsList.BstServerIP = "0.0.0.0";
                }
                if ((BSTSettingsList.BstServerIP) == "255.255.255")
                {
                    BSTSettingsList.BstServerIP = "255.255.255.0";
                }
                BSTSettingsList.BstServerPort = i.serverPort;
                // port is cast to int for the list. serverPort and maxConnection are copied
                // without conversion.
                BSTSettingsList.BstPort = (int)i.port;
                BSTSettingsList.BstMaxConn = i.maxConnection;
                return true;

            }
            catch (Exception ex)
            {
                // Any exception lands here, whether from the SDK wrapper, marshalling or string
                // decoding. It is written to the event log under the FileSystem layer and turned
                // into false. The caller cannot tell it apart from a device failure.
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadUDPConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }

        /// <summary>
        /// Reads the operation-mode block through BS_ReadOPModeConfig and copies authentication,
        /// identification, dual-mode, card-ID and T&amp;A settings into the list. The decoded
        /// structure stays in the BSOPModeConfig field afterwards.
        /// </summary>
        public bool ReadOPModeConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSOPModeConfig));
                // Retry rule shared by this and the later handle-based reads. On failure, wait one
                // second and try once more. If the second attempt also fails, free the buffer and
                // return false.
                int result = BSSDK.BS_ReadOPModeConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadOPModeConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                BSOPModeConfig = (BSOPModeConfig)Marshal.PtrToStructure(this.config, typeof(BSOPModeConfig));
                Marshal.FreeHGlobal(this.config);
                BiostationSettingsList.authMode = BSOPModeConfig.authMode;
                BiostationSettingsList.authSchedule = BSOPModeConfig.authSchedule;
                BiostationSettingsList.authScheduleEx = BSOPModeConfig.authScheduleEx;
                // Card-ID bit order, byte order and format type are the same three fields that
                // NormalizeCardSettings writes back to the device.
                BiostationSettingsList.BstCardIdBitOrder = BSOPModeConfig.cardIdBitOrder;
                BiostationSettingsList.BstcardIdByteOrder =BSOPModeConfig.cardIdByteOrder;
                BiostationSettingsList.BstCardIDFormatType = BSOPModeConfig.cardIdFormatType;
                // cardMode and tnaChange are cast to int for the list. The other fields are copied
                // without conversion.
                BiostationSettingsList.cardMode = (int)BSOPModeConfig.cardMode;
                BiostationSettingsList.DualMode = BSOPModeConfig.dualMode;
                BiostationSettingsList.dualSchedule = BSOPModeConfig.dualSchedule;
                BiostationSettingsList.identificationMode = BSOPModeConfig.identificationMode;
                BiostationSettingsList.identificationSchedule=BSOPModeConfig.identificationSchedule;
                BiostationSettingsList.tnaMode = BSOPModeConfig.tnaMode;
                BiostationSettingsList.useFastIDMatching = BSOPModeConfig.useFastIDMatching;
                BiostationSettingsList.usePrivateAuthMode=(BSOPModeConfig.usePrivateAuthMode);
                BiostationSettingsList.version = BSOPModeConfig.version;
                BiostationSettingsList.tnaChange = (int)BSOPModeConfig.tnaChange;
                BiostationSettingsList.tnaMode = BSOPModeConfig.tnaMode;
                BiostationSettingsList.dualModeOption = BSOPModeConfig.dualModeOption;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadOPModeConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }

        /// <summary>
        /// Changes only the card-ID format type, byte order and bit order on the device. It reads
        /// the whole operation-mode block first, so every other field is written back with the
        /// value the device already had. Then it replaces the three fields and writes the block.
        /// </summary>
        public bool NormalizeCardSettings(int m_Handle, uint DeviceID, Byte Byteorder, Byte Bitorder, Byte Formattype)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSOPModeConfig));
                // Reading before writing is what keeps the other settings. Writing a freshly built
                // structure would send default values for every field except the three set below.
                int result = BSSDK.BS_ReadOPModeConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadOPModeConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                // The decoded block is kept in the BSOPModeConfig field and the read buffer is
                // freed. The modified structure is then marshalled into a new allocation.
                BSOPModeConfig = (BSOPModeConfig)Marshal.PtrToStructure(this.config, typeof(BSOPModeConfig));
                Marshal.FreeHGlobal(this.config);
                BSOPModeConfig.cardIdFormatType = Formattype;
                BSOPModeConfig.cardIdByteOrder = Byteorder;
                BSOPModeConfig.cardIdBitOrder = Bitorder;
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSOPModeConfig));
                // StructureToPtr copies the managed struct, with its three new card values, into
                // the unmanaged buffer that the write call reads from.
                Marshal.StructureToPtr(BSOPModeConfig, this.config, true);
                // The write uses the same one-second, single-retry rule as the read. If this
                // returns false, the read succeeded but both write attempts were rejected.
                result = BSSDK.BS_WriteOPModeConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_WriteOPModeConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                Marshal.FreeHGlobal(this.config);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "NormalizeCardSettings", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }

        /// <summary>
        /// Reads the fingerprint-matching settings and copies them into the list. It then records
        /// the device's template type in the database through SQLUpdatee. A true result therefore
        /// needs both the device read and the database update to succeed.
        /// </summary>
        public bool ReadFingerPrintConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSFingerprintConfig));
                int result = BSSDK.BS_ReadFingerprintConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadFingerprintConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                BSFingerprintConfig = (BSFingerprintConfig)Marshal.PtrToStructure(this.config, typeof(BSFingerprintConfig));
                Marshal.FreeHGlobal(this.config);
                // The scan, match and quality settings are copied without conversion.
                // useFakeDetect is cast to int.
                BiostationSettingsList.BstFastMode = BSFingerprintConfig.FastMode;
                BiostationSettingsList.BstSecurityLevel = BSFingerprintConfig.Security;
                BiostationSettingsList.BstOneNDelay = BSFingerprintConfig.FreeScanDelay;
                BiostationSettingsList.BstImageQuality = BSFingerprintConfig.ImageQuality;
                BiostationSettingsList.BstMatchTimeout = BSFingerprintConfig.MatchTimeout;
                BiostationSettingsList.BstSensitivity = BSFingerprintConfig.Sensitivity;
                BiostationSettingsList.BstScanTimeout = BSFingerprintConfig.Timeout;
                BiostationSettingsList.BstUseCheckDuplicate = BSFingerprintConfig.UseCheckDuplicate;
                BiostationSettingsList.BstuseFakeDetect = (int)BSFingerprintConfig.useFakeDetect;
                BiostationSettingsList.BstUserSecurity = BSFingerprintConfig.UserSecurity;
                BiostationSettingsList.BstuseServerMatching = (BSFingerprintConfig.useServerMatching);
                BiostationSettingsList.BstViewImage = BSFingerprintConfig.ViewImage;
                // Convert.ToByte throws OverflowException for any value outside 0 to 255. The
                // catch below turns that into a logged false.
                BiostationSettingsList.TemplateType = Convert.ToByte(BSFingerprintConfig.templateType);
                // The template type selects the operation code stored against BstID, always with
                // the flag true. Type 0 stores 2, type 1 stores 16, type 2 stores 4, and any other
                // value stores 1024. For example, a device reporting type 1 ends in
                // SetDeviceTemplateOperationIntoDB(BstID, 16, true).
                switch(BiostationSettingsList.TemplateType)
                {
                    case 0:
                        
                        SQLUpdatee DO = new SQLUpdatee();
                        if (!DO.SetDeviceTemplateOperationIntoDB(BiostationSettingsList.BstID, 2, true))
                        {
                            // A failed database update returns false even though the list has
                            // already been filled from the device. Callers cannot use the return
                            // value alone to tell which step failed.
                            return false;
                        }
                        break;
                    case 1:
                        SQLUpdatee DO1 = new SQLUpdatee();
                        if (!DO1.SetDeviceTemplateOperationIntoDB(BiostationSettingsList.BstID, 16, true))
                        {
                            return false;
                        }
                        break;
                    case 2:
                        SQLUpdatee DO2 = new SQLUpdatee();
                        if (!DO2.SetDeviceTemplateOperationIntoDB(BiostationSettingsList.BstID, 4, true))
                        {
                            return false;
                        }
                        break;
                    default:
                        SQLUpdatee DO3 = new SQLUpdatee();
                        if (!DO3.SetDeviceTemplateOperationIntoDB(BiostationSettingsList.BstID, 1024, true))
                        {
                            return false;
                        } 
                        break;

                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadFingerPrintConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }
        /// <summary>
        /// خواندن تنظیمات دستگاه بایومتریک
        /// </summary>
        /// <param name="m_Handle"></param>
        /// <param name="BiostationSettingsList"></param>
        /// <returns></returns>
        public bool ReadConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                // Reads config code 16 through the handle-based BS_ReadConfig and decodes it as
                // BSIPConfig. This is the same block that ReadUDPConfig fetches over UDP.
                int returnDataSize = 0;
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSIPConfig));
                int result = BSSDK.BS_ReadConfig(m_Handle, 16, ref returnDataSize, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadConfig(m_Handle, 16, ref returnDataSize, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                BSIPConfig = (BSIPConfig)Marshal.PtrToStructure(this.config, typeof(BSIPConfig));
                Marshal.FreeHGlobal(this.config);
                BiostationSettingsList.BstDHCP = BSIPConfig.useDHCP;
                BiostationSettingsList.BstUseServer = BSIPConfig.useServer == 0 ? false : true;
                BiostationSettingsList.BstSynchTime = BSIPConfig.syncTimeWithServer;
                BiostationSettingsList.BstGateway = Encoding.ASCII.GetString(BSIPConfig.gateway).TrimEnd('\0');
                // Here the null check runs before the first-byte-zero check. The order gives the
                // same result, because a zero first byte always ends in 0.0.0.0.
                if (BiostationSettingsList.BstGateway == null)
                {
                    BiostationSettingsList.BstGateway = "0.0.0.0";
                }
                if (Convert.ToString(BSIPConfig.gateway[0]) == "0")
                {
                    BiostationSettingsList.BstGateway = "0.0.0.0";
                }
                if ((BiostationSettingsList.BstGateway) == "255.255.255")
                {
                    BiostationSettingsList.BstGateway = "255.255.255.0";
                }
                BiostationSettingsList.BstSubnetMask = Encoding.ASCII.GetString(BSIPConfig.subnetMask).TrimEnd('\0');
                if (BiostationSettingsList.BstSubnetMask == null)
                {
                    BiostationSettingsList.BstSubnetMask = "0.0.0.0";
                }
                if (Convert.ToString(BSIPConfig.subnetMask[0]) == "0")
                {
                    BiostationSettingsList.BstSubnetMask = "0.0.0.0";
                }
                if ((BiostationSettingsList.BstSubnetMask) == "255.255.255")
                {
                    BiostationSettingsList.BstSubnetMask = "255.255.255.0";
                }
                BiostationSettingsList.BstServerIP = Encoding.ASCII.GetString(BSIPConfig.serverIP).TrimEnd('\0');
                if (BiostationSettingsList.BstServerIP == null)
                {
                    BiostationSettingsList.BstServerIP = "0.0.0.0";
                }
                if (Convert.ToString(BSIPConfig.serverIP[0]) == "0")
                {
                    BiostationSettingsList.BstServerIP = "0.0.0.0";
                }
                if ((BiostationSettingsList.BstServerIP) == "255.255.255")
                {
                    BiostationSettingsList.BstServerIP = "255.255.255.0";
                }
                BiostationSettingsList.BstServerPort = BSIPConfig.serverPort;
                // This read sets BstPort as well as server port and maximum connections.
                BiostationSettingsList.BstPort = (int)BSIPConfig.port;
                BiostationSettingsList.BstMaxConn = BSIPConfig.maxConnection;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config!=IntPtr.Zero)
                {
                }
            }
        }

        /// <summary>
        /// Reads the display block into the DisplayConfig fields of the list. It also writes
        /// BstLanguage, which ReadSysInfoConfig and ReadUDPConfig write too, so the language left
        /// in the list comes from whichever of these ran last.
        /// </summary>
        public bool ReadDisplayConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSDisplayConfig));
                int result = BSSDK.BS_ReadDisplayConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadDisplayConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                BSDisplayConfig = (BSDisplayConfig)Marshal.PtrToStructure(this.config, typeof(BSDisplayConfig));
                Marshal.FreeHGlobal(this.config);
                BiostationSettingsList.DisplayConfig_BackGround = BSDisplayConfig.background;
                BiostationSettingsList.DisplayConfig_bottomInfo = BSDisplayConfig.bottomInfo;
                BiostationSettingsList.DisplayConfig_dateType = BSDisplayConfig.dateType;
                BiostationSettingsList.DisplayConfig_disableAuthResult = BSDisplayConfig.disableAuthResult;
                // This is the only display field that goes into a field without the DisplayConfig_
                // prefix.
                BiostationSettingsList.BstLanguage=BSDisplayConfig.language;
                BiostationSettingsList.DisplayConfig_msgTimeout = BSDisplayConfig.msgTimeout;
                BiostationSettingsList.DisplayConfig_reserved1 = BSDisplayConfig.reserved1;
                BiostationSettingsList.DisplayConfig_reserved2 = BSDisplayConfig.reserved2;
                BiostationSettingsList.DisplayConfig_timeout = BSDisplayConfig.timeout;
                BiostationSettingsList.DisplayConfig_usePrivateAuth = BSDisplayConfig.usePrivateAuth;
                BiostationSettingsList.DisplayConfig_volume = BSDisplayConfig.volume;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadDisplayConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }

        /// <summary>
        /// Handle-based version of the system-info part of ReadUDPConfig. It fills the same six
        /// fields and uses the one-second retry rule.
        /// </summary>
        public bool ReadSysInfoConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSSysInfoConfig));
                int result = BSSDK.BS_ReadSysInfoConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadSysInfoConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                BSSysInfoConfig = (BSSysInfoConfig)Marshal.PtrToStructure(this.config, typeof(BSSysInfoConfig));
                Marshal.FreeHGlobal(this.config);

                BiostationSettingsList.BstMAC = Encoding.ASCII.GetString(BSSysInfoConfig.macAddr).TrimEnd('\0');
                BiostationSettingsList.BstFWVersion = Encoding.ASCII.GetString(BSSysInfoConfig.firmwareVer, 0, 11).TrimEnd('\0');
                BiostationSettingsList.BstBoardVer = Encoding.ASCII.GetString(BSSysInfoConfig.boardVer).TrimEnd('\0');
                // Here the kernel version is decoded in full, trimmed, and then cut to 11
                // characters. If the trimmed text is shorter than 11 characters, Substring throws
                // and the catch returns false. The firmware version, by contrast, is cut to 11
                // bytes before decoding.
                BiostationSettingsList.BstKernelVer = Encoding.ASCII.GetString(BSSysInfoConfig.kernelVer).TrimEnd('\0').Substring(0, 11);
                BiostationSettingsList.BstLanguage = BSSysInfoConfig.language;
                BiostationSettingsList.BstProductName = Encoding.ASCII.GetString(BSSysInfoConfig.productName).TrimEnd('\0');
                
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadSysInfoConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }

        /// <summary>
        /// Reads the network block through BS_ReadIPConfig. Besides the fields ReadConfig fills, it
        /// also sets BstLanType, but it leaves BstPort as it was.
        /// </summary>
        public bool ReadIPConfig(int Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSIPConfig));
                int result = BSSDK.BS_ReadIPConfig(Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadIPConfig(Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                this.BSIPConfig = (BSIPConfig)Marshal.PtrToStructure(this.config, typeof(BSIPConfig));
                Marshal.FreeHGlobal(this.config);
                BiostationSettingsList.BstDHCP = BSIPConfig.useDHCP;
                BiostationSettingsList.BstLanType = BSIPConfig.lanType;
                BiostationSettingsList.BstUseServer = BSIPConfig.useServer == 0 ? false : true;
                BiostationSettingsList.BstSynchTime = BSIPConfig.syncTimeWithServer;
                BiostationSettingsList.BstGateway = Encoding.ASCII.GetString(BSIPConfig.gateway).TrimEnd('\0');
                if (BiostationSettingsList.BstGateway == null)
                {
                    BiostationSettingsList.BstGateway = "0.0.0.0";
                }
                if (Convert.ToString(BSIPConfig.gateway[0]) == "0")
                {
                    BiostationSettingsList.BstGateway = "0.0.0.0";
                }
                if ((BiostationSettingsList.BstGateway) == "255.255.255")
                {
                    BiostationSettingsList.BstGateway = "255.255.255.0";
                }
                BiostationSettingsList.BstSubnetMask = Encoding.ASCII.GetString(BSIPConfig.subnetMask).TrimEnd('\0');
                if (BiostationSettingsList.BstSubnetMask == null)
                {
                    BiostationSettingsList.BstSubnetMask = "0.0.0.0";
                }
                if (Convert.ToString(BSIPConfig.subnetMask[0]) == "0")
                {
                    BiostationSettingsList.BstSubnetMask = "0.0.0.0";
                }
                if ((BiostationSettingsList.BstSubnetMask) == "255.255.255")
                {
                    BiostationSettingsList.BstSubnetMask = "255.255.255.0";
                }
                BiostationSettingsList.BstServerIP = Encoding.ASCII.GetString(BSIPConfig.serverIP).TrimEnd('\0');
                if (BiostationSettingsList.BstServerIP == null)
                {
                    BiostationSettingsList.BstServerIP = "0.0.0.0";
                }
                if (Convert.ToString(BSIPConfig.serverIP[0]) == "0")
                {
                    BiostationSettingsList.BstServerIP = "0.0.0.0";
                }
                if ((BiostationSettingsList.BstServerIP) == "255.255.255")
                {
                    BiostationSettingsList.BstServerIP = "255.255.255.0";
                }
                BiostationSettingsList.BstServerPort = BSIPConfig.serverPort;
                BiostationSettingsList.BstMaxConn = BSIPConfig.maxConnection;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadIPConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
            }
        }

        

        /// <summary>
        /// Reads the USB block. It maps only the connect-to-PC flag and the reserved value.
        /// </summary>
        public bool ReadUSBConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSUSBConfig));
                int result = BSSDK.BS_ReadUSBConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadUSBConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                BSUSBConfig = (BSUSBConfig)Marshal.PtrToStructure(this.config, typeof(BSUSBConfig));
                Marshal.FreeHGlobal(this.config);
                // Convert.ToBoolean treats any nonzero connectToPC value as true and zero as
                // false.
                BiostationSettingsList.USBSettings_connectToPC=System.Convert.ToBoolean(BSUSBConfig.connectToPC);
                BiostationSettingsList.USBSettings_reserved = BSUSBConfig.reserved;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadUSBConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }

        

        

        /// <summary>
        /// Reads the serial block and copies its RS-232 and RS-485 values, without conversion, into
        /// the baud-rate fields of the list.
        /// </summary>
        public bool ReadSerialConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            try
            {
                this.config = Marshal.AllocHGlobal(Marshal.SizeOf(this.BSSerialConfig));
                int result = BSSDK.BS_ReadSerialConfig(m_Handle, this.config);
                if (result != BSSDK.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    result = BSSDK.BS_ReadSerialConfig(m_Handle, this.config);
                    if (result != BSSDK.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(this.config);
                        return false;
                    }
                }
                BSSerialConfig = (BSSerialConfig)Marshal.PtrToStructure(this.config, typeof(BSSerialConfig));
                Marshal.FreeHGlobal(this.config);
                // The list keeps the device's values as they are, so any translation into actual
                // baud rates is left to whoever reads these fields.
                BiostationSettingsList.Serial232Baudrate = BSSerialConfig.rs232;
                BiostationSettingsList.Serial485Baudrate = BSSerialConfig.rs485;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.FileSystem, "ReadSerialConfig", ex, "BioStation", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (this.config != IntPtr.Zero)
                {
                }
            }
        }
        #endregion BioStationFunction
    }
}
