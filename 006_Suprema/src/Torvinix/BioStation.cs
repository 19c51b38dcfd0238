/*
 * Converts one BioStation user header into the shared user structure and then checks that result
 * against the stored database record for the same user ID. Fixed-size byte fields become strings,
 * the password is AES-encrypted and SHA-256 hashed, and device codes for security level, duress,
 * auth mode and admin level are mapped to common values. StatusInDataBase ends as 0 when no stored
 * row exists, and per row it is set to 1 and raised to 3 on any mismatch, with a matching
 * StatusInDataBaseDetail flag recording which field differed. The method returns false when an
 * exception is caught or when a stored user's biometric data cannot be loaded.
 */
using System;
using System.Collections.Generic; 
using System.Text;
using System.Diagnostics;

using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;
using System.Data;
using DAL;
using EncryptionLayer;
using AccessControlEnums;

namespace Suprema
{
    public partial class BioStation
    {
        #region ValidationToCommon

        /// <summary>
        /// Convert A UserHDR Structure To Commin MemberStructure 
        /// </summary>
        /// <param name="BioStationUserHDR">Source For Convert</param>
        /// <param name="BioStationUserCommonStructor">Destination for Convert</param>
        /// <returns>True/Fals</returns>
        public bool ValidateBioStationUserHDRToCommon(BSUserHdrEx BioStationUserHDR, AccessControlEnums.Enums.UserBioMetricFlag DeviceTemplateType, AccessControlEnums.Enums.CardType DeviceCardType, ref CommonUserProperties BioStationUserCommonStructor)
        {
            // Any exception thrown by the conversion or the database calls is logged in the catch
            // block and turns into a false return, so the ref structure may be left partly filled.
            try
            {
                BioStationUserCommonStructor.UserID = BioStationUserHDR.ID;//For Save
                BioStationUserCommonStructor.timedAntiPassback = 0;
                BioStationUserCommonStructor.statusMask = BioStationUserHDR.statusMask;
                BioStationUserCommonStructor.startDateTime = BioStationUserHDR.startDateTime;
                // The device's raw security level is translated through GetCommonSecurityLevel
                // with the BioStation device type, so the stored value is the common scale rather
                // than the device code.
                BioStationUserCommonStructor.securityLevel = AccessControlCommon.SecurityLevel.GetCommonSecurityLevel(Enums.DeviceType.BioStation,(int)BioStationUserHDR.securityLevel);

                // Only the first numOfFinger checksums are copied and the remaining slots stay
                // zero; for example numOfFinger 3 fills slots 0 to 2. A count above 10 or above
                // the source length makes Array.Copy throw, which ends in the catch and a false
                // return.
                ushort[] checksum = new ushort[10];
                Array.Clear(checksum, 0, 10);
                Array.Copy(BioStationUserHDR.checksum, 0, checksum, 0, BioStationUserHDR.numOfFinger);
                BioStationUserCommonStructor.FingerCheckSum = checksum;

                uint[] Reserved2 = new uint[15];
                Array.Clear(Reserved2, 0, 15);
                // Reserved2 is all zeros, so the loop appends fourteen ",0" entries to the leading
                // "0", giving fifteen comma-separated zeros.
                string datareserved2 = "0";
                for (int i = 1; i <= 14; i++)
                {
                    datareserved2 += "," + Reserved2[i].ToString();
                }
                BioStationUserCommonStructor.Reserved2 = datareserved2;

                byte[] Reserved1 = new byte[2];
                Array.Clear(Reserved1, 0, 2);
                BioStationUserCommonStructor.Reserved1 = Reserved1;

                string reserved = "";
                // The header's reserved value is followed by nine ",0" entries, giving ten fields;
                // a reserved value of 5 yields "5,0,0,0,0,0,0,0,0,0".
                reserved = Convert.ToString(BioStationUserHDR.reserved);
                for (int i = 2; i <= 10; i++)
                {
                    reserved += "," + "0";
                }
                BioStationUserCommonStructor.reserved = reserved;

                string password = "";
                Char[] pass = new Char[BioStationUserHDR.password.Length];
                pass = System.Text.Encoding.UTF8.GetChars(BioStationUserHDR.password);
                // The password bytes are decoded as UTF-8 and copied only up to the first NUL
                // character, so padding after the text is dropped.
                for (int i = 0; i <= BioStationUserHDR.password.Length - 1; i++)
                {
                    if (pass[i] == Convert.ToChar(0)) break;
                    password += pass[i];
                }

                Encryption enc = new Encryption();
                // The stored password is the AES-encrypted text, and the later PassWord_String
                // check compares this encrypted string directly with the database value.
                BioStationUserCommonStructor.password = enc.AES_Encrypt(password);
                System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                // ASCIIEncoding turns non-ASCII characters into '?', so the hash input can differ
                // from the text that was encrypted above.
                byte[] PasswordFaceSTTemp = ascii.GetBytes(password);
                // The 32-byte buffer must exist before the call because BS_EncryptSHA256 writes
                // the SHA-256 digest into it; an empty password hashes a zero-length input.
                BioStationUserCommonStructor.PasswordFaceST = new byte[32];

                BSSDK.BS_EncryptSHA256(PasswordFaceSTTemp, PasswordFaceSTTemp.Length, BioStationUserCommonStructor.PasswordFaceST);


                BioStationUserCommonStructor.OPmode_BLN = 0;
                // The name is decoded as UTF-8 with trailing NUL padding trimmed, and this trimmed
                // form is what gets compared with the stored Name column.
                BioStationUserCommonStructor.name = System.Text.Encoding.UTF8.GetString(BioStationUserHDR.name).TrimEnd(new char[] { '\0' });
                BioStationUserCommonStructor.headerVersion = BioStationUserHDR.headerVersion;
                BioStationUserCommonStructor.FP7000card = "";

                byte[] FingerType = new byte[10];
                Array.Clear(FingerType, 0, 10);
                BioStationUserCommonStructor.FingerType = FingerType;
                BioStationUserCommonStructor.FingerID_Toosun = BioStationUserHDR.ID;
                BioStationUserCommonStructor.expireDateTime = BioStationUserHDR.expireDateTime;

                byte[] DuressTemp = new byte[10];
                Array.Clear(DuressTemp, 0, 10);
                // Only the single-bit values 1, 2, 4, 8 and 16 set a flag, at index 0 to 4; for
                // example duressMask 8 sets DuressTemp[3]. Any other value, such as the combined
                // value 3, leaves all ten bytes zero.
                switch (BioStationUserHDR.duressMask)
                {
                    case 1:
                        DuressTemp[0] = 1;
                        break;
                    case 2:
                        DuressTemp[1] = 1;
                        break;
                    case 4:
                        DuressTemp[2] = 1;
                        break;
                    case 8:
                        DuressTemp[3] = 1;
                        break;
                    case 16:
                        DuressTemp[4] = 1;
                        break;
                    case 3:
                        break;
                }
                BioStationUserCommonStructor.DuressMask = DuressTemp;
                BioStationUserCommonStructor.Dualmode_BLN = 0;
                BioStationUserCommonStructor.disabled = BioStationUserHDR.disabled;
                string department = "";
                Char[] chars = new Char[BioStationUserHDR.department.Length];
                chars = System.Text.Encoding.UTF8.GetChars(BioStationUserHDR.department);
                // The department uses the same NUL-terminated UTF-8 decoding as the password.
                for (int i = 0; i <= BioStationUserHDR.department.Length - 1; i++)
                {
                    if (chars[i] == Convert.ToChar(0)) break;
                    department += chars[i];
                }
                BioStationUserCommonStructor.department = department;
                BioStationUserCommonStructor.CommandCardFlag_BLN = 0;
                BioStationUserCommonStructor.CardversionOrVersion = BioStationUserHDR.version;

                //Cards
                BioStationUserCommonStructor.cards = new List<UserBiometricData.Card>();
                // A cardID of 0 means the header carries no card, leaving the list empty;
                // otherwise exactly one card is added, with ByPass true for any nonzero bypassCard
                // and RegisterDate set to the conversion time.
                if (BioStationUserHDR.cardID != 0)
                {
                    UserBiometricData.Card card = new UserBiometricData.Card { Brand = AccessControlEnums.Enums.DeviceBrandFlag.BioStation, CardID = BioStationUserHDR.cardID, Card_CustomID = (uint)BioStationUserHDR.customID, ByPass = (BioStationUserHDR.bypassCard == 0 ? false : true), RegisterDate = DateTime.Now, CardType = DeviceCardType };
                    BioStationUserCommonStructor.cards.Add(card);
                }

                BioStationUserCommonStructor.CardFlag_BLN = 0;
                // Device auth codes 1020 to 1024 map to common values, for example 1023 becomes 18
                // and 1024 becomes 1; 0 and every unlisted code become 0.
                switch (BioStationUserHDR.authMode)
                {
                    case 0:
                        BioStationUserCommonStructor.authMode = 0;
                        break;
                    case 1020:
                        BioStationUserCommonStructor.authMode = 19;
                        break;
                    case 1021:
                        BioStationUserCommonStructor.authMode = 21;
                        break;
                    case 1022:
                        BioStationUserCommonStructor.authMode = 20;
                        break;
                    case 1023:
                        BioStationUserCommonStructor.authMode = 18;
                        break;
                    case 1024:
                        BioStationUserCommonStructor.authMode = 1;
                        break;
                    default:
                        BioStationUserCommonStructor.authMode = 0;
                        break;
                }
                BioStationUserCommonStructor.authLimitCount = BioStationUserHDR.authLimitCount;

                Byte adminLevel = 0;
                // Only 240 maps to admin level 1; 241 and every other value map to 0.
                switch (BioStationUserHDR.adminLevel)
                {
                    case 240:
                        adminLevel = 1;
                        break;
                    case 241:
                        adminLevel = 0;
                        break;
                }
                BioStationUserCommonStructor.adminLevel = adminLevel;
                BioStationUserCommonStructor.AccessRelay_Toosun = (short)Enums.DeviceRellayState.Enable;
                BioStationUserCommonStructor.accessGroupMask = uint.Parse("4294967294");

                BioStationUserCommonStructor.NumOfFace = new ushort[5];
                BioStationUserCommonStructor.NumOfFaceType = 0;
                BioStationUserCommonStructor.NumOfUpdatedFace = new ushort[5];

                BioStationUserCommonStructor.NumOfFinger = BioStationUserHDR.numOfFinger;
                SQLSelectt sqlSelect = new SQLSelectt();
                System.Data.DataTable dtUser = new DataTable();
                // The stored record for the same user ID is loaded into dtUser, and its row count
                // decides between the not-found status and the field comparison below.
                sqlSelect.GetUserPropertiesFromTblUsers(BioStationUserHDR.ID, ref dtUser);

                if (dtUser.Rows.Count == 0)
                {
                    BioStationUserCommonStructor.StatusInDataBase = 0;

                }
                else
                {

                    // Each row first resets StatusInDataBase to 1, and any mismatch below sets it
                    // to 3; the detail flags are only ever set to true, so they build up across
                    // rows.
                    foreach (System.Data.DataRow row in dtUser.Rows)
                    {
                        BioStationUserCommonStructor.StatusInDataBase = 1;

                        // String.Compare here is case-sensitive, so a name differing only in
                        // letter case counts as different.
                        if (String.Compare(Convert.ToString(row["Name"]), BioStationUserCommonStructor.name) != 0)
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.NameIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;


                        }

                        // These Convert calls throw on a DBNull column, which ends in the catch
                        // and a false return.
                        if (!Convert.ToByte(row["AdminLevel"]).Equals(BioStationUserCommonStructor.adminLevel))
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;


                        }

                        if (!Convert.ToUInt16(row["authMode"]).Equals(BioStationUserCommonStructor.authMode))
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.AuthModeIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;

                        }

                        if (!Convert.ToInt16(row["disabled"]).Equals(BioStationUserCommonStructor.disabled))
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.disabledIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;

                        }
                        if (!Convert.ToInt64(row["startDateTime"]).Equals(BioStationUserCommonStructor.startDateTime))
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.startDateTimeIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;

                        }
                        if (!Convert.ToInt64(row["expireDateTime"]).Equals(BioStationUserCommonStructor.expireDateTime))
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.expireDateTimeIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;

                        }
                        if (Convert.ToString(row["PassWord_String"]) != BioStationUserCommonStructor.password)
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;

                        }
                        // The duress masks are compared by decoding both byte arrays as UTF-8
                        // strings, so the ten stored bytes must match the flag pattern built
                        // above.
                        if (!System.Text.Encoding.UTF8.GetString((byte[])row["duressMask"]).Equals(System.Text.Encoding.UTF8.GetString(BioStationUserCommonStructor.DuressMask)))
                        {
                            BioStationUserCommonStructor.StatusInDataBaseDetail.duressMaskIsDiff = true;
                            BioStationUserCommonStructor.StatusInDataBase = 3;

                        }

                        SQLSelectt sqlSelectT = new SQLSelectt();
                        UserBiometricData userFingerTemplate = new UserBiometricData();
                        // If the user's biometric data cannot be loaded, the method returns false
                        // at once, leaving whatever status and detail flags were already set.
                        if (sqlSelectT.GetBioMetricDataOfOneUserFromDB(BioStationUserHDR.ID, (byte)65, ref userFingerTemplate))
                        {
                            // The finger count is checked against the stored list for the
                            // requested template type; any other template type is always counted
                            // as a mismatch.
                            switch (DeviceTemplateType)
                            {

                                case Enums.UserBioMetricFlag.TorvinixFinger:
                                    if (userFingerTemplate.Infos.TorvinixFinger.Count != BioStationUserHDR.numOfFinger)
                                    {
                                        BioStationUserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                        BioStationUserCommonStructor.StatusInDataBase = 3;

                                    }
                                    break;
                                case Enums.UserBioMetricFlag.AnsiFinger:
                                    if (userFingerTemplate.Infos.AnsiFinger.Count != BioStationUserHDR.numOfFinger)
                                    {
                                        BioStationUserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                        BioStationUserCommonStructor.StatusInDataBase = 3;

                                    }
                                    break;
                                case Enums.UserBioMetricFlag.IsoFinger:
                                    if (userFingerTemplate.Infos.ISOFinger.Count != BioStationUserHDR.numOfFinger)
                                    {
                                        BioStationUserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                        BioStationUserCommonStructor.StatusInDataBase = 3;

                                    }
                                    break;
                                default:
                                    BioStationUserCommonStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                    BioStationUserCommonStructor.StatusInDataBase = 3;
                                    break;
                            }


                            if (BioStationUserCommonStructor.cards == null)
                            {
                                BioStationUserCommonStructor.cards = new List<UserBiometricData.Card>();
                            }

                            // The header gives zero or one card, so a user with two stored cards
                            // of the device's card type, for example, is flagged as a card
                            // mismatch.
                            int CardNumbers = userFingerTemplate.Cards.FindAll(x => x.CardType == DeviceCardType).Count;
                            if (BioStationUserCommonStructor.cards.Count != CardNumbers)
                            {
                                BioStationUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                BioStationUserCommonStructor.StatusInDataBase = 3;
                            }
                            else if (BioStationUserCommonStructor.cards.Count == CardNumbers)
                            {
                                // When the counts agree, card IDs are matched only for Card125 and
                                // CSN; Card1356andCSN32 and CardPepperl are checked by count
                                // alone.
                                switch (DeviceCardType)
                                {

                                    case Enums.CardType.Card1356andCSN32:
                                        break;

                                    case Enums.CardType.Card125:
                                        foreach (UserBiometricData.Card item in BioStationUserCommonStructor.cards)
                                        {
                                            List<UserBiometricData.Card> lstCardCopy = userFingerTemplate.Cards.FindAll(x => x.Brand != (Enums.DeviceBrandFlag)1 && x.CardType == Enums.CardType.Card125 && x.CardID == item.CardID);
                                            // FindAll returns an empty list rather than null when
                                            // nothing matches, so the Count == 0 test is what
                                            // flags a device card missing from the stored cards.
                                            if (lstCardCopy != null && lstCardCopy.Count == 0)
                                            {
                                                BioStationUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                BioStationUserCommonStructor.StatusInDataBase = 3;
                                            }
                                        }
                                        break;

                                    case Enums.CardType.CSN:
                                        foreach (UserBiometricData.Card item in BioStationUserCommonStructor.cards)
                                        {
                                            //Cards cardnumber is CSN number in Biostation
                                            List<UserBiometricData.Card> lstCardCopy = userFingerTemplate.Cards.FindAll(x => x.CardType == Enums.CardType.CSN && x.CardID == item.CardID);
                                            if (lstCardCopy != null && lstCardCopy.Count == 0)
                                            {
                                                BioStationUserCommonStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                BioStationUserCommonStructor.StatusInDataBase = 3;
                                            }
                                        }
                                        break;

                                    case Enums.CardType.CardPepperl:
                                        break;

                                }

                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // True is reached both when no stored row exists and when every row was compared
                // with its biometric data loaded; the caller reads StatusInDataBase to tell these
                // cases apart.
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged with the Core layer and method name before the failure is
                // reported as false.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.Core, "ValidateBioStationUserHDRToCommon", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }

        }


        #endregion

    }
}
