/*
 * Two plain data holders with no logic: one log entry (user, time, device, TNA byte, card string)
 * and one user with admin flag, finger count and templates.
 */
using System;
using System.Collections.Generic;

namespace Z84SDK
{
    public class LogRecords
    {
        public uint UserID { get; set; }
        public DateTime datetime { get; set; }        
        public byte DeviceID { get; set; }
        public byte TNA { get; set; }
        public string cardID { get; set; }

        public LogRecords() { }
    }

    
    public class SFMuserInfo
    {
        public uint UserID { get; set; }
        public bool AdminLevel { get; set; }
        public byte NumOfFinger { get; set; }    
        /// <summary>
        /// Stays null until assigned, since the constructor sets nothing; NumOfFinger is not kept
        /// in step with its count here.
        /// </summary>
        public List<byte[]> TemplateList { get; set; }
        public SFMuserInfo() { }
    }

}
