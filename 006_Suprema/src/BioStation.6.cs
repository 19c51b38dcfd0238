/*
 * Enrolls a list of users, read from the database, into one device through the BSSDK batch call
 * BS_EnrollMultipleUserEx. EnrollMultipleUserToDevice_New first checks the device record and the
 * user IDs, loads the matching user rows and opens a device connection. For each batch it builds
 * one BSUserHdrEx header per user and a single flat buffer of 768-byte templates, at most five per
 * user. Lists of more than 40 users go in chunks of 40 with a two-second pause between chunks, and
 * smaller lists go in one call. Per-user outcomes are written into each
 * CommonUserProperties.ResultCode, while the ref ResultCode carries the overall outcome. Shared
 * GlobalVariabl state (progress, message, busy flag) is updated throughout and reset in the final
 * cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;
using AccessControlEnums;
using DAL;
using System.Data;
using System.Threading;
using AccessControlCommon;
namespace Suprema
{
    public partial class BioStation
    {
        /// <summary>
        /// Returns true when every batch it sent reached the device, even if some users were
        /// skipped on the way. Skipped users carry their own code, going by the logged messages:
        /// 432 not in the database, 488 biometric read failed, 414 header conversion failed. On
        /// false, ResultCode holds the reason: 79, 534, 545, 49, 432 or 476 from the checks before
        /// sending, 435 or 204 from a failed SDK call, and 0 after an exception.
        /// </summary>
        public bool EnrollMultipleUserToDevice_New(ref List<CommonUserProperties> UsersList, uint DeviceID, ref ushort ResultCode)
        {
            try
            {
                // The device has to be in the in-memory GlobalVariabl.DeviceList; a missing entry
                // fails with 79 and no database lookup is tried.
                Device_DB device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ResultCode = 79;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Device not found in database."), "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                // Progress is a percentage that the chunked path and the single-call path advance
                // in different ways; the outer finally forces it to 100 on every exit.
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.LiveResult.Message = "Sending users to Device: " + DeviceID;
                // lastIndex is the start of the next chunk in UsersList and range is that chunk's
                // length; both change only in the chunked path.
                int lastIndex = 0;
                int range = 0;
                double increment;
                // Progress step per unit of work. Above 40 users the step is per chunk and the
                // divisor uses integer division: 95 users gives 95/40 = 2 and a step of 50, while
                // three chunks are sent. Up to 40 users the step is per user, e.g. 25 users gives
                // 4. An empty list divides by zero in double arithmetic, which yields infinity
                // rather than an exception.
                if (UsersList.Count > 40)
                    increment = (100d / (UsersList.Count / 40));
                else
                    increment = (100d / UsersList.Count);
                // Set before the remaining checks; the outer finally clears it on every path, the
                // early returns below included.
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                // The header holds 32-bit user IDs, so any requested ID above uint.MaxValue
                // (4294967295) rejects the whole request with 534 before any database or device
                // work.
                if (UsersList.FindAll(x => x.UserID > 4294967295) != null && UsersList.FindAll(x => x.UserID > 4294967295).Count > 0)
                {
                    ResultCode = 534;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Some of user IDs are biger than 4294967295"), "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                // This one SQLSelectt instance serves every database read below, including the
                // three biometric queries made per user in each batch.
                DAL.SQLSelectt sqlSelect = new DAL.SQLSelectt();
                // NoCard counts as not configured and rejects the request with 545; because of
                // this return, the NoCard cases in the card-type switches further down are not
                // reached.
                if (device.CardType == Enums.CardType.NoCard)
                {
                    ResultCode = 545;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("DeviceCardTypeNotSetInDBYet"), "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }

                //GetMe اصلی همه کاربران در حافظه
                DataTable _tblUsers = new DataTable();
                // Fails with 49 both when the query reports an error and when the users table
                // comes back empty.
                if (!sqlSelect.GetAllUsersFromTblUsers(ref _tblUsers) || _tblUsers.Rows.Count == 0)
                {
                    if (_tblUsers != null)
                        _tblUsers.Dispose();
                    ResultCode = 49;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("sqlSelect.GetAllUsersFromTblUsers() return error"), "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                // بر روی همه کاربران در حافظه تک تک جست وجو نکنیم کافی است به کاربران درخواست شده اکتفا شود
                string UserIDs = "";
                foreach (CommonUserProperties user in UsersList)
                {
                    if (UserIDs == "")
                        UserIDs += user.UserID;
                    else
                        UserIDs += "," + user.UserID;
                }
                // The filter keeps only the rows whose user_ID is in the request. Unknown IDs
                // simply have no row, which is why every user is matched again later and a missing
                // match marks only that user.
                List<DataRow> _requestedUsers = _tblUsers.Select("user_ID in(" + UserIDs + ")").ToList();
                _tblUsers.Dispose();

                // Fails with 432 only when none of the requested IDs exist; a partial match
                // carries on and flags the missing users one by one.
                if (_requestedUsers.Count == 0)
                {
                    ResultCode = 432;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Users not found in database."), "Device ID: " + DeviceID.ToString() + " - User IDs: (" + UserIDs + ")", System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                // ConnectToDevice fills slotNumber, which then identifies the connection for every
                // SDK call and for CloseConnection in the inner finally.
                int slotNumber = -1;
                // The second argument grows with the request, 10 per user, so 120 users pass 1200.
                // Whatever code ConnectToDevice wrote into ResultCode is logged and then replaced
                // by 476.
                if (!ConnectionManager.ConnectToDevice(DeviceID, 10 * UsersList.Count, ref slotNumber, ref ResultCode))
                {
                    ResultCode = 476;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("ConnectionManager.ConnectToDevice() return error code: " + ResultCode.ToString()), "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                // Collects one header per user that passes every check, in UsersList_Part order;
                // the SDK call pairs headers with template blocks by that order.
                List<BSUserHdrEx> userHdrEx = new List<BSUserHdrEx>();

                // Gathers the IDs that fail in the current pass; after each pass those users are
                // dropped from UsersList_Part and the list is cleared for the next pass.
                List<ulong> errors = new List<ulong>();
                // The working set for one SDK call: a slice of up to 40 users in the chunked path,
                // or a copy of the whole list otherwise. Users leave it as they fail.
                List<CommonUserProperties> UsersList_Part = new List<CommonUserProperties>();
                try
                {
                    // More than 40 users selects chunked sending with pauses; 40 or fewer go in
                    // one SDK call.
                    if (UsersList.Count > 40)
                    {
                        range = 40;
                        // i serves only the loop test and the log text on failure. The position in
                        // the list is driven by lastIndex, and the loop ends through the break
                        // once lastIndex reaches the end of UsersList.
                        for (int i = lastIndex; i < UsersList.Count; i++)
                        {
                            #region Send part of CommonUserProperties and BSUserHdrEx structures and BiometricData to Device
                            // Every chunk starts with empty error, header and part lists, so
                            // nothing from the previous chunk reaches this SDK call.
                            errors.Clear();
                            userHdrEx.Clear();
                            UsersList_Part.Clear();
                            // GetRange returns a new list holding the same user objects, so a
                            // ResultCode set on a part entry also shows on the UsersList entry.
                            // For 95 users the slices are 0-39, 40-79 and 80-94.
                            UsersList_Part = UsersList.GetRange(lastIndex, range);
                           // لیست زیر باید عیناً شبیه لیست اصلی باشد
                            foreach (CommonUserProperties user in UsersList_Part)
                            {
                                // Compares each row's user_ID, read as ulong, with the requested
                                // UserID; a user without a row gets 432, builds no header and is
                                // skipped for this chunk.
                                DataRow _user = _requestedUsers.Find(x => Convert.ToUInt64(x["user_ID"]) == user.UserID);
                                if (_user == null)
                                {
                                    // کاربری با این مشخصات در دیتابیس نیست
                                    errors.Add(user.UserID);
                                    user.ResultCode = (ushort)432;
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("User not found in database."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                    continue;
                                }
                                // _userTemp is a new object filled from the database row, so the
                                // header sent to the device carries stored values rather than
                                // whatever the caller put into the list entry.
                                CommonUserProperties _userTemp = new CommonUserProperties();

                                // Each column is converted to the width the header conversion
                                // expects. Convert throws on a DBNull in a numeric column, which
                                // ends the whole call in the inner catch with ResultCode 0.
                                _userTemp.accessGroupMask = Convert.ToUInt32(_user["accessGroupMask"]);                             
                                _userTemp.AccessRelay_Obvidor = Convert.ToInt16(_user["AccessRelay_Obvidor"]);                               
                                _userTemp.adminLevel = Convert.ToByte(_user["adminLevel"]);
                                _userTemp.authLimitCount = Convert.ToUInt16(_user["authLimitCount"]);
                                _userTemp.authMode = Convert.ToUInt16(_user["authMode"]);
                                _userTemp.bypassCard = Convert.ToByte(_user["bypassCard"]);
                                _userTemp.CardcustomID = Convert.ToUInt64(_user["CardcustomID"]);
                                _userTemp.CardFlag_BLN = Convert.ToByte(_user["CardFlag_BLN"]);
                                _userTemp.CardversionOrVersion = Convert.ToInt32(_user["version"]);
                                _userTemp.CommandCardFlag_BLN = Convert.ToByte(_user["CommandCardFlag_BLN"]);
                                // The department text comes from a separate lookup by PartID, one
                                // more database call for each user.
                                _userTemp.department = sqlSelect.FindPartNameFromPartID_ToTransferToDevice(Convert.ToInt32(_user["PartID"]));
                                _userTemp.disabled = Convert.ToInt16(_user["disabled"]);
                                _userTemp.Dualmode_BLN = Convert.ToInt32(_user["Dualmode_BLN"]);
                                // A direct cast, so this column has to hold a byte array; a DBNull
                                // value makes the cast throw.
                                _userTemp.DuressMask = (byte[])(_user["DuressMask"]);
                                _userTemp.expireDateTime = Convert.ToInt64(_user["expireDateTime"]);
                                // FingerID_Obvidor takes the user ID narrowed to 32 bits. This
                                // conversion cannot overflow, because the check at the start
                                // already rejected IDs above uint.MaxValue.
                                _userTemp.FingerID_Obvidor = (ulong)Convert.ToUInt32(_user["User_ID"]);
                                // FingerType and NumOfFace are only allocated, zero-filled; among
                                // the biometric counts only NumOfFinger is filled in below.
                                _userTemp.FingerType = new byte[10];
                                _userTemp.FP7000card = Convert.ToString(_user["User_FPcard"]);
                                _userTemp.headerVersion = Convert.ToUInt16(_user["headerVersion"]);
                                _userTemp.name = Convert.ToString(_user["Name"]);
                                _userTemp.NumOfFace = new ushort[5];
                                _userTemp.OPmode_BLN = Convert.ToInt32(_user["OPmode_BLN"]);
                                _userTemp.password = Convert.ToString(_user["password_string"]);
                                _userTemp.PasswordFaceST = (byte[])(_user["Pasword_FaceSTtype"]);
                                _userTemp.reserved = Convert.ToString(_user["reserved"]);
                                _userTemp.Reserved1 = (byte[])(_user["Reserved1"]);
                                _userTemp.Reserved2 = Convert.ToString(_user["Reserved2"]);
                                _userTemp.securityLevel = Convert.ToUInt16(_user["securityLevel"]);
                                _userTemp.startDateTime = Convert.ToInt64(_user["startDateTime"]);
                                // The temporary record is marked as existing in the database,
                                // since it was just read from there.
                                _userTemp.StatusInDataBase = Convert.ToInt32(Enums.UserStatusInDatabase.Exists);
                                _userTemp.StatusInDataBaseDetail = new UserStatusDetail();
                                _userTemp.statusMask = Convert.ToUInt16(_user["statusMask"]);
                                _userTemp.timedAntiPassback = Convert.ToUInt16(_user["timedAntiPassback"]);
                                // The filter used user_ID while these reads use User_ID; DataRow
                                // column lookup falls back to a case-insensitive match when no
                                // exact name matches, so both spellings reach the same column.
                                _userTemp.UserID = Convert.ToUInt64(_user["User_ID"]);

                                // تنظیمات بیومتریک نوع فراخوانی قبلاً از کاربر تعیین شده است
                                Enums.UserBioMetricFlag _temp = Enums.UserBioMetricFlag.NotSet;
                                // Chooses the card flag that is added to the Face flag for the
                                // first biometric query: PROXData adds ProxCard, MIFair adds
                                // MifairCard, and every other type leaves _temp at NotSet.
                                switch (device.CardType)
                                {
                                    case Enums.CardType.NoCard:
                                        break;
                                    case Enums.CardType.PROXData:
                                        _temp = Enums.UserBioMetricFlag.ProxCard;
                                        break;
                                    case Enums.CardType.MIFair:
                                        _temp = Enums.UserBioMetricFlag.MifairCard;
                                        break;
                                    case Enums.CardType.SecondBarcode:
                                        break;
                                    default:
                                        break;
                                }
                                UserBiometricData bioData = new UserBiometricData();
                                // First of three biometric reads per user. This one, with the card
                                // flag plus Face, supplies the card list and the finger counts
                                // used for the header. A failure marks the user 488 and takes its
                                // row out of _requestedUsers.
                                if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(_userTemp.UserID, (int)_temp + (int)Enums.UserBioMetricFlag.Face, ref bioData))
                                {
                                    user.ResultCode = (ushort)488;
                                    // With the row gone, any later lookup of this ID in
                                    // _requestedUsers finds nothing.
                                    _requestedUsers.Remove(_user);
                                    errors.Add(user.UserID);
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method sqlSelect.GetBioMetricDataOfOneUserFromDB() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                    continue;
                                }
                                // NumOfFinger follows the device's template format and is capped
                                // at 5, so 7 stored ANSI fingers give 5. Other template types
                                // leave it at its default.
                                switch (device.TemplateType)
                                {
                                    case Enums.UserBioMetricFlag.SupremaFinger:
                                        _userTemp.NumOfFinger = (ushort)(bioData.Infos.SupremaFinger.Count <= 5 ? bioData.Infos.SupremaFinger.Count : 5);
                                        break;
                                    case Enums.UserBioMetricFlag.ANSIFinger:
                                        _userTemp.NumOfFinger = (ushort)(bioData.Infos.AnsiFinger.Count <= 5 ? bioData.Infos.AnsiFinger.Count : 5);
                                        break;
                                    case Enums.UserBioMetricFlag.ISOFinger:
                                        _userTemp.NumOfFinger = (ushort)(bioData.Infos.ISOFinger.Count <= 5 ? bioData.Infos.ISOFinger.Count : 5);
                                        break;
                                    default:
                                        break;
                                }

                                // A separate BioStation instance converts the temporary record
                                // into the SDK header; a failed conversion marks the user 414 and
                                // skips it.
                                BioStation bes = new BioStation();                              
                                BSUserHdrEx _bsUserHdrEx = new BSUserHdrEx();
                                if (!bes.ValidateBioStationCommonListToUserHDR(_userTemp, ref _bsUserHdrEx))
                                {
                                    user.ResultCode = (ushort)414;
                                    _requestedUsers.Remove(_user);
                                    errors.Add(user.UserID);
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method BioStation.ValidateBioStationCommonListToUserHDR() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                    continue;
                                }
                                #region DataBase validation
                                _userTemp.cards = new List<UserBiometricData.Card>();
                                // Card data overrides what the conversion wrote into the header.
                                // With cards, the first usable card supplies cardID, customID and
                                // bypassCard; with no cards, cardID and customID become 0 and
                                // bypassCard keeps its converted value.
                                if (bioData.Cards != null && bioData.Cards.Count > 0)
                                {
                                    // A PROXData device drops cards whose Brand is Suprema and
                                    // keeps the rest; if that leaves none, the header keeps the
                                    // card values from the conversion.
                                    if (device.CardType == Enums.CardType.PROXData)
                                    {
                                        bioData.Cards.RemoveAll(x => x.Brand == Enums.DeviceBrandFlag.Suprema);
                                    }
                                    if (bioData.Cards.Count > 0)
                                    {
                                        // Only the first remaining card is sent; the casts narrow
                                        // CardID to uint and Card_CustomID to int.
                                        _bsUserHdrEx.cardID = (uint)bioData.Cards[0].CardID;
                                        _bsUserHdrEx.customID = (int)bioData.Cards[0].Card_CustomID;
                                        _bsUserHdrEx.bypassCard = (byte)(bioData.Cards[0].ByPass ? 1 : 0);
                                    }
                                }
                                else
                                {
                                    // No stored cards at all: the header's card ID and custom ID
                                    // are zeroed.
                                    _bsUserHdrEx.cardID = (uint)0;
                                    _bsUserHdrEx.customID = 0;
                                }
                                #endregion

                                // Only users that passed the row lookup, the biometric read and
                                // the conversion reach this line.
                                userHdrEx.Add(_bsUserHdrEx);
                            }

                            // The header array is taken from the headers built so far, in part
                            // order, and is what gets packed for the SDK call below.
                            BSUserHdrEx[] _userHdrArray = userHdrEx.ToArray();
                            // Failed users leave the part so they get no template space and are
                            // not counted in the SDK call; their code is copied onto the matching
                            // UsersList entry first.
                            if (errors.Count > 0)
                            {
                                foreach (ulong id in errors)
                                {
                                    // Both lists hold the same objects here, so the copy reads and
                                    // writes the ResultCode set during the pass.
                                    UsersList.Find(x => x.UserID == id).ResultCode = UsersList_Part.Find(x => x.UserID == id).ResultCode;
                                    UsersList_Part.RemoveAll(x => x.UserID == id);
                                }
                                errors.Clear();
                            }
                           
                            #region amar gereftan ۱

                            // Totals the capped finger counts of the remaining users; the total
                            // sizes the template buffer of this chunk.
                            int temlateCount_part = 0;
                            foreach (CommonUserProperties user in UsersList_Part)
                            {
                                UserBiometricData bioData = new UserBiometricData();
                                // Second biometric read, with the CardBypass flag; its Infos
                                // counts feed the template total and each user's
                                // SuccessTransferedFingerCount.
                                if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)Enums.UserBioMetricFlag.CardBypass, ref bioData))
                                {
                                    user.ResultCode = (ushort)488;
                                    errors.Add(user.UserID);
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method sqlSelect.GetBioMetricDataOfOneUserFromDB() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                    continue;
                                }
                                // Each user adds min(count, 5): users with 2, 7 and 0 stored
                                // fingers of the device's format add 2 + 5 + 0 = 7 templates.
                                switch (device.TemplateType)
                                {
                                    case Enums.UserBioMetricFlag.SupremaFinger:
                                        temlateCount_part = temlateCount_part + (bioData.Infos.SupremaFinger.Count <= 5 ? bioData.Infos.SupremaFinger.Count : 5);
                                        //تعداد تمپلیت های ارسال شده جهت تایید اینکه تمامی فینگرها ارسال شده اند 
                                        user.SuccessTransferedFingerCount = (bioData.Infos.SupremaFinger.Count <= 5 ? (byte)bioData.Infos.SupremaFinger.Count : (byte)5);
                                        break;
                                    case Enums.UserBioMetricFlag.ANSIFinger:
                                        temlateCount_part = temlateCount_part + (bioData.Infos.AnsiFinger.Count <= 5 ? bioData.Infos.AnsiFinger.Count : 5);
                                        user.SuccessTransferedFingerCount = (bioData.Infos.AnsiFinger.Count <= 5 ? (byte)bioData.Infos.AnsiFinger.Count : (byte)5);
                                        break;
                                    case Enums.UserBioMetricFlag.ISOFinger:
                                        temlateCount_part = temlateCount_part + (bioData.Infos.ISOFinger.Count <= 5 ? bioData.Infos.ISOFinger.Count : 5);
                                        //تعداد تمپلیت های ارسال شده جهت تایید اینکه تمامی فینگرها ارسال شده اند 
                                        user.SuccessTransferedFingerCount = (bioData.Infos.ISOFinger.Count <= 5 ? (byte)bioData.Infos.ISOFinger.Count : (byte)5);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Users whose counting read failed are dropped before the buffer is
                            // filled, so they take no template space.
                            if (errors.Count > 0)
                            {
                                foreach (ulong id in errors)
                                {
                                    UsersList.Find(x => x.UserID == id).ResultCode = UsersList_Part.Find(x => x.UserID == id).ResultCode;
                                    UsersList_Part.RemoveAll(x => x.UserID == id);
                                }
                                errors.Clear();
                            }
                            #endregion


                            #region Get BiometricData in part 1 from log and validation
                            // 768 bytes per template, laid end to end: 7 templates need 7 × 768 =
                            // 5376 bytes.
                            byte[] Tempalte = new byte[temlateCount_part * 768];
                            Array.Clear(Tempalte, 0, temlateCount_part * 768);
                            // a is the write offset into Tempalte, advanced by 768 per copied
                            // template, so each user's block follows the previous user's in part
                            // order.
                            int a = 0;
                            foreach (CommonUserProperties user in UsersList_Part)
                            {
                                //GetMe Biometric from db
                                UserBiometricData bioData = new UserBiometricData();
                                // Third biometric read, with the device's own template type,
                                // supplies the template bytes themselves; failure gives 488.
                                if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)device.TemplateType, ref bioData))
                                {
                                    user.ResultCode = (ushort)488;
                                    errors.Add(user.UserID);
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method sqlSelect.GetBioMetricDataOfOneUserFromDB() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                    continue;
                                }
                                // The copy loop is chosen by the device's template format, the
                                // same format used for counting, so the number copied per user
                                // equals the number counted.
                                switch (device.TemplateType)
                                {
                                    case Enums.UserBioMetricFlag.SupremaFinger:
                                        for (int z = 0; z < bioData.SupremaFingers.Count; z++)
                                        {
                                            // Copies exactly 768 bytes from each stored template;
                                            // Array.Copy throws if a stored template is shorter,
                                            // and the inner catch then ends the call.
                                            Array.Copy(bioData.SupremaFingers[z].Template, 0, Tempalte, a, 768);
                                            a = a + 768;
                                            // Stops after index 4, so at most five templates per
                                            // user are copied, the same cap used when counting and
                                            // sizing the buffer.
                                            if (z == 4)
                                                break;
                                        }
                                        break;
                                    case Enums.UserBioMetricFlag.ANSIFinger:
                                        for (int z = 0; z < bioData.AnsiFingers.Count; z++)
                                        {
                                            Array.Copy(bioData.AnsiFingers[z].Template, 0, Tempalte, a, 768);
                                            a = a + 768;
                                            if (z == 4)
                                                break;
                                        }
                                        break;
                                    case Enums.UserBioMetricFlag.ISOFinger:
                                        for (int z = 0; z < bioData.IsoFingers.Count; z++)
                                        {
                                            Array.Copy(bioData.IsoFingers[z].Template, 0, Tempalte, a, 768);
                                            a = a + 768;
                                            if (z == 4)
                                                break;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                // Set for each user whose templates were staged; the enrollment
                                // result below decides what the UsersList entry ends with.
                                user.ResultCode = (ushort)1000;
                            }
                            // Users whose template read failed are removed from the part, so they
                            // are left out of the count passed to the SDK.
                            if (errors.Count > 0)
                            {
                                foreach (ulong id in errors)
                                {
                                    UsersList.Find(x => x.UserID == id).ResultCode = UsersList_Part.Find(x => x.UserID == id).ResultCode;
                                    UsersList_Part.RemoveAll(x => x.UserID == id);
                                }
                                errors.Clear();
                            }
                            #endregion
                            
                            #region array BsuserHdrEx ro copy kone to para if madi alaki bashe
                            // Allocates unmanaged memory for one BSUserHdrEx per remaining user
                            // and writes the headers back to back, the layout the SDK call reads.
                            // userInfo and ptrRunner are class members, so they are shared by
                            // every call made on this instance.
                            userInfo = Marshal.AllocHGlobal(UsersList_Part.Count * Marshal.SizeOf(typeof(BSUserHdrEx)));
                            ptrRunner = userInfo;
                            for (int z = 0; z < UsersList_Part.Count; z++)
                            {
                                // ptrRunner moves by Marshal.SizeOf(BSUserHdrEx) each time; three
                                // headers of size S land at userInfo, userInfo + S and userInfo +
                                // 2S.
                                Marshal.StructureToPtr(_userHdrArray[z], ptrRunner, true);
                                ptrRunner = (IntPtr)((long)ptrRunner + Marshal.SizeOf(typeof(BSUserHdrEx)));
                            }
                            #endregion

                            // Sends the user count, the packed headers and the template buffer
                            // over the connection held in slotNumber.
                            int enrollResult = Suprema.BSSDK.BS_EnrollMultipleUserEx(slotNumber, UsersList_Part.Count, userInfo, Tempalte);
                            // The header block is freed right after the call and before the result
                            // is checked, so the success path and the failure path both release
                            // it.
                            Marshal.FreeHGlobal(userInfo);
                            // Anything other than BS_SDK_SUCCESS fails the whole method; chunks
                            // sent earlier stay on the device and later chunks are not sent.
                            if (enrollResult != (int)BioStationCommonData.CodeLibrary.ReturnCode.BS_SDK_SUCCESS)
                            {
                                // The SDK result -310 is reported as 435, every other failure as
                                // 204.
                                if (enrollResult == -310)
                                    ResultCode = 435;
                                else
                                    ResultCode = 204;
                                // Only the users in this failed call receive the SDK-derived code;
                                // users skipped earlier keep their own codes.
                                foreach (CommonUserProperties User in UsersList_Part)
                                {
                                    UsersList.Find(x => x.UserID == User.UserID).ResultCode = ResultCode;
                                }

                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method BSSDK.BS_EnrollMultipleUserEx() returned with error code: " + enrollResult.ToString()), "Device ID: " + DeviceID.ToString() + " - Error in sending part: " + i.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                return false;
                            }

                            // On success every user sent in this chunk is marked 1000 in
                            // UsersList.
                            foreach (CommonUserProperties User in UsersList_Part)
                            {
                                UsersList.Find(x => x.UserID == User.UserID).ResultCode = (ushort)1000;
                            }
                            // Moves to the next slice and sizes it at 40 or the remainder. With 95
                            // users, after the second chunk lastIndex is 80 and range is 15; after
                            // the third, lastIndex is 95, which triggers the break.
                            lastIndex = lastIndex + 40;
                            range = ((UsersList.Count - lastIndex) > 40) ? 40 : (UsersList.Count - lastIndex);


                            //تمام کاربران ارسال شده اند
                            if (lastIndex >= UsersList.Count || range <= 0)
                                break;

                            // Waits two seconds between chunks; the break above comes first, so
                            // there is no wait after the last chunk.
                            System.Threading.Thread.Sleep(2000);
                            // Progress grows once per finished chunk except the last; the outer
                            // finally then sets 100.
                            GlobalVariabl.LiveResult.Progress += increment;
                            #endregion
                        }
                    }
                    else
                    {
                        // With 40 users or fewer the whole list is one part and one SDK call; the
                        // steps mirror the chunked path.
                        UsersList_Part.AddRange(UsersList);

                        #region کارت و تمپلیت ها از دیتابیس و انجام اعتبار سنجی و جمع آوری در آرایه
                        foreach (CommonUserProperties user in UsersList_Part)
                        {
                            // Progress rises by the per-user step before any check, so skipped
                            // users advance it too; it is reset to 0 once the headers are built.
                            GlobalVariabl.LiveResult.Progress += increment;

                            // Same lookup as the chunked path; an unmatched user gets 432 and
                            // builds no header.
                            DataRow _user = _requestedUsers.Find(x => Convert.ToUInt64(x["user_ID"]) == user.UserID);
                            if (_user == null)
                            {
                                // کاربری با این مشخصات در دیتابیس نیست
                                errors.Add(user.UserID);
                                user.ResultCode = (ushort)432;
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("User not found in database."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                continue;
                            }
                            CommonUserProperties _userTemp = new CommonUserProperties();

                            _userTemp.accessGroupMask = Convert.ToUInt32(_user["accessGroupMask"]);
                            _userTemp.AccessRelay_Obvidor = Convert.ToInt16(_user["AccessRelay_Obvidor"]);
                            _userTemp.adminLevel = Convert.ToByte(_user["adminLevel"]);
                            _userTemp.authLimitCount = Convert.ToUInt16(_user["authLimitCount"]);
                            _userTemp.authMode = Convert.ToUInt16(_user["authMode"]);
                            _userTemp.bypassCard = Convert.ToByte(_user["bypassCard"]);
                            _userTemp.CardcustomID = Convert.ToUInt64(_user["CardcustomID"]);
                            _userTemp.CardFlag_BLN = Convert.ToByte(_user["CardFlag_BLN"]);
                            _userTemp.CardversionOrVersion = Convert.ToInt32(_user["version"]);
                            _userTemp.CommandCardFlag_BLN = Convert.ToByte(_user["CommandCardFlag_BLN"]); ;
                            _userTemp.department = sqlSelect.FindPartNameFromPartID_ToTransferToDevice(Convert.ToInt32(_user["PartID"]));
                            _userTemp.disabled = Convert.ToInt16(_user["disabled"]);
                            _userTemp.Dualmode_BLN = Convert.ToInt32(_user["Dualmode_BLN"]);
                            _userTemp.DuressMask = (byte[])(_user["DuressMask"]);
                            _userTemp.expireDateTime = Convert.ToInt64(_user["expireDateTime"]);
                            // Same 32-bit narrowing of the stored user ID as in the chunked path,
                            // covered by the uint.MaxValue check at the start.
                            _userTemp.FingerID_Obvidor = (ulong)Convert.ToUInt32(_user["User_ID"]);
                            _userTemp.FingerType = new byte[10];
                            _userTemp.FP7000card = Convert.ToString(_user["User_FPcard"]);
                            _userTemp.headerVersion = Convert.ToUInt16(_user["headerVersion"]);
                            _userTemp.name = Convert.ToString(_user["Name"]);
                            _userTemp.NumOfFace = new ushort[5];
                            _userTemp.OPmode_BLN = Convert.ToInt32(_user["OPmode_BLN"]);
                            _userTemp.password = Convert.ToString(_user["password_string"]);
                            _userTemp.PasswordFaceST = (byte[])(_user["Pasword_FaceSTtype"]);
                            _userTemp.reserved = Convert.ToString(_user["reserved"]);
                            _userTemp.Reserved1 = (byte[])(_user["Reserved1"]);
                            _userTemp.Reserved2 = Convert.ToString(_user["Reserved2"]);
                            _userTemp.securityLevel = Convert.ToUInt16(_user["securityLevel"]);
                            _userTemp.startDateTime = Convert.ToInt64(_user["startDateTime"]);
                            _userTemp.StatusInDataBase = Convert.ToInt32(Enums.UserStatusInDatabase.Exists);
                            _userTemp.StatusInDataBaseDetail = new UserStatusDetail();
                            _userTemp.statusMask = Convert.ToUInt16(_user["statusMask"]);
                            _userTemp.timedAntiPassback = Convert.ToUInt16(_user["timedAntiPassback"]);
                            _userTemp.UserID = Convert.ToUInt64(_user["User_ID"]);

                            // تنظیمات بیومتریک نوع فراخوانی قبلاً از کاربر تعیین شده است
                            Enums.UserBioMetricFlag _temp = Enums.UserBioMetricFlag.NotSet;
                            switch (device.CardType)
                            {
                                case Enums.CardType.NoCard:
                                    break;
                                case Enums.CardType.PROXData:
                                    _temp = Enums.UserBioMetricFlag.ProxCard;
                                    break;
                                case Enums.CardType.MIFair:
                                    _temp = Enums.UserBioMetricFlag.MifairCard;
                                    break;
                                case Enums.CardType.SecondBarcode:
                                    break;
                                default:
                                    break;
                            }
                            UserBiometricData bioData = new UserBiometricData();
                            // First biometric read, with the card flag plus Face, for the header's
                            // card fields and the finger count; a failure gives 488 and removes
                            // the row.
                            if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(_userTemp.UserID, (int)_temp + (int)Enums.UserBioMetricFlag.Face, ref bioData))
                            {
                                user.ResultCode = (ushort)488;
                                _requestedUsers.Remove(_user);
                                errors.Add(user.UserID);
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method sqlSelect.GetBioMetricDataOfOneUserFromDB() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                continue;
                            }
                            // NumOfFinger is capped at 5 and follows the device's template format;
                            // other formats leave it at its default.
                            switch (device.TemplateType)
                            {
                                case Enums.UserBioMetricFlag.SupremaFinger:
                                    _userTemp.NumOfFinger = (ushort)(bioData.Infos.SupremaFinger.Count <= 5 ? bioData.Infos.SupremaFinger.Count : 5);
                                    break;
                                case Enums.UserBioMetricFlag.ANSIFinger:
                                    _userTemp.NumOfFinger = (ushort)(bioData.Infos.AnsiFinger.Count <= 5 ? bioData.Infos.AnsiFinger.Count : 5);
                                    break;
                                case Enums.UserBioMetricFlag.ISOFinger:
                                    _userTemp.NumOfFinger = (ushort)(bioData.Infos.ISOFinger.Count <= 5 ? bioData.Infos.ISOFinger.Count : 5);
                                    break;
                                default:
                                    break;
                            }

                            // Converts the temporary record into a BSUserHdrEx through a separate
                            // instance; a failure gives 414 and drops the user.
                            BioStation bes = new BioStation();
                            
                            BSUserHdrEx _bsUserHdrEx = new BSUserHdrEx();
                            if (!bes.ValidateBioStationCommonListToUserHDR(_userTemp, ref _bsUserHdrEx))
                            {
                                user.ResultCode = (ushort)414;
                                _requestedUsers.Remove(_user);
                                errors.Add(user.UserID);
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method BioStation.ValidateBioStationCommonListToUserHDR() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                continue;
                            }


                            #region DataBase validation
                            // The card fields below go straight into the header, overriding the
                            // converted values when cards exist.
                            _userTemp.cards = new List<UserBiometricData.Card>();
                            if (bioData.Cards != null && bioData.Cards.Count > 0)
                            {
                                if (device.CardType == Enums.CardType.PROXData)
                                {
                                    // PROXData devices ignore cards whose Brand is Suprema; the
                                    // first remaining card fills cardID, customID and bypassCard.
                                    bioData.Cards.RemoveAll(x => x.Brand == Enums.DeviceBrandFlag.Suprema);
                                }
                                if (bioData.Cards.Count > 0)
                                {
                                    _bsUserHdrEx.cardID = (uint)bioData.Cards[0].CardID;
                                    _bsUserHdrEx.customID = (int)bioData.Cards[0].Card_CustomID;
                                    _bsUserHdrEx.bypassCard = (byte)(bioData.Cards[0].ByPass ? 1 : 0);
                                }
                            }
                            else
                            {
                                // No stored cards at all: the header's card ID and custom ID are
                                // zeroed.
                                _bsUserHdrEx.cardID = (uint)0;
                                _bsUserHdrEx.customID = 0;
                            }
                            #endregion

                            // The header is kept in part order; only users that passed every check
                            // reach this line.
                            userHdrEx.Add(_bsUserHdrEx);
                        }
                        // برای کاربرانی که خطا داشتند دیگر در چرخه ثبت دستگاه نباید در نظر گرفته شوند چرا که این کاربران ارسال نخواهند شد
                        // این بترتیب تعداد فیلد های کاربرانی را که قرار است ارسال شوند بدست می آورد کاربرانی که خطا دارند ارسال نخواهند شد و تعدادشان در نظر گرفته نمی شود
                        BSUserHdrEx[] a = userHdrEx.ToArray();

                        // Users that failed the header stage leave the part before templates are
                        // counted, so they take no buffer space and are not in the SDK count.
                        if (errors.Count > 0)
                        {
                            foreach (ulong id in errors)
                            {
                                UsersList.Find(x => x.UserID == id).ResultCode = UsersList_Part.Find(x => x.UserID == id).ResultCode;
                                UsersList_Part.RemoveAll(x => x.UserID == id);
                            }
                            errors.Clear();
                        }
                        #endregion

                        #region amar gereftan ۲
                        // Progress restarts at 0 here and then jumps to 30, 80 and 100 at fixed
                        // stages of the single-call path.
                        GlobalVariabl.LiveResult.Progress = 0;
                        int templateCount = 0;
                        foreach (CommonUserProperties user in UsersList_Part)
                        {
                            UserBiometricData bioData = new UserBiometricData();
                            // Second read, with CardBypass, gives the capped finger counts that
                            // size the buffer and set SuccessTransferedFingerCount.
                            if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)Enums.UserBioMetricFlag.CardBypass, ref bioData))
                            {
                                user.ResultCode = (ushort)488;
                                errors.Add(user.UserID);
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method sqlSelect.GetBioMetricDataOfOneUserFromDB() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                continue;
                            }
                            // Each user adds min(count, 5) templates, e.g. 3 users with 4, 9 and 3
                            // fingers add 4 + 5 + 3 = 12.
                            switch (device.TemplateType)
                            {
                                case Enums.UserBioMetricFlag.SupremaFinger:
                                    templateCount = templateCount + (bioData.Infos.SupremaFinger.Count <= 5 ? bioData.Infos.SupremaFinger.Count : 5);
                                    //تعداد تمپلیت های ارسال شده جهت تایید اینکه تمامی فینگرها ارسال شده اند 
                                    user.SuccessTransferedFingerCount = (bioData.Infos.SupremaFinger.Count <= 5 ? (byte)bioData.Infos.SupremaFinger.Count : (byte)5);
                                    break;
                                case Enums.UserBioMetricFlag.ANSIFinger:
                                    templateCount = templateCount + (bioData.Infos.AnsiFinger.Count <= 5 ? bioData.Infos.AnsiFinger.Count : 5);
                                    user.SuccessTransferedFingerCount = (bioData.Infos.AnsiFinger.Count <= 5 ? (byte)bioData.Infos.AnsiFinger.Count : (byte)5);
                                    break;
                                case Enums.UserBioMetricFlag.ISOFinger:
                                    templateCount = templateCount + (bioData.Infos.ISOFinger.Count <= 5 ? bioData.Infos.ISOFinger.Count : 5);
                                    //تعداد تمپلیت های ارسال شده جهت تایید اینکه تمامی فینگرها ارسال شده اند 
                                    user.SuccessTransferedFingerCount = (bioData.Infos.ISOFinger.Count <= 5 ? (byte)bioData.Infos.ISOFinger.Count : (byte)5);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Users whose counting read failed are dropped before the buffer is
                        // allocated, so the total covers only users still in the part.
                        if (errors.Count > 0)
                        {
                            foreach (ulong id in errors)
                            {
                                UsersList.Find(x => x.UserID == id).ResultCode = UsersList_Part.Find(x => x.UserID == id).ResultCode;
                                UsersList_Part.RemoveAll(x => x.UserID == id);
                            }
                            errors.Clear();
                        }
                        #endregion

                        #region Get BiometricData from log and validation
                        // Same sizing as the chunked path: templateCount × 768 bytes, so 12
                        // templates need 9216 bytes.
                        byte[] Tempalte = new byte[templateCount * 768];
                        Array.Clear(Tempalte, 0, templateCount * 768);
                        GlobalVariabl.LiveResult.Progress = 30;
                        // a1 is the running write offset into Tempalte, advanced 768 bytes per
                        // copied template.
                        int a1 = 0;
                        foreach (CommonUserProperties user in UsersList_Part)
                        {
                            //GetMe Biometric from db
                            UserBiometricData bioData = new UserBiometricData();
                            // Third read, with the device's TemplateType, yields the template
                            // bytes; a failure gives 488 and removes the user after the pass.
                            if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)device.TemplateType, ref bioData))
                            {
                                user.ResultCode = (ushort)488;
                                errors.Add(user.UserID);
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method sqlSelect.GetBioMetricDataOfOneUserFromDB() return error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                continue;
                            }
                            switch (device.TemplateType)
                            {
                                case Enums.UserBioMetricFlag.SupremaFinger:
                                    for (int z = 0; z < bioData.SupremaFingers.Count; z++)
                                    {
                                        // Each copy moves 768 bytes to offset a1; the break at
                                        // index 4 keeps every user at five templates at most.
                                        Array.Copy(bioData.SupremaFingers[z].Template, 0, Tempalte, a1, 768);
                                        a1 = a1 + 768;
                                        if (z == 4)
                                            break;
                                    }
                                    break;
                                case Enums.UserBioMetricFlag.ANSIFinger:
                                    for (int z = 0; z < bioData.AnsiFingers.Count; z++)
                                    {
                                        Array.Copy(bioData.AnsiFingers[z].Template, 0, Tempalte, a1, 768);
                                        a1 = a1 + 768;
                                        if (z == 4)
                                            break;
                                    }
                                    break;
                                case Enums.UserBioMetricFlag.ISOFinger:
                                    for (int z = 0; z < bioData.IsoFingers.Count; z++)
                                    {
                                        Array.Copy(bioData.IsoFingers[z].Template, 0, Tempalte, a1, 768);
                                        a1 = a1 + 768;
                                        if (z == 4)
                                            break;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // Provisional success for each staged user; the code derived from the
                            // SDK result replaces it if the enrollment call fails.
                            user.ResultCode = (ushort)Enums.SupremaAccessError.Success;
                        }
                        // Users whose template read failed are removed before the header block is
                        // packed, so they are not counted in the SDK call.
                        if (errors.Count > 0)
                        {
                            foreach (ulong id in errors)
                            {
                                UsersList.Find(x => x.UserID == id).ResultCode = UsersList_Part.Find(x => x.UserID == id).ResultCode;
                                UsersList_Part.RemoveAll(x => x.UserID == id);
                            }
                            errors.Clear();
                        }
                        #endregion
                        
                        // Marks the point where all database work is done and only packing and the
                        // SDK call remain.
                        GlobalVariabl.LiveResult.Progress = 80;

                        #region array BsuserHdrEx ro copy kone to para if madi alaki bashe
                        // Packs a[i] for each remaining user into unmanaged memory, one header
                        // after another, for the SDK call.
                        userInfo = Marshal.AllocHGlobal(UsersList_Part.Count * Marshal.SizeOf(typeof(BSUserHdrEx)));
                        ptrRunner = userInfo;
                        for (int i = 0; i < UsersList_Part.Count; i++)
                        {
                            Marshal.StructureToPtr(a[i], ptrRunner, true);
                            ptrRunner = (IntPtr)((long)ptrRunner + Marshal.SizeOf(typeof(BSUserHdrEx)));
                        }
                        #endregion
                         
                           // One call enrolls every remaining user over the connection from
                           // ConnectToDevice; the header block is freed right after, before the
                           // result is checked.
                           int enrollResult = Suprema.BSSDK.BS_EnrollMultipleUserEx(slotNumber, UsersList_Part.Count, userInfo, Tempalte);
                           Marshal.FreeHGlobal(userInfo);
                        if (enrollResult != (int)BioStationCommonData.CodeLibrary.ReturnCode.BS_SDK_SUCCESS)
                        {
                            // Same mapping as the chunked path: -310 gives 435, other failures
                            // give 204, applied to each user in the call before returning false.
                            if (enrollResult == -310)
                                ResultCode = 435;
                            else
                                ResultCode = 204;
                            foreach (CommonUserProperties User in UsersList_Part)
                            {
                                UsersList.Find(x => x.UserID == User.UserID).ResultCode = ResultCode;
                            }

                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", new Exception("Method BSSDK.BS_EnrollMultipleUserEx() returned with error code: " + enrollResult.ToString()),"Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                            return false;
                        }

                        // On success each sent user's UsersList entry gets
                        // SupremaAccessError.Success.
                        foreach (CommonUserProperties User in UsersList_Part)
                        {
                            UsersList.Find(x => x.UserID == User.UserID).ResultCode = (ushort)Enums.SupremaAccessError.Success;
                        }
                        // Set at the end of the single-call path; the outer finally sets the same
                        // value on every exit.
                        GlobalVariabl.LiveResult.Progress = 100;
                    }
                    // از بلاک ثبت نام خارج می شویم
                }
                catch (Exception ex)
                {
                    // Any exception after connecting, such as a failed conversion or copy, sets 0
                    // and returns false; the finally below still closes the connection.
                    ResultCode = 0;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", ex, "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                finally
                {
                    // Runs on every exit from the inner block, including the returns after a
                    // failed SDK call, so the slot is released once the connection is open.
                    ConnectionManager.CloseConnection(DeviceID, slotNumber);
                }

                // Reached only when every SDK call succeeded; per-user failures before sending do
                // not change this overall success.
                ResultCode = (ushort)Enums.SupremaAccessError.Success;
                return true;
            }
            catch (Exception ex)
            {
                // Catches exceptions raised before the connection was opened, or escaping the
                // inner handlers, and reports 0.
                ResultCode = 0;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Drive, "EnrollMultipleUserToDevice_New", ex, "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs on every exit, the early returns included: progress is pinned at 100 and
                // the busy flag set at the start is cleared.
                GlobalVariabl.LiveResult.Progress = 100;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                // Forces a full collection and waits for pending finalizers after each call, which
                // blocks the calling thread until they finish.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
