using System.Collections.Generic;
using AccessControlEnums;

namespace AccessControlViewModel
{
    // The members the Suprema (BioStar 1) classes use on the shared view-model classes.

    public partial class CommonUserProperties
    {
        public short AccessRelay_Obvidor;
        public ulong FingerID_Obvidor;
        public ushort[] FingerCheckSum;
    }

    public partial class UserStatusDetail
    {
        public bool AuthModeIsDiff;
        public bool BypassCardIsDiff;
        public bool Dualmode_BLNisDiff;
        public bool FingerID_ToosunIsDiff;
        public bool NumOfFaceTypeIsDiff;
        public bool NumOfUpdatedFaceIsDiff;
        public bool PassWord_StringIsDiff;
        public bool Pasword_FaceSTtypeIsDiff;
        public bool SecyrityLevelIsDiff;
        public bool authLimitCountIsDiff;
        public bool disabledIsDiff;
        public bool duressMaskIsDiff;
        public bool expireDateTimeIsDiff;
        public bool startDateTimeIsDiff;
    }

    public partial class UserBiometricData
    {
        /// <summary>The finger templates (768 bytes each) of the three BioStar 1 template formats.</summary>
        public List<Finger> SupremaFingers = new List<Finger>();
        public List<Finger> AnsiFingers = new List<Finger>();
        public List<Finger> IsoFingers = new List<Finger>();
        public SupremaFaceData SupremaFace = new SupremaFaceData();

        public partial class Card
        {
            public uint Card_CustomID;
        }

        public partial class Finger
        {
            public int Checksum;
        }

        public partial class BioMetricInfos
        {
            public List<Finger> SupremaFinger = new List<Finger>();
            public List<Finger> AnsiFinger = new List<Finger>();
            public List<Finger> ISOFinger = new List<Finger>();
            public List<Finger> TorvinixFinger = new List<Finger>();
            public Suprema1FaceInfo Suprema1Face = new Suprema1FaceInfo();
        }

        public partial class Suprema1FaceInfo
        {
            public ushort[] NumOfFace = new ushort[5];
            public ushort[] NumOfUpdatedFace = new ushort[5];
            public int FaceCount;
        }

        /// <summary>A FaceStation user's face data: still-cut images and templates with their header counts.</summary>
        public partial class SupremaFaceData
        {
            public List<byte[]> ImageDataList = new List<byte[]>();
            public byte[] ImageData;
            public byte[] FaceTemplates;
            public ushort[] numOfFace = new ushort[5];
            public ushort[] NumOfUpdatedFace = new ushort[5];
            public ushort[] FaceLen = new ushort[125];
            public uint[] CheckSum = new uint[125];
            public byte[] faceUpdatedIndex = new byte[5];
            public int[] FaceStillCutLen = new int[5];
        }
    }

    public partial class DeviceLog
    {
        public int RelayActivity;
        public int UserLevel;
    }

    public partial class DeviceSettingProperties
    {
        public uint DevServerPort;
    }

    /// <summary>Device-table fields to update; only those whose _Flag is set are written.</summary>
    public partial class DeviceDBSettingsField
    {
        public Enums.CardType CardType;
        public bool CardType_Flag;
        public byte CardIDBitOrder;
        public bool CardIDBitOrder_Flag;
        public byte CardIDByteOrder;
        public bool CardIDByteOrder_Flag;
        public byte CardIDType;
        public bool CardIDType_Flag;
    }

    /// <summary>A terminal of collect mode SupremaType01: the handle it keeps open.</summary>
    public partial class SupremaTypeBDeviceSettings
    {
        public uint ID;
        public int Handle;
    }
}
