/*
 * Runs single commands through Server.Run in the form "Class Method arguments" and compares the
 * text it prints. The commands cover encryption keys, daylight-saving and epoch time conversions,
 * byte array helpers, the log file, OBVIDOR time and the help and error messages for bad class
 * names, method names or arguments.
 */
using System;
using System.IO;
using System.Text.Json;
using AccessControlServer;
using Xunit;

namespace AccessControl.Tests
{
    public class FrameTests
    {
        [Fact]
        public void EncryptionKeysForADeviceId()
        {
            // ServerKey1 has a fixed expected value, while the other two keys are checked only for
            // shape: an optional minus and one to eight digits.
            Assert.Equal("{ \"return\": \"11914764\" }", Server.Run("TorsaTra.Encryption ServerKey1 12345"));
            Assert.Matches("^\\{ \"return\": \"-?\\d{1,8}\" \\}$", Server.Run("TorsaTra.Encryption ServerKey2 12345"));
            Assert.Matches("^\\{ \"return\": \"-?\\d{1,8}\" \\}$", Server.Run("TorsaTra.Encryption DeviceKey 12345"));
        }

        [Fact]
        public void GetDayLightGivesSummerAndNormalLocalTime()
        {
            // At noon in June Berlin is on summer time, so the daylight time is two hours ahead of
            // the input and the normal time one hour.
            Assert.Equal("{ \"DayLightTime\": \"2024-06-01T14:00:00\", \"NormalTime\": \"2024-06-01T13:00:00\" }",
                Server.Run("Utility GetDayLight Europe/Berlin 2024-06-01T12:00:00"));
        }

        [Fact]
        public void TimeSpanConversionsRoundTrip()
        {
            Assert.Equal("{ \"return\": 1437206355 }", Server.Run("Utility ConvertDatetimeToTimeSpan 2015-07-18T07:59:15"));
            Assert.Equal("{ \"return\": \"2015-07-18T07:59:15\" }", Server.Run("Utility ConvertTimeSpanToDateTime 1437206355"));
        }

        [Fact]
        public void ArrayHelpers()
        {
            // 13 is 8 + 4 + 1, so the set flags come back in ascending order.
            Assert.Equal("{ \"return\": [1,4,8] }", Server.Run("Utility GetListOfFavorableFlags 13"));
            // Trailing zero bytes are cut and the rest is printed as Base64.
            Assert.Equal("{ \"return\": \"AQI=\" }", Server.Run("Utility trimEndOfArray [1,2,0,0]"));
            // -2 as a signed byte becomes 254 as a byte.
            Assert.Equal("{ \"return\": \"Af4D\" }", Server.Run("Utility ConvertSbyteArrayToByteArray [1,-2,3]"));
        }

        [Fact]
        public void CreateLogInEventViwerWritesTheLogFile()
        {
            // The quoted text reaches the method as one argument, as the check for the whole
            // phrase in the log shows.
            Assert.Equal("{ \"return\": true }", Server.Run("Utility CreateLogInEventViwer FrameTest _ \"entry from a test\" Warning"));
            string log = File.ReadAllText(Program.CurrentSettings.LogFilePath);
            Assert.Contains("Method Name = FrameTest", log);
            Assert.Contains("entry from a test", log);
        }

        [Fact]
        public void OBVIDORTimeRoundTrip()
        {
            // The seconds are read from the JSON reply as text and passed back, so the local time
            // should come out unchanged.
            string seconds = JsonDocument.Parse(Server.Run("SDK ConvertTypeDateTimeToOBVIDORTime 2024-06-01T12:34:56"))
                .RootElement.GetProperty("return").ToString();
            Assert.Equal("{ \"return\": \"2024-06-01T12:34:56\" }", Server.Run("SDK ConvertOBVIDOR2DateTimeToLocalTime " + seconds));
        }

        [Fact]
        public void HelpAndWrongNames()
        {
            Assert.Contains("Encryption", Server.Run("help"));
            Assert.Contains("GetDayLight", Server.Run("help Utility"));
            Assert.StartsWith("error: unknown class", Server.Run("NoSuchClass Go"));
            Assert.StartsWith("error: Utility has no public method", Server.Run("Utility NoSuchMethod"));
            // "notanumber" fits no form of the method, which gives a different error from an
            // unknown method name.
            Assert.StartsWith("error: no form of", Server.Run("Utility ConvertTimeSpanToDateTime notanumber"));
        }
    }
}
