using System;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLUpdatee
    {
        /// <summary>
        /// Records that the operation (or template kind) Operation was done on the device (tblDeviceOperations).
        /// </summary>
        public bool SetDeviceTemplateOperationIntoDB(uint DevID, int Operation, bool IsSet)
        {
            return DataBase.Execute("INSERT INTO tblDeviceOperations (DevID, Operation, IsSet) VALUES (@p0, @p1, @p2) "
                + "ON CONFLICT (DevID, Operation) DO UPDATE SET IsSet = excluded.IsSet", (long)DevID, Operation, IsSet);
        }

        /// <summary>
        /// Moves the user to the part PartID.
        /// </summary>
        public bool UpdateThePartOfAuser(ulong UserID, int PartID)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteCommand cmd = DataBase.Command(con, "UPDATE tblUsers SET PartID = @p1 WHERE User_ID = @p0", (long)UserID, PartID))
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
