/*
 * Runs SFC3KPCDLL commands through the shared command loop and checks their JSON replies, grouped
 * by area: connecting, users and templates, logs, device information, display texts, XML helpers,
 * photos, conversions, image enrolment, text encoding and calls made before connecting. Every call
 * goes through Server.Run, which starts the program once. The helpers add the command name and
 * read named fields from the reply. Errors are read by a separate GetLastError call made right
 * after the failing call. That works because the assembly turns test parallelization off and each
 * test uses its own machine number, so no other call falls in between.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// sfc3k.SFC3KPCDLL as the command loop calls it, against the SFC3KPCDLL.dll stand-in. Each test has its own machine number.
    /// </summary>
    public class Sfc3kTests
    {
        /// <summary>
        /// Adds the SFC3KPCDLL prefix and parses the reply as JSON. Commands that answer with a
        /// plain ok go through Server.Run directly instead, because parsing that text would throw.
        /// </summary>
        static JsonElement J(string command)
        {
            return JsonDocument.Parse(Server.Run("SFC3KPCDLL " + command)).RootElement;
        }

        /// <summary>
        /// For commands that report success in a boolean return field.
        /// </summary>
        static bool Ok(string command)
        {
            return J(command).GetProperty("return").GetBoolean();
        }

        /// <summary>
        /// Reads the error code left by the most recent call, so the tests call it immediately
        /// after the call whose failure they check.
        /// </summary>
        static int LastError()
        {
            return J("GetLastError").GetProperty("dwErrorCode").GetInt32();
        }

        static int Int(JsonElement e, string name)
        {
            return e.GetProperty(name).GetInt32();
        }

        /// <summary>
        /// Returns the field text unchanged; the tests use it on fields holding base64 and compare
        /// the base64 strings directly.
        /// </summary>
        static string Base64(JsonElement e, string name)
        {
            return e.GetProperty(name).GetString();
        }

        /// <summary>
        /// The form of ConnectTcpip the tests expect to succeed: loopback, port 5005, last argument
        /// 0.
        /// </summary>
        static void Connect(int machine)
        {
            Assert.True(Ok("ConnectTcpip " + machine + " 127.0.0.1 5005 0"));
        }

        /// <summary>
        /// Deterministic bytes: byte i is (i * 7 + seed) mod 251, so Blob(3, 5) is 5, 12, 19, and
        /// different seeds give different contents of the same length.
        /// </summary>
        static byte[] Blob(int size, int seed)
        {
            return Enumerable.Range(0, size).Select(i => (byte)((i * 7 + seed) % 251)).ToArray();
        }

        [Fact]
        public void ConnectsOverTcpAndSerialAndIsDiscovered()
        {
            // With last argument 7 the connection is refused and GetLastError gives -5; the same
            // call with 15 succeeds.
            Assert.False(Ok("ConnectTcpip 11 127.0.0.11 5005 7"));
            Assert.Equal(-5, LastError());
            Assert.True(Ok("ConnectTcpip 11 127.0.0.11 5005 15"));
            // GetDeviceNetworkStatus is asked by IP address, not machine number: 1 while connected
            // here, 0 after Disconnect.
            Assert.Equal(1, Int(J("GetDeviceNetworkStatus 127.0.0.11"), "return"));
            Assert.True(Ok("EnableDevice 11 false"));
            Assert.Equal(0, Int(J("GetDeviceStatus 11 8"), "dwValue"));

            JsonElement found = J("DiscoverDevices 5");
            // Each callback entry holds the machine number, the IP packed into an int, the port
            // and the last ConnectTcpip argument. On a little-endian host the bytes 127, 0, 0, 11
            // read as 0x0B00007F.
            Assert.Contains(found.GetProperty("callback").EnumerateArray(), c => c[0].GetInt32() == 11
                && c[1].GetInt32() == BitConverter.ToInt32(new byte[] { 127, 0, 0, 11 }, 0) && c[2].GetInt32() == 5005 && c[3].GetInt32() == 15);
            // The return value counts the devices found, so it equals the number of callback
            // entries.
            Assert.Equal(found.GetProperty("callback").GetArrayLength(), Int(found, "return"));

            // Disconnect answers with plain ok rather than JSON, so it bypasses J.
            Assert.Equal("ok", Server.Run("SFC3KPCDLL Disconnect 11"));
            Assert.Equal(0, Int(J("GetDeviceNetworkStatus 127.0.0.11"), "return"));
            // A serial connection at 115200 fails with -3, while 9600 succeeds.
            Assert.False(Ok("ConnectSerial 11 1 115200"));
            Assert.Equal(-3, LastError());
            Assert.True(Ok("ConnectSerial 11 1 9600"));

            // SetAckTimeOut also answers ok; the value is then read back.
            Assert.Equal("ok", Server.Run("SFC3KPCDLL SetAckTimeOut 2500"));
            Assert.Equal(2500, Int(J("GetAckTimeOut"), "return"));
        }

        [Fact]
        public void UsersAndTemplatesAreKeptReadAndCopiedToAnotherTerminal()
        {
            Connect(12);
            // Enrolment data is 21972 bytes here, and that size is passed again as the last
            // argument of each Get.
            string blob5 = Convert.ToBase64String(Blob(21972, 5));
            string blob8 = Convert.ToBase64String(Blob(21972, 8));
            Assert.True(Ok("SetEnrollData 12 5 " + blob5));
            Assert.Equal(blob5, Base64(J("GetEnrollData 12 5 21972"), "dwEnrollData"));
            // Stores user 8 at index 3. Reading index 3 back reports the number in dwEnrollNumber,
            // with the underscore filling that output slot.
            Assert.True(Ok("SetEnrollDataToIndex 12 3 8 " + blob8));
            JsonElement fromIndex = J("GetEnrollDataFromIndex 12 3 _ 21972");
            Assert.Equal(8, Int(fromIndex, "dwEnrollNumber"));
            Assert.Equal(blob8, Base64(fromIndex, "dwEnrollData"));

            string info = Convert.ToBase64String(Blob(50, 1));
            Assert.True(Ok("SetUserInfo 12 5 " + info));
            Assert.Equal(info, Base64(J("GetUserInfo 12 5 50"), "dwUserInfo"));
            Assert.True(Ok("SetUserName 12 5 Sara"));
            Assert.True(Ok("SetUserEID 12 5 E-0005"));
            Assert.Equal("E-0005", J("GetUserEID 12 5").GetProperty("lpszEID").GetString());
            Assert.True(Ok("ModifyPrivilege 12 5 2"));

            // ReadAllUserID loads the list that later GetAllUserID calls step through, one user
            // per call in ascending number. Here that is 5, then 8, then a failure with -10 once
            // the list is used up.
            Assert.True(Ok("ReadAllUserID 12"));
            JsonElement first = J("GetAllUserID 12 _ 84");
            Assert.Equal(5, Int(first, "dwEnrollNumber"));
            // The expected leading bytes 5, 0, 0, 2 repeat the enroll number and the privilege
            // given to ModifyPrivilege.
            Assert.Equal(new byte[] { 5, 0, 0, 2 }, Convert.FromBase64String(Base64(first, "dwEnrollData")).Take(4));
            Assert.Equal(8, Int(J("GetAllUserID 12"), "dwEnrollNumber"));
            Assert.False(Ok("GetAllUserID 12"));
            Assert.Equal(-10, LastError());

            // Two users are read. The callback list is compared as raw JSON text, so order and
            // spacing must match exactly.
            JsonElement read = J("ReadAllEnrollData 12");
            Assert.Equal(2, Int(read, "dwUserCount"));
            Assert.Equal("[[1,0,0],[1,50,5],[1,100,8],[1,100,999]]", read.GetProperty("cb").GetRawText());
            // Machine 13 receives what ReadAllEnrollData took from machine 12, so the read must
            // come first. The name and template set only on 12 are then found on 13.
            Connect(13);
            Assert.Equal("[[2,0,0],[2,50,5],[2,100,8],[2,100,999]]", J("WriteAllEnrollData 13 2").GetProperty("cb").GetRawText());
            Assert.Equal("Sara", J("GetUserName 13 5").GetProperty("lpszName").GetString());
            Assert.Equal(blob8, Base64(J("GetEnrollData 13 8 21972"), "dwEnrollData"));

            // After user 5 is deleted its data fails with -10, and EmptyEnrollData brings status
            // index 1 down to 0.
            Assert.True(Ok("DeleteEnrollData 12 5"));
            Assert.False(Ok("GetEnrollData 12 5 21972"));
            Assert.Equal(-10, LastError());
            Assert.True(Ok("EmptyEnrollData 12"));
            Assert.Equal(0, Int(J("GetDeviceStatus 12 1"), "dwValue"));
        }

        [Fact]
        public void GeneralAndSuperLogsAreReadDeletedAndEmptied()
        {
            // No entries exist yet, so reading fails with -10. Each SetDoorStatus then adds one
            // general log entry dated in the device's year 2000.
            Connect(14);
            Assert.False(Ok("ReadGeneralLogData 14"));
            Assert.Equal(-10, LastError());
            Assert.True(Ok("SetDoorStatus 14 1 0"));
            Assert.True(Ok("SetDoorStatus 14 0 0"));
            // ReadGeneralLogData takes the pending entries. Each GetGeneralLogData returns the
            // next one, here function numbers 6 and 8, and fails once none is left.
            Assert.True(Ok("ReadGeneralLogData 14"));
            JsonElement open = J("GetGeneralLogData 14");
            Assert.True(open.GetProperty("return").GetBoolean());
            Assert.Equal(6, Int(open, "dwFunNumber"));
            Assert.Equal(1, Int(open, "dwGranted"));
            Assert.Equal(2000, Int(open, "dwYear"));
            Assert.Equal(8, Int(J("GetGeneralLogData 14"), "dwFunNumber"));
            Assert.False(Ok("GetGeneralLogData 14"));
            // Starting a read fails while no unread entry exists and succeeds after a new door
            // command adds one. DeleteReadGeneralLogData then removes the entries already read.
            Assert.False(Ok("StartReadGeneralLogData 14"));
            Assert.True(Ok("SetDoorStatus 14 3 0"));
            Assert.True(Ok("StartReadGeneralLogData 14"));
            Assert.True(Ok("DeleteReadGeneralLogData 14"));
            Assert.False(Ok("GetGeneralLogData 14"));
            Assert.True(Ok("EmptyGeneralLogData 14"));
            Assert.False(Ok("ReadGeneralLogData 14"));

            // The super log holds a door entry with manipulation 11 and the machine number as
            // device. It goes through the same read, delete and empty cycle.
            Assert.True(Ok("ReadSuperLogData 14"));
            JsonElement door = J("GetSuperLogData 14");
            Assert.Equal(11, Int(door, "dwManipulation"));
            Assert.Equal(14, Int(door, "dwDevice"));
            Assert.True(Ok("DeleteReadSuperLogData 14"));
            Assert.False(Ok("GetSuperLogData 14"));
            Assert.False(Ok("StartReadSuperLogData 14"));
            Assert.True(Ok("EmptySuperLogData 14"));
            Assert.False(Ok("ReadSuperLogData 14"));

            // ClearKeeperData removes both the enrolled user and the super log, so status index 1
            // reads 0 and the super-log read fails.
            Assert.True(Ok("SetEnrollData 14 1 21972"));
            Assert.True(Ok("ClearKeeperData 14"));
            Assert.Equal(0, Int(J("GetDeviceStatus 14 1"), "dwValue"));
            Assert.False(Ok("ReadSuperLogData 14"));
        }

        [Fact]
        public void DeviceInformationDoorClockAndPowerOff()
        {
            Connect(15);
            // The serial number is SFC followed by the machine number padded to six digits, so 15
            // gives SFC000015. The clock starts in the year 2000.
            Assert.Equal("SFC", J("GetProductCode 15").GetProperty("lpszProductCode").GetString());
            Assert.Equal("SFC000015", J("GetSerialNumber 15").GetProperty("lpszSerialNumber").GetString());
            Assert.Equal(2000, Int(J("GetDeviceTime 15"), "dwYear"));
            // With no time given, the host's current time is set. The check allows -2 to 60
            // seconds of difference and numbers the weekday as DateTime.DayOfWeek does, with
            // Sunday as 0.
            Assert.True(Ok("SetDeviceTime 15"));
            JsonElement clock = J("GetDeviceTime 15");
            DateTime device = new DateTime(Int(clock, "dwYear"), Int(clock, "dwMonth"), Int(clock, "dwDay"), Int(clock, "dwHour"), Int(clock, "dwMinute"), Int(clock, "dwSecond"));
            Assert.InRange((DateTime.Now - device).TotalSeconds, -2, 60);
            Assert.Equal((int)device.DayOfWeek, Int(clock, "dwDayOfWeek"));

            // Info index 3 can be written; index 99 is refused with -999.
            Assert.True(Ok("SetDeviceInfo 15 3 42"));
            Assert.Equal(42, Int(J("GetDeviceInfo 15 3"), "dwValue"));
            Assert.False(Ok("GetDeviceInfo 15 99"));
            Assert.Equal(-999, LastError());
            // Long info 21 round-trips 64 bytes. Long info 20 holds the serial number as UTF-16
            // text ending in a NUL, and it cannot be written.
            string longInfo = Convert.ToBase64String(Blob(64, 2));
            Assert.True(Ok("SetDeviceLongInfo 15 21 " + longInfo));
            Assert.Equal(longInfo, Base64(J("GetDeviceLongInfo 15 21 64"), "dwValue"));
            Assert.StartsWith("SFC000015\0", Encoding.Unicode.GetString(Convert.FromBase64String(Base64(J("GetDeviceLongInfo 15 20 64"), "dwValue"))));
            Assert.False(Ok("SetDeviceLongInfo 15 20 64"));

            // Status 2 with delay 60000 reports the delay left, between 1 and 60000. With delay 1
            // the status is back to 0 after the 20 ms sleep.
            Assert.True(Ok("SetDoorStatus 15 2 60000"));
            JsonElement door = J("GetDoorStatus 15");
            Assert.Equal(2, Int(door, "dwStatus"));
            Assert.InRange(Int(door, "dwDelay"), 1, 60000);
            Assert.True(Ok("SetDoorStatus 15 2 1"));
            Thread.Sleep(20);
            Assert.Equal(0, Int(J("GetDoorStatus 15"), "dwStatus"));

            // After PowerOffDevice the machine answers no calls and cannot be reconnected (-3).
            Assert.True(Ok("PowerOffDevice 15"));
            Assert.False(Ok("GetDeviceTime 15"));
            Assert.False(Ok("ConnectTcpip 15 127.0.0.1 5005 0"));
            Assert.Equal(-3, LastError());
        }

        [Fact]
        public void CompanyNameFunctionKeysNotifyMessageAndBackground()
        {
            Connect(16);
            // The quoted argument keeps its space. SetCompanyName_Ext then replaces the name that
            // GetCompanyName returns.
            Assert.True(Ok("SetCompanyName 16 \"Acme Co\" 10 255"));
            JsonElement company = J("GetCompanyName 16");
            Assert.Equal("Acme Co", company.GetProperty("lpszCompanyName").GetString());
            Assert.Equal(10, Int(company, "dwTopOffset"));
            Assert.Equal(255, Int(company, "dwColor"));
            Assert.True(Ok("SetCompanyName_Ext 16 Acme 5 1 Tahoma 12.5 3"));
            Assert.Equal("Acme", J("GetCompanyName 16").GetProperty("lpszCompanyName").GetString());
            Assert.True(Ok("SetNotifyMessage_Ext 16 Hello 1 2 3 Arial 10 0 5"));

            // Key 1 has no name until one is set, so the read fails with -10; key number 17 is
            // refused with -999.
            Assert.False(Ok("GetFunckeyName 16 1"));
            Assert.Equal(-10, LastError());
            Assert.True(Ok("SetFunckeyName 16 1 In Arial 10 1 255 0"));
            Assert.Equal("In", J("GetFunckeyName 16 1").GetProperty("lpszKeyName").GetString());
            Assert.False(Ok("SetFunckeyName 16 17 Out Arial 10 1 255 0"));
            Assert.Equal(-999, LastError());

            string bitmap = Path.Combine(Server.Folder, "background.bmp");
            // The file does not exist yet, so the call fails with -10. Once a file starting with
            // the BM bitmap signature is written, it succeeds.
            Assert.False(Ok("SetBackgroundImage 16 \"" + bitmap + "\""));
            Assert.Equal(-10, LastError());
            File.WriteAllBytes(bitmap, new byte[] { (byte)'B', (byte)'M' }.Concat(Blob(60, 3)).ToArray());
            Assert.True(Ok("SetBackgroundImage 16 \"" + bitmap + "\""));
        }

        [Fact]
        public void XmlIsBuiltParsedAndSentAsAGeneralOperation()
        {
            // Each XML_Add call returns the document with a new child inside the root element, and
            // that result feeds the next call.
            string xml = J("XML_AddInt <Req/> Id 5").GetProperty("lpszXML").GetString();
            Assert.Equal("<Req><Id>5</Id></Req>", xml);
            xml = J("XML_AddBoolean " + xml + " On true").GetProperty("lpszXML").GetString();
            xml = J("XML_AddLong " + xml + " Big -7").GetProperty("lpszXML").GetString();
            // Binary values are written as hex. Bytes 1, 2, 255 give 0102FF, and bytes 1, 0, 0,
            // 128 read as one little-endian long, 0x80000001, give 80000001.
            xml = J("XML_AddBinaryByte " + xml + " Bytes [1,2,255] 3").GetProperty("lpszXML").GetString();
            xml = J("XML_AddBinaryLong " + xml + " Longs [1,0,0,128] 1").GetProperty("lpszXML").GetString();
            Assert.Equal("<Req><Id>5</Id><On>true</On><Big>-7</Big><Bytes>0102FF</Bytes><Longs>80000001</Longs></Req>", xml);
            Assert.Equal(5, Int(J("XML_ParseInt " + xml + " Id"), "return"));
            Assert.Equal(-7, Int(J("XML_ParseLong " + xml + " Big"), "return"));
            Assert.True(Ok("_XML_ParseBoolean " + xml + " On"));
            // Parsing returns the bytes as base64: AQL/ is 1, 2, 255 and AQAAgA== is 1, 0, 0, 128.
            Assert.Equal("AQL/", Base64(J("XML_ParseBinaryByte " + xml + " Bytes 3 3"), "pData"));
            Assert.Equal("AQAAgA==", Base64(J("XML_ParseBinaryLong " + xml + " Longs 4 1"), "pData"));
            // A missing tag parses as -1 and sets error -10.
            Assert.Equal(-1, Int(J("XML_ParseInt " + xml + " Missing"), "return"));
            Assert.Equal(-10, LastError());

            Connect(17);
            Assert.True(Ok("SetEnrollData 17 1 21972"));
            // The request named by the root element is run against the machine, and the reply is
            // the request with a Result element added.
            JsonElement set = J("GeneralOperationXML 17 \"<SetUserName><EnrollNumber>1</EnrollNumber><Name>Reza</Name></SetUserName>\"");
            Assert.True(set.GetProperty("return").GetBoolean());
            Assert.Contains("<Result>OK</Result>", set.GetProperty("lpszReqNResXML").GetString());
            Assert.Equal("Reza", J("GetUserName 17 1").GetProperty("lpszName").GetString());
            Assert.Contains("<Status>0</Status>", J("GeneralOperationXML 17 <GetDoorStatus/>").GetProperty("lpszReqNResXML").GetString());
            // An unsupported request returns false, with NotSupported and -999 placed inside the
            // XML.
            JsonElement unknown = J("GeneralOperationXML 17 <Reboot/>");
            Assert.False(unknown.GetProperty("return").GetBoolean());
            Assert.Equal("<Reboot><Result>NotSupported</Result><Error>-999</Error></Reboot>", unknown.GetProperty("lpszReqNResXML").GetString());
        }

        [Fact]
        public void UserPhotoAndItsPhotoLog()
        {
            Connect(18);
            // Storing a photo for a user not yet enrolled fails with -10.
            Assert.False(Ok("SetUserPhoto 18 3 4 [1,2,3,4]"));
            Assert.Equal(-10, LastError());
            Assert.True(Ok("SetEnrollData 18 3 21972"));
            Assert.True(Ok("SetUserPhoto 18 3 4 [1,2,3,4]"));
            // Without a buffer GetUserPhoto reports only the size; with the underscore and size 4
            // it returns the data.
            Assert.Equal(4, Int(J("GetUserPhoto 18 3"), "dwSize"));
            Assert.Equal("AQIDBA==", Base64(J("GetUserPhoto 18 3 _ 4"), "dwData"));

            Assert.True(Ok("ReadSuperLogData 18"));
            JsonElement log = J("GetSuperLogData 18");
            // Skips super-log entries until the one with manipulation 7, which the test takes as
            // the photo's. Its six date fields then key the photo-log lookup.
            while (Int(log, "dwManipulation") != 7)
            {
                log = J("GetSuperLogData 18");
            }
            string when = string.Join(" ", new[] { "dwYear", "dwMonth", "dwDay", "dwHour", "dwMinute", "dwSecond" }.Select(n => Int(log, n)));
            JsonElement photo = J("GetPhotoLogData 18 3 " + when + " _ 4");
            Assert.Equal(4, Int(photo, "dwSize"));
            Assert.Equal("AQIDBA==", Base64(photo, "dwData"));
            // A date with no photo fails.
            Assert.False(Ok("GetPhotoLogData 18 3 2001 1 1 0 0 0"));
        }

        [Fact]
        public void PersianDatesAndTemplateConversion()
        {
            // 1 Farvardin 1403 is 20 March 2024, and 29 Esfand 1402 is the day before.
            JsonElement persian = J("Util_ConvertGregorian2Persian 2024 3 20");
            Assert.Equal(new[] { 1403, 1, 1 }, new[] { Int(persian, "dwYear"), Int(persian, "dwMonth"), Int(persian, "dwDay") });
            JsonElement gregorian = J("Util_ConvertPersian2Gregorian 1402 12 29");
            Assert.Equal(new[] { 2024, 3, 19 }, new[] { Int(gregorian, "dwYear"), Int(gregorian, "dwMonth"), Int(gregorian, "dwDay") });

            // A 5325-byte raw template becomes a 5329-byte packet with true and converts back with
            // false. The reverse conversion rejects the packet after one bit of byte 100 is
            // flipped.
            string raw = Convert.ToBase64String(Blob(5325, 9));
            JsonElement packet = J("Util_ConvertTemplate " + raw + " 5329 true");
            Assert.True(packet.GetProperty("return").GetBoolean());
            byte[] packetBytes = Convert.FromBase64String(Base64(packet, "dwTemplatePacket"));
            Assert.Equal(raw, Base64(J("Util_ConvertTemplate 5325 " + Convert.ToBase64String(packetBytes) + " false"), "dwTemplateRaw"));
            packetBytes[100] ^= 1;
            Assert.False(Ok("Util_ConvertTemplate 5325 " + Convert.ToBase64String(packetBytes) + " false"));
        }

        [Fact]
        public void FingerEnrolledFromSixImages()
        {
            Connect(19);
            // An 80-byte bitmap: BM, then the little-endian size 80 in bytes 2 to 5 as the BMP
            // header places it, then 74 generated bytes.
            byte[] bitmap = new byte[] { (byte)'B', (byte)'M', 80, 0, 0, 0 }.Concat(Blob(74, 4)).ToArray();
            string file = Path.Combine(Server.Folder, "finger.bmp");
            File.WriteAllBytes(file, bitmap);
            // Images must come in order from step 1, so giving step 2 first fails with -10. Steps
            // 1 to 5 use the file, and step 6 sends the same bytes as base64.
            Assert.True(Ok("EnrollImageStart 19 7 1"));
            Assert.False(Ok("EnrollImageNth 19 2 \"" + file + "\""));
            Assert.Equal(-10, LastError());
            for (int step = 1; step <= 5; step++)
            {
                Assert.True(Ok("EnrollImageNth 19 " + step + " \"" + file + "\""));
            }
            Assert.True(Ok("EnrollImageNthLE 19 6 " + Convert.ToBase64String(bitmap)));
            Assert.True(Ok("EnrollImageEnd 19"));
            // The enroll data must begin 7, 0, 1, 0, 0xDD, 0xDD, and the 5329-byte block after
            // those six bytes must not be all zero.
            byte[] data = Convert.FromBase64String(Base64(J("GetEnrollData 19 7 21972"), "dwEnrollData"));
            Assert.Equal(new byte[] { 7, 0, 1, 0, 0xDD, 0xDD }, data.Take(6));
            Assert.Contains(data.Skip(6 + 5329).Take(5329), b => b != 0);

            // After a new start with no images given, EnrollImageEnd fails.
            Assert.True(Ok("EnrollImageStart 19 8 0"));
            Assert.False(Ok("EnrollImageEnd 19"));
        }

        [Fact]
        public void StringsRoundTripAsUtf16AndBstr()
        {
            Connect(21);
            Assert.True(Ok("SetEnrollData 21 1 21972"));
            // The name round-trips as UTF-16, including Arabic letters and a surrogate pair. An
            // EID never set reads as an empty string.
            Assert.True(Ok("SetUserName 21 1 \"علی 😀 Müller\""));
            Assert.Equal("علی 😀 Müller", J("GetUserName 21 1").GetProperty("lpszName").GetString());
            Assert.Equal("", J("GetUserEID 21 1").GetProperty("lpszEID").GetString());

            // With an empty document the element stands alone, and <, &, ' and > are escaped;
            // parsing undoes the escaping.
            string xml = J("XML_AddString \"\" Name \"<علی & 'Co'>\"").GetProperty("lpszXML").GetString();
            Assert.Equal("<Name>&lt;علی &amp; &apos;Co&apos;&gt;</Name>", xml);
            Assert.Equal("<علی & 'Co'>", J("XML_ParseString \"" + xml + "\" Name").GetProperty("lpszValue").GetString());
            // Each UTF-16 unit becomes four hex digits, 0633 0644 0627 0645 for the four letters.
            // Parsing with count 2 returns the first two.
            xml = J("XML_AddBinaryUnicode \"\" Text \"سلام\"").GetProperty("lpszXML").GetString();
            Assert.Equal("<Text>0633064406270645</Text>", xml);
            Assert.Equal("سل", J("XML_ParseBinaryUnicode " + xml + " Text _ 2").GetProperty("pData").GetString());
            // Substring(3, 4) skips <W> and takes the hex of the word built from bytes 2, 1 in
            // little-endian order, 0x0102.
            Assert.Equal("0102", J("XML_AddBinaryWord \"\" W [2,1] 1").GetProperty("lpszXML").GetString().Substring(3, 4));
        }

        [Fact]
        public void CallsBeforeConnectingFailWithTransmissionError()
        {
            // On a machine never connected, calls fail with -3 but still fill their outputs with
            // defaults: 0, an empty product code, and null for a name.
            JsonElement clock = J("GetDeviceTime 20");
            Assert.False(clock.GetProperty("return").GetBoolean());
            Assert.Equal(0, Int(clock, "dwYear"));
            Assert.Equal(-3, LastError());
            JsonElement code = J("GetProductCode 20");
            Assert.False(code.GetProperty("return").GetBoolean());
            Assert.Equal("", code.GetProperty("lpszProductCode").GetString());
            Assert.Equal(JsonValueKind.Null, J("GetUserName 20 1").GetProperty("lpszName").ValueKind);
            // An address that does not parse and port 4370 both fail to connect.
            Assert.False(Ok("ConnectTcpip 20 not-an-ip 5005 0"));
            Assert.False(Ok("ConnectTcpip 20 127.0.0.1 4370 0"));
            Assert.Equal(-3, LastError());

            Connect(20);
            // Even while connected, VoIP_Init and FirmwareUpgrade fail with -999, and the upgrade
            // returns an empty callback list.
            Assert.False(Ok("VoIP_Init _ _ 0"));
            Assert.Equal(-999, LastError());
            JsonElement upgrade = J("FirmwareUpgrade 20 /tmp/firmware.bin");
            Assert.False(upgrade.GetProperty("return").GetBoolean());
            Assert.Equal(0, upgrade.GetProperty("cb").GetArrayLength());
            Assert.Equal(-999, LastError());
        }
    }
}
