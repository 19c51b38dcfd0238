using System;

namespace TorsaTra
{
    public class Encryption
    {
        /// <summary>
        /// Create Server Access Key 1
        /// </summary>
        /// <param name="DevID"> Device ID (IMEI).</param>
        /// <returns>returns a Calmero Server Access Key 1</returns>
        public static string ServerKey1(int DevID)
        {
            try
            {
                string ss = (DevID * 7 - 865456 + (DevID * 23 / 17 + 676345) + (DevID << 25) / 5 + (DevID << 14) * 4).ToString();
                return (ss.Length <= 8) ? ss : ss.Substring(0, 8);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        ///  Create Server Access Key 2
        /// </summary>
        /// <param name="DevID"> Device ID (IMEI).</param>
        /// <returns></returns>
        public static string ServerKey2(int DevID)
        {
            try
            {
                string ss = (DevID / 17 + 643782 + (DevID * 33 / 15 + 65634) + (DevID << 26) / 3 + (DevID << 16) * 8).ToString();
                return (ss.Length <= 8) ? ss : ss.Substring(0, 8);
            }
            catch (Exception ex)
            {
                throw;
            }

        }
        /// <summary>
        /// Create Device Access Key
        /// </summary>
        /// <param name="DevID"> Device ID (IMEI).</param>
        /// <returns></returns>
        public static string DeviceKey(int DevID)
        {
            try
            {
                string ss = (DevID / 5 + 67640 + (DevID * 13 / 2 + 213055) + (DevID << 27) / 3 + (DevID << 17) * 7).ToString();
                return (ss.Length <= 8) ? ss : ss.Substring(0, 8);

            }
            catch (Exception ex)
            {
                throw;
            }
        }


    }
}
