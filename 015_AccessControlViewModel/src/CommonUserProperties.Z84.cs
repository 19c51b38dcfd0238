namespace AccessControlViewModel
{
    public partial class CommonUserProperties
    {
        /// <summary>The user's password or face block as the device keeps it (tblUsers.Pasword_FaceSTtype).</summary>
        public byte[] PasswordFaceST;
    }
}
