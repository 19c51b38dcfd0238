/*
 * Wraps BioStar 2 SDK calls that move user records between this application and Suprema devices:
 * opening and closing a device session, enrolling users with one CSN card, enrolling users on
 * Atlas devices under a dedicated access schedule, level and group, and reading back the users
 * stored on a device. Device operations follow one order: Connect, SDK calls on the shared
 * GlobalVariabl.Suprema2Context, then Disconnect, with the SDK status passed back through a
 * BS2ErrorCode reference. Device records are looked up by ID in GlobalVariabl.DeviceList, and
 * per-user outcomes are written into the caller's UserDevice entries as server result codes.
 * Buffers from Marshal.AllocHGlobal are freed with Marshal.FreeHGlobal and SDK-owned buffers with
 * BS2_ReleaseObject; the two are never crossed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using AccessControlEnums;
using AccessControlViewModel;
using AccessControlCommon;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        /// <summary>
        /// Native handles held as instance state; each starts at IntPtr.Zero, meaning no buffer is
        /// held.
        /// </summary>
        nint accessGroupObj = IntPtr.Zero;
        nint accessLevelObj = IntPtr.Zero;

        /// <summary>
        /// Progress callback delegate slot; null until something assigns it.
        /// </summary>
        API.OnProgressChanged cbOnProgressChanged = null;

        nint deviceListObj = IntPtr.Zero;

        nint curDeviceListObj = IntPtr.Zero;
        nint outUidObjs = IntPtr.Zero;
        nint curUidObjs = IntPtr.Zero;
        List<BS2UserBlob> userBlobsFinal = new List<BS2UserBlob>();
        List<BS2UserFaceExBlob> userBlobsFaceExsFinal = new List<BS2UserFaceExBlob>();
        nint pinCode = IntPtr.Zero;
        /// <summary>
        /// Used as a moving write cursor into a user's card buffer while it is filled byte by byte,
        /// so after filling it points past the card, not at its start.
        /// </summary>
        nint curCardObjs = IntPtr.Zero;
        nint curFaceObjs = IntPtr.Zero;
        nint uids = IntPtr.Zero;
        nint curUids = IntPtr.Zero;
        nint curEventLogObjs = IntPtr.Zero;
        nint outEventLogObjs = IntPtr.Zero;
        nint firmwareData = IntPtr.Zero;

        /// <summary>
        /// Returns true when the device can be used. ConType 0 or 1 opens an IP session and reports
        /// the device type through DevType; 2 only reads device info for an ID the SDK context
        /// already has, with no new connection; any other value returns false.
        /// </summary>
        public static bool Connect(uint devID, string IP, ushort Port, uint ConType,
            ref uint DevType, ref BS2ErrorCode BS2ErrorCode)
        {
            // Preset so that DevType holds 500 when ConType matches no case and no SDK call writes
            // it.
            DevType = 500;
            try
            {
                switch (ConType)
                {
                    case 0:
                    case 1: //IP Connection
                        //Connect by IP and Port
                        nint ip;
                        // The SDK takes an ANSI C string, so the IP is copied to unmanaged memory
                        // and freed right after the call.
                        ip = Marshal.StringToHGlobalAnsi(IP);
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_ConnectDeviceViaIP
                            (GlobalVariabl.Suprema2Context, ip, Port, out DevType);
                        Marshal.FreeHGlobal(ip);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            return false;
                        }
                        return true;
                    case 2: //Device ID Connction
                        //Connect by Device ID
                        BS2SimpleDeviceInfo devInfo;
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo
                            (GlobalVariabl.Suprema2Context, devID, out devInfo);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            return false;
                        }
                        DevType = devInfo.type;
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Mirrors Connect: only ConType 0 and 1 close an SDK session, 2 succeeds without any SDK
        /// call because Connect opened nothing for it, and other values return false.
        /// </summary>
        public static bool Disconnect(uint devID, uint ConType, ref BS2ErrorCode BS2ErrorCode)
        {
            try
            {
                switch (ConType)
                {
                    case 0:
                    case 1: //IP Connection
                        //Disconnect by IP
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_DisconnectDevice
                            (GlobalVariabl.Suprema2Context, devID);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            return false;
                        }
                        return true;
                    case 2: //Device ID Connction
                        //Disconnect by Device ID
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        //Convert Device Image to Picture
        private System.Drawing.Image GetImage(byte[] imageData)
        {
            try
            {
                // The stream is left open because Image.FromStream needs it for as long as the
                // image lives.
                System.IO.MemoryStream memStream = new System.IO.MemoryStream(imageData);
                // Convert MemoryStream to Bitmap object
                System.Drawing.Image img = System.Drawing.Image.FromStream(memStream);
                // Rotate90FlipNone turns the decoded picture 90 degrees clockwise.
                img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                return img;
            }
            catch (Exception ex)
            {
                // Any decode failure, including null or non-image bytes, yields null rather than
                // an exception.
                return null;
            }
        }
        /// <summary>
        /// Enrolls users grouped by device. A device missing from DeviceList stops the whole call
        /// with FingerPrintDeviceNotFound, though devices handled before it stay enrolled. A failed
        /// connection marks that device's users with code 392 and moves on.
        /// </summary>
        public bool EnrollMultiUserToFingerDevice_ATS(Enums.AppLanguages appLanguages,
            ref List<UserDevice> userDeviceList, ref Enums.ServerResultCode Result)
        {
            try
            {
                Result = Enums.ServerResultCode.Successful;
                
                // Each distinct device is connected once for all of its users.
                var devices = userDeviceList.Select(p => p.DeviceID).Distinct().ToList();
                foreach (var dev in devices)
                {
                    List<UserDevice> userDevices = userDeviceList.FindAll(p => p.DeviceID == dev);
                    Device_DB device = GlobalVariabl.DeviceList.Find(p => p.Id == dev);
                    if (device == null)
                    {
                        Result = Enums.ServerResultCode.FingerPrintDeviceNotFound;
                        return false;
                    }

                    uint DevType = 0;
                    if (!Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode,ref DevType , ref BS2ErrorCode))
                    {
                        foreach (UserDevice ud in userDevices)
                        {
                            ud.ResultCode = (Enums.ServerResultCode)392;
                            ud.ResultString = GlobalVariabl.GetServerResult(ud.ResultCode, appLanguages);
                        }
                    }
                    else
                    {
                        List<BS2UserBlob> userBlobList = new List<BS2UserBlob>();
                        foreach (UserDevice userDevice in userDevices)
                        {
                            // A null name skips the user, leaving its ResultCode untouched; the
                            // Result set here is later replaced by Successful at the end.
                            if (userDevice.Name == null)
                            {
                                Result = Enums.ServerResultCode.PersonIdNullorEmpty;
                                continue;
                            }
                            BS2UserBlob userBlob = new BS2UserBlob();
                            userBlob.user = Util.AllocateStructure<BS2User>();

                            userBlob.user.userID = new byte[(int)BS2CoreSize.BS2_USER_ID_SIZE];
                            System.Array.Clear(userBlob.user.userID, 0, (int)BS2CoreSize.BS2_USER_ID_SIZE);
                            var uID = userDevice.UserID;
                            string UserIDString = uID.ToString();
                            byte[] tmpUserID = Encoding.UTF8.GetBytes(UserIDString);

                            // The ID text is not clamped: text longer than BS2_USER_ID_SIZE bytes
                            // makes Array.Copy throw, which ends the whole call in the outer
                            // catch.
                            System.Array.Copy(tmpUserID, 0, userBlob.user.userID, 0, tmpUserID.Length);

                            userBlob.setting.startTime = (uint)userDevice.StartDate.ConvertDateTimeToSupremaTime();
                            userBlob.setting.endTime = (uint)userDevice.ExpireDate.ConvertDateTimeToSupremaTime();
                            userBlob.setting.idAuthMode = 0xff;
                            userBlob.setting.fingerAuthMode = 0xff;
                            userBlob.setting.cardAuthMode = 0xff;

                            userBlob.name = new byte[(int)BS2.BS2_MAX_USER_NAME_LEN];
                            System.Array.Clear(userBlob.name, 0, (int)BS2.BS2_MAX_USER_NAME_LEN);
                            byte[] tmpName = Encoding.UTF8.GetBytes(userDevice.Name);
                            // Names longer than BS2_MAX_USER_NAME_LEN bytes are cut at that
                            // length; shorter ones are left zero-padded by the Clear above.
                            System.Array.Copy(tmpName, 0, userBlob.name, 0,
                                (tmpName.Length > (int)BS2.BS2_MAX_USER_NAME_LEN) ? (int)BS2.BS2_MAX_USER_NAME_LEN : tmpName.Length);

                            // One BS2CSNCard-sized buffer holds exactly one card: a type byte, a
                            // size byte, then BS2_CSN_CARD_DATA_SIZE data bytes.
                            userBlob.cardObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)));
                            curCardObjs = userBlob.cardObjs;
                            
                            // Runs once, so numCards below stays consistent with the single card
                            // written.
                            for (int i = 0; i < 1; i++)
                            {
                                byte cardType = Convert.ToByte(1);
                                byte cardDataSize = Convert.ToByte((int)BS2CoreSize.BS2_CSN_CARD_DATA_SIZE);

                                byte[] cardData = new byte[(int)BS2CoreSize.BS2_CSN_CARD_DATA_SIZE];

                                byte[] CID_ = BitConverter.GetBytes(userDevice.CardID);
                                // CardCustomID must fit in a byte or Convert.ToByte throws into
                                // the outer catch.
                                byte CCID_ = Convert.ToByte(userDevice.CardCustomID);

                                // On a little-endian machine the reversed bytes put the card ID
                                // most significant byte first, right-aligned: a 4-byte ID
                                // 0x01020304 fills the last four data bytes as 01 02 03 04, with
                                // the leading bytes staying zero.
                                Array.Copy(CID_.Reverse().ToArray(), 0, cardData, ((int)BS2CoreSize.BS2_CSN_CARD_DATA_SIZE - CID_.Length), CID_.Length);
                                // With a 4-byte CardID this byte sits directly in front of the ID
                                // bytes written above.
                                cardData[(int)BS2CoreSize.BS2_CSN_CARD_DATA_SIZE - 5] = CCID_;

                                // The cursor advances 1, 1, then BS2_CSN_CARD_DATA_SIZE bytes,
                                // while userBlob.cardObjs keeps the start address that the SDK
                                // reads.
                                Marshal.WriteByte(curCardObjs, cardType);
                                curCardObjs = curCardObjs + 1;
                                Marshal.WriteByte(curCardObjs, cardDataSize);
                                curCardObjs = curCardObjs + 1;
                                Marshal.Copy(cardData, 0, curCardObjs, (int)BS2CoreSize.BS2_CSN_CARD_DATA_SIZE);
                                curCardObjs = curCardObjs + (int)BS2CoreSize.BS2_CSN_CARD_DATA_SIZE;
                            }
                            userBlob.user.numCards = 1;
                            userBlob.fingerObjs = IntPtr.Zero;
                            userBlob.faceObjs = IntPtr.Zero;

                            userBlob.accessGroupId = new uint[BS2.BS2_MAX_ACCESS_GROUP_PER_USER];
                            System.Array.Clear(userBlob.accessGroupId, 0, BS2.BS2_MAX_ACCESS_GROUP_PER_USER);
                            
                            // userBlobList grows across the loop, so the SDK call for the k-th
                            // user of a device sends all k blobs built so far, not only the
                            // newest.
                            userBlobList.Add(userBlob);
                            userBlobs = Util.AllocateStructureArray<BS2UserBlob>(userBlobList.Count);
                            userBlobs = userBlobList.ToArray();

                            // The final argument 1 matches the overwrite flag used in
                            // EnrollMultiUserToDevice_Atlas, so earlier users of this device are
                            // written again rather than reported as duplicates.
                            BS2ErrorCode = (BS2ErrorCode)API.BS2_EnrolUser(GlobalVariabl.Suprema2Context, device.Id, userBlobs, (uint)userBlobs.Count(), 1);

                            // Full-fingerprint and duplicate-card errors get their own result
                            // codes; success is logged with the returned code as well, and every
                            // other SDK error maps to code 0.
                            if (BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL)
                            {
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BusinessLogicLayer, "EnrollMultiUserToFingerDevice_New",
                                    new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()),
                                    "Device ID: " + device.Id.ToString(), System.Diagnostics.EventLogEntryType.Warning);

                                userDevice.ResultCode = (Enums.ServerResultCode)(ushort)435;
                                userDevice.ResultString = GlobalVariabl.GetServerResult((Enums.ServerResultCode)(ushort)435, appLanguages);
                            }
                            else if(BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD)
                            {
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BusinessLogicLayer, "EnrollMultiUserToFingerDevice_New",
                                    new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()),
                                    "Device ID: " + device.Id.ToString(), System.Diagnostics.EventLogEntryType.Warning);

                                userDevice.ResultCode = (Enums.ServerResultCode)(ushort)569;
                                userDevice.ResultString = GlobalVariabl.GetServerResult((Enums.ServerResultCode)(ushort)569, appLanguages);
                            }
                            else if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BusinessLogicLayer, "EnrollMultiUserToFingerDevice_New",
                                    new Exception("The method API.BS2_EnrolUser() returned with error code: " + BS2ErrorCode.ToString()),
                                    "Device ID: " + device.Id.ToString(), System.Diagnostics.EventLogEntryType.Warning);

                                userDevice.ResultCode = (Enums.ServerResultCode)(ushort)1000;
                                userDevice.ResultString = GlobalVariabl.GetServerResult((Enums.ServerResultCode)(ushort)1000, appLanguages);

                            }
                            else
                            {
                                userDevice.ResultCode = (Enums.ServerResultCode)(ushort)0;
                                userDevice.ResultString = GlobalVariabl.GetServerResult((Enums.ServerResultCode)(ushort)0, appLanguages);
                            }
                        }
                        // Disconnect runs once per device, after all of that device's users have
                        // been sent.
                        Disconnect(device.Id, (uint)device.CollectMode, ref BS2ErrorCode);
                    }
                }
                Result = Enums.ServerResultCode.Successful;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, whatever its source, reports DBConnectionFailed and returns
                // false; entries already processed keep their results.
                Result = Enums.ServerResultCode.DBConnectionFailed;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BusinessLogicLayer, "GetLiveFinger", ex, "Biostar2SDKCommonMethods");
                return false;
            }
            finally
            {

            }
        }
        

        /// <summary>
        /// For each entry, rebuilds the device's reserved access schedule, level and group, then
        /// rewrites the stored user so it also belongs to that group. Entries whose device is
        /// unknown get code 349 and are skipped; one failed connection returns false at once and
        /// leaves later entries unprocessed.
        /// </summary>
        public bool EnrollMultiUserToDevice_Atlas(
            ref List<UserDevice> userDeviceList, ref ushort ResultCode)
        {
            try
            {
                ushort _TmpResultCode = 0;
                foreach (var usrDev in userDeviceList)
                {
                    Device_DB device = GlobalVariabl.DeviceList.Find(x => x.Id == usrDev.DeviceID);
                    if (device is null)
                    {
                        usrDev.ResultCode = (Enums.ServerResultCode)(ushort)349;
                        continue;
                    }

                    Suprema2DeviceAllSettings devSetting = new Suprema2DeviceAllSettings
                    { ID = usrDev.DeviceID, type = device.Type };

                    // The current settings are read first so that only entries with the reserved
                    // ID are replaced and the rest are sent back as read.
                    GetDeviceAllSettingsV2(device, ref devSetting, ref _TmpResultCode);
                    devSetting.AS.RemoveAll(x => x.ID == AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK);
                    devSetting.AG.RemoveAll(x => x.ID == AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK);
                    devSetting.AL.RemoveAll(x => x.ID == AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK);

                    // The schedule spans one daily slot from StartDate's hour and minute to
                    // ExpireDate's hour and minute; for example, 08:00 to 16:30 gives From1
                    // "08:00" and To1 "16:30".
                    Suprema2AccessSchedule AS = new Suprema2AccessSchedule
                    {
                        Name = "AS_MorkhasiMamoriat",
                        ID = AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK,
                        IsDaily = true
                        ,StartDate = usrDev.StartDate
                        ,WeeklyDetail = new Suprema2WeeklyAccessSchedule()
                    };
                    AS.DailyDetail = new List<Suprema2TimeSlot>();
                    AS.DailyDetail.Add(new Suprema2TimeSlot
                    {
                        From1 = ConvertInttoStringTime(usrDev.StartDate.Hour, usrDev.StartDate.Minute)
                        , To1 = ConvertInttoStringTime(usrDev.ExpireDate.Hour, usrDev.ExpireDate.Minute)
                    });
                    devSetting.AS.Add(AS);
                    SetDoor(usrDev.DeviceID, usrDev.DeviceID, "DR_" + usrDev.DeviceID);

                    Suprema2AccessLevel AL = new Suprema2AccessLevel
                    {
                        ID = AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK,
                        Name = "AL_MorkhasiMamoriat",
                        Schedules = new List<uint>()
                    };
                    AL.Schedules.Add(AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK);
                    devSetting.AL.Add(AL);

                    Suprema2AccessGroup AG = new Suprema2AccessGroup
                    {
                        ID = AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK,
                        Name = "AG_MorkhasiMamoriat" ,
                        AccessLevels = new List<uint>()
                    };
                    AG.AccessLevels.Add(AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK);
                    devSetting.AG.Add(AG);

                    // Pushed in reference order: the schedule before the level that lists it, and
                    // the level before the group that lists it.
                    SetASSettings(device.Id, device.Ip, device.Port, device.ConnectionProtocol, devSetting, ref _TmpResultCode);
                    SetALSettings(device.Id, device.Ip, device.Port, device.ConnectionProtocol, devSetting, ref _TmpResultCode);
                    SetAGSettings(device.Id, device.Ip, device.Port, device.ConnectionProtocol, devSetting, ref _TmpResultCode);
                    
                    try
                    {
                        uint DevType = 500;
                        List<Suprema2UserAccessGroups> senfane = new List<Suprema2UserAccessGroups>();
                        // Reads every user's current access groups so that the reserved group is
                        // added to them, not substituted for them.
                        GetAllUserAG(device.Id, device.Ip, device.Port, device.ConnectionProtocol, ref senfane, ref ResultCode);

                        if (!Connect(device.Id, device.Ip, device.Port, device.ConnectionProtocol,
                            ref DevType, ref BS2ErrorCode))
                        {
                            // Returning here still runs the finally below, so Disconnect is called
                            // even though Connect failed.
                            ResultCode = 392;
                            return false;
                        }
                        BS2UserBlob[] user = new BS2UserBlob[1];
                        uint queryCnt = 1;
                        IntPtr pKey = IntPtr.Zero;

                        string userID = usrDev.UserID.ToString();
                        byte[] byteArray = Encoding.ASCII.GetBytes(userID);


                        byte[] userIDArray = new byte[(int)BS2CoreSize.BS2_USER_ID_SIZE];
                        // The SDK looks users up by a fixed BS2_USER_ID_SIZE zero-padded ID, so
                        // the ASCII ID is copied into a cleared buffer of that size before it goes
                        // to unmanaged memory.
                        pKey = Marshal.AllocHGlobal((int)BS2CoreSize.BS2_USER_ID_SIZE);

                        for (int i = 0; i < (int)BS2CoreSize.BS2_USER_ID_SIZE; i++)
                        {
                            userIDArray[i] = 0;
                        }

                        Array.Copy(byteArray, userIDArray, (int)byteArray.Length);
                        Marshal.Copy(userIDArray, 0, pKey, (int)BS2CoreSize.BS2_USER_ID_SIZE);

                        BS2ErrorCode sdkResult = (BS2ErrorCode)
                            API.BS2_GetUserDatas(GlobalVariabl.Suprema2Context, device.Id, pKey, queryCnt, user, 0xFFFF);

                        Suprema2UserAccessGroups senfane2 = senfane.Find(x => x.ID == usrDev.UserID);
                        if (!(senfane2 is null))
                        {
                            // An entry with more groups than accessGroupId has slots throws here,
                            // and the catch logs it and moves on to the next entry.
                            for (int i = 0; i < senfane2.AccessGroups.Count; i++)
                            {
                                user[0].accessGroupId[i] = Convert.ToUInt32(senfane2.AccessGroups[i]);
                            }
                        }
                      
                        // The reserved group goes into the first empty slot; for groups [5, 7, 0,
                        // ...] it lands in slot 2. If no slot is zero, the user is written back
                        // without it.
                        for (int i = 0; i < user[0].accessGroupId.Length; i++)
                        {
                            if (user[0].accessGroupId[i] == 0)
                            {
                                user[0].accessGroupId[i] = Convert.ToUInt32(AccessControlCommon.GlobalVariabl.DeviceSettingIdentifyForOther_SDK);
                                break;
                            }
                        }

                        // The account end time is set to one year from now, so ExpireDate only
                        // limits access through the schedule's daily slot.
                        user[0].setting.endTime = (uint)DateTime.Now.AddYears(1).ConvertDateTimeToSupremaTime();

                        Thread.Sleep(20);
                        sdkResult = (BS2ErrorCode)API.BS2_EnrolUser(GlobalVariabl.Suprema2Context, usrDev.DeviceID, user, 1, 1); // 1 = overwrite
                        
                        // Card, finger and face objects filled by BS2_GetUserDatas belong to the
                        // SDK and are released only after the enrolment has used them.
                        if (user[0].cardObjs != IntPtr.Zero)
                        {
                            API.BS2_ReleaseObject(user[0].cardObjs);
                        }
                        if (user[0].fingerObjs != IntPtr.Zero)
                        {
                            API.BS2_ReleaseObject(user[0].fingerObjs);
                        }
                        if (user[0].faceObjs != IntPtr.Zero)
                        {
                            API.BS2_ReleaseObject(user[0].faceObjs);
                        }
                        // pKey came from AllocHGlobal, so it is freed with FreeHGlobal, not
                        // BS2_ReleaseObject.
                        if (pKey != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(pKey);
                        }


                        if (sdkResult == BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            usrDev.ResultCode = Enums.ServerResultCode.Successful;
                            // Only a success changes the caller's overall ResultCode; failures are
                            // recorded only on the entry itself.
                            ResultCode = (ushort)Enums.ServerResultCode.Successful;
                        }
                        else
                        {
                            usrDev.ResultCode = Enums.ServerResultCode.PersonNotAddedtoDevice;
                        }

                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BusinessLogicLayer, "SetUserAG_Atlas", ex, "Biostar2SDKCommonMethods");
                        continue;
                    }
                    finally
                    {
                        // Runs after every entry that got past the device lookup, whether it
                        // succeeded, threw or returned early.
                        Disconnect(usrDev.DeviceID, device.ConnectionProtocol, ref BS2ErrorCode);
                    }
                }
                
                // True means the loop finished; individual failures are visible only in each
                // entry's ResultCode.
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BusinessLogicLayer, "EnrollMultiUserToDevice_Atlas", ex, "Biostar2SDKCommonMethods");
                return false;
            }
            finally
            {

            }
        }
        
        /// <summary>
        /// Accepts a device ID and a percentage and does nothing with them.
        /// </summary>
        void GeneralProgressChanged(uint deviceId, uint progressPercentage)
        {
        }

        //The function gets hh, and mm as parameter and return the 24-hour format of acceptable dates to BioStar 2 SDK.
        //The function is used for device time schedules mainly.
        private static string ConvertInttoStringTime(int H, int M)
        {
            try
            {
                string feedBack = "";
                // Each part is zero-padded to two digits: (9, 5) gives "09:05" and (14, 30) gives
                // "14:30". Values are not range-checked, so (25, 70) gives "25:70", and -1 stays
                // "-1" because it already has two characters.
                if (H.ToString().Length < 2)
                {
                    feedBack += "0" + H.ToString();
                }
                else
                {
                    feedBack += H.ToString();
                }
                feedBack += ":" ;
                if (M.ToString().Length < 2)
                {
                    feedBack += "0" + M.ToString();
                }
                else
                {
                    feedBack += M.ToString();
                }
                return feedBack;
            }
            catch (Exception)
            {
                // The fallback is "00", not a full "hh:mm" value.
                return "00";
            }
        }

        //Gets All users basic info such as Name, and UID
        public bool GetAllUserBasicInfos(uint DevID, string IP, ushort Port, uint ConType
            , ref List<EnroledUser2> users, ref Enums.ServerResultCode ResultCode)
        {
            try
            {
                // Connects before anything else, and the finally block disconnects on every path,
                // including the early returns for a failed connection or an unknown device.
                uint DevType = 500;

                //Connect to find and connection information of local devices.
                if (!Connect(DevID, IP, Port, ConType, ref DevType, ref BS2ErrorCode))
                {
                    ResultCode = Enums.ServerResultCode.SupremaDeviceConnectionFailed;
                    return false;
                }

                nint pKey = IntPtr.Zero;
                API.IsAcceptableUserID callback = null;
                uint queryUserCount = 0;
                uint skipField = 0;

                Device_DB dev = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                if (dev is null)
                {
                    ResultCode = (Enums.ServerResultCode)18;
                    return false;
                }
                // The skipField value passed to BS2_GetUserDatas is 1 for Physical_ATLAS devices
                // and 5 for all others.
                if (dev.Type == Enums.DeviceType.Physical_ATLAS)
                {
                    skipField = 1;
                }
                else
                {
                    skipField = 5;
                }

                // On success, pKey points to an SDK-owned array of queryUserCount fixed-size user
                // IDs, which must be released with BS2_ReleaseObject.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetUserList
                    (GlobalVariabl.Suprema2Context, DevID, out pKey,out queryUserCount, callback);
                if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // A successful listing with zero users skips the loop and still reports
                    // Successful.
                    if (queryUserCount != 0)
                    {
                        IntPtr curpKey = pKey;
                        // One buffer sized to the per-query maximum is reused for every turn.
                        BS2UserBlob[] userObject = new BS2UserBlob[Constants.BS_SDK_USER_COUNT_PER_QUERY_MAX];
                        uint boundary = 0;
                        while (boundary < queryUserCount)
                        {
                            // Users are read in turns of at most BS_SDK_USER_COUNT_PER_QUERY_MAX;
                            // with a maximum of M, 2M+5 users are read in turns of M, M and 5.
                            uint count_in_this_turn = queryUserCount - boundary;
                            if (count_in_this_turn > (uint)Constants.BS_SDK_USER_COUNT_PER_QUERY_MAX)
                                count_in_this_turn = (uint)Constants.BS_SDK_USER_COUNT_PER_QUERY_MAX;

                            BS2ErrorCode = (BS2ErrorCode)API.BS2_GetUserDatas(GlobalVariabl.Suprema2Context,
                                              DevID, curpKey, count_in_this_turn,
                                              userObject, skipField);

                            if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                for (uint i = 0; i < count_in_this_turn; i++)
                                {
                                    EnroledUser2 enroledUser = new EnroledUser2
                                    {
                                        Name = Encoding.UTF8.GetString(userObject[i].name).TrimEnd('\0')
                                    };

                                    try
                                    {
                                        // An ID that is not a decimal number fitting in UInt64
                                        // makes Convert throw, and that user is left out of the
                                        // list.
                                        enroledUser.UserID = Convert.ToUInt64(Encoding.ASCII.GetString(userObject[i].user.userID).TrimEnd('\0'));
                                        enroledUser.FaceCount = userObject[i].user.numFaces;
                                        enroledUser.FingerCount = userObject[i].user.numFingers;
                                        enroledUser.CardCount = userObject[i].user.numCards;
                                        enroledUser.DeviceID = DevID;
                                        enroledUser.ReportTime = DateTime.Now;
                                        enroledUser.Name = "";
                                        
                                    }
                                    catch (Exception )
                                    {
                                        continue;
                                    }

                                    // Results are appended to the caller's list, which is never
                                    // cleared here.
                                    users.Add(enroledUser);

                                    if (userObject[i].cardObjs != IntPtr.Zero)
                                    {
                                        API.BS2_ReleaseObject(userObject[i].cardObjs);
                                    }
                                    if (userObject[i].fingerObjs != IntPtr.Zero)
                                    {
                                        API.BS2_ReleaseObject(userObject[i].fingerObjs);
                                    }
                                    if (userObject[i].faceObjs != IntPtr.Zero)
                                    {
                                        API.BS2_ReleaseObject(userObject[i].faceObjs);
                                    }
                                }
                                boundary = boundary + count_in_this_turn;
                                // Moves the key cursor past the IDs just read, count_in_this_turn
                                // times BS2SizeOf.UserID bytes, so the next turn starts at the
                                // first unread ID.
                                curpKey = curpKey + ((int)count_in_this_turn * (int)BS2SizeOf.UserID);
                            }
                            else
                            {
                                // A chunk that fails ends the listing: the user ID list is
                                // released and the failure reported.
                                API.BS2_ReleaseObject(pKey);
                                ResultCode = Enums.ServerResultCode.SDKCallFailedWhileDeviceAccessed;
                                return false;
                            }
                        }
                        API.BS2_ReleaseObject(pKey);
                    }
                }
                else
                {
                    // A failed listing is reported as NoUserInDevice but still returns true.
                    ResultCode = Enums.ServerResultCode.NoUserInDevice;
                    return true;
                }

                ResultCode = Enums.ServerResultCode.Successful;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BusinessLogicLayer, "GetAllUserBasicInfos",
                    ex, "Biostar2SDKCommonMethods");
                // Exceptions return false after logging, without changing ResultCode.
                return false;
            }
            finally
            {
                //Close an opened device
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }
    }
}
