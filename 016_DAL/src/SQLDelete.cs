using System;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLDelete
    {
        /// <summary>
        /// Deletes the user's tblUsers row; with AlsoRelated also its cards and templates.
        /// </summary>
        public bool DeleteUserFromTblUsers(ulong UserID, bool AlsoRelated)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                {
                    DataBase.Command(con, "DELETE FROM tblUsers WHERE User_ID = @p0", (long)UserID).ExecuteNonQuery();
                    if (AlsoRelated)
                    {
                        DataBase.Command(con, "DELETE FROM tblUser_Cards WHERE User_ID = @p0", (long)UserID).ExecuteNonQuery();
                        DataBase.Command(con, "DELETE FROM tblUserFingers WHERE User_ID = @p0", (long)UserID).ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the card from the user (UserID 0: from whoever has it).
        /// </summary>
        public bool DeleteFromTblUser_Cards(ulong UserID, ulong CardID)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteCommand cmd = DataBase.Command(con, "DELETE FROM tblUser_Cards WHERE CardID = @p1 AND (@p0 = 0 OR User_ID = @p0)", (long)UserID, (long)CardID))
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

        /// <summary>
        /// Deletes the user's templates whose type has a bit of TemplateType.
        /// </summary>
        public bool DeleteBioMetricDataOfUser(ulong UserID, int TemplateType)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                using (SqliteCommand cmd = DataBase.Command(con, "DELETE FROM tblUserFingers WHERE User_ID = @p0 AND (TemplateType & @p1) <> 0", (long)UserID, TemplateType))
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
