namespace Common
{
    /// <summary>
    /// One user of an SFM3520 sensor's user list: its ID, how many templates it holds, and its duress and admin flags.
    /// </summary>
    public class ListOfUsers
    {
        public uint UserID { get; set; }
        public int TemplateNO { get; set; }
        public bool IsDuress { get; set; }
        public bool IsAdmin { get; set; }
    }
}
