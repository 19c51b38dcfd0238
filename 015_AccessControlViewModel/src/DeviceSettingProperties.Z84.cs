namespace AccessControlViewModel
{
    public partial class DeviceSettingProperties
    {
        public uint DevAddress;
        public bool DevDHCP;
        public bool DevUseServer;
        public int DevSynctime;
        public string DevGateWay;
        public string DevSubNet;
        public string DevServerIP;
        public string DevBoardVer;
        public int DevLang;
        public int DevMaxConn;
    }
}
