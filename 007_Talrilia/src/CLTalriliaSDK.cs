using DAL;
using EncryptionLayer;
using System;
using System.Collections.Generic;
using TalriliaSDK;
using Suprema;
using AccessControlViewModel;
using AccessControlCommon;

using AccessControlEnums;
using System.Text;
using System.Linq;
using System.Data;
using System.Diagnostics;
using Enums = AccessControlEnums.Enums;

namespace Talrilia
{
    /// <summary>
    /// Bridges the application's device, user and log model to the TalriliaSDK wrapper. Most public
    /// methods look the device up in GlobalVariabl.DeviceList, ping it, call one wrapper operation
    /// and report through a ref ResultCode, where 1000 means success, 79 means the device is not in
    /// the list and 66 means no ping reply.
    /// </summary>
    public class CLTalriliaSDK
    {

        #region Conver Device Setting Talrilia to Talrilia
        /// <summary>
        /// Maps the SDK model to the application's device type. Any model without a case, including
        /// a value outside the enum, falls back to Talrilia_Unknown instead of throwing.
        /// </summary>
        public Enums.DeviceType GetDeviceType(TalriliaSDK.Enums.Model DeviceModel)
        {
            try
            {
                switch (DeviceModel)
                {
                    case TalriliaSDK.Enums.Model.Unknown:
                        return Enums.DeviceType.Talrilia_Unknown;
                    case TalriliaSDK.Enums.Model.BioStar:
                        return Enums.DeviceType.Talrilia_BioStar;
                    case TalriliaSDK.Enums.Model.BioLite:
                        return Enums.DeviceType.Talrilia_BioLight;
                    case TalriliaSDK.Enums.Model.FaceStation:
                        return Enums.DeviceType.Talrilia_FaceStation;
                    case TalriliaSDK.Enums.Model.FaceLite:
                        return Enums.DeviceType.Talrilia_FaceLight;
                    case TalriliaSDK.Enums.Model.Xpass:
                        return Enums.DeviceType.Talrilia_Xpass;
                    case TalriliaSDK.Enums.Model.XpassSlim:
                        return Enums.DeviceType.Talrilia_XpassSlim;
                    default:
                        return Enums.DeviceType.Talrilia_Unknown;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceType", ex, "Device model in SDK: " + DeviceModel.ToString());
                return  Enums.DeviceType.Talrilia_Unknown;
            }

        }

        /// <summary>
        /// This and the converters below are plain integer casts between matching enums. They stay
        /// correct only while both enums declare the same numeric values, and a value with no
        /// member on the target side passes through unchecked.
        /// </summary>
        public Enums.TalriliaManagerMaxCount GetDeviceManagerMaxCount(TalriliaSDK.Enums.ManagerMaxCount deviceManagerMaxCount)
        {
            return (Enums.TalriliaManagerMaxCount)deviceManagerMaxCount;
        }

        public Enums.TalriliaLanguage GetDeviceLanguage(TalriliaSDK.Enums.Language deviceLanguage)
        {
            return (Enums.TalriliaLanguage)deviceLanguage;
        }

        public Enums.TalriliaRelayTimeOut GetDeviceRelayTimeout(TalriliaSDK.Enums.RelayTimeOut deviceRelayTimeout)
        {
            return (Enums.TalriliaRelayTimeOut)deviceRelayTimeout;
        }

        public Enums.TalriliaSerialBaudRate GetDeviceBaudrate(TalriliaSDK.Enums.SerialBaudRate deviceBaudrate)
        {
            return (Enums.TalriliaSerialBaudRate)deviceBaudrate;
        }

        public Enums.TalriliaSerialParity GetDeviceParity(TalriliaSDK.Enums.SerialParity deviceParity)
        {
            return (Enums.TalriliaSerialParity)deviceParity;
        }

        public Enums.TalriliaVerificationMode GetDeviceVerificationMode(TalriliaSDK.Enums.VerificationMode deviceVerificationMode)
        {
            return (Enums.TalriliaVerificationMode)deviceVerificationMode;
        }

        public Enums.TalriliaDateSeperator GetDeviceDateSeperator(TalriliaSDK.Enums.DateSeperator deviceDateSeperator)
        {
            return (Enums.TalriliaDateSeperator)deviceDateSeperator;
        }

        public Enums.TalriliaDoorControllingMode GetDeviceDoorContorllingMode(TalriliaSDK.Enums.DoorControllingMode deviceDoorControllingMode)
        {
            return (Enums.TalriliaDoorControllingMode)deviceDoorControllingMode;
        }

        public Enums.TalriliaDoorSensorType GetDeviceDoorSensorType(TalriliaSDK.Enums.DoorSensorType deviceDoorSensorType)
        {
            return (Enums.TalriliaDoorSensorType)deviceDoorSensorType;
        }

        public Enums.TalriliaAntiPassBack GetDeviceAntiPassBack(TalriliaSDK.Enums.AntiPassBack deviceAntiPassBack)
        {
            return (Enums.TalriliaAntiPassBack)deviceAntiPassBack;
        }

        public Enums.TalriliaDaylightOffset GetDeviceDaylightOffset(TalriliaSDK.Enums.DaylightOffset daylightOffset)
        {
            return (Enums.TalriliaDaylightOffset)daylightOffset;
        }

        public Enums.TalriliaPhotoSettings GetDevicePhotoSettings(TalriliaSDK.Enums.PhotoSettings photoSettings)
        {
            return (Enums.TalriliaPhotoSettings)photoSettings;
        }

        public Enums.TalriliaDoorStatus GetDeviceDoorStatus(TalriliaSDK.Enums.DoorStatus doorStatus)
        {
            return (Enums.TalriliaDoorStatus)doorStatus;
        }

        public Enums.TalriliaTrf_Precard GetDeviceTrf_Precard(TalriliaSDK.Enums.Trf_Precard trf_Precard)
        {
            return (Enums.TalriliaTrf_Precard)trf_Precard;
        }

        public Enums.TalriliaTrf_AntiPassback GetDeviceTrf_AntiPassback(TalriliaSDK.Enums.Trf_AntiPassback trf_AntiPassback)
        {
            return (Enums.TalriliaTrf_AntiPassback)trf_AntiPassback;
        }

        public Enums.TalriliaTrf_EventType GetDeviceTrf_EventType(TalriliaSDK.Enums.Trf_EventType trf_EventType)
        {
            return (Enums.TalriliaTrf_EventType)trf_EventType;
        }
        #endregion

        #region Convert talrilia to Device setting talrilia
        /// <summary>
        /// Reverse of the model mapping above. Talrilia_Unknown and every non-Talrilia device type
        /// all become Model.Unknown.
        /// </summary>
        public TalriliaSDK.Enums.Model GetDeviceType(Enums.DeviceType DeviceModel)
        {
            try
            {
                switch (DeviceModel)
                {
                    case Enums.DeviceType.Talrilia_BioStar:
                        return TalriliaSDK.Enums.Model.BioStar;
                    case Enums.DeviceType.Talrilia_BioLight:
                        return TalriliaSDK.Enums.Model.BioLite;
                    case Enums.DeviceType.Talrilia_FaceStation:
                        return TalriliaSDK.Enums.Model.FaceStation;
                    case Enums.DeviceType.Talrilia_FaceLight:
                        return TalriliaSDK.Enums.Model.FaceLite;
                    case Enums.DeviceType.Talrilia_Xpass:
                        return TalriliaSDK.Enums.Model.Xpass;
                    case Enums.DeviceType.Talrilia_XpassSlim:
                        return TalriliaSDK.Enums.Model.XpassSlim;
                    default:
                        return TalriliaSDK.Enums.Model.Unknown;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceType", ex, "Device model in SDK: " + DeviceModel.ToString());
                return TalriliaSDK.Enums.Model.Unknown;
            }

        }

        public TalriliaSDK.Enums.ManagerMaxCount GetDeviceManagerMaxCount(Enums.TalriliaManagerMaxCount deviceManagerMaxCount)
        {
            return (TalriliaSDK.Enums.ManagerMaxCount)deviceManagerMaxCount;
        }

        public TalriliaSDK.Enums.Language GetDeviceLanguage(Enums.TalriliaLanguage deviceLanguage)
        {
            return (TalriliaSDK.Enums.Language)deviceLanguage;
        }

        public TalriliaSDK.Enums.RelayTimeOut GetDeviceRelayTimeout(Enums.TalriliaRelayTimeOut deviceRelayTimeout)
        {
            return (TalriliaSDK.Enums.RelayTimeOut)deviceRelayTimeout;
        }

        public TalriliaSDK.Enums.SerialBaudRate GetDeviceBaudrate(Enums.TalriliaSerialBaudRate deviceBaudrate)
        {
            return (TalriliaSDK.Enums.SerialBaudRate)deviceBaudrate;
        }

        public TalriliaSDK.Enums.SerialParity GetDeviceParity(Enums.TalriliaSerialParity deviceParity)
        {
            return (TalriliaSDK.Enums.SerialParity)deviceParity;
        }

        public TalriliaSDK.Enums.VerificationMode GetDeviceVerificationMode(Enums.TalriliaVerificationMode deviceVerificationMode)
        {
            return (TalriliaSDK.Enums.VerificationMode)deviceVerificationMode;
        }

        public TalriliaSDK.Enums.DateSeperator GetDeviceDateSeperator(Enums.TalriliaDateSeperator deviceDateSeperator)
        {
            return (TalriliaSDK.Enums.DateSeperator)deviceDateSeperator;
        }

        public TalriliaSDK.Enums.DoorControllingMode GetDeviceDoorContorllingMode(Enums.TalriliaDoorControllingMode deviceDoorControllingMode)
        {
            return (TalriliaSDK.Enums.DoorControllingMode)deviceDoorControllingMode;
        }

        public TalriliaSDK.Enums.DoorSensorType GetDeviceDoorSensorType(Enums.TalriliaDoorSensorType deviceDoorSensorType)
        {
            return (TalriliaSDK.Enums.DoorSensorType)deviceDoorSensorType;
        }

        public TalriliaSDK.Enums.AntiPassBack GetDeviceAntiPassBack(Enums.TalriliaAntiPassBack deviceAntiPassBack)
        {
            return (TalriliaSDK.Enums.AntiPassBack)deviceAntiPassBack;
        }

        public TalriliaSDK.Enums.DaylightOffset GetDeviceDaylightOffset(Enums.TalriliaDaylightOffset daylightOffset)
        {
            return (TalriliaSDK.Enums.DaylightOffset)daylightOffset;
        }

        public TalriliaSDK.Enums.PhotoSettings GetDevicePhotoSettings(Enums.TalriliaPhotoSettings photoSettings)
        {
            return (TalriliaSDK.Enums.PhotoSettings)photoSettings;
        }

        public TalriliaSDK.Enums.DoorStatus GetDeviceDoorStatus(Enums.TalriliaDoorStatus doorStatus)
        {
            return (TalriliaSDK.Enums.DoorStatus)doorStatus;
        }

        public TalriliaSDK.Enums.Trf_Precard GetDeviceTrf_Precard(Enums.TalriliaTrf_Precard trf_Precard)
        {
            return (TalriliaSDK.Enums.Trf_Precard)trf_Precard;
        }

        public TalriliaSDK.Enums.Trf_AntiPassback GetDeviceTrf_AntiPassback(Enums.TalriliaTrf_AntiPassback trf_AntiPassback)
        {
            return (TalriliaSDK.Enums.Trf_AntiPassback)trf_AntiPassback;
        }

        public TalriliaSDK.Enums.Trf_EventType GetDeviceTrf_EventType(Enums.TalriliaTrf_EventType trf_EventType)
        {
            return (TalriliaSDK.Enums.Trf_EventType)trf_EventType;
        }
        #endregion

        /// <summary>
        /// Returns the wrapper's result as it is. ResultCode is written only on failure (619), so
        /// on success the caller's value is left unchanged.
        /// </summary>
        public bool TestConnectionToDevice(uint deviceID, string deviceIP, int devicePort, int devicePassword, ref string serialNumber, ref int backupNumber, ref string productCode, ref ushort ResultCode)
        {
            TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
            bool res;
            string errorMessage = null;
            System.Exception ex;

            res = talriliaWrapper.TestConnectionToDevice(deviceID, deviceIP, devicePort, devicePassword, ref serialNumber, ref backupNumber, ref productCode, ref errorMessage, out ex);
            if (!res)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "TestConnectionToDevice", ex, errorMessage);
                ResultCode = 619;
            }

            return res;
        }

        /// <summary>
        /// Reads settings from one address and returns a one-element list that describes that
        /// device. The firmware version is a fixed label because the settings structure carries
        /// none, and the model name doubles as the device name.
        /// </summary>
        public bool SearchDeviceTCP(string IP, uint DevID, short Port, int ComminucationPassword, ref List<DeviceSettingProperties> AllDeviceList, ref ushort ResultCode)
        {
            ResultCode = 0;
            Settings settings = new Settings();
            TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
            string errorMessage = null;
            System.Exception ex;
            if (!talriliaWrapper.GetSettings(DevID, IP, Port, ComminucationPassword, ref settings, ref errorMessage, out ex))
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SearchDeviceTCP", ex, errorMessage);
                ResultCode = 620;
                return false;
            }
            else
            {
                // AllDeviceList is replaced, not appended to, so any entries the caller passed in
                // are discarded.
                AllDeviceList = new List<DeviceSettingProperties>();
                DeviceSettingProperties Item = new DeviceSettingProperties()
                {
                    DevIP = IP,
                    DevPort = Port,
                    DevID = DevID,
                    DevFWver = "ناخوانا",
                    DevProductVer = settings.productCode,
                    DevKernel = settings.serialNumber,
                    DevType = GetDeviceType(settings.Model),
                    DevName = Convert.ToString(settings.Model),
                    IsActiveFirmwareUpgrade = false

                };
                AllDeviceList.Add(Item);
                ResultCode = 1000;
                return true;
            }
        }

        #region All Device Settings Paramiters

