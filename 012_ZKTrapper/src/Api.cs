/*
 * Wraps a zkemkeeper SDK device object in blocking calls that read and change a networked
 * attendance terminal: basic and advanced settings, clock, power, logs and users. Most public
 * methods start a new thread that runs a private worker with the same name (GetDateTime2 for the
 * daylight overload), then join it at once, so the caller still waits for the result. Most device
 * workers keep a fixed order: set the comm password, call Connect_Net, disable the device, do the
 * work, and in finally re-enable it and disconnect. Results come back through the instance fields
 * ending in _g. Success is recognised only by comparing ResultMessage_g with the exact literal the
 * worker sets as its last step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using ZKTrapper.CommonEnums;
using ZKTrapper.Model;

namespace ZKTrapper
{
    /// <summary>
    /// One instance holds the result fields for one operation at a time. Every worker resets and
    /// then fills the same fields, and its wrapper reads them right after Join. Two operations
    /// running at once on one instance would mix their messages, exceptions and data, so calls on
    /// the same instance must not overlap.
    /// </summary>
    public class Api
    {
        /// <summary>
        /// Receives SDK error codes in the failure branches that do not copy the code into
        /// ResultMessage_g, such as a failed clock read in GetBasicInfo or a failed PlayVoice. The
        /// log and delete workers turn it into message text. No public method returns the number
        /// itself.
        /// </summary>
        private int idwErrorCode;
        /// <summary>
        /// Settings built by GetBasicInfo or GetAdvancedInfo. Each of those workers replaces this
        /// with a new object first, so nothing from an earlier call carries into the next result.
        /// </summary>
        private DeviceSettings deviceSettings_g;
        /// <summary>
        /// Worker exception, reset to a new empty Exception at the start of each worker. A caller
        /// that gets false together with this plain instance knows the failure came from an SDK
        /// return code or a check, not from a thrown exception.
        /// </summary>
        private Exception exception_g;
        /// <summary>
        /// Status text set by the worker. It is empty at the start, holds an SDK error code or
        /// message on failure, and is set to one exact success literal as the last step on success.
        /// Wrappers compare it with that literal, so the two strings must be changed together.
        /// </summary>
        private string ResultMessage_g;
        /// <summary>
        /// Device clock read by the GetDateTime workers. It is reset to default(DateTime) before
        /// each read.
        /// </summary>
        private DateTime dateTime_g;
        /// <summary>
        /// Daylight flag read by GetDateTime2; it is copied out only when that worker succeeds.
        /// </summary>
        private bool IsDaylight_g;
        /// <summary>
        /// Date-format value read by GetDateTime2 from info index 34; it is copied out only on
        /// success.
        /// </summary>
        private Enums.DateTimeFormat dateTimeFormat_g;
        /// <summary>
        /// Attendance records gathered by ReadNewLogs and RecoverLogs, sorted by time before the
        /// wrapper hands the list to the caller.
        /// </summary>
        private List<Log> Logs_g;
        /// <summary>
        /// User list for the user-management workers. The readers fill it. For SetUsersToDevice it
        /// is set to the caller's list before the worker starts, so the worker can read it and
        /// update its counts in place.
        /// </summary>
        private List<UserInfo> userInfos_g;

        /// <summary>
        /// A single SDK object kept for the life of the instance and used by every user-management
        /// worker; the other workers each create their own. Each user worker disconnects it in
        /// finally, so the next call can connect it again.
        /// </summary>
        private zkemkeeper.CZKEMClass sharedDevice = new zkemkeeper.CZKEMClass();

        public Api()
        {
        }

        #region Basic Info

        /// <summary>
        /// Runs the basic-info worker on a new thread and waits for it. deviceSettings is replaced
        /// only on success and otherwise keeps what the caller passed in. On failure, ResultMessage
        /// carries the SDK error code, a validation message or a stack trace. When nothing was
        /// thrown, exception is a new empty Exception rather than null, so callers must test the
        /// return value, not the exception.
        /// </summary>
        public bool GetBasicInfo(int DevID, string ip, int port, int key, ref DeviceSettings deviceSettings, out Exception exception, ref string ResultMessage, bool SetDefaultKeySettings = false)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                // The lambda captures the arguments. Join makes the caller block until the worker
                // has written the _g fields, and those writes are visible here once Join returns.
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    GetBasicInfo(DevID, ip, port, key, SetDefaultKeySettings);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                // Success depends on the exact text the worker sets as its last step. Any other
                // text, including an empty string, means failure.
                if (ResultMessage_g == "Get BasicInfo OK")
                {
                    deviceSettings = deviceSettings_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Collects identity, versions, counts, device type and clock into deviceSettings_g, and
        /// can also program six shortcut keys. It returns early with a message when the connection
        /// fails or the device's own number does not match DevID. The wrapper reads the result
        /// fields, not this return value.
        /// </summary>
        private bool GetBasicInfo(int DevID, string ip, int port, int key, bool SetDefaultKeySettings)
        {
            // A fresh SDK object for each call, so this worker never touches the shared object the
            // user workers use.
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                deviceSettings_g = new DeviceSettings();
                string firmware = "";
                string mac = "";
                string platform = "";
                string serialNumber = "";
                string productTime = "";
                string option = "";
                int errorCode = 0;

                // Set before Connect_Net so the connection is made with this password.
                device.SetCommPassword(Convert.ToInt32(key));
                // On this path the device was never disabled, yet finally still calls EnableDevice
                // and Disconnect and swallows any exception they throw. The numeric error code
                // becomes the message as text; for example, a code of -7 gives "-7".
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                // From here on, the device stays disabled until finally re-enables it, whichever
                // way the method exits.
                device.EnableDevice(DevID, false);

                int machineNumber = -1;
                // The value read for info index 2 must equal DevID, or the worker stops with
                // "Device ID is Not Valid". machineNumber starts at -1, so a read that leaves it
                // untouched also fails this check.
                device.GetDeviceInfo(DevID, 2, ref machineNumber);
                if (machineNumber != DevID)
                {
                    ResultMessage_g = "Device ID is Not Valid";
                    return false;
                }
                deviceSettings_g.DevID = DevID;

                // Both version options are read into the same string variable, one after the
                // other, and each is copied into settings before the next read.
                device.GetSysOption(DevID, "~ZKFPVersion", out option);
                deviceSettings_g.fpVer = option;
                device.GetSysOption(DevID, "ZKFaceVersion", out option);
                deviceSettings_g.faceVer = option;
                // The producer is a fixed string, not a value read from the device.
                deviceSettings_g.Producer = "ZKTeco";
                device.GetDeviceMAC(DevID, ref mac);
                deviceSettings_g.mac = mac;
                device.GetFirmwareVersion(DevID, ref firmware);
                deviceSettings_g.fw = firmware;
                device.GetPlatform(DevID, ref platform);
                deviceSettings_g.platform = platform;
                // devName gets the platform string; there is no separate name read.
                deviceSettings_g.devName = platform;
                device.GetSerialNumber(DevID, out serialNumber);
                deviceSettings_g.sn = serialNumber;
                device.GetDeviceStrInfo(DevID, 1, out productTime);
                deviceSettings_g.productTime = productTime;
                deviceSettings_g.ip = ip;
                deviceSettings_g.port = port;

                int adminCount = 0;
                int userCount = 0;
                int fpCount = 0;
                int recordCount = 0;
                int pwdCount = 0;
                int oplogCount = 0;
                int faceCount = 0;
                // Each status index is read into its own counter and stored at once. The value
                // read as adminCount is stored in maxAdminCount.
                device.GetDeviceStatus(DevID, 2, ref userCount);
                deviceSettings_g.userCount = userCount;
                device.GetDeviceStatus(DevID, 1, ref adminCount);
                deviceSettings_g.maxAdminCount = adminCount;
                device.GetDeviceStatus(DevID, 3, ref fpCount);
                deviceSettings_g.fpCount = fpCount;
                device.GetDeviceStatus(DevID, 4, ref pwdCount);
                deviceSettings_g.pwdCount = pwdCount;
                device.GetDeviceStatus(DevID, 5, ref oplogCount);
                deviceSettings_g.oplogCount = oplogCount;
                device.GetDeviceStatus(DevID, 6, ref recordCount);
                deviceSettings_g.recordCount = recordCount;
                device.GetDeviceStatus(DevID, 21, ref faceCount);
                deviceSettings_g.faceCount = faceCount;

                int faceFunction = 0;
                // Only TFT machines are classified. For them the platform is read again, and a
                // platform containing "ZMM" or "ZEM" wins over the face check, so such a device is
                // ZMM even when info 75 returns 1. A TFT device without either text and with info
                // 75 equal to 1 is Iface. Every other case, including every non-TFT device, is
                // unknown.
                if (device.IsTFTMachine(DevID))
                {
                    device.GetDeviceInfo(DevID, 75, ref faceFunction);
                    device.GetPlatform(DevID, ref platform);
                    if (platform.Contains("ZMM") || platform.Contains("ZEM"))
                        deviceSettings_g.DeviceType = Enums.DeviceType.ZMM;
                    else if (faceFunction == 1)
                        deviceSettings_g.DeviceType = Enums.DeviceType.Iface;
                    else
                        deviceSettings_g.DeviceType = Enums.DeviceType.unknown;
                }
                else
                {
                    deviceSettings_g.DeviceType = Enums.DeviceType.unknown;
                }

                int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                // If the clock cannot be read, the worker returns false with ResultMessage_g still
                // empty and the code only in idwErrorCode, so the caller receives an empty
                // message. The DateTime constructor below throws for out-of-range parts such as a
                // month of 0; the catch stores that exception and uses its stack trace as the
                // message.
                if (!device.GetDeviceTime(DevID, ref year, ref month, ref day, ref hour, ref minute, ref second))
                {
                    device.GetLastError(ref idwErrorCode);
                    return false;
                }
                deviceSettings_g.datetime = new DateTime(year, month, day, hour, minute, second);

                // Key setup runs only when requested and only after everything else has been read,
                // so a failure before this point leaves the keys unchanged.
                if (SetDefaultKeySettings)
                {
                    // keyId runs from 1 to 6. Keys 1 to 4 get state numbers 100 to 103 with the
                    // labels UP, DOWN, LEFT and RIGHT. Keys 5 and 6, labelled ESC and OK, are set
                    // to "undefine" with zero state values. SetShortkey's return value is not
                    // checked, so a key that fails to set does not change the result.
                    for (int keyId = 1; keyId < 7; keyId++)
                    {
                        // The same seven-part schedule string is passed for every key.
                        string autoChangeTimes = "2400;2400;2400;2400;2400;2400;2400";
                        switch (keyId)
                        {
                            case 1:
                                device.SetShortkey(DevID, keyId, "up", "state100", 1, 100, "state100", "UP", 1, autoChangeTimes);
                                break;
                            case 2:
                                device.SetShortkey(DevID, keyId, "down", "state101", 1, 101, "state101", "DOWN", 1, autoChangeTimes);
                                break;
                            case 3:
                                device.SetShortkey(DevID, keyId, "left", "state102", 1, 102, "state102", "LEFT", 1, autoChangeTimes);
                                break;
                            case 4:
                                device.SetShortkey(DevID, keyId, "right", "state103", 1, 103, "state103", "RIGHT", 1, autoChangeTimes);
                                break;
                            case 5:
                                device.SetShortkey(DevID, keyId, "esc", "undefine", 0, 0, "", "ESC", 0, autoChangeTimes);
                                break;
                            case 6:
                                device.SetShortkey(DevID, keyId, "ok", "undefine", 0, 0, "", "OK", 0, autoChangeTimes);
                                break;
                        }
                    }
                }

                // Reached only when every step above has passed; the wrapper checks for this exact
                // text.
                ResultMessage_g = "Get BasicInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                // The stack trace becomes the result message, not ex.Message, and the exception
                // itself goes to exception_g.
                ResultMessage_g = ex.StackTrace.ToString();
                exception_g = ex;
                return false;
            }
            finally
            {
                // Cleanup runs on every exit, including the early returns. It is wrapped in its
                // own try so that an exception while re-enabling or disconnecting cannot replace
                // the result already stored.
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Date Time

        /// <summary>
        /// Reads the device clock. dateTime changes only on success; on failure it keeps the
        /// caller's value and ResultMessage holds the SDK error code as text.
        /// </summary>
        public bool GetDateTime(int DevID, string ip, int port, int key, ref DateTime dateTime, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    GetDateTime(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "Get DateTime OK")
                {
                    dateTime = dateTime_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker that reads only the clock. dateTime_g is reset to default(DateTime) first, so a
        /// failed call never leaves the previous call's time in the field.
        /// </summary>
        private bool GetDateTime(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                dateTime_g = default(DateTime);
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                // A failed read is reported as the SDK error code in ResultMessage_g, whereas
                // GetBasicInfo keeps that code only in idwErrorCode.
                if (!device.GetDeviceTime(DevID, ref year, ref month, ref day, ref hour, ref minute, ref second))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                // The six parts are combined without a time zone, so the DateTime has Kind
                // Unspecified and shows the device's own clock. Parts outside DateTime's ranges
                // throw, and the catch reports that through exception_g with an empty message.
                dateTime_g = new DateTime(year, month, day, hour, minute, second);
                ResultMessage_g = "Get DateTime OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Overload that also returns the daylight flag and the date format. It runs GetDateTime2
        /// and copies all three values only when the message equals "Get DateTime2 OK".
        /// </summary>
        public bool GetDateTime(int DevID, string ip, int port, int key, ref DateTime dateTime, ref bool IsDaylight, ref Enums.DateTimeFormat dateTimeFormat, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    GetDateTime2(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "Get DateTime2 OK")
                {
                    dateTime = dateTime_g;
                    IsDaylight = IsDaylight_g;
                    dateTimeFormat = dateTimeFormat_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Reads the clock as GetDateTime does, then the daylight setting and the date-format
        /// index.
        /// </summary>
        private bool GetDateTime2(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                dateTime_g = default(DateTime);
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                if (!device.GetDeviceTime(DevID, ref year, ref month, ref day, ref hour, ref minute, ref second))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                dateTime_g = new DateTime(year, month, day, hour, minute, second);

                int value = 0;
                string daylightStart = "";
                string daylightEnd = "";
                // The daylight start and end strings are read but not returned. Only whether the
                // flag is non-zero reaches the caller: 0 gives false, and 1 gives true.
                device.GetDaylight(DevID, ref value, ref daylightStart, ref daylightEnd);
                IsDaylight_g = value != 0;
                // value is reused for info index 34. The cast to Enums.DateTimeFormat does not
                // check the range, so a number with no matching member is kept as that number.
                device.GetDeviceInfo(DevID, 34, ref value);
                dateTimeFormat_g = (Enums.DateTimeFormat)value;

                ResultMessage_g = "Get DateTime2 OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes dateTime to the device clock. Success is reported by the literal "Set DateTime
        /// OK".
        /// </summary>
        public bool SetDateTime(int DevID, string ip, int port, int key, DateTime dateTime, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    SetDateTime(DevID, ip, port, key, dateTime);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "Set DateTime OK")
                {
                    dateTime = dateTime_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker for the plain clock write; it sends the parts of dateTime through SetDeviceTime2.
        /// </summary>
        private bool SetDateTime(int DevID, string ip, int port, int key, DateTime dateTime)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                // Only Year through Second are sent, so any fraction of a second is dropped; for
                // example, 08:30:15.900 is written as 08:30:15.
                if (!device.SetDeviceTime2(DevID, dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                ResultMessage_g = "Set DateTime OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Overload that also writes the date format and the daylight on/off flag. It uses the same
        /// success literal, "Set DateTime OK", as the plain overload.
        /// </summary>
        public bool SetDateTime(int DevID, string ip, int port, int key, DateTime dateTime, bool IsDaylight, Enums.DateTimeFormat dateTimeFormat, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    SetDateTime(DevID, ip, port, key, dateTime, IsDaylight, dateTimeFormat);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "Set DateTime OK")
                {
                    dateTime = dateTime_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// The clock is written first. If that write fails, the worker returns before touching the
        /// format or daylight settings.
        /// </summary>
        private bool SetDateTime(int DevID, string ip, int port, int key, DateTime dateTime, bool IsDaylight, Enums.DateTimeFormat dateTimeFormat)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                if (!device.SetDeviceTime2(DevID, dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                // The format goes to info index 34, the index GetDateTime2 and GetAdvancedInfo
                // read it from. Its return value is not checked.
                device.SetDeviceInfo(DevID, 34, (int)dateTimeFormat);

                int daylight = 0;
                string daylightStart = "";
                string daylightEnd = "";
                // The current daylight start and end are read and written back unchanged with the
                // new flag, so only the on/off state changes; the old flag read into daylight is
                // not used. IsDaylight true sends 1, false sends 0.
                device.GetDaylight(DevID, ref daylight, ref daylightStart, ref daylightEnd);
                device.SetDaylight(DevID, IsDaylight ? 1 : 0, daylightStart, daylightEnd);

                ResultMessage_g = "Set DateTime OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Asks the device to set its clock without passing any time value in. The success text is
        /// "sync DateTime OK" with a lower-case s, and the wrapper must match it exactly.
        /// </summary>
        public bool SyncTime(int DevID, string ip, int port, int key, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    SyncTime(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "sync DateTime OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker for SyncTime. It calls SetDeviceTime, which takes only DevID, whereas
        /// SetDeviceTime2 is given explicit date and time parts.
        /// </summary>
        private bool SyncTime(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);
                if (!device.SetDeviceTime(DevID))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                ResultMessage_g = "sync DateTime OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Power

        /// <summary>
        /// Restarts the device. Success means RestartDevice returned true.
        /// </summary>
        public bool Restart(int DevID, string ip, int port, int key, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    Restart(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "Restart OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker for Restart. After RestartDevice succeeds, finally still tries EnableDevice and
        /// Disconnect, and swallows any exception they throw.
        /// </summary>
        private bool Restart(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);
                if (!device.RestartDevice(DevID))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                ResultMessage_g = "Restart OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Powers the device off. Success means PowerOffDevice returned true.
        /// </summary>
        public bool PowerOff(int DevID, string ip, int port, int key, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    PowerOff(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "PowerOff OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker for PowerOff. As in Restart, the cleanup in finally runs after the power-off
        /// command and its exceptions are swallowed.
        /// </summary>
        private bool PowerOff(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);
                if (!device.PowerOffDevice(DevID))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                ResultMessage_g = "PowerOff OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Calls PowerOnAllDevice on a new SDK object that is never connected, so no address or
        /// password is used. It returns true whenever the call does not throw, whatever the SDK
        /// call returns, and false only on an exception.
        /// </summary>
        public bool PowerOn()
        {
            try
            {
                zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
                device.PowerOnAllDevice();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Formatting

        /// <summary>
        /// Clears the administrator records on the device. Success is reported by "ClearAdmins OK".
        /// </summary>
        public bool ClearAdmins(int DevID, string ip, int port, int key, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    ClearAdmins(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "ClearAdmins OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker for ClearAdmins: one ClearAdministrators call between the usual connect and
        /// cleanup steps.
        /// </summary>
        private bool ClearAdmins(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);
                if (!device.ClearAdministrators(DevID))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                ResultMessage_g = "ClearAdmins OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Plays sound SoundID on the device. A PlayVoice failure is not written into
        /// ResultMessage, so the caller gets false with an empty message.
        /// </summary>
        public bool Beep(int DevID, string ip, int port, int key, int SoundID, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    Beep(DevID, ip, port, key, SoundID);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "Beep OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker for Beep; it follows the usual connect and disable steps before PlayVoice.
        /// </summary>
        private bool Beep(int DevID, string ip, int port, int key, int SoundID)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);
                // PlayVoice is given SoundID and 1. On failure, the error code is stored only in
                // idwErrorCode and ResultMessage_g stays empty.
                if (!device.PlayVoice(SoundID, 1))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref idwErrorCode);
                    return false;
                }
                ResultMessage_g = "Beep OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                device.EnableDevice(DevID, true);
                device.Disconnect();
            }
        }

        #endregion

        #region Log Management

        /// <summary>
        /// Deletes the device's logs in two steps, ClearGLog and then ClearSLog. Success is
        /// reported by "DeleteAllLogs OK".
        /// </summary>
        public bool DeleteAllLogs(int DevID, string ip, int port, int key, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    DeleteAllLogs(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "DeleteAllLogs OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private bool DeleteAllLogs(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);
                // If ClearGLog fails, the worker returns before ClearSLog runs. If ClearSLog
                // fails, ClearGLog has already succeeded, so those records are gone even though
                // the call reports false.
                if (!device.ClearGLog(DevID))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                if (!device.ClearSLog(DevID))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                ResultMessage_g = "DeleteAllLogs OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads new attendance records. Logs is reset to an empty list at the start and receives
        /// Logs_g only on success, so a failed call leaves the caller with an empty list rather
        /// than its old one.
        /// </summary>
        public bool ReadNewLogs(int DevID, string ip, int port, int key, ref List<Log> Logs, out Exception exception, ref string ResultMessage)
        {
            try
            {
                Logs = new List<Log>();
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    ReadNewLogs(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "ReadNewLogs OK")
                {
                    Logs = Logs_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Chooses how to read by platform. A platform string that contains TFT, in any case, goes
        /// through RecoverLogs. Any other platform uses ReadNewGLogData and reads records until the
        /// SDK returns false.
        /// </summary>
        private bool ReadNewLogs(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                Logs_g = new List<Log>();
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                string enrollNumber = "";
                int verifyMode = 0, inOutMode = 0;
                int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                int workCode = 0;
                string platform = "";
                // platform starts empty, so if GetPlatform leaves it unchanged the TFT test fails
                // and the new-log path is used.
                device.GetPlatform(DevID, ref platform);

                if (platform.ToUpper().Contains("TFT"))
                {
                    // Midnight of the current local day. With DateTime.Now as the end, a call at
                    // 14:05 passes 00:00 and 14:05 as from and to.
                    DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    // Calls the public RecoverLogs, which starts its own thread and a second
                    // connection while this worker's connection is still open. It passes this
                    // instance's own fields by ref and out, so RecoverLogs and its worker write
                    // Logs_g, exception_g and ResultMessage_g directly.
                    if (!RecoverLogs(DevID, ip, port, key, today, DateTime.Now, ref Logs_g, out exception_g, ref ResultMessage_g))
                    {
                        // Error text is built only when RecoverLogs returns false. A non-zero SDK
                        // code gives the "*Read attlog..." text, and a zero code gives "No data
                        // from terminal returns!".
                        device.GetLastError(ref idwErrorCode);
                        if (idwErrorCode != 0)
                            ResultMessage_g = "*Read attlog by period failed,ErrorCode: " + idwErrorCode.ToString();
                        else
                            ResultMessage_g = "No data from terminal returns!";
                    }
                }
                else
                {
                    if (device.ReadNewGLogData(DevID))
                    {
                        // SSR_GetGeneralLogData returns one record per call from what
                        // ReadNewGLogData prepared, and false when none are left. On this path the
                        // user number must be numeric: Convert.ToUInt64 throws for text such as
                        // "A12", and the catch then ends the whole read.
                        while (device.SSR_GetGeneralLogData(DevID, out enrollNumber, out verifyMode, out inOutMode, out year, out month, out day, out hour, out minute, out second, ref workCode))
                        {
                            Log log = new Log();
                            log.userID = Convert.ToUInt64(enrollNumber);
                            log.eventID = verifyMode;
                            log.TNA = inOutMode;
                            log.dt = new DateTime(year, month, day, hour, minute, second);
                            log.DeviceID = DevID;
                            Logs_g.Add(log);
                        }
                        // Sorted by time, oldest first. List.Sort is not stable, so records with
                        // the same second may come out in any order.
                        Logs_g.Sort((first, second2) => first.dt.CompareTo(second2.dt));
                    }
                    else
                    {
                        device.GetLastError(ref idwErrorCode);
                        if (idwErrorCode != 0)
                            ResultMessage_g = "*Read attlog by period failed,ErrorCode: " + idwErrorCode.ToString();
                        else
                            ResultMessage_g = "No data from terminal returns!";
                    }
                }

                ResultMessage_g = "ReadNewLogs OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads attendance records for a period. Logs is reset first and gets the worker's list
        /// only when the message is "RecoverLogs OK". ReadNewLogs' worker also calls this, passing
        /// this instance's result fields as the arguments.
        /// </summary>
        public bool RecoverLogs(int DevID, string ip, int port, int key, DateTime from, DateTime to, ref List<Log> Logs, out Exception exception, ref string ResultMessage)
        {
            try
            {
                Logs = new List<Log>();
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    RecoverLogs(DevID, ip, port, key, from, to);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "RecoverLogs OK")
                {
                    Logs = Logs_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// On a TFT platform this worker reads every stored record with ReadGeneralLogData. On
        /// other platforms it requests the from–to range with ReadTimeGLogData. In both cases the
        /// result is sorted by time.
        /// </summary>
        private bool RecoverLogs(int DevID, string ip, int port, int key, DateTime from, DateTime to)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                Logs_g = new List<Log>();
                int errorCode = 0;
                ResultMessage_g = "";
                exception_g = new Exception();
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                string enrollNumber = "";
                int verifyMode = 0, inOutMode = 0;
                int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                int workCode = 0;
                string platform = "";
                device.GetPlatform(DevID, ref platform);

                if (platform.ToUpper().Contains("TFT"))
                {
                    if (device.ReadGeneralLogData(DevID))
                    {
                        while (device.SSR_GetGeneralLogData(DevID, out enrollNumber, out verifyMode, out inOutMode, out year, out month, out day, out hour, out minute, out second, ref workCode))
                        {
                            Log log = new Log();
                            // A user number that is not a plain unsigned integer is kept as text
                            // in userID_s instead of failing the read. A numeric one goes to
                            // userID and leaves userID_s unset.
                            try
                            {
                                log.userID = Convert.ToUInt64(enrollNumber);
                            }
                            catch
                            {
                                log.userID_s = enrollNumber;
                            }
                            // On this path only, a verify mode of 0 is stored as 16. Any other
                            // mode is kept, so 1 stays 1.
                            log.eventID = verifyMode == 0 ? 16 : verifyMode;
                            log.TNA = inOutMode;
                            log.DeviceID = DevID;
                            log.dt = new DateTime(year, month, day, hour, minute, second);
                            Logs_g.Add(log);
                        }
                        Logs_g.Sort((first, second2) => first.dt.CompareTo(second2.dt));
                    }
                    else
                    {
                        device.GetLastError(ref idwErrorCode);
                        if (idwErrorCode != 0)
                            ResultMessage_g = "*Read attlog by period failed,ErrorCode: " + idwErrorCode.ToString();
                        else
                            ResultMessage_g = "No data from terminal returns!";
                    }
                }
                else
                {
                    // Both ends are formatted with the pattern "yyyy-MM-dd HH:mm:ss" (four-digit
                    // year, then two-digit month, day, 24-hour hour, minute and second) and passed
                    // as strings.
                    if (device.ReadTimeGLogData(DevID, from.ToString("yyyy-MM-dd HH:mm:ss").Trim(), to.ToString("yyyy-MM-dd HH:mm:ss").Trim()))
                    {
                        while (device.SSR_GetGeneralLogData(DevID, out enrollNumber, out verifyMode, out inOutMode, out year, out month, out day, out hour, out minute, out second, ref workCode))
                        {
                            Log log = new Log();
                            try
                            {
                                log.userID = Convert.ToUInt64(enrollNumber);
                            }
                            catch
                            {
                                log.userID_s = enrollNumber;
                            }
                            log.eventID = verifyMode;
                            log.TNA = inOutMode;
                            log.DeviceID = DevID;
                            log.dt = new DateTime(year, month, day, hour, minute, second);
                            Logs_g.Add(log);
                        }
                        Logs_g.Sort((first, second2) => first.dt.CompareTo(second2.dt));
                    }
                    else
                    {
                        device.GetLastError(ref idwErrorCode);
                        if (idwErrorCode != 0)
                            ResultMessage_g = "*Read attlog by period failed,ErrorCode: " + idwErrorCode.ToString();
                        else
                            ResultMessage_g = "No data from terminal returns!";
                    }
                }

                ResultMessage_g = "RecoverLogs OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                device.EnableDevice(DevID, true);
                device.Disconnect();
            }
        }

        /// <summary>
        /// Reads logs from a tab-separated text file instead of a device and keeps records whose
        /// time lies within from and to, both ends included. Records are appended to the caller's
        /// Logs list, which is created only when null, so existing entries stay. No thread is used,
        /// and exception is null on success rather than an empty Exception.
        /// </summary>
        public bool RecoverLogsFromFile(string FilePath, DateTime from, DateTime to, ref List<Log> Logs, out Exception exception, ref string ResultMessage)
        {
            try
            {
                exception = null;
                Logs_g = new List<Log>();
                if (Logs == null)
                    Logs = new List<Log>();

                // The StreamReader owns this stream and closes it when the using block ends.
                FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Log log = new Log();
                        // Columns by position: 0 is the user number, 1 the date and time, 2 the
                        // device ID and 3 the value stored in TNA; extra columns are ignored. A
                        // line with fewer than four columns, or a non-numeric field, throws and
                        // ends the whole read with false. Records already added stay in Logs.
                        string[] fields = line.Split('\t');
                        // Convert.ToInt16 limits the device ID to -32768..32767; a larger number
                        // throws OverflowException.
                        log.DeviceID = Convert.ToInt16(fields[2]);
                        log.userID = Convert.ToUInt64(fields[0]);
                        log.TNA = Convert.ToInt32(fields[3]);

                        // The time column is split on '-' into year, month and "day h:m:s". That
                        // last part is split on a space and then on ':'. Text shaped Y-M-D h:m:s
                        // yields the six numbers passed below, while a time without seconds throws
                        // IndexOutOfRangeException.
                        string[] dateParts = fields[1].Split('-');
                        string[] dayAndTime = dateParts[2].Split(' ');
                        string[] timeParts = dayAndTime[1].Split(':');
                        // The six numbers are read as a Persian calendar date and converted to a
                        // DateTime, which is then compared directly with from and to.
                        PersianCalendar calendar = new PersianCalendar();
                        log.dt = calendar.ToDateTime(
                            Convert.ToInt32(dateParts[0]),
                            Convert.ToInt32(dateParts[1]),
                            Convert.ToInt32(dayAndTime[0]),
                            Convert.ToInt32(timeParts[0]),
                            Convert.ToInt32(timeParts[1]),
                            Convert.ToInt32(timeParts[2]),
                            0);
                        // File records carry no verify mode, so eventID is set to 0.
                        log.eventID = 0;

                        if (log.dt >= from && log.dt <= to)
                            Logs.Add(log);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the failure path writes ResultMessage; on success the caller's text is left
                // as it was.
                ResultMessage = ex.Message;
                exception = ex;
                return false;
            }
        }

        #endregion

        #region Search

        public bool SearchUDP(ref List<DeviceSettings> DeviceList)
        {
            string devices = "";
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            device.SearchDevice("UDP", "255.255.255.255", ref devices, 10240);
            return true;
        }

        #endregion

        #region Advanced Settings

        /// <summary>
        /// Reads the full settings set. deviceSettings is replaced only when the message is "Get AD
        /// Settings OK".
        /// </summary>
        public bool GetAdvancedInfo(int DevID, string ip, int port, int key, ref DeviceSettings deviceSettings, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    GetAdvancedInfo(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "Get AD Settings OK")
                {
                    deviceSettings = deviceSettings_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Reads settings by info index into a new deviceSettings_g, then versions, counts, flags,
        /// identity strings and the clock. ip and port are stored before connecting, but the object
        /// reaches the caller only on success.
        /// </summary>
        private bool GetAdvancedInfo(int DevID, string ip, int port, int key)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                deviceSettings_g = new DeviceSettings();
                deviceSettings_g.ip = ip;
                deviceSettings_g.port = port;
                int errorCode = 0;
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                // A single int, value, is reused for every numeric read, and each result is copied
                // into settings before the next call overwrites it. It starts at -1.
                int value = -1;
                device.GetDeviceInfo(DevID, 1, ref value);
                deviceSettings_g.maxAdminCount = value;
                // The index-2 value is stored in DevID before the check. On a mismatch the worker
                // returns with "Device ID is Not Valid", and the wrapper does not hand out the
                // settings.
                device.GetDeviceInfo(DevID, 2, ref value);
                deviceSettings_g.DevID = value;
                if (value != DevID)
                {
                    ResultMessage_g = "Device ID is Not Valid";
                    return false;
                }
                device.GetDeviceInfo(DevID, 3, ref value);
                // The enum casts here and below (language, baud rate, thresholds, peripheral) keep
                // any number the device returns, even one with no named member.
                deviceSettings_g.language = (Enums.Language)value;
                device.GetDeviceInfo(DevID, 4, ref value);
                deviceSettings_g.idleTimeToSleep = value;
                device.GetDeviceInfo(DevID, 5, ref value);
                deviceSettings_g.lockControlDuration = value;
                device.GetDeviceInfo(DevID, 6, ref value);
                deviceSettings_g.logAlertPercent = value;
                device.GetDeviceInfo(DevID, 8, ref value);
                deviceSettings_g.logsMinDuration = value;
                device.GetDeviceInfo(DevID, 9, ref value);
                deviceSettings_g.serialBaud = (Enums.BaudRate)value;
                // ColorLCD comes from IsTFTMachine, not from an info index.
                deviceSettings_g.ColorLCD = device.IsTFTMachine(DevID);
                device.GetDeviceInfo(DevID, 10, ref value);
                deviceSettings_g.parityBit = value;
                device.GetDeviceInfo(DevID, 11, ref value);
                // stopBit is a byte, so the cast keeps only the low eight bits; for example, 257
                // becomes 1.
                deviceSettings_g.stopBit = (byte)value;
                device.GetDeviceInfo(DevID, 14, ref value);
                // These flags are true for any non-zero value and false only for 0.
                deviceSettings_g.is232Enable = value != 0;
                device.GetDeviceInfo(DevID, 15, ref value);
                deviceSettings_g.is485Enable = value != 0;
                device.GetDeviceInfo(DevID, 16, ref value);
                deviceSettings_g.announceIsEnable = value != 0;
                device.GetDeviceInfo(DevID, 17, ref value);
                deviceSettings_g.highSpeedComparision = value != 0;
                device.GetDeviceInfo(DevID, 23, ref value);
                deviceSettings_g.matchThreshold_1_N = (Enums.MatchThreshold_1_N)value;
                device.GetDeviceInfo(DevID, 24, ref value);
                deviceSettings_g.RegistrationThreshold = value;
                device.GetDeviceInfo(DevID, 25, ref value);
                deviceSettings_g.matchThreshold_1_1 = (Enums.MatchThreshold_1_1)value;
                device.GetDeviceInfo(DevID, 28, ref value);
                deviceSettings_g.CardOnly = value;
                device.GetDeviceInfo(DevID, 30, ref value);
                deviceSettings_g.CardOnly = value;
                device.GetDeviceInfo(DevID, 31, ref value);
                deviceSettings_g.WaitBeforBacktonormalStateIfNoOperation = value;
                device.GetDeviceInfo(DevID, 32, ref value);
                deviceSettings_g.WaitBeforBacktonormalStateIfNoResponseAfterPin = value;
                device.GetDeviceInfo(DevID, 33, ref value);
                deviceSettings_g.MenuTimeout = value;

                string text = "";
                // Versions, product time and producer are filled as in GetBasicInfo. Here, though,
                // maxAdminCount came from info index 1 rather than status index 1.
                device.GetSysOption(DevID, "~ZKFPVersion", out text);
                deviceSettings_g.fpVer = text;
                device.GetSysOption(DevID, "ZKFaceVersion", out text);
                deviceSettings_g.faceVer = text;
                device.GetDeviceStrInfo(DevID, 1, out text);
                deviceSettings_g.productTime = text;
                deviceSettings_g.Producer = "ZKTeco";

                // The counts use the same status indexes as GetBasicInfo in a different order. The
                // order has no effect because each value is stored at once.
                device.GetDeviceStatus(DevID, 2, ref value);
                deviceSettings_g.userCount = value;
                device.GetDeviceStatus(DevID, 3, ref value);
                deviceSettings_g.fpCount = value;
                device.GetDeviceStatus(DevID, 6, ref value);
                deviceSettings_g.recordCount = value;
                device.GetDeviceStatus(DevID, 4, ref value);
                deviceSettings_g.pwdCount = value;
                device.GetDeviceStatus(DevID, 5, ref value);
                deviceSettings_g.oplogCount = value;
                device.GetDeviceStatus(DevID, 21, ref value);
                deviceSettings_g.faceCount = value;

                device.GetDeviceInfo(DevID, 34, ref value);
                deviceSettings_g.DateTimeFormat = (Enums.DateTimeFormat)value;
                device.GetDeviceInfo(DevID, 33, ref value);
                deviceSettings_g.MenuTimeout = value;
                device.GetDeviceInfo(DevID, 35, ref value);
                deviceSettings_g.Mandatory1_1 = value != 0;
                device.GetDeviceInfo(DevID, 77, ref value);
                deviceSettings_g.AlphabeticalyUserNumber = value != 0;
                // GetCardFun's result is cast to Enums.Pripherar without a range check.
                device.GetCardFun(DevID, ref value);
                deviceSettings_g.pripherar = (Enums.Pripherar)value;

                string daylightStart = "";
                string daylightEnd = "";
                // Only the daylight flag is kept; the start and end strings are discarded.
                // GetDoorState's value becomes doorState, true when non-zero.
                device.GetDaylight(DevID, ref value, ref daylightStart, ref daylightEnd);
                deviceSettings_g.isDaylightActive = value != 0;
                device.GetDoorState(DevID, ref value);
                deviceSettings_g.doorState = value != 0;

                // KeyList is always an empty list here, because no shortcut keys are read.
                deviceSettings_g.KeyList = new List<ZKTrapper.Model.key>();

                // A single string, info, is reused for the identity reads, and each value is
                // copied into settings before the next call. Firmware comes from
                // GetDeviceFirmwareVersion here, while GetBasicInfo uses GetFirmwareVersion.
                string info = "";
                device.GetDeviceFirmwareVersion(DevID, ref info);
                deviceSettings_g.fw = info;
                device.GetDeviceMAC(DevID, ref info);
                deviceSettings_g.mac = info;
                device.GetPlatform(DevID, ref info);
                deviceSettings_g.platform = info;
                deviceSettings_g.devName = info;
                // GetSDKVersion is the only read here that takes no DevID.
                device.GetSDKVersion(ref info);
                deviceSettings_g.SDKver = info;
                // The sensor serial number is stored in sensorVer.
                device.GetSensorSN(DevID, ref info);
                deviceSettings_g.sensorVer = info;
                device.GetSerialNumber(DevID, out info);
                deviceSettings_g.sn = info;

                int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                // A clock failure here puts the error code in ResultMessage_g, and the wrapper
                // then discards all settings already read.
                if (!device.GetDeviceTime(DevID, ref year, ref month, ref day, ref hour, ref minute, ref second))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                deviceSettings_g.datetime = new DateTime(year, month, day, hour, minute, second);

                ResultMessage_g = "Get AD Settings OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes the caller's settings to the device. The success literal is "SetAdvancedInfo OK",
        /// the same text the user-management workers use.
        /// </summary>
        public bool SetAdvancedInfo(int DevID, string ip, int port, int key, DeviceSettings deviceSettings, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    SetAdvancedInfo(DevID, ip, port, key, deviceSettings);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "SetAdvancedInfo OK")
                {
                    deviceSettings = deviceSettings_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Writes the same info indexes that GetAdvancedInfo reads, in index order. SetDeviceInfo's
        /// return values are not checked, so once the connection works and nothing throws, the
        /// result is success even if single settings were refused.
        /// </summary>
        private bool SetAdvancedInfo(int DevID, string ip, int port, int key, DeviceSettings deviceSettings)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                int errorCode = 0;
                device.SetCommPassword(Convert.ToInt32(key));
                if (!device.Connect_Net(ip, port))
                {
                    device.RefreshData(DevID);
                    device.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                device.EnableDevice(DevID, false);

                // Flags are sent as 1 or 0 and enums as their underlying int values. Index 2
                // receives deviceSettings.DevID, while every call here still addresses the device
                // by the DevID argument.
                device.SetDeviceInfo(DevID, 1, deviceSettings.maxAdminCount);
                device.SetDeviceInfo(DevID, 2, deviceSettings.DevID);
                device.SetDeviceInfo(DevID, 3, (int)deviceSettings.language);
                device.SetDeviceInfo(DevID, 4, deviceSettings.idleTimeToSleep);
                device.SetDeviceInfo(DevID, 5, deviceSettings.lockControlDuration);
                device.SetDeviceInfo(DevID, 6, deviceSettings.logAlertPercent);
                device.SetDeviceInfo(DevID, 8, deviceSettings.logsMinDuration);
                device.SetDeviceInfo(DevID, 9, (int)deviceSettings.serialBaud);
                device.SetDeviceInfo(DevID, 10, deviceSettings.parityBit);
                // stopBit widens from byte back to int, so values 0 to 255 arrive unchanged.
                device.SetDeviceInfo(DevID, 11, (int)deviceSettings.stopBit);
                device.SetDeviceInfo(DevID, 14, deviceSettings.is232Enable ? 1 : 0);
                device.SetDeviceInfo(DevID, 15, deviceSettings.is485Enable ? 1 : 0);
                device.SetDeviceInfo(DevID, 16, deviceSettings.announceIsEnable ? 1 : 0);
                device.SetDeviceInfo(DevID, 17, deviceSettings.highSpeedComparision ? 1 : 0);
                device.SetDeviceInfo(DevID, 23, (int)deviceSettings.matchThreshold_1_N);
                device.SetDeviceInfo(DevID, 24, deviceSettings.RegistrationThreshold);
                device.SetDeviceInfo(DevID, 25, (int)deviceSettings.matchThreshold_1_1);
                device.SetDeviceInfo(DevID, 28, deviceSettings.CardOnly);
                device.SetDeviceInfo(DevID, 30, deviceSettings.CardOnly);
                device.SetDeviceInfo(DevID, 31, deviceSettings.WaitBeforBacktonormalStateIfNoOperation);
                device.SetDeviceInfo(DevID, 32, deviceSettings.WaitBeforBacktonormalStateIfNoResponseAfterPin);
                device.SetDeviceInfo(DevID, 33, deviceSettings.MenuTimeout);
                device.SetDeviceInfo(DevID, 33, deviceSettings.MenuTimeout);
                device.SetDeviceInfo(DevID, 35, deviceSettings.Mandatory1_1 ? 1 : 0);
                device.SetDeviceInfo(DevID, 77, deviceSettings.AlphabeticalyUserNumber ? 1 : 0);

                ResultMessage_g = "SetAdvancedInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    device.EnableDevice(DevID, true);
                    device.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region User Management

        /// <summary>
        /// Lists all users. Userinfos is reset to an empty list first and receives the worker's
        /// list only when the message is "SetAdvancedInfo OK", the literal every user worker sets
        /// on success.
        /// </summary>
        public bool GetUserInfos(int DevID, string ip, int port, int key, ref List<UserInfo> Userinfos, out Exception exception, ref string ResultMessage)
        {
            try
            {
                Userinfos = new List<UserInfo>();
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    GetUserInfos(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "SetAdvancedInfo OK")
                {
                    Userinfos = userInfos_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Worker for GetUserInfos. It lists every user with card, finger and face counts, but no
        /// template data. It uses the shared SDK object instead of a new one per call.
        /// </summary>
        private bool GetUserInfos(int DevID, string ip, int port, int key)
        {
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                userInfos_g = new List<UserInfo>();
                string enrollNumber = "";
                bool enabled = false;
                string name = "";
                string password = "";
                int privilege = 0;
                string fingerTemplate = "";
                string cardNumber = "";
                int fingerFlag = 0;
                int fingerLength = 0;
                int faceLength = 0;
                string faceTemplate = "";
                // faceIndex is fixed at 50 for every face read and write in this class, so only
                // that one face slot is checked per user.
                int faceIndex = 50;
                int errorCode = 0;

                sharedDevice.SetCommPassword(Convert.ToInt32(key));
                if (!sharedDevice.Connect_Net(ip, port))
                {
                    sharedDevice.RefreshData(DevID);
                    sharedDevice.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                sharedDevice.EnableDevice(DevID, false);
                // ReadAllUserID and ReadAllTemplate are called once before the per-user loop. The
                // GetUserInfo call writes into name, password, privilege and enabled, and the
                // first SSR_GetAllUserInfo call overwrites them before they are used.
                sharedDevice.ReadAllUserID(DevID);
                sharedDevice.ReadAllTemplate(DevID);
                sharedDevice.GetUserInfo(DevID, 3, ref name, ref password, ref privilege, ref enabled);

                // SSR_GetAllUserInfo returns one user per call and false when done.
                // GetStrCardNumber right after it gives that user's card, where "0" or an empty
                // string means none, so CardCount is 0 or 1 and Cards holds at most one entry.
                while (sharedDevice.SSR_GetAllUserInfo(DevID, out enrollNumber, out name, out password, out privilege, out enabled))
                {
                    UserInfo user = new UserInfo();
                    user.Cards = new List<ulong>();
                    sharedDevice.GetStrCardNumber(out cardNumber);
                    if (cardNumber != "0" && cardNumber != "")
                    {
                        user.CardCount++;
                        user.Cards.Add(Convert.ToUInt64(cardNumber));
                    }
                    // Convert.ToUInt64 throws on a non-numeric or negative user number. That ends
                    // the listing, and the wrapper returns false with an empty list.
                    user.UserID = Convert.ToUInt64(enrollNumber);
                    user.UserName = name;
                    // The privilege is cast to ushort, so a negative number wraps; for example, -1
                    // becomes 65535.
                    user.Privilage = (ushort)privilege;
                    user.Enabled = enabled;
                    user.pin = password;

                    // Finger slots 0 to 9 are probed. Each slot that returns a template adds one
                    // to FingerCount, and the template itself is dropped.
                    for (int fingerIndex = 0; fingerIndex < 10; fingerIndex++)
                    {
                        if (sharedDevice.GetUserTmpExStr(DevID, enrollNumber, fingerIndex, out fingerFlag, out fingerTemplate, out fingerLength))
                            user.FingerCount++;
                    }
                    if (sharedDevice.GetUserFaceStr(DevID, enrollNumber, faceIndex, ref faceTemplate, ref faceLength))
                        user.FaceCount++;

                    userInfos_g.Add(user);
                }

                ResultMessage_g = "SetAdvancedInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    sharedDevice.EnableDevice(DevID, true);
                    sharedDevice.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns full details, templates included, for one user number. The result is a list
        /// because the worker collects every record whose number matches.
        /// </summary>
        public bool GetUserDetail(int DevID, string ip, int port, int key, ulong UserID, ref List<UserInfo> Userinfos, out Exception exception, ref string ResultMessage)
        {
            try
            {
                Userinfos = new List<UserInfo>();
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    GetUserDetail(DevID, ip, port, key, UserID);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "SetAdvancedInfo OK")
                {
                    Userinfos = userInfos_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private bool GetUserDetail(int DevID, string ip, int port, int key, ulong UserID)
        {
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                userInfos_g = new List<UserInfo>();
                string enrollNumber = "";
                bool enabled = false;
                string name = "";
                string password = "";
                int privilege = 0;
                string fingerTemplate = "";
                string cardNumber = "";
                int fingerFlag = 0;
                int fingerLength = 0;
                int faceLength = 0;
                string faceTemplate = "";
                int faceIndex = 50;
                int errorCode = 0;

                sharedDevice.SetCommPassword(Convert.ToInt32(key));
                if (!sharedDevice.Connect_Net(ip, port))
                {
                    sharedDevice.RefreshData(DevID);
                    sharedDevice.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                sharedDevice.EnableDevice(DevID, false);
                sharedDevice.ReadAllUserID(DevID);
                sharedDevice.ReadAllTemplate(DevID);
                sharedDevice.GetUserInfo(DevID, 3, ref name, ref password, ref privilege, ref enabled);

                while (sharedDevice.SSR_GetAllUserInfo(DevID, out enrollNumber, out name, out password, out privilege, out enabled))
                {
                    // Every record is converted before the comparison, so a stored "0012" matches
                    // UserID 12. A non-numeric number on any record ends the call, even when it is
                    // not the record asked for.
                    if (Convert.ToUInt64(enrollNumber) != UserID)
                        continue;

                    UserInfo user = new UserInfo();
                    user.Cards = new List<ulong>();
                    sharedDevice.GetStrCardNumber(out cardNumber);
                    if (cardNumber != "0" && cardNumber != "")
                    {
                        user.CardCount++;
                        user.Cards.Add(Convert.ToUInt64(cardNumber));
                    }
                    user.UserID = Convert.ToUInt64(enrollNumber);
                    user.UserName = name;
                    user.Privilage = (ushort)privilege;
                    user.Enabled = enabled;
                    user.pin = password;

                    for (int fingerIndex = 0; fingerIndex < 10; fingerIndex++)
                    {
                        if (sharedDevice.GetUserTmpExStr(DevID, enrollNumber, fingerIndex, out fingerFlag, out fingerTemplate, out fingerLength))
                        {
                            // Fingers is created on the first template found, so it stays null for
                            // a user with no fingers. Faces is likewise null unless the face slot
                            // returns data.
                            if (user.Fingers == null)
                                user.Fingers = new List<FingerInfo>();
                            FingerInfo finger = new FingerInfo();
                            finger.FingerIndex = (ushort)fingerIndex;
                            finger.FingerLength = fingerLength;
                            // Templates arrive as strings and are kept as their ASCII bytes.
                            // SetUsersToDevice turns finger bytes back with ASCII, so ASCII
                            // template text survives a round trip unchanged.
                            finger.FingerTemplate = Encoding.ASCII.GetBytes(fingerTemplate);
                            finger.FingerFlag = (ushort)fingerFlag;
                            user.Fingers.Add(finger);
                            user.FingerCount++;
                        }
                    }
                    if (sharedDevice.GetUserFaceStr(DevID, enrollNumber, faceIndex, ref faceTemplate, ref faceLength))
                    {
                        user.Faces = new List<FaceInfo>();
                        FaceInfo face = new FaceInfo();
                        face.FaceIndex = (ushort)faceIndex;
                        face.FaceLength = faceLength;
                        face.FaceTemplate = Encoding.ASCII.GetBytes(faceTemplate);
                        user.Faces.Add(face);
                        user.FaceCount++;
                    }
                    userInfos_g.Add(user);
                }

                ResultMessage_g = "SetAdvancedInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    sharedDevice.EnableDevice(DevID, true);
                    sharedDevice.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes the given users to the device: card, user record, finger templates and face
        /// templates. The same UserInfo objects pass through; their CardCount, FingerCount,
        /// FaceCount and Result are updated in place, and Userinfos gets the same list back.
        /// HighSpeed selects the batch path.
        /// </summary>
        public bool SetUsersToDevice(int DevID, string ip, int port, int key, bool HighSpeed, ref List<UserInfo> Userinfos, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                // The list reaches the worker through userInfos_g, set before the thread starts;
                // the worker reads it from there, not from a parameter.
                userInfos_g = Userinfos;
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    SetUsersToDevice(DevID, ip, port, key, HighSpeed);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                Userinfos = userInfos_g;
                return ResultMessage_g == "SetAdvancedInfo OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// This worker does not disable the device before writing, unlike the reading workers, but
        /// finally still calls EnableDevice(true).
        /// </summary>
        private bool SetUsersToDevice(int DevID, string ip, int port, int key, bool HighSpeed)
        {
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                int lastError = 0;
                int errorCode = 0;
                string enrollNumber = "";
                bool enabled = false;
                string name = "";
                string password = "";
                int privilege = 0;
                string fingerTemplate = "";
                string cardNumber = "";
                int fingerIndex = 0;
                int fingerFlag = 0;
                int faceLength = 0;
                string faceTemplate = "";
                int faceIndex = 50;
                List<UserInfo> users = userInfos_g;

                sharedDevice.SetCommPassword(Convert.ToInt32(key));
                if (!sharedDevice.Connect_Net(ip, port))
                {
                    sharedDevice.RefreshData(DevID);
                    sharedDevice.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }

                // Batch path: BeginBatchUpdate opens a batch, the user writes follow, then
                // BatchUpdate and RefreshData. If BeginBatchUpdate returns false, the user loop is
                // skipped, but BatchUpdate and RefreshData are still called.
                if (HighSpeed)
                {
                    if (sharedDevice.BeginBatchUpdate(DevID, 1))
                    {
                        foreach (UserInfo user in users)
                        {
                            enrollNumber = user.UserID.ToString();
                            enabled = user.Enabled;
                            name = user.UserName;
                            cardNumber = "";
                            // Only the first card in Cards is sent, and any further cards are
                            // ignored. A null or empty Cards list, or a card of 0, sends no card.
                            if (user.Cards != null && user.Cards.Count > 0)
                                cardNumber = user.Cards[0].ToString();
                            password = user.pin;
                            privilege = user.Privilage;
                            // The counts restart at 0 and rise only for SDK calls that return
                            // true. For example, two fingers with one refused give FingerCount 1.
                            user.CardCount = user.FingerCount = user.FaceCount = 0;

                            if (cardNumber != "" && cardNumber != "0")
                            {
                                // On both paths the card number is set just before SSR_SetUserInfo
                                // for the same user. CardCount reflects SetStrCardNumber's result,
                                // not the user write.
                                if (sharedDevice.SetStrCardNumber(cardNumber))
                                    user.CardCount++;
                            }
                            // A refused user record stores the error code in user.Result but does
                            // not stop the loop: that user's templates are still sent, and the
                            // next user follows. Result is not cleared on success, so it keeps
                            // whatever it held before.
                            if (!sharedDevice.SSR_SetUserInfo(DevID, enrollNumber, name, password, privilege, enabled))
                            {
                                sharedDevice.GetLastError(ref lastError);
                                user.Result = lastError.ToString();
                            }
                            if (user.Fingers != null)
                            {
                                foreach (FingerInfo finger in user.Fingers)
                                {
                                    fingerIndex = finger.FingerIndex;
                                    fingerFlag = finger.FingerFlag;
                                    fingerTemplate = Encoding.ASCII.GetString(finger.FingerTemplate);
                                    // An empty template string is skipped and not counted. A null
                                    // FingerTemplate array makes GetString throw, which ends the
                                    // call with false.
                                    if (fingerTemplate != "")
                                    {
                                        if (sharedDevice.SetUserTmpExStr(DevID, enrollNumber, fingerIndex, fingerFlag, fingerTemplate))
                                            user.FingerCount++;
                                    }
                                }
                            }
                            if (user.Faces != null)
                            {
                                foreach (FaceInfo face in user.Faces)
                                {
                                    // Face bytes are decoded as UTF-8, and every face is written
                                    // to slot 50. With several faces, each write targets that same
                                    // slot, and FaceCount counts every accepted write.
                                    faceTemplate = Encoding.UTF8.GetString(face.FaceTemplate);
                                    faceLength = face.FaceLength;
                                    if (sharedDevice.SetUserFaceStr(DevID, enrollNumber, faceIndex, faceTemplate, faceLength))
                                        user.FaceCount++;
                                }
                            }
                        }
                    }
                    sharedDevice.BatchUpdate(DevID);
                    sharedDevice.RefreshData(DevID);
                    userInfos_g = users;
                    ResultMessage_g = "SetAdvancedInfo OK";
                }
                else
                {
                    // Direct path: the same steps as the batch path for each user, without opening
                    // a batch.
                    foreach (UserInfo user in users)
                    {
                        enrollNumber = user.UserID.ToString();
                        enabled = user.Enabled;
                        name = user.UserName;
                        cardNumber = "";
                        if (user.Cards != null && user.Cards.Count > 0)
                            cardNumber = user.Cards[0].ToString();
                        password = user.pin;
                        privilege = user.Privilage;
                        user.CardCount = user.FingerCount = user.FaceCount = 0;

                        if (cardNumber != "" && cardNumber != "0")
                        {
                            if (sharedDevice.SetStrCardNumber(cardNumber))
                                user.CardCount++;
                        }
                        if (!sharedDevice.SSR_SetUserInfo(DevID, enrollNumber, name, password, privilege, enabled))
                        {
                            sharedDevice.GetLastError(ref lastError);
                            user.Result = lastError.ToString();
                        }
                        if (user.Fingers != null)
                        {
                            foreach (FingerInfo finger in user.Fingers)
                            {
                                fingerIndex = finger.FingerIndex;
                                fingerFlag = finger.FingerFlag;
                                fingerTemplate = Encoding.ASCII.GetString(finger.FingerTemplate);
                                if (fingerTemplate != "")
                                {
                                    if (sharedDevice.SetUserTmpExStr(DevID, enrollNumber, fingerIndex, fingerFlag, fingerTemplate))
                                        user.FingerCount++;
                                }
                            }
                        }
                        if (user.Faces != null)
                        {
                            foreach (FaceInfo face in user.Faces)
                            {
                                faceTemplate = Encoding.UTF8.GetString(face.FaceTemplate);
                                faceLength = face.FaceLength;
                                if (sharedDevice.SetUserFaceStr(DevID, enrollNumber, faceIndex, faceTemplate, faceLength))
                                    user.FaceCount++;
                            }
                        }
                    }
                }

                // RefreshData runs once more after either path, so the batch path refreshes twice.
                sharedDevice.RefreshData(DevID);
                userInfos_g = users;
                ResultMessage_g = "SetAdvancedInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    sharedDevice.EnableDevice(DevID, true);
                    sharedDevice.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns full details for every device user whose number is in UserIDs and skips the
        /// rest. An empty UserIDs gives an empty result and success.
        /// </summary>
        public bool GetAllUserDetail(int DevID, string ip, int port, int key, List<ulong> UserIDs, ref List<UserInfo> Userinfos, out Exception exception, ref string ResultMessage)
        {
            try
            {
                Userinfos = new List<UserInfo>();
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    GetAllUserDetail(DevID, ip, port, key, UserIDs);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                if (ResultMessage_g == "SetAdvancedInfo OK")
                {
                    Userinfos = userInfos_g;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private bool GetAllUserDetail(int DevID, string ip, int port, int key, List<ulong> UserIDs)
        {
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                userInfos_g = new List<UserInfo>();
                string sEnrollNumber = "";
                bool enabled = false;
                string name = "";
                string password = "";
                int privilege = 0;
                string fingerTemplate = "";
                string cardNumber = "";
                int fingerFlag = 0;
                int fingerLength = 0;
                int faceLength = 0;
                string faceTemplate = "";
                int faceIndex = 50;
                int errorCode = 0;

                sharedDevice.SetCommPassword(Convert.ToInt32(key));
                if (!sharedDevice.Connect_Net(ip, port))
                {
                    sharedDevice.RefreshData(DevID);
                    sharedDevice.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                sharedDevice.EnableDevice(DevID, false);
                sharedDevice.ReadAllUserID(DevID);
                sharedDevice.ReadAllTemplate(DevID);
                sharedDevice.GetUserInfo(DevID, 3, ref name, ref password, ref privilege, ref enabled);

                while (sharedDevice.SSR_GetAllUserInfo(DevID, out sEnrollNumber, out name, out password, out privilege, out enabled))
                {
                    string currentEnrollNumber = sEnrollNumber;
                    // Exists converts the enroll number again for each list entry it checks, so a
                    // device with 500 users and a list of 20 IDs does up to 10,000 conversions. A
                    // null UserIDs throws here on the first user and ends the call with false.
                    if (!UserIDs.Exists(id => id.Equals(Convert.ToUInt64(currentEnrollNumber))))
                        continue;

                    UserInfo user = new UserInfo();
                    user.Cards = new List<ulong>();
                    sharedDevice.GetStrCardNumber(out cardNumber);
                    if (cardNumber != "0" && cardNumber != "")
                    {
                        user.CardCount++;
                        user.Cards.Add(Convert.ToUInt64(cardNumber));
                    }
                    user.UserID = Convert.ToUInt64(sEnrollNumber);
                    user.UserName = name;
                    user.Privilage = (ushort)privilege;
                    user.Enabled = enabled;
                    user.pin = password;
                    // Here Fingers is always a list, empty when no finger slot returns a template,
                    // whereas GetUserDetail leaves it null.
                    user.Fingers = new List<FingerInfo>();

                    for (int fingerIndex = 0; fingerIndex < 10; fingerIndex++)
                    {
                        if (sharedDevice.GetUserTmpExStr(DevID, sEnrollNumber, fingerIndex, out fingerFlag, out fingerTemplate, out fingerLength))
                        {
                            FingerInfo finger = new FingerInfo();
                            finger.FingerIndex = (ushort)fingerIndex;
                            finger.FingerLength = fingerLength;
                            finger.FingerTemplate = Encoding.ASCII.GetBytes(fingerTemplate);
                            finger.FingerFlag = (ushort)fingerFlag;
                            user.Fingers.Add(finger);
                            user.FingerCount++;
                        }
                    }
                    if (sharedDevice.GetUserFaceStr(DevID, sEnrollNumber, faceIndex, ref faceTemplate, ref faceLength))
                    {
                        user.Faces = new List<FaceInfo>();
                        FaceInfo face = new FaceInfo();
                        face.FaceIndex = (ushort)faceIndex;
                        face.FaceLength = faceLength;
                        face.FaceTemplate = Encoding.ASCII.GetBytes(faceTemplate);
                        user.Faces.Add(face);
                        user.FaceCount++;
                    }
                    userInfos_g.Add(user);
                }

                ResultMessage_g = "SetAdvancedInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    sharedDevice.EnableDevice(DevID, true);
                    sharedDevice.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Deletes each listed user number from the device with SSR_DeleteEnrollData and backup
        /// number 12.
        /// </summary>
        public bool DeleteUsersFromDevice(int DevID, string ip, int port, int key, List<ulong> UserIDs, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    DeleteUsersFromDevice(DevID, ip, port, key, UserIDs);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "SetAdvancedInfo OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private bool DeleteUsersFromDevice(int DevID, string ip, int port, int key, List<ulong> UserIDs)
        {
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                int errorCode = 0;
                sharedDevice.SetCommPassword(Convert.ToInt32(key));
                if (!sharedDevice.Connect_Net(ip, port))
                {
                    sharedDevice.RefreshData(DevID);
                    sharedDevice.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                sharedDevice.EnableDevice(DevID, false);

                // IDs are handled in list order, and RefreshData follows each successful delete. A
                // failed delete writes a message, but the loop moves on to the next ID. An empty
                // list connects, deletes nothing and reports success.
                foreach (ulong userId in UserIDs)
                {
                    if (sharedDevice.SSR_DeleteEnrollData(DevID, userId.ToString(), 12))
                    {
                        sharedDevice.RefreshData(DevID);
                    }
                    else
                    {
                        sharedDevice.GetLastError(ref idwErrorCode);
                        // When the SDK reports code 0 and DevID is 11, the message names the user
                        // and DevID; otherwise it carries the error code.
                        if (idwErrorCode == 0 && DevID == 11)
                            ResultMessage_g = "SSR_DeleteEnrollData,UserID=" + userId.ToString() + " BackupNumber=" + DevID.ToString();
                        else
                            ResultMessage_g = "*Operation failed,ErrorCode=" + idwErrorCode.ToString();
                    }
                }

                ResultMessage_g = "SetAdvancedInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    sharedDevice.EnableDevice(DevID, true);
                    sharedDevice.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Deletes every user the device lists. Success is reported by "SetAdvancedInfo OK".
        /// </summary>
        public bool DeleteAllUserFromDevice(int DevID, string ip, int port, int key, out Exception exception, ref string ResultMessage)
        {
            try
            {
                ResultMessage = "";
                exception = new Exception();
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    DeleteAllUserFromDevice(DevID, ip, port, key);
                }));
                worker.Start();
                worker.Join();
                exception = exception_g;
                ResultMessage = ResultMessage_g;
                return ResultMessage_g == "SetAdvancedInfo OK";
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private bool DeleteAllUserFromDevice(int DevID, string ip, int port, int key)
        {
            try
            {
                ResultMessage_g = "";
                exception_g = new Exception();
                int errorCode = 0;
                string enrollNumber = "";
                bool enabled = false;
                string name = "";
                string password = "";
                int privilege = 0;

                sharedDevice.SetCommPassword(Convert.ToInt32(key));
                if (!sharedDevice.Connect_Net(ip, port))
                {
                    sharedDevice.RefreshData(DevID);
                    sharedDevice.GetLastError(ref errorCode);
                    ResultMessage_g = errorCode.ToString();
                    return false;
                }
                sharedDevice.EnableDevice(DevID, false);
                sharedDevice.ReadAllUserID(DevID);
                sharedDevice.ReadAllTemplate(DevID);
                sharedDevice.GetUserInfo(DevID, 3, ref name, ref password, ref privilege, ref enabled);

                // Users are read one at a time and each is deleted as soon as it is read. The
                // first refused delete stops the loop with false, and users deleted before it stay
                // deleted.
                while (sharedDevice.SSR_GetAllUserInfo(DevID, out enrollNumber, out name, out password, out privilege, out enabled))
                {
                    // Backup number 12 is the same value DeleteUsersFromDevice passes.
                    if (sharedDevice.SSR_DeleteEnrollData(DevID, enrollNumber, 12))
                    {
                        sharedDevice.RefreshData(DevID);
                    }
                    else
                    {
                        sharedDevice.GetLastError(ref idwErrorCode);
                        if (idwErrorCode == 0 && DevID == 11)
                            ResultMessage_g = "SSR_DeleteEnrollData,UserID=" + enrollNumber + " BackupNumber=" + DevID.ToString();
                        else
                            ResultMessage_g = "*Operation failed,ErrorCode=" + idwErrorCode.ToString();
                        return false;
                    }
                }

                ResultMessage_g = "SetAdvancedInfo OK";
                return true;
            }
            catch (Exception ex)
            {
                exception_g = ex;
                return false;
            }
            finally
            {
                try
                {
                    sharedDevice.EnableDevice(DevID, true);
                    sharedDevice.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
