/*
 * Reads the whole configuration of one device through the SDK into a settings view model and keeps
 * the database's record of the device in step with it. The method drops any session, reconnects,
 * then calls the SDK in a fixed order: face config, full config, device info, device time, access
 * control, extended auth, extended face, thermal camera and fingerprint config. Each result is
 * copied field by field into AllSettings, and the first failing call ends the read with its own
 * ResultCode. Along the way it writes template flags and the card type to the database, and it may
 * push corrected card byte order and Wiegand settings back to the device. The class fields
 * BS2Configs, BS2SimpleDeviceInfo, BS2ErrorCode, AllTNA, TNA and Operator are overwritten on every
 * call.
 */
namespace Suprema
{
    using AccessControlCommon;
    using AccessControlEnums;
    using AccessControlViewModel;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public partial class Biostar2SDKCommonMethods
    {
        #region Devices Settings

        /// <summary>
        /// Returns true only when every step succeeds. On a handled failure it returns false with
        /// ResultCode set, and AllSettings keeps whatever was filled in up to that point. An
        /// exception also gives false, but ResultCode keeps the value it had on entry.
        /// </summary>
        public bool GetDeviceAllSettingsF2(AccessControlViewModel.Device_DB device, ref AccessControlViewModel.Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {
            try
            {
                // Any open session for the device is dropped before connecting again, with a 200
                // ms pause between the two calls.
                Disconnect(device.Id,(uint) device.CollectMode , ref BS2ErrorCode);
                System.Threading.Thread.Sleep(200);
                // sdkContext starts at 500 and goes to Connect by ref, so Connect can replace it.
                // The same variable is passed again on the later reconnect, but the SDK reads
                // below use the global Suprema2Context.
                uint sdkContext = 500;
                if (!Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode, ref sdkContext, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }

                AllSettings.ID = device.Id;
                BS2Configs = new BS2Configs();

                // Setting every bit of configMask makes the BS2_GetConfig call below ask for every
                // section the mask can select.
                BS2Configs.configMask = UInt32.MaxValue;
                // A failure here reports 556, the same code used for the extended face and thermal
                // camera reads.
                var ret = API.BS2_GetFaceConfig(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out BS2FaceConfig BS2FaceConfig);
                BS2ErrorCode = (BS2ErrorCode)ret;
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 556;
                    return false;
                }

                AllSettings.Face_CheckDuplivate = BS2FaceConfig.checkDuplicate;
                AllSettings.securityLevel_Face = BS2FaceConfig.securityLevel;
                AllSettings.MotionSensor = BS2FaceConfig.detectSensitivity;
                AllSettings.Brightness = BS2FaceConfig.lightCondition;
                AllSettings.EnrollTimeOut = BS2FaceConfig.enrollTimeout;
                AllSettings.Face_enrollThreshold = BS2FaceConfig.enrollThreshold;
                AllSettings.Face_faceWidth = new AccessControlViewModel.BS2FaceWidth();
                AllSettings.Face_faceWidth.min = BS2FaceConfig.faceWidth.min;
                AllSettings.Face_faceWidth.max = BS2FaceConfig.faceWidth.max;
                AllSettings.Face_lfdLevel = BS2FaceConfig.lfdLevel;
                AllSettings.Face_maxRotation = BS2FaceConfig.maxRotation;
                AllSettings.Face_operationMode = BS2FaceConfig.operationMode;
                AllSettings.Face_previewOption = BS2FaceConfig.previewOption;
                AllSettings.Face_quickEnrollment = BS2FaceConfig.quickEnrollment;
                AllSettings.Face_searchRange = new AccessControlViewModel.BS2SearchRange();
                AllSettings.Face_searchRange.width = BS2FaceConfig.searchRange.width;
                AllSettings.Face_searchRange.x = BS2FaceConfig.searchRange.x;

                // The config read and the device info read both report 388 on failure, so a caller
                // cannot tell from the code alone which one failed.
                ret = API.BS2_GetConfig(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, ref BS2Configs);
                BS2ErrorCode = (BS2ErrorCode)ret;
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 388;
                    return false;
                }
                BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                ret = API.BS2_GetDeviceInfo(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out BS2SimpleDeviceInfo);
                BS2ErrorCode = (BS2ErrorCode)ret;
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 388;
                    return false;
                }

                AllSettings.cardSupported = BS2SimpleDeviceInfo.cardSupported;
                // connectionMode and faceSupported taken from device info are replaced further
                // down, by ipConfig.connectionMode and by a fixed 1.
                AllSettings.connectionMode = BS2SimpleDeviceInfo.connectionMode;
                AllSettings.faceSupported = BS2SimpleDeviceInfo.faceSupported;
                AllSettings.fingerSupported = BS2SimpleDeviceInfo.fingerSupported;
                AllSettings.ipv4Address = new System.Net.IPAddress(BitConverter.GetBytes(BS2SimpleDeviceInfo.ipv4Address)).ToString().TrimEnd('\0');
                AllSettings.maxNumOfUser = BS2SimpleDeviceInfo.maxNumOfUser;
                AllSettings.pinSupported = BS2SimpleDeviceInfo.pinSupported;
                AllSettings.Port = BS2SimpleDeviceInfo.port;
                AllSettings.tnaSupported = BS2SimpleDeviceInfo.tnaSupported;
                AllSettings.triggerActionSupported = BS2SimpleDeviceInfo.triggerActionSupported;
                // The SDK type is shifted by 20 to land on the view model enum, so an SDK type of
                // 3 becomes enum value 23. The BioEntryW and BioEntryW2 checks below depend on
                // this mapping.
                AllSettings.type = (AccessControlEnums.Enums.DeviceType)(BS2SimpleDeviceInfo.type + 20);
                AllSettings.userNameSupported = BS2SimpleDeviceInfo.userNameSupported;
                AllSettings.userPhotoSupported = BS2SimpleDeviceInfo.userPhotoSupported;
                AllSettings.wiegandSupported = BS2SimpleDeviceInfo.wiegandSupported;
                AllSettings.wlanSupported = BS2SimpleDeviceInfo.wlanSupported;
                // The flag is set to true no matter what the device reports.
                AllSettings.IsLFDsupported = true;
                uint CurrentTime = 0;       //this time is in GMT (0)
                ret = (int)API.BS2_GetDeviceTime(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out CurrentTime);
                BS2ErrorCode = (BS2ErrorCode)ret;
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 348;
                    return false;
                }
                // The device clock is read as GMT and the configured timezone value is added to
                // it. For example, a device time of 1000 plus a timezone of 3600 gives 4600, and
                // that value is then converted to a local DateTime.
                CurrentTime = Convert.ToUInt32(CurrentTime + BS2Configs.systemConfig.timezone); //this time is in Device timezone
                DateTime LocalTime = new DateTime();              // this time must be in LOCAL time

