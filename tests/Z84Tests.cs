/*
 * Tests Z84Common's device operations against terminals reached through one shared sensor
 * endpoint, checking return values, result codes, the SQLite rows left behind and the state of the
 * terminal objects. Helpers register a device row and refresh GlobalVariabl.DeviceList, read query
 * results into DataTables, build repeatable template bytes and enroll users on a sensor through
 * SFM_SDK. Most operations are called once on the endpoint's port and once on port Silent, so both
 * the success path and the no-answer path are checked. The tests share the endpoint and the
 * database, so each one picks its own device Id and user IDs to keep its rows and terminal apart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using Common;
using DAL;
using Microsoft.Data.Sqlite;
using Xunit;
using Z84Device;
using Z84SDK;

namespace AccessControl.Tests
{
    /// <summary>
    /// 010 Z84Device.Z84Common on the FP7000 terminal stand-in (Common.Z84) and the SFM_SDK.dll stand-in; the
    /// terminal answers at the address of a sensor simulator (one for the class). Each test uses its own device
    /// address (the device row of the same Id), so its own terminal.
    /// </summary>
    public class Z84Tests
    {
        /// <summary>
        /// One sensor for the whole class. Every device row and call uses its Port unless a test
        /// passes another port, so the terminals returned by Z84.Find differ only by device Id.
        /// </summary>
        static readonly SFM3520Simulator.Sensor endpoint = new SFM3520Simulator.Sensor(0);
        const string IP = "127.0.0.1";
        static int Port => endpoint.Port;
        /// <summary>
        /// Used as a port where nothing answers. Every call made with it in these tests returns
        /// false or a failure code.
        /// </summary>
        const int Silent = 1;

        /// <summary>
        /// xUnit builds a new class instance for each test, so this object carries no state from
        /// one test to the next.
        /// </summary>
        readonly Z84Common z84 = new Z84Common();

        /// <summary>
        /// Starts Server, then upserts a tblDevices row with protocol 1 and place 'Gate'. INSERT OR
        /// REPLACE lets a rerun reuse the same Id without a key clash. A port of 0 means the
        /// endpoint's port; any other value, such as Silent, is stored as given.
        /// </summary>
        static byte Device(byte id, bool syncTime = true, int port = 0)
        {
            Server.Start();
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "INSERT OR REPLACE INTO tblDevices (Id, Ip, Port, ConnectionProtocol, SyncTimeWithServer, Place) VALUES (@p0, '127.0.0.1', @p1, 1, @p2, 'Gate')",
                    id, port == 0 ? Port : port, syncTime).ExecuteNonQuery();
            }
            // Must follow the insert: several tests take the Device_DB from this list by Id, and
            // server-side lookups need the new row.
            GlobalVariabl.DeviceList = SQLSelectt.GetAllDevicesFromTblDevices();
            return id;
        }

        /// <summary>
        /// The terminal object at this address on the endpoint. Tests use it to add punches, set
        /// short mode, card limits and black lists, and to read back what an operation changed.
        /// </summary>
        static Z84.Terminal Terminal(byte id)
        {
            return Z84.Find(IP, Port, id);
        }

        static DataTable Query(string sql, params object[] values)
        {
            using (SqliteConnection con = DataBase.Open())
            using (SqliteDataReader reader = DataBase.Command(con, sql, values).ExecuteReader())
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        /// <summary>
        /// Builds count templates of 384 bytes each, where byte i is (i + seed) truncated to a
        /// byte. For count 2 and seed 8 this gives 768 bytes: 8, 9, 10, wrapping after 255. The
        /// same arguments always give the same bytes, so stored templates can be compared with a
        /// rebuilt array.
        /// </summary>
        static byte[] Templates(int count, byte seed)
        {
            return Enumerable.Range(0, count * 384).Select(i => (byte)(i + seed)).ToArray();
        }

        // Users put on the sensor at the terminal's address: (ID, number of templates).
        static void SensorUsers(int port, params (uint Id, int Templates)[] users)
        {
            // The socket must open (0) before any enroll, and it is closed at the end so later SDK
            // callers can open their own.
            Assert.Equal(0, SFM_SDK.UF_InitSocket(IP, port, 0));
            foreach (var u in users)
            {
                // Clears an ID left on the sensor by an earlier run, because enrolling an existing
                // ID with UF_ENROLL_NONE returns -107. The result is not checked since the ID may
                // be absent.
                SFM_SDK.UF_Delete(u.Id);
                // The seed is the ID truncated to a byte. For example, 84031 gives seed 63, which
                // is the array rebuilt in the import test.
                Assert.Equal(0, SFM_SDK.UF_EnrollMultipleTemplates(u.Id, SFM_SDK.UF_ENROLL_OPTION.UF_ENROLL_NONE, u.Templates, 384, Templates(u.Templates, (byte)u.Id), new uint[1]));
            }
            SFM_SDK.UF_CloseSocket();
        }

        [Fact]
        public void DeviceClockIsSetAndRead()
        {
            // The read must land within five seconds of the value set, because the terminal clock
            // keeps running between the two calls.
            byte id = Device(80);
            DateTime dt = new DateTime();
            Assert.True(z84.SetDeviceDateTime(IP, Port, 1, id, new DateTime(2024, 6, 1, 12, 0, 0)));
            Assert.True(z84.GetDeviceDateTime(IP, Port, 1, id, ref dt));
            Assert.InRange(dt, new DateTime(2024, 6, 1, 12, 0, 0), new DateTime(2024, 6, 1, 12, 0, 5));

            // A failed Get leaves dt at default(DateTime), and IsZ84DevicesBusy must be clear
            // again after the failures.
            Assert.False(z84.SetDeviceDateTime(IP, Silent, 1, id, DateTime.Now));
            Assert.False(z84.GetDeviceDateTime(IP, Silent, 1, id, ref dt));
            Assert.Equal(new DateTime(), dt);
            Assert.False(GlobalVariabl.IsZ84DevicesBusy);
        }

        [Fact]
        public void SyncDatetimeWithServerOnlyForAKnownDeviceWithSyncOn()
        {
            // Device 81 keeps sync on and device 82 turns it off. Both clocks are set years back
            // so that a sync shows up in the year.
            byte id = Device(81);
            byte off = Device(82, false);
            Assert.True(z84.SetDeviceDateTime(IP, Port, 1, id, new DateTime(2020, 1, 1)));
            Assert.True(z84.SetDeviceDateTime(IP, Port, 1, off, new DateTime(2020, 1, 1)));
            // The sync of 81 goes through a Server.Run command string and answers in JSON. The
            // direct calls for the sync-off device and for Id 250, which has no row, both return
            // false.
            Assert.Equal("{ \"return\": true }", Server.Run("Z84Common SyncDatetimeWithServer " + id));
            Assert.False(z84.SyncDatetimeWithServer(off));
            Assert.False(z84.SyncDatetimeWithServer(250));
            DateTime dt = new DateTime();
            Assert.True(z84.GetDeviceDateTime(IP, Port, 1, id, ref dt));
            Assert.InRange(dt, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
            // Device 82 was not synced, so it still shows the year set above.
            Assert.True(z84.GetDeviceDateTime(IP, Port, 1, off, ref dt));
            Assert.Equal(2020, dt.Year);
        }

        [Fact]
        public void ReadNewLogsStoresTheNewLogsAndTheLastReadTime()
        {
            byte id = Device(83);
            // Two punches with TNA values 1 and 2, read back together by the next call.
            Terminal(id).Punch(84001, 1);
            Terminal(id).Punch(84002, 2);
            Assert.True(z84.ReadNewLogs(IP, Port, 1, id, Enums.DeviceType.FingerprintPlus));
            // Ordering by UserID puts 84001 in row 0 and the TNA-2 punch in row 1.
            DataTable logs = Query("SELECT UserID, DeviceTNA, DeviceType, DevIP FROM tblLogs WHERE DeviceID = @p0 ORDER BY UserID", id);
            Assert.Equal(2, logs.Rows.Count);
            Assert.Equal(84001L, logs.Rows[0][0]);
            Assert.Equal(2L, logs.Rows[1][1]);
            Assert.Equal((long)Enums.DeviceType.FingerprintPlus, logs.Rows[0][2]);
            // After a read, LastLogTime in the device row is close to the current time.
            DateTime last = SQLSelectt.GetAllDevicesFromTblDevices().Single(d => d.Id == id).LastLogTime;
            Assert.InRange(last, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(1));

            // A second read of the same terminal finds nothing more to store, so the row count
            // stays at two.
            Assert.True(z84.ReadNewLogs(IP, Port, 1, id, Enums.DeviceType.FingerprintPlus));
            Assert.Equal(2, Query("SELECT * FROM tblLogs WHERE DeviceID = @p0", id).Rows.Count);
            Assert.False(z84.ReadNewLogs(IP, Silent, 1, id, Enums.DeviceType.FingerprintPlus));
        }

        [Fact]
        public void ReadNewLogsClampsAFutureLastReadTimeToAnHourAgo()
        {
            byte id = Device(84);
            // With the terminal clock a day ahead, the punches carry future times. The stored
            // LastLogTime still ends about one hour before now rather than in the future.
            Assert.True(z84.SetDeviceDateTime(IP, Port, 1, id, DateTime.Now.AddDays(1)));
            Terminal(id).Punch(84003, 1);
            Terminal(id).Punch(84004, 1);
            Assert.True(z84.ReadNewLogs(IP, Port, 1, id, Enums.DeviceType.FingerprintPlus));
            DateTime last = SQLSelectt.GetAllDevicesFromTblDevices().Single(d => d.Id == id).LastLogTime;
            Assert.InRange(last, DateTime.Now.AddHours(-1).AddSeconds(-5), DateTime.Now.AddHours(-1).AddSeconds(1));
        }

        [Fact]
        public void RecoverLogsOfEveryUserAndOfOneUserDayByDay()
        {
            byte id = Device(85);
            // Punches are placed on the 1st (two users), the 2nd and the 4th. The recovery range
            // of the 1st to the 3rd therefore covers three punches and leaves out the one on the
            // 4th.
            Assert.True(z84.SetDeviceDateTime(IP, Port, 1, id, new DateTime(2024, 6, 1, 9, 0, 0)));
            Terminal(id).Punch(84011, 1);
            Terminal(id).Punch(84012, 1);
            Assert.True(z84.SetDeviceDateTime(IP, Port, 1, id, new DateTime(2024, 6, 2, 9, 0, 0)));
            Terminal(id).Punch(84011, 2);
            Assert.True(z84.SetDeviceDateTime(IP, Port, 1, id, new DateTime(2024, 6, 4, 9, 0, 0)));
            Terminal(id).Punch(84011, 2);

            List<DeviceLog> logs = null;
            // A user ID of 0 returns the logs of every user in the range: three.
            Assert.True(z84.RecoverLogs(IP, Port, 1, id, Enums.DeviceType.FingerprintPlus, new DateTime(2024, 6, 1), new DateTime(2024, 6, 3), 0, ref logs));
            Assert.Equal(3, logs.Count);
            // Filtering on 84011 leaves its two in-range punches, with TNA 1 then 2 in time order.
            Assert.True(z84.RecoverLogs(IP, Port, 1, id, Enums.DeviceType.FingerprintPlus, new DateTime(2024, 6, 1), new DateTime(2024, 6, 3), 84011, ref logs));
            Assert.Equal(new[] { 1, 2 }, logs.Select(l => l.DeviceTNA));
            Assert.All(logs, l => Assert.Equal(84011UL, l.UserID));
            Assert.False(z84.RecoverLogs(IP, Silent, 1, id, Enums.DeviceType.FingerprintPlus, new DateTime(2024, 6, 1), new DateTime(2024, 6, 3), 0, ref logs));
            // The busy flag must be clear again after a failed recovery.
            Assert.False(GlobalVariabl.IsZ84DevicesBusy);
        }

        [Fact]
        public void TestConnectionAndVersion()
        {
            string version = "";
            // No device row is registered for 86; these calls only take the address and port.
            Assert.True(z84.TestConnectionToDevice(IP, Port, 0, 86));
            Assert.True(z84.GetDeviceVersion(IP, Port, 0, 86, ref version));
            Assert.Equal("FP7000-F2GRE 2.10", version);
            Assert.False(z84.TestConnectionToDevice(IP, Silent, 0, 86));
            Assert.False(z84.GetDeviceVersion(IP, Silent, 0, 86, ref version));
        }

        [Fact]
        public void ResetDeviceTakesTheTerminalOutOfShortMode()
        {
            string message = "";
            // ActiveShortMode from Z84Class puts terminal 87 into short mode, and while it is in
            // that mode TestConnectionToDevice fails. ResetDevice clears the mode and is counted
            // once.
            Assert.True(new Z84Class().ActiveShortMode(IP, Port, 1, 87, ref message));
            Assert.False(z84.TestConnectionToDevice(IP, Port, 1, 87));
            Assert.True(z84.ResetDevice(IP, Port, 1, 87));
            Assert.False(Terminal(87).ShortMode);
            Assert.Equal(1, Terminal(87).Resets);
            Assert.False(z84.ResetDevice(IP, Silent, 1, 87));
        }

        [Fact]
        public void GetDeviceBasicsettingsReadsClockAndVersionAndFlagsTheDevice()
        {
            byte id = Device(88);
            Device_DB device = GlobalVariabl.DeviceList.Single(d => d.Id == id);
            Z84SettingList settings = null;
            ushort code = 0;
            // Takes the address and port from the Device_DB row. It returns code 1000, fills
            // version and clock from the terminal and takes the place from the row ('Gate', set by
            // Device).
            Assert.True(z84.GetDeviceBasicsettings(device, ref settings, id, ref code));
            Assert.Equal(1000, code);
            Assert.Equal("FP7000-F2GRE 2.10", settings.DeviceVersion);
            Assert.Equal("Gate", settings.DevicePlace);
            Assert.InRange(settings.DeviceDateTime, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(1));
            // Success also leaves a tblDeviceOperations row for this device with Operation 8 and
            // IsSet 1.
            Assert.Equal(1, Query("SELECT * FROM tblDeviceOperations WHERE DevID = @p0 AND Operation = 8 AND IsSet = 1", id).Rows.Count);
        }

        [Fact]
        public void GetDeviceBasicsettingsLeavesShortModeOrReportsNoAnswer()
        {
            byte id = Device(89);
            Device_DB device = GlobalVariabl.DeviceList.Single(d => d.Id == id);
            Z84SettingList settings = null;
            ushort code = 0;
            // A terminal in short mode makes the call fail with code 0, but the call also takes
            // the terminal out of short mode.
            Terminal(id).ShortMode = true;
            Assert.False(z84.GetDeviceBasicsettings(device, ref settings, id, ref code));
            Assert.Equal(0, code);
            Assert.False(Terminal(id).ShortMode);

            // A row stored with port Silent makes the call fail with code 567.
            byte silent = Device(90, true, Silent);
            device = GlobalVariabl.DeviceList.Single(d => d.Id == silent);
            Assert.False(z84.GetDeviceBasicsettings(device, ref settings, silent, ref code));
            Assert.Equal(567, code);
        }

        [Fact]
        public void CardLimitsAndBlackListAreRead()
        {
            // Lists put directly on terminal 91 must come back in the same order through settings.
            Terminal(91).CardLimitsFrom = new List<string> { "1000", "5000" };
            Terminal(91).CardLimitsTo = new List<string> { "1999", "5999" };
            Terminal(91).BlackList = new List<string> { "1234", "4321" };
            Z84SettingList settings = null;
            Assert.True(z84.GetCardLimitSettings(IP, Port, 1, 91, ref settings));
            Assert.Equal(new[] { "1000", "5000" }, settings.CardLimitsFrom);
            Assert.Equal(new[] { "1999", "5999" }, settings.CardLimitsTo);
            Assert.True(z84.GetBlackListUsers(IP, Port, 1, 91, ref settings));
            Assert.Equal(new[] { "1234", "4321" }, settings.BlackListUsers);
            Assert.False(z84.GetCardLimitSettings(IP, Silent, 1, 91, ref settings));
            Assert.False(z84.GetBlackListUsers(IP, Silent, 1, 91, ref settings));
        }

        [Fact]
        public void FunctionKeysAreChangedReadAndSwitched()
        {
            List<int> keys = null;
            // The key order given, 3, 1, 2, is kept on read-back.
            Assert.True(z84.ChangeFunctionKeys(IP, Port, 1, 92, new List<int> { 3, 1, 2 }));
            Assert.True(z84.GetFuncKeySettings(IP, Port, 1, 92, ref keys));
            Assert.Equal(new[] { 3, 1, 2 }, keys);
            Assert.True(z84.EnableDisableDeviceFuncKeys(IP, Port, 1, 92, false));
            Assert.False(Terminal(92).FunctionKeysEnabled);
            Assert.True(z84.EnableDisableDeviceFuncKeys(IP, Port, 1, 92, true));
            Assert.True(Terminal(92).FunctionKeysEnabled);
            Assert.False(z84.ChangeFunctionKeys(IP, Silent, 1, 92, new List<int> { 1 }));
            Assert.False(z84.GetFuncKeySettings(IP, Silent, 1, 92, ref keys));
            Assert.False(z84.EnableDisableDeviceFuncKeys(IP, Silent, 1, 92, false));
        }

        [Fact]
        public void TimeLimitsAreSetAndReadAndMoveWithTheNewAddress()
        {
            List<DateTime> period = new List<DateTime> { new DateTime(2024, 1, 1, 7, 0, 0), new DateTime(2024, 1, 1, 19, 0, 0) };
            List<DateTime> read = null;
            // The limits are a start and end pair and read back equal to what was set.
            Assert.True(z84.SetDeviceTimeLimits(IP, Port, 1, 93, period));
            Assert.True(z84.GetDeviceTimeLimits(IP, Port, 1, 93, ref read));
            Assert.Equal(period, read);

            // After moving terminal 93 to address 193, the limits are read from the new address.
            // Moving an address onto itself returns false.
            Assert.True(z84.ChangeDeviceAddress(IP, Port, 1, 93, 193));
            Assert.True(z84.GetDeviceTimeLimits(IP, Port, 1, 193, ref read));
            Assert.Equal(period, read);
            Assert.False(z84.ChangeDeviceAddress(IP, Port, 1, 193, 193));
            Assert.False(z84.ChangeDeviceAddress(IP, Silent, 1, 193, 194));
            Assert.False(z84.SetDeviceTimeLimits(IP, Silent, 1, 93, period));
            Assert.False(z84.GetDeviceTimeLimits(IP, Silent, 1, 93, ref read));
        }

        [Fact]
        public void DeviceAndMenuPasswordsAreDigits()
        {
            // Both calls write the same Password on the terminal as decimal digits, so the menu
            // password replaces the device password. A negative value is refused.
            Assert.True(z84.ChangeDevicePassword(IP, Port, 1, 94, 1234));
            Assert.Equal("1234", Terminal(94).Password);
            Assert.True(z84.ChangeMenuPassword(IP, Port, 1, 94, 5678));
            Assert.Equal("5678", Terminal(94).Password);
            Assert.False(z84.ChangeDevicePassword(IP, Port, 1, 94, -1));
            Assert.False(z84.ChangeDevicePassword(IP, Silent, 1, 94, 1));
            Assert.False(z84.ChangeMenuPassword(IP, Silent, 1, 94, 1));
        }

        [Fact]
        public void SearchDeviceDescribesTheTerminalFromItsVersion()
        {
            List<DeviceSettingProperties> found = null;
            ushort code = 0;
            // SearchDevice takes the address before the port, unlike the other calls. The version
            // string reported by the terminal gives FingerprintPlus and FingerPrintOnly, matching
            // the FindDeviceType cases below.
            Assert.True(z84.SearchDevice(IP, 95, Port, 1, ref found, ref code));
            DeviceSettingProperties d = Assert.Single(found);
            Assert.Equal(Enums.DeviceType.FingerprintPlus, d.DevType);
            Assert.Equal("FingerPrintOnly", d.DevName);
            Assert.Equal(95u, d.DevAddress);
            Assert.Equal("TCP", d.DevBoardVer);
            Assert.False(z84.SearchDevice(IP, 95, Silent, 1, ref found, ref code));
            // A port where nothing answers gives code 246.
            Assert.Equal(246, code);
        }

        [Fact]
        public void UsersListOfTheSensorComparedWithTheDatabase()
        {
            // 84021 has 2 templates and 84022 has 4, reported as 1 and 2 fingers, so each finger
            // counts two templates.
            SensorUsers(Port, (84021, 2), (84022, 4));
            List<CommonUserProperties> users = null;
            Assert.True(z84.GetUsersListFromDevice(IP, Port, 1, 96, ref users));
            Assert.Equal(1, users.Single(u => u.UserID == 84021).NumOfFinger);
            Assert.Equal(2, users.Single(u => u.UserID == 84022).NumOfFinger);
            // 84021 is never imported by this class, and its StatusInDataBase is 0.
            Assert.Equal(0, users.Single(u => u.UserID == 84021).StatusInDataBase);
            // Listing users must leave the terminal out of short mode.
            Assert.False(Terminal(96).ShortMode);
            Assert.False(z84.GetUsersListFromDevice(IP, Silent, 1, 96, ref users));
        }

        [Fact]
        public void UsersAndFingersAreImportedIntoTheDatabase()
        {
            // Covers four list entries: 84031 and 84032 are checked and on the sensor, 84033 is
            // unchecked, and 84039 is checked but absent from the sensor. Only the first two get
            // 1000; the others stay at 0.
            SensorUsers(Port, (84031, 2), (84032, 4), (84033, 2));
            List<CommonUserProperties> users = new List<CommonUserProperties>
            {
                new CommonUserProperties { UserID = 84031, Checked = true },
                new CommonUserProperties { UserID = 84032, Checked = true },
                new CommonUserProperties { UserID = 84033, Checked = false },
                new CommonUserProperties { UserID = 84039, Checked = true }
            };
            ushort code = 0;
            Assert.True(z84.GetUsersFromDeviceAndSaveInDB(IP, Port, 1, 97, "Sales", ref users, ref code));
            Assert.Equal(1000, code);
            Assert.Equal(new ushort[] { 1000, 1000, 0, 0 }, users.Select(u => u.ResultCode));
            // Only the Z84 template type is counted, so finger rows of other types for these IDs
            // don't affect the count.
            DataTable fingers = Query("SELECT User_ID, FingerIndex, Template FROM tblUserFingers WHERE User_ID IN (84031, 84032, 84033) AND TemplateType = @p0 ORDER BY User_ID, FingerIndex",
                Enums.UserBioMetricFlag.Z84);
            // One finger for 84031 plus two for 84032 makes three rows. Row 2 is the second finger
            // of 84032 (FingerIndex 2).
            Assert.Equal(3, fingers.Rows.Count);
            // The finger row holds both 384-byte templates of 84031 together: Templates(2, 63).
            Assert.Equal(Templates(2, 84031 % 256), (byte[])fingers.Rows[0][2]);
            Assert.Equal(2L, fingers.Rows[2][1]);
            Assert.False(Terminal(97).ShortMode);
        }

        [Fact]
        public void ImportOfUsersAlreadyInTheDatabaseKeepsOrRebuildsTheRow()
        {
            SensorUsers(Port, (84041, 2), (84042, 2));
            List<CommonUserProperties> users = new List<CommonUserProperties>
            {
                new CommonUserProperties { UserID = 84041, Checked = true },
                new CommonUserProperties { UserID = 84042, Checked = true }
            };
            ushort code = 0;
            // The first import creates both rows. Their Name is then changed to 'Kept', and the
            // sensor is re-enrolled with four templates (two fingers) per user.
            Assert.True(z84.GetUsersFromDeviceAndSaveInDB(IP, Port, 1, 98, "", ref users, ref code));
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "UPDATE tblUsers SET Name = 'Kept' WHERE User_ID IN (84041, 84042)").ExecuteNonQuery();
            }
            SensorUsers(Port, (84041, 4), (84042, 4));
            // With OverWrite false, 84041 keeps 'Kept'. With OverWrite true, 84042's row is
            // rebuilt with the empty department name given here. Both still end with two Z84
            // finger rows.
            users[0].OverWrite = false;
            users[1].OverWrite = true;
            Assert.True(z84.GetUsersFromDeviceAndSaveInDB(IP, Port, 1, 98, "", ref users, ref code));
            Assert.Equal(new ushort[] { 1000, 1000 }, users.Select(u => u.ResultCode));
            Assert.Equal("Kept", Query("SELECT Name FROM tblUsers WHERE User_ID = 84041").Rows[0][0]);
            Assert.Equal("", Query("SELECT Name FROM tblUsers WHERE User_ID = 84042").Rows[0][0]);
            Assert.Equal(2L, Query("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 84041 AND TemplateType = @p0", Enums.UserBioMetricFlag.Z84).Rows[0][0]);
            Assert.Equal(2L, Query("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 84042 AND TemplateType = @p0", Enums.UserBioMetricFlag.Z84).Rows[0][0]);

            // No answer from the port gives false and code 527.
            Assert.False(z84.GetUsersFromDeviceAndSaveInDB(IP, Silent, 1, 98, "", ref users, ref code));
            Assert.Equal(527, code);
        }

        [Fact]
        public void ImportGivesEachUserTheCodeOfTheStepThatFailed()
        {
            SensorUsers(Port, (84051, 2), (84052, 2), (84053, 2));
            List<CommonUserProperties> users = new List<CommonUserProperties>
            {
                new CommonUserProperties { UserID = 84052, Checked = true },
                new CommonUserProperties { UserID = 84053, Checked = true }
            };
            ushort code = 0;
            Assert.True(z84.GetUsersFromDeviceAndSaveInDB(IP, Port, 1, 99, "", ref users, ref code));
            // The insert shifts the indexes: users[1] is now 84052 and users[2] is 84053. 84051
            // was never imported, so its row will be a new insert.
            users.Insert(0, new CommonUserProperties { UserID = 84051, Checked = true });
            users[1].OverWrite = false;
            users[2].OverWrite = true;
            // The database refuses: a new row for 84051, the fingers of 84052, the row of 84053.
            string[] triggers =
            {
                "CREATE TRIGGER z84_no_insert BEFORE INSERT ON tblUsers WHEN NEW.User_ID = 84051 BEGIN SELECT RAISE(ABORT, 'refused'); END",
                "CREATE TRIGGER z84_no_finger_delete BEFORE DELETE ON tblUserFingers WHEN OLD.User_ID = 84052 BEGIN SELECT RAISE(ABORT, 'refused'); END",
                "CREATE TRIGGER z84_no_user_delete BEFORE DELETE ON tblUsers WHEN OLD.User_ID = 84053 BEGIN SELECT RAISE(ABORT, 'refused'); END"
            };
            // The triggers live in the database, so they also stop the call's own connection while
            // this connection stays open.
            using (SqliteConnection con = DataBase.Open())
            {
                foreach (string t in triggers)
                {
                    DataBase.Command(con, t).ExecuteNonQuery();
                }
                try
                {
                    Assert.True(z84.GetUsersFromDeviceAndSaveInDB(IP, Port, 1, 99, "", ref users, ref code));
                    Assert.Equal(1000, code);
                    // Each refused step gives its user its own code, yet the call as a whole still
                    // returns true with code 1000.
                    Assert.Equal(new ushort[] { 81, 501, 45 }, users.Select(u => u.ResultCode));
                }
                finally
                {
                    // Runs even when an assertion fails, so these users can be written again by
                    // later runs.
                    DataBase.Command(con, "DROP TRIGGER z84_no_insert; DROP TRIGGER z84_no_finger_delete; DROP TRIGGER z84_no_user_delete").ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Each case maps a version string to a device type and reader set. Both FP-GF2GRE and
        /// FP-F2GGRE give EMcard_FingerPrint, FP-F2GR 1 still gives FingerPrintOnly, and FP-X, with
        /// none of these markers, gives DeviceIsBusy and Unknown while the call still returns true.
        /// </summary>
        [Theory]
        [InlineData("FP-BGRE", Enums.DeviceType.Fingerprint, Z84Common.DeviceReadersType.BarcodeOnly)]
        [InlineData("FP-BF2GRE", Enums.DeviceType.FingerprintPlus, Z84Common.DeviceReadersType.Barcode_FingerPrint)]
        [InlineData("FP-GF2GRE", Enums.DeviceType.FingerprintPlus, Z84Common.DeviceReadersType.EMcard_FingerPrint)]
        [InlineData("FP-F2GRE", Enums.DeviceType.FingerprintPlus, Z84Common.DeviceReadersType.FingerPrintOnly)]
        [InlineData("FP-F2GR 1", Enums.DeviceType.FingerprintPlus, Z84Common.DeviceReadersType.FingerPrintOnly)]
        [InlineData("FP-F2GGRE", Enums.DeviceType.FingerprintPlus, Z84Common.DeviceReadersType.EMcard_FingerPrint)]
        [InlineData("FP-BGGRE", Enums.DeviceType.Fingerprint, Z84Common.DeviceReadersType.EM_Mifare)]
        [InlineData("FP-GGRE", Enums.DeviceType.Fingerprint, Z84Common.DeviceReadersType.EMonly)]
        [InlineData("FP-GF2IGRE", Enums.DeviceType.FingerprintPlus, Z84Common.DeviceReadersType.Mifare_FingerPrint)]
        [InlineData("FP-IGRE", Enums.DeviceType.Fingerprint, Z84Common.DeviceReadersType.MifareOnly)]
        [InlineData("FP-X", Enums.DeviceType.DeviceIsBusy, Z84Common.DeviceReadersType.Unknown)]
        public void FindDeviceTypeTakesTheFirstMarkerFound(string version, Enums.DeviceType type, Z84Common.DeviceReadersType readers)
        {
            Enums.DeviceType foundType = Enums.DeviceType.OTHERS_DEVICE;
            Z84Common.DeviceReadersType foundReaders = Z84Common.DeviceReadersType.BarcodeOnly;
            Assert.True(z84.FindDeviceType(version, ref foundType, ref foundReaders));
            Assert.Equal(type, foundType);
            Assert.Equal(readers, foundReaders);
        }

        [Fact]
        public void SensorLibraryKeepsUsersTemplatesAndParameters()
        {
            // A private sensor, so the counts start from empty and don't include users enrolled on
            // the shared endpoint by other tests.
            SFM3520Simulator.Sensor own = new SFM3520Simulator.Sensor(0);
            Assert.Equal(0, SFM_SDK.UF_InitSocket(IP, own.Port, 0));
            byte[] scanned = new byte[384];
            uint size = 0, quality = 0, value = 0, max = 0, users = 0, templates = 0;
            // The scan returns a 384-byte template, the size used throughout this class.
            Assert.Equal(0, SFM_SDK.UF_ScanTemplate(scanned, ref size, ref quality));
            Assert.Equal(384u, size);
            // Enrolling new ID 7 with NONE works, and ADD_NEW adds a second template to it. A
            // further NONE enroll on the existing ID returns -107.
            Assert.Equal(0, SFM_SDK.UF_EnrollTemplate(7, SFM_SDK.UF_ENROLL_OPTION.UF_ENROLL_NONE, scanned));
            Assert.Equal(0, SFM_SDK.UF_EnrollTemplate(7, SFM_SDK.UF_ENROLL_OPTION.UF_ENROLL_ADD_NEW, scanned));
            Assert.Equal(-107, SFM_SDK.UF_EnrollTemplate(7, SFM_SDK.UF_ENROLL_OPTION.UF_ENROLL_NONE, scanned));
            uint[] enrollId = new uint[1];
            // ID 8 gets two templates in one call, and enrollId reports the ID used.
            Assert.Equal(0, SFM_SDK.UF_EnrollMultipleTemplates(8, SFM_SDK.UF_ENROLL_OPTION.UF_ENROLL_NONE, 2, 384, Templates(2, 8), enrollId));
            Assert.Equal(8u, enrollId[0]);

            // The count is two templates for 7 plus two for 8, and the available count is the
            // maximum minus those four.
            Assert.Equal(0, SFM_SDK.UF_GetNumOfTemplate(ref value));
            Assert.Equal(4u, value);
            Assert.Equal(0, SFM_SDK.UF_GetMaxNumOfTemplate(ref max));
            Assert.Equal(0, SFM_SDK.UF_GetSysParameter(SFM_SDK.UF_SYS_PARAM.UF_SYS_AVAILABLE_FINGER, ref value));
            Assert.Equal(max - 4, value);
            // A zero buffer still returns the counts: two users and four templates.
            Assert.Equal(0, SFM_SDK.UF_GetAllUserInfo(IntPtr.Zero, ref users, ref templates));
            Assert.Equal((2u, 4u), (users, templates));

            byte[] read = new byte[2 * 384];
            uint count = 0;
            // Reading 7 returns both of its templates, and the first 384 bytes equal the scanned
            // template.
            Assert.Equal(0, SFM_SDK.UF_ReadTemplate(7, ref count, read));
            Assert.Equal(2u, count);
            Assert.Equal(scanned, read.Take(384));
            Assert.Equal(0, SFM_SDK.UF_Delete(7));
            // Once 7 is deleted, both reading and deleting it again return -102.
            Assert.Equal(-102, SFM_SDK.UF_ReadTemplate(7, ref count, read));
            Assert.Equal(-102, SFM_SDK.UF_Delete(7));
            Assert.Equal(0, SFM_SDK.UF_DeleteAll());
            Assert.Equal(0, SFM_SDK.UF_GetNumOfTemplate(ref value));
            Assert.Equal(0u, value);
            Assert.Equal(0, SFM_SDK.UF_CloseSocket());
            // After the socket closes, SDK calls return -303, as does opening a socket on the
            // Silent port.
            Assert.Equal(-303, SFM_SDK.UF_GetNumOfTemplate(ref value));
            Assert.Equal(-303, SFM_SDK.UF_InitSocket(IP, Silent, 0));
        }
    }
}
