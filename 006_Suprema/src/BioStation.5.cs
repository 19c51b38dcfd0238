/*
 * Uploads a batch of users from the database to one BioStation device through BSSDK native calls.
 * EnrollUserToDevice first finds the device in GlobalVariabl.DeviceList. It then opens a
 * connection through ConnectionManager and checks that the device reports the expected ID. For
 * each user it reads the row and biometric data through SQLSelectt, packs them into a BSUserHdrEx
 * header and the class's m_TemplateData buffer, and sends both with BS_EnrollUserEx. Progress goes
 * to GlobalVariabl.LiveResult, and GlobalVariabl.IsSuprema1DevicesBusy is raised while the device
 * is in use; each user's outcome ends up in its own ResultCode, while the ref ResultCode reports
 * the batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

using AccessControlCommon;
using static AccessControlEnums.Enums;
using AccessControlViewModel;
using DAL;

using PersianUtils;
using AccessControlViewModel.SupremaStructures;

namespace Suprema
{
    public partial class BioStation
    {


        //Enroll users to one biostation
        public bool EnrollUserToDevice(ref List<CommonUserProperties> UsersList, uint DeviceID, ref ushort ResultCode)
        {
            // Some problems affect only one user: a too-large ID, missing biometric data, or an
            // exception during upload. These are recorded in that user's ResultCode and the loop
            // moves on. A failed header validation, or an enroll call that fails twice, closes the
            // connection and returns false, so later users are not sent. On normal completion the
            // method returns true with ResultCode 1000, even if some users were skipped.
            try
            {
                // The device must be in the cached device list, because its CardType and
                // TemplateType decide which card and template data are loaded and sent.
                Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ResultCode = (ushort)79;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("Device not found in database."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                // Progress restarts at 0 for this batch and is set to 100 with the message
                // Complete once the loop finishes.
                GlobalVariabl.LiveResult.Progress = 0.0d;
                GlobalVariabl.LiveResult.Message = "Sending Users to DeviceID: " + DeviceID.ToString();

                // Each user adds an equal share of 100 to the live progress; for example, 4 users
                // give 25.0 per user. An empty list gives positive infinity here rather than an
                // exception, and the loop below then does nothing.
                double PercentOfProgressStep = 100.0 / UsersList.Count;
                // The busy flag is cleared in the outer finally block, so every return path resets
                // it.
                GlobalVariabl.IsSuprema1DevicesBusy = true;

                int connectionID = -1;
                // The second argument grows with the batch size at 30 per user, for example 120
                // for 4 users. On failure the code set by ConnectToDevice is replaced by 476.
                if (!ConnectionManager.ConnectToDevice(DeviceID, 30 * UsersList.Count, ref connectionID, ref ResultCode))
                {
                    ResultCode = (ushort)476;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                // rtnDID starts at 0, so a zero after the call means no device ID was read back.
                uint rtnDID = 0;
                int rtcDInfo = 15;

                BSSDK.BS_GetDeviceID(connectionID, ref rtnDID, ref rtcDInfo);
                if (rtnDID == 0)
                {
                    ResultCode = (ushort)617;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + rtnDID.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(DeviceID, connectionID);
                    return false;
                }
                // A nonzero ID that differs from DeviceID means the connection reached another
                // device, so nothing is enrolled and the connection is closed.
                if (DeviceID != rtnDID)
                {
                    ResultCode = (ushort)530;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + rtnDID.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(DeviceID, connectionID);
                    return false;
                }

                SQLSelectt sqlSelect = new SQLSelectt();
                // The card type is checked once, before the loop, because it selects the card flag
                // used in every user's biometric lookup.
                if (device_DB.CardType == CardType.NotKnown)
                {
                    ResultCode = (ushort)545;
                    ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("sqlSelect.GetDeviceSettingsFieldFromDBWhereID() method return error"), "Device ID: " + DeviceID.ToString() + " - Card Type: " + device_DB.CardType.ToString(), EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(DeviceID, connectionID);
                    return false;

                }
                foreach (var user in UsersList)
                {
                    GlobalVariabl.LiveResult.Progress += PercentOfProgressStep;

                    // Users whose ID exceeds uint.MaxValue are skipped with code 533, and the rest
                    // of the batch continues.
                    if (user.UserID > uint.MaxValue)
                    {
                        user.ResultCode = (ushort)533;
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("UserIDisTooLarg"), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    // GetUserPropertiesFromTblUsers fills dt with the user's data, and only the
                    // first row is read.
                    DataTable dt = new DataTable();
                    sqlSelect.GetUserPropertiesFromTblUsers(user.UserID, ref dt);
                    BSUserHdrEx userhdr = new BSUserHdrEx();
                    CommonUserProperties userMiriDex = new CommonUserProperties();
                    DataRow Row = dt.Rows[0];

                    dt.Dispose();
                    // Copies the database row into a CommonUserProperties object, converting each
                    // column to the type the field expects. ValidateBioStationCommonListToUserHDR
                    // later turns this object into userhdr. FingerType and NumOfFace are fresh
                    // zeroed arrays, StatusInDataBase is fixed at 4, and both FingerID_Obvidor and
                    // UserID come from the User_ID column.
                    userMiriDex.accessGroupMask = Convert.ToUInt32(Row["accessGroupMask"]);
                    userMiriDex.AccessRelay_Obvidor = Convert.ToInt16(Row["AccessRelay_Obvidor"]);
                    userMiriDex.adminLevel = Convert.ToByte(Row["adminLevel"]);
                    userMiriDex.authLimitCount = Convert.ToUInt16(Row["authLimitCount"]);
                    userMiriDex.authMode = Convert.ToUInt16(Row["authMode"]);
                    userMiriDex.bypassCard = Convert.ToByte(Row["bypassCard"]);
                    userMiriDex.CardversionOrVersion = Convert.ToInt32(Row["version"]);
                    userMiriDex.department = sqlSelect.FindPartNameFromPartID_ToTransferToDevice((int)Row["PartID"]);
                    userMiriDex.disabled = Convert.ToInt16(Row["disabled"]);
                    userMiriDex.Dualmode_BLN = Convert.ToInt32(Row["Dualmode_BLN"]);
                    userMiriDex.DuressMask = (byte[])Row["DuressMask"];
                    userMiriDex.expireDateTime = Convert.ToInt64(Row["expireDateTime"]);
                    userMiriDex.FingerID_Obvidor = (ulong)Convert.ToUInt32(Row["User_ID"]);
                    userMiriDex.FingerType = new Byte[10];
                    userMiriDex.FP7000card = Convert.ToString(Row["User_FPcard"]);
                    userMiriDex.headerVersion = Convert.ToUInt16(Row["headerVersion"]);
                    userMiriDex.name = (string)Row["Name"];
                    userMiriDex.NumOfFace = new ushort[5];
                    userMiriDex.OPmode_BLN = (int)Row["OPmode_BLN"];
                    userMiriDex.password = (string)Row["password_string"];
                    userMiriDex.PasswordFaceST = (byte[])Row["Pasword_FaceSTtype"];
                    userMiriDex.reserved = (string)Row["reserved"];
                    userMiriDex.Reserved1 = (byte[])Row["Reserved1"];
                    userMiriDex.Reserved2 = (string)Row["Reserved2"];
                    userMiriDex.securityLevel = Convert.ToUInt16(Row["securityLevel"]);
                    userMiriDex.startDateTime = Convert.ToInt64(Row["startDateTime"]);
                    userMiriDex.StatusInDataBase = 4;
                    userMiriDex.StatusInDataBaseDetail = new UserStatusDetail();
                    userMiriDex.statusMask = Convert.ToUInt16(Row["statusMask"]);
                    userMiriDex.timedAntiPassback = Convert.ToUInt16(Row["timedAntiPassback"]);
                    userMiriDex.UserID = Convert.ToUInt64(Row["User_ID"]);

                    UserBioMetricFlag bioMetricType = UserBioMetricFlag.NotKnown;

                    // Maps the device card type to the flag that selects which card records are
                    // loaded. Mifare and EM devices each get their own flag, while Both and any
                    // other value leave it at NotKnown.
                    switch (device_DB.CardType)
                    {
                        case CardType.NotKnown:
                            break;
                        case CardType.SmartCardMifare:
                            bioMetricType = UserBioMetricFlag.Mifare;
                            break;
                        case CardType.SmartCardEM:
                            bioMetricType = UserBioMetricFlag.EM;
                            break;
                        case CardType.Both:
                            break;
                        default:
                            break;
                    }

                    UserBiometricData userBiometricData = new UserBiometricData();
                    // The integer sum of the device's template flag and the card flag is passed as
                    // the kind of data to load. If nothing can be loaded, the user gets code 488
                    // and is skipped.
                    if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)device_DB.TemplateType + (int)bioMetricType, ref userBiometricData))
                    {
                        user.ResultCode = (ushort)488;
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("CannotGetUserBioMetricData"), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }

                    // m_TemplateData is packed as five 768-byte slots (3840 bytes). The buffer is
                    // cleared first so unused slots stay zero, and finger n is copied at offset
                    // n*768, so the third finger lands at 1536. At most five fingers are sent:
                    // with 7 stored, NumOfFinger is 5 and the copy loop breaks after index 4.
                    switch (device_DB.TemplateType)
                    {
                        case UserBioMetricFlag.SupremaFinger:

                            userMiriDex.NumOfFinger = (ushort)(userBiometricData.SupremaFingers.Count > 5 ? 5 : userBiometricData.SupremaFingers.Count);

                            Array.Clear(m_TemplateData, 0, 768 * 5);
                            int index = 0;
                            for (int Countindex = 0; Countindex < userBiometricData.SupremaFingers.Count; Countindex++)
                            {
                                Array.Copy(userBiometricData.SupremaFingers[Countindex].Template, 0, m_TemplateData, index, 768);
                                index = index + 768;

                                if (Countindex == 4)
                                    break;
                            }

                            // The checksum array mirrors the template slots: entry n holds finger
                            // n's checksum. The counter stops the loop after the fifth entry, and
                            // entries for missing fingers stay zero.
                            int ChecksumIndex = 0;
                            ushort[] ChecksumArray = new ushort[5];
                            Array.Clear(ChecksumArray, 0, 5);
                            for (int CountIndex = 0; CountIndex < userBiometricData.SupremaFingers.Count; CountIndex++)
                            {
                                ChecksumArray[CountIndex] = Convert.ToUInt16(userBiometricData.SupremaFingers[CountIndex].Checksum);

                                if (ChecksumIndex == 4)
                                    break;
                                ChecksumIndex++;
                            }
                            userhdr.checksum = ChecksumArray;

                            break;
                        case UserBioMetricFlag.ANSIFinger:

                            // Same packing as the Suprema case, reading from AnsiFingers instead.
                            userMiriDex.NumOfFinger = (ushort)(userBiometricData.AnsiFingers.Count > 5 ? 5 : userBiometricData.AnsiFingers.Count);

                            Array.Clear(m_TemplateData, 0, 768 * 5);
                            int index2 = 0;
                            for (int Countindex = 0; Countindex < userBiometricData.AnsiFingers.Count; Countindex++)
                            {
                                Array.Copy(userBiometricData.AnsiFingers[Countindex].Template, 0, m_TemplateData, index2, 768);
                                index2 = index2 + 768;

                                if (Countindex == 4)
                                    break;
                            }

                            int ChecksumIndex2 = 0;
                            ushort[] ChecksumArray2 = new ushort[5];
                            Array.Clear(ChecksumArray2, 0, 5);
                            for (int CountIndex = 0; CountIndex < userBiometricData.AnsiFingers.Count; CountIndex++)
                            {
                                ChecksumArray2[CountIndex] = Convert.ToUInt16(userBiometricData.AnsiFingers[CountIndex].Checksum);

                                if (ChecksumIndex2 == 4)
                                    break;
                                ChecksumIndex2++;
                            }
                            userhdr.checksum = ChecksumArray2;

                            break;
                        case UserBioMetricFlag.ISOFinger:

                            // Same packing as the Suprema case, reading from IsoFingers instead.
                            userMiriDex.NumOfFinger = (ushort)(userBiometricData.IsoFingers.Count > 5 ? 5 : userBiometricData.IsoFingers.Count);

                            Array.Clear(m_TemplateData, 0, 768 * 5);
                            int index3 = 0;
                            for (int Countindex = 0; Countindex < userBiometricData.IsoFingers.Count; Countindex++)
                            {
                                Array.Copy(userBiometricData.IsoFingers[Countindex].Template, 0, m_TemplateData, index3, 768);
                                index3 = index3 + 768;

                                if (Countindex == 4)
                                    break;
                            }

                            int ChecksumIndex3 = 0;
                            ushort[] ChecksumArray3 = new ushort[5];
                            Array.Clear(ChecksumArray3, 0, 5);
                            for (int CountIndex = 0; CountIndex < userBiometricData.IsoFingers.Count; CountIndex++)
                            {
                                ChecksumArray3[CountIndex] = Convert.ToUInt16(userBiometricData.IsoFingers[CountIndex].Checksum);

                                if (ChecksumIndex3 == 4)
                                    break;
                                ChecksumIndex3++;
                            }
                            userhdr.checksum = ChecksumArray3;

                            break;
                        default:
                            // For any other template type no fingers are sent. The buffer is
                            // replaced with a fresh zero-filled one of the same 3840-byte size,
                            // and all five checksums are zero.
                            m_TemplateData = new byte[768 * 5];
                            userMiriDex.NumOfFinger = 0;
                            userhdr.checksum = new ushort[5];
                            break;
                    }

                    // A validation failure stops the whole batch, not just this user, with code
                    // 414 and the connection closed.
                    if (!ValidateBioStationCommonListToUserHDR(userMiriDex, ref userhdr))
                    {
                        ResultCode = (ushort)414;
                        ConnectionManager.CloseConnection(DeviceID, connectionID);
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", new Exception("CannotValidateCommonUserPropertiesToUserHDR"), "Device ID: " + DeviceID.ToString() + " - User ID: " + user.UserID.ToString(), EventLogEntryType.Error);
                        return false;
                    }

                    // Card fields are written to userhdr after validation, and only the first
                    // remaining card is sent. For Mifare devices, cards with the excluded brand
                    // flag are removed first. If that empties the list, the card fields keep
                    // whatever validation put there.
                    userMiriDex.cards = new List<UserBiometricData.Card>();
                    if (userBiometricData.Cards != null && userBiometricData.Cards.Count > 0)
                    {
                        if (device_DB.CardType == CardType.SmartCardMifare)
                        {
                            userBiometricData.Cards.RemoveAll(x => x.Brand == DeviceBrandFlag.EssexNeoproxII);
                        }
                        if (userBiometricData.Cards.Count > 0)
                        {
                            userhdr.cardID = (uint)userBiometricData.Cards[0].CardID;
                            userhdr.customID = (int)userBiometricData.Cards[0].Card_CustomID;
                            userhdr.bypassCard = (byte)(userBiometricData.Cards[0].ByPass ? 1 : 0);
                        }
                    }
                    else
                    {
                        // With no card records, the header's card ID and custom ID are set to 0.
                        userhdr.cardID = 0;
                        userhdr.customID = 0;
                    }

                    // userInfo is a class field holding unmanaged memory for the marshalled
                    // header. It is freed after a successful enroll, or before the early returns
                    // on a failed one.
                    userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                    Marshal.StructureToPtr(userhdr, userInfo, true);
                    try
                    {
                        // A nonzero return is retried once after a one-second pause. If the retry
                        // also fails, -310 sets the batch code to 435 and any other error sets
                        // 204. In both cases the user gets 204, and the batch stops with the
                        // connection closed.
                        int rtnEnrollUser = BSSDK.BS_EnrollUserEx(connectionID, userInfo, m_TemplateData);
                        if (rtnEnrollUser != 0)
                        {
                            Thread.Sleep(1 * 1000);
                            rtnEnrollUser = BSSDK.BS_EnrollUserEx(connectionID, userInfo, m_TemplateData);
                            if (rtnEnrollUser != 0)
                            {
                                if (rtnEnrollUser == -310)
                                {
                                    ResultCode = 435;
                                    user.ResultCode = 204;
                                    Marshal.FreeHGlobal(userInfo);
                                    ConnectionManager.CloseConnection(DeviceID, connectionID);
                                    return false;
                                }
                                else
                                {
                                    ResultCode = 204;
                                    user.ResultCode = 204;
                                    Marshal.FreeHGlobal(userInfo);
                                    ConnectionManager.CloseConnection(DeviceID, connectionID);
                                    return false;
                                }
                            }
                        }

                        // The transferred finger count is taken from the header's numOfFinger as
                        // filled in before the call, not from anything the device returns.
                        user.SuccessTransferedFingerCount = (byte)userhdr.numOfFinger;
                        user.ResultCode = 1000;
                        Marshal.FreeHGlobal(userInfo);
                    }
                    catch (Exception ex)
                    {
                        // An exception for one user is logged and the loop continues with the next
                        // user; that user's ResultCode is left as it was.
                        ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", ex, "BioStation", EventLogEntryType.Error);
                    }
                    finally
                    {
                        if (userInfo != IntPtr.Zero)
                        {
                        }
                    }

                }

                // Reached only after the loop ends, so 1000 means the batch ran to its end, not
                // that every user succeeded; per-user results are in each user's ResultCode.
                ResultCode = (ushort)1000;
                ConnectionManager.CloseConnection(DeviceID, connectionID);

                GlobalVariabl.LiveResult.Message = "Complete";
                GlobalVariabl.LiveResult.Progress = 100.0d;

                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // An exception outside the per-user try is logged and the method returns false,
                // with ResultCode keeping its last value.
                ApplicationLog.CreateLogInEventViwer(ApplicationLayer.Suprema, "EnrollUserToDevice", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (userInfo != IntPtr.Zero)
                {
                }
                // Clears the busy flag on every exit, including the early returns above.
                GlobalVariabl.IsSuprema1DevicesBusy = false;
            }

        }
    }
}
