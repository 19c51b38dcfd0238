/*
 * Pushes a full set of device settings from the AllSettings view model onto one access-control
 * device through the device SDK. The method reconnects, then works through the configuration
 * blocks in a fixed order: face, general configs, extended auth, extended face, thermal camera and
 * fingerprint. For each block it reads the current values from the device, overwrites selected
 * fields from AllSettings and writes the block back, so fields it does not assign keep the
 * device's current values. The first failing SDK call sets ResultCode for that stage and returns
 * false, and nothing written before it is rolled back. The shared class fields BS2ErrorCode,
 * BS2Configs and BS2SimpleDeviceInfo carry state between steps, and a finally block always
 * disconnects.
 */
using AccessControlEnums;
using static AccessControlEnums.Enums;
using AccessControlViewModel;
using Suprema;
using System;
using System.Diagnostics;
using System.Text;
using AccessControlCommon;
using System.Data;
using System.Threading;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        /// <summary>
        /// Returns true only when the connection and every read and write succeed. ResultCode is
        /// assigned only on the SDK-failure paths. If an exception is thrown, it is logged and
        /// false is returned without touching ResultCode, so the caller then sees whatever value it
        /// passed in.
        /// </summary>
        public bool SetDeviceAllSettingsF2(AccessControlViewModel.Device_DB device, AccessControlViewModel.Suprema2DeviceAllSettings AllSettings, ref UInt16 ResultCode)
        {
            try
            {
                // Drops any existing session for this device before reconnecting, then waits 200
                // ms. The disconnect result lands in BS2ErrorCode but is not checked, so the
                // method goes on either way.
                Disconnect(device.Id, (UInt32)device.CollectMode, ref BS2ErrorCode);

                System.Threading.Thread.Sleep(200);

                // Passed by reference, so Connect may change it. Its value after the call is not
                // used here.
                UInt32 ConnectionTimeout = 500;

                // Failing to connect returns before any setting is read or written. The finally
                // block still runs Disconnect.
                if (Connect(device.Id, device.Ip, device.Port, (UInt32)device.CollectMode, ref ConnectionTimeout, ref BS2ErrorCode) == false)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.FailConnectToSelectedDevice;
                    return false;
                }
                UInt32 BS2_Config_MASK = 0;
                // A failure here aborts before anything is written to the device and reports the
                // same result code as the face-config steps.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetSupportedConfigMask(GlobalVariabl.Suprema2Context, device.Id, out BS2_Config_MASK);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile;
                    return false;
                }

                BS2Configs = new BS2Configs();
                // With every mask bit set, the later BS2_GetConfig call asks for every block the
                // mask can select. The mask is replaced with a narrower one before the write.
                BS2Configs.configMask = UInt32.MaxValue;

                BS2FaceConfig BS2FaceConfig = new BS2FaceConfig();
                // The current face config is read first so that fields not assigned below keep the
                // device's existing values when the struct is written back.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetFaceConfig(GlobalVariabl.Suprema2Context, device.Id, out BS2FaceConfig);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile;
                    return false;
                }
                BS2FaceConfig.checkDuplicate =AllSettings.Face_CheckDuplivate;

                BS2FaceConfig.securityLevel = AllSettings.securityLevel_Face;
                // These casts narrow silently in the default unchecked context. For example, a
                // MotionSensor of 300 becomes the byte 44, and a face width of 40000 cast to Int16
                // becomes -25536.
                BS2FaceConfig.detectSensitivity = (byte)AllSettings.MotionSensor;
                BS2FaceConfig.lightCondition = (byte)AllSettings.Brightness;
                BS2FaceConfig.enrollTimeout = (byte)AllSettings.EnrollTimeOut;
                BS2FaceConfig.enrollThreshold = (Byte)AllSettings.Face_enrollThreshold;
                BS2FaceConfig.faceWidth.min = (Int16)AllSettings.Face_faceWidth.min;
                BS2FaceConfig.faceWidth.max = (Int16)AllSettings.Face_faceWidth.max;
                BS2FaceConfig.maxRotation = (Byte)AllSettings.Face_maxRotation;
                BS2FaceConfig.operationMode = (Byte)AllSettings.Face_operationMode;
                BS2FaceConfig.previewOption = (Byte)AllSettings.Face_previewOption;
                BS2FaceConfig.quickEnrollment = (Byte)AllSettings.Face_quickEnrollment;
                // Only width and x of searchRange are taken from AllSettings. The struct's other
                // members keep the values read from the device.
                BS2FaceConfig.searchRange.width = (Int16)AllSettings.Face_searchRange.width;
                BS2FaceConfig.searchRange.x = (Int16)AllSettings.Face_searchRange.x;

                // The face config is written on its own call, before the combined BS2Configs
                // write.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_SetFaceConfig(GlobalVariabl.Suprema2Context, device.Id, ref BS2FaceConfig);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile;
                    return false;
                }


                BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                // The device info is kept in the class field because its wiegandSupported flag
                // decides further down whether the Wiegand block is filled.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, device.Id, out BS2SimpleDeviceInfo);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_GetDeviceInfo_Faile;
                    return false;
                }


                // Fills the class-level BS2Configs with the device's current values for the blocks
                // selected by the all-bits mask, so the assignments that follow start from the
                // device's state.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetConfig(GlobalVariabl.Suprema2Context, device.Id, ref BS2Configs);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_GetDeviceInfo_Faile;
                    return false;
                }

                #region Init All BS2Configs Properties

                BS2Configs.systemConfig.deviceLocked = AllSettings.deviceLocked;
                BS2Configs.systemConfig.syncTime = AllSettings.serverSync;
                BS2Configs.systemConfig.syncTime = AllSettings.syncTime;
                BS2Configs.systemConfig.timezone = AllSettings.timezone;
                BS2Configs.systemConfig.useInterphone = AllSettings.useInterphone;
                BS2Configs.systemConfig.useUSBConnection = AllSettings.useUSBConnection;

                BS2Configs.ipConfig.connectionMode = AllSettings.connectionMode;
                BS2Configs.ipConfig.serverAddr = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.serverIP), 0, BS2Configs.ipConfig.serverAddr, 0, Encoding.ASCII.GetBytes(AllSettings.serverIP).Length);
                BS2Configs.ipConfig.ipAddress = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.IP), 0, BS2Configs.ipConfig.ipAddress, 0, Encoding.ASCII.GetBytes(AllSettings.IP).Length);
                BS2Configs.ipConfig.connectionMode = AllSettings.connectionMode;
                BS2Configs.ipConfig.serverPort = AllSettings.ServerPort;
                // Any nonzero useDHCP is normalised to 1. For example, a value of 2 is sent as 1,
                // and 0 stays 0.
                BS2Configs.ipConfig.useDHCP = (byte)(AllSettings.useDHCP == 0 ? 0 : 1);
                BS2Configs.ipConfig.subnetMask = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.subNet), 0, BS2Configs.ipConfig.subnetMask, 0, Encoding.ASCII.GetBytes(AllSettings.subNet).Length);
                BS2Configs.ipConfig.gateway = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.gateWay), 0, BS2Configs.ipConfig.gateway, 0, Encoding.ASCII.GetBytes(AllSettings.gateWay).Length);
                BS2Configs.ipConfig.mtuSize = AllSettings.mtuSize;
                BS2Configs.ipConfig.baseband = AllSettings.baseband;

                // tnaLabel is treated as 16 slots of 48 bytes each. It is cleared first so that a
                // shorter new label leaves no bytes from an old one.
                Array.Clear(BS2Configs.tnaConfig.tnaExtInfo.tnaLabel, 0, 48 * 16);
                // AllSettings.TNA must hold at least 16 entries, or the indexer throws into the
                // catch. Label i starts at byte i*48, so key 3 begins at offset 144. A null label
                // leaves its slot zeroed, but the schedule is still set for every index. Labels
                // are UTF-8, so a non-ASCII character uses more than one of the slot's bytes.
                for (int i = 0; i < 16; i++)
                {
                    if (AllSettings.TNA[i].KeyLabel != null)
                        Array.Copy(Encoding.UTF8.GetBytes(AllSettings.TNA[i].KeyLabel), 0, BS2Configs.tnaConfig.tnaExtInfo.tnaLabel, i * 48, Encoding.UTF8.GetBytes(AllSettings.TNA[i].KeyLabel).Length);
                    BS2Configs.tnaConfig.tnaInfo.tnaSchedule[i] = AllSettings.TNA[i].Schadule;
                }
                BS2Configs.tnaConfig.tnaInfo.tnaKey = AllSettings.TNAkey;
                BS2Configs.tnaConfig.tnaInfo.tnaMode = AllSettings.TNAmode;
                BS2Configs.tnaConfig.tnaInfo.tnaRequired = AllSettings.TNArequired;

                BS2Configs.fingerprintConfig.advancedEnrollment = AllSettings.advancedEnrollment;
                BS2Configs.fingerprintConfig.fastMode = AllSettings.fastMode;
                BS2Configs.fingerprintConfig.scanTimeout = AllSettings.scanTimeout;
                BS2Configs.fingerprintConfig.securityLevel = AllSettings.securityLevel_Finger;
                BS2Configs.fingerprintConfig.sensitivity = AllSettings.sensitivity;
                BS2Configs.fingerprintConfig.showImage = AllSettings.showImage;
                BS2Configs.fingerprintConfig.sensorMode = AllSettings.sensorMode;
                BS2Configs.fingerprintConfig.successiveScan = AllSettings.successiveScan;
                BS2Configs.fingerprintConfig.templateFormat = AllSettings.templateFormat;
                BS2Configs.fingerprintConfig.lfdLevel = AllSettings.lfdLevel;

                BS2Configs.systemConfig.secureTamper = AllSettings.SecureTamper;

                BS2Configs.cardConfig.byteOrder = AllSettings.ByteOrder;
                BS2Configs.cardConfig.useWiegandFormat = AllSettings.useWiegandFormat;

                BS2Configs.displayConfig.background = AllSettings.background;
                BS2Configs.displayConfig.backlightTimeout = AllSettings.backlightTimeout;
                BS2Configs.displayConfig.bgTheme = AllSettings.bgTheme;
                BS2Configs.displayConfig.dateFormat = AllSettings.dateFormat;
                BS2Configs.displayConfig.displayDateTime = AllSettings.displayDateTime;
                BS2Configs.displayConfig.homeFormation = AllSettings.homeFormation;
                BS2Configs.displayConfig.language = AllSettings.language;
                BS2Configs.displayConfig.menuTimeout = AllSettings.menuTimeout;
                BS2Configs.displayConfig.msgTimeout = AllSettings.msgTimeout;
                BS2Configs.displayConfig.shortcutHome = AllSettings.shortcutHome;
                BS2Configs.displayConfig.timeFormat = AllSettings.timeFormat;
                BS2Configs.displayConfig.useVoice = AllSettings.useVoice;
                BS2Configs.displayConfig.volume = AllSettings.volume;
                BS2Configs.displayConfig.queryUserPhrase = AllSettings.queryUserPhrase;
                // The device's icon array is zeroed, then AllSettings.tnaIcon is copied over its
                // start. The source must not be longer than the destination, or Array.Copy throws
                // into the catch.
                Array.Clear(BS2Configs.displayConfig.tnaIcon, 0, BS2Configs.displayConfig.tnaIcon.Length);
                Array.Copy(AllSettings.tnaIcon, 0, BS2Configs.displayConfig.tnaIcon, 0, AllSettings.tnaIcon.Length);

                // Wiegand fields are assigned only when the device reports support with the value
                // 1. Otherwise the Wiegand block keeps the values just read from the device.
                if (BS2SimpleDeviceInfo.wiegandSupported == 1)
                {
                    BS2Configs.wiegandConfig.failCode = AllSettings.failCode;
                    BS2Configs.wiegandConfig.formatID = AllSettings.Wiegand_formatID;
                    BS2Configs.wiegandConfig.outPulseInterval = AllSettings.outPulseInterval;
                    BS2Configs.wiegandConfig.outPulseWidth = AllSettings.outPulseWidth;
                    BS2Configs.wiegandConfig.reserved = AllSettings.reserved;
                    BS2Configs.wiegandConfig.useFailCode = AllSettings.useFailCode;
                    BS2Configs.wiegandConfig.useWiegandBypass = AllSettings.useWiegandBypass;
                }

                #endregion
                // Replaces the all-bits read mask with a fixed write mask, so BS2_SetConfig sends
                // only the blocks this mask selects. Check which block each bit selects before
                // changing the number.
                BS2Configs.configMask = 98578150;
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, device.Id, ref BS2Configs);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.deviceNotResponse_Biostar2_BS2_SetConfig_Faile;
                    return false;
                }


                 #region New part

                BS2AuthConfigExt authConfigExt;
                // A failure to read the extended auth config is reported as the device not
                // supporting F2 auth schedules, and nothing further is written.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetAuthConfigExt(GlobalVariabl.Suprema2Context, device.Id, out authConfigExt);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.connectedDeviceNotSupportedF2authSchedule;
                    return false;
                }


                // Each named auth mode's schedule goes into a fixed slot of extAuthSchedule:
                // face-first modes in 11–15, finger-first in 16–20, card modes in 21–28 and 34–35,
                // and ID modes in 36–49. Slots not assigned here, such as 0–10 and 29–33, keep the
                // values read from the device.
                authConfigExt.extAuthSchedule[11] = AllSettings.F2authSchedule.FaceOnly;
                authConfigExt.extAuthSchedule[12] = AllSettings.F2authSchedule.Face_And_Finger;
                authConfigExt.extAuthSchedule[13] = AllSettings.F2authSchedule.Face_And_Pin;
                authConfigExt.extAuthSchedule[14] = AllSettings.F2authSchedule.Face_And_Finger_Or_Pin;
                authConfigExt.extAuthSchedule[15] = AllSettings.F2authSchedule.Face_And_Finger_And_Pin;

                authConfigExt.extAuthSchedule[16] = AllSettings.F2authSchedule.FingerOnly;
                authConfigExt.extAuthSchedule[17] = AllSettings.F2authSchedule.Finger_And_Face;
                authConfigExt.extAuthSchedule[18] = AllSettings.F2authSchedule.Finger_And_Pin;
                authConfigExt.extAuthSchedule[19] = AllSettings.F2authSchedule.Finger_And_Face_Or_Pin;
                authConfigExt.extAuthSchedule[20] = AllSettings.F2authSchedule.Finger_And_Face_And_Pin;

                authConfigExt.extAuthSchedule[21] = AllSettings.F2authSchedule.CardOnly;
                authConfigExt.extAuthSchedule[22] = AllSettings.F2authSchedule.Card_And_Face;
                authConfigExt.extAuthSchedule[23] = AllSettings.F2authSchedule.Card_And_Finer;
                authConfigExt.extAuthSchedule[24] = AllSettings.F2authSchedule.Card_And_Pin;
                authConfigExt.extAuthSchedule[25] = AllSettings.F2authSchedule.Card_And_Face_Or_Finger;
                authConfigExt.extAuthSchedule[26] = AllSettings.F2authSchedule.Card_And_Face_Or_Pin;
                authConfigExt.extAuthSchedule[27] = AllSettings.F2authSchedule.Card_And_Finger_Or_Pin;
                authConfigExt.extAuthSchedule[28] = AllSettings.F2authSchedule.Card_And_Face_Or_Finger_Or_Pin;
                authConfigExt.extAuthSchedule[34] = AllSettings.F2authSchedule.Card_And_Face_And_Finger_Or_Pin;
                authConfigExt.extAuthSchedule[35] = AllSettings.F2authSchedule.Card_And_Finger_And_Face_Or_Pin;

                authConfigExt.extAuthSchedule[36] = AllSettings.F2authSchedule.ID_And_Face;
                authConfigExt.extAuthSchedule[37] = AllSettings.F2authSchedule.ID_And_Finger;
                authConfigExt.extAuthSchedule[38] = AllSettings.F2authSchedule.ID_And_Pin;
                authConfigExt.extAuthSchedule[39] = AllSettings.F2authSchedule.ID_And_Face_Or_Finger;
                authConfigExt.extAuthSchedule[40] = AllSettings.F2authSchedule.ID_And_Face_Or_Pin;
                authConfigExt.extAuthSchedule[41] = AllSettings.F2authSchedule.ID_And_Finger_Or_Pin;
                authConfigExt.extAuthSchedule[42] = AllSettings.F2authSchedule.ID_And_Face_Or_Finger_Or_Pin;
                authConfigExt.extAuthSchedule[43] = AllSettings.F2authSchedule.ID_And_Face_And_Finger;
                authConfigExt.extAuthSchedule[44] = AllSettings.F2authSchedule.ID_And_Face_And_Pin;
                authConfigExt.extAuthSchedule[45] = AllSettings.F2authSchedule.ID_And_Finger_And_Face;
                authConfigExt.extAuthSchedule[46] = AllSettings.F2authSchedule.ID_And_Finger_And_Pin;
                authConfigExt.extAuthSchedule[47] = AllSettings.F2authSchedule.ID_And_Finger_Or_Face_And_Pin;
                authConfigExt.extAuthSchedule[48] = AllSettings.F2authSchedule.ID_And_Face_And_Finger_Or_Pin;
                authConfigExt.extAuthSchedule[49] = AllSettings.F2authSchedule.ID_And_Finger_And_Face_Or_Pin;

                authConfigExt.authTimeout = AllSettings.authTimeout;
                authConfigExt.faceDetectionLevel = AllSettings.faceDetectionLevel;
                authConfigExt.globalAPBFailAction = AllSettings.globalAPBFailAction;
                authConfigExt.matchTimeout = AllSettings.matchTimeout;
                authConfigExt.numOperators = AllSettings.numOperators;
                authConfigExt.useFullAccess = AllSettings.useFullAccess;
                authConfigExt.useGlobalAPB = AllSettings.useGlobalAPB;
                authConfigExt.useGroupMatching = AllSettings.useGroupMatching;
                authConfigExt.usePrivateAuth = AllSettings.usePrivateAuth;
                authConfigExt.useServerMatching = AllSettings.useServerMatching;

                // Clears the 32-byte userID of every operator entry in the class-level
                // BS2Configs.authConfig. Each operator from AllSettings is then written into
                // consecutive entries in list order.
                foreach (BS2AuthOperatorLevel op in BS2Configs.authConfig.operators)
                {
                    Array.Clear(op.userID, 0, 32);
                }
                int operatorCount = 0;
                foreach (Biostation2Operator operatorItem in AllSettings.operators)
                {
                    // The operator's user ID is written as its decimal text in ASCII. For example,
                    // 1024 becomes the four bytes of "1024", and the rest of the cleared 32 bytes
                    // stay zero. Having more operators in AllSettings than entries in the array
                    // makes the indexer throw into the catch.
                    Array.Copy(Encoding.ASCII.GetBytes(operatorItem.OperatorUserID.ToString()), 0, BS2Configs.authConfig.operators[operatorCount].userID, 0, Encoding.ASCII.GetBytes(operatorItem.OperatorUserID.ToString()).Length);
                    BS2Configs.authConfig.operators[operatorCount].level = operatorItem.OperatorLevel;
                    operatorCount++;
                }


                #endregion

                // Writes the extended auth struct that was read and modified above. A failure here
                // uses the same result code as the failed read.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_SetAuthConfigExt(GlobalVariabl.Suprema2Context, device.Id, ref authConfigExt);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.connectedDeviceNotSupportedF2authSchedule;
                    return false;
                }


                BS2FaceConfigExt BS2FaceConfigExt;
                // The extended face config follows the same read, modify and write pattern,
                // starting from the device's current values.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetFaceConfigExt(GlobalVariabl.Suprema2Context, device.Id, out BS2FaceConfigExt);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile;
                    return false;
                }

                #region New part
                BS2FaceConfigExt.auditTemperature = AllSettings.auditTemperature;
                BS2FaceConfigExt.faceCheckOrder = AllSettings.faceCheckOrder;
                BS2FaceConfigExt.maskCheckMode = AllSettings.maskCheckMode;
                BS2FaceConfigExt.maskDetectionLevel = AllSettings.maskDetectionLevel;
                BS2FaceConfigExt.thermalCheckMode = AllSettings.thermalCheckMode;
                BS2FaceConfigExt.thermalFormat = AllSettings.thermalFormat;
                BS2FaceConfigExt.thermalThresholdHigh = AllSettings.thermalThresholdHigh;
                BS2FaceConfigExt.thermalThresholdLow = AllSettings.thermalThresholdLow;
                BS2FaceConfigExt.useOverlapThermal = AllSettings.useOverlapThermal;
                BS2FaceConfigExt.useRejectSound = AllSettings.useRejectSound;
                // The boolean DynamicROI is stored as the byte 1 for true and 0 for false.
                BS2FaceConfigExt.useDynamicROI = (byte)(AllSettings.DynamicROI ? 1 : 0);
                #endregion

                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_SetFaceConfigExt(GlobalVariabl.Suprema2Context, device.Id, ref BS2FaceConfigExt);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile;
                    return false;
                }

                BS2ThermalCameraConfig BS2ThermalCameraConfig;
                // The thermal camera config also reports read and write failures with the
                // face-config result code, so that code alone does not tell which of these
                // face-related steps failed.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetThermalCameraConfig(GlobalVariabl.Suprema2Context, device.Id, out BS2ThermalCameraConfig);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile;
                    return false;
                }
                #region New PaRT
                BS2ThermalCameraConfig.compensationTemperature = AllSettings.compensationTemperature;
                BS2ThermalCameraConfig.distance = AllSettings.distance;
                BS2ThermalCameraConfig.emissionRate = AllSettings.emissionRate;
                // All four ROI members are copied from AllSettings.bS2ThermalCameraROI. Unlike the
                // face searchRange, none of them keep the device's value.
                BS2ThermalCameraConfig.roi.height = AllSettings.bS2ThermalCameraROI.height;
                BS2ThermalCameraConfig.roi.width = AllSettings.bS2ThermalCameraROI.width;
                BS2ThermalCameraConfig.roi.x = AllSettings.bS2ThermalCameraROI.x;
                BS2ThermalCameraConfig.roi.y = AllSettings.bS2ThermalCameraROI.y;
                BS2ThermalCameraConfig.useBodyCompensation = AllSettings.useBodyCompensation;
                #endregion
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_SetThermalCameraConfig(GlobalVariabl.Suprema2Context, device.Id, ref BS2ThermalCameraConfig);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_Get_F2_FaceConfig_Faile;
                    return false;
                }


                BS2FingerprintConfig BS2FingerprintConfig;
                // The fingerprint block is read and written again through its dedicated API. Only
                // checkDuplicate and lfdLevel are changed, and lfdLevel gets the same AllSettings
                // value already placed in BS2Configs.fingerprintConfig.
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_GetFingerprintConfig(GlobalVariabl.Suprema2Context, device.Id, out BS2FingerprintConfig);

                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_GetFingerprintConfig_Failed;
                    return false;
                }

                BS2FingerprintConfig.checkDuplicate = AllSettings.Finger_CheckDuplicate;
                BS2FingerprintConfig.lfdLevel = AllSettings.lfdLevel;
                BS2ErrorCode = (Suprema.BS2ErrorCode)API.BS2_SetFingerprintConfig(GlobalVariabl.Suprema2Context, device.Id, ref BS2FingerprintConfig);
                if (BS2ErrorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (UInt16)Enums.ResultCodeNumber.SetDevice_Biostar2_BS2_GetFingerprintConfig_Failed;
                    return false;
                }

                // Reached only after every read and write has returned BS_SDK_SUCCESS.
                return true;
            }
            catch (Exception ex)
            {
                // Logs the exception to the event log under the name "SetDeviceAllSettings" before
                // returning false. ResultCode keeps whatever value it had when the exception was
                // thrown.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(ApplicationLayer.ConnectionHandelingAndDTOs, "SetDeviceAllSettings", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs after the return value of the try or catch is fixed, so the device is
                // disconnected on every path, including after a failed Connect. It also overwrites
                // the shared BS2ErrorCode, so after the call that field holds the disconnect
                // result rather than the code of the failing step.
                Disconnect(device.Id, (UInt32)device.CollectMode, ref BS2ErrorCode);
            }
        }
    }
}
