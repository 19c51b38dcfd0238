/*
 * Reads a Suprema BioStar 2 device's configuration into one settings object and keeps the local
 * database in line with what the device reports. The method disconnects and reconnects, then reads
 * in order: the face config (face models only), the main config block, the device info and the
 * device clock. It copies each section into the settings object, gated by the device's support
 * flags. Along the way it records template operations and card type in the database. If the card
 * byte order or Wiegand format differs from what the model implies, it writes corrected settings
 * back and reconnects. It finishes with the access control settings.
 */
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using DAL;
using EncryptionLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        /// <summary>
        /// Returns true only when every read, database update and corrective write succeeds;
        /// otherwise it sets ResultCode and returns false. ResultCode is left unchanged when an
        /// exception is caught. AllSettings is both input and output: its incoming type chooses the
        /// config mask and the face-config read before the device's own type replaces it.
        /// BS2Configs, BS2SimpleDeviceInfo, BS2ErrorCode, AllTNA, TNA and Operator are instance
        /// fields, so every call on one instance writes to the same state.
        /// </summary>
        public bool GetDeviceAllSettingsV2(Device_DB device, ref Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {
            try
            {
                // The method starts from a fresh session: it drops any open connection, pauses 200
                // ms, then connects with a 500 timeout passed by reference.
                Disconnect(device.Id, (uint)device.CollectMode, ref BS2ErrorCode);
                Thread.Sleep(200);
                uint timeout = (uint)(500);
                if (!(Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode, ref timeout, ref BS2ErrorCode)))
                {
                    ResultCode = (ushort)ResultCodesEnums.BIOSTAR2SDK_CONNECT_TO_DEVICE_FAILED;
                    return (false);
                }
                AllSettings.ID = device.Id;
                BS2Configs = new BS2Configs();
                // The type tested here is the value the caller supplied, because the device's own
                // type is only copied in further down. SFC/SFR and OFC/OFR each get their own
                // fixed mask, and every other type asks for all sections with UInt32.MaxValue.
                if ((AllSettings.type == Enums.DeviceType.SFC) | (AllSettings.type == Enums.DeviceType.SFR))
                {
                    BS2Configs.configMask = 2102511;
                }
                else
                    if ((AllSettings.type == Enums.DeviceType.OFC) | (AllSettings.type == Enums.DeviceType.OFR))
                {
                    BS2Configs.configMask = 2102639;
                }
                else
                {
                    BS2Configs.configMask = UInt32.MaxValue;
                }
                // Face settings come from a separate call, made only for OFC, OFR and FL. For FL
                // devices that report fingerprint support, securityLevel_Finger is later
                // overwritten by the fingerprint config value.
                if ((AllSettings.type == Enums.DeviceType.OFC) | (AllSettings.type == Enums.DeviceType.OFR) | (AllSettings.type == Enums.DeviceType.FL))
                {
                    BS2FaceConfig faceConfig;
                    BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFaceConfig(GlobalVariabl.Suprema2Context, device.Id, out faceConfig);
                    if (!(BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS))
                    {
                        ResultCode = (ushort)ResultCodesEnums.BIOSTAR2SDK_GETFACECONFIG_FAILED;
                        return (false);
                    }
                    AllSettings.securityLevel_Finger = faceConfig.securityLevel;
                    AllSettings.MotionSensor = (int)faceConfig.detectSensitivity;
                    AllSettings.Brightness = (int)faceConfig.lightCondition;
                    AllSettings.EnrollTimeOut = (int)faceConfig.enrollTimeout;
                }
                // Fills BS2Configs with the sections chosen by configMask. Every later copy from
                // BS2Configs depends on this call succeeding.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetConfig(GlobalVariabl.Suprema2Context, device.Id, ref BS2Configs);
                if (!(BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS))
                {
                    ResultCode = (ushort)ResultCodesEnums.BIOSTAR2SDK_GET_ALLCONFIG_FROM_DEVICE_FAILED;
                    return (false);
                }
                BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                // A failed device-info read reports the same result code as a failed config read,
                // so the two cannot be told apart by ResultCode.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, device.Id, out BS2SimpleDeviceInfo);
                if (!(BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS))
                {
                    ResultCode = (ushort)ResultCodesEnums.BIOSTAR2SDK_GET_ALLCONFIG_FROM_DEVICE_FAILED;
                    return (false);
                }

                AllSettings.cardSupported = BS2SimpleDeviceInfo.cardSupported;
                AllSettings.connectionMode = BS2SimpleDeviceInfo.connectionMode;
                AllSettings.faceSupported = BS2SimpleDeviceInfo.faceSupported;
                AllSettings.fingerSupported = BS2SimpleDeviceInfo.fingerSupported;
                // The packed IPv4 value is split into bytes in machine order. On a little-endian
                // host, 0x0100A8C0 gives bytes C0 A8 00 01, which prints as 192.168.0.1.
                AllSettings.ipv4Address = (new IPAddress(BitConverter.GetBytes(BS2SimpleDeviceInfo.ipv4Address))).ToString().TrimEnd('\0');
                AllSettings.maxNumOfUser = BS2SimpleDeviceInfo.maxNumOfUser;
                AllSettings.pinSupported = BS2SimpleDeviceInfo.pinSupported;
                AllSettings.Port = BS2SimpleDeviceInfo.port;
                AllSettings.tnaSupported = BS2SimpleDeviceInfo.tnaSupported;
                AllSettings.triggerActionSupported = BS2SimpleDeviceInfo.triggerActionSupported;
                // The SDK device type is shifted by 20 to land in the local enum; an SDK type of 5
                // becomes enum value 25.
                AllSettings.type = (Enums.DeviceType)Convert.ToInt32(BS2SimpleDeviceInfo.type) + 20;
                AllSettings.userNameSupported = BS2SimpleDeviceInfo.userNameSupported;
                AllSettings.userPhotoSupported = BS2SimpleDeviceInfo.userPhotoSupported;
                AllSettings.wiegandSupported = BS2SimpleDeviceInfo.wiegandSupported;
                AllSettings.wlanSupported = BS2SimpleDeviceInfo.wlanSupported;


                // The same +20 shift is used on the raw byte. IsUSBsupported is only ever set here
                // to false; in the other branch it keeps whatever value the caller passed.
                if (((byte)BS2SimpleDeviceInfo.type + 20) == (byte)Enums.DeviceType.BG | ((byte)BS2SimpleDeviceInfo.type + 20) == (byte)Enums.DeviceType.OFC | ((byte)BS2SimpleDeviceInfo.type + 20) == (byte)Enums.DeviceType.OFR)
                {
                    AllSettings.IsUSBsupported = false;
                    AllSettings.IsLFDsupported = false;
                }
                else
                {
                    AllSettings.IsLFDsupported = true;
                }


                uint deviceTimeStamp;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceTime(GlobalVariabl.Suprema2Context, device.Id, out deviceTimeStamp);
                if (!(BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS))
                {
                    ResultCode = (ushort)ResultCodesEnums.BIOSTAR2SDK_GET_DEVIE_TIME_FAILED;
                    return (false);
                }
                // The configured timezone offset is added to the device's raw clock before it is
                // converted to a DateTime. If the sum exceeds int.MaxValue, Convert.ToInt32
                // throws, and the catch block then returns false.
                deviceTimeStamp = Convert.ToUInt32(deviceTimeStamp + BS2Configs.systemConfig.timezone);
                System.DateTime dt = new System.DateTime();
                DateAndTimeFunctions DateAndTimeFunctions = new DateAndTimeFunctions();
                DateAndTimeFunctions.ConvertSupremaToLocalTime(Convert.ToInt32(deviceTimeStamp), ref dt);

                AllSettings.DateTime = dt;

                AllSettings.deviceLocked = BS2Configs.systemConfig.deviceLocked;
                // Both serverSync and syncTime are taken from the same syncTime field.
                AllSettings.serverSync = BS2Configs.systemConfig.syncTime;
                AllSettings.syncTime = BS2Configs.systemConfig.syncTime;
                AllSettings.timezone = BS2Configs.systemConfig.timezone;
                AllSettings.useInterphone = BS2Configs.systemConfig.useInterphone;
                AllSettings.useUSBConnection = BS2Configs.systemConfig.useUSBConnection;


                // This replaces the connectionMode copied from the device info above, so the IP
                // config value is the one that stays.
                AllSettings.connectionMode = BS2Configs.ipConfig.connectionMode;
                // The IP config holds addresses as ASCII text padded with null bytes, so the
                // trailing nulls are trimmed.
                AllSettings.serverIP = Encoding.ASCII.GetString(BS2Configs.ipConfig.serverAddr).TrimEnd('\0');
                AllSettings.ServerPort = BS2Configs.ipConfig.serverPort;
                AllSettings.subNet = Encoding.ASCII.GetString(BS2Configs.ipConfig.subnetMask).TrimEnd('\0');
                AllSettings.gateWay = Encoding.ASCII.GetString(BS2Configs.ipConfig.gateway).TrimEnd('\0');
                AllSettings.IP = Encoding.ASCII.GetString(BS2Configs.ipConfig.ipAddress).TrimEnd('\0');
                AllSettings.mtuSize = BS2Configs.ipConfig.mtuSize;
                AllSettings.useDHCP = BS2Configs.ipConfig.useDHCP;
                AllSettings.baseband = BS2Configs.ipConfig.baseband;

                // T&A keys are built only for devices that report T&A support; otherwise
                // AllSettings.TNA keeps its incoming value.
                if (BS2SimpleDeviceInfo.tnaSupported == 1)
                {
                    AllTNA = new List<Biostation2TNAkeyInfo>();
                    // There are 16 keys, each with a 48-byte UTF-8 label slot. For i = 2, the
                    // label comes from bytes 96 to 143 and KeyID is 3, because IDs are 1-based.
                    // Null characters are trimmed from both ends.
                    for (int i = 0; i < 16; i++)
                    {
                        TNA = new Biostation2TNAkeyInfo()
                        {
                            KeyID = (i + 1),
                            KeyName = ((Biostation2TNAkeys)i).ToString(),
                            KeyLabel = System.Text.Encoding.UTF8.GetString(BS2Configs.tnaConfig.tnaExtInfo.tnaLabel, i * 48, 48).Trim((char)0x0),
                            Schadule = 1,

                        };
                        AllTNA.Add(TNA);
                    }
                    AllSettings.TNA = AllTNA;
                    AllSettings.TNAkey = BS2Configs.tnaConfig.tnaInfo.tnaKey;
                    AllSettings.TNAmode = BS2Configs.tnaConfig.tnaInfo.tnaMode;
                    AllSettings.TNArequired = BS2Configs.tnaConfig.tnaInfo.tnaRequired;
                }

                // Fingerprint settings are copied only when the device reports finger support and
                // is not OFC or OFR.
                if ((BS2SimpleDeviceInfo.fingerSupported == 1) && (AllSettings.type != Enums.DeviceType.OFC) && (AllSettings.type != Enums.DeviceType.OFR))
                {


                    AllSettings.advancedEnrollment = BS2Configs.fingerprintConfig.advancedEnrollment;
                    AllSettings.fastMode = BS2Configs.fingerprintConfig.fastMode;
                    AllSettings.scanTimeout = BS2Configs.fingerprintConfig.scanTimeout;
                    AllSettings.securityLevel_Finger = BS2Configs.fingerprintConfig.securityLevel;
                    AllSettings.sensitivity = BS2Configs.fingerprintConfig.sensitivity;
                    AllSettings.showImage = BS2Configs.fingerprintConfig.showImage;
                    AllSettings.sensorMode = BS2Configs.fingerprintConfig.sensorMode;
                    AllSettings.successiveScan = BS2Configs.fingerprintConfig.successiveScan;
                    AllSettings.templateFormat = BS2Configs.fingerprintConfig.templateFormat;

                    AllSettings.lfdLevel = BS2Configs.fingerprintConfig.lfdLevel;
                    // The device's template format is mapped to a code stored in the database: 0
                    // gives 2, 1 gives 16, 2 gives 4, and any other value gives 1024. If the
                    // database update fails, the method stops and returns false.
                    switch (BS2Configs.fingerprintConfig.templateFormat)
                    {
                        case 0:
                            SQLUpdatee fh_to_fs = new SQLUpdatee();
                            if (!(fh_to_fs.SetDeviceTemplateOperationIntoDB(device.Id, 2, true)))
                            {
                                ResultCode = (ushort)ResultCodesEnums.COULDNT_UPDATE_FINGERPRINT_TEMPLATE_TYPE;
                                return (false);
                            }
                            break;
                        case 1:
                            SQLUpdatee fh_to_isov20 = new SQLUpdatee();
                            if (!(fh_to_isov20.SetDeviceTemplateOperationIntoDB(device.Id, 16, true)))
                            {
                                ResultCode = (ushort)ResultCodesEnums.COULDNT_UPDATE_FINGERPRINT_TEMPLATE_TYPE;
                                return (false);
                            }

                            break;
                        case 2:
                            SQLUpdatee fh_to_org = new SQLUpdatee();
                            if (!(fh_to_org.SetDeviceTemplateOperationIntoDB(device.Id, 4, true)))
                            {
                                ResultCode = (ushort)ResultCodesEnums.COULDNT_UPDATE_FINGERPRINT_TEMPLATE_TYPE;
                                return (false);
                            }
                            break;
                        default:
                            SQLUpdatee fh_to_ANSI = new SQLUpdatee();
                            if (!(fh_to_ANSI.SetDeviceTemplateOperationIntoDB(device.Id, 1024, true)))
                            {
                                ResultCode = (ushort)ResultCodesEnums.COULDNT_UPDATE_FINGERPRINT_TEMPLATE_TYPE;
                                return (false);
                            }
                            break;
                    }
                }

                // Face-capable devices also record code 131072. A failure here reports the
                // fingerprint-template result code.
                if (BS2SimpleDeviceInfo.faceSupported == 1)
                {
                    SQLUpdatee fh_to_ANSI = new SQLUpdatee();
                    if (!(fh_to_ANSI.SetDeviceTemplateOperationIntoDB(device.Id, 131072, true)))
                    {
                        ResultCode = (ushort)ResultCodesEnums.COULDNT_UPDATE_FINGERPRINT_TEMPLATE_TYPE;
                        return (false);
                    }
                }

                if (BS2SimpleDeviceInfo.cardSupported == 1)
                {
                    // OFR devices are skipped, so their ByteOrder and useWiegandFormat keep their
                    // incoming values.
                    if (!(AllSettings.type == Enums.DeviceType.OFR))
                    {
                        AllSettings.ByteOrder = BS2Configs.cardConfig.byteOrder;
                        AllSettings.useWiegandFormat = BS2Configs.cardConfig.useWiegandFormat;
                    }
                }

                if (BS2SimpleDeviceInfo.wlanSupported == 1)
                {
                    // The ESSID is null-padded ASCII. The encryption and auth type bytes are cast
                    // through int into the local enums, with no range check.
                    AllSettings.Wlan_essid = Encoding.ASCII.GetString(BS2Configs.wlanConfig.essid).TrimEnd('\0');
                    AllSettings.Wlan_encryptionType = (Wlan_encryptionType)(int)BS2Configs.wlanConfig.encryptionType;
                    AllSettings.Wlan_authType = (Wlan_authType)(int)BS2Configs.wlanConfig.authType;
                    AllSettings.Wlan_Enabled = BS2Configs.wlanConfig.enabled;
                }


                // Each version is built as "major.minor.ext", for example 1.4.2, and the same is
                // done for the firmware and kernel below.
                AllSettings.BoardVer = BS2Configs.factoryConfig.boardVer.major.ToString() + "." + BS2Configs.factoryConfig.boardVer.minor.ToString() + "." + BS2Configs.factoryConfig.boardVer.ext.ToString();
                AllSettings.FWver = BS2Configs.factoryConfig.firmwareVer.major.ToString() + "." + BS2Configs.factoryConfig.firmwareVer.minor.ToString() + "." + BS2Configs.factoryConfig.firmwareVer.ext.ToString();
                AllSettings.Kernel = BS2Configs.factoryConfig.kernelVer.major.ToString() + "." + BS2Configs.factoryConfig.kernelVer.minor.ToString() + "." + BS2Configs.factoryConfig.kernelVer.ext.ToString();
                AllSettings.Name = Encoding.ASCII.GetString(BS2Configs.factoryConfig.modelName).TrimEnd('\0');
                // BitConverter.ToString formats the MAC as hyphen-separated hex pairs, such as
                // AA-BB-CC-DD-EE-FF.
                AllSettings.MAC = BitConverter.ToString(BS2Configs.factoryConfig.macAddr);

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


                // Entries 0 to 10 of the schedule array are mapped by position to the named auth
                // modes, so the order of this mapping must match the device's array order.
                AllSettings.authSchedule = new Biostation2AuthMode()
                {
                    FingerOnly = BS2Configs.authConfig.authSchedule[0],
                    FINGER_And_Pin = BS2Configs.authConfig.authSchedule[1],
                    CardOnly = BS2Configs.authConfig.authSchedule[2],
                    Card_And_Finger = BS2Configs.authConfig.authSchedule[3],
                    Card_And_Pin = BS2Configs.authConfig.authSchedule[4],
                    Card_And_Finger_Or_Pin = BS2Configs.authConfig.authSchedule[5],
                    Card_And_Finger_And_Pin = BS2Configs.authConfig.authSchedule[6],
                    ID_And_Finger = BS2Configs.authConfig.authSchedule[7],
                    ID_And_Pin = BS2Configs.authConfig.authSchedule[8],
                    ID_And_Finger_Or_Pin = BS2Configs.authConfig.authSchedule[9],
                    ID_And_Finger_And_Pin = BS2Configs.authConfig.authSchedule[10],
                };

                AllSettings.authTimeout = BS2Configs.authConfig.authTimeout;
                AllSettings.matchTimeout = BS2Configs.authConfig.matchTimeout;
                AllSettings.numOperators = BS2Configs.authConfig.numOperators;
                AllSettings.operators = new List<Biostation2Operator>();

                // Operators are kept only when their user ID text is non-empty and parses to a
                // non-zero number. Text that is not numeric throws a FormatException, which the
                // catch block turns into a false result.
                foreach (var item in BS2Configs.authConfig.operators)
                {
                    if ((Encoding.ASCII.GetString(item.userID).TrimEnd('\0')) != "")
                    {
                        if (Convert.ToUInt64(Encoding.ASCII.GetString(item.userID).TrimEnd('\0')) != 0)
                        {
                            Operator = new Biostation2Operator()
                            {
                                OperatorUserID = Convert.ToUInt64(Encoding.ASCII.GetString(item.userID).TrimEnd('\0')),
                                OperatorLevel = item.level
                            };
                            AllSettings.operators.Add(Operator);
                        }
                    }
                }

                AllSettings.faceDetectionLevel = BS2Configs.authConfig.faceDetectionLevel;
                AllSettings.useFullAccess = BS2Configs.authConfig.useFullAccess;
                AllSettings.usePrivateAuth = BS2Configs.authConfig.usePrivateAuth;
                AllSettings.useServerMatching = BS2Configs.authConfig.useServerMatching;

                // The Wiegand fields are copied only for devices that report Wiegand support;
                // otherwise they keep their incoming values.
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



                byte card, byteorder, formatid;
                // The card values start at 10 and are then filled by the model lookup from the
                // device's type and model name.
                card = byteorder = formatid = 10;
                Enums.CardType cardtype = 0;
                SomeUsefullFunctions.GetDeviceCardTypeFromDeviceModel(AllSettings.type, AllSettings.Name, ref cardtype, ref card, ref byteorder, ref formatid);
                // When the card type implied by the model differs from the stored one, the
                // database record is updated, except for OFC devices. A failed update stops the
                // method.
                if (device.CardType != cardtype)
                {
                    DeviceDBSettingsField field = new DeviceDBSettingsField() { CardType = cardtype, CardType_Flag = true };
                    if (AllSettings.type != Enums.DeviceType.OFC)
                    {
                        SQLUpdatee sql = new SQLUpdatee();
                        if (!(sql.UpdateDeviceSettingsFieldWhereID(AllSettings.ID, field, true)))
                        {
                            ResultCode = (ushort)ResultCodesEnums.SQL_DB_UPDATE_FAILED;
                            return (false);
                        }
                    }
                }

                // OFC and OFR devices are always reported as having no fingerprint support,
                // whatever the device info said.
                if (AllSettings.type == Enums.DeviceType.OFC || AllSettings.type == Enums.DeviceType.OFR)
                {
                    AllSettings.fingerSupported = 0;
                }


                // If the card byte order or Wiegand format read from the device differs from what
                // the model lookup expects, the expected values are written back to the device.
                // OFC and OFR devices are excluded.
                if (((AllSettings.ByteOrder != byteorder) || (AllSettings.useWiegandFormat != formatid)) && AllSettings.type != Enums.DeviceType.OFC && AllSettings.type != Enums.DeviceType.OFR)
                {
                    if (AllSettings.type != Enums.DeviceType.OFC)
                    {
                        AllSettings.ByteOrder = byteorder;
                        AllSettings.useWiegandFormat = formatid;

                        // This writes the whole settings object, including the corrected card
                        // fields. Any failure is reported under a single result code, replacing
                        // whatever code the write set.
                        if (!(SetDeviceAllSettingsv2(device.Id, device.Ip, device.Port, (uint)device.CollectMode, AllSettings, ref ResultCode)))
                        {
                            ResultCode = (ushort)ResultCodesEnums.BIOSTAR2SDK_SET_ALLSETTINGS_TO_DEVICE_FAILED;
                            return (false);
                        }
                        // The corrective write disconnects when it ends, so the device is connected again for the reads below.
                        Connect(device.Id, device.Ip, device.Port, (uint)device.CollectMode, ref timeout, ref BS2ErrorCode);
                    }
                }


                // Access control settings are added to the same object last. On failure, the
                // result code from this call is replaced by the access-control code.
                if (!(GetAccessControlSettings(ref AllSettings, ref ResultCode)))
                {
                    ResultCode = (ushort)ResultCodesEnums.COULD_NOT_GET_ACCESS_CONTROL_SETTINGS;
                    return (false);
                }
                return (true);
            }
            catch (Exception ex)
            {
                // Exceptions are logged to the event log and reported as false, without setting
                // ResultCode.
                ApplicationLog.CreateLogInEventViwer(GlobalVariabl.EventLogSource, "GetDeviceAllSettings", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return (false);
            }
            finally
            {
                // This runs on every path, including the early returns, so the device is always
                // disconnected when the method ends.
                Disconnect(device.Id, (uint)device.CollectMode, ref BS2ErrorCode);
            }

        }
    }
}
