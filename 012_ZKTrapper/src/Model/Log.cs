/*
 * Holds one log entry: a user identifier in numeric and string form, event and TNA codes, a
 * timestamp and a device number.
 */
using System;

namespace ZKTrapper.Model
{
    public class Log
    {
        public ulong userID
        { set; get; }
        public string userID_s
        { set; get; }
        public int eventID
        { set; get; }
        public int TNA
        { set; get; }
        public DateTime dt
        { set; get; }
        public int DeviceID
        { set; get; }
    }
}
