namespace AccessControlViewModel
{
    /// <summary>
    /// The BioStar 1 SDK codes that BioStation.WriteSettings compares and writes.
    /// </summary>
    public static class SupremaEnums
    {
        public enum BSSDK_Errors_Enum
        {
            BS_SDK_SUCCESS = 0
        }

        public enum UseOrDontUseIPServer
        {
            DONT_CONNECT_TO_SERVER = 0,
            CONNECT_TO_SERVER = 1
        }

        /// <summary>The fingerprint config's templateType values (0 → DB code 2, 1 → 16, 2 → 4, as ReadFingerPrintConfig stores them).</summary>
        public enum TemplateType
        {
            UFS_TEMPLATE_TYPE_MAX_P255 = 0,
            UFS_TEMPLATE_TYPE_ISO = 1,
            UFS_TEMPLATE_TYPE_SUPREMA = 2
        }
    }
}

namespace BioStationCommonData
{
    /// <summary>The SDK result code BioStation's multi-user enrolment compares with.</summary>
    public static class CodeLibrary
    {
        public enum ReturnCode
        {
            BS_SDK_SUCCESS = 0
        }
    }
}
