/*
 * Drives the SDK's typed commands end to end: each test builds a text command line, hands it to
 * Server.Run, parses the JSON reply and checks both the reply and the state of the in-process
 * Terminal objects it talked to. Both terminals are static, so persons, logs, settings and flags
 * persist from test to test. Tests therefore pick distinct person numbers, clear the lists with
 * Empty where exact counts matter, and restore flags such as V1 in finally blocks. Seed writes
 * persons straight into a terminal to set up reads, while User builds the JSON a client sends to
 * enroll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using PriraToSimulator;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// 008 PriraTo.SDK through the typed commands, against two terminal simulators started for the class.
    /// </summary>
    public class PriraToTests
    {
        /// <summary>
        /// Source terminal for most tests; its listening port is read from Port whenever a command
        /// line is built.
        /// </summary>
        static readonly Terminal sim = new Terminal(0);
        /// <summary>
        /// Second terminal, used only as the copy target in the device-to-device test.
        /// </summary>
        static readonly Terminal other = new Terminal(0);
        static string At => " 1 127.0.0.1 " + sim.Port + " ";

        /// <summary>
        /// Every command must answer with a JSON object; StartsWith fails with the raw output in
        /// view if Server.Run returned anything else, before parsing could throw a less readable
        /// error.
        /// </summary>
        static JsonElement Run(string command)
        {
            string output = Server.Run(command);
            Assert.StartsWith("{", output);
            return JsonDocument.Parse(output).RootElement;
        }

        /// <summary>
        /// Passes when return is true and ResultCode matches; listing commands finish with
        /// GP_PacketFinish and enrolls with GP_CommandExecuteSuccessfully, so those callers pass
        /// the code. The whole reply is the assertion message, so a failure shows it.
        /// </summary>
        static void AssertOk(JsonElement r, string code = "GP_SUCCESS")
        {
            Assert.True(r.GetProperty("return").GetBoolean(), r.ToString());
            Assert.Equal(code, r.GetProperty("ResultCode").GetString());
        }

        /// <summary>
        /// Counterpart of AssertOk for replies whose return is false, also pinning the specific
        /// error code.
        /// </summary>
        static void AssertFails(JsonElement r, string code)
        {
            Assert.False(r.GetProperty("return").GetBoolean(), r.ToString());
            Assert.Equal(code, r.GetProperty("ResultCode").GetString());
        }

        /// <summary>
        /// Places a person directly in the terminal, replacing any with the same number, so read
        /// commands have known data without an enroll command. Template seeds come in pairs,
        /// template then confirm, so FingersCount is half the seed count: seeds 1, 2, 3, 4 give two
        /// fingers.
        /// </summary>
        static Person Seed(Terminal t, long number, uint card, params int[] templateSeeds)
        {
            Person p = new Person { Number = number, Card = card, AuthMode = 2, AdminLevel = 3, Relay = 2, Group = 1, FingersCount = (byte)(templateSeeds.Length / 2) };
            p.Templates.AddRange(templateSeeds.Select(Terminal.Template));
            // Edits are made under the terminal's Lock so they do not interleave with other code
            // holding it.
            lock (t.Lock)
            {
                t.Persons.RemoveAll(x => x.Number == number);
                t.Persons.Add(p);
            }
            return p;
        }

        /// <summary>
        /// Clears persons and logs for tests that assert exact counts or ordering; settings and
        /// flags are left as they are.
        /// </summary>
        static void Empty(Terminal t)
        {
            lock (t.Lock)
            {
                t.Persons.Clear();
                t.Logs.Clear();
            }
        }

        /// <summary>
        /// Builds the enroll JSON for one person; each finger seed s yields template Template(s)
        /// and confirm Template(s + 1000), so User(61, 6100, 11, 12) carries templates 11, 1011, 12
        /// and 1012 in that order.
        /// </summary>
        static string User(long number, uint card, params int[] fingerSeeds)
        {
            return JsonSerializer.Serialize(new
            {
                PersonNumber = number,
                Password = 1234,
                CardID = card,
                AuthMode = "CardOrFinger",
                AdminLevel = "NormalUser",
                FingersCount = fingerSeeds.Length,
                AccessRelay = "Relay1",
                Group = 4,
                Fingers = fingerSeeds.Select(s => new { template = Terminal.Template(s), templateConfirm = Terminal.Template(s + 1000) })
            });
        }

        [Fact]
        public void TestConnectionGivesModelAndName()
        {
            JsonElement r = Run("SDK TestConnection" + At);
            AssertOk(r);
            Assert.Equal(5, r.GetProperty("DeviceType").GetInt32());
            Assert.Equal(2, r.GetProperty("DeviceName").GetInt32());
        }

        [Fact]
        public void SetTimeAndSetDateAreReadBack()
        {
            AssertOk(Run("SDK SetDate" + At + "2024-06-01T00:00:00"));
            AssertOk(Run("SDK SetTime" + At + "2024-06-01T08:09:10"));
            JsonElement time = Run("SDK GetTime" + At);
            AssertOk(time);
            // GetTime returns only the time of day, so the date part comes back as 2000-01-01; the
            // prefix stops at the tens of seconds so a tick during the round trip, anywhere from
            // 08:09:10 to 08:09:19, still passes.
            Assert.StartsWith("2000-01-01T08:09:1", time.GetProperty("time").GetString());
            JsonElement date = Run("SDK GetDate" + At);
            AssertOk(date);
            Assert.Equal("2024-06-01T00:00:00", date.GetProperty("Date").GetString());
        }

        [Fact]
        public void DisablePeripheralThenEnablePeripheral()
        {
            AssertOk(Run("SDK DisablePeripheral" + At + "60000"));
            // The test only requires DisabledUntil to lie in the future after disabling and in the
            // past after enabling.
            Assert.True(sim.DisabledUntil > DateTime.Now);
            AssertOk(Run("SDK EnablePeripheral" + At));
            Assert.True(sim.DisabledUntil < DateTime.Now);
        }

        [Fact]
        public void ShowMessageThenClearIt()
        {
            // Text and style follow the address as separate words, the text quoted so its space
            // survives splitting; KM_Information is expected to arrive as kind 3.
            AssertOk(Run("SDK ShowMessage" + At + "\"Welcome back\" KM_Information SMA_Fixed"));
            Assert.Equal("Welcome back", sim.Message);
            Assert.Equal(3, sim.MessageKind);
            // An empty quoted text with SMA_Clear blanks the terminal's message.
            AssertOk(Run("SDK ShowMessage" + At + "\"\" KM_OK SMA_Clear"));
            Assert.Equal("", sim.Message);
        }

        [Fact]
        public void SetBackgroundSendsTheImageAndRefusesAFileWhoseHeaderDisagrees()
        {
            byte[] image = Enumerable.Range(0, 800).Select(i => (byte)(i * 7)).ToArray();
            string path = Path.Combine(Server.Folder, "background.bin");
            // The file is a header of three little-endian ints, the first being 800 to match the
            // image length, followed by the image; only the image bytes must reach the terminal.
            File.WriteAllBytes(path, BitConverter.GetBytes(800).Concat(BitConverter.GetBytes(20)).Concat(BitConverter.GetBytes(40)).Concat(image).ToArray());
            AssertOk(Run("SDK SetBackground" + At + path));
            Assert.Equal(image, sim.Background.ToArray());

            // Same header but only 100 image bytes, so the declared length disagrees with the data
            // and the command fails with GP_ERR_InvalidFile.
            File.WriteAllBytes(path, BitConverter.GetBytes(800).Concat(BitConverter.GetBytes(20)).Concat(BitConverter.GetBytes(40)).Concat(image.Take(100)).ToArray());
            AssertFails(Run("SDK SetBackground" + At + path), "GP_ERR_InvalidFile");
        }

        [Fact]
        public void GetNumUsersAndGetAllUsersOverSeveralPages()
        {
            Empty(sim);
            // On an empty terminal the listing still succeeds, with an empty persons array.
            JsonElement none = Run("SDK GetAllUsers_10" + At);
            AssertOk(none);
            Assert.Equal(0, none.GetProperty("persons").GetArrayLength());
            // 25 persons make the listing span several pages; numbers 101 to 125, cards 5001 to
            // 5025.
            for (int i = 1; i <= 25; i++)
            {
                Seed(sim, 100 + i, (uint)(5000 + i));
            }
            JsonElement count = Run("SDK GetNumUsers" + At);
            AssertOk(count);
            Assert.Equal(25, count.GetProperty("NumOfUser").GetInt32());
            // Both listing forms must return every person in number order and finish with
            // GP_PacketFinish; the Relay value 2 set by Seed comes back named Relay1.
            foreach (string method in new[] { "GetAllUsers_10", "GetAllUsers" })
            {
                JsonElement all = Run("SDK " + method + At);
                AssertOk(all, "GP_PacketFinish");
                List<JsonElement> persons = all.GetProperty("persons").EnumerateArray().ToList();
                Assert.Equal(Enumerable.Range(101, 25), persons.Select(p => p.GetProperty("PersonNumber").GetInt32()));
                Assert.Equal(5025u, persons[24].GetProperty("CardID").GetUInt32());
                Assert.Equal("Relay1", persons[0].GetProperty("AccessRelay").GetString());
            }
        }

        [Fact]
        public void GetUserInfo_10ReadsTheRecordAndTheTemplates()
        {
            // Person 31 has two fingers from seeds 1 to 4; person 32 has none, and reading it must
            // still succeed with its card.
            Seed(sim, 31, 3100, 1, 2, 3, 4);
            Seed(sim, 32, 3200);
            JsonElement r = Run("SDK GetUserInfo_10" + At + "{\"PersonNumber\":31}");
            AssertOk(r);
            JsonElement p = r.GetProperty("personinfo");
            Assert.Equal(3100u, p.GetProperty("CardID").GetUInt32());
            Assert.Equal(2, p.GetProperty("FingersCount").GetInt32());
            // Fingers[1] is the second pair: template from seed 3, confirm from seed 4.
            Assert.Equal(Terminal.Template(3), p.GetProperty("Fingers")[1].GetProperty("template").GetBytesFromBase64());
            Assert.Equal(Terminal.Template(4), p.GetProperty("Fingers")[1].GetProperty("templateConfirm").GetBytesFromBase64());

            JsonElement none = Run("SDK GetUserInfo_10" + At + "{\"PersonNumber\":32}");
            AssertOk(none);
            Assert.Equal(3200u, none.GetProperty("personinfo").GetProperty("CardID").GetUInt32());
        }

        [Fact]
        public void GetUserInfo_10OfAListFillsEachPerson()
        {
            Seed(sim, 41, 4100, 5, 6);
            Seed(sim, 42, 4200);
            // A JSON array instead of an object selects the list form, answered under personinfos
            // in request order.
            JsonElement r = Run("SDK GetUserInfo_10" + At + "[{\"PersonNumber\":41},{\"PersonNumber\":42}]");
            AssertOk(r);
            JsonElement list = r.GetProperty("personinfos");
            Assert.Equal(4100u, list[0].GetProperty("CardID").GetUInt32());
            Assert.Equal(Terminal.Template(6), list[0].GetProperty("Fingers")[0].GetProperty("templateConfirm").GetBytesFromBase64());
            Assert.Equal(4200u, list[1].GetProperty("CardID").GetUInt32());
        }

        [Fact]
        public void GetUserInfoOfTheOlderFormReadsChunkedTemplates()
        {
            Seed(sim, 51, 5100, 7, 8);
            // V1 makes the terminal answer in the older form GetUserInfo expects; finally turns it
            // off again because sim is shared with the other tests.
            sim.V1 = true;
            try
            {
                JsonElement r = Run("SDK GetUserInfo" + At + "{\"PersonNumber\":51}");
                AssertOk(r);
                JsonElement finger = r.GetProperty("personinfo").GetProperty("Fingers")[0];
                Assert.Equal(Terminal.Template(7), finger.GetProperty("template").GetBytesFromBase64());
                // The older form reports a checksum for the confirm template: the sum of its bytes
                // kept to 16 bits, so a sum of 70000 becomes 4464.
                Assert.Equal(Terminal.Template(8).Sum(b => b) & 0xFFFF, finger.GetProperty("checkSumConfirm").GetInt32());
            }
            finally
            {
                sim.V1 = false;
            }
        }

        [Fact]
        public void EnrollUserV2StoresTheUserWithTemplatesAndRefusesSixFingers()
        {
            // A successful enroll answers GP_CommandExecuteSuccessfully rather than GP_SUCCESS.
            AssertOk(Run("SDK EnrollUserV2" + At + User(61, 6100, 11, 12) + " true"), "GP_CommandExecuteSuccessfully");
            Person p = sim.Persons.Single(x => x.Number == 61);
            Assert.Equal(6100u, p.Card);
            // Templates are stored as template then confirm per finger, in finger order.
            Assert.Equal(new[] { Terminal.Template(11), Terminal.Template(1011), Terminal.Template(12), Terminal.Template(1012) }, p.Templates);

            // Six fingers are refused with GP_ERR_FingerPrintCountInvalid and the person is not
            // stored.
            AssertFails(Run("SDK EnrollUserV2" + At + User(62, 6200, 1, 2, 3, 4, 5, 6) + " true"), "GP_ERR_FingerPrintCountInvalid");
            Assert.DoesNotContain(sim.Persons, x => x.Number == 62);
        }

        [Fact]
        public void EnrollUser_TenStoresOneUserWithoutFingers()
        {
            // A user without fingers, with false as the last argument, still enrolls with the
            // default success code.
            AssertOk(Run("SDK EnrollUser_Ten" + At + User(71, 7100) + " false"));
            Assert.Equal(7100u, sim.Persons.Single(x => x.Number == 71).Card);
        }

        [Fact]
        public void EnrollUser_TenOfAListGivesEachPersonItsResult()
        {
            // Person 80 already holds the pair from seeds 81 and 1081, so the second listed user,
            // whose one finger is seed 81 with confirm 1081, repeats it.
            Seed(sim, 80, 8000, 81, 1081);
            string list = "[" + User(81, 8100, 82) + "," + User(82, 8200, 81) + "]";
            JsonElement r = Run("SDK EnrollUser_Ten" + At + list + " true");
            AssertOk(r);
            JsonElement persons = r.GetProperty("personinfos");
            // Each list entry gets its own Result: 81 is stored, 82 is refused and not stored,
            // while the overall reply still succeeds.
            Assert.Equal("GP_CommandExecuteSuccessfully", persons[0].GetProperty("Result").GetString());
            Assert.Equal("GP_ERR_FingerIsRepetitive", persons[1].GetProperty("Result").GetString());
            Assert.Equal(2, sim.Persons.Single(x => x.Number == 81).Templates.Count);
            Assert.DoesNotContain(sim.Persons, x => x.Number == 82);
        }

        [Fact]
        public void DeleteUserAndDeleteAllUsers()
        {
            Seed(sim, 91, 9100);
            Seed(sim, 92, 9200);
            AssertOk(Run("SDK DeleteUser" + At + "91"));
            Assert.DoesNotContain(sim.Persons, x => x.Number == 91);
            // Deleting a number that no longer exists fails with GP_ERR_InvalidParameter.
            AssertFails(Run("SDK DeleteUser" + At + "91"), "GP_ERR_InvalidParameter");
            // DeleteAllUsers empties the terminal, including persons other tests left on it.
            AssertOk(Run("SDK DeleteAllUsers" + At));
            Assert.Empty(sim.Persons);
        }

        [Fact]
        public void EnablePersonReachesA36BitNumber()
        {
            // 0x300000005 needs 34 bits, more than a uint holds; the enable flag is checked on the
            // same Person object the terminal keeps.
            Person p = Seed(sim, 0x300000005, 9300);
            AssertOk(Run("SDK EnablePerson" + At + 0x300000005 + " false"));
            Assert.False(p.Enabled);
            AssertOk(Run("SDK EnablePerson" + At + 0x300000005 + " true"));
            Assert.True(p.Enabled);
            // 5 is only the low 32 bits of that number, so it names no stored person and fails.
            AssertFails(Run("SDK EnablePerson" + At + "5 true"), "GP_ERR_InvalidParameter");
        }

        [Fact]
        public void EnrollUserFromDeviceToDeviceCopiesUsersWithTemplates()
        {
            Empty(other);
            Seed(sim, 101, 10100, 21, 22);
            Seed(sim, 102, 10200);
            // Source terminal first, then destination, then the list of person numbers to copy.
            JsonElement r = Run("SDK EnrollUserFromDeviceToDevice 1 127.0.0.1 " + sim.Port + " 2 127.0.0.1 " + other.Port + " [{\"PersonNumber\":101},{\"PersonNumber\":102}]");
            AssertOk(r);
            Assert.Equal(new long[] { 101, 102 }, other.Persons.Select(x => x.Number).OrderBy(x => x));
            // Templates are copied with the person, in the same order.
            Assert.Equal(new[] { Terminal.Template(21), Terminal.Template(22) }, other.Persons.Single(x => x.Number == 101).Templates);
            Assert.Equal(10200u, other.Persons.Single(x => x.Number == 102).Card);

            // A null list makes the copy fail.
            Assert.False(Run("SDK EnrollUserFromDeviceToDevice 1 127.0.0.1 " + sim.Port + " 2 127.0.0.1 " + other.Port + " null").GetProperty("return").GetBoolean());
        }

        [Fact]
        public void ScanCardReadsThePresentedCard()
        {
            // With a card value of 0 the scan fails with GP_ERR_Unknown.
            sim.LiveCard = 0;
            AssertFails(Run("SDK ScanCard" + At), "GP_ERR_Unknown");
            sim.LiveCard = 123456;
            JsonElement r = Run("SDK ScanCard" + At);
            AssertOk(r);
            Assert.Equal(123456u, r.GetProperty("CardNo").GetUInt32());
        }

        [Fact]
        public void ScanTemplateInBothFormsAndWithConfirm()
        {
            sim.LiveFinger = Terminal.Template(33);
            // Expected checksum: byte sum of the template kept to 16 bits, the same rule as for
            // the older user info.
            int sum = sim.LiveFinger.Sum(b => b) & 0xFFFF;
            JsonElement r = Run("SDK ScanTemplate" + At);
            AssertOk(r);
            Assert.Equal(sim.LiveFinger, r.GetProperty("FingerTemplate").GetBytesFromBase64());
            Assert.Equal(sum, r.GetProperty("CheckSum").GetInt32());

            // Only the return flag is checked here; the scanned finger comes back as
            // templateConfirm.
            JsonElement confirm = Run("SDK ScanTemplateAndConfirm" + At);
            Assert.True(confirm.GetProperty("return").GetBoolean());
            Assert.Equal(sim.LiveFinger, confirm.GetProperty("finger").GetProperty("templateConfirm").GetBytesFromBase64());

            // ScanTemplateV1 runs with the terminal in V1 mode and must yield the same template
            // and checksum.
            sim.V1 = true;
            try
            {
                JsonElement v1 = Run("SDK ScanTemplateV1" + At);
                AssertOk(v1);
                Assert.Equal(sim.LiveFinger, v1.GetProperty("FingerTemplate").GetBytesFromBase64());
                Assert.Equal(sum, v1.GetProperty("CheckSum").GetInt32());
            }
            finally
            {
                sim.V1 = false;
            }
        }

        [Fact]
        public void GetAllLogsCountAndRecoverLogsInTheBothForms()
        {
            Empty(sim);
            // Seeded with AdminLevel 3 so the logs can report that level for this user.
            Seed(sim, 0x500000010, 1);
            for (int i = 0; i < 23; i++)
            {
                // Even i logs user 8, odd i logs the 36-bit number, and i becomes the EventID, so
                // EventID 1 belongs to 0x500000010.
                sim.AddLog(i % 2 == 0 ? 8 : 0x500000010, (byte)i);
            }
            JsonElement count = Run("SDK GetAllLogsCount" + At);
            AssertOk(count);
            Assert.Equal(23, count.GetProperty("LogsCount").GetInt32());

            // A wide window covers every log; the reply finishes with GP_PacketFinish.
            JsonElement logs = Run("SDK RecoverLogs_10" + At + "2001-01-01T00:00:00 2090-01-01T00:00:00");
            AssertOk(logs, "GP_PacketFinish");
            List<JsonElement> records = logs.GetProperty("Records").EnumerateArray().ToList();
            Assert.Equal(23, records.Count);
            Assert.Equal(0x500000010, records.Single(x => x.GetProperty("EventID").GetInt32() == 1).GetProperty("UserID").GetInt64());
            // The _10 form rebuilds the full number and reports admin level 3.
            Assert.Equal(3, records.Single(x => x.GetProperty("EventID").GetInt32() == 1).GetProperty("AccessLevel").GetInt32());

            JsonElement old = Run("SDK RecoverLogs" + At + "2001-01-01T00:00:00 2090-01-01T00:00:00");
            AssertOk(old, "GP_PacketFinish");
            // The older form keeps only the low 32 bits: 0x500000010 becomes 0x10.
            Assert.Equal(0x10, old.GetProperty("Records").EnumerateArray().Single(x => x.GetProperty("EventID").GetInt32() == 1).GetProperty("UserID").GetInt64());

            // A window containing no logs still succeeds, with an empty Records array.
            JsonElement none = Run("SDK RecoverLogs_10" + At + "2001-01-01T00:00:00 2001-01-02T00:00:00");
            AssertOk(none, "GP_PacketFinish");
            Assert.Equal(0, none.GetProperty("Records").GetArrayLength());
        }

        [Fact]
        public void RecoverLogsFromFlashReadsADumpBetweenExclusiveBounds()
        {
            DateTime start = new DateTime(2024, 1, 1);
            // Dump layout: a ushort record count of 4, 2113 padding bytes, then 12-byte records of
            // seconds since 2000-01-01, user number and four bytes whose third is the level.
            List<byte> dump = new List<byte>(BitConverter.GetBytes((ushort)4));
            dump.AddRange(new byte[2113]);
            // Level 0x53 carries 5 in its high nibble, so user 16 (0x10) is read by the _10 form
            // as 0x500000010.
            foreach ((int day, uint user, byte level) in new[] { (1, 8u, (byte)3), (2, 16u, (byte)0x53), (3, 9u, (byte)1), (4, 8u, (byte)3) })
            {
                dump.AddRange(BitConverter.GetBytes((uint)(start.AddDays(day - 1) - new DateTime(2000, 1, 1)).TotalSeconds));
                dump.AddRange(BitConverter.GetBytes(user));
                dump.AddRange(new byte[] { 1, 0, level, 0 });
            }
            string path = Path.Combine(Server.Folder, "flash.bin");
            File.WriteAllBytes(path, dump.ToArray());

            // Both bounds are exclusive and [8,9] filters users: day 1 sits on the start, day 4 on
            // the end, day 2 is user 16, leaving only user 9 on day 3.
            JsonElement r = Run("SDK RecoverLogsFromFlash " + path + " [8,9] 2024-01-01T00:00:00 2024-01-04T00:00:00");
            AssertOk(r);
            Assert.Equal(new long[] { 9 }, r.GetProperty("Records").EnumerateArray().Select(x => x.GetProperty("UserID").GetInt64()));

            // An empty filter keeps every user, and the wider window keeps all four records in
            // file order.
            JsonElement r10 = Run("SDK RecoverLogsFromFlash_10 " + path + " [] 2023-12-31T00:00:00 2024-01-05T00:00:00");
            AssertOk(r10);
            Assert.Equal(new long[] { 8, 0x500000010, 9, 8 }, r10.GetProperty("Records").EnumerateArray().Select(x => x.GetProperty("UserID").GetInt64()));

            // A missing file fails with GP_ERR_InvalidFile.
            AssertFails(Run("SDK RecoverLogsFromFlash " + Path.Combine(Server.Folder, "none.bin") + " [] 2024-01-01T00:00:00 2024-01-04T00:00:00"), "GP_ERR_InvalidFile");
        }

        [Fact]
        public void SetSettingsIsReadBackByGetSettings()
        {
            string settings = JsonSerializer.Serialize(new
            {
                FingerActivity = true,
                KeyActivity = true,
                ServerIP = "10.1.2.3",
                ServerPort = 5005,
                Gateway = "192.168.1.254",
                DeviceIP = "192.168.1.20",
                DevicePort = 1161,
                Mask = "255.255.255.0",
                Password = 42,
                BaudRate = "_9600",
                DelayRelay1 = 3000,
                Volume = "_70",
                IRSensitive = "_50",
                DeviceMode = "Card_And_Finger",
                Language = "English",
                DuplicatedFinger = false,
                KeypadSensitivity = "High",
                Version = 3
            });
            // Settings go as one JSON argument; enum-like values use the names the command parses,
            // such as _9600.
            AssertOk(Run("SDK SetSettings" + At + settings));
            JsonElement r = Run("SDK GetSettings" + At);
            AssertOk(r);
            JsonElement s = r.GetProperty("settings");
            Assert.Equal("10.1.2.3", s.GetProperty("ServerIP").GetString());
            Assert.Equal("192.168.1.254", s.GetProperty("Gateway").GetString());
            Assert.Equal("192.168.1.20", s.GetProperty("DeviceIP").GetString());
            Assert.Equal("255.255.255.0", s.GetProperty("Mask").GetString());
            Assert.Equal(3000, s.GetProperty("DelayRelay1").GetInt32());
            Assert.Equal("Card_And_Finger", s.GetProperty("DeviceMode").GetString());
            Assert.False(s.GetProperty("DuplicatedFinger").GetBoolean());
            // MifareActivity and ScanerType were not sent; the test pins what the terminal reports
            // for them.
            Assert.False(s.GetProperty("MifareActivity").GetBoolean());
            Assert.Equal("Finger_Mifare", s.GetProperty("ScanerType").GetString());

            // Cutting the device IP to three parts makes it invalid; the reply is false and
            // carries the message in exception.
            JsonElement wrong = Run("SDK SetSettings" + At + settings.Replace("192.168.1.20", "192.168.1"));
            Assert.False(wrong.GetProperty("return").GetBoolean());
            Assert.Contains("Ip Address is Not Valid", wrong.GetProperty("exception").GetString());
        }

        [Fact]
        public void SetFingerModuleSettingsIsReadBackByGetFingerModuleSettings()
        {
            string module = "{\"AminTemplateType\":\"Finger_Iso\",\"FingerRotation\":3,\"SecurityLevel\":6,\"Sensitivity\":5,\"FastModeLevel\":1,"
                + "\"LightingCondition\":1,\"FreeScanDelay\":2,\"ImageQuality\":40,\"MatchingTimeout\":12}";
            // The JSON must come back character for character, so property order and names,
            // including AminTemplateType as spelled, are part of what is checked.
            AssertOk(Run("SDK SetFingerModuleSettings" + At + "true " + module));
            JsonElement r = Run("SDK GetFingerModuleSettings" + At);
            AssertOk(r);
            Assert.Equal(module, r.GetProperty("fingerModuleSetting").ToString());
        }

        [Fact]
        public void ResetResetFactorySettingsAndFormat()
        {
            Seed(sim, 111, 11100);
            sim.AddLog(111, 1);
            lock (sim.Lock)
            {
                // These values are changed directly under the lock so the reset commands have
                // something to undo; both bytes are expected back at 5.
                sim.Settings[48] = 9;
                sim.FingerModule[0x66] = 9;
                sim.Message = "kept until reset";
            }
            // Reset clears the message but keeps persons; ResetFactorySettings restores the two
            // bytes; Format removes persons and logs.
            AssertOk(Run("SDK Reset" + At));
            Assert.Equal("", sim.Message);
            Assert.NotEmpty(sim.Persons);
            AssertOk(Run("SDK ResetFactorySettings" + At));
            Assert.Equal(5, sim.Settings[48]);
            Assert.Equal(5, sim.FingerModule[0x66]);
            AssertOk(Run("SDK Format" + At));
            Assert.Empty(sim.Persons);
            Assert.Empty(sim.Logs);
        }

        [Fact]
        public void MatchingServerRepliesOverTheCallersConnection()
        {
            // The address here is host:port in one word, the form these matching replies take.
            string connection = " 1 127.0.0.1:" + sim.Port + " ";
            AssertOk(Run("SDK IdentifySuccess" + connection + "{\"PersonNumber\":121,\"AuthMode\":\"FingerOnly\",\"AdminLevel\":\"NormalUser\",\"AccessRelay\":\"Relay1\"}"));
            // The terminal records the last identify outcome, with the person number on success.
            Assert.Equal("success 121", sim.LastIdentify);
            AssertOk(Run("SDK IdentifyFailed" + connection));
            Assert.Equal("failed", sim.LastIdentify);
            AssertOk(Run("SDK ExecuteSuccess" + connection));
        }

        [Fact]
        public void FramesCarryAnXorChecksumAndAReplyWithAWrongOneIsRefused()
        {
            // 0x09 is the XOR of the reply bytes after the first up to the checksum
            // (2^1^0x0d^3^5^1 = 0x09); 0x08 is wrong by one bit, so the command must fail on it.
            foreach (byte bcc in new byte[] { 0x09, 0x08 })
            {
                // Each round uses a bare listener on a free port in place of a terminal, so the
                // exact bytes on the wire can be checked.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                byte[] request = new byte[17];
                Task device = Task.Run(() =>
                {
                    using (TcpClient c = listener.AcceptTcpClient())
                    {
                        NetworkStream s = c.GetStream();
                        int n = 0;
                        // Read can return fewer bytes than asked, so it loops until the full
                        // 17-byte request is in.
                        while (n < 17)
                        {
                            n += s.Read(request, n, 17 - n);
                        }
                        s.Write(new byte[] { 0x50, 2, 0, 0, 0, 0, 1, 0, 0x0d, 3, 5, 1, 0, 0, 0, bcc, 0x0a });
                        // Waits for one more byte or a close so the connection stays open until
                        // the client is done.
                        s.ReadByte();
                    }
                });
                JsonElement r = Run("SDK TestConnection 1 127.0.0.1 " + ((IPEndPoint)listener.LocalEndpoint).Port);
                // The wait is bounded, so a client that never connects fails the asserts rather
                // than hanging the test.
                device.Wait(5000);
                listener.Stop();
                // The request checksum follows the same rule: 2^1^0x0d = 0x0e.
                Assert.Equal(new byte[] { 0x50, 2, 0, 0, 0, 0, 1, 0, 0x0d, 0, 0, 0, 0, 0, 0, 0x0e, 0x0a }, request);
                Assert.Equal(bcc == 0x09, r.GetProperty("return").GetBoolean());
            }
        }

        [Fact]
        public void PersonNumbersOf36BitsTravelInTheHighNibbleOfTheAdminByte()
        {
            // 0xA00000005 needs 36 bits; the enroll stores it intact.
            AssertOk(Run("SDK EnrollUser_Ten" + At + User(0xA00000005, 13100, 41) + " false"), "GP_CommandExecuteSuccessfully");
            Assert.Equal(0xA00000005, sim.Persons.Single(x => x.Card == 13100).Number);

            JsonElement all = Run("SDK GetAllUsers_10" + At);
            JsonElement p = all.GetProperty("persons").EnumerateArray().Single(x => x.GetProperty("CardID").GetUInt32() == 13100);
            Assert.Equal(0xA00000005, p.GetProperty("PersonNumber").GetInt64());
            Assert.Equal("NormalUser", p.GetProperty("AdminLevel").GetString());

            // The older form gives the low 32 bits as the number, 5, and the raw admin byte 0xA3:
            // the high nibble A carries bits 32 to 35 and the low nibble 3 is NormalUser.
            JsonElement old = Run("SDK GetAllUsers" + At);
            JsonElement o = old.GetProperty("persons").EnumerateArray().Single(x => x.GetProperty("CardID").GetUInt32() == 13100);
            Assert.Equal(5, o.GetProperty("PersonNumber").GetInt64());
            Assert.Equal(0xA3, o.GetProperty("AdminLevel").GetInt32());
        }
    }
}
