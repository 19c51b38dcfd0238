/*
 * Writes device settings and status and keeps the loaded device list in step. Settings live in
 * tblDevices. Status values live in one tblDeviceStatus row per DevID, which each upsert creates
 * on first use and later updates one column at a time, leaving the other columns unchanged. Where
 * a value is also a Device_DB property, Loaded finds the device in the global DeviceList by Id and
 * changes it too. A device that is not in that list is written to the table only.
 */
using System;
using AccessControlViewModel;

namespace DAL
{
    public partial class SQLUpdatee
    {
        /// <summary>
        /// Returns null when no loaded device has that Id.
        /// </summary>
        static Device_DB Loaded(uint DevID)
        {
            return AccessControlCommon.GlobalVariabl.DeviceList.Find(x => x.Id == DevID);
        }

        /// <summary>Stores the time of the newest log read from a device, in the table and in the loaded device list.</summary>
        public static bool UpdateTblDeviceSetLastReadLog(int LogCount, uint LastLogID, DateTime LastLogTime, uint DevID, bool Unused)
        {
            // The time is stored as text such as "2024-03-05 14:05:09". The status upsert runs
            // only if the first update succeeded.
            if (!DataBase.Execute("UPDATE tblDevices SET LastLogTime = @p0 WHERE Id = @p1", LastLogTime.ToString("yyyy-MM-dd HH:mm:ss"), (long)DevID)
                || !DataBase.Execute("INSERT INTO tblDeviceStatus (DevID, LastReadLogCount) VALUES (@p0, @p1) ON CONFLICT (DevID) DO UPDATE SET LastReadLogCount = excluded.LastReadLogCount", (long)DevID, LogCount))
            {
                return false;
            }
            // The loaded device changes only after both writes succeeded.
            Device_DB device = Loaded(DevID);
            if (device != null)
            {
                device.LastLogTime = LastLogTime;
            }
            return true;
        }

        /// <summary>Stores the result of the last automatic operation on a device (1 = Farvardin, 2 = Mehr clock reset).</summary>
        public bool UpdateTblDeviceSetOperationResultWhereDevID(uint DevID, int Result, bool Unused)
        {
            // Creates the status row if needed, otherwise changes only OperationResult.
            return DataBase.Execute("INSERT INTO tblDeviceStatus (DevID, OperationResult) VALUES (@p0, @p1) ON CONFLICT (DevID) DO UPDATE SET OperationResult = excluded.OperationResult", (long)DevID, Result);
        }

        public bool SetDeviceCommunicationStatus(uint DevID, int Status)
        {
            return DataBase.Execute("INSERT INTO tblDeviceStatus (DevID, CommunicationStatus) VALUES (@p0, @p1) ON CONFLICT (DevID) DO UPDATE SET CommunicationStatus = excluded.CommunicationStatus", (long)DevID, Status);
        }

        /// <summary>Writes the card settings whose _Flag is set (card type in tblDevices and the loaded device list, card ID layout in tblDeviceStatus).</summary>
        public bool UpdateDeviceSettingsFieldWhereID(uint DevID, DeviceDBSettingsField Fields, bool Unused)
        {
            // The card type goes to the table first, and the loaded device follows only on
            // success.
            if (Fields.CardType_Flag)
            {
                if (!DataBase.Execute("UPDATE tblDevices SET CardType = @p0 WHERE Id = @p1", Fields.CardType, (long)DevID))
                {
                    return false;
                }
                Device_DB device = Loaded(DevID);
                if (device != null)
                {
                    device.CardType = Fields.CardType;
                }
            }
            // Each status column is written only when its flag is set. The && chain stops at the
            // first failed write and skips the later ones, and when no flag is set the method
            // returns true.
            return (!Fields.CardIDBitOrder_Flag || DataBase.Execute("INSERT INTO tblDeviceStatus (DevID, CardIDBitOrder) VALUES (@p0, @p1) ON CONFLICT (DevID) DO UPDATE SET CardIDBitOrder = excluded.CardIDBitOrder", (long)DevID, Fields.CardIDBitOrder))
                && (!Fields.CardIDByteOrder_Flag || DataBase.Execute("INSERT INTO tblDeviceStatus (DevID, CardIDByteOrder) VALUES (@p0, @p1) ON CONFLICT (DevID) DO UPDATE SET CardIDByteOrder = excluded.CardIDByteOrder", (long)DevID, Fields.CardIDByteOrder))
                && (!Fields.CardIDType_Flag || DataBase.Execute("INSERT INTO tblDeviceStatus (DevID, CardIDType) VALUES (@p0, @p1) ON CONFLICT (DevID) DO UPDATE SET CardIDType = excluded.CardIDType", (long)DevID, Fields.CardIDType));
        }

        public bool UpdateDeviceIPWhereID(uint DevID, string Ip)
        {
            // The loaded device takes the new address before the table write, and keeps it
            // whatever that write returns.
            Device_DB device = Loaded(DevID);
            if (device != null)
            {
                device.Ip = Ip;
            }
            return DataBase.Execute("UPDATE tblDevices SET Ip = @p0 WHERE Id = @p1", Ip, (long)DevID);
        }

        public bool UpdateDevicePortWhereID(uint DevID, int Port)
        {
            Device_DB device = Loaded(DevID);
            if (device != null)
            {
                // The int is narrowed to the ushort property, so values from 0 to 65535 carry over
                // unchanged.
                device.Port = (ushort)Port;
            }
            return DataBase.Execute("UPDATE tblDevices SET Port = @p0 WHERE Id = @p1", Port, (long)DevID);
        }
    }
}
