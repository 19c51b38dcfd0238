/*
 * Pushes a batch of users from the local database onto one Suprema BioStation device over a single
 * connection, reporting per-user outcomes in each list item's ResultCode. The device is first
 * located in the global device list, connected, and checked to be the same unit that was
 * requested. Then each user's profile row, fingerprint templates and cards are read, packed into a
 * BSUserHdrEx header plus the shared m_TemplateData buffer, and sent with BS_EnrollUserEx.
 * Progress is written to GlobalVariabl.LiveResult as it runs, and
 * GlobalVariabl.IsSuprema1DevicesBusy stays set until the method exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Linq;
using System.Data;
using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;
using AccessControlCommon;
using AccessControlEnums;
using DAL;

namespace Suprema
{
    public partial class BioStation
    {
        #region [ Functions ]
        /// <summary>
        /// Returns false only for device-level failures (device unknown, connection or ID check
        /// failed, unsupported card type, or an unexpected exception); individual user failures are
        /// recorded on that user and the loop moves on, so true does not mean every user was
        /// enrolled.
        /// </summary>
        public bool EnrollUserToDevice_New(ref List<CommonUserProperties> UsersList, uint DeviceID, ref ushort ResultCode)
        {
            try
            {
                // The device's CardType and TemplateType from this cached record decide later
                // which templates are loaded and how cards are filtered.
                Device_DB Device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (Device == null)
                {
                    ResultCode = (int)Device_DB.DeviceResultCode.was_not_found_in_database;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                               new Exception("Device not found in database."), "Device ID: " + DeviceID.ToString(),
                               EventLogEntryType.Error);
                    return false;
                }

                // Progress restarts at zero for this batch; each user, whether enrolled or
                // skipped, adds an equal share so the bar reaches about 100 after the last one.
                // With 4 users each share is 25.
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.LiveResult.Message = "Sending Users to DeviceID: " + DeviceID.ToString();
                // With an empty list this is positive infinity, but the loop never adds it, and
                // progress is set to 100 at the end.
                double stepResult = 100.0 / UsersList.Count;

                // Set before connecting and cleared in the finally block, so every return path,
                // including the early ones, resets it.
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int Handle = -1;
                // The second argument grows with the batch size, 30 per user, so 4 users pass 120.
                if (ConnectionManager.ConnectToDevice(DeviceID, (30 * UsersList.Count), ref Handle, ref ResultCode) == false) // Connect To Device
                {
                    ResultCode = (int)Device_DB.DeviceResultCode.ConnectToDeviceMethodReturnError;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                               new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + DeviceID.ToString(),
                               EventLogEntryType.Error);
                    return false;
                }

                uint deviceID = 0;
                // deviceType goes in as 15 and may be overwritten by the SDK call; only deviceID
                // is checked afterwards.
                int deviceType = 15;
                BSSDK.BS_GetDeviceID(Handle, ref deviceID, ref deviceType);
                // A zero ID means the handle did not report a device, so the connection is closed
                // before returning.
                if (deviceID == 0)
                {
                    ResultCode = (int)Device_DB.DeviceResultCode.wrong_device_ID;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                               new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + deviceID.ToString()), ResultCode.ToString(),
                               EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(DeviceID, Handle);
                    return false;
                }

                // Guards against an open handle that answers for a different unit than the one
                // requested, which would enroll users on the wrong device.
                if (DeviceID != deviceID)
                {
                    ResultCode = (int)Device_DB.DeviceResultCode.not_same_as_opened_device;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                               new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + deviceID.ToString()), ResultCode.ToString(),
                               EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(DeviceID, Handle);
                    return false;
                }

                DAL.SQLSelectt sqlSelect = new SQLSelectt();
                // ReserveT devices are refused before any user is touched, with result code 545,
                // and the connection is closed first.
                if (Device.CardType == Enums.CardType.ReserveT)
                {
                    ResultCode = 545;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                               new Exception("sqlSelect.GetDeviceSettingsFieldFromDBWhereID() method return error"),
                               "Device ID: " + DeviceID.ToString() + " - Card Type: " + Device.CardType.ToString()
                               , EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(DeviceID, Handle);
                    return false;
                }
                foreach (CommonUserProperties user in UsersList)
                {
                    // Progress advances before any check, so users skipped by a later continue
                    // still count toward completion.
                    GlobalVariabl.LiveResult.Progress = GlobalVariabl.LiveResult.Progress + stepResult;
                    // The device header holds 32-bit IDs, so any ID above 4294967295 is skipped
                    // with user_id_is_too_large instead of being truncated.
                    if (user.UserID > System.Convert.ToUInt64(UInt32.MaxValue))
                    {
                        user.ResultCode = (int)Device_DB.DeviceResultCode.user_id_is_too_large;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                               new Exception("UserIDisTooLarg"), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(),
                               EventLogEntryType.Error);
                        continue;
                    }

                    DataTable dtbl = new DataTable();
                    // A failed query and a query that found no rows both end as record_not_found,
                    // but are logged with different messages so the two cases can be told apart.
                    if (sqlSelect.GetUserPropertiesFromTblUsers(user.UserID, ref dtbl) == false)
                    {
                        if (dtbl != null)
                            dtbl.Dispose();
                        user.ResultCode = (int)Device_DB.DeviceResultCode.record_not_found;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesController, "EnrollUserToDevice",
                            new Exception("The method sqlSelect.GetUserPropertiesFromTblUsers() returned with error."),
                            "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(),
                            EventLogEntryType.Error);
                        continue;
                    }
                    else if (dtbl == null || dtbl.Rows.Count == 0)
                    {
                        if (dtbl != null)
                            dtbl.Dispose();
                        user.ResultCode = (int)Device_DB.DeviceResultCode.record_not_found;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesController, "EnrollUserToDevice",
                            new Exception("User ID not exists in database."),
                            "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(),
                            EventLogEntryType.Error);
                        continue;
                    }
                    BSUserHdrEx BSUser = new BSUserHdrEx();
                    CommonUserProperties commonUser = new CommonUserProperties();
                    // Only the first row is used; if several rows match the ID, the rest are
                    // ignored.
                    DataRow row = dtbl.Rows[0];
                    dtbl.Dispose();
                    commonUser.accessGroupMask = Convert.ToUInt32(row["accessGroupMask"]);
                    commonUser.AccessRelay_Toosun = Convert.ToInt16(row["AccessRelay_Toosun"]);
                    commonUser.adminLevel = Convert.ToByte(row["adminLevel"]);
                    commonUser.authLimitCount = Convert.ToUInt16(row["authLimitCount"]);
                    commonUser.authMode = Convert.ToUInt16(row["authMode"]);
                    commonUser.bypassCard = Convert.ToByte(row["bypassCard"]);
                    commonUser.CardversionOrVersion = Convert.ToInt32(row["version"]);
                    // The department text is looked up from PartID through a separate query rather
                    // than taken from the row.
                    commonUser.department = sqlSelect.FindPartNameFromPartID_ToTransferToDevice((int)row["PartID"]);
                    commonUser.disabled = Convert.ToInt16(row["disabled"]);
                    commonUser.Dualmode_BLN = Convert.ToInt32(row["Dualmode_BLN"]);
                    commonUser.DuressMask = (byte[])row["DuressMask"];
                    commonUser.expireDateTime = Convert.ToInt64(row["expireDateTime"]);
                    // FingerID_Toosun and UserID both come from the User_ID column.
                    commonUser.FingerID_Toosun = Convert.ToUInt32(row["User_ID"]);
                    // FingerType and NumOfFace start as zero-filled arrays of 10 and 5 entries;
                    // nothing here fills them.
                    commonUser.FingerType = new byte[10];
                    commonUser.FP7000card = Convert.ToString(row["User_FPcard"]);
                    commonUser.headerVersion = Convert.ToUInt16(row["headerVersion"]);
                    commonUser.name = (string)row["Name"];
                    commonUser.NumOfFace = new ushort[5];
                    commonUser.OPmode_BLN = (int)row["OPmode_BLN"];
                    commonUser.password = (string)row["password_string"];
                    commonUser.PasswordFaceST = (byte[])row["Pasword_FaceSTtype"];
                    commonUser.reserved = (string)row["reserved"];
                    commonUser.Reserved1 = (byte[])row["Reserved1"];
                    commonUser.Reserved2 = (string)row["Reserved2"];
                    commonUser.securityLevel = Convert.ToUInt16(row["securityLevel"]);
                    commonUser.startDateTime = Convert.ToInt64(row["startDateTime"]);
                    commonUser.StatusInDataBase = 4;
                    commonUser.StatusInDataBaseDetail = new UserStatusDetail();
                    commonUser.statusMask = Convert.ToUInt16(row["statusMask"]);
                    commonUser.timedAntiPassback = Convert.ToUInt16(row["timedAntiPassback"]);
                    commonUser.UserID = Convert.ToUInt64(row["User_ID"]);
                    // The flag stays NA for HIDProx, ReserveT and any other card type, so only
                    // MifareIso and EM16h devices change which template set is requested.
                    Enums.UserBioMetricFlag userBioMetricFlag = Enums.UserBioMetricFlag.NA;
                    switch (Device.CardType)
                    {
                        case Enums.CardType.ReserveT:
                            break;
                        case Enums.CardType.MifareIso:
                            userBioMetricFlag = Enums.UserBioMetricFlag.MifareFinger;
                            break;
                        case Enums.CardType.EM16h:
                            userBioMetricFlag = Enums.UserBioMetricFlag.EMFinger;
                            break;
                        case Enums.CardType.HIDProx:
                            break;
                    }

                    UserBiometricData userBiometricData = new UserBiometricData();
                    // The requested template set is TemplateType plus the card flag added as
                    // integers, so a MifareIso device asks for a different set than a HIDProx
                    // device with the same TemplateType.
                    if (sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID,
                        (int)(Device.TemplateType + (int)userBioMetricFlag), ref userBiometricData) == false)
                    {
                        user.ResultCode = (int)Device_DB.DeviceResultCode.could_not_get_user_biometric_data;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                            new Exception("CannotGetUserBioMetricData"), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(),
                            EventLogEntryType.Error);
                        continue;
                    }
                    // The SUPREMA, ANSI and ISO branches do the same thing on different finger
                    // lists: cap the count at 5, pack up to five 768-byte templates into the
                    // 3840-byte buffer, and collect up to five checksums.
                    switch (Device.TemplateType)
                    {
                        case Enums.UserBioMetricFlag.SUPREMA:
                            // For example 7 stored fingers give NumOfFinger 5, and 3 give 3.
                            commonUser.NumOfFinger = (ushort)(userBiometricData.SupremaFingers.Count > 5 ? 5 : userBiometricData.SupremaFingers.Count);
                            // m_TemplateData is a member of BioStation, not a local, so it is
                            // cleared first to stop a previous user's templates staying in slots
                            // this user does not fill.
                            Array.Clear(m_TemplateData, 0, 3840);
                            Int32 FunctionResultCounter = 0;
                            for (int i = 0; i < userBiometricData.SupremaFingers.Count; i++)
                            {
                                // Finger i lands at offset 768 * i; with 3 fingers, bytes 0 to
                                // 2303 hold templates and bytes 2304 to 3839 stay zero. The break
                                // after index 4 keeps writes inside the 3840 bytes.
                                Array.Copy(userBiometricData.SupremaFingers[i].Template, 0, m_TemplateData, FunctionResultCounter, 768);
                                FunctionResultCounter += 768;
                                if (i == 4) break;
                            }
                            int k = 0;
                            UInt16[] userBiometricDatas = new UInt16[5];
                            Array.Clear(userBiometricDatas, 0, 5);
                            // k counts the same as i, so the break after the fifth entry stops at
                            // index 4 and the checksum array never overflows; unused slots stay
                            // zero.
                            for (int i = 0; i < userBiometricData.SupremaFingers.Count; i++)
                            {
                                userBiometricDatas[i] = Convert.ToUInt16(userBiometricData.SupremaFingers[i].Checksum);
                                if (k == 4) break;
                                k++;
                            }
                            BSUser.checksum = userBiometricDatas;
                            break;
                        case Enums.UserBioMetricFlag.ANSI:
                            commonUser.NumOfFinger = (ushort)(userBiometricData.AnsiFingers.Count > 5 ? 5 : userBiometricData.AnsiFingers.Count);
                            Array.Clear(m_TemplateData, 0, 3840);
                            Int32 FunctionResultCounter2 = 0;
                            for (int i = 0; i < userBiometricData.AnsiFingers.Count; i++)
                            {
                                Array.Copy(userBiometricData.AnsiFingers[i].Template, 0, m_TemplateData, FunctionResultCounter2, 768);
                                FunctionResultCounter2 += 768;
                                if (i == 4) break;
                            }
                            int k1 = 0;
                            UInt16[] userBiometricDatas1 = new UInt16[5];
                            Array.Clear(userBiometricDatas1, 0, 5);
                            for (int i = 0; i < userBiometricData.AnsiFingers.Count; i++)
                            {
                                userBiometricDatas1[i] = Convert.ToUInt16(userBiometricData.AnsiFingers[i].Checksum);
                                if (k1 == 4) break;
                                k1++;
                            }
                            BSUser.checksum = userBiometricDatas1;
                            break;
                        case Enums.UserBioMetricFlag.ISO:
                            commonUser.NumOfFinger = (ushort)(userBiometricData.IsoFingers.Count > 5 ? 5 : userBiometricData.IsoFingers.Count);
                            Array.Clear(m_TemplateData, 0, 3840);
                            Int32 FunctionResultCounter3 = 0;
                            for (int i = 0; i < userBiometricData.IsoFingers.Count; i++)
                            {
                                Array.Copy(userBiometricData.IsoFingers[i].Template, 0, m_TemplateData, FunctionResultCounter3, 768);
                                FunctionResultCounter3 += 768;
                                if (i == 4) break;
                            }
                            int k2 = 0;
                            UInt16[] userBiometricDatas2 = new UInt16[5];
                            Array.Clear(userBiometricDatas2, 0, 5);
                            for (int i = 0; i < userBiometricData.IsoFingers.Count; i++)
                            {
                                userBiometricDatas2[i] = Convert.ToUInt16(userBiometricData.IsoFingers[i].Checksum);
                                if (k2 == 4) break;
                                k2++;
                            }
                            BSUser.checksum = userBiometricDatas2;
                            break;
                        // Any other template type sends no fingerprints: a new zeroed buffer
                        // replaces m_TemplateData, and NumOfFinger and all checksums are zero.
                        default:
                            m_TemplateData = new byte[3840];
                            commonUser.NumOfFinger = 0;
                            BSUser.checksum = new UInt16[5];
                            break;
                    }

                    // Copies the profile fields into the device header; on failure the user is
                    // skipped before any unmanaged memory is allocated.
                    if (ValidateBioStationCommonListToUserHDR(commonUser, ref BSUser) == false)
                    {
                        user.ResultCode = (int)Device_DB.DeviceResultCode.CannotValidateCommonUserPropertiesToUserHDR;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                            new Exception("CannotValidateCommonUserPropertiesToUserHDR"), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(),
                            EventLogEntryType.Error);
                        continue;
                    }
                    // Card data is applied after validation, so the card fields below take
                    // precedence over whatever the header held before.
                    commonUser.cards = new List<UserBiometricData.Card>();
                    if (userBiometricData.Cards != null && userBiometricData.Cards.Count > 0)
                    {
                        // On MifareIso devices, cards of the ISO14443_MIFARE_DESFIRE_CPSMART_D
                        // brand are removed first, so the first remaining card is the one sent.
                        if (Device.CardType == Enums.CardType.MifareIso)
                            userBiometricData.Cards.RemoveAll(x => x.Brand == Enums.DeviceBrandFlag.ISO14443_MIFARE_DESFIRE_CPSMART_D);

                        // If filtering removed every card, the card fields are left as validation
                        // set them, unlike the no-cards branch, which zeroes them.
                        if (userBiometricData.Cards.Count > 0)
                        {
                            // Only the first card is sent, and its ID is cast to 32 bits for the
                            // header.
                            BSUser.cardID = (UInt32)userBiometricData.Cards[0].CardID;
                            BSUser.customID = (int)userBiometricData.Cards[0].Card_CustomID;
                            BSUser.bypassCard = (Byte)(userBiometricData.Cards[0].ByPass ? 1 : 0);
                        }
                    }
                    else
                    {
                        BSUser.cardID = 0;
                        BSUser.customID = 0;
                    }

                    // The header is marshalled into unmanaged memory because BS_EnrollUserEx takes
                    // a pointer; every path below frees it before the next user reuses the
                    // userInfo field.
                    userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                    Marshal.StructureToPtr(BSUser, userInfo, true);
                    try
                    {
                        // Zero means success. Any other result gets one retry after a one-second
                        // pause, so a user can take just over a second longer when the first
                        // attempt fails.
                        int FunctionResult = BSSDK.BS_EnrollUserEx(Handle, userInfo, m_TemplateData);
                        if (FunctionResult != 0)
                        {
                            System.Threading.Thread.Sleep(1000);
                            FunctionResult = BSSDK.BS_EnrollUserEx(Handle, userInfo, m_TemplateData);
                            if (FunctionResult != 0)
                            {
                                // Error -310 and every other code are handled the same way:
                                // logged, marked could_not_enroll_user_to_device, memory freed,
                                // next user.
                                if (FunctionResult == -310)
                                {
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                                        new Exception("Method BSSDK.BS_EnrollUserEx() return error code: " + FunctionResult.ToString()), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(),
                                        EventLogEntryType.Error);
                                    user.ResultCode = (int)Device_DB.DeviceResultCode.could_not_enroll_user_to_device;
                                    Marshal.FreeHGlobal(userInfo);
                                    continue;
                                }
                                else
                                {
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                                        new Exception("Method BSSDK.BS_EnrollUserEx() return error code: " + FunctionResult.ToString()), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(),
                                           EventLogEntryType.Error);
                                    user.ResultCode = (int)Device_DB.DeviceResultCode.could_not_enroll_user_to_device;
                                    Marshal.FreeHGlobal(userInfo);
                                    continue;
                                }
                            }
                        }
                        // The reported count comes from the header's numOfFinger as marshalled,
                        // not from commonUser.NumOfFinger.
                        user.SuccessTransferedFingerCount = (byte)BSUser.numOfFinger;
                        user.ResultCode = (int)Device_DB.DeviceResultCode.success_code;
                        Marshal.FreeHGlobal(userInfo);
                    }
                    catch (Exception Ex)
                    {
                        // An exception here frees the memory and logs, but leaves the user's
                        // ResultCode as it was before this attempt.
                        if (userInfo != IntPtr.Zero) Marshal.FreeHGlobal(userInfo);
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                            Ex, "BioStation", EventLogEntryType.Error);
                    }
                } // foreach (CommonUserProperties user in UsersList)
                // The overall code reports success once the loop finishes, even if every user
                // failed; callers must read each user's ResultCode.
                ResultCode = (int)Device_DB.DeviceResultCode.success_code;
                ConnectionManager.CloseConnection(DeviceID, Handle);
                GlobalVariabl.LiveResult.Message = "Complete";
                GlobalVariabl.LiveResult.Progress = 100;
                return true;
            }
            catch (Exception Ex)
            {
                // Unexpected exceptions anywhere above end here with false; ResultCode keeps
                // whatever value it held when the exception was thrown.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "EnrollUserToDevice_New",
                    Ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }
        #endregion
    }
}
