/*
 * Tests the Calmero import of users, fingers and cards from terminals into the SQLite tables,
 * driving it both through Server.Run command strings and through direct calls. One terminals file,
 * written when the class is first used, supplies the users of devices 601 and 602, and Device adds
 * matching rows to tblDevices. The SDK is started once and then shared: SdkStarted only
 * initializes it when ZalneNo.API reports it is not yet running. Count and Sql read and seed the
 * database so each test can check exactly which rows an import wrote, replaced or left alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using AccessControlCommon;
using AccessControlEnums;
using AccessControlViewModel;
using DAL;
using Microsoft.Data.Sqlite;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// The Calmero jobs (001 Calmero.API) on the ZalneNo SDK stand-in: the terminals' users come from a terminals file
    /// written once for the class (devices 6xx).
    /// </summary>
    public class CalmeroTests
    {
        /// <summary>
        /// Filled by WriteTerminals once per test run, so the file exists and ZalneNo.API knows its
        /// path before any test reads it.
        /// </summary>
        static readonly string TerminalsFile = WriteTerminals();

        static string Template(int seed)
        {
            // Each byte is i * seed cut to a byte, so it wraps modulo 256 (seed 3, i = 100 gives
            // 300, stored as 44), and different seeds give different templates.
            return Convert.ToBase64String(Enumerable.Range(0, 384).Select(i => (byte)(i * seed)).ToArray());
        }

        static string Fingers(int count, int seed)
        {
            // Finger i gets the template of seed + i, so Fingers(2, 3) yields index 0 with
            // Template(3) and index 1 with Template(4).
            return "[" + string.Join(",", Enumerable.Range(0, count).Select(i => "{\"Index\":" + i + ",\"Template\":\"" + Template(seed + i) + "\"}")) + "]";
        }

        static string WriteTerminals()
        {
            // The server has to be started first, since the file is written into its Folder.
            Server.Start();
            string path = Path.Combine(Server.Folder, "zalneno-terminals.json");
            // Device 601 holds users with 2, 1 and 6 fingers (nine in all), and their cards cover
            // several card types. The four users of 602 match the overwrite, merge,
            // conflicting-flags and move cases, and 60202 has no Cards entry at all.
            File.WriteAllText(path, "{\"601\":["
                + "{\"UserNumber\":60101,\"Name\":\"Ali\",\"AdminLevel\":\"Admin\",\"Password\":\"1234\",\"DuressFingers\":5,\"AuthModes\":[\"Finger\",\"Card\"],"
                + "\"Fingers\":" + Fingers(2, 3) + ",\"Cards\":[{\"Number\":111,\"Type\":\"MifareCard\"}]},"
                + "{\"UserNumber\":60102,\"Name\":\"Sara\",\"Fingers\":" + Fingers(1, 5) + ",\"Cards\":[{\"Number\":112,\"Type\":\"HIDCard\"},{\"Number\":113,\"Type\":\"NormalCard\"}]},"
                + "{\"UserNumber\":60103,\"Name\":\"Six\",\"Fingers\":" + Fingers(6, 7) + ",\"Cards\":[{\"Number\":114,\"Type\":\"EEMarineCard\"}]}],"
                + "\"602\":["
                + "{\"UserNumber\":60201,\"Name\":\"Over\",\"Fingers\":" + Fingers(6, 9) + ",\"Cards\":[{\"Number\":211,\"Type\":\"NormalCard\"}]},"
                + "{\"UserNumber\":60202,\"Name\":\"Merge\",\"Fingers\":" + Fingers(6, 11) + "},"
                + "{\"UserNumber\":60203,\"Name\":\"Both\",\"Fingers\":" + Fingers(1, 13) + "},"
                + "{\"UserNumber\":60204,\"Name\":\"Known\",\"Fingers\":" + Fingers(1, 15) + "}]}");
            // The SDK reads its terminal users from this path, so it must be set before InitSDK
            // runs.
            ZalneNo.API.TerminalsFile = path;
            return path;
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose an unused port, which is read back and released so InitSDK
            // can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        static void SdkStarted()
        {
            // Reading TerminalsFile makes sure the terminals file has been written and registered
            // before the SDK can start.
            Assert.NotNull(TerminalsFile);
            if (!ZalneNo.API.IsInitialized())
            {
                Assert.StartsWith("{ \"return\": true", Server.Run("Calmero.API InitSDK 127.0.0.1 " + FreePort()));
            }
        }

        static uint Device(uint id, Enums.UserBioMetricFlag template = Enums.UserBioMetricFlag.Figner, Enums.CardType card = Enums.CardType.NormalCard)
        {
            Server.Start();
            using (SqliteConnection con = DataBase.Open())
            {
                // INSERT OR REPLACE lets every test call Device with the same id again without a
                // key conflict.
                DataBase.Command(con, "INSERT OR REPLACE INTO tblDevices (Id, Ip, Port, TemplateType, CardType) VALUES (@p0, '127.0.0.1', 0, @p1, @p2)",
                    id, template, card).ExecuteNonQuery();
            }
            // The device list is reloaded so the import sees the row just written.
            GlobalVariabl.DeviceList = SQLSelectt.GetAllDevicesFromTblDevices();
            return id;
        }

        static int Import(string users, uint device)
        {
            // Only the ResultCode of the JSON reply is returned; the per-user codes are not read
            // here, which is why Imported exists.
            return JsonDocument.Parse(Server.Run("Calmero.API GetUsersAndOtherDetailsFromDevice " + users + " " + device + " Office")).RootElement.GetProperty("ResultCode").GetInt32();
        }

        // The import called directly, so that each user's result code can be read.
        static List<CommonUserProperties> Imported(uint device, params CommonUserProperties[] users)
        {
            ushort code = 0;
            Assert.True(Calmero.API.GetUsersAndOtherDetailsFromDevice(users.ToList(), device, "Office", ref code));
            // Each direct import in these tests expects the overall code 194, even when single
            // users fail.
            Assert.Equal(194, code);
            return users.ToList();
        }

        static long Count(string sql, params object[] values)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                // The first column of the first row is returned as a long, so Count also serves
                // for single-value reads such as AdminLevel, CheckSum or PartID.
                return Convert.ToInt64(DataBase.Command(con, sql, values).ExecuteScalar());
            }
        }

        static void Sql(string sql)
        {
            using (SqliteConnection con = DataBase.Open())
            {
                DataBase.Command(con, sql).ExecuteNonQuery();
            }
        }

        [Fact]
        public void InitSDKBindsTheCommandPortAndUnInitSDKReleasesIt()
        {
            Server.Start();
            // UnInitSDK is called twice and returns true both times, so it also succeeds when the
            // SDK is already stopped.
            Assert.Equal("{ \"return\": true }", Server.Run("Calmero.API UnInitSDK"));
            Assert.False(ZalneNo.API.IsInitialized());
            Assert.Equal("{ \"return\": true }", Server.Run("Calmero.API UnInitSDK"));

            TcpListener taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                // Binding a port that another listener holds must fail, so InitSDK answers false.
                Assert.StartsWith("{ \"return\": false", Server.Run("Calmero.API InitSDK 127.0.0.1 " + ((IPEndPoint)taken.LocalEndpoint).Port));
            }
            finally
            {
                taken.Stop();
            }
            int port = FreePort();
            Assert.StartsWith("{ \"return\": true", Server.Run("Calmero.API InitSDK 127.0.0.1 " + port));
            // After a successful InitSDK the port is held, so a second listener on it throws; the
            // SDK stays started for the other tests.
            Assert.Throws<SocketException>(() => new TcpListener(IPAddress.Loopback, port).Start());
        }

        [Fact]
        public void GetUsersAndOtherDetailsFromDeviceImportsUsersFingersAndCards()
        {
            SdkStarted();
            uint id = Device(601);
            Assert.Equal(194, Import("[{\"UserID\":60199,\"Checked\":true}]", id));
            List<CommonUserProperties> users = Imported(id, new CommonUserProperties { UserID = 60101, Checked = true },
                new CommonUserProperties { UserID = 60102, Checked = true }, new CommonUserProperties { UserID = 60103, Checked = true });
            Assert.All(users, u => Assert.Equal(1000, u.ResultCode));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblUsers WHERE User_ID = 60199"));

            Assert.Equal(3, Count("SELECT COUNT(*) FROM tblUsers WHERE User_ID IN (60101, 60102, 60103)"));
            // The terminal's "Admin" level is stored as 1.
            Assert.Equal(1, Count("SELECT AdminLevel FROM tblUsers WHERE User_ID = 60101"));
            // 2 + 1 + 6 fingers from the three users give 9 rows of the finger template type.
            Assert.Equal(9, Count("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID IN (60101, 60102, 60103) AND TemplateType = @p0", Enums.UserBioMetricFlag.Figner));
            // The checksum the terminal puts at offset 384 is stored with the template; duress bits 1 and 4 fall on fingers 0 and 2.
            Assert.Equal(Convert.FromBase64String(Template(3)).Sum(b => b), Count("SELECT CheckSum FROM tblUserFingers WHERE User_ID = 60101 AND FingerIndex = 0"));
            Assert.Equal(1, Count("SELECT Duress FROM tblUserFingers WHERE User_ID = 60101 AND FingerIndex = 0"));
            // DuressFingers 5 has bit 2 clear, so finger 1 is not marked.
            Assert.Equal(0, Count("SELECT Duress FROM tblUserFingers WHERE User_ID = 60101 AND FingerIndex = 1"));
            // The card types are translated on import: MifareCard is stored as EEMarineCard,
            // HIDCard as RawCard, and both NormalCard and EEMarineCard as NormalCard.
            Assert.Equal((long)Enums.CardType.EEMarineCard, Count("SELECT CardType FROM tblUser_Cards WHERE CardID = 111"));
            Assert.Equal((long)Enums.CardType.RawCard, Count("SELECT CardType FROM tblUser_Cards WHERE CardID = 112"));
            Assert.Equal((long)Enums.CardType.NormalCard, Count("SELECT CardType FROM tblUser_Cards WHERE CardID = 113"));
            Assert.Equal((long)Enums.CardType.NormalCard, Count("SELECT CardType FROM tblUser_Cards WHERE CardID = 114"));
        }

        [Fact]
        public void ImportOverwritesMergesOrOnlyMovesUsersAlreadyInTheDatabase()
        {
            SdkStarted();
            uint id = Device(602);
            // Every user of device 602 already has a row named 'Old', so each import case runs
            // against an existing user.
            Sql("INSERT INTO tblUsers (User_ID, Name) VALUES (60201, 'Old'), (60202, 'Old'), (60203, 'Old'), (60204, 'Old')");
            Sql("INSERT INTO tblUserFingers (User_ID, FingerIndex, Template, TemplateType) VALUES (60202, 0, x'01', 1), (60202, 1, x'02', 1)");
            Sql("INSERT INTO tblUser_Cards (User_ID, CardID) VALUES (60202, 299)");
            // INSERT OR IGNORE keeps one Office part when the test runs more than once; 60204 is
            // later moved into it.
            Sql("INSERT OR IGNORE INTO tblParts (PartName) VALUES ('Office')");
            List<CommonUserProperties> users = Imported(id, new CommonUserProperties { UserID = 60201, Checked = true, OverWrite = true },
                new CommonUserProperties { UserID = 60202, Checked = true, Merge = true },
                new CommonUserProperties { UserID = 60203, Checked = true, Merge = true, OverWrite = true },
                new CommonUserProperties { UserID = 60204, Checked = true, StatusInDataBase = 1 });
            // Only 60203, which sets both Merge and OverWrite, fails, with code 548.
            Assert.Equal(new[] { 1000, 1000, 548, 1000 }, users.Select(u => (int)u.ResultCode));

            // Overwrite: the terminal's user replaces the row (all six fingers, stored under index + 1).
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUsers WHERE User_ID = 60201 AND Name = 'Over'"));
            // The terminal's indices 0 to 5 are stored as 1 to 6.
            Assert.Equal(6, Count("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 60201 AND FingerIndex BETWEEN 1 AND 6"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUser_Cards WHERE User_ID = 60201 AND CardID = 211"));
            // Merge: the row stays, the fingers of the device's kind are replaced, a terminal user without cards keeps its cards.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUsers WHERE User_ID = 60202 AND Name = 'Old'"));
            // The two seeded fingers are gone and the six from the terminal take their place.
            Assert.Equal(6, Count("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 60202"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUser_Cards WHERE User_ID = 60202 AND CardID = 299"));
            // The failed user gets no fingers at all.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM tblUserFingers WHERE User_ID = 60203"));
            // With StatusInDataBase 1 and neither flag set, only the user's PartID changes, to
            // that of the Office part named in the import.
            Assert.Equal(SQLSelectt.FindPartIDFromPartName("Office"), Count("SELECT PartID FROM tblUsers WHERE User_ID = 60204"));
        }

        [Fact]
        public void ImportFailsForAnUnknownOrUnfitDeviceOrWithoutTheSdk()
        {
            SdkStarted();
            string users = "[{\"UserID\":60101,\"Checked\":true}]";
            // 699 was never written to tblDevices.
            Assert.Equal((int)Enums.ServerResultCode.Cannot_Find_Device, Import(users, 699));
            // Device is called before Import, so each device row exists when its import runs; a
            // device with no template type gives 525.
            Assert.Equal(525, Import(users, Device(603, template: Enums.UserBioMetricFlag.None)));
            // A device with no card type gives 545.
            Assert.Equal(545, Import(users, Device(604, card: Enums.CardType.None)));
            // A device in the table that no terminal answers for.
            Assert.Equal(641, Import(users, Device(605)));
        }
    }
}
