 /*
  * Pushes settings from a BioStationSettingList onto a BioStation reader through the BSSDK, and
  * switches stored users on or off on one. Both methods set the shared IsSuprema1DevicesBusy flag,
  * open a handle through ConnectionManager.ConnectToDevice, and report through the ref ResultCode,
  * which is 1000 on success. On most exits they also close that handle and clear the flag.
  * WriteSettings goes through the device's configuration blocks in a fixed order, mostly as
  * read-modify-write: each block is read into the unmanaged buffer held in the config field,
  * copied into the class's struct field for that block, patched from the settings, marshalled back
  * and written. Most of its reads and writes get one retry after a one-second pause. Device resets
  * and the database template update run only after every block has been written.
  */
 using System;
 using System.Runtime.InteropServices;
 using System.Text;
 using System.Diagnostics;
 using System.Collections.Generic;
 using AccessControlCommon;
 using AccessControlViewModel;
 using SupremaStructures = AccessControlViewModel.SupremaStructures;

    namespace Suprema
    {
        public partial class BioStation
        {
            /// <summary>
            /// Blocks are handled in this order: display, USB, operation mode, IP, fingerprint,
            /// serial, T&amp;A event, extended T&amp;A event, then entrance limit. Each failure
            /// sets its own ResultCode and returns false. After the last write, the method resets
            /// the LAN if the IP text changed and resets the whole device if the server-connection
            /// flag changed. It then closes the handle and, only when the template type changed,
            /// records a template operation in the database. Exceptions are logged and turn into a
            /// false return.
            /// </summary>
            public bool WriteSettings(AccessControlViewModel.BioStationSettingList BiostationSettings, ref UInt16 ResultCode)
            {

                try
                {
                    // Set only when the useServer value written to the IP block differs from the
                    // one read from the device, and acted on by BS_Reset near the end.
                    bool ResetNeeded = false;
                    // Raised before connecting; each return path below lowers it again.
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                    int BSHandle = -1;
                    // The 30 is passed straight to ConnectToDevice. On failure ResultCode is
                    // whatever that call left in it.
                    if (!Suprema.ConnectionManager.ConnectToDevice(BiostationSettings.BstID, 30, ref BSHandle, ref ResultCode))
                    {
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }

                    // config is a class field reused as the unmanaged buffer for every block. Each
                    // allocation is freed before the field is assigned the next one.
                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSDisplayConfig));

                    // The display read is tried only once, unlike the later reads, which wait 1000
                    // ms and try again.
                    if (BSSDK.BS_ReadDisplayConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        ResultCode = 278;
                        Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }

                    // The device's current values are copied into the struct first, so any display
                    // field not assigned below is written back unchanged.
                    BSDisplayConfig = (SupremaStructures.BSDisplayConfig)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSDisplayConfig));
                    Marshal.FreeHGlobal(config);
                    //----------------
                    BSDisplayConfig.background = BiostationSettings.DisplayConfig_BackGround;
                    BSDisplayConfig.bottomInfo = BiostationSettings.DisplayConfig_bottomInfo;
                    BSDisplayConfig.dateType = BiostationSettings.DisplayConfig_dateType;
                    BSDisplayConfig.disableAuthResult = BiostationSettings.DisplayConfig_disableAuthResult;
                    BSDisplayConfig.language = BiostationSettings.BstLanguage;
                    BSDisplayConfig.msgTimeout = BiostationSettings.DisplayConfig_msgTimeout;
                    BSDisplayConfig.timeout = BiostationSettings.DisplayConfig_timeout;
                    BSDisplayConfig.usePrivateAuth = BiostationSettings.DisplayConfig_usePrivateAuth;
                    BSDisplayConfig.volume = BiostationSettings.DisplayConfig_volume;
                    //----------------

                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSDisplayConfig));
                    // The patched struct is marshalled into a fresh buffer of the same size for
                    // the write.
                    Marshal.StructureToPtr(BSDisplayConfig, config, true);

                    int ret = BSSDK.BS_WriteDisplayConfig(BSHandle, config);

                    // Retry pattern used for most SDK calls here: one retry after a 1000 ms pause,
                    // and only a second failure sets the error code and exits.
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteDisplayConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 297;

                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(config);
                    //--------------------------

                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSUSBConfig));

                    // Read failure after the retry gives ResultCode 283.
                    if (BSSDK.BS_ReadUSBConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (BSSDK.BS_ReadUSBConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 283;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }

                    // Only connectToPC is changed; the other USB fields keep the values just read.
                    BSUSBConfig = (SupremaStructures.BSUSBConfig)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSUSBConfig));
                    Marshal.FreeHGlobal(config);
                    //----------------
                    BSUSBConfig.connectToPC = BiostationSettings.USBSettings_connectToPC;

                    //----------------

                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSUSBConfig));
                    Marshal.StructureToPtr(BSUSBConfig, config, true);

                    // A write failure here reports 407, the same code as the operation-mode write
                    // below.
                    ret = BSSDK.BS_WriteUSBConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteUSBConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 407;

                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(config);
                    //---------------------------

                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSOPModeConfig));
                    // Read failure after the retry gives ResultCode 284.
                    if (BSSDK.BS_ReadOPModeConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (BSSDK.BS_ReadOPModeConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 284;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                    }

                    // Everything in the operation-mode block that is not assigned below keeps the
                    // device's value.
                    BSOPModeConfig = (SupremaStructures.BSOPModeConfig)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSOPModeConfig));
                    Marshal.FreeHGlobal(config);
                    //---------------
                    BSOPModeConfig.authMode = BiostationSettings.authMode;
                    BSOPModeConfig.authSchedule = BiostationSettings.authSchedule;
                    BSOPModeConfig.authScheduleEx = BiostationSettings.authScheduleEx;
                    BSOPModeConfig.cardIdBitOrder = BiostationSettings.BstCardIdBitOrder;
                    BSOPModeConfig.cardIdByteOrder = BiostationSettings.BstcardIdByteOrder;
                    BSOPModeConfig.cardIdFormatType = BiostationSettings.BstCardIDFormatType;
                    // cardMode is narrowed to ushort to fit the struct field; tnaChange gets the
                    // same cast further down.
                    BSOPModeConfig.cardMode = (ushort)BiostationSettings.cardMode;
                    BSOPModeConfig.dualMode = BiostationSettings.DualMode;
                    BSOPModeConfig.dualModeOption = BiostationSettings.dualModeOption;
                    BSOPModeConfig.dualSchedule = BiostationSettings.dualSchedule;
                    BSOPModeConfig.identificationMode = BiostationSettings.identificationMode;
                    BSOPModeConfig.identificationSchedule = BiostationSettings.identificationSchedule;
                    BSOPModeConfig.tnaChange = (ushort)BiostationSettings.tnaChange;
                    BSOPModeConfig.tnaMode = BiostationSettings.tnaMode;
                    BSOPModeConfig.useFastIDMatching = BiostationSettings.useFastIDMatching;
                    BSOPModeConfig.usePrivateAuthMode = BiostationSettings.usePrivateAuthMode;
                    BSOPModeConfig.useWiegandCardBypass = BiostationSettings.useWiegandCardBypass;
                    //----------------


                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSOPModeConfig));
                    Marshal.StructureToPtr(BSOPModeConfig, config, true);

                    // The write is retried once; a second failure reports 407.
                    ret = BSSDK.BS_WriteOPModeConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteOPModeConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 407;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(config);


                    //---------------------

                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSIPConfig));
                    // Unlike the other reads, a failure here returns false without setting
                    // ResultCode or calling CloseConnection.
                    if (BSSDK.BS_ReadIPConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (BSSDK.BS_ReadIPConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            Marshal.FreeHGlobal(config);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                    }

                    // oldIP, taken below from this read, is what later decides whether BS_ResetLAN
                    // runs.
                    BSIPConfig = (SupremaStructures.BSIPConfig)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSIPConfig));
                    Marshal.FreeHGlobal(config);

                    //----------------
                    Array.Clear(BSIPConfig.gateway, 0, 32);
                    // Each address field is a 32-byte buffer. It is zeroed, then filled with the
                    // ASCII bytes of the setting after trailing NULs are trimmed. A 12-character
                    // address fills bytes 0..11 and leaves 20 zero bytes after it. A string longer
                    // than 32 bytes makes Array.Copy throw, which the outer catch turns into
                    // false.
                    byte[] lAddress = Encoding.ASCII.GetBytes(BiostationSettings.BstGateway.TrimEnd('\0'));
                    Array.Copy(lAddress, 0, BSIPConfig.gateway, 0, lAddress.Length);
                    // Captured before ipAddr is cleared, so it still holds the address the device
                    // had before this write.
                    string oldIP = Encoding.ASCII.GetString(BSIPConfig.ipAddr).TrimEnd('\0');
                    Array.Clear(BSIPConfig.ipAddr, 0, 32);
                    byte[] lAddress1 = Encoding.ASCII.GetBytes(BiostationSettings.BstIP.TrimEnd('\0'));
                    Array.Copy(lAddress1, 0, BSIPConfig.ipAddr, 0, lAddress1.Length);
                    BSIPConfig.lanType = BiostationSettings.BstLanType;
                    BSIPConfig.maxConnection = BiostationSettings.BstMaxConn;
                    // BstPort is cast to uint for the struct; serverPort is assigned without a
                    // cast.
                    BSIPConfig.port = (uint)BiostationSettings.BstPort;
                    Array.Clear(BSIPConfig.serverIP, 0, 32);
                    byte[] lAddress2 = Encoding.ASCII.GetBytes(BiostationSettings.BstServerIP.TrimEnd('\0'));
                    Array.Copy(lAddress2, 0, BSIPConfig.serverIP, 0, lAddress2.Length);

                    BSIPConfig.serverPort = BiostationSettings.BstServerPort;
                    Array.Clear(BSIPConfig.subnetMask, 0, 32);
                    byte[] lAddress3 = Encoding.ASCII.GetBytes(BiostationSettings.BstSubnetMask.TrimEnd('\0'));
                    Array.Copy(lAddress3, 0, BSIPConfig.subnetMask, 0, lAddress3.Length);
                    // The sync-time setting is narrowed to a byte.
                    BSIPConfig.syncTimeWithServer = (byte)BiostationSettings.BstSynchTime;
                    BSIPConfig.useDHCP = BiostationSettings.BstDHCP;
                    // The flag's new value is computed from BstUseServer and compared with the
                    // value read from the device. Only a real change sets ResetNeeded; writing the
                    // same value again does not trigger a device reset.
                    if (BSIPConfig.useServer != (BiostationSettings.BstUseServer ? (byte)SupremaEnums.UseOrDontUseIPServer.CONNECT_TO_SERVER : (byte)SupremaEnums.UseOrDontUseIPServer.DONT_CONNECT_TO_SERVER))
                    {
                        ResetNeeded = true;
                    }
                    BSIPConfig.useServer = (BiostationSettings.BstUseServer ? (byte)SupremaEnums.UseOrDontUseIPServer.CONNECT_TO_SERVER : (byte)SupremaEnums.UseOrDontUseIPServer.DONT_CONNECT_TO_SERVER);
                    //----------------


                    config = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaStructures.BSIPConfig)));
                    Marshal.StructureToPtr(BSIPConfig, config, true);

                    // Write failure after the retry reports 411.
                    ret = BSSDK.BS_WriteIPConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteIPConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 411;

                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            Marshal.FreeHGlobal(config);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(config);

                    //----------------------

                    bool ClearAll = false;


                    // Fingerprint settings are read here so the device's current template type can
                    // be compared with the requested one.
                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSFingerprintConfig));
                    if (BSSDK.BS_ReadFingerprintConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (BSSDK.BS_ReadFingerprintConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 416;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                    }

                    BSFingerprintConfig = (SupremaStructures.BSFingerprintConfig)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSFingerprintConfig));
                    Marshal.FreeHGlobal(config);

                    //---------
                    if (BSFingerprintConfig.templateType != BiostationSettings.TemplateType)
                    {
                        // When the template type changes, every user on the device is deleted
                        // before the new type is set. ClearAll remembers this for the database
                        // step after the connection is closed. If the delete fails, the method
                        // returns false without setting ResultCode.
                        if (BSSDK.BS_DeleteAllUser(BSHandle) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        ClearAll = true;
                        //Selecting new TemplateType
                        BSFingerprintConfig.templateType = BiostationSettings.TemplateType;
                    }



                    // These fingerprint fields are always overwritten, whether or not the template
                    // type changed.
                    BSFingerprintConfig.FastMode = BiostationSettings.BstFastMode;
                    BSFingerprintConfig.Security = BiostationSettings.BstSecurityLevel;
                    BSFingerprintConfig.FreeScanDelay = BiostationSettings.BstOneNDelay;
                    BSFingerprintConfig.ImageQuality = BiostationSettings.BstImageQuality;
                    BSFingerprintConfig.MatchTimeout = BiostationSettings.BstMatchTimeout;
                    BSFingerprintConfig.Sensitivity = BiostationSettings.BstSensitivity;
                    BSFingerprintConfig.Timeout = BiostationSettings.BstScanTimeout;
                    BSFingerprintConfig.UseCheckDuplicate = BiostationSettings.BstUseCheckDuplicate;
                    BSFingerprintConfig.useFakeDetect = Convert.ToInt16(BiostationSettings.BstuseFakeDetect);
                    BSFingerprintConfig.UserSecurity = BiostationSettings.BstUserSecurity;
                    BSFingerprintConfig.useServerMatching = BiostationSettings.BstuseServerMatching;
                    BSFingerprintConfig.ViewImage = BiostationSettings.BstViewImage;


                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSFingerprintConfig));
                    Marshal.StructureToPtr(BSFingerprintConfig, config, true);

                    // Write failure after the retry reports 280.
                    ret = BSSDK.BS_WriteFingerprintConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteFingerprintConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 280;

                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                    }
                    Marshal.FreeHGlobal(config);

                    //--------------------------
                    BSSerialConfig.rs232 = BiostationSettings.Serial232Baudrate;
                    // This block is not read from the device first. Only the two baud rates are
                    // set on the class's BSSerialConfig field, and the rest of that struct is
                    // written as it currently stands.
                    BSSerialConfig.rs485 = BiostationSettings.Serial485Baudrate;
                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSSerialConfig));
                    Marshal.StructureToPtr(BSSerialConfig, config, true);

                    ret = BSSDK.BS_WriteSerialConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteSerialConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            // Shares ResultCode 280 with the fingerprint write failure.
                            ResultCode = 280;

                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                    }
                    Marshal.FreeHGlobal(config);


                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSTnaEventConfig));
                    // Read failure after the retry gives ResultCode 281.
                    if (BSSDK.BS_ReadTnaEventConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (BSSDK.BS_ReadTnaEventConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 281;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }


                    }

                    BSTnaEventConfig = (SupremaStructures.BSTnaEventConfig)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSTnaEventConfig));
                    Marshal.FreeHGlobal(config);

                    // The T&A blocks cover exactly 16 keys, so TNAKeysSettings needs at least 16
                    // entries. Fewer cause an index exception that ends in false through the outer
                    // catch.
                    for (int i = 0; i < 16; i++)
                    {
                        BSTnaEventConfig.enabled[i] = (byte)(BiostationSettings.TNAKeysSettings[i].IsKeyEnabled ? 1 : 0);
                    }


                    // eventStr is cleared so labels shorter than their slot, or left empty, end in
                    // zero bytes instead of old text.
                    Array.Clear(BSTnaEventConfig.eventStr, 0, BSTnaEventConfig.eventStr.Length);
                    for (int j = 0; j < 16; j++)
                    {
                        // Each label is reshaped by PersianUtils.Reshape_BioStation and then
                        // encoded with Encoding.ASCII, which turns characters outside ASCII into
                        // '?'.
                        PersianUtils.PersianUtils persianUtils = new PersianUtils.PersianUtils();
                        // If reshaping or encoding throws, this one-byte zero array is kept, so
                        // that key's slot gets a single zero byte.
                        byte[] lAddressTNA = new byte[1];
                        try
                        {
                            lAddressTNA = Encoding.ASCII.GetBytes(persianUtils.Reshape_BioStation(BiostationSettings.TNAKeysSettings[j].KeyLable));
                        }
                        catch (Exception)
                        {
                        }
                        // Key j owns a 16-byte slot starting at j * 16, so key 3 fills bytes
                        // 48..63. A 20-byte label keeps only its first 16 bytes, with no zero byte
                        // after it inside the slot.
                        Array.Copy(lAddressTNA, 0, BSTnaEventConfig.eventStr, j * 16, lAddressTNA.Length >= 16 ? 16 : lAddressTNA.Length);


                    }

                    for (int i = 0; i < 16; i++)
                    {
                        // Relay use is stored as 1 or 0 per key, like the enabled flags above.
                        BSTnaEventConfig.useRelay[i] = (byte)(BiostationSettings.TNAKeysSettings[i].UseRelay ? 1 : 0);
                    }
                    //----------------------------


                    config = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaStructures.BSTnaEventConfig)));
                    Marshal.StructureToPtr(BSTnaEventConfig, config, true);
                    // A 500 ms pause comes before this write, which no other block has.
                    System.Threading.Thread.Sleep(500);

                    ret = BSSDK.BS_WriteTnaEventConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteTnaEventConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            // ResultCode 417 covers this write and both the read and the write of
                            // the extended T&A block.
                            ResultCode = 417;


                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(config);



                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSTnaEventExConfig));
                    if (BSSDK.BS_ReadTnaEventExConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (BSSDK.BS_ReadTnaEventExConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 417;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }

                    BSTnaEventExConfig = (SupremaStructures.BSTnaEventExConfig)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSTnaEventExConfig));
                    Marshal.FreeHGlobal(config);

                    for (int i = 0; i < 16; i++)
                    {
                        // Only the per-key time schedules are changed in the extended block; other
                        // fields keep the values just read.
                        BSTnaEventExConfig.timeSchedule[i] = BiostationSettings.TNAKeysSettings[i].TimeSchadule;
                    }


                    config = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaStructures.BSTnaEventExConfig)));
                    Marshal.StructureToPtr(BSTnaEventExConfig, config, true);

                    ret = BSSDK.BS_WriteTnaEventExConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteTnaEventExConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 417;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }
                    Marshal.FreeHGlobal(config);

                    config = Marshal.AllocHGlobal(Marshal.SizeOf(BSEntranceLimit));
                    // Read failure after the retry gives ResultCode 326.
                    if (BSSDK.BS_ReadEntranceLimitConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {

                        System.Threading.Thread.Sleep(1000);
                        if (BSSDK.BS_ReadEntranceLimitConfig(BSHandle, config) != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 326;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }

                    }

                    BSEntranceLimit = (SupremaStructures.BSEntranceLimit)Marshal.PtrToStructure(config, typeof(SupremaStructures.BSEntranceLimit));
                    Marshal.FreeHGlobal(config);


                    // minEntryInterval and defaultAccessGroup are copied straight across. The four
                    // limit slots are rebuilt below.
                    BSEntranceLimit.minEntryInterval = BiostationSettings.EntranceLimit_minEntryInterval;
                    // The count starts at 0 and the loop below increases it once per active limit.
                    BSEntranceLimit.numOfEntranceLimit = 0;
                    BSEntranceLimit.defaultAccessGroup = BiostationSettings.EntranceLimit_defaultAccessGroup;

                    // All four interval and maxEntry slots are zeroed so that slots not refilled
                    // by the loop hold no old values.
                    BSEntranceLimit.entryLimitInterval[0] = 0;
                    BSEntranceLimit.entryLimitInterval[1] = 0;
                    BSEntranceLimit.entryLimitInterval[2] = 0;
                    BSEntranceLimit.entryLimitInterval[3] = 0;

                    BSEntranceLimit.maxEntry[0] = 0;
                    BSEntranceLimit.maxEntry[1] = 0;
                    BSEntranceLimit.maxEntry[2] = 0;
                    BSEntranceLimit.maxEntry[3] = 0;

                    int arr = 0;
                    // Active limits are packed to the front. For IsActive {false, true, false,
                    // true}, settings 1 and 3 go to slots 0 and 1, numOfEntranceLimit ends at 2,
                    // and slots 2 and 3 stay 0.
                    for (int i = 0; i < 4; i++)
                    {
                        if (BiostationSettings.EntranceLimit_IsActive[i])
                        {
                            BSEntranceLimit.numOfEntranceLimit++;

                            BSEntranceLimit.entryLimitInterval[arr] = BiostationSettings.EntranceLimit_entryLimitInterval[i];
                            BSEntranceLimit.maxEntry[arr] = BiostationSettings.EntranceLimit_maxEntry[i];
                            arr++;

                        }
                    }


                    config = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaStructures.BSEntranceLimit)));
                    Marshal.StructureToPtr(BSEntranceLimit, config, true);

                    // Write failure after the retry reports 339.
                    ret = BSSDK.BS_WriteEntranceLimitConfig(BSHandle, config);
                    if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                    {
                        System.Threading.Thread.Sleep(1000);
                        ret = BSSDK.BS_WriteEntranceLimitConfig(BSHandle, config);
                        if (ret != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 339;
                            Marshal.FreeHGlobal(config);
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                    }

                    Marshal.FreeHGlobal(config);


                    // The LAN reset runs only when the new IP text differs from the one read
                    // before the IP block was written. Its return value is not checked.
                    if (string.Compare(oldIP, BiostationSettings.BstIP.TrimEnd('\0')) != 0)
                    {
                        BSSDK.BS_ResetLAN(BSHandle);
                    }

                    // Success is recorded before the optional reset, and BS_Reset's result is
                    // ignored, so a failed reset still returns 1000.
                    ResultCode = 1000;
                    if (ResetNeeded)
                    {
                        BSSDK.BS_Reset(BSHandle);
                    }
                    // The device connection ends here, before the database step, which does not
                    // use the handle.
                    Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;

                    if (ClearAll)
                    {
                        // Maps the chosen template type to the value stored in the database:
                        // MAX_P255 gives 2, ISO gives 16, SUPREMA gives 4, and any other type
                        // leaves 0.
                        int TempType = 0;
                        if (BiostationSettings.TemplateType == (int)SupremaEnums.TemplateType.UFS_TEMPLATE_TYPE_MAX_P255)
                        {
                            TempType = 2;

                        }
                        if (BiostationSettings.TemplateType == (int)SupremaEnums.TemplateType.UFS_TEMPLATE_TYPE_ISO)
                        {
                            TempType = 16;

                        }
                        if (BiostationSettings.TemplateType == (int)SupremaEnums.TemplateType.UFS_TEMPLATE_TYPE_SUPREMA)
                        {
                            TempType = 4;
                        }


                        DAL.SQLUpdatee con = new DAL.SQLUpdatee();
                        // A failed database update turns the whole call into false with ResultCode
                        // 423, even though every device block has already been written.
                        if (!con.SetDeviceTemplateOperationIntoDB(BiostationSettings.BstID, TempType, true))
                        {
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            Suprema.ConnectionManager.CloseConnection(BiostationSettings.BstID, BSHandle);
                            ResultCode = 423;
                            return false;

                        }
                    }

                    return true;
                }
                catch (Exception threwEx)
                {
                    // Any exception in the steps above is logged to the event log under the UI
                    // layer. The busy flag is then cleared and false returned, with ResultCode
                    // left as it was.
                    ApplicationLog.CreateLogInEventViwer(AccessControlEnums.Enums.ApplicationLayer.UI, "WriteSettings",
                                          threwEx, "BioStation", EventLogEntryType.Error);
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return false;
                }


            }

            /// <summary>
            /// Enables users when status is true and disables them when it is false. Each listed
            /// user is read from the device with its template data, and the header's disabled byte
            /// is set to 0 or 1. The user is then enrolled again with the same template bytes. The
            /// loop stops at the first user that cannot be read or enrolled, with ResultCode 446,
            /// so users earlier in the list stay changed. Exceptions are rethrown to the caller.
            /// </summary>
            public bool ChangeUserStatusInDevice(uint DevID, List<ulong> userList, bool status, ref UInt16 ResultCode)
            {
                try
                {
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = true;
                    int BSHandle = -1;


                    if (!Suprema.ConnectionManager.ConnectToDevice(DevID, 30, ref BSHandle, ref ResultCode))
                    {
                        AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                    foreach (ulong item in userList)
                    {
                        // ID 0 is skipped rather than sent to the device.
                        if (item == 0) continue;
                        int code = -1;

                        #region NEW

                        // A fresh 3840-byte buffer receives each user's template data and is
                        // passed back unchanged to BS_EnrollUserEx, so the templates survive the
                        // re-enroll.
                        m_TemplateData = new byte[3840];
                        userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaStructures.BSUserHdrEx)));

                        // Convert.ToUInt32 throws OverflowException for IDs above uint.MaxValue,
                        // and the catch below rethrows it.
                        code = BSSDK.BS_GetUserEx(BSHandle, Convert.ToUInt32(item), userInfo, m_TemplateData);

                        if (code != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            System.Threading.Thread.Sleep(1000);
                            code = BSSDK.BS_GetUserEx(BSHandle, Convert.ToUInt32(item), userInfo, m_TemplateData);
                            if (code != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                            {
                                Marshal.FreeHGlobal(userInfo);
                                ResultCode = 446;

                                Suprema.ConnectionManager.CloseConnection(DevID, BSHandle);
                                AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                        }

                        SupremaStructures.BSUserHdrEx bsUserInfo = (SupremaStructures.BSUserHdrEx)Marshal.PtrToStructure(userInfo, typeof(SupremaStructures.BSUserHdrEx));
                        Marshal.FreeHGlobal(userInfo);

                        // status true gives disabled 0 and false gives 1; all other header fields
                        // keep the values read from the device.
                        bsUserInfo.disabled = Convert.ToByte(status ? 0 : 1);
                        userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SupremaStructures.BSUserHdrEx)));
                        Marshal.StructureToPtr(bsUserInfo, userInfo, true);///Very Important, must be true

                        // Enrolling the user again with the changed header is how the new disabled
                        // state reaches the device. This call has no retry, unlike BS_GetUserEx
                        // above.
                        code = BSSDK.BS_EnrollUserEx(BSHandle, userInfo, m_TemplateData);
                        if (code != (int)SupremaEnums.BSSDK_Errors_Enum.BS_SDK_SUCCESS)
                        {
                            ResultCode = 446;
                            Suprema.ConnectionManager.CloseConnection(DevID, BSHandle);
                            AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return false;
                        }
                        #endregion



                    }

                    // Reached only when every listed user was handled or skipped, and also for an
                    // empty list.
                    ResultCode = 1000;
                    Suprema.ConnectionManager.CloseConnection(DevID, BSHandle);
                    AccessControlCommon.GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return true;
                }
                catch (Exception)
                {
                    throw;
                }
            }



        }//END_CLASS

    }//END_NS
