/*
 * Runs the Biostar2SDKCommonMethods operations end to end against the Suprema2Terminal objects
 * that Server answers for. Each test uses its own terminal ID, so no two tests share terminal
 * state. Terminal() starts the server, registers a terminal, writes its tblDevices row and reloads
 * GlobalVariabl.DeviceList. Row() and every method that takes a Device_DB read that list, so
 * registration must come before the call under test. DbUser and DbFace seed the SQLite user tables
 * that the enrol methods read, while TerminalUser enrols straight through the SDK calls.
 * Assertions then read back the terminal object's state or rows in the logs and device-operations
 * tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using DAL;
using Microsoft.Data.Sqlite;
using Suprema;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// The BioStar 2 jobs (006 Biostar2SDKCommonMethods) on the Suprema.API stand-in: each test has its own terminal
    /// (ID 62xxx, 127.0.0.1, port 30000 + ID % 10000) and its device row.
    /// </summary>
    public class BioStar2Tests
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so each test gets its own
        /// Biostar2SDKCommonMethods object.
        /// </summary>
        readonly Biostar2SDKCommonMethods bs2 = new Biostar2SDKCommonMethods();

        // A terminal of SDK type sdkType (the device row's Type is sdkType + 20) with its device row.
        static Suprema2Terminal Terminal(uint id, ushort sdkType = 3, string ip = "127.0.0.1", Action<Suprema2Terminal> setup = null,
            Enums.UserBioMetricFlag templateType = Enums.UserBioMetricFlag.SupremaTemplate, Enums.CardType cardType = Enums.CardType.HIDIClassCSN)
        {
            // Every helper path that registers a terminal starts the server first; the
            // face-conversion test registers none and calls Start itself.
            Server.Start();
            // The port is derived from the ID: 62001 gives 30000 + 2001 = 32001. Type keeps the
            // SDK type, while the row written below stores sdkType + 20, so the default 3 becomes
            // 23.
            Suprema2Terminal t = new Suprema2Terminal { Id = id, Ip = ip, Port = Port(id), Type = sdkType };
            // setup runs before the terminal is added to Suprema2Terminals, so properties such as
            // Model, ServerMode or the queued fingers, cards and faces are already in place when
            // it is registered.
            if (setup != null)
            {
                setup(t);
            }
            Suprema2Terminals.Add(t);
            using (SqliteConnection con = DataBase.Open())
            {
                // INSERT OR REPLACE lets a rerun with the same ID overwrite the earlier row
                // instead of failing on the key. CollectMode is always written as 0.
                DataBase.Command(con, "INSERT OR REPLACE INTO tblDevices (Id, Ip, Port, Type, TemplateType, CardType, CollectMode) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0)",
                    (long)id, ip, (int)Port(id), sdkType + 20, templateType, cardType).ExecuteNonQuery();
            }
            // The cached list is reloaded after the insert. Row() and the methods that take a
            // Device_DB search this list, so without the reload they would not find the new
            // terminal.
            GlobalVariabl.DeviceList = SQLSelectt.GetAllDevicesFromTblDevices();
            return t;
        }

        static ushort Port(uint id)
        {
            // IDs share their last four digits with the port: 62011 % 10000 = 2011, giving port
            // 32011. Two IDs that differ by a multiple of 10000 would get the same port.
            return (ushort)(30000 + id % 10000);
        }

        static Device_DB Row(uint id)
        {
            // List.Find returns null for an ID that is not in the list, so callers that read
            // members of the result fail with a null reference on an unregistered ID.
            return GlobalVariabl.DeviceList.Find(d => d.Id == id);
        }

        // A finger template (two 384-byte halves) that stands for finger n.
        static byte[] Finger(int n)
        {
            byte[] t = new byte[768];
            // Seeding Random with n makes the bytes repeatable, so Finger(2) in an assertion
            // equals the template DbUser stored for seed 2. DbFace also takes its image and
            // template slices from these bytes.
            new Random(n).NextBytes(t);
            return t;
        }

        // A user of the database with a PIN, a card (0: none) and Suprema finger templates.
        static void DbUser(ulong userId, string name, string pin, ulong card, params int[] fingers)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                // The PIN goes into password_string after AES_Encrypt. An empty PIN passes through
                // the same call and is stored too.
                DataBase.Command(con, "INSERT OR REPLACE INTO tblUsers (User_ID, Name, password_string) VALUES (@p0, @p1, @p2)",
                    (long)userId, name, new EncryptionLayer.Encryption().AES_Encrypt(pin)).ExecuteNonQuery();
                // A card of 0 writes no card row. Any other value writes one HIDIClassCSN card
                // with priority 1.
                if (card > 0)
                {
                    DataBase.Command(con, "INSERT OR REPLACE INTO tblUser_Cards (User_ID, CardID, CardType, Periority) VALUES (@p0, @p1, @p2, 1)",
                        (long)userId, (long)card, Enums.CardType.HIDIClassCSN).ExecuteNonQuery();
                }
                // FingerIndex is the position in fingers, not the seed. DbUser(id, ..., 1, 2)
                // stores Finger(1) at index 0 and Finger(2) at index 1, and the enrol test reads
                // the latter back as Fingers[1]. This is a plain INSERT, so calling DbUser twice
                // for one user adds a second set of finger rows.
                for (int i = 0; i < fingers.Length; i++)
                {
                    DataBase.Command(con, "INSERT INTO tblUserFingers (User_ID, FingerIndex, Template, TemplateType, Kind) VALUES (@p0, @p1, @p2, @p3, 0)",
                        (long)userId, i, Finger(fingers[i]), Enums.UserBioMetricFlag.SUPREMA).ExecuteNonQuery();
                }
            }
        }

        // A user enrolled at the terminal itself, through the SDK as a terminal keeps it.
        static void TerminalUser(Suprema2Terminal t, string userId, string name, uint accessGroup = 0)
        {
            // Allocates and releases a separate SDK context here, apart from the connections bs2
            // keeps. The user therefore reaches the terminal without any database row.
            IntPtr context = API.BS2_AllocateContext();
            API.BS2_Initialize(context);
            uint id;
            IntPtr ip = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(t.Ip);
            API.BS2_ConnectDeviceViaIP(context, ip, t.Port, out id);
            // The unmanaged ANSI copy of the address is used only by the connect call, so it is
            // freed right after.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ip);
            BS2UserBlob blob = Util.AllocateStructure<BS2UserBlob>();
            // Copies userId.Length bytes of the ASCII encoding. That count equals the encoded
            // length only for ASCII IDs, such as the digit strings the tests pass.
            Array.Copy(Encoding.ASCII.GetBytes(userId), blob.user.userID, userId.Length);
            // The name is copied by its UTF-8 byte count, which can exceed its character count for
            // non-ASCII names.
            Array.Copy(Encoding.UTF8.GetBytes(name), blob.name, Encoding.UTF8.GetByteCount(name));
            // Only the first access group slot is set. The default 0 is passed for the Atlas
            // test's second user, which is then expected to have the reserved group at index 0.
            blob.accessGroupId[0] = accessGroup;
            // Enrolment must report 1, or the calling test fails here, before its own assertions.
            Assert.Equal(1, API.BS2_EnrolUser(context, t.Id, new[] { blob }, 1, 1));
            API.BS2_ReleaseContext(context);
        }

        static int LogRows(uint id)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                // Counts the rows saved for one device in tblLogs, which both the log fetches and
                // live events fill.
                return Convert.ToInt32(DataBase.Command(con, "SELECT COUNT(*) FROM tblLogs WHERE DeviceID = @p0", (long)id).ExecuteScalar());
            }
        }

        [Fact]
        public void SearchUDP_lists_the_terminals_on_the_network_with_their_versions()
        {
            Terminal(62001);
            // 62002 gets SDK type 13 and a model, so its search entry is expected to map to
            // FaceStation_2 with that product version. The firmware version checked below is set
            // in neither terminal here.
            Terminal(62002, 13, setup: t => t.Model = "FS2-D");
            List<DeviceSettingProperties> found = new List<DeviceSettingProperties>();
            ushort result = 0;
            // Both lists are passed by ref. found is filled with one entry per terminal that
            // answers.
            Assert.True(bs2.SearchUDP(ref found, ref result));
            DeviceSettingProperties fs2 = found.Find(d => d.DevID == 62002);
            Assert.Equal(Enums.DeviceType.FaceStation_2, fs2.DevType);
            Assert.Equal("FS2-D", fs2.DevProductVer);
            Assert.Equal("2.8.1", fs2.DevFWver);
            Assert.Contains(found, d => d.DevID == 62001);
        }

        [Fact]
        public void SearchDeviceTCP_scans_an_address_range_and_skips_addresses_without_a_terminal()
        {
            Terminal(62011, ip: "127.0.0.12");
            // The two terminals sit on different loopback addresses but share 62011's port 32011,
            // so a single scan port reaches both.
            Terminal(62012, ip: "127.0.0.13", setup: t => t.Port = Port(62011));
            List<DeviceSettingProperties> found = new List<DeviceSettingProperties>();
            byte count = 0;
            ushort result = 0;
            // The scan covers .11 to .13. Address .11 has no terminal and is skipped, .12 yields
            // 62011 and .13 yields 62012, in address order. The empty address still leaves result
            // at NO_ERROR.
            Assert.True(bs2.SearchDeviceTCP("127.0.0.", 11, 13, Port(62011), ref count, ref found, ref result));
            Assert.Equal(new uint[] { 62011, 62012 }, found.Select(d => d.DevID));
            Assert.Equal("255.255.255.0", found[0].DevSubNet);
            Assert.Equal((ushort)AccessControlModuleErrorCodes.NO_ERROR, result);
        }

        [Fact]
        public void GetSuprema2SimpleDeviceInfo_reads_the_terminal_and_fails_to_connect_where_none_answers()
        {
            Terminal(62021, 4);
            Suprema2BasicDeviceInfo info = new Suprema2BasicDeviceInfo();
            ushort result = 0;
            Assert.True(bs2.GetSuprema2SimpleDeviceInfo(62021, "127.0.0.1", Port(62021), 0, ref info, ref result));
            Assert.Equal("127.0.0.1", info.ipv4Address);
            Assert.Equal(4, info.type);
            Assert.Equal(1, info.fingerSupported);
            // No terminal was ever registered for 62029, so the connection fails, the call returns
            // false and result is set to 392.
            Assert.False(bs2.GetSuprema2SimpleDeviceInfo(62029, "127.0.0.1", Port(62029), 0, ref info, ref result));
            Assert.Equal(392, result);
        }

        [Fact]
        public void A_device_ID_connection_reaches_a_terminal_that_connects_itself_and_no_other()
        {
            // ServerMode makes this terminal open the connection itself. With mode 2 the call
            // still reaches it by device ID even though port 1 is passed.
            Terminal(62022, setup: x => x.ServerMode = true);
            Terminal(62023);
            Suprema2BasicDeviceInfo info = new Suprema2BasicDeviceInfo();
            ushort result = 0;
            Assert.True(bs2.GetSuprema2SimpleDeviceInfo(62022, "127.0.0.1", 1, 2, ref info, ref result));
            Assert.Equal(62022u, info.DevID);
            // 62023 does not connect itself, so mode 2 fails for it even with its real port.
            Assert.False(bs2.GetSuprema2SimpleDeviceInfo(62023, "127.0.0.1", Port(62023), 2, ref info, ref result));
            Assert.Equal(392, result);
        }

        [Fact]
        public void SetDevTime_then_GetDevTime_give_back_the_time_set()
        {
            Terminal(62031);
            ushort result = 0;
            DateTime set = new DateTime(2024, 6, 1, 12, 0, 0);
            Assert.True(bs2.SetDevTime(62031, "127.0.0.1", Port(62031), 0, set, ref result));
            DateTime read = DateTime.MinValue;
            Assert.True(bs2.GetDevTime(62031, "127.0.0.1", Port(62031), 0, ref read, ref result));
            // The value read back may be up to two seconds later than the one set, allowing for
            // time passing between the calls. An earlier value fails.
            Assert.InRange((read - set).TotalSeconds, 0, 2);
        }

        [Fact]
        public void SetDatetimeSettings_writes_the_time_zone_and_the_clock_shows_local_time_of_the_device()
        {
            Suprema2Terminal t = Terminal(62032);
            ushort result = 0;
            DateTime local = new DateTime(2025, 3, 20, 8, 30, 0);
            // timezone is in seconds, so 12600 is 3.5 hours. syncTime is written as 5, yet the
            // read below expects 1.
            Suprema2DeviceAllSettings settings = new Suprema2DeviceAllSettings { timezone = 12600, syncTime = 5, DateTime = local };
            Assert.True(bs2.SetDatetimeSettings(62032, "127.0.0.1", Port(62032), 0, settings, ref result));
            // the terminal keeps UTC: the server's local time less the server's offset
            Assert.InRange((long)t.Now - (long)(local - new DateTime(1970, 1, 1)).TotalSeconds + GlobalVariabl.ServerSettings.ServerTimeZone, 0, 2);
            // A fresh settings object ensures that every value checked below comes from the
            // terminal, not from the object written.
            Suprema2DeviceAllSettings read = new Suprema2DeviceAllSettings();
            Assert.True(bs2.GetDatetimeSettings(62032, "127.0.0.1", Port(62032), 0, ref read, ref result));
            Assert.Equal(12600, read.timezone);
            Assert.Equal(1, read.syncTime);
            // the device shows its UTC plus its own zone
            Assert.InRange((read.DateTime - local).TotalSeconds - 12600 + GlobalVariabl.ServerSettings.ServerTimeZone, 0, 2);
        }

        [Fact]
        public void IsSetTimerequired_is_true_for_a_clock_five_minutes_off_and_false_for_a_clock_in_time()
        {
            Terminal(62041);
            // Uses the SetDevTime overload without a result. Six minutes behind, the clock is
            // reported as needing a set; set to the current time, it is not.
            Assert.True(bs2.SetDevTime(62041, "127.0.0.1", Port(62041), 0, DateTime.Now.AddMinutes(-6)));
            Assert.True(bs2.IsSetTimerequired(62041));
            Assert.True(bs2.SetDevTime(62041, "127.0.0.1", Port(62041), 0, DateTime.Now));
            Assert.False(bs2.IsSetTimerequired(62041));
        }

        [Fact]
        public void CheckAddvencedDateTimeSettingsForSuprema2_leaves_the_clock_alone_away_from_the_switch_days()
        {
            Terminal(62042);
            // Row returns the cached Device_DB object itself, so the flags set on it reach the
            // check without touching the database.
            Device_DB row = Row(62042);
            row.IsActiveMehr = true;
            row.IsActiveFarvardin = true;
            // The clock is put two hours behind, so a correction by the check would show in
            // IsSetTimerequired.
            Assert.True(bs2.SetDevTime(62042, "127.0.0.1", Port(62042), 0, DateTime.Now.AddHours(-2)));
            System.Globalization.PersianCalendar calendar = new System.Globalization.PersianCalendar();
            // The expected outcome depends on today's date in the Persian calendar. On month 6 day
            // 30 or later, month 7 day 1 or month 1 day 2, the check is expected to set the clock,
            // so IsSetTimerequired turns false. On any other day the two-hour error remains and it
            // stays true.
            bool switchDay = (calendar.GetMonth(DateTime.Now) == 6 && calendar.GetDayOfMonth(DateTime.Now) >= 30)
                || (calendar.GetMonth(DateTime.Now) == 7 && calendar.GetDayOfMonth(DateTime.Now) == 1)
                || (calendar.GetMonth(DateTime.Now) == 1 && calendar.GetDayOfMonth(DateTime.Now) == 2);
            bs2.CheckAddvencedDateTimeSettingsForSuprema2(row);
            Assert.Equal(!switchDay, bs2.IsSetTimerequired(62042));
        }
    

        static Suprema2DeviceAllSettings ReadAll(Biostar2SDKCommonMethods bs2, uint id, bool f2 = false)
        {
            // type is taken from the cached row, so the row must exist. The F2 or V2 read fills
            // the rest, and any failure shows its result code in the assertion message.
            Suprema2DeviceAllSettings all = new Suprema2DeviceAllSettings { ID = id, type = Row(id).Type };
            ushort result = 0;
            Assert.True(f2 ? bs2.GetDeviceAllSettingsF2(Row(id), ref all, ref result) : bs2.GetDeviceAllSettingsV2(Row(id), ref all, ref result), "result " + result);
            return all;
        }

        static bool Flagged(uint id, int operation)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                // Returns true only when exactly one row matches with IsSet = 1; no row, or two
                // rows, both give false.
                return Convert.ToInt32(DataBase.Command(con, "SELECT COUNT(*) FROM tblDeviceOperations WHERE DevID = @p0 AND Operation = @p1 AND IsSet = 1", (long)id, operation).ExecuteScalar()) == 1;
            }
        }

        [Fact]
        public void GetDeviceAllSettingsV2_reads_the_terminal_and_records_its_template_format_and_card_type()
        {
            Terminal(62051);
            // The values checked come from the terminal's defaults. The read also flags operation
            // 2 in tblDeviceOperations. It writes a card type back to tblDevices that differs from
            // the HIDIClassCSN Terminal() stored, which the fresh query shows and the cached list
            // would not.
            Suprema2DeviceAllSettings all = ReadAll(bs2, 62051);
            Assert.Equal("BS2-OMPW", all.Name);
            Assert.Equal("00-17-FC-00-00-01", all.MAC);
            Assert.Equal(16, all.TNA.Count);
            Assert.Equal(50, all.volume);
            Assert.Empty(all.AG);
            Assert.True(Flagged(62051, 2));
            Assert.NotEqual(Enums.CardType.HIDIClassCSN, SQLSelectt.GetAllDevicesFromTblDevices().Find(d => d.Id == 62051).CardType);
        }

        [Fact]
        public void SetDeviceAllSettingsv2_writes_the_sections_and_a_new_template_format_clears_the_users()
        {
            Suprema2Terminal t = Terminal(62052);
            // Two users are enrolled on the terminal, so a clearing of users can be observed
            // below.
            TerminalUser(t, "7001", "Reza");
            TerminalUser(t, "7002", "Mina");
            Suprema2DeviceAllSettings all = ReadAll(bs2, 62052);
            all.volume = 80;
            all.TNA[2].KeyLabel = "Mission";
            ushort result = 0;
            // A write that keeps the template format leaves both users in place.
            Assert.True(bs2.SetDeviceAllSettingsv2(62052, "127.0.0.1", Port(62052), 0, all, ref result));
            Assert.Equal(2, t.UserCount);
            // Changing templateFormat to 1 empties the terminal's user list and flags operation
            // 0x10. A fresh read then confirms all three written values.
            all.templateFormat = 1;
            Assert.True(bs2.SetDeviceAllSettingsv2(62052, "127.0.0.1", Port(62052), 0, all, ref result));
            Assert.Equal(0, t.UserCount);
            Assert.True(Flagged(62052, 0x10));
            Suprema2DeviceAllSettings read = ReadAll(bs2, 62052);
            Assert.Equal(80, read.volume);
            Assert.Equal("Mission", read.TNA[2].KeyLabel);
            Assert.Equal(1, read.templateFormat);
        }

        [Fact]
        public void GetDeviceAllSettingsV2_puts_back_the_card_format_of_the_model_and_still_reads_the_access_control()
        {
            Suprema2Terminal t = Terminal(62053);
            Suprema2DeviceAllSettings all = ReadAll(bs2, 62053);
            // ByteOrder 1 is written to the terminal, so the next read has something to put back.
            all.ByteOrder = 1;
            ushort result = 0;
            Assert.True(bs2.SetDeviceAllSettingsv2(62053, "127.0.0.1", Port(62053), 0, all, ref result));
            // the read writes the model's byte order back, then goes on reading on a connection of its own
            Suprema2DeviceAllSettings corrected = ReadAll(bs2, 62053);
            Assert.Equal(0, corrected.ByteOrder);
            // A second read also gives 0, so the value put back stays on the terminal.
            Assert.Equal(0, ReadAll(bs2, 62053).ByteOrder);
        }

        [Fact]
        public void GetDeviceAllSettingsF2_and_SetDeviceAllSettingsF2_read_and_write_the_visual_face_sections()
        {
            // Type 13 with FaceEx and the FaceSupremaF2 template type selects the F2 read and
            // write path. The read is expected to start with a thermal high threshold of 3800.
            Terminal(62054, 13, setup: t => { t.FaceEx = true; t.Model = "FS2-D"; }, templateType: Enums.UserBioMetricFlag.FaceSupremaF2);
            Suprema2DeviceAllSettings all = ReadAll(bs2, 62054, true);
            Assert.Equal(3800, all.thermalThresholdHigh);
            all.thermalThresholdHigh = 3750;
            all.F2authSchedule.FaceOnly = 1;
            all.Face_enrollThreshold = 6;
            ushort result = 0;
            // The F2 write takes the device row instead of an address and port.
            Assert.True(bs2.SetDeviceAllSettingsF2(Row(62054), all, ref result), "result " + result);
            Suprema2DeviceAllSettings read = ReadAll(bs2, 62054, true);
            Assert.Equal(3750, read.thermalThresholdHigh);
            Assert.Equal(1u, read.F2authSchedule.FaceOnly);
            Assert.Equal(6, read.Face_enrollThreshold);
        }

        [Fact]
        public void GetAccessControlSettings_needs_an_open_connection()
        {
            Terminal(62055);
            // Only ID is set and no connection has been opened for it, so the call is expected to
            // fail with result 639.
            Suprema2DeviceAllSettings all = new Suprema2DeviceAllSettings { ID = 62055 };
            ushort result = 0;
            Assert.False(bs2.GetAccessControlSettings(ref all, ref result));
            Assert.Equal(639, result);
        }

        [Fact]
        public void SetASSettings_SetALSettings_SetAGSettings_replace_schedules_levels_and_groups()
        {
            Terminal(62056);
            Suprema2DeviceAllSettings all = ReadAll(bs2, 62056);
            // Schedule 3 is weekly. Monday has one slot, and Saturday fills slots 4 and 1, so the
            // read-back checks that slots keep their positions.
            all.AS.Add(new Suprema2AccessSchedule { ID = 3, Name = "Office", IsDaily = false, WeeklyDetail = new Suprema2WeeklyAccessSchedule
            {
                Monday = new Suprema2TimeSlot { From1 = "08:00", To1 = "16:30" },
                Saturday = new Suprema2TimeSlot { From4 = "09:15", To4 = "12:00", From1 = "13:00", To1 = "14:00" }
            } });
            // Schedule 4 is daily, with a single slot in position 2 and a start date that must
            // survive the round trip.
            all.AS.Add(new Suprema2AccessSchedule { ID = 4, Name = "Visit", IsDaily = true, StartDate = new DateTime(2025, 1, 1),
                DailyDetail = new List<Suprema2TimeSlot> { new Suprema2TimeSlot { From2 = "10:00", To2 = "11:00" } } });
            // Level 5 refers to schedules 3 and 4, and group 6 refers to level 5. The schedules
            // are therefore written before the levels; a level that names a schedule the terminal
            // lacks is refused, as the end of the test shows.
            all.AL.Add(new Suprema2AccessLevel { ID = 5, Name = "Staff", Schedules = new List<uint> { 3, 4 } });
            all.AG.Add(new Suprema2AccessGroup { ID = 6, Name = "Staff group", AccessLevels = new List<uint> { 5 } });
            ushort result = 0;
            Assert.True(bs2.SetASSettings(62056, "127.0.0.1", Port(62056), 0, all, ref result));
            Assert.True(bs2.SetALSettings(62056, "127.0.0.1", Port(62056), 0, all, ref result));
            Assert.True(bs2.SetAGSettings(62056, "127.0.0.1", Port(62056), 0, all, ref result));
            Assert.Equal(1000, result);
            Suprema2DeviceAllSettings read = ReadAll(bs2, 62056);
            Assert.Equal("Office", read.AS[0].Name);
            Assert.Equal("08:00", read.AS[0].WeeklyDetail.Monday.From1);
            Assert.Equal("16:30", read.AS[0].WeeklyDetail.Monday.To1);
            Assert.Equal("09:15", read.AS[0].WeeklyDetail.Saturday.From4);
            Assert.Equal("13:00", read.AS[0].WeeklyDetail.Saturday.From1);
            Assert.Equal("11:00", read.AS[1].DailyDetail[0].To2);
            Assert.Equal(new DateTime(2025, 1, 1), read.AS[1].StartDate);
            Assert.Equal(new List<uint> { 3, 4 }, read.AL[0].Schedules);
            Assert.Equal(new List<uint> { 5 }, read.AG[0].AccessLevels);
            // Schedule 77 was never written, so writing the levels again with it is refused with
            // result 640.
            read.AL[0].Schedules.Add(77);
            Assert.False(bs2.SetALSettings(62056, "127.0.0.1", Port(62056), 0, read, ref result));
            Assert.Equal(640, result);
        }

        [Fact]
        public void SetBackGround_uploads_the_image_and_sets_the_default_background()
        {
            Suprema2Terminal t = Terminal(62057);
            string path = Path.Combine(Server.Folder, "background62057.png");
            // The image file is written into the server's folder, so the upload reads a real file
            // whose bytes can be compared with what the terminal received.
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            ushort result = 0;
            Assert.True(bs2.SetBackGround(62057, "127.0.0.1", Port(62057), 0, path, ref result));
            Assert.Equal(File.ReadAllBytes(path), t.BackgroundImage);
            // After the upload, the fresh read shows bgTheme set to 1.
            Assert.Equal(1, ReadAll(bs2, 62057).bgTheme);
            // A path that does not exist fails with ERROR_CODE_ALLOCATE_MEMORY rather than a file
            // error.
            Assert.False(bs2.SetBackGround(62057, "127.0.0.1", Port(62057), 0, path + ".missing", ref result));
            Assert.Equal((ushort)AccessControlModuleErrorCodes.ERROR_CODE_ALLOCATE_MEMORY, result);
        }

        [Fact]
        public void SendMessageToDevice_shows_the_notice_and_blanks_it_after_the_time()
        {
            Suprema2Terminal t = Terminal(62058);
            ushort result = 0;
            // With a display time of 0 the call succeeds, and afterwards the terminal's notice
            // holds two spaces instead of the message.
            Assert.True(bs2.SendMessageToDevice(62058, "127.0.0.1", Port(62058), 0, "Welcome", 0, ref result));
            Assert.Equal("  ", t.Notice);
        }
    

        static List<CommonUserProperties> Users(params ulong[] ids)
        {
            // Only UserID is filled in. The names and fingers that reach the terminal come from
            // the rows DbUser seeded.
            return ids.Select(id => new CommonUserProperties { UserID = id }).ToList();
        }

        // A face of a user in tblUserFaces: FaceSuprema (one row) or FaceSupremaF2 (a visual and an IR template).
        static void DbFace(ulong userId, Enums.UserBioMetricFlag type, int face)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                // FaceSuprema writes one row; any other type writes two. TemplateIndex and IsIR
                // both take k, so row 0 is visual and row 1 is IR.
                for (int k = 0; k < (type == Enums.UserBioMetricFlag.FaceSuprema ? 1 : 2); k++)
                {
                    // Every row takes slices of Finger bytes: 500 bytes of Finger(face) as the
                    // image and 300 of Finger(face + 1) as the IR image. The template is 700 bytes
                    // (FaceSuprema) or 552 bytes of Finger(face + 2 + k); for face 5 that is
                    // Finger(7), as the face enrol test checks.
                    DataBase.Command(con, "INSERT INTO tblUserFaces (User_ID, FaceIndex, TemplateIndex, TemplateType, NumOfTemplates, IsIR, ImageData, IRImageData, Template) "
                        + "VALUES (@p0, 0, @p1, @p2, 1, @p3, @p4, @p5, @p6)", (long)userId, k, type, k, Finger(face).Take(500).ToArray(), Finger(face + 1).Take(300).ToArray(),
                        Finger(face + 2 + k).Take(type == Enums.UserBioMetricFlag.FaceSuprema ? 700 : 552).ToArray()).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void EnrollMultiUserToFingerDevice_New_sends_the_users_with_fingers_card_and_PIN()
        {
            Suprema2Terminal t = Terminal(62061);
            DbUser(62061001, "Ali", "1234", 990001, 1, 2);
            DbUser(62061002, "Sara", "", 0, 3);
            // A 16 by 16 JPEG named after the user ID, in UserImage under the app base directory,
            // is expected to arrive as that user's photo.
            string photo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserImage", "62061001.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(16, 16))
            {
                bitmap.Save(photo, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            List<CommonUserProperties> users = Users(62061001, 62061002);
            ushort result = 0;
            Assert.True(bs2.EnrollMultiUserToFingerDevice_New(Row(62061), ref users, ref result));
            Suprema2StoredUser ali = t.GetUser("62061001");
            Assert.Equal(File.ReadAllBytes(photo), ali.Photo);
            Assert.Equal("Ali", ali.NameText);
            Assert.Equal(2, ali.Fingers.Count);
            // Each stored finger record has 4 bytes ahead of the template, so Skip(4) recovers
            // Finger(2), the second seed given to DbUser.
            Assert.Equal(Finger(2), ali.Fingers[1].Skip(4).ToArray());
            Assert.Single(ali.Cards);
            // A set PIN arrives as a non-zero 32-byte value. The empty PIN of the second user
            // leaves 32 zero bytes.
            Assert.NotEqual(new byte[32], ali.Pin);
            Assert.Single(t.GetUser("62061002").Fingers);
            Assert.Equal(new byte[32], t.GetUser("62061002").Pin);
        }

        [Fact]
        public void EnrollMultiUserToFFaceDevice_New_sends_the_users_with_their_faces()
        {
            // SDK type 11 with Face on and Finger off gives a face terminal. The second user has
            // no face row and must arrive with no face.
            Suprema2Terminal t = Terminal(62062, 11, setup: x => { x.Face = true; x.Finger = false; }, templateType: Enums.UserBioMetricFlag.FaceSuprema);
            DbUser(62062001, "Ali", "1234", 0);
            DbFace(62062001, Enums.UserBioMetricFlag.FaceSuprema, 5);
            DbUser(62062002, "Sara", "", 0);
            List<CommonUserProperties> users = Users(62062001, 62062002);
            ushort result = 0;
            Assert.True(bs2.EnrollMultiUserToFFaceDevice_New(Row(62062), ref users, ref result), "result " + result);
            Assert.Single(t.GetUser("62062001").Faces);
            // The 700-byte template sits 8 + 16384 bytes into the stored face record. It equals
            // Finger(7), because DbFace with face 5 used seed 5 + 2.
            Assert.Equal(Finger(7).Take(700), t.GetUser("62062001").Faces[0].Skip(8 + 16384).Take(700));
            Assert.Empty(t.GetUser("62062002").Faces);
        }

        [Fact]
        public void EnrollMultiUserToF2FaceDevice_New_sends_the_users_with_visual_and_IR_templates()
        {
            // Both users have a visual and an IR row, yet each is expected to arrive with a single
            // FacesEx entry.
            Suprema2Terminal t = Terminal(62063, 13, setup: x => x.FaceEx = true, templateType: Enums.UserBioMetricFlag.FaceSupremaF2);
            DbUser(62063001, "Ali", "1234", 0);
            DbFace(62063001, Enums.UserBioMetricFlag.FaceSupremaF2, 8);
            DbUser(62063002, "Sara", "", 0);
            DbFace(62063002, Enums.UserBioMetricFlag.FaceSupremaF2, 9);
            List<CommonUserProperties> users = Users(62063001, 62063002);
            ushort result = 0;
            Assert.True(bs2.EnrollMultiUserToF2FaceDevice_New(Row(62063), ref users, ref result), "result " + result);
            Assert.Single(t.GetUser("62063001").FacesEx);
            Assert.Single(t.GetUser("62063002").FacesEx);
            Assert.Equal("Sara", t.GetUser("62063002").NameText);
        }

        [Fact]
        public void EnrollMultiUserToFingerDevice_ATS_sends_card_users_and_marks_those_of_a_device_not_answering()
        {
            Suprema2Terminal t = Terminal(62064);
            Terminal(62065);
            // A second entry for 62065 on port 1 is added after the first. The user aimed at 62065
            // is expected to end with result 392, while the users of 62064 go through.
            Suprema2Terminals.Add(new Suprema2Terminal { Id = 62065, Ip = "127.0.0.1", Port = 1 });
            List<UserDevice> list = new List<UserDevice>
            {
                new UserDevice { DeviceID = 62064, UserID = 64001, Name = "Ali", CardID = 0x1122334455, CardCustomID = 7, StartDate = DateTime.Now, ExpireDate = DateTime.Now.AddDays(30) },
                new UserDevice { DeviceID = 62064, UserID = 64002, Name = "Sara", CardID = 0x66778899, CardCustomID = 0, StartDate = DateTime.Now, ExpireDate = DateTime.Now.AddDays(30) },
                new UserDevice { DeviceID = 62065, UserID = 64003, Name = "Reza", CardID = 0x1234, StartDate = DateTime.Now, ExpireDate = DateTime.Now.AddDays(30) }
            };
            Enums.ServerResultCode result = 0;
            // default(Enums.AppLanguages) passes the enum's zero value.
            Assert.True(bs2.EnrollMultiUserToFingerDevice_ATS(default(Enums.AppLanguages), ref list, ref result));
            Assert.Equal(2, t.UserCount);
            // The last four bytes of the card record hold the number in big-endian order.
            // Skip(2).Reverse() brings them to the front in little-endian order, so 66 77 88 99
            // reads back as 0x66778899.
            Assert.Equal(0x66778899u, BitConverter.ToUInt32(t.GetUser("64002").Cards[0].Skip(2).Reverse().ToArray(), 0));
            // Each list entry gets its own ResultCode; the second user on 62064 ends with 1000.
            Assert.Equal((Enums.ServerResultCode)1000, list[1].ResultCode);
            Assert.Equal((Enums.ServerResultCode)392, list[2].ResultCode);
        }

        [Fact]
        public void EnrollMultiUserToDevice_Atlas_adds_the_reserved_group_to_each_user_keeping_their_groups()
        {
            Suprema2Terminal t = Terminal(62066);
            Suprema2DeviceAllSettings all = ReadAll(bs2, 62066);
            all.AS.Add(new Suprema2AccessSchedule { ID = 3, Name = "Office", IsDaily = false, WeeklyDetail = new Suprema2WeeklyAccessSchedule { Monday = new Suprema2TimeSlot { From1 = "08:00", To1 = "16:00" } } });
            all.AL.Add(new Suprema2AccessLevel { ID = 5, Name = "Staff", Schedules = new List<uint> { 3 } });
            all.AG.Add(new Suprema2AccessGroup { ID = 6, Name = "Staff", AccessLevels = new List<uint> { 5 } });
            ushort result = 0;
            // Schedule, level and group are written in that order, so group 6 exists on the
            // terminal before a user is enrolled with it.
            Assert.True(bs2.SetASSettings(62066, "127.0.0.1", Port(62066), 0, all, ref result) && bs2.SetALSettings(62066, "127.0.0.1", Port(62066), 0, all, ref result)
                && bs2.SetAGSettings(62066, "127.0.0.1", Port(62066), 0, all, ref result));
            // The first user starts in group 6 and the second in none, so both the keeping and the
            // adding of groups are checked.
            TerminalUser(t, "66001", "Ali", 6);
            TerminalUser(t, "66002", "Sara");
            List<UserDevice> list = new List<UserDevice>
            {
                new UserDevice { DeviceID = 62066, UserID = 66001, StartDate = DateTime.Today.AddHours(8), ExpireDate = DateTime.Today.AddHours(17) },
                new UserDevice { DeviceID = 62066, UserID = 66002, StartDate = DateTime.Today.AddHours(8), ExpireDate = DateTime.Today.AddHours(17) }
            };
            // Both users get a window from 08:00 to 17:00 today. The call adds the reserved group
            // from GlobalVariabl after any existing group, and it writes a daily schedule for that
            // group starting at 08:00.
            Assert.True(bs2.EnrollMultiUserToDevice_Atlas(ref list, ref result));
            uint reserved = GlobalVariabl.DeviceSettingIdentifyForOther_SDK;
            Assert.Equal(new uint[] { 6, reserved }, t.GetUser("66001").AccessGroups.Take(2));
            Assert.Equal(reserved, t.GetUser("66002").AccessGroups[0]);
            List<Suprema2UserAccessGroups> groups = new List<Suprema2UserAccessGroups>();
            // GetAllUserAG reads the groups back per user from the terminal, and must agree with
            // the terminal's own record.
            Assert.True(bs2.GetAllUserAG(62066, "127.0.0.1", Port(62066), 0, ref groups, ref result));
            Assert.Equal(new List<uint> { 6, reserved }, groups.Find(g => g.ID == 66001).AccessGroups);
            Suprema2DeviceAllSettings read = ReadAll(bs2, 62066);
            Assert.Equal("08:00", read.AS.Find(x => x.ID == reserved).DailyDetail[0].From1);
            // Group 6 must still exist on the terminal after the reserved group is added.
            Assert.Contains(read.AG, g => g.ID == 6);
        }
    

        [Fact]
        public void EnrollUserFromFingerDeviceToDevice_copies_the_users_asked_for_with_their_fingers()
        {
            Suprema2Terminal from = Terminal(62071);
            Suprema2Terminal to = Terminal(62072);
            DbUser(62071001, "Ali", "1234", 0, 1, 2);
            DbUser(62071002, "Sara", "", 0, 3);
            List<CommonUserProperties> users = Users(62071001, 62071002);
            ushort code = 0;
            Assert.True(bs2.EnrollMultiUserToFingerDevice_New(Row(62071), ref users, ref code));
            // The source holds two users sent from the database and a third enrolled only at the
            // terminal. The copy list asks for the first two, so the target must end with exactly
            // those.
            TerminalUser(from, "62071003", "Reza");
            List<EnrolledUser> copy = new List<EnrolledUser> { new EnrolledUser { UserID = 62071001 }, new EnrolledUser { UserID = 62071002 } };
            Enums.ServerResultCode result = 0;
            Assert.True(bs2.EnrollUserFromFingerDeviceToDevice(Row(62071), Row(62072), ref copy, ref result));
            Assert.Equal(new[] { "62071001", "62071002" }, to.UserIds);
            // The second finger record must be byte-for-byte equal on both terminals.
            Assert.Equal(from.GetUser("62071001").Fingers[1], to.GetUser("62071001").Fingers[1]);
            Assert.Equal(Enums.ServerResultCode.SUCCESS, copy[0].ResultCode);
        }

        [Fact]
        public void EnrollUserFromFaceDeviceToDevice_copies_the_users_of_the_source_device_with_their_faces()
        {
            Suprema2Terminal from = Terminal(62073, 11, setup: x => { x.Face = true; x.Finger = false; }, templateType: Enums.UserBioMetricFlag.FaceSuprema);
            Suprema2Terminal to = Terminal(62074, 11, setup: x => { x.Face = true; x.Finger = false; }, templateType: Enums.UserBioMetricFlag.FaceSuprema);
            DbUser(62073001, "Ali", "", 0);
            DbFace(62073001, Enums.UserBioMetricFlag.FaceSuprema, 11);
            DbUser(62073002, "Sara", "", 0);
            List<CommonUserProperties> users = Users(62073001, 62073002);
            ushort code = 0;
            Assert.True(bs2.EnrollMultiUserToFFaceDevice_New(Row(62073), ref users, ref code));
            // The face copy reads DevID and EnrolledUserID from each entry, where the finger copy
            // uses UserID.
            List<EnrolledUser> copy = new List<EnrolledUser>
            {
                new EnrolledUser { DevID = 62073, EnrolledUserID = 62073001 }, new EnrolledUser { DevID = 62073, EnrolledUserID = 62073002 }
            };
            Enums.ServerResultCode result = 0;
            Assert.True(bs2.EnrollUserFromFaceDeviceToDevice(Row(62073), Row(62074), ref copy, ref result));
            Assert.Equal(2, to.UserCount);
            // The first face record must match byte for byte between the two terminals.
            Assert.Equal(from.GetUser("62073001").Faces[0], to.GetUser("62073001").Faces[0]);
        }

        [Fact]
        public void EnrollUserFromFaceF2DeviceToDevice_copies_the_users_with_their_visual_faces()
        {
            Suprema2Terminal from = Terminal(62075, 13, setup: x => x.FaceEx = true, templateType: Enums.UserBioMetricFlag.FaceSupremaF2);
            Suprema2Terminal to = Terminal(62076, 13, setup: x => x.FaceEx = true, templateType: Enums.UserBioMetricFlag.FaceSupremaF2);
            DbUser(62075001, "Ali", "", 0);
            DbFace(62075001, Enums.UserBioMetricFlag.FaceSupremaF2, 12);
            DbUser(62075002, "Sara", "", 0);
            DbFace(62075002, Enums.UserBioMetricFlag.FaceSupremaF2, 13);
            List<CommonUserProperties> users = Users(62075001, 62075002);
            ushort code = 0;
            Assert.True(bs2.EnrollMultiUserToF2FaceDevice_New(Row(62075), ref users, ref code));
            // Both users have visual and IR rows; the check compares the visual face of the second
            // user.
            List<EnrolledUser> copy = new List<EnrolledUser>
            {
                new EnrolledUser { DevID = 62075, EnrolledUserID = 62075001 }, new EnrolledUser { DevID = 62075, EnrolledUserID = 62075002 }
            };
            Enums.ServerResultCode result = 0;
            Assert.True(bs2.EnrollUserFromFaceF2DeviceToDevice(Row(62075), Row(62076), ref copy, ref result));
            Assert.Equal(2, to.UserCount);
            Assert.Equal(from.GetUser("62075002").FacesEx[0], to.GetUser("62075002").FacesEx[0]);
        }

        [Fact]
        public void DeleteUserFromDevice_DeleteAllUsers_and_DeleteAllLogs_empty_the_terminal()
        {
            Suprema2Terminal t = Terminal(62081);
            TerminalUser(t, "81001", "Ali");
            TerminalUser(t, "81002", "Sara");
            TerminalUser(t, "81003", "Reza");
            ushort result = 0;
            // Deleting two of three users leaves only the third. Deleting a user that is already
            // gone then fails with ERROR_DELETE_USER_FROM_DEVICE.
            Assert.True(bs2.DeleteUserFromDevice(62081, "127.0.0.1", Port(62081), 0, new List<ulong> { 81001, 81002 }, ref result));
            Assert.Equal(new[] { "81003" }, t.UserIds);
            Assert.False(bs2.DeleteUserFromDevice(62081, "127.0.0.1", Port(62081), 0, new List<ulong> { 81001 }, ref result));
            Assert.Equal((ushort)Enums.ServerResultCode.ERROR_DELETE_USER_FROM_DEVICE, result);
            Assert.True(bs2.DeleteAllUsers(62081, "127.0.0.1", Port(62081), 0, ref result));
            Assert.Equal(0, t.UserCount);
            // The terminal must hold logs before DeleteAllLogs, or the clearing could not be told
            // apart. The test expects the earlier operations to have left some.
            Assert.True(t.LogCount > 0);
            Assert.True(bs2.DeleteAllLogs(62081, "127.0.0.1", Port(62081), 0, ref result));
            Assert.Equal(0, t.LogCount);
        }

        [Fact]
        public void RecoverLogsFromDevice_returns_the_logs_of_a_user_in_the_period_with_their_images()
        {
            Suprema2Terminal t = Terminal(62082);
            // Event 4096 of the user carries key 2 and an image. Event 4098 has neither and
            // reports 255 as its key value.
            t.RecordEvent(4096, "82001", 2, new byte[] { 0xFF, 0xD8, 1, 2 });
            t.RecordEvent(4097, "82002");
            t.RecordEvent(4098, "82001");
            List<DeviceLog> logs = new List<DeviceLog>();
            ushort result = 0;
            // Only the user's events within an hour either side of now come back, in order, so
            // 4097 of the other user is left out.
            Assert.True(bs2.RecoverLogsFromDevice(62082, "127.0.0.1", Port(62082), 0, 82001, Enums.DeviceType.BIOSTATION2,
                DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), ref logs, ref result));
            Assert.Equal(new[] { 4096, 4098 }, logs.Select(l => l.EventID));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2 }, logs[0].image);
            Assert.Equal(2, logs[0].DeviceTNA);
            Assert.Equal(255, logs[1].DeviceTNA);
            Assert.Equal(82001ul, logs[1].UserID);
        }

        [Fact]
        public void GetDeviceLog_puts_the_logs_in_the_logs_table_leaving_out_codes_15104_and_15360()
        {
            Suprema2Terminal t = Terminal(62083);
            t.RecordEvent(4096, "83001");
            // Event 15104 has no user. GetDeviceLog is expected to leave it out of tblLogs, so
            // three events give two rows.
            t.RecordEvent(15104);
            t.RecordEvent(4097, "83002");
            ushort result = 0;
            Assert.True(bs2.GetDeviceLog(62083, "127.0.0.1", Port(62083), 0, 0, Enums.DeviceType.BIOSTATION2, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), ref result));
            Assert.Equal(2, LogRows(62083));
        }

        [Fact]
        public void GetDeviceLogWithID_reads_the_device_of_the_table_and_fails_for_an_id_not_in_it()
        {
            Suprema2Terminal t = Terminal(62084);
            t.RecordEvent(4096, "84001");
            t.RecordEvent(4097, "84002");
            ushort result = 0;
            // GetDeviceLogWithID looks the device up by ID alone. 62089 has no row, so the call
            // fails with result 79.
            Assert.True(bs2.GetDeviceLogWithID(62084, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), ref result));
            Assert.Equal(2, LogRows(62084));
            Assert.False(bs2.GetDeviceLogWithID(62089, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), ref result));
            Assert.Equal(79, result);
        }

        [Fact]
        public void A_live_event_of_a_connected_terminal_lands_in_the_logs_table_when_the_device_reports_its_code()
        {
            Suprema2Terminal t = Terminal(62085);
            using (SqliteConnection con = DataBase.Open())
            {
                // Only event 4864 is registered for 62085. The device list is reloaded afterwards,
                // as Terminal() does after its own insert.
                DataBase.Command(con, "INSERT INTO tblDeviceEvents (DeviceID, EventID) VALUES (62085, 4864)").ExecuteNonQuery();
            }
            GlobalVariabl.DeviceList = SQLSelectt.GetAllDevicesFromTblDevices();
            uint devType = 0;
            BS2ErrorCode code = 0;
            // Connect is static and keeps the connection until Disconnect. Of the events recorded,
            // only the registered 4864 during the connection is expected in tblLogs; 4865 is not
            // registered and the last 4864 comes after the disconnect, so one row results.
            Assert.True(Biostar2SDKCommonMethods.Connect(62085, "127.0.0.1", Port(62085), 0, ref devType, ref code));
            t.RecordEvent(4864, "85001");
            t.RecordEvent(4865, "85001");
            Biostar2SDKCommonMethods.Disconnect(62085, 0, ref code);
            t.RecordEvent(4864, "85002");
            Assert.Equal(1, LogRows(62085));
        }

        [Fact]
        public void GetLogsFromFlashMemory_reads_a_USB_export_and_keeps_the_record_type_asked_for()
        {
            Suprema2Terminal t = Terminal(62086, setup: x => x.Model = "BS2-OMPW");
            t.RecordEvent(4096, "86001");
            t.RecordEvent(4867, "86002", 1);
            string dir = Path.Combine(Server.Folder, "usb62086");
            t.ExportLogs(dir);
            // ExportLogs writes the terminal's logs into the folder. Adding 4867 to the global TNA
            // event IDs makes the TNAEvent filter keep only that log, which was recorded with key
            // 1.
            GlobalVariabl.Suprema2TNAeventsID.Add(4867);
            List<DeviceLog> logs = new List<DeviceLog>();
            Enums.ServerResultCode result = 0;
            Assert.True(bs2.GetLogsFromFlashMemory(dir, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), Enums.RecordType.All, ref logs, ref result));
            Assert.Equal(2, logs.Count);
            // The log read from the export carries DeviceType BS2 for the terminal of model
            // BS2-OMPW.
            Assert.Equal(Enums.DeviceType.BS2, logs[0].DeviceType);
            Assert.True(bs2.GetLogsFromFlashMemory(dir, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), Enums.RecordType.TNAEvent, ref logs, ref result));
            Assert.Equal(86002ul, logs.Single().UserID);
            // A folder that does not exist gives ConnectionFailed.
            Assert.False(bs2.GetLogsFromFlashMemory(dir + "-none", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), Enums.RecordType.All, ref logs, ref result));
            Assert.Equal(Enums.ServerResultCode.ConnectionFailed, result);
        }
    

        [Fact]
        public void GetLiveFinger_scans_the_finger_twice_and_a_BioStation2_rejects_two_different_fingers()
        {
            // Four fingers are queued. The first call scans 7 twice and succeeds, the second gets
            // 7 then 8 and is refused with 397, and the third finds the queue empty and fails with
            // 69.
            Terminal(62091, 4, setup: x => x.PresentedFingers.AddRange(new[] { 7, 7, 7, 8 }));
            byte[] template = null;
            int sum = 0, sumConfirm = 0;
            ushort result = 0;
            Assert.True(bs2.GetLiveFinger(Row(62091), BS2FingerprintQualityEnum.QUALITY_STANDARD, ref template, ref sum, ref sumConfirm, ref result));
            Assert.Equal(768, template.Length);
            // sum is the byte sum of the first 384-byte half. The confirming scan of the same
            // finger gives the same value.
            Assert.Equal(template.Take(384).Sum(b => (int)b), sum);
            Assert.Equal(sum, sumConfirm);
            Assert.False(bs2.GetLiveFinger(Row(62091), BS2FingerprintQualityEnum.QUALITY_STANDARD, ref template, ref sum, ref sumConfirm, ref result));
            Assert.Equal(397, result);
            Assert.False(bs2.GetLiveFinger(Row(62091), BS2FingerprintQualityEnum.QUALITY_STANDARD, ref template, ref sum, ref sumConfirm, ref result));
            Assert.Equal(69, result);
        }

        [Fact]
        public void ScanLiveCard_reads_the_card_number_and_its_custom_part()
        {
            // The queued 64-bit value splits in two: the low 32 bits, 0x00ABCDEF, are the card and
            // the bits above give the custom part 5.
            Terminal(62092, setup: x => x.PresentedCards.Add(0x0000000500ABCDEF));
            uint card = 0, custom = 0;
            ushort result = 0;
            Assert.True(bs2.ScanLiveCard(62092, "127.0.0.1", Port(62092), 0, ref card, ref custom, ref result));
            Assert.Equal(0x00ABCDEFu, card);
            Assert.Equal(5u, custom);
            // The queue is now empty, so a second scan fails with result 91.
            Assert.False(bs2.ScanLiveCard(62092, "127.0.0.1", Port(62092), 0, ref card, ref custom, ref result));
            Assert.Equal(91, result);
        }

        [Fact]
        public void ScanLiveFace_and_ScanLiveFaceF2_capture_the_face_before_the_camera()
        {
            // A type 11 face terminal and a type 13 FaceEx terminal each have one queued face.
            Terminal(62093, 11, setup: x => { x.Face = true; x.PresentedFaces.Add(3); });
            Terminal(62094, 13, setup: x => { x.FaceEx = true; x.PresentedFaces.Add(4); });
            UserBiometricData.Face2 face = null;
            UserBiometricData.FaceF2 faceF2 = null;
            ushort result = 0;
            Assert.True(bs2.ScanLiveFace(62093, "127.0.0.1", Port(62093), 0, ref face, ref result));
            Assert.Equal(4096, face.ImageLen);
            Assert.Equal(1, face.NumOfTemplates);
            Assert.True(bs2.ScanLiveFaceF2(62094, "127.0.0.1", Port(62094), 0, ref faceF2, ref result));
            // The F2 scan yields a visual template followed by an IR one.
            Assert.Equal(new[] { false, true }, faceF2.templates.Select(x => x.IsIR));
            Assert.Equal(4096, faceF2.IRImageLenght);
            // Running the F2 scan against the type 11 terminal fails with result 84.
            Assert.False(bs2.ScanLiveFaceF2(62093, "127.0.0.1", Port(62093), 0, ref faceF2, ref result));
            Assert.Equal(84, result);
        }

        [Fact]
        public void ResetDevice_reboots_and_FactoryDefault_clears_users_and_settings()
        {
            Suprema2Terminal t = Terminal(62095);
            TerminalUser(t, "95001", "Ali");
            ushort result = 0;
            Assert.True(bs2.ResetDevice(62095, "127.0.0.1", Port(62095), 0, ref result));
            // ResetDevice reboots the terminal once; the user enrolled before it is not checked
            // here.
            Assert.Equal(1, t.Reboots);
            Suprema2DeviceAllSettings all = ReadAll(bs2, 62095);
            all.volume = 10;
            // Volume 10 is written so the factory reset has a change to undo. Afterwards the
            // volume reads 50 again, the value a fresh terminal reported earlier, and the user is
            // gone.
            Assert.True(bs2.SetDeviceAllSettingsv2(62095, "127.0.0.1", Port(62095), 0, all, ref result));
            Assert.True(bs2.FactoryDefault(62095, "127.0.0.1", Port(62095), 0, Enums.ResetFactory.Factory, ref result));
            Assert.Equal(0, t.UserCount);
            Assert.Equal(50, ReadAll(bs2, 62095).volume);
            // A cast value of 9 is refused with result 548.
            Assert.False(bs2.FactoryDefault(62095, "127.0.0.1", Port(62095), 0, (Enums.ResetFactory)9, ref result));
            Assert.Equal(548, result);
        }

        [Fact]
        public void UpgradeFirmware_sends_a_file_named_for_the_model_and_refuses_another()
        {
            Suprema2Terminal t = Terminal(62096, setup: x => x.Model = "BS2-OMPW");
            string wrong = Path.Combine(Server.Folder, "BLN2_2.9.0.bin");
            string right = Path.Combine(Server.Folder, "BS2-OMPW_2.9.0.bin");
            File.WriteAllBytes(wrong, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(right, new byte[] { 4, 5, 6, 7 });
            ushort result = 0;
            // The file name must begin with the terminal's model. BLN2_ is refused with 459, and
            // only the BS2-OMPW_ file's bytes arrive as the terminal's firmware.
            Assert.False(bs2.UpgradeFirmware(62096, "127.0.0.1", Port(62096), 0, wrong, ref result));
            Assert.Equal(459, result);
            Assert.True(bs2.UpgradeFirmware(62096, "127.0.0.1", Port(62096), 0, right, ref result));
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, t.Firmware);
        }

        [Fact]
        public void ConvertFaceTemplateToImage_and_ConvertFaceTemplateF2ToImage_write_the_stored_face_image()
        {
            // No terminal is needed, but the server is started as Terminal() would do.
            Server.Start();
            DbUser(62097001, "Ali", "", 0);
            DbFace(62097001, Enums.UserBioMetricFlag.FaceSuprema, 21);
            DbUser(62097002, "Sara", "", 0);
            DbFace(62097002, Enums.UserBioMetricFlag.FaceSupremaF2, 22);
            string image = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserImage", "GetFromFaceTemplate.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            // Both convert methods write the same fixed file name in UserImage. Deleting it before
            // each call means every comparison sees only that call's output.
            File.Delete(image);
            ushort result = 0;
            // Face index 1 writes the stored 500-byte image, which is Finger(21).Take(500) from
            // DbFace for seed 21.
            Assert.True(bs2.ConvertFaceTemplateToImage(62097001, 1, ref result));
            Assert.Equal(Finger(21).Take(500), File.ReadAllBytes(image));
            File.Delete(image);
            Assert.True(bs2.ConvertFaceTemplateF2ToImage(62097002, 1, ref result));
            Assert.Equal(Finger(22).Take(500), File.ReadAllBytes(image));
            // Index 2 on the first user and index 3 on the second fail, with 526 and 74.
            Assert.False(bs2.ConvertFaceTemplateToImage(62097001, 2, ref result));
            Assert.Equal(526, result);
            Assert.False(bs2.ConvertFaceTemplateF2ToImage(62097002, 3, ref result));
            Assert.Equal(74, result);
        }

        [Fact]
        public void GetAllUserBasicInfos_lists_the_users_of_the_terminal()
        {
            Suprema2Terminal t = Terminal(62098);
            TerminalUser(t, "98001", "Ali");
            TerminalUser(t, "98002", "Sara");
            List<EnroledUser2> users = new List<EnroledUser2>();
            Enums.ServerResultCode result = 0;
            Assert.True(bs2.GetAllUserBasicInfos(62098, "127.0.0.1", Port(62098), 0, ref users, ref result));
            // The user IDs come back as numbers, in the order they were enrolled.
            Assert.Equal(new ulong[] { 98001, 98002 }, users.Select(u => u.UserID));
            Assert.Equal(Enums.ServerResultCode.Successful, result);
        }
    }
}
