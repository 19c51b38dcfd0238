/*
 * Drives Suprema devices through the BioStar2 SDK: it resets a device to factory or default
 * settings, reads its stored event logs for a time window, and turns single real-time events into
 * log rows. Four of the five methods follow one pattern: ping the IP, call Connect with a 500
 * timeout, make the SDK calls, and call Disconnect in a finally block, so the link is closed on
 * every exit, including early failure returns. Failures set ResultCode to a fixed number and
 * return false. The methods share instance fields such as BS2ErrorCode, BS2SystemConfig,
 * outEventLogObjs, curEventLogObjs, uid and eventLog, so each call overwrites the values the
 * previous call left there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AccessControlEnums;
using AccessControlViewModel;
using AccessControlCommon;
using DAL;
using System.Text;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        /// <summary>
        /// Resets one device and reports the outcome through ResultCode: 66 if the ping fails, 392
        /// if Connect fails, 405 if the SDK call fails, and 548 if ResetType is not one of the
        /// three handled values. An exception is written to the event viewer and returns false
        /// without touching ResultCode.
        /// </summary>
        public bool FactoryDefault(uint DevID, string IP, UInt16 Port, uint ConType, Enums.ResetFactory ResetType, ref ushort ResultCode)
        {
            try
            {
                // The ping comes before Connect so an unreachable device fails fast with code 66.
                // Even on this early return, the finally block still calls Disconnect.
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    ResultCode = 66;
                    return false;
                }

                // Timeout is passed by ref, so Connect can change it. It is a local variable, so
                // each call starts again at 500.
                uint Timeout = 500;
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }

                // Factory calls BS2_FactoryReset. BasicFactory and Default both call
                // BS2_ResetConfig with true, so they currently act the same on the device.
                switch (ResetType)
                {
                    case Enums.ResetFactory.Factory:
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_FactoryReset(GlobalVariabl.Suprema2Context, DevID);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = 405;
                            return false;
                        }
                        break;
                    case Enums.ResetFactory.BasicFactory:
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_ResetConfig(GlobalVariabl.Suprema2Context, DevID, true);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = 405;
                            return false;
                        }
                        break;
                    case Enums.ResetFactory.Default:
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_ResetConfig(GlobalVariabl.Suprema2Context, DevID, true);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = 405;
                            return false;
                        }
                        break;
                    default:
                        ResultCode = 548;
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "FactoryDefault", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs on every path, including the ping and Connect failures, so Disconnect must
                // tolerate a device that was never connected.
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Reads the device's event log between Start and End and returns the rows in LogList
        /// without storing them. A nonzero UserID narrows the SDK query to that user. For events
        /// flagged with an image, it also fetches the image bytes, and it fills EventDescription
        /// from the Suprema entries in GlobalVariabl.BrandEventDatas.
        /// </summary>
        public bool RecoverLogsFromDevice(uint DevID, string IP, UInt16 Port, uint ConType, ulong UserID, Enums.DeviceType DevType, DateTime Start, DateTime End, ref List<DeviceLog> LogList, ref ushort ResultCode)
        {
            try
            {
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    ResultCode = 66;
                    return false;
                }

                uint Timeout = 500;
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                // The device's system config is fetched so that its timezone can shift each event
                // timestamp later. If it cannot be read, the method stops with code 287.
                BS2SystemConfig = new BS2SystemConfig();

                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetSystemConfig(GlobalVariabl.Suprema2Context, DevID, out BS2SystemConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 287;
                    return false;
                }
                var DateAndTimeFunction = new DateAndTimeFunctions();

                // The query window is widened by ServerTimeZone on both sides, and the rows are
                // trimmed back to exactly Start..End after conversion. For example, with
                // ServerTimeZone 3600, a Start that converts to 1000000 queries from 996400, and
                // an End of 1086400 queries up to 1090000.
                uint StartPeriod = Convert.ToUInt32(DateAndTimeFunction.ConvertTypeDateTimeToSupremaTime(Start)) - (uint)GlobalVariabl.ServerSettings.ServerTimeZone;
                uint EndPeriod = Convert.ToUInt32(DateAndTimeFunction.ConvertTypeDateTimeToSupremaTime(End)) + (uint)GlobalVariabl.ServerSettings.ServerTimeZone;

                // Both pointers are reset because they are shared fields. A zero uid tells
                // BS2_GetFilteredLog not to filter by user.
                outEventLogObjs = IntPtr.Zero;
                uid = IntPtr.Zero;
                // The user filter is passed as a 32-byte unmanaged buffer holding the decimal
                // ASCII digits followed by zero bytes. For example, UserID 42 becomes '4','2' and
                // 30 zeros. A ulong has at most 20 digits, so the copy always fits.
                if (UserID != 0)
                {
                    byte[] usedArray = Encoding.ASCII.GetBytes(UserID.ToString());
                    byte[] nonusedarray = new byte[32];
                    uid = Marshal.AllocHGlobal(32);
                    for (int i = 0; i < 32; i++)
                    {
                        nonusedarray[i] = 0x00;
                    }
                    Array.Copy(usedArray, nonusedarray, usedArray.Length);
                    Marshal.Copy(nonusedarray, 0, uid, 32);
                }
                uint numRead;
                // The SDK allocates an array of numRead BS2Event structs and returns its address
                // in outEventLogObjs. The uid buffer is no longer needed once the call returns, so
                // it is freed right after.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFilteredLog(GlobalVariabl.Suprema2Context, DevID, uid, 0, StartPeriod, EndPeriod, 0, out outEventLogObjs, out numRead);
                if (uid != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(uid);
                }
                // LogList is replaced even when the SDK call fails, so the caller gets an empty
                // list rather than its old contents. ResultCode is left unchanged on that failure.
                LogList = new List<DeviceLog>();
                if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // curEventLogObjs walks the SDK array while outEventLogObjs keeps its start,
                    // which BS2_ReleaseObject needs later.
                    this.curEventLogObjs = this.outEventLogObjs;
                    // The struct size is the stride between records. Record i sits at
                    // outEventLogObjs + i × obj, so with a size of 64 the third record starts 128
                    // bytes in.
                    var obj = Marshal.SizeOf(typeof(BS2Event));
                    List<BS2Event> BS2EventList = new List<BS2Event>();



                    for (int i = 0; i < (long)numRead; i++)
                    {
                        // Copies the native record into the shared eventLog field. The fields read
                        // below come from this copy, not from the SDK memory.
                        eventLog = (BS2Event)Marshal.PtrToStructure(curEventLogObjs, typeof(BS2Event));
                        DeviceLog log = new DeviceLog() { LogID = eventLog.id, DeviceID = eventLog.deviceID };

                        // Bit 0 of the image field marks that the device holds a snapshot for this
                        // event id.
                        bool hasImage = Convert.ToBoolean(eventLog.image & 1);

                        if (hasImage == true)
                        {
                            IntPtr imgFile = IntPtr.Zero;
                            uint Size = 0;
                            // If fetching the image fails, the log is still added, just without
                            // image bytes.
                            BS2ErrorCode = (BS2ErrorCode)API.BS2_GetImageLog(GlobalVariabl.Suprema2Context, DevID, eventLog.id, out imgFile, out Size);
                            if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                            }
                            else
                            {
                                try
                                {
                                    SomeUsefullFunctions file = new SomeUsefullFunctions();
                                    int dwWritten = 0;


                                    // The bytes are written to ImageLog.jpg in the application
                                    // base directory and read back through
                                    // ConvertImageFileToBytes. The same file is overwritten for
                                    // every event that has an image. Any failure here is swallowed
                                    // and log.image stays unset.
                                    FileStream fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageLog.jpg"), FileMode.Create, FileAccess.Write);
                                    byte[] imageBytes = new byte[Size];
                                    Marshal.Copy(imgFile, imageBytes, 0, (int)Size);
                                    fs.Write(imageBytes, 0, imageBytes.Length);
                                    fs.Close();
                                    log.image = file.ConvertImageFileToBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageLog.jpg"));
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        DateAndTimeFunction = new DateAndTimeFunctions();
                        DateTime dateTime = new DateTime();
                        // The device's own timezone offset from BS2SystemConfig is added to the
                        // raw event timestamp before it is converted to local time.
                        DateAndTimeFunction.ConvertSupremaToLocalTime((Convert.ToInt32(eventLog.dateTime) + BS2SystemConfig.timezone), ref dateTime);
                        log.DateTime = dateTime;
                        log.EventID = eventLog.code;
                        log.CardNO = "";
                        log.DevIP = IP;
                        log.DeviceType = DevType;
                        log.EventDescription = "";
                        log.EventID = eventLog.code;
                        log.RelayActivity = 0;
                        // A param of 0 is stored as 255, so DeviceTNA is never 0.
                        log.DeviceTNA = eventLog.param != 0 ? eventLog.param : 255;

                        // Only Suprema-flagged entries whose Id equals the event code match. If
                        // none matches, the description stays empty.
                        BrandEventData BrandEventData = GlobalVariabl.BrandEventDatas.Find(x => x.DeviceBrandFlag == Enums.DeviceBrandFlag.SupremaBrand && x.Id == eventLog.code);
                        if (BrandEventData == null)
                        {
                            log.EventDescription = "";
                        }
                        else
                        {
                            log.EventDescription = BrandEventData.Description_Eng;
                        }

                        try
                        {
                            // userID is a fixed byte field. The ASCII text is stripped of trailing
                            // '\0' characters, so "1234\0\0…" parses to 1234 and an all-zero field
                            // gives 0.
                            if (Encoding.ASCII.GetString(eventLog.userID).TrimEnd(new char[1]) == "")
                            {
                                log.UserID = 0;
                            }
                            else
                            {
                                log.UserID = Convert.ToUInt64(Encoding.ASCII.GetString(eventLog.userID).TrimEnd(new char[1]));
                            }
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "RecoverLogsFromDevice", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                            log.UserID = 0;
                        }

                        LogList.Add(log);
                        // The pointer is advanced after the log is built. That is safe because
                        // eventLog already holds a copy of the record.
                        curEventLogObjs = (IntPtr)((long)curEventLogObjs + obj);
                    }
                    // Releases the SDK array only after every record has been read, because the
                    // pointers above point into it.
                    API.BS2_ReleaseObject(outEventLogObjs);
                    // Trims the rows picked up by the widened query window, so only rows whose
                    // local DateTime lies in Start..End inclusive remain.
                    LogList.RemoveAll(x => x.DateTime < Start | x.DateTime > End);
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "RecoverLogsFromDevice", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Reads every user's events in the window, like RecoverLogsFromDevice but without a user
        /// filter or description lookup. It then passes the rows to
        /// DataTransfer.TransferLogsToTlbLogsAndTargetSoftwares and records the read through
        /// SQLUpdatee. The UserID argument is never used here, because uid is always left zero.
        /// </summary>
        public bool GetDeviceLog(UInt32 DevID, string IP, UInt16 Port, UInt32 ConType, UInt64 UserID, Enums.DeviceType DevType, DateTime Start, DateTime End, ref ushort ResultCode)
        {
            try
            {
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    ResultCode = 66;
                    return false;
                }

                uint Timeout = 500;
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                BS2SystemConfig = new BS2SystemConfig();

                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetSystemConfig(GlobalVariabl.Suprema2Context, DevID, out BS2SystemConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 287;
                    return false;
                }
                var DateAndTimeFunction = new DateAndTimeFunctions();

                uint StartPeriod = Convert.ToUInt32(DateAndTimeFunction.ConvertTypeDateTimeToSupremaTime(Start)) - (uint)GlobalVariabl.ServerSettings.ServerTimeZone;
                uint EndPeriod = Convert.ToUInt32(DateAndTimeFunction.ConvertTypeDateTimeToSupremaTime(End)) + (uint)GlobalVariabl.ServerSettings.ServerTimeZone;

                outEventLogObjs = IntPtr.Zero;
                uid = IntPtr.Zero;

                uint numRead;
                // uid was just set to zero, so the free below never runs in this method and the
                // query covers all users.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFilteredLog(GlobalVariabl.Suprema2Context, DevID, uid, 0, StartPeriod, EndPeriod, 0, out outEventLogObjs, out numRead);
                if (uid != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(uid);
                }
                List<DeviceLog> LogList = new List<DeviceLog>();
                if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.curEventLogObjs = this.outEventLogObjs;
                    var obj = Marshal.SizeOf(typeof(BS2Event));
                    List<BS2Event> BS2EventList = new List<BS2Event>();




                    // Here the pointer is advanced right after the copy, before the record is
                    // processed. The result is the same as advancing at the end of the loop.
                    for (int i = 0; i < (long)(ulong)numRead; i++)
                    {
                        eventLog = (BS2Event)Marshal.PtrToStructure(curEventLogObjs, typeof(BS2Event));
                        curEventLogObjs = (IntPtr)((long)curEventLogObjs + obj);


                        DeviceLog log = new DeviceLog() { LogID = eventLog.id, DeviceID = eventLog.deviceID };
                        bool hasImage = Convert.ToBoolean(eventLog.image & 1);
                        if (hasImage == true)
                        {
                            IntPtr imgFile = IntPtr.Zero;
                            uint Size = 0;
                            BS2ErrorCode = (BS2ErrorCode)API.BS2_GetImageLog(GlobalVariabl.Suprema2Context, DevID, eventLog.id, out imgFile, out Size);
                            if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                            }
                            else
                            {
                                try
                                {
                                    SomeUsefullFunctions file = new SomeUsefullFunctions();
                                    int dwWritten = 0;
                                    FileStream fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageLog.jpg"), FileMode.Create, FileAccess.Write);
                                    byte[] imageBytes = new byte[Size];
                                    Marshal.Copy(imgFile, imageBytes, 0, (int)Size);
                                    fs.Write(imageBytes, 0, imageBytes.Length);
                                    fs.Close();
                                    log.image = file.ConvertImageFileToBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageLog.jpg"));
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        DateAndTimeFunction = new DateAndTimeFunctions();
                        DateTime dateTime = new DateTime();
                        DateAndTimeFunction.ConvertSupremaToLocalTime((Convert.ToInt32(eventLog.dateTime) + BS2SystemConfig.timezone), ref dateTime);
                        log.DateTime = dateTime;
                        log.EventID = eventLog.code;
                        log.CardNO = "";
                        log.DevIP = IP;
                        log.DeviceType = DevType;
                        log.EventDescription = "";
                        log.EventID = eventLog.code;
                        log.RelayActivity = 0;

                        log.DeviceTNA = eventLog.param != 0 ? eventLog.param : 255;

                        try
                        {
                            if (Encoding.ASCII.GetString(eventLog.userID).TrimEnd(new char[1]) == "")
                            {
                                log.UserID = 0;
                            }
                            else
                            {
                                log.UserID = Convert.ToUInt64(Encoding.ASCII.GetString(eventLog.userID).TrimEnd(new char[1]));
                            }
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "GetDeviceLog", ex, "Device ID: " + DevID.ToString() + " - Device IP: " + IP, EventLogEntryType.Error);
                            log.UserID = 0;
                        }
                        // Events with code 15104 or 15360 are read and converted but not added, so
                        // they never reach DataTransfer or the row count.
                        if (log.EventID == 15104 | log.EventID == 15360) { }
                        else
                            LogList.Add(log);
                    }
                    API.BS2_ReleaseObject(outEventLogObjs);
                    // The trim runs after the excluded codes are dropped, so LogList.Count below
                    // counts only the rows that will be stored.
                    LogList.RemoveAll(x => x.DateTime < Start | x.DateTime > End);
                    // When nothing remains, neither DataTransfer nor the last-read update runs,
                    // and the method still returns true.
                    if (LogList.Count > 0)
                    {
                        DataTransfer DataTransfer = new DataTransfer();
                        if (!DataTransfer.TransferLogsToTlbLogsAndTargetSoftwares(DevID, ref LogList))
                        {
                            return false;
                        }
                        // Stores the row count and the newest log time. A time later than now is
                        // replaced by one hour before now. For example, a newest log at 15:30 with
                        // the clock at 14:00 is recorded as 13:00. A false from either store call
                        // makes the method return false.
                        if (!SQLUpdatee.UpdateTblDeviceSetLastReadLog(LogList.Count, 0, LogList.Max(item => item.DateTime) > DateTime.Now ? DateTime.Now.AddHours(-1) : LogList.Max(item => item.DateTime), DevID, false))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "GetDeviceLog", ex, "Device ID: " + DevID.ToString() + " - Device IP: " + IP, EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Same storing flow as GetDeviceLog, but the IP, port, connection mode and device type
        /// come from the cached GlobalVariabl.DeviceList entry for DevID. A missing entry fails
        /// with code 79 before any network call. No images or descriptions are fetched.
        /// </summary>
        public bool GetDeviceLogWithID(UInt32 DevID, DateTime Start, DateTime End, ref ushort ResultCode)
        {
            // The lookup sits outside the try so that the finally block can see DeviceDB and skip
            // Disconnect when the device was never found.
            Device_DB DeviceDB = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
            try
            {
                if (DeviceDB == null)
                {
                    ResultCode = 79;
                    return false;
                }
                if (!SomUseFullFunctions.Ping(DeviceDB.Ip, 10))
                {
                    ResultCode = 66;
                    return false;
                }

                uint Timeout = 500;
                // CollectMode is cast to uint and passed as the connection type, both here and in
                // Disconnect.
                if (!Connect(DevID, DeviceDB.Ip, DeviceDB.Port, (uint)DeviceDB.CollectMode, ref Timeout, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                BS2SystemConfig = new BS2SystemConfig();
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetSystemConfig(GlobalVariabl.Suprema2Context, DevID, out BS2SystemConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 287;
                    return false;
                }
                var DateAndTimeFunction = new DateAndTimeFunctions();

                uint StartPeriod = Convert.ToUInt32(DateAndTimeFunction.ConvertTypeDateTimeToSupremaTime(Start)) - (uint)GlobalVariabl.ServerSettings.ServerTimeZone;
                uint EndPeriod = Convert.ToUInt32(DateAndTimeFunction.ConvertTypeDateTimeToSupremaTime(End)) + (uint)GlobalVariabl.ServerSettings.ServerTimeZone;
                outEventLogObjs = IntPtr.Zero;
                uid = IntPtr.Zero;

                uint numRead;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFilteredLog(GlobalVariabl.Suprema2Context, DevID, uid, 0, StartPeriod, EndPeriod, 0, out outEventLogObjs, out numRead);
                if (uid != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(uid);
                }
                List<BS2Event> BS2EventLists = new List<BS2Event>();
                if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.curEventLogObjs = this.outEventLogObjs;
                    var obj = Marshal.SizeOf(typeof(BS2Event));
                    List<BS2Event> BS2EventList = new List<BS2Event>();


                    // Unlike the other readers, this one copies every struct into BS2EventLists
                    // first and converts them afterwards. Because of that, the SDK array can be
                    // released before any conversion work starts.
                    for (int i = 0; i < (long)numRead; i++)
                    {

                        eventLog = (BS2Event)Marshal.PtrToStructure(curEventLogObjs, typeof(BS2Event));
                        curEventLogObjs = (IntPtr)((long)curEventLogObjs + obj);
                        BS2EventLists.Add(eventLog);
                    }
                    // After this call, only the managed copies in BS2EventLists are used.
                    API.BS2_ReleaseObject(outEventLogObjs);
                    List<DeviceLog> LogList = new List<DeviceLog>();
                    foreach (BS2Event item in BS2EventLists)
                    {
                        DateTime dateTime = new DateTime();


                        DateAndTimeFunction = new DateAndTimeFunctions();
                        DateAndTimeFunction.ConvertSupremaToLocalTime((Convert.ToInt32(item.dateTime) + BS2SystemConfig.timezone), ref dateTime);
                        // All fields except UserID are set in the initializer. DevIP and
                        // DeviceType come from the cached device record, not from the event.
                        DeviceLog log = new DeviceLog()
                        {
                            LogID = item.id,
                            DeviceID = item.deviceID,
                            DateTime = dateTime,
                            EventID = item.code,
                            CardNO = "",
                            DevIP = DeviceDB.Ip,
                            DeviceType = DeviceDB.Type,
                            EventDescription = "",
                            RelayActivity = 0,

                            DeviceTNA = item.param != 0 ? item.param : 255
                        };



                        try
                        {
                            if (Encoding.ASCII.GetString(item.userID).TrimEnd(new char[1]) == "")
                            {
                                log.UserID = 0;
                            }
                            else
                            {
                                log.UserID = Convert.ToUInt64(Encoding.ASCII.GetString(item.userID).TrimEnd(new char[1]));
                            }
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "GetDeviceLog", ex, "Device ID: " + DevID.ToString() + " - Device IP: " + DeviceDB.Ip, EventLogEntryType.Error);
                            log.UserID = 0;
                        }
                        // Same exclusion as GetDeviceLog: codes 15104 and 15360 are dropped before
                        // storage.
                        if (log.EventID == 15104 | log.EventID == 15360) { }
                        else
                            LogList.Add(log);
                    }
                    LogList.RemoveAll(x => x.DateTime < Start | x.DateTime > End);
                    if (LogList.Count > 0)
                    {
                        DataTransfer DataTransfer = new DataTransfer();
                        if (!DataTransfer.TransferLogsToTlbLogsAndTargetSoftwares(DevID, ref LogList))
                        {
                            return false;
                        }
                        if (!SQLUpdatee.UpdateTblDeviceSetLastReadLog(LogList.Count, 0, LogList.Max(item => item.DateTime) > DateTime.Now ? DateTime.Now.AddHours(-1) : LogList.Max(item => item.DateTime), DevID, false))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "GetDeviceLog", ex, "Device ID: " + DevID.ToString() + " - Device IP: " + DeviceDB.Ip, EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Disconnect only runs when the device record exists, which matches the early
                // return for code 79 that never connected.
                if (DeviceDB != null)
                    Disconnect(DevID, (uint)DeviceDB.CollectMode, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Handles one event pushed by a device without opening a connection, and forwards it to
        /// DataTransfer only if the cached device's EventList contains its code. It returns false
        /// for an unknown device, a failed info or config read, a transfer failure, or an
        /// exception. An event whose code is not listed returns true without storing anything.
        /// </summary>
        public bool InsertRecivedRealTimeLogIntoTblLogsAndTargetSoftwares(BS2Event eventLog)
        {
            try
            {
                var DateAndTimeFunction = new DateAndTimeFunctions();

                Device_DB DeviceDB = GlobalVariabl.DeviceList.Find(x => x.Id == eventLog.deviceID);
                if (DeviceDB == null)
                {
                    return false;
                }

                List<DeviceLog> LogList = new List<DeviceLog>();
                // The device info and config are only fetched for listed codes, so unlisted events
                // make no SDK calls.
                if (DeviceDB.EventList.Contains(eventLog.code))
                {
                    BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                    // BS2SimpleDeviceInfo.type is needed below to derive the DeviceType value.
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, eventLog.deviceID, out BS2SimpleDeviceInfo);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        return false;
                    }
                    // configMask is set to 2 before BS2_GetConfig, and only
                    // BS2Configs.systemConfig.timezone is read from the result.
                    BS2Configs = new BS2Configs() { configMask = 2 };
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_GetConfig(GlobalVariabl.Suprema2Context, eventLog.deviceID, ref BS2Configs);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        return false;
                    }
                    DeviceLog log = new DeviceLog() { LogID = eventLog.id, DeviceID = eventLog.deviceID };
                    DateAndTimeFunction = new DateAndTimeFunctions();
                    DateTime dateTime = new DateTime();
                    // The timezone comes from the BS2Configs result rather than from a
                    // BS2_GetSystemConfig call, but it is added to the event timestamp in the same
                    // way.
                    DateAndTimeFunction.ConvertSupremaToLocalTime((Convert.ToInt32(eventLog.dateTime) + BS2Configs.systemConfig.timezone), ref dateTime);
                    log.DateTime = dateTime;
                    log.EventID = eventLog.code;
                    log.CardNO = "";
                    log.DevIP = "";
                    // The SDK type number is offset by 20 and cast to Enums.DeviceType. For
                    // example, a device type of 3 maps to enum value 23.
                    log.DeviceType = (Enums.DeviceType)Convert.ToInt16(BS2SimpleDeviceInfo.type + 20);
                    log.EventDescription = "";
                    log.EventID = eventLog.code;
                    log.RelayActivity = 0;
                    log.DeviceTNA = eventLog.param != 0 ? eventLog.param : 255;
                    try
                    {
                        if (Encoding.ASCII.GetString(eventLog.userID).TrimEnd(new char[1]) == "")
                        {
                            log.UserID = 0;
                        }
                        else
                        {
                            log.UserID = Convert.ToUInt64(Encoding.ASCII.GetString(eventLog.userID).TrimEnd(new char[1]));
                        }
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "GetDeviceLog", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                        log.UserID = 0;
                    }

                    LogList.Add(log);
                }

                // LogList holds at most one row here. It is empty when the event code was not in
                // DeviceDB.EventList.
                if (LogList.Count > 0)
                {
                    DataTransfer DataTransfer = new DataTransfer();
                    if (!DataTransfer.TransferLogsToTlbLogsAndTargetSoftwares(eventLog.deviceID, ref LogList))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.IntegrationSuprema, "GetDeviceLog", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }
    }
}
