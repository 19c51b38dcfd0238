/*
 * Pushes a batch of users to one fingerprint device through the device SDK (the API.BS2_* calls).
 * It connects, reads the device's capability flags, and loads each requested user's row plus card
 * and fingerprint data from the database. It then packs each user into a BS2UserBlob with
 * unmanaged card and fingerprint buffers, deletes those user IDs from the device, and enrolls the
 * whole batch in one call. Finally it merges admin users into the device's operator list. Results
 * are written into class fields shared with other methods (BS2ErrorCode, BS2SimpleDeviceInfo,
 * BS2AuthConfig, userBlobs and the card and finger cursors), and progress goes to
 * GlobalVariabl.LiveResult.
 */
using AccessControlCommon;
using AccessControlViewModel;
using AccessControlEnums;
using EncryptionLayer;
using DAL;
using System; 
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Net.NetworkInformation;
using Suprema.UFMatcher;
using System.Diagnostics;
using static AccessControlEnums.Enums;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        /// <summary>
        /// Returns false on any early failure or exception and true once the operator update has
        /// been attempted. Each user's own ResultCode in UserList receives either its preparation
        /// failure or the batch enrollment outcome. The ResultCode argument ends with the outcome
        /// of the last device step that reported one.
        /// </summary>
        public bool EnrollMultiUserToFingerDevice_New(Device_DB device, ref List<AccessControlViewModel.CommonUserProperties> UserList, ref UInt16 ResultCode){
            var Connected = false;
            try
            {
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.LiveResult.Message = "Sending Users To DeviceID: "+ device.Id;
                // Each of the two passes over the users advances progress by this step, so 4 users
                // gives 25 per user per pass. An empty list yields positive infinity here instead
                // of throwing.
                var stepProgress = 100d / UserList.Count;
                var sqlSelect = new SQLSelectt();
                // The device's card type is checked before any connection is opened, so a device
                // with no card type is rejected without network traffic.
                if (device.CardType == AccessControlEnums.Enums.CardType.NoCard) //check user cardType of device//
                {
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_DeviceCardtypeIsUnknown;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("Device card type is unknown."), "Device ID: " + device.Id, EventLogEntryType.Error);
                    return false;
                }
                // The timeout is passed by reference, so Connect may change it; BS2ErrorCode is a
                // class field that Connect also fills.
                var ConnectionTimeOut = (uint)500;
                Connected = Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode, ref ConnectionTimeOut, ref BS2ErrorCode);
                if (!Connected)
                {
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_ConnectToFingerDeviceWithErrorOrTimeOut;
                    return false;
                }
                // The capability flags read here (fingerSupported, cardSupported,
                // userNameSupported, pinSupported) decide later which parts of each blob are
                // filled.
                BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, device.Id, out BS2SimpleDeviceInfo);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_ErrorInBS2_GetDeviceInfo;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_GetDeviceInfo() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Error);
                    return false;
                }
              
                System.Data.DataTable TempAllUserTable = new System.Data.DataTable();
                // The non-short-circuit OR evaluates both the load call and the row count, and an
                // empty table is treated the same as a failed load.
                if (!sqlSelect.GetAllUsersFromTblUsersToTransferToSuprema2(ref TempAllUserTable) | TempAllUserTable.Rows.Count == 0)
                {
                    if (TempAllUserTable != null) TempAllUserTable.Dispose();
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_GetAllUsersFromTblUsersToTransferToSuprema2WithError;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method sqlSelect.GetAllUsersFromTblUsersToTransferToSuprema2() returned with error."), "Device ID: " + device.Id, EventLogEntryType.Error);
                    return false;
                }

                // Builds a comma-separated ID list for a DataTable filter, for example users 5, 12
                // and 40 give "5,12,40".
                string ids = "";
                foreach (var user in UserList) 
                {
                    if (ids == "") 
                    {
                        ids += user.UserID; 
                    }
                    else 
                    {
                        ids += "," + user.UserID;
                    }
                }
                // The matching rows are copied into a list, so the table can be disposed right
                // after while the rows stay usable for lookups below.
                var TempAllUserList = TempAllUserTable.Select("user_ID in(" + ids + ")").ToList();
                TempAllUserTable.Dispose();
                if (TempAllUserList.Count == 0)
                {
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_GetAllUsersFromTblUsersReturnsNoRecord;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("Users not found in database."), "Device ID: " + device.Id + " - User IDs: ("+ ids+")", EventLogEntryType.Error);
                    return false;
                }

                // Counts users that pass the first pass; it is only written to the console.
                int b = 0;
                // Despite the name, this holds user IDs, not positions. Users whose preparation
                // fails are added here, then removed from tempUserList and have their ResultCode
                // reported back through UserList.
                List<UInt64> missingIdIndexes = new List<ulong>();

                // The second list lets failed users be removed without shrinking the caller's
                // list. The elements are shared objects, so field assignments made through
                // tempUserList are also visible through UserList.
                var tempUserList = new List<AccessControlViewModel.CommonUserProperties>();

                tempUserList.AddRange(UserList);

                foreach (var user in tempUserList)
                {
                    // First pass: fills each user's properties from the database and counts
                    // fingers and cards.
                    GlobalVariabl.LiveResult.Progress += stepProgress;
                    try
                    {
                        // A requested ID with no database row is marked with the no-record code
                        // and skipped, so the rest of the batch still proceeds.
                        var rw = TempAllUserList.Find(r => Convert.ToUInt64(r["User_ID"]) == user.UserID);
                        if (rw == null)
                        {
                            missingIdIndexes.Add(user.UserID);
                            user.ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_GetAllUsersFromTblUsersReturnsNoRecord;
                            ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("User not found in database."), "Device ID: " + device.Id + " - User ID: " + user.UserID, EventLogEntryType.Error);
                            continue;
                        }

                        user.accessGroupMask = Convert.ToUInt32(rw["accessGroupMask"]);
                        user.adminLevel = Convert.ToByte(rw["adminLevel"]);
                        user.authLimitCount = Convert.ToUInt16(rw["authLimitCount"]);
                        user.authMode = Convert.ToUInt16(rw["authMode"]);
                        user.bypassCard = Convert.ToByte(rw["bypassCard"]);
                        // The direct cast requires the PartID column to hold a boxed int exactly;
                        // any other type throws and drops this user through the per-user catch.
                        user.department = sqlSelect.FindPartNameFromPartID_ToTransferToDevice((int)rw["PartID"]);
                        user.disabled = Convert.ToInt16(Convert.ToInt16(rw["disabled"]));
                        // A null duress mask becomes two zero bytes.
                        user.DuressMask = (rw["DuressMask"] is DBNull) ? new byte[2] : (byte[])(rw["DuressMask"]);
                        user.expireDateTime = Convert.ToInt64(rw["expireDateTime"]);
                        user.name = (string)rw["Name"];
                        user.NumOfFace = new UInt16[5];
                        // The stored password is decrypted here; the plain text is later hashed by
                        // the SDK when building the PIN.
                        user.password = new Encryption().AES_Decrypt((string)rw["password_string"]);
                        user.securityLevel = Convert.ToUInt16(rw["securityLevel"]);
                        user.startDateTime = Convert.ToInt64(rw["startDateTime"]);
                        user.StatusInDataBase = TaskStatements.Transfered;
                        user.statusMask = Convert.ToUInt16(rw["statusMask"]);
                        user.UserID = Convert.ToUInt64(rw["User_ID"]);

                        // All biometric kinds are loaded only to count fingers and collect cards.
                        // The templates themselves are loaded again later using the device's
                        // template type.
                        var BioMetricData_ = new UserBiometricData();
                        var biometricFlag = (int)UserBioMetricFlag.All;
                        if (false == sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, biometricFlag, ref BioMetricData_))
                        {
                            user.ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_GetBioMetricDataOfOneUserFromDBWithError;
                            // Removing the row keeps TempAllUserList limited to users that are
                            // still in play.
                            TempAllUserList.Remove(rw);
                            missingIdIndexes.Add(user.UserID);
                            ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + device.Id + " - User ID: " + user.UserID + " - Biometric flag: " + biometricFlag, EventLogEntryType.Error);
                            continue;
                        }
                        // The finger count follows the device's template format. Any other
                        // template type gives zero, which later skips the fingerprint section for
                        // this user.
                        switch (device.TemplateType)
                        {
                            case UserBioMetricFlag.SupremaTemplate:
                                user.NumOfFinger = Convert.ToUInt16(BioMetricData_.Infos.SupremaFinger.Count);
                                break;
                            case UserBioMetricFlag.ANSITemplate:
                                user.NumOfFinger = Convert.ToUInt16(BioMetricData_.Infos.AnsiFinger.Count);
                                break;
                            case UserBioMetricFlag.ISOTemplate:
                                user.NumOfFinger = Convert.ToUInt16(BioMetricData_.Infos.ISOFinger.Count);
                                break;
                            default:
                                user.NumOfFinger = 0;
                                break;
                        }
                        // Only cards of the device's own card type are kept, sorted by CardDBOrder
                        // and capped at 8. For example, a user with 10 Mifare cards on a Mifare
                        // device sends the first 8. NoCard, Corporate1000 and unlisted types send
                        // none.
                        user.cards = new List<UserBiometricData.Card>();
                        switch ((CardType)device.CardType)
                        {
                            case CardType.NoCard:
                                break;
                            case CardType.HIDIClassCSN:
                                foreach (var item in BioMetricData_.Cards.FindAll(I => I.CardType == CardType.HIDIClassCSN).OrderBy(I => I.CardDBOrder).ToList())
                                {
                                    user.cards.Add(item);
                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;
                            case CardType.ISO14443ACSN:
                                foreach (var item in BioMetricData_.Cards.FindAll(I => I.CardType == CardType.ISO14443ACSN).OrderBy(I => I.CardDBOrder).ToList())
                                {
                                    user.cards.Add(item);
                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;
                            case CardType.HIDIClass_Corporate1000:
                                break;
                            case CardType.EMCard:
                                foreach (var item in BioMetricData_.Cards.FindAll(I => I.CardType == CardType.EMCard).OrderBy(I => I.CardDBOrder).ToList())
                                {
                                    user.cards.Add(item);
                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;
                            case CardType.MifareCard:
                                foreach (var item in BioMetricData_.Cards.FindAll(I => I.CardType == CardType.MifareCard).OrderBy(I => I.CardDBOrder).ToList())
                                {
                                    user.cards.Add(item);
                                    if (user.cards.Count == 8)
                                        break;
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while preparing one user marks only that user with the
                        // no-record code and moves on to the next user.
                        user.ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_GetAllUsersFromTblUsersReturnsNoRecord;
                        missingIdIndexes.Add(user.UserID);
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", ex, "Device ID: " + device.Id + " - User ID: " + user.UserID, EventLogEntryType.Error);
                        continue;
                    }
                    b += 1;
                    Console.WriteLine(b);
                }

                // Drops users that failed the first pass before any blob is built, copying their
                // failure code to the matching entry in UserList.
                if (missingIdIndexes.Count > 0)
                {
                    foreach (var id in missingIdIndexes)
                    {
                        UserList.Find(r => r.UserID == id).ResultCode = tempUserList.Find(r => r.UserID == id).ResultCode;

                        tempUserList.RemoveAll(r => r.UserID == id);
                    }
                    missingIdIndexes.Clear();
                }
                // Progress restarts from zero for the second pass, which builds the blobs.
                GlobalVariabl.LiveResult.Progress = 0;
                List<BS2UserBlob> userBs2UserBlobList = new List<BS2UserBlob>();

                foreach (var user in tempUserList)
                {
                    GlobalVariabl.LiveResult.Progress += stepProgress;

                    // Second pass: each remaining user becomes one BS2UserBlob; per-user blocks
                    // the device does not support are left empty or zeroed.
                    BS2UserBlob userBlob = new BS2UserBlob { user = Util.AllocateStructure<BS2User>() };
                    // The user ID is sent as decimal UTF-8 text in a zeroed 32-byte field, so ID
                    // 1234 becomes the bytes of "1234" followed by 28 zeros.
                    userBlob.user.userID = new byte[32];
                    Array.Clear(userBlob.user.userID, 0, 32);
                    string id = user.UserID.ToString();
                    byte[] idArray = Encoding.UTF8.GetBytes(id);
                    Array.Copy(idArray, 0, userBlob.user.userID, 0, idArray.Length);
                    userBlob.user.faceChecksum = 0;
                    userBlob.user.formatVersion = 0;
                    userBlob.user.flag = 0;
                    userBlob.user.version = 0;

                    //region number of finger card and face
                    if (BS2SimpleDeviceInfo.fingerSupported == 1) userBlob.user.numFingers = (byte)user.NumOfFinger; else userBlob.user.numFingers = 0;
                    // numCards is set again in the card section below; this line only zeroes it
                    // when cards cannot be sent.
                    if (BS2SimpleDeviceInfo.cardSupported != 1 || user.cards.Count == 0) userBlob.user.numCards = 0;
                    userBlob.user.numFaces = 0;          
                    //end region
                    try
                    {
                        // If the conversion throws, the start time falls back to 0 and the error
                        // is logged.
                        userBlob.setting.startTime = (uint)user.startDateTime;                       
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                        userBlob.setting.startTime = 0;
                    }
                    // The common security level is mapped using the BioStationT2 device type,
                    // whatever this device's own model is.
                    userBlob.setting.securityLevel = (byte)SecurityLevel.GetDevicePrivateSecurityLevelFromCommon(DeviceType.BioStationT2, (int)user.securityLevel);
                    // The three auth modes are sent as the fixed value 0xFF.
                    userBlob.setting.idAuthMode = 0xFF;
                    userBlob.setting.fingerAuthMode = 0xFF;
                    userBlob.setting.cardAuthMode = 0xFF;
                    try
                    {
                        // If the conversion throws, the end time falls back to the fixed value in
                        // the catch.
                        userBlob.setting.endTime = (uint)user.expireDateTime;                      
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                        userBlob.setting.endTime = 4294960000;
                    }
                    // A disabled user's end time is replaced by the fixed value 100000, overriding
                    // any stored expiry.
                    if (user.disabled == 1)
                    {
                        userBlob.setting.endTime = 100000;
                    }
                    userBlob.name = new byte[BS2Environment.BS2_USER_NAME_LEN];
                    Array.Clear(userBlob.name, 0, BS2Environment.BS2_USER_NAME_LEN);
                    // The name is copied as UTF-8 into a zeroed buffer and cut at
                    // BS2_USER_NAME_LEN bytes if longer.
                    if (BS2SimpleDeviceInfo.userNameSupported == 1 & user.name != string.Empty & user.name != "")
                    {
                        byte[] array = Encoding.UTF8.GetBytes(user.name);
                        Array.Copy(array, 0, userBlob.name, 0, array.Length > BS2Environment.BS2_USER_NAME_LEN ? BS2Environment.BS2_USER_NAME_LEN : array.Length);
                    }
                    //region Photo
                    userBlob.photo.size = 0;
                    userBlob.photo.data = new byte[BS2Environment.BS2_USER_PHOTO_SIZE];
                    Array.Clear(userBlob.photo.data, 0, BS2Environment.BS2_USER_PHOTO_SIZE);
                    // The photo is looked up as UserImage/<userID>.jpg under the application base
                    // directory; with no file, the photo size stays 0.
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserImage", user.UserID + ".jpg");
                    if (File.Exists(path))
                    {
                        // The image re-encoded at quality 50 is used only for the JPEG format
                        // check. The bytes actually sent are the file as loaded from disk by
                        // LoadBinary.
                        Image img = System.Drawing.Image.FromStream(ImageExtensions.SaveJpeg(Image.FromFile(path), 50));
                        if (img.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            var pBuffer = IntPtr.Zero; UInt32 fileLen;
                            if (Util.LoadBinary(path, out pBuffer, out fileLen))
                            {
                                // A photo is attached only when the file is non-empty and fits
                                // BS2_USER_PHOTO_SIZE; a larger file leaves the size at 0. The
                                // unmanaged buffer is freed in both cases.
                                if (fileLen <= BS2Environment.BS2_USER_PHOTO_SIZE && fileLen != 0)
                                {
                                    userBlob.photo.size = fileLen;
                                    Marshal.Copy(pBuffer, userBlob.photo.data, 0, (int)fileLen);
                                }
                                Marshal.FreeHGlobal(pBuffer);
                            }
                        }
                    }
                    //end region
                    //region Passwards and Cards
                    userBlob.pin = new byte[BS2Environment.BS2_PIN_HASH_SIZE];
                    // The PIN field stays all zeros unless hashing below succeeds.
                    Array.Clear(userBlob.pin, 0, BS2Environment.BS2_PIN_HASH_SIZE);

                    //#region Passward
                    if (BS2SimpleDeviceInfo.pinSupported == 1 && user.password != "0" && user.password != null)
                    {
                        IntPtr pAux = Marshal.StringToHGlobalAnsi(user.password);
                        IntPtr pHash = Marshal.AllocHGlobal(BS2Environment.BS2_PIN_HASH_SIZE);
                        var pinErrorCode = (Suprema.BS2ErrorCode)API.BS2_MakePinCode(GlobalVariabl.Suprema2Context, pAux, pHash);
                        if (pinErrorCode == Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            Marshal.Copy(pHash, userBlob.pin, 0, BS2Environment.BS2_PIN_HASH_SIZE);
                        }
                        Marshal.FreeHGlobal(pAux); Marshal.FreeHGlobal(pHash);
                    }
                    //#endregion

                    //#region Cards
                    if (BS2SimpleDeviceInfo.cardSupported == 1 & user.cards.Count != 0)
                    {
                        // Card records are written one after another into unmanaged memory,
                        // walking the shared curCardObjs cursor.
                        userBlob.cardObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)) * user.cards.Count);

                        curCardObjs = userBlob.cardObjs;

                        for (int I = 0; I < user.cards.Count; I++)
                        {
                            byte BS2_CARD_DATA_SIZE = Convert.ToByte(1); // just one element
                            byte BS2_CSN_CARD_SIZE = Convert.ToByte(BS2Environment.BS2_CSN_CARD_SIZE); // 32
                            // Each card record is one count byte, one size byte and 32 data bytes,
                            // which is 34 bytes per card.
                            byte[] cardObj = new byte[32];
                            byte[] cardID = BitConverter.GetBytes(user.cards[I].CardID);
                            byte cardskind= Convert.ToByte(user.cards[I].Card_CustomID);
                            // The card ID bytes are reversed and placed from offset 24 of a zeroed
                            // 32-byte buffer. Byte 27 is then set to the card kind, after the
                            // copy, so it takes precedence over any ID byte placed there.
                            Array.Copy(cardID.Reverse().ToArray(), 0, cardObj, 24, cardID.Length);
                            cardObj[27] = cardskind;
                            Marshal.WriteByte(curCardObjs,BS2_CARD_DATA_SIZE);
                            curCardObjs += 1;
                            Marshal.WriteByte(curCardObjs, BS2_CSN_CARD_SIZE);
                            curCardObjs += 1;
                            Marshal.Copy(cardObj,0,curCardObjs,BS2_CSN_CARD_SIZE);
                            curCardObjs += BS2_CSN_CARD_SIZE;
                        }
                        userBlob.user.numCards = (byte)user.cards.Count;
                    }
                    else
                    {
                        // With no card support or no cards, the card pointer is Zero, so the
                        // cleanup after enrollment skips it.
                        userBlob.user.numCards = 0; userBlob.cardObjs = IntPtr.Zero;
                    }

                    //#region Fingerprint
                    if (System.Convert.ToBoolean(BS2SimpleDeviceInfo.fingerSupported) && userBlob.user.numFingers > 0)
                    {
                        UserBiometricData tempgetBiometricData_ = new UserBiometricData();
                        // Templates are reloaded for the device's template type only. A failure
                        // here skips adding this blob and queues the user for removal before
                        // enrollment.
                        if (false == sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)device.TemplateType, ref tempgetBiometricData_))
                        {
                            missingIdIndexes.Add(user.UserID);
                            user.ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_GetBioMetricDataOfOneUserFromDBWithError;
                            ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + device.Id + " - User ID: " + user.UserID + " - Biometric flag: " + device.TemplateType, EventLogEntryType.Error);
                            continue;
                        }
                        // The finger cursor (the field named curFaceObjs) walks this buffer.
                        userBlob.fingerObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Fingerprint)) * (int)userBlob.user.numFingers);
                        curFaceObjs = userBlob.fingerObjs;
                        switch (device.TemplateType)
                        {
                            case UserBioMetricFlag.SupremaTemplate:
                                // Each finger record is an index byte, a zero byte, two bytes left
                                // unwritten and then exactly 768 template bytes, so 772 bytes per
                                // finger. Two fingers write 1544 bytes. A stored template shorter
                                // than 768 bytes makes Array.Copy throw, which ends the whole
                                // method through the outer catch.
                                for (int x = 0; x < tempgetBiometricData_.SupremaFingers.Count; x++)
                                {
                                    var index = Convert.ToByte(x);
                                    var BS_FINGER_TEMPLATE_DATA_SIZE = Convert.ToByte(0);
                                    var TemplateBuffer = new byte[768];
                                    Array.Copy(tempgetBiometricData_.SupremaFingers[x].Template, 0, TemplateBuffer, 0, 768);
                                    Marshal.WriteByte(curFaceObjs, index);
                                    curFaceObjs += 1;
                                    Marshal.WriteByte(curFaceObjs, BS_FINGER_TEMPLATE_DATA_SIZE);
                                    curFaceObjs += 3;
                                    Marshal.Copy(TemplateBuffer, 0, curFaceObjs, 768);
                                    curFaceObjs += 768;
                                }
                                // Records how many templates were written for this user.
                                user.SuccessTransferedFingerCount = (byte)tempgetBiometricData_.SupremaFingers.Count;
                                break;

                            case UserBioMetricFlag.ANSITemplate:
                                for (int x = 0; x < tempgetBiometricData_.AnsiFingers.Count; x++)
                                {
                                    var index = Convert.ToByte(x);
                                    var BS_FINGER_TEMPLATE_DATA_SIZE = Convert.ToByte(0);
                                    var TemplateBuffer = new byte[768];
                                    Array.Copy(tempgetBiometricData_.AnsiFingers[x].Template, 0, TemplateBuffer, 0,
                                    768);
                                    Marshal.WriteByte(curFaceObjs, index);
                                    curFaceObjs += 1;
                                    Marshal.WriteByte(curFaceObjs, BS_FINGER_TEMPLATE_DATA_SIZE);
                                    curFaceObjs += 3;
                                    Marshal.Copy(TemplateBuffer, 0, curFaceObjs, 768);
                                    curFaceObjs += 768;
                                }
                                user.SuccessTransferedFingerCount = (byte)tempgetBiometricData_.AnsiFingers.Count;
                                break;
                            case UserBioMetricFlag.ISOTemplate:
                                for (int x = 0; x < tempgetBiometricData_.IsoFingers.Count; x++)
                                {
                                    var index = Convert.ToByte(x);
                                    var BS_FINGER_TEMPLATE_DATA_SIZE = Convert.ToByte(0);
                                    var TemplateBuffer = new byte[768];
                                    Array.Copy(tempgetBiometricData_.IsoFingers[x].Template, 0, TemplateBuffer, 0,
                                    768);
                                    Marshal.WriteByte(curFaceObjs, index);
                                    curFaceObjs += 1;
                                    Marshal.WriteByte(curFaceObjs, BS_FINGER_TEMPLATE_DATA_SIZE);
                                    curFaceObjs += 3;
                                    Marshal.Copy(TemplateBuffer, 0, curFaceObjs, 768);
                                    curFaceObjs += 768;
                                }
                                user.SuccessTransferedFingerCount = (byte)tempgetBiometricData_.IsoFingers.Count;
                                break;
                            default:
                                user.SuccessTransferedFingerCount = 0;
                                break;
                        }                                                
                    }
                    else
                    {
                        userBlob.fingerObjs = IntPtr.Zero;
                    }
                    // Faces are never sent; the face pointer stays Zero.
                    userBlob.faceObjs = IntPtr.Zero;
                    //end region
                    userBlob.accessGroupId = new uint[16];
                    Array.Clear(userBlob.accessGroupId, 0, 16);
                    userBs2UserBlobList.Add(userBlob);
                }
  
                //send all users
                userBlobs = Util.AllocateStructureArray<BS2UserBlob>(userBs2UserBlobList.Count);
                // The array passed to the SDK is the managed array copied from the list of blobs
                // built above.
                userBlobs = userBs2UserBlobList.ToArray();
                // Removes users whose fingerprint reload failed, so they are left out of the
                // deletion, the result copying and the operator update.
                if (missingIdIndexes.Count > 0)
                {
                    foreach (var id in missingIdIndexes)
                    {
                        UserList.Find(r => r.UserID == id).ResultCode = tempUserList.Find(r => r.UserID == id).ResultCode;

                        tempUserList.RemoveAll(r => r.UserID == id);
                    }
                    missingIdIndexes.Clear();
                }
                // More than 10 admin users in the batch aborts before anything is written to the
                // device. For example, 11 admins returns false, while exactly 10 passes.
                var AdminUserList = tempUserList.FindAll(o => o.adminLevel > (int)UserAuthority.StandardOrUserOrDisabled);
                if (AdminUserList != null)
                {
                    if (AdminUserList.Count > 10)
                    {
                        ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_TooMuchNumberOfAdminUsers;
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("Admin users must be less than 10."), "Device ID: " + device.Id + " - Admin User count: " + AdminUserList.Count, EventLogEntryType.Error);
                        return false;
                    }
                }
                //clear all exiting user by deviceid to sync set command
                List<ulong> userID = new List<ulong>();
                foreach (var user in tempUserList)
                {
                    userID.Add(user.UserID);
                }
                // Existing device records for these IDs are deleted first. A failed delete is only
                // logged as a warning, and enrollment still goes ahead.
                if (!DeleteUserFromDevice(device.Id, userID, ref ResultCode))
                {
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method DeleteUserFromDevice() returned with error code: " + ResultCode), "Device ID: " + device.Id + " - Device IP: " + device.Ip, EventLogEntryType.Warning);
                }
                
                GlobalVariabl.LiveResult.Message = "Sending Data";
                GlobalVariabl.LiveResult.Progress = 50;
                // All prepared users are enrolled in a single SDK call, with the count taken from
                // the blob array.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_EnrolUser(GlobalVariabl.Suprema2Context, device.Id, userBlobs, (UInt32)userBlobs.Count<BS2UserBlob>(), 0x01);
                // Memory-full and duplicate-card errors get their own result codes; any other
                // error gets a general device error code.
                if (this.BS2ErrorCode == Suprema.BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL)
                {
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_BecauseOfMemoryFullError;
                }
                else if (this.BS2ErrorCode == Suprema.BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD)
                {
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_BecauseOfDuplicateCardError;
                }
                else if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                    ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_BecauseOfDevieErrorInSendingCommandsOrReceiving;
                }
                else
                {
                    ResultCode = (UInt16)Enums.ResultCode.Success;
                }
                // Every remaining user gets the same batch outcome, since enrollment is a single
                // call.
                foreach (var item in tempUserList)
                {
                    item.ResultCode = ResultCode;
                    UserList.Find(r => r.UserID == item.UserID).ResultCode = ResultCode;
                }
                //clear from memory
                foreach (BS2UserBlob ubObj in userBlobs)
                {
                    if (ubObj.cardObjs != IntPtr.Zero) Marshal.FreeHGlobal(ubObj.cardObjs);
                    if (ubObj.fingerObjs != IntPtr.Zero) Marshal.FreeHGlobal(ubObj.fingerObjs);
                    if (ubObj.faceObjs != IntPtr.Zero) Marshal.FreeHGlobal(ubObj.faceObjs);
                }
                userBs2UserBlobList.Clear();
                GlobalVariabl.LiveResult.Progress = 100;
                #region set operators with their levels
                // Operator update: reads the device's operator table, merges this batch's admin
                // levels into it and writes it back. A failure here returns false even though the
                // users are already enrolled.
                try
                {
                    BS2AuthConfig = new BS2AuthConfig();
                    BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetAuthConfig(GlobalVariabl.Suprema2Context, device.Id, out BS2AuthConfig);
                    if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_ErrorInBS2_GetAuthInfo;
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_GetAuthConfig() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                        return false;
                    }
                    List<Biostation2Operator> _Biostation2Operator_ = new List<Biostation2Operator>();
    
                    foreach (var item in BS2AuthConfig.operators)
                    {
                        // An operator's user ID is read as NUL-trimmed ASCII decimal text, and
                        // empty or zero IDs are skipped. Non-numeric text throws and ends this
                        // block through its catch.
                        if (System.Text.Encoding.ASCII.GetString(item.userID).TrimEnd('\0') != "" && Convert.ToUInt64(System.Text.Encoding.ASCII.GetString(item.userID).TrimEnd('\0')) != 0)
                        {
                            var userId = Convert.ToUInt64(System.Text.Encoding.ASCII.GetString(item.userID).TrimEnd('\0'));
                            Biostation2Operator m = new Biostation2Operator { OperatorUserID = userId, OperatorLevel = item.level };
                            _Biostation2Operator_.Add(m);
                        }
                    }
                    //add imported operators
                    GlobalVariabl.LiveResult.Progress = 0;
                    // The divisor is forced to 1 when there are no operators, which avoids
                    // dividing by zero.
                    var _Step = (USER_PAGE_SIZE / (_Biostation2Operator_.Count == 0 ? 1 : _Biostation2Operator_.Count));
                    foreach (var item in _Biostation2Operator_)
                    {
                        GlobalVariabl.LiveResult.Progress += _Step;
                        // An existing operator who is in this batch takes the user's current
                        // adminLevel; operators outside the batch keep their levels.
                        if (tempUserList.Find(r => r.UserID == item.OperatorUserID) == null) continue;
                        item.OperatorLevel = tempUserList.Find(r => r.UserID == item.OperatorUserID).adminLevel;
                    }
                    //else update old if exist
                    List<CommonUserProperties> AdminUsers = new List<CommonUserProperties>();
                    // Admin users not yet in the operator list are appended, and those already
                    // present get their level updated.
                    AdminUsers = tempUserList.FindAll(o => o.adminLevel > (int)UserAuthority.StandardOrUserOrDisabled);
                    if (AdminUsers != null)
                    {
                        if (AdminUsers.Count > 0)
                        {
                            foreach (CommonUserProperties _CommonUserProperties_ in AdminUsers)
                            {
                                var item = _Biostation2Operator_.Find(s => s.OperatorUserID == _CommonUserProperties_.UserID);

                                if (item == null)
                                {
                                    Biostation2Operator newOperator = new Biostation2Operator();
                                    newOperator.OperatorUserID = _CommonUserProperties_.UserID;
                                    newOperator.OperatorLevel = _CommonUserProperties_.adminLevel;
                                    _Biostation2Operator_.Add(newOperator);
                                }
                                else
                                    item.OperatorLevel = _CommonUserProperties_.adminLevel;
                            }                          
                        }
                    }
                    //clear memory
                    for (int index = 0; index < this.BS2AuthConfig.operators.Count<BS2AuthOperatorLevel>(); index++)
                    {
                        Array.Clear(this.BS2AuthConfig.operators[index].userID, 0, this.BS2AuthConfig.operators[index].userID.Length);
                    }
                  
                    try
                    {
                        // At most 10 operators are written into the config slots, each ID as ASCII
                        // decimal text. Any exception while copying is swallowed, and the config
                        // is still sent.
                        for (int i = 0; i < _Biostation2Operator_.Count; i++)
                        {
                            if (i > 9) break;

                            Array.Copy(System.Text.Encoding.ASCII.GetBytes(_Biostation2Operator_[i].OperatorUserID.ToString()), 0, BS2AuthConfig.operators[i].userID
                            , 0, System.Text.Encoding.ASCII.GetBytes(_Biostation2Operator_[i].OperatorUserID.ToString()).Length);
                            BS2AuthConfig.operators[i].level = (byte)_Biostation2Operator_[i].OperatorLevel;
                        }
                    }
                    catch { }
                    
                    BS2AuthConfig.numOperators = Convert.ToByte(_Biostation2Operator_.Count<Biostation2Operator>());
                    // The modified class field BS2AuthConfig is sent back to the device by
                    // reference.
                    BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_SetAuthConfig(GlobalVariabl.Suprema2Context, device.Id, ref this.BS2AuthConfig);
                    // None of these branches returns false. The outcome of the operator write only
                    // changes ResultCode, and the method still returns true.
                    if (this.BS2ErrorCode == Suprema.BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL)
                    {
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                        ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_BecauseOfMemoryFullError;
                    }
                    else if (this.BS2ErrorCode == Suprema.BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD)
                    {
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                        ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_BecauseOfDuplicateCardError;
                    }
                    else if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()), "Device ID: " + device.Id, EventLogEntryType.Warning);
                        ResultCode = (UInt16)Enums.ResultCode.UserNotSendToFingerDevice_BecauseOfDevieErrorInSendingCommandsOrReceiving;
                    }
                    else
                    {
                        ResultCode = (UInt16)Enums.ResultCode.Success;
                    }
                }
                catch (Exception exp)
                {
                    // Any exception in the operator update is logged and returns false, but users
                    // enrolled earlier are not removed from the device.
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", exp, "Device ID: " + device.Id, EventLogEntryType.Error);
                    return false;
                }
                #endregion
                GlobalVariabl.LiveResult.Message = "Complete";
                GlobalVariabl.LiveResult.Progress = 100;
                return true;
            }
            catch (Exception ex)
            {
                // Logs any exception outside the operator section and returns false; the finally
                // block still disconnects.
                ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema2Layer, "EnrollMultiUserToFingerDevice_New", ex, "Device ID: " + device.Id, EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs on every exit path, including early returns and the case where Connect
                // itself failed.
                Disconnect(device.Id, (uint)device.CollectMode, ref BS2ErrorCode);
            }
        }
    }
}
