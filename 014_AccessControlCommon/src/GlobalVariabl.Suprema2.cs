using System;
using System.Collections.Generic;
using AccessControlEnums;

namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>The BioStar 2 SDK context, allocated and initialised once by the start and released by the stop.</summary>
        public static IntPtr Suprema2Context = IntPtr.Zero;

        /// <summary>The server's settings the device jobs read (its time zone).</summary>
        public static ServerSettings ServerSettings = new ServerSettings();

        /// <summary>The ID of the reserved access schedule, level and group that BioStar 2 terminals get for missions.</summary>
        public static uint DeviceSettingIdentifyForOther_SDK = 9999;

        /// <summary>The BioStar 2 event codes that are time-and-attendance events.</summary>
        public static List<int> Suprema2TNAeventsID = new List<int>();

        public static Enums.ApplicationLayer EventLogSource = Enums.ApplicationLayer.ServerApplication;

        /// <summary>
        /// The text of a job's result code, for the operator: the code's name in words, or the number when it has no name.
        /// </summary>
        public static string GetServerResult(Enums.ServerResultCode ResultCode, Enums.AppLanguages Language)
        {
            string name = Enum.GetName(typeof(Enums.ServerResultCode), ResultCode);
            if (name == null)
            {
                return "Result code " + ((ushort)ResultCode).ToString();
            }
            return name.Replace('_', ' ').Trim();
        }
    }
}
