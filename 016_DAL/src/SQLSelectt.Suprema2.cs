/*
 * Reads what a BioStar 2 transfer needs: the user table, each device's live event codes, and a
 * user's BioStar 2 faces. The user table is built by hand from a reader rather than loaded, so its
 * first three column types are fixed before any row arrives. FillDeviceEventLists and
 * ReadSuprema2Faces take an already open connection from their callers,
 * GetAllDevicesFromTblDevices and GetBioMetricDataOfOneUserFromDB. They add to objects those
 * callers created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AccessControlEnums;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLSelectt
    {
        /// <summary>
        /// Every user of tblUsers with the columns a BioStar 2 enrolment reads (PartID as Int32, a missing name or
        /// password as empty text).
        /// </summary>
        public bool GetAllUsersFromTblUsersToTransferToSuprema2(ref DataTable dt)
        {
            try
            {
                // dt is replaced before the query runs, so after a failure the caller holds a new
                // table that is empty or partly filled.
                dt = new DataTable();
                dt.Columns.Add("User_ID", typeof(long));
                dt.Columns.Add("PartID", typeof(int));
                dt.Columns.Add("DuressMask", typeof(byte[]));
                using (SqliteConnection con = DataBase.Open())
                using (SqliteCommand cmd = DataBase.Command(con, "SELECT User_ID, PartID, DuressMask, accessGroupMask, AdminLevel AS adminLevel, authLimitCount, authMode, bypassCard, "
                    + "disabled, expireDateTime, COALESCE(Name, '') AS Name, COALESCE(password_string, '') AS password_string, securityLevel, startDateTime, statusMask "
                    + "FROM tblUsers ORDER BY User_ID"))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    // Columns from ordinal 3 on keep the query's names and order, so row[i] below
                    // puts each value in the column of the same ordinal.
                    for (int i = 3; i < reader.FieldCount; i++)
                    {
                        dt.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    while (reader.Read())
                    {
                        DataRow row = dt.NewRow();
                        row[0] = reader.GetInt64(0);
                        row[1] = reader.GetInt32(1);
                        // A NULL DuressMask stays DBNull; any other value is kept as the stored
                        // byte array.
                        row[2] = reader.IsDBNull(2) ? (object)DBNull.Value : (byte[])reader.GetValue(2);
                        for (int i = 3; i < reader.FieldCount; i++)
                        {
                            // These values are copied untyped. Name and password_string are never
                            // NULL because of COALESCE, but the other columns may hold DBNull.
                            row[i] = reader.GetValue(i);
                        }
                        dt.Rows.Add(row);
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
        /// Fills each device's EventList: the event codes it reports live (tblDeviceEvents).
        /// </summary>
        static void FillDeviceEventLists(SqliteConnection con, List<Device_DB> devices)
        {
            using (SqliteCommand cmd = DataBase.Command(con, "SELECT DeviceID, EventID FROM tblDeviceEvents ORDER BY DeviceID, EventID"))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each row searches the device list, and a DeviceID with no loaded device is
                    // skipped. The ORDER BY makes each EventList grow in ascending event order,
                    // after whatever it already held.
                    Device_DB device = devices.Find(d => d.Id == (uint)reader.GetInt64(0));
                    if (device != null)
                    {
                        device.EventList.Add(reader.GetInt32(1));
                    }
                }
            }
        }

        /// <summary>
        /// Adds the user's BioStar 2 faces of the kinds BioMetricFlag names (FaceSuprema, FaceSupremaF2) from tblUserFaces
        /// to Data, the face records as a terminal takes them (image 16384 and template 90240 bytes for FaceSuprema).
        /// </summary>
        static void ReadSuprema2Faces(SqliteConnection con, ulong UserID, long BioMetricFlag, UserBiometricData Data)
        {
            // TemplateType is tested bitwise against the flag, so one query takes both face kinds.
            // Rows come grouped by kind, then by face, then by template.
            using (SqliteCommand cmd = DataBase.Command(con, "SELECT FaceIndex, TemplateIndex, TemplateType, Flag, NumOfTemplates, IsIR, ImageData, IRImageData, Template "
                + "FROM tblUserFaces WHERE User_ID = @p0 AND (TemplateType & @p1) <> 0 ORDER BY TemplateType, FaceIndex, TemplateIndex", (long)UserID, BioMetricFlag))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The byte cast keeps the low 8 bits, so an index of 256 would read as 0.
                    byte index = (byte)reader.GetInt32(0);
                    // NULL blobs become empty arrays, so the lengths and copies below work on
                    // every row.
                    byte[] image = reader.IsDBNull(6) ? new byte[0] : (byte[])reader.GetValue(6);
                    byte[] irImage = reader.IsDBNull(7) ? new byte[0] : (byte[])reader.GetValue(7);
                    byte[] template = reader.IsDBNull(8) ? new byte[0] : (byte[])reader.GetValue(8);
                    if (reader.GetInt64(2) == (long)Enums.UserBioMetricFlag.FaceSuprema)
                    {
                        // FaceSuprema records use fixed buffers: shorter data is zero-padded and
                        // longer data is cut. For example, a 10000-byte image fills the first
                        // 10000 bytes and ImageLen keeps 10000.
                        byte[] imageData = new byte[16384];
                        byte[] templateData = new byte[90240];
                        Array.Copy(image, imageData, Math.Min(image.Length, imageData.Length));
                        Array.Copy(template, templateData, Math.Min(template.Length, templateData.Length));
                        Data.SupremaFace2.Add(new UserBiometricData.Face2 { Index = index, Flag = (byte)reader.GetInt32(3), NumOfTemplates = (byte)reader.GetInt32(4),
                            ImageLen = image.Length, ImageData = imageData, Template = templateData });
                        continue;
                    }
                    // Every other row the flag matched is treated as FaceSupremaF2. Rows with the
                    // same FaceIndex share one FaceF2: the first supplies Flag, image and IR
                    // image, and later rows only add templates.
                    UserBiometricData.FaceF2 face = Data.SupremaFaceF2.Find(x => x.ImageIndex == index);
                    if (face == null)
                    {
                        face = new UserBiometricData.FaceF2 { ImageIndex = index, Flag = (byte)reader.GetInt32(3), ImageLen = image.Length, ImageData = image,
                            IRImageLenght = irImage.Length, IRImageData = irImage };
                        Data.SupremaFaceF2.Add(face);
                    }
                    // Each row adds its own template with its template index and IR mark.
                    face.templates.Add(new UserBiometricData.FaceF2Template { Index = (byte)reader.GetInt32(1), IsIR = reader.GetBoolean(5), Template = template });
                }
            }
            // The counts are of faces, not templates, so an F2 face with three templates counts
            // once.
            Data.Infos.Suprema2Face.FaceCount = Data.SupremaFace2.Count;
            Data.Infos.F2Face.FaceCount = Data.SupremaFaceF2.Count;
        }
    }
}
