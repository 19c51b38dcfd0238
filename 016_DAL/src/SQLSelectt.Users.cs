/*
 * Answers user queries for the rest of the program: the tblUsers rows, part and card lookups, and
 * one user's cards and biometric templates. Most public methods return true when the query ran and
 * false when anything threw, and pass the result through a ref parameter. Scalar and Table open a
 * connection for each call and close it before returning. GetBioMetricDataOfOneUserFromDB keeps
 * one connection for its own reads and the Suprema helpers. After that connection closes, it fills
 * the Infos counts and the Z84 fingers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLSelectt
    {
        /// <summary>False once the users of the database changed (the user grid must be read again).</summary>
        public static bool IsUIuserGridViewValid = true;

        /// <summary>
        /// Every row of tblUsers.
        /// </summary>
        public bool GetAllUsersFromTblUsers(ref DataTable dt)
        {
            try
            {
                // The table is loaded as the reader gives it, then retyped so terminal code can
                // unbox PartID and OPmode_BLN as int.
                dt = Table("SELECT * FROM tblUsers ORDER BY User_ID");
                UsersAsTerminalsReadThem(dt);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The ID of the part (department) of that name in tblParts; 0 when there is none.
        /// </summary>
        public static int FindPartIDFromPartName(string PartName)
        {
            // A null name is searched as empty text, and no matching part gives a null scalar and
            // so 0.
            object id = Scalar("SELECT PartID FROM tblParts WHERE PartName = @p0", PartName ?? "");
            return id == null ? 0 : Convert.ToInt32(id);
        }

        /// <summary>
        /// IsExists is written only when the count query succeeds; when the method returns false,
        /// the caller's value stays as it was.
        /// </summary>
        public bool IsUserIDExists(ulong UserID, ref bool IsExists)
        {
            try
            {
                IsExists = Convert.ToInt64(Scalar("SELECT COUNT(*) FROM tblUsers WHERE User_ID = @p0", (long)UserID)) > 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The tblUsers row of the user (no row when there is no such user).
        /// </summary>
        public bool GetUserPropertiesFromTblUsers(ulong UserID, ref DataTable dt)
        {
            try
            {
                // An unknown user gives an empty table with its columns, and the method still
                // returns true.
                dt = Table("SELECT * FROM tblUsers WHERE User_ID = @p0", (long)UserID);
                UsersAsTerminalsReadThem(dt);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The owner of a card in tblUser_Cards; 0 when no user has it.
        /// </summary>
        public bool FindUserIDFromCardNO(ulong CardID, ref ulong UserID)
        {
            try
            {
                // With no ORDER BY, LIMIT 1 lets SQLite choose which owner is returned when
                // several rows hold the card.
                object id = Scalar("SELECT User_ID FROM tblUser_Cards WHERE CardID = @p0 LIMIT 1", (long)CardID);
                // IDs are stored as signed 64-bit values and cast back to ulong. No row gives 0,
                // which is the same value as user 0.
                UserID = id == null ? 0 : (ulong)Convert.ToInt64(id);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a user's cards and the templates whose type has a bit of BioMetricFlag (a sum of Enums.UserBioMetricFlag).
        /// ZKT templates (DEVICE_ZKT_TYPE_9_2) go to ZKTFingers, or to ZKTFace for the face kind (50); Talrilia fingers
        /// (TalriliaFingerStand) to TalriliaFingers and Infos.TalriliaFinger, Talrilia faces (TalriliaFaceStand) to TalriliaFace.
        /// </summary>
        public bool GetBioMetricDataOfOneUserFromDB(ulong UserID, long BioMetricFlag, ref UserBiometricData Data)
        {
            try
            {
                // Data is replaced before any read, so after a failure the caller gets whatever
                // was gathered before the exception.
                Data = new UserBiometricData { UserID = UserID };
                using (SqliteConnection con = DataBase.Open())
                {
                    // Cards are taken whatever the flag, lowest Periority first.
                    using (SqliteCommand cmd = DataBase.Command(con, "SELECT CardID, CardType, Brand, IsActive, ByPass, Periority, RegisterDate FROM tblUser_Cards WHERE User_ID = @p0 ORDER BY Periority", (long)UserID))
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Data.Cards.Add(new UserBiometricData.Card
                            {
                                CardID = (ulong)reader.GetInt64(0),
                                CardType = (AccessControlEnums.Enums.CardType)reader.GetInt32(1),
                                Brand = (AccessControlEnums.Enums.DeviceBrandFlag)reader.GetInt32(2),
                                IsActive = reader.GetBoolean(3),
                                ByPass = reader.GetBoolean(4),
                                Periority = reader.GetByte(5),
                                RegisterDate = reader.GetDateTime(6)
                            });
                        }
                    }
                    // Only templates whose type shares a bit with the flag are read. The branches
                    // below keep the ZKT and Talrilia rows and pass over the rest, which the
                    // Suprema helpers read with their own queries.
                    using (SqliteCommand cmd = DataBase.Command(con, "SELECT FingerIndex, Template, TemplateType, Kind FROM tblUserFingers WHERE User_ID = @p0 AND (TemplateType & @p1) <> 0 ORDER BY FingerIndex", (long)UserID, BioMetricFlag))
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int index = reader.GetInt32(0);
                            byte[] template = (byte[])reader.GetValue(1);
                            long type = reader.GetInt64(2);
                            // Kind 50 marks a ZKT face; any other Kind is read as a finger.
                            bool face = reader.GetInt32(3) == 50;
                            if (type == (long)AccessControlEnums.Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2)
                            {
                                if (face)
                                {
                                    Data.ZKTFace.Add(new UserBiometricData.FaceZKT { Index = index, FaceTemplates = template });
                                }
                                else
                                {
                                    Data.ZKTFingers.Add(new UserBiometricData.Finger { Index = index, Template = template });
                                }
                            }
                            else if (type == (long)AccessControlEnums.Enums.UserBioMetricFlag.TalriliaFingerStand)
                            {
                                Data.TalriliaFingers.Add(new UserBiometricData.Finger { Index = index, Template = template });
                            }
                            else if (type == (long)AccessControlEnums.Enums.UserBioMetricFlag.TalriliaFaceStand)
                            {
                                Data.TalriliaFace.Add(new UserBiometricData.FaceTalrilia { FaceTemplates = template });
                            }
                        }
                    }
                    // Both helpers use this open connection and add to the same Data.
                    AddSupremaBiometrics(con, Data, BioMetricFlag);
                    ReadSuprema2Faces(con, UserID, BioMetricFlag, Data);
                }
                Data.Infos.ZKTFace.FaceCount = Data.ZKTFace.Count;
                // Infos.TalriliaFinger is set to the same list object, not a copy.
                Data.Infos.TalriliaFinger = Data.TalriliaFingers;
                Data.Infos.TalriliaFace.FaceCount = Data.TalriliaFace.Count;
                // ReadFP7000Fingers opens a connection of its own after this one is closed. It
                // reads the Z84 fingers whatever the flag.
                Data.Infos.FP7000Finger = ReadFP7000Fingers(UserID);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first row, or null when the query returns no
        /// row.
        /// </summary>
        static object Scalar(string sql, params object[] values)
        {
            using (SqliteConnection con = DataBase.Open())
            using (SqliteCommand cmd = DataBase.Command(con, sql, values))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// DataTable.Load reads every row before the reader and connection are disposed, so the
        /// returned table holds its data on its own.
        /// </summary>
        static DataTable Table(string sql, params object[] values)
        {
            using (SqliteConnection con = DataBase.Open())
            using (SqliteCommand cmd = DataBase.Command(con, sql, values))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }
    }
}
