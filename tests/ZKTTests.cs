/*
 * Exercises the ZK terminal jobs end to end against per-test in-memory terminals and a SQLite
 * database. Most tests first call Device to write a tblDevices row and reload
 * GlobalVariabl.DeviceList. They then seed users on one side, either in the database through
 * DbUser or on the terminal through TerminalUser and Punch. Next they run a job, either through
 * Server.Run with a space-separated command line parsed as JSON, or by calling ZKTWrapper or Api
 * directly. Finally they read the other side back through TerminalUsers, DbRow and DbBiometrics.
 * Each test uses its own device id, so the tests share the database and server but no terminal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using DAL;
using Microsoft.Data.Sqlite;
using Xunit;
using ZKTDevice;
using ZKTrapper;
using ZKTrapper.Model;

namespace AccessControl.Tests
{
    /// <summary>
    /// The ZK terminal jobs (011 ZKTWrapper, 012 Api) on the zkemkeeper stand-in: each test has its own device row
    /// (Id 41xx, 127.0.0.1, port 14000 + Id) and so its own in-memory terminal.
    /// </summary>
    public class ZKTTests
    {
        /// <summary>
        /// Every command answer is a JSON object, so tests read fields such as "return",
        /// "ResultCode" and job-specific lists from its root element.
        /// </summary>
        static JsonElement Run(string command)
        {
            return JsonDocument.Parse(Server.Run(command)).RootElement;
        }

        /// <summary>
        /// Server.Start runs first so the server and database exist before the insert; a second
        /// start on later tests is left to Server.
        /// </summary>
        static uint Device(uint id, int commKey = 0)
        {
            Server.Start();
            using (SqliteConnection con = DataBase.Open())
            {
                // INSERT OR REPLACE lets a test rerun with the same id without a key clash. Every
                // device gets the loopback address, the port from Port, the same template and card
                // type, and commKey as its connection password.
                DataBase.Command(con, "INSERT OR REPLACE INTO tblDevices (Id, Ip, Port, TemplateType, CardType, ConnectionPassword) VALUES (@p0, '127.0.0.1', @p1, @p2, @p3, @p4)",
                    id, 14000 + id, Enums.UserBioMetricFlag.DEVICE_ZKT_TYPE_9_2, Enums.CardType.ZKTWeigan26Bits, commKey).ExecuteNonQuery();
            }
            // The list is reloaded after the insert so it holds the new row; the GetUserInfos test
            // finds its device in this list by Id.
            GlobalVariabl.DeviceList = SQLSelectt.GetAllDevicesFromTblDevices();
            return id;
        }

        /// <summary>
        /// The port is derived from the device id so each terminal listens on its own port, for
        /// example id 4101 gives 18101.
        /// </summary>
        static int Port(uint id)
        {
            return (int)(14000 + id);
        }

        // A user of the database with an encrypted PIN, a card (0: none) and finger templates; a face when face != null.
        static void DbUser(ulong userId, string name, byte adminLevel, string pin, ulong card, string face, params string[] fingers)
        {
            // Ids and card numbers are cast to long because SQLite integers are signed 64-bit. The
            // PIN is stored AES-encrypted, which is why tests decrypt password_string before
            // comparing it.
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "INSERT INTO tblUsers (User_ID, Name, AdminLevel, password_string) VALUES (@p0, @p1, @p2, @p3)",
                    (long)userId, name, adminLevel, new EncryptionLayer.Encryption().AES_Encrypt(pin)).ExecuteNonQuery();
                // A card of 0 writes no tblUser_Cards row, so such a user has an empty card list
                // in DbBiometrics.
                if (card > 0)
                {
                    DataBase.Command(con, "INSERT INTO tblUser_Cards (User_ID, CardID, CardType, Brand, IsActive, Periority) VALUES (@p0, @p1, @p2, @p3, 1, 1)",
                        (long)userId, (long)card, Enums.CardType.ZKTWeigan26Bits, Enums.DeviceBrandFlag.DEVICE_ZKT).ExecuteNonQuery();
                }
                // Finger i is stored with FingerIndex i and Kind 0, and its template is the ASCII
                // bytes of the given string, so tests decode with ASCII to compare.
                for (int i = 0; i < fingers.Length; i++)
                {
                    DataBase.Command(con, "INSERT INTO tblUserFingers (User_ID, FingerIndex, Template, TemplateType, Kind) VALUES (@p0, @p1, @p2, 64, 0)",
                        (long)userId, i, Encoding.ASCII.GetBytes(fingers[i])).ExecuteNonQuery();
                }
                // The face shares tblUserFingers with the fingers and is told apart only by
                // FingerIndex 50 and Kind 50.
                if (face != null)
                {
                    DataBase.Command(con, "INSERT INTO tblUserFingers (User_ID, FingerIndex, Template, TemplateType, Kind) VALUES (@p0, 50, @p1, 64, 50)",
                        (long)userId, Encoding.ASCII.GetBytes(face)).ExecuteNonQuery();
                }
            }
        }

        // A user enrolled at the terminal itself (card "" for none).
        static void TerminalUser(uint id, string enrollNumber, string name, string pin, int privilege, string card, string finger, string face)
        {
            zkemkeeper.CZKEMClass device = new zkemkeeper.CZKEMClass();
            // The machine number passed to each call is the device id, matching what the device
            // row and Api calls use.
            Assert.True(device.Connect_Net("127.0.0.1", Port(id)));
            // The card number is set before SSR_SetUserInfo so it goes in with that user write; an
            // empty string means no card.
            device.SetStrCardNumber(card);
            Assert.True(device.SSR_SetUserInfo((int)id, enrollNumber, name, pin, privilege, true));
            if (finger != null)
            {
                // The finger goes in at index 0 with flag 1; a null finger or face skips that
                // step.
                device.SetUserTmpExStr((int)id, enrollNumber, 0, 1, finger);
            }
            if (face != null)
            {
                // The face is written at index 50 with the string length as its size.
                device.SetUserFaceStr((int)id, enrollNumber, 50, face, face.Length);
            }
            device.Disconnect();
        }

        static List<UserInfo> TerminalUsers(uint id)
        {
            List<UserInfo> users = new List<UserInfo>();
            string message = "";
            Exception ex;
            Api api = new Api();
            // Listing takes two calls: GetUserInfos fills the user list, then GetAllUserDetail is
            // given those ids to add cards, fingers and faces to the same list. Both calls use
            // comm key 0, and the assert shows the returned message on failure.
            Assert.True(api.GetUserInfos((int)id, "127.0.0.1", Port(id), 0, ref users, out ex, ref message), message);
            List<ulong> ids = users.Select(u => u.UserID).ToList();
            Assert.True(api.GetAllUserDetail((int)id, "127.0.0.1", Port(id), 0, ids, ref users, out ex, ref message), message);
            return users;
        }

        static DataTable DbRow(ulong userId)
        {
            DataTable dt = new DataTable();
            // Returns the tblUsers row of one user; tests read Name, AdminLevel, password_string
            // and PartID from Rows[0].
            Assert.True(new SQLSelectt().GetUserPropertiesFromTblUsers(userId, ref dt));
            return dt;
        }

        static UserBiometricData DbBiometrics(ulong userId)
        {
            UserBiometricData data = new UserBiometricData();
            // Loads the cards, ZKT fingers and faces stored for one user, passing 65 as the second
            // argument.
            Assert.True(new SQLSelectt().GetBioMetricDataOfOneUserFromDB(userId, 65, ref data));
            return data;
        }

        // ---- one test per job ----

        [Fact]
        public void SearchDeviceTCPReadsTheTerminal()
        {
            // No device row is written first: SearchDeviceTCP takes the address, machine number
            // 4101, port and comm key 0 directly on the command line.
            JsonElement r = Run("ZKTWrapper SearchDeviceTCP 127.0.0.1 4101 " + Port(4101) + " 0");
            Assert.True(r.GetProperty("return").GetBoolean());
            Assert.Equal(1000, r.GetProperty("ResultCode").GetInt32());
            JsonElement found = r.GetProperty("AllDeviceList")[0];
            Assert.Equal(4101u, found.GetProperty("DevID").GetUInt32());
            Assert.Equal("127.0.0.1", found.GetProperty("DevIP").GetString());
        }

        [Fact]
        public void SettingsWrittenAreReadBack()
        {
            uint id = Device(4102);
            // The settings go as one JSON argument, so the object must contain no spaces that
            // would split the command line.
            JsonElement set = Run("ZKTWrapper SetDeviceSettings " + id
                + " {\"DevID\":" + id + ",\"language\":\"Persian\",\"MenuTimeout\":30,\"idleTimeToSleep\":5,\"maxAdminCount\":8}");
            Assert.Equal(1000, set.GetProperty("ResultCode").GetInt32());
            JsonElement settings = Run("ZKTWrapper GetDeviceSettings " + id).GetProperty("settings");
            Assert.Equal("Persian", settings.GetProperty("language").GetString());
            Assert.Equal(30, settings.GetProperty("MenuTimeout").GetInt32());
            Assert.Equal(5, settings.GetProperty("idleTimeToSleep").GetInt32());
            Assert.Equal(8, settings.GetProperty("maxAdminCount").GetInt32());
        }

        [Fact]
        public void DateTimeIsSetAndReadWithBothOverloads()
        {
            uint id = Device(4103);
            // The clock keeps running after the set, so the read value is only bounded to five
            // seconds after the set time.
            Assert.Equal(1000, Run("ZKTWrapper SetDeviceDateTime " + id + " 2024-06-01T12:00:00").GetProperty("ResultCode").GetInt32());
            DateTime read = Run("ZKTWrapper GetDeviceDateTime " + id).GetProperty("deviceDateTime").GetDateTime();
            Assert.InRange(read, new DateTime(2024, 6, 1, 12, 0, 0), new DateTime(2024, 6, 1, 12, 0, 5));

            // The four-argument form also sets daylight saving and the date format.
            Assert.Equal(1000, Run("ZKTWrapper SetDeviceDateTime " + id + " true Format3 2025-03-01T10:00:00").GetProperty("ResultCode").GetInt32());
            // The read passes false and Format1, yet the answer still reports true and Format3.
            // This shows the answer carries the terminal's stored values, not the arguments.
            JsonElement r = Run("ZKTWrapper GetDeviceDateTime " + id + " false Format1");
            Assert.True(r.GetProperty("ActivateDayightSaving").GetBoolean());
            Assert.Equal("Format3", r.GetProperty("dateFormat").GetString());
            Assert.InRange(r.GetProperty("deviceDateTime").GetDateTime(), new DateTime(2025, 3, 1, 10, 0, 0), new DateTime(2025, 3, 1, 10, 0, 5));
        }

        [Fact]
        public void RestartDevice()
        {
            uint id = Device(4104);
            Assert.Equal(1000, Run("ZKTWrapper RestartDevice " + id).GetProperty("ResultCode").GetInt32());
        }

        [Fact]
        public void PlaySound()
        {
            uint id = Device(4105);
            Assert.Equal(1000, Run("ZKTWrapper PlaySound " + id + " 3").GetProperty("ResultCode").GetInt32());
        }

        [Fact]
        public void PowerOffDeviceKeepsTheTerminalOffUntilPowerOn()
        {
            uint id = Device(4106);
            // After power-off the terminal stays off, so the next job gets code 348 instead of
            // 1000 until the "Api PowerOn" command turns it back on.
            Assert.Equal(1000, Run("ZKTWrapper PowerOffDevice " + id).GetProperty("ResultCode").GetInt32());
            Assert.Equal(348, Run("ZKTWrapper GetDeviceDateTime " + id).GetProperty("ResultCode").GetInt32());
            Run("Api PowerOn");
            Assert.Equal(1000, Run("ZKTWrapper GetDeviceDateTime " + id).GetProperty("ResultCode").GetInt32());
        }

        [Fact]
        public void ClearAdminsLeavesNoAdministrator()
        {
            uint id = Device(4107);
            // Both users get privilege 1, so ClearAdmins has two administrators to demote.
            TerminalUser(id, "1", "Admin", "", 1, "", null, null);
            TerminalUser(id, "2", "Boss", "", 1, "", null, null);
            Assert.Equal(1000, Run("ZKTWrapper ClearAdmins " + id).GetProperty("ResultCode").GetInt32());
            Assert.All(TerminalUsers(id), u => Assert.Equal(0, u.Privilage));
        }

        [Fact]
        public void DeleteAllLogsEmptiesTheLog()
        {
            uint id = Device(4108);
            // Punch writes a log straight into the terminal at the given address and port, with
            // user id, time and two further fields.
            zkemkeeper.CZKEMClass.Punch("127.0.0.1", Port(id), "1", DateTime.Today.AddHours(8), 1, 0);
            zkemkeeper.CZKEMClass.Punch("127.0.0.1", Port(id), "2", DateTime.Today.AddHours(9), 1, 0);
            Assert.Equal(1000, Run("ZKTWrapper DeleteAllLogs " + id).GetProperty("ResultCode").GetInt32());
            // A period from 2000 to 2100 with an empty user list and All covers both punches, so
            // an empty result shows they were deleted.
            Assert.Equal(0, Run("ZKTWrapper RecoverLogs " + id + " 2000-01-01T00:00:00 2100-01-01T00:00:00 [] All").GetProperty("logs").GetArrayLength());
        }

        [Fact]
        public void GetRealTimeLogGivesTheNewLogsOnce()
        {
            uint id = Device(4109);
            // The punches go in out of time order, user 7 at 09:00 before user 5 at 08:00, and the
            // answer lists 5 then 7.
            zkemkeeper.CZKEMClass.Punch("127.0.0.1", Port(id), "7", DateTime.Today.AddHours(9), 1, 1);
            zkemkeeper.CZKEMClass.Punch("127.0.0.1", Port(id), "5", DateTime.Today.AddHours(8), 15, 0);
            JsonElement r = Run("ZKTWrapper GetRealTimeLog " + id);
            Assert.Equal(1000, r.GetProperty("ResultCode").GetInt32());
            Assert.Equal(new ulong[] { 5, 7 }, r.GetProperty("logs").EnumerateArray().Select(l => l.GetProperty("UserID").GetUInt64()));
            // A second call right away returns no logs, so each log is handed out by
            // GetRealTimeLog only once.
            Assert.Equal(0, Run("ZKTWrapper GetRealTimeLog " + id).GetProperty("logs").GetArrayLength());
        }

        [Fact]
        public void RecoverLogsGivesThePeriod()
        {
            uint id = Device(4110);
            // The 23:00 log on 31 May falls just before the period starting 1 June 00:00, so only
            // users 2 and 3 come back.
            zkemkeeper.CZKEMClass.Punch("127.0.0.1", Port(id), "1", new DateTime(2024, 5, 31, 23, 0, 0), 1, 0);
            zkemkeeper.CZKEMClass.Punch("127.0.0.1", Port(id), "2", new DateTime(2024, 6, 1, 8, 0, 0), 1, 0);
            zkemkeeper.CZKEMClass.Punch("127.0.0.1", Port(id), "3", new DateTime(2024, 6, 2, 8, 0, 0), 1, 1);
            JsonElement r = Run("ZKTWrapper RecoverLogs " + id + " 2024-06-01T00:00:00 2024-06-30T00:00:00 [] All");
            Assert.Equal(1000, r.GetProperty("ResultCode").GetInt32());
            Assert.Equal(new ulong[] { 2, 3 }, r.GetProperty("logs").EnumerateArray().Select(l => l.GetProperty("UserID").GetUInt64()));
        }

        [Fact]
        public void ReadUsbMemoryReadsTheLogFileOfThePeriod()
        {
            string file = Path.Combine(Server.Folder, "zkt-usb.txt");
            // Each line holds the user id, a Shamsi date and time, the device id and one more
            // field, separated by tabs. The third line's date is earlier than the first two, and
            // the first two fall on 1 June 2024, so the third is outside the period.
            File.WriteAllText(file, "1\t1403-03-12 08:30:00\t3\t0\n2\t1403-03-12 17:45:10\t3\t1\n3\t1403-03-01 09:00:00\t3\t0\n");
            List<RecoveryLog> logs = new List<RecoveryLog>();
            string message = "";
            Exception ex;
            ushort code = 0;
            // The user filter is null here, and the period is 1 June to 2 June 2024.
            Assert.True(new ZKTWrapper().ReadUsbMemory(file, new DateTime(2024, 6, 1), new DateTime(2024, 6, 2), null, ref logs, ref message, out ex, ref code));
            Assert.Equal(new ulong[] { 1, 2 }, logs.Select(l => l.UserID));
            // The Shamsi date from the file is converted to 1 June 2024 08:30; LogDateShamsi keeps
            // it with slashes instead of dashes.
            Assert.Equal(new DateTime(2024, 6, 1, 8, 30, 0), logs[0].LogDateMiladi);
            Assert.Equal("1403/03/12 08:30:00", logs[0].LogDateShamsi);
            Assert.Equal(3u, logs[1].DevID);
        }

        [Fact]
        public void EnrollUserToDeviceWritesUsersFingersFaceCardAndPin()
        {
            uint id = Device(4111);
            // Ali has an admin level, PIN, card, face and two fingers; Sara has only one finger;
            // 411199 is never written to the database.
            DbUser(411101, "Ali", 1, "1234", 5551, "FACE-ALI", "FINGER-ALI-0", "FINGER-ALI-1");
            DbUser(411102, "Sara", 0, "", 0, null, "FINGER-SARA");
            List<CommonUserProperties> list = new List<CommonUserProperties>
            {
                new CommonUserProperties { UserID = 411101 },
                new CommonUserProperties { UserID = 411102 },
                new CommonUserProperties { UserID = 411199 }
            };
            ushort code = 0;
            // The call returns true and overall code 207 even though one of the three users could
            // not be sent.
            Assert.True(new ZKTWrapper().EnrollUserToDevice(id, ref list, ref code));
            Assert.Equal(207, code);
            // Results are set per user in list order; the missing user gets
            // User_Not_Found_In_Server while the others get 1000.
            Assert.Equal(new ushort[] { 1000, 1000, (ushort)Enums.ServerResultCode.User_Not_Found_In_Server }, list.Select(u => u.ResultCode));
            Assert.Equal(2, list[0].SuccessTransferedFingerCount);

            List<UserInfo> users = TerminalUsers(id);
            UserInfo ali = users.Single(u => u.UserID == 411101);
            // The tuple checks name, decrypted PIN, privilege, finger count and face count in one
            // assert.
            Assert.Equal(("Ali", "1234", (ushort)1, 2, 1), (ali.UserName, ali.pin, ali.Privilage, ali.FingerCount, ali.FaceCount));
            Assert.Equal(new ulong[] { 5551 }, ali.Cards);
            Assert.Equal("FINGER-ALI-1", Encoding.ASCII.GetString(ali.Fingers[1].FingerTemplate));
            Assert.Equal("FACE-ALI", Encoding.ASCII.GetString(ali.Faces[0].FaceTemplate));
            // Sara had no card row, so she reaches the terminal with no card.
            Assert.Equal(0, users.Single(u => u.UserID == 411102).CardCount);
        }

        [Fact]
        public void GetUsersAndOtherDetailsFromDeviceBringsNewUsersIntoTheDatabase()
        {
            uint id = Device(4112);
            // Reza has PIN, admin privilege, card, finger and face; Mina has only a finger, so the
            // import must also cope with missing parts.
            TerminalUser(id, "411201", "Reza", "4321", 1, "7001", "FINGER-REZA", "FACE-REZA");
            TerminalUser(id, "411202", "Mina", "", 0, "", "FINGER-MINA", null);
            List<CommonUserProperties> list = new List<CommonUserProperties>
            {
                new CommonUserProperties { UserID = 411201, Checked = true },
                new CommonUserProperties { UserID = 411202, Checked = true }
            };
            ushort code = 0;
            // "Sales" is the part name; the imported users get the PartID that
            // FindPartIDFromPartName returns for it.
            Assert.True(new ZKTWrapper().GetUsersAndOtherDetailsFromDevice(list, id, "Sales", ref code));
            // Unlike the other jobs, the whole import reports code 194 while each user reports
            // 1000.
            Assert.Equal(194, code);
            Assert.All(list, u => Assert.Equal(1000, u.ResultCode));

            DataRow reza = DbRow(411201).Rows[0];
            Assert.Equal("Reza", reza["Name"]);
            // SQLite returns integer columns as long, hence 1L.
            Assert.Equal(1L, reza["AdminLevel"]);
            Assert.Equal("4321", new EncryptionLayer.Encryption().AES_Decrypt((string)reza["password_string"]));
            Assert.Equal(SQLSelectt.FindPartIDFromPartName("Sales"), reza["PartID"]);
            UserBiometricData bio = DbBiometrics(411201);
            Assert.Equal("FINGER-REZA", Encoding.ASCII.GetString(bio.ZKTFingers.Single().Template));
            Assert.Equal("FACE-REZA", Encoding.ASCII.GetString(bio.ZKTFace.Single().FaceTemplates));
            Assert.Equal(7001UL, bio.Cards.Single().CardID);
            // Mina's empty terminal card must not become a card row.
            Assert.Empty(DbBiometrics(411202).Cards);
        }

        [Fact]
        public void DeleteUserFromDeviceDeletesOnlyThoseUsers()
        {
            uint id = Device(4113);
            TerminalUser(id, "1", "A", "", 0, "", null, null);
            TerminalUser(id, "2", "B", "", 0, "", null, null);
            TerminalUser(id, "3", "C", "", 0, "", null, null);
            // The user ids go as a JSON array argument.
            Assert.Equal(1000, Run("ZKTWrapper DeleteUserFromDevice " + id + " [1,3]").GetProperty("ResultCode").GetInt32());
            Assert.Equal(new ulong[] { 2 }, TerminalUsers(id).Select(u => u.UserID));
        }

        [Fact]
        public void DeleteAllUsersEmptiesTheTerminal()
        {
            uint id = Device(4114);
            TerminalUser(id, "1", "A", "", 0, "", null, null);
            TerminalUser(id, "2", "B", "", 0, "", null, null);
            Assert.Equal(1000, Run("ZKTWrapper DeleteAllUsers " + id).GetProperty("ResultCode").GetInt32());
            Assert.Empty(TerminalUsers(id));
        }

        [Fact]
        public void GetDeviceTypeConvertsBothWays()
        {
            // Terminal names map to device enum names, with unknown names such as ZMM becoming
            // OTHERS_DEVICE. The reverse lookups map DEVICE_ZKT_F007 to F007 and OTHERS_DEVICE to
            // F12.
            Assert.Equal("DEVICE_ZKT_F007", Run("ZKTWrapper GetDeviceType F12").GetProperty("return").GetString());
            Assert.Equal("OTHERS_DEVICE", Run("ZKTWrapper GetDeviceType ZMM").GetProperty("return").GetString());
            Assert.Equal("F007", Run("ZKTWrapper GetDeviceType DEVICE_ZKT_F007").GetProperty("return").GetString());
            Assert.Equal("F12", Run("ZKTWrapper GetDeviceType OTHERS_DEVICE").GetProperty("return").GetString());
        }

        [Fact]
        public void ApiGetBasicInfoChecksTheMachineNumber()
        {
            uint id = Device(4115);
            TerminalUser(id, "1", "A", "", 1, "", "FINGER", null);
            JsonElement r = Run("Api GetBasicInfo " + id + " 127.0.0.1 " + Port(id) + " 0");
            Assert.True(r.GetProperty("return").GetBoolean());
            // The counts come from the terminal: one user enrolled with one finger.
            Assert.Equal(1, r.GetProperty("deviceSettings").GetProperty("userCount").GetInt32());
            Assert.Equal(1, r.GetProperty("deviceSettings").GetProperty("fpCount").GetInt32());
            // The same address and port with machine number 99 instead of the device id fails with
            // this message.
            Assert.Equal("Device ID is Not Valid", Run("Api GetBasicInfo 99 127.0.0.1 " + Port(id) + " 0").GetProperty("ResultMessage").GetString());
        }

        [Fact]
        public void ApiSyncTimeSetsThePcTime()
        {
            uint id = Device(4116);
            // The clock is first moved to 2020 so a successful sync shows as a jump to now, within
            // five seconds either side.
            Run("ZKTWrapper SetDeviceDateTime " + id + " 2020-01-01T00:00:00");
            Assert.Equal("sync DateTime OK", Run("Api SyncTime " + id + " 127.0.0.1 " + Port(id) + " 0").GetProperty("ResultMessage").GetString());
            Assert.InRange(Run("ZKTWrapper GetDeviceDateTime " + id).GetProperty("deviceDateTime").GetDateTime(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        [Fact]
        public void ApiGetUserDetailReadsOneUser()
        {
            uint id = Device(4117);
            TerminalUser(id, "5", "Nima", "99", 0, "1234", "FINGER-NIMA", null);
            TerminalUser(id, "6", "Other", "", 0, "", null, null);
            // The last argument is the one user id to read, so user 6 must not appear in
            // Userinfos.
            JsonElement users = Run("Api GetUserDetail " + id + " 127.0.0.1 " + Port(id) + " 0 5").GetProperty("Userinfos");
            Assert.Equal(1, users.GetArrayLength());
            Assert.Equal("Nima", users[0].GetProperty("UserName").GetString());
            Assert.Equal("99", users[0].GetProperty("pin").GetString());
            Assert.Equal(1234UL, users[0].GetProperty("Cards")[0].GetUInt64());
        }

        [Fact]
        public void ApiGetAllUserDetailReadsTheListedUsers()
        {
            uint id = Device(4118);
            TerminalUser(id, "1", "A", "", 0, "", null, null);
            TerminalUser(id, "2", "B", "", 0, "", null, null);
            TerminalUser(id, "3", "C", "", 0, "", null, null);
            // Only the listed ids 1 and 3 come back, in that order.
            JsonElement users = Run("Api GetAllUserDetail " + id + " 127.0.0.1 " + Port(id) + " 0 [1,3]").GetProperty("Userinfos");
            Assert.Equal(new ulong[] { 1, 3 }, users.EnumerateArray().Select(u => u.GetProperty("UserID").GetUInt64()));
        }

        [Fact]
        public void ApiRecoverLogsFromFileKeepsThePeriod()
        {
            string file = Path.Combine(Server.Folder, "zkt-file.txt");
            // The second line is dated a month after the first, past the 30 June end, so only user
            // 8 is kept.
            File.WriteAllText(file, "8\t1403-03-12 08:30:00\t3\t0\n9\t1403-04-12 08:30:00\t3\t0\n");
            JsonElement logs = Run("Api RecoverLogsFromFile " + file + " 2024-06-01T00:00:00 2024-06-30T00:00:00 []").GetProperty("Logs");
            Assert.Equal(1, logs.GetArrayLength());
            Assert.Equal(8UL, logs[0].GetProperty("userID").GetUInt64());
        }

        [Fact]
        public void ApiSearchUDPLeavesTheListAsGiven()
        {
            // The raw answer text is compared, so its spacing and key order are checked too; the
            // empty list comes back unchanged.
            Assert.Equal("{ \"return\": true, \"DeviceList\": [] }", Server.Run("Api SearchUDP []"));
        }

        // ---- the rules and paths the jobs rest on ----

        [Fact]
        public void GetUserInfosMarksNewSameAndDifferentUsers()
        {
            uint id = Device(4120);
            // 412001 matches the terminal in name, card and finger. 412002 differs only in name.
            // 412003 has a card in the database but none on the terminal. 412004 exists only on
            // the terminal.
            DbUser(412001, "Same", 0, "", 8001, null, "F");
            DbUser(412002, "Old name", 0, "", 0, null);
            DbUser(412003, "Cards", 0, "", 8003, null);
            TerminalUser(id, "412001", "Same", "", 0, "8001", "F", null);
            TerminalUser(id, "412002", "New name", "", 0, "", null, null);
            TerminalUser(id, "412003", "Cards", "", 0, "", null, null);
            TerminalUser(id, "412004", "Unknown", "", 0, "", null, null);
            // The list starts null and GetUserInfos fills it through ref with one entry per
            // terminal user.
            List<CommonUserProperties> users = null;
            ushort code = 0;
            Assert.True(new ZKTWrapper().GetUserInfos(GlobalVariabl.DeviceList.Find(d => d.Id == id), ref users, ref code));
            Assert.Equal(1000, code);
            Dictionary<ulong, CommonUserProperties> byId = users.ToDictionary(u => u.UserID);
            // StatusInDataBase is 1 for an identical user, 3 for a user who differs (with the flag
            // in StatusInDataBaseDetail naming what differs), and 0 for a user the database does
            // not have.
            Assert.Equal(1, byId[412001].StatusInDataBase);
            Assert.Equal(3, byId[412002].StatusInDataBase);
            Assert.True(byId[412002].StatusInDataBaseDetail.NameIsDiff);
            Assert.Equal(3, byId[412003].StatusInDataBase);
            Assert.True(byId[412003].StatusInDataBaseDetail.CardNOIsDiff);
            Assert.Equal(0, byId[412004].StatusInDataBase);
        }

        [Fact]
        public void ImportOverwriteReplacesTheDatabaseUser()
        {
            uint id = Device(4121);
            // The database user starts with two fingers, a card and a PIN that all differ from the
            // terminal's.
            DbUser(412101, "Old", 0, "1111", 9101, null, "OLD-FINGER", "OLD-FINGER-2");
            TerminalUser(id, "412101", "New", "2222", 1, "9102", "NEW-FINGER", null);
            List<CommonUserProperties> list = new List<CommonUserProperties> { new CommonUserProperties { UserID = 412101, Checked = true, OverWrite = true } };
            ushort code = 0;
            // An empty part name is passed here; the test checks only the user's data.
            Assert.True(new ZKTWrapper().GetUsersAndOtherDetailsFromDevice(list, id, "", ref code));
            Assert.Equal(1000, list[0].ResultCode);
            DataRow row = DbRow(412101).Rows[0];
            Assert.Equal("New", row["Name"]);
            Assert.Equal("2222", new EncryptionLayer.Encryption().AES_Decrypt((string)row["password_string"]));
            UserBiometricData bio = DbBiometrics(412101);
            // After OverWrite only the terminal's single finger and card remain; both old fingers
            // and the old card are gone.
            Assert.Equal(new[] { "NEW-FINGER" }, bio.ZKTFingers.Select(f => Encoding.ASCII.GetString(f.Template)));
            Assert.Equal(new ulong[] { 9102 }, bio.Cards.Select(c => c.CardID));
        }

        [Fact]
        public void ImportMergeKeepsTheUserAndTakesTemplatesAndCardsFromTheOtherOwner()
        {
            uint id = Device(4122);
            // Card 9202 belongs to another database user, 412202, while the terminal gives it to
            // 412201.
            DbUser(412201, "Kept", 0, "", 9201, null, "OLD-FINGER");
            DbUser(412202, "Card owner", 0, "", 9202, null);
            TerminalUser(id, "412201", "Device name", "", 0, "9202", "NEW-FINGER", "NEW-FACE");
            List<CommonUserProperties> list = new List<CommonUserProperties> { new CommonUserProperties { UserID = 412201, Checked = true, Merge = true } };
            ushort code = 0;
            Assert.True(new ZKTWrapper().GetUsersAndOtherDetailsFromDevice(list, id, "", ref code));
            Assert.Equal(1000, list[0].ResultCode);
            // Merge keeps the database name instead of the terminal's.
            Assert.Equal("Kept", DbRow(412201).Rows[0]["Name"]);
            UserBiometricData bio = DbBiometrics(412201);
            Assert.Equal(new[] { "NEW-FINGER" }, bio.ZKTFingers.Select(f => Encoding.ASCII.GetString(f.Template)));
            Assert.Equal("NEW-FACE", Encoding.ASCII.GetString(bio.ZKTFace.Single().FaceTemplates));
            // Merge replaces the fingers with the terminal's and adds the face. It keeps card 9201
            // and moves 9202 over, so 412202 is left with no card.
            Assert.Equal(new ulong[] { 9201, 9202 }, bio.Cards.Select(c => c.CardID).OrderBy(c => c));
            Assert.Empty(DbBiometrics(412202).Cards);
        }

        [Fact]
        public void ImportRefusesMergeAndOverwriteTogether()
        {
            uint id = Device(4123);
            DbUser(412301, "Both", 0, "", 0, null);
            TerminalUser(id, "412301", "Both", "", 0, "", null, null);
            List<CommonUserProperties> list = new List<CommonUserProperties> { new CommonUserProperties { UserID = 412301, Checked = true, Merge = true, OverWrite = true } };
            ushort code = 0;
            // The job itself still returns true; the refusal shows only as this user's ResultCode.
            Assert.True(new ZKTWrapper().GetUsersAndOtherDetailsFromDevice(list, id, "", ref code));
            Assert.Equal((ushort)Enums.ServerResultCode.You_can_not_OveWrite_and_Merge_together, list[0].ResultCode);
        }

        [Fact]
        public void ADeviceWithACommKeyServesTheUserJobsWithThatKeyOnly()
        {
            // The device row stores comm key 77, so jobs that read the row connect with it.
            uint id = Device(4124, 77);
            Assert.Equal(1000, Run("ZKTWrapper SearchDeviceTCP 127.0.0.1 " + id + " " + Port(id) + " 77").GetProperty("ResultCode").GetInt32());
            DbUser(412401, "Keyed", 0, "", 0, null, "FINGER-KEYED");
            // EnrollUserToDevice takes the key from the device row, since the command does not
            // pass one.
            Assert.Equal(207, Run("ZKTWrapper EnrollUserToDevice " + id + " [{\"UserID\":412401}]").GetProperty("ResultCode").GetInt32());
            // GetUserInfos takes a device object as JSON, with the key in ConnectionPassword.
            JsonElement users = Run("ZKTWrapper GetUserInfos {\"Id\":" + id + ",\"Ip\":\"127.0.0.1\",\"Port\":" + Port(id) + ",\"ConnectionPassword\":77}").GetProperty("UsersList");
            Assert.Equal(412401UL, users[0].GetProperty("UserID").GetUInt64());
            // Passing key 5 instead of 77 makes GetBasicInfo fail with message "-2".
            Assert.Equal("-2", Run("Api GetBasicInfo " + id + " 127.0.0.1 " + Port(id) + " 5").GetProperty("ResultMessage").GetString());
        }

        [Theory]
        [InlineData("ZKTWrapper GetDeviceSettings 4199")]
        [InlineData("ZKTWrapper GetDeviceDateTime 4199")]
        [InlineData("ZKTWrapper RecoverLogs 4199 2024-01-01T00:00:00 2024-02-01T00:00:00 [] All")]
        [InlineData("ZKTWrapper GetUsersAndOtherDetailsFromDevice [] 4199 x")]
        [InlineData("ZKTWrapper EnrollUserToDevice 4199 [{\"UserID\":1}]")]
        [InlineData("ZKTWrapper DeleteAllUsers 4199")]
        public void ADeviceNotInTheTableIsNotFound(string command)
        {
            // Device 4199 is never written to tblDevices, so each of these jobs returns false with
            // code 79 before reaching a terminal.
            JsonElement r = Run(command);
            Assert.False(r.GetProperty("return").GetBoolean());
            Assert.Equal(79, r.GetProperty("ResultCode").GetInt32());
        }

        [Fact]
        public void AnAddressTheStandInDoesNotServeFailsToConnect()
        {
            // No terminal listens at this address, unlike the loopback one every device row uses,
            // so the connection fails with code 601.
            JsonElement r = Run("ZKTWrapper SearchDeviceTCP 192.0.2.1 4125 4370 0");
            Assert.False(r.GetProperty("return").GetBoolean());
            Assert.Equal(601, r.GetProperty("ResultCode").GetInt32());
        }
    }
}
