namespace AccessControlCommon
{
    public partial class SomeUsefullFunctions
    {
        /// <summary>
        /// The checksum of a template: the sum of its bytes.
        /// </summary>
        public static int GetFingerCheckSum(byte[] Template)
        {
            int sum = 0;
            foreach (byte b in Template)
            {
                sum += b;
            }
            return sum;
        }
    }
}
