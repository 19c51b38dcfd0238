using System;
using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>
    /// One log record read from a device.
    /// </summary>
    public partial class DeviceLog
    {
        public uint DeviceID;
        public DateTime DateTime;
        public int EventID;
        public Enums.DeviceType DeviceType;
        public ulong UserID;
        public string DevIP;
        public string CardNO;
        public int DeviceTNA;
    }

    /// <summary>
    /// One log record recovered from a device or its USB memory, with its Shamsi date.
    /// </summary>
    public partial class RecoveryLog
    {
        public int RowID;
        public ulong UserID;
        public DateTime LogDateMiladi;
        public string LogDateShamsi;
        public string LogTime;
        public uint DevID;
        public int EventType;
        public int TNA;
        public string TNAname;
        public string CardNo;
        public bool Selection;
        public object UserImage;
        public object Amin;
        public object Atlas;
        public object ATS;
        public object Clock4;
        public object Clock6;
        public object CommonService;
        public object Peyvast;
    }
}
