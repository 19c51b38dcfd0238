using System;
using System.Net.NetworkInformation;

namespace DAL
{
    public static partial class SomUseFullFunctions
    {
        /// <summary>
        /// Sends up to Count ICMP echo requests to Ip; true at the first reply.
        /// </summary>
        public static bool Ping(string Ip, int Count)
        {
            using (Ping ping = new Ping())
            {
                for (int i = 0; i < Count; i++)
                {
                    try
                    {
                        if (ping.Send(Ip, 1000).Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                    catch (PingException)
                    {
                        return false;
                    }
                }
            }
            return false;
        }
    }
}
