using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AccessControlViewModel;

namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>The devices of the device table, loaded by the start.</summary>
        public static List<Device_DB> DeviceList = new List<Device_DB>();

        /// <summary>The users of the database (tblUsers), read afresh at each use.</summary>
        public static List<User> Users
        {
            get
            {
                DataTable dt = new DataTable();
                new DAL.SQLSelectt().GetAllUsersFromTblUsers(ref dt);
                return dt.Rows.Cast<DataRow>().Select(r => new User { UserID = Convert.ToUInt64(r["User_ID"]), name = Convert.ToString(r["Name"]) }).ToList();
            }
        }

        /// <summary>The event codes of each device brand.</summary>
        public static List<BrandEventData> BrandEventDatas = new List<BrandEventData>();

        /// <summary>The last exception a job caught.</summary>
        public static Exception lastException;

        /// <summary>The progress of the running job.</summary>
        public static LiveResultData LiveResult = new LiveResultData();

        public class LiveResultData
        {
            public string Message = "";
            public double Progress;
            public bool Stop;
        }
    }
}
