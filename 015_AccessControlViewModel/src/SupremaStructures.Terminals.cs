/*
 * Declares flat value types whose marshalled byte images match the terminal memory blocks for
 * system information, whole-device configuration, display, operation-mode, fingerprint, serial,
 * USB, interphone and user-header data. None of the types has methods. With sequential layout each
 * field is placed in declaration order at the next offset aligned to its own size, ByValArray
 * fields are laid out inline, and bool fields marked U1 take one byte. Only BEConfigDataBLN nests
 * other structs: it embeds BSTnaEventConfig from the companion file along with the TNA and
 * LED/buzzer types declared here. Reordering, retyping or resizing any field shifts every later
 * offset.
 */
using System.Runtime.InteropServices;

namespace AccessControlViewModel.SupremaStructures
{
    // The structures of the BioEntry, BioLite Net, FaceStation and BioStation T2 terminals (BioStar 1 SDK),
    // marshalled the same way as those in SupremaStructures.cs.

    [StructLayout(LayoutKind.Sequential)]
    public struct BESysInfoData
    {
        /// <summary>
        /// Only bytes, so there is no padding and the image is 8 + 16 + 16 = 40 bytes.
        /// PtrToStructure returns each array at exactly its SizeConst length, and arrays built in
        /// managed code should be given the same length, since that many elements are copied
        /// inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] macAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] firmwareVer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] boardVer;
    }

