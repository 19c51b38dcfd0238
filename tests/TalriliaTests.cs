/*
 * Runs the CLTalriliaSDK jobs of the command loop and checks their JSON replies, mostly the
 * ResultCode field, along with database rows and the program log. Each test writes its device rows
 * and users straight into SQLite through DataBase. It then reloads GlobalVariabl.DeviceList so the
 * program sees the new rows. Terminal events such as logs, cards and faces are sent as text lines
 * over TCP to the push listener. The listener's port is chosen once, when the class is first used,
 * and handed to InitContext. No test inserts a row for Id 799, so it serves as the unknown device
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlServer;
using AccessControlViewModel;
using DAL;
using Microsoft.Data.Sqlite;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// The Talrilia terminal jobs (007 CLTalriliaSDK) on the TalriliaSDK stand-in: each test has its own device rows
    /// (Id 7xx, 127.0.0.1, port 17000 + Id) and so its own in-memory terminals; logs, cards and faces reach the
    /// terminals through the push listener that InitContext starts.
    /// </summary>
    public class TalriliaTests
    {
        /// <summary>
        /// Default template type for test devices, with both the finger and the face flag set.
        /// </summary>
        const Enums.UserBioMetricFlag FingerAndFace = Enums.UserBioMetricFlag.TalriliaFingerStand | Enums.UserBioMetricFlag.TalriliaFaceStand;

        /// <summary>
        /// Set once per run of the class, so every test pushes to the same listener.
        /// </summary>
        static readonly int PushPort = StartPushListener();

        /// <summary>
        /// Binding port 0 lets the OS pick a free loopback port. The port is released and its
        /// number handed to InitContext, whose reply must match the text exactly.
        /// </summary>
        static int StartPushListener()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Assert.Equal("{ \"return\": true }", Server.Run("CLTalriliaSDK InitContext " + port));
            return port;
        }

        static JsonElement Run(string command)
        {
            // The reply is checked to start with { before parsing, so a plain-text reply fails the
            // assertion showing its text instead of throwing a parse error.
            string output = Server.Run(command);
            Assert.StartsWith("{", output);
            return JsonDocument.Parse(output).RootElement;
        }

        static int Code(JsonElement r)
        {
            return r.GetProperty("ResultCode").GetInt32();
        }

        static int Port(uint id)
        {
            // Each device uses 17000 plus its Id, so device 701 uses port 17701.
            return (int)(17000 + id);
        }

        static uint Device(uint id, Enums.DeviceType type = Enums.DeviceType.Talrilia_BioStar, int password = 0,
            Enums.DeviceCollectingDirection collect = Enums.DeviceCollectingDirection.DeviceToServer,
            Enums.UserBioMetricFlag template = FingerAndFace, Enums.CardType card = Enums.CardType.RF_Talrilia)
        {
            // Server.Start runs first so the database exists. INSERT OR REPLACE lets repeated runs
            // rewrite the same row, and the reload afterwards puts it into the program's cached
            // device list.
            Server.Start();
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, "INSERT OR REPLACE INTO tblDevices (Id, Ip, Port, ConnectionPassword, Type, TemplateType, CardType, CollectMode) "
                    + "VALUES (@p0, '127.0.0.1', @p1, @p2, @p3, @p4, @p5, @p6)", id, Port(id), password, type, template, card, collect).ExecuteNonQuery();
            }
            GlobalVariabl.DeviceList = SQLSelectt.GetAllDevicesFromTblDevices();
            return id;
        }

        // A database user with a PIN (encrypted as the program keeps it), an RF card (0: none), fingers and faces.
        static void DbUser(ulong userId, string name, string pin, ulong card, int fingers, int faces = 0)
        {
            // All rows go in one transaction, with the PIN stored AES-encrypted and a card row
            // added only for a nonzero card. Fingers get FingerIndex 0 to fingers − 1 and faces
            // FingerIndex 10, each with a three-byte template: the user's low byte, the row
            // number, 7. For example, 2 fingers and 1 face give indexes 0, 1 and 10.
            using (SqliteConnection con = DataBase.Open())
            using (SqliteTransaction transaction = con.BeginTransaction())
            {
                DataBase.Command(con, "INSERT INTO tblUsers (User_ID, Name, AdminLevel, password_string) VALUES (@p0, @p1, 0, @p2)",
                    (long)userId, name, new EncryptionLayer.Encryption().AES_Encrypt(pin)).ExecuteNonQuery();
                if (card > 0)
                {
                    DataBase.Command(con, "INSERT INTO tblUser_Cards (User_ID, CardID, CardType, Brand, IsActive, Periority) VALUES (@p0, @p1, @p2, @p3, 1, 1)",
                        (long)userId, (long)card, Enums.CardType.RF_Talrilia, Enums.DeviceBrandFlag.TalriliaBrand).ExecuteNonQuery();
                }
                for (int i = 0; i < fingers + faces; i++)
                {
                    DataBase.Command(con, "INSERT INTO tblUserFingers (User_ID, FingerIndex, Template, TemplateType) VALUES (@p0, @p1, @p2, @p3)",
                        (long)userId, i < fingers ? i : 10, new byte[] { (byte)userId, (byte)i, 7 },
                        i < fingers ? Enums.UserBioMetricFlag.TalriliaFingerStand : Enums.UserBioMetricFlag.TalriliaFaceStand).ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        static void Sql(string sql, params object[] values)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, sql, values).ExecuteNonQuery();
            }
        }

        static long Count(string sql, params object[] values)
        {
            // Converts the scalar result to long so counts compare as numbers.
            using (SqliteConnection con = DataBase.Open())
            {
                return Convert.ToInt64(DataBase.Command(con, sql, values).ExecuteScalar());
            }
        }

        static string Checked(params ulong[] userIds)
        {
            // Builds the checked-user list the jobs take. Checked(5, 6) gives
            // [{"UserID":5,"Checked":true},{"UserID":6,"Checked":true}].
            return JsonSerializer.Serialize(userIds.Select(u => new Dictionary<string, object> { ["UserID"] = u, ["Checked"] = true }));
        }

        static JsonElement Enroll(uint id, params ulong[] userIds)
        {
            // The overall code must be 207; the per-user results are returned for the caller to
            // check.
            JsonElement r = Run("CLTalriliaSDK EnrollUserToDevice " + id + " " + Checked(userIds));
            Assert.Equal(207, Code(r));
            return r.GetProperty("UserList");
        }

        static JsonElement TerminalUsers(uint id)
        {
            // The users the terminal holds, read with card type RF_Talrilia and expecting code
            // 1000.
            JsonElement r = Run("CLTalriliaSDK GetUsersList " + id + " RF_Talrilia");
            Assert.Equal(1000, Code(r));
            return r.GetProperty("UserList");
        }

        static JsonElement User(JsonElement list, ulong userId)
        {
            // Single fails the test if the user is missing or listed twice.
            return list.EnumerateArray().Single(u => u.GetProperty("UserID").GetUInt64() == userId);
        }

        // Sends lines to the push listener as a terminal does; each must be taken.
        static void Push(params string[] lines)
        {
            // All lines go over one connection, and each must be answered ok before the next one
            // is sent.
            using (TcpClient client = new TcpClient("127.0.0.1", PushPort))
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                foreach (string line in lines)
                {
                    writer.WriteLine(line);
                    Assert.Equal("ok", reader.ReadLine());
                }
            }
        }

        static string LogFile()
        {
            // The log path comes from the settings the program was started with.
            return File.ReadAllText(Program.CurrentSettings.LogFilePath);
        }

        // ---- one test per job ----

        [Fact]
        public void DeviceTypeAndEnumMappings()
        {
            // Device type names map between the SDK's spelling and the program's; a name with no
            // match gives Unknown.
            Assert.Equal("{ \"return\": \"Talrilia_FaceLight\" }", Server.Run("CLTalriliaSDK GetDeviceType FaceLite"));
            Assert.Equal("{ \"return\": \"XpassSlim\" }", Server.Run("CLTalriliaSDK GetDeviceType Talrilia_XpassSlim"));
            Assert.Equal("{ \"return\": \"Unknown\" }", Server.Run("CLTalriliaSDK GetDeviceType BioStation"));
            Assert.Equal("{ \"return\": \"Break_Return\" }", Server.Run("CLTalriliaSDK GetDeviceTrf_Precard Break_Return"));
            // Every mirror enum has the SDK enum's names and values, since the converters are plain casts.
            foreach (Type sdk in typeof(TalriliaSDK.Enums).GetNestedTypes().Where(t => t.Name != "Model"))
            {
                // Each nested SDK enum except Model must have a program enum named Talrilia plus
                // its name. The two are compared as name=value strings in declaration order.
                Type own = typeof(Enums).GetNestedType("Talrilia" + sdk.Name);
                Assert.NotNull(own);
                Assert.Equal(Enum.GetNames(sdk).Select(n => n + "=" + Convert.ToInt64(Enum.Parse(sdk, n))),
                    Enum.GetNames(own).Select(n => n + "=" + Convert.ToInt64(Enum.Parse(own, n))));
            }
        }

        [Fact]
        public void TestConnectionToDevice()
        {
            // The terminal answers with a serial number starting TL and product code TL-BioStar. A
            // wrong password (1234) or a host that cannot be resolved gives 619.
            JsonElement r = Run("CLTalriliaSDK TestConnectionToDevice 701 127.0.0.1 " + Port(701) + " 0");
            Assert.True(r.GetProperty("return").GetBoolean());
            Assert.StartsWith("TL", r.GetProperty("serialNumber").GetString());
            Assert.Equal("TL-BioStar", r.GetProperty("productCode").GetString());

            Assert.Equal(619, Code(Run("CLTalriliaSDK TestConnectionToDevice 701 127.0.0.1 " + Port(701) + " 1234")));
            Assert.Equal(619, Code(Run("CLTalriliaSDK TestConnectionToDevice 701 terminal.invalid " + Port(701) + " 0")));
        }

        [Fact]
        public void SearchDeviceTCP()
        {
            // The search finds exactly the one terminal on that port and reports its type and Id;
            // password 99 gives 620.
            JsonElement r = Run("CLTalriliaSDK SearchDeviceTCP 127.0.0.1 702 " + Port(702) + " 0");
            Assert.Equal(1000, Code(r));
            JsonElement found = r.GetProperty("AllDeviceList").EnumerateArray().Single();
            Assert.Equal("Talrilia_BioStar", found.GetProperty("DevType").GetString());
            Assert.Equal(702u, found.GetProperty("DevID").GetUInt32());
            Assert.Equal(620, Code(Run("CLTalriliaSDK SearchDeviceTCP 127.0.0.1 702 " + Port(702) + " 99")));
        }

        [Fact]
        public void SettingsAreSetAndReadBack()
        {
            uint id = Device(703);
            JsonElement r = Run("CLTalriliaSDK GetDeviceSettings " + id);
            Assert.Equal(1000, Code(r));
            // The test expects exactly one settings operation row for the device after its first
            // read.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblDeviceOperations WHERE DevID = @p0 AND Operation = @p1", id, Enums.UserBioMetricFlag.OperationDeviceSettings));
            // The settings are edited as JSON text, so the replacements only take effect if the
            // reply holds CompanyName "" and RelayTimeOut "Sec3" written exactly that way.
            string settings = r.GetProperty("settings").GetRawText()
                .Replace("\"CompanyName\":\"\"", "\"CompanyName\":\"Acme\"").Replace("\"RelayTimeOut\":\"Sec3\"", "\"RelayTimeOut\":\"Sec10\"");
            Assert.Equal(1000, Code(Run("CLTalriliaSDK SetDeviceSettings " + id + " " + settings)));
            JsonElement read = Run("CLTalriliaSDK GetDeviceSettings " + id).GetProperty("settings");
            Assert.Equal("Acme", read.GetProperty("CompanyName").GetString());
            Assert.Equal("Sec10", read.GetProperty("RelayTimeOut").GetString());
            Assert.Equal(id, read.GetProperty("ID").GetUInt32());

            // Id 799 gives 79 for both jobs. A device row whose password (55) differs from the 0
            // the terminal accepts gives 620.
            Assert.Equal(79, Code(Run("CLTalriliaSDK GetDeviceSettings 799")));
            Assert.Equal(79, Code(Run("CLTalriliaSDK SetDeviceSettings 799 " + settings)));
            Assert.Equal(620, Code(Run("CLTalriliaSDK GetDeviceSettings " + Device(704, password: 55))));
        }

        [Fact]
        public void ClockIsSetReadAndCheckedForDrift()
        {
            uint id = Device(705);
            // The clock reads back within five seconds of the time set, and a clock that far from
            // now is reported as needing a set.
            Assert.Equal(1000, Code(Run("CLTalriliaSDK SetDeviceDateTime " + id + " 2024-01-02T03:04:05")));
            JsonElement r = Run("CLTalriliaSDK GetDeviceDateTime " + id);
            Assert.InRange(r.GetProperty("deviceDateTime").GetDateTime(), new DateTime(2024, 1, 2, 3, 4, 5), new DateTime(2024, 1, 2, 3, 4, 10));
            Assert.Equal("{ \"return\": true }", Server.Run("CLTalriliaSDK IsSetTimerequired " + id));

            // A clock 200 seconds ahead of the host is reported as not needing a set.
            Assert.Equal(1000, Code(Run("CLTalriliaSDK SetDateTimeSilent " + id + " " + DateTime.Now.AddSeconds(200).ToString("s"))));
            Assert.Equal("{ \"return\": false }", Server.Run("CLTalriliaSDK IsSetTimerequired " + id));

            Assert.Equal(79, Code(Run("CLTalriliaSDK GetDeviceDateTime 799")));
            Assert.Equal(79, Code(Run("CLTalriliaSDK SetDeviceDateTime 799 2024-01-02T03:04:05")));
            Assert.Equal(79, Code(Run("CLTalriliaSDK SetDateTimeSilent 799 2024-01-02T03:04:05")));
            // An unreachable or unknown device counts as needing a time set.
            Assert.Equal("{ \"return\": true }", Server.Run("CLTalriliaSDK IsSetTimerequired 799"));
        }

        [Fact]
        public void CheckAddvencedDateTimeSettingsLeavesTheClockOutsideTheChangeDays()
        {
            uint id = Device(706);
            // The clock is set back to 2024 first, so afterwards it reads near the present only if
            // CheckAddvencedDateTimeSettings changed it.
            Assert.Equal(1000, Code(Run("CLTalriliaSDK SetDeviceDateTime " + id + " 2024-01-02T03:04:05")));
            System.Globalization.PersianCalendar persian = new System.Globalization.PersianCalendar();
            Assert.Equal("ok", Server.Run("CLTalriliaSDK CheckAddvencedDateTimeSettings " + id + " true true"));
            // The expected case is worked out in the Persian calendar: month 6 day 30 from 22:00,
            // month 6 day 31, month 7 day 1, or month 1 day 2. On any other day the clock stays in
            // 2024.
            bool changeDay = (persian.GetMonth(DateTime.Now) == 6 && persian.GetDayOfMonth(DateTime.Now) == 30 && DateTime.Now.Hour >= 22)
                || (persian.GetMonth(DateTime.Now) == 6 && persian.GetDayOfMonth(DateTime.Now) == 31)
                || (persian.GetMonth(DateTime.Now) == 7 && persian.GetDayOfMonth(DateTime.Now) == 1)
                || (persian.GetMonth(DateTime.Now) == 1 && persian.GetDayOfMonth(DateTime.Now) == 2);
            DateTime read = Run("CLTalriliaSDK GetDeviceDateTime " + id).GetProperty("deviceDateTime").GetDateTime();
            Assert.Equal(changeDay, read > DateTime.Now.AddMinutes(-5));
            // An unknown device still gets an ok reply.
            Assert.Equal("ok", Server.Run("CLTalriliaSDK CheckAddvencedDateTimeSettings 799 true true"));
        }

        [Fact]
        public void PushedLogsAreReadRecoveredAndDeleted()
        {
            uint id = Device(707);
            uint faceStation = Device(708, Enums.DeviceType.Talrilia_FaceStation);
            Run("CLTalriliaSDK TestConnectionToDevice " + id + " 127.0.0.1 " + Port(id) + " 0");
            Run("CLTalriliaSDK TestConnectionToDevice " + faceStation + " 127.0.0.1 " + Port(faceStation) + " 0");
            // Each line holds log Id, device Id, user Id, event, precard and an optional date, the
            // same fields as the USB file header further down. Log 3 falls on 2 May, and the last
            // line goes to the face station 708.
            Push("log 1 707 11 Finger In 2024-05-01T08:00:00", "log 2 707 12 Card Out 2024-05-01T17:00:00",
                "log 3 707 0 Denied NoAction 2024-05-02T09:00:00", "log 1 708 11 Face In 2024-05-01T08:00:00");

            // GetRealTimeLog hands each pushed log out once. In, Out and NoAction come back as 0,
            // 1 and 255, and a second call finds nothing.
            JsonElement logs = Run("CLTalriliaSDK GetRealTimeLog " + id).GetProperty("logs");
            Assert.Equal(new[] { 0, 1, 255 }, logs.EnumerateArray().Select(l => l.GetProperty("DeviceTNA").GetInt32()));
            Assert.Equal(new[] { 11UL, 12UL, 0UL }, logs.EnumerateArray().Select(l => l.GetProperty("UserID").GetUInt64()));
            Assert.Equal(0, Run("CLTalriliaSDK GetRealTimeLog " + id).GetProperty("logs").GetArrayLength());

            // For 1 May, RecoverLogs finds logs 1 and 2, and the user filter [12] keeps only user
            // 12's. Over the year, RecoverRealTimeLogs2 returns two logs with Raw and none with
            // Event.
            string day = " 2024-05-01T00:00:00 2024-05-01T23:59:59 ";
            Assert.Equal(2, Run("CLTalriliaSDK RecoverLogs " + id + day + "[] All").GetProperty("logs").GetArrayLength());
            Assert.Equal(12UL, Run("CLTalriliaSDK RecoverRealTimeLogs " + id + day + "[12] All").GetProperty("logs")[0].GetProperty("UserID").GetUInt64());
            Assert.Equal(2, Run("CLTalriliaSDK RecoverRealTimeLogs2 " + id + " 2024-01-01T00:00:00 2024-12-31T00:00:00 [] Raw").GetProperty("logs").GetArrayLength());
            Assert.Equal(0, Run("CLTalriliaSDK RecoverRealTimeLogs2 " + id + " 2024-01-01T00:00:00 2024-12-31T00:00:00 [] Event").GetProperty("logs").GetArrayLength());
            // RecoverLogs asks only the models that keep logs by date; RecoverRealTimeLogs asks any.
            JsonElement r = Run("CLTalriliaSDK RecoverLogs " + faceStation + day + "[] All");
            Assert.Equal(1000, Code(r));
            Assert.Equal(0, r.GetProperty("logs").GetArrayLength());
            Assert.Equal(1, Run("CLTalriliaSDK RecoverRealTimeLogs " + faceStation + day + "[] All").GetProperty("logs").GetArrayLength());

            Assert.Equal(1000, Code(Run("CLTalriliaSDK DeleteAllLogsFromDevice " + id)));
            Assert.Equal(0, Run("CLTalriliaSDK RecoverRealTimeLogs " + id + day + "[] All").GetProperty("logs").GetArrayLength());

            // Every log job gives 79 for the unknown Id 799.
            foreach (string job in new[] { "GetRealTimeLog 799", "RecoverLogs 799" + day + "[] All", "RecoverRealTimeLogs 799" + day + "[] All",
                "RecoverRealTimeLogs2 799" + day + "[] All", "DeleteAllLogsFromDevice 799" })
            {
                Assert.Equal(79, Code(Run("CLTalriliaSDK " + job)));
            }
        }

        [Fact]
        public void PushedLogsOfUnknownOrNotActivatedDevicesAreDropped()
        {
            uint id = Device(709);
            uint pulled = Device(710, collect: Enums.DeviceCollectingDirection.Default);
            // Log Id 0 is refused as not authorized, and 709 is logged as not activated. Device
            // 798 has no row, and 710 collects by default rather than by push. No log is stored
            // for any of them.
            Push("log 0 709 11 Finger In", "log 5 798 11 Finger In", "log 6 710 11 Finger In", "log 7 709 11 Finger In");
            string log = LogFile();
            Assert.Contains("Received Log id is not authorized:  Log ID = 0  DeviceID = 709", log);
            Assert.Contains("Device is not activated. DevID=709", log);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblLogs WHERE DeviceID IN (709, 710, 798)"));

            // InitContext again keeps one handler: a pushed log is handled once.
            Assert.Equal("{ \"return\": true }", Server.Run("CLTalriliaSDK InitContext " + PushPort));
            // Split gives one more piece per occurrence of the message, so a single push must
            // raise the count by exactly one.
            int before = LogFile().Split("Device is not activated. DevID=709").Length;
            Push("log 8 709 11 Finger In");
            Assert.Equal(before + 1, LogFile().Split("Device is not activated. DevID=709").Length);
        }

        [Fact]
        public void ReadUsbMemory()
        {
            Server.Start();
            // Event descriptions come from GlobalVariabl.BrandEventDatas. A Talrilia entry with Id
            // 1 named Finger is added once, and the Card log ends up with an empty description.
            if (!GlobalVariabl.BrandEventDatas.Any(e => e.DeviceBrandFlag == Enums.DeviceBrandFlag.TalriliaBrand && e.Id == 1))
            {
                GlobalVariabl.BrandEventDatas.Add(new BrandEventData { DeviceBrandFlag = Enums.DeviceBrandFlag.TalriliaBrand, Id = 1, Name = "Finger" });
            }
            string path = Path.Combine(Server.Folder, "talrilia-usb.txt");
            // The # line is a header, and the 2023 entry falls outside the 2024 range, so two logs
            // remain; a missing file gives 682.
            File.WriteAllLines(path, new[] { "# LogID DeviceID UserID EventType PreCard Date", "1 711 21 Finger In 2024-03-01T08:00:00",
                "2 711 22 Card Out 2024-03-01T17:00:00", "3 711 21 Finger In 2023-03-01T08:00:00" });
            JsonElement r = Run("CLTalriliaSDK ReadUsbMemory " + path + " 2024-01-01T00:00:00 2024-12-31T00:00:00 []");
            Assert.True(r.GetProperty("return").GetBoolean());
            JsonElement logs = r.GetProperty("logResults");
            Assert.Equal(new[] { "Finger", "" }, logs.EnumerateArray().Select(l => l.GetProperty("EventDescription").GetString()));
            Assert.Equal(new[] { "In", "Out" }, logs.EnumerateArray().Select(l => l.GetProperty("TNAname").GetString()));
            Assert.Equal(682, Code(Run("CLTalriliaSDK ReadUsbMemory " + path + ".missing 2024-01-01T00:00:00 2024-12-31T00:00:00 []")));
        }

        [Fact]
        public void FunctionKeyTimeZonesAreSetAndReadBack()
        {
            uint id = Device(712);
            // Zones round-trip as From-To pairs. A zone ending before it starts gives 627, and Id
            // 799 gives 79.
            string zones = "[{\"From\":\"08:00:00\",\"To\":\"12:00:00\",\"LabelID\":1},{\"From\":\"12:00:00\",\"To\":\"17:30:00\",\"LabelID\":2}]";
            Assert.Equal(1000, Code(Run("CLTalriliaSDK SetDeviceTNA " + id + " " + zones)));
            JsonElement read = Run("CLTalriliaSDK GetDeviceTNA " + id).GetProperty("TNAList");
            Assert.Equal(new[] { "08:00:00-12:00:00", "12:00:00-17:30:00" }, read.EnumerateArray().Select(z => z.GetProperty("From").GetString() + "-" + z.GetProperty("To").GetString()));
            Assert.Equal(627, Code(Run("CLTalriliaSDK SetDeviceTNA " + id + " [{\"From\":\"12:00:00\",\"To\":\"08:00:00\",\"LabelID\":1}]")));
            Assert.Equal(79, Code(Run("CLTalriliaSDK GetDeviceTNA 799")));
            Assert.Equal(79, Code(Run("CLTalriliaSDK SetDeviceTNA 799 " + zones)));
        }

        [Fact]
        public void EnrollUserToDeviceSendsUsersCardsFingersAndFaces()
        {
            uint id = Device(713);
            // Per-user codes follow the request order. 71301 and 71302 succeed, and 71303, with an
            // empty PIN and no card or template, gives 573. 71399 was never inserted (49), and
            // 5000000000, above UInt32.MaxValue, gives 533.
            DbUser(71301, "Ali", "1234", 555, 2);
            DbUser(71302, "Sara", "abc", 0, 1, 1);
            DbUser(71303, "Nobody", "", 0, 0);
            JsonElement users = Enroll(id, 71301, 71302, 71303, 71399, 5000000000);
            Assert.Equal(new[] { 1000, 1000, 573, 49, 533 }, users.EnumerateArray().Select(u => u.GetProperty("ResultCode").GetInt32()));
            Assert.Equal(2, User(users, 71301).GetProperty("SuccessTransferedFingerCount").GetInt32());

            JsonElement held = TerminalUsers(id);
            // The terminal holds Ali's one card, 555.
            Assert.Equal(1, User(held, 71301).GetProperty("cards").GetArrayLength());
            Assert.Equal(555UL, User(held, 71301).GetProperty("cards")[0].GetProperty("CardID").GetUInt64());
            // Only the fingers are read from the database for the upload, not the faces.
            Assert.Equal(0, User(held, 71302).GetProperty("NumOfFaceType").GetInt32());
            Assert.Equal(79, Code(Run("CLTalriliaSDK EnrollUserToDevice 799 " + Checked(71301))));
        }

        [Fact]
        public void EnrollStopsPastThreeThousandTemplates()
        {
            uint id = Device(714);
            List<ulong> many = new List<ulong>();
            // Each of the 13 users has 231 fingers. All 13 make 3003 templates and give 650, while
            // 12 make 2772 and are enrolled. Adding the 13th to those reaches 3003 again and gives
            // 650.
            for (ulong u = 0; u < 13; u++)
            {
                DbUser(71400 + u, "U" + u, "", 0, 231);
                many.Add(71400 + u);
            }
            Assert.Equal(650, Code(Run("CLTalriliaSDK EnrollUserToDevice " + id + " " + Checked(many.ToArray()))));
            Enroll(id, many.Take(12).ToArray());
            Assert.Equal(650, Code(Run("CLTalriliaSDK EnrollUserToDevice " + id + " " + Checked(71412))));
        }

        [Fact]
        public void GetUsersListMarksEachUserAgainstTheDatabase()
        {
            uint id = Device(716);
            DbUser(71601, "Same", "11", 601, 1);
            DbUser(71602, "Renamed", "22", 0, 2);
            DbUser(71603, "Gone", "", 0, 1);
            DbUser(71604, "OtherCard", "", 604, 1);
            Enroll(id, 71601, 71602, 71603, 71604);
            // After enrolment the database changes: 71602 is renamed, 71603 deleted, and 71604's
            // card becomes 6040. The list then marks 71601 as 1, 71602 as 3 with NameIsDiff but
            // not NumOfFingersIsDiff, and 71603 as 0, and flags CardNOIsDiff for 71604.
            Sql("UPDATE tblUsers SET Name = 'New name' WHERE User_ID = 71602");
            Sql("DELETE FROM tblUsers WHERE User_ID = 71603");
            Sql("UPDATE tblUser_Cards SET CardID = 6040 WHERE User_ID = 71604");

            JsonElement users = TerminalUsers(id);
            Assert.Equal(1, User(users, 71601).GetProperty("StatusInDataBase").GetInt32());
            Assert.Equal(3, User(users, 71602).GetProperty("StatusInDataBase").GetInt32());
            Assert.True(User(users, 71602).GetProperty("StatusInDataBaseDetail").GetProperty("NameIsDiff").GetBoolean());
            Assert.False(User(users, 71602).GetProperty("StatusInDataBaseDetail").GetProperty("NumOfFingersIsDiff").GetBoolean());
            Assert.Equal(0, User(users, 71603).GetProperty("StatusInDataBase").GetInt32());
            Assert.True(User(users, 71604).GetProperty("StatusInDataBaseDetail").GetProperty("CardNOIsDiff").GetBoolean());
            Assert.Equal(79, Code(Run("CLTalriliaSDK GetUsersList 799 RF_Talrilia")));
        }

        [Fact]
        public void GetUsersAndOtherDetailsFromDeviceAddsOverwritesMergesAndMovesUsers()
        {
            uint id = Device(717);
            DbUser(71701, "New", "1", 701, 2);
            DbUser(71702, "Over", "2", 702, 1);
            DbUser(71703, "Merge", "3", 703, 3);
            DbUser(71704, "Both", "4", 0, 1);
            DbUser(71705, "Known", "5", 0, 1);
            Enroll(id, 71701, 71702, 71703, 71704, 71705);
            // The database is then altered so each import mode has work to do: 71701 is removed
            // entirely, 71702 and 71703 are renamed, and 71703 keeps only finger 0.
            Sql("DELETE FROM tblUsers WHERE User_ID = 71701");
            Sql("DELETE FROM tblUserFingers WHERE User_ID = 71701");
            Sql("DELETE FROM tblUser_Cards WHERE User_ID = 71701");
            Sql("UPDATE tblUsers SET Name = 'Changed' WHERE User_ID IN (71702, 71703)");
            Sql("DELETE FROM tblUserFingers WHERE User_ID = 71703 AND FingerIndex > 0");
            Sql("INSERT OR IGNORE INTO tblParts (PartName) VALUES ('Office')");

            // The job is called directly so OverWrite, Merge and StatusInDataBase can be set per
            // user. It returns true with overall code 194, and 71704, with both Merge and
            // OverWrite, gives 548.
            List<CommonUserProperties> list = new List<CommonUserProperties>
            {
                new CommonUserProperties { UserID = 71701, Checked = true },
                new CommonUserProperties { UserID = 71702, Checked = true, OverWrite = true },
                new CommonUserProperties { UserID = 71703, Checked = true, Merge = true },
                new CommonUserProperties { UserID = 71704, Checked = true, Merge = true, OverWrite = true },
                new CommonUserProperties { UserID = 71705, Checked = true, StatusInDataBase = 1 }
            };
            ushort code = 0;
            Assert.True(new Talrilia.CLTalriliaSDK().GetUsersAndOtherDetailsFromDevice(list, id, "Office", ref code));
            Assert.Equal(194, code);
            Assert.Equal(new[] { 1000, 1000, 1000, 548, 1000 }, list.Select(u => (int)u.ResultCode));

            // 71701 is rebuilt from the terminal with its name, two finger templates and card 701,
            // and OverWrite restores 71702's name. Merge keeps 71703's new name but restores its
            // three fingers and its card. 71705 is moved to the Office part.
            Assert.Equal("New", Convert.ToString(Scalar("SELECT Name FROM tblUsers WHERE User_ID = 71701")));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 71701 AND TemplateType = @p0", Enums.UserBioMetricFlag.TalriliaFingerStand));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUser_Cards WHERE User_ID = 71701 AND CardID = 701"));
            Assert.Equal("Over", Convert.ToString(Scalar("SELECT Name FROM tblUsers WHERE User_ID = 71702")));
            Assert.Equal("Changed", Convert.ToString(Scalar("SELECT Name FROM tblUsers WHERE User_ID = 71703")));
            Assert.Equal(3, Count("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 71703"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUser_Cards WHERE User_ID = 71703"));
            Assert.Equal(SQLSelectt.FindPartIDFromPartName("Office"), Convert.ToInt32(Scalar("SELECT PartID FROM tblUsers WHERE User_ID = 71705")));

            // Through the command, Id 799 gives 79, a device with template type NotDefined gives
            // 525, and one with card type Unknown gives 545.
            string users = Checked(71701);
            Assert.Equal(79, Code(Run("CLTalriliaSDK GetUsersAndOtherDetailsFromDevice " + users + " 799 Office")));
            Assert.Equal(525, Code(Run("CLTalriliaSDK GetUsersAndOtherDetailsFromDevice " + users + " " + Device(718, template: Enums.UserBioMetricFlag.NotDefined) + " Office")));
            Assert.Equal(545, Code(Run("CLTalriliaSDK GetUsersAndOtherDetailsFromDevice " + users + " " + Device(719, card: Enums.CardType.Unknown) + " Office")));
        }

        static object Scalar(string sql, params object[] values)
        {
            // Returns the raw first value, for columns that are not counts.
            using (SqliteConnection con = DataBase.Open())
            {
                return DataBase.Command(con, sql, values).ExecuteScalar();
            }
        }

        [Fact]
        public void DeleteUserFromDeviceAndDeleteAllUsers()
        {
            uint id = Device(720);
            DbUser(72001, "A", "", 0, 1);
            DbUser(72002, "B", "", 0, 1);
            Enroll(id, 72001, 72002);
            // A list with 72001 and an out-of-range Id still gives 1000 and leaves only 72002. For
            // 799 a nonempty list gives 79, but an empty one gives 1000.
            Assert.Equal(1000, Code(Run("CLTalriliaSDK DeleteUserFromDevice " + id + " [72001,5000000000]")));
            Assert.Equal(new[] { 72002UL }, TerminalUsers(id).EnumerateArray().Select(u => u.GetProperty("UserID").GetUInt64()));
            Assert.Equal(1000, Code(Run("CLTalriliaSDK DeleteAllUsers " + id)));
            Assert.Equal(0, TerminalUsers(id).GetArrayLength());
            Assert.Equal(79, Code(Run("CLTalriliaSDK DeleteUserFromDevice 799 [1]")));
            Assert.Equal(1000, Code(Run("CLTalriliaSDK DeleteUserFromDevice 799 []")));
            Assert.Equal(79, Code(Run("CLTalriliaSDK DeleteAllUsers 799")));
        }

        static string EnrolmentFile(string path, ulong first)
        {
            // Writes two users. The first has admin level, PIN 4321, card 8001, fingers 0 and 1,
            // one face and a base64 JPEG image; the second has only finger 3.
            string face = Convert.ToBase64String(new byte[] { 9, 9, 9 });
            File.WriteAllText(path, "[{\"userID\":" + first + ",\"name\":\"Reza\",\"AdminLevel\":1,\"isActivePassword\":true,\"Password\":4321,\"Card\":8001,"
                + "\"fingers\":[{\"index\":0,\"template\":\"AQID\"},{\"index\":1,\"template\":\"BAUG\"}],\"faces\":[{\"template\":\"" + face + "\"}],"
                + "\"image\":\"/9j/4AAQ\"},{\"userID\":" + (first + 1) + ",\"name\":\"Mina\",\"fingers\":[{\"index\":3,\"template\":\"BwgJ\"}]}]");
            return path;
        }

        [Fact]
        public void UsersAreReadFromAnEnrolmentFile()
        {
            Server.Start();
            string path = EnrolmentFile(Path.Combine(Server.Folder, "talrilia-enroll.json"), 72101);
            // Only 72102 is in the database, so the statuses read 0 and 1. The detail shows the
            // first user's two fingers, and a missing file gives 694 for both jobs.
            DbUser(72102, "Mina", "", 0, 1);
            JsonElement r = Run("CLTalriliaSDK GetUsersFromFile " + path + " RF_Talrilia");
            Assert.Equal(1000, Code(r));
            Assert.Equal(new[] { 0, 1 }, r.GetProperty("listUsers").EnumerateArray().Select(u => u.GetProperty("StatusInDataBase").GetInt32()));
            Assert.Equal(694, Code(Run("CLTalriliaSDK GetUsersFromFile " + path + ".missing RF_Talrilia")));

            JsonElement details = Run("CLTalriliaSDK GetUsersDetailFromFile " + path + " RF_Talrilia");
            Assert.Equal(1000, Code(details));
            Assert.Equal(2, details.GetProperty("listUsers")[0].GetProperty("fingerCount").GetInt32());
            Assert.Equal(694, Code(Run("CLTalriliaSDK GetUsersDetailFromFile " + path + ".missing RF_Talrilia")));
        }

        [Fact]
        public void SaveImagefromFileWritesTheUserImage()
        {
            Server.Start();
            // The base64 image is decoded and written to UserImage/<userID>.jpg under the base
            // directory; here that is six JPEG header bytes.
            Assert.Equal("{ \"return\": true }", Server.Run("CLTalriliaSDK SaveImagefromFile {\"userID\":72201,\"image\":\"/9j/4AAQ\"}"));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10 }, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "UserImage", "72201.jpg")));
        }

        [Fact]
        public void GetUsersAndOtherDetailsFromFileImportsTheCheckedUsers()
        {
            Server.Start();
            // The file is written where the job reads it: the TempPartition letter, a colon, two
            // backslashes and ENROLLDB.ZIP. Both checked users are imported with code 194, and
            // 72301 arrives with its face row, card 8001 and image file.
            EnrolmentFile(GlobalVariabl.ServerSettings.TempPartition + ":\\\\ENROLLDB.ZIP", 72301);
            JsonElement r = Run("CLTalriliaSDK GetUsersAndOtherDetailsFromFile " + Checked(72301, 72302) + " " + (int)Enums.CardType.RF_Talrilia + " Office true");
            Assert.Equal(194, Code(r));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM tblUsers WHERE User_ID IN (72301, 72302)"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 72301 AND TemplateType = @p0", Enums.UserBioMetricFlag.TalriliaFaceStand));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUser_Cards WHERE User_ID = 72301 AND CardID = 8001"));
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "UserImage", "72301.jpg")));
        }

        [Fact]
        public void ScanCardAndScanFaceReadWhatIsHeldToTheTerminal()
        {
            uint id = Device(724);
            string terminal = " " + id + " 127.0.0.1 " + Port(id) + " 0";
            Run("CLTalriliaSDK TestConnectionToDevice" + terminal);
            // The card and face are pushed for the terminal's address and port, then read by
            // ScanCard and ScanFace.
            Push("card 127.0.0.1:" + Port(id) + " 4242", "face 127.0.0.1:" + Port(id) + " " + Convert.ToBase64String(new byte[] { 5, 6, 7 }));
            JsonElement card = Run("CLTalriliaSDK ScanCard" + terminal);
            Assert.Equal(1000, Code(card));
            Assert.Equal(4242u, card.GetProperty("CardID").GetUInt32());
            JsonElement face = Run("CLTalriliaSDK ScanFace" + terminal);
            Assert.Equal(1000, Code(face));
            Assert.Equal(Convert.ToBase64String(new byte[] { 5, 6, 7 }), face.GetProperty("face").GetProperty("FaceTemplates").GetString());

            // A pushed card of 0 gives 647, and password 9 gives 65 for both scans.
            Push("card 127.0.0.1:" + Port(id) + " 0");
            Assert.Equal(647, Code(Run("CLTalriliaSDK ScanCard" + terminal)));
            Assert.Equal(65, Code(Run("CLTalriliaSDK ScanCard " + id + " 127.0.0.1 " + Port(id) + " 9")));
            Assert.Equal(65, Code(Run("CLTalriliaSDK ScanFace " + id + " 127.0.0.1 " + Port(id) + " 9")));
        }
    }
}
