using System;
using System.Collections.Generic;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    /// <summary>
    /// Hands the logs read from the devices on to the logs table.
    /// </summary>
    public partial class DataTransfer
    {
        /// <summary>
        /// Stores each log of the device DevID in tblLogs, all in one transaction.
        /// </summary>
        public bool TransferLogsToTlbLogsAndTargetSoftwares(uint DevID, ref List<DeviceLog> Logs)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteTransaction tr = con.BeginTransaction())
                {
                    foreach (DeviceLog log in Logs)
                    {
                        using (SqliteCommand cmd = DataBase.Command(con, "INSERT INTO tblLogs (DeviceID, UserID, LogDateTime, EventID, DeviceTNA, DeviceType, CardNO, DevIP) "
                            + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", (long)DevID, (long)log.UserID, log.DateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            log.EventID, log.DeviceTNA, log.DeviceType, log.CardNO ?? "", log.DevIP ?? ""))
                        {
                            cmd.Transaction = tr;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();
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
