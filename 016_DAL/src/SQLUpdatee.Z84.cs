using System;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLUpdatee
    {
        /// <summary>
        /// Stores the time of the last log read from the device DevID (tblDevices.LastLogTime and the loaded device list); false when no such device.
        /// </summary>
        public static bool UpdateTblDeviceSetLastReadLog(int Count, uint LastLogID, DateTime LastLog, uint DevID, bool Reserved)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteCommand cmd = DataBase.Command(con, "UPDATE tblDevices SET LastLogTime = @p0 WHERE Id = @p1",
                    LastLog.ToString("yyyy-MM-dd HH:mm:ss"), (long)DevID))
                {
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        return false;
                    }
                }
                // the loaded device list is what the next log read starts from
                AccessControlViewModel.Device_DB device = AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                if (device != null)
                {
                    device.LastLogTime = LastLog;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
