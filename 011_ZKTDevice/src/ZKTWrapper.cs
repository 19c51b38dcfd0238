using System;
using System.Collections.Generic;
using System.Linq;
using ZKTrapper.Model;
using System.Data;
using AccessControlCommon;
using DAL;
using ZKTrapper;
using AccessControlViewModel;
using AccessControlEnums;
using System.Threading;
using EncryptionLayer;
using System.Diagnostics;



namespace ZKTDevice
{
    public class ZKTWrapper
    {
        //**************************************************
        // field
        //**************************************************
        readonly Api api;

        //**************************************************
        // ctor
        //**************************************************
        public ZKTWrapper()
        {
            api = new Api();
        }

        /// <summary>
        /// Converts DeviceType enum from ZKTrapper.CommonEnums 
        /// to AccessControl.Enums
        /// </summary>
        /// <param name="DeviceType">Device Type</param>
        /// <returns>Device Type that Recognized by project</returns>
        public Enums.DeviceType GetDeviceType(ZKTrapper.CommonEnums.Enums.DeviceType DeviceType)
        {

            try
            {
                switch (DeviceType)
                {
                    case ZKTrapper.CommonEnums.Enums.DeviceType.F007:
                        {
                            return Enums.DeviceType.DEVICE_ZKT_F007;
                        }
                    case ZKTrapper.CommonEnums.Enums.DeviceType.F12:
                        {
                            return Enums.DeviceType.DEVICE_ZKT_F007;
                        }
                    default:
                        {
                            return Enums.DeviceType.OTHERS_DEVICE;
                        }

                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceType", ex, "Device model in SDK: " + DeviceType.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return Enums.DeviceType.OTHERS_DEVICE;
            }

        }
        /// <summary>
        /// Converts DeviceType enum from AccessControl.Enums
        /// to ZKTrapper.CommonEnums
        /// </summary>
        /// <param name="DeviceType">Device Type</param>
        /// <returns>Device Type that Recognized by SDK</returns>
        public ZKTrapper.CommonEnums.Enums.DeviceType GetDeviceType(Enums.DeviceType DeviceType)
        {
            try
            {
                switch (DeviceType)
                {
                    case Enums.DeviceType.DEVICE_ZKT_F007:
                        {
                            return ZKTrapper.CommonEnums.Enums.DeviceType.F007;

                        }

                    default:
                        {

                            return ZKTrapper.CommonEnums.Enums.DeviceType.F12;
                        }
                }
            }


            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceType", ex, "Device model in SDK: " + DeviceType.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return ZKTrapper.CommonEnums.Enums.DeviceType.F12;
            }
        }

        /// <summary>
        /// Converts Zkt keys to ZKTkey list that recognized by projec
        /// </summary>
        /// <param name="Keys">List of Keys</param>
        /// <returns>Keys that recognized by project</returns>
        private List<ZKTkey> GetKeysFromDevice(List<ZKTrapper.Model.key> Keys)
        {
            if (Keys == null || Keys.Count == 0)
            {
                return null;
            }
            else
            {
                List<ZKTkey> keys = new List<ZKTkey>();
                foreach (ZKTrapper.Model.key item in Keys)
                {
                    ZKTkey key = new ZKTkey()
                    {
                        id = item.id,
                        name = item.name,
                        func = item.func,
                        autoChange = item.aChange,
                        autoChangeList = ConvertAutoChanges(item.autoChangeList),
                        description = item.description,
                        state = item.state,
                        stateCode = item.stateCode
                    };
                    keys.Add(key);
                }

                return keys;
            }
        }

        /// <summary>
        /// Converts AutoChanges
        /// </summary>
        /// <param name="autoChange">Auto Changes</param>
        /// <returns>Returns converted autoChanges.</returns>
        private ZKTrapper.Model.autoChange ConvertAutoChanges(ZKT_AutoChange autoChange)
        {
            if (autoChange == null)
            {
                return null;
            }

            ZKTrapper.Model.autoChange DeviceAutoChange = new ZKTrapper.Model.autoChange()
            {
                Friday = autoChange.Friday,
                Monday = autoChange.Monday,
                Saturday = autoChange.Saturday,
                Sunday = autoChange.Sunday,
                Thursday = autoChange.Thursday,
                Tuesday = autoChange.Tuesday,
                Wednesday = autoChange.Wednesday
            };

            return DeviceAutoChange;
        }

        /// <summary>
        /// Converts a ZKTrapper.Model.AutoChange to AccessControlViewModel.ZKT_AutoChange
        /// </summary>
        /// <param name="DeviceAutoChange">ZKTrapper.Model.AutoChange</param>
        /// <returns>AccessControlViewModel.ZKT_AutoChange</returns>
        private ZKT_AutoChange ConvertAutoChanges(ZKTrapper.Model.autoChange DeviceAutoChange)
        {
            if (DeviceAutoChange == null)
            {
                return null;
            }

            ZKT_AutoChange autoChange = new ZKT_AutoChange()
            {
                Friday = DeviceAutoChange.Friday,
                Monday = DeviceAutoChange.Monday,
                Saturday = DeviceAutoChange.Saturday,
                Sunday = DeviceAutoChange.Sunday,
                Thursday = DeviceAutoChange.Thursday,
                Tuesday = DeviceAutoChange.Tuesday,
                Wednesday = DeviceAutoChange.Wednesday
            };
            return autoChange;
        }

