/*
 * Plain public fields for one terminal a search found: address, port, ID, version strings, name,
 * MAC and type. There is no logic, and every field starts at its type's default.
 */
using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>
    /// A device found by a search.
    /// </summary>
    public partial class DeviceSettingProperties
    {
        public string DevIP;
        public int DevPort;
        public uint DevID;
        public string DevFWver;
        public string DevProductVer;
        public string DevKernel;
        public string DevName;
        public string DevMAC;
        public Enums.DeviceType DevType;
        public bool IsActiveFirmwareUpgrade;
    }
}
