/*
 * Finds Suprema BioStar2 devices and reads or writes their clock, time zone, background image and
 * on-screen notice through the native SDK wrapped by API, passing the shared
 * GlobalVariabl.Suprema2Context on each call. Most per-device methods follow one pattern: ping the
 * IP (only some do this), Connect, read or change a setting, put a module error code in ResultCode
 * and return false at the first failure, then Disconnect in finally. The two search methods
 * instead connect, query and disconnect each device inside their own loops. SDK results and
 * several config structs are kept in instance fields, so calls on one instance rely on not
 * overlapping. Exceptions are logged to the event viewer and become a false return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using DAL;

namespace Suprema
{
    /// <summary>
    /// Contains all common methods for working with Suprema BioStarr2 Devices
    /// </summary>
    public partial class Biostar2SDKCommonMethods
    {

        #region Variables

        /// <summary>
        /// Result of the latest SDK call. Each method writes it and checks it right after the call,
        /// and it is passed by ref into Connect and Disconnect, so its value is only meaningful
        /// straight after the call that set it.
        /// </summary>
        BS2ErrorCode BS2ErrorCode;
        private const int USER_PAGE_SIZE = 100;
        BS2FactoryConfig BS2FactoryConfig;
        BS2IpConfig BS2IpConfig;

        BS2SimpleDeviceInfo BS2SimpleDeviceInfo;
        BS2Configs BS2Configs;
        List<Biostation2TNAkeyInfo> AllTNA;
        Biostation2TNAkeyInfo TNA;
        Biostation2Operator Operator;
        BS2SystemConfig BS2SystemConfig;
        BS2AuthConfig BS2AuthConfig;
        BS2UserBlob[] userBlobs;

        BS2UserFaceExBlob[] userBlobsFaceEx;
        BS2Card card;
        IntPtr uid;
        IntPtr curObjs;
        BS2Fingerprint finger;
        BS2Face face;
        BS2FaceExWarped faceExF2;
        BS2Event eventLog;
        BS2CSNCard csnCard;
        BS2FaceConfig BS2FaceConfig;

        #endregion

        #region Method

        /// <summary>
        /// Imports Win32 WriteFile from kernel32: it writes NumberOfBytesToWrite bytes from an
        /// unmanaged buffer to a handle and returns the count actually written through the out
        /// parameter.
        /// </summary>
        [DllImport("kernel32.dll")]
        extern static bool WriteFile(IntPtr hFile, IntPtr lpBuffer, int NumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);



        #region Search

        /// <summary>
        /// Search devices that connected via UDP
        /// </summary>
        /// <param name="ResultList"></param>
        /// <param name="ResultCode"></param>
        /// <returns></returns>
        public bool SearchUDP(ref List<DeviceSettingProperties> ResultList, ref ushort ResultCode)
        {
            // The outer try only catches what the inner handlers let through. In that case the
            // error is logged and false is returned without setting ResultCode, so the caller
            // keeps whatever ResultCode it passed in.
            try
            {
                // Runs the network search first. Only the result of the following BS2_GetDevices
                // call decides whether the method goes on, because BS2ErrorCode is overwritten
                // before it is checked.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SearchDevices(GlobalVariabl.Suprema2Context);
                uint deviceCount;
                // Fills deviceListObj with a native array of 32-bit device ids and reports how
                // many there are. The array is released on both the failure path and the success
                // path below.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDevices(GlobalVariabl.Suprema2Context, out deviceListObj, out deviceCount);
                DeviceSettingProperties Device;
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    API.BS2_ReleaseObject(deviceListObj);
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_EMPTY_DEVICE_LIST;
                    return false;
                }

                // When no devices are found the loop is skipped and the method still returns true
                // with NO_ERROR and an unchanged ResultList.
                if (deviceCount != 0)
                {
                    // One struct is reused for every device, and GetDeviceInfo overwrites it on
                    // each pass.
                    BS2SimpleDeviceInfo device = new BS2SimpleDeviceInfo();
                    for (uint i = 0; i < deviceCount; ++i)
                    {
                        // Resets to the start of the native id array on every pass; the element is
                        // then picked by offset, not by moving the pointer.
                        curDeviceListObj = deviceListObj;

                        try
                        {
                            // Reads the i-th id as a 4-byte value at byte offset i*4, so i = 2
                            // reads offset 8. If the int read is negative, Convert.ToUInt32
                            // throws; the catch below logs it and skips that device.
                            uint id = Convert.ToUInt32(Marshal.ReadInt32(curDeviceListObj, ((int)i) * 4));


                            // A device whose info cannot be read is skipped and is not added to
                            // ResultList.
                            BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, id, out device);
                            if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                                continue;


                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SearchUDP", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                            continue;
                        }


                        // Builds the entry from the SDK info. Everything after this point depends
                        // on the info call above having succeeded.
                        Device = new DeviceSettingProperties { DevID = device.id };
                        string newIP = "";
                        newIP = newIP + (device.ipv4Address & 0xff) + ".";
                        newIP = newIP + ((device.ipv4Address >> 8) & 0xff) + ".";
                        newIP = newIP + ((device.ipv4Address >> 16) & 0xff) + ".";
                        newIP += ((device.ipv4Address >> 24) & 0xff);
                        Device.DevIP = newIP;
                        Device.DevPort = (int)device.port;
                        Device.DevAddress = device.ipv4Address;
                        // Moves the SDK type number up by 20 before casting to the module's enum,
                        // so SDK type 1 becomes enum value 21. SearchDeviceTCP uses the same
                        // offset.
                        Device.DevType = (Enums.DeviceType)(device.type + 20);
                        if (Device.DevType == Enums.DeviceType.XPASS_FPRTD)
                        {
                            // Only XPASS_FPRTD devices are marked as needing operator confirmation
                            // for the card type.
                            Device.IsOperatorConfirmRequiredForCardType = true;
                        }
                        GetDeviceType Type = new GetDeviceType();
                        Device.DevName = Type.GetDevTypeName(Device.DevType);

                        // Stays false unless the factory config is read further down.
                        Device.IsActiveFirmwareUpgrade = false;
                        try
                        {
                            // The IP string goes to native code as an ANSI buffer in unmanaged
                            // memory, and FreeHGlobal releases it right after the connect call.
                            IntPtr ptrIP = Marshal.StringToHGlobalAnsi(newIP);
                            uint devID;
                            BS2ErrorCode = (BS2ErrorCode)API.BS2_ConnectDeviceViaIP(GlobalVariabl.Suprema2Context, ptrIP, (ushort)Device.DevPort, out devID);
                            Marshal.FreeHGlobal(ptrIP);

                            // A device that cannot be connected is skipped. The error code set
                            // here is replaced by NO_ERROR at the end, so the caller only sees a
                            // shorter list.
                            if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_CONNECT_TO_DEVICE;
                                continue;
                            }
                        }
                        catch (Exception) { }


                        BS2FactoryConfig = new BS2FactoryConfig();
                        // Queried by device.id, the id read from the search list, not by the devID
                        // returned from the connect call.
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFactoryConfig(GlobalVariabl.Suprema2Context, device.id, out BS2FactoryConfig);
                        if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            // Each version is written as "major.minor.ext", so major 1, minor 2
                            // and ext 3 become "1.2.3".
                            Device.DevBoardVer = BS2FactoryConfig.boardVer.major + "." + BS2FactoryConfig.boardVer.minor + "." + BS2FactoryConfig.boardVer.ext;
                            Device.DevFWver = BS2FactoryConfig.firmwareVer.major + "." + BS2FactoryConfig.firmwareVer.minor + "." + BS2FactoryConfig.firmwareVer.ext;
                            Device.DevKernel = BS2FactoryConfig.kernelVer.major + "." + BS2FactoryConfig.kernelVer.minor + "." + BS2FactoryConfig.kernelVer.ext;
                            // The model name is a fixed-size byte field, so trailing NUL padding
                            // is trimmed off the ASCII text.
                            Device.DevProductVer = Encoding.ASCII.GetString(BS2FactoryConfig.modelName).TrimEnd('\0');
                            // BitConverter.ToString writes the bytes as hyphen-separated hex
                            // pairs, such as "0A-1B-2C-3D-4E-5F".
                            Device.DevMAC = BitConverter.ToString(BS2FactoryConfig.macAddr).TrimEnd('\0');

                            // A readable factory config is what marks the device as able to take a
                            // firmware upgrade.
                            Device.IsActiveFirmwareUpgrade = true;
                        }
                        else
                            Device.IsActiveFirmwareUpgrade = false;

                        // The device is added even if its factory config could not be read; only
                        // the version fields and the upgrade flag show the difference.
                        ResultList.Add(Device);

                        try
                        {
                            // Closes the per-device connection after the entry is added.
                            // Disconnect errors are ignored so the loop keeps going.
                            API.BS2_DisconnectDevice(GlobalVariabl.Suprema2Context, device.id);
                        }
                        catch (Exception) { }
                    }
                }


                // Reached after the loop whatever happened to individual devices, so a successful
                // search reports NO_ERROR even if some devices were skipped.
                ResultCode = (ushort)AccessControlModuleErrorCodes.NO_ERROR;
                API.BS2_ReleaseObject(deviceListObj);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SearchUDP", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Gets a range of IPs and tries to connect, if succeeds, returns a list of devices (if not, returns "FALSE")
        /// </summary>
        /// <param name="FromIPrange123"></param>
        /// <param name="FromIPrange4"></param>
        /// <param name="ToIPrange"></param>
        /// <param name="Port"></param>
        /// <param name="NumOfDevice"></param>
        /// <param name="AllDeviceList"></param>
        /// <returns></returns>
        public bool SearchDeviceTCP(string FromIPrange123, int FromIPrange4, int ToIPrange, int Port, ref byte NumOfDevice, ref List<DeviceSettingProperties> AllDeviceList, ref ushort ResultCode)
        {
            // Errors inside one address are caught per address and the scan moves on. The outer
            // catch only handles what happens outside the loop body.
            try
            {
                // Declared once outside the loop, so every address uses the same variable to
                // receive its connection id.
                uint NewConnectionID = 0;
                // The caller's list is emptied first, so after the call it holds only the devices
                // found in this scan.
                AllDeviceList.Clear();

                // Both ends are included: FromIPrange4 = 10 and ToIPrange = 12 probe the last
                // octets 10, 11 and 12.
                for (int FromIPrange = FromIPrange4; FromIPrange <= ToIPrange; FromIPrange++)
                {
                    var DeviceTemp = new DeviceSettingProperties();

                    try
                    {
                        // FromIPrange123 must already end with the dot, for example "192.168.1.",
                        // because the last octet is simply appended. An address that does not
                        // answer the ping is skipped, and the scan goes on with the next one.
                        if (!SomUseFullFunctions.Ping(FromIPrange123 + FromIPrange.ToString(), 10))
                        {

                            ResultCode = (ushort)AccessControlModuleErrorCodes.NO_ANSWER_SERVER_NOT_CONNECT_YOUR_CLIENT;
                            continue;
                        }
                        // The same address string is built again and sent to native code as an
                        // ANSI buffer, which is freed right after the connect call.
                        IntPtr ptrIP = Marshal.StringToHGlobalAnsi(FromIPrange123 + FromIPrange.ToString());
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_ConnectDeviceViaIP(GlobalVariabl.Suprema2Context, ptrIP, (ushort)Port, out NewConnectionID);
                        Marshal.FreeHGlobal(ptrIP);

                        // A failed connection only skips this address. The code stays in
                        // ResultCode unless a later address changes it, and the final count check
                        // replaces it anyway.
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_CONNECT_TO_DEVICE;
                            continue;
                        }

                        // A missing factory config skips this address; no device entry is added
                        // for it.
                        BS2FactoryConfig = new BS2FactoryConfig();
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_GetFactoryConfig(GlobalVariabl.Suprema2Context, NewConnectionID, out BS2FactoryConfig);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_FACTORY_CONFIG;
                            continue;
                        }
                        DeviceTemp.DevBoardVer = BS2FactoryConfig.boardVer.major + "." + BS2FactoryConfig.boardVer.minor + "." + BS2FactoryConfig.boardVer.ext;
                        DeviceTemp.DevFWver = BS2FactoryConfig.firmwareVer.major + "." + BS2FactoryConfig.firmwareVer.minor + "." + BS2FactoryConfig.firmwareVer.ext;
                        DeviceTemp.DevKernel = BS2FactoryConfig.kernelVer.major + "." + BS2FactoryConfig.kernelVer.minor + "." + BS2FactoryConfig.kernelVer.ext;
                        DeviceTemp.DevProductVer = Encoding.ASCII.GetString(BS2FactoryConfig.modelName).TrimEnd('\0');
                        // Unlike SearchUDP, the MAC text here is not trimmed.
                        DeviceTemp.DevMAC = BitConverter.ToString(BS2FactoryConfig.macAddr);
                        // Any model name that contains "FL-DB" is replaced by a fixed display name
                        // before it is stored.
                        if (DeviceTemp.DevProductVer.Contains("FL-DB"))
                        {
                            DeviceTemp.DevProductVer = "Face Lite";
                        }
                        DeviceTemp.DevIP = FromIPrange123 + FromIPrange.ToString();
                        DeviceTemp.DevPort = Port;

                        BS2IpConfig = new BS2IpConfig();
                        // Unlike the earlier steps, a failure here ends the whole scan with false
                        // instead of skipping the address, even if other devices were already
                        // added to AllDeviceList.
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_GetIPConfig(GlobalVariabl.Suprema2Context, NewConnectionID, out BS2IpConfig);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_IP_CONFIG;
                            return false;
                        }

                        DeviceTemp.ConnectionMode = BS2IpConfig.connectionMode;
                        // Server address, subnet mask and gateway come back as fixed-size ASCII
                        // byte fields, so trailing NULs are trimmed from each.
                        DeviceTemp.DevServerIP = Encoding.ASCII.GetString(BS2IpConfig.serverAddr).TrimEnd('\0');
                        DeviceTemp.DevServerPort = (uint)BS2IpConfig.serverPort;
                        DeviceTemp.DevSubNet = Encoding.ASCII.GetString(BS2IpConfig.subnetMask).TrimEnd('\0');
                        DeviceTemp.DevGateWay = Encoding.ASCII.GetString(BS2IpConfig.gateway).TrimEnd('\0');
                        // Any non-zero useDHCP value counts as DHCP being on.
                        DeviceTemp.DevDHCP = (BS2IpConfig.useDHCP == 0) ? false : true;

                        BS2SimpleDeviceInfo = new BS2SimpleDeviceInfo();
                        // As with the IP config, a failure here returns false for the whole scan.
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceInfo(GlobalVariabl.Suprema2Context, NewConnectionID, out BS2SimpleDeviceInfo);
                        if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                        {
                            ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_INFO;
                            return false;
                        }

                        DeviceTemp.DevID = BS2SimpleDeviceInfo.id;
                        // Uses the same +20 type offset as SearchUDP, so the type names match
                        // between the two search methods.
                        DeviceTemp.DevType = (Enums.DeviceType)(BS2SimpleDeviceInfo.type + 20);
                        GetDeviceType Type = new GetDeviceType();
                        DeviceTemp.DevName = Type.GetDevTypeName(DeviceTemp.DevType);

                        DeviceTemp.IsActiveFirmwareUpgrade = true;

                        // Only addresses that passed ping, connect, factory config, IP config and
                        // device info reach this point.
                        AllDeviceList.Add(DeviceTemp);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SearchDeviceTCP", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                    }

                    try
                    {
                        // Runs after an address is added or an exception is caught. The continue
                        // statements above skip it, because they jump straight to the next
                        // address.
                        API.BS2_DisconnectDevice(GlobalVariabl.Suprema2Context, NewConnectionID);
                    }
                    catch (Exception) { }

                }
                // The final result depends only on whether any device was found, and it replaces
                // any per-address code set during the loop.
                if (AllDeviceList.Count > 0)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.NO_ERROR;
                    return true;
                }
                else
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_COD_NO_DEVICE_IN_NETWORK;
                    return false;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SearchDeviceTCP", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }

        #endregion


        #region DateTime Settings

        /// <summary>
        /// Gets device time from device and returns it as a DateTime value
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="DeviceDatetime"></param>
        /// <returns></returns>
        public bool GetDevTime(uint DevID, string IP, ushort Port, uint ConType, ref DateTime DeviceDatetime, ref ushort ResultCode, bool IsActiveErrorLog = true)
        {
            // The finally block calls Disconnect on every exit, including the case where Connect
            // failed.
            try
            {
                // Starting value of the connection id that Connect receives by ref.
                uint NewConnectionID = 500;
                if (!Connect(DevID, IP, Port, ConType, ref NewConnectionID, ref BS2ErrorCode))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_FAILTURE_CONNECTION;
                    return false;
                }

                // configMask picks which parts of the config BS2_GetConfig fills in. Only
                // systemConfig.timezone is read from this result.
                BS2Configs = new BS2Configs();
                BS2Configs.configMask = 2;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_INFO;
                    return false;
                }

                DeviceDatetime = new DateTime();
                uint DevDateTime;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceTime(GlobalVariabl.Suprema2Context, DevID, out DevDateTime);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_GET_DEVICE_TIME;
                    return false;
                }
                // Adds the device's time zone offset to its raw clock value. For example, a raw
                // 1000 with timezone 3600 gives 4600. Convert.ToUInt32 throws if the sum falls
                // outside uint, and the catch then returns false.
                DevDateTime = Convert.ToUInt32(DevDateTime + BS2Configs.systemConfig.timezone);
                DateAndTimeFunctions AllDateFunctions = new DateAndTimeFunctions();
                // Convert.ToInt32 throws for values above int.MaxValue, which the catch also turns
                // into false.
                AllDateFunctions.ConvertSupremaToLocalTime(Convert.ToInt32(DevDateTime), ref DeviceDatetime);

                return true;
            }
            catch (Exception ex)
            {
                // The flag only silences the event-log entry; the method still returns false.
                if (IsActiveErrorLog)
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "GetDevTime", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Gets device time from device and return it as uint value
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="DevDateTime"></param>
        /// <returns></returns>
        public bool GetDevTime(uint DevID, ref uint DevDateTime, ref ushort ResultCode)
        {
            // Does not connect or disconnect, so the caller must already hold a connection to
            // DevID.
            try
            {
                BS2Configs = new BS2Configs();
                BS2Configs.configMask = 2;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_INFO;
                    return false;
                }
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceTime(GlobalVariabl.Suprema2Context, DevID, out DevDateTime);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_GET_DEVICE_TIME;
                    return false;
                }
                // Returns the raw device clock plus the device time zone, in the same units as the
                // SDK value, without converting it to DateTime.
                DevDateTime = Convert.ToUInt32(DevDateTime + BS2Configs.systemConfig.timezone);
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "GetDevTime", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Gets device datetime settings
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="SettingList"></param>
        /// <returns></returns>
        public bool GetDatetimeSettings(uint DevID, string IP, ushort Port, uint ConType, ref Suprema2DeviceAllSettings SettingList, ref ushort ResultCode)
        {
            try
            {
                // Starting value of the connection id that Connect receives by ref.
                uint NewConnectionID = 500;
                if (!Connect(DevID, IP, Port, ConType, ref NewConnectionID, ref BS2ErrorCode))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_FAILTURE_CONNECTION;
                    return false;
                }

                BS2SystemConfig = new BS2SystemConfig();
                // The system config supplies the flags copied into SettingList and the time zone
                // used for the clock below.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetSystemConfig(GlobalVariabl.Suprema2Context, DevID, out BS2SystemConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_SYSTEM_CONFIG;
                    return false;
                }

                #region Device DateTime Settings

                // If a later step fails, these fields are already set on SettingList even though
                // the method returns false.
                SettingList.deviceLocked = BS2SystemConfig.deviceLocked;
                SettingList.serverSync = BS2SystemConfig.serverSync;
                SettingList.syncTime = BS2SystemConfig.syncTime;
                SettingList.timezone = BS2SystemConfig.timezone;
                SettingList.useInterphone = BS2SystemConfig.useInterphone;
                SettingList.useUSBConnection = BS2SystemConfig.useUSBConnection;

                uint DevDateTime;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDeviceTime(GlobalVariabl.Suprema2Context, DevID, out DevDateTime);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_GET_DEVICE_TIME;
                    return false;
                }
                // The time zone comes from the system config read above, not from a second
                // BS2_GetConfig call as in GetDevTime. For example, a raw 1000 with timezone 3600
                // gives 4600.
                DevDateTime = Convert.ToUInt32(DevDateTime + BS2SystemConfig.timezone);
                DateTime TempDatetime = new DateTime();
                DateAndTimeFunctions AllDateFunctions = new DateAndTimeFunctions();
                AllDateFunctions.ConvertSupremaToLocalTime(Convert.ToInt32(DevDateTime), ref TempDatetime);
                SettingList.DateTime = TempDatetime;
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "GetDatetimeSettings", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Sets device datetime settings
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="SettingList"></param>
        /// <returns></returns>
        public bool SetDatetimeSettings(uint DevID, string IP, ushort Port, uint ConType, Suprema2DeviceAllSettings SettingList, ref ushort ResultCode)
        {
            try
            {
                // An address that does not answer the ping fails before any SDK call is made.
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.NO_ANSWER_SERVER_NOT_CONNECT_YOUR_CLIENT;
                    return false;
                }
                uint NewConnectionID = 500;
                if (!Connect(DevID, IP, Port, ConType, ref NewConnectionID, ref BS2ErrorCode))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_FAILTURE_CONNECTION;
                    return false;
                }

                // The config is read, changed and written back, so only the two fields set below
                // change and the rest keep the device's current values.
                BS2SystemConfig = new BS2SystemConfig();
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetSystemConfig(GlobalVariabl.Suprema2Context, DevID, out BS2SystemConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_SYSTEM_CONFIG;
                    return false;
                }

                BS2SystemConfig.timezone = SettingList.timezone;
                // syncTime is stored as 0 or 1; any non-zero input, such as 5, becomes 1.
                BS2SystemConfig.syncTime = (byte)((SettingList.syncTime == 0) ? 0 : 1);               
                // The new time zone is written before the clock is set, so if setting the clock
                // fails, the time zone change is still on the device.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetSystemConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2SystemConfig);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_SET_DEVICE_SYSTEM_CONFIG;
                    return false;
                }

                #region SetDeviceTime

                DateAndTimeFunctions AllDateFunctions = new DateAndTimeFunctions();
                // Converts the DateTime into the device time format, then subtracts the server
                // time zone (not the device time zone that GetDevTime adds back). For example,
                // 10000 with ServerTimeZone 3600 sends 6400.
                uint DevDateTime = Convert.ToUInt32(AllDateFunctions.ConvertTypeDateTimeToSupremaTime(SettingList.DateTime));
                DevDateTime -= (uint)GlobalVariabl.ServerSettings.ServerTimeZone;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetDeviceTime(GlobalVariabl.Suprema2Context, DevID, DevDateTime);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_GET_DEVICE_TIME;
                    return false;
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SetDatetimeSettings", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }



        /// <summary>
        /// Sets background settings
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool SetBackGround(uint DevID, string IP, ushort Port, uint ConType, string path, ref ushort ResultCode)
        {
            try
            {
                // An address that does not answer the ping fails before any SDK call is made.
                if (!SomUseFullFunctions.Ping(IP, 10))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.NO_ANSWER_SERVER_NOT_CONNECT_YOUR_CLIENT;
                    return false;
                }
                uint NewConnectionID = 500;
                if (!Connect(DevID, IP, Port, ConType, ref NewConnectionID, ref BS2ErrorCode))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_FAILTURE_CONNECTION;
                    return false;
                }

                IntPtr dataBuf = IntPtr.Zero;
                uint len;
                // Loads the image file at path into an unmanaged buffer, which is freed with
                // FreeHGlobal once the upload finishes.
                if (!Util.LoadBinary(path, out dataBuf, out len))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_ALLOCATE_MEMORY;
                    return false;
                }

                // Describes a single image resource at index 0 whose data points straight at the
                // loaded buffer.
                BS2ResourceElement resource = Util.AllocateStructure<BS2ResourceElement>();
                resource.type = (byte)Enums.BS2ResourceType.Image;
                resource.numResData = (uint)1;
                resource.resData[0].index = (sbyte)0;
                resource.resData[0].data = dataBuf;
                resource.resData[0].dataLen = (uint)len;

                // Keeping the progress delegate in a field keeps it reachable from managed code
                // while the native upload may call it.
                cbOnProgressChanged = new API.OnProgressChanged(GeneralProgressChanged);
                BS2ErrorCode = (BS2ErrorCode)API.BS2_UpdateResource(GlobalVariabl.Suprema2Context, DevID, ref resource, 0, cbOnProgressChanged);

                // The buffer is freed whether the upload worked or not, so it is always released
                // before any early return.
                Marshal.FreeHGlobal(dataBuf);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_UPDATE_RESOURCE;
                    return false;
                }


                #region Set Display Configuration

                Console.WriteLine("Trying to get display configuration.");

                BS2DisplayConfig displayConfig;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetDisplayConfig(GlobalVariabl.Suprema2Context, DevID, out displayConfig);
                // If the display config cannot be read, this step is skipped without failing the
                // method.
                if (BS2ErrorCode == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // Writes only when background or bgTheme is not already the default background
                    // with theme 2.
                    if (displayConfig.background != (byte)Enums.BS2CustomBackground.BS2BGDefault || displayConfig.bgTheme != (byte)2)
                    {
                        displayConfig.background = (byte)Enums.BS2CustomBackground.BS2BGDefault;
                        displayConfig.bgTheme = (byte)2;
                        Console.WriteLine("Trying to set display configuration.");
                        BS2ErrorCode = (BS2ErrorCode)API.BS2_SetDisplayConfig(GlobalVariabl.Suprema2Context, DevID, ref displayConfig);
                    }
                }

                Device_DB RegisteredDevice;

                // The device must be registered in GlobalVariabl.DeviceList; its stored Type
                // chooses the theme below.
                RegisteredDevice = GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
                if (RegisteredDevice == null)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_DEVICE_NOT_FOUND;
                    return false;
                }

                BS2Configs = new BS2Configs();
                // configMask picks which parts of the config BS2_GetConfig fills in. The switch
                // below changes only displayConfig.bgTheme before the whole struct is written
                // back.
                BS2Configs.configMask = 1024;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_GetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_GET_DEVICE_INFO;
                    return false;
                }

                switch (RegisteredDevice.Type)
                {
                    // XPASS and XPASS_SLIM keep the theme read from the device.
                    case Enums.DeviceType.XPASS:
                    case Enums.DeviceType.XPASS_SLIM:
                        break;

                    case Enums.DeviceType.BIOSTATION:
                        BS2Configs.displayConfig.bgTheme = 1;
                        break;

                    // XPASS_FPRTD and XPASS_D get theme 3. BIOSTATION, BIOSTATION2 and every
                    // unlisted type get theme 1.
                    case Enums.DeviceType.XPASS_FPRTD:
                        BS2Configs.displayConfig.bgTheme = 3;
                        break;

                    case Enums.DeviceType.XPASS_D:
                        BS2Configs.displayConfig.bgTheme = 3;
                        break;

                    case Enums.DeviceType.BIOSTATION2:
                        BS2Configs.displayConfig.bgTheme = 1;
                        break;

                    default:
                        BS2Configs.displayConfig.bgTheme = 1;
                        break;

                }

                // Writes back everything BS2_GetConfig returned, with only bgTheme possibly
                // changed.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetConfig(GlobalVariabl.Suprema2Context, DevID, ref BS2Configs);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.ERROR_CODE_SET_CONFIG;
                    return false;
                }

                #endregion

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SetDatetimeSettings", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }




        /// <summary>
        /// Sets device time
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="DeviceDatetime"></param>
        /// <returns></returns>
        public bool SetDevTime(uint DevID, string IP, ushort Port, uint ConType, DateTime DeviceDatetime, ref ushort ResultCode)
        {
            try
            {
                // Starting value of the connection id that Connect receives by ref.
                uint NewConnectionID = 500;
                if (!Connect(DevID, IP, Port, ConType, ref NewConnectionID, ref BS2ErrorCode))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_FAILTURE_CONNECTION;
                    return false;
                }

                DateAndTimeFunctions AllDateFunctions = new DateAndTimeFunctions();
                uint DevDateTime = Convert.ToUInt32(AllDateFunctions.ConvertTypeDateTimeToSupremaTime(DeviceDatetime));

                ServerSettings Settings = new ServerSettings();

                // Subtracts the server time zone from the converted time, as SetDatetimeSettings
                // does. For example, 10000 with ServerTimeZone 3600 sends 6400.
                DevDateTime -= (uint)GlobalVariabl.ServerSettings.ServerTimeZone;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetDeviceTime(GlobalVariabl.Suprema2Context, DevID, DevDateTime);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_GET_DEVICE_TIME;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SetDevTime", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// تابع نمایش پیام
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="IP"></param>
        /// <param name="Port"></param>
        /// <param name="ConType"></param>
        /// <param name="Message"></param>
        /// <param name="TimeOut"></param>
        /// <param name="ResultCode"></param>
        /// <returns></returns>
        public bool SendMessageToDevice(uint DevID, string IP, ushort Port, uint ConType, string Message, ushort TimeOut, ref ushort ResultCode)
        {
            try
            {
                // Starting value of the connection id that Connect receives by ref.
                uint NewConnectionID = 500;
                if (!Connect(DevID, IP, Port, ConType, ref NewConnectionID, ref BS2ErrorCode))
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_FAILTURE_CONNECTION;
                    return false;
                }

                // The message is sent as UTF-8 bytes with no terminator; dataLen equals the byte
                // count.
                byte[] byteArray = Encoding.UTF8.GetBytes(Message);

                // A single Notice resource at index 0, pointing at an unmanaged copy of the
                // message.
                BS2ResourceElement resource = Util.AllocateStructure<BS2ResourceElement>();
                resource.type = (byte)Enums.BS2ResourceType.Notice;
                resource.numResData = (uint)1;
                resource.resData[0].index = (sbyte)0;
                resource.resData[0].data = Marshal.AllocHGlobal(byteArray.Length);
                resource.resData[0].dataLen = (uint)byteArray.Length;

                Marshal.Copy(byteArray, 0, resource.resData[0].data, byteArray.Length);


                BS2ErrorCode = (BS2ErrorCode)API.BS2_UpdateResource(GlobalVariabl.Suprema2Context, DevID, ref resource, 0, null);
                // If the first upload fails, the method returns right away and skips the wait and
                // the clearing step.
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_GET_DEVICE_TIME;
                    return false;
                }

                // Blocks the calling thread for TimeOut seconds while the message is on screen, so
                // TimeOut 5 sleeps 5000 ms. The connection stays open during the wait.
                Thread.Sleep(TimeOut * 1000);

                // Showing is undone by replacing the notice with two spaces after the wait.
                byte[] tempByte = Encoding.UTF8.GetBytes("  ");
                BS2ResourceElement resource1 = Util.AllocateStructure<BS2ResourceElement>();
                resource1.type = (byte)Enums.BS2ResourceType.Notice;
                resource1.numResData = (uint)1;
                resource1.resData[0].index = (sbyte)0;
                resource1.resData[0].data = Marshal.AllocHGlobal(tempByte.Length);
                resource1.resData[0].dataLen = (uint)tempByte.Length;

                Marshal.Copy(tempByte, 0, resource1.resData[0].data, tempByte.Length);
                // A failure here returns false even though the message has already been shown.
                BS2ErrorCode = (BS2ErrorCode)API.BS2_UpdateResource(GlobalVariabl.Suprema2Context, DevID, ref resource1, 0, null);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = (ushort)AccessControlModuleErrorCodes.SUPREMA2_GET_DEVICE_TIME;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SetDevTime", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        /// <summary>
        /// Sets device time
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="DeviceDatetime"></param>
        /// <returns></returns>
        public bool SetDevTime(uint DevID, string IP, ushort Port, uint ConType, DateTime DeviceDatetime)
        {
            try
            {
                // Same steps as the overload above, but every failure is reported only through the
                // bool, with no ResultCode.
                uint NewConnectionID = 500;
                if (!Connect(DevID, IP, Port, ConType, ref NewConnectionID, ref BS2ErrorCode))
                {
                    return false;
                }

                DateAndTimeFunctions AllDateFunctions = new DateAndTimeFunctions();
                uint DevDateTime = Convert.ToUInt32(AllDateFunctions.ConvertTypeDateTimeToSupremaTime(DeviceDatetime));

                ServerSettings Settings = new ServerSettings();

                // Subtracts the server time zone from the converted time before sending it; for
                // example, 10000 with ServerTimeZone 3600 sends 6400.
                DevDateTime -= (uint)GlobalVariabl.ServerSettings.ServerTimeZone;
                BS2ErrorCode = (BS2ErrorCode)API.BS2_SetDeviceTime(GlobalVariabl.Suprema2Context, DevID, DevDateTime);
                if (BS2ErrorCode != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SupremaIntegration, "SetDevTime", ex, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref BS2ErrorCode);
            }
        }

        #endregion

        #endregion
    }
}
