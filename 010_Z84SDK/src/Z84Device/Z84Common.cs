/*
 * Z84Common wraps the Z84 device SDK for the rest of the application. Each device-facing method
 * creates a new Z84Class, runs one command or a short sequence of them, and writes any failure to
 * the event viewer through ApplicationLog. It reports success as a bool and passes data back
 * through ref parameters. Most methods raise the shared GlobalVariabl.IsZ84DevicesBusy flag on
 * entry and lower it on each exit path. Log reading converts device LogRecords into DeviceLog rows
 * and hands them to DataTransfer, and user import wraps its sensor work between ActiveShortMode
 * and DeactiveShortMode. SearchDevice identifies a device by pinging it, testing the link, reading
 * its version and mapping that text through FindDeviceType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using DAL;
using Z84SDK;
using System.Data;
using System.Diagnostics;

namespace Z84Device
{
    /// <summary>
    /// The class holds no fields. All shared state lives in GlobalVariabl and the database, so any
    /// instance behaves like any other, and a method can create a fresh one when it needs to.
    /// </summary>
    public class Z84Common
    {
        /// <summary>
        /// Pushes the server's local clock to one configured device, but only when that device is
        /// found in GlobalVariabl.DeviceList and its SyncTimeWithServer flag is set. Connection
        /// details come from the cached Device_DB record, not from parameters.
        /// </summary>
        public bool SyncDatetimeWithServer(byte DeviceID)
        {
            try
            {
                string Message = "";
                // List.Find returns the first device whose Id matches, or null when none does. An
                // unknown DeviceID therefore ends the call with false and no device traffic.
                Device_DB DeviceInDBList = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (DeviceInDBList == null)
                {
                    return false;
                }
                // A device that has not opted into server time sync returns false without
                // contacting the hardware.
                if (!DeviceInDBList.SyncTimeWithServer)
                {
                    return false;
                }
                Z84Common Z84Com = new Z84Common();
                // DateTime.Now is the server's local time, so the device is set to the server's
                // zone and not to UTC. SetDeviceDateTime also raises and clears the busy flag and
                // logs its own failure.
                if (!Z84Com.SetDeviceDateTime(DeviceInDBList.Ip, DeviceInDBList.Port, DeviceInDBList.ConnectionProtocol, DeviceID, System.DateTime.Now))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "SyncDatetimeWithServer", null, Message, EventLogEntryType.Error);
                }


                // This line is reached once the set has been attempted, whether or not the device
                // accepted the new time.
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "SyncDatetimeWithServer", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Pulls the records the device reports as new and converts each one to a DeviceLog tagged
        /// with the caller's device type and IP. It sends them on through DataTransfer and then
        /// stores the count and newest timestamp as the device's last-read marker. This method does
        /// not touch the busy flag.
        /// </summary>
        public bool ReadNewLogs(string DevIP, int DevPort, byte Protocol, byte DevAddress, Enums.DeviceType DevType)
        {
            try
            {
                string Message = "";
                List<LogRecords> ListOfLogRecords = new List<LogRecords>();
                Z84Class Z84Con = new Z84Class();
                // Message is filled by the SDK with its error text, and that text is what gets
                // logged on failure.
                if (!Z84Con.ReadNewLogs(DevIP, DevPort, Protocol, DevAddress, ref ListOfLogRecords, ref Message))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "Collect New Logs", null, Message, EventLogEntryType.Error);
                    return false;
                }
                else
                {
                    // With no new records the method returns true without any database work, so
                    // the last-read marker stays where it was.
                    if (ListOfLogRecords.Count == 0) { return true; }
                    List<DeviceLog> DeviceLogList = new List<DeviceLog>();
                    // Each record is copied field by field. The casts assume the SDK's DeviceID,
                    // TNA and UserID values fit uint, int and ulong.
                    foreach (var item in ListOfLogRecords)
                    {
                        DeviceLog LogTemp = new DeviceLog();
                        LogTemp.DateTime = item.datetime;
                        LogTemp.DeviceID = (uint)item.DeviceID;
                        LogTemp.DeviceTNA = (int)item.TNA;
                        LogTemp.UserID = (ulong)item.UserID;
                        LogTemp.DeviceType = DevType;
                        // Z84 logs from this path never carry a card number, so CardNO is always
                        // empty.
                        LogTemp.CardNO = "";
                        LogTemp.DevIP = DevIP;
                        DeviceLogList.Add(LogTemp);
                    }
                    if (DeviceLogList.Count > 0)
                    {
                        DataTransfer dataTransfer = new DataTransfer();
                        // The list goes in by ref. The count and maximum read on the next line
                        // therefore come from the list as it stands after the transfer. A failed
                        // transfer returns false before the last-read marker is updated.
                        if (!dataTransfer.TransferLogsToTlbLogsAndTargetSoftwares(DevAddress, ref DeviceLogList))
                        {
                            return false;
                        }
                        // The newest log time becomes the last-read marker unless it lies in the
                        // future, which can happen when the device clock runs ahead. For example,
                        // if now is 10:00 and the newest record says 10:20, the marker becomes
                        // 09:00 instead. A time of 09:40 would be stored as it is.
                        if (!DAL.SQLUpdatee.UpdateTblDeviceSetLastReadLog(DeviceLogList.Count, 0, DeviceLogList.Max(y => y.DateTime) > DateTime.Now ? DateTime.Now.AddHours(-1) : DeviceLogList.Max(y => y.DateTime), DevAddress, false))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a cast or from the database layer, is logged
                // with a fixed message and reported as false.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "Collect New Logs", ex, "Cannot collect z84 device", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Rebuilds logs for a date range, one device request per day. A UserID of 0 fetches every
        /// user's logs; any other value fetches only that person's. Converted records go into
        /// RecoveredLogList, which is replaced with a new list at the start.
        /// </summary>
        public bool RecoverLogs(string DevIP, int DevPort, byte Protocol, byte DevAddress, Enums.DeviceType DevType, DateTime from, DateTime to, uint UserID, ref List<DeviceLog> RecoveredLogList)
        {
            try
            {
                // The busy flag stays raised for the whole range, which can mean many device round
                // trips, and each return path below lowers it again.
                GlobalVariabl.IsZ84DevicesBusy = true;

                string Message = "";
                // The caller's list is replaced rather than cleared, so anything it held before
                // the call is dropped.
                RecoveredLogList = new List<DeviceLog>();
                List<LogRecords> ListOfLogRecords = new List<LogRecords>();
                // The loop steps one day at a time and includes the end point. For example, from
                // 08:00 on day 1 to 07:00 on day 3 runs for day 1 and day 2, because day 3 at
                // 08:00 is already past 'to'. If from is later than to, nothing runs and the
                // method returns true with an empty list.
                for (DateTime TempDate = from; TempDate <= to; TempDate = TempDate.AddDays(1))
                {
                    // A UserID of 0 selects the all-users request; every other value takes the
                    // default branch for a single person.
                    switch (UserID)
                    {
                        case 0:
                            {
                                Z84Class Z84Con = new Z84Class();
                                // ListOfLogRecords is one list shared across all days and passed
                                // by ref. What each day's call leaves in it is decided by
                                // Z84Class.
                                if (!Z84Con.RecoverAllLogsOfOneDay(DevIP, DevPort, Protocol, DevAddress, TempDate, ref ListOfLogRecords, ref Message))
                                {
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "RecoverLogs", null, Message, EventLogEntryType.Error);
                                    GlobalVariabl.IsZ84DevicesBusy = false;
                                    // A failure on any day stops the whole range. Records already
                                    // added from earlier days stay in RecoveredLogList, because
                                    // that list is the caller's own.
                                    return false;
                                }
                                else
                                {
                                    // Records are mapped exactly as in ReadNewLogs and appended,
                                    // so the results build up day after day.
                                    foreach (var item in ListOfLogRecords)
                                    {
                                        DeviceLog LogTemp = new DeviceLog();
                                        LogTemp.DateTime = item.datetime;
                                        LogTemp.DeviceID = (uint)item.DeviceID;
                                        LogTemp.DeviceTNA = (int)item.TNA;
                                        LogTemp.UserID = (ulong)item.UserID;
                                        LogTemp.DeviceType = DevType;
                                        LogTemp.CardNO = "";
                                        LogTemp.DevIP = DevIP;
                                        RecoveredLogList.Add(LogTemp);
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                Z84Class Z84Con = new Z84Class();
                                // UserID is cast from uint to int. In the default unchecked
                                // context, a value above int.MaxValue becomes negative.
                                if (!Z84Con.RecoverOnePersonLogsOfOneDay(DevIP, DevPort, Protocol, DevAddress, (int)UserID, TempDate, ref ListOfLogRecords, ref Message))
                                {
                                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "RecoverLogs", null, Message, EventLogEntryType.Error);
                                    GlobalVariabl.IsZ84DevicesBusy = false;
                                    return false;
                                }
                                else
                                {
                                    foreach (var item in ListOfLogRecords)
                                    {
                                        DeviceLog LogTemp = new DeviceLog();
                                        LogTemp.DateTime = item.datetime;
                                        LogTemp.DeviceID = (uint)item.DeviceID;
                                        LogTemp.DeviceTNA = (int)item.TNA;
                                        LogTemp.UserID = (ulong)item.UserID;
                                        LogTemp.DeviceType = DevType;
                                        LogTemp.CardNO = "";
                                        LogTemp.DevIP = DevIP;
                                        RecoveredLogList.Add(LogTemp);
                                    }
                                }
                                break;
                            }
                    }
                }
                // The flag is lowered only after the last day, so other code that checks it sees
                // the device as busy for the whole recovery.
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                // Lowering the flag in the catch keeps an exception from leaving the busy flag
                // raised.
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "RecoverLogs", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// A thin wrapper over the SDK connection test. It raises the busy flag for the duration
        /// and logs the SDK's message on failure. SearchDevice uses it as its second check.
        /// </summary>
        public bool TestConnectionToDevice(string DevIP, int DevPort, byte Protocol, byte DevAddress)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;

                string Message = "";

                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.TestConnectionToDevice(DevIP, DevPort, Protocol, DevAddress, ref Message))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "TestConnectionToDevice", null, Message, EventLogEntryType.Error);
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "TestConnectionToDevice", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the device clock into DT. DT is reset to default(DateTime) before the call, so any
        /// value the caller passed in is lost. A failed read is logged either way.
        /// </summary>
        public bool GetDeviceDateTime(string DevIP, int DevPort, byte Protocol, byte DevAddress, ref DateTime DT, bool IsActiveErrorLog = true)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;
                DT = new DateTime();
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.GetDeviceDateTime(DevIP, DevPort, Protocol, DevAddress, ref DT, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceDateTime", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                // IsActiveErrorLog silences only the exception log. A plain failure reported by
                // the SDK is still logged above.
                if (IsActiveErrorLog)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceDateTime", ex, "", EventLogEntryType.Error);
                }
                return false;
            }

        }
        /// <summary>
        /// Sets the device clock to DT exactly as given. SyncDatetimeWithServer calls this with the
        /// server's local time.
        /// </summary>
        public bool SetDeviceDateTime(string DevIP, int DevPort, byte Protocol, byte DevAddress, DateTime DT)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;

                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.SetDeviceDateTime(DevIP, DevPort, Protocol, DevAddress, DT, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "SetDeviceDateTime", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "SetDeviceDateTime", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Sends the reset command through the SDK with the usual busy-flag handling and logging.
        /// </summary>
        public bool ResetDevice(string DevIP, int DevPort, byte Protocol, byte DevAddress)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;

                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.ResetDevice(DevIP, DevPort, Protocol, DevAddress, ref Message))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ResetDevice", null, Message, EventLogEntryType.Error);
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ResetDevice", ex, "", EventLogEntryType.Error);
                GlobalVariabl.IsZ84DevicesBusy = false;
                return false;
            }
        }
        /// <summary>
        /// Fills a new Z84SettingList from the stored Device_DB record and two device reads: the
        /// clock first, then the firmware version. It sets resultCode to show which step stopped
        /// it, and to 1000 on full success. Device traffic uses device.Ip, Port and
        /// ConnectionProtocol, while DevAddress is passed in separately.
        /// </summary>
        public bool GetDeviceBasicsettings(Device_DB device, ref Z84SettingList SettingList, byte DevAddress, ref ushort resultCode)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;

                // The caller's SettingList is replaced, so this method only sets the fields filled
                // in below.
                SettingList = new Z84SettingList();
                string Message = "";


                // Identity fields come from the database record, not from the device. The Id is
                // narrowed to byte, so only its low 8 bits are kept.
                SettingList.DevicePlace = device.Place;
                SettingList.Port = (int)device.Port;
                SettingList.DevID = (byte)device.Id;
                SettingList.DevIP = device.Ip;
                SettingList.Protocol = device.ConnectionProtocol;


                Z84Class Z84Con = new Z84Class();
                DateTime DT = new DateTime();
                // The date read is the first contact with the device, so its failure switches to
                // the recovery branch below.
                if (!Z84Con.GetDeviceDateTime(device.Ip, device.Port, device.ConnectionProtocol, DevAddress, ref DT, ref Message))
                {
                    // When the date read fails, the code asks whether the fingerprint sensor
                    // itself answers. If it does not, the result is 567 and false.
                    if (!Z84Con.SFM_TestConnectionToSensor(device.Ip, device.Port, device.ConnectionProtocol, ref Message))
                    {
                        GlobalVariabl.IsZ84DevicesBusy = false;
                        resultCode = 567;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceAllsettings", null, Message, EventLogEntryType.Error);
                        return false;
                    }
                    string tempMessage = "";
                    // If the sensor does answer, the code tries to take the device out of short
                    // mode. Failing at this produces 568.
                    if (!Z84Con.DeactiveShortMode(device.Ip, device.Port, device.ConnectionProtocol, DevAddress, ref tempMessage))
                    {
                        resultCode = 568;
                        GlobalVariabl.IsZ84DevicesBusy = false;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "Cannot Deactive short mode", null, tempMessage, EventLogEntryType.Error);
                        return false;
                    }
                    // Even when short mode is switched off successfully, the method returns false,
                    // and resultCode is not assigned on this path.
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    return false;
                }
                SettingList.DeviceDateTime = DT;

                string tempVersion = "";
                // The version string is stored in SettingList.DeviceVersion. A failed read
                // produces 348.
                if (!Z84Con.GetDeviceVersion(device.Ip, device.Port, device.ConnectionProtocol, DevAddress, ref tempVersion, ref Message))
                {
                    resultCode = 348;
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceAllsettings", null, Message, EventLogEntryType.Error);
                    return false;
                }

                SettingList.DeviceVersion = tempVersion;

                DAL.SQLUpdatee dbq = new DAL.SQLUpdatee();
                // The database call comes after both device reads, so it runs only when the device
                // answered both. Its failure produces 495, and the log reuses the last SDK
                // Message.
                if (!dbq.SetDeviceTemplateOperationIntoDB(DevAddress, 8, true))
                {
                    resultCode = 495;
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceAllsettings", null, Message, EventLogEntryType.Error);
                    return false;
                }

                // 1000 is the success code here, the same value GetUsersFromDeviceAndSaveInDB
                // uses.
                resultCode = 1000;
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceAllsettings", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the device's card limit ranges into two parallel lists of strings, CardLimitsFrom
        /// and CardLimitsTo. The SDK defines how the two lists pair up.
        /// </summary>
        public bool GetCardLimitSettings(string DevIP, int DevPort, byte Protocol, byte DevAddress, ref Z84SettingList SettingList)
        {
            try
            {
                // SettingList is replaced before the device call, so even on failure the caller
                // gets a fresh object with no limits set.
                SettingList = new Z84SettingList();
                GlobalVariabl.IsZ84DevicesBusy = true;
                List<string> CardLimitsFrom = new List<string>();
                List<string> CardLimitsTo = new List<string>();
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.GetCardLimits(DevIP, DevPort, Protocol, DevAddress, ref CardLimitsFrom, ref CardLimitsTo, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetCardLimitSettings", null, Message, EventLogEntryType.Error);
                    return false;
                }

                // Only the two card limit lists are filled. Every other field of the new
                // SettingList keeps its default.
                SettingList.CardLimitsFrom = CardLimitsFrom;
                SettingList.CardLimitsTo = CardLimitsTo;
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetCardLimitSettings", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the device blacklist as strings into a new SettingList. It follows the same
        /// pattern as GetCardLimitSettings, including replacing the caller's object first.
        /// </summary>
        public bool GetBlackListUsers(string DevIP, int DevPort, byte Protocol, byte DevAddress, ref Z84SettingList SettingList)
        {
            try
            {
                SettingList = new Z84SettingList();
                GlobalVariabl.IsZ84DevicesBusy = true;
                List<string> BlackListUsers = new List<string>();
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.GetBlackListUsers(DevIP, DevPort, Protocol, DevAddress, ref BlackListUsers, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetBlackListUsers", null, Message, EventLogEntryType.Error);
                    return false;
                }

                SettingList.BlackListUsers = BlackListUsers;
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetBlackListUsers", ex, "", EventLogEntryType.Error);
                return false;
            }
        }


        /// <summary>
        /// Reads the function key configuration as a list of ints. FunckeyList is reset before the
        /// call, so on failure it is empty or holds whatever the SDK left in it.
        /// </summary>
        public bool GetFuncKeySettings(string DevIP, int DevPort, byte Protocol, byte DevAddress, ref List<int> FunckeyList)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;
                FunckeyList = new List<int>();
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.GetDeviceFunctionKeys(DevIP, DevPort, Protocol, DevAddress, ref FunckeyList, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetFuncKeySettings", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetFuncKeySettings", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Turns the device's function keys on or off as a group, depending on Status, through a
        /// single SDK call.
        /// </summary>
        public bool EnableDisableDeviceFuncKeys(string DevIP, int DevPort, byte Protocol, byte DevAddress, bool Status)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;

                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.EnableDisableFunctionKeys(DevIP, DevPort, Protocol, DevAddress, Status, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnableDisableDeviceFuncKeys", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "EnableDisableDeviceFuncKeys", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Writes the given list of function key codes to the device. The list is passed through
        /// unchanged; its length and values are checked only by the SDK.
        /// </summary>
        public bool ChangeFunctionKeys(string DevIP, int DevPort, byte Protocol, byte DevAddress, List<int> FuncKeys)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.SetDeviceFunctionKeys(DevIP, DevPort, Protocol, DevAddress, FuncKeys, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeFunctionKeys", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeFunctionKeys", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Asks the device at DevAddress to take NewID as its address. This method does not update
        /// any database record or cached device entry.
        /// </summary>
        public bool ChangeDeviceAddress(string DevIP, int DevPort, byte Protocol, byte DevAddress, byte NewID)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;

                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.ChangeDeviceAddress(DevIP, DevPort, Protocol, DevAddress, NewID, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeDeviceAddress", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeDeviceAddress", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the device work period limits as a list of DateTime values through
        /// GetDeviceWorkPeriod. LimitList is replaced first.
        /// </summary>
        public bool GetDeviceTimeLimits(string DevIP, int DevPort, byte Protocol, byte DevAddress, ref List<DateTime> LimitList)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;
                LimitList = new List<DateTime>();
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.GetDeviceWorkPeriod(DevIP, DevPort, Protocol, DevAddress, ref LimitList, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceTimeLimits", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceTimeLimits", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Writes the given list of work period limits through SetDeviceWorkPeriod, with no checks
        /// here.
        /// </summary>
        public bool SetDeviceTimeLimits(string DevIP, int DevPort, byte Protocol, byte DevAddress, List<DateTime> LimitList)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.SetDeviceWorkPeriod(DevIP, DevPort, Protocol, DevAddress, LimitList, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "SetDeviceTimeLimits", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "SetDeviceTimeLimits", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads the firmware version string. SearchDevice uses this to classify the device through
        /// FindDeviceType.
        /// </summary>
        public bool GetDeviceVersion(string DevIP, int DevPort, byte Protocol, byte DevAddress, ref string DevVersion)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;

                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.GetDeviceVersion(DevIP, DevPort, Protocol, DevAddress, ref DevVersion, ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceVersion", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetDeviceVersion", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Probes one address in three steps, each with its own ResultCode: a ping (66), a link
        /// test (246) and a version read (14). When all three pass, it returns a single
        /// DeviceSettingProperties entry describing the device.
        /// </summary>
        public bool SearchDevice(string DevIP, byte DeviceAddress, int Port, byte Protocol, ref List<DeviceSettingProperties> DeviceList, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;
                // DeviceList is replaced at once, so any early failure leaves the caller with an
                // empty list.
                DeviceList = new List<DeviceSettingProperties>();


                DeviceSettingProperties DeviceTemp = new DeviceSettingProperties();

                // Ping runs before any SDK traffic, so an unreachable host fails without waiting
                // on a device call. This failure path writes no log entry of its own.
                if (!DAL.SomUseFullFunctions.Ping(DevIP, 10))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;

                    ResultCode = 66;
                    return false;
                }


                // TestConnectionToDevice and GetDeviceVersion log their own failures. This method
                // adds only the ResultCode.
                if (!this.TestConnectionToDevice(DevIP, Port, Protocol, DeviceAddress))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;

                    ResultCode = 246;
                    return false;
                }


                string DeviceVersion = "";
                if (!this.GetDeviceVersion(DevIP, Port, Protocol, DeviceAddress, ref DeviceVersion))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;

                    ResultCode = 14;
                    return false;
                }
                // These defaults stand if FindDeviceType matches nothing. Its bool result is not
                // checked.
                Enums.DeviceType tempDeviceType = Enums.DeviceType.DeviceIsBusy;
                DeviceReadersType tempReadersType = DeviceReadersType.Unknown;
                this.FindDeviceType(DeviceVersion, ref tempDeviceType, ref tempReadersType);



                // Address, IP, port, protocol, version and reader type come from the caller or the
                // device. The network fields below are fixed values and are not read from the
                // hardware.
                DeviceTemp.DevID = DeviceAddress;
                DeviceTemp.DevIP = DevIP;
                DeviceTemp.DevType = tempDeviceType;
                DeviceTemp.DevDHCP = false;
                DeviceTemp.DevUseServer = false;
                DeviceTemp.DevPort = Port;
                DeviceTemp.DevGateWay = "0.0.0.0";
                DeviceTemp.DevSubNet = "0.0.0.0";
                DeviceTemp.DevServerIP = "0.0.0.0";
                DeviceTemp.DevSynctime = 0;
                // DevMAC is set to a fixed text and is not read from the device.
                DeviceTemp.DevMAC = "نا خوانا";
                DeviceTemp.DevFWver = DeviceVersion;
                // DevName is the reader enum member's name, for example EMonly or Unknown.
                DeviceTemp.DevName = tempReadersType.ToString();
                // Protocol 0 is shown as UDP and any other value as TCP.
                DeviceTemp.DevBoardVer = Protocol == 0 ? "UDP" : "TCP";
                DeviceTemp.DevKernel = "0";
                DeviceTemp.DevLang = 5;
                DeviceTemp.DevMaxConn = 1;
                DeviceTemp.DevAddress = DeviceAddress;

                // On success the list always holds exactly one entry.
                DeviceList.Add(DeviceTemp);


                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "SearchDevice", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Sends NewPassword to the device as its decimal text. For example, 4821 is sent as
        /// "4821".
        /// </summary>
        public bool ChangeDevicePassword(string DevIP, int DevPort, byte Protocol, byte DevAddress, int NewPassword)
        {
            try
            {
                GlobalVariabl.IsZ84DevicesBusy = true;
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.ChangeDevicePassword(DevIP, DevPort, Protocol, DevAddress, NewPassword.ToString(), ref Message))
                {
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeDevicePassword", null, Message, EventLogEntryType.Error);
                    return false;
                }
                GlobalVariabl.IsZ84DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeDevicePassword", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Makes the same SDK password call as ChangeDevicePassword, but it does not raise or lower
        /// the busy flag and it logs under a different name.
        /// </summary>
        public bool ChangeMenuPassword(string DevIP, int DevPort, byte Protocol, byte DevAddress, int newpass)
        {
            try
            {
                string Message = "";
                Z84Class Z84Con = new Z84Class();
                if (!Z84Con.ChangeDevicePassword(DevIP, DevPort, Protocol, DevAddress, newpass.ToString(), ref Message))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeMenuPassword", null, Message, EventLogEntryType.Error);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ChangeMenuPassword", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Lists the users stored on the device's fingerprint module. The device must first be
        /// switched into short mode so that the SFM calls can reach the sensor, and it is switched
        /// back before the method returns on every path that gets past activation. Each SFMuserInfo
        /// is converted to CommonUserProperties together with its comparison against the database.
        /// </summary>
        public bool GetUsersListFromDevice(string DevIP, int DevPort, byte Protocol, byte DevAddress, ref List<CommonUserProperties> ListOfUser)
        {
            try
            {
                ListOfUser = new List<CommonUserProperties>();
                bool BackConnectionstatus = false;


                string Message = "";
                Z84Class Z84Con = new Z84Class();
                // If short mode cannot be activated, the method stops before touching the sensor.
                // There is nothing to deactivate on this path.
                if (!Z84Con.ActiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ActiveShortMode", null, Message, EventLogEntryType.Error);
                    return false;
                }


                // Polls the sensor up to 10 times. A one-second sleep follows every failed
                // attempt, including the last, so a sensor that never answers costs about 10
                // seconds of sleeping plus the time of the attempts.
                for (int i = 0; i < 10; i++)
                {
                    Z84Class Z84ConTest = new Z84Class();
                    if (Z84ConTest.SFM_TestConnectionToSensor(DevIP, DevPort, Protocol, ref Message))
                    {
                        BackConnectionstatus = true;
                        break;
                    }
                    Thread.Sleep(1000);
                }
                if (BackConnectionstatus == false)
                {
                    Z84Class Z84CondeActive = new Z84Class();
                    // Deactivation is attempted but its result is not checked. It also writes into
                    // Message, so the logged text comes from this last call.
                    Z84CondeActive.DeactiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message);
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetUsersListFromDevice", null, Message, EventLogEntryType.Error);
                    return false;
                }
                else
                {
                    List<SFMuserInfo> UserList = new List<SFMuserInfo>();
                    Z84Class Z84ConGetUser = new Z84Class();
                    // A failed list read still switches short mode off before returning false.
                    if (!Z84ConGetUser.SFM_GetBasicUsersList(DevIP, DevPort, Protocol, ref UserList, ref Message))
                    {
                        Z84Class Z84CondeActive = new Z84Class();
                        Z84CondeActive.DeactiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message);
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetUsersListFromDevice", null, Message, EventLogEntryType.Error);
                        return false;
                    }
                    foreach (var item in UserList)
                    {
                        CommonUserProperties Temp = new CommonUserProperties();
                        // The conversion result is not checked. A user whose conversion failed is
                        // still added with whatever fields were set before the failure.
                        if (!ValidateZ84UserHDRToCommon(item, ref Temp))
                        {

                        }
                        ListOfUser.Add(Temp);
                    }
                    // Switching back to normal mode happens only after every user has been
                    // converted, because the conversion queries the database and not the device.
                    Z84Class Z84CondeActivexit = new Z84Class();
                    Z84CondeActivexit.DeactiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetUsersListFromDevice", ex, "Z84", EventLogEntryType.Error);
                return false;
            }



        }
        /// <summary>
        /// Imports the users the caller has checked from the device into the database, setting a
        /// per-user ResultCode on each CommonUserProperties in ListOfUser. For existing users,
        /// OverWrite decides between replacing the whole user and replacing only their Z84
        /// fingerprints. The overall ResultCode is 1000 once the loop finishes, even if some users
        /// failed, so callers must read each user's code. Progress is published through
        /// GlobalVariabl.LiveResult.
        /// </summary>
        public bool GetUsersFromDeviceAndSaveInDB(string DevIP, int DevPort, byte Protocol, byte DevAddress, string PartName, 
            ref List<CommonUserProperties> ListOfUser, ref ushort ResultCode)
        {
            try
            {
                // Progress and message are reset first, so a watching UI starts from zero for this
                // run.
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.LiveResult.Message = "";
                GlobalVariabl.IsZ84DevicesBusy = true;



                ResultCode = 0;
                bool BackConnectionstatus = false;

                string Message = "";
                Z84Class Z84Con = new Z84Class();
                // 527 means short mode could not be activated. No sensor polling is attempted
                // after that.
                if (!Z84Con.ActiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message))
                {
                    ResultCode = 527;
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ActiveShortMode", null, Message, EventLogEntryType.Error);
                    return false;
                }

                // This is the same 10-attempt, one-second sensor poll as GetUsersListFromDevice.
                for (int i = 0; i < 10; i++)
                {
                    Z84Class Z84ConTest = new Z84Class();
                    if (Z84ConTest.SFM_TestConnectionToSensor(DevIP, DevPort, Protocol, ref Message))
                    {
                        BackConnectionstatus = true;
                        break;
                    }
                    Thread.Sleep(1000);
                }

                // 523 means the sensor never answered. Short mode is switched off before
                // returning.
                if (BackConnectionstatus == false)
                {
                    Z84Class Z84CondeActive = new Z84Class();
                    Z84CondeActive.DeactiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message);
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetUsersListFromDevice", null, Message, EventLogEntryType.Error);
                    GlobalVariabl.IsZ84DevicesBusy = false;

                    ResultCode = 523;
                    return false;
                }

                List<SFMuserInfo> UserList = new List<SFMuserInfo>();
                int Counter = 0;

                // Builds the request list from the checked users only, each carrying just its
                // UserID. Progress counts every entry in ListOfUser, checked or not.
                foreach (var item in ListOfUser)
                {
                    Counter++;
                    GlobalVariabl.LiveResult.Progress = SomeUsefullFunctions.ProgressUnit(Counter, ListOfUser.Count);
                    SFMuserInfo UserTemp = new SFMuserInfo();
                    // Checked is cast straight to bool, so every entry is expected to have a value
                    // here.
                    if ((bool)item.Checked)
                    {
                        UserTemp.UserID = Convert.ToUInt32(item.UserID);
                        UserList.Add(UserTemp);
                    }
                }

                Counter = 0;
                GlobalVariabl.LiveResult.Progress = 0;
                Z84Class Z84ConGetUser = new Z84Class();
                // UserList goes in by ref holding only IDs, and the SDK fills in each user's
                // details. 484 means that fetch failed.
                if (!Z84ConGetUser.SFM_GetSomeUsersList(DevIP, DevPort, Protocol, ref UserList, ref Message))
                {
                    Z84Class Z84CondeActive = new Z84Class();
                    Z84CondeActive.DeactiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message);
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetUsersListFromDevice", null, Message, EventLogEntryType.Error);
                    GlobalVariabl.IsZ84DevicesBusy = false;
                    ResultCode = 484;
                    return false;
                }
                // Progress in this loop counts returned users against the full ListOfUser count.
                foreach (var item in UserList)
                {
                    Counter++;
                    GlobalVariabl.LiveResult.Progress = SomeUsefullFunctions.ProgressUnit(Counter, ListOfUser.Count);
                    // Returned users are matched back to the caller's list by UserID. With
                    // duplicate IDs, only the first matching entry receives the ResultCode.
                    CommonUserProperties CommonUser = ListOfUser.Find(x => x.UserID == item.UserID);
                    // Users that the device returns but that are not in the caller's list are
                    // skipped without a code.
                    if (CommonUser == null)
                    {
                        continue;
                    }
                    if ((bool)CommonUser.Checked)
                    {

                        DAL.SQLSelectt dbq = new DAL.SQLSelectt();

                        bool IsIDExixts = false;
                        // 499 means the existence check itself failed. The user is skipped and the
                        // rest still run.
                        if (!dbq.IsUserIDExists((ulong)item.UserID, ref IsIDExixts))
                        {
                            CommonUser.ResultCode = 499;
                            continue;
                        }
                        // There are three paths: an existing user with OverWrite, an existing user
                        // without it, and a new user.
                        if (IsIDExixts == true)
                        {
                            // Overwrite deletes the user row and then rebuilds it from the device
                            // data, fingerprints included.
                            if ((bool)CommonUser.OverWrite)
                            {
                                DAL.SQLDelete dblDelete = new DAL.SQLDelete();
                                // A failed delete records 45 and leaves that user as it was,
                                // because the insert branch is skipped.
                                if (!dblDelete.DeleteUserFromTblUsers((ulong)item.UserID, true))
                                {
                                    CommonUser.ResultCode = 45;
                                }
                                else
                                {
                                    // Conversion also compares against the database. After the
                                    // delete, the user is normally no longer there, so the
                                    // comparison finds no row.
                                    CommonUserProperties Temp = new CommonUserProperties();
                                    if (!ValidateZ84UserHDRToCommon(item, ref Temp))
                                    {
                                        CommonUser.ResultCode = 522;
                                        continue;
                                    }
                                    // A non-empty PartName overrides the empty department set by
                                    // the conversion.
                                    if (!string.IsNullOrEmpty(PartName))
                                        Temp.department = PartName;

                                    DAL.SQLInsertt IDQ = new DAL.SQLInsertt();
                                    // The trailing true and the fixed 0 are passed to the insert
                                    // unchanged. A failed insert records 81 and skips that user's
                                    // fingerprints.
                                    if (!IDQ.InsertIntoTblUsersCommonData(
                                        Temp.UserID,
                                        0,
                                        Temp.FP7000card,
                                        Temp.department,
                                        Temp.name,
                                        Temp.adminLevel,
                                        Temp.securityLevel,
                                        Temp.accessGroupMask,
                                        Temp.authMode,
                                        Temp.bypassCard,
                                        Temp.disabled,
                                        (ulong)Temp.CardcustomID,
                                        Temp.startDateTime,
                                        Temp.expireDateTime,
                                        Temp.password,
                                        Temp.PasswordFaceST,
                                        Temp.headerVersion,
                                        Temp.reserved,
                                        Temp.authLimitCount,
                                        Temp.DuressMask,
                                        Temp.statusMask,
                                        Temp.timedAntiPassback,
                                        Temp.CardversionOrVersion,
                                        Temp.CommandCardFlag_BLN,
                                        Temp.CardFlag_BLN,
                                        Temp.OPmode_BLN,
                                        Temp.Dualmode_BLN,
                                        Temp.Reserved2,
                                        Temp.Reserved1,
                                        Temp.FingerID_Toosun,
                                        Temp.AccessRelay_Toosun,
                                        true))
                                    {
                                        CommonUser.ResultCode = 81;
                                        continue;
                                    }


                                    // Each finger uses two entries of TemplateList, the normal
                                    // template at index 2i and the duress template at 2i+1. For
                                    // example, NumOfFinger 2 reads entries 0 and 1 for finger 1
                                    // and entries 2 and 3 for finger 2. Finger numbers in the
                                    // database start at 1.
                                    for (int i = 0; i < item.NumOfFinger; i++)
                                    {
                                        byte[] FingerData = new byte[384];
                                        // Only the first 384 bytes of each entry are copied. An
                                        // entry shorter than that makes Array.Copy throw, which
                                        // ends the whole import through the catch.
                                        Array.Copy(item.TemplateList[(i * 2)], 0, FingerData, 0, 384);
                                        // GetFingerCheckSum's result is passed below as the
                                        // template size argument for each half.
                                        int FingerTemplateSize = SomeUsefullFunctions.GetFingerCheckSum(FingerData);
                                        byte[] FingerDataDuress = new byte[384];
                                        Array.Copy(item.TemplateList[(i * 2) + 1], 0, FingerDataDuress, 0, 384);
                                        int FingerDuressTemplateSize = SomeUsefullFunctions.GetFingerCheckSum(FingerDataDuress);
                                        // The stored blob is 768 bytes: the normal template in
                                        // bytes 0 to 383 and the duress template in bytes 384 to
                                        // 767.
                                        byte[] FingerTemplate = new byte[384 * 2];

                                        Array.Copy(FingerData, 0, FingerTemplate, 0, 384);
                                        Array.Copy(FingerDataDuress, 0, FingerTemplate, 384, 384);
                                        DAL.SQLInsertt dBq = new DAL.SQLInsertt();
                                        // The insert's return value is not checked, so a failed
                                        // finger insert still leads to ResultCode 1000 for the
                                        // user.
                                        dBq.InsertUserFingersIntoDB((ulong)item.UserID, i + 1, FingerTemplate, FingerTemplateSize, 0, 0, 0, 111,
                                             FingerDuressTemplateSize, Enums.UserBioMetricFlag.Z84, (ushort)0, (ushort)0);

                                    }
                                    // 1000 marks the user as fully imported.
                                    CommonUser.ResultCode = 1000;

                                }

                            }
                            else
                            {
                                // Without OverWrite the user row is kept, and only the user's Z84
                                // biometric rows are deleted and then rewritten from the device.
                                DAL.SQLDelete dblDelete = new DAL.SQLDelete();
                                if (!dblDelete.DeleteBioMetricDataOfUser((ulong)item.UserID, (int)Enums.UserBioMetricFlag.Z84))
                                {
                                    // 501 means the old biometric rows could not be removed. No
                                    // new fingers are written for that user.
                                    CommonUser.ResultCode = 501;
                                }
                                else
                                {

                                    // This uses the same 768-byte normal-plus-duress packing as
                                    // the overwrite path.
                                    for (int i = 0; i < item.NumOfFinger; i++)
                                    {
                                        byte[] FingerData = new byte[384];
                                        Array.Copy(item.TemplateList[(i * 2)], 0, FingerData, 0, 384);
                                        int FingerTemplateSize = SomeUsefullFunctions.GetFingerCheckSum(FingerData);
                                        byte[] FingerDataDuress = new byte[384];
                                        Array.Copy(item.TemplateList[(i * 2) + 1], 0, FingerDataDuress, 0, 384);
                                        int FingerDuressTemplateSize = SomeUsefullFunctions.GetFingerCheckSum(FingerDataDuress);
                                        byte[] FingerTemplate = new byte[384 * 2];

                                        Array.Copy(FingerData, 0, FingerTemplate, 0, 384);
                                        Array.Copy(FingerDataDuress, 0, FingerTemplate, 384, 384);
                                        DAL.SQLInsertt dBq = new DAL.SQLInsertt();
                                        dBq.InsertUserFingersIntoDB((ulong)item.UserID, i + 1, FingerTemplate, FingerTemplateSize, 0, 0, 0, 111,
                                             FingerDuressTemplateSize, Enums.UserBioMetricFlag.Z84, (ushort)0, (ushort)0);

                                    }
                                    CommonUser.ResultCode = 1000;

                                }
                            }
                        }
                        else
                        {
                            // A user not yet in the database gets a user row built by the
                            // conversion and then its fingers. It uses the same codes: 522 for
                            // conversion, 81 for insert and 1000 for success.
                            CommonUserProperties Temp = new CommonUserProperties();
                            if (!ValidateZ84UserHDRToCommon(item, ref Temp))
                            {
                                CommonUser.ResultCode = 522;
                                continue;
                            }
                            if (!string.IsNullOrEmpty(PartName))
                                Temp.department = PartName;
                            DAL.SQLInsertt IDQ = new DAL.SQLInsertt();
                            if (!IDQ.InsertIntoTblUsersCommonData(
                                Temp.UserID,
                                0,
                                Temp.FP7000card,
                                Temp.department,
                                Temp.name,
                                Temp.adminLevel,
                                Temp.securityLevel,
                                Temp.accessGroupMask,
                                Temp.authMode,
                                Temp.bypassCard,
                                Temp.disabled,
                                (ulong)Temp.CardcustomID,
                                Temp.startDateTime,
                                Temp.expireDateTime,
                                Temp.password,
                                Temp.PasswordFaceST,
                                Temp.headerVersion,
                                Temp.reserved,
                                Temp.authLimitCount,
                                Temp.DuressMask,
                                Temp.statusMask,
                                Temp.timedAntiPassback,
                                Temp.CardversionOrVersion,
                                Temp.CommandCardFlag_BLN,
                                Temp.CardFlag_BLN,
                                Temp.OPmode_BLN,
                                Temp.Dualmode_BLN,
                                Temp.Reserved2,
                                Temp.Reserved1,
                                Temp.FingerID_Toosun,
                                Temp.AccessRelay_Toosun,
                                true))
                            {
                                CommonUser.ResultCode = 81;
                                continue;
                            }
                            // This uses the same finger packing as the two paths above.
                            for (int i = 0; i < item.NumOfFinger; i++)
                            {
                                byte[] FingerData = new byte[384];
                                Array.Copy(item.TemplateList[(i * 2)], 0, FingerData, 0, 384);
                                int FingerTemplateSize = SomeUsefullFunctions.GetFingerCheckSum(FingerData);
                                byte[] FingerDataDuress = new byte[384];
                                Array.Copy(item.TemplateList[(i * 2) + 1], 0, FingerDataDuress, 0, 384);
                                int FingerDuressTemplateSize = SomeUsefullFunctions.GetFingerCheckSum(FingerDataDuress);
                                byte[] FingerTemplate = new byte[384 * 2];

                                Array.Copy(FingerData, 0, FingerTemplate, 0, 384);
                                Array.Copy(FingerDataDuress, 0, FingerTemplate, 384, 384);
                                DAL.SQLInsertt dBq = new DAL.SQLInsertt();
                                dBq.InsertUserFingersIntoDB((ulong)item.UserID, i + 1, FingerTemplate, FingerTemplateSize, 0, 0, 0, 111,
                                     FingerDuressTemplateSize, Enums.UserBioMetricFlag.Z84, (ushort)0, (ushort)0);

                            }
                            CommonUser.ResultCode = 1000;
                        }
                    }
                }

                // Short mode is switched off once, after all users are processed, because the loop
                // above works only against the database.
                Z84Class Z84CondeActivexit = new Z84Class();
                Z84CondeActivexit.DeactiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message);
                GlobalVariabl.IsZ84DevicesBusy = false;

                // This is set even when individual users carry failure codes.
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                // On an exception the code still tries to leave short mode and lower the busy
                // flag. ResultCode keeps whatever value it had reached, starting from 0.
                string Message = "";
                Z84Class Z84CondeActivexit = new Z84Class();
                Z84CondeActivexit.DeactiveShortMode(DevIP, DevPort, Protocol, DevAddress, ref Message);
                GlobalVariabl.IsZ84DevicesBusy = false;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "GetUsersListFromDevice", ex, "Z84", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // The finally block runs on every exit, including early returns and the catch.
                try
                {
                    // A background thread marks the cached user grid as out of date so it is
                    // reloaded. Any failure to start the thread is swallowed so that it cannot
                    // change the method's result.
                    new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        DAL.SQLSelectt.IsUIuserGridViewValid = false;
                    }).Start();
                }
                catch (Exception)
                {

                }
            }

        }
        /// <summary>
        /// Builds a CommonUserProperties record from a Z84 user header, filling most fields with
        /// fixed defaults. It then compares the user with the database and sets StatusInDataBase: 0
        /// when no row exists, 1 when a row matches, and 3 when the admin level or finger count
        /// differs. It returns false if the biometric lookup fails or anything throws.
        /// </summary>
        private bool ValidateZ84UserHDRToCommon(SFMuserInfo Z84UserHDR, ref CommonUserProperties CommonStructure)
        {
            try
            {
                // UserID is the only identity field taken from the device header. It is also
                // copied into FingerID_Toosun below.
                CommonStructure.UserID = (ulong)Z84UserHDR.UserID;
                UInt32[] reseverd2 = new UInt32[15];
                Array.Clear(reseverd2, 0, 15);
                // Builds "0" and then appends ",0" fourteen times, giving fifteen comma-separated
                // zeros.
                string Tempreseverd2 = "0";
                for (int i = 1; i <= 14; i++)
                {
                    Tempreseverd2 += "," + reseverd2[i];
                }
                CommonStructure.Reserved2 = Tempreseverd2;
                // Reserved1 is a 2-byte zero array.
                byte[] reserve1 = new byte[2];
                Array.Clear(reserve1, 0, 2);
                CommonStructure.Reserved1 = reserve1;
                // Appends ",0" for i from 2 to 10, which is nine times, so the string starts with
                // a comma and holds nine zeros.
                string tempreserve = "";
                for (int i = 2; i <= 10; i++)
                {
                    tempreserve += ",0";
                }
                CommonStructure.reserved = tempreserve;
                EncryptionLayer.Encryption ENC = new EncryptionLayer.Encryption();
                // The password field holds the encrypted form of an empty string.
                CommonStructure.password = ENC.AES_Encrypt("");
                // FingerType gets 10 zero bytes.
                byte[] NumOfUpdatedFace = new byte[10];
                Array.Clear(NumOfUpdatedFace, 0, 10);
                CommonStructure.FingerType = NumOfUpdatedFace;
                CommonStructure.name = "";
                // Fresh byte arrays are zero-filled by the runtime, so PasswordFaceST is 32 zero
                // bytes.
                CommonStructure.PasswordFaceST = new byte[32];
                CommonStructure.FP7000card = "";
                CommonStructure.FingerID_Toosun = (ulong)Z84UserHDR.UserID;
                CommonStructure.expireDateTime = 0;
                byte[] DuressMask = new byte[10];
                Array.Clear(DuressMask, 0, 10);
                CommonStructure.DuressMask = DuressMask;
                string tempdep = "";
                CommonStructure.department = tempdep;
                CommonStructure.authMode = 0;
                // The boolean admin flag becomes 1 or 0, and this value is compared with the
                // database AdminLevel below.
                CommonStructure.adminLevel = (byte)(Z84UserHDR.AdminLevel ? 1 : 0);
                CommonStructure.AccessRelay_Toosun = 1;
                // Face counts are zeroed because a Z84 user header carries only fingerprints.
                CommonStructure.NumOfFace = new ushort[] { 0, 0, 0, 0, 0 };
                CommonStructure.NumOfFaceType = 0;
                CommonStructure.NumOfUpdatedFace = new ushort[5];
                // NumOfFinger is copied from the header and later compared with the fingerprints
                // stored in the database.
                CommonStructure.NumOfFinger = (ushort)Z84UserHDR.NumOfFinger;
                DAL.SQLSelectt SQL = new DAL.SQLSelectt();
                DataTable dt = new DataTable();
                // The return value of this lookup is not checked; the code goes straight to the
                // row count of dt.
                SQL.GetUserPropertiesFromTblUsers((ulong)Z84UserHDR.UserID, ref dt);
                // No row means the user is new to the database, giving status 0.
                if (dt.Rows.Count == 0)
                {
                    CommonStructure.StatusInDataBase = 0;
                }
                else
                {
                    // Each row first sets status 1. A difference found later in the same row
                    // raises it to 3.
                    foreach (DataRow item in dt.Rows)
                    {
                        CommonStructure.StatusInDataBase = 1;
                        // AdminLevel is read with Convert.ToByte, so a DBNull value in that column
                        // throws and ends in the catch.
                        if (!(Convert.ToByte(item["AdminLevel"]) == CommonStructure.adminLevel))
                        {
                            CommonStructure.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            CommonStructure.StatusInDataBase = 3;
                        }
                        DAL.SQLSelectt SQLb = new DAL.SQLSelectt();
                        UserBiometricData BMD = new UserBiometricData();
                        // If the stored biometric data cannot be read, the conversion fails, and
                        // callers treat that as code 522.
                        if (!SQLb.GetBioMetricDataOfOneUserFromDB((ulong)Z84UserHDR.UserID, 1, ref BMD))
                        {
                            return false;
                        }
                        // For example, a device header with 2 fingers against 3 FP7000Finger
                        // entries in the database sets NumOfFingersIsDiff and status 3.
                        if (!(Z84UserHDR.NumOfFinger == Convert.ToUInt16(BMD.Infos.FP7000Finger.Count)))
                        {
                            CommonStructure.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                            CommonStructure.StatusInDataBase = 3;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "ValidateZ84UserHDRToCommon", ex, "Z84", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Maps a firmware version string to a device type and a reader type by case-sensitive
        /// substring tests in a fixed order, stopping at the first match. Order matters because
        /// several markers contain others. For example, "BF2GRE" also contains "F2GRE", so the
        /// longer marker has to be tested first. An unmatched string still returns true with
        /// DeviceIsBusy and Unknown, while a null string throws and returns false.
        /// </summary>
        public bool FindDeviceType(string DeviceVersion, ref Enums.DeviceType DeviceType, ref DeviceReadersType DeviceReadersType)
        {
            try
            {
                // These defaults are set before any test, so a caller sees DeviceIsBusy and
                // Unknown when nothing matches or when an exception occurs.
                DeviceType = Enums.DeviceType.DeviceIsBusy;
                DeviceReadersType = DeviceReadersType.Unknown;
                // This is the barcode-only marker.
                if (DeviceVersion.Contains("BGRE"))
                {
                    DeviceType = Enums.DeviceType.Fingerprint;
                    DeviceReadersType = DeviceReadersType.BarcodeOnly;
                    return true;
                }
                // This must stay above the F2GRE test, because any string containing BF2GRE also
                // contains F2GRE.
                if (DeviceVersion.Contains("BF2GRE"))
                {
                    DeviceType = Enums.DeviceType.FingerprintPlus;
                    DeviceReadersType = DeviceReadersType.Barcode_FingerPrint;
                    return true;
                }
                // This must also come before F2GRE, which it contains.
                if (DeviceVersion.Contains("GF2GRE"))
                {
                    DeviceType = Enums.DeviceType.FingerprintPlus;
                    DeviceReadersType = DeviceReadersType.EMcard_FingerPrint;
                    return true;
                }
                // Plain F2GRE is the fingerprint-only case that remains once the prefixed forms
                // above have been ruled out.
                if (DeviceVersion.Contains("F2GRE"))
                {
                    DeviceType = Enums.DeviceType.FingerprintPlus;
                    DeviceReadersType = DeviceReadersType.FingerPrintOnly;
                    return true;
                }
                // The trailing space is part of the marker, so F2GR followed by another character
                // does not match here.
                if (DeviceVersion.Contains("F2GR "))
                {
                    DeviceType = Enums.DeviceType.FingerprintPlus;
                    DeviceReadersType = DeviceReadersType.FingerPrintOnly;
                    return true;
                }
                // F2GGRE does not contain F2GRE, so its position after that test is harmless.
                if (DeviceVersion.Contains("F2GGRE"))
                {
                    DeviceType = Enums.DeviceType.FingerprintPlus;
                    DeviceReadersType = DeviceReadersType.EMcard_FingerPrint;
                    return true;
                }
                // BGGRE has to come before the GGR test below, which would also match it.
                if (DeviceVersion.Contains("BGGRE"))
                {
                    DeviceType = Enums.DeviceType.Fingerprint;
                    DeviceReadersType = DeviceReadersType.EM_Mifare;
                    return true;
                }
                // The single | evaluates both Contains calls. Any string with -GGRE also contains
                // GGR, so the second test alone decides the outcome.
                if (DeviceVersion.Contains("-GGRE") | DeviceVersion.Contains("GGR"))
                {
                    DeviceType = Enums.DeviceType.Fingerprint;
                    DeviceReadersType = DeviceReadersType.EMonly;
                    return true;
                }
                // GF2IGRE must come before the IGRE test, which it contains.
                if (DeviceVersion.Contains("GF2IGRE"))
                {
                    DeviceType = Enums.DeviceType.FingerprintPlus;
                    DeviceReadersType = DeviceReadersType.Mifare_FingerPrint;
                    return true;
                }
                if (DeviceVersion.Contains("IGRE"))
                {
                    DeviceType = Enums.DeviceType.Fingerprint;
                    DeviceReadersType = DeviceReadersType.MifareOnly;
                    return true;
                }
                // If no marker matches, the result is DeviceIsBusy with Unknown, and the return
                // value is still true.
                DeviceType = Enums.DeviceType.DeviceIsBusy;
                DeviceReadersType = DeviceReadersType.Unknown;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Device, "FindDeviceType", ex, "", EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Reader hardware combinations that FindDeviceType assigns from the version text.
        /// SearchDevice uses the member name as DevName, and Unknown is the fallback when nothing
        /// matches.
        /// </summary>
        public enum DeviceReadersType
        {
            BarcodeOnly,
            Barcode_FingerPrint,
            FingerPrintOnly,
            EMcard_FingerPrint,
            EMonly,
            MifareOnly,
            Mifare_FingerPrint,
            EM_Mifare,
            Unknown
        }



    }
}
