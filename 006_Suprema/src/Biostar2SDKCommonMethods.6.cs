/*
 * Moves access-control configuration between a Suprema device and the Suprema2DeviceAllSettings
 * model through the SDK bindings in API. Reading pulls access groups, access levels and schedules
 * for the device addressed by AllSettings.ID and copies each unmanaged record into model lists.
 * Writing groups or levels opens a connection with Connect, wipes the device's existing entries,
 * pushes each model entry in its own call, and always calls Disconnect in finally. Failures are
 * reported as a false return plus a code in the ref ResultCode: 392 after a failed connect, 639
 * after a failed read, 640 after a failed write, and 1000 after a successful write. Exceptions are
 * logged to the event log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using AccessControlViewModel;
using AccessControlCommon;
using AccessControlEnums;
using System.Threading;
using System.Diagnostics;
using DAL;

namespace Suprema
{
    public partial class Biostar2SDKCommonMethods
    {
        #region Access Control

        /// <summary>
        /// Reads groups, then levels, then schedules, in that fixed order, without calling Connect
        /// itself. Each list property is replaced with a fresh list just before its SDK call, so
        /// earlier contents are dropped. A failure at a later step returns false with the earlier
        /// lists already filled. ResultCode is written only on failure.
        /// </summary>
        public Boolean GetAccessControlSettings(ref Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {
            try
            {
                BS2ErrorCode errorCode;
                UInt32 NumAG;
                AllSettings.AG = new List<Suprema2AccessGroup>();
                // The SDK allocates the group array and returns its pointer in the class-level
                // field accessGroupObj. The array stays in unmanaged memory until
                // BS2_ReleaseObject below.
                errorCode = (BS2ErrorCode)API.BS2_GetAllAccessGroup(GlobalVariabl.Suprema2Context, AllSettings.ID,
                                                                        out accessGroupObj,
                                                                        out NumAG);

                if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 639;
                    return false;
                }
                if (NumAG > 0)
                {
                    IntPtr iter = accessGroupObj;
                    // Records are laid out back to back, so stepping by the marshalled size of
                    // BS2AccessGroup reaches each element in turn. The cast through long keeps the
                    // pointer arithmetic valid for both 32-bit and 64-bit pointers.
                    int size = Marshal.SizeOf(typeof(BS2AccessGroup));
                    Suprema2AccessGroup Item;
                    for (int i = 0; i < (int)NumAG; i++)
                    {
                        BS2AccessGroup accessGRoup = (BS2AccessGroup)Marshal.PtrToStructure(iter, typeof(BS2AccessGroup));

                        // The name bytes are decoded as UTF-8 and trailing NUL padding is trimmed,
                        // so "Lobby" followed by zero bytes comes back as "Lobby".
                        Item = new Suprema2AccessGroup
                        {
                            AccessLevels = new List<uint>(),
                            FloorLevels = new List<uint>(),
                            Name = Encoding.UTF8.GetString(accessGRoup.name).TrimEnd('\0'),
                            ID = accessGRoup.id
                        };

                        // Zero entries in the fixed-size arrays are treated as unused slots and
                        // skipped. For example, accessLevels {3, 0, 7, 0, ...} yields [3, 7]. Both
                        // loops read through the same levelUnion field.
                        foreach (UInt32 u in accessGRoup.levelUnion.accessLevels)
                        {
                            if (u != 0)
                                Item.AccessLevels.Add(u);
                        }
                        foreach (UInt32 u in accessGRoup.levelUnion.floorLevels)
                        {
                            if (u != 0)
                                Item.FloorLevels.Add(u);
                        }

                        AllSettings.AG.Add(Item);
                        // Advances to the next record; the structure copied by PtrToStructure no
                        // longer depends on the SDK buffer.
                        iter = (IntPtr)((long)iter + size);
                    }
                    // Safe to release only after the loop, because every record has already been
                    // copied into managed objects.
                    API.BS2_ReleaseObject(accessGroupObj);
                }

                UInt32 numDoors = 0;
                
                IntPtr doorObjTemp = IntPtr.Zero;

                errorCode = (BS2ErrorCode)API.BS2_GetAllDoor(GlobalVariabl.Suprema2Context,
                                                               AllSettings.ID,
                                                               out doorObjTemp,
                                                               out numDoors);

                if (numDoors > 0)
                {
                    IntPtr iter = doorObjTemp;
                    int size = Marshal.SizeOf(typeof(BS2Door));
                    for (int i = 0; i < (int)numDoors; i++)
                    {
                        BS2Door Door = (BS2Door)Marshal.PtrToStructure(iter, typeof(BS2Door));

                        iter = (IntPtr)((long)iter + size);
                    }
                    API.BS2_ReleaseObject(doorObjTemp);
                }
                UInt32 NumAL;

                AllSettings.AL = new List<Suprema2AccessLevel>();
                // Access levels follow the same pattern as groups, with the SDK buffer returned in
                // the class-level field accessLevelObj.
                errorCode = (BS2ErrorCode)API.BS2_GetAllAccessLevel(GlobalVariabl.Suprema2Context, AllSettings.ID,
                                                                               out accessLevelObj,
                                                                               out NumAL);
                if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 639;
                    return false;
                }
                Suprema2AccessLevel Item2;
                if (NumAL > 0)
                {
                    IntPtr iter = accessLevelObj;
                    int size = Marshal.SizeOf(typeof(BS2AccessLevel));
                    for (int i = 0; i < (int)NumAL; i++)
                    {
                        BS2AccessLevel accessLevel = (BS2AccessLevel)Marshal.PtrToStructure(iter, typeof(BS2AccessLevel));

                        Item2 = new Suprema2AccessLevel
                        {
                            Name = Encoding.UTF8.GetString(accessLevel.name).TrimEnd('\0'),
                            ID = accessLevel.id,
                            Schedules = new List<uint>()
                        };
                        // Only the first numDoorSchedules entries are read, and only their
                        // scheduleID is kept. For example, a count of 2 with IDs 5 and 9 gives
                        // Schedules [5, 9].
                        for (int j = 0; j < accessLevel.numDoorSchedules; j++)
                        {
                            Item2.Schedules.Add(accessLevel.doorSchedules[j].scheduleID);
                        }
                        AllSettings.AL.Add(Item2);

                        // Same fixed-stride walk as the group loop, using the size of
                        // BS2AccessLevel.
                        iter = (IntPtr)((long)iter + size);
                    }
                    API.BS2_ReleaseObject(accessLevelObj);
                }


                Suprema2AccessSchedule SchItem;
                AllSettings.AS = new List<Suprema2AccessSchedule>();

                // used this new function for getting all the schedules
                UInt32 NumAS;
                CSP_BS2Schedule[] Schedules = new CSP_BS2Schedule[0];
                // This call hands back a managed array, so schedules need no pointer walk or
                // ReleaseObject. The empty initial array is replaced by the out argument.
                errorCode = API.CSP_BS2_GetAllAccessSchedule(GlobalVariabl.Suprema2Context, AllSettings.ID, out Schedules, out NumAS);

                if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 639;
                    return false;
                }

                foreach (CSP_BS2Schedule SChedule in Schedules)
                {
                    CSP_BS2Schedule schedule = SChedule;

                    // IsDaily becomes true for any nonzero isDaily. StartDate is read through the
                    // daily view of scheduleUnion for both schedule kinds and converted from a
                    // Unix timestamp.
                    SchItem = new Suprema2AccessSchedule
                    {
                        ID = schedule.id,
                        IsDaily = schedule.isDaily == 0 ? false : true,
                        Name = Encoding.UTF8.GetString(schedule.name).TrimEnd('\0'),
                        StartDate = DateAndTimeFunctions.ConvertUnixTimeStampToMiladi((long)schedule.scheduleUnion.daily.startDate)
                    };
                    // The branch tests for exactly 1, so every other value, including nonzero
                    // ones, takes the weekly path.
                    if (schedule.isDaily == 1) //IsDaily
                    {
                        SchItem.DailyDetail = new List<Suprema2TimeSlot>();

                        // Builds one time slot per configured day, numDays in all.
                        for (int j = 0; j < schedule.scheduleUnion.daily.numDays; j++)
                        {
                            Suprema2TimeSlot Item3 = new Suprema2TimeSlot();
                            Int32 SH = 0;
                            Int32 SM;
                            // Each day has five periods, mapped to slot fields out of numeric
                            // order: periods[0] to From4/To4, [1] to From2/To2, [2] to From1/To1,
                            // [3] to From3/To3 and [4] to From5/To5. Hour and minute come from
                            // separate ConvertTimeUnionToTime calls and are joined by
                            // ConvertInttoStringTime.
                            SH = schedule.scheduleUnion.daily.schedule[j].periods[0].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[0].startTime.ConvertTimeUnionToTime().Minute;

                            Item3.From4 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[0].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[0].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To4 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[1].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[1].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From2 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[1].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[1].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To2 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[2].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[2].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From1 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[2].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[2].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To1 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[3].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[3].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From3 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[3].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[3].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To3 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[4].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[4].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From5 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.daily.schedule[j].periods[4].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.daily.schedule[j].periods[4].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To5 = ConvertInttoStringTime(SH, SM);

                            SchItem.DailyDetail.Add(Item3);
                        }
                    }
                    else
                    {
                        // Every weekday starts with an empty slot, so the WeeklyDetail object is
                        // complete before the loop replaces each day.
                        SchItem.WeeklyDetail = new Suprema2WeeklyAccessSchedule
                        {
                            Sunday = new Suprema2TimeSlot(),
                            Monday = new Suprema2TimeSlot(),
                            Tuesday = new Suprema2TimeSlot(),
                            Wednesday = new Suprema2TimeSlot(),
                            Thirsday = new Suprema2TimeSlot(),
                            Friday = new Suprema2TimeSlot(),
                            Saturday = new Suprema2TimeSlot()
                        };

                        for (int j = 0; j < 7; j++)
                        {
                            Suprema2TimeSlot Item3 = new Suprema2TimeSlot();

                            // Uses the same five-period to field mapping as the daily branch; the
                            // two must stay identical for the slot fields to mean the same thing.
                            Int32 SH = schedule.scheduleUnion.weekly.schedule[j].periods[0].startTime.ConvertTimeUnionToTime().Hour;
                            Int32 SM = schedule.scheduleUnion.weekly.schedule[j].periods[0].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From4 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[0].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[0].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To4 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[1].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[1].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From2 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[1].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[1].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To2 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[2].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[2].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From1 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[2].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[2].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To1 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[3].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[3].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From3 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[3].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[3].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To3 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[4].startTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[4].startTime.ConvertTimeUnionToTime().Minute;
                            Item3.From5 = ConvertInttoStringTime(SH, SM);

                            SH = schedule.scheduleUnion.weekly.schedule[j].periods[4].endTime.ConvertTimeUnionToTime().Hour;
                            SM = schedule.scheduleUnion.weekly.schedule[j].periods[4].endTime.ConvertTimeUnionToTime().Minute;
                            Item3.To5 = ConvertInttoStringTime(SH, SM);

                            // Index 0 maps to Sunday and 6 to Saturday, so the device's weekly
                            // array is read as Sunday-first. For example, j = 3 fills Wednesday.
                            switch (j)
                            {
                                case 0:
                                    SchItem.WeeklyDetail.Sunday = Item3;
                                    break;
                                case 1:
                                    SchItem.WeeklyDetail.Monday = Item3;
                                    break;
                                case 2:
                                    SchItem.WeeklyDetail.Tuesday = Item3;
                                    break;
                                case 3:
                                    SchItem.WeeklyDetail.Wednesday = Item3;
                                    break;
                                case 4:
                                    SchItem.WeeklyDetail.Thirsday = Item3;
                                    break;
                                case 5:
                                    SchItem.WeeklyDetail.Friday = Item3;
                                    break;
                                case 6:
                                    SchItem.WeeklyDetail.Saturday = Item3;
                                    break;
                            }
                        }
                    }
                    // One model schedule is added per returned array element, whether it is daily
                    // or weekly.
                    AllSettings.AS.Add(SchItem);
                }

                // The success path leaves ResultCode as the caller passed it.
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including one from marshalling, is logged under this method's
                // name. It yields false with ResultCode unchanged and the settings possibly partly
                // filled.
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SDK, "GetAccessControlSettings", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            } //end of catch
        }

        public Boolean SetAccessControlSettings(Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SDK, "GetAccessControlSettings", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;
            } //end of catch
            finally
            {
            }
        }

        /// <summary>
        /// Replaces the device's access groups with AllSettings.AG. Connect is keyed by DevID, IP,
        /// Port and ConType, while every SDK call targets AllSettings.ID. Timeout is passed by ref,
        /// so Connect may change it.
        /// </summary>
        public Boolean SetAGSettings(UInt32 DevID, String IP, UInt16 Port, UInt32 ConType, Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {
            UInt32 Timeout = 500;
            try
            {
                // Connection status is carried in the shared this.BS2ErrorCode field, which
                // Disconnect in finally also receives.
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref this.BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }
                // Wiping first means the device ends up holding exactly the listed groups when
                // every write succeeds. If a later write fails, the groups already sent remain and
                // the rest are absent.
                BS2ErrorCode errorCode = (BS2ErrorCode)API.BS2_RemoveAllAccessGroup(GlobalVariabl.Suprema2Context, AllSettings.ID);
                if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 640;
                    return false;
                }
                // Each group is written in its own call with a count of 1. Groups therefore always
                // holds one entry, and the buffer is sized for a single structure.
                foreach (Suprema2AccessGroup item in AllSettings.AG)
                {
                    List<BS2AccessGroup> Groups = new List<BS2AccessGroup>();
                    BS2AccessGroup Group = Util.AllocateStructure<BS2AccessGroup>();
                    Group.id = Convert.ToUInt32(item.ID);
                    // Levels fill the array from slot 0 upward, and numAccessLevels is incremented
                    // once per entry so the count matches the filled slots. For example, levels
                    // [4, 8] set slots 0 and 1 and a count of 2.
                    for (int i = 0; i < item.AccessLevels.Count; i++)
                    {
                        Group.levelUnion.accessLevels[i] = Convert.ToUInt32(item.AccessLevels[i]);
                        Group.numOflevelUnion.numAccessLevels++;
                    }
                    String groupName = item.Name;
                    Byte[] bytes = Encoding.UTF8.GetBytes(groupName);
                    // Clears 144 bytes before copying, so the UTF-8 bytes are followed by zeros,
                    // which the read side trims. The encoded name must fit in Group.name; a longer
                    // one makes Array.Copy throw, and the catch turns that into false.
                    Array.Clear(Group.name, 0, 144);
                    Array.Copy(bytes, Group.name, bytes.Length);
                    Groups.Add(Group);
                    int size = Marshal.SizeOf(typeof(BS2AccessGroup));
                    // The buffer from AllocHGlobal is freed on both the error path and the success
                    // path. StructureToPtr gets false because the fresh memory holds no earlier
                    // structure to release.
                    IntPtr buffer = Marshal.AllocHGlobal(size * Groups.Count);
                    IntPtr iter = buffer;
                    foreach (BS2AccessGroup entry in Groups)
                    {
                        Marshal.StructureToPtr(entry, iter, false);
                        iter = (IntPtr)((long)iter + size);
                    }
                    errorCode = (BS2ErrorCode)API.BS2_SetAccessGroup(GlobalVariabl.Suprema2Context, AllSettings.ID, buffer, (UInt32)1);
                    if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(buffer);
                        ResultCode = 640;
                        return false;
                    }
                    Marshal.FreeHGlobal(buffer);
                }
                // With an empty group list, all doors on the device are removed as well.
                if (AllSettings.AG.Count == 0)
                {
                    errorCode = (BS2ErrorCode)API.BS2_RemoveAllDoor(GlobalVariabl.Suprema2Context, AllSettings.ID);
                    if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 640;
                        return false;
                    }
                }
                // 1000 is set only after the wipe, every group write and any door removal have
                // succeeded.
                ResultCode = 1000;
                return true;

            } //end of try

            catch (Exception e)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SDK, "SetAGSettings", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;

            } //end of catch 

            finally
            {
                // Runs on every exit, including the early returns, the exception path and a failed
                // Connect, so a connection opened above is always closed.
                Disconnect(DevID, ConType, ref this.BS2ErrorCode);
            }
        }

        /// <summary>
        /// Replaces the device's access levels with AllSettings.AL. Every schedule is tied to a
        /// single door whose ID equals the device ID. Connection handling and result codes match
        /// SetAGSettings.
        /// </summary>
        public Boolean SetALSettings(UInt32 DevID, String IP, UInt16 Port, UInt32 ConType, Suprema2DeviceAllSettings AllSettings, ref ushort ResultCode)
        {            
            UInt32 Timeout = 500;

            try
            {
                if (!Connect(DevID, IP, Port, ConType, ref Timeout, ref this.BS2ErrorCode))
                {
                    ResultCode = 392;
                    return false;
                }

                BS2ErrorCode errorCode = (BS2ErrorCode)API.BS2_RemoveAllAccessLevel(GlobalVariabl.Suprema2Context, AllSettings.ID);
                if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    ResultCode = 640;
                    return false;
                }

                // SetDoor receives AllSettings.ID as both IDs plus a derived name, so device ID
                // 541234567 gives door "Door_541234567". The door is written before the levels
                // that refer to it.
                if (!SetDoor(AllSettings.ID, AllSettings.ID, "Door_" + AllSettings.ID.ToString()))
                {
                    ResultCode = 640;
                    return false;
                } 

                foreach(Suprema2AccessLevel item in AllSettings.AL)
                {
                    List<BS2AccessLevel> Levels = new List<BS2AccessLevel>();
                    BS2AccessLevel Level = Util.AllocateStructure<BS2AccessLevel>();

                    String LevelName = item.Name;
                    Byte[] bytes = Encoding.UTF8.GetBytes(LevelName);
                    Array.Clear(Level.name, 0, 144);
                    Array.Copy(bytes, Level.name, bytes.Length);

                    // Convert.ToByte throws OverflowException for more than 255 schedules; the
                    // catch turns that into false.
                    Level.numDoorSchedules = Convert.ToByte(item.Schedules.Count);
                    for (int j = 0; j < item.Schedules.Count; j++)
                    {
                        // Each schedule ID is paired with doorID AllSettings.ID, matching the door
                        // created above.
                        Level.doorSchedules[j].scheduleID = Convert.ToUInt32(item.Schedules[j]);
                        Level.doorSchedules[j].doorID = Convert.ToUInt32(AllSettings.ID);
                    }

                    Level.id = Convert.ToUInt32(item.ID);
                    Levels.Add(Level);
                    int size = Marshal.SizeOf(typeof(BS2AccessLevel));
                    IntPtr buffer = Marshal.AllocHGlobal(size * Levels.Count);
                    IntPtr iter = buffer;
                    foreach (BS2AccessLevel entry in Levels)
                    {
                        Marshal.StructureToPtr(entry, iter, false);
                        iter = (IntPtr)((long)iter + size);
                    }
                    // One level per call with a count of 1, the same as for groups; the buffer is
                    // freed on both paths.
                    errorCode = (BS2ErrorCode)API.BS2_SetAccessLevel(GlobalVariabl.Suprema2Context, AllSettings.ID, buffer, (UInt32)1);
                    if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        Marshal.FreeHGlobal(buffer);
                        ResultCode = 640;
                        return false;
                    }
                    Marshal.FreeHGlobal(buffer);
                }
                // With an empty level list, all doors are removed, including the one SetDoor just
                // wrote.
                if (AllSettings.AL.Count == 0)
                {
                    errorCode = (BS2ErrorCode)API.BS2_RemoveAllDoor(GlobalVariabl.Suprema2Context, AllSettings.ID);
                    if (errorCode != Suprema.BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        ResultCode = 640;
                        return false;
                    }
                }
                ResultCode = 1000;
                return true;

            } //end of try

            catch (Exception e)
            {
                ApplicationLog.CreateLogInEventViwer(Enums.ApplicationLayer.SDK, "SetALSettings", e, "Biostar2SDKCommonMethods", EventLogEntryType.Error);
                return false;

            } //end of catch 

            finally
            {
                // Always closes the connection, as in SetAGSettings, whichever way the method
                // exits.
                Disconnect(DevID, ConType, ref this.BS2ErrorCode);
            }
        }

        #endregion
    }
}
