using System;
using System.Diagnostics;
using AccessControlEnums;

namespace Common
{
    public static class ApplicationLog
    {
        /// <summary>
        /// Writes one entry to the program's log, through AccessControlCommon.ApplicationLog under the layer of the same name.
        /// </summary>
        public static bool CreateLogInEventViwer(CommonEnum.ApplicationLayer Layer, string MethodName, Exception EX, string ErrorMessage,
            EventLogEntryType Type)
        {
            Enums.ApplicationLayer layer = (Enums.ApplicationLayer)Enum.Parse(typeof(Enums.ApplicationLayer), Layer.ToString());
            return AccessControlCommon.ApplicationLog.CreateLogInEventViwer(layer, MethodName, EX, ErrorMessage, Type);
        }
    }
}
