namespace AccessControlViewModel
{
    /// <summary>
    /// One row of the device table (tblDevices); a property is filled from the column of the same name.
    /// </summary>
    public partial class Device_DB
    {
        public uint Id { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
    }
}
