/*
 * Converts between DateTime and BioStar 1 terminal time, counted in seconds from 1970-01-01 with
 * no time-zone shift, and the instance methods wrap the static converters.
 */
using System;

namespace AccessControlCommon
{
    /// <summary>BioStar 1 terminal time: the terminal's local time in seconds since 1970-01-01.</summary>
    public partial class DateAndTimeFunctions
    {
        /// <summary>
        /// Its Kind is Unspecified, and DateTime subtraction ignores Kind, so raw clock values are
        /// compared with no offset.
        /// </summary>
        static readonly DateTime SupremaEpoch = new DateTime(1970, 1, 1);

        public bool ConvertSupremaToLocalTime(long SupremaTime, ref DateTime LocalTime)
        {
            try
            {
                // AddSeconds throws when the result falls outside DateTime's range, which yields
                // false and leaves LocalTime unchanged.
                LocalTime = SupremaEpoch.AddSeconds(SupremaTime);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public double ConvertTypeDateTimeToSupremaTime(DateTime Time)
        {
            return ConvertDateTimeToSupremaTime(Time);
        }

        public double ConvertLocalDateTimeToSupremaTime()
        {
            return ConvertDateTimeToSupremaTime(DateTime.Now);
        }

        public static double ConvertDateTimeToSupremaTime(DateTime Time)
        {
            // Floor drops fractional seconds, so 1970-01-01 12:00:00.9 gives 43200, and times
            // before 1970 give negative values.
            return Math.Floor((Time - SupremaEpoch).TotalSeconds);
        }

        public static DateTime ConvertUnixTimeStampToMiladi(long TimeStamp)
        {
            // Unlike ConvertSupremaToLocalTime, an out-of-range stamp throws here.
            return SupremaEpoch.AddSeconds(TimeStamp);
        }
    }
}
