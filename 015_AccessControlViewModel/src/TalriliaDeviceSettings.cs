/*
 * Plain data holders with no behaviour of their own. The twelve get-only values of
 * TalriliaDeviceSettings can be set only by its constructor and stay fixed afterwards. Every
 * settable property starts at its type default until a caller assigns it: null for strings and
 * DepartmentsList, zero for numbers and enums, false for flags and DateTime.MinValue for DateTime.
 * TalriliaFkeyTzone is a separate mutable record of two times and a label number, with no link to
 * a settings object.
 */
using System;
using System.Collections.Generic;
using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>
    /// A Talrilia terminal's settings as the program shows and sends them: what the terminal reports (counters,
    /// identity) through the constructor, what can be changed through the settable properties.
    /// </summary>
    public class TalriliaDeviceSettings
    {
        /// <summary>
        /// Stores every argument as given, with no null, range or sign checks, so a negative count
        /// or a null serial number is kept as it is. The arguments follow the order of the
        /// read-only properties below.
        /// </summary>
        public TalriliaDeviceSettings(uint id, string productCode, string serialNumber, int backupNumber, Enums.DeviceType deviceModel,
            int userCount, int fingerCount, int passwordCount, int sysLogCount, int trafficLogCount, int cardCount, int faceCount)
        {
            ID = id;
            ProductCode = productCode;
            SerialNumber = serialNumber;
            BackupNumber = backupNumber;
            DeviceModel = deviceModel;
            UserCount = userCount;
            FingerCount = fingerCount;
            PasswordCount = passwordCount;
            SysLogCount = sysLogCount;
            TrafficLogCount = trafficLogCount;
            CardCount = cardCount;
            FaceCount = faceCount;
        }

        public uint ID { get; }
        public string ProductCode { get; }
        public string SerialNumber { get; }
        public int BackupNumber { get; }
        public Enums.DeviceType DeviceModel { get; }
        public int UserCount { get; }
        public int FingerCount { get; }
        public int PasswordCount { get; }
        public int SysLogCount { get; }
        public int TrafficLogCount { get; }
        public int CardCount { get; }
        public int FaceCount { get; }

        public string IP { get; set; }
        public int Port { get; set; }
        public int ConnectionPassword { get; set; }
        public Enums.TalriliaManagerMaxCount ManagerMaxCount { get; set; }
        public Enums.TalriliaLanguage Language { get; set; }
        public bool AutoPowerOff { get; set; }
        public DateTime DateTime { get; set; }
        public string CompanyName { get; set; }
        public string CompanyName1 { get; set; }
        /// <summary>
        /// Null until assigned, because the class never creates the list, so a caller must set it
        /// before adding departments.
        /// </summary>
        public List<string> DepartmentsList { get; set; }
        public Enums.TalriliaRelayTimeOut RelayTimeOut { get; set; }
        /// <summary>
        /// A settable threshold, separate from the read-only TrafficLogCount that the constructor
        /// fixes; nothing here compares the two.
        /// </summary>
        public int TrafficLogCountWarning { get; set; }
        public int MinTwoTrafficDuration { get; set; }
        public int AutoSleepTime { get; set; }
        public bool UseFailedLog { get; set; }
        public Enums.TalriliaPhotoSettings PhotoSettings { get; set; }
        public Enums.TalriliaSerialBaudRate SerialBaudRate { get; set; }
        public Enums.TalriliaSerialParity SerialParity { get; set; }
        public Enums.TalriliaDateSeperator DateSeperator { get; set; }
        public Enums.TalriliaVerificationMode VerificationMode { get; set; }
        public Enums.TalriliaDoorControllingMode DoorControllingMode { get; set; }
        public Enums.TalriliaDoorSensorType DoorSensorType { get; set; }
        public int DoorOpenTimeOut { get; set; }
        public bool AntiPassBackEnabled { get; set; }
        public int SystemLogCountWarning { get; set; }
    }

    /// <summary>One function key's time zone on a Talrilia terminal: the key LabelID is in force From .. To each day.</summary>
    public class TalriliaFkeyTzone
    {
        /// <summary>
        /// Nothing checks that From comes before To or that both fall within one day, and a
        /// TimeSpan can be negative or longer than 24 hours.
        /// </summary>
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
        public int LabelID { get; set; }
    }
}
