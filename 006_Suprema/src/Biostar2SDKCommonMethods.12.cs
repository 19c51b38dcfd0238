/*
 * Runs device operations on BS2 readers through GlobalVariabl.Suprema2Context: reading basic
 * device info, capturing a fingerprint pair, a card or a face, rebooting, upgrading firmware, and
 * setting the device clock on chosen Persian calendar dates. The info, scan, reboot and upgrade
 * commands share one sequence: ping the IP, call Connect with a 500 timeout, make one API.BS2_*
 * call, copy the result into a view-model or ref parameters, and call Disconnect in a finally
 * block. Each failing step in that sequence sets its own numeric ResultCode, and any exception is
 * logged to the event log and returned as false. These methods share instance fields such as
 * BS2ErrorCode, finger, card and the firmware buffer, so overlapping calls on one object would
 * overwrite each other's state. The file also writes stored face images from the database to a
 * file, and reads event logs from a directory of device log files without connecting to a device.
 */
using Suprema;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Data;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using Card = Suprema.Card;
using System.Globalization;
using DAL;
using Suprema.UFMatcher;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        #region DeviceCommands

        /// <summary>
        /// Get Sumpreme device information
        /// </summary>
        /// <param name="DevID">Device Hardware ID</param>
        /// <param name="IP">Device IP Address</param>
        /// <param name="Port">Device Port</param>
        /// <param name="ConType">Communication protocol Enum</param>
        /// <param name="Suprema2BasicDeviceInfo">Suprema2 Simple Device Info</param>
        /// <param name="ResultCode">Operation result code</param>
        /// <returns></returns>
        public bool GetSuprema2SimpleDeviceInfo(uint DevID, string IP, ushort Port, uint ConType, ref AccessControlViewModel.Suprema2BasicDeviceInfo Suprema2BasicDeviceInfo, ref ushort ResultCode)
        {
            // The finally block pairs every path with Disconnect, including the early returns
            // after a failed ping or a failed connect. Exceptions are logged and turned into false
            // without setting ResultCode, so ResultCode should be read only together with the
            // return value.
            try
            {
                // Timeout is passed by ref into Connect, which may change it, so each call starts
                // again from 500.
                uint Timeout = 500;

                // The ping runs first, so an unreachable host returns 66 before any SDK call is
                // made.
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    ResultCode = 66;
                    return false;
                }
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                // BS2SimpleDeviceInfo and BS2ErrorCode are instance fields, not locals, so two
                // calls on the same object at once would overwrite each other's results.
                BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, DevID, out BS2SimpleDeviceInfo);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 388;
                    return false;
                }
                Suprema2BasicDeviceInfo.cardSupported = BS2SimpleDeviceInfo.cardSupported;
                Suprema2BasicDeviceInfo.connectionMode = BS2SimpleDeviceInfo.connectionMode;
                // DevID in the result is the id reported by the device, not the DevID argument.
                Suprema2BasicDeviceInfo.DevID = BS2SimpleDeviceInfo.id;
                Suprema2BasicDeviceInfo.faceSupported = BS2SimpleDeviceInfo.faceSupported;
                Suprema2BasicDeviceInfo.fingerSupported = BS2SimpleDeviceInfo.fingerSupported;
                Suprema2BasicDeviceInfo.ipv4Address = new System.Net.IPAddress(System.BitConverter.GetBytes(BS2SimpleDeviceInfo.ipv4Address)).ToString();
                Suprema2BasicDeviceInfo.maxNumOfUser = BS2SimpleDeviceInfo.maxNumOfUser;
                Suprema2BasicDeviceInfo.pinSupported = BS2SimpleDeviceInfo.pinSupported;
                Suprema2BasicDeviceInfo.port = BS2SimpleDeviceInfo.port;
                Suprema2BasicDeviceInfo.tnaSupported = BS2SimpleDeviceInfo.tnaSupported;
                Suprema2BasicDeviceInfo.triggerActionSupported = BS2SimpleDeviceInfo.triggerActionSupported;
                Suprema2BasicDeviceInfo.type = BS2SimpleDeviceInfo.type;
                Suprema2BasicDeviceInfo.userNameSupported = BS2SimpleDeviceInfo.userNameSupported;
                Suprema2BasicDeviceInfo.userPhotoSupported = BS2SimpleDeviceInfo.userPhotoSupported;
                Suprema2BasicDeviceInfo.wiegandSupported = BS2SimpleDeviceInfo.wiegandSupported;
                Suprema2BasicDeviceInfo.wlanSupported = BS2SimpleDeviceInfo.wlanSupported;
                // ResultCode is not written on success, so it keeps whatever value the caller
                // passed in.
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "GetSuprema2SimpleDeviceInfo", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Get Survema Devices Live Finger
        /// </summary>
        /// <param name="device">Device model</param>
        /// <param name="fingerprintQualityEnum">Finger print quality 0, 1, 2</param>
        /// <param name="Template">Finger print template</param>
        /// <param name="CheckSum">Checksum of finger template 1(0-383)</param>
        /// <param name="CheckSumConfirm">Checksum of finger template 2(384-767)</param>
        /// <param name="ResultCode">Operation result code</param>
        /// <returns>Result (Success or Fail)</returns>
        public bool GetLiveFinger(Device_DB device, BS2FingerprintQualityEnum fingerprintQualityEnum, ref byte[] Template, ref int CheckSum, ref int CheckSumConfirm, ref ushort ResultCode)
        {
            try
            {
                byte finger_Scan_Type;
                // Maps the device's stored template format onto the format byte passed to
                // BS2_ScanFingerprintEx: Suprema format gives 0, 384 ANSI gives 1 and 384 gives 2.
                // Any other template type falls back to 0.
                switch (device.TemplateType)
                {
                    case Enums.UserBioMetricFlag.FPTemplateSuprema:
                        finger_Scan_Type = 0;
                        break;
                    case Enums.UserBioMetricFlag.FPTemplate384:
                        finger_Scan_Type = 2;
                        break;
                    case Enums.UserBioMetricFlag.FPTemplate384Ansi:
                        finger_Scan_Type = 1;
                        break;
                    default:
                        finger_Scan_Type = 0;
                        break;
                }
                // Ping, Connect and Disconnect all use the device record's IP, port and
                // CollectMode, with CollectMode cast to the connection-type value those calls
                // take.
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ResultCode = 66;
                    return false;
                }
                uint Timeout = 500;
                if (!Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode, ref Timeout, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                // finger is an instance field that receives both scans. The index argument 0 and
                // then 1 places each capture in its own 384-byte half of finger.data, so the
                // second scan adds to the first instead of replacing it.
                finger = Util.AllocateStructure<BS2Fingerprint>();
                uint fingerIndex;
                this.BS2ErrorCode = (BS2ErrorCode)API.BS2_ScanFingerprintEx(GlobalVariabl.Suprema2Context, device.Id, ref finger, 0, 40, finger_Scan_Type, out fingerIndex, null);
                // Both scans must succeed. A failure of either one returns 69 with no retry, and
                // the finally block still disconnects.
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 69;
                    return false;
                }
                Thread.Sleep(500);
                if (API.BS2_ScanFingerprintEx(GlobalVariabl.Suprema2Context, device.Id, ref finger, 1, 40, finger_Scan_Type, out fingerIndex, null) != (int)Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 69;
                    return false;
                }
                // Only BS2 device types have the two captures checked against each other on the
                // device; other types return the templates without this check. A mismatch result
                // gives 397, and any other verify failure gives 69.
                if (device.Type == Enums.DeviceType.BS2)
                {
                    this.BS2ErrorCode = (BS2ErrorCode)API.BS2_VerifyFingerprint(GlobalVariabl.Suprema2Context, device.Id, ref finger);
                    if (BS2ErrorCode == Suprema.BS2ErrorCode.BS_SDK_ERROR_NOT_SAME_FINGERPRINT)
                    {
                        ResultCode = 397;// finger print quality is too low
                        return false;
                    }
                    else if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 69;
                        return false;
                    }
                }
                // The result is a new 768-byte array holding both templates back to back. The
                // caller's previous array is replaced, not filled.
                Template = new byte[768];
                Array.Copy(finger.data, 0, Template, 0, 768);

                // The two sums cover the first template (bytes 0–383) and the second (bytes
                // 384–767) separately. Each byte is at most 255, so a sum is at most 384 × 255 =
                // 97920 and fits in an int; a first half of all 1s gives CheckSum 384.
                CheckSum = 0;
                for (int i = 0; i < 384; i++)
                {
                    CheckSum += Template[i];
                }
                CheckSumConfirm = 0;
                for (int i = 384; i < 768; i++)
                {
                    CheckSumConfirm += Template[i];
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "GetLiveFinger", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(device.Id, (uint)device.CollectMode, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Scan live card
        /// </summary>
        /// <param name="DevID">Device Hardware ID</param>
        /// <param name="IP">Device IP Address</param>
        /// <param name="Port">Device Port</param>
        /// <param name="ConType">Communication protocol Enum</param>
        /// <param name="CardID">Card serial number</param>
        /// <param name="CardCustomID">card serial number complementary</param>
        /// <param name="ResultCode">Operation result code</param>
        /// <returns></returns>
        public bool ScanLiveCard(uint DevID, string IP, ushort Port, uint ConType, ref uint CardID, ref uint CardCustomID, ref ushort ResultCode)
        {
            try
            {
                // card is an instance field; BS2_ScanCard fills it through its out parameter once
                // the connection is open.
                card = new BS2Card();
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
                BS2ErrorCode = (BS2ErrorCode)API.BS2_ScanCard(GlobalVariabl.Suprema2Context, DevID, out card, null);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // A failed card scan returns 91. Like the other failure paths, it leaves
                    // CardID and CardCustomID unchanged.
                    ResultCode = 91;
                    return false;
                }
                // The card union is read as a BS2CSNCard to reach its raw data bytes.
                csnCard = Util.ConvertTo<BS2CSNCard>(card.cardUnion);
                // Reversing data and reading it little-endian takes bytes from the end of the
                // buffer in big-endian order. CardID is therefore the last four bytes, so data
                // ending 12 34 56 78 gives 0x12345678. Reverse() runs separately on each line
                // against the unchanged data.
                CardID = BitConverter.ToUInt32(csnCard.data.Reverse().ToArray(), 0);
                // CardCustomID is the four bytes just before those, read the same way: data ending
                // 9A BC DE F0 12 34 56 78 gives 0x9ABCDEF0.
                CardCustomID = BitConverter.ToUInt32(csnCard.data.Reverse().ToArray(), 4);
                // Success writes 1000 here, whereas GetSuprema2SimpleDeviceInfo leaves ResultCode
                // untouched on success.
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "ScanLiveCard", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// reset Device
        /// </summary>
        /// <param name="DevID">Device Hardware ID</param>
        /// <param name="IP">Device IP Address</param>
        /// <param name="Port">Device Port</param>
        /// <param name="ConType">Communication protocol Enum</param>
        /// <param name="ResultCode">Operation result code</param>
        /// <returns></returns>
        public bool ResetDevice(uint DevID, string IP, ushort Port, uint ConType, ref ushort ResultCode)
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
                // A failed reboot request returns 211. The finally block calls Disconnect after
                // the reboot request whether it succeeded or not.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_RebootDevice(GlobalVariabl.Suprema2Context, DevID);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 211;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "ResetDevice", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Template checksum
        /// </summary>
        /// <param name="Template">Suprema finger template(768 bytes)</param>
        /// <returns></returns>
        private int TemplateChecksum(byte[] Template)
        {
            try
            {
                // Sums every byte of the template as an int. For a 768-byte template the largest
                // total is 768 × 255 = 195840. An empty array gives 0, and a null array throws
                // inside the try, is logged and also gives 0, so a result of 0 does not tell these
                // cases apart.
                int result = 0;
                foreach (var item in Template)
                {
                    result += item;
                }
                return result;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "TemplateChecksum", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return 0;
            }
        }

        /// <summary>
        /// Release UserBlob structure
        /// </summary>
        /// <param name="userBlob">UserBlob structure</param>
        /// <returns>true success false fail</returns>
        private bool ReleaseUserBlob(BS2UserBlob userBlob)
        {
            try
            {
                // Each of the three SDK-allocated arrays is released only when its count on the
                // user record is above zero. Each release has its own try, so a failure on cards
                // does not stop fingers and faces from being released. Exceptions are dropped
                // without logging, and the method returns true in every case.
                if (userBlob.user.numCards > 0)
                {
                    // BS2_ReleaseObject hands the card block back to the SDK that allocated it.
                    API.BS2_ReleaseObject(userBlob.cardObjs);
                    userBlob.cardObjs = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (userBlob.user.numFingers > 0)
                {
                    API.BS2_ReleaseObject(userBlob.fingerObjs);
                    userBlob.fingerObjs = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (userBlob.user.numFaces > 0)
                {
                    API.BS2_ReleaseObject(userBlob.faceObjs);
                    userBlob.faceObjs = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Release Suprema2 Face Ex
        /// </summary>
        /// <param name="userBlob">Userblob structure</param>
        /// <returns></returns>
        private bool ReleaseUserBlob(BS2UserFaceExBlob userBlob)
        {
            // Performs the same three guarded releases as the BS2UserBlob overload, for the
            // face-Ex blob, which carries the same cardObjs, fingerObjs and faceObjs members and
            // counts.
            try
            {
                if (userBlob.user.numCards > 0)
                {
                    API.BS2_ReleaseObject(userBlob.cardObjs);
                    userBlob.cardObjs = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (userBlob.user.numFingers > 0)
                {
                    API.BS2_ReleaseObject(userBlob.fingerObjs);
                    userBlob.fingerObjs = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (userBlob.user.numFaces > 0)
                {
                    API.BS2_ReleaseObject(userBlob.faceObjs);
                    userBlob.faceObjs = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Upgrade firmware file
        /// </summary>
        /// <param name="DevID">Device Hardware ID</param>
        /// <param name="IP">Device IP Address</param>
        /// <param name="Port">Device Port</param>
        /// <param name="ConType">Communication protocol Enum</param>
        /// <param name="FilePath">Firmware Path</param>
        /// <param name="ResultCode">Operation result code</param>
        /// <returns></returns>
        public bool UpgradeFirmware(uint DevID, string IP, ushort Port, uint ConType, string FilePath, ref ushort ResultCode)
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
                // The model name is read from the factory config before any file is loaded, so a
                // file that does not match the model is rejected with 459 before anything is sent
                // to the device. A failed config read returns 361.
                BS2FactoryConfig = new BS2FactoryConfig();
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFactoryConfig(GlobalVariabl.Suprema2Context, DevID, out BS2FactoryConfig);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 361;
                    return false;
                }
                // modelName is a fixed-size byte array; trimming the trailing NULs leaves only the
                // model text for the switch to compare.
                string DeviceModel = Encoding.ASCII.GetString(BS2FactoryConfig.modelName).TrimEnd('\0');
                // Only the file name without folder or extension is compared, and the comparison
                // ignores case through ToUpper. A path like C:\fw\bln2_x.bin gives "BLN2_X", which
                // passes for BLR-OC and BLN-OC devices.
                string FirmwareModel = Path.GetFileNameWithoutExtension(FilePath);
                switch (DeviceModel)
                {
                    case "BLR-OC":
                    case "BLN-OC":
                        {
                            if (!FirmwareModel.ToUpper().Contains("BLN2"))
                            {
                                ResultCode = 459;
                                return false;
                            }
                            break;
                        }
                    // BS2-OMPW needs the file name to contain the model name itself. Any model not
                    // listed falls to default and has no file name check.
                    case "BS2-OMPW":
                        {
                            if (FirmwareModel.ToUpper().Contains(DeviceModel.ToUpper()))
                            {

                            }
                            else
                            {
                                ResultCode = 459;
                                return false;
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                firmwareData = IntPtr.Zero;
                uint firmwareDataSize;
                // LoadBinary places the file in unmanaged memory and reports its size. If loading
                // fails, the method returns false without setting ResultCode.
                if (Util.LoadBinary(FilePath, out firmwareData, out firmwareDataSize))
                {
                    // The callback delegate is held in a field while the native upgrade runs,
                    // which keeps it reachable for the garbage collector until the call returns.
                    // The field is cleared afterwards.
                    cbOnProgressChanged = new API.OnProgressChanged(FirmwareProgressChanged);
                    var x = (BS2ErrorCode)API.BS2_UpgradeFirmware(GlobalVariabl.Suprema2Context, DevID, firmwareData, firmwareDataSize, 0, cbOnProgressChanged);
                    // The unmanaged firmware buffer is freed as soon as the upgrade call returns
                    // and before its result is checked, so it is released on both success (1000)
                    // and failure (458).
                    Marshal.FreeHGlobal(firmwareData);
                    cbOnProgressChanged = null;
                    if (x != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 458;
                        return false;
                    }
                    ResultCode = 1000;
                    return true;
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "ResetDevice", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Firmware progress changed
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="progressPercentage"></param>
        private void FirmwareProgressChanged(uint deviceId, uint progressPercentage)
        {
        }

        /// <summary>
        /// Check advanced date/time settings for suprema2
        /// </summary>
        /// <param name="device">Device model</param>
        public void CheckAddvencedDateTimeSettingsForSuprema2(Device_DB device)
        {
            try
            {

                // Each block checks the device flag first, so IsSetTimerequired, which opens its
                // own connection, runs only when that flag is set. With both flags set, it can run
                // twice in one call.
                if (device.IsActiveMehr && IsSetTimerequired(device.Id))
                {
                    // Dates are compared in the Persian calendar against the local clock. This
                    // block handles month 6 day 30 from hour 22 onward, all of month 6 day 31 and
                    // all of month 7 day 1. Each match sends DateTime.Now to the device and, on
                    // success, records operation result 2 for the device.
                    PersianCalendar calendar = new PersianCalendar();
                    if (calendar.GetMonth(DateTime.Now) == 6 && calendar.GetDayOfMonth(DateTime.Now) == 30 && calendar.GetHour(DateTime.Now) >= 22)
                    {
                        if (SetDevTime(device.Id, device.Ip, device.Port, (uint)device.CollectMode, DateTime.Now))
                        {
                            SQLUpdatee Update = new SQLUpdatee();
                            Update.UpdateTblDeviceSetOperationResultWhereDevID(device.Id, 2, true);
                        }
                    }
                    // The three conditions exclude each other by day, so at most one SetDevTime
                    // call from this block runs per invocation.
                    if (calendar.GetMonth(DateTime.Now) == 6 && calendar.GetDayOfMonth(DateTime.Now) == 31)
                    {
                        if (SetDevTime(device.Id, device.Ip, device.Port, (uint)device.CollectMode, DateTime.Now))
                        {
                            SQLUpdatee Update = new SQLUpdatee();
                            Update.UpdateTblDeviceSetOperationResultWhereDevID(device.Id, 2, true);
                        }
                    }
                    if (calendar.GetMonth(DateTime.Now) == 7 && calendar.GetDayOfMonth(DateTime.Now) == 1)
                    {
                        if (SetDevTime(device.Id, device.Ip, device.Port, (uint)device.CollectMode, DateTime.Now))
                        {
                            SQLUpdatee Update = new SQLUpdatee();
                            Update.UpdateTblDeviceSetOperationResultWhereDevID(device.Id, 2, true);
                        }
                    }
                }
                // This block does the same on Persian month 1 day 2 and records operation result
                // 1.
                if (device.IsActiveFarvardin && IsSetTimerequired(device.Id))
                {
                    PersianCalendar calendar = new PersianCalendar();
                    if (calendar.GetMonth(DateTime.Now) == 1 && calendar.GetDayOfMonth(DateTime.Now) == 2)
                    {
                        if (SetDevTime(device.Id, device.Ip, device.Port, (uint)device.CollectMode, DateTime.Now))
                        {
                            SQLUpdatee Update = new SQLUpdatee();
                            Update.UpdateTblDeviceSetOperationResultWhereDevID(device.Id, 1, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the device commands, this method logs errors and then rethrows them, so
                // the caller receives the exception.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "CheckAddvencedDateTimeSettings", ex, "", EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Is set Survema device timing required
        /// </summary>
        /// <param name="DevID">Device Hardware ID</param>
        /// <returns></returns>
        public bool IsSetTimerequired(uint DevID)
        {
            try
            {
                ushort ResultCode = 0;
                uint param = 0;
                // GetDevTime reads on an open connection, so the device of the device list is
                // connected around it. The result is not checked: if the device is not in the list
                // or reading fails, param stays 0, the difference is large and the method returns true.
                Device_DB device = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                uint Timeout = 500;
                // Connect is tried only when the device is in GlobalVariabl.DeviceList, and
                // Disconnect is called only after Connect succeeded.
                if (device != null && Connect(DevID, device.Ip, device.Port, (uint)device.CollectMode, ref Timeout, ref BS2ErrorCode))
                {
                    GetDevTime(DevID, ref param, ref ResultCode);
                    Disconnect(DevID, (uint)device.CollectMode, ref BS2ErrorCode);
                }
                DateAndTimeFunctions timer = new DateAndTimeFunctions();
                // Both values are in the unit produced by the Suprema time conversion. An int
                // minus a uint is computed as a long, so the subtraction cannot wrap before
                // Math.Abs. A gap above 300 returns true; device time 1000 against local time 1250
                // gives 250, so the method returns false.
                Int32 currentDateTimeSP = Convert.ToInt32(timer.ConvertLocalDateTimeToSupremaTime());
                var Diff = Math.Abs(currentDateTimeSP - param);
                if (Diff > 300)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception, including a failed conversion, is treated as meaning the time
                // must be set.
                return true;
            }
        }

        /// <summary>
        /// Scan Live Face
        /// </summary>
        /// <param name="DevID">Device Hardware ID</param>
        /// <param name="IP">Device IP Address</param>
        /// <param name="Port">Device Port</param>
        /// <param name="ConType">Communication protocol Enum</param>
        /// <param name="F2">Face template</param>
        /// <param name="ResultCode">Operation result</param>
        /// <returns></returns>
        public bool ScanLiveFace(uint DevID, string IP, ushort Port, uint ConType, ref AccessControlViewModel.UserBiometricData.Face2 F2, ref ushort ResultCode)
        {
            try
            {
                // F2 is replaced at the start, so on any failure the caller receives an empty
                // Face2 instead of its old value.
                F2 = new AccessControlViewModel.UserBiometricData.Face2();
                // BS2_ScanFace fills an array the caller supplies, so one element is allocated and
                // only element 0 is read afterwards.
                BS2Face[] faces = Util.AllocateStructureArray<BS2Face>(1);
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
                Console.WriteLine("Trying to get face config");
                byte enroll;
                BS2FaceConfig faceConf;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFaceConfig(GlobalVariabl.Suprema2Context, DevID, out faceConf);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 84; //error Not get Face Config
                    return false;
                }
                // The scan threshold is the device's own enroll threshold, so the face config read
                // must succeed first. A failure of either the config read or the scan gives 84.
                enroll = faceConf.enrollThreshold;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_ScanFace(GlobalVariabl.Suprema2Context, DevID, faces, enroll, null);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 84;//error Scan Live Face
                    return false;
                }
                // The image and template arrays are assigned by reference from the scanned
                // structure, and the SDK's unsigned length is cast to int.
                F2.ImageData = faces[0].imageData;
                F2.ImageLen = (int)faces[0].imageLen;
                F2.Flag = faces[0].flag;
                F2.Index = faces[0].faceIndex;
                F2.NumOfTemplates = faces[0].numOfTemplate;
                F2.Template = faces[0].templateData;
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "ScanLiveCard", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Scan Live Face
        /// </summary>
        /// <param name="DevID">Device Hardware ID</param>
        /// <param name="IP">Device IP Address</param>
        /// <param name="Port">Device Port</param>
        /// <param name="ConType">Communication protocol Enum</param>
        /// <param name="F2">Face Template</param>
        /// <param name="ResultCode">Operation result</param>
        /// <returns></returns>
        public bool ScanLiveFaceF2(uint DevID, string IP, ushort Port, uint ConType, ref AccessControlViewModel.UserBiometricData.FaceF2 F2, ref ushort ResultCode)
        {
            try
            {
                // F2 and its templates list are created before any return, so the caller always
                // gets a non-null, possibly empty list.
                F2 = new AccessControlViewModel.UserBiometricData.FaceF2();
                F2.templates = new List<AccessControlViewModel.UserBiometricData.FaceF2Template>();
                // One BS2FaceExWarped is scanned; it carries the visible image, the infrared image
                // and an array of extended templates.
                BS2FaceExWarped[] faceEx = Util.AllocateStructureArray<BS2FaceExWarped>(1);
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
                Console.WriteLine("Trying to get face config");
                byte enroll;
                BS2FaceConfig faceConf;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFaceConfig(GlobalVariabl.Suprema2Context, DevID, out faceConf);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 84; //error Not get Face Config
                    return false;
                }
                enroll = faceConf.enrollThreshold;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_ScanFaceEx(GlobalVariabl.Suprema2Context, DevID, faceEx, enroll, null);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 84;//error Scan Live Face
                    return false;
                }
                F2.ImageData = faceEx[0].imageData;
                F2.IRImageData = faceEx[0].irImageData;
                F2.IRImageLenght = (int)faceEx[0].irImageLen;
                F2.ImageLen = (int)faceEx[0].imageLen;
                F2.Flag = faceEx[0].flag;
                F2.ImageIndex = faceEx[0].faceIndex;
                // One FaceF2Template is built for each template counted in numOfTemplate, with
                // Index set to its 0-based position. Convert.ToBoolean maps an isIR of 0 to false
                // and any other value to true.
                for (int i = 0; i < faceEx[0].numOfTemplate; i++)
                {

                    AccessControlViewModel.UserBiometricData.FaceF2Template face = new AccessControlViewModel.UserBiometricData.FaceF2Template();
                    face.Index = Convert.ToByte(i);
                    face.Template = faceEx[0].templateEx[i].data;
                    face.IsIR = Convert.ToBoolean(faceEx[0].templateEx[i].isIR);
                    F2.templates.Add(face);
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "ScanLiveCard", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Save face image
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="imageData"></param>
        /// <param name="nLength"></param>
        /// <returns></returns>
        private bool SaveFaceImage(string filename, byte[] imageData, int nLength)
        {
            try
            {
                // Only the first nLength bytes are written, because the buffer may be longer than
                // the image length recorded with it. A negative nLength, or one larger than the
                // buffer, makes the copy throw, and the method returns false.
                byte[] image = new byte[nLength];
                Buffer.BlockCopy(imageData, 0, image, 0, nLength);

                // FileMode.CreateNew fails when the file already exists, so an existing file is
                // never overwritten; that case is logged and also returns false.
                FileStream fs = new FileStream(filename, FileMode.CreateNew, FileAccess.ReadWrite);
                BinaryWriter w = new BinaryWriter(fs);
                w.Write(image);
                w.Close();
                fs.Close();
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "SaveFaceImage", ex, "", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Convert face template to image f2
        /// </summary>
        /// <param name="UserID">User ID</param>
        /// <param name="FaceIndex">Face Index</param>
        /// <param name="ResultCode">Operation Result Code</param>
        /// <returns></returns>
        public bool ConvertFaceTemplateF2ToImage(UInt64 UserID, byte FaceIndex, ref ushort ResultCode)
        {
            try
            {
                // FaceIndex comes from the caller as a 1-based value and must be 1 or 2. The
                // non-short-circuit | evaluates both comparisons but gives the same result as ||.
                if (FaceIndex < 1 | FaceIndex > 2)
                {
                    ResultCode = 74;//face index must be 1 to 2
                    return false;
                }
                ResultCode = 0;
                SQLSelectt Select = new SQLSelectt();
                AccessControlViewModel.UserBiometricData UBiometric = new AccessControlViewModel.UserBiometricData();
                // Loads only this user's F2 face records from the database. A failed load returns
                // 488.
                if (!Select.GetBioMetricDataOfOneUserFromDB(UserID, (uint)Enums.UserBioMetricFlag.FaceSupremaF2, ref UBiometric))
                {
                    ResultCode = 488; // error convert face template to image 
                    return false;
                }
                // The 1-based FaceIndex is matched against the 0-based ImageIndex, so FaceIndex 2
                // selects the record with ImageIndex 1. No match returns 526.
                AccessControlViewModel.UserBiometricData.FaceF2 face = UBiometric.SupremaFaceF2.Find(x => x.ImageIndex == FaceIndex - 1);
                if (face == null || UBiometric.SupremaFaceF2.Count == 0)
                {
                    ResultCode = 526; // error image size 0
                    return false;
                }
                // The image always goes to the same file name under UserImage in the application's
                // base directory. Because SaveFaceImage uses CreateNew, a later export to this
                // path fails while an earlier file is still there.
                string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserImage", "GetFromFaceTemplate.jpg");
                SaveFaceImage(imagePath, face.ImageData, face.ImageLen);
                return true;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "ConvertFaceTemplateToImage", ex, "", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Convert face template to image
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="FaceIndex"></param>
        /// <param name="ResultCode"></param>
        /// <returns></returns>
        public bool ConvertFaceTemplateToImage(UInt64 UserID, byte FaceIndex, ref ushort ResultCode)
        {
            try
            {
                // Follows the same flow as ConvertFaceTemplateF2ToImage for the older face
                // records. FaceIndex runs from 1 to 5 and is matched against the 0-based Index in
                // SupremaFace2, so FaceIndex 3 selects Index 2.
                if (FaceIndex < 1 | FaceIndex > 5)
                {
                    ResultCode = 74;//face index must be 1 to 5
                    return false;
                }
                ResultCode = 0;
                SQLSelectt Select = new SQLSelectt();
                AccessControlViewModel.UserBiometricData UBiometric = new AccessControlViewModel.UserBiometricData();
                if (!Select.GetBioMetricDataOfOneUserFromDB(UserID, (uint)Enums.UserBioMetricFlag.FaceSuprema, ref UBiometric))
                {
                    ResultCode = 488; // error convert face template to image 
                    return false;
                }
                AccessControlViewModel.UserBiometricData.Face2 face = UBiometric.SupremaFace2.Find(x=>x.Index == FaceIndex-1);
                if(face == null || UBiometric.SupremaFace2.Count == 0)
                {
                    ResultCode = 526; // error image size 0
                    return false;
                }
                string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserImage", "GetFromFaceTemplate.jpg");
                SaveFaceImage(imagePath, face.ImageData, face.ImageLen);
                return true;
                
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "ConvertFaceTemplateToImage", ex, "", EventLogEntryType.Error);
                return false;
            }
        }

        #endregion

        #region logs
        /// <summary>
        /// Reads event logs from a directory of device log files instead of a live device, keeps
        /// those in the date range, and converts them into DeviceLog entries. recordType then keeps
        /// all entries, only T&amp;A events, or only the other events.
        /// </summary>
        public bool GetLogsFromFlashMemory(string DirectoryPath, DateTime fromDate, DateTime toDate, Enums.RecordType recordType, ref List<AccessControlViewModel.DeviceLog> Logs, ref Enums.ServerResultCode ResultCode)
        {
            try
            {
                Type logType = typeof(BS2Event);
                int logSize = Marshal.SizeOf(logType);

                // The date range is the only filter value set here; uid, logCode and logOption are
                // all passed as zero.
                uid = IntPtr.Zero;
                Logs = new List<AccessControlViewModel.DeviceLog>();

                ushort logCode = 0;
                byte logOption = 0;

                IntPtr pLogs = IntPtr.Zero;
                var x = Marshal.StringToHGlobalAnsi(DirectoryPath);
                uint nLog;
                // The directory path is passed as an ANSI copy in unmanaged memory, and both dates
                // are converted to Suprema timestamps for the SDK.
                this.BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFilteredLogFromDir(GlobalVariabl.Suprema2Context,
                                                                           x,
                                                                           uid,
                                                                           logCode,
                                                                           (uint)AccessControlCommon.DateAndTimeFunctions.ConvertDateTimeToSupremaTime(fromDate),
                                                                           (uint)AccessControlCommon.DateAndTimeFunctions.ConvertDateTimeToSupremaTime(toDate),
                                                                           logOption,
                                                                           out pLogs,
                                                                           out nLog
                                                                           );
                // The ANSI path copy is freed right after the call. Any SDK failure is reported to
                // the caller as ConnectionFailed.
                Marshal.FreeHGlobal(x);
                if (this.BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = Enums.ServerResultCode.ConnectionFailed;
                    return false;
                }

                if (nLog > 0)
                {
                    // deviceConfig.dat in the same directory is read only when logs were found,
                    // and its first line sets the device type for every entry. An empty file gives
                    // a null line, so the later ToLower throws and the outer catch returns false.
                    StreamReader reader = new StreamReader(Path.Combine(DirectoryPath, "deviceConfig.dat"));
                    string DevType = reader.ReadLine();
                    reader.Close();
                    IntPtr Next = pLogs;
                    // pLogs points to nLog BS2Event structures laid out back to back, so each step
                    // advances by Marshal.SizeOf(BS2Event); the third entry starts at pLogs + 2 ×
                    // logSize.
                    for (int i = 0; i < (long)nLog; i++)
                    {
                        var log = (BS2Event)Marshal.PtrToStructure(Next, logType);
                        Next = (IntPtr)((Int64)((IntPtr)Next) + logSize);
                        AccessControlViewModel.DeviceLog dLog = new AccessControlViewModel.DeviceLog();

                        try
                        {
                            // userID is a NUL-padded ASCII byte field, and an empty value becomes
                            // 0. A non-numeric ID makes ToUInt64 throw, which is logged under the
                            // name RecoverLogsFromDevice and also gives 0, so one bad entry does
                            // not stop the loop.
                            if (Encoding.ASCII.GetString(log.userID).TrimEnd('\0') == "")
                            {
                                dLog.UserID = 0;
                            }
                            else
                            {
                                dLog.UserID = Convert.ToUInt64(Encoding.ASCII.GetString(log.userID).TrimEnd('\0'));
                            }
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "RecoverLogsFromDevice", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                            dLog.UserID = 0;
                        }
                        //convert datetime
                        dLog.DeviceID = log.deviceID;
                        dLog.DateTime = DateAndTimeFunctions.ConvertUnixTimeStampToMiladi(log.dateTime);
                        dLog.EventID = Convert.ToInt32(log.code);
                        // A param of 0 is stored as 255 and any other value is kept, so DeviceTNA
                        // is never 0: param 3 stays 3.
                        dLog.DeviceTNA = log.param == 0 ? 255 : Convert.ToInt32(log.param);
                        // The lowercased type line is tested for "bs2", then "bsa2", then "fs2",
                        // and the first match wins. Anything else is treated as MHFP.
                        if (DevType.ToLower().Contains("bs2"))
                        {
                            dLog.DeviceType = Enums.DeviceType.BS2;
                        }
                        else if (DevType.ToLower().Contains("bsa2"))
                        {
                            dLog.DeviceType = Enums.DeviceType.BSA2;
                        }
                        else if (DevType.ToLower().Contains("fs2"))
                        {
                            dLog.DeviceType = Enums.DeviceType.FS2;
                        }
                        else { dLog.DeviceType = Enums.DeviceType.MHFP; }
                        // Entries read this way carry a fixed DevIP text in place of an address,
                        // and an empty card number.
                        dLog.DevIP = "usb memory Device";
                        dLog.CardNO = "";
                        // Membership in GlobalVariabl.Suprema2TNAeventsID decides which entries
                        // are T&A events. A recordType outside these three cases adds nothing, so
                        // the list comes back empty while the method still returns true.
                        switch (recordType)
                        {
                            case Enums.RecordType.All:
                                Logs.Add(dLog);
                                break;
                            case Enums.RecordType.TNAEvent:
                                if (GlobalVariabl.Suprema2TNAeventsID.Contains(dLog.EventID))
                                {
                                    Logs.Add(dLog);
                                }
                                break;
                            case Enums.RecordType.GeneralEvent:
                                if (!GlobalVariabl.Suprema2TNAeventsID.Contains(dLog.EventID))
                                {
                                    Logs.Add(dLog);
                                }
                                break;
                        }
                    }
                    // The SDK-allocated log array is released only after every entry has been
                    // copied into managed DeviceLog objects.
                    API.BS2_ReleaseObject(pLogs);
                }
                if (uid != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(uid);
                }
                // ResultCode is written only on failure, so success leaves the caller's value
                // unchanged.
                return true;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DataAccessLayer, "GetLogsFromFlashMemory", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }
        #endregion
    }
}
