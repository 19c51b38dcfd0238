using System;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLUpdatee
    {
        /// <summary>
        /// Records the result of an automatic operation on a device (Enums.TalriliaDeviceSetOperationCode: 1 the Farvardin,
        /// 2 the Mehr clock set) in tblDeviceOperationResults.
        /// </summary>
        public bool UpdateTblDeviceSetOperationResultWhereDevID(uint DevID, int Operation, bool Succeeded)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteCommand cmd = DataBase.Command(con, "INSERT INTO tblDeviceOperationResults (DevID, Operation, Succeeded, SetTime) VALUES (@p0, @p1, @p2, @p3) "
                    + "ON CONFLICT (DevID, Operation) DO UPDATE SET Succeeded = excluded.Succeeded, SetTime = excluded.SetTime",
                    (long)DevID, Operation, Succeeded, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")))
                {
                    cmd.ExecuteNonQuery();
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
