/*
 * Writes a batch of device logs to tblLogs as a single SQLite transaction, using the DataBase
 * helpers for the connection and the parameters.
 */
using System;
using System.Collections.Generic;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    /// <summary>Hands logs read from the terminals to the program: they land in tblLogs.</summary>
    public partial class DataTransfer
    {
        /// <summary>
        /// Logs is taken by ref but is neither reassigned nor changed. An empty list commits an
        /// empty transaction and returns true. On any exception the transaction is disposed without
        /// a commit, which rolls back every row, and the method returns false.
        /// </summary>
        public bool TransferLogsToTlbLogsAndTargetSoftwares(uint DeviceID, ref List<DeviceLog> Logs)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteTransaction transaction = con.BeginTransaction())
                {
                    foreach (DeviceLog log in Logs)
                    {
                        // The time is stored as text in the form yyyy-MM-dd HH:mm:ss, which sorts
                        // in time order. The casts pass the IDs to SQLite as signed 64-bit
                        // integers.
                        using (SqliteCommand cmd = DataBase.Command(con, "INSERT INTO tblLogs (DeviceID, UserID, LogDateTime, EventID, DeviceTNA, DevIP, CardNO, DeviceType, RelayActivity, UserLevel) "
                            + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", (long)DeviceID, (long)log.UserID, log.DateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            log.EventID, log.DeviceTNA, log.DevIP, log.CardNO, log.DeviceType, log.RelayActivity, log.UserLevel))
                        {
                            cmd.Transaction = transaction;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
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
