using AccessControlEnums;

namespace AccessControlViewModel
{
    /// <summary>
    /// A user of the database (tblUsers): ID and name.
    /// </summary>
    public partial class User
    {
        public ulong UserID;
        public string name;
    }

    /// <summary>
    /// An event code of a device brand.
    /// </summary>
    public partial class BrandEventData
    {
        public int Id;
        public Enums.DeviceBrandFlag DeviceBrandFlag;
    }
}
