/*
 * Pushes a complete settings set from a Suprema2DeviceAllSettings object to one device through the
 * BioStar 2 SDK. SetDeviceAllSettingsv2 connects, reads the device's capability flags and current
 * configuration, and for face-oriented models first writes the face settings. It then overlays the
 * caller's values onto the configuration it read and writes it back in several SetConfig calls,
 * each with a single mask value. If the fingerprint template format changed, it also records that
 * in the database. The instance fields BS2ErrorCode, BS2SimpleDeviceInfo, BS2Configs and
 * BS2FaceConfig carry state between steps, so this method should not run concurrently with others
 * on the same instance.
 */
using System;
using System.Diagnostics;
using System.Text;
using Suprema;
using AccessControlViewModel;
using System.Data;
using System.Threading;
using AccessControlEnums;
using PersianUtils;
using AccessControlCommon;
using DAL;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        public bool SetDeviceAllSettingsv2(UInt32 DevID, string IP, ushort Port, UInt32 ConType, Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {
            try
            {

                // The timeout is passed by reference, so Connect can change this local. A failed
                // connect returns false with ResultCode 392, and the finally block still calls
                // Disconnect.
                uint connectionTiemout = 500;
                if (!Connect(DevID, IP, Port, ConType, ref connectionTiemout, ref BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                // BS2SimpleDeviceInfo is an instance field. Its capability flags (fingerSupported,
                // cardSupported, tnaSupported, wiegandSupported, wlanSupported) decide further
                // down which sections are filled and which SetConfig calls are made.
                BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, DevID, out BS2SimpleDeviceInfo);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 388;
                    return false;
                }
                // BS2Configs starts fresh each call. The configMask chosen here from the device
                // type travels into BS2_GetConfig below, so FaceStation, FaceStation_V2 and
                // FaceStation_2 read with their own fixed masks and every other type reads with
                // all bits set.
                BS2Configs = new BS2Configs();
                if (AllSettings.type == Enums.DeviceType.FaceStation_V2 || AllSettings.type == Enums.DeviceType.FaceStation)
                    BS2Configs.configMask = 0x2014EF;
                else if (AllSettings.type == Enums.DeviceType.FaceStation_2)
                    BS2Configs.configMask = 0x20156F;
                else
                    BS2Configs.configMask = UInt32.MaxValue;

                // Only FaceStation_2 and BioStation_A2 get a face-config read-modify-write, and
                // only these two types skip the fingerprint section later. The face security level
                // reuses securityLevel_Finger. Get and set failures return 556 and 557.
                if (AllSettings.type == Enums.DeviceType.FaceStation_2 || AllSettings.type == Enums.DeviceType.BioStation_A2)
                {
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFaceConfig(GlobalVariabl.Suprema2Context, DevID, out BS2FaceConfig);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 556;
                        return false;
                    }
                    // These byte casts keep only the low 8 bits of each setting, so any value
                    // above 255 wraps without an error.
                    BS2FaceConfig.detectSensitivity = (byte)AllSettings.MotionSensor;
                    BS2FaceConfig.securityLevel = AllSettings.securityLevel_Finger;
                    BS2FaceConfig.lightCondition = ((byte)AllSettings.Brightness);
                    BS2FaceConfig.enrollTimeout = (byte)AllSettings.EnrollTimeOut;
                    // The 10 ms pause sits between the face-config read and write. If that write
                    // fails, nothing else in this method has been sent to the device yet.
                    System.Threading.Thread.Sleep(10);
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_SetFaceConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2FaceConfig);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 557;
                        return false;
                    }
                }
                // The later steps change only some fields of the configuration read here.
                // Everything left untouched goes back to the device exactly as it was read.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 388;
                    return false;
                }


                //***** SystemConfig *****
                BS2Configs.systemConfig.deviceLocked = (byte)(AllSettings.deviceLocked == 0 ? 0 : 1);
                // Flag-style settings are normalised with "== 0 ? 0 : 1", so any non-zero input,
                // for example 5, is stored as 1.
                BS2Configs.systemConfig.useInterphone = (byte)(AllSettings.useInterphone == 0 ? 0 : 1);
                BS2Configs.systemConfig.useUSBConnection = (byte)(AllSettings.useUSBConnection == 0 ? 0 : 1);


                //***** IPConfig *****
                BS2Configs.ipConfig.serverAddr = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.serverIP), 0, BS2Configs.ipConfig.serverAddr, 0, Encoding.ASCII.GetBytes(AllSettings.serverIP).Length);
                BS2Configs.ipConfig.ipAddress = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.IP), 0, BS2Configs.ipConfig.ipAddress, 0, Encoding.ASCII.GetBytes(AllSettings.IP).Length);
                BS2Configs.ipConfig.connectionMode = AllSettings.connectionMode;
                BS2Configs.ipConfig.serverPort = AllSettings.ServerPort;
                BS2Configs.ipConfig.useDHCP = (byte)(AllSettings.useDHCP == 0 ? 0 : 1); ;
                BS2Configs.ipConfig.subnetMask = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.subNet), 0, BS2Configs.ipConfig.subnetMask, 0, Encoding.ASCII.GetBytes(AllSettings.subNet).Length);
                BS2Configs.ipConfig.gateway = new byte[16];
                Array.Copy(Encoding.ASCII.GetBytes(AllSettings.gateWay), 0, BS2Configs.ipConfig.gateway, 0, Encoding.ASCII.GetBytes(AllSettings.gateWay).Length);
                BS2Configs.ipConfig.mtuSize = AllSettings.mtuSize;
                BS2Configs.ipConfig.baseband = AllSettings.baseband;

                //***** FingerprintConfig *****
                bool flag = false;
                // The same condition appears again before the fingerprint SetConfig, so the
                // section is only filled when it will also be written.
                if (this.BS2SimpleDeviceInfo.fingerSupported == 1 && AllSettings.type != Enums.DeviceType.FaceStation_2 && AllSettings.type != Enums.DeviceType.BioStation_A2)
                {
                    // A changed template format first deletes all users on the device and then
                    // sets flag, which makes the method record the new format in the database at
                    // the end. The ResultCode that DeleteAllUsers may set is not checked here.
                    if (BS2Configs.fingerprintConfig.templateFormat != AllSettings.templateFormat)
                    {
                        DeleteAllUsers(DevID, ref ResultCode);
                        BS2Configs.fingerprintConfig.templateFormat = AllSettings.templateFormat;
                        flag = true;
                    }
                    BS2Configs.fingerprintConfig.advancedEnrollment = (byte)(AllSettings.advancedEnrollment == 0 ? 0 : 1);
                    BS2Configs.fingerprintConfig.fastMode = AllSettings.fastMode;
                    BS2Configs.fingerprintConfig.scanTimeout = AllSettings.scanTimeout;
                    BS2Configs.fingerprintConfig.securityLevel = AllSettings.securityLevel_Finger;
                    BS2Configs.fingerprintConfig.sensitivity = AllSettings.sensitivity;
                    BS2Configs.fingerprintConfig.showImage = AllSettings.showImage;
                    BS2Configs.fingerprintConfig.sensorMode = AllSettings.sensorMode;
                    BS2Configs.fingerprintConfig.successiveScan = (byte)(AllSettings.successiveScan == 0 ? 0 : 1);
                    BS2Configs.fingerprintConfig.lfdLevel = AllSettings.lfdLevel;

                }

                //***** CardConfig *****
                if (this.BS2SimpleDeviceInfo.cardSupported == 1)
                {
                    // Card fields are copied only when the device reports card support. That
                    // matches the guarded card SetConfig further down.
                    BS2Configs.cardConfig.byteOrder = AllSettings.ByteOrder;
                    BS2Configs.cardConfig.useWiegandFormat = AllSettings.useWiegandFormat;
                }

                //***** DisplayConfig *****
                BS2Configs.displayConfig.background = AllSettings.background;
                // Display settings are copied for every device type, and the 0x400 SetConfig below
                // runs without any capability check.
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
                BS2Configs.displayConfig.useVoice = (byte)(AllSettings.useVoice == 0 ? 0 : 1);
                BS2Configs.displayConfig.volume = AllSettings.volume;

                //***** TNAConfig *****
                if (this.BS2SimpleDeviceInfo.tnaSupported == 1)
                {
                    // The label area holds 16 keys of 48 bytes each and is cleared first, so a
                    // null KeyLabel leaves its slot all zero. Key i is written at offset i*48, so
                    // key 3 starts at byte 144. AllSettings.TNA must have at least 16 entries, or
                    // the indexer throws into the catch.
                    Array.Clear(this.BS2Configs.tnaConfig.tnaExtInfo.tnaLabel, 0, 16 * 48);
                    for (int i = 0; i < 16; i++)
                    {
                        if (AllSettings.TNA[i].KeyLabel != null)
                        {
                            Array.Copy(Encoding.UTF8.GetBytes(AllSettings.TNA[i].KeyLabel), 0, BS2Configs.tnaConfig.tnaExtInfo.tnaLabel, i * 48, Encoding.UTF8.GetBytes(AllSettings.TNA[i].KeyLabel).Length);
                        }
                        // Each key's schedule is copied even when its label is null.
                        BS2Configs.tnaConfig.tnaInfo.tnaSchedule[i] = AllSettings.TNA[i].Schadule;
                    }
                    BS2Configs.tnaConfig.tnaInfo.tnaKey = AllSettings.TNAkey;
                    BS2Configs.tnaConfig.tnaInfo.tnaMode = AllSettings.TNAmode;
                    BS2Configs.tnaConfig.tnaInfo.tnaRequired = AllSettings.TNArequired;
                }

                //***** AuthConfig *****
                Array.Clear(this.BS2Configs.authConfig.authSchedule, 0, 11);
                BS2Configs.authConfig.authSchedule[0] = AllSettings.authSchedule.FingerOnly;
                BS2Configs.authConfig.authSchedule[1] = AllSettings.authSchedule.FINGER_And_Pin;
                BS2Configs.authConfig.authSchedule[2] = AllSettings.authSchedule.CardOnly;
                BS2Configs.authConfig.authSchedule[3] = AllSettings.authSchedule.Card_And_Finger;
                BS2Configs.authConfig.authSchedule[4] = AllSettings.authSchedule.Card_And_Pin;
                BS2Configs.authConfig.authSchedule[5] = AllSettings.authSchedule.Card_And_Finger_Or_Pin;
                BS2Configs.authConfig.authSchedule[6] = AllSettings.authSchedule.Card_And_Finger_And_Pin;
                BS2Configs.authConfig.authSchedule[7] = AllSettings.authSchedule.ID_And_Finger;
                BS2Configs.authConfig.authSchedule[8] = AllSettings.authSchedule.ID_And_Pin;
                BS2Configs.authConfig.authSchedule[9] = AllSettings.authSchedule.ID_And_Finger_Or_Pin;
                BS2Configs.authConfig.authSchedule[10] = AllSettings.authSchedule.ID_And_Finger_And_Pin;
                BS2Configs.authConfig.authTimeout = AllSettings.authTimeout;
                BS2Configs.authConfig.matchTimeout = AllSettings.matchTimeout;
                BS2Configs.authConfig.numOperators = AllSettings.numOperators;
                // Every operator's userID buffer is cleared to 32 zero bytes before the list is
                // rewritten. This stops a shorter new ID from keeping trailing bytes of an older
                // one.
                foreach (var User in BS2Configs.authConfig.operators)
                    Array.Clear(User.userID, 0, 32);
                // QQ is the next operator slot. Each operator's numeric ID is written as ASCII
                // decimal text, so 1234 becomes four bytes. Having more operators than the device
                // array holds throws into the catch. numOperators is taken from AllSettings as
                // given and is not derived from this count.
                int QQ = 0;
                foreach (var info in AllSettings.operators)
                {
                    Array.Copy(Encoding.ASCII.GetBytes(info.OperatorUserID.ToString()), 0, BS2Configs.authConfig.operators[QQ].userID, 0, Encoding.ASCII.GetBytes(info.OperatorUserID.ToString()).Length);
                    BS2Configs.authConfig.operators[QQ].level = info.OperatorLevel;
                    QQ++;
                }
                BS2Configs.authConfig.faceDetectionLevel = AllSettings.faceDetectionLevel;
                BS2Configs.authConfig.usePrivateAuth = AllSettings.usePrivateAuth;

                // From here on configMask is set to one value before each BS2_SetConfig. Each call
                // writes only the sections selected by that mask from the same BS2Configs.
                BS2Configs.configMask = 0;

                // Writes run in a fixed order: card, TNA, two Wiegand masks, fingerprint, then
                // 0x400, WLAN, 0x20 and 0x4. The first failure returns 409, and the sections
                // already written stay applied on the device.
                if (BS2SimpleDeviceInfo.cardSupported == 1)
                {
                    BS2Configs.configMask = 0x40;
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 409;
                        return false;
                    }
                }


                // This reset has no effect on later writes, because every following SetConfig
                // assigns its own mask before the call.
                BS2Configs.configMask = 0;
                if (BS2SimpleDeviceInfo.tnaSupported == 1)
                {
                    BS2Configs.configMask = 0x200000;
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 409;
                        return false;
                    }
                }

                // Wiegand-capable devices get two separate writes with different masks. Either one
                // failing returns 409.
                if (BS2SimpleDeviceInfo.wiegandSupported == 1)
                {
                    BS2Configs.configMask = 0x2000;
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 409;
                        return false;
                    }

                    BS2Configs.configMask = 0x100000;
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 409;
                        return false;
                    }
                }
                // The same capability check as the fingerprint-filling block above. For
                // FaceStation_2 and BioStation_A2 the fingerprint fields are never written.
                if (BS2SimpleDeviceInfo.fingerSupported == 1 && AllSettings.type != Enums.DeviceType.FaceStation_2 && AllSettings.type != Enums.DeviceType.BioStation_A2)
                {
                    BS2Configs.configMask = 0x80;
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 409;
                        return false;
                    }
                }

                BS2Configs.configMask = 0x400;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 409;
                    return false;
                }

                // The WLAN write happens only when the device reports wlanSupported, while the
                // 0x20 and 0x4 writes after it run for every device.
                if (BS2SimpleDeviceInfo.wlanSupported == 1)
                {
                    BS2Configs.configMask = 0x10;
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                    if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 409;
                        return false;
                    }
                }

                BS2Configs.configMask = 0x20;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);

                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 409;
                    return false;
                }

                BS2Configs.configMask = 0x4;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 409;
                    return false;
                }

                // The database write happens only after every device write has succeeded. Template
                // formats 0, 1 and 2 map to 0x02, 0x10 and 0x04, and any other format passes 0.
                if (flag)
                {
                    int templateType = 0;
                    if (AllSettings.templateFormat == 0)
                        templateType = 0x02;
                    if (AllSettings.templateFormat == 1)
                        templateType = 0x10;
                    if (AllSettings.templateFormat == 2)
                        templateType = 0x04;
                    DAL.SQLUpdatee db = new DAL.SQLUpdatee();
                    // A failed database update returns 409, the same code as a failed SetConfig,
                    // even though the device already holds the new settings.
                    if (!db.SetDeviceTemplateOperationIntoDB(DevID, templateType, true))
                    {
                        ResultCode = 409;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Exceptions are logged to the event log and reported as false. ResultCode is not
                // assigned here, so it keeps whatever value it held before the exception.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.SupremaSDK, "SetDeviceAllSettings", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Disconnect runs on every exit path, including early returns and the connect
                // failure at the top. It uses the BS2ErrorCode field, which can overwrite the
                // error code left by the step that failed.
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }
    }
}
