using System;
using System.Collections.Generic;

namespace AccessControlViewModel
{
    /// <summary>
    /// The settings read from a Z84 (FP7000) terminal: its device row, clock, version, card limits and black list.
    /// </summary>
    public class Z84SettingList
    {
        public string DevicePlace;
        public int Port;
        public byte DevID;
        public string DevIP;
        public byte Protocol;
        public DateTime DeviceDateTime;
        public string DeviceVersion;
        public List<string> CardLimitsFrom = new List<string>();
        public List<string> CardLimitsTo = new List<string>();
        public List<string> BlackListUsers = new List<string>();
    }
}
