using System;
using System.Collections.Generic;
using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>
    /// One row of the device table (tblDevices); a property is filled from the column of the same name.
    /// </summary>
    public partial class Device_DB
    {
        public uint Id { get; set; }
        public string Ip { get; set; }
        public ushort Port { get; set; }
        public int ConnectionPassword { get; set; }
        public byte ConnectionProtocol { get; set; }
        public Enums.DeviceType Type { get; set; }
        public Enums.UserBioMetricFlag TemplateType { get; set; }
        public Enums.CardType CardType { get; set; }
        public Enums.DeviceCollectingDirection CollectMode { get; set; }
        public DateTime LastLogTime { get; set; }
        public bool IsActiveMehr { get; set; }
        public bool IsActiveFarvardin { get; set; }
        /// <summary>The device's activation (column IsActivationOK, default off; nothing in the program sets it).</summary>
        public bool IsActivationOK { get; set; }
        public bool SyncTimeWithServer { get; set; }
        public string Place { get; set; }

        /// <summary>The event codes this device reports (no column: empty unless a part fills it).</summary>
        public List<int> EventList { get; set; } = new List<int>();

        /// <summary>
        /// Result codes of the device jobs (cast to ushort).
        /// </summary>
        public enum DeviceResultCode
        {
            success_code = 1000,
            was_not_found_in_database = 79,
            ConnectToDeviceMethodReturnError = 476,
            wrong_device_ID = 617,
            not_same_as_opened_device = 530,
            user_id_is_too_large = 533,
            record_not_found = 432,
            could_not_get_user_biometric_data = 488,
            CannotValidateCommonUserPropertiesToUserHDR = 414,
            could_not_enroll_user_to_device = 204
        }
    }
}
