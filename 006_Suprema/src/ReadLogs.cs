/*
 * Pulls access-control event logs out of Suprema terminals through the BSSDK native calls, turns
 * each raw record into a DeviceLog, and either hands the batch to DataTransfer and the device
 * table or returns it to the caller. Two record layouts are handled: BSLogRecord for BioStation,
 * BioEntry, BioLiteSolution, XPass and Slim, and BSLogRecordEx for XPassD2, BioStation2,
 * FaceStation2 and Xpass2Slave. Every bulk reader follows the same path: query the log count, size
 * an unmanaged buffer, read packets with BS_ReadLog or BS_ReadLogEx and then the ReadNext variants
 * until a packet comes back short, copy the records out, and free the buffer. The counters
 * logTotalCount, logCount and Result are instance fields that each read resets at its start, so
 * one instance should run a single read at a time. ReadLogsA also pushes the local time to the
 * device around fixed Persian calendar dates before reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;
using System.Runtime.InteropServices;
using AccessControlEnums;
using AccessControlCommon;
using DAL;
using System.Threading;
using System.Globalization;

namespace Suprema
{
    /// <summary>
    /// Each read method overwrites the counter fields below. Two reads running at once on the same
    /// instance would corrupt each other's buffer offsets and loop conditions.
    /// </summary>
    public class ReadLogs
    {
        /// <summary>
        /// Record count reported by BS_GetLogCount. It seeds the first buffer size, clamped to zero
        /// when negative, and every bulk read method overwrites it.
        /// </summary>
        int DeviceAllLogCount = 0;
        /// <summary>
        /// Records the device may send in one packet for the BSLogRecord readers: 32768 for
        /// BioStation and 8192 for the other legacy types. A packet of exactly this size makes the
        /// loop ask for another.
        /// </summary>
        int MaxNumberOfLogCountPerPacket = 0;
        /// <summary>
        /// Records gathered so far in the current read. It is both the running total and the record
        /// index at which the next packet is written into the buffer.
        /// </summary>
        int logTotalCount = 0;
        /// <summary>
        /// Size of the latest packet, filled by ref from the read call. The loops stop as soon as
        /// it falls below the packet limit, and that includes zero.
        /// </summary>
        int logCount = 0;
        List<int> LikedEventList = new List<int>();
        /// <summary>
        /// Return code of the last BSSDK read call. Zero is success, and any other value aborts the
        /// read.
        /// </summary>
        int Result = 0;
        List<int> TargetSoftWares = new List<int>();
        /// <summary>
        /// Leaves the counters at zero. Each read method resets them again before use, so only the
        /// initial state depends on this.
        /// </summary>
        public ReadLogs()
        {
            logTotalCount = 0;
            logCount = 0;
            MaxNumberOfLogCountPerPacket = 0;
            LikedEventList.Clear();
        }
        /// <summary>
        /// Opens its own socket to the device, reads every log stamped after the device's
        /// LastLogTime, and stores the kept records before advancing the stored last-read time. It
        /// returns false when the socket cannot be opened, a device call fails twice, a packet read
        /// fails, storage fails or anything throws. It returns true when records were stored or
        /// when there was nothing to store.
        /// </summary>
        public bool ReadLogsA(uint DeviceID)
        {
            try
            {
                // If DeviceID is not in DeviceList, Find returns null and this property access
                // throws. The outer catch then logs the exception and the method returns false.
                AccessControlEnums.Enums.DeviceType DeviceType = AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID).Type;
                // H receives the handle from BS_OpenSocket. Any nonzero return from that call
                // means no connection, so the method returns without touching the device.
                int H = -1;
                if (BSSDK.BS_OpenSocket(AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID).Ip, AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID).Port, ref H) != 0)
                {
                    return false;
                }
                int ID_Length = 15;
                // DeviceID is passed by ref, so from here on it holds the identifier the device
                // reports. Every later DeviceList lookup and every stored log uses that value, and
                // BS_SetDeviceID binds the handle to it.
                BSSDK.BS_GetDeviceID(H, ref DeviceID, ref ID_Length);
                BSSDK.BS_SetDeviceID(H, DeviceID, ID_Length);
                // This runs before any log is read, while the socket is open. An exception it
                // rethrows ends this method in the outer catch.
                CheckAddvencedDateTimeSettingsForSuprema1TypeA(H, DeviceID);
                DeviceAllLogCount = 0;
                List<AccessControlViewModel.DeviceLog> l_DeviceLog = new List<AccessControlViewModel.DeviceLog>();
                int _Time = 0;
                int _First_Event = 0;
                // GetTime    
                if (BSSDK.BS_GetTime(H, ref _Time) != 0)
                {
                    // A first BS_GetTime failure gets a one-second pause and one retry. A second
                    // failure closes the socket and returns false, so the call acts as a check
                    // that the device answers before any log is read.
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetTime(H, ref _Time) != 0)
                    {
                        BSSDK.BS_CloseSocket(H);
                        return false;
                    }
                }
                // read DeviceAllLogCount
                if (BSSDK.BS_GetLogCount(H, ref DeviceAllLogCount) != 0)
                {
                    // The log count uses the same one-retry pattern. Its value becomes the
                    // starting buffer capacity.
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetLogCount(H, ref DeviceAllLogCount) != 0)
                    {
                        BSSDK.BS_CloseSocket(H);
                        return false;
                    }
                }
                // This lookup uses the possibly device-reported DeviceID. If no entry matches, the
                // socket is closed and the method returns false.
                Device_DB Device = AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (Device == null)
                {
                    BSSDK.BS_CloseSocket(H);
                    return false;
                }
                AccessControlCommon.DateAndTimeFunctions objDttime = new AccessControlCommon.DateAndTimeFunctions();
                try
                {
                    // Reading starts one unit past the stored LastLogTime so the newest
                    // already-stored record is not fetched again. For example, if LastLogTime
                    // converts to 1000, the first event requested is 1001.
                    _First_Event = Convert.ToInt32(objDttime.ConvertTypeDateTimeToSupremaTime(Device.LastLogTime) + 1);
                }
                catch (Exception)
                {
                    // If the conversion or the Int32 conversion throws, reading falls back to
                    // records from five days before now.
                    _First_Event = Convert.ToInt32(objDttime.ConvertTypeDateTimeToSupremaTime(DateTime.Now.AddDays(-5)));
                }
                // Only the five legacy types enter this switch, and the four Ex types enter the
                // next one. Any other type matches neither, so l_DeviceLog stays empty and the
                // method returns true without storing anything.
                switch (DeviceType)
                {
                    case AccessControlEnums.Enums.DeviceType.BioStation:
                    case AccessControlEnums.Enums.DeviceType.BioEntry:
                    case AccessControlEnums.Enums.DeviceType.BioLiteSolution:
                    case AccessControlEnums.Enums.DeviceType.XPass:
                    case AccessControlEnums.Enums.DeviceType.Slim:
                        {
                            logTotalCount = 0;
                            logCount = 0;
                            // A negative count is clamped to zero. AllocHGlobal then gets a
                            // zero-byte request, and the first EnsureLogBufferCapacity call grows
                            // the block before anything is written.
                            int recordCapacity = Math.Max(DeviceAllLogCount, 0);
                            IntPtr m_pRecords = Marshal.AllocHGlobal(recordCapacity * Marshal.SizeOf(typeof(BSLogRecord)));
                            if (DeviceType == AccessControlEnums.Enums.DeviceType.BioStation)
                            {
                                MaxNumberOfLogCountPerPacket = 1024 * 32;
                            }
                            else
                            {
                                MaxNumberOfLogCountPerPacket = 1024 * 8;
                            }
                            // Each pass first makes room for a full packet after the records
                            // already held, then reads into the end of the buffer and adds the
                            // packet size to the total. Example for a BioStation with
                            // DeviceAllLogCount 1000: capacity grows to 32768 before the first
                            // read. If 32768 records come back, the next pass grows it to 65536,
                            // and a packet of 500 then ends the loop with logTotalCount 33268.
                            do
                            {
                                m_pRecords = EnsureLogBufferCapacity(m_pRecords, ref recordCapacity, logTotalCount + MaxNumberOfLogCountPerPacket, Marshal.SizeOf(typeof(BSLogRecord)));
                                // The write position is the buffer start plus logTotalCount whole
                                // records, so each packet lands directly after the previous one.
                                // The offset must be recomputed after EnsureLogBufferCapacity
                                // because the block may have moved.
                                IntPtr m_pRecord = new IntPtr(m_pRecords.ToInt64() + this.logTotalCount * Marshal.SizeOf(typeof(BSLogRecord)));
                                // A 100 ms pause comes before every packet request.
                                Thread.Sleep(100);
                                // The first packet goes through BS_ReadLog with _First_Event and 0
                                // as the time arguments. Later packets go through BS_ReadNextLog
                                // with the same arguments.
                                if (logTotalCount == 0)
                                {
                                    Result = BSSDK.BS_ReadLog(H, _First_Event, 0, ref logCount, m_pRecord);
                                }
                                else
                                {
                                    Result = BSSDK.BS_ReadNextLog(H, _First_Event, 0, ref logCount, m_pRecord);
                                }
                                // A failed call, or a count below 0 or above the packet limit,
                                // aborts the whole read. The buffer is freed, the socket is closed
                                // and nothing gathered so far is stored.
                                if (Result != 0 || logCount < 0 || logCount > MaxNumberOfLogCountPerPacket)
                                {
                                    Marshal.FreeHGlobal(m_pRecords);
                                    BSSDK.BS_CloseSocket(H);
                                    return false;
                                }
                                logTotalCount += logCount;
                            }
                            while (logCount == MaxNumberOfLogCountPerPacket);
                            // Records are decoded only after all packets are in. The loop walks
                            // the buffer in record-sized steps from index 0 to logTotalCount - 1.
                            l_DeviceLog = new List<AccessControlViewModel.DeviceLog>();
                            for (int i = 0; i <= logTotalCount - 1; i++)
                            {
                                BSLogRecord BSLogRecord = (BSLogRecord)Marshal.PtrToStructure(new IntPtr(m_pRecords.ToInt64() + i * Marshal.SizeOf(typeof(BSLogRecord))), typeof(BSLogRecord));
                                // Event types 211 and 212 are dropped, and every other record
                                // becomes a DeviceLog.
                                if (BSLogRecord.eventType != 211 && BSLogRecord.eventType != 212)
                                {
                                    AccessControlViewModel.DeviceLog log = new AccessControlViewModel.DeviceLog();
                                    log.CardNO = "";
                                    // eventTime is taken as a number of seconds added to the first
                                    // day of 1970.
                                    log.DateTime = new DateTime(1970, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                    log.DeviceID = DeviceID;
                                    log.DeviceType = DeviceType;
                                    log.DevIP = AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID).Ip;
                                    log.EventID = (int)BSLogRecord.eventType;
                                    log.RelayActivity = -1;
                                    // A tnaEvent of 65535 is stored as 255, and any other value is
                                    // copied unchanged.
                                    log.DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? (int)BSLogRecord.tnaEvent : 255;
                                    log.UserID = (ulong)BSLogRecord.userID;
                                    log.UserLevel = -1;
                                    l_DeviceLog.Add(log);
                                }
                            }
                            // The unmanaged buffer is freed here on the normal path. The error
                            // branch inside the loop frees it itself before returning.
                            Marshal.FreeHGlobal(m_pRecords);
                        } break;
                    default: break;
                }
                // This is the same packet loop for the BSLogRecordEx layout, with a fixed limit of
                // 21845 records per packet and the Ex read calls. Buffer offsets use the size of
                // BSLogRecordEx, so the two layouts must never share a buffer.
                switch (DeviceType)
                {
                    case AccessControlEnums.Enums.DeviceType.XPassD2:
                    case AccessControlEnums.Enums.DeviceType.BioStation2:
                    case AccessControlEnums.Enums.DeviceType.FaceStation2:
                    case AccessControlEnums.Enums.DeviceType.Xpass2Slave:
                        {
                            this.logTotalCount = 0;
                            this.logCount = 0;
                            int recordCapacityEx = Math.Max(DeviceAllLogCount, 0);
                            IntPtr m_pRecordsEx = Marshal.AllocHGlobal(recordCapacityEx * Marshal.SizeOf(typeof(BSLogRecordEx)));
                            int maxLogCountPerPacketEx = 21845;
                            do
                            {
                                this.Result = -1;
                                m_pRecordsEx = EnsureLogBufferCapacity(m_pRecordsEx, ref recordCapacityEx, this.logTotalCount + maxLogCountPerPacketEx, Marshal.SizeOf(typeof(BSLogRecordEx)));
                                IntPtr m_pRecordEx = new IntPtr(m_pRecordsEx.ToInt64() + (this.logTotalCount * Marshal.SizeOf(typeof(BSLogRecordEx))));
                                Thread.Sleep(100);
                                if (this.logTotalCount == 0)
                                {
                                    this.Result = BSSDK.BS_ReadLogEx(H, _First_Event, 0, ref this.logCount, m_pRecordEx);
                                }
                                else
                                {
                                    this.Result = BSSDK.BS_ReadNextLogEx(H, _First_Event, 0, ref this.logCount, m_pRecordEx);
                                }
                                // A failed packet here also frees the buffer and closes the
                                // socket, so no partial batch is stored.
                                if (this.Result != 0 || this.logCount < 0 || this.logCount > maxLogCountPerPacketEx)
                                {
                                    Marshal.FreeHGlobal(m_pRecordsEx);
                                    BSSDK.BS_CloseSocket(H);
                                    return false;
                                }
                                this.logTotalCount += this.logCount;
                            }
                            while (this.logCount == maxLogCountPerPacketEx);
                            l_DeviceLog = new List<DeviceLog>();
                            for (int i = 0; i <= this.logTotalCount - 1; i++)
                            {
                                BSLogRecordEx BSLogRecord = (BSLogRecordEx)Marshal.PtrToStructure(new IntPtr(m_pRecordsEx.ToInt64() + (i * Marshal.SizeOf(typeof(BSLogRecordEx)))), typeof(BSLogRecordEx));

                                // 0xd3 and 0xd4 are 211 and 212 written in hexadecimal, so this
                                // branch drops the same two event types as the legacy branch.
                                if ((BSLogRecord.eventType != 0xd3) && (BSLogRecord.eventType != 0xd4))
                                {
                                    AccessControlViewModel.DeviceLog log = new AccessControlViewModel.DeviceLog();
                                    log.CardNO = "";
                                    log.DateTime = new DateTime(1970, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                    log.DeviceID = DeviceID;
                                    log.DeviceType = DeviceType;
                                    log.DevIP = AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID).Ip;
                                    log.EventID = (int)BSLogRecord.eventType;
                                    log.RelayActivity = -1;
                                    // tnaEvent is assigned without a cast here. 65535 still
                                    // becomes 255.
                                    log.DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? BSLogRecord.tnaEvent : 255;
                                    log.UserID = (ulong)BSLogRecord.userID;
                                    log.UserLevel = -1;
                                    l_DeviceLog.Add(log);
                                }
                            }
                            Marshal.FreeHGlobal(m_pRecordsEx);
                        } break;
                    default: break;
                }
                // The socket is closed before storage, so DataTransfer and the database update run
                // without holding the device connection.
                BSSDK.BS_CloseSocket(H);
                // When every record was filtered out or no record was newer than the start point,
                // nothing is stored and the method still returns true.
                if (l_DeviceLog.Count > 0)
                {
                    DataTransfer objTransfer = new DataTransfer();
                    // DataTransfer receives the list by ref. The count and newest time used on the
                    // next line come from the list as it stands after this call.
                    if (objTransfer.TransferLogsToTlbLogsAndTargetSoftwares(DeviceID, ref l_DeviceLog) == false)
                    {
                        return false;
                    }
                    // The newest stored time becomes the device's last-read time, but a time later
                    // than now is replaced by one hour before now. Example: at 10:00 a newest log
                    // stamped 10:20 stores 09:00, while one stamped 09:50 stores 09:50.
                    if (DAL.SQLUpdatee.UpdateTblDeviceSetLastReadLog(l_DeviceLog.Count, 0, l_DeviceLog.Max(y => y.DateTime) > DateTime.Now ? DateTime.Now.AddHours(-1) : l_DeviceLog.Max(y => y.DateTime), DeviceID, false) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a missing device entry or one rethrown by the
                // clock check, is written to the event log under DevicesLayer and reported as
                // false.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "ReadLogsA", ex, "", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Converts a single record that the caller already holds at data into a DeviceLog and
        /// stores it. deviceType decides the layout: the four Ex types read a BSLogRecordEx, and
        /// every other type reads a BSLogRecord. DevIP is left empty because no device lookup
        /// happens here.
        /// </summary>
        public bool ReadLogB(int handle, uint deviceID, AccessControlEnums.Enums.DeviceType deviceType, int connectionType, IntPtr data)
        {
            try
            {
                List<AccessControlViewModel.DeviceLog> l_DeviceLog = new List<DeviceLog>();
                switch (deviceType)
                {
                    case AccessControlEnums.Enums.DeviceType.XPassD2:
                    case AccessControlEnums.Enums.DeviceType.BioStation2:
                    case AccessControlEnums.Enums.DeviceType.FaceStation2:
                    case AccessControlEnums.Enums.DeviceType.Xpass2Slave:
                        {
                            BSLogRecordEx BSLogRecord = (BSLogRecordEx)Marshal.PtrToStructure(data, typeof(BSLogRecordEx));
                            // Types 211 and 212 are skipped as in the bulk readers. A skipped
                            // record leaves the list empty, and the method returns true without
                            // storing anything.
                            if ((BSLogRecord.eventType != 211) && (BSLogRecord.eventType != 212))
                            {
                                AccessControlViewModel.DeviceLog log = new AccessControlViewModel.DeviceLog();
                                log.CardNO = "";
                                log.DateTime = new DateTime(1970, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                log.DeviceID = deviceID;
                                log.DeviceType = deviceType;
                                log.DevIP = "";
                                log.EventID = (int)BSLogRecord.eventType;
                                log.RelayActivity = -1;
                                log.DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? BSLogRecord.tnaEvent : 255;
                                log.UserID = (ulong)BSLogRecord.userID;
                                log.UserLevel = -1;
                                l_DeviceLog.Add(log);
                            }
                            if (l_DeviceLog.Count > 0)
                            {
                                DataTransfer objTransfer = new DataTransfer();
                                if (objTransfer.TransferLogsToTlbLogsAndTargetSoftwares(deviceID, ref l_DeviceLog) == false)
                                {
                                    return false;
                                }
                                // The last-read update uses this one record's time. A time later
                                // than now is again replaced by one hour before now.
                                if (DAL.SQLUpdatee.UpdateTblDeviceSetLastReadLog(l_DeviceLog.Count, 0, l_DeviceLog.Max(y => y.DateTime) > DateTime.Now ? DateTime.Now.AddHours(-1) : l_DeviceLog.Max(y => y.DateTime), deviceID, false) == false)
                                {
                                    return false;
                                }
                            }

                        } break;
                    // Every type outside the four Ex types, including types the bulk readers do
                    // not handle, is read with the legacy layout.
                    default:
                        {
                            BSLogRecord BSLogRecord = (BSLogRecord)Marshal.PtrToStructure(data, typeof(BSLogRecord));
                            if ((BSLogRecord.eventType != 211) && (BSLogRecord.eventType != 212))
                            {
                                AccessControlViewModel.DeviceLog log = new AccessControlViewModel.DeviceLog();
                                log.CardNO = "";
                                log.DateTime = new DateTime(1970, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                log.DeviceID = deviceID;
                                log.DeviceType = deviceType;
                                log.DevIP = "";
                                log.EventID = (int)BSLogRecord.eventType;
                                log.RelayActivity = -1;
                                log.DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? (int)BSLogRecord.tnaEvent : 255;
                                log.UserID = (ulong)BSLogRecord.userID;
                                log.UserLevel = -1;
                                l_DeviceLog.Add(log);
                            }
                            if (l_DeviceLog.Count > 0)
                            {
                                DataTransfer objTransfer = new DataTransfer();
                                if (objTransfer.TransferLogsToTlbLogsAndTargetSoftwares(deviceID, ref l_DeviceLog) == false)
                                {
                                    return false;
                                }
                                if (DAL.SQLUpdatee.UpdateTblDeviceSetLastReadLog(l_DeviceLog.Count, 0, l_DeviceLog.Max(y => y.DateTime) > DateTime.Now ? DateTime.Now.AddHours(-1) : l_DeviceLog.Max(y => y.DateTime), deviceID, false) == false)
                                {
                                    return false;
                                }
                            }

                        } break;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures here return false without any event-log entry, which differs from the
                // other readers.
                return false;
            }
        }
        /// <summary>
        /// Performs the same read and store as ReadLogsA over a handle the caller already opened,
        /// and uses the given IP for DevIP. It never opens or closes the socket on any path, and it
        /// neither adjusts the device ID nor runs the clock check. The caller keeps ownership of H.
        /// </summary>
        public bool ReadRemainLogsFromPreviousConnection(int H, uint DeviceID,AccessControlEnums.Enums.DeviceType DeviceType, string IP)
        {
            try
            {
                // The device count field is reset here because this method can run on an instance
                // that was used for an earlier read.
                DeviceAllLogCount = 0;
                List<AccessControlViewModel.DeviceLog> l_DeviceLog = new List<AccessControlViewModel.DeviceLog>();
                int _Time = 0;
                int _First_Event = 0;
                // GetTime                              
                if (BSSDK.BS_GetTime(H, ref _Time) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetTime(H, ref _Time) != 0)
                    {
                        // The retry pattern matches ReadLogsA, but the failure returns leave the
                        // socket open for the caller to close.
                        return false;
                    }
                }
                // read DeviceAllLogCount
                if (BSSDK.BS_GetLogCount(H, ref DeviceAllLogCount) != 0)
                {
                    Thread.Sleep(1000);
                    if (BSSDK.BS_GetLogCount(H, ref DeviceAllLogCount) != 0)
                    {
                        return false;
                    }
                }
                // The lookup uses DeviceID exactly as passed in.
                Device_DB Device = AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DeviceID);
                if (Device == null)
                {
                    return false;
                }
                AccessControlCommon.DateAndTimeFunctions objDttime = new AccessControlCommon.DateAndTimeFunctions();
                try
                {
                    // The start point matches ReadLogsA: one past the converted LastLogTime, or
                    // five days before now when the conversion throws.
                    _First_Event = Convert.ToInt32(objDttime.ConvertTypeDateTimeToSupremaTime(Device.LastLogTime) + 1);
                }
                catch (Exception)
                {
                    _First_Event = Convert.ToInt32(objDttime.ConvertTypeDateTimeToSupremaTime(DateTime.Now.AddDays(-5)));
                }
                switch (DeviceType)
                {
                    case AccessControlEnums.Enums.DeviceType.BioStation:
                    case AccessControlEnums.Enums.DeviceType.BioEntry:
                    case AccessControlEnums.Enums.DeviceType.BioLiteSolution:
                    case AccessControlEnums.Enums.DeviceType.XPass:
                    case AccessControlEnums.Enums.DeviceType.Slim:
                        {
                            logTotalCount = 0;
                            logCount = 0;
                            int recordCapacity = Math.Max(DeviceAllLogCount, 0);
                            IntPtr m_pRecords = Marshal.AllocHGlobal(recordCapacity * Marshal.SizeOf(typeof(BSLogRecord)));
                            if (DeviceType == AccessControlEnums.Enums.DeviceType.BioStation)
                            {
                                MaxNumberOfLogCountPerPacket = 1024 * 32;
                            }
                            else
                            {
                                MaxNumberOfLogCountPerPacket = 1024 * 8;
                            }
                            // The packet loop and buffer growth are the same as in ReadLogsA. A
                            // packet exactly at the limit requests another.
                            do
                            {
                                m_pRecords = EnsureLogBufferCapacity(m_pRecords, ref recordCapacity, logTotalCount + MaxNumberOfLogCountPerPacket, Marshal.SizeOf(typeof(BSLogRecord)));
                                IntPtr m_pRecord = new IntPtr(m_pRecords.ToInt64() + this.logTotalCount * Marshal.SizeOf(typeof(BSLogRecord)));
                                Thread.Sleep(100);
                                if (logTotalCount == 0)
                                {
                                    Result = BSSDK.BS_ReadLog(H, _First_Event, 0, ref logCount, m_pRecord);
                                }
                                else
                                {
                                    Result = BSSDK.BS_ReadNextLog(H, _First_Event, 0, ref logCount, m_pRecord);
                                }
                                if (Result != 0 || logCount < 0 || logCount > MaxNumberOfLogCountPerPacket)
                                {
                                    // Freeing the buffer is the only cleanup on this path, and the
                                    // handle stays open.
                                    Marshal.FreeHGlobal(m_pRecords);                                    
                                    return false;
                                }
                                logTotalCount += logCount;
                            }
                            while (logCount == MaxNumberOfLogCountPerPacket);
                            l_DeviceLog = new List<AccessControlViewModel.DeviceLog>();
                            for (int i = 0; i <= logTotalCount - 1; i++)
                            {
                                BSLogRecord BSLogRecord = (BSLogRecord)Marshal.PtrToStructure(new IntPtr(m_pRecords.ToInt64() + i * Marshal.SizeOf(typeof(BSLogRecord))), typeof(BSLogRecord));
                                if (BSLogRecord.eventType != 211 && BSLogRecord.eventType != 212)
                                {
                                    AccessControlViewModel.DeviceLog log = new AccessControlViewModel.DeviceLog();
                                    log.CardNO = "";
                                    log.DateTime = new DateTime(1970, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                    log.DeviceID = DeviceID;
                                    log.DeviceType = DeviceType;
                                    // DevIP comes from the IP argument rather than from a
                                    // DeviceList lookup.
                                    log.DevIP = IP;
                                    log.EventID = (int)BSLogRecord.eventType;
                                    log.RelayActivity = -1;
                                    log.DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? (int)BSLogRecord.tnaEvent : 255;
                                    log.UserID = (ulong)BSLogRecord.userID;
                                    log.UserLevel = -1;
                                    l_DeviceLog.Add(log);
                                }
                            }
                            Marshal.FreeHGlobal(m_pRecords);
                        } break;
                    default: break;
                }
                switch (DeviceType)
                {
                    case AccessControlEnums.Enums.DeviceType.XPassD2:
                    case AccessControlEnums.Enums.DeviceType.BioStation2:
                    case AccessControlEnums.Enums.DeviceType.FaceStation2:
                    case AccessControlEnums.Enums.DeviceType.Xpass2Slave:
                        {
                            this.logTotalCount = 0;
                            this.logCount = 0;
                            int recordCapacityEx = Math.Max(DeviceAllLogCount, 0);
                            IntPtr m_pRecordsEx = Marshal.AllocHGlobal(recordCapacityEx * Marshal.SizeOf(typeof(BSLogRecordEx)));
                            int maxLogCountPerPacketEx = 21845;
                            do
                            {
                                this.Result = -1;
                                m_pRecordsEx = EnsureLogBufferCapacity(m_pRecordsEx, ref recordCapacityEx, this.logTotalCount + maxLogCountPerPacketEx, Marshal.SizeOf(typeof(BSLogRecordEx)));
                                IntPtr m_pRecordEx = new IntPtr(m_pRecordsEx.ToInt64() + (this.logTotalCount * Marshal.SizeOf(typeof(BSLogRecordEx))));
                                Thread.Sleep(100);
                                if (this.logTotalCount == 0)
                                {
                                    this.Result = BSSDK.BS_ReadLogEx(H, _First_Event, 0, ref this.logCount, m_pRecordEx);
                                }
                                else
                                {
                                    this.Result = BSSDK.BS_ReadNextLogEx(H, _First_Event, 0, ref this.logCount, m_pRecordEx);
                                }
                                // A failed Ex packet returns false after freeing the buffer.
                                // Nothing read so far is stored.
                                if (this.Result != 0 || this.logCount < 0 || this.logCount > maxLogCountPerPacketEx)
                                {
                                    Marshal.FreeHGlobal(m_pRecordsEx);                                    
                                    return false;
                                }
                                this.logTotalCount += this.logCount;
                            }
                            while (this.logCount == maxLogCountPerPacketEx);
                            l_DeviceLog = new List<DeviceLog>();
                            for (int i = 0; i <= this.logTotalCount - 1; i++)
                            {
                                BSLogRecordEx BSLogRecord = (BSLogRecordEx)Marshal.PtrToStructure(new IntPtr(m_pRecordsEx.ToInt64() + (i * Marshal.SizeOf(typeof(BSLogRecordEx)))), typeof(BSLogRecordEx));
                                if ((BSLogRecord.eventType != 0xd3) && (BSLogRecord.eventType != 0xd4))
                                {
                                    AccessControlViewModel.DeviceLog log = new AccessControlViewModel.DeviceLog();
                                    log.CardNO = "";
                                    log.DateTime = new DateTime(1970, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                    log.DeviceID = DeviceID;
                                    log.DeviceType = DeviceType;
                                    log.DevIP = IP;
                                    log.EventID = (int)BSLogRecord.eventType;
                                    log.RelayActivity = -1;
                                    log.DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? BSLogRecord.tnaEvent : 255;
                                    log.UserID = (ulong)BSLogRecord.userID;
                                    log.UserLevel = -1;
                                    l_DeviceLog.Add(log);
                                }
                            }
                            Marshal.FreeHGlobal(m_pRecordsEx);
                        } break;
                    default: break;
                }
                // Storage and the last-read update follow the same rules as in ReadLogsA,
                // including the one-hour-back cap for future times.
                if (l_DeviceLog.Count > 0)
                {
                    DataTransfer objTransfer = new DataTransfer();
                    if (objTransfer.TransferLogsToTlbLogsAndTargetSoftwares(DeviceID, ref l_DeviceLog) == false)
                    {
                        return false;
                    }
                    if (DAL.SQLUpdatee.UpdateTblDeviceSetLastReadLog(l_DeviceLog.Count, 0, l_DeviceLog.Max(y => y.DateTime) > DateTime.Now ? DateTime.Now.AddHours(-1) : l_DeviceLog.Max(y => y.DateTime), DeviceID, false) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged under this method's name and reported as false. The handle
                // is left for the caller.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "ReadRemainLogsFromPreviousConnection", ex, "", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }
        /// <summary>
        /// Set Change  device data time in AutoDetacted mode that is appear fro Persian 1395
        /// </summary>
        /// <param name="H"></param>
        /// <param name="DevID"></param>
        public void CheckAddvencedDateTimeSettingsForSuprema1TypeA(int H, uint DevID)
        {
            try
            {

                // The IsActiveMehr block checks three Persian calendar moments: month 6 day 30
                // from 22:00 onward, all of month 6 day 31, and all of month 7 day 1. Because of
                // &&, IsSetTimerequired queries the device only when the flag is set. If Find
                // returns null, the exception is logged and rethrown.
                if (AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DevID).IsActiveMehr && IsSetTimerequired(H))
                {
                    PersianCalendar objPcalendar = new PersianCalendar();
                    // DateTime.Now is read anew in each condition, and the three checks are
                    // separate ifs rather than an else chain.
                    if (objPcalendar.GetMonth(DateTime.Now) == 6 && objPcalendar.GetDayOfMonth(DateTime.Now) == 30 && objPcalendar.GetHour(DateTime.Now) >= 22)
                    {
                        AccessControlCommon.DateAndTimeFunctions objSdt = new AccessControlCommon.DateAndTimeFunctions();
                        // A BS_SetTime return of 0 counts as success. Only then is operation
                        // result 2 written for DevID, and a failed set leaves the table untouched.
                        if (BSSDK.BS_SetTime(H, Convert.ToInt32(objSdt.ConvertLocalDateTimeToSupremaTime())) == 0)
                        {
                            DAL.SQLUpdatee objSqlUpdate = new DAL.SQLUpdatee();
                            objSqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID, 2, true);
                        }

                    }
                    if (objPcalendar.GetMonth(DateTime.Now) == 6 && objPcalendar.GetDayOfMonth(DateTime.Now) == 31)
                    {
                        AccessControlCommon.DateAndTimeFunctions objSdt = new AccessControlCommon.DateAndTimeFunctions();
                        if (BSSDK.BS_SetTime(H, Convert.ToInt32(objSdt.ConvertLocalDateTimeToSupremaTime())) == 0)
                        {
                            DAL.SQLUpdatee objSqlUpdate = new DAL.SQLUpdatee();
                            objSqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID, 2, true);
                        }
                    }
                    if (objPcalendar.GetMonth(DateTime.Now) == 7 && objPcalendar.GetDayOfMonth(DateTime.Now) == 1)
                    {
                        AccessControlCommon.DateAndTimeFunctions objSdt = new AccessControlCommon.DateAndTimeFunctions();
                        if (BSSDK.BS_SetTime(H, Convert.ToInt32(objSdt.ConvertLocalDateTimeToSupremaTime())) == 0)
                        {
                            DAL.SQLUpdatee objSqlUpdate = new DAL.SQLUpdatee();
                            objSqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID, 2, true);
                        }
                    }
                }
                // The Farvardin block runs independently of the one above. On Persian month 1 day
                // 2, when the clock is again found out of range, the time is set and operation
                // result 1 is recorded. IsSetTimerequired queries the device again here.
                if (AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DevID).IsActiveFarvardin && IsSetTimerequired(H))
                {
                    PersianCalendar objPcalendar = new PersianCalendar();
                    if (objPcalendar.GetMonth(DateTime.Now) == 1 && objPcalendar.GetDayOfMonth(DateTime.Now) == 2)
                    {
                        AccessControlCommon.DateAndTimeFunctions objSdt = new AccessControlCommon.DateAndTimeFunctions();
                        if (BSSDK.BS_SetTime(H, Convert.ToInt32(objSdt.ConvertLocalDateTimeToSupremaTime())) == 0)
                        {
                            DAL.SQLUpdatee objSqlUpdate = new DAL.SQLUpdatee();
                            objSqlUpdate.UpdateTblDeviceSetOperationResultWhereDevID(DevID, 1, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under DeviceTimeSettings and then rethrown, so the
                // caller's own catch decides the outcome.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DeviceTimeSettings, "CheckAddvencedDateTimeSettings", ex, "", System.Diagnostics.EventLogEntryType.Error);
                throw;
            }

        }
        /// <summary>
        /// check if Added time is equal to device time 
        /// </summary>
        /// <param name="H"></param>
        public bool IsSetTimerequired(int H)
        {
            try
            {
                // Compares the device clock with the local time converted to the same Suprema
                // format, and reports true when they are more than 300 apart. Example: device 1000
                // and local 1400 differ by 400, giving true, while 1200 and 1400 give false.
                int deviceTime = 0;
                // If this call leaves deviceTime at 0, the gap to the local value is large and the
                // method returns true.
                BSSDK.BS_GetTime(H, ref deviceTime);
                AccessControlCommon.DateAndTimeFunctions objSdt1 = new AccessControlCommon.DateAndTimeFunctions();
                int syncDateTimeSuprema1Format = Convert.ToInt32(objSdt1.ConvertLocalDateTimeToSupremaTime());
                if (System.Math.Abs(syncDateTimeSuprema1Format - deviceTime) > 300)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Any exception counts as needing a time set.
                return true;
            }
        }
        /// <summary>
        /// Call the  method for restore logs of suprema1 type A  device that  that not  restored  from device and restore with date time filter
        /// </summary>
        /// <param name="DeviceIP"></param>
        /// <param name="DevType"></param>
        /// <param name="FromDateTime"></param>
        /// <param name="ToDateTime"></param>
        /// <param name="UserID"></param>
        /// <param name="DeviceID"></param>
        /// <param name="IsDeviceDisableDuringRecovery"></param>
        /// <param name="RecordList"></param>
        /// <param name="ResultCode"></param>
        /// <returns></returns>
        public bool RecoverBST_bln_BEP_xpss_SLIMs(string DeviceIP, AccessControlEnums.Enums.DeviceType DevType, DateTime FromDateTime, DateTime ToDateTime, uint UserID, uint DeviceID,int IsDeviceDisableDuringRecovery, ref List<AccessControlViewModel.DeviceLog> RecordList, ref ushort ResultCode)
        {            
            // IsSuprema1DevicesBusy is raised while the device is held and cleared before every
            // return, including the unsupported-type path and the catch.
            try
            {                
                // Only the five legacy types are recovered here. Any other DevType falls to the
                // end and returns false with ResultCode 0.
                switch (DevType)
                {
                    case AccessControlEnums.Enums.DeviceType.BioStation:
                    case AccessControlEnums.Enums.DeviceType.BioEntry:
                    case AccessControlEnums.Enums.DeviceType.BioLiteSolution:
                    case AccessControlEnums.Enums.DeviceType.XPass:
                    case AccessControlEnums.Enums.DeviceType.Slim:
                        {                           
                            GlobalVariabl.IsSuprema1DevicesBusy = true;
                            ResultCode = 0;
                            int H = -1;
                            // ConnectToDevice fills H and receives ResultCode by ref. On failure
                            // the method returns false with whatever code was left there.
                            if (!ConnectionManager.ConnectToDevice(DeviceID, IsDeviceDisableDuringRecovery, ref H, ref ResultCode))
                            {                                
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                            AccessControlCommon.DateAndTimeFunctions objdatetimeFuntion = new AccessControlCommon.DateAndTimeFunctions();
                            logTotalCount = 0;
                            logCount = 0;
                            // One retry after a second. A second failure closes the connection and
                            // returns false with ResultCode 0xd4.
                            if (BSSDK.BS_GetLogCount(H, ref DeviceAllLogCount) != 0)
                            {
                                Thread.Sleep(1000);
                                if (BSSDK.BS_GetLogCount(H, ref DeviceAllLogCount) != 0)
                                {
                                    ResultCode = 0xd4;
                                    ConnectionManager.CloseConnection(DeviceID, H);
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }
                            }
                            // Buffer sizing and packet limits follow the incremental readers: the
                            // count is clamped to zero, BioStation uses 32768 per packet and the
                            // others 8192.
                            int recordCapacity = Math.Max(DeviceAllLogCount, 0);
                            IntPtr m_pRecords = Marshal.AllocHGlobal(recordCapacity * Marshal.SizeOf(typeof(BSLogRecord)));
                            if (DevType == AccessControlEnums.Enums.DeviceType.BioStation)
                            {
                                MaxNumberOfLogCountPerPacket = 1024 * 32;
                            }
                            else
                            {
                                MaxNumberOfLogCountPerPacket = 1024 * 8;
                            }
                            do
                            {
                                m_pRecords = EnsureLogBufferCapacity(m_pRecords, ref recordCapacity, logTotalCount + MaxNumberOfLogCountPerPacket, Marshal.SizeOf(typeof(BSLogRecord)));
                                IntPtr m_pRecord = new IntPtr(m_pRecords.ToInt64() + this.logTotalCount * Marshal.SizeOf(typeof(BSLogRecord)));
                                Thread.Sleep(100);
                                if (logTotalCount == 0)
                                {
                                    // Both bounds are converted to Suprema time on every request.
                                    // The second argument is ToDateTime here, whereas the
                                    // incremental readers pass 0.
                                    Result = BSSDK.BS_ReadLog(H, (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(FromDateTime),
                                                                  (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(ToDateTime), ref logCount, m_pRecord);
                                }
                                else
                                {
                                    Result = BSSDK.BS_ReadNextLog(H, (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(FromDateTime),
                                                                     (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(ToDateTime), ref logCount, m_pRecord);
                                }
                                // A failed packet frees the buffer, closes the connection and sets
                                // ResultCode 0x1CE. RecordList is untouched because decoding
                                // happens only after the loop.
                                if (Result != 0 || logCount < 0 || logCount > MaxNumberOfLogCountPerPacket)
                                {
                                    Marshal.FreeHGlobal(m_pRecords);
                                    ResultCode = 0x1CE;
                                    ConnectionManager.CloseConnection(DeviceID, H);
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    return false;
                                }
                                logTotalCount += logCount;
                            }
                            while (logCount == MaxNumberOfLogCountPerPacket);
                            // RecordList is appended to, not cleared, so entries the caller
                            // already had stay in front. Unlike the storing readers, no event
                            // types are dropped here.
                            for (int i = 0; i <= logTotalCount - 1; i++)
                            {
                                BSLogRecord BSLogRecord = (BSLogRecord)Marshal.PtrToStructure(new IntPtr(m_pRecords.ToInt64() + i * Marshal.SizeOf(typeof(BSLogRecord))), typeof(BSLogRecord));
                                DateTime DateTime = new DateTime(1970, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                // A UserID of 0 takes every record, and any other value keeps only
                                // records whose userID equals it.
                                if (UserID == 0)
                                {
                                    RecordList.Add(new AccessControlViewModel.DeviceLog { DateTime = DateTime, CardNO = "", DeviceID = DeviceID, DevIP = DeviceIP, DeviceType = DevType, EventID = (int)BSLogRecord.eventType, DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? (int)BSLogRecord.tnaEvent : 255, UserID = (ulong)BSLogRecord.userID });
                                }
                                else
                                {
                                    if (UserID == BSLogRecord.userID)

                                        RecordList.Add(new AccessControlViewModel.DeviceLog { DateTime = DateTime, CardNO = "", DeviceID = DeviceID, DevIP = DeviceIP, DeviceType = DevType, EventID = (int)BSLogRecord.eventType, DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? (int)BSLogRecord.tnaEvent : 255, UserID = (ulong)BSLogRecord.userID });
                                }
                            }
                            Marshal.FreeHGlobal(m_pRecords);
                            ConnectionManager.CloseConnection(DeviceID, H);
                            // 1000 is the success code. It is set after the buffer is freed and
                            // the connection closed.
                            ResultCode = 1000;
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            return true;
                        }
                      
                    default: break;
                }
                // Only unsupported types reach here.
                ResultCode = 0;
               
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
            catch (Exception ex)
            {
                // The exception is logged and the busy flag cleared. Any handle opened before the
                // throw is not closed on this path.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "RecoverBST_bln_BEP_xpss_SLIMs", ex, "", System.Diagnostics.EventLogEntryType.Error);               
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }
        }
        /// <summary>
        /// Call the  method for restore logs of suprema1type B  device that  that not  restored  from device and restore with date time filter
        /// </summary>
        /// <param name="DeviceIP"></param>
        /// <param name="DevType"></param>
        /// <param name="FromDateTime"></param>
        /// <param name="ToDateTime"></param>
        /// <param name="UserID"></param>
        /// <param name="DeviceID"></param>
        /// <param name="IsDeviceDisableDuringRecovery"></param>
        /// <param name="RecordList"></param>
        /// <param name="ResultCode"></param>
        /// <returns></returns>
        public bool RecoverFST_BST2_XST_DST(string DeviceIP, AccessControlEnums.Enums.DeviceType DevType, DateTime FromDateTime, DateTime ToDateTime, uint UserID, uint DeviceID, int IsDeviceDisableDuringRecovery, ref List<AccessControlViewModel.DeviceLog> RecordList, ref ushort ResultCode)
        {
            // This follows the same contract as the legacy recovery, but for the four
            // BSLogRecordEx types: busy flag, ConnectToDevice, ranged packet reads, optional user
            // filter, and ResultCode 1000 on success.
            try
            {
                switch (DevType)
                {
                    case AccessControlEnums.Enums.DeviceType.XPassD2:
                    case AccessControlEnums.Enums.DeviceType.BioStation2:
                    case AccessControlEnums.Enums.DeviceType.FaceStation2:
                    case AccessControlEnums.Enums.DeviceType.Xpass2Slave:
                        {                           
                            GlobalVariabl.IsSuprema1DevicesBusy = true;
                            ResultCode = 0;                            
                            int H = -1;
                            if (!ConnectionManager.ConnectToDevice(DeviceID, IsDeviceDisableDuringRecovery, ref H, ref ResultCode))
                            {                                
                                GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                            AccessControlCommon.DateAndTimeFunctions objdatetimeFuntion = new AccessControlCommon.DateAndTimeFunctions();
                            this.logTotalCount = 0;
                            this.logCount = 0;
                            int maxLogCountPerPacket = 0;
                            // A failed BS_GetLogCount is not retried here. The first failure
                            // closes the connection and returns false with ResultCode 0xd4.
                            Result = BSSDK.BS_GetLogCount(H, ref DeviceAllLogCount);
                            if (Result != 0)
                            {
                              
                                    ResultCode = 0xd4;                                    
                                    ConnectionManager.CloseConnection(DeviceID, H);
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                return false;
                            }
                            int recordCapacityEx = Math.Max(DeviceAllLogCount, 0);
                            IntPtr m_pRecordsEx = Marshal.AllocHGlobal(recordCapacityEx * Marshal.SizeOf(typeof(BSLogRecordEx)));
                            // The Ex packet limit is the same 21845 used by the incremental Ex
                            // readers.
                            maxLogCountPerPacket = 21845;
                            do
                            {
                                m_pRecordsEx = EnsureLogBufferCapacity(m_pRecordsEx, ref recordCapacityEx, this.logTotalCount + maxLogCountPerPacket, Marshal.SizeOf(typeof(BSLogRecordEx)));
                                IntPtr m_pRecordEx = new IntPtr(m_pRecordsEx.ToInt64() + (this.logTotalCount * Marshal.SizeOf(typeof(BSLogRecordEx))));
                                Thread.Sleep(100);
                                if (this.logTotalCount == 0)
                                {
                                    // The first packet comes from BS_ReadLogEx, and later ones
                                    // from BS_ReadNextLogEx, with the same converted From and To
                                    // bounds.
                                    Result = BSSDK.BS_ReadLogEx(H, (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(FromDateTime), (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(ToDateTime), ref logCount, m_pRecordEx);
                                }
                                else
                                {
                                    Result = BSSDK.BS_ReadNextLogEx(H, (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(FromDateTime), (int)objdatetimeFuntion.ConvertTypeDateTimeToSupremaTime(ToDateTime), ref logCount, m_pRecordEx);
                                }
                                // A bad packet frees the buffer, releases the connection and busy
                                // flag, and returns 0x1ce.
                                if (Result != 0 || logCount < 0 || logCount > maxLogCountPerPacket)
                                {
                                    Marshal.FreeHGlobal(m_pRecordsEx);
                                    ConnectionManager.CloseConnection(DeviceID, H);
                                    GlobalVariabl.IsSuprema1DevicesBusy = false;
                                    ResultCode = 0x1ce;
                                    return false;
                                }
                                logTotalCount += logCount;
                            }
                            while (logCount == maxLogCountPerPacket);
                            for (int i = 0; i <= logTotalCount - 1; i++)
                            {
                                BSLogRecordEx BSLogRecord = (BSLogRecordEx)Marshal.PtrToStructure(new IntPtr(m_pRecordsEx.ToInt64() + (i * Marshal.SizeOf(typeof(BSLogRecordEx)))), typeof(BSLogRecordEx));
                                // The base date is written as a hexadecimal year literal.
                                // eventTime seconds are added to it as in the other readers.
                                DateTime DateTime = new DateTime(0x7b2, 1, 1).AddSeconds(BSLogRecord.eventTime);
                                if (UserID == 0)
                                {
                                    // tnaEvent is copied, except that 65535 becomes 255.
                                    RecordList.Add(new DeviceLog { DateTime = DateTime, CardNO = "", DeviceID = DeviceID, DevIP = DeviceIP,DeviceType = DevType, DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? BSLogRecord.tnaEvent : 255, EventID = (int)BSLogRecord.eventType, UserID = (ulong)BSLogRecord.userID });
                                }
                                else
                                {
                                    if (UserID == BSLogRecord.userID)

                                        RecordList.Add(new DeviceLog { DateTime = DateTime, CardNO = "", DeviceID = DeviceID, DevIP = DeviceIP, DeviceType = DevType, DeviceTNA = (BSLogRecord.tnaEvent != 65535) ? BSLogRecord.tnaEvent : 255, EventID = (int)BSLogRecord.eventType, UserID = (ulong)BSLogRecord.userID });
                                }
                            }
                            Marshal.FreeHGlobal(m_pRecordsEx);
                            ConnectionManager.CloseConnection(DeviceID, H);
                            GlobalVariabl.IsSuprema1DevicesBusy = false;
                            // Success sets 1000 only after the connection is closed and the busy
                            // flag cleared.
                            ResultCode = 1000;
                            return true;
                        }
                       
                        default: break;
                }
                // Types outside the four Ex types end here with false and ResultCode 0.
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                ResultCode = 0;
                return false;
            }
            catch (Exception ex)
            {
                // Logged under this method's name. The busy flag is cleared so other operations
                // are not blocked after a failure.
                AccessControlCommon.ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.DevicesLayer, "RecoverFST_BST2_XST_DST", ex, "", System.Diagnostics.EventLogEntryType.Error);                
                GlobalVariabl.IsSuprema1DevicesBusy = false;
                return false;
            }

        }
        /// <summary>
        /// Grows an HGlobal block so it holds requiredCount records of recordSize bytes, and
        /// reallocates to exactly that size before updating capacity. A request that already fits
        /// returns the buffer untouched. Callers must keep the returned pointer because
        /// ReAllocHGlobal can move the block. The byte size is computed as a long, so 21845 records
        /// of 100 bytes each give 2184500 bytes without passing through int.
        /// </summary>
        private static IntPtr EnsureLogBufferCapacity(IntPtr buffer, ref int capacity, int requiredCount, int recordSize)
        {
            if (requiredCount > capacity)
            {
                buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr((long)requiredCount * recordSize));
                capacity = requiredCount;
            }
            return buffer;
        }
    }
}
