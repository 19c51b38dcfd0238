namespace AccessControlViewModel
{
    public partial class UserStatusDetail
    {
        /// <summary>The terminal's password (encrypted) differs from the database's.</summary>
        public bool PassWord_StringIsDiff;
    }
}