                AccessControlCommon.DateAndTimeFunctions DateAndTimeF = new DateAndTimeFunctions();
                DateAndTimeF.ConvertSupremaToLocalTime(Convert.ToInt32(CurrentTime), ref LocalTime);
                AllSettings.DateTime = LocalTime;

                AllSettings.deviceLocked = BS2Configs.systemConfig.deviceLocked;
                AllSettings.serverSync = BS2Configs.systemConfig.syncTime;
                // serverSync and syncTime are both filled from systemConfig.syncTime.
                AllSettings.syncTime = BS2Configs.systemConfig.syncTime;
                AllSettings.timezone = BS2Configs.systemConfig.timezone;
                AllSettings.useInterphone = BS2Configs.systemConfig.useInterphone;
                AllSettings.useUSBConnection = BS2Configs.systemConfig.useUSBConnection;
                AllSettings.faceSupported = 1;
                AllSettings.connectionMode = BS2Configs.ipConfig.connectionMode;
                AllSettings.serverIP = Encoding.ASCII.GetString(BS2Configs.ipConfig.serverAddr).TrimEnd('\0');
                AllSettings.ServerPort = BS2Configs.ipConfig.serverPort;
                AllSettings.subNet = Encoding.ASCII.GetString(BS2Configs.ipConfig.subnetMask).TrimEnd('\0');
                AllSettings.gateWay = Encoding.ASCII.GetString(BS2Configs.ipConfig.gateway).TrimEnd('\0');
                AllSettings.IP = Encoding.ASCII.GetString(BS2Configs.ipConfig.ipAddress).TrimEnd('\0');
                AllSettings.mtuSize = BS2Configs.ipConfig.mtuSize;
                AllSettings.useDHCP = BS2Configs.ipConfig.useDHCP;
                AllSettings.baseband = BS2Configs.ipConfig.baseband;
                //
                // TNA and TNA key
                //
                AllTNA = new List<Biostation2TNAkeyInfo>();
                // Builds 16 key entries. KeyID counts from 1, KeyName is the enum name for index
                // i, and Schadule is always 1. Each label is 48 bytes of UTF-8 taken at offset
                // i*48, so key 3 (i = 2) reads bytes 96 to 143. tnaLabel therefore has to hold at
                // least 768 bytes, or GetString throws and the catch returns false.
                for (int i = 0; i < 16; i++)
                {
                    TNA = new Biostation2TNAkeyInfo()
                    {
                        KeyID = i + 1,
                        KeyName = ((Biostation2TNAkeys)i).ToString(),
                        KeyLabel = Encoding.UTF8.GetString(BS2Configs.tnaConfig.tnaExtInfo.tnaLabel, (i * 48), 48).Trim('\0'),
                        Schadule = 1,
                    };
                    AllTNA.Add(TNA);
                }
                AllSettings.TNA = AllTNA;
                AllSettings.TNAkey = BS2Configs.tnaConfig.tnaInfo.tnaKey;
                AllSettings.TNAmode = BS2Configs.tnaConfig.tnaInfo.tnaMode;
                AllSettings.TNArequired = BS2Configs.tnaConfig.tnaInfo.tnaRequired;
                //
                //  Fingerprint settings
                //
                AllSettings.advancedEnrollment = BS2Configs.fingerprintConfig.advancedEnrollment;
                AllSettings.fastMode = BS2Configs.fingerprintConfig.fastMode;
                AllSettings.scanTimeout = BS2Configs.fingerprintConfig.scanTimeout;
                AllSettings.securityLevel_Finger = BS2Configs.fingerprintConfig.securityLevel;
                AllSettings.sensitivity = BS2Configs.fingerprintConfig.sensitivity;
                AllSettings.showImage = BS2Configs.fingerprintConfig.showImage;
                AllSettings.sensorMode = BS2Configs.fingerprintConfig.sensorMode;
                AllSettings.successiveScan = BS2Configs.fingerprintConfig.successiveScan;
                AllSettings.templateFormat = BS2Configs.fingerprintConfig.templateFormat;
                // This lfdLevel is overwritten at the end of the method by the value from the
                // dedicated fingerprint config read.
                AllSettings.lfdLevel = BS2Configs.fingerprintConfig.lfdLevel;
                AllSettings.SecureTamper = BS2Configs.systemConfig.secureTamper;
                DAL.SQLUpdatee SQLUpdatee = new DAL.SQLUpdatee();

