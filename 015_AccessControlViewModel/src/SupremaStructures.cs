/*
 * Holds the flat structs for log record, system information, IP, operation-mode, fingerprint,
 * display, USB, serial, TNA, I/O, relay, entrance-limit, user-header and private-info blocks. Each
 * is a self-contained value type with no methods. BSTnaEventConfig is also embedded inline by
 * BEConfigDataBLN in the terminal file, so changing it alters that larger image too.
 */
using System.Runtime.InteropServices;

namespace AccessControlViewModel.SupremaStructures
{
    // The BioStar 1 terminal structures the Suprema classes pass to the SDK through unmanaged buffers
    // (Marshal.SizeOf / StructureToPtr / PtrToStructure). Every array has the size the callers fill
    // or read; fields copied one to one to a settings class have that field's type.

    [StructLayout(LayoutKind.Sequential)]
    public struct BSLogRecord
    {
        /// <summary>
        /// A byte, a byte, a ushort and then three 4-byte fields pack without padding into 16
        /// bytes. BSLogRecordEx appends imageSlot, making 20.
        /// </summary>
        public byte eventType;
        public byte subEvent;
        public ushort tnaEvent;
        public int eventTime;
        public uint userID;
        public uint reserved2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSLogRecordEx
    {
        public byte eventType;
        public byte subEvent;
        public ushort tnaEvent;
        public int eventTime;
        public uint userID;
        public uint reserved2;
        public int imageSlot;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSSysInfoConfig
    {
        /// <summary>
        /// The five byte arrays total 128 bytes, so language is 4-aligned at 128 and reserved
        /// follows at 132, for 164 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] macAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] productName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] boardVer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] firmwareVer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] kernelVer;
        public int language;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSIPConfig
    {
        public int lanType;
        /// <summary>
        /// useDHCP takes one byte at 4, and port is padded to 8. The four 32-byte address arrays
        /// then fill 12-139. useServer at 144 is padded so that serverPort starts at 148, and the
        /// trailing byte at 152 rounds the size up to 156.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool useDHCP;
        public uint port;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] ipAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] gateway;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] subnetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] serverIP;
        public int maxConnection;
        public byte useServer;
        public uint serverPort;
        public byte syncTimeWithServer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSOPModeConfig
    {
        public int authMode;
        public int authSchedule;
        public int authScheduleEx;
        public int identificationMode;
        public int identificationSchedule;
        public int dualMode;
        public int dualSchedule;
        public int version;
        /// <summary>
        /// cardMode at 32 gets two padding bytes before useFastIDMatching at 36. The card-ID bytes
        /// at 40-42 get one before usePrivateAuthMode at 44. tnaChange at 56 gets two more before
        /// dualModeOption at 60, for 64 bytes.
        /// </summary>
        public ushort cardMode;
        public int useFastIDMatching;
        public byte cardIdFormatType;
        public byte cardIdByteOrder;
        public byte cardIdBitOrder;
        public int usePrivateAuthMode;
        public int useWiegandCardBypass;
        public int tnaMode;
        public ushort tnaChange;
        public int dualModeOption;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSFingerprintConfig
    {
        public int Security;
        public int UserSecurity;
        public int FastMode;
        public int Sensitivity;
        public int Timeout;
        public int ImageQuality;
        public int ViewImage;
        public int FreeScanDelay;
        public int UseCheckDuplicate;
        public int MatchTimeout;
        /// <summary>
        /// The only short: it sits at 40 after ten ints, and two padding bytes put templateType at
        /// 44. The struct is 52 bytes.
        /// </summary>
        public short useFakeDetect;
        public int templateType;
        public int useServerMatching;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSDisplayConfig
    {
        public int language;
        public int background;
        public int bottomInfo;
        public int timeout;
        public int volume;
        public int msgTimeout;
        public int usePrivateAuth;
        public int dateType;
        public int disableAuthResult;
        public int reserved1;
        public int reserved2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSUSBConfig
    {
        /// <summary>
        /// A one-byte bool plus seven reserved bytes keep the struct at 8 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool connectToPC;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSSerialConfig
    {
        public int rs232;
        public int rs485;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTnaEventConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] enabled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] useRelay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] eventStr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTnaEventExConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public int[] timeSchedule;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSIOConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public int[] input;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public int[] output;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSRelayConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public int[] relay;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSEntranceLimit
    {
        /// <summary>
        /// 52 bytes. In BEConfigData, defaultAG follows entranceLimitReserved, but here
        /// defaultAccessGroup comes before the arrays, so the two runs cannot be copied byte for
        /// byte.
        /// </summary>
        public int numOfEntranceLimit;
        public int minEntryInterval;
        public int bypassGroupId;
        public int defaultAccessGroup;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] maxEntry;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] entryLimitInterval;
        public int entranceLimitReserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSUserHdrEx
    {
        /// <summary>
        /// The mixed widths leave several gaps. adminLevel at 6 is followed by one padding byte,
        /// and the arrays run 16-98, so numOfFinger moves to 100. authMode, reserved, cardID and
        /// expireDateTime each start after two padding bytes, and the header is 156 bytes.
        /// </summary>
        public uint ID;
        public ushort headerVersion;
        public byte adminLevel;
        public ushort securityLevel;
        public ushort statusMask;
        public uint accessGroupMask;
        /// <summary>
        /// Odd lengths are raw byte counts, copied unchanged with no terminator added.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)] public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)] public byte[] department;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)] public byte[] password;
        public ushort numOfFinger;
        public byte duressMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public ushort[] checksum;
        public uint authMode;
        public ushort authLimitCount;
        public uint reserved;
        public ushort timedAntiPassback;
        public uint cardID;
        public byte bypassCard;
        public byte disabled;
        public uint expireDateTime;
        public uint startDateTime;
        public int customID;
        public int version;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSPrivateInfo
    {
        /// <summary>
        /// Three uints fill 0-11, department 12-44 and greetingMsg 45-109, so three padding bytes
        /// move useImage to 112. reserved ends the struct at 132 bytes.
        /// </summary>
        public uint ID;
        public uint countPerDay;
        public uint duration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)] public byte[] department;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)] public byte[] greetingMsg;
        public int useImage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] reserved;
    }
}
