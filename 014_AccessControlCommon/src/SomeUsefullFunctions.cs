namespace AccessControlCommon
{
    public partial class SomeUsefullFunctions
    {
        /// <summary>
        /// The share, in percent, of one step of a job of Total steps.
        /// </summary>
        public static double ProgressUnit(int Done, int Total)
        {
            return Total == 0 ? 100.0 : Done * 100.0 / Total;
        }
    }
}
