/*
 * Public fields with no constructor or logic, so each value starts at its type default: null
 * strings and KeyList, zero numbers, false flags, DateTime.MinValue dates and zero enums. A
 * ZKTDeviceSettings reaches its ZKTkey entries through KeyList, and each key can point to one
 * ZKT_AutoChange holding seven weekday times. DeviceType comes from AccessControlEnums, while
 * every other enum comes from ZKTrapper through the ZKTEnums alias, which keeps the two classes
 * named Enums apart.
 */
using System;
using System.Collections.Generic;
using AccessControlEnums;
using ZKTEnums = ZKTrapper.CommonEnums.Enums;

namespace AccessControlViewModel
{
    /// <summary>
    /// The settings of a ZK terminal as the program shows and edits them.
    /// </summary>
    public class ZKTDeviceSettings
    {
        public uint DevID;
        public string ip;
        public int port;
        /// <summary>
        /// Null until assigned, because nothing here creates the list.
        /// </summary>
        public List<ZKTkey> KeyList;
        public DateTime datetime;
        public Enums.DeviceType DeviceType;
        public string devName;
        public string faceVer;
        public string fingerprintVer;
        public string firmware;
        /// <summary>
        /// macAddress and mac are separate fields, and nothing in this class keeps them in step.
        /// </summary>
        public string macAddress;
        public string mac;
        public string platform;
        public string Producer;
        public string productTime;
        public string SerialNumber;
        public string SDKver;
        public string sensorVer;
        public int maxAdminCount;
        public int faceCount;
        public int fingerCount;
        public int oplogCount;
        public int passwordCount;
        public int recordCount;
        public int userCount;
        public int parityBit;
        public int logsMinDuration;
        public int CardOnly;
        public int WaitBeforBacktonormalStateIfNoOperation;
        public int WaitBeforBacktonormalStateIfNoResponseAfterPin;
        public int MenuTimeout;
        public int RegistrationThreshold;
        public int logAlertPercent;
        public int lockControlDuration;
        public int idleTimeToSleep;
        public byte stopBit;
        public bool is232Enable;
        public bool is485Enable;
        public bool announceIsEnable;
        public bool highSpeedComparision;
        public bool Mandatory1_1;
        public bool AlphabeticalyUserNumber;
        public bool isDaylightActive;
        public bool doorState;
        public ZKTEnums.Language language;
        public ZKTEnums.Pripherar pripherar;
        public ZKTEnums.DateTimeFormat DateTimeFormat;
        public ZKTEnums.MatchThreshold_1_1 matchThreshold_1_1;
        public ZKTEnums.MatchThreshold_1_N matchThreshold_1_N;
        public ZKTEnums.BaudRate serialBaud;
    }

    /// <summary>
    /// One short key of a ZK terminal.
    /// </summary>
    public class ZKTkey
    {
        public int id;
        public string name;
        public string description;
        public string state;
        public ZKTEnums.func func;
        /// <summary>
        /// The flag and autoChangeList are independent of each other. A false flag leaves the list
        /// as it is, and the list is null until it is set.
        /// </summary>
        public bool autoChange;
        public ZKT_AutoChange autoChangeList;
        public int stateCode;
    }

    /// <summary>
    /// The times of day a ZK short key switches itself on, per weekday.
    /// </summary>
    public class ZKT_AutoChange
    {
        public DateTime Monday;
        public DateTime Tuesday;
        public DateTime Wednesday;
        public DateTime Thursday;
        public DateTime Friday;
        public DateTime Saturday;
        public DateTime Sunday;
    }
}
