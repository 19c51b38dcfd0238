namespace Common
{
    public class CommonEnum
    {
        /// <summary>
        /// The part of the program that writes a log entry (SFM3520Rapper logs as SecurityAccessUtility).
        /// </summary>
        public enum ApplicationLayer
        {
            SecurityAccessUtility
        }
    }
}