                // Template formats 0, 1 and 2 each store their own flag value with true. Any other
                // format stores 0x400 with false. A failed database write in any branch reports
                // 495.
                switch (BS2Configs.fingerprintConfig.templateFormat)
                {
                    case 0:
                        if (!SQLUpdatee.SetDeviceTemplateOperationIntoDB(device.Id, 0x80000, true))
                        {
                            ResultCode = 495;
                            return false;
                        }
                        break;
                    case 1:
                        if (!SQLUpdatee.SetDeviceTemplateOperationIntoDB(device.Id, 0x100000, true))
                        {
                            ResultCode = 495;
                            return false;
                        }
                        break;
                    case 2:
                        if (!SQLUpdatee.SetDeviceTemplateOperationIntoDB(device.Id, 0x200000, true))
                        {
                            ResultCode = 495;
                            return false;
                        }
                        break;
                    default:
                        if (!SQLUpdatee.SetDeviceTemplateOperationIntoDB(device.Id, 0x400, false))
                        {
                            ResultCode = 495;
                            return false;
                        }
                        break;
                }
                //
                // CardConfig
                //
                if (BS2SimpleDeviceInfo.cardSupported == 1)
                {
                    if (!(AllSettings.type == AccessControlEnums.Enums.DeviceType.BioEntryW2))
                    {
                        AllSettings.ByteOrder = BS2Configs.cardConfig.byteOrder;
                        AllSettings.useWiegandFormat = BS2Configs.cardConfig.useWiegandFormat;
                    }
                }
                //
                //  WlanConfig
                //
                if (BS2SimpleDeviceInfo.wlanSupported == 1)
                {
                    AllSettings.Wlan_essid = Encoding.ASCII.GetString(BS2Configs.wlanConfig.essid).TrimEnd('\0');
                    AllSettings.Wlan_encryptionType = (AccessControlViewModel.Wlan_encryptionType)
                        BS2Configs.wlanConfig.encryptionType;
                    AllSettings.Wlan_authType = (AccessControlViewModel.Wlan_authType)
                        BS2Configs.wlanConfig.authType;
                    AllSettings.Wlan_Enabled = BS2Configs.wlanConfig.enabled;
                }
                //
                //  FactoryConfig
                //
                AllSettings.BoardVer = (BS2Configs.factoryConfig.boardVer.major).ToString() +
                    "." + (BS2Configs.factoryConfig.boardVer.minor).ToString()
                    + "." + (BS2Configs.factoryConfig.boardVer.ext).ToString();
                AllSettings.FWver = (BS2Configs.factoryConfig.firmwareVer.major).ToString() +
                    "." + (BS2Configs.factoryConfig.firmwareVer.minor).ToString()
                    + "." + (BS2Configs.factoryConfig.firmwareVer.ext).ToString();
                AllSettings.Kernel = (BS2Configs.factoryConfig.kernelVer.major).ToString() +
                    "." + (BS2Configs.factoryConfig.kernelVer.minor).ToString()
                    + "." + (BS2Configs.factoryConfig.kernelVer.ext).ToString();
                AllSettings.Name = Encoding.ASCII.GetString(BS2Configs.factoryConfig.modelName).TrimEnd('\0');
                // BitConverter.ToString formats the MAC as hyphen-separated hex pairs, in the form
                // AA-BB-CC-DD-EE-FF.
                AllSettings.MAC = BitConverter.ToString(BS2Configs.factoryConfig.macAddr);
                //
                //  displayConfig
                //
                AllSettings.background = BS2Configs.displayConfig.background;
                AllSettings.backlightTimeout = BS2Configs.displayConfig.backlightTimeout;
                AllSettings.bgTheme = BS2Configs.displayConfig.bgTheme;
                AllSettings.dateFormat = BS2Configs.displayConfig.dateFormat;
                AllSettings.displayDateTime = BS2Configs.displayConfig.displayDateTime;
                AllSettings.homeFormation = BS2Configs.displayConfig.homeFormation;
                AllSettings.language = BS2Configs.displayConfig.language;
                AllSettings.menuTimeout = BS2Configs.displayConfig.menuTimeout;
                AllSettings.msgTimeout = BS2Configs.displayConfig.msgTimeout;
                AllSettings.shortcutHome = BS2Configs.displayConfig.shortcutHome;
                AllSettings.timeFormat = BS2Configs.displayConfig.timeFormat;
                AllSettings.useVoice = BS2Configs.displayConfig.useVoice;
                AllSettings.volume = BS2Configs.displayConfig.volume;
                AllSettings.queryUserPhrase = BS2Configs.displayConfig.queryUserPhrase;
                // The new 16-byte array is replaced right away by a reference to the config's own
                // tnaIcon array, so AllSettings and BS2Configs end up holding the same array.
                AllSettings.tnaIcon = new byte[16];
                AllSettings.tnaIcon = BS2Configs.displayConfig.tnaIcon;
                //
                //  Wiegand Config
                //
                if (BS2SimpleDeviceInfo.wiegandSupported == 1)
                {
                    AllSettings.failCode = BS2Configs.wiegandConfig.failCode;
                    AllSettings.Wiegand_formatID = BS2Configs.wiegandConfig.formatID;
                    AllSettings.outPulseInterval = BS2Configs.wiegandConfig.outPulseInterval;
                    AllSettings.outPulseWidth = BS2Configs.wiegandConfig.outPulseWidth;
                    AllSettings.reserved = BS2Configs.wiegandConfig.reserved;
                    AllSettings.useFailCode = BS2Configs.wiegandConfig.useFailCode;
                    AllSettings.useWiegandBypass = BS2Configs.wiegandConfig.useWiegandBypass;
                }

