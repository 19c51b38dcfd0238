// Stand-in for the BioStar 2 device SDK (namespace Suprema, library Suprema.API): the records that the SDK's calls
// read and fill. Written from what Suprema.Biostar2SDKCommonMethods reads, writes and marshals: every array has the
// size the callers copy or step over (card 34 bytes, finger 772, face 106 632, user ID 32, name 192, photo 16 384).
using System;
using System.Runtime.InteropServices;

namespace Suprema
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2SimpleDeviceInfo
    {
        public uint id;
        public ushort type;
        public byte connectionMode;
        public uint ipv4Address;
        public ushort port;
        public uint maxNumOfUser;
        public byte userNameSupported;
        public byte userPhotoSupported;
        public byte pinSupported;
        public byte cardSupported;
        public byte fingerSupported;
        public byte faceSupported;
        public byte wlanSupported;
        public byte tnaSupported;
        public byte triggerActionSupported;
        public byte wiegandSupported;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Version
    {
        public byte major;
        public byte minor;
        public byte ext;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2FactoryConfig
    {
        public uint deviceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] modelName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] macAddr;
        public BS2Version boardVer;
        public BS2Version firmwareVer;
        public BS2Version kernelVer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2IpConfig
    {
        public byte connectionMode;
        public byte useDHCP;
        public byte baseband;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] ipAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] gateway;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] subnetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] serverAddr;
        public ushort port;
        public ushort serverPort;
        public ushort mtuSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2SystemConfig
    {
        public int timezone;
        public byte syncTime;
        public byte serverSync;
        public byte deviceLocked;
        public byte useInterphone;
        public byte useUSBConnection;
        public byte secureTamper;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2DisplayConfig
    {
        public uint language;
        public byte background;
        public byte bgTheme;
        public byte volume;
        public byte dateFormat;
        public byte timeFormat;
        public byte displayDateTime;
        public byte useVoice;
        public byte homeFormation;
        public byte queryUserPhrase;
        public ushort menuTimeout;
        public ushort msgTimeout;
        public ushort backlightTimeout;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] shortcutHome;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] tnaIcon;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TNAInfo
    {
        public byte tnaMode;
        public byte tnaKey;
        public byte tnaRequired;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public uint[] tnaSchedule;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TNAExtInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 48)] public byte[] tnaLabel;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TNAConfig
    {
        public BS2TNAInfo tnaInfo;
        public BS2TNAExtInfo tnaExtInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2CardConfig
    {
        public byte byteOrder;
        public byte useWiegandFormat;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2WlanConfig
    {
        public byte enabled;
        public byte authType;
        public byte encryptionType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] essid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2WiegandConfig
    {
        public byte useWiegandBypass;
        public byte useFailCode;
        public byte failCode;
        public ushort outPulseWidth;
        public ushort outPulseInterval;
        public uint formatID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2FingerprintConfig
    {
        public byte securityLevel;
        public byte fastMode;
        public byte sensitivity;
        public byte sensorMode;
        public ushort templateFormat;
        public ushort scanTimeout;
        public byte successiveScan;
        public byte advancedEnrollment;
        public byte showImage;
        public byte lfdLevel;
        public byte checkDuplicate;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2AuthOperatorLevel
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] userID;
        public byte level;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2AuthConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public uint[] authSchedule;
        public byte authTimeout;
        public byte matchTimeout;
        public byte numOperators;
        public byte faceDetectionLevel;
        public byte useFullAccess;
        public byte usePrivateAuth;
        public byte useServerMatching;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public BS2AuthOperatorLevel[] operators;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2AuthConfigExt
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public uint[] extAuthSchedule;
        public byte authTimeout;
        public byte matchTimeout;
        public byte numOperators;
        public byte faceDetectionLevel;
        public byte globalAPBFailAction;
        public byte useFullAccess;
        public byte useGlobalAPB;
        public byte useGroupMatching;
        public byte usePrivateAuth;
        public byte useServerMatching;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public BS2AuthOperatorLevel[] operators;
    }

    /// <summary>All sections at once; configMask says which ones a get fills or a set writes (BS2ConfigMask).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Configs
    {
        public uint configMask;
        public BS2FactoryConfig factoryConfig;
        public BS2SystemConfig systemConfig;
        public BS2AuthConfig authConfig;
        public BS2DisplayConfig displayConfig;
        public BS2IpConfig ipConfig;
        public BS2TNAConfig tnaConfig;
        public BS2CardConfig cardConfig;
        public BS2FingerprintConfig fingerprintConfig;
        public BS2WiegandConfig wiegandConfig;
        public BS2WlanConfig wlanConfig;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2FaceWidth
    {
        public short min;
        public short max;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2SearchRange
    {
        public short x;
        public short width;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2FaceConfig
    {
        public byte securityLevel;
        public byte lightCondition;
        public byte enrollThreshold;
        public byte detectSensitivity;
        public ushort enrollTimeout;
        public byte lfdLevel;
        public byte quickEnrollment;
        public byte previewOption;
        public byte checkDuplicate;
        public byte operationMode;
        public byte maxRotation;
        public BS2FaceWidth faceWidth;
        public BS2SearchRange searchRange;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2FaceConfigExt
    {
        public byte thermalCheckMode;
        public byte maskCheckMode;
        public byte thermalFormat;
        public ushort thermalThresholdLow;
        public ushort thermalThresholdHigh;
        public byte maskDetectionLevel;
        public byte auditTemperature;
        public byte useRejectSound;
        public byte useOverlapThermal;
        public byte useDynamicROI;
        public byte faceCheckOrder;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2ThermalCameraROI
    {
        public ushort x;
        public ushort y;
        public ushort width;
        public ushort height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2ThermalCameraConfig
    {
        public byte distance;
        public byte emissionRate;
        public BS2ThermalCameraROI roi;
        public byte useBodyCompensation;
        public sbyte compensationTemperature;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2ResourceItem
    {
        public sbyte index;
        public IntPtr data;
        public uint dataLen;
    }

    /// <summary>A screen resource: type 0 image, 1 notice text (the callers' Enums.BS2ResourceType).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2ResourceElement
    {
        public byte type;
        public uint numResData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public BS2ResourceItem[] resData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2NumOfLevelUnion
    {
        public byte numAccessLevels;
        public byte numFloorLevels;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2LevelUnion
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public uint[] accessLevels;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public uint[] floorLevels;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2AccessGroup
    {
        public uint id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 144)] public byte[] name;
        public BS2NumOfLevelUnion numOflevelUnion;
        public BS2LevelUnion levelUnion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Door
    {
        public uint doorID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 144)] public byte[] name;
        public uint entryDeviceID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2DoorSchedule
    {
        public uint doorID;
        public uint scheduleID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2AccessLevel
    {
        public uint id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 144)] public byte[] name;
        public byte numDoorSchedules;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public BS2DoorSchedule[] doorSchedules;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2User
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] userID;
        public byte formatVersion;
        public byte flag;
        public ushort version;
        public byte numCards;
        public byte numFingers;
        public byte numFaces;
        public uint authGroupID;
        public uint faceChecksum;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserSetting
    {
        public uint startTime;
        public uint endTime;
        public byte securityLevel;
        public byte idAuthMode;
        public byte fingerAuthMode;
        public byte cardAuthMode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserSettingEx
    {
        public byte faceAuthMode;
        public byte fingerprintAuthMode;
        public byte idAuthMode;
        public byte cardAuthMode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserPhoto
    {
        public uint size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16384)] public byte[] data;
    }

    /// <summary>One user with its cards (BS2CSNCard records), fingers (BS2Fingerprint) and faces (BS2Face) behind the pointers.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserBlob
    {
        public BS2User user;
        public BS2UserSetting setting;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)] public byte[] name;
        public BS2UserPhoto photo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] pin;
        public IntPtr cardObjs;
        public IntPtr fingerObjs;
        public IntPtr faceObjs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public uint[] accessGroupId;
    }

    /// <summary>One user of a visual-face terminal: its faces are BS2FaceExWarped records behind faceExObjs.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserFaceExBlob
    {
        public BS2User user;
        public BS2UserSetting setting;
        public BS2UserSettingEx settingEx;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)] public byte[] name;
        public IntPtr user_photo_obj;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] pin;
        public IntPtr cardObjs;
        public IntPtr fingerObjs;
        public IntPtr faceObjs;
        public IntPtr faceExObjs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public uint[] accessGroupId;
    }

    /// <summary>34 bytes: type, size, then 32 data bytes (the card number big-endian at the end).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2CSNCard
    {
        public byte type;
        public byte size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] data;
    }

    /// <summary>772 bytes: index, flag, two spare bytes, then two 384-byte templates of one finger.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Fingerprint
    {
        public byte index;
        public byte flag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 768)] public byte[] data;
    }

    /// <summary>106 632 bytes: index, template count, flag, spare, image length (in a 4-byte slot), image, templates.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Face
    {
        public byte faceIndex;
        public byte numOfTemplate;
        public byte flag;
        public byte reserved;
        public ushort imageLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] reserved2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16384)] public byte[] imageData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 90240)] public byte[] templateData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TemplateEx
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 552)] public byte[] data;
        public byte isIR;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2FaceExWarped
    {
        public byte faceIndex;
        public byte numOfTemplate;
        public byte flag;
        public uint imageLen;
        public ushort irImageLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16384)] public byte[] imageData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16384)] public byte[] irImageData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public BS2TemplateEx[] templateEx;
    }

    /// <summary>One log record; dateTime in the terminal's UTC seconds, bit 0 of image set when an image log exists.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Event
    {
        public uint id;
        public uint dateTime;
        public uint deviceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] userID;
        public ushort code;
        public byte param;
        public byte image;
    }

    /// <summary>A card read by the reader; cardUnion holds a BS2CSNCard.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Card
    {
        public byte isSmartCard;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] cardUnion;
    }

    /// <summary>A time of day of a schedule period; minutes since midnight.</summary>
    public struct CSP_BS2TimeUnion
    {
        public ushort minutes;

        public DateTime ConvertTimeUnionToTime()
        {
            return DateTime.Today.AddMinutes(minutes);
        }
    }

    public struct CSP_BS2TimePeriod
    {
        public CSP_BS2TimeUnion startTime;
        public CSP_BS2TimeUnion endTime;
    }

    public struct CSP_BS2DaySchedule
    {
        public byte numPeriods;
        public CSP_BS2TimePeriod[] periods;
    }

    public struct CSP_BS2DailySchedule
    {
        public uint startDate;
        public byte numDays;
        public CSP_BS2DaySchedule[] schedule;
    }

    public struct CSP_BS2WeeklySchedule
    {
        public CSP_BS2DaySchedule[] schedule;
    }

    public struct CSP_BS2ScheduleUnion
    {
        public CSP_BS2DailySchedule daily;
        public CSP_BS2WeeklySchedule weekly;
    }

    /// <summary>An access schedule as the SDK's managed helpers give it: daily (numDays days from startDate) or weekly (Sunday first), 5 periods a day.</summary>
    public struct CSP_BS2Schedule
    {
        public uint id;
        public byte[] name;
        public byte isDaily;
        public CSP_BS2ScheduleUnion scheduleUnion;
    }
}
