using System.Collections.Generic;
using AccessControlViewModel;

namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>The devices of the device table, loaded by the start.</summary>
        public static List<Device_DB> DeviceList = new List<Device_DB>();
    }
}
