/*
 * Moves selected users between two access-control devices and removes users or logs from a device,
 * all through native SDK calls on API that use GlobalVariabl.Suprema2Context. The two enrol
 * methods connect to both devices and read the source device's user ID list in batches of at most
 * 100. They keep only the blobs whose ID appears in the caller's list for the source device, enrol
 * them on the target in one call, and write the outcome on every list entry. The delete methods
 * either remove listed users one at a time and then clear matching operator slots in the auth
 * config, or wipe all users or logs. Results come back through ref ResultCode arguments and the
 * shared BS2ErrorCode field; the overloads that take an address connect first and disconnect in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using System.Data;
using DAL;



using System.Runtime.InteropServices;
using PersianUtils;
using Suprema;
using System.Collections.Concurrent;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        #region AnyServer

        /// <summary>
        /// Copies the users named in UserList from FromDevice to ToDevice using BS2UserBlob
        /// records. Returns true when the SDK calls ran, with the enrol outcome in ResultCode and
        /// on each UserList entry. Returns false on a connection failure, a failed SDK read or an
        /// exception. An exception leaves ResultCode unchanged, and the finally block disconnects
        /// both devices on every exit path, including the early returns.
        /// </summary>
        public bool EnrollUserFromFaceDeviceToDevice(Device_DB FromDevice, Device_DB ToDevice, ref List<EnrolledUser> UserList, ref Enums.ServerResultCode ResultCode)
        {
            try
            {
                // Connect takes this by ref, so whatever the first call leaves here is what the
                // second Connect call receives.
                uint Timeout = 500;
              
                // The source is connected before the target; if the source fails the target is
                // never tried, yet finally still calls Disconnect for both.
                if (!Connect(FromDevice.Id, FromDevice.Ip, FromDevice.Port, (uint)FromDevice.CollectMode, ref Timeout, ref BS2ErrorCode))
                {
                    //انجام نشد ارتباط با دستگاه منبع برقرار
                    ResultCode = Enums.ServerResultCode.ConnectionWithDeviceFailed;
                    // Every entry gets the connection failure code, whichever device it belongs
                    // to; the Find call then writes the same code on the first entry with the same
                    // device and user ID.
                    foreach (EnrolledUser item in UserList)
                    {
                        item.ResultCode = ResultCode;
                        UserList.Find(x => x.DevID == item.DevID && x.EnrolledUserID == item.EnrolledUserID).ResultCode = ResultCode;
                    }
                    return false;
                }
                // A target connection failure reports the same code as a source failure, so
                // ResultCode alone does not show which side failed.
                if (!Connect(ToDevice.Id, ToDevice.Ip, ToDevice.Port, (uint)ToDevice.CollectMode, ref Timeout, ref BS2ErrorCode))
                {
                    //انجام نشد ارتباط با دستگاه مقصد برقرار
                    ResultCode = Enums.ServerResultCode.ConnectionWithDeviceFailed;
                    foreach (EnrolledUser item in UserList)
                    {
                        item.ResultCode = ResultCode;
                        UserList.Find(x => x.DevID == item.DevID && x.EnrolledUserID == item.EnrolledUserID).ResultCode = ResultCode;
                    }
                    return false;
                }


                // Passed unchanged to every BS2_GetUserDatas call below to choose what each blob
                // is filled with.
                uint queryMask = 183;

                // outUidObjs keeps the start of the SDK-allocated ID list so it can be released
                // afterwards, while curUidObjs walks through that list.
                outUidObjs = IntPtr.Zero;
                uint count = 0;


                // Fetches every user ID on the source device as one native block of count IDs; the
                // final null argument goes straight to the SDK.
                BS2ErrorCode errorCode = (BS2ErrorCode)API.BS2_GetUserList(GlobalVariabl.Suprema2Context, FromDevice.Id, out outUidObjs, out count, null);
                if (errorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // When the source has no users, nothing is enrolled and the method returns
                    // true with ResultCode and UserList untouched.
                    if (count != 0)
                    {
                        this.curUidObjs = outUidObjs;
                        // Get whole user list has info you wanted
                        userBlobsFinal = new List<BS2UserBlob>();
                        // Pages through the ID list; total counts the IDs already read and is
                        // advanced at the bottom of each pass.
                        for (uint total = 0; total < count;)
                        {
                            // batch is the remainder capped at 100. For count 250 the batches are
                            // 100, 100 and 50, and the loop ends when total reaches 250.
                            uint batch = count - total;
                            if (batch > 100)
                            {
                                batch = 100;
                            }
                            // A fresh blob array is allocated for each batch, so blobs kept from
                            // earlier batches are not overwritten.
                            userBlobs = Util.AllocateStructureArray<BS2UserBlob>((int)batch);
                            foreach (BS2UserBlob blob in this.userBlobs)
                            {
                                // name is an array, so clearing it through the loop variable
                                // zeroes the first 192 bytes of each blob's own buffer before the
                                // SDK fills it.
                                Array.Clear(blob.name, 0, 192);
                            }
                            // Reads batch users starting at curUidObjs. Any failure aborts the
                            // whole copy with SDKCallFailedWhileDeviceAccessed before anything
                            // reaches the target.
                            errorCode = (BS2ErrorCode)API.BS2_GetUserDatas(GlobalVariabl.Suprema2Context, FromDevice.Id, this.curUidObjs, batch, userBlobs, queryMask);
                            if (errorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                ResultCode = Enums.ServerResultCode.SDKCallFailedWhileDeviceAccessed;
                                return false;
                            }

                            // Filters the batch down to the users the caller asked for.
                            for (int i = 0; i < batch; i++)
                            {
                                try
                                {

                                    // The ID is read as ASCII with trailing NULs trimmed, so the
                                    // bytes "1042" followed by zeros become 1042. An ID that is
                                    // not a number throws, and the empty catch skips that blob
                                    // without any trace.
                                    ulong userId = Convert.ToUInt64(Encoding.ASCII.GetString(userBlobs[i].user.userID).TrimEnd('\0'));
                                    // The blob is kept only when UserList has at least one entry
                                    // for FromDevice.Id with this ID; entries under any other
                                    // device ID never match.
                                    if (UserList.FindAll(x => x.DevID == FromDevice.Id && x.EnrolledUserID == userId) != null && UserList.FindAll(x => x.DevID == FromDevice.Id && x.EnrolledUserID == userId).Count > 0)
                                    {
                                        userBlobsFinal.Add(userBlobs[i]);
                                    }
                                }
                                catch (Exception) { }
                            }

                            // The loop condition is checked against total, so it must grow by
                            // exactly the number of IDs consumed.
                            total += batch;
                            // The IDs sit back to back, so curUidObjs moves past the ones just
                            // read. After a batch of 100 it advances 100 * BS2_USER_ID_SIZE bytes.
                            this.curUidObjs += (int)batch * BS2Environment.BS2_USER_ID_SIZE;
                        }
                        // release the buffer memory
                        try
                        {
                            // The list is released through outUidObjs, the original start pointer,
                            // because curUidObjs now points past its end. Any exception here is
                            // swallowed.
                            API.BS2_ReleaseObject(this.outUidObjs);
                        }
                        catch (Exception) { }



                        // All kept blobs go to the target in a single BS2_EnrolUser call, so the
                        // outcome is one code for the whole set rather than one per user. The
                        // result is stored in the shared BS2ErrorCode field and mapped below.
                        this.BS2ErrorCode = (BS2ErrorCode)API.BS2_EnrolUser(GlobalVariabl.Suprema2Context, (uint)ToDevice.Id, userBlobsFinal.ToArray(), (uint)userBlobsFinal.ToArray().Count(), 1);
                        // Fingerprint-memory-full and duplicate-card errors get their own result
                        // codes, and every other failure becomes CopyToDeviceFailed. Each failure
                        // is logged as a warning with the target device ID.
                        if (this.BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL)
                        {
                            // در دستگاه هدف حافظه انگشت پر است
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + this.BS2ErrorCode.ToString()), "Device ID: " + ToDevice.Id, System.Diagnostics.EventLogEntryType.Warning);
                            ResultCode = Enums.ServerResultCode.TargetDeviceFingerMemoryIsFull;
                        }
                        else if (this.BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD)
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + this.BS2ErrorCode.ToString()), "Device ID: " + ToDevice.Id, System.Diagnostics.EventLogEntryType.Warning);
                            ResultCode = Enums.ServerResultCode.FingerIsDuplication;
                        }
                        else if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            // انتقال با شکست مواجه شد
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + this.BS2ErrorCode.ToString()), "Device ID: " + ToDevice.Id, System.Diagnostics.EventLogEntryType.Warning);
                            ResultCode = Enums.ServerResultCode.CopyToDeviceFailed;
                        }
                        else
                        {
                            // عملیات انتقال موفقیت آمیز بوده است
                            ResultCode = Enums.ServerResultCode.Success;
                        }
                        // The single enrol outcome is written to every entry, including entries
                        // that matched no blob on the source.
                        foreach (EnrolledUser item in UserList)
                        {
                            item.ResultCode = ResultCode;
                            UserList.Find(x => x.DevID == item.DevID && x.EnrolledUserID == item.EnrolledUserID).ResultCode = ResultCode;
                        }
                    }
                }
                else
                {
                    ResultCode = Enums.ServerResultCode.SDKCallFailedWhileDeviceAccessed;
                    return false;
                }

                // True here means the calls completed, not that enrolment succeeded; callers must
                // read ResultCode.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into false, leaving ResultCode as it was.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserFromDeviceToDevice", ex, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                //بستن ارتباط با طرفین
                Disconnect(FromDevice.Id, FromDevice.ConnectionProtocol, ref this.BS2ErrorCode);
                // Both Disconnect calls write into BS2ErrorCode, so after return that field holds
                // the target's disconnect result, not the enrol code.
                Disconnect(ToDevice.Id, ToDevice.ConnectionProtocol, ref this.BS2ErrorCode);
            }
        }
     
        /// <summary>
        /// Same flow as EnrollUserFromFaceDeviceToDevice, but with BS2UserFaceExBlob records read
        /// by BS2_GetUserDatasFaceEx and written by BS2_EnrollUserFaceEx. Unlike that method, a
        /// connection failure here only sets ResultCode and leaves the UserList entries untouched.
        /// A failed data read is also logged here before returning false.
        /// </summary>
        public bool EnrollUserFromFaceF2DeviceToDevice(Device_DB FromDevice, Device_DB ToDevice, ref List<EnrolledUser> UserList, ref Enums.ServerResultCode ResultCode)
        {
            try
            {
                uint Timeout = 500;

                if (!Connect(FromDevice.Id, FromDevice.Ip, FromDevice.Port, (uint)FromDevice.CollectMode, ref Timeout, ref BS2ErrorCode))
                {
                    //انجام نشد ارتباط با دستگاه منبع برقرار
                    ResultCode = Enums.ServerResultCode.ConnectionWithDeviceFailed;
                    return false;
                }
                if (!Connect(ToDevice.Id, ToDevice.Ip, ToDevice.Port, (uint)ToDevice.CollectMode, ref Timeout, ref BS2ErrorCode))
                {
                    //انجام نشد ارتباط با دستگاه مقصد برقرار
                    ResultCode = Enums.ServerResultCode.ConnectionWithDeviceFailed;
                    return false;
                }

                // Passed unchanged to every BS2_GetUserDatasFaceEx call in this method.
                uint queryMask = 6261;
               
                // As in the other enrol method, outUidObjs holds the list start for release while
                // curUidObjs is the moving read position.
                outUidObjs = IntPtr.Zero;
                uint count = 0;

                BS2ErrorCode errorCode = (BS2ErrorCode)API.BS2_GetUserList(GlobalVariabl.Suprema2Context, FromDevice.Id, out outUidObjs, out count, null);
                if (errorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // With an empty source list the method returns true and ResultCode and
                    // UserList keep their incoming values.
                    if (count != 0)
                    {
                        this.curUidObjs = outUidObjs;
                        // Get whole user list has info you wanted
                        userBlobsFaceExsFinal = new List<BS2UserFaceExBlob>();
                        // Same paging as the other enrol method: at most 100 IDs per pass until
                        // total reaches count.
                        for (uint total = 0; total < count;)
                        {
                            uint batch = count - total;
                            if (batch > 100)
                            {
                                batch = 100;
                            }
                            // A new array per batch keeps earlier kept blobs intact; their name
                            // buffers are zeroed over 192 bytes before the read.
                            userBlobsFaceEx = Util.AllocateStructureArray<BS2UserFaceExBlob>((int)batch);
                            foreach (BS2UserFaceExBlob blob in this.userBlobsFaceEx)
                            {
                                Array.Clear(blob.name, 0, 192);
                            }
                            // A read failure is logged as an error against the target device ID
                            // and aborts before any enrolment.
                            errorCode = (BS2ErrorCode)API.BS2_GetUserDatasFaceEx(GlobalVariabl.Suprema2Context, FromDevice.Id, this.curUidObjs, batch, userBlobsFaceEx, queryMask);
                            if (errorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                ResultCode = Enums.ServerResultCode.SDKCallFailedWhileDeviceAccessed;
                                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserToFingerDevice_New", new Exception(errorCode.ToString()), "Device ID: " + ToDevice.Id, System.Diagnostics.EventLogEntryType.Error);
                                return false;
                            }

                            for (int i = 0; i < batch; i++)
                            {
                                try
                                {
                                    // Same parsing as the other method: a non-numeric ID throws
                                    // and the empty catch skips that blob.
                                    ulong userId = Convert.ToUInt64(Encoding.ASCII.GetString(userBlobsFaceEx[i].user.userID).TrimEnd('\0'));
                                    // Kept only when UserList has an entry for FromDevice.Id with
                                    // this ID.
                                    if (UserList.FindAll(x => x.DevID == FromDevice.Id && x.EnrolledUserID == userId) != null && UserList.FindAll(x => x.DevID == FromDevice.Id && x.EnrolledUserID == userId).Count > 0)
                                    {
                                        userBlobsFaceExsFinal.Add(userBlobsFaceEx[i]);
                                    }
                                }
                                catch (Exception) { }
                            }

                            total += batch;
                            // Advances past the IDs just read, batch * BS2_USER_ID_SIZE bytes, to
                            // stay aligned with total.
                            this.curUidObjs += (int)batch * BS2Environment.BS2_USER_ID_SIZE;
                        }
                        // release the buffer memory
                        try
                        {
                            // Released from the start pointer, since curUidObjs has moved past the
                            // end of the list.
                            API.BS2_ReleaseObject(this.outUidObjs);
                        }
                        catch (Exception) { }

                        // One enrol call for the whole set, so one outcome code covers every kept
                        // user.
                        this.BS2ErrorCode = (BS2ErrorCode)API.BS2_EnrollUserFaceEx(GlobalVariabl.Suprema2Context, (uint)ToDevice.Id, userBlobsFaceExsFinal.ToArray(), (uint)userBlobsFaceExsFinal.ToArray().Count(), 1);
                        if (this.BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_FULL)
                        {
                            // در دستگاه هدف حافظه انگشت پر است
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + this.BS2ErrorCode.ToString()), "Device ID: " + ToDevice.Id, System.Diagnostics.EventLogEntryType.Warning);
                            ResultCode = Enums.ServerResultCode.TargetDeviceFingerMemoryIsFull;
                        }
                        else if (this.BS2ErrorCode == BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_CARD)
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + this.BS2ErrorCode.ToString()), "Device ID: " + ToDevice.Id, System.Diagnostics.EventLogEntryType.Warning);
                            ResultCode = Enums.ServerResultCode.FingerIsDuplication;
                        }
                        else if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            // انتقال با شکست مواجه شد
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserToFingerDevice_New", new Exception("The method API.BS2_EnrolUser() returned with error code: " + this.BS2ErrorCode.ToString()), "Device ID: " + ToDevice.Id, System.Diagnostics.EventLogEntryType.Warning);
                            ResultCode = Enums.ServerResultCode.CopyToDeviceFailed;
                        }
                        else
                        {
                            // عملیات انتقال موفقیت آمیز بوده است
                            ResultCode = Enums.ServerResultCode.Success;
                        }

                        // The single outcome is written to every UserList entry, matched or not.
                        foreach (EnrolledUser item in UserList)
                        {
                            item.ResultCode = ResultCode;
                            UserList.Find(x => x.DevID == item.DevID && x.EnrolledUserID == item.EnrolledUserID).ResultCode = ResultCode;
                        }
                    }
                }
                else
                {
                    ResultCode = Enums.ServerResultCode.SDKCallFailedWhileDeviceAccessed;
                    return false;
                }

                // True means the SDK calls completed; the enrol result is only in ResultCode.
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "EnrollMultiUserFromDeviceToDevice", ex, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                //بستن ارتباط با طرفین
                Disconnect(FromDevice.Id, FromDevice.ConnectionProtocol, ref this.BS2ErrorCode);
                // After return, BS2ErrorCode holds the target's disconnect result.
                Disconnect(ToDevice.Id, ToDevice.ConnectionProtocol, ref this.BS2ErrorCode);
            }
        }

        #endregion

        #region RemoveDevices
        /// <summary>
        /// Removes each listed user from the device, then clears those users from the operator
        /// slots in the device's auth config. A ping checks reachability before connecting, and
        /// finally disconnects even when the ping or connect fails. ResultCode is set on every
        /// return except an exception, which is logged and yields false.
        /// </summary>
        public bool DeleteUserFromDevice(uint DevID, string IP, ushort Port, uint ConType, List<ulong> UserList, ref ushort ResultCode)
        {
            try
            {
                // An unreachable address returns IPNotPingable before any SDK call.
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    //به رایانه دستگاه دسترسی وجود ندارد 
                    ResultCode = (ushort)Enums.ServerResultCode.IPNotPingable;
                    return false;
                }
                uint Timeout = 500;
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref this.BS2ErrorCode))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.ConnectionWithDeviceFailed;
                    return false;
                }
                // An empty list skips removal and the auth config entirely and still reports
                // Success.
                if (UserList.Count > 0)
                {
                    foreach (ulong userId in UserList)
                    {
                        // Builds a zero-padded buffer of BS2_USER_ID_SIZE bytes holding the ID's
                        // decimal digits; for 1042 the bytes '1','0','4','2' are followed by
                        // zeros. A digit string longer than the buffer makes Array.Copy throw, and
                        // the outer catch turns that into false.
                        byte[] data = new byte[(int)BS2Environment.BS2_USER_ID_SIZE];
                        byte[] sourceData = System.Text.Encoding.UTF8.GetBytes(userId.ToString());
                        // An unmanaged copy for the native call, allocated and freed once per
                        // user.
                        IntPtr userIDsString = Marshal.AllocHGlobal(BS2Environment.BS2_USER_ID_SIZE);
                        Array.Clear(data, 0, (int)BS2Environment.BS2_USER_ID_SIZE);
                        Array.Copy(sourceData, 0, data, 0, sourceData.Length);

                        Marshal.Copy(data, 0, userIDsString, (int)BS2Environment.BS2_USER_ID_SIZE);

                        Console.WriteLine("Trying to remove a user.");
                        // Removes one user per call, in list order.
                        this.BS2ErrorCode = (BS2ErrorCode)API.BS2_RemoveUser(GlobalVariabl.Suprema2Context, DevID, userIDsString, 1);
                        Marshal.FreeHGlobal(userIDsString);

                        // The first failure stops the loop. Users removed before it stay removed,
                        // and the auth config is not updated.
                        if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort) Enums.ServerResultCode.ERROR_DELETE_USER_FROM_DEVICE;
                            return false;
                        }
                    }

                    #region ClearAllrelatedOperatorsData


                    // Reads the current auth config so that only the operator slots of removed
                    // users change when it is written back.
                    this.BS2AuthConfig = new BS2AuthConfig();
                    this.BS2ErrorCode = (BS2ErrorCode)API.BS2_GetAuthConfig(GlobalVariabl.Suprema2Context, DevID, out BS2AuthConfig);
                    if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = (ushort) Enums.ServerResultCode.ERROR_GET_AUTH_CONFIG_FROM_DEVICE;
                        return false;
                    }

                    foreach (BS2AuthOperatorLevel operatorLevel in this.BS2AuthConfig.operators)
                    {
                        // Slots with an empty or zero ID are skipped. A non-numeric ID throws and
                        // aborts the whole method through the outer catch.
                        if (System.Text.Encoding.ASCII.GetString(operatorLevel.userID).TrimEnd('\0') != "" && Convert.ToUInt64(System.Text.Encoding.ASCII.GetString(operatorLevel.userID).TrimEnd('\0')) != 0)
                        {
                            ulong userId = Convert.ToUInt64(System.Text.Encoding.ASCII.GetString(operatorLevel.userID).TrimEnd('\0'));

                            if (UserList.Contains(userId))
                            {
                                // userID is an array, so clearing it through the loop variable
                                // empties the slot inside BS2AuthConfig.operators.
                                Array.Clear(operatorLevel.userID, 0, operatorLevel.userID.Length);
                                // numOperators drops by one per cleared slot and is clamped at 0.
                                // With 3 operators and 2 matches it ends at 1; at 0 it stays 0.
                                this.BS2AuthConfig.numOperators = Convert.ToByte((this.BS2AuthConfig.numOperators - 1) < 0 ? 0 : (this.BS2AuthConfig.numOperators - 1));
                            }
                        }
                    }

                    // Writes the edited config back. A failure here is reported as
                    // ERROR_DELETE_USER_FROM_DEVICE even though the users are already gone.
                    this.BS2ErrorCode = (BS2ErrorCode)API.BS2_SetAuthConfig(GlobalVariabl.Suprema2Context, DevID, ref this.BS2AuthConfig);
                    if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = (ushort)Enums.ServerResultCode.ERROR_DELETE_USER_FROM_DEVICE;
                        return false;
                    }
                    #endregion
                }

                ResultCode = (ushort)Enums.ServerResultCode.Success;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "DeleteUserFromDevice", ex, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs after every return, including the ping and connect failures.
                Disconnect(DevID, ConType, ref this.BS2ErrorCode);
            }
        }

        /// <summary>
        /// Same removal and operator cleanup as the overload above, but with no ping, connect or
        /// disconnect. It acts on whatever connection the SDK context already holds for DevID, and
        /// an empty list returns Success at once.
        /// </summary>
        public bool DeleteUserFromDevice(uint DevID, List<ulong> UserList, ref ushort ResultCode)
        {
            try
            {
   
                if (UserList.Count > 0)
                {
                    foreach (ulong userId in UserList)
                    {
                        byte[] data = new byte[(int)BS2Environment.BS2_USER_ID_SIZE];
                        byte[] sourceData = System.Text.Encoding.UTF8.GetBytes(userId.ToString());
                        IntPtr userIDsString = Marshal.AllocHGlobal(BS2Environment.BS2_USER_ID_SIZE);
                        Array.Clear(data, 0, (int)BS2Environment.BS2_USER_ID_SIZE);
                        Array.Copy(sourceData, 0, data, 0, sourceData.Length);

                        Marshal.Copy(data, 0, userIDsString, (int)BS2Environment.BS2_USER_ID_SIZE);

                        Console.WriteLine("Trying to remove a user.");
                        this.BS2ErrorCode = (BS2ErrorCode)API.BS2_RemoveUser(GlobalVariabl.Suprema2Context, DevID, userIDsString, 1);
                        Marshal.FreeHGlobal(userIDsString);

                        if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)Enums.ServerResultCode.ERROR_DELETE_USER_FROM_DEVICE;
                            return false;
                        }
                    }

                    #region ClearAllrelatedOperatorsData
                    this.BS2AuthConfig = new BS2AuthConfig();
                    this.BS2ErrorCode = (BS2ErrorCode)API.BS2_GetAuthConfig(GlobalVariabl.Suprema2Context, DevID, out BS2AuthConfig);
                    if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = (ushort)Enums.ServerResultCode.ERROR_GET_AUTH_CONFIG_FROM_DEVICE;
                        return false;
                    }

                    foreach (BS2AuthOperatorLevel operatorLevel in this.BS2AuthConfig.operators)
                    {
                        if (System.Text.Encoding.ASCII.GetString(operatorLevel.userID).TrimEnd('\0') != "" && Convert.ToUInt64(System.Text.Encoding.ASCII.GetString(operatorLevel.userID).TrimEnd('\0')) != 0)
                        {
                            ulong userId = Convert.ToUInt64(System.Text.Encoding.ASCII.GetString(operatorLevel.userID).TrimEnd('\0'));

                            if (UserList.Contains(userId))
                            {
                                Array.Clear(operatorLevel.userID, 0, operatorLevel.userID.Length);
                                this.BS2AuthConfig.numOperators = Convert.ToByte((this.BS2AuthConfig.numOperators - 1) < 0 ? 0 : (this.BS2AuthConfig.numOperators - 1));
                            }
                        }
                    }

                    this.BS2ErrorCode = (BS2ErrorCode)API.BS2_SetAuthConfig(GlobalVariabl.Suprema2Context, DevID, ref this.BS2AuthConfig);
                    if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = (ushort)Enums.ServerResultCode.ERROR_DELETE_USER_FROM_DEVICE;
                        return false;
                    }
                    #endregion
                }
                ResultCode = (ushort)Enums.ServerResultCode.Success;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "DeleteUserFromDevice", ex, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Removes all users from the device in one SDK call after connecting, without a ping. On
        /// success it returns true and leaves ResultCode as passed in.
        /// </summary>
        public bool DeleteAllUsers(uint DevID, string IP, ushort Port, uint ConType, ref ushort ResultCode)
        {
            try
            {
                uint Timeout = 500;
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref this.BS2ErrorCode))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.ConnectionWithDeviceFailed;
                    return false;
                }
                // Unlike DeleteUserFromDevice, this leaves the operator slots in the auth config
                // untouched.
                this.BS2ErrorCode = (BS2ErrorCode)API.BS2_RemoveAllUser(GlobalVariabl.Suprema2Context, DevID);
                if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.ERROR_DELETE_ALLUSER_FROM_DEVICE;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "DeleteAllUsers", ex, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Disconnect runs on every exit path, including a failed connect.
                Disconnect(DevID, ConType, ref this.BS2ErrorCode);
            }
        }


        /// <summary>
        /// Same single removal call, without connecting or disconnecting, so it relies on an
        /// existing connection in the SDK context. Success leaves ResultCode as passed in.
        /// </summary>
        public bool DeleteAllUsers(uint DevID, ref ushort ResultCode)
        {
            try
            {

                this.BS2ErrorCode = (BS2ErrorCode)API.BS2_RemoveAllUser(GlobalVariabl.Suprema2Context, DevID);
                if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.ERROR_DELETE_ALLUSER_FROM_DEVICE;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "DeleteAllUsers", ex, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
        
            }
        }

        /// <summary>
        /// Clears the device log after a ping and a connect. Success returns true without setting
        /// ResultCode; failures set IPNotPingable, ConnectionWithDeviceFailed or
        /// ERROR_DELETE_LOG_FROM_DEVICE.
        /// </summary>
        public bool DeleteAllLogs(uint DevID, string IP, ushort Port, uint ConType, ref ushort ResultCode)
        {
            try
            {
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    //به رایانه دستگاه دسترسی وجود ندارد 
                    ResultCode = (ushort)Enums.ServerResultCode.IPNotPingable;
                    return false;
                }
                uint Timeout = 500;
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref this.BS2ErrorCode))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.ConnectionWithDeviceFailed;
                    return false;
                }
                // A single BS2_ClearLog call empties the log; no records are read before it.
                this.BS2ErrorCode = (BS2ErrorCode)API.BS2_ClearLog(GlobalVariabl.Suprema2Context, DevID);
                if (this.BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.ERROR_DELETE_LOG_FROM_DEVICE;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ServerApplication, "DeleteAllLogs", ex, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs on every exit path, including a failed ping or connect.
                Disconnect(DevID, ConType, ref this.BS2ErrorCode);
            }
        }

        #endregion


    }
}
