/*
 * Reads settings from BioStation devices through the native BSSDK, and sends one user's private
 * info to a device. `SetUserPrivateInfo` packs the info into unmanaged memory and sends it. The
 * two settings readers fill a caller's `BioStationSettingList` passed by ref. Each method sets
 * `GlobalVariabl.IsSuprema1DevicesBusy` to true while it works and back to false on every exit it
 * handles. Most device calls are retried once after a 1000 ms sleep; a second failure sets
 * `ResultCode` to a step-specific code and returns false, and full success sets `ResultCode` to
 * 0x3e8 (1000). The search variant opens its own socket from an IP and port, while
 * `GetSettingsFromDevice` requires a known device ID, connects through `ConnectionManager`, and
 * may also update the stored card type and rewrite the device's card settings.
 */
namespace Suprema
{
    using AccessControlCommon;
    using AccessControlEnums;
    using AccessControlViewModel;
    using AccessControlViewModel.SupremaStructures;
    using DAL;
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    public partial class BioStation
    {
        /// <summary>
        /// Builds a `BSPrivateInfo` from the arguments, marshals it to unmanaged memory held in the
        /// `PrivateInfo` field, and passes that pointer with `ImagePathByte` to
        /// `BS_SetPrivateInfo`. Returns true only when one of the two attempts returns 0. Any
        /// exception is logged and reported as false.
        /// </summary>
        public bool SetUserPrivateInfo(int Handle, uint UserID, string department, string greetingMsg, int useImage, int duration, int countPerDay, byte[] ImagePathByte, uint ImageCheckSum)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                // The two byte arrays are created at fixed lengths, 33 and 0x41 (65) bytes, before
                // the struct is marshaled. The unsigned fields take the int arguments by cast, so
                // a negative `countPerDay` or `duration` wraps to a large uint.
                BSPrivateInfo info = new BSPrivateInfo {
                    ID = UserID,
                    countPerDay = (uint) countPerDay,
                    department = new byte[33],
                    duration = (uint) duration,
                    greetingMsg = new byte[0x41]
                };
                string text = greetingMsg;
                // Copies the message's UTF-8 bytes into the start of the 65-byte buffer and leaves
                // the rest zero; "Hello" fills bytes 0-4. A message over 65 UTF-8 bytes, or a null
                // one, throws here before any unmanaged memory is allocated, so the catch returns
                // false.
                Array.Copy(Encoding.UTF8.GetBytes(text), info.greetingMsg, Encoding.UTF8.GetBytes(text).Length);
                info.useImage = useImage;
                info.reserved = new int[4];
                // The block is sized from the marshaled struct and freed on both non-exception
                // return paths below.
                this.PrivateInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                Marshal.StructureToPtr(info, this.PrivateInfo, true);
                // A nonzero return from the SDK counts as failure. The same pointer and image
                // bytes are sent again once after a 1000 ms pause.
                if (BSSDK.BS_SetPrivateInfo(Handle, 0, this.PrivateInfo, ImagePathByte) != 0)
                {
                    Thread.Sleep(0x3e8);
                    if (BSSDK.BS_SetPrivateInfo(Handle, 0, this.PrivateInfo, ImagePathByte) != 0)
                    {
                        Marshal.FreeHGlobal(this.PrivateInfo);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                Marshal.FreeHGlobal(this.PrivateInfo);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception exception)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DAL, "SetUserPrivateInfo", exception, "BioStation", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }

        /// <summary>
        /// Reads IP, general and system-info settings straight from a device addressed only by
        /// `BstIP` and `BstPort`, without consulting the device list. The `finally` block clears
        /// the busy flag on every path, including the early returns.
        /// </summary>
        public bool GetSettingsFromDeviceDuringSearch(ref BioStationSettingList BiostationSettings, ref ushort ResultCode)
        {
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int socket = -1;
                // A port of 0 means unset and is replaced by 0x5be (1470) before both the ping and
                // the socket open.
                if (BiostationSettings.BstPort == 0)
                {
                    BiostationSettings.BstPort = 0x5be;
                }
                try
                {
                    // An unreachable address, or an exception thrown by the ping itself, ends the
                    // call with `ResultCode` 0x42 (66) before any socket is opened.
                    if (!SomUseFullFunctions.Ping(BiostationSettings.BstIP, 10))
                    {
                        ResultCode = 0x42;
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DAL, "GetSettingsFromDevice", exception, "BioStation", EventLogEntryType.Error);
                    ResultCode = 0x42;
                    return false;
                }
                // `socket` starts at -1 and is filled by `BS_OpenSocket`; two failed opens give
                // `ResultCode` 1.
                if (BSSDK.BS_OpenSocket(BiostationSettings.BstIP, BiostationSettings.BstPort, ref socket) != 0)
                {
                    Thread.Sleep(0x3e8);
                    if (BSSDK.BS_OpenSocket(BiostationSettings.BstIP, BiostationSettings.BstPort, ref socket) != 0)
                    {
                        ResultCode = 1;
                        return false;
                    }
                }
                int count = 0;
                uint ID = 0;
                // The return value of `BS_GetDeviceID` is not checked. Whatever ID it writes is
                // stored in `BstID` and passed back to `BS_SetDeviceID` with the count it
                // returned. A failure there closes the socket and gives `ResultCode` 2.
                BSSDK.BS_GetDeviceID(socket, ref ID, ref count);
                BiostationSettings.BstID = ID;
                if (BSSDK.BS_SetDeviceID(socket, BiostationSettings.BstID, count) != 0)
                {
                    ResultCode = 2;
                    BSSDK.BS_CloseSocket(socket);
                    return false;
                }
                // The device is disabled before the reads. Every later exit, success or failure,
                // calls `BS_Enable` before `BS_CloseSocket`.
                BSSDK.BS_Disable(socket, 30);
                if (!this.ReadIPConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    // Failure codes on this path are 3 for IP config, 0x11e (286) for general
                    // config and 0x11b (283) for system info.
                    if (!this.ReadIPConfig(socket, ref BiostationSettings))
                    {
                        BSSDK.BS_Enable(socket);
                        BSSDK.BS_CloseSocket(socket);
                        ResultCode = 3;
                        return false;
                    }
                }
                if (!this.ReadConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadConfig(socket, ref BiostationSettings))
                    {
                        BSSDK.BS_Enable(socket);
                        ResultCode = 0x11e;
                        BSSDK.BS_CloseSocket(socket);
                        return false;
                    }
                }
                if (!this.ReadSysInfoConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadSysInfoConfig(socket, ref BiostationSettings))
                    {
                        BSSDK.BS_Enable(socket);
                        ResultCode = 0x11b;
                        BSSDK.BS_CloseSocket(socket);
                        return false;
                    }
                }
                ResultCode = 0x3e8;
                BSSDK.BS_Enable(socket);
                BSSDK.BS_CloseSocket(socket);
                return true;
            }
            catch (Exception exception2)
            {
                // On an exception `ResultCode` keeps whatever value it had when the throw
                // happened.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DAL, "GetSettingsFromDevice", exception2, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                GlobalVariabl.IsSuprema1DevicesBusy = false;
            }
        }

        /// <summary>
        /// Reads the full settings set of a device already present in `GlobalVariabl.DeviceList`,
        /// in a fixed order. It compares the card type derived from the product name with the
        /// stored one and corrects the device's card settings if they differ. Each exit closes the
        /// connection through `ConnectionManager` and clears the busy flag explicitly, because
        /// there is no `finally` here.
        /// </summary>
        public bool GetSettingsFromDevice(ref BioStationSettingList BiostationSettings, ref ushort ResultCode)
        {
            try
            {
                uint id = BiostationSettings.BstID;
                Device_DB _db = GlobalVariabl.DeviceList.Find(x => x.Id == id);
                // An unknown ID returns 0x4f (79) before the busy flag is set, so this exit leaves
                // the flag untouched.
                if (_db == null)
                {
                    ResultCode = 0x4f;
                    return false;
                }
                GlobalVariabl.IsSuprema1DevicesBusy = true;
                int socket = -1;
                // `ConnectionManager` supplies the socket and sets `ResultCode` itself on failure,
                // so no code is assigned here.
                if (!ConnectionManager.ConnectToDevice(BiostationSettings.BstID, 30, ref socket, ref ResultCode))
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                uint num2 = 0;
                int count = 15;
                BSSDK.BS_GetDeviceID(socket, ref num2, ref count);
                // The ID the device reports must be nonzero and equal to the requested `BstID`.
                // Zero gives 0x269 (617) and a different ID gives 530. Both log the reported ID
                // with the result code as the source text.
                if (num2 == 0)
                {
                    ResultCode = 0x269;
                    Enums.ApplicationLayer driver = Enums.ApplicationLayer.DAL;
                    object[] arguments = new object[] { "BSSDK.BS_GetDeviceID Method return wrong device ID: ", num2 };
                    ApplicationLog.CreateLogInEventViwer(driver, "GetSettingsFromDevice", new Exception(string.Concat(arguments)), ResultCode.ToString(), EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                if (BiostationSettings.BstID != num2)
                {
                    ResultCode = 530;
                    Enums.ApplicationLayer driver2 = Enums.ApplicationLayer.DAL;
                    object[] objArray2 = new object[] { "BSSDK.BS_GetDeviceID Method return wrong device ID: ", num2 };
                    ApplicationLog.CreateLogInEventViwer(driver2, "GetSettingsFromDevice", new Exception(string.Concat(objArray2)), ResultCode.ToString(), EventLogEntryType.Error);
                    ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                int timeVal = 0;
                // Two failed time reads give 110. A time that cannot be converted to local time
                // below is also reported as 110.
                if (BSSDK.BS_GetTime(socket, ref timeVal) != 0)
                {
                    Thread.Sleep(0x3e8);
                    if (BSSDK.BS_GetTime(socket, ref timeVal) != 0)
                    {
                        ResultCode = 110;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                DateTime dt = new DateTime();
                try
                {
                    new DateAndTimeFunctions().ConvertSupremaToLocalTime((long) timeVal, ref dt);
                    BiostationSettings.BstDevDateTime = dt;
                }
                catch (Exception exception)
                {
                    ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DAL, "GetSettingsFromDevice", exception, "BioStation", EventLogEntryType.Error);
                    ResultCode = 110;
                    ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }
                // Each read below gets one retry and its own failure code: IP 3, fingerprint 0x11d
                // (285), general 0x11e (286), entrance limit 0x146 (326), display 0x116 (278) and
                // system info 0x11f (287).
                if (!this.ReadIPConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadIPConfig(socket, ref BiostationSettings))
                    {
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        ResultCode = 3;
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadFingerPrintConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadFingerPrintConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x11d;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x11e;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadEntranceLimitConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadEntranceLimitConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x146;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadDisplayConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadDisplayConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x116;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadSysInfoConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadSysInfoConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x11f;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // These start at 10 and are passed by ref, with `BstProductName`, to
                // `GetDeviceCardTypeFromDeviceModel`. They end up holding whatever that call sets
                // for the model and become the expected values compared below. This step comes
                // after the system-info read, so the product name reflects what the earlier reads
                // stored.
                byte bitorder = 10;
                byte order = 10;
                byte format = 10;
                Enums.CardType type = 0;
                SomeUsefullFunctions.GetDeviceCardTypeFromDeviceModel(0, BiostationSettings.BstProductName, ref type, ref bitorder, ref order, ref format);
                // The database row is written only when the derived card type differs from the
                // cached device entry. A failed update gives 540.
                if (_db.CardType != type)
                {
                    SQLUpdatee updater = new SQLUpdatee();
                    DeviceDBSettingsField fields = new DeviceDBSettingsField {
                        CardType = type,
                        CardType_Flag = true
                    };
                    if (!updater.UpdateDeviceSettingsFieldWhereID(BiostationSettings.BstID, fields, true))
                    {
                        ResultCode = 540;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // Operation-mode settings are read before the comparison below, which uses
                // `BstCardIdBitOrder`, `BstcardIdByteOrder` and `BstCardIDFormatType` from the
                // same settings object.
                if (!this.ReadOPModeConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadOPModeConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x11c;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // The non-short-circuit `|` evaluates all three comparisons; any single difference
                // triggers normalization. For example, a device bit order of 0 against an expected
                // 1 rewrites all three values. `NormalizeCardSettings` is not retried, and its
                // failure gives 0x21d (541).
                if (((BiostationSettings.BstCardIdBitOrder != bitorder) | (BiostationSettings.BstcardIdByteOrder != order)) | (BiostationSettings.BstCardIDFormatType != format))
                {
                    if (!this.NormalizeCardSettings(socket, BiostationSettings.BstID, order, bitorder, format))
                    {
                        ResultCode = 0x21d;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                    // After a successful normalization the caller's settings are overwritten with
                    // the expected values, so they match what was written to the device.
                    BiostationSettings.BstCardIdBitOrder = bitorder;
                    BiostationSettings.BstcardIdByteOrder = order;
                    BiostationSettings.BstCardIDFormatType = format;
                }
                // The remaining reads use USB 0x11b (283), serial 0x11a (282), time-and-attendance
                // event 0x119 (281) and extended event 320. The USB code is the same value the
                // search method uses for a system-info failure.
                if (!this.ReadUSBConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadUSBConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x11b;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadSerialConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadSerialConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x11a;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadTnaEventConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadTnaEventConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 0x119;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                if (!this.ReadTnaEventExConfig(socket, ref BiostationSettings))
                {
                    Thread.Sleep(0x3e8);
                    if (!this.ReadTnaEventExConfig(socket, ref BiostationSettings))
                    {
                        ResultCode = 320;
                        ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }
                // 0x3e8 (1000) signals that every step completed.
                ResultCode = 0x3e8;
                ConnectionManager.CloseConnection(BiostationSettings.BstID, socket);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception exception2)
            {
                // Exceptions are logged and clear the busy flag; this path does not close the
                // connection.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DAL, "GetSettingsFromDevice", exception2, "BioStation", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
    }
}