        /// <summary>
        /// Finds devices and returns basic info.TCP
        /// </summary>
        /// <param name="IP">Device IP</param>
        /// <param name="DevID">Device ID</param>
        /// <param name="Port">Device Port</param>
        /// <param name="ComminucationPassword">Communication password</param>
        /// <param name="AllDeviceList">All device list connected to SDK</param>
        /// <param name="ResultCode">
        /// Result of method call.Can be :
        ///     1000  = Successful .
        ///     601   = SearchDeviceTCP fail.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool SearchDeviceTCP(string IP, uint DevID, int Port, int ComminucationPassword,
            ref List<AccessControlViewModel.DeviceSettingProperties> AllDeviceList, ref ushort ResultCode)
        {
            try
            {
                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;

                DeviceSettings DevSet = new DeviceSettings();

                string ErrMsg = null;
                Exception ex;
                if (!api.GetBasicInfo((int)DevID, IP, Port, ComminucationPassword, ref DevSet, out ex, ref ErrMsg, true))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SearchDeviceTCP"
                        , ex, ErrMsg, System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Search_Device_Fail;
                    return false;
                }
                AllDeviceList = new List<AccessControlViewModel.DeviceSettingProperties>();

                AccessControlViewModel.DeviceSettingProperties DeviceFindFromSDK = new DeviceSettingProperties()
                {
                    DevIP = IP,
                    DevPort = Port,
                    DevID = DevID,
                    DevFWver = DevSet.fw,
                    DevProductVer = DevSet.platform,
                    DevKernel = DevSet.sn,
                    DevType = GetDeviceType(DevSet.DeviceType),
                    DevName = Convert.ToString(DevSet.DeviceType),
                    DevMAC = DevSet.mac,
                    IsActiveFirmwareUpgrade = true
                };

                AllDeviceList.Add(DeviceFindFromSDK);


                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;

            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SearchDeviceTCP"
                    , ex, "Device IP: " + IP, System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode.Search_Device_Fail;
                return false;
            }
        }

        /// <summary>
        /// Gets settings of device/>.
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="settings">settings of device/></param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     495 = Cannot set DeviceStatus_DB
        ///     66  = Device has no ping.
        ///     631 = GetAdvancedInfo fail.
        ///     0   = Undefined
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool GetDeviceSettings(uint DeviceID, ref AccessControlViewModel.ZKTDeviceSettings settings, ref ushort ResultCode)
        {
            try
            {
                SQLUpdatee sqlUpdate = new SQLUpdatee();

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceSettings", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }


                if (!sqlUpdate.SetDeviceTemplateOperationIntoDB(DeviceID,
                    (int)Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2, true))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.Set_Device_Status_Fail;
                    return false;
                }


                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceSettings", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }


                DeviceSettings DeviceReview = new DeviceSettings();
                string ErrMsg = null;
                Exception ex;
                if (!api.GetAdvancedInfo((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, ref DeviceReview, out ex,
                    ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceSettings", ex,
                        "ZKTWrapper.Api.GetAdvancedInfo() returned this error: "
                                + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.GetAdvancedInfo_Fail;
                    return false;
                }


                settings = new ZKTDeviceSettings()
                {
                    KeyList = GetKeysFromDevice(DeviceReview.KeyList),
                    ip = DeviceReview.ip,
                    port = DeviceReview.port,
                    maxAdminCount = DeviceReview.maxAdminCount,
                    datetime = DeviceReview.datetime,
                    DeviceType = GetDeviceType(DeviceReview.DeviceType),
                    devName = DeviceReview.devName,
                    faceCount = DeviceReview.faceCount,
                    faceVer = DeviceReview.faceVer,
                    fingerCount = DeviceReview.fpCount,
                    fingerprintVer = DeviceReview.fpVer,
                    firmware = DeviceReview.fw,
                    macAddress = DeviceReview.mac,
                    oplogCount = DeviceReview.oplogCount,
                    passwordCount = DeviceReview.pwdCount,
                    platform = DeviceReview.platform,
                    Producer = DeviceReview.Producer,
                    productTime = DeviceReview.productTime,
                    recordCount = DeviceReview.recordCount,
                    SerialNumber = DeviceReview.sn,
                    userCount = DeviceReview.userCount,
                    parityBit = DeviceReview.parityBit,
                    stopBit = DeviceReview.stopBit,
                    is232Enable = DeviceReview.is232Enable,
                    is485Enable = DeviceReview.is485Enable,
                    announceIsEnable = DeviceReview.announceIsEnable,
                    logsMinDuration = DeviceReview.logsMinDuration,
                    highSpeedComparision = DeviceReview.highSpeedComparision,
                    CardOnly = DeviceReview.CardOnly,
                    WaitBeforBacktonormalStateIfNoOperation = DeviceReview.WaitBeforBacktonormalStateIfNoOperation,
                    WaitBeforBacktonormalStateIfNoResponseAfterPin = DeviceReview.WaitBeforBacktonormalStateIfNoResponseAfterPin,
                    MenuTimeout = DeviceReview.MenuTimeout,
                    Mandatory1_1 = DeviceReview.Mandatory1_1,
                    AlphabeticalyUserNumber = DeviceReview.AlphabeticalyUserNumber,
                    isDaylightActive = DeviceReview.isDaylightActive,
                    RegistrationThreshold = DeviceReview.RegistrationThreshold,
                    logAlertPercent = DeviceReview.logAlertPercent,
                    lockControlDuration = DeviceReview.lockControlDuration,
                    idleTimeToSleep = DeviceReview.idleTimeToSleep,
                    SDKver = DeviceReview.SDKver,
                    sensorVer = DeviceReview.sensorVer,
                    DevID = DeviceID,
                    doorState = DeviceReview.doorState,
                    language = DeviceReview.language,
                    pripherar = DeviceReview.pripherar,
                    DateTimeFormat = DeviceReview.DateTimeFormat,
                    matchThreshold_1_1 = DeviceReview.matchThreshold_1_1,
                    matchThreshold_1_N = DeviceReview.matchThreshold_1_N,
                    serialBaud = DeviceReview.serialBaud,
                    mac = DeviceReview.mac
                    
                };
                
                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceSettings", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
        }

        /// <summary>
        /// Set settings of device/>.
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="settings">settings of device/></param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     638 = SetAdvancedInfo fail.
        ///     0   = Undefined
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool SetDeviceSettings(uint DeviceID, AccessControlViewModel.ZKTDeviceSettings settings, ref ushort ResultCode)
        {
            try
            {
                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceSettings", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }


                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceSettings", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = null;
                DeviceSettings DeviceReview = new DeviceSettings();
                if (!ValidateDeviceSettings(settings, ref DeviceReview))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceSettings", new Exception("The method ValidateDeviceSettings() returned with error. "),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.__Data_being_returned_is_wrong_;
                    return false;
                }

                Exception ex;
                if (!api.SetAdvancedInfo((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, DeviceReview, out ex,
                    ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceSettings", ex,
                        "ZKTWrapper.Api.SetAdvancedInfo() returned this error: "
                         + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.__Data_being_returned_is_wrong_;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceSettings", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
        }

        /// <summary>
        /// Gets key list for keys that recognized by SDK
        /// </summary>
        /// <param name="ZKTkeys">Keys</param>
        /// <returns>Keys</returns>
        private List<ZKTrapper.Model.key> GetKeyList(List<ZKTkey> ZKTkeys)
        {
            try
            {
                List<ZKTrapper.Model.key> keys = new List<key>();
                if (ZKTkeys != null)
                {
                    foreach (ZKTkey ZKTkey in ZKTkeys)
                    {
                        key item = new key()
                        {
                            aChange = ZKTkey.autoChange,
                            description = ZKTkey.description,
                            func = ZKTkey.func,
                            id = ZKTkey.id,
                            name = ZKTkey.name,
                            state = ZKTkey.state,
                            stateCode = ZKTkey.stateCode,
                            autoChangeList = ConvertAutoChanges(ZKTkey.autoChangeList)
                        };
                        keys.Add(item);
                    }
                }
                return keys;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetKeyList", ex,
                    "", System.Diagnostics.EventLogEntryType.Error);

                return null;
            }
        }

        /// <summary>
        /// Check device settings for some reqirements
        /// </summary>
        /// <param name="settings">Settings for validate</param>
        /// <param name="deviceSettings">Result of validating</param>
        /// <returns></returns>
        private bool ValidateDeviceSettings(ZKTDeviceSettings settings, ref DeviceSettings deviceSettings)
        {
            try
            {
                deviceSettings = new DeviceSettings()
                {
                    AlphabeticalyUserNumber = settings.AlphabeticalyUserNumber,
                    announceIsEnable = settings.announceIsEnable,
                    CardOnly = settings.CardOnly,
                    DeviceType = GetDeviceType(settings.DeviceType),
                    DevID = (int)settings.DevID,
                    devName = settings.devName,
                    doorState = settings.doorState,
                    faceCount = settings.faceCount,
                    faceVer = settings.faceVer,
                    fpCount = settings.fingerCount,
                    fpVer = settings.fingerprintVer,
                    fw = settings.firmware,
                    highSpeedComparision = settings.highSpeedComparision,
                    idleTimeToSleep = settings.idleTimeToSleep,
                    ip = settings.ip,
                    is232Enable = settings.is232Enable,
                    is485Enable = settings.is485Enable,
                    isDaylightActive = settings.isDaylightActive,
                    DateTimeFormat = settings.DateTimeFormat,
                    KeyList = GetKeyList(settings.KeyList),
                    language = settings.language,
                    lockControlDuration = settings.lockControlDuration,
                    logAlertPercent = settings.logAlertPercent,
                    logsMinDuration = settings.logsMinDuration,
                    mac = settings.mac,
                    Mandatory1_1 = settings.Mandatory1_1,
                    matchThreshold_1_1 = settings.matchThreshold_1_1,
                    matchThreshold_1_N = settings.matchThreshold_1_N,
                    maxAdminCount = settings.maxAdminCount,
                    MenuTimeout = settings.MenuTimeout,
                    oplogCount = settings.oplogCount,
                    parityBit = settings.parityBit,
                    platform = settings.platform,
                    port = settings.port,
                    pripherar = settings.pripherar,
                    Producer = settings.Producer,
                    productTime = settings.productTime,
                    pwdCount = settings.passwordCount,
                    recordCount = settings.recordCount,
                    RegistrationThreshold = settings.RegistrationThreshold,
                    SDKver = settings.SDKver,
                    sensorVer = settings.sensorVer,
                    serialBaud = settings.serialBaud,
                    sn = settings.SerialNumber,
                    stopBit = settings.stopBit,
                    userCount = settings.userCount,
                    WaitBeforBacktonormalStateIfNoOperation = settings.WaitBeforBacktonormalStateIfNoOperation,
                    WaitBeforBacktonormalStateIfNoResponseAfterPin = settings.WaitBeforBacktonormalStateIfNoResponseAfterPin
                };

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "ValidateDeviceSettings", ex,
                    "", System.Diagnostics.EventLogEntryType.Error);

                return false;
            }
        }

        /// <summary>
        /// Gets datetime of device />
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="deviceDateTime">DateTime of device/></param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     348 = GetDateTime fail.
        /// </param>
        /// <param name="IsActiveErrorLog">Logs unexpected errors if true</param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool GetDeviceDateTime(uint DeviceID, ref DateTime deviceDateTime, ref ushort ResultCode, bool IsActiveErrorLog = true)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }
                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";

                Exception ex;
                if (!api.GetDateTime((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, ref deviceDateTime, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime",ex,
                        "ZKTWrapper.Api.GetDateTime() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.GetDateTime_Fail;
                    return false;
                }
                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                if (IsActiveErrorLog)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime", ex,
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Gets datetime of device />
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="deviceDateTime">DateTime of device/></param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     348 = GetDateTime fail.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool GetDeviceDateTime(uint DeviceID, ref bool ActivateDayightSaving, ref Enums.ZKTDateTimeFormat dateFormat, ref DateTime deviceDateTime, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }
                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";

                ZKTrapper.CommonEnums.Enums.DateTimeFormat zktDateFormat = ZKTrapper.CommonEnums.Enums.DateTimeFormat.yyyymmdd;

                Exception ex;
                if (!api.GetDateTime((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, ref deviceDateTime, ref ActivateDayightSaving, ref zktDateFormat, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime", ex,
                        "ZKTWrapper.Api.GetDateTime() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.GetDateTime_Fail;
                    return false;
                }

                dateFormat = (Enums.ZKTDateTimeFormat)zktDateFormat;

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceDateTime", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Sets datetime of device />
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="deviceDateTime">DateTime of device/></param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     399 = SetDateTime fail.
        ///     0   = Undefined
        /// </param>
        /// <param name="IsActiveErrorLog">Logs unexpected errors if true</param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool SetDeviceDateTime(uint DeviceID, DateTime deviceDateTime, ref ushort ResultCode, bool IsActiveErrorLog = true)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }
                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";

                Exception ex;
                if (!api.SetDateTime((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, deviceDateTime, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime",ex,
                        "ZKTWrapper.Api.SetDateTime() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Data_Transfer_Fail;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                if (IsActiveErrorLog)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime", ex,
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        public bool SetDeviceDateTime(uint DeviceID,bool ActivateDayightSaving, Enums.ZKTDateTimeFormat dateFormat, DateTime deviceDateTime, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }
                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";

                Exception ex;
                if (!api.SetDateTime((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, deviceDateTime, ActivateDayightSaving, (ZKTrapper.CommonEnums.Enums.DateTimeFormat)dateFormat, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime", ex,
                        "ZKTWrapper.Api.SetDateTime() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Data_Transfer_Fail;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "SetDeviceDateTime", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }
        /// <summary>
        /// Restarts device />
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     632 = Restart fail.
        ///     0   = Undefined
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool RestartDevice(uint DeviceID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RestartDevice", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }

                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RestartDevice", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";
                Exception ex;
                if (!api.Restart((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RestartDevice", ex,
                        "ZKTWrapper.Api.Restart() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Restart_Fail;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RestartDevice", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// PowerOff device />
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     633 = PowerOff fail.
        ///     0   = Undefined
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool PowerOffDevice(uint DeviceID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PowerOffDevice", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }

                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PowerOffDevice", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";
                Exception ex;
                if (!api.PowerOff((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PowerOffDevice",ex,
                        "ZKTWrapper.Api.PowerOff() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Shut_Down_Fail;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PowerOffDevice", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Clears admins of device/>
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     634 = ClearAdmins fail.
        ///     0   = Undefined
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool ClearAdmins(uint DeviceID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "ClearAdmins", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }

                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "ClearAdmins", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";
                Exception ex;
                if (!api.ClearAdmins((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "ClearAdmins", ex,
                        "ZKTWrapper.Api.ClearAdmins() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.ClearAdmins_Fail;
                    return false;
                }



                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "ClearAdmins", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Deletes all logs of device/>
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     633 = DeleteAllLogs fail.
        ///     0   = Undefined
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool DeleteAllLogs(uint DeviceID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteAllLogs", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }

                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteAllLogs", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";
                Exception ex;
                if (!api.DeleteAllLogs((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteAllLogs", ex,
                        "ZKTWrapper.Api.DeleteAllLogs() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.DeleteAllLogs_Fail;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteAllLogs", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Gets realtime log from device/>
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="logs">Gets realtime log from device/></param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     625 = GetRealTimeLog fail.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool GetRealTimeLog(uint DeviceID, ref List<DeviceLog> logs, ref ushort ResultCode)
        {
            try
            {
                logs = new List<DeviceLog>();
                List<ZKTrapper.Model.Log> MyLogs = new List<Log>();
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetRealTimeLog", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }

                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetRealTimeLog", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = null;
                Exception ex;
                if (!api.ReadNewLogs((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, ref MyLogs, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetRealTimeLog", ex,
                        "ZKTWrapper.Api.ReadNewLogs() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.GetRealTimeLog_Fail;
                    return false;
                }
                foreach (Log item in MyLogs)
                {
                    DeviceLog deviceLog = new DeviceLog()
                    {
                        DeviceID = (uint)item.DeviceID,
                        DateTime = item.dt,
                        EventID = item.eventID,
                        DeviceType = device_DB.Type,
                        UserID = item.userID,
                        DevIP = device_DB.Ip,
                        CardNO = "",
                        DeviceTNA = item.TNA
                    };

                    logs.Add(deviceLog);
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;


            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "ReadNewLogs", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// recovers logs from device.
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="fromDate">Start Date</param>
        /// <param name="toDate">End Date</param>
        /// <param name="userIDList">UserID's List</param>
        /// <param name="recordType">interval type time</param>
        /// <param name="logs">String list</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     625 = GetRealTimeLog fail.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool RecoverLogs(uint DeviceID, DateTime fromDate, DateTime toDate,
            List<uint> userIDList, Enums.RecordType recordType, ref List<DeviceLog> logs, ref ushort ResultCode)
        {
            try
            {
                logs = new List<DeviceLog>();
                List<ZKTrapper.Model.Log> MyLogs = new List<Log>();
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RecoverLogs", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }

                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RecoverLogs", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = null;
                Exception ex;
                if (!api.RecoverLogs((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, fromDate, toDate, ref MyLogs, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RecoverLogs", ex,
                        "ZKTWrapper.Api.RecoverLogs() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.GetRealTimeLog_Fail;
                    return false;
                }

                foreach (Log item in MyLogs)
                {
                    DeviceLog deviceLog = new DeviceLog()
                    {
                        DeviceID = (uint)item.DeviceID,
                        DateTime = item.dt,
                        EventID = item.eventID,
                        DeviceType = device_DB.Type,
                        UserID = item.userID,
                        DevIP = device_DB.Ip,
                        CardNO = "",
                        DeviceTNA = item.TNA
                    };

                    switch (recordType)
                    {
                        case Enums.RecordType.All:
                            {
                                logs.Add(deviceLog);
                                break;
                            }
                        case Enums.RecordType.OnlyUser:
                            {
                                if (deviceLog.UserID != 0)
                                {
                                    logs.Add(deviceLog);
                                }
                                break;
                            }
                        case Enums.RecordType.AdminAccess:
                            {
                                break;
                            }
                        case Enums.RecordType.VisiterPass:
                            {
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;


            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "RecoverLogs", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Plays sound of device />
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="SoundID">0 : Correct beep , 1 : Incorrect beep</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     635 = Beep fail.
        ///     0   = Undefined
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool PlaySound(uint DeviceID, int SoundID, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PlaySound", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }

                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PlaySound", new Exception("Device has no ping in that time: " + DateTime.Now.ToString()),
                        "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                string ErrMsg = "";
                Exception ex;
                if (!api.Beep((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, SoundID, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PlaySound",ex,
                        "ZKTWrapper.Api.Beep() returned this error: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.Beep_Fail;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "PlaySound", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                ResultCode = (ushort)Enums.ServerResultCode._Other_Operation;
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Read logs from usb memory
        /// </summary>
        /// <param name="FilePath">file path of logs txt</param>
        /// <param name="FromDateTime">Start date of logs</param>
        /// <param name="ToDateTime">End date of logs</param>
        /// <param name="UserIds">Userids of ligs</param>
        /// <param name="logResults">Results of method</param>
        /// <param name="ResultMessage">Result Message</param>
        /// <param name="ResultCode">
        ///     682 = ReadRecoveryLogFromUsbMemory fail.
        /// </param>
        /// <returns>Returns true if everything be fine</returns>
        public bool ReadUsbMemory(string FilePath, DateTime FromDateTime, DateTime ToDateTime, List<ulong> UserIds,
            ref List<RecoveryLog> logResults, ref string ResultMessage, out Exception ex, ref ushort ResultCode)
        {
            try
            {
                List<ZKTrapper.Model.Log> logs = new List<Log>();
                ZKTWrapper zKTWrapper = new ZKTWrapper();
                List<BrandEventData> eventDatas = GlobalVariabl.BrandEventDatas.FindAll(x => (int)x.DeviceBrandFlag == (int)Enums.DeviceBrandFlag.DEVICE_ZKT);

                if (!zKTWrapper.api.RecoverLogsFromFile(FilePath, FromDateTime, ToDateTime, ref logs, out ex, ref ResultMessage))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.ReadRecoveryLogFromUsbMemory_Fail;
                    return false;
                }
                int i = 1;
                foreach (Log item in logs)
                {
                    BrandEventData eventData = eventDatas.Find(x => x.Id == item.eventID);
                    string ShamsiString = "";
                    DateAndTimeFunctions.ConvertMiladiToShamsi(item.dt, ref ShamsiString, true);
                    RecoveryLog recoveryLog = new RecoveryLog()
                    {
                        RowID = i,
                        UserID = item.userID,
                        LogDateMiladi = item.dt,
                        LogDateShamsi = ShamsiString,
                        LogTime = item.dt.ToString("HH:mm:ss"),
                        DevID = Convert.ToUInt32(item.DeviceID),
                        EventType = item.eventID,
                        TNA = item.TNA,
                        TNAname = "",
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

                    logResults.Add(recoveryLog);
                    i++;
                }
                return true;
            }
            catch (Exception exc)
            {
                ex = exc;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "ReadUsbMemory", exc,
                    "", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Gets all users info of device
        /// </summary>
        /// <param name="device_DB">top record of Device_DB table</param>
        /// <param name="UsersList">Results list</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        /// </param>
        /// <returns>Returns true if everything be fine</returns>
        public bool GetUserInfos(Device_DB device_DB, ref List<CommonUserProperties> UsersList, ref ushort ResultCode)
        {
            try
            {
                UsersList = new List<CommonUserProperties>();

                string ErrMsg = "";

                Exception ex = new Exception();

                List<ZKTrapper.Model.UserInfo> UserInfos = new List<ZKTrapper.Model.UserInfo>();
                GlobalVariabl.IsZKTDeviceBusy = true;

                if (!api.GetUserInfos((int)device_DB.Id, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, ref UserInfos, out ex, ref ErrMsg))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.GetDataFromDevice_Fail;
                    return false;
                }
                if (UserInfos.Count == 0)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                    return true;
                }

                foreach (ZKTrapper.Model.UserInfo item in UserInfos)
                {
                    CommonUserProperties userInfo = new CommonUserProperties();
                    if (item.CardCount > 0)
                    {
                        UserBiometricData.Card t = new UserBiometricData.Card();
                        userInfo.cards = new List<UserBiometricData.Card>();
                        UserBiometricData.Card card = new UserBiometricData.Card();
                        card.Brand = Enums.DeviceBrandFlag.DEVICE_ZKT;
                        card.ByPass = false;
                        card.CardID = item.Cards[0];
                        card.CardType = Enums.CardType.ZKTWeigan26Bits;
                        card.IsActive = true;

                        userInfo.cards.Add(card);

                    }
                    userInfo.name = item.UserName;
                    userInfo.NumOfFinger = (ushort)item.FingerCount;
                    userInfo.NumOfFaceType = (ushort)item.FaceCount;

                    userInfo.UserID = Convert.ToUInt64(item.UserID);

                    userInfo.adminLevel = Convert.ToByte(item.Privilage);

                    userInfo.password = item.pin;


                    UsersList.Add(userInfo);

                }

                foreach (CommonUserProperties item in UsersList)
                {

                    item.StatusInDataBase = 1;

                    AccessControlViewModel.User user = GlobalVariabl.Users.Find(x => x.UserID == item.UserID);
                    if (user == null)
                    {
                        item.StatusInDataBase = 0;
                        continue;
                    }

                    if (item.name != user.name)
                    {
                        item.StatusInDataBase = 3;
                        item.StatusInDataBaseDetail.NameIsDiff = true;
                    }


                    SQLSelectt sqlSelect = new SQLSelectt();
                    UserBiometricData userBiometricData = new UserBiometricData();

                    sqlSelect.GetBioMetricDataOfOneUserFromDB(item.UserID, 65, ref userBiometricData);

                    if (item.NumOfFaceType != userBiometricData.Infos.ZKTFace.FaceCount)
                    {
                        item.StatusInDataBase = 3;
                        item.StatusInDataBaseDetail.NumOfFaceIsDiff = true;
                    }
                    if ((item.cards == null ? 0 : item.cards.Count) != userBiometricData.Cards.Count)
                    {
                        item.StatusInDataBase = 3;
                        item.StatusInDataBaseDetail.CardNOIsDiff = true;
                    }


                }

                UsersList.RemoveAll(a => a.name == "GetDate");

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                GlobalVariabl.lastException = ex;
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetDeviceSettings", ex,
                    "", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Validates user info
        /// </summary>
        /// <param name="deviceUserInfo">user info that recognized by SDK.</param>
        /// <param name="cardType">card type.</param>
        /// <param name="comonUserStructor">result that recognized by project,</param>
        /// <returns>Returns true if everything be fine</returns>
        private bool ValidateUserInfoToCommon(ZKTrapper.Model.UserInfo deviceUserInfo,
            Enums.CardType cardType, ref CommonUserProperties comonUserStructor)
        {
            try
            {
                comonUserStructor.accessGroupMask = 0;
                comonUserStructor.adminLevel = Convert.ToByte(deviceUserInfo.Privilage);
                comonUserStructor.authLimitCount = 0;
                comonUserStructor.authMode = 0;

                comonUserStructor.cards = new List<UserBiometricData.Card>();
                if (deviceUserInfo.CardCount > 0)
                {
                    foreach (ulong item in deviceUserInfo.Cards)
                    {
                        UserBiometricData.Card temp = new UserBiometricData.Card()
                        {
                            Brand = Enums.DeviceBrandFlag.DEVICE_ZKT,
                            CardID = item,
                            CardType = cardType,
                            RegisterDate = DateTime.Now
                        };

                        comonUserStructor.cards.Add(temp);
                    }
                }

                comonUserStructor.name = deviceUserInfo.UserName;

                comonUserStructor.CardversionOrVersion = 0;
                comonUserStructor.CommandCardFlag_BLN = 0;
                SQLSelectt SQLSelect = new SQLSelectt();
                comonUserStructor.disabled = 0;
                comonUserStructor.Dualmode_BLN = 0;

                byte[] duress = new byte[10];
                Array.Clear(duress, 0, 10);
                comonUserStructor.DuressMask = duress;

                comonUserStructor.expireDateTime = 0;


                byte[] fingerType = new byte[10];
                Array.Clear(fingerType, 0, 10);
                comonUserStructor.FingerType = fingerType;

                comonUserStructor.FP7000card = "";

                comonUserStructor.NumOfFace = new ushort[5];
                comonUserStructor.NumOfFaceType = (ushort)deviceUserInfo.FaceCount;
                comonUserStructor.NumOfFinger = (ushort)deviceUserInfo.FingerCount;
                comonUserStructor.NumOfUpdatedFace = new ushort[5];

                if (deviceUserInfo.pin == "" || deviceUserInfo.pin == null)
                {
                    EncryptionLayer.Encryption encryption = new EncryptionLayer.Encryption();
                    comonUserStructor.password = encryption.AES_Encrypt("");

                }
                else
                {

                    byte[] dataIn = new byte[32];
                    byte[] dataOut = new byte[17];


                    EncryptionLayer.Encryption encryption = new EncryptionLayer.Encryption();
                    comonUserStructor.password = encryption.AES_Encrypt(deviceUserInfo.pin.ToString());
                }
                //reserved
                string temporaryReserved = "0";
                for (int i = 2; i <= 10; i++)
                {
                    temporaryReserved += ",0";
                }
                comonUserStructor.reserved = temporaryReserved;

                //Reserved1
                byte[] Reserved1 = new byte[2];
                Array.Clear(Reserved1, 0, 2);
                comonUserStructor.Reserved1 = Reserved1;

                //reserved2
                string temporaryreserved2 = "0";
                for (int i = 1; i <= 14; i++)
                {
                    temporaryreserved2 += ",0";
                }
                comonUserStructor.Reserved2 = temporaryreserved2;

                comonUserStructor.securityLevel = 0;
                comonUserStructor.startDateTime = 0;
                comonUserStructor.statusMask = 0;
                comonUserStructor.timedAntiPassback = 0;
                comonUserStructor.UserID = deviceUserInfo.UserID;
                DataTable dt = new DataTable();
                SQLSelect.GetUserPropertiesFromTblUsers(deviceUserInfo.UserID, ref dt);
                if (dt.Rows.Count == 0)
                {
                    comonUserStructor.StatusInDataBase = (ushort)Enums.UserStatusInDataBase.NewUser;
                }
                else
                {
                    foreach (DataRow item in dt.Rows)
                    {

                        comonUserStructor.StatusInDataBase = (ushort)Enums.UserStatusInDataBase.UserExists;

                        if (Convert.ToByte(item["AdminLevel"]) != comonUserStructor.adminLevel)
                        {
                            comonUserStructor.StatusInDataBaseDetail.AdminLevelIsDiff = true;
                            comonUserStructor.StatusInDataBase = (ushort)Enums.UserStatusInDataBase.UserInfoIsDiffrent;
                        }

                        UserBiometricData userBiometricDatas = new UserBiometricData();
                        if (!SQLSelect.GetBioMetricDataOfOneUserFromDB(deviceUserInfo.UserID, 65,
                                ref userBiometricDatas))
                        {
                            return false;
                        }

                        if (userBiometricDatas.Infos.TalriliaFinger.Count != deviceUserInfo.FingerCount)
                        {
                            comonUserStructor.StatusInDataBaseDetail.NumOfFingersIsDiff = true;
                            comonUserStructor.StatusInDataBase = (ushort)Enums.UserStatusInDataBase.UserInfoIsDiffrent;
                        }

                        if (comonUserStructor.cards == null)
                        {
                            comonUserStructor.cards = new List<UserBiometricData.Card>();
                        }
                        int TempCardCount = userBiometricDatas.Cards.FindAll(x => x.CardType == cardType).Count;
                        if (comonUserStructor.cards.Count != TempCardCount)
                        {
                            comonUserStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                            comonUserStructor.StatusInDataBase = (ushort)Enums.UserStatusInDataBase.UserInfoIsDiffrent;
                        }
                        else if (comonUserStructor.cards.Count == TempCardCount)
                        {
                            switch (cardType)
                            {
                                case Enums.CardType.None:
                                    {
                                        break;
                                    }
                                case Enums.CardType.ZKTWeigan26Bits:
                                    {
                                        foreach (UserBiometricData.Card item1 in comonUserStructor.cards)
                                        {
                                            List<UserBiometricData.Card> temp = userBiometricDatas.Cards.FindAll(x => x.Brand != Enums.DeviceBrandFlag.DEVICE_EM && x.CardType == Enums.CardType.ZKTWeigan26Bits && x.CardID == item1.CardID);
                                            if (temp != null)
                                                if (temp.Count == 0)
                                                {
                                                    comonUserStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                    comonUserStructor.StatusInDataBase = (ushort)Enums.UserStatusInDataBase.UserInfoIsDiffrent;
                                                }

                                        }
                                        break;
                                    }
                                case Enums.CardType.ZKTWeigan34Bits:
                                    {
                                        foreach (UserBiometricData.Card item1 in comonUserStructor.cards)
                                        {
                                            List<UserBiometricData.Card> temp = userBiometricDatas.Cards.FindAll(x => x.CardType == Enums.CardType.ZKTWeigan34Bits && x.CardID == item1.CardID);
                                            if (temp != null)
                                                if (temp.Count == 0)
                                                {
                                                    comonUserStructor.StatusInDataBaseDetail.CardNOIsDiff = true;
                                                    comonUserStructor.StatusInDataBase = (ushort)Enums.UserStatusInDataBase.UserInfoIsDiffrent;
                                                }

                                        }
                                        break;
                                    }
                                case Enums.CardType.ZKTIClassSerial:
                                    {
                                        break;
                                    }

                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "ValidateUserInfoToCommon", ex,
                    "overload method with PersonInfo as input parameter", System.Diagnostics.EventLogEntryType.Error);

                return false;
            }
        }

        /// <summary>
        /// Gets users and other infos from device
        /// </summary>
        /// <param name="UserList">User lists</param>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="PartName">String Part Name</param>
        /// <param name="ResultCode">
        ///     79  = Device is not defined in soft.
        ///     66  = Device has no ping.
        ///     194 = Some User Properties are not same as Server.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool GetUsersAndOtherDetailsFromDevice(List<CommonUserProperties> UserList, uint DeviceID, string PartName, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.LiveResult.Message = "";
                GlobalVariabl.LiveResult.Progress = 0;
                GlobalVariabl.IsZKTDeviceBusy = true;

                SQLSelectt sqlSelect = new SQLSelectt();

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }
                if (device_DB.TemplateType == Enums.UserBioMetricFlag.DEVICE_NONE)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.BioMetric_Is_Unknown;
                    return false;
                }
                if (device_DB.CardType == Enums.CardType.None)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.Card_Type_Is_Unknown;
                    return false;
                }
                try
                {
                    if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                    {
                        ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                        return false;
                    }
                }
                catch (Exception pingEx)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetUsersAndOtherDetailsFromDevice", pingEx,
                        "", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                SQLUpdatee sqlUpdate = new SQLUpdatee();

                SQLDelete sqlDelete = new SQLDelete();
                SQLInsertt sqlInsert = new SQLInsertt();

                List<ulong> UserIDsList = new List<ulong>();

                foreach (CommonUserProperties item in UserList)
                {
                    ulong n;

                    if (item.Checked)
                        if (ulong.TryParse(item.UserID.ToString(), out n))
                        {
                            UserIDsList.Add(n);
                        }
                }


                List<ZKTrapper.Model.UserInfo> temporaryUserInfos = new List<ZKTrapper.Model.UserInfo>();
                ZKTrapper.Api deviceApi = new ZKTrapper.Api();
                string ErrMsg = null;
                Exception ex;
                if (!deviceApi.GetAllUserDetail((int)DeviceID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, UserIDsList, ref temporaryUserInfos, out ex, ref ErrMsg))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.GetDataFromDevice_Fail;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "GetUsersAndOtherDetailsFromDevice", ex,
                        "Error Message: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }
                int i = 0;
                foreach (CommonUserProperties Item in UserList)
                {
                    i++;
                    GlobalVariabl.LiveResult.Progress = (double)SomeUsefullFunctions.ProgressUnit(i, UserList.Count);
                    if (Item.Checked)
                        if (temporaryUserInfos.Find(x => x.UserID == Item.UserID) != null)
                        {
                            ZKTrapper.Model.UserInfo temporaryUserInfo = temporaryUserInfos.Find(x => x.UserID == Item.UserID);
                            bool IsUserExists;

                            if (Item.StatusInDataBase == 1) //update
                            {
                                int PartID = SQLSelectt.FindPartIDFromPartName(PartName == null ? "" : PartName);

                                sqlUpdate.UpdateThePartOfAuser(Item.UserID, PartID);
                                Item.ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                            }
                            else
                            {
                                IsUserExists = false;
                                if (!sqlSelect.IsUserIDExists(Item.UserID, ref IsUserExists))
                                {
                                    ResultCode = (ushort)Enums.ServerResultCode.Server_IsUserIDExists_Fail;
                                    return false;
                                }
                                if (IsUserExists)
                                {
                                    if (Item.Merge & Item.OverWrite)
                                    {
                                        Item.ResultCode = (ushort)Enums.ServerResultCode.You_can_not_OveWrite_and_Merge_together;
                                    }


                                    else if (Item.OverWrite) // delete and then insert new one
                                    {
                                        if (!sqlDelete.DeleteUserFromTblUsers(Item.UserID, true))
                                        {
                                            Item.ResultCode = (ushort)Enums.ServerResultCode.DeleteUser_Fail;
                                            continue;
                                        }

                                        CommonUserProperties userStructur = new CommonUserProperties();
                                        if (!ValidateUserInfoToCommon(temporaryUserInfo, device_DB.CardType, ref userStructur))
                                        {
                                            Item.ResultCode = (ushort)Enums.ServerResultCode.Data_Validation_Is_Wrong;
                                            continue;
                                        }
                                        userStructur.UserID = Item.UserID;
                                        if (!string.IsNullOrEmpty(PartName))
                                        {
                                            userStructur.department = PartName;
                                        }

                                        if (!sqlInsert.InsertIntoTblUsersCommonData(
                            userStructur.UserID,
                            0,
                            userStructur.FP7000card,
                            userStructur.department,
                            userStructur.name,
                            userStructur.adminLevel,
                            (int)userStructur.securityLevel,
                            userStructur.accessGroupMask,
                            (int)userStructur.authMode,
                            (int)userStructur.bypassCard,
                            (int)userStructur.disabled,
                            userStructur.CardcustomID,
                            (int)userStructur.startDateTime,
                            userStructur.expireDateTime,
                            userStructur.password,
                            new byte[32],
                            (int)userStructur.headerVersion,
                            userStructur.reserved,
                            (int)userStructur.authLimitCount,
                            userStructur.DuressMask,
                            (int)userStructur.statusMask,
                            (int)userStructur.timedAntiPassback,
                            userStructur.CardversionOrVersion,
                            (int)userStructur.CommandCardFlag_BLN,
                            (int)userStructur.CardFlag_BLN,
                            userStructur.OPmode_BLN,
                            userStructur.Dualmode_BLN,
                            userStructur.Reserved2,
                            userStructur.Reserved1,
                            userStructur.FingerID_Toosun,
                            (int)userStructur.AccessRelay_Toosun,
                            true))
                                        {
                                            Item.ResultCode = (ushort)Enums.ServerResultCode.InsertPerson_Fail;
                                            continue;
                                        }

                                        for (int j = 0; j <= temporaryUserInfo.FingerCount - 1; j++)
                                        {
                                            byte[] result = new byte[temporaryUserInfo.Fingers[j].FingerLength];
                                            Array.Copy(temporaryUserInfo.Fingers[j].FingerTemplate, 0, result, 0, temporaryUserInfo.Fingers[j].FingerLength);
                                            if (!sqlInsert.InsertUserFingersIntoDB(Item.UserID, temporaryUserInfo.Fingers[j].FingerIndex,
                                                result, 0, 0, 0, 0, 0, 0, Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2,
                                                temporaryUserInfo.Fingers[j].FingerFlag, 0))
                                            {
                                                Item.ResultCode = (ushort)Enums.ServerResultCode.BioMetricInsertion_Fail;
                                                continue;
                                            }

                                        }

                                        for (int j = 0; j <= temporaryUserInfo.FaceCount - 1; j++)
                                        {
                                            byte[] result = new byte[temporaryUserInfo.Faces[j].FaceLength];
                                            Array.Copy(temporaryUserInfo.Faces[j].FaceTemplate, 0, result, 0, temporaryUserInfo.Faces[j].FaceLength);
                                            if (!sqlInsert.InsertUserFingersIntoDB(Item.UserID, temporaryUserInfo.Faces[j].FaceIndex,
                                                result, 0, 0, 0, 0, 0, 0,
                                                Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2, 0, 50))
                                            {
                                                Item.ResultCode = (ushort)Enums.ServerResultCode.BioMetricInsertion_Fail;
                                                continue;
                                            }

                                        }

                                        if (userStructur.cards != null)
                                            if (userStructur.cards.Count > 0)
                                            {
                                                byte Periority = 1;
                                                foreach (UserBiometricData.Card item in userStructur.cards)
                                                {
                                                    if (!sqlDelete.DeleteFromTblUser_Cards(0, item.CardID))
                                                    {
                                                        Item.ResultCode = (ushort)Enums.ServerResultCode.Previous_Cards_Deletion_Is_Wrong;
                                                        continue;
                                                    }
                                                    item.Periority = Periority;
                                                    item.IsActive = true;
                                                    Periority++;
                                                }
                                                UserBiometricData temporary = new UserBiometricData()
                                                {
                                                    Cards = userStructur.cards,
                                                    UserID = userStructur.UserID
                                                };

                                                if (!sqlInsert.InsertIntoTBlUser_Cards(temporary))
                                                {
                                                    Item.ResultCode = (ushort)Enums.ServerResultCode.Card_Inserted;
                                                    continue;
                                                }
                                            }
                                        Item.ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                                    }
                                    else if (Item.Merge) //delete user and insert new user
                                    {
                                        if (!sqlDelete.DeleteBioMetricDataOfUser(Item.UserID, (int)device_DB.TemplateType))
                                        {
                                            Item.ResultCode = (ushort)Enums.ServerResultCode.Finger_Deletion_Is_Wrong;
                                            continue;
                                        }

                                        for (int j = 0; j <= temporaryUserInfo.FingerCount - 1; j++)
                                        {
                                            byte[] result = new byte[temporaryUserInfo.Fingers[j].FingerLength];
                                            Array.Copy(temporaryUserInfo.Fingers[j].FingerTemplate, 0, result, 0, temporaryUserInfo.Fingers[j].FingerLength);
                                            if (!sqlInsert.InsertUserFingersIntoDB(Item.UserID, temporaryUserInfo.Fingers[j].FingerIndex,
                                                result, 0, 0, 0, 0, 0, 0, Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2,
                                                temporaryUserInfo.Fingers[j].FingerFlag, 0))
                                            {
                                                Item.ResultCode = (ushort)Enums.ServerResultCode.BioMetricInsertion_Fail;
                                                continue;
                                            }

                                        }

                                        for (int j = 0; j <= temporaryUserInfo.FaceCount - 1; j++)
                                        {
                                            byte[] result = new byte[temporaryUserInfo.Faces[j].FaceLength];
                                            Array.Copy(temporaryUserInfo.Faces[j].FaceTemplate, 0, result, 0, temporaryUserInfo.Faces[j].FaceLength);
                                            if (!sqlInsert.InsertUserFingersIntoDB(Item.UserID, temporaryUserInfo.Faces[j].FaceIndex,
                                                result, 0, 0, 0, 0, 0, 0,
                                                Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2, 0, 50))
                                            {
                                                Item.ResultCode = (ushort)Enums.ServerResultCode.BioMetricInsertion_Fail;
                                                continue;
                                            }

                                        }

                                        Item.cards = new List<UserBiometricData.Card>();
                                        if (temporaryUserInfo.CardCount > 0)
                                        {

                                            foreach (ulong _item in temporaryUserInfo.Cards)
                                            {
                                                UserBiometricData.Card temp = new UserBiometricData.Card()
                                                {
                                                    CardID = _item,
                                                    IsActive = true,
                                                    CardType = device_DB.CardType,
                                                    Brand = Enums.DeviceBrandFlag.DEVICE_ZKT,
                                                    RegisterDate = DateTime.Now
                                                };

                                                Item.cards.Add(temp);
                                            }


                                        }

                                        if (Item.cards != null)
                                            if (Item.cards.Count > 0)
                                            {
                                                foreach (UserBiometricData.Card item in Item.cards)
                                                {
                                                    ulong UserId = 0;
                                                    sqlSelect.FindUserIDFromCardNO(item.CardID, ref UserId);
                                                    if (UserId > 0 && UserId != Item.UserID)
                                                    {
                                                        sqlDelete.DeleteFromTblUser_Cards(UserId, item.CardID);
                                                    }
                                                    else if (UserId > 0 && UserId == Item.UserID)
                                                    {
                                                        continue;
                                                    }

                                                    item.IsActive = true;
                                                    UserBiometricData UserBiometricData = new UserBiometricData()
                                                    {
                                                        Cards = new List<UserBiometricData.Card>()
                                                    };
                                                    UserBiometricData.Cards.Add(item);

                                                    UserBiometricData.UserID = Item.UserID;
                                                    Enums.ServerResultCode ServerResultCode = Enums.ServerResultCode.UnSuccessful_____OPERATION;
                                                    if (!sqlInsert.MergeIntoTBlUser_Cards(UserBiometricData, ref ServerResultCode))
                                                    {
                                                        Item.ResultCode = (ushort)ServerResultCode;
                                                    }
                                                }
                                            }

                                        Item.ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                                    }
                                }
                                else
                                {
                                    CommonUserProperties userStructur = new CommonUserProperties();
                                    if (!ValidateUserInfoToCommon(temporaryUserInfo, device_DB.CardType, ref userStructur))
                                    {
                                        Item.ResultCode = (ushort)Enums.ServerResultCode.Server_Error_On_Inserting_New_User_Finger_Data;
                                        continue;
                                    }
                                    userStructur.UserID = Item.UserID;
                                    if (!string.IsNullOrEmpty(PartName))
                                    {
                                        userStructur.department = PartName;
                                    }

                                    if (!sqlInsert.InsertIntoTblUsersCommonData(
                                    userStructur.UserID,
                                    0,
                                    userStructur.FP7000card,
                                    userStructur.department,
                                    userStructur.name,
                                    userStructur.adminLevel,
                                    (int)userStructur.securityLevel,
                                    userStructur.accessGroupMask,
                                    (int)userStructur.authMode,
                                    (int)userStructur.bypassCard,
                                    (int)userStructur.disabled,
                                    userStructur.CardcustomID,
                                    (int)userStructur.startDateTime,
                                    userStructur.expireDateTime,
                                    userStructur.password,
                                    new byte[32],
                                    (int)userStructur.headerVersion,
                                    userStructur.reserved,
                                    (int)userStructur.authLimitCount,
                                    userStructur.DuressMask,
                                    (int)userStructur.statusMask,
                                    (int)userStructur.timedAntiPassback,
                                    userStructur.CardversionOrVersion,
                                    (int)userStructur.CommandCardFlag_BLN,
                                    (int)userStructur.CardFlag_BLN,
                                    userStructur.OPmode_BLN,
                                    userStructur.Dualmode_BLN,
                                    userStructur.Reserved2,
                                    userStructur.Reserved1,
                                    userStructur.FingerID_Toosun,
                                    (int)userStructur.AccessRelay_Toosun,
                                    true))
                                    {
                                        Item.ResultCode = (ushort)Enums.ServerResultCode.InsertPerson_Fail;
                                        continue;
                                    }

                                    for (int j = 0; j <= temporaryUserInfo.FingerCount - 1; j++)
                                    {
                                        byte[] result = new byte[temporaryUserInfo.Fingers[j].FingerLength];
                                        Array.Copy(temporaryUserInfo.Fingers[j].FingerTemplate, 0, result, 0, temporaryUserInfo.Fingers[j].FingerLength);
                                        if (!sqlInsert.InsertUserFingersIntoDB(Item.UserID, temporaryUserInfo.Fingers[j].FingerIndex,
                                            result, 0, 0, 0, 0, 0, 0, Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2,
                                            temporaryUserInfo.Fingers[j].FingerFlag, 0))
                                        {
                                            Item.ResultCode = (ushort)Enums.ServerResultCode.BioMetricInsertion_Fail;
                                            continue;
                                        }

                                    }

                                    for (int j = 0; j <= temporaryUserInfo.FaceCount - 1; j++)
                                    {
                                        byte[] result = new byte[temporaryUserInfo.Faces[j].FaceLength];
                                        Array.Copy(temporaryUserInfo.Faces[j].FaceTemplate, 0, result, 0, temporaryUserInfo.Faces[j].FaceLength);
                                        if (!sqlInsert.InsertUserFingersIntoDB(Item.UserID, temporaryUserInfo.Faces[j].FaceIndex,
                                            result, 0, 0, 0, 0, 0, 0,
                                            Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2, 0, 50))
                                        {
                                            Item.ResultCode = (ushort)Enums.ServerResultCode.BioMetricInsertion_Fail;
                                            continue;
                                        }

                                    }
                                    if (userStructur.cards != null)
                                        if (userStructur.cards.Count > 0)
                                        {
                                            byte Periority = 1;
                                            foreach (UserBiometricData.Card item in userStructur.cards)
                                            {
                                                if (!sqlDelete.DeleteFromTblUser_Cards(0, item.CardID))
                                                {
                                                    Item.ResultCode = (ushort)Enums.ServerResultCode.Previous_Cards_Deletion_Is_Wrong;
                                                    continue;
                                                }
                                                item.IsActive = true;
                                                item.Periority = Periority;
                                                Periority++;
                                            }
                                            UserBiometricData temporary = new UserBiometricData()
                                            {
                                                Cards = new List<UserBiometricData.Card>()
                                            };
                                            temporary.Cards = userStructur.cards;
                                            temporary.UserID = userStructur.UserID;

                                            if (!sqlInsert.InsertIntoTBlUser_Cards(temporary))
                                            {
                                                Item.ResultCode = (ushort)Enums.ServerResultCode.Card_Inserted;
                                                continue;
                                            }
                                        }
                                    Item.ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                                }
                            }
                        }

                }
                ResultCode = (ushort)Enums.ServerResultCode.User_Properties_Are_Not_Same_in_Local_And_Remote;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "GetUsersAndOtherDetailsFromDevice", ex,
                    "", System.Diagnostics.EventLogEntryType.Error);

                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
                try
                {
                    new Thread(new ThreadStart(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;
                            SQLSelectt.IsUIuserGridViewValid = false;
                        })).Start();
                }
                catch (Exception)
                {
                }
                
            }
        }

        /// <summary>
        /// Deletes some user from device/>.
        /// </summary>
        /// <param name="DevID">Device ID</param>
        /// <param name="UserList">Users</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     643 = Unable to connect to SDK DLL.
        ///     66  = Device has no ping.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool DeleteUserFromDevice(uint DevID, List<ulong> UserList, ref ushort ResultCode)
        {
            try
            {
                if (UserList.Count > 0)
                {
                    GlobalVariabl.IsZKTDeviceBusy = true;

                    AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                    if (device_DB == null)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteUserFromDevice", null
                            , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                        ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                        return false;
                    }
                    if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                    {
                        ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                        return false;
                    }
                    ZKTrapper.Api deviceApi = new ZKTrapper.Api();
                    string ErrMsg = null;
                    List<ZKTrapper.Model.UserInfo> temporaryUserInfo = new List<UserInfo>();
                    Exception ex;
                    if (!deviceApi.DeleteUsersFromDevice((int)DevID, device_DB.Ip, (int)device_DB.Port,
                        device_DB.ConnectionPassword, UserList, out ex, ref ErrMsg))
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "DeleteUserFromDevice", ex,
                        "Error Message: " + ErrMsg + " - Device ID: " + DevID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                        ResultCode = (ushort)Enums.ServerResultCode.DeleteUsersFromDevice_Fail;
                        return false;
                    }

                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteUserFromDevice", ex,
                    "ZKTSDK", System.Diagnostics.EventLogEntryType.Error);

                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Deletes all user from device/>.
        /// </summary>
        /// <param name="DevID">Device ID</param>
        /// <param name="ResultCode">
        ///     1000  = Successful .
        ///     79  = Device is not defined in soft.
        ///     643 = Unable to connect to SDK DLL.
        ///     66  = Device has no ping.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool DeleteAllUsers(uint DevID, ref ushort ResultCode)
        {
            try
            {

                GlobalVariabl.IsZKTDeviceBusy = true;

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteAllUsers", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }
                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }
                ZKTrapper.Api deviceApi = new ZKTrapper.Api();
                string ErrMsg = null;
                Exception ex;
                if (!deviceApi.DeleteAllUserFromDevice((int)DevID, device_DB.Ip, (int)device_DB.Port,
                    device_DB.ConnectionPassword, out ex, ref ErrMsg))
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteAllUsers", ex,
                    "Error Message: " + ErrMsg + " - Device ID: " + DevID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                    ResultCode = (ushort)Enums.ServerResultCode.DeleteUsersFromDevice_Fail;
                    return false;
                }

                ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "DeleteAllUsers", ex,
                    "ZKTSDK", System.Diagnostics.EventLogEntryType.Error);

                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;
            }
        }

        /// <summary>
        /// Enrolls users to device/>.
        /// </summary>
        /// <param name="DeviceID">Device ID</param>
        /// <param name="UserList">Users list</param>
        /// <param name="ResultCode">
        ///     207 = Enroll ended.
        ///     79  = Device is not defined in soft.
        ///     643 = Unable to connect to SDK DLL.
        ///     650 = Maximum template count reached.
        ///     66  = Device has no ping.
        /// </param>
        /// <returns>
        /// Returns true if everything be ok(Ping is ok and optained data from SDK successfully)
        /// </returns>
        public bool EnrollUserToDevice(uint DeviceID, ref List<CommonUserProperties> UserList, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.LiveResult.Progress = 0;

                double value = 100.0 / UserList.Count;
                GlobalVariabl.IsZKTDeviceBusy = true;


                SQLSelectt sqlSelect = new SQLSelectt();

                AccessControlViewModel.Device_DB device_DB = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (device_DB == null)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "EnrollUserToDevice", null
                        , "Device not found in database.", System.Diagnostics.EventLogEntryType.Error);
                    ResultCode = (ushort)Enums.ServerResultCode.Device_Not_Found;
                    return false;
                }
                if (!SomUseFullFunctions.Ping(device_DB.Ip, 10))
                {
                    ResultCode = (ushort)Enums.ServerResultCode.Ping_UnSuccessful;
                    return false;
                }

                Enums.UserBioMetricFlag UserBioMetricType = Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2;
                if (device_DB.CardType == Enums.CardType.None)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.Card_Type_Is_Unknown;
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "EnrollUserToDevice"
                                                    , new Exception("Device card type is unknown."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                ZKTrapper.Api deviceApi = new ZKTrapper.Api();
                string ErrMsg = "";

                List<ZKTrapper.Model.UserInfo> deviceUserInfos = new List<UserInfo>();
                foreach (CommonUserProperties item in UserList)
                {
                    GlobalVariabl.LiveResult.Progress = GlobalVariabl.LiveResult.Progress + value;
                    ulong n = 0;
                    if (ulong.TryParse(item.UserID.ToString(), out n))
                    {
                        ZKTrapper.Model.UserInfo deviceUserInfo = new UserInfo()
                        {
                            UserID = n
                        };

                        DataTable dt = new DataTable();
                        if (!sqlSelect.GetUserPropertiesFromTblUsers(item.UserID, ref dt))
                        {
                            if (dt != null)
                            {
                                dt.Dispose();
                            }
                            item.ResultCode = (ushort)Enums.ServerResultCode.Unable_To_Get_User_Properties;
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "EnrollUserToDevice"
                                                    , new Exception("The method sqlSelect.GetUserPropertiesFromTblUsers() returned with error")
                                                    , "Device ID: " + DeviceID.ToString() + " - User ID: " + item.UserID.ToString(), EventLogEntryType.Error);
                            continue;
                        }
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            if (dt != null)
                            {
                                dt.Dispose();
                            }
                            item.ResultCode = (ushort)Enums.ServerResultCode.User_Not_Found_In_Server;

                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "EnrollUserToDevice"
                                                    , new Exception("User ID not exists in database.")
                                                    , "Device ID: " + DeviceID.ToString() + " - User ID: " + item.UserID.ToString(), EventLogEntryType.Error);

                            continue;
                        }

                        deviceUserInfo.Cards = new List<ulong>();
                        deviceUserInfo.UserName = dt.Rows[0]["Name"].ToString();
                        deviceUserInfo.Enabled = true;
                        deviceUserInfo.Privilage = (ushort)(Convert.ToByte(dt.Rows[0]["adminLevel"]) <= 1 ?
                            Convert.ToByte(dt.Rows[0]["adminLevel"]) : 0);

                        EncryptionLayer.Encryption enc = new EncryptionLayer.Encryption();
                        string DecryptedPassword = enc.AES_Decrypt(Convert.ToString(dt.Rows[0]["password_string"]));
                        int _pin;

                        if (DecryptedPassword.Trim() != "" && int.TryParse(DecryptedPassword, out _pin))
                        {
                            deviceUserInfo.pin = _pin.ToString();
                        }
                        else
                        {
                            deviceUserInfo.pin = "";
                        }

                        dt.Dispose();


                        UserBiometricData UserBiometricData = new UserBiometricData();
                        int temporaryType = (int)UserBioMetricType + (int)Enums.UserBioMetricFlag.FingerPrint;
                        if (!sqlSelect.GetBioMetricDataOfOneUserFromDB(item.UserID, temporaryType, ref UserBiometricData))
                        {
                            item.ResultCode = (ushort)Enums.ServerResultCode.ReadBioMetric_Fail;
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "EnrollUserToDevice"
                                                    , new Exception("The method sqlSelect.GetBioMetricDataOfOneUserFromDB() returned with error.")
                                                    , "Device ID: " + DeviceID.ToString() + " - User ID: " + item.UserID.ToString()
                                                    + " - Biometric flag: " + temporaryType.ToString(), EventLogEntryType.Error);
                            continue;
                        }
                        deviceUserInfo.FingerCount = (int)(byte)UserBiometricData.ZKTFingers.Count;
                        deviceUserInfo.Fingers = new List<FingerInfo>();
                        foreach (UserBiometricData.Finger Finger in UserBiometricData.ZKTFingers)
                        {
                            FingerInfo tempFinger = new FingerInfo()
                            {
                                FingerIndex = (ushort)Finger.Index,
                                FingerFlag = 0,
                                FingerLength = Finger.Template.Length,
                                FingerTemplate = Finger.Template
                            };

                            deviceUserInfo.Fingers.Add(tempFinger);
                        }


                        deviceUserInfo.FaceCount = (int)(byte)UserBiometricData.ZKTFace.Count;
                        deviceUserInfo.Faces = new List<FaceInfo>();
                        foreach (UserBiometricData.FaceZKT Face in UserBiometricData.ZKTFace)
                        {
                            FaceInfo tempFace = new FaceInfo()
                            {
                                FaceTemplate = Face.FaceTemplates,
                                FaceIndex = (ushort)Face.Index,
                                FaceLength = Face.FaceTemplates.Length
                            };

                            deviceUserInfo.Faces.Add(tempFace);
                        }

                        switch (device_DB.CardType)
                        {
                            case Enums.CardType.None:
                                {
                                    break;
                                }
                            case Enums.CardType.EM:
                                {
                                    List<UserBiometricData.Card> temporaryCards = UserBiometricData.Cards.FindAll(x => x.CardType == Enums.CardType.EM && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                    if (temporaryCards.Count > 0)
                                    {
                                        ulong __UserID;
                                        if (ulong.TryParse(temporaryCards[0].CardID.ToString(), out __UserID))
                                        {
                                            deviceUserInfo.CardCount = 1;
                                            deviceUserInfo.Cards.Add(__UserID);
                                        }
                                        else
                                        {
                                            deviceUserInfo.CardCount = 0;
                                        }
                                    }
                                    else
                                    {
                                        deviceUserInfo.CardCount = 0;
                                    }
                                    break;
                                }
                            case Enums.CardType.ZKTWeigan26Bits:
                                {
                                    List<UserBiometricData.Card> temporaryCards = UserBiometricData.Cards.FindAll(x => x.CardType == Enums.CardType.ZKTWeigan26Bits && x.Brand != Enums.DeviceBrandFlag.DEVICE_EM && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                    if (temporaryCards.Count > 0)
                                    {
                                        ulong __UserID;
                                        if (ulong.TryParse(temporaryCards[0].CardID.ToString(), out __UserID))
                                        {
                                            deviceUserInfo.CardCount = 1;
                                            deviceUserInfo.Cards.Add(__UserID);
                                        }
                                        else
                                        {
                                            deviceUserInfo.CardCount = 0;
                                        }
                                    }
                                    else
                                    {
                                        deviceUserInfo.CardCount = 0;
                                    }
                                    break;
                                }
                            case Enums.CardType.ZKTWeigan34Bits:
                                {
                                    List<UserBiometricData.Card> temporaryCards = UserBiometricData.Cards.FindAll(x => x.CardType == Enums.CardType.ZKTWeigan34Bits && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                    if (temporaryCards.Count > 0)
                                    {
                                        ulong __UserID;
                                        if (ulong.TryParse(temporaryCards[0].CardID.ToString(), out __UserID))
                                        {
                                            deviceUserInfo.CardCount = 1;
                                            deviceUserInfo.Cards.Add(__UserID);
                                        }
                                        else
                                        {
                                            deviceUserInfo.CardCount = 0;
                                        }
                                    }
                                    else
                                    {
                                        deviceUserInfo.CardCount = 0;
                                    }
                                    break;
                                }
                            case Enums.CardType.ZKTIClassSerial:
                                {
                                    List<UserBiometricData.Card> temporaryCards = UserBiometricData.Cards.FindAll(x => x.CardType == Enums.CardType.ZKTIClassSerial && x.IsActive == true).OrderBy(y => y.Periority).ToList();
                                    if (temporaryCards.Count > 0)
                                    {
                                        ulong __UserID;
                                        if (ulong.TryParse(temporaryCards[0].CardID.ToString(), out __UserID))
                                        {
                                            deviceUserInfo.CardCount = 1;
                                            deviceUserInfo.Cards.Add(__UserID);
                                        }
                                        else
                                        {
                                            deviceUserInfo.CardCount = 0;
                                        }
                                    }
                                    else
                                    {
                                        deviceUserInfo.CardCount = 0;
                                    }
                                    break;
                                }
                        }
                        deviceUserInfos.Add(deviceUserInfo);

                    }
                    else
                    {
                        item.ResultCode = (ushort)Enums.ServerResultCode.Registration_UserID_is_not_between_Zero_and_MaxInt;
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "EnrollUserToDevice"
                                                    , new Exception("User ID must be less than int.MaxValue()."), "Device ID: " + DeviceID.ToString() + " - User ID: " + item.UserID.ToString(), EventLogEntryType.Error);
                        continue;
                    }
                }

                if (deviceUserInfos.Sum(x => Convert.ToInt32(x.FingerCount)) > 4000)
                {
                    ResultCode = (ushort)Enums.ServerResultCode.MaximumUser; 
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "EnrollUserToDevice"
                                                   , null, "Max Template Count Is 4000  ", EventLogEntryType.Error);

                    return false;

                }
                Exception ex;
                if (!deviceApi.SetUsersToDevice((int)DeviceID, device_DB.Ip, (int)device_DB.Port, device_DB.ConnectionPassword,
                    false, ref deviceUserInfos, out ex, ref ErrMsg))
                {
                    if (ErrMsg == "MaxTemplateCountReaches")
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "EnrollUserToDevice"
                                            , ex, "Error Message: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                        ResultCode = (ushort)Enums.ServerResultCode.MaximumUser;
                        return false;
                    }

                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "EnrollUserToDevice"
                                             , ex, "Error Message: " + ErrMsg + " - Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);


                    ResultCode = (ushort)Enums.ServerResultCode.SetDataToDevice_Fail;
                    return false;
                }



                foreach (ZKTrapper.Model.UserInfo item in deviceUserInfos)
                {
                    CommonUserProperties ZKTSDKFace = UserList.Find(x => x.UserID == item.UserID);
                    if (ZKTSDKFace != null)
                    {
                        if (item.CardCount == 0 && item.FaceCount == 0 && item.FingerCount == 0)
                        {
                            ZKTSDKFace.ResultCode = (ushort)Enums.ServerResultCode.Device_Have_No_Data_On_DownLoad;
                            continue;
                        }
                        if (item.Result != null)
                        {

                            ZKTSDKFace.ResultCode = 0;

                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.ZKTWrapper, "EnrollUserToDevice"
                                               , null, item.UserID.ToString() + "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                        }
                        ZKTSDKFace.ResultCode = (ushort)Enums.ServerResultCode.__Successful___OPERATION;
                        ZKTSDKFace.SuccessTransferedFingerCount = item.FingerCount > 0 ? Convert.ToByte(item.FingerCount) : Convert.ToByte(item.FingerCount);

                    }
                }
                ResultCode = (ushort)Enums.ServerResultCode.Enroll_End;

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Server, "EnrollUserToDevice", ex,
                    "Device ID: " + DeviceID.ToString(), System.Diagnostics.EventLogEntryType.Error);

                return false;
            }
            finally
            {
                GlobalVariabl.IsZKTDeviceBusy = false;

            }
        }

    }
}
