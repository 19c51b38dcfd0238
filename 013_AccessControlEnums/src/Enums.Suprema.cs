namespace AccessControlEnums
{
    public static partial class Enums
    {
        /// <summary>The user-read, enrol and verify results BioLiteNet reports for a user copied between terminals.</summary>
        public enum GetUserResult
        {
            UserNotEnrolled = 432
        }

        public enum EnrollUserResult
        {
            CannotReadUserData = 488
        }

        public enum VerifyResult
        {
            Successful = 1000
        }
    }
}
