using System;
using System.Globalization;

namespace AccessControlCommon
{
    public partial class DateAndTimeFunctions
    {
        /// <summary>
        /// Writes a Gregorian date as a Shamsi (Persian calendar) date "yyyy/MM/dd", with " HH:mm:ss" when WithTime is set.
        /// </summary>
        public static bool ConvertMiladiToShamsi(DateTime Miladi, ref string Shamsi, bool WithTime)
        {
            try
            {
                PersianCalendar pc = new PersianCalendar();
                Shamsi = pc.GetYear(Miladi).ToString("0000") + "/" + pc.GetMonth(Miladi).ToString("00") + "/" + pc.GetDayOfMonth(Miladi).ToString("00");
                if (WithTime)
                {
                    Shamsi += " " + Miladi.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
