using System;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLDelete
    {
        /// <summary>
        /// Deletes the user's tblUsers row; with AlsoRelated also its cards, templates and FaceStation faces.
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
                        DeleteFaceStationFaces(UserID);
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
            return DataBase.Execute("DELETE FROM tblUser_Cards WHERE CardID = @p1 AND (@p0 = 0 OR User_ID = @p0)", (long)UserID, (long)CardID);
        }

        /// <summary>
        /// Deletes the user's templates whose type has a bit of TemplateType (Suprema1Face: the FaceStation faces).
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
                if ((TemplateType & (int)AccessControlEnums.Enums.UserBioMetricFlag.Suprema1Face) != 0)
                {
                    DeleteFaceStationFaces(UserID);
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
