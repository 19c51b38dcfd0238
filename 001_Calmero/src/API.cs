using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using ZalneNo;
using AccessControlCommon;
using AccessControlEnums;
using ZalneNo.CommonEnums;
using AccessControlViewModel;
using EncryptionLayer;
using DAL;
using System.Net.Sockets;
using System.Threading;
using System.Security.Principal;
using Enums = AccessControlEnums.Enums;


namespace Calmero
{
    /// <summary>
    /// Wraps the access-terminal SDK for this program. It maps SDK users, fingerprint templates and
    /// cards onto the local access database and reports each step through result codes rather than
    /// exceptions.
    /// </summary>
    public class API
    {
        #region SDK API functions

        /// <summary>
        /// Returns false instead of throwing. On any outcome other than a caught exception, the out
        /// exception is a fresh empty Exception, so callers should look at it only when this
        /// returns false. The SDK's ActionResult is not passed back to the caller.
        /// </summary>
        public static bool InitSDK(String LocalIP, ushort CommandPort, out Exception exception)
        {
            try
            {
                exception = new Exception();

                ZalneNo.ViewModel.ActionResult actionResult;

                // Only the SDK's boolean decides the outcome. The detail in actionResult is
                // dropped.
                if (!ZalneNo.API.InitSDK(LocalIP, CommandPort, out actionResult))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }

        }

        /// <summary>
        /// Uninitialising is skipped when the SDK reports it is not initialised, so calling this
        /// twice is harmless. It returns true even if the SDK call itself reports a failure, and
        /// false only when that call throws.
        /// </summary>
        public static bool UnInitSDK()
        {
            try
            {
                if (ZalneNo.API.IsInitialized())
                {

                    ZalneNo.ViewModel.ActionResult actionResult;

                    ZalneNo.API.UnInitSDK(out actionResult);

                }


                return true;

            }
            catch (Exception)
            {
                return false;
            }


        }

        /// <summary>
        /// Imports the checked users in UserList from the device into the database. Each checked
        /// user gets its own ResultCode on the item. The method's ResultCode covers only the whole
        /// run: device lookup, capability checks, reachability, the SDK read, and the existence
        /// query. A false return means the run stopped early. Items after that point keep the codes
        /// they already had.
        /// </summary>
        public static bool GetUsersAndOtherDetailsFromDevice(List<CommonUserProperties> UserList, uint DeviceID, String PartName, ref ushort ResultCode)
        {
            try
            {
                // init our parameters

                GlobalVariabl.LiveResult.Message = "";
                GlobalVariabl.LiveResult.Progress = 0;
                // Marks the devices as busy for the whole run. The finally block always clears
                // this flag, including on an early return or an exception.
                GlobalVariabl.IsCalmeroDevicesBusy = true;

                ZalneNo.ViewModel.ActionResult actionResult = new ZalneNo.ViewModel.ActionResult();
                SQLSelectt SQL = new SQLSelectt();
                // DeviceID must match an entry in the global device list. Otherwise nothing is
                // read and Cannot_Find_Device is returned.
                Device_DB Device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);

                if (Device == null)
                {
                    ResultCode = (ushort)(Enums.ServerResultCode.Cannot_Find_Device);
                    return false;
                }

                // The device must support both biometrics and cards before anything is read from
                // it. A device that lacks either one is rejected with its own code.
                if (Device.TemplateType == Enums.UserBioMetricFlag.None)
                {
                    ResultCode = (ushort)(Enums.ServerResultCode.This_kind_Of_Device_Does_Not_Support_Biometric_Data);
                    return false;
                }

                if (Device.CardType == Enums.CardType.None)
                {
                    ResultCode = (ushort)(Enums.ServerResultCode.This_kind_Of_Device_Does_Not_Support_Cards);
                    return false;
                }


                try
                {
                    // The device is pinged before the SDK is called, so an offline device fails
                    // fast with PLC_Is_Not_Connected. An exception thrown while pinging is logged
                    // and reported with the same code.
                    if (!SomUseFullFunctions.Ping(Device.Ip, 10))
                    {
                        ResultCode = (ushort)(Enums.ServerResultCode.PLC_Is_Not_Connected);
                        return false;
                    }

                }
                catch (Exception ex_Ping)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.MethodFrom_ZALNENO, "GetUsersAndOtherDetailsFromDevice", ex_Ping, "", EventLogEntryType.Error);
                    ResultCode = (ushort)(Enums.ServerResultCode.PLC_Is_Not_Connected);
                    return false;
                }


