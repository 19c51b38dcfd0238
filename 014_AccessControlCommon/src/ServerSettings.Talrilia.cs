namespace AccessControlCommon
{
    public partial class ServerSettings
    {
        /// <summary>The "partition" a Talrilia enrolment file (ENROLLDB.ZIP) is read from; the start sets it from its settings.</summary>
        public string TempPartition = "";
    }
}
