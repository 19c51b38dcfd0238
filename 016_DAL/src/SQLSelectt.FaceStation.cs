using System.Collections.Generic;
using System.Linq;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLSelectt
    {
        /// <summary>
        /// A FaceStation user's face data as the terminal takes it: the still-cuts one after another with their lengths,
        /// and the templates (2000 bytes each, face type by face type) with their counts, sizes, checksums and update index;
        /// templates 21 to 25 of a face type (stored compressed) are its updated faces.
        /// </summary>
        static void AddSupremaFaceTemplates(SqliteConnection con, UserBiometricData Data)
        {
            UserBiometricData.SupremaFaceData face = Data.SupremaFace;
            face.ImageData = face.ImageDataList.SelectMany(x => x).ToArray();
            for (int i = 0; i < face.ImageDataList.Count && i < 5; i++)
            {
                face.FaceStillCutLen[i] = face.ImageDataList[i].Length;
            }
            List<byte> templates = new List<byte>();
            using (SqliteCommand cmd = DataBase.Command(con, "SELECT FaceType, TemplateNo, Template, Size, CheckSum, Compressed, UpdatedIndex FROM tblUserFace_Template "
                + "WHERE User_ID = @p0 AND FaceType BETWEEN 1 AND 5 AND TemplateNo BETWEEN 1 AND 25 ORDER BY FaceType, TemplateNo", (long)Data.UserID))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    int type = reader.GetInt32(0) - 1;
                    int slot = type * 25 + reader.GetInt32(1) - 1;
                    byte[] template = new byte[2000];
                    byte[] stored = (byte[])reader.GetValue(2);
                    System.Array.Copy(stored, template, System.Math.Min(stored.Length, template.Length));
                    templates.AddRange(template);
                    face.numOfFace[type]++;
                    face.FaceLen[slot] = (ushort)reader.GetInt32(3);
                    face.CheckSum[slot] = (uint)reader.GetInt64(4);
                    if (reader.GetInt32(5) != 0)
                    {
                        face.NumOfUpdatedFace[type]++;
                    }
                    face.faceUpdatedIndex[type] = (byte)reader.GetInt32(6);
                }
            }
            face.FaceTemplates = templates.ToArray();
            Data.Infos.Suprema1Face.NumOfFace = face.numOfFace;
            Data.Infos.Suprema1Face.NumOfUpdatedFace = face.NumOfUpdatedFace;
        }
    }
}
