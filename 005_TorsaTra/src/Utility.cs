/*
 * Utility.cs holds static helpers with no shared state, so they can be called in any order.
 * GetDayLight maps an IANA zone id to a Windows zone and returns the device's local time twice,
 * with and without daylight saving. Two converters move between DateTime and whole seconds since
 * the epoch. The remaining helpers split a flag word into its set bits, trim trailing zero bytes,
 * reinterpret signed bytes and write a formatted entry to the Windows event log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TimeZoneConverter;


namespace TorsaTra
{
    public class Utility
    {
       

        /// <summary>
        /// tis function calculate device Date Time based on device time zone id based on  IANA time zone, If a time zone identifier is not available, pass in an empty string.
        /// </summary>
        /// <param name="DeviceTimeZoneID"> Pass the IANA identifier corresponding to the device</param>
        /// <param name="DeviceUTCTime"> Pass Device UTC Time</param>
        /// <param name="DayLightTime">Convert Device UTC Time to device Time with daylight timezone</param>
        /// <param name="NormalTime">Convert Device UTC Time to device Time with Normal timezone</param>
        public static void GetDayLight(string DeviceTimeZoneID, DateTime DeviceUTCTime, ref DateTime DayLightTime, ref DateTime NormalTime)
        {
            //  The TZConvert methods convert between IANA and Windows tz ids.
            var DeviceWindowsTZ = TZConvert.IanaToWindows(DeviceTimeZoneID); //914(Asia/Tehran): "+04:30" (GMT)  =>  Iran Standard Time +04:30"
            // FindSystemTimeZoneById throws if the mapped Windows id is not installed on this
            // machine; the exception is not caught here.
            TimeZoneInfo DeviceTimeZone = TimeZoneInfo.FindSystemTimeZoneById(DeviceWindowsTZ);
            // A DateTime of Local kind makes this constructor throw unless the machine's own
            // offset is zero, so callers should pass a UTC or Unspecified value.
            DateTimeOffset UTCTime = new DateTimeOffset(DeviceUTCTime, TimeSpan.Zero);
            // BaseUtcOffset ignores daylight saving. For Tehran's +04:30, a UTC time of 12:00
            // gives a NormalTime of 16:30.
            var NormalTimeOffset = UTCTime.ToOffset(DeviceTimeZone.BaseUtcOffset);
            // Rebuilding the value drops milliseconds and the offset, so the result has
            // Unspecified kind.
            NormalTime = new DateTime(NormalTimeOffset.Year, NormalTimeOffset.Month, NormalTimeOffset.Day, NormalTimeOffset.Hour
                , NormalTimeOffset.Minute, NormalTimeOffset.Second);
            // GetUtcOffset includes any daylight adjustment in force at this instant. Outside
            // summer time it equals the base offset, and DayLightTime then matches NormalTime.
            var daylightTimeOffset = UTCTime.ToOffset(DeviceTimeZone.GetUtcOffset(UTCTime)); // for particular date,is the zone observing daylight savings(Summertime)
            DayLightTime = new DateTime(daylightTimeOffset.Year, daylightTimeOffset.Month, daylightTimeOffset.Day, daylightTimeOffset.Hour
                , daylightTimeOffset.Minute, daylightTimeOffset.Second);

        }

        public static DateTime ConvertTimeSpanToDateTime(long tspn)
        {
            try
            {      // 1437206355
                // The epoch has Unspecified kind, so results carry no UTC marker. An input of
                // 86400 gives a value one day past the epoch.
                DateTime dtUTC77 = new DateTime(1970, 1, 1, 00, 00, 00);
                return dtUTC77 + TimeSpan.FromSeconds(tspn);
            }
            catch (Exception ex)
            {

                throw;
            }
        }
        public static int ConvertDatetimeToTimeSpan(DateTime dt)
        {
            try
            {
                DateTime dtUTC77 = new DateTime(1970, 1, 1, 00, 00, 00);
                TimeSpan Tspan = dt - dtUTC77;
                // Convert.ToInt32 rounds fractional seconds to the nearest integer. It throws
                // OverflowException, which is rethrown, once the span goes beyond int range, which
                // is about 68 years either side of the epoch.
                return Convert.ToInt32(Tspan.TotalSeconds);
            }
            catch (Exception ex)
            {

                throw;
            }
        }
        /// <summary>
        /// Only the lowest 23 bits are examined and higher bits are ignored. Set bits are returned
        /// as their values in ascending order, so 21 (binary 10101) yields 1, 4 and 16, and 0
        /// yields an empty list.
        /// </summary>
        public static List<int> GetListOfFavorableFlags(int AllFlags)
        {
            try
            {
                List<int> FinalList = new List<int>();

                if ((0x00000001 & AllFlags) == 0x00000001) FinalList.Add(1);
                if ((0x00000002 & AllFlags) == 0x00000002) FinalList.Add(2);
                if ((0x00000004 & AllFlags) == 0x00000004) FinalList.Add(4);
                if ((0x00000008 & AllFlags) == 0x00000008) FinalList.Add(8);

                if ((0x00000010 & AllFlags) == 0x00000010) FinalList.Add(16);
                if ((0x00000020 & AllFlags) == 0x00000020) FinalList.Add(32);
                if ((0x00000040 & AllFlags) == 0x00000040) FinalList.Add(64);
                if ((0x00000080 & AllFlags) == 0x00000080) FinalList.Add(128);

                if ((0x00000100 & AllFlags) == 0x00000100) FinalList.Add(256);
                if ((0x00000200 & AllFlags) == 0x00000200) FinalList.Add(512);
                if ((0x00000400 & AllFlags) == 0x00000400) FinalList.Add(1024);
                if ((0x00000800 & AllFlags) == 0x00000800) FinalList.Add(2048);

                if ((0x00001000 & AllFlags) == 0x00001000) FinalList.Add(4096);
                if ((0x00002000 & AllFlags) == 0x00002000) FinalList.Add(8192);
                if ((0x00004000 & AllFlags) == 0x00004000) FinalList.Add(16384);
                if ((0x00008000 & AllFlags) == 0x00008000) FinalList.Add(32768);

                if ((0x00010000 & AllFlags) == 0x00010000) FinalList.Add(65536);
                if ((0x00020000 & AllFlags) == 0x00020000) FinalList.Add(131072);
                if ((0x00040000 & AllFlags) == 0x00040000) FinalList.Add(262144);
                if ((0x00080000 & AllFlags) == 0x00080000) FinalList.Add(524288);

                if ((0x00100000 & AllFlags) == 0x00100000) FinalList.Add(1048576);
                if ((0x00200000 & AllFlags) == 0x00200000) FinalList.Add(2097152);
                if ((0x00400000 & AllFlags) == 0x00400000) FinalList.Add(4194304);

                return FinalList;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public static byte[] trimEndOfArray(byte[] input)
        {

            try
            {
                // Walks back from the end past zero bytes, so {5,0,7,0,0} becomes {5,0,7}. For an
                // empty or all-zero array the index reaches -1 and the read throws; for null the
                // access throws. The catch turns each of these cases into an empty array.
                var lastIndex = input.Length - 1;
                while (input[lastIndex] == 0) lastIndex--;

                var output = new byte[lastIndex + 1];
                Array.Copy(input, output, lastIndex + 1);
                return output;
            }
            catch (Exception ex)
            {
                return new byte[0];
            }

        }

        ///<summary>
        /// Convert Sbyte Array to Byte Array
        ///</summary>
        ///<param name="input">taked sbyte array</param>
        public static byte[] ConvertSbyteArrayToByteArray(sbyte[] input)
        {
            try
            {
                byte[] BA = new byte[input.Length];
                // BlockCopy copies raw bits, so -1 becomes 255 and -128 becomes 128, while
                // non-negative values are unchanged.
                Buffer.BlockCopy(input, 0, BA, 0, (input.Length));
                return BA;
            }
            catch (Exception ex)
            {
                throw;
            }

        }
     
        /// <summary>
        /// Returns true once the entry is written. Any exception, including one from creating the
        /// event source without sufficient rights, is swallowed and reported as false.
        /// </summary>
        public static bool CreateLogInEventViwer(string MethodName, Exception EX, string ErrorMessage, EventLogEntryType Type)
        {
            EventLog l = new EventLog();
            try
            {
                //To View Logs,Please go to Panel,Administrative Tools->Event Viewer wand Select ZalneNo 

                if (!EventLog.SourceExists("ZalneNo"))
                {

                    EventLog.CreateEventSource("ZalneNo", "ZalneNo");
                    l.Source = "ZalneNo";
                    l.Log = "ZalneNo";

                }
                // Source is set again here because the branch above runs only on the first call.
                // When the source already exists, WriteEntry writes to whatever log that source is
                // registered with.
                l.Source = "ZalneNo";
                string ExceptionMessage = "";
                string InnerExceptionMessage = "";
                string StackTrace = "";
                if (EX != null)
                {
                    ExceptionMessage = EX.Message.ToString();
                    if (EX.InnerException != null)
                    {
                        InnerExceptionMessage = EX.InnerException.Message.ToString();
                    }
                    if (EX.StackTrace != null)
                    {
                        StackTrace = EX.StackTrace.ToString();
                    }

                }

                // The entry always has all five labelled lines. Parts with no data, such as the
                // exception details when EX is null, are left empty.
                l.WriteEntry(" Method Name = " + MethodName + System.Environment.NewLine + " Error Message = " + ErrorMessage + System.Environment.NewLine
                    + " ExceptionMessage= " + ExceptionMessage + System.Environment.NewLine
                    + "InnerExceptionMessage= " + InnerExceptionMessage + System.Environment.NewLine
                    + " StackTrace= " + StackTrace, Type);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                // Disposal runs on both the success path and the failure path, so the EventLog
                // handle is released before the result is returned.
                l.Dispose(); //close log viewer
                l = null;
            }
        }
      

    }


  
}
