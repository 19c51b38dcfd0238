/*
 * Writes users, templates and cards to SQLite through the DataBase helpers, and each public method
 * reports any exception as false instead of throwing. The two card methods share InsertCard over
 * one open connection, and the merge tries an update before falling back to that insert.
 * Statements within a method are not grouped in a transaction, so a failure part-way through keeps
 * the rows already written.
 */
using System;
using AccessControlEnums;
using AccessControlViewModel;
using Microsoft.Data.Sqlite;

namespace DAL
{
    public partial class SQLInsertt
    {
        /// <summary>
        /// Inserts a user's tblUsers row; the department is its part (tblParts), made when new.
        /// </summary>
        public bool InsertIntoTblUsersCommonData(ulong UserID, ulong Unused, string FP7000card, string department, string name,
            byte adminLevel, int securityLevel, double accessGroupMask, long authMode, int bypassCard, int disabled, ulong CardcustomID,
            long startDateTime, long expireDateTime, string password, byte[] PasswordFaceST, int headerVersion, object reserved,
            int authLimitCount, byte[] DuressMask, int statusMask, int timedAntiPassback, int CardversionOrVersion,
            object CommandCardFlag_BLN, object CardFlag_BLN, object OPmode_BLN, object Dualmode_BLN, string Reserved2, byte[] Reserved1,
            ulong FingerID_Toosun, int AccessRelay_Toosun, bool IsActive)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                {
                    // Stays 0 for a null or empty department, so such a user is stored with PartID
                    // 0.
                    int partID = 0;
                    if (!string.IsNullOrEmpty(department))
                    {
                        // INSERT OR IGNORE skips, instead of raising an error for, a row that
                        // would break a tblParts constraint, so a department that is already
                        // present does not abort the user insert.
                        DataBase.Command(con, "INSERT OR IGNORE INTO tblParts (PartName) VALUES (@p0)", department).ExecuteNonQuery();
                        // con is not passed to the lookup. The part row is still visible to it
                        // because the insert above ran outside any transaction and is already
                        // committed.
                        partID = SQLSelectt.FindPartIDFromPartName(department);
                    }
                    // Values bind by position, with the i-th value after the SQL becoming @pi, so
                    // the 31 values must follow the column order. A null reserved becomes an empty
                    // string, and a null flag becomes 0. In an unchecked cast, a ulong ID above
                    // long.MaxValue turns negative, for example 18446744073709551615 becomes -1.
                    DataBase.Command(con, "INSERT INTO tblUsers (User_ID, User_FPcard, PartID, Name, AdminLevel, securityLevel, accessGroupMask, authMode, "
                        + "bypassCard, disabled, CardcustomID, startDateTime, expireDateTime, password_string, Pasword_FaceSTtype, headerVersion, reserved, "
                        + "authLimitCount, DuressMask, statusMask, timedAntiPassback, version, CommandCardFlag_BLN, CardFlag_BLN, OPmode_BLN, Dualmode_BLN, "
                        + "Reserved2, Reserved1, FingerID_Toosun, AccessRelay_Toosun, IsActive) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, "
                        + "@p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23, @p24, @p25, @p26, @p27, @p28, @p29, @p30)",
                        (long)UserID, FP7000card, partID, name, adminLevel, securityLevel, accessGroupMask, authMode, bypassCard, disabled,
                        (long)CardcustomID, startDateTime, expireDateTime, password, PasswordFaceST, headerVersion, Convert.ToString(reserved),
                        authLimitCount, DuressMask, statusMask, timedAntiPassback, CardversionOrVersion, Convert.ToInt32(CommandCardFlag_BLN),
                        Convert.ToInt32(CardFlag_BLN), Convert.ToInt32(OPmode_BLN), Convert.ToInt32(Dualmode_BLN), Reserved2, Reserved1,
                        (long)FingerID_Toosun, AccessRelay_Toosun, IsActive).ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts one template of a user (Kind 0 = finger, 50 = face) into tblUserFingers.
        /// </summary>
        public bool InsertUserFingersIntoDB(ulong UserID, int FingerIndex, byte[] Template, int CheckSum, int Duress,
            int Reserved1, int Reserved2, int Reserved3, int Reserved4, Enums.UserBioMetricFlag TemplateType, int FingerFlag = 0, int Kind = 0)
        {
            // TemplateType is bound as the enum's Int64 value, which is the integer that
            // DeleteBioMetricDataOfUser tests with a bitwise AND. Kind and FingerFlag default to
            // 0.
            return DataBase.Execute("INSERT INTO tblUserFingers (User_ID, FingerIndex, Template, CheckSum, Duress, TemplateType, FingerFlag, Kind) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", (long)UserID, FingerIndex, Template, CheckSum, Duress, TemplateType, FingerFlag, Kind);
        }

        /// <summary>
        /// Inserts the cards of Data into tblUser_Cards for Data.UserID.
        /// </summary>
        public bool InsertIntoTBlUser_Cards(UserBiometricData Data)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                {
                    // An empty Cards list opens a connection, writes nothing and returns true.
                    foreach (UserBiometricData.Card card in Data.Cards)
                    {
                        // Each card is its own autocommitted insert, so if one throws, the earlier
                        // cards stay stored and the method returns false.
                        InsertCard(con, Data.UserID, card);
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
        /// Adds the cards of Data to Data.UserID, updating a card the user already has.
        /// </summary>
        public bool MergeIntoTBlUser_Cards(UserBiometricData Data, ref Enums.ServerResultCode ResultCode)
        {
            try
            {
                using (SqliteConnection con = DataBase.Open())
                {
                    foreach (UserBiometricData.Card card in Data.Cards)
                    {
                        // ExecuteNonQuery returns the number of rows changed. A result of 0 means
                        // the user has no row for this CardID, so the card is inserted instead. An
                        // update leaves RegisterDate as it was stored.
                        if (DataBase.Command(con, "UPDATE tblUser_Cards SET CardType = @p2, Brand = @p3, IsActive = @p4, ByPass = @p5, Periority = @p6 "
                            + "WHERE User_ID = @p0 AND CardID = @p1", (long)Data.UserID, (long)card.CardID, card.CardType, card.Brand, card.IsActive,
                            card.ByPass, card.Periority).ExecuteNonQuery() == 0)
                        {
                            InsertCard(con, Data.UserID, card);
                        }
                    }
                }
                // Set on every success, even when all the cards were updates.
                ResultCode = Enums.ServerResultCode.Card_Inserted;
                return true;
            }
            catch (Exception)
            {
                // ResultCode is also set on failure, so the caller always gets a code.
                ResultCode = Enums.ServerResultCode.UnSuccessful_____OPERATION;
                return false;
            }
        }

        /// <summary>
        /// Throws instead of returning false, which leaves errors to the caller's try block. Enums
        /// bind as Int64, bools as 0 or 1, and RegisterDate in the provider's text form for a
        /// DateTime.
        /// </summary>
        static void InsertCard(SqliteConnection con, ulong UserID, UserBiometricData.Card card)
        {
            DataBase.Command(con, "INSERT INTO tblUser_Cards (User_ID, CardID, CardType, Brand, IsActive, ByPass, Periority, RegisterDate) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", (long)UserID, (long)card.CardID, card.CardType, card.Brand, card.IsActive,
                card.ByPass, card.Periority, card.RegisterDate).ExecuteNonQuery();
        }
    }
}
