/*
 * Field-only settings classes for five terminal families, plus their TNA key rows, LED and buzzer
 * patterns, user listings and a set of category switches. Each class holds one terminal's config
 * values field by field, so callers copy values in and out by direct assignment; there is no logic
 * and no validation. Only the four-element EntranceLimit_IsActive arrays and
 * BioStationT2SettingList.DisplayConfig_reserved are created up front. Every List and other array
 * starts null, so a reader must create it before adding. The same kind of value often has a
 * different type from class to class, such as a port as int or uint, so copies between classes
 * need casts.
 */
using System;
using System.Collections.Generic;
using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>The settings of a BioStation terminal, as its config blocks hold them.</summary>
    public partial class BioStationSettingList
    {
        /// <summary>
        /// BstID and DevAddress are uint, while BstPort is int and BstServerPort is uint, so the
        /// two ports differ in type within this class.
        /// </summary>
        public uint BstID;
        public uint DevAddress;
        public uint BstServerPort;
        public string BstIP;
        public string BstMAC;
        public string BstFWVersion;
        public string BstBoardVer;
        public string BstKernelVer;
        public string BstProductName;
        public string BstGateway;
        public string BstSubnetMask;
        public string BstServerIP;
        public int BstPort;
        public int BstLanguage;
        public int BstLanType;
        public int BstSynchTime;
        public int BstMaxConn;
        public bool BstDHCP;
        public bool BstUseServer;
        public bool USBSettings_connectToPC;
        /// <summary>
        /// Starts at DateTime.MinValue until assigned.
        /// </summary>
        public System.DateTime BstDevDateTime;
        /// <summary>
        /// Mode and schedule values stay raw ints; nothing here maps them to named modes or checks
        /// their ranges.
        /// </summary>
        public int authMode;
        public int authSchedule;
        public int authScheduleEx;
        public int DualMode;
        public int dualModeOption;
        public int dualSchedule;
        public int identificationMode;
        public int identificationSchedule;
        public int tnaMode;
        public int useFastIDMatching;
        public int usePrivateAuthMode;
        public int useWiegandCardBypass;
        public int version;
        public int cardMode;
        public int tnaChange;
        /// <summary>
        /// Card ID bit order, byte order and format type are bytes here, while BEPsettings and
        /// BLNsettingsList keep their card fields as int.
        /// </summary>
        public byte BstCardIdBitOrder;
        public byte BstcardIdByteOrder;
        public byte BstCardIDFormatType;
        /// <summary>
        /// A byte, unlike BEPsettings.BEP_templateType and
        /// BioStationT2SettingList.FingerPrintSettings_templateType, which are ints.
        /// </summary>
        public byte TemplateType;
        public int BstFastMode;
        public int BstSecurityLevel;
        public int BstOneNDelay;
        public int BstImageQuality;
        public int BstMatchTimeout;
        public int BstSensitivity;
        public int BstScanTimeout;
        public int BstUseCheckDuplicate;
        public int BstUserSecurity;
        public int BstuseServerMatching;
        public int BstViewImage;
        public int BstuseFakeDetect;
        public int DisplayConfig_BackGround;
        public int DisplayConfig_bottomInfo;
        public int DisplayConfig_dateType;
        public int DisplayConfig_disableAuthResult;
        public int DisplayConfig_msgTimeout;
        public int DisplayConfig_timeout;
        public int DisplayConfig_usePrivateAuth;
        public int DisplayConfig_volume;
        public int DisplayConfig_reserved1;
        public int DisplayConfig_reserved2;
        /// <summary>
        /// Null until assigned; this class fixes no size for it.
        /// </summary>
        public byte[] USBSettings_reserved;
        public int Serial232Baudrate;
        public int Serial485Baudrate;
        /// <summary>
        /// Starts null, so a reader must create the list before adding key rows.
        /// </summary>
        public List<BSTTNAsettings> TNAKeysSettings;
        /// <summary>
        /// Four false flags from construction, while the entry-limit arrays below start null with
        /// no length. This class does not keep those arrays at four elements or in step with the
        /// flags.
        /// </summary>
        public bool[] EntranceLimit_IsActive = new bool[4];
        public int EntranceLimit_bypassGroupId;
        public int EntranceLimit_defaultAccessGroup;
        public int EntranceLimit_entranceLimitReserved;
        public int EntranceLimit_minEntryInterval;
        /// <summary>
        /// An int count kept apart from the array lengths; nothing here derives one from the other.
        /// </summary>
        public int EntranceLimit_numOfEntranceLimit;
        public int[] EntranceLimit_entryLimitInterval;
        public int[] EntranceLimit_maxEntry;
    }

    /// <summary>The settings of a BioEntry Plus terminal.</summary>
    public partial class BEPsettings
    {
        /// <summary>
        /// Unlike the other families, this class has no EntranceLimit_IsActive array and no TNA key
        /// list. Its entry-limit arrays at the end start null.
        /// </summary>
        public uint DevAddress;
        public uint BEP_ID;
        public string BEP_IP;
        public string BEP_Mac;
        public string BEP_FWVersion;
        public string BEP_BoardVersion;
        public string BEP_KernelVersion;
        public string BEP_ProductNamee;
        public string BEP_gateway;
        public string BEP_SubnetMask;
        public string BEP_ServerIP;
        /// <summary>
        /// BEP_Port and BEP_ServerPort are both int here, while BioStationSettingList,
        /// FstSettingsList and BioStationT2SettingList keep the server port as uint.
        /// </summary>
        public int BEP_Port;
        public int BEP_Language;
        public int BEP_MaxConn;
        public int BEP_ServerPort;
        public int BEP_synchTime;
        public bool BEP_useDHCP;
        public bool BEP_UseServer;
        /// <summary>
        /// Starts at DateTime.MinValue. The int fields that follow start at 0 and carry no range
        /// checks.
        /// </summary>
        public System.DateTime BEP_DateTime;
        public int BEP_mtuSize;
        public int BEP_autoInSchedule;
        public int BEP_autoOutSchedule;
        public int BEP_bypassGroupId;
        public int BEP_cardIdBitOrder;
        public int BEP_cardIdFormatType;
        public int BEP_defaultAG;
        public int BEP_templateType;
        public int BEP_commandCard;
        public int BEP_commandCardReserved;
        public int BEP_doorConfig;
        public int BEP_entranceLimitReserved;
        public int BEP_FakeDetection;
        public int BEP_FastMode;
        public int BEP_fingerReserved;
        public int BEP_fingerReserved1;
        public int BEP_headerReserved;
        public int BEP_hostID;
        public int BEP_inputConfig;
        public int BEP_ioReserved;
        public int BEP_ipReserved;
        public int BEP_isLocked;
        public int BEP_ledBuzzerConfig;
        public int BEP_magicNo;
        public int BEP_MatchTimeout;
        public int BEP_minEntryInterval;
        public int BEP_numOfCommandCard;
        public int BEP_numOfEntranceLimit;
        public int BEP_opDualMode;
        public int BEP_opMode;
        public int BEP_opModePerUser;
        public int BEP_opModeSchedule;
        public int BEP_opReserved;
        public int BEP_outputConfig;
        public int BEP_padding;
        public int BEP_reserved1;
        public int BEP_reserved2;
        public int BEP_reserved3;
        public int BEP_serialBaudrate;
        public int BEP_serialMode;
        public int BEP_serialReserved1;
        public int BEP_serialReserved2;
        public int BEP_slaveID;
        public int BEP_slaveIDEx;
        public int BEP_slaveType;
        public int BEP_support100BaseT;
        public int BEP_useServerMatching;
        /// <summary>
        /// Both arrays start null, with no length set here.
        /// </summary>
        public int[] BEP_entryLimitInterval;
        public int[] BEP_maxEntry;
    }

    /// <summary>The settings of a BioLite Net terminal (config blocks 112 and 113).</summary>
    public partial class BLNsettingsList
    {
        /// <summary>
        /// opMode is a uint while the other op-mode fields below are int, so mixing them needs a
        /// cast.
        /// </summary>
        public uint ID;
        public uint DevAddress;
        public uint opMode;
        public string IP;
        public string MacAddress;
        public string FWVersion;
        public string BoardVersion;
        public string KernelVersion;
        public string ProductNamee;
        public string gateway;
        public string SubnetMask;
        public string ServerIP;
        public int Port;
        public int ServerPort;
        public int MaxConn;
        public int Language;
        public int cardIdBitOrder;
        public int cardIdByteOrder;
        public int cardIdFormatType;
        public int synchTime;
        public int fixedTnaIndex;
        /// <summary>
        /// A byte, where most other values here are int.
        /// </summary>
        public byte TemplateType;
        public System.DateTime DateTime;
        public bool UseServer;
        public bool useDHCP;
        /// <summary>
        /// Four false flags made at construction. maxEntry and entryLimitInterval start null, so
        /// their length is set by whoever assigns them.
        /// </summary>
        public bool[] EntranceLimit_IsActive = new bool[4];
        public int[] maxEntry;
        public int[] entryLimitInterval;
        /// <summary>
        /// Both lists start null and must be created before use.
        /// </summary>
        public List<BLN_SoundScreen> SoundScreenSettings;
        public List<BLNTNAsettings> TNAKeysSettings;
        public int FakeDetection;
        public int FastMode;
        public int Fingerprint_Timeout;
        public int ImageQuality;
        public int MatchTimeout;
        public int SecurityLevel;
        public int LED_Reserved3;
        public int LED_reserved4;
        public int autoInSchedule;
        public int autoOutSchedule;
        public int backlightMode;
        public int bypassGroupId;
        /// <summary>
        /// checksum and timestamp are only stored ints; no code here computes or checks them.
        /// </summary>
        public int checksum;
        public int commandCard;
        public int commandCardReserved;
        public int defaultAG;
        public int doorConfig;
        public int dualModeOption;
        public int entranceLimitReserved;
        public int headerReserved;
        public int hostID;
        public int identificationMode;
        public int identificationModeSchedule;
        public int inputConfig;
        public int ipReserved;
        public int isFireAlarm;
        public int isLocked;
        public int magicNo;
        public int minEntryInterval;
        public int mtuSize;
        public int numOfCommandCard;
        public int numOfEntranceLimit;
        public int opDualMode;
        public int opModePerUser;
        public int opModeSchedule;
        public int opReserved1;
        public int opReserved2;
        public int outputConfig;
        public int padding;
        public int reserved2;
        public int secureIO;
        public int serialBaudrate;
        public int serialMode;
        public int serialReserved1;
        public int serialReserved2;
        public int slaveID;
        public int slaveIDEx;
        public int slaveType;
        public int soundMode;
        public int support100BaseT;
        public int timestamp;
        public int tnaChange;
        public int tnaMode;
        public int tnaReserved;
        public int useCheckDuplicate;
        public int useServerMatching;
        public int useWiegandCardBypass;
        public int useWiegandInput;
        public int useWiegandOutput;
        public int userReserved;
        public int version;
        public int wiegandConfig;
        public int wiegandIdType;
        public int wiegandMode;
        public int wiegandReaderID;
        public int wiegandReserved;
    }

    /// <summary>The settings of a FaceStation terminal.</summary>
    public partial class FstSettingsList
    {
        /// <summary>
        /// FST_Port and FST_ServerPort are uint, whereas BioStationSettingList.BstPort is int, so
        /// copying between the two needs a cast.
        /// </summary>
        public uint FST_ID;
        public uint DevAddress;
        public uint FST_Port;
        public uint FST_ServerPort;
        public string FST_DeviceIP;
        public string FST_gateway;
        public string FST_SubnetMask;
        public string FST_ServerIP;
        public string FST_MAC;
        public string FST_FWVersion;
        public string FST_BoardVersion;
        public string FST_KernelVersion;
        public string FST_ProductNamee;
        /// <summary>
        /// Time sync and card bit order, byte order and format are bytes here; in
        /// BioStationSettingList the time sync is an int.
        /// </summary>
        public byte FST_SynvTimeWithServer;
        public byte FST_CardBitOrder;
        public byte FST_cardByteOrder;
        public byte FST_CardFormatType;
        public int FST_Language;
        public int FST_msgTimeout;
        public int FST_BackLightTimeout;
        public int rs485_NetworkMode;
        public int ApplyDeviceSettingsFlag;
        /// <summary>
        /// The bools start false, and the remaining mode, timeout and display values are raw ints
        /// at 0.
        /// </summary>
        public bool FST_DHCP;
        public bool FST_UseServer;
        public bool FST_PrivateAuthoMode;
        public bool FST_useWiegandCardBypass;
        public bool USB_PCconnect;
        public bool USB_MemConnect;
        public System.DateTime FST_MiladiDatetime;
        /// <summary>
        /// Uses the same T2TNAsettings rows as BioStationT2SettingList, and starts null.
        /// </summary>
        public List<T2TNAsettings> TNAKeysSettings;
        /// <summary>
        /// Four false flags from construction; the entry-limit arrays stay null until assigned.
        /// </summary>
        public bool[] EntranceLimit_IsActive = new bool[4];
        public int EntranceLimit_bypassGroupId;
        public int EntranceLimit_defaultAccessGroup;
        public int EntranceLimit_minEntryInterval;
        public int EntranceLimit_numOfEntranceLimit;
        public int[] EntranceLimit_entryLimitInterval;
        public int[] EntranceLimit_maxEntry;
        public int FST_MaxConnection;
        public int LanType;
        public int FST_UseDetectFace;
        public int FST_MatchingTimeOut;
        public int FST_DualSchadule;
        public int FST_Cardmode;
        public int FST_CardAuthModeSchedule;
        public int FST_FaceAuthModeSchedule;
        public int FST_IdAuthSchedule;
        public int FST_TNAmode;
        public int FST_dualModeOption;
        public int FST_BackGround;
        public int FST_TimeOut;
        public int FST_volume;
        public int FST_DateType;
        public int FST_Them;
        public int FST_DisplayDatetime;
        public int FST_UseVoice;
        public int FST_Reserved;
        public int rs232;
        public int rs485;
        /// <summary>
        /// Two TNA indexes kept as plain ints, with no link to the TNAKeysSettings list.
        /// </summary>
        public int TNA_ex_fixedTnaIndex;
        public int TNA_ex_manulTnaIndex;
    }

    /// <summary>The settings of a BioStation T2 terminal.</summary>
    public partial class BioStationT2SettingList
    {
        /// <summary>
        /// Port and ServerPort are uint, while MaxConn and LanType below are int.
        /// </summary>
        public uint DevID;
        public uint DevAddress;
        public uint Port;
        public uint ServerPort;
        public string DevIP;
        public string MAC;
        public string FWVersion;
        public string BoardVer;
        public string KernelVer;
        public string ProductName;
        public string Gateway;
        public string SubnetMask;
        public string ServerIP;
        /// <summary>
        /// The SIP text fields start null; sipPhoneNo and sipServerId below are 64-bit longs.
        /// </summary>
        public string InterPhoneConfig_sipDisplayName;
        public string InterPhoneConfig_sipServerAddress;
        public string InterPhoneConfig_sipServerPassword;
        public string InterPhoneConfig_videoIpAddress;
        /// <summary>
        /// SynchTime and the card ID order and format fields are bytes. DHCP and UseServer are
        /// bools that start false.
        /// </summary>
        public byte SynchTime;
        public byte OPModeConfig_cardIdBitOrder;
        public byte OPModeConfig_cardIdByteOrder;
        public byte OPModeConfig_cardIdFormatType;
        public bool UseServer;
        public bool DHCP;
        public System.DateTime DevDateTime;
        public int DisplayConfig_Language;
        public long InterPhoneConfig_sipPhoneNo;
        public long InterPhoneConfig_sipServerId;
        public List<T2TNAsettings> TNAKeysSettings;
        /// <summary>
        /// Four false flags from construction; the matching entry-limit arrays start null.
        /// </summary>
        public bool[] EntranceLimit_IsActive = new bool[4];
        public int EntranceLimit_bypassGroupId;
        public int EntranceLimit_defaultAccessGroup;
        public int EntranceLimit_minEntryInterval;
        public int EntranceLimit_numOfEntranceLimit;
        public int[] EntranceLimit_entryLimitInterval;
        public int[] EntranceLimit_maxEntry;
        public int MaxConn;
        public int LanType;
        public int TNA_ex_fixedTnaIndex;
        public int TNA_ex_manulTnaIndex;
        public int DisplayConfig_background;
        public int DisplayConfig_backlightTimeout;
        public int DisplayConfig_bgTheme;
        public int DisplayConfig_dateType;
        public int DisplayConfig_displayDateTime;
        public int DisplayConfig_msgTimeout;
        public int DisplayConfig_timeout;
        public int DisplayConfig_useVoice;
        public int DisplayConfig_volume;
        public int DisplayConfig_TimeType;
        public int OPModeConfig_cardAuthSchedule;
        public int OPModeConfig_cardMode;
        public int OPModeConfig_dualSchedule;
        public int OPModeConfig_fingerAuthSchedule;
        public int OPModeConfig_idAuthSchedule;
        public int OPModeConfig_matchTimeout;
        public int OPModeConfig_reserved;
        public int OPModeConfig_tnaMode;
        public int OPModeConfig_useDetectFace;
        public int OPModeConfig_usePrivateAuthMode;
        public int OPModeConfig_useServerMatching;
        /// <summary>
        /// Interphone gains, ports and type are ints with no range checks here.
        /// </summary>
        public int InterPhoneConfig_micGain;
        public int InterPhoneConfig_speakerGain;
        public int InterPhoneConfig_reserved;
        public int InterPhoneConfig_sipServerPort;
        public int InterPhoneConfig_type;
        public int InterPhoneConfig_videoPort;
        /// <summary>
        /// Fingerprint settings are stored as ints, templateType included, unlike the byte
        /// TemplateType of BioStationSettingList and BLNsettingsList.
        /// </summary>
        public int FingerPrintSettings_fastMode;
        public int FingerPrintSettings_matchTimeout;
        public int FingerPrintSettings_reserved2;
        public int FingerPrintSettings_reserved3;
        public int FingerPrintSettings_reserved4;
        public int FingerPrintSettings_reserved5;
        public int FingerPrintSettings_security;
        public int FingerPrintSettings_sensitivity;
        public int FingerPrintSettings_templateType;
        public int FingerPrintSettings_timeout;
        public int FingerPrintSettings_useFakeDetect;
        public int FingerPrintSettings_useProtection;
        public int FingerPrintSettings_userSecurity;
        public int FingerPrintSettings_viewImage;
        public int SerialConfig_reserved;
        public int SerialConfig_rs232;
        public int SerialConfig_rs485;
        /// <summary>
        /// USB values are ints here, including USBSettings_reserved, which is a byte[] in
        /// BioStationSettingList, where connectToPC is a bool.
        /// </summary>
        public int USBSettings_connectToMemory;
        public int USBSettings_connectToPC;
        public int USBSettings_reserved;
        /// <summary>
        /// The only array in this class created up front: 75 zero bytes.
        /// </summary>
        public byte[] DisplayConfig_reserved = new byte[75];
    }

    /// <summary>One TNA key of a BioStation terminal.</summary>
    public partial class BSTTNAsettings
    {
        /// <summary>
        /// Key is typed by BSTTNAkeysName, so these rows are not interchangeable with
        /// BLNTNAsettings or T2TNAsettings even though all three have the same five fields.
        /// KeyLable starts null.
        /// </summary>
        public BSTTNAkeysName Key;
        public bool IsKeyEnabled;
        public string KeyLable;
        public bool UseRelay;
        public int TimeSchadule;
    }

    /// <summary>One TNA key of a BioLite Net terminal.</summary>
    public partial class BLNTNAsettings
    {
        /// <summary>
        /// Same fields as BSTTNAsettings, keyed by BLNTNAkeysName instead.
        /// </summary>
        public BLNTNAkeysName Key;
        public bool IsKeyEnabled;
        public string KeyLable;
        public bool UseRelay;
        public int TimeSchadule;
    }

    /// <summary>One TNA key of a FaceStation or BioStation T2 terminal.</summary>
    public partial class T2TNAsettings
    {
        /// <summary>
        /// Same fields again, keyed by T2TNAkeysName, and shared by FstSettingsList and
        /// BioStationT2SettingList.
        /// </summary>
        public T2TNAkeysName Key;
        public bool IsKeyEnabled;
        public string KeyLable;
        public bool UseRelay;
        public int TimeSchadule;
    }

    /// <summary>The LED and buzzer pattern of one BioLite Net event.</summary>
    public partial class BLN_SoundScreen
    {
        public BLN_LED_Events eventID;
        /// <summary>
        /// All six lists start null and are filled separately. Nothing here keeps LEDcolor, Buzzer
        /// and the four timeout lists the same length.
        /// </summary>
        public List<BLN_Led_Colors> LEDcolor;
        public List<BLN_Sound_Frequency> Buzzer;
        public List<ushort> Buzzer_OnTimeout;
        public List<ushort> Buzzer_OffTimeout;
        public List<ushort> LED_OnTimeout;
        public List<ushort> LED_OffTimeout;
        /// <summary>
        /// The repeat counts are ints starting at 0.
        /// </summary>
        public int Led_Repeat;
        public int Buzzer_Repeat;
    }

    /// <summary>The 16 TNA keys (index 0 to 15).</summary>
    public enum BSTTNAkeysName { }

    /// <summary>
    /// Values are the underlying ints: (BLNTNAkeysName)7 cast back to int gives 7 unchanged.
    /// </summary>
    public enum BLNTNAkeysName { }

    /// <summary>
    /// Used for the Key of T2TNAsettings; casting an index such as 15 in and back returns 15.
    /// </summary>
    public enum T2TNAkeysName { }

    /// <summary>The 50 BioLite Net events, LED colours and buzzer tones (by index).</summary>
    public enum BLN_LED_Events { }

    /// <summary>
    /// Indexes held in BLN_SoundScreen.LEDcolor; any int casts in without an exception.
    /// </summary>
    public enum BLN_Led_Colors { }

    /// <summary>
    /// Indexes held in BLN_SoundScreen.Buzzer; as with the other enums here, a cast keeps the
    /// number as it is.
    /// </summary>
    public enum BLN_Sound_Frequency { }

    /// <summary>One user as a terminal lists it.</summary>
    public partial class EnrolledUser
    {
        /// <summary>
        /// This part adds ID alongside the UserID and EnrolledUserID of the other EnrolledUser
        /// part, so one object can carry all three. The counts are bytes, 0 to 255.
        /// </summary>
        public ulong ID;
        public string Name;
        public byte FingerCount;
        public byte CardCount;
        public Enums.ServerResultCode ResultCode;
    }

    /// <summary>One user as a terminal lists it, with the time of the listing.</summary>
    public partial class EnroledUser2
    {
        /// <summary>
        /// FaceCount is an int while FingerCount and CardCount are bytes. ReportTime starts at
        /// DateTime.MinValue.
        /// </summary>
        public ulong UserID;
        public uint DeviceID;
        public string Name;
        public byte FingerCount;
        public byte CardCount;
        public int FaceCount;
        public DateTime ReportTime;
    }

    /// <summary>Which groups of BioStation T2 settings to write.</summary>
    public partial class DeviceCategoriesToApplySettings
    {
        /// <summary>
        /// All eight switches start false, so a new instance selects no group until one is set.
        /// </summary>
        public bool FingerPrintSettings;
        public bool USBSettings;
        public bool SoundScreenSettings;
        public bool Entrancelimit;
        public bool TNASettings;
        public bool AuthSettings;
        public bool CardSettings;
        public bool NetworkSettings;
    }
}
