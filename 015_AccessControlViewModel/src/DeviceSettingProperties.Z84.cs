namespace AccessControlViewModel
{
    public partial class DeviceSettingProperties
    {
        public byte DevAddress;
    }
}