                SQLUpdatee Sqlupdate = new SQLUpdatee();
                SQLDelete DeleteSql = new SQLDelete();
                SQLInsertt Insert = new SQLInsertt();
                List<String> UserIDToGetData = new List<string>();
                List<ZalneNo.ViewModel.UserInfo> UserInfoList = new List<ZalneNo.ViewModel.UserInfo>();

                //      (In the user list) I have to find userIDs which are checked by operator and then add it to
                //      sdk function to get data from device

                foreach (CommonUserProperties Item in UserList)
                {
                    // Only users the operator checked are requested from the device. Unchecked
                    // items are also skipped later, so they keep their previous ResultCode.
                    if (Item.Checked)
                    {
                        UserIDToGetData.Add(Item.UserID.ToString());
                    }
                }

                // One SDK call fetches every requested user at once. If it fails, no user is
                // processed and the SDK's result text is written to the event log.
                if (!ZalneNo.API.GetUsers((int)DeviceID, UserIDToGetData, 1, out UserInfoList, out actionResult))
                {
                    ResultCode = (ushort)(Enums.ServerResultCode.Could_not_Get_Data_From_Device);
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.MethodFrom_SDK_ZALNENO, "GetUsersAndOtherDetailsFromDevice", new Exception(), "Error Message: " + actionResult + " - Device ID: " + DeviceID, EventLogEntryType.Error);
                    return false;
                }

                //        now our userinfo has some data in it which its getting from device
                //      now we need to check every user in our list and insert them as a UserInfo
                // ............  for each userinfo other functions will be called

                int ApproximatelyCountIndicator = 0;

                foreach (CommonUserProperties Item in UserList)
                {
                    // Progress counts every item in UserList, checked or not, so it reaches its
                    // final value on the last item.
                    ApproximatelyCountIndicator++;

                    // process our live result progress

                    GlobalVariabl.LiveResult.Progress = SomeUsefullFunctions.ProgressUnit(ApproximatelyCountIndicator, UserList.Count);


                    // check userID to device if exists in our list


                    if (Item.Checked && UserInfoList.Find(x => Convert.ToInt32(x.user.userNumber) == (long)Item.UserID) != null)
                    {

                        ZalneNo.ViewModel.UserInfo deviceUserInfo = UserInfoList.Find(x => Convert.ToInt32(x.user.userNumber) == (long)Item.UserID);

                        // This status comes from the caller's item, not from a fresh database
                        // lookup. A user already marked Found_In_DB has only its part changed.
                        // Fingers and cards are left alone, and the Merge and OverWrite flags are
                        // ignored.
                        if (Item.StatusInDataBase == (int)STATUS_IN_DATABASE.Found_In_DB)
                        {
                            // the user is already in the database: only its part is updated

                            String partName = PartName ?? "";

                            // A null PartName is turned into an empty string before the part ID is
                            // looked up by name.
                            int PartID = SQLSelectt.FindPartIDFromPartName(partName);
                            Sqlupdate.UpdateThePartOfAuser(Item.UserID, PartID);
                            Item.ResultCode = (ushort)(Enums.ServerResultCode.All_Correct_Local_Database);



                            continue;
                        }


                        bool exists = false;
                        // A failed existence query stops the whole run with a database error.
                        // Users later in the list are not processed.
                        if (!SQL.IsUserIDExists(Item.UserID, ref exists))
                        {
                            ResultCode = (ushort)(Enums.ServerResultCode.Error_on_inserting_data_into_database);
                            return false;
                        }


                        // If the user exists but neither Merge nor OverWrite is set, neither
                        // branch below runs. The item then keeps whatever ResultCode it had
                        // before.
                        if (exists)
                        {
                            // this user is in our database 

                            if (Item.Merge & Item.OverWrite)
                            {
                                // Merge and OverWrite cannot both apply. This user is skipped with
                                // ExclusiveException and nothing is changed for it.
                                Item.ResultCode = (ushort)(Enums.ServerResultCode.ExclusiveException);
                                continue;
                            }

                            // Overwrite runs in this order: delete the user and its dependent
                            // rows, rebuild the user from device data, insert it again, then add
                            // fingers and cards. If the delete fails, the conversion is never
                            // attempted.
                            if (Item.OverWrite)
                            {
                                // we call delete user from TblUsers(Item.userID , true , delete all)

                                if (!DeleteSql.DeleteUserFromTblUsers(Item.UserID, true))
                                {
                                    Item.ResultCode = (ushort)(Enums.ServerResultCode.Error_In_Delete_User);
                                    continue;
                                }




                                CommonUserProperties user = new CommonUserProperties();

                                // A failed conversion here happens after the delete has already
                                // succeeded. The user then ends up absent from the database, with
                                // Error_on_sdk.
                                if (!ValidateUserInfoToCommon(deviceUserInfo, Device.CardType, ref user))
                                {
                                    Item.ResultCode = (ushort)(Enums.ServerResultCode.Error_on_sdk);
                                    continue;
                                }


                                // The database ID is taken from the operator's item, not from the
                                // device's user number.
                                user.UserID = Item.UserID;


                                // merge the user into the given part
                                if (!String.IsNullOrEmpty(PartName))
                                    user.department = PartName;



                                // PasswordFaceST is set to 32 zero bytes. The copy starts from a
                                // new all-zero array, so every entry stays 0.
                                byte[] FingerStatusArray = new byte[32];
                                user.PasswordFaceST = new byte[32];
                                Buffer.BlockCopy(FingerStatusArray, 0, user.PasswordFaceST, 0, FingerStatusArray.Length);




                                // The converted startDateTime is cast to int before it is widened
                                // to Int64.
                                if (!Insert.InsertIntoTblUsersCommonData(user.UserID, (0), user.FP7000card,
                                    user.department, user.name, user.adminLevel, (int)(user.securityLevel),
                                    (double)(user.accessGroupMask), (int)(user.authMode), (int)(user.bypassCard),
                                    (int)(user.disabled), user.CardcustomID, (Int64)(int)(user.startDateTime),
                                    user.expireDateTime, user.password, user.PasswordFaceST,
                                    (int)(user.headerVersion), user.reserved, (int)(user.authLimitCount),
                                    user.DuressMask, (int)(user.statusMask), (int)(user.timedAntiPassback),
                                    user.CardversionOrVersion, (int)(user.CommandCardFlag_BLN),
                                    (int)(user.CardFlag_BLN), user.OPmode_BLN, user.Dualmode_BLN,
                                    user.Reserved2, user.Reserved1, user.FingerID_Toosun,
                                    (int)(user.AccessRelay_Toosun), true))
                                {

                                    Item.ResultCode = (ushort)(Enums.ServerResultCode.Error_in_databaseCommunication);
                                    continue;

                                }


                                // insert finger data
                                for (int FingerCounterIndicator = 0; FingerCounterIndicator < deviceUserInfo.user.fingerCount; FingerCounterIndicator++)
                                {
                                    // new list to use matched sent from zalneNo

                                    List<int> fingerDuressListsdk = new List<int>();
                                    // The five entries are, in order, the flags unknown1,
                                    // unknown2, FingerDuressIndex0, FingerDuressIndex1 and
                                    // FingerDuressIndex2 of the user's fingerDuress, each stored
                                    // as 1 or 0. The finger loop picks the entry whose position
                                    // matches the finger counter. For example, finger 2 reads the
                                    // FingerDuressIndex0 flag; fingers past the fifth read 0.
                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                            deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.unknown1) == true ? 1 : 0));

                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                            deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.unknown2) == true ? 1 : 0));
                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                            deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex0) == true ? 1 : 0));
                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                            deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex1) == true ? 1 : 0));
                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                            deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex2) == true ? 1 : 0));


                                    // create to get checksum from template
                                    byte[] fingerTemplate = new byte[27668];
                                    Array.Copy(deviceUserInfo.fingers[FingerCounterIndicator].bTemplate, 0, fingerTemplate, 0, deviceUserInfo.fingers[FingerCounterIndicator].bTemplate.Length);


                                    // insert for particular finger of user
                                    byte[] fingerTemplate1 = new byte[384];
                                    // The template's int32 checksum is read from bytes 384 to 387,
                                    // after the first 384 bytes. For example, a template whose
                                    // bytes 384 to 387 are 01 00 00 00 gives a checksum of 1 on a
                                    // little-endian machine.
                                    int checkSum = BitConverter.ToInt32(deviceUserInfo.fingers[FingerCounterIndicator].bTemplate, 384);
                                    Array.Copy(deviceUserInfo.fingers[FingerCounterIndicator].bTemplate, 0, fingerTemplate1, 0, 384);



                                    // On this overwrite path, the stored finger index is the
                                    // device index plus one, and only the first 384 template bytes
                                    // are stored. The merge path and the new-user path instead
                                    // store the raw index and the full 27668-byte buffer.
                                    if (!Insert.InsertUserFingersIntoDB(Item.UserID,
                                                deviceUserInfo.fingers[FingerCounterIndicator].Index + 1, fingerTemplate1,
                                                checkSum, (FingerCounterIndicator < fingerDuressListsdk.Count ? fingerDuressListsdk[FingerCounterIndicator] : 0), (0), 0, 0,
                                                0, Enums.UserBioMetricFlag.Figner, 0, 0))
                                    {
                                        Item.ResultCode = (ushort)(Enums.ServerResultCode.Could_not_Insert_Finger_Template);

                                            // This continue moves on to the next finger, not the
                                            // next user. Any later success code set for the user
                                            // overwrites this code.
                                            continue;
                                    }

                                }

                                // our card should be inserted here
                                if (user.cards != null && user.cards.Count > 0)
                                {
                                    // Priorities start at 1 and rise only for cards whose earlier
                                    // delete succeeded. For example, with three cards where the
                                    // second delete fails, the priorities become 1, 1 and 2,
                                    // because the failed card keeps the priority of 1 it was given
                                    // at conversion.
                                    int inactivePeriorityCount = 1;

                                    foreach (UserBiometricData.Card item in user.cards)
                                    {
                                        //lets delete all cards with this card id
                                        if (!DeleteSql.DeleteFromTblUser_Cards(0, item.CardID))
                                        {
                                            // A failed delete does not stop the insert. The code
                                            // can still be replaced by Faild_To_Insert_Cards or by
                                            // the final success code.
                                            Item.ResultCode = (ushort)(Enums.ServerResultCode.Faild_to_delete_cards_before_Inert);
                                        }
                                        else
                                        {
                                            item.Periority = (byte)inactivePeriorityCount;
                                            item.IsActive = true;
                                            inactivePeriorityCount++;
                                        }




                                    }
                                    // All of the user's cards are inserted in one call. A single
                                    // failure reports the whole set as not inserted.
                                    UserBiometricData FinalUser = new UserBiometricData()
                                    {
                                        Cards = user.cards,
                                        UserID = user.UserID
                                    };

                                    if (!Insert.InsertIntoTBlUser_Cards(FinalUser))
                                    {
                                        Item.ResultCode = (ushort)(Enums.ServerResultCode.Faild_To_Insert_Cards);
                                        continue;
                                    }



                                }

                                Item.ResultCode = (ushort)(Enums.ServerResultCode.All_Correct_Local_Database);
                                continue;

                            }

                            // Merge keeps the user row and replaces only the biometric data for
                            // this device's template type, then adds cards that are not yet
                            // linked.
                            if (Item.Merge)
                            {
                                if (!DeleteSql.DeleteBioMetricDataOfUser(Item.UserID, (int)Device.TemplateType))
                                {
                                    Item.ResultCode = (ushort)(Enums.ServerResultCode.Could_not_Delete_Biometric_Data);
                                    continue;


                                }


                                // insert finger data
                                for (int FingerCounterIndicator = 0; FingerCounterIndicator < deviceUserInfo.user.fingerCount; FingerCounterIndicator++)
                                {
                                    // create to get checksum from template
                                    byte[] fingerTemplate = new byte[27668];
                                    List<int> fingerDuressListsdk = new List<int>();



                                    Array.Copy(deviceUserInfo.fingers[FingerCounterIndicator].bTemplate, 0, fingerTemplate, 0, deviceUserInfo.fingers[FingerCounterIndicator].bTemplate.Length);

                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.unknown1) == true ? 1 : 0));

                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.unknown2) == true ? 1 : 0));
                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex0) == true ? 1 : 0));
                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex1) == true ? 1 : 0));
                                    fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex2) == true ? 1 : 0));


                                    byte[] _checksum = new byte[4];

                                    Array.Copy(deviceUserInfo.fingers[FingerCounterIndicator].bTemplate, 384, _checksum, 0, 4);

                                    int checkSum = BitConverter.ToInt32(_checksum, 0);



                                    // The template sent here is the full 27668-byte buffer, with
                                    // zeros after the device template's length. The checksum is
                                    // still read from offset 384.
                                    if (!Insert.InsertUserFingersIntoDB(Item.UserID,
                                        (int)deviceUserInfo.fingers[FingerCounterIndicator].Index, fingerTemplate,
                                        checkSum, (FingerCounterIndicator < fingerDuressListsdk.Count ? fingerDuressListsdk[FingerCounterIndicator] : 0), (0), 0, 0, 0,
                                        Enums.UserBioMetricFlag.Figner, 0, 0))
                                    {
                                        Item.ResultCode = (ushort)(Enums.ServerResultCode.Could_not_Insert_Finger_Template);
                                            continue;
                                    }


                                }

                                // now reading the card 


                                Item.cards = new List<UserBiometricData.Card>();
                                // The cards are rebuilt straight from the device data, so they
                                // carry the device's card type rather than the per-card type
                                // mapping used in ValidateUserInfoToCommon.
                                foreach (ZalneNo.ViewModel.CardModel item in deviceUserInfo.cards ?? new List<ZalneNo.ViewModel.CardModel>())
                                {
                                    UserBiometricData.Card card = new UserBiometricData.Card()
                                    {
                                        CardID = BitConverter.ToUInt64(item.byteNumber, 0),
                                        IsActive = true,
                                        CardType = Device.CardType,
                                        Brand = Enums.DeviceBrandFlag.Calmero,
                                        RegisterDate = DateTime.Now
                                    };
                                    Item.cards.Add(card);
                                }


                                if (Item.cards != null && Item.cards.Count > 0)
                                {
                                    // lets check this all for all users

                                    foreach (UserBiometricData.Card card in Item.cards)
                                    {
                                        //get the userID
                                        UInt64 FilteredUserID = 0;
                                        // A result of 0 means the card is not linked to anyone. A
                                        // card already held by this same user is skipped.
                                        SQL.FindUserIDFromCardNO((UInt64)card.CardID, ref FilteredUserID);

                                        if (FilteredUserID > 0 && FilteredUserID != Item.UserID)
                                        {
                                            //This card ID belongs to other names
                                            //This card have to be deleted from those users
                                            DeleteSql.DeleteFromTblUser_Cards(Item.UserID, card.CardID);
                                        }

                                        else if (FilteredUserID > 0 && FilteredUserID == Item.UserID)
                                        {
                                            // It means that this carid belongs to same user
                                            continue;
                                        }





                                                // just continue to add the card

                                                card.IsActive = true;

                                        // it should be inported one by one and none of them should 
                                        // not be null , so we have to copy the user and
                                        // and also the card

                                        // creating copy from biometric dataa and itss card

                                        UserBiometricData newUserToInsertItsCards = new UserBiometricData()
                                        {
                                            Cards = new List<UserBiometricData.Card>()
                                        };
                                        // Cards are merged one at a time, so a failure on one card
                                        // does not stop the others. The failure code is
                                        // overwritten by the success code set after the loop.
                                        newUserToInsertItsCards.Cards.Add(card);
                                        newUserToInsertItsCards.UserID = Item.UserID;

                                        // now check the element that inserted tha DB


                                        Enums.ServerResultCode serverResultCode = default(Enums.ServerResultCode);


                                        if (!Insert.MergeIntoTBlUser_Cards(newUserToInsertItsCards, ref serverResultCode))
                                        {
                                            Item.ResultCode = (ushort)serverResultCode;

                                        }
                                    }
                                }
                                Item.ResultCode = (ushort)(Enums.ServerResultCode.All_Correct_Local_Database);
                                continue;

                            }


                        }
                        else
                        {
                            // this user is not in our database 

                            CommonUserProperties user = new CommonUserProperties();

                            // The new-user path reports a conversion failure with
                            // Could_not_Convert_Device_User_Data, not the Error_on_sdk code that
                            // the overwrite path uses.
                            if (!ValidateUserInfoToCommon(deviceUserInfo, Device.CardType, ref user))
                            {
                                Item.ResultCode = (ushort)(Enums.ServerResultCode.Could_not_Convert_Device_User_Data);
                                continue;
                            }


                            user.UserID = Item.UserID;


                            // merge the user into the given part
                            if (!String.IsNullOrEmpty(PartName))
                                user.department = PartName;



                            byte[] FingerStatusArray = new byte[32];
                            user.PasswordFaceST = new byte[32];
                            Buffer.BlockCopy(FingerStatusArray, 0, user.PasswordFaceST, 0, FingerStatusArray.Length);


                            if (!Insert.InsertIntoTblUsersCommonData(user.UserID, (0), user.FP7000card,
                               user.department, user.name, user.adminLevel, (int)(user.securityLevel),
                              (double)(user.accessGroupMask), (int)(user.authMode), (int)(user.bypassCard),
                              (int)(user.disabled), user.CardcustomID, (Int64)(int)(user.startDateTime),
                              user.expireDateTime, user.password, user.PasswordFaceST,
                              (int)(user.headerVersion), user.reserved, (int)(user.authLimitCount),
                              user.DuressMask, (int)(user.statusMask), (int)(user.timedAntiPassback),
                              user.CardversionOrVersion, (int)(user.CommandCardFlag_BLN),
                              (int)(user.CardFlag_BLN), user.OPmode_BLN, user.Dualmode_BLN,
                              user.Reserved2, user.Reserved1, user.FingerID_Toosun,
                              (int)(user.AccessRelay_Toosun), true))
                            {
                                Item.ResultCode = (ushort)(Enums.ServerResultCode.Error_in_databaseCommunication);
                                continue;

                            }



                            // insert finger data
                            for (int FingerCounterIndicator = 0; FingerCounterIndicator < deviceUserInfo.user.fingerCount; FingerCounterIndicator++)
                            {
                                // create to get checksum from template
                                byte[] fingerTemplate = new byte[27668];

                                Array.Copy(deviceUserInfo.fingers[FingerCounterIndicator].bTemplate, 0, fingerTemplate, 0, deviceUserInfo.fingers[FingerCounterIndicator].bTemplate.Length);

                                // new list to use matched sent from zalneNo
                                List<int> fingerDuressListsdk = new List<int>();
                                fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.unknown1) == true ? 1 : 0));

                                fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.unknown2) == true ? 1 : 0));
                                fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex0) == true ? 1 : 0));
                                fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex1) == true ? 1 : 0));
                                fingerDuressListsdk.Add((SomeUsefullFunctions.IsflagFavorable(
                                        deviceUserInfo.user.fingerDuress, (int)BiometricEnums.EnrollmentDataFlags.FingerDuressIndex2) == true ? 1 : 0));

                                byte[] _checksum = new byte[4];

                                Array.Copy(deviceUserInfo.fingers[FingerCounterIndicator].bTemplate, 384, _checksum, 0, 4);

                                int checkSum = BitConverter.ToInt32(_checksum, 0);



                                // Fingers for a new user are keyed by the converted user's ID. The
                                // line above set that ID from the operator's item.
                                if (!Insert.InsertUserFingersIntoDB(user.UserID,
                                   (int)deviceUserInfo.fingers[FingerCounterIndicator].Index, fingerTemplate,
                                   checkSum, (FingerCounterIndicator < fingerDuressListsdk.Count ? fingerDuressListsdk[FingerCounterIndicator] : 0), 0, 0, 0, 0,
                                   Enums.UserBioMetricFlag.Figner, 0, 0))
                                {
                                    Item.ResultCode = (ushort)(Enums.ServerResultCode.Could_not_Insert_Finger_Template);
                                    continue;
                                }


                            }

                            // our card should be inserted here
                            if (user.cards != null && user.cards.Count > 0)
                            {
                                // Same priority rule as the overwrite path: numbering starts at 1
                                // and advances only after a successful delete.
                                int inactivePeriorityCount = 1;

                                foreach (UserBiometricData.Card item in user.cards)
                                {
                                    //lets delete all cards with this card id
                                    if (!DeleteSql.DeleteFromTblUser_Cards(0, item.CardID))
                                    {
                                        Item.ResultCode = (ushort)(Enums.ServerResultCode.Faild_to_delete_cards_before_Inert);
                                    }
                                    else
                                    {
                                        item.IsActive = true;
                                        item.Periority = (byte)inactivePeriorityCount;
                                        inactivePeriorityCount++;
                                    }





                                }
                                UserBiometricData BiometricFinal = new UserBiometricData()
                                {
                                    Cards = new List<UserBiometricData.Card>()
                                };
                                BiometricFinal.Cards = user.cards;
                                BiometricFinal.UserID = user.UserID;

                                if (!Insert.InsertIntoTBlUser_Cards(BiometricFinal))
                                {
                                    Item.ResultCode = (ushort)(Enums.ServerResultCode.Faild_To_Insert_Cards);
                                    continue;
                                }



                            }

                            Item.ResultCode = (ushort)(Enums.ServerResultCode.All_Correct_Local_Database);
                            continue;
                        } // end of !user.statusInDatabase == new user


                    } // end if of found User in device
                }







                // Returned whenever the loop finishes, whatever codes the individual users
                // received.
                ResultCode = 194;
                return true;

            }
            catch (Exception ex)
            {
                // A thrown exception is only logged. ResultCode is left as the caller passed it
                // in, or as it was last set.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.MethodFrom_ZALNENO, "GetUsersAndOtherDetailsFromDevice", ex, "", EventLogEntryType.Error);

                return false;
            }
            finally
            {
                GlobalVariabl.IsCalmeroDevicesBusy = false;

                try
                {
                    // The grid invalidation runs on a background thread. Any failure to start that
                    // thread is swallowed, so cleanup never throws out of the finally block.
                    new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        SQLSelectt.IsUIuserGridViewValid = false;
                    }).Start();
                }
                catch (Exception)
                {


                }




            }
        }

        /// <summary>
        /// Converts one device user into the common model and sets StatusInDataBase by comparing it
        /// with the database: New_In_DB, Found_In_DB, or New_But_Diff when the admin level, finger
        /// count or cards differ. It returns false on an exception, or when the stored biometric
        /// data cannot be read.
        /// </summary>
        private static bool ValidateUserInfoToCommon(ZalneNo.ViewModel.UserInfo deviceUserInfo, Enums.CardType cardType, ref CommonUserProperties user)
        {
            try
            {
                user.adminLevel = (byte)deviceUserInfo.user.adminLevel;

                // The user ID is parsed from the device's user number as text. A non-numeric
                // number throws here, and the method then returns false.
                user.UserID = Convert.ToUInt64(deviceUserInfo.user.userNumber.ToString());
                user.name = deviceUserInfo.user.name == null ? "" : deviceUserInfo.user.name;
                user.accessGroupMask = 0; // technically 0 means everyone
                user.authLimitCount = 0;

                user.AuthMode_Complex = new List<int>();
                // With no auth modes, authMode is set to 0. Otherwise authMode is left unassigned
                // and only AuthMode_Complex is filled.
                if (deviceUserInfo.userAuthModes.Count == 0)
                    user.authMode = 0; // 0 means unknown or door comand


                // device traffic type (by its value) -> common authentication mode
                int[] authModeMap = { 0, 19, 21, 1, 24, 13, 27, 26, 25, 9, 29, 28, 38, 39, 3, 31 };

                foreach (ZalneNo.ViewModel.UserAuthMode item in deviceUserInfo.userAuthModes)
                {
                    int trafficType = (int)item.trafficType;

                    if (trafficType >= 0 && trafficType < authModeMap.Length)
                        user.AuthMode_Complex.Add(authModeMap[trafficType]);
                    else
                        user.AuthMode_Complex.Add(0);
                }

                user.CardversionOrVersion = 0;

                user.CommandCardFlag_BLN = 0;

                // A missing or empty password is still encrypted, as an empty string, so password
                // is never null after this step.
                if (deviceUserInfo.user.password != null && deviceUserInfo.user.password.Length > 0)
                {
                    Encryption encryption = new Encryption();
                    user.password = encryption.AES_Encrypt(deviceUserInfo.user.password.ToString());
                }
                else
                {
                    Encryption encryption = new Encryption();
                    user.password = encryption.AES_Encrypt("");
                }

                if (deviceUserInfo.cards != null && deviceUserInfo.cards.Count != 0)
                {
                    user.cards = new List<AccessControlViewModel.UserBiometricData.Card>();
                    foreach (ZalneNo.ViewModel.CardModel item in deviceUserInfo.cards)
                    {
                        UserBiometricData.Card card = new UserBiometricData.Card();
                        card.Brand = Enums.DeviceBrandFlag.Calmero;


                        card.IsActive = true;
                        card.RegisterDate = System.DateTime.Now;

                        // Card types are translated between the SDK and the common enums. Mifare
                        // maps to EEMarineCard, HID maps to RawCard, and both NormalCard and the
                        // SDK's EEMarineCard map to NormalCard. Any other type maps to None.
                        switch (item.type)
                        {
                            case ZalneNo.CommonEnums.Enums.CardType.MifareCard:
                                card.CardType = Enums.CardType.EEMarineCard;
                                break;
                            case ZalneNo.CommonEnums.Enums.CardType.HIDCard:
                                card.CardType = Enums.CardType.RawCard;
                                break;
                            case ZalneNo.CommonEnums.Enums.CardType.NormalCard:
                            case ZalneNo.CommonEnums.Enums.CardType.EEMarineCard:
                                card.CardType = Enums.CardType.NormalCard;
                                break;

                            default:
                                card.CardType = Enums.CardType.None;
                                break;
                        }

                        // The card ID is read from the first 8 bytes of byteNumber, so that array
                        // must hold at least 8 bytes.
                        card.CardID = BitConverter.ToUInt64(item.byteNumber, 0);
                        card.Periority = 1;

                        user.cards.Add(card);
                    }
                }


                user.NumOfFinger = (ushort)(deviceUserInfo.fingers.Count());
                user.disabled = 0;
                user.Dualmode_BLN = 0;

                byte[] Duress = new byte[10];
                Array.Clear(Duress, 0, 10);
                user.DuressMask = Duress;

                user.expireDateTime = deviceUserInfo.user.expireDate;

                user.FP7000card = "";

                user.securityLevel = 0;
                user.startDateTime = deviceUserInfo.user.startDate;
                user.statusMask = 0;
                user.timedAntiPassback = 0;


                byte[] FingerType = new byte[10];
                Array.Clear(FingerType, 0, 10);
                user.FingerType = FingerType;

                SQLSelectt SQLselect = new SQLSelectt();

                // Builds ten comma-separated zeros: "0" followed by nine more ",0".
                string str2 = "0";
                for (int i = 2; i <= 10; i++)
                {
                    str2 = str2 + ",0";
                }
                user.reserved = str2;
                byte[] buffer2 = new byte[2];
                Array.Clear(buffer2, 0, 2);
                user.Reserved1 = buffer2;
                // Builds fifteen comma-separated zeros: "0" followed by fourteen more ",0".
                string str = "0";
                for (int i = 1; i <= 14; i++)
                {
                    str = str + ",0";
                }
                user.Reserved2 = str;

                DataTable Table = new DataTable();
                SQLselect.GetUserPropertiesFromTblUsers(Convert.ToUInt64(deviceUserInfo.user.userNumber.ToString()), ref Table);

                if (Table.Rows.Count == 0)
                {
                    user.StatusInDataBase = (int)STATUS_IN_DATABASE.New_In_DB;
                }
                else
                {
                    foreach (DataRow row in Table.Rows)
                    {
                        // Each row resets the status to Found_In_DB before the checks run, so only
                        // the differences found on the last row affect the final value.
                        user.StatusInDataBase = (int)STATUS_IN_DATABASE.Found_In_DB;

                        if (Convert.ToByte(row["AdminLevel"]) != user.adminLevel)
                        {
                            user.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            user.StatusInDataBase = (int)STATUS_IN_DATABASE.New_But_Diff;
                        }

                        UserBiometricData userBiometricData = new UserBiometricData();

                        if (!SQLselect.GetBioMetricDataOfOneUserFromDB(Convert.ToUInt64(deviceUserInfo.user.userNumber.ToString()), 65, ref userBiometricData))
                        {
                            return false;
                        }

                        // The finger count the device reports is compared with the stored count.
                        // Any mismatch marks the user as New_But_Diff.
                        if (userBiometricData.Infos.TalriliaFinger.Count != deviceUserInfo.user.fingerCount)
                        {
                            user.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                            user.StatusInDataBase = (int)STATUS_IN_DATABASE.New_But_Diff;
                        }

                        // A device user with no cards is given an empty list, so the count
                        // comparison below still works.
                        if (user.cards == null)
                        { //empty list
                            user.cards = new List<UserBiometricData.Card>();
                        }



                        // Only stored cards of the importing device's card type are counted. The
                        // device's cards are counted in full, whatever their type.
                        int _removedItems = userBiometricData.Cards.FindAll(x => x.CardType == cardType).Count;
                        if (user.cards.Count != _removedItems)
                        {
                            user.StatusInDataBaseDetail.CardNOIsDiff = true;
                            user.StatusInDataBase = (int)STATUS_IN_DATABASE.New_But_Diff;
                        }
                        else if (user.cards.Count == _removedItems)
                        {
                            // check for diff
                            foreach (UserBiometricData.Card card in user.cards)
                            {
                                switch (card.CardType)
                                {
                                    case Enums.CardType.None:
                                        break;

                                    case Enums.CardType.RawCard:
                                        // RawCard matches ignore stored cards of the Suprema
                                        // brand. NormalCard matches below have no brand filter.
                                        List<UserBiometricData.Card> itemWithSameCardTypeAndID = userBiometricData.Cards.FindAll(x => x.Brand != Enums.DeviceBrandFlag.Suprema && x.CardType == Enums.CardType.RawCard && x.CardID == card.CardID);
                                        if (itemWithSameCardTypeAndID != null && itemWithSameCardTypeAndID.Count == 0)
                                        {
                                            user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            user.StatusInDataBase = (int)STATUS_IN_DATABASE.New_But_Diff;
                                        }
                                        break;
                                    case Enums.CardType.NormalCard:
                                        List<UserBiometricData.Card> itemWithSameCardTypeAndIDNormal = userBiometricData.Cards.FindAll(x => x.CardType == Enums.CardType.NormalCard && x.CardID == card.CardID);
                                        if (itemWithSameCardTypeAndIDNormal != null && itemWithSameCardTypeAndIDNormal.Count == 0)
                                        {
                                            user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            user.StatusInDataBase = (int)STATUS_IN_DATABASE.New_But_Diff;
                                        }
                                        break;
                                    case Enums.CardType.MifareCard:
                                        break;
                                    case Enums.CardType.EEMarineCard:
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.MethodFrom_ZALNENO, "ValidateUserInfoToCommon", ex, "overload method with PersonInfo as input parameter", EventLogEntryType.Error);
                return false;
            }


        }

        #endregion
    }
}
