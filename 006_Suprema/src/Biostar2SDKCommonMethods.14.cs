/*
 * Writes access-control data to BioStar 2 terminals and reads it back through the SDK context in
 * GlobalVariabl.Suprema2Context. SetASSettings and GetAllUserAG each connect to the device, do
 * their work and disconnect in a finally block, reporting the outcome through ResultCode. SetDoor
 * instead relies on a connection the caller already holds. View-model time slots become device day
 * schedules through ConvertTimeSlotToDaySchedule and ConvertStringTimeToMinutes. Thrown exceptions
 * are written to the application log and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using AccessControlViewModel;
using AccessControlCommon;
using AccessControlEnums;
using System.Diagnostics;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        #region Access Control

        /// <summary>
        /// Writes one door, ID doorId and named name, whose entry reader is the device in devId. It does not connect, so
        /// the caller must already hold a connection. The door schedules of the access levels point at this door ID.
        /// </summary>
        public Boolean SetDoor(UInt32 devId, UInt32 doorId, String name)
        {
            try
            {
                BS2Door Door = Util.AllocateStructure<BS2Door>();
                Door.doorID = doorId;
                Door.entryDeviceID = devId;
                Byte[] bytes = Encoding.UTF8.GetBytes(name);
                // A name longer than the device field is cut to the field's length in bytes, which
                // can split a multi-byte UTF-8 character.
                Array.Copy(bytes, Door.name, Math.Min(bytes.Length, Door.name.Length));
                // The struct is marshalled into unmanaged memory for the call and freed right
                // after it.
                IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Door)));
                Marshal.StructureToPtr(Door, buffer, false);
                BS2ErrorCode errorCode = (BS2ErrorCode)API.BS2_SetDoor(GlobalVariabl.Suprema2Context, devId, buffer, (UInt32)1);
                Marshal.FreeHGlobal(buffer);
                return errorCode == Suprema.BS2ErrorCode.BS_SDK_SUCCESS;
            }
            catch (Exception e)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SDK, "SetDoor", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Replaces every access schedule on the device with AllSettings.AS, with the result codes of SetAGSettings
        /// (392 connection failed, 640 a write failed, 1000 success). The time slots go back to the device periods in the
        /// order GetAccessControlSettings reads them: periods 0..4 from slots 4, 2, 1, 3, 5; an empty slot is an empty period.
        /// </summary>
        public Boolean SetASSettings(UInt32 DevID, String IP, UInt16 Port, UInt32 ConType, Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {
            // Connect takes the timeout by ref.
            UInt32 Timeout = 500;
            try
            {
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref this.BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                // All of the device's schedules are cleared first, so a failed write later leaves
                // only the schedules written so far. The schedule calls address the device by
                // AllSettings.ID, while DevID is used to connect and disconnect.
                BS2ErrorCode errorCode = (BS2ErrorCode)API.BS2_RemoveAllAccessSchedule(GlobalVariabl.Suprema2Context, AllSettings.ID);
                if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 640;
                    return false;
                }
                foreach (Suprema2AccessSchedule item in AllSettings.AS)
                {
                    CSP_BS2Schedule Schedule = new CSP_BS2Schedule();
                    Schedule.id = Convert.ToUInt32(item.ID);
                    Schedule.name = new byte[48];
                    Byte[] bytes = Encoding.UTF8.GetBytes(item.Name ?? "");
                    // A name must fit in 48 UTF-8 bytes. A longer name throws, which ends in the
                    // catch with false and ResultCode left unchanged.
                    Array.Copy(bytes, Schedule.name, bytes.Length);
                    Schedule.isDaily = (byte)(item.IsDaily ? 1 : 0);
                    if (item.IsDaily)
                    {
                        List<Suprema2TimeSlot> days = item.DailyDetail ?? new List<Suprema2TimeSlot>();
                        // A daily schedule takes StartDate in device time and one day schedule per
                        // DailyDetail entry; more than 255 entries throw in Convert.ToByte.
                        Schedule.scheduleUnion.daily.startDate = (uint)DateAndTimeFunctions.ConvertDateTimeToSupremaTime(item.StartDate);
                        Schedule.scheduleUnion.daily.numDays = Convert.ToByte(days.Count);
                        Schedule.scheduleUnion.daily.schedule = new CSP_BS2DaySchedule[days.Count];
                        for (int j = 0; j < days.Count; j++)
                        {
                            Schedule.scheduleUnion.daily.schedule[j] = ConvertTimeSlotToDaySchedule(days[j]);
                        }
                    }
                    else
                    {
                        Suprema2WeeklyAccessSchedule week = item.WeeklyDetail ?? new Suprema2WeeklyAccessSchedule();
                        // Weekly day schedules run from Sunday to Saturday. A missing week or a
                        // missing day becomes a day with no periods.
                        Suprema2TimeSlot[] days = { week.Sunday, week.Monday, week.Tuesday, week.Wednesday, week.Thirsday, week.Friday, week.Saturday };
                        Schedule.scheduleUnion.weekly.schedule = new CSP_BS2DaySchedule[7];
                        for (int j = 0; j < 7; j++)
                        {
                            Schedule.scheduleUnion.weekly.schedule[j] = ConvertTimeSlotToDaySchedule(days[j]);
                        }
                    }
                    // Schedules are written one at a time, and the first failure stops the loop
                    // with 640.
                    errorCode = API.CSP_BS2_SetAccessSchedule(GlobalVariabl.Suprema2Context, AllSettings.ID, new CSP_BS2Schedule[] { Schedule }, (UInt32)1);
                    if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 640;
                        return false;
                    }
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception e)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SDK, "SetASSettings", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Runs on every path, including after a failed connect.
                Disconnect(DevID, ConType, ref this.BS2ErrorCode);
            }
        }

        //The time slot's "HH:mm" pairs become the 5 device periods (0..4 from slots 4, 2, 1, 3, 5); a missing slot stays 00:00-00:00.
        private static CSP_BS2DaySchedule ConvertTimeSlotToDaySchedule(Suprema2TimeSlot slot)
        {
            slot = slot ?? new Suprema2TimeSlot();
            // Fixed mapping: for k = 0 to 4, period k takes slot 4, 2, 1, 3 and 5.
            string[,] pairs = { { slot.From4, slot.To4 }, { slot.From2, slot.To2 }, { slot.From1, slot.To1 }, { slot.From3, slot.To3 }, { slot.From5, slot.To5 } };
            CSP_BS2DaySchedule day = new CSP_BS2DaySchedule { periods = new CSP_BS2TimePeriod[5] };
            for (int k = 0; k < 5; k++)
            {
                day.periods[k].startTime.minutes = ConvertStringTimeToMinutes(pairs[k, 0]);
                day.periods[k].endTime.minutes = ConvertStringTimeToMinutes(pairs[k, 1]);
                // numPeriods ends as the index of the last non-empty period plus one. For example,
                // only slot 2 set to 08:00-12:00 gives period 1 = 480-720 and numPeriods 2, with
                // period 0 empty but still counted.
                if (day.periods[k].startTime.minutes != 0 || day.periods[k].endTime.minutes != 0)
                {
                    day.numPeriods = (byte)(k + 1);
                }
            }
            return day;
        }

        //"HH:mm" to minutes since midnight; an empty text is 0.
        private static ushort ConvertStringTimeToMinutes(string time)
        {
            if (string.IsNullOrEmpty(time))
            {
                return 0;
            }
            string[] parts = time.Split(':');
            // For example, "08:30" gives 510 and "8" gives 480; a part that is not a number
            // throws.
            return (ushort)(Convert.ToInt32(parts[0]) * 60 + (parts.Length > 1 ? Convert.ToInt32(parts[1]) : 0));
        }

        /// <summary>
        /// Reads the access groups of every user on the device into users (one entry a user, its non-zero group IDs).
        /// ResultCode 392 means the connection failed, 639 a read failed, and 1000 success.
        /// </summary>
        public Boolean GetAllUserAG(UInt32 DevID, String IP, UInt16 Port, UInt32 ConType, ref List<Suprema2UserAccessGroups> users, ref ushort ResultCode)
        {
            UInt32 Timeout = 500;
            try
            {
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref this.BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                IntPtr pKey = IntPtr.Zero;
                UInt32 count = 0;
                // Returns an unmanaged buffer of all user IDs and their count, which is released
                // with BS2_ReleaseObject on the paths below.
                BS2ErrorCode errorCode = (BS2ErrorCode)API.BS2_GetUserList(GlobalVariabl.Suprema2Context, DevID, out pKey, out count, null);
                if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 639;
                    return false;
                }
                // users is replaced only after the ID list is read, so a failed connect or list
                // read leaves the caller's list as it was.
                users = new List<Suprema2UserAccessGroups>();
                BS2UserBlob[] userObject = new BS2UserBlob[Constants.BS_SDK_USER_COUNT_PER_QUERY_MAX];
                UInt32 boundary = 0;
                while (boundary < count)
                {
                    // Users are read in batches of at most BS_SDK_USER_COUNT_PER_QUERY_MAX. With a
                    // count of 2.5 times that maximum, the batches are full, full, then half, and
                    // userObject is reused for each one.
                    UInt32 batch = Math.Min(count - boundary, (UInt32)Constants.BS_SDK_USER_COUNT_PER_QUERY_MAX);
                    // 0x101: the user record and its access groups only.
                    errorCode = (BS2ErrorCode)API.BS2_GetUserDatas(GlobalVariabl.Suprema2Context, DevID, pKey + (int)(boundary * (UInt32)BS2SizeOf.UserID), batch, userObject, 0x101);
                    if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        // Released here because this early return skips the release further down.
                        API.BS2_ReleaseObject(pKey);
                        ResultCode = 639;
                        return false;
                    }
                    for (int i = 0; i < batch; i++)
                    {
                        Suprema2UserAccessGroups Item = new Suprema2UserAccessGroups
                        {
                            ID = Convert.ToUInt64(Encoding.ASCII.GetString(userObject[i].user.userID).TrimEnd('\0')),
                            AccessGroups = new List<uint>()
                        };
                        foreach (UInt32 u in userObject[i].accessGroupId)
                        {
                            // Unused group slots hold 0 and are skipped.
                            if (u != 0)
                                Item.AccessGroups.Add(u);
                        }
                        users.Add(Item);
                    }
                    boundary += batch;
                }
                if (pKey != IntPtr.Zero)
                {
                    API.BS2_ReleaseObject(pKey);
                }
                ResultCode = 1000;
                return true;
            }
            catch (Exception e)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SDK, "GetAllUserAG", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            }
            finally
            {
                Disconnect(DevID, ConType, ref this.BS2ErrorCode);
            }
        }

        #endregion
    }
}
