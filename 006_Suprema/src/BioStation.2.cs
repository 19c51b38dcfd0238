/*
 * Reads configuration blocks and user records from BioStation terminals through the BSSDK native
 * calls, and converts users from the application's common model into the device header structure.
 * Each native read follows the same pattern: allocate unmanaged memory sized to the target
 * structure, call the SDK, retry once after a one-second pause if it fails, marshal the bytes into
 * a shared instance field, free the memory, and then copy values into the caller's settings list
 * or user list. The pointer fields config and userInfo and the structure fields are shared between
 * calls, so overlapping calls on one instance would overwrite each other's buffers.
 * ReadTnaEventConfig must run before ReadTnaEventExConfig, because the latter writes into the
 * sixteen key entries the former creates. User operations either open their own connections by
 * device ID and close them in finally, or work on a handle the caller has already opened. Errors
 * are logged to the event log and reported as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AccessControlViewModel;
using AccessControlCommon;
using System.Runtime.InteropServices;
using System.Threading;
using AccessControlEnums;
using AccessControlViewModel.SupremaStructures;
using PersianUtils;
using EncryptionLayer;
using System.Security.Cryptography;
using DAL;
using System.Diagnostics;

namespace Suprema
{
    public partial class BioStation
    {
        #region main

        #region TnaEventConfig
        /// <summary>
        /// ReadTnaEventConfig
        /// </summary>
        public bool ReadTnaEventConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            // The time-and-attendance key configuration is read into the shared BSTnaEventConfig
            // field and then expanded into one settings entry per key.
            try
            {
                // The buffer size comes from the structure type of the shared BSTnaEventConfig
                // field, and the SDK writes the raw configuration into it.
                config = Marshal.AllocHGlobal(Marshal.SizeOf(BSTnaEventConfig));
                // A non-success code gets one retry after a one-second pause. A second failure
                // frees the buffer and returns false without touching the settings list.
                if (BSSDK.BS_ReadTnaEventConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadTnaEventConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(config);
                        return false;
                    }
                }

                // The unmanaged bytes are copied into the managed field, so the buffer is no
                // longer needed and is freed at once.
                BSTnaEventConfig = (BSTnaEventConfig)Marshal.PtrToStructure(config, typeof(BSTnaEventConfig));
                Marshal.FreeHGlobal(config);

                // The key list is replaced rather than appended to. Calling this again discards
                // the earlier entries, along with any time schedules that ReadTnaEventExConfig set
                // on them.
                BiostationSettingsList.TNAKeysSettings = new List<BSTTNAsettings>();

                // Sixteen keys are read. The index is also cast to BSTTNAkeysName, so entry i
                // always describes key number i.
                for (int i = 0; i < 16; i++)
                {
                    // The flags treat any nonzero value as true. The label for key i is the
                    // 16-byte slice of eventStr that starts at i*16, decoded as ASCII, so key 3
                    // reads bytes 48 to 63. Padding bytes inside that slice are not trimmed.
                    BSTTNAsettings bstna = new BSTTNAsettings()
                    {
                        Key = (BSTTNAkeysName)i,
                        IsKeyEnabled = (BSTnaEventConfig.enabled[i] == 0) ? false : true,
                        KeyLable = Encoding.ASCII.GetString(BSTnaEventConfig.eventStr, i * 16, 16),
                        UseRelay = (BSTnaEventConfig.useRelay[i] == 0) ? false : true
                    };
                    BiostationSettingsList.TNAKeysSettings.Add(bstna);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while marshalling, is logged and turned into
                // false. If it happens inside the loop, the settings list can be left holding a
                // partly built key list.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "ReadTnaEventConfig", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (config != IntPtr.Zero) { }
            }
        }
        /// <summary>
        /// ReadBSIOConfig
        /// </summary>
        public bool ReadBSIOConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            // This uses the same two-attempt read as ReadTnaEventConfig, but the result is kept
            // only in the shared BSIOConfig field. The settings list argument is not changed here,
            // so callers read the result from that field.
            try
            {
                config = Marshal.AllocHGlobal(Marshal.SizeOf(BSIOConfig));
                if (BSSDK.BS_ReadIOConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadIOConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(config);
                        return false;
                    }
                }

                BSIOConfig = (BSIOConfig)Marshal.PtrToStructure(config, typeof(BSIOConfig));
                Marshal.FreeHGlobal(config);

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "ReadBSIOConfig", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (config != IntPtr.Zero) { }
            }
        }
        /// <summary>
        /// ReadBSRelayConfig
        /// </summary>
        public bool ReadBSRelayConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            // This uses the same two-attempt read, and the result is kept only in the shared
            // BSRelayConfig field. The settings list passed in is left unchanged.
            try
            {
                config = Marshal.AllocHGlobal(Marshal.SizeOf(BSRelayConfig));
                if (BSSDK.BS_ReadRelayConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadRelayConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(config);
                        return false;
                    }
                }

                BSRelayConfig = (BSRelayConfig)Marshal.PtrToStructure(config, typeof(BSRelayConfig));
                Marshal.FreeHGlobal(config);

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "ReadBSRelayConfig", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (config != IntPtr.Zero) { }
            }
        }
        /// <summary>
        /// ReadEntranceLimitConfig
        /// </summary>
        public bool ReadEntranceLimitConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            // The entrance limit block is read with the same retry pattern, and its values are
            // then copied into the EntranceLimit_ properties of the settings list.
            try
            {
                config = Marshal.AllocHGlobal(Marshal.SizeOf(BSEntranceLimit));
                if (BSSDK.BS_ReadEntranceLimitConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadEntranceLimitConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(config);
                        return false;
                    }
                }
                
                BSEntranceLimit = (BSEntranceLimit)Marshal.PtrToStructure(config, typeof(BSEntranceLimit));
                Marshal.FreeHGlobal(config);

                // A numOfEntranceLimit of N switches on the first N of the four limit slots and
                // switches the rest off, so 2 gives true, true, false, false. A value outside 0 to
                // 4 matches no case and leaves the four flags as they were.
                switch (BSEntranceLimit.numOfEntranceLimit)
                {
                    case 0:
                        BiostationSettingsList.EntranceLimit_IsActive[0] = false;
                        BiostationSettingsList.EntranceLimit_IsActive[1] = false;
                        BiostationSettingsList.EntranceLimit_IsActive[2] = false;
                        BiostationSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 1:
                        BiostationSettingsList.EntranceLimit_IsActive[0] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[1] = false;
                        BiostationSettingsList.EntranceLimit_IsActive[2] = false;
                        BiostationSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 2:
                        BiostationSettingsList.EntranceLimit_IsActive[0] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[1] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[2] = false;
                        BiostationSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 3:
                        BiostationSettingsList.EntranceLimit_IsActive[0] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[1] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[2] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[3] = false;
                        break;
                    case 4:
                        BiostationSettingsList.EntranceLimit_IsActive[0] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[1] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[2] = true;
                        BiostationSettingsList.EntranceLimit_IsActive[3] = true;
                        break;
                }

                // The raw fields are copied across unchanged, including numOfEntranceLimit itself,
                // so callers see the count as well as the derived flags.
                BiostationSettingsList.EntranceLimit_bypassGroupId = BSEntranceLimit.bypassGroupId;
                BiostationSettingsList.EntranceLimit_defaultAccessGroup = BSEntranceLimit.defaultAccessGroup;
                BiostationSettingsList.EntranceLimit_entranceLimitReserved = BSEntranceLimit.entranceLimitReserved;
                BiostationSettingsList.EntranceLimit_entryLimitInterval = BSEntranceLimit.entryLimitInterval;
                BiostationSettingsList.EntranceLimit_maxEntry = BSEntranceLimit.maxEntry;
                BiostationSettingsList.EntranceLimit_minEntryInterval = BSEntranceLimit.minEntryInterval;
                BiostationSettingsList.EntranceLimit_numOfEntranceLimit = BSEntranceLimit.numOfEntranceLimit;

                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "ReadEntranceLimitConfig", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (config != IntPtr.Zero) { }
            }
        }
        /// <summary>
        /// ReadTnaEventExConfig
        /// </summary>
        public bool ReadTnaEventExConfig(int m_Handle, ref BioStationSettingList BiostationSettingsList)
        {
            // The extended time-and-attendance block supplies one time schedule per key, and it is
            // merged into the entries built by ReadTnaEventConfig.
            try
            {
                config = Marshal.AllocHGlobal(Marshal.SizeOf(BSTnaEventExConfig));
                if (BSSDK.BS_ReadTnaEventExConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_ReadTnaEventExConfig(m_Handle, config) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(config);
                        return false;
                    }
                }

                BSTnaEventExConfig = (BSTnaEventExConfig)Marshal.PtrToStructure(config, typeof(BSTnaEventExConfig));
                Marshal.FreeHGlobal(config);

                // Entries 0 to 15 of TNAKeysSettings must already exist. Without them the list
                // indexer throws, the exception is logged and the method returns false after the
                // device read has already succeeded.
                for (int i = 0; i < 16; i++)
                {
                    // Schedule i is attached to key i, which keeps the same index pairing as the
                    // label and flags.
                    BiostationSettingsList.TNAKeysSettings[i].TimeSchadule = BSTnaEventExConfig.timeSchedule[i];
                }
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "ReadTnaEventExConfig", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if (config != IntPtr.Zero) { }
            }
        }
        #endregion



        #region Read and Modify


        /// <summary>
        /// GetAllUserBasicInfo
        /// </summary>
        public bool GetAllUserBasicInfo(uint DeviceID, ref  List<EnrolledUser> Users, ref Enums.ServerResultCode ResultCode)
        {
            int m_Handle = -1;
            try
            {
                // Users is replaced with an empty list first, so after any later failure the
                // caller gets an empty or partly filled list rather than its old contents.
                Users = new List<EnrolledUser>();


                #region Local Variables for BioStation
                ushort SlaveBaudRate = Convert.ToUInt16(0);
                #endregion

                // The device must exist in the in-memory device list before any connection is
                // attempted.
                var Device = GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (Device == null)
                {
                    ResultCode = Enums.ServerResultCode.DeviceNotFoundInDB;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "GetAllUserBasicInfo", new Exception("Device not found in database."), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }

                // The busy flag is raised before connecting and lowered in finally. The finally
                // block runs on every return after this point, including the failure returns
                // below.
                GlobalVariabl.IsSuprema1DevicesBusy = true;

                // A connection is opened by the database ID. If it fails, m_Handle stays -1 and
                // the result code reports a connection manager error.
                if (!ConnectionManager.ConnectToDevice(DeviceID, 60, ref m_Handle, ref SlaveBaudRate))
                {
                    ResultCode = Enums.ServerResultCode.ConnectionManagerMethodReturnError;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "GetAllUserBasicInfo", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + DeviceID.ToString(), EventLogEntryType.Error);
                    return false;
                }


                uint DeviceID2 = 0;
                int timoutMs = 15;

                // The device reports its own ID so that a handle opened to the wrong unit is
                // rejected. A value of 0 means no valid answer, and any other value must equal the
                // requested DeviceID.
                BSSDK.BS_GetDeviceID(m_Handle, ref DeviceID2, ref timoutMs);

                if (DeviceID2 == 0x00)
                {
                    ResultCode = Enums.ServerResultCode.DeviceReturnWrongDeviceID;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "GetAllUserBasicInfo", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + DeviceID2.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                    return false;
                }
                else
                {
                    if (DeviceID != DeviceID2)
                    {
                        ResultCode = Enums.ServerResultCode.MissmatchBetweenDeviceIDs;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "GetAllUserBasicInfo", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + DeviceID2.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                        return false;
                    }
                }

                int indexUser = -1;
                int UserCount = 0;
                int o_pEnrolledUserNum = 0;

                // UserCount receives the number of user records, with the same single one-second
                // retry. A failure here returns false without setting ResultCode.
                if (BSSDK.BS_GetUserDBInfo(m_Handle, ref UserCount, ref o_pEnrolledUserNum) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetUserDBInfo(m_Handle, ref UserCount, ref o_pEnrolledUserNum) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        return false;
                    }
                }

                // When there are no users, the allocation is skipped and the method returns true
                // with an empty list.
                if (UserCount != 0)
                {
                    BSUserHdrEx[] UsersIDList = new BSUserHdrEx[UserCount];

                    // One contiguous buffer holds UserCount headers back to back, each
                    // Marshal.SizeOf(BSUserHdrEx) bytes long.
                    userInfo = Marshal.AllocHGlobal(UserCount * Marshal.SizeOf(typeof(BSUserHdrEx)));
                    // UserCount is passed by reference, so the loop below uses the count the SDK
                    // reports for the filled buffer.
                    if (BSSDK.BS_GetAllUserInfoEx(m_Handle, userInfo, ref UserCount) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS && indexUser != -306)
                    {
                        Thread.Sleep(1000);
                        if (BSSDK.BS_GetAllUserInfoEx(m_Handle, userInfo, ref UserCount) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS && indexUser != -306)
                        {
                            Marshal.FreeHGlobal(userInfo);
                            return false;
                        }
                    }
                    for (int i = 0; i <= UserCount - 1; i++)
                    {
                        EnrolledUser Insertion = new EnrolledUser();

                        // Header i is read from userInfo plus i times the header size. With a
                        // header of S bytes, user 2 starts 2*S bytes into the buffer.
                        UsersIDList[i] = (BSUserHdrEx)Marshal.PtrToStructure(new IntPtr(userInfo.ToInt64() + (i * Marshal.SizeOf(typeof(BSUserHdrEx)))), typeof(BSUserHdrEx));

                        Insertion.ID = UsersIDList[i].ID;
                        // The fixed-size name bytes are decoded as UTF-8, and trailing NUL
                        // characters are removed.
                        Insertion.Name = Encoding.UTF8.GetString(UsersIDList[i].name).TrimEnd(new Char());
                        Insertion.FingerCount = Convert.ToByte(UsersIDList[i].numOfFinger);
                        // The header has a single cardID field, so CardCount is 1 when cardID is
                        // above zero and 0 otherwise.
                        Insertion.CardCount = Convert.ToByte((UsersIDList[i].cardID <= 0x00000000) ? 0 : 1);

                        Users.Add(Insertion);
                    }
                    Marshal.FreeHGlobal(userInfo);
                }
                
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "GetAllUserBasicInfo", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // The connection is closed with whatever handle was obtained. This also runs for
                // the early returns above.
                ConnectionManager.CloseConnection(DeviceID, m_Handle);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                if (userInfo != IntPtr.Zero) { }
            }
        }
        /// <summary>
        /// EnrolUserFromDeviceToDevice
        /// </summary>
        public bool EnrolUserFromDeviceToDevice(Device_DB SourceDevice, Device_DB TargetDevice, ref List<EnrolledUser> Users, ref Enums.ServerResultCode ResultCode)
        {
            int m_Source_Handle = -1;
            int m_Target_Handle = -1;
            try
            {
                // The shared live progress state is reset, so observers see this transfer start
                // from zero with an empty message.
                GlobalVariabl.LiveResult.Message = "";
                GlobalVariabl.LiveResult.Progress = 0;

                ushort SlaveBaudRate = 0;

                #region Some Basic Validations
                // Both devices must have the same Type, because the header and template bytes read
                // from one are written unchanged to the other.
                if (!(SourceDevice.Type == TargetDevice.Type))
                {
                    ResultCode = Enums.ServerResultCode.DevicesAreNotTypeBioStation;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", new Exception("Device not found in database."), "Device ID: " + SourceDevice.ToString(), EventLogEntryType.Error);
                    return false;
                }
                #endregion

                #region Try To Open Source Connection
                // The source is opened, and its reported ID is checked against SourceDevice.Id
                // before the target is touched. A failure here returns false with no user
                // processed.
                if (!ConnectionManager.ConnectToDevice(SourceDevice.Id, 60, ref m_Source_Handle, ref SlaveBaudRate))
                {
                    ResultCode = Enums.ServerResultCode.ConnectionManagerMethodReturnError;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + SourceDevice.ToString(), EventLogEntryType.Error);
                    return false;
                }

                uint DeviceID = 0;
                int timoutMs = 15;
                BSSDK.BS_GetDeviceID(m_Source_Handle, ref DeviceID, ref timoutMs);


                if (DeviceID == 0x00)
                {
                    ResultCode = Enums.ServerResultCode.DeviceReturnWrongDeviceID;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + DeviceID.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                    return false;
                }
                else
                {
                    if (SourceDevice.Id != DeviceID)
                    {
                        ResultCode = Enums.ServerResultCode.MissmatchBetweenDeviceIDs;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + DeviceID.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                        return false;
                    }
                }
                #endregion

                #region Try To Open Target Connection
                // The target goes through the same open-and-verify steps. SlaveBaudRate serves as
                // the output for both connections.
                if (!ConnectionManager.ConnectToDevice(TargetDevice.Id, 60, ref m_Target_Handle, ref SlaveBaudRate))
                {
                    ResultCode = Enums.ServerResultCode.ConnectionManagerMethodReturnError;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", new Exception("ConnectionManager.ConnectToDevice() method return error"), "Device ID: " + TargetDevice.ToString(), EventLogEntryType.Error);
                    return false;
                }

                uint DeviceID3 = 0;
                int timoutMs3 = 15;
                BSSDK.BS_GetDeviceID(m_Target_Handle, ref DeviceID3, ref timoutMs3);


                if (DeviceID3 == 0x00)
                {
                    ResultCode = Enums.ServerResultCode.DeviceReturnWrongDeviceID;
                    AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + DeviceID3.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                    return false;
                }
                else
                {
                    if (TargetDevice.Id != DeviceID3)
                    {
                        ResultCode = Enums.ServerResultCode.MissmatchBetweenDeviceIDs;
                        AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", new Exception("BSSDK.BS_GetDeviceID() Method return wrong device ID: " + DeviceID3.ToString()), ResultCode.ToString(), EventLogEntryType.Error);
                        return false;

                    }
                }
                #endregion

                #region PreDevice
                // One 3840-byte template buffer and one header-sized unmanaged block are reused
                // for every user. Each read overwrites both before the matching enroll sends them
                // to the target.
                m_TemplateData = new byte[3840];
                userInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                #endregion

                #region 1) Get detail of each user
                byte[] UserHeaderBytes = new byte[0];
                int SucsessedUsers = 0;
                // Each user is handled on its own. A read or write failure marks that user's
                // ResultCode and moves on, so the method can return true while some users failed.
                // Callers must check the ResultCode of each entry.
                foreach (EnrolledUser User in Users)
                {
                    if (BSSDK.BS_GetUserEx(m_Source_Handle, (uint)User.ID, userInfo, m_TemplateData) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        User.ResultCode = Enums.ServerResultCode.FailtoReadFromSourceDevice;
                        continue;
                    }
                    if (BSSDK.BS_EnrollUserEx(m_Target_Handle, userInfo, m_TemplateData) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        User.ResultCode = Enums.ServerResultCode.FailtoWriteToTargetDevice;
                        continue;
                    }
                    User.ResultCode = Enums.ServerResultCode.Ok;
                    ++SucsessedUsers;
                    // Progress advances only on success. ProgressUnit computes it from the number
                    // of successes so far over the total size of the list.
                    GlobalVariabl.LiveResult.Progress = SomeUsefullFunctions.ProgressUnit(SucsessedUsers, Users.Count);
                }
                #endregion


                Marshal.FreeHGlobal(userInfo);
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "EnrolUserFromDeviceToDevice", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Both handles are closed on every exit. A handle still at -1 belongs to a
                // connection that was never opened. Progress is set back to 0 afterwards, so the
                // running value is visible only while the loop runs.
                ConnectionManager.CloseConnection(SourceDevice.Id, m_Source_Handle);
                ConnectionManager.CloseConnection(TargetDevice.Id, m_Target_Handle);
                if (userInfo != IntPtr.Zero) { }
                GlobalVariabl.LiveResult.Progress = 0;
            }
        }

        /// <summary>
        /// ReadUserHeaderExFromDevice
        /// </summary>
        public bool ReadUserHeaderExFromDevice(int m_Handle, Enums.UserBioMetricFlag DeviceTemplateType, Enums.CardType DeviceCardType, ref List<CommonUserProperties> Users)
        {
            // This works on a handle the caller already opened and does not close it. The busy
            // flag is raised here and lowered explicitly on each return path, not in finally.
            try
            {
                GlobalVariabl.IsSuprema1DevicesBusy = true;

                List<CommonUserProperties> ListOfUsers = new List<CommonUserProperties>();
                ListOfUsers.Clear();
                int indexUser = -1;
                int UserCount = 0;
                int o_pEnrolledUserNum = 0;

                // This is the same user-count query and single retry as in GetAllUserBasicInfo.
                if (BSSDK.BS_GetUserDBInfo(m_Handle, ref UserCount, ref o_pEnrolledUserNum) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetUserDBInfo(m_Handle, ref UserCount, ref o_pEnrolledUserNum) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS)
                    {
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }

                // A device with no users counts as success, and Users is left as the caller passed
                // it.
                if (UserCount == 0)
                {
                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                    return true;
                }

                BSUserHdrEx[] UserInformation = new BSUserHdrEx[UserCount];

                // All headers are fetched into one contiguous unmanaged buffer, laid out as in
                // GetAllUserBasicInfo.
                userInfo = Marshal.AllocHGlobal(UserCount * Marshal.SizeOf(typeof(BSUserHdrEx)));
                if (BSSDK.BS_GetAllUserInfoEx(m_Handle, userInfo, ref UserCount) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS && indexUser != -306)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetAllUserInfoEx(m_Handle, userInfo, ref UserCount) != (int)Enums.BSKNonZeroOutput.BS_SDK_SUCCESS && indexUser != -306)
                    {
                        Marshal.FreeHGlobal(userInfo);
                        GlobalVariabl.IsSuprema1DevicesBusy = false;
                        return false;
                    }
                }

                // The per-user increment is computed with integer division before conversion to
                // double, so 8 users give 100 / 8 = 12, not 12.5.
                double Percentage = 100 / (UserCount == 0 ? 1 : UserCount);
                for (int i = 0; i <= UserCount - 1; i++)
                {
                    GlobalVariabl.LiveResult.Progress = GlobalVariabl.LiveResult.Progress + Percentage;
                    GlobalVariabl.LiveResult.Progress = GlobalVariabl.LiveResult.Progress + Percentage;

                    CommonUserProperties I = new CommonUserProperties();
                    // Each header is unmarshalled from its offset and converted by
                    // ValidateBioStationUserHDRToCommon, using the device's template type and card
                    // type.
                    UserInformation[i] = (BSUserHdrEx)Marshal.PtrToStructure(new IntPtr(userInfo.ToInt64() + (i * Marshal.SizeOf(typeof(BSUserHdrEx)))), typeof(BSUserHdrEx));
                    if (!ValidateBioStationUserHDRToCommon(UserInformation[i], DeviceTemplateType, DeviceCardType, ref I))
                    {
                    }
                    ListOfUsers.Add(I);
                }
                Marshal.FreeHGlobal(userInfo);
                // Users is replaced only after every header has been converted, so a failure part
                // way through leaves the caller's list unchanged.
                Users = ListOfUsers;
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "ReadTnaEventExConfig", ex, "BioStation", EventLogEntryType.Error);
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
            finally
            {
                if (userInfo != IntPtr.Zero) { }
            }
        }
        #endregion



        #region Validations
        /// <summary>
        /// Builds a device user header from the common user model field by field, encoding text
        /// into fixed-size byte arrays and mapping common enum codes to device codes. The header is
        /// written to the ref argument only when every step completes. On an exception the error is
        /// logged, false is returned and BioStationUserHDR keeps its previous value.
        /// </summary>
        public bool ValidateBioStationCommonListToUserHDR(CommonUserProperties BioStationUserCommonStructor, ref BSUserHdrEx BioStationUserHDR)
        {
            try
            {
                BSUserHdrEx Input = new BSUserHdrEx();

                Input.accessGroupMask = BioStationUserCommonStructor.accessGroupMask;
                // Only the admin code maps to device admin. The none code and every unknown code
                // map to no admin rights.
                switch (BioStationUserCommonStructor.adminLevel)
                {
                    case (byte)Enums.BioStationAdminLevel.EuroPass_Admin_Level_Admin:
                        {
                            Input.adminLevel = (byte)Enums.BioStationAdminLevels.EuroPass_Admin_Level_Admin;
                        } break;
                    case (byte)Enums.BioStationAdminLevel.EuroPass_Admin_Level_None:
                        {
                            Input.adminLevel = (byte)Enums.BioStationAdminLevels.EuroPass_Admin_Level_None;
                        } break;
                    default:
                        {
                            Input.adminLevel = (byte)Enums.BioStationAdminLevels.EuroPass_Admin_Level_None;
                        } break;
                }
                Input.authLimitCount = BioStationUserCommonStructor.authLimitCount;
                // The common auth modes map one to one to device modes. Inherited and any
                // unrecognized code fall back to the group mode.
                switch (BioStationUserCommonStructor.authMode)
                {
                    case (uint)Enums.AuthModeBioStation.Inherited:
                        Input.authMode = (uint)Enums.BioStationAuthMode.AUTH_GROUP;
                        break;
                    case (uint)Enums.AuthModeBioStation.Card:
                        Input.authMode = (uint)Enums.BSAuthMode.AUTH_CARD;
                        break;
                    case (uint)Enums.AuthModeBioStation.Card_AND_Face:
                        Input.authMode = (uint)Enums.BSAuthMode.AUTH_CARD_AND_FACE;
                        break;
                    case (uint)Enums.AuthModeBioStation.Card_AND_Finger:
                        Input.authMode = (uint)Enums.BSAuthMode.AUTH_CARD_AND_FINGER;
                        break;
                    case (uint)Enums.AuthModeBioStation.Card_And_Finger_And_Face:
                        Input.authMode = (uint)Enums.BSAuthMode.AUTH_CARD_AND_FINGER_AND_FACE;
                        break;
                    case (uint)Enums.AuthModeBioStation.IDnPIN_OR_Card:
                        Input.authMode = (uint)Enums.BSAuthMode.AUTH_ID_PIN_OR_CARD;
                        break;
                    default:
                        Input.authMode = (uint)Enums.BioStationAuthMode.AUTH_GROUP;
                        break;
                } //end switch
                string Department = null;
                Department = BioStationUserCommonStructor.department;
                // The department is UTF-8 encoded and copied into a fresh 33-byte field, cut off
                // at 33 bytes. Shorter text leaves the remaining bytes zero. A null department
                // makes GetBytes throw, which ends the method with false.
                byte[] Department_bytes = new byte[33];
                Input.department = new byte[33];
                Array.Clear(Department_bytes, 0, 33);

                Department_bytes = Encoding.UTF8.GetBytes(Department);
                Array.Copy(Department_bytes, 0, Input.department, 0, Department_bytes.Length <= 33 ? Department_bytes.Length : 33);

                Input.disabled = Convert.ToByte(BioStationUserCommonStructor.disabled);
                #region Set 5 Duress Fingers
                // DuressMask is scanned for entries equal to 1, where index 0 is the left thumb
                // and index 4 the left little finger. Each match assigns duressMask instead of
                // combining bits, so if entries 0 and 2 are both set, the result is LeftMiddle
                // alone.
                for (int i = 0x1; (i <= (int)Enums.BSDuressMask.MaximumOfEachTemplateUpToFiveFinger); i++)
                {
                    if (BioStationUserCommonStructor.DuressMask[i - 1] == 0x01)
                    {
                        switch (i)
                        {
                            case 0x1:
                                Input.duressMask = (byte)Enums.BSDuressMask.LeftThumb;
                                break;
                            case 0x2:
                                Input.duressMask = (byte)Enums.BSDuressMask.LeftIndex;
                                break;
                            case 0x3:
                                Input.duressMask = (byte)Enums.BSDuressMask.LeftMiddle;
                                break;
                            case 0x4:
                                Input.duressMask = (byte)Enums.BSDuressMask.LeftRing;
                                break;
                            case 0x5:
                                Input.duressMask = (byte)Enums.BSDuressMask.LeftLittle;
                                break;
                        }// end switch
                    }// end if
                } // end for
                #endregion

                // If converting the stored expiry to uint throws, the expiry defaults to
                // 2147483647, the largest Int32 value.
                try
                {
                    Input.expireDateTime = (uint)BioStationUserCommonStructor.expireDateTime;
                }
                catch (Exception)
                {
                    Input.expireDateTime = 2147483647u;
                }

                Input.headerVersion = BioStationUserCommonStructor.headerVersion;
                // Convert.ToUInt32 throws for a value that does not fit in a uint, and that fails
                // the whole conversion.
                Input.ID = Convert.ToUInt32(BioStationUserCommonStructor.UserID);

                PersianUtils.PersianUtils reshapePersianChar = new PersianUtils.PersianUtils();

                // Before encoding, Persian yeh (U+06CC) and keheh (U+06A9) are replaced with
                // Arabic yeh (U+064A) and kaf (U+0643), and the text is then passed through
                // Reshape_BioStation. The UTF-8 result is cut off at 33 bytes.
                byte[] name_bytes = Encoding.UTF8.GetBytes(reshapePersianChar.Reshape_BioStation((BioStationUserCommonStructor.name).Replace("ي", "ي").Replace("ی", "ي").Replace("ک", "ك").Replace(Char.ConvertFromUtf32(0x06cc), Char.ConvertFromUtf32(0x064A)).Replace(Char.ConvertFromUtf32(0x06a9), Char.ConvertFromUtf32(0x0643))));
                Input.name = new byte[33];
                Array.Copy(name_bytes, 0, Input.name, 0, name_bytes.Length <= 33 ? name_bytes.Length : 33);

                Input.numOfFinger = BioStationUserCommonStructor.NumOfFinger;
                // The stored password is AES-decrypted. A null result becomes an empty string, so
                // the encoding below has a value to work on.
                Encryption newEnc = new Encryption();
                string password = newEnc.AES_Decrypt(BioStationUserCommonStructor.password);
                if (password == null)
                {
                    password = "";
                }
                // The device password field is 17 bytes. If the copy throws, the exception is
                // swallowed and the field stays all zeros, so the user is written with an empty
                // password.
                byte[] password_bytes = new byte[17];
                Input.password = new byte[17];
                Array.Clear(password_bytes, 0, 17);
                try
                {
                    password_bytes = Encoding.UTF8.GetBytes(password);
                    Array.Copy(password_bytes, 0, Input.password, 0, password.Length);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }

                string reserved = BioStationUserCommonStructor.reserved;
                // Reserved is always set to 0, whatever the common reserved string holds.
                Input.reserved = 0;
                // The security level goes through the shared mapping from common levels to
                // BioStation-specific levels.
                Input.securityLevel = (ushort)AccessControlCommon.SecurityLevel.GetDevicePrivateSecurityLevelFromCommon(Enums.DeviceType.BioStation, (int)BioStationUserCommonStructor.securityLevel);
                // A start time that fails to convert falls back to 0.
                try
                {
                    Input.startDateTime = (uint)BioStationUserCommonStructor.startDateTime;
                }
                catch (Exception)
                {
                    Input.startDateTime = 0;
                }
                // The remaining fields are copied unchanged, and version takes
                // CardversionOrVersion.
                Input.statusMask = BioStationUserCommonStructor.statusMask;
                Input.timedAntiPassback = BioStationUserCommonStructor.timedAntiPassback;
                Input.version = BioStationUserCommonStructor.CardversionOrVersion;

                // The output is assigned only here, after every field has been set.
                BioStationUserHDR = Input;
                return true;
            }
            catch (Exception ex)
            {
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.BioStation, "ValidateBioStationCommonListToUserHDR", ex, "BioStation", EventLogEntryType.Error);
                return false;
            }
        }
        #endregion
        #endregion
    }
}