                //Device byte orders are reverted
                byte DBcardIdLenthInByte = 10;
                byte DBcarBytHex = 10;
                byte DBuseWFmt = 10;
                Enums.CardType CardType = Enums.CardType.INVALID_MODE;
                AccessControlCommon.SomeUsefullFunctions.GetDeviceCardTypeFromDeviceModel(AllSettings.type
                    , AllSettings.Name, ref CardType, ref DBcardIdLenthInByte, ref DBcarBytHex, ref DBuseWFmt);
                // The database card type is rewritten only when it differs from the one derived
                // from the model, and never for BioEntryW. Only CardType and its flag are set in
                // the update, and a failed write reports 540.
                if (device.CardType != CardType)
                {
                    AccessControlViewModel.DeviceDBSettingsField Device_DbSettingsField = new AccessControlViewModel.DeviceDBSettingsField();
                    Device_DbSettingsField.CardType = CardType;
                    Device_DbSettingsField.CardType_Flag = true;
                    if (!(AllSettings.type == AccessControlEnums.Enums.DeviceType.BioEntryW))
                    {
                        DAL.SQLUpdatee SQLUpdatee1 = new DAL.SQLUpdatee();
                        if (!SQLUpdatee1.UpdateDeviceSettingsFieldWhereID(AllSettings.ID, Device_DbSettingsField, true))
                        {
                            ResultCode = 540;
                            return false;
                        }
                    }
                }
                // fingerSupported is set to 1 no matter what the device info reported.
                AllSettings.fingerSupported = 1;
                // The non-short-circuit | evaluates both comparisons; either mismatch makes the
                // device settings get rewritten with the model's byte order and Wiegand format.
                // BioEntryW2 and BioEntryW are never rewritten here. The write goes through
                // SetDeviceAllSettingsv2, which disconnects when it ends, and its failure is
                // reported as 423; the device is then connected again.
                if ((!(AllSettings.ByteOrder == DBcarBytHex)
                    | !(AllSettings.useWiegandFormat == DBuseWFmt))
                    && !(AllSettings.type == AccessControlEnums.Enums.DeviceType.BioEntryW2))
                {
                    if (!(AllSettings.type == Enums.DeviceType.BioEntryW))
                    {
                        AllSettings.ByteOrder = DBcarBytHex;
                        AllSettings.useWiegandFormat = DBuseWFmt;
                        if (!SetDeviceAllSettingsv2(device.Id, device.Ip, device.Port, (uint)device.CollectMode, AllSettings, ref ResultCode))
                        {
                            ResultCode = 423;
                            return false;
                        }
                        // The corrective write disconnects when it ends, so the device is connected again for the reads below.
                        Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode, ref sdkContext, ref BS2ErrorCode);
                    }
                }

                // If this step fails, 639 replaces any ResultCode that GetAccessControlSettings
                // set itself.
                if (!GetAccessControlSettings(ref AllSettings, ref ResultCode))
                {
                    ResultCode = 639;
                    return false;
                }
                // A failure reading the extended auth config reports 359.
                var getAuthConfigExt = API.BS2_GetAuthConfigExt(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out BS2AuthConfigExt BS2AuthConfigExt);
                BS2ErrorCode = (Suprema.BS2ErrorCode)getAuthConfigExt;
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 359;
                    return false;
                }
                // Named modes are read from schedule slots 11 to 28 and 34 to 49. Slots 29 to 33
                // are not read here.
                AllSettings.F2authSchedule = new F2AuthMode()
                {
                    FaceOnly = BS2AuthConfigExt.extAuthSchedule[11],
                    Face_And_Finger = BS2AuthConfigExt.extAuthSchedule[12],
                    Face_And_Pin = BS2AuthConfigExt.extAuthSchedule[13],
                    Face_And_Finger_Or_Pin = BS2AuthConfigExt.extAuthSchedule[14],
                    Face_And_Finger_And_Pin = BS2AuthConfigExt.extAuthSchedule[15],
                    FingerOnly = BS2AuthConfigExt.extAuthSchedule[16],
                    Finger_And_Face = BS2AuthConfigExt.extAuthSchedule[17],
                    Finger_And_Pin = BS2AuthConfigExt.extAuthSchedule[18],
                    Finger_And_Face_Or_Pin = BS2AuthConfigExt.extAuthSchedule[19],
                    Finger_And_Face_And_Pin = BS2AuthConfigExt.extAuthSchedule[20],
                    CardOnly = BS2AuthConfigExt.extAuthSchedule[21],
                    Card_And_Face = BS2AuthConfigExt.extAuthSchedule[22],
                    Card_And_Finer = BS2AuthConfigExt.extAuthSchedule[23],
                    Card_And_Pin = BS2AuthConfigExt.extAuthSchedule[24],
                    Card_And_Face_Or_Finger = BS2AuthConfigExt.extAuthSchedule[25],
                    Card_And_Face_Or_Pin = BS2AuthConfigExt.extAuthSchedule[26],
                    Card_And_Finger_Or_Pin = BS2AuthConfigExt.extAuthSchedule[27],
                    Card_And_Face_Or_Finger_Or_Pin = BS2AuthConfigExt.extAuthSchedule[28],
                    Card_And_Face_And_Finger_Or_Pin = BS2AuthConfigExt.extAuthSchedule[34],
                    Card_And_Finger_And_Face_Or_Pin = BS2AuthConfigExt.extAuthSchedule[35],
                    ID_And_Face = BS2AuthConfigExt.extAuthSchedule[36],
                    ID_And_Finger = BS2AuthConfigExt.extAuthSchedule[37],
                    ID_And_Pin = BS2AuthConfigExt.extAuthSchedule[38],
                    ID_And_Face_Or_Finger = BS2AuthConfigExt.extAuthSchedule[39],
                    ID_And_Face_Or_Pin = BS2AuthConfigExt.extAuthSchedule[40],
                    ID_And_Finger_Or_Pin = BS2AuthConfigExt.extAuthSchedule[41],
                    ID_And_Face_Or_Finger_Or_Pin = BS2AuthConfigExt.extAuthSchedule[42],
                    ID_And_Face_And_Finger = BS2AuthConfigExt.extAuthSchedule[43],
                    ID_And_Face_And_Pin = BS2AuthConfigExt.extAuthSchedule[44],
                    ID_And_Finger_And_Face = BS2AuthConfigExt.extAuthSchedule[45],
                    ID_And_Finger_And_Pin = BS2AuthConfigExt.extAuthSchedule[46],
                    ID_And_Finger_Or_Face_And_Pin = BS2AuthConfigExt.extAuthSchedule[47],
                    ID_And_Face_And_Finger_Or_Pin = BS2AuthConfigExt.extAuthSchedule[48],
                    ID_And_Finger_And_Face_Or_Pin = BS2AuthConfigExt.extAuthSchedule[49],
                };
                AllSettings.authTimeout = BS2AuthConfigExt.authTimeout;
                AllSettings.faceDetectionLevel = BS2AuthConfigExt.faceDetectionLevel;
                AllSettings.globalAPBFailAction = BS2AuthConfigExt.globalAPBFailAction;
                AllSettings.matchTimeout = BS2AuthConfigExt.matchTimeout;
                AllSettings.numOperators = BS2AuthConfigExt.numOperators;
                AllSettings.operators = new List<Biostation2Operator>();
                // The loop walks every operator slot, not just numOperators of them. A slot is
                // skipped when its ASCII user ID is empty after trimming NULs, or parses to 0. A
                // slot holding "1024" followed by NULs becomes operator 1024. A non-numeric ID
                // makes Convert.ToUInt64 throw, which ends the method through the catch.
                foreach (var item in BS2AuthConfigExt.operators)
                {
                    if (Encoding.ASCII.GetString(item.userID).TrimEnd('\0') != string.Empty
                        && Convert.ToUInt64(Encoding.ASCII.GetString(item.userID).TrimEnd('\0')) != 0)
                    {
                        Operator = new Biostation2Operator()
                        {
                            OperatorUserID = Convert.ToUInt64(Encoding.ASCII.GetString(item.userID).TrimEnd('\0')),
                            OperatorLevel = item.level
                        };
                        AllSettings.operators.Add(Operator);
                    }
                }
                AllSettings.useFullAccess = BS2AuthConfigExt.useFullAccess;
                AllSettings.useGlobalAPB = BS2AuthConfigExt.useGlobalAPB;
                AllSettings.useGroupMatching = BS2AuthConfigExt.useGroupMatching;
                AllSettings.usePrivateAuth = BS2AuthConfigExt.usePrivateAuth;
                AllSettings.useServerMatching = BS2AuthConfigExt.useServerMatching;

                // The extended face, thermal camera and plain face reads all share the failure
                // code 556.
                var getFaceConfigExt = API.BS2_GetFaceConfigExt(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out BS2FaceConfigExt BS2FaceConfigExt);
                BS2ErrorCode = (Suprema.BS2ErrorCode)getFaceConfigExt;
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 556;
                    return false;
                }
                AllSettings.auditTemperature = BS2FaceConfigExt.auditTemperature;
                AllSettings.faceCheckOrder = BS2FaceConfigExt.faceCheckOrder;
                AllSettings.maskCheckMode = BS2FaceConfigExt.maskCheckMode;
                AllSettings.maskDetectionLevel = BS2FaceConfigExt.maskDetectionLevel;
                AllSettings.thermalCheckMode = BS2FaceConfigExt.thermalCheckMode;
                AllSettings.thermalFormat = BS2FaceConfigExt.thermalFormat;
                AllSettings.thermalThresholdHigh = BS2FaceConfigExt.thermalThresholdHigh;
                AllSettings.thermalThresholdLow = BS2FaceConfigExt.thermalThresholdLow;
                // Only a value of exactly 1 turns DynamicROI on; any other value leaves it off.
                AllSettings.DynamicROI = BS2FaceConfigExt.useDynamicROI == 1 ? true : false;
                AllSettings.useOverlapThermal = BS2FaceConfigExt.useOverlapThermal;
                AllSettings.useRejectSound = BS2FaceConfigExt.useRejectSound;

                // GetThermalCamaron
                var getThermalCameraConfig = API.BS2_GetThermalCameraConfig(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out BS2ThermalCameraConfig BS2ThermalCameraConfig);
                BS2ErrorCode = (Suprema.BS2ErrorCode)getThermalCameraConfig;
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 556;
                    return false;
                }
                AllSettings.compensationTemperature = BS2ThermalCameraConfig.compensationTemperature;
                AllSettings.distance = BS2ThermalCameraConfig.distance;
                AllSettings.emissionRate = BS2ThermalCameraConfig.emissionRate;
                AllSettings.bS2ThermalCameraROI = new AccessControlViewModel.BS2ThermalCameraROI()
                {
                    height = BS2ThermalCameraConfig.roi.height,
                    width = BS2ThermalCameraConfig.roi.width,
                    x = BS2ThermalCameraConfig.roi.x,
                    y = BS2ThermalCameraConfig.roi.y
                };
                AllSettings.useBodyCompensation = BS2ThermalCameraConfig.useBodyCompensation;

                // This read supplies the duplicate check and the lfdLevel value that overrides the
                // one copied from the full config, and a failure here reports 280.
                var getFingerprintConfig = API.BS2_GetFingerprintConfig(AccessControlCommon.GlobalVariabl.Suprema2Context, device.Id, out BS2FingerprintConfig BS2FingerprintConfig);
                BS2ErrorCode = (Suprema.BS2ErrorCode)getFingerprintConfig;
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 280;
                    return false;
                }
                AllSettings.Finger_CheckDuplicate = BS2FingerprintConfig.checkDuplicate;
                AllSettings.lfdLevel = BS2FingerprintConfig.lfdLevel;
                return true;
            }
            catch (Exception m)
            {
                // The exception is logged under the name "GetDeviceAllSettings", and ResultCode is
                // left unchanged.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.Suprema2Commands,
                    "GetDeviceAllSettings", m, "Biostar2SDKCommonMethods", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // This runs on every exit path, including a failed connect and every early return,
                // so no session is left open once the method returns.
                Disconnect(device.Id, (uint)device.CollectMode, ref BS2ErrorCode);
            }
        }
        #endregion Device Settings

    }
}
