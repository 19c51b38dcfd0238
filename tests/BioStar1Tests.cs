/*
 * Runs the BioStar 1 job classes (ConnectionManager, ReadLogs, BioStarSDKCommonMethods,
 * BioStation, BioEntry) against in-process BSSDK terminals and checks both what reaches the
 * terminal and what lands in the SQLite tables. Each test seeds its own data before calling a job.
 * It inserts a device row, refreshes GlobalVariabl.DeviceList and registers a matching terminal
 * through Device, and inserts users through DbUser. It then calls the job and asserts on the
 * terminal object's fields and on scalar queries through DbValue. Every test uses its own device
 * and user ids, so one test's rows and terminal never affect another's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using AccessControlViewModel.SupremaStructures;
using DAL;
using Microsoft.Data.Sqlite;
using Suprema;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// The BioStar 1 jobs (006 BioStation, BioStarSDKCommonMethods, ReadLogs, ConnectionManager, BioEntry) on the BSSDK
    /// stand-in: each test has its own device rows (Id 51xx, 127.0.0.1, port 20000 + Id) and so its own terminals.
    /// </summary>
    public class BioStar1Tests
    {
        const string Ip = "127.0.0.1";
        /// <summary>
        /// Device id that no test inserts, so every lookup by it misses both the device table and
        /// the terminal list.
        /// </summary>
        const uint Missing = 5999;

        /// <summary>
        /// Each device gets a distinct port derived from its id, so the terminal can be matched by
        /// address and port. For example, id 5101 gives port 25101.
        /// </summary>
        static int Port(uint id)
        {
            return (int)(20000 + id);
        }

        // A device row of that type (BioStation unless given) and its terminal (SDK type 8 unless given), holding those logs.
        static BSSDK.Terminal Device(uint id, Enums.DeviceType type = Enums.DeviceType.BioStation, int sdkType = 8, string product = "BioStation", params BSSDK.LogEntry[] logs)
        {
            Server.Start();
            using (SqliteConnection con = DataBase.Open())
            {
                // The device's stored last log time is fixed, so logs older than it count as
                // already read. Template type is SUPREMA and card type is HIDProx unless a job
                // rewrites them.
                DataBase.Command(con, "INSERT OR REPLACE INTO tblDevices (Id, Ip, Port, Type, TemplateType, CardType, CollectMode, LastLogTime, IsActiveMehr, IsActiveFarvardin) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0, '2026-06-01 00:00:00', 1, 1)", id, Ip, Port(id), type, Enums.UserBioMetricFlag.SUPREMA, Enums.CardType.HIDProx).ExecuteNonQuery();
            }
            // Without this reload the job would not see the row just written.
            GlobalVariabl.DeviceList = SQLSelectt.GetAllDevicesFromTblDevices();
            return BSSDK.AddTerminal(new BSSDK.Terminal { Ip = Ip, Port = Port(id), Id = id, Type = sdkType, ProductName = product, Logs = logs.ToList(), ReaderCard = 7001, ReaderCustomId = 2 });
        }

        /// <summary>
        /// The default Tna of 65535 is the value the ReadLogsA test expects to find stored as 255.
        /// </summary>
        static BSSDK.LogEntry Log(int eventType, uint user, string time, int tna = 65535)
        {
            return new BSSDK.LogEntry { EventType = eventType, UserId = user, Time = DateTime.Parse(time, CultureInfo.InvariantCulture), Tna = tna };
        }

        // A user of the database with a card (0: none) and that many Suprema finger templates (768 bytes each).
        static void DbUser(ulong userId, string name, int fingers, ulong card = 0)
        {
            Server.Start();
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "DELETE FROM tblUsers WHERE User_ID = @p0; DELETE FROM tblUserFingers WHERE User_ID = @p0; DELETE FROM tblUser_Cards WHERE User_ID = @p0", (long)userId).ExecuteNonQuery();
                // The user has admin level 1, security level 3, expiry int.MaxValue and password
                // "1234" stored AES-encrypted. The enrollment tests expect the terminal header
                // built from these values, such as security level 262.
                DataBase.Command(con, "INSERT INTO tblUsers (User_ID, Name, AdminLevel, securityLevel, expireDateTime, password_string, DuressMask, Reserved1, Pasword_FaceSTtype) "
                    + "VALUES (@p0, @p1, 1, 3, 2147483647, @p2, @p3, @p4, @p5)", (long)userId, name, new EncryptionLayer.Encryption().AES_Encrypt("1234"),
                    new byte[10], new byte[2], new byte[32]).ExecuteNonQuery();
                for (int i = 0; i < fingers; i++)
                {
                    // Each template is 768 copies of one byte, (userId % 200) + finger index. For
                    // user 511201, 511201 % 200 = 1, so the first template is all 1s and the
                    // second all 2s. The tests use this to tell templates apart by their bytes.
                    byte[] template = Enumerable.Repeat((byte)((int)(userId % 200) + i), 768).ToArray();
                    // FingerIndex is 1-based, and each finger's checksum is 100 plus its 0-based
                    // index.
                    DataBase.Command(con, "INSERT INTO tblUserFingers (User_ID, FingerIndex, Template, CheckSum, TemplateType, Kind) VALUES (@p0, @p1, @p2, @p3, @p4, 0)",
                        (long)userId, i + 1, template, 100 + i, Enums.UserBioMetricFlag.SUPREMA).ExecuteNonQuery();
                }
                // A card id of 0 means no card row, which the tests later see as a card count of
                // 0.
                if (card > 0)
                {
                    DataBase.Command(con, "INSERT INTO tblUser_Cards (User_ID, CardID, CardType, Brand, IsActive, Periority) VALUES (@p0, @p1, @p2, @p3, 1, 1)",
                        (long)userId, (long)card, Enums.CardType.HIDProx, Enums.DeviceBrandFlag.Suprema).ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row. SQLite hands back integers as long, which is
        /// why the assertions compare with 2L, 255L and so on rather than int.
        /// </summary>
        static object DbValue(string sql, params object[] values)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                return DataBase.Command(con, sql, values).ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds the request list for the enroll and copy jobs. Only UserID is set, and the jobs
        /// fill in the rest from the database.
        /// </summary>
        static List<CommonUserProperties> Users(params ulong[] ids)
        {
            return ids.Select(x => new CommonUserProperties { UserID = x }).ToList();
        }

        // The terminal's user header as the BioStation user API gives it.
        static BSUserHdrEx Header(BSSDK.Terminal terminal, uint userId)
        {
            // Throws if the user was never written to the terminal, so a missing enrollment fails
            // the test here.
            return (BSUserHdrEx)terminal.Users[userId].Header;
        }

        /// <summary>
        /// Opens a connection the way a job would, with 0 as the second argument. It asserts
        /// success, so a failed connect stops the test instead of returning a handle of -1. The
        /// caller must close it with ConnectionManager.CloseConnection.
        /// </summary>
        static int Handle(uint id)
        {
            int h = -1;
            ushort rc = 0;
            Assert.True(ConnectionManager.ConnectToDevice(id, 0, ref h, ref rc));
            return h;
        }

        // ---- connection ----

        [Fact]
        public void ConnectToDeviceLocksTheTerminalAndCloseConnectionFreesIt()
        {
            BSSDK.Terminal t = Device(5101);
            int h = -1;
            ushort rc = 0;
            // While a connection is open the terminal is marked Disabled. Closing it with the same
            // handle clears the flag.
            Assert.True(ConnectionManager.ConnectToDevice(5101, 30, ref h, ref rc));
            Assert.True(t.Disabled);
            Assert.True(ConnectionManager.CloseConnection(5101, h));
            Assert.False(t.Disabled);
            // Closing a device id that is not in the table fails even with a handle that was
            // valid.
            Assert.False(ConnectionManager.CloseConnection(Missing, h));
        }

        [Fact]
        public void JobsOnADeviceNotInTheTableFailWithoutTouchingATerminal()
        {
            // No device row is written, so only the server and database are started.
            Server.Start();
            int h = -1;
            ushort rc = 0;
            Assert.False(ConnectionManager.ConnectToDevice(Missing, 0, ref h, ref rc));
            // A device missing from the table yields result code 79 from both ConnectToDevice and
            // the recover call.
            Assert.Equal(79, rc);
            Assert.False(new ReadLogs().ReadLogsA(Missing));
            List<DeviceLog> logs = new List<DeviceLog>();
            rc = 0;
            Assert.False(new ReadLogs().RecoverBST_bln_BEP_xpss_SLIMs(Ip, Enums.DeviceType.BioStation, DateTime.Now.AddDays(-1), DateTime.Now, 0, Missing, 0, ref logs, ref rc));
            Assert.Equal(79, rc);

            BioStarSDKCommonMethods common = new BioStarSDKCommonMethods();
            DateTime time = DateTime.Now;
            int count = 0;
            uint card = 0;
            int custom = 0;
            Enums.ServerResultCode code = 0;
            Assert.False(common.SendTime(Missing, DateTime.Now, ref rc));
            Assert.False(common.SendTime_Silent(Missing, DateTime.Now, ref rc));
            Assert.False(common.GetSupremaDeviceDateTime(Missing, ref time, ref rc));
            Assert.False(common.TestConnectionToDevice(Missing, ref time, ref code));
            Assert.False(common.ResetDevice(Missing, ref rc));
            Assert.False(common.GetDeviceLogCount(Missing, ref count, ref rc));
            Assert.False(common.DeleteAlllogs(Missing, ref count, ref rc));
            Assert.False(common.FactoryDefault(Missing, 0, ref rc));
            Assert.False(common.RelayControlEx(Missing, 0, 0, true, ref rc));
            Assert.False(common.SendNoticeToSupremaDevice(Missing, "x", false, ref rc));
            Assert.False(common.SendBackGround(Missing, 0, "x", ref rc));
            Assert.False(common.SendBackGround_Slide(Missing, 0, "x", 1, ref rc));
            Assert.False(common.UpgradeFirmWare(Missing, "x", ref rc));
            Assert.False(common.ReadLiveCard(Missing, ref card, ref custom, ref rc));
            Assert.False(common.DeleteMultiUsers(Missing, new List<ulong> { 1 }, ref code));

            BioStation station = new BioStation();
            List<EnrolledUser> enrolled = new List<EnrolledUser>();
            List<EnroledUser2> enrolled2 = new List<EnroledUser2>();
            List<CommonUserProperties> users = Users(1);
            BioStationSettingList settings = new BioStationSettingList { BstID = Missing };
            Assert.False(station.GetAllUserBasicInfo(Missing, ref enrolled, ref code));
            // The two user-list calls report a missing device with different result codes:
            // DeviceNotFoundInDB and DeviceNotFound.
            Assert.Equal(Enums.ServerResultCode.DeviceNotFoundInDB, code);
            Assert.False(station.GetAllUserBasicInfos(Missing, ref enrolled2, ref code));
            Assert.Equal(Enums.ServerResultCode.DeviceNotFound, code);
            Assert.False(station.EnrollUserToDevice_New(ref users, Missing, ref rc));
            Assert.Equal(79, rc);
            Assert.False(station.EnrollUserToDevice(ref users, Missing, ref rc));
            Assert.False(station.EnrollMultipleUserToDevice_New(ref users, Missing, ref rc));
            Assert.False(station.ChangeUserStatusInDevice(Missing, new List<ulong> { 1 }, false, ref rc));
            Assert.False(station.ShowMessageOndevice(Missing, 5, "x", false, ref rc));
            Assert.False(station.GetSettingsFromDevice(ref settings, ref rc));
            Assert.False(station.WriteSettings(settings, ref rc));
            // Even the failing calls must leave the shared busy flag cleared, or later BioStar 1
            // jobs would see the devices as busy.
            Assert.False(GlobalVariabl.IsSuprema1DevicesBusy);
        }

        // ---- logs ----

        [Fact]
        public void ReadLogsAStoresTheNewLogsWithoutDeletionEventsAndMovesTheLastReadTime()
        {
            // The first log is older than the device's stored last log time, so it is skipped.
            // Events 211 and 212 are filtered out. That leaves exactly two stored logs, the ones
            // for events 55 and 56.
            BSSDK.Terminal t = Device(5102, logs: new[]
            {
                Log(55, 510201, "2026-05-01 08:00:00"), Log(55, 510201, "2026-06-02 08:00:00", 1), Log(211, 0, "2026-06-02 08:05:00"),
                Log(212, 0, "2026-06-02 08:06:00"), Log(56, 510202, "2026-06-02 09:00:00")
            });
            // Runs the job through the server's command line, so the JSON result text is also part
            // of what is checked.
            Assert.Equal("{ \"return\": true }", Server.Run("ReadLogs ReadLogsA 5102"));
            Assert.Equal(2L, DbValue("SELECT COUNT(*) FROM tblLogs WHERE DeviceID = 5102"));
            Assert.Equal(0L, DbValue("SELECT COUNT(*) FROM tblLogs WHERE DeviceID = 5102 AND EventID IN (211, 212)"));
            // The event 56 log was created with the default Tna of 65535, and the test expects it
            // stored with DeviceTNA 255.
            Assert.Equal(255L, DbValue("SELECT DeviceTNA FROM tblLogs WHERE DeviceID = 5102 AND EventID = 56"));
            // The last read time moves to the newest log read, both in the in-memory device list
            // and in tblDevices. The next run then starts after it.
            Assert.Equal(new DateTime(2026, 6, 2, 9, 0, 0), GlobalVariabl.DeviceList.Find(x => x.Id == 5102).LastLogTime);
            Assert.Equal("2026-06-02 09:00:00", DbValue("SELECT LastLogTime FROM tblDevices WHERE Id = 5102"));

            // A second run finds no log newer than the moved time and adds nothing. The log
            // appended afterwards is newer, so the third run adds exactly one.
            Assert.True(new ReadLogs().ReadLogsA(5102));
            Assert.Equal(2L, DbValue("SELECT COUNT(*) FROM tblLogs WHERE DeviceID = 5102"));
            t.Logs.Add(Log(55, 510202, "2026-06-03 08:00:00", 1));
            Assert.True(new ReadLogs().ReadLogsA(5102));
            Assert.Equal(3L, DbValue("SELECT COUNT(*) FROM tblLogs WHERE DeviceID = 5102"));
        }

        [Fact]
        public void ReadRemainLogsReadsOnTheCallersHandleAndLeavesItOpen()
        {
            Device(5103, logs: new[] { Log(55, 510301, "2026-06-02 08:00:00"), Log(56, 510301, "2026-06-02 17:00:00") });
            int h = Handle(5103);
            // The job reads on a handle opened by the caller. The address passed in is what is
            // stored as DevIP, not the terminal's own address.
            Assert.True(new ReadLogs().ReadRemainLogsFromPreviousConnection(h, 5103, Enums.DeviceType.BioStation, "10.0.0.9"));
            Assert.Equal(2L, DbValue("SELECT COUNT(*) FROM tblLogs WHERE DeviceID = 5103 AND DevIP = '10.0.0.9'"));
            int n = 0;
            // A result of 0 from a direct SDK call shows the handle still works after the job. The
            // handle is closed only by the test.
            Assert.Equal(0, BSSDK.BS_GetLogCount(h, ref n));
            ConnectionManager.CloseConnection(5103, h);
        }

        [Fact]
        public void RecoverReadsTheRangeOfOneUserOrAllIntoTheList()
        {
            Device(5104, logs: new[]
            {
                Log(55, 1, "2026-06-02 08:00:00"), Log(55, 2, "2026-06-02 08:10:00"), Log(211, 0, "2026-06-02 08:20:00"), Log(56, 1, "2026-06-05 08:00:00")
            });
            List<DeviceLog> logs = new List<DeviceLog>();
            ushort rc = 0;
            // The fifth argument 0 means all users. The range covers the first three logs but not
            // the event 56 log three days later. Unlike ReadLogsA, the recover path keeps event
            // 211. The result code is then 1000.
            Assert.True(new ReadLogs().RecoverBST_bln_BEP_xpss_SLIMs(Ip, Enums.DeviceType.BioStation, new DateTime(2026, 6, 2), new DateTime(2026, 6, 3), 0, 5104, 0, ref logs, ref rc));
            Assert.Equal(1000, rc);
            Assert.Equal(new[] { 55, 55, 211 }, logs.Select(x => x.EventID));
            logs.Clear();
            // With user 1 and a month-long range, both of user 1's logs come back, including the
            // one outside the earlier range.
            Assert.True(new ReadLogs().RecoverBST_bln_BEP_xpss_SLIMs(Ip, Enums.DeviceType.BioStation, new DateTime(2026, 6, 1), new DateTime(2026, 6, 30), 1, 5104, 0, ref logs, ref rc));
            Assert.Equal(new ulong[] { 1, 1 }, logs.Select(x => x.UserID));
        }

        [Fact]
        public void RecoverOfTheExLayoutReadsTheRange()
        {
            // An XPassD2 row with SDK type 9 uses the extended log layout. Its second log lies a
            // month after the first, outside the range read below.
            Device(5105, Enums.DeviceType.XPassD2, 9, "XPass D2", Log(55, 7, "2026-06-02 08:00:00", 3), Log(55, 8, "2026-07-02 08:00:00"));
            List<DeviceLog> logs = new List<DeviceLog>();
            ushort rc = 0;
            Assert.True(new ReadLogs().RecoverFST_BST2_XST_DST(Ip, Enums.DeviceType.XPassD2, new DateTime(2026, 6, 1), new DateTime(2026, 6, 30), 0, 5105, 0, ref logs, ref rc));
            DeviceLog log = Assert.Single(logs);
            Assert.Equal(new DateTime(2026, 6, 2, 8, 0, 0), log.DateTime);
            // The Tna given to the log is carried into DeviceTNA unchanged.
            Assert.Equal(3, log.DeviceTNA);
            // Asking this method for a BioStation device type fails even though the terminal
            // exists.
            Assert.False(new ReadLogs().RecoverFST_BST2_XST_DST(Ip, Enums.DeviceType.BioStation, new DateTime(2026, 6, 1), new DateTime(2026, 6, 30), 0, 5105, 0, ref logs, ref rc));
        }

        [Fact]
        public void ReadUSBmemoryReadsTheSticksLogsByRecordType()
        {
            Server.Start();
            // This terminal is reached through a drive name only. It has no IP or port and no
            // device row.
            BSSDK.AddTerminal(new BSSDK.Terminal { UsbDrive = "q:", Id = 5106, Type = 8, Logs = new List<BSSDK.LogEntry> { Log(55, 1, "2026-06-02 08:00:00", 1), Log(60, 1, "2026-06-02 09:00:00") } });
            // This list decides which events count as TNA events when filtering by record type.
            // Here only event 55 does, so event 60 is dropped.
            GlobalVariabl.Suprema1TNAeventsID = new List<int> { 55 };
            List<DeviceLog> logs = null;
            Enums.ServerResultCode code = 0;
            // The logs list starts as null and is filled by the call. The drive is asked for as
            // "Q:" while the terminal was given "q:", so the test expects drive matching to ignore
            // case.
            Assert.True(new BioStation().ReadUSBmemory("Q:", new DateTime(2026, 6, 1), new DateTime(2026, 6, 30), Enums.RecordType.AllRecord, ref logs, ref code));
            Assert.Equal(Enums.ServerResultCode.LogRecordReadSucc, code);
            Assert.Equal(2, logs.Count);
            Assert.True(new BioStation().ReadUSBmemory("Q:", new DateTime(2026, 6, 1), new DateTime(2026, 6, 30), Enums.RecordType.OneOrMoreTnaType, ref logs, ref code));
            Assert.Equal(55, Assert.Single(logs).EventID);
            // A drive that has no terminal fails with FailInOpeningUsbMemory.
            Assert.False(new BioStation().ReadUSBmemory("Z:", new DateTime(2026, 6, 1), new DateTime(2026, 6, 30), Enums.RecordType.AllRecord, ref logs, ref code));
            Assert.Equal(Enums.ServerResultCode.FailInOpeningUsbMemory, code);
        }

        // ---- clock ----

        [Fact]
        public void SendTimeSetsTheClockThatGetSupremaDeviceDateTimeReads()
        {
            Device(5107);
            BioStarSDKCommonMethods common = new BioStarSDKCommonMethods();
            ushort rc = 0;
            DateTime time = new DateTime();
            Assert.True(common.SendTime(5107, new DateTime(2026, 3, 1, 10, 0, 0), ref rc));
            Assert.True(common.GetSupremaDeviceDateTime(5107, ref time, ref rc));
            // The read-back time may run a few seconds past the one sent, hence the five-second
            // window.
            Assert.InRange(time, new DateTime(2026, 3, 1, 10, 0, 0), new DateTime(2026, 3, 1, 10, 0, 5));
            Assert.True(common.SendTime_Silent(5107, new DateTime(2026, 4, 1, 10, 0, 0), ref rc));
            Enums.ServerResultCode code = 0;
            Assert.True(common.TestConnectionToDevice(5107, ref time, ref code));
            Assert.Equal(Enums.ServerResultCode.OperationSuccessfullyDone, code);
            // TestConnectionToDevice also returns the device clock. Only the date is compared, so
            // seconds that pass during the test do not matter.
            Assert.Equal(new DateTime(2026, 4, 1), time.Date);
        }

        [Fact]
        public void TheClockIsResetOnlyOnThePersianSwitchDaysAndOnlyWhenItDrifts()
        {
            Device(5108);
            int h = Handle(5108);
            ReadLogs reader = new ReadLogs();
            // Sets the terminal to the current local time converted to device time. With no drift,
            // no reset is needed.
            Assert.Equal(0, BSSDK.BS_SetTime(h, (int)new DateAndTimeFunctions().ConvertLocalDateTimeToSupremaTime()));
            Assert.False(reader.IsSetTimerequired(h));
            // Setting the clock an hour behind is enough drift for IsSetTimerequired to ask for a
            // reset.
            Assert.Equal(0, BSSDK.BS_SetTime(h, (int)new DateAndTimeFunctions().ConvertLocalDateTimeToSupremaTime() - 3600));
            Assert.True(reader.IsSetTimerequired(h));

            // Whether this call resets the clock depends on today's date. The expected outcome is
            // therefore worked out below from the current Persian calendar date, so the test holds
            // on any day.
            reader.CheckAddvencedDateTimeSettingsForSuprema1TypeA(h, 5108);
            PersianCalendar calendar = new PersianCalendar();
            DateTime now = DateTime.Now;
            int month = calendar.GetMonth(now);
            int day = calendar.GetDayOfMonth(now);
            // The Mehr switch window is from 22:00 on day 30 of month 6, through day 31 of month
            // 6, to day 1 of month 7. The Farvardin switch day is day 2 of month 1.
            bool mehr = (month == 6 && day == 30 && calendar.GetHour(now) >= 22) || (month == 6 && day == 31) || (month == 7 && day == 1);
            bool farvardin = month == 1 && day == 2;
            // On a switch day the call resets the drifted clock, so no further reset is required.
            // On any other day the clock keeps its one-hour drift.
            Assert.Equal(mehr || farvardin, !reader.IsSetTimerequired(h));
            // The status row records 2 for the Mehr switch and 1 for the Farvardin switch. With no
            // row, ExecuteScalar returns null, which is treated as 0.
            Assert.Equal(mehr ? 2L : farvardin ? 1L : 0L, Convert.ToInt64(DbValue("SELECT OperationResult FROM tblDeviceStatus WHERE DevID = 5108") ?? 0L));
            ConnectionManager.CloseConnection(5108, h);
        }

        // ---- search and settings ----

        [Fact]
        public void SearchUDPAndSearchTCPReportTheTerminalWithItsSettings()
        {
            Device(5109);
            List<DeviceSettingProperties> found = new List<DeviceSettingProperties>();
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().SearchUDP(ref found, ref rc));
            // The UDP search may find the terminals of other tests as well, so this one is picked
            // out by its device id.
            DeviceSettingProperties udp = found.Single(x => x.DevID == 5109);
            Assert.Equal(Ip, udp.DevIP);
            Assert.Equal(Port(5109), udp.DevPort);
            // The test expects a BioStation terminal to be reported with device type BSL.
            Assert.Equal(Enums.DeviceType.BSL, udp.DevType);
            Assert.Equal("255.255.255.0", udp.DevSubNet);

            byte n = 0;
            // The address is given as a prefix plus first and last suffix. A range from "1" to "1"
            // scans a single address, so exactly one terminal is found.
            Assert.True(new BioStarSDKCommonMethods().SearchTCP("127.0.0.", "1", "1", Port(5109), ref n, ref found, ref rc));
            Assert.Equal(1, n);
            Assert.Equal(5109u, found[0].DevID);
            Assert.Equal("BioStation", found[0].DevProductVer);
        }

        [Fact]
        public void GetSettingsFromDeviceStoresTheCardTypeOfTheModelAndSetsItsCardLayout()
        {
            // The product name alone decides the card type here, so it is passed explicitly.
            BSSDK.Terminal t = Device(5110, product: "BioStation Mifare");
            BioStationSettingList settings = new BioStationSettingList { BstID = 5110 };
            ushort rc = 0;
            Assert.True(new BioStation().GetSettingsFromDevice(ref settings, ref rc));
            Assert.Equal("BioStation Mifare", settings.BstProductName);
            Assert.Equal(Port(5110), settings.BstPort);
            Assert.Equal(16, settings.TNAKeysSettings.Count);
            // Reading the settings also writes the card type implied by the model name back to
            // tblDevices. The test expects MifareIso for this name.
            Assert.Equal((long)Enums.CardType.MifareIso, DbValue("SELECT CardType FROM tblDevices WHERE Id = 5110"));
            // The job writes a card id byte order of 1 into the terminal's operation mode block.
            // It also records operation 2 as set in tblDeviceOperations.
            Assert.Equal(1, ((BSOPModeConfig)t.Blocks["BSOPModeConfig"]).cardIdByteOrder);
            Assert.Equal(1L, DbValue("SELECT IsSet FROM tblDeviceOperations WHERE DevID = 5110 AND Operation = 2"));

            BioStationSettingList search = new BioStationSettingList { BstIP = Ip, BstPort = Port(5110) };
            // During a search the device is identified by address and port only. The call fills in
            // its id and MAC from the terminal.
            Assert.True(new BioStation().GetSettingsFromDeviceDuringSearch(ref search, ref rc));
            Assert.Equal(5110u, search.BstID);
            Assert.Equal("00:17:FC:00:13:F6", search.BstMAC);
        }

        [Fact]
        public void WriteSettingsWritesTheBlocksAndANewTemplateTypeEmptiesTheTerminal()
        {
            BSSDK.Terminal t = Device(5111);
            DbUser(511101, "Reza", 1);
            List<CommonUserProperties> users = Users(511101);
            ushort rc = 0;
            // A user is enrolled first, so that emptying the terminal after the template type
            // change can be seen.
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5111, ref rc));
            BioStationSettingList settings = new BioStationSettingList { BstID = 5111 };
            // The current settings are read first, so every field not changed below is written
            // back with the terminal's own value.
            Assert.True(new BioStation().GetSettingsFromDevice(ref settings, ref rc));
            settings.BstIP = Ip;
            settings.DisplayConfig_volume = 7;
            settings.TNAKeysSettings[0].KeyLable = "In";
            settings.TNAKeysSettings[0].IsKeyEnabled = true;
            settings.TemplateType = (byte)SupremaEnums.TemplateType.UFS_TEMPLATE_TYPE_ISO;
            Assert.True(new BioStation().WriteSettings(settings, ref rc));
            Assert.Equal(1000, rc);
            Assert.Equal(7, ((BSDisplayConfig)t.Blocks["BSDisplayConfig"]).volume);
            // The first 16 bytes of eventStr hold key 0's label, padded with zero bytes, which are
            // trimmed before comparing.
            Assert.Equal("In", Encoding.ASCII.GetString(((BSTnaEventConfig)t.Blocks["BSTnaEventConfig"]).eventStr, 0, 16).TrimEnd('\0'));
            // Changing the template type to ISO removes all users from the terminal. It also marks
            // operation 16 as set for the device.
            Assert.Empty(t.Users);
            Assert.Equal(1L, DbValue("SELECT IsSet FROM tblDeviceOperations WHERE DevID = 5111 AND Operation = 16"));
            Assert.False(GlobalVariabl.IsSuprema1DevicesBusy);
        }

        // ---- users ----

        [Fact]
        public void EnrollUserToDevice_NewSendsTheUsersHeadersTemplatesAndCard()
        {
            BSSDK.Terminal t = Device(5112);
            DbUser(511201, "Ali", 2, 90001);
            DbUser(511202, "Sara", 1);
            // User 511299 was never put in the database. It gets its own result code, 432, while
            // the other two succeed with 1000, and the call as a whole still returns true.
            List<CommonUserProperties> users = Users(511201, 511202, 511299);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5112, ref rc));
            Assert.Equal(new ushort[] { 1000, 1000, 432 }, users.Select(x => x.ResultCode));
            BSUserHdrEx ali = Header(t, 511201);
            Assert.Equal("Ali", Encoding.UTF8.GetString(ali.name).TrimEnd('\0'));
            Assert.Equal(2, ali.numOfFinger);
            Assert.Equal(90001u, ali.cardID);
            // The database security level 3 is expected to appear in the terminal header as 262.
            Assert.Equal(262, ali.securityLevel);
            // Templates are stored back to back, 768 bytes each. Byte 768 is therefore the first
            // byte of the second finger, which is 511201 % 200 + 1 = 2.
            Assert.Equal(2 * 768, t.Users[511201].Templates.Length);
            Assert.Equal((byte)(511201 % 200 + 1), t.Users[511201].Templates[768]);
        }

        [Fact]
        public void EnrollUserToDeviceSendsTheUsersOneByOne()
        {
            BSSDK.Terminal t = Device(5113);
            DbUser(511301, "Ali", 1);
            DbUser(511302, "Sara", 2);
            List<CommonUserProperties> users = Users(511301, 511302);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice(ref users, 5113, ref rc));
            // Both users reach the terminal. Keys are sorted because the dictionary order is not
            // checked.
            Assert.Equal(new uint[] { 511301, 511302 }, t.Users.Keys.OrderBy(x => x));
            Assert.Equal(2, Header(t, 511302).numOfFinger);
        }

        [Fact]
        public void EnrollMultipleUserToDevice_NewSendsTheUsersInOneBatch()
        {
            BSSDK.Terminal t = Device(5114);
            DbUser(511401, "Ali", 2);
            DbUser(511402, "Sara", 1);
            List<CommonUserProperties> users = Users(511401, 511402);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollMultipleUserToDevice_New(ref users, 5114, ref rc));
            Assert.Equal(1000, rc);
            Assert.Equal(2, Header(t, 511401).numOfFinger);
            // The first byte of the second user's only template is 511402 % 200 = 2. This shows
            // each user got their own templates in the batch.
            Assert.Equal((byte)(511402 % 200), t.Users[511402].Templates[0]);
        }

        [Fact]
        public void GetAllUserBasicInfoListsTheTerminalsUsersAndClearsTheBusyFlag()
        {
            Device(5115);
            DbUser(511501, "Ali", 2, 90002);
            DbUser(511502, "Sara", 1);
            List<CommonUserProperties> users = Users(511501, 511502);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5115, ref rc));
            List<EnrolledUser> enrolled = null;
            Enums.ServerResultCode code = 0;
            // The busy flag is checked right after each list call, because both calls are expected
            // to clear it on the way out.
            Assert.True(new BioStation().GetAllUserBasicInfo(5115, ref enrolled, ref code));
            Assert.False(GlobalVariabl.IsSuprema1DevicesBusy);
            Assert.Equal(new[] { "Ali", "Sara" }, enrolled.Select(x => x.Name));
            Assert.Equal(new byte[] { 2, 1 }, enrolled.Select(x => x.FingerCount));
            // Only Ali was given a card, so the card counts are 1 and 0.
            Assert.Equal(new byte[] { 1, 0 }, enrolled.Select(x => x.CardCount));

            List<EnroledUser2> enrolled2 = null;
            Assert.True(new BioStation().GetAllUserBasicInfos(5115, ref enrolled2, ref code));
            Assert.False(GlobalVariabl.IsSuprema1DevicesBusy);
            Assert.Equal(new ulong[] { 511501, 511502 }, enrolled2.Select(x => x.UserID));
            Assert.All(enrolled2, x => Assert.Equal(5115u, x.DeviceID));
        }

        [Fact]
        public void GetUsersFingerTemplateAndOtherDetailFromDeviceInsertsOverwritesAndMerges()
        {
            BSSDK.Terminal t = Device(5116);
            DbUser(511601, "Ali", 2, 90003);
            List<CommonUserProperties> users = Users(511601);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5116, ref rc));
            // The user is removed from the database but stays on the terminal. The first read
            // below must therefore insert the user fresh.
            new SQLDelete().DeleteUserFromTblUsers(511601, true);
            int h = Handle(5116);
            BioStation station = new BioStation();

            // The two flags before the device id select how the terminal record is combined with
            // the database. With both false, the user is inserted, including fingers, card and the
            // part name "Sales".
            Assert.True(station.GetUsersFingerTemplateAndOtherDetailFromDevice(511601, h, "Sales", false, false, 5116, Enums.UserBioMetricFlag.SUPREMA, Enums.CardType.HIDProx, ref rc));
            Assert.Equal("Ali", DbValue("SELECT Name FROM tblUsers WHERE User_ID = 511601"));
            Assert.Equal(2L, DbValue("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 511601"));
            Assert.Equal(90003L, DbValue("SELECT CardID FROM tblUser_Cards WHERE User_ID = 511601"));
            Assert.Equal("Sales", new SQLSelectt().FindPartNameFromPartID_ToTransferToDevice(Convert.ToInt32(DbValue("SELECT PartID FROM tblUsers WHERE User_ID = 511601"))));

            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "UPDATE tblUsers SET Name = 'Old' WHERE User_ID = 511601").ExecuteNonQuery();
            }
            // With only the second flag set, the existing database record is overwritten. The name
            // changed to "Old" is replaced by the terminal's "Ali".
            Assert.True(station.GetUsersFingerTemplateAndOtherDetailFromDevice(511601, h, "", false, true, 5116, Enums.UserBioMetricFlag.SUPREMA, Enums.CardType.HIDProx, ref rc));
            Assert.Equal("Ali", DbValue("SELECT Name FROM tblUsers WHERE User_ID = 511601"));
            Assert.Equal(2L, DbValue("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 511601"));

            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "UPDATE tblUsers SET Name = 'Kept' WHERE User_ID = 511601; DELETE FROM tblUserFingers WHERE User_ID = 511601").ExecuteNonQuery();
            }
            // With only the first flag set, the database name "Kept" stays. The fingers deleted
            // just before are restored from the terminal.
            Assert.True(station.GetUsersFingerTemplateAndOtherDetailFromDevice(511601, h, "", true, false, 5116, Enums.UserBioMetricFlag.SUPREMA, Enums.CardType.HIDProx, ref rc));
            Assert.Equal("Kept", DbValue("SELECT Name FROM tblUsers WHERE User_ID = 511601"));
            Assert.Equal(2L, DbValue("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 511601"));

            // Setting both flags is rejected with result code 548.
            Assert.False(station.GetUsersFingerTemplateAndOtherDetailFromDevice(511601, h, "", true, true, 5116, Enums.UserBioMetricFlag.SUPREMA, Enums.CardType.HIDProx, ref rc));
            Assert.Equal(548, rc);
            ConnectionManager.CloseConnection(5116, h);
        }

        [Fact]
        public void EnrolUserFromDeviceToDeviceCopiesEachUserAndMarksTheMissingOnes()
        {
            Device(5117);
            BSSDK.Terminal target = Device(5118);
            DbUser(511701, "Ali", 1);
            DbUser(511702, "Sara", 2);
            List<CommonUserProperties> users = Users(511701, 511702);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5117, ref rc));
            // User 511799 is not on the source terminal. The copy still returns true, and only
            // that entry is marked FailtoReadFromSourceDevice.
            List<EnrolledUser> copy = new List<EnrolledUser> { new EnrolledUser { ID = 511701 }, new EnrolledUser { ID = 511702 }, new EnrolledUser { ID = 511799 } };
            Enums.ServerResultCode code = 0;
            Assert.True(new BioStation().EnrolUserFromDeviceToDevice(GlobalVariabl.DeviceList.Find(x => x.Id == 5117), GlobalVariabl.DeviceList.Find(x => x.Id == 5118), ref copy, ref code));
            Assert.Equal(new[] { Enums.ServerResultCode.Ok, Enums.ServerResultCode.Ok, Enums.ServerResultCode.FailtoReadFromSourceDevice }, copy.Select(x => x.ResultCode));
            Assert.Equal(2, Header(target, 511702).numOfFinger);
        }

        [Fact]
        public void ChangeUserStatusInDeviceDisablesAndEnablesTheUsers()
        {
            BSSDK.Terminal t = Device(5119);
            DbUser(511901, "Ali", 1);
            List<CommonUserProperties> users = Users(511901);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5119, ref rc));
            Assert.True(new BioStation().ChangeUserStatusInDevice(5119, new List<ulong> { 511901 }, false, ref rc));
            Assert.Equal(1, Header(t, 511901).disabled);
            // Disabling only sets the header flag. The user's single template stays on the
            // terminal.
            Assert.Equal(768, t.Users[511901].Templates.Length);
            Assert.True(new BioStation().ChangeUserStatusInDevice(5119, new List<ulong> { 511901 }, true, ref rc));
            Assert.Equal(0, Header(t, 511901).disabled);
            Assert.False(new BioStation().ChangeUserStatusInDevice(5119, new List<ulong> { 511999 }, true, ref rc));
            // A user that is not on the terminal fails the whole call with result code 446.
            Assert.Equal(446, rc);
        }

        [Fact]
        public void DeleteMultiUsersRemovesTheUsersFromTheTerminal()
        {
            BSSDK.Terminal t = Device(5120);
            DbUser(512001, "Ali", 1);
            DbUser(512002, "Sara", 1);
            List<CommonUserProperties> users = Users(512001, 512002);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5120, ref rc));
            Enums.ServerResultCode code = 0;
            Assert.True(new BioStarSDKCommonMethods().DeleteMultiUsers(5120, new List<ulong> { 512001 }, ref code));
            Assert.Equal(new uint[] { 512002 }, t.Users.Keys);
            // Deleting a user already gone fails with SupremaUnableToDeleteMultipleUsers.
            Assert.False(new BioStarSDKCommonMethods().DeleteMultiUsers(5120, new List<ulong> { 512001 }, ref code));
            Assert.Equal(Enums.ServerResultCode.SupremaUnableToDeleteMultipleUsers, code);
        }

        [Fact]
        public void SetUserPrivateInfoStoresTheGreetingOfAUserOnTheTerminal()
        {
            BSSDK.Terminal t = Device(5121);
            DbUser(512101, "Ali", 1);
            List<CommonUserProperties> users = Users(512101);
            ushort rc = 0;
            Assert.True(new BioStation().EnrollUserToDevice_New(ref users, 5121, ref rc));
            int h = Handle(5121);
            // The greeting is the fourth argument and the count per day the seventh. The test
            // expects 3 in countPerDay.
            Assert.True(new BioStation().SetUserPrivateInfo(h, 512101, "", "Welcome", 1, 5, 3, new byte[] { 1, 2 }, 0));
            BSPrivateInfo info = (BSPrivateInfo)t.Users[512101].PrivateInfo;
            Assert.Equal("Welcome", Encoding.UTF8.GetString(info.greetingMsg).TrimEnd('\0'));
            Assert.Equal(3u, info.countPerDay);
            // Setting private info fails for a user that is not on the terminal.
            Assert.False(new BioStation().SetUserPrivateInfo(h, 512199, "", "Welcome", 1, 5, 3, null, 0));
            ConnectionManager.CloseConnection(5121, h);
        }

        [Fact]
        public void ReadLiveCardReadsTheCardOnTheReader()
        {
            BSSDK.Terminal t = Device(5122);
            uint card = 0;
            int custom = 0;
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().ReadLiveCard(5122, ref card, ref custom, ref rc));
            Assert.Equal(7001u, card);
            // These values are the reader card and custom id that Device gives every terminal.
            Assert.Equal(2, custom);
            // A reader card of 0 means no card on the reader, and ReadLiveCard then reports
            // ErrorInReadCardIDFromDevice.
            t.ReaderCard = 0;
            Assert.False(new BioStarSDKCommonMethods().ReadLiveCard(5122, ref card, ref custom, ref rc));
            Assert.Equal(Convert.ToUInt16(Enums.LHServerAndClientErrors.ErrorInReadCardIDFromDevice), rc);
        }

        // ---- device commands ----

        [Fact]
        public void ResetDeviceRestartsTheTerminal()
        {
            BSSDK.Terminal t = Device(5123);
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().ResetDevice(5123, ref rc));
            Assert.Equal(1, t.Resets);
        }

        [Fact]
        public void GetDeviceLogCountAndDeleteAlllogsCountAndEmptyTheLog()
        {
            BSSDK.Terminal t = Device(5124, logs: new[] { Log(55, 1, "2026-06-02 08:00:00"), Log(55, 2, "2026-06-02 08:10:00") });
            int count = 0;
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().GetDeviceLogCount(5124, ref count, ref rc));
            Assert.Equal(2, count);
            Assert.True(new BioStarSDKCommonMethods().DeleteAlllogs(5124, ref count, ref rc));
            // DeleteAlllogs reports how many logs were there before it emptied the terminal's log.
            Assert.Equal(2, count);
            Assert.Empty(t.Logs);
        }

        [Fact]
        public void FactoryDefaultRestoresTheSettings()
        {
            BSSDK.Terminal t = Device(5125);
            BioStationSettingList settings = new BioStationSettingList { BstID = 5125 };
            ushort rc = 0;
            // Reading the settings first fills the terminal's blocks, so the empty blocks after
            // the factory default show the reset.
            Assert.True(new BioStation().GetSettingsFromDevice(ref settings, ref rc));
            Assert.NotEmpty(t.Blocks);
            Assert.True(new BioStarSDKCommonMethods().FactoryDefault(5125, 0, ref rc));
            Assert.Equal(Convert.ToUInt16(Enums.LHServerAndClientErrors.OperationSuccessfullyDone), rc);
            Assert.Empty(t.Blocks);
        }

        [Fact]
        public void RelayControlExSwitchesARelay()
        {
            BSSDK.Terminal t = Device(5126);
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().RelayControlEx(5126, 0, 1, true, ref rc));
            // The terminal records relay state under the two relay arguments joined by a colon.
            // Relay 9 is refused with cannotControlSuprenRelay.
            Assert.True(t.Relays["0:1"]);
            Assert.False(new BioStarSDKCommonMethods().RelayControlEx(5126, 0, 9, true, ref rc));
            Assert.Equal(Convert.ToUInt16(Enums.LHServerAndClientErrors.cannotControlSuprenRelay), rc);
        }

        [Fact]
        public void SendNoticeToSupremaDeviceLeavesTheCallersNotice()
        {
            BSSDK.Terminal t = Device(5127);
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().SendNoticeToSupremaDevice(5127, "Meeting at 10", false, ref rc));
            // The notice text reaches the terminal unchanged.
            Assert.Equal("Meeting at 10", t.Notice);
        }

        [Fact]
        public void SendBackGroundAndSendBackGround_SlideSendThePictures()
        {
            BSSDK.Terminal t = Device(5128);
            string picture = Path.Combine(Server.Folder, "background.png");
            // Only the file's bytes matter to the terminal, so three bytes are enough to compare.
            File.WriteAllBytes(picture, new byte[] { 9, 8, 7 });
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().SendBackGround(5128, 1, picture, ref rc));
            Assert.Equal(new byte[] { 9, 8, 7 }, t.Backgrounds[1]);
            Assert.True(new BioStarSDKCommonMethods().SendBackGround_Slide(5128, 2, picture, 3, ref rc));
            Assert.Equal(new byte[] { 9, 8, 7 }, t.Slides[2]);
            // A file that does not exist fails with cannotsendNewImageToDevice.
            Assert.False(new BioStarSDKCommonMethods().SendBackGround(5128, 1, picture + ".missing", ref rc));
            Assert.Equal(Convert.ToUInt16(Enums.LHServerAndClientErrors.cannotsendNewImageToDevice), rc);
        }

        [Fact]
        public void UpgradeFirmWareLoadsTheFileByDeviceIdOrByAddress()
        {
            BSSDK.Terminal t = Device(5129);
            string firmware = Path.Combine(Server.Folder, "firmware.bin");
            File.WriteAllBytes(firmware, new byte[] { 1, 2, 3 });
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().UpgradeFirmWare(5129, firmware, ref rc));
            Assert.Equal(new byte[] { 1, 2, 3 }, t.Firmware);
            t.Firmware = null;
            // With device id 0, the overload taking an address and port reaches the same terminal.
            Assert.True(new BioStarSDKCommonMethods().UpgradeFirmWare(0, firmware, Ip, Port(5129), ref rc));
            Assert.Equal(new byte[] { 1, 2, 3 }, t.Firmware);
            Assert.False(new BioStarSDKCommonMethods().UpgradeFirmWare(5129, firmware + ".missing", ref rc));
            Assert.Equal(Convert.ToUInt16(Enums.LHServerAndClientErrors.cantUpgradeFirmwareVersion), rc);
        }

        [Fact]
        public void ShowMessageOndeviceShowsTheShapedMessageReversedOnRequest()
        {
            BSSDK.Terminal t = Device(5130);
            ushort rc = 0;
            Assert.True(new BioStation().ShowMessageOndevice(5130, 5, "سلام", false, ref rc));
            // Without reversal, the text is expected on the terminal as the letters' joined
            // presentation forms in their original order.
            Assert.Equal("\uFEB3\uFEE0\uFE8E\uFEE1", t.DisplayedInfo);
            Assert.True(new BioStation().ShowMessageOndevice(5130, 5, "abc", true, ref rc));
            // With the reverse flag set, the characters are shown in reverse order, so "abc"
            // becomes "cba".
            Assert.Equal("cba", t.DisplayedInfo);
            Assert.Equal((ushort)Enums.ServerResultCode.RecordShowedToDeviceSucc, rc);
        }

        // ---- pictures ----

        [Fact]
        public void ConvertTemplateFileToPictureSavesABitmapOfTheTemplate()
        {
            Server.Start();
            string path = Path.Combine(Server.Folder, "template.bmp");
            byte[] template = new byte[768];
            template[0] = 30;
            // The first template byte decides whether a picture can be made. With 30 a bitmap file
            // is written, and the file's first two bytes are the "BM" signature. With 70 the call
            // fails.
            Assert.True(new BioStarSDKCommonMethods().ConvertTemplateFileToPicture(template, false, path));
            Assert.Equal("BM", Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 2));
            template[0] = 70;
            Assert.False(new BioStarSDKCommonMethods().ConvertTemplateFileToPicture(template, false, path));
        }

        [Fact]
        public void ConvertFaceTemplateToImageSavesTheStillCutTurned()
        {
            DbUser(513101, "Ali", 0);
            byte[] jpeg;
            // A 20×10 picture saved as JPEG becomes the user's still cut for face 1.
            using (Bitmap face = new Bitmap(20, 10))
            using (MemoryStream stream = new MemoryStream())
            {
                face.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            Assert.True(new SQLInsertt().InsertIntoTblUserFace_StillCut(513101, 1, jpeg, jpeg.Length));
            ushort rc = 0;
            Assert.True(new BioStarSDKCommonMethods().ConvertFaceTemplateToImage(513101, 1, ref rc));
            using (Image saved = Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + @"\UserImage\GetFromFaceTemplate.jpg"))
            {
                // The saved image is 10 wide and 20 high, so the still cut was turned a quarter
                // turn.
                Assert.Equal(10, saved.Width);
                Assert.Equal(20, saved.Height);
            }
            // Face index 0 fails with faceNotDefined. A user with no stored still cut fails with
            // SupremaFaceTemplateLengthIsZero.
            Assert.False(new BioStarSDKCommonMethods().ConvertFaceTemplateToImage(513101, 0, ref rc));
            Assert.Equal(Convert.ToUInt16(Enums.LHServerAndClientErrors.faceNotDefined), rc);
            DbUser(513102, "Sara", 0);
            Assert.False(new BioStarSDKCommonMethods().ConvertFaceTemplateToImage(513102, 1, ref rc));
            Assert.Equal(Convert.ToUInt16(Enums.LHServerAndClientErrors.SupremaFaceTemplateLengthIsZero), rc);
        }

        // ---- BioEntry ----

        [Fact]
        public void BioEntryGetSettingsFromDeviceReadsTheClockAndTheConfig()
        {
            // A BioEntry row with SDK type 10 and a BioEntry product name, so the BioEntry class
            // finds a matching terminal.
            Device(5132, Enums.DeviceType.BioEntry, 10, "BioEntry Plus");
            BEPsettings settings = new BEPsettings { BEP_IP = Ip, BEP_Port = Port(5132) };
            ushort rc = 0;
            // The terminal is found by address and port. The call fills in its id, MAC, subnet and
            // clock, and the clock is expected within a minute of now.
            Assert.True(new BioEntry().GetSettingsFromDevice(ref settings, ref rc));
            Assert.Equal((ushort)Enums.SupremaReturn.Successfull, rc);
            Assert.Equal(5132u, settings.BEP_ID);
            Assert.Equal("00:17:FC:00:14:0C", settings.BEP_Mac);
            Assert.Equal(Port(5132), settings.BEP_Port);
            Assert.Equal("255.255.255.0", settings.BEP_SubnetMask);
            Assert.InRange(settings.BEP_DateTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            settings.BEP_IP = "127.0.0.2";
            // Another address on the loopback network has no terminal, so the call fails and sets
            // rc to Fail.
            Assert.False(new BioEntry().GetSettingsFromDevice(ref settings, ref rc));
            Assert.Equal((ushort)Enums.SupremaReturn.Fail, rc);
        }

        [Fact]
        public void BioEntryReadConfigAndReadUdpConfigReadTheTerminalsConfig()
        {
            Device(5133, Enums.DeviceType.BioEntry, 10, "BioEntry Plus");
            int h = Handle(5133);
            BEPsettings settings = new BEPsettings();
            // ReadConfig works on a handle the caller opened and reads the terminal's port back.
            Assert.True(new BioEntry().ReadConfig(h, ref settings));
            Assert.Equal(Port(5133), settings.BEP_Port);
            ConnectionManager.CloseConnection(5133, h);

            int udp = -1;
            // A direct SDK call opens the internal UDP socket. A return of 0 must hold before the
            // UDP read is tried.
            Assert.Equal(0, BSSDK.BS_OpenInternalUDP(ref udp));
            BEPsettings found = new BEPsettings { BEP_ID = 5133, DevAddress = 0x0100007F };
            // The UDP read matches the terminal by BEP_ID, so id 5133 succeeds and 5134, with no
            // terminal, fails.
            Assert.True(new BioEntry().ReadUdpConfig(udp, ref found));
            Assert.Equal("127.0.0.1", found.BEP_gateway);
            found.BEP_ID = 5134;
            Assert.False(new BioEntry().ReadUdpConfig(udp, ref found));
            BSSDK.BS_CloseInternalUDP(ref udp);
        }

        // ---- header to common ----

        static BSUserHdrEx NewHeader(uint id, string name)
        {
            // The header's sizes follow the terminal layout: a 33-byte name and department, a
            // 17-byte password and five finger checksums. The admin, auth and security values are
            // device-side codes that the conversion must translate.
            BSUserHdrEx header = new BSUserHdrEx
            {
                ID = id, name = new byte[33], department = new byte[33], password = new byte[17], checksum = new ushort[] { 11, 12, 0, 0, 0 },
                numOfFinger = 2, adminLevel = 240, authMode = 1020, duressMask = 4, cardID = 4242, customID = 3, securityLevel = 263, expireDateTime = 99
            };
            Encoding.UTF8.GetBytes(name).CopyTo(header.name, 0);
            Encoding.UTF8.GetBytes("1234").CopyTo(header.password, 0);
            return header;
        }

        [Fact]
        public void ValidateBioStationUserHDRToCommonConvertsTheHeader()
        {
            Server.Start();
            CommonUserProperties common = new CommonUserProperties();
            Assert.True(new BioStation().ValidateBioStationUserHDRToCommon(NewHeader(513401, "Nima"), Enums.UserBioMetricFlag.AnsiFinger, Enums.CardType.HIDProx, ref common));
            Assert.Equal(513401ul, common.UserID);
            Assert.Equal("Nima", common.name);
            // The expected translations are admin level 240 to 1, auth mode 1020 to 19 and
            // security level 263 to 4.
            Assert.Equal(1, common.adminLevel);
            Assert.Equal(19u, common.authMode);
            Assert.Equal(4, common.securityLevel);
            // Duress mask 4 is bit 2, so the ten-entry array has a 1 at index 2.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 0, 0, 0, 0, 0, 0 }, common.DuressMask);
            // The five header checksums are copied and padded with zeros to ten entries.
            Assert.Equal(new ushort[] { 11, 12, 0, 0, 0, 0, 0, 0, 0, 0 }, common.FingerCheckSum);
            // The plain header password is stored AES-encrypted in the common record.
            Assert.Equal("1234", new EncryptionLayer.Encryption().AES_Decrypt(common.password));
            UserBiometricData.Card card = Assert.Single(common.cards);
            Assert.Equal(4242ul, card.CardID);
            Assert.Equal(3u, card.Card_CustomID);
            // User 513401 is never inserted in the database, so the status stays 0.
            Assert.Equal(0, common.StatusInDataBase);
        }

        [Fact]
        public void ValidateBioStationUserHDRToCommonMarksWhatDiffersFromTheDatabase()
        {
            DbUser(513501, "Nima", 1);
            CommonUserProperties common = new CommonUserProperties();
            Assert.True(new BioStation().ValidateBioStationUserHDRToCommon(NewHeader(513501, "Other"), Enums.UserBioMetricFlag.AnsiFinger, Enums.CardType.HIDProx, ref common));
            // The database user has one finger and the name "Nima". The header has two fingers and
            // the name "Other", so the record is marked as differing, with status 3. Admin level
            // 240 converts to the stored 1, so that field is not flagged.
            Assert.Equal(3, common.StatusInDataBase);
            Assert.True(common.StatusInDataBaseDetail.NameIsDiff);
            Assert.True(common.StatusInDataBaseDetail.NumOfFingersIsDiff);
            Assert.False(common.StatusInDataBaseDetail.AdminLevelIsDiff);
        }
    }
}
