/*
 * Property-only data types for one terminal and its access rules, with no logic of their own.
 * Suprema2DeviceAllSettings gathers a terminal's network, display, face, finger, thermal, Wi-Fi
 * and TNA values, and holds the access tables. In those tables, groups list level IDs, levels list
 * schedule IDs, and schedules hold daily or weekly Suprema2TimeSlot periods. These links are plain
 * uint values, not object references, so whoever fills the lists keeps them matching. In
 * Suprema2DeviceAllSettings the collections, nested objects, strings and fixed byte arrays all get
 * initializers, while the smaller classes mostly start with null strings and lists.
 */
using System;
using System.Collections.Generic;
using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>
    /// Every setting of one BioStar 2 terminal, read and written by Suprema.Biostar2SDKCommonMethods; the members carry the
    /// terminal's own field types, since values are copied both ways.
    /// </summary>
    public class Suprema2DeviceAllSettings
    {
        /// <summary>
        /// type uses Enums.DeviceType here, whereas Suprema2BasicDeviceInfo keeps its type as a raw
        /// ushort, so moving a value between them needs a cast.
        /// </summary>
        public uint ID { get; set; }
        public Enums.DeviceType type { get; set; }
        /// <summary>
        /// All three lists start empty, and their entries are matched to each other only through
        /// their uint ID values.
        /// </summary>
        public List<Suprema2AccessGroup> AG { get; set; } = new List<Suprema2AccessGroup>();
        public List<Suprema2AccessLevel> AL { get; set; } = new List<Suprema2AccessLevel>();
        public List<Suprema2AccessSchedule> AS { get; set; } = new List<Suprema2AccessSchedule>();
        /// <summary>
        /// Every string starts as "" rather than null, so comparisons and concatenation work on a
        /// new instance. DateTime below starts at DateTime.MinValue.
        /// </summary>
        public string BoardVer { get; set; } = "";
        public string FWver { get; set; } = "";
        public string Kernel { get; set; } = "";
        public string MAC { get; set; } = "";
        public string Name { get; set; } = "";
        public string IP { get; set; } = "";
        public string serverIP { get; set; } = "";
        public string subNet { get; set; } = "";
        public string gateWay { get; set; } = "";
        public string ipv4Address { get; set; } = "";
        public string Wlan_essid { get; set; } = "";
        /// <summary>
        /// Plain ints with no range checks; a new instance holds 0 in each.
        /// </summary>
        public int Brightness { get; set; }
        public int MotionSensor { get; set; }
        public int EnrollTimeOut { get; set; }
        public int timezone { get; set; }
        public DateTime DateTime { get; set; }
        public bool DynamicROI { get; set; }
        public bool IsLFDsupported { get; set; }
        public bool IsUSBsupported { get; set; }
        /// <summary>
        /// The five nested settings objects are created here, so a caller can write
        /// F2authSchedule.FaceOnly = 2 at once without allocating the holder first.
        /// </summary>
        public F2AuthMode F2authSchedule { get; set; } = new F2AuthMode();
        public Biostation2AuthMode authSchedule { get; set; } = new Biostation2AuthMode();
        public BS2FaceWidth Face_faceWidth { get; set; } = new BS2FaceWidth();
        public BS2SearchRange Face_searchRange { get; set; } = new BS2SearchRange();
        public BS2ThermalCameraROI bS2ThermalCameraROI { get; set; } = new BS2ThermalCameraROI();
        /// <summary>
        /// Both lists start empty. numOperators below is a separate byte that this class never
        /// syncs with operators.Count.
        /// </summary>
        public List<Biostation2TNAkeyInfo> TNA { get; set; } = new List<Biostation2TNAkeyInfo>();
        public List<Biostation2Operator> operators { get; set; } = new List<Biostation2Operator>();
        /// <summary>
        /// Unassigned, these enums hold 0, which is Wlan_authType.Open and
        /// Wlan_encryptionType.None.
        /// </summary>
        public Wlan_authType Wlan_authType { get; set; }
        public Wlan_encryptionType Wlan_encryptionType { get; set; }
        /// <summary>
        /// Ports are ushort, so only 0 to 65535 fit. An unchecked cast from int wraps, so 70000
        /// becomes 70000 - 65536 = 4464.
        /// </summary>
        public ushort Port { get; set; }
        public ushort ServerPort { get; set; }
        public ushort backlightTimeout { get; set; }
        public ushort menuTimeout { get; set; }
        public ushort msgTimeout { get; set; }
        public ushort mtuSize { get; set; }
        public ushort outPulseInterval { get; set; }
        public ushort outPulseWidth { get; set; }
        public ushort scanTimeout { get; set; }
        public ushort templateFormat { get; set; }
        public ushort thermalThresholdHigh { get; set; }
        public ushort thermalThresholdLow { get; set; }
        /// <summary>
        /// Unsigned 32-bit values, so Wiegand_formatID, language and maxNumOfUser cannot hold a
        /// negative.
        /// </summary>
        public uint Wiegand_formatID { get; set; }
        public uint language { get; set; }
        public uint maxNumOfUser { get; set; }
        /// <summary>
        /// The only signed byte here: sbyte covers -128 to 127, so a value below zero stays
        /// representable.
        /// </summary>
        public sbyte compensationTemperature { get; set; }
        /// <summary>
        /// Created at 32, 8 and 16 bytes, all zero. The setters are public, so an assignment can
        /// replace them with arrays of another length.
        /// </summary>
        public byte[] reserved { get; set; } = new byte[32];
        public byte[] shortcutHome { get; set; } = new byte[8];
        public byte[] tnaIcon { get; set; } = new byte[16];
        /// <summary>
        /// Each byte setting starts at 0 and holds 0 to 255, with no validation here.
        /// </summary>
        public byte ByteOrder { get; set; }
        public byte useWiegandFormat { get; set; }
        public byte Face_CheckDuplivate { get; set; }
        public byte Face_enrollThreshold { get; set; }
        public byte Face_lfdLevel { get; set; }
        public byte Face_maxRotation { get; set; }
        public byte Face_operationMode { get; set; }
        public byte Face_previewOption { get; set; }
        public byte Face_quickEnrollment { get; set; }
        public byte Finger_CheckDuplicate { get; set; }
        public byte SecureTamper { get; set; }
        public byte TNAkey { get; set; }
        public byte TNAmode { get; set; }
        public byte TNArequired { get; set; }
        public byte Wlan_Enabled { get; set; }
        public byte advancedEnrollment { get; set; }
        public byte auditTemperature { get; set; }
        public byte authTimeout { get; set; }
        public byte background { get; set; }
        public byte baseband { get; set; }
        public byte bgTheme { get; set; }
        public byte cardSupported { get; set; }
        public byte connectionMode { get; set; }
        public byte dateFormat { get; set; }
        public byte deviceLocked { get; set; }
        public byte displayDateTime { get; set; }
        public byte distance { get; set; }
        public byte emissionRate { get; set; }
        public byte faceCheckOrder { get; set; }
        public byte faceDetectionLevel { get; set; }
        public byte faceSupported { get; set; }
        public byte failCode { get; set; }
        public byte fastMode { get; set; }
        public byte fingerSupported { get; set; }
        public byte globalAPBFailAction { get; set; }
        public byte homeFormation { get; set; }
        public byte lfdLevel { get; set; }
        public byte maskCheckMode { get; set; }
        public byte maskDetectionLevel { get; set; }
        public byte matchTimeout { get; set; }
        /// <summary>
        /// A byte count, so at most 255 operators can be stated even if the operators list grows
        /// larger.
        /// </summary>
        public byte numOperators { get; set; }
        public byte pinSupported { get; set; }
        public byte queryUserPhrase { get; set; }
        public byte securityLevel_Face { get; set; }
        public byte securityLevel_Finger { get; set; }
        public byte sensitivity { get; set; }
        public byte sensorMode { get; set; }
        public byte serverSync { get; set; }
        public byte showImage { get; set; }
        public byte successiveScan { get; set; }
        public byte syncTime { get; set; }
        public byte thermalCheckMode { get; set; }
        public byte thermalFormat { get; set; }
        public byte timeFormat { get; set; }
        public byte tnaSupported { get; set; }
        public byte triggerActionSupported { get; set; }
        public byte useBodyCompensation { get; set; }
        public byte useDHCP { get; set; }
        public byte useFailCode { get; set; }
        public byte useFullAccess { get; set; }
        public byte useGlobalAPB { get; set; }
        public byte useGroupMatching { get; set; }
        public byte useInterphone { get; set; }
        public byte useOverlapThermal { get; set; }
        public byte usePrivateAuth { get; set; }
        public byte useRejectSound { get; set; }
        public byte useServerMatching { get; set; }
        public byte useUSBConnection { get; set; }
        public byte useVoice { get; set; }
        public byte useWiegandBypass { get; set; }
        public byte userNameSupported { get; set; }
        public byte userPhotoSupported { get; set; }
        public byte volume { get; set; }
        public byte wiegandSupported { get; set; }
        public byte wlanSupported { get; set; }
    }

    /// <summary>The basic info of a BioStar 2 terminal.</summary>
    public class Suprema2BasicDeviceInfo
    {
        /// <summary>
        /// This class has no initializers, so ipv4Address is null on a new instance, unlike the ""
        /// default in Suprema2DeviceAllSettings.
        /// </summary>
        public uint DevID { get; set; }
        public uint maxNumOfUser { get; set; }
        public string ipv4Address { get; set; }
        public ushort port { get; set; }
        public ushort type { get; set; }
        public byte cardSupported { get; set; }
        public byte connectionMode { get; set; }
        public byte faceSupported { get; set; }
        public byte fingerSupported { get; set; }
        public byte pinSupported { get; set; }
        public byte tnaSupported { get; set; }
        public byte triggerActionSupported { get; set; }
        public byte userNameSupported { get; set; }
        public byte userPhotoSupported { get; set; }
        public byte wiegandSupported { get; set; }
        public byte wlanSupported { get; set; }
    }

    /// <summary>The 16 time-and-attendance keys of a terminal, by index.</summary>
    public enum Biostation2TNAkeys
    {
        /// <summary>
        /// Values follow declaration order from 0: F1 is 0, F4 is 3, Key1 is 4, Key9 is 12, Key0 is
        /// 13, KeyStar is 14 and KeySharp is 15.
        /// </summary>
        F1, F2, F3, F4, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9, Key0, KeyStar, KeySharp
    }

    /// <summary>
    /// KeyID is an int, and KeyName and KeyLabel start null. Nothing here ties KeyID to the
    /// Biostation2TNAkeys range 0 to 15.
    /// </summary>
    public class Biostation2TNAkeyInfo
    {
        public int KeyID { get; set; }
        public string KeyName { get; set; }
        public string KeyLabel { get; set; }
        public uint Schadule { get; set; }
    }

    /// <summary>
    /// One operator: a 64-bit user ID and a byte level, both 0 until set.
    /// </summary>
    public class Biostation2Operator
    {
        public ulong OperatorUserID { get; set; }
        public byte OperatorLevel { get; set; }
    }

    /// <summary>The schedule of each authentication mode (authSchedule[0..10] of the terminal).</summary>
    public class Biostation2AuthMode
    {
        /// <summary>
        /// Eleven uint schedule values, each 0 on a new instance.
        /// </summary>
        public uint FingerOnly { get; set; }
        public uint FINGER_And_Pin { get; set; }
        public uint CardOnly { get; set; }
        public uint Card_And_Finger { get; set; }
        public uint Card_And_Pin { get; set; }
        public uint Card_And_Finger_Or_Pin { get; set; }
        public uint Card_And_Finger_And_Pin { get; set; }
        public uint ID_And_Finger { get; set; }
        public uint ID_And_Pin { get; set; }
        public uint ID_And_Finger_Or_Pin { get; set; }
        public uint ID_And_Finger_And_Pin { get; set; }
    }

    /// <summary>The schedule of each authentication mode of a visual-face terminal (extAuthSchedule 11..28 and 34..49).</summary>
    public class F2AuthMode
    {
        /// <summary>
        /// There are 34 uint properties, matching the 18 slots of 11..28 plus the 16 of 34..49 one
        /// for one. FingerOnly and CardOnly here are separate from the properties of the same names
        /// in Biostation2AuthMode.
        /// </summary>
        public uint FaceOnly { get; set; }
        public uint Face_And_Finger { get; set; }
        public uint Face_And_Pin { get; set; }
        public uint Face_And_Finger_Or_Pin { get; set; }
        public uint Face_And_Finger_And_Pin { get; set; }
        public uint FingerOnly { get; set; }
        public uint Finger_And_Face { get; set; }
        public uint Finger_And_Pin { get; set; }
        public uint Finger_And_Face_Or_Pin { get; set; }
        public uint Finger_And_Face_And_Pin { get; set; }
        public uint CardOnly { get; set; }
        public uint Card_And_Face { get; set; }
        public uint Card_And_Finer { get; set; }
        public uint Card_And_Pin { get; set; }
        public uint Card_And_Face_Or_Finger { get; set; }
        public uint Card_And_Face_Or_Pin { get; set; }
        public uint Card_And_Finger_Or_Pin { get; set; }
        public uint Card_And_Face_Or_Finger_Or_Pin { get; set; }
        public uint Card_And_Face_And_Finger_Or_Pin { get; set; }
        public uint Card_And_Finger_And_Face_Or_Pin { get; set; }
        public uint ID_And_Face { get; set; }
        public uint ID_And_Finger { get; set; }
        public uint ID_And_Pin { get; set; }
        public uint ID_And_Face_Or_Finger { get; set; }
        public uint ID_And_Face_Or_Pin { get; set; }
        public uint ID_And_Finger_Or_Pin { get; set; }
        public uint ID_And_Face_Or_Finger_Or_Pin { get; set; }
        public uint ID_And_Face_And_Finger { get; set; }
        public uint ID_And_Face_And_Pin { get; set; }
        public uint ID_And_Finger_And_Face { get; set; }
        public uint ID_And_Finger_And_Pin { get; set; }
        public uint ID_And_Finger_Or_Face_And_Pin { get; set; }
        public uint ID_And_Face_And_Finger_Or_Pin { get; set; }
        public uint ID_And_Finger_And_Face_Or_Pin { get; set; }
    }

    /// <summary>
    /// Signed int bounds, each 0 until set.
    /// </summary>
    public class BS2FaceWidth
    {
        public int min { get; set; }
        public int max { get; set; }
    }

    /// <summary>
    /// Signed width and x offset, both starting at 0.
    /// </summary>
    public class BS2SearchRange
    {
        public int width { get; set; }
        public int x { get; set; }
    }

    /// <summary>
    /// Four ushort values, 0 to 65535 each, all 0 on a new instance.
    /// </summary>
    public class BS2ThermalCameraROI
    {
        public ushort height { get; set; }
        public ushort width { get; set; }
        public ushort x { get; set; }
        public ushort y { get; set; }
    }

    /// <summary>
    /// Explicit values 0 to 3, so reordering the members would not change the stored numbers.
    /// Casting 7 to this enum gives an undefined value without an exception.
    /// </summary>
    public enum Wlan_authType
    {
        Open = 0,
        Shared = 1,
        WPA_PSK = 2,
        WPA2_PSK = 3
    }

    /// <summary>
    /// Explicit values 0 to 4; an int cast in, such as (Wlan_encryptionType)2, yields TKIP_AES.
    /// </summary>
    public enum Wlan_encryptionType
    {
        None = 0,
        WEP = 1,
        TKIP_AES = 2,
        AES = 3,
        TKIP = 4
    }

    /// <summary>
    /// Both ID lists start empty and Name starts null. IDs sit in the lists in whatever order the
    /// caller adds them.
    /// </summary>
    public class Suprema2AccessGroup
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public List<uint> AccessLevels { get; set; } = new List<uint>();
        public List<uint> FloorLevels { get; set; } = new List<uint>();
    }

    /// <summary>
    /// Schedules starts empty and holds schedule IDs as plain uints.
    /// </summary>
    public class Suprema2AccessLevel
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public List<uint> Schedules { get; set; } = new List<uint>();
    }

    /// <summary>A daily schedule (one time slot a day from StartDate) or a weekly one.</summary>
    public class Suprema2AccessSchedule
    {
        /// <summary>
        /// Neither DailyDetail nor WeeklyDetail is created here, so both are null until set.
        /// IsDaily is not checked against which one holds data.
        /// </summary>
        public uint ID { get; set; }
        public bool IsDaily { get; set; }
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
        public List<Suprema2TimeSlot> DailyDetail { get; set; }
        public Suprema2WeeklyAccessSchedule WeeklyDetail { get; set; }
    }

    /// <summary>Up to five "HH:mm" periods of a day.</summary>
    public class Suprema2TimeSlot
    {
        /// <summary>
        /// Ten strings in five From/To pairs, all null until set. They are text, so no time parsing
        /// or From-before-To check happens here.
        /// </summary>
        public string From1 { get; set; }
        public string To1 { get; set; }
        public string From2 { get; set; }
        public string To2 { get; set; }
        public string From3 { get; set; }
        public string To3 { get; set; }
        public string From4 { get; set; }
        public string To4 { get; set; }
        public string From5 { get; set; }
        public string To5 { get; set; }
    }

    public class Suprema2WeeklyAccessSchedule
    {
        /// <summary>
        /// Seven day slots, each null until assigned; a day left null has no Suprema2TimeSlot
        /// object at all.
        /// </summary>
        public Suprema2TimeSlot Sunday { get; set; }
        public Suprema2TimeSlot Monday { get; set; }
        public Suprema2TimeSlot Tuesday { get; set; }
        public Suprema2TimeSlot Wednesday { get; set; }
        public Suprema2TimeSlot Thirsday { get; set; }
        public Suprema2TimeSlot Friday { get; set; }
        public Suprema2TimeSlot Saturday { get; set; }
    }

    /// <summary>The access groups of one user on a terminal.</summary>
    public class Suprema2UserAccessGroups
    {
        /// <summary>
        /// A ulong user ID with a list of uint group IDs that starts empty.
        /// </summary>
        public ulong ID { get; set; }
        public List<uint> AccessGroups { get; set; } = new List<uint>();
    }

    /// <summary>A card user to put on a terminal (or give a reserved access group), with its result.</summary>
    public class UserDevice
    {
        /// <summary>
        /// CardCustomID is an int here while Card.Card_CustomID is a uint, so copying between them
        /// needs a cast. ResultCode starts at the enum's zero value and ResultString at null.
        /// </summary>
        public uint DeviceID { get; set; }
        public string Name { get; set; }
        public ulong UserID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public ulong CardID { get; set; }
        public int CardCustomID { get; set; }
        public Enums.ServerResultCode ResultCode { get; set; }
        public string ResultString { get; set; }
    }
}
