/*
 * Removes a FaceStation user's rows from both face tables over one connection. It catches nothing,
 * so any database error reaches the SQLDelete method that called it.
 */
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLDelete
    {
        /// <summary>Deletes a FaceStation user's still-cuts and face templates.</summary>
        static void DeleteFaceStationFaces(ulong UserID)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "DELETE FROM tblUserFace_StillCut WHERE User_ID = @p0", (long)UserID).ExecuteNonQuery();
                DataBase.Command(con, "DELETE FROM tblUserFace_Template WHERE User_ID = @p0", (long)UserID).ExecuteNonQuery();
            }
        }
    }
}
