/*
 * Connects to a Suprema BioStation terminal or a USB memory through the BSSDK native calls, sends
 * or reads data, and closes the handle again. ShowMessageOndevice reshapes text and sends it to
 * the device's screen. ReadUSBmemory reads log records in batches into unmanaged memory and
 * converts them to DeviceLog items. GetAllUserBasicInfos checks the device ID, then reads every
 * user header. The two device methods set GlobalVariabl.IsSuprema1DevicesBusy while they work and
 * clear it on every exit. Native buffers are held in the shared logRecord, buf, record and
 * userInfo fields of the partial class, so these calls should not overlap on one instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Threading;
using System.Diagnostics;
using AccessControlViewModel;
using AccessControlCommon;
using AccessControlViewModel.SupremaStructures;
using static AccessControlEnums.Enums;
using AccessControlEnums;
using DAL;

namespace Suprema
{
    public partial class BioStation
    {
        #region Expose Service To The Clients
        #region ShowMessageOndevice

        /// <summary>
        ///Show Public Message On Devices
        ///<param name="DeviceId">Device Id</param>
        ///<param name="TimeOut">Show time out in seconds</param>
        ///<param name="Message">Message which will be shown on devices</param>
        ///<param name="ResultCode">Operation result Code</param>
        ///<result>Return true if message showing on device is successfully,otherwise false</result>
        ///</summary>
        public bool ShowMessageOndevice(uint DeviceID, uint TimeOut, string Message, bool Reverse, ref ushort ResultCode)
        {
            try
            {
                // The shared busy flag is raised before connecting, and every return path below
                // clears it again, including the catch block.
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                // -1 marks "no handle yet". ConnectToDevice fills it through the ref argument.
                int deviceHandle = -1;
                //-------------Open Connection With Terminal----------
                if (!ConnectionManager.ConnectToDevice(DeviceID, 0, ref deviceHandle, ref ResultCode))
                {
                    // On a failed connection, ResultCode keeps whatever value ConnectToDevice
                    // wrote into it.
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }

                byte[] msg;
                // Reverse picks whether the shaped text is sent as is or with its character order
                // flipped.
                if (!Reverse)
                {
                    PersianUtils.PersianUtils p = new PersianUtils.PersianUtils();
                    // The replacements swap one letter form for another, including code points
                    // 1740→1610 and 1705→1603. Reshape_BioStation then shapes the text, and the
                    // result is encoded as UTF-8 bytes for the SDK call.
                    msg = Encoding.UTF8.GetBytes(p.Reshape_BioStation(Message.Replace("ي", "ي").Replace("ی", "ي").Replace("ک", "ك").Replace(char.ConvertFromUtf32(1740), char.ConvertFromUtf32(1610)).Replace(char.ConvertFromUtf32(1705), char.ConvertFromUtf32(1603))));
                }
                else
                {
                    PersianUtils.PersianUtils p = new PersianUtils.PersianUtils();
                    // Same normalisation and shaping as the other branch, but ReverseString runs
                    // after shaping, so the already-shaped characters go out in reverse order.
                    msg = Encoding.UTF8.GetBytes(SomeUsefullFunctions.ReverseString(p.Reshape_BioStation(Message.Replace("ي", "ي").Replace("ی", "ي").Replace("ک", "ك").Replace(char.ConvertFromUtf32(1740), char.ConvertFromUtf32(1610)).Replace(char.ConvertFromUtf32(1705), char.ConvertFromUtf32(1603)))));
                }

                //-------Send Message To The Devices
                if (BSSDK.BS_DisplayCustomInfo(deviceHandle, (int)TimeOut, msg, null) != (int)BS_SDK_Error.BS_SDK_SUCCESS)//Fail,Sometimes BioStation Return Error
                {
                    // One retry only. It waits one second and passes an empty string instead of
                    // null as the last argument. A second failure ends the call.
                    Thread.Sleep(1000);
                    if (BSSDK.BS_DisplayCustomInfo(deviceHandle, (int)TimeOut, msg, "") != (int)BS_SDK_Error.BS_SDK_SUCCESS)
                    {
                        // The connection is closed before returning, so a failed send does not
                        // keep the device handle open.
                        ResultCode = (ushort)Enums.ServerResultCode.FailInSendingMessageToTheDevice;
                        ConnectionManager.CloseConnection(DeviceID, deviceHandle);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }

                // Success path: the result code is set, then the handle is closed and the busy
                // flag cleared, in that order.
                ResultCode = (ushort)Enums.ServerResultCode.RecordShowedToDeviceSucc;
                ConnectionManager.CloseConnection(DeviceID, deviceHandle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged to the event log and turned into false. ResultCode is not
                // updated here.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "ShowMessageOndevice", ex, "BioStation", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        #endregion
        #region  ReadUSBmemory

        //-------------------------------------------------
        /// <summary>
        ///Read Logs From USB-Memory For The Devices Which Managed By Cs-2500
        ///<param name="DriveLetter">The drive letter of USB-memory based on OS information</param>
        ///<param name="FromDateTime">Log which their DateTime after FromDateTime has been read</param>
        ///<param name="ToDateTime">Log which their DateTime before ToDateTime has been read</param>
        ///<param name="type">Read type</param>
        ///<param name="Logs">Return logs of a device which readen</param>
        ///<param name="ResultCode">Operation result Code</param>
        ///<result>Return true if the Logs has been readen successfully,otherwise false</result>
        ///</summary>
        public bool ReadUSBmemory(string DriveLeter, DateTime FromDateTime, DateTime ToDateTime, Enums.RecordType type, ref List<DeviceLog> Logs, ref Enums.ServerResultCode ResultCode)
        {
            try
            {
                // Logs is replaced with a fresh list, so the caller gets only the records from
                // this read, even on failure.
                Logs = new List<DeviceLog>();
                ResultCode = (Enums.ServerResultCode)0;
                int recordReadenFromTerminal = 0, logCountReadenFromTerminal = 0;
                int deviceHandle = -1;
                uint deviceId = 0;
                int ascDeviceId = -1;
                int opResult = -1;
                int logCount = 0;
                // Batch size per BS_ReadLog/BS_ReadNextLog call. A batch that returns exactly this
                // many records means more may follow.
                int numberOfLogsWhichWillBeRead = 32768;

                //--------Open USB Memory--------
                opResult = BSSDK.BS_OpenUSBMemory(DriveLeter.ToLower(), ref deviceHandle);
                // The drive letter is lower-cased before opening. Nothing needs closing on this
                // failure because no handle was obtained.
                if (opResult != (int)BS_SDK_Error.BS_SDK_SUCCESS)//Fail
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "error code= " + opResult, (Exception)null, "BioStation", EventLogEntryType.Error);
                    ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.FailInOpeningUsbMemory;
                    return false;
                }
                // The short sleeps between SDK calls in this method give the USB memory time
                // between operations. They keep the calls sequential with pauses.
                Thread.Sleep(500);

                //-------Get DeviceId From Usb Memory---------
                opResult = BSSDK.BS_GetDeviceID(deviceHandle, ref deviceId, ref ascDeviceId);
                // The deviceId read from the memory is written back with BS_SetDeviceID and later
                // stamped on every DeviceLog.
                Thread.Sleep(100);

                //---Set Device Id---
                opResult = BSSDK.BS_SetDeviceID(deviceHandle, deviceId, ascDeviceId);
                Thread.Sleep(100);

                //--------Get Log Count----------
                if (BSSDK.BS_GetLogCount(deviceHandle, ref logCount) != (int)BS_SDK_Error.BS_SDK_SUCCESS)//Fail
                {
                    // A log-count failure is retried once after 100 ms. A second failure closes
                    // the USB memory and returns false.
                    Thread.Sleep(100);

                    if (BSSDK.BS_GetLogCount(deviceHandle, ref logCount) != (int)BS_SDK_Error.BS_SDK_SUCCESS)//Fail
                    {
                        Thread.Sleep(100);
                        ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.FailInReadingLogRecord;
                        //------CloseUsbMemory--------
                        BSSDK.BS_CloseUSBMemory(deviceHandle);
                        return false;
                    }
                }

                //-----Allocate Memory For Log Record Allocation------
                int logRecordSize = Marshal.SizeOf(typeof(BSLogRecord));
                // Rejects a negative count and any count where (logCount + 32768) × record size
                // would exceed int.MaxValue. This keeps the allocation size below from
                // overflowing.
                if (logCount < 0 || logCount > int.MaxValue / logRecordSize - numberOfLogsWhichWillBeRead)
                {
                    ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.FailInReadingLogRecord;
                    //------CloseUsbMemory--------
                    BSSDK.BS_CloseUSBMemory(deviceHandle);
                    return false;
                }
                // One spare batch of slots is added to the reported count, because a final
                // full-size batch can land beyond logCount. For example, logCount 1000 gives 33768
                // slots.
                int logRecordCapacity = logCount + numberOfLogsWhichWillBeRead;
                // The buffer lives in the logRecord field. It is freed on the read-failure path
                // and after conversion.
                logRecord = Marshal.AllocHGlobal(logRecordCapacity * logRecordSize);

                //--------Read Log Record-----------
                do
                {
                    // Stops before a batch could write past the buffer. With 1000 logs and 33768
                    // slots, a second batch would need 65536 slots, so reading ends after the
                    // first.
                    if (recordReadenFromTerminal + numberOfLogsWhichWillBeRead > logRecordCapacity)
                    {
                        break;
                    }
                    // Each batch is written directly after the records already read, at byte
                    // offset recordsRead × record size.
                    buf = new IntPtr(logRecord.ToInt64() + (recordReadenFromTerminal * logRecordSize));
                    Thread.Sleep(100);

                    // Only the first call carries the date range. Later calls use BS_ReadNextLog
                    // with zero times to continue from where the previous read stopped.
                    if (recordReadenFromTerminal == 0)//First Calling
                    {
                        opResult = BSSDK.BS_ReadLog(deviceHandle, (int)DateAndTimeFunctions.ConvertDateTimeToSupremaTime(FromDateTime), (int)DateAndTimeFunctions.ConvertDateTimeToSupremaTime(ToDateTime), ref logCountReadenFromTerminal, buf);
                        Thread.Sleep(100);
                    }
                    else//Secondary Calling
                    {
                        opResult = BSSDK.BS_ReadNextLog(deviceHandle, 0, 0, ref logCountReadenFromTerminal, buf);
                        Thread.Sleep(100);
                    }

                    // A non-success code, or a returned count outside 0..32768, is treated as
                    // failure. The buffer is freed and the memory closed before returning.
                    if (opResult != (int)BS_SDK_Error.BS_SDK_SUCCESS || logCountReadenFromTerminal < 0 || logCountReadenFromTerminal > numberOfLogsWhichWillBeRead)//Fail
                    {
                        ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.FailInReadingLogRecord;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "error code= " + opResult, (Exception)null, "BioStation", EventLogEntryType.Error);
                        //----------Free Allocated Memory------------
                        Marshal.FreeHGlobal(logRecord);
                        //------CloseUsbMemory--------
                        BSSDK.BS_CloseUSBMemory(deviceHandle);
                        return false;
                    }
                    // The loop repeats only while a batch comes back completely full. For example,
                    // 40000 logs arrive as 32768 and then 7232, and the short batch ends the loop.
                    recordReadenFromTerminal += logCountReadenFromTerminal;

                } while (logCountReadenFromTerminal == numberOfLogsWhichWillBeRead);
                Thread.Sleep(500);

                //-----Convert From Unmanaged To Managed-----
                for (int i = 0; i < recordReadenFromTerminal; i++)
                {
                    // Each record is copied out of the unmanaged buffer at offset i × record size.
                    // The field record holds the current one.
                    record = (BSLogRecord)Marshal.PtrToStructure(new IntPtr(logRecord.ToInt64() + (i * Marshal.SizeOf(typeof(BSLogRecord)))), typeof(BSLogRecord));
                    // USB-read logs carry a fixed DevIP text, an empty card number and DeviceType
                    // 0, since there is no network device to describe.
                    var aLog = new DeviceLog
                    {
                        DeviceID = deviceId,
                        DateTime = DateAndTimeFunctions.ConvertUnixTimeStampToMiladi((long)record.eventTime),
                        EventID = (int)record.eventType,
                        DeviceTNA = (int)record.tnaEvent,
                        UserID = record.userID,
                        DeviceType = (Enums.DeviceType)0,
                        DevIP = "usb memory Device",
                        CardNO = ""
                    };
                    // AllRecord keeps every log. The other two types split logs on whether the
                    // event ID is in GlobalVariabl.Suprema1TNAeventsID. Any other RecordType value
                    // adds nothing.
                    switch (type)
                    {
                        case Enums.RecordType.AllRecord: Logs.Add(aLog);
                            break;
                        case Enums.RecordType.OneOrMoreTnaType:
                            if (GlobalVariabl.Suprema1TNAeventsID.Contains(aLog.EventID))
                            {
                                Logs.Add(aLog);
                            }
                            break;
                        case Enums.RecordType.OtherType:
                            if (!GlobalVariabl.Suprema1TNAeventsID.Contains(aLog.EventID))
                            {
                                Logs.Add(aLog);
                            }
                            break;
                    }

                }
                // The buffer is freed only after every record has been copied into managed
                // DeviceLog objects.
                Marshal.FreeHGlobal(logRecord);
                Thread.Sleep(100);

                //------CloseUsbMemory--------
                BSSDK.BS_CloseUSBMemory(deviceHandle);
                ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.LogRecordReadSucc;
                return true;
            }

            catch (Exception)
            {
                // Exceptions propagate to the caller unchanged, with ResultCode holding the last
                // value set before the throw.
                throw;
            }
        }
        //-----------------------------------
        #endregion
        #region GetAllUserBasicInfo
        /// <summary>
        ///Get All User Basic Info From A Device
        ///<param name="DeviceID">Device Id</param>
        ///<param name="Users">All user Basic Information</param>
        ///<result>Return true if Users' basic information has been read successfully,otherwise false</result>
        ///</summary>
        public bool GetAllUserBasicInfos(uint DeviceID, ref List<AccessControlViewModel.EnroledUser2> Users, ref Enums.ServerResultCode ResultCode)
        {
            // Declared outside the try so the finally block can pass it to CloseConnection on
            // every path, including the early returns.
            int deviceHandle = -1;


            try
            {
                Users = new List<AccessControlViewModel.EnroledUser2>();
                ushort connectResult = 0;
                //---------Find Device---------
                Device_DB device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                // The device must exist in GlobalVariabl.DeviceList. This check happens before the
                // busy flag is raised, but the finally block still clears the flag and calls
                // CloseConnection with handle -1.
                if (device == null)
                {
                    ResultCode = Enums.ServerResultCode.DeviceNotFound;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "GetAllUserBasicInfo", new Exception("Device not found in database."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }



                //-------Open Connection With Terminal---------
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                // Connects with 60 as the second argument, where ShowMessageOndevice passes 0.
                if (!ConnectionManager.ConnectToDevice(DeviceID, 60, ref deviceHandle, ref connectResult))
                {
                    ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.FailInConnectingToTheDevice;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "GetAllUserBasicInfo", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }





                uint deviceId = (uint)0;
                int ascDeviceId = (int)15;
                BSSDK.BS_GetDeviceID(deviceHandle, ref deviceId, ref ascDeviceId);
                // A device ID of 0 after BS_GetDeviceID is taken as a failed read. The call's own
                // return value is not used.
                if (deviceId == 0)// Failed
                {
                    ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.FailInGetDeviceID;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "GetAllUserBasicInfo", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + deviceId), ResultCode.ToString(), EventLogEntryType.Error);
                    return false;
                }


                // The ID reported by the terminal must equal the requested DeviceID. Otherwise the
                // handle points at a different device and no users are read.
                if (DeviceID != deviceId)// Failed
                {
                    ResultCode = (Enums.ServerResultCode)Enums.ServerResultCode.DeviceIdInvalid;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "GetAllUserBasicInfo", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + deviceId), ResultCode.ToString(), EventLogEntryType.Error);
                    return false;
                }




                //--Get User Count-----
                int count = -1;
                int userCount = 0;
                int remainingUser = 0;
                // BS_GetUserDBInfo is retried once after a one-second pause. A second failure
                // returns false.
                if (BSSDK.BS_GetUserDBInfo(deviceHandle, ref userCount, ref remainingUser) !=
                    (int)BS_SDK_Error.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetUserDBInfo(deviceHandle, ref userCount, ref remainingUser) !=
                    (int)BS_SDK_Error.BS_SDK_SUCCESS)
                        return false;
                }
                // An empty user database is a success and leaves Users as an empty list.
                if (userCount == 0)
                    return true;

                //-------Get User Basic Information------
                var aUser = new BSUserHdrEx[userCount];
                // The buffer is sized from the count reported by BS_GetUserDBInfo.
                // BS_GetAllUserInfoEx then rewrites userCount through ref, and the loop below uses
                // that updated value.
                userInfo = Marshal.AllocHGlobal(userCount * Marshal.SizeOf(typeof(BSUserHdrEx)));
                if (BSSDK.BS_GetAllUserInfoEx(deviceHandle, userInfo, ref userCount) != (int)BS_SDK_Error.BS_SDK_SUCCESS && count != -306)// Fail
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetAllUserInfoEx(deviceHandle, userInfo, ref userCount) != (int)BS_SDK_Error.BS_SDK_SUCCESS && count != -306)// Fail
                    {
                        Marshal.FreeHGlobal(userInfo);
                        return false;
                    }
                }

                // Each header is copied from offset i × header size into aUser[i], then mapped to
                // an EnroledUser2 tagged with the requested DeviceID and the current time.
                for (int i = 0; i < userCount; i++)
                {
                    var user = new AccessControlViewModel.EnroledUser2();
                    //---Convert From Unmanaged To Managed User Infos---
                    aUser[i] = (BSUserHdrEx)Marshal.PtrToStructure(new IntPtr(userInfo.ToInt64() + (i * Marshal.SizeOf(typeof(BSUserHdrEx)))), typeof(BSUserHdrEx));
                    user.UserID = aUser[i].ID;
                    // The fixed-size name field is decoded as UTF-8, and trailing NUL padding is
                    // trimmed off.
                    user.Name = Encoding.UTF8.GetString(aUser[i].name).TrimEnd('\0');
                    user.FingerCount = Convert.ToByte(aUser[i].numOfFinger);
                    // A header holds at most one card, so CardCount is 1 when cardID is positive
                    // and 0 otherwise. FaceCount is always 0 for these devices.
                    user.CardCount = aUser[i].cardID > 0 ? Convert.ToByte(1) : Convert.ToByte(0);
                    user.FaceCount = 0;
                    user.ReportTime = DateTime.Now;
                    user.DeviceID = DeviceID;
                    Users.Add(user);
                }

                //-------Free Allocated Array Memory----------
                Marshal.FreeHGlobal(userInfo);
                return true;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BiometricDevicesManager, "GetAllUserBasicInfo", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs after every return and exception in this method. It closes the connection
                // and clears the shared busy flag.
                ConnectionManager.CloseConnection(DeviceID, deviceHandle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
            }

        }
        #endregion
        #endregion
    }
}
