/*
 * Sends a batch of users, with their cards, PIN, photo and face templates, to a BioStar 2 face
 * device through the Suprema SDK, then rewrites the device's operator list. The method loads each
 * requested user's record and biometric data from the database. Users whose data cannot be read
 * are dropped, and their per-user result code is written back into the caller's list. The rest are
 * packed into BS2UserBlob structures with unmanaged card and face buffers, deleted from the device
 * and enrolled in one SDK call, after which the device's auth configuration is read, merged with
 * admin users and written back. Progress goes to GlobalVariabl.LiveResult, the instance fields
 * BS2SimpleDeviceInfo, BS2AuthConfig, BS2ErrorCode, userBlobs and the card and face cursors are
 * overwritten on each call, and the finally block disconnects the device on every return path.
 */
using EncryptionLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using System.Diagnostics;
using System.Data;
using DAL;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Suprema;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        /// <summary>
        /// Returns true only when the auth config is written back. ResultCode carries the batch
        /// outcome, for example 1000 after a successful enrol, and each entry in UserList gets its
        /// own ResultCode. A failed enrol alone does not make the method return false.
        /// </summary>
        public bool EnrollMultiUserToFFaceDevice_New(Device_DB device, ref List<CommonUserProperties> UserList, ref ushort ResultCode)
        {
            try
            {
                // Progress is reset here and again before each later phase; each per-user pass
                // adds the same step, so a pass ends near 100.
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.LiveResult.Message = "Sending Users To DeviceID: " + device.Id;
                uint result = 500;
                // Per-user progress step: with 4 users it is 25, so four increments reach 100. The
                // division is done in double, so an empty list gives infinity rather than an
                // exception.
                double percentage = (100d / UserList.Count);

                SQLSelectt sqlSelect = new SQLSelectt();

                // Checked before connecting; the finally block still calls Disconnect on this
                // early return.
                if (device.CardType == Enums.CardType.UnknownCardType)
                {
                    ResultCode = 545;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", new Exception("Device card type is unknown."), "Device ID: " + device.Id, EventLogEntryType.Error);
                    return false;
                }

                // Connect reports its own error through BS2ErrorCode; only ResultCode 392 is set
                // here.
                if (!Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode, ref result, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }

                this.BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                // Device info is kept in a field and read later to decide whether cards, names,
                // PINs and faces are packed into each blob.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, device.Id, out this.BS2SimpleDeviceInfo);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 388;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", new Exception("The method API.BS2_GetDeviceInfo() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Error);
                    return false;
                }

                DataTable dtblUsers = new DataTable();
                // The single | evaluates both sides, so Rows.Count is read even when the query
                // call returned false; an empty table is treated as an error too.
                if (!sqlSelect.GetAllUsersFromTblUsersToTransferToSuprema2(ref dtblUsers) | dtblUsers.Rows.Count == 0)
                {
                    if (dtblUsers != null)
                        dtblUsers.Dispose();

                    // A failed query or an empty table stops the whole batch with 49.
                    ResultCode = 49;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", new Exception("The method sqlSelect.GetAllUsersFromTblUsersToTransferToSuprema2() returned with error."), "Device ID: " + device.Id, EventLogEntryType.Error);
                    return false;
                }

                // Builds a comma list for the DataTable filter, e.g. users 5, 7 and 9 give "5,7,9"
                // and the filter "user_ID in(5,7,9)".
                string userId = "";

                foreach (var user in UserList)
                {
                    if (userId == "")
                        userId += user.UserID;
                    else
                        userId += "," + user.UserID;
                }

                List<DataRow> usersFromDB = dtblUsers.Select("user_ID in(" + userId + ")").ToList();
                // The table is disposed right after filtering; the selected DataRow objects are
                // still read below.
                dtblUsers.Dispose();

                if (usersFromDB.Count == 0)
                {
                    // None of the requested IDs exist in the database, so the whole batch stops
                    // with 432.
                    ResultCode = 432;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", new Exception("Users not found in database."), "Device ID: " + device.Id + " - User IDs: (" + userId + ")", EventLogEntryType.Error);
                    return false;
                }

                int count = 0;
                // Users that fail are collected here by ID and removed from allUsers after each
                // pass, so only fully prepared users are enrolled.
                var usersListForRemove = new List<ulong>();
                var allUsers = new List<CommonUserProperties>();

                // allUsers holds the same objects as UserList (members are assigned through the
                // foreach variable, so the type is a class). Fields set below are therefore
                // visible to the caller too; only ResultCode is copied back explicitly on removal.
                allUsers.AddRange(UserList);

                foreach (CommonUserProperties user in allUsers)
                {
                    try
                    {
                        GlobalVariabl.LiveResult.Progress += percentage;

                        // Users requested but missing from the filtered rows get result 432 and
                        // are skipped.
                        DataRow userRow = usersFromDB.Find(r => Convert.ToUInt64(r["User_ID"]) == user.UserID);
                        if (userRow == null)
                        {
                            usersListForRemove.Add(user.UserID);
                            user.ResultCode = 432;
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", new Exception("User not found in database."), "Device ID: " + device.Id + " - User ID: " + user.UserID, EventLogEntryType.Error);
                            continue;
                        }

                        user.accessGroupMask = Convert.ToUInt32(userRow["accessGroupMask"]);
                        user.adminLevel = Convert.ToByte(userRow["adminLevel"]);
                        user.authLimitCount = Convert.ToUInt16(userRow["authLimitCount"]);
                        user.authMode = Convert.ToUInt16(userRow["authMode"]);
                        user.bypassCard = Convert.ToByte(userRow["bypassCard"]);
                        user.department = sqlSelect.FindPartNameFromPartID_ToTransferToDevice((int)userRow["PartID"]);
                        user.disabled = Convert.ToInt16(userRow["disabled"]);
                        // A null duress mask becomes a two-byte zero array.
                        user.DuressMask = userRow["DuressMask"] is DBNull ? new byte[2] : (byte[])userRow["DuressMask"];
                        user.expireDateTime = Convert.ToInt64(userRow["expireDateTime"]);
                        user.name = (string)userRow["Name"];
                        user.NumOfFace = new ushort[5];
                        EncryptionLayer.Encryption encryption = new EncryptionLayer.Encryption();
                        // The password is decrypted only when the column holds a non-empty string;
                        // otherwise user.password keeps whatever value it already had.
                        if (userRow["password_string"] != null && (string)userRow["password_string"] != "")
                        {
                            user.password = encryption.AES_Decrypt((string)userRow["password_string"]);
                        }
                        user.securityLevel = Convert.ToUInt16(userRow["securityLevel"]);
                        user.startDateTime = Convert.ToInt64(userRow["startDateTime"]);
                        user.StatusInDataBase = 4;
                        user.statusMask = Convert.ToUInt16(userRow["statusMask"]);
                        // UserID is reassigned from the row; since the row was matched on this ID,
                        // the value does not change.
                        user.UserID = Convert.ToUInt64(userRow["User_ID"]);

                        UserBiometricData userBiometricData = new UserBiometricData();
                        int templateTypeFlag = (int)Enums.UserBioMetricFlag.FaceSuprema;

                        // This first fetch uses the BioStar 2 face flag and only supplies the face count and
                        // the cards. The face templates themselves are fetched again later using
                        // the device's own template type.
                        if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, templateTypeFlag, ref userBiometricData))
                        {
                            user.ResultCode = 488;
                            // The row is also removed from usersFromDB, and the user is queued for
                            // removal like the other failures.
                            usersFromDB.Remove(userRow);
                            usersListForRemove.Add(user.UserID);
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + device.Id + " - User ID: " + user.UserID + " - Biometric flag: " + templateTypeFlag, EventLogEntryType.Error);
                            continue;
                        }

                        // Face devices get no fingerprints. The face count from this fetch later
                        // sizes the face buffer through numFaces.
                        user.NumOfFinger = 0;
                        user.NumOfFaceType = (ushort)userBiometricData.Infos.Suprema2Face.FaceCount;

                        #region Add Cards

                        user.cards = new List<UserBiometricData.Card>();

                        // Only cards whose format matches the device's card type are kept, ordered
                        // by Card_Custom and capped at 8. Both HID 26 types use the H10301 26-bit
                        // format, while WEIGAND37H1 and any unlisted type add no cards.
                        switch (device.CardType)
                        {
                            case Enums.CardType.PROXI_INTERLOCK_HID_26:
                                foreach (UserBiometricData.Card card in userBiometricData.Cards.FindAll(u => u.Type == (int)Enums.CardFormat.PROXI_WIEGAND_H10301_26).OrderBy(u => u.Card_Custom).ToList())
                                {
                                    user.cards.Add(card);

                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;

                            case Enums.CardType.WEIGAND34:
                                foreach (UserBiometricData.Card card in userBiometricData.Cards.FindAll(u => u.Type == (int)Enums.CardFormat.PROXI_WIEGAND_H10304_34).OrderBy(u => u.Card_Custom).ToList())
                                {
                                    user.cards.Add(card);

                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;

                            case Enums.CardType.WEIGAND37H1:
                                break;

                            case Enums.CardType.CORPOREATE1000_35:
                                foreach (UserBiometricData.Card card in userBiometricData.Cards.FindAll(u => u.Type == (int)Enums.CardFormat.CORPOREATE1K35).OrderBy(u => u.Card_Custom).ToList())
                                {
                                    user.cards.Add(card);

                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;

                            case Enums.CardType.PROXI_INTERLOCK_HID_26_BELGIUM:
                                foreach (UserBiometricData.Card card in userBiometricData.Cards.FindAll(u => u.Type == (int)Enums.CardFormat.PROXI_WIEGAND_H10301_26).OrderBy(u => u.Card_Custom).ToList())
                                {
                                    user.cards.Add(card);

                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Any exception while reading a row, such as a failed cast, marks the user
                        // 432 and queues it for removal, so one bad row does not stop the batch.
                        user.ResultCode = 432;
                        usersListForRemove.Add(user.UserID);
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", ex, "Device ID: " + device.Id + " - User ID: " + user.UserID, EventLogEntryType.Error);
                        continue;
                    }

                    count++;
                    Console.WriteLine(count);
                }

                // Copies each failed user's code into the caller's list and drops the user from
                // allUsers before blobs are built. Find succeeds here because every queued ID came
                // from UserList.
                if (usersListForRemove.Count > 0)
                {
                    foreach (ulong item in usersListForRemove)
                    {
                        UserList.Find(u => u.UserID == item).ResultCode = allUsers.Find(u => u.UserID == item).ResultCode;
                        allUsers.RemoveAll(u => u.UserID == item);
                    }

                    usersListForRemove.Clear();
                }

                // Progress restarts for the packing pass.
                GlobalVariabl.LiveResult.Progress = 0;

                List<BS2UserBlob> listObjects = new List<BS2UserBlob>();
                foreach (var user in allUsers)
                {
                    GlobalVariabl.LiveResult.Progress += percentage;

                    BS2UserBlob supUser = new BS2UserBlob { user = Util.AllocateStructure<BS2User>() };

                    // The user ID goes to the device as decimal UTF-8 text in a zero-filled
                    // 32-byte field, e.g. 1234 becomes the bytes of "1234" followed by 28 zeros.
                    supUser.user.userID = new byte[32];

                    Array.Clear(supUser.user.userID, 0, 32);

                    var userID = user.UserID.ToString();
                    var byteValues = Encoding.UTF8.GetBytes(userID);

                    Array.Copy(byteValues, 0, supUser.user.userID, 0, byteValues.Length);
                    supUser.user.faceChecksum = 0;
                    supUser.user.formatVersion = 0;
                    supUser.user.flag = 0;
                    supUser.user.version = 0;
                    supUser.user.numFingers = 0;

                    // numCards is set again after the card buffer is built, under the same
                    // condition.
                    if (this.BS2SimpleDeviceInfo.cardSupported == 1 && user.cards.Count != 0)
                    {
                        supUser.user.numCards = (byte)user.cards.Count;
                    }
                    else
                        supUser.user.numCards = 0;

                    supUser.user.numFaces = (byte)user.NumOfFaceType;

                    #region Setting  ===>> User start and expire time, supervision level

                    try
                    {
                        // Falls back to 0 if the conversion throws; endTime below follows the same
                        // pattern with its own fallback.
                        supUser.setting.startTime = (uint)user.startDateTime;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                        supUser.setting.startTime = 0;
                    }

                    // The common security level is mapped to the device's own value before being
                    // stored as a byte.
                    supUser.setting.securityLevel = (byte)SecurityLevel.GetDevicePrivateSecurityLevelFromCommon(Enums.DeviceType.BS2_OBJECT_TYPE_DEVICE, user.securityLevel);

                    //We're gonna detect auth mode automaticall via application
                    supUser.setting.idAuthMode = (byte)255;
                    supUser.setting.fingerAuthMode = (byte)255;
                    supUser.setting.cardAuthMode = (byte)255;
                    try
                    {
                        supUser.setting.endTime = (uint)user.expireDateTime;
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFFaceDevice_New", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                        // On failure the end time falls back to the fixed value 4294960000 rather
                        // than to 0.
                        supUser.setting.endTime = 4294960000;
                    }

                    #endregion

                    // Names are sent as UTF-8 truncated to 192 bytes, and only if the device
                    // supports names; otherwise the field stays all zero.
                    supUser.name = new Byte[192];
                    Array.Clear(supUser.name, 0, 192);

                    if (this.BS2SimpleDeviceInfo.userNameSupported == 1 && user.name != String.Empty && user.name != "")
                    {
                        var data = Encoding.UTF8.GetBytes(user.name);
                        Array.Copy(data, 0, supUser.name, 0, (data.Length <= 192) ? data.Length : 192);
                    }

                    supUser.photo.size = 0;
                    supUser.photo.data = new byte[16384];
                    Array.Clear(supUser.photo.data, 0, 16384);

                    // The photo is looked up by user ID under UserImage in the application folder,
                    // e.g. UserImage\1234.jpg.
                    string photoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserImage", user.UserID + ".jpg");

                    if (File.Exists(photoPath))
                    {
                        // The file is recompressed at quality 50 only to check that the result
                        // decodes as JPEG; the bytes actually sent are read from the file itself
                        // by Util.LoadBinary.
                        var imgStream = ImageExtensions.SaveJpeg(Image.FromFile(photoPath), 50);
                        Image img = Image.FromStream(imgStream);

                        if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
                        {
                            IntPtr photoData = IntPtr.Zero;

                            if (Util.LoadBinary(photoPath, out photoData, out uint size))
                            {
                                // Photos over 16384 bytes, or empty files, leave photo.size at 0,
                                // so the device gets no photo.
                                if (size <= 16384 && size != 0)
                                {
                                    supUser.photo.size = size;
                                    Marshal.Copy(photoData, supUser.photo.data, 0, (int)size);
                                    Marshal.FreeHGlobal(photoData);
                                }
                            }
                        }
                    }

                    supUser.pin = new byte[32];
                    Array.Clear(supUser.pin, 0, 32);

                    // The SDK builds the PIN from the plain password; "0" and null mean no PIN. If
                    // BS2_MakePinCode fails, the 32-byte pin field stays zero.
                    if (this.BS2SimpleDeviceInfo.pinSupported == 1 && user.password != "0" && user.password != null)
                    {
                        var customID = Marshal.StringToHGlobalAnsi(user.password);

                        IntPtr pinData = Marshal.AllocHGlobal(32);
                        var pinResult = (BS2ErrorCode)API.BS2_MakePinCode(GlobalVariabl.Suprema2Context, customID, pinData);

                        if (pinResult == BS2ErrorCode.BS_SDK_SUCCESS)
                            Marshal.Copy(pinData, supUser.pin, 0, 32);

                        // Both unmanaged buffers are freed whether or not the SDK call succeeded.
                        Marshal.FreeHGlobal(customID);
                        Marshal.FreeHGlobal(pinData);
                    }

                    if (this.BS2SimpleDeviceInfo.cardSupported == 1 && user.cards.Count != 0)
                    {
                        // curCardObjs is a field used as a write cursor, while cardObjs keeps the
                        // buffer start for the SDK and for FreeHGlobal after enrolment.
                        supUser.cardObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)) * user.cards.Count);
                        curCardObjs = supUser.cardObjs;

                        // Each card is written as 34 bytes: a type byte, a size byte and 32 data
                        // bytes, with the cursor advanced after each part.
                        for (int cardIndex = 0; cardIndex < user.cards.Count; cardIndex++)
                        {
                            byte cType = Convert.ToByte(1); //Set The Data Unique ID
                            byte cSize = Convert.ToByte(32); //Set The CSN Data Length
                            byte[] cData = new byte[32];   //Initialize Array

                            //Card ID is int64, we need to change it to normal card id and copy to the end of array
                            byte[] cardID = BitConverter.GetBytes(user.cards[cardIndex].CardID);
                            byte customID = Convert.ToByte(user.cards[cardIndex].Card_CustomID);

                            // The 8-byte card ID is reversed to big-endian and fills bytes 24 to
                            // 31, then byte 27 is overwritten by the custom ID. E.g. CardID 0x0102
                            // on a little-endian host puts 0x01 in byte 30 and 0x02 in byte 31.
                            Array.Copy(cardID.Reverse().ToArray(), 0, cData, 24, cardID.Length);
                            cData[27] = customID;

                            Marshal.WriteByte(curCardObjs, cType);
                            curCardObjs = curCardObjs + 1;
                            Marshal.WriteByte(curCardObjs, cSize);
                            curCardObjs = curCardObjs + 1;
                            Marshal.Copy(cData, 0, curCardObjs, 32);
                            curCardObjs = curCardObjs + 32;
                        }

                        supUser.user.numCards = (byte)user.cards.Count;
                    }
                    else
                    {
                        supUser.user.numCards = 0;
                        supUser.cardObjs = IntPtr.Zero;
                    }

                    // Face templates are fetched again with the device's own template type. A
                    // failure marks the user 488 and skips it, so no blob is added and the second
                    // removal pass drops the user.
                    if (Convert.ToBoolean(this.BS2SimpleDeviceInfo.faceSupported) && supUser.user.numFaces > 0)
                    {
                        UserBiometricData userBiometricData = new UserBiometricData();

                        if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)device.TemplateType, ref userBiometricData))
                        {
                            usersListForRemove.Add(user.UserID);
                            user.ResultCode = 488;
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + device.Id + " - User ID: " + user.UserID + " - Biometric flag: " + device.TemplateType, EventLogEntryType.Error);
                            continue;
                        }
                        // The buffer is sized from numFaces, which came from the first fetch,
                        // while the loop below writes one record per entry of SupremaFace2.
                        supUser.faceObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Face)) * supUser.user.numFaces);
                        curFaceObjs = supUser.faceObjs;

                        // Each face record is written as an index byte, a template count byte, a
                        // flag byte, one skipped byte, a 16-bit image length plus two skipped
                        // bytes, 16384 image bytes and 90240 template bytes, 106632 bytes in all.
                        // Marshal.Copy needs ImageData and Template to be at least that long.
                        for (int faceIndex = 0; faceIndex < userBiometricData.SupremaFace2.Count; faceIndex++)
                        {
                            byte faceIndex2 = Convert.ToByte(faceIndex);
                            byte NumOfTemplates = Convert.ToByte(userBiometricData.SupremaFace2[faceIndex].NumOfTemplates);
                            byte Flag = Convert.ToByte(userBiometricData.SupremaFace2[faceIndex].Flag);
                            UInt16 ImageLen = Convert.ToUInt16(userBiometricData.SupremaFace2[faceIndex].ImageLen);
                            byte[] ImageData = userBiometricData.SupremaFace2[faceIndex].ImageData;
                            byte[] templateData = userBiometricData.SupremaFace2[faceIndex].Template;

                            Marshal.WriteByte(curFaceObjs, faceIndex2);
                            curFaceObjs = curFaceObjs + 1;
                            Marshal.WriteByte(curFaceObjs, NumOfTemplates);
                            curFaceObjs = curFaceObjs + 1;
                            Marshal.WriteByte(curFaceObjs, Flag);
                            curFaceObjs = curFaceObjs + 2;
                            Marshal.WriteInt16(curFaceObjs, (Int16)ImageLen);
                            curFaceObjs = curFaceObjs + 4;
                            Marshal.Copy(ImageData, 0, curFaceObjs, 16384);
                            curFaceObjs = curFaceObjs + 16384;
                            Marshal.Copy(templateData, 0, curFaceObjs, 90240);
                            curFaceObjs = curFaceObjs + 90240;
                        }

                        // SuccessTransferedFingerCount records the number of face records written.
                        user.SuccessTransferedFingerCount = (byte)userBiometricData.SupremaFace2.Count;
                    }
                    else
                    {
                        supUser.fingerObjs = IntPtr.Zero;
                    }

                    // fingerObjs is cleared on both paths, so no fingerprint data is ever sent.
                    supUser.fingerObjs = IntPtr.Zero;

                    //For remove all access group from user, we must use array method with all bytes zero

                    supUser.accessGroupId = new uint[16];
                    // The 16 access group slots are all zero, following the rule in the comment
                    // above.
                    Array.Clear(supUser.accessGroupId, 0, 16);

                    listObjects.Add(supUser);
                }

                // The array passed to the SDK is listObjects in order, so it contains only users
                // whose blob was fully built.
                userBlobs = Util.AllocateStructureArray<BS2UserBlob>(listObjects.Count);
                userBlobs = listObjects.ToArray();

                // Second removal pass, for users whose face templates could not be fetched.
                if (usersListForRemove.Count > 0)
                {
                    foreach (ulong item in usersListForRemove)
                    {
                        UserList.Find(u => u.UserID == item).ResultCode = allUsers.Find(u => u.UserID == item).ResultCode;
                        allUsers.RemoveAll(u => u.UserID == item);
                    }

                    usersListForRemove.Clear();
                }

                // Admins are users whose level differs from the plain user level. More than 10
                // aborts with 600 before anything is deleted or enrolled; FindAll never returns
                // null, so only the count check matters.
                var admins = allUsers.FindAll(u => u.adminLevel != (int)Enums.UserSupervisoryLevel.UserSupervisoryLevel_User);
                if (admins != null)
                {
                    if (admins.Count > 10)
                    {
                        ResultCode = 600;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("Admin users must be less than 10."), "Device ID: " + device.Id + " - Admin User count: " + admins.Count, EventLogEntryType.Error);
                        return false;
                    }
                }

                var userIDs = new List<ulong>();
                foreach (var user in allUsers)
                {
                    userIDs.Add(user.UserID);
                }

                // Existing copies of these users are deleted first. A failure here is only logged,
                // and ResultCode may hold the delete result until the enrol result overwrites it.
                if (!DeleteUserFromDevice(device.Id, userIDs, ref ResultCode))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("The method DeleteUserFromDevice() returned with error code: " + ResultCode), "Device ID: " + device.Id + " - Device IP: " + device.Ip, EventLogEntryType.Warning);
                }

                GlobalVariabl.LiveResult.Progress = 50;

                // All blobs are enrolled in one call. Enrol errors are mapped to ResultCode (435
                // full, 569 duplicate card, 406 any other, 1000 success) but do not end the
                // method.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_EnrolUser(GlobalVariabl.Suprema2Context, device.Id, userBlobs, (uint)userBlobs.Count(), 1);
                if (BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    ResultCode = 435;
                }
                else if (BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    ResultCode = 569;
                }
                else if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    ResultCode = 406;
                }
                else //Users transfered to device successfull
                {
                    ResultCode = 1000;
                }

                // Every user that reached enrolment gets the same batch result, in both allUsers
                // and the caller's list.
                foreach (var item in allUsers)
                {
                    item.ResultCode = ResultCode;
                    UserList.Find(u => u.UserID == item.UserID).ResultCode = ResultCode;
                }

                // Card and face buffers are freed only after BS2_EnrolUser has returned, because
                // the blobs hand them to the SDK by pointer.
                foreach (BS2UserBlob blob in userBlobs)
                {
                    if (blob.cardObjs != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(blob.cardObjs);
                    }
                    if (blob.fingerObjs != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(blob.fingerObjs);
                    }
                    if (blob.faceObjs != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(blob.faceObjs);
                    }
                }

                listObjects.Clear();

                /*---------------------------< end of transfer users >---------------------------*/

                GlobalVariabl.LiveResult.Progress = 100;

                this.BS2AuthConfig = new BS2AuthConfig();
                // The auth config is read back so the operator slots can be rebuilt. A failure
                // here returns false with 359 even though the users were already enrolled.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetAuthConfig(GlobalVariabl.Suprema2Context, device.Id, out this.BS2AuthConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 359;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("The method API.BS2_GetAuthConfig() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    return false;
                }

                var operators = new List<Biostation2Operator>();
                foreach (var opr in this.BS2AuthConfig.operators)
                {
                    // Slots with an empty or zero user ID are ignored. IDs are parsed as decimal
                    // ASCII, and a non-numeric ID throws to the outer catch.
                    if (Encoding.ASCII.GetString(opr.userID).TrimEnd('\0') != "" && Convert.ToUInt64(Encoding.ASCII.GetString(opr.userID).TrimEnd('\0')) != 0)
                    {
                        var oprId = Convert.ToUInt64(Encoding.ASCII.GetString(opr.userID).TrimEnd('\0'));
                        Biostation2Operator op = new Biostation2Operator()
                        {
                            OperatorUserID = oprId,
                            OperatorLevel = opr.level
                        };

                        operators.Add(op);
                    }
                }

                GlobalVariabl.LiveResult.Progress = 0;

                // The divisor falls back to 1, so an empty operator list does not divide by zero.
                percentage = USER_PAGE_SIZE / ((operators.Count != 0) ? operators.Count : 1);

                foreach (var item in operators)
                {
                    GlobalVariabl.LiveResult.Progress += percentage;

                    // Existing operators get their level from the caller's list, which still
                    // includes users dropped from enrolment.
                    var user = UserList.Find(u => u.UserID == item.OperatorUserID);
                    if (user == null)
                        continue;
                    item.OperatorLevel = user.adminLevel;
                }

                var opList = new List<CommonUserProperties>();
                // Every enrolled user with a non-zero admin level is added as an operator or has
                // its level updated, e.g. an enrolled level-1 user not yet in the slots is
                // appended.
                opList = allUsers.FindAll(u => u.adminLevel != 0);
                if (opList != null && opList.Count > 0)
                {
                    foreach (var item in opList)
                    {
                        var op = operators.Find(u => u.OperatorUserID == item.UserID);
                        if (op == null)
                        {
                            Biostation2Operator operatorItem = new Biostation2Operator()
                            {
                                OperatorUserID = item.UserID,
                                OperatorLevel = item.adminLevel
                            };

                            operators.Add(operatorItem);
                        }
                        else
                        {
                            op.OperatorLevel = item.adminLevel;
                        }
                    }
                }

                for (int i = 0; i < this.BS2AuthConfig.operators.Count(); i++)
                {
                    // All slot IDs are zeroed first, so slots beyond the new list do not keep old
                    // operators.
                    Array.Clear(this.BS2AuthConfig.operators[i].userID, 0, this.BS2AuthConfig.operators[i].userID.Length);
                }

                try
                {
                    for (int i = 0; i < operators.Count; i++)
                    {
                        // At most 10 slots are written, each ID as decimal ASCII into a zeroed
                        // slot.
                        if (i >= 10)
                            break;

                        var oprUserId = Encoding.ASCII.GetBytes(operators[i].OperatorUserID.ToString());
                        Array.Copy(oprUserId, 0, this.BS2AuthConfig.operators[i].userID, 0, Encoding.ASCII.GetBytes(operators[i].OperatorUserID.ToString()).Length);
                        this.BS2AuthConfig.operators[i].level = operators[i].OperatorLevel;
                    }
                }
                catch { } //This exception because of some index is set but there is no data for those index

                // numOperators takes the full list count, even when more than 10 operators were
                // collected.
                this.BS2AuthConfig.numOperators = Convert.ToByte(operators.Count());
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetAuthConfig(GlobalVariabl.Suprema2Context, device.Id, ref this.BS2AuthConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 532;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", new Exception("The method API.BS2_SetAuthConfig() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    return false;
                }

                // Completion is reported only after the operator config has been written back.
                GlobalVariabl.LiveResult.Message = "Complete";
                GlobalVariabl.LiveResult.Progress = 100;

                return true;
            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged and returns false, and ResultCode keeps
                // whatever value it had at that point.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnrollMultiUserToFaceDevice_New", ex, "Device ID: " + device.Id, EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // We must disconnect device from supreme
                Disconnect(device.Id, (uint)device.CollectMode, ref BS2ErrorCode);
            }
        }
    }
}
