/*
 * Exercises SFM's calls against an in-process sensor shared by every test, so enrolled users
 * persist between tests and each test uses its own user IDs. Enroll stores a seed-derived 768-byte
 * buffer holding two templates under each ID, which is why counts move by two per user and data
 * reads back as Template(id). The FP7000 tests switch the terminal into short mode and must
 * disconnect to leave it. The last test runs the same calls through the text command loop.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using SFM3520Rapper;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// 004 SFM3520Rapper.SFM against the sensor simulator (one for the class) and the FP7000 terminal stand-in.
    /// </summary>
    public class SFMTests
    {
        /// <summary>
        /// Sensor opened at construction; its port is read back through Port.
        /// </summary>
        static readonly SFM3520Simulator.Sensor sensor = new SFM3520Simulator.Sensor(0);
        const string IP = "127.0.0.1";
        static int Port => sensor.Port;

        /// <summary>
        /// A fresh SFM per test, since xUnit creates a new class instance for each test.
        /// </summary>
        readonly SFM sfm = new SFM();

        /// <summary>
        /// 768 bytes derived from seed so each user's data is distinct and checkable; the seed is a
        /// byte, so larger IDs wrap, 301 giving 45.
        /// </summary>
        static byte[] Template(byte seed)
        {
            return Enumerable.Range(0, 768).Select(i => (byte)(i * seed + seed)).ToArray();
        }

        void Enroll(params uint[] ids)
        {
            foreach (uint id in ids)
            {
                // Two templates in one 768-byte buffer, matching the template size of 384 the
                // sensor reports.
                Assert.True(sfm.EnrollUserID(IP, Port, id, 2, Template((byte)id)));
            }
        }

        [Fact]
        public void ConnectToFP7000AndShortModeThenResetLeavesShortMode()
        {
            int h = 0;
            ushort code = 0;
            // Handle and code come back through ref; on success the terminal found by address,
            // port and index 3 is in short mode.
            Assert.True(sfm.ConnectToFP7000AndShortMode(3, IP, 1, Port, ref h, ref code));
            Assert.True(Z84.Find(IP, Port, 3).ShortMode);
            Assert.True(sfm.DisConnectFromFP7000SensorAndResetDevice_Lan(3, h));
            Assert.False(Z84.Find(IP, Port, 3).ShortMode);
            // Disconnecting again with the same handle fails.
            Assert.False(sfm.DisConnectFromFP7000SensorAndResetDevice_Lan(3, h));
        }

        [Fact]
        public void ConnectToFP7000AndShortModeFailsWhereNoTerminalAnswers()
        {
            int h = 0;
            ushort code = 0;
            // Port 1 has nothing listening, so the call fails with code 1.
            Assert.False(sfm.ConnectToFP7000AndShortMode(3, IP, 0, 1, ref h, ref code));
            Assert.Equal(1, code);
        }

        [Fact]
        public void ConnectToFP7000AndShortModeFailsWhileAlreadyInShortMode()
        {
            int h = 0;
            ushort code = 0;
            Assert.True(sfm.ConnectToFP7000AndShortMode(4, IP, 0, Port, ref h, ref code));
            // A second connect while short mode is on fails with code 3; the test then disconnects
            // so later tests start out of short mode.
            Assert.False(sfm.ConnectToFP7000AndShortMode(4, IP, 0, Port, ref h, ref code));
            Assert.Equal(3, code);
            Assert.True(sfm.DisConnectFromFP7000SensorAndResetDevice_Lan(4, h));
        }

        [Fact]
        public void SystemStatusAndParameters()
        {
            int result = 0, value = 0;
            string firmware = "";
            Assert.True(sfm.CheckSystemStatus(IP, Port, ref result));
            Assert.Equal(4, result);
            Assert.True(sfm.GetFirmwareVersion(IP, Port, ref firmware, ref result));
            Assert.Equal("1.2A", firmware);
            Assert.True(sfm.ReadSerialNumber(IP, Port, ref value, ref result));
            Assert.Equal(35200001, value);
            Assert.True(sfm.GetTemplateSize(IP, Port, ref value, ref result));
            // 384 is half of the 768-byte buffer Enroll sends.
            Assert.Equal(384, value);
            Assert.True(sfm.GetTemplateType(IP, Port, ref value, ref result));
            Assert.Equal(0, value);
        }

        [Fact]
        public void TemplateCountsFollowEnrolAndDelete()
        {
            int enrolled = 0, available = 0, result = 0;
            Assert.True(sfm.GetEnrolledFingerFingerTemplateCount(IP, Port, ref enrolled, ref result));
            Assert.True(sfm.GetAvailableFingerTemplateCount(IP, Port, ref available, ref result));
            Enroll(301, 302);
            int enrolledAfter = 0, availableAfter = 0;
            Assert.True(sfm.GetEnrolledFingerFingerTemplateCount(IP, Port, ref enrolledAfter, ref result));
            Assert.True(sfm.GetAvailableFingerTemplateCount(IP, Port, ref availableAfter, ref result));
            // Two users with two templates each: enrolled rises by 4 and available falls by 4.
            Assert.Equal(enrolled + 4, enrolledAfter);
            Assert.Equal(available - 4, availableAfter);
            // Deleting both users keeps the shared sensor's counts from drifting for other tests.
            Assert.True(sfm.DeleteUserID(IP, Port, 301));
            Assert.True(sfm.DeleteUserID(IP, Port, 302));
        }

        [Fact]
        public void SensorThatDoesNotAnswer()
        {
            int result = 0;
            string firmware = "old";
            // Port 1 has no sensor; ref outputs such as firmware stay untouched on failure.
            Assert.False(sfm.CheckSystemStatus(IP, 1, ref result));
            Assert.False(sfm.GetFirmwareVersion(IP, 1, ref firmware, ref result));
            Assert.Equal("old", firmware);
        }

        [Fact]
        public void EnrolledUsersAreListedWithTheirTemplateCount()
        {
            Enroll(25, 26);
            List<ListOfUsers> users = new List<ListOfUsers>();
            int result = 0;
            Assert.True(sfm.GetListUserID(IP, Port, ref users, ref result));
            // TemplateNO is 2 for each user added by Enroll.
            Assert.Equal(2, users.Single(u => u.UserID == 25).TemplateNO);
            Assert.Equal(2, users.Single(u => u.UserID == 26).TemplateNO);
        }

        [Fact]
        public void AdminLevelIsSetAndUnsetAndListedByTheExtendedList()
        {
            Enroll(41, 42);
            Assert.True(sfm.SetAdminLevel(IP, Port, 41));
            List<ListOfUsers> users = new List<ListOfUsers>();
            int result = 0;
            Assert.True(sfm.GetListUserID_EX(IP, Port, ref users, ref result));
            Assert.True(users.Single(u => u.UserID == 41).IsAdmin);
            Assert.False(users.Single(u => u.UserID == 42).IsAdmin);
            Assert.Equal(2, users.Single(u => u.UserID == 41).TemplateNO);
            Assert.False(users.Single(u => u.UserID == 41).IsDuress);

            Assert.True(sfm.UnSetAdminLevel(IP, Port, 41));
            Assert.True(sfm.GetListUserID_EX(IP, Port, ref users, ref result));
            Assert.False(users.Single(u => u.UserID == 41).IsAdmin);

            // 49 was never enrolled, so both calls fail.
            Assert.False(sfm.SetAdminLevel(IP, Port, 49));
            Assert.False(sfm.UnSetAdminLevel(IP, Port, 49));
        }

        [Fact]
        public void UserExistsWithItsTemplatesAndTemplatesReadBack()
        {
            Enroll(51, 52);
            int count = 0;
            // count receives the number of templates stored for the user.
            Assert.True(sfm.CheckIfClockUserExistsOnSensor(IP, Port, 52, ref count));
            Assert.Equal(2, count);
            byte number = 0;
            byte[] data = null;
            Assert.True(sfm.GetUserTemplate(IP, Port, 52, ref number, ref data));
            Assert.Equal(2, number);
            Assert.Equal(Template(52), data);
            Assert.True(sfm.GetUserTemplate(IP, Port, 51, ref number, ref data));
            Assert.Equal(Template(51), data);
        }

        [Fact]
        public void UserNotOnTheSensor()
        {
            int count = 7;
            byte number = 0;
            byte[] data = null;
            // 59 is never enrolled; on failure count keeps its 7.
            Assert.False(sfm.CheckIfClockUserExistsOnSensor(IP, Port, 59, ref count));
            Assert.Equal(7, count);
            Assert.False(sfm.GetUserTemplate(IP, Port, 59, ref number, ref data));
            Assert.False(sfm.DeleteUserID(IP, Port, 59));
        }

        [Fact]
        public void EnrolTwiceIsRefusedAndDeleteRemovesTheUser()
        {
            Enroll(61);
            // A second enroll of an existing ID fails even with different data.
            Assert.False(sfm.EnrollUserID(IP, Port, 61, 2, Template(9)));
            Assert.True(sfm.DeleteUserID(IP, Port, 61));
            int count = 0;
            Assert.False(sfm.CheckIfClockUserExistsOnSensor(IP, Port, 61, ref count));
        }

        [Fact]
        public void FrameWhoseByteSumIs256IsSentWithChecksumZero()
        {
            // 8525 goes out as 0x8525: 0x40 + 0x16 + 0x25 + 0x85 = 256.
            Enroll(8525);
            Assert.True(sfm.DeleteUserID(IP, Port, 8525));
        }

        [Fact]
        public void UserIdsAreSentAsDecimalDigitsAndReadBackZeroPadded()
        {
            // 105 goes out as 0x0105 and 10203 as 0x010203; each byte must read back as two digits.
            Enroll(105, 10203);
            List<ListOfUsers> users = new List<ListOfUsers>();
            int result = 0;
            Assert.True(sfm.GetListUserID(IP, Port, ref users, ref result));
            Assert.Contains(users, u => u.UserID == 105);
            Assert.Contains(users, u => u.UserID == 10203);
            Assert.True(sfm.GetListUserID_EX(IP, Port, ref users, ref result));
            Assert.Contains(users, u => u.UserID == 105);
            Assert.Contains(users, u => u.UserID == 10203);
        }

        [Fact]
        public void JobsRunFromTheCommandLoop()
        {
            // Server.Run answers with exact JSON text; on failure only return is present, as for
            // user 71, which this sensor never receives.
            Assert.Equal("{ \"return\": true, \"TemplateSize\": 384, \"Result\": 0 }", Server.Run("SFM GetTemplateSize 127.0.0.1 " + Port));
            Assert.Equal("{ \"return\": false }", Server.Run("SFM DeleteUserID 127.0.0.1 " + Port + " 71"));
        }
    }
}
