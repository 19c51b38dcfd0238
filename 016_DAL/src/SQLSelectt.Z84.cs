/*
 * Reads one user's Z84 finger templates of Kind 0 into Finger objects, in finger order, through
 * Table on a connection of its own. GetBioMetricDataOfOneUserFromDB stores the list in
 * Infos.FP7000Finger whatever its flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AccessControlEnums;
using AccessControlViewModel;

namespace DAL
{
    public partial class SQLSelectt
    {
        /// <summary>
        /// The user's Z84 (FP7000) fingers of tblUserFingers, by finger number.
        /// </summary>
        static List<UserBiometricData.Finger> ReadFP7000Fingers(ulong UserID)
        {
            List<UserBiometricData.Finger> fingers = new List<UserBiometricData.Finger>();
            DataTable dt = Table("SELECT FingerIndex, Template FROM tblUserFingers WHERE User_ID = @p0 AND TemplateType = @p1 AND Kind = 0 ORDER BY FingerIndex",
                (long)UserID, Enums.UserBioMetricFlag.Z84);
            foreach (DataRow row in dt.Rows)
            {
                // Only the index and the template are set; the checksum keeps its default.
                fingers.Add(new UserBiometricData.Finger { Index = Convert.ToInt32(row[0]), Template = (byte[])row[1] });
            }
            return fingers;
        }
    }
}
