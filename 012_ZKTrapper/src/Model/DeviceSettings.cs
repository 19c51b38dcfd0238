/*
 * Holds a device's identity, capacity counts, network and serial settings, matching thresholds,
 * display and timing options, and its key list in one mutable object. Every member is an
 * auto-property with no validation, so callers fill and read it freely. Enum members start at each
 * enum's first value, and reference members start at null until set.
 */
using ZKTrapper.CommonEnums;

namespace ZKTrapper.Model
{
    public class DeviceSettings
    {
        public string devName
        { set; get; }
        public string fw
        { set; get; }
        public string platform
        { set; get; }
        public string sn
        { set; get; }
        public string Producer
        { set; get; }
        public string SDKver
        { set; get; }
        public string fpVer
        { set; get; }
        public string faceVer
        { set; get; }
        public string sensorVer
        { set; get; }
        public string productTime
        { set; get; }
        public string ip
        { set; get; }
        public int port
        { set; get; }
        public string mac
        { set; get; }
        public int maxAdminCount
        { set; get; }
        public int userCount
        { set; get; }
        public int fpCount
        { set; get; }
        public int recordCount
        { set; get; }
        public int DevID
        { set; get; }
        public int pwdCount
        { set; get; }
        public int oplogCount
        { set; get; }
        public int faceCount
        { set; get; }
        /// <summary>
        /// Defaults to ZMM, the first DeviceType member, when never assigned, so an unset type
        /// reads differently from unknown.
        /// </summary>
        public Enums.DeviceType DeviceType
        { set; get; }
        public Enums.Language language
        { set; get; }
        public int idleTimeToSleep
        { set; get; }
        public int lockControlDuration
        { set; get; }
        public int logAlertPercent
        { set; get; }
        public int logsMinDuration
        { set; get; }
        /// <summary>
        /// If never assigned, this holds DateTime.MinValue rather than any device time.
        /// </summary>
        public System.DateTime datetime
        { set; get; }
        /// <summary>
        /// Defaults to _1200, whose stored integer is 0, not 1200.
        /// </summary>
        public Enums.BaudRate serialBaud
        { set; get; }
        public int parityBit
        { set; get; }
        public bool ColorLCD
        { set; get; }
        /// <summary>
        /// Being a byte, it holds 0 to 255 with no further range check.
        /// </summary>
        public byte stopBit
        { set; get; }
        public bool is232Enable
        { set; get; }
        public bool is485Enable
        { set; get; }
        public Enums.MatchThreshold_1_1 matchThreshold_1_1
        { set; get; }
        public Enums.MatchThreshold_1_N matchThreshold_1_N
        { set; get; }
        public bool announceIsEnable
        { set; get; }
        public bool highSpeedComparision
        { set; get; }
        public int RegistrationThreshold
        { set; get; }
        public int CardOnly
        { set; get; }
        public int WaitBeforBacktonormalStateIfNoOperation
        { set; get; }
        public int WaitBeforBacktonormalStateIfNoResponseAfterPin
        { set; get; }
        public int MenuTimeout
        { set; get; }
        public Enums.DateTimeFormat DateTimeFormat
        { set; get; }
        public bool Mandatory1_1
        { set; get; }
        public bool AlphabeticalyUserNumber
        { set; get; }
        /// <summary>
        /// Defaults to RFnotSupport, the first Pripherar member.
        /// </summary>
        public Enums.Pripherar pripherar
        { set; get; }
        public bool isDaylightActive
        { set; get; }
        public bool doorState
        { set; get; }
        /// <summary>
        /// Null until assigned, so code that adds keys must create the list first.
        /// </summary>
        public System.Collections.Generic.List<key> KeyList
        { set; get; }
    }
}
