using System.Collections.Generic;

namespace AccessControlViewModel
{
    /// <summary>
    /// A user as every device family hands it over: the tblUsers fields, the cards, the counts of templates,
    /// and the result of comparing it with the database.
    /// </summary>
    public partial class CommonUserProperties
    {
        public ulong UserID;
        public string name;
        public string password;
        public string FP7000card;
        public string department;
        public string reserved;
        public string Reserved2;
        public byte adminLevel;
        public ushort securityLevel;
        public uint accessGroupMask;
        public uint authMode;
        public ushort authLimitCount;
        public byte bypassCard;
        public short disabled;
        public ulong CardcustomID;
        public long startDateTime;
        public long expireDateTime;
        public ushort headerVersion;
        public ushort statusMask;
        public ushort timedAntiPassback;
        public int CardversionOrVersion;
        public byte CommandCardFlag_BLN;
        public byte CardFlag_BLN;
        public int OPmode_BLN;
        public int Dualmode_BLN;
        public ulong FingerID_Toosun;
        public short AccessRelay_Toosun;
        public byte[] DuressMask;
        public byte[] FingerType;
        public byte[] Reserved1;
        public ushort NumOfFinger;
        public ushort NumOfFaceType;
        public ushort[] NumOfFace;
        public ushort[] NumOfUpdatedFace;
        public List<UserBiometricData.Card> cards;

        /// <summary>0 = new in the database, 1 = the same, 3 = different (Enums.UserStatusInDataBase).</summary>
        public int StatusInDataBase;
        public UserStatusDetail StatusInDataBaseDetail = new UserStatusDetail();
        public bool Checked;
        public bool Merge;
        public bool OverWrite;
        public ushort ResultCode;
        public byte SuccessTransferedFingerCount;
    }

    /// <summary>
    /// Which properties of a device user differ from the database.
    /// </summary>
    public partial class UserStatusDetail
    {
        public bool NameIsDiff;
        public bool AdminLevelIsDiff;
        public bool NumOfFingersIsDiff;
        public bool NumOfFaceIsDiff;
        public bool CardNOIsDiff;
    }
}