    /// <summary>
    /// One flat block in which network, operation mode, fingerprint, card ID, I/O, serial, entrance
    /// limit and command card settings follow each other without nested structs. Unlike the BLN
    /// variant, it has no checksum, version or timestamp words after the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BEConfigData
    {
        public int magicNo;
        public int headerReserved;
        /// <summary>
        /// U1 makes the bool one byte, and the next uint must align to 4. So magicNo and
        /// headerReserved fill 0-7, useDHCP sits at 8, three padding bytes follow, and ipAddr
        /// starts at 12.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool useDHCP;
        /// <summary>
        /// IPv4 addresses are held here as single 32-bit values, not as the 32-byte arrays
        /// BSIPConfig uses.
        /// </summary>
        public uint ipAddr;
        public uint gateway;
        public uint subnetMask;
        public uint serverIpAddr;
        public int port;
        /// <summary>
        /// The same one-byte bool as useDHCP: port ends at 31, useServer lands at 32, and synchTime
        /// starts at 36 after three padding bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool useServer;
        public int synchTime;
        public int support100BaseT;
        public int mtuSize;
        public int ipReserved;
        public int opMode;
        public int opModeSchedule;
        public int opDoubleMode;
        public int opModePerUser;
        public int opReserved;
        public int securityLevel;
        public int fastMode;
        public int fingerReserved;
        public int timeout;
        public int matchTimeout;
        public int templateType;
        public int fakeDetection;
        public int useServerMatching;
        public int fingerReserved1;
        public int cardIdFormatType;
        public int cardIdByteOrder;
        public int cardIdBitOrder;
        public int padding;
        public int autoInSchedule;
        public int autoOutSchedule;
        public int inputConfig;
        public int outputConfig;
        public int doorConfig;
        public int secureIO;
        public int ioReserved;
        public int serialMode;
        public int serialBaudrate;
        public int serialReserved1;
        public int serialReserved2;
        public int slaveType;
        public int slaveID;
        public int slaveIDEx;
        public int hostID;
        public int numOfEntranceLimit;
        public int minEntryInterval;
        public int bypassGroupId;
        /// <summary>
        /// Four entries each, so maxEntry and entryLimitInterval take 16 bytes apiece.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] maxEntry;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] entryLimitInterval;
        public int entranceLimitReserved;
        public int defaultAG;
        public int numOfCommandCard;
        public int commandCard;
        public int commandCardReserved;
        /// <summary>
        /// A single int here, whereas BEConfigDataBLN embeds the full 2,800-byte
        /// BELedBuzzerConfigBLN in its place.
        /// </summary>
        public int ledBuzzerConfig;
        public int isLocked;
        public int reserved1;
        public int reserved2;
        public int reserved3;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BESysInfoDataBLN
    {
        /// <summary>
        /// Bytes only, so the fields run back to back: macAddr 0-7, productName 8-23, boardVer
        /// 24-39 and firmwareVer 40-55. Language is already 4-aligned at 56, giving 60 bytes.
        /// boardVer and firmwareVer come in the opposite order from BESysInfoData, so the two
        /// cannot be copied by position.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] macAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] productName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] boardVer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] firmwareVer;
        public int language;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BEOutputPatternBLN
    {
        /// <summary>
        /// One pattern is 28 bytes: repeat at 0, the three ints at 4-15, the three shorts of high
        /// at 16-21 and the three of low at 22-27. The total is already a multiple of the 4-byte
        /// alignment, so arrays of this struct have no gap between elements.
        /// </summary>
        public int repeat;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public int[] arg;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public short[] high;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public short[] low;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BELedBuzzerConfigBLN
    {
        /// <summary>
        /// Fifty patterns each way: 50 x 28 = 1,400 bytes per array and 2,800 for the struct, all
        /// of it inline wherever the struct is embedded.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public BEOutputPatternBLN[] ledPattern;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public BEOutputPatternBLN[] buzzerPattern;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BETnaEventExConfigBLN
    {
        /// <summary>
        /// 68 bytes: one index int, then sixteen schedule ints. BS2TnaEventExConfig puts
        /// manulTnaIndex between them and is 72 bytes, so the two are not interchangeable.
        /// </summary>
        public int fixedTnaIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public int[] timeSchedule;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BEConfigDataBLN
    {
        /// <summary>
        /// Extends the BEConfigData pattern with checksum, version and timestamp words, plus
        /// identification, TNA, Wiegand and display fields. It also holds three embedded structs,
        /// which are copied inline rather than referenced.
        /// </summary>
        public int magicNo;
        public int headerReserved;
        public int checksum;
        public int version;
        public int timestamp;
        /// <summary>
        /// The three extra header ints shift offsets against BEConfigData: useDHCP moves to 20 and,
        /// after padding, ipAddr to 24.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool useDHCP;
        public uint ipAddr;
        public uint gateway;
        public uint subnetMask;
        public uint serverIpAddr;
        public int port;
        [MarshalAs(UnmanagedType.U1)] public bool useServer;
        public int synchTime;
        public int support100BaseT;
        public int mtuSize;
        public int ipReserved;
        public uint opMode;
        public int opModeSchedule;
        public int opDualMode;
        public int opModePerUser;
        public int identificationMode;
        public int identificationModeSchedule;
        public int dualModeOption;
        public int opReserved1;
        public int opReserved2;
        public int tnaMode;
        public int tnaChange;
        public int tnaReserved;
        /// <summary>
        /// An inline 288-byte block (16 + 16 + 256) that starts at 112. Because it ends on a 4-byte
        /// boundary, tnaEventExConfig follows directly at 400 and runs to 467.
        /// </summary>
        public BSTnaEventConfig tnaEventConfig;
        public BETnaEventExConfigBLN tnaEventExConfig;
        public int securityLevel;
        public int fastMode;
        public int timeout;
        public int matchTimeout;
        public int templateType;
        public int fakeDetection;
        public int useServerMatching;
        public int useCheckDuplicate;
        public int imageQuality;
        public int cardIdFormatType;
        public int cardIdByteOrder;
        public int cardIdBitOrder;
        public int useWiegandCardBypass;
        public int padding;
        public int wiegandConfig;
        public int wiegandMode;
        public int wiegandIdType;
        public int wiegandReaderID;
        public int useWiegandInput;
        public int useWiegandOutput;
        public int wiegandReserved;
        public int autoInSchedule;
        public int autoOutSchedule;
        public int inputConfig;
        public int outputConfig;
        public int doorConfig;
        public int secureIO;
        public int isFireAlarm;
        public int serialMode;
        public int serialBaudrate;
        public int serialReserved1;
        public int serialReserved2;
        public int slaveType;
        public int slaveID;
        public int slaveIDEx;
        public int hostID;
        public int numOfEntranceLimit;
        public int minEntryInterval;
        public int bypassGroupId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] maxEntry;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] entryLimitInterval;
        public int entranceLimitReserved;
        public int defaultAG;
        public int numOfCommandCard;
        public int commandCard;
        public int commandCardReserved;
        public int userReserved;
        /// <summary>
        /// 2,800 bytes inline. Building this struct in managed code means creating ledPattern and
        /// buzzerPattern with 50 elements each, and giving each of the 100 patterns its arg, high
        /// and low arrays at their declared lengths.
        /// </summary>
        public BELedBuzzerConfigBLN ledBuzzerConfig;
        public int soundMode;
        public int backlightMode;
        public int isLocked;
        public int reserved2;
        public int reserved3;
        public int reserved4;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BEUserHdr
    {
        /// <summary>
        /// Packs with no padding. version through cardID fill 0-19, and the four card bytes at
        /// 20-23 keep adminLevel 4-aligned at 24. numOfFinger at 36 is followed by fingerChecksum
        /// at 38-41 and isDuress at 42-43, so disabled lands on 44.
        /// </summary>
        public int version;
        public uint userID;
        public int startTime;
        public int expiryTime;
        public uint cardID;
        public byte cardCustomID;
        public byte commandCardFlag;
        public byte cardFlag;
        public byte cardVersion;
        public int adminLevel;
        public int securityLevel;
        public uint accessGroupMask;
        public ushort numOfFinger;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public ushort[] fingerChecksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] isDuress;
        public int disabled;
        public int opMode;
        public int dualMode;
        /// <summary>
        /// Sixteen raw bytes, not a string; the marshaller copies them unchanged and adds no
        /// terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] password;
        /// <summary>
        /// Fifteen ints, 60 bytes at 72-131, fix the header's total size at 132 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)] public int[] reserved2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FSUserHdrEx
    {
        /// <summary>
        /// The five ushorts after ID end at 14, so two padding bytes come before accessGroupMask at
        /// 16. name, department and password are arrays of 16-bit units taking 96, 96 and 32 bytes,
        /// starting at 20, 116 and 212.
        /// </summary>
        public uint ID;
        public ushort headerVersion;
        public ushort adminLevel;
        public ushort securityLevel;
        public ushort statusMask;
        public ushort authMode;
        public uint accessGroupMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public ushort[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public ushort[] department;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public ushort[] password;
        public uint startDateTime;
        public uint expireDateTime;
        public uint cardID;
        public uint customID;
        public byte bypassCard;
        public byte disabled;
        public ushort numOfFaceType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public ushort[] numOfFace;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public ushort[] numOfUpdatedFace;
        /// <summary>
        /// faceLen's 125 ushorts end at 533, so two padding bytes push faceChecksum to 536.
        /// faceStillcutLen likewise moves from 1061 to 1064, and the header totals 1,124 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 125)] public ushort[] faceLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 125)] public uint[] faceChecksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public ushort[] faceTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public byte[] faceUpdatedIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public int[] faceStillcutLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public uint[] reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FSDisplayConfig
    {
        /// <summary>
        /// language is one byte followed by three padding bytes, so background sits at 4. The two
        /// shorts at 20 and 22 pack together, which leaves dateType 4-aligned at 24.
        /// </summary>
        public byte language;
        public int background;
        public int bgTheme;
        public int timeout;
        public int volume;
        public short msgTimeout;
        public short backlightTimeout;
        public int dateType;
        public int displayDateTime;
        public int useVoice;
        public int reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FSOPModeConfig
    {
        /// <summary>
        /// Nine ints fill 0-35 and the five trailing bytes 36-40. Marshal.SizeOf rounds the struct
        /// up to its 4-byte alignment, giving 44 bytes.
        /// </summary>
        public int cardMode;
        public int cardAuthSchedule;
        public int faceAuthSchedule;
        public int idAuthSchedule;
        public int dualSchedule;
        public int dualModeOption;
        public int tnaMode;
        public int useDetectFace;
        public int matchTimeout;
        public byte usePrivateAuthMode;
        public byte useWiegandCardBypass;
        public byte cardIdFormatType;
        public byte cardIdByteOrder;
        public byte cardIdBitOrder;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FSSerialConfig
    {
        /// <summary>
        /// Two ints, 8 bytes; BS2SerialConfig adds a reserved int and is 12.
        /// </summary>
        public int rs232;
        public int rs485;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2485NetworkConfig
    {
        /// <summary>
        /// A single ushort: 2 bytes, with 2-byte alignment.
        /// </summary>
        public ushort deviceType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FSUSBConfig
    {
        /// <summary>
        /// Two bytes in all, unlike BS2USBConfig, where each flag is a 4-byte int and the struct is
        /// 12 bytes.
        /// </summary>
        public byte connectToPC;
        public byte connectToMemory;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TnaEventConfig
    {
        /// <summary>
        /// The same 288-byte, byte-only layout as BSTnaEventConfig: two 16-byte arrays, then a
        /// 256-byte array, with no padding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] enabled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] useRelay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] eventStr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TnaEventExConfig
    {
        /// <summary>
        /// manulTnaIndex sits at 4, which moves timeSchedule to 8-71.
        /// </summary>
        public int fixedTnaIndex;
        public int manulTnaIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public int[] timeSchedule;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2DisplayConfig
    {
        /// <summary>
        /// After the one-byte language and three padding bytes, ten ints occupy 4-43. Here
        /// msgTimeout and backlightTimeout are ints, not the shorts of FSDisplayConfig. reserved
        /// fills 44-118, and the size rounds up to 120.
        /// </summary>
        public byte language;
        public int background;
        public int bgTheme;
        public int timeout;
        public int volume;
        public int msgTimeout;
        public int backlightTimeout;
        public int dateType;
        public int timeFormat;
        public int displayDateTime;
        public int useVoice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 75)] public byte[] reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2OPModeConfig
    {
        /// <summary>
        /// Ten ints fill 0-39 and the three card-ID bytes 40-42. One padding byte aligns reserved
        /// to 44, and the struct is 48 bytes.
        /// </summary>
        public int cardMode;
        public int fingerAuthSchedule;
        public int cardAuthSchedule;
        public int idAuthSchedule;
        public int dualSchedule;
        public int tnaMode;
        public int useDetectFace;
        public int usePrivateAuthMode;
        public int useServerMatching;
        public int matchTimeout;
        public byte cardIdFormatType;
        public byte cardIdByteOrder;
        public byte cardIdBitOrder;
        public int reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2FingerprintConfig
    {
        /// <summary>
        /// Fourteen ints with no gaps, 56 bytes.
        /// </summary>
        public int security;
        public int userSecurity;
        public int fastMode;
        public int sensitivity;
        public int timeout;
        public int matchTimeout;
        public int templateType;
        public int viewImage;
        public int useFakeDetect;
        public int useProtection;
        public int reserved2;
        public int reserved3;
        public int reserved4;
        public int reserved5;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2SerialConfig
    {
        public int rs232;
        public int rs485;
        public int reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2USBConfig
    {
        public int connectToPC;
        public int connectToMemory;
        public int reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2InterphoneConfig
    {
        /// <summary>
        /// The ints and 32-byte arrays need no padding, because each array length is a multiple of
        /// 4. sipServerPort sits at 108 and videoPort at 208, for 216 bytes in all. The arrays are
        /// raw bytes, with no encoding applied by the marshaller.
        /// </summary>
        public int type;
        public int micGain;
        public int speakerGain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] sipDisplayName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] sipPhoneNo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] sipServerAddress;
        public int sipServerPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] sipServerId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] sipServerPassword;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] videoIpAddress;
        public int videoPort;
        public int reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserHdr
    {
        /// <summary>
        /// Matches FSUserHdrEx for its first 262 bytes, including the two padding bytes before
        /// accessGroupMask, and then diverges. numOfFinger at 262 and numOfFace at 264 leave
        /// fingerChecksum needing two padding bytes to start at 268. The header ends at exactly 512
        /// bytes.
        /// </summary>
        public uint ID;
        public ushort headerVersion;
        public ushort adminLevel;
        public ushort securityLevel;
        public ushort statusMask;
        public ushort authMode;
        public uint accessGroupMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public ushort[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public ushort[] department;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public ushort[] password;
        public uint startDateTime;
        public uint expireDateTime;
        public uint cardID;
        public uint customID;
        public byte bypassCard;
        public byte disabled;
        public ushort numOfFinger;
        public ushort numOfFace;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public uint[] fingerChecksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public uint[] faceChecksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] fingerType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] duress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] reserved1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)] public uint[] reserved2;
    }
}
