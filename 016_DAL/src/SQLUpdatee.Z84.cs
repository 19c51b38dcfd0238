using System;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLUpdatee
    {
        /// <summary>
        /// Stores the time of the last log read from the device DevID (tblDevices.LastLogTime); false when no such device.
        /// </summary>
        public static bool UpdateTblDeviceSetLastReadLog(int Count, uint LastLogID, DateTime LastLog, uint DevID, bool Reserved)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteCommand cmd = DataBase.Command(con, "UPDATE tblDevices SET LastLogTime = @p0 WHERE Id = @p1",
                    LastLog.ToString("yyyy-MM-dd HH:mm:ss"), (long)DevID))
                {
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
