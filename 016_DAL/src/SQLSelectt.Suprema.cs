using System;
using System.Data;
using AccessControlEnums;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLSelectt
    {
        /// <summary>The name of a part (department), "" when there is none.</summary>
        public string FindPartNameFromPartID_ToTransferToDevice(int PartID)
        {
            return Convert.ToString(Scalar("SELECT PartName FROM tblParts WHERE PartID = @p0", PartID)) ?? "";
        }

        /// <summary>Every read here runs on its own connection, which is closed when the read ends: nothing to release.</summary>
        public void DeselectAbilityToSelectADODataReader()
        {
        }

        /// <summary>
        /// tblUsers rows as the terminal classes unbox them: PartID and OPmode_BLN as int, texts and byte arrays never null.
        /// </summary>
        static void UsersAsTerminalsReadThem(DataTable Users)
        {
            foreach (string name in new[] { "PartID", "OPmode_BLN" })
            {
                DataColumn column = new DataColumn(name + "_int", typeof(int));
                Users.Columns.Add(column);
                foreach (DataRow row in Users.Rows)
                {
                    row[column] = row[name] == DBNull.Value ? 0 : Convert.ToInt32(row[name]);
                }
                int ordinal = Users.Columns[name].Ordinal;
                Users.Columns.Remove(name);
                column.ColumnName = name;
                column.SetOrdinal(ordinal);
            }
            foreach (DataColumn column in Users.Columns)
            {
                column.ReadOnly = false;
                foreach (DataRow row in Users.Rows)
                {
                    if (row[column] == DBNull.Value && column.DataType == typeof(string))
                    {
                        row[column] = "";
                    }
                    else if (row[column] == DBNull.Value && column.DataType == typeof(byte[]))
                    {
                        row[column] = new byte[0];
                    }
                }
            }
        }

        /// <summary>
        /// Adds a user's BioStar 1 fingers (Suprema, ANSI, ISO, Torvinix formats): the templates of the formats the flag asks
        /// for, and in Infos every stored template counted by format; and the FaceStation still-cuts when the flag asks for faces.
        /// </summary>
        static void AddSupremaBiometrics(SqliteConnection con, UserBiometricData Data, long BioMetricFlag)
        {
            using (SqliteCommand cmd = DataBase.Command(con, "SELECT FingerIndex, Template, CheckSum, TemplateType FROM tblUserFingers WHERE User_ID = @p0 AND Kind = 0 "
                + "AND TemplateType IN (@p1, @p2, @p3, @p4) ORDER BY FingerIndex", (long)Data.UserID,
                Enums.UserBioMetricFlag.SUPREMA, Enums.UserBioMetricFlag.ANSI, Enums.UserBioMetricFlag.ISO, Enums.UserBioMetricFlag.TorvinixFinger))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    UserBiometricData.Finger finger = new UserBiometricData.Finger { Index = reader.GetInt32(0), Template = (byte[])reader.GetValue(1), Checksum = reader.GetInt32(2) };
                    long type = reader.GetInt64(3);
                    bool asked = (type & BioMetricFlag) != 0;
                    switch ((Enums.UserBioMetricFlag)type)
                    {
                        case Enums.UserBioMetricFlag.SUPREMA:
                            Data.Infos.SupremaFinger.Add(finger);
                            if (asked)
                            {
                                Data.SupremaFingers.Add(finger);
                            }
                            break;
                        case Enums.UserBioMetricFlag.ANSI:
                            Data.Infos.AnsiFinger.Add(finger);
                            if (asked)
                            {
                                Data.AnsiFingers.Add(finger);
                            }
                            break;
                        case Enums.UserBioMetricFlag.ISO:
                            Data.Infos.ISOFinger.Add(finger);
                            if (asked)
                            {
                                Data.IsoFingers.Add(finger);
                            }
                            break;
                        default:
                            Data.Infos.TorvinixFinger.Add(finger);
                            break;
                    }
                }
            }
            if ((BioMetricFlag & (long)(Enums.UserBioMetricFlag.Face | Enums.UserBioMetricFlag.Suprema1Face)) != 0)
            {
                using (SqliteCommand cmd = DataBase.Command(con, "SELECT Image FROM tblUserFace_StillCut WHERE User_ID = @p0 ORDER BY FaceType", (long)Data.UserID))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Data.SupremaFace.ImageDataList.Add((byte[])reader.GetValue(0));
                    }
                }
                Data.Infos.Suprema1Face.FaceCount = Data.SupremaFace.ImageDataList.Count;
            }
        }
    }
}
