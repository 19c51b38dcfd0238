namespace AccessControlViewModel
{
    public partial class RecoveryLog
    {
        /// <summary>The event's name (BrandEventData.Name of the device's brand), empty when the brand list lacks it.</summary>
        public string EventDescription;
    }

    public partial class BrandEventData
    {
        public string Name;
    }
}
