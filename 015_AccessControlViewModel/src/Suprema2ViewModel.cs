namespace AccessControlViewModel
{
    public partial class DeviceLog
    {
        public uint LogID;
        public string EventDescription;
        /// <summary>The image the terminal took with the event (JPEG), or null.</summary>
        public byte[] image;
    }

    /// <summary>A user copied from one BioStar 2 terminal to another: its ID there and the devices.</summary>
    public partial class EnrolledUser
    {
        public ulong UserID;
        public ulong EnrolledUserID;
        public uint DevID;
    }

    public partial class BrandEventData
    {
        public string Description_Eng;
    }

    public partial class DeviceSettingProperties
    {
        public uint DevAddress;
        public byte ConnectionMode;
        public bool IsOperatorConfirmRequiredForCardType;
    }

    public partial class UserBiometricData
    {
        public partial class Card
        {
            /// <summary>The card's order in the database (the BioStar 2 enrolment sends cards in this order).</summary>
            public int CardDBOrder;
            /// <summary>The card's format (Enums.CardFormat) and its custom order.</summary>
            public int Type;
            public int Card_Custom;
        }
    }
}
