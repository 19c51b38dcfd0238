namespace AccessControlCommon
{
    public static partial class GlobalVariabl
    {
        /// <summary>Set while a Talrilia terminal job runs (CLTalriliaSDK).</summary>
        public static bool IsTalriliaDevicesBusy;
    }
}
