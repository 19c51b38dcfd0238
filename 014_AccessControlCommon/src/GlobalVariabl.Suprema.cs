using System.Collections.Generic;
using AccessControlViewModel;

namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>Set while a BioStar 1 terminal operation runs.</summary>
        public static bool IsSuprema1DevicesBusy;

        /// <summary>The BioStar 1 event IDs that are TNA events (ReadUSBmemory's record filter).</summary>
        public static List<int> Suprema1TNAeventsID = new List<int>();

        /// <summary>The terminals of collect mode SupremaType01 and their open handles.</summary>
        public static List<SupremaTypeBDeviceSettings> Suprema1TypeBdeviceList = new List<SupremaTypeBDeviceSettings>();
    }
}