        /// <summary>
        /// Reads the full settings block from a configured device. The database operation flag is
        /// written before the ping, so it is set even when the device turns out to be unreachable.
        /// </summary>
        public bool GetDeviceSettings(uint DeviceID, ref TalriliaDeviceSettings settings, ref ushort ResultCode)
        {
            try
            {


                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceSettings", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }


                SQLUpdatee sqlupdate = new SQLUpdatee();
                if (!sqlupdate.SetDeviceTemplateOperationIntoDB(DeviceID, (int)AccessControlEnums.Enums.UserBioMetricFlag.OperationDeviceSettings, true))
                {
                    ResultCode = 495;
                    return false;
                }

                //Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceSettings", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                Settings settingTalrilia = null;
                System.Exception ex;

                if (!talriliaWrapper.GetSettings(DeviceID, device.Ip, device.Port, device.ConnectionPassword, ref settingTalrilia, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceSettings", ex, "talriliaWrapper.GetSettings() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 620;
                    return false;
                }

                // Capacity counters go through the constructor and configurable values through the
                // initializer. IP, port and password come from the local device record, not from
                // the device.
                settings = new TalriliaDeviceSettings(settingTalrilia.id
                , settingTalrilia.productCode
                , settingTalrilia.serialNumber
                , settingTalrilia.BackupNumber
                , GetDeviceType(settingTalrilia.Model)
                , settingTalrilia.UserCount
                , settingTalrilia.FingerCount
                , settingTalrilia.PasswordCount
                , settingTalrilia.SysLogCount
                , settingTalrilia.TrafficLogCount
                , settingTalrilia.CardCount
                , settingTalrilia.FaceCount)
                {
                    IP = device.Ip,
                    Port = (int)device.Port,
                    ConnectionPassword = device.ConnectionPassword,
                    ManagerMaxCount = GetDeviceManagerMaxCount(settingTalrilia.ManagerMaxCount),
                    Language = GetDeviceLanguage(settingTalrilia.language),
                    AutoPowerOff = settingTalrilia.AutoPowerOff,
                    DateTime = settingTalrilia.datetime,
                    CompanyName = settingTalrilia.companyName,
                    CompanyName1 = settingTalrilia.companyName1,
                    DepartmentsList = settingTalrilia.departmentsList,
                    RelayTimeOut = GetDeviceRelayTimeout(settingTalrilia.RelayTimeOut),
                    TrafficLogCountWarning = settingTalrilia.TrafficLogCountWarning,
                    MinTwoTrafficDuration = settingTalrilia.MinTwoTrafficDuration,
                    AutoSleepTime = settingTalrilia.AutoSleepTime,
                    UseFailedLog = settingTalrilia.UseFailedLog,
                    PhotoSettings = GetDevicePhotoSettings(settingTalrilia.PhotoSettings),
                    SerialBaudRate = GetDeviceBaudrate(settingTalrilia.SerialBaudRate),
                    SerialParity = GetDeviceParity(settingTalrilia.SerialParity),
                    DateSeperator = GetDeviceDateSeperator(settingTalrilia.DateSeperator),
                    VerificationMode = GetDeviceVerificationMode(settingTalrilia.VerificationMode),
                    DoorControllingMode = GetDeviceDoorContorllingMode(settingTalrilia.DoorControllingMode),
                    DoorSensorType = GetDeviceDoorSensorType(settingTalrilia.DoorSensorType),
                    DoorOpenTimeOut = settingTalrilia.DoorOpenTimeOut,
                    AntiPassBackEnabled = settingTalrilia.AntiPassBackEnabled,
                    SystemLogCountWarning = settingTalrilia.SystemLogCountWarning
                };
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceSettings", ex, "Device ID: " + DeviceID.ToString());
                // An unexpected exception resets ResultCode to 0, which separates it from the
                // specific failure codes above.
                ResultCode = 0;
                return false;
            }
        }

        /// <summary>
        /// Unlike the getter, this does not write the operation flag to the database. Conversion
        /// and wrapper failures both report 624, so the log entry is the only way to tell them
        /// apart.
        /// </summary>
        public bool SetDeviceSettings(uint DeviceID, TalriliaDeviceSettings settings, ref ushort ResultCode)
        {
            try
            {

                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);

                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceSettings", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }


                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceSettings", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                // This placeholder is replaced inside ValidateDeviceSettings, which builds a new
                // Settings instance.
                Settings settingTalrilia = new Settings();

                if (!ValidateDeviceSettings(settings, ref settingTalrilia))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceSettings", new Exception("The method ValidateDeviceSettings() returned with error. "), "Device ID: " + DeviceID.ToString());
                    ResultCode = 624;
                    return false;
                }

                System.Exception ex;
                if (!talriliaWrapper.SetSettings(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, settingTalrilia, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceSettings", ex, "talriliaWrapper.SetSettings() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 624;
                    return false;
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                // This path logs under the getter's name, so search for "GetDeviceSettings" when
                // tracing setter exceptions.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceSettings", ex, "Device ID: " + DeviceID.ToString());
                ResultCode = 0;
                return false;
            }
        }

        /// <summary>
        /// Converts the device settings to the SDK settings structure
        /// </summary>
        private bool ValidateDeviceSettings(TalriliaDeviceSettings settings, ref Settings deviceSettings)
        {
            try
            {
                deviceSettings = new Settings()
                {
                    id = settings.ID,
                    productCode = settings.ProductCode,
                    serialNumber = settings.SerialNumber,
                    BackupNumber = settings.BackupNumber,
                    Model = GetDeviceType(settings.DeviceModel),
                    UserCount = settings.UserCount,
                    FingerCount = settings.FingerCount,
                    PasswordCount = settings.PasswordCount,
                    SysLogCount = settings.SysLogCount,
                    TrafficLogCount = settings.TrafficLogCount,
                    CardCount = settings.CardCount

                };

                deviceSettings.FaceCount = settings.FaceCount;
                deviceSettings.ManagerMaxCount = GetDeviceManagerMaxCount(settings.ManagerMaxCount);
                deviceSettings.language = GetDeviceLanguage(settings.Language);
                deviceSettings.AutoPowerOff = settings.AutoPowerOff;
                deviceSettings.datetime = settings.DateTime;
                deviceSettings.companyName = settings.CompanyName;
                deviceSettings.companyName1 = settings.CompanyName1;
                deviceSettings.departmentsList = settings.DepartmentsList;
                deviceSettings.RelayTimeOut = GetDeviceRelayTimeout(settings.RelayTimeOut);
                deviceSettings.TrafficLogCountWarning = settings.TrafficLogCountWarning;
                deviceSettings.MinTwoTrafficDuration = settings.MinTwoTrafficDuration;
                deviceSettings.AutoSleepTime = settings.AutoSleepTime;
                deviceSettings.UseFailedLog = settings.UseFailedLog;
                deviceSettings.PhotoSettings = GetDevicePhotoSettings(settings.PhotoSettings);
                deviceSettings.SerialBaudRate = GetDeviceBaudrate(settings.SerialBaudRate);
                deviceSettings.SerialParity = GetDeviceParity(settings.SerialParity);
                deviceSettings.DateSeperator = GetDeviceDateSeperator(settings.DateSeperator);
                deviceSettings.VerificationMode = GetDeviceVerificationMode(settings.VerificationMode);
                deviceSettings.DoorControllingMode = GetDeviceDoorContorllingMode(settings.DoorControllingMode);
                deviceSettings.DoorSensorType = GetDeviceDoorSensorType(settings.DoorSensorType);
                deviceSettings.DoorOpenTimeOut = settings.DoorOpenTimeOut;
                deviceSettings.AntiPassBackEnabled = settings.AntiPassBackEnabled;
                deviceSettings.SystemLogCountWarning = settings.SystemLogCountWarning;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ValidateDeviceSettings", ex, "");
                return false;
            }
        }

        #endregion

        #region Get and Set Datetime
        /// <summary>
        /// IsTalriliaDevicesBusy is a single global flag. Every method sets it on entry and clears
        /// it in finally, so if two calls overlap, the first one to finish clears it while the
        /// other is still running.
        /// </summary>
        public bool GetDeviceDateTime(uint DeviceID, ref DateTime deviceDateTime, ref ushort ResultCode, bool IsActiveErrorLog = true)
        {
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);

                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceDateTime", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceDateTime", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                System.Exception ex;
                if (!talriliaWrapper.GetDateTime(DeviceID, device.Ip, device.Port, device.ConnectionPassword, ref deviceDateTime, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceDateTime", ex, "talriliaWrapper.GetDateTime() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 348;
                    return false;
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                // IsActiveErrorLog silences only the exception log. It lets periodic clock checks
                // stay quiet, but the device-lookup, ping and wrapper failures above still log.
                // This path leaves ResultCode unchanged.
                if (IsActiveErrorLog)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceDateTime", ex, "Device ID: " + DeviceID.ToString());

                }
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        /// <summary>
        /// On an exception ResultCode is reset to 0, unlike the getter.
        /// </summary>
        public bool SetDeviceDateTime(uint DeviceID, DateTime deviceDateTime, ref ushort ResultCode, bool IsActiveErrorLog = true)
        {
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceDateTime", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceDateTime", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                System.Exception ex;
                if (!talriliaWrapper.SetDateTime(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, deviceDateTime, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceDateTime", ex, "talriliaWrapper.SetDateTime() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 399;
                    return false;
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                if (IsActiveErrorLog)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceDateTime", ex, "Device ID: " + DeviceID.ToString());

                }
                ResultCode = 0;
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }


        /// <summary>
        /// Same flow as SetDeviceDateTime but calls the wrapper's silent variant. Its log entries
        /// reuse the "SetDeviceDateTime" labels.
        /// </summary>
        public bool SetDateTimeSilent(uint DeviceID, DateTime deviceDateTime, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDateTimeSilent", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceDateTime", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                System.Exception ex;
                if (!talriliaWrapper.SetDateTimeSilent(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, deviceDateTime, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceDateTime", ex, "talriliaWrapper.SetDateTime() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 399;
                    return false;
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceDateTime", ex, "Device ID: " + DeviceID.ToString());

                ResultCode = 0;
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        #endregion

        #region Get Logs

        /// <summary>
        /// Pulls logs the device has not reported yet and converts them. The output list is created
        /// first, so on any failure the caller receives an empty list rather than a stale one.
        /// </summary>
        public bool GetRealTimeLog(uint DeviceID, ref List<DeviceLog> logs, ref ushort ResultCode)
        {
            try
            {
                logs = new List<DeviceLog>();
                List<TalriliaSDK.Log> lst = new List<TalriliaSDK.Log>();
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetRealTimeLog", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ReadNewLogs", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;

                System.Exception ex;
                if (!talriliaWrapper.ReadNewLogs(DeviceID, device.Ip, device.Port, device.ConnectionPassword, ref lst, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ReadNewLogs", ex, "talriliaWrapper.GetDateTime() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 625;
                    return false;
                }

                foreach (var item in lst)
                {
                    DeviceLog log = new DeviceLog()
                    {
                        DeviceID = (uint)item.DeviceID,
                        DateTime = item.dt,
                        EventID = Convert.ToInt32(item.eventType),
                        DeviceType = device.Type
                    };
                    // Maps the pre-card function key to the TNA codes used downstream: In=0,
                    // Out=1, Break=2, Break_Return=3, OverTime=4. NoAction and any unknown value
                    // become 255. The same table appears in the recover methods and in
                    // OnLogRecived, so keep all copies in step.
                    switch (item.preCard)
                    {
                        case TalriliaSDK.Enums.Trf_Precard.NoAction:
                            log.DeviceTNA = 255;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.In:
                            log.DeviceTNA = 0;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Out:
                            log.DeviceTNA = 1;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break:
                            log.DeviceTNA = 2;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break_Return:
                            log.DeviceTNA = 3;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.OverTime:
                            log.DeviceTNA = 4;
                            break;
                        default:
                            log.DeviceTNA = 255;
                            break;

                    }
                    log.UserID = item.userID;
                    log.DevIP = device.Ip;
                    // The card number is not available from this log format, so it is always
                    // empty.
                    log.CardNO = "";
                    logs.Add(log);
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ReadNewLogs", ex, "Device ID: " + DeviceID.ToString());
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        


        #region Recover Logs
        /// <summary>
        /// Recovers logs by date range and user list. Only BioStar, BioLight, Xpass and XpassSlim
        /// are queried. Any other model skips the wrapper call and returns true with an empty list
        /// and ResultCode 1000.
        /// </summary>
        public bool RecoverLogs(uint DeviceID, DateTime fromDate, DateTime toDate, List<uint> userIDList, AccessControlEnums.Enums.RecordType recordType, ref List<DeviceLog> logs, ref ushort ResultCode)
        {
            try
            {
                logs = new List<DeviceLog>();
                List<TalriliaSDK.Log> lst = new List<TalriliaSDK.Log>();
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverLogs", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ReadNewLogs", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;

                if (device.Type == AccessControlEnums.Enums.DeviceType.Talrilia_BioStar || device.Type == AccessControlEnums.Enums.DeviceType.Talrilia_BioLight ||
                   device.Type == AccessControlEnums.Enums.DeviceType.Talrilia_Xpass || device.Type == AccessControlEnums.Enums.DeviceType.Talrilia_XpassSlim)
                {
                    System.Exception ex;
                    if (!talriliaWrapper.RecoverLogs(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, fromDate, toDate, userIDList, ref lst, ref errorMessage, out ex))
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ReadNewLogs", ex, "talriliaWrapper.RecoverLogs() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                        ResultCode = 625;
                        return false;
                    }
                }

                foreach (var item in lst)
                {
                    DeviceLog log = new DeviceLog()
                    {
                        DeviceID = (uint)item.DeviceID,
                        DateTime = item.dt,
                        EventID = Convert.ToInt32(item.eventType)
                    };
                    switch (item.preCard)
                    {
                        case TalriliaSDK.Enums.Trf_Precard.NoAction:
                            log.DeviceTNA = 255;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.In:
                            log.DeviceTNA = 0;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Out:
                            log.DeviceTNA = 1;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break:
                            log.DeviceTNA = 2;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break_Return:
                            log.DeviceTNA = 3;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.OverTime:
                            log.DeviceTNA = 4;
                            break;
                        default:
                            log.DeviceTNA = 255;
                            break;

                    }
                    log.UserID = item.userID;
                    log.DevIP = device.Ip;
                    log.CardNO = "";
                    log.DeviceType = device.Type;

                    // Filter on the recovered records. All keeps every record and Raw keeps only
                    // records with a non-zero UserID. Event, MissEvent and any other value add
                    // nothing, so those requests always return an empty list with success.
                    switch (recordType)
                    {
                        case Enums.RecordType.All:
                            logs.Add(log);
                            break;
                        case Enums.RecordType.Raw:
                            if (log.UserID != 0)
                            {
                                logs.Add(log);
                            }
                            break;
                        case Enums.RecordType.Event:
                            break;
                        case Enums.RecordType.MissEvent:
                            break;
                        default:
                            break;
                    }
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ReadNewLogs", ex, "Device ID: " + DeviceID.ToString());
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        /// <summary>
        /// Same as RecoverRealTimeLogs but uses the wrapper's RecoverLogs2 and has no model
        /// restriction.
        /// </summary>
        public bool RecoverRealTimeLogs2(uint DeviceID, DateTime fromDate, DateTime toDate, List<uint> userIDList, AccessControlEnums.Enums.RecordType recordType, ref List<DeviceLog> logs, ref ushort ResultCode)
        {
            try
            {
                logs = new List<DeviceLog>();
                List<TalriliaSDK.Log> lst = new List<TalriliaSDK.Log>();
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs2", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;

                System.Exception ex;
                if (!talriliaWrapper.RecoverLogs2(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, fromDate, toDate, userIDList, ref lst, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs", ex, "talriliaWrapper.RecoverRealTimeLogs() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 625;
                    return false;
                }


                foreach (var item in lst)
                {
                    DeviceLog log = new DeviceLog()
                    {
                        DeviceID = (uint)item.DeviceID,
                        DateTime = item.dt,
                        EventID = Convert.ToInt32(item.eventType)
                    };
                    switch (item.preCard)
                    {
                        case TalriliaSDK.Enums.Trf_Precard.NoAction:
                            log.DeviceTNA = 255;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.In:
                            log.DeviceTNA = 0;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Out:
                            log.DeviceTNA = 1;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break:
                            log.DeviceTNA = 2;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break_Return:
                            log.DeviceTNA = 3;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.OverTime:
                            log.DeviceTNA = 4;
                            break;
                        default:
                            log.DeviceTNA = 255;
                            break;

                    }
                    log.UserID = item.userID;
                    log.DevIP = device.Ip;
                    log.CardNO = "";
                    log.DeviceType = device.Type;

                    switch (recordType)
                    {
                        case Enums.RecordType.All:
                            logs.Add(log);
                            break;
                        case Enums.RecordType.Raw:
                            if (log.UserID != 0)
                            {
                                logs.Add(log);
                            }
                            break;
                        case Enums.RecordType.Event:
                            break;
                        case Enums.RecordType.MissEvent:
                            break;
                        default:
                            break;
                    }
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs", ex, "Device ID: " + DeviceID.ToString());
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        /// <summary>
        /// Like RecoverLogs without the model check: every device type is sent to the wrapper's
        /// RecoverLogs.
        /// </summary>
        public bool RecoverRealTimeLogs(uint DeviceID, DateTime fromDate, DateTime toDate, List<uint> userIDList, AccessControlEnums.Enums.RecordType recordType, ref List<DeviceLog> logs, ref ushort ResultCode)
        {
            try
            {
                logs = new List<DeviceLog>();
                List<TalriliaSDK.Log> lst = new List<TalriliaSDK.Log>();
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;

                System.Exception ex;
                if (!talriliaWrapper.RecoverLogs(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, fromDate, toDate, userIDList, ref lst, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs", ex, "talriliaWrapper.RecoverRealTimeLogs() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 625;
                    return false;
                }


                foreach (var item in lst)
                {
                    DeviceLog log = new DeviceLog()
                    {
                        DeviceID = (uint)item.DeviceID,
                        DateTime = item.dt,
                        EventID = Convert.ToInt32(item.eventType)
                    };
                    switch (item.preCard)
                    {
                        case TalriliaSDK.Enums.Trf_Precard.NoAction:
                            log.DeviceTNA = 255;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.In:
                            log.DeviceTNA = 0;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Out:
                            log.DeviceTNA = 1;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break:
                            log.DeviceTNA = 2;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.Break_Return:
                            log.DeviceTNA = 3;
                            break;
                        case TalriliaSDK.Enums.Trf_Precard.OverTime:
                            log.DeviceTNA = 4;
                            break;
                        default:
                            log.DeviceTNA = 255;
                            break;

                    }
                    log.UserID = item.userID;
                    log.DevIP = device.Ip;
                    log.CardNO = "";
                    log.DeviceType = device.Type;

                    switch (recordType)
                    {
                        case Enums.RecordType.All:
                            logs.Add(log);
                            break;
                        case Enums.RecordType.Raw:
                            if (log.UserID != 0)
                            {
                                logs.Add(log);
                            }
                            break;
                        case Enums.RecordType.Event:
                            break;
                        case Enums.RecordType.MissEvent:
                            break;
                        default:
                            break;
                    }
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "RecoverRealTimeLogs", ex, "Device ID: " + DeviceID.ToString());
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }
        #endregion

        #endregion

        #region Fkey Tzone
        /// <summary>
        /// Reads the function key time zones of the device
        /// </summary>
        /// <param name="DeviceID">Talrilia DeviceID</param>
        ///<param name="TNAList">Function key time zone list</param>
        public bool GetDeviceTNA(uint DeviceID,  ref List<TalriliaFkeyTzone> TNAList, ref ushort ResultCode)
        {
            // On success TNAList is replaced by a new list. On failure it is left as the caller
            // passed it.
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);

                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceTNA", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceTNA", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                List<FkeyTzone> lst = null;
                System.Exception ex;
                // lst starts as null and depends on the wrapper to fill it. If the call returns
                // true without assigning it, the foreach below throws and the catch reports code
                // 0.
                if (!talriliaWrapper.GetFkeysTzoneSettings(DeviceID,device.Ip,device.Port,device.ConnectionPassword,ref lst, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceTNA", ex, "talriliaWrapper.GetFkeysTzoneSettings() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 626;
                    return false;
                }

                TNAList = new List<TalriliaFkeyTzone>();
                foreach (var item in lst)
                {
                    TalriliaFkeyTzone t = new TalriliaFkeyTzone()
                    {
                        From = item.From,
                        To = item.To,
                        LabelID = item.LabelID
                    };
                    TNAList.Add(t);
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceTNA", ex, "Device ID: " + DeviceID.ToString());
                ResultCode = 0;
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        /// <summary>
        /// Writes the function key time zones to the device
        /// </summary>
        /// <param name="DeviceID">Talrilia DeviceID</param>
        ///<param name="TNAList">Function key time zone list</param>
        public bool SetDeviceTNA(uint DeviceID, List<TalriliaFkeyTzone> TNAList, ref ushort ResultCode)
        {
            // Copies each entry field by field into the SDK's FkeyTzone type and writes the whole
            // list in one call. A null TNAList throws and is reported with ResultCode 0.
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);

                if (device == null)
                {
                    // This not-found log entry reuses the getter's name.
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetDeviceTNA", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceTNA", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                List<FkeyTzone> lst = new List<FkeyTzone>();
                foreach (var item in TNAList)
                {
                    FkeyTzone f = new FkeyTzone()
                    {
                        From = item.From,
                        To = item.To,
                        LabelID = item.LabelID
                    };
                    lst.Add(f);
                }
                System.Exception ex;
                if (!talriliaWrapper.SetFkeysTzoneSettings(DeviceID, device.Ip, device.Port, device.ConnectionPassword, lst,ref errorMessage,out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceTNA", ex, "talriliaWrapper.SetFkeysTzoneSettings() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 627;
                    return false;
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "SetDeviceTNA", ex, "Device ID: " + DeviceID.ToString());
                ResultCode = 0;
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        #endregion

        #region Delete Logs
        /// <summary>
        /// Clears every log stored on the device. Nothing here reads or saves the logs first, so
        /// unread records are lost unless the caller collected them beforehand.
        /// </summary>
        public bool DeleteAllLogsFromDevice(uint DeviceID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteAllLogsFromDevice", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteAllLogsFromDevice", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()), "Device ID: " + DeviceID.ToString());
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;

                System.Exception ex;
                if (!talriliaWrapper.DeleteAllLogs(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, ref errorMessage, out ex))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteAllLogsFromDevice", ex, "talriliaWrapper.DeleteAllLogs() returned this error: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 629;
                    return false;
                }

                ResultCode = 1000;

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteAllLogsFromDevice", ex, "Device ID: " + DeviceID.ToString());
                ResultCode = 0;
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }
        #endregion

        /// <summary>
        /// Synchronizes the device clock with the server around the daylight saving changes
        /// </summary>
        public void CheckAddvencedDateTimeSettings( uint DevID, bool IsActiveMehr, bool IsActiveFarvardin)
        {
            // Uses the Persian calendar on the server's local clock. The device is only resynced
            // when its clock differs from the server's by more than 300 seconds (see
            // IsSetTimerequired), and only inside the listed windows. Any exception is logged and
            // rethrown to the caller.
            try
            {
                ushort Result = 0;

                //  Check Mehr Time
                if (IsActiveMehr && IsSetTimerequired(DevID))
                {
                    //  Daylight saving ends at the end of Shahrivar
                    System.Globalization.PersianCalendar persian = new System.Globalization.PersianCalendar();
                    // Window one: Shahrivar (month 6) day 30 from 22:00 onward. It catches the
                    // clock change as it happens. The day-31 and Mehr 1 checks below cover the
                    // following two days.
                    if ((persian.GetMonth(DateTime.Now) == 6) && (persian.GetDayOfMonth(DateTime.Now) == 30) && !(persian.GetHour(DateTime.Now) < 22))
                    {
                        //  Set time
                        if (SetDateTimeSilent(DevID, DateTime.Now, ref Result))
                        {
                            //  Save date in database
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            sqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID,
                                (int)AccessControlEnums.Enums.TalriliaDeviceSetOperationCode.Set_Time, true);
                        }
                    }

                    // On a day-31 the device is pushed the server time whenever the drift check
                    // passes, regardless of the hour.
                    if ((persian.GetMonth(DateTime.Now) == 6) && (persian.GetDayOfMonth(DateTime.Now) == 31))
                    {
                        //  Set time
                        if (SetDateTimeSilent(DevID, DateTime.Now, ref Result))
                        {
                            //  Save date in database
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            sqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID,
                                (int)AccessControlEnums.Enums.TalriliaDeviceSetOperationCode.Set_Time, true);
                        }
                    }

                    if ((persian.GetMonth(DateTime.Now) == 7) && (persian.GetDayOfMonth(DateTime.Now) == 1))
                    {
                        //  Set time
                        if (SetDateTimeSilent(DevID, DateTime.Now, ref Result))
                        {
                            //  Save date in database
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            sqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID,
                                (int)AccessControlEnums.Enums.TalriliaDeviceSetOperationCode.Set_Time, true);
                        }
                    }
                }

                //  Check farvardin time
                if (IsActiveFarvardin && IsSetTimerequired(DevID))
                {
                    //  Daylight saving starts on Farvardin 2
                    System.Globalization.PersianCalendar persian = new System.Globalization.PersianCalendar();
                    // Farvardin day 2 for the spring change. This branch records the result under
                    // Set_Timee, not Set_Time.
                    if ((persian.GetMonth(DateTime.Now) == 1) && (persian.GetDayOfMonth(DateTime.Now) == 2))
                    {
                        //  Set time
                        if (SetDateTimeSilent(DevID, DateTime.Now, ref Result))
                        {
                            //  Save date in database
                            SQLUpdatee sqlUpdate = new SQLUpdatee();
                            // The database record is written only when the device accepted the new
                            // time.
                            sqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID,
                                (int)AccessControlEnums.Enums.TalriliaDeviceSetOperationCode.Set_Timee, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "CheckAddvencedDateTimeSettings", ex, "");
                throw;
            }

        }

        /// <summary>
        /// It finds out if it is necessary to set the date and time of the device to synchronize with the server
        /// </summary>
        public bool IsSetTimerequired(uint DevID)
        {
            // GetDeviceDateTime's return value is ignored. On failure DeviceDateTime stays
            // DateTime.MinValue, so the drift is huge and the method returns true. In practice an
            // unreachable device is reported as needing a time set.
            try
            {
                ushort Result = 0;
                DateTime DeviceDateTime = new DateTime();
                GetDeviceDateTime(DevID, ref DeviceDateTime, ref Result);
                // The threshold is 300 seconds either way. For example, a device 4 min 59 s behind
                // is left alone, and one 5 min 1 s behind is resynced.
                if (Math.Abs((DateTime.Now - DeviceDateTime).TotalSeconds) > 300)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

         

        #region Get All User List From Device

        /// <summary>
        /// Lists device users and marks each one against the database. StatusInDataBase is 0 when
        /// the user is not in the database, 1 when present with matching details, and 3 when any
        /// compared field differs. Each Diff flag records which field differed.
        /// </summary>
        public bool GetUsersList(int DeviceID, AccessControlEnums.Enums.CardType DeviceCardType, ref List<CommonUserProperties> UserList, ref ushort ResultCode)
        {
            try
            {
                UserList = new List<CommonUserProperties>();
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetUsersList", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                // Unlike the other methods, a ping failure here is not logged.
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ResultCode = 66;
                    return false;
                }

                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                List<UserInfo> lstUser = new List<UserInfo>();
                string errorMessage = null;

                System.Exception ex;
                // DeviceID is signed here while the wrapper takes uint. A negative ID would wrap
                // to a large value, but such an ID already fails the DeviceList lookup above.
                if (!talriliaWrapper.GetAllUserList((uint)DeviceID, device.Ip, device.Port, device.ConnectionPassword, ref lstUser, ref errorMessage, out ex))
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetUsersList", ex, "Error Message: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 641;
                    return false;
                }


                foreach (var talriliaUser in lstUser)
                {
                    CommonUserProperties user = new CommonUserProperties()
                    {
                        UserID = (ulong)talriliaUser.userID,
                        name = talriliaUser.name,
                        adminLevel = talriliaUser.AdminLevel
                    };
                    if (talriliaUser.isActivePassword)
                    {
                        Encryption myEnc = new Encryption();
                        // The device password is encrypted before it is compared, so this
                        // comparison only works if AES_Encrypt gives the same output for the same
                        // input every time.
                        user.password = myEnc.AES_Encrypt(talriliaUser.Password.ToString());
                    }
                    else
                    {
                        Encryption myEnc = new Encryption();
                        user.password = myEnc.AES_Encrypt("");
                    }

                    // The device reports at most one card per user, so the list never holds more
                    // than one entry. It is tagged with the caller's card type, not a type read
                    // from the device.
                    if (talriliaUser.cardCount != 0)
                    {
                        user.cards = new List<UserBiometricData.Card>();
                        UserBiometricData.Card UsersBiokeyData = new UserBiometricData.Card()
                        {
                            Brand = AccessControlEnums.Enums.DeviceBrandFlag.TalriliaBrand,
                            CardID = (ulong)talriliaUser.Card,
                            CardType = DeviceCardType,
                            Periority = 1,
                            IsActive = true,
                            RegisterDate = DateTime.Now
                        };
                        user.cards.Add(UsersBiokeyData);
                    }


                    user.NumOfFinger = (ushort)talriliaUser.fingerCount;
                    user.NumOfFaceType = (ushort)talriliaUser.faceCount;

                    SQLSelectt sqlselect = new SQLSelectt();
                    DataTable dt = new DataTable();
                    sqlselect.GetUserPropertiesFromTblUsers(user.UserID, ref dt);
                    if (dt.Rows.Count == 0)
                    {
                        user.StatusInDataBase = 0;
                    }
                    else
                    {
                        foreach (DataRow drr in dt.Rows)
                        {
                            user.StatusInDataBase = 1;
                            if (string.Compare(Convert.ToString(drr["Name"]), user.name) != 0)
                            {
                                user.StatusInDataBaseDetail.NameIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            if (Convert.ToByte(drr["AdminLevel"]) != user.adminLevel)
                            {
                                user.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            // The encrypted device password is compared as text with the stored
                            // encrypted value. Users without a device password are compared
                            // against the encryption of an empty string.
                            if (Convert.ToString(drr["PassWord_String"]) != user.password)
                            {
                                user.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            SQLSelectt sqlSelectt = new SQLSelectt();
                            UserBiometricData userBiometricData = new UserBiometricData();
                            if (!sqlSelectt.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)Enums.UserBioMetricFlag.TalriliaFingerStand | (int)Enums.UserBioMetricFlag.TalriliaFaceStand, ref userBiometricData))
                            {
                                // A database read failure aborts the whole listing and returns
                                // false without setting ResultCode. Users built so far remain in
                                // UserList.
                                return false;
                            }

                            if (userBiometricData.Infos.TalriliaFinger.Count != user.NumOfFinger)
                            {
                                user.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            if (userBiometricData.Infos.TalriliaFace.FaceCount != user.NumOfFaceType)
                            {
                                user.StatusInDataBaseDetail.NumOfFaceIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            if (user.cards == null)
                            {
                                user.cards = new List<UserBiometricData.Card>();
                            }



                            // The card count is compared only for cards of the device's card type.
                            // A mismatch skips the per-card ID check below.
                            int rowCount = userBiometricData.Cards.FindAll(x => x.CardType == DeviceCardType).Count;
                            if (user.cards.Count != rowCount)
                            {
                                user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                user.StatusInDataBase = 3;
                            }
                            else if (user.cards.Count == rowCount)
                            {
                                switch (DeviceCardType)
                                {
                                    case AccessControlEnums.Enums.CardType.Unknown:
                                        break;
                                    case AccessControlEnums.Enums.CardType.RF_Talrilia:
                                        foreach (UserBiometricData.Card item in user.cards)
                                        {
                                            // The RF check excludes cards whose brand is Suprema,
                                            // so a Suprema RF card with the same ID does not count
                                            // as a match.
                                            System.Collections.Generic.List<UserBiometricData.Card> temp = userBiometricData.Cards.FindAll(x => x.Brand != AccessControlEnums.Enums.DeviceBrandFlag.SupremaBrand && x.CardType == AccessControlEnums.Enums.CardType.RF_Talrilia && x.CardID == item.CardID);
                                            if ((temp != null) && (temp.Count == 0))
                                            {
                                                user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                user.StatusInDataBase = 3;
                                            }
                                        }
                                        break;
                                    case AccessControlEnums.Enums.CardType.Smart_Talrilia:
                                        foreach (UserBiometricData.Card item in user.cards)
                                        {
                                            System.Collections.Generic.List<UserBiometricData.Card> temp = userBiometricData.Cards.FindAll(x => x.CardType == AccessControlEnums.Enums.CardType.Smart_Talrilia && x.CardID == item.CardID);
                                            if ((temp != null) && (temp.Count == 0))
                                            {
                                                user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                user.StatusInDataBase = 3;
                                            }
                                        }
                                        break;
                                    case AccessControlEnums.Enums.CardType.AMP:
                                        break;
                                }
                            }
                        }

                    }

                    UserList.Add(user);
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetUsersList", ex, "Unknown Exception");
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        #endregion

        /// <summary>
        /// This method read User Data from device and store all in Server Database.
        /// All Data include User profile + User Biometric Data Include Fingers and Faces
        /// </summary>
        /// <param name="DeviceID">DeviceID When You Want Get User List</param>
        /// <param name="PartName">Part Name (Who Users in ???)</param>
        /// <param name="ResultCode">Result Code</param>
        /// <returns></returns>
        public bool GetUsersAndOtherDetailsFromDevice(List<CommonUserProperties> UserList, uint DeviceID, string PartName, ref ushort ResultCode)
        {
            // Imports the checked users from the device into the database and reports per-user
            // results in Item.ResultCode. The overall ResultCode 194 means the batch ran, not that
            // every user succeeded.
            try
            {
                GlobalVariabl.LiveResult.Message = "";
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.IsTalriliaDevicesBusy = true;

                SQLSelectt sqlSelect = new SQLSelectt();
                //  Check if device exists in device list
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ResultCode = 79;
                    return false;
                }

                // The device must have a template type and a card type configured before anything
                // is read. Merge uses the template type to decide which biometric rows to delete.
                if (device.TemplateType == Enums.UserBioMetricFlag.NotDefined)
                {
                    ResultCode = 525;
                    return false;
                }

                if (device.CardType == Enums.CardType.Unknown)
                {
                    ResultCode = 545;
                    return false;
                }


                try
                {
                    if (!SomUseFullFunctions.Ping(device.Ip, 10))
                    {
                        ResultCode = 66;
                        return false;
                    }
                }
                catch (Exception pingEx)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.User_Common, "GetUsersAndOtherDetailsFromDevice", pingEx, "");
                    ResultCode = 66;
                    return false;
                }

                SQLUpdatee sqlUpdate = new SQLUpdatee();
                SQLDelete sqlDelete = new SQLDelete();
                SQLInsertt sqlInsert = new SQLInsertt();

                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();


                List<int> lstUserID = new List<int>();
                List<UserInfo> lstUserInfos = new List<UserInfo>();

                //  Create test list of users to read
                foreach (var item in UserList)
                {
                    int tempUserID;
                    // Users whose ID does not fit in an int cannot be requested, so they are left
                    // out of the device query. Later they are skipped silently because they are
                    // not in lstUserInfos.
                    if (item.Checked && int.TryParse(item.UserID.ToString(), out tempUserID))
                    {
                        lstUserID.Add(tempUserID);
                    }
                }

                string ErrorMessage = null;
                System.Exception ex;
                if (!talriliaWrapper.GetUsersData(DeviceID, device.Ip, device.Port, device.ConnectionPassword, lstUserID, ref lstUserInfos, ref ErrorMessage, out ex))
                {
                    ResultCode = 641;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetUsersAndOtherDetailsFromDevice", ex, "Error Message: " + ErrorMessage + " - Device ID: " + DeviceID.ToString());
                    return false;
                }
                int i = 0;
                foreach (var Item in UserList)
                {
                    i++;
                    GlobalVariabl.LiveResult.Progress = SomeUsefullFunctions.ProgressUnit(i, UserList.Count);
                    if (Item.Checked && lstUserInfos.Find(x => x.userID == (long)Item.UserID) != null)
                    {
                        //  Get user Information into List UserInfoFromDevices
                        UserInfo userInfoFromDevices = lstUserInfos.Find(x => x.userID == (long)Item.UserID);

                        //  If User exists in server database it just update PartID
                        if (Item.StatusInDataBase == 1)
                        {
                            // A null PartName is passed as an empty string. What
                            // FindPartIDFromPartName returns for an empty name decides which part
                            // the user is moved to.
                            int partID = SQLSelectt.FindPartIDFromPartName(PartName == null ? "" : PartName);
                            sqlUpdate.UpdateThePartOfAuser(Item.UserID, partID);
                            Item.ResultCode = 1000;

                        }//If user not Exist 
                        else
                        {
                            //  Cheeck User ID is in server database or not
                            bool result = false;
                            // A database error here stops the whole batch. Users processed earlier
                            // keep their results and the remaining users are left untouched.
                            if (!sqlSelect.IsUserIDExists(Item.UserID, ref result))
                            {
                                ResultCode = 499;
                                return false;
                            }

                            //  If user ID exists
                            if (result)
                            {

                                //  Merge and Overwrite can not work in one time
                                if (Item.Merge & Item.OverWrite)
                                {
                                    Item.ResultCode = 548;

                                }// If you want overwrite
                                else if (Item.OverWrite)
                                {

                                    //  Delete User
                                    if (!sqlDelete.DeleteUserFromTblUsers(Item.UserID, true))
                                    {
                                        Item.ResultCode = 45;
                                        continue;
                                    }

                                    //  Check device User info is validate to add to CommonStructor
                                    CommonUserProperties validatedUser = new CommonUserProperties();
                                    if (!ValidateUserInfoToCommon(userInfoFromDevices, device.CardType, ref validatedUser))
                                    {
                                        Item.ResultCode = 642;
                                        continue;
                                    }
                                    //  Set UserId
                                    validatedUser.UserID = Item.UserID;
                                    //  Set part
                                    if (!string.IsNullOrEmpty(PartName))
                                    {
                                        validatedUser.department = PartName;
                                    }

                                    //  Save User Common Data in DataBase
                                    if (!sqlInsert.InsertIntoTblUsersCommonData(
                                        validatedUser.UserID,
                                        0,
                                        validatedUser.FP7000card,
                                        validatedUser.department,
                                        validatedUser.name,
                                        validatedUser.adminLevel,
                                        validatedUser.securityLevel,
                                        validatedUser.accessGroupMask,
                                        validatedUser.authMode,
                                        validatedUser.bypassCard,
                                        validatedUser.disabled,
                                        validatedUser.CardcustomID,
                                        validatedUser.startDateTime,
                                        validatedUser.expireDateTime,
                                        validatedUser.password,
                                        validatedUser.PasswordFaceST,
                                        validatedUser.headerVersion,
                                        validatedUser.reserved,
                                        validatedUser.authLimitCount,
                                        validatedUser.DuressMask,
                                        validatedUser.statusMask,
                                        validatedUser.timedAntiPassback,
                                        validatedUser.CardversionOrVersion,
                                        validatedUser.CommandCardFlag_BLN,
                                        validatedUser.CardFlag_BLN,
                                        validatedUser.OPmode_BLN,
                                        validatedUser.Dualmode_BLN,
                                        validatedUser.Reserved2,
                                        validatedUser.Reserved1,
                                        validatedUser.FingerID_Toosun,
                                        validatedUser.AccessRelay_Toosun,
                                        true))
                                    {
                                        Item.ResultCode = 81;
                                        continue;
                                    }

                                    //  Save User Finger Data IN Database
                                    int i2 = 0;
                                    // Loops over fingers 0 to fingerCount-1 and relies on fingers
                                    // holding at least that many entries. A failed insert records
                                    // 310 but the loop keeps going, and a later success sets
                                    // Item.ResultCode back to 1000.
                                    while (i2 <= (userInfoFromDevices.fingerCount - 1))
                                    {
                                        // Each template is padded into a fixed 27668-byte buffer.
                                        // A template longer than that makes Array.Copy throw,
                                        // which ends the whole batch in the outer catch.
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.fingers[i2].template, 0, template, 0, userInfoFromDevices.fingers[i2].template.Length);
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            validatedUser.UserID,
                                            userInfoFromDevices.fingers[i2].index,
                                            template,
                                            0,
                                            userInfoFromDevices.fingers[i2].isDuress ? 1 : 0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFingerStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }
                                        i2 = i2 + 1;
                                    }

                                    //  Save User Face Data IN Database
                                    int i4 = 0;
                                    while (i4 <= (userInfoFromDevices.faceCount - 1))
                                    {
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.faces[i4].template, 0, template, 0, userInfoFromDevices.faces[i4].template.Length);
                                        // Faces go through the finger insert under the FACE index
                                        // and the TalriliaFaceStand flag.
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            validatedUser.UserID,
                                            (int)Enums.TalriliaFingerTemplateIndex.FACE,
                                            template,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFaceStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }

                                        i4 = i4 + 1;
                                    }

                                    //  Save User card Data IN Database
                                    if (!(validatedUser.cards == null) && validatedUser.cards.Count > 0)
                                    {
                                        int Periority = 1;
                                        //  Delete prev card data
                                        foreach (UserBiometricData.Card item in validatedUser.cards)
                                        {
                                            // User ID 0 is passed together with the card ID, so
                                            // the delete is keyed by card and removes the card
                                            // from any previous owner before it is inserted here.
                                            // A failed delete marks 546, but the card is still
                                            // inserted below.
                                            if (!sqlDelete.DeleteFromTblUser_Cards(0, item.CardID))
                                            {
                                                Item.ResultCode = 546;
                                            }
                                            else
                                            {
                                                // Priority numbers count only cards whose old owner
                                                // was removed successfully. For example, if the
                                                // second of three deletes fails, the cards get
                                                // priorities 1, left unchanged, and 2.
                                                item.Periority = (byte)Periority;
                                                item.IsActive = true;
                                                Periority++;
                                            }
                                        }

                                        //  Insert all card data to DB
                                        UserBiometricData userBiometricData = new UserBiometricData()
                                        {
                                            Cards = validatedUser.cards,
                                            UserID = validatedUser.UserID,
                                        };
                                        if (!sqlInsert.InsertIntoTBlUser_Cards(userBiometricData))
                                        {
                                            Item.ResultCode = 542;
                                            continue;
                                        }
                                    }
                                    Item.ResultCode = 1000;

                                }// If you want Merge
                                else if (Item.Merge)
                                {
                                    //  Delete prev device type template
                                    if (!sqlDelete.DeleteBioMetricDataOfUser(Item.UserID, (int)device.TemplateType))
                                    {
                                        Item.ResultCode = 501;
                                        continue;
                                    }

                                    //  Save User Finger Data IN Database
                                    int i2 = 0;
                                    while (i2 <= (userInfoFromDevices.fingerCount - 1))
                                    {
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.fingers[i2].template, 0, template, 0, userInfoFromDevices.fingers[i2].template.Length);
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            Item.UserID,
                                            userInfoFromDevices.fingers[i2].index,
                                            template,
                                            0,
                                            userInfoFromDevices.fingers[i2].isDuress ? 1 : 0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFingerStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }
                                        i2 = i2 + 1;
                                    }

                                    //  Save User Face Data IN Database
                                    int i4 = 0;
                                    while (i4 <= (userInfoFromDevices.faceCount - 1))
                                    {
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.faces[i4].template, 0, template, 0, userInfoFromDevices.faces[i4].template.Length);
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            Item.UserID,
                                             (int)Enums.TalriliaFingerTemplateIndex.FACE,
                                            template,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFaceStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }

                                        i4 = i4 + 1;
                                    }

                                    //  Save User card Data IN Database
                                    Item.cards = new System.Collections.Generic.List<UserBiometricData.Card>();
                                    if (userInfoFromDevices.cardCount > 0) 
                                    {
                                        UserBiometricData.Card card = new UserBiometricData.Card();

                                        card.CardID = (ulong)userInfoFromDevices.Card;
                                        card.IsActive = true;
                                        card.CardType = device.CardType;
                                        card.Brand = AccessControlEnums.Enums.DeviceBrandFlag.TalriliaBrand;
                                        card.RegisterDate = DateTime.Now;

                                        Item.cards.Add(card);
                                    }

                                    if (!(Item.cards == null) && Item.cards.Count>0)
                                    {
                                        foreach (UserBiometricData.Card item in Item.cards)
                                        {
                                            ulong CurrentID = 0;
                                            sqlSelect.FindUserIDFromCardNO(item.CardID, ref CurrentID);
                                            // If the card belongs to another user, the delete is
                                            // called with this user's ID, not the owner's. Then
                                            // the merge is attempted. If the card already belongs
                                            // to this user it is skipped.
                                            if (CurrentID > 0 && CurrentID != Item.UserID)
                                            {
                                                //  Delete card
                                                sqlDelete.DeleteFromTblUser_Cards(Item.UserID, item.CardID);
                                            }
                                            else if (CurrentID > 0 && CurrentID == Item.UserID)
                                            {
                                                continue;
                                            }

                                            item.IsActive = true;
                                            UserBiometricData userBiometricData = new UserBiometricData();
                                            userBiometricData.Cards = new System.Collections.Generic.List<UserBiometricData.Card>();
                                            userBiometricData.Cards.Add(item);
                                            userBiometricData.UserID = Item.UserID;

                                            AccessControlEnums.Enums.ServerResultCode serverresult = 0;
                                            if (!sqlInsert.MergeIntoTBlUser_Cards(userBiometricData, ref serverresult))
                                            {
                                                // A failed merge stores the server result code as
                                                // the user's result.
                                                Item.ResultCode =(ushort) serverresult;
                                                continue;
                                            }
                                        }
                                    }

                                    Item.ResultCode = 1000;
                                }
                            }// add user(if user id not exists in server database)
                            else
                            {
                                //  Check device User info is validate to add to CommonStructor
                                CommonUserProperties validatedUser = new CommonUserProperties();
                                if (!ValidateUserInfoToCommon(userInfoFromDevices, device.CardType, ref validatedUser))
                                {
                                    Item.ResultCode = 311;
                                    continue;
                                }
                                //  Set UserId
                                validatedUser.UserID = Item.UserID;
                                //  Set part
                                if (!string.IsNullOrEmpty(PartName))
                                {
                                    validatedUser.department = PartName;
                                }

                                //  Save User Common Data in DataBase
                                if (!sqlInsert.InsertIntoTblUsersCommonData(
                                    validatedUser.UserID,
                                    0,
                                    validatedUser.FP7000card,
                                    validatedUser.department,
                                    validatedUser.name,
                                    validatedUser.adminLevel,
                                    validatedUser.securityLevel,
                                    validatedUser.accessGroupMask,
                                    validatedUser.authMode,
                                    validatedUser.bypassCard,
                                    validatedUser.disabled,
                                    validatedUser.CardcustomID,
                                    validatedUser.startDateTime,
                                    validatedUser.expireDateTime,
                                    validatedUser.password,
                                    validatedUser.PasswordFaceST,
                                    validatedUser.headerVersion,
                                    validatedUser.reserved,
                                    validatedUser.authLimitCount,
                                    validatedUser.DuressMask,
                                    validatedUser.statusMask,
                                    validatedUser.timedAntiPassback,
                                    validatedUser.CardversionOrVersion,
                                    validatedUser.CommandCardFlag_BLN,
                                    validatedUser.CardFlag_BLN,
                                    validatedUser.OPmode_BLN,
                                    validatedUser.Dualmode_BLN,
                                    validatedUser.Reserved2,
                                    validatedUser.Reserved1,
                                    validatedUser.FingerID_Toosun,
                                    validatedUser.AccessRelay_Toosun,
                                    true))
                                {
                                    Item.ResultCode = 81;
                                    continue;
                                }

                                //  Save User Finger Data IN Database
                                int i2 = 0;
                                while (i2 <= (userInfoFromDevices.fingerCount - 1))
                                {
                                    byte[] template = new byte[27668];
                                    Array.Copy(userInfoFromDevices.fingers[i2].template, 0, template, 0, userInfoFromDevices.fingers[i2].template.Length);
                                    if (!sqlInsert.InsertUserFingersIntoDB(
                                        validatedUser.UserID,
                                        userInfoFromDevices.fingers[i2].index,
                                        template,
                                        0,
                                        userInfoFromDevices.fingers[i2].isDuress ? 1 : 0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        Enums.UserBioMetricFlag.TalriliaFingerStand,
                                        0,
                                        0))
                                    {
                                        Item.ResultCode = 310;
                                    }
                                    i2 = i2 + 1;
                                }

                                //  Save User Face Data IN Database
                                int i4 = 0;
                                while (i4 <= (userInfoFromDevices.faceCount - 1))
                                {
                                    byte[] template = new byte[27668];
                                    Array.Copy(userInfoFromDevices.faces[i4].template, 0, template, 0, userInfoFromDevices.faces[i4].template.Length);
                                    if (!sqlInsert.InsertUserFingersIntoDB(
                                        validatedUser.UserID,
                                        (int)Enums.TalriliaFingerTemplateIndex.FACE,
                                        template,
                                        0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        Enums.UserBioMetricFlag.TalriliaFaceStand,
                                        0,
                                        0))
                                    {
                                        Item.ResultCode = 310;
                                    }

                                    i4 = i4 + 1;
                                }

                                //  Save User card Data IN Database
                                if (!(validatedUser.cards == null) && validatedUser.cards.Count > 0)
                                {
                                    int Periority = 1;
                                    //  Delete prev card data
                                    foreach (UserBiometricData.Card item in validatedUser.cards)
                                    {
                                        if (!sqlDelete.DeleteFromTblUser_Cards(0, item.CardID))
                                        {
                                            Item.ResultCode = 546;
                                        }
                                        else
                                        {
                                            item.IsActive = true;
                                            item.Periority = (byte)Periority;
                                            Periority++;
                                        }
                                    }

                                    //  Insert all card data to DB
                                    UserBiometricData userBiometricData = new UserBiometricData()
                                    {
                                        Cards = new System.Collections.Generic.List<UserBiometricData.Card>(),
                                        UserID = validatedUser.UserID
                                    };
                                    userBiometricData.Cards = validatedUser.cards;
                                    if (!sqlInsert.InsertIntoTBlUser_Cards(userBiometricData))
                                    {
                                        Item.ResultCode = 542;
                                        continue;
                                    }
                                }
                                Item.ResultCode = 1000;
                            }
                        }
                    }
                }

                // 194 is the batch-completed code. Check each Item.ResultCode for the individual
                // outcomes.
                ResultCode = 194;
                return true;

            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.User_Common, "GetUsersAndOtherDetailsFromDevice", ex, "");
                return false;
            }
            finally
            {
                GlobalVariabl.IsTalriliaDevicesBusy = false;
                try
                {
                    // The user grid is invalidated on a short background thread so it refreshes
                    // after every import, including failed ones. Any failure to start the thread
                    // is swallowed.
                    new System.Threading.Thread(delegate ()
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        SQLSelectt.IsUIuserGridViewValid = false;
                    }).Start();

                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// This method read User Data from ENROLLDB.ZIP and store all in Server Database.
        /// All Data include User profile + User Biometric Data Include Fingers and Faces
        /// In this method you read information from external file Must need to devices is in Enrolling status
        /// </summary>
        /// <param name="UserList">User List with </param>
        /// <param name="PartName">Part Name (Who Users in ???)</param>
        /// <param name="ResultCode">Result Code</param>
        /// <returns></returns>
        public bool GetUsersAndOtherDetailsFromFile(List<CommonUserProperties> UserList, int cardType, string PartName, bool CHKGetUserImage, ref ushort ResultCode)
        {
            // File-based version of the device import. It reads ENROLLDB.ZIP from the root of the
            // configured temp partition, so no device connection or ping is needed. The card type
            // comes from the caller, not from a device record.
            try
            {
                GlobalVariabl.LiveResult.Message = "";
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                string ENROLLFileName = "ENROLLDB.ZIP";



                SQLUpdatee sqlUpdate = new SQLUpdatee();
                SQLSelectt sqlSelect = new SQLSelectt();
                SQLDelete sqlDelete = new SQLDelete();
                SQLInsertt sqlInsert = new SQLInsertt();


                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();


                List<int> lstUserID = new List<int>();
                List<UserInfo> lstUserInfos = new List<UserInfo>();

                //  Create test list of users to read
                foreach (var item in UserList)
                {
                    int tempUserID;
                    if (item.Checked && int.TryParse(item.UserID.ToString(), out tempUserID))
                    {
                        lstUserID.Add(tempUserID);
                    }
                }

                string ErrorMessage = null;

                //  Get user list from file <ENROLLDB.ZIP>
                System.Exception ex;
                // The path is the partition letter, then ":\\", then the file name. The verbatim
                // string keeps both backslashes, which Windows treats as a single separator.
                if (!GetUsersDetailFromFile(string.Concat(GlobalVariabl.ServerSettings.TempPartition, @":\\", ENROLLFileName), (Enums.CardType)(byte)cardType, ref lstUserInfos, ref ResultCode, out ex))
                {
                    // Any read failure overwrites the specific code from GetUsersDetailFromFile
                    // with 641. ErrorMessage is never assigned, so the log text carries only the
                    // exception.
                    ResultCode = 641;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "GetUsersDetailFromFile", ex, "Error Message: " + ErrorMessage);
                    return false;
                }

                int i = 0;
                foreach (var Item in UserList)
                {
                    i++;
                    GlobalVariabl.LiveResult.Progress = SomeUsefullFunctions.ProgressUnit(i, UserList.Count);
                    //  Check user is select to read or not
                    if (Item.Checked && lstUserInfos.Find(x => x.userID == (long)Item.UserID) != null)
                    {
                        //  Get user Information into List UserInfoFromDevices
                        UserInfo userInfoFromDevices = lstUserInfos.Find(x => x.userID == (long)Item.UserID);


                        // When requested, the user image is saved before any database change. A
                        // failed save skips the user entirely, with code 689.
                        if (CHKGetUserImage && userInfoFromDevices.image != null)
                        {
                            if (!SaveImagefromFile(userInfoFromDevices))
                            {
                                Item.ResultCode = 689;
                                continue;
                            }
                        }

                        //  If User exists in server database it just update PartID
                        if (Item.StatusInDataBase == 1)
                        {
                            int partID = SQLSelectt.FindPartIDFromPartName(PartName == null ? "" : PartName);
                            sqlUpdate.UpdateThePartOfAuser(Item.UserID, partID);
                            Item.ResultCode = 1000;

                        }//If user not Exist 
                        else
                        {
                            //  Cheeck User ID is in server database or not
                            bool result = false;
                            if (!sqlSelect.IsUserIDExists(Item.UserID, ref result))
                            {
                                ResultCode = 499;
                                return false;
                            }

                            //  If user ID exists
                            if (result)
                            {
                                //  Merge and Overwrite can not work in one time
                                if (Item.Merge & Item.OverWrite)
                                {
                                    Item.ResultCode = 548;

                                }// If you want overwrite
                                else if (Item.OverWrite)
                                {

                                    //  Delete User
                                    if (!sqlDelete.DeleteUserFromTblUsers(Item.UserID, true))
                                    {
                                        Item.ResultCode = 45;
                                        continue;
                                    }

                                    //  Check device User info is validate to add to CommonStructor
                                    CommonUserProperties validatedUser = new CommonUserProperties();
                                    if (!ValidateUserInfoToCommon(userInfoFromDevices, (Enums.CardType)(byte)cardType, ref validatedUser))
                                    {
                                        Item.ResultCode = 642;
                                        continue;
                                    }
                                    //  Set UserId
                                    validatedUser.UserID = Item.UserID;
                                    //  Set part
                                    if (!string.IsNullOrEmpty(PartName))
                                    {
                                        validatedUser.department = PartName;
                                    }

                                    //  Save User Common Data in DataBase
                                    if (!sqlInsert.InsertIntoTblUsersCommonData(
                                        validatedUser.UserID,
                                        0,
                                        validatedUser.FP7000card,
                                        validatedUser.department,
                                        validatedUser.name,
                                        validatedUser.adminLevel,
                                        validatedUser.securityLevel,
                                        validatedUser.accessGroupMask,
                                        validatedUser.authMode,
                                        validatedUser.bypassCard,
                                        validatedUser.disabled,
                                        validatedUser.CardcustomID,
                                        validatedUser.startDateTime,
                                        validatedUser.expireDateTime,
                                        validatedUser.password,
                                        validatedUser.PasswordFaceST,
                                        validatedUser.headerVersion,
                                        validatedUser.reserved,
                                        validatedUser.authLimitCount,
                                        validatedUser.DuressMask,
                                        validatedUser.statusMask,
                                        validatedUser.timedAntiPassback,
                                        validatedUser.CardversionOrVersion,
                                        validatedUser.CommandCardFlag_BLN,
                                        validatedUser.CardFlag_BLN,
                                        validatedUser.OPmode_BLN,
                                        validatedUser.Dualmode_BLN,
                                        validatedUser.Reserved2,
                                        validatedUser.Reserved1,
                                        validatedUser.FingerID_Toosun,
                                        validatedUser.AccessRelay_Toosun,
                                        true))
                                    {
                                        Item.ResultCode = 81;
                                        continue;
                                    }

                                    //  Save User Finger Data IN Database
                                    int i2 = 0;
                                    while (i2 <= (userInfoFromDevices.fingerCount - 1))
                                    {
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.fingers[i2].template, 0, template, 0, userInfoFromDevices.fingers[i2].template.Length);
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            validatedUser.UserID,
                                            userInfoFromDevices.fingers[i2].index,
                                            template,
                                            0,
                                            userInfoFromDevices.fingers[i2].isDuress ? 1 : 0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFingerStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }
                                        i2 = i2 + 1;
                                    }

                                    //  Save User Face Data IN Database
                                    int i4 = 0;
                                    while (i4 <= (userInfoFromDevices.faceCount - 1))
                                    {
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.faces[i4].template, 0, template, 0, userInfoFromDevices.faces[i4].template.Length);
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            validatedUser.UserID,
                                            (int)Enums.TalriliaFingerTemplateIndex.FACE,
                                            template,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFaceStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }
                                        i4 = i4 + 1;
                                    }

                                    //  Save User card Data IN Database
                                    if (!(validatedUser.cards == null) && validatedUser.cards.Count > 0)
                                    {
                                        int Periority = 1;
                                        //  Delete prev card data
                                        foreach (UserBiometricData.Card item in validatedUser.cards)
                                        {
                                            if (!sqlDelete.DeleteFromTblUser_Cards(0, item.CardID))
                                            {
                                                Item.ResultCode = 546;
                                            }
                                            else
                                            {
                                                item.IsActive = true;
                                                item.Periority = (byte)Periority;
                                                Periority++;
                                            }
                                        }

                                        //  Insert all card data to DB
                                        UserBiometricData userBiometricData = new UserBiometricData()
                                        {
                                            Cards = new System.Collections.Generic.List<UserBiometricData.Card>(),

                                            UserID = validatedUser.UserID
                                        };
                                        userBiometricData.Cards = validatedUser.cards;
                                        if (!sqlInsert.InsertIntoTBlUser_Cards(userBiometricData))
                                        {
                                            Item.ResultCode = 542;
                                            continue;
                                        }
                                    }
                                    Item.ResultCode = 1000;

                                }// If you want Merge
                                else if (Item.Merge)
                                {
                                    //  Delete prev device type template
                                    if (!sqlDelete.DeleteBioMetricDataOfUser(Item.UserID, (int)AccessControlEnums.Enums.UserBioMetricFlag.TalriliaFingerStand))
                                    {
                                        Item.ResultCode = 501;
                                        continue;
                                    }

                                    //  Save User Finger Data IN Database
                                    int i2 = 0;
                                    while (i2 <= (userInfoFromDevices.fingerCount - 1))
                                    {
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.fingers[i2].template, 0, template, 0, userInfoFromDevices.fingers[i2].template.Length);
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            Item.UserID,
                                            userInfoFromDevices.fingers[i2].index,
                                            template,
                                            0,
                                            userInfoFromDevices.fingers[i2].isDuress ? 1 : 0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFingerStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }
                                        i2 = i2 + 1;
                                    }

                                    //  Save User Face Data IN Database
                                    int i4 = 0;
                                    while (i4 <= (userInfoFromDevices.faceCount - 1))
                                    {
                                        byte[] template = new byte[27668];
                                        Array.Copy(userInfoFromDevices.faces[i4].template, 0, template, 0, userInfoFromDevices.faces[i4].template.Length);
                                        if (!sqlInsert.InsertUserFingersIntoDB(
                                            Item.UserID,
                                             (int)Enums.TalriliaFingerTemplateIndex.FACE,
                                            template,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0,
                                            Enums.UserBioMetricFlag.TalriliaFaceStand,
                                            0,
                                            0))
                                        {
                                            Item.ResultCode = 310;
                                        }
                                        i4 = i4 + 1;
                                    }

                                    //  Save User card Data IN Database
                                    Item.cards = new System.Collections.Generic.List<UserBiometricData.Card>();
                                    if (userInfoFromDevices.cardCount > 0)
                                    {
                                        UserBiometricData.Card card = new UserBiometricData.Card()
                                        {
                                            CardID = (ulong)userInfoFromDevices.Card,
                                            IsActive = true,
                                            CardType = (Enums.CardType)(byte)cardType,
                                            Brand = AccessControlEnums.Enums.DeviceBrandFlag.TalriliaBrand,
                                            RegisterDate = DateTime.Now
                                        };
                                        Item.cards.Add(card);
                                    }

                                    if (!(Item.cards == null) && Item.cards.Count > 0)
                                    {
                                        foreach (UserBiometricData.Card item in Item.cards)
                                        {
                                            ulong CurrentID = 0;
                                            sqlSelect.FindUserIDFromCardNO(item.CardID, ref CurrentID);
                                            if (CurrentID > 0 && CurrentID != Item.UserID)
                                            {
                                                //  Delete card
                                                sqlDelete.DeleteFromTblUser_Cards(Item.UserID, item.CardID);
                                            }
                                            else if (CurrentID > 0 && CurrentID == Item.UserID)
                                            {
                                                continue;
                                            }

                                            item.IsActive = true;
                                            UserBiometricData userBiometricData = new UserBiometricData();
                                            userBiometricData.Cards = new System.Collections.Generic.List<UserBiometricData.Card>();
                                            userBiometricData.Cards.Add(item);
                                            userBiometricData.UserID = Item.UserID;

                                            AccessControlEnums.Enums.ServerResultCode serverresult = 0;
                                            if (!sqlInsert.MergeIntoTBlUser_Cards(userBiometricData, ref serverresult))
                                            {
                                                Item.ResultCode = (ushort)serverresult;
                                                continue;
                                            }
                                        }
                                    }

                                    Item.ResultCode = 1000;
                                }
                            }// add user(if user id not exists in server database)
                            else
                            {
                                //  Check device User info is validate to add to CommonStructor
                                CommonUserProperties validatedUser = new CommonUserProperties();
                                if (!ValidateUserInfoToCommon(userInfoFromDevices, (Enums.CardType)(byte)cardType, ref validatedUser))
                                {
                                    Item.ResultCode = 311;
                                    continue;
                                }
                                //  Set UserId
                                validatedUser.UserID = Item.UserID;
                                //  Set part
                                if (!string.IsNullOrEmpty(PartName))
                                {
                                    validatedUser.department = PartName;
                                }

                                if (!sqlInsert.InsertIntoTblUsersCommonData(
                                    validatedUser.UserID,
                                    0,
                                    validatedUser.FP7000card,
                                    validatedUser.department,
                                    validatedUser.name,
                                    validatedUser.adminLevel,
                                    validatedUser.securityLevel,
                                    validatedUser.accessGroupMask,
                                    validatedUser.authMode,
                                    validatedUser.bypassCard,
                                    validatedUser.disabled,
                                    validatedUser.CardcustomID,
                                    validatedUser.startDateTime,
                                    validatedUser.expireDateTime,
                                    validatedUser.password,
                                    validatedUser.PasswordFaceST,
                                    validatedUser.headerVersion,
                                    validatedUser.reserved,
                                    validatedUser.authLimitCount,
                                    validatedUser.DuressMask,
                                    validatedUser.statusMask,
                                    validatedUser.timedAntiPassback,
                                    validatedUser.CardversionOrVersion,
                                    validatedUser.CommandCardFlag_BLN,
                                    validatedUser.CardFlag_BLN,
                                    validatedUser.OPmode_BLN,
                                    validatedUser.Dualmode_BLN,
                                    validatedUser.Reserved2,
                                    validatedUser.Reserved1,
                                    validatedUser.FingerID_Toosun,
                                    validatedUser.AccessRelay_Toosun,
                                    true))
                                {
                                    Item.ResultCode = 81;
                                    continue;
                                }

                                //  Save User Finger Data IN Database
                                int i2 = 0;
                                while (i2 <= (userInfoFromDevices.fingerCount - 1))
                                {
                                    byte[] template = new byte[27668];
                                    Array.Copy(userInfoFromDevices.fingers[i2].template, 0, template, 0, userInfoFromDevices.fingers[i2].template.Length);
                                    if (!sqlInsert.InsertUserFingersIntoDB(
                                        validatedUser.UserID,
                                        userInfoFromDevices.fingers[i2].index,
                                        template,
                                        0,
                                        userInfoFromDevices.fingers[i2].isDuress ? 1 : 0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        Enums.UserBioMetricFlag.TalriliaFingerStand,
                                        0,
                                        0))
                                    {
                                        Item.ResultCode = 310;
                                    }
                                    i2 = i2 + 1;
                                }

                                //  Save User Face Data IN Database
                                int i4 = 0;
                                while (i4 <= (userInfoFromDevices.faceCount - 1))
                                {
                                    byte[] template = new byte[27668];
                                    Array.Copy(userInfoFromDevices.faces[i4].template, 0, template, 0, userInfoFromDevices.faces[i4].template.Length);
                                    if (!sqlInsert.InsertUserFingersIntoDB(
                                        validatedUser.UserID,
                                        (int)Enums.TalriliaFingerTemplateIndex.FACE,
                                        template,
                                        0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        0,
                                        Enums.UserBioMetricFlag.TalriliaFaceStand,
                                        0,
                                        0))
                                    {
                                        Item.ResultCode = 310;
                                    }
                                    i4 = i4 + 1;
                                }

                                //  Save User card Data IN Database
                                if (!(validatedUser.cards == null) && validatedUser.cards.Count > 0)
                                {
                                    int Periority = 1;
                                    //  Delete prev card data
                                    foreach (UserBiometricData.Card item in validatedUser.cards)
                                    {
                                        if (!sqlDelete.DeleteFromTblUser_Cards(0, item.CardID))
                                        {
                                            Item.ResultCode = 546;
                                        }
                                        else
                                        {

                                            item.IsActive = true;

                                            item.Periority = (byte)Periority;
                                            Periority++;
                                        }
                                    }

                                    //  Insert all card data to DB
                                    UserBiometricData userBiometricData = new UserBiometricData()
                                    {
                                        Cards = new System.Collections.Generic.List<UserBiometricData.Card>()
                                    };
                                    userBiometricData.Cards = validatedUser.cards;
                                    userBiometricData.UserID = validatedUser.UserID;
                                    if (!sqlInsert.InsertIntoTBlUser_Cards(userBiometricData))
                                    {
                                        Item.ResultCode = 542;
                                        continue;
                                    }
                                }
                                Item.ResultCode = 1000;
                            }
                        }
                    }
                }

                ResultCode = 194;
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.User_Common, "GetUsersAndOtherDetailsFromDevice", ex, "");
                return false;
            }
            finally
            {
                GlobalVariabl.IsTalriliaDevicesBusy = false;
                try
                {
                    new System.Threading.Thread(delegate ()
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        SQLSelectt.IsUIuserGridViewValid = false;
                    }).Start();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Writes the image to UserImage\&lt;userID&gt;.jpg under the application base directory.
        /// It returns false on any exception instead of throwing.
        /// </summary>
        public bool SaveImagefromFile(UserInfo userInfo)
        {
            try
            {
                SomeUsefullFunctions someUsefullFunctions = new SomeUsefullFunctions();
                someUsefullFunctions.ConvertBytesToImageFile(userInfo.image, AppDomain.CurrentDomain.BaseDirectory + "\\UserImage\\" + userInfo.userID.ToString() + ".jpg");
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        #region Validate UserInfo To Other Structors
        /// <summary>
        /// Validate User Info (Like UserInfo Class in Talrilia SDK or other device using in this project like Suprima) to CommonUserProperties to save in DataBase
        /// </summary>
        private bool ValidateUserInfoToCommon(TalriliaSDK.UserInfo deviceUserInfo, AccessControlEnums.Enums.CardType cardType, ref CommonUserProperties comonUserStructor)
        {
            // Builds the database profile from a device user. Fields the device does not carry are
            // set to zero or empty defaults, and the status is set with the same 0/1/3 rules as
            // GetUsersList.
            try
            {
                comonUserStructor.accessGroupMask = 0;
                comonUserStructor.adminLevel = (byte)deviceUserInfo.AdminLevel;
                comonUserStructor.authLimitCount = (ushort)0;
                comonUserStructor.authMode = (ushort)0;
                comonUserStructor.cards = new System.Collections.Generic.List<UserBiometricData.Card>();
                if (deviceUserInfo.cardCount > 0) 
                {
                    UserBiometricData.Card card = new UserBiometricData.Card();
                    card.Brand = AccessControlEnums.Enums.DeviceBrandFlag.TalriliaBrand;
                    card.CardID = (ulong)deviceUserInfo.Card;
                    card.CardType = cardType;
                    card.RegisterDate = DateTime.Now;
                    comonUserStructor.cards.Add(card);
                }
                comonUserStructor.name = deviceUserInfo.name;
                comonUserStructor.CardversionOrVersion = 0;
                comonUserStructor.CommandCardFlag_BLN = 0;
                SQLSelectt sqlselect = new SQLSelectt();
                comonUserStructor.disabled = 0;
                comonUserStructor.Dualmode_BLN = 0;
                byte[] temp = new byte[10];
                System.Array.Clear(temp, 0, 10);
                comonUserStructor.DuressMask = temp;
                comonUserStructor.expireDateTime = 0;
                byte[] temp1 = new byte[10];
                System.Array.Clear(temp1, 0, 10);
                comonUserStructor.FingerType = temp1;
                comonUserStructor.FP7000card = "";
                comonUserStructor.NumOfFace = new UInt16[5];
                comonUserStructor.NumOfFaceType = (ushort)deviceUserInfo.faceCount;
                comonUserStructor.NumOfFinger = (ushort)deviceUserInfo.fingerCount;
                comonUserStructor.NumOfUpdatedFace = new UInt16[5];
                // A device password of 0 is treated as no password even when the device marks it
                // active.
                if (deviceUserInfo.isActivePassword && deviceUserInfo.Password != 0)
                {
                    Encryption myEnc = new Encryption();
                    comonUserStructor.password = myEnc.AES_Encrypt(deviceUserInfo.Password.ToString());
                }
                else
                {
                    Encryption myEnc = new Encryption();
                    comonUserStructor.password = myEnc.AES_Encrypt("");
                }

                byte[] temp2 = new byte[32];
                byte[] temp3 = new byte[17];
                // The SHA-256 password hash is always built from the numeric password text, even
                // when no password is active, so inactive users get a hash of their stored number
                // (often "0"). The 17-byte array is replaced by the result of GetBytes.
                temp3 = System.Text.Encoding.ASCII.GetBytes(deviceUserInfo.Password.ToString());
                Suprema.BSSDK.BS_EncryptSHA256(temp3, temp3.Length, temp2);
                comonUserStructor.PasswordFaceST = new byte[32];
                System.Buffer.BlockCopy(temp2, 0, comonUserStructor.PasswordFaceST, 0, temp2.Length);
                // Produces ten zeros in comma-separated form: "0" plus nine ",0".
                string temp4 = "0";
                for (int i = 2; i <= 10; i++)
                {
                    temp4 += ",0";
                }
                comonUserStructor.reserved = temp4;
                byte[] temp5 = new byte[2];
                System.Array.Clear(temp5, 0, 2);
                comonUserStructor.Reserved1 = temp5;
                // Produces fifteen comma-separated zeros: "0" plus fourteen ",0".
                string temp6 = "0";
                for (int i = 1; i <= 14; i++)
                {
                    temp6 += ",0";
                }
                comonUserStructor.Reserved2 = temp6;
                comonUserStructor.securityLevel = (ushort)0;
                comonUserStructor.startDateTime = 0;
                comonUserStructor.statusMask = (ushort)0;
                comonUserStructor.timedAntiPassback = (ushort)0;
                comonUserStructor.UserID = (ulong)deviceUserInfo.userID;


                DataTable dt = new DataTable();
                sqlselect.GetUserPropertiesFromTblUsers((ulong)deviceUserInfo.userID, ref dt);
                if (dt.Rows.Count == 0)
                {
                    comonUserStructor.StatusInDataBase = 0;
                }
                else
                {
                    foreach (DataRow drr in dt.Rows)
                    {
                        comonUserStructor.StatusInDataBase = 1;

                        if (Convert.ToByte(drr["AdminLevel"]) != comonUserStructor.adminLevel)
                        {
                            comonUserStructor.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            comonUserStructor.StatusInDataBase = 3;
                        }

                        SQLSelectt sqlSelectt = new SQLSelectt();
                        UserBiometricData userBiometricData = new UserBiometricData();
                        if (!sqlSelectt.GetBioMetricDataOfOneUserFromDB((ulong)deviceUserInfo.userID, (int)Enums.UserBioMetricFlag.TalriliaFingerStand | (int)Enums.UserBioMetricFlag.TalriliaFaceStand, ref userBiometricData))
                        {
                            // A database read failure makes the whole conversion fail, and the
                            // caller reports that as a validation error.
                            return false;
                        }

                        if (userBiometricData.Infos.TalriliaFinger.Count != comonUserStructor.NumOfFinger)
                        {
                            comonUserStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                            comonUserStructor.StatusInDataBase = 3;
                        }

                     
                        if (comonUserStructor.cards == null)
                        {
                            comonUserStructor.cards = new System.Collections.Generic.List<UserBiometricData.Card>();
                        }



                        int rowCount = userBiometricData.Cards.FindAll(x => x.CardType == cardType).Count;
                        if (comonUserStructor.cards.Count != rowCount  )
                        {
                            comonUserStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                            comonUserStructor.StatusInDataBase = 3;
                        }
                        else if (comonUserStructor.cards.Count == rowCount)
                        {
                            switch (cardType)
                            {
                                case AccessControlEnums.Enums.CardType.Unknown:
                                    break;
                                case AccessControlEnums.Enums.CardType.RF_Talrilia:
                                    foreach (UserBiometricData.Card item in comonUserStructor.cards)
                                    {
                                        System.Collections.Generic.List<UserBiometricData.Card> foundCards = userBiometricData.Cards.FindAll(x => x.Brand != AccessControlEnums.Enums.DeviceBrandFlag.SupremaBrand && x.CardType == AccessControlEnums.Enums.CardType.RF_Talrilia && x.CardID == item.CardID);
                                        if ((foundCards != null) && (foundCards.Count == 0))
                                        {
                                            comonUserStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            comonUserStructor.StatusInDataBase = 3;
                                        }
                                    }
                                    break;
                                case AccessControlEnums.Enums.CardType.Smart_Talrilia:
                                    foreach (UserBiometricData.Card item in comonUserStructor.cards)
                                    {
                                        System.Collections.Generic.List<UserBiometricData.Card> foundCards = userBiometricData.Cards.FindAll(x => x.CardType == AccessControlEnums.Enums.CardType.Smart_Talrilia && x.CardID == item.CardID);
                                        if ((foundCards != null) && (foundCards.Count == 0))
                                        {
                                            comonUserStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                            comonUserStructor.StatusInDataBase = 3;
                                        }
                                    }
                                    break;
                                case AccessControlEnums.Enums.CardType.AMP:
                                    break;
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.User_Common, "ValidateUserInfoToCommon", ex, "overload method with PersonInfo as input parameter");
                return false;
            }
        }
        #endregion


        /// <summary>
        /// This method Delete Users From Device.
        /// </summary>
        /// <param name="DevID">DeviceID When You Want Delete User List</param>
        /// <param name="UserList">User ID List</param>
        /// <param name="ResultCode">Result Code</param>
        public bool DeleteUserFromDevice(uint DevID, System.Collections.Generic.List<ulong> UserList, ref ushort ResultCode)
        {
            // An empty list returns success at once, without a device lookup or ping.
            try
            {
                if (UserList.Count > 0)
                {
                    GlobalVariabl.IsTalriliaDevicesBusy = true;
                    var device = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                    if (device == null)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteUserFromDevice", null, "Device not found in database.");
                        ResultCode = 79;
                        return false;
                    }

                    //  Check connection to device
                    if (!SomUseFullFunctions.Ping(device.Ip, 10))
                    {
                        ResultCode = 66;
                        return false;
                    }

                    //  Setting commands to devices.
                    TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                    string errorMessage = null;



                    List<UserInfo> lst = new List<UserInfo>();
                    foreach (var item in UserList)
                    {
                        int tmpUserID;
                        // IDs above int.MaxValue are dropped silently and are never sent for
                        // deletion.
                        if (int.TryParse(item.ToString(), out tmpUserID))
                        {
                            UserInfo user = new UserInfo() { userID = tmpUserID };
                            lst.Add(user);
                        }
                    }

                    System.Exception ex;
                    if (!talriliaWrapper.DeleteUsers(DevID, device.Ip, device.Port, device.ConnectionPassword, ref lst, ref errorMessage, out ex))
                    {
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteUserFromDevice", ex, "Error Message: " + errorMessage + " - Device ID: " + DevID.ToString());
                        ResultCode = 643;
                        return false;
                    }
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteUserFromDevice", ex, "TalriliaSDK");
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        /// <summary>
        /// This method Delete All User From Device.
        /// </summary>
        /// <param name="DevID">DeviceID When You Want Delete User List</param>
        /// <param name="ResultCode">Result Code</param>
        public bool DeleteAllUsers(uint DevID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteAllUsers", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ResultCode = 66;
                    return false;
                }

                //  Setting commands to devices.
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = null;
                System.Exception ex;
                if (!talriliaWrapper.DeleteAllUsers(DevID, device.Ip, (int)device.Port, device.ConnectionPassword, ref errorMessage, out ex))
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteAllUsers", ex, "Error Message: " + errorMessage + " - Device ID: " + DevID.ToString());
                    ResultCode = 643;
                    return false;
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "DeleteAllUsers", ex, "TalriliaSDK");
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        #region Enroll User To Device        

        /// <summary>
        /// Enroll And Upload User Information To Talrilia Device
        /// Upload All Users Information To Talrilia Device Include: User Name, Password, User ID, Admin Level, 
        /// Card NO, Face NO, Finger NO, Finger Type and Face detail
        /// </summary>
        /// <param name="DeviceID">User Device ID</param>
        /// <param name="UserList">User List to upload</param>
        /// <param name="ResultCode">Result Code</param>
        public bool EnrollUserToDevice(uint DeviceID, ref System.Collections.Generic.List<CommonUserProperties> UserList, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.LiveResult.Progress = 0;
                // Progress rises by 100 / count per user. An empty list makes this infinite, but
                // the loop never runs.
                var UnitProgress = 100d / UserList.Count;

                GlobalVariabl.IsTalriliaDevicesBusy = true;
                SQLSelectt sqlSelect = new SQLSelectt();

                //  Check if device exists in device list
                var device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", null, "Device not found in database.");
                    ResultCode = 79;
                    return false;
                }

                //  Check connection to device
                if (!SomUseFullFunctions.Ping(device.Ip, 10))
                {
                    ResultCode = 66;
                    return false;
                }

                // Only TalriliaFingerStand biometrics are read from the database for upload.
                AccessControlEnums.Enums.UserBioMetricFlag deviceCollectType = Enums.UserBioMetricFlag.TalriliaFingerStand;

                if (device.CardType == Enums.CardType.Unknown)
                {
                    ResultCode = 545;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", new Exception("Device card type is unknown."), "Device ID: " + DeviceID.ToString());
                    return false;
                }
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                string errorMessage = "";

                List<TalriliaSDK.UserInfo> lstUserInfo = new List<TalriliaSDK.UserInfo>();
                foreach (var userData in UserList)
                {
                    GlobalVariabl.LiveResult.Progress += UnitProgress;

                    int tmpUserID;
                    if (int.TryParse(userData.UserID.ToString(), out tmpUserID))
                    {
                        TalriliaSDK.UserInfo TMuserInfo = new TalriliaSDK.UserInfo() { userID = tmpUserID };

                        System.Data.DataTable dtUser = new System.Data.DataTable();
                        if (!sqlSelect.GetUserPropertiesFromTblUsers(userData.UserID, ref dtUser))
                        {
                            if (dtUser != null)
                            {
                                dtUser.Dispose(); 
                            }
                            userData.ResultCode = 432;

                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", new Exception("The method sqlSelect.GetUserPropertiesFromTblUsers() returned with error"), "Device ID: " + DeviceID.ToString() + " - User ID: " + userData.UserID.ToString());
                            continue;
                        }

                        if (dtUser == null || dtUser.Rows.Count == 0)
                        {
                            if (dtUser!=null)
                            {
                                dtUser.Dispose();
                            }
                            userData.ResultCode = 49;
                            
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", new Exception("User ID not exists in database."), "Device ID: " + DeviceID.ToString() + " - User ID: " + userData.UserID.ToString());
                            continue;
                        }

                        TMuserInfo.name = dtUser.Rows[0]["Name"].ToString();
                        //Talrilia can not be send AdminLevel 2
                        TMuserInfo.AdminLevel = Convert.ToByte(dtUser.Rows[0]["adminLevel"]) > 1 ? (byte)0 : Convert.ToByte(dtUser.Rows[0]["adminLevel"]);

                        Encryption enc = new Encryption();
                        string pass = enc.AES_Decrypt(Convert.ToString(dtUser.Rows[0]["password_string"]));
                        int passInt;
                        // Only numeric passwords can be sent. Any other stored password turns the
                        // device password off.
                        if (pass.Trim() != "" && int.TryParse(pass, out passInt))
                        {
                            TMuserInfo.isActivePassword = true;
                            TMuserInfo.Password = passInt;
                        }
                        else
                        {
                            TMuserInfo.isActivePassword = false;
                            TMuserInfo.Password = 0;
                        }
                        dtUser.Dispose();


                        UserBiometricData userBiometricData = new UserBiometricData();
                        int UserBiometricFlag = (int)deviceCollectType + (int)AccessControlEnums.Enums.UserBioMetricFlag.BiometricDataFromDevice;
                        if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(userData.UserID, UserBiometricFlag, ref userBiometricData))
                        {
                            userData.ResultCode = 488;
                            
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error."), "Device ID: " + DeviceID.ToString() + " - User ID: " + userData.UserID.ToString() + " - Biometric flag: " + UserBiometricFlag.ToString());
                            continue;
                        }

                        TMuserInfo.fingerCount = (Byte)userBiometricData.TalriliaFingers.Count;
                        TMuserInfo.fingers = new List<UserInfo.Finger>();
                        foreach (UserBiometricData.Finger item in userBiometricData.TalriliaFingers)
                        {
                            UserInfo.Finger tmpFinger = new UserInfo.Finger()
                            {
                                index = item.Index,
                                template = item.Template
                            };
                            TMuserInfo.fingers.Add(tmpFinger);
                        }

                        TMuserInfo.faceCount = (Byte)userBiometricData.TalriliaFace.Count;
                        TMuserInfo.faces = new List<UserInfo.Face>();
                        foreach (UserBiometricData.FaceTalrilia item in userBiometricData.TalriliaFace)
                        {
                            UserInfo.Face tmpFace = new UserInfo.Face()
                            {
                                template = item.FaceTemplates
                            };
                            TMuserInfo.faces.Add(tmpFace);
                        }

                        switch (device.CardType)
                        {
                            case AccessControlEnums.Enums.CardType.Unknown:
                                break;
                            // This case label is a single combined flag value. It matches only a
                            // device whose card type equals exactly FP8000 | AcceptFP7000.
                            case AccessControlEnums.Enums.CardType.FP8000 | AccessControlEnums.Enums.CardType.AcceptFP7000:
                                List<UserBiometricData.Card> cardFp8000AndAccept = userBiometricData.Cards.FindAll(x => x.CardType == (AccessControlEnums.Enums.CardType.FP8000 | AccessControlEnums.Enums.CardType.AcceptFP7000) && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                int Fp8000AndAcceptCardID;
                                // Only the active card with the lowest Periority is sent, and only
                                // if its ID fits in an int. Otherwise the user goes without a
                                // card.
                                if (cardFp8000AndAccept.Count > 0 && int.TryParse(cardFp8000AndAccept[0].CardID.ToString(), out Fp8000AndAcceptCardID))
                                {
                                    TMuserInfo.cardCount = 1;
                                    TMuserInfo.Card = Fp8000AndAcceptCardID;
                                }
                                else
                                {
                                    TMuserInfo.cardCount = 0;
                                    TMuserInfo.Card = 0;
                                }
                                break;
                            case AccessControlEnums.Enums.CardType.RF_Talrilia:
                                List<UserBiometricData.Card> cardRFTalrilia = userBiometricData.Cards.FindAll(x => x.CardType == AccessControlEnums.Enums.CardType.RF_Talrilia && x.Brand != AccessControlEnums.Enums.DeviceBrandFlag.SupremaBrand && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                int RFTalriliaCardID;
                                if (cardRFTalrilia.Count > 0 && int.TryParse(cardRFTalrilia[0].CardID.ToString(), out RFTalriliaCardID))
                                {
                                    TMuserInfo.cardCount = 1;
                                    TMuserInfo.Card = RFTalriliaCardID;
                                }
                                else
                                {
                                    TMuserInfo.cardCount = 0;
                                    TMuserInfo.Card = 0;
                                }
                                break;
                            case AccessControlEnums.Enums.CardType.Smart_Talrilia:
                                List<UserBiometricData.Card> cardSmartTalrilia = userBiometricData.Cards.FindAll(x => x.CardType == AccessControlEnums.Enums.CardType.Smart_Talrilia && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                int SmartTalriliaCardID;
                                if (cardSmartTalrilia.Count > 0 && int.TryParse(cardSmartTalrilia[0].CardID.ToString(), out SmartTalriliaCardID))
                                {
                                    TMuserInfo.cardCount = 1;
                                    TMuserInfo.Card = SmartTalriliaCardID;
                                }
                                else
                                {
                                    TMuserInfo.cardCount = 0;
                                    TMuserInfo.Card = 0;
                                }
                                break;
                            case AccessControlEnums.Enums.CardType.RF_SUPREMA:
                                 List<UserBiometricData.Card> cardRFSuprema = userBiometricData.Cards.FindAll(x => x.CardType == AccessControlEnums.Enums.CardType.RF_SUPREMA && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                int RFSupremaCardID;
                                if (cardRFSuprema.Count > 0 && int.TryParse(cardRFSuprema[0].CardID.ToString(), out RFSupremaCardID))
                                {
                                    TMuserInfo.cardCount = 1;
                                    TMuserInfo.Card = RFSupremaCardID;
                                }
                                else
                                {
                                    TMuserInfo.cardCount = 0;
                                    TMuserInfo.Card = 0;
                                }
                                break;
                            case AccessControlEnums.Enums.CardType.AMP:
                                break;
                        }

                        lstUserInfo.Add(TMuserInfo);

                    }
                    else
                    {
                        userData.ResultCode = 533;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", new Exception("User ID must be less than int.MaxValue()."), "Device ID: " + DeviceID.ToString() + " - User ID: " + userData.UserID.ToString());
                    }
                }

                //In this box check if Fingerprint > 3000 => Return with error
                if (lstUserInfo.Sum(x => Convert.ToInt32(x.fingerCount)) > 3000)
                {
                    ResultCode = 650;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", null, "Max Template Count Is 3000  ");
                    return false;
                }

                System.Exception ex;
                if (!talriliaWrapper.EnrollUserData(DeviceID, device.Ip, (int)device.Port, device.ConnectionPassword, false, ref lstUserInfo, ref errorMessage, out ex))
                {
                    // Compares the wrapper's error text with a fixed string so that a full
                    // template store is reported as 650.
                    if (errorMessage== "MaxTemplateCountReaches")
                    {
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", ex, "Error Message: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                        ResultCode = 650;
                        return false;
                    }
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", ex, "Error Message: " + errorMessage + " - Device ID: " + DeviceID.ToString());
                    ResultCode = 643;
                    return false;
                }

                foreach (UserInfo item in lstUserInfo)
                {
                    CommonUserProperties userDetail = UserList.Find(x => (long)x.UserID == item.userID);
                    if (userDetail != null)
                    {
                        // Users with no card, face or finger get 573 even when the device accepted
                        // their profile.
                        if (item.cardCount == 0 && item.faceCount == 0 && item.fingerCount == 0)
                        {
                            userDetail.ResultCode = 573;
                            continue;
                        }
                        switch (item.result)
                        {
                            case "Success":
                                userDetail.ResultCode = 1000;
                                break;
                            case "NotSupported":
                                userDetail.ResultCode = 668;
                                break;
                            default:
                                userDetail.ResultCode = 0;
                                break;
                        }
                        // Reports the finger count, or the face count when the user has no
                        // fingers.
                        userDetail.SuccessTransferedFingerCount = item.fingerCount > 0 ? item.fingerCount : item.faceCount;
                    }
                }

                // 207 marks the batch as done. Individual outcomes are in each user's ResultCode.
                ResultCode = 207;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "EnrollUserToDevice", ex, "Device ID: " + DeviceID.ToString());
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }


        #endregion

        #region Scan Face, Fingerprint And Card



        /// <summary>
        /// This method get Face from device. 
        /// </summary>
        /// <param name="IP">Device IP</param>
        /// <param name="Port">Device Port Number</param>
        /// <param name="ConnPass">Device connection key</param>
        /// <param name="face">Return value for Feces Info</param>
        public bool ScanFace(uint DeviceID, string IP, UInt16 Port, int ConnPass, ref UserBiometricData.FaceTalrilia face, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;

                string errorMessage = "";

                System.Exception ex;
                UserInfo user = new UserInfo();

                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                // The value 20 passed to the wrapper is given as-is. A failed or timed-out scan
                // reports 65 without logging.
                if (!talriliaWrapper.ScanFace(DeviceID, IP, Port, ConnPass, 20, ref user, ref errorMessage, out ex))
                {
                    ResultCode = 65;
                    return false;
                }

                if (user.faces == null || user.faces.Count == 0)
                {
                    ResultCode = 645;
                    return false;
                }

                face = new UserBiometricData.FaceTalrilia();
                face.FaceTemplates = new byte[user.faces[0].template.Length];
                Array.Copy(user.faces[0].template, 0, face.FaceTemplates, 0, user.faces[0].template.Length);
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ScanFace", ex, "Device ID: " + DeviceID.ToString());
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }

        /// <summary>
        /// This method get Card from device. Only for Enrolling.
        /// </summary>
        /// <param name="IP">Device IP</param>
        /// <param name="Port">Device Port Number</param>
        /// <param name="ConnPass">Device connection key</param>
        /// <param name="CardID">Return value for Cardt ID</param>
        public bool ScanCard(uint DeviceID, string IP, UInt16 Port, int ConnPass, ref uint CardID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsTalriliaDevicesBusy = true;

                string errorMessage = "";

                System.Exception ex;
                UserInfo user = new UserInfo();
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                if (!talriliaWrapper.ScanCard(DeviceID, IP, Port, ConnPass, 20, ref user, ref errorMessage, out ex))
                {
                    ResultCode = 65;
                    return false;
                }

                // A card ID of 0 is treated as no card read.
                if (user.Card == 0)
                {
                    ResultCode = 647;
                    return false;
                }
                // The card value is cast to uint, so a negative value wraps around.
                CardID = (uint)user.Card;
                ResultCode = 1000;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the "ScanFace" name.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ScanFace", ex, "Device ID: " + DeviceID.ToString());
                return false;
            }
            finally { GlobalVariabl.IsTalriliaDevicesBusy = false; }
        }


        #endregion

        #region "InitContext"

        /// <summary>
        /// Starts the SDK's real-time log listener on serverPort and subscribes the static handler.
        /// Calling it again keeps one subscription, so each log is handled once.
        /// </summary>
        public static bool InitContext(int serverPort)
        {
            try
            {
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                talriliaWrapper.InitRealTimeLog(serverPort);
                TalriliaSDK.Common.OnLogRecived -= new TalriliaSDK.Common.dgEventRaiser(OnLogRecived);
                TalriliaSDK.Common.OnLogRecived += new TalriliaSDK.Common.dgEventRaiser(OnLogRecived);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "InitContext", ex, "TalriliaSDK");
                return false;
            }
        }

        /// <summary>
        /// Create a event when new Log raised in Device
        /// </summary>
        private static void OnLogRecived()
        {
            // Runs for every log the device pushes and reads the SDK's shared static log. Nothing
            // here locks it, so if another log arrives during handling, the fields read later may
            // belong to that newer log.
            try
            {
                //  Check if log id is 0, it's mean this device not store logs correctly.
                if (TalriliaSDK.Common.log.LogID == 0)
                {
                    #region Save Log When Device Not Saved Log Correctly and Log ID is 0
                    string LogData = "Received Log id is not authorized: "
                    + string.Format(" Log ID = {0} ", TalriliaSDK.Common.log.LogID)
                    + string.Format(" DeviceID = {0}", TalriliaSDK.Common.log.DeviceID)
                    + string.Format(" UserID = {0}", TalriliaSDK.Common.log.userID)
                    + string.Format(" LogDate = {0}", TalriliaSDK.Common.log.dt)
                    + string.Format(" EventType = {0}", TalriliaSDK.Common.log.eventType)
                    + string.Format(" Received Date = {0}", DateTime.Now);

                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "OnLogRecived", null, LogData);
                    #endregion

                    return;
                }

                // Logs are accepted only from devices set to collect from device to server. Other
                // devices are treated as not found.
                var device = GlobalVariabl.DeviceList.Find(x => (long)x.Id == TalriliaSDK.Common.log.DeviceID && x.CollectMode == Enums.DeviceCollectingDirection.DeviceToServer);
                if (device == null)
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "OnLogRecived", null, "Device not found in database.");
                    return;
                }

                //  Check device activation
                EncryptionLayer.EncryptionDeviceID myEnc = new EncryptionLayer.EncryptionDeviceID();
                // Logs from devices that are not activated are dropped with a warning and never
                // stored.
                if (!device.IsActivationOK)
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.User_Linker, "OnLogRecived", null, "Device is not activated. DevID=" + device.Id,EventLogEntryType.Warning);
                    return;
                }


                AccessControlViewModel.DeviceLog deviceLog = new AccessControlViewModel.DeviceLog()
                {
                    DeviceID = (uint)TalriliaSDK.Common.log.DeviceID,
                    DateTime = TalriliaSDK.Common.log.dt,
                    EventID = Convert.ToInt32(TalriliaSDK.Common.log.eventType)
                };
                switch (TalriliaSDK.Common.log.preCard)
                {
                    case TalriliaSDK.Enums.Trf_Precard.NoAction:
                        deviceLog.DeviceTNA = 255;
                        break;
                    case TalriliaSDK.Enums.Trf_Precard.In:
                        deviceLog.DeviceTNA = 0;
                        break;
                    case TalriliaSDK.Enums.Trf_Precard.Out:
                        deviceLog.DeviceTNA = 1;
                        break;
                    case TalriliaSDK.Enums.Trf_Precard.Break:
                        deviceLog.DeviceTNA = 2;
                        break;
                    case TalriliaSDK.Enums.Trf_Precard.Break_Return:
                        deviceLog.DeviceTNA = 3;
                        break;
                    case TalriliaSDK.Enums.Trf_Precard.OverTime:
                        deviceLog.DeviceTNA = 4;
                        break;
                    default:
                        deviceLog.DeviceTNA = 255;
                        break;
                }
                deviceLog.UserID = TalriliaSDK.Common.log.userID;
                deviceLog.DevIP = device.Ip;
                deviceLog.CardNO = "";
                deviceLog.DeviceType = device.Type;
                System.Collections.Generic.List<AccessControlViewModel.DeviceLog> lstLog = new System.Collections.Generic.List<AccessControlViewModel.DeviceLog>() { deviceLog };

                DAL.DataTransfer dataTransfer = new DataTransfer();
                // If the transfer fails, the last-read pointer is not advanced.
                if (!dataTransfer.TransferLogsToTlbLogsAndTargetSoftwares(device.Id, ref lstLog))
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "OnRecived", null, "Cannot TransferLogsToTlbLogsAndTargetSoftwares", EventLogEntryType.Warning);
                    return;
                }

                DateTime LastSuccessReadLogDateTime = default(DateTime);
                try
                {
                    LastSuccessReadLogDateTime = TalriliaSDK.Common.log.dt;
                }
                catch (Exception) { }

                //  Update ustDeviceSet in tblDevices
                if (!DAL.SQLUpdatee.UpdateTblDeviceSetLastReadLog(1, (uint)TalriliaSDK.Common.log.LogID, LastSuccessReadLogDateTime, (uint)device.Id, false))
                {
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "OnRecived", null, "UpdateTblDeviceSetLastReadLog", EventLogEntryType.Warning);
                }

                #region Check device date time.

                //  Check is requiare to set date time of device
                CLTalriliaSDK talriliaSDK = new CLTalriliaSDK();
                // Every received log can trigger a clock check, so CheckAddvencedDateTimeSettings
                // may query the device's time while it is still delivering logs.
                talriliaSDK.CheckAddvencedDateTimeSettings(device.Id, device.IsActiveMehr, device.IsActiveFarvardin);
                #endregion


            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "OnRecived", ex, "Device ID: " + TalriliaSDK.Common.log.DeviceID.ToString());

            }
        }
        #endregion

        /// <summary>
        /// Parses a log file with no device connection. logResults is appended to, not cleared, and
        /// RowID starts again at 1 on every call.
        /// </summary>
        public bool ReadUsbMemory(string FilePath, DateTime FromDateTime, DateTime ToDateTime, System.Collections.Generic.List<ulong> UserIds, ref System.Collections.Generic.List<AccessControlViewModel.RecoveryLog> logResults, ref string ResultMessage, out  System.Exception ex,ref ushort ResultCode)
        {
            try
            {
                System.Collections.Generic.List<TalriliaSDK.Log> lst = new System.Collections.Generic.List<TalriliaSDK.Log>();
                TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
              System.Collections.Generic.List<AccessControlViewModel.BrandEventData> brandEventDatas = GlobalVariabl.BrandEventDatas.FindAll(x => x.DeviceBrandFlag == AccessControlEnums.Enums.DeviceBrandFlag.TalriliaBrand);
                if (!talriliaWrapper.RecoverLogsFromFile(FilePath, FromDateTime, ToDateTime, UserIds, ref lst, ref ResultMessage, out ex))
                {
                    ResultCode = 682;
                    return false;
                }


                int row = 1;
                foreach (var item in lst)
                {
                    // An event type missing from the Talrilia brand event list gets an empty
                    // description.
                    AccessControlViewModel.BrandEventData eventData = brandEventDatas.Find(x => x.Id == Convert.ToInt32(item.eventType));
                    string strShamsiDate = "";
                    AccessControlCommon.DateAndTimeFunctions.ConvertMiladiToShamsi(item.dt, ref strShamsiDate, true);
                    AccessControlViewModel.RecoveryLog recovery = new AccessControlViewModel.RecoveryLog()
                    {
                        RowID = row,
                        UserID = item.userID,
                        LogDateMiladi = item.dt,
                        LogDateShamsi = strShamsiDate,
                        LogTime = item.dt.ToString("HH:mm:ss"),
                        DevID = Convert.ToUInt32(item.DeviceID),
                        EventType = Convert.ToInt32(item.eventType),
                        EventDescription = eventData == null ? "" : eventData.Name.ToString(),
                        TNA = Convert.ToInt32(item.preCard),
                        TNAname = Convert.ToInt32(item.preCard) == 255 | item.preCard == TalriliaSDK.Enums.Trf_Precard.NoAction ? "" : item.preCard.ToString(),
                        CardNo = "",
                        Selection = false,
                        UserImage = null,
                        Amin = null,
                        Atlas = null,
                        ATS = null,
                        Clock4 = null,
                        Clock6 = null,
                        CommonService = null,
                        Peyvast = null

                    };


                    logResults.Add(recovery);

                    row = row + 1;


                }
                return true;
            }
            catch (Exception ex_e)
            {
                ex = ex_e;
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.TalriliaSDK, "ReadUsbMemory", ex, "");
                return false;
            }

        }

        /// <summary>
        /// File-based version of GetUsersList, with the same 0/1/3 status rules. Users are appended
        /// to listUsers, and any exception is rethrown to the caller.
        /// </summary>
        public bool GetUsersFromFile(string FilePath, AccessControlEnums.Enums.CardType DeviceCardType, ref System.Collections.Generic.List<AccessControlViewModel.CommonUserProperties> listUsers, ref ushort ResultCode)
        {
            try
            {
                List<TalriliaSDK.UserInfo> lstUser = new List<TalriliaSDK.UserInfo>();

                System.Exception ex = null;
                TalriliaSDK.TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                if (!talriliaWrapper.getUserListFromFile(FilePath,ref lstUser, out ex))
                {
                    ResultCode = 694;
                    return false;
                }


                foreach (var talriliaUser in lstUser)
                {
                    CommonUserProperties user = new CommonUserProperties()
                    {
                        UserID = (ulong)talriliaUser.userID,
                        name = talriliaUser.name,
                        adminLevel = talriliaUser.AdminLevel
                    };
                    if (talriliaUser.isActivePassword)
                    {
                        Encryption myEnc = new Encryption();
                        user.password = myEnc.AES_Encrypt(talriliaUser.Password.ToString());
                    }
                    else
                    {
                        Encryption myEnc = new Encryption();
                        user.password = myEnc.AES_Encrypt("");
                    }

                    if (talriliaUser.cardCount != 0)
                    {
                        user.cards = new List<UserBiometricData.Card>();
                        UserBiometricData.Card UsersBiokeyData = new UserBiometricData.Card()
                        {
                            Brand = AccessControlEnums.Enums.DeviceBrandFlag.TalriliaBrand,
                            CardID = (ulong)talriliaUser.Card,
                            CardType = DeviceCardType,
                            Periority = 1,
                            IsActive = true,
                            RegisterDate = DateTime.Now
                        };
                        user.cards.Add(UsersBiokeyData);
                    }


                    user.NumOfFinger = (ushort)talriliaUser.fingerCount;
                    user.NumOfFaceType = (ushort)talriliaUser.faceCount;

                    SQLSelectt sqlselect = new SQLSelectt();
                    DataTable dt = new DataTable();
                    sqlselect.GetUserPropertiesFromTblUsers(user.UserID, ref dt);
                    if (dt.Rows.Count == 0)
                    {
                        user.StatusInDataBase = 0;
                    }
                    else
                    {
                        foreach (DataRow drr in dt.Rows)
                        {
                            user.StatusInDataBase = 1;
                            if (string.Compare(Convert.ToString(drr["Name"]), user.name) != 0)
                            {
                                user.StatusInDataBaseDetail.NameIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            if (Convert.ToByte(drr["AdminLevel"]) != user.adminLevel)
                            {
                                user.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            if (Convert.ToString(drr["PassWord_String"]) != user.password)
                            {
                                user.StatusInDataBaseDetail.PassWord_StringIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            SQLSelectt sqlSelectt = new SQLSelectt();
                            UserBiometricData userBiometricData = new UserBiometricData();
                            if (!sqlSelectt.GetBioMetricDataOfOneUserFromDB(user.UserID, (int)Enums.UserBioMetricFlag.TalriliaFingerStand | (int)Enums.UserBioMetricFlag.TalriliaFaceStand, ref userBiometricData))
                            {
                                return false;
                            }

                            if (userBiometricData.Infos.TalriliaFinger.Count != user.NumOfFinger)
                            {
                                user.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            if (userBiometricData.Infos.TalriliaFace.FaceCount != user.NumOfFaceType)
                            {
                                user.StatusInDataBaseDetail.NumOfFaceIsDiff = true;
                                user.StatusInDataBase = 3;
                            }

                            if (user.cards == null)
                            {
                                user.cards = new List<UserBiometricData.Card>();
                            }



                            int rowCount = userBiometricData.Cards.FindAll(x => x.CardType == DeviceCardType).Count;
                            if (user.cards.Count != rowCount)
                            {
                                user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                user.StatusInDataBase = 3;
                            }
                            else if (user.cards.Count == rowCount)
                            {
                                switch (DeviceCardType)
                                {
                                    case AccessControlEnums.Enums.CardType.Unknown:
                                        break;
                                    case AccessControlEnums.Enums.CardType.RF_Talrilia:
                                        foreach (UserBiometricData.Card item in user.cards)
                                        {
                                            System.Collections.Generic.List<UserBiometricData.Card> temp = userBiometricData.Cards.FindAll(x => x.Brand != AccessControlEnums.Enums.DeviceBrandFlag.SupremaBrand && x.CardType == AccessControlEnums.Enums.CardType.RF_Talrilia && x.CardID == item.CardID);
                                            if ((temp != null) && (temp.Count == 0))
                                            {
                                                user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                user.StatusInDataBase = 3;
                                            }
                                        }
                                        break;
                                    case AccessControlEnums.Enums.CardType.Smart_Talrilia:
                                        foreach (UserBiometricData.Card item in user.cards)
                                        {
                                            System.Collections.Generic.List<UserBiometricData.Card> temp = userBiometricData.Cards.FindAll(x => x.CardType == AccessControlEnums.Enums.CardType.Smart_Talrilia && x.CardID == item.CardID);
                                            if ((temp != null) && (temp.Count == 0))
                                            {
                                                user.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                user.StatusInDataBase = 3;
                                            }
                                        }
                                        break;
                                    case AccessControlEnums.Enums.CardType.AMP:
                                        break;
                                }
                            }
                        }

                    }

                    listUsers.Add(user);
                }

                ResultCode = 1000;
                return true;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Loads the full user records from an enrolment file into listUsers. exp carries the
        /// wrapper's exception on failure and null on success.
        /// </summary>
        public bool GetUsersDetailFromFile(string FilePath, AccessControlEnums.Enums.CardType DeviceCardType, ref System.Collections.Generic.List<TalriliaSDK.UserInfo> listUsers, ref ushort ResultCode, out System.Exception exp)
        {
            try
            {
                List<TalriliaSDK.UserInfo> lstUser = new List<TalriliaSDK.UserInfo>();

                System.Exception ex=null;
                TalriliaSDK.TalriliaWrapper talriliaWrapper = new TalriliaWrapper();
                if (!talriliaWrapper.getUserListFromFile(FilePath, ref lstUser, out ex))
                {
                    ResultCode = 694;
                    exp =ex ;
                   return false;
                }
                listUsers = lstUser;

                ResultCode = 1000;
                exp = null;
              return true;
            }
            catch (Exception ex)
            {
                exp = ex;
               throw;
            }
        }
    }
}
