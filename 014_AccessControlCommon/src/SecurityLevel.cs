using AccessControlEnums;

namespace AccessControlCommon
{
    /// <summary>
    /// A user's security level in the program (0 = the terminal's default, 1 lowest to 5 highest) and on a terminal:
    /// BioStation, BioEntry and BioLite Net keep it as 259 + level, the other terminals as the level itself.
    /// </summary>
    public static class SecurityLevel
    {
        const int BioStationBase = 259;

        public static ushort GetCommonSecurityLevel(Enums.DeviceType DeviceType, int DeviceLevel)
        {
            if (UsesBase(DeviceType) && DeviceLevel > BioStationBase)
            {
                return (ushort)(DeviceLevel - BioStationBase);
            }
            return (ushort)(DeviceLevel > 0 && DeviceLevel <= 5 ? DeviceLevel : 0);
        }

        public static int GetDevicePrivateSecurityLevelFromCommon(Enums.DeviceType DeviceType, int CommonLevel)
        {
            if (CommonLevel <= 0 || CommonLevel > 5)
            {
                return 0;
            }
            return UsesBase(DeviceType) ? BioStationBase + CommonLevel : CommonLevel;
        }

        static bool UsesBase(Enums.DeviceType DeviceType)
        {
            return DeviceType == Enums.DeviceType.BioStation || DeviceType == Enums.DeviceType.BioEntry || DeviceType == Enums.DeviceType.BioLiteNet;
        }
    }
}
